/*
 * Reads the document set id stored in an event's extraData dictionary. A missing key or a value of
 * another type throws.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.EventService;

namespace IXVEVO.Jarvis.DocProvider
{
    public static class DocProviderEventInfoHelper
    {
        public static string GetDocSetId(this EventInfo eventInfo) => (string) ((Dictionary<string, object>) eventInfo.eventData["extraData"])[Constants.DocSetIdKey];
    }
}
