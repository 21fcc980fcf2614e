using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.Security
{
    public enum DefaultGroup
    {
        Administrators, Supervisors, Inspectors, AdvancedOperators, Pecos, Operators
    }

    public enum DefaultUsers
    {
        Administrator, Supervisor, Inspector, AdvancedOperator, Misarel, Operator
    }
}
