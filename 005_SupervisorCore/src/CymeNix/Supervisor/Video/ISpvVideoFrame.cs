using System.Drawing;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Interface that holds video frame and object in motion delimiters
	/// </summary>
	public interface ISpvVideoFrame
	{
		/// <summary>
		/// OOBData and Image together make up one frame as the summary describes.
		/// </summary>
		SpvOOBData OOBData { get; }
		
		Image Image { get; }
	}
}
