/*
 * Hook given the owner, property and JSON entry of each non-null leaf property that
 * DisplayDataSerializer writes; the base ToJson adds nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace SignalStudio.Models
{
    public class PropertyMetadataFormater
    {
        public virtual void ToJson(object owner, PropertyInfo propertyInfo, JObject jObject)
        {
        }
    }
}
