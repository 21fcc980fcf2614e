using System;

namespace CymeNix.Framework
{
    /// <summary>
    /// Signature for handlers that receive FxUploadInfoEventArgs.
    /// </summary>
    [Serializable]
    public delegate void FxUploadInfoEventHandler(object sender, FxUploadInfoEventArgs e);
}
