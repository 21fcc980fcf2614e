using System;
using System.Collections;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.RecordedVideo
{
	/// <summary>
	/// Seleccionador de cámaras grabadas para Video remoto
	/// </summary>
	[FxClass(UIClass=true,Translate=false)]
	public class SpvRecordedVideoCameraSelector: FxDBObject,IFxContextAwareNode,IFxNode

	{
		//Se guardan los estados de grabación para cada cámara, para después poderlos simplemente actualizar
		private System.Collections.Generic.Dictionary<FxReference, SpvRecordedVideoType> camerasRecData = new System.Collections.Generic.Dictionary<FxReference, SpvRecordedVideoType>();
		//Se guardan los datos vmd para cada cámara
		private System.Collections.Generic.Dictionary<FxReference, int> camerasVmdData = new System.Collections.Generic.Dictionary<FxReference, int>();
		///<summary>
		///Set/Get unidad monocular
		///</summary>
		[FxProperty(NoDB=true,NoUI=true,Sites=FxPropertySites.Client)]
		public SpvSingleUnit SingleUnit
		{
			get
			{
				if (unit==null) return null;
				return (SpvSingleUnit)unit.GetExcerpt(typeof(SpvSingleUnit)); 
			}
			set
			{
				Unit=value;
			}
		}
		///<summary>
		///Set/Get grupo de unidades
		///</summary>
		[FxProperty(NoDB=true,NoUI=true,Sites=FxPropertySites.Client)]
		public SpvUnitGroup UnitGroup
		{
			get
			{
				if (group==null) return null;
				return (SpvUnitGroup)group.GetExcerpt(typeof(SpvUnitGroup)); 
			}
			set
			{
				Group=value;
			}
		}

		private FxReference unit;
		///<summary>
		///Set/Get referencia a la unidad monocular
		///</summary>
		[FxProperty(NoDB=true,NoUI=true)]
		public FxReference Unit
		{
			get
			{
				return unit;
			}
			set
			{
				// The handler is detached from the old reference before the new one is attached,
				// so one selector never stays subscribed to two units. Removing with a new
				// delegate works because delegates compare by target and method.
				if (unit!=null) unit.RecordUpdated -=new FxRecordUpdatedEventHandler(unit_RecordUpdated);
				unit=value;
				ActualizeName();
				if (unit!=null) unit.RecordUpdated +=new FxRecordUpdatedEventHandler(unit_RecordUpdated);
			}
		}

		FxRecordUpdatedEventHandler fxRecordUpdatedEventHandler;
		///<summary>
		///Evento notificación de cambios en un objeto
		///</summary>
		public override event FxRecordUpdatedEventHandler NodeUpdated
		{
			// Synchronized add and remove lock the instance, so concurrent subscribers do not lose
			// each other's handlers.
			[System.Runtime.CompilerServices.MethodImpl(
				System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{
				fxRecordUpdatedEventHandler+=value;
			}
			[System.Runtime.CompilerServices.MethodImpl(
				System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove 
			{
				fxRecordUpdatedEventHandler-=value;
			}
		}

		private void unit_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			if (fxRecordUpdatedEventHandler!=null) fxRecordUpdatedEventHandler(this,new FxRecordUpdatedEventArgs(FxDBOperation.Update,this));
			ActualizeName();
		}

		private FxReference group;
		///<summary>
		///Set/Get referencia al grupo de unidades
		///</summary>
		[FxProperty(NoDB=true,NoUI=true)]
		public FxReference Group
		{
			get
			{
				return group;
			}
			set
			{
				// Group reuses the unit handler, so updates from either source raise NodeUpdated
				// and refresh the name.
				if (group!=null) group.RecordUpdated -=new FxRecordUpdatedEventHandler(unit_RecordUpdated);
				group=value;
				ActualizeName();
				if (group!=null) group.RecordUpdated +=new FxRecordUpdatedEventHandler(unit_RecordUpdated);
			}
		}
        
		///<summary>
		///Número de columnas a mostrar en un FxTreeView
		///</summary>
		[FxProperty(NoDB=true,NoUI=true)]
		public override int ColumnNumber
		{
			get
			{
				int rslt=1; 
				// Two columns without a group, one with a group.
				if (group==null) rslt=2;
				return rslt;
			}
		}

		///<summary>
		///Indica si puede colapsar los hijos en el árbol
		///</summary>
		[FxProperty(NoDB=true,NoUI=true)]
		public override bool CanCollapse
		{
			get
			{
				return false;
			}
		}
		///<summary>
		///Obtiene índice de imagen del icono asociado a la clase
		///</summary>
		public override int GetIconIndex()
		{
			int rslt=0; 
			// Returns 0 when neither a group nor a unit is set.
			if (group!=null) 
				rslt=UnitGroup.GetIconIndex();
			else
				if (unit!=null)
				rslt=SingleUnit.GetIconIndex();
			return rslt;
		}
		private void ActualizeName()
		{
			// When a group is set, it wins over the unit. With neither set, Name is left
			// unchanged.
			if (group!=null) 
				Name=UnitGroup.Name;
			else
				if (unit!=null)
				Name=SingleUnit.Name;
		}

		private ArrayList cameraRecordingsList=new ArrayList();
		///<summary>
		///Obtiene el nodo que conforma el estado de grabación para la cámara
		///</summary>
		///<param name="camera">Cámara a buscar</param>
		///<returns>Nodo encontrado</returns>
        public IFxNode NodeCameraInTree(FxReference camera)
        {
            // Returns the first matching node, or null when the camera is not listed.
            IFxNode rslt = null;
            foreach(SpvCameraRecordings camRec in cameraRecordingsList)
                if (camRec.Camera.Equals(camera))
                {
                    rslt = camRec;
                    break;
                }
            return rslt;
        }
		private IList camerasList;
		///<summary>
		///Lista de cámaras a mostrar
		///</summary>
		[FxProperty(NoUI=true)]
		public IList CamerasList
		{
			get
			{
				return camerasList;
			}
			set
			{
				// Only a different list instance rebuilds the nodes. Reassigning the same list
				// keeps the current states.
				if (camerasList!=value)
				{
					camerasList=value;
					cameraRecordingsList.Clear();
					camerasRecData.Clear();
					camerasVmdData.Clear();
					// Each SpvCamera becomes a dictionary key, so a duplicate camera makes
					// Dictionary.Add throw, after the old data has already been cleared.
					foreach (SpvCamera camera in camerasList)
					{						
						SpvCameraRecordings cameraRec=new SpvCameraRecordings(SpvRecordedVideoType.None,camera,0);
						cameraRecordingsList.Add(cameraRec);
                        camerasRecData.Add(camera, SpvRecordedVideoType.None);
                        camerasVmdData.Add(camera, 0);
					}
				}
			}
		}

        private SpvRecordedVideoDayData selectedDayData;

		///<summary>
		///Datos del dia que se quiere mostrar.
		///</summary>
		[FxProperty(NoUI=true)]
		public SpvRecordedVideoDayData SelectedDayData
		{
			get
			{
				return selectedDayData;
			}
			set
			{
				if(selectedDayData != value)
				{
					long ticksStart = System.DateTime.Now.Ticks;
					selectedDayData = value;
					// Setting null clears the selection but leaves the last camera states on the
					// nodes and raises no event.
					if (selectedDayData!= null)
					{
						UpdateCamerasRecordingState();
						if (SelectedDayDataChanged != null) SelectedDayDataChanged(this,EventArgs.Empty);
						// Ticks are 100 ns, so 25,000,000 ticks divided by 10,000 ticks per
						// millisecond logs 2500.
						System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceConnectionTimes, ((System.DateTime.Now.Ticks - ticksStart) / (long)TimeSpan.TicksPerMillisecond) + " millisecs to update cameras selector");
					}
				}
			}			
		}

		///<summary>
		///Evento notificación de cambios en cámara grabada seleccionada. 
		///</summary>
		public event System.EventHandler SelectedDayDataChanged;

		private void UpdateCamerasRecordingState()
		{
			//Actualiza el diccionario, para q ls items estén asociados al estado de la cam que representan
			{
				SpvRecordedVideoType state;
				// DayVideoData's first dimension gives the camera count, and CameraId and
				// HaveVmdData are read with the same index, so the three must run in parallel.
				// Cameras not present in CamerasList are skipped.
				int camCount = selectedDayData.DayVideoData.GetLength(0);
				for(int cam = 0; cam < camCount; cam ++)
				{
					state = SpvRecordedVideoType.None;
					if (camerasRecData.ContainsKey(selectedDayData.CameraId[cam]))
					{
						// Each camera's state is the bitwise OR of its 1440 per-minute flags (60 ×
						// 24), so one minute with a flag set marks that flag for the whole day.
						for(int min = 0; min < 60 * 24; min ++)
						{
							state |= selectedDayData.DayVideoData[cam,min];
						}
						camerasRecData[selectedDayData.CameraId[cam]] = state;
					}
					if (camerasVmdData.ContainsKey(selectedDayData.CameraId[cam]))
					{
						camerasVmdData[selectedDayData.CameraId[cam]] = selectedDayData.HaveVmdData[cam];
					}
				}
			}
			//Recorre los nodos mostrados y le cambia la imagen en consecuencia del estado
			if (cameraRecordingsList.Count>0)
				for (int i = 0; i < camerasRecData.Count; i ++)
				{
					SpvCameraRecordings RecCam=(SpvCameraRecordings)cameraRecordingsList[i];
					RecCam.CameraState = camerasRecData[RecCam.Camera];
					RecCam.HaveVmdData = camerasVmdData[RecCam.Camera];
				}
		}
		///<summary>
		///Obtiene lista ordenada de hijos para mostrar en árboles
		///</summary>
		///<returns>Colección de hijos ordenados</returns>
        public override ICollection GetChildren()
        {
            ArrayList list = new ArrayList();
            if (group != null && UnitGroup.Units != null)
            {
                UnitGroup.Units.GetObjects();
                if (UnitGroup.Units.HaveObjects())
                {
                    foreach (SpvUnitGroupSingleUnit ungron in UnitGroup.Units.Objects)
                    {
                        ArrayList camrecs = new ArrayList();
                        bool addCamRecs = true;
                        // With ExpandConnectedOnly set, a disconnected unit still gets its group
                        // node, but with no cameras.
                        if (tree != null && tree.ExtendedProperties.ContainsKey("ExpandConnectedOnly") && (bool)tree.ExtendedProperties["ExpandConnectedOnly"])
                        {
                            if (((SpvClient) FxFramework.Framework).IsUnitConnected(ungron.Unit) == false)
                            { 
                                addCamRecs = false;
                            }
                        }
                        if (addCamRecs)
                        {
                            foreach(SpvCameraRecordings camrec in cameraRecordingsList) 
                            {
                                SpvSingleUnit un = camrec.Unit.GetExcerpt(typeof(SpvSingleUnit)) as SpvSingleUnit; 
                                if (ungron.Unit.Equals(un)) 
                                    camrecs.Add(camrec);
                            }
                        }
                        list.Add(new SpvCameraRecordingsGroup(camrecs, ungron.Unit));
                    }
                }
            }
            else
            { 
                // Without a group, this returns the internal list instance itself, as Children
                // does.
                list = cameraRecordingsList; 
            }
            return list;
        }
		///<summary>
		///Hijos de un nodo
		///</summary>
		[FxProperty(NoDB=true,NoUI=true)]
		public override ICollection Children
		{
			get
			{
				return cameraRecordingsList;
			}
		}

		[FxProperty(NoDB=true,NoUI=true)]
		bool IFxNode.HasChildren
		{
			get{return true;}
		}

		private FxTree tree;
		///<summary>
		/// Obtiene / Establece un valor que indica el FxTree que está usando el nodo
		///</summary>
		public FxTree Tree
        {
			get
			{
				return tree;
			}
			set
			{
				if (tree != value)
				{
					tree = value;
				}
			}
		}

		
	}  
}
