/*
 * Wrapper styles Labeled 0, Transparent 1, Framed 2, Sectioned 3, None 4 and ViewerWrapper 5.
 * Every later member is an alias that maps another name onto one of the first four.
 */
using CymeNix.Framework.Objects;

namespace CymeNix.Framework
{
    #region FxPropertyWrapperStyle
    public enum FxPropertyWrapperStyle
    {
        /// <summary>
        /// Labeled is 0, so default(FxPropertyWrapperStyle) and an unset field read as Labeled
        /// rather than None, which is 4.
        /// </summary>
        Labeled,
        Transparent,
        Framed,
        Sectioned,
        None,
        // El envoltorio que indica el atributo de la propiedad
        ViewerWrapper,
        MethodCall = Transparent,
        // Nombres usados por el Supervisor
        Label = Labeled,
        Horizontal = Labeled,
        Vertical = Labeled,
        Individual = Labeled,
        Inherit = Labeled,
        Wrap = Labeled,
        Full = Labeled,
        Distributed = Labeled,
        Both = Labeled,
        FxObject = Transparent,
        Object = Transparent,
        ShowLabelNever = Transparent,
        IFxFragmentEditor = Transparent,
        Embedded = Transparent,
        ExpandObject = Transparent,
        Detail = Transparent,
        Reference = Transparent,
        AbsorbablePanel = Transparent,
        Panel = Transparent,
        FxToolBar = Transparent,
        PictureBox = Transparent,
        SpvLocalPhoto = Transparent,
        Collection = Transparent,
        List = Transparent,
        ListPanel = Transparent,
        Box = Framed,
        GroupBox = Framed,
        Group = Sectioned,
        Border = Framed,
        NineBox = Framed,
        ExplorerBar = Framed,
        Expanded = Sectioned,
        Expandable = Transparent,
        ExpandableText = Sectioned,
        DescriptionExpanded = Sectioned,
        Collapsable = Sectioned,
        NodeWrapper = Transparent
    }
    #endregion FxPropertyWrapperStyle
}
