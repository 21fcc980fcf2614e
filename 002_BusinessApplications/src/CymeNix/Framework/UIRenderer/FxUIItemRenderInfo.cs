namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;

	/// <summary>
	///    Base class of every UI item (property, container, container end) that a
	///    <see cref="FxClassRenderInfo"/> renders
	/// </summary>
	/// <remarks>
	///    Each item has a name unique in its class render info, and keeps its rendering
	///    options in an attribute instance of type <see cref="RenderInfoType"/>
	/// </remarks>
	[TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
	public abstract class FxUIItemRenderInfo : ICloneable
	{
		private FxClassRenderInfo classInfo;
		private string itemName;
		private FxControlRenderInfoAttribute renderInfo;

		#region Constructors
		protected FxUIItemRenderInfo(FxClassRenderInfo classInfo, string name)
		{
			this.itemName = name;
			// ClassInfo must be set before a name is generated, because generation checks the
			// names already used in its UI items.
			this.ClassInfo = classInfo;
			if (this.itemName == null)
			{
				this.itemName = this.GenerateItemName();
			}
		}
		#endregion

		#region Properties
		/// <summary>
		///    Class render info that contains the item
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal virtual FxClassRenderInfo ClassInfo
		{
			get
			{
				return this.classInfo;
			}
			protected set
			{
				this.classInfo = value;
			}
		}

		/// <summary>
		///    Name of the item, unique within its class render info
		/// </summary>
		[Category("Design")]
		[Description("Indicates the name of the rendered item")]
		[DisplayName("Name")]
		public string ItemName
		{
			get
			{
				return this.itemName;
			}
			set
			{
				this.itemName = value;
			}
		}

		/// <summary>
		///    Prefix of the generated names of the items of this kind
		/// </summary>
		protected virtual string ItemNamePrefix
		{
			get
			{
				return "item";
			}
		}

		/// <summary>
		///    Name of the item when none is given (null: generated from <see cref="ItemNamePrefix"/>)
		/// </summary>
		protected virtual string DefaultItemName
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		///    Type of the attribute that holds the rendering options of the item
		///    (null when the item has no options)
		/// </summary>
		protected virtual Type RenderInfoType
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		///    Rendering options of the item
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected FxControlRenderInfoAttribute RenderInfo
		{
			get
			{
				if (this.renderInfo == null && this.RenderInfoType != null)
				{
					this.renderInfo = (FxControlRenderInfoAttribute)Activator.CreateInstance(this.RenderInfoType);
				}
				return this.renderInfo;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		///    Descriptor used by the designer serializer to recreate the item
		/// </summary>
		internal abstract InstanceDescriptor GetInstanceDescriptor();

		private string GenerateItemName()
		{
			// A non-null DefaultItemName is used as is, without checking for duplicates.
			string name = this.DefaultItemName;
			if (name == null && this.ItemNamePrefix != null)
			{
				// Lowest free number: with groupBox1 and groupBox2 taken, the result is groupBox3.
				// The scan restarts after each hit, so item order does not matter; without a class
				// info the number is always 1.
				int number = 1;
				if (this.classInfo != null)
				{
					bool used = true;
					while (used)
					{
						used = false;
						foreach (FxUIItemRenderInfo item in this.classInfo.UIItems)
						{
							if (item.ItemName == this.ItemNamePrefix + number)
							{
								used = true;
								number++;
								break;
							}
						}
					}
				}
				name = this.ItemNamePrefix + number;
			}
			return name;
		}

		/// <summary>
		///    Copy of the item, whose options default to the options of this item
		/// </summary>
		public virtual object Clone()
		{
			FxUIItemRenderInfo clone = (FxUIItemRenderInfo)this.MemberwiseClone();
			// MemberwiseClone shares the options instance; clearing it gives the clone its own
			// options, with this item's as Parent. Name and class info are copied, so the clone
			// has the same name.
			clone.renderInfo = null;
			if (this.RenderInfoType != null)
			{
				clone.RenderInfo.Parent = this.RenderInfo;
			}
			return clone;
		}

		/// <summary>
		///    Prepares the item for rendering, once it has been deserialized
		/// </summary>
		public virtual void Initialize()
		{
			// Same lazy creation as the RenderInfo getter, so items without options keep a null
			// RenderInfo.
			if (this.RenderInfoType != null && this.renderInfo == null)
			{
				this.renderInfo = (FxControlRenderInfoAttribute)Activator.CreateInstance(this.RenderInfoType);
			}
		}

		/// <summary>
		///    Indicates whether the item is valid
		/// </summary>
		/// <returns>Null if the item is valid, else an error message</returns>
		public virtual string IsValid()
		{
			// Only the first problem found is reported.
			if (this.classInfo == null)
			{
				return "UI item render info without class render info: " + this.ToString();
			}
			if (this.itemName == null || this.itemName.Length == 0)
			{
				return "UI item render info without name in " + this.classInfo.Name;
			}
			return null;
		}
		#endregion
	}
}
