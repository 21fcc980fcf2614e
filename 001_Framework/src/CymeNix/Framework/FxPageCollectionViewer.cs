/*
 * Wraps a page collection built for a given type and offers delete, export and print commands on
 * its selected row. The constructor subscribes to the collection's SelectedRowChanged, and that
 * handler switches all three *Enabled flags together. Each command first lets the selected row's
 * main type decide, through a public method found by name and invoked by reflection that returns
 * bool, before the default action runs. Dispose detaches the handler and clears the collection's
 * Filter.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace CymeNix.Framework
{
	/// <summary>
	/// Viewer of a page collection with delete, export and print commands.
	/// </summary>
	[FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
	public class FxPageCollectionViewer : FxObject, IDisposable
	{
		FxPageCollection pageCollection;
		public FxPageCollectionViewer(Type type)
		{
			this.PageCollection = new FxPageCollection(type);
			// This subscription is what keeps the three *Enabled flags in step with the selection;
			// Dispose removes it again.
			pageCollection.SelectedRowChanged += new EventHandler(pageCollection_SelectedRowChanged);
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Transparent, AutoSelect = true, ShowSelection = true)]
		public FxPageCollection PageCollection
		{
			get{return pageCollection;}
			set{pageCollection = value;}
		}

		#region HaveSelectedRow
		private bool HaveSelectedRow
		{
			get{return (pageCollection != null && pageCollection.SelectedRow != null);}
		}
		private void pageCollection_SelectedRowChanged(object sender, EventArgs e)
		{
			// All three flags use the same test as HaveSelectedRow, so with no selected row, or no
			// collection, every command reports disabled.
			PrintEnabled = ExportEnabled = DeleteRowsEnabled = pageCollection != null && pageCollection.SelectedRow != null;
		}
		#endregion

		#region Delete Command
		[FxAccessPermissions(FxAccessLevel.FullAccess, typeof(FxApplicationConfigurationPermission))]
		[FxCommand(Caption="!strMethodFxCollectionDeleteRowsCaption")]
		public void DeleteRows()
		{
			if (HaveSelectedRow)
			{
				bool deleteRows = true;
				if (pageCollection.MainType != null)
				{
					// The hook must take the collection's Filter as its only argument and return
					// bool; false cancels the whole deletion before any question is asked. For a
					// read-only or already deleted row the hook is skipped, deleteRows stays true
					// and the question still appears.
					MethodInfo CanDeleteRows = pageCollection.MainType.GetMethod("DeleteRows");
					if (CanDeleteRows != null && ! pageCollection.SelectedRow.ReadOnly && ! pageCollection.SelectedRow.Deleted)
						deleteRows = (bool)CanDeleteRows.Invoke(pageCollection.SelectedRow, new object[]{pageCollection.Filter});
				}
				if (deleteRows)
				{
					DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox (
						"!strMessageBoxTextDeleteQuestion", "!strMessageBoxTitleDeleteObject",
						MessageBoxIcon.Question, MessageBoxButtons.YesNo);
					if (dr == DialogResult.Yes)
					{
						// A null message means deletion is allowed; any other text is shown as a
						// warning and nothing is deleted.
						string denyDeletionMessage = pageCollection.SelectedRow.DenyDeletionMessage();
						if (denyDeletionMessage == null)
						{
							// ReadOnly and Deleted are checked again because the earlier check
							// only decided whether the hook ran; the delete itself goes through
							// the row's cached version.
							if (! pageCollection.SelectedRow.ReadOnly && ! pageCollection.SelectedRow.Deleted)
								pageCollection.SelectedRow.GetCachedVersion().Delete();
						}
						else
							FxFramework.Client.ApplicationMessages.ShowMessageBox (
								denyDeletionMessage, "!strMessageBoxTitleDeleteObject",
								MessageBoxIcon.Warning, MessageBoxButtons.OK);
					}
				}
			}
		}
		private bool deleteRowsEnabled;
		[FxProperty(NoDB = true, NoUI = true)]
		public bool DeleteRowsEnabled
		{
			get{return deleteRowsEnabled;}
			set
			{
				// The changed event is raised only on a real change, so setting true twice raises
				// it once; the same rule holds for the Export and Print flags.
				if (deleteRowsEnabled != value)
				{
					deleteRowsEnabled = value;
					if (DeleteRowsEnabledChanged != null)
						DeleteRowsEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler DeleteRowsEnabledChanged;
		#endregion

		#region Export Command
		[FxCommand(LayoutAtEnd = true, Caption="!strMethodFxCollectionExportCaption")]
		public void Export()
		{
			MethodInfo exportObject = null;
			bool exportList = true;

			if ( HaveSelectedRow )
			{
				// ExportObject is invoked on the selected row with no arguments; returning false
				// skips ExportList, and with no selected row the list is exported directly.
				exportObject = pageCollection.MainType.GetMethod("ExportObject");
				if ( exportObject != null )
					exportList = (bool)exportObject.Invoke( pageCollection.SelectedRow, null );

			}
			if ( exportList && pageCollection != null )
				pageCollection.ExportList();
		}
		private bool exportEnabled;
		[FxProperty(NoDB = true, NoUI = true)]
		public bool ExportEnabled
		{
			get{return exportEnabled;}
			set
			{
				if (exportEnabled != value)
				{
					exportEnabled = value;
					if (ExportEnabledChanged != null)
						ExportEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler ExportEnabledChanged;
		#endregion

		#region Print Command
		[FxCommand(LayoutAtEnd=true, Caption="!strMethodFxCollectionPrintCaption")]
		public void Print()
		{
            MethodInfo printObject = null;
            bool printList = true;
            if (HaveSelectedRow)
            {
                // Same pattern as Export: a PrintObject hook returning false suppresses PrintList.
                printObject = pageCollection.MainType.GetMethod("PrintObject");
                if (printObject != null)
                    printList = (bool)printObject.Invoke(pageCollection.SelectedRow, null);
            }
            if (printList && pageCollection != null)
                pageCollection.PrintList();
		}
		private bool printEnabled;
		[FxProperty(NoDB = true, NoUI = true)]
		public bool PrintEnabled
		{
			get{return printEnabled;}
			set
			{
				if (printEnabled != value)
				{
					printEnabled = value;
					if (PrintEnabledChanged != null)
						PrintEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler PrintEnabledChanged;
		#endregion

		#region Dispose
		public void Dispose()
		{
			Dispose(true);
		}
		protected void Dispose(bool disposing)
		{
			// Only the explicit Dispose path unhooks the event, clears the Filter and suppresses
			// finalization; the finalizer's call does nothing.
			if (disposing)
			{
				if (pageCollection != null)
				{
					pageCollection.SelectedRowChanged -= new EventHandler(pageCollection_SelectedRowChanged);
					pageCollection.Filter = null;
				}
				GC.SuppressFinalize(this);
			}
		}
		~FxPageCollectionViewer()
		{
			Dispose(false);
		}
		#endregion
	}
}
