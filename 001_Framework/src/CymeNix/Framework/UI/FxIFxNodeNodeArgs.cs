using System;

namespace CymeNix.Framework.UI
{
	/// <summary>
	/// Datos de un evento sobre un nodo de un arbol.
	/// </summary>
	public class FxIFxNodeNodeArgs : EventArgs
	{
		private IFxNode node;

		/// <summary>
		/// The node is fixed here, and the args offer no setter.
		/// </summary>
		public FxIFxNodeNodeArgs(IFxNode node)
		{
			this.node = node;
		}

		public IFxNode Node
		{
			get { return this.node; }
		}
	}
}
