/*
 * Event data for freeware notices. The constructor's alert flag and message are stored once,
 * exposed read-only through IsAlert and Message, and passed to FxFreewareEventHandler subscribers.
 */
using System;

namespace CymeNix.Framework.Licenses
{
	public partial class FxFreewareEventArgs : EventArgs
	{
		Boolean isError;
		String message;

		public FxFreewareEventArgs(Boolean alert, string message)
		{
			this.isError = alert;
			this.message = message;
		}

		public Boolean IsAlert
		{
			get { return isError; }
		}

		public String Message
		{
			get { return message; }
		}
	}

	public delegate void FxFreewareEventHandler(object sender, FxFreewareEventArgs e);
}
