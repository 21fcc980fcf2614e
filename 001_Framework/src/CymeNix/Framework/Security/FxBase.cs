/*
 * Names the built-in security groups and users. Both lists run in parallel from 0 to 11, and
 * DefaultUsers alone adds Systems as 12.
 */
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.Security
{
    public enum DefaultGroup
    {
        Administrators, Supervisors, Inspectors, AdvancedOperators, Pecos, Operators,
        Administration, Playback, Responder, MonitorWorker, GeneralUsersGroup, SuperAdministration
    }

    public enum DefaultUsers
    {
        Administrator, Supervisor, Inspector, AdvancedOperator, Misarel, Operator,
        Administration, Playback, Responder, MonitorWorker, GeneralUsersGroup, SuperAdministration, Systems
    }
}
