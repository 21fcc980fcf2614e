// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): the COM objects that FxAdoWrapper reaches by
// CLSID and late binding. GetTypeFromCLSID gives the managed stand-in of each (ADODB.Connection, the Data Links
// object, JRO.JetEngine, ADOX.Catalog) whose methods have the COM names, so that InvokeMember works on them;
// ReleaseComObject releases real COM objects only. FxAdoWrapper uses them through
// "using Marshal = System.Data.OleDb.JetComObjects;" and Marshal.GetTypeFromCLSID.
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class JetComObjects
	{
		internal static Type GetTypeFromCLSID(Guid clsid)
		{
			if (clsid == new Guid("00000514-0000-0010-8000-00AA006D2EA4"))
			{
				return typeof(AdodbConnection);
			}
			if (clsid == new Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829"))
			{
				return typeof(DataLinks);
			}
			if (clsid == new Guid("DE88C160-FF2C-11D1-BB6F-00C04FAE22DA"))
			{
				return typeof(JetEngine);
			}
			if (clsid == new Guid("00000602-0000-0010-8000-00AA006D2EA4"))
			{
				return typeof(AdoxCatalog);
			}

			return Type.GetTypeFromCLSID(clsid);
		}

		internal static int ReleaseComObject(object o)
		{
			return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0;
		}
	}

	/// <summary>
	/// ADODB.Connection: only its connection string
	/// </summary>
	internal class AdodbConnection
	{
		private string connectionString = String.Empty;

		public string ConnectionString
		{
			get { return this.connectionString; }
			set { this.connectionString = value ?? String.Empty; }
		}
	}

	/// <summary>
	/// The Data Link Properties dialog (MSDASC.DataLinks): a plain dialog that edits the connection string
	/// </summary>
	internal class DataLinks
	{
		public bool PromptEdit(object connection)
		{
			AdodbConnection adodbConnection = (AdodbConnection) connection;
			string edited = DataLinkDialog.Edit(adodbConnection.ConnectionString);

			if (edited == null)
			{
				return false;
			}

			adodbConnection.ConnectionString = edited;

			return true;
		}

		public object PromptNew()
		{
			string edited = DataLinkDialog.Edit("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=");

			if (edited == null)
			{
				return null;
			}

			AdodbConnection connection = new AdodbConnection();
			connection.ConnectionString = edited;

			return connection;
		}
	}

	/// <summary>
	/// JRO.JetEngine: CompactDatabase writes the compacted copy of the source database at the target, which must not exist
	/// </summary>
	internal class JetEngine
	{
		public void CompactDatabase(string sourceConnection, string destConnection)
		{
			string source = JetSql.GetFile(sourceConnection);
			string target = JetSql.GetFile(destConnection);

			if (!File.Exists(source))
			{
				throw new OleDbException("Could not find file '" + source + "'.", JetSql.Fail, null);
			}
			if (File.Exists(target))
			{
				throw new OleDbException("Database '" + target + "' already exists.", JetSql.Fail, null);
			}

			using (SqliteConnection connection = JetSql.OpenFile(source, false))
			{
				JetSql.Scalar(connection, "VACUUM INTO ?", target);
			}
		}
	}

	/// <summary>
	/// ADOX.Catalog: Create makes a new empty database file, which must not exist
	/// </summary>
	internal class AdoxCatalog
	{
		public object Create(string connectString)
		{
			string file = JetSql.GetFile(connectString);

			if (File.Exists(file))
			{
				throw new OleDbException("Database '" + file + "' already exists.", JetSql.Fail, null);
			}

			using (SqliteConnection connection = JetSql.OpenFile(file, true))
			{
				// writes the header, so that the new file is a database of its own
				JetSql.Scalar(connection, "PRAGMA user_version = 1");
			}

			return null;
		}
	}

	internal class DataLinkDialog : Form
	{
		private TextBox text = new TextBox();

		private DataLinkDialog(string connectionString)
		{
			Label label = new Label();
			Button browse = new Button();
			Button ok = new Button();
			Button cancel = new Button();

			this.Text = "Data Link Properties";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(520, 110);

			label.Text = "Connection string:";
			label.SetBounds(10, 10, 500, 20);
			this.text.Text = connectionString;
			this.text.SetBounds(10, 35, 500, 20);
			browse.Text = "Data Source...";
			browse.SetBounds(10, 75, 110, 25);
			browse.Click += new EventHandler(this.Browse);
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(320, 75, 90, 25);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(420, 75, 90, 25);

			this.Controls.AddRange(new Control[] { label, this.text, browse, ok, cancel });
			this.AcceptButton = ok;
			this.CancelButton = cancel;
		}

		/// <summary>
		/// The edited connection string, or null on Cancel
		/// </summary>
		internal static string Edit(string connectionString)
		{
			using (DataLinkDialog dialog = new DataLinkDialog(connectionString))
			{
				return dialog.ShowDialog() == DialogResult.OK ? dialog.text.Text : null;
			}
		}

		/// <summary>
		/// Chooses the database file: the Data Source of the connection string
		/// </summary>
		private void Browse(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Databases (*.mdb)|*.mdb|All files (*.*)|*.*";
				dialog.CheckFileExists = false;

				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					Regex dataSource = new Regex(@"(?<=(^|;)\s*Data Source\s*=)[^;]*", RegexOptions.IgnoreCase);
					string file = dialog.FileName;

					this.text.Text = dataSource.IsMatch(this.text.Text) ? dataSource.Replace(this.text.Text, match => file, 1) :
						this.text.Text.TrimEnd(';') + ";Data Source=" + file;
				}
			}
		}
	}
}
