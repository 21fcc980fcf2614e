namespace CymeNix.Framework
{
    [FxEnum(Localized = true)]
    public enum FxExecutionModes
    {
        StandAlone = 0,
        Server = 1,
        Client = 2
    }
}
