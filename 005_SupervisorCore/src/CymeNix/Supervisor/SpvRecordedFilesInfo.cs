namespace CymeNix.Supervisor
{
	using System;
	using System.Net;
	using CymeNix.Framework;

	/// <summary>
	/// Download and processing state of one recorded camera file.
	/// </summary>
	[Serializable]
	public class SpvRecordedFilesInfo
	{
		private const int MaxDownloadTries = 3;
		private FxReference unit;
		private FxReference patrol;
		private int camera;
		private string fileName;
		private string localDiskFileName;
		private DateTime startTime; // Object time
		private DateTime endTime;
		private bool isProcessing;
		private bool isDownload;
		private bool downloadFail;
		private int downloadTries;
		private Exception lastException;
		private string outVideoFileName;
		private bool eventSaved;
		private DateTime beginConnection;
		private bool isConnected;
		private DateTime lastTimeDataReceived = DateTime.Now;
		private WebClient client;

		public SpvRecordedFilesInfo(int camera, string fileName, DateTime startTime, DateTime endTime)
		{
			this.camera = camera;
			this.fileName = fileName;
			this.startTime = startTime;
			this.endTime = endTime;
		}

		public FxReference Unit
		{
			get{ return this.unit; }
			set{ this.unit = value; }
		}

		public FxReference Patrol
		{
			get{ return this.patrol; }
			set{ this.patrol = value; }
		}

		public int Camera
		{
			get{ return this.camera; }
		}

		public string FileName
		{
			get{ return this.fileName; }
		}

		public string LocalDiskFileName
		{
			get{ return this.localDiskFileName; }
			set{ this.localDiskFileName = value; }
		}

		public DateTime StartTime
		{
			get{ return this.startTime; }
		}

		public DateTime EndTime
		{
			get{ return this.endTime; }
		}

		public bool IsProcessing
		{
			get{ return this.isProcessing; }
			set{ this.isProcessing = value; }
		}

		public bool IsDownload
		{
			get{ return this.isDownload; }
			set{ this.isDownload = value; }
		}

		public bool DownloadFail
		{
			get{ return this.downloadFail; }
			// A failure also sets IsDownload, so a failed file is not picked up again. Clearing
			// the failure leaves IsDownload as it was.
			set
			{
				this.downloadFail = value;
				if (this.downloadFail)
				{
					this.isDownload = true;
				}
			}
		}

		public int DownloadTries
		{
			get
			{
				return this.downloadTries;
			}
			set
			{
				this.downloadTries = value;
				// Tries above MaxDownloadTries mark the file failed: setting 4 sets DownloadFail,
				// while values up to 3 change nothing else.
				if (this.downloadTries > SpvRecordedFilesInfo.MaxDownloadTries)
				{
					this.DownloadFail = true;
				}
			}
		}

		public Exception LastException
		{
			get{ return this.lastException; }
			set
			{
				// Compares references, so the trace is written only when another exception object,
				// or null, replaces the current one.
				if (this.lastException != value)
				{
					this.lastException = value;
					if (this.lastException != null)
					{
						System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "Set LastException " + fileName + ": " + lastException.Message);
					}
					else
					{
						System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "Set LastException " + fileName + ": NULL");
					}
				}
			}
		}

		public string OutVideoFileName
		{
			get{ return this.outVideoFileName; }
			set{ this.outVideoFileName = value; }
		}

		public bool EventSaved
		{
			get{ return this.eventSaved; }
			set{ this.eventSaved = value; }
		}

		public DateTime BeginConnection
		{
			get{ return this.beginConnection; }
			set
			{
				this.beginConnection = value;
			}
		}

		public bool TimeOutConnection
		{
			get
			{
				// True 90 seconds after BeginConnection. While BeginConnection still holds its
				// default value, this is always true.
				return (DateTime.Now - this.beginConnection).TotalSeconds >= 90;
			}
		}

		public bool IsConnected
		{
			get{ return this.isConnected; }
			set
			{
				if (this.isConnected != value)
				{
					this.isConnected = value;
					if (this.isConnected)
					{
						// Если установили соединение, запоминаем время поступления данных
						// В начале соединения не можем определить есть ли поток данных,
						// поэтому запомним хотябы время создания соединения
						this.lastTimeDataReceived = DateTime.Now;
					}
				}
			}
		}

		public DateTime LastTimeDataReceived
		{
			get{ return this.lastTimeDataReceived; }
			set{ this.lastTimeDataReceived = value; }
		}

		public bool NoDataReceived
		{
			get
			{
				// True after 60 seconds without data. Before any connection, this counts from
				// object creation.
				return (DateTime.Now - this.lastTimeDataReceived).TotalSeconds >= 60;
			}
		}

		public WebClient Client
		{
			get{ return this.client; }
			set{ this.client = value; }
		}
	}
}
