namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;

	/// <summary>
	///    Base class of the UI items that begin a container (panel, group box, tab page);
	///    the container ends at the matching <see cref="FxContainerEndRenderInfo"/>
	/// </summary>
	[TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
	public abstract class FxContainerRenderInfo : FxControlRenderInfo
	{
		/// <summary>
		/// Fixed at construction; with no setter, the kind of a container never changes.
		/// </summary>
		private FxContainerStyles containerStyle;

		#region Constructors
		protected FxContainerRenderInfo(FxClassRenderInfo classInfo, string name, FxContainerStyles containerStyle)
			: base(classInfo, name)
		{
			this.containerStyle = containerStyle;
		}
		#endregion

		/// <summary>
		///    Kind of container
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FxContainerStyles ContainerStyle
		{
			get
			{
				return this.containerStyle;
			}
		}

		/// <summary>
		/// Subclasses may override this prefix; group boxes use "groupBox".
		/// </summary>
		protected override string ItemNamePrefix
		{
			get
			{
				return "container";
			}
		}
	}
}
