/*
 * Design-time collection editor for FxClassRenderInfoCollection: EditValue remembers the
 * collection being edited, so each new FxClassRenderInfo the editor creates is attached to that
 * collection's Renderer.
 */
namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;

	/// <summary>
	///    Editor of the classes configured in a <see cref="FxUIRenderer"/>
	/// </summary>
	public class FxClassRenderInfoCollectionEditor : CollectionEditor
	{
		private FxClassRenderInfoCollection collection;

		public FxClassRenderInfoCollectionEditor(Type type) : base(type)
		{
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			this.collection = value as FxClassRenderInfoCollection;
			return base.EditValue(context, provider, value);
		}

		protected override Type CreateCollectionItemType()
		{
			return typeof(FxClassRenderInfo);
		}

		/// <summary>
		/// When the edited value is not a FxClassRenderInfoCollection, the field is null and the
		/// new item gets no renderer.
		/// </summary>
		protected override object CreateInstance(Type itemType)
		{
			FxClassRenderInfo classInfo = new FxClassRenderInfo();
			if (this.collection != null)
			{
				classInfo.Renderer = this.collection.Renderer;
			}
			return classInfo;
		}
	}
}
