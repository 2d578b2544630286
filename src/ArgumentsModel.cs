/*
 * Holds a list of text models under the setting name "Arguments", starting as an empty collection,
 * and exposes it through the Arguments property, which reads and writes that setting.
 */
using SignalStudio;

namespace SignalStudio.Models
{
    public class ArgumentsModel : ModelBase
    {
        public Setting<ModelCollection<TextModel>> ArgumentsSetting = new Setting<ModelCollection<TextModel>>("Arguments").Init(new ModelCollection<TextModel>());
        public ArgumentsModel()
        {

        }
        public ModelCollection<TextModel> Arguments
        {
            get
            {
                return ArgumentsSetting.Value;
            }
            set
            {
                ArgumentsSetting.Value = value;
            }
        }


    }
}
