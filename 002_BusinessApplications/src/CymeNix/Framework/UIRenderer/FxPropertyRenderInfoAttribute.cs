namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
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
	public class FxPropertyRenderInfoAttribute : FxControlRenderInfoAttribute
	{
		#region Properties
		/// <summary>
		///   Parent control render info, mainly for obtaining parent's properties, so that
		///   backslash properties don't have to recompute them
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		new internal FxPropertyRenderInfoAttribute Parent
		{
			// This hides the base Parent. Reads cast the base value, so a parent of any other
			// attribute type makes this getter throw; null passes through.
			get
			{
				return (FxPropertyRenderInfoAttribute)base.Parent;
			}
			set
			{
				base.Parent = value;
			}
		}

		#region Serializable fields
		private Nullable<bool> visible;
		private string caption;
		#endregion

		[Category("Control Behaviour")]
		[Description("Indicates whether property will be rendered")]
		public bool Visible
		{
			get
			{
				return visible == null ? this.DefaultVisible : visible.Value;
			}
			set
			{
				if(value != this.DefaultVisible)
					visible = value;
				else
					visible = null;
			}
		}

		/// <summary>
		/// The root default is true, so properties render unless they or an ancestor say otherwise.
		/// </summary>
		private bool DefaultVisible
		{
			get
			{
				// return default value
				return Parent == null ? true : Parent.Visible;
			}
		}
		public bool ShouldSerializeVisible()
		{
			return visible != null;
		}
		public void ResetVisible()
		{
			visible = null;
		}

		
		[Category("Control Behaviour")]
		[Description("Indicates property caption, to be displaied as a label before property contents")]
		public string Caption
		{
			get
			{
				// A null caption means inherit. Assigning null always resets, because whatever the
				// default is, null ends up stored.
				return caption == null ? this.DefaultCaption : caption;
			}
			set
			{
				// String != compares contents. Example: with parent Caption "Name", setting "Name"
				// stores null and follows later parent changes; at the root, setting string.Empty
				// also stores null.
				if(value != this.DefaultCaption)
					caption = value;
				else
					caption = null;
			}
		}

		private string DefaultCaption
		{
			get
			{
				// return default value
				return Parent == null ? string.Empty : Parent.Caption;
			}
		}
		public bool ShouldSerializeCaption()
		{
			return caption != null;
		}
		public void ResetCaption()
		{
			caption = null;
		}
		#endregion
	}
}
