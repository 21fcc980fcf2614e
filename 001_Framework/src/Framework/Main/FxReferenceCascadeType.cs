namespace CymeNix.Framework
{
    public enum FxReferenceCascadeType
    {
        DontCascade,
        Cascade,
        CascadeInJet,
        // Nombres usados por el Supervisor
        None = DontCascade,
        Reference = DontCascade,
        RemoveReference = DontCascade,
        Remove = Cascade,
        Delete = Cascade,
        DeleteOnParentDelete = Cascade,
        Children = Cascade,
        AllDependents = Cascade,
        Both = Cascade,
        Association = Cascade,
        Alarm = Cascade
    }
}
