/*
 * Part of the supervisor server that holds its internal settings, the video alarm listener port,
 * the patrol daemon and the cached unit and warning collections, and releases them on disposal.
 * Most setting properties just store a new value when it differs. SaveDiskFullAnomalyEvent also
 * reconciles the full-disk warning events and states of every cached unit, but only once an upload
 * callback exists. Changing VAVPort first pushes the port to a live listener, then raises
 * VAVPortChanged.
 */
using System;
using System.Web;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Patrol;

namespace CymeNix.Supervisor
{
	public partial class SpvServer : FxServer
	{
		public const int defaultDisconnectionTimeout = 0;

		const string versionKey = "version=", commentKey = "//";
		int disconnectionTimeout;
		bool monitorsAreRequired;
		bool recAlwaysLiveVideo;
		bool saveDiskFullAnomalyEvent;

		/// <summary>
		/// The IsDisposed guard makes repeat calls skip the child cleanup, while base.Dispose still
		/// runs on every call. Children are only released when disposing is true.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (remoteVideoDownload != null)
						remoteVideoDownload.Dispose();

					MonitorVAVState = FxMonitorVAVState.Disconnected;
					DisposeVAVListener();
					StopListeningMonitorTours();

					// Clearing the field after disposal leaves PatrolDaemon returning null from
					// then on.
					if (patrolDaemon != null)
					{
						patrolDaemon.Dispose();
						patrolDaemon = null;
					}
					
					if (unitsCached != null)
						unitsCached.DontKeepUpToDate();

