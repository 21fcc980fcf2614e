/*
 * Holds the open, print and export commands for a patrol report, each marked as a toolbar command.
 * Each command method does no work itself: it only raises its Clicked event so that a subscriber
 * acts on it. Each command has an Enabled flag that starts true and raises its own Changed event
 * only when the value really changes. The toolbar is created in the constructor with this object
 * passed to it.
 */
using CymeNix.Framework.UI;
using CymeNix.Framework;
using System;

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Botones del informe de una ronda en los eventos de ronda: abrir, imprimir y exportar el informe.
	/// </summary>
	[FxClass(UIClass=true, Viewers=FxClassViewers.Fx, CommandImageSpacingWidth=30, CommandImageSpacingHeight=30, CommandImageWidth=28, CommandImageHeight=28, Translate=false)]
	public class SpvPatrolReportButtons : FxObject
	{
		private FxToolBar patrolReportToolBar;

		private bool openPatrolReportEnabled = true;
		private bool printReportEnabled = true;
		private bool exportReportEnabled = true;

		public SpvPatrolReportButtons()
			:base()
		{
			// Created here, so the property is not null unless a caller sets it to null.
			patrolReportToolBar = new FxToolBar(this);
		}

		#region patrolReportButtonsPanel
		[FxProperty(NoDB = true, Vertical = false, Wrapper = FxPropertyWrapperStyle.Expandable)]
		public FxToolBar PatrolReportToolBar
		{
			get
			{
				return patrolReportToolBar;
			}
			set
			{
				patrolReportToolBar = value;
			}
		}

		/// <summary>
		/// ImageRow is 0 here, 1 for print and 2 for export, so each command has its own row.
		/// </summary>
		[FxCommand(ImageRow=0, Sites=FxCommandSites.Toolbars)]
		public void OpenPatrolReport()
		{
			// With no subscriber the command does nothing; the null check avoids invoking an empty
			// event.
			if(this.OpenPatrolReportClicked != null)
			{
				OpenPatrolReportClicked(this, EventArgs.Empty);
			}
		}
		public event EventHandler OpenPatrolReportClicked;

		[FxProperty(NoUI=true)]
		public bool OpenPatrolReportEnabled
		{
			get
			{
				return openPatrolReportEnabled;
			}
			set
			{
				// Assigning the current value raises nothing: setting true on a new object is
				// silent, because the field already starts true.
				if(this.openPatrolReportEnabled != value)
				{
					openPatrolReportEnabled = value;
					if(this.OpenPatrolReportEnabledChanged != null)
					{
						OpenPatrolReportEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler OpenPatrolReportEnabledChanged;

		[FxCommand(ImageRow=1, Sites=FxCommandSites.Toolbars)]
		public void PrintReport()
		{
			if(this.PrintReportClicked != null)
			{
				PrintReportClicked(this, EventArgs.Empty);
			}
		}
		public event EventHandler PrintReportClicked;

		[FxProperty(NoUI=true)]
		public bool PrintReportEnabled
		{
			get
			{
				return printReportEnabled;
			}
			set
			{
				if(this.printReportEnabled != value)
				{
					printReportEnabled = value;
					if(this.PrintReportEnabledChanged != null)
					{
						PrintReportEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler PrintReportEnabledChanged;

		[FxCommand(ImageRow=2, Sites=FxCommandSites.Toolbars)]
		public void ExportReport()
		{
			if(this.ExportReportClicked != null)
			{
				ExportReportClicked(this, EventArgs.Empty);
			}
		}
		public event EventHandler ExportReportClicked;

		[FxProperty(NoUI=true)]
		public bool ExportReportEnabled
		{
			get
			{
				return exportReportEnabled;
			}
			set
			{
				if(this.exportReportEnabled != value)
				{
					exportReportEnabled = value;
					if(this.ExportReportEnabledChanged != null)
					{
						ExportReportEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler ExportReportEnabledChanged;

		#endregion

	}
}
