/*
 * A small toolbar object with one go-to-event command and a visibility flag. It does no work
 * itself and only raises GotoEventClicked and GotoEventVisibleChanged for the panel that owns it.
 */
using CymeNix.Framework.UI;
using CymeNix.Framework;
using System;

namespace CymeNix.Supervisor.Events
{
	[FxClass(UIClass=true, Viewers=FxClassViewers.Fx, CommandImageSpacingWidth=30, CommandImageSpacingHeight=30, CommandImageWidth=28, CommandImageHeight=28, Translate=false)]
	public class SpvExportedFileButtons : FxObject
	{
		private FxToolBar gotoEventToolBar;

		private bool gotoEventVisible = true;

		public SpvExportedFileButtons()
			:base()
		{
			gotoEventToolBar = new FxToolBar(this);
		}

		#region exportedFileButtonsPanel
		[FxProperty(NoDB = true, Vertical = false, Wrapper = FxPropertyWrapperStyle.Expandable)]
		public FxToolBar GotoEventToolBar
		{
			get
			{
				return gotoEventToolBar;
			}
			set
			{
				gotoEventToolBar = value;
			}
		}

		[FxCommand(ImageRow=0, Sites=FxCommandSites.Toolbars)]
		public void GotoEvent()
		{
			// With no subscribers the command does nothing.
			if(this.GotoEventClicked != null)
			{
				GotoEventClicked(this, EventArgs.Empty);
			}
		}
		public event EventHandler GotoEventClicked;

		[FxProperty(NoUI=true)]
		public bool GotoEventVisible
		{
			get
			{
				return gotoEventVisible;
			}
			set
			{
				// GotoEventVisibleChanged fires only on a real change, so assigning the current
				// value again raises nothing.
				if(this.gotoEventVisible != value)
				{
					gotoEventVisible = value;
					if(this.GotoEventVisibleChanged != null)
					{
						GotoEventVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler GotoEventVisibleChanged;

		#endregion

	}
}
