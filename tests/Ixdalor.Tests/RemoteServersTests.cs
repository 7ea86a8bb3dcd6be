using Ixdalor.Signature.Forms.Api;
using Ixdalor.Signature.Forms.Api.Exceptions;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalor.Tests
{
    using Directory = System.IO.Directory;

    // uploadfile, ProxiForOldIE and the Launcher with the stand-in of stubs/RemoteServers (mono, port 3843).
    [Collection("Service")]
    public class RemoteServersTests : IDisposable
    {
        private const string Subject = "CN=PRUEBA UNO USUARIO, SERIALNUMBER=1A2B3C4D01, C=ES";
        private const string StandIn = "http://localhost:3843/";
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../"));
        private static readonly string LauncherExe = Root + "Launcher/bin/Debug/net48/Launcher.exe";
        private static readonly string StandInExe = Root + "stubs/RemoteServers/bin/Debug/net48/RemoteServers.exe";
        private readonly HttpClient Https;
        private readonly string work = Path.GetTempPath() + "remote-servers-" + Guid.NewGuid();
        private Process standIn;

        public RemoteServersTests(ServiceFixture service)
        {
            Https = service.Client;
            Directory.CreateDirectory(work + "/container");
        }

        [Fact]
        public async Task UploadFileSendsTheSignedPdfAndItsFirstPage()
        {
            StartStandIn();
            var response = await Https.PostAsync("uploadfile", Form("true", Subject, Pdf()));
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, body);
            JArray answers = JArray.Parse(body);
            Assert.Equal(new[] { "doc.pdf", "doc [1st page].pdf" }, answers.Select(a => (string)a["fileName"]));
            string id = (string)answers[0]["solbenorMessageId"];
            Assert.Equal(id, (string)answers[1]["solbenorMessageId"]);
            string folder = work + "/data/" + id + "/";
            Assert.Contains("/ByteRange", File.ReadAllText(folder + "doc.pdf"));
            Assert.True(File.Exists(folder + "doc [1st page].pdf"));
        }

        [Theory]
        [InlineData("false", Subject, true, "would be Principal")]
        [InlineData("true", Subject, false, "There is not file")]
        [InlineData("true", null, true, "There is not signature cert")]
        public async Task UploadFileRefusesNoPrincipalNoFileOrNoSubject(string isPrincipal, string subject, bool withFile, string message)
        {
            var response = await Https.PostAsync("uploadfile", Form(isPrincipal, subject, withFile ? Pdf() : null));
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public void ProxiForOldIEPostsEachSignedDto()
        {
            StartStandIn();
            foreach (string controller in new[] { "procurators", "associations", "security" })
            {
                string json = "{\"SignedData\":\"signed for " + controller + "\"}";
                Assert.Equal("OK", new SignatureController().ProxiForOldIE(Proxy("directory/", controller, json)));
                string stored = Directory.GetFiles(work + "/data/directory", controller + ".Update.*.json").Single();
                Assert.Equal("signed for " + controller, (string)JObject.Parse(File.ReadAllText(stored))["SignedData"]);
            }

            var elsewhere = Proxy("directory/", "procurators", "{}");
            elsewhere.BaseAddress = "http://localhost:3899/directory/";
            Assert.IsType<ArgumentException>(Record.Exception(() => new SignatureController().ProxiForOldIE(elsewhere)));
        }

        [Fact]
        public void ProxiForOldIEAnswersKOOnAnError()
        {
            StartStandIn();
            Assert.Equal("KO", new SignatureController().ProxiForOldIE(Proxy("elsewhere/", "security", "{}")));
        }

        [Fact]
        public void ProxiForOldIERefusesAnotherController()
        {
            var ex = Record.Exception(() => new SignatureController().ProxiForOldIE(Proxy("directory/", "users", "{}")));
            Assert.IsType<IncorrectSignatureOperationException>((ex as AggregateException)?.InnerException ?? ex);
        }

        [Fact]
        public void LauncherUpdatesBothFilesWhenNewer()
        {
            StartStandIn("2.0");
            string[] bat;
            string output = RunLauncher(out bat);
            string exe = ConfigurationManager.OpenExeConfiguration(LauncherExe).AppSettings.Settings["PathToSignatureExe"].Value;
            string get = "GetFileFromInet.exe \"" + StandIn + "container/";
            Assert.Equal(new[]
            {
                "MOVE \"Launcher.exe\" \"Launcher.exe.old\"", get + "Launcher.exe.2.0\" \"Launcher.exe\"",
                "MOVE  \"" + exe + "\" \"" + exe + ".old\"", get + exe + ".2.0\" \"" + exe + "\"", "START \"\" \"" + exe + "\""
            }, bat.Where(line => !line.StartsWith("ECHO") && line != "PAUSE"));
            Assert.Contains("Incluido en script info para actualizar Launcher.", output);
            Assert.Contains("Incluido en script info para actualizar Componente de Firma.", output);
        }

        [Fact]
        public void LauncherOnlyStartsWithTheSameVersionsAndKeepsItsId()
        {
            StartStandIn();
            string[] bat;
            string first = RunLauncher(out bat);
            Assert.Equal(2, bat.Length);
            string id = File.ReadAllText(work + "/installation.id");
            Assert.Contains("Se ha generado el id " + id, first);

            Assert.Contains("Leido Id app local.", RunLauncher(out bat));
            Assert.Equal(2, bat.Length);
            Assert.Equal(id, File.ReadAllText(work + "/installation.id"));
        }

        [Fact]
        public void LauncherSaysSoWithTheContainerDown()
        {
            string[] bat;
            Assert.Contains("No se han podido recuperar los datos. Local:True.Remoto:False.", RunLauncher(out bat));
            Assert.Equal(2, bat.Length);
        }

        public void Dispose()
        {
            standIn?.Kill();
            standIn?.WaitForExit();
            Directory.Delete(work, true);
        }

        // With versions, a container folder of the test's; else the one shipped.
        private void StartStandIn(string versions = null)
        {
            if (versions != null)
            {
                File.WriteAllText(work + "/container/update.txt", "UpdateServiceStaus=ON");
                File.WriteAllText(work + "/container/launcher.version", versions);
                File.WriteAllText(work + "/container/signature.version", versions);
            }
            standIn = Start("mono", "\"" + StandInExe + "\" 3843 data " + (versions != null ? "container" : ""), work);
            Assert.StartsWith("Listening", standIn.StandardOutput.ReadLine() ?? "not started");
        }

        // Launcher.exe and its config, in the test's folder; Mono refuses its last step, starting the .bat.
        private string RunLauncher(out string[] bat)
        {
            Array.ForEach(Directory.GetFiles(work, "*.bat"), File.Delete);
            Process launcher = Start("mono", "\"" + LauncherExe + "\"", work);
            string output = launcher.StandardOutput.ReadToEnd();
            Assert.Contains("Win32Exception", launcher.StandardError.ReadToEnd());
            launcher.WaitForExit();
            bat = File.ReadAllLines(Directory.GetFiles(work, "*.bat").Single());
            return output;
        }

        private static Process Start(string program, string arguments, string folder)
        {
            return Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        }

        private static ProxiForOldIEDto Proxy(string path, string controller, string json)
        {
            return new ProxiForOldIEDto { SignOperation = SignOperation.ProxyForOldIE, BaseAddress = StandIn + path, ControllerOnServer = controller, MethodOnServer = "Update", Data = Uri.EscapeDataString(json), Subject = Subject };
        }

        private static MultipartFormDataContent Form(string isPrincipal, string subject, byte[] pdf)
        {
            var form = new MultipartFormDataContent { { new StringContent(isPrincipal), "IsPrincipal" } };
            if (subject != null)
            {
                form.Add(new StringContent(subject), "Subject");
            }
            if (pdf != null)
            {
                form.Add(new ByteArrayContent(pdf), "file", "doc.pdf");
            }
            return form;
        }

        // A PDF of two empty pages.
        private static byte[] Pdf()
        {
            string page = "/Type /Page /Parent 2 0 R /MediaBox [0 0 595 842]";
            string[] objects = { "/Type /Catalog /Pages 2 0 R", "/Type /Pages /Count 2 /Kids [3 0 R 4 0 R]", page, page };
            string pdf = "%PDF-1.4\n", xref = "xref\n0 5\n0000000000 65535 f \n";
            for (int i = 0; i < objects.Length; i++)
            {
                xref += pdf.Length.ToString("D10") + " 00000 n \n";
                pdf += (i + 1) + " 0 obj\n<< " + objects[i] + " >>\nendobj\n";
            }
            return Encoding.ASCII.GetBytes(pdf + xref + "trailer\n<< /Size 5 /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
        }
    }
}
