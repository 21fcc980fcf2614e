#region Using directives

using System;
using System.Drawing;
using System.Data;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Management;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.IO;

using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Framework.Database;
using CymeNix.Framework.Traces;
using CymeNix.Framework.Reflection;
using Microsoft.Win32;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Configuration;
using System.Data.OleDb;
using CymeNix.Framework.Objects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;

#endregion

namespace CymeNix.Framework
{
	public class FxFramework : MarshalByRefObject, IDisposable
	{
		private static FxFramework framework = null;

		public static TimeSpan SponsorshipTimeout
		{
			get
			{
				return TimeSpan.FromSeconds(Math.Max(15, FxStringOperation.ConvertStringToDouble(ConfigurationManager.AppSettings["LeaseTime"], 15)));				
			}
		}

		public static TimeSpan InitialLeaseTime
		{
			get
			{
				return SponsorshipTimeout;
			}
		}

		public static TimeSpan RenewLeaseTime
		{
			get
			{
				return SponsorshipTimeout;
			}
		}

		private static BooleanSwitch ReadImageFilesFromDisk = new BooleanSwitch("ReadImageFilesFromDisk", null);

		private FxEncrypter	encrypter	= null;

		private FxReflector	reflector	= null;
		private FxTranslator translator	= null;

		private Form		splashWindow	= null;
		private bool		installMode		= false;		
		
		private System.Windows.Forms.Timer		frameworkTimer = new System.Windows.Forms.Timer();
		
		public static FxFramework	Framework	
		{ 
			get 
			{ 
				return FxFramework.framework;
			} 
		}

		public FxEncrypter Encrypter
		{
			get
			{
				return this.encrypter;
			}
		}
		
		public static bool IsServer
		{
			get
			{
				return FxFramework.Framework is FxServer;
			}
		}
			

		public static bool IsClient
		{
			get
			{
				return FxFramework.Framework is FxClient;
			}
		}

		public static FxServer Server
		{
			get
			{
				return (FxServer)FxFramework.Framework;
			}
		}

		public static FxClient Client
		{
			get
			{
				return (FxClient)FxFramework.Framework;
			}
		}

		public	FxReflector		Reflector 
		{ 
			get 
			{ 
				return this.reflector;
			}
			set 
			{ 
				reflector = value;
			}
		}

		public	FxTranslator		Translator 
		{ 
			get 
			{ 
				return this.translator;
			}
		}

		public void CloseSplashWindow()
		{
			if(splashWindow != null)
			{
				splashWindow.Dispose();				
				splashWindow = null;
			}
		}

		public void CreateSyncControl()
		{
			if (synchronizationControl == null)
			{
				synchronizationControl = new Control("synchronizationControl");
			}

			synchronizationControl.CreateControl();
		}

		public bool InstallMode
		{
			get
			{
				return this.installMode;
			}
		}

		#region Logger

		private StreamWriter GetStreamWriter()
		{
			try
			{				
				string logPath = ApplicationDataPath + "\\log";
				if(!Directory.Exists(logPath))
				{
					Directory.CreateDirectory(logPath);
				}
				return new StreamWriter(logPath + "\\FrameworkTraces.txt", true);
			}
			catch
			{
				return null;
			}
		}
		#endregion
		
		private ArrayList	eventListeners = new ArrayList();

		string appLanguage = String.Empty;

		public string AppLanguage
		{
			get	{ return appLanguage; }
			set { appLanguage = value; }
		}		

		private FxExecutionModes executionMode;

		public FxExecutionModes ExecutionMode
		{
			get
			{
				return executionMode;
			}
			set
			{
				executionMode = value;
			}
		}
		
		protected FxFramework(Type				translatorType, 
							  Type				splashWindowType,
							  string			applicationName,
							  string			applicationDescription,
							  string			distributorName,
							  bool				installMode,
							  string            _licenseOwner)
		{
			StreamWriter writer = null;
#if TRACE
			if(this is FxServer)
			{
				writer = GetStreamWriter();
				if(writer != null)
				{
					writer.WriteLine("FxFramework constructor for Server has been started.");

				}
			}

			try
			{
#endif
			framework = this;

			this.installMode = installMode;

			if(applicationName != null)
			{
				this.ApplicationName = applicationName;
			}

			if(applicationDescription != null)
			{
				this.ApplicationDescription = applicationDescription;
			}

			if(_licenseOwner != null)
			{
				this.LicenseOwner = _licenseOwner;
			}

			if(distributorName != null)
			{
				this.DistributorName = distributorName;
			}
			
			this.fxThread = Thread.CurrentThread;

			this.translator = (FxTranslator)Activator.CreateInstance(translatorType, Thread.CurrentThread.CurrentUICulture);
			this.encrypter  = new FxEncrypter();			

			if(splashWindowType != null)
			{
				this.splashWindow = (Form)Activator.CreateInstance(splashWindowType);
				this.splashWindow.Show();
				this.splashWindow.Refresh();
			}

			this.frameworkCache = new FxObjectCache();

			this.frameworkTimer.Tick += new EventHandler(frameworkTimer_Tick);
			this.frameworkTimer.Interval = 5000;
			this.frameworkTimer.Enabled = true;

#if TRACE
			if(this is FxServer && writer != null)
			{
				writer.WriteLine("FxFramework constructor for Server has been completed.");
				writer.Close();
			}
#endif
			CheckCommunicationsLog();
#if TRACE
			}
			catch(Exception e)
			{
				if(this is FxServer && writer != null)
				{
					writer.WriteLine("Exception: " + e.Message);
					if(e.InnerException != null)
					{
						writer.WriteLine("Inner Excepción: " + e.InnerException.Message);
					}
					writer.WriteLine("Call Stack: " + e.StackTrace);
					writer.Close();
				}
				throw e;
			}
#endif
		}

		private void CheckCommunicationsLog()
		{
			try
			{
				// log file limit
				string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

				string logFileName = "Supervisor VSClient - Net.log";
				if (FxFramework.IsServer)
				{
					logFileName = "Supervisor VSServer - Net.log";
				}

				logFileName = Path.Combine(currentPath, logFileName);
				if(File.Exists(logFileName))
				{
					FileInfo fi = new FileInfo(logFileName);
					if(fi.Length > 524288)
					{
						fi.Delete();
					}
				}
			}
			catch				
			{
				Trace.WriteLine("Error trying to delete communications log file");
			}
		}

		#region Process the Timer
		private bool insideTheTimer = false;
		private int frameworkTicks = 0;

