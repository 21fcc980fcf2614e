/*
 * Callback signature for point-change notifications that carry PointChangedEventArgs.
 */
namespace CymeNix.Framework.UI
{
    public delegate void PointChangedEventHandle(object sender,
        PointChangedEventArgs args);
}
