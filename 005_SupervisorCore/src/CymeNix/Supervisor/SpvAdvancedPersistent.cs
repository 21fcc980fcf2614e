/*
 * Holds the client's startup connection settings: execution mode, server name and port, client
 * port and database settings. Each setting has visibility or enabled flags that the UI follows
 * through the *Changed events. Switching to client mode shows the server fields and hides the
 * database settings, and every other mode does the reverse. Changes to the mode, server name,
 * server port or client port set clientHaltRequired. A database connection string change sets
 * serverHaltRequired. The nested SpvAddServer dialog lets the user test a server over remoting and
 * then append it to the startup configuration's server list.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Web;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Database;

namespace CymeNix.Supervisor
{
	[FxClass(Viewers = FxClassViewers.Internal )]
	public class SpvAdvancedPersistent : FxObject
	{
		/// <summary>
		/// Set to true by the ExecutionMode, ServerName, ServerPort and ClientPort setters. Within
		/// this class it is cleared only by the constructor.
		/// </summary>
		public bool clientHaltRequired;
		/// <summary>
		/// Set only by the handler for DatabaseSettings connection string changes.
		/// </summary>
		public bool serverHaltRequired;
		FxExecutionModes executionMode;
		public event EventHandler ExecutionModeChanged;
		bool executionModeVisible;
		public event EventHandler ExecutionModeVisibleChanged;
		string serverName;
		public event EventHandler ServerNameChanged;
		bool serverNameEnabled;
		public event EventHandler ServerNameEnabledChanged;
		bool serverNameVisible;
		public event EventHandler ServerNameVisibleChanged;
		int serverPort;
		public event EventHandler ServerPortChanged;
		bool serverPortEnabled = true;
		public event EventHandler ServerPortEnabledChanged;
		bool serverPortVisible;
		public event EventHandler ServerPortVisibleChanged;
		int clientPort;
		public event EventHandler ClientPortChanged;
		bool clientPortEnabled;
		public event EventHandler ClientPortEnabledChanged;
		bool clientPortVisible;
		public event EventHandler ClientPortVisibleChanged;
		public event EventHandler AddServerVisibleChanged;
		SpvDatabasePath databaseSettings;
		bool databaseSettingsVisible;
		public event EventHandler DatabaseSettingsVisibleChanged;
		
		public SpvAdvancedPersistent()
		{
			// Assigning the field directly skips SetDirty, the halt flag and the event. The three
			// visibility assignments that follow equal the field defaults, so they change nothing
			// and raise no events.
			executionMode = FxExecutionModes.StandAlone;
			ServerNameVisible = false;
			ServerPortVisible = false;
			ClientPortVisible = false;

			DatabaseSettings = new SpvDatabasePath();
			// Connection string edits reach this object only through this subscription, which
			// marks it dirty and requests a server halt.
			DatabaseSettings.ConnectionStringChanged += new EventHandler(DatabaseSettings_ConnectionStringChanged);
			// This setter has no equality check, so it always raises its event.
			DatabaseSettingsVisible = true;

			this.clientHaltRequired = false;
			this.serverHaltRequired = false;
		}
		
		[FxProperty(MaxPerRow = 2)]
		public FxExecutionModes ExecutionMode
		{
			get
			{
				return executionMode;
			}
			set
			{
				if (executionMode != value)
				{
					executionMode = value;
					// AddServerVisible ignores the assigned value and only raises its event. Its
					// getter mirrors ServerNameVisible, so listeners re-read the value after the
					// lines below update it.
					AddServerVisible = true;

					// Only FxClient shows the server fields. StandAlone or any other mode hides
					// them and shows the database settings.
					if (executionMode == FxExecutionModes.FxClient)
					{
						ServerNameVisible = true;
						ServerPortVisible = true;
						DatabaseSettingsVisible = false;
					}
					else
					{
						ServerNameVisible = false;
						ServerPortVisible = false;
						DatabaseSettingsVisible = true;
					}

					SetDirty();
					this.clientHaltRequired = true;

					if (ExecutionModeChanged != null) 
					{
						ExecutionModeChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public FxPropertyOption[] GetExecutionModeOptions()
		{
			ArrayList listOfOptions = new ArrayList();
			// Only these two modes are offered, each with a localized warning shown as its
			// comment.
			listOfOptions.Add(new FxPropertyOption(FxExecutionModes.StandAlone, FxFramework.Framework.Translator.GetLocalizedString("!strEnumFxExecutionModesStandAlone")) { LocalizableComment = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextSpvChangingToStandAlone") });
			listOfOptions.Add(new FxPropertyOption(FxExecutionModes.FxClient, FxFramework.Framework.Translator.GetLocalizedString("!strEnumFxExecutionModesClient")) { LocalizableComment = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextSpvChangingToClient") });
			return (FxPropertyOption[]) listOfOptions.ToArray(typeof(FxPropertyOption));
		}

		public bool ExecutionModeVisible
		{
			get
			{
				return executionModeVisible;
			}
			set
			{
				if (executionModeVisible != value)
				{
					executionModeVisible = value;

					if (ExecutionModeVisibleChanged != null) 
					{
						ExecutionModeVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		[FxProperty(MaxPerRow = 2)]
		public string ServerName
		{
			get
			{
				return serverName;
			}
			set
			{
				if (serverName != value)
				{
					serverName = value;
					SetDirty();
					this.clientHaltRequired = true;

					if (ServerNameChanged != null) 
					{
						ServerNameChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ServerNameEnabled
		{
			get
			{
				return serverNameEnabled;
			}
			set
			{
				if (serverNameEnabled != value)
				{
					serverNameEnabled = value;

					if (ServerNameEnabledChanged != null) 
					{
						ServerNameEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ServerNameVisible
		{
			get
			{
				return serverNameVisible;
			}
			set
			{
				if (serverNameVisible != value)
				{
					serverNameVisible = value;

					if (ServerNameVisibleChanged != null) 
					{
						ServerNameVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		[FxProperty(MaxPerRow = 2)]
		public int ServerPort
		{
			get
			{
				return serverPort;
			}
			set
			{
				if (serverPort != value)
				{
					serverPort = value;
					SetDirty();
					this.clientHaltRequired = true;

					if (ServerPortChanged != null) 
					{
						ServerPortChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ServerPortEnabled
		{
			get
			{
				return serverPortEnabled;
			}
			set
			{
				if (serverPortEnabled != value)
				{
					serverPortEnabled = value;

					if (ServerPortEnabledChanged != null) 
					{
						ServerPortEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ServerPortVisible
		{
			get
			{
				return serverPortVisible;
			}
			set
			{
				if (serverPortVisible != value)
				{
					serverPortVisible = value;
					// Forwards the change so that listeners bound to AddServerVisible refresh.
					AddServerVisible = value;
					if (ServerPortVisibleChanged != null) 
					{
						ServerPortVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ClientPortEnabled
		{
			get
			{
				return clientPortEnabled;
			}
			set
			{
				if (clientPortEnabled != value)
				{
					clientPortEnabled = value;

					if (ClientPortEnabledChanged != null) 
					{
						ClientPortEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool ClientPortVisible
		{
			get
			{
				return clientPortVisible;
			}
			set
			{
				if (clientPortVisible != value)
				{
					clientPortVisible = value;

					if (ClientPortVisibleChanged != null) 
					{
						ClientPortVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		
		[FxProperty(MaxPerRow = 2)]
		public int ClientPort
		{
			get
			{
				return clientPort;
			}
			set
			{
				if (clientPort != value)
				{
					clientPort = value;
					SetDirty();
					this.clientHaltRequired = true;

					if (ClientPortChanged != null) 
					{
						ClientPortChanged(this, EventArgs.Empty);
					}

				}
			}
		}

		public FxPropertyOption[] GetServerNameOptions()
		{
			FxStartupManager fxStartupManager	 =new FxStartupManager();
			FxStartupSettings settings = fxStartupManager.ReadFromStartupConfig();
			ArrayList listOfOptions = new ArrayList();
			// The current name always comes first, even when it is null. Config entries that match
			// it case-insensitively are skipped, so "HostA" and "hosta" appear once. When the
			// current name is null, every config entry is added.
			listOfOptions.Add(new FxPropertyOption(serverName,serverName));
			if (settings.Servers !=null)
			{
				foreach (string s in settings.Servers)
				{
					if(serverName ==null || s.ToLower() != serverName.ToLower())
						listOfOptions.Add(new FxPropertyOption(s,s));
				}
			}

			return (FxPropertyOption[]) listOfOptions.ToArray(typeof(FxPropertyOption));
		}

		[FxCommand]
		public void AddServer()
		{
			// The dialog starts with the current name and port. Only a non-empty result is copied
			// back. Cancel empties the dialog's name, so ServerName and the halt flag stay
			// unchanged.
			SpvAddServer sas = new SpvAddServer(serverName,serverPort);
			using(FxForm form = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.RegularViewer,new object[]{sas},null,false))
			{
				form.ShowDialog();
				if (sas.ServerName != null && sas.ServerName != "")
					ServerName = sas.ServerName;
			}
		}
		
		/// <summary>
		/// The getter always follows ServerNameVisible, and the setter's value is discarded.
		/// </summary>
		public bool AddServerVisible
		{
			get
			{
				return this.ServerNameVisible;
			}
			set
			{
				if (AddServerVisibleChanged != null) 
				{
					AddServerVisibleChanged(this, EventArgs.Empty);
				}			
			}
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.DescriptionExpanded)]
		public SpvDatabasePath DatabaseSettings
		{
			get
			{
				return databaseSettings;
			}
			set
			{
				if (databaseSettings != value)
				{
					databaseSettings = value;
				}
			}
		}

		public bool DatabaseSettingsVisible
		{
			get
			{
				return databaseSettingsVisible;
			}
			set
			{
				// There is no equality check, so every assignment raises the event.
				databaseSettingsVisible = value;

				if (DatabaseSettingsVisibleChanged != null) 
				{
					DatabaseSettingsVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		private void DatabaseSettings_ConnectionStringChanged(object sender, EventArgs e)
		{
			this.SetDirty();
			this.serverHaltRequired = true;
		}


		#region Classes

		/// <summary>
		/// A modal dialog object that checks a candidate server and adds it to the startup
		/// configuration's server list.
		/// </summary>
		[FxClass(UIClass=true, CommandDock = DockStyle.Bottom, FormWidth = 450, FormHeight = 200,
			RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
		internal class SpvAddServer : FxObject
		{
			string selectedServer = "";
			string serverName = "";
			int serverPort;
			bool checkServerEnabled;
			public event EventHandler CheckServerEnabledChanged;
			bool addServerEnabled;
			public event EventHandler AddServerEnabledChanged;
			
			public SpvAddServer(string selectedServer, int serverPort)
			{
				// A null is replaced by "" so the later ToLower calls on selectedServer do not
				// throw.
				this.selectedServer = selectedServer == null ? "":selectedServer;
				this.serverPort = serverPort;
			}

			[FxProperty(Label="!strPropertySpvAdvancedPersistentServerNameLabel", EditInViewers=true)]
			public string ServerName
			{
				get
				{
					return serverName;
				}
				set
				{
					if (serverName != value)
					{
						serverName = value;
						// Any edit disables AddServer until CheckServer succeeds again.
						// CheckServer is enabled only for a non-empty name.
						AddServerEnabled = false;
						CheckServerEnabled = serverName != null && serverName.Length>0;		
					}
				}
			}

			[FxCommand (LayoutAtEnd=true)]
			public void CheckServer()
			{
				// The name is rejected if it matches, ignoring case, either the server it was
				// opened with or any server in the startup config.
				bool equal = false;
				if (this.serverName.ToLower() == this.selectedServer.ToLower())
				{
					equal = true;
				}
				else
				{
					FxStartupManager sm = new FxStartupManager();
					FxStartupSettings settings = sm.ReadFromStartupConfig();
					if (settings.Servers != null && settings.Servers.Length > 0)
					{
						for (int i = 0; i < settings.Servers.Length && equal == false; i++)
						{
							if (settings.Servers[i].ToLower() == this.serverName.ToLower())
								equal = true;
						}
					} 
				}
				// Stays true unless a channel named "SpvChannel" is already registered, in which
				// case that channel is reused and left in place.
				bool registerChannel = true;
				if(equal)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageServerIsAlreadyInList","!strMessageBoxTitleError", MessageBoxIcon.Error );
					return;
				}
				if (ChannelServices.RegisteredChannels != null && ChannelServices.RegisteredChannels.Length > 0)
				{
					for (int intIndex = 0; intIndex < ChannelServices.RegisteredChannels.Length && registerChannel!= false; intIndex++)
					{
						if (ChannelServices.RegisteredChannels[intIndex].ChannelName == "SpvChannel")
							registerChannel = false;
					}
				}
				string sProtocol = FxLoader.DefaultProtocol.ToString();
				int nClientPort = FxLoader.DefaultClientPort;
				try
				{
					if (registerChannel == true)
					{
						try
						{
							// If registration fails, the channel is unregistered and the exception
							// is rethrown into the outer catch, which shows the connection error.
							FxLoader.RegisterChannel(sProtocol, nClientPort, false);
						}
						catch
						{
							FxLoader.UnregisterChannel(sProtocol, nClientPort);
							throw;
						}
					}
					// The URI combines the protocol, the entered host, the port passed to the
					// constructor and the "vsapp/Validator" path. It is URL-decoded before
					// connecting.
					UriBuilder uriBuilder = new UriBuilder(sProtocol, this.ServerName, serverPort, "vsapp/Validator");
					FxValidator validator = (FxValidator) RemotingServices.Connect(typeof(FxValidator), HttpUtility.UrlDecode(uriBuilder.Uri.AbsoluteUri));
					// The returned list is discarded. Any exception from this call skips the
					// enable and goes to the error message.
					validator.GetUserList(); // test if we can connect 
					this.AddServerEnabled = true;
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strEnumSpvUnitStatesOk","!strMethodSpvAddServerCheckServerCaption",MessageBoxIcon.Information );
				}
				catch(Exception ex)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageErrorConnectingToServer", ex, "!strMessageBoxTitleError", MessageBoxIcon.Error );
				}
				finally
				{
					// A channel registered by this method is unregistered whether the check
					// succeeds or fails. Errors during unregistration are ignored.
					if (registerChannel)
						try 
						{
							FxLoader.UnregisterChannel(sProtocol, nClientPort);
						}
						catch {}
				}
			}

			[FxProperty(NoDB=true, NoUI=true)]
			public bool CheckServerEnabled
			{
				get
				{
					return checkServerEnabled;
				}
				set
				{
					checkServerEnabled = value;

					if (CheckServerEnabledChanged != null) 
					{
						CheckServerEnabledChanged(this, EventArgs.Empty);
					}
				}
			}


			[FxCommand (Caption = "!strMethodFxLoginFormAcceptCaption",LayoutAtEnd=true)]
			public void AddServer()
			{
				FxStartupManager sm = new FxStartupManager();
				FxStartupSettings settings = sm.ReadFromStartupConfig();
				// With two config servers and the selected server not among them, length is
				// 2+1+1=4, giving [s0, s1, selected, new]. If the selected server is found, the
				// result is [s0, s1, new]. With no list, the result is [selected, new].
				int length = settings.Servers != null ? settings.Servers.Length+1:1;
				bool equal = false;
				if (settings.Servers != null)
				{
					for (int i = 0; i < settings.Servers.Length && equal == false; i++)
					{
						// Only selectedServer is compared here. CheckServer is where the new name
						// is rejected if it is already listed.
						if (settings.Servers[i].ToLower() == this.selectedServer.ToLower())
							equal = true;
					}
				}
				if (equal == false)
				{
					length++;
				}
				string[] arrayServers = new string[length];
				if (settings.Servers != null)
				{
					for (int i=0; i < settings.Servers.Length; i++)
					{
						arrayServers[i] = settings.Servers[i];
					}
				}
				if (equal == false )
					arrayServers[arrayServers.Length-2]= this.selectedServer;
				arrayServers[arrayServers.Length-1]= this.serverName;

				// The whole array replaces the stored list. Closing the viewer ends the ShowDialog
				// call in the outer AddServer.
				settings.Servers = arrayServers;
				sm.WriteToStartupConfig(settings);
				CloseViewers();
			}

	
			[FxProperty(NoDB=true, NoUI=true)]
			public bool AddServerEnabled
			{
				get
				{
					return addServerEnabled;
				}
				set
				{
					addServerEnabled = value;

					if (AddServerEnabledChanged != null) 
					{
						AddServerEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		
			[FxCommand (Caption = "!strMethodFxLoginFormCancelCaption", LayoutAtEnd=true)]
			public void Cancel()
			{
				// An empty name makes the outer AddServer's non-empty check leave ServerName
				// unchanged.
				this.serverName="";
				CloseViewers();
			}

		}

		#endregion
	}

}
