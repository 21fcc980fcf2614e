/*
 * Shows a compact summary of one unit: name, serial number, remote clock, disk capacity,
 * free-space percentage and a single state icon. The constructor builds the controls, loads icon
 * strips from a resource in Supervisor.VS.Core.dll and stacks the labels vertically. Setting Value
 * to a VSUnitInfo fills the labels and picks the icon. It then starts a one-second timer that
 * keeps re-reading the unit's remote date and time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.VS.WinUI
{
	/// <summary>
	/// Summary description for VSUnitInfoContentViewer.
	/// </summary>
	public class VSUnitInfoContentViewer : FxContentViewer
	{
		private System.Windows.Forms.Label name;
		private System.Windows.Forms.Label serialNumber;
		private System.Windows.Forms.Label dateTime;
		private System.Windows.Forms.Label diskCapacity;
		private System.Windows.Forms.Label freeDiskSpace;
		private System.Windows.Forms.PictureBox diskState;
		private System.Windows.Forms.ImageList diskFailImages;
		private System.Windows.Forms.ImageList custodyKeyImages;
		private System.Windows.Forms.ImageList diskFullImages;
		private System.Windows.Forms.Timer timer;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public VSUnitInfoContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Images and label colours are loaded before the layout pass; the layout measures the
			// labels' placeholder text.
			LoadStateImages();
			LoadComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		///<summary>
		/// Lays out the labels one below the other.
		///</summary>
		private void LoadComponent()
		{
			// Positions come from measuring the text present at construction, so they are fixed
			// afterwards; y sums each measured height, e.g. heights of 13 place the labels at 0,
			// 13, 26, 39 and 52.
			using (Graphics graphics = FxViewer.GetGraphics(this))
			{
				Size sizeName = Size.Empty;
				Size sizeSerialNumber = Size.Empty;
				Size sizeDateTime = Size.Empty;
				Size sizeDiskCapacity = Size.Empty;
				Size sizeFreeDiskSpace = Size.Empty;
				int y = 0;

				#region Name
				sizeName = graphics.MeasureString(name.Text, name.Font).ToSize();
				name.Location = new Point(0, y);
				y += sizeName.Height;
				#endregion

				#region Serial Number
				serialNumber.Location = new Point(0, y);
				sizeSerialNumber = graphics.MeasureString(serialNumber.Text, serialNumber.Font).ToSize();
				y += sizeSerialNumber.Height;
				#endregion

				#region Date time
				dateTime.Location = new Point(0, y);
				sizeDateTime = graphics.MeasureString(dateTime.Text, dateTime.Font).ToSize();
				y += sizeDateTime.Height;
				#endregion

				#region Disk Capacity
				diskCapacity.Location = new Point(0, y);
				sizeDiskCapacity = graphics.MeasureString(diskCapacity.Text, diskCapacity.Font).ToSize();
				y += sizeDiskCapacity.Height;
				#endregion

				#region Free Disk Space
				freeDiskSpace.Location = new Point(0, y);
				sizeFreeDiskSpace = graphics.MeasureString(freeDiskSpace.Text, freeDiskSpace.Font).ToSize();

				#region Disk State Icon
				// The icon shares the free-space row and starts at x 104, where that label's
				// designer width ends.
				diskState.Location = new Point(104, y);
				#endregion

				#endregion
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.name = new System.Windows.Forms.Label();
			this.serialNumber = new System.Windows.Forms.Label();
			this.dateTime = new System.Windows.Forms.Label();
			this.diskCapacity = new System.Windows.Forms.Label();
			this.freeDiskSpace = new System.Windows.Forms.Label();
			this.diskState = new System.Windows.Forms.PictureBox();
			this.diskFailImages = new System.Windows.Forms.ImageList(this.components);
			this.custodyKeyImages = new System.Windows.Forms.ImageList(this.components);
			this.diskFullImages = new System.Windows.Forms.ImageList(this.components);
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			//
			// name
			//
			this.name.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.name.Location = new System.Drawing.Point(0, 0);
			this.name.Name = "name";
			this.name.Size = new System.Drawing.Size(136, 13);
			this.name.TabIndex = 0;
			this.name.Text = ".";
			//
			// serialNumber
			//
			this.serialNumber.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.serialNumber.Location = new System.Drawing.Point(0, 15);
			this.serialNumber.Name = "serialNumber";
			this.serialNumber.Size = new System.Drawing.Size(128, 12);
			this.serialNumber.TabIndex = 1;
			this.serialNumber.Text = ".";
			//
			// dateTime
			//
			this.dateTime.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.dateTime.Location = new System.Drawing.Point(0, 24);
			this.dateTime.Name = "dateTime";
			this.dateTime.Size = new System.Drawing.Size(128, 16);
			this.dateTime.TabIndex = 2;
			this.dateTime.Text = ".";
			//
			// diskCapacity
			//
			this.diskCapacity.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.diskCapacity.Location = new System.Drawing.Point(0, 36);
			this.diskCapacity.Name = "diskCapacity";
			this.diskCapacity.Size = new System.Drawing.Size(128, 16);
			this.diskCapacity.TabIndex = 3;
			this.diskCapacity.Text = ".";
			//
			// freeDiskSpace
			//
			this.freeDiskSpace.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.freeDiskSpace.ForeColor = System.Drawing.Color.Red;
			this.freeDiskSpace.Location = new System.Drawing.Point(0, 48);
			this.freeDiskSpace.Name = "freeDiskSpace";
			this.freeDiskSpace.Size = new System.Drawing.Size(104, 16);
			this.freeDiskSpace.TabIndex = 4;
			this.freeDiskSpace.Text = ".";
			//
			// diskState
			//
			this.diskState.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.diskState.Location = new System.Drawing.Point(104, 48);
			this.diskState.Name = "diskState";
			this.diskState.Size = new System.Drawing.Size(16, 16);
			this.diskState.TabIndex = 5;
			this.diskState.TabStop = false;
			//
			// diskFailImages
			//
			this.diskFailImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.diskFailImages.ImageSize = new System.Drawing.Size(16, 16);
			this.diskFailImages.TransparentColor = System.Drawing.Color.Transparent;
			//
			// custodyKeyImages
			//
			this.custodyKeyImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.custodyKeyImages.ImageSize = new System.Drawing.Size(16, 16);
			this.custodyKeyImages.TransparentColor = System.Drawing.Color.Transparent;
			//
			// diskFullImages
			//
			this.diskFullImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.diskFullImages.ImageSize = new System.Drawing.Size(16, 16);
			this.diskFullImages.TransparentColor = System.Drawing.Color.Transparent;
			//
			// timer
			//
			this.timer.Interval = 1000;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			this.timer.Enabled = false;
			//
			// VSUnitInfoContentViewer
			//
			this.Controls.Add(this.diskState);
			this.Controls.Add(this.freeDiskSpace);
			this.Controls.Add(this.diskCapacity);
			this.Controls.Add(this.dateTime);
			this.Controls.Add(this.serialNumber);
			this.Controls.Add(this.name);
			this.Name = "VSUnitInfoContentViewer";
			this.Size = new System.Drawing.Size(128, 64);
			this.ResumeLayout(false);

		}
		#endregion

		private void LoadStateImages()
		{
			string imagePath = "\\Images\\";
			string location = AppDomain.CurrentDomain.BaseDirectory;	// Carpeta de los ficheros del programa (bajo Mono, MainModule es mono)
			// The assembly is loaded by file name from the application base directory; a missing
			// file throws out of the constructor.
			Assembly extensibility = Assembly.LoadFile(Path.Combine(location, "Supervisor.VS.Core.dll"));
			using (Bitmap bitmap = new Bitmap(FxFramework.Framework.GetResourceStream(extensibility, "CymeNix.Supervisor.VS.Images", "VSCustodyKeyStateValues.png", imagePath, false)))
			{
				// Each picture is a horizontal strip of square icons, so its height is used as the
				// icon size and AddStrip splits it, e.g. 48×16 gives three 16×16 icons. The clone
				// keeps the strip alive after the using block disposes the bitmap.
				custodyKeyImages.ImageSize = new Size(bitmap.Height, bitmap.Height);
				custodyKeyImages.Images.AddStrip((Image)bitmap.Clone());
			}

			using (Bitmap bitmap = new Bitmap(FxFramework.Framework.GetResourceStream(extensibility, "CymeNix.Supervisor.VS.Images", "VSDiskFailValues.png", imagePath, false)))
			{
				diskFailImages.ImageSize = new Size(bitmap.Height, bitmap.Height);
				diskFailImages.Images.AddStrip((Image)bitmap.Clone());
			}

			using (Bitmap bitmap = new Bitmap(FxFramework.Framework.GetResourceStream(extensibility, "CymeNix.Supervisor.VS.Images", "VSDiskFullValues.png", imagePath, false)))
			{
				diskFullImages.ImageSize = new Size(bitmap.Height, bitmap.Height);
				diskFullImages.Images.AddStrip((Image)bitmap.Clone());
			}

			name.ForeColor = FxViewer.Skin.GetForeColor(FxControlStyles.Edited);
			serialNumber.ForeColor = FxViewer.Skin.GetForeColor(FxControlStyles.Edited);
			dateTime.ForeColor = FxViewer.Skin.GetForeColor(FxControlStyles.Edited);
			diskCapacity.ForeColor = FxViewer.Skin.GetForeColor(FxControlStyles.Edited);
			freeDiskSpace.ForeColor = FxViewer.Skin.GetForeColor(FxControlStyles.Edited);
		}
		#region FxViewer members

		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// A reference comparison; assigning the same object again does nothing, so the
				// timer is not restarted.
				if (this.Value != value)
				{
					// The timer stops first and restarts only for a VSUnitInfo, so any other value
					// leaves the clock frozen.
					timer.Stop();
					base.Value = value;

					VSUnitInfo info = value as VSUnitInfo;
					if (info != null)
					{
						name.Text = info.Unit.Name;
						serialNumber.Text = info.Unit.SerialNum;
						// Integer division truncates, so a capacity of 2500 shows as "2 GB".
						int cap = info.Unit.DiskCapacity / 1000;
						diskCapacity.Text = cap.ToString("G") + " GB";
						freeDiskSpace.Text = info.Unit.DiskFreePercent.ToString("##0.0") + "% " + FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDiskFreePercentLabel").ToLower();
						// The free-space value itself is compared with 0.1, so 0.05 is red and 0.1
						// is not.
						freeDiskSpace.ForeColor = info.Unit.DiskFreePercent < 0.1 ? Color.Red : FxViewer.Skin.GetForeColor(FxControlStyles.Edited);

						if (diskState.Image != null)
							diskState.Image.Dispose();
						// Only one icon is shown, chosen in priority order: failed disk, writing
						// disk, custody-key alarm, empty disk, then the normal icon at index 0.
						if (info.Unit.DiskFail == VSDiskFailValues.Failed)
							diskState.Image = diskFailImages.Images[2];
						else if (info.Unit.DiskFail == VSDiskFailValues.Writing)
							diskState.Image = diskFailImages.Images[1];
						else if (info.Unit.CustodyKeyState == VSCustodyKeyStateValues.SentAlarm)
							diskState.Image = custodyKeyImages.Images[1];
						else if (info.Unit.DiskFull == VSDiskFullValues.Empty)
							diskState.Image = diskFullImages.Images[1];
						else
							diskState.Image = diskFullImages.Images[0];

						// An immediate tick shows the date at once instead of one interval later.
						timer_Tick(timer, EventArgs.Empty);
						timer.Start();
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Runs every 1000 ms while started and reads RemoteDateTime afresh each time, so the label
		/// follows whatever the unit object currently holds.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			VSUnitInfo info = this.Value as VSUnitInfo;
			if (info != null)
				dateTime.Text = info.Unit.RemoteDateTime.ToShortDateString() + " " + info.Unit.RemoteDateTime.ToLongTimeString();

		}
	}//VSUnitInfoContentViewer
}//CymeNix.Supervisor.VS.WinUI
