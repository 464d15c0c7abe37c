/*
 * Defines the document contract: identity, file metadata, a settable Uri, cloning and async access
 * to the content stream.
 */
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DocProvider
{
    public interface IDoc
    {
        string Id { get; }
        string MediaType { get; }
        string FileName { get; }
        int? SizeInBytes { get; }
        int? NumberOfPages { get; }
        string Uri { get; set; }

        /// <summary>
        /// Marks Token to be left out of Json.NET serialization.
        /// </summary>
        [JsonIgnore]
        string Token { get; }
        
        IDoc Clone();
        Task<Stream> GetStream();
    }
}
