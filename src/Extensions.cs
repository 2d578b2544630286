using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SignalStudio
{
    public static class Extensions
    {
        /// <summary>
        /// The parent process, from the parent id in the process's stat entry of the proc file
        /// system; null when it can't be found.
        /// </summary>
        public static Process Parent(this Process process)
        {
            try
            {
                // "pid (name) state ppid ...": the name may hold spaces, so count from its last ')'.
                var stat = File.ReadAllText("/proc/" + process.Id + "/stat");
                var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                return Process.GetProcessById(int.Parse(fields[1]));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The comma-separated parts, trimmed; none for an empty string.
        /// </summary>
        public static string[] SplitByComma(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new string[0];
            }
            return text.Split(',').Select(x => x.Trim()).ToArray();
        }
    }
}
