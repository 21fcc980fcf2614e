/*
 * Client-side controller that forwards supervisor requests to the SpvSession held in
 * FxFramework.Framework.FrameworkSession, casting it again on each call. Connections are made
 * asynchronously through BeginConnect and EndConnect. EndConnect stores each resulting
 * SpvClientConnection in a table keyed by unit reference, and the entry is removed when that
 * connection raises Disposed; GetUnitConnection and IsUnitConnected search that table, including
 * unit groups. FrameworkTick uploads supervisor information at most once per 24 hours and checks
 * the remoting lease and the session; on failure it warns the user, flags a restart and closes the
 * windows. Most other methods are thin wrappers that pass a unit, the root's selected IP address
 * and the current user name to session calls.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;
using System.Net.Sockets;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Security;
using CymeNix.Framework.Objects;

using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;

namespace CymeNix.Supervisor
{
	public class SpvClient : FxClient
	{
		/// <summary>
		/// Refreshed and uploaded from FrameworkTick.
		/// </summary>
		SpvSupervisorInfo supervisorInfo;
		bool vavSoundOff;
		/// <summary>
		/// Starts at MaxValue, so Now minus it is negative and FrameworkTick uploads nothing until
		/// RootObjectCreated sets it to MinValue.
		/// </summary>
		DateTime lastInfoSended=DateTime.MaxValue;
		/// <summary>
		/// Maps an FxReference of a single unit or a unit group to its SpvClientConnection;
		/// EndConnect fills it and connection_Disposed empties it.
		/// </summary>
		Hashtable connections=new Hashtable();

		string applicationName="Supervisor VS";
		string applicationDescription="Supervisor VS";

		public SpvClient(IFxUIManager uiManager,Type splashWindowType,string applicationName,string applicationDescription,string distributorName,bool installMode,string licenseOwner,bool vavSoundOff,int vavWorkOption) :
			base(typeof(SpvTranslator),uiManager,splashWindowType,applicationName,applicationDescription,distributorName,installMode,licenseOwner) 
		{
			this.vavSoundOff=vavSoundOff;
			this.VAVWorkOption=vavWorkOption;
			// Both ports are read as text from the sound settings, and 7078 and 5060 are passed as
			// the default values.
			this.AudioRTPPort=FxStringOperation.ConvertStringToInt(FxFramework.Client.GetSoundSettings("rtp","audio_rtp_port","7078"),7078);
			this.AudioSIPPort=FxStringOperation.ConvertStringToInt(FxFramework.Client.GetSoundSettings("sip","sip_port","5060"),5060);
			supervisorInfo=new SpvSupervisorInfo(false);
		}

		/// <summary>
		/// With MinValue stored, the next FrameworkTick sees far more than 24 hours elapsed and
		/// uploads the supervisor information on that tick.
		/// </summary>
		public void RootObjectCreated()
		{
			// Forcing to update the supervisor information
			lastInfoSended=DateTime.MinValue;
		}

		public bool VAVSoundOff
		{
			get {return this.vavSoundOff;}
			set
			{
				// Persists only on change: it reads the startup config, stores the flag as "1" or
				// "0", and writes the config back.
				if (this.vavSoundOff!=value)
				{
					this.vavSoundOff=value;
					FxStartupManager manager=new FxStartupManager();
					FxStartupSettings startSettings;
					startSettings=manager.ReadFromStartupConfig();
					startSettings.VAVSoundOff=vavSoundOff==true?"1":"0";
					manager.WriteToStartupConfig(startSettings);
				}
			}
		}
		#region "VAV"
		public void ForceToCheckPendingVAVs()
		{
			// Any failure here is swallowed, including a session that is not an SpvSession, so the
			// caller gets no sign that the check did not run.
			try
			{
				SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
				s.ForceToCheckPendingVAVs();
			}
			catch (Exception)
			{}
		}
		#endregion
		#region "Connections management"

		/// <summary>
		/// Starts SpvSession.Connect on a thread-pool delegate; the result must be passed to
		/// EndConnect, which uses the unit stored as its async state.
		/// </summary>
		public IAsyncResult BeginConnect(FxReference unit,string address,int updateInterval,bool sound,bool useDefaultPwd,AsyncCallback callback,object asyncState)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			SpvSession.ConnectDelegate d=new SpvSession.ConnectDelegate(s.Connect);
			IAsyncResult result=null;
			try
			{
				// The unit itself is passed as the async state, so EndConnect can read it back and
				// use it as the table key.
				result=d.BeginInvoke(unit,address,updateInterval,sound,useDefaultPwd,callback,unit);
				FxFramework.Client.AddRequestCheck(result,"!strMessageWaitingForServerGetUnitConnection");
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return result;
		}
		/// <summary>
		/// Finishes a BeginConnect call. A non-null session connection is wrapped in an
		/// SpvClientConnection, subscribed for Disposed and added to the table under its unit; a
		/// null connection adds nothing and returns null.
		/// </summary>
		public SpvClientConnection EndConnect(IAsyncResult result)
		{
			// Trace
			if (FxFramework.Traces.TraceConnections)
			{
				// AsyncState is the FxReference that BeginConnect stored.
				FxReference r=result.AsyncState as FxReference;
				FxDBObject obj=r.GetDBObject();
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"INIT SpvClient.EndConnect: "+(obj!=null?obj.Name:"")+"");
			}
			// Trace

			SpvClientConnection clientConnection=null;
			SpvSessionConnection connection=null;
			try
			{
				// The cast only works for results produced by a delegate's BeginInvoke, whose
				// AsyncResult exposes the delegate needed for EndInvoke.
				System.Runtime.Remoting.Messaging.AsyncResult aresult=(System.Runtime.Remoting.Messaging.AsyncResult)result;
				SpvSession.ConnectDelegate d=(SpvSession.ConnectDelegate)aresult.AsyncDelegate;
				// EndInvoke waits for Connect to finish and rethrows any exception it raised.
				connection=d.EndInvoke(result);
				if (connection!=null)
				{
					clientConnection=new SpvClientConnection(connection,(FxReference)result.AsyncState);
					clientConnection.Disposed+=new EventHandler(connection_Disposed);
					// Hashtable.Add throws ArgumentException if this unit already has an entry;
					// the catch then disposes the new session connection before rethrowing.
					connections.Add((FxReference)result.AsyncState,clientConnection);
				}
			}
			catch (Exception ex)
			{
				if (connection!=null)
					connection.Dispose();
				throw ex;
			}
			// Trace
			if (FxFramework.Traces.TraceConnections)
			{
				TraceConnections(result.AsyncState as FxReference);
				FxReference r=result.AsyncState as FxReference;
				FxDBObject obj=r.GetDBObject();
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"END SpvClient.EndConnect: "+(obj!=null?obj.Name:"")+"");
			}
			// Trace
			return clientConnection;
		}
		/// <summary>
		/// Writes the number of stored connections and, for each one, the unit name and connection
		/// state; a non-null unit is only the condition for writing.
		/// </summary>
		private void TraceConnections(FxReference unit)
		{
			if (FxFramework.Traces.TraceConnections && unit!=null)
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"SpvClient -> Number of saved connections: "+this.connections.Count);
				foreach (FxReference r in this.connections.Keys)
				{
					FxDBObject obj=r.GetDBObject();
					SpvClientConnection sessionConn=(SpvClientConnection)this.connections[r];
					if (sessionConn==null)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"SpvClient -> Unit: "+(obj!=null?obj.Name:"")+". CONNECTION IS NULL");
					}
					else
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"SpvClient -> Unit: "+
							(obj!=null?obj.Name:"")+
							". state: "+sessionConn.State);
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes first, then removes the entry keyed by the connection's Unit, so later
		/// lookups for that unit return null.
		/// </summary>
		private void connection_Disposed(object sender, EventArgs e)
		{
			SpvClientConnection c=(SpvClientConnection)sender;
			c.Disposed-=new EventHandler(connection_Disposed);
			this.connections.Remove(c.Unit);
			if (FxFramework.Traces.TraceConnections)
			{
				if (c.Unit!=null)
				{
					FxDBObject obj=c.Unit.GetDBObject();
					Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"SpvClient.connection_Disposed remove connection: "+(obj!=null?obj.Name:"")+"");
				}
				else
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceConnections,"SpvClient.connection_Disposed remove connection: UNIT IS NULL");
				}
				TraceConnections(c.Unit);
			}
		}

		public bool IsUnitConnected(FxReference unit)
		{
			return (GetUnitConnection(unit)!=null);
		}
		/// <summary>
		/// Scans every stored entry. A single-unit key matches when its full object equals unit. A
		/// group key matches when unit is among the group's selected units. If unit's database
		/// object is marked Deleted, that group match gives null and the scan moves on to the next
		/// key. The first match ends the scan; a null unit or no match returns null.
		/// </summary>
		public SpvClientConnection GetUnitConnection(FxReference unit)
		{	
			SpvClientConnection connection=null;
			if (unit!=null)
			{
				foreach (DictionaryEntry pair in this.connections)
				{
					FxReference r=(FxReference)pair.Key;
					if (r.GetFullObject() is SpvSingleUnit)
					{
						if (r.GetFullObject().Equals(unit))
							connection=(SpvClientConnection)pair.Value;
					}
					else if (r.GetFullObject() is SpvUnitGroup)
					{
						SpvUnitGroup group=(SpvUnitGroup)r.GetFullObject();
						FxCollection units=group.SelectedUnits;
						// The selected units are loaded before HaveObjects and the loop read them.
						units.GetObjects();
						if (units.HaveObjects())
						{
							foreach (SpvSingleUnit sUnit in units.Objects)
							{
								if (sUnit.Equals(unit))
								{
									FxDBObject obj=unit.GetDBObject();
									if (obj.State!=FxObjectState.Deleted)
									{
										connection=(SpvClientConnection)pair.Value;
										break;
									}
									else
									{
										connection=null;
										break;
									}
								}
							}
						}
					}
					if (connection!=null)
						break;
				}
			}
			return connection;
		}
		#endregion

		#region "Cached collections"
		/// <summary>
		/// Builds one cache entry per object type, pairing a primary type with the list of types it
		/// covers, then registers them all with the base client. The VS types are resolved by name
		/// from another assembly through the reflector and paired with their Spv base type; the
		/// local types list only themselves.
		/// </summary>
		public void LoadCollectionsInCache()
		{
			List<FxCachedCollections> collections=new List<FxCachedCollections>();
			ArrayList types;
			Type type;

			// VS units
			type=FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSUnit, Supervisor.VS.Core");
			types=new ArrayList();
			types.Add(type);
			types.Add(typeof(SpvSingleUnit));
			collections.Add(new FxCachedCollections(type,types,false));

			// Connection address
			type=typeof(SpvConnectionAddress);
			types=new ArrayList();
			types.Add(type);
			collections.Add(new FxCachedCollections(type,types,false));

			// VS cameras
			type=FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSCamera, Supervisor.VS.Core");
			types=new ArrayList();
			types.Add(type);
			types.Add(typeof(SpvCamera));
			collections.Add(new FxCachedCollections(type,types,false));
			// VS inputs
			type=FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSInput, Supervisor.VS.Core");
			types=new ArrayList();
			types.Add(type);
			types.Add(typeof(SpvBinaryInput));
			collections.Add(new FxCachedCollections(type,types,false));
			// VS outputs
			type=FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSOutput, Supervisor.VS.Core");
			types=new ArrayList();
			types.Add(type);
			types.Add(typeof(SpvBinaryOutput));
			collections.Add(new FxCachedCollections(type,types,false));
			// Patrols
			type=typeof(SpvPatrol);
			types=new ArrayList();
			types.Add(type);
			collections.Add(new FxCachedCollections(type,types,false));
			// Download cameras
			type=typeof(SpvDownloadCamera);
			types=new ArrayList();
			types.Add(type);
			collections.Add(new FxCachedCollections(type,types,false));
			// VSU security groups
			type=typeof(SpvVirtualUnitSecurityGroup);
			types=new ArrayList();
			types.Add(type);
			collections.Add(new FxCachedCollections(type,types,false));

			// Eight entries have been added by this point, so this call is always made.
			if (collections.Count>0)
				this.AddCachedCollections(collections);
		}
		#endregion
		#region "Supervisor"
		protected override void FrameworkTick()
		{
			// Example: with lastInfoSended at MinValue the difference exceeds 24 hours, so the
			// upload runs and the timestamp moves to now; the next upload then waits until 24
			// hours have passed.
			if ((DateTime.Now-this.lastInfoSended).TotalHours>=24)
			{
				this.lastInfoSended=DateTime.Now;
				this.supervisorInfo.RefreshSupervisorInfo();
				this.supervisorInfo.UploadSupervisorInfo();
			}
			// Control proper session closure for client
			try
			{
				// Control Lease expiration
				if (FxFramework.IsClient)
				{
					// Only on the client side: reads the remoting lease of the session object, and
					// a lease in the Expired state closes the client with key 1.
					System.Runtime.Remoting.Lifetime.ILease clientLease=(System.Runtime.Remoting.Lifetime.ILease)RemotingServices.GetLifetimeService((MarshalByRefObject)this.FrameworkSession);
					if (clientLease!=null && clientLease.CurrentState==System.Runtime.Remoting.Lifetime.LeaseState.Expired)
					{
						CloseClient(1,null);
					}
				}
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				CloseClient(2,ex);
			}
			catch (System.Runtime.Remoting.RemotingException ex)
			{
				CloseClient(3,ex);
			}
			catch
			{}

			// Control Session Manually Closed
			try
			{
				// Control Session Closed
				FxSession session=FxFramework.Framework.FrameworkSession;
				// The session check runs only once a root object exists; a missing or disposed
				// session closes the client with key 4, and socket or remoting failures close it
				// with keys 5 and 6.
				if (this.RootObject!=null)
				{
					if (session==null || session.IsDisposed)
					{
						CloseClient(4,null);
					}
				}
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				CloseClient(5,ex);
			}
			catch (System.Runtime.Remoting.RemotingException ex)
			{
				CloseClient(6,ex);
			}
			catch
			{}
			// The base tick runs after both checks.
			base.FrameworkTick();
		}

		/// <summary>
		/// Traces the error key and any exception, then shows a blocking English and Spanish
		/// message whose caption carries the key. After the user dismisses it, this sets
		/// MustRestartClient and closes the root's window forms; the root is cast to SpvRoot.
		/// </summary>
		void CloseClient(int errorKey,Exception ex)
		{
			Trace.WriteLine("Error in client: "+errorKey.ToString());
			if (ex!=null)
				Trace.WriteLine("ERROR: "+ex.ToString());
			string message="The remote Supervisor Server is not answering right now. Need to restart client."+Environment.NewLine+Environment.NewLine+
				"El Supervisor Servidor remoto no contesta en este momento. Es necesario un reinicio del cliente.";
			string caption="SUPERVISOR SERVER MISSING / SUPERVISOR SERVIDOR PERDIDO ("+errorKey.ToString()+")";
			// Message to the user
			MessageBox.Show(Form.ActiveForm,message,caption);
			// Client positioned to exit
			this.MustRestartClient=true;
			((SpvRoot)this.RootObject).CloseWindowForms();
		}

		/// <summary>
		/// Returns the local field, which keeps its initial text until this setter is used; the
		/// constructor's applicationName argument goes only to the base constructor.
		/// </summary>
		public override string ApplicationName
		{
			get { return applicationName; }
			set { applicationName = value; }
		}

		public override string ApplicationDescription
		{
			get { return applicationDescription; }
			set { applicationDescription = value; }
		}
		#endregion

		#region "Login"
		/// <summary>
		/// Delegates to the root, which is cast to SpvRoot.
		/// </summary>
		public override void Logout()
		{
			((SpvRoot)this.RootObject).Logout();
		}
		#endregion
		#region "Quad"
		/// <summary>
		/// Failures in the session call are swallowed, here and in ChangeViewer.
		/// </summary>
		public void StartQuads(FxReference currentView,string ipAddress)
		{
			try
			{
				SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
				s.StartQuads(currentView,ipAddress);
			}
			catch (Exception)
			{
			}
		}
		public void ChangeViewer(FxReference viewPanel,string ipAddress)
		{
			try
			{
				SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
				s.ChangeViewer(viewPanel,ipAddress);
			}
			catch (Exception)
			{
			}
		}
		#endregion
		#region "Trace, CCL and Configuration"
		/// <summary>
		/// Requests a Log task with both dates at MinValue. The IP address is the root's selection
		/// for the unit as an SpvSingleUnit, or null when there is no root or no unit.
		/// </summary>
		public void GetTraceLogs(FxReference unit)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			s.GetTask(SpvTaskType.Log,unit,null,DateTime.MinValue,DateTime.MinValue,(this.RootObject!=null && unit!=null?((SpvRoot)this.RootObject).GetSelectedIpAddress(unit.GetFullObject() as SpvSingleUnit):null),FxFramework.Client.Identity.UserName);
		}
		public void GetConfiguration(FxReference unit)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			s.GetTask(SpvTaskType.ConfigurationReport,unit,null,DateTime.MinValue,DateTime.MinValue,(this.RootObject!=null && unit!=null?((SpvRoot)this.RootObject).GetSelectedIpAddress(unit.GetFullObject() as SpvSingleUnit):null),FxFramework.Client.Identity.UserName);
		}
		public void GetCamerasInfo(FxReference unit,DateTime date1,DateTime date2)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			// The two task flags are combined with bitwise OR into one request covering date1 to
			// date2.
			s.GetTask(SpvTaskType.Monitoring|SpvTaskType.Diagnostic,unit,null,date1,date2,(this.RootObject!=null && unit!=null?((SpvRoot)this.RootObject).GetSelectedIpAddress(unit.GetFullObject() as SpvSingleUnit):null),FxFramework.Client.Identity.UserName);
		}
		public void GetCommonInfo(FxReference unit)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			s.GetTask(SpvTaskType.Monitoring,unit,null,DateTime.MinValue,DateTime.MinValue,(this.RootObject!=null && unit!=null?((SpvRoot)this.RootObject).GetSelectedIpAddress(unit.GetFullObject() as SpvSingleUnit):null),FxFramework.Client.Identity.UserName);
		}
		public void GetRemoteVideo(FxReference unit)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			object obj=unit.GetFullObject(); // The object is obtained for being sure the unit object has been already obtained on server side
			// Unlike the other task requests, this passes null as the IP address.
			s.GetTask(SpvTaskType.VideoDownloading,unit,null,DateTime.MinValue,DateTime.MinValue,null,FxFramework.Client.Identity.UserName);
		}
		public void UploadUpgradeFile(FxReference unit, string ipAddr)
		{
			SpvSession s = (SpvSession)FxFramework.Framework.FrameworkSession;
			s.UploadUpgradeFile(unit, ipAddr);
		}
		public void CancelUpgradeFile(FxReference unit)
		{
			SpvSession s = (SpvSession)FxFramework.Framework.FrameworkSession;
			s.CancelUpgradeFile(unit);
		}
		/// <summary>
		/// Null when the base's UpdateVersionListObj is not an SpvUpdateVersionList.
		/// </summary>
		public SpvUpdateVersionList UpdateVersionList
		{
			get
			{
				return UpdateVersionListObj as SpvUpdateVersionList;
			}
		}
		public void DownloadUpgradeFile(SpvUpdateVersion version)
		{
			SpvSession s= (SpvSession)FxFramework.Framework.FrameworkSession;
			s.DownloadUpgradeFile(version);
		}
		/// <summary>
		/// Follows the same pattern as BeginConnect, but passes the caller's asyncState through
		/// unchanged; the result must go to EndDownloadUpgradeListFromDisk.
		/// </summary>
		public IAsyncResult BeginDownloadUpgradeListFromDisk(string filePath,AsyncCallback callback,object asyncState)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			SpvSession.DownloadUpgradeListFromDiskDelegate d=new SpvSession.DownloadUpgradeListFromDiskDelegate(s.DownloadUpgradeListFromDisk);
			IAsyncResult result=null;
			try
			{
				result=d.BeginInvoke(filePath,callback,asyncState);
				FxFramework.Client.AddRequestCheck(result,"!strMessageWaitingForServerGetUpgradeList");
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return result;
		}
		public void EndDownloadUpgradeListFromDisk(IAsyncResult result)
		{
			try
			{
				System.Runtime.Remoting.Messaging.AsyncResult aresult=(System.Runtime.Remoting.Messaging.AsyncResult)result;
				SpvSession.DownloadUpgradeListFromDiskDelegate d=(SpvSession.DownloadUpgradeListFromDiskDelegate)aresult.AsyncDelegate;
				// EndInvoke waits for the session call to finish and rethrows any exception it
				// raised.
				d.EndInvoke(result);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion
		#region "News"
		/// <summary>
		/// Loads every SpvNew and sets NewsUnreaded to true at the first item that is not deleted,
		/// not read, valid for the filter, and whose Identifier is not "-1 key"; an empty
		/// collection leaves it false.
		/// </summary>
		public override void CheckNewsUnreaded()
		{
			bool newsUnreaded=false;
			FxCollection newCollection=new FxCollection(typeof(SpvNew));
			newCollection.GetObjects();
			foreach (SpvNew new1 in newCollection.Objects)
			{
				if (new1.Identifier!="-1 key" && !new1.IsDeleted && !new1.IsReaded && new1.IsValidForFilter())
				{
					newsUnreaded=true;
					break;
				}
			}
			this.NewsUnreaded=newsUnreaded;
		}
		public void DownloadNewsFileNow()
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			s.DownloadNewsFileNow();
		}
		public void NotifyClientsCheckUnreadeNews()
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			s.NotifyClientsCheckUnreadeNews();
		}
		#endregion

		public override void ActionIsRequired()
		{
			// Without a root object, nothing happens.
			if (this.RootObject!=null)
				(this.RootObject as SpvRoot).ActionIsRequired();
		}
		public void AllowNewUnitName(FxReference unit)
		{
			try
			{
				SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
				s.AllowNewUnitName(unit);
			}
			catch (Exception)
			{
			}
		}
		public void ReloadTraces()
		{
			try
			{
				SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
				s.ReloadTraces();
			}
			catch (Exception)
			{
			}
		}

		
		public void SendConfiguration(FxReference unit, SpvSendConfOptions confType, FxReference template, bool useDefaultPwd)
		{
			SpvSession s=(SpvSession)FxFramework.Framework.FrameworkSession;
			// The IP address comes from the root's selection for the unit, or is null when the
			// root or the unit is missing.
			s.SendConfiguration(unit,confType,template,this.RootObject!=null && unit!=null?((SpvRoot)this.RootObject).GetSelectedIpAddress(unit.GetFullObject() as SpvSingleUnit):null,useDefaultPwd);
		}
		/// <summary>
		/// Sets the cancel flag on the open deleting form, if there is one; a missing root,
		/// configuration section or form makes this a no-op.
		/// </summary>
		public override void CancelDeleteEventObjectsByFilter()
		{
			// Canceling deleting event by filter
			if (this.RootObject!=null && ((SpvRoot)this.RootObject).LocalConfigurationSection!=null)
			{
				if (((SpvRoot)this.RootObject).LocalConfigurationSection.AdvancedSettings.DatabaseSettings.DeletingForm!=null)
				{
					((SpvRoot)this.RootObject).LocalConfigurationSection.AdvancedSettings.DatabaseSettings.DeletingForm.CancelDelete=true;
				}
			}
		}
	}
}
