/*
 * Repairs a damaged Jet database. An external executable builds a fresh empty database, the
 * readable data is copied into it, and the new file is swapped in for the damaged one. The
 * constructor refuses to run on a remote client and asks for an admin login, and RepairDB_Load
 * closes the form if that step failed. btnRepair_Click drives the sequence: stop services on a
 * server install, rewrite the startup config, run the external steps, restore the config, rename
 * the files and relaunch services. WriteTrace shows progress in the message list and writes it to
 * a log file.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.WinUI.Forms;

namespace Supervisor.Tools.RepairDatabase
{
    #region Class: RepairDB (main form)

    /// <summary>
    /// Clase que se encarga de reparar la base de datos del supervidor
    /// </summary>
    public class RepairDB : Form
    {
        #region Data members

        private IContainer components = null;
        private CymeNix.Framework.WinUI.FxButton btnRepair;
        private FxButton btnExit;
        private Label label1;
        private Label label2;
        private ListView messageList;
        private Label label3;
        internal ColumnHeader header;
        private FxSkin skin;
        /// <summary>
        /// Starts as OK. Cancel means the remote check refused the run or the login was cancelled.
        /// Abort is reported as an incorrect password. RepairDB_Load acts on all three.
        /// </summary>
        private DialogResult passwordResult = DialogResult.OK;
        private Label label6;
        /// <summary>
        /// Registered in the global Trace.Listeners, so every Trace.WriteLine in the process also
        /// lands in the log file until Dispose removes it.
        /// </summary>
        private TextWriterTraceListener traceListener;
	    #endregion

        #region Methods

        #region Class: constructors

        public RepairDB()
        {
            skin = new FxSkin();

            FxStartupManager fxStartupManager = null;
            FxStartupSettings fxStartupSettings = null;

            // InitializeComponent and the trace listener must exist before InstallationIsServer
            // runs below, because that method logs through WriteTrace, which uses the message
            // list, its column header and the listener.
            InitializeComponent();

            // The relative file name places the log in the process's current working directory.
            traceListener = new TextWriterTraceListener("repairDB.log");
            Trace.Listeners.Add(traceListener);

            Trace.WriteLine("----------------------------------------------------");
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Start program");

            // Both locals are still null at this point, so the startup config is always read here.
            if (fxStartupManager == null)
            {
                fxStartupManager = new FxStartupManager();
                fxStartupSettings = fxStartupManager.ReadFromStartupConfig();
            }

            // chequea si tiene que pedir la password
            if (fxStartupSettings.ExecutionMode == CymeNix.Framework.FxExecutionModes.Remote)
            {
                bool isServer;
                try
                {
                    // In Remote mode, InstallationIsServer throws when the server service is
                    // absent. That exception becomes false here, so the remote client is refused.
                    isServer = InstallationIsServer(fxStartupSettings.ExecutionMode);
                }
                catch (Exception)
                {
                    isServer = false;
                }

                if (!isServer)
                {
                    MessageBox.Show(
                        "No se puede ejecutar este programa en un cliente remoto" + Environment.NewLine +
                        "Can not execute this program in a remote client");

                    // The constructor only records the refusal; RepairDB_Load checks this value
                    // and closes the form once it loads.
                    this.passwordResult = DialogResult.Cancel;
                }
            }

            if (this.passwordResult != DialogResult.Cancel)
            {
                // The login dialog is shown only if the remote check did not refuse. Its result
                // replaces passwordResult: Cancel and Abort both make RepairDB_Load close the
                // form, and Abort first shows the incorrect-password message.
                using (FxAdminLoginForm loginForm = new FxAdminLoginForm())
                {
                    this.passwordResult = loginForm.ShowDialog();
                }
            }
        }

        #endregion

        #region Class: public methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if the managed resources should be disposed; otherwise, false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (skin != null)
                {
                    skin.Dispose();
                    skin = null;
                }

                if (this.traceListener != null)
                {
                    // The finish lines are written before the listener is closed, so they still
                    // reach the log file.
                    Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Finish program");
                    Trace.WriteLine("----------------------------------------------------");

                    this.traceListener.Close();

                    // Removed from the global collection so later Trace calls in the process do
                    // not go to a closed writer.
                    Trace.Listeners.Remove(traceListener);
                    this.traceListener.Dispose();
                    this.traceListener = null;
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Class: event methods

        /// <summary>
        /// Salir
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Load main form
        /// </summary>
        private void RepairDB_Load(object sender, EventArgs e)
        {
            // Any other result, OK included, leaves the form open for the repair.
            if (this.passwordResult == DialogResult.Cancel)
            {
                this.Close();
                return;
            }
            else if (this.passwordResult == DialogResult.Abort)
            {
                MessageBox.Show(
                    "¡Password incorrecta!" + Environment.NewLine + "Incorrect password!",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);

                this.Close();
                return;
            }
        }

        #endregion

        #region Class: private methods

        private void WriteTrace(string trace)
        {
            // Each message is added to the on-screen list and scrolled into view. It is also
            // written, timestamped, to every registered Trace listener.
            ListViewItem item = new ListViewItem(trace);

            this.messageList.Items.Add(item);
            item.EnsureVisible();   
            // A width of -1 resizes the single column to fit its longest item, so long messages
            // are not cut off.
            header.Width = -1;

            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": " + trace);
            // Flushing after every message keeps the log file current while the long blocking
            // steps run.
            this.traceListener.Flush();
        }

        #endregion

	    #endregion

    	private void btnRepair_Click(object sender, EventArgs e)
    	{
            // Nothing below turns the button back on. Runs that reach the main try block end with
            // the form closing in finally. The earlier returns leave the form open with the button
            // disabled.
            btnRepair.Enabled = false;

            FxStartupManager fxStartupManager = null;
            FxStartupSettings fxStartupSettings = null;
            try
            {
                fxStartupManager = new FxStartupManager();
                fxStartupSettings = fxStartupManager.ReadFromStartupConfig();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "No se ha encontrado el archivo Startup.config, chequea si existe instalado el Supervisor." + Environment.NewLine +
                    "Can not find Startup.config file, check if Supervisor installation exists." + Environment.NewLine +
                    ex.Message,
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);

                return;
            }

            FxStartupManager fxServiceStartupManager = null;
            FxStartupSettings fxServiceStartupSettings = null;

            // This call sits outside any try, so in Remote mode with no server service installed
            // its exception leaves this handler.
            var isServer = InstallationIsServer(fxStartupSettings.ExecutionMode);

            if (isServer)
            {
                try
                {
                    // Services are stopped before the config is touched. A server install reads
                    // its connection string from the separate ServiceStartup.config rather than
                    // from the main startup config.
                    StopServerServices();

                    fxServiceStartupManager = new FxStartupManager("ServiceStartup.config");
                    fxServiceStartupSettings = fxServiceStartupManager.ReadFromStartupConfig();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "No se han podido parar los servicios del servidor, chequea si existe instalado el Supervisor." + Environment.NewLine +
                        "Can not stop server services, check if Supervisor installation exists." + Environment.NewLine +
                        ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);

                    return;
                }
            }

            var executionMode = fxStartupSettings.ExecutionMode;
            var dbConnection = isServer ? GetDBConnection(fxServiceStartupSettings) : GetDBConnection(fxStartupSettings);

            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Current database connection: " + dbConnection);

            string dataSource = null;

            try
            {
                // The connection string is only parsed here, never opened, to get the file path in
                // Data Source. A string the provider cannot parse lands in the catch.
                using (var conn = new OleDbConnection(dbConnection))
                {
                    dataSource = conn.DataSource;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "No se ha podido abrir la base de datos del Supervisor " + dbConnection + ", chequea si existe instalado el Supervisor." + Environment.NewLine +
                    "Can not open Supervisor database " + dbConnection + ", check if Supervisor installation exists." + Environment.NewLine +
                    ex.Message,
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);

                return;
            }

            // The new file sits beside the damaged one under a tick-count name. Example: Data
            // Source C:\Data\app.mdb gives C:\Data\<ticks>.mdb. Replace then swaps that path text
            // inside the full connection string.
            var newDataFile = Path.Combine(Path.GetDirectoryName(dataSource), DateTime.Now.Ticks + ".mdb");
            var newDataBase = dbConnection.Replace(dataSource, newDataFile);

            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": New database connection: " + newDataBase);

            // These flags record which config writes have been made, so the catch block undoes
            // only those.
            var standAloneModeChanged = false;
            var newDatabaseChanged = false;
            var repaired = false;
            try
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Change settings to standalone");
                // The standalone mode and then the new connection are written to the startup
                // config before the external -installmode run creates the empty database.
                ChangeSettingsMode(fxStartupSettings, fxStartupManager, FxExecutionModes.Standalone);
                standAloneModeChanged = true;

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Change settings put new database connection");
                ChangeSettingsDBConnection(fxStartupSettings, fxStartupManager, newDataBase);
                newDatabaseChanged = true;

                ExecuteInstallMode();

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Change settings put old database connection");
                // The config points back at the damaged database before the data move, and the new
                // database reaches the external process as an argument. Clearing the flag stops
                // the catch from rewriting this connection again.
                ChangeSettingsDBConnection(fxStartupSettings, fxStartupManager, dbConnection);
                newDatabaseChanged = false;

                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Moving data from: " + dbConnection);
                SaveNotCorruptedDataInDB(newDataBase);

                // The damaged file is renamed first because FileInfo.MoveTo throws when the
                // destination exists. The fixed file then takes the original path, so the restored
                // connection string opens it.
                RenameOldDatabase(dataSource);
                RenameNewDatabase(newDataFile, dataSource);

                // finally launches the services again, so on success LaunchServerServices runs
                // twice for a server install.
                if (isServer) LaunchServerServices();

                WriteTrace("Database has been repaired");
                repaired = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Error al intentar reparar la base de datos, chequea si existe instalado el Supervisor." + Environment.NewLine +
                    "Error trying to repair database, check if Supervisor installation exists." + Environment.NewLine +
                    ex.Message,
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);

                // Rollback restores the original mode and the old connection only if they were
                // changed. An exception thrown here still passes through finally before it leaves
                // the handler.
                if (standAloneModeChanged)
                {
                    ChangeSettingsMode(fxStartupSettings, fxStartupManager, executionMode);
                }

                if (newDatabaseChanged)
                {
                    ChangeSettingsDBConnection(fxStartupSettings, fxStartupManager, dbConnection);
                }

                if (isServer) LaunchServerServices();

                // This return does not skip finally: the mode is written again, services are
                // relaunched once more and the form closes.
                return;
            }
            finally
            {
                // Runs after success and after failure alike. The original execution mode is
                // written back, so a successful run leaves the original mode and connection
                // string, now pointing at the repaired file.
                ChangeSettingsMode(fxStartupSettings, fxStartupManager, executionMode);
                if (isServer) LaunchServerServices();

                if (repaired)
                {
                    MessageBox.Show(
                        "La base de datos ha sido reparada con éxito. Arranque el Supervisor y pruebe la base de datos. Este programa se cerrara." + Environment.NewLine +
                        "Database has been successfully repaired. Run Supervisor to check database. This program will be closed." + Environment.NewLine,
                        "Información / Information",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }

                // Closing goes through the Exit handler, so the form closes after every attempt
                // that reached the main try block.
                this.btnExit_Click(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both setters change the shared settings object and write all of it back. Each call
        /// therefore also persists any earlier in-memory change to that same object.
        /// </summary>
        private void ChangeSettingsMode(FxStartupSettings startupSettings, FxStartupManager startupManager, FxExecutionModes newMode)
        {
            startupSettings.ExecutionMode = newMode;
            startupManager.WriteToStartupConfig(startupSettings);
        }

        private void ChangeSettingsDBConnection(FxStartupSettings startupSettings, FxStartupManager startupManager, string newDBConnection)
        {
            startupSettings.Database = newDBConnection;
            startupManager.WriteToStartupConfig(startupSettings);
        }

        /// <summary>
        /// Moves the repaired file from its tick-named path onto the original database path. The
        /// first parameter is the source, the second the destination.
        /// </summary>
        private void RenameNewDatabase(string newdataFile, string oldDataFile)
        {
            FileInfo oldFile = new FileInfo(newdataFile);
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Rename fixed database from " + newdataFile + " to " + oldDataFile);

            oldFile.MoveTo(oldDataFile);
        }

        private void RenameOldDatabase(string oldDataFile)
        {
            FileInfo oldFile = new FileInfo(oldDataFile);
            // Earlier backups are kept. For app.mdb the first backup is app.mdb_corrupted.old; if
            // that name is taken, the file becomes app.mdb<ticks>_corrupted.old instead.
            if (File.Exists(oldDataFile + "_corrupted.old"))
            {
                var newName = oldDataFile + DateTime.Now.Ticks + "_corrupted.old";
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Rename corrupted database, new name: " + newName);
                oldFile.MoveTo(newName);
            }
            else
            {
                Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF") + ": Rename corrupted database, new name: " + oldDataFile + "_corrupted.old");
                oldFile.MoveTo(oldDataFile + "_corrupted.old");
            }
        }

        /// <summary>
        /// Returns the configured connection string unchanged when it is present. Only when it is
        /// empty is a Jet 4.0 one built under the common application data folder.
        /// </summary>
        private string GetDBConnection(FxStartupSettings startupSettings)
        {
            string dbConnStr = startupSettings.Database;
            var applicationName = startupSettings.ApplicationName;

            if (string.IsNullOrEmpty(applicationName))
                applicationName = "Supervisor VS";

            if (string.IsNullOrEmpty(dbConnStr))
            {
                string commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string subDataDir = Path.Combine(commonDataPath, applicationName);

                string jetConn = "Provider=Microsoft.Jet.OLEDB.4.0;";

                // With application name X the result is Provider=Microsoft.Jet.OLEDB.4.0;Data
                // Source=<CommonApplicationData>\X\X.mdb. An empty name is replaced by the
                // built-in default first.
                dbConnStr = jetConn + "Data Source=" + Path.Combine(subDataDir, applicationName) + ".mdb";
            }

            return dbConnStr;

        }

        private void SaveNotCorruptedDataInDB(string newDatabase)
        {
            WriteTrace("Moving not corrupted data to new database: " + newDatabase);
            ProcessStartInfo processInfo = new ProcessStartInfo();
            // The path is wrapped in quotes with any embedded quotes backslash-escaped. A null
            // path becomes an empty quoted argument.
            processInfo.Arguments = "-MoveData \"" + (newDatabase ?? string.Empty).Replace("\"", "\\\"") + "\"";
            processInfo.ErrorDialog = false;
            processInfo.FileName = "supervisorApp.exe";
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardError = true;

            using (Process process = Process.Start(processInfo))
            {
                process.WaitForExit();

                // A non-zero exit code becomes an exception, so btnRepair_Click rolls back the
                // config and skips the file renames.
                if (process.ExitCode != 0)
                    throw new Exception("Error moving not corrupted data, exit code: " + process.ExitCode);
            }

            WriteTrace("Not corrupted data moved");
        }

        private void ExecuteInstallMode()
        {
            WriteTrace("Creating empty database");

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.Arguments = "-installmode yes";
            processInfo.ErrorDialog = false;
            processInfo.FileName = "supervisorApp.exe";
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardError = true;

            // Blocks the UI thread until the -installmode run exits, so the following config write
            // happens only afterwards.
            using (Process process = Process.Start(processInfo))
                process.WaitForExit();

            WriteTrace("Database created");
        }

        private bool InstallationIsServer(FxExecutionModes executionMode)
        {
            // A server install is recognised by whether the service named below can be queried.
            bool installationIsServer = true;

            try
            {
                // Constructing a ServiceController does not contact the service manager. Reading
                // Status does, and throws when the service is not installed; the catch below
                // relies on that.
                using (ServiceController service = new ServiceController("SupervisorServiceInstaller"))
                    WriteTrace("Service status: " + service.Status);
            }
            catch
            {
                installationIsServer = false;

                // The mode argument matters only here. A remote client without the service makes
                // this method throw instead of reporting stand-alone.
                if (executionMode == FxExecutionModes.Remote)
                    throw new Exception(
                        "Imposible reparar una base de datos desde un cliente remoto" + Environment.NewLine +
                        "Imposible to repare database from remote client");
            }

            WriteTrace("CURRENT INSTALLATION TYPE = " + (installationIsServer ? "SERVER" : "STAND-ALONE"));

            return installationIsServer;
        }

        private void StopServerServices()
        {
            WriteTrace("Stopping server services");
            // The watchdog is stopped before the main service, and each wait lasts at most 30
            // seconds. A timeout or stop error is logged, not raised, so the caller goes on.
            try
            {
                using (ServiceController service = new ServiceController("WatchdogService"))
                {
                    if (service != null && service.Status != ServiceControllerStatus.Stopped)
                    {
                        try
                        {
                            WriteTrace("Stopping watchdog!!!");
                            service.Stop();
                            WriteTrace("Watchdog stopping, waiting for stopped status!!!");
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                        catch (Exception ex)
                        {
                            // Reading Status inside the handler can throw as well, so a second
                            // fallback logs only the original error.
                            try
                            {
                                WriteTrace("Watchdog service status: " + service.Status + ". Error stopping watchdog: " + ex.Message);
                            }
                            catch
                            {
                                WriteTrace("Error stopping watchdog: " + ex.Message);
                            }
                        }
                    }
                }

                using (ServiceController service = new ServiceController("SupervisorServiceInstaller"))
                {
                    if (service != null && service.Status != ServiceControllerStatus.Stopped)
                    {
                        try
                        {
                            WriteTrace("Stopping server!!!");
                            service.Stop();
                            WriteTrace("Server stopping, waiting for stopped status!!!");
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Same pattern as the watchdog block: the status read is tried
                                // first, then only the error text is logged.
                                WriteTrace("Server service status: " + service.Status + ". Error stopping watchdog: " + ex.Message);
                            }
                            catch
                            {
                                WriteTrace("Error stopping server: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch
            { }

            // The outer catch swallows everything, so this line is logged even if a service did
            // not stop or could not be found.
            WriteTrace("Server services stopped");
        }

        private void LaunchServerServices()
        {
            WriteTrace("Launching server services");
            // Only the watchdog service is started here. The main service is not started by this
            // method, and Start returns without waiting for the running state.
            using (ServiceController service = new ServiceController("WatchdogService"))
            {
                try
                {
                    WriteTrace("Starting watchdog");
                    service.Start();
                    WriteTrace("Starting server");
                }
                catch (Exception ex)
                {
                    try
                    {
                        WriteTrace("Watchdog service status: " + service.Status + ". Error stopping watchdog: " + ex.Message);
                    }
                    catch
                    {
                        WriteTrace("Error stopping watchdog: " + ex.Message);
                    }
                }
            }

            WriteTrace("Server services running");
        }

        #region Class: protected methods

        /// <summary>
        /// Called when the form is first loaded
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises the Load event handled by RepairDB_Load, which may call Close.
            // The styling below still runs afterwards in this method.
            base.OnLoad(e);

            FxViewer.Skin = this.skin;
            // Colors come from the form style of this form's skin. The three text labels take its
            // foreground color, while the title label keeps its white-on-black designer colors.
            FxSkin.FxStyleInformation formStyleInformation = this.skin.GetStyleInformation(FxControlStyles.Form);

            this.BackColor = formStyleInformation.BackgroundColor;
            this.label1.ForeColor =
                this.label2.ForeColor =
                this.label3.ForeColor = formStyleInformation.ForegroundColor;
        }
        #endregion
        
        #region Initialize components

        /// <summary>
        /// Initializes the components.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRepair = new CymeNix.Framework.WinUI.FxButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.messageList = new System.Windows.Forms.ListView();
            this.header = new System.Windows.Forms.ColumnHeader();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnExit = new CymeNix.Framework.WinUI.FxButton();
            this.SuspendLayout();
            // 
            // btnRepair
            // 
            this.btnRepair.ForeColor = System.Drawing.Color.Black;
            this.btnRepair.Location = new System.Drawing.Point(50, 137);
            this.btnRepair.Name = "btnRepair";
            this.btnRepair.Size = new System.Drawing.Size(182, 52);
            this.btnRepair.Style = CymeNix.Framework.FxControlStyles.CommandPush;
            this.btnRepair.TabIndex = 0;
            this.btnRepair.Text = "REPARAR BASE DE DATOS REPAIR DATABASE";
            this.btnRepair.UseVisualStyleBackColor = true;
            this.btnRepair.Click += new System.EventHandler(this.btnRepair_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(10, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(265, 39);
            this.label1.TabIndex = 1;
            this.label1.Text = "Program used to recover Supervisor database. It exports not corrupted data to a n" +
                "ew database.";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(7, 80);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(268, 39);
            this.label2.TabIndex = 2;
            this.label2.Text = "Programa usado para recuperar la base de datos del Supervisor. Exporta los datos" +
                " que no estén corruptos a una base de datos.";
            // 
            // messageList
            // 
            this.messageList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.header});
            this.messageList.ForeColor = System.Drawing.Color.Black;
            this.messageList.FullRowSelect = true;
            this.messageList.GridLines = true;
            this.messageList.Location = new System.Drawing.Point(0, 239);
            this.messageList.Margin = new System.Windows.Forms.Padding(0);
            this.messageList.Name = "messageList";
            this.messageList.Size = new System.Drawing.Size(317, 157);
            this.messageList.TabIndex = 3;
            this.messageList.UseCompatibleStateImageBehavior = false;
            this.messageList.View = System.Windows.Forms.View.Details;
            // 
            // header
            // 
            this.header.Text = "Mensajes / Messages";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Location = new System.Drawing.Point(-3, 225);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(165, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Lista de mensajes / Messages list";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.BackColor = System.Drawing.Color.Black;
            this.label6.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.White;
            this.label6.Location = new System.Drawing.Point(5, 9);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(268, 19);
            this.label6.TabIndex = 12;
            this.label6.Text = "Rescue Database";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExit.ForeColor = System.Drawing.Color.Black;
            this.btnExit.Location = new System.Drawing.Point(7, 399);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(266, 23);
            this.btnExit.Style = CymeNix.Framework.FxControlStyles.CommandPush;
            this.btnExit.TabIndex = 13;
            this.btnExit.Text = "Salir / Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // RepairDB
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.ClientSize = new System.Drawing.Size(275, 421);
            this.ControlBox = false;
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.messageList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRepair);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepairDB";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rescue Database";
            this.Load += new System.EventHandler(this.RepairDB_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }

    #endregion
}
