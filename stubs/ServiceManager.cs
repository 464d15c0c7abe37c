// Stand-in for the host framework's IXVEVO.Jarvis.ServiceRouting.ServiceManager, which no registry
// serves: only what src/ and a host call of it.
using System.Collections.Generic;

namespace IXVEVO.Jarvis.ServiceRouting.ServiceManager
{
    /// <summary>
    /// Finds running service instances.
    /// </summary>
    public interface IServiceManager
    {
        /// <summary>
        /// The running instance with that id, or null.
        /// </summary>
        ServiceInstance GetServiceInstance(string id);
    }

    /// <summary>
    /// The one manager that running instances register with.
    /// </summary>
    public static class ServiceManagerActive
    {
        internal static readonly RunningServiceManager Manager = new RunningServiceManager();

        /// <summary>
        /// The process-wide service manager.
        /// </summary>
        public static IServiceManager Instance => Manager;
    }

    class RunningServiceManager : IServiceManager
    {
        private readonly Dictionary<string, ServiceInstance> _instances = new Dictionary<string, ServiceInstance>();

        public ServiceInstance GetServiceInstance(string id) =>
            id != null && _instances.TryGetValue(id, out var instance) ? instance : null;

        internal void Register(ServiceInstance instance) => _instances[instance.Id] = instance;

        internal void Unregister(ServiceInstance instance) => _instances.Remove(instance.Id);
    }
}
