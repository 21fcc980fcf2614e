/*
 * Shows an IFxMatrix as a details or icon list, or, for grouped selections, as a checkbox tree of
 * groups and members, and keeps that control in step with the matrix's events. Setting Value
 * assigns CurrentMatrix. CurrentMatrix unhooks the previous matrix and builds an
 * FxMatrixInformation that classifies the new matrix and loads its rows through GetRows. It then
 * fills either the list or the tree. Each displayed item carries an FxRowInformation in its Tag,
 * and these rows are indexed in hashtables that the event handlers share. A 1 ms timer writes the
 * control's selection back to the matrix, and ApplyChanges turns checked or unchecked rows into
 * child inserts and deletes on the collection's parent.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Matrix viewer in WinUI.
	/// </summary>
	public class FxMatrixContentViewer : FxContentViewer
	{
		#region FxRowInformation

		/// <summary>
		/// Holds the state behind one displayed row: the row object, the optional selected object
		/// it points at, an optional parent group row, a row state that drives the checkbox, and
		/// the list item or tree node that shows it. Display text, description and icon are cached
		/// and filled lazily by GetParams.
		/// </summary>
		private class FxRowInformation
		{
			private FxObject rowObject = null;
			private FxReference rowObjectReference = null;
			private FxReference selectedObjectReference = null;
			private FxReference identityObjectReference = null;
			/// <summary>
			/// Row state decides the checkbox value and whether ApplyChanges inserts or deletes the
			/// row object.
			/// </summary>
			private FxDataRowState rowState = FxDataRowState.Unchanged;
			private string text = null;
			private string description = null;
			/// <summary>
			/// Null for top-level rows and for group rows themselves; member rows of a grouped
			/// selection point at their group here.
			/// </summary>
			private FxMatrixContentViewer.FxRowInformation groupRow = null;
			/// <summary>
			/// The list item or tree node showing this row. AddListViewRow and AddTreeViewRow set
			/// it, and the Checked setter writes to it, so it must be set before Checked is
			/// assigned.
			/// </summary>
			private FxItem item = null;

			/// <summary>
			/// Icon index of the represented icon.
			/// </summary>
			private int iconIndex = -2;

			/// <summary>
			/// Builds a row and fills the display cache from whichever object is available. With a
			/// selected object S, identity is S and text, description and icon come from S. Without
			/// one, they come from the row object when it is an FxDBObject. Otherwise they stay
			/// null with icon -2, and GetParams fills them on first use.
			/// </summary>
			internal FxRowInformation(FxObject rowObject, FxDBObject selectedObject, FxMatrixContentViewer.FxRowInformation groupRow, FxDataRowState rowState)
			{
				// Assigned through the property before the cache fields, because the setter resets
				// text, description and icon; doing it later would wipe the values read below.
				this.RowObject = rowObject;
				this.selectedObjectReference = selectedObject;
				// Identity is the key used in the identity hashtables and in selection lookups:
				// the selected object when given, otherwise the row object.
				this.identityObjectReference = selectedObject == null ? rowObject : (FxReference)selectedObject;
				if (selectedObject != null)
				{
					this.iconIndex = selectedObject.GetIconIndex();
					this.text = selectedObject.Name;
					this.description = selectedObject.Description;
				}
				else
				{
					FxDBObject dbObject = rowObject as FxDBObject;
					if (dbObject != null)
					{
						this.iconIndex = dbObject.GetIconIndex();
						this.text = dbObject.Name;
						this.description = dbObject.Description;
					}
				}

				this.groupRow = groupRow;
				this.rowState = rowState;
			}

			/// <summary>
			/// Replacing the row object clears the cached text, description and icon, so the next
			/// GetParams reads them again. The identity reference is not changed by this setter.
			/// </summary>
			internal FxObject RowObject
			{
				get { return rowObject; }
				set
				{
					this.iconIndex = -2;
					this.description = null;
					this.text = null;
					this.rowObject = value;
					this.rowObjectReference = value == null ? null : (FxReference)value;
				}
			}
			internal FxReference RowObjectReference
			{
				get { return rowObjectReference; }
			}
			internal FxReference SelectedObjectReference
			{
				get { return selectedObjectReference; }
			}
			internal FxReference IdentityObjectReference
			{
				get { return identityObjectReference; }
			}
			internal FxDataRowState RowState
			{
				get { return rowState; }
			}
			/// <summary>
			/// Maps row state to a checkbox: Unchanged, Added and Modified show Checked; Detached
			/// and Deleted show Unchecked; Disable and any other state show Indeterminate.
			/// </summary>
			internal CheckState Checked
			{
				get
				{
					CheckState retVal = CheckState.Indeterminate;
					switch (rowState)
					{
						case FxDataRowState.Unchanged:
						case FxDataRowState.Added:
						case FxDataRowState.Modified:
							retVal = CheckState.Checked;
							break;
						case FxDataRowState.Detached:
						case FxDataRowState.Deleted:
							retVal = CheckState.Unchecked;
							break;
						case FxDataRowState.Disable:
							retVal = CheckState.Indeterminate;
							break;
					}
					return retVal;
				}
				// Toggles row state while keeping whether the row existed before. A Detached or
				// Added row moves between Added and Detached, and an Unchanged or Deleted row
				// moves between Unchanged and Deleted. So unchecking a stored row gives Deleted,
				// and checking it again gives Unchanged rather than Added. Disable stays Disable,
				// and a Modified row keeps its state.
				set
				{
					switch (rowState)
					{
						case FxDataRowState.Detached:
						case FxDataRowState.Added:
							rowState = (value == CheckState.Checked ? FxDataRowState.Added : FxDataRowState.Detached);
							break;
						case FxDataRowState.Unchanged:
						case FxDataRowState.Deleted:
							rowState = (value == CheckState.Checked ? FxDataRowState.Unchanged : FxDataRowState.Deleted);
							break;
						case FxDataRowState.Disable:
							rowState = FxDataRowState.Disable;
							break;
					}
					// The displayed item follows the value even when the row state did not change,
					// as for Disable rows.
					item.Checked = value;
				}
			}

			/// <summary>
			/// Fills the caller's text, description and icon from the cache, reloading through the
			/// identity reference when any of the three is missing. The icon is reloaded in that
			/// case, but text and description only where they are still null. When the identity has
			/// no DB object, only the icon is read from the plain object, so text and description
			/// stay null.
			/// </summary>
			internal void GetParams(ref string retText, ref string retDescription, ref int retIconIndex)
			{
				if (this.text == null || this.iconIndex == -2 || this.description == null)
				{
					FxDBObject dbObject = this.IdentityObjectReference.GetDBObject();
					if (dbObject != null)
					{
						this.iconIndex = dbObject.GetIconIndex();
						if (this.text == null)
							this.text = dbObject.Name;
						if (this.description == null)
							this.description = dbObject.Description;
					}
					else
					{
						this.iconIndex = this.IdentityObjectReference.GetObject().GetIconIndex();
					}
				}
				retText = this.text;
				retDescription = this.description;
				retIconIndex = this.iconIndex;
			}

			/// <summary>
			/// Formats one column property of the row object as text for a list sub-item.
			/// </summary>
			internal string GetDetailValue(FxClassPropertyInfo property)
			{
				return property.GetValueAsText(this.RowObject);
			}

			internal FxMatrixContentViewer.FxRowInformation GroupRow
			{
				get { return groupRow; }
			}

			internal FxItem Item
			{
				get { return item; }
				set { item = value; }
			}
		}

		#endregion

		#region FxMatrixInformation

		/// <summary>
		/// Collection is a plain list of objects. SimpleSelection is a collection whose property
		/// info has a SelectionProperty, shown as a checkbox list in edit mode. ComplexSelection
		/// also has a SelectionGroupProperty and is shown as a tree of groups with their members.
		/// </summary>
		private enum FxMatrixType
		{
			Collection,
			SimpleSelection,
			ComplexSelection
		}

		/// <summary>
		/// Per-matrix state built by CurrentMatrix. It classifies the matrix, attaches the viewer's
		/// check-state handler to the collection for simple selections or to the group selection
		/// for complex ones, and rebuilds the rows and lookup tables in GetRows. Disposing it
		/// detaches that handler.
		/// </summary>
		private class FxMatrixInformation : IDisposable
		{
			#region IDisposable

			private bool isDisposed = false;
			/// <summary>
			/// Returns true if the object was disposed.
			/// </summary>
			public bool IsDisposed
			{
				get
				{
					return this.isDisposed;
				}
			}

			/// <summary>
			/// Disposes and removes the event handler.
			/// </summary>
			public void Dispose()
			{
				// The isDisposed guard makes repeated calls do nothing; finalization is suppressed
				// before the managed cleanup runs.
				if (!this.isDisposed)
				{
					GC.SuppressFinalize(this);
					this.Dispose(true);
				}
			}

			/// <summary>
			/// Disposes and removes the event handler.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				// The flag is set first, so a second call does nothing. The handler is detached
				// only on the managed path, from the same event that the constructor chose with
				// the same conditions.
				if (!this.isDisposed)
				{
					this.isDisposed = true;
					if (disposing)
					{
						// Delete the event handler for ObjectCheckStateChanged
						if (this.collection != null && this.collection.PropertyInfo != null && this.collection.PropertyInfo.SelectionProperty != null)
						{
							if (this.collection.PropertyInfo.SelectionGroupProperty == null)
								this.collection.ObjectCheckStateChanged -= this.objectCheckStateChangedEventHandler;
							else
								this.groupSelection.ObjectCheckStateChanged -= this.objectCheckStateChangedEventHandler;
						}
					}
				}
			}

			/// <summary>
			/// Destructor.
			/// </summary>
			~FxMatrixInformation()
			{
				// The finalizer path passes false, so event handlers are not touched from the
				// finalizer thread.
				if (!this.isDisposed)
				{
					this.Dispose(false);
				}
			}
			#endregion

			private IFxMatrix matrix;
			private FxCollection.FxObjectCheckStateChangedEventHandler objectCheckStateChangedEventHandler;
			/// <summary>
			/// Only set for ComplexSelection: the collection of group references returned by
			/// GetGroupSelection.
			/// </summary>
			private FxCollection groupSelection;
			private FxCollection collection;
			private FxMatrixContentViewer.FxMatrixType matrixType;
			private bool editMode;
			/// <summary>
			/// Groups keyed by their identity reference; the groups list keeps insertion order for
			/// building the tree.
			/// </summary>
			private Hashtable groupsByIdentity = new Hashtable();
			private ArrayList groups = new ArrayList();
			/// <summary>
			/// Rows keyed by identity (selected object or row object). This table drives selection
			/// sync and duplicate checks, while rowsByObject, keyed by the row object's reference,
			/// is searched when a record is deleted.
			/// </summary>
			private Hashtable rowsByIdentity = new Hashtable();
			private Hashtable rowsByObject = new Hashtable();
			private ArrayList rows = new ArrayList();
			/// <summary>
			/// Column properties for the list view, read from the client session info of the
			/// matrix's base type.
			/// </summary>
			private IList detailProperties;

			/// <summary>
			/// Without an FxCollection that has a SelectionProperty, the matrix is a plain
			/// Collection. Otherwise the collection's new-object count is reset to zero, so check
			/// handlers can count net changes from here. Edit mode is recorded, and the given
			/// handler is attached to the collection or the group selection depending on whether a
			/// group property exists.
			/// </summary>
			internal FxMatrixInformation(IFxMatrix matrix, FxCollection.FxObjectCheckStateChangedEventHandler objectCheckStateChangedEventHandler)
			{
				this.matrix = matrix;

				this.collection = matrix as FxCollection;
				if (this.collection == null ||
					this.collection.PropertyInfo == null ||
					this.collection.PropertyInfo.SelectionProperty == null)
					this.matrixType = FxMatrixType.Collection;
				else
				{
					// Reset shadow count:
					this.collection.NewObjectCount = 0;

					// Edit mode holds only when the parent exists and is an edit clone. It
					// controls checkboxes, which candidates GetRows loads, and whether
					// CurrentMatrix subscribes to refresh and row events.
					this.editMode = this.collection.Parent != null && this.collection.Parent.IsEditClone;
					if (this.collection.PropertyInfo.SelectionGroupProperty == null)
					{
						this.objectCheckStateChangedEventHandler = objectCheckStateChangedEventHandler;
						this.matrixType = FxMatrixType.SimpleSelection;
						this.collection.ObjectCheckStateChanged += objectCheckStateChangedEventHandler;
					}
					else
					{
						this.objectCheckStateChangedEventHandler = objectCheckStateChangedEventHandler;
						this.matrixType = FxMatrixType.ComplexSelection;
						this.groupSelection = this.collection.GetGroupSelection();
						this.groupSelection.ObjectCheckStateChanged += objectCheckStateChangedEventHandler;
					}
				}
				// The variable holds the class info of the matrix's base type; its client session
				// info supplies the column list.
				FxClassInfo clientSession = FxFramework.Framework.Reflector.GetClassInfo(matrix.BaseType);
				this.detailProperties = clientSession.ClientSessionInfo.ColumnProperties;
			}
			public FxCollection GroupSelection
			{
				get { return this.groupSelection; }
			}
			internal FxCollection Collection
			{
				get { return this.collection; }
			}
			internal FxMatrixType MatrixType
			{
				get { return this.matrixType; }
			}
			internal bool EditMode
			{
				get { return this.editMode; }
			}
			internal View View
			{
				get { return this.matrix.View; }
			}
			internal IList DetailProperties
			{
				get { return this.detailProperties; }
			}
			/// <summary>
			/// Null for plain matrices. The list view leaves out the referenced property column and
			/// gives the selection property column the row text.
			/// </summary>
			internal FxClassPropertyInfo ReferencedProperty
			{
				get
				{
					if (collection != null && collection.PropertyInfo != null)
						return collection.PropertyInfo.ReferencedProperty;
					return null;
				}
			}
			internal FxClassPropertyInfo SelectionProperty
			{
				get
				{
					if (collection != null && collection.PropertyInfo != null)
						return collection.PropertyInfo.SelectionProperty;
					return null;
				}
			}
			/// <summary>
			/// True when there is no collection or property info; otherwise the property attribute
			/// decides. CheckSelection reads it to select the first row when nothing is selected.
			/// </summary>
			internal bool AutoSelect
			{
				get
				{
					return this.collection == null || this.collection.PropertyInfo == null || this.collection.PropertyInfo.FxPropertyAttribute.AutoSelect;
				}
			}
			/// <summary>
			/// -1 means no declared width; WidthStyle and MinWidth switch to a fixed width only for
			/// other values.
			/// </summary>
			internal int CollectionWidth
			{
				get
				{
					int width = -1;
                    if (collection != null && collection.PropertyInfo != null)
                    {
                        width = collection.PropertyInfo.FxPropertyAttribute.Width;
                    }
					return width;
				}
			}
			internal int CollectionHeight
			{
				get
				{
					int height = -1;
					if (collection != null && collection.PropertyInfo != null)
                        height = collection.PropertyInfo.FxPropertyAttribute.Height;
					return height;
				}
			}

			/// <summary>
			/// Rebuilds all row tables from scratch. First, for complex selections whose parent is
			/// absent or already stored, one group row is made per selected group. Then plain
			/// collections load their objects, and selection matrices gather candidate objects and
			/// create one row for each. A candidate gets its matching reference object, or a new
			/// Detached one, and a complex member is linked to its group row.
			/// </summary>
			internal void GetRows()
			{
				this.groupsByIdentity.Clear();
				this.groups.Clear();
				this.rowsByIdentity.Clear();
				this.rowsByObject.Clear();
				this.rows.Clear();
				IList selectedGroups = null;
				if (this.matrixType == FxMatrixType.ComplexSelection &&
					(this.collection.Parent == null || (this.collection.Parent != null && !this.collection.Parent.IsNew)))
				{
					// Selected groups are read as DB objects; in edit mode the group selection's
					// own objects are also loaded.
					selectedGroups = this.groupSelection.GetSelectedObjects(true).GetDBObjects();
					// En el caso de que estamos en modo edición queremos que se obtengan
					if (this.editMode)
					{
						this.groupSelection.GetObjects();
					}
					foreach (FxDBObject group in selectedGroups)
					{
						// Search for the reference to the selection group
						FxObject refObject = null;
						FxDataRowState state = FxDataRowState.Unchanged;
						// The group's reference object is searched by its selection property; when
						// none is found, refObject stays null and the row's identity still comes
						// from the group.
						refObject = groupSelection.SearchObject(groupSelection.PropertyInfo.SelectionProperty.Property.Name, FxOperator.EqualsOperator, group);

						FxMatrixContentViewer.FxRowInformation groupRow = new FxMatrixContentViewer.FxRowInformation(refObject, group, null, state);
						this.groupsByIdentity.Add(groupRow.IdentityObjectReference, groupRow);
						this.groups.Add(groupRow);
					}
				}
				IList rows = null;
				if (this.matrixType == FxMatrixType.Collection)
				{
					// Details view and non-DB base types need full objects for column values; icon
					// views of DB objects only need name and icon.
					if (this.View == View.Details || !this.matrix.BaseType.IsSubclassOf(typeof(FxDBObject)))
						rows = this.matrix.GetObjects();
					else
						rows = this.matrix.GetDBObjects();
					if (rows != null)
					{
						foreach (FxObject row in rows)
						{
							FxMatrixContentViewer.FxRowInformation rowInfo = new FxMatrixContentViewer.FxRowInformation(row, null, null, FxDataRowState.Unchanged);
							// Duplicate identities are dropped, keeping the first occurrence.
							if (!this.rowsByIdentity.ContainsKey(rowInfo.IdentityObjectReference))
							{
								rowsByIdentity.Add(rowInfo.IdentityObjectReference, rowInfo);
								rowsByObject.Add(rowInfo.RowObjectReference, rowInfo);
								this.rows.Add(rowInfo);
							}
						}
					}
				}
				else
				{
					IList selectedObjects = null;
					// Rows stay null outside edit mode and details view; they are only passed to
					// the Filter method below.
					if (this.editMode || this.View == View.Details)
						rows = this.collection.GetObjects();
					FxCollection selectionCollection;
					// Complex selections start from the selected objects. Simple selections use
					// every selectable object in edit mode, so unchecked candidates appear, and
					// only the selected ones otherwise.
					if (this.matrixType == FxMatrixType.ComplexSelection)
						selectionCollection = this.collection.GetSelectedObjects(true);
					else
                        selectionCollection = this.editMode ? this.collection.GetSelectableObjects() : this.collection.GetSelectedObjects(false);

						if (this.matrixType == FxMatrixType.ComplexSelection)
						{
							// In edit mode every member of each selected group is queried, by
							// matching the group property's field against the group. Outside edit
							// mode only excerpts of the already selected objects are used.
							if (editMode)
							{
								selectedObjects = (new ArrayList());
								if (selectedGroups != null)
								{
									foreach (FxDBObject group in selectedGroups)
									{
										FxCollection groupFilter = new FxCollection(this.collection.PropertyInfo.SelectionGroupProperty.DeclaringClassInfo.ClassType);
										groupFilter.AddCondition(this.collection.PropertyInfo.SelectionGroupProperty.FxPropertyAttribute.FieldName, FxOperator.EqualsOperator, group);
										groupFilter.GetObjects();
										foreach (FxDBObject obj in groupFilter.Objects)
											selectedObjects.Add(obj);
									}
								}
							}
							else
							{
								selectedObjects = selectionCollection.GetExcerpts(this.collection.PropertyInfo.SelectionGroupProperty.DeclaringClassInfo.ClassType);
							}
						}
						else
						{
							// Si es un selection disponible en edición y está en dos clasificaciones obtenemos de BD
							// En caso de no estar presente en algúna de ellas es que es nuevo.
							if (editMode && collection.PropertyInfo != null && collection.Parent != null)
							{
								// Looks up, by reflection, a public method on the declaring class
								// named after the property plus "Filter", such as RegionsFilter
								// for a property named Regions. It is invoked on the parent with
								// the loaded rows as its only argument, and an IList result
								// replaces the default candidate list.
								Type filterOperator = collection.PropertyInfo.DeclaringClassInfo.ClassType;
								MethodInfo filterMethod = filterOperator.GetMethod(collection.PropertyInfo.Property.Name + "Filter");
								if (filterMethod != null)
									selectedObjects = filterMethod.Invoke(collection.Parent, new object[] { rows }) as IList;
							}
							// En caso de nuevo o en caso de estar gestionando empresas de todos lo anterior, 
							// próxima clasificación seleccionada, obtenermos el objeto de BD.
							if (selectedObjects == null || selectedObjects.Count <= 0)
							{
								selectedObjects = selectionCollection.GetDBObjects();
							}
						}

						FxClassInfo selectionClassInfo = this.collection.PropertyInfo.SelectionProperty.ReferencedClass;

						foreach (FxDBObject selectedObject in selectedObjects)
						{
							// Search for the reference to the object
							FxObject refObject = null;
							FxDataRowState state = FxDataRowState.Unchanged;
							// Finds the existing reference object whose selection property equals
							// this candidate.
							refObject = collection.SearchObject(collection.PropertyInfo.SelectionProperty.Property.Name, FxOperator.EqualsOperator, selectedObject);

							// If the reference isn't found create new and mark it as new
							if (refObject == null)
							{
								state = FxDataRowState.Detached;
								// The new reference object points at the parent through the
								// referenced property and at the candidate through the selection
								// property. It is therefore a complete child that ApplyChanges can
								// insert once the row is checked and becomes Added.
								refObject = (FxObject)Activator.CreateInstance(this.collection.PropertyInfo.ReferencedClass.ClassType);
								this.collection.PropertyInfo.ReferencedProperty.SetValue(refObject, this.collection.Parent);
								this.collection.PropertyInfo.SelectionProperty.SetValue(refObject, selectedObject);
							}

							FxMatrixContentViewer.FxRowInformation groupRow = null;
							// A member's group comes from its group property. Members with no
							// group, or whose group has no group row because it is not among the
							// selected groups, are traced and skipped.
							if (matrixType == FxMatrixType.ComplexSelection)
							{
								FxReference groupReference = (FxReference)this.collection.PropertyInfo.SelectionGroupProperty.GetValue(selectedObject);
								if (groupReference != null)
								{
									groupRow = (FxMatrixContentViewer.FxRowInformation)this.groupsByIdentity[groupReference];
									if (groupRow == null)
									{
										System.Diagnostics.Trace.WriteLine("Couldn't find group " + groupReference + " for selected object " + selectedObject + ". Ignoring object");
										continue;
									}
								}
								else
								{
									System.Diagnostics.Trace.WriteLine("Couldn't find object " + selectedObject);
									continue;
								}
							}
							FxMatrixContentViewer.FxRowInformation rowInfo = new FxMatrixContentViewer.FxRowInformation(refObject, selectedObject, groupRow, state);
							// Hashtable.Add throws on a duplicate key, so each candidate object
							// must appear only once in selectedObjects.
							this.rowsByIdentity.Add(rowInfo.IdentityObjectReference, rowInfo);
							this.rowsByObject.Add(rowInfo.RowObjectReference, rowInfo);
							this.rows.Add(rowInfo);
						}
				}
			}

			internal IDictionary GroupsByIdentity
			{
				get { return this.groupsByIdentity; }
			}
			internal IList Groups
			{
				get { return this.groups; }
			}
			internal Hashtable RowsByIdentity
			{
				get { return this.rowsByIdentity; }
			}
			internal Hashtable RowsByObject
			{
				get { return this.rowsByObject; }
			}
			internal ArrayList Rows
			{
				get { return this.rows; }
			}
		}

		#endregion

		/// <summary>
		/// A list column that remembers its property (null for the extra Description column) and
		/// its untranslated label for Translate. IsSpecialWidth marks an auto-sized column; setting
		/// it also marks the width as initialized, which DoRecalculation checks before auto-sizing.
		/// </summary>
		private class FxViewerColumnHeader : FxColumnHeader
		{
			internal FxClientClassPropertyInfo propertyInfo;
			internal string localizableName;
			private bool isSpecialWidth = false;
			private bool widthIsInitialized = false;

			internal bool IsSpecialWidth
			{
				get { return this.isSpecialWidth; }
				set
				{
					this.isSpecialWidth = value;
					this.widthIsInitialized = true;
				}
			}
			internal bool WidthIsInitialized
			{
				get { return this.widthIsInitialized; }
			}
		}

		#region FxMatrixComparer

		/// <summary>
		/// Sorts list items by one column. Without a property, or when the property is not
		/// comparable, it compares sub-item text with string.Compare, which is culture-aware and
		/// case-sensitive. Otherwise it uses the property's own Compare on the row objects kept in
		/// the items' Tag. Descending order negates the result.
		/// </summary>
		private class FxMatrixComparer : IComparer
		{
			private FxClassPropertyInfo column;
			private int columnIndex;
			private bool ascending;

			/// <summary>
			/// Column index
			/// </summary>
			public int ColumnIndex
			{
				get { return this.columnIndex; }
			}

			/// <summary>
			/// true if ascending sort order, false on descending.
			/// </summary>
			public bool Ascending
			{
				get { return this.ascending; }
			}

			public FxMatrixComparer(FxClassPropertyInfo column, int columnIndex, bool ascending)
			{
				this.column = column;
				this.columnIndex = columnIndex;
				this.ascending = ascending;
			}

			public int Compare(object x, object y)
			{
				int retVal;
				FxListViewItem itemX = (FxListViewItem)x;
				FxListViewItem itemY = (FxListViewItem)y;
				if (column == null || !column.IsComparable)
				{
					retVal = string.Compare(itemX.SubItems[columnIndex].Text, itemY.SubItems[columnIndex].Text);
				}
				else
				{
					FxMatrixContentViewer.FxRowInformation rowX = (FxMatrixContentViewer.FxRowInformation)itemX.Tag;
					FxMatrixContentViewer.FxRowInformation rowY = (FxMatrixContentViewer.FxRowInformation)itemY.Tag;
					retVal = this.column.Compare(rowX.RowObject, rowY.RowObject);
				}

				if (!ascending)
					retVal = -retVal;

				return retVal;
			}
		}

		#endregion

		#region FxSearchWords

		/// <summary>
		/// Input-box object used by Search. The user edits Sentence; the Search command raises
		/// SearchClicked for the viewer to handle, and Close sets OK as the dialog result on each
		/// form showing this object, which closes the modal dialog.
		/// </summary>
		[FxClass(UIClass = true, Translate = false, CommandDock = DockStyle.Bottom)]
		internal class FxSearchWords : FxObject
		{
			private string sentence = string.Empty;

			[FxProperty(NoDB = true, EditInViewers = true, Length = 50, Label = "!strPropertyFxInputBoxTextLabel")]
			public string Sentence
			{
				get { return this.sentence; }
				set { this.sentence = value; }
			}

			[FxCommand(Caption="!strEnumFxMatrixCommandsSearchRow")]
			public void Search()
			{
				if (this.SearchClicked != null)
					SearchClicked(this, EventArgs.Empty);
			}
			public event System.EventHandler SearchClicked;

			[FxCommand(Caption="!strMethodSpvMonitorsManagementCloseCaption", LayoutAtEnd=true)]
			public void Close()
			{
				foreach (Control control in this.Viewers)
				{
					control.FindForm().DialogResult = DialogResult.OK;
				}
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Designer timer with a 1 ms interval that defers writing the control's selection to the
		/// matrix.
		/// </summary>
		private Timer tmrSelectionChanged;
		/// <summary>
		/// Created on first use to debounce column width recalculation; lastRecalculationRequest
		/// holds the time of the latest request.
		/// </summary>
		private Timer timer;
        private DateTime lastRecalculationRequest;
		private IFxMatrix currentMatrix;
		/// <summary>
		/// Rebuilt each time CurrentMatrix changes and disposed before it is replaced.
		/// </summary>
		private FxMatrixInformation matrixInformation;
		/// <summary>
		/// Created once, on the first matrix assignment, and docked below the list.
		/// </summary>
		private FxCommandPanelContentViewer commandPanel;

		public FxMatrixContentViewer()
		{
			InitializeComponent();
		}

		#endregion

		/// <summary>
		/// Undoes what CurrentMatrix set up: matrix events, group selection events, the matrix
		/// information's check handler and this viewer's registration on the matrix. Removing a
		/// newly created delegate works because delegates compare equal by target and method.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (currentMatrix != null)
				{
					currentMatrix.SelectedRowsChanged -= new EventHandler(Matrix_SelectedRowsChanged);
					currentMatrix.Refreshed -= new EventHandler(Matrix_Refreshed);
					currentMatrix.RowAdded -= new FxRecordUpdatedEventHandler(Matrix_RowAdded);
					currentMatrix.RowDeleted -= new FxRecordUpdatedEventHandler(Matrix_RowDeleted);
					currentMatrix.RowUpdated -= new FxRecordUpdatedEventHandler(Matrix_RowUpdated);
					currentMatrix.LockedViewerChanged -= new EventHandler(Matrix_LockedViewerChanged);
				}
				if (matrixInformation != null)
				{
					if (this.matrixInformation.GroupSelection != null)
					{
						IFxMatrix groupMatrix = this.matrixInformation.GroupSelection;
						groupMatrix.RowAdded -= new FxRecordUpdatedEventHandler(GroupAdded);
						groupMatrix.RowDeleted -= new FxRecordUpdatedEventHandler(GroupDeleted);
					}
					matrixInformation.Dispose();
					this.matrixInformation = null;
				}
				if (currentMatrix is FxObject && ((FxObject)currentMatrix).Viewers.Contains(this))
					((FxObject)currentMatrix).RemoveViewer(this);
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// At most one of the list and the tree exists at a time, because each Create method
		/// destroys the other. AddRow and the event handlers pick the control by checking which
		/// field is non-null.
		/// </summary>
		private FxListView lvwObjects;
		private FxTreeView tvwObjects;
		/// <summary>
		/// Holds group nodes taken off the tree while unchecked, so that ObjectCheckStateChanged
		/// can put them back.
		/// </summary>
		private FxTreeNodeCollection unselectedGroups;

		/// <summary>
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido de este método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tmrSelectionChanged = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// tmrSelectionChanged
			// 
			this.tmrSelectionChanged.Interval = 1;
			this.tmrSelectionChanged.Tick += new System.EventHandler(this.tmrSelectionChanged_Tick);
			// 
			// FxMatrixContentViewer
			// 
			this.Name = "FxMatrixContentViewer";
			this.Size = new System.Drawing.Size(256, 150);
			this.ResumeLayout(false);

		}
		#endregion

		#region Events

		/// <summary>
		/// The command panel gets its minimum height when its tile is visible and 0 otherwise. The
		/// list gets what remains above the separation strip, where OnPaint draws the item count.
		/// For example, a height of 300 with a 20-pixel strip and a 40-pixel panel leaves 240 for
		/// the list.
		/// </summary>
		protected override void OnResize(System.EventArgs e)
		{
			if (this.commandPanel != null)
				this.commandPanel.Height = this.commandPanel.TileVisible ? this.commandPanel.MinHeight : 0;
			if (this.lvwObjects != null &&
				this.Height > 0)
				lvwObjects.Height = this.Height - FxViewer.Separation.Height - (this.commandPanel != null ? this.commandPanel.Height : 0);

			base.OnResize(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The count is drawn only while the vertical scrollbar is shown, in 7-point white text
			// just inside the bottom strip.
			if (this.lvwObjects != null && this.lvwObjects.VScrollVisible)
			{
				int itemCount = this.lvwObjects.Items.Count;
				using (Font font = new Font(this.Font.FontFamily, 7.0f))
                {
					e.Graphics.DrawString(itemCount + " " + FxFramework.Framework.Translator.GetLocalizedString("!strTextItemsNumber") , font, Brushes.White, new Point(0, this.Height - (FxViewer.Separation.Height + 2)));
                }
			}
			base.OnPaint(e);
		}

		#region ListView

		#region Create & destroy

		/// <summary>
		/// Does nothing when a list already exists. Otherwise it removes the tree, builds a
		/// single-select details list and wires its events. DestroyListView must remove the same
		/// handlers.
		/// </summary>
		private void CreateListView()
		{
			if (lvwObjects == null)
			{
				// Destroy treeView if existent
				this.DestroyTreeView();

				// Create listView
				lvwObjects = new FxListView();

				lvwObjects.AllowColumnReorder = true;
				lvwObjects.Dock = DockStyle.Top;
				lvwObjects.FullRowSelect = true;
				// Selection stays visible when the list loses focus only if the matrix asks for
				// ShowSelection.
				lvwObjects.HideSelection = this.currentMatrix == null || !this.currentMatrix.ShowSelection;
				lvwObjects.Location = new Point(0, 0);
				lvwObjects.MultiSelect = false;
				lvwObjects.Name = "lvwObjects";
				lvwObjects.Size = new Size(160, 150);
				lvwObjects.TabIndex = 2;
				lvwObjects.View = View.Details;

				lvwObjects.DoubleClick += new EventHandler(Objects_DoubleClick);
				lvwObjects.ColumnClick += new ColumnClickEventHandler(lvwObjects_ColumnClick);
				lvwObjects.ColumnPositionChanged += new EventHandler(lvwObjects_ColumnPositionChanged);
				lvwObjects.ColumnWidthResized += new FxListViewEventHandler(lvwObjects_ColumnWidthResized);
				lvwObjects.SelectedIndexChanged += new EventHandler(Objects_Click);
				lvwObjects.SizeChanged += new System.EventHandler(lvwObjects_SizeChanged);
				lvwObjects.ItemCheck += new ItemCheckEventHandler(lvwObjects_ItemCheck);
				lvwObjects.MouseMove += new MouseEventHandler(lvwObjects_MouseMove);
				lvwObjects.MouseLeave += new EventHandler(lvwObjects_MouseLeave);
				lvwObjects.CancelItemCheck += new CancelEventHandler(lvwObjects_CancelItemCheck);
                // Adding or removing items repaints the item count strip.
                lvwObjects.Items.AddItem += new EventHandler(Items_NumberChanged);
                lvwObjects.Items.RemoveItem += new EventHandler(Items_NumberChanged);

				// ImageIndex values produced by GetParams index into these icon lists.
				lvwObjects.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
				lvwObjects.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;

				this.Controls.Add(lvwObjects);
			}
		}


        /// <summary>
        /// Invalidates the records number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Items_NumberChanged(object sender, EventArgs e)
        {
            // Only the bottom strip where the count is painted is invalidated.
            this.Invalidate(new Rectangle(0, this.Height - FxViewer.Separation.Height, this.Width, FxViewer.Separation.Height));
        }

        /// <summary>
        /// Destroy a list view.
        /// </summary>
        private void DestroyListView()
		{
			// Removes the same handlers that CreateListView added, then disposes the list.
			if (lvwObjects != null)
			{
				// Remove handles
				lvwObjects.MouseMove -= new MouseEventHandler(lvwObjects_MouseMove);
				lvwObjects.MouseLeave -= new EventHandler(lvwObjects_MouseLeave);
				lvwObjects.ItemCheck -= new ItemCheckEventHandler(lvwObjects_ItemCheck);
				lvwObjects.SizeChanged -= new System.EventHandler(lvwObjects_SizeChanged);
				lvwObjects.ColumnPositionChanged -= new EventHandler(lvwObjects_ColumnPositionChanged);
				lvwObjects.ColumnWidthResized -= new FxListViewEventHandler(lvwObjects_ColumnWidthResized);
				lvwObjects.SelectedIndexChanged -= new EventHandler(Objects_Click);
				lvwObjects.ColumnClick -= new ColumnClickEventHandler(lvwObjects_ColumnClick);
				lvwObjects.DoubleClick -= new EventHandler(Objects_DoubleClick);
				lvwObjects.CancelItemCheck -= new CancelEventHandler(lvwObjects_CancelItemCheck);
                lvwObjects.Items.AddItem -= new EventHandler(Items_NumberChanged);
                lvwObjects.Items.RemoveItem -= new EventHandler(Items_NumberChanged);

				// Dispose view
				lvwObjects.Dispose();
				lvwObjects = null;
			}
		}

		#endregion

		#region Refresh

		/// <summary>
		/// Rebuilds columns and then items. Checkboxes appear only for a simple selection in edit
		/// mode. Each column property except the referenced (parent) property gets a header, and a
		/// declared width is raised to at least 120, so a width of 80 gives 120. The selection
		/// property column is followed by an extra Description column with no property, which
		/// UpdateListViewRow fills with the row description. The saved column order and sort are
		/// then applied again.
		/// </summary>
		private void RefreshListView()
		{
			this.CreateListView();
			lvwObjects.SuspendLayout();

            // Clears columns as well as items.
            lvwObjects.Clear();
			lvwObjects.CheckBoxes = this.matrixInformation != null
                && this.matrixInformation.MatrixType == FxMatrixType.SimpleSelection
                && this.matrixInformation.EditMode;

			if (this.matrixInformation != null)
			{
				lvwObjects.View = this.matrixInformation.View;
				foreach (FxClientClassPropertyInfo detailProperty in this.matrixInformation.DetailProperties)
				{
					if (!detailProperty.Equals(this.matrixInformation.ReferencedProperty))
					{
						FxViewerColumnHeader columnHeader = new FxViewerColumnHeader();
						columnHeader.propertyInfo = detailProperty;
						columnHeader.localizableName = detailProperty.Label;
						columnHeader.Text = FxFramework.Framework.Translator.GetLocalizedString(columnHeader.localizableName);
						columnHeader.TextAlign = detailProperty.HorizontalAlignment;
						if (detailProperty.Width != -1)
						{
							columnHeader.Width = Math.Max(120, detailProperty.Width);
							columnHeader.IsSpecialWidth = false;
						}
						lvwObjects.Columns.Add(columnHeader);
						// Icon and list views use only one column, so the loop stops after the
						// first header and sizes it automatically.
						if(lvwObjects.View != View.Details)
						{
							columnHeader.Width = -1;
							columnHeader.IsSpecialWidth = true;
							break;
						}

						if (detailProperty.Equals(this.matrixInformation.SelectionProperty))
						{
							FxClassInfo baseClassInfo = FxFramework.Framework.Reflector.GetClassInfo(typeof(FxDBObject));
							FxClassPropertyInfo baseProperty = (FxClassPropertyInfo)baseClassInfo.PropertiesByName["Description"];

							FxViewerColumnHeader baseColumn = new FxViewerColumnHeader();
							baseColumn.localizableName = baseProperty.Label;
							baseColumn.Text = FxFramework.Framework.Translator.GetLocalizedString(baseColumn.localizableName);
							baseColumn.TextAlign = baseProperty.HorizontalAlignment;
							if (baseProperty.Width != -1)
							{
								baseColumn.Width = Math.Max(120, baseProperty.Width);
								baseColumn.IsSpecialWidth = false;
							}
							lvwObjects.Columns.Add(baseColumn);
						}
					}
				}
				// Each stored index is looked up in the current column collection and that column
				// is moved to the next slot, so later indices refer to positions after the earlier
				// moves.
				if (this.currentMatrix.ColumnOrder != null && this.currentMatrix.ColumnOrder.Count > 0)
				{
					int index = 0;
					foreach (int columnIndex in this.currentMatrix.ColumnOrder)
					{
						FxColumnHeader column = lvwObjects.Columns[columnIndex];
						lvwObjects.Columns.Remove(column);
						lvwObjects.Columns.Insert(index, column);
						index++;
					}

					// int.MaxValue means no sort is stored. The sort is restored only when a
					// column order is stored as well.
					if (this.currentMatrix.SortColumnIndex < int.MaxValue)
					{
						int columnIndex = this.currentMatrix.SortColumnIndex;
						columnIndex = Math.Abs(columnIndex);
						FxMatrixContentViewer.FxViewerColumnHeader column = (FxMatrixContentViewer.FxViewerColumnHeader)lvwObjects.Columns[columnIndex];
						lvwObjects.ListViewItemSorter = new FxMatrixComparer(column.propertyInfo, columnIndex, this.currentMatrix.SortIsAscending);
					}
				}
				this.RefreshListViewItems();
			}

			lvwObjects.ResumeLayout();
		}

		/// <summary>
		/// Reloads items while keeping the columns. For plain collections in details view, a column
		/// is marked Filtered when the collection filter has a condition on its property name. Rows
		/// are rebuilt through GetRows, and rows whose object declines ShowNode are skipped; rows
		/// with no object are still shown. Width recalculation is deferred when there are more than
		/// 1000 items, and the matrix's selection is then applied again.
		/// </summary>
		private void RefreshListViewItems()
		{
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

			lvwObjects.SuspendLayout();
			// Determine overflowing state for all columns
			if (this.matrixInformation.MatrixType == FxMatrixType.Collection && this.matrixInformation.View == View.Details &&
				this.matrixInformation.Collection != null)
			{
                foreach (FxViewerColumnHeader column in lvwObjects.Columns)
				{
					bool overflow = false;
					foreach (FxCondition condition in this.matrixInformation.Collection.Filter.Conditions)
					{
						if (condition.Property == column.propertyInfo.Property.Name)
						{
							overflow = true;
							break;
						}
					}
					column.Filtered = overflow;
				}
			}

			lvwObjects.Items.Clear();
			if (this.matrixInformation != null)
			{
				this.matrixInformation.GetRows();
				IComparer saveSorter = null;
				// The sorter is taken off while the batch is added and put back afterwards, so it
				// is not consulted for each added item.
				if (this.matrixInformation.Rows.Count > 0 &&
					lvwObjects.ListViewItemSorter != null)
				{
					saveSorter = lvwObjects.ListViewItemSorter;
					lvwObjects.ListViewItemSorter = null;
				}
				foreach (FxMatrixContentViewer.FxRowInformation row in this.matrixInformation.Rows)
				{
					if (row.RowObject == null || row.RowObject.ShowNode())
						this.AddRow(row);
				}
				if (saveSorter != null)
					lvwObjects.ListViewItemSorter = saveSorter;

                if (lvwObjects.Items.Count > 1000)
                {
                    this.AdjustListViewColumnWidths();
                }
                else
                {   
				    this.DoRecalculation();
                }
				this.Matrix_SelectedRowsChanged(this.currentMatrix, EventArgs.Empty);
			}
			lvwObjects.ResumeLayout();
            Cursor.Current = oldCursor;
		}

        /// <summary>
        /// Debounce: each call stamps the request time and starts a 50 ms timer, and timer_Tick
        /// recalculates only once 500 ms have passed since the latest request. For example,
        /// requests at 0 and 300 ms lead to one recalculation on the first tick after 800 ms.
        /// </summary>
        private void AdjustListViewColumnWidths()
        {
            if (this.timer == null)
            {
            	this.timer = new Timer();
            	this.timer.Tick += new EventHandler(timer_Tick);
            	this.timer.Interval = 50;
            }
            this.lastRecalculationRequest = DateTime.Now;
            this.timer.Enabled = true;
            this.timer.Start();
        }

		/// <summary>
		/// Stops the timer once the control is disposing, so no recalculation touches a dead list.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			TimeSpan elapsed = DateTime.Now - this.lastRecalculationRequest;
			if (this.IsDisposed || this.Disposing)
			{
                this.timer.Enabled = false;
				return;
			}
			if (elapsed.TotalMilliseconds > 500.0 && this.timer.Enabled)
			{        
                // MaxValue makes the elapsed time negative until a new request arrives, so later
                // ticks do nothing.
                this.lastRecalculationRequest = DateTime.MaxValue;
                this.timer.Enabled = false;
				if (!this.IsDisposed && !this.Disposing)
				{ 
					this.DoRecalculation();
				}
			}
		}

		/// <summary>
		/// Auto-sizes, in details view only, the columns marked special and the columns never sized
		/// that have no declared property width. Each such column gets a temporary cap: 400, or for
		/// the last column when every column is auto-sized, the width left over if that is larger.
		/// Its width is then set to -1 to fit the content, or -2 to fit the header when the list is
		/// empty, and the cap is removed afterwards.
		/// </summary>
		private void DoRecalculation()
		{
			if (lvwObjects != null &&
				lvwObjects.View == View.Details)
			{
				int availableWidth = 0;
				// Counts only auto-sized columns, starting at 1, so it reaches the column count
				// only when every column is auto-sized.
				int colCount = 1;
				foreach (FxViewerColumnHeader columnHeader in lvwObjects.Columns)
				{
					if ((columnHeader.WidthIsInitialized && columnHeader.IsSpecialWidth) ||
						(!columnHeader.WidthIsInitialized && 
						  (columnHeader.propertyInfo == null ||
						   columnHeader.propertyInfo.Width == -1)
						)
					   )
					{
						// Example: three auto columns in a 900-pixel list whose first two end up
						// 200 and 250 wide; the third is capped at max(400, 450) = 450.
						if (colCount == lvwObjects.Columns.Count && lvwObjects.Width > availableWidth)
							columnHeader.MaxWidth = Math.Max(400, lvwObjects.Width - availableWidth);
						else
							columnHeader.MaxWidth = 400;
						columnHeader.Width = lvwObjects.Items.Count > 0 ? -1 : -2;
						columnHeader.IsSpecialWidth = true;
						columnHeader.MaxWidth = 0;
						// Adds up only the widths of auto-sized columns.
						availableWidth += columnHeader.Width;
						colCount++;
					}
				}
                this.Items_NumberChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Rows

		/// <summary>
		/// Links row and item both ways before filling the item, because UpdateListViewRow reads
		/// the row from Tag and the row's Checked setter writes to Item.
		/// </summary>
		private void AddListViewRow(FxMatrixContentViewer.FxRowInformation row)
		{
			lvwObjects.SuspendLayout();
			FxListViewItem item = new FxListViewItem();
			row.Item = item;
			item.Tag = row;
			item.UseItemStyleForSubItems = true;
			this.UpdateListViewRow(item);
			lvwObjects.Items.Add(item);
			lvwObjects.ResumeLayout();
		}

		/// <summary>
		/// Icon and list views of DB objects only set the item text. Otherwise there is one
		/// sub-item per column: the description for the Description column, the row text for the
		/// selection property column, and the formatted property value for the others. Existing
		/// sub-items are overwritten, with null shown as empty, so the same method serves new and
		/// updated items.
		/// </summary>
		private void UpdateListViewRow(FxListViewItem item)
		{
			FxMatrixContentViewer.FxRowInformation row = (FxMatrixContentViewer.FxRowInformation)item.Tag;
			string text = "";
			string description = "";
			int iconIndex = 0;
			row.GetParams(ref text, ref description, ref iconIndex);
			if (lvwObjects.View != View.Details && this.currentMatrix.BaseType.IsSubclassOf(typeof(FxDBObject)))
			{
				item.Text = text;
			}
			else
			{
				for (int index = 0; index < lvwObjects.Columns.Count; index++)
				{
					FxViewerColumnHeader column = (FxViewerColumnHeader)lvwObjects.Columns[index];
					FxClassPropertyInfo property = column.propertyInfo;
					string value;
					if (property == null)
						value = description;
					else if (property.Equals(this.matrixInformation.SelectionProperty))
						value = text;
					else
						value = row.GetDetailValue(property);

					if (item.SubItems.Count > index)
						item.SubItems[index].Text = value != null ? value : string.Empty;
					else
						item.SubItems.Add(value);
				}
			}
			item.ImageIndex = iconIndex;
			item.Checked = row.Checked;
		}

		#endregion

		#region ListView events

		/// <summary>
		/// In icon and list views, the single column is fitted to its content again after every
		/// resize.
		/// </summary>
		private void lvwObjects_SizeChanged(object sender, EventArgs e)
		{
			if (lvwObjects.View != View.Details && lvwObjects.Columns.Count > 0)
			{
				lvwObjects.Columns[0].Width = -1;
				((FxViewerColumnHeader)lvwObjects.Columns[0]).IsSpecialWidth = true;
			}
		}

		/// <summary>
		/// Acts only when the new value differs from the row, so writes made by the row's own
		/// Checked setter do not repeat the work. It updates the row state, tells the collection
		/// the object's check state, and adds 1 to the new-object count on check and subtracts 1 on
		/// uncheck.
		/// </summary>
		private void lvwObjects_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			FxListViewItem item = lvwObjects.Items[e.Index];
			FxRowInformation row = (FxRowInformation)item.Tag;
			if (row.Checked != e.NewValue)
			{
				row.Checked = e.NewValue;
				FxObject identityObject = row.IdentityObjectReference.GetObject();
				this.matrixInformation.Collection.SetObjectCheckState(identityObject, row.Checked);
				this.matrixInformation.Collection.NewObjectCount += row.Checked == CheckState.Checked ? 1 : -1;
			}
		}

		/// <summary>
		/// When the matrix asks for hover notifications, the hovered row's full object is loaded,
		/// which clears its cached display values, and published as MouseOverRow; empty space
		/// publishes null.
		/// </summary>
		private void lvwObjects_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.currentMatrix != null && this.currentMatrix.NotifyOnMouseOver)
			{
				FxListViewItem item = lvwObjects.GetItemAt(e.X, e.Y);
				if (item != null)
				{
					FxRowInformation row = (FxRowInformation)item.Tag;
					row.RowObject = row.RowObject.GetFullObject();
					this.currentMatrix.MouseOverRow = row.RowObject;
				}
				else
				{
					this.currentMatrix.MouseOverRow = null;
				}
			}
		}

		/// <summary>
		/// Leaving the list clears the hover row as well.
		/// </summary>
		private void lvwObjects_MouseLeave(object sender, EventArgs e)
		{
			if (this.currentMatrix != null && this.currentMatrix.NotifyOnMouseOver)
				this.currentMatrix.MouseOverRow = null;
		}

		/// <summary>
		/// Clicking the column already sorted reverses the direction, and any other column starts
		/// ascending. The choice is saved on the matrix so RefreshListView can restore it.
		/// </summary>
		private void lvwObjects_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			bool ascending = true;
			int columnIndex = e.Column;
			FxMatrixComparer comparer = lvwObjects.ListViewItemSorter as FxMatrixComparer;
			if (comparer != null && columnIndex == comparer.ColumnIndex)
				ascending = !comparer.Ascending;
			FxViewerColumnHeader column = (FxViewerColumnHeader)lvwObjects.Columns[columnIndex];
			lvwObjects.ListViewItemSorter = new FxMatrixComparer(column.propertyInfo, columnIndex, ascending);
			this.SaveColumnOrderAndDirection();
		}

		/// <summary>
		/// After a column is dragged, the order is saved and auto-sized columns are fitted to their
		/// content again.
		/// </summary>
		private void lvwObjects_ColumnPositionChanged(object sender, EventArgs e)
		{
			this.SaveColumnOrderAndDirection();
			foreach (FxViewerColumnHeader column in lvwObjects.Columns)
			{
				if (column.IsSpecialWidth)
					column.Width = -1;
			}
		}

		/// <summary>
		/// Indeterminate items, which come from Disable rows, cannot be toggled.
		/// </summary>
		private void lvwObjects_CancelItemCheck(object sender, CancelEventArgs e)
		{
			FxListViewItem item = sender as FxListViewItem;
			if (item.Checked == CheckState.Indeterminate)
				e.Cancel = true;
		}

		#endregion

		#region TreeView

		/// <summary>
		/// Does nothing when a tree already exists. Otherwise it removes the list, builds the tree
		/// with its own collection of hidden groups and wires AfterCheck; DestroyTreeView removes
		/// that handler.
		/// </summary>
		private void CreateTreeView()
		{
			if (tvwObjects == null)
			{
				// Destroy listView if existent
				this.DestroyListView();

				// Create treeView
				tvwObjects = new FxTreeView();
				unselectedGroups = new FxTreeNodeCollection();

				tvwObjects.Dock = DockStyle.Fill;
				tvwObjects.HideSelection = this.currentMatrix == null || !this.currentMatrix.ShowSelection;
				tvwObjects.ImageIndex = -1;
				tvwObjects.Name = "tvwObjects";
				tvwObjects.SelectedImageIndex = -1;
				tvwObjects.AfterCheck += new FxTreeViewEventHandler(tvwObjects_AfterCheck);
				tvwObjects.ImageList = ((FxClientReflector)FxFramework.Framework.Reflector).SmallIcons;
				tvwObjects.ShowLines = false;
				tvwObjects.ShowRootLines = false;

				this.Controls.Add(tvwObjects);
			}
		}

		private void DestroyTreeView()
		{
			if (tvwObjects != null)
			{
				tvwObjects.AfterCheck -= new FxTreeViewEventHandler(tvwObjects_AfterCheck);
				tvwObjects.Dispose();
				tvwObjects = null;
				unselectedGroups.Clear();
				unselectedGroups = null;
			}
		}

		/// <summary>
		/// The tree is used only for complex selections, and it shows checkboxes only in edit mode.
		/// </summary>
		private void RefreshTreeView()
		{
			this.CreateTreeView();
			tvwObjects.SuspendLayout();
			tvwObjects.Nodes.Clear();
			tvwObjects.CheckBoxes = this.matrixInformation != null && this.matrixInformation.EditMode;
			if (this.matrixInformation != null)
				this.RefreshTreeViewItems();
			tvwObjects.ResumeLayout();
		}

		/// <summary>
		/// Group rows are added before member rows, because AddTreeViewRow puts a member under its
		/// group's node, which must already exist.
		/// </summary>
		private void RefreshTreeViewItems()
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			tvwObjects.SuspendLayout();
			tvwObjects.Nodes.Clear();
			if (this.matrixInformation != null)
			{
				this.matrixInformation.GetRows();
				foreach (FxRowInformation groupRow in this.matrixInformation.Groups)
					this.AddRow(groupRow);
				foreach (FxRowInformation row in this.matrixInformation.Rows)
					this.AddRow(row);
				this.Matrix_SelectedRowsChanged(this.currentMatrix, EventArgs.Empty);
			}
			tvwObjects.ResumeLayout();
			Cursor.Current = oldCursor;
		}

		/// <summary>
		/// A member goes under its group node. A top-level group of a complex selection that is not
		/// Checked goes into the hidden group collection, and any other row goes to the root.
		/// </summary>
		private void AddTreeViewRow(FxMatrixContentViewer.FxRowInformation row)
		{
			FxTreeNodeCollection parentNodes;
			if (row.GroupRow != null)
			{
				parentNodes = ((FxTreeNode)row.GroupRow.Item).Nodes;
				// The group's check state copies its first child, and later changes from Unchecked
				// to Checked when a checked child is added. For children Unchecked then Checked,
				// the group ends Checked. The count is read before this node is added.
				if (parentNodes.Count == 0)
					row.GroupRow.Checked = row.Checked;
				else if (row.GroupRow.Checked == CheckState.Unchecked && row.Checked == CheckState.Checked)
					row.GroupRow.Checked = CheckState.Checked;
			}
			else if (this.matrixInformation.MatrixType == FxMatrixType.ComplexSelection && row.Checked != CheckState.Checked)
			{
				parentNodes = unselectedGroups;
			}
			else
			{
				parentNodes = tvwObjects.Nodes;
			}

			tvwObjects.SuspendLayout();
			FxTreeNode node = new FxTreeNode();
			row.Item = node;
			node.Tag = row;
			this.UpdateTreeViewRow(node);
			parentNodes.Add(node);
			tvwObjects.ResumeLayout();
		}

		/// <summary>
		/// Tree counterpart of UpdateListViewRow: text, icon and check state only, with no
		/// description.
		/// </summary>
		private void UpdateTreeViewRow(FxTreeNode node)
		{
			FxRowInformation row = (FxRowInformation)node.Tag;
			string text = "";
			string description = "";
			int iconIndex = 0;
			row.GetParams(ref text, ref description, ref iconIndex);
			node.Text = text;
			node.ImageIndex = iconIndex;
			node.Checked = row.Checked;
		}

		/// <summary>
		/// Same rule as the list's ItemCheck: only a real change updates the row, the collection's
		/// check state and the new-object count.
		/// </summary>
		private void tvwObjects_AfterCheck(object sender, FxTreeViewEventArgs e)
		{
			FxTreeNode node = e.Node;
			FxRowInformation row = (FxRowInformation)e.Node.Tag;
			if (row.Checked != node.Checked)
			{
				row.Checked = node.Checked;
				FxObject identityObject = row.IdentityObjectReference.GetObject();
				this.matrixInformation.Collection.SetObjectCheckState(identityObject, row.Checked);
				this.matrixInformation.Collection.NewObjectCount += node.Checked == CheckState.Checked ? 1 : -1;
			}
		}

		#endregion

		/// <summary>
		/// Double-click runs the matrix's default action unless the viewer style is the enum's
		/// default value.
		/// </summary>
		private void Objects_DoubleClick(object sender, EventArgs e)
		{
			if (this.ViewerStyle != default(FxViewerStyle))
				this.currentMatrix.DefaultAction();
		}

		/// <summary>
		/// The list takes precedence whenever it exists; otherwise the row goes to the tree.
		/// </summary>
		private void AddRow(FxMatrixContentViewer.FxRowInformation row)
		{
			if (lvwObjects != null)
				this.AddListViewRow(row);
			else
				this.AddTreeViewRow(row);
		}

		/// <summary>
		/// Reacts to check-state changes raised by the collection or the group selection. A known
		/// group node moves between the tree and the hidden collection, and its children follow its
		/// check state. An unknown object in a complex edit-mode matrix is treated as a new group:
		/// its row and its queried members are built and shown, and the handler runs again. In
		/// other cases the list item with that identity takes the new check state.
		/// </summary>
		private void ObjectCheckStateChanged(object sender, FxCollection.FxObjectCheckStateChangedEventArgs args)
		{
			FxRowInformation groupRow = (FxRowInformation)this.matrixInformation.GroupsByIdentity[args.Object];
			if (groupRow != null)
			{
				FxTreeNode groupNode = (FxTreeNode)groupRow.Item;
				if (args.CheckState == CheckState.Checked)
				{
					// Only a hidden group is moved back; a group already in the tree is left as it
					// is.
					if (unselectedGroups.Contains(groupNode))
					{
						unselectedGroups.Remove(groupNode);
						tvwObjects.Nodes.Add(groupNode);
						groupNode.Checked = CheckState.Checked;
						foreach (FxTreeNode childNode in groupNode.Nodes)
							childNode.Checked = CheckState.Checked;
					}
				}
				else if (tvwObjects.Nodes.Contains(groupNode))
				{
					foreach (FxTreeNode childNode in groupNode.Nodes)
						childNode.Checked = CheckState.Unchecked;
					groupNode.Checked = CheckState.Unchecked;
					tvwObjects.Nodes.Remove(groupNode);
					unselectedGroups.Add(groupNode);
				}
			}
			else if (this.matrixInformation.MatrixType == FxMatrixType.ComplexSelection && this.matrixInformation.EditMode)
			{
				// Search for the reference to the selection group
				FxObject refObject = null;
				FxDataRowState state = FxDataRowState.Unchanged;
				// No reference object means the group is new, so it starts Detached and is shown
				// unchecked.
				refObject = this.matrixInformation.GroupSelection.SearchObject(this.matrixInformation.GroupSelection.PropertyInfo.SelectionProperty.Property.Name, FxOperator.EqualsOperator, args.Object);
				if (refObject == null)
					state = FxDataRowState.Detached;

				FxRowInformation newGroupRow = new FxRowInformation(refObject, args.Object as FxDBObject, null, state);
				this.matrixInformation.GroupsByIdentity.Add(newGroupRow.IdentityObjectReference, newGroupRow);
				this.matrixInformation.Groups.Add(newGroupRow);
				this.AddRow(newGroupRow);

				ArrayList groupObjects = new ArrayList();
				FxCollection groupFilter = new FxCollection(this.matrixInformation.Collection.PropertyInfo.SelectionGroupProperty.DeclaringClassInfo.ClassType);
				groupFilter.AddCondition(this.matrixInformation.Collection.PropertyInfo.SelectionGroupProperty.FxPropertyAttribute.FieldName, FxOperator.EqualsOperator, args.Object);
				groupFilter.GetObjects();
				foreach (FxDBObject obj in groupFilter.Objects)
					groupObjects.Add(obj);

				foreach (FxDBObject selectedObject in groupObjects)
				{
					// Search for the reference to the object
					refObject = null;
					state = FxDataRowState.Unchanged;
					refObject = this.matrixInformation.Collection.SearchObject(this.matrixInformation.Collection.PropertyInfo.SelectionProperty.Property.Name, FxOperator.EqualsOperator, selectedObject);

					// If the reference isn't found create new and mark it as new
					if (refObject == null)
					{
						state = FxDataRowState.Detached;
						refObject = (FxObject)Activator.CreateInstance(this.matrixInformation.Collection.PropertyInfo.ReferencedClass.ClassType);
						this.matrixInformation.Collection.PropertyInfo.ReferencedProperty.SetValue(refObject, this.matrixInformation.Collection.Parent);
						this.matrixInformation.Collection.PropertyInfo.SelectionProperty.SetValue(refObject, selectedObject);
					}

					FxRowInformation parentRow = null;
					FxReference groupReference = (FxReference)this.matrixInformation.Collection.PropertyInfo.SelectionGroupProperty.GetValue(selectedObject);
					if (groupReference == null)
					{
						System.Diagnostics.Trace.WriteLine("Couldn't find object " + selectedObject);
						continue;
					}
					parentRow = (FxRowInformation)this.matrixInformation.GroupsByIdentity[groupReference];
					if (parentRow == null)
					{
						System.Diagnostics.Trace.WriteLine("Couldn't find group " + groupReference + " for selected object " + selectedObject + ". Ignoring object");
						continue;
					}

					FxRowInformation rowInfo = new FxRowInformation(refObject, selectedObject, parentRow, state);
					this.matrixInformation.RowsByIdentity.Add(rowInfo.IdentityObjectReference, rowInfo);
					this.matrixInformation.RowsByObject.Add(rowInfo.RowObjectReference, rowInfo);
					this.matrixInformation.Rows.Add(rowInfo);
					this.AddRow(rowInfo);
				}
				// The group is registered now, so this second call takes the first branch and
				// moves the group node if it was placed among the hidden groups.
				this.ObjectCheckStateChanged(sender, args);
			}
			else
			{
				foreach (FxListViewItem item in lvwObjects.Items)
				{
					FxRowInformation row = (FxRowInformation)item.Tag;
					if (row.IdentityObjectReference.Equals(args.Object))
					{
						item.Checked = args.CheckState;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Rereads header text from the stored label keys. For localizable properties it formats
		/// that column's cells again, then recalculates widths, deferred when there are more than
		/// 1000 items.
		/// </summary>
		public override void Translate()
		{
			if (lvwObjects != null)
			{
				foreach (FxViewerColumnHeader column in this.lvwObjects.Columns)
				{
					string text = FxFramework.Framework.Translator.GetLocalizedString(column.localizableName);
					column.Text = text;
					if (column.propertyInfo != null && column.propertyInfo.Localizable)
					{
						foreach (FxListViewItem item in this.lvwObjects.Items)
						{
							FxRowInformation row = (FxRowInformation)item.Tag;
							// column.Index is the sub-item slot that RefreshListView gave this
							// column.
							item.SubItems[column.Index].Text = column.propertyInfo.GetValueAsText(row.RowObject);
						}
					}
				}
                if (lvwObjects.Items.Count > 1000)
                {
                    this.AdjustListViewColumnWidths();
                }
                else
                {
				    this.DoRecalculation();
                }
			}
		}
		#endregion

		#endregion

		#region Auxiliary methods

		/// <summary>
		/// Fixed height only when the collection property declares one; otherwise the base style
		/// applies.
		/// </summary>
		public override FxHeightStyle HeightStyle
		{
			get
			{
				FxHeightStyle height = base.HeightStyle;
				if (this.matrixInformation != null && this.matrixInformation.CollectionHeight != -1)
					height = FxHeightStyle.FixedHeight;
				return height;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				FxWidthStyle width = base.WidthStyle;
				if (this.matrixInformation != null && this.matrixInformation.CollectionWidth != -1)
					width = FxWidthStyle.FixedWidth;
				return width;
			}
		}

		/// <summary>
		/// Starts from the default matrix height or the declared height, then adds the border, the
		/// gap between Height and ClientSize.Height. For example, a declared height of 200 with 4
		/// border pixels gives 204.
		/// </summary>
		public override int MinHeight
		{
			get
			{
				int retVal;
				Size size = FxViewer.MatrixSize;
				retVal = size.Height;
				if (this.matrixInformation != null && this.matrixInformation.CollectionHeight != -1)
					retVal = this.matrixInformation.CollectionHeight;
				retVal += this.Height - this.ClientSize.Height;
				return retVal;
			}
		}

		/// <summary>
		/// Width counterpart of MinHeight, using the declared collection width and the horizontal
		/// border.
		/// </summary>
		public override int MinWidth
		{
			get
			{
				int retVal;
				Size size = FxViewer.MatrixSize;
				retVal = size.Width;
				if (this.matrixInformation != null && this.matrixInformation.CollectionWidth != -1)
					retVal = this.matrixInformation.CollectionWidth;
				retVal += this.Width - this.ClientSize.Width;
				return retVal;
			}
		}

		public override FxViewerStyle ViewerStyle
		{
			get
			{
				return base.ViewerStyle;
			}
			set
			{
				base.ViewerStyle = value;
			}
		}

		/// <summary>
		/// Acts only on a change. It expects an IList whose first element is the matrix; an empty
		/// list or any other value sets CurrentMatrix to null.
		/// </summary>
		public override object Value
		{
			get
			{
				return base.Value;
			}
            set
            {
                if((this.Value == null) ? value != null : !this.Value.Equals(value))
                {
                    IList valueAsList = value as IList;
                    IFxMatrix matrix = null;
                    if (valueAsList != null && valueAsList.Count > 0)
                        matrix = valueAsList[0] as IFxMatrix;
                    this.CurrentMatrix = matrix;
                }
            }
		}

		/// <summary>
		/// The order matters. The old matrix is unhooked, using the old information's edit mode,
		/// then its selection is cleared and this viewer is unregistered. Next the viewer registers
		/// with the new matrix and sets up the command panel. The old information is disposed
		/// before the new one is built and events are hooked. Finally the tree is used for complex
		/// selections, the list otherwise, and the first row is auto-selected.
		/// </summary>
		private IFxMatrix CurrentMatrix
		{
			get { return this.currentMatrix; }
			set
			{
                if ((this.currentMatrix == null) ? value != null : !this.currentMatrix.Equals(value))
				{
					if (currentMatrix != null)
					{
						currentMatrix.SelectedRowsChanged -= new EventHandler(Matrix_SelectedRowsChanged);
						// Refresh and row events are hooked only outside edit mode, so they are
						// only unhooked then; matrixInformation still belongs to the old matrix at
						// this point.
						if (!this.matrixInformation.EditMode)   // Don't refresh in mode EDIT
						{
						    currentMatrix.Refreshed -= new EventHandler(Matrix_Refreshed);
						    currentMatrix.RowAdded -= new FxRecordUpdatedEventHandler(Matrix_RowAdded);
						    currentMatrix.RowDeleted -= new FxRecordUpdatedEventHandler(Matrix_RowDeleted);
						    currentMatrix.RowUpdated -= new FxRecordUpdatedEventHandler(Matrix_RowUpdated);
						    currentMatrix.LockedViewerChanged -= new EventHandler(Matrix_LockedViewerChanged);
						}
						// Clears the old matrix's selection so it keeps no rows chosen through
						// this viewer.
						this.currentMatrix.SelectedRows = null;
						if (currentMatrix is FxObject && ((FxObject)currentMatrix).Viewers.Contains(this))
							((FxObject)currentMatrix).RemoveViewer(this);
					}

					currentMatrix = value;
					// La colección conoce su visor (sus órdenes Exportar, Imprimir... lo usan)
					if (currentMatrix is FxObject)
						((FxObject)currentMatrix).AddViewer(this);

					// Botones de la sección de resultados: los comandos de la matriz (nuevo, editar, borrar...)
					if (this.commandPanel == null)
					{
						this.commandPanel = new FxCommandPanelContentViewer();
						this.commandPanel.Dock = DockStyle.Bottom;
						this.commandPanel.Value = new FxCommandPanel(true, String.Empty);
						// When the panel's layout changes, the list height is recalculated.
						this.commandPanel.LayoutRequired += delegate { this.OnResize(EventArgs.Empty); };
						this.Controls.Add(this.commandPanel);
					}
					((FxCommandPanel)this.commandPanel.Value).Objects = currentMatrix is FxObject ? new object[] { currentMatrix } : null;
					this.OnResize(EventArgs.Empty);

					if (matrixInformation != null)
					{
						if (!matrixInformation.EditMode && this.matrixInformation.GroupSelection != null)
						{
							IFxMatrix groupMatrix = this.matrixInformation.GroupSelection;
							groupMatrix.RowAdded -= new FxRecordUpdatedEventHandler(GroupAdded);
							groupMatrix.RowDeleted -= new FxRecordUpdatedEventHandler(GroupDeleted);
						}
						this.matrixInformation.Dispose();
						this.matrixInformation = null;
					}
					if (currentMatrix != null)
					{
						// The constructor attaches ObjectCheckStateChanged itself for selection
						// matrices.
						this.matrixInformation = new FxMatrixInformation(this.currentMatrix, new FxCollection.FxObjectCheckStateChangedEventHandler(ObjectCheckStateChanged));
						currentMatrix.SelectedRowsChanged += new EventHandler(Matrix_SelectedRowsChanged);
						if (!matrixInformation.EditMode)  // Don't refresh in mode EDIT
						{
							currentMatrix.Refreshed += new EventHandler(Matrix_Refreshed);
							currentMatrix.RowAdded += new FxRecordUpdatedEventHandler(Matrix_RowAdded);
							currentMatrix.RowDeleted += new FxRecordUpdatedEventHandler(Matrix_RowDeleted);
							currentMatrix.RowUpdated += new FxRecordUpdatedEventHandler(Matrix_RowUpdated);
							currentMatrix.LockedViewerChanged += new EventHandler(Matrix_LockedViewerChanged);
							if (this.matrixInformation.GroupSelection != null)
							{
								IFxMatrix groupMatrix = this.matrixInformation.GroupSelection;
								groupMatrix.RowAdded += new FxRecordUpdatedEventHandler(GroupAdded);
								groupMatrix.RowDeleted += new FxRecordUpdatedEventHandler(GroupDeleted);
							}
						}
					}


					// With no matrix, the list path runs and leaves an empty list with no columns.
					if (matrixInformation != null && matrixInformation.MatrixType == FxMatrixType.ComplexSelection)
					{
						this.RefreshTreeView();
					}
					else
					{
						this.RefreshListView();
					}
					this.CheckSelection();
				}
			}
		}

		/// <summary>
		/// Expects ColumnOrder to be an ArrayList. Each column's Index is stored in collection
		/// order, and the sort column and direction are stored when a sorter is set.
		/// </summary>
		private void SaveColumnOrderAndDirection()
		{
			ArrayList columnOrder = (ArrayList)currentMatrix.ColumnOrder;
			columnOrder.Clear();
            foreach (FxColumnHeader column in this.lvwObjects.Columns)
			{
				columnOrder.Add(column.Index);
			}
			if (this.lvwObjects.ListViewItemSorter != null)
            {
				this.currentMatrix.SortColumnIndex = (this.lvwObjects.ListViewItemSorter as FxMatrixComparer).ColumnIndex;
				this.currentMatrix.SortIsAscending = (this.lvwObjects.ListViewItemSorter as FxMatrixComparer).Ascending;
            }
		}

		/// <summary>
		/// Reloads the rows and keeps the columns and control.
		/// </summary>
		private void Matrix_Refreshed(object sender, EventArgs e)
		{
			if (matrixInformation.MatrixType == FxMatrixType.ComplexSelection)
			{
				this.RefreshTreeViewItems();
			}
			else
			{
				this.RefreshListViewItems();
			}
			this.CheckSelection();
		}

		/// <summary>
		/// Converts the added record to what the view needs: an instance of the base type, using an
		/// excerpt if needed, for details lists and non-DB types, or a DB object for icon views.
		/// For selection matrices, the selected object is fetched by Id from the selection
		/// property's value, and a complex selection finds or creates the group row. The row is
		/// added only if its identity is new, and then widths and selection are updated.
		/// </summary>
		private void Matrix_RowAdded(object sender, FxRecordUpdatedEventArgs e)
		{
			FxObject rowObject = e.GetUpdatedObject();
			if ((lvwObjects != null && matrixInformation.View == View.Details) || 
				!this.currentMatrix.BaseType.IsSubclassOf(typeof(FxDBObject))
				)
			{
				if (!this.currentMatrix.BaseType.IsAssignableFrom(rowObject.GetType()))
				{
					rowObject = e.Record.GetExcerpt(this.currentMatrix.BaseType);
				}
			}
			else if (!typeof(FxDBObject).IsAssignableFrom(rowObject.GetType()))
			{
				rowObject = e.Record.GetDBObject();
			}
			if (rowObject != null)
			{
				FxDBObject selectedObject = null;
				FxMatrixContentViewer.FxRowInformation groupRow = null;
				if (this.matrixInformation.MatrixType != FxMatrixType.Collection)
				{
					FxCollection filter = new FxCollection(matrixInformation.Collection.SelectedObjects.Filter.Type);
                    object selectionKey = matrixInformation.Collection.PropertyInfo.SelectionProperty.GetValue(rowObject);
					int key = -2;
					// Example: an FxReference with Key 42 gives 42 and the text "17" gives 17. A
					// value that fails to convert leaves -2, and the raw value is used in the Id
					// condition instead.
					try
					{
						if (selectionKey.GetType() == typeof(FxReference))
							key = ((FxReference)selectionKey).Key;
						else
							key = Convert.ToInt32(selectionKey);
					}
					catch
					{
						key = -2;
					}
					filter.AddCondition("Id", FxOperator.EqualsOperator, key == -2 ? selectionKey : key);
					// Complex selections load excerpts of the group property's declaring class, so
					// the group property can be read from the result.
					filter.GetExcerpts(this.matrixInformation.MatrixType == FxMatrixType.ComplexSelection
						? this.matrixInformation.Collection.PropertyInfo.SelectionGroupProperty.DeclaringClassInfo.ClassType
						: typeof(FxDBObject)
						);
					if (filter.Objects != null &&
						filter.Objects.Count > 0)
					{
						selectedObject = (FxDBObject)filter.Objects[0];

						// Si el FxCollection de selección de FxMatrix es el mismo que el shadow del autorecalc, 
						// al añadir lo anterior al shadow hará un descalificado de los hijos y eso hará que se elimine la relación
						// de DBObject seleccionado con el referenciaod anterior.
						if (matrixInformation.Collection != null && matrixInformation.Collection.SelectedObjects != null)
						    matrixInformation.Collection.SelectedObjects.RecordDeletedHandler(null, new FxRecordUpdatedEventArgs(selectedObject));

						if (this.matrixInformation.MatrixType == FxMatrixType.ComplexSelection)
						{
							FxReference groupReference = (FxReference)matrixInformation.Collection.PropertyInfo.SelectionGroupProperty.GetValue(selectedObject);
							groupRow = (FxRowInformation)matrixInformation.GroupsByIdentity[groupReference];
							if (groupRow == null)
							{
                                // A missing group gets a row without a reference object and is
                                // added straight to the tree.
                                FxDBObject groupObject = groupReference.GetDBObject();
								groupRow = new FxRowInformation(null, groupObject, null, FxDataRowState.Unchanged);
								matrixInformation.GroupsByIdentity.Add(groupRow.IdentityObjectReference, groupRow);
								matrixInformation.Groups.Add(groupRow);
								this.AddTreeViewRow(groupRow);
							}
						}
					}
				}

				// For plain collections selectedObject stays null, so the identity is the row
				// object itself.
				FxMatrixContentViewer.FxRowInformation rowInfo = new FxMatrixContentViewer.FxRowInformation(rowObject, selectedObject, groupRow, FxDataRowState.Unchanged);
				if (!this.matrixInformation.RowsByIdentity.ContainsKey(rowInfo.IdentityObjectReference))
				{
					this.matrixInformation.Rows.Add(rowInfo);
					this.matrixInformation.RowsByIdentity.Add(rowInfo.IdentityObjectReference, rowInfo);
					this.matrixInformation.RowsByObject.Add(rowInfo.RowObjectReference, rowInfo);
					this.AddRow(rowInfo);
                    // Width adjustment is requested only below 5000 items; larger lists skip it.
                    if (this.lvwObjects != null && lvwObjects.Items.Count < 5000)
                    {
                        AdjustListViewColumnWidths();
                    }
				    this.CheckSelection();
				}
			}
		}

		/// <summary>
		/// Finds the row by comparing the record with every key of the row-object table, then
		/// removes it from all three tables and from the control. In the list, a removed selected
		/// item hands the selection to the previous item, or to item 1 when it was first. With five
		/// items and the selected item 3 removed, item 2 becomes selected.
		/// </summary>
		private void Matrix_RowDeleted(object sender, FxRecordUpdatedEventArgs e)
		{
			FxRowInformation row = null;
			foreach (DictionaryEntry de in matrixInformation.RowsByObject)
			{
				if (e.Record.Equals(de.Key))
				{
					row = (FxRowInformation)de.Value;
					break;
				}
			}
			if (row != null)
			{
                FxDBObject selectedObject = row.SelectedObjectReference != null ? row.SelectedObjectReference.GetDBObject() : null;

				// Si el FxCollection de selección de FxMatrix es el mismo que el shadow del autorecalc, 
				// al añadir lo anterior al shadow hará un descalificado de los hijos y eso hará que se elimine la relación
				// de DBObject seleccionado con el referenciaod anterior.
				if (matrixInformation.Collection != null && matrixInformation.Collection.SelectedObjects != null && selectedObject != null)
                    matrixInformation.Collection.SelectedObjects.RecordDeletedHandler(null, new FxRecordUpdatedEventArgs(selectedObject));

				this.matrixInformation.RowsByIdentity.Remove(row.IdentityObjectReference);
				this.matrixInformation.RowsByObject.Remove(row.RowObjectReference);
				this.matrixInformation.Rows.Remove(row);
				if (lvwObjects != null)
				{
					FxListViewItem node = (FxListViewItem)row.Item;
					if (node.Selected && !lvwObjects.MultiSelect && lvwObjects.Items.Count > 1)
					{
						int index = Math.Min(node.Index, lvwObjects.Items.Count - 1);
						if (index > 0)
                            index--;
						else
							index = 1;
						lvwObjects.Items[index].Selected = true;
					}
					lvwObjects.Items.Remove(node);
                    if (lvwObjects.Items.Count < 5000)
                    {
                        AdjustListViewColumnWidths();
                    }
                    Objects_Click(lvwObjects, EventArgs.Empty);
				}
				else
				{
					FxTreeNode node = (FxTreeNode)row.Item;
					if (node.IsSelected)
					{
						// In the tree, the selection moves to the previous visible node, or to the
						// next one when there is none.
						FxTreeNode sibling = node.PrevVisibleNode;
						if (sibling == null)
							sibling = node.NextVisibleNode;
						tvwObjects.SelectedNode = sibling;
					}
					// Row nodes sit under their group node, so they are removed from that parent's
					// children.
					node.Parent.Nodes.Remove(node);
					Objects_Click(tvwObjects, EventArgs.Empty);
				}
				this.CheckSelection();
			}
		}

		/// <summary>
		/// Compares the updated object with the collection filter. A match that is not shown is
		/// added, a shown row that no longer matches is deleted, and a non-match that is not shown
		/// is ignored. Otherwise the row takes the new object and its item is refreshed. The
		/// selection tick then runs directly, so the matrix's selection holds the refreshed full
		/// object.
		/// </summary>
		private void Matrix_RowUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			FxRowInformation row = (FxRowInformation)matrixInformation.RowsByIdentity[e.Record];
			bool processed = false;
			FxObject newRow = e.GetUpdatedObject();
			if (matrixInformation.Collection != null)
			{
				bool filtered = matrixInformation.Collection.Filter.MatchesObject(newRow);
				bool exists = (row != null);
				if (filtered && !exists)
				{
					FxRecordUpdatedEventArgs addArgs = new FxRecordUpdatedEventArgs(FxDBOperation.Insertion, newRow);
					this.Matrix_RowAdded(sender, addArgs);
					processed = true;
				}
				else if (!filtered && exists)
				{
					FxRecordUpdatedEventArgs rmArgs = new FxRecordUpdatedEventArgs(e.Record);
					this.Matrix_RowDeleted(sender, rmArgs);
					processed = true;
				}
				else if (!filtered && !exists)
				{
					processed = true;
				}
			}
			if (!processed && row != null)
			{
				row.RowObject = newRow;
                if (lvwObjects != null)
				{
					FxListViewItem node = (FxListViewItem)row.Item;
					this.UpdateListViewRow(node);
                    if (lvwObjects.Items.Count < 5000)
                    {
                        AdjustListViewColumnWidths();
                    }
				}
				else
				{
					FxTreeNode node = (FxTreeNode)row.Item;
					this.UpdateTreeViewRow(node);
				}
				this.tmrSelectionChanged_Tick(tmrSelectionChanged, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Disables whichever control exists while the matrix locks its viewer, and writes Enabled
		/// only when it changes.
		/// </summary>
		private void Matrix_LockedViewerChanged(object sender, EventArgs e)
		{
			Control c;
			if (lvwObjects == null)
				c = tvwObjects;
			else
				c = lvwObjects;
			bool newEnabled = (this.currentMatrix != null && !this.currentMatrix.LockedViewer);
			if (c.Enabled != newEnabled)
				 c.Enabled = newEnabled;
		}

		/// <summary>
		/// When auto-select applies and the matrix has no selection, it selects the first list item
		/// or the first row's tree node and schedules the selection push. In the tree the first row
		/// is a member, not a group.
		/// </summary>
		private void CheckSelection()
		{
			if (this.matrixInformation != null && this.matrixInformation.AutoSelect)
			{
				if (this.currentMatrix.SelectedRows == null || this.currentMatrix.SelectedRows.Count <= 0)
				{
					if (this.matrixInformation.Rows.Count > 0)
					{
						if (this.lvwObjects != null && this.lvwObjects.Items != null && this.lvwObjects.Items.Count > 0)
						{
							this.lvwObjects.Items[0].Selected = true;
						}
						else if (this.tvwObjects != null)
						{
							FxRowInformation rowInfo = (FxRowInformation)this.matrixInformation.Rows[0];
							this.tvwObjects.SelectedNode = (FxTreeNode)rowInfo.Item;
						}
						Objects_Click(null, EventArgs.Empty);
					}
				}
			}
		}
        /// <summary>
        /// Applies the matrix's selection to the control, the reverse of the selection timer. The
        /// list deselects items whose row object is not selected, then selects items looked up by
        /// identity. The tree shows only the first selected row. Values are written only when they
        /// differ.
        /// </summary>
        private void Matrix_SelectedRowsChanged(object sender, EventArgs e)
        {
            IList selectedRows = ((IFxMatrix)sender).SelectedRows;
            bool hasTrace = FxFramework.Traces.TraceRowSelection;
            System.Diagnostics.Trace.WriteLineIf(hasTrace, this.GetType().Name + " " + this.GetHashCode().ToString() + " of " + ((IFxMatrix)sender).BaseType.Name + ": Selecting " + (selectedRows == null ? "null" : selectedRows.GetType().Name));
            if (lvwObjects != null)
            {
                lvwObjects.SuspendLayout();
                if (selectedRows == null || selectedRows.Count < 1)
                {
                    if (lvwObjects.SelectedItems.Count > 0)
                        lvwObjects.SelectedItems.Clear();
                }
                else
                {
                    // Goes backwards because deselecting an item removes it from SelectedItems.
                    for (int index = lvwObjects.SelectedItems.Count - 1; index >= 0; index--)
                    {
                        FxListViewItem selectedItem = lvwObjects.SelectedItems[index];
                        FxRowInformation rowInfo = (FxRowInformation)selectedItem.Tag;
                        if (!selectedRows.Contains(rowInfo.RowObject) && selectedItem.Selected)
                            selectedItem.Selected = false;
                    }

                    foreach (FxObject selectedRow in selectedRows)
                    {
                        FxRowInformation rowInfo = (FxRowInformation)matrixInformation.RowsByIdentity[selectedRow];
                        if (rowInfo != null)
                        {
                            FxListViewItem item = (FxListViewItem)rowInfo.Item;
                            if (!item.Selected)
                                item.Selected = true;
                        }
                    }
                }
                lvwObjects.ResumeLayout();
            }
            else if (tvwObjects != null)
            {
                tvwObjects.SuspendLayout();
                FxTreeNode selectedNode = null;
                if (selectedRows != null && selectedRows.Count > 0)
                {
                    FxObject firstSelectedRow = (FxObject)selectedRows[0];
                    FxRowInformation rowInfo = (FxRowInformation)matrixInformation.RowsByIdentity[firstSelectedRow];
                    if (rowInfo != null)
                    {
                        selectedNode = (FxTreeNode)rowInfo.Item;
                    }
                }
                if (tvwObjects.SelectedNode != selectedNode)
                {
                    tvwObjects.SelectedNode = selectedNode;
                }
                tvwObjects.ResumeLayout();
            }
        }
		/// <summary>
		/// Coalesces clicks: the first one sets pendingTimer and starts the 1 ms timer unless a
		/// tick is running, and later clicks before the tick are absorbed. A click during a tick is
		/// picked up by the finally block, which turns the timer on again.
		/// </summary>
		private void Objects_Click(object sender, EventArgs e)
		{
			if (! pendingTimer)
			{
				pendingTimer = true;
				if (! InTimer)
				{
					tmrSelectionChanged.Enabled = true;
				}
			}
		}

		/// <summary>
		/// pendingTimer records a selection push still to do; inTimerCount is 1 while a tick is
		/// running.
		/// </summary>
		private bool pendingTimer = false;
		private bool InTimer
		{
			get { return inTimerCount > 0; }
		}
		private int inTimerCount = 0;
        private FxSearchWords searchWords = null;
        /// <summary>
        /// Writes the control's selection to the matrix. Exchanging the guard to 1 makes nested
        /// calls return at once. Each selected row's object is replaced by its full object. When a
        /// full object can't be loaded and the viewer is visible, a deletion is emulated and a
        /// message shown. Exceptions are traced and rethrown only when the framework's trace
        /// settings ask for it, after the guard is released.
        /// </summary>
        private void tmrSelectionChanged_Tick(object sender, EventArgs e)
		{
			if (this.currentMatrix != null && this.currentMatrix.BaseType != null)
			{
				bool hasTrace = FxFramework.Traces.TraceRowSelection;
				System.Diagnostics.Trace.WriteLineIf(hasTrace, this.GetType().Name + " " + this.GetHashCode().ToString() + " of " + this.currentMatrix.BaseType.Name + ": Entering timer");
			}

			// Exchange returns the previous value; 0 means no tick was running.
			int oldValue = System.Threading.Interlocked.Exchange(ref inTimerCount, 1);
			Exception deferredException = null;
			if (oldValue == 0)
			{
				try
				{
					// Cleared before the work, so a click during this tick schedules another one.
					pendingTimer = false;
					tmrSelectionChanged.Enabled = false;
					if (matrixInformation != null)
					{
						ArrayList selection = new ArrayList();
						if (lvwObjects != null)
						{
							foreach (FxListViewItem item in lvwObjects.SelectedItems)
							{
								FxRowInformation rowInfo = (FxRowInformation)item.Tag;
								FxObject rowObject = rowInfo.RowObject;
								FxObject completeObject = rowObject.GetFullObject();
								if (completeObject != null)
								{
									rowInfo.RowObject = completeObject;
									selection.Add(completeObject);
								}
								else if (this.Visible)
								{
									// The break stops at the first missing object, so the matrix
									// receives only the objects collected before it.
									System.Diagnostics.Trace.WriteLine("Emulating object deletion because it can't be found in database");
									FxFramework.Client.ObjectChanged(new FxDBUpdatedEventData(new FxRecordUpdatedEventArgs(rowObject)));
									FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorObjectDeleted", "!strMessageBoxTitleError", MessageBoxIcon.Asterisk, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
									break;
								}
							}
						}
						else
						{
							if (tvwObjects.SelectedNode != null)
							{
								FxTreeNode item = tvwObjects.SelectedNode;
								FxRowInformation rowInfo = (FxRowInformation)item.Tag;
								rowInfo.RowObject = rowInfo.RowObject.GetFullObject();
								selection.Add(rowInfo.RowObject);
							}
						}
						currentMatrix.SelectedRows = selection;
					}
					this.CheckSelection();
				}
				catch (Exception ex)
				{
					deferredException = ex;
					System.Diagnostics.Trace.WriteLine("Error in selection timer: " + ex.Message);
				}
				finally
				{
					if (this.currentMatrix != null && this.currentMatrix.BaseType != null)
					{
						bool hasTrace = FxFramework.Traces.TraceRowSelection;
						System.Diagnostics.Trace.WriteLineIf(hasTrace, this.GetType().Name + " " + this.GetHashCode().ToString() + " of " + (this.currentMatrix == null ? "null" : this.currentMatrix.BaseType.Name) + ": Leaving timer");
					}
					// Turns the timer on again if clicks arrived during this tick, then releases
					// the guard.
					tmrSelectionChanged.Enabled = this.pendingTimer;
					System.Threading.Interlocked.Exchange(ref this.inTimerCount, 0);
				}
				// The rethrow comes after the guard is released, so later ticks still run.
				if (deferredException != null && FxFramework.Traces.SaveUnhandledExceptionAsEvent)
					throw deferredException;
			}
		}

		/// <summary>
		/// Works only with the list; with the tree nothing is printed.
		/// </summary>
		public void Print()
		{
			if(this.lvwObjects != null)
			{
				FxPrintExportList list = new FxPrintExportList(this.lvwObjects, this.TopLevelControl);
				list.Print();
			}
		}

		/// <summary>
		/// Shows the search input box as a modal dialog and handles each Search click until it
		/// closes. HideSelection stays off afterwards. The form is disposed in the finally block,
		/// and the handler and the search object are released.
		/// </summary>
		public void Search()
		{
            if (this.lvwObjects != null)
			{
				// If the .lvwObjects has no rows selected and option HideSelection is on, 
				// the search will not find anything. Don`t know why, but if we deactivate 
				// the HideSelection option until the process finishes, everything goes well.
                if (this.lvwObjects.HideSelection)
                    this.lvwObjects.HideSelection = false;

				this.searchWords = new FxSearchWords();
				this.searchWords.SearchClicked += new EventHandler(searchWords_SearchClicked);

				IFxForm searchWordsForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.InputBox, new object[] { this.searchWords }, null, false);
                try
                {
                    searchWordsForm.ShowDialog();
                }
                finally
                {
                    if (searchWordsForm != null)
					{
                        ((IDisposable)searchWordsForm).Dispose();
					}
                }

				if (this.searchWords != null)
					this.searchWords.SearchClicked -= new EventHandler(searchWords_SearchClicked);
				this.searchWords = null;
			}
		}

		/// <summary>
		/// Find-next over the item text, case-insensitive. The first match is recorded, and once
		/// the currently selected match is passed, the next match is chosen. With matches at items
		/// 2, 5 and 8 and item 5 selected, item 8 is chosen; with 8 selected, the search wraps to
		/// 2. With no selection the first match is chosen, and an empty sentence matches every
		/// item.
		/// </summary>
		private void searchWords_SearchClicked(object sender, EventArgs e)
		{
			if (this.lvwObjects != null && this.searchWords != null)
			{
				FxListViewItem firstItem = null;
				FxListViewItem afterSelectedItem = null;
				bool lookForAfterSelected = (this.lvwObjects.SelectedItems.Count <= 0);

				foreach (FxListViewItem lvItem in this.lvwObjects.Items)
				{
					if (lvItem.Text.ToLower().Contains(this.searchWords.Sentence.ToLower()))
					{
						if (firstItem == null)
						{
							firstItem = lvItem;
						}
						if (lookForAfterSelected)
						{
							afterSelectedItem = lvItem;
							break;
						}
						if (this.lvwObjects.SelectedItems.Count > 0 && this.lvwObjects.SelectedItems[0] == lvItem)
							lookForAfterSelected = true;
					}
				}
				// When the only match is the selected item, nothing changes.
				if (firstItem != null &&
					this.lvwObjects.SelectedItems.Count > 0 && this.lvwObjects.SelectedItems[0] == firstItem)
					firstItem = null;
				if (afterSelectedItem != null || firstItem != null)
				{
					if (lvwObjects.SelectedItems.Count > 0)
					{
						foreach (FxListViewItem lvItem in this.lvwObjects.Items)
						{
							lvItem.Selected = false;
						}
					}
					if (afterSelectedItem != null)
						afterSelectedItem.Selected = true;
					else
						firstItem.Selected = true;
				}
			}
		}

		/// <summary>
		/// Works only with the list, like Print.
		/// </summary>
		public void Export()
		{
			if (this.lvwObjects != null)
			{
                FxPrintExportList list = new FxPrintExportList(this.lvwObjects, this.TopLevelControl);
				list.Export();
			}
		}

		/// <summary>
		/// Sets every list item's checkbox to Checked; SelectNone below sets them to Unchecked.
		/// Neither affects the tree.
		/// </summary>
		public void SelectAll()
		{
			if (lvwObjects != null && lvwObjects.Items.Count > 0)
			{
				foreach (FxListViewItem item in lvwObjects.Items)
					item.Checked = CheckState.Checked;
			}
		}

		public void SelectNone()
		{
			if (lvwObjects != null && lvwObjects.Items.Count > 0)
			{
				foreach (FxListViewItem item in lvwObjects.Items)
					item.Checked = CheckState.Unchecked;
			}
		}

		/// <summary>
		/// After the base changes are applied, Added rows insert their reference object as a child
		/// of the collection's parent and Deleted rows delete theirs. Unchanged, Detached and all
		/// other states are skipped.
		/// </summary>
		public override void ApplyChanges()
		{
			base.ApplyChanges();
			foreach (FxMatrixContentViewer.FxRowInformation rowInfo in this.matrixInformation.Rows)
			{
				if (rowInfo.RowState != FxDataRowState.Unchanged && rowInfo.RowState != FxDataRowState.Detached)
				{
					if (rowInfo.RowState == FxDataRowState.Added)
					{
						matrixInformation.Collection.Parent.InsertChildObject(rowInfo.RowObject);
					}
					else if (rowInfo.RowState == FxDataRowState.Deleted)
					{
						matrixInformation.Collection.Parent.DeleteChildObject(rowInfo.RowObject);
					}
				}
			}
		}

		/// <summary>
		/// A reference record was added to the group selection. Its group is read from the
		/// selection property. When the group has no row, or its row has no reference object, the
		/// insert is forwarded to the group selection and its selected objects. Then a new group
		/// row is shown, or the reference object is attached to the existing row.
		/// </summary>
		private void GroupAdded(object sender, FxRecordUpdatedEventArgs e)
		{
			FxObject groupObject = e.Record.GetFullObject();
            FxReference selectedObjectReference = (FxReference)matrixInformation.GroupSelection.PropertyInfo.SelectionProperty.GetValue(groupObject);
			FxRowInformation groupRow = (FxRowInformation)matrixInformation.GroupsByIdentity[selectedObjectReference];
			if (groupRow == null || groupRow.RowObject == null)
			{
				FxDBObject selectedObject = selectedObjectReference.GetDBObject();
				matrixInformation.GroupSelection.RecordInsertedHandler(null, e);
				matrixInformation.GroupSelection.SelectedObjects.RecordInsertedHandler(null, new FxRecordUpdatedEventArgs(FxDBOperation.Insertion, selectedObject));
				if (groupRow == null)
				{
					FxRowInformation newGroupRow = new FxRowInformation(groupObject, selectedObject, null, FxDataRowState.Unchanged);
					matrixInformation.GroupsByIdentity.Add(newGroupRow.IdentityObjectReference, newGroupRow);
					matrixInformation.Groups.Add(newGroupRow);
					this.AddTreeViewRow(newGroupRow);
				}
				else
					groupRow.RowObject = groupObject;
			}
		}

		/// <summary>
		/// Finds the group row whose reference object equals the deleted record and forwards the
		/// deletion to the group selection and its selected objects. It removes the member rows and
		/// the group from every table, takes the group node off the tree root and schedules a
		/// selection push.
		/// </summary>
		private void GroupDeleted(object sender, FxRecordUpdatedEventArgs e)
		{
			FxRowInformation groupRow = null;
			foreach (FxRowInformation gRow in matrixInformation.Groups)
			{
				if (gRow.RowObject != null && gRow.RowObject.Equals(e.Record))
				{
					groupRow = gRow;
					break;
				}
			}
			if (groupRow != null)
			{
				matrixInformation.GroupSelection.RecordDeletedHandler(null, e);
				// Si el FxCollection de selección de FxMatrix es el mismo que el shadow del autorecalc, 
				// al añadir lo anterior al shadow hará un descalificado de los hijos y eso hará que se elimine la relación
				// de DBObject seleccionado con el value anterior.
				matrixInformation.GroupSelection.SelectedObjects.RecordDeletedHandler(null,new FxRecordUpdatedEventArgs(groupRow.SelectedObjectReference.GetDBObject()));

				FxTreeNode groupNode = (FxTreeNode)groupRow.Item;
				foreach (FxTreeNode node in groupNode.Nodes)
				{
					FxRowInformation rowInfo = (FxRowInformation)node.Tag;
					matrixInformation.RowsByIdentity.Remove(rowInfo.IdentityObjectReference);
					matrixInformation.RowsByObject.Remove(rowInfo.RowObjectReference);
					matrixInformation.Rows.Remove(rowInfo);
				}
				matrixInformation.GroupsByIdentity.Remove(groupRow.IdentityObjectReference);
				matrixInformation.Groups.Remove(groupRow);
				tvwObjects.Nodes.Remove(groupNode);
				this.Objects_Click(tvwObjects, EventArgs.Empty);
			}
		}
		#endregion

		#region Event handling
		/// <summary>
		/// Records whether the new width is an automatic size. This also marks the width as
		/// initialized, so DoRecalculation no longer auto-sizes a column the user sized by hand.
		/// </summary>
		private void lvwObjects_ColumnWidthResized(object sender, FxListViewEventArgs e)
		{
			FxViewerColumnHeader cdr = (FxViewerColumnHeader)lvwObjects.Columns[e.ColumnIndex];
			cdr.IsSpecialWidth = e.SpecialSize;
		}
		#endregion
	}
}
