/*
 * Flags for where a property appears: Tree 1, List 2, View 4, Edit 8 and Filter 16, with All being
 * 31. The rest are aliases, some of which combine bits.
 */
using System;

using System.Windows.Forms;

namespace CymeNix.Framework
{
    [Flags]
    public enum FxPropertySites
    {
        //Browsing sites
        None = 0,
        Tree = 1 << 0,
        List = 1 << 1,
        View = 1 << 2,
        Edit = 1 << 3,
        Filter = 1 << 4,
        All = Tree | List | View | Edit | Filter,
        // Nombres usados por los visores de objetos
        ViewerView = View,
        ViewerEdit = Edit,
        // Nombres usados por el Supervisor
        Detail = Tree | View,
        ViewObject = View,
        Viewer = View,
        Client = All,
        ClientUI = All,
        Search = Filter,
        EditObject = Edit,
        NewWizard = Edit,
        EditWizard = Edit,
        Editor = Edit,
        Matrix = List,
        /// <summary>
        /// Server and the other aliases equal to None are 0, and HasFlag with a zero argument is
        /// always true, so test these values with == instead.
        /// </summary>
        Server = None,
        Surrogate = None,
        LayoutAtTop = None,
        LayoutAtEnd = None,
        NoxDefault = None,
        EditOrView = View | Edit,
        Properties = View | Edit,
        Grid = List,
        Print = View,
        data = None,
        view = View,
        form = Edit,
        viewlist = List
    }
}
