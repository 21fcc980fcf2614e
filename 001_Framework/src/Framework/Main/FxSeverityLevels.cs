namespace CymeNix.Framework
{
    public enum FxSeverityLevel
    {
        information,
        warning,
        error,
        fatal
    }

}
