// STAND-IN, not part of the product: the directory API to which SignatureController.ProxiForOldIE
// posts {controller}/{method} with a ProcuratorSignedDto, AssociationSignedDto or UserSignedDto.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Ixdalor.Directory.Dto;
using Newtonsoft.Json;

namespace RemoteServers
{
    /// <summary>
    /// At http://localhost:PORT/directory/ (the request's BaseAddress): stores the body of a POST to
    /// procurators/, associations/ or security/{method} as DATA_FOLDER/directory/{controller}.{method}.{ticks}.json
    /// and answers 200; a body that is not that controller's DTO as JSON gets 400, another controller 404.
    /// </summary>
    class DirectoryApi
    {
        public const string Path = "/directory/";

        private static readonly Dictionary<string, Type> dtoTypes = new Dictionary<string, Type>
        {
            { "procurators", typeof(ProcuratorSignedDto) },
            { "associations", typeof(AssociationSignedDto) },
            { "security", typeof(UserSignedDto) }
        };

        private readonly string folder;

        public DirectoryApi(string dataFolder)
        {
            folder = System.IO.Path.Combine(dataFolder, "directory");
        }

        public void Handle(HttpListenerContext context)
        {
            string[] route = context.Request.Url.AbsolutePath.Substring(Path.Length).Trim('/').Split('/');
            Type dtoType;
            if (route.Length != 2 || !dtoTypes.TryGetValue(route[0].ToLower(), out dtoType))
            {
                Program.Answer(context.Response, 404, "text/plain", "No such controller/method.");
                return;
            }

            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            object dto = null;
            try
            {
                dto = JsonConvert.DeserializeObject(body, dtoType, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
            }
            catch (JsonException)
            {
            }
            if (dto == null)
            {
                Program.Answer(context.Response, 400, "text/plain", "The body is not a " + dtoType.Name + " as JSON.");
                return;
            }

            string fileName = route[0] + "." + route[1] + "." + DateTime.Now.Ticks + ".json";
            Directory.CreateDirectory(folder);
            File.WriteAllText(System.IO.Path.Combine(folder, fileName), body);
            Program.Answer(context.Response, 200, "application/json", JsonConvert.SerializeObject(new { stored = fileName }));
        }
    }
}
