using System;

namespace CymeNix.Framework
{
    [Serializable]
    public enum FxMonitorVAVState
    {
        None,
        Default,
        CaptureVAV,
        RetrieveConf,
        CancelCapture,
        // Cliente: captura de los monitores para los VAV; servidor: vídeo de alarma mostrado en los monitores
        Unknow = None, LetVAVsArrive = Default, CaptureMonitor = CaptureVAV, CancelMonitor = CancelCapture,
        WaitingMonitorCreation, WaitingMonitor = WaitingMonitorCreation, Processed, CancelAVA,
        NotConnected, Disconnected = NotConnected, NoVavInMonitors, HaveToHide = NoVavInMonitors,
        Vav, HaveToShow = Vav, ShowingVavVideo, Showing = ShowingVavVideo, VavCacheNotFound,
    }
}
