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
    }
}
