using System;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using CymeNix.Framework.UI;
using CymeNix.Framework.Database;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework
{
	/// <summary>
	/// Equivalent to a table in a database. It represents a collection of DBObjects of a certain Type.
	/// Usually it is defined as a property of another DBObject. The composition of the colletion is defined
	/// by the Filter used in the collection. It executes a select command against the database and it contains 
	/// object of type type where class.propertyName = this.id 
	/// </summary>
	[Serializable]
	[FxClass(Translate=false, Viewers = FxClassViewers.OnTheFlyEditor)]
	public class FxCollection : FxObject, IFxMatrix, IFxNode
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FxCollection"/> class.
		/// </summary>
		/// <param name="type">The Type of the objects in the collection.</param>
		/// <param name="hideCommands">If <b>true </b>hide the command set.</param>
		public FxCollection(Type type, bool hideCommands): this(type)
		{
			// The chained constructor already ran CheckCommands with hideCommands false. It runs
			// again so the visibility flags honour the new value.
			this.hideCommands = hideCommands;
			CheckCommands();
		}

		private Type addType = null;
		
		/// <summary>
		/// Gets or sets the type used to add new objects to the collection.
		/// </summary>
		/// <value>The type of objects that will be added to the Matrix.</value>
		[FxProperty(NoUI=true, NoDB=true)]
		public Type AddType
		{ 
			get{return addType; }
			set{ addType = value; }
		}

		private ArrayList columnOrder = new ArrayList();

		/// <summary>
		/// Starts at Int32.MaxValue, beyond any column index, until a viewer sets it.
		/// </summary>
		private int sortColumnIndex = Int32.MaxValue;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FxCollection"/> class.
		/// </summary>
		/// <param name="type">The Type of the objects in the collection.</param>
		public FxCollection(Type type)
		{
			// The filter must exist first, because Name and CheckCommands both read the filtered
			// class from it.
			filter = new FxFilter(type);
			Name = filter.FilteredClassInfo.FxClassAttribute.CollectionName;
			CheckCommands();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FxCollection"/> class.
		/// </summary>
		/// <param name="type">The Type of the objects in the collection.</param>
		/// <param name="addType">The type of objects that will be added to the Matrix.</param>
		public FxCollection(Type type, Type addType): this(type)
		{
			this.addType = addType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FxCollection"/> class.
		/// </summary>
		/// <param name="type">The Type of the objects in the collection.</param>
		/// <param name="name">The name that will be displayed when most viewers want to display this object.</param>
		/// <param name="autoFilterProperties">The name of the properties used to filter the objects in the collection, doing a group by query.</param>
		public FxCollection(Type type, string name, ICollection autoFilterProperties): this(type)
		{
			Name = name;
			// The names are copied, so later changes to the caller's collection have no effect. A
			// null argument throws from AddRange.
			this.autoFilterProperties = new System.Collections.ArrayList();
			this.autoFilterProperties.AddRange(autoFilterProperties);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FxCollection"/> class.
		/// </summary>
		/// <param name="type">The Type of the objects in the collection.</param>
		/// <param name="name">The name that will be displayed when most viewers want to display this object.</param>
		/// <param name="autoFilterProperties">The name of the properties used to filter the objects in the collection, doing a group by query.</param>
		/// <param name="addType">The type of objects that will be added to the Matrix.</param>
		public FxCollection(Type type, string name, ICollection autoFilterProperties, Type addType):
			this(type, name, autoFilterProperties)
		{
			this.addType = addType;
		}
		
		#endregion

		/// <summary>
		/// Used only by GetAutoFilteredCollections, which assigns filter right after construction.
		/// The filter is null until then, and CheckCommands and ToString both need it.
		/// </summary>
		private FxCollection(): base()
		{
		}

		[NonSerialized]
		private FxObject parent;

		/// <summary>
		/// Gets the parent object of this collection.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public FxObject Parent
		{ get{ return parent; } }

		internal void SetParent(FxObject parent)
		{
			this.parent = parent;
		}
		
		/// <summary>
		/// Rewrites the conditions that point at the old parent so the filter selects the new
		/// parent's children. Matching is by reference: an equal but distinct instance is left
		/// unchanged. Reference-valued conditions get a fresh FxReference rather than being
		/// modified.
		/// </summary>
		internal void SetParent(FxObject oldParent, FxObject newParent)
		{
			this.parent = newParent;
			foreach (FxCondition cond in filter.Conditions)
			{
				FxObject obj = cond.Value as FxObject;
				if (obj != null)
				{
					// It will search all objects that are equal to oldParent and change to newParent
					if (Object.ReferenceEquals(obj, oldParent))
						cond.Value = newParent;
				}
				else
				{
					FxReference r = cond.Value as FxReference;
					if (r != null && Object.ReferenceEquals(r.ReferencedObject, oldParent))
						cond.Value = new FxReference(newParent);
				}
			}
		}

		[NonSerialized]
		private FxClassPropertyInfo propertyInfo;

		/// <summary>
		/// If this collection is the value of a property in the parent object, return the property information, otherwise is null.
		/// When this property (PropertyInfo and Parent are not null) most of the properties and events represent the relation between the parent and the objects in this collection.
		/// </summary>
		[FxProperty(NoDB = true, NoUI = true)]
		public FxClassPropertyInfo PropertyInfo
		{ get{ return propertyInfo; } }

		/// <summary>
		/// Determines whether the criteria of selection of the objects will be implemented client-side by the resulting collection.
		/// </summary>
		/// <value><b>true </b> if add, delete and update shall be transmitted to the parent object.</value>
		[FxProperty(NoDB = true, NoUI = true)]
		public bool Mesh
		{ get{ return propertyInfo != null && propertyInfo.FxPropertyAttribute.Mesh; } }

		internal void SetPropertyInfo(FxClassPropertyInfo propertyInfo)
		{
			this.propertyInfo = propertyInfo;
		}

		/// <summary>
		/// Filter used to read the collection from the database.
		/// </summary>
		[FxProperty(NoUI = true)]
		public FxFilter Filter
		{
			get{ return filter; }
			set{ filter = value; }
		}
		
		private FxFilter filter;

		#region IFxMatrix Members
		
		/// <summary>
		/// MatrixContentViewer looks this property up by the name "Matrix". Renaming it breaks
		/// Export, Print, Search, SelectAll and SelectNone when the collection is shown in an
		/// object viewer.
		/// </summary>
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Transparent)]
		internal IFxMatrix Matrix
		{
			get{ return this; }
		}
		#endregion

		#region Selection

		[NonSerialized]
		private IList selectedRows;

		/// <summary>
		/// Return the selected objects, list containing the selected rows of the collection, or new objects.
		/// Causes the SelectedRowsChanged event.
		/// </summary>
		/// <value>
		/// The list of selected objects.
		/// </value>
		[FxProperty(NoUI = true, NoDB=true)]
		public IList SelectedRows
		{
			// The change test works on content, not on the list reference. The sets count as
			// different when their counts differ, when an object in the new list is missing from
			// the old one, or when the new list holds a newer version of a selected object. A
			// different set raises SelectedRowsChanged; an equal set raises SelectedRowsClicked
			// instead, never both.
			get{ return selectedRows; }
			set
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceRowSelection, "Selecting " + (value == null ? "null" : value.GetType().Name) , this.ToString());
				bool callSelectedRowsChanged = false;
				// Null counts as zero rows. Switching between null and an empty list raises
				// SelectedRowsClicked, not SelectedRowsChanged.
				int oldCount = selectedRows == null ? 0 : selectedRows.Count;
				int newCount = value == null ? 0 : value.Count;
				callSelectedRowsChanged = oldCount != newCount;

				if (!callSelectedRowsChanged && selectedRows != null && value != null)
				{
					foreach(FxObject newObject in value)
					{
						int i= selectedRows.IndexOf(newObject);
						// newObject is not contained in selectedRows because they do not match, we need to raise the event
						if (i == -1)
						{
							callSelectedRowsChanged = true;
							break;
						}

						// If both contains the same object, but it is different version, we need to raise the event
						if (newObject.ClassInfo.VersionProperty != null)
						{
							// Only a newer version in the new list counts as a change. If version
							// 3 is selected and version 4 is set, the event fires; setting version
							// 3 or 2 again does not.
							int v0 = (int) newObject.ClassInfo.VersionProperty.GetValue(newObject);
							int v1 = (int) newObject.ClassInfo.VersionProperty.GetValue(selectedRows[i]);
							if (v1 < v0)
							{
								callSelectedRowsChanged = true;
								break;
							}
						}
					}
				}
				if (!callSelectedRowsChanged && selectedRows != null)
				{
					foreach(FxObject oldObject in selectedRows)
					{
						int i = value.IndexOf(oldObject);
						// oldObject is not contained in new selectedRows because they do not match, we need to raise the event
						if (i == -1)
						{
							callSelectedRowsChanged = true;
							break;
						}

						// If both contains the same object, but it is different version, we need to raise the event
						if (oldObject.ClassInfo.VersionProperty != null)
						{
							int v0 = (int) oldObject.ClassInfo.VersionProperty.GetValue(oldObject);
							int v1 = (int) oldObject.ClassInfo.VersionProperty.GetValue(selectedRows[i]);
							if (v0 < v1)
							{
								callSelectedRowsChanged = true;
								break;
							}
						}
					}
				}

				// On the client, the old rows are unlocked in the cache before the field is
				// replaced, and only when the selection really changes. Re-setting the same rows
				// keeps their locks.
				if (FxFramework.IsClient)
				{
					if (callSelectedRowsChanged && selectedRows != null && selectedRows.Count > 0)
					{
						foreach (FxObject obj in this.selectedRows)
						{
							if (obj is FxDBObject)
								FxFramework.Framework.FrameworkCache.UnlockObject(obj as FxDBObject);
						}
					}
				}

				// The field is assigned before CheckCommands and the handlers run, so both see the
				// new selection. The list is replaced even when no change was found, so the new
				// instances are kept.
				selectedRows = value;
				if (callSelectedRowsChanged)
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceRowSelection, "Distinct Selection: " + (value == null ? "(null)" : value.GetType().Name) , this.ToString());
					CheckCommands();
					if (this.selectedRowsChanged != null)
						this.selectedRowsChanged(this, EventArgs.Empty);
				} // else if (SelectedRows set with the same content.
				else if (this.selectedRowsClicked != null)
					this.selectedRowsClicked(this, EventArgs.Empty);

				// The new rows are locked only after the handlers have run.
				if (FxFramework.IsClient)
				{
					if (callSelectedRowsChanged && selectedRows != null && selectedRows.Count > 0)
					{
						foreach (FxObject obj in this.selectedRows)
						{
							if (obj is FxDBObject)
								FxFramework.Framework.FrameworkCache.LockObject(obj as FxDBObject);
						}
					}
				}
			}
		}

		#region Selected Rows Changed
		
		[NonSerialized]
		private EventHandler selectedRowsChanged;

		/// <summary>
		/// Raised when the SelectedRows property is set and the value is different from the existing one.
		/// If the value set is the same as the one already set in the property, this event is not raised.
		/// To raise the event when the same value is set use the SelectedRowsClicked event.
		/// </summary>
		public event EventHandler SelectedRowsChanged
		{
			// Synchronized accessors lock on this instance, so concurrent subscriptions do not
			// lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { selectedRowsChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { selectedRowsChanged -= value; }
		}

		#endregion
		#region Selected Rows Clicked

		[NonSerialized]
		private EventHandler selectedRowsClicked;

		/// <summary>
		/// Raised when the SelectedRows property is set.
		/// </summary>
		public event EventHandler SelectedRowsClicked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { selectedRowsClicked += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { selectedRowsClicked -= value; }
		}
		#endregion

		#endregion
		
		/// <summary>
		/// Gives an instruction to the provider for the collection to use property + " = " + value in its where clause.
		/// </summary>
		/// <param name="property">The property which value has to be tested.</param>
		/// <param name="op">The operator to compare.</param>
		/// <param name="value">The constant value or a value resulting from the parent of this collection, in property based collections.</param>
		/// <returns>The Condition set in the filter.</returns>
		public FxCondition AddCondition(string property, FxOperator op, object value)
		{
			return this.filter.AddCondition(property, op, value);
		}

		/// <summary>
		/// Selects all the DBObjects in the Database where property + " = " + value.
		/// </summary>
		/// <param name="property">The property which value has to be tested.</param>
		/// <param name="op">The operator to compare.</param>
		/// <param name="value">The constant value to test against.</param>
		/// <returns>A list of DBObject. See Type in the FxCollection to know the type that match.</returns>
		public IList SearchObjects(string property, FxOperator op, object value)
		{ return SearchObjects(new FxCondition(filter, property, op, value)); }
		
		/// <summary>
		/// Selects a DBObject.
		/// </summary>
		/// <param name="property">The property which value has to be tested.</param>
		/// <param name="op">The operator to compare.</param>
		/// <param name="value">The constant value to test against.</param>
		/// <returns>The DBObject.</returns>
		public FxObject SearchObject(string property, FxOperator op, object value)
		{ return SearchObject(new FxCondition(filter, property, op, value)); }
		
		/// <summary>
		/// Selects all the DBObjects that match the condition.
		/// </summary>
		/// <param name="condition">The condition to test.</param>
		/// <returns>The list of matching DBObjects.</returns>
		public IList SearchObjects(FxCondition condition)
		{
			// Searches only objects already in memory and never queries the database. Returns
			// null, not an empty list, when nothing matches or nothing has been loaded.
			ArrayList dbObjects = null;
			if (objects != null)
			{
				// String properties are matched without regard to case; other types are matched as
				// they are.
				bool caseInsensitiveIfString = condition.PropertyInfo != null ? condition.PropertyInfo.Type == FxPropertyType.String : false;
				foreach(FxObject dbObject in objects)
				{
					object objectValue = condition.PropertyInfo.GetValue(dbObject);
					if (condition.Matches(objectValue, caseInsensitiveIfString))
					{
						if (dbObjects == null)
							dbObjects = new ArrayList();
							// Runs for every match. Only the list creation above depends on the
							// null check.
							dbObjects.Add(dbObject);
					}
				}
			}
			return dbObjects;
		}
		
		/// <summary>
		/// Selects the first DBObject that matches the condition.
		/// </summary>
		/// <param name="condition">The condition to test.</param>
		/// <returns>The first DBObject found.</returns>
		public FxObject SearchObject(FxCondition condition)
		{
			// Returns the first match in list order.
			FxObject obj = null;
			if (objects != null)
			{
				bool caseInsensitiveIfString = condition.PropertyInfo != null ? condition.PropertyInfo.Type == FxPropertyType.String : false;
				foreach(FxObject dbObject in objects)
				{
					object objectValue = condition.PropertyInfo.GetValue(dbObject);
					if (condition.Matches(objectValue, caseInsensitiveIfString))
					{
						obj = dbObject;
						break;
					}
				}
			}
			return obj;
		}
		
		/// <summary>
		/// Selects all DBObjects that match the filter.
		/// </summary>
		/// <param name="filter">The filter to test.</param>
		/// <returns>The list of matching DBObjects.</returns>
		public IList SearchObjects(FxFilter filter)
		{
			ArrayList dbObjects = null;
			if (objects != null)
			{
				foreach(FxObject dbObject in objects)
				{
					if (filter.MatchesObject(dbObject))
					{
						if (dbObjects == null)
							dbObjects = new ArrayList();
						dbObjects.Add(dbObject);
					}
				}
			}
			return dbObjects;
		}
		
		/// <summary>
		/// Find the first DBObject that matches the filter.
		/// </summary>
		/// <param name="filter">The filter to test.</param>
		/// <returns>The first DBObject found.</returns>
		public FxObject SearchObject(FxFilter filter)
		{
			FxObject obj = null;
			if (objects != null)
			{
				foreach(FxObject dbObject in objects)
				{
					if (filter.MatchesObject(dbObject))
					{
						obj = dbObject;
						break;
					}
				}
			}
			return obj;
		}
		
		/// <summary>
		/// Find the first DBObject that matches with the reference.
		/// </summary>
		/// <param name="reference">The reference of the object to be found.</param>
		/// <returns>The referenced object.</returns>
		public FxObject SearchObject(FxReference reference)
		{
			FxObject obj = null;
			if (objects != null)
			{
				foreach(FxObject dbObject in objects)
				{
					if (dbObject.Equals(reference))
					{
						obj = dbObject;
						break;
					}
				}
			}
			return obj;
		}

		/// <summary>
		/// Determines whether this instance has a list of objects.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance has objects; otherwise, <c>false</c>.
		/// </returns>
		public bool HaveObjects()
		{ return this.Objects != null && this.Objects.Count > 0; }

		[NonSerialized]
		private IList objects;
		/// <summary>
		/// Gets/Sets the objects currently held by the collection.
		/// </summary>
		[FxProperty(NoUI = true)]
		public IList Objects
		{
			get{ return objects; }
			set{ objects = value; }
		}

		/// <summary>
		/// Clears the data retrived from the database if any and rise the changed event.
		/// The next time the object accedess the database it will reload the object into memory.
		/// </summary>
		public void Clear()
		{
			// Has an effect only when objects are loaded. Otherwise it just clears the pending
			// filter-change flag.
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceInfo, "Clear()", this.ToString());
			FilterChanged();
		}

		/// <summary>
		/// While true, every read goes to the database, even after Objects has been assigned by
		/// hand.
		/// </summary>
		private bool forceToReadObjects = false;

		/// <summary>
		/// Gets or sets a value indicating whether the collection should be read from the database.
		/// Note that if you assign a list of objects to the Objects property, the collection will 
		/// not read anymore from the database. But it will if ForceToReadObjects is true.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if objects have to be read; otherwise, <c>false</c>.
		/// </value>
		[FxProperty(NoUI = true)]
		public bool ForceToReadObjects
		{
			get{ return this.forceToReadObjects; }
			set{ this.forceToReadObjects = value; }
		}
		
		/// <summary>
		/// If true, objects will not be searched in cache before reading them from database.
		/// </summary>
		[FxProperty(NoUI = true)]
		public bool AvoidCacheEachObject
		{
			get{ return this.avoidCacheEachObject; }
			set{ this.avoidCacheEachObject = value; }
		}
		private bool avoidCacheEachObject = false;

		/// <summary>
		/// If true, all collection data will be stored in local disk.
		/// </summary>
		[FxProperty(NoUI = true)]
		public bool IsCached
		{
			get { return this.isCached; }
			set { this.isCached = value; }
		}
		private bool isCached = false;

		/// <summary>
		/// Counts through the same source as ReadObjects when a read would be needed. Otherwise it
		/// counts the objects already in memory, with null counting as 0.
		/// </summary>
		private int ReadObjectsNumber(Type type)
		{
			int count = 0;
			if (HaveToReadCollection(type))
			{
				if (filter.CanSerialize())
				{
					if (FxFramework.IsServer)
						count = FxFramework.Framework.FrameworkSession.GetObjectsNumber(filter);
					else
						count = FxFramework.Client.GetObjectsNumber(filter);
				}
				else
					count = 0;
			}
			else
			{
				// No queries are made
				// The count is equal to the number of the returned objects
				if (objects == null)
					count = 0;
				else
					count = objects.Count;
			}
			return count;
		}

		/// <summary>
		/// Decides whether the database must be read again. It reads when nothing is loaded or
		/// ForceToReadObjects is set. For a full read (null excerptType) it reads when the first
		/// loaded object is only an excerpt; only that first object is checked. Otherwise it reads
		/// unless the loaded base type is assignable to the requested type.
		/// </summary>
		private bool HaveToReadCollection(Type excerptType)
		{
			bool returnValue;
			// Check first if we've already read the collection.
			if (objects == null || forceToReadObjects)
				returnValue = true;
			else
			{
				if (excerptType == null)
				{
					// Must read the collection again if first object it's just an excerpt (Read after write back)
					if (objects.Count >= 1 && ((FxObject) objects[0]).IsExcerpt)
						returnValue = true;
					else
						returnValue =  false;
				}
				else
				{
					// Example: after full objects of a subclass are loaded, GetDBObjects needs no
					// read, because FxDBObject is assignable from the subclass. After FxDBObject
					// excerpts are loaded, GetObjects for the subclass reads again. A null base
					// type always forces a read.
					if (!excerptType.IsAssignableFrom(objectBaseType))
						returnValue = true;
					else
						returnValue = false;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Loads through the server session or the client connection, with the client honouring
		/// AvoidCacheEachObject and IsCached. A filter that cannot be serialized gives null objects
		/// and no query.
		/// </summary>
		private IList ReadObjects(Type excerptType)
		{
			if (!HaveToReadCollection(excerptType))
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "ReadObjects(" + (excerptType == null ? "null" : excerptType.Name) + ") -  Ignored", this.ToString());
			}
			else
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceInfo, "ReadObjects(" + (excerptType == null ? "null" : excerptType.Name) + ")", this.ToString());
				if (filter.CanSerialize())
				{
					if (FxFramework.IsServer)
						objects = FxFramework.Framework.FrameworkSession.SelectObjects(filter, excerptType, 0, 0);
					else
                        objects = FxFramework.Client.SelectObjects(filter, excerptType, !avoidCacheEachObject, 0, 0, isCached);
				}
				else
					objects = null;

				// For a full read, the base type comes from the first object's runtime type, so
				// later HaveToReadCollection checks compare against what was really loaded. An
				// empty result leaves it null.
				if (excerptType == null && objects != null && objects.Count > 0)
				{
					FxObject obj = (FxObject) objects[0];
					excerptType = obj.GetType();
				}
				objectBaseType = excerptType;
			}
			return objects;
		}

		private Type objectBaseType;

		/// <summary>
		/// Gets the base type for the objects returned by GetObjects() method, GetDBObjects method or the Objects property.
		/// ObjectBaseType can differ from the Filter Type, as Filter Type is the type requested, but GetObjects methods 
		/// return objects that are, at least, the type of the Filter Type.
		/// If GetObjects() isn't called yet, or Objects' property doesn't have a value assigned, 
		/// ObjectBaseType is null.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public Type ObjectBaseType
		{get{ if (objects != null) return objectBaseType; else return null;} }

		/// <summary>
		/// Gets the value of select count(*) from table where id = parentId. Note that property = 'this' is 
		/// equivalent to id = this.id and therefore it is equal to GetCount(). In that case the specified type is ignored.
		/// </summary>
		/// <returns>The value of select count(*).</returns>
		public int GetObjectsNumber()
		{
			// Returns 0 without a query. GetObjects returns null in the same case.
			if (doNotReadObjects)
				return 0;
			return ReadObjectsNumber(filter.Type);
		}

		/// <summary>
		/// Selects all objects where the filter or parent Id match.
		/// Objects is the same as GetObjects(). This method and Objects are equivalent.
		/// </summary>
		/// <returns>A list of all the objects in the collection.</returns>
		public IList GetObjects()
		{
			if (doNotReadObjects)
				return null;
            return ReadObjects(filter.Type);
		}

		/// <summary>
		/// Selects all objects where the filter or parent Id match, read as FxDBObject excerpts.
		/// </summary>
		/// <returns>A list of all the FxDBObjects in the collection.</returns>
		public IList GetDBObjects()
		{
			return ReadObjects(typeof(FxDBObject));
		}

		/// <summary>
		/// Returns the collection with objects in given excert form, as instances of given type.
		/// </summary>
		/// <param name="excerptType">The type of the return objects. This type must be object base type or some of its ancestors</param>
		/// <returns>A list of all the objects of the expanded type of the collection.</returns>
		public IList GetExcerpts(Type excerptType)
		{
			return ReadObjects(excerptType);
		}

		/// <summary>
		/// Get the full version of the objects, or the objects in their full form.
		/// </summary>
		/// <returns></returns>
		public IList GetFullObjects()
		{
			return ReadObjects(null);
		}

		/// <summary>
		/// Gets the group selection.
		/// </summary>
		/// <returns></returns>
		public FxCollection GetGroupSelection()
		{
			FxCollection c = (FxCollection) propertyInfo.SelectionGroupSelection.GetValue(parent);
			return c;
		}

		/// <summary>
		/// Gets a collection filtering it with the values selected in the SelectionProperty.
		/// </summary>
		/// <returns> A new collection containing all the objects.</returns>
		public FxCollection GetSelectedObjects(bool forceRead)
		{
			// The cached collection is rebuilt when forced, when none exists, when nothing is
			// loaded here, when its loaded count differs from this one's, or when it has no
			// objects while this one has some.
			if (forceRead || selectedObjects == null || 
				Objects == null || 
				(selectedObjects != null && selectedObjects.Objects != null && Objects != null && Objects.Count != selectedObjects.Objects.Count) ||
				(selectedObjects != null && (selectedObjects.Objects == null && HaveObjects())) )
			{
				// The value filter yields the SelectionProperty values of the rows whose
				// ReferencedProperty is the parent. The new collection keeps the selection-class
				// objects whose Id equals one of those values.
				FxValueFilter valueFilter = new FxValueFilter(filter.Type, propertyInfo.SelectionProperty.Property.Name);
				valueFilter.AddCondition(propertyInfo.ReferencedProperty.Property.Name, FxOperator.IsEqualTo, parent);
				selectedObjects = new FxCollection(propertyInfo.SelectionClass.ClassType);
				selectedObjects.AddCondition("Id", FxOperator.IsEqualTo, valueFilter);
			}
			return selectedObjects;
		}

		/// <summary>
		/// The objects that exists for a selection which have the selected key in the selection property.
		/// </summary>
		/// <value>The collection that contains selected objects.</value>
		[FxProperty(NoDB=true, NoUI=true)]
		public FxCollection SelectedObjects
		{get{return selectedObjects;} }
		
		[NonSerialized]
		private FxCollection selectedObjects;

		/// <summary>
		/// Gives a collection where to add, remove selected objects from the group.
		/// </summary>
		/// <returns>A new collection where the selectable objects are available to the user.</returns>
		public FxCollection GetSelectableObjects()
		{
			// Created once and reused. Its filter carries no conditions.
			if (selectableObjects == null)
				selectableObjects = new FxCollection(propertyInfo.SelectionClass.ClassType);
			return selectableObjects;
		}

		/// <summary>
		/// The available objects to be selected, ignoring current Selection objects that already
		/// have been selected.
		/// </summary>
		/// <value>The collection of objects to select from.</value>
		[FxProperty(NoDB=true, NoUI=true)]
		public FxCollection SelectableObjects
		{ get{ return selectableObjects; } }
		
		[NonSerialized]
		private FxCollection selectableObjects;

		/// <summary>
		/// Returns the value of all the distinct values for the specified property.
		/// </summary>
		/// <param name="propertyName">Property Name for the select distinct propertyName of filter.</param>
		/// <param name="newFilter">If different from null, this filter is used instead of filter.</param>
		/// <returns>All the distinct values in the collection.</returns>
		internal Object[] GetDistinctPropertyValues(string propertyName, FxFilter newFilter)
		{
			Object[] properties = new Object[0];
			if (FxFramework.IsServer)
				properties = FxFramework.Framework.FrameworkSession.SelectDistinct(filter, propertyName);
			else
				properties = FxFramework.Client.SelectDistinct(newFilter == null ? filter : newFilter, propertyName);
			return properties;
		}

		[NonSerialized]
		private ArrayList autoFilterProperties;
		[NonSerialized]
		private bool automatic = false;
		private string nameFormat = null;
		private object[] nameArgs = null;

		/// <summary>
		/// Builds one child collection per distinct value of the first auto-filter property. Each
		/// child carries the remaining properties, so nesting forms a tree. With properties Country
		/// then City, there is one child per country, and each of those has one child per city.
		/// Returns null when there are no values.
		/// </summary>
		private ICollection GetAutoFilteredCollections()
		{
			ArrayList autoFilterCollections = null;
			if (autoFilterProperties != null && autoFilterProperties.Count > 0)
			{
				string propertyName = (string) autoFilterProperties[0];
				FxFilter newFilter = null;
				FxClassPropertyInfo propertyInfo = filter.FilteredClassInfo.SessionInfo.GetFilterProperty(propertyName);
				// The property is not on the filtered class. A Type-valued condition naming a
				// subclass that declares the property supplies the filter instead, with all the
				// original conditions copied onto it.
				if (propertyInfo == null)
				{
					// Check if property is from a subclass
					if (filter.Conditions != null && filter.Conditions.Count > 0)
					{
						foreach (FxCondition condition in filter.Conditions)
						{
							if (condition.Value != null && condition.Value is Type)
							{
								PropertyInfo pi = (condition.Value as Type).GetProperty(propertyName);
								if (pi != null)
								{
									newFilter = new FxFilter(condition.Value as Type);
									foreach (FxCondition condition2 in filter.Conditions)
										newFilter.AddCondition(condition2.Property, condition2.Operator, condition2.Value);
									break;
								}
							}
						}
					}
				}
				Object[] properties = new Object[0];
				if (propertyInfo != null || newFilter != null)
					properties = GetDistinctPropertyValues(propertyName, newFilter);
				if (properties.Length > 0)
				{
					autoFilterCollections = new ArrayList();
					FxEnumInfo operatorEnumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(FxOperator));
					foreach (Object o in properties)
					{
						FxCollection newCollection = new FxCollection();
						newCollection.AddType = addType;
						// The filter is cloned so that the equality condition added to the child
						// never changes this collection's filter.
						newCollection.filter = newFilter == null ? (FxFilter)filter.Clone() : (FxFilter)newFilter.Clone();
						FxCondition newCondition = newCollection.AddCondition(propertyName, FxOperator.IsEqualTo, o);
						newCollection.filter.Lock();
						newCollection.automatic = true;

						// Name keeps a format and its arguments rather than a fixed string, so it
						// is localized each time it is read. The three arguments are the property
						// label, the operator label and the value text.
						newCollection.nameFormat = "{0} {1} {2}";

						object val = newCondition.Value;
						// A reference value is shown by the referenced object's Name instead of by
						// the reference.
						FxReference reference = newCondition.Value as FxReference;
						if (reference != null)
						{
							FxDBObject dbObj = reference.GetDBObject();
							if (dbObj != null)
								val = dbObj.Name;
						}
						newCollection.nameArgs = new object[] { newCondition.PropertyInfo.Label, operatorEnumInfo.GetValueLabel(newCondition.Operator), newCondition.PropertyInfo.GetTextForValue(val) };

						if (autoFilterProperties.Count > 1)
						{
							// Cloned before RemoveAt so sibling children do not share one list.
							// Leaves get no list at all, so HasChildren is true for them and they
							// list their database objects.
							newCollection.autoFilterProperties = (ArrayList) autoFilterProperties.Clone();
							newCollection.autoFilterProperties.RemoveAt(0);
						}
						autoFilterCollections.Add(newCollection);
					}
				}
			}
			return autoFilterCollections;
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
		/// <exception cref="T:System.Security.SecurityException">The caller does not have the required permissions.</exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the filter always travels. Objects and their base type are written only on the
			// server, so the client receives the server's data and the server receives a bare
			// filter.
			info.AddValue("filter", filter);
			if (FxFramework.IsServer)
			{
				if (objects != null)
				{
					// The list must be an FxObject[] or an ArrayList. Any other IList makes the
					// cast throw.
					FxObject[] o = this.Objects as FxObject[];
					if (o == null)
						o = (FxObject[]) ((ArrayList) this.Objects).ToArray(typeof(FxObject));
					info.AddValue("objectBaseType", objectBaseType);
					info.AddValue("objects", o);
				}
				else
				{
					info.AddValue("objectBaseType", null);
					info.AddValue("objects", null);
				}
			}
		}

		/// <summary>
		/// Realizes the object's deserialization.
		/// </summary>
		/// <param name="info">The information.</param>
		/// <param name="context">The context.</param>
		public FxCollection(SerializationInfo info, StreamingContext context): base(null, context)
		{
			// A null info is allowed and leaves the filter unset. Objects arrive as an FxObject[],
			// which the record handlers copy into an ArrayList before changing it.
			if (info != null)
			{
				filter = (FxFilter) info.GetValue("filter", typeof(FxFilter));

				if (FxFramework.IsClient)
				{
					objectBaseType = (Type) info.GetValue("objectBaseType", typeof(Type));
					objects = (FxObject[]) info.GetValue("objects", typeof(FxObject[]));
					CheckCommands();
				}
			}

			AfterSerializeConstructor(null, typeof(FxCollection));
		}

		/// <summary>
		/// If Not ObjectClassInfo.FxClassAttribute.HasViewer, Column Number represent the number of columns
		/// of the object when represented by a viewer.
		/// If ObjectClassInfo.FxClassAttribute.HasViewer, Column Number is not usefull to the viewers, as they will be using
		/// the viewer to show the collection instead of a matrix (autogenerated viewer).
		/// Otherwise data generated from this collection might be wrong.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public int ColumnNumber
		{
			get
			{ 
				FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(RealObjectType);
				return ci.FxClassAttribute.ColumnNumber;
			}
		}

		#region IFxNode Members
		
		/// <summary>
		/// Called when object is selected in the browser window to update the property grid.
		/// Implementations can do something with Matrix property, if it has value.
		/// </summary>
		void IFxNode.OnClick()
		{}

		/// <summary>
		/// Gets the index of the image that best represents the collection.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		int IFxNode.ImageIndex
		{
			get
			{
				FxClassInfo ci = ClassInfo;
				// Icon 1 marks grouping collections, both generated ones and those given
				// auto-filter properties. Icon 0 marks plain collections.
				int iconIndex = (automatic || autoFilterProperties != null) ? 1 : 0;
				return ci.GetIconIndex(iconIndex);
			}
		}

		/// <summary>
		/// Returns the name for the tree view node.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public string Name
		{
			get
			{
				// Format and arguments are localized on every read. The setter clears the
				// arguments so a plain name is never formatted with stale ones.
				return FxFramework.Framework.Translator.GetLocalizedString(nameFormat, nameArgs);
			}
			set
			{
				nameFormat = value;
				nameArgs = null;
			}
		}

		/// <summary>
		/// True if an expand node on the tree view is available.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public bool CanCollapse
		{ get{return true;} }

		IFxNode IFxNode.GetFullNode(bool forceToRead)
		{
			return this;
		}

		/// <summary>
		/// If auto filtering, the return object will be a list with all the collection of objects as the type of the property,
		/// otherwise GetChildren will return the list of all the children objects this parent has.
		/// Collections do not have any child, but all the objects within these collections.
		/// </summary>
		[FxProperty(NoUI=true, NoDB=true)]
		ICollection IFxNode.Children
		{
			get { return ((IFxNode) this).GetChildren(); }
		}

		ICollection IFxNode.GetChildren()
		{
			ICollection children = null;

			MethodInfo getChildsMethod = null;
			// When new objects are added as a type other than the filtered type, that type may
			// supply the children itself through a public GetChildObjectsFromCollection. The
			// method is invoked with no target and no arguments, so it must be static and
			// parameterless.
			if (this.filter.Type != null && this.addType != null && this.addType != this.filter.Type)
			{
				getChildsMethod = this.filter.Type.GetMethod("GetChildObjectsFromCollection");
				if (getChildsMethod != null)
					children = getChildsMethod.Invoke(null, null) as ICollection;
			}

			if (getChildsMethod == null)
			{
				if (autoFilterProperties != null && autoFilterProperties.Count > 0)
					children = GetAutoFilteredCollections();
				else
					children = GetDBObjects();
			}

			return children;
		}

		/// <summary>
		/// True if the collection should contain automatically generated objects.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		bool IFxNode.HasChildren
		{
			// A null list means plain objects are listed. An empty list means no more grouping is
			// left.
			get { return autoFilterProperties == null || autoFilterProperties.Count > 0; }
		}

		event FxRecordUpdatedEventHandler IFxNode.ChildAdded
		{
			add
			{
				// Grouping nodes never subscribe to inserts. Their children are collections, not
				// records.
				if (autoFilterProperties == null || autoFilterProperties.Count < 1)
					RecordInserted += value;
			}
			remove
			{
				if (autoFilterProperties == null || autoFilterProperties.Count < 1)
					RecordInserted -= value;
			}
		}

		[NonSerialized]
		private List<FxRecordUpdatedEventHandler> nodeUpdated;
		
		event FxRecordUpdatedEventHandler IFxNode.NodeUpdated
		{
			add
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "IFxNode.NodeUpdated += " + value.Target.GetType().Name + "!" + value.Method.DeclaringType.Name + "." + value.Method.Name, this.ToString());
				// The first NodeUpdated or Refreshed subscriber attaches to the filter's Changed
				// event, and the last one removed detaches.
				if (nodeUpdated == null)
				{
					nodeUpdated = new List<FxRecordUpdatedEventHandler>();
					AttachToFilterChangedEvent();
				}
				nodeUpdated.Add(value);
			}
			remove
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "IFxNode.NodeUpdated -= " + value.Target.GetType().Name + "!" + value.Method.DeclaringType.Name + "." + value.Method.Name, this.ToString());
				nodeUpdated.Remove(value);
				if (nodeUpdated.Count <= 0)
				{
					nodeUpdated = null;
					DetachFromFilterChangedEvent();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:NodeUpdated"/> event.
		/// </summary>
		protected virtual void OnNodeUpdated()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceInfo, "IFxNode.NodeUpdated fired", this.ToString());
			if (nodeUpdated != null)
			{
				FxRecordUpdatedEventArgs e = new FxRecordUpdatedEventArgs(FxDBOperation.RecordUpdated, this);
				// Handlers are copied first so one may unsubscribe while being called.
				FxRecordUpdatedEventHandler[] handlers = nodeUpdated.ToArray();
				foreach (FxRecordUpdatedEventHandler handler in handlers)
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "Calling " + handler.Method.DeclaringType.Name + "." + handler.Method.Name + " on " + handler.ToString(), this.ToString());
					handler(this, e);
				}
			}
		}

		/// <summary>
		/// Never raised. Subscriptions are ignored.
		/// </summary>
		event FxRecordUpdatedEventHandler IFxNode.NodeDeleted
		{ add{} remove{} }

		/// <summary>
		/// Returns -1 to indicate the server should insert the object in the last position.
		/// </summary>
		/// <param name="child">The node that will be inserted in the nodes list.</param>
		/// <param name="nodesList">The list of nodes where child will be inserted.</param>
		/// <returns>-1 to indicate last position.</returns>
		public int GetChildInsertIndex(IFxNode child, ICollection nodesList)
		{
			return -1;
		}

		/// <summary>
		/// Gets the drag object.
		/// </summary>
		/// <returns></returns>
		public virtual Object GetDragObject()
		{
			return null;
		}


		#endregion

		/// <summary>
		/// Called when an object in the database was deleted in the collection, has to be deleted also.
		/// </summary>
		public event FxRecordUpdatedEventHandler RecordDeleted
		{
			add
			{
                // Registered with the framework against the current filter instance, so the same
                // filter must be in place when the handler is removed.
                FxFramework.Framework.AddEventListener(FxDBOperation.RecordDeleted, this.filter, value, null);
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordDeleted, filter, value, null);
			}
		}

		/// <summary>
		/// Called when an object in the database that matches the collection was updated but not deleted, has to be updated also.
		/// </summary>
		public event FxRecordUpdatedEventHandler RecordUpdated
		{
			add
			{
				FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated, this.filter, value, null);
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated, filter, value, null);
			}
		}

		/// <summary>
		/// Called when an object in the database was inserted and it does match the collection,
		/// has to be inserted also.
		/// </summary>
		public event FxRecordUpdatedEventHandler RecordInserted
		{
			add
			{
				FxFramework.Framework.AddEventListener(FxDBOperation.RecordInserted, this.filter, value, null);
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordInserted, filter, value, null);
			}
		}
		
		/// <summary>
		/// KeepUpToDate means that the collection will attach to the record deleted, record inserted, record updated events.
		/// It has no effect if not Objects where read from the database.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public override bool MustKeepUpToDate
		{
			// On a change, the old listeners are removed first, then the flag is set, then the
			// objects are loaded if keeping up to date and nothing is loaded yet, and finally the
			// listeners are added. The load comes first so the events update an existing list.
			// Removal matches the handlers by delegate equality of target and method. Classes
			// without a top table get no listeners.
			get
			{
				return base.MustKeepUpToDate;
			}
			set
			{
				if (base.MustKeepUpToDate != value)
				{
					if (base.MustKeepUpToDate)
					{
						if (filter.FilteredClassInfo.TopTableInfo != null)
						{
							FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordDeleted, filter, new FxRecordUpdatedEventHandler(RecordDeletedHandler), null);
							FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordInserted, filter, new FxRecordUpdatedEventHandler(RecordInsertedHandler), null);
							FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated, filter, new FxRecordUpdatedEventHandler(RecordUpdatedHandler), null);
						}
					}
					base.MustKeepUpToDate = value;
					if (value && objects == null)
						GetObjects();
					if (base.MustKeepUpToDate)
					{
						if (filter.FilteredClassInfo.TopTableInfo != null)
						{
							FxFramework.Framework.AddEventListener(FxDBOperation.RecordDeleted, filter, new FxRecordUpdatedEventHandler(RecordDeletedHandler), null);
							FxFramework.Framework.AddEventListener(FxDBOperation.RecordInserted, filter, new FxRecordUpdatedEventHandler(RecordInsertedHandler), null);
							FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated, filter, new FxRecordUpdatedEventHandler(RecordUpdatedHandler), null).Traced = true;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The event handler provided by FxCollection that internally manages the Record inserted event.
		/// This event handler will check if the inserted object match the Filter of the collection.
		/// If so, the object will be added to the collection.
		/// </summary>
		/// <param name="sender">The object that fired the event.</param>
		/// <param name="e">The event argument to pass: The FieldUpdateEventArgs.</param>
		public void RecordInsertedHandler(object sender, FxRecordUpdatedEventArgs e)
		{
			// Keeps the in-memory list in step with an inserted record. The object is converted to
			// the loaded excerpt type, the base type is set if still unknown, and the object is
			// added or placed in sort order. When the list already holds the object, it is
			// replaced only by a newer version.
			FxObject obj = e.GetUpdatedObject();
			if (objectBaseType != null)
				if (!objectBaseType.IsAssignableFrom(obj.GetType()))
					// Try to load the excerpt
					obj = e.Record.GetExcerpt(objectBaseType);
			if (objectBaseType == null)
				if (objects != null)
					if (objects.Count == 0 && obj != null)
						objectBaseType = obj.GetType();
			if (objectBaseType == null)
				if (objects != null)
					if (objects.Count > 0) // Note that we might redundant code here, as objectBaseType could have been set in the previous if statement
						objectBaseType = objects[0].GetType();
			// The list may be an FxObject[] from deserialization, which has a fixed size. It is
			// copied into an ArrayList before inserting.
			ArrayList col = objects as ArrayList;
			if (col == null)
			{
				if (objects == null)
					col = new ArrayList();
				else
					col = new ArrayList(objects);
				objects = col;
			}
			int i = col.IndexOf(obj);
			if (i == -1) // i is used like this, because objects might reimplement IndexOf to do more checking that Contains
			{
				// Sorted insertion applies only to cached collections whose class has sort
				// properties. Only the first sort property is used. The new object goes before the
				// first existing object whose value is greater. With int values 2, 5, 9, inserting
				// 6 gives position 2.
				if (IsCached
					&& Filter.FilteredClassInfo != null
					&& Filter.FilteredClassInfo.SortProperties != null
					&& Filter.FilteredClassInfo.SortProperties.Count > 0)
				{
					try
					{
						int posInserted = 0;
						FxClassPropertyInfo sortProperty = Filter.FilteredClassInfo.SortProperties[0] as FxClassPropertyInfo;
						if (sortProperty != null)
						{
							object newPropertyValue = sortProperty.GetValue(obj);
							foreach (FxObject oldObj in objects)
							{
								object oldPropertyValue = sortProperty.GetValue(oldObj);
								if (oldPropertyValue == null && newPropertyValue == null)
									break;
								if (oldPropertyValue != null && newPropertyValue != null)
								{
									if (sortProperty.Property != null && sortProperty.Property.PropertyType == typeof(int))
									{
										try
										{
											int oldV = (int) oldPropertyValue;
											int newV = (int) newPropertyValue;
											if (oldV > newV)
												break;
										}
										catch
										{
											// Values of other types are compared by ToString with
											// CompareTo, so "10" sorts before "9". When only one
											// side is null the scan never stops there; when both
											// are null it stops.
											if (oldPropertyValue.ToString().CompareTo(newPropertyValue.ToString()) > 0)
												break;
										}
									}
									else
									{
										if (oldPropertyValue.ToString().CompareTo(newPropertyValue.ToString()) > 0)
											break;
									}
								}
								posInserted++;
							}
						}
						col.Insert(posInserted, obj);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("ERROR in FxCollection.RecordInsertedHandler: " + ex.Message);
						col.Add(obj);
					}
				}
				else
				{
					col.Add(obj);
				}
			}
			else
			{
				FxObject obj2 = (FxObject) col[i];
				// True means the incoming object replaces the one already held. Without a version
				// property the replacement always happens. With one, it happens only when the
				// incoming version is strictly greater: held 4 with incoming 5 replaces, while
				// held 4 with incoming 4 keeps the held object.
				bool objectOlderThanCollection = true;
				if (obj2.HasVersionProperty)
				{
					FxClassPropertyInfo versionProperty = obj2.ClassInfo.VersionProperty;
					// Falls back to the version property of the top table when the class itself
					// declares none.
					if (versionProperty == null)
						versionProperty = obj2.TopTableTypeInfo.VersionProperty;
					int version0 = (int) versionProperty.GetValue(obj2);
					int version1 = (int) versionProperty.GetValue(obj);
					objectOlderThanCollection = version1 > version0;
					if (version0 > version1)
						Trace.WriteLine("Discarding inserted record because collection has a more recent version");
				}
				if (objectOlderThanCollection)
				{
					col[i] = obj;
				}
			}

			CheckCommands();
		}

		/// <summary>
		/// The event handler provided by FxCollection that internally manages the Record updated event.
		/// This event handler will update the object in the collection.
		/// </summary>
		/// <param name="sender">The object that fired the event.</param>
		/// <param name="e">The event argument to pass: The FieldUpdateEventArgs.</param>
		public void RecordUpdatedHandler(object sender, FxRecordUpdatedEventArgs e)
		{
			// Routes an update by two facts, whether the object still matches the filter and
			// whether it is already held. A match that is not held is inserted. A held object that
			// no longer matches is deleted. A held match is replaced in place.
			FxObject obj = e.GetUpdatedObject();
			if (objectBaseType != null)
				if (!objectBaseType.IsAssignableFrom(obj.GetType()))
					// Try to load the excerpt
					obj = e.Record.GetExcerpt(objectBaseType);
			bool apply = filter.MatchesObject(obj);
			bool contained = objects != null && objects.Contains(e.Record);
			if (apply && !contained)
			{
				FxRecordUpdatedEventArgs e2 = new FxRecordUpdatedEventArgs(FxDBOperation.RecordInserted, obj);
				RecordInsertedHandler(sender, e2);
			} 
			else if (!apply && contained)
			{
				FxRecordUpdatedEventArgs e2 = new FxRecordUpdatedEventArgs(e.Record);
				RecordDeletedHandler(sender, e2);
			}
			else if (apply && contained)
			{
				ArrayList objs2 = objects as ArrayList;
				if (objs2 == null)
				{
					objs2 = new ArrayList();
					objs2.AddRange(objects);
					objects = objs2;
				}
				int i = objs2.IndexOf(e.Record);
				objs2[i] = obj;
				// The selection is patched by assigning the field directly, not through
				// SelectedRows. The updated object keeps its position in the selection, and no
				// selection event or cache locking runs.
				if (selectedRows != null && selectedRows.Contains(e.Record))
				{
					ArrayList selection = new ArrayList();
					selection.AddRange(selectedRows);
					i = selection.IndexOf(e.Record);
					selection.Remove(e.Record);
					selection.Insert(i, obj);
					selectedRows = selection;
				}
				if (IsCached 
					&& Filter.FilteredClassInfo != null 
					&& Filter.FilteredClassInfo.SortProperties != null
					&& Filter.FilteredClassInfo.SortProperties.Count > 0)
				{
					try
					{
						int posInserted = 0;
						FxClassPropertyInfo sortProperty = Filter.FilteredClassInfo.SortProperties[0] as FxClassPropertyInfo;
						if (sortProperty != null)
						{
							object newPropertyValue = sortProperty.GetValue(obj);
							foreach (FxObject oldObj in objects)
							{
								object oldPropertyValue = sortProperty.GetValue(oldObj);
								if (oldPropertyValue == null && newPropertyValue == null)
									break;
								if (oldPropertyValue != null && newPropertyValue != null)
								{
									if (sortProperty.Property != null && sortProperty.Property.PropertyType == typeof(int))
									{
										try
										{
											int oldV = (int) oldPropertyValue;
											int newV = (int) newPropertyValue;
											if (oldV > newV)
												break;
										}
										catch
										{
											if (oldPropertyValue.ToString().CompareTo(newPropertyValue.ToString()) > 0)
												break;
										}
									}
									else
									{
										if (oldPropertyValue.ToString().CompareTo(newPropertyValue.ToString()) > 0)
											break;
									}
								}
								posInserted++;
							}
						}
						// The scan counted the object itself, which is still in the list. Example:
						// values 1, 3, 5, 7, and the 3 at index 1 becomes 6. The scan stops at 7
						// with posInserted 3, so the object is removed from index 1 and inserted
						// at 2, giving 1, 5, 6, 7. When i equals posInserted - 1 the object is
						// already in place.
						if (i != posInserted-1)
						{
							objs2.RemoveAt(i);
							objs2.Insert(posInserted > i ? posInserted-1 : posInserted, obj);
						}
					}
					catch (Exception ex)
					{
						Trace.WriteLine("ERROR in FxCollection.RecordUpdatedHandler: " + ex.Message);
					}
				}
				CheckCommands();
			}
		}

		/// <summary>
		/// The event handler provided by FxCollection that internally manages the Record deleted event.
		/// This event handler will remove the deleted object if it exists from the collection.
		/// </summary>
		/// <param name="sender">The object that fired the event.</param>
		/// <param name="e">The event argument to pass: The FieldUpdateEventArgs.</param>
		public void RecordDeletedHandler(object sender, FxRecordUpdatedEventArgs e)
		{
			// Removes the deleted record from the list. If that record was selected, the selection
			// is updated through the SelectedRows setter, so the events and cache locks run.
			if (objects != null && objects.Contains(e.Record))
			{
				ArrayList objs2 = objects as ArrayList;
				if (objs2 == null)
				{
					objs2 = new ArrayList();
					objs2.AddRange(objects);
					objects = objs2;
				}
				int i = objs2.IndexOf(e.Record);
				objs2.RemoveAt(i);
				if (selectedRows != null && selectedRows.Contains(e.Record))
				{
					ArrayList selection = new ArrayList();
					selection.AddRange(selectedRows);
					selection.Remove(e.Record);
					// When the removal empties the selection and rows remain, the row now at the
					// deleted index is selected. If the deleted row was the last one, the new last
					// row is selected instead. With three rows and index 2 deleted, index 1 is
					// selected.
					if (selection.Count <= 0 && objs2.Count > 0)
					{
						if (i >= objs2.Count) i--;
						FxObject lastObj = ((FxObject) objs2[i]).GetFullObject();
						selection.Add(lastObj);
					}
					SelectedRows = selection;
				}
				CheckCommands();
			}
		}

		/// <summary>
		/// Copies the state of this collection to the target collection.
		/// </summary>
		/// <param name="target">The collection that receives the values.</param>
		public override void CloneTo(FxObject target)
		{
			// The filter is cloned so condition changes stay separate, but the objects list
			// reference is shared. Selection, parent, handlers and command flags are not copied.
			FxCollection c = (FxCollection) target;
			c.filter = (FxFilter) this.filter.Clone();
			c.propertyInfo = this.propertyInfo;
			c.objectBaseType = this.objectBaseType;
			c.objects = this.objects;
			c.addType = this.addType;
		}

		/// <summary>
		/// Returns a list of FxDataGridColumn objects that represent the column order of the matrix.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		IList IFxMatrix.ColumnOrder
		{
			get { return columnOrder; }
		}

		/// <summary>
		/// Gets or sets the index of the sorting column.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public int SortColumnIndex
		{
			set{ sortColumnIndex = value; }
			get{ return sortColumnIndex; }
		}

		[NonSerialized]
		private bool sortIsAscendig = false;

		/// <summary>
		/// Gets or sets a value indicating whether the sorting is ascending.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the sorting is ascending; otherwise, <c>false</c>.
		/// </value>
		[FxProperty(NoDB=true, NoUI=true)]
		public bool SortIsAscending
		{
			set{ sortIsAscendig = value; }
			get{ return sortIsAscendig; }
		}

		[NonSerialized]
		private bool lockedViewer = false;

		/// <summary>
		/// Occurs when [locked viewer changed].
		/// </summary>
		[field: NonSerialized]
		public event EventHandler LockedViewerChanged;

		/// <summary>
		/// Gets or sets a value indicating whether the friendly name of the collection owner must be used as the viewer name.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the friendly name of the collection owner must be used as the viewer name.
		/// </value>
		[FxProperty(NoDB=true, NoUI=true)]
		public bool LockedViewer
		{
			get { return lockedViewer; }
			set 
			{
				if (lockedViewer != value)
				{
					lockedViewer = value;
					Filter.LockedViewer = value;
					if (LockedViewerChanged != null)
						LockedViewerChanged(this, EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets a value indicating whether the system (server or client) must raise the MatrixCellMouseOver event for the matrix.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public bool NotifyOnMouseOver
		{
			get { return false; }
		}

		/// <summary>
		/// When NotifyOnMouseOver is true, this property contains the row or object, indicated by RowIndex property of the cell,
		/// over which the mouse passed.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public object MouseOverRow
		{
			set { }
			get { return null;}
		}

		/// <summary>
		/// Gets the type of the <see cref="Filter"/>
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		Type IFxMatrix.BaseType
		{
			get	{ return this.filter.Type; }
		}

		/// <summary>
		/// Gets the view (grid or card) for the matrix.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		View IFxMatrix.View
		{
			get
			{ 
				FxClassInfo ci = filter.FilteredClassInfo;
				View view = ci.FxClassAttribute.MatrixView; 
				// Walks up the base classes until one sets MatrixView explicitly. If none does,
				// the topmost class's value is used.
				while (!ci.FxClassAttribute.MatrixViewSet && ci.BaseClassInfo != null)
				{
					ci = ci.BaseClassInfo;
					view = ci.FxClassAttribute.MatrixView;
				}
				return view;
			}
		}


		/// <summary>
		/// Implements default event handler for objects.
		/// </summary>
		void IFxMatrix.DefaultAction()
		{
			MethodInfo mi = null;
			if (selectedRows != null && selectedRows.Count > 0)
			{
				foreach(FxObject o in selectedRows)
				{
					Type objectClass = o.RealObjectType;
					mi = objectClass.GetMethod("DefaultObjectAction");
					if (mi != null)
						mi.Invoke(o, null);
				}
			}
		}

		/// <summary>
		/// Gets the available commands.
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		FxMatrixCommands IFxMatrix.Commands
		{
			get
			{
				// Only the session access level decides this. UpdateAccess adds SortRows only when
				// the class has sort properties.
				FxMatrixCommands c = 0;
				FxAccessLevel al = Filter.FilteredClassInfo.ClientSessionInfo.AccessLevel;
				if ((al & FxAccessLevel.ReadAccess) == FxAccessLevel.ReadAccess)
					c |= FxMatrixCommands.RefreshMatrix | FxMatrixCommands.PrintRows | FxMatrixCommands.ExportRows;
				if ((al & FxAccessLevel.UpdateAccess) == FxAccessLevel.UpdateAccess)
				{
					c |= FxMatrixCommands.EditRow;
					if ((Filter.FilteredClassInfo.SortProperties != null) && (Filter.FilteredClassInfo.SortProperties.Count > 0))
						c |= FxMatrixCommands.SortRows;
				}
				if ((al & FxAccessLevel.AddNewAccess) == FxAccessLevel.AddNewAccess)
					c |= FxMatrixCommands.AddNewRow;
				if ((al & FxAccessLevel.DeleteAccess) == FxAccessLevel.DeleteAccess)
					c |= FxMatrixCommands.DeleteRow | FxMatrixCommands.ClearMatrix;
				return c;
			}
		}

		/// <summary>
		/// Edits only the selected objects that are not read-only. In an edit dialog (Mesh), the
		/// changes go to the parent, and the local row handlers are told of each replacement (as
		/// delete plus insert) or update.
		/// </summary>
		[FxCommand(Sites=FxCommandSites.EditButton)]
		public void EditRows()
		{
			try
			{
				if (SelectedRows != null && SelectedRows.Count > 0)
				{
					List<FxObject> objectsToEdit = new List<FxObject>();
					foreach (FxObject objectToEdit in selectedRows)
						if (!objectToEdit.ReadOnly)
							objectsToEdit.Add(objectToEdit);
					if (objectsToEdit.Count > 0)
					{
						FxObject[] editedObjects = null;
						DialogResult result;
						using (IFxForm win = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.DeferredEditor, objectsToEdit, parent != null && parent.IsEditClone ? parent : null, Mesh))
						{
							result = win.ShowDialog();
							if (result == DialogResult.OK)
							{
								if (Mesh) 
									editedObjects = win.Viewer.EditedObjects;
								else
									selectedObjects = null;
								if (FxFramework.IsClient)
								{
									foreach (FxObject sel in objectsToEdit)
										sel.ModifyObjectByUser();
								}
							}
						}
						if (result == DialogResult.OK && Mesh)
						{
							for (int i = 0; i < objectsToEdit.Count; i++)
							{
								FxObject oldObject = objectsToEdit[i];
								// Assumes EditedObjects has the same order and length as
								// objectsToEdit.
								FxObject editedObject = editedObjects[i];
								bool objectReplaced = false;
								// Only dirty objects are passed to the parent. A clean one is
								// reported as updated.
								if (editedObject.Dirty)
									objectReplaced = parent.UpdateChildObject(oldObject, editedObject);
								if (objectReplaced)
								{
									if (rowDeletedHandlers != null)
									{
										FxRecordUpdatedEventArgs args = new FxRecordUpdatedEventArgs((FxReference)oldObject);
										foreach (FxRecordUpdatedEventHandler updateHandler in rowDeletedHandlers)
											updateHandler(null, args);
									}
									if (rowAddedHandlers != null)
									{
										FxRecordUpdatedEventArgs args = new FxRecordUpdatedEventArgs(FxDBOperation.RecordInserted, editedObject);
										foreach (FxRecordUpdatedEventHandler insertHandler in rowAddedHandlers)
											insertHandler(null, args);
									}
								}
								else
								{
									if (rowUpdatedHandlers != null)
									{
										FxRecordUpdatedEventArgs args = new FxRecordUpdatedEventArgs(FxDBOperation.RecordUpdated, editedObject);
										args.DontGetCachedVersion = true;
										foreach (FxRecordUpdatedEventHandler updateHandler in rowUpdatedHandlers)
											updateHandler(null, args);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
			}
		}

		[NonSerialized]
		private bool editRowsEnabled = false;

		/// <summary>
		/// When the condition changes, the name of the command must change accordingly, because the messages
		/// related to the event are different.
		/// </summary>
		[field: NonSerialized]
		public event EventHandler EditRowsEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool EditRowsEnabled
		{
			get { return editRowsEnabled; }
			set
			{
				if (this.editRowsEnabled != value)
				{
					this.editRowsEnabled = value;
					if (EditRowsEnabledChanged != null)
						EditRowsEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		[NonSerialized]
		private bool editRowsVisible = true;
		[field: NonSerialized]
		public event EventHandler EditRowsVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool EditRowsVisible
		{
			get { return editRowsVisible; }
			set
			{
				if (this.editRowsVisible != value)
				{
					this.editRowsVisible = value;
					if (EditRowsVisibleChanged != null)
						EditRowsVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxCommand(Sites=FxCommandSites.EditButton)]
		public void AddNewRow()
		{
			// The type to create is AddType if set. Otherwise it is the filter type, unless an
			// IsEqualTo condition holds a Type; the loop does not stop, so the last such condition
			// wins.
			Type classToInstance = addType != null ? addType : filter.Type;
			if (addType == null && filter.Conditions != null && filter.Conditions.Count > 0)
			{
				foreach (FxCondition cond in filter.Conditions)
				{
					if (cond.Operator == FxOperator.IsEqualTo && cond.Value is Type)
					classToInstance = cond.Value as Type;
				}
			}
			MethodInfo canAddObjectMethod = null;
			bool canAdd = true;
			// Selected objects whose type lacks CanAddObject are skipped. The first one returning
			// true allows the add. If the last one that declares the method returns false, the add
			// is refused.
			if (SelectedRows != null && selectedRows.Count > 0)
			{
				foreach (FxObject o in selectedRows)
				{
					canAddObjectMethod = o.RealObjectType.GetMethod("CanAddObject");
					if (canAddObjectMethod != null)
					{
						canAdd = (bool) canAddObjectMethod.Invoke(o, null);
						if (canAdd) break;
					}
				}
			}
			
			if (canAdd)
			{
				DialogResult result = DialogResult.OK;
				// The user picks the class only when more than one concrete class could be
				// created.
				if (NonAbstractDescendantClasses(classToInstance) > 1)
				{
					// If there are sons from type, allow the user to select one.
					FxClassSelector classAskForm = new FxClassSelector(classToInstance);
					using (IFxForm win = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Dialog, new FxObject[] { classAskForm }, null, false))
					{
						result = win.ShowDialog();
						if (result == DialogResult.OK)
							classToInstance = classAskForm.Type;
					}
				}
				if (result == DialogResult.OK)
				{
					FxObject dbObj = (FxObject) Activator.CreateInstance(classToInstance);
					// Copies equality conditions on reference properties into the new object, such
					// as the parent link, so it matches this collection's filter.
					foreach (FxCondition filterCond in filter.Conditions)
					{
						if (filterCond.Operator == FxOperator.IsEqualTo && filterCond.PropertyInfo.Property.PropertyType == typeof(FxReference))
							filterCond.PropertyInfo.SetValue(dbObj, filterCond.Value);
					}
					using (IFxForm win = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Dialog, new FxObject[] { dbObj }, Mesh ? parent : null, Mesh))
					{
						result = win.ShowDialog();
						if (result == DialogResult.OK)
						{
							IFxObjectViewer interactiveViewer = win.Viewer;
							dbObj = interactiveViewer.EditedObjects[0];
						}
					}
					if (result == DialogResult.OK)
					{
						if (Mesh)
						{
							parent.InsertChildObject(dbObj);
							if (rowAddedHandlers != null)
							{
								FxRecordUpdatedEventArgs args = new FxRecordUpdatedEventArgs(FxDBOperation.RecordInserted, dbObj);
								foreach (FxRecordUpdatedEventHandler insertHandler in rowAddedHandlers)
									insertHandler(null, args);
							}
						}
						FxObject objToSelect = null;
						// The dialog may hand back an edit clone. The cached instance is selected
						// in that case.
						if (dbObj.IsEditClone)
							objToSelect = dbObj.GetCachedVersion();
						SelectedRows = new FxObject[] { objToSelect != null ? objToSelect : dbObj };
					}
				}
			}
		}

		[NonSerialized]
		private bool addNewRowVisible = true;
		[field: NonSerialized]
		public event EventHandler AddNewRowVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool AddNewRowVisible
		{
			get { return addNewRowVisible; }
			set
			{
				if (this.addNewRowVisible != value)
				{
					this.addNewRowVisible = value;
					if (AddNewRowVisibleChanged != null)
						AddNewRowVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Counts the type itself when it is concrete, plus every concrete descendant. An abstract
		/// base with two concrete subclasses gives 2.
		/// </summary>
		private static int NonAbstractDescendantClasses(Type type)
		{
			FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(type);
			int nClasses = 0;
			if (!ci.FxClassAttribute.Abstract)
				nClasses++;
			foreach (FxClassInfo subCi in ci.DescendantClasses)
				if (!subCi.FxClassAttribute.Abstract)
					nClasses++;
			return nClasses;
		}

		[FxCommand(Sites=FxCommandSites.EditButton)]
		public void DeleteRows()
		{
			if (SelectedRows != null && SelectedRows.Count > 0)
			{
				bool confirm = true;
				// When the base type declares DeleteRows, the selected objects take part in order,
				// skipping read-only and deleted ones. In Mesh mode the first eligible object
				// confirms directly. A deny message stops the whole delete. Otherwise the first
				// object whose DeleteRows returns true confirms; if none does, the last answer
				// decides.
				if (ObjectBaseType != null)
				{
					MethodInfo mi = ObjectBaseType.GetMethod("DeleteRows");
					if (mi != null)
					{
						foreach(FxObject selectedObj in selectedRows)
						{
							if (selectedObj.ReadOnly) continue;
							if (selectedObj.Deleted) continue;
							if (Mesh)
							{
								confirm = true;
								break;
							}

							// Check deny delete
							string message = selectedObj.DenyDeletionMessage();
							if (message != null)
							{
								FxFramework.Client.ApplicationMessages.ShowMessageBox(message, "!strMessageBoxTitleDeleteObject", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
								return;
							}

							// We don't know how object wants to handle deletion, let it tell.
							confirm = (bool) mi.Invoke(selectedObj, new object[] { filter } );
							if (!confirm) continue;
							break;
						}
					}
				}
				if (confirm)
				{
					DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDeleteQuestion", "!strMessageBoxTitleDeleteObject", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
					if (result == DialogResult.Yes)
					{
						// Each row is checked again. Denied rows get their own warning and are
						// skipped. In Mesh mode the delete goes to the parent and the local
						// handlers; otherwise the cached instance is deleted.
						foreach (FxObject o in SelectedRows)
						{
							string message = o.DenyDeletionMessage();
							if (message == null)
							{
								if (o.ReadOnly) continue;
								if (o.Deleted) continue;
								if (Mesh)
								{
									if (!parent.IsChildDeleted(o))
									{
										parent.DeleteChildObject(o);
										if (rowDeletedHandlers != null)
										{
											FxRecordUpdatedEventArgs args = new FxRecordUpdatedEventArgs((FxReference)o);
											foreach (FxRecordUpdatedEventHandler deleteHandler in rowDeletedHandlers)
												deleteHandler(null, args);
										}
									}
								}
								else
									o.GetCachedVersion().Delete();
							}
							else
								FxFramework.Client.ApplicationMessages.ShowMessageBox(message, "!strMessageBoxTitleDeleteObject", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
						}
					}
				}
			}

		}

		[NonSerialized]
		private bool deleteRowsEnabled = false;
		[field: NonSerialized]
		public event EventHandler DeleteRowsEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool DeleteRowsEnabled
		{
			get { return deleteRowsEnabled; }
			set { 
				if (deleteRowsEnabled != value)
				{
					deleteRowsEnabled = value;
					if (DeleteRowsEnabledChanged != null)
						DeleteRowsEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		[NonSerialized]
		private bool deleteRowsVisible = true;
		[field: NonSerialized]
		public event EventHandler DeleteRowsVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool DeleteRowsVisible
		{
			get { return deleteRowsVisible; }
			set
			{
				if (deleteRowsVisible != value)
				{
					deleteRowsVisible = value;
					if (DeleteRowsVisibleChanged != null)
						DeleteRowsVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxCommand(LayoutAtEnd = true, Sites=FxCommandSites.EditButton)]
		public void Export()
		{
			try
			{
				MethodInfo mi = null;
				// The viewer export runs unless every selected object that declares ExportObject
				// returned false.
				bool definedAction = true;
				if (selectedRows != null && selectedRows.Count > 0)
				{
					foreach(FxObject o in selectedRows)
					{
						mi = o.RealObjectType.GetMethod("ExportObject");
						if (mi != null)
						{
							definedAction = (bool) mi.Invoke(o, null);
							if (definedAction)
								break;
						}
					}
				}
				if (definedAction)
				{
					foreach(IFxViewer viewer in Viewers)
					{
						IFxContentViewer cc = MatrixContentViewer(viewer);
						Type tc = cc.GetType();
						mi = tc.GetMethod("Export");
						mi.Invoke(cc, null);
					}
				}
			}
			catch (Exception exc)
			{
				if (FxFramework.IsClient)
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strFailExportMessage", exc, "!strFailExportTitle", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
				Trace.WriteLine("Fail exporting data: " + exc.Message);
			}
		}
		[NonSerialized]
		private bool exportEnabled = false;
		[field: NonSerialized]
		public event EventHandler ExportEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool ExportEnabled
		{
			get { return exportEnabled; }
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

		[NonSerialized]
		private bool exportVisible = true;
		[field: NonSerialized]
		public event EventHandler ExportVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool ExportVisible
		{
			get { return exportVisible; }
			set 
			{
				if (exportVisible != value)
				{
					exportVisible = value;
					if (ExportVisibleChanged != null)
						ExportVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.EditButton)]
		public void Print()
		{
			MethodInfo mi = null;
			// Same rule as Export, using PrintObject.
			bool definedAction = true;
			if (selectedRows != null && selectedRows.Count > 0)
			{
				foreach(FxObject o in selectedRows)
				{
					mi = o.RealObjectType.GetMethod("PrintObject");
					if (mi != null)
					{
						definedAction = (bool) mi.Invoke(o, null);
						if (definedAction)
							break;
					}
				}
			}
			if (definedAction)
			{
				foreach(IFxViewer viewer in Viewers)
				{
					IFxContentViewer cc = MatrixContentViewer(viewer);
					Type tc = cc.GetType();
					mi = tc.GetMethod("Print");
					mi.Invoke(cc, null);
				}
			}
		}
		
		[NonSerialized]
		private bool printEnabled = false;
		
		[field: NonSerialized]
		public event EventHandler PrintEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool PrintEnabled
		{
			get { return printEnabled; }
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

		[NonSerialized]
		private bool printVisible = true;
		[field: NonSerialized]
		public event EventHandler PrintVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool PrintVisible
		{
			get { return printVisible; }
			set
			{ 
				if (printVisible != value)
				{
					printVisible = value;
					if (PrintVisibleChanged != null)
						PrintVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.EditButton)]
		public void Search()
		{
			foreach(IFxViewer viewer in Viewers)
			{
				IFxContentViewer cc = MatrixContentViewer(viewer);
				Type tc = cc.GetType();
				MethodInfo mi = tc.GetMethod("Search");
				mi.Invoke(cc, null);
			}
		}

		[NonSerialized]
		private bool searchEnabled = false;
		[field: NonSerialized]
		public event EventHandler SearchEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool SearchEnabled
		{
			get { return searchEnabled; }
			set
			{ 
				if (searchEnabled != value)
				{
					searchEnabled = value;
					if (SearchEnabledChanged != null)
						SearchEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		[NonSerialized]
		private bool searchVisible = true;
		[field: NonSerialized]
		public event EventHandler SearchVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool SearchVisible
		{
			get { return searchVisible; }
			set
			{
				if (searchVisible != value)
				{
					searchVisible = value;
					if (SearchVisibleChanged != null)
						SearchVisibleChanged(this, EventArgs.Empty);
				}
			}

		}
		[FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.EditButton)]
		public void SelectAll()
		{
			foreach(IFxViewer viewer in Viewers)
			{
				IFxContentViewer cc = MatrixContentViewer(viewer);
				Type tc = cc.GetType();
				MethodInfo mi = tc.GetMethod("SelectAll");
				mi.Invoke(cc, null);
			}
		}
		[NonSerialized]
		private bool selectAllEnabled = false;
		[field: NonSerialized]
		public event EventHandler SelectAllEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool SelectAllEnabled
		{
			get { return selectAllEnabled; }
			set
			{
				if (selectAllEnabled != value)
				{
					selectAllEnabled = value;
					if (SelectAllEnabledChanged != null)
						SelectAllEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		[NonSerialized]
		private bool selectAllVisible = true;
		[field: NonSerialized]
		public event EventHandler SelectAllVisibleChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool SelectAllVisible
		{
			get { return selectAllVisible; }
			set
			{
				if (selectAllVisible != value)
				{
					selectAllVisible = value;
					if (SelectAllVisibleChanged != null)
						SelectAllVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		[FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.EditButton)]
		public void SelectNone()
		{
			foreach(IFxViewer viewer in Viewers)
			{
				IFxContentViewer cc = MatrixContentViewer(viewer);
				Type tc = cc.GetType();
				MethodInfo mi = tc.GetMethod("SelectNone");
				mi.Invoke(cc, null);
			}
		}

		/// <summary>
		/// El visor de matriz de un visor de la colección: el de su propiedad Matrix en un visor de objeto, o el
		/// visor de matriz que la muestra
		/// </summary>
		private static IFxContentViewer MatrixContentViewer(IFxViewer viewer)
		{
			// Object viewers show the collection through the property named "Matrix", so its
			// content viewer is taken from there. Any other viewer is taken to be the matrix
			// viewer itself.
			return viewer is IFxObjectViewer ? ((IFxWrappedPropertyViewer)((IFxObjectViewer)viewer).GetPropertyViewer("Matrix")).Content : (IFxContentViewer)viewer;
		}

		[NonSerialized]
		private bool selectNoneEnabled = false;
		
		[field: NonSerialized]
		public event EventHandler SelectNoneEnabledChanged;

		[FxProperty(NoDB=true, NoUI=true)]
		public bool SelectNoneEnabled
		{
			get { return selectNoneEnabled; }
			set
			{
				if (selectNoneEnabled != value)
				{ 
					selectNoneEnabled = value;
					if (SelectNoneEnabledChanged != null)
						SelectNoneEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		[NonSerialized]
		private bool selectNoneVisible = true;
		
		[field: NonSerialized]
		public event EventHandler SelectNoneVisibleChanged;
		
		[FxProperty(NoDB=true, NoUI=true)]
		public bool SelectNoneVisible
		{
			get { return selectNoneVisible; }
			set 
			{
				if (selectNoneVisible != value)
				{
					selectNoneVisible = value;
					if (SelectNoneVisibleChanged != null)
						SelectNoneVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		[NonSerialized]
		private bool hideCommands = false;

		/// <summary>
		/// Recomputes the command flags on the client only; on the server it does nothing. Each
		/// setter raises its changed event only when its value differs.
		/// </summary>
		internal void CheckCommands()
		{
			if (FxFramework.IsClient)
			{
				FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(filter.Type);
				// A class without session info gets full access.
				FxAccessLevel accessLevel = ci.SessionInfo != null ? ci.SessionInfo.AccessLevel : FxAccessLevel.Total;
				FxMatrixCommands mc = ci.FxClassAttribute.MatrixCommands;
				if (propertyInfo != null && propertyInfo.FxPropertyAttribute._MatrixCommands != null)
					mc = this.propertyInfo.FxPropertyAttribute.MatrixCommands;
                // If in edit dialog, hide new row, delete row, export and print commands (but not Matrix menu)
                // also hide the selection filter commands (search, all, none)
				if (parent != null
					&& parent.IsEditClone
					&& this.propertyInfo.SelectionProperty != null
					&& (mc & FxMatrixCommands.SearchRow) != FxMatrixCommands.SearchRow
					&& (mc & FxMatrixCommands.SelectAll) != FxMatrixCommands.SelectAll
					&& (mc & FxMatrixCommands.SelectNone) != FxMatrixCommands.SelectNone)
					mc = 0;
				// Edit, add and delete need the access right, the command bit and hideCommands
				// off. Export and print are also hidden inside an edit dialog. Search and the
				// selection commands follow only their command bits.
				EditRowsVisible = (accessLevel & FxAccessLevel.UpdateAccess) == FxAccessLevel.UpdateAccess && (mc & FxMatrixCommands.EditRow) == FxMatrixCommands.EditRow && !hideCommands;
				AddNewRowVisible = (accessLevel & FxAccessLevel.AddNewAccess) == FxAccessLevel.AddNewAccess && (mc & FxMatrixCommands.AddNewRow) == FxMatrixCommands.AddNewRow && !hideCommands;
				DeleteRowsVisible = (accessLevel & FxAccessLevel.DeleteAccess) == FxAccessLevel.DeleteAccess && (mc & FxMatrixCommands.DeleteRow) == FxMatrixCommands.DeleteRow && !hideCommands;
				ExportVisible = (Parent == null || !Parent.IsEditClone) && (mc & FxMatrixCommands.ExportRows) == FxMatrixCommands.ExportRows && !hideCommands;
				PrintVisible = (Parent == null || !Parent.IsEditClone) && (mc & FxMatrixCommands.PrintRows) == FxMatrixCommands.PrintRows && !hideCommands;
				SearchVisible = (mc & FxMatrixCommands.SearchRow) == FxMatrixCommands.SearchRow;
				SelectAllVisible = (mc & FxMatrixCommands.SelectAll) == FxMatrixCommands.SelectAll;
				SelectNoneVisible = (mc & FxMatrixCommands.SelectNone) == FxMatrixCommands.SelectNone;

				FxDatabaseCommand ldbc = null;
				if (parent != null && parent.IsEditClone)
					ldbc = parent.DatabaseCommand;
                // Check if in edit dialog, we want to remove not inserted or deleted 
                // objects of the original list to show inserted objects of the edit dialog list
                ArrayList visibleObjects = new ArrayList();
                if (objects != null)
                    foreach(FxObject o in objects)
                        if (ldbc == null || !ldbc.IsObjectDeleted(o))
                            visibleObjects.Add(o);
				if (ldbc != null)
				{
					visibleObjects.AddRange(ldbc.GetInsertedObjectsOfType(filter.Type));
                }

				// Export and print are enabled when at least one visible row exists, counting
				// pending inserts and excluding pending deletes of the edit dialog.
				bool teODBOPermissions = visibleObjects != null && visibleObjects.Count > 0;
				bool teODBPermissions = false;

                bool canEditObjects = false;
                bool editableSelection = false;
                bool canEditSelection = true;
                bool canDelSelection = true;
                if (teODBOPermissions)
                {
                    foreach (FxObject o in visibleObjects)
                    {
                        if (!o.ReadOnly)
                        {
                            canEditObjects = true;
                            break;
                        }
                    }
                    teODBPermissions = (selectedRows != null && selectedRows.Count > 0);
                    if (teODBPermissions)
                    {
                        if (canEditObjects)
                        {
                            foreach (FxObject o in selectedRows)
                            {
                                if (o != null && !o.ReadOnly)
                                {
                                    editableSelection = true;
                                    Type otherType = o.RealObjectType;
                                    // Selected objects of a subclass must also have edit or delete
                                    // rights and command bits in their own class.
                                    if (!filter.Type.Equals(otherType))
                                    {
                                        FxClassInfo otherCi = FxFramework.Framework.Reflector.GetClassInfo(otherType);
                                        canEditSelection = canEditSelection && (otherCi.SessionInfo.AccessLevel & FxAccessLevel.UpdateAccess) == FxAccessLevel.UpdateAccess && (otherCi.FxClassAttribute.MatrixCommands & FxMatrixCommands.EditRow) == FxMatrixCommands.EditRow;
                                        canDelSelection = canDelSelection && (otherCi.ClientSessionInfo.AccessLevel & FxAccessLevel.DeleteAccess) == FxAccessLevel.DeleteAccess && (otherCi.FxClassAttribute.MatrixCommands & FxMatrixCommands.DeleteRow) == FxMatrixCommands.DeleteRow;
                                    }
                                }
                            }
                        }
                    }
                }
				EditRowsEnabled = editableSelection ? canEditSelection : false;
				DeleteRowsEnabled = editableSelection ? canDelSelection : false;
				ExportEnabled = teODBOPermissions;
				PrintEnabled = teODBOPermissions;
				SearchEnabled = true;
				SelectAllEnabled = true;
				SelectNoneEnabled = true;
			}
		}

		#region IFxMatrix Members

		[NonSerialized]
		private List<EventHandler> refreshed;
				
		event EventHandler IFxMatrix.Refreshed
		{
			add
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "IFxNode.Refreshed += " + value.Target.GetType().Name + "!" + value.Method.DeclaringType.Name + "." + value.Method.Name, this.ToString());
				if (refreshed == null)
				{
					refreshed = new List<EventHandler>();
					AttachToFilterChangedEvent();
				}
				refreshed.Add(value);
			}
			remove
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "IFxNode.Refreshed -= " + value.Target.GetType().Name + "!" + value.Method.DeclaringType.Name + "." + value.Method.Name, this.ToString());
				refreshed.Remove(value);
				if (refreshed.Count <= 0)
				{
					refreshed = null;
					DetachFromFilterChangedEvent();
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:Refreshed"/> event.
		/// </summary>
		public virtual void OnRefreshed()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceInfo, "IFxNode.Refreshed fired", this.ToString());
			if (refreshed != null)
			{
				EventHandler[] handlers = refreshed.ToArray();
				foreach (EventHandler handler in handlers)
				{
					Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "Calling " + handler.Method.DeclaringType.Name + "." + handler.Method.Name + " on " + handler.ToString(), this.ToString());
					handler(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Calls must come in pairs and may nest. A filter change while disabled is handled once,
		/// when the count returns to zero. Example: Disable, Disable, change, Enable does nothing;
		/// the second Enable runs FilterChanged.
		/// </summary>
		[NonSerialized]
		private int filterChangedHandlerDisableCount;
		[NonSerialized]
		private bool pendingFilterChangedHandling;

		/// <summary>
		/// Disables the filter changed handler.
		/// </summary>
		public void DisableFilterChangedHandler()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "DisableFilterChangedHandler()", this.ToString());
			filterChangedHandlerDisableCount++;
		}

		/// <summary>
		/// Enables the filter changed handler.
		/// </summary>
		public void EnableFilterChangedHandler()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "EnableFilterChangedHandler()", this.ToString());
			filterChangedHandlerDisableCount--;
			if (filterChangedHandlerDisableCount == 0 && pendingFilterChangedHandling)
				FilterChanged();
		}

		[NonSerialized]
		private FxRecordUpdatedEventHandler filterChangedHandler;

		private void AttachToFilterChangedEvent()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "AttachToFilterChangedEvent()", this.ToString());
			filterChangedHandler = new FxRecordUpdatedEventHandler(FilterChangedHandler);
			this.filter.Changed += filterChangedHandler;
		}

		private void DetachFromFilterChangedEvent()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "DetachFromFilterChangedEvent()", this.ToString());
			filter.Changed -= filterChangedHandler;
			filterChangedHandler = null;
		}

		private void FilterChangedHandler(object sender, FxRecordUpdatedEventArgs e)
		{
			if (filterChangedHandlerDisableCount > 0)
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "FilterChangedHandler() - Ignored", this.ToString());
				pendingFilterChangedHandling = true;
				return;
			}
			FilterChanged();
		}
		
		[NonSerialized]
		private bool doNotReadObjects = false;
		/// <summary>
		/// Gets or sets a value indicating whether collection dont have to read objects.
		/// Useful for properties and methods based collections.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [do not read objects]; otherwise, <c>false</c>.
		/// </value>
		[FxProperty(NoDB = true, NoUI = true)]
		public bool DoNotReadObjects
		{
			get{ return doNotReadObjects; }
			set{ doNotReadObjects = value; }
		}

		/// <summary>
		/// Only drops data that has been loaded. The selection is cleared on the field, so
		/// SelectedRowsChanged is not raised, and then viewers are notified through Refreshed and
		/// NodeUpdated.
		/// </summary>
		private void FilterChanged()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCollectionChanges.TraceVerbose, "FilterChanged", this.ToString());
			if (objects != null)
			{
				objects = null;
				objectBaseType = null;
				if (SelectedRows != null && selectedRows.Count > 0)
				{
					FxObject home;
					foreach (FxObject o in selectedRows)
					{
						home = null;
						FxFramework.Framework.FrameworkCache.GetFxObject(o, o.GetType(), out home);
					}
				}
				selectedRows = null;
				CheckCommands();
				OnRefreshed();
				OnNodeUpdated();
			}
			this.pendingFilterChangedHandling = false;
		}

		[NonSerialized]
		ArrayList rowAddedHandlers;
		/// <summary>
		/// Outside an edit dialog, subscriptions go to the framework's database events. Inside one,
		/// nothing is stored yet, so the handlers are kept here and fired by EditRows, AddNewRow
		/// and DeleteRows.
		/// </summary>
		event FxRecordUpdatedEventHandler IFxMatrix.RowAdded
		{
			add
			{
				if (parent == null || !parent.IsEditClone)
					RecordInserted += value;
				else
				{
					if (rowAddedHandlers == null)
						rowAddedHandlers = new ArrayList();
					rowAddedHandlers.Add(value);
				}
			}
			remove
			{
				// The parent state at removal time decides which list the handler is removed from.
				if (parent == null || !parent.IsEditClone)
					RecordInserted -= value;
				else
					rowAddedHandlers.Remove(value);
			}
		}

		[NonSerialized]
		ArrayList rowUpdatedHandlers;
		event FxRecordUpdatedEventHandler IFxMatrix.RowUpdated
		{
			add
			{
				if (parent == null || !parent.IsEditClone)
					RecordUpdated += value;
				else
				{
					if (rowUpdatedHandlers == null)
						rowUpdatedHandlers = new ArrayList();
					rowUpdatedHandlers.Add(value);
				}
			}
			remove
			{
				if (parent == null || !parent.IsEditClone)
					RecordUpdated -= value;
				else
					rowUpdatedHandlers.Remove(value);
			}
		}

		[NonSerialized]
		ArrayList rowDeletedHandlers;
		event FxRecordUpdatedEventHandler IFxMatrix.RowDeleted
		{
			add
			{
				if (parent == null || !parent.IsEditClone)
					RecordDeleted += value;
				else
				{
					if (rowDeletedHandlers == null)
						rowDeletedHandlers = new ArrayList();
					rowDeletedHandlers.Add(value);
				}
			}
			remove
			{
				if (parent == null || !parent.IsEditClone)
					RecordDeleted -= value;
				else
					rowDeletedHandlers.Remove(value);
			}
		}
		[NonSerialized]
		private bool showSelection = false;

		/// <summary>
		/// Gets a value indicating whether to show selection control in viewer.
		/// </summary>
		/// <value><c>true</c> if [show selection]; otherwise, <c>false</c>.</value>
		[FxProperty(NoDB=true, NoUI=true)]
		bool IFxMatrix.ShowSelection
		{
			get { return showSelection; }
		}

		/// <summary>
		/// Sets a value indicating whether to show selection control in viewer.
		/// </summary>
		/// <value><c>true</c> if [show selection]; otherwise, <c>false</c>.</value>
		internal void SetShowSelection(bool showSelection)
		{
			this.showSelection = showSelection;
		}

		/// <summary>
		/// Sets check state in object.
		/// </summary>
		/// <param name="_object">The _object.</param>
		/// <param name="checkState">State of the check.</param>
		public void SetObjectCheckState(FxObject _object, CheckState checkState)
		{
			// Only raises the event. No check state is stored.
			if (objectCheckStateChanged != null)
				objectCheckStateChanged(this, new FxObjectCheckStateChangedEventArgs(_object, checkState));
		}

		[Serializable]
		public class FxObjectCheckStateChangedEventArgs: EventArgs
		{
			private FxObject _object;
			private CheckState checkState;

			public FxObjectCheckStateChangedEventArgs(FxObject _object, CheckState checkState)
				:base()
			{
				this._object = _object;
				this.checkState = checkState;
			}

			public FxObject Object
			{
				get{ return _object; }
			}

			public CheckState CheckState
			{
				get{ return checkState; }
			}
		}

		public delegate void FxObjectCheckStateChangedEventHandler(object sender, FxObjectCheckStateChangedEventArgs args);
		
		[NonSerialized]
		private FxObjectCheckStateChangedEventHandler objectCheckStateChanged;

		public event FxObjectCheckStateChangedEventHandler ObjectCheckStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { objectCheckStateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { objectCheckStateChanged -= value; }
		}
		#endregion

		protected override void PrepareForView()
		{
			base.PrepareForView();
			KeepUpToDate();
		}

		protected override void UnprepareForView()
		{
			// Undoes PrepareForView in reverse order.
			DontKeepUpToDate();
			base.UnprepareForView();
		}

		[FxProperty(NoDB = true, NoUI = true)]
		public int NewObjectCount
		{
			get { return newObjectCount; }
			set { this.newObjectCount = value; }
		}
		private int newObjectCount = 0;

		public override string ToString()
		{
			return GetType().Name + "#" + GetHashCode().ToString("x")
                + " - Type: " + this.filter.Type.Name + " - Count: " + (objects == null ? "(null)" : objects.Count.ToString()) + " - Selected: " + (selectedRows == null ? "(null)" : selectedRows.Count.ToString()) + " - MustKeepUpToDate: " + MustKeepUpToDate ;
		}

        /// <summary>
        /// Overridden to do nothing, so saving a collection writes nothing.
        /// </summary>
        public override void Save(bool checkVersion)
        {
        }
    }	
}
