/*
 * Extends the doc set payload with a docIds list, as read by ValidateDocIds.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class DocsOptions : DocSetOptions
    {
        [JsonProperty("docIds")]
        public List<string> DocIds { get; set; }
    }
}
