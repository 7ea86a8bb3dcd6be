// STAND-IN, not part of the product: the Launcher's update container (settings BlobContainerUrl,
// BlobUpdateUrl, LauncherVersionUrl and SignatureVersionUrl).
using System;
using System.IO;
using System.Net;

namespace RemoteServers
{
    /// <summary>
    /// At http://localhost:PORT/container/: serves the files of CONTAINER_FOLDER (the update file of
    /// key=value lines and the two version files shipped in stubs/RemoteServers/container); 404 for a missing one.
    /// </summary>
    class UpdateContainer
    {
        public const string Path = "/container/";

        private readonly string folder;

        public UpdateContainer(string folder)
        {
            this.folder = folder;
        }

        public void Handle(HttpListenerContext context)
        {
            string file = System.IO.Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(Path.Length)));
            if (!File.Exists(file))
            {
                Program.Answer(context.Response, 404, "text/plain", "Not found.");
                return;
            }
            Program.Answer(context.Response, 200, "text/plain", File.ReadAllBytes(file));
        }
    }
}
