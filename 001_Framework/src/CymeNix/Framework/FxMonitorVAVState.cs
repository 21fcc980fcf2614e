using System;

namespace CymeNix.Framework
{
    [Serializable]
    public enum FxMonitorVAVState
    {
        // Servidor: vídeo de alarma mostrado en los monitores; al empezar, ninguno
        NotConnected,
        NoVavInMonitors,
        Vav,
        ShowingVavVideo,
        VavCacheNotFound,
        Processed,
        /// <summary>
        /// The aliases reuse the first five values, so reordering those members changes what every
        /// alias means on both sides.
        /// </summary>
        Disconnected = NotConnected, HaveToHide = NoVavInMonitors, HaveToShow = Vav, Showing = ShowingVavVideo,
        // Cliente: captura de los monitores para los VAV; el estado viaja por la sesión, así que son los mismos valores
        Unknow = NotConnected, CancelMonitor = NotConnected, LetVAVsArrive = NoVavInMonitors,
        CaptureMonitor = Vav, CancelAVA = Vav, WaitingMonitorCreation = ShowingVavVideo, WaitingMonitor = ShowingVavVideo,
    }
}
