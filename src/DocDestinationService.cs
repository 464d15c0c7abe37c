using System.Collections.Generic;
using System.Linq;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// Document destination is responsible for processing of documents from a document set, 
    /// it should be launched with a document set identifier (<c>jarvisDocSetId</c>). 
    /// If it is launched without it, then a new document set is created.
    /// </summary>
    /// <example>
    /// The service opens resource urls. Each url pattern is: 
    /// <code>jarvis://doc/&lt;<c>docSetId</c>&gt;/&lt;<c>docId</c>&gt;</code>
    /// </example>
    /// The service could be added to service stages, that are being shown when there are no controllers
    /// running.
    public class DocDestinationService : Service
    {
        /// Parameterized constructor must be used to provide a service identifier.
        /// <param name="serviceId">Service identifier.</param>
        public DocDestinationService(string serviceId = null) : base(serviceId, "DocDestination") { }
        /// <summary>
        /// An instance of <see cref="DocDestinationServiceInstance"/> class.
        /// </summary>
        /// <returns>An instance of <see cref="DocDestinationServiceInstance"/> class.</returns>
        public override ServiceInstance Create() => new DocDestinationServiceInstance(this, DocSetManager.InternalInstance);
    }

    /// <summary>
    /// An instance of <see cref="DocDestinationService"/>, is responsible for creation of a new or 
    /// set up an existing document set on process launch and cleaning of underlying document set on route close.
    /// </summary>
    public class DocDestinationServiceInstance : DocProviderServiceInstance
    {
        /// <summary>
        /// Keeps the order in which docs were sent, and duplicates are kept as well. Close compares
        /// its count with the set's doc count.
        /// </summary>
        private readonly List<string> _sentDocsIds = new List<string>();
        internal DocDestinationServiceInstance(Service service, IDocSetManager docSetManager) : base(service, docSetManager) { }
        
        /// <summary>
        /// Used by plugin service instance class, since it must be able to create an instance with no
        /// access to internal representation of document set manager. 
        /// </summary>
        /// <param name="service"></param>
        protected DocDestinationServiceInstance(Service service) : base(service) {}
        
        /// <summary>
        /// A document set provider on process launch.
        /// </summary>
        public DocSet SourceDocSet { get; private set; }

        /// <inheritdoc />
        public override DocSet ResultDocSet => SourceDocSet;
        
        /// <summary>
        /// An identifier list of sent to an underlying service the document set documents. 
        /// </summary>
        public IReadOnlyList<string> SentDocsIds => _sentDocsIds;

        /// <summary>
        /// A successfull open operation contains contatins a document set identifier.
        /// </summary>
        /// <param name="serviceLaunchOptions">
        /// This is an openner's way to introduce additional options into service process launch. In this case, a
        /// <c>jarvisDocSetId</c> value should be provided in the dictionary with service launch options so it should be used as a 
        /// document set identifier to set up existing document set to the service process. If the service is launched without it,
        /// then a new document set is created. If the provided document set is not found, the service will be closed with <c>failed</c>
        /// reason.
        /// </param>
        /// <param name="transitionType">Value must be incremntaly used by parent service in transitioned logs.</param>
        /// <param name="parentView">Not used in document destination service.</param>
        /// <param name="servicePresentationDelegate">Not used in document destination service.</param>
        public override void Launch(Dictionary<string, object> serviceLaunchOptions = null, TransitionType? transitionType = null,
            object parentView = null, IServicePresentationDelegate servicePresentationDelegate = null)
        {
            // Only a non-empty string counts as an existing set id. A missing key, null, an empty
            // string or a non-string value all fall through to creating a new set.
            if (TryGetDocSetId(serviceLaunchOptions, out var docSetId))
            {
                // A lookup failure ends the launch right here. Any exception from the manager
                // counts, not only DocSetNotFoundException.
                try
                {
                    SourceDocSet = DocSetManager.GetDocSet(docSetId);
                }
                catch
                {
                    // Close runs while SourceDocSet is still null, so no set is removed and no set
                    // id is put in the result data.
                    Close(ServiceClosedReason.Failed);
                    // Returning here skips base.Launch, so a failed lookup never reaches the
                    // launched state.
                    return;
                }
            }
            else
            {
                // The new set is registered with the manager and announced before the base launch
                // runs.
                SourceDocSet = DocSetManager.CreateDocSet();
            }
            
            // The base launch runs only after SourceDocSet is assigned, so ResultDocSet is already
            // usable when it does.
            base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);
        }

        /// <summary>
        /// If the service hasn't been launched by an existing document set, then when it stops unsuccessfully the document set also gets removed.
        /// If not all the documents of the document set were sent to the underlying service, the sent document identifiers are added to the result data.
        /// </summary>
        /// <param name="reason">Service close reason.</param>
        /// <param name="closeServiceStack">Additional information to destination service.</param>
        /// <param name="resultData">A communication way from service calling side to destination service.</param>
        public override void Close(ServiceClosedReason reason, bool closeServiceStack = false, Dictionary<string, object> resultData = null)
        {
            // Ownership follows the same test as Launch: only a non-empty string id means the set
            // was passed in. A missing, empty or non-string id means launch created the set.
            if (!TryGetDocSetId(ServiceOptions, out _))
            {
                // A set this instance created is dropped on any close other than Success. A set
                // passed in by id is never removed here.
                if (reason != ServiceClosedReason.Success)
                {
                    if (SourceDocSet != null)
                    {
                        // RemoveDocSet throws if the id is already gone, so the reference is
                        // cleared right after removal to avoid a second removal.
                        DocSetManager.RemoveDocSet(SourceDocSet.Id);
                        SourceDocSet = null;
                    }
                }
            }

            // Null here means either launch failed or the owned set was just removed. In both
            // cases the caller gets no set id.
            if (SourceDocSet != null)
            {
                // The caller's dictionary is copied so that adding keys never changes the caller's
                // own instance.
                resultData = resultData != null 
                    ? new Dictionary<string, object>(resultData) 
                    : new Dictionary<string, object>();
                
                // Any jarvisDocSetId the caller passed in is overwritten with the actual set id.
                resultData[Constants.DocSetIdKey] = SourceDocSet.Id;

                // This compares counts only, not ids. With 3 docs in the set and 3 sent ids,
                // sentDocsIds is left out even if a sent id was later removed or sent twice.
                if (SourceDocSet.Docs.Count != SentDocsIds.Count) {
                    resultData[Constants.SentDocsIdsKey] = SentDocsIds.ToArray();
                }
            }
            
            // The base close runs last so that it receives the updated result data.
            base.Close(reason, closeServiceStack, resultData);
        }
        
        /// <summary>
        /// Adds a document identifier to the sent documents list.
        /// </summary>
        /// <param name="docId">A document identifier.</param>
        protected void AddSentDocId(string docId) => _sentDocsIds.Add(docId);
    }
}
