// Stand-in for the host framework that loads this plug-in, which can't be had here:
// the kernel's elements, the parent device and the device brick that executes its services.
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;

namespace DD.SysDev.Architecture
{
    /// <summary>
    /// Holds the elements the host registers, by id
    /// </summary>
    public class ElementsProvider
    {
        private readonly Dictionary<string, object> m_Elements = new Dictionary<string, object>();

        public void Register(string id, object element)
        {
            m_Elements[id] = element;
        }

        public T GetElement<T>(string id)
        {
            return (T)m_Elements[id];
        }
    }

    public class Kernel
    {
        public ElementsProvider ElementsProvider { get; } = new ElementsProvider();
    }

    /// <summary>
    /// Device holding the extra data (environment) parameters
    /// </summary>
    public class Device
    {
        public Device(ParametersManagerBrick extraDataParametersManager)
        {
            ExtraDataParametersManager = extraDataParametersManager;
        }

        public ParametersManagerBrick ExtraDataParametersManager { get; }
    }

    public interface IDeviceBrick
    {
        Kernel Kernel { get; }
        Device ParentDevice { get; }
        ParametersManagerBrick ParametersManager { get; }
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);
    }

    /// <summary>
    /// Device brick executing the services registered with it
    /// </summary>
    public abstract class DeviceBrick : IDeviceBrick, IServiceOwner
    {
        private readonly Dictionary<string, SynchronousService> m_Services = new Dictionary<string, SynchronousService>();

        protected DeviceBrick(Kernel kernel, Device parentDevice, ParametersManagerBrick parametersManager)
        {
            Kernel = kernel;
            ParentDevice = parentDevice;
            ParametersManager = parametersManager;
        }

        public Kernel Kernel { get; }
        public Device ParentDevice { get; }
        public ParametersManagerBrick ParametersManager { get; }

        public void RegisterService(SynchronousService service)
        {
            m_Services[service.Id] = service;
        }

        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            return m_Services[serviceId].Execute(arguments);
        }
    }
}
