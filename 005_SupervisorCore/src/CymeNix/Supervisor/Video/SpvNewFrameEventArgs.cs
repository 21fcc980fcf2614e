using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Arguments of the new frame event: the frame that the video stream has just received
	/// </summary>
	[Serializable]
	public class SpvNewFrameEventArgs : EventArgs
	{
		/// <summary>
		/// Set only by the constructor, and there is no setter, so the frame reference stays fixed
		/// for the life of the args.
		/// </summary>
		private ISpvVideoFrame frame;

		public SpvNewFrameEventArgs(ISpvVideoFrame frame)
		{
			this.frame = frame;
		}

		/// <summary>
		/// The new frame
		/// </summary>
		public ISpvVideoFrame Frame
		{
			get { return this.frame; }
		}
	}
}
