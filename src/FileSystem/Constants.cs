/*
 * Holds one shared string constant, Files, for the file-system doc provider code.
 */
namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
    public static class Constants
    {
        public const string Files = "jarvisDocProviderFiles";
    }
}
