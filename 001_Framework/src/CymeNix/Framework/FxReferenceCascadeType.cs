namespace CymeNix.Framework
{
    /// <summary>
    /// The aliases share values, so Delete, Remove and Cascade are one value and cannot be told
    /// apart once stored.
    /// </summary>
    public enum FxReferenceCascadeType
    {
        DontCascade,
        Cascade,
        CascadeInJet,
        // Nombres usados por el Supervisor
        None = DontCascade,
        Reference = DontCascade,
        RemoveReference = DontCascade,
        // el objeto referenciado se borra con el que lo referencia (su padre): la referencia misma no se propaga
        DeleteOnParentDelete = DontCascade,
        Remove = Cascade,
        Delete = Cascade,
        Children = Cascade,
        AllDependents = Cascade,
        Both = Cascade,
        Association = Cascade,
        Alarm = Cascade
    }
}
