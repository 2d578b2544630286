/*
 * Sends Info through LogBase, and Warning through its subclass Log, each as one Trace call.
 */
using System.Diagnostics;

namespace SignalStudio
{
    /// <summary>
    /// Log lines, written to System.Diagnostics.Trace.
    /// </summary>
    public class LogBase
    {
        public virtual void Info(string message)
        {
            Trace.TraceInformation(message);
        }
    }

    public class Log : LogBase
    {
        public virtual void Warning(string message)
        {
            Trace.TraceWarning(message);
        }
    }
}
