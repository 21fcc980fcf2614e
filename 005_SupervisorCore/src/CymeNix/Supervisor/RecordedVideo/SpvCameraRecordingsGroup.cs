using System;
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
	/// Agrupador de estados de grabación de cámaras
	/// </summary>
	public class SpvCameraRecordingsGroup: FxObject,IFxNode
	{
        
        public SpvCameraRecordingsGroup(ArrayList children,FxReference unit)
        {
			// The list is kept by reference, so later changes to it show in Children and
			// GetChildren.
			this.children=children;
			this.unit=unit;
			// With a null unit nothing is subscribed. However, ImageIndex and Name still
			// dereference unit and require it to be set.
			if (unit!=null)
			{
				// Changes to the unit are forwarded as NodeUpdated on this group, so the name and
				// icon can be redrawn.
				unit.RecordUpdated +=new FxRecordUpdatedEventHandler(unit_RecordUpdated);
				// This flag records the subscription so that it is removed at most once.
				engageUpdatedEvent=true;
			}
        }

        ///<summary>
        ///Obtiene objeto como el tipo de la clase
        ///</summary>
        [FxProperty(NoDB=true,NoUI=true)]
        public override Type RealObjectType
        {
            get
            {
                // GetType returns the runtime type, so a subclass reports itself.
                return GetType();
            }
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
        ///Obtiene índice de imagen del icono asociado a la clase
        ///</summary>
        ///<returns>Imagen asociada al objeto</returns>
        public int ImageIndex
        {
            get
            {
				return ((SpvSingleUnit)unit.GetExcerpt(typeof(SpvSingleUnit))).GetIconIndex();
			}
		}
		///<summary>
		///Obtiene el nodo totalmente creado
		///</summary>
        ///<returns>Nodo completamente leido</returns>
		public IFxNode GetFullNode(bool forceToRead)
		{
			return this;
        }
        ///<summary>
        ///Nombre de la clase
        ///</summary>
        public string Name
        {
           get
		        {
					return ((SpvSingleUnit)unit.GetExcerpt(typeof(SpvSingleUnit))).Name;
        }
		}
        ///<summary>
        ///Indica si puede colapsar los hijos en el árbol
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
                return children;
            }
        }
		///<summary>
		///Obtiene todos los hijos
		///</summary>
		///<returns>Colección de hijos</returns>
        public ICollection GetChildren()
        {
            return children;
        }

        [FxProperty(NoDB=true,NoUI=true)]
        bool IFxNode.HasChildren
        {
            // Always true, even when children is null or empty.
            get{return true;}
        }
		///<summary>
		///Evento EndAdd de lista de hijos
		///</summary>
		public event FxRecordUpdatedEventHandler ChildAdded
		{
			add
			{
			}
			remove
			{
			}
		}
        private ArrayList children;

		//Marca si se debe de eliminar evento de destrucción
		private bool engageUpdatedEvent;

		FxRecordUpdatedEventHandler fxRecordUpdatedEventHandler;
        ///<summary>
        ///Evento notificación de cambios en un objeto
        ///</summary>
        public event FxRecordUpdatedEventHandler NodeUpdated
        {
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

		private void unit_RecordUpdated(object sender,FxRecordUpdatedEventArgs e)
		{
			// The sender is replaced by this group, so listeners receive the tree node rather than
			// the unit.
			if (fxRecordUpdatedEventHandler!=null) fxRecordUpdatedEventHandler(this,new FxRecordUpdatedEventArgs(FxDBOperation.Update,this));
		}

		private FxReference unit;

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
				// Removing any NodeDeleted handler detaches this group from the unit. Adding one
				// does nothing. The flag is cleared first, so repeated removals unsubscribe only
				// once.
				if (unit!=null && engageUpdatedEvent)

				{
					engageUpdatedEvent=false;
					// A new delegate works for removal because delegates compare equal when their
					// target and method match.
					unit.RecordUpdated -=new FxRecordUpdatedEventHandler(unit_RecordUpdated);
				}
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
            // Group nodes give nothing to drag.
            return null;
        }
    }
}
