/*
 * Builds and parses resource strings of the form base/docSetId/docId.
 */
using System;

namespace IXVEVO.Jarvis.DocProvider
{
    static class DocProviderResourceFormatter
    {
        public static string Encode(string baseUrl, string docSetId, string docId)
        {
            return baseUrl + "/" + docSetId + "/" + docId;
        }

        public static (string docSetId, string docId) Decode(string resource)
        {
            var segments = resource.Split(separator: new[] {'/'});
            return (docSetId: segments[segments.Length - 2],
                docId: segments[segments.Length - 1]);
        }
    }
}
