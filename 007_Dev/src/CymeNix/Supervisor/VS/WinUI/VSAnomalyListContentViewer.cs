/*
 * Shows a unit's current alerts as a read-only, one-column list with an icon per entry. Setting
 * Value to an SpvAnomalyList subscribes to that control's unit-change events. The viewer then
 * subscribes to the record update and delete events of the referenced unit and rebuilds the list
 * from the unit's full object. ReadAnomalies adds one localized item per condition it finds and
 * writes the collected texts back to the control's Anomalies. The isListening flag and the stored
 * unit track the live subscription so it can be detached on a unit change or on disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.VS.WinUI
{
	/// <summary>
	/// Summary description for VSAnomalyListContentViewer.
	/// </summary>
	public class VSAnomalyListContentViewer : FxContentViewer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private FxListView alertList;
		private FxColumnHeader column;
		/// <summary>
		/// isListening is true while the record handlers are attached; unit keeps the exact
		/// reference they were attached to, so RemoveListeners detaches from that object even after
		/// the control's Unit has moved on.
		/// </summary>
		private bool isListening = false;
		private FxReference unit;

		public VSAnomalyListContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Detaching here stops the unit from calling back into a disposed viewer.
				if (isListening) RemoveListeners();
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			this.alertList = new CymeNix.Framework.WinUI.FxListView();
			this.alertList.AllowColumnReorder = true;
			this.alertList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.alertList.FullRowSelect = true;
			this.alertList.HideSelection = true;
			this.alertList.Location = new System.Drawing.Point(0, 0);
			this.alertList.MultiSelect = false;
			this.alertList.Name = "alertList";
			this.alertList.Size = new System.Drawing.Size(160, 150);
			this.alertList.TabIndex = 2;
			this.alertList.View = System.Windows.Forms.View.List;
			this.alertList.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
			this.alertList.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
			this.alertList.ReadOnly = true;
			column = new FxColumnHeader();
			column.Text = "Alerts";
			this.alertList.Columns.Add(column);
			//
			// VSAnomalyListContentViewer
			//
			this.Controls.Add(this.alertList);
			this.Name = "VSAnomalyListContentViewer";
			this.Size = new System.Drawing.Size(176, 56);
			this.ResumeLayout(false);

		}
		#endregion

		#region FxContentViewer members
		public override int MinWidth
		{
			get
			{
				int minWidth = FxViewer.TextSize.Width;
				// A Width of -1 in the property attribute means no fixed width, so the text-based
				// minimum stands; any other value replaces it, e.g. Width 200 gives MinWidth 200
				// and WidthStyle Absolute.
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width != -1)
					minWidth = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width;
				return minWidth;
			}
		}
		public override FxHeightStyle HeightStyle
		{
			get
			{
				FxHeightStyle style = base.HeightStyle;
				// Same -1 rule as the width, applied to the height.
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height != -1)
					style = FxHeightStyle.Absolute;
				return style;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				FxWidthStyle style = base.WidthStyle;
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width != -1)
					style = FxWidthStyle.Absolute;
				return style;
			}
		}
		public override int MinHeight
		{
			get
			{
				int minHeight = FxViewer.TextSize.Height;
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height != -1)
					minHeight = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height;
				return minHeight;
			}
		}

		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// The old control is unhooked before it is replaced, so its later unit changes no
				// longer reach this viewer.
				if (base.Value != null)
				{
					SpvAnomalyList oldControl = base.Value as SpvAnomalyList;
					if (oldControl != null)
					{
						oldControl.UnitChanged -= new EventHandler(control_UnitChanged);
						oldControl.BeforeUnitChanged -= new EventHandler(control_BeforeUnitChanged);
					}
				}
				base.Value = value;

				SpvAnomalyList newControl = value as SpvAnomalyList;
				if (newControl != null)
				{
					newControl.UnitChanged += new EventHandler(control_UnitChanged);
					newControl.BeforeUnitChanged += new EventHandler(control_BeforeUnitChanged);
				}

				// Called directly so the list is cleared at once and, for a control that already
				// has a unit, subscribed and filled without waiting for its first UnitChanged.
				control_UnitChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region FxContentViewer eventHandlers
		/// <summary>
		/// Raised while the stored unit is still the old one, so its record handlers are removed
		/// before the control switches units.
		/// </summary>
		private void control_BeforeUnitChanged(object sender, EventArgs e)
		{
			SpvAnomalyList tl = base.Value as SpvAnomalyList;
			if (tl != null)
				RemoveListeners();
		}

		private void control_UnitChanged(object sender, EventArgs e)
		{
			// Handlers can arrive on other threads; the call is re-posted to the framework thread
			// with the same arguments before the list is touched.
			if (!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new EventHandler(control_UnitChanged), new object[] { sender, e });
				return;
			}

			alertList.Items.Clear();

			SpvAnomalyList tl = base.Value as SpvAnomalyList;
			if (tl != null && tl.Unit != null)
			{
				// Any existing subscription is dropped first so handlers are never attached twice;
				// RemoveListeners resets the flag, so the block below then always runs.
				if (isListening) RemoveListeners();
				if (!isListening)
				{
					isListening = true;
					unit = tl.Unit;
					AddListeners();
				}
				ReadAnomalies();
				return;
			}
		}

		private void Unit_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			if (!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new FxRecordUpdatedEventHandler(Unit_RecordUpdated), new object[] { sender, e });
				return;
			}

			alertList.Items.Clear();
			ReadAnomalies();
		}

		/// <summary>
		/// A deleted record only empties the list; nothing is re-read.
		/// </summary>
		private void Unit_RecordDeleted(object sender, FxRecordUpdatedEventArgs e)
		{
			alertList.Items.Clear();
		}
		#endregion

		#region Utility Functions
		/// <summary>
		/// The null check lets this run before any unit has been stored; the flag is reset either
		/// way.
		/// </summary>
		private void RemoveListeners()
		{
			if (unit != null)
			{
				unit.RecordDeleted -= new FxRecordUpdatedEventHandler(Unit_RecordDeleted);
				unit.RecordUpdated -= new FxRecordUpdatedEventHandler(Unit_RecordUpdated);
			}
			isListening = false;
		}

		/// <summary>
		/// Expects unit to be set already; control_UnitChanged assigns it just before calling.
		/// </summary>
		private void AddListeners()
		{
			unit.RecordDeleted += new FxRecordUpdatedEventHandler(Unit_RecordDeleted);
			unit.RecordUpdated += new FxRecordUpdatedEventHandler(Unit_RecordUpdated);
		}

		/// <summary>
		/// Only one of the two arguments is used: error wins when non-null, otherwise warning is
		/// cast to SpvWarningEvent. The displayed text is returned so the caller can record it.
		/// </summary>
		private string AddItem(object error, object warning)
		{
			FxListViewItem menuItem = new FxListViewItem();
			if (error != null)
			{
				menuItem.Text = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel((SpvErrorEvent)error));
				menuItem.ImageIndex = SpvErrorEventItems.GetIconIndex((SpvErrorEvent)error);
			}
			else
			{
				menuItem.Text = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel((SpvWarningEvent)warning));
				menuItem.ImageIndex = SpvWarningEventItems.GetIconIndex((SpvWarningEvent)warning);
			}
			alertList.Items.Add(menuItem);
			return menuItem.Text;
		}

		/// <summary>
		/// Reads the unit from the table and checks whether there is any abnormal event
		/// to show it on the alerts list.
		/// </summary>
		private void ReadAnomalies()
		{
			try
			{
				SpvAnomalyList control = base.Value as SpvAnomalyList;
				if (control != null && control.Unit != null)
				{
					List<string> anomalies = new List<string>();
					// A full object that is not a VSUnit throws here, and the catch below swallows
					// it.
					VSUnit u = (VSUnit)control.Unit.GetFullObject();

					// DiskFail Failed yields an error item and Writing a warning item; since both
					// test one field, at most one of them appears.
					if (u.DiskFail == VSDiskFailValues.Failed)
						anomalies.Add(AddItem(SpvErrorEvent.DiskWriteError, null));
					if (u.WarningRecCamera)
						anomalies.Add(AddItem(SpvErrorEvent.CameraWarning, null));
					if (u.CustodyKeyState == VSCustodyKeyStateValues.SentAlarm)
						anomalies.Add(AddItem(null, SpvWarningEvent.CustodyKeyAlarm));
					if (u.DiskFail == VSDiskFailValues.Writing)
						anomalies.Add(AddItem(null, SpvWarningEvent.DiskWriteWarning));
					SpvSessionCommonData scd = (SpvSessionCommonData)FxFramework.Client.SessionCommonData;
					// The disk-full warning also depends on a session-wide setting, not only on
					// the unit.
					if (scd.SaveDiskFullAnomalyEvent && u.DiskFull == VSDiskFullValues.Empty)
						anomalies.Add(AddItem(null, SpvWarningEvent.DiskFull));
					if (u.LocalTemperature != null)
					{
						SpvTemperature t = u.LocalTemperature.GetObject() as SpvTemperature;
						// State 1 on the current local temperature gives a warning; state 3 on the
						// maximum temperature gives the TemperatureError item.
						if (t != null && t.State == 1)
							anomalies.Add(AddItem(null, SpvWarningEvent.TemperatureWarning));
					}
					if (u.MaxLocalTemperature != null)
					{
						SpvTemperature t = u.MaxLocalTemperature.GetObject() as SpvTemperature;
						if (t != null && t.State == 3)
							anomalies.Add(AddItem(null, SpvWarningEvent.TemperatureError));
					}
					if (u.WarningTimeDifference)
						anomalies.Add(AddItem(null, SpvWarningEvent.TimeDifference));
					if (u.NoEnoughRecDays)
						anomalies.Add(AddItem(null, SpvWarningEvent.MinDays));
					if (u.ManyTimeNoRec)
						anomalies.Add(AddItem(null, SpvWarningEvent.ManyTimeNoRec));

					// Cutoff is now minus LeftUnitTime days; with LeftUnitTime 7 on the 10th, the
					// cutoff is the 3rd. A unit whose State is zero or negative and that last
					// connected after 1970-01-01 but before the cutoff gets a LastConnectionResult
					// item; the 1970 bound excludes unset dates.
					DateTime connectionDate = DateTime.Now;
					connectionDate = connectionDate.AddDays(-scd.LeftUnitTime);
					int i = (int)u.State;
					if (i == 0 || i < 0)
						if (u.LastConnectionDate > new DateTime(1970, 1, 1) && u.LastConnectionDate < connectionDate)
						{
							// Built inline instead of through AddItem because these entries use
							// SpvCustomWarningItem labels and icons.
							FxListViewItem menuItemW = new FxListViewItem();
							menuItemW.Text = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(SpvCustomWarningItem.LastConnectionResult));
							anomalies.Add(menuItemW.Text);
							menuItemW.ImageIndex = SpvCustomWarningItems.GetIconIndex(SpvCustomWarningItem.LastConnectionResult);
							alertList.Items.Add(menuItemW);
						}

					if (u.LastConnectionDateTry > new DateTime(1970, 1, 1))
					{
						FxListViewItem menuItemW = new FxListViewItem();
						menuItemW.Text = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(SpvCustomWarningItem.LastConnection));
						anomalies.Add(menuItemW.Text);
						menuItemW.ImageIndex = SpvCustomWarningItems.GetIconIndex(SpvCustomWarningItem.LastConnection);
						alertList.Items.Add(menuItemW);
					}

					if (u.StateUnitVersion == SpvStateUnitVersion.Incompatible)
					{
						FxListViewItem menuItemW = new FxListViewItem();
						menuItemW.Text = FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(SpvCustomWarningItem.StateUnitVersionIncompatible));
						anomalies.Add(menuItemW.Text);
						menuItemW.ImageIndex = SpvCustomWarningItems.GetIconIndex(SpvCustomWarningItem.StateUnitVersionIncompatible);
						alertList.Items.Add(menuItemW);
					}

					// Set only after all items are added, so the column width is applied to the
					// final rows.
					column.Width = -2;

					// The texts go back to the control in the same order as the list rows.
					control.Anomalies = anomalies;
				}
			}
			catch (Exception ex)
			{
				// Any failure is only traced; rows added before the exception stay in the list and
				// Anomalies is not updated.
				Trace.WriteLine("Error reading anomalies: " + ex.Message);
			}
		}
		#endregion
	}//VSAnomalyListContentViewer
}//CymeNix.Supervisor.VS.WinUI
