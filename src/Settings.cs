using System;
using System.Collections;

namespace SignalStudio
{
    /// <summary>
    /// A named value of a model, with the metadata that a front end shows beside it.
    /// </summary>
    public class Setting
    {
        public Setting(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool ReadOnly { get; set; }
        public bool Visible { get; set; } = true;
        public bool Serializable { get; set; } = true;

        /// <summary>
        /// Only settings marked BuildTree are written in tree mode (JsonSerializer.TreeMode).
        /// </summary>
        public bool BuildTree { get; set; }

        public virtual bool IsLeaf
        {
            get { return true; }
        }

        public virtual bool IsEnum
        {
            get { return false; }
        }

        public virtual IEnumerable CommonValidValues
        {
            get { return new object[0]; }
        }

        public virtual void Parse(string text)
        {
        }

        public virtual void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A setting that holds a value of T. One that holds a model or a collection is not a leaf.
    /// </summary>
    public class Setting<T> : Setting
    {
        public Setting(string name) : base(name)
        {
        }

        public T Value { get; set; }

        public override bool IsLeaf
        {
            get { return TypeCache.IsLeafType(typeof(T)); }
        }

        /// <summary>
        /// Text that doesn't convert to T leaves the value as it is.
        /// </summary>
        public override void Parse(string text)
        {
            if (TypeCache.TryConvert(text, typeof(T), out var value))
            {
                Value = (T)value;
            }
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }

    public static class SettingExtensions
    {
        /// <summary>
        /// Sets the first value and returns the same setting, typed as it was made.
        /// </summary>
        public static TSetting Init<TSetting, T>(this TSetting setting, T value) where TSetting : Setting<T>
        {
            setting.Value = value;
            return setting;
        }
    }

    public class BoolSetting : Setting<bool>
    {
        public BoolSetting(string name) : base(name)
        {
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }

    public class StringSetting : Setting<string>
    {
        public StringSetting(string name) : base(name)
        {
        }

        public int MaxLength { get; set; } = int.MaxValue;

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }

    /// <summary>
    /// Min and Max default to the type's extremes, Step and NepStep to 0: unbounded and unset.
    /// </summary>
    public class NumericSetting<T> : Setting<T> where T : struct
    {
        public NumericSetting(string name, T min, T max) : base(name)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }
        public T Step { get; set; }
        public T NepStep { get; set; }
    }

    public class Int32Setting : NumericSetting<int>
    {
        public Int32Setting(string name) : base(name, int.MinValue, int.MaxValue)
        {
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }

    public class Int64Setting : NumericSetting<long>
    {
        public Int64Setting(string name) : base(name, long.MinValue, long.MaxValue)
        {
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }

    public class DoubleSetting : NumericSetting<double>
    {
        public DoubleSetting(string name) : base(name, double.MinValue, double.MaxValue)
        {
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }

    /// <summary>
    /// Every value of T is valid; Parse reads a name (or a number).
    /// </summary>
    public class EnumSetting<T> : Setting<T> where T : struct, Enum
    {
        public EnumSetting(string name) : base(name)
        {
        }

        public override bool IsEnum
        {
            get { return true; }
        }

        public override IEnumerable CommonValidValues
        {
            get { return Enum.GetValues(typeof(T)); }
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }

    /// <summary>
    /// A leaf with no value: only its name and metadata reach the front end.
    /// </summary>
    public class ContextSetting : Setting
    {
        public ContextSetting(string name) : base(name)
        {
        }

        public override void Visit(SettingVisitor visitor)
        {
            visitor.Dispatch(this);
        }
    }
}
