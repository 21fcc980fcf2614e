using System.Collections;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Script;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.RecordedVideo
{
	/// <summary>
	/// Contenedor de los estados de grabación de cámaras 
	/// </summary>
    [FxClass(UIClass = true, Translate = false)]
    public class SpvCameraRecordings : FxObject, IFxNode
    {
        private SpvRecordedVideoType cameraState;
        ///<summary>
        ///Set/Get estado de la cámara
        ///</summary>
        [FxProperty(NoUI = true)]
        public SpvRecordedVideoType CameraState
        {
            set
            {
                // NodeUpdated is raised only on a real change, so setting the same state again
                // does not refresh the tree.
                if (cameraState != value)
                {
                    cameraState = value;
                    // The null check is needed because the delegate is null while there are no
                    // NodeUpdated subscribers.
                    if (fxRecordUpdatedEventHandler != null) fxRecordUpdatedEventHandler(this, new FxRecordUpdatedEventArgs(FxDBOperation.Update, this));
                }
            }
            get
            {
                return cameraState;
            }
        }

        private FxReference camera;
        ///<summary>
        /// Obtiene la unidad que provée el estado de grabación para una cámara.
        ///</summary>
        [FxProperty(ReferencedClass = typeof(SpvSingleUnit), NoUI = true)]
        public FxReference Unit
        {
            get
            {
                // Requires camera to resolve to an SpvCamera excerpt. Otherwise the as-cast yields
                // null. Name relies on the same condition.
                SpvCamera cam = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                return cam.Unit;
            }
        }

        ///<summary>
        /// Obtiene la camara local a la unidad que tiene el estado de grabación.
        ///</summary>
        [FxProperty(ReferencedClass = typeof(SpvCamera), NoUI = true)]
        public FxReference Camera
        {
            get
            {
                return camera;
            }
        }

        private int haveVmdData;

        ///<summary>
        /// Obtiene/Establece que el estado de la cámara tenga registrado
        ///datos vmd.
        ///</summary>
        [FxProperty(NoUI = true)]
        public int HaveVmdData
        {
            set
            {
                // As with CameraState, only a changed value raises NodeUpdated.
                if (haveVmdData != value)
                {
                    haveVmdData = value;
                    if (fxRecordUpdatedEventHandler != null) fxRecordUpdatedEventHandler(this, new FxRecordUpdatedEventArgs(FxDBOperation.Update, this));
                }
            }
            get
            {
                return haveVmdData;
            }
        }


        public SpvCameraRecordings(SpvRecordedVideoType camState, FxReference cam, int haveVmdData)
        {
            // Fields are set directly rather than through the setters, so building the node raises
            // no NodeUpdated.
            cameraState = camState;
            camera = cam;
            this.haveVmdData = haveVmdData;
        }
		
        ///<summary>
        ///Número de columnas a mostrar en un FxTreeView
        ///</summary>
        public int ColumnNumber
        {
            get
            {
                return 2;
            }
        }
        
        ///<summary>
        ///Similar al evento ondblclick de hyper link
        ///</summary>
        public void OnClick()
        {

        }
        ///<summary>
        ///Obtiene índice de imagen del icono asociado al estado de la cámara
        ///</summary>
        ///<returns>Imagen según estado</returns>
        public int ImageIndex
        {
            get
            {
                // The flags can combine, so the checks are ordered by priority: Alarm, then Event,
                // then TimeLapse. For example, Alarm|TimeLapse gives 3. A state with none of these
                // flags gives 0. The slot is then mapped through GetIconIndex.
                int index = 0;
                if ((cameraState & SpvRecordedVideoType.Alarm) != SpvRecordedVideoType.None)
                    index = 3;
                else if ((cameraState & SpvRecordedVideoType.Event) != SpvRecordedVideoType.None)
                    index = 2;
                else if ((cameraState & SpvRecordedVideoType.TimeLapse) != SpvRecordedVideoType.None)
                    index = 1;
                return ClassInfo.GetIconIndex(index);
            }
        }
        ///<summary>
        ///Obtiene el nodo completamente cargado
        ///</summary>
        public IFxNode GetFullNode(bool forceToRead)
        {
            return this;
        }
        ///<summary>
        ///Nombre de la cámara
        ///</summary>
        public string Name
        {
            get
            { //Se necesita exactamente la misma implementación q en el servidor
                SpvCamera cam = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                return cam.Name;
            }
        }
        ///<summary>
        ///Puede colapsar los hijos
        ///</summary>
        public bool CanCollapse
        {
            get
            {
                return false;
            }
        }
        ///<summary>
		///Hijos del nodo
		///</summary>
        public ICollection Children
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Always false, which matches Children and GetChildren returning null. This node is always
        /// a leaf.
        /// </summary>
        [FxProperty(NoDB=true,NoUI=true)]
        bool IFxNode.HasChildren
        {
            get{return false;}
        }
		///<summary>
		///Obtiene todos los hijos
		///</summary>
		///<returns>Colección de hijos</returns>
        public ICollection GetChildren()
        {
            return null;
        }

        ///<summary>
        ///Evento EndAdd de lista de hijos
        ///</summary>
        public event FxRecordUpdatedEventHandler ChildAdded
        {
            // Subscriptions are accepted and dropped, since this class never raises ChildAdded or
            // NodeDeleted.
            add
            {
            }
            remove
            {
            }
        }


        FxRecordUpdatedEventHandler fxRecordUpdatedEventHandler;
        ///<summary>
        ///Evento notificación de cambios en un objeto
        ///</summary>
        public event FxRecordUpdatedEventHandler NodeUpdated
        {
            // Synchronized locks the instance, so concurrent add and remove calls cannot lose a
            // handler.
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                fxRecordUpdatedEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                fxRecordUpdatedEventHandler -= value;
            }
        }

        ///<summary>
        ///Evento notificación de que el objeto se ha borrado
        ///</summary>
        public event FxRecordUpdatedEventHandler NodeDeleted
        {
            add
            {
            }
            remove
            {
            }
        }
		///<summary>
		///Obtiene el índice de posición de un hijo hipotético
		///</summary>
		///<remarks>Si no se quiere usar este método se debe de devolver -1</remarks>
		///<param name="child">Hijo hipotético</param>
		///<param name="nodesList">Lista de nodos pasada para saber qué posición ocuparía entre ellos el hipotético hijo</param>
		///<returns>Posición del hijo (-1 si no se quiere usar)</returns>
        public int GetChildInsertIndex(IFxNode child, ICollection nodesList)
        {
            return -1;
        }
		///<summary>
		///Obtiene el objeto a arrastrar del nodo
		///</summary>
		///<returns>Objeto a arrastrar</returns>
        public object GetDragObject()
        {
            // Dragging yields the referenced camera object rather than this node.
            return this.Camera.GetObject();
        }
    }
}
