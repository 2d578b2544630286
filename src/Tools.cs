using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SignalStudio
{
    public static class Tools
    {
        /// <summary>
        /// The assembly of the first frame of trace that is not in assembly.
        /// </summary>
        public static Assembly FindDirectCaller(Assembly assembly, StackTrace trace)
        {
            return trace.GetFrames()
                        .Select(x => x.GetMethod()?.DeclaringType?.Assembly)
                        .FirstOrDefault(x => x != null && x != assembly);
        }

        public static void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }
    }
}
