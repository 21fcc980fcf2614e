using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Delegate for Vav delete change
	/// </summary>
	public delegate void SpvObjectByDropChangedEventHandler(object sender, SpvObjectByDropChangedEventArgs e);
}
