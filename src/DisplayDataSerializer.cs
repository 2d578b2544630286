/*
 * Converts objects to and from JSON in which each leaf setting or property becomes its own entry
 * object under its name, next to a "$type" key holding the full type name. A ModelBase is written
 * from its setting list, and a SettingToJsonVisitor turns each serializable leaf setting into an
 * entry. Any other object is walked through the cached property list of its origin type, with a
 * "Value" per leaf property and an optional Formater adding fields. Reading parses the text, then
 * builds a new object or fills a given one, and the two UpdateSetting overrides read entries back
 * in the same shapes.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SignalStudio.Models
{
    public class DisplayDataSerializer : JsonSerializer
    {
        /// <summary>
        /// Optional; when set, it receives each non-null leaf property entry after its Value is
        /// written, and it may add fields to that entry.
        /// </summary>
        public PropertyMetadataFormater Formater { get; set; }

        #region Serialize
        public override string Serialize(object model)
        {
            JObject ret = SerializeObject(model);
            return ret != null ? ret.ToString() : "";
        }

        public override JObject SerializeObject(object value)
        {
            JObject ret = new JObject();

            // Models are written from their Setting objects, and other objects from their
            // reflected properties.
            ModelBase model = value as ModelBase;

            if (model != null)
            {
                ret["$type"] = model.GetType().FullName;

                var settings = model.GetSettings();
                foreach (var setting in settings)
                {
                    if (setting.Serializable && setting.IsLeaf)
                    {
                        // A fresh visitor is used for each setting, since its Target is replaced
                        // on every handled visit.
                        var v = new SettingToJsonVisitor();
                        setting.Visit(v);
                        ret[setting.Name] = v.Target;
                    }
                }
            }
            else
            {
                // The type name and the property list come from the origin type that
                // ModelActivator returns for the runtime type, not from the runtime type itself.
                Type type = ModelActivator.GetOriginType(value.GetType());

                TypeItem typeItem = TypeCache.GetItem(type);

                ret["$type"] = type.FullName;

                foreach (PropertyItem item in typeItem.PropertyItems)
                {
                    if (item.IsLeaf)
                    {
                        // The entry is attached before its value is checked, so a null property
                        // still gets an entry, just without a Value.
                        JObject entry = new JObject();
                        ret[item.Property.Name] = entry;

                        var propertyType = item.Property.PropertyType;
                        var propertyValue = item.GetValue(value);
                        if (propertyValue != null)
                        {
                            // Bool, string, int, long and double keep their JSON kinds; enums and
                            // every other type are written as ToString text.
                            if (propertyType == typeof(bool))
                            {
                                entry["Value"] = (bool)propertyValue;
                            }
                            else if (propertyType.IsEnum)
                            {
                                entry["Value"] = propertyValue.ToString();
                            }
                            else if (propertyType == typeof(string))
                            {
                                entry["Value"] = (string)propertyValue;
                            }
                            else if (propertyType == typeof(int))
                            {
                                entry["Value"] = (int)propertyValue;
                            }
                            else if (propertyType == typeof(long))
                            {
                                entry["Value"] = (long)propertyValue;
                            }
                            else if (propertyType == typeof(double))
                            {
                                entry["Value"] = (double)propertyValue;
                            }
                            else
                            {
                                entry["Value"] = propertyValue.ToString();
                            }

                            if (Formater != null)
                            {
                                Formater.ToJson(value, item.Property, entry);
                            }
                        }
                    }
                }
            }

            return ret;
        }
        #endregion Serialize

        #region Deserialize
        public override object Deserialize(string text, object target = null)
        {
            JObject root = JObject.Parse(text);

            if (target == null)
            {
                return DeserializeObject(root);
            }
            else
            {
                return DeserializeToExistObject(root, target);
            }
        }

        protected override void UpdateSetting(JToken token, object model, PropertyItem setting)
        {
            // The value stands in the entry's "Value", as SerializeObject writes it. An entry
            // without one leaves the property as it is.
            JToken valueToken = token["Value"];
            if (setting.IsLeaf && valueToken != null)
            {
                // Enum text that Enum.Parse rejects is ignored, and the property keeps its old
                // value. Property types beyond the six listed here are not set, so their ToString
                // text is not read back.
                if (setting.Property.PropertyType.IsEnum)
                {
                    string value = valueToken.Value<string>();
                    var type = setting.Property.PropertyType;
                    try
                    {
                        setting.SetValue(model, Enum.Parse(type, value));
                    }
                    catch (Exception) { }

                }
                else if (setting.Property.PropertyType == typeof(string))
                {
                    setting.SetValue(model, valueToken.Value<string>());
                }
                else if (setting.Property.PropertyType == typeof(bool))
                {
                    setting.SetValue(model, valueToken.Value<bool>());
                }
                else if (setting.Property.PropertyType == typeof(int))
                {
                    setting.SetValue(model, valueToken.Value<int>());
                }
                else if (setting.Property.PropertyType == typeof(long))
                {
                    setting.SetValue(model, valueToken.Value<long>());
                }
                else if (setting.Property.PropertyType == typeof(double))
                {
                    setting.SetValue(model, valueToken.Value<double>());
                }
            }
        }

        /// <summary>
        /// Only leaf settings are read. The entry is handed to a JsonToSettingVisitor, and its
        /// matching Dispatch overload picks the fields to read.
        /// </summary>
        protected override void UpdateSetting(JToken token, Setting setting)
        {
            if (setting.IsLeaf)
            {
                var v = new JsonToSettingVisitor(token as JObject);
                setting.Visit(v);
            }
        }
        #endregion Deserialize
    }
}
