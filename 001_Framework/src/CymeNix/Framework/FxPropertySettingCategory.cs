/*
 * Setting scopes numbered from None 0 to UserComputer 5; Internal equals Global and Local equals
 * Computer.
 */
namespace CymeNix.Framework
{
    public enum FxPropertySettingCategory
    {
        None,
        Traverse,
        Global,
        User,
        Computer,
        UserComputer,
        // Nombres usados por el Supervisor
        Internal = Global,
        Local = Computer
    }
}
