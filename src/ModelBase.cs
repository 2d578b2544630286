using System;
using System.Collections.Generic;
using System.Reflection;

namespace SignalStudio
{
    /// <summary>
    /// A model whose state lives in its Setting fields, wrapped by properties.
    /// </summary>
    public class ModelBase
    {
        /// <summary>
        /// Told of each edit that BeginEdit opens, except inside a BeginRecall scope. Null unless a
        /// host sets it.
        /// </summary>
        public Action<ModelBase, MethodBase, object[]> Interceptor;

        private int recallCount;

        /// <summary>
        /// The model's setting fields in declaration order, the base class's first, private ones too.
        /// </summary>
        public List<Setting> GetSettings()
        {
            var types = new Stack<Type>();
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                types.Push(type);
            }

            var settings = new List<Setting>();
            foreach (var type in types)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                                                     | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) is Setting setting)
                    {
                        settings.Add(setting);
                    }
                }
            }
            return settings;
        }

        public IDisposable BeginEdit(MethodBase method, params object[] args)
        {
            if (Interceptor != null && recallCount == 0)
            {
                Interceptor(this, method, args);
            }
            return new Scope(null);
        }

        /// <summary>
        /// Edits inside this scope replay what the other side did, so the Interceptor is not told.
        /// </summary>
        public IDisposable BeginRecall()
        {
            recallCount++;
            return new Scope(() => recallCount--);
        }

        private class Scope : IDisposable
        {
            private Action onDispose;

            public Scope(Action onDispose)
            {
                this.onDispose = onDispose;
            }

            public void Dispose()
            {
                onDispose?.Invoke();
                onDispose = null;
            }
        }
    }
}
