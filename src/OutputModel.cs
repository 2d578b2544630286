/*
 * Holds facts about a process as settings (names, ids, ports, library name, time, file names) and
 * writes them as a JSON file in a per-user process list folder. Write first fills an empty
 * LibraryName from the assembly Tools.FindDirectCaller picks out of the current stack trace. It
 * then serializes the model, writes a marker file and then the JSON file, and deletes the marker.
 * Finally it prunes files in the folder whose paths match too few running process ids.
 * buildFullName derives the default path from the process names and ids, and GetProcessListPath
 * builds the folder path and passes it to StaticMethods.CreateDirectory on every call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SignalStudio.Models
{
    public class OutputModel : ModelBase
    {
        public StringSetting JsonFileNameSetting = new StringSetting("JsonFileName").Init("");
        public StringSetting LibraryNameSetting = new StringSetting("LibraryName").Init("");
        Int32Setting ParentProcessIdSetting = new Int32Setting("ParentProcessId");
        public StringSetting ParentProcessNameSetting = new StringSetting("ParentProcessName").Init("");
        public Int32Setting ProcessIdSetting = new Int32Setting("ProcessId");
        public StringSetting ProcessNameSetting = new StringSetting("ProcessName").Init("");
        public StringSetting FileNameSetting = new StringSetting("FileName").Init("");
        public StringSetting TimeSetting = new StringSetting("Time").Init("");
        public Int32Setting ServerPortSetting = new Int32Setting("ServerPort");
        public Int32Setting ClientProcessIdSetting = new Int32Setting("ClientProcessId");
        public Int32Setting ProxyPortSetting = new Int32Setting("ProxyPort");
        public Int32Setting PlotPortSetting = new Int32Setting("PlotPort");

        // Properties

        public string JsonFileName
        {
            get
            {
                return JsonFileNameSetting.Value;
            }
            set
            {
                JsonFileNameSetting.Value = value;
            }
        }

        public string LibraryName
        {
            get
            {
                return LibraryNameSetting.Value;
            }
            set
            {
                LibraryNameSetting.Value = value;
            }
        }

        public int ParentProcessId
        {
            get
            {
                return ParentProcessIdSetting.Value;
            }
            set
            {
                ParentProcessIdSetting.Value = value;
            }
        }

        public string ParentProcessName
        {
            get
            {
                return ParentProcessNameSetting.Value;
            }
            set
            {
                ParentProcessNameSetting.Value = value;
            }
        }

        public int ProcessId
        {
            get
            {
                return ProcessIdSetting.Value;
            }
            set
            {
                ProcessIdSetting.Value = value;
            }
        }

        public string ProcessName
        {
            get
            {
                return ProcessNameSetting.Value;
            }
            set
            {
                ProcessNameSetting.Value = value;
            }
        }

        public string FileName
        {
            get
            {
                return FileNameSetting.Value;
            }
            set
            {
                FileNameSetting.Value = value;
            }
        }

        public string Time
        {
            get
            {
                return TimeSetting.Value;
            }
            set
            {
                TimeSetting.Value = value;
            }
        }

        public int ServerPort
        {
            get
            {
                return ServerPortSetting.Value;
            }
            set
            {
                ServerPortSetting.Value = value;
            }
        }

        public int ClientProcessId
        {
            get
            {
                return ClientProcessIdSetting.Value;
            }
            set
            {
                ClientProcessIdSetting.Value = value;
            }
        }

        public int ProxyPort
        {
            get
            {
                return ProxyPortSetting.Value;
            }
            set
            {
                ProxyPortSetting.Value = value;
            }
        }

        public int PlotPort
        {
            get
            {
                return PlotPortSetting.Value;
            }
            set
            {
                PlotPortSetting.Value = value;
            }
        }

        /// <summary>
        /// Name of the marker file that Write creates in the folder, holding ProcessName, and
        /// deletes once the JSON file is written.
        /// </summary>
        private const string WRITING = "__writing__";
        private const string READING = "__reading__";

        /// <summary>
        /// Example: parent "host" id 10, process "gen" id 42 and library "Lib" give
        /// host_10_gen_42_Lib.json in the process list folder. Each id sits between underscores,
        /// which is the pattern the pruning in Write searches for.
        /// </summary>
        public virtual string buildFullName()
        {
            string uniqueProcessName = string.Format("{0}_{1}_{2}_{3}",
                                                ParentProcessName,
                                                ParentProcessId,
                                                ProcessName,
                                                ProcessId);

            uniqueProcessName += "_" + LibraryName;
            uniqueProcessName += ".json";

            return Path.Combine(GetProcessListPath(), uniqueProcessName);
        }

        public virtual void Write(string fileName = "")
        {
            // LibraryName is filled before serializing so that the written text includes it.
            if (LibraryName.Length == 0)
            {
                var asm = Tools.FindDirectCaller(typeof(Transport).Assembly, new StackTrace());
                LibraryName = asm.GetName().Name;
            }

            JsonSerializer js = new JsonSerializer();
            // The text is produced here, so it carries the JsonFileName from before this call; the
            // assignment below changes only the model in memory.
            var text = js.Serialize(this);

            string jsonFileName = buildFullName();

            // A non-empty fileName replaces the built path exactly as given; it is not combined
            // with the process list folder.
            if (fileName.Length != 0)
            {
                jsonFileName = fileName;
            }

            JsonFileName = jsonFileName;

            string writingFileName = Path.Combine(GetProcessListPath(), WRITING);
            Tools.WriteAllText(writingFileName, ProcessName);

            Tools.WriteAllText(jsonFileName, text);

            File.Delete(writingFileName);

            // Every file in the folder is checked, and IndexOf runs on the full path, not just the
            // file name. Process.GetProcesses is queried again for each file.
            foreach (var file in Directory.GetFiles(GetProcessListPath()))
            {
                int cnt = 0;

                foreach (var process in Process.GetProcesses())
                {
                    var key = "_" + process.Id + "_";
                    // A file is kept once two matches are counted. Each running process whose
                    // "_id_" appears in the name counts once. A name holding this process's "_id_"
                    // counts once per running process, so this process's own file is always kept.
                    if (file.IndexOf(key) >= 0 || file.IndexOf("_" + ProcessId + "_") >= 0)
                    {
                        ++cnt;
                        if (cnt >= 2)
                        {
                            break;
                        }
                    }
                }

                // Example: with only processes 10 and 42 running and ProcessId 42,
                // host_10_gen_7_Lib.json counts once and is deleted, while host_10_gen_42_Lib.json
                // is kept. With process 7 also running, the first file would count twice and stay.
                if (cnt < 2)
                {
                    File.Delete(file);
                }
            }

        }

        /// <summary>
        /// Builds a fixed four-folder path under the user's application data folder with nested
        /// two-argument Path.Combine calls, and recomputes it on each call.
        /// </summary>
        public String GetProcessListPath()
        {
            string processListPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(
              Environment.SpecialFolder.ApplicationData)
              , "Keysight")
              , "PathWave")
              , "SignalGenerator")
              , "ProcessList");

            StaticMethods.CreateDirectory(processListPath);
            return processListPath;
        }
    }
}
