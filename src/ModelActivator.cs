using System;
using System.Collections.Generic;

namespace SignalStudio
{
    /// <summary>
    /// Names the types that a serializer writes, and makes objects of the registered names only.
    /// </summary>
    public class ModelActivator
    {
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private readonly Dictionary<Type, string> names = new Dictionary<Type, string>();

        /// <summary>
        /// A null name stands for the type's full name.
        /// </summary>
        public void RegisterType(Type type, string name)
        {
            name = name ?? type.FullName;
            types[name] = type;
            names[type] = name;
        }

        public string BindToName(object obj)
        {
            var type = obj.GetType();
            return names.TryGetValue(type, out var name) ? name : type.FullName;
        }

        /// <summary>
        /// A new object of the type registered under name; null for a name not registered.
        /// </summary>
        public object CreateInstance(string name)
        {
            return name != null && types.TryGetValue(name, out var type) ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// The type that a model was made from: here the type itself.
        /// </summary>
        public static Type GetOriginType(Type type)
        {
            return type;
        }
    }
}
