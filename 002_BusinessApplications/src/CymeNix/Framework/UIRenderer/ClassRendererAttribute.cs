namespace CymeNix.Framework.UIRenderer
{
    /// <summary>
    /// describes how a control is rendered
    /// </summary>
    public enum FxClassRenderStyles
    {
        /// <summary>
        /// Declared first, so it is zero and the default value.
        /// </summary>
        Viewer,
        OnTheFlyEditor,
        DeferredEditor,
    }
}
