namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design.Serialization;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	
	/// <summary>
	///    Class that holds all the information needed by a <see cref="FxUIRenderer"/> to render 
	///    the contents of a class, containing every UI item that will
	///    be used in custom rendering
	/// </summary>
	[TypeConverter(typeof(FxClassRenderInfoTypeConverter))]
	[DisplayName("Class Render Information")]
	public class FxClassRenderInfo
	{
		#region Serializable Properties
		private FxUIRenderer renderer;
		private System.Type renderClass;
		private FxClassRenderStyles renderStyle;
		private bool privateProperties;
		private bool staticProperties;
		/// <summary>
		/// Must match DefaultValue(true) on CompatibilityMode, or the designer would serialize the
		/// default.
		/// </summary>
		private bool compatibilityMode = true;
		private FxUIItemRenderInfoCollection uiItems;

		/// <summary>
		/// Used by the designer and serialization. RenderClass stays null, so nothing is reflected
		/// until it is assigned.
		/// </summary>
		public FxClassRenderInfo() : this(null, FxClassRenderStyles.Viewer)
		{
		}
		#endregion
				
		#region Non-serializable Fields
		/// <summary>
		/// Recomputed by RefreshUIItems. This initial value equals the result with
		/// PrivateProperties and StaticProperties both false.
		/// </summary>
		private BindingFlags bindingFlags = 
			BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance;
		#endregion

		public FxClassRenderInfo(System.Type renderClass, 
			FxClassRenderStyles renderStyle)
		{
			// Fields are assigned directly, not through the setters, so the constructor never
			// calls RefreshUIItems. Items appear only once both Renderer and RenderClass are set.
			this.uiItems = new FxUIItemRenderInfoCollection(this);
			this.renderClass = renderClass;
			this.renderStyle = renderStyle;	
		}

		#region Public methods
		#region Serializable Properties
		/// <summary>
		///    Renderer that contains the class render info
		/// </summary>
		/// <value>
		///    An <see cref="FxUIRenderer"/> instance that contains the render info. This property
		///    will be set by the FxUIRenderer when the render info instance is added to
		///    the collection.
		/// </value>
		/// <remarks>
		///    The renderer is used to obtential render info for child classes. 
		/// </remarks>
		[Browsable(false)]
		public FxUIRenderer Renderer
		{
			get
			{
				return renderer;
			}
			set
			{
				// Every setter refreshes only on an actual change, so assigning the same value
				// keeps the items untouched.
				if(renderer != value)
				{
					renderer = value;
					this.RefreshUIItems();
				}
			}
		}
		
		[Category("Configured Class")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Indicates the class the render information applies to")]
		[DisplayName("Class Type")]
		[Editor(typeof(FxTypeTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(FxTypeTypeConverter))]
		public System.Type RenderClass
		{
			get
			{
				return renderClass;
			}
			set
			{
				if(renderClass != value)
				{
					renderClass = value;
					this.RefreshUIItems();
				}
			}
		}

		/// <summary>
		///    Render style this information applies to
		/// </summary>
		/// <value>
		///    A FxClassRenderStyles value indicating the render style this information applies to.
		///    The renderer uses this value for rendering a class within a given container, using
		///    render info that corresponds to the class and that targeted render style
		/// </value>
		[Category("Configured Class")]
		[DefaultValue(FxClassRenderStyles.Viewer)]
		[Description("Indicates the render style this information applies to")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DisplayName("Class Render Style")]
		public FxClassRenderStyles RenderStyle
		{
			get
			{
				return renderStyle;
			}
			set
			{
				if(renderStyle != value)
				{
					renderStyle = value;
					this.RefreshUIItems();
				}
			}
		}

		/// <summary>
		///    Indicates whether private properties should be inspected for rendering
		/// </summary>
		/// <value>
		///    A boolean which when true means that properties with non-public accessors 
		///    should be rendered as well
		/// </value>
		/// <remarks>
		///    Default value for this property is false.
		/// </remarks>
		[Category("Rendered Properties")]
		[DefaultValue(false)]
		[Description("Indicates whether non-public properties should be used")]
		[DisplayName("Private Properties")]
		public bool PrivateProperties
		{
			get
			{
				return privateProperties;
			}
			set
			{
				if(privateProperties != value)
				{
					privateProperties = value;
					this.RefreshUIItems();
				}
			}
		}

		/// <summary>
		///    Indicates whether static properties should be inspected for rendering
		/// </summary>
		/// <value>
		///    A boolean which when true means that static properties should be rendered as well
		/// </value>
		/// <remarks>
		///    Default value for this property is false.
		/// </remarks>
		[Category("Rendered Properties")]
		[DefaultValue(false)]
		[Description("Indicates whether static properties should be used")]
		[DisplayName("Static Properties")]
		public bool StaticProperties
		{
			get
			{
				return staticProperties;
			}
			set
			{
				if(staticProperties != value)
				{
					staticProperties = value;
					this.RefreshUIItems();
				}
			}
		}

		/// <summary>
		///    Indicates whether Framework v1 compability mode should be used with this class.
		/// </summary>
		/// <value>
		///    A boolean which when true means that the Framework v1 way of rendering should
		///    be used for the targeted class.
		/// </value>
		/// <remarks>
		///    Framework v1 rendered the inherited properties differently. Default value for
		///    this property is true, but can be set to false for Framework v2 rendering
		///    behaviour only.
		/// </remarks>
		[Category("Rendered Properties")]
		[DefaultValue(true)]
		[Description("Indicates that class should be rendered in Framework 1.0 compatibility mode")]
		[DisplayName("Framework v1 Compatiblity Mode")]
		public bool CompatibilityMode
		{
			get
			{
				return compatibilityMode;
			}
			set
			{
				if(compatibilityMode != value)
				{
					compatibilityMode = value;
					this.RefreshUIItems();
				}
			}
		}

		/// <summary>
		///    Collection of UI items associated with the specified render class and render style
		/// </summary>
		/// <value>
		///    An FxUIItemRenderInfoCollection containing FxUIItemRenderInfo items, each of which
		///    instructs the custom renderer how to render the contents of the class
		/// </value>
		[Category("Rendered Items")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Contains the UI items that will be rendered for the class")]
		[DisplayName("Rendered Items")]
		public FxUIItemRenderInfoCollection UIItems
		{
			get
			{
				return uiItems;
			}
		}		
		#endregion

		#region Non-serializable eProperties
		/// <summary>
		///    Name of the render info, which is generated in the
		///    format: <see cref="RenderStyle"/>: <see cref="RenderClass"/> Name
		/// </summary>
		/// <value>
		///    A non-localized string indicating render info name in the format: 
		///    RenderStyle: Class Name
		/// </value>
		/// <remarks>
		///    The name is not serialized as it can be easily generated from the
		///    <see cref="RenderClass"/> and <see cref="RenderStyle"/> properties
		/// </remarks>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Name
		{
			get
			{
				// With no class set this gives, for example, "Viewer: (null)".
				return renderStyle.ToString() + ": " + ((renderClass == null) ? 
					"(null)" : renderClass.Name);
			}
		}
		#endregion

		#region Overriden methods
		/// <summary>
		///    Indicates whether the specified object is equal to this instance
		/// </summary>
		/// <param name="obj">
		///    An Object instance which is to be compared to this instance
		/// </param>
		/// <returns>
		///    A boolean value which is true when the specified object is an 
		///    FxClassRenderInfo and both instance have the same 
		///    <see cref="RenderClass"/> and <see cref="RenderStyle"/> values
		/// </returns>
		public override bool Equals(object obj)
		{
			FxClassRenderInfo renderInfo = obj as FxClassRenderInfo;
			// Equality uses RenderClass and RenderStyle only. Changing either changes which
			// entries this instance equals.
			return (renderInfo != null && 
				this.renderClass == renderInfo.renderClass && 
				this.renderStyle == renderInfo.renderStyle);
		}

		/// <summary>
		///    Generates a hash code based on the <see cref="RenderClass"/> property
		/// </summary>
		/// <returns>
		///    An integer value, or 0 if <see cref="RenderClass"/> is null
		/// </returns>
		public override int GetHashCode()
		{
			// Hashing on RenderClass alone keeps equal instances equal in hash. Infos for the same
			// class with different styles share a hash.
			if(renderClass != null)
				return renderClass.GetHashCode();
			else
				return 0;
		}

		/// <summary>
		///    Generates and returns a string containing this classes name and the
		///    <see cref="Name"/> property of the instance.
		/// </summary>
		/// <returns>
		///    A string containing information about this instance
		/// </returns>
		public override string ToString()
		{
			return this.GetType().Name + ": " + this.Name;
		}
		#endregion

		/// <summary>
		///    Indicates binding flags used to get child properties from the <see cref="RenderClass"/>
		/// </summary>
		/// <value>
		///    A combined BindingFlags value
		/// </value>
		/// <remarks>
		///    Flags always contain BindingFlags.Instance and BindingFlags.Public. BindingFlags.Static
		///    and BindingFlags.NonPublic are added if <see cref="StaticProperties"/> or 
		///    <see cref="PrivateProperties"/> are set, respectively. Property is readonly and
		///    cannot be serialized.
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public BindingFlags BindingFlags
		{
			get
			{
				return bindingFlags;
			}
		}

		/// <summary>
		///    Updates rendered UI items from the bindingFlags
		/// </summary>
		/// <remarks>
		///    Updating is performed when renderClass, renderer or bindingFlags change
		/// </remarks>	
		private void RefreshUIItems()
		{
			// update binding flags first
			bindingFlags = 
				BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance;			
			
			// NonPublic and Static are added on top of Public and Instance, never in place of
			// them.
			if(privateProperties)
				bindingFlags |= BindingFlags.NonPublic;
			
			if(staticProperties)
				bindingFlags |= BindingFlags.Static;

			// can update only if all items are set
			if(this.renderer == null || this.renderClass == null)
				return;

			// get reflected properties
			Dictionary<string, FxUIItemRenderInfo> uiInfo = new Dictionary<string, FxUIItemRenderInfo>();
			FxClassRenderInfo parentRenderInfo;

			// in compatibility mode the items of the base classes are inherited up to FxObject,
			// otherwise they are inherited as long as the class has a base type
			if(this.compatibilityMode ? renderClass.FullName != "CymeNix.Framework.FxObject" :
				renderClass.BaseType != null)
			{
				parentRenderInfo = this.renderer.GetClassRenderInfo(renderClass.BaseType, renderStyle);

				// add properties rendered by parent class
				foreach(FxUIItemRenderInfo uiItem in parentRenderInfo.UIItems)
				{
					// property items by their property's name, as the class's own properties below
					string key = uiItem is FxPropertyRenderInfo ? ((FxPropertyRenderInfo)uiItem).PropertyInfo.Name : uiItem.ItemName;
					if(uiInfo.ContainsKey(key))
						// shouldn't ever happen...
						uiInfo[key] = (FxUIItemRenderInfo)uiItem.Clone();
					else
						uiInfo.Add(key, (FxUIItemRenderInfo)uiItem.Clone());
				}
			}

			// refresh dictionary of properties with displayed collection. if the
			// parent class has defined the item, the new property render info
			// is created from the parent's cloned item
			FxUIItemRenderInfo uiItemFromParent;

			// DeclaredOnly limits this to the class's own properties, since inherited ones arrive
			// through the parent render info. Example: B derives from A, A declares X and B
			// declares Y; X comes cloned from A's info and Y is created new.
			PropertyInfo[] props = this.renderClass.GetProperties(bindingFlags);
			foreach(PropertyInfo pi in props)
			{
				if(uiInfo.TryGetValue(pi.Name, out uiItemFromParent))
					uiInfo[pi.Name] = new FxPropertyRenderInfo(this, pi, uiItemFromParent);
				else
					uiInfo.Add(pi.Name, new FxPropertyRenderInfo(this, pi));
			}
			
			// go through all items: remove property items no longer available, and drop
			// from uiInfo those that are already present in the collection
			for(int currItem = 0; currItem < uiItems.Count; currItem++)
			{
				FxUIItemRenderInfo uiItem = uiItems[currItem];
				FxPropertyRenderInfo propUIItem = uiItem as FxPropertyRenderInfo;
				FxUIItemRenderInfo uiItemFromReflection;

				if(propUIItem != null)
				{
					// An existing property item is kept in its place with its edits, and the
					// reflected entry is dropped from uiInfo so AddRange does not add it twice.
					if(uiInfo.TryGetValue(propUIItem.PropertyInfo.Name, out uiItemFromReflection))
						uiInfo.Remove(propUIItem.PropertyInfo.Name);
					else
					{
						uiItems.RemoveAt(currItem);
						currItem--;
					}
				}
				else if(uiInfo.TryGetValue(uiItem.ItemName, out uiItemFromReflection) &&
					!(uiItemFromReflection is FxPropertyRenderInfo))
				{
					uiInfo.Remove(uiItem.ItemName);
				}
			}
			
			// now add any remaining items from uiInfo collection to uiItems collection
			uiItems.AddRange(uiInfo.Values);
		}

		/// <summary>
		///    Indicates whether the <see cref="FxClassRenderInfo"/> instance is valid
		/// </summary>
		/// <returns>
		///    Null if the instance is valid, or a non-null string containing an 
		///    error message
		/// </returns>
		public string IsValid()
		{
			string ret = null;
			
			// render class must be non-null
			if(renderClass == null)
			{
				ret = "Class Render Info with null RenderClass";
			}
			else
			{
				// remember names of already defined items
				List<string> usedNames = new List<string>();
				
				// container stack, for checking containers order in the UIItem list
				Stack<FxContainerRenderInfo> containers = 
					new Stack<FxContainerRenderInfo>();

				foreach(FxUIItemRenderInfo ui in uiItems)
				{
					// if item is a container end and its matching begin 
					// is not at the stack top, that's an error
					if(ui is FxContainerEndRenderInfo)
					{
						// The end item must close the innermost open container. Example: begin A,
						// begin B, end A fails on end A.
						FxContainerEndRenderInfo cerii = (FxContainerEndRenderInfo)ui;

						// need containers to match
						if(!usedNames.Contains(cerii.ItemName) ||
							containers.Count == 0 || containers.Peek().ItemName != cerii.ItemName)
						{
							ret = "Container end render info with unmatching container: " + 
								cerii.ItemName;
							// Only the first error found is reported.
							break;
						}
						else
						{
							// pop the container from the stack
							containers.Pop();
						}
					}
					else
					{
						// duplicate control names in one class render info are illegal
						if(usedNames.Contains(ui.ItemName))
						{
							// End items are not recorded in usedNames, so an end may share its
							// name with its begin without counting as a duplicate.
							ret = "Duplicate control name: " + ui.ItemName;
							break;
						}
						else
						{
							// add the name to already used names
							usedNames.Add(ui.ItemName);

							// if item is a begin container, push it to the stack
							if(ui is FxContainerRenderInfo)
							{
								FxContainerRenderInfo cri = (FxContainerRenderInfo)ui;
								containers.Push(cri);
							}
						}
					}
				}

				// must be no containers left without an end
				if(ret == null && containers.Count > 0)
				{
					// Example: two begins and one end give "Missing 1 end container items".
					ret = "Missing " + containers.Count.ToString() + " end container items";
				}
			}

			return ret;
		}
		#endregion
		
		/// <summary>
		///    Initializes the <see cref="FxClassRenderInfo"/> instance 
		/// </summary>
		/// <remarks>
		///    Initialize() is called by the FxUIRenderer after the instance has been
		///    initialized by the serialization engine
		/// </remarks>
		public void Initialize()
		{
		}
	}
}
