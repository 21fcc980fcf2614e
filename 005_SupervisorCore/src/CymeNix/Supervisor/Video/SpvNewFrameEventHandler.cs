using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Delegate for new frame event
	/// </summary>
	[Serializable]
	public delegate void SpvNewFrameEventHandler(object sender, SpvNewFrameEventArgs args);
}
