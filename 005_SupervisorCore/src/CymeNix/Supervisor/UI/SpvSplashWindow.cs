/*
 * Borderless splash form, centered on screen and hidden from the taskbar. It shows a background
 * image, the application description, the executing assembly's major.minor version after a
 * localized label, and the license owner, all read from the framework when the form is
 * constructed.
 */
namespace CymeNix.Supervisor.UI
{
	public class SpvSplashWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label version;
		private System.Windows.Forms.Label applicationName;
		private System.Windows.Forms.Label licenser;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SpvSplashWindow()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			string path = @"\custom\";
			// This replaces the designer background set in InitializeComponent, so it must come
			// after that call.
			this.BackgroundImage = new System.Drawing.Bitmap(Framework.FxFramework.Framework.GetResourceStream(System.Reflection.Assembly.GetExecutingAssembly(), "CymeNix.Supervisor.UI.Images", "SplashBackground.png", path, true));
			this.applicationName.Text = Framework.FxFramework.Framework.ApplicationDescription;
			System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			this.version.Text = Framework.FxFramework.Framework.Translator.GetLocalizedString("!strGeneralAplicationVersion");
			this.version.Text = this.version.Text + " " + ver.Major + "." + ver.Minor;
			this.licenser.Text = Framework.FxFramework.Framework.LicenseOwner;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container is released only on explicit disposal, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpvSplashWindow));
			this.version = new System.Windows.Forms.Label();
			this.applicationName = new System.Windows.Forms.Label();
			this.licenser = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// version
			// 
			this.version.BackColor = System.Drawing.Color.Transparent;
			this.version.ForeColor = System.Drawing.Color.White;
			this.version.Location = new System.Drawing.Point(296, 126);
			this.version.Name = "version";
			this.version.Size = new System.Drawing.Size(136, 21);
			this.version.TabIndex = 1;
			this.version.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// applicationName
			// 
			this.applicationName.BackColor = System.Drawing.Color.Transparent;
			this.applicationName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.applicationName.ForeColor = System.Drawing.Color.White;
			this.applicationName.Location = new System.Drawing.Point(261, 89);
			this.applicationName.Name = "applicationName";
			this.applicationName.Size = new System.Drawing.Size(208, 36);
			this.applicationName.TabIndex = 2;
			this.applicationName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// licenser
			// 
			this.licenser.BackColor = System.Drawing.Color.Transparent;
			this.licenser.ForeColor = System.Drawing.Color.White;
			this.licenser.Location = new System.Drawing.Point(268, 148);
			this.licenser.Name = "licenser";
			this.licenser.Size = new System.Drawing.Size(191, 42);
			this.licenser.TabIndex = 3;
			this.licenser.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SpvSplashWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(480, 220);
			this.ControlBox = false;
			this.Controls.Add(this.licenser);
			this.Controls.Add(this.applicationName);
			this.Controls.Add(this.version);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SpvSplashWindow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SpvSplashWindow";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
