/*
 * Reads one JSON entry, in the shape SettingToJsonVisitor writes, back into a setting whose Visit
 * is called with this visitor. Each handled overload first sets ReadOnly and Visible, then its own
 * fields; the generic Setting<T> overload reads nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignalStudio.Models
{
    public class JsonToSettingVisitor : SettingVisitor
    {
        public JObject Target { get; private set; }

        public JsonToSettingVisitor(JObject target)
        {
            Target = target;
        }

        /// <summary>
        /// Both keys are read with no presence check on every handled kind, unlike the optional
        /// numeric keys below.
        /// </summary>
        private void ProcessCommonMembers(Setting setting)
        {
            setting.ReadOnly = Target["ReadOnly"].Value<bool>();
            setting.Visible = Target["Visible"].Value<bool>();
        }

        #region BoolSetting
        public override void Dispatch(BoolSetting setting)
        {
            ProcessCommonMembers(setting);
            setting.Value = Target["Value"].Value<bool>();
        }
        #endregion BoolSetting

        #region DoubleSetting
        public override void Dispatch(DoubleSetting setting)
        {
            ParseNumericSetting(setting);
        }
        #endregion DoubleSetting

        #region Int32Setting
        public override void Dispatch(Int32Setting setting)
        {
            ParseNumericSetting(setting);
        }
        #endregion Int32Setting

        #region Int64Setting
        public override void Dispatch(Int64Setting setting)
        {
            ParseNumericSetting(setting);
        }
        #endregion Int64Setting

        #region NumericSetting
        /// <summary>
        /// Serves the double, int and long settings through T. Min, Max, Step and NepStep are read
        /// only when present, because the writer leaves out Min and Max at the type's extremes and
        /// leaves out steps that are not positive. An absent key keeps the setting's current value:
        /// an Int32Setting written with Min int.MinValue has no Min key, and its Min stays
        /// unchanged on reading.
        /// </summary>
        private void ParseNumericSetting<T>(NumericSetting<T> setting) where T : struct
        {
            ProcessCommonMembers(setting);
            setting.Value = Target["Value"].Value<T>();
            if (Target.ContainsKey("Min"))
            {
                setting.Min = Target["Min"].Value<T>();
            }
            if (Target.ContainsKey("Max"))
            {
                setting.Max = Target["Max"].Value<T>();
            }
            if (Target.ContainsKey("Step"))
            {
                setting.Step = Target["Step"].Value<T>();
            }
            if (Target.ContainsKey("NepStep"))
            {
                setting.NepStep = Target["NepStep"].Value<T>();
            }
        }
        #endregion NumericSetting

        #region StringSetting
        public override void Dispatch(StringSetting setting)
        {
            ProcessCommonMembers(setting);
            setting.Value = Target["Value"].Value<string>();
            // MaxLength is always present, since the writer always emits it.
            setting.MaxLength = Target["MaxLength"].Value<int>();
        }
        #endregion StringSetting

        #region ContextSetting
        /// <summary>
        /// Context entries carry no Value, so only the common flags are read.
        /// </summary>
        public override void Dispatch(ContextSetting setting)
        {
            ProcessCommonMembers(setting);
        }
        #endregion ContextSetting

        #region EnumSetting
        /// <summary>
        /// Only settings reporting IsEnum are read here, with the value parsed from its name text;
        /// any other setting is left unchanged.
        /// </summary>
        public override void Dispatch(Setting setting)
        {
            if (setting.IsEnum)
            {
                ProcessCommonMembers(setting);
                string value = Target["Value"].Value<string>();
                setting.Parse(value);
            }
        }
        public override void Dispatch<T>(Setting<T> setting)
        {
        }
        public override void Dispatch<T>(EnumSetting<T> setting)
        {
            ProcessCommonMembers(setting);
            string value = Target["Value"].Value<string>();
            setting.Parse(value);
        }
        #endregion EnumSetting
    }
}
