/*
 * Groups fixed string constants in two nested classes, Keys and Values; each constant's text
 * equals its own name.
 */
namespace SignalStudio.Models
{
    public class NavigationService
    {
        public class Keys
        {
            public const string CurrentGrid = "CurrentGrid";
            public const string Collection = "Collection";
            public const string LowerPanel = "LowerPanel";
        }
        /// <summary>
        /// Because each string equals its name, renaming a constant also changes the string it
        /// gives to any code that compares it.
        /// </summary>
        public class Values
        {
            public const string WaveformGrid = "WaveformGrid";
            public const string CarrierGrid = "CarrierGrid";
            public const string HardwareGrid = "HardwareGrid";
            public const string Summary = "Summary";
            public const string ChannelAllocation = "ChannelAllocation";
            public const string ResourceGrid = "ResourceGrid";
            public const string CCDF = "CCDF";
            public const string Power = "Power";
            public const string IQPlot1 = "IQPlot1";
            public const string IQPlot2 = "IQPlot2";
            public const string Spectrum = "Spectrum";
        }
    }
}
