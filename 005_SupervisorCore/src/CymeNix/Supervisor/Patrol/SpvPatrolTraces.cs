/*
 * Lists patrol trace logs with commands to delete them all, export, print, narrow the list to one
 * patrol event's traces, or show every trace again. Filtering works by copying a filter into the
 * bound collection's own filter. A RecordInserted handler selects each newly inserted record.
 */
using System;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Patrol
{
	[FxClass(Viewers = FxClassViewers.Both, CommandDock = DockStyle.Right)]
	public class SpvPatrolTraces : FxObject
	{
		public SpvPatrolTraces()
		{
			// A filter with no conditions, reused by ShowAllTraces to list every trace.
			viewAll = new FxFilter(typeof (SpvPatrolTraceLog));
			// Assigned through the property so that the RecordInserted handler is attached.
			PatrolTraces = new FxCollection(typeof (SpvPatrolTraceLog));
			patrolTraces.GetObjects();
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.List, AutoSelect = true, ShowSelection = true)]
		public FxCollection PatrolTraces
		{
			get { return patrolTraces; }
			set
			{
				// The handler is detached from the previous collection, so that collection no
				// longer changes the selection.
				if (patrolTraces != null) {patrolTraces.RecordInserted -= patrolTraces_RecordInserted;}
				patrolTraces = value;
				if (patrolTraces != null) {patrolTraces.RecordInserted += patrolTraces_RecordInserted;}
			}
		}

		void patrolTraces_RecordInserted(object sender, FxRecordUpdatedEventArgs e)
		{
			if (e.Record != null)
				PatrolTraces.SelectedRows = new object[] {e.Record.GetObject()};
		}

		[FxCommand(Caption = "!strMethodFxCollectionDeleteRowsCaption")]
		[FxAccessPermissions((FxAccessLevel) 0x1f, typeof (FxApplicationConfigurationPermission))] //all access
		public void DeleteTraces()
		{
			string message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleDeletePatrolTraces") +
			                 Environment.NewLine + FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextDeleteQuestion");
			DialogResult dlg = FxFramework.Client.ApplicationMessages.ShowMessageBox(message, "!strMessageBoxTitleDeletePatrolTraces",
			                                                                         MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
			if (dlg == DialogResult.Yes)
			{
				// A filter with no conditions, so every SpvPatrolTraceLog is deleted, not just the
				// rows on screen. The list is then reloaded through ShowAllTraces.
				FxFilter iFilter = new FxFilter (typeof (SpvPatrolTraceLog));
				FxFramework.Client.DeleteObjectsByFilter (iFilter);
				ShowAllTraces();
			}
		}

		[FxCommand(Caption = "!strMethodFxCollectionExportCaption")]
		public void Export()
		{
			PatrolTraces.Export();
		}

		[FxCommand(Caption = "!strMethodFxImageEditorToolbarSavePrintPrintCaption")]
		public void Print()
		{
			PatrolTraces.Print();
		}

		[FxCommand]
		public void ShowPatrolTraces()
		{
			SpvPatrolTraceLog iTrace = null;
			// Reloads first, then takes the selected row or else the first object. A trace without
			// an OwnerPatrolEvent leaves the list as it is.
			PatrolTraces.GetObjects();
			if (PatrolTraces.SelectedRows != null && PatrolTraces.SelectedRows.Count > 0)
				iTrace = PatrolTraces.SelectedRows[0] as SpvPatrolTraceLog;
			else if (PatrolTraces.HaveObjects())
				iTrace = PatrolTraces.Objects[0] as SpvPatrolTraceLog;
			if (iTrace != null && iTrace.OwnerPatrolEvent != null)
			{
				FxFilter filter = new FxFilter(typeof (SpvPatrolTraceLog));
				filter.AddCondition ("OwnerPatrolEvent", FxOperator.Equals, iTrace.OwnerPatrolEvent);
				Refresh (filter);
			}
		}

		[FxCommand]
		public void ShowAllTraces()
		{
			Refresh (viewAll);
		}

		public void Refresh(FxFilter filter)
		{
			if (patrolTraces != null)
			{
				// The filter-changed handler stays off while the passed filter's contents are
				// copied into the collection's own filter, and is turned on again afterwards. The
				// caller's filter, for example viewAll, is never installed as the collection's
				// filter.
				patrolTraces.DisableFilterChangedHandler();
				patrolTraces.Filter.Copy (filter);
				patrolTraces.EnableFilterChangedHandler();
			}
		}

		FxFilter viewAll;
		FxCollection patrolTraces;
	}
}
