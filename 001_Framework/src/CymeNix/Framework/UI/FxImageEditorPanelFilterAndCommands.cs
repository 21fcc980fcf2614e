namespace CymeNix.Framework.UI
{
	using System;
	using System.Collections;
	using System.Drawing;

	using CymeNix.Framework;
	using CymeNix.Framework.Reflection;

	/// <summary>
	/// This class groups the undo and apply toolbars
	/// </summary>
	[FxClass(UIClass = true)]
	public class FxImageEditorPanelUndoApplyToolbars : FxObject
	{	
		/// <summary>
		/// Both toolbars are created in the constructor, so these fields are non-null unless a
		/// caller assigns null through the setters.
		/// </summary>
		private FxImageEditorToolbarUndo imageEditorToolbarUndo;
		private FxImageEditorToolbarApply imageEditorToolbarApply;

		/// <summary>
		/// Constructor
		/// </summary>
		public FxImageEditorPanelUndoApplyToolbars()
		{
			imageEditorToolbarUndo = new FxImageEditorToolbarUndo();
			imageEditorToolbarApply = new FxImageEditorToolbarApply();
		}

		/// <summary>
		/// Undo tool bar in this panel
		/// </summary>
		[FxProperty(NoDB=true,
			Vertical=false, 
			Wrapper=FxPropertyWrapperStyle.Transparent,
			MaxPerRow=2)]
		public FxImageEditorToolbarUndo ImageEditorToolbarUndo
		{
			get {return this.imageEditorToolbarUndo;}
			set {imageEditorToolbarUndo = value;}
		}//ImageEditorToolbarUndo

		/// <summary>
		/// Apply tool bar in this panel
		/// </summary>
		[FxProperty(NoDB=true,
			Vertical=false, 
			Wrapper=FxPropertyWrapperStyle.Transparent,
			MaxPerRow=2)]
		public FxImageEditorToolbarApply ImageEditorToolbarApply
		{
			get {return this.imageEditorToolbarApply;}
			set {imageEditorToolbarApply = value;}
		}//ImageEditorToolbarApply
		
	}//FxImageEditorPanelUndoApplyToolbars

	/// <summary>
	/// This class provides the filter options and the command toolbars
	/// </summary>
	[FxClass(UIClass = true)]
	public class FxImageEditorPanelFilterAndCommands : FxObject
	{	
		private FxImageEditorFilter filter;
		private FxImageEditorPanelUndoApplyToolbars
			imageEditorPanelUndoApplyToolbars;
		private FxImageEditorToolbarSavePrint imageEditorToolbarSavePrint;

		/// <summary>
		/// Constructor
		/// </summary>
		public FxImageEditorPanelFilterAndCommands()
		{
			imageEditorPanelUndoApplyToolbars = new FxImageEditorPanelUndoApplyToolbars();
			imageEditorToolbarSavePrint = new FxImageEditorToolbarSavePrint();

			// GetFilters is cast to ArrayList, so it must return an ArrayList or this cast throws
			// InvalidCastException.
			ArrayList filters = (ArrayList) FxImageEditor.GetFilters();

			// The first filter becomes the initial selection, so GetFilters must return at least
			// one. No FilterChanged handler can be attached yet, so this assignment notifies
			// nobody.
			Filter = (FxImageEditorFilter) filters[0];
		}

		/// <summary>
		/// Selected filter
		/// </summary>
		[FxProperty(EditInViewers=true,
			Alignment=ContentAlignment.MiddleCenter)]
		public FxImageEditorFilter Filter
		{
			get {return this.filter;}
			set 
			{
				// Assigning the filter that is already selected raises no FilterChanged.
				if(filter != value)
				{
					filter = value;

					//Notify parent
					if(FilterChanged != null) 
					{
						FilterChanged(this, EventArgs.Empty);
					}
				}
			}
		}//Filter

		/// <summary>
		/// Undo Apply tool bar in this panel
		/// </summary>
		[FxProperty(NoDB=true,
			Alignment=ContentAlignment.MiddleCenter,
			Wrapper=FxPropertyWrapperStyle.Transparent)]
		public FxImageEditorPanelUndoApplyToolbars ImageEditorPanelUndoApplyToolbars
		{
			get {return this.imageEditorPanelUndoApplyToolbars;}
			set {imageEditorPanelUndoApplyToolbars = value;}
		}//ImageEditorPanelUndoApplyToolbars

		/// <summary>
		/// Save Print tool bar in this panel
		/// </summary>
		[FxProperty(NoDB=true,
			Vertical=false, 
			Alignment=ContentAlignment.MiddleCenter,
			Wrapper=FxPropertyWrapperStyle.Transparent)]
		public FxImageEditorToolbarSavePrint ImageEditorToolbarSavePrint
		{
			get {return this.imageEditorToolbarSavePrint;}
			set {imageEditorToolbarSavePrint = value;}
		}//ImageEditorToolbarSavePrint
		
		/// <summary>
		/// Filter changed 
		/// </summary>
		public event EventHandler FilterChanged;

		/// <summary>
		/// Method that is used to generate a list of available filters in the cache.
		/// </summary>
		/// <returns>Collection of filter options</returns>
		public FxPropertyOption[] GetFilterOptions()
		{
			// Builds one option per filter, in the order GetFilters returns them. An empty filter
			// list gives an empty array.
			ArrayList options = new ArrayList();
			
			ArrayList filters = (ArrayList) FxImageEditor.GetFilters();
			
			foreach(FxImageEditorFilter filter in filters)
			{ 
				// The caption key joins the prefix, "MethodFxImageEditor", the filter name and
				// "Caption". For a filter named "Blur" that gives prefix +
				// "MethodFxImageEditorBlurCaption".
				options.Add(new FxPropertyOption(filter, 
					FxTranslator.LocalizablePrefix+"MethodFxImageEditor"+filter.Name+"Caption"));
			}
			return (FxPropertyOption[]) options.ToArray(typeof(FxPropertyOption));
		}//GetFilterOptions
		
		/// <summary>
		/// Save
		/// </summary>
		/// <param name="checkVersion">Check the version of the object</param>
		public override void Save(bool checkVersion)
		{
		}//Save

	}//FxImageEditorPanelFilterAndCommands
}//CymeNix.Framework.UI
