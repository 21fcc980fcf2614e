using System;
using System.Collections;
using System.Windows.Forms;

namespace CymeNix.Framework.UI {
	/// <summary>
	/// Representa un grupo de árboles.
	/// </summary>
	public class FxTreeGroup : ArrayList {
		#region Variables
		private IFxNode selectedNode;
		#endregion

		#region Constructores y Destructor
		/// <summary>
		/// Inicializa una nueva instancia de la clase FxTreeGroup.
		/// </summary>
		/// <param name="rootNodes">Los nodos raíz de los distintos árboles incluidos en el grupo.</param>
		public FxTreeGroup(params IFxNode[] rootNodes) {
			// With no arguments the group is empty and SelectedNode starts as null. Otherwise the
			// first root is selected without raising SelectedNodeChanged.
			AddRange(rootNodes);
			if ((rootNodes != null) && (rootNodes.Length > 0)) {
				selectedNode = rootNodes[0];
			}
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece el elemento seleccionado del grupo de árboles.
		/// </summary>
		/// <value>El elemento seleccionado del grupo de árboles.</value>
		public IFxNode SelectedNode {
			get { return selectedNode; }
			set {
				// Compares by reference, since IFxNode is an interface. Setting the node already
				// selected raises no event.
				if (selectedNode != value) {
					selectedNode = value;
					if (SelectedNodeChanged != null) {
						SelectedNodeChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

		#region Eventos
		/// <summary>
		/// Este evento ocurre cuando se cambia el elemento seleccionado.
		/// </summary>
		public event EventHandler SelectedNodeChanged;
		#endregion
	}
}
