/*
 * Holds one status entry (id, numeric level, message and time text) as serializable settings, and
 * converts the numeric level to and from System.Diagnostics.TraceLevel. The constructor stamps the
 * current local time, which setting DateTime can overwrite.
 */
using System;
using System.Diagnostics;
using SignalStudio;

namespace SignalStudio.Models
{
    public class StatusModel : ModelBase
    {
        public Int32Setting IdSetting = new Int32Setting("Id").Init(0);
        public Int32Setting LevelSetting = new Int32Setting("Level").Init(0);
        public StringSetting MessageSetting = new StringSetting("Message").Init(string.Empty);
        public StringSetting DateTimeSetting = new StringSetting("DateTime").Init(string.Empty);

        public StatusModel()
        {
            // The time is stored as text in the format given, so readers get it back as a string
            // rather than a DateTime.
            DateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH：mm：ss");
        }

        public int Id
        {
            get
            {
                return IdSetting.Value;
            }
            set
            {
                IdSetting.Value = value;
            }
        }
     
        public int Level
        {
            get
            {
                return LevelSetting.Value;
            }
            set
            {
                LevelSetting.Value = value;
            }
        }

        /// <summary>
        /// Reads and writes go through the numeric Level, so the mapping is lossy: setting Level to
        /// 5 reads back as Error, and writing Error back stores 4.
        /// </summary>
        public TraceLevel TraceLevel
        {
            get
            {
                return ToTraceLevel(Level);
            }
            set
            {
                Level = ToInt32Level(value);
            }
        }

        public string Message
        {
            get
            {
                return MessageSetting.Value;
            }
            set
            {
                MessageSetting.Value = value;
            }
        }

        public string DateTime
        {
            get
            {
                return DateTimeSetting.Value;
            }
            set
            {
                DateTimeSetting.Value = value;
            }
        }     


        /// <summary>
        /// Seven numeric levels fold into five trace levels: 0 and 1 become Verbose, 2 Info, 3
        /// Warning, 4 and 5 Error, and 6 or any other number, negatives included, Off.
        /// </summary>
        public static TraceLevel ToTraceLevel(int level)
        {
            TraceLevel result;
            switch (level)
            {
                case 0:
                case 1:
                    result = TraceLevel.Verbose;
                    break;
                case 6:
                    result = TraceLevel.Off;
                    break;
                case 2:
                    result = TraceLevel.Info;
                    break;
                case 3:
                    result = TraceLevel.Warning;
                    break;
                case 4:
                case 5:
                    result = TraceLevel.Error;
                    break;
                default:
                    result = TraceLevel.Off;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Picks one number per trace level: Verbose gives 0, Info 2, Warning 3, Error 4 and Off 6.
        /// ToTraceLevel(ToInt32Level(x)) therefore returns x for every named level, and an
        /// undefined enum value gives 6.
        /// </summary>
        public static int ToInt32Level(TraceLevel traceLevel)
        {
            int result;
            switch (traceLevel)
            {
                case TraceLevel.Off:
                    result = 6;
                    break;
                case TraceLevel.Error:
                    result = 4;
                    break;
                case TraceLevel.Warning:
                    result = 3;
                    break;
                case TraceLevel.Info:
                    result = 2;
                    break;
                case TraceLevel.Verbose:
                    result = 0;
                    break;
                default:
                    result = 6;
                    break;
            }
            return result;
        }
    }

}
