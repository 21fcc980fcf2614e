using System;

using System.Windows.Forms;

namespace CymeNix.Framework
{
    [Flags]
    public enum FxClassViewers
    {
        None = 0,
        Viewer = 1 << 0,
        OnTheFlyEditor = 1 << 1 | Viewer,
        DeferredEditor = 1 << 2 | Viewer,
        All = Viewer | OnTheFlyEditor | DeferredEditor
    }
}
