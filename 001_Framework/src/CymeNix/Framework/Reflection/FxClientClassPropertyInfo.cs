/*
 * Extends the base property metadata with client-side extras. On construction it looks up, by
 * naming convention on the declaring class, the companion events, properties and methods of a
 * property, and it keeps a per-user access level. It also derives numeric input limits: min/max
 * values come from the attribute or the numeric type's own MinValue/MaxValue fields, and a
 * character limit comes from those or from the attribute's Length.
 */
using System;
using System.Reflection;

namespace CymeNix.Framework.Reflection
{
	/// <summary>
	/// Informacion de una propiedad en el cliente: su acceso para el usuario y los miembros que la acompañan
	/// por convencion (<c>&lt;Prop&gt;Changed</c>, <c>&lt;Prop&gt;Visible</c>, <c>&lt;Prop&gt;Enabled</c>,
	/// <c>Get&lt;Prop&gt;Options()</c>, <c>&lt;Prop&gt;Clicked()</c>).
	/// </summary>
	public class FxClientClassPropertyInfo : FxClassPropertyInfo
	{
		/// <summary>
		/// Starts at full access; callers lower it through the setter.
		/// </summary>
		private FxAccessLevel accessLevel = FxAccessLevel.FullAccess;
		private EventInfo propertyChangedEventInfo;
		private EventInfo propertyVisibleChangedEventInfo;
		private EventInfo propertyEnabledChangedEventInfo;
		private PropertyInfo propertyVisiblePropertyInfo;
		private PropertyInfo propertyEnabledPropertyInfo;
		private MethodInfo propertyOptionsMethodInfo;
		private MethodInfo propertyClickedMethodInfo;

		/// <summary>
		/// Each companion member is resolved once here; any that the class lacks stays null, so
		/// callers must check before use.
		/// </summary>
		internal FxClientClassPropertyInfo(FxClassInfo declaringClassInfo, PropertyInfo property)
			: base(declaringClassInfo, property)
		{
			Type type = declaringClassInfo.ClassType;
			string name = property.Name;
			// For a property "Color" this looks for the events ColorChanged, ColorVisibleChanged
			// and ColorEnabledChanged; GetEvent without flags finds only public events.
			this.propertyChangedEventInfo = type.GetEvent(name + "Changed");
			this.propertyVisibleChangedEventInfo = type.GetEvent(name + "VisibleChanged");
			this.propertyEnabledChangedEventInfo = type.GetEvent(name + "EnabledChanged");
			this.propertyVisiblePropertyInfo = type.GetProperty(name + "Visible", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			this.propertyEnabledPropertyInfo = type.GetProperty(name + "Enabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			// Only a parameterless GetColorOptions() or ColorClicked() matches, public or not; an
			// overload taking arguments is not found.
			this.propertyOptionsMethodInfo = type.GetMethod("Get" + name + "Options", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
			this.propertyClickedMethodInfo = type.GetMethod(name + "Clicked", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
		}

		public FxAccessLevel AccessLevel
		{
			get { return this.accessLevel; }
			set { this.accessLevel = value; }
		}

		public EventInfo PropertyChangedEventInfo { get { return this.propertyChangedEventInfo; } }
		public EventInfo PropertyVisibleChangedEventInfo { get { return this.propertyVisibleChangedEventInfo; } }
		public EventInfo PropertyEnabledChangedEventInfo { get { return this.propertyEnabledChangedEventInfo; } }
		public PropertyInfo PropertyVisiblePropertyInfo { get { return this.propertyVisiblePropertyInfo; } }
		public PropertyInfo PropertyEnabledPropertyInfo { get { return this.propertyEnabledPropertyInfo; } }
		public MethodInfo PropertyOptionsMethodInfo { get { return this.propertyOptionsMethodInfo; } }
		public MethodInfo PropertyClickedMethodInfo { get { return this.propertyClickedMethodInfo; } }

		/// <summary>
		/// True para las propiedades de tipo numerico.
		/// </summary>
		public bool IsNumeric
		{
			get
			{
				switch (System.Type.GetTypeCode(this.Property.PropertyType))
				{
					case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
					case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
					case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
						// GetTypeCode reports an enum by its underlying type, e.g. Int32, so the
						// IsEnum test keeps enums from counting as numeric.
						return !this.Property.PropertyType.IsEnum;
				}
				return false;
			}
		}

		/// <summary>
		/// Valor minimo (del atributo, o el del tipo), en el tipo de la propiedad.
		/// </summary>
		public object MinValue
		{
			get { return this.GetLimit(this.FxPropertyAttribute.MinValue, "MinValue"); }
		}

		/// <summary>
		/// Valor maximo (del atributo, o el del tipo), en el tipo de la propiedad.
		/// </summary>
		public object MaxValue
		{
			get { return this.GetLimit(this.FxPropertyAttribute.MaxValue, "MaxValue"); }
		}

		/// <summary>
		/// Numero maximo de caracteres del valor.
		/// </summary>
		public int MaxChars
		{
			get
			{
				// The attribute's Length comes first; since it defaults to 250, the numeric branch
				// runs only when Length is set to 0 or less.
				if (this.FxPropertyAttribute.Length > 0)
					return this.FxPropertyAttribute.Length;
				if (this.IsNumeric)
					return Math.Max(Convert.ToString(this.MinValue).Length, Convert.ToString(this.MaxValue).Length);
				// Non-numeric properties without a positive Length allow 32767 characters.
				return short.MaxValue;
			}
		}

		private object GetLimit(object value, string fieldName)
		{
			// For non-numeric properties the attribute value is returned unconverted, possibly
			// null.
			if (!this.IsNumeric)
				return value;
			Type type = this.Property.PropertyType;
			if (value != null)
				return Convert.ChangeType(value, type);
			// Reads the type's static MinValue or MaxValue field, e.g. 255 for Byte.MaxValue.
			return type.GetField(fieldName).GetValue(null);
		}
	}
}
