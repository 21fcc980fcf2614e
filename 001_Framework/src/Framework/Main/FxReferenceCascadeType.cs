namespace CymeNix.Framework
{
    public enum FxReferenceCascadeType
    {
        DontCascade,
        Cascade,
        CascadeInJet
    }
}
