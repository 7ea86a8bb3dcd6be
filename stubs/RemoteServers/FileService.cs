// STAND-IN, not part of the product: the principal file service (setting
// SOLBENOR_TcPdE_FilePrincipalUri) to which SignatureController.UploadFile posts, through
// PrincipalFilePostWebRequest, the signed PDF and its first page.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace RemoteServers
{
    /// <summary>
    /// Takes the multipart form (IsPrincipal, IsFirstPage, SolbenorMessageId, file), stores the file as
    /// DATA_FOLDER/{message id}/{file name}, a new id where the form's is empty, and answers
    /// {"solbenorMessageId": ..., "fileName": ...}; a form with no file gets 400.
    /// </summary>
    class FileService
    {
        public const string Path = "/api/fileservice/uploadfile";

        private readonly string dataFolder;

        public FileService(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public void Handle(HttpListenerContext context)
        {
            var content = new StreamContent(context.Request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
            MultipartMemoryStreamProvider form = content.ReadAsMultipartAsync().Result;

            Guid messageId = Guid.Empty;
            HttpContent file = null;
            foreach (HttpContent part in form.Contents)
            {
                ContentDispositionHeaderValue disposition = part.Headers.ContentDisposition;
                if (disposition.FileName != null)
                {
                    file = part;
                }
                else if (disposition.Name.Trim('"') == "SolbenorMessageId")
                {
                    Guid.TryParse(part.ReadAsStringAsync().Result, out messageId);
                }
            }
            if (file == null)
            {
                Program.Answer(context.Response, 400, "application/json", "{\"message\":\"The form has no file.\"}");
                return;
            }
            if (messageId == Guid.Empty)
            {
                messageId = Guid.NewGuid();
            }
            string fileName = file.Headers.ContentDisposition.FileName.Trim('"');
            string folder = System.IO.Path.Combine(dataFolder, messageId.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(System.IO.Path.Combine(folder, fileName), file.ReadAsByteArrayAsync().Result);

            var answer = new JObject { { "solbenorMessageId", messageId.ToString() }, { "fileName", fileName } };
            Program.Answer(context.Response, 200, "application/json", answer.ToString());
        }
    }
}