		void frameworkTimer_Tick(object sender, EventArgs e)
		{
			if(insideTheTimer == false)
			{
				try
				{
					insideTheTimer = true;
					
					DateTime begWorking = DateTime.Now;

					if(FxFramework.Traces.TraceTicks)
					{
						Trace.WriteLine(((IsServer)? "Server": "Client") + ": " + begWorking.ToLongTimeString() + ": FxFramework.frameworkTimer_Tick: Begin");
						Trace.Indent();
					}
					
					if(IsFxThread)
					{
						try
						{
							//because the FrameworkTick can take some time
							//we deactivate the following ticks to avoid crossed calls
							frameworkTimer.Enabled = false;
							if(!this.isDisposed)
							{
								FrameworkTick();
								if(Tick != null)
								{
									Tick(this, EventArgs.Empty);
								}
								frameworkTimer.Enabled = true;
							}
						}
						catch(Exception excp)
						{
							Trace.WriteLine("Framework timer tick error: " + excp.ToString());
							frameworkTimer.Enabled = true;
						}
					}
					
					if (FxFramework.Traces.TraceTicks)
					{
						Trace.Unindent();
						
						DateTime endWorking = DateTime.Now;
						TimeSpan workingTime = endWorking - begWorking;
						Trace.WriteLine(((IsServer)? "Server": "Client") + ": " + endWorking.ToLongTimeString() + ": FxFramework.frameworkTimer_Tick: End: " + workingTime.ToString());
					}

					Trace.Flush();
				}
				catch (Exception excp)
				{
					Trace.WriteLine("Framework timer tick error: " + excp.ToString());
				}

				insideTheTimer = false;
			}
			else
			{
				Trace.WriteLine("Discarding framework timer tick");
			}
		}

		public event EventHandler Tick;

		/// <summary>
		/// Do not delete this since it is overriden in "FxClient.cs" and "FxServer.cs"
		/// </summary>
		protected virtual void FrameworkTick()
		{
			DateTime begWorking = DateTime.Now;

			if(FxFramework.Traces.TraceTicks)
			{
				Trace.WriteLine(((IsServer)? "Server": "Client") + ": " + begWorking.ToLongTimeString() + ": FxFramework.FrameworkTick: Begin");
				Trace.Indent();
			}

			TraceEventListeners();
			this.frameworkTicks ++;

			if (FxFramework.Traces.TraceTicks)
			{
				Trace.Unindent();	
			
				DateTime endWorking = DateTime.Now;
				TimeSpan workingTime = endWorking - begWorking;
				Trace.WriteLine(((IsServer)? "Server": "Client") + ": " + endWorking.ToLongTimeString() + ": FxFramework.FrameworkTick: End: " + workingTime.ToString());
			}
		}

		protected int FrameworkTicks
		{
			get
			{
				return this.frameworkTicks;
			}
		}
		#endregion

		#region Dealing with Events
		public delegate void ObjectChangedHandler(FxDBUpdatedEventData e);

		public void ObjectChanged(FxDBUpdatedEventData arguments)
		{
			if(this.isDisposed == false)
			{
				if(FxFramework.Framework.IsFxThread == false)
				{
					ObjectChangedHandler handler = new ObjectChangedHandler(this.ObjectChanged);
					this.BeginInvoke(handler, new object[]{arguments});
				}
				else
				{
					StringBuilder traceSB = null;
					
					if (FxFramework.Traces.TraceEventInvocation)
					{
						traceSB = new StringBuilder();
						traceSB.Append((IsServer)?"Server":"Client");
						traceSB.Append(": Received ");
						traceSB.Append(arguments.RecordUpdatedLogs.Length.ToString());
						traceSB.Append(" events:\n");
						foreach (FxRecordUpdatedEventArgs updatedLog in arguments.RecordUpdatedLogs)
						{
							traceSB.Append("   -> ");
							traceSB.Append(updatedLog.Operation.ToString());
							traceSB.Append(": ");
							traceSB.Append(updatedLog.Record.ToString());
							traceSB.Append("\n");
						}
					}

					foreach (FxRecordUpdatedEventArgs updatedLog in arguments.RecordUpdatedLogs)
					{
						if (updatedLog.Operation != FxDBOperation.RecordDeleted)
						{
							FxObject fxObj = updatedLog.GetUpdatedObject();
						
							if (fxObj.IsPersistent == true)
							{
								FrameworkCache.AddFxObject(fxObj);
							}
						}					
					}

					ArrayList suitableInvocations = new ArrayList();
					for (int i = eventListeners.Count - 1; i >= 0; i --)
					{
						FxEventListener listener = (FxEventListener)eventListeners[i];

						if (listener.IsAlive == false)
						{
							eventListeners.RemoveAt(i);
						}
						else
						{
							listener.AddInvocations(arguments, suitableInvocations);	
						}
					}					

					if (suitableInvocations.Count > 0)
					{
						foreach (FxEventListenerInvocation invocation in suitableInvocations)
						{
							invocation.Invoke(this, traceSB);
						}	
						if (FxFramework.Traces.TraceEventInvocation)
						{
							Trace.Write(traceSB.ToString());
						}
					}
				}
			}
		}

		internal IList EventListeners
		{
			get
			{
				return this.eventListeners;
			}
		}

		private static FxTraces traces = null;

		public static FxTraces Traces
		{
			get
			{
				if (FxFramework.traces == null)
				{
					FxFramework.traces = new FxTraces();
				}

				return FxFramework.traces;
			}
			set
			{
				FxFramework.traces = value;
			}
		}

		private void TraceEventListeners()
		{
			if (FxFramework.Traces.TraceEventInvocation)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(FxFramework.Framework.Name + " event listeners (" + this.eventListeners.Count.ToString() + " total):");
				for (int i = 0; i < this.eventListeners.Count; i ++)
				{
					FxEventListener listener = (FxEventListener)this.eventListeners[i];
					if (listener.Traced)
					{
						sb.Append("\n\t" + i.ToString() + ": " + listener.ToString());
					}
				}
				Trace.WriteLine(sb.ToString());
			}
		}

		public class FxEventListener
		{
			private bool			traced		= false;
			private FxDBOperation	operations	= FxDBOperation.None;
			private FxFilter		filter		= null;
			private FxReference		record		= null;

			private WeakReference	handlerTargetReference		= null;
			private MethodInfo		handlerMethod				= null;

			private WeakReference	otherHandlerTargetReference	= null;
			private MethodInfo		otherHandlerMethod			= null;

