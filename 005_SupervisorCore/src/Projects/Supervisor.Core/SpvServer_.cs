namespace CymeNix.Supervisor
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Data.SqlClient;
	using System.Threading;
	using System.IO.Compression;
	using System.Timers;
	using Timer=System.Timers.Timer;
	using System.Windows.Forms;
	using System.Security.Principal;
	using Microsoft.Win32;
	using CymeNix.Framework;
	using CymeNix.Framework.Controls;
	using CymeNix.Framework.Data;
	using CymeNix.Framework.Expressions;
	using CymeNix.Framework.Rmi;
	using CymeNix.Framework.Threading;
	using CymeNix.Supervisor.Macros;
	using CymeNix.Supervisor.Central;
	using CymeNix.Supervisor.Parts;
	using CymeNix.Supervisor.Patrol;
	using CymeNix.Supervisor.Events;
	using CymeNix.Supervisor.Templates;
	using CymeNix.Supervisor.UI;
	using CymeNix.Supervisor.VAVListener;

	public partial class SpvServer : FxServer
	{
		private class SpvMonitorTourInfo
		{
			private CymeNix.Supervisor.Monitors.SpvMonitor monitor;

			public CymeNix.Supervisor.Monitors.SpvMonitor Monitor
			{
				get { return monitor; }
				set 
				{ 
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
				Monitor = null;
			}
		}
		private delegate void CallSendUploadProgressUnitDelegate(FxReference unit, int progress, Exception ex, bool cancelUpload, bool isUpgrade, SpvSendConfOptions sendConfOptions, FxReference sendTemplate);
		private delegate void SendUploadFileDelegate(SpvConnection connection, string sessionId, FxReference unit, bool isUpgrade);
		private delegate string UploadFileDelegate(SpvConnection connection, string sessionId, FxReference unit, bool isUpgrade);
	}
}
