using System;
using System.Drawing;
using CymeNix.Framework;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Generic interface for video streams
	/// </summary>
	public interface ISpvVideoStream
	{
		// commands
		void AddViewer( object viewer );
		void RemoveViewer( object viewer, object sender );
		void Seek( double position );
		void NextEvent();
		void PreviousEvent();
		void StartEvent();
		void AlarmEvent();
		void GotoTimeStamp(long timeStamp, bool preserverTS, bool setSeqTypeToAll);

		/// <summary>
		/// Change Brightness, Contrast and saturation
		/// </summary>
		/// <param name="brightness"></param>
		/// <param name="contrast"></param>
		/// <param name="saturation"></param>
		void ChangeVideoCalibration(int brightness, int contrast, int saturation);

		/// <summary>
		/// Starts recording video to file
		/// </summary>
		/// <param name="filename"></param>
		void StartRecordToFile(string filename);

		/// <summary>
		/// Stops recording video to file
		/// </summary>
		void StopRecordToFile();

		/// <summary>
		/// Gets photo of the frame currently in video.
		/// </summary>
		/// <returns></returns>
		Image GetPhoto();

		/// <summary>
		/// goes to spacified video sequence (from VMd file)
		/// </summary>
		/// <param name="timeStamp">Time stamp of video sequence</param>
		/// <param name="date">Date of event</param>
		/// <param name="newTimeStamp">out The new requested time stamp</param>
		/// <returns></returns>
		DateTime GotoVmdSequence(long timeStamp, DateTime date, ref long newTimeStamp);

		// properties
		FxReference Camera {get; }
		Type ViewerType {get; }
		/// <summary>
		/// Features is read-only here; VideoStreamFeaturesChanged is the event named for changes to
		/// it.
		/// </summary>
		SpvVideoStreamFeatures Features {get; }
		DateTime DateAndTime { get; set; }
		DateTime CurrentFrameDate { get; }
		/// <summary>
		/// Positions are doubles. CurrentPosition has no setter, so move playback with Seek.
		/// </summary>
		double StartPosition { get; set;}
		double EndPosition { get; set;}
		double CurrentPosition { get; }
		int Speed {get; set;}
		SpvRecordedVideoType EventType { get; }
		/// <summary>
		/// This is a string, not a number, so parse it before doing arithmetic with the rate.
		/// </summary>
		string ImagesPerSecond {get; }
		DateTime EventStartTime {get; }
		DateTime EventEndTime {get; }
		DateTime AlarmStartTime {get; }
		Size Resolution {get; set;}
		Size CompressionResolution {get; set;}
		/// <summary>
		/// ChangeVideoCalibration sets all three of these values in one call.
		/// </summary>
		int Brightness {get; set;}
		int Contrast {get; set;}
		int Saturation {get; set;}
		bool IsRecording {get; }
		bool IsRequestingVideo {get; }
		string SessionId {get; set; }  // used with Game gateway
		
		// events
		event SpvNewFrameEventHandler NewFrame;
		event EventHandler VideoStreamChanged;
		event EventHandler VideoCalibrationChanged;
		event EventHandler VideoStreamFeaturesChanged;
		event EventHandler SpeedChanged;
		event SpvCameraChangedEventHandler CameraChanged;
		event EventHandler LastDayFrame;
	}
}
