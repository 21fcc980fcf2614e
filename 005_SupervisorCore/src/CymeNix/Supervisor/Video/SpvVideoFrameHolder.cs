using System;
using System.Windows.Forms;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Holds the video stream shown in a cell of a video grid. Its viewer (SpvVideoFrameHolderContentViewer)
	/// shows the stream and hands the mouse and drag and drop actions on to the holder, that raises them
	/// for the controls (domes, grids) that listen to it.
	/// </summary>
	public class SpvVideoFrameHolder
	{
		#region Events
		public event EventHandler VideoStreamChanged;
		public event EventHandler CaptureMouseChanged;
		public event EventHandler CursorChanged;
		public event SpvObjectByDropChangedEventHandler ObjectByDropChanged;
		public event EventHandler MouseDoubleClicked;
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler CaptureMouseMoved;
		public event MouseEventHandler MouseWheelChanged;
		#endregion

		#region Properties
		private ISpvVideoStream videoStream = null;
		/// <summary>
		/// Video stream shown by the holder
		/// </summary>
		public ISpvVideoStream VideoStream
		{
			get { return this.videoStream; }
			set
			{
				// The event is raised only on a real change. Assigning the same stream reference
				// again does nothing.
				if (this.videoStream != value)
				{
					this.videoStream = value;
					if (this.VideoStreamChanged != null)
					{
						this.VideoStreamChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// This flag is only stored and announced here. FireCaptureMouseMoved does not check it.
		/// </summary>
		private bool captureMouse = false;
		/// <summary>
		/// True when the mouse movements over the video must be handed on (CaptureMouseMoved)
		/// </summary>
		public bool CaptureMouse
		{
			get { return this.captureMouse; }
			set
			{
				if (this.captureMouse != value)
				{
					this.captureMouse = value;
					if (this.CaptureMouseChanged != null)
					{
						this.CaptureMouseChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		private Cursor cursor = Cursors.Default;
		/// <summary>
		/// Cursor shown over the video
		/// </summary>
		public Cursor Cursor
		{
			get { return this.cursor; }
			set
			{
				if (this.cursor != value)
				{
					this.cursor = value;
					if (this.CursorChanged != null)
					{
						this.CursorChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// An object (camera, tour...) has been dropped on the holder
		/// </summary>
		public void ChangeObjectByDrop(object obj)
		{
			// With no subscriber the drop is ignored.
			if (this.ObjectByDropChanged != null)
			{
				this.ObjectByDropChanged(this, new SpvObjectByDropChangedEventArgs(obj));
			}
		}

		public void FireMouseDoubleClicked()
		{
			if (this.MouseDoubleClicked != null)
			{
				this.MouseDoubleClicked(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The MouseEventArgs are passed on unchanged, with this holder as the sender.
		/// </summary>
		public void FireMouseDown(MouseEventArgs e)
		{
			if (this.MouseDown != null)
			{
				this.MouseDown(this, e);
			}
		}

		public void FireCaptureMouseMoved(MouseEventArgs e)
		{
			if (this.CaptureMouseMoved != null)
			{
				this.CaptureMouseMoved(this, e);
			}
		}

		public void FireMouseWheelChanged(MouseEventArgs e)
		{
			if (this.MouseWheelChanged != null)
			{
				this.MouseWheelChanged(this, e);
			}
		}
		#endregion
	}
}
