using System;

namespace CymeNix.Framework
{
	/// <summary>
	/// Serves as container for a page of FxObjects.
	/// </summary>
	public class FxPageCollection
	{
		/// <summary>
		/// Type of items in the page.
		/// </summary>
		private Type mainType;

		/// <summary>
		/// Creates a page for items of the given type.
		/// </summary>
		/// <param name="type">Type of items in the page.</param>
		public FxPageCollection(Type type)
		{
			this.mainType = type;
		}

		/// <summary>
		/// Get Type of items contains in the page.
		/// </summary>
		public Type MainType
		{
			get
			{
				return this.mainType;
			}
		}

		/// <summary>
		/// filter.
		/// </summary>
		private FxFilter filter;

		/// <summary>
		/// Gets or sets filter.
		/// </summary>
		public FxFilter Filter
		{
			get
			{
				return filter;
			}
			set
			{
				// Equals is used instead of reference comparison, so assigning a filter that
				// compares equal keeps the current listeners and raises no FilterChanged.
				if (!System.Object.Equals(this.filter, value))
				{
                    // The page must unregister from the old filter before the field is replaced,
                    // or it keeps relaying database events for that filter. The new delegates
                    // compare equal to those added earlier because they share the same target and
                    // method.
                    if (this.filter != null)
                    {
                        FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordInserted, this.filter, new FxRecordUpdatedEventHandler(ObjectAdded), null);
                        FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated, this.filter, new FxRecordUpdatedEventHandler(ObjectUpdated), null);
                        FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordDeleted, this.filter, new FxRecordUpdatedEventHandler(ObjectDeleted), null);
                    }

					this.filter = value;

                    // Assigning null leaves the page with no database listeners, but FilterChanged
                    // is still raised below.
                    if (this.filter != null)
                    {
                        FxFramework.Framework.AddEventListener(FxDBOperation.RecordInserted,  this.filter, new FxRecordUpdatedEventHandler(ObjectAdded), null);
                        FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated,  this.filter, new FxRecordUpdatedEventHandler(ObjectUpdated), null);
                        FxFramework.Framework.AddEventListener(FxDBOperation.RecordDeleted,  this.filter, new FxRecordUpdatedEventHandler(ObjectDeleted), null);	
                    }

					// Raised only after the listeners follow the new filter, so handlers that
					// reload see events for the current filter only.
					if (filterChanged != null)
						filterChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Refresh the list.
		/// </summary>
		public void RefreshList()
		{
			// Raises FilterChanged with the filter unchanged, so subscribers reload with the same
			// filter.
			if (filterChanged != null)
				filterChanged(this, EventArgs.Empty);
		}


		/// <summary>
		/// Event which is fired after the FxFilter was changed.
		/// </summary>
		public event System.EventHandler FilterChanged
		{
			// Synchronized locks on this instance, so adds and removes on one page run one at a
			// time. Raising the event takes no lock.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.filterChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.filterChanged -= value;
			}
		}
		/// <summary>
		/// Internal filter changed event.
		/// </summary>
		private System.EventHandler filterChanged;

		/// <summary>
		/// Selected row.
		/// </summary>
		private FxObject selectedRow;

		/// <summary>
		/// Get or set selected row.
		/// </summary>
		public FxObject SelectedRow
		{
			get
			{
				return selectedRow;
			}
			set
			{
				// Raised only when a different row is assigned. Assigning the current row again
				// raises nothing.
				if (this.selectedRow != value)
				{
					this.selectedRow = value;

					if (selectedRowChanged != null)
						selectedRowChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Event which is fired after selected row was changed.
		/// </summary>
		public event System.EventHandler SelectedRowChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.selectedRowChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.selectedRowChanged -= value;
			}
		}
		/// <summary>
		/// Internal SelectedRow changed event.
		/// </summary>
		private System.EventHandler selectedRowChanged;

		/// <summary>
		/// Select item at index
		/// </summary>
		/// <param name="index">Index of item.</param>
		public void SelectItemIndex(int index)
		{
			// The sender is the boxed index, not this page, so handlers must cast sender to int.
			if (selectItemIndexFired != null)
				selectItemIndexFired(index, EventArgs.Empty);
		}

		/// <summary>
		/// Event which is fired after select item index is called.
		/// </summary>
		public event System.EventHandler SelectItemIndexFired
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.selectItemIndexFired += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.selectItemIndexFired -= value;
			}
		}
		/// <summary>
		/// Internal SelectItemIndex changed event.
		/// </summary>
		private System.EventHandler selectItemIndexFired;



		/// <summary>
		/// Object added event handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ObjectAdded(object sender, FxRecordUpdatedEventArgs e)
		{
			// Re-raised with this page as sender. The framework's event arguments are passed on
			// unchanged.
			if (objectAdded != null)
				objectAdded(this, e);
		}

		/// <summary>
		/// Event which is fired after an object was added into the database.
		/// </summary>
		public event FxRecordUpdatedEventHandler ItemAdded
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.objectAdded += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.objectAdded -= value;
			}
		}

		/// <summary>
		/// Internal ObjectAdded event.
		/// </summary>
		private FxRecordUpdatedEventHandler objectAdded;

		/// <summary>
		/// Object updated event handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			if (objectUpdated != null)
				objectUpdated(this, e);
		}

		/// <summary>
		/// Event which is fired after an object was updated in the database.
		/// </summary>
		public event FxRecordUpdatedEventHandler ItemUpdated
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.objectUpdated += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.objectUpdated -= value;
			}
		}

		/// <summary>
		/// Internal ObjectUpdated event.
		/// </summary>
		private FxRecordUpdatedEventHandler objectUpdated;

		/// <summary>
		/// Object deleted event handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ObjectDeleted(object sender, FxRecordUpdatedEventArgs e)
		{
			if (objectDeleted != null)
				objectDeleted(this, e);
		}

		/// <summary>
		/// Event which is fired after an object was deleted from the database.
		/// </summary>
		public event FxRecordUpdatedEventHandler ItemDeleted
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.objectDeleted += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.objectDeleted -= value;
			}
		}

		/// <summary>
		/// Internal ObjectDeleted event.
		/// </summary>
		private FxRecordUpdatedEventHandler objectDeleted;
				

		/// <summary>
		/// Fire which prints the list.
		/// </summary>
		public void PrintList()
		{
			if (printListFired != null)
				printListFired(this, EventArgs.Empty);
		}

		/// <summary>
		/// Event which is fired after list is selected to print.
		/// </summary>
		public event System.EventHandler PrintListFired
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.printListFired += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.printListFired -= value;
			}
		}
		/// <summary>
		/// Internal PrintListFired event.
		/// </summary>
		private System.EventHandler printListFired;


		/// <summary>
		/// Fire which exports the list.
		/// </summary>
		public void ExportList()
		{
			if (exportListFired != null)
				exportListFired(this, EventArgs.Empty);
		}

		/// <summary>
		/// Event which is fired after list is selected to export.
		/// </summary>
		public event System.EventHandler ExportListFired
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				this.exportListFired += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				this.exportListFired -= value;
			}
		}
		/// <summary>
		/// Internal ExportListFired event.
		/// </summary>
		private System.EventHandler exportListFired;

		/// <summary>
		/// The order of the columns.
		/// </summary>
		private string[] columnOrder;

		/// <summary>
		/// Gets or sets the order of the columns.
		/// </summary>
		public string[] ColumnOrder
		{
			get
			{
				return this.columnOrder;
			}
			set
			{
				// Stored by reference without checks or a change event, so subscribers are not
				// told about a new column order.
				this.columnOrder = value;
			}
		}
	}
}
