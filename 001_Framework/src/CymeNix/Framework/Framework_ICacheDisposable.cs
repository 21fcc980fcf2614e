/*
 * Lets an object release its cache and report whether it has done so.
 */
namespace CymeNix.Framework
{
    public interface ICacheDisposable
    {
        void DisposeCache();

        bool CacheDisposed { get; }
    }
}
