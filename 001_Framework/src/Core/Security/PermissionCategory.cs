using CymeNix.Framework.Reflection;

namespace CymeNix.Framework
{
    [FxEnumAttribute(Localized = true)]
    public enum PermissionCategory
    {
        None, Operation, Manage, Administration
    }
}