			public override bool Equals(object obj)
			{
				bool ret = false;

				FxEventListener listener = (FxEventListener)obj;

				if (this.operations == listener.operations 
					&& object.Equals(this.record, listener.record)
					&& object.Equals(this.handlerMethod, listener.handlerMethod)
					&& object.Equals(this.otherHandlerMethod, listener.otherHandlerMethod)
					&& object.Equals(this.HandlerTarget, listener.HandlerTarget)
					&& object.Equals(this.OtherHandlerTarget, listener.OtherHandlerTarget)
					&& object.Equals(this.filter, listener.filter))
				{
					ret = true;
				}
				else
				{
					ret = false;
				}

				return ret;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}

			public override string ToString()
			{
				string text = this.GetType().Name + "{Operation: " + this.operations.ToString() + ", ";

				if (this.record != null)
				{
					text += "Record: " + this.record.ToString() + ", ";
				}

				if (this.filter != null)
				{
					text += "Filter: " + this.filter.ToString() + ", ";
				}

				text += "Handler: " + ((this.HandlerTarget == null)? "(null)": this.HandlerTarget.GetType().Name) + "!" + this.handlerMethod.DeclaringType.Name + "." + this.handlerMethod.Name;

				if (this.otherHandlerMethod != null)
				{
					text += ", OtherHandler: " + ((this.OtherHandlerTarget == null)? "(null)": this.OtherHandlerTarget.GetType().Name) + "!" + this.otherHandlerMethod.DeclaringType.Name + "." + this.otherHandlerMethod.Name;
				}

				text += "}";

				return text;
			}

			public FxEventListener(FxDBOperation operations, FxFilter filter, FxRecordUpdatedEventHandler handler, FxRecordUpdatedEventHandler otherHandler)
			{
				this.operations		= operations;
				this.filter			= filter;

				this.handlerTargetReference = new WeakReference(handler.Target);
				this.handlerMethod			= handler.Method;

				if (otherHandler != null)
				{
					this.otherHandlerTargetReference = new WeakReference(otherHandler.Target);
					this.otherHandlerMethod			= otherHandler.Method;
				}
			}

			public FxEventListener(FxDBOperation operations, FxReference record, FxRecordUpdatedEventHandler handler, FxRecordUpdatedEventHandler otherHandler)
			{
				this.operations		= operations;
				this.record			= record;

				this.handlerTargetReference = new WeakReference(handler.Target);
				this.handlerMethod			= handler.Method;

				if (otherHandler != null)
				{
					this.otherHandlerTargetReference = new WeakReference(otherHandler.Target);
					this.otherHandlerMethod			= otherHandler.Method;
				}
			}

			internal void AddInvocations(FxDBUpdatedEventData e, ArrayList invocations)
			{
				foreach (FxRecordUpdatedEventArgs updatedLog in e.RecordUpdatedLogs)
				{
					bool apply = (this.operations & updatedLog.Operation) == updatedLog.Operation;

					if (apply)
					{
						if (this.filter != null)
						{
							switch (updatedLog.Operation)
							{
								case FxDBOperation.RecordInserted:
									apply = (this.filter.MatchesObject(updatedLog.GetUpdatedObject()));
									break;
                                case FxDBOperation.RecordUpdated:
                                    apply = (this.filter.MatchesKeys(updatedLog.Record) &&
                                        this.filter.Type.IsAssignableFrom(updatedLog.GetUpdatedObject().RealObjectType));
                                    break;
								case FxDBOperation.RecordDeleted:
									apply = (this.filter.MatchesKeys(updatedLog.Record));
									break;
							}
						}
						else
						{
							apply = (updatedLog.Record.Equals(this.record));
						}

						if (apply == true)
						{
							if (this.handlerTargetReference != null && this.handlerTargetReference.IsAlive)
							{
								invocations.Add(new FxEventListenerInvocation(HandlerTarget, this.handlerMethod, updatedLog));
							}

							if (this.otherHandlerTargetReference != null && this.otherHandlerTargetReference.IsAlive)
							{
								invocations.Add(new FxEventListenerInvocation(OtherHandlerTarget, this.otherHandlerMethod, updatedLog));
							}
						}
					}
				}
			}

			internal bool Traced
			{
				get
				{
					return this.traced;
				}
				set
				{
					this.traced = value;
				}
			}

			internal FxDBOperation Operations
			{
				get
				{
					return this.operations;
				}
			}

			internal FxFilter Filter
			{
				get
				{
					return this.filter;
				}
			}
			
			internal FxReference Record
			{
				get
				{
					return this.record;
				}
			}

			internal object HandlerTarget
			{
				get
				{
					object ret = null;

					if (this.handlerTargetReference != null)
					{
						ret = this.handlerTargetReference.Target;
					}

					return ret;
				}
			}

			internal WeakReference HandlerTargetReference
			{
				get
				{
					return this.handlerTargetReference;
				}
			}

			internal MethodInfo HandlerMethod
			{
				get
				{
					return this.handlerMethod;
				}
			}

			internal object OtherHandlerTarget
			{
				get
				{
					object ret = null;

					if (this.otherHandlerTargetReference != null)
					{
						ret = this.otherHandlerTargetReference.Target;
					}

					return ret;
				}
			}

			internal WeakReference OtherHandlerTargetReference
			{
				get
				{
					return this.otherHandlerTargetReference;
				}
			}

			internal MethodInfo OtherHandlerMethod
			{
				get
				{
					return this.otherHandlerMethod;
				}
			}

			internal Type ListenedType
			{
				get
				{
					Type ret = null;

					if (this.filter == null)
					{
						ret = this.record.Type;
					}
					else
					{
						ret = this.filter.Type;
					}

					return ret;
				}
			}

			internal bool IsAlive
			{
				get
				{
					if (this.handlerTargetReference != null && !this.handlerTargetReference.IsAlive)
					{
						Trace.WriteLine("Dead event listener handler detected: " + this.ToString());
						if (Debugger.IsAttached)
						{
							Debugger.Break();
						}
						this.handlerTargetReference = null;
					}

					if (this.otherHandlerTargetReference != null && !this.otherHandlerTargetReference.IsAlive)
					{
						Trace.WriteLine("Dead event listener handler detected: " + this.ToString());
						if (Debugger.IsAttached)
						{
							Debugger.Break();
						}
						this.otherHandlerTargetReference = null;
					}

					return ((this.handlerTargetReference != null) || (this.otherHandlerTargetReference != null));
				}
			}
		}

		public FxEventListener AddEventListener(FxDBOperation operations, FxFilter filter, FxRecordUpdatedEventHandler handler, FxRecordUpdatedEventHandler otherHandler = null)
		{
			FxEventListener listener = new FxEventListener(operations, filter, handler, otherHandler);
			this.AddEventListener(listener);
			return listener;
		}

