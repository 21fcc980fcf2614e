/*
 * Severity levels from information 0 up to fatal 3; the capitalized members are aliases of
 * information.
 */
namespace CymeNix.Framework
{
    public enum FxSeverityLevel
    {
        information,
        warning,
        error,
        fatal,
        Information = information, Normal = information, Comment = information
    }

}
