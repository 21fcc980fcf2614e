/*
 * Declares the viewer contracts and layout enums for the UI layer. IFxViewer supplies sizing and
 * layout notification, IFxTile adds docking and placement, and IFxContentViewer adds an editable,
 * validated value. IFxPropertyViewer and IFxObjectViewer each combine the content and tile
 * contracts, and IFxForm hosts one object viewer. The enums give many alias names to a few values,
 * so aliases compare equal, and a switch cannot have case labels for two aliases of the same
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.UI
{
	#region Interfaces

	public interface IFxContextAwareNode
	{
		FxTree Tree { get; set; }
	}

	public interface IFxTile : IFxViewer
	{
		DockStyle Dock { get; set; }
		/// <summary>
		/// The property is get-only, but the caller can still change the edge values of the
		/// DockPaddingEdges object it returns.
		/// </summary>
		ScrollableControl.DockPaddingEdges DockPadding { get; }
		int MaxPerRow { get; }
		Boolean TileVisible { get; }
		Rectangle Bounds { get; set; }
		Size TileSeparation { get; }
	    ContentAlignment Alignment { get; }
	}

	public interface IFxContentViewer : IFxViewer
	{
		IFxPropertyViewer PropertyViewer { get; set; }
		object Value { get; set; }
		event EventHandler ValueChanged;
		FxViewerStyle ViewerStyle { get; set; }
		/// <summary>
		/// Validity is reported as an FxException instead of a flag, and ValidChanged announces
		/// when it changes.
		/// </summary>
		FxException Valid { get; }
		event EventHandler ValidChanged;
		void ApplyChanges();
		Color LabelForeColor { get; set; }
	}

	/// <summary>
	/// The type inherits IFxViewer through both of its parents; C# merges these into one set of
	/// members, so Width, Height and LayoutRequired each exist only once here.
	/// </summary>
	public interface IFxPropertyViewer : IFxContentViewer, IFxTile
	{
		FxClientClassPropertyInfo Property { get; set; }
	}

	public interface IFxObjectViewer : IFxContentViewer, IFxTile
	{
		IFxPropertyViewer GetPropertyViewer(string propertyName);
		FxObject[] EditedObjects { get; }
	}

	public interface IFxForm : IFxViewer, IDisposable
	{
		String Text { get; set; }
		void Close(DialogResult result);
		IFxObjectViewer Viewer { get; set; }
		DialogResult ShowDialog();
		void Show(Control parent);
		void Hide();
		Size Size { get; set; }
		Size MinimumSize { get; }
		Size MaximumSize { get; }
	}

	public interface IFxMatrix
	{
		IList ColumnOrder { get; }
		/// <summary>
		/// SortColumnIndex and SortIsAscending together describe the current sort. Commands is an
		/// FxMatrixCommands flag set, so several commands can be enabled at once.
		/// </summary>
		int SortColumnIndex { get; set; }
		Boolean SortIsAscending { get; set; }
		Boolean LockedViewer { get; set; }
		event EventHandler LockedViewerChanged;
		Type BaseType { get; }
		IList Objects { get; }
		IList GetObjects();
		IList GetDBObjects();
		IList GetExcerpts(Type desiredType);
		FxMatrixCommands Commands { get; }
        bool ShowSelection { get; }
		View View { get; }
		IList SelectedRows { get; set; }
		Object MouseOverRow { get; set;	}
		bool NotifyOnMouseOver { get; }
		void DefaultAction();
		event EventHandler SelectedRowsChanged;
		event EventHandler Refreshed;
		event FxRecordUpdatedEventHandler RowAdded;
		event FxRecordUpdatedEventHandler RowUpdated;
		event FxRecordUpdatedEventHandler RowDeleted;
	}

    /// <summary>
    /// The chain runs labeled, then wrapped, then property viewer, so a labeled viewer also carries
    /// a Content viewer; LabeWidth is added only at this level.
    /// </summary>
    public interface IFxLabeledPropertyViewer: IFxWrappedPropertyViewer
    {
        int LabeWidth { get; set; }
    }

    public interface IFxWrappedPropertyViewer: IFxPropertyViewer
    {
        IFxContentViewer Content { get; set; }
    }

    public interface IFxMessageBoxButtons
    {
        MessageBoxButtons GetMessageBoxButtons();
        bool VisibleButtons();
    }
    /// <summary>
    /// Values run from ScrollUp at 0 to RadioButtonIndeterminate at 11, and each name after the
    /// comment is an alias of one of these.
    /// </summary>
    public enum FxButtonStyle
    {
        ScrollUp,
        ScrollDown,
        ScrollRight,
        ScrollLeft,
        Separatebutton,
        CheckBoxUnChecked,
        CheckBoxChecked,
        CheckBoxIndeterminate,
        NumericUpDown,
        RadioButtonUnChecked,
        RadioButtonChecked,
        RadioButtonIndeterminate,
        // Nombres usados por los controles
        Normal = Separatebutton,
        VScrollUpArrowButton = ScrollUp,
        VScrollDownArrowButton = ScrollDown,
        HScrollRightArrowButton = ScrollRight,
        HScrollLeftArrowButton = ScrollLeft,
        /// <summary>
        /// ComboBoxButton shares value 1 with ScrollDown and VScrollDownArrowButton, so a combo box
        /// button cannot be told from a scroll-down arrow by its value.
        /// </summary>
        ComboBoxButton = ScrollDown,
        Float = NumericUpDown,
        CheckBoxUnchecked = CheckBoxUnChecked,
        CheckboxChecked = CheckBoxChecked,
        CheckboxIndeterminate = CheckBoxIndeterminate,
        Radio = RadioButtonUnChecked,
        Radio_CheckButtonUnchecked = RadioButtonUnChecked,
        Radio_CheckButtonchecked = RadioButtonChecked,
        Radio_CheckButtonIndeterminate = RadioButtonIndeterminate
    }
	#endregion

	#region UI Enums

	/// <summary>
	/// There are only three base values, Viewer 0, OnTheFlyEditor 1 and DeferredEditor 2, plus
	/// Wizard. Enum.ToString on an aliased value may return any of its names.
	/// </summary>
	public enum FxViewerStyle
	{
		Viewer,
		OnTheFlyEditor,
		DeferredEditor,

		// Los mismos estilos con los nombres que usan los visores
		View = Viewer,
		Edit = OnTheFlyEditor,
		EditList = DeferredEditor,
		Dialog = DeferredEditor,
		None = Viewer,
		Extended = OnTheFlyEditor,
		List = DeferredEditor,
		ReadOnly = Viewer,
		ReadWrite = OnTheFlyEditor,
		InputBox = DeferredEditor,
		Display = Viewer,
		ExplorerList = Viewer,
		IndependentDialog = DeferredEditor,
		Form = DeferredEditor,
		Window = DeferredEditor,
		Create = DeferredEditor, ModalDialog = DeferredEditor, ModalSmallDialog = DeferredEditor, PropertyGrids = DeferredEditor,
		/// <summary>
		/// Wizard is set to 3, the only value that no base style shares.
		/// </summary>
		Plain = OnTheFlyEditor, RegularViewer = OnTheFlyEditor, Bounded = Viewer, ModalForm = Viewer, Wizard = 3
	}

	/// <summary>
	/// The base values are Fixed 0, Variable 1 and User 2, and every later name is an alias; for
	/// example, Fill equals Variable (1).
	/// </summary>
	public enum FxWidthStyle
	{
		Fixed,
		Variable,
		User,
		// Nombres usados por los visores: fija, variable o movible por el usuario
		Movable = User,
		Normal = Variable,
		StyleFixWidth = Fixed,
		FixedWidth = Fixed,
		MinWidth = Fixed,
		StyleWidthByContent = Fixed,
		Fix = Fixed,
		Constant = Fixed,
		Absolute = Fixed,
		NonResizable = Fixed,
		xcNotArrange = Fixed,
		Default = Variable,
		Fill = Variable,
		FillStyle = Variable,
		Scale = Variable,
		Adjust = Variable,
		Win = Variable
	}

	/// <summary>
	/// This enum matches FxWidthStyle value for value and adds OneLine as an extra alias of Fixed
	/// (0); Win has no counterpart here.
	/// </summary>
	public enum FxHeightStyle
	{
		Fixed,
		Variable,
		User,
		// Nombres usados por los visores: fija, variable o movible por el usuario
		Movable = User,
		Normal = Variable,
		StyleFixHeight = Fixed,
		FixedHeight = Fixed,
		MinHeight = Fixed,
		StyleHeightByContent = Fixed,
		OneLine = Fixed,
		Fix = Fixed,
		Constant = Fixed,
		Absolute = Fixed,
		NonResizable = Fixed,
		xcNotArrange = Fixed,
		Default = Variable,
		Fill = Variable,
		FillStyle = Variable,
		Scale = Variable,
		Adjust = Variable
	}

	/// <summary>
	/// Each command has its own bit, so a set is combined with | and tested with &amp;; None (0)
	/// means no commands.
	/// </summary>
	[FxEnumAttribute(Localized=true)]
	[Flags]
	public enum FxMatrixCommands
	{
		None = 0,

		// Solo / Multiples Seleccion
		RefreshMatrix = 1,
		EditRow = 2,

		// Solo en multiples seleccion
		AddNewRow = 4,
		DeleteRow = 8,
		ClearMatrix = 16,

		// Comunes
		SortRows = 32,
		SortUp = 64,
		SortDown = 128,
		PrintRows = 256,
		ExportRows = 512,
		SearchRow = 1024,
		SelectAll = 2048,
		SelectNone = 4096,

		/// <summary>
		/// Default is 2 + 4 + 8 + 256 + 512 = 782, which leaves out RefreshMatrix, ClearMatrix, the
		/// sort bits, search and the selection bits.
		/// </summary>
		Default = EditRow |
			AddNewRow | DeleteRow
			| PrintRows | ExportRows,
		/// <summary>
		/// ReadOnly is only RefreshMatrix (1), the same value as ListView.
		/// </summary>
		ReadOnly = RefreshMatrix,
		// Nombres usados por el Supervisor
		Remove = DeleteRow,
		Modify = EditRow,
		InsertRow = AddNewRow,
		Standard = Default,
		NoMatrix = None,
		ListView = RefreshMatrix
	}

	#endregion

	#region Delegates

	/// <summary>
	/// Delegado para la notificación de un formulario de que sus datos pueden haberse corrompido (ha cambiado su estado).
	/// </summary>
	public delegate void FxCommandPropertiesChangedEventHandler(
		object sender, FxCommandPropertiesChangedEventArgs args);

	#endregion

}
