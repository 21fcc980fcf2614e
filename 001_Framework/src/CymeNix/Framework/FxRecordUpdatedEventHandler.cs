/*
 * Handler signature for events carrying FxRecordUpdatedEventArgs and their sender.
 */
using System;

namespace CymeNix.Framework
{
    [Serializable]
    public delegate void FxRecordUpdatedEventHandler(object sender, FxRecordUpdatedEventArgs e);
}
