namespace CymeNix.Framework
{
    public enum FxObjectSectionStates
    {
        Hidden,
        Enabled,
        Disabled,
        Invisible,
        // Visible sin poder editarse, y los nombres usados por los objetos
        Visible,
        /// <summary>
        /// These aliases share values with Enabled and Disabled, so a switch can hold only one name
        /// of each pair.
        /// </summary>
        Editable = Enabled,
        Uneditable = Disabled,
        Browsable = Enabled
    }
}
