/*
 * Hosts a small model tree: Instrument keeps a name, an output flag, a log level and a Generator
 * sub-model in Setting fields, with properties that read and write each Value. Main builds the
 * tree, hands it to an SGTransport, prints where it listens and blocks until Enter. It then calls
 * Stop before Dispose.
 */
using System;
using System.Diagnostics;
using SignalStudio;
using SignalStudio.Models;

namespace Example
{
    /// <summary>
    /// The host's root model: a few settings and one sub-model.
    /// </summary>
    public class Instrument : ModelBase
    {
        /// <summary>
        /// Init sets the first value and returns the StringSetting still typed as such, so the
        /// field keeps its concrete type.
        /// </summary>
        public StringSetting NameSetting = new StringSetting("Name").Init("Example");
        /// <summary>
        /// With no Init, Output starts at false.
        /// </summary>
        public BoolSetting OutputSetting = new BoolSetting("Output");
        public EnumSetting<TraceLevel> LogLevelSetting = new EnumSetting<TraceLevel>("LogLevel").Init(TraceLevel.Info);
        /// <summary>
        /// The Generator is made with the field, and the Generator property has no setter, so
        /// replacing it means setting GeneratorSetting.Value.
        /// </summary>
        public Setting<Generator> GeneratorSetting = new Setting<Generator>("Generator").Init(new Generator());

        public string Name
        {
            get { return NameSetting.Value; }
            set { NameSetting.Value = value; }
        }

        public bool Output
        {
            get { return OutputSetting.Value; }
            set { OutputSetting.Value = value; }
        }

        public TraceLevel LogLevel
        {
            get { return LogLevelSetting.Value; }
            set { LogLevelSetting.Value = value; }
        }

        public Generator Generator
        {
            get { return GeneratorSetting.Value; }
        }
    }

    public class Generator : ModelBase
    {
        public DoubleSetting FrequencySetting = new DoubleSetting("Frequency") { Min = 0 }.Init(1000000.0);
        /// <summary>
        /// Amplitude starts at -10, inside the range -100 to 20.
        /// </summary>
        public Int32Setting AmplitudeSetting = new Int32Setting("Amplitude") { Min = -100, Max = 20 }.Init(-10);

        public double Frequency
        {
            get { return FrequencySetting.Value; }
            set { FrequencySetting.Value = value; }
        }

        public int Amplitude
        {
            get { return AmplitudeSetting.Value; }
            set { AmplitudeSetting.Value = value; }
        }

        public void Shift(double offset)
        {
            // This goes through the Frequency property, so Shift(500) from 1000000 leaves 1000500
            // and prints that.
            Frequency += offset;
            Console.WriteLine("Shift(" + offset + "): Frequency is now " + Frequency);
        }
    }

    public static class Program
    {
        public static int Main()
        {
            // SGTransport.Start kills the parent of every other process of the same name: never
            // under a process named dotnet.
            if (Process.GetCurrentProcess().ProcessName == "dotnet")
            {
                Console.WriteLine("Start the example with: dotnet run --project example");
                // Both failure paths exit with 1, and a normal stop exits with 0.
                return 1;
            }

            var transport = new SGTransport(new Instrument());
            if (!transport.Start())
            {
                Console.WriteLine("The transport did not start.");
                return 1;
            }
            Console.WriteLine("Listening on ws://localhost:" + transport.Server.Port + "/");
            Console.WriteLine("Process file: " + transport.OutputModel.JsonFileName);
            Console.WriteLine("Press Enter to stop.");
            // ReadLine keeps the process alive until Enter or the end of input.
            Console.ReadLine();

            transport.Stop();
            transport.Dispose();
            return 0;
        }
    }
}
