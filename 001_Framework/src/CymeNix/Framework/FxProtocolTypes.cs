/*
 * Transport protocols, tcp 0 and http 1, with names in lower case.
 */
namespace CymeNix.Framework
{
    public enum FxProtocolTypes
    {
        tcp,
        http
    }
}