		public FxEventListener AddEventListener(FxDBOperation operations, FxReference record, FxRecordUpdatedEventHandler handler, FxRecordUpdatedEventHandler otherHandler = null)
		{
			FxEventListener listener = new FxEventListener(operations, record, handler, otherHandler);
			this.AddEventListener(listener);
			return listener;
		}

		private delegate void AddEventListenerDelegate(FxEventListener listener);

		private void AddEventListener(FxEventListener listener)
		{
			if (!this.IsFxThread)
			{
				AddEventListenerDelegate handler = new AddEventListenerDelegate(this.AddEventListener);
				this.BeginInvoke(handler, new object[]{listener});
				return;
			}

			this.eventListeners.Add(listener);
		}

		public void RemoveEventListener(FxDBOperation operations, FxFilter filter, FxRecordUpdatedEventHandler handler, FxRecordUpdatedEventHandler otherHandler = null)
		{
			this.RemoveEventListener(new FxEventListener(operations, filter, handler, otherHandler));
		}

		public void RemoveEventListener(FxDBOperation operations, FxReference record, FxRecordUpdatedEventHandler handler, FxRecordUpdatedEventHandler otherHandler = null)
		{
			this.RemoveEventListener(new FxEventListener(operations, record, handler, otherHandler));
		}

		private void RemoveEventListener(FxEventListener listener)
		{	
			this.eventListeners.Remove(listener);
		}
		#endregion

		private FxSession	frameworkSession	= null;

		public FxSession FrameworkSession
		{
			get
			{
				return framework.frameworkSession;
			}
		}

		internal void SetFrameworkSession(FxSession fxSession)
		{
			this.frameworkSession = fxSession;
			this.frameworkSession.FrameworkReference = this;
		}

		private bool isDisposed = false;

		public bool IsDisposed
		{
			get
			{
				return this.isDisposed;
			}
		}

		public void Dispose()
		{
			if(!this.isDisposed)
			{
				Trace.WriteLine("Disposing of framework");
				
				try
				{
					this.Dispose(true);
					this.isDisposed = true;
				}
				catch (Exception e)
				{
					this.isDisposed = true;
					throw e;
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			Exception excepToThrow = null;

			if(disposing)
			{
			
				if(frameworkTimer != null)
				{
					this.frameworkTimer.Tick -= new EventHandler(this.frameworkTimer_Tick);
					this.frameworkTimer.Dispose();
					this.frameworkTimer = null;
				}
				
				try
				{
					if(frameworkCache != null)
					{
						frameworkCache.Dispose();
					}						
					
					if(frameworkSession != null)
					{
						frameworkSession.FrameworkReference = null;

						frameworkSession.Dispose();

						frameworkSession = null;
					}
				}
				catch(Exception excepDispose)
				{
					frameworkSession = null;
					excepToThrow = excepDispose;
				}
				
				if(encrypter != null)
				{
					encrypter.Dispose();
					encrypter = null;
				}								
				
				translator.TraceMissingStrings();

				this.TerminateTracing();

				FxFramework.framework = null;

				if (this.synchronizationControl != null)
				{
					this.synchronizationControl.Dispose();
					this.synchronizationControl = null;
				}

				if(excepToThrow != null)
				{
					throw excepToThrow;
				}

			}
		}

		
		#region System Information Management

		/// <summary>
		/// Allows getting system information.
		/// </summary>
		/// <param name="strTable">
		/// Table from which information is to be obtained.
		/// </param>
		/// <param name="strProperties">
		/// Properties to retrieve, for example "Name" or "Capacity".
		/// </param>
		/// <returns>
		/// The requested information.
		/// </returns>
		/// 
		public string GetSystemInfo(string strTable,string strProperties)
		{
			try
			{
			ManagementObjectSearcher mysearcher;
			ManagementObjectCollection mycollection;
			string result, strAux;

			mysearcher = new ManagementObjectSearcher();
			mysearcher.Query.QueryString = "SELECT " + strProperties + " FROM " + strTable;
			mycollection = mysearcher.Get();
			
			result = string.Empty;
			
			foreach (ManagementObject mo in mycollection)
			{
				foreach(PropertyData pd in mo.Properties)
				{
					if(!string.IsNullOrEmpty(result))
					    result += ", ";
					result += pd.Value;
				}
			}
			
			
			return result;
			}
			catch(Exception e)
			{
				return "Error: "+e.Message;
			}
		}

		#endregion  //System Information Management

		#region Framework for applications

		private string computerName = SystemInformation.ComputerName;

		public virtual string ComputerName
		{
			get
			{
				return this.computerName; 
			}
			set
			{
				this.computerName = value; 
			}
		}
		private FxDatabaseState databaseState;

		public virtual FxDatabaseState DatabaseState
		{
			get
			{
				return this.databaseState; 
			}
			set
			{
				this.databaseState = value; 
			}
		}		
		
		string workstationName = null;
		
		public string WorkstationName
		{
			get
			{
				if (this.workstationName == null)
				{
					return this.ComputerName;
				}
				else
				{
					return this.workstationName;
				}
			}
			set
			{
				this.workstationName = value;
			}
		}
		
		public virtual string CompanyName
		{
			get
			{
				return "CymeNix";
			}
		}

		public virtual string ApplicationName 
		{
			get			
			{
				return "Framework";
			}
			set			
			{				
			}
		}
		
		string serverName = null;

		public virtual string ServerName
		{
			get
			{
				return this.serverName;
			}
			set
			{
				this.serverName = value;
			}
		}

		int serverPort;
		
		public virtual int ServerPort
		{
			get
			{
				return this.serverPort;
			}
			set
			{
				this.serverPort = value;
			}
		}
		
		int clientPort;

		public virtual int ClientPort
		{
			get
			{
				return this.clientPort;
			}
			set
			{
				this.clientPort = value;
			}
		}
		
		string protocol = null;
		
		public virtual string Protocol
		{
			get
			{
				return this.protocol;
			}
			set
			{
				this.protocol = value;
			}
		}

		public virtual FxIdentity CurrentIdentity
		{
			get			
			{ 
				return null;
			}
			set
			{
			}
		}

		private string licenseString = String.Empty;

		public string LicenseString
		{
			get { return this.licenseString; }
			set { this.licenseString = value; }
		}

		private string hardwareKey = String.Empty;

		public string HardwareKey
		{
			get { return this.hardwareKey; }
			set { this.hardwareKey = value; }
		}

		private string activationCode = String.Empty;

		public string ActivationCode
		{
			get { return this.activationCode; }
			set { this.activationCode = value; }
		}

		private string licenseOwner = String.Empty;
		
		public string LicenseOwner
		{
			get { return this.licenseOwner; }
			set { this.licenseOwner = value; }
		}

		#endregion

		#region Resource management for applications

		public Stream GetResourceStream(Assembly assembly, string resourcePath, string resourceName, string category, bool custom)
		{
			Stream returnValue = null;

			string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			if (ReadImageFilesFromDisk.Enabled || custom)
			{
				try
				{
					string savePath = executingPath + category + resourceName;

					if (File.Exists(savePath))
					{
						returnValue = new FileStream(savePath, FileMode.Open, FileAccess.Read);
					}
					else
					{
						if (!Directory.Exists(executingPath + category))
						{
							Directory.CreateDirectory(executingPath + category);
						}

						using (Stream iconStream = assembly.GetManifestResourceStream(resourcePath + "." + resourceName))
						{
							if (iconStream != null)
							{
								if (resourceName.EndsWith(".ico"))
								{
									using (Icon icon =  new Icon(iconStream))
									{
										FileStream iconFile = new FileStream(savePath, FileMode.CreateNew);
										icon.Save(iconFile);
										iconFile.Close();
									}
								}
								else if (resourceName.EndsWith(".png"))
								{
									using (Bitmap user = new Bitmap(iconStream))
									{
										user.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);
									}
								}
								else
								{
									using (Bitmap user = new Bitmap(iconStream))
									{
										user.Save(savePath);
									}
								}
							}
						}
					}
				}
				catch (Exception)
				{
					returnValue = null;
				}
			}

			if (returnValue == null)
			{
				returnValue = assembly.GetManifestResourceStream(resourcePath + "." + resourceName);
			}

			return returnValue;
		}
		#endregion

		#region Methods to support applications redefining special folders locations

		private string applicationDataPath;

		public virtual string ApplicationDataPath
		{
			get
			{
				if (this.applicationDataPath == null)
				{
					return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.ApplicationName);
				}
				else
				{
					return this.applicationDataPath;
				}
			}
			set
			{
				if (this.applicationDataPath != value)
				{
					if (!Directory.Exists(value))
					{
						try
						{
							Directory.CreateDirectory(value);
						}
						catch (Exception e)
						{
							throw new FxWrongApplicationDataPathException(value, e);
						}
					}

					this.applicationDataPath = value;
				}
			}
		}

