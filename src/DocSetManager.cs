/*
 * Keeps document sets in a dictionary keyed by set id, reached through one lazily created shared
 * instance. Creating or cloning a set stores it and publishes a created event, and removing one
 * publishes a removed event. Looking up, cloning or removing an unknown id throws
 * DocSetNotFoundException.
 */
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider
{
    class DocSetManager: IDocSetManager
    {
        
        #region Singleton

        private static DocSetManager _internalInstance;
        #endregion
        private readonly IDictionary<string, DocSet> _docSets;

        internal DocSetManager()
        {
            _docSets = new Dictionary<string, DocSet>();
        }

        /// <summary>
        /// Returns a new list, so adding to it or removing from it leaves the stored sets
        /// unchanged.
        /// </summary>
        public List<DocSet> DocSets => new List<DocSet>(_docSets.Values);

        /// <summary>
        /// Built on first access and reused after that; DocSetManagerActive.Instance returns this
        /// same object.
        /// </summary>
        internal static DocSetManager InternalInstance => _internalInstance ?? (_internalInstance = new DocSetManager());
        DocSet IDocSetManager.CreateDocSet()
        {
            return AddDocSet(new DocSet());
        }

        public DocSet GetDocSet(string id)
        {
            if (!_docSets.TryGetValue(id, out var set))
            {
                throw new DocSetNotFoundException(id);
            }

            return set;
        }

        DocSet IDocSetManager.CloneDocSet(string docSetId)
        {
            if (!_docSets.TryGetValue(docSetId, out var set))
            {
                throw new DocSetNotFoundException(docSetId);
            }
            // The clone gets a new Guid id, so it is stored beside its source.
            return AddDocSet(set.Clone());
        }

        void IDocSetManager.RemoveDocSet(string id)
        {
            if (!_docSets.Remove(id))
            {
                throw new DocSetNotFoundException(id);
            }
            
            EventServiceHelper.PublishDocSetRemoved(id);
        }

        private DocSet AddDocSet(DocSet docSet)
        {
            // Assigning through the indexer replaces any set with the same id instead of throwing.
            _docSets[docSet.Id] = docSet;
            EventServiceHelper.PublishDocSetCreated(docSet.Id);
            return docSet;
        }
    }

    public static class DocSetManagerActive
    {
        public static IDocSetManager Instance => DocSetManager.InternalInstance;
    }
}
