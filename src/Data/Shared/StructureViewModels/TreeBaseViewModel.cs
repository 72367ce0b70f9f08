/*
 * Abstract disposable base: the public Dispose calls the subclass's Dispose(true), then suppresses
 * finalization of the object.
 */
namespace CyteNix.Data.Shared.StructureViewModels
{
    public abstract class TreeBaseViewModel : IDisposable
    {
        protected bool isDisposed;

        protected abstract void Dispose(bool isDispose);

        public void Dispose()
        {
            Dispose(isDispose: true);
            GC.SuppressFinalize(this);
        }
    }
}
