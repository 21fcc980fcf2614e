namespace CymeNix.Framework.UI
{
    public enum NodeStyles
    {
        Normal, Style1, Style2
    }
}
