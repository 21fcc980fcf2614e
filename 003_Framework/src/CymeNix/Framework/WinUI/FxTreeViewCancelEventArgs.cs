/*
 * Event data for a tree node action that a handler may cancel. It holds the node, the
 * TreeViewAction behind the event and a Cancel flag. The constructor sets all three through the
 * properties, and they stay writable afterwards.
 */
namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxTreeViewCancelEventArgs.
	/// </summary>
	public class FxTreeViewCancelEventArgs : System.EventArgs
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

		private bool cancel;

		public bool Cancel 
		{
			get 
			{
				return cancel;
			}
			set 
			{
				cancel = value;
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

		public FxTreeViewCancelEventArgs(FxTreeNode node, bool cancel, System.Windows.Forms.TreeViewAction action)  
		{
			Node = node;
			Cancel = cancel;
			Action = action;
		}
	}
}