					if (warningEvents != null)
						warningEvents.DontKeepUpToDate();

				}
			}

			base.Dispose (disposing);
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public int DisconnectionTimeout
		{
			get
			{
				return disconnectionTimeout;
			}
			set
			{
				if (disconnectionTimeout != value)
				{
					disconnectionTimeout = value;
				}
			}
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public bool MonitorsAreRequired
		{
			get
			{
				return monitorsAreRequired;
			}
			set
			{
				if (monitorsAreRequired != value)
				{
					monitorsAreRequired = value;
				}
			}
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public int TimeDifference
		{
			get
			{
				return timeDifference;
			}
			set
			{
				if (timeDifference != value)
				{
					timeDifference = value;
				}
			}
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public bool RecAlwaysLiveVideo
		{
			get
			{
				return recAlwaysLiveVideo;
			}
			set
			{
				if (recAlwaysLiveVideo != value)
				{
					recAlwaysLiveVideo = value;
				}
			}
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public int LeftUnitTime
		{
			get
			{
				return leftUnitTime;
			}
			set
			{
				if (leftUnitTime != value)
				{
					leftUnitTime = value;
				}
			}
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public bool SaveDiskFullAnomalyEvent
		{
			get
			{
				return saveDiskFullAnomalyEvent;
			}
			set
			{
				if (saveDiskFullAnomalyEvent != value)
				{
					saveDiskFullAnomalyEvent = value;

					// Before an upload callback is set, the new flag is only stored and no unit is
					// touched.
					if (uploadFileCallback != null)
						CheckFullDiskAnomalyInAllUnits();
				}
			}
		}

		private void CheckFullDiskAnomalyInAllUnits()
		{
			if (UnitsCached.HaveObjects())
			{
				// The units are copied to an array so the loop walks a snapshot rather than the
				// live cached collection while units are saved inside it.
				FxDBObject[] unitsArray = new FxDBObject[UnitsCached.Objects.Count];
				UnitsCached.Objects.CopyTo (unitsArray, 0);

				foreach (FxDBObject unitObject in unitsArray)
				{
					SpvSingleUnit unit = unitObject.GetFullObject() as SpvSingleUnit;
					if (unit == null)
						continue;

						bool isDiskFull = unit.IsDiskFull();
						bool exitsEventWatchOpen = SpvUnitWarningEvent.ISWarningEventOpen (unit, SpvWarningEvent.FullDisk);
						// With the flag on, a full disk and no open full-disk event, a new open
						// event is saved and the unit is put into the Anomaly state.
						if (saveDiskFullAnomalyEvent && !exitsEventWatchOpen && isDiskFull == true)
						{
							SpvUnitWarningEvent watchEvent = new SpvUnitWarningEvent();
							watchEvent.Unit = unit;
							watchEvent.WarningEvent = SpvWarningEvent.FullDisk;
							watchEvent.WarningIsOpen = true;
							watchEvent.Save();

							// State changes are made on an edit clone of the unit, which Save then
							// persists.
							SpvSingleUnit origUnit = (SpvSingleUnit)unit.GetEditClone();
							origUnit.SetState (SpvUnitStates.Anomaly, false);
							origUnit.Save();
						}
						else if ((saveDiskFullAnomalyEvent && exitsEventWatchOpen == true && isDiskFull == false) ||
							(!saveDiskFullAnomalyEvent && exitsEventWatchOpen == true))
						{
							// This branch runs when the flag is on and the disk is no longer full,
							// or when the flag is off, in both cases only with an open full-disk
							// event, which is closed.
							SpvUnitWarningEvent.CloseWarningEvent (unit, SpvWarningEvent.FullDisk);

							bool anyEventWatchOpen = SpvUnitWarningEvent.ISAnyWarningEventOpen (unit);
							// Only once no warning event is left open does the state change. A
							// unit with a connection attempt after 1970-01-01 goes to
							// ConnectionFail. Otherwise a non-Ok unit becomes Ok; for example, a
							// unit whose LastConnectionDateTry is DateTime's default (year 1)
							// skips the first branch.
							if (!anyEventWatchOpen && unit.LastConnectionDateTry > new DateTime (1970, 1, 1))
							{
								SpvSingleUnit origUnit = (SpvSingleUnit)unit.GetEditClone();
								origUnit.SetState (SpvUnitStates.ConnectionFail, true);
								origUnit.Save();
							}
							else if (!anyEventWatchOpen && unit.State != (int)SpvUnitStates.Ok)
							{
								SpvSingleUnit origUnit = (SpvSingleUnit)unit.GetEditClone();
								origUnit.SetState (SpvUnitStates.Ok, true);
								origUnit.Save();
							}
						}
				}
			}
		}

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public int VAVPort
		{
			get
			{
				return vavPort;
			}
			set
			{
				if (vavPort != value)
				{
					// With a listener, the port is set on it first, so if that throws, the field
					// keeps its old value and the error comes back as an FxException carrying the
					// original message. Without a listener, only the field changes.
					if (vavListener != null)
					{
						try
						{
							vavListener.ListenPort = value;
							vavPort = value;
						}
						catch (Exception e)
						{
							throw new FxException ("!strExceptionErrorChangingVAVPort", new object[] { e.Message });
						}
					}
					else
						vavPort = value;

					// Subscribers are notified only when the port value actually changed and the
					// change was accepted.
					if (vavPortChanged != null)
						vavPortChanged (this, EventArgs.Empty);
				}
			}
		}
		EventHandler vavPortChanged;
		public event EventHandler VAVPortChanged
		{
			// Synchronized accessors lock the instance so that concurrent subscribe and
			// unsubscribe calls do not lose handlers.
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				vavPortChanged += value;
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				vavPortChanged -= value;
			}
		}

		#region VAV Listener

		SpvVAVListener vavListener;
		SpvVAVListener VAVListener
		{
			get
			{
				return vavListener;
			}
		}

		bool processVAVAuto;

		[FxProperty (NoUI = true, Setting = FxPropertySettingCategory.Internal)]
		public bool ProcessVAVAuto
		{
			get
			{
				return processVAVAuto;
			}
			set
			{
				if (processVAVAuto != value)
				{
					processVAVAuto = value;
				}
			}
		}

		#endregion

		#region Patrol

		SpvPatrolDaemon patrolDaemon;
		SpvRemoteVideoDownload remoteVideoDownload;
		SpvTaskManager taskManager;

		public SpvPatrolDaemon PatrolDaemon
		{
			get
			{
				return patrolDaemon;
			}
		}

		/// <summary>
		/// A true flag starts the given patrol on the daemon, and a false flag stops it.
		/// </summary>
		public override void ExecuteOrStopPatrolNow (bool executePatrol, FxReference patrol)
		{
			if (executePatrol)
				patrolDaemon.ExecutePatrol (patrol);
			else
				patrolDaemon.StopPatrol (patrol);
		}

		internal SpvRemoteVideoDownload RemoteVideoDownload
		{
			get
			{
				return remoteVideoDownload;
			}
		}
		#endregion

		SpvSupervisorInfo supervisorInfo;
		FxCollection unitsCached;
		FxCollection warningEvents;
		bool haveToRetrieveMonitorConf;
		bool isInside=false;
		bool tasksDoAtMidnight;
		FxCollection unattendedVavEvents;

		#region Upload file of the WS

		UploadFileDelegate uploadFileDelegate; // Necessary to let the garbage collector know the object is still used
		AsyncCallback uploadFileCallback;
		
		bool isDownloadingNewsFile;

		#endregion

		FxFilter monitorQuadsLayoutFilter, monitorTours;
		FxCollection confsMonitor;
	}
}
