/*
 * Starts a desktop process that chooses an execution mode from its command-line arguments and runs
 * the matching life cycle: stand-alone (a server in this domain plus a client in its own AppDomain
 * on a separate STA thread), server only (with a trace console window), or remote client (with a
 * retry loop). Before that, Main looks for other processes with the same name, offers to kill
 * them, and kills child video and audio processes. Parsed arguments are copied into static fields,
 * which ClientThread reads from its own thread, so Main sets them before starting that thread. The
 * whole body repeats while mustRestartClient is set, either by the stand-alone client thread or by
 * the remote-client branch.
 */
using System;
using System.Collections;
using CymeNix.Framework;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework.Objects;
using Supervisor.Tools.Audio;
using System.ServiceProcess;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.WinUI;

namespace CymeNix.Supervisor.Loaders.Manager
{
	public class SpvStandAloneServerLoader
	{
		/// <summary>
		/// Lives in the separate client domain and derives from MarshalByRefObject, so ClientThread
		/// calls it through a proxy across the domain boundary. Static fields belong to each
		/// AppDomain, so every value the client needs arrives as a parameter instead of being read
		/// from the outer statics.
		/// </summary>
		private class SpvStandAloneClientLoader : MarshalByRefObject
		{
			/// <summary>
			/// The incoming validator is only an input to LoadClient, and the validator LoadClient
			/// returns replaces it before RunClientLifeCycle runs. The returned flag tells
			/// ClientThread whether Main must run another pass of its restart loop.
			/// </summary>
			public bool ClientDomain(bool firstExecution, string licenseNumber, string hardwareKey
				, string licenseOwner, string activationCode, bool freewareMode, bool installMode
				, string culture, FxValidator validator, string applicationName, string applicationDescription
				, string distributorName, bool vavSoundOff, string workStationName, int vavWorkOption, string serverName)
			{
				SpvClientLoader Standalone = new SpvClientLoader();
				validator = Standalone.LoadClient(FxExecutionModes.StandAlone, installMode, culture, validator, null, null, serverName, null, applicationName, distributorName);

				bool restart = Standalone.RunClientLifeCycle(firstExecution, licenseNumber, hardwareKey, licenseOwner
					, activationCode, freewareMode, installMode, validator
					, typeof(SpvWinUIManager), null, applicationName
					, applicationDescription, distributorName, vavSoundOff, workStationName, vavWorkOption);

				return restart;
			} //EOF

			/// <summary>
			/// A null lease means the remoting lease never expires, so the proxy held by
			/// ClientThread stays valid for the whole client life cycle, however long it lasts.
			/// </summary>
			public override object InitializeLifetimeService()
			{
				return null;
			} //EOF
		} //EOC

