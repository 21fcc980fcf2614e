/*
 * Holds the title, description, link and date of one news item for display in a 500 by 375 form
 * with its commands docked at the bottom. Changing the link raises NewLinkVisibleChanged, so the
 * view can re-read NewLinkVisible, which is derived from the link. CloseWindow closes the viewers.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;


namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Defines the detail viewer of a single news item
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Form,CommandDock=DockStyle.Bottom,FormWidth=500,FormHeight=375)]
	public class SpvNewDetailViewer : FxObject
	{
		string newTitle;
		string newDescription;
		string newLink;
		string newDate;

		public string NewTitle
		{
			get { return newTitle; }
			set { newTitle = value; }
		}

		[FxProperty(Multiline=true,IsHeightVariable=true)]
		public string NewDescription
		{
			get { return newDescription; }
			set { newDescription = value; }
		}

		[FxProperty(Link=true)]
		public string NewLink
		{
			get { return newLink; }
			set
			{
				// Compares through the getter; only a real change stores the link and raises the
				// visibility event.
				if (NewLink != value)
				{
					newLink = value; 
					if (NewLinkVisibleChanged != null) NewLinkVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool NewLinkVisible
		{
			// True for any non-empty link; a null or empty link hides it.
			get { return !string.IsNullOrEmpty(newLink); }
		}

		public event System.EventHandler NewLinkVisibleChanged;

		public string NewDate
		{
			get { return newDate; }
			set { newDate = value; }
		}

		[FxCommand(Caption = "!strMethodFxFormToolBarControlsCloseCaption", LayoutAtEnd = true)]
		public void CloseWindow()
		{
			// Command placed at the end of the layout, with its caption taken from a resource key.
			CloseViewers();
		}
	}
}
