// Stand-in for the host framework that loads this plug-in, which can't be had here:
// a service registers with its owner under its id, and Execute runs it.
namespace ArchitectureLayer.Services
{
    /// <summary>
    /// Holds the services that register with it
    /// </summary>
    public interface IServiceOwner
    {
        void RegisterService(SynchronousService service);
    }

    /// <summary>
    /// Service executed synchronously by its owner
    /// </summary>
    public abstract class SynchronousService
    {
        protected SynchronousService(string id, IServiceOwner owner)
        {
            Id = id;
            owner.RegisterService(this);
        }

        public string Id { get; }

        public object[] Execute(params object[] arguments)
        {
            return DoExecute(arguments);
        }

        protected abstract object[] DoExecute(params object[] arguments);
    }
}
