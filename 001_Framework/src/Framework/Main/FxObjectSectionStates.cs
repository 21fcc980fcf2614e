namespace CymeNix.Framework
{
    public enum FxObjectSectionStates
    {
        Hidden,
        Enabled,
        Disabled,
        Invisible
    }
}
