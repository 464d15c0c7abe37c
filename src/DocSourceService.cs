using System.Collections.Generic;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// Document provider service, may be launched without any <c>jarvisDocSetId</c> property, nonetheless
    /// a new identifier will be within the service result options. There are two ways of launching a service 
    /// with a document set identifier.
    /// <example>
    /// Service launch options are being passed as a query parameter.
    /// <code>jarvis open https://localhost/services/sourceService?jarvisDocSetId=id</code>
    /// </example>
    /// <example>
    /// Or directly to the service as attribute <c>{"jarvisDocSetId": "id"}</c> in JSON.
    /// <code>
    /// jarvis --attribute '{"jarvisDocSetId": "id"}' open https://localhost/services/sourceService
    /// </code>
    /// </example>
    /// Service can be used as collector, or provider to service routes chains, sending each other a document set.
    /// It could also be used as a regular document set creator.
    /// The service could be added to service stages, that are being shown when there are no controllers
    /// running.
    /// </summary>
    public class DocSourceService : Service
    {
        /// Parameterized constructor must be used to provide a service identifier.
        /// <param name="serviceId">Service identifier.</param>
        public DocSourceService(string serviceId = null) : base(serviceId, "DocSource") { }

        /// <summary>
        /// An instance of <see cref="DocSourceServiceInstance"/> class.
        /// </summary>
        /// <returns>An instance of <see cref="DocSourceServiceInstance"/> class.</returns>
        public override ServiceInstance Create() => new DocSourceServiceInstance(this, DocSetManager.InternalInstance);
    }

    /// <summary>
    /// An instance of <see cref="DocSourceService"/>, is responsible for creation of a new or 
    /// set up an existing document set on process launch and cleaning of underlying document set on route close.
    /// </summary>
    public class DocSourceServiceInstance : DocProviderServiceInstance
    {
        internal DocSourceServiceInstance(Service service, IDocSetManager docSetManager) : base(service, docSetManager) {}

        /// <summary>
        /// Used by plugin service instance class, since it must be able to create an instance with no access
        /// to internal representation of document set manager.
        /// </summary>
        /// <param name="service"></param>
        protected DocSourceServiceInstance(Service service) : base(service) {}

        /// <summary>
        /// A document set provider on process launch.
        /// </summary>
        public DocSet SourceDocSet { get; private set; }
        
        /// <inheritdoc />
        public override DocSet ResultDocSet => SourceDocSet;

        /// <summary>
        /// A successfull open operation contains contatins a document set identifier.
        /// </summary>
        /// <param name="serviceLaunchOptions">
        /// This is an openner's way to introduce additional options into service process launch. In this case, a
        /// <c>jarvisDocSetId</c> value should be provided in the dictionary with service launch options so it should be used as a 
        /// document set identifier to set up existing document set to the service process. If the service is launched without it,
        /// then an additional document set will be created, and the returned value that is bound to service closure will contain
        /// a new document set identifier.
        /// </param>
        /// <param name="transitionType">Value must be incremntaly used by parent service in transitioned logs.</param>
        /// <param name="parentView">Not used in document source service.</param>
        /// <param name="servicePresentationDelegate">Not used in document source service.</param>
        public override void Launch(Dictionary<string, object> serviceLaunchOptions = null, TransitionType? transitionType = null,
            object parentView = null, IServicePresentationDelegate servicePresentationDelegate = null)
        {
            // Only a non-empty string counts as an existing set id. Anything else falls through to
            // creating a new set.
            if (TryGetDocSetId(serviceLaunchOptions, out var docSetId))
            {
                try
                {
                    // Any exception during the lookup is treated as a failed launch.
                    SourceDocSet = DocSetManager.GetDocSet(docSetId);
                }
                catch
                {
                    // SourceDocSet is still null here, so Close removes nothing and returns no set
                    // id.
                    Close(ServiceClosedReason.Failed);
                    // Skips base.Launch after a failed lookup.
                    return;
                }
            }
            else
            {
                // The new set is registered and announced before the base launch.
                SourceDocSet = DocSetManager.CreateDocSet();
            }
            
            base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);
        }
        
        /// <summary>
        /// If the service hasn't been launched by an existing document set, then when it stops unsuccessfully the document set also gets removed.
        /// </summary>
        /// <param name="reason">Service close reason.</param>
        /// <param name="closeServiceStack">Additional information to source service.</param>
        /// <param name="resultData">A communication way from service calling side to source service.</param>
        public override void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            // Ownership follows the same test as Launch: only a non-empty string id means the set
            // was passed in, and a set that was passed in is never removed.
            if (!TryGetDocSetId(ServiceOptions, out _))
            {
                if (reason != ServiceClosedReason.Success)
                {
                    // Clearing the reference avoids a second RemoveDocSet, which would throw.
                    if (SourceDocSet != null)
                    {
                        DocSetManager.RemoveDocSet(SourceDocSet.Id);
                        SourceDocSet = null;
                    }
                }
            }

            if (SourceDocSet != null)
            {
                // The caller's dictionary is copied rather than changed.
                resultData = resultData != null 
                    ? new Dictionary<string, object>(resultData) 
                    : new Dictionary<string, object>();
                // The id reported back is the set actually used, and it replaces any value the
                // caller supplied.
                resultData[Constants.DocSetIdKey] = SourceDocSet.Id;
            }
            
            // The base close runs last so that it receives the result data.
            base.Close(reason, closeServiceStack, resultData);
        }
    }
}
