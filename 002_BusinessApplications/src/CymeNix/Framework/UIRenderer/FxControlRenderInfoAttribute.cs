/*
 * Holds layout and behaviour settings for rendering a control, where each setting either carries a
 * local override or falls back to the same setting on the Parent attribute, and to a fixed default
 * when there is no parent. Every property repeats one pattern: a nullable field, a getter that
 * resolves to the field or the inherited default, a setter that stores null whenever the value
 * equals that default, and a ShouldSerialize/Reset pair. Because defaults read the parent's public
 * getter, a lookup walks up the whole parent chain until it reaches an attribute without a parent.
 */
namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Windows.Forms.VisualStyles;
	
	/// <summary>
	///    Attribute for applying rendering options to classes that derive from Control
	/// </summary>
	/// <remarks>
	///    Supports several built-in values (layout information)
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct 
		| AttributeTargets.Enum | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	[TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
	public class FxControlRenderInfoAttribute : Attribute
	{
		// reference to parent attribute (mastro) for computing default properties
		private FxControlRenderInfoAttribute parent;

		#region Serializable fields
		// only non-inherited settings are stored in these (serializable) fields
		// getters for these fields return a preset value (of appropriate native type)
		// if the serializable field is null
		private Nullable<DockStyle> dock;
		private Nullable<bool> readOnly;
		private Nullable<bool> autoSize;
		private Nullable<Size> minimumSize;
		private Nullable<Size> maximumSize;
		private Nullable<Size> preferredSize;
		private Nullable<HorizontalAlignment> horizontalAlignment;
		private Nullable<VerticalAlignment> verticalAlignment;
		#endregion
		
		#region Properties
		/// <summary>
		///   Parent control render info, mainly for obtaining parent's properties, so that
		///   backslash properties don't have to recompute them
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal FxControlRenderInfoAttribute Parent
		{
			get
			{
				return this.parent;
			}
			set
			{
				// Changing the parent changes what every unset property resolves to, but overrides
				// already stored are kept even if they now equal the new parent's values.
				this.parent = value;
			}
		}

		[Category("Control Position")]
		[Description("Dock Style")]
		[DisplayName("Dock Style")]
		public DockStyle Dock
		{
			get
			{
				// Example: with dock null and a parent whose Dock is Fill this returns Fill; with
				// no parent it returns None.
				return dock == null ? this.DefaultDock : dock.Value;
			}
			set
			{
				// If the parent's Dock is Fill, setting Fill clears the field so the item keeps
				// following the parent, while setting Top stores an override that later parent
				// changes no longer affect.
				if(value != this.DefaultDock)
					dock = value;
				else
					dock = null;
			}
		}

		private DockStyle DefaultDock
		{
			get
			{
				// return default value
				return parent == null ? DockStyle.None : parent.Dock;
			}
		}
		/// <summary>
		/// Named by the ShouldSerializeX/ResetX convention that ComponentModel finds through
		/// reflection, so designer serialization writes Dock only when it is locally overridden,
		/// and Reset makes it inherit again.
		/// </summary>
		public bool ShouldSerializeDock()
		{
			return dock != null;
		}
		public void ResetDock()
		{
			dock = null;
		}

		[Category("Control Behaviour")]
		[Description("Indicates whether control content will be read-only")]
		[DisplayName("Read only")]
		public bool ReadOnly
		{
			get
			{
				return readOnly == null ? this.DefaultReadOnly : readOnly.Value;
			}
			set
			{
				if(value != this.DefaultReadOnly)
					readOnly = value;
				else
					readOnly = null;
			}
		}

		private bool DefaultReadOnly
		{
			get
			{
				// return default value
				return parent == null ? false : parent.ReadOnly;
			}
		}
		public bool ShouldSerializeReadOnly()
		{
			return readOnly != null;
		}
		public void ResetReadOnly()
		{
			readOnly = null;
		}

		[Category("Control Size")]
		[DisplayName("Auto Size")]
		[Description("Indicates whether control size will be based on its contents")]
		public bool AutoSize
		{
			get
			{
				return autoSize == null ? this.DefaultAutoSize : autoSize.Value;
			}
			set
			{
				if(value != this.DefaultAutoSize)
					autoSize = value;
				else
					autoSize = null;
			}
		}

		private bool DefaultAutoSize
		{
			get
			{
				// return default value: false if parent style == null,
				// else parent's style value
				return parent == null ? false : parent.AutoSize;
			}
		}
		public bool ShouldSerializeAutoSize()
		{
			return autoSize != null;
		}
		public void ResetAutoSize()
		{
			autoSize = null;
		}
		

		[Category("Control Size")]
		[Description("Minimum Control Size")]
		[DisplayName("Minimum Control Size")]
		public Size MinimumSize
		{
			get
			{
				// With no override anywhere in the chain this ends at Size.Empty.
				return minimumSize == null ? this.DefaultMinimumSize : minimumSize.Value;
			}
			set
			{
				if(value != this.DefaultMinimumSize)
					minimumSize = value;
				else
					minimumSize = null;
			}
		}

		private Size DefaultMinimumSize
		{
			get
			{
				// return default value: Size.Empty if parent == null,
				// else parent's style value
				return parent == null ? Size.Empty : parent.MinimumSize;
			}
		}
		public bool ShouldSerializeMinimumSize()
		{
			return minimumSize != null;
		}
		public void ResetMinimumSize()
		{
			minimumSize = null;
		}

		[Category("Control Size")]
		[Description("Maximum Control Size")]
		[DisplayName("Maximum Control Size")]
		public Size MaximumSize
		{
			get
			{
				return maximumSize == null? this.DefaultMaximumSize : maximumSize.Value;
			}
			set
			{
				// Size equality compares both Width and Height, so only an exact match with the
				// default clears the override.
				if(value != this.DefaultMaximumSize)
					maximumSize = value;
				else
					maximumSize = null;
			}
		}

		private Size DefaultMaximumSize
		{
			get
			{
				return parent == null ? Size.Empty : parent.MaximumSize;
			}
		}
		public bool ShouldSerializeMaximumSize()
		{
			return maximumSize != null;
		}
		public void ResetMaximumSize()
		{
			maximumSize = null;
		}

		[Category("Control Size")]
		[Description("Preferred Control Size")]
		[DisplayName("Preferred Control Size")]
		public Size PreferredSize
		{
			get
			{
				return preferredSize == null ? this.DefaultPreferredSize : preferredSize.Value;
			}
			set
			{
				if(value != this.DefaultPreferredSize)
					preferredSize = value;
				else
					preferredSize = null;
			}
		}

		private Size DefaultPreferredSize
		{
			get
			{
				return parent == null ? Size.Empty : parent.PreferredSize;
			}
		}
		public bool ShouldSerializePreferredSize()
		{
			return preferredSize != null;
		}
		public void ResetPreferredSize()
		{
			preferredSize = null;
		}

		[Category("Control Position")]
		[Description("Horizontal Control Alignment")]
		[DisplayName("Horizontal Control Alignment")]
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				return horizontalAlignment == null ? this.DefaultHorizontalAlignment :
					horizontalAlignment.Value;
			}
			set
			{
				if(value != this.DefaultHorizontalAlignment)
					horizontalAlignment = value;
				else
					horizontalAlignment = null;
			}
		}

		private HorizontalAlignment DefaultHorizontalAlignment
		{
			get
			{
				// At the root of the chain the horizontal default is Left.
				return parent == null ? HorizontalAlignment.Left : parent.HorizontalAlignment;
			}
		}
		public bool ShouldSerializeHorizontalAlignment()
		{
			return horizontalAlignment != null;
		}
		public void ResetHorizontalAlignment()
		{
			horizontalAlignment = null;
		}

		[Category("Control Position")]
		[Description("Vertical Control Alignment")]
		[DisplayName("Vertical Control Alignment")]
		public VerticalAlignment VerticalAlignment
		{
			get
			{
				return verticalAlignment == null ? this.DefaultVerticalAlignment :
					verticalAlignment.Value;
			}
			set
			{
				if(value != this.DefaultVerticalAlignment)
					verticalAlignment = value;
				else
					verticalAlignment = null;
			}
		}

		private VerticalAlignment DefaultVerticalAlignment
		{
			get
			{
				// At the root of the chain the vertical default is Center.
				return parent == null ? VerticalAlignment.Center : parent.VerticalAlignment;
			}
		}
		public bool ShouldSerializeVerticalAlignment()
		{
			return verticalAlignment != null;
		}
		public void ResetVerticalAlignment()
		{
			verticalAlignment = null;
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Describes the attribute as a call to its parameterless constructor with no arguments;
		/// passing false marks the description as incomplete, since the overridden values are not
		/// among the constructor arguments.
		/// </summary>
		internal InstanceDescriptor GetInstanceDescriptor()
		{
			// get default constructor info
			ConstructorInfo cinfo = this.GetType().GetConstructor(new Type[]{ });
			InstanceDescriptor instance = new InstanceDescriptor(
				cinfo, new object[]{ }, false);

			return instance;
		}
		#endregion
	}
}
