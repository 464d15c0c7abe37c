using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// Provides with an interface for adding and removing a document from the result document set,
    /// which may  be useful for document modifier services.
    /// </summary>
    public abstract class DocProviderServiceInstance : ServiceInstance
    {
        /// <summary>
        /// A get-only modifiable result document set.
        /// </summary>
        public abstract DocSet ResultDocSet { get; }

        /// <summary>
        /// This overload binds the instance to the process-wide manager used by the plugin
        /// constructors.
        /// </summary>
        internal DocProviderServiceInstance(Service service) : this(service, Jarvis.DocProvider.DocSetManager.InternalInstance) {}
        internal DocProviderServiceInstance(Service service, IDocSetManager docSetManager) : base(service)
        {
            // A null manager is rejected here because every launch and close goes through it.
            DocSetManager = docSetManager ?? throw new ArgumentNullException(nameof(docSetManager));
        }

        internal IDocSetManager DocSetManager { get; }

        /// <summary>
        /// Only a non-empty string under <c>jarvisDocSetId</c> counts as the id of an existing set
        /// that was passed in; launch and close both decide by this test.
        /// </summary>
        /// <param name="options">The service options, or null.</param>
        /// <param name="docSetId">The set identifier, where there is one.</param>
        /// <returns>Whether the options hold a set identifier.</returns>
        protected static bool TryGetDocSetId(Dictionary<string, object> options, out string docSetId)
        {
            docSetId = options != null && options.TryGetValue(Constants.DocSetIdKey, out var id) ? id as string : null;
            return !string.IsNullOrEmpty(docSetId);
        }

        /// <summary>
        /// Adds a document into the result document set.
        /// </summary>
        /// <param name="doc">A document to be added to the result document set.</param>
        public void AddDoc(IDoc doc) => ResultDocSet?.AddDoc(doc);

        /// <summary>
        /// Removes a document from the result document set.
        /// </summary>
        /// <param name="docId">A document identifier to be removed from the result document set.</param>
        public void RemoveDoc(string docId) => ResultDocSet?.RemoveDoc(docId);
    }
}
