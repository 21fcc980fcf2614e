/*
 * Displays a video frame's image in a picture box that fills the viewer and stretches the image to
 * fit. Setting Value moves the ImageChanged subscription from the previous SpvVideoFrame to the
 * new one. Each change event then copies the sender's Image into the picture box, which only that
 * event updates. Clicking the picture moves focus to the parent control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Video;
using System.Drawing.Printing;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Summary description for SpvVideoFrameContentViewer.
	/// </summary>
	public class SpvVideoFrameContentViewer : FxContentViewer
	{
		
		#region Attributes
		
		private System.Windows.Forms.PictureBox pictureFrame;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		#endregion

		#region Constructors
		
		public SpvVideoFrameContentViewer()
			: base()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		#endregion
			
		#region Windows controls design

		protected override void Dispose( bool disposing ) {
			if( disposing ) if(components != null) components.Dispose();
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.pictureFrame = new PictureBox();
			this.SuspendLayout();

			this.pictureFrame.Dock = DockStyle.Fill;
			this.pictureFrame.TabIndex = 0;
			this.pictureFrame.Location = new System.Drawing.Point(0, 0);
			this.pictureFrame.Name = "pictureFrame";
			this.pictureFrame.Size = new System.Drawing.Size(150, 150);
			this.pictureFrame.SizeMode = PictureBoxSizeMode.StretchImage;
			this.pictureFrame.TabStop = false;
			this.pictureFrame.Click += new EventHandler(this.pictureFrame_Click);

			this.Controls.Add(this.pictureFrame);

			this.Name = "SpvVideoFrameContentViewer";

			this.ResumeLayout(false);
		}

		#endregion

		#region Accessing properties

		public override object Value 
		{
			get 
			{
				return base.Value;
			}
			set 
			{
				SpvVideoFrame frame = (SpvVideoFrame) base.Value as SpvVideoFrame;
				if (frame != null) {
					if (frame != null) frame.ImageChanged -= new EventHandler (frame_ImageChanged);
				}
				// A value that is not a SpvVideoFrame is stored as null, and no event is hooked
				// for it.
				frame = value as SpvVideoFrame;
				base.Value = frame;
				if (frame != null) {
					// The frame's current image is not copied here, so it appears only after the
					// frame raises ImageChanged.
					frame.ImageChanged += new EventHandler (frame_ImageChanged);
				}

			}
		}

		#endregion

		#region Frame events

		private void frame_ImageChanged(object sender, EventArgs e) {
			SpvVideoFrame frame = (SpvVideoFrame) sender;
			this.pictureFrame.Image = frame.Image;
		}

		private void pictureFrame_Click(object sender, EventArgs e) {
			this.Parent.Focus();
		}

		#endregion

		#region Control limits

		/// <summary>
		/// A fixed minimum of 320 by 240, not taken from any property attribute.
		/// </summary>
		public override int MinHeight { get { return 240; } }
		public override int MinWidth { get { return 320; } }

		#endregion

	}
}
