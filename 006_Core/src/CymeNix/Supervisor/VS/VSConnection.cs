using System;
using System.Collections;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.Tour;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS.Xml;
using CymeNix.Supervisor.Xml;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// Connection to a VS video server unit.
	/// </summary>
	public class VSConnection : SpvConnection
	{
		private bool sound = false;
		/// <summary>
		/// Starts from the unit's stored HttpPort in BeginConnect and is replaced by the number
		/// after a colon in Address when one is present; passed to SetIPAddressAndPort, so it
		/// decides where every later request goes.
		/// </summary>
		private short http_port;
		/// <summary>
		/// Copied from the unit in BeginConnect and refreshed on every status update from the
		/// unit's reported settings; both stream factories hand it to the video stream objects as
		/// their port.
		/// </summary>
		private short rtsp_port;
		/// <summary>
		/// When true, BeginConnect logs in with the fixed administrator password instead of the
		/// unit's remote password.
		/// </summary>
		private bool useDefaultPwd = false;
		/// <summary>
		/// Set by EndConnect from the session reply and put on every FxHttpZipRequest by
		/// BeginGetWebPage; it is null until a connect has completed.
		/// </summary>
		private string session_cookie;

		/// <summary>
		/// Filled by EndConnect; while it or its Permissions map is null, IsAllowedRemoteTask
		/// grants every task.
		/// </summary>
		private SpvPermissionsInfo permissions = null;
		/// <summary>
		/// Contains if PropertyChangedEvent has been raised on Unit.Name
		/// </summary>
		private bool unitNameChangedFired = false;
        /// <summary>
        /// IdInUnit values of cameras whose reference-image time changed in the latest
        /// refimg_update_time reply; cleared and refilled by DeserializeVSReferenceImagesAndUpdate
        /// and read by BeginGetLastUpdatedReferenceImages.
        /// </summary>
        private ArrayList camsToBeUpdated = null;
		/// <summary>
		/// Number of RequestCanceled failures seen by CheckForceDisconnect since the last
		/// successful EndGetWebPage; reaching 8 forces a disconnect. Reset to 0 on each success and
		/// before each dome command.
		/// </summary>
		private int consecutiveTimeOuts = 0;

		/// <summary>
		/// Carries the login request from BeginConnect to EndConnect: the VSSessionID that performs
		/// it and the inner async result needed to end it.
		/// </summary>
		private class AsyncConnectState : FxAsyncState
		{
			public IAsyncResult asyncResult = null;
			public VSSessionID sessionInfo = null;

			public AsyncConnectState()
			{
			}
		}
		private class AsyncDisconnectState : FxAsyncState
		{
			public IAsyncResult asyncResult = null;

			public AsyncDisconnectState()
			{
			}
		}

		/// <summary>
		/// Shared by every step of the status-update chain; asyncResult is replaced at each step
		/// with the request just started, and e holds the first failure so EndUpdateStatus can
		/// rethrow it.
		/// </summary>
		private class AsyncUpdateStatusState : FxAsyncState
		{
			public IAsyncResult asyncResult = null;
            /// <summary>
            /// Raw cam_tour XML kept by UpdateStatus3 and parsed only in UpdateStatus4, after the
            /// reference-time page has also arrived.
            /// </summary>
            public string webTouringPage = string.Empty;
			public List<FxReference> patrols = null;
			public SpvTaskType daemonTasks = SpvTaskType.None;
			public SpvTaskType clientTasks = SpvTaskType.None;
			public Exception e = null;

			public AsyncUpdateStatusState()
			{
			}
		}

		/// <summary>
		/// Tracks the batch of get_reference_image requests started by
		/// BeginGetLastUpdatedReferenceImages; the batch completes when asyncResultTable becomes
		/// empty.
		/// </summary>
		private class AsyncGetLastUpdatedReferenceImagesState : FxAsyncState
		{
			/// <summary>
			/// True while requests are still being issued, so callbacks that fire early are
			/// re-queued instead of looking up a table entry that may not exist yet.
			/// </summary>
			public bool requestingReferenceImages = false;
			/// <summary>
			/// Last error from any request of the batch; EndGetLastUpdatedReferenceImages rethrows
			/// it, and later errors overwrite earlier ones.
			/// </summary>
			public Exception e = null;

			/// <summary>
			/// Maps each inner web-page async result to the VSCamera whose image it fetches.
			/// </summary>
			public Hashtable asyncResultTable = new Hashtable();
            /// <summary>
            /// Budget shared by all callbacks of the batch for re-queuing while requests are still
            /// being issued; each re-queue takes one, and at 0 callbacks are handled even if
            /// issuing is not finished.
            /// </summary>
            public int maxRequests = 10;
			public AsyncGetLastUpdatedReferenceImagesState()
			{
			}
		}


		/// <summary>
		/// Pairs BeginUpdateReferenceImage with EndUpdateReferenceImage; asyncResult stays null
		/// when no camera was resolved.
		/// </summary>
		private class AsyncUpdateReferenceState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncUpdateReferenceState()
			{
			}	
		}

		/// <summary>
		/// Holds what EndChangeOutputState needs to record a toggle: the output read at Begin time,
		/// the value sent and the requesting machine.
		/// </summary>
		private class AsyncChangeOutputState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public VSOutput output = null;

			/// <summary>
			/// Value sent to the unit: 1 when the output's PhysicalValue was 0, otherwise 0, or 0
			/// when no output was resolved.
			/// </summary>
			private int newValue;

			public int NewValue
			{
				get { return newValue; }
				set { newValue = value; }
			}

			/// <summary>
			/// Left empty unless the caller passes a non-empty name; it is copied onto the
			/// SpvOutputChangedEvent.
			/// </summary>
			public string machineName = String.Empty;

			public AsyncChangeOutputState()
			{
			}	
		}

		private class AsyncChangeEndPointsState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncChangeEndPointsState()
			{
			}	
		}

		private class AsyncGetDayListState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetDayListState()
			{
			}	
		}

		private class AsyncGetIntervalListState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetIntervalListState()
			{
			}	
		}

		private class AsyncGetDomeInfoState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetDomeInfoState()
			{
			}	
		}

		private class AsyncSendDomeActionState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncSendDomeActionState()
			{
			}	
		}

		private class AsyncGetPresetsNamesState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetPresetsNamesState()
			{
			}	
		}

		private class AsyncGetVSSequencesListState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetVSSequencesListState()
			{
			}	
		}

		/// <summary>
		/// Carries the start time from BeginGetVSTracesLog to DeserializeVSTracesLogAndUpdate
		/// through EndGetVSTracesLog.
		/// </summary>
		private class AsyncGetVSTracesLogState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;
			public	DateTime	startTime;

			public AsyncGetVSTracesLogState()
			{
			}	
		}


		private class AsyncGetVSConfigurationState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetVSConfigurationState()
			{
			}	
		}

		private class AsyncGetVersionState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetVersionState()
			{
			}	
		}

		private class AsyncGetVMDRecordedVideoDataState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetVMDRecordedVideoDataState()
			{
			}	
		}

		private class AsyncGetEventTimeStampsState : FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult = null;

			public AsyncGetEventTimeStampsState()
			{
			}	
		}

		
		/// <summary>
		/// Tracks one cameras-info batch: the get_cameras_info page plus optional recorded-image
		/// requests, completing when asyncCamerasInfoResultTable is empty.
		/// </summary>
		private class AsyncGetCamerasInfoState : FxAsyncState
		{
			/// <summary>
			/// True while BeginGetCamerasInfo is still issuing requests; GetCamerasInfoEnded
			/// re-queues callbacks while it is set and maxRequests is above 0.
			/// </summary>
			public bool requestingRecImages = false;
			public Exception e = null;
			/// <summary>
			/// Key is the inner web-page async result; the value is null for the get_cameras_info
			/// page and a VSCamerasRecInfo for each recorded-image request, which is how
			/// GetCamerasInfoEnded tells the two apart.
			/// </summary>
			public Hashtable asyncCamerasInfoResultTable = new Hashtable();
			/// <summary>
			/// Re-queue budget shared by all callbacks of the batch, used as in the reference-image
			/// state.
			/// </summary>
			public int maxRequests = 10;

			public AsyncGetCamerasInfoState()
			{
			}
		}

		/// <summary>
		/// Describes one recorded-image request: the camera, whether the image goes to slot 1
		/// (requested at RecordingImgDate1) or slot 2 (RecordingImgDate2), and the image time.
		/// </summary>
		[Serializable]
		private class VSCamerasRecInfo
		{
			private FxReference camera = null;
			private bool isFirstRecImage = true;
			/// <summary>
			/// Starts as the requested date and is overwritten by GetCamerasInfoEnded with the
			/// unit's X-Localtime header before the image is saved.
			/// </summary>
			private DateTime imageTime = DateTime.Now;

			///
			///	VSCamerasRecInfo constructor
			///
			public VSCamerasRecInfo(FxReference camera, bool isFirstRecImage, DateTime imageTime)
			{
				this.camera = camera;
				this.isFirstRecImage = isFirstRecImage;
				this.imageTime = imageTime;
			}

			///
			/// Camera for future ops
			/// 
			public FxReference Camera
			{
				get{return camera;}
			}

			///
			/// If it is a recent image
			/// 
			public bool IsFirstRecImage
			{
				get{return isFirstRecImage;}
			}

			///
			/// Image time
			/// 
			public DateTime	ImageTime
			{
				get{return imageTime;}
				// Setter exists so GetCamerasInfoEnded can replace the requested time with the
				// time the unit reports.
				set{imageTime = value;}
			}
		}

		/// <summary>
		/// State of one web-service request; BeginGetWebPage returns it and EndGetWebPage casts the
		/// IAsyncResult back to it, so only results from BeginGetWebPage may be passed there.
		/// </summary>
		private class AsyncGetWebPageState : FxAsyncState
		{
			public IAsyncResult asyncResult = null;
			public string webPage;
			/// <summary>
			/// One FxHttpZipRequest per call, built with the current address and the page name.
			/// </summary>
			public FxHttpZipRequest request = null;
			/// <summary>
			/// Tick count taken when the request began, used by EndGetWebPage to trace the elapsed
			/// milliseconds.
			/// </summary>
			public long time1;

			public AsyncGetWebPageState()
			{
			}
		}

		#region Destructor
		///<summary>
		/// Dispose connection
		///</summary>
		protected override void Dispose(bool disposing)
		{
			// Runs once per instance; CheckForceDisconnect also calls Dispose, so IsDisposed keeps
			// a later call from repeating the unit work.
			if (disposing && Unit != null && !this.IsDisposed)
			{
				VSUnit unit = Unit.GetFullObject() as VSUnit;
				// Undoes the KeepUpToDate calls made in the constructor for the three child
				// collections.
				unit.Cameras.DontKeepUpToDate();
				unit.BinaryInputs.DontKeepUpToDate();
				unit.BinaryOutputs.DontKeepUpToDate();

                this.IsDisposed = true;
			}

			// Base disposal runs on every call, including repeated ones.
			base.Dispose(disposing);
		}
		#endregion 

		///
		/// VS connection constructor
		///
		public VSConnection(FxReference unit, string address, int updateInterval, bool sound, bool updateStatus, bool useDefaultPwd) : base(unit, address, updateInterval, sound, updateStatus, useDefaultPwd)
		{
			this.useDefaultPwd = useDefaultPwd;
			// Loads the unit, then camera, input and output excerpts, and asks the collections to
			// stay current; Dispose reverses this.
			VSUnit vsUnit = Unit.GetExcerpt(typeof(VSUnit)) as VSUnit;

			vsUnit.Cameras.GetExcerpts(typeof(VSCamera));
			vsUnit.BinaryInputs.GetExcerpts(typeof(VSInput));
			vsUnit.BinaryOutputs.GetExcerpts(typeof(VSOutput));

			vsUnit.Cameras.KeepUpToDate();
			vsUnit.BinaryInputs.KeepUpToDate();
			vsUnit.BinaryOutputs.KeepUpToDate();

			this.sound = sound;
		}

		/// <summary>
		/// Gets if using default pwd which is administrator
		/// </summary>
		public bool UseDefaultPwd
		{
			// Set from the constructor argument and read by BeginConnect when choosing the
			// password.
			get { return useDefaultPwd; }
		}

		///
		/// Return session cookie
		/// 
		public override string GetSessionID()
		{
			return session_cookie;
		}

		///
		/// Get permissions
		/// 
		public override SpvPermissionsInfo GetPermissions()
		{
			return permissions;
		}

		///
		/// Gets if remote task is allowed
		/// 
		public override bool IsAllowedRemoteTask(SpvUserLevel userLevel, SpvAllowedTask task)
		{
			// Grants the task only when the permission map has an entry for the level and that
			// entry contains the task; a level missing from the map is refused. With no map at all
			// (before login or when the unit sent none) every task is granted.
			bool res = false;

			if(permissions != null && permissions.Permissions != null)
			{
				if(permissions.Permissions.ContainsKey(userLevel) && permissions.Permissions[userLevel].Contains(task))
				{
					res = true;
				}
			}
			else
			{
				// Reached only when no permission data exists.
				res = true;
			}

			return res;
		}

		///
		/// Start connection
		/// 
		protected override IAsyncResult  BeginConnect(AsyncCallback callback, object asyncState)
		{
			// The connect state returned to the caller; EndConnect casts the IAsyncResult back to
			// this type.
			AsyncConnectState asyncConnect = new AsyncConnectState();
			VSUnit thisVSUnit = Unit.GetFullObject() as VSUnit;
			// Ports come from the stored unit record; http_port may be replaced below from Address
			// and rtsp_port is refreshed by the next status update.
			this.rtsp_port = thisVSUnit.RtspPort;
			this.http_port = thisVSUnit.HttpPort;

			try
			{
				// An Address of the form name:8080 is split into host "name" and http_port 8080;
				// without a colon the whole Address is the host and the stored port is kept.
				int index = this.Address.IndexOf(':');

				string host = this.Address;
				if(index != -1)
				{
					try
					{						
						// Int16.Parse rejects non-numeric text and values above 32767; either case
						// lands in the catch below.
						this.http_port = Int16.Parse(this.Address.Substring(index + 1));
						host = this.Address.Substring(0, index);
					}
					catch
					{
						// The port error is kept in ConnectionException and then wrapped again by
						// the outer catch as a VS connection error.
						ConnectionException = new FxException("!strExceptionHTTPPortNotValid", this.Address);
                        throw ConnectionException;
					}
				}	
				
				// Sets IPAddressAndPort, the target used by the login below and by every
				// BeginGetWebPage request.
				SetIPAddressAndPort(host, http_port);

				asyncConnect.userCallback = callback;
				asyncConnect.userState = asyncState;
				asyncConnect.sessionInfo = new VSSessionID();
				// Logs in with the unit's password type in lower case and either the administrator
				// password or the unit's remote password; the callback goes through asyncConnect
				// so EndConnect receives this state.
				asyncConnect.asyncResult = asyncConnect.sessionInfo.BeginGet(IPAddressAndPort, thisVSUnit.PasswordType.ToString().ToLower(),
																								useDefaultPwd?"administrator":thisVSUnit.GetRemotePassword(), 
																								asyncConnect.AsyncCallback, asyncConnect);
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionVSConnectionError", e);
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "EXCEPTION VSConnection.BeginConnect: " + e.Message);
				throw exception;
			}

			return asyncConnect;
		}

		///
		/// End connection
		/// 
		protected override void EndConnect(IAsyncResult result)
		{
			// The cast fails for any IAsyncResult not produced by BeginConnect.
			AsyncConnectState asyncConnect = (AsyncConnectState) result;

			try
			{
				// Guards against a state whose login request was never started.
				if(asyncConnect.asyncResult == null)
				{
					throw new FxException("!strExceptionAsynchronousProcess");
				}

				// The login reply supplies both the permission map used by IsAllowedRemoteTask and
				// the cookie that BeginGetWebPage sends with every later request.
				permissions = asyncConnect.sessionInfo.EndGet(asyncConnect.asyncResult);
				session_cookie = asyncConnect.sessionInfo.GetSessionID();
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionVSConnectionError", e);
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "EXCEPTION VSConnection.EndConnected: " + e.Message);
				throw exception;
			}
		}

		///
		/// Start disconnection
		/// 
		protected override IAsyncResult BeginDisconnect(AsyncCallback callback, object asyncState)
		{
			AsyncDisconnectState asyncDisconnect = new AsyncDisconnectState();

			asyncDisconnect.userCallback = callback;
			asyncDisconnect.userState = asyncState;

			try
			{
				// Logout is an ordinary web-service call, so it is sent with the current session
				// cookie and a 15 second timeout.
				asyncDisconnect.asyncResult = BeginGetWebPage("/webservices/command/logout",
					"",
					15000,
					true,
					null,
					asyncDisconnect.AsyncCallback, asyncDisconnect);
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionVSDisconnectionError", e);
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "EXCEPTION VSConnection.BeginDisconnect: " + e.Message);
				throw exception;
			}

			return asyncDisconnect;
		}

		///
		/// End disconnection
		/// 
		protected override void EndDisconnect(IAsyncResult result)
		{
			// The cast fails for any IAsyncResult not produced by BeginDisconnect.
			AsyncDisconnectState asyncDisconnect = (AsyncDisconnectState) result;

			try
			{
				EndGetWebPage(asyncDisconnect.asyncResult);
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionVSDisconnectionError", e);
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "EXCEPTION VSConnection.EndDisconnected: " + e.Message);
				throw exception;
			}
		}

		///
		/// Start updating Unit's status
		/// 
		public override IAsyncResult BeginUpdateStatus(AsyncCallback callback, object asyncState)
		{
			AsyncUpdateStatusState asyncUpdateStatus = new AsyncUpdateStatusState();
			
			asyncUpdateStatus.userCallback = callback;
			asyncUpdateStatus.userState = asyncState;
			// Patrols and task flags are captured when the update starts, so later changes to them
			// do not reach this state.
			asyncUpdateStatus.patrols = Patrols;
			asyncUpdateStatus.clientTasks = ClientTasksToDo;
			asyncUpdateStatus.daemonTasks = DaemonTasksToDo;

			// Starts step one of five; UpdateStatus2 receives the reply, and the user callback is
			// only reached once SetIsCompleted runs at the end of the chain or on the first
			// failure.
			try
			{
				// This begin operation started a sequence
				asyncUpdateStatus.asyncResult = BeginGetWebPage("/webservices/info/video_server",
					"",
					15000, // This is default web page load time wait
					true,
					null,
					new AsyncCallback(UpdateStatus2),
					asyncUpdateStatus);
			}
			catch(Exception e)
			{
				// The unit name is added to the message when the database object is available,
				// otherwise an empty string.
				FxDBObject dbObj = Unit.GetDBObject();
				string unitName = dbObj != null ? dbObj.Name : ""; 
				FxException exception = new FxException("!strExceptionUpdatingInformation", e, unitName);
				throw exception;
			}

			return asyncUpdateStatus;
		}

		///
		/// Update status 2nd step
		/// 
		private void UpdateStatus2(IAsyncResult result)
		{
			// Callbacks can arrive on a worker thread; this posts the same call to the framework
			// thread and returns, so parsing and database work below run only there.
			// UpdateStatus3, 4 and 5 follow the same pattern.
			if(!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatus2), new object[] { result });
				return;
			}

			AsyncUpdateStatusState asyncUpdateStatus = (AsyncUpdateStatusState) result.AsyncState;

			try
			{
				// Ends the video_server request started by BeginUpdateStatus.
				string pageResult = (string) EndGetWebPage(asyncUpdateStatus.asyncResult);

				// Updates the unit and its children from the reply; if the unit reports an
				// unexpected name it returns early and the chain continues.
				DeserializeVSInfoAndUpdate(pageResult);

				// This begin operation belongs to the sequence
				asyncUpdateStatus.asyncResult = BeginGetWebPage("/webservices/info/cam_tour",
					"",
					15000, // This is default web page load time wait
					true,
					null,
					new AsyncCallback(UpdateStatus3),
					asyncUpdateStatus);
			}
			catch(Exception e)
			{
				// Marks the unit as in connection error, but only when its State compares at or
				// below ObjectOk; errors from that attempt are swallowed so the original exception
				// is the one reported.
				try
				{
					VSUnit unit = GetVSUnit();

					if(unit.State == SpvObjectState.ObjectOk || unit.State < SpvObjectState.ObjectOk)
					{
						VSUnit editUnit = (VSUnit) unit.GetEditClone();
						editUnit.SetState(SpvUnitStates.ConnectionError, true);
						editUnit.Save();
					}
				}
				catch{}

				// Finishing with e set makes EndUpdateStatus throw.
				asyncUpdateStatus.e = e;
				asyncUpdateStatus.SetIsCompleted();
			}
		}

		///
		/// Update status 3rd step
		/// 
		private void UpdateStatus3(IAsyncResult result)
		{
			if(!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatus3), new object[] { result });
				return;
			}

			AsyncUpdateStatusState asyncUpdateStatus = (AsyncUpdateStatusState) result.AsyncState;

			try
			{
				// The tour page is stored and parsed only in UpdateStatus4.
				asyncUpdateStatus.webTouringPage = (string)EndGetWebPage(asyncUpdateStatus.asyncResult);

				// This begin operation belongs to the sequence
				asyncUpdateStatus.asyncResult = BeginGetWebPage("/webservices/info/refimg_update_time",
					 "",
					15000,
					true,
					null,
					new AsyncCallback(UpdateStatus4),
					asyncUpdateStatus);
			}
			catch(Exception e)
			{
				asyncUpdateStatus.e = e;
				asyncUpdateStatus.SetIsCompleted();
			}
		}

		///
		/// Update status 4th step
		/// 
		private void UpdateStatus4(IAsyncResult result)
		{
			if(!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatus4), new object[] { result });
				return;
			}
			AsyncUpdateStatusState asyncUpdateStatus = (AsyncUpdateStatusState) result.AsyncState;

			try
			{
				string pageResult = (string) EndGetWebPage(asyncUpdateStatus.asyncResult);

				// Tour parsing runs before reference-time parsing; both use GetVSUnit, which the
				// earlier steps have already prepared.
				DeserializeVSTouringAndUpdate(asyncUpdateStatus.webTouringPage);

				// Fills camsToBeUpdated, which the next call reads, so this must come first.
				DeserializeVSReferenceImagesAndUpdate(pageResult);

				// asyncResult stays null until the call below returns; if UpdateStatus5 runs
				// before that, it finds null and re-queues itself until the field is set.
				asyncUpdateStatus.asyncResult = null;
				asyncUpdateStatus.asyncResult = BeginGetLastUpdatedReferenceImages(new AsyncCallback(UpdateStatus5),asyncUpdateStatus);

			}
			catch(Exception e)
			{
				asyncUpdateStatus.e = e;
				asyncUpdateStatus.SetIsCompleted();
			}
		}

		///
		/// Update status 5th step
		/// 
		private void UpdateStatus5(IAsyncResult result)
		{
			if(!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatus5), new object[] { result });
				return;
			}
			AsyncUpdateStatusState asyncUpdateStatus = (AsyncUpdateStatusState) result.AsyncState;

			try
			{
				// Besides the thread hop, this re-posts while asyncResult is still null, waiting
				// for UpdateStatus4 to store the reference-image batch result.
				if(FxFramework.Framework.IsFxThread == false || asyncUpdateStatus.asyncResult == null)
				{
					FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatus5), new object[] { result });
					return;
				}

				// Rethrows the last error recorded by any reference-image request, which the catch
				// turns into the chain's failure.
				EndGetLastUpdatedReferenceImages(asyncUpdateStatus.asyncResult);

				asyncUpdateStatus.SetIsCompleted();
			}
			catch(Exception e)
			{
				asyncUpdateStatus.e = e;
				asyncUpdateStatus.SetIsCompleted();
			}
		}


		///
		/// End update status
		/// 
		public override void EndUpdateStatus(IAsyncResult result)
		{
			// Only a failure recorded by a chain step is rethrown; a missing or foreign result
			// type is ignored.
			AsyncUpdateStatusState asyncUpdateStatus = result as AsyncUpdateStatusState;

			if (asyncUpdateStatus != null && asyncUpdateStatus.e != null)
			{
				FxDBObject dbObj = Unit.GetDBObject();
				string unitName = dbObj != null ? dbObj.Name : ""; 
				FxException exception = new FxException("!strExceptionUpdatingInformation", asyncUpdateStatus.e, unitName);
				throw exception;
			}
		}

		///
		/// Get VS unit and initialize its collections
		/// 
		private VSUnit GetVSUnit()
		{
			// Reloads a child collection only when it has no objects and nobody is keeping it
			// current; collections prepared by the constructor are left as they are.
			VSUnit unit = Unit.GetFullObject() as VSUnit;

			if(unit.Cameras.Objects == null && !unit.Cameras.MustKeepUpToDate)
			{
				unit.Cameras.GetExcerpts(typeof(VSCamera));
				unit.Cameras.KeepUpToDate();
			}

			if(unit.BinaryInputs.Objects == null && !unit.BinaryInputs.MustKeepUpToDate)
			{
				unit.BinaryInputs.GetExcerpts(typeof(VSInput));
				unit.BinaryInputs.KeepUpToDate();
			}

			if(unit.BinaryOutputs.Objects == null &&  !unit.BinaryOutputs.MustKeepUpToDate)
			{
				unit.BinaryOutputs.GetExcerpts(typeof(VSOutput));
				unit.BinaryOutputs.KeepUpToDate();
			}

			return unit;
		}


	
		///
		/// Parse VS information and update database
		/// 
		internal void DeserializeVSInfoAndUpdate(string webResponse)
		{
			// Placeholder replaced by the deserialized reply; deserialization errors are rethrown
			// with the raw reply attached.
			VSInfo info = new VSInfo();

			// Get objects
			ArrayList camerasIds = new ArrayList();
			ArrayList inputsIds = new ArrayList();
			ArrayList outputsIds = new ArrayList();

			object errorEvents = null;
			object warningEvents = null;

			// Deserialize
			XmlSerializer serializer = new XmlSerializer(typeof(VSInfo));
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					info = (VSInfo) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			// Works on an edit clone of the unit; most unit fields are written to it and saved
			// once at the end, while child objects and events are saved as they are handled.
			VSUnit vsUnit = GetVSUnit();
			VSUnit editVsUnit = (VSUnit) vsUnit.GetEditClone();
			SpvUnitStates unitState = SpvUnitStates.Ok;
			// Blank fields become null so they compare with and store like an unset database
			// value.
			string unitName = info.unit_info.unit_name.Trim();
			unitName = (unitName != null && unitName.Length > 0) ? unitName : null;
			string unitSerial = info.unit_info.serial.Trim();
			unitSerial = (unitSerial != null && unitSerial.Length > 0) ? unitSerial : null;
			// A name differing from the stored one, when name changes are not allowed, stops the
			// update here: nothing below is saved, ConnectionException is set on every such update
			// and patrols get a warning entry each time.
			if(unitName != editVsUnit.Name && !AllowChangeName)
			{
				ConnectionException = new FxException("!strExceptionUnitNameChange", unitName, editVsUnit.Name);

				// The name-change event fires once per connection instance, and status updates are
				// then switched off for this connection.
				if(!unitNameChangedFired)
				{
					unitNameChangedFired = true;
					FireUnitNameChanged(editVsUnit.Name, unitName);

					// Do not keep this connection alive. User must deal with name change.
					BlnUpdateStatus=false;
				}

				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Warning, FxFramework.Framework.Translator.GetLocalizedString("!strExceptionUnitNameChange", unitName, editVsUnit.Name), SpvTaskType.ConnectionDown, Unit);
					}	
				}

				// Leaves cameras, I/O, disk and clock state untouched until the name conflict is
				// resolved.
				return;
			}

			// From here on the reported values overwrite the stored unit fields.
			editVsUnit.Name = unitName;
			string unitAddress = info.unit_info.address.Trim();
			editVsUnit.Address = (unitAddress != null && unitAddress.Length > 0) ? unitAddress : null;
			string unitCity = info.unit_info.city.Trim();
			editVsUnit.City = (unitCity != null && unitCity.Length > 0) ? unitCity : null;
			string unitModel = info.unit_info.model.Trim();
			bool modelChanged = false;

            // modelChanged is decided against the raw trimmed text, before empty text is turned
            // into null, and triggers a client refresh after the final save.
            if (editVsUnit.Model != unitModel)
				modelChanged = true;

            editVsUnit.Model = (unitModel != null && unitModel.Length > 0) ? unitModel : null;
			editVsUnit.SerialNum = unitSerial;
			string unitZipCode = info.unit_info.zip.Trim();
			editVsUnit.ZipCode = (unitZipCode != null && unitZipCode.Length > 0) ? unitZipCode : null;
			if(info.unit_info.state != null)
			{
				// The reported state field is stored in Country and region in Region; a missing
				// element leaves the stored value unchanged.
				string unitState_ = info.unit_info.state.Trim();
				editVsUnit.Country = (unitState_ != null && unitState_.Length > 0) ? unitState_ : null;
			}
			if(info.unit_info.region != null)
			{
				string unitRegion = info.unit_info.region.Trim();
				editVsUnit.Region = (unitRegion != null && unitRegion.Length > 0) ? unitRegion : null;
			}

			// Format remote date
			int unitYear = FxStringOperation.ConvertStringToInt(info.date_info.date_year, DateTime.Now.Year);
			int unitMonth = FxStringOperation.ConvertStringToInt(info.date_info.date_month, DateTime.Now.Month);
			int unitDay = FxStringOperation.ConvertStringToInt(info.date_info.date_day, DateTime.Now.Day);
			int unitHour=  FxStringOperation.ConvertStringToInt(info.date_info.date_hour, DateTime.Now.Hour);
			int unitMinute= FxStringOperation.ConvertStringToInt(info.date_info.date_min, DateTime.Now.Minute);
			int unitSecond= FxStringOperation.ConvertStringToInt(info.date_info.date_sec , DateTime.Now.Second);

			// Throws if the parts form an invalid date, such as month 13; the chain then records
			// the failure.
			DateTime remoteDateTime = new DateTime(unitYear, unitMonth, unitDay, unitHour, unitMinute, unitSecond);

			// The stored remote time is rewritten only when it is more than 15 seconds away from
			// the reported one, so small drift between updates does not change it.
			TimeSpan difference = remoteDateTime - editVsUnit.RemoteDateTime;
			// Unit's offset from UTC in seconds, or -1 when it is absent or not a number.
			int remoteOffset = FxStringOperation.ConvertStringToInt(info.unit_info.time_offset, -1);
			if(Math.Abs(difference.TotalSeconds) > 15)
			{
				// Save info on DB
				editVsUnit.RemoteDateTime = remoteDateTime;
			}

			
			bool warningDifferenceChanged;
			int timeDifference = 0;
			// Calculating time difference between the unit and the daemon
			TimeSpan localDifference = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			int daemonTimeZoneOffset = (int)localDifference.TotalSeconds;
			
			// Whole minutes between the unit clock and the local clock, truncated toward zero; a
			// unit at 10:05:30 against a local 10:00:00 gives 5.
			double totalMins = Math.Truncate((remoteDateTime - DateTime.Now).TotalMinutes);
			// When the unit reports an offset different from the daemon's, both sides are compared
			// in UTC: a unit showing 12:00 with offset 7200 is taken as 10:00 UTC, and against a
			// UTC clock at 10:03 the result is -3.
			if(remoteOffset != -1 && daemonTimeZoneOffset != remoteOffset)
			{
				DateTime dd1 = remoteDateTime.AddSeconds(-remoteOffset);
				totalMins = Math.Truncate((dd1-DateTime.UtcNow).TotalMinutes);
			}
			// Clamps the minutes into int range before converting.
			if(totalMins > int.MaxValue)
			{
				timeDifference = int.MaxValue;
			}
			else if(totalMins < int.MinValue)
			{
				timeDifference = int.MinValue;
			}
			else
			{
				timeDifference = Convert.ToInt32(totalMins);
			}

			// The warning holds when the absolute minutes exceed the server's TimeDifference
			// setting; an event is opened or closed only when this differs from the stored flag.
			warningDifferenceChanged = (Math.Abs(timeDifference) > ((SpvServer)FxFramework.Server).TimeDifference);
			if(editVsUnit.WarningTimeDifference != warningDifferenceChanged)
			{
				if(warningDifferenceChanged)
				{
					SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
					warningEvent.Unit = Unit;
					warningEvent.WarningEvent = SpvWarningEvent.TimeDifference;
					warningEvent.WarningIsOpen = true;
					warningEvent.Save();
				}
				else
				{
					SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.TimeDifference);
				}
			}
			// The difference and warning flag are stored on every update, whether or not they
			// changed.
			editVsUnit.TimeDifference = timeDifference;
			editVsUnit.WarningTimeDifference = warningDifferenceChanged;
			// Patrols get an entry on every update while the clock warning persists, not only on
			// the transition.
			if(warningDifferenceChanged)
			{
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventTimeDifference"), SpvTaskType.ConnectionDown, Unit);
					}
				}
				if(unitState != SpvUnitStates.Error)
				{
					unitState = SpvUnitStates.ConnectionWarning;
					warningEvents = (warningEvents == null) ? SpvWarningEvent.TimeDifference : ((SpvWarningEvent)warningEvents | SpvWarningEvent.TimeDifference);
				}
			}

			//external customization
			string customization = info.settings.customization.Trim();
			// Blank customization text is stored as null.
			editVsUnit.Customization = ((customization != null)&&(customization.Length > 0))?customization:null;
			string domeprotocol = info.settings.dome_protocol.Trim();
			// A dome protocol of "none" or blank is stored as an empty string, which
			// BeginGetDomeInfo then sends as the protocol.
			editVsUnit.DomeProtocol = ((domeprotocol != null)&&(domeprotocol.Length > 0)&&(domeprotocol != "none"))?domeprotocol:String.Empty;

			// Unreadable port values fall back to 80 for HTTP and 8554 for RTSP.
			editVsUnit.HttpPort = FxStringOperation.ConvertStringToShort(info.settings.http_port, 80);
			editVsUnit.RtspPort = FxStringOperation.ConvertStringToShort(info.settings.rtsp_port, 8554);
			// Live and recorded stream objects created after this update use the refreshed RTSP
			// port.
			this.rtsp_port = editVsUnit.RtspPort;

			// Quality names are matched case-insensitively; a missing or unknown value becomes
			// medium.
			if(info.settings.live_video_quality != null)
			{
				try
				{
					editVsUnit.LiveVideoQuality = (VSVideoQualityRange) Enum.Parse(typeof(VSVideoQualityRange), info.settings.live_video_quality, true);
				}
				catch
				{
					editVsUnit.LiveVideoQuality = VSVideoQualityRange.medium;
				}
			}
			else
			{
				editVsUnit.LiveVideoQuality = VSVideoQualityRange.medium;
			}
	
			// Same handling as live quality: case-insensitive match, medium when missing or
			// unknown.
			if(info.settings.rec_video_quality != null)
			{
				try
				{
					editVsUnit.RecordedVideoQuality = (VSVideoQualityRange) Enum.Parse(typeof(VSVideoQualityRange), info.settings.rec_video_quality, true);
				}
				catch
				{
					editVsUnit.RecordedVideoQuality = VSVideoQualityRange.medium;
				}
			}
			else
			{
				editVsUnit.RecordedVideoQuality = VSVideoQualityRange.medium;
			}

			//DiskStorage

			editVsUnit.DiskCapacity = FxStringOperation.ConvertStringToInt(info.hd_storage.total_space, 0);
			// Free percentage rounded to two decimals, so 37.456 is stored as 37.46; unreadable
			// text gives 0.
			editVsUnit.DiskFreePercent = (float)Math.Round(FxStringOperation.ConvertStringToFloat(info.hd_storage.free_space_percent_before_erase, 0.0f),2);

			//Old disk full
			VSDiskFullValues diskFull = FxStringOperation.ConvertStringToInt(info.hd_storage.disk_full, 0) == 1? VSDiskFullValues.Yes :VSDiskFullValues.No;
			bool saveDiskFullAnomalyEvent = ((SpvServer)FxFramework.Server).SaveDiskFullAnomalyEvent;

			// Disk Full Alarm
			if(saveDiskFullAnomalyEvent)
			{
				// An event is opened when the disk becomes full and closed when it stops being
				// full; an unchanged state opens nothing.
				if(editVsUnit.DiskFull != diskFull)
				{
					if(diskFull == VSDiskFullValues.Yes)
					{
						SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
						warningEvent.Unit = Unit;
						warningEvent.WarningEvent = SpvWarningEvent.FullDisk;
						warningEvent.WarningIsOpen = true;
						warningEvent.Save();
					}
					else
					{
						SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.FullDisk);
					}

					if(diskFull == VSDiskFullValues.Yes && unitState != SpvUnitStates.Error)
					{
						unitState = SpvUnitStates.ConnectionWarning;
						warningEvents = (warningEvents == null) ? SpvWarningEvent.FullDisk : ((SpvWarningEvent)warningEvents | SpvWarningEvent.FullDisk);
					}
				}
				else if(diskFull == VSDiskFullValues.Yes && unitState != SpvUnitStates.Error)
				{
							// A disk that stays full keeps the unit in warning on every update.
							unitState = SpvUnitStates.ConnectionWarning;
							warningEvents = (warningEvents == null) ? SpvWarningEvent.FullDisk : ((SpvWarningEvent)warningEvents | SpvWarningEvent.FullDisk);
				}
				
				// Patrols get the full-disk entry on every update while the disk is full.
				if(diskFull == VSDiskFullValues.Yes)
				{
					if(Patrols != null && Patrols.Count > 0)
					{
						foreach(FxReference patrol in Patrols)
						{
							((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventFullDisk"), SpvTaskType.ConnectionDown, Unit);
						}
					}
				}
			}

			// Stored after the comparison above, so the next update compares against this value.
			editVsUnit.DiskFull = diskFull;
			// Disk anomalies

			VSHDState hdState = VSHDState.DISK_STATE_OK;
			// A missing or unparsable disk state leaves hdState at DISK_STATE_OK.
			if(!string.IsNullOrEmpty(info.hd_storage.hd_state))
			{
				try
				{
					hdState = (VSHDState)Enum.Parse(typeof(VSHDState), info.hd_storage.hd_state, true);
				}
				catch{}
			}
			// True when every bit of hdState lies inside the DiskFail mask; the next line does the
			// same for the anomaly mask.
			bool bHDStateDiskFail = (hdState & VSHDState.DiskFail) == hdState;
			bool bHDStateDiskWithAnomaly = (hdState & VSHDState.DiskWithAnomaly) == hdState;

			// Order of checks: a disk declared installed (hd_installed 1) but not detected
			// (is_hd_detect 0) is Fail; otherwise a state inside the fail mask is Fail, one inside
			// the anomaly mask is Anomaly, and the rest is NoFail.
			VSDiskFailValues diskFail = (FxStringOperation.ConvertStringToInt(info.settings.hd_installed, 0) == 1 && FxStringOperation.ConvertStringToInt(info.hd_storage.is_hd_detect, 0) == 0) ? VSDiskFailValues.Fail : (bHDStateDiskFail ? VSDiskFailValues.Fail : (bHDStateDiskWithAnomaly ? VSDiskFailValues.Anomaly : VSDiskFailValues.NoFail));
			// Only transitions create or close events; because the branches are chained, a change
			// from Fail directly to Anomaly takes the close-error branch only.
			if(editVsUnit.DiskFail != diskFail)
			{
				if(diskFail == VSDiskFailValues.Fail)
				{
					SpvUnitErrorEvent errorEvent = new SpvUnitErrorEvent();
					errorEvent.Unit = Unit;
					errorEvent.ErrorEvent = SpvErrorEvent.HardDisk;
					errorEvent.ErrorIsOpen = true;

					// Only the two failure states listed here get an extra description on the
					// error event.
					switch (hdState)
					{
						case VSHDState.DISK_STATE_DISK_FAILURE:
							errorEvent.MoreDescription = "!strDiskStateDiskFailure";
							break;
						case VSHDState.DISK_STATE_ALL_DISKS_FAILED:
							errorEvent.MoreDescription = "!strDiskStateAllDisksFailed";
							break;
					}	

					errorEvent.Save();
				}
				else if(editVsUnit.DiskFail == VSDiskFailValues.Fail)
				{
					// Leaving Fail closes the open hard-disk error event.
					SpvUnitErrorEvent.CloseErrorEvent(Unit, SpvErrorEvent.HardDisk);
				}
				
				else if(diskFail == VSDiskFailValues.Anomaly)
				{
					// Anomalies open a warning of type NoWarning, with the detected disk state as
					// its description.
					SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
					switch (hdState)
					{
						case VSHDState.DISK_STATE_ALL_DISKS_FAILED:
							warningEvent.MoreDescription = "!strDiskStateAllDisksFailed";
							break;
						case VSHDState.DISK_STATE_DISK_FAILURE:
							warningEvent.MoreDescription = "!strDiskStateDiskFailure";
							break;
						case VSHDState.DISK_STATE_DISK_HACKED:
							warningEvent.MoreDescription = "!strDiskStateDiskHacked";
							break;
						case VSHDState.DISK_STATE_NEEDS_MAINTENANCE:
							warningEvent.MoreDescription = "!strDiskStateNeedMaintenance";
							break;
						case VSHDState.DISK_STATE_OLD_FORMAT:
							warningEvent.MoreDescription = "!strDiskStateOldFormat";
							break;
					}	

					warningEvent.Unit = Unit;
					// Closing on leaving Anomaly uses the same NoWarning type under which the
					// warning was opened.
					warningEvent.WarningEvent = SpvWarningEvent.NoWarning;
					warningEvent.WarningIsOpen = true;
					warningEvent.Save();
				}
				else if(editVsUnit.DiskFail == VSDiskFailValues.Anomaly)
				{
					SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.NoWarning);
				}
			}

			// A failed disk puts the unit in Error, overriding any warning state set above.
			if(diskFail == VSDiskFailValues.Fail)
			{
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvErrorEventDisk"), SpvTaskType.ConnectionDown, Unit);
					}
				}
				unitState = SpvUnitStates.Error;
				errorEvents = (errorEvents == null) ? SpvErrorEvent.HardDisk : ((SpvErrorEvent)errorEvents | SpvErrorEvent.HardDisk);

			}
			else if((diskFail == VSDiskFailValues.Anomaly) && (unitState != SpvUnitStates.Error))
			{
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventDisks"), SpvTaskType.ConnectionDown, Unit);
					}
				}
				// Anomaly only raises the unit to warning when no error has been set so far in
				// this update.
				unitState = SpvUnitStates.ConnectionWarning;
				warningEvents = (warningEvents == null) ? SpvWarningEvent.NoWarning : (SpvWarningEvent)warningEvents;
			}

			editVsUnit.DiskFail = diskFail;
			// Case-insensitive comparison with the name of VSCustodyKeyStateRange.on; any other
			// text means No.
			VSCustodyKeyStateValues custodyKeyState = (info.hd_storage.custody_key_state.ToLower() == VSCustodyKeyStateRange.on.ToString().ToLower())?VSCustodyKeyStateValues.Yes:VSCustodyKeyStateValues.No;
			// The custody-key warning is opened or closed only when the state changes.
			if(editVsUnit.CustodyKeyState != custodyKeyState)
			{
				if(custodyKeyState == VSCustodyKeyStateValues.Yes)
				{
					SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
					warningEvent.Unit = Unit;
					warningEvent.WarningEvent = SpvWarningEvent.CustodyKeyOn;
					warningEvent.WarningIsOpen = true;
					warningEvent.Save();
				}
				else
				{
					SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.CustodyKeyOn);
				}
			}
			// Patrols get the custody-key entry on every update while the key is on.
			if(custodyKeyState == VSCustodyKeyStateValues.Yes)
			{
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventCustodyKey"), SpvTaskType.ConnectionDown, Unit);
					}
				}
				if(unitState != SpvUnitStates.Error)
				{
					unitState = SpvUnitStates.ConnectionWarning;
					warningEvents = (warningEvents == null) ? SpvWarningEvent.CustodyKeyOn : ((SpvWarningEvent)warningEvents | SpvWarningEvent.CustodyKeyOn);
				}
			}
			editVsUnit.CustodyKeyState = custodyKeyState;

			// Add cameras to database and update them
			bool warningRecCamera = false;
			// Cameras are matched to database rows by IdInUnit; unknown ids create new rows, and
			// every id seen is recorded for the deletion pass below.
			foreach(VSCamerasArrayCamera cam in info.cameras.camera)
			{
				VSCamera vsCam = (VSCamera) editVsUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, cam.id);
				VSCamera editVsCam;
				// New rows start with ImagesRemoved set and belong to this connection's unit.
				if(vsCam == null)
				{
					editVsCam = new VSCamera();
					editVsCam.Unit = Unit;
					editVsCam.ImagesRemoved = true;
				}
				else
				{
					editVsCam = (VSCamera) vsCam.GetEditClone();	
				}

				camerasIds.Add(cam.id);
				editVsCam.Name = cam.cameraname;
				editVsCam.IdInUnit = cam.id;
				// Unreadable retention falls back to 365.
				editVsCam.DeleteAfter = FxStringOperation.ConvertStringToInt(cam.deleteafter, 365);
				// Only "yes" in any case enables live video.
				if(cam.livevideo.ToLower() == VSBool.yes.ToString().ToLower())
				{
					editVsCam.LiveVideo = VSBool.yes;
				}
				else
				{
					editVsCam.LiveVideo = VSBool.no;
				}
				// Recording type is matched case-insensitively; an unknown value becomes Item.
				if(cam.rec_type.ToLower() == VSRecTypeRange.continuum.ToString().ToLower())
				{
					editVsCam.RecType = VSRecTypeRange.continuum;
				}
				else if(cam.rec_type.ToLower() == VSRecTypeRange.@event.ToString().ToLower())
				{
					editVsCam.RecType = VSRecTypeRange.@event;
				}
				else if(cam.rec_type.ToLower() == VSRecTypeRange.alarm.ToString().ToLower())
				{
					editVsCam.RecType = VSRecTypeRange.alarm;
				}
				else
				{
					editVsCam.RecType = VSRecTypeRange.Item;
				}
				// Unreadable period becomes 0.
				editVsCam.RecPeriod = FxStringOperation.ConvertStringToInt(cam.rec_period, 0);
				// Anything other than NTSC, in any case, is treated as PAL.
				if(cam.type.ToLower() == VSCameraTypeRange.NTSC.ToString().ToLower())
				{
					editVsCam.CameraType = VSCameraTypeRange.NTSC;
				}
				else
				{
					editVsCam.CameraType = VSCameraTypeRange.PAL;
				}
				// A recording camera with an unrecognised recording type keeps its previous State.
				if(cam.state.ToLower() == VSStateRange.recording.ToString().ToLower())
				{
					if(cam.rec_type.ToLower() == VSRecTypeRange.continuum.ToString().ToLower())
					{
						editVsCam.State = SpvObjectState.CameraRecording;
					}
					else if(cam.rec_type.ToLower() == VSRecTypeRange.@event.ToString().ToLower())
					{
						editVsCam.State = SpvObjectState.CameraRecordingEvent;
					}
					else if(cam.rec_type.ToLower() == VSRecTypeRange.alarm.ToString().ToLower())
					{
						editVsCam.State = SpvObjectState.CameraRecordingAlarm;
					}
				}
				else if(cam.state.ToLower() == VSStateRange.idle.ToString().ToLower())
				{
					editVsCam.State = SpvObjectState.CameraIdle;
				}
				else if(cam.state.ToLower() == VSStateRange.lostsignal.ToString().ToLower())
				{
					// Lost signal marks the camera and sets the flag that opens the signal-lost
					// error for the whole unit.
					warningRecCamera = true;
					editVsCam.State = SpvObjectState.CameraLostSignal;
				}
				else if(cam.state.ToLower() == VSStateRange.deactivated.ToString().ToLower())
				{
					editVsCam.State = SpvObjectState.CameraDeactivated;
				}
				else if(cam.state.ToLower() != VSStateRange.@event.ToString().ToLower())
				{
					// Any state not recognised above, other than "event", is treated as lost
					// signal; "event" leaves State as it was.
					warningRecCamera = true;
					editVsCam.State = SpvObjectState.CameraLostSignal;
				}

				// "none" means no dome and is stored as -1; any other value goes through
				// Int16.Parse, which throws on non-numeric text.
				if(cam.dome_id != "none")
				{
					editVsCam.DomeId = Int16.Parse(cam.dome_id);
				}
				else
				{
					editVsCam.DomeId = -1;
				}
				// Each camera is saved as soon as it is processed, before the unit itself.
				editVsCam.Save();
				vsCam = (VSCamera) editVsCam.GetCachedVersion(); // Maybe a new one
			}

			// Remove deleted cameras from database

			if(editVsUnit.Cameras.Objects != null)
			{
				// Walks backwards over the stored cameras and deletes every camera whose id was
				// not in this reply.
				for(int i = editVsUnit.Cameras.Objects.Count - 1; i >= 0; --i)
				{
					VSCamera vsCam = (VSCamera) editVsUnit.Cameras.Objects[i];
					if(!camerasIds.Contains(vsCam.IdInUnit))
					{
						// Delete camera
						vsCam.Delete();
					}
				}
			}

			// The signal-lost error is opened or closed only when the unit-level flag changes.
			if(editVsUnit.WarningRecCamera != warningRecCamera)
			{
				if(warningRecCamera)
				{
					SpvUnitErrorEvent errorEvent = new SpvUnitErrorEvent();
					errorEvent.Unit = Unit;
					errorEvent.ErrorEvent = SpvErrorEvent.RecordingCameraSignalLost;
					errorEvent.ErrorIsOpen = true;
					errorEvent.Save();
				}
				else
				{
					SpvUnitErrorEvent.CloseErrorEvent(Unit, SpvErrorEvent.RecordingCameraSignalLost);
				}
			}
			// Stored after the comparison, so the next update compares against this value.
			editVsUnit.WarningRecCamera = warningRecCamera;
			if(warningRecCamera)
			{
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvErrorEventRecCameraSignalLost"), SpvTaskType.ConnectionDown, Unit);
					}
				}
				// Signal loss on any camera puts the unit in Error.
				unitState = SpvUnitStates.Error;
				errorEvents = (errorEvents == null) ? SpvErrorEvent.RecordingCameraSignalLost : (SpvErrorEvent)errorEvents;
			}

			// Add bin inputs to database and update them
			foreach(VSInputsArrayInput inp in info.io.inputs.input)
			{
				// Inputs are matched and created by IdInUnit the same way as cameras.
				VSInput inpObj = (VSInput) editVsUnit.BinaryInputs.SearchObject("IdInUnit", FxOperator.Equal, inp.id);
				VSInput editBinInput;
				if(inpObj == null)
				{
					editBinInput = new VSInput();
					editBinInput.Unit = Unit;
				}
				else
				{
					editBinInput = (VSInput) inpObj.GetEditClone();	
				}

				inputsIds.Add(inp.id);
				editBinInput.Name = inp.inputname;
				editBinInput.IdInUnit = inp.id;				
				// Unreadable polarity and value both become 0.
				editBinInput.Polarity = FxStringOperation.ConvertStringToInt(inp.activeif, 0);
				editBinInput.PhysicalValue = FxStringOperation.ConvertStringToInt(inp.value, 0);
				// Polarity 0: value 0 maps to On and 1 to Off; other values leave State unchanged.
				if(editBinInput.Polarity == 0)// N / C
				{
					if(editBinInput.PhysicalValue == 0)
					{
						editBinInput.State = SpvObjectState.BinaryInputsOn;
					}
					else if(editBinInput.PhysicalValue == 1)
					{
						editBinInput.State = SpvObjectState.BinaryInputsOff;
					}
				}
				else if(editBinInput.Polarity == 1)//N / O
				{
					// Polarity 1: value 0 maps to No and 1 to Nc; any other polarity leaves State
					// unchanged.
					if(editBinInput.PhysicalValue == 0)
					{
						editBinInput.State = SpvObjectState.BinaryInputsNo;
					}
					else if(editBinInput.PhysicalValue == 1)
					{
						editBinInput.State = SpvObjectState.BinaryInputsNc;
					}
				}
				editBinInput.Save();
				inpObj	= (VSInput) editBinInput.GetCachedVersion(); // Maybe a new one
			}

			// Remove deleted bin inputs from database

			if(editVsUnit.BinaryInputs.Objects != null)
			{
				// Deletes stored inputs that the reply no longer lists, walking from the end.
				for(int i = editVsUnit.BinaryInputs.Objects.Count - 1; i >= 0; --i)
				{
					VSInput inpObj = (VSInput) editVsUnit.BinaryInputs.Objects[i];
					if(!inputsIds.Contains(inpObj.IdInUnit))
					{
						// Delete input
						inpObj.Delete();
					}
				}
			}

			// Add outputs to database and update them
			foreach(VSOutputsArrayOutput outp in info.io.outputs.output)
			{
				// Outputs are matched and created by IdInUnit the same way as cameras.
				VSOutput outpObj = (VSOutput) editVsUnit.BinaryOutputs.SearchObject("IdInUnit", FxOperator.Equal, outp.id);
				VSOutput editBinOutput;
				if(outpObj == null)
				{
					editBinOutput = new VSOutput();
					editBinOutput.Unit = Unit;
				}
				else
				{
					editBinOutput = (VSOutput) outpObj.GetEditClone();	
				}
				
				outputsIds.Add(outp.id);
				editBinOutput.Name = outp.outputname;
				editBinOutput.IdInUnit = outp.id;
				// Unreadable value becomes 0.
				editBinOutput.PhysicalValue = FxStringOperation.ConvertStringToInt(outp.value, 0);
				// The function name is matched case-insensitively; any name not listed falls
				// through to poweron.
				if(outp.function.ToLower() == VSOutputFunctionRange.eventtriggered.ToString().ToLower())
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.eventtriggered;

				}
				else if(outp.function.ToLower() == VSOutputFunctionRange.alarmtriggered.ToString().ToLower())
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.alarmtriggered;
				}
				else if(outp.function.ToLower() == VSOutputFunctionRange.workinghours.ToString().ToLower())
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.workinghours;
				}
				else if(outp.function.ToLower() == VSOutputFunctionRange.diskfull.ToString().ToLower())
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.diskfull;
				}
				else if(outp.function.ToLower() == VSOutputFunctionRange.usercontrolled.ToString().ToLower())
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.usercontrolled;
				}
				else if(outp.function.ToLower() == VSOutputFunctionRange.videolosttriggered.ToString().ToLower())
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.videolosttriggered;
				}
				else
				{
					editBinOutput.OutputFunction = VSOutputFunctionRange.poweron;
				}
				// User-controlled outputs map 0/1 to Off/On; all other functions map 0/1 to No/Nc;
				// other values leave State unchanged.
				if(editBinOutput.OutputFunction == VSOutputFunctionRange.usercontrolled)
				{
					// Consider inverted inputs
					if(editBinOutput.PhysicalValue == 0)
					{
						editBinOutput.State = SpvObjectState.BinaryOutputsOff;
					}
					else if(editBinOutput.PhysicalValue == 1)
					{
						editBinOutput.State = SpvObjectState.BinaryOutputsOn;
					}
				}
				else
				{
					// Consider normally opened output
					if(editBinOutput.PhysicalValue == 0)
					{
						editBinOutput.State = SpvObjectState.BinaryOutputsNo;
					}
					else if(editBinOutput.PhysicalValue == 1)
					{
						editBinOutput.State = SpvObjectState.BinaryOutputsNc;
					}
				}
				editBinOutput.Save(false); // Do not test if BinaryOutputOn has changed in order to raise the event
				outpObj	= (VSOutput) editBinOutput.GetCachedVersion(); // Maybe a new one
			}

			// Remove deleted bin outputs from database

			if(editVsUnit.BinaryOutputs.Objects != null)
			{
				// Deletes stored outputs that the reply no longer lists, walking from the end.
				for(int i = editVsUnit.BinaryOutputs.Objects.Count - 1; i >= 0; --i)
				{
					VSOutput outpObj = (VSOutput) editVsUnit.BinaryOutputs.Objects[i];
					if(!outputsIds.Contains(outpObj.IdInUnit))
					{
						// Delete output
						outpObj.Delete();
					}
				}
			}

			// Handle temperature
			if(info.temperature_disks != null)
			{
				// Temperature handling is skipped entirely when the reply has no temperature
				// element.
				int localTemp = 0, maxLocTemp = 0;
				// Get current temperature object
				SpvTemperature editTemp = (editVsUnit.LocalTemperature != null) ? (SpvTemperature) editVsUnit.LocalTemperature.GetFullObject().GetEditClone() : null;
				int lastTemperatureState = 0;

				if(editTemp == null)
				{
					editTemp = new SpvTemperature();
				}
				else
				{
					lastTemperatureState = editTemp.State;
				}

				// Initialize to 0 in order to ignore disks inexistent
				int vsDiskLength = info.temperature_disks.temperature != null ? info.temperature_disks.temperature.Length : 0;
				int vsTempValueToCompare = 0, vsMaxTempValueToCompare = 0, vsMaxLocalTemperature = 0, vsLocalTemperature = 0;
				bool vsDiskHighTemperature = false, vsMaximumTemperature = false;
				DateTime vsMaxLocalTemperatureDate = DateTime.MinValue;
				// I must find the highest value in all disks, I have one max value per disk
				for(int i = 0; i < vsDiskLength; ++i)
				{
					// Keeps the highest current and highest maximum temperature across disks;
					// unreadable values count as 0.
					vsTempValueToCompare = FxStringOperation.ConvertStringToInt(info.temperature_disks.temperature[i].dev_current_temp, 0);
					if(vsLocalTemperature < vsTempValueToCompare)
					{
						vsLocalTemperature = vsTempValueToCompare;
						// The date is taken from the winning disk's max-temperature timestamp, and
						// a later winner in either comparison overwrites it. Current 40 and 52
						// with maxima 55 and 60 give 52, 60 and disk two's date.
						vsMaxLocalTemperatureDate = FxStringOperation.ConvertStringTimeStampToDateTime(info.temperature_disks.temperature[i].dev_max_temp_timestamp);
					}
					vsMaxTempValueToCompare = FxStringOperation.ConvertStringToInt(info.temperature_disks.temperature[i].dev_max_temp, 0);
					if(vsMaxLocalTemperature < vsMaxTempValueToCompare)
					{
						vsMaxLocalTemperature = vsMaxTempValueToCompare;
						vsMaxLocalTemperatureDate = FxStringOperation.ConvertStringTimeStampToDateTime(info.temperature_disks.temperature[i].dev_max_temp_timestamp);
					}
				}
				// The threshold is inclusive: a value equal to it counts as high.
				if (vsLocalTemperature >= FxFramework.Server.TemperatureThreshold)
				{
					vsDiskHighTemperature = true;
				}
				if (vsMaxLocalTemperature >= FxFramework.Server.TemperatureThreshold)
				{
					vsMaximumTemperature = true;
				}
				// When neither value reaches the threshold, the stored max-temperature date is
				// cleared to MinValue.
				if ((!vsDiskHighTemperature)&&(!vsMaximumTemperature))
				{
					vsMaxLocalTemperatureDate = DateTime.MinValue;
				}
				localTemp = vsLocalTemperature;
				maxLocTemp = vsMaxLocalTemperature;
				editTemp.Temperature = localTemp;
				// The current-temperature object uses state 0 for normal and 1 for high.
				editTemp.State = vsDiskHighTemperature ? 1 : 0;
				editTemp.Save();
				editVsUnit.LocalTemperature = (FxReference) editTemp;

				// On a state change a previous 0 opens the high-temperature warning and a previous
				// 1 closes it; a previous -1 changes no event.
				if(editTemp.State != lastTemperatureState)
				{
					if(lastTemperatureState != -1)
					{
						if(lastTemperatureState == 0)
						{
							SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
							warningEvent.Unit = Unit;
							warningEvent.WarningEvent = SpvWarningEvent.HighDiskTemp;
							warningEvent.WarningIsOpen = true;
							warningEvent.Save();
						}
						else
						{
							SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.HighDiskTemp);
						}
					}
				}
				// Patrols get the high-temperature entry on every update while it stays high.
				if(vsDiskHighTemperature)
				{
					if(Patrols != null && Patrols.Count > 0)
					{
						foreach(FxReference patrol in Patrols)
						{
							((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventTemperature1"), SpvTaskType.ConnectionDown, Unit);
						}
					}
					if(unitState != SpvUnitStates.Error)
					{
						unitState = SpvUnitStates.ConnectionWarning;
						warningEvents = (warningEvents == null) ? SpvWarningEvent.HighDiskTemp : ((SpvWarningEvent)warningEvents | SpvWarningEvent.HighDiskTemp);
					}
				}

				// Now max temp
				editTemp = (editVsUnit.MaxLocalTemperature != null) ? (SpvTemperature) editVsUnit.MaxLocalTemperature.GetFullObject().GetEditClone() : null;
				// The max-temperature object uses states 2 and 3; a new object counts as 2, so a
				// high maximum on first sight opens the warning.
				lastTemperatureState = 2;

				if(editTemp == null)
				{
					editTemp = new SpvTemperature();
				}
				else
				{
					lastTemperatureState = editTemp.State;
				}

				editTemp.Temperature = maxLocTemp;
				// 3 when the highest maximum reaches the threshold, otherwise 2.
				editTemp.State = vsMaximumTemperature ? 3 : 2;
				editTemp.Save();
				editVsUnit.MaxLocalTemperature = (FxReference) editTemp;

				// Same transition rule as above: a previous 2 opens the max-temperature warning
				// and a previous 3 closes it.
				if(editTemp.State != lastTemperatureState)
				{
					if(lastTemperatureState != -1)
					{
						if(lastTemperatureState == 2)
						{
							SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
							warningEvent.Unit = Unit;
							warningEvent.WarningEvent = SpvWarningEvent.MaxDiskTemp;
							warningEvent.WarningIsOpen = true;
							warningEvent.Save();
						}
						else
						{
							SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.MaxDiskTemp);
						}
					}
				}
				// Patrols get the max-temperature entry on every update while it stays high.
				if(vsMaximumTemperature)
				{
					if(Patrols != null && Patrols.Count > 0)
					{
						foreach(FxReference patrol in Patrols)
						{
							((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventTemperature2"), SpvTaskType.ConnectionDown, Unit);
						}
					}
					if(unitState != SpvUnitStates.Error)
					{
						unitState = SpvUnitStates.ConnectionWarning;
						warningEvents = (warningEvents == null) ? SpvWarningEvent.MaxDiskTemp : ((SpvWarningEvent)warningEvents | SpvWarningEvent.MaxDiskTemp);
					}
				}

				// Max Local Temperature object update
				editVsUnit.MaxLocalTemperatureDate = vsMaxLocalTemperatureDate;
			}

			//Audio Version
			//Always will show latest version of information
			if(info.audio != null)
			{
				// Audio counts as enabled when the flag is "-" or 1; otherwise, or when the
				// element is missing, version and SIP port are cleared.
				if(info.audio.audio_enabled == "-" || FxStringOperation.ConvertStringToInt(info.audio.audio_enabled, 0) == 1)
				{
					editVsUnit.SoundServerVersion = info.audio.version;
					editVsUnit.SoundSIPPort = FxStringOperation.ConvertStringToInt(info.audio.sip_port, 0);
				}
				else
				{
					editVsUnit.SoundServerVersion = string.Empty;
					editVsUnit.SoundSIPPort = 0;
				}
			}
			else
			{
				editVsUnit.SoundServerVersion = string.Empty;
				editVsUnit.SoundSIPPort = 0;
			}

			// Recording-days and no-recording flags set by DeserializeVSCamerasInfo keep the unit
			// at least in warning.
			if(editVsUnit.NoEnoughRecDays || editVsUnit.ManyTimeNoRec)
			{
				if(unitState != SpvUnitStates.Error)
				{
					unitState = SpvUnitStates.ConnectionWarning;
				}
			}

			// The state gathered through this method is applied once, then the unit clone with all
			// its new fields is saved.
			editVsUnit.SetState(unitState, true);
			editVsUnit.Save();

			// A model change notifies version listeners with 0.0 as the previous version, which
			// makes clients refresh.
			if(modelChanged)
			{
				((SpvServer)FxFramework.Framework).VersionChanged(editVsUnit.GetCachedVersion(), new Version(0,0)); // To force refresh clients
			}
		}

		///
		/// Create new tour
		/// 
		private void CreateTourObject(VSTouring touring_information)
		{
			// Builds a fresh tour from the reply and points the unit at it; callers must detach
			// and delete any previous tour first.
			VSUnit vsUnit = GetVSUnit();
			// Create tour object
			SpvTour tour = new SpvTour();
			// Every tour created here gets the fixed name "Tour".
			tour.Name = "Tour";
			tour.Unit = Unit;

			// Create tour items
			if(touring_information.cam_touring.items > 0)
			{
				// Steps are added only for cameras found by IdInUnit; items pointing at unknown
				// cameras are skipped.
				SpvTourStep tourStep;
				foreach(VSTouringArrayTour_item tou_item in touring_information.cam_touring.tour_item)
				{
					tourStep = new SpvTourStep();
					// Unreadable camera ids are looked up as 0.
					tourStep.Camera = (VSCamera) vsUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, FxStringOperation.ConvertStringToInt(tou_item.cam, 0));
					if(tourStep.Camera != null)
					{
						// Unreadable delay falls back to 10.
						tourStep.Period = FxStringOperation.ConvertStringToInt(tou_item.delay, 10);

						tourStep.Tour = tour;
						tour.InsertChildObject(tourStep);
					}
				}
			}

			// Save everything from bottom to top
			tour.Save();

			// Update unit to point to new tour
			VSUnit editVsUnit = vsUnit.GetEditClone() as VSUnit;
			// The tour has already been saved above, so the unit is pointed at a stored tour.
			editVsUnit.VideoTour = tour;
			editVsUnit.Save();
		}

		///
		/// Parse VS tour and update database
		/// 
		internal void DeserializeVSTouringAndUpdate(string webResponse)
		{
			// Placeholder replaced by the deserialized reply; errors are rethrown with the raw
			// reply attached.
			VSTouring touring_information = new VSTouring();

			// Deserialize
			XmlSerializer serializer = new XmlSerializer(typeof(VSTouring));
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					touring_information = (VSTouring) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			VSUnit vsUnit = GetVSUnit();

			// A unit with no tour yet gets one built from the reply.
			if(vsUnit.VideoTour == null)
			{
				CreateTourObject(touring_information);
				return;
			}
			SpvTour tour = vsUnit.VideoTour.GetObject() as SpvTour;
			// Loads the steps so they can be compared by position below.
			tour.TourSteps.GetObjects();

			int previousItems = 0;
			if(tour.TourSteps != null && tour.TourSteps.Objects != null)
			{
				previousItems = tour.TourSteps.Objects.Count;
			}

			// Update data
			int newItems = Math.Min(vsUnit.Cameras.HaveObjects()?vsUnit.Cameras.Objects.Count:touring_information.cam_touring.items, touring_information.cam_touring.items);
			// Step counts must match first; otherwise the tour is rebuilt.
			bool sameTour = (previousItems == newItems);

			// Compares steps by position for delay, presence of a camera and camera IdInUnit,
			// stopping at the first difference or after newItems steps.
			if(sameTour && touring_information.cam_touring.items > 0)
			{
				int index = 0;
				foreach(VSTouringArrayTour_item tou_item in touring_information.cam_touring.tour_item)
				{
					SpvTourStep tourStep = (SpvTourStep) tour.TourSteps.Objects[index];
					if(tourStep.Period != FxStringOperation.ConvertStringToInt(tou_item.delay, 10))
					{
						sameTour = false;
					}
					else if(tourStep.Camera == null)
					{
						sameTour = false;
					}
					else
					{
						SpvCamera objCam = tourStep.Camera.GetObject() as SpvCamera;
						if(objCam.IdInUnit != FxStringOperation.ConvertStringToInt(tou_item.cam, 0))
						{
							sameTour = false;
						}
					}
					if(!sameTour)
					{
						break;
					}
					// Stops after newItems steps, which matches the stored step count, so extra
					// reported items are not compared.
					index++;
					if(index >= newItems)
					{
						break;
					}
				}
			}
			

			// On any difference the unit is detached and saved before the old tour is deleted,
			// then a new tour is built.
			if(!sameTour)
			{
				// Disconnect Unit from VideoTour
				VSUnit editVsUnit = vsUnit.GetEditClone() as VSUnit;
				editVsUnit.VideoTour = null;
				editVsUnit.Save();

				// Destroy previous tour items
				tour.Delete();

				// Create new tour
				CreateTourObject(touring_information);
			}

			// No problems found, nothing to update
		}

		/// 
		/// Deserialize vs reference images
		/// 
		internal void DeserializeVSReferenceImagesAndUpdate(string webResponse)
		{
			// Placeholder replaced by the deserialized reply; errors are rethrown with the raw
			// reply attached.
			VSReferenceImages referenceImages = new VSReferenceImages();

			// Deserialize
			XmlSerializer serializer = new XmlSerializer(typeof(VSReferenceImages));
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					referenceImages = (VSReferenceImages) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

            if (camsToBeUpdated == null)
            {
                camsToBeUpdated = new ArrayList();
            }
            // Cleared on every call, so the reference-image batch that follows only covers cameras
            // changed in this reply.
            camsToBeUpdated.Clear();

			VSUnit vsUnit = GetVSUnit();

			// Update data
			foreach(VSCamerasArrayUpdate reference in referenceImages.cameras.update)
			{
				// Reported camera ids are looked up as integers, 0 when unreadable; unknown
				// cameras are skipped.
				VSCamera cam = (VSCamera)vsUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, FxStringOperation.ConvertStringToInt(reference.camera,0));
				// A camera is queued only when its reported reference time differs from the stored
				// one; the new time is saved before the image itself is fetched.
				if (cam != null && cam.LastRefTime != FxStringOperation.ConvertStringToInt(reference.time,0))
				{
                    //Marked it as to be updated
                    VSCamera editCam = (VSCamera) cam.GetEditClone();
					editCam.LastRefTime = FxStringOperation.ConvertStringToInt(reference.time,0);
                    editCam.Save();

					camsToBeUpdated.Add(editCam.IdInUnit);
				
				}
			}
		}

        /// <summary>
        /// Begins image updates for all cams marked as to be updated
        /// </summary>
        /// <param name="userCallback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncResult BeginGetLastUpdatedReferenceImages(AsyncCallback userCallback, object userState) 
        {
            // This state is returned to UpdateStatus4 and passed as the callback state of every
            // image request.
            AsyncGetLastUpdatedReferenceImagesState asyncState = new AsyncGetLastUpdatedReferenceImagesState();
            asyncState.userCallback = userCallback;
            asyncState.userState = userState;

            try
            {
                // With nothing queued the batch is completed at once and no request is sent.
                if (camsToBeUpdated == null || camsToBeUpdated.Count <= 0)
                {
                    asyncState.SetIsCompleted();
                }
                else
                {
                    VSUnit vsUnit = GetVSUnit();
                    // Set while requests are issued so early callbacks are re-queued until their
                    // table entries exist.
                    asyncState.requestingReferenceImages = true;
                    foreach (int camIdInUnit in camsToBeUpdated)
                    {
                        // A queued id with no matching camera makes the next statement throw,
                        // which surfaces as a reference-images exception.
                        VSCamera cam = (VSCamera)vsUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, camIdInUnit);

                        // Each request asks for raw bytes with a 20 second timeout, and its result
                        // is recorded with the camera it belongs to.
                        asyncState.asyncResultTable.Add(
                            BeginGetWebPage("/webservices/command/get_reference_image", "camera=" + cam.IdInUnit, 20000, false,
                                                    null, 
                            new AsyncCallback(GetLastUpdatedReferenceImagesEnded), asyncState),
                            cam);
                    }
                    asyncState.requestingReferenceImages = false;    
                }
            }
            catch (Exception e)
            {
                throw new FxException("!strExceptionReferenceImages", e);
            }
            return asyncState;
        }

        /// <summary>
        /// Ends reference image updating for all marked cams
        /// </summary>
        /// <param name="result"></param>
        public void EndGetLastUpdatedReferenceImages(IAsyncResult result) 
        {
            // The cast fails for results not produced by BeginGetLastUpdatedReferenceImages.
            AsyncGetLastUpdatedReferenceImagesState asyncState = (AsyncGetLastUpdatedReferenceImagesState)result;
            
            // Rethrows the last recorded error without wrapping it.
            if(asyncState.e != null)
            {
                throw asyncState.e;
            }
        }

        /// <summary>
        /// Retrieves a single image for a camera for the update all images queue.
        /// </summary>
        public void GetLastUpdatedReferenceImagesEnded(IAsyncResult result)
        {
            AsyncGetLastUpdatedReferenceImagesState asyncState = (AsyncGetLastUpdatedReferenceImagesState)result.AsyncState;

            //If the connection is dispatching requests and video are retrieved, i doesnt matter if the result is not an image
            //dont keep trying to resolve it
            if (FxFramework.Framework.IsFxThread == false || (asyncState.requestingReferenceImages == true && asyncState.maxRequests > 0))
            {
                // Re-queues on the framework thread; while requests are still being issued each
                // re-queue uses up one of maxRequests, so after ten, callbacks are handled even if
                // issuing continues.
                asyncState.maxRequests--;

                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetLastUpdatedReferenceImagesEnded), new object[] { result });

                return;
            }

            // Results not in the table are ignored.
            if (asyncState.asyncResultTable.ContainsKey(result))
            {
                try
                {
                    // The reply is the raw image bytes, decoded into a Bitmap below.
                    Array referenceImage = (Array)EndGetWebPage(result);

                    MemoryStream stream = new MemoryStream((byte[])referenceImage);

                    VSCamera cam = (VSCamera)asyncState.asyncResultTable[result];
                    VSCamera editCam = (VSCamera)cam.GetEditClone();


                    // The image is written to the camera's reference-image file before the camera
                    // is marked changed and saved.
                    editCam.RefImageFile.SaveImageInDisk(new Bitmap(stream));
                    editCam.ChangeImage();
                    editCam.Save();


                }
                catch (Exception e)
                {
                    // A failing image is recorded as the batch error while the other images
                    // continue.
                    Trace.WriteLine("Error receiving reference image: " + e.Message);
                    asyncState.e = e;
                }
                finally
                {
                    // Each result is removed whether it succeeded or failed; the batch completes
                    // when the last one is removed.
                    asyncState.asyncResultTable.Remove(result);

                    if (asyncState.asyncResultTable.Count == 0)
                    {
                        asyncState.SetIsCompleted();
                    }
                }
            }
        }
		/// <summary>
		/// Starts reference image update on the unit
		/// </summary>
		/// <param name="refCamera"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginUpdateReferenceImage(FxReference refCamera, AsyncCallback callback, object asyncState)
		{
			// The update state returned to the caller; EndUpdateReferenceImage casts back to this
			// type.
			AsyncUpdateReferenceState asyncUpdate = new AsyncUpdateReferenceState();
			asyncUpdate.userCallback = callback;
			asyncUpdate.userState = asyncState;

			try
			{
				VSCamera cam = null;
				// A null reference or one that does not resolve to a VSCamera sends no request and
				// leaves asyncResult null.
				if(refCamera != null)
				{
					cam = (refCamera.GetFullObject() as VSCamera);
				}
				if(cam != null)
				{
					// Asks the unit to refresh the reference image of that camera, identified by
					// its IdInUnit.
					asyncUpdate.asyncResult = BeginGetWebPage("/webservices/command/update_reference_image",
						"camera=" + cam.IdInUnit,
						15000,
						true,
						null,
						asyncUpdate.AsyncCallback, asyncUpdate);
				}
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionReferenceImageUpdating", e);
				throw exception;
			}

			return asyncUpdate;
		}

		/// <summary>
		/// Ends reference image update on the unit
		/// </summary>
		/// <param name="result"></param>
		public override void EndUpdateReferenceImage(IAsyncResult result)
		{
			AsyncUpdateReferenceState asyncUpdate = (AsyncUpdateReferenceState) result;

			try
			{
				// Ends the inner page request; any failure is rethrown as a reference-image update
				// error.
				EndGetWebPage(asyncUpdate.asyncResult);
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionReferenceImageUpdating", e);
				throw exception;
			}
		}

		///
		/// Change an electrical output
		/// 
		public override IAsyncResult BeginChangeOutputState(FxReference refOutput, string machineName, AsyncCallback callback, object asyncState)
		{
			// The change state returned to the caller; EndChangeOutputState casts back to this
			// type.
			AsyncChangeOutputState asyncUpdate = new AsyncChangeOutputState();
			asyncUpdate.userCallback = callback;
			asyncUpdate.userState = asyncState;

			try
			{
				if(refOutput != null)
				{
					asyncUpdate.output = refOutput.GetFullObject() as VSOutput;
					// A blank machine name leaves the state's default empty string.
					if(!String.IsNullOrEmpty(machineName))
					{
						asyncUpdate.machineName = machineName;
					}
				}
				if(asyncUpdate.output != null)
				{
					// The request toggles the output: a stored PhysicalValue of 0 sends 1, any
					// other value sends 0.
					if(asyncUpdate.output.PhysicalValue == 0)
					{
						asyncUpdate.NewValue = 1;
					}
					else
					{
						asyncUpdate.NewValue = 0;
					}
				}

				string parameters = String.Empty;

				// With no resolved output this line throws, which is reported as a change-output
				// error.
				parameters = "id=" + asyncUpdate.output.IdInUnit.ToString() + "&value=" + asyncUpdate.NewValue.ToString();

				// The unit receives the output id and the new value in the query string, for
				// example id=2&value=1.
				asyncUpdate.asyncResult = BeginGetWebPage("/webservices/command/output",
					parameters,
					15000,
					true,
					null,
					asyncUpdate.AsyncCallback, asyncUpdate);
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionChangingOutputState", e);
				throw exception;
			}

			return asyncUpdate;
		}

		///
		/// End change of an electrical output
		/// 
		public override void EndChangeOutputState(IAsyncResult result)
		{
			AsyncChangeOutputState asyncUpdate = (AsyncChangeOutputState) result;

			try
			{
				// The local record is updated only after the unit has accepted the request.
				EndGetWebPage(asyncUpdate.asyncResult);

				VSOutput editOutput = (VSOutput) asyncUpdate.output.GetEditClone();
				editOutput.PhysicalValue = asyncUpdate.NewValue;

				// The stored state is set to Off or On from the value sent, whatever the output's
				// function.
				if(asyncUpdate.NewValue == 0)
				{
					editOutput.State = SpvObjectState.BinaryOutputsOff;
				}
				else
				{
					editOutput.State = SpvObjectState.BinaryOutputsOn;
				}

				try
				{
					editOutput.Save();
				}
				catch(FxObjectUpdatedException)
				{
					// Because it is updated on a polling operation, this is not a big deal
				}

				// A change event is recorded even when the save above was skipped because the
				// object had changed meanwhile.
				SpvOutputChangedEvent evOutputChanged = new SpvOutputChangedEvent();
				evOutputChanged.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralOutputChangedDescription",  editOutput.Name);
				evOutputChanged.Unit = editOutput.Unit;
				evOutputChanged.Output = asyncUpdate.output;
				// Empty unless BeginChangeOutputState received a machine name.
				evOutputChanged.MachineName = asyncUpdate.machineName;
				evOutputChanged.Save();
			}
			catch(Exception e)
			{
				FxException exception = new FxException("!strExceptionChangingOutputState", e);
				throw exception;
			}
		}

		///
		///	Return a live video stream object
		///
		public override ISpvVideoStream GetLiveVideoStream(FxReference camera)
		{
			// Stream objects are only configured here; host and RTSP port are the values in use at
			// the time of the call.
			VSLiveVideoStream vsVideoStream = new VSLiveVideoStream();
			vsVideoStream.Host = IPAddress;
			vsVideoStream.Port = rtsp_port;
			((SpvVideoStream)vsVideoStream).Camera = camera;

			return vsVideoStream;
		}

		/// <summary>
		/// Maps a single recorded-video type to the letter the unit uses; any other value,
		/// including combined flags, becomes N.
		/// </summary>
		private string ConvertToVSStringRecordedVideoType(SpvRecordedVideoType sequenceRecordedType)
		{
			string videoSequenceType = "C"; // Continuum

			switch(sequenceRecordedType)
			{
				case SpvRecordedVideoType.Alarm:
					videoSequenceType = "A"; // Alarm
					break;
				case SpvRecordedVideoType.Event:
					videoSequenceType = "E"; // Event
					break;
				case SpvRecordedVideoType.Continuous:
					videoSequenceType = "C"; // Continuum
					break;
				default:
					videoSequenceType = "N"; // None
					break;
			}

			return videoSequenceType;
		}

		/// <summary>
		///	Return a recorded video stream object
		///	dateTime char should be set to GMT (not local time)
		/// </summary>
		public override ISpvVideoStream GetRecordedVideoStream(FxReference camera, SpvRecordedVideoType sequenceRecordedType, DateTime dateTime, short rangeStart, short rangeEnd, short keyFramesOnly)
		{
			// The summary notes that the date should be in GMT; it is passed through unchanged.
			VSRecordedVideoStream vsVideoStream = new VSRecordedVideoStream();
			((SpvVideoStream)vsVideoStream).Camera = camera;
			vsVideoStream.Host = IPAddress;
			vsVideoStream.Port = rtsp_port;
			vsVideoStream.DateAndTime = dateTime;
			// The type is sent as one of the letters A, E, C or N.
			vsVideoStream.SequenceType = ConvertToVSStringRecordedVideoType(sequenceRecordedType);
			vsVideoStream.StartPosition = rangeStart;
			vsVideoStream.EndPosition = rangeEnd;
			vsVideoStream.KeyFramesOnly = keyFramesOnly;

			return vsVideoStream;
		}

		/// <summary>
		/// Starts getting recorded video end points
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetEndPoints(AsyncCallback callback, object asyncState)
		{
			// The end-points state returned to the caller; EndGetEndPoints casts back to this
			// type.
			AsyncChangeEndPointsState asyncChangeEPS = new AsyncChangeEndPointsState();
			asyncChangeEPS.userCallback = callback;
			asyncChangeEPS.userState = asyncState;

			try
			{
				asyncChangeEPS.asyncResult = BeginGetWebPage("/webservices/info/rec_endpoints",
					"",
					15000,
					true,
					null,
					asyncChangeEPS.AsyncCallback, asyncChangeEPS);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionRecordedVideoInfo", e);
			}

			return asyncChangeEPS;
		}

		/// <summary>
		/// Ends getting recorded video end points
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		public override SpvRecordedVideoEndPoints EndGetEndPoints(IAsyncResult result)
		{
			AsyncChangeEndPointsState asyncChangeEPS = (AsyncChangeEndPointsState) result;

			try
			{
				// Ends the page request and converts the reply with DeserializeVSEndPoints; any
				// error is rethrown as a recorded-video-info exception.
				string res = (string) EndGetWebPage(asyncChangeEPS.asyncResult);

				SpvRecordedVideoEndPoints retval = null;
				retval = DeserializeVSEndPoints(res);

				return retval;
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionRecordedVideoInfo", e);
			}
		}

		/// <summary>
		/// Parse VS end points
		/// </summary>
		internal SpvRecordedVideoEndPoints DeserializeVSEndPoints(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSEndPoints));
			VSEndPoints endPoints = null;

			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					endPoints = (VSEndPoints) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			// Translate to SDK structure
			SpvRecordedVideoEndPoints retval = new SpvRecordedVideoEndPoints();
			VSUnit unit = GetVSUnit();
			VSCamera cam;

			// Camera ids are looked up as integers, 0 when unreadable; an unknown id yields a null
			// reference.
			cam = (VSCamera) unit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, FxStringOperation.ConvertStringToInt(endPoints.first_video_camera, 0));
			retval.FirstVideoCamera = (FxReference) cam;
			cam = (VSCamera) unit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, FxStringOperation.ConvertStringToInt(endPoints.last_video_camera, 0));
			retval.LastVideoCamera = (FxReference) cam;

			foreach(rec_video_date point in endPoints.points)
			{
				int hour = FxStringOperation.ConvertStringToInt(point.hour, 0);
                // Hour 24 is stored as hour 0 of the same date, not the next day.
                if (hour == 24)
                {
                    hour = 0;
                }
				// Points with a year of 0 or an unreadable year keep the current local time.
				DateTime blank = DateTime.Now;

				// The other date parts default to 0 when unreadable, which makes the DateTime
				// constructor throw for month or day.
				if(FxStringOperation.ConvertStringToInt(point.year, 0) > 0)
				{
					blank = new DateTime(FxStringOperation.ConvertStringToInt(point.year, 0),
						FxStringOperation.ConvertStringToInt(point.month, 0),
						FxStringOperation.ConvertStringToInt(point.day, 0),
						hour,
						FxStringOperation.ConvertStringToInt(point.minute, 0), 0);
				}

				// Only points labelled "first" or "last" are used; others are ignored.
				if(point.point == "first")
				{
					retval.FirstVideoDate = blank;
					retval.FirstVideoType = point.type;
				}
				else if(point.point == "last")
				{
					retval.LastVideoDate = blank;
					retval.LastVideoType = point.type;
				}
			}

			return retval;
		}


		/// <summary>
		/// Starts day list retrieving
		/// </summary>
		/// <returns></returns>
		public override IAsyncResult BeginGetDayList(int year, int month, AsyncCallback callback, object asyncState)
		{
			AsyncGetDayListState asyncGetDayL = new AsyncGetDayListState();
			asyncGetDayL.userCallback = callback;
			asyncGetDayL.userState = asyncState;

			try
			{
				// Sent as month=M&year=Y in plain decimal.
				string parameters = "month=" + month.ToString() + "&year=" + year.ToString();

				asyncGetDayL.asyncResult = BeginGetWebPage("/webservices/info/day_list",
					parameters,
					15000,
					true,
					null,
					asyncGetDayL.AsyncCallback, asyncGetDayL);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionRecordedVideoInfo", e);
			}

			return asyncGetDayL;
		}

		/// <summary>
		/// End day list retrieving
		/// </summary>
		/// <returns></returns>
		public override SpvRecordedVideoMonthData EndGetDayList(IAsyncResult result)
		{
			AsyncGetDayListState asyncGetDayL = (AsyncGetDayListState) result;

			try
			{
				// Ends the request and converts the reply with DeserializeVSDayList.
				string res = (string) EndGetWebPage(asyncGetDayL.asyncResult);

				SpvRecordedVideoMonthData retval = null;
				retval = DeserializeVSDayList(res);

				return retval;
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionRecordedVideoInfo", e);
			}
		}

		/// <summary>
		/// Parse VS day list
		/// </summary>
		internal SpvRecordedVideoMonthData DeserializeVSDayList(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSDayList));
			VSDayList dayList = null;

			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					dayList = (VSDayList) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			// Translate to SDK structure
			SpvRecordedVideoMonthData retval = new SpvRecordedVideoMonthData();

			// The day string has one character per day, and the result has one flag per character.
			retval.DayMonthList = new bool[dayList.days.Length];

			for (int i = 0; i < dayList.days.Length; ++i)
			{
				// LastIndexOf with a count of 1 tests only character i, so "0110" gives false,
				// true, true, false.
				if(dayList.days.LastIndexOf("1",i,1) >= 0 )
				{
					retval.DayMonthList[i] = true;
				}
				else
				{
					retval.DayMonthList[i] = false;
				}
			}

			return retval;
		}

		/// <summary>
		/// Begins interval list retrieving
		/// </summary>
		/// <returns></returns>
		public override IAsyncResult BeginGetIntervalList(int year, int month, int day, AsyncCallback callback, object asyncState)
		{
			AsyncGetIntervalListState asyncGetIntL = new AsyncGetIntervalListState();
			asyncGetIntL.userCallback = callback;
			asyncGetIntL.userState = asyncState;

			try
			{
				// Sent as month, year and day in plain decimal.
				string parameters = "month=" + month.ToString() + "&year=" + year.ToString() + "&day=" + day.ToString();

				// This list uses a longer 25 second timeout than most info pages.
				asyncGetIntL.asyncResult = BeginGetWebPage("/webservices/info/interval_list",
					parameters,
					25000,
					true,
					null,
					asyncGetIntL.AsyncCallback, asyncGetIntL);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionRecordedVideoInfo", e);
			}

			return asyncGetIntL;
		}

		/// <summary>
		/// End interval list retrieving
		/// </summary>
		/// <returns></returns>
		public override SpvRecordedVideoDayData EndGetIntervalList(IAsyncResult result)
		{
			AsyncGetIntervalListState asyncGetIntL = (AsyncGetIntervalListState) result;

			try
			{
				// Ends the request and converts the reply with DeserializeVSIntervalList.
				string res = (string) EndGetWebPage(asyncGetIntL.asyncResult);

				SpvRecordedVideoDayData retval = null;
				retval = DeserializeVSIntervalList(res);

				return retval;
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionRecordedVideoInfo", e);
			}
		}

		/// <summary>
		/// Parse VS interval list
		/// </summary>
		internal SpvRecordedVideoDayData DeserializeVSIntervalList(string webResponse)
		{
			// The unit is loaded first so reported camera ids can be turned into references.
			VSUnit unit = GetVSUnit();
			
			#region Deserialize
			VSCamera cam;
			int i, j, camNum;

			XmlSerializer serializer = new XmlSerializer(typeof(VSIntervalList));
			VSIntervalList vsInterval = null;
			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					vsInterval = (VSIntervalList) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					// A reply that cannot be deserialized is rethrown with the raw text attached.
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}
			#endregion

			// Translate to SDK structure
			SpvRecordedVideoDayData retval = new SpvRecordedVideoDayData();

			// One row per reported camera and one column per minute of the day, 24 × 60 = 1440.
			retval.DayVideoData = new SpvRecordedVideoType[vsInterval.cameras.rec_info.Length,24 * 60];
			// Reference to each row's camera, null when the reported id is not found.
			retval.CameraId = new FxReference[vsInterval.cameras.rec_info.Length];
			// VMD availability flag per row.
			retval.HaveVmdData = new int[vsInterval.cameras.rec_info.Length];

			camNum = 0;
			foreach(rec_interval_listCamerasRec_info cameraInfo in vsInterval.cameras.rec_info)
			{
				// Each item is one hour and each character of its value one minute; the alarm
				// strings set the loop bounds, and the event and continuous strings are read at
				// the same positions.
				for (i = 0; i < cameraInfo.rec_alarm.item.Length; ++i)
				{
					for (j = 0; j < cameraInfo.rec_alarm.item[i].Value.Length; ++j)
					{						
						SpvRecordedVideoType itemInfo = 0;
						// A '1' at the minute's position in each of the three strings sets the
						// matching flag, so one minute can carry Alarm, Event and Continuous
						// together.
						if(cameraInfo.rec_alarm.item[i].Value.LastIndexOf("1",j,1) >= 0 )
						{
							itemInfo |= SpvRecordedVideoType.Alarm;
						}
						if(cameraInfo.rec_event.item[i].Value.LastIndexOf("1",j,1) >= 0 )
						{
							itemInfo |= SpvRecordedVideoType.Event;
						}
						if(cameraInfo.rec_timelaps.item[i].Value.LastIndexOf("1",j,1) >= 0 )
						{
							itemInfo |= SpvRecordedVideoType.Continuous;
						}

						// Column index is minute plus hour times 60: hour 2, minute 15 gives
						// column 135.
						retval.DayVideoData[camNum, j + i * 60] = itemInfo;

					}
				}
				// Camera ids are matched as integers, 0 when unreadable.
				cam = (VSCamera) unit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, FxStringOperation.ConvertStringToInt(cameraInfo.camera, 0));
				retval.CameraId[camNum] = (FxReference) cam;

				// -1 when the VMD value is missing or unreadable.
				retval.HaveVmdData[camNum] = FxStringOperation.ConvertStringToInt(cameraInfo.vmd, -1);

				camNum++;
			}

			return retval;
		}

		/// <summary>
		/// Starts dome information
		/// </summary>
		/// <param name="camera"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetDomeInfo(FxReference camera, AsyncCallback callback, object asyncState)
		{
			AsyncGetDomeInfoState asyncGetDI = new AsyncGetDomeInfoState();
			asyncGetDI.userCallback = callback;
			asyncGetDI.userState = asyncState;

			try
			{
				// The camera's unit supplies the dome protocol sent in the request.
				SpvCamera cam = (SpvCamera)camera.GetExcerpt(typeof(SpvCamera));

				SpvSingleUnit unit = (SpvSingleUnit)cam.Unit.GetExcerpt(typeof(SpvSingleUnit));

				// The protocol comes from the unit's DomeProtocol, which status updates set to
				// empty when the unit reports none.
				string parameters = "protocol=" + unit.DomeProtocol;

				asyncGetDI.asyncResult = BeginGetWebPage("/webservices/info/dome_actions",
					parameters,
					15000,
					true,
					null,
					asyncGetDI.AsyncCallback, asyncGetDI);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionDomeInfo", e);
			}

			return asyncGetDI;
		}

		/// <summary>
		/// EndGetDomeInfo
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		public override SpvDomeInfo EndGetDomeInfo(IAsyncResult result)
		{
			AsyncGetDomeInfoState asyncGetDI = (AsyncGetDomeInfoState) result;

			try
			{
				// Ends the request and converts the reply with DeserializeVSDomeInfo.
				string res = (string) EndGetWebPage(asyncGetDI.asyncResult);

				SpvDomeInfo domeInfo = DeserializeVSDomeInfo(res);

				return domeInfo;
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionDomeInfo", e);
			}
		}

		/// <summary>
		/// Parse VS dome info
		/// </summary>
		internal SpvDomeInfo DeserializeVSDomeInfo(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSDomes));
			VSDomes domes = null;

			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					domes = (VSDomes) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			// Translate to Client structure
			SpvDomeInfo domeInfo = new SpvDomeInfo();

			// Any value other than exactly "false", null included, enables the action. The first
			// special entry enables both saving and going to presets and supplies their label.
			if(domes.special1 != "false")
			{
				domeInfo.DomeActions|=DomeActions.SavePreset;
				domeInfo.DomeActions|=DomeActions.GoPreset;
				domeInfo.SpecialName1 = domes.special1;
			}
			// Special entries two to six each enable one action and supply its label.
			if(domes.special2 != "false")
			{
				domeInfo.SpecialName2 = domes.special2;
				domeInfo.DomeActions|=DomeActions.SetTour;
			}
			if(domes.special3 != "false")
			{
				domeInfo.SpecialName3 = domes.special3;
				domeInfo.DomeActions|=DomeActions.SetCamera;
			}
			if(domes.special4 != "false")
			{
				domeInfo.SpecialName4 = domes.special4;
				domeInfo.DomeActions|=DomeActions.Reset;
			}
			if(domes.special5 != "false")
			{
				domeInfo.SpecialName5 = domes.special5;
				domeInfo.DomeActions|=DomeActions.Round;
			}
			if(domes.special6 != "false")
			{
				domeInfo.SpecialName6 = domes.special6;
				domeInfo.DomeActions|=DomeActions.Monitor;
			}
			
			// Each function entry enables one auxiliary function and keeps the reported text.
			if(domes.function1 != "false")
			{
				domeInfo.DomeActions|=DomeActions.AuxiliaryFunction1;
				domeInfo.SpecialFunction1 = domes.function1;
			}
			if(domes.function2 != "false")
			{
				domeInfo.DomeActions|=DomeActions.AuxiliaryFunction2;
				domeInfo.SpecialFunction2 = domes.function2;
			}
			if(domes.function3 != "false")
			{
				domeInfo.DomeActions|=DomeActions.AuxiliaryFunction3;
				domeInfo.SpecialFunction3 = domes.function3;
			}
			if(domes.function4 != "false")
			{
				domeInfo.DomeActions|=DomeActions.AuxiliaryFunction4;
				domeInfo.SpecialFunction4 = domes.function4;
			}
			if(domes.function5 != "false")
			{
				domeInfo.DomeActions|=DomeActions.AuxiliaryFunction5;
				domeInfo.SpecialFunction5 = domes.function5;
			}
			if(domes.function6 != "false")
			{
				domeInfo.DomeActions|=DomeActions.AuxiliaryFunction6;
				domeInfo.SpecialFunction6 = domes.function6;
			}

			// Zoom, iris and focus entries only enable actions; their text is not kept.
			if(domes.zoom_in != "false")
			{
				domeInfo.DomeActions |= DomeActions.ZoomIn;
			}
			if(domes.zoom_out != "false")
			{
				domeInfo.DomeActions |= DomeActions.ZoomOut;
			}
			if(domes.iris_open != "false")
			{
				domeInfo.DomeActions |= DomeActions.IrisOpen;
			}
			if(domes.iris_close != "false")
			{
				domeInfo.DomeActions |= DomeActions.IrisClose;
			}
			if(domes.iris_auto != "false")
			{
				domeInfo.DomeActions |= DomeActions.IrisAuto;
			}
			if(domes.focus_near != "false")
			{
				domeInfo.DomeActions |= DomeActions.FocusNear;
			}
			if(domes.focus_far != "false")
			{
				domeInfo.DomeActions |= DomeActions.FocusFar;
			}
			if(domes.focus_auto != "false")
			{
				domeInfo.DomeActions |= DomeActions.FocusAuto;
			}

			return domeInfo;
		}

		///
		/// Return required CGI string for an action
		/// 
		private void GetCGIInfo(DomeActions domeAction, int param, out string CGIName, out string CGIParameters, FxReference selectedCamera)
		{
			// An action with no case below leaves the name empty, so the request goes to
			// /webservices/cmd_dome/ with no command.
			CGIName = "";

			// The camera is read as an excerpt only to get its IdInUnit.
			SpvCamera cam = selectedCamera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;

			// Every command sends the camera id and the numeric parameter, for example
			// cam=3&param=1.
			CGIParameters = "cam=" + cam.IdInUnit + "&param=" + param.ToString();

			switch(domeAction)
			{
				case DomeActions.AuxiliaryFunction1:
					CGIName = "function_1";
					break;
				case DomeActions.AuxiliaryFunction2:
					CGIName = "function_2";
					break;
				case DomeActions.AuxiliaryFunction3:
					CGIName = "function_3";
					break;
				case DomeActions.AuxiliaryFunction4:
					CGIName = "function_4";
					break;
				case DomeActions.AuxiliaryFunction5:
					CGIName = "function_5";
					break;
				case DomeActions.AuxiliaryFunction6:
					CGIName = "function_6";
					break;

				case DomeActions.SavePreset:
					CGIName = "set_preset";
					break;
				case DomeActions.SaveTour:
					CGIName = "set_tour";
					break;

				case DomeActions.GoUp:
					CGIName = "go_up";
					break;
				case DomeActions.GoDown:
					CGIName = "go_down";
					break;
				case DomeActions.GoLeft:
					CGIName = "go_left";
					break;					
				case DomeActions.GoRight:
					CGIName = "go_right";
					break;

				case DomeActions.ZoomIn:
					CGIName = "zoom_in";
					break;
				case DomeActions.ZoomOut:
					CGIName = "zoom_out";
					break;

				case DomeActions.IrisOpen:
					CGIName = "iris_open";
					break;
				case DomeActions.IrisClose:
					CGIName = "iris_close";
					break;
				case DomeActions.IrisAuto:
					CGIName = "auto_iris";
					break;

				case DomeActions.FocusNear:
					CGIName = "focus_near";
					break;
				case DomeActions.FocusFar:
					CGIName = "focus_far";
					break;
				case DomeActions.FocusAuto:
					CGIName = "auto_focus";
					break;

				case DomeActions.SetTour:
					CGIName = "tour";
					break;
				case DomeActions.SetCamera:
					CGIName = "camera";
					break;
				case DomeActions.Reset:
					CGIName = "reset";
					break;
				case DomeActions.Round:
					CGIName = "round";
					break;
				case DomeActions.Monitor:
					CGIName = "monitor";
					break;
				
				case DomeActions.GoPreset:
					CGIName = "go_preset";					
					break;

				case DomeActions.UpStop:
					CGIName = "up_stop";
					break;
				case DomeActions.DownStop:
					CGIName = "down_stop";
					break;
				case DomeActions.LeftStop:
					CGIName = "left_stop";
					break;					
				case DomeActions.RightStop:
					CGIName = "right_stop";
					break;
			}
		}

		/// <summary>
		/// SendDomeAction
		/// </summary>
		/// <param name="domeAction"></param>
		public override void SendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera)
		{
            try
            {
                string cgiName;
                string parameters ;

                GetCGIInfo(domeAction, param, out  cgiName, out parameters, selectedCamera);

                AsyncSendDomeActionState asyncSendDomeAction = new AsyncSendDomeActionState();

				// Resetting the counter means only timeouts after this command count toward the
				// forced disconnect.
				consecutiveTimeOuts = 0;
                // Sent without a returned handle and with a short 5 second timeout;
                // EndSendDomeAction is the callback and receives the page state directly.
                BeginGetWebPage("/webservices/cmd_dome/" + cgiName,
                    parameters,
                    5000,
                    true,
                    null,
                    EndSendDomeAction, asyncSendDomeAction);
            }
            catch (Exception e)
            {
                throw new FxException("!strExceptionDomeAction", e);
            }
		}

		/// <summary>
		/// EndSendDomeAction
		/// </summary>
		/// <param name="result"></param>
		public override void EndSendDomeAction(IAsyncResult result)
		{
			// Accepts either the state from BeginSendDomeAction or the page state handed over when
			// SendDomeAction uses it as the callback.
			AsyncGetWebPageState asyncState = null;
			AsyncSendDomeActionState asyncSendDomeAction = null;
			if (result is AsyncSendDomeActionState)
				asyncSendDomeAction = (AsyncSendDomeActionState)result;
			else
				asyncState = (AsyncGetWebPageState)result;
			try
			{
				// The dome state is ended through its inner request; the page state is ended as
				// is.
				if (asyncSendDomeAction != null)
					EndGetWebPage(asyncSendDomeAction.asyncResult);
				else
					EndGetWebPage(asyncState);
			}
			catch (Exception e)
			{
				throw new FxException("!strExceptionDomeAction", e);
			}
		}

		/// <summary>
		/// BeginSendDomeAction
		/// </summary>
		/// <param name="domeAction"></param>
		public override IAsyncResult BeginSendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera, AsyncCallback callback, object asyncState)
		{
			string cgiName;
			string parameters ;

			// The dome state returned to the caller; its callback fields are filled before the
			// request starts.
			AsyncSendDomeActionState asyncSendDomeAction = new AsyncSendDomeActionState();
			asyncSendDomeAction.userCallback = callback;
			asyncSendDomeAction.userState = asyncState;
			try
			{
				GetCGIInfo(domeAction, param, out  cgiName, out parameters, selectedCamera);

				// The same counter reset as in SendDomeAction.
				consecutiveTimeOuts = 0;
				asyncSendDomeAction.asyncResult = BeginGetWebPage("/webservices/cmd_dome/" + cgiName,
					parameters,
					5000,
					true,
					null,
					asyncSendDomeAction.AsyncCallback, asyncSendDomeAction);
			}
			catch (Exception e)
			{
				throw new FxException("!strExceptionDomeAction", e);
			}

			return asyncSendDomeAction;
		}
		/// <summary>
		/// Begins presets names call
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetPresetsNames(AsyncCallback callback, object asyncState)
		{
			// The presets state returned to the caller; EndGetPresetsNames casts back to this
			// type.
			AsyncGetPresetsNamesState asyncGetPN = new AsyncGetPresetsNamesState();
			asyncGetPN.userCallback = callback;
			asyncGetPN.userState = asyncState;

			try
			{
				asyncGetPN.asyncResult = BeginGetWebPage("/webservices/info/presets",
					"",
					15000,
					true,
					null,
					asyncGetPN.AsyncCallback, asyncGetPN);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionDomeInfo", e);
			}

			return asyncGetPN;
		}

		/// <summary>
		/// End presets names call
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		public override ArrayList EndGetPresetsNames(IAsyncResult result)
		{
			AsyncGetPresetsNamesState asyncGetPN = (AsyncGetPresetsNamesState) result;

			try
			{
				// Ends the request and converts the reply with DeserializeVSPresetsNames.
				string res = (string) EndGetWebPage(asyncGetPN.asyncResult);

				ArrayList presetsNames = DeserializeVSPresetsNames(res);

				return presetsNames;
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionDomeInfo", e);
			}
		}

		/// <summary>
		/// Parse VS preset names
		/// </summary>
		internal ArrayList DeserializeVSPresetsNames(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSPresets));
			VSPresets presets = null;

			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					presets = (VSPresets) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			VSUnit unit = GetVSUnit();

			// Translate to Client structure
			ArrayList retvals = new ArrayList();
			// No camera element gives an empty list.
			if(presets.Cameras.camera != null)
			{
				for(int i = 0; i < presets.Cameras.camera.Length; ++i)
				{
					// One entry per reported camera, with a null camera reference when the id is
					// not found.
					SpvPresetsNames retval = new SpvPresetsNames();

					// Assign camera
					VSCamera cam = (VSCamera) unit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, presets.Cameras.camera[i].id);
					retval.Camera = cam;

					// Five name slots per camera; presets the reply does not list stay null.
					retval.Names = new String[5];
					for(int j = 0; j < presets.Cameras.camera[i].presets.preset.Length; ++j)
					{
						// Preset ids are 1-based: id 3 is stored at index 2, and an id outside 1
						// to 5 throws.
						retval.Names[presets.Cameras.camera[i].presets.preset[j].id - 1] = presets.Cameras.camera[i].presets.preset[j].name;
					}

					retvals.Add(retval);
				}
			}

			return retvals;
		}


		/// <summary>
		/// Start VS Sequence List request to server
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetVSSequencesList(DateTime startTime, DateTime	endTime, AsyncCallback callback, object asyncState)
		{
			AsyncGetVSSequencesListState asyncGetSeqs = new AsyncGetVSSequencesListState();
			asyncGetSeqs.userCallback = callback;
			asyncGetSeqs.userState = asyncState;

			try
			{
				// Both bounds are converted to the unit's UTC timestamp form before being sent.
				decimal startVSTime = FxStringOperation.ConvertDateTimeToUTCVSTimeStampDecimal(startTime);
				decimal endVSTime = FxStringOperation.ConvertDateTimeToUTCVSTimeStampDecimal(endTime);
				
				string parameters = "start=" + startVSTime +
					"&end=" + endVSTime;

				// The full query is traced when video-download tracing is on.
				Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "/webservices/info/get_sequence_range?" + parameters);
				// Sequence ranges use a 60 second timeout.
				asyncGetSeqs.asyncResult = BeginGetWebPage("/webservices/info/get_sequence_range",
						parameters,
						60000,
						true,
						null,
						asyncGetSeqs.AsyncCallback, asyncGetSeqs);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetVSSequencesList", e);
			}

			return asyncGetSeqs;
		}

		public override List<SpvRecordedFilesInfo> EndGetVSSequencesList(IAsyncResult result)
		{
			AsyncGetVSSequencesListState asyncGetSeqs = (AsyncGetVSSequencesListState) result;
			List<SpvRecordedFilesInfo> vsVideoSeqInfos = null;

			try
			{
				// Ends the request and converts the reply with DeserializeVSSequencesList.
				string res = (string) EndGetWebPage(asyncGetSeqs.asyncResult);

				vsVideoSeqInfos = DeserializeVSSequencesList(res);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetVSSequencesList", e);
			}

			// An empty or missing list is reported as an error rather than returned.
			if(vsVideoSeqInfos == null || vsVideoSeqInfos.Count <= 0)
			{
				throw new FxException("!strExceptionNoSequences");
			}
		
			return vsVideoSeqInfos;
		}

		/// <summary>
		/// Parse VS video sequences list
		/// </summary>
		internal List<SpvRecordedFilesInfo> DeserializeVSSequencesList(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSSequences));
			VSSequences sequences = null;

			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					sequences = (VSSequences) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			List<SpvRecordedFilesInfo> sequenceInfos = null;

			if(sequences != null)
			{
				// Ids of this unit's cameras that currently have a download entry; sequences for
				// any other camera are dropped.
				ArrayList previousCameras = new ArrayList();

				// Look for cameras which are in downloading state
				FxCollection collection = new FxCollection(typeof(SpvDownloadCamera));
				collection.AddCondition("Unit", FxOperator.Equal, Unit);
				collection.GetObjects();
				if(collection.HaveObjects())
				{
					foreach(SpvDownloadCamera downloadCamera in collection.Objects)
					{
						SpvCamera cam = downloadCamera.Camera.GetObject() as SpvCamera;
						previousCameras.Add(cam.IdInUnit);
					}
				}

				sequenceInfos = new List<SpvRecordedFilesInfo>();
				if(sequences.sequence  != null)
				{
					foreach(VSSequenceInfo info in sequences.sequence)
					{
						// Camera ids are compared as integers, 0 when unreadable.
						int camId = FxStringOperation.ConvertStringToInt(info.camera, 0);
						if(previousCameras.Contains(camId))
						{
							try
							{
								// Dates are expected as yyyy/MM/dd - HH:mm:ss.
								DateTime fromDate = FxStringOperation.ConvertStringdateFormatToDatetime(info.from, "yyyy/MM/dd - HH:mm:ss", false);
								DateTime toDate = FxStringOperation.ConvertStringdateFormatToDatetime(info.to, "yyyy/MM/dd - HH:mm:ss", false);
								if(FxFramework.Traces.TraceVideoDownloads)
								{
									string sequence = "Add to list Camera: " + camId + " -> FROM: " + FxStringOperation.ConvertStringdateFormatToDatetime(info.from, "yyyy/MM/dd - HH:mm:ss", false) + " -> TO: " + FxStringOperation.ConvertStringdateFormatToDatetime(info.to, "yyyy/MM/dd - HH:mm:ss", false);
									Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, sequence);
								}
								sequenceInfos.Add(new SpvRecordedFilesInfo(camId, info.Value, fromDate, toDate));
							}
							catch(Exception e)
							{
								// A sequence with bad dates is logged and skipped; the rest of the
								// list is kept.
								Trace.WriteLine("Error while parse video dates " + info.from + ", " + info.to + ". Error: " + e.Message);
							}
						}	
					}
				}
			}

			return sequenceInfos;
		}

		/// <summary>
		/// Starts get VS traces log
		/// </summary>
		/// <param name="startTime"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetVSTracesLog(DateTime startTime, AsyncCallback callback, object asyncState)
		{
			AsyncGetVSTracesLogState asyncGetRTL = new AsyncGetVSTracesLogState();
			asyncGetRTL.userCallback = callback;
			asyncGetRTL.userState = asyncState;
			// Kept so the parser receives the same start time after the reply arrives.
			asyncGetRTL.startTime = startTime;

			try
			{
				long vsStartTime = 0;
				// DateTime.MinValue is sent as timestamp 0; any other time is converted to the
				// unit's UTC timestamp.
				if(startTime != DateTime.MinValue)
				{
					vsStartTime = FxStringOperation.ConvertDateTimeToUTCVSTimeStampLong(startTime);
				}

				string parameters = "timestamp=" + vsStartTime;

				asyncGetRTL.asyncResult = BeginGetWebPage("/webservices/info/traces",
					parameters,
					60000,
					true,
					null,
					asyncGetRTL.AsyncCallback, asyncGetRTL);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionTraceLog", e);
			}

			return asyncGetRTL;
		}

		/// <summary>
		/// End get VS Traces log
		/// </summary>
		/// <param name="result"></param>
		public override void EndGetVSTracesLog(IAsyncResult result)
		{
			AsyncGetVSTracesLogState asyncGetRTL = (AsyncGetVSTracesLogState) result;

			try
			{
				string res = (string) EndGetWebPage(asyncGetRTL.asyncResult);

				// Appends the returned lines to the unit's remote trace file.
				DeserializeVSTracesLogAndUpdate(res, asyncGetRTL.startTime);

                // The upload time is recorded only after the lines were written, and only when the
                // unit resolves as a single unit.
                SpvSingleUnit singleUnit = Unit.GetExcerpt(typeof(SpvSingleUnit)) as SpvSingleUnit;
                if (singleUnit != null)
                {
                    SpvSingleUnit editSingleUnit = (SpvSingleUnit)singleUnit.GetEditClone();
                    editSingleUnit.LastTraceLogUpload = DateTime.Now;
                    editSingleUnit.Save();
                }

			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionTraceLog", e);
			}
		}

		///
		/// Parse VS remote log file and update it
		/// 
		internal void DeserializeVSTracesLogAndUpdate(string webResponse, DateTime startTime)
		{
			// The unit supplies the file name of its remote trace log.
			VSUnit unit = GetVSUnit();
			List<string> webResponseLines = new List<string>();
			// An empty reply is an error whose message reuses the connection's last exception
			// message when there is one.
			if (string.IsNullOrEmpty(webResponse)) throw new FxException("!strExceptionXmlDeserializing", 
				ConnectionException != null?ConnectionException.Message:"");

			using (StringReader sr = new StringReader(webResponse))
			{
				try
				{
					// Reading stops at the first blank or whitespace-only line; anything after it
					// is not written.
					while(true)
					{
						// Read line by line
						string s = sr.ReadLine();
						if(string.IsNullOrEmpty(s) || string.IsNullOrEmpty(s.Trim()))
						{
							break;
						}

						webResponseLines.Add(s);
					}
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}				
			}

			// Save on disk, directly
			using(StreamWriter streamWriter = new StreamWriter(unit.RemoteTraces.FileName, true))
			{
				foreach(string limpio in webResponseLines)
				{
					streamWriter.WriteLine(limpio);
				}
			}

			// Trimming is attempted after every append; its errors are ignored so the received
			// lines stay written.
			try
			{
				// Avoid huge remote logs
				CheckFileSize(unit.RemoteTraces.FileName);
			}
			catch
			{
			}
		}

		///
		/// Verify file size according AppSettings
		/// 
		private void CheckFileSize(string fileName)
		{
			FileInfo traceFileInfo = new FileInfo(fileName);
			// The configured limit can raise but not lower the 512000 default; a setting of 100000
			// still gives 512000.
			long maxVsTraceFileSize = Math.Max(512000L, FxStringOperation.ConvertStringToLong(ConfigurationManager.AppSettings["MaxVSTraceFileSize"], 512000L));
			// The amount kept after trimming, at least 358400.
			long marginVsTraceFileSize = Math.Max(358400L, FxStringOperation.ConvertStringToLong(ConfigurationManager.AppSettings["MarginVSTraceFileSize"], 358400L));

			// Nothing happens until the file passes the limit.
			if(traceFileInfo.Length > maxVsTraceFileSize)
			{
				// Bytes to drop from the start: a 600000 byte file with the 358400 margin drops
				// 241600.
				long bytesWanted = traceFileInfo.Length - marginVsTraceFileSize;
				// Kept lines go to a side file named with "new" appended, which then replaces the
				// original.
				using (StreamWriter sw = new StreamWriter(fileName + "new", true))
				{
					long sumBytes = 0;

					using (StreamReader sr = new StreamReader(fileName, true))
					{
						while (!sr.EndOfStream)
						{
							string line = sr.ReadLine();
							// Lines are skipped and counted until the count passes bytesWanted,
							// and every later line is kept.
							if(sumBytes > bytesWanted) // Ignore first lines 
							{
								sw.WriteLine(line);
							}
							else
							{
								// Counts characters plus two for the line break, an estimate of
								// bytes.
								sumBytes += line.Length + 2; // CrLf
							}
						}
					}
				}
				
				// The original is deleted first because File.Move does not overwrite an existing
				// file.
				File.Delete(fileName);
				File.Move(fileName + "new", fileName);
			}
		}


		/// <summary>
		/// Starts get VS configuration
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetVSConfiguration(AsyncCallback callback, object asyncState)
		{
			AsyncGetVSConfigurationState asyncGetRTL = new AsyncGetVSConfigurationState();
			asyncGetRTL.userCallback = callback;
			asyncGetRTL.userState = asyncState;

			try
			{
				// The unit's model and version decide whether the reply is read as latin1.
				VSUnit unit = GetVSUnit();
				Encoding encoding = null;
				if(unit != null && unit.Model.ToLower().StartsWith("vs") && unit.UnitVersion <= new Version(3, 0, 6, 3))
				{
					// 3.0.6.3 and lower are latin encoding probably due to
					// client request text data without enconding and it is latin1 by default
					encoding = Encoding.GetEncoding("latin1");
					if(encoding == null)
					{
						Encoding.GetEncoding(1252); // Latin 1 equivalent on Windows
					}
				}

				Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Begin get remote unit configuration");
				// Configuration downloads use a 30 second timeout.
				asyncGetRTL.asyncResult = BeginGetWebPage("/webservices/info/get_unit_configuration",
					"",
					30000,
					true,
					encoding,
					asyncGetRTL.AsyncCallback, asyncGetRTL);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetCongiguration", e);
			}

			return asyncGetRTL;
		}

		/// <summary>
		/// End get VS configuration
		/// </summary>
		/// <param name="result"></param>
		public override void EndGetVSConfiguration(IAsyncResult result)
		{
			AsyncGetVSConfigurationState asyncGetRTL = (AsyncGetVSConfigurationState) result;

			try
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "End get remote unit configuration");
				string res = (string) EndGetWebPage(asyncGetRTL.asyncResult);

				// Ends the request and stores the configuration through
				// DeserializeVSConfiguration.
				DeserializeVSConfiguration(res);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetCongiguration", e);
			}
		}

		/// <summary>
		/// Parse VS remote configuration file and update it
		/// </summary>
		internal void DeserializeVSConfiguration(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Deserialize VS configuration");
			XmlSerializer serializer = new XmlSerializer(typeof(SpvConfigurationXml));
			SpvConfigurationXml xmlConfigurationForm = null;
			
			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					xmlConfigurationForm = (SpvConfigurationXml) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}
			
			// Write data in a file
			if(xmlConfigurationForm != null)
			{
				// Holds the stored configuration dates and file names that decide whether this
				// download is new.
				SpvSingleUnit singleUnitState = (SpvSingleUnit)Unit.GetExcerpt(typeof(SpvSingleUnit));

				// First estimate of the configuration date, from the reported timestamp.
				DateTime recentRemoteConfigurationDate = FxStringOperation.ConvertStringTimeStampToDateTime(xmlConfigurationForm.config_changed_dates.config_changed_date_old);
				try
				{
					// "n/a" marks a configuration never changed and maps to
					// SpvSingleUnit.NoConfDate; otherwise the local date string is parsed as
					// yyyy/MM/dd HH:mm:ss.
					if(xmlConfigurationForm.config_changed_dates.config_changed_localdate_old != null
						&& (xmlConfigurationForm.config_changed_dates.config_changed_localdate_old.ToLower() == "n/a"))
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Configuration without specific date, it is new or never modified");
						recentRemoteConfigurationDate = SpvSingleUnit.NoConfDate;
					}
					else
					{
						recentRemoteConfigurationDate = FxStringOperation.ConvertStringdateFormatToDatetime(xmlConfigurationForm.config_changed_dates.config_changed_localdate_old, "yyyy/MM/dd HH:mm:ss", true);
					}
				}
				catch
				{
					// When the local date cannot be used, the timestamp is shifted by the unit's
					// reported offset, or by the daemon's own UTC offset when that is missing.
					recentRemoteConfigurationDate = FxStringOperation.ConvertStringTimeStampToDateTime(xmlConfigurationForm.config_changed_dates.config_changed_date_old);
					int remoteOffset = FxStringOperation.ConvertStringToInt(xmlConfigurationForm.unit.time_offset, (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds);
					recentRemoteConfigurationDate = recentRemoteConfigurationDate.AddSeconds(remoteOffset);
				}


				Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Configuration new date: " + recentRemoteConfigurationDate.ToString());
				// The download counts as new when no valid date is stored (year before 2000) or
				// the dates differ.
				bool isNew = singleUnitState.RecentConfiguration.Year < 2000 || recentRemoteConfigurationDate != singleUnitState.RecentConfiguration;

				// is outdated 
				if(isNew)
				{
					// Must erase old configuration file
					SpvSingleUnit editSingleUnitState = (SpvSingleUnit)singleUnitState.GetEditClone();

					// There is a new file
					if(singleUnitState.RecentConfiguration.Year > 2000 
						|| singleUnitState.RecentConfiguration == SpvSingleUnit.NoConfDate)
					{
						// The previous recent file becomes the old file; the old file is deleted
						// first because File.Move does not overwrite.
						if(File.Exists(singleUnitState.OldConfigurationFile.FileName) )
						{
							Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Remove old configuration, singleUnit.RecentConfiguration: " + singleUnitState.RecentConfiguration.ToString());
							File.Delete(singleUnitState.OldConfigurationFile.FileName);
						}

						if(File.Exists(singleUnitState.RecentConfigurationFile.FileName) )
						{
							Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Recent configuration pass to be old configuration");
							File.Move(singleUnitState.RecentConfigurationFile.FileName, singleUnitState.OldConfigurationFile.FileName);
						}

						// The recent dates move to the old slots in the same order as the files.
						editSingleUnitState.OldConfiguration = editSingleUnitState.RecentConfiguration;
						editSingleUnitState.UploadOldConfiguration = editSingleUnitState.UploadRecentConfiguration;
					}

					// Save a new file
					serializer = new XmlSerializer(typeof(SpvConfigurationXml));

					// Force latin encoding to read configuration file
					if(editSingleUnitState.Model.ToLower().StartsWith("vs") && editSingleUnitState.UnitVersion <= new Version(3, 0, 6, 3))
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceConfigurationDownload, "Force latin1 enconding to read configuration");
						// Old firmware files are written back in latin1, matching how they were
						// read.
						Encoding encoding = Encoding.GetEncoding("latin1");
						if(encoding == null)
						{
							Encoding.GetEncoding(1252); // Latin 1 equivalent on Windows
						}
						// The recent file is overwritten with the raw reply text.
						using(StreamWriter sw = new StreamWriter(singleUnitState.RecentConfigurationFile.FileName, false, encoding))
						{
							sw.Write(webResponse);
						}
					}
					else
					{
						using(StreamWriter sw = new StreamWriter(singleUnitState.RecentConfigurationFile.FileName, false))
						{
							sw.Write(webResponse);
						}
					}

					// Records the configuration's own date and the time it was downloaded.
					editSingleUnitState.RecentConfiguration = recentRemoteConfigurationDate;
					editSingleUnitState.UploadRecentConfiguration = DateTime.Now;
					editSingleUnitState.Save();
				}
				else
				{
					// Just touch
					SpvSingleUnit editSingleUnit = (SpvSingleUnit)singleUnitState.GetEditClone();
					// An unchanged configuration only updates the upload time, and patrols get an
					// informational entry.
					editSingleUnit.UploadRecentConfiguration = DateTime.Now;
					editSingleUnit.Save();

					if(Patrols != null && Patrols.Count > 0)
					{
						foreach(FxReference patrol in Patrols)
						{
							((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Info, FxFramework.Framework.Translator.GetLocalizedString("!strMessageConfigurationWithoutChanges", recentRemoteConfigurationDate.ToString()), SpvTaskType.ConfigurationCheck, Unit);
						}	
					}
				}
				
			}
		}

		/// <summary>
		/// Starts get VS version
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetVersion(AsyncCallback callback, object asyncState)
		{
			// The version state returned to the caller; EndGetVersion casts back to this type.
			AsyncGetVersionState asyncGetV = new AsyncGetVersionState();
			asyncGetV.userCallback = callback;
			asyncGetV.userState = asyncState;

			try
			{
				asyncGetV.asyncResult = BeginGetWebPage("/webservices/info/server_version",
					"",
					15000,
					true,
					null,
					asyncGetV.AsyncCallback, asyncGetV);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionVersionNoAdmitted", e);
			}

			return asyncGetV;
		}

		public override Version EndGetVersion(IAsyncResult result)
		{
			AsyncGetVersionState asyncGetV = (AsyncGetVersionState) result;

			try
			{
				// Ends the request and parses the reply with DeserializeVSVersion.
				string res = (string) EndGetWebPage(asyncGetV.asyncResult);

				Version ver = DeserializeVSVersion(res);

				SaveVSVersion(ver);

				return ver;
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionVersionNoAdmitted", e);
			}
		}

		private void SaveVSVersion(Version version)
		{
			// A null version is ignored.
			if(version != null)
			{
				bool refresh = false; // To force refresh clients when upgrading
				
				VSUnit unit  = Unit.GetFullObject() as VSUnit;
				VSUnit editUnit = (VSUnit) unit.GetEditClone();
				Version lastVersion = editUnit.UnitVersion;

				// Clients are told to refresh when the version changes or the unit is marked as
				// upgrading, with the previous version passed on.
				if(editUnit.UnitVersion != version || editUnit.UpgradeState == SpvUpgradeState.Upgrading)
				{
					refresh = true;
				}
                // Both the Version value and its text form are stored.
                editUnit.UnitVersion = version;
                editUnit.UnitVersionStr = version.ToString();
				editUnit.Save();

				if(refresh)
				{
					((SpvServer)FxFramework.Framework).VersionChanged(editUnit.GetCachedVersion(), lastVersion); // To force refresh clients
				}
			}
		}

		///
		/// Parse VS version
		/// 
		internal Version DeserializeVSVersion(string webResponse)
		{
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSVersion));
			VSVersion vs_version;

			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					vs_version = (VSVersion) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}

			// Missing or unreadable parts become 0, so a reply with major 3 only gives 3.0.0.0.
			Version ver = new Version(FxStringOperation.ConvertStringToInt(vs_version.major, 0),
				FxStringOperation.ConvertStringToInt(vs_version.minor, 0),
                FxStringOperation.ConvertStringToInt(vs_version.build, 0),
                FxStringOperation.ConvertStringToInt(vs_version.revision, 0));

			// Parsing also stores the version, so GetVersion persists it too.
			SaveVSVersion(ver);

			return ver;
		}

		public override Version GetVersion()
		{
			Version ver = null;

			try
			{
				// Begins and ends the request in the same call, with no callback.
				IAsyncResult tmp = BeginGetWebPage("/webservices/info/server_version",
					"",
					15000,
					true,
					null,
					null, null);

				string res = (string) EndGetWebPage(tmp);

				ver = DeserializeVSVersion(res);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionVersionNoAdmitted", e);
			}

			return ver;
		}



		public override IAsyncResult BeginGetVMDRecordedVideoData(int year, int month, int day, SpvVmdQuality quality, FxReference refCamera, bool[,] points,AsyncCallback callback, object asyncState)
		{
			// The VMD state returned to the caller; EndGetVMDRecordedVideoData casts back to this
			// type.
			AsyncGetVMDRecordedVideoDataState asyncGetVMDRecordedDataSeqs = new AsyncGetVMDRecordedVideoDataState();
			asyncGetVMDRecordedDataSeqs.userCallback = callback;
			asyncGetVMDRecordedDataSeqs.userState = asyncState;

			string parameters;

			// The query is built outside the try, so failures here are not wrapped.
			parameters = "year=" + year + "&month=" + month + "&day=" + day;
			// The camera is identified by its IdInUnit; the reference must resolve to a VSCamera.
			parameters = parameters + "&camera=" + ((VSCamera)refCamera.GetObject()).IdInUnit;
			// The quality enum's name is sent as the sensitivity.
			parameters = parameters + "&sensitivity=" + quality.ToString();

			// The grid is flattened row by row into 0/1 characters: a 2 × 3 grid with rows
			// true,false,true and false,false,true gives 101001.
			parameters = parameters + "&cells_mask=";
			for(int i = 0; i < points.GetLength(0); ++i)
			{
				for(int j = 0; j < points.GetLength(1); ++j)
				{
					parameters = parameters + (points[i,j]?"1":"0");
				}
			}

			try
			{

				// Matching-record searches use a 90 second timeout.
				asyncGetVMDRecordedDataSeqs.asyncResult = BeginGetWebPage("/webservices/info_vmd_logs/get_matching_records",
					parameters,
					90000,
					true,
					null,
					asyncGetVMDRecordedDataSeqs.AsyncCallback, asyncGetVMDRecordedDataSeqs);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetVMDRecordedVideoData", e);
			}

			return asyncGetVMDRecordedDataSeqs;
		}

		public override SpvVMDRecordedVideo EndGetVMDRecordedVideoData(IAsyncResult result)
		{
			AsyncGetVMDRecordedVideoDataState asyncGetVMDRecordedDataSeqs = (AsyncGetVMDRecordedVideoDataState) result;
			SpvVMDRecordedVideo vmdRecordedVideoData = new SpvVMDRecordedVideo();

			try
			{
				string res = (string) EndGetWebPage(asyncGetVMDRecordedDataSeqs.asyncResult);

				// Ends the request and converts the reply with DeserializeVSVMDRecordedVideoData.
				vmdRecordedVideoData = DeserializeVSVMDRecordedVideoData(res);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetVMDRecordedVideoData", e);
			}

			return vmdRecordedVideoData;
		}

		internal SpvVMDRecordedVideo DeserializeVSVMDRecordedVideoData(string webResponse)
		{
			// Any failure in the body, including deserialization, is rethrown with the raw reply
			// attached.
			SpvVMDRecordedVideo vmdRecordedVideoData = new SpvVMDRecordedVideo();
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(VSVmdLogsTimeStamps));
				VSVmdLogsTimeStamps vsVmdLogsTimeStamps = null;

				// Deserialize

				using(StringReader reader = new StringReader(webResponse))
				{
					vsVmdLogsTimeStamps = (VSVmdLogsTimeStamps) serializer.Deserialize(reader);
				}

				// No timestamp element leaves VMDRecordedVideoData unset.
				if(vsVmdLogsTimeStamps.vmd_logs_event_timestamps != null)
				{
					// The array is sized from the reported item count, and item is read at every
					// index up to it.
					vmdRecordedVideoData.VMDRecordedVideoData = new SpvRecordedVideoTimes[vsVmdLogsTimeStamps.vmd_logs_event_timestamps.items];
					for(int i = 0; i < vsVmdLogsTimeStamps.vmd_logs_event_timestamps.items; ++i)
					{
						vmdRecordedVideoData.VMDRecordedVideoData[i] = new SpvRecordedVideoTimes();
						// Timestamps are milliseconds, 0 when unreadable.
						vmdRecordedVideoData.VMDRecordedVideoData[i].BeginTimeStamp = (long)FxStringOperation.ConvertStringToDecimal(vsVmdLogsTimeStamps.vmd_logs_event_timestamps.item[i].begin_tss, 0);
						vmdRecordedVideoData.VMDRecordedVideoData[i].EndTimeStamp = (long)FxStringOperation.ConvertStringToDecimal(vsVmdLogsTimeStamps.vmd_logs_event_timestamps.item[i].end_tss, 0);
						// The offset is given in hours, 2.0 when unreadable, and stored as whole
						// seconds: 1.5 becomes 5400. Begin and end share it.
						vmdRecordedVideoData.VMDRecordedVideoData[i].BeginOffset = vmdRecordedVideoData.VMDRecordedVideoData[i].EndOffset = ((int)(FxStringOperation.ConvertStringToFloat(vsVmdLogsTimeStamps.vmd_logs_event_timestamps.item[i].time_offset, 2.0f) * 3600.0f));
						// Milliseconds plus the offset in milliseconds, times 10000 ticks per
						// millisecond, from 1970-01-01: begin_tss 1000 with a 1 hour offset gives
						// 01:00:01 that day.
						vmdRecordedVideoData.VMDRecordedVideoData[i].BeginDateTime = (new DateTime(1970,1,1)).AddTicks((vmdRecordedVideoData.VMDRecordedVideoData[i].BeginTimeStamp + vmdRecordedVideoData.VMDRecordedVideoData[i].BeginOffset * 1000) * 10000);
						// The end time is shifted by the begin offset, the same as the start.
						vmdRecordedVideoData.VMDRecordedVideoData[i].EndDateTime = (new DateTime(1970,1,1)).AddTicks((vmdRecordedVideoData.VMDRecordedVideoData[i].EndTimeStamp + vmdRecordedVideoData.VMDRecordedVideoData[i].BeginOffset * 1000) * 10000);
					}
				}
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
			}

			return vmdRecordedVideoData;
		}

		/// <summary>
		/// Starts get Event Time Stamps
		/// </summary>
		/// <param name="refCamera"></param>
		/// <param name="callback"></param>
		/// <param name="asyncState"></param>
		/// <returns></returns>
		public override IAsyncResult BeginGetEventTimeStamps(int year, int month, int day,  FxReference refCamera, AsyncCallback callback, object asyncState)
		{
			AsyncGetEventTimeStampsState asyncGetEvents = new AsyncGetEventTimeStampsState();
			asyncGetEvents.userCallback = callback;
			asyncGetEvents.userState = asyncState;

			string parameters;
			// The camera is identified by its IdInUnit; the date parts are sent in plain decimal.
			parameters = "camera=" + ((VSCamera)refCamera.GetObject()).IdInUnit+ "&year=" + year + "&month=" + month + "&day=" + day;

			try
			{
				// Event lists use a 120 second timeout.
				asyncGetEvents.asyncResult = BeginGetWebPage("/webservices/info/recorded_event_list",
					parameters,
					120000,
					true,
					null,
					asyncGetEvents.AsyncCallback, asyncGetEvents);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetEventTimeStamps", e);
			}

			return asyncGetEvents;
		}

		/// <summary>
		/// End get event time stamps
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		public override SpvEventTimeStamp EndGetEventTimeStamps(IAsyncResult result)
		{
			AsyncGetEventTimeStampsState asyncGetEvents = (AsyncGetEventTimeStampsState) result;
			SpvEventTimeStamp vsEventRecordedVideoData = new SpvEventTimeStamp();

			try
			{
				// Ends the request and converts the reply with DeserializeVSEventTimeStampsData.
				string res = (string) EndGetWebPage(asyncGetEvents.asyncResult);

				vsEventRecordedVideoData = DeserializeVSEventTimeStampsData(res);
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionGetVMDRecordedVideoData", e);
			}

			return vsEventRecordedVideoData;
		}


		/// <summary>
		/// Parse event video sequences list
		/// </summary>
		internal SpvEventTimeStamp DeserializeVSEventTimeStampsData(string webResponse)
		{
			// Any failure in the body is rethrown with the raw reply attached.
			SpvEventTimeStamp vsEventRecordedVideoData = new SpvEventTimeStamp();
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(VSEventTimeStamps));
				VSEventTimeStamps vsEventTimeStamps = null;

				// Deserialize

				using(StringReader reader = new StringReader(webResponse))
				{
					vsEventTimeStamps = (VSEventTimeStamps) serializer.Deserialize(reader);
				}

				// No items leaves RecordedVideoTimes unset.
				if(vsEventTimeStamps.item != null)
				{
					vsEventRecordedVideoData.RecordedVideoTimes = new SpvRecordedVideoTimes[vsEventTimeStamps.item.Length];
					for(int i = 0; i < vsEventTimeStamps.item.Length; ++i)
					{
						vsEventRecordedVideoData.RecordedVideoTimes[i] = new SpvRecordedVideoTimes();
						// Offsets are hours, 2.0 when unreadable, stored as seconds; unlike the
						// VMD data, begin and end have separate offsets.
						vsEventRecordedVideoData.RecordedVideoTimes[i].BeginOffset = ((int)(FxStringOperation.ConvertStringToFloat(vsEventTimeStamps.item[i].event_offset, 2.0f) * 3600.0f));
						vsEventRecordedVideoData.RecordedVideoTimes[i].BeginTimeStamp = (long)FxStringOperation.ConvertStringToDecimal(vsEventTimeStamps.item[i].event_tss, 0);
						// Same conversion as the VMD data: (ms + offset seconds × 1000) × 10000
						// ticks after 1970-01-01.
						vsEventRecordedVideoData.RecordedVideoTimes[i].BeginDateTime = (new DateTime(1970,1,1)).AddTicks(((long)FxStringOperation.ConvertStringToDecimal(vsEventTimeStamps.item[i].event_tss, 0) + vsEventRecordedVideoData.RecordedVideoTimes[i].BeginOffset * 1000) * 10000);
						vsEventRecordedVideoData.RecordedVideoTimes[i].EndOffset = ((int)(FxStringOperation.ConvertStringToFloat(vsEventTimeStamps.item[i].end_offset, 2.0f) * 3600.0f));
						vsEventRecordedVideoData.RecordedVideoTimes[i].EndTimeStamp = (long)FxStringOperation.ConvertStringToDecimal(vsEventTimeStamps.item[i].end_tss, 0);
						// The end time uses the end offset.
						vsEventRecordedVideoData.RecordedVideoTimes[i].EndDateTime = (new DateTime(1970,1,1)).AddTicks(((long)FxStringOperation.ConvertStringToDecimal(vsEventTimeStamps.item[i].end_tss, 0) + vsEventRecordedVideoData.RecordedVideoTimes[i].EndOffset * 1000) * 10000);
					}
				}
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
			}

			return vsEventRecordedVideoData;
		}

		///
		/// Start getting cameras information
		/// 
		public override IAsyncResult BeginGetCamerasInfo(bool requestImages, AsyncCallback userCallback, object userState)
		{
			// The cameras-info state returned to the caller and passed to every request of the
			// batch.
			AsyncGetCamerasInfoState asyncState = new AsyncGetCamerasInfoState();
			asyncState.userCallback = userCallback;
			asyncState.userState = userState;

			try
			{
				SpvSingleUnit singleUnit = (SpvSingleUnit)Unit.GetExcerpt(typeof(SpvSingleUnit));
				// Cameras are fully loaded so their RecordingState and IdInUnit are available
				// below.
				FxCollection cameras = singleUnit.GetCameras();
				cameras.GetFullObjects();
				if(cameras != null)
				{
					// Set while requests are issued, so early callbacks are re-queued until their
					// table entries exist.
					asyncState.requestingRecImages = true;
					Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Begin get cameras Info web service");
					// The cameras-info page is stored with a null value, which marks it for
					// GetCamerasInfoEnded.
					asyncState.asyncCamerasInfoResultTable.Add(
						BeginGetWebPage("/webservices/info/get_cameras_info", "", 120000, true, null, new AsyncCallback(GetCamerasInfoEnded), asyncState),
						null
						);

					if(requestImages)
					{
						foreach(VSCamera camera in cameras.Objects)
						{
							// Two recorded images per camera: slot 1 at RecordingImgDate1 and slot
							// 2 at RecordingImgDate2.
							for(int i = 0; i < 2; ++i)
							{
								try
								{
									// Cameras marked NoRecording are skipped; Recording and
									// Unknown both get requests.
									if(camera.RecordingState != VSRecordingState.NoRecording)
									{
										string parameters = "";
										long time1 = 0;
										if(i == 0)
										{
											// Dates are sent as the unit's UTC timestamp.
											time1 = FxStringOperation.ConvertDateTimeToUTCVSTimeStampLong(RecordingImgDate1);
										}
										else
										{
											time1 = FxStringOperation.ConvertDateTimeToUTCVSTimeStampLong(RecordingImgDate2);
										}
										// Images are requested at 80 × 60.
										parameters = "camera=" + camera.IdInUnit + "&date=" + time1.ToString() + "&width=80&height=60";
										Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Begin get recorded image from camera id " + camera.IdInUnit + " and time " + (i == 0 ? RecordingImgDate1.ToString() : RecordingImgDate2.ToString()) + ". Time stamp = " + time1);
										// Each image request is raw bytes with a 120 second
										// timeout, stored with its camera, slot and requested
										// date.
										asyncState.asyncCamerasInfoResultTable.Add(
											BeginGetWebPage("/webservices/command/get_recorded_image", parameters, 120000, false, null, new AsyncCallback(GetCamerasInfoEnded), asyncState),
											new VSCamerasRecInfo(camera, (i == 0) ? true : false, ((i == 0) ? RecordingImgDate1 : RecordingImgDate2))
											);
									}
								}
								catch(Exception e)
								{
									// A failed request is recorded as the batch error and the
									// remaining cameras continue.
									Trace.WriteLine("Error requesting recorded image: " + e.Message);
									asyncState.e = e;
								}
							}
						}
					}

					// From here callbacks are handled rather than re-queued.
					asyncState.requestingRecImages = false;
				}
			}
			catch(Exception e)
			{
				throw new FxException("!strExceptionCamerasInfo", e);
			}

			return asyncState;
		}

		///
		/// End getting cameras information
		/// 
		public override void EndGetCamerasInfo(IAsyncResult result)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "End get cameras Info web service");
			AsyncGetCamerasInfoState asyncState = (AsyncGetCamerasInfoState)result;

			// Rethrows the last recorded error without wrapping it.
			if(asyncState.e != null)
			{
				throw asyncState.e;
			}
		}

		///
		/// Save recorded image
		/// 
		private void SaveRecImage(SpvRecCameraImage recImage, Bitmap recBitmap, VSCamerasRecInfo recInfo)
		{
			// With an existing image record, the slot chosen by IsFirstRecImage is updated.
			if(recImage != null)
			{
				SpvRecCameraImage editRecImage = recImage.GetEditClone() as SpvRecCameraImage;
				if(recInfo.IsFirstRecImage)
				{
					// No bitmap means no image: an existing file for the slot is deleted.
					if(recBitmap == null && File.Exists(editRecImage.RecordedImage1.FileName))
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Deleting recent image in " + editRecImage.RecordedImage1.FileName);
						File.Delete(editRecImage.RecordedImage1.FileName);
					}
					else if(recBitmap != null)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Saving recent image in " + editRecImage.RecordedImage1.FileName);
						editRecImage.RecordedImage1.SaveImageInDisk(recBitmap);
					}

					// The slot's time is updated whether or not an image was saved.
					editRecImage.RecImage1Time = recInfo.ImageTime;
				}
				else
				{
					if(recBitmap == null && File.Exists(editRecImage.RecordedImage2.FileName))
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Deleting recent image in " + editRecImage.RecordedImage2.FileName);
						File.Delete(editRecImage.RecordedImage2.FileName);
					}
					else if(recBitmap != null)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Saving older image in " + editRecImage.RecordedImage2.FileName);
						editRecImage.RecordedImage2.SaveImageInDisk(recBitmap);
					}

					editRecImage.RecImage2Time = recInfo.ImageTime;
				}

				// The existing record is saved with Update.
				editRecImage.Update();
			}
			else
			{
				// Without an existing record, one is created only when there is an image.
				if(recBitmap != null)
				{
					SpvRecCameraImage newRecImage = new SpvRecCameraImage();

					if(recInfo.IsFirstRecImage)
					{
						newRecImage.RecImage1Time = recInfo.ImageTime;
					}
					else
					{
						newRecImage.RecImage2Time = recInfo.ImageTime;
					}

					// The new record is inserted before its image is written to disk.
					newRecImage.Insert();

					if(recInfo.IsFirstRecImage)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Saving recent image in " + newRecImage.RecordedImage1.FileName);
						newRecImage.RecordedImage1.SaveImageInDisk(recBitmap);
					}
					else
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Saving older image in " + newRecImage.RecordedImage2.FileName);
						newRecImage.RecordedImage2.SaveImageInDisk(recBitmap);
					}

					// The camera is linked to the new record and saved.
					SpvCamera editCamera = recInfo.Camera.GetEditClone() as SpvCamera;
					editCamera.RecCameraImage = newRecImage;
					editCamera.Save();
				}
			}
		}

		///
		/// Get cameras info callback
		/// 
		public void GetCamerasInfoEnded(IAsyncResult result)
		{
			// The callback state is the batch state passed by BeginGetCamerasInfo.
			AsyncGetCamerasInfoState asyncState = (AsyncGetCamerasInfoState)result.AsyncState;
			Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Get cameras info ended");
			//If the connection is dispatching requests and video are retrieved, i doesnt matter if the result is not an image
			//dont keep trying to resolve it
			if (FxFramework.Framework.IsFxThread == false || (asyncState.requestingRecImages == true && asyncState.maxRequests > 0))
			{
				// Re-queues on the framework thread; while requests are still being issued each
				// re-queue uses up one of maxRequests.
				asyncState.maxRequests --;

				FxFramework.Framework.BeginInvoke(new AsyncCallback(GetCamerasInfoEnded), new object[] {result});

				return;
			}
       
			// Results not in the table are only traced.
			if(asyncState.asyncCamerasInfoResultTable.ContainsKey(result))
			{
				try
				{
					// Search for obvious cameras info parameter
					if(asyncState.asyncCamerasInfoResultTable[result] == null)
					{
						// The null entry is the get_cameras_info page.
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Getting cameras information");
                        string vsInfoCameras = (string)EndGetWebPage(result);
						DeserializeVSCamerasInfo(vsInfoCameras);
					}
					else
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Getting image from buffer");
						// Stays null when no image could be read, which makes SaveRecImage delete
						// the slot's file.
						Bitmap recentBitmap = null;
						Array recordedImage = null;
						// These header names are asked from EndGetWebPage; X-Localtime is read
						// below.
						Dictionary<string, string> webResponseHeaders = new Dictionary<string, string>();
						webResponseHeaders.Add("X-Timestamp", "");
						webResponseHeaders.Add("X-Localtime", "");

						try
						{
							// The reply is raw bytes; an empty reply leaves the bitmap null.
							recordedImage = (Array)EndGetWebPage(result, webResponseHeaders);
							if (recordedImage != null && recordedImage.Length > 0)
							{
								MemoryStream stream = new MemoryStream((byte[])recordedImage);
								recentBitmap = new Bitmap(stream);
							}
						}
						catch (Exception e)
						{
							// If no bytes arrived the error is rethrown to the outer catch; if
							// bytes arrived but could not be decoded, the image is treated as
							// missing.
							if (recordedImage == null)
							{
								throw;
							}

							Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Error getting image from buffer: " + e.Message);
							recentBitmap = null;
						}
						// Table value for an image request: camera, slot and requested date.
						VSCamerasRecInfo vsCamerasInfo = (VSCamerasRecInfo)asyncState.asyncCamerasInfoResultTable[result];

						SpvRecCameraImage recImage = null;

						// The camera's existing image record, if any, decides between update and
						// insert in SaveRecImage.
						if(vsCamerasInfo.Camera != null)
						{
							SpvCamera retCamera = vsCamerasInfo.Camera.GetObject() as SpvCamera;
							Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Image belong to camera " + retCamera.IdInUnit + ". Image time: " + vsCamerasInfo.ImageTime);
							if(retCamera.RecCameraImage != null)
							{
								recImage = retCamera.RecCameraImage.GetObject() as SpvRecCameraImage;
							}
						}

						// Get local time from VS
						vsCamerasInfo.ImageTime = FxStringOperation.ConvertStringdateFormatToDatetime(webResponseHeaders["X-Localtime"], "yyyy-MM-dd HH:mm:ss", false);
								

						// The image time saved is the unit's X-Localtime, parsed as yyyy-MM-dd
						// HH:mm:ss just above.
						SaveRecImage(recImage, recentBitmap, vsCamerasInfo);
					}
					
				}
				catch(Exception e)
				{
                    // Any failure becomes the batch error.
                    Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "ERROR, Getting cameras information: " + e.Message);
					asyncState.e = e;
				}
				finally
				{
					// Each result is removed whether it succeeded or failed.
					asyncState.asyncCamerasInfoResultTable.Remove(result);
					Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "remove async operation: " + asyncState.asyncCamerasInfoResultTable.Count);
					// The last result stamps the unit's LastCamerasInfoUpload and completes the
					// batch.
					if(asyncState.asyncCamerasInfoResultTable.Count == 0)
					{
						VSUnit singleUnitState = (VSUnit)Unit.GetExcerpt(typeof(VSUnit));
						if(singleUnitState != null)
						{
							VSUnit editSingleUnit = (VSUnit)singleUnitState.GetEditClone();
							editSingleUnit.LastCamerasInfoUpload = DateTime.Now;
							editSingleUnit.Save();
						}
						asyncState.SetIsCompleted();
					}
				}
			}
			else
			{
				// Results not found in the table are only traced.
				Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Error, async result is not awaited");
			}
		}

		/// <summary>
		/// Parse cameras information
		/// </summary>
		private void DeserializeVSCamerasInfo(string webResponse)
		{
            Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Deserialize cameras information");
			// A reply that cannot be deserialized is rethrown with the raw text attached.
			XmlSerializer serializer = new XmlSerializer(typeof(VSCamerasInfo));
			VSCamerasInfo vsInfoCameras = null;
			
			// Deserialize
			using(StringReader reader = new StringReader(webResponse))
			{
				try
				{
					vsInfoCameras = (VSCamerasInfo) serializer.Deserialize(reader);
				}
				catch(Exception e)
				{
					throw new FxException("!strExceptionXmlDeserializing", e, webResponse);
				}
			}
			
			// Write data in a file
			if(vsInfoCameras != null)
			{
				// The unit record holds the cameras to update and the flags compared below.
				VSUnit singleUnitState = GetVSUnit();
				// Starts true and is cleared when any camera has enough recorded days, so the
				// warning holds only when no camera passes.
				bool noEnoughDaysWarning = true;
				// Becomes true if any camera has gone too long without recording.
				bool manyTimeNoRecWarning = false;
				// Defaults used when no patrol supplies values: 15 days and 72 hours.
				int minimumVideoDaysNumber = 15; // By default for no patrols
				int numberOfHoursToLook = 72;

				// With patrols on this connection, the first one supplies both limits.
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrolRef in Patrols)
					{
						SpvPatrol patrol = patrolRef.GetObject() as SpvPatrol;
						minimumVideoDaysNumber = patrol.MinimumVideoDaysNumber;
						numberOfHoursToLook = patrol.MaximumNoVideoHoursNumber;
						break;
					}
				}
				else
				{
					// Otherwise the first non-permanent patrol that applies to all units supplies
					// the limits and ends the search.
					FxCollection patrols = new FxCollection(typeof(SpvPatrol));
					patrols.GetObjects();
					if(patrols.HaveObjects())
					{

						foreach(SpvPatrol patrol in patrols.Objects)
						{
							if(patrol.PatrolIsPermanent == false)
							{
								if(patrol.ApplyToAllUnits)
								{
									minimumVideoDaysNumber = patrol.MinimumVideoDaysNumber;
									numberOfHoursToLook = patrol.MaximumNoVideoHoursNumber;
									break;
								}
								else
								{
									// A patrol that lists this unit supplies the limits; the break
									// only leaves the unit loop, so a later matching patrol
									// overwrites them.
									FxCollection patrolUnits = patrol.SelectedUnits;
									patrolUnits.GetObjects();
									if(patrolUnits.Objects != null)
									{
										foreach(SpvPatrolUnit patrolUnit in patrolUnits.Objects)
										{
											if(Unit.Equals(patrolUnit.Unit))
											{
												numberOfHoursToLook = patrol.MaximumNoVideoHoursNumber;
												minimumVideoDaysNumber = patrol.MinimumVideoDaysNumber;
												break;
											}
										}
									}
								}
							}
						}
					}
				}

				// Evaluate cameras values
				foreach(VSCamerasInfoCamera cam in vsInfoCameras.camera)
				{
					// Reported ids are matched as integers, 0 when unreadable; unknown ids are
					// only traced.
					VSCamera vsCamera = (VSCamera)singleUnitState.Cameras.SearchObject("IdInUnit", FxOperator.Equal, FxStringOperation.ConvertStringToInt(cam.id, 0));

					if(vsCamera != null)
					{
						string vsCameraInfo = "";
						VSCamera editVsCamera = (VSCamera) vsCamera.GetEditClone();

						// Unreadable signal level becomes 0.
						editVsCamera.SignalLevel = FxStringOperation.ConvertStringToInt(cam.signal_level, 0);
						// Valid only when the reported text is "true" in any case.
						editVsCamera.ValidSignal = cam.signal_ok != null && cam.signal_ok.ToLower() == "true";
						if (FxFramework.Traces.TraceCamerasInfoDownload)
						{
							vsCameraInfo += "Camera " + editVsCamera.IdInUnit;
							vsCameraInfo = vsCameraInfo + ". SignalLevel " + editVsCamera.SignalLevel;
							vsCameraInfo = vsCameraInfo + ". ValidSignal " + editVsCamera.ValidSignal;
						}
						// A missing year or -1 leaves RecentRecImage unchanged; other missing
						// parts fall back to the local clock.
						if(cam.recent_video_year != null && cam.recent_video_year != "-1")
						{
							editVsCamera.RecentRecImage = new DateTime(FxStringOperation.ConvertStringToInt(cam.recent_video_year, DateTime.Now.Year),
								FxStringOperation.ConvertStringToInt(cam.recent_video_month, DateTime.Now.Month),
								FxStringOperation.ConvertStringToInt(cam.recent_video_day, DateTime.Now.Day),
								FxStringOperation.ConvertStringToInt(cam.recent_video_hour, DateTime.Now.Hour),
								FxStringOperation.ConvertStringToInt(cam.recent_video_min, DateTime.Now.Minute),
								FxStringOperation.ConvertStringToInt(cam.recent_video_sec, DateTime.Now.Second));

							if (FxFramework.Traces.TraceCamerasInfoDownload)
							{
								vsCameraInfo = vsCameraInfo + ". Recent rec image " + editVsCamera.RecentRecImage;
							}
						}
						else if (FxFramework.Traces.TraceCamerasInfoDownload)
						{
							vsCameraInfo += ". Error reading recent recorded image";
						}
						// Same rule for the older recorded image.
						if(cam.last_video_year != null && cam.last_video_year != "-1")
						{
							editVsCamera.LastRecImage = new DateTime(FxStringOperation.ConvertStringToInt(cam.last_video_year, DateTime.Now.Year),
								FxStringOperation.ConvertStringToInt(cam.last_video_month, DateTime.Now.Month),
								FxStringOperation.ConvertStringToInt(cam.last_video_day, DateTime.Now.Day),
								FxStringOperation.ConvertStringToInt(cam.last_video_hour, DateTime.Now.Hour),
								FxStringOperation.ConvertStringToInt(cam.last_video_min, DateTime.Now.Minute),
								FxStringOperation.ConvertStringToInt(cam.last_video_sec, DateTime.Now.Second));
							if (FxFramework.Traces.TraceCamerasInfoDownload)
							{
								vsCameraInfo = vsCameraInfo + ". Older rec image " + editVsCamera.LastRecImage;
							}
						}
						else if (FxFramework.Traces.TraceCamerasInfoDownload)
						{
							vsCameraInfo += ". Error reading older recorded image";
						}

						// "1" means Recording, "0" NoRecording, anything else Unknown.
						editVsCamera.RecordingState = cam.rec_camera == "1" ? VSRecordingState.Recording : cam.rec_camera == "0" ? VSRecordingState.NoRecording : VSRecordingState.Unknown;
						if (FxFramework.Traces.TraceCamerasInfoDownload)
						{
							vsCameraInfo = vsCameraInfo + ". RecordingState " + editVsCamera.RecordingState;
						}

						editVsCamera.Save();
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, vsCameraInfo);
						// The saved version is reloaded so the checks below use current data.
						vsCamera = vsCamera.GetCachedVersion() as VSCamera;

						// Look for cameras without recorded videos

						bool cameraManyTimeNoRec = false;
						// -1 disables the no-recording check.
						if(numberOfHoursToLook > 0)// Value -1 is for not testing
						{
							cameraManyTimeNoRec = vsCamera.CameraManyTimeNoRec(numberOfHoursToLook);
							manyTimeNoRecWarning |= cameraManyTimeNoRec;
						}
						if(minimumVideoDaysNumber > 0)
						{
							// A result of 0 means the camera has enough recorded days, which
							// clears the unit-level warning.
							int res = vsCamera.CameraNoEnoughRecDays(minimumVideoDaysNumber);
							if(res == 0)
							{
								if(noEnoughDaysWarning)
								{
									noEnoughDaysWarning = false;
								}
							}
						}

						// Patrols get a no-recording entry for each camera that failed that check.
						if(Patrols != null && Patrols.Count > 0)
						{
							foreach(FxReference patrol in Patrols)
							{
								if(cameraManyTimeNoRec)
								{
									((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strMessageManyTimeNoRec", vsCamera.Name), SpvTaskType.VideoTest, Unit);
								}
							}
						}
					}
					else
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Error, can not find camera in database, id to find " + cam.id);
					}
				}

				// Events and unit state change only when either flag differs from what is stored.
				if(singleUnitState.NoEnoughRecDays != noEnoughDaysWarning || singleUnitState.ManyTimeNoRec != manyTimeNoRecWarning)
				{
					// Each flag opens its warning when it turns on and closes it when it turns
					// off.
					if(singleUnitState.NoEnoughRecDays != noEnoughDaysWarning)
					{
						if(noEnoughDaysWarning)
						{
							SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
							warningEvent.Unit = Unit;
							warningEvent.WarningEvent = SpvWarningEvent.NoEnoughVideoDays;
							warningEvent.WarningIsOpen = true;
							warningEvent.Save();
						}
						else
						{
							SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.NoEnoughVideoDays);
						}
					}
					if(singleUnitState.ManyTimeNoRec != manyTimeNoRecWarning)
					{
						if(manyTimeNoRecWarning)
						{
							SpvUnitWarningEvent warningEvent = new SpvUnitWarningEvent();
							warningEvent.Unit = Unit;
							warningEvent.WarningEvent = SpvWarningEvent.VSNoVideoRecorded;
							warningEvent.WarningIsOpen = true;
							warningEvent.Save();
						}
						else
						{
							SpvUnitWarningEvent.CloseWarningEvent(Unit, SpvWarningEvent.VSNoVideoRecorded);
						}
					}

					// Warning when either flag holds, Ok when neither does.
					VSUnit editVsUnit = (VSUnit) singleUnitState.GetEditClone();
					editVsUnit.NoEnoughRecDays = noEnoughDaysWarning;
					editVsUnit.ManyTimeNoRec = manyTimeNoRecWarning;
					if(noEnoughDaysWarning || manyTimeNoRecWarning)
					{
						editVsUnit.SetState(SpvUnitStates.ConnectionWarning, false);
					}
					else
					{
						editVsUnit.SetState(SpvUnitStates.Ok, false);
					}
					editVsUnit.Save();
				}

				// Patrols get the recording-days entry while that warning holds, plus a
				// diagnostic-table entry on every run.
				if(Patrols != null && Patrols.Count > 0)
				{
					foreach(FxReference patrol in Patrols)
					{
						if(noEnoughDaysWarning)
						{
							((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Error, FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvWarningEventNoEnoughRecDays"), SpvTaskType.VideoTest, Unit);
						}
						((SpvServer)FxFramework.Server).PatrolDaemon.AddDataToPatrol(patrol, TraceLevel.Info, "!strPaintDiagnosticTableKey", SpvTaskType.VideoTest, Unit);
					}	
				}
			}
			else
			{
                Trace.WriteLineIf(FxFramework.Traces.TraceCamerasInfoDownload, "Error, can not parse cameras information");
			}
		}

		///
		/// Force disconnection on severe connection exceptions
		/// 
		private void CheckForceDisconnect(Exception ex)
		{
			// Returns quietly for anything not a WebException or not serious; otherwise disposes
			// the connection and throws.
			bool forceDisconnect = false;

			WebException webEx = ex as WebException;
			if(webEx != null)
			{
				if(webEx.Status == WebExceptionStatus.RequestCanceled)
				{
					// Canceled requests accumulate until a successful EndGetWebPage or a dome
					// command resets the count.
					consecutiveTimeOuts++;
				}

				// A refused or closed connection, or 8 canceled requests in a row, is treated as a
				// lost connection.
				if(webEx.Status == WebExceptionStatus.ConnectFailure || 
					webEx.Status == WebExceptionStatus.ConnectionClosed ||
					consecutiveTimeOuts >= 8)
				{
					// Connection disconnected, raise force disconnection
					ex = new FxException("!strExceptionBadConnection");
					forceDisconnect = true;
				}
				else
				{
					// A 401 reply also forces a disconnect, with the
					// !strExceptionSavingRemoteConfiguration message.
					HttpWebResponse resp = webEx.Response as HttpWebResponse;
					if(resp != null)
					{
						if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
						{
							ex = new FxException("!strExceptionSavingRemoteConfiguration");
							forceDisconnect = true;
						}
					}
				}
			}
			if(forceDisconnect)
			{
				// Once this flag is set, BeginGetWebPage stops sending requests.
				communicationsGeneralFailure = true;
				ConnectionException = ex;
				Dispose();
				// The caller's own wrapping exception is never reached when a disconnect is
				// forced.
				throw ex;
			}
		}

		/// <summary>
		/// Get web page normal request
		/// </summary>
		private object GetWebPage(string webPage, string parameters, int timeout, bool tostring)
		{
			// Blocking helper that begins and ends one request with no callback.
			IAsyncResult res = BeginGetWebPage(webPage, parameters, timeout, tostring, null, null, null);

			object retval = EndGetWebPage(res);

			return retval;
		}

		/// <summary>
		/// Get web page asynchronous request
		/// </summary>
		public IAsyncResult BeginGetWebPage(string webPage, string parameters, int timeout, bool tostring, Encoding ecodingUsed, AsyncCallback userCallback, object userState)
		{
			try
			{
				// Start time kept for the elapsed-time trace.
				long time1 = DateTime.Now.Ticks;

				AsyncGetWebPageState asyncPage = new AsyncGetWebPageState();
				asyncPage.time1 = time1;
				asyncPage.userCallback = userCallback;
				asyncPage.userState = userState;
				asyncPage.webPage = webPage;
				// A new request per call, aimed at the address set by SetIPAddressAndPort.
				asyncPage.request = new FxHttpZipRequest(IPAddressAndPort, webPage, parameters);
				// Every request carries the session cookie from login, null before EndConnect.
				asyncPage.request.Cookie = session_cookie;
				// After a forced disconnect no request is sent, and the returned state has no
				// inner result.
				if(!communicationsGeneralFailure)
				{
					// The request calls back into asyncPage, which then reaches the caller's
					// callback with this state.
					asyncPage.asyncResult = asyncPage.request.BeginRequest(timeout, tostring, ecodingUsed, asyncPage.AsyncCallback, (object) asyncPage);
				}

				return asyncPage;
			}
			catch(Exception e)
			{
				// A serious network error disposes the connection and throws from
				// CheckForceDisconnect; otherwise it is wrapped here.
				CheckForceDisconnect(e);
				throw new FxException("!strExceptionGettingWebPage", e);
			}
		}

		public object EndGetWebPage(IAsyncResult result, Dictionary<string, string> awaitedHeaders)
		{
			try
			{
				// The cast fails for any IAsyncResult not produced by BeginGetWebPage.
				AsyncGetWebPageState asyncPage = (AsyncGetWebPageState) result;
				// The header names in awaitedHeaders, when given, are passed to EndRequest;
				// GetCamerasInfoEnded reads X-Localtime from it afterwards.
				object retval = asyncPage.request.EndRequest(asyncPage.asyncResult, awaitedHeaders);
				// Any success clears the timeout count used by CheckForceDisconnect.
				consecutiveTimeOuts = 0;

				// Ticks divided by 10000 give milliseconds.
				Trace.WriteLineIf(FxFramework.Traces.TraceConnectionTimes, (DateTime.Now.Ticks - asyncPage.time1)/10000 + " millisecs requesting page " + asyncPage.webPage + ". ");

				return retval;
			}
			catch(Exception e)
			{
				// Failures are checked for a forced disconnect before being wrapped.
				CheckForceDisconnect(e);
				throw new FxException("!strExceptionGettingWebPage", e);
			}
		}

		public object EndGetWebPage(IAsyncResult result)
		{
			// No headers requested.
			return EndGetWebPage(result, null);
		}
	}
}
