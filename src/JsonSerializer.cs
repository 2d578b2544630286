using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SignalStudio
{
    /// <summary>
    /// Writes models as JSON objects tagged with "$type" (Activator.BindToName) and reads them back.
    /// A model's serializable leaf settings are plain values (in TreeMode only those marked
    /// BuildTree), a setting that holds a model is a nested object and one that holds a collection
    /// an array of objects. A plain object is written by its leaf properties, a collection given as
    /// a whole with its "$type" and its "Items".
    /// </summary>
    public class JsonSerializer
    {
        private const string TYPE = "$type";
        private const string ITEMS = "Items";

        public ModelActivator Activator { get; set; } = new ModelActivator();

        public bool TreeMode { get; set; }

        public virtual string Serialize(object model)
        {
            return SerializeObject(model).ToString();
        }

        public virtual JObject SerializeObject(object value)
        {
            return DoSerializeModel(value);
        }

        /// <summary>
        /// With no target a new object is made from the text; otherwise the target is updated in
        /// place and whether it was is returned.
        /// </summary>
        public virtual object Deserialize(string text, object target = null)
        {
            var json = JToken.Parse(text);
            if (target == null)
            {
                return DeserializeObject(json);
            }
            return DeserializeToExistObject(json, target);
        }

        /// <summary>
        /// A new object of the registered type that "$type" names; null for a name not registered.
        /// </summary>
        public virtual object DeserializeObject(JToken json)
        {
            var model = Activator.CreateInstance((string)json[TYPE]);
            if (model != null)
            {
                DoDeserializeModel(model, json);
            }
            return model;
        }

        /// <summary>
        /// Updates target in place when it exists and "$type" names its type.
        /// </summary>
        public virtual bool DeserializeToExistObject(JToken json, object target)
        {
            if (target == null || (string)json[TYPE] != Activator.BindToName(target))
            {
                return false;
            }
            DoDeserializeModel(target, json);
            return true;
        }

        protected virtual JObject DoSerializeModel(object model)
        {
            var json = new JObject();
            json[TYPE] = Activator.BindToName(model);

            if (model is ModelBase modelBase)
            {
                foreach (var setting in modelBase.GetSettings().Where(x => x.Serializable))
                {
                    if (!setting.IsLeaf)
                    {
                        json[setting.Name] = SerializeValue(TypeCache.GetPropertyValue(setting, "Value"));
                    }
                    else if (!TreeMode || setting.BuildTree)
                    {
                        setting.Visit(new GetValueVisitor(json));
                    }
                }
            }
            else if (model is IList list)
            {
                json[ITEMS] = SerializeValue(list);
            }
            else
            {
                foreach (var item in TypeCache.GetItem(model.GetType()).PropertyItems.Where(x => x.IsLeaf && !x.IsIndexer))
                {
                    var value = item.GetValue(model);
                    json[item.Property.Name] = value is Enum ? value.ToString() : new JValue(value);
                }
            }
            return json;
        }

        private JToken SerializeValue(object value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            if (value is IList list)
            {
                return new JArray(list.Cast<object>().Select(SerializeObject));
            }
            return SerializeObject(value);
        }

        public virtual void DoDeserializeModel(object model, JToken json)
        {
            if (model is ModelBase modelBase)
            {
                foreach (var setting in modelBase.GetSettings())
                {
                    var token = json[setting.Name];
                    if (token != null)
                    {
                        UpdateSetting(token, setting);
                    }
                }
            }
            else if (model is IList list)
            {
                UpdateList(list, json[ITEMS]);
            }
            else
            {
                foreach (var item in TypeCache.GetItem(model.GetType()).PropertyItems.Where(x => !x.IsIndexer))
                {
                    var token = json[item.Property.Name];
                    if (token != null)
                    {
                        UpdateSetting(token, model, item);
                    }
                }
            }
        }

        /// <summary>
        /// A leaf from its plain value; a model or a collection is read into the one that the
        /// setting holds.
        /// </summary>
        protected virtual void UpdateSetting(JToken token, Setting setting)
        {
            if (setting.IsLeaf)
            {
                setting.Visit(new SetValueVisitor(token));
                return;
            }

            var value = TypeCache.GetPropertyValue(setting, "Value");
            if (value is IList list)
            {
                UpdateList(list, token);
            }
            else
            {
                DeserializeToExistObject(token, value);
            }
        }

        protected virtual void UpdateSetting(JToken token, object model, PropertyItem setting)
        {
            if (setting.IsLeaf && setting.Property.CanWrite
                && TypeCache.TryConvert((string)token, setting.Property.PropertyType, out var value))
            {
                setting.SetValue(model, value);
            }
        }

        /// <summary>
        /// Items of the same type are updated in place, the others made anew; the list ends as long
        /// as the array.
        /// </summary>
        private void UpdateList(IList list, JToken token)
        {
            if (!(token is JArray items))
            {
                return;
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (i < list.Count && DeserializeToExistObject(items[i], list[i]))
                {
                    continue;
                }
                var item = DeserializeObject(items[i]);
                if (i < list.Count)
                {
                    list[i] = item;
                }
                else
                {
                    list.Add(item);
                }
            }
            while (list.Count > items.Count)
            {
                list.RemoveAt(list.Count - 1);
            }
        }
    }
}
