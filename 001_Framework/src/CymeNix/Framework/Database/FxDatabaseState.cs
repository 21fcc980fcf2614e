/*
 * Enumerates database states and open modes. Aliases share values: Compacting equals
 * EnterMaintenanceMode (1), NoDatabase equals LeaveMaintenanceMode (2), and Repairing follows as
 * 3. Create equals InstallMode (0) and Open equals BootMode (1).
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;
using CymeNix.Framework.Database;
using System.Data.Common;

namespace CymeNix.Framework.Database
{
    public enum FxDatabaseState
    {
        Normal,
        EnterMaintenanceMode, LeaveMaintenanceMode,
        Compacting = EnterMaintenanceMode, NoDatabase = LeaveMaintenanceMode, Repairing
    }

	public enum FxDatabaseOpenMode
	{
		InstallMode, BootMode, ChangeMode,
		Create = InstallMode, Open = BootMode
	}
}
