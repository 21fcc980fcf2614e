/*
 * Describes a panel container item within a class render info. The constructors pass
 * FxContainerStyles.Panel to the base container, and the overrides supply the "panel" name prefix
 * and FxBeginPanelRenderInfoAttribute as the attribute type. Style and its ShouldSerialize/Reset
 * pair forward to that attribute, so the attribute holds the panel's state.
 */
namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using System.Reflection;
	
	[TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
	public class FxPanelRenderInfo : FxContainerRenderInfo
	{
		public FxPanelRenderInfo(FxClassRenderInfo classInfo) : this(classInfo, null)
		{
		}

		public FxPanelRenderInfo(FxClassRenderInfo classInfo, string name) : 
			base(classInfo, name, FxContainerStyles.Panel)
		{
		}

		#region Overriden properties
		protected override string ItemNamePrefix
		{
			get
			{
				return "panel";
			}
		}

		protected override System.Type RenderInfoType
		{
			get
			{
				return typeof(FxBeginPanelRenderInfoAttribute);
			}
		}
		#endregion

		#region Overridden methods
		/// <summary>
		/// Rebuilds the panel through the two-argument constructor using the current ClassInfo and
		/// ItemName, marked incomplete because Style is not among the constructor arguments.
		/// </summary>
		internal override InstanceDescriptor GetInstanceDescriptor()
		{
			ConstructorInfo cinfo = this.GetType().GetConstructor(new Type[]
				 { typeof(FxClassRenderInfo), typeof(string) });
			InstanceDescriptor instance = new InstanceDescriptor(
				cinfo, new object[]{ this.ClassInfo, this.ItemName }, false);

			return instance;
		}
		
		public override string ToString()
		{
			return "Panel: " + this.ItemName;
		}
		#endregion
	
		#region Non-serializable properties (wrappers for RenderInfo properties)
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected new FxBeginPanelRenderInfoAttribute RenderInfo
		{
			get
			{
				// The cast throws InvalidCastException if the base attribute is not an
				// FxBeginPanelRenderInfoAttribute.
				return (FxBeginPanelRenderInfoAttribute)base.RenderInfo;
			}
		}
		#endregion

		#region Serializable properties (wrappers for RenderInfo properties)
		[Category("Container")]
		[Description("Indicates group box style")]
		public FxControlStyles Style
		{
			get
			{
				return this.RenderInfo.Style;
			}
			set
			{
				this.RenderInfo.Style = value;
			}
		}
		public bool ShouldSerializeStyle()
		{
			return this.RenderInfo.ShouldSerializeStyle();
		}
		public void ResetStyle()
		{
			this.RenderInfo.ResetStyle();
		}
		#endregion
	}
}
