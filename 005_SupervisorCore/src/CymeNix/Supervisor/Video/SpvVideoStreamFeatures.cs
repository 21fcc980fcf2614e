using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Generic features which may be implemented by IAvVideoStreams
	/// </summary>
	[Flags]
	public enum SpvVideoStreamFeatures
	{
		CanSeek			= 0x0002,
		CanChangeSpeed	= 0x0004,
		CanChangeResolution = 0x0008,
		CanChangeImageValues = 0x0010,
		CanRecordLiveVideoLocally = 0x0020,
		CanRecordRecordedVideoLocally = 0x0040,
		CanTakePhoto = 0x0080,
		CanSeekFromNoVideo = 0x0100,
		/// <summary>
		/// Backward, FastBackward, Forward and FastForward all equal CanChangeSpeed, so a flag test
		/// cannot tell them apart.
		/// </summary>
		None = 0,
		// con imagen: se busca en ella, se calibra, se fotografía y se graba en local (a velocidad 4, como el vídeo en directo)
		Video = CanSeek | CanChangeImageValues | CanTakePhoto | CanRecordLiveVideoLocally,
		Events = CanSeekFromNoVideo,
		Backward = CanChangeSpeed,
		FastBackward = CanChangeSpeed,
		Forward = CanChangeSpeed,
		FastForward = CanChangeSpeed
	}
}
