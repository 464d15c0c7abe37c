// Stand-in for the host framework's IXVEVO.Jarvis.Logger, which no registry serves.
namespace IXVEVO.Jarvis.Logger
{
    /// <summary>
    /// A host's logger; nothing of it is called.
    /// </summary>
    public interface ILogHelper
    {
    }
}
