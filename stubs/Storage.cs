// Stand-in for the host framework's IXVEVO.Jarvis.Storage, which no registry serves: files on the
// local file system.
using System.IO;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.Storage
{
    /// <summary>
    /// A file the host can read.
    /// </summary>
    public interface IHPFile
    {
        /// <summary>
        /// The file name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The media type.
        /// </summary>
        string MediaType { get; }

        /// <summary>
        /// The size in bytes, where known.
        /// </summary>
        ulong? Size { get; }

        /// <summary>
        /// The access token.
        /// </summary>
        string Token { get; }

        /// <summary>
        /// Opens the file to read.
        /// </summary>
        Task<Stream> OpenAsync();
    }

    /// <summary>
    /// A file at a path.
    /// </summary>
    public class HPFile : IHPFile
    {
        /// <summary>
        /// Makes a file for a path.
        /// </summary>
        public HPFile(string path, ILogHelper logger)
        {
            Path = path;
        }

        /// <summary>
        /// The file path.
        /// </summary>
        public string Path { get; }

        /// <inheritdoc />
        public string Name => System.IO.Path.GetFileName(Path);

        /// <inheritdoc />
        public string MediaType { get; set; }

        /// <inheritdoc />
        public ulong? Size { get; set; }

        /// <inheritdoc />
        public string Token { get; set; }

        /// <inheritdoc />
        public Task<Stream> OpenAsync() => Task.FromResult<Stream>(File.OpenRead(Path));

        /// <summary>
        /// The file at a path; throws <see cref="FileNotFoundException"/> where no file is.
        /// </summary>
        public static Task<HPFile> FromPathAsync(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"Could not find file '{path}'.", path);
            }
            return Task.FromResult(new HPFile(path, null));
        }
    }
}
