using System.IO;

namespace SignalStudio
{
    public static class StaticMethods
    {
        /// <summary>
        /// Creates the folder when it is missing.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
