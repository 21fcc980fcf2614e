using CymeNix.Framework.Objects;

namespace CymeNix.Framework
{
    #region FxPropertyWrapperStyle
    public enum FxPropertyWrapperStyle
    {
        Labeled,
        Transparent,
        Framed,
        Sectioned,
        None
    }
    #endregion FxPropertyWrapperStyle
}