		/// <summary>
		/// These statics carry parsed arguments from Main into ClientThread and keep their values
		/// across passes of the restart loop, so a value that a later pass does not reassign keeps
		/// the earlier one.
		/// </summary>
		private static string culture;
		private static FxValidator validator;
		private static string licenseNumber = String.Empty;
		private static string hardwareKey = String.Empty;
		private static string licenseOwner = String.Empty;
		private static string activationCode = String.Empty;
		/// <summary>
		/// Changes only when the FreewareMode argument is exactly "1" or "0"; any other value, or
		/// none, leaves the previous setting.
		/// </summary>
		private static bool freewareMode = false;
		private static string applicationName=String.Empty;
		private static string applicationDescription=String.Empty;
		private static string distributorName=String.Empty;
		/// <summary>
		/// Set to true when no license number is given; nothing resets it, so it stays true for any
		/// later restart in the same process.
		/// </summary>
		private static bool firstExecution = false;
		private static bool installMode = false;
		private static bool vavSoundOff = false;
		private static int vavWorkOption = 0;
		private static string workStationName = String.Empty;
		/// <summary>
		/// Controls Main's do-while loop. ClientThread writes it in stand-alone mode and the
		/// remote-client branch writes it in client mode; it is cleared at the start of every pass.
		/// </summary>
		private static bool mustRestartClient = false;
		private static string serverName = string.Empty;
		/// <summary>
		/// Read from the diagnostics switch named "InitialDelay" in the application configuration;
		/// when it is enabled, Main sleeps 60 seconds before doing anything else.
		/// </summary>
		static BooleanSwitch initialDelay = new BooleanSwitch("InitialDelay", null);
		private static bool InitialDelay
		{
				get { return SpvStandAloneServerLoader.initialDelay.Enabled; }
		}
		[STAThread]
		private static void Main(string[] args)
		{
			// Starts as StandAlone, so the catch-all handler below has a mode to test even when an
			// exception happens before the arguments are parsed, and it then shows the error
			// dialog.
			FxExecutionModes	mode=FxExecutionModes.StandAlone;

			if (InitialDelay) Thread.Sleep(TimeSpan.FromSeconds(60));

			FxParameter[] customizableParams;
			// These declarations are handed to FxLoader.ProcessArguments. The lookups below read
			// the resulting table with lower-case keys such as "licensenumber".
			customizableParams = new FxParameter[]{ 	new FxParameter("LicenseNumber",false,null,"license application number")
															,new FxParameter("HardwareKey",false,null,"hardware dependant key")
															,new FxParameter("LicenseOwner",false,null,"license owner")
															,new FxParameter("ActivationCode",false,null,"code to activate the license")
															,new FxParameter("FreewareMode",false,null,"with 1 value enables freeware mode")
															,new FxParameter("ApplicationName",false,null,"Customizable name of the application")
															,new FxParameter("ApplicationDescription",false,null,"Customizable name of the product")
															,new FxParameter("DistributorName",false,null,"Customizable name of the distributor")
                                        ,new FxParameter("ExecutionMode",false,null,"standalone | server | client")
                                        ,new FxParameter("Database", false, null, "\"connection string\"")
                                        ,new FxParameter("Protocol", false, FxLoader.DefaultProtocol, "TCP | HTTP")
                                        ,new FxParameter("ClientPort", false, FxLoader.DefaultClientPort.ToString(), "client port")
                                        ,new FxParameter("ServerPort", false, FxLoader.DefaultServerPort.ToString(), "server port")
                                        ,new FxParameter("ServerName", false, FxLoader.DefaultServerName, "server name/address")
                                        ,new FxParameter("ApplicationDataPath", false, null, "path to keep user files")
                                        ,new FxParameter("DBculture", false, null, "database language and culture")
															,new FxParameter("UIculture", false, null, "user interface language and culture")
															,new FxParameter("InstallMode", false, null, "Does first execution time tasks")
															,new FxParameter("VAVSoundOff", false, null, "If true deactivates always VAV sound")
															,new FxParameter("WorkStationName", false, null, "Name of client workstation")
                                        ,new FxParameter("VAVWorkOption", false, null, "Vav work option. 0 is default, 1 to show event or 2 to connect to vav unit.")
                                        ,new FxParameter("InstallOption", false, "0", "When install indicate if user is installing server or standalone.")
                                        ,new FxParameter("MoveData", false, null, "Indicate that supervisor have to move not corrupted data to given database.")
													};
			// Each pass re-reads the arguments and reruns the chosen mode. The loop repeats only
			// when a client life cycle asked for a restart.
			do
			{
				mustRestartClient = false;
				// Declared inside the loop so the catch-all handler can tell whether the failing
				// pass was a move-data run.
				string pathToMoveData = null;
				try
				{
					// Check if supervisor is running.
					string supervisorProcessName = "SupervisorVS";
					// Uses the name of the running executable, so the instance check works under
					// any file name; the literal is only the starting value.
					using (var currentProcess = Process.GetCurrentProcess())
						supervisorProcessName = currentProcess.ProcessName;
					// Only the count matters here, so every Process handle is disposed at once.
					// The array length stays valid after its entries are set to null.
					Process[] runningInstances = Process.GetProcessesByName(supervisorProcessName);
					for (int i = 0; i < runningInstances.Length; i++)
					{
						runningInstances[i].Dispose();
						runningInstances[i] = null;
					}
					// The list includes this process, so a length above 1 means at least one other
					// instance is running. Answering No throws FxManyInstancesException, which the
					// outer handler swallows silently, and Main then ends because
					// mustRestartClient is false.
					if (runningInstances.Length > 1)
					{
						string message= @"Other " + supervisorProcessName + " is running in this machine!, restart supervisor?" + Environment.NewLine
							+ @"Press yes to restart supervisor or no to cancel execution" + Environment.NewLine + Environment.NewLine
							+ @"¡Otro " + supervisorProcessName + " está siendo ejecutado en está máquina!, ¿reiniciar el supervisor?" + Environment.NewLine
							+ @"Pulsa si para reinicar el proceso o no para cancelar la ejecución";
						DialogResult areUSure = MessageBox.Show(message, "Supervisor Error", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
						if (areUSure == DialogResult.Yes)
						{
							Process currentProcess = Process.GetCurrentProcess();
							// The process list is queried again because the earlier handles were
							// disposed. Comparing each Id with the current one spares this
							// process, and every handle is disposed whether it was killed or not.
							runningInstances = Process.GetProcessesByName(supervisorProcessName);
							// Kill supervisor except current process.
							if (runningInstances != null)
								for (int i = 0; i < runningInstances.Length; i++)
								{
									if (currentProcess.Id != runningInstances[i].Id)
										runningInstances[i].Kill();
									runningInstances[i].Dispose();
									runningInstances[i] = null;
								}
						}
						else
							throw new FxManyInstancesException();
					}
					// If more instances, supervisor shoud be stoped. Otherwise will kill child process here.
					SpvVideoPlayer.KillVideoProcess();
					SpvAudio.KillProcess(null);

					// Entries are cast to string below. A Hashtable returns null for a missing
					// key, so absent arguments become null rather than throwing.
					Hashtable arguments = FxLoader.ProcessArguments(args, customizableParams, null);
					// To know if there is data to move.
					pathToMoveData = (string)arguments["movedata"];
					licenseNumber=(string)arguments["licensenumber"];
					hardwareKey=(string)arguments["hardwarekey"];
					licenseOwner=(string)arguments["licenseowner"];
					activationCode=(string)arguments["activationcode"];
					if ((string)arguments["freewaremode"]=="1")
					{
						freewareMode = true;
					}
					else if ((string)arguments["freewaremode"]=="0")
					{
						freewareMode = false;
					}
					applicationName=(string)arguments["applicationname"];
					applicationDescription=(string)arguments["applicationdescription"];
					distributorName=(string)arguments["distributorname"];
					workStationName=(string)arguments["workstationname"];
					if (arguments.Contains("installmode"))
					{
						// Only the text "yes", in any letter case, turns install mode on; a
						// present argument with any other value turns it off.
						installMode = ((string)arguments["installmode"]).ToLower() == "yes";
					}
					// A missing license number marks this run as a first execution.
					if (licenseNumber==null)
					{
						firstExecution = true;
					}
					string executionMode=(string)arguments["executionmode"];
					// The mode name is parsed ignoring case, so "client" and "Client" give the
					// same value. An unknown name throws, and the outer handler shows that
					// message.
					mode= executionMode==null ? FxExecutionModes.StandAlone :(FxExecutionModes)Enum.Parse(typeof(FxExecutionModes), executionMode, true);
					// An InstallOption of "1" requests a server reset and "2" a client reset; any
					// other value, including the declared default "0", leaves the startup
					// configuration untouched.
					bool resetServer = (string)arguments["installoption"] == "1";
					bool resetClient = (string)arguments["installoption"] == "2";
					serverName = (string)arguments["servername"];
					string serverPort = (string)arguments["serverport"];
					string clientPort = (string)arguments["clientport"];
					// When installing RescueTool throws a client, because we need to install the server, we will set the execution mode to standalone.
					if (resetServer && mode == FxExecutionModes.Client && serverName == FxLoader.DefaultServerName)
					{
						// Writes stand-alone mode into the startup configuration so that later
						// launches also start stand-alone, then switches this run to stand-alone
						// as well.
						FxStartupManager configManager = new FxStartupManager();
						FxStartupSettings configSettings = configManager.ReadFromStartupConfig();
						configSettings.ExecutionMode = FxExecutionModes.StandAlone;
						configManager.WriteToStartupConfig(configSettings);
						mode = FxExecutionModes.StandAlone;
					}
               else if (resetClient)
               {
                  // When installing a client, the startup configuration is reset to a client of the default server and ports.
                  if (mode == FxExecutionModes.StandAlone || serverName != FxLoader.DefaultServerName)
                  {
                     // Nothing is rewritten when the mode is Server with the default server name,
                     // or already Client with the default server name. In every other case the
                     // configuration and the local serverName, serverPort and clientPort are
                     // reset, so the client branch below connects with the default values.
                     FxStartupManager configManager = new FxStartupManager();
							FxStartupSettings configSettings = configManager.ReadFromStartupConfig();
							configSettings.ExecutionMode = FxExecutionModes.Client;
							configSettings.ServerName = FxLoader.DefaultServerName;
							configSettings.ServerPort = FxLoader.DefaultServerPort.ToString();
							configSettings.ClientPort = FxLoader.DefaultClientPort.ToString();
							configManager.WriteToStartupConfig(configSettings);
							mode = FxExecutionModes.Client;
							serverName = FxLoader.DefaultServerName;
							serverPort = FxLoader.DefaultServerPort.ToString();
							clientPort = FxLoader.DefaultClientPort.ToString();
						}

					}
					switch (mode)
					{
						case FxExecutionModes.StandAlone:
							// The server runs here on the main thread, and in stand-alone mode the
							// client runs beside it in its own domain.
							SpvServerLoader Standalone = new SpvServerLoader();
							// Do not start client now if move data option is selected.
							Standalone.LoadServer(mode, installMode, (string)arguments["uiculture"], (string)arguments["database"], (string)arguments["protocol"]
								, (string)arguments["serverport"], applicationName, applicationDescription, distributorName
								, licenseOwner, pathToMoveData);
							// When a move-data path is given, the client part is skipped entirely
							// and the branch goes straight to tracing and disposal.
							if (string.IsNullOrEmpty(pathToMoveData))
							{
								Trace.WriteLine("---> Supervisor VS has started <---");
								// These statics must be set before the thread starts, because
								// ClientThread reads them when it builds the client domain.
								validator = new FxValidator();
								culture= (string)arguments["uiculture"];
								vavSoundOff = (string)arguments["vavsoundoff"] == "1";
                              vavWorkOption = FxStringOperation.ConvertStringToInt((string)arguments["vavworkoption"], 0);
								Thread Standalonecli = new Thread(new ThreadStart(ClientThread));
								// The apartment state has to be set before Start; the client's
								// Windows Forms UI needs an STA thread.
								Standalonecli.SetApartmentState(ApartmentState.STA);
								Standalonecli.Start();
								FxFramework.Framework.CloseSplashWindow();
								// A form-less message loop runs on the main thread until
								// ClientThread calls Application.Exit at the end of the client
								// life cycle.
								Application.Run();
								// Join makes sure the client thread has written mustRestartClient
								// before the do-while condition reads it.
								Standalonecli.Join();
								Application.DoEvents();
							}
							Trace.WriteLine("---> Supervisor VS has finished <---");
							FxFramework.Framework.Dispose();
							break;
						case FxExecutionModes.Server:
							Trace.WriteLine("Supervisor Server");
							SpvServerLoader server = new SpvServerLoader();
							server.LoadServer(mode, installMode, (string)arguments["uiculture"], (string)arguments["database"], (string)arguments["protocol"]
								, (string)arguments["serverport"], applicationName, applicationDescription, distributorName
								, licenseOwner, pathToMoveData);
							FxFramework.Framework.CloseSplashWindow();
							// In install mode or during a move-data run, the server loads and the
							// branch ends without a console window or a message loop.
							if (!installMode && string.IsNullOrEmpty(pathToMoveData))
							{
								FxServerConsole console = new FxServerConsole();
								console.ShowInTaskbar = true;
								console.SetDesktopLocation(0, 0);
								console.Show();
								// Sends all Trace output to the console window, so the port
								// message below and later server traces appear there.
								FxServerConsoleTraceListener listener = new FxServerConsoleTraceListener(console);
								Trace.Listeners.Add(listener);


                        // Both a missing and an empty ServerPort argument are reported as the
                        // default port.
                        if (arguments["serverport"] == null || (string)arguments["serverport"] == string.Empty)
									Trace.WriteLine("Listening for clients in default port...");
								else
									Trace.WriteLine("Listening for clients in port " + arguments["serverport"] + "...");

                        // Pumps messages for the console window until the loop ends; only after
                        // that is the framework disposed.
                        Application.Run();
								Application.DoEvents();
								FxFramework.Framework.Dispose();
							}
							break;
						case FxExecutionModes.Client:
							// If installMode is true we need to wait for the service
							if (installMode)
							{
                        // Waits at most 30 seconds for the named Windows service to reach Running.
                        // A timeout, a missing service or any other failure is only traced, and
                        // the connection attempts go ahead anyway.
                        try
                        {
                           using (ServiceController serviceController = new ServiceController("SupervisorVS Service"))
                              serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                        }
                        catch
                        {
                           Trace.WriteLine("Error waiting for supervisor service");
                        }
							}
							// done ends the loop after a successful life cycle or a Cancel.
							// aborted ends it after a Cancel, or in install mode on the eleventh
							// failed attempt, since count > 10 first holds when count reaches 11.
							bool connected=false;
							int count=0;
							culture = (string)arguments["uiculture"];
							string protocol = (string)arguments["protocol"];
							vavSoundOff = (string)arguments["vavsoundoff"] == "1";
							bool done=false;
							bool aborted=false;
							bool authenticationError = false;
							bool repairingDB = false;
							int percentageRepairing = 0;
							bool supervisorError = false; // Packages differ
							// connected and supervisorError are reset on each pass. connected is
							// set only by the connection-type handlers below and signals that a
							// retry or a dialog is needed.
							while (!done && !aborted)
							{
								connected = false;
								supervisorError = false;
								try
								{
									SpvClientLoader loadClient = null;
									try
									{

										loadClient = new SpvClientLoader();
										// The validator returned here goes straight into
										// RunClientLifeCycle. clientPort and serverPort are the
										// locals, which the client reset above may have replaced
										// with defaults.
										FxValidator decoyConnection = loadClient.LoadClient(mode, installMode, culture, null, protocol, clientPort, serverName, serverPort, applicationName, distributorName);
										int workOption = FxStringOperation.ConvertStringToInt((string)arguments["vavworkoption"], 0);
										mustRestartClient = loadClient.RunClientLifeCycle(firstExecution, licenseNumber, hardwareKey, licenseOwner, activationCode, freewareMode,
											installMode, decoyConnection, typeof(CymeNix.Supervisor.WinUI.SpvWinUIManager), null, applicationName, applicationDescription,
											distributorName, vavSoundOff, workStationName, workOption);
										// A restart request unloads the client first, so the next
										// pass of the outer loop can load it again on the same
										// client port.
										if (mustRestartClient)
										{
											loadClient.UnloadClient((string)arguments["protocol"], int.Parse(clientPort));
										}
										done=true;
									}
									catch (Exception ex)
									{
										// Cleans up whatever was loaded, stores SessionValidated
										// in authenticationError and disposes the framework, then
										// rethrows so the typed handlers below can sort the error.
										// Other exception types escape to the outer catch-all,
										// which ends this pass.
										Trace.WriteLine("Error loading client: " + ex.Message);
										if (loadClient != null)
										{
											authenticationError = loadClient.SessionValidated;
											loadClient.UnloadClient((string)arguments["protocol"],int.Parse(clientPort));
										}
										if (FxFramework.Framework != null)
											FxFramework.Framework.Dispose();
										throw;
									}
								}
								catch (SocketException ex)
								{
									Trace.WriteLine("Error loading client, SocketException: " + ex.Message);
									// A socket failure counts as the server not answering and
									// leads to the retry handling below.
									connected = true;
								}
								catch (RemotingException ex)
								{
									Trace.WriteLine("Error loading client, RemotingException: " + ex.Message);
									// The server reports repair progress in the message text as
									// the prefix followed by a number; for example,
									// "RepairingSpvVSDatabase 45" yields 45. A remainder that does
									// not parse leaves the previous percentage.
									if (ex.Message.StartsWith("RepairingSpvVSDatabase"))
									{
										repairingDB = true;
										try
										{
											percentageRepairing = Convert.ToInt32(ex.Message.Replace("RepairingSpvVSDatabase", "").Trim());
										}
										catch
										{
										}
									}
									connected = true;
								}
                        catch (FileLoadException ex)
                        {
                           Trace.WriteLine("Error loading client, FileLoadException: " + ex.Message);
                           connected = true;
                           // This case should only happen when the client has been upgraded
                           // and the server has not been upgraded yet.
                           if (mode == FxExecutionModes.Client)
                              supervisorError = true;
                        }
								if (connected)
								{
									// In install mode a failure is retried quietly once a second,
									// with no dialog until the attempts run out.
									if (installMode)
									{
										count++;
										if (count>10)
										{
											aborted=true;
											MessageBox.Show("The Supervisor Server does not answer yet. "+
												"When the installation is finished, try again to run the client manually."+Environment.NewLine+Environment.NewLine+
												"El Supervisor Servidor no contesta. Cuando termine la instalación intente otra vez arrancar el cliente",
												"THE SUPERVISOR SERVER DOES NOT ANSWER / EL SUPERVISOR SERVIDOR NO RESPONDE",MessageBoxButtons.OK, MessageBoxIcon.Error);
										}
										else
											Thread.Sleep(1000);
									}
									else
									{
										string text = "The remote Supervisor Server <"+serverName+"> is not answering right now..."+Environment.NewLine+
											"If server name is incorrect ("+serverName+"), execute RescueTool to fix the problem."+
											Environment.NewLine+Environment.NewLine+
											"El Supervisor Servidor remoto <"+serverName+"> no contesta en este momento."+Environment.NewLine+
											"Si el nombre del servidor no es correcto ("+serverName+"), ejecute RescueTool para arreglar el problema."+Environment.NewLine;
										string title = "SUPERVISOR SERVER MISSING / SUPERVISOR SERVIDOR PERDIDO";
										// The dialog text is chosen in this order: an
										// authentication error first, then a version mismatch,
										// then a database repair, and otherwise the message that
										// the server is not answering.
										if (authenticationError)
										{
											text = "Authentication error, verify password. Beware! This may also be due to the Supervisor Server ("+serverName+") is not answering correctly." + 
												Environment.NewLine+Environment.NewLine+
												"Error de autentificación, verifique la password. Es posible que el Supervisor Servidor no responda correctamente.";
											title = "AUTHENTICATION ERROR / ERROR DE AUTENTICACIÓN";
										}
										else if(supervisorError)
										{
											text = "Please verify the software versions. The Supervisor Client and the Server must be the same version."+Environment.NewLine+Environment.NewLine+
												"Por favor, verifique las versiones de software: El Supervisor Cliente y el Servidor deben ser de la misma versión.";
											title = "SUPERVISOR INCORRECT VERSION / VERSIÓN INCORRECTA DE SUPERVISOR";
										}
										else if (repairingDB)
										{
											text = "The Supervisor Server is reparing the database. Please wait, this action may take several minutes."+
												Environment.NewLine+
												Environment.NewLine+
												"El Supervisor Servidor está reparando la base de datos. Por favor espere, está operación puede llevar varios minutos"+
												Environment.NewLine+
												Environment.NewLine+
												percentageRepairing.ToString()+"%";
											title = "Repairing database / Reparando la base de datos";
										}

										DialogResult result=MessageBox.Show(text, title, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
										aborted = result == DialogResult.Cancel;
										// Retry re-reads the UI culture from the startup
										// configuration for the next attempt; Cancel ends the loop
										// with both aborted and done set.
										if (!aborted)
										{
											FxStartupManager configManager = new FxStartupManager();
											FxStartupSettings configSettings = configManager.ReadFromStartupConfig();
											culture = configSettings.UIculture;
										}
										else
											done = true;
									}
								}
							}
							break;
					}
				}
				catch(FxChangingNotAllowException)
				{
					Trace.WriteLine("Do nothing, supervisor is changing from client to stand alone");
				}
				catch(FxManyInstancesException)
				{
				}
				catch(Exception ex)
				{
					// Errors during move-data runs and in server mode produce no dialog; every
					// other error shows its message. After any caught error, the loop repeats only
					// if mustRestartClient was already set during this pass.
					if (string.IsNullOrEmpty(pathToMoveData) && mode != FxExecutionModes.Server)
					{
						MessageBox.Show(ex.Message, "Supervisor Error");
					}
				}

				if (mustRestartClient)
					Trace.WriteLine("Restart Client");

			}
			while(mustRestartClient);
		} //EOF

		[STAThread]
		private static void ClientThread()
		{
			// Creates a new domain and a proxy to a loader object inside it. All values are passed
			// explicitly, because the new domain has its own, unset copies of these statics.
			AppDomain currentDomain = AppDomain.CreateDomain("SupervisorClient");
			SpvStandAloneClientLoader Standalone= (SpvStandAloneClientLoader)currentDomain.CreateInstanceAndUnwrap(typeof(SpvStandAloneClientLoader).Assembly.FullName, typeof(SpvStandAloneClientLoader).FullName);
			// The result is written back to the static that Main reads after Join to decide
			// whether to run another pass.
			mustRestartClient=Standalone.ClientDomain(firstExecution, licenseNumber, hardwareKey, licenseOwner, activationCode, freewareMode, installMode
				, culture, validator, applicationName, applicationDescription, distributorName
				, vavSoundOff, workStationName, vavWorkOption, serverName);
			// Ends Application.Run on the main thread, which lets Main continue to Join.
			Application.Exit();
		} //EOF
	} //EOC
} //EON
