/*
 * Starts the Supervisor client and runs its login, licensing and main-window cycle. LoadClient
 * must be called first: it stores the connection settings, substituting FxLoader defaults for
 * empty values, and RunClientLifeCycle reads those fields to configure every SpvClient it creates.
 * RunClientLifeCycle then loops, one pass per client instance: a login dialog, a session, a saved
 * login event, license checks, an optional license dialog, a unit-count limit, the root viewer and
 * finally a logout record. The loop ends when the user cancels, a license rule stops the run, or
 * install mode completes. The last user name is remembered in a field across passes.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Remoting.Lifetime;
using System.IO;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.Events;
using CymeNix.Framework.Install;
using CymeNix.Framework.Licenses;
using CymeNix.Framework.WinUI.Forms;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;

namespace CymeNix.Supervisor
{
	public class SpvClientLoader : FxClientLoader
	{
		/// <summary>
		/// Set by LoadClient and copied onto each new SpvClient in RunClientLifeCycle.
		/// </summary>
		private FxExecutionModes		executionMode;
		private string					serverName;
		private int						serverPort;
		private int						clientPort;
		private string					protocol;
		/// <summary>
		/// Login event saved at session start; its cached copy is edited at logout to record the
		/// exit time.
		/// </summary>
		private SpvLoginEvent			loginEvent;
		/// <summary>
		/// Reset at the start of each RunClientLifeCycle call and set once a session is obtained.
		/// </summary>
		private bool					sessionValidated = false;
		/// <summary>
		/// Persists across passes and calls so the login form can be pre-filled with the previous
		/// user.
		/// </summary>
		private string					lastUserLogin = string.Empty;


		public FxValidator LoadClient(
						FxExecutionModes executionMode,
						bool installMode,
						string culture,
						FxValidator validator,
						string protocol,
						string clientPort,
						string serverName,
						string serverPort,
						string applicationName,
						string distributorName
						)
		{
			this.executionMode = executionMode;
			// Null or empty arguments fall back to the FxLoader defaults for server name and
			// protocol.
			this.serverName = serverName != null && serverName != string.Empty ? serverName : FxLoader.DefaultServerName;
			this.protocol = protocol != null && protocol != string.Empty ? protocol : FxLoader.DefaultProtocol;
			// Non-empty port strings go through int.Parse, so "8090" becomes 8090 and a
			// non-numeric value throws FormatException.
			this.clientPort = clientPort != null && clientPort != string.Empty ? int.Parse(clientPort) : FxLoader.DefaultClientPort;
			this.serverPort = serverPort != null && serverPort != string.Empty ? int.Parse(serverPort) : FxLoader.DefaultServerPort;


			// The resolved field values are passed on rather than the raw arguments, together with
			// SpvTranslator as the translator type.
			return base.LoadClient(
				executionMode,
				culture,
				typeof(SpvTranslator),
				validator,
				this.protocol,
				this.clientPort,
				this.serverName,
				this.serverPort,
				applicationName,
				typeof(FxValidator));
 
		}


		/// <summary>
		/// True once a session was obtained during the latest RunClientLifeCycle call, even if a
		/// license check ended the run afterwards.
		/// </summary>
		public bool SessionValidated
		{
			get { return this.sessionValidated; }
		}


		/// <summary>
		/// Returns the restart flag of the last client pass that completed normally. Socket,
		/// remoting and file-load exceptions are traced and rethrown, while any other exception is
		/// shown in a message box and the method returns.
		/// </summary>
		public bool RunClientLifeCycle(
							bool			firstExecution,
							string			licenseNumber,
							string			hardwareKey,
							string			licenseOwner,
							string			activationCode,
							bool			freewareMode,
							bool			installMode,
							FxValidator		validator,
							Type			uiManagerType,
							Type			spvSplashWindowType,
							string			applicationName,
							string			applicationDescription,
							string			distributorName,
							bool			vavSoundOff,
							string			workStationName,
							int				vavWorkOption
							)
		{
			bool							mustRestartClient = false;
			// Cleared first so a failed login in this call does not report a session from an
			// earlier call.
			sessionValidated = false;


			try
			{
				// uiManagerType needs a parameterless constructor and must be an FxWinUIManager,
				// or the cast throws into the generic catch below.
				using (FxWinUIManager uiManager = (FxWinUIManager)Activator.CreateInstance(uiManagerType))
				{
					Trace.WriteLine("User Interface Manager created.");

					bool				endLoop = false;

					// Each pass builds a new client and shows the login again; for example,
					// closing the root viewer with OK starts a fresh pass.
					do
					{
						// The license owner, sound and work-option values passed here can be
						// replaced at the end of a pass with the client's edited settings.
						using (SpvClient client = new SpvClient(uiManager, spvSplashWindowType, applicationName, applicationDescription, distributorName, installMode, licenseOwner, vavSoundOff, vavWorkOption))
						{
							Trace.WriteLine("---> Supervisor VS Client has started <---");
						
							((FxFramework)client).WorkstationName = workStationName;
							((FxFramework)client).ExecutionMode = executionMode;
							((FxFramework)client).ServerName = serverName;
							((FxFramework)client).Protocol = protocol;
							((FxFramework)client).ClientPort = clientPort;
							((FxFramework)client).ServerPort = serverPort;
							((FxFramework)client).FreewareModeActivated = freewareMode;
                            
							// Manual mode traces the remote server name; any other mode is traced
							// as standalone.
							if (((FxFramework)client).ExecutionMode == FxExecutionModes.Manual)
							{
								Trace.WriteLine("Connection to server: " + ((FxFramework)client).ServerName);
							}
							else
							{
								Trace.WriteLine("StandAlone execution mode.");
							}

							using (Stream iconStream = typeof(SpvRoot).Assembly.GetManifestResourceStream("CymeNix.Supervisor.Objects.Images.SpvRoot.ico"))
							using (Icon applicationIcon = new Icon(iconStream))
							{
								// Becomes the default icon for forms opened during this pass and
								// is disposed when the pass ends.
								FxForm.DefaultIcon = applicationIcon;

								string[]				users = null;

								try
								{
									users = validator.GetUserList();
								}
								catch (Exception ex)
								{
									// In install mode a failure to read users is tolerated and
									// users stays null; otherwise the error propagates.
									if (!installMode)
									{
										Trace.WriteLine("Error getting user list: " + ex.Message);
										throw;
									}
								}

								// When the RunTestScript switch is enabled the login dialog is
								// skipped and dialogResult stays OK, so the session is requested
								// with the form's initial user and password.
								BooleanSwitch			runScriptSwitch = new BooleanSwitch("RunTestScript", null);
								FxStartupManager		manager = new FxStartupManager();
								FxStartupSettings		startupSettings = manager.ReadFromStartupConfig();
										
								if (!runScriptSwitch.Enabled && !installMode)
								{
									// The stored last user is read only for an interactive login;
									// otherwise the value from an earlier pass stays.
									this.lastUserLogin = startupSettings.LastUser;
								}

								FxLoginForm loginForm = new FxLoginForm ();

								loginForm.TopMost = true;											
								loginForm.Icon = applicationIcon;
								loginForm.ApplicationDescription = applicationDescription;
								loginForm.Users = users;
	
								if (!string.IsNullOrEmpty(this.lastUserLogin))
								{
									loginForm.User = this.lastUserLogin;
								}

								DialogResult			dialogResult = DialogResult.OK;
	
								if (!runScriptSwitch.Enabled && !installMode)
								{
									dialogResult = loginForm.ShowDialog(null);

									this.lastUserLogin = loginForm.User;

									// The startup config is written only when the user name
									// changed.
									if (startupSettings.LastUser != this.lastUserLogin)
									{
										startupSettings.LastUser = this.lastUserLogin;
										manager.WriteToStartupConfig(startupSettings);
									}
								}
								
								Trace.WriteLine("Requesting session for user (" + loginForm.User + ")");

								// Install mode replaces the credentials with the Systems default
								// user and an empty password after the trace above.
								if (installMode)
								{
									loginForm.User = DefaultUsers.Systems.ToString();
									loginForm.Password = string.Empty;
									dialogResult = DialogResult.OK;
								}

								// Cancelling the login ends the outer loop.
								if (dialogResult != DialogResult.OK)
								{
									endLoop = true;
								}
								else
								{
									try
									{
										// The session is disposed when this pass ends, after the
										// root viewer has closed.
										using (SpvSession session = (SpvSession)validator.GetSession(typeof(SpvSession), loginForm.User, loginForm.Password, !installMode))
										{
											this.sessionValidated = true;
											
											client.SetSession(session);

											loginEvent = new SpvLoginEvent();
											loginEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralSpvLoginEventEnter");
											loginEvent.UserName = session.Identity.UserName;
											loginEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
																			"!strGeneralSpvLoginEventEnterDescription",
																			session.Identity.UserName,
																			loginEvent.DateAndTime);
											loginEvent.Save();
											// Replaced by the cached instance so the logout step
											// can take an edit clone of the same object.
											loginEvent = (SpvLoginEvent)loginEvent.GetCachedVersion();

											// For checking the license
											FxLicenseManagement		licenseManagement = new FxLicenseManagement();
											FxLicense				license;

											// A null license number yields a default license; a
											// license failing its integrity check only triggers a
											// warning and processing continues.
											if (licenseNumber != null)
											{											
												license = new FxLicense(licenseNumber, licenseOwner);
												
												if (license.ValidateIntegrity() == false)
												{
													client.ApplicationMessages.ShowMessageBox(
														"!strMessageBoxTextInvalidLicense", 
														"!strMessageBoxTitleInvalidLicense", 
														MessageBoxIcon.Warning, 
														MessageBoxButtons.OK, 
														0);
												}
											}
											else
											{
												license = new FxLicense();
											}
																				
											licenseManagement.License = license;
											licenseManagement.LicenseOwner = licenseOwner;
											licenseManagement.ActivationCode = activationCode;
											// The handler trims units when freeware mode changes;
											// it is removed only when the license dialog is
											// cancelled.
											licenseManagement.UpdateFreewareModeChanged += new FxFreewareEventHandler(licenseManagement_UpdateFreewareModeChanged);

											bool				asksLicense = false;
											bool				hasLicensePermissions = client.Identity.CheckPermission(typeof(FxSecurityAdministrationPermission));

											// Updated before the checks below that read
											// RemainingDaysForActivation.
											licenseManagement.UpdateExpirationTime(DateTime.Today);

											// Checks the license parameters
											if (firstExecution)
											{
												// On a first execution only a user with
												// security-administration permission may continue,
												// and is then asked for a license.
												if (hasLicensePermissions == false)
												{
													client.ApplicationMessages.ShowMessageBox(
														"!strMessageBoxTextFinishInstallation", 
														"!strMessageBoxTitleFinishInstallation", 
														MessageBoxIcon.Error, 
														MessageBoxButtons.OK, 
														0);
													endLoop = true;
													// Leaves the outer do loop directly; the using
													// blocks dispose the session, icon and client on the
													// way out.
													break;
												}
												else
												{
													asksLicense = true;
												}
											}
											else
											{
												// A hardware key differing from the stored one
												// triggers a warning; an administrator is asked to
												// relicense and anyone else is stopped.
												if (hardwareKey != licenseManagement.HardwareKey)
												{
													client.ApplicationMessages.ShowMessageBox(
														"!strMessageBoxTextHardwareKey", 
														"!strMessageBoxTitleHardwareKey", 
														MessageBoxIcon.Warning, 
														MessageBoxButtons.OK, 
														0);
                                                   
													if (hasLicensePermissions == false)
													{
														client.ApplicationMessages.ShowMessageBox(
															"!strMessageBoxTextHardwareChangedAdminRequired", 
															"!strMessageBoxTitleAdminRequired", 
															MessageBoxIcon.Error, 
															MessageBoxButtons.OK, 
															0);
														endLoop = true;
														break;
													}
													else
													{
														asksLicense = true;
													}
												}
												// A valid activation code marks the client as
												// activated. With an invalid code an administrator
												// re-enters the license, and anyone else continues
												// with a warning until RemainingDaysForActivation
												// reaches zero or below, which stops the run.
												if (activationCode != null && activationCode != string.Empty)
												{
													if (licenseManagement.CheckActivationCode(activationCode) == false)
													{
														if (hasLicensePermissions == false)
														{
															if (licenseManagement.RemainingDaysForActivation <= 0)
															{
																client.ApplicationMessages.ShowMessageBox(
																	"!strMessageBoxTextLicenseExpiredAdminRequired", 
																	"!strMessageBoxTitleAdminRequired", 
																	MessageBoxIcon.Error, 
																	MessageBoxButtons.OK, 
																	0);
																endLoop = true;
																break;
															}
															else
															{
																client.ApplicationMessages.ShowMessageBox(
																	"!strMessageBoxTextAdminRequired", 
																	"!strMessageBoxTitleAdminRequired", 
																	MessageBoxIcon.Warning, 
																	MessageBoxButtons.OK, 
																	0);
															}
														} 
														else
														{
															asksLicense = true;
														}
													}
													else
													{
														client.ApplicationLicenseActivated = true;
													}
												}
												else
												{
													// No activation code follows the same rules as an
													// invalid one.
													if (hasLicensePermissions == false)
													{
														if (licenseManagement.RemainingDaysForActivation <= 0)
														{
															client.ApplicationMessages.ShowMessageBox(
																"!strMessageBoxTextLicenseExpiredAdminRequired", 
																"!strMessageBoxTitleAdminRequired", 
																MessageBoxIcon.Error, 
																MessageBoxButtons.OK, 
																0);
															endLoop = true;
															break;
														}
														else
														{														
															client.ApplicationMessages.ShowMessageBox(
																"!strMessageBoxTextAdminRequired", 
																"!strMessageBoxTitleAdminRequired", 
																MessageBoxIcon.Warning, 
																MessageBoxButtons.OK, 
                                                           0);
														}
													}
													else
													{
														asksLicense = true;
													}
												}
											}
												
											// Set true only after a unit-count failure by an
											// administrator, which shows the license dialog again.
											bool			endLicenseLoop = false;
											
											do
											{
												DialogResult	showLicenseRes = DialogResult.None;

												// The dialog is shown when a check requested it or
												// when repeating after too many units.
												if (asksLicense || endLicenseLoop)
												{
													// In freeware mode no dialog appears, so
													// showLicenseRes stays None and the license values
													// are applied as if accepted.
													if (freewareMode == false)
													{
														if (distributorName != null)
														{
															// This assignment replaces earlier instructions and
															// the following lines append to them; with a null
															// distributor name the text is appended to whatever
															// was already there.
															licenseManagement.ActivationInstructions = distributorName;
														}
														if (applicationDescription != null)
														{
															licenseManagement.ActivationInstructions += applicationDescription + "\n\n";
														}
												
														// Activated clients get the activated text with the
														// day counter hidden; the others get the evaluation
														// text with the counter shown.
														if (FxFramework.Client.ApplicationLicenseActivated)
														{
															licenseManagement.ActivationInstructions += FxFramework.Framework.Translator.GetLocalizedString("!strLicenseManagementActivatedInstructions");
															licenseManagement.RemainingDaysForActivationVisible = false;
														}
														else
														{
															licenseManagement.ActivationInstructions += FxFramework.Framework.Translator.GetLocalizedString("!strLicenseManagementEvaluationInstructions");
															licenseManagement.RemainingDaysForActivationVisible = true;
														}
														licenseManagement.LimitedType = typeof(SpvSingleUnit);
														// The license object is wrapped in a single-item
														// list because the viewer form takes a collection.
														ArrayList lm = new ArrayList(); lm.Add(licenseManagement);
														using (FxForm form = (FxForm)client.GetObjectViewerForm(FxViewerStyle.List, lm, null, false))
														{
															form.TopMost = true;

															showLicenseRes = form.ShowDialog();
														}
													}
												}
													

												// Any result except Cancel, including None in
												// freeware mode, applies the license values to the
												// client.
												if (showLicenseRes != DialogResult.Cancel)
												{
													asksLicense = false;

													client.LicenseString = licenseManagement.LicenseString;
													client.HardwareKey = licenseManagement.HardwareKey;
													client.LicenseOwner = licenseManagement.LicenseOwner;
													client.ActivationCode = licenseManagement.ActivationCode;

													if (freewareMode)
													{
														// Freeware mode caps the database at one unit
														// regardless of the license.
														client.MaximumNumberOfUnits = 1;
													}
													else
													{
														client.MaximumNumberOfUnits = licenseManagement.License.UnitsNumber;
													}

													int			currentNumber = FxFramework.Client.GetObjectsNumber(new FxFilter(typeof(SpvSingleUnit)));

													// A maximum of zero means no limit; with a maximum
													// of 5, five existing units pass and six fail.
													if (client.MaximumNumberOfUnits == 0 || currentNumber <= client.MaximumNumberOfUnits)
													{
														endLicenseLoop = false;

														// Install mode grants users change permission on the
														// startup file and ends the loop without opening the
														// root viewer.
														if (installMode)
														{
															FxStartupManager startupManager = new FxStartupManager();

															FxInstallTools.GrantChangePermissionToUsers(startupManager.FullStartupFileName);

															endLoop = true;
														}
														else
														{
															if (licenseManagement.DemoLicense)
															{
																// Sets the framework-wide demo flag before the
																// warning is shown.
																FxFramework.Framework.DemoLicense = true;
																client.ApplicationMessages.ShowMessageBox(
																	"!strMessageBoxTextDemoLicense", 
																	"!strMessageBoxTitleDemoLicense", 
																	MessageBoxIcon.Warning, 
																	MessageBoxButtons.OK, 
																	0);
															}

															Trace.WriteLine("Ready to create the main Root object...");

															// Creates the root object
															using (SpvRoot rootObject = new SpvRoot())
															{
																Trace.WriteLine("Root object created OK.");

																// Assigns this object to the Framework root object
																FxFramework.Framework.RootObject = rootObject;

																ArrayList	array = new ArrayList(); array.Add(FxFramework.Framework.RootObject);
																using (FxForm form = (FxForm)client.GetObjectViewerForm(FxViewerStyle.Extended, array, null, false))
																{
																	// Cancel ends the loop. OK copies the client's
																	// edited license, workstation and sound settings
																	// into the parameters so the next pass is checked
																	// and built with them.
																	if (form.ShowDialog() == DialogResult.Cancel)
																	{
																		endLoop = true;
																	}
																	else
																	{
																		licenseNumber = client.LicenseString;
																		hardwareKey = client.HardwareKey;
																		licenseOwner = client.LicenseOwner;
																		activationCode = client.ActivationCode;
																		workStationName = client.WorkstationName;
																		vavSoundOff = client.VAVSoundOff;
																		vavWorkOption = client.VAVWorkOption;
																	}
																}

																// Removes the Framework root object from the current object collection
																FxFramework.Framework.RootObject = null;
															}

															// The logout is recorded on an edit clone of the
															// cached login event; errors from Update are ignored
															// so they cannot stop the loop.
															if (loginEvent != null && loginEvent.Deleted == false)
															{
																SpvLoginEvent			updateEvent = (SpvLoginEvent)loginEvent.GetEditClone();

																updateEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralSpvLoginEventExit");
																updateEvent.LogoutDateTime = FxFramework.Framework.GetServerDateTime();
																updateEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
																								"!strGeneralSpvLoginEventExitDescription",
																								updateEvent.UserName,
																								updateEvent.DateAndTime,
																								updateEvent.LogoutDateTime);
																try
																{
																	updateEvent.Update();
																}
																catch{}
															}
														}
													}
													else
													{
														client.ApplicationMessages.ShowMessageBox(
															"!strExceptionDBSizeExceeded", 
															"!strMessageBoxTitleDBSizeExceeded", 
															MessageBoxIcon.Error, 
															MessageBoxButtons.OK, 
															0);
														// An administrator sees the license dialog again;
														// anyone else leaves the license loop without ending
														// the outer loop, so the next pass returns to the
														// login.
														if (hasLicensePermissions)
														{
															endLicenseLoop = true;
														}
														else
														{
															endLicenseLoop = false;
														}
													}
												}
												else
												{
													// Cancelling the license dialog unsubscribes the
													// handler and ends both loops.
													licenseManagement.UpdateFreewareModeChanged -= new FxFreewareEventHandler(licenseManagement_UpdateFreewareModeChanged);
													endLicenseLoop = false;
													endLoop = true;
												}
											} while (endLicenseLoop);
										}
									}
									catch (FxValidationException vEx)
									{
										// Validation errors are shown and the outer loop continues
										// with a new login.
										Trace.WriteLine("Error doing validation: " + vEx.Message);

										MessageBox.Show(
											vEx.Message, 
											FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleError"), 
											MessageBoxButtons.OK, 
											MessageBoxIcon.Error);
									}
									catch (Exception e)
									{
										// Other errors are traced, saved as a programmer event
										// when enabled and the reflector exists, then rethrown to
										// the outer handlers.
										Trace.WriteLine("Error loading client (" + e.GetType() + "): " + e.Message);
										Trace.WriteLine("Error loading client, stack: " + e.StackTrace);

										if (FxFramework.Traces.SaveProgrammerEvent)
										{
											try
											{
												if (FxFramework.Framework != null && FxFramework.Framework.Reflector != null)
												{
													FxProgrammerEvent		programmerEvent = new FxProgrammerEvent(e);
        
													programmerEvent.Save();
												}
											}
											catch{}
										}
        
										if (e.InnerException != null)
										{
											Trace.WriteLine("Inner error loading client (" + e.InnerException.GetType() + "): " + e.InnerException.Message);
											Trace.WriteLine("Inner error loading client, stack: " + e.InnerException.StackTrace);
										}
										throw;
									}
								}
							}

							// Read only when a pass finishes without an exception or a break.
							mustRestartClient = client.MustRestartClient;
							
							Trace.WriteLine("---> Supervisor VS Client has finished <---");
						}
					}
					while (endLoop == false);
				}
			}
			catch(System.Net.Sockets.SocketException e)
			{
				// Socket failures are traced with any inner message and rethrown to the caller.
				Trace.WriteLine("Socket exception loading client: " + e.Message);
				if (e.InnerException != null)
				{
					Trace.WriteLine("Socket inner exception loading client: " + e.InnerException.Message);
				}
				throw;
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				// Remoting failures are traced and rethrown in the same way.
				Trace.WriteLine("Remoting exception loading client: " + e.Message);
				if (e.InnerException != null)
				{
					Trace.WriteLine("Remoting inner exception loading client: " + e.InnerException.Message);
				}
				throw;
			}
			catch(System.IO.FileLoadException e)
			{
				// File-load failures are traced and rethrown in the same way.
				Trace.WriteLine("FileLoadException loading client: " + e.Message);
				if (e.InnerException != null)
				{
					Trace.WriteLine("Remoting inner exception loading client: " + e.InnerException.Message);
				}
				throw;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error loading client: " + e.Message);
				Trace.WriteLine("Error loading client, stack: " + e.StackTrace);
				if (e.InnerException != null)
				{
					Trace.WriteLine("Inner exception loading client, stack: " + e.InnerException.StackTrace);
				}
				// A TargetInvocationException is shown with its full text. For other errors a
				// bilingual server-missing message appears, except in install mode with Manual
				// execution, where nothing is shown.
				if (e is TargetInvocationException)
				{
					MessageBox.Show(Form.ActiveForm, e.ToString(), "Supervisor Server");
				}
				else
				{
					if (installMode == false || executionMode != FxExecutionModes.Manual)
					{
						string					errorMessage = "The remote Supervisor Server is not answering right now..." + Environment.NewLine + Environment.NewLine;

						errorMessage += "El Supervisor Servidor remoto no contesta en este momento.";
                            													
						string					title = "SUPERVISOR SERVER MISSING / SUPERVISOR SERVIDOR PERDIDO";

						MessageBox.Show(Form.ActiveForm, errorMessage, title);
					}
				}
			}

			// Still false when the generic catch handled an exception before any pass completed.
			return mustRestartClient;
		}

		
		/// <summary>
		/// Only delegates to the base loader.
		/// </summary>
		public override void UnloadClient(string protocol, int clientPort)
		{
			base.UnloadClient(protocol, clientPort);
		}

		/// <summary>
		/// When the event asks for units to be removed, the first unit in the collection's order is
		/// kept and the rest are deleted; with three units, array[1] and array[2] are deleted.
		/// </summary>
		private void licenseManagement_UpdateFreewareModeChanged(object sender, FxFreewareEventArgs e)
		{
			if (e.MustRemoveUnits)
			{
				FxCollection		units = new FxCollection(typeof(SpvSingleUnit));

				if (units != null)
				{
					units.GetObjects();

					if (units.HaveObjects())
					{
						// Removes all units except the first one
						SpvSingleUnit[]	array = new SpvSingleUnit[units.Objects.Count];

						units.Objects.CopyTo(array, 0);

						for (int i = 1; i < units.Objects.Count; i++)
						{
							array[i].Delete();
						}
					}
				}                                                     
			}
		}
	}
}
