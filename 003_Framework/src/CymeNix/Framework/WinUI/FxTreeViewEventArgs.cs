/*
 * Event data pairing a tree node with the TreeViewAction behind the event, without a Cancel flag.
 * The constructor sets both values, and they stay writable through the properties.
 */
namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxTreeViewEventArgs.
	/// </summary>
	public class FxTreeViewEventArgs : System.EventArgs
	{
		private FxTreeNode node;

		public FxTreeNode Node 
		{
			get 
			{
				return node;
			}
			set
			{
				node = value;
			}
		}

		private System.Windows.Forms.TreeViewAction action;

		public System.Windows.Forms.TreeViewAction Action 
		{
			get 
			{
				return action;
			}
			set
			{
				action = value;
			}
		}

		public FxTreeViewEventArgs(FxTreeNode node, System.Windows.Forms.TreeViewAction action)
		{
			Node = node;
			Action = action;
		}
	}
}
