using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI.Forms
{
	/// <summary>
	/// Formulario que pide la contraseña del administrador antes de las tareas de mantenimiento
	/// (RepairDatabase), cuando no hay framework ni sesion: la comprueba en la base de datos de
	/// Startup.config (o en la de por defecto) con FxFramework.ValidateWithoutConnection.
	/// DialogResult: OK si es correcta, Abort si no lo es o no se puede comprobar, Cancel si el usuario cancela.
	/// </summary>
	public class FxAdminLoginForm : System.Windows.Forms.Form
	{
		private const string defaultApplicationName = "Supervisor VS";

		private System.Windows.Forms.Label lblAppDescription;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor por defecto.
		/// </summary>
		public FxAdminLoginForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		private void InitializeComponent()
		{
			this.lblAppDescription = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnAccept = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAppDescription
			// 
			this.lblAppDescription.Location = new System.Drawing.Point(10, 10);
			this.lblAppDescription.Name = "lblAppDescription";
			this.lblAppDescription.Size = new System.Drawing.Size(280, 30);
			this.lblAppDescription.TabIndex = 0;
			this.lblAppDescription.TextAlign = ContentAlignment.MiddleCenter;
			this.lblAppDescription.Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold, GraphicsUnit.Pixel);
			this.lblAppDescription.Text = defaultApplicationName;
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(10, 50);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(280, 30);
			this.lblPassword.TabIndex = 1;
			this.lblPassword.Text = "Contraseña del administrador:" + Environment.NewLine + "Administrator password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(10, 85);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(280, 20);
			this.txtPassword.TabIndex = 2;
			// 
			// btnAccept
			// 
			this.btnAccept.Location = new System.Drawing.Point(60, 120);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.Size = new System.Drawing.Size(110, 25);
			this.btnAccept.TabIndex = 3;
			this.btnAccept.Text = "Aceptar / OK";
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(180, 120);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(110, 25);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancelar / Cancel";
			// 
			// FxAdminLoginForm
			// 
			this.AcceptButton = this.btnAccept;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(300, 155);
			this.Controls.Add(this.lblAppDescription);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.btnAccept);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FxAdminLoginForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Administrador / Administrator";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Conexion a la base de datos del programa: la de Startup.config o, si no tiene, la de por defecto
		/// (la misma que usa RepairDatabase)
		/// </summary>
		private static string GetDBConnection()
		{
			// A database set in Startup.config wins; otherwise the Jet file is
			// CommonApplicationData\name\name.mdb, for example ...\Supervisor VS\Supervisor VS.mdb
			// when no application name is configured.
			FxStartupSettings startupSettings = new FxStartupManager().ReadFromStartupConfig();
			if (!string.IsNullOrEmpty(startupSettings.Database))
			{
				return startupSettings.Database;
			}
			string applicationName = string.IsNullOrEmpty(startupSettings.ApplicationName) ? defaultApplicationName : startupSettings.ApplicationName;
			string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationName);
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(dataPath, applicationName) + ".mdb";
		}

		/// <summary>
		/// Comprueba la contraseña: OK si es la del administrador, Abort si no lo es o no se puede leer
		/// </summary>
		private void btnAccept_Click(object sender, EventArgs e)
		{
			// Declared outside the try so the trace can show it; still null if reading
			// Startup.config threw.
			string dbConnection = null;
			try
			{
				dbConnection = GetDBConnection();
				// Setting DialogResult closes the modal form; the accept button has no
				// DialogResult of its own, so it closes the form only through this.
				this.DialogResult = FxFramework.ValidateWithoutConnection(dbConnection, this.txtPassword.Text) ? DialogResult.OK : DialogResult.Abort;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("The administrator password could not be checked in " + dbConnection + ": " + ex.Message);
				// Any failure gives the same result as a wrong password, so callers cannot tell
				// the two apart.
				this.DialogResult = DialogResult.Abort;
			}
		}
	}
}
