/*
 * Publishes document and document-set lifecycle events through one static publisher. Document
 * events carry the set id and the document id; set events carry the set id under "id". Every
 * publish call catches and drops its exception, so changes made by DocSet and DocSetManager still
 * complete when publishing fails.
 */
using IXVEVO.Jarvis.EventService;
using System;

namespace IXVEVO.Jarvis.DocProvider
{
    class EventServiceHelper
    {
        private static readonly string PublisherId = "com.hp.jarvis.docProvider";

        /// <summary>
        /// This must stay below PublisherId: static fields are initialized in textual order, so
        /// moving it above would pass null to Create. The null-conditional calls skip publishing if
        /// Create returns null.
        /// </summary>
        private static readonly Publisher Publisher = Publisher.Create(PublisherId);

        /// <summary>
        /// Subscribers match events on these names, so renaming one changes what listeners receive.
        /// </summary>
        private static readonly string DocAdded = "jarvisEventDocAdded";
        private static readonly string DocRemoved = "jarvisEventDocRemoved";
        private static readonly string DocSetCreated = "jarvisEventDocSetCreated";
        private static readonly string DocSetRemoved = "jarvisEventDocSetRemoved";

        /// <summary>
        /// DocSet.AddDoc calls this for new documents and for replaced ones, so a replacement is
        /// also reported as added.
        /// </summary>
        public static void PublishDocAdded(string docSetId, string docId)
        {
            var eventData = new EventData
            {
                {Constants.EventDataDocSetIdKey, docSetId},
                {Constants.EventDataDocIdKey, docId}
            };
            try
            {
                Publisher?.Publish(DocAdded, eventData);
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public static void PublishDocRemoved(string docSetId, string docId)
        {
            var eventData = new EventData
            {
                {Constants.EventDataDocSetIdKey, docSetId},
                {Constants.EventDataDocIdKey, docId}
            };
            try
            {
                Publisher?.Publish(DocRemoved, eventData);
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Sent for every set that DocSetManager creates or clones.
        /// </summary>
        public static void PublishDocSetCreated(string docSetId)
        {
            var eventData = new EventData()
            {
                {"id", docSetId}
            };
            try
            {
                Publisher?.Publish(DocSetCreated, eventData);
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public static void PublishDocSetRemoved(string docSetId)
        {
            var eventData = new EventData()
            {
                {"id", docSetId}
            };
            try
            {
                Publisher?.Publish(DocSetRemoved, eventData);
            }
            catch (Exception e)
            {
                // ignored
            }
        }
    }
}
