using System;
using System.Diagnostics;
using System.ComponentModel;

namespace CymeNix.Framework.UIRenderer
{
	[Designer(typeof(FxUIRendererDesigner), typeof(System.ComponentModel.Design.IDesigner))]
	[DisplayName("User Interface Renderer")]
	public class FxUIRenderer : System.ComponentModel.Component, ISupportInitialize
	{
		private System.ComponentModel.IContainer components;
		private FxClassRenderInfoCollection classInfos;
		#region Construction
		public FxUIRenderer() : this(null)
		{
		}
		
		public FxUIRenderer(System.ComponentModel.IContainer container)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			if(container != null)
				container.Add(this);

			InitializeComponent();

			this.classInfos = new FxClassRenderInfoCollection(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion	

		/// <summary>
		/// Read from the switches section of the application configuration; disabled when not set.
		/// </summary>
		private static BooleanSwitch traceUIRendering = new BooleanSwitch("traceUIRendering", null);
		///<summary>
		///Semaforo, ossia indica se stampare o meno le info di debug 
		///</summary><remarks>Semaforo, ossia indica se stampare o meno le info di debug </remarks>
		public static bool TraceUIRendering
		{
			get
			{
				return traceUIRendering.Enabled;
			}
		}
		#region Public properties
		/// <summary>
		///    Collection of classes and their custom render information
		/// </summary>
		/// <value>
		///    An FxClassUIRenderInfoCollection instance containing FxClassUIRenderInfo instances
		/// </value>
		/// <remarks>
		///    The collection contains classes whose render options have been changed, and have a
		///    custom render info instance created
		/// </remarks>
		[Category("User Interface Renderer")]
		[Description("Collection of classes whose render info has been overridden")]
		[DisplayName("Configured Classes")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public FxClassRenderInfoCollection ClassInfos
		{
			get
			{
				return classInfos;
			}
		}
		#endregion
		
		#region Public methods
		public FxClassRenderInfo GetClassRenderInfo(System.Type renderClass, 
			FxClassRenderStyles renderStyle)
		{
			// search for class info in classInfos
			FxClassRenderInfo ret = null;
			foreach(FxClassRenderInfo classInfo in classInfos)
			{
				// A match needs both the class and the render style; the first match wins.
				if(classInfo.RenderClass == renderClass && classInfo.RenderStyle == renderStyle)
				{
					ret = classInfo;
					break;
				}
			}

			// if no info was found, create a new class info
			if(ret == null)
			{
				ret = new FxClassRenderInfo(renderClass, renderStyle);
				ret.Renderer = this; // setting this will call RefreshUIItems()
			}

			return ret;
		}
		#endregion

		#region ISupportInitialize interface
		private bool Initializing
		{
			get
			{
				return initCount > 0;
			}
		}

		/// <summary>
		/// Nesting depth of BeginInit/EndInit calls; Initialize runs only when the outermost
		/// EndInit brings it back to 0.
		/// </summary>
		int initCount;

		void System.ComponentModel.ISupportInitialize.BeginInit()
		{
			initCount++;
		}

		void System.ComponentModel.ISupportInitialize.EndInit()
		{
			// Outside the designer an invalid configuration therefore throws from EndInit.
			initCount--;
		
			// initialize if not in design mode
			if(!Initializing && !DesignMode)
				this.Initialize();
		}		
		#endregion

		public string IsValid()
		{
			string ret = null;

			// check all info items in classInfos collection
			ret = classInfos.IsValid();

			return ret;
		}

		#region Private methods
		/// <summary>
		/// Validation comes first, so no class info is initialized when any one of them is invalid.
		/// </summary>
		private void Initialize()
		{
			// throw if invalid
			string isValid = this.IsValid();
			if(isValid != null)
				throw new FxUIRendererException(isValid);

			// initialize child items
			classInfos.Initialize();
		}
		#endregion
	}
}
