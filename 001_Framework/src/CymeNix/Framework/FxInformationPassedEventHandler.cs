/*
 * Handler signature for events that pass FxInformationPassedEventArgs along with their sender.
 */
using System;

namespace CymeNix.Framework
{
    [Serializable]
    public delegate void FxInformationPassedEventHandler(object sender, FxInformationPassedEventArgs e);
}
