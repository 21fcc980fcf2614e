/*
 * Wraps one remote session connection for a single unit reference and exposes its operations to
 * the client as Begin/End pairs, synchronous calls and relayed events. Some requests run a session
 * method through a delegate's BeginInvoke, and End recovers that delegate from the returned
 * AsyncResult. The others call the session's own Begin/End methods through a serializable state
 * object, and End must get back that same object. Session events are re-posted onto the framework
 * thread before being re-raised with this object as sender, and permissions and session IDs are
 * cached per reference. A one-second timer polls pending requests and disposes the connection when
 * a remoting exception is reported, which also disposes the underlying session connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;
using System.Runtime.Remoting.Messaging;

namespace CymeNix.Supervisor
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets remoting pass this object by reference, so session
	/// events and lease renewals reach it through a proxy. As an ISponsor it keeps the session
	/// connection's lease alive.
	/// </summary>
	public class SpvClientConnection: MarshalByRefObject, ISponsor, IDisposable
	{
		/// <summary>
		/// Set only in the constructor, from an error the session already had; errors reported
		/// later are raised as events but never stored here.
		/// </summary>
		private System.Exception connectionError = null;
		private FxReference unit=null;
		/// <summary>
		/// Owned by this object: Dispose unsubscribes from it, disposes it and sets it to null.
		/// </summary>
		private SpvSessionConnection sessionConnection=null;
		TimeSpan AsyncRequestTimeout = TimeSpan.FromSeconds(30);
		/// <summary>
		/// Each nested state class adds only the inner IAsyncResult returned by the session.
		/// Distinct types make each End method's cast fail with InvalidCastException when it is
		/// handed a result from a different Begin method.
		/// </summary>
		[Serializable]
		private class AsyncRefImageState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncChangeOutputState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetIntervalListState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetDayListState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetEndPointsState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetDomeInfoState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncSendDomeActionState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetPresetsNamesState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetVSTracesLogState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetVersionState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetVMDRecordedVideoDataState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		[Serializable]
		private class AsyncGetEventTimeStampsState: FxAsyncStateMarshall
		{
			public IAsyncResult asyncResult;
		}
		/// <summary>
		/// Starts at Connecting and changes only in the state-change handler, on the framework
		/// thread; the constructor compares against this starting value to decide whether to replay
		/// the session's state.
		/// </summary>
		private SpvConnectionStates state = SpvConnectionStates.Connecting;

		/// <summary>
		/// Cache filled by GetPermission; nothing in this class removes entries, so a unit's
		/// permissions are fetched at most once per connection object, and a null answer is cached
		/// as well.
		/// </summary>
		private Dictionary<FxReference, SpvPermissionsInfo> permissions = new Dictionary<FxReference, SpvPermissionsInfo>();
		/// <summary>
		/// Cache filled by GetSessionID with the same rule: one fetch per unit, and entries are
		/// never removed here.
		/// </summary>
		private Dictionary<FxReference, string> sessionIDs = new Dictionary<FxReference, string>();
		/// <summary>
		/// Handlers are attached before the session's current state and error are read, so a change
		/// that happens during construction is still delivered to this object.
		/// </summary>
		internal SpvClientConnection(SpvSessionConnection sessionConnection, FxReference unit)
		{
			this.sessionConnection = sessionConnection;
			this.unit = unit;

			// Outside client execution mode this object sponsors the session connection's lease,
			// so the remoting runtime calls Renewal instead of letting that object expire.
			if(FxFramework.Framework.ExecutionMode != FxExecutionModes.Client)
			{
				ILease lease = (ILease)RemotingServices.GetLifetimeService(sessionConnection);
				lease.Register(this);
			}

			sessionConnection.ConnectionStateChanged += new SpvConnectionStateChangedEventHandler(sessionConnection_ConnectionStateChanged);
			sessionConnection.ConnectionErrorOccurred += new SpvConnectionErrorEventHandler(sessionConnection_ConnectionErrorOccurred);
			sessionConnection.ConnectionUnitNameChanged += new SpvUnitNameChangedEventHandler(sessionConnection_ConnectionUnitNameChanged);
			sessionConnection.Disposed += new EventHandler(sessionConnection_Disposed);

			// If the session has already left Connecting, its state is replayed through the normal
			// handler, so State and subscribers catch up, for example Connected, without waiting
			// for another change.
			if(sessionConnection.State != State)
			{
				// It has already been generated
				sessionConnection_ConnectionStateChanged(this, new SpvConnectionStateChangedEventArgs(sessionConnection.State));
			}

			// An error the session already holds is stored and replayed with the flag true, the
			// same flag used by the permission and session-ID paths.
			if(sessionConnection.ConnectionError != null)
			{
				// It has already been generated
				this.connectionError = sessionConnection.ConnectionError;
				sessionConnection_ConnectionErrorOccurred(this, new SpvConnectionErrorEventArgs(this.connectionError, true)); 
			}
			
			// A Windows Forms timer raises Tick through the message loop of the thread that
			// created it, so the polling runs on that thread and only while its messages are
			// pumped; 1000 ms gives one check per second.
			this.checkTimer = new Timer();
			this.checkTimer.Tick += new EventHandler(checkTimer_Tick);
			this.checkTimer.Interval = 1000;
			this.checkTimer.Enabled = true;

		}
	
		public System.Exception ConnectionError
		{
			get
			{
				return connectionError;
			}
		}


		public FxReference Unit
		{
			get
			{
				return unit;
			}
		}

		private SpvSessionConnection SessionConnection
		{
			get
			{
				return sessionConnection;
			}
		}

		public SpvConnectionStates State
		{
			get
			{
				return state;
			}
		}

		public event SpvConnectionStateChangedEventHandler ConnectionStateChanged;
		public event SpvConnectionErrorEventHandler ConnectionErrorOccurred;
		public event SpvUnitNameChangedEventHandler ConnectionUnitNameChanged;

		/// <summary>
		/// OneWay makes a remote caller fire-and-forget. Off the framework thread the call is
		/// re-posted with BeginInvoke and returns at once, so the state field and subscribers are
		/// touched only on that thread.
		/// </summary>
		[OneWay]
		public void sessionConnection_ConnectionStateChanged(object sender, SpvConnectionStateChangedEventArgs args)
		{
			if(!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new SpvConnectionStateChangedEventHandler(sessionConnection_ConnectionStateChanged), new object[] {sender, args});
				return;
			}
			// State is updated before subscribers run, so a handler that reads State sees the new
			// value. Subscribers get this object as sender, not the session.
			state = args.State;
			if (ConnectionStateChanged != null) ConnectionStateChanged (this, args);
		}

		/// <summary>
		/// Same re-posting to the framework thread as the state handler; the error is forwarded
		/// unchanged and is not stored in ConnectionError.
		/// </summary>
		[OneWay]
		public void sessionConnection_ConnectionErrorOccurred(object sender, SpvConnectionErrorEventArgs args)
		{
			if(!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new SpvConnectionErrorEventHandler(sessionConnection_ConnectionErrorOccurred), new object[] {sender, args});
				return;
			}
			if(ConnectionErrorOccurred != null) ConnectionErrorOccurred(this, args);
		}

		[OneWay]
		public void sessionConnection_ConnectionUnitNameChanged(object sender, SpvUnitNameChangedEventArgs args)
		{
			if(!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new SpvUnitNameChangedEventHandler(sessionConnection_ConnectionUnitNameChanged), new object[] {sender, args});
				return;
			}
			if(ConnectionUnitNameChanged != null) ConnectionUnitNameChanged(this, args);
		}

		/// <summary>
		/// When the session connection is disposed, this wrapper disposes itself on the framework
		/// thread, which detaches its handlers and raises this object's Disposed event.
		/// </summary>
		[OneWay]
		public void sessionConnection_Disposed(object sender, System.EventArgs e)
		{
			if(!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new EventHandler(sessionConnection_Disposed), new object[] {sender, e});
				return;
			}
			Dispose();
		}

		/// <summary>
		/// Every renewal request from the lease manager extends the lease by
		/// FxFramework.RenewLeaseTime, so the session connection lives as long as this sponsor
		/// answers.
		/// </summary>
		public TimeSpan Renewal(ILease lease)
		{
			return FxFramework.RenewLeaseTime;
		}

		/// <summary>
		/// Copied to the session connection during Dispose, and only when true, so a false value
		/// never overwrites a setting made on the session directly.
		/// </summary>
		private bool cancelLogOut = false;
		public bool CancelLogOut
		{
			get
			{
				return cancelLogOut;
			}
			set
			{
				cancelLogOut = value;
			}
		}

		/// <summary>
		/// Set at the start of Dispose(true) and never reset; it reads true from the moment
		/// disposal begins, even before the session is released.
		/// </summary>
		private bool disposing = false;
		public bool Disposing
		{
			get
			{
				return disposing;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		public event EventHandler Disposed;

		/// <summary>
		/// Only the explicit path does work: the finalizer passes false, and nothing is done then.
		/// The timer is stopped first so no poll can run during teardown. Disposed is raised only
		/// when a session was still held, so repeated calls raise it once.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(disposing)
			{
				this.disposing = true;

				if(this.checkTimer != null)
				{
					this.checkTimer.Tick -= new EventHandler(checkTimer_Tick);
					this.checkTimer.Dispose();
				}

				if(sessionConnection != null)
				{
					sessionConnection.ConnectionStateChanged -= new SpvConnectionStateChangedEventHandler(sessionConnection_ConnectionStateChanged);
					sessionConnection.ConnectionErrorOccurred -= new SpvConnectionErrorEventHandler(sessionConnection_ConnectionErrorOccurred);
					sessionConnection.ConnectionUnitNameChanged -= new SpvUnitNameChangedEventHandler(sessionConnection_ConnectionUnitNameChanged);
					sessionConnection.Disposed -= new EventHandler(sessionConnection_Disposed);
					// The flag is set on the session before its Dispose runs, so the session sees
					// it during its own teardown.
					if(cancelLogOut) sessionConnection.CancelLogOut = cancelLogOut;
					sessionConnection.Dispose();
					sessionConnection = null;
					if (Disposed != null) Disposed(this, EventArgs.Empty);
				}
				//Destructor method has been cancelled because it is called from the garbage recolector
				GC.SuppressFinalize(this); 
			}
		}


		~SpvClientConnection()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Runs the session's GetLiveVideoStream on a thread-pool thread through the delegate's
		/// BeginInvoke. Unlike most requests here, it is registered with neither request-check
		/// list. Errors raised while starting are reported with the flag false and rethrown.
		/// </summary>
		public virtual IAsyncResult BeginGetLiveVideoStream(FxReference camera, AsyncCallback callback, object asyncState)
		{
			SpvSessionConnection.GetLiveVideoStreamDelegate asyncGetLiveVideoStreamCall = new SpvSessionConnection.GetLiveVideoStreamDelegate(sessionConnection.GetLiveVideoStream);
			IAsyncResult result=null;
			try
			{
				result = asyncGetLiveVideoStreamCall.BeginInvoke (camera, callback, asyncState);	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			return result;
		}

		public virtual ISpvVideoStream EndGetLiveVideoStream(IAsyncResult result)
		{
			ISpvVideoStream ret = null;
			try
			{
				// Delegate BeginInvoke returns a System.Runtime.Remoting.Messaging.AsyncResult
				// whose AsyncDelegate is the delegate that was invoked. Only a result from
				// BeginGetLiveVideoStream can be passed here, and EndInvoke rethrows any exception
				// thrown by the call.
				AsyncResult asyncResult = (AsyncResult) result;
				SpvSessionConnection.GetLiveVideoStreamDelegate asyncGetLiveVideoStreamCall = (SpvSessionConnection.GetLiveVideoStreamDelegate)asyncResult.AsyncDelegate;
				ret = asyncGetLiveVideoStreamCall.EndInvoke(result);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			return ret;
		}

		/// <summary>
		/// Blocks the caller until the operation completes. Each pass waits up to 100 ms on the
		/// wait handle between two SleepCurrentThread calls and stops when either IsCompleted or
		/// the handle reports completion.
		/// </summary>
		private void  WaitAsyncOperation (IAsyncResult result)
		{
			//	Ensure the asynchronous operation has been signalled completed.
			while (result.IsCompleted == false)
			{
				Framework.FxFramework.SleepCurrentThread ();
				if (result.AsyncWaitHandle.WaitOne (100, false))
					break;
			
				Framework.FxFramework.SleepCurrentThread ();
			}
		}

		/// <summary>
		/// A cache hit returns immediately. A miss makes a blocking call: BeginInvoke, then
		/// WaitAsyncOperation, then EndInvoke. Failures are reported with the flag true and
		/// rethrown, and nothing is cached for that unit.
		/// </summary>
		public SpvPermissionsInfo GetPermission(FxReference unit, bool isGroup)
		{
			SpvPermissionsInfo info = null;
			if(permissions.ContainsKey(unit))
			{
				info = permissions[unit];
			}
			else
			{
				SpvSessionConnection.GetPermissionsDelegate getPermissionsCall = new SpvSessionConnection.GetPermissionsDelegate(sessionConnection.GetPermissions);
				try
				{
					IAsyncResult result = getPermissionsCall.BeginInvoke(unit, isGroup, null, null);
					WaitAsyncOperation (result);
					info = getPermissionsCall.EndInvoke(result);
					// The key is checked again because an entry may have been added while this
					// call waited, and Dictionary.Add throws ArgumentException on a duplicate key.
					if(permissions.ContainsKey(unit))
						permissions[unit] = info;
					else
						permissions.Add(unit, info);
				}
				catch(Exception exception)
				{
					if (ConnectionErrorOccurred != null) 
						ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, true));
					throw exception;
				}
			}

			return info;
		}

		/// <summary>
		/// Answers from cached or fetched permissions. For example, if level A maps to {T1}, then
		/// asking A with T2 gives false, and asking a level with no entry also gives false.
		/// </summary>
		public bool IsAllowedRemoteTask(SpvVirtualUnit unit, SpvUserLevel userLevel, SpvAllowedTask task)
		{
			bool allowed = false;
            // The group flag passed to GetPermission is true only when the unit is an
            // SpvUnitGroup.
            SpvPermissionsInfo info = this.GetPermission(unit,(unit as SpvUnitGroup != null));
			if(info != null && info.Permissions != null)
			{
				if(info.Permissions.ContainsKey(userLevel) && info.Permissions[userLevel].Contains(task))
					allowed = true;
			}
			else
			{
				// With no permission info, or info whose Permissions is null, every task is
				// allowed.
				allowed = true;
			}

			return allowed;
		}

		/// <summary>
		/// Same cache-or-blocking-fetch pattern as GetPermission. Failures are reported with the
		/// flag true and leave the cache unchanged.
		/// </summary>
		public string GetSessionID(FxReference unit)
		{
			string sessionID = null;
			if(sessionIDs.ContainsKey(unit))
			{
				sessionID = sessionIDs[unit];
			}
			else
			{
				SpvSessionConnection.GetSessionIDDelegate getSessionIDCall = new SpvSessionConnection.GetSessionIDDelegate(this.sessionConnection.GetSessionID);
				try
				{
					IAsyncResult result = getSessionIDCall.BeginInvoke(unit, null, null);
					WaitAsyncOperation (result);
					sessionID = getSessionIDCall.EndInvoke(result);
					if(sessionIDs.ContainsKey(unit))
						sessionIDs[unit] = sessionID;
					else
						sessionIDs.Add(unit, sessionID);
				}
				catch(Exception exception)
				{
					if (ConnectionErrorOccurred != null) 
						ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, true));
					throw exception;
				}
			}

			return sessionID;
		}


		/// <summary>
		/// Non-blocking form of the session-ID fetch. It does not read or fill the sessionIDs
		/// cache.
		/// </summary>
		public virtual IAsyncResult BeginGetSessionID(FxReference unit, AsyncCallback callback, object asyncState)
		{
			SpvSessionConnection.GetSessionIDDelegate asyncGetSessionIDCall = new SpvSessionConnection.GetSessionIDDelegate(this.sessionConnection.GetSessionID);
			IAsyncResult result=null;
			try
			{
				result = asyncGetSessionIDCall.BeginInvoke (unit, callback, asyncState);	
                // Registers the raw delegate result with the framework's request check, together
                // with a message key. EndGetSessionID removes it again.
                FxFramework.Client.AddRequestCheck(result, "!strMessageWaitingForServerGetUnitConnection");
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, true));
				throw exception;
			}
			return result;
		}

		/// <summary>
		/// Recovers the delegate from AsyncResult, as EndGetLiveVideoStream does. The string.Empty
		/// initial value is never returned, because failure rethrows.
		/// </summary>
		public virtual string EndGetSessionID(IAsyncResult result)
		{
			string ret = string.Empty;
			try
			{
				AsyncResult asyncResult = (AsyncResult) result;
				SpvSessionConnection.GetSessionIDDelegate asyncGetSessionIDCall = (SpvSessionConnection.GetSessionIDDelegate)asyncResult.AsyncDelegate;
				ret = asyncGetSessionIDCall.EndInvoke(result);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, true));
				throw exception;
			}
			finally
			{
                // Removal is in the finally block, so the framework check is cleared even when
                // EndInvoke throws.
                FxFramework.Client.RemoveRequestCheck(result);
			}
			return ret;
		}

		/// <summary>
		/// Delegate-based like the live stream. The six request arguments are passed to the session
		/// unchanged, and the result is registered with the framework request check under its own
		/// message key.
		/// </summary>
		public virtual IAsyncResult BeginGetRecordedVideoStream(SpvCamera camera, SpvRecordedVideoType sequenceType, DateTime dateTime, short rangeStart,
			short rangeEnd, short keyFramesOnly, AsyncCallback callback, object asyncState)
		{
			SpvSessionConnection.GetRecordedVideoStreamDelegate asyncGetRecordedVideoStreamCall = new SpvSessionConnection.GetRecordedVideoStreamDelegate(sessionConnection.GetRecordedVideoStream);
			IAsyncResult result=null;
			try
			{
				result = asyncGetRecordedVideoStreamCall.BeginInvoke (camera, sequenceType, dateTime, rangeStart, rangeEnd, keyFramesOnly, callback, asyncState);
                FxFramework.Client.AddRequestCheck(result, "!strMessageWaitingForServerGetRecVideo");
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			return result;
		}

		public virtual ISpvVideoStream EndGetRecordedVideoStream(IAsyncResult result)
		{
			ISpvVideoStream ret = null;
			try
			{
				AsyncResult asyncResult = (AsyncResult) result;
				SpvSessionConnection.GetRecordedVideoStreamDelegate asyncGetRecordedVideoStreamCall = (SpvSessionConnection.GetRecordedVideoStreamDelegate)asyncResult.AsyncDelegate;
				ret = asyncGetRecordedVideoStreamCall.EndInvoke(result);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
			return ret;
		}

		/// <summary>
		/// Builds the wrapper state, stores the caller's callback and state in it, and starts the
		/// session call. The caller gets the wrapper back and must pass it to
		/// EndUpdateReferenceImage.
		/// </summary>
		public virtual IAsyncResult BeginUpdateReferenceImage(FxReference refCamera, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncRefImageState asyncRefState = new AsyncRefImageState();
				asyncRefState.userCallback = callback;
				asyncRefState.userState = asyncState;
				asyncRefState.Sponsor = this;
				// The session completes into the wrapper's AsyncCallback with the wrapper as
				// state; the caller's own callback is held only in userCallback.
				asyncRefState.asyncResult = sessionConnection.BeginUpdateReferenceImage (refCamera,
					asyncRefState.AsyncCallback, asyncRefState);
				// The inner session result, not the wrapper, goes into this object's requests
				// list, where the timer watches it for completion or a remoting exception.
				AddRequestCheck(asyncRefState.asyncResult);
				return asyncRefState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		/// <summary>
		/// Casts back to the wrapper and ends the inner session call with it. Any failure,
		/// including a wrong result type, is reported with the flag false and rethrown.
		/// </summary>
		public virtual void EndUpdateReferenceImage(IAsyncResult result)
		{
			try
			{
				AsyncRefImageState asyncRefState = (AsyncRefImageState) result;
				sessionConnection.EndUpdateReferenceImage (asyncRefState.asyncResult);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                // Clears any framework-level check for the wrapper. The entry in the local
                // requests list is dropped by the timer once the inner result completes.
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Same wrapper pattern as the reference-image request, with the machine name passed to the
		/// session unchanged.
		/// </summary>
		public virtual IAsyncResult BeginChangeOutputState(FxReference output, string machineName, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncChangeOutputState asyncChangeOutputState = new AsyncChangeOutputState();
				asyncChangeOutputState.userCallback = callback;
				asyncChangeOutputState.userState = asyncState;
				asyncChangeOutputState.Sponsor = this;
				asyncChangeOutputState.asyncResult = sessionConnection.BeginChangeOutputState (output, machineName,
					asyncChangeOutputState.AsyncCallback, asyncChangeOutputState);
				AddRequestCheck(asyncChangeOutputState.asyncResult);
				return asyncChangeOutputState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual void EndChangeOutputState(IAsyncResult result)
		{
			try
			{
				AsyncChangeOutputState asyncChangeOutputState = (AsyncChangeOutputState) result;
				sessionConnection.EndChangeOutputState (asyncChangeOutputState.asyncResult);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Wrapper-pattern request for one day's recorded-video data. The year, month and day are
		/// forwarded unchecked, and the result comes back from EndGetIntervalList as
		/// SpvRecordedVideoDayData.
		/// </summary>
		public virtual IAsyncResult BeginGetIntervalList(int year, int month, int day, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetIntervalListState asyncGetIntervalListState = new AsyncGetIntervalListState();
				asyncGetIntervalListState.userCallback = callback;
				asyncGetIntervalListState.userState = asyncState;
				asyncGetIntervalListState.Sponsor = this;
				asyncGetIntervalListState.asyncResult = sessionConnection.BeginGetIntervalList (year, month, day,
					asyncGetIntervalListState.AsyncCallback, asyncGetIntervalListState);
				AddRequestCheck(asyncGetIntervalListState.asyncResult);
				return asyncGetIntervalListState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		/// <summary>
		/// Returns the session's day data as given, including null; the cast requires the wrapper
		/// from BeginGetIntervalList.
		/// </summary>
		public virtual SpvRecordedVideoDayData EndGetIntervalList(IAsyncResult result)
		{
			SpvRecordedVideoDayData recordedVideoDayData = null;
			try
			{
				AsyncGetIntervalListState asyncGetIntervalListState = (AsyncGetIntervalListState) result;
				recordedVideoDayData = sessionConnection.EndGetIntervalList (asyncGetIntervalListState.asyncResult);
				return recordedVideoDayData;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Month-level counterpart of the interval list: only year and month are sent, and
		/// EndGetDayList returns SpvRecordedVideoMonthData.
		/// </summary>
		public virtual IAsyncResult BeginGetDayList(int year, int month, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetDayListState asyncGetDayListState = new AsyncGetDayListState();
				asyncGetDayListState.userCallback = callback;
				asyncGetDayListState.userState = asyncState;
				asyncGetDayListState.Sponsor = this;
				asyncGetDayListState.asyncResult = sessionConnection.BeginGetDayList (year, month,
					asyncGetDayListState.AsyncCallback, asyncGetDayListState);
				AddRequestCheck(asyncGetDayListState.asyncResult);
				return asyncGetDayListState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual SpvRecordedVideoMonthData EndGetDayList(IAsyncResult result)
		{
			SpvRecordedVideoMonthData recordedVideoMonthData = null;
			try
			{
				AsyncGetDayListState asyncGetDayListState = (AsyncGetDayListState) result;
				recordedVideoMonthData = sessionConnection.EndGetDayList (asyncGetDayListState.asyncResult);
				return recordedVideoMonthData;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Wrapper-pattern request with no arguments; the result comes back as
		/// SpvRecordedVideoEndPoints from EndGetEndPoints.
		/// </summary>
		public virtual IAsyncResult BeginGetEndPoints(AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetEndPointsState asyncGetEndPointsState = new AsyncGetEndPointsState();
				asyncGetEndPointsState.userCallback = callback;
				asyncGetEndPointsState.userState = asyncState;
				asyncGetEndPointsState.Sponsor = this;
				asyncGetEndPointsState.asyncResult = sessionConnection.BeginGetEndPoints (asyncGetEndPointsState.AsyncCallback, asyncGetEndPointsState);
				AddRequestCheck(asyncGetEndPointsState.asyncResult);
				return asyncGetEndPointsState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual SpvRecordedVideoEndPoints EndGetEndPoints(IAsyncResult result)
		{
			SpvRecordedVideoEndPoints recordedVideoEndPoints = null;
			try
			{
				AsyncGetEndPointsState asyncGetEndPointsState = (AsyncGetEndPointsState) result;
				recordedVideoEndPoints = sessionConnection.EndGetEndPoints (asyncGetEndPointsState.asyncResult);
				return recordedVideoEndPoints;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Synchronous pass-through that returns nothing. Errors are reported with the flag false
		/// and rethrown.
		/// </summary>
		public void GetCamerasInfo()
		{
			try
			{
				SessionConnection.GetCamerasInfo ();
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		/// <summary>
		/// Wrapper-pattern request for one camera's dome information, ended by EndGetDomeInfo.
		/// </summary>
		public virtual IAsyncResult BeginGetDomeInfo(FxReference camera, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetDomeInfoState asyncGetDomeInfoState = new AsyncGetDomeInfoState();
				asyncGetDomeInfoState.userCallback = callback;
				asyncGetDomeInfoState.userState = asyncState;
				asyncGetDomeInfoState.Sponsor = this;
				asyncGetDomeInfoState.asyncResult = sessionConnection.BeginGetDomeInfo (camera,
					asyncGetDomeInfoState.AsyncCallback, asyncGetDomeInfoState);
				AddRequestCheck(asyncGetDomeInfoState.asyncResult);
				return asyncGetDomeInfoState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual SpvDomeInfo EndGetDomeInfo(IAsyncResult result)
		{
			SpvDomeInfo domeInfo = null;
			try
			{
				AsyncGetDomeInfoState asyncGetDomeInfoState = (AsyncGetDomeInfoState) result;
				domeInfo = sessionConnection.EndGetDomeInfo (asyncGetDomeInfoState.asyncResult);
				return domeInfo;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Asynchronous form of SendDomeAction. The action, its integer parameter and the camera
		/// are forwarded unchanged.
		/// </summary>
		public virtual IAsyncResult BeginSendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncSendDomeActionState asyncSendDomeActionState = new AsyncSendDomeActionState();
				asyncSendDomeActionState.userCallback = callback;
				asyncSendDomeActionState.userState = asyncState;
				asyncSendDomeActionState.Sponsor = this;
				asyncSendDomeActionState.asyncResult = sessionConnection.BeginSendDomeAction (domeAction, param, selectedCamera,
					asyncSendDomeActionState.AsyncCallback, asyncSendDomeActionState);
				AddRequestCheck(asyncSendDomeActionState.asyncResult);
				return asyncSendDomeActionState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual void EndSendDomeAction(IAsyncResult result)
		{
			try
			{
				AsyncSendDomeActionState asyncSendDomeActionState = (AsyncSendDomeActionState) result;
				sessionConnection.EndSendDomeAction (asyncSendDomeActionState.asyncResult);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Blocking form of the dome action. It is not registered in any request list.
		/// </summary>
		public virtual void SendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera)
		{
			try
			{
				SessionConnection.SendDomeAction (domeAction, param, selectedCamera);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		/// <summary>
		/// Unlike the other wrapper requests, no Sponsor is set, and the inner result goes to the
		/// framework's request check with a message key instead of this object's timer-polled list.
		/// </summary>
		public virtual IAsyncResult BeginGetPresetsNames(AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetPresetsNamesState asyncGetPresetsNamesState = new AsyncGetPresetsNamesState();
				asyncGetPresetsNamesState.userCallback = callback;
				asyncGetPresetsNamesState.userState = asyncState;
				asyncGetPresetsNamesState.asyncResult = sessionConnection.BeginGetPresetsNames (asyncGetPresetsNamesState.AsyncCallback, asyncGetPresetsNamesState);
                FxFramework.Client.AddRequestCheck(asyncGetPresetsNamesState.asyncResult, "!strMessageWaitingForServerGetPresets");
				return asyncGetPresetsNamesState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual ArrayList EndGetPresetsNames(IAsyncResult result)
		{
			ArrayList presets = null;
			try
			{
				AsyncGetPresetsNamesState asyncGetPresetsNamesState = (AsyncGetPresetsNamesState) result;
				presets =sessionConnection.EndGetPresetsNames (asyncGetPresetsNamesState.asyncResult);
				return presets;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}


		/// <summary>
		/// Wrapper-pattern request for one unit's trace log from startTime on. EndGetVSTracesLog
		/// returns nothing to the caller.
		/// </summary>
		public virtual IAsyncResult BeginGetVSTracesLog(FxReference unit, DateTime startTime, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetVSTracesLogState asyncGetVSTracesLogState = new AsyncGetVSTracesLogState();
				asyncGetVSTracesLogState.userCallback = callback;
				asyncGetVSTracesLogState.userState = asyncState;
				asyncGetVSTracesLogState.Sponsor = this;
				asyncGetVSTracesLogState.asyncResult = sessionConnection.BeginGetVSTracesLog (unit, startTime,
					asyncGetVSTracesLogState.AsyncCallback, asyncGetVSTracesLogState);
				AddRequestCheck(asyncGetVSTracesLogState.asyncResult);
				return asyncGetVSTracesLogState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual void EndGetVSTracesLog(IAsyncResult result)
		{
			try
			{
				AsyncGetVSTracesLogState asyncGetVSTracesLogState = (AsyncGetVSTracesLogState) result;
				sessionConnection.EndGetVSTracesLog (asyncGetVSTracesLogState.asyncResult);
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}


		/// <summary>
		/// Wrapper-pattern request with no arguments. EndGetVersion returns the session's Version
		/// object.
		/// </summary>
		public virtual IAsyncResult BeginGetVersion(AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetVersionState asyncGetVersionState = new AsyncGetVersionState();
				asyncGetVersionState.userCallback = callback;
				asyncGetVersionState.userState = asyncState;
				asyncGetVersionState.Sponsor = this;
				asyncGetVersionState.asyncResult = sessionConnection.BeginGetVersion(asyncGetVersionState.AsyncCallback, asyncGetVersionState);
				AddRequestCheck(asyncGetVersionState.asyncResult);
				return asyncGetVersionState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual Version EndGetVersion(IAsyncResult result)
		{
			Version version = null;
			try
			{
				AsyncGetVersionState asyncGetVersionState = (AsyncGetVersionState) result;
				version = sessionConnection.EndGetVersion (asyncGetVersionState.asyncResult);
				return version;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Wrapper-pattern request that also forwards a quality level, a camera and a
		/// two-dimensional boolean grid. The grid is passed as is, and its dimensions are not
		/// checked here.
		/// </summary>
		public virtual IAsyncResult BeginGetVMDRecordedVideoData(int year, int month, int day, SpvVmdQuality quality, FxReference refCamera, bool[,] points, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetVMDRecordedVideoDataState asyncGetVMDRecordedVideoDataState = new AsyncGetVMDRecordedVideoDataState();
				asyncGetVMDRecordedVideoDataState.userCallback = callback;
				asyncGetVMDRecordedVideoDataState.userState = asyncState;
				asyncGetVMDRecordedVideoDataState.Sponsor = this;
				asyncGetVMDRecordedVideoDataState.asyncResult = sessionConnection.BeginGetVMDRecordedVideoData (year, month, day, quality, refCamera, points,
					asyncGetVMDRecordedVideoDataState.AsyncCallback, asyncGetVMDRecordedVideoDataState);
				AddRequestCheck(asyncGetVMDRecordedVideoDataState.asyncResult);
				return asyncGetVMDRecordedVideoDataState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual SpvVMDRecordedVideo EndGetVMDRecordedVideoData(IAsyncResult result)
		{
			SpvVMDRecordedVideo vmdRecordedVideo = null;
			try
			{
				AsyncGetVMDRecordedVideoDataState asyncGetVMDRecordedVideoDataState = (AsyncGetVMDRecordedVideoDataState) result;
				vmdRecordedVideo = sessionConnection.EndGetVMDRecordedVideoData (asyncGetVMDRecordedVideoDataState.asyncResult);
				return vmdRecordedVideo;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Wrapper-pattern request for one camera's event timestamps on one day, ended by
		/// EndGetEventTimeStamps.
		/// </summary>
		public virtual IAsyncResult BeginGetEventTimeStamps(int year, int month, int day, FxReference refCamera, AsyncCallback callback, object asyncState)
		{
			try
			{
				AsyncGetEventTimeStampsState asyncGetEventTimeStampsState = new AsyncGetEventTimeStampsState();
				asyncGetEventTimeStampsState.userCallback = callback;
				asyncGetEventTimeStampsState.userState = asyncState;
				asyncGetEventTimeStampsState.Sponsor = this;
				asyncGetEventTimeStampsState.asyncResult = sessionConnection.BeginGetEventTimeStamps (year, month, day, refCamera,
					asyncGetEventTimeStampsState.AsyncCallback, asyncGetEventTimeStampsState);
				AddRequestCheck(asyncGetEventTimeStampsState.asyncResult);
				return asyncGetEventTimeStampsState ;	
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
		}

		public virtual SpvEventTimeStamp EndGetEventTimeStamps(IAsyncResult result)
		{
			SpvEventTimeStamp eventTimeStamps = null;
			try
			{
				AsyncGetEventTimeStampsState asyncGetEventTimeStampsState = (AsyncGetEventTimeStampsState) result;
				eventTimeStamps = sessionConnection.EndGetEventTimeStamps (asyncGetEventTimeStampsState.asyncResult);
				return eventTimeStamps;
			}
			catch(Exception exception)
			{
				if (ConnectionErrorOccurred != null) 
					ConnectionErrorOccurred.Invoke(this, new SpvConnectionErrorEventArgs(exception, false));
				throw exception;
			}
			finally
			{
                FxFramework.Client.RemoveRequestCheck(result);
			}
		}

		/// <summary>
		/// Returning null gives this object an unlimited remoting lifetime, so its proxies held by
		/// the session do not expire.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Created empty on first access and never filled or cleared by this class; callers own its
		/// contents.
		/// </summary>
		private Hashtable calibrationCamera;
		public Hashtable CalibrationCamera 
		{
			get
			{
				if(calibrationCamera == null)
				{
					calibrationCamera = new Hashtable();
				}
				return calibrationCamera ;
			}
		}

		/// <summary>
		/// Created in the constructor and disposed in Dispose.
		/// </summary>
		private Timer checkTimer = null;
		/// <summary>
		/// Public entry to the timer-polled list. Any IAsyncResult can be added, and the timer
		/// removes it once IsCompleted is true.
		/// </summary>
		public void AddRequestCheck(IAsyncResult result)
		{
			SpvAsyncRequestControl checkControl = new SpvAsyncRequestControl();
			checkControl.AsyncResult = result;			
			this.requests.Add(checkControl);
		}

		/// <summary>
		/// Touched by AddRequestCheck and the timer handler, both of which run on the thread that
		/// created this object in the shown flows.
		/// </summary>
		private ArrayList requests = new ArrayList();

		/// <summary>
		/// Runs once a second. Each pending request is checked for a remoting failure and then for
		/// completion.
		/// </summary>
		private void checkTimer_Tick(object sender, EventArgs e)
		{
			if(requests.Count > 0)
			{
				// Iterates over a copy, because removing from an ArrayList while enumerating it
				// makes the enumerator throw InvalidOperationException.
				ArrayList currentRequest = (ArrayList)this.requests.Clone();
				foreach(SpvAsyncRequestControl request in currentRequest)
				{
					FxAsyncStateMarshall state = null;
					System.Runtime.Remoting.RemotingException ex = null;
					try
					{
						state = request.AsyncResult as FxAsyncStateMarshall;
						// Only results that are FxAsyncStateMarshall carry an Exception. A
						// RemotingException there disposes the whole connection, and later entries
						// in the copy are still visited.
						if(state != null && state.Exception != null)
						{
							ex = state.Exception as System.Runtime.Remoting.RemotingException;
							if(ex != null)
							{
								this.Dispose();//disconnect if server is null
							}
						}
						// Completed requests leave the list whether they succeeded or failed.
						if(request.AsyncResult.IsCompleted)
						{
							requests.Remove(request);
						}
					}
					catch(Exception)
					{
						// If reading the request threw after its state was obtained, the remoting
						// check is repeated and the entry is removed. If the state was never
						// obtained, the entry stays and is checked again on the next tick.
						if(request != null && state != null)
						{
							ex = state.Exception as System.Runtime.Remoting.RemotingException;
							if(ex != null)
							{
								this.Dispose();//disconnect if server is null
							}
							requests.Remove(request);
						}
					}
				}
			}
		}
	}

}
