/*
 * Turns a level name into four cumulative trace flags.
 */
using System;

namespace CymeNix.Framework.Traces
{
	public class FxTraceSwitch
	{
		private bool traceError;
		private bool traceInfo;
		private bool traceWarning;
		private bool traceVerbose;

		public FxTraceSwitch(string key)
		{
			// Comparison ignores case; "info" enables info, warning and error, "error" enables
			// error only, and any unrecognized key enables nothing.
			traceVerbose =(key.ToLower() == "verbose");
			traceInfo = (key.ToLower() == "info") || traceVerbose;
			traceWarning = (key.ToLower() == "warning") || traceVerbose || traceInfo;
			traceError = (key.ToLower() == "error") || traceInfo || traceWarning || traceVerbose;
		}

		public bool TraceError
		{
			get{return traceError;}
		}

		public bool TraceInfo
		{
			get{return traceInfo;}
		}

		public bool TraceWarning
		{
			get{return traceWarning;}
		}

		public bool TraceVerbose
		{
			get{return traceVerbose;}
		}
	}
}
