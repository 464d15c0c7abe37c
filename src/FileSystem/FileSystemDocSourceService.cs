/*
 * Registers a service named FileSystemDocSource whose Create builds each new instance around the
 * shared internal DocSetManager.
 */
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
    public class FileSystemDocSourceService : Service
    {
        public FileSystemDocSourceService(string serviceId = null) : base(serviceId, "FileSystemDocSource")
        { }

        public override ServiceInstance Create()
        {
            return new FileSystemDocSourceServiceInstance(this, DocSetManager.InternalInstance);
        }
    }
}
