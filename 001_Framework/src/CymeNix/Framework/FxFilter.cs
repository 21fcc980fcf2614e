using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Runtime.Remoting;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Framework
{
	/// <summary>Summary description for FxFilter.</summary>
	[Serializable]
	[FxClass(Viewers = FxClassViewers.OnTheFlyEditor, CommandSpans  = 2, CommandDock = System.Windows.Forms.DockStyle.Bottom, Translate = false)]
	public class FxFilter : FxObject, IFxMatrix, ICloneable
	{
		#region Basic Properties

		/// <summary>
		/// The type before filtering.
		/// </summary>
		[NonSerialized] internal Type baseType;

		/// <summary>
		/// Gets or sets the base type (prior to filtering).
		/// </summary>
		/// <value>The base type.</value>
		[FxProperty(NoDB = true, NoUI = true)]
		internal Type BaseType 
		{			
			get { return baseType; }
			// If the class has exactly one non-abstract descendant, that class is stored in place
			// of value. The type choice is shown only when there is more than one.
			set 
			{
				if (baseType != value)
				{
					FxClassInfo keyClassInfo = FxFramework.Framework.Reflector.GetClassInfo(value);
					ArrayList nads = keyClassInfo.GetNonAbstractDescendantClasses();
					if (nads.Count == 1)
					{
						Type tmp = (Type)nads[0];
						if (value != tmp) value = tmp;
					}
					TypeVisible = (nads.Count > 1);
					baseType = value;
				}
			}
		}

		/// <summary>
		/// The type after filtering.
		/// </summary>
		private Type type;

		/// <summary>
		/// Gets or sets the type (after filtering).
		/// </summary>
		/// <value>The type.</value>
		[FxProperty(Dock = System.Windows.Forms.DockStyle.Top, NoUI = true)]
		public Type Type 
		{			
			get { return type; }
			set 
			{
				if (type != value)
				{
					this.filteredClassInfo = FxFramework.Framework.Reflector.GetClassInfo(value);
					// Refuses types with no class info, and types whose session lacks read access.
					if (filteredClassInfo == null ||
						(filteredClassInfo.ClientSessionInfo != null &&
						 (filteredClassInfo.ClientSessionInfo.AccessLevel & FxAccessLevel.ReadAccess) != FxAccessLevel.ReadAccess))
						throw new FxException("!strExceptionSelectDenied", filteredClassInfo.FxClassAttribute.CollectionName);
					// Same single-descendant substitution as BaseType, so both properties resolve
					// to the same concrete class.
					ArrayList nads = filteredClassInfo.GetNonAbstractDescendantClasses();
					if (nads.Count == 1)
					{
						Type tmp = (Type)nads[0];
						if (value != tmp) value = tmp;
					}
					type = value;
					if (typeChanged != null) typeChanged(this, EventArgs.Empty);
					// While events are suspended the change is only marked pending. The next
					// enabling step that brings the count above zero sends one update.
					if (EnableRaisingEvents)
					{
						FxFramework.Framework.ObjectChanged(new FxDBUpdatedEventData(FxDBOperation.RecordUpdated, this));
						pendingEvents = false;
					}
					else
					{
						pendingEvents = true;
					}
				}
			}
		}

		/// <summary>
		/// Backing store for the TypeChanged event.
		/// </summary>
		private event EventHandler typeChanged;

		/// <summary>
		/// Occurs when the Type property has changed.
		/// </summary>
		public event EventHandler TypeChanged
		{
			add { typeChanged += value; }
			remove { typeChanged -= value; }
		}

		/// <summary>
		/// Indicates whether the <see cref="Type"/> property is visible to the user.
		/// </summary>
		[NonSerialized] private bool typeVisible;
		
		/// <summary>
		/// Gets a value indicating whether the <see cref="Type"/> property is visible to the user.
		/// </summary>
		/// <value><c>true</c> if the the <see cref="Type"/> property is visible to the user; otherwise, <c>false</c>.</value>
		[FxProperty(NoDB = true, NoUI = true)]
		public bool TypeVisible 
		{			
			get { return typeVisible; }
			set 
			{ 
				if (typeVisible != value)
				{
					typeVisible = value; 
					if (typeVisibleChanged != null) typeVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Backing store for the TypeVisibleChanged event.
		/// </summary>
		private event EventHandler typeVisibleChanged;

		/// <summary>
		/// Occurs when the TypeVisible property has changed.
		/// </summary>
		public event EventHandler TypeVisibleChanged
		{
			add { typeVisibleChanged += value; }
			remove { typeVisibleChanged -= value; }
		}

		/// <summary>
		/// Gets type options for the Type property.
		/// </summary>
		/// <returns>Type options.</returns>
		public FxPropertyOption[] GetTypeOptions()
		{
			ArrayList l = new ArrayList();
			FxClassInfo fsi = FxFramework.Framework.Reflector.GetClassInfo(this.baseType);
			if (fsi.IsSelectable())
			{
				l.Add(new FxPropertyOption(baseType, fsi.FxClassAttribute.ObjectName, fsi.GetIconIndex(-1)));
			}
			foreach (FxClassInfo dci in fsi.DescendantClasses)
			{
				if (dci.IsSelectable())
					l.Add(new FxPropertyOption(dci.ClassType, dci.FxClassAttribute.ObjectName, dci.GetIconIndex(-1)));
			}
			return (FxPropertyOption[])l.ToArray(typeof(FxPropertyOption));
		}

		/// <summary>
		/// Gets the filtered class info object.
		/// </summary>
		/// <value>The filtered class info.</value>
		[FxProperty(NoUI = true, NoDB = true)]
		internal FxClassInfo FilteredClassInfo
		{
			get { return this.filteredClassInfo; }
		}

		/// <summary>
		/// The filtered class info object.
		/// </summary>
		[NonSerialized] FxClassInfo filteredClassInfo;

		
		/// <summary>
		/// The conditions which comprise the filter.
		/// </summary>
		ArrayList conditions = new ArrayList();

		/// <summary>
		/// Gets the conditions which comprise the filter.
		/// </summary>
		/// <value>The conditions.</value>
		[FxProperty(NoUI = true, NoDB = true)]
		public IList Conditions
		{
			get { return this.conditions; }
		}

		/// <summary>
		/// Gets the filter itself.
		/// </summary>
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Transparent)]
		internal IFxMatrix Matrix
		{
			get { return this; }
		}

		#endregion
		#region Construction Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="FxFilter"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		public FxFilter(Type type)
		{
			// BaseType must be set before Type. Events are still disabled here, so setting Type
			// leaves an update pending, which the following line then sends.
			BaseType = type;
			Type = type;
			EnableRaisingEvents = true;
		}

		/// <summary>
		/// Adds a new condition to the filter.
		/// </summary>
		/// <param name="property">The name of the property to evaluate.</param>
		/// <param name="op">The operator to apply.</param>
		/// <param name="value">The reference value to compare against.</param>
		/// <returns>The new <see cref="FxCondition"/> object.</returns>
		public FxCondition AddCondition(string property, FxOperator op, object value)
		{
			return AddCondition(property, op, value, true);
		}

		/// <summary>
		/// Adds a (previously validated) condition to the filter.
		/// </summary>
		/// <param name="property">The name of the property to evaluate.</param>
		/// <param name="op">The operator to apply.</param>
		/// <param name="value">The reference value to compare against.</param>
		/// <param name="validate">A value indicating whether or not to validate.</param>
		/// <returns>The new <see cref="FxCondition"/> object.</returns>
		FxCondition AddCondition(string property, FxOperator op, object value, bool validate)
		{
			FxCondition newCondition = new FxCondition(this, property, op, value, validate);
			newCondition.Save();
			return newCondition;
		}

		/// <summary>
		/// Inserts an existing condition into the filter without validation or client notification.
		/// </summary>
		/// <param name="newCondition">The new condition.</param>
		internal void InsertCondition(FxCondition newCondition)
		{
			this.conditions.Add(newCondition);
			CheckCommands();
		}

		/// <summary>
		/// Marks all current conditions read-only.
		/// </summary>
		public void Lock()
		{
			foreach (FxCondition condition in conditions) condition.SetReadOnly(true);
			this.lockedConditions = conditions.Count;
		}

		/// <summary>
		/// Unmarks all current conditions read-only.
		/// </summary>
		public void Unlock()
		{
			foreach (FxCondition condition in conditions) condition.SetReadOnly(false);
			this.lockedConditions = 0;
		}

		#endregion
		#region Cloning and Copying

		/// <summary>
		/// Initializes a new instance of the <see cref="FxFilter"/> class.
		/// </summary>
		FxFilter()
		{
			EnableRaisingEvents = true;
		}

		/// <summary>
		/// Copies all our data to another filter.
		/// </summary>
		/// <param name="target">The target object.</param>
		public override void CloneTo(FxObject target)
		{
			FxFilter other = (FxFilter)target;
			other.EnableRaisingEvents = false;

			other.BaseType = this.baseType;
			other.filteredClassInfo = this.filteredClassInfo;
			other.type = this.type;
			other.conditions = (ArrayList)this.conditions.Clone();

			other.EnableRaisingEvents = true;
		}

		/// <summary>
		/// Copies the specified filter.
		/// </summary>
		/// <param name="other">The other filter.</param>
		public void Copy(FxFilter other)
		{
			this.EnableRaisingEvents = false;
			this.Clear();
			this.Type = other.Type;
			// Each AddCondition must grow conditions by exactly one, through Save, or this loop
			// never ends.
			while (other.Conditions.Count > this.conditions.Count)
			{
				FxCondition otherCondition = (FxCondition)other.Conditions[conditions.Count];
				AddCondition(otherCondition.Property, otherCondition.Operator, otherCondition.Value);
			}
			// Forced pending so that re-enabling always sends a single update for the whole copy.
			pendingEvents = true;
			this.EnableRaisingEvents = true;
		}

		/// <summary>
		/// Compares two filters.
		/// </summary>
		/// <param name="filterA">The filter A.</param>
		/// <param name="filterB">The filter B.</param>
		/// <returns><b>true</b> if two filters are same; <b>false</b> otherwise.</returns>
		public static bool FilterEquals(FxFilter filterA, FxFilter filterB)
		{
			bool result = true;
			if (filterA == null || filterB == null)
			{
				result = filterA == null && filterB == null;
			}
			else if (filterA.Type != filterB.Type ||
				filterA.BaseType != filterB.BaseType ||
				filterA.EnableRaisingEvents != filterB.EnableRaisingEvents)
			{
				result = false;
			}
			else if (filterA.Conditions != null && filterB.Conditions != null)
			{
				if (filterA.Conditions.Count != filterB.Conditions.Count)
				{
					result = false;
				}
				else if (filterA.Conditions.Count > 0)
				{
					for (int i = 0; i < filterA.Conditions.Count; i++) {
						if (!FxCondition.ConditionEquals(
							filterA.Conditions[i] as FxCondition,
							filterB.Conditions[i] as FxCondition))
						{
							result = false;
							break;
						}
					}
				}
			}
			else
			{
				result = filterA.Conditions == null && filterB.Conditions == null;
			}
			return result;
		}

		#endregion
		#region Serialization Methods

		/// <summary>
		/// Determines whether this instance can serialize.
		/// </summary>
		/// <returns><b>true</b> is serializeable; <b>false</b> otherwise.</returns>
		internal bool CanSerialize()
		{
			bool result = true;
			foreach (FxCondition condition in conditions)
			{
				if (!condition.CanSerialize())
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Serializes the object.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("type", type);
			info.AddValue("conditions", conditions);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FxFilter"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public FxFilter(SerializationInfo info, StreamingContext context)
            : base(null, context)
		{
			if (info != null)
			{
				// Both properties come from the same stored type, so after deserialization Clear
				// resets to the saved type, not the original base.
				BaseType = (Type)info.GetValue("type", typeof(Type));
				Type = this.baseType;
				conditions = (ArrayList)info.GetValue("conditions", typeof(ArrayList));
			}
			this.EnableRaisingEvents = true;
#pragma warning disable 618
			AfterSerializeConstructor(null, typeof(FxFilter));
#pragma warning restore 618
		}

		#endregion
		#region IFxMatrix Members

		ArrayList columnOrder = new ArrayList();

		[FxProperty(NoDB = true, NoUI = true)]
		IList IFxMatrix.ColumnOrder { get { return columnOrder; } }

		/// <summary>
		/// Always reports int.MaxValue, and assigned values are dropped.
		/// </summary>
		[FxProperty(NoDB = true, NoUI = true)]
		int IFxMatrix.SortColumnIndex { get { return int.MaxValue; } set { } }

		bool sortIsAscendig;
		[FxProperty(NoDB = true, NoUI = true)]
		public bool SortIsAscending { get { return sortIsAscendig; } set { sortIsAscendig = value; } }

		[NonSerialized] bool lockedViewer;
		[FxProperty(NoUI = true, NoDB = true)]
		public bool LockedViewer
		{
			get { return lockedViewer; }
			set { if (this.lockedViewerChanged != null) this.lockedViewerChanged(this, EventArgs.Empty); }
		}
		event EventHandler lockedViewerChanged;
		public event EventHandler LockedViewerChanged
		{
			add { this.lockedViewerChanged += value; }
			remove { this.lockedViewerChanged -= value; }
		}

		[FxProperty(NoUI = true)] Type IFxMatrix.BaseType { get { return typeof(FxCondition); } }
		[FxProperty(NoUI = true, NoDB = true)] IList IFxMatrix.Objects { get { return conditions; } }

		IList IFxMatrix.GetObjects() { return conditions; }
		IList IFxMatrix.GetDBObjects() { return null; }
		IList IFxMatrix.GetExcerpts(Type desiredType) { return conditions; }

		[FxProperty(NoUI = true)]
		public FxMatrixCommands Commands { get { return 
			FxMatrixCommands.EditRow |
			FxMatrixCommands.AddNewRow |
			FxMatrixCommands.DeleteRow |
			FxMatrixCommands.ClearMatrix; } }

		[FxProperty(NoUI = true)]
		public System.Windows.Forms.View View { get { return System.Windows.Forms.View.Details; } }

		/// <summary>
		/// The selected rows.
		/// </summary>
		[NonSerialized] private IList selectedRows;

		/// <summary>
		/// Gets or sets the selected rows.
		/// </summary>
		/// <value>The selected rows.</value>
		[FxProperty(NoUI = true, NoDB = true)]
		public IList SelectedRows
		{
			get { return selectedRows; }
			set 
			{ 
				if (selectedRows != value)
				{
					selectedRows = value;

					// Enable or disable the Edit and Delete buttons.
					CheckCommands();

					// Notify parents.
					if (selectedRowsChanged != null) selectedRowsChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Backing store for the SelectedRowsChanged event.
		/// </summary>
		private event EventHandler selectedRowsChanged;

		/// <summary>
		/// Occurs when the SelectedRows property has changed.
		/// </summary>
		public event EventHandler SelectedRowsChanged
		{
			add { selectedRowsChanged += value; }
			remove { selectedRowsChanged -= value; }
		}

		/// <summary>
		/// Backing store for the Refreshed event.
		/// </summary>
		private event EventHandler refreshed;

		/// <summary>
		/// Occurs when the filter has been refreshed.
		/// </summary>
		public event EventHandler Refreshed
		{
			add { refreshed += value; }
			remove { refreshed -= value; }
		}

		/// <summary>
		/// Gets a value indicating whether we're user wants to notify of MouseOver events (for hover help).
		/// </summary>
		/// <value><b>true</b> if notify on mouse over; <b>false</b> otherwise.</value>
		[FxProperty(NoDB = true, NoUI = true)]
		public bool NotifyOnMouseOver { get { return false; } }

		/// <summary>
		/// Gets or sets the current MouseOver row.
		/// </summary>
		/// <value>The mouse over row.</value>
		[FxProperty(NoDB = true, NoUI = true)]
		public object MouseOverRow { get { return null; } set { } }

		#endregion
		#region INotifyDBUpdated Members

		[NonSerialized] FxFilter eventFilter;
        [FxProperty(NoDB = true, NoUI = true)]
        private FxFilter EventFilter
		{
			get 
			{
				if (eventFilter == null) 
				{
					eventFilter = new FxFilter(typeof(FxCondition));
					eventFilter.AddCondition("Filter", FxOperator.IsEqualTo, this, false);
				}
				return eventFilter;
			}
		}

		public event FxRecordUpdatedEventHandler RowAdded
		{
			add { FxFramework.Framework.AddEventListener(FxDBOperation.RecordInserted, EventFilter, value); }
			remove { FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordInserted, EventFilter, value); }
		}
		public event FxRecordUpdatedEventHandler RowUpdated
		{
			add { FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated, EventFilter, value); }
			remove { FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated, EventFilter, value); }
		}
		public event FxRecordUpdatedEventHandler RowDeleted    
		{
			add { FxFramework.Framework.AddEventListener(FxDBOperation.RecordDeleted, EventFilter, value); }
			remove { FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordDeleted, EventFilter, value); }
		}
		/// <summary>
		/// Listens to inserts, updates and deletes of this filter's conditions, and also to updates
		/// of the filter object itself.
		/// </summary>
		public event FxRecordUpdatedEventHandler Changed
		{
			add 
			{ 
				FxFramework.Framework.AddEventListener(FxDBOperation.RecordInserted | FxDBOperation.RecordUpdated | FxDBOperation.RecordDeleted, EventFilter, value);
				FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated, new FxReference(this), value);
			}
			remove 
			{ 
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordInserted | FxDBOperation.RecordUpdated | FxDBOperation.RecordDeleted, EventFilter, value);
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated, new FxReference(this), value);
			}
		}

		private int enableRaisingEventsCount;
		private bool pendingEvents;

		/// <summary>
		/// Backed by a counter, not a flag: each false must be matched by a true. Starting at 1,
		/// two falses and one true leave the count at 0, so events stay off.
		/// </summary>
		[FxProperty(NoDB = true, NoUI = true)]
		public bool EnableRaisingEvents
		{
			get { return this.enableRaisingEventsCount > 0; }
			set 
			{ 
				if (value)
				{
					this.enableRaisingEventsCount++;
					if (pendingEvents && EnableRaisingEvents)
					{
						FxFramework.Framework.ObjectChanged(new FxDBUpdatedEventData(FxDBOperation.RecordUpdated, this));
						pendingEvents = false;
					}
				}
				else
					this.enableRaisingEventsCount--;
			}
		}

		bool IFxMatrix.ShowSelection { get { return true; } }

		#endregion
		#region Event Monitoring

		/// <summary>
		/// Determines whether the object matches the filter.
		/// </summary>
		/// <param name="object">The object.</param>
		/// <returns><b>true</b> if the object matches the filter; <b>false</b> otherwise.</returns>
		public bool MatchesObject(FxObject @object)
		{
			// Match that object's type against our type.
			bool result = false;
			if (@object != null && (object)type != null && this.type.IsAssignableFrom(@object.RealObjectType)) 
			{
				result = true;
				if (conditions.Count > 0) 
				{
					// Test property-by-property.
					foreach (FxCondition condition in conditions)
					{
						if (condition.Property == "FilterAll")
						{
							result = false;
							FxClassSessionInfo csi = this.FilteredClassInfo.ClientSessionInfo;
							foreach (FxClassPropertyInfo cpi in csi.FilterProperties)
							{
								bool isText = cpi != null && cpi.Type == FxPropertyType.String;
								if (isText) 
								{
									object value = cpi.GetValue(@object);
									if (condition.Matches(value, isText))
									{
										result = true; 
										break;
									}
								}
							}
						}
						else
						{
							bool isText = condition.PropertyInfo != null && condition.PropertyInfo.Type == FxPropertyType.String;
							object value = condition.PropertyInfo.GetValue(@object);
							if (!condition.Matches(value, isText))
							{
								result = false;
								break;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Determines whether the object referenced by the specified reference matches the filter.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <returns><b>true</b> if the object referenced matches the filter; <b>false</b> otherwise.</returns>
		public bool MatchesKeys(FxReference reference)
		{
			// Get table info for our type and the reference type.
			bool result;
			FxClassInfo ourKeyClassInfo = FxFramework.Framework.Reflector.GetClassInfo(this.type);
			FxClassInfo ourTableClassInfo = ourKeyClassInfo.TopTableInfo == null ? ourKeyClassInfo : ourKeyClassInfo.TopTableInfo;
			FxClassInfo referenceKeyClassInfo = FxFramework.Framework.Reflector.GetClassInfo(reference.Type);
			FxClassInfo referenceTableClassInfo = referenceKeyClassInfo.TopTableInfo == null ? referenceKeyClassInfo : referenceKeyClassInfo.TopTableInfo;

			// Match the types.
			result = ourTableClassInfo.ClassType == referenceTableClassInfo.ClassType;

			// Special case for matching filter conditions
			if (result && conditions.Count > 0 && ourTableClassInfo.ClassType == typeof(FxCondition)) 
			{
				// Match the object reference to the condition
				FxCondition conditionFilter = reference.GetObject() as FxCondition;
				if (conditionFilter.Filter != null)
				{
					// Match the conditionFilter type against our type filter.
					Type conditionFilterType = conditionFilter.Filter.Type;
					result = false;
					foreach (FxCondition ourCondition in conditions)
					{
						if (ourCondition.Filter == null ||
							ourCondition.Filter.Type != typeof(FxCondition) ||
							ourCondition.Value == null ||
							ourCondition.Value.GetType().IsSubclassOf(conditionFilterType) ||
							(ourCondition.Value.GetType() == typeof(FxFilter) && (
							((FxFilter)ourCondition.Value).Type.IsAssignableFrom(conditionFilterType) ||
							((FxFilter)ourCondition.Value).Type.IsSubclassOf(conditionFilterType))))
						{
							result = true;
							break;
						}
					}
				}
			}

			// Match our key conditions to the reference keys.
			if (result && conditions.Count > 0)
			{
				// reference.Keys must follow the order of the key fields in DBFields: Keys[0] is
				// tested against the first key field, Keys[1] against the second. Conditions on
				// non-key properties are ignored here.
				int refKey = 0;
				foreach (FxClassPropertyInfo cpi in ourTableClassInfo.DBFields)
				{
					if (cpi.IsKey) 
					{
						object refKeyValue = reference.Keys[refKey++];
						foreach (FxCondition condition in conditions)
						{
							bool isText = condition.PropertyInfo != null && condition.PropertyInfo.Type == FxPropertyType.String;
							if (cpi == condition.PropertyInfo && !condition.Matches(refKeyValue, isText))
							{
								result = false;
								break;
							}
						}
						if (!result) break;
					}
				}
			}
			return result;
		}

		#endregion
		#region Debugging

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.GetType().Name + " {Type: " + Type.Name + ", Conditions (" + conditions.Count + ")");
			if (conditions.Count > 0)
			{
				sb.Append(": ");
				for (int i = 0; i < conditions.Count; i++)
				{
					if (i > 0) sb.Append(", ");
					FxCondition c = (FxCondition)conditions[i];
					sb.Append(c == null ? "(null)" : c.ToString());
				}
			}
			sb.Append("}");
			return sb.ToString();
		}

		#endregion
		#region Commands

		#region DefaultAction

		/// <summary>
		/// Performs an operation on one or more selected rows.
		/// </summary>
		public void DefaultAction()
		{
			this.EditRows();
		}

		/// <summary>
		/// Interactively adds a new condition to the filter.
		/// </summary>
		[FxCommand]
		public void AddNewRow()
		{
			FxCondition newCondition = new FxCondition(this);

			foreach (FxClientClassPropertyInfo cpi in filteredClassInfo.ClientSessionInfo.FilterProperties)
			{
				if ((cpi.GetFxPropertyAttribute(filteredClassInfo).Sites & FxPropertySites.Filter) == FxPropertySites.Filter)
				{
					newCondition.PropertyLabel = "FilterAll"; 
					break;
				}
			}
			System.Windows.Forms.DialogResult dog;
			using (IFxForm viewerForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.DeferredEditor, new FxCondition[] { newCondition }, null, false))
			{
				dog = viewerForm.ShowDialog();
			}
			if (dog == System.Windows.Forms.DialogResult.OK)
			{
				if (this.selectedFilterChanged != null) this.selectedFilterChanged(this, EventArgs.Empty);
				SelectedRows = new FxObject[] { newCondition };
			}
		}

		#endregion
		#region Clear

		/// <summary>
		/// Removes all unlocked conditions and resets the filter type.
		/// </summary>
		[FxCommand]
		public void Clear()
		{
			if (lockedConditions < conditions.Count)
			{
				for (int i = conditions.Count - 1; i >= lockedConditions; i--)
				{
					FxCondition condition = (FxCondition)conditions[i];
					condition.Delete();
				}

				Type = baseType; 

				if (this.selectedFilterChanged != null) this.selectedFilterChanged(this, EventArgs.Empty);
				if (refreshed != null) refreshed(this, EventArgs.Empty);
			}
		}

		bool clearEnabled = false;

		public bool ClearEnabled
		{
			get { return clearEnabled; }
			set
			{
				if (clearEnabled != value)
				{
					clearEnabled = value;
					if (clearEnabledChanged != null) clearEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		private event EventHandler clearEnabledChanged;

		public event EventHandler ClearEnabledChanged
		{
			add { clearEnabledChanged += value; }
			remove { clearEnabledChanged -= value; }
		}

		#endregion
		#region EditRows (restricted matrix command)

		/// <summary>
		/// Edits the selected rows.
		/// </summary>
		[FxCommand]
		public void EditRows()
		{
			if (this.selectedRows != null && this.selectedRows.Count > 0)
			{
				List<FxObject> objects = new List<FxObject>();
				foreach (FxCondition row in this.selectedRows)
				{
					if (!row.ReadOnly) objects.Add(row);
				}
				if (objects.Count > 0)
				{
					using (IFxForm viewerForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.DeferredEditor, objects, null, false))
					{
						// Labels are recorded before the dialog because the editor changes rows in
						// place. Cancel writes them back.
						Dictionary<FxCondition, string> originals = new Dictionary<FxCondition, string>();
						foreach (FxCondition row in this.selectedRows)
						{
							originals.Add(row, row.PropertyLabel);
						}
						System.Windows.Forms.DialogResult dog = viewerForm.ShowDialog();
						if (dog == System.Windows.Forms.DialogResult.OK && this.selectedFilterChanged != null) this.selectedFilterChanged(this, EventArgs.Empty);
						if (dog == System.Windows.Forms.DialogResult.Cancel)
						{
							foreach (FxCondition row in this.selectedRows)
							{
								if (originals.ContainsKey(row))
									row.PropertyLabel = originals[row];
							}
						}
					}
				}
			}
		}
		
		public event EventHandler SelectedFilterChanged
		{
			add { selectedFilterChanged += value; }
			remove { selectedFilterChanged -= value; }
		}

		#endregion
		#region EditRowsEnabled

		bool editRowsEnabled = false;
		public bool EditRowsEnabled
		{
			get { return editRowsEnabled; }
			set
			{
				if (editRowsEnabled != value)
				{
					editRowsEnabled = value;
					if (editRowsEnabledChanged != null) editRowsEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		private event EventHandler editRowsEnabledChanged;

		public event EventHandler EditRowsEnabledChanged
		{
			add { editRowsEnabledChanged += value; }
			remove { editRowsEnabledChanged -= value; }
		}

		#endregion
		#region DeleteRows

		/// <summary>
		/// Deletes the selected rows.
		/// </summary>
		[FxCommand]
		public void DeleteRows()
		{
			if (this.selectedRows != null && this.selectedRows.Count > 0)
			{
				// Read-only (locked) rows are skipped, but the change event is still raised.
				foreach (FxCondition row in this.selectedRows)
				{
					if (!row.ReadOnly) row.Delete();
				}
				if (this.selectedFilterChanged != null) this.selectedFilterChanged(this, EventArgs.Empty);
			}
		}

		bool deleteRowsEnabled = false;

		public bool DeleteRowsEnabled
		{
			get { return deleteRowsEnabled; }
			set
			{
				if (deleteRowsEnabled != value)
				{
					deleteRowsEnabled = value;
					if (deleteRowsEnabledChanged != null) deleteRowsEnabledChanged(this, EventArgs.Empty);
				}
			}
		}

		private event EventHandler deleteRowsEnabledChanged;

		public event EventHandler DeleteRowsEnabledChanged
		{
			add { deleteRowsEnabledChanged += value; }
			remove { deleteRowsEnabledChanged -= value; }
		}

		#endregion

		[NonSerialized]
		int lockedConditions;
		/// <summary>
		/// Checks the commands.
		/// </summary>
		internal void CheckCommands()
		{
			bool oneMenuItem = conditions.Count > 0;
			bool anySelectedRows = false;
			bool anyUnLockedSelectedConds = false; 
			bool editOn = false;

			if (oneMenuItem) 
			{
				foreach (FxCondition condition in conditions)
				{
					if (!condition.ReadOnly) 
					{
						anyUnLockedSelectedConds = true;
						break;
					}
				}
				
				anySelectedRows = selectedRows != null && selectedRows.Count > 0;
				if (anySelectedRows)
				{
					if (anyUnLockedSelectedConds)
					{
						foreach (FxCondition selecCondition in selectedRows)
						{
							if (!selecCondition.ReadOnly) 
							{
								editOn = true;
								break;
							}
						}
					}
				}
			}
			
			this.ClearEnabled = anyUnLockedSelectedConds;
			this.EditRowsEnabled = editOn;
			this.DeleteRowsEnabled = editOn;
		}
		private event System.EventHandler selectedFilterChanged;

		#endregion
	}

	/// <summary>
	/// Filter bound to one property of the filtered class. The property name is restored from
	/// serialized data, not from the field.
	/// </summary>
	[Serializable]
	public class FxValueFilter : FxFilter
	{
		#region Basic Properties

		[NonSerialized] string propertyName;

		[FxProperty(NoUI = true)]
		internal string PropertyName
		{
			get { return this.propertyName; }
			set
			{
				if (propertyName != value)
				{
					// The lookup needs FilteredClassInfo, so Type must already be set. Both
					// constructors run the base constructor first, which ensures it.
					this.propertyInfo = (FxClassPropertyInfo)FilteredClassInfo.PropertiesByName[value];
					propertyName = value;
				}
			}
		}

		[NonSerialized] FxClassPropertyInfo propertyInfo;
		[FxProperty(NoDB = true, NoUI = true)]
		internal FxClassPropertyInfo PropertyInfo { get { return this.propertyInfo; } }

		#endregion
		#region Construction Methods

		public FxValueFilter(Type type, string propertyName) : base(type)
		{
			this.PropertyName = propertyName;
		}

		#endregion
		#region Serialization Methods

		/// <summary>
		/// Serializes the object.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("propertyName", this.propertyName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FxValueFilter"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected FxValueFilter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			PropertyName = info.GetString("propertyName");
#pragma warning disable 618
			AfterSerializeConstructor(null, typeof(FxValueFilter));
#pragma warning restore 618
		}

		#endregion
	}
}
