namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;

	/// <summary>
	///    Editor of the UI items of a class render info: property items come from the class,
	///    the editor adds and removes containers (panels, group boxes, tab pages) and their ends
	/// </summary>
	public class FxUIItemRenderInfoCollectionEditor : CollectionEditor
	{
		private FxUIItemRenderInfoCollection collection;

		public FxUIItemRenderInfoCollectionEditor(Type type) : base(type)
		{
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Kept for CreateInstance, which has no other access to the edited collection; null
			// when the value is not a FxUIItemRenderInfoCollection.
			this.collection = value as FxUIItemRenderInfoCollection;
			return base.EditValue(context, provider, value);
		}

		protected override Type CreateCollectionItemType()
		{
			return typeof(FxUIItemRenderInfo);
		}

		protected override Type[] CreateNewItemTypes()
		{
			return new Type[]
				{
					typeof(FxPanelRenderInfo),
					typeof(FxGroupBoxRenderInfo),
					typeof(FxTabPageRenderInfo),
					typeof(FxContainerEndRenderInfo)
				};
		}

		protected override object CreateInstance(Type itemType)
		{
			FxClassRenderInfo classInfo = this.collection == null ? null : this.collection.ClassInfo;
			// Each new item type needs a public constructor taking only the class render info, so
			// that the new item's name is generated against that class.
			return Activator.CreateInstance(itemType, new object[] { classInfo });
		}

		protected override bool CanRemoveInstance(object value)
		{
			// properties are rendered from the class: only containers can be removed
			return !(value is FxPropertyRenderInfo);
		}
	}
}
