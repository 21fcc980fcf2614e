/*
 * UI-only panel that wraps a framework tree, shown expanded with lines and hidden root nodes; Save
 * is overridden to do nothing, so saving the panel stores nothing.
 */
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.UI
{
	[FxClass(UIClass=true, RightBorder=4, LeftBorder=4, TopBorder=4, BottomBorder=4, Translate=false)]
	public class SpvPanelTree : FxObject
	{
		FxTree tree;

		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Expanded, IgnoreFocus = true,
		 Width=120, 
		 Expanded = true, AllowMultipleColumns = false,
		 ShowLines = true, ShowSelection = true,
		 HideRootNodes = true, EditInViewers=true)]
		public FxTree Tree
		{
			get { return tree; }
			set { tree = value; }
		}

		public override void Save(bool checkVersion)
		{
		}
	}
}
