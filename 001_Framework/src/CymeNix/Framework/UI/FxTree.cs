using System;
using System.Collections;
using System.Collections.Generic;

namespace CymeNix.Framework.UI {
	/// <summary>
	/// Modelo de un arbol: sus nodos raiz, la seleccion, los tipos mostrados y el estilo de cada nodo
	/// (lo muestra FxTreeContentViewer).
	/// </summary>
	public class FxTree : FxTreeGroup {
		#region Variables
		/// <summary>
		/// Stays null until SelectedNodes is assigned.
		/// </summary>
		private IFxNode[] selectedNodes;
		private Type[] typesShowed;
		private bool lockedViewer;
		private Hashtable nodesStyles = new Hashtable();
		private Dictionary<string, object> extendedProperties = new Dictionary<string, object>();
		#endregion

		#region Constructores
		/// <summary>
		/// Inicializa un arbol con sus nodos raiz; el primero queda seleccionado.
		/// </summary>
		public FxTree(params IFxNode[] rootNodes) : base(rootNodes ?? new IFxNode[0]) {
		}
		#endregion

		#region Propiedades
		public IFxNode[] SelectedNodes {
			get { return selectedNodes; }
			set {
				// SelectedNodesChanged fires on every assignment, even when the same array is
				// assigned again.
				selectedNodes = value;
				if (SelectedNodesChanged != null)
					SelectedNodesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Los nodos raiz del arbol.
		/// </summary>
		public IFxNode[] RootNodes {
			get { return (IFxNode[]) ToArray(typeof(IFxNode)); }
			set {
				// The old roots are cleared first, so assigning replaces them rather than
				// appending. Null leaves the tree empty, and RootNodesChanged is still raised.
				Clear();
				if (value != null)
					AddRange(value);
				if (RootNodesChanged != null)
					RootNodesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Tipos de los objetos que se muestran como nodos (null: todos).
		/// </summary>
		public Type[] TypesShowed {
			get { return typesShowed; }
			set { typesShowed = value; }
		}

		public bool LockedViewer {
			get { return lockedViewer; }
			set {
				// LockedViewerChanged fires only on a real change.
				if (lockedViewer != value) {
					lockedViewer = value;
					if (LockedViewerChanged != null)
						LockedViewerChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Estilo de cada nodo (IFxNode -> NodeStyles).
		/// </summary>
		public Hashtable NodesStyles {
			get { return nodesStyles; }
		}

		public Dictionary<string, object> ExtendedProperties {
			get { return extendedProperties; }
		}
		#endregion

		#region Metodos
		public void ChangeNodeStyle(IFxNode node, NodeStyles style) {
			// The Hashtable keeps one style per node and replaces any earlier one; a null node
			// throws. NodeStyleChanged fires even if the style is unchanged.
			nodesStyles[node] = style;
			if (NodeStyleChanged != null)
				NodeStyleChanged(this, new FxIFxNodeNodeArgs(node));
		}

		/// <summary>
		/// The tree itself expands nothing; without a NodeMustBeExpanded subscriber this call has
		/// no effect.
		/// </summary>
		public void ExpandNode(IFxNode node) {
			if (NodeMustBeExpanded != null)
				NodeMustBeExpanded(this, new FxIFxNodeNodeArgs(node));
		}

		public void FireMouseMoveOnNode(IFxNode node) {
			if (MouseMoveOnNode != null)
				MouseMoveOnNode(this, new FxIFxNodeNodeArgs(node));
		}

		public void FireMouseLeave() {
			if (MouseLeave != null)
				MouseLeave(this, EventArgs.Empty);
		}
		#endregion

		#region Eventos
		public event EventHandler SelectedNodesChanged;
		public event EventHandler RootNodesChanged;
		public event EventHandler LockedViewerChanged;
		public event FxIFxNodeEventHandler NodeStyleChanged;
		public event FxIFxNodeEventHandler NodeMustBeExpanded;
		public event FxIFxNodeEventHandler MouseMoveOnNode;
		public event EventHandler MouseLeave;
		#endregion
	}
}
