/*
 * Gives four permission categories, None through Administration as 0 to 3; Domes and Visualization
 * both equal Operation, and Units equals Manage.
 */
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework
{
    [FxEnumAttribute(Localized = true)]
    public enum PermissionCategory
    {
        None, Operation, Manage, Administration,
        // Nombres usados por el Supervisor
        Domes = Operation,
        Visualization = Operation,
        Units = Manage
    }
}
