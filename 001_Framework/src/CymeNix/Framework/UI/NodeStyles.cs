namespace CymeNix.Framework.UI
{
    public enum NodeStyles
    {
        /// <summary>
        /// New and Configured share Style1, and Removed and Tour share Style2, so they cannot be
        /// told apart.
        /// </summary>
        Normal, Style1, Style2,
        // Nombres usados por los arboles
        New = Style1, Removed = Style2, Configured = Style1, Tour = Style2
    }
}
