/*
 * Drives SGTransport end to end. Each test starts one on a host named Gen1, connects a FrontEnd
 * client and sends commands as JSON text. It then checks either the host model's state or the
 * messages sent back. Dispose stops and disposes the transport after each test, so the server and
 * process file are released before the next test. Replies are read in arrival order from the
 * FrontEnd queue, and WaitFor covers changes made on server threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SignalStudio.Models.Tests
{
    public class TransportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for each test, so every test gets a fresh
        /// Host.
        /// </summary>
        private readonly Host host = new Host { Name = "Gen1" };
        private SGTransport transport;

        /// <summary>
        /// Starts an SGTransport on host; only ever in the test executable (DEVELOPERS.md).
        /// </summary>
        private void Start()
        {
            Assert.NotEqual("dotnet", Process.GetCurrentProcess().ProcessName);
            transport = new SGTransport(host);
            Assert.True(transport.Start());
        }

        public void Dispose()
        {
            // Null-conditional calls because transport is still null when a test fails before
            // Start.
            transport?.Stop();
            transport?.Dispose();
        }

        [Fact]
        public void StartWritesTheProcessFileAndDisposeDeletesIt()
        {
            Start();
            var file = transport.OutputModel.JsonFileName;
            // The server port must lie in 27631–27650. The process file must end with this process
            // id and record the same port.
            Assert.InRange(transport.Server.Port, 27631, 27650);
            Assert.EndsWith("_" + Environment.ProcessId + "_Models.json", file);
            Assert.Equal(transport.Server.Port, (int)JObject.Parse(File.ReadAllText(file))["ServerPort"]);
            Assert.False(transport.IsConnected());

            // IsConnected turns true once a front end connects, and the check runs before the
            // client disconnects.
            using (new FrontEnd(transport.Server.Port))
            {
                FrontEnd.WaitFor(transport.IsConnected);
            }

            // Stop returns true, and Dispose is expected to remove the process file.
            Assert.True(transport.Stop());
            transport.Dispose();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void BindModelSendsTheModelAndItsSubModelsAndUnbindCountsDown()
        {
            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                // BindModel with an empty path first sends the root model as an UpdateUI message,
                // then the Generator sub-model in a second message. It records one binding under
                // that path.
                front.Client.SendMessage("{\"CommandType\":\"BindModel\",\"Path\":\"\"}");
                var root = front.Receive();
                Assert.Equal("UpdateUI", (string)root["CommandType"]);
                Assert.Equal("Gen1", (string)root["Data"]["Name"]["Value"]);
                var sub = front.Receive();
                Assert.Equal(typeof(Generator).FullName, (string)sub["Data"]["$type"]);
                Assert.Equal(1000000.0, (double)sub["Data"]["Frequency"]["Value"]);
                Assert.Equal(1, transport.BindingDict[""]);

                // Bindings are counted per path. A second bind raises the count to 2, each unbind
                // lowers it by one, and the last unbind removes the key.
                front.Client.SendMessage("{\"CommandType\":\"BindModel\",\"Path\":\"\"}");
                FrontEnd.WaitFor(() => transport.BindingDict[""] == 2);
                front.Client.SendMessage("{\"CommandType\":\"UnbindModel\",\"Path\":\"\"}");
                FrontEnd.WaitFor(() => transport.BindingDict[""] == 1);
                front.Client.SendMessage("{\"CommandType\":\"UnbindModel\",\"Path\":\"\"}");
                FrontEnd.WaitFor(() => !transport.BindingDict.ContainsKey(""));
            }
        }

        [Fact]
        public void SetValueConvertsTheTextToThePropertysType()
        {
            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                // The value arrives as text and must be parsed into the double Frequency,
                // fractional part included.
                front.Client.SendMessage("{\"CommandType\":\"SetValue\",\"Path\":\"Generator\",\"SettingName\":\"Frequency\",\"Value\":\"2000000.5\"}");
                FrontEnd.WaitFor(() => host.Generator.Frequency == 2000000.5);
            }
        }

        [Fact]
        public void GetValueAnswersWithAResult()
        {
            // The level is set before Start, so GetValue reads a non-default value.
            host.Generator.Level = TraceLevel.Warning;
            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                front.Client.SendMessage("{\"CommandType\":\"GetValue\",\"Path\":\"Generator\",\"SettingName\":\"Level\"}");
                var answer = front.Receive();
                Assert.Equal("Result", (string)answer["CommandType"]);
                Assert.True((bool)answer["IsResponse"]);
                Assert.Equal("Warning", (string)answer["Result"]);
            }
        }

        [Fact]
        public void EditAndInvokeCallTheHostsMethod()
        {
            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                // Edit matches the method name regardless of case (configure for Configure) and
                // splits Arguments on commas. It then answers with a Result message.
                front.Client.SendMessage("{\"CommandType\":\"Edit\",\"Path\":\"Generator\",\"SettingName\":\"configure\",\"Arguments\":\"a, 3\"}");
                FrontEnd.WaitFor(() => host.Generator.Called == "a3");
                Assert.Equal("Result", (string)front.Receive()["CommandType"]);

                // Here Invoke takes its arguments from an ArgumentsModel of TextModel entries
                // carried in Data, rather than from the Arguments string.
                var arguments = new ArgumentsModel();
                arguments.Arguments.Add(new TextModel { Text = "b" });
                arguments.Arguments.Add(new TextModel { Text = "4" });
                var invoke = new CommandModel { CommandType = CommandType.Invoke, Path = "Generator", SettingName = "Configure", Data = arguments };
                front.Client.SendMessage(new CommandSerializer().Serialize(invoke));
                FrontEnd.WaitFor(() => host.Generator.Called == "b4");
            }

            // A transport without a host must take an Invoke message without throwing. The test
            // passes as long as OnMessage returns.
            using (var hostless = new SGTransport(null))
            {
                hostless.OnMessage(null, new MessageReceivedEventArgs("{\"CommandType\":\"Invoke\",\"SettingName\":\"configure\"}"));
            }
        }

        [Fact]
        public void NavigateUpdatesThePanelsAndADisconnectClearsThem()
        {
            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                var navigation = new NavigationModel();
                // The panel update is built locally and sent whole in a Navigate command. The
                // transport's NavigationModel is then expected to hold the same panel and target.
                navigation.Update(NavigationService.Keys.CurrentGrid, NavigationService.Values.Spectrum, "Generator");
                var command = new CommandModel { CommandType = CommandType.Navigate, Data = navigation };
                front.Client.SendMessage(new CommandSerializer().Serialize(command));
                FrontEnd.WaitFor(() => transport.NavigationModel.Panels.Count == 1);
                Assert.Equal(NavigationService.Values.Spectrum, transport.NavigationModel.Target.Value);
                Assert.Equal("Generator", transport.NavigationModel.Panels[0].Path);
            }
            // Once the front end disconnects, the transport is expected to clear its panels.
            FrontEnd.WaitFor(() => transport.NavigationModel.Panels.Count == 0);
        }

        [Fact]
        public void TheHostPushesTreesMetadataAndStatus()
        {
            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                // Pushes are sent only after the connection is seen, so the client is there to
                // receive them.
                FrontEnd.WaitFor(transport.IsConnected);
                transport.SendUpdateTree("Generator", host.Generator);
                var tree = front.Receive();
                Assert.Equal("UpdateTree", (string)tree["CommandType"]);
                Assert.Equal(1000000.0, (double)tree["Data"]["Frequency"]);
                // Tree data carries only settings marked BuildTree, as bare values rather than
                // entries with a Value key.
                Assert.Null(tree["Data"]["Level"]);

                transport.SendMetadata("", "Units", "Hz");
                var metadata = front.Receive();
                Assert.Equal("SendMetadata", (string)metadata["CommandType"]);
                Assert.Equal("Units", (string)metadata["Key"]);
                Assert.Equal("Hz", (string)metadata["Value"]);

                transport.SendStatus(new StatusModel { Message = "ready", TraceLevel = TraceLevel.Error });
                var status = front.Receive();
                Assert.Equal("ready", (string)status["Data"]["Message"]);
                // Status is sent with its numeric Level, 4 for Error, the same mapping StatusModel
                // uses.
                Assert.Equal(4, (int)status["Data"]["Level"]);
            }
        }

        [Fact]
        public void TheClientMirrorsUpdatesIntoTheApplicationThePathNames()
        {
            // A separate local tree mirrors the host. Gen1 is the second application, so updates
            // must be routed by the name in the path rather than by position, and the first
            // application must stay untouched.
            var local = new Host { Name = "Gen1" };
            var root = new ApplicationManager();
            root.Applications.Add(new Host { Name = "Other" });
            root.Applications.Add(local);
            var serializer = new CommandSerializer();

            Start();
            using (var front = new FrontEnd(transport.Server.Port))
            {
                FrontEnd.WaitFor(transport.IsConnected);
                var generator = local.Generator;

                host.Generator.Level = TraceLevel.Error;
                transport.SendUpdateUI("Gen1,Generator", host.Generator, 0);
                // ParseCommand applies the received UpdateUI data to the object the path names
                // under root.
                serializer.ParseCommand(front.Receive().ToString(), new CommandModel(), root);
                Assert.Equal(TraceLevel.Error, local.Generator.Level);

                host.Generator.Frequency = 3000000;
                // UpdateTree with path Gen1 carries the whole host tree, and that sets the nested
                // Generator's Frequency.
                transport.SendUpdateTree("Gen1", host);
                serializer.ParseCommand(front.Receive().ToString(), new CommandModel(), root);
                Assert.Equal(3000000, local.Generator.Frequency);

                host.Generator.Level = TraceLevel.Verbose;
                // UpdateData is sent through the raw server using the transport's own serializer.
                var data = new CommandModel { CommandType = CommandType.UpdateData, Path = "Gen1,Generator", Data = host.Generator };
                transport.Server.SendMessage(transport.Serializer.Serialize(data));
                serializer.ParseCommand(front.Receive().ToString(), new CommandModel(), root);
                Assert.Equal(TraceLevel.Verbose, local.Generator.Level);

                // Updates change values in place: the local Generator is still the object captured
                // before any update.
                Assert.Same(generator, local.Generator);
                Assert.Equal(1000000.0, ((Host)root.Applications[0]).Generator.Frequency);
            }

            var plain = new Plain();
            var update = new CommandModel { CommandType = CommandType.UpdateUI, Data = new Plain { Name = "y" } };
            // With no path, UpdateUI data is copied into the given target, which is returned. A
            // Navigate command with a null target returns its NavigationModel.
            Assert.Same(plain, serializer.ParseCommand(serializer.Serialize(update), new CommandModel(), plain));
            Assert.Equal("y", plain.Name);
            var navigate = new CommandModel { CommandType = CommandType.Navigate, Data = new NavigationModel() };
            Assert.IsType<NavigationModel>(serializer.ParseCommand(serializer.Serialize(navigate), new CommandModel(), null));
        }
    }
}
