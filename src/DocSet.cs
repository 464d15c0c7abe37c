using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// A document set contains a list of documents and a property to modify <see cref="Docs"/> list.
    /// </summary>
    public class DocSet
    {
        /// <summary>
        /// Doc ids are kept unique by AddDoc, which replaces any doc with a matching id instead of
        /// adding a duplicate.
        /// </summary>
        private readonly IList<IDoc> _docsList;
        /// <summary>
        /// A new set gets a fresh Guid string as its id.
        /// </summary>
        internal DocSet() : this(Guid.NewGuid().ToString()) { }
        internal DocSet(string id)
        {
            _docsList = new List<IDoc>();
            Id = id;
        }
        
        /// <summary>
        /// Readonly identifier of a document set.
        /// </summary>
        public string Id { get; }
        
        /// <summary>
        /// A readonly collection of documents in a document set. Document set object itself does not provide a way to modify
        /// the collection, so no one could do `DocSet.Docs.Add(doc)`.
        /// </summary>
        public IReadOnlyList<IDoc> Docs => _docsList.ToList();

        /// <summary>
        /// A document getter.
        /// </summary>
        /// <param name="id">A document identifier to give the document from the document set.</param>
        /// <returns>A document for a specific document identifier.</returns>
        public IDoc GetDoc(string id) => _docsList.FirstOrDefault( d => d.Id == id) ?? throw new DocNotFoundException($"Doc with id: {id} not found");

        internal void AddDoc(IDoc doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException();
            }
            // If no doc has this id, FirstOrDefault gives null, and IndexOf(null) gives -1, unless
            // the list holds a null entry.
            var index = _docsList.IndexOf(_docsList.FirstOrDefault(d => d.Id == doc.Id));
            if (index == -1)
            {
                _docsList.Add(doc);
            }
            else
            {
                // A doc with the same id is replaced in place, so its position in the list stays
                // the same.
                _docsList[index] = doc;
            }
            // The added event is published for both inserts and replacements.
            EventServiceHelper.PublishDocAdded(Id, doc.Id);
        }

        internal void RemoveDoc(string id)
        {
            var doc = _docsList.FirstOrDefault(d => d.Id == id);
            // When the id is missing, doc is null and Remove returns false, so it throws.
            if (!_docsList.Remove(doc))
            {
                throw new DocNotFoundException($"Doc with id: {id} not found");
            }
            EventServiceHelper.PublishDocRemoved(Id, id);
        }

        /// <summary>
        /// Doc clones get new ids through InMemoryDoc, and the set gets a new Guid. Each add still
        /// publishes an event, even though the clone is not registered yet.
        /// </summary>
        internal DocSet Clone()
        {
            var docSet = new DocSet();
            foreach (var doc in _docsList)
            {
                docSet.AddDoc(doc.Clone());
            }
            return docSet;
        }
    }
}
