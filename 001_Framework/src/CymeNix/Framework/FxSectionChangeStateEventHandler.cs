/*
 * Handler signature taking a sender and FxSectionChangeStateEventArgs.
 */
namespace CymeNix.Framework
{
    public delegate void FxSectionChangeStateEventHandler(object sender, FxSectionChangeStateEventArgs args);
}
