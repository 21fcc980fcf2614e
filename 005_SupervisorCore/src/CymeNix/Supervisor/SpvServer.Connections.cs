/*
 * Keeps the supervisor server's cached units and warning events and copies configuration data into
 * another database over OLE DB. The copy inserts rows for each base table of every object, then
 * runs update commands for units, cameras, patrols, trace logs and views. It also routes alarm
 * camera video to monitors and drives the monitor video state transitions. It resets interrupted
 * upgrades and marks long-silent units. It keeps one connection per unit reference, reusing it
 * unless disposal was requested, and moves upload progress reports onto the framework thread
 * before saving upgrade results.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.Reflection;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.Tour;
using CymeNix.Supervisor.UI;
using ServiceController = System.ServiceProcess.ServiceController;
using ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus;

namespace CymeNix.Supervisor
{
	public partial class SpvServer : FxServer
	{
		// Properties
		public FxCollection UnitsCached
		{
			// Builds the collection only on the first read; every later read returns the same
			// instance, so all callers share one cached set of units.
			get
			{
				if (unitsCached == null)
				{
					unitsCached = new FxCollection(typeof(SpvSingleUnit));
					unitsCached.IsCached = true;
					unitsCached.KeepUpToDate();
					if (unitsCached.Objects == null || unitsCached.Objects.Count <= 0)
					{
						unitsCached.GetObjects();
					}

					// Connection addresses are fetched into a cached collection at the same time,
					// and only on that first read.
					FxCollection unitsAddressesCached = new FxCollection(typeof(SpvConnectionAddress));
					unitsAddressesCached.IsCached = true;
					unitsAddressesCached.GetObjects();
				}

				return unitsCached;
			}
		}

		public FxCollection WarningEvents
		{
			// KeepUpToDate is set when the collection is first built, but no GetObjects call is
			// made here, so loading is left to whoever uses the collection.
			get
			{
				if    (warningEvents == null)
				{
					warningEvents = new FxCollection(typeof(SpvUnitWarningEvent));
					warningEvents.KeepUpToDate();
				}
				return warningEvents;
			}
		}

		/// <summary>
		/// Copies data into the database at newConnectionString in two passes: an insert pass over
		/// every listed type, then update passes over units, cameras, non-permanent patrols, trace
		/// logs and views. Each object's failure is traced and skipped, so the target can end up
		/// with only part of the data and no exception reaches the caller.
		/// </summary>
		private void CloneDatabase(string newConnectionString)
		{
			// Objects are inserted in the order of this array, type by type, so moving an entry
			// changes which rows already exist in the target when later types are inserted.
			Type[] types = new Type[]{typeof(SpvVirtualUnit),
										 typeof(SpvConnectionAddress),
										 typeof(SpvTour),
										 typeof(SpvCamera),
										 typeof(SpvBinaryInput),
										 typeof(SpvBinaryOutput),
										 typeof(SpvTourStep),
										 typeof(SpvPatrol),
										 typeof(SpvSchedule),
										 typeof(SpvPatrolUnit),
										 typeof(SpvPatrolTask),
										 typeof(FxEvent),
										 typeof(SpvPatrolTraceLog),
										 typeof(SpvMonitor),
										 typeof(SpvView),
										 typeof(SpvViewPanel),
										 typeof(SpvMonitorQuadsLayout),
										 typeof(SpvConfigurationMonitor),
										 typeof(SpvGlobalPresentation),
										 typeof(SpvGlobalPresentationMonitor),
										 typeof(SpvTourMonitor),
										 typeof(SpvMonitorConfigurationTour),
										 typeof(SpvUnitGroupSingleUnit),
										 typeof(SpvUnitGroupCamera),
										 typeof(SpvUnitGroupBinaryInput),
										 typeof(SpvUnitGroupBinaryOutput),
										 typeof(SpvDownloadCamera),
										 typeof(SpvRecCameraImage),
										 typeof(SpvTemperature),
										 typeof(FxGlobalSettings),
			};

			OleDbConnection connection = new OleDbConnection(newConnectionString);
			try
			{
				
				connection.Open();
				FxCollection objects;
				for (int i = 0; i < types.Length; i++)
				{
					objects = new FxCollection(types[i]);
					if (types[i] == typeof(SpvPatrol))
					{
						// Permanent patrols are left out here and again in the patrol update pass
						// below; keep the two conditions in step.
						objects.AddCondition("PatrolIsPermanent", FxOperator.Equal, false);
					}
					objects.GetObjects();
					foreach (FxObject _object in objects.Objects)
					{
						// Each listed object is reloaded in full before writing; entries whose
						// full object comes back null are skipped.
						FxObject fullObject = _object.GetFullObject();
						if (fullObject != null)
						{
							if (types[i] == typeof(SpvVirtualUnit))
							{
							  try
							  {
								// For virtual units, a public GetRemotePassword method is invoked
								// by reflection when the runtime type has one. Its return value is
								// not used, and any failure is only traced before the insert goes
								// ahead.
								MethodInfo method = fullObject.GetType().GetMethod("GetRemotePassword");
								if (method != null)
								  method.Invoke(fullObject, null);
							  }
							  catch (Exception ex)
							  {
									Trace.WriteLine("Error reading password " + types[i] + ": " + ex.Message);
							  }
							}
							try
                            {
							  // The insert has its own try block, so one failing object does not
							  // stop the rest of its type or the later types.
							  InsertObject(fullObject, connection);
                            }
							catch (Exception exp)
                            {
							  FxDBObject dbObject = fullObject as FxDBObject;
							  string dbInfo = "DBObject is null";
							  if (dbObject != null)
							    dbInfo = "ID=" + dbObject.Id + ", Name=" + dbObject.Name;
							  Trace.WriteLine("Error inserting " + types[i] + ", " + dbInfo + ": " + exp.Message);
                            }
						}
					}
				}
				// SpvSingleUnit is not in the insert list. Its objects are written here with
				// update commands only, after the same optional GetRemotePassword call.
				FxCollection units = new FxCollection(typeof(SpvSingleUnit));
				units.GetObjects();
				foreach (SpvSingleUnit unit in units.Objects)
				{
                    try
                    {
					  FxObject fullObject = unit.GetFullObject();
					  if (fullObject != null)
					  {
                        try
                        {
						  MethodInfo method = fullObject.GetType().GetMethod("GetRemotePassword");
						  if (method != null)
						    method.Invoke(fullObject, null);
                        }
                        catch (Exception ex)
                        {
						  Trace.WriteLine("Error reading password when update: " + ex.Message);
                        }
						  UpdatedObject(fullObject, connection);
					  }
                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLine("Error updating unit: " + ex.Message);
                    }
				}
				FxCollection cameras = new FxCollection(typeof(SpvCamera));
				cameras.GetObjects();
				// Cameras were already inserted in the first pass; here each is written again as
				// an update from its full object.
				foreach (SpvCamera camera in cameras.Objects)
				{
				    try
                    {
					  UpdatedObject(camera.GetFullObject(), connection);
				    }
				    catch (Exception ex)
				    {
				        Trace.WriteLine("Error updating camera: " + ex.Message);
				    }
				}
				FxCollection patrols = new FxCollection(typeof(SpvPatrol));
				patrols.AddCondition("PatrolIsPermanent", FxOperator.Equal, false);
				patrols.GetObjects();
				foreach (SpvPatrol patrol in patrols.Objects)
				{
				    try
				    {
					  UpdatedObject(patrol.GetFullObject(), connection);
				    }
				    catch (Exception ex)
				    {
				        Trace.WriteLine("Error updating patrol: " + ex.Message);
				    }
				}
				FxCollection patrolTraces = new FxCollection(typeof(SpvPatrolTraceLog));
				patrolTraces.GetObjects();
				foreach (SpvPatrolTraceLog patrolTrace in patrolTraces.Objects)
				{
				    try
				    {
					  UpdatedObject(patrolTrace.GetFullObject(), connection);
				    }
				    catch (Exception ex)
				    {
				        Trace.WriteLine("Error updating patrolTrace: " + ex.Message);
				    }
				}
				FxCollection views = new FxCollection(typeof(SpvView));
				views.GetObjects();
				foreach (SpvView view in views.Objects)
				{
				    try
				    {
					  UpdatedObject(view.GetFullObject(), connection);
				    }
				    catch (Exception ex)
				    {
				        Trace.WriteLine("Error updating view: " + ex.Message);
				    }
				}
			}
			finally
			{
				
				// Disposing closes the target connection even when a step outside the per-object
				// try blocks throws.
				if (connection != null)
					connection.Dispose();
			}
		}

		/// <summary>
		/// Runs one update per base table of the object's runtime class, using the command that
		/// class's session info builds. The object's Version is passed when it is an FxDBObject,
		/// and 0 otherwise. A failing table is traced with its SQL and parameter names and is not
		/// rethrown, so the remaining tables are still attempted.
		/// </summary>
		private void UpdatedObject(FxObject _object, OleDbConnection connection)
		{
			bool returnNullOnNotFound = false;
			FxServerClassSessionInfo sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(_object.RealObjectType);
			foreach (FxClassInfo fxClassInfo in sessionInfo.ClassInfo.BaseTables)
			{
				FxServerClassSessionInfo baseSessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(fxClassInfo);
				FxDBObject temp = _object as FxDBObject;
				// The cast to object gives both branches of the conditional the same type, so the
				// boxed 0 and the version can be passed through one parameter.
				using (OleDbCommand com = baseSessionInfo.GetUpdateCommand(_object, (temp != null) ? (object)temp.Version : 0, ref returnNullOnNotFound))
				{
					// The command uses the caller's connection, which must already be open. This
					// method never opens or closes it.
					com.Connection = connection;
					try
					{
						com.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
                      // The inner try keeps a failure while building the trace text from hiding
                      // the database error logged on the next line.
                      try
                      {
						Trace.WriteLine(GetCommandTraceText(com));
                      }
                      catch { }
						Trace.WriteLine("error: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Same per-base-table loop as UpdatedObject, but with insert commands from
		/// GetInsertCommandCloningDB, and no version is passed.
		/// </summary>
		private void InsertObject(FxObject _object, OleDbConnection connection)
		{
			bool returnNullOnNotFound = false;
			FxServerClassSessionInfo sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(_object.RealObjectType);
			foreach (FxClassInfo fxClassInfo in sessionInfo.ClassInfo.BaseTables)
			{
				FxServerClassSessionInfo baseSessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(fxClassInfo);
				using (OleDbCommand com = baseSessionInfo.GetInsertCommandCloningDB(_object, ref returnNullOnNotFound))
				{
					com.Connection = connection;
					try
					{
						com.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
                      try
                      {
						Trace.WriteLine(GetCommandTraceText(com));
                      }
                      catch { }
						Trace.WriteLine("error: " + ex.Message);
					}
				}
			}
		}

		private static string GetCommandTraceText(OleDbCommand command)
		{
			string result = "SQL: " + command.CommandText;
			if (command.Parameters.Count > 0)
			{
				result += " (";
				bool first = true;
				foreach (OleDbParameter parameter in command.Parameters)
				{
					if (first)
						first = false;
					else
						result += ", ";
					result += parameter.ParameterName;
				}
				result += ")";
			}
			return result;
		}

		/// <summary>
		/// Sends the camera's monitor string to every monitor flagged ShowAlarmVideo, then records
		/// the video state and start time. With no such monitor, nothing changes, not even
		/// vsTvInitTime.
		/// </summary>
		private void SendVAVCameraToMonitors(FxDBObject camera)
		{
			FxCollection monitors = new FxCollection(typeof(SpvMonitor));
			monitors.AddCondition("ShowAlarmVideo", FxOperator.Equal, true);
			monitors.GetExcerpts(typeof(SpvMonitor));

			if (monitors.HaveObjects())
			{
				// The full camera is loaded once and shared by every monitor in the loop.
				SpvCamera spvCamera = (SpvCamera)camera.GetFullObject();

				foreach (SpvMonitor monitor in monitors.Objects)
				{
					SpvSession spvSession = (SpvSession)FxFramework.Framework.FrameworkSession;
					spvSession.StartQuads2(1, monitor.IPAddressString, spvCamera.GetMonitorString(0, false));
				}

				// A Vav state is kept as it is; any other state becomes ShowingVavVideo, which
				// MonitorVAVStateChanged treats as the start of alarm video.
				if (MonitorVAVState != FxMonitorVAVState.Vav)
				{
					MonitorVAVState = FxMonitorVAVState.ShowingVavVideo;
				}
                // The start time is reset on every send, including when the state stayed Vav.
                vsTvInitTime = DateTime.Now;
			}
		}

        /// <summary>
        /// Clears the pending-restore flag, then, for each monitor showing alarm video, restarts
        /// the view of its layout marked LastSelected on that monitor's address. Monitors without
        /// such a layout are skipped; if there are several, the first one in Objects is used.
        /// </summary>
        private void RetrieveMonitorConf()
	    {
	        haveToRetrieveMonitorConf = false;
            
            // And now retrieve conf
            FxCollection monitors = new FxCollection(typeof(SpvMonitor));
            monitors.AddCondition("ShowAlarmVideo", FxOperator.Equal, true);
            monitors.GetExcerpts(typeof(SpvMonitor));

            if (monitors.HaveObjects())
            {
                foreach (SpvMonitor monitor in monitors.Objects)
                {
                    FxCollection layouts = new FxCollection(typeof(SpvMonitorQuadsLayout));
                    layouts.AddCondition("Monitor", FxOperator.Equal, monitor);
                    layouts.AddCondition("LastSelected", FxOperator.Equal, true);
                    if (layouts.Objects == null)
                        layouts.GetObjects();

                    if (layouts.HaveObjects())
                    {
                        SpvSession spvSession = (SpvSession)FxFramework.Framework.FrameworkSession;
                        SpvMonitorQuadsLayout layout = layouts.Objects[0] as SpvMonitorQuadsLayout;
                        spvSession.StartQuads(layout.View, monitor.IPAddressString);
                    }
                }
            }
	    }

        /// <summary>
        /// Puts the camera into the first panel of every single-panel layout of the monitor, marks
        /// those layouts LastSelected and clears the flag on all others. When the monitor has no
        /// single-panel layout, a new one-panel view holding the camera is created and linked to
        /// the monitor as the last selected layout.
        /// </summary>
        private void ChangeSelectedMonitorQuadsLayout(SpvMonitor monitor, FxDBObject camera)
	    {
            bool found = false;

            FxCollection monitorQuads = new FxCollection(typeof(SpvMonitorQuadsLayout));
            monitorQuads.AddCondition("Monitor", FxOperator.Equal, monitor);
            if (monitorQuads.Objects == null)
                monitorQuads.GetObjects();

            foreach (SpvMonitorQuadsLayout monitorQuad in monitorQuads.Objects)
            {
                // A layout matches only when its quads layout has exactly one panel. Every match
                // is edited, not just the first.
                if (((SpvQuadsLayout)monitorQuad.QuadsLayout.GetExcerpt(typeof(SpvQuadsLayout))).PanelsNumber == 1)
                {
                    found = true;

                    SpvView view = (SpvView)monitorQuad.View.GetExcerpt(typeof(SpvView));

                    IList panels = view.Panels.GetExcerpts(typeof(SpvViewPanel));

                    // Only the first panel returned for the view gets the camera, through an edit
                    // clone that is then updated.
                    SpvViewPanel edit = (SpvViewPanel)((SpvViewPanel)panels[0]).GetEditClone();
                    edit.Camera = camera;
                    edit.Update();

                    // The layout is written only when its LastSelected flag actually changes; the
                    // same holds for clearing it below.
                    if (! monitorQuad.LastSelected)
                    {
                        SpvMonitorQuadsLayout quadEdit = (SpvMonitorQuadsLayout)monitorQuad.GetEditClone();
                        quadEdit.LastSelected = true;
                        quadEdit.Update();
                    }
				}
				else
				{
					if (monitorQuad.LastSelected)
					{
						SpvMonitorQuadsLayout quadEdit = (SpvMonitorQuadsLayout)monitorQuad.GetEditClone();
						quadEdit.LastSelected = false;
						quadEdit.Update();
					}
				}
			}

			if (! found)
			{
				// Añadelo
				SpvView newView = new SpvView();

				FxCollection quads = new FxCollection(typeof(SpvQuadsLayout));
				quads.AddCondition("PanelsNumber", FxOperator.Equal, 1);
				quads.GetObjects();

				// If no quads layout with one panel exists, nothing is created and the camera is
				// not assigned anywhere.
				if (quads.HaveObjects())
				{
					newView.ViewType = (SpvQuadsLayout)quads.Objects[0];

					FxCollection panels = new FxCollection(typeof(SpvPanel));
					if (panels.Objects == null)
					   panels.GetObjects();

					// Panels are searched in memory for one belonging to the chosen quads layout.
					// The first one found is used; if there is none, nothing is saved.
					IList foundPanels = panels.SearchObjects("QuadsLayout", FxOperator.Equal, (SpvQuadsLayout)quads.Objects[0]);
					if (foundPanels != null && foundPanels.Count > 0)
					{
						SpvViewPanel viewPanel = new SpvViewPanel();
						viewPanel.View = newView;
						viewPanel.Panel = (SpvPanel)foundPanels[0];
						viewPanel.Camera = camera;
						newView.InsertChildObject(viewPanel);
						// The view is saved before newView.Id is read for the monitor layout's
						// reference; keep this order.
						newView.Save();

						SpvMonitorQuadsLayout newMonitorQuads = new SpvMonitorQuadsLayout();
						newMonitorQuads.Monitor = monitor;
						newMonitorQuads.LastSelected = true;
						newMonitorQuads.View = new FxReference(typeof(SpvView), newView.Id);
						newMonitorQuads.QuadsLayout = newView.ViewType;
						newMonitorQuads.Insert();
					}
				}
			}
	    }

		/// <summary>
		/// isInside makes any nested call, such as one made while this method sets MonitorVAVState,
		/// return without acting. The flag is reset in finally, and errors are traced rather than
		/// rethrown.
		/// </summary>
		public override void MonitorVAVStateChanged(FxMonitorVAVState oldValue, FxMonitorVAVState newValue)
		{
            if (!isInside)
            {
			    isInside = true;
			    try
			    {
				    // From NotConnected or NoVavInMonitors, only ShowingVavVideo is handled. From
				    // Vav, NotConnected is accepted, while VavCacheNotFound or NoVavInMonitors
				    // restore the saved monitor layouts. From ShowingVavVideo, Vav and
				    // NotConnected are accepted and the other two restore layouts. Every other
				    // pair is ignored.
				    switch (oldValue)
				    {
					    case FxMonitorVAVState.NotConnected:
					    case FxMonitorVAVState.NoVavInMonitors:
						    if (newValue == FxMonitorVAVState.ShowingVavVideo)
						    {
                                // For example, with KeepVAVInMonitor at 0 the state moves straight
                                // to Vav. With 5, only the restore flag is set and the state is
                                // left unchanged here.
                                if (KeepVAVInMonitor > 0)
                                {
                                    haveToRetrieveMonitorConf = true;
                                }
                                else
                                {
                                    MonitorVAVState = FxMonitorVAVState.Vav;
                                }
						    }
						    break;
					    case FxMonitorVAVState.Vav:
						    {
							    if (newValue == FxMonitorVAVState.NotConnected)
							    {
                                    haveToRetrieveMonitorConf = false;
								    MonitorVAVState = FxMonitorVAVState.NotConnected;
							    }
							    else if (newValue == FxMonitorVAVState.VavCacheNotFound || newValue == FxMonitorVAVState.NoVavInMonitors)
							    {
                                    // Layouts are restored before the new state is stored, and
                                    // RetrieveMonitorConf clears the pending flag itself.
                                    RetrieveMonitorConf();
								    MonitorVAVState = FxMonitorVAVState.NoVavInMonitors;
							    }
						    }
						    break;
					    case FxMonitorVAVState.ShowingVavVideo:
						    if ((newValue == FxMonitorVAVState.Vav) || (newValue == FxMonitorVAVState.NotConnected))
						    {
                                haveToRetrieveMonitorConf = false;
							    MonitorVAVState = newValue;
						    }
						    else if (newValue == FxMonitorVAVState.VavCacheNotFound || newValue == FxMonitorVAVState.NoVavInMonitors)
						    {
                                RetrieveMonitorConf();
							    MonitorVAVState = FxMonitorVAVState.NoVavInMonitors;
						    }
						    break;
				    }
			    }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error in SpvServer.MonitorVAVStateChanged: " + ex.Message);
                }
                finally
                {
                    isInside = false;
                }
            }
		}

        // Methods
        public void HaltService()
		{
			// Asks the supervisor service to stop only when it is running. ServiceController.Stop
			// does not wait for the service to finish stopping.
			ServiceController control = new ServiceController();

			control.ServiceName = "SupervisorServiceInstaller";

			if(control.Status == ServiceControllerStatus.Running)
				control.Stop();

			control.Dispose();
		}

		private void RemoveAllFilesFromTempFolder()
		{
			// Each temp file is queued for deletion on the framework session; nothing is deleted
			// here.
			List<string> files = FxFolderInfo.GetFilesFromTempFolder();
			if (files.Count > 0)
			{
				foreach (string fileName in files)
				{
					FxFramework.Server.FrameworkSession.AddFileNameToDel(fileName);
				}
			}
		}

		/// <summary>
		/// Units found mid-upgrade are saved back as Waiting with their version state set to
		/// Actualizing.
		/// </summary>
		private void ResetUpgradeState()
		{
			SpvSingleUnit[] units = new SpvSingleUnit[this.UnitsCached.Objects.Count];
			UnitsCached.Objects.CopyTo(units, 0);
			// The loop runs over a copy of the cached list, so any change the saves bring to
			// UnitsCached does not disturb it.
			foreach (SpvSingleUnit unit in units)
			{
				// The test is true when UpgradeState is Upgrading or when StateUnitVersion is
				// Actualizing.
				if (unit.UpgradeState == SpvUpgradeState.Upgrading ||
					(unit.UpgradeState != SpvUpgradeState.Upgrading && unit.StateUnitVersion == SpvStateUnitVersion.Actualizing))
				{
					SpvSingleUnit unitEdit = (SpvSingleUnit)unit.GetEditClone();
					unitEdit.UpgradeState = SpvUpgradeState.Waiting;
					unitEdit.StateUnitVersion = SpvStateUnitVersion.Actualizing;
					unitEdit.Save();
				}
			}
		}

		/// <summary>
		/// Sets connected units that have been silent longer than LeftUnitTime days to Unknown,
		/// without forcing the change (false).
		/// </summary>
		private void CheckForLeftUnits()
		{
			if (UnitsCached.HaveObjects())
			{
				SpvSingleUnit[] units = new SpvSingleUnit[this.UnitsCached.Objects.Count];
				UnitsCached.Objects.CopyTo(units, 0);
				foreach (SpvSingleUnit unit in units)
				{
					// Dates on or before 1970-01-01 are skipped. Example: with LeftUnitTime 7, a
					// connected unit last seen 8.5 days ago becomes Unknown; one seen 6 days ago
					// is left alone.
					if (unit.LastConnectionDate > new DateTime(1970, 1, 1))
					{
						TimeSpan span = DateTime.Now - unit.LastConnectionDate;
						if (span.TotalDays > this.LeftUnitTime && (SpvUnitStates)unit.State == SpvUnitStates.Connected)
						{
							SpvSingleUnit unitEdit = (SpvSingleUnit)unit.GetEditClone();
							unitEdit.SetState(SpvUnitStates.Unknown, false);
							unitEdit.Save();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the stored connection for the unit, or creates and starts one. An existing
		/// connection only gets BlnUpdateStatus set to true, and the address, interval and flag
		/// arguments are ignored for it.
		/// </summary>
		public SpvConnection Connect(FxReference unit, string address, int updateInterval, bool sound, bool updateStatus, bool useDefaultPwd)
		{
            // The unit must load as an SpvSingleUnit; its Name is used in every trace and its
            // ConnectionType picks the class to create.
            SpvSingleUnit dbObject = unit.GetFullObject() as SpvSingleUnit;
			Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "INIT SpvServer.Connect: " + dbObject.Name + " -> " + address);

			// We consider SpvSingleUnit instead of SpvServerUnit,
			// because SpvGateway is a SpvSingleUnit, too
			Type connectionType = dbObject.ConnectionType;
			
			SpvConnection connection = (SpvConnection) connections[unit];
            if ((connection != null) && (connection.DisposeRequested))
            {
                // The connection has been asked to dispose itself, so a new
                // connection is generated for this element
                connections.Remove(unit);
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvServer.Connect -> Connection rejected while connect" + dbObject.Name + " -> " + address);
				connection = null;
            }
            if (connection == null)
            {
                    // The connection class must have a constructor taking these six arguments in
                    // this order. The new connection is stored before StartConnecting runs, so it
                    // can be found while it is starting.
                    connection = (SpvConnection) Activator.CreateInstance(connectionType, new object[] { unit, address,
						updateInterval, sound, updateStatus,  useDefaultPwd});
                    connections.Add(unit, connection);
					Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvServer.Connect -> Connection added in spvserver: " + dbObject.Name + " -> " + address);
                    connection.StartConnecting();
            }
            else
            {
                connection.BlnUpdateStatus = true;
            }

			TraceConnections();

			Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "END SpvServer.Connect: " + dbObject.Name + " -> " + address);
            return connection;
		}

		/// <summary>
		/// Writes the number of stored connections and each one's unit name, address, state,
		/// disposal flag and exception, only when connection tracing is on.
		/// </summary>
		private void TraceConnections()
		{
			if (FxFramework.Traces.TraceConnections)
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvServer -> Number of saved connections: " + connections.Count);
				foreach (FxReference reference in connections.Keys)
				{
					FxDBObject unit = reference.GetDBObject();
					SpvConnection connection = connections[reference] as SpvConnection;
					if (connection == null)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvServer -> Unit: " + (unit != null ? unit.Name : "") + ". CONNECTION IS NULL");
					}
					else
					{
					  Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvServer -> Unit: " + (unit != null ? unit.Name : "") + ". Address: " + connection.Address + ". state: " + connection.State + ". disposed: " + connection.IsDisposed + ". Exception: " + connection.ConnectionException);
					}
				}
			}
		}

		/// <summary>
		/// Returns null both when no connection is stored for the unit and when the stored value is
		/// not an SpvConnection.
		/// </summary>
		internal SpvConnection GetUnitConnection(FxReference unit)
		{
		  if (connections[unit] == null)
		    return null;
		  return connections[unit] as SpvConnection;
		}
		#region Delegados
	
		/// <summary>
		/// Matches CallSendUploadProgressUnit's signature so the call can be queued to the
		/// framework thread.
		/// </summary>
		private delegate void CallSendUploadProgressUnitDelegate(FxReference unit,
			int progress,
			Exception ex, 
			bool cancelUpload,
			bool isUpgrade,
			SpvSendConfOptions sendConfOptions,
			FxReference sendTemplate);

		private void CallSendUploadProgressUnit(FxReference unit,
			int progress,
			Exception ex, 
			bool cancelUpload,
			bool isUpgrade,
			SpvSendConfOptions sendConfOptions,
			FxReference sendTemplate)
		{
			// Off the framework thread, the same call is queued with BeginInvoke and this one
			// returns. The code below therefore runs only on the framework thread.
			if (!FxFramework.Server.IsFxThread)
			{
				FxFramework.Server.BeginInvoke(
					new CallSendUploadProgressUnitDelegate(CallSendUploadProgressUnit), new object[] {
						unit,      // FxReference
						progress,  // int
						ex,        // Exception
						cancelUpload,
						isUpgrade,
						sendConfOptions,
						sendTemplate});
				return;
			}

			if (isUpgrade)
			{
				// Only final outcomes are saved. Progress 100 with no error or cancel gives
				// Success; an error, a cancel or a negative progress gives Canceled; progress 50
				// with neither saves nothing.
				if (ex != null || cancelUpload || progress < 0 || progress == 100)
				{
					SpvSingleUnit unitEdit = unit.GetEditClone() as SpvSingleUnit;
					unitEdit.UpgradeState = cancelUpload || ex != null ? SpvUpgradeState.Canceled : (progress == 100 ? SpvUpgradeState.Success : SpvUpgradeState.Canceled);
					// The version state is worked out after UpgradeState is set, so it reflects
					// the new outcome.
					unitEdit.StateUnitVersion = GetUnitVersionState(unitEdit.Model, unitEdit.UnitVersion, unitEdit.UpgradeState);
					unitEdit.Save();
				}
			}

			// The base report runs for every call that reaches the framework thread, whether or
			// not it is an upgrade.
			base.SendUploadProgressUnit(unit, progress, ex, cancelUpload, isUpgrade, sendConfOptions, sendTemplate);
		}
		#endregion
	}
}
