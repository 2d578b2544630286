using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SignalStudio
{
    /// <summary>
    /// Reflection over a type, made once a type, and the text conversions that commands need.
    /// </summary>
    public static class TypeCache
    {
        private static readonly ConcurrentDictionary<Type, TypeItem> items = new ConcurrentDictionary<Type, TypeItem>();

        public static TypeItem GetItem(Type type)
        {
            return items.GetOrAdd(type, x => new TypeItem(x));
        }

        /// <summary>
        /// The public property's value; null when obj is null or has no such property.
        /// </summary>
        public static object GetPropertyValue(object obj, string name)
        {
            var item = FindProperty(obj, name);
            return item == null ? null : item.GetValue(obj);
        }

        /// <summary>
        /// Sets the property from text; false when there is no such writable property or the text
        /// doesn't convert to its type.
        /// </summary>
        public static bool SetPropertyText(object obj, string name, string text)
        {
            var item = FindProperty(obj, name);
            if (item == null || !item.Property.CanWrite || !TryConvert(text, item.Property.PropertyType, out var value))
            {
                return false;
            }
            item.SetValue(obj, value);
            return true;
        }

        /// <summary>
        /// A primitive, string, enum or decimal: a value, not a model.
        /// </summary>
        public static bool IsLeafType(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        /// <summary>
        /// Text to a value of type, in the invariant culture; enums by name.
        /// </summary>
        public static bool TryConvert(string text, Type type, out object value)
        {
            try
            {
                value = type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        private static PropertyItem FindProperty(object obj, string name)
        {
            if (obj == null)
            {
                return null;
            }
            return GetItem(obj.GetType()).PropertyItems.FirstOrDefault(x => x.Property.Name == name && !x.IsIndexer);
        }
    }

    public class TypeItem
    {
        public TypeItem(Type type)
        {
            PropertyItems = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                .Select(x => new PropertyItem(x)).ToList();
            MethodDict = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                             .GroupBy(x => x.Name)
                             .ToDictionary(x => x.Key, x => x.Select(m => new MethodItem(m)).ToList());
        }

        public List<PropertyItem> PropertyItems { get; private set; }

        /// <summary>
        /// The public instance methods by name, each name with its overloads.
        /// </summary>
        public Dictionary<string, List<MethodItem>> MethodDict { get; private set; }

        /// <summary>
        /// The method of that name whose parameter count fits args; null when none does.
        /// </summary>
        public MethodItem GetMethodItem(string name, string[] args)
        {
            if (!MethodDict.TryGetValue(name, out var methods))
            {
                return null;
            }
            var count = MethodItem.Arguments(args).Length;
            return methods.FirstOrDefault(x => x.Parameters.Length == count);
        }

        public InvokerResult TextInvoke(object target, string name, string[] args)
        {
            var method = GetMethodItem(name, args);
            return method == null ? new InvokerResult() : method.TextInvoke(target, args);
        }
    }

    public class PropertyItem
    {
        public PropertyItem(PropertyInfo property)
        {
            Property = property;
            IsLeaf = TypeCache.IsLeafType(property.PropertyType);
            IsIndexer = property.GetIndexParameters().Length > 0;
        }

        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// The property holds a value: a primitive, string, enum or decimal.
        /// </summary>
        public bool IsLeaf { get; private set; }
        public bool IsIndexer { get; private set; }

        public object GetValue(object obj)
        {
            return Property.GetValue(obj);
        }

        public void SetValue(object obj, object value)
        {
            Property.SetValue(obj, value);
        }
    }

    public class MethodItem
    {
        public MethodItem(MethodInfo method)
        {
            Method = method;
            Parameters = method.GetParameters();
        }

        public MethodInfo Method { get; private set; }
        public ParameterInfo[] Parameters { get; private set; }

        /// <summary>
        /// Calls the method with args converted from text. Not a success when the count doesn't fit,
        /// an argument doesn't convert or the call throws.
        /// </summary>
        public InvokerResult TextInvoke(object target, string[] args)
        {
            var result = new InvokerResult();
            args = Arguments(args);
            if (args.Length != Parameters.Length)
            {
                return result;
            }

            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (!TypeCache.TryConvert(args[i], Parameters[i].ParameterType, out values[i]))
                {
                    return result;
                }
            }

            try
            {
                var ret = Method.Invoke(target, values);
                result.ReturnText = ret == null ? string.Empty : ret.ToString();
                result.Sucess = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// A lone empty string, which "".Split(',') gives, is no argument.
        /// </summary>
        internal static string[] Arguments(string[] args)
        {
            return args.Length == 1 && args[0] == string.Empty ? new string[0] : args;
        }
    }

    public class InvokerResult
    {
        public bool Sucess { get; set; }
        public string ReturnText { get; set; }
    }
}
