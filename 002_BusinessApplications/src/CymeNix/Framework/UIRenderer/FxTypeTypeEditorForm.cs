/*
 * Small fixed dialog for choosing a type by its full name. The Type setter fills the text box, and
 * the OK handler resolves the text to a Type. If it cannot, the dialog stays open with a warning;
 * otherwise it stores the type and closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CymeNix.Framework.UIRenderer
{
	/// <summary>
	///    Modal dialog for selecting the Type a class render info applies to, by its full name
	/// </summary>
	public class FxTypeTypeEditorForm : Form
	{
		private TextBox txtTypeName;
		private Button btnOK;
		private Button btnCancel;
		private Type type;

		public FxTypeTypeEditorForm()
		{
			this.txtTypeName = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.txtTypeName.Location = new Point(8, 8);
			this.txtTypeName.Size = new Size(320, 20);
			this.btnOK.Text = "OK";
			this.btnOK.Location = new Point(172, 36);
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Location = new Point(253, 36);
			// Cancel closes the dialog through its own DialogResult, but OK has none, so the
			// dialog closes on OK only when the Click handler sets DialogResult.
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.Text = "Class Type";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ClientSize = new Size(336, 66);
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.Controls.AddRange(new Control[] { this.txtTypeName, this.btnOK, this.btnCancel });
		}

		/// <summary>
		///    Selected type
		/// </summary>
		public Type Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
				this.txtTypeName.Text = value == null ? string.Empty : value.FullName;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string name = this.txtTypeName.Text.Trim();
			// With false, Type.GetType returns null instead of throwing. For a plain full name it
			// looks only in the calling assembly and the core library, so every loaded assembly is
			// searched next.
			Type found = name.Length == 0 ? null : Type.GetType(name, false);
			if (found == null && name.Length > 0)
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					found = assembly.GetType(name, false);
					if (found != null)
					{
						break;
					}
				}
			}
			// An empty name also ends here, since no lookup is made for it.
			if (found == null)
			{
				MessageBox.Show(this, "Type not found: " + name, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			this.type = found;
			this.DialogResult = DialogResult.OK;
		}
	}
}
