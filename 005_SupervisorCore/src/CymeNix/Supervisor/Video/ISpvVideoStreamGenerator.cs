using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Generic interface for video stream generator
	/// </summary>
	public interface ISpvVideoStreamGenerator
	{
		ISpvVideoStream GetVideoStream();
		/// <summary>
		/// This is an asynchronous pair: pass the IAsyncResult from Begin to EndGetVideoStream to
		/// get the stream.
		/// </summary>
		IAsyncResult BeginGetVideoStream( AsyncCallback callback, object asyncState );
		ISpvVideoStream EndGetVideoStream(IAsyncResult asyncResult);
	}
}
