/*
 * Exercises the model layer through what it produces: DisplayDataSerializer output and round trips
 * for each setting kind and for a plain object, CommandModel path lookup with reflective set, get
 * and invoke, the OutputModel process file, the StatusModel level mapping and NavigationModel
 * panel updates. The classes at the top are fixtures. SettingsModel holds one setting of each
 * kind, each with non-default metadata, so the JSON shows which metadata each kind carries. Plain
 * has only auto-properties, and UnitFormater adds one key per property. Each test builds its own
 * objects and checks them only through public members.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SignalStudio.Models.Tests
{
    /// <summary>
    /// Each setting gets a non-default value or metadata, so the serialized entries show what is
    /// kept. GeneratorSetting holds a nested model, which the first test expects to be left out of
    /// display data.
    /// </summary>
    public class SettingsModel : ModelBase
    {
        public BoolSetting OnSetting = new BoolSetting("On").Init(true);
        public StringSetting TextSetting = new StringSetting("Text") { MaxLength = 8 }.Init("abc");
        /// <summary>
        /// Min, Max and Step set here are the three keys the first test expects on the Count entry.
        /// NepStep stays unset and is expected to be absent.
        /// </summary>
        public Int32Setting CountSetting = new Int32Setting("Count") { Min = 0, Max = 10, Step = 2 }.Init(5);
        /// <summary>
        /// No range metadata is set, and the test expects none of the four range keys on the Big
        /// entry. Unset metadata is therefore left out rather than written as defaults.
        /// </summary>
        public Int64Setting BigSetting = new Int64Setting("Big").Init(1L << 40);
        /// <summary>
        /// Only NepStep is set among the range names, so the Gain entry is expected to carry just
        /// that one key, plus ReadOnly as true.
        /// </summary>
        public DoubleSetting GainSetting = new DoubleSetting("Gain") { NepStep = 0.5, ReadOnly = true }.Init(1.5);
        /// <summary>
        /// Visible false must come back over the true set on the copy, because the re-serialized
        /// text has to match exactly.
        /// </summary>
        public EnumSetting<TraceLevel> LevelSetting = new EnumSetting<TraceLevel>("Level") { Visible = false }.Init(TraceLevel.Error);
        public ContextSetting ContextSetting = new ContextSetting("Context");
        public Setting<Generator> GeneratorSetting = new Setting<Generator>("Generator").Init(new Generator());
    }

    /// <summary>
    /// A class with no settings at all. SerializeObject still writes each public property as an
    /// entry with a Value, and Deserialize writes those values back. Missing stays null to cover a
    /// property with no value.
    /// </summary>
    public class Plain
    {
        public string Name { get; set; } = "x";
        public int Count { get; set; } = 3;
        public double Gain { get; set; } = 0.25;
        public bool On { get; set; } = true;
        public TraceLevel Level { get; set; } = TraceLevel.Warning;
        public string Missing { get; set; }
    }

    /// <summary>
    /// Called once per written property. It adds a Unit key built from the property name, so the
    /// Name entry gains "Name unit".
    /// </summary>
    public class UnitFormater : PropertyMetadataFormater
    {
        public override void ToJson(object owner, PropertyInfo propertyInfo, JObject jObject)
        {
            jObject["Unit"] = propertyInfo.Name + " unit";
        }
    }

    public class ModelTests
    {
        [Fact]
        public void DisplayDataCarriesEachSettingKindWithItsMetadataBothWays()
        {
            var serializer = new DisplayDataSerializer();
            var text = serializer.Serialize(new SettingsModel());
            var json = JObject.Parse(text);

            // Keys reports which of the range names appear on an entry. The expected arrays follow
            // the order the names are passed in, not the JSON order.
            Assert.Equal(8, (int)json["Text"]["MaxLength"]);
            Assert.Equal(new[] { "Min", "Max", "Step" }, Keys(json["Count"], "Min", "Max", "Step", "NepStep"));
            Assert.Empty(Keys(json["Big"], "Min", "Max", "Step", "NepStep"));
            Assert.Equal(new[] { "NepStep" }, Keys(json["Gain"], "Min", "Max", "Step", "NepStep"));
            Assert.True((bool)json["Gain"]["ReadOnly"]);
            // Enum values are written by name. ValidValues lists the underlying integers of all
            // five TraceLevel members, 0 through 4.
            Assert.Equal("Error", (string)json["Level"]["Value"]);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, json["Level"]["ValidValues"].ToObject<int[]>());
            Assert.Equal("ContextSetting", (string)json["Context"]["$type"]);
            // A nested model setting is expected to be absent from display data.
            Assert.Null(json["Generator"]);

            // The copy is changed in value or metadata on several setting kinds. If the
            // re-serialized text equals the original, Deserialize must have overwritten both
            // values and metadata.
            var back = new SettingsModel();
            back.OnSetting.Value = false;
            back.TextSetting.Init("").MaxLength = 1;
            back.CountSetting.Init(0).Max = 99;
            back.GainSetting.ReadOnly = false;
            back.LevelSetting.Init(TraceLevel.Off).Visible = true;
            Assert.Equal(true, serializer.Deserialize(text, back));
            Assert.Equal(text, serializer.Serialize(back));

            // Once SettingsModel is registered on the Activator, the one-argument Deserialize is
            // expected to build a fresh instance whose output equals the original text.
            serializer.Activator.RegisterType(typeof(SettingsModel), null);
            Assert.Equal(text, serializer.Serialize(serializer.Deserialize(text)));
        }

        [Fact]
        public void DisplayDataWritesAPlainObjectAsValueEntriesAndReadsThemBack()
        {
            var serializer = new DisplayDataSerializer { Formater = new UnitFormater() };
            var json = serializer.SerializeObject(new Plain());
            Assert.Equal("x", (string)json["Name"]["Value"]);
            Assert.Equal("Name unit", (string)json["Name"]["Unit"]);
            Assert.Equal("Warning", (string)json["Level"]["Value"]);
            // The null Missing property still gets an entry, but an empty one, even though a
            // formatter is set.
            Assert.Empty(json["Missing"]);

            // Every property starts different from its default. Missing holds a value that the
            // empty entry must not overwrite, as the tuple check below confirms.
            var back = new Plain { Name = "", Count = 0, Gain = 0, On = false, Level = TraceLevel.Off, Missing = "kept" };
            serializer.Deserialize(json.ToString(), back);
            Assert.Equal(("x", 3, 0.25, true, TraceLevel.Warning, "kept"), (back.Name, back.Count, back.Gain, back.On, back.Level, back.Missing));
        }

        [Fact]
        public void PathOperationsWalkNamesAndIndexesAndFailWhereNothingFits()
        {
            var root = new ApplicationManager();
            root.Applications.Add(new Host());
            root.Applications.Add(new Host());
            var generator = ((Host)root.Applications[1]).Generator;
            // A path is a comma-separated list of names and list indexes, and spaces after the
            // commas are allowed. This one names the Generator of the second application.
            Assert.Same(generator, CommandModel.FindModel(root, "Applications, 1, Generator"));

            // Value is text that TrySetValue converts to the double Frequency. When conversion
            // fails or the setting name doesn't match, TrySetValue returns false instead of
            // throwing.
            var command = new CommandModel { Path = "Applications,1,Generator", SettingName = "Frequency", Value = "5" };
            Assert.True(command.TrySetValue(root));
            Assert.Equal(5, generator.Frequency);
            command.Value = "five";
            Assert.False(command.TrySetValue(root));
            command.SettingName = "Missing";
            Assert.False(command.TrySetValue(root));
            Assert.False(command.TryGetValue(root));
            command.SettingName = "Level";
            Assert.True(command.TryGetValue(root));
            // TryGetValue writes the result back into Value as text, here the enum name.
            Assert.Equal("Info", command.Value);

            command.SettingName = "Configure";
            // Arguments is a comma list converted per parameter, so "c, 7" calls Configure("c",
            // 7). Too few arguments, or one that can't be converted, makes TryInvoke return false.
            command.Arguments = "c, 7";
            Assert.True(command.TryInvoke(root));
            Assert.Equal("c7", generator.Called);
            command.Arguments = "c";
            Assert.False(command.TryInvoke(root));
            command.Arguments = "c,x";
            Assert.False(command.TryInvoke(root));
            // A method that throws is also reported as false.
            command.SettingName = "Fail";
            command.Arguments = "";
            Assert.False(command.TryInvoke(root));

            // FindAssign resolves Path and stores the found object in Data. With a null root it
            // returns false.
            command.Path = "Applications,0";
            Assert.True(command.FindAssign(root));
            Assert.Same(root.Applications[0], command.Data);
            Assert.False(command.FindAssign(null));
        }

        [Fact]
        public void OutputModelWritesTheProcessFileAndRemovesFilesOfEndedProcesses()
        {
            // ProcessId is this process's real id, so its file must stay. The ended file names
            // process id -2, which can never be running, and Write is expected to delete that
            // file.
            var model = new OutputModel { ParentProcessName = "host", ParentProcessId = 1, ProcessName = "gen", ProcessId = System.Environment.ProcessId, ServerPort = 27631 };
            var folder = model.GetProcessListPath();
            var ended = Path.Combine(folder, "gone_-1_gone_-2_Lib.json");
            File.WriteAllText(ended, "{}");

            model.Write();
            try
            {
                // The file name joins parent name, parent id, process name and process id with
                // underscores, followed by the Models.Tests suffix and .json.
                Assert.Equal(Path.Combine(folder, "host_1_gen_" + model.ProcessId + "_Models.Tests.json"), model.JsonFileName);
                var json = JObject.Parse(File.ReadAllText(model.JsonFileName));
                Assert.Equal(1, (int)json["ParentProcessId"]);
                Assert.Equal(27631, (int)json["ServerPort"]);
                Assert.False(File.Exists(Path.Combine(folder, "__writing__")));
                Assert.False(File.Exists(ended));
            }
            finally
            {
                // The file is deleted even when an assertion fails, so a later run finds no
                // leftover file for this process id.
                File.Delete(model.JsonFileName);
            }
        }

        [Fact]
        public void StatusLevelsMapToTraceLevelsBothWays()
        {
            // Status levels 0 through 7 map to: 0 and 1 Verbose, 2 Info, 3 Warning, 4 and 5 Error,
            // 6 and 7 Off.
            var expected = new[] { TraceLevel.Verbose, TraceLevel.Verbose, TraceLevel.Info, TraceLevel.Warning, TraceLevel.Error, TraceLevel.Error, TraceLevel.Off, TraceLevel.Off };
            for (int level = 0; level < expected.Length; level++)
            {
                Assert.Equal(expected[level], StatusModel.ToTraceLevel(level));
            }
            var status = new StatusModel();
            // In the other direction, each TraceLevel maps to a single status level. An undefined
            // value such as 9 gives 6, the same as Off.
            foreach (var (traceLevel, level) in new[] { (TraceLevel.Off, 6), (TraceLevel.Error, 4), (TraceLevel.Warning, 3), (TraceLevel.Info, 2), (TraceLevel.Verbose, 0), ((TraceLevel)9, 6) })
            {
                status.TraceLevel = traceLevel;
                Assert.Equal(level, status.Level);
            }
        }

        [Fact]
        public void NavigationUpdateAddsAndChangesPanelsAndCopiesThemToTarget()
        {
            var navigation = new NavigationModel();
            var edits = 0;
            // Counts calls routed through the interceptor. The total of 4 after these four Update
            // calls is checked again after the recall block, to show the call made during recall
            // adds none.
            navigation.Interceptor = (model, method, args) => edits++;

            Assert.True(navigation.Update("Grid", "Spectrum", "a"));
            // The same key, value and path again changes nothing and returns false. A new value
            // under an existing key replaces that panel rather than adding another.
            Assert.False(navigation.Update("Grid", "Spectrum", "a"));
            Assert.True(navigation.Update("Grid", "Power", "a"));
            Assert.True(navigation.Update("Lower", "CCDF", "b"));
            Assert.Equal(new[] { "Grid Power a", "Lower CCDF b" }, navigation.Panels.ConvertAll(x => x.Key + " " + x.Value + " " + x.Path));
            // Target holds the last updated panel as a copy, equal in fields but not one of the
            // list's own entries.
            Assert.Equal("Lower CCDF b", navigation.Target.Key + " " + navigation.Target.Value + " " + navigation.Target.Path);
            Assert.DoesNotContain(navigation.Target, navigation.Panels);
            Assert.Equal(4, edits);

            using (navigation.BeginRecall())
            {
                Assert.False(navigation.Update("Lower", "CCDF", "b"));
            }
            Assert.Equal(4, edits);
        }

        /// <summary>
        /// Returns the given names that exist on the entry, in the order passed, so the result can
        /// be compared with a fixed array.
        /// </summary>
        private static string[] Keys(JToken entry, params string[] names)
        {
            return System.Array.FindAll(names, x => entry[x] != null);
        }
    }
}
