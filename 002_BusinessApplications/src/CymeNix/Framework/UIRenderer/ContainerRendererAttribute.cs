namespace CymeNix.Framework.UIRenderer
{
    /// <summary>
    /// container styles
    /// </summary>
    public enum FxContainerStyles
    {
        /// <summary>
        /// Values follow declaration order; Panel is zero, so it is the default.
        /// </summary>
        Panel,
        GroupBox,
        TabControl,
        TabPage,
    }
}
