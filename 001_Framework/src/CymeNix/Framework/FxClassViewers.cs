/*
 * Viewer kinds as flags in which both editors carry the Viewer bit: Viewer is 1, OnTheFlyEditor 3,
 * DeferredEditor 5 and All 7. The remaining members are aliases of these values.
 */
using System;

using System.Windows.Forms;

namespace CymeNix.Framework
{
    [Flags]
    public enum FxClassViewers
    {
        None = 0,
        Viewer = 1 << 0,
        /// <summary>
        /// Because of the shared bit, HasFlag(Viewer) is true for either editor.
        /// HasFlag(OnTheFlyEditor) on DeferredEditor is false, since 5 &amp; 3 is 1.
        /// </summary>
        OnTheFlyEditor = 1 << 1 | Viewer,
        DeferredEditor = 1 << 2 | Viewer,
        All = Viewer | OnTheFlyEditor | DeferredEditor,
        // Nombres usados por los visores de objetos
        ViewForm = Viewer,
        EditForm = OnTheFlyEditor,
        EditList = DeferredEditor,
        // Nombres usados por el Supervisor
        ViewerNone = Viewer,
        Grid = Viewer,
        List = OnTheFlyEditor,
        ListView = Viewer,
        Matrix = Viewer,
        MatrixView = Viewer,
        Panel = Viewer,
        Flash = Viewer,
        Large = Viewer,
        Fx = Viewer,
        UI = Viewer,
        WinUI = Viewer,
        Wrapper = Viewer,
        CommandControls = Viewer,
        CommandBar = OnTheFlyEditor,
        BuiltIn = Viewer,
        Internal = OnTheFlyEditor,
        Custom = Viewer,
        TouchMode = OnTheFlyEditor,
        TabletMode = OnTheFlyEditor,
        ForPreviewViewer = Viewer,
        Default = DeferredEditor,
        Form = DeferredEditor,
        UIForm = DeferredEditor,
        FormView = DeferredEditor,
        Edit = DeferredEditor,
        Wizard = DeferredEditor,
        Configuration = DeferredEditor,
        Detail = DeferredEditor,
        FxDetail = DeferredEditor,
        PropertyGrid = DeferredEditor,
        Window = DeferredEditor,
        WithPanels = DeferredEditor,
        Tabbed = DeferredEditor,
        FormWithTabPages = DeferredEditor,
        FormWithTitleBar = DeferredEditor,
        MaxAvail = DeferredEditor,
        Both = All,
        Any = All,
        ForAllViewers = All,
        Property = DeferredEditor,
        Table = Viewer
    }
}
