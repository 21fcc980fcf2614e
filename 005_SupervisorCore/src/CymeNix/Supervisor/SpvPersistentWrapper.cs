/*
 * Wraps one SpvPersistent configuration for display in a framework form, raising
 * ConfigurationChanged when a different instance is assigned. On close, unsaved changes are
 * handled: a user close asks whether to save, while any other close saves without asking.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor
{
	[FxClass(Viewers = FxClassViewers.Both, FormWidth = 980, ShowInTaskBar = false, CommandDock = DockStyle.Bottom)]
	public class SpvPersistentWrapper : FxObject
	{
		[FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.List, Label = "!strClassSpvPersistentWrapperObjectName", SeparationHeight=100)]
		public SpvPersistent Configuration
		{
			get { return configuration; }
			set
			{
				// Assigning the same instance again raises no event; only a new reference counts
				// as a change.
				if (!ReferenceEquals(configuration, value))
				{
					configuration = value;
					if (ConfigurationChanged != null)
					{ ConfigurationChanged (this, EventArgs.Empty); }
				}
			}
		}
		public event EventHandler ConfigurationChanged;

		public override void QueryBeforeClose(DialogResult dialogResult, CancelEventArgs e, bool closeByUser)
		{
			if (closeByUser)
			{
				// Answering No closes without saving.
				if (configuration.IsDirty())
				{
					DialogResult dlgResult = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextSpvSaveChangesBeforeClose", "!strMessageBoxTitleSpvSaveChanges",
					                                                                               MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
					if (dlgResult == DialogResult.Yes)
					{
						// A failed save cancels the close so the edits stay open.
						if (!configuration.SaveLocalConfiguration()) { e.Cancel = true; }
						else
						{
							// The restart flag is cleared only when the dialog result is not OK.
							if(dialogResult != DialogResult.OK)
							{
								FxFramework.Client.MustRestartClient = false;
							}
						}
					}
				}
			}
			else if(configuration.IsDirty())
			{
				// The save result is ignored here, and the restart flag is cleared regardless.
				configuration.SaveLocalConfiguration();
				FxFramework.Client.MustRestartClient = false;
			}
		}
	
		[FxCommand(LayoutAtEnd = true, Caption="!strMethodFxFormToolBarControlsCloseCaption")]
		public void CloseWindow()
		{
			CloseViewers();
		}

		SpvPersistent configuration;
	}
}
