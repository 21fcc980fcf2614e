using System;

using System.Windows.Forms;

namespace CymeNix.Framework
{
    /// <summary>
    /// Several members below reuse the same bits as the first five, so a site name cannot be told
    /// apart from its underlying button at run time.
    /// </summary>
    [Flags]
    public enum FxCommandSites
    {
        None = 0,
        //Command sites
        Menu = 1 << 0,
        ViewButton = 1 << 1,
        EditButton = 1 << 2,
        ToolBar = 1 << 3,
        CommandPalette = 1 << 4,
        /// <summary>
        /// All is bits 0 to 4 set, so its value is 31.
        /// </summary>
        All = Menu | ViewButton | EditButton | ToolBar | CommandPalette,

        // Botones de las secciones de resultados: los de vista y los de edicion
        SearchResults = ViewButton,
        EditSearchResults = EditButton,
        // Botones de los formularios de vista y de edicion, y de la barra de la ventana
        ViewForm = ViewButton,
        EditForm = EditButton,
        ControlBox = ToolBar,
        // Nombres usados por el Supervisor (los de menú, de panel de objeto y de rejilla van en barras de herramientas)
        Toolbars = ToolBar,
        /// <summary>
        /// MainMenu is Menu | ToolBar, so its value is 1 | 8 = 9. Testing (sites &amp; MainMenu) !=
        /// 0 is true for either bit.
        /// </summary>
        MainMenu = Menu | ToolBar,
        ContextMenu = Menu | ToolBar,
        Application = CommandPalette,
        Handler = CommandPalette,
        ObjectPanel = ViewButton | ToolBar,
        GridView = ViewButton | ToolBar,
        HTML = ViewButton,
        Client = All,
        Properties = ViewButton | EditButton,
        Detail = ViewButton | EditButton,
        ObjectButton = ViewButton | EditButton,
        TableContainer = ViewButton
    }
}