		private string openSaveDialogPath;

		public string OpenSaveDialogPath
		{
			get
			{
				if (this.openSaveDialogPath == null || !Directory.Exists(this.openSaveDialogPath))
				{
					this.openSaveDialogPath = this.ApplicationDataPath;
				}

				return this.openSaveDialogPath;
			}
			set
			{
				this.openSaveDialogPath = value;
			}
		}

		#endregion
		
		#region Implementing distributed requests

		[OneWay()]
		public virtual void SendInformationToSession(FxInformation info, FxSession session)
		{
		}

		[OneWay()]
		public virtual void SendPrivilegedInformationToSession(FxInformation info, FxSession session, Type[] permissions)
		{
		}


		public event FxInformationPassedEventHandler InformationPassed;
		
		public delegate void SendInformationToSessionDelegate(FxInformation info, FxSession session);
		
		[OneWay()]
		protected void FireInformationPassed(object sender, FxInformationPassedEventArgs args)
		{
			this.FireEvent(this.InformationPassed, sender, args);
		}
		#endregion

		#region Handling the application's first execution
	
		/// <summary>
		/// This function is used to register, in the system, the
		/// installation date. To do this, the content of the register is encrypted.
		/// </summary>
		public static void SetFirstExecutionFlag()
		{
			using (RegistryKey hklm = Registry.LocalMachine)
			{
				using (RegistryKey software = hklm.OpenSubKey("SOFTWARE", true))
				{
					if (software != null)
					{
						using (RegistryKey sytalor = software.CreateSubKey("Sytalor"))
						{
							if (sytalor != null)
							{
								using (FxEncrypter encrypter = new FxEncrypter())
								{
									DateTime fechaestandar = DateTime.Today;

									byte[] encryptedDate = encrypter.Encrypt(fechaestandar);

									sytalor.SetValue("Temp", encryptedDate);
								}
							}
						}
					}
				}
			}
		}

		public static void ResetFirstExecutionFlag()
		{
			using (RegistryKey hklm = Registry.LocalMachine)
			{
				using (RegistryKey software = hklm.OpenSubKey("SOFTWARE"))
				{
					if (software != null)
					{
						software.DeleteSubKeyTree("Sytalor");
					}
				}
			}
		}

		/// <summary>
		/// This function is used to get the install date stored in the register.
		/// </summary>
		public static Object GetFirstExecutionDate()
		{
			Object fechaDesencriptada = null;

			try
			{
				//Obtenemos el nodo de HKEY_LOCAL_MACHINE
				using (RegistryKey hklm = Registry.LocalMachine)
				{
					//Obtenemos el subnodo de SOFTWARE
					using (RegistryKey software = hklm.OpenSubKey("SOFTWARE"))
					{
						if (software != null)
						{
							//Obtenemos el subnodo de Sytalor
							using (RegistryKey sytalor = software.OpenSubKey("Sytalor"))
							{
								if (sytalor != null)
								{
									//Obtenemos la fecha (tiene que existir la variable)
									//Leemos la clave de la ruta del registro de windows:
									Object fechaEncriptada = sytalor.GetValue("Temp");
									if (fechaEncriptada != null)
									{
										using (FxEncrypter encrypter = new FxEncrypter())
										{
											fechaDesencriptada = encrypter.Decrypt((byte[])fechaEncriptada);
										}
									}
								}
							}
						}
					}
				}
			}
			catch { }

			return fechaDesencriptada;
		}

		#endregion

		#region Maximum Number of Units

		int maximumNumberOfUnits;

		public int MaximumNumberOfUnits { get { return this.maximumNumberOfUnits; } set { this.maximumNumberOfUnits = value; } }

		#endregion

		#region Personalization

		int personalization;

		public int Personalization { get { return this.personalization; } set { this.personalization = value; } }

		#endregion

		#region Application Description

		public virtual string ApplicationDescription { get { return "FxFramework"; } set { } }

		#endregion

		#region Distributor Name

		string distributorName;

		public virtual string DistributorName { get { return this.distributorName; } set { this.distributorName = value; } }

		#endregion

		#region Report Logo

		System.Drawing.Bitmap reportLogo;

		public System.Drawing.Bitmap ReportLogo { get { return this.reportLogo; } set { this.reportLogo = value; } }

