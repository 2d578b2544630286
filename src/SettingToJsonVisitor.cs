/*
 * Turns one setting into a JSON entry object, which DisplayDataSerializer stores under the
 * setting's name. Each handled overload builds a fresh entry holding Name, a "$type" tag for the
 * setting kind, ReadOnly and Visible, then adds kind-specific fields. JsonToSettingVisitor reads
 * the same keys back, except Name, "$type" and ValidValues.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SignalStudio.Models
{
    public class SettingToJsonVisitor : SettingVisitor
    {
        /// <summary>
        /// Null until a handled overload runs; each such overload replaces it with a new entry, so
        /// a visitor holds only its latest setting.
        /// </summary>
        public JObject Target { get; set; }

        public SettingToJsonVisitor()
        {
        }

        /// <summary>
        /// typeName is a fixed tag chosen per overload, not the CLR type name; both enum overloads
        /// write "EnumSetting".
        /// </summary>
        private void ProcessCommonMembers(Setting setting, string typeName)
        {
            JObject entry = new JObject();
            entry["Name"] = setting.Name;
            entry["$type"] = typeName;
            entry["ReadOnly"] = setting.ReadOnly;
            entry["Visible"] = setting.Visible;

            Target = entry;
        }

        #region BoolSetting
        public override void Dispatch(BoolSetting setting)
        {
            ProcessCommonMembers(setting, "BoolSetting");
            Target["Value"] = setting.Value;
        }
        #endregion BoolSetting

        #region DoubleSetting
        public override void Dispatch(DoubleSetting setting)
        {
            ProcessCommonMembers(setting, "DoubleSetting");
            Target["Value"] = setting.Value;
            // Min and Max are written only when moved from the type's extremes, and Step and
            // NepStep only when above zero. For example, Min -10, Max double.MaxValue and Step 0
            // yield only a Min key besides Value.
            if (setting.Min != double.MinValue)
            {
                Target["Min"] = setting.Min;
            }
            if (setting.Max != double.MaxValue)
            {
                Target["Max"] = setting.Max;
            }
            if (setting.Step > 0)
            {
                Target["Step"] = setting.Step;
            }
            if (setting.NepStep > 0)
            {
                Target["NepStep"] = setting.NepStep;
            }
        }
        #endregion DoubleSetting

        #region Int32Setting
        public override void Dispatch(Int32Setting setting)
        {
            ProcessCommonMembers(setting, "Int32Setting");
            Target["Value"] = setting.Value;
            // The same rule holds for int: Min 0, Max 100, Step 1 and NepStep 0 write Min, Max and
            // Step but no NepStep.
            if (setting.Min != int.MinValue)
            {
                Target["Min"] = setting.Min;
            }
            if (setting.Max != int.MaxValue)
            {
                Target["Max"] = setting.Max;
            }
            if (setting.Step > 0)
            {
                Target["Step"] = setting.Step;
            }
            if (setting.NepStep > 0)
            {
                Target["NepStep"] = setting.NepStep;
            }
        }
        #endregion Int32Setting

        #region Int64Setting
        public override void Dispatch(Int64Setting setting)
        {
            ProcessCommonMembers(setting, "Int64Setting");
            Target["Value"] = setting.Value;
            if (setting.Min != long.MinValue)
            {
                Target["Min"] = setting.Min;
            }
            if (setting.Max != long.MaxValue)
            {
                Target["Max"] = setting.Max;
            }
            if (setting.Step > 0)
            {
                Target["Step"] = setting.Step;
            }
            if (setting.NepStep > 0)
            {
                Target["NepStep"] = setting.NepStep;
            }
        }
        #endregion Int64Setting

        #region StringSetting
        public override void Dispatch(StringSetting setting)
        {
            ProcessCommonMembers(setting, "StringSetting");
            Target["Value"] = setting.Value;
            // MaxLength is always written, and the reader relies on this by reading it without a
            // presence check.
            Target["MaxLength"] = setting.MaxLength;
        }
        #endregion StringSetting

        #region ContextSetting
        public override void Dispatch(ContextSetting setting)
        {
            // Context settings get only the common fields and no Value.
            ProcessCommonMembers(setting, "ContextSetting");
        }
        #endregion ContextSetting

        #region EnumSetting
        /// <summary>
        /// Only settings reporting IsEnum are written here, with the value as its ToString text;
        /// any other setting leaves Target as it was.
        /// </summary>
        public override void Dispatch(Setting setting)
        {
            if (setting.IsEnum)
            {
                ProcessCommonMembers(setting, "EnumSetting");

                Target["Value"] = setting.ToString();

                var arr = new JArray();
                foreach (var item in setting.CommonValidValues)
                {
                    // Valid values are stored as integers via Convert.ToInt32, and the ValidValues
                    // key is left out when the list is empty.
                    arr.Add(Convert.ToInt32(item));
                }

                if (arr.Count > 0)
                {
                    Target["ValidValues"] = arr;
                }
            }
        }
        /// <summary>
        /// Generic settings are not described, so Target keeps its previous value, which is null on
        /// a fresh visitor.
        /// </summary>
        public override void Dispatch<T>(Setting<T> setting)
        {
        }
        public override void Dispatch<T>(EnumSetting<T> setting)
        {
            ProcessCommonMembers(setting, "EnumSetting");
            Target["Value"] = setting.ToString();

            var arr = new JArray();
            foreach (var item in setting.CommonValidValues)
            {
                arr.Add(Convert.ToInt32(item));
            }

            if (arr.Count > 0)
            {
                Target["ValidValues"] = arr;
            }
        }
        #endregion EnumSetting
    }
}
