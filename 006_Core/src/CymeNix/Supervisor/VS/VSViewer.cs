/*
 * Hosts an ActiveX video viewer control on a Windows Forms surface and exposes its methods as
 * typed C# calls. AttachInterfaces stores the control's interface in ocx. Every wrapper method
 * checks that field and throws InvalidActiveXStateException while it is null; otherwise it
 * forwards its arguments unchanged and casts the result. WndProc turns raw mouse button messages
 * into OnMouseDown and OnDoubleClick events, and the Cursor property decides through changeCursor
 * whether WM_SETCURSOR reaches the base window procedure. Callers must therefore wait until the
 * interface is attached before invoking any wrapper method.
 */
using System;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// The class identifier in this attribute and the string passed to the base constructor are the
	/// same value.
	/// </summary>
	[System.Windows.Forms.AxHost.ClsidAttribute("{1030f50e-bf4f-4aa6-b578-9c5a59854fe7}")] 
	[System.ComponentModel.DesignTimeVisible(true)]	
	public class AxVideoViewer : VideoViewer
	{
		/// <summary>
		/// These are the standard Win32 message codes for left, right and middle button presses, a
		/// left double-click and cursor-setting requests, and they are matched against m.Msg in
		/// WndProc.
		/// </summary>
		private const int WM_LBUTTONDOWN       = 0x0201;
        private const int WM_LBUTTONDBLCLK     = 0x0203;
        private const int WM_RBUTTONDOWN       = 0x0204;
        private const int WM_MBUTTONDOWN       = 0x0207;
        private const int WM_SETCURSOR         = 0x20;
		/// <summary>
		/// This flag starts true, so WM_SETCURSOR is passed on; it is false only while the last
		/// cursor assigned through Cursor was Cursors.No.
		/// </summary>
		private bool changeCursor = true;
		
		/// <summary>
		/// Keeps the low 16 bits of a mouse message's lParam, which hold the x coordinate; the mask
		/// gives 0..65535, so 0x00320064 yields 0x64 = 100.
		/// </summary>
		internal static  int LowOrder(int param)
		{
			return (int)((int)param & (int)0xFFFF);
		}

		/// <summary>
		/// Shifts out the low word to leave the y coordinate, so 0x00320064 gives 0x32 = 50; the
		/// shift is arithmetic, so a set top bit gives a negative result.
		/// </summary>
		internal static  int HighOrder(int param)
		{
			return ((int)param >> (int)16);
		}

		/// <summary>
		/// Button presses are reported through OnMouseDown and double-clicks through OnDoubleClick,
		/// both before the message reaches the base procedure; WM_SETCURSOR is the only message
		/// that can be withheld from the base.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			bool send = true;

			switch(m.Msg)
			{
				// While changeCursor is false, the default processing of this message is skipped.
				case WM_SETCURSOR:
					send = changeCursor;
					break;

				case WM_LBUTTONDOWN:
				case WM_RBUTTONDOWN:
				case WM_MBUTTONDOWN:
					// The button is chosen from the message code: left, then right, otherwise
					// middle. The event reports a click count of 1 and a wheel delta of 0, and x
					// and y are unpacked from lParam.
					this.OnMouseDown(new System.Windows.Forms.MouseEventArgs((m.Msg == WM_LBUTTONDOWN) ? System.Windows.Forms.MouseButtons.Left :(m.Msg == WM_RBUTTONDOWN) ? System.Windows.Forms.MouseButtons.Right : System.Windows.Forms.MouseButtons.Middle,1, LowOrder(m.LParam.ToInt32()), HighOrder(m.LParam.ToInt32()), 0 ));
					break;

				// Raises OnDoubleClick with empty arguments and no coordinates; the message still
				// goes on to the base procedure.
				case WM_LBUTTONDBLCLK: 		 
					this.OnDoubleClick(System.EventArgs.Empty);
					break;

				default:
			        break;
			}               

			// send stays true for every message except WM_SETCURSOR while changeCursor is false.
			if(send)
			   base.WndProc(ref m);
		}


		/// <summary>
		/// The getter returns the base cursor unchanged; only the setter adds the Cursors.No rule.
		/// </summary>
		public override System.Windows.Forms.Cursor Cursor
		{
			get
			{
                return base.Cursor;				
			}
			set
			{
				// Assigning Cursors.No leaves the base cursor as it was and stops WM_SETCURSOR
				// forwarding. Any other cursor turns forwarding back on and replaces the base
				// cursor only if it differs.
				changeCursor = value != System.Windows.Forms.Cursors.No;
				if(base.Cursor!=value && changeCursor)
					base.Cursor = value;
			}
		}

		/// <summary>
		/// No state is set here; ocx stays null until AttachInterfaces runs.
		/// </summary>
		public AxVideoViewer() : base ("1030f50e-bf4f-4aa6-b578-9c5a59854fe7")  
		{
		}

		/// <summary>
		/// Forwards the path, the input and output file names and the period to the control and
		/// returns its short result; none of them is checked here.
		/// </summary>
		virtual public short ProcessVideoFile(string path, string input_filename, string output_filename, int period) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ProcessVideoFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.ProcessVideoFile(path, input_filename, output_filename, period);
            return ret;
        }
    	/// <summary>
    	/// The result is cast to string, so a null from the control comes back as null.
    	/// </summary>
    	virtual public string GetVersion() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetVersion", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.GetVersion();
            return ret;
        }
    	/// <summary>
    	/// The control's result is returned as an untyped object, without conversion.
    	/// </summary>
    	virtual public object SetUnitName(string unit_name) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetUnitName", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.SetUnitName(unit_name);
            return ret;
        }
    	/// <summary>
    	/// port is a short, so only values up to 32767 can be passed as positive numbers; host and
    	/// camera are forwarded unchanged.
    	/// </summary>
    	virtual public short PlayLive(string host, short port, string camera) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PlayLive", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.PlayLive(host, port, camera);
            return ret;
        }
    	/// <summary>
    	/// Width and height go to the control as given, with no range check here.
    	/// </summary>
    	virtual public short SetVideoResolution(int width, int height) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetVideoResolution", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.SetVideoResolution(width, height);
            return ret;
        }
    	/// <summary>
    	/// Like every wrapper, this throws if called before the interface is attached, whatever the
    	/// control's playing state.
    	/// </summary>
    	virtual public short StopPlayer() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopPlayer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.StopPlayer();
            return ret;
        }
    	/// <summary>
    	/// SetBrightness, SetContrast and SetColor each take a short and return whatever object the
    	/// control yields, while their Get counterparts return a short.
    	/// </summary>
    	virtual public object SetBrightness(short newval) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetBrightness", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.SetBrightness(newval);
            return ret;
        }
    	virtual public object SetContrast(short newval) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetContrast", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.SetContrast(newval);
            return ret;
        }
    	virtual public object SetColor(short newval) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.SetColor(newval);
            return ret;
        }
    	/// <summary>
    	/// Unlike the three setters above, this returns a short rather than an object.
    	/// </summary>
    	virtual public short SetCameraName(string name) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetCameraName", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.SetCameraName(name);
            return ret;
        }
    	virtual public short GetBrightness() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBrightness", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.GetBrightness();
            return ret;
        }
    	virtual public short GetContrast() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetContrast", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.GetContrast();
            return ret;
        }
    	virtual public short GetColor() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.GetColor();
            return ret;
        }
    	/// <summary>
    	/// The lower-case name matches the interface method it calls on ocx.
    	/// </summary>
    	virtual public short getReceivingStatus() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("getReceivingStatus", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.getReceivingStatus();
            return ret;
        }
    	/// <summary>
    	/// The control's string is returned unchanged; the wrapper itself writes nothing.
    	/// </summary>
    	virtual public string SnapShot() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SnapShot", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.SnapShot();
            return ret;
        }
    	/// <summary>
    	/// StartRecording and StopRecording return untyped objects, while GetRecording reports a
    	/// short. The class keeps no recording flag of its own, so the control is the only source
    	/// of that state.
    	/// </summary>
    	virtual public object StartRecording() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartRecording", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.StartRecording();
            return ret;
        }
    	virtual public object StopRecording() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopRecording", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.StopRecording();
            return ret;
        }
    	virtual public short GetRecording() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetRecording", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.GetRecording();
            return ret;
        }
    	/// <summary>
    	/// These event getters cache nothing, so each call queries the control again.
    	/// </summary>
    	virtual public string GetCurrentEventType() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCurrentEventType", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.GetCurrentEventType();
            return ret;
        }
    	/// <summary>
    	/// The tss values from these getters are opaque objects to this class and can be handed
    	/// back unchanged to the methods that take a tss argument.
    	/// </summary>
    	virtual public object GetEventStartTss() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetEventStartTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetEventStartTss();
            return ret;
        }
    	virtual public object GetAlarmStartTss() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetAlarmStartTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetAlarmStartTss();
            return ret;
        }
    	virtual public object GetEventEndTss() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetEventEndTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetEventEndTss();
            return ret;
        }
    	/// <summary>
    	/// The formatted hours are strings built by the control, not by this class.
    	/// </summary>
    	virtual public string GetFormattedEventStartHour() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetFormattedEventStartHour", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.GetFormattedEventStartHour();
            return ret;
        }
    	virtual public string GetFormattedEventEndHour() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetFormattedEventEndHour", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.GetFormattedEventEndHour();
            return ret;
        }
    	/// <summary>
    	/// A short flag comes straight from the control, with no conversion to bool.
    	/// </summary>
    	virtual public short WasPrematureEndOfSequence() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WasPrematureEndOfSequence", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.WasPrematureEndOfSequence();
            return ret;
        }
    	/// <summary>
    	/// The offset and period getters return int values straight from the control.
    	/// </summary>
    	virtual public int GetStartOffset() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetStartOffset", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            int ret = (int)ocx.GetStartOffset();
            return ret;
        }
    	virtual public int GetEndOffset() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetEndOffset", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            int ret = (int)ocx.GetEndOffset();
            return ret;
        }
    	virtual public int GetLiveOffset() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetLiveOffset", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            int ret = (int)ocx.GetLiveOffset();
            return ret;
        }

    	virtual public int GetPeriod() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPeriod", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            int ret = (int)ocx.GetPeriod();
            return ret;
        }


    	/// <summary>
    	/// Both methods return the control's current tss values as untyped objects.
    	/// </summary>
    	virtual public object GetCurrentKeyframeTss() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCurrentKeyframeTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetCurrentKeyframeTss();
            return ret;
        }
    	virtual public object GetCurrentTss() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCurrentTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetCurrentTss();
            return ret;
        }
    	/// <summary>
    	/// All nine arguments are forwarded in the same order, with the date split into separate
    	/// short parts down to the minute; the result is an untyped object.
    	/// </summary>
    	virtual public object GetTss(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetTss(host, port, type, camera, year, month, day, hour, minute);
            return ret;
        }
    	/// <summary>
    	/// Takes twelve arguments: host and port, type and camera, the date as year, month and day,
    	/// a tss object, then speed, range_start, range_end and key_frames_only. All of them are
    	/// forwarded in that order.
    	/// </summary>
    	virtual public short PlayRecordedTss(string host, short port, string type, short camera, short year, short month, short day, object tss, short speed, short range_start, short range_end, short key_frames_only) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PlayRecordedTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.PlayRecordedTss(host, port, type, camera, year, month, day, tss, speed, range_start, range_end, key_frames_only);
            return ret;
        }
    	/// <summary>
    	/// The parameter list is the same as PlayRecordedTss, including key_frames_only; the only
    	/// difference is the control method it calls.
    	/// </summary>
    	virtual public short PlayRecordedTss_AllFrames(string host, short port, string type, short camera, short year, short month, short day, object tss, short speed, short range_start, short range_end, short key_frames_only) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PlayRecordedTss_AllFrames", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.PlayRecordedTss_AllFrames(host, port, type, camera, year, month, day, tss, speed, range_start, range_end, key_frames_only);
            return ret;
        }


    	/// <summary>
    	/// The short comes from the control, and no zero or non-zero rule is applied here.
    	/// </summary>
    	virtual public short IsPlaying() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsPlaying", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.IsPlaying();
            return ret;
        }
    	
		/// <summary>
		/// GetSkipFwdTss, GetSkipBackTss, GetKeyFrameTss, GetNextEventTss, GetPrevEventTss and
		/// GetNearestTss share one shape: host, port, type, camera, year, month, day and a tss
		/// object in, and an untyped object out.
		/// </summary>
		virtual public object GetSkipFwdTss(string host, short port, string type, short camera, short year, short month, short day, object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetSkipFwdTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetSkipFwdTss(host, port, type, camera, year, month, day, tss);
            return ret;
        }
    	virtual public object GetSkipBackTss(string host, short port, string type, short camera, short year, short month, short day, object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetSkipBackTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetSkipBackTss(host, port, type, camera, year, month, day, tss);
            return ret;
        }
    	virtual public object GetKeyFrameTss(string host, short port, string type, short camera, short year, short month, short day, object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetKeyFrameTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetKeyFrameTss(host, port, type, camera, year, month, day, tss);
            return ret;
        }

    	/// <summary>
    	/// The FromDate forms replace the tss argument with separate hour, minute and second
    	/// shorts.
    	/// </summary>
    	virtual public object GetNextEventTssFromDate(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute, short second) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetNextEventTssFromDate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetNextEventTssFromDate(host, port, type, camera, year, month, day, hour, minute, second);
            return ret;
        }
    	virtual public object GetNextEventTss(string host, short port, string type, short camera, short year, short month, short day, object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetNextEventTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetNextEventTss(host, port, type, camera, year, month, day, tss);
            return ret;
        }
    	virtual public object GetPrevEventTssFromDate(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute, short second) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPrevEventTssFromDate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetPrevEventTssFromDate(host, port, type, camera, year, month, day, hour, minute, second);
            return ret;
        }
    	virtual public object GetPrevEventTss(string host, short port, string type, short camera, short year, short month, short day, object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPrevEventTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetPrevEventTss(host, port, type, camera, year, month, day, tss);
            return ret;
        }

    	/// <summary>
    	/// The session id string is forwarded unchanged, and the control's short result is
    	/// returned.
    	/// </summary>
    	virtual public short SetSessionId(string session_id) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetSessionId", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.SetSessionId(session_id);
            return ret;
        }
    	/// <summary>
    	/// As with PlayLive, the port is a short.
    	/// </summary>
    	virtual public short SetHTTPPort(short port) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetHTTPPort", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            short ret = (short)ocx.SetHTTPPort(port);
            return ret;
        }

    	/// <summary>
    	/// filename is passed to the control unchanged, and the result is an untyped object.
    	/// </summary>
    	virtual public object StartRecordingToFile(string filename) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartRecordingToFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.StartRecordingToFile(filename);
            return ret;
        }

    	virtual public object GetNearestTss(string host, short port, string type, short camera, short year, short month, short day, object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetNearestTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetNearestTss(host, port, type, camera, year, month, day, tss);
            return ret;
        }

    	/// <summary>
    	/// The cast to byte[] throws InvalidCastException if the control returns another type,
    	/// while a null result comes back as null.
    	/// </summary>
    	virtual public byte[] CaptureImage() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CaptureImage", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            byte[] ret = (byte[])ocx.CaptureImage();
            return ret;
        }

    	/// <summary>
    	/// Takes no arguments and returns the control's int result.
    	/// </summary>
    	virtual public int SetBlueScreen() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetBlueScreen", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            int ret = (int)ocx.SetBlueScreen();
            return ret;
        }

    	/// <summary>
    	/// The POS methods follow the same pattern; GetPOSFormattedTime takes a tss object and
    	/// returns the control's string for it.
    	/// </summary>
    	virtual public object GetPOSTss() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPOSTss", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            object ret = (object)ocx.GetPOSTss();
            return ret;
        }
    	virtual public string GetPOStransactions() {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPOStransactions", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.GetPOStransactions();
            return ret;
        }
    	virtual public string GetPOSFormattedTime(object tss) {
            if (ocx == null) 
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPOSFormattedTime", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            string ret = (string)ocx.GetPOSFormattedTime(tss);
            return ret;
        }

        /// <summary>
        /// Stays null until AttachInterfaces succeeds; every wrapper reads it and throws while it
        /// is null.
        /// </summary>
        private _VideoViewer ocx = null;
        protected override void AttachInterfaces() {
            // Any exception from GetOcx or from the cast to _VideoViewer is caught and dropped,
            // leaving ocx null. Later wrapper calls then fail with InvalidActiveXStateException.
            try {
                ocx = (_VideoViewer)this.GetOcx();
            } catch (Exception) {
            }
        }
	}

}
