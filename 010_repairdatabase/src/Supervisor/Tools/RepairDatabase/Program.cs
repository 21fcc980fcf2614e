/*
 * Runs the repair form as the main window with visual styles on, and shows any exception that
 * escapes the message loop in a dialog.
 */
using System;
using System.Windows.Forms;

namespace Supervisor.Tools.RepairDatabase
{
    #region Class: Program (entry point class)

    static class Program
    {
        /// <summary>
        /// Entry point del programa
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Exceptions from the form's constructor also reach this catch, including those
                // from the login dialog it shows.
                Application.Run(new RepairDB());
            }
            catch (Exception exception)
            {
                MessageBox.Show(
                    exception.Message,
                    "Aplication error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }
    }

    #endregion
}
