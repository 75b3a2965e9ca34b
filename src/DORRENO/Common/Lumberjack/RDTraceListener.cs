#define TRACE
using System.Diagnostics;
using System.IO;

namespace DORRENO.Common.Lumberjack
{	
	public class RDTraceListener : TextWriterTraceListener 
	{
		public RDTraceListener(string fileName)
		{
			// Use the provided file name but if it 
			// is bad then use a temp file name
			try
			{
				Writer = new StreamWriter(fileName);
			}
			catch
			{
				// If the given path cannot be opened for writing, output goes to a new temp file
				// instead, so a bad path does not stop tracing.
				Writer = new StreamWriter(Path.GetTempFileName());
			}
		}
		
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{
			WriteLine("");         // CUSTOM TRACE
			// Each event is mirrored to the general Trace output as well as to this listener's
			// file.
			Trace.WriteLine("");   // VS TRACE
		}
		
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			Trace.WriteLine(message);   // VS TRACE
			WriteLine(message);         // CUSTOM TRACE
		}
	}
}
