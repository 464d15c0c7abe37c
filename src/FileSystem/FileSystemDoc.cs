/*
 * Wraps an HPFile as an IDoc, passing through its media type, name, size and token and opening its
 * stream on request. Each instance gets a fresh GUID Id when it is built, so Clone gives a doc
 * over the same file but with a new Id. CreateFromPath loads the file, sets its media type to the
 * path's extension, then rebuilds it through Create.
 */
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
    public class FileSystemDoc : IDoc
    {
        private readonly IHPFile _fileInfo;

        public FileSystemDoc(IHPFile fileInfo)
        {
            this._fileInfo = fileInfo;
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; }

        public string MediaType => _fileInfo.MediaType;
        public string FileName => _fileInfo.Name;
        /// <summary>
        /// A null size, or one above int.MaxValue (2,147,483,647), gives null instead of an
        /// overflowed int; e.g. a 3 GB file reports no size.
        /// </summary>
        public int? SizeInBytes => _fileInfo.Size <= int.MaxValue ? (int?) _fileInfo.Size : null;
        public int? NumberOfPages { get; }

        public string Uri { get; set; }

        public string Token => _fileInfo.Token;

        public static FileSystemDoc Create(HPFile file = null, ILogHelper logger = null)
        {
            return new FileSystemDoc(new HPFile(file?.Path, logger)
            {
                MediaType = file?.MediaType,
                Size = file?.Size,
                Token = file?.Token
            });
        }        

        public static async Task<FileSystemDoc> CreateFromPath(string filePath)
        {
            var file = await HPFile.FromPathAsync(filePath);
            file.MediaType = Path.GetExtension(filePath);

            return Create(file);
        }

        public IDoc Clone()
        {
            return new FileSystemDoc(_fileInfo);
        }

        public async Task<Stream> GetStream()
        {
            return await _fileInfo.OpenAsync();
        }
    }
}
