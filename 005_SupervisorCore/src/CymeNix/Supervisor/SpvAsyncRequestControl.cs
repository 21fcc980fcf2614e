/*
 * Pairs an asynchronous operation's IAsyncResult with a start timestamp, which defaults to
 * construction time and can be overwritten.
 */
using System;

namespace CymeNix.Supervisor {
	public class SpvAsyncRequestControl {
		private DateTime startTime = DateTime.Now;
		private IAsyncResult asyncResult;

		public DateTime StartTime {
			get { return startTime; }
			set { startTime = value; }
		}

		public IAsyncResult AsyncResult {
			get { return asyncResult; }
			set { asyncResult = value; }
		}
	}
}
