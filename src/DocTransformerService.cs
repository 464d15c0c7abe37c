using System.Collections.Generic;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// Document transformer service is responsible for processing a document set, it must be launched with a <c>jarvisDocSetId</c> 
    /// property, otherwise the service is closed with <c>failed</c> reason. There are two ways of launching a service 
    /// with a document set identifier.
    /// <example>
    /// Service launch options are being passed as a query parameter.
    /// <code>jarvis open https://localhost/services/destinationService?jarvisDocSetId=id</code>
    /// </example>
    /// <example>
    /// Or directly to the service as attribute <c>{"jarvisDocSetId": "id"}</c> in JSON.
    /// <code>
    /// jarvis --attribute '{"jarvisDocSetId": "id"}' open https://localhost/services/destinationService
    /// </code>
    /// </example>
    /// The service is also 
    /// capable of creating a new document set each its launch happens with such property <c>createNewDocSet</c>
    /// being <c>true</c> in service options bound method call, and the optional existing document set 
    /// as a base for transformation. This service is usually being used as a part of service routes chain,
    /// each instance being an intermediate instance.
    /// </summary>
    public class DocTransformerService : Service
    {
        /// Parameterized constructor must be used to provide a service identifier.
        /// <param name="serviceId">Service identifier.</param>
        public DocTransformerService(string serviceId = null) : base(serviceId, "DocTransformer") { }

        /// <summary>
        /// An instance of <see cref="DocTransformerServiceInstance"/> class.
        /// </summary>
        /// <returns>An instance of <see cref="DocTransformerServiceInstance"/> class.</returns>
        public override ServiceInstance Create() => new DocTransformerServiceInstance(this, DocSetManager.InternalInstance);
    }

    /// <summary>
    /// An instance of <see cref="DocTransformerService"/>, is responsible for creation of a new or 
    /// set up an existing document set on process launch and cleaning of underlying document set on route close.
    /// </summary>
    public class DocTransformerServiceInstance : DocProviderServiceInstance
    {
        /// <summary>
        /// This flag is set at launch and read at close. It decides whether the result set is owned
        /// and removed on failure.
        /// </summary>
        private bool _shouldCreateNewDocSet;
        private DocSet _resultDocSet;

        internal DocTransformerServiceInstance(Service service, IDocSetManager docSetManager) : base(service, docSetManager) { }
        
        /// <summary>
        /// Used by plugin service instance class, since it must be able to create an instance with no
        /// access to internal representation of document set manager. 
        /// </summary>
        /// <param name="service"></param>
        protected DocTransformerServiceInstance(Service service) : base(service) {}

        /// <summary>
        /// A document set provider on process launch.
        /// </summary>
        public DocSet SourceDocSet { get; private set; }
        
        /// <inheritdoc />
        public override DocSet ResultDocSet => _resultDocSet;
        
        /// <summary>
        /// Sets delegate for creating a new document set based on cloned sources, otherwise creates an empty document set. 
        /// </summary>
        public IDocTransformerServiceInstanceDelegate Delegate { get; set; }

        /// <summary>
        /// A successfull open operation contains contatins a document set identifier.
        /// <example>
        /// Service launch options should be passed in this way:
        /// <code>{"jarvisDocSetId": "id"}</code>
        /// </example>
        /// If no existing <c>jarvisDocSetId</c> value is provided, the service is closed with <c>failed</c> reason. The service is also 
        /// capable of creating a new document set each its launch happens with such property in service options bound method call, 
        /// and the optional existing document set as a base for transformation. This service is usually being used as a part of 
        /// service routes chain, each instance being an intermediate instance.
        /// </summary>
        /// <param name="serviceLaunchOptions">Options for service being launched.</param>
        /// <param name="transitionType">Value must be incremntaly used by parent service in transitioned logs.</param>
        /// <param name="parentView">Not used in document transformer service.</param>
        /// <param name="servicePresentationDelegate">Not used in document transformer service.</param>
        public override void Launch(Dictionary<string, object> serviceLaunchOptions = null, TransitionType? transitionType = null,
            object parentView = null, IServicePresentationDelegate servicePresentationDelegate = null)
        {
            // Unlike source and destination, a missing or unknown id never creates a set. It fails
            // the launch.
            SourceDocSet = GetSourceDocSet(serviceLaunchOptions);
            if (SourceDocSet == null)
            {
                // Close still runs with a null result set, so it reports no ids and removes
                // nothing.
                Close(ServiceClosedReason.Failed);
                return;
            }
            
            // Only a real boolean true counts. The string "true" is read as false.
            _shouldCreateNewDocSet = GetCreateNewDocSetFlag(serviceLaunchOptions);
            // Without the flag, the source set is changed in place. With the flag, the result is a
            // clone if the Delegate asks for one, otherwise an empty set.
            _resultDocSet = !_shouldCreateNewDocSet 
                ? SourceDocSet 
                : Delegate != null && Delegate.ShouldCloneSourceDocSet
                    ? DocSetManager.CloneDocSet(SourceDocSet.Id)
                    : DocSetManager.CreateDocSet();
            
            // Delegate has to be set before Launch, because it is read only here.
            base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);
        }

        public override void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            // The caller's dictionary is copied rather than changed.
            resultData = resultData != null 
                ? new Dictionary<string, object>(resultData) 
                : new Dictionary<string, object>();
            // The source id is always reported, even when a failure removes the result set.
            if (SourceDocSet?.Id != null)
            {
                resultData[Constants.SourceDocSetIdKey] = SourceDocSet.Id;
            }
            if (ResultDocSet?.Id != null)
            {
                // Only a newly created result set is removed on failure. The source set is never
                // removed here.
                if (_shouldCreateNewDocSet && reason != ServiceClosedReason.Success)
                {
                    DocSetManager.RemoveDocSet(ResultDocSet.Id);
                    // Clearing the reference keeps ResultDocSet from pointing at a removed set.
                    _resultDocSet = null;
                }
                else
                {
                    // On success, or when the result set is the source itself, the result id is
                    // reported.
                    resultData[Constants.DocSetIdKey] = ResultDocSet.Id;
                }
            }
            
            base.Close(reason, closeServiceStack, resultData);
        }

        private DocSet GetSourceDocSet(Dictionary<string, object> serviceLaunchOptions)
        {
            if (TryGetDocSetId(serviceLaunchOptions, out var docSetId))
            {
                try
                {
                    // A lookup failure becomes null, and Launch then fails on it.
                    return DocSetManager.GetDocSet(docSetId);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        private bool GetCreateNewDocSetFlag(Dictionary<string, object> serviceLaunchOptions) => serviceLaunchOptions != null &&
                                                                                               serviceLaunchOptions.TryGetValue(Constants.CreateNewDocSetKey, out var value) &&
                                                                                               value is bool boolean &&
                                                                                               boolean;
    }
}
