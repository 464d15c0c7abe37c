using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    /// <summary>
    /// Provides with the document identifier for plugin service instance.
    /// </summary>
    public class DocInDocSetOptions : DocSetOptions
    {
        /// <summary>
        /// A document identifier.
        /// </summary>
        [JsonProperty("docId")]public string DocId { get; set; }
    }
}
