using System;
using Newtonsoft.Json.Linq;

namespace SignalStudio
{
    /// <summary>
    /// Visits the kinds of setting. Each Dispatch falls back to the next more general one, so a
    /// visitor overrides only the kinds it treats apart.
    /// </summary>
    public abstract class SettingVisitor
    {
        public virtual void Dispatch(Setting setting)
        {
        }

        public virtual void Dispatch<T>(Setting<T> setting)
        {
            Dispatch((Setting)setting);
        }

        public virtual void Dispatch<T>(EnumSetting<T> setting) where T : struct, Enum
        {
            Dispatch<T>((Setting<T>)setting);
        }

        public virtual void Dispatch(BoolSetting setting)
        {
            Dispatch<bool>(setting);
        }

        public virtual void Dispatch(StringSetting setting)
        {
            Dispatch<string>(setting);
        }

        public virtual void Dispatch(Int32Setting setting)
        {
            Dispatch<int>(setting);
        }

        public virtual void Dispatch(Int64Setting setting)
        {
            Dispatch<long>(setting);
        }

        public virtual void Dispatch(DoubleSetting setting)
        {
            Dispatch<double>(setting);
        }

        public virtual void Dispatch(ContextSetting setting)
        {
            Dispatch((Setting)setting);
        }
    }

    /// <summary>
    /// Writes a leaf setting into Target under its Name as a plain value, an enum by its name.
    /// </summary>
    public class GetValueVisitor : SettingVisitor
    {
        public JObject Target { get; private set; }

        public GetValueVisitor(JObject target)
        {
            Target = target;
        }

        public override void Dispatch<T>(Setting<T> setting)
        {
            Target[setting.Name] = new JValue((object)setting.Value);
        }

        public override void Dispatch<T>(EnumSetting<T> setting)
        {
            Target[setting.Name] = setting.ToString();
        }
    }

    /// <summary>
    /// Sets a leaf setting from a plain value, an enum from its name or its number.
    /// </summary>
    public class SetValueVisitor : SettingVisitor
    {
        public JToken Target { get; private set; }

        public SetValueVisitor(JToken target)
        {
            Target = target;
        }

        public override void Dispatch(Setting setting)
        {
            setting.Parse((string)Target);
        }
    }
}
