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
        All = Tree | List | View | Edit | Filter
    }
}
