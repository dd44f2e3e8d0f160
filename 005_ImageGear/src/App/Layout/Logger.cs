using System;
using System.Diagnostics;
using System.Globalization;

namespace App.Layout
{
    /// <summary>
    /// Writes the web part's trace messages to one trace source. The source is set up in the
    /// system.diagnostics section of the configuration under its name; without that section
    /// only errors and worse are written, to the default listener.
    /// </summary>
    internal sealed class Logger
    {
        private const string SourceName = "ImageGear.Web";
        private static readonly object s_lock = new object();
        private static Logger s_instance;
        private readonly TraceSource m_source;

        private Logger()
        {
            m_source = new TraceSource(SourceName, SourceLevels.Error);
        }

        /// <summary>
        /// Returns the one logger of the application domain, creating it on first use.
        /// </summary>
        internal static Logger GetInstance()
        {
            if (s_instance == null)
            {
                lock (s_lock)
                {
                    if (s_instance == null)
                        s_instance = new Logger();
                }
            }
            return s_instance;
        }

        /// <summary>
        /// True when every event type of the given level is let through by the source's switch.
        /// </summary>
        internal bool IsEnabled(SourceLevels level)
        {
            return (m_source.Switch.Level & level) == level;
        }

        internal void TraceVerbose(string message)
        {
            m_source.TraceEvent(TraceEventType.Verbose, 0, message);
        }

        internal void TraceInformation(string message)
        {
            m_source.TraceEvent(TraceEventType.Information, 0, message);
        }

        internal void TraceWarning(int id, string message)
        {
            m_source.TraceEvent(TraceEventType.Warning, id, message);
        }

        internal void TraceError(int id, string message)
        {
            m_source.TraceEvent(TraceEventType.Error, id, message);
        }

        internal void TraceCritical(int id, string message)
        {
            m_source.TraceEvent(TraceEventType.Critical, id, message);
        }
    }
}
