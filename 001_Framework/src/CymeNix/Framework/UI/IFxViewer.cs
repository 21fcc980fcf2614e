/*
 * Base viewer contract: minimum width and height with their sizing styles, current size, a
 * LayoutRequired event, a Translate call and the containing IFxForm.
 */
using System;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.UI
{
    public interface IFxViewer
    {
        void Translate();
        int MinWidth { get; }
        FxWidthStyle WidthStyle { get; }
        int MinHeight { get; }
        FxHeightStyle HeightStyle { get; }
        int Width { get; set; }
        int Height { get; set; }
        event System.EventHandler LayoutRequired;
        IFxForm ContainerForm { get; }
    }

    public delegate void FxIFxNodeEventHandler(object sender,
	    FxIFxNodeNodeArgs e);

}
