// STAND-IN, not part of the product: replaces, on this machine only, the three remote servers the
// signing component talks to (the principal file service, the directory API and the Launcher's
// update container), so that uploadfile, ProxiForOldIE and the Launcher can run and be tested here.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RemoteServers
{
    /// <summary>
    /// Serves the three stand-ins on http://localhost:PORT/ until the process is stopped.
    /// Usage: mono RemoteServers.exe [PORT (3843)] [DATA_FOLDER (data, next to the program)]
    ///        [CONTAINER_FOLDER (container, next to the program)]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            int port = args.Length > 0 ? int.Parse(args[0]) : 3843;
            string dataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(baseDirectory, "data"));
            string containerFolder = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(baseDirectory, "container"));
            Directory.CreateDirectory(dataFolder);

            var fileService = new FileService(dataFolder);
            var directoryApi = new DirectoryApi(dataFolder);
            var updateContainer = new UpdateContainer(containerFolder);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://localhost:" + port + "/ (data: " + dataFolder + ", container: " + containerFolder + ")");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                try
                {
                    if (path.StartsWith(FileService.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        fileService.Handle(context);
                    }
                    else if (path.StartsWith(DirectoryApi.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        directoryApi.Handle(context);
                    }
                    else if (path.StartsWith(UpdateContainer.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        updateContainer.Handle(context);
                    }
                    else
                    {
                        Answer(context.Response, 404, "text/plain", "Not found.");
                    }
                }
                catch (Exception ex)
                {
                    Answer(context.Response, 500, "text/plain", ex.GetBaseException().Message);
                }
                Console.WriteLine(context.Request.HttpMethod + " " + path + " -> " + context.Response.StatusCode);
                context.Response.Close();
            }
        }

        internal static void Answer(HttpListenerResponse response, int statusCode, string contentType, string body)
        {
            Answer(response, statusCode, contentType, Encoding.UTF8.GetBytes(body));
        }

        internal static void Answer(HttpListenerResponse response, int statusCode, string contentType, byte[] body)
        {
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
