/*
 * Lists the events of one patrol in a dialog and opens the report of the selected event. When the
 * report file is missing, it shows a warning that depends on whether the event is still running.
 * Close ends the dialog by setting OK on every form that hosts one of its viewers.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Patrol
{
	[FxClass(UIClass = true, CommandDock = DockStyle.Bottom, FormWidth = 640, FormHeight = 450,
		RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
	public class SpvPatrolEventsHistory : FxObject
	{
		public SpvPatrolEventsHistory(SpvPatrol patrol)
		{
			this.patrol = patrol;
			events = new FxCollection(typeof (SpvPatrolEvent));
			// Limits the collection to events whose Patrol equals the patrol passed in.
			events.AddCondition ("Patrol", FxOperator.Equals, patrol);
			((IFxMatrix)events).ColumnOrder.Clear();
			((IFxMatrix)events).ColumnOrder.Add(2);
			((IFxMatrix)events).ColumnOrder.Add(0);
			((IFxMatrix)events).ColumnOrder.Add(1);
			// Column 2 is shown first, followed by 0 and 1, and the rows are sorted on column 2 in
			// descending order.
			events.SortColumnIndex = 2;
			events.SortIsAscending = false;
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.List, AutoSelect=false, ShowSelection=true)]
		public FxCollection Events
		{
			get { return events; }
			set { events = value; }
		}

		[FxCommand]
		public void ShowEvent()
		{
			SpvPatrolEvent evEvent = null;
			// Only the first selected row is used. With no selection, or a row that is not a
			// SpvPatrolEvent, nothing happens.
			if (events.SelectedRows != null && events.SelectedRows.Count > 0)
				evEvent = events.SelectedRows[0] as SpvPatrolEvent;
			if (evEvent != null)
			{
				if (File.Exists (evEvent.ReportFile.FileName))
				{
					// The wrapper is disposed when Navigate returns.
					using(FxInternetExplorerWrapper wrapper = new FxInternetExplorerWrapper (true))
						wrapper.Navigate (evEvent.ReportFile.FileName);
				}
				else
				{
					// The report file does not exist. The event's state decides whether to warn
					// that the patrol is still running or that its report cannot be found.
					if (evEvent.State == (int)SpvPatrolEventStates.InExecution)
					{
						FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessagePatrolIsExecuting", "!strMessageBoxTitleError",
						                                                      MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
					}
					else
					{
						FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageNoFindPatrolReport", "!strMessageBoxTitleError",
						                                                      MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
					}
				}
			}
		}

		[FxCommand(Caption = "!strMethodSpvMonitorsManagementCloseCaption", LayoutAtEnd = true)]
		public void Close()
		{
			// Each hosting form gets OK, which closes a modally shown dialog.
			foreach (Control control in Viewers)
				control.FindForm().DialogResult = DialogResult.OK;
		}

		SpvPatrol patrol;
		FxCollection events;
	}
}
