/*
 * Execution modes StandAlone 0, Server 1 and Client 2, with aliases; Native 3 and Workstation 4
 * are values of their own, not aliases.
 */
namespace CymeNix.Framework
{
    [FxEnum(Localized = true)]
    public enum FxExecutionModes
    {
        StandAlone = 0,
        Server = 1,
        Client = 2,

        // Los mismos modos con otros nombres
        Standalone = StandAlone,
        Local = StandAlone,
        LocalExecution = StandAlone,
        Remote = Client,
        FxClient = Client, Manual = Client, Native = 3, Workstation = 4
    }
}
