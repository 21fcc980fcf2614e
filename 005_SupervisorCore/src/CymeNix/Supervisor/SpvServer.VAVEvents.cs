/*
 * Reacts to connection state changes by driving pending file uploads to units, the current remote
 * recorded-video download and patrol quality tracking, then drops closed connections from the
 * server's connection table. It also seeds the database with sample units, their child objects and
 * unit groups, and keeps VAVProcessPending in step with a self-refreshing collection of VAV event
 * records whose State is 0. The upload dictionaries keyed by unit, remoteVideoDownload,
 * connections and unattendedVavEvents are shared with the rest of the server.
 * StartListeningToVAVEventAddedEvents must run before CheckAllVAVProcessed is asked to reload,
 * because that path reads the collection it creates. VAV listener errors are logged and, when
 * requested, the listener is rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.Events;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.Tour;



namespace CymeNix.Supervisor
{
	public partial class SpvServer:FxServer
	{	
		//Handles when a connection changes its state
		internal void ConnectionStateChanged(object sender, SpvConnectionStateChangedEventArgs e)
		{
			// The branches are checked in order: a pending upload for the unit wins over a remote
			// video download on the same connection, and the trace-only branch runs only when
			// neither matched. The patrol notification and the removal of closed connections at
			// the end run whatever branch was taken.
			SpvConnection senderConnection = (SpvConnection)sender;

			// Enters when the unit has an upgrade queued that is not yet uploading, or a
			// configuration upload queued that is not yet uploading.
			if (senderConnection != null &&
				unitsWaitingToUpgrade.Count > 0 && unitsWaitingToUpgrade.ContainsKey(senderConnection.Unit) && !unitsWaitingToUpgrade[senderConnection.Unit].Uploading
				|| unitsWaitingToUploadConf.Count > 0 && unitsWaitingToUploadConf.ContainsKey(senderConnection.Unit) && !unitsWaitingToUploadConf[senderConnection.Unit].Uploading)
			{

				// When both kinds of upload are queued for the unit, the upgrade takes precedence,
				// so the configuration entry waits for a later state change.
				bool upgradeFile = (unitsWaitingToUpgrade.Count > 0 && unitsWaitingToUpgrade.ContainsKey(senderConnection.Unit) && !unitsWaitingToUpgrade[senderConnection.Unit].Uploading);

				// States other than Connected and Disconnected, such as Disconnecting, leave the
				// queued entry untouched in this branch.
				if (senderConnection.State == SpvConnectionStates.Connected)
				{
					//Conexion correcta, subimos el archivo
					try
					{						
						Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateChanged: Start to upgrade file");
						// On success the entry stays in its dictionary; only the failure paths
						// below remove it, so the unit is not retried on later state changes.
						SendUploadFile(senderConnection, senderConnection.GetSessionID(), senderConnection.Unit, upgradeFile);
					}
					catch (Exception error)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateChanged: ERROR requesting method: " + error.Message);
						if (upgradeFile)
						{
							unitsWaitingToUpgrade.Remove(senderConnection.Unit);
						}
						else
						{
							unitsWaitingToUploadConf.Remove(senderConnection.Unit);
						}
						// Reports progress 100 with the wrapped exception, so listeners see the
						// upload as finished with an error rather than left hanging.
						CallSendUploadProgressUnit(senderConnection.Unit, 100, new FxException("!strExceptionConnectingToUnit", error), true, upgradeFile, senderConnection.SendConfOptions, senderConnection.SendTemplate);
					}
				}
				else if (senderConnection.State == SpvConnectionStates.Disconnected)
				{
					//Error en la conexión, notificamos que hemos fallado en la conexión
					if (senderConnection.ConnectionException != null)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateChanged: disconnect from unit, error: " + senderConnection.ConnectionException.Message);
					}
					else
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateChanged: disconnect from unit no error found in connection");
					}

					// The unit's entry is removed before the failure report, so a unit that never
					// reached Connected is not picked up again by this branch.
					if (upgradeFile)
					{
						unitsWaitingToUpgrade.Remove(senderConnection.Unit);
					}
					else
					{
						unitsWaitingToUploadConf.Remove(senderConnection.Unit);
					}

					// ConnectionException may be null here, as the traces above allow, and is
					// still wrapped as the inner exception.
					CallSendUploadProgressUnit(senderConnection.Unit, 100, new FxException("!strExceptionConnectingToUnit", senderConnection.ConnectionException), true, upgradeFile, senderConnection.SendConfOptions, senderConnection.SendTemplate);

				}
			}
			else if (remoteVideoDownload != null && senderConnection != null				
				&& senderConnection.Equals(remoteVideoDownload.DownloadConnection)
				&& remoteVideoDownload.CurrentVideoDownload.Count > 0)
			{
				// The first element of CurrentVideoDownload is treated as the download in progress
				// for this connection.
				SpvRecordedFilesInfo recordedFilesInfo = remoteVideoDownload.CurrentVideoDownload[0];

				if (recordedFilesInfo != null)
				{
					if (senderConnection.State == SpvConnectionStates.Connected)
					{
						//Conexion correcta, descargamos el archivo
						try
						{
							Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "ConnectionStateChanged: Start to download file");
							// IsConnected is set only after BeginDownloadFile returns without
							// throwing; the disconnect branch below relies on that flag.
							remoteVideoDownload.BeginDownloadFile(senderConnection, senderConnection.GetSessionID(), senderConnection.Unit);
							//Variable de control de conexión
							recordedFilesInfo.IsConnected = true;
						}
						catch (Exception error)
						{
							Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "ConnectionStateChanged: ERROR requesting method: " + error.Message);
							recordedFilesInfo.LastException = error;
							if (recordedFilesInfo != null)
							{
								// The attempt count is raised and the item leaves the
								// current-download list, so its retry count records this failed
								// start.
								recordedFilesInfo.DownloadTries += 1;
							}

							remoteVideoDownload.CurrentVideoDownload.Remove(recordedFilesInfo);
						}
					}
					else if ((senderConnection.State == SpvConnectionStates.Disconnecting || senderConnection.State == SpvConnectionStates.Disconnected)
											  && !recordedFilesInfo.IsConnected)
					{
						// A disconnect after the download has started (IsConnected true) is not
						// treated as a connection failure here; only a connection that never got
						// going reaches ConnectionFail.
						Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "Call ConnectionFail from SpvServer. senderConnection.State = " + senderConnection.State);
						Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "Call ConnectionFail from SpvServer. recordedFilesInfo.IsConnected = " + recordedFilesInfo.IsConnected);
						//Error en la conexión, notificamos que hemos fallado en la conexión
						remoteVideoDownload.ConnectionFail(recordedFilesInfo);
					}
				}
			}
			else if (senderConnection != null && unitsWaitingToUpgrade.Count > 0)
			{
				// This branch only writes traces explaining why no upload started; it changes no
				// state.
				if (!unitsWaitingToUpgrade.ContainsKey(senderConnection.Unit))
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateIsChanged: unit is not marked to upload a file");
				}
				else if (unitsWaitingToUpgrade[senderConnection.Unit].Uploading)
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateIsChanged: File is already uploading");
				}

				if (!unitsWaitingToUploadConf.ContainsKey(senderConnection.Unit))
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateIsChanged: unit is not marked to upload configuration file");
				}
				else if (unitsWaitingToUploadConf[senderConnection.Unit].Uploading)
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "ConnectionStateIsChanged: File is already uploading configuration");
				}
			}

			//Es una conexión de una ronda patrulla: medimos los índices de calidad
			if (senderConnection != null && senderConnection.IsPatrol && taskManager != null)
			{
				// Patrol connections are forwarded on every state change so the task manager can
				// measure connection quality, independently of any upload or download above.
				taskManager.ConnectionStateIsChanged(senderConnection.Unit, senderConnection);				
			}

			if ((
					e.State == SpvConnectionStates.Disconnecting ||
					e.State == SpvConnectionStates.Disconnected              
				))
			{
				// Uses the state carried in the event arguments, not the connection's current
				// State property.
				FxReference reference = senderConnection.Unit;
				SpvConnection savedConnection = (SpvConnection)connections[reference];
				// Need to check we have the same instance of connection in our collection
				if (ReferenceEquals(senderConnection,savedConnection))
				{
					connections.Remove(reference);					
					FxDBObject unit = reference.GetDBObject();
					
					Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvServer.ConnectionStateChanged remove connection: " + (unit != null ? unit.Name : ""));

					TraceConnections();
				}
			}
		}


		/// <summary>
		/// Permite poblar la base de datos cuando se tiene la opción especificada en el fichero de
		/// configuración
		/// </summary>
		public override void PopulateDatabase()
		{            
			// Each row holds name, description, country, region, city, zip code and address, in
			// that order; indexes 0 to 6 below map onto those properties. There are 5 group rows
			// and 14 unit rows.
			string[][] grps = new string[][] { 
										  new string [7] { "VS", "CymeNix", "España", "Madrid", "Madrid", "28034", "C/ Ejemplo, 1"}, 
										  new string [7] { "Northwind", "Exeter Northwind Records", "Reino Unido", "Yorkshire", "Exeter", "4NW 76RF", "26, Baker St."}, 
										  new string [7] { "Fabrikam", "Fabrikam de Granada", "España", "Granada", "Granada", "18007", "C/ Alcachofa, 54"}, 
										  new string [7] { "Contoso", "Contoso de Madrid", "España", "Madrid", "Madrid", "28057", "C/ Ciruelo, 35"}, 
										  new string [7] { "Tailspin", "Tailspin de Madrid", "España", "Madrid", "Madrid", "28039", "C/ Almendro, 7"}
										};

			string[][] unite = new string[][] { 
										  new string [7] { "VS Video Server 1", "Unidad de prueba VS", "España", "Madrid", "Madrid", "28034", "C/ Ejemplo, 1"}, 
										  new string [7] { "VS Video Server 2", "Unidad de prueba VS", "España", "Madrid", "Madrid", "28034", "C/ Ejemplo, 1"}, 
										  new string [7] { "Northwind Records Entry", "Unit in Entry in Exeter Northwind Records", "Reino Unido", "Yorkshire", "Exeter", "4NW 76RF", "26, Baker St."}, 
										  new string [7] { "Northwind Records Cellar", "Unit in Cellar in Exeter Northwind Records", "Reino Unido", "Yorkshire", "Exeter", "4NW 76RF", "26, Baker St."}, 
										  new string [7] { "Northwind Records Office", "Unit in Office in Exeter Northwind Records", "Reino Unido", "Yorkshire", "Exeter", "4NW 76RF", "26, Baker St."}, 
										  new string [7] { "Almacén Fabrikam Granada", "Unidad del almacén de Fabrikam Granada", "España", "Granada", "Granada", "18007", "C/ Alcachofa, 54"}, 
										  new string [7] { "Cajas Fabrikam Granada", "Unidad de las cajas de Fabrikam Granada", "España", "Granada", "Granada", "18007", "C/ Alcachofa, 54"}, 
										  new string [7] { "Parking Fabrikam Granada", "Unidad del parking de Fabrikam Granada", "España", "Granada", "Granada", "18007", "C/ Alcachofa, 54"}, 
										  new string [7] { "Almacén Contoso Madrid", "Unidad del almacén de Contoso Madrid", "España", "Madrid", "Madrid", "28057", "C/ Ciruelo, 35"}, 
										  new string [7] { "Cajas Contoso Madrid", "Unidad de las cajas de Contoso Madrid", "España", "Madrid", "Madrid", "28057", "C/ Ciruelo, 35"}, 
										  new string [7] { "Parking Contoso Madrid", "Unidad del parking de Contoso Madrid", "España", "Madrid", "Madrid", "28057", "C/ Ciruelo, 35"}, 
										  new string [7] { "Almacén Tailspin Madrid", "Unidad del almacén de Tailspin Madrid", "España", "Madrid", "Madrid", "28039", "C/ Almendro, 7"}, 
										  new string [7] { "Cajas Tailspin Madrid", "Unidad de las cajas de Tailspin Madrid", "España", "Madrid", "Madrid", "28039", "C/ Almendro, 7"}, 
										  new string [7] { "Parking Tailspin Madrid", "Unidad del parking de Tailspin Madrid", "España", "Madrid", "Madrid", "28039", "C/ Almendro, 7"}
									};                   

			// Logging is switched off while the sample objects are written and switched back on at
			// the end of the method.
			base.DisableLogging();
                        
			// The unit, camera, input and output types are resolved by assembly-qualified name at
			// run time and created through Activator, then cast to the base Spv types.
			Type vsUnitType = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSUnit, Supervisor.VS.Core");
			Type vsCameraType = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSCamera, Supervisor.VS.Core");
			Type vsInputType = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSInput, Supervisor.VS.Core");
			Type vsOutputType = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.VSOutput, Supervisor.VS.Core");
            
			// Insertamos unidades
			if (this.UnitsCached.Objects == null || this.UnitsCached.Objects.Count < unite.Length)
			{
				// All new units go into one database command that is applied once after the loop.
				FxDatabaseCommand dbc = new FxDatabaseCommand();
                
				int cont = 0;
				foreach (string[] unit in unite)
				{
					if (this.UnitsCached.SearchObject("Name", FxOperator.Equal, unit[0]) == null)
					{
						SpvSingleUnit newUnit = (SpvSingleUnit)Activator.CreateInstance(vsUnitType);
						newUnit.Name = unit[0];
						newUnit.Description = unit[1];
						newUnit.Country = unit[2];
						newUnit.Region = unit[3];
						newUnit.City = unit[4];
						newUnit.ZipCode = unit[5];
						newUnit.Address = unit[6];
						newUnit.GetType().GetProperty("RemotePassword").SetValue(newUnit, "administrator", null);

						SpvConnectionAddress connection = new SpvConnectionAddress();
						connection.Unit = newUnit;
						connection.Name = "First LAN Connection";
						connection.UnitAddress = "192.168.3.55";
						newUnit.InsertChildObject(connection);                        

						SpvConnectionAddress connection2 = new SpvConnectionAddress();
						connection2.Unit = newUnit;
						connection2.Name = "Second LAN Connection";
						connection2.UnitAddress = "192.168.3.58";
						newUnit.InsertChildObject(connection2);

						// Indicamos la conexión primaria
						newUnit.PrimaryAddress = connection2;
						// cont counts only units inserted in this run, so the first new unit uses
						// the first address, the second uses the second, the third keeps the
						// second as set above, and the fourth starts over with the first.
						switch (cont % 3)
						{
							case 0:
								newUnit.PrimaryAddress = connection;                    
								break;
							case 1:
								newUnit.PrimaryAddress = connection2;  
								break;                            
							case 2:
							default:
								break;
						}

						SpvTour tour = new SpvTour();
						tour.Name = "Ronda";
						tour.Unit = newUnit;
						// Each unit gets 8 cameras with IdInUnit 0 to 7, and each camera gets one
						// step of period 5 in the unit's single tour, in the same order.
						for (int j = 0; j < 8; j++)
						{
							SpvCamera camera = (SpvCamera)Activator.CreateInstance(vsCameraType);
							camera.Unit = newUnit;
							camera.IdInUnit = j;
							camera.Name = "Cámara " + j.ToString();
							camera.Description = "Esta cámara es muy bonita";
							newUnit.InsertChildObject(camera);

							SpvTourStep tourStep = new SpvTourStep();
							tourStep.Name = "Step " + j.ToString();
							tourStep.Camera = camera;
							tourStep.Period = 5;
							// Assigning the Tour object rather than an id lets saving resolve the
							// full reference, since the tour has no database id until it is
							// stored.
							tourStep.Tour = tour; // Importante: usar Tour en lugar de TourID porque para salvar necesitaremos las referencias completas
							tour.InsertChildObject(tourStep);
						}
						// The tour is attached after its steps are filled, and each unit also gets
						// 4 inputs and 4 outputs with IdInUnit 0 to 3.
						newUnit.InsertChildObject(tour);

						for (int j = 0; j < 4; j++)
						{
							SpvBinaryInput input = (SpvBinaryInput)Activator.CreateInstance(vsInputType);
							input.Unit = newUnit;
							input.IdInUnit = j;
							input.Name = "Entrada " + j.ToString();
							input.Description = "Esta entrada es muy bonita";
							newUnit.InsertChildObject(input);
						}

						for (int j = 0; j < 4; j++)
						{
							SpvBinaryOutput output = (SpvBinaryOutput)Activator.CreateInstance(vsOutputType);
							output.Unit = newUnit;
							output.IdInUnit = j;
							output.Name = "Salida " + j.ToString();
							output.Description = "Esta salida es muy bonita";
							newUnit.InsertChildObject(output);
						}

						dbc.InsertObject(newUnit);
						cont++;
					}
				}

				this.FrameworkSession.UpdateDatabase(dbc, true);
			}


			// Insertamos los grupos
			FxCollection unitCollection = new FxCollection(typeof(SpvSingleUnit));
			// Unit excerpts are read fresh from the database here, so units inserted just above
			// are included.
			unitCollection.GetExcerpts(typeof(SpvSingleUnit));

			FxCollection groupsCollection = new FxCollection(typeof(SpvUnitGroup));
			groupsCollection.GetDBObjects();

			// Groups are created only when there are fewer stored groups than the 5 sample rows.
			if (groupsCollection.Objects.Count < grps.Length)
			{
				foreach (string[] group in grps)
				{
					if (unitCollection.SearchObject("Name", FxOperator.Equal, group[0]) == null)
					{
						SpvUnitGroup newGroup = new SpvUnitGroup();
						newGroup.Name = group[0];
						newGroup.Description = group[1];
						newGroup.Country = group[2];
						newGroup.Region = group[3];
						newGroup.City = group[4];
						newGroup.ZipCode = group[5];
						newGroup.Address = group[6];

						// Añadimos las unidades y cámaras
						IList units = unitCollection.SearchObjects("Name", FxOperator.Like, group[0]);
						if (units != null)
						{
							foreach (SpvSingleUnit unit in units)
							{
								SpvUnitGroupSingleUnit groupUnit = new SpvUnitGroupSingleUnit();
								groupUnit.Unit = unit;
								groupUnit.UnitGroup = newGroup;
								newGroup.InsertChildObject(groupUnit);

								// Obtenemos todos los subobjetos de la unidad (según se van grabando)
								unit.Cameras.GetDBObjects();
								foreach (FxDBObject camera in unit.Cameras.Objects)
								{
									SpvUnitGroupCamera groupCamera = new SpvUnitGroupCamera();
									groupCamera.Camera = camera;
									groupCamera.UnitGroup = newGroup;
									newGroup.InsertChildObject(groupCamera);
								}

								unit.BinaryInputs.GetDBObjects();
								foreach (FxDBObject input in unit.BinaryInputs.Objects)
								{
									SpvUnitGroupBinaryInput groupInput = new SpvUnitGroupBinaryInput();
									groupInput.BinaryInput = input;
									groupInput.UnitGroup = newGroup;
									newGroup.InsertChildObject(groupInput);
								}

								unit.BinaryOutputs.GetDBObjects();
								foreach (FxDBObject output in unit.BinaryOutputs.Objects)
								{
									SpvUnitGroupBinaryOutput groupOutput = new SpvUnitGroupBinaryOutput();
									groupOutput.BinaryOutput = output;
									groupOutput.UnitGroup = newGroup;
									newGroup.InsertChildObject(groupOutput);
								}
							}

							// A group is saved only when the unit search returned a list; each
							// group is saved on its own, together with its child link objects.
							newGroup.Save();
						}
					}
				}
			}

			base.EnableLogging();                                    
		}        

		/// <summary>
		/// Propiedad usada para modificar el nombre de la aplicación.
		/// </summary>
		public override string ApplicationName
		{
			// The application name and description are plain pass-through overrides over their
			// backing fields.
			get
			{				
				return applicationName;
			}
			set
			{
				applicationName = value;
			}
		}
		
		/// <summary>
		/// Propiedad usada para modificar la descripción del servidor.
		/// </summary>
		public override string ApplicationDescription
		{			
			get
			{
				return applicationDescription;
			}
			set
			{
				applicationDescription = value;
			}
		}

		//Para saber cuando hay nuevos eventos vav sin resolver que son de la propia BD
		private void StartListeningToVAVEventAddedEvents()
		{
			//Estamos interesados en todos los eventos de vav que aún no estén resueltos.
			unattendedVavEvents = new FxCollection(typeof(SpvVAVEvent));
			// Restricts the collection to VAV event records whose State equals 0; KeepUpToDate
			// then keeps it refreshed so the handlers below fire on every insert, delete or update
			// of those records.
			unattendedVavEvents.AddCondition("State", FxOperator.Equal, 0);

			//Dejamos la colección a la espera
			unattendedVavEvents.KeepUpToDate();

			//función a la que llamaremos cuando se inserte un evento o se borre
			unattendedVavEvents.RecordDeleted += new FxRecordUpdatedEventHandler(VAVEventChanged);
			unattendedVavEvents.RecordInserted += new FxRecordUpdatedEventHandler(VAVEventChanged);
			unattendedVavEvents.RecordUpdated += new FxRecordUpdatedEventHandler(VAVEventChanged);
		}

		/// <summary>
		/// Detaches the three handlers and stops refreshing; removing a freshly built delegate
		/// works because delegates compare equal by target and method. The field is then set to
		/// null, which CheckAllVAVProcessed reads as nothing pending.
		/// </summary>
		private void StopListeningToVAVEventAddedEvents()
		{
			// Dejamos de escuchar cambios en la colección que usamos para el control de procesamiento de eventos Vav.
			if (unattendedVavEvents != null)
			{
				unattendedVavEvents.RecordDeleted -= new FxRecordUpdatedEventHandler(VAVEventChanged);
				unattendedVavEvents.RecordInserted -= new FxRecordUpdatedEventHandler(VAVEventChanged);
				unattendedVavEvents.RecordUpdated -= new FxRecordUpdatedEventHandler(VAVEventChanged);

				unattendedVavEvents.DontKeepUpToDate();
				unattendedVavEvents = null;
			}
		}

		// Evento llamado cuando hay nuevos eventos
		private void VAVEventChanged(object sender, FxRecordUpdatedEventArgs e)
		{
			// An insert while automatic processing is off sets the pending flag at once without
			// querying; deletes, updates, and inserts while automatic processing is on recompute
			// the flag from the collection.
			if (e.Record != null && e.Operation == FxDBOperation.Insert && !processVAVAuto)
			{
				this.VAVProcessPending = true;
			}
			else
			{
				this.CheckAllVAVProcessed(false);
			}
		}

		// Checks if all the VavEvents are correctly resolved
		public void CheckAllVAVProcessed(bool reload)
		{
			// With automatic processing on, the flag is always cleared. Otherwise reload forces a
			// database read by switching ForceToReadObjects on only around GetDBObjects, and the
			// flag becomes true when the collection holds any object.
			if (!processVAVAuto)
			{
				if (reload)
				{
					this.unattendedVavEvents.ForceToReadObjects = true;
					this.unattendedVavEvents.GetDBObjects();
					this.unattendedVavEvents.ForceToReadObjects = false;
				}
				// A null collection, as left by StopListeningToVAVEventAddedEvents, yields false.
				this.VAVProcessPending = (this.unattendedVavEvents != null) && (this.unattendedVavEvents.HaveObjects());
			}
			else 
			{
				this.VAVProcessPending=false;
			}			
		}

		// evento llamando cuando hay nuevos errores en el FxVAVListener
		void VAVListener_VAVErrorHappened(object sender, SpvVAVReceivedEventArgs args)
		{
			// Si no es cuando reparamos la base de datos
			if (!IsRepairingDB && !IsDisposed)
			{

				// Errors during database repair or after disposal are ignored, with a trace only
				// in the repair case.
				if (FxFramework.Traces.SaveProgrammerEvent)
				{
					FxProgrammerEvent programmerEvent = new FxProgrammerEvent(args.Exception);
					programmerEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strExceptionErrorProcessingVAV", args.Exception.Message);
					programmerEvent.Save();
				}

				if (args.DisposeMe)
				{
					// When the event asks for it, the listener is disposed first and a new one is
					// created, so only one listener is active afterwards.
					DisposeVAVListener();
					CreateVAVListener();
				}
			}
			else
			{
				if (IsRepairingDB)
				{
					Trace.WriteLine("Ignore Vav error, database is being repaired");
				}
			}
		}

		/// <summary>
		/// Returns how many cached units carry the serial number, so 0 means no unit and more than
		/// 1 means the serial is shared; with 2 matches the first becomes unit and the count 2 is
		/// returned. The camera is then looked up within that unit by IdInUnit. The ref arguments
		/// are left as passed when no unit or no camera matches, so callers should preset them.
		/// </summary>
		private int GetVAVUnitAndCamera(string serialNumber, int cameraId, ref SpvSingleUnit unit, ref FxDBObject camera)
		{
			IList units = UnitsCached.SearchObjects("SerialNum", FxOperator.Equal, serialNumber);

			if (units != null && units.Count > 0)
			{
				unit = (SpvSingleUnit)units[0];

				FxCollection cameras = new FxCollection(typeof(SpvCamera));
				cameras.AddCondition("Unit", FxOperator.Equal, unit);
				cameras.AddCondition("IdInUnit", FxOperator.Equal, cameraId);
				cameras.GetObjects();

				if (cameras.HaveObjects())
				{
					camera = cameras.Objects[0] as FxDBObject;
				}
			}

			return (units != null ? units.Count : 0);
		}
	}


}
