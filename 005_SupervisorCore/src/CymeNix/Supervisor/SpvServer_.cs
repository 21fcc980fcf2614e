/*
 * Adds to SpvServer a nested class that keeps one monitor and lets go of it when that monitor's
 * record is deleted. It also declares two delegate types for upload calls that take a connection,
 * session id, unit reference and upgrade flag.
 */
namespace CymeNix.Supervisor
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.IO.Compression;
	using System.Timers;
	using Timer=System.Timers.Timer;
	using System.Windows.Forms;
	using System.Security.Principal;
	using Microsoft.Win32;
	using CymeNix.Framework;
	using CymeNix.Supervisor.Patrol;
	using CymeNix.Supervisor.Events;
	using CymeNix.Supervisor.UI;

	public partial class SpvServer : FxServer
	{
		private partial class SpvMonitorTourInfo
		{
			private CymeNix.Supervisor.Monitors.SpvMonitor monitor;

			public CymeNix.Supervisor.Monitors.SpvMonitor Monitor
			{
				get { return monitor; }
				set 
				{ 
					// The handler is removed from the old monitor before it is replaced, so a
					// monitor that has been swapped out can no longer clear this field.
					if (monitor != null)
					{
						monitor.ObjectDeleted -= new FxRecordUpdatedEventHandler(monitor_RecordDeleted);
					}
					monitor = value;
					if (monitor != null)
					{
						monitor.ObjectDeleted += new FxRecordUpdatedEventHandler(monitor_RecordDeleted);
					}
				}
			}

			private void monitor_RecordDeleted(object sender, FxRecordUpdatedEventArgs e)
			{
				// Going through the setter also removes the handler from the deleted monitor.
				Monitor = null;
			}
		}
		/// <summary>
		/// Has the same parameters as UploadFileDelegate but returns nothing.
		/// </summary>
		private delegate void SendUploadFileDelegate(SpvConnection connection, string sessionId, FxReference unit, bool isUpgrade);
		private delegate string UploadFileDelegate(SpvConnection connection, string sessionId, FxReference unit, bool isUpgrade);
	}
}
