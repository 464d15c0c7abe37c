using Newtonsoft.Json;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class DocData
    {
        public string DocSetId { get; set; }

        public string DocId { get; set; }

        [JsonProperty("base64")]
        public string Data { get; set; }
    }
}
