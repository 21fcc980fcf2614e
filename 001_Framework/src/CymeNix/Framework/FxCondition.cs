/*
 * Holds one filter condition (a property name, an operator and a value) that belongs to an
 * FxFilter, can check itself, and can test an object's property value against itself. Assigning
 * Property resolves the property metadata held in propertyInfo, first through the filtered class's
 * session info and otherwise through the condition's own FilterAll property, and then drops an
 * operator that the new property does not offer. Value records whether it holds a list; a list
 * means "any of these" for Matches, Validate and serialization. Validate and Matches both read the
 * cached propertyInfo, so Property must be resolved first. Insert, Update and Delete work on the
 * owning filter's condition list and report to the framework while event raising is enabled.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;

using CymeNix.Framework.Reflection;

namespace CymeNix.Framework
{
	/// <summary>
	/// Persists through ISerializable, so only what GetObjectData writes and the serialization
	/// constructor reads survives a round trip; filter and key do not.
	/// </summary>
	[Serializable]
	[FxClass (UIClass = true, FormWidth = 300, ConfirmDeletion = false)]
	public class FxCondition : FxObject, ISerializable
	{
		/// <summary>
		/// Property name that selects this class's own FilterAll property instead of a property of
		/// the filtered class; it is also the key of the first entry in GetPropertyLabelOptions.
		/// </summary>
		public const string FilterAllKey = "FilterAll";

		#region parent
		/// <summary>
		/// Owning filter, not serialized. The Property setter, PropertyInfo, Validate and the
		/// persistence methods all dereference it, so it has to be set before any of them runs.
		/// </summary>
		[NonSerialized] private FxFilter filter;

		[FxProperty (NoUI=true, Cloned=true)] internal FxFilter Filter {
			get { return (filter); }
			set { filter = value; }
		}
		#endregion

		#region key
		/// <summary>
		/// Position id inside the owning filter, not serialized. Save treats a negative key as not
		/// yet inserted, and Delete resets it to -1.
		/// </summary>
		[NonSerialized] private int key;

		[FxProperty (NoUI = true, Key = true, Id = true)] internal int Key {
			get { return (key); }
			set { key = value; }
		}
		#endregion

		#region filterAll
		/// <summary>
		/// Backing field of FilterAll; its reflected metadata is what propertyInfo points to when
		/// Property equals FilterAllKey.
		/// </summary>
		private string filterAll = "";

		[FxProperty (NoUI = true)] public string FilterAll {
			get { return (filterAll); }
			set { filterAll = value; }
		}
		#endregion

		#region property
		private string property;

		[FxProperty (NoUI=true)] public string Property {
			get { return (property); }
			// Runs only on a real change. It clears the cached metadata and looks it up again in
			// this order: the filtered class's ClientSessionInfo, the session reflector's info for
			// that class, then class info built from filter.Type. Any exception is traced and
			// swallowed, so the name can stay set while propertyInfo stays null.
			set { 
				if (property != value) {
					try {
						property = value;
						propertyInfo = null;

						if (property == FilterAllKey) {
							FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo (GetType ());
							propertyInfo = (FxClassPropertyInfo) classInfo.PropertiesByName[FilterAllKey];
						} else  {
							FxClassSessionInfo sessionInfo = null;
							if (filter.FilteredClassInfo != null) {
								sessionInfo = filter.FilteredClassInfo.ClientSessionInfo;
							}
							if (sessionInfo == null) {
								if (filter.FilteredClassInfo != null) {
									sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo (filter.FilteredClassInfo);
								}
								if (sessionInfo == null) {
									FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo (filter.Type);
									sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo (classInfo);
								}
							}
						
							if (sessionInfo != null) {
								propertyInfo = sessionInfo.GetFilterProperty (property);
							} else {
                                Trace.WriteLine(sessionInfo.ClassInfo.TableName);
							}
						}

						// Raised on every change and not gated by EnableRaisingEvents.
						if (PropertyChanged != null) {
							PropertyChanged (this, EventArgs.Empty);
						}

						// Must follow the metadata lookup, because the operator options depend on
						// the newly resolved propertyInfo.
						CheckSelectedOperatorOption ();
					} catch (Exception ex) {
                        Trace.WriteLine ("Error setting property value: " + property + ", exception: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// On the client only, keeps Operator among the options offered for the current property.
		/// For example, switching from a string property to a bool one while Operator is Contains
		/// leaves only IsEqualTo and IsNotEqualTo, so Operator becomes IsEqualTo. An exception
		/// while checking is swallowed and counts as not found.
		/// </summary>
		private void CheckSelectedOperatorOption ()
		{
			if (FxFramework.IsClient) {
				bool selOperatorOptionOK = false;

				try {
					FxPropertyOption[] options = GetOperatorOptions ();
					foreach (FxPropertyOption option in options) {
						if ((FxOperator) option.Value == Operator) {
							selOperatorOptionOK = true;
							break;
						}
					}
				} catch {
				}

				if (! selOperatorOptionOK) {
					Operator = (FxOperator) GetOperatorOptions ()[0].Value;
				}	
			}
		}


		#region PropertyLabel
		[FxProperty (Localizable = true, Cloned = false, EditInViewers = true, Sites = (FxPropertySites.View | FxPropertySites.Edit))]
		internal string PropertyLabel {
			// With no metadata yet, picks the first filter property whose Sites include Filter and
			// assigns it through Property. This is the same test GetPropertyLabelOptions uses, so
			// the default is the first entry after FilterAll there.
			get { 
				if (propertyInfo == null) {
					foreach (FxClientClassPropertyInfo propertyInfo in filter.FilteredClassInfo.ClientSessionInfo.FilterProperties) {
						if ((propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Sites & FxPropertySites.Filter) == FxPropertySites.Filter) {
							Property = propertyInfo.Property.Name;
							break;
						}
					}
				}
				return (propertyInfo.Property.Name);
			}
			// Assigns the property, then makes Value fit the new type. A DateTime property gets
			// today's date unless Value is already a DateTime. Other value types get a default
			// instance. For example, changing from a string property with Value "abc" to an int
			// property sets Value to 0.
			set {
				Property = value;
                Property = value;

				if (value == FilterAllKey) {
					FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo (GetType ());
					propertyInfo = (FxClassPropertyInfo) classInfo.PropertiesByName[FilterAllKey];
				} else if (propertyInfo.Property.PropertyType == typeof (DateTime)) {
                    if ((Value == null) || (Value.GetType ()!= typeof (DateTime))) {
						Value = DateTime.Today;
					}
				} else if (propertyInfo.Property.PropertyType.IsValueType) {
					if ((Value == null) || (Value.GetType () != propertyInfo.Property.PropertyType)) {
						Value = Activator.CreateInstance (propertyInfo.Property.PropertyType);
					}
				} else if (Value != null && Value.GetType () != propertyInfo.Property.PropertyType) {
					Value = null;
				}

				// typedValue exists only after TypedValue has been read on the client; it then
				// receives both the metadata and the adjusted value.
				if (typedValue != null) {
					typedValue.SetPropertyInfoAndValue ((FxClientClassPropertyInfo) propertyInfo, Value);
				}

			}
		}
		#endregion
		#region LocalizedPropertyLabel
		[FxProperty (Localizable = true, Cloned = false, Sites = FxPropertySites.List)]
		internal string LocalizedPropertyLabel {
			get { 
				// The FilterAll entry uses a fixed message key; every other property translates
				// the Label of its attribute for the filtered class.
				if (propertyInfo.FieldName == FilterAllKey) {
					return (FxFramework.Framework.Translator.GetLocalizedString ("!strMessageFilterAll"));
				} else {
					return (FxFramework.Framework.Translator.GetLocalizedString (propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label));
				}
			}
		}

		/// <summary>
		/// Builds the choices for PropertyLabel: FilterAll first, then each filter property whose
		/// Sites include Filter, keyed by property name and shown with its label.
		/// </summary>
		public FxPropertyOption[] GetPropertyLabelOptions ()
		{
			ArrayList options = new ArrayList ();	
			options.Add (new FxPropertyOption (FilterAllKey, "!strMessageFilterAll"));

			foreach (FxClientClassPropertyInfo propInfo in filter.FilteredClassInfo.ClientSessionInfo.FilterProperties) {
				if ((propInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Sites & FxPropertySites.Filter) == FxPropertySites.Filter) {
					options.Add (new FxPropertyOption (propInfo.Property.Name, propInfo.Label));
				}
			}

			return ((FxPropertyOption[]) options.ToArray (typeof (FxPropertyOption)));
		}	
				
		#endregion

		#region propertyInfo
		[NonSerialized] private FxClassPropertyInfo propertyInfo;

		[FxProperty (NoDB = true, NoUI = true)] 
		public FxClassPropertyInfo PropertyInfo {
			// Resolves the metadata lazily, like the Property setter, but without the fallback to
			// filter.Type. This is the usual way metadata gets filled in after deserialization,
			// where the constructor sets only the name field.
			get {
                if (propertyInfo == null)
                {
                    if (property == FilterAllKey)
                    {
                        FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(GetType());
                        propertyInfo = (FxClassPropertyInfo)classInfo.PropertiesByName[FilterAllKey];
                    }
                    else
                    {
                        FxClassSessionInfo sessionInfo = null;
                        if (filter.FilteredClassInfo != null)
                        {
                            sessionInfo = filter.FilteredClassInfo.ClientSessionInfo;
                        }
                        if (sessionInfo == null)
                        {
                            sessionInfo = FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(filter.FilteredClassInfo);
                        }
                        propertyInfo = sessionInfo.GetFilterProperty(property);
                    }
                }

                return propertyInfo;
            }
		}
		#endregion

		public event EventHandler PropertyChanged;

		#endregion property

		#region operator
		private FxOperator op;
	
		/// <summary>
		/// On a real change it marks the object dirty and raises OperatorChanged; neither step is
		/// gated by EnableRaisingEvents.
		/// </summary>
		public FxOperator Operator {
			get { return (op); }
			set { 
				if (op != value) {
					op = value; 
					SetDirty ();

					if (OperatorChanged != null) {
						OperatorChanged (this, EventArgs.Empty);
					}

				}
			}
		}

		public event EventHandler OperatorChanged;

		/// <summary>
		/// Returns an empty array when there is no metadata or the value is a list. Otherwise every
		/// property gets the two equality operators, non-bool IComparable types add the four
		/// ordering operators, and strings add four text operators. That gives 2 options for bool,
		/// 6 for int and 10 for string.
		/// </summary>
		public FxPropertyOption[] GetOperatorOptions ()
		{
			ArrayList options = new ArrayList ();	

			if ((propertyInfo != null) && (! multipleValue)) {
				FxEnumInfo enumInfo = FxFramework.Framework.Reflector.GetEnumInfo (typeof (FxOperator));
			
				options.Add (new FxPropertyOption (FxOperator.IsEqualTo, enumInfo.GetValueLabel (FxOperator.IsEqualTo), enumInfo.GetValueIconIndex (FxOperator.IsEqualTo)));
				options.Add (new FxPropertyOption (FxOperator.IsNotEqualTo, enumInfo.GetValueLabel (FxOperator.IsNotEqualTo), enumInfo.GetValueIconIndex (FxOperator.IsNotEqualTo)));

				if (propertyInfo.Type != FxPropertyType.Bool && (typeof (IComparable).IsAssignableFrom (propertyInfo.Property.PropertyType))) {
					options.Add (new FxPropertyOption (FxOperator.IsGreaterThan, enumInfo.GetValueLabel (FxOperator.IsGreaterThan), enumInfo.GetValueIconIndex (FxOperator.IsGreaterThan)));			
					options.Add (new FxPropertyOption (FxOperator.IsGreaterThanOrEqualTo, enumInfo.GetValueLabel (FxOperator.IsGreaterThanOrEqualTo), enumInfo.GetValueIconIndex (FxOperator.IsGreaterThanOrEqualTo)));
					options.Add (new FxPropertyOption (FxOperator.IsLessThan, enumInfo.GetValueLabel (FxOperator.IsLessThan), enumInfo.GetValueIconIndex (FxOperator.IsLessThan)));
					options.Add (new FxPropertyOption (FxOperator.IsLessThanOrEqualTo, enumInfo.GetValueLabel (FxOperator.IsLessThanOrEqualTo), enumInfo.GetValueIconIndex (FxOperator.IsLessThanOrEqualTo)));

					if (typeof (string).IsAssignableFrom (propertyInfo.Property.PropertyType)) {
						options.Add (new FxPropertyOption (FxOperator.StartsWith, enumInfo.GetValueLabel (FxOperator.StartsWith), enumInfo.GetValueIconIndex (FxOperator.StartsWith)));			
						options.Add (new FxPropertyOption (FxOperator.EndsWith, enumInfo.GetValueLabel (FxOperator.EndsWith), enumInfo.GetValueIconIndex (FxOperator.EndsWith)));
						options.Add (new FxPropertyOption (FxOperator.Contains, enumInfo.GetValueLabel (FxOperator.Contains), enumInfo.GetValueIconIndex (FxOperator.Contains)));

						options.Add (new FxPropertyOption (FxOperator.Matches, enumInfo.GetValueLabel (FxOperator.Matches), enumInfo.GetValueIconIndex (FxOperator.Matches)));
					}
				}
			}

			return ((FxPropertyOption[]) options.ToArray (typeof (FxPropertyOption)));
		}
		#endregion

		#region value

		/// <summary>
		/// Filter value; an IList here means the condition matches if any one item matches.
		/// </summary>
		object _value;

		[FxProperty (NoDB = true, Cloned = true, Sites = (FxPropertySites.List | FxPropertySites.View))]
		public object Value {
			get { return (_value); }	
			set { 
				// A database null is stored as plain null, so the null checks in Validate and
				// MatchesValue apply to it.
				if (value is DBNull) {
					value = null;
				}

				// This compares references, so assigning a newly boxed int equal to the current
				// one still counts as a change and marks the object dirty.
				if (_value != value) {
					_value = value;

					IList reflx = _value as IList;
					if (reflx != null) {
						multipleValue = true;
					} else {
						multipleValue = false;
					}

					SetDirty ();
					if (ValueChanged != null) {
						ValueChanged (this, EventArgs.Empty);
					}
				}
			}
		}
		
		/// <summary>
		/// True when Value is an IList. It switches Matches, Validate, CanSerialize and
		/// GetObjectData into list mode and empties the operator options. The public setter can
		/// change it without touching Value.
		/// </summary>
		bool multipleValue;

		[FxProperty (NoDB = true, NoUI = true)]
		public bool MultipleValue {
			get { return (multipleValue); }
			set { multipleValue = value; }
		}

		public event EventHandler ValueChanged;

		/// <summary>
		/// Editor-side wrapper around the value, not serialized, created on first read on the
		/// client.
		/// </summary>
		[NonSerialized] FxTypedObject typedValue;

		[FxProperty (NoDB = true, Sites = (FxPropertySites.Edit))]
		internal FxTypedObject TypedValue {
			get {
                if (typedValue == null && FxFramework.IsClient) {
                    typedValue = new FxTypedObject();
					// Assigning PropertyLabel to itself runs its setter, which pushes the metadata
					// and the adjusted value into the new wrapper. The handler is attached only
					// after that, so this first push cannot flow back into Value through
					// typedValue_ValueChanged.
					PropertyLabel = PropertyLabel;	// force typedValue property init
					typedValue.ValueChanged += new EventHandler (typedValue_ValueChanged);
				}
                return typedValue;
			}
			set {
				// Moves the change handler from the old wrapper to the new one, then copies the
				// wrapper's value into Value, or null when the wrapper is cleared.
				if (typedValue != value) {
					if (typedValue != null) {
						typedValue.ValueChanged -= new EventHandler (typedValue_ValueChanged);
					}
					typedValue = value;
					if (typedValue != null) {
						typedValue.ValueChanged += new EventHandler (typedValue_ValueChanged);
					}
					Value = (typedValue == null) ? null : typedValue.Value;
				}
			}
		}

		/// <summary>
		/// Keeps Value in step with edits made through the wrapper; this passes through the Value
		/// setter, so the object is marked dirty.
		/// </summary>
		void typedValue_ValueChanged(object sender, EventArgs e)
		{
			Value = ((FxTypedObject) sender).Value;
		}
		#endregion

		#region FxObject Members
		bool readOnly;

		[FxProperty (NoUI=true)]
		public override bool ReadOnly {
			get { return (readOnly); }
		}

		internal void SetReadOnly (bool readOnly)
		{
			this.readOnly = readOnly;
		}

		/// <summary>
		/// Returns false when the value, or any item in a list value, is an FxDBObject with a
		/// negative Id.
		/// </summary>
		internal bool CanSerialize ()
		{
			bool can = true;

			if (multipleValue) {
				IList refs = _value as IList;
				foreach (object item in refs) {
					FxDBObject dbObject = item as FxDBObject;
					if (dbObject != null && dbObject.Id < 0) {
						can = false;
						break;
					}
				}
			} else {
				FxDBObject dbObject = _value as FxDBObject;
				if (dbObject != null && dbObject.Id < 0) {
					can = false;
				}
			}
			return can;
		}

		/// <summary>
		/// Writes property, op, multipleValue and value. A single FxDBObject is replaced by a new
		/// FxReference built from its Type and Id. A list is copied into an object array with each
		/// FxDBObject cast to FxReference, so the value still reads back as an IList.
		/// </summary>
		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue ("property", property);
			info.AddValue ("op", op);
			info.AddValue ("multipleValue", multipleValue);

			object sValue = _value;
			if (multipleValue)  {
				IList value_ = (IList) _value;
				int count = value_.Count;
				object[] array = new object[count];
				for (int i = 0; i < count; i++) {
					object item = value_[i];
					FxDBObject dbObject = item as FxDBObject; 
					if (dbObject != null) {
						item = (FxReference) dbObject;
					}
					array[i] = item;
				}

				sValue = array;
			} else {
				FxDBObject dbObject = sValue as FxDBObject; 
				if (dbObject != null) {
					sValue = new FxReference (dbObject.Type, dbObject.Id);
				}
			}
			info.AddValue ("value", sValue);
		}
		#endregion

		#region FxPropertyFilter Members
		/// <summary>
		/// Starts with no property; this first true sets the event counter to 1.
		/// </summary>
		public FxCondition (FxFilter filter)
		{
			this.filter = filter;
			EnableRaisingEvents = true;
		}

		internal FxCondition (FxFilter filter, string property, FxOperator op, object _value)
		{
			this.filter = filter;
			// Property is assigned before Operator because the Property setter may reset the
			// operator; assigning the requested op afterwards overrides that. Validate needs the
			// metadata resolved by Property.
			Property = property;
			Operator = op;
			Value = _value;
			Validate (true);
			EnableRaisingEvents = true;
		}

		/// <summary>
		/// Same as the constructor above, except that validation runs only when asked for.
		/// </summary>
		internal FxCondition (FxFilter filter, string property, FxOperator op, object _value, bool validate)
		{
			this.filter = filter;
			Property = property;
			Operator = op;
			Value = _value;
			if (validate) {
				Validate (true);
			}
			EnableRaisingEvents = true;
		}

		/// <summary>
		/// filter and key keep their defaults. The property name goes straight into the field, so
		/// propertyInfo stays null until PropertyInfo or Validate resolves it. The list flag is
		/// worked out from the value's type, and the stored "multipleValue" entry is not read.
		/// </summary>
		public FxCondition (SerializationInfo info, StreamingContext context) : base (null, context)
		{
			if (info != null) {
				property =	(string) info.GetString ("property");
				op = (FxOperator) info.GetValue ("op", typeof (FxOperator));
				_value = info.GetValue ("value", typeof (object));

				IList reflx = _value as IList;
				if (reflx != null) {
					multipleValue = true;
				}
			}

			EnableRaisingEvents = true;

			AfterSerializeConstructor (null, typeof (FxCondition));
		}

		/// <summary>
		/// Returns an error for one value, or null, without throwing. When the value is another
		/// filter, the two property types must match, with reference types counted as Integer on
		/// both sides, so a reference property may be compared with an integer one.
		/// </summary>
		private FxException ValidateValue (object validateValue)
		{
			FxException validationException = null;

			FxValueFilter valueFilter = validateValue as FxValueFilter;
			if (valueFilter != null) {
				FxPropertyType type = propertyInfo.Type;
				FxPropertyType valueType = valueFilter.PropertyInfo.Type;
				if (type == FxPropertyType.FxReference) {
					type = FxPropertyType.Integer;
				}
				if (valueType == FxPropertyType.FxReference) {
					valueType = FxPropertyType.Integer;
				}
				if (type != valueType) {
					validationException = new FxException ("!strExceptionWrongFilterReferenceType", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label, valueFilter.FilteredClassInfo.FxClassAttribute.CollectionName, valueFilter.PropertyInfo.FxPropertyAttribute.Label);
				}
			} else {
				// For reference properties, value types such as raw ids pass unchecked. An
				// FxReference or FxDBObject must point to the referenced class or a subclass, and
				// any other object is rejected.
				if (propertyInfo.Type == FxPropertyType.FxReference) {
					if (! validateValue.GetType ().IsValueType) {
						if (validateValue is FxReference) {
							if (! propertyInfo.ReferencedClass.ClassType.IsAssignableFrom (((FxReference) validateValue).Type)) {
								validationException = new FxException ("!strExceptionWrongFilterReferenceType", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label, propertyInfo.ReferencedClass.FxClassAttribute.CollectionName);
							}
						} else if (validateValue is FxDBObject) {
							Type valueType = ((FxDBObject) validateValue).Type;
							if (valueType == null) {
								valueType = validateValue.GetType ();
							}
							if (valueType != propertyInfo.ReferencedClass.ClassType && ! valueType.IsSubclassOf (propertyInfo.ReferencedClass.ClassType)) {
								validationException = new FxException ("!strExceptionWrongFilterReferenceType", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label, propertyInfo.ReferencedClass.FxClassAttribute.CollectionName);
							}
						} else {
							validationException = new FxException ("!strExceptionWrongFilterValue", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label);
						}
					}
				} else if (! propertyInfo.Property.PropertyType.IsAssignableFrom (validateValue.GetType ())) {
					validationException = new FxException ("!strExceptionWrongFilterValue", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label);
				}
			}
			return (validationException);
		}

		public override FxException Validate (bool throwException)
		{
			// The checks below run only when the base validation passes.
			FxException projMainChkException = base.Validate (throwException);

	
			if (projMainChkException == null) {
				// now validate propertyFilter...
				if (_value != null && ! _value.GetType ().IsSerializable) {
					projMainChkException = new FxException ("!strExceptionFilterValueNotSerializable", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo != null ? propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label : property);
				}

				// A later failing check can replace the non-serializable error above; for example,
				// a missing property name overwrites it.
				if (property == null) {
					projMainChkException = new FxException ("!strExceptionConditionPropertyNotSet");
				} else {
					// Without client session info, the property, operator and value checks are all
					// skipped.
					if (filter.FilteredClassInfo.ClientSessionInfo != null) {
						if (property != FilterAllKey) {
							// Refreshes the metadata for a normal property; for FilterAll the
							// cached metadata is kept.
							propertyInfo = filter.FilteredClassInfo.ClientSessionInfo.GetFilterProperty (property);
						}
			
						if (propertyInfo == null) {
							projMainChkException = new FxException ("!strExceptionWrongFilterProperty", filter.FilteredClassInfo.FxClassAttribute.CollectionName, property);
						} else {
							// For a key property, a single-key reference to the filtered class is
							// unwrapped to its key when the key type fits. This writes the field
							// directly, so it marks nothing dirty and raises no event.
							if (propertyInfo.IsKey) {
								FxReference refValue = _value as FxReference;
								if (refValue != null && refValue.Keys.Length == 1) {
									if (filter.FilteredClassInfo.ClassType.IsAssignableFrom (refValue.Type) || filter.FilteredClassInfo.ClassType.IsSubclassOf (refValue.Type)) {
										if (propertyInfo.Property.PropertyType.IsAssignableFrom (refValue.Key.GetType ())) {
											_value = refValue.Key;	
										}
									}
								}								
							}

							// Relies on the declared order of FxOperator: operators after
							// IsEqualTo up to IsLessThanOrEqualTo need an IComparable property,
							// and later ones need a string property.
							if (op > FxOperator.IsEqualTo) {
								if (op <= FxOperator.IsLessThanOrEqualTo) {
									if (! typeof (IComparable).IsAssignableFrom (propertyInfo.Property.PropertyType)) {
										projMainChkException = new FxException ("!strExceptionFilterPropertyNotComparable", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label, FxEnumInfo._GetValueLabel (op));
									}			
								} else {
									if (! typeof (string).IsAssignableFrom (propertyInfo.Property.PropertyType)) {
										projMainChkException = new FxException ("!strExceptionFilterPropertyNotString", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label, FxEnumInfo._GetValueLabel (op));
									}
								}
							}

							if (projMainChkException == null) {
								if (_value == null) {
									// A null value is allowed only for a nullable property with an
									// operator no later than IsEqualTo.
									if (! propertyInfo.IsNullable || op > FxOperator.IsEqualTo) {
										projMainChkException = new FxException ("!strExceptionWrongNullConditionValue", filter.FilteredClassInfo.FxClassAttribute.CollectionName, propertyInfo.GetFxPropertyAttribute (filter.FilteredClassInfo).Label);
									}
								} else {
									// List items are checked in order, and the first failure is
									// returned.
									if (multipleValue) {
										IList values = _value as IList;
										foreach (object item in values) {
											projMainChkException = ValidateValue (item);
											if (projMainChkException != null) {
												break;
											}
										}
									} else {
										projMainChkException = ValidateValue (_value);
									}
								}
							}
						}
					}
				}
	
				// Throws only when asked to, and only when the base validation passed.
				if (throwException && projMainChkException != null) {
					throw projMainChkException;
				}
			}		
			return (projMainChkException);
		}

		private bool MatchesValue (object objectPropertyValue, object filterValue, bool isString)
		{
			bool matches = false;
			// Both values null, or, for strings, both null or empty, count as equal: every
			// operator matches except IsNotEqualTo, IsGreaterThan and IsLessThan. For example, an
			// empty string tested against a null value with IsGreaterThanOrEqualTo matches.
			if (((objectPropertyValue == null && filterValue == null) || 
				(isString && 
				(objectPropertyValue == null || String.IsNullOrEmpty ((string)objectPropertyValue)) && 
				(filterValue == null || String.IsNullOrEmpty ((string)filterValue))))) {
				matches = (op != FxOperator.IsNotEqualTo && op != FxOperator.IsGreaterThan && op != FxOperator.IsLessThan);
			} else if (objectPropertyValue != null && filterValue != null) {
				switch (op) {
					case FxOperator.IsEqualTo:	
						if (isString) {
							// String equality and the text operators lower-case both sides first,
							// so "Abc" equals "aBC".
							matches = ((string) objectPropertyValue).ToLower () == ((string) filterValue).ToLower ();
						} else {
							matches = (objectPropertyValue.Equals (filterValue));
							// For Type values, a filter type that is a base of the object's type
							// also counts as equal.
							if (! matches && filterValue != null && objectPropertyValue != null && filterValue is Type && objectPropertyValue is Type) {
								Type filterType = filterValue as Type;
								Type objectType = objectPropertyValue as Type;
								matches = filterType.IsAssignableFrom (objectType);
							}
						}
						break;

					case FxOperator.IsNotEqualTo:	
						if (isString) {
							matches = ((string) objectPropertyValue).ToLower () != ((string) filterValue).ToLower ();
						} else {
							matches = ! objectPropertyValue.Equals (filterValue);
						}
						break;

					case FxOperator.IsGreaterThan:	
						// The ordering operators cast the object's value to IComparable and
						// compare it against the filter value as given.
						matches = ((IComparable) objectPropertyValue).CompareTo (filterValue) > 0;
						break;

					case FxOperator.IsGreaterThanOrEqualTo:	
						matches = ((IComparable) objectPropertyValue).CompareTo (filterValue) >= 0;
						break;

					case FxOperator.IsLessThan:	
						matches = ((IComparable) objectPropertyValue).CompareTo (filterValue) < 0;
						break;

					case FxOperator.IsLessThanOrEqualTo:	
						matches = ((IComparable) objectPropertyValue).CompareTo (filterValue) <= 0;
						break;

					case FxOperator.StartsWith:
						matches = ((string) objectPropertyValue).ToLower ().StartsWith (((string) filterValue).ToLower ());
						break;

					case FxOperator.EndsWith:
						matches = ((string) objectPropertyValue).ToLower ().EndsWith (((string) filterValue).ToLower ());
						break;

					case FxOperator.Contains:
						matches = ((string) objectPropertyValue).ToLower ().IndexOf (((string) filterValue).ToLower ()) > -1;
						break;

					case FxOperator.Matches:
						if (Debugger.IsAttached) {
							Debugger.Break ();
						}
						break;
				}
			}
			
			return (matches);
		}

		/// <summary>
		/// With a list value, the result is true when any item matches, and false for an empty
		/// list. The caller decides whether the values are compared as strings.
		/// </summary>
		internal bool Matches (object objectPropertyValue, bool isString)
		{
			bool matches;
			if (multipleValue) {
				matches = false;
				IList filterValues = _value as IList;
				foreach (object filterValue in filterValues) {
					if (MatchesValue (objectPropertyValue, filterValue, isString)) {
						matches = true;
						break;
					}
				}
			} else {
				matches = MatchesValue (objectPropertyValue, _value, isString);
			}

			return (matches);
		}

		public override string ToString ()
		{
			string str = GetType().Name + 
				"{Key: " + key.ToString ()  + 
				", Property: " + property + 
				", Op: " + op.ToString ();
			if (_value != null) {
				str += ", Value: " + _value.ToString();
			}

			str += "}";
			return (str);
		}
		#endregion

		#region FxObject methods

		#region GetKeys
		/// <summary>
		/// A condition is identified by its key within the owning filter.
		/// </summary>
		public override object[] GetKeys ()
		{
			return (new object[] {Key});
		}
		#endregion

		#region EnableRaisingEvents
		/// <summary>
		/// Counts enable and disable requests instead of storing a flag. The constructor's true
		/// makes it 1; a false then a true brings it back to 1, but two falses in a row need two
		/// trues before events are raised again.
		/// </summary>
		int enableRaisingEventsCount;

		[FxProperty (NoDB = true, NoUI = true)] 
		public bool EnableRaisingEvents {
			// Events are raised only while the counter is positive and the owning filter, if there
			// is one, also allows them.
			get { return (enableRaisingEventsCount > 0 && (filter == null || filter.EnableRaisingEvents)); }
			set {
				if (value) enableRaisingEventsCount++;
				else enableRaisingEventsCount--;
			}
		}
		#endregion

		#region Insert
		public override void Insert (bool checkVersion)
		{		
			// Takes a fresh key, clears the dirty and deleted state, and only then hands the
			// condition to the filter, so the filter receives it already keyed.
			Key = GetNextObjectId ();
			DiscardChanges ();
			SetDeleted (false);
			filter.InsertCondition (this);
			
			if (EnableRaisingEvents) {
				FxFramework.Framework.ObjectChanged (new FxDBUpdatedEventData (FxDBOperation.RecordInserted, this));
			}
		}
		#endregion
		#region Update
		public override void Update (bool checkVersion)
		{
			// Does nothing unless something has changed. If the filter's list holds a different
			// instance at this condition's position, this condition's state is copied into that
			// instance, and the event reports that instance.
			if (Dirty) {
				int pos = filter.Conditions.IndexOf (this);
				FxCondition filterInDB = (FxCondition) filter.Conditions[pos];
				if (filterInDB != this) {
					CloneTo (filterInDB);
					filterInDB.DiscardChanges ();
					filterInDB.SetDeleted (false);
				}

				DiscardChanges ();
				SetDeleted (false);

				if (EnableRaisingEvents) {
					FxFramework.Framework.ObjectChanged (new FxDBUpdatedEventData (FxDBOperation.RecordUpdated, filterInDB));
				}

			}
		}
		#endregion
		#region Save
		public override void Save (bool checkVersion)
		{
			// A negative key means the condition was never inserted, so it is inserted instead of
			// updated.
			if (key < 0) {
				Insert ();
			} else {
				Update (checkVersion);
			}
		}
		#endregion
		#region Delete
		public override void Delete (bool checkVersion)
		{
			// Only a condition that was already inserted is removed, marked deleted and reported;
			// the filter's CheckCommands runs in every case.
			if (key >= 0) {	// filter was already inserted
				FxReference saveRef = this;

				filter.Conditions.Remove (this);
				Key = -1;
				SetDirty ();
				SetDeleted (true);

				if (EnableRaisingEvents) {
					FxFramework.Framework.ObjectChanged (new FxDBUpdatedEventData (saveRef));
				}
				
			}
			filter.CheckCommands ();
		}
		#endregion

		#region Copy
		// no copy...
		#endregion

		#region internal Copy
		internal void Copy (FxCondition other)
		{
			// Uses the setters, so dirty marking and events apply as for any edit, and then saves
			// the condition.
			if (! this.Equals (other)) {
				Property = other.Property;
				Operator = other.Operator;
				Value = other.Value;

				Save ();
			}
		}
		#endregion
		#region CloneTo

		public override void CloneTo (FxObject target)
		{
			// Copies key and filter straight into the fields. Property goes through the setter so
			// the target resolves its own metadata against the shared filter. op and value are
			// written afterwards, which overrides any operator reset and raises no events.
			FxCondition clone = (FxCondition) target;

			clone.key = key;
			clone.filter = filter;
			
			clone.Property = property;
			clone.op = op;
			clone._value = _value;
		}
		#endregion

		/// <summary>
		/// Two nulls are equal, and a null never equals a non-null. Property and operator must
		/// match. Values of the same FxObject type are compared with Equals; values of other same
		/// types are compared by text, so two separately boxed ints 5 are equal. Values of
		/// different types, such as int 5 and long 5, are equal only if both are null.
		/// </summary>
		public static bool ConditionEquals (FxCondition condA, FxCondition condB)
		{
			bool equals = true;

			if (condA == null || condB == null) {
				equals = (condA == null && condB == null);
			}
			else if (condA.Property != condB.Property || condA.Operator != condB.Operator) {
				equals = false;
			}
			else if (condA.Value != null && condB.Value != null && condA.Value.GetType () == condB.Value.GetType ()) {
				if (typeof (FxObject).IsAssignableFrom (condA.Value.GetType ())) {
					equals = object.Equals (condA.Value, condB.Value);
				} else if (condA.Value != condB.Value) {
					equals = condA.Value.ToString () == condB.Value.ToString ();
				}
			}
			else {
				equals = (condA.Value == null && condB.Value == null);
			}

			return (equals);
		}

		#endregion

	}
}