		#endregion
		
		#region Handling the application's license

		bool applicationLicenseActivated = false;
		bool freewareModeActivated = false;
		bool demoLicense;

		public bool ApplicationLicenseActivated { get { return this.applicationLicenseActivated; } set { this.applicationLicenseActivated = value; } }
		public bool FreewareModeActivated { get { return this.freewareModeActivated; } set { this.freewareModeActivated = value; } }
		public bool DemoLicense { get { return this.demoLicense; } set { this.demoLicense = value; } }

		#endregion

		#region Managing threads

		private Thread fxThread = null;
		private Control synchronizationControl = null;

		public bool IsFxThread
		{
			get
			{
				return Thread.CurrentThread.Equals(this.fxThread);
			}
		}

		public Control SynchronizationControl
		{
			get
			{
				return this.synchronizationControl;
			}
		}
		
		internal ManualResetEvent FrameWorkReflectorConstructed = new ManualResetEvent(false);

		public object EndInvoke(IAsyncResult result)
		{
			return this.synchronizationControl.EndInvoke(result);
		}

		public object Invoke(Delegate method, params object[] args)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceThreads, ((FxFramework.IsServer)? "Server": "Client") + ": Calling " + method.Method.DeclaringType.Name + "." + method.Method.Name + " in object of type " + method.Target.GetType().Name);
			try
			{
				return this.synchronizationControl.Invoke(method, args);
			}
			catch (TargetInvocationException exception)
			{
				// Mono's Control.Invoke wraps the method's exception, which .NET's throws as it is (a wrong password's FxValidationException)
				throw exception.InnerException;
			}
		}

		public bool InvokeRequired
		{
			get
			{
				return !FxFramework.Framework.IsFxThread;
			}
		}

		public IAsyncResult BeginInvoke(Delegate method, params object[] args)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceThreads, ((FxFramework.IsServer)? "Server": "Client") + ": " + ((this.IsFxThread)? "Delaying": "Redirecting") + " call to " + method.Method.DeclaringType.Name + "." + method.Method.Name + " in object of type " + method.Target.GetType().Name);
			return this.synchronizationControl.BeginInvoke(method, args);
		}

		public void FireEvent(MulticastDelegate _event, object sender, EventArgs args)
		{
			//THIS METHOD MUST NOT BE CALLED OUTSIDE THE MAIN THREAD

			if (_event != null)
			{
				object[] _params = new object[]{sender, args};

				Delegate[] handlers = _event.GetInvocationList();
				foreach (Delegate handler in handlers)
				{
					handler.Method.Invoke(handler.Target, _params);
				}
			}
		}

		private FxObject rootObject = null;

		public FxObject RootObject
		{
			get
			{
				return this.rootObject;
			}
			set
			{
				this.rootObject = value;
			}
		}

		#endregion

		#region Tracing

		private TraceListener logFileTraceWriter = null;
		private TraceListener consoleWindowTraceWriter = null;

		internal TraceListener LogFileTraceWriter
		{
			get
			{
				return this.logFileTraceWriter;
			}
		}

		internal TraceListener ConsoleWindowTraceWriter
		{
			get
			{
				return this.consoleWindowTraceWriter;
			}
		}

		public class FxTextWriterTraceListener : TraceListener
		{
			private TextWriterTraceListener listener = null;
			private long currentSize = 0;
			private long maxLogSize = 262144;
            private string logFileName = "LogFile";
            private string logPath = ".";

            public FxTextWriterTraceListener()
			{
                maxLogSize = Math.Min(maxLogSize, FxStringOperation.ConvertStringToLong(ConfigurationManager.AppSettings["MaxLogFileSize"], 262144));
                logFileName = FxFramework.Framework.ApplicationName + " Server";
                logPath = Path.Combine(FxFramework.Framework.ApplicationDataPath, "log");
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                else
                {
                    CleanObsoleteFiles(logPath);
                }
			}

			public FxTextWriterTraceListener(string fileName, string path)
			{
				logFileName = fileName;
                logPath = path;
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                else
                {
                    CleanObsoleteFiles(logPath);
                }
			}

            private void CleanObsoleteFiles(string path)
            {
                try
                {
                    int maxLogFiles = 0;
                    int maxDays     = 0;
                    try
                    {
                        maxLogFiles = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["MaxLogFiles"], 1000);
                        maxDays     = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["MaxDaysToPreserveLogFile"], 30);
                    }
                    catch
                    {
                    }
                    if (maxLogFiles <= 0)
                    {
                        maxLogFiles = 1000;
                    }
                    if (maxDays <= 0)
                    {
                        maxDays = 30;
                    }

                    string[] fileNames = Directory.GetFiles(path, "*.log");

                    Dictionary<string, DateTime> filePairs = null;

                    if (fileNames.Length > maxLogFiles)
                    {
                        filePairs = new Dictionary<string, DateTime>();
                    }

                    foreach (string fileName in fileNames)
                    {
                        bool remove = false;
                        string name = Path.GetFileName(fileName);
                        name = name.Replace(logFileName, "");
                        name = name.Replace(".log", "");
                        name = name.TrimStart(new char[0]);
                        name = name.Replace("-", "");
                        try
                        {
                            if ((FxFramework.IsClient && !name.Contains("Server")) ||
                                (FxFramework.IsServer && !name.Contains("Client")))
                            {
                                DateTime date = DateTime.ParseExact(name, "yyMMdd HHmm", CultureInfo.CurrentCulture);

                                TimeSpan ts = DateTime.Now - date;

                                if (ts.TotalDays > maxDays)
                                {
                                    remove = true;
                                }
                                else if (filePairs != null)
                                {
                                    filePairs.Add(fileName, date);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine("(" + fileName + ")Error extracting date from log file name: " + exception.Message);
                        }

                        if (remove)
                        {                            
                            try
                            {                                
                                File.Delete(fileName);
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine("Error removing obsolete log file: " + exception.Message);
                            }
                        }
                    }

                    if (filePairs != null)
                    {
                        List<string> fileList = new List<string>();

                        foreach (string fileName in filePairs.Keys)
                        {
                            DateTime date = filePairs[fileName];
                            if (fileList.Count <= 0)
                            {
                                fileList.Add(fileName);
                            }
                            else
                            {
                                int index = 0;
                                bool inserted = false;
                                foreach (string storedName in fileList)
                                {
                                    DateTime storedDate = filePairs[storedName];
                                    if (storedDate > date)
                                    {
                                        fileList.Insert(index, fileName);
                                        inserted = true;
                                        break;
                                    }
                                    index++;
                                }
                                if (!inserted)
                                {
                                    fileList.Add(fileName);
                                }
                            }
                        }

                        for (int i = 0; i < fileNames.Length - maxLogFiles; i++)
                        {                            
                            try
                            {
                                File.Delete(fileList[i]);
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine("Error removing obsolete log file: " + exception.Message);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

			private TextWriterTraceListener Listener
			{
				get
				{
				    if (listener != null && currentSize > maxLogSize)
						CloseListener();

					if (listener == null)
					{
						DateTime date = DateTime.Now;
                        listener = new TextWriterTraceListener(Path.Combine(logPath, logFileName + " " + date.ToString("yy-MM-dd HH-mm") + ".log"));
						currentSize = 0;
					}
					return listener;
				}					

			}

			private void CloseListener()
			{
				if (listener != null)
				{
					listener.Flush();
					listener.Close();
					listener.Dispose();
					listener = null;
				}								
			}

			public override void Close()
			{
				CloseListener();				
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
					CloseListener();
			}

			public override void Fail(string message)
			{
				string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + message;
				Listener.Fail(msg);
				currentSize += msg.Length + 2; //a new line
			}

			public override void Fail(string message, string detailMessage)
			{
				string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + message;
				Listener.Fail(msg, detailMessage);
				currentSize += msg.Length + detailMessage.Length + 2; //a new line
			}

			public override void Flush()
			{
				if (listener != null)
					listener.Flush();
			}

			public override void Write(object o)
			{
				if (o != null)
					Write(o.ToString());
			}

			public override void Write(object o, string category)
			{
				if (o != null)
					Write(o.ToString(), category);
			}

			public override void Write(string message)
			{
				string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + message;
				Listener.Write(msg);
				currentSize += msg.Length;
			}

			public override void Write(string message, string category)
			{
				string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + message;
				Listener.Write(msg, category);
				currentSize += msg.Length + category.Length;
			}

			protected override void WriteIndent()
			{
				
			}

			public override void WriteLine(object o)
			{
				if (o != null)
					WriteLine(o.ToString());
			}

			public override void WriteLine(object o, string category)
			{
				if (o != null)
					WriteLine(o.ToString(), category);
			}

			public override void WriteLine(string message)
			{
				string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + message;
				Listener.WriteLine(msg);
				currentSize += msg.Length + 2; //a new line
			}

			public override void WriteLine(string message, string category)
			{
				string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + message;
				Listener.WriteLine(msg, category);
				currentSize += msg.Length + category.Length + 2; //a new line
			}
		}

		protected void InitTracing(bool isClient)
		{
			#region Log file

			if (FxFramework.Traces.TraceToLogFile || this.installMode)
			{
				if (isClient)
				{
					string clientAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.ApplicationName);
					string logDataPath = Path.Combine(clientAppData, "log");		
					this.logFileTraceWriter = new FxFramework.FxTextWriterTraceListener(Framework.ApplicationName + " Client", logDataPath);
				}
				else
				{
					this.logFileTraceWriter = new FxFramework.FxTextWriterTraceListener();
				}

				if (this.logFileTraceWriter != null)
				{
					Trace.Listeners.Add(this.logFileTraceWriter);
				}
			}

			#endregion

			#region Console Window

			if (FxFramework.Traces.TraceToConsoleWindow)
			{
                this.consoleWindowTraceWriter = new ConsoleTraceListener();

				if (this.consoleWindowTraceWriter != null)
				{
					Trace.Listeners.Add(this.consoleWindowTraceWriter);
				}
			}

			#endregion

			Trace.WriteLine("Tracing Started in Framework " + this.GetType().Name);
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			Trace.WriteLine("Version = " + version.ToString());
			Trace.WriteLine("Selected culture: " + Thread.CurrentThread.CurrentUICulture);
		}

		protected void TerminateTracing()
		{
			Trace.WriteLine("Tracing Terminated in Framework " + this.GetType().Name);

			#region Log file

			if (this.logFileTraceWriter != null)
			{
				Trace.Listeners.Remove(this.logFileTraceWriter);

				this.logFileTraceWriter.Close();
				this.logFileTraceWriter = null;
			}

			#endregion

			#region Console Window

			if (this.consoleWindowTraceWriter != null)
			{
				Trace.Listeners.Remove(this.consoleWindowTraceWriter);

				this.consoleWindowTraceWriter.Close();
				this.consoleWindowTraceWriter = null;
			}

			#endregion
		}

		#endregion

		#region Comodity methods

		public string Name
		{
			get
			{
				return (FxFramework.IsServer) ? "Server" : "Client";
			}
		}

		#endregion
        
		#region Framework Cache        

        FxObjectCache frameworkCache = null;
        
        public FxObjectCache FrameworkCache
        {
            get
            {
                return this.frameworkCache;
            }
        }
		#endregion

        #region Application Messages

        FxMessages applicationMessages;
		
		public FxMessages ApplicationMessages
		{
			get
			{
                return this.applicationMessages;
			}
			set
			{
                this.applicationMessages = value;
			}
		}
		#endregion

        #region Databse Configuration Properties

        FxGlobalSettings globalSettings = null;
        
        /// <summary>
        /// This method reads the standard configuration properties stored in the database.
        /// </summary>
        public void ReadDatabaseConfigurationProperties()
        {
            FxCollection collection = new FxCollection(typeof(FxGlobalSettings));
            collection.GetObjects();
            if (collection.Objects.Count > 0)
            {
                globalSettings = (FxGlobalSettings)collection.Objects[0];
            }
            if (globalSettings != null)
            {
                IDictionaryEnumerator dt = globalSettings.Settings.GetEnumerator();
                while (dt.MoveNext())
                {
                    AssignPropertyValue(this, (string)dt.Key, dt.Value);
                }
            }
        }

        /// <summary>
        /// This method is used to a assign a property value to an object with a path describing
        /// the tree to traverse to find the appropiate property to be changed.
        /// </summary>
        /// <param name="searchingObject">The object to be traversed.</param>
        /// <param name="pathValue">The path to guide the search for the appropiate property.</param>
        /// <param name="propertyValue">The object to be setted in the property.</param>
        private void AssignPropertyValue(object searchingObject, string pathValue, object propertyValue)
        {
            string elementValue;
            bool isLocalValue = GetFromPath(ref pathValue, out elementValue);
            Type type = searchingObject.GetType();
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                if (pi.Name == elementValue)
                {
                    if (isLocalValue == true)
                    {
                        pi.SetValue(searchingObject, propertyValue, null);
                        return;
                    }
                    else
                    {
                        object value = pi.GetValue(searchingObject, null);
                        AssignPropertyValue(value, pathValue, propertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to retrieve a topmost element in a path and removing it, leaving in the path the remaining elements.
        /// </summary>
        /// <param name="pathValue">The path from where the first element will be retrieved and removed.</param>
        /// <param name="elementValue">Returns the first element removed in the path.</param>
        /// <returns>Returns true in case the topmost object of the path was retrieved and removed. If false is returned, it means the path
        /// had no level deeper to look on and the path argument is set to null.</returns>
        private bool GetFromPath(ref string pathValue, out string elementValue)
        {
            bool isLocalValue = false;
            string[] parts = null;
            string value = "/";
            char[] chars = value.ToCharArray();
            parts = pathValue.Split(chars, 2);
            elementValue = null;
            if (parts != null)
            {
                elementValue = parts[0];
                if (parts.Length == 1)
                {
                    isLocalValue = true;
                    pathValue = null;
                }
                else
                {
                    pathValue = parts[1];
                }
            }
            return isLocalValue;
        }

        /// <summary>
        /// This method takes the settings from the Database using the global setting object as a template for what we look for
        /// and that is guided by a "dictionary path" where we should start searching for a property with its value and DataBasePath
        /// to traverse the tree from the root object pointed by the "dictionary path" to the paths which are stored in each property.
        /// For every property found that has a non default value setting and with a specific DataBasePath, it will be looked in the 
        /// database and setted with its value found in the database with the property
        /// </summary>
        /// <param name="searchingObject">The object which will be traversed looking for its properties to assign the value from the database.</param>
        /// <param name="searchingPath">The path which will be building as we traverse the tree to create a "dictionary path" that will
        /// be used to look on the dictionary retrieved from the database.</param>
        public void WriteDatabaseSettings(object searchingObject, string searchingPath)
        {
            FxGlobalSettings settingsToSet;
            if (globalSettings == null)
            {
                settingsToSet = new FxGlobalSettings();
            }
            else
            {
                settingsToSet = (FxGlobalSettings)globalSettings.GetEditClone();
            }
            bool isModified = false;
            Type type = searchingObject.GetType();
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                FxPropertyAttribute attribute = (FxPropertyAttribute)Attribute.GetCustomAttribute(pi, typeof(FxPropertyAttribute));
                if (attribute != null && attribute.Setting != FxPropertySettingCategory.None)
                {
                    object value = pi.GetValue(searchingObject, null);
                    switch (attribute.Setting)
                    {
                        case FxPropertySettingCategory.User:
                            //Not Supported Yet
                            break;
                        case FxPropertySettingCategory.Computer:
                            // Not Supported Yet
                            break;
                        case FxPropertySettingCategory.UserComputer:
                            // Not Supported Yet
                            break;
                        case FxPropertySettingCategory.Global:
                            if (value == null)
                                break;
                            string pathValue = AppendToPath(searchingPath, pi.Name);
                            if (settingsToSet.SetSettings(pathValue, value) == false)
                                break;
                            isModified = true;
                            break;
                        case FxPropertySettingCategory.Traverse:
                            if (value == null)
                                break;
                            string elementValue = AppendToPath(searchingPath, pi.Name);
                            WriteDatabaseSettings(value, elementValue);
                            break;
                    }
                }    
            }
            if (isModified == true)
            {
                settingsToSet.Save();
                this.globalSettings = (FxGlobalSettings)settingsToSet.GetCachedVersion();
            }
        }

        private string AppendToPath(string target, string source)
        {
            string result;
            string value = "/";
            if (target == null)
            {
                result = source;
            }
            else
            {
                result = target + value + source;
            }
            return result;
        }

        #endregion

		#region New Delegates
		[Serializable]
		public class FxRequestResultEventArgs : System.EventArgs
		{
			FxException exception;
			int taskType;
			FxReference unit;
			FxReference patrol;
			object extraData;			

			public FxRequestResultEventArgs(FxException exception, int taskType, FxReference unit, FxReference patrol, object extraData)
			{
				this.exception = exception;
				this.taskType = taskType;
				this.unit = unit;
				this.patrol = patrol;
				this.extraData = extraData;			
			}

			public FxException Exception
			{ get { return this.exception; } }
			public int TaskType
			{ get { return this.taskType; } }
			public FxReference Unit
			{ get { return this.unit; } }
			public FxReference Patrol
			{ get { return this.patrol; } }
			public object ExtraData
			{ get { return this.extraData; } }
		}

		[Serializable]
		public delegate void FxRequestResultEventHandler(object sender, FxRequestResultEventArgs e);

		public delegate void SendRequestResultDelegate(FxException exception, int taskType, FxReference unit, FxReference patrol, object extraData);


		[OneWay()]
		public void SendRequestResult(FxException exception, int taskType, FxReference unit, FxReference patrol, object extraData)
		{
			if(!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(
					new SendRequestResultDelegate(SendRequestResult), 
					new object[]{exception, taskType, unit, patrol, extraData});
			}
			else
			{
				if (this.SendRequestResultArrived != null)
					this.SendRequestResultArrived(this,new FxRequestResultEventArgs(exception, taskType, unit, patrol, extraData));
			}
		}
				
		public event FxRequestResultEventHandler SendRequestResultArrived;
		#endregion

		public virtual System.DateTime GetServerDateTime()
		{
			return System.DateTime.Now;
		}		

		public virtual void ActionIsRequired()
		{
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

        public static bool ValidateWithoutConnection(string dbConnection, string str)
        {
            Dictionary<string, byte[]> users = new Dictionary<string, byte[]>();

            using (OleDbConnection conn = new OleDbConnection(dbConnection))
            {
                conn.Open();
                using (OleDbCommand comm = new OleDbCommand("SELECT * FROM Users", conn))
                {
                    using (OleDbDataReader reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            users.Add((string)reader["InternalName"], (byte[])reader["Password"]);
                        }
                    }
                }
            }

            byte[] pasw = users[DefaultUsers.Administrator.ToString()];

            string adminPassword = null;
            using (FxEncrypter encrypter = new FxEncrypter())
            {
                adminPassword = encrypter.Decrypt(pasw) as string;                
            }

            if (adminPassword != null)
            {
                return adminPassword.Equals(str);
            }
            else if (string.IsNullOrEmpty(adminPassword) && string.IsNullOrEmpty(str))
            {
                return true;
            }

            return false;

        }

        public static void SleepCurrentThread()
        {
            Thread.Sleep(0);
            Application.DoEvents();
        }
	}
}
