/*
 * Shows a login dialog where the user picks a name from a drop-down list and types a password. The
 * caller fills `Users` and optionally `ApplicationDescription`, shows the form, and then reads
 * `User` and `Password`. The Accept and Cancel buttons close the form through their
 * `DialogResult`. Accept stays disabled until a user name is present.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI.Forms
{
	/// <summary>
	/// Formulario de login o acceso al sistema
	/// </summary>
	public class FxLoginForm : FxForm
	{
		private System.Windows.Forms.Label lblAppDescription;
		private System.Windows.Forms.Label lblPassword;
		private FxComboBox cboUser;
		private FxTextBox txtPassword;
		private FxButton btnCancel;
		private FxButton btnAccept;
		private System.Windows.Forms.Label lblUser;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor por defecto.
		/// </summary>
		public FxLoginForm()
		{
			InitializeComponent();

			// The localized captions replace the designer defaults, so this must run after
			// `InitializeComponent` has created the controls.
			lblUser.Text = FxFramework.Framework.Translator.GetLocalizedString("!strClassFxSecurityUserObjectName");
			lblPassword.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxSecurityUserPasswordLabel");
			btnAccept.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxLoginFormAcceptCaption");
			btnCancel.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxLoginFormCancelCaption");
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            // Colors come from the skin's Modal style when the form loads, replacing the
            // background set by the base constructor; `lblAppDescription` keeps its designer
            // white.
            FxSkin.FxStyleInformation skin = FxViewer.Skin.GetStyleInformation(
                FxControlStyles.Modal);
            BackColor = skin.BackgroundColor;

            lblPassword.ForeColor = skin.ForegroundColor;
            lblUser.ForeColor = skin.ForegroundColor;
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
            this.cboUser = new FxComboBox();
            this.txtPassword = new FxTextBox();
            this.btnCancel = new FxButton();
            this.btnAccept = new FxButton();
            this.lblUser = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblAppDescription
            // 
            this.lblAppDescription.Location = new System.Drawing.Point(25, 15);
            this.lblAppDescription.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblAppDescription.Name = "lblAppDescription";
            this.lblAppDescription.Size = new System.Drawing.Size(250, 40);
            this.lblAppDescription.TabIndex = 1;
            this.lblAppDescription.AutoSize = false;
            this.lblAppDescription.TextAlign = ContentAlignment.MiddleCenter;
            this.lblAppDescription.Text = "Supervisor VS";
            this.lblAppDescription.Font =
                new Font(FontFamily.GenericSansSerif, 16, System.Drawing.FontStyle.Bold,
                         System.Drawing.GraphicsUnit.Pixel);
            this.lblAppDescription.ForeColor = Color.White;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(8, 100);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(80, 23);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Tag = "strPassword";
            this.lblPassword.Text = "Password:";
            // 
            // cboUser
            // 
            this.cboUser.Anchor = ((System.Windows.Forms.AnchorStyles.Top)
            | (System.Windows.Forms.AnchorStyles.Left)
            | (System.Windows.Forms.AnchorStyles.Right));
            this.cboUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUser.Location = new System.Drawing.Point(90, 65);
            this.cboUser.Name = "cboUser";
            this.cboUser.Size = new System.Drawing.Size(176, 21);
            this.cboUser.TabIndex = 4;
            this.cboUser.SelectionChangeCommitted += new System.EventHandler(this.SelectedUserChanged);
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles.Top)
            | (System.Windows.Forms.AnchorStyles.Left)
            | (System.Windows.Forms.AnchorStyles.Right));
            this.txtPassword.Location = new System.Drawing.Point(90, 100);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(176, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.Text = string.Empty;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom)
            | (System.Windows.Forms.AnchorStyles.Right));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(220, 110);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Tag = "strCancel";
            this.btnCancel.Text = "Cancel";
            // 
            // btnAccept
            // 
            this.btnAccept.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom)
            | (System.Windows.Forms.AnchorStyles.Right));
            this.btnAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnAccept.Enabled = false;
            this.btnAccept.Location = new System.Drawing.Point(140, 110);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.TabIndex = 9;
            this.btnAccept.Tag = "strAccept";
            this.btnAccept.Text = "Accept";
            // 
            // lblUser
            // 
            this.lblUser.Location = new System.Drawing.Point(8, 65);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(64, 23);
            this.lblUser.TabIndex = 11;
            this.lblUser.Tag = "strUser";
            this.lblUser.Text = "User:";
            // 
            // FxLoginForm
            // 
            this.AcceptButton = this.btnAccept;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(300, 150);
            this.ControlBox = false;
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.cboUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblAppDescription);
            this.Name = "FxLoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Login";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ResumeLayout(false);
        }
		#endregion


		/// <summary>
		/// Establece la descripción de la aplicación si hay un valor especificado y no es nulo para la descripción, en otro caso no tendrá valor
		/// </summary>
		public string ApplicationDescription
		{
			set
			{
				// Null or empty values are ignored, so the label keeps the designer text or the
				// last description set.
				if(value != null && value != string.Empty && value != "" && lblAppDescription.Text != value)
				{
					lblAppDescription.Text = value;
				}
			}
		}

		/// <summary>
		/// Handles `SelectionChangeCommitted`. The `Users` setter also calls it directly, because
		/// setting the text from code does not raise that event.
		/// </summary>
		private void SelectedUserChanged(object sender, EventArgs e)
		{
			// Habilita el botón aceptar si hay un usuario seleccionado
			btnAccept.Enabled = !string.IsNullOrEmpty(cboUser.Text);
		}

		/// <summary>
		/// Usuarios que hay en la lista desplegable
		/// </summary>
		public string[] Users
		{
			get
			{
				// An empty list yields an empty array.
				ArrayList list = new ArrayList();
				list.AddRange(cboUser.Items);
                return list.ToArray(typeof(string)) as string[];
			}
			set
			{
				cboUser.Items.Clear();
				// With a null value the list ends up empty and Accept keeps its current enabled
				// state.
				cboUser.Text = null;
				if(value != null)
				{
					cboUser.Items.AddRange(value);
					if(value.Length > 0)
					{
						// Preselects the first name. For example, {"admin","guest"} selects
						// "admin" and enables Accept, while an empty array leaves Accept disabled.
						cboUser.Text = value[0].ToString();
					}
					SelectedUserChanged(cboUser, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Usuario actual
		/// </summary>
		public string User
		{
			get { return cboUser.Text; }
			// A selection set from code does not raise `SelectionChangeCommitted`, so Accept is
			// not re-evaluated here.
			set { cboUser.SelectedItem = value; }
		}

		/// <summary>
		/// Contraseña actual
		/// </summary>
		public string Password
		{
			get { return txtPassword.Text.Length > 0 ? txtPassword.Text : string.Empty; }
			set { txtPassword.Text = value; }
		}
	}
}
