using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebViewCore;
using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
    public class FileSystemDocSourceServiceInstance : DocSourceServiceInstance
    {
        internal FileSystemDocSourceServiceInstance(Service service, IDocSetManager docSetManager) : base(service, docSetManager) { }
        protected FileSystemDocSourceServiceInstance(Service service) : base(service) { }

        /// <summary>
        /// This is async void, so callers cannot await file loading. Docs can still be arriving
        /// after Launch returns.
        /// </summary>
        public async override void Launch(Dictionary<string, object> serviceLaunchOptions = null, TransitionType? transitionType = null, object parentView = null, IServicePresentationDelegate servicePresentationDelegate = null)
        {
            base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);

            if (serviceLaunchOptions != null && serviceLaunchOptions.TryGetValue(Constants.Files, out var files))
            {
                // Any other value type under the files key is ignored without logging.
                if (files is IReadOnlyList<string> filePaths)
                {
                    foreach (var filePath in filePaths)
                    {
                        // A failing path is logged and skipped so the remaining paths still load.
                        try
                        {
                            base.AddDoc(await FileSystemDoc.CreateFromPath(filePath));
                        }
                        catch (Exception e)
                        {
                            Log.E("FileSystemDocSourceServiceInstance", e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null file still yields a doc, wrapping an HPFile with a null path and null metadata.
        /// </summary>
        public void AddDoc(HPFile file = null)
        {
            base.AddDoc(FileSystemDoc.Create(file));
        }
    }
}
