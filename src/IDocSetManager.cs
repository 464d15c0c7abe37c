/*
 * Defines doc set storage: a public list and lookup by id, with creation, cloning and removal kept
 * internal.
 */
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider
{
    public interface IDocSetManager
    {
        List<DocSet> DocSets { get; }

        internal DocSet CreateDocSet();
        DocSet GetDocSet(string id);
        internal DocSet CloneDocSet(string docSetId);
        internal void RemoveDocSet(string id);
    }
}
