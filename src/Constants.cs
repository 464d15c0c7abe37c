/*
 * Holds string constants used as data keys for doc set ids, a source doc set id, a create-new
 * flag, sent doc ids and event-data fields.
 */
namespace IXVEVO.Jarvis.DocProvider
{
    public static class Constants
    {
        public const string DocSetIdKey = "jarvisDocSetId";
        public const string SourceDocSetIdKey = "sourceJarvisDocSetId";
        public const string CreateNewDocSetKey = "createNewDocSet";
        public const string SentDocsIdsKey = "sentDocsIds";
        public const string EventDataDocSetIdKey = "docSetId";
        public const string EventDataDocIdKey = "docId";
    }
}
