/*
 * Shared fixtures for the model and transport tests. Generator is a model with two settings and
 * two methods used by the invoke tests, and Host is an application holding one Generator. FrontEnd
 * connects a CommandClient and queues the text it receives for tests to read in order. Test
 * parallelization is off for the whole assembly, so tests that open server ports and write process
 * files never run at once.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SignalStudio.Models.Tests
{
    public class Generator : ModelBase
    {
        /// <summary>
        /// BuildTree is set here, so Frequency appears in UpdateTree data. Level, without it, is
        /// expected to be absent there.
        /// </summary>
        public DoubleSetting FrequencySetting = new DoubleSetting("Frequency") { BuildTree = true }.Init(1000000.0);
        public EnumSetting<TraceLevel> LevelSetting = new EnumSetting<TraceLevel>("Level").Init(TraceLevel.Info);
        public string Called;

        public double Frequency
        {
            get { return FrequencySetting.Value; }
            set { FrequencySetting.Value = value; }
        }

        public TraceLevel Level
        {
            get { return LevelSetting.Value; }
            set { LevelSetting.Value = value; }
        }

        /// <summary>
        /// Records its arguments as one string, so "c" and 7 become "c7" and a test can see which
        /// call arrived.
        /// </summary>
        public void Configure(string name, int count)
        {
            Called = name + count;
        }

        /// <summary>
        /// Always throws, so tests can check that a failing invoke is reported as a failure and not
        /// rethrown.
        /// </summary>
        public int Fail()
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// The host's root model: an application with a name and one sub-model.
    /// </summary>
    public class Host : ApplicationModel
    {
        public Setting<Generator> GeneratorSetting = new Setting<Generator>("Generator").Init(new Generator());

        public Generator Generator
        {
            get { return GeneratorSetting.Value; }
        }
    }

    /// <summary>
    /// A front end: a CommandClient whose received text waits in a queue.
    /// </summary>
    public sealed class FrontEnd : IDisposable
    {
        public readonly CommandClient Client = new CommandClient();
        private readonly BlockingCollection<string> messages = new BlockingCollection<string>();

        public FrontEnd(int port)
        {
            Client.Url = "ws://localhost:" + port;
            // The handler is attached before Connect, so messages sent right after connecting are
            // queued too.
            Client.MessageReceived += (s, e) => messages.Add(e.Text);
            Assert.True(Client.Connect());
        }

        public JObject Receive()
        {
            // Waits at most 5 seconds for the next message, then parses it as a JSON object.
            Assert.True(messages.TryTake(out var text, 5000), "no message came");
            return JObject.Parse(text);
        }

        public void Dispose()
        {
            Client.Disconnect();
        }

        /// <summary>
        /// Polls the condition for up to 5 seconds, for state that changes on the server's own
        /// threads after a send returns.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 5000), "timed out");
        }
    }
}
