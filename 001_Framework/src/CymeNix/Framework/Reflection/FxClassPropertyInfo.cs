/*
 * Describes one property of an FxObject class, built from its reflected PropertyInfo and an
 * optional FxPropertyAttribute. The constructor applies defaults, checks the rules for key, id,
 * version and type properties, and sorts the CLR type into an FxPropertyType. That type then
 * drives the rest: reading and writing values through the object's own store with a reflection
 * fallback, turning values into display text, building the SQL column definition, building OleDb
 * parameters, and turning database values back into property values. Links to other classes and
 * properties are resolved lazily when ReferencedClass is first read. Serializable value types
 * share one XmlDocument and XmlSerializer, set up in the constructor and reused by the text,
 * parameter and database conversions.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.Reflection
{
	/// <summary>
	/// Metadata for one property as seen from its declaring class. Compare orders FxObjects by this
	/// property's value.
	/// </summary>
	public class FxClassPropertyInfo
	{
		/// <summary>
		/// The class that reflected this property. GetFxPropertyAttribute climbs up to it, and
		/// SelectionGroupSelection is looked up among its properties.
		/// </summary>
		FxClassInfo				declaringClassInfo;
		PropertyInfo			property;
		FxPropertyType			fxType;
		FxItemPermissions		permissions;
		/// <summary>
		/// Never null after construction, because a default attribute replaces a missing one, so
		/// the Is* flags read it without null checks.
		/// </summary>
		FxPropertyAttribute		fxPropertyAttribute;
		FxEnumInfo				fxEnum							= null;
		/// <summary>
		/// Set in the constructor only for cascading FxReference properties. Otherwise
		/// ResolveReferences fills it when ReferencedClass is first read.
		/// </summary>
		FxClassInfo				fxReferencedClass				= null;
		FxClassPropertyInfo		fxReferencedProperty			= null;
		FxClassPropertyInfo		fxSelectionProperty				= null;
		FxClassPropertyInfo		fxSelectionGroupProperty		= null;
		FxClassPropertyInfo		fxSelectionGroupSelection		= null;
		/// <summary>
		/// Created only for serializable value types. ChildNodes[1] is the root element that
		/// follows the XML declaration, and its inner XML is the stored form of a value.
		/// </summary>
		XmlDocument				document						= null;
		XmlSerializer			serializer						= null;

		/// <summary>
		/// Orders two FxObjects by this property's value, with null sorting before any non-null
		/// value: null against 5 gives -1, 5 against null gives 1, and null against null gives 0.
		/// Non-null values must implement IComparable for the casts to succeed.
		/// </summary>
		public int Compare(object x, object y)
		{
			IComparable xv = (IComparable)GetValue((FxObject) x);
			IComparable yv = (IComparable)GetValue((FxObject) y);
			if (xv != null)
			{
				if (yv != null)
				{
					return xv.CompareTo(yv);
				}
				else
				{
					return 1;
				}
			}
			else
			{
				if (yv != null)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}

		public FxClassInfo DeclaringClassInfo	{ get { return declaringClassInfo; } }
		public PropertyInfo Property			{ get { return property; } }
		public FxPropertyType Type				{ get { return fxType; } }
		/// <summary>
		/// Null when the property carries no item permissions, because the constructor replaces an
		/// empty set with null.
		/// </summary>
		internal FxItemPermissions Permissions  { get { return permissions; } }

		public FxPropertyAttribute FxPropertyAttribute		{ get { return fxPropertyAttribute; } }
		/// <summary>
		/// Finds the attribute in effect for a class by climbing BaseClassInfo from classInfo up to
		/// the declaring class and returning the first override found. If none is found, the
		/// declared attribute is returned. For example, with C derived from B, which derives from
		/// the declaring class A, asking for C returns B's override unless C has its own. classInfo
		/// must be the declaring class or one of its descendants, since the loop stops only when it
		/// reaches that class.
		/// </summary>
		public FxPropertyAttribute GetFxPropertyAttribute(FxClassInfo classInfo)
		{
			FxPropertyAttribute fpa = fxPropertyAttribute;
			while (classInfo != declaringClassInfo)
			{
				FxPropertyAttribute	_fpa = classInfo.GetOverriddenFxPropertyAttribute(Property.Name);
				if (_fpa != null)
				{
					fpa = _fpa;
					break;
				}
				classInfo = classInfo.BaseClassInfo;
			}
			return fpa;
		}
		/// <summary>
		/// Maps a Type to its FxClassInfo through the framework reflector before resolving.
		/// </summary>
		public FxPropertyAttribute GetFxPropertyAttribute(Type type)
		{
			return GetFxPropertyAttribute(FxFramework.Framework.Reflector.GetClassInfo(type));
		}
		/// <summary>
		/// Uses the object's RealObjectType rather than GetType to pick the class whose overrides
		/// apply.
		/// </summary>
		public FxPropertyAttribute GetFxPropertyAttribute(FxObject _object)
		{
			return GetFxPropertyAttribute(_object.RealObjectType);
		}

		public FxEnumInfo EnumInfo				{ get { return fxEnum; } }
		public FxClassInfo ReferencedClass
		{
			get
			{
				// Calls ResolveReferences only while fxReferencedClass is still null and the
				// attribute names a class. ReferencedProperty and the selection properties are
				// filled only by ResolveReferences, so they stay unset if the constructor already
				// resolved the class eagerly.
				if (fxReferencedClass == null && fxPropertyAttribute.ReferencedClass != null)
				{
					ResolveReferences();
				}
				return fxReferencedClass;
			}
		}
		public FxClassPropertyInfo	ReferencedProperty			{ get { return fxReferencedProperty; } }

		public FxClassPropertyInfo	SelectionProperty			{ get { return fxSelectionProperty; } }
		/// <summary>
		/// The class that the selection property points to, or null when there is no selection
		/// property.
		/// </summary>
		public FxClassInfo SelectionClass						{ get { FxClassInfo ci = null; if (fxSelectionProperty != null) { ci = fxSelectionProperty.ReferencedClass; } return ci; } }
		public FxClassPropertyInfo	SelectionGroupProperty		{ get { return fxSelectionGroupProperty; } }
		internal FxClassPropertyInfo SelectionGroupSelection	{ get { return fxSelectionGroupSelection; } }

		internal bool IsCollection								{ get { return fxType == FxPropertyType.FxCollection; } }
		internal bool IsKey										{ get { return fxPropertyAttribute.Key; } }
		internal bool IsUnique									{ get { return fxPropertyAttribute.Unique; } }
		/// <summary>
		/// Nullable only when the attribute allows it and the property is a reference type that is
		/// not a key, unique, type, id or version property. For example, a string with Nullable set
		/// is nullable, while an int property never is.
		/// </summary>
		internal bool IsNullable	{ get { return !property.PropertyType.IsValueType && !	IsKey && !IsUnique && !IsType && !IsId && !IsVersion && fxType != FxPropertyType.Type && fxPropertyAttribute.Nullable; } }
		internal bool IsId			{ get { return fxPropertyAttribute.Id;		} }
		internal bool IsSort		{ get { return fxPropertyAttribute.Sort;	} }
		internal bool IsType		{ get { return fxPropertyAttribute.Type;	} }
		internal bool IsVersion		{ get { return fxPropertyAttribute.Version;	} }
		/// <summary>
		/// Looks up the interface by its simple name, so the generic IComparable&lt;T&gt; alone
		/// does not match.
		/// </summary>
		public bool IsComparable	{ get { return property.PropertyType.GetInterface("IComparable") != null; } }
		/// <summary>
		/// Strings, enums, dates and Type values count as localizable even when the attribute flag
		/// is off.
		/// </summary>
		public bool Localizable		{ get { return fxPropertyAttribute.Localizable || fxType == FxPropertyType.String || fxType == FxPropertyType.Enum || fxType == FxPropertyType.DateTime || fxType == FxPropertyType.Type; } }
		/// <summary>
		/// Only stored columns can be filtered, and serializable or interface-typed values are
		/// excluded.
		/// </summary>
		internal bool CanFilter		{ get { return IsDBField && Type != FxPropertyType.Serializable && Type != FxPropertyType.Interface; } }

		public string Label																{ get { return fxPropertyAttribute.Label; } }
		public int Width																{ get { return fxPropertyAttribute.Width; } }
		/// <summary>
		/// Left and Center content alignments map to the matching horizontal alignment. Every other
		/// value, including the Right variants, falls back to Right.
		/// </summary>
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				HorizontalAlignment ha = HorizontalAlignment.Right;
				switch (fxPropertyAttribute.Alignment)
				{
					case ContentAlignment.BottomLeft :
					case ContentAlignment.MiddleLeft :
					case ContentAlignment.TopLeft :
						ha = HorizontalAlignment.Left;
						break;
					case ContentAlignment.BottomCenter :
					case ContentAlignment.MiddleCenter :
					case ContentAlignment.TopCenter :
						ha = HorizontalAlignment.Center;
						break;
				}
				return ha;
			}
		}

		/// <summary>
		/// Reads the attribute declared on this property only (not inherited), fills in defaults,
		/// validates special roles and classifies the type. If the property is not relevant, none
		/// of this runs, and fxType and permissions keep their default values.
		/// </summary>
		internal FxClassPropertyInfo(FxClassInfo declaringClassInfo, PropertyInfo property)
		{
			this.declaringClassInfo = declaringClassInfo;
			this.property = property;
			this.fxPropertyAttribute = (FxPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(FxPropertyAttribute), false);
			if (this.fxPropertyAttribute == null)
			{
				this.fxPropertyAttribute = new FxPropertyAttribute();
			}
			// The property is relevant when it is stored in the database, or when UI information
			// is being gathered and the property is shown in the UI or is an FxCollection.
			if (!fxPropertyAttribute.NoDB || (FxFramework.Framework.Reflector.UIInfo && (!fxPropertyAttribute.NoUI || property.PropertyType == typeof(FxCollection)))) // property is relevant
			{
				// Stored properties without an explicit column name use the property name.
				if (!fxPropertyAttribute.NoDB && fxPropertyAttribute.FieldName == null)
				{
					fxPropertyAttribute.FieldName = property.Name;
				}
				if (FxFramework.Framework.Reflector.UIInfo && fxPropertyAttribute.Label == null)
				{
					// The default label is a localizable key, so class Customer with property Name
					// gives the prefix followed by "PropertyCustomerNameLabel".
					fxPropertyAttribute.Label = FxTranslator.LocalizablePrefix + "Property" + declaringClassInfo.ClassType.Name + property.Name + "Label";
				}
				// Id and Version properties must accept int and Type properties must accept
				// System.Type; otherwise an FxException naming the class and property is thrown.
				if (fxPropertyAttribute.Id && !typeof(int).IsAssignableFrom(property.PropertyType))
				{
					throw(new FxException("!strExceptionWrongIdPropertyType", new object[] {declaringClassInfo.ClassType.Name, property.Name}));
				}
				if (fxPropertyAttribute.Version && !typeof(int).IsAssignableFrom(property.PropertyType))
				{
					throw(new FxException("!strExceptionWrongVersionPropertyType", new object[] {declaringClassInfo.ClassType.Name, property.Name}));
				}
				if (fxPropertyAttribute.Type && !typeof(Type).IsAssignableFrom(property.PropertyType))
				{
					throw(new FxException("!strExceptionWrongTypePropertyType", new object[] {declaringClassInfo.ClassType.Name, property.Name}));
				}
				// An empty permission set is stored as null, so later code treats null as "no
				// permissions".
				permissions = new FxItemPermissions(property);
				if (permissions.IsEmpty)
				{
					permissions = null;
				}
				// Key, type, version and id properties are written by InitProperty and SetDBValue,
				// so they must be readable and writable and carry no item permissions.
				if (IsKey || IsType || IsVersion || IsId)
				{
					if (!property.CanRead || !property.CanWrite || permissions != null)
					{
						throw(new FxException("!strExceptionWrongSpecialPropertyAccess", new object[] {declaringClassInfo.ClassType.Name, property.Name}));
					}
				}
				// A key property may not also serve as the version or type property.
				if (IsKey && (IsVersion || IsType))
				{
					throw(new FxException("!strExceptionWrongKeyProperty", new object[] {declaringClassInfo.ClassType.Name, property.Name}));
				}
				// Order of the checks matters: exact primitive types come first, then enums,
				// FxReference, FxCollection, Type, any interface, FxObject subclasses and
				// serializable types, and everything else is Other. For example, an
				// interface-typed property never reaches the FxObject or Serializable checks.
				if (property.PropertyType == typeof(bool))
				{
					fxType = FxPropertyType.Boolean;
				}
				else if (property.PropertyType == typeof(byte))
				{
					fxType = FxPropertyType.Byte;
				}
				else if (property.PropertyType == typeof(short))
				{
					fxType = FxPropertyType.Short;
				}
				else if (property.PropertyType == typeof(int))
				{
					fxType = FxPropertyType.Integer;
				}
				else if (property.PropertyType == typeof(float))
				{
					fxType = FxPropertyType.Float;
				}
				else if (property.PropertyType == typeof(double))
				{
					fxType = FxPropertyType.Double;
				}
				else if (property.PropertyType == typeof(ulong))
				{
					fxType = FxPropertyType.Ulong;
				}
				else if (property.PropertyType == typeof(string))
				{
					fxType = FxPropertyType.String;
				}
				else if (property.PropertyType == typeof(DateTime))
				{
					fxType = FxPropertyType.DateTime;
				}
				else if (property.PropertyType.IsEnum)
				{
					fxType = FxPropertyType.Enum;
					// Enum metadata is used later for display labels and for the foreign key to
					// the enum table.
					fxEnum = FxFramework.Framework.Reflector.GetOrCreateEnumInfo(property.PropertyType, null);
				}
				else if (typeof(FxReference).IsAssignableFrom(property.PropertyType))
				{
					fxType = FxPropertyType.FxReference;
					// Only cascading references resolve their class here; all others wait for the
					// ReferencedClass getter.
					if (fxPropertyAttribute.Cascade == FxReferenceCascadeType.Cascade)
					{
						fxReferencedClass = FxFramework.Framework.Reflector.GetOrCreateClassInfo(fxPropertyAttribute.ReferencedClass, null);
					}
				}
				else if (typeof(FxCollection).IsAssignableFrom(property.PropertyType))
				{
					fxType = FxPropertyType.FxCollection;
				}
				else if (typeof(Type).IsAssignableFrom(property.PropertyType))
				{
					fxType = FxPropertyType.Type;
				}
				else if (property.PropertyType.IsInterface)
				{
					fxType = FxPropertyType.Interface;
				}
				else if (typeof(FxObject).IsAssignableFrom(property.PropertyType))
				{
					fxType = FxPropertyType.Object;
				}
				else if (property.PropertyType.IsSerializable)
				{
					fxType = FxPropertyType.Serializable;
					// A default instance is serialized once so the document already holds the
					// declaration and root element. Later conversions only replace the root's
					// inner XML. GetTextForValue, GetParameterForValue and InterpretDBValue rely
					// on document and serializer having been set here.
					if (property.PropertyType.IsValueType)
					{
						document = new XmlDocument();
						serializer = new XmlSerializer(property.PropertyType);
						using (StringWriter stringWriter = new StringWriter())
						{
							serializer.Serialize(stringWriter, Activator.CreateInstance(property.PropertyType));
							document.InnerXml = stringWriter.ToString();
						}
					}
				}
				else
				{
					fxType = FxPropertyType.Other;
				}
			}
		}

		/// <summary>
		/// Resolves the referenced class, then looks up the named properties in dependency order:
		/// ReferencedProperty and SelectionProperty in the referenced class, SelectionGroupProperty
		/// in SelectionClass, and SelectionGroupSelection in the declaring class.
		/// </summary>
		protected virtual void ResolveReferences()
		{
			if (fxPropertyAttribute.ReferencedClass != null && fxReferencedClass == null)
			{
				fxReferencedClass = FxFramework.Framework.Reflector.GetOrCreateClassInfo(fxPropertyAttribute.ReferencedClass, null);
			}
			if (fxPropertyAttribute.ReferencedProperty != null)
			{
				fxReferencedProperty = (FxClassPropertyInfo) fxReferencedClass.PropertiesByName[fxPropertyAttribute.ReferencedProperty];
			}
			if (fxPropertyAttribute.SelectionProperty != null)
			{
				fxSelectionProperty = (FxClassPropertyInfo) fxReferencedClass.PropertiesByName[fxPropertyAttribute.SelectionProperty];
			}
			if (fxPropertyAttribute.SelectionGroupProperty != null)
			{
				// SelectionClass reads the selection property's ReferencedClass, which may resolve
				// that property's own references first, so fxSelectionProperty must already be set
				// by the step above.
				fxSelectionGroupProperty = (FxClassPropertyInfo) SelectionClass.PropertiesByName[fxPropertyAttribute.SelectionGroupProperty];
			}
			if (fxPropertyAttribute.SelectionGroupSelection != null)
			{
				fxSelectionGroupSelection = (FxClassPropertyInfo) declaringClassInfo.PropertiesByName[fxPropertyAttribute.SelectionGroupSelection];
			}
		}

		/// <summary>
		/// Lists exactly the cases that InitProperty acts on.
		/// </summary>
		internal bool RequiresInitialization															{ get { return IsId || IsType || IsVersion || fxType == FxPropertyType.FxCollection; } }
		/// <summary>
		/// Gives a new object its starting values. Id and version start at -1, a negative key that
		/// GetParameterForValue treats as a pending reference. The type property receives the
		/// runtime type. A collection receives a new FxCollection bound to the referenced class.
		/// </summary>
		internal void InitProperty(FxObject _object)
		{
			if (IsId)
			{
				SetValue(_object, -1);
			}
			else if (IsType)
			{
				SetValue(_object, _object.GetType());
			}
			else if (IsVersion)
			{
				SetValue(_object, -1);
			}
			else if (fxType == FxPropertyType.FxCollection && ReferencedClass != null)
			{
				FxCollection fxCollection = new FxCollection(fxReferencedClass.ClassType);
				fxCollection.Name = fxPropertyAttribute.Label;
				fxCollection.SetParent(_object);
				fxCollection.SetPropertyInfo(this);
				fxCollection.SetShowSelection(fxPropertyAttribute.ShowSelection);
				if (ReferencedProperty != null)
				{
					// Events are suppressed while the condition is added, and the filter is locked
					// afterwards. The condition keeps only children whose back-reference property
					// equals this parent object.
					fxCollection.Filter.EnableRaisingEvents = false;
					fxCollection.AddCondition(ReferencedProperty.Property.Name, FxOperator.IsEqualTo, _object);
					fxCollection.Filter.EnableRaisingEvents = true;
					fxCollection.Filter.Lock();
				}
				
				SetValue(_object, fxCollection);
			}
		}

        /// <summary>
        /// Gets the value of this <see cref="FxClassPropertyInfo"/> for the given <see cref="FxObject"/>
        /// </summary>
        /// <param name="fxObject"><see cref="FxObject"/> to get the value from</param>
        /// <returns>Property value for the given <see cref="FxObject"/></returns>
		public object GetValue(object fxObject)
		{
			// Starts as true so that GetPropertyValue can clear it when it holds no value. In that
			// case the value is read through reflection instead.
			bool filled = true;
			object val = ((FxObject) fxObject).GetPropertyValue(property.Name, ref filled);
			if (!filled)
			{
				val = property.GetValue(fxObject, null);
			}
			return val;
		}

        /// <summary>
        /// Sets the value of this <see cref="FxClassPropertyInfo"/> for the given <see cref="FxObject"/>
        /// </summary>
        /// <param name="fxObject"><see cref="FxObject"/> to set the value on</param>
        /// <param name="propertyValue">value to set</param>
        public void SetValue(object fxObject, object propertyValue)
		{
			// Values of another type are converted with Convert.ChangeType, so a long 5 written to
			// an int property becomes int 5. Null is passed through unchanged. The object's own
			// store is tried first, with reflection as the fallback when it reports false.
			if (propertyValue != null && !property.PropertyType.IsAssignableFrom(propertyValue.GetType()))
			{
				propertyValue = Convert.ChangeType(propertyValue, property.PropertyType);
			}
			bool done = false;
			done = ((FxObject) fxObject).SetPropertyValue(Property.Name, propertyValue);
			if (!done)
			{
				property.SetValue(fxObject, propertyValue, null);
			}
		}

		internal bool CanShowAsText
		{
			get
			{
				// Collections, interfaces and FxObject values cannot be shown as text.
				// Serializable values can only when they are value types, plain object, or
				// FxDBObject subclasses.
				bool ret = true;
				switch (fxType)
				{
					case FxPropertyType.FxCollection :
					case FxPropertyType.Interface :
					case FxPropertyType.Object :
						ret = false;
						break;
					case FxPropertyType.Serializable :
						if (!property.PropertyType.IsValueType && property.PropertyType != typeof(Object) && !property.PropertyType.IsSubclassOf(typeof(FxDBObject)))
						{
							ret = false;
						}
						break;
					default :
						break;
				}
				return ret;
			}
		}

        /// <summary>
        /// Gets a text representation of a given value of this property
        /// </summary>
        /// <param name="propertyValue">value for which to get the text representation</param>
        /// <returns>text representation of the value of this property</returns>
		public string GetTextForValue(object propertyValue)
		{
			string txt = null;
			// The FxNothing and FxSeveral markers are checked before the type switch, so they
			// display their localized labels for every property type.
			if (propertyValue is FxNothing)
			{
				txt = FxFramework.Framework.Translator.GetLocalizedString(FxNothing.LocalizableLabel);
			}
			else if (propertyValue is FxSeveral)
			{
				txt = FxFramework.Framework.Translator.GetLocalizedString(FxSeveral.LocalizableLabel);
			}
			else
			{
				switch (fxType)
				{
					case FxPropertyType.Boolean :
						// Booleans are shown through localized resource keys rather than True or
						// False.
						txt = FxFramework.Framework.Translator.GetLocalizedString((bool) propertyValue ? "!strGeneralBooleanTrue" : "!strGeneralBooleanFalse");
						break;
					case FxPropertyType.Byte :
					case FxPropertyType.Short :
					case FxPropertyType.Integer :
					case FxPropertyType.Float :
					case FxPropertyType.Double :
					case FxPropertyType.Ulong :
						txt = propertyValue.ToString();
						break;
					case FxPropertyType.DateTime :
						DateTime dt = (DateTime) propertyValue;
						// Dates before the year 2000 produce null text, so DateTime.MinValue,
						// which InterpretDBValue substitutes for missing dates, displays as empty.
						if (!(dt.Year < 2000))
						{
							txt = propertyValue.ToString();
						}
						break;
					case FxPropertyType.String :
						txt = (string) propertyValue;
						// For localizable strings, the stored value is used as a resource key.
						if (fxPropertyAttribute.Localizable)
						{
							txt = FxFramework.Framework.Translator.GetLocalizedString(txt);
						}
						break;
					case FxPropertyType.Enum :
						object[] args;
						// The enum label may carry format arguments, which are passed to the
						// translator.
						txt = fxEnum.GetValueLabel(propertyValue, out args);
						txt = FxFramework.Framework.Translator.GetLocalizedString(txt, args);
						break;
					case FxPropertyType.FxReference :
						// A reference shows the Name of the object it resolves to, or null if
						// none. A string value passes through unchanged.
						FxReference fDR = propertyValue as FxReference;
						if (fDR != null)
						{
							FxDBObject fr = fDR.GetDBObject();
							if (fr != null)
							{
								txt = fr.Name;
							}
						}
						else
						{
							txt = propertyValue as string;
						}
						break;
					case FxPropertyType.Type :
						// A Type value shows the localized object name from its class's
						// FxClassAttribute.
						FxClassInfo sci = FxFramework.Framework.Reflector.GetClassInfo((Type) propertyValue);
						txt = FxFramework.Framework.Translator.GetLocalizedString(sci.FxClassAttribute.ObjectName);
						break;
					case FxPropertyType.Serializable :
						// Value types are shown in the same form they are stored in the database:
						// the root element's inner XML after serialization into the shared
						// document.
						if (property.PropertyType.IsValueType)
						{
							using (StringWriter stringWriter = new StringWriter())
							{
								serializer.Serialize(stringWriter, propertyValue);
								document.InnerXml = stringWriter.ToString();
							}
							txt = (document.ChildNodes[1]).InnerXml;
						}
						else if (propertyValue == null)
						{
							txt = FxFramework.Framework.Translator.GetLocalizedString(FxNothing.LocalizableLabel);
						}
						else
						{
							// Reference-type serializables show a Name for database objects and
							// references, localized text for booleans, and ToString otherwise.
							Type spt = propertyValue.GetType();
							if (spt.IsSubclassOf(typeof(FxDBObject)))
							{
								txt = ((FxDBObject) propertyValue).Name;
							}
							else if (spt == typeof(FxReference))
							{
								FxReference sfr = (FxReference) propertyValue;
								FxDBObject sfdo = sfr.GetDBObject();
								if (sfdo != null)
								{
									txt = sfdo.Name;
								}
							}
							else if (spt == typeof(bool))
							{
								txt = FxFramework.Framework.Translator.GetLocalizedString((bool) propertyValue ? "!strGeneralBooleanTrue" : "!strGeneralBooleanFalse");
							}
							else
							{
								txt = propertyValue.ToString();
							}
						}
						break;

					case FxPropertyType.FxCollection :
					case FxPropertyType.Interface :
					case FxPropertyType.Object :
					case FxPropertyType.Other :
						txt = propertyValue == null ? FxFramework.Framework.Translator.GetLocalizedString("!strGeneralNothing") : propertyValue.ToString();
						break;

				}
			}
			return txt;
		}

        /// <summary>
        /// Gets a text representation of this property value in a given object
        /// </summary>
        /// <param name="fxObject">object to get the property value from</param>
        /// <returns>text representation of this property value</returns>
		public string GetValueAsText(object fxObject)
		{
			string txt;
			// Null and marker objects are handled before GetValue, which would otherwise cast them
			// to FxObject.
			if (fxObject == null || fxObject is FxNothing)
			{
				txt = FxFramework.Framework.Translator.GetLocalizedString(FxNothing.LocalizableLabel);
			}
			else if (fxObject is FxSeveral)
			{
				txt = FxFramework.Framework.Translator.GetLocalizedString(FxSeveral.LocalizableLabel);
			}
			else
			{
				txt = GetTextForValue(GetValue(fxObject));
			}
			return txt;
		}

		/// <summary>
		/// Collections are never columns, even when they are stored. IsDBFieldOrCollection includes
		/// them, and FieldName is null for anything that is not a column.
		/// </summary>
		internal bool IsDBField					{ get { return !fxPropertyAttribute.NoDB && fxType != FxPropertyType.FxCollection; } }
		internal bool IsDBFieldOrCollection		{ get { return !fxPropertyAttribute.NoDB; } }
		internal string FieldName				{ get { return IsDBField ? fxPropertyAttribute.FieldName : null; } }

        /// <summary>
        /// Gets the field creation clause for this property
        /// </summary>
        /// <param name="baseTableInfo">base table info</param>
        /// <returns>field creation clause</returns>
		internal string GetFieldCreationClause(FxClassInfo baseTableInfo)
		{
			string fieldCreationClause = null;

			if (fxPropertyAttribute.Encrypted)
			{
				// Encrypted values of any type are stored as binary, matching the LongVarBinary
				// parameter built for them.
				fieldCreationClause = "IMAGE";
			}
			else
			{
				switch (fxType)
				{
					case FxPropertyType.Boolean :
						fieldCreationClause = "BIT DEFAULT 0";
						break;
					case FxPropertyType.Byte :
						fieldCreationClause = "TINYINT DEFAULT 0";
						break;
					case FxPropertyType.Short :
						fieldCreationClause = "SMALLINT DEFAULT 0";
						break;
					case FxPropertyType.Integer :
						fieldCreationClause = "INTEGER DEFAULT 0";
						break;
					case FxPropertyType.Float :
						fieldCreationClause = "REAL DEFAULT 0";
						break;
					case FxPropertyType.Double :
						fieldCreationClause = "FLOAT DEFAULT 0";
						break;
					case FxPropertyType.Ulong :
						fieldCreationClause = "DBTYPE_UI8 DEFAULT 0";
						break;
					case FxPropertyType.String :
						// Strings longer than 250 become NTEXT; otherwise Length sets the size, so
						// Length 100 gives VARCHAR(100).
						if (fxPropertyAttribute.Length > 250)
						{
							fieldCreationClause = "NTEXT";
						}
						else
						{
							fieldCreationClause = "VARCHAR(" + fxPropertyAttribute.Length.ToString() + ")";
						}
						break;
					case FxPropertyType.DateTime :
						fieldCreationClause = "DATETIME DEFAULT '01/01/01 00:00'";
						break;
					case FxPropertyType.Enum :
						fieldCreationClause = "INTEGER DEFAULT 0";
						// An enum column references its enum table only when the enum info allows
						// it for this attribute's Reference setting.
						if (fxEnum != null && fxEnum.CanReference(fxPropertyAttribute.Reference))
						{
							fieldCreationClause += " REFERENCES [" + fxEnum.TableName + "] (Id) ON DELETE CASCADE ON UPDATE CASCADE";
						}
						break;
					case FxPropertyType.FxReference :
						fieldCreationClause = "INTEGER";
						break;
					case FxPropertyType.Type :
						fieldCreationClause = "VARCHAR(250)";
						break;
					case FxPropertyType.Serializable :
						if (property.PropertyType.IsValueType)
						{
							if (fxPropertyAttribute.Length > 250)
							{
								fieldCreationClause = "NTEXT";
							}
							else
							{
								fieldCreationClause = "VARCHAR(" + fxPropertyAttribute.Length.ToString() + ")";
							}
						}
						else
						{
							fieldCreationClause = "IMAGE";
						}
						break;
				}
			}

			if (fieldCreationClause != null)
			{
				fieldCreationClause = "[" + FieldName + "] " + fieldCreationClause;
				// UNIQUE is not added to key columns.
				if (IsUnique && !IsKey)
				{
					fieldCreationClause += " UNIQUE";
				}
				if (!IsNullable)
				{
					fieldCreationClause += " NOT";
				}
				fieldCreationClause += " NULL";
				// A key column in a derived table references the base table's Id, with cascading
				// delete and update.
				if (fxPropertyAttribute.Key && baseTableInfo != null)
				{
					fieldCreationClause += " REFERENCES [" + baseTableInfo.TableName + "] ([Id]) ON DELETE CASCADE ON UPDATE CASCADE";
				}
				else if (fxType == FxPropertyType.FxReference)
				{
					string referencedTableName = null;
					bool lazy = false;
					// When the referenced class has no table info yet, the hierarchy is walked up
					// to the first class marked DBTable, and that class's table name defaults to
					// the type name and is written back into its attribute. The constraint is then
					// marked lazy.
					if (fxReferencedClass != null && fxReferencedClass.BottomTableInfo != null)
					{
						referencedTableName = fxReferencedClass.BottomTableInfo.TableName;
					}
					else
					{
						lazy = true;
						Type type = fxPropertyAttribute.ReferencedClass;
						while (type != typeof(Object))
						{
							FxClassAttribute fca = (FxClassAttribute) Attribute.GetCustomAttribute(type, typeof(FxClassAttribute));
							if (fca != null)
							{
								if (fca.DBTable)
								{
									if (fca.TableName == null || fca.TableName.Length <= 0)
									{
										fca.TableName = type.Name;
									}
									referencedTableName = fca.TableName;
									break;
								}
								else
								{
									type = type.BaseType;
								}
							}
							else
							{
								type = type.BaseType;
							}
						}
					}
					string reference = " REFERENCES [" + referencedTableName + "] (Id)";
					// Cascades on Cascade, or on CascadeInJet when the database is Jet. Any other
					// setting is only traced.
					if (
							fxPropertyAttribute.Cascade == FxReferenceCascadeType.Cascade 
							|| (fxPropertyAttribute.Cascade == FxReferenceCascadeType.CascadeInJet && FxFramework.Server.Database.IsJet)
						)
					{
						reference += " ON DELETE CASCADE ON UPDATE CASCADE";
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Not cascading " + declaringClassInfo.ClassType.Name + "." + property.Name + " -> " + fxPropertyAttribute.ReferencedClass.Name + " due to [FxProperty(Cascade = " + fxPropertyAttribute.Cascade + ")] attribute");
					}
					if (!lazy)
					{
						fieldCreationClause += reference;
					}
					else
					{
						// A lazy constraint is queued as a deferred ALTER TABLE on the nearest
						// class that owns a table, found by climbing BaseTableInfo.
						FxClassInfo tti = declaringClassInfo;
						while(!tti.IsTable)
						{
							tti = tti.BaseTableInfo;
						}
						FxFramework.Server.Reflector.DeferredDMLQueries.Add("ALTER TABLE [" + tti.TableName + "] ADD FOREIGN KEY ([" + FieldName + "]) " + reference);
					}
				}
			}

			return fieldCreationClause;
		}

        /// <summary>
        /// Gets an <see cref="OleDbParameter"/> for a given value
        /// </summary>
        /// <param name="name">name of the parameter</param>
        /// <param name="propertyValue">value</param>
        /// <returns><see cref="OleDbParameter"/> to be used for the given value</returns>
		internal OleDbParameter GetParameterForValue(string name, object propertyValue)
		{
			bool pendingReferences = false;
			OleDbParameter parameter = GetParameterForValue(name, propertyValue, ref pendingReferences);
			return parameter;
		}

		/// <summary>
		/// Builds a typed OleDb parameter for a value. pendingReferences is only ever set to true
		/// and never reset, so one flag can collect the result of several calls.
		/// </summary>
		internal OleDbParameter GetParameterForValue(string name, object propertyValue, ref bool pendingReferences)
		{
			OleDbParameter parameter = null;
			// Encrypted values go through the server encrypter as binary, and null becomes DBNull.
			if (fxPropertyAttribute.Encrypted)
			{
				parameter = new OleDbParameter(name, OleDbType.LongVarBinary);
				if (propertyValue == null)
				{
					parameter.Value = DBNull.Value;
				}
				else
				{
					parameter.Value = FxFramework.Server.Encrypter.Encrypt(propertyValue);
				}
			}
			else
			{
				switch (fxType)
				{
					case FxPropertyType.Boolean :
						parameter = new OleDbParameter(name, OleDbType.Boolean);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Byte :
						parameter = new OleDbParameter(name, OleDbType.UnsignedTinyInt);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Short :
						parameter = new OleDbParameter(name, OleDbType.SmallInt);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Integer :
						parameter = new OleDbParameter(name, OleDbType.Integer);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Float :
						parameter = new OleDbParameter(name, OleDbType.Single);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Double :
						parameter = new OleDbParameter(name, OleDbType.Double);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Ulong :
						parameter = new OleDbParameter(name, OleDbType.UnsignedBigInt);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.String :
						parameter = new OleDbParameter(name, OleDbType.VarWChar);
						// Null or empty strings are stored as DBNull. Longer strings are cut to
						// Length, so with Length 10 the value "ABCDEFGHIJKL" is stored as
						// "ABCDEFGHIJ".
						if (String.IsNullOrEmpty((string) propertyValue))
						{
							parameter.Value = DBNull.Value;
						}
						else
						{
							string str = (string) propertyValue;
							if (str.Length > fxPropertyAttribute.Length)
							{
								str = str.Substring(0, fxPropertyAttribute.Length);
							}
							parameter.Value = str;
						}
						break;
					case FxPropertyType.DateTime :
						parameter = new OleDbParameter(name, OleDbType.Date);
						parameter.Value = propertyValue;
						break;
					case FxPropertyType.Enum :
						parameter = new OleDbParameter(name, OleDbType.Integer);
						parameter.Value = (int) propertyValue;
						break;
					case FxPropertyType.FxReference :
						parameter = new OleDbParameter(name, OleDbType.Integer);
						if (propertyValue == null)
						{
							parameter.Value = DBNull.Value;
						}
						else
						{
							// Accepts a raw int key, an FxReference, or an FxDBObject whose Id is
							// used.
							if (propertyValue is int)
							{
								parameter.Value = (int) propertyValue;
							}
							else
							{
								int key;
								FxReference fxr = propertyValue as FxReference;
								if (fxr != null)
								{
									key = fxr.Key;
								}
								else
								{
									key = ((FxDBObject) propertyValue).Id;
								}
								// A negative key, such as the -1 set by InitProperty on an unsaved
								// object, is written as DBNull and reported through
								// pendingReferences.
								if (key >= 0)
								{
									parameter.Value = key;
								}
								else
								{
									pendingReferences = true;
									parameter.Value = DBNull.Value;
								}
							}
						}
						break;
					case FxPropertyType.Type :
						{
							parameter = new OleDbParameter(name, OleDbType.VarWChar);
							Type type = (Type) propertyValue;
							// Stored as "FullName, AssemblyName", the string that InterpretDBValue
							// passes to Reflector.GetType when reading it back.
							parameter.Value = type.FullName + ", " + type.Assembly.GetName().Name;
						}
						break;
					case FxPropertyType.Serializable :
						// Value types are stored as the root element's inner XML, and other
						// serializables are stored as binary from BinaryFormatter.
						if (property.PropertyType.IsValueType)
						{
							parameter = new OleDbParameter(name, fxPropertyAttribute.Length > 250 ? OleDbType.LongVarWChar : OleDbType.VarWChar);
							using (StringWriter stringWriter = new StringWriter())
							{
								serializer.Serialize(stringWriter, propertyValue);
								document.InnerXml = stringWriter.ToString();
							}
							parameter.Value = document.ChildNodes[1].InnerXml;
						}
						else
						{
							parameter = new OleDbParameter(name, OleDbType.LongVarBinary);
							if (propertyValue == null)
							{
								parameter.Value = DBNull.Value;
							}
							else
							{
								using (MemoryStream memoryStream = new MemoryStream())
								{
									BinaryFormatter binaryFormatter = new BinaryFormatter();
									binaryFormatter.Serialize(memoryStream, propertyValue);
									parameter.Value = memoryStream.GetBuffer();
								}
							}
						}
						break;
				}
			}
			return parameter;
		}

		internal OleDbParameter GetParameter(FxObject fxObject)
		{
			object val = GetValue(fxObject);
			// Parameter names are the column name prefixed with "@", so column Count gives
			// "@Count".
			return GetParameterForValue("@" + FieldName, val);
		}

		internal OleDbParameter GetParameter(FxObject fxObject, ref bool pendingReferences)
		{
			object val = GetValue(fxObject);
			return GetParameterForValue("@" + FieldName, val, ref pendingReferences);
		}

		/// <summary>
		/// Turns a raw database value into a property value. A missing value on a non-nullable
		/// property is replaced by the attribute's DBNullValue, or by DateTime.MinValue for dates.
		/// If it is still missing afterwards, an FxException is thrown.
		/// </summary>
		internal object InterpretDBValue(object value)
		{
			object val = null;

			// A plain null is always offered a substitute, but DBNull only when the property is
			// not nullable.
			if (value == null || (value is System.DBNull && !IsNullable))
			{
				if (fxPropertyAttribute.DBNullValue != null)
				{
					value = fxPropertyAttribute.DBNullValue;
				}
				else if (property.PropertyType == typeof(DateTime))
				{
					value = DateTime.MinValue;
				}
			}

			if (value == null || value is System.DBNull)
			{
				if (!IsNullable)
				{
					throw(new FxException("!strExceptionNullValueFromDB", new object[] {declaringClassInfo.ClassType.FullName, property.Name}));
				}
				val = null;
			}
			else if (fxPropertyAttribute.Encrypted)
			{
				// Encrypted columns arrive as bytes and are decrypted before any type handling.
				val = FxFramework.Server.Encrypter.Decrypt((byte[]) value);
			}
			else
			{
				switch (fxType)
				{
					case FxPropertyType.Enum :
						val = Enum.ToObject(property.PropertyType, value);
						break;
					case FxPropertyType.FxReference :
						// A reference is wrapped in an FxReference built from the referenced class
						// and the stored key.
						FxReference fdr = new FxReference(fxPropertyAttribute.ReferencedClass, (int) value);
						val = fdr;
						break;
					case FxPropertyType.Type :
						// The stored string has the "FullName, AssemblyName" form written by
						// GetParameterForValue.
						val = FxFramework.Framework.Reflector.GetType((string) value);
						break;
					case FxPropertyType.Serializable :
						if (property.PropertyType.IsValueType)
						{
							// The stored text is put back under the shared document's root
							// element, and the whole document is then deserialized.
							document.ChildNodes[1].InnerXml = (string) value;
							using (StringReader stringReader = new StringReader(document.InnerXml))
							{
								val = serializer.Deserialize(stringReader);
							}
						}
						else if (((byte[]) value).Length > 0)
						{
							using (MemoryStream memoryStream = new MemoryStream((byte[]) value))
							{
								BinaryFormatter binaryFormatter = new BinaryFormatter();
								binaryFormatter.Binder = new FxSerializationBinder();
								val = binaryFormatter.Deserialize(memoryStream);
							}
						}
						break;

					default :
						val = value;
						break;
				}
			}
			return val;
		}

		internal void SetDBValue(FxObject fxObject, object value)
		{
			// Applies the null and type conversions of InterpretDBValue before writing through
			// SetValue.
			SetValue(fxObject, InterpretDBValue(value));
		}

		public override string ToString()
		{
			// Returns text such as "Customer.Name (String)" for a string property Name declared on
			// Customer.
			return property.DeclaringType.Name + "." + property.Name + " (" + property.PropertyType.Name + ")";
		}

		/// <summary>
		/// Copies this property's value from source to target. Reference-type values that implement
		/// ICloneable are cloned, while all others are shared. A cloned collection is re-parented
		/// from source to target and its commands are checked.
		/// </summary>
		internal void Clone(FxObject source, FxObject target)
		{
			object propertyValue = GetValue(source);
			object newValue = propertyValue;
			if (!Property.PropertyType.IsValueType && propertyValue != null)
			{
				ICloneable cloneableValue = propertyValue as ICloneable;
				if (cloneableValue != null)
				{
					newValue = cloneableValue.Clone();
					if (fxType == FxPropertyType.FxCollection)
					{
						FxCollection fxCollection = (FxCollection) newValue;
						fxCollection.SetParent(source, target);
						fxCollection.CheckCommands();
					}
				}
			}
			SetValue(target, newValue);
		}
	}
}
