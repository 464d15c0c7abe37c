// Stand-in for the host framework's IXVEVO.Jarvis.ServiceRouting, which no registry serves: only what
// src/ and a host call of it.
using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.ServiceRouting.ServiceManager;

namespace IXVEVO.Jarvis.ServiceRouting
{
    /// <summary>
    /// A service the host can open: it makes the instances that run it.
    /// </summary>
    public abstract class Service
    {
        /// <summary>
        /// Makes a service with its identifier and name, which nothing here reads.
        /// </summary>
        protected Service(string serviceId, string name)
        {
        }

        /// <summary>
        /// Makes a new instance of the service.
        /// </summary>
        public abstract ServiceInstance Create();
    }

    /// <summary>
    /// One running instance of a service.
    /// </summary>
    public abstract class ServiceInstance
    {
        /// <summary>
        /// Makes an instance of the given service with an id of its own.
        /// </summary>
        protected ServiceInstance(Service service)
        {
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The instance identifier.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The options the instance was launched with.
        /// </summary>
        public Dictionary<string, object> ServiceOptions { get; private set; }

        /// <summary>
        /// The reason the instance was closed with, null while it has not been closed.
        /// </summary>
        public ServiceClosedReason? ClosedReason { get; private set; }

        /// <summary>
        /// The result data the instance handed back to its opener when it closed.
        /// </summary>
        public Dictionary<string, object> ResultData { get; private set; }

        /// <summary>
        /// Keeps the options and registers the instance as running.
        /// </summary>
        public virtual void Launch(Dictionary<string, object> serviceLaunchOptions = null, TransitionType? transitionType = null,
            object parentView = null, IServicePresentationDelegate servicePresentationDelegate = null)
        {
            ServiceOptions = serviceLaunchOptions;
            ServiceManagerActive.Manager.Register(this);
        }

        /// <summary>
        /// Unregisters the instance and hands the reason and result data to the opener.
        /// </summary>
        public virtual void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            ServiceManagerActive.Manager.Unregister(this);
            ClosedReason = reason;
            ResultData = resultData;
        }
    }

    /// <summary>
    /// Why an instance was closed.
    /// </summary>
    public enum ServiceClosedReason
    {
        Success,
        Failed
    }

    /// <summary>
    /// How an instance is shown when it is launched.
    /// </summary>
    public enum TransitionType
    {
    }

    /// <summary>
    /// Presents a launched instance; nothing of it is called.
    /// </summary>
    public interface IServicePresentationDelegate
    {
    }
}
