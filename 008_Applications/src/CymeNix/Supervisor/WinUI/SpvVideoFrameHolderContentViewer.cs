/*
 * Shows the live video of a frame holder value inside a property viewer and passes mouse input on
 * that video back to the holder. Setting Value moves the holder event subscriptions to the new
 * holder, then calls holderValue_VideoStreamChanged. That method detaches from the old stream,
 * attaches to the holder's current stream, and creates a new child viewer control only when the
 * needed control type differs from the current one. Frame images from the stream are set on that
 * control. Mouse down, move, wheel, leave and double click on the control are passed to the
 * holder, and a middle click toggles a capture mode that can only start while the holder allows
 * mouse capture.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Content viewer that shows the video stream of a video frame holder.
	/// </summary>
	public class SpvVideoFrameHolderContentViewer : FxContentViewer
	{
		/// <summary>
		/// Child control that displays the stream; its type comes from the stream's ViewerType, or
		/// PictureBox when that is null, and it is null while there is no stream.
		/// </summary>
		private Control viewerControl = null;

		private System.ComponentModel.IContainer components;

		// Variable use to represent the videostream which the holder
		// holds.
		private ISpvVideoStream videoStream;

		// Variable to know whether the Capture Mouse option is enabled. The user
		// may enable this option to capture mouse actions in this viewer.
		private bool canCaptureMouse;

		/// <summary>
		/// True while the middle-click capture mode is on; mouse moves and wheel turns reach the
		/// holder only then, and it is cleared by another middle click or a CaptureMouse change on
		/// the holder.
		/// </summary>
		private bool dragging;

		public SpvVideoFrameHolderContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The component should never be the tabstop of the PropertiesPane
			this.TabStop = false;
			// Needed so OnDragEnter and OnDragDrop below are raised at all.
			this.AllowDrop = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// With a variable-height attribute the attribute Height wins if it is positive, else the
		/// framework image height is used; otherwise the base rule applies.
		/// </summary>
		public override int MinHeight
		{
			get
			{
				int height = FxViewer.ImageSize.Height;

				// Check if all the space should be used to show the image
				if (PropertyViewer.Property.FxPropertyAttribute.IsHeightVariable)
				{
					if (PropertyViewer.Property.FxPropertyAttribute.Height > 0)
					{
						height = PropertyViewer.Property.FxPropertyAttribute.Height;
					}
				}
				else
				{
					height = base.MinHeight;
				}

				return height; 
			}
		}

		/// <summary>
		/// With a variable-height attribute the width is the attribute Width if positive, else the
		/// child control's aspect ratio applied to the current client height, e.g. a 320x240
		/// control in a 180 pixel high client gives 320*180/240 = 240, truncated by integer
		/// division; with no control the framework image width is kept.
		/// </summary>
		public override int MinWidth
		{
			get
			{
				int width = FxViewer.ImageSize.Width;

				// Check if all the space should be used to show the image
				if (PropertyViewer.Property.FxPropertyAttribute.IsHeightVariable)
				{
					if (PropertyViewer.Property.FxPropertyAttribute.Width > 0)
					{
						width = PropertyViewer.Property.FxPropertyAttribute.Width;
					}
					else if (viewerControl != null)
					{
						width = viewerControl.Width * ClientSize.Height / viewerControl.Height;
					}
				}
				else
				{
					width = base.MinWidth;
				}

				return width; 
			}
		}

		/// <summary>
		/// The same variable-height attribute switches both this style and WidthStyle below.
		/// </summary>
		public override FxHeightStyle HeightStyle
		{
			get
			{
				if (PropertyViewer.Property.FxPropertyAttribute.IsHeightVariable)
				{
					return FxHeightStyle.Variable;
				}
				else
				{
					return base.HeightStyle;
				}
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				if (PropertyViewer.Property.FxPropertyAttribute.IsHeightVariable)
				{
					return FxWidthStyle.Win;
				}
				else
				{
					return base.WidthStyle;
				}
			}
		}

		public override object Value
		{
			get
			{
				return base.Value;
			}

			set
			{
				// The old holder is unhooked before base.Value replaces it, so it stops calling
				// back into this viewer.
				SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;
				if (holderValue != null)
				{
					holderValue.VideoStreamChanged -= new EventHandler(holderValue_VideoStreamChanged);
					holderValue.CaptureMouseChanged -= new EventHandler(holderValue_CaptureMouseChanged);
					holderValue.CursorChanged -= new EventHandler(holderValue_CursorChanged);
				}

				base.Value = value;

				holderValue = this.Value as SpvVideoFrameHolder;
				if (holderValue != null)
				{
					// Need to assign the capturemouse value before subscribing for holder events (to not check it every time)
					canCaptureMouse = holderValue.CaptureMouse;

					holderValue.VideoStreamChanged += new EventHandler(holderValue_VideoStreamChanged);
					holderValue.CaptureMouseChanged += new EventHandler(holderValue_CaptureMouseChanged);
					holderValue.CursorChanged += new EventHandler(holderValue_CursorChanged);
				}

				// Called with null arguments even when the new value is not a holder; in that case
				// the stream is released and the child control is disposed.
				holderValue_VideoStreamChanged(null, null);
			}
		}
		
		/// <summary>
		/// Also subscribed to the stream's own VideoStreamChanged, so it reruns both when the
		/// holder swaps streams and when the current stream reports a change.
		/// </summary>
		private void holderValue_VideoStreamChanged(object sender, System.EventArgs e)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvVideoFrameHolderContentViewer " + GetHashCode() + ": holderValue_VideoStreamChanged");

			// Check if we have to dispose the view
			Type viewerControlType = null;
			// The old stream is always detached first, and RemoveViewer is given both the control
			// and this viewer.
			if (this.videoStream != null)
			{
				this.videoStream.NewFrame -= new SpvNewFrameEventHandler(videoStream_NewFrame);
				this.videoStream.VideoStreamChanged -= new EventHandler(holderValue_VideoStreamChanged);
				this.videoStream.RemoveViewer(viewerControl, this);
			}
			this.videoStream = null;

			SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;
			if (holderValue != null)
			{
				this.videoStream = holderValue.VideoStream;
			}

			if (this.videoStream != null)
			{
				this.videoStream.NewFrame += new SpvNewFrameEventHandler(videoStream_NewFrame);
				this.videoStream.VideoStreamChanged += new EventHandler(holderValue_VideoStreamChanged);
				// viewerControlType stays null when there is no stream, which makes the check
				// below drop the child control.
				viewerControlType = this.videoStream.ViewerType;
				if (viewerControlType == null)
				{
					viewerControlType = typeof(PictureBox);
				}
			}

			// A new control is made only when none exists but one is needed, one exists but none
			// is needed, or the needed type differs; a matching type keeps the existing control
			// and its subscriptions.
			if ((viewerControl == null && viewerControlType != null) ||
				(viewerControl != null && viewerControlType == null) ||
				(viewerControl != null && viewerControlType != null && viewerControl.GetType() != viewerControlType))
			{
				Control oldViewerControl = this.viewerControl;

				viewerControl = null;

				if (viewerControlType != null)
				{
					// The control type must have a parameterless constructor for
					// Activator.CreateInstance.
					viewerControl = (Control) Activator.CreateInstance(viewerControlType);
					this.viewerControl.MouseMove += new MouseEventHandler(viewerControl_MouseMove);
					this.viewerControl.MouseDown += new MouseEventHandler(viewerControl_MouseDown);
					this.viewerControl.DoubleClick += new EventHandler(viewerControl_DoubleClick);
					this.viewerControl.MouseLeave += new EventHandler(viewerControl_MouseLeave);
					this.viewerControl.MouseWheel += new MouseEventHandler(viewerControl_MouseWheel);
				
					// Failures while adding the control, initializing an ActiveX host or sizing it
					// are only traced; the new control stays assigned.
					try
					{
						Controls.Add(viewerControl);
						AxHost activeXView = this.viewerControl as AxHost;
						if (activeXView != null)
						{
							activeXView.BeginInit();
							activeXView.EndInit();
						}

						ChangeResolution(this.videoStream.Resolution);
					}
					catch (Exception e2)
					{
						Trace.WriteLine("Error loading activex, message: " + e2.Message);
						Trace.WriteLine("Error loading activex, stack: " + e2.StackTrace);
					}
				}

				// The old control is unhooked and disposed only after its replacement exists.
				if (oldViewerControl != null)
				{
					oldViewerControl.MouseMove -= new MouseEventHandler(viewerControl_MouseMove);
					oldViewerControl.MouseDown -= new MouseEventHandler(viewerControl_MouseDown);
					oldViewerControl.DoubleClick -= new EventHandler(viewerControl_DoubleClick);
					oldViewerControl.MouseLeave -= new EventHandler(viewerControl_MouseLeave);
					oldViewerControl.MouseWheel -= new MouseEventHandler(viewerControl_MouseWheel);
					oldViewerControl.Dispose();
					oldViewerControl = null;
				}
			}

			if (this.videoStream != null)
			{
				if (this.videoStream != null)
				{
					ChangeResolution(this.videoStream.Resolution);
				}
				// The resolution is applied before the control is handed to the stream with
				// AddViewer.
				this.videoStream.AddViewer(viewerControl);
			}
		}

		/// <summary>
		/// A non-empty resolution gives a fixed-size control centred in this viewer's Bounds, e.g.
		/// bounds 640x480 and resolution 320x240 give the rectangle (160, 120, 320, 240); an empty
		/// resolution docks it to fill. viewerControl must not be null here.
		/// </summary>
		private void ChangeResolution(Size resolution)
		{
			if (resolution != Size.Empty)
			{
				viewerControl.Dock = DockStyle.None;
				viewerControl.Bounds = new Rectangle(Bounds.Width / 2 - resolution.Width / 2, Bounds.Height / 2 - resolution.Height / 2, resolution.Width, resolution.Height);
			}
			else
			{
				viewerControl.Dock = DockStyle.Fill;
			}
		}

		private void videoStream_NewFrame(object sender, SpvNewFrameEventArgs args)
		{
			// Frames without an image are skipped, so the last image shown stays on screen.
			if (args.Frame.Image != null)
			{
				((PictureBox)viewerControl).Image = args.Frame.Image;
			}
		}

		/// <summary>
		/// Drag and drop interface GUI things
		/// </summary>
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			// Every drag entering this viewer is accepted as a move, whatever data it carries.
			drgevent.Effect = DragDropEffects.Move;
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			// Only FxPropertyOption data is handled: the option's node supplies a drag object that
			// the holder applies through ChangeObjectByDrop.
			if (drgevent.Data.GetDataPresent(typeof(FxPropertyOption)))
			{
				// Get the dragged object, it should be an FxPropertyOption
				FxPropertyOption selectedOption = drgevent.Data.GetData(typeof(FxPropertyOption)) as FxPropertyOption;
				
				IFxNode node = selectedOption.Value as IFxNode;
				object change = node.GetDragObject();

				SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;
				if (change != null && holderValue != null)
				{
					holderValue.ChangeObjectByDrop(change);
				}
			}
			
			// Call the base onDragDrop
			base.OnDragDrop(drgevent);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// Call the base onDragOver
			base.OnDragOver(drgevent);
		}

		/// <summary>
		/// Keeps canCaptureMouse in step with the holder; any change of the setting ends an active
		/// capture mode, restores the default cursor and sends the pointer-out signal.
		/// </summary>
		private void holderValue_CaptureMouseChanged(object sender, System.EventArgs e)
		{
			SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;
			// Store the capturemouse property
			if (holderValue != null)
			{
				canCaptureMouse = holderValue.CaptureMouse;

				if (dragging)
				{
					viewerControl.Cursor = this.Cursor = Cursors.Default;
					dragging = false;
					MouseisOut();
				}
			}
		}

		/// <summary>
		/// In capture mode each move is passed to the holder and its cursor is copied onto this
		/// viewer, while the child control shows the No cursor whenever the holder's cursor is not
		/// the default.
		/// </summary>
		private void viewerControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (dragging)
			{
				SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;				
				if (holderValue != null)
				{
					holderValue.FireCaptureMouseMoved(e);
					viewerControl.Cursor = this.Cursor = holderValue.Cursor;
					if (holderValue.Cursor != Cursors.Default)
					{ 
						viewerControl.Cursor = Cursors.No;
					}
				}
			}
		}

		private void viewerControl_MouseDown(object sender, MouseEventArgs e)
		{
			// A middle click toggles capture mode; starting it replays the click as a move so the
			// holder gets the position and the cursor is updated at once.
			if (e.Button == MouseButtons.Middle)
			{
				if (dragging)
				{
					viewerControl.Cursor = this.Cursor = Cursors.Default;
					dragging = false;
					MouseisOut();
				}
				else if (canCaptureMouse)
				{
					dragging = true;

					viewerControl_MouseMove(this, e);
				}
			}
			else if (e.Button == MouseButtons.Left)
			{
				SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;				
				if (holderValue != null)
				{
					holderValue.FireMouseDown(e);
				}
			}

			// Every button, including middle clicks used for capture, is also raised as this
			// viewer's own MouseDown.
			this.OnMouseDown(e);
		}
		
		private void holderValue_CursorChanged(object sender, System.EventArgs e)
		{
			// Store the cursor, and change the shape when the
			// normal cursor changes
			if (dragging)
			{
				SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;
				if (holderValue != null)
				{
					viewerControl.Cursor = this.Cursor = holderValue.Cursor;
					if (holderValue.Cursor != Cursors.Default)
					{ 
						viewerControl.Cursor = Cursors.No;
					}
				}
			}
		}

		/// <summary>
		/// Leaving either this viewer or the child control sends the pointer-out signal, but
		/// capture mode itself stays on.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			if (dragging)
			{
				MouseisOut();
			}
			base.OnMouseLeave (e);
		}

		private void viewerControl_MouseLeave(object sender, System.EventArgs e)
		{
			if (dragging)
			{
				MouseisOut();
			}
		}

		private void viewerControl_MouseWheel(object sender, MouseEventArgs e)
		{
			// Wheel turns reach the holder only in capture mode.
			if (dragging)
			{
				SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;				
				if (holderValue != null)
				{
					holderValue.FireMouseWheelChanged(e);
				}
			}
		}

		/// <summary>
		/// Signals the holder that the pointer has left by sending a move with no button and
		/// position 0,0.
		/// </summary>
		private void MouseisOut()
		{
			SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;				
			if (holderValue != null)
			{
				holderValue.FireCaptureMouseMoved(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			}
		}

		private void viewerControl_DoubleClick(object sender, System.EventArgs e)
		{
			// Double clicks are passed on whether or not capture mode is on.
			SpvVideoFrameHolder holderValue = this.Value as SpvVideoFrameHolder;
			if (holderValue != null)
			{
				holderValue.FireMouseDoubleClicked();
			}
		}
	}
}
