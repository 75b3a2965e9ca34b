using System;
using System.Diagnostics;
using DORRENO.Common.Lumberjack;

namespace Logger
{
    /// <summary>
    /// The add-in's log (SharedData.Log): one line per call, with the time and the code of the
    /// module that wrote it, written through an RDTraceListener to the log file.
    /// </summary>
    public class LogWriter
    {
        private RDTraceListener _listener;

        /// <summary>
        /// Opens the log file; RDTraceListener falls back to a temp file when it cannot. Lines
        /// still buffered are written when the process exits.
        /// </summary>
        public LogWriter(string fileName)
        {
            _listener = new RDTraceListener(fileName);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => _listener.Flush();
        }

        /// <summary>
        /// Adds one line, e.g. "2024-05-01 10:00:00 [DE] Starting Export". With flush set the line
        /// is written to disk at once (the domain isolator does so, as a failing domain can end the
        /// process before the buffer is written).
        /// </summary>
        public void AddLine(string text, string modCode = "", bool flush = false)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + modCode + "] " + text;
            _listener.TraceEvent(null, "COBieExtension", TraceEventType.Information, 0, line);
            if (flush)
            {
                _listener.Flush();
            }
        }
    }
}
