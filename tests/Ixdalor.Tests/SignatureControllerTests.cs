/*
 * Checks the signature controller both through the shared HTTPS service and by calling a
 * SignatureController instance in process. The HTTP tests cover listing certificates, echo and the
 * two-phase ticket flow. The in-process tests sign and then verify XML, enveloped XML DSig and
 * JSON, and check that a wrong SignOperation or an unknown subject is refused.
 */
using Ixdalor.Signature.Forms.Api;
using Ixdalor.Signature.Forms.Api.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalor.Tests
{
    [Collection("Service")]
    public class SignatureControllerTests
    {
        public const string SubjectOne = "CN=PRUEBA UNO USUARIO, SERIALNUMBER=1A2B3C4D01, C=ES";
        public const string SubjectTwo = "CN=PRUEBA DOS USUARIO, SERIALNUMBER=1A2B3C4D02, C=ES";
        private readonly ServiceFixture service;
        private readonly SignatureController controller = new SignatureController();

        public SignatureControllerTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void GetListsTheFnmtCertificatesOverHttps()
        {
            var subjects = JsonConvert.DeserializeObject<List<string>>(service.Client.GetStringAsync("Get").Result);
            // Both lists are sorted before they are compared, so the service may return the
            // subjects in any order, but it must return exactly these two.
            Assert.Equal(new[] { SubjectOne, SubjectTwo }.OrderBy(s => s), subjects.OrderBy(s => s));
        }

        [Fact]
        public void EchoOverHttps()
        {
            var result = service.Post<ReturnValueFromLegacyTdcyPde>("echo", new { Data = "hola" });
            Assert.Equal(0, result.codigo);
            Assert.Equal("hola", result.mensaje);
        }

        [Fact]
        public void TwoPhasesWithEchoOverHttps()
        {
            var ticket = Guid.NewGuid().ToString();
            // Phase one answers 204 with no body. The result comes back only from phase two, which
            // fetches it with the same ticket passed as the guid query parameter.
            var first = service.Post("doWorkOnTowPhasesOne", new { Ticket = ticket, Operation = "echo", Data = "dos fases" });
            Assert.Equal(HttpStatusCode.NoContent, first.StatusCode);
            var result = JsonConvert.DeserializeObject<ReturnValueFromLegacyTdcyPde>(
                service.Client.GetStringAsync("doWorkOnTowPhasesTow?guid=" + ticket).Result);
            Assert.Equal(0, result.codigo);
            Assert.Equal("dos fases", result.mensaje);

            // First phases that several clients make at once lose no ticket.
            Parallel.For(0, 10000, i => controller.doWorkOnTowPhasesOne(new SignRequestDtoFromLegacyTdcyPdeOnTowPhases { Ticket = ticket + i, Operation = "echo", Data = "dato " + i }));
            // Ticket ticket+i must give back exactly "dato " + i, so any entry lost or swapped
            // during the 10000 parallel calls fails here.
            for (int i = 0; i < 10000; i++)
            {
                Assert.Equal("dato " + i, controller.doWorkOnTowPhasesTow(ticket + i).mensaje);
            }
        }

        [Fact]
        public void SignXmlThenVerifyXml()
        {
            var signed = controller.SignXml(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = SubjectOne, Data = "<doc><a>1</a></doc>" });
            Assert.True(controller.VerifyXml(new SignRequestDto { SignOperation = SignOperation.Verify, Subject = SubjectOne, Data = signed }));
            // Changing the signed content from <a>1</a> to <a>2</a> must break the signature.
            // Verifying under SubjectTwo must fail even on untouched data.
            Assert.False(controller.VerifyXml(new SignRequestDto { SignOperation = SignOperation.Verify, Subject = SubjectOne, Data = signed.Replace("<a>1</a>", "<a>2</a>") }));
            Assert.False(controller.VerifyXml(new SignRequestDto { SignOperation = SignOperation.Verify, Subject = SubjectTwo, Data = signed }));
        }

        [Fact]
        public void SignXmlDsignEnvelopedThenVerify()
        {
            // This operation takes and returns Base64 text, so the XML is encoded before signing
            // and decoded before it is tampered with.
            var data = Convert.ToBase64String(Encoding.UTF8.GetBytes("<doc><a>1</a></doc>"));
            var signed = controller.SignXmlDsignEnveloped(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = SubjectOne, Data = data });
            Assert.True(controller.VerifyXmlDsignEnveloped(new SingleRequest { Data = signed }));
            var tampered = Encoding.UTF8.GetString(Convert.FromBase64String(signed)).Replace("<a>1</a>", "<a>2</a>");
            Assert.False(controller.VerifyXmlDsignEnveloped(new SingleRequest { Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(tampered)) }));
            // The forged document carries a correct signature made with its own self-issued
            // certificate under user one's name. It is refused only if verification judges the
            // certificate as well as the signature value.
            var forged = XmlDsigTests.Forged("<doc><a>2</a></doc>", false).OuterXml;
            Assert.False(controller.VerifyXmlDsignEnveloped(new SingleRequest { Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(forged)) }));
        }

        [Fact]
        public void SignJsonAndSignJsonOldIEThenVerifyJson()
        {
            var json = "{\"name\":\"Ana\",\"city\":\"León\"}";
            var signed = controller.SignJson(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = SubjectOne, Data = json });
            // The OldIE entry receives the JSON URI-escaped. Requiring the same output as SignJson
            // means it must unescape the data before signing.
            var signedOldIE = controller.SignJsonOldIE(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = SubjectOne, Data = Uri.EscapeDataString(json) });
            Assert.Equal(signed, signedOldIE);
            Assert.True(controller.VerifyJson(new SignRequestDto { SignOperation = SignOperation.Verify, Subject = SubjectOne, Data = signed }));
            Assert.False(controller.VerifyJson(new SignRequestDto { SignOperation = SignOperation.Verify, Subject = SubjectOne, Data = signed.Replace("Ana", "Eva") }));
        }

        [Fact]
        public void SignJsonClearsEmptyAndExcludedMembersFirst()
        {
            var json = "{\"id\":\"00000000-0000-0000-0000-000000000000\",\"name\":\"Ana\",\"SexLocal\":\"M\",\"fullVisualAddress\":\"x\","
                + "\"nif\":\" \",\"age\":3,\"birth\":null,\"address\":{\"zip\":\"\",\"city\":null},\"phones\":[\"\",\"600\"],"
                + "\"emails\":[],\"inner\":{\"keep\":true}}";
            var signed = JObject.Parse(controller.SignJson(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = SubjectOne, Data = json }));
            Assert.NotNull(signed["signature"]);
            // The signature is added as a top-level "signature" member, so it is removed before
            // the remaining members are compared.
            signed.Remove("signature");
            // Trace of the expected result: nif (a blank), birth (null), emails (empty) and the
            // empty string in phones are dropped. address goes because both of its members were
            // empty or null. id, SexLocal and fullVisualAddress go although they hold values.
            // name, age, the "600" phone and inner stay.
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"name\":\"Ana\",\"age\":3,\"phones\":[\"600\"],\"inner\":{\"keep\":true}}"), signed), signed.ToString());
        }

        [Fact]
        public void AWrongSignOperationIsRefused()
        {
            var sign = new SignRequestDto { SignOperation = SignOperation.Sign, Subject = SubjectOne, Data = "<doc/>" };
            var verify = new SignRequestDto { SignOperation = SignOperation.Verify, Subject = SubjectOne, Data = "<doc/>" };
            // Each sign method refuses a Verify request, and each verify method refuses a Sign
            // request, with IncorrectSignatureOperationException. Over HTTP the same mismatch
            // comes back as a 500.
            Assert.Throws<IncorrectSignatureOperationException>(() => controller.SignXml(verify));
            Assert.Throws<IncorrectSignatureOperationException>(() => controller.VerifyXml(sign));
            Assert.Throws<IncorrectSignatureOperationException>(() => controller.SignJson(verify));
            Assert.Throws<IncorrectSignatureOperationException>(() => controller.ProxiForOldIE(new ProxiForOldIEDto { SignOperation = SignOperation.Sign }));
            Assert.Equal(HttpStatusCode.InternalServerError, service.Post("SignXmlDsignEnveloped", verify).StatusCode);
        }

        [Fact]
        public void AnUnknownSubjectIsNotFound()
        {
            Assert.Throws<CertificateNotFoundException>(() => controller.SignXml(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = "CN=NADIE", Data = "<doc/>" }));
            // Assert.Throws needs the exact type: an empty subject raises ArgumentException, not
            // the CertificateNotFoundException raised for the unknown CN above.
            Assert.Throws<ArgumentException>(() => controller.SignJson(new SignRequestDto { SignOperation = SignOperation.Sign, Subject = "", Data = "{}" }));
        }
    }
}
