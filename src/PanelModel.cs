/*
 * A model with three string settings, Key, Value and Path, each read and written through a
 * property of the same name. NavigationModel keeps a list of these and finds entries by Key.
 */
namespace SignalStudio.Models
{
    public class PanelModel : ModelBase
    {
        public string Key
        {
            get { return KeySetting.Value; }
            set { KeySetting.Value = value; }
        }
        public string Value
        {
            get { return ValueSetting.Value; }
            set { ValueSetting.Value = value; }
        }
        public string Path
        {
            get { return PathSetting.Value; }
            set { PathSetting.Value = value; }
        }
        public StringSetting KeySetting = new StringSetting("Key");
        public StringSetting ValueSetting = new StringSetting("Value");
        public StringSetting PathSetting = new StringSetting("Path");
    }
}
