/*
 * Holds one string in TextSetting, where GetSettings finds it; Text starts empty, not null.
 */
namespace SignalStudio
{
    public class TextModel : ModelBase
    {
        public StringSetting TextSetting = new StringSetting("Text").Init("");

        public string Text
        {
            get
            {
                return TextSetting.Value;
            }
            set
            {
                TextSetting.Value = value;
            }
        }
    }
}
