using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    /// <summary>
    /// JSON-based doc, it has all the properties of any other doc, nonetheless it is stored in `data` property as a base64-encoded
    /// string.
    /// <example>
    /// Document set transformations for destination services may look similar to this.
    /// <code>
    /// {
    ///     "jarvisAction": "open",
    ///     "jarvisCallId": 1234,
    ///     "jarvisServiceId": "com.hp.jarvis.example.destination",
    ///     "jarvisOptions": {
    ///         "jarvisDocSetId": "id",
    ///         "addDoc": {
    ///             "docId": "docId",
    ///             "data": "aGVsbG8gd29ybGQ="
    ///         },
    ///         "removeDoc": {
    ///             "docId": "docId2"
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    /// </summary>
    public class DocData : DocSetOptions
    {
        /// <summary>
        /// A document identifier.
        /// </summary>
        [JsonProperty("docId")] public string DocId { get; set; }

        /// <summary>
        /// The Base64 encoded data of the document. 
        /// </summary>
        [JsonProperty("data")] public string Data { get; set; }
    }
}
