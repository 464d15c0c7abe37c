using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DocProvider
{
    /// <summary>
    /// A document that is stored in a runtime memory and not stored on a disk.
    /// </summary>
    public class InMemoryDoc: IDoc
    {
        /// <summary>
        /// The array is shared, not copied, so outside changes to it show up in reads.
        /// </summary>
        private readonly byte[] _data;

        /// <summary>
        /// A parameterized constructor for creating an in memory doc.
        /// </summary>
        /// <param name="fileName">A file name for the document.</param>
        /// <param name="mediaType">The document media type.</param>
        /// <param name="data">Document data.</param>
        public InMemoryDoc(string fileName, string mediaType, byte[] data)
        {
            // Each construction makes a new id, so a clone is a different doc by id.
            Id = System.Guid.NewGuid().ToString();
            FileName = fileName;
            MediaType = mediaType;
            _data = data;
        }
        public string Id { get; }
        public string MediaType { get; }
        public string FileName { get; }

        /// <inheritdoc />
        public int? SizeInBytes => _data?.Length ?? 0;
        /// <summary>
        /// NumberOfPages and Token are never assigned here, so they always read as null.
        /// </summary>
        public int? NumberOfPages { get; }
        public string Uri { get; set; }
        public string Token { get; }
        
        /// <summary>
        /// Creates a clone (does not clone data).
        /// </summary>
        /// <returns>InMemoryDoc.</returns>
        public IDoc Clone()
        {
            // The clone shares _data with the original.
            return new InMemoryDoc(FileName, MediaType, _data);
        }

        /// <inheritdoc />
        public Task<Stream> GetStream() => Task.FromResult((Stream) new MemoryStream(_data));
    }
}
