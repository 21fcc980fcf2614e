namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;

	/// <summary>
	///    Base class of the UI items that are rendered as a control (properties and containers)
	/// </summary>
	[TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
	public abstract class FxControlRenderInfo : FxUIItemRenderInfo
	{
		#region Constructors
		protected FxControlRenderInfo(FxClassRenderInfo classInfo, string name)
			: base(classInfo, name)
		{
		}
		#endregion

		protected override string ItemNamePrefix
		{
			get
			{
				return "control";
			}
		}

		/// <summary>
		/// The item's options are created from this attribute type; subclasses with more options
		/// return a derived attribute type.
		/// </summary>
		protected override Type RenderInfoType
		{
			get
			{
				return typeof(FxControlRenderInfoAttribute);
			}
		}
	}
}
