// Stand-in for the VideoViewer ActiveX control's interface (_VideoViewer, CLSID {1030f50e-bf4f-4aa6-b578-9c5a59854fe7}).
// The control itself is outside code that cannot be had: this plain interface holds just the members that
// AxVideoViewer (006_Core/src/VisualServer/Core/VSViewer.cs) calls, with the types that AxVideoViewer gives them.
using System;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// Interfaz del control ActiveX VideoViewer (sustituto: solo los miembros que llama AxVideoViewer).
	/// </summary>
	public interface _VideoViewer
	{
		short ProcessVideoFile(string path, string input_filename, string output_filename, int period);
		string GetVersion();
		object SetUnitName(string unit_name);
		short PlayLive(string host, short port, string camera);
		short SetVideoResolution(int width, int height);
		short StopPlayer();
		object SetBrightness(short newval);
		object SetContrast(short newval);
		object SetColor(short newval);
		short SetCameraName(string name);
		short GetBrightness();
		short GetContrast();
		short GetColor();
		short getReceivingStatus();
		string SnapShot();
		object StartRecording();
		object StopRecording();
		short GetRecording();
		string GetCurrentEventType();
		object GetEventStartTss();
		object GetAlarmStartTss();
		object GetEventEndTss();
		string GetFormattedEventStartHour();
		string GetFormattedEventEndHour();
		short WasPrematureEndOfSequence();
		int GetStartOffset();
		int GetEndOffset();
		int GetLiveOffset();
		int GetPeriod();
		object GetCurrentKeyframeTss();
		object GetCurrentTss();
		object GetTss(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute);
		short PlayRecordedTss(string host, short port, string type, short camera, short year, short month, short day, object tss, short speed, short range_start, short range_end, short key_frames_only);
		short PlayRecordedTss_AllFrames(string host, short port, string type, short camera, short year, short month, short day, object tss, short speed, short range_start, short range_end, short key_frames_only);
		short IsPlaying();
		object GetSkipFwdTss(string host, short port, string type, short camera, short year, short month, short day, object tss);
		object GetSkipBackTss(string host, short port, string type, short camera, short year, short month, short day, object tss);
		object GetKeyFrameTss(string host, short port, string type, short camera, short year, short month, short day, object tss);
		object GetNextEventTssFromDate(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute, short second);
		object GetNextEventTss(string host, short port, string type, short camera, short year, short month, short day, object tss);
		object GetPrevEventTssFromDate(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute, short second);
		object GetPrevEventTss(string host, short port, string type, short camera, short year, short month, short day, object tss);
		short SetSessionId(string session_id);
		short SetHTTPPort(short port);
		object StartRecordingToFile(string filename);
		object GetNearestTss(string host, short port, string type, short camera, short year, short month, short day, object tss);
		byte[] CaptureImage();
		int SetBlueScreen();
		object GetPOSTss();
		string GetPOStransactions();
		string GetPOSFormattedTime(object tss);
	}
}
