namespace Jalvivio.Utils.Sockets
{
    /// <summary>
    /// Base for a pooled object that counts its holders; the last Release hands it back.
    /// </summary>
    abstract class IRefCounter
    {
        public abstract void AddRef();

        public abstract void Release();

        public abstract int RefCounter { get; }
    }
}
