/*
 * Exposes Web API actions that sign or verify data with a certificate chosen by subject or by
 * serial number. The data can be CAdES or PAdES over base64 bytes, XML Digital Signature over an
 * XmlDocument or XDocument, or a JSON signature over a JObject that is first pruned of empty
 * values and listed properties. Most sign and verify actions first reject a request whose
 * SignOperation does not match the action. ProxiForOldIE forwards decoded JSON to a configured
 * directory API, presenting the certificate as a TLS client certificate. The legacy actions retry
 * inside a loop and report a code and message. The two-phase pair shares static ticket
 * dictionaries across requests, and UploadFile signs a PDF and posts it and its first page in two
 * chained requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Http;
using System.Security.Cryptography.X509Certificates;
using Ixdalor.Signature.Forms.Wrappers;
using System.Xml;
using Ixdalor.Signature.Forms.Extensions;
using Ixdalor.Signature.Forms.Api.Exceptions;
using System.Xml.Linq;
using IXDALOR.SOLBENOR.SignatureAuth;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Ixdalor.Directory.Dto;
using System.Xml.Serialization;
using System.IO;
using System.Net.Http.Headers;

namespace Ixdalor.Signature.Forms.Api
{
    /// <summary>
    /// Keeps no per-request state in fields, apart from the two static ticket dictionaries, which
    /// every request and controller instance shares.
    /// </summary>
    public class SignatureController : ApiController
    {
        /// <summary>
        /// Returns only the Subject string of each certificate that GetFnmtCertificates yields,
        /// materialized into a list.
        /// </summary>
        [HttpGet]
        public IEnumerable<string> Get()
        {
            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            return (wrapper.GetFnmtCertificates().Select(c => c.Subject).ToList());
        }

        /// <summary>
        /// Data carries the content as base64, and the reply is the base64 of the bytes from
        /// SignWithCades_Bes_Deattached for the given subject. Invalid base64 makes
        /// Convert.FromBase64String throw a FormatException before any signing happens.
        /// </summary>
        [HttpPost]
        public string SignCadesBes(SignRequestDto signRequest)
        {
            // One DTO type serves both signing and verifying, so the operation flag is checked
            // here to stop a verify request from being signed.
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            var data = Convert.FromBase64String(signRequest.Data);
            return Convert.ToBase64String(CadesServiceWrapper.SignWithCades_Bes_Deattached(signRequest.Subject, data));
        }

        /// <summary>
        /// Works like SignCadesBes, except that signing only proceeds when
        /// SCardWrapper.isCertOnSmartCard accepts the subject; otherwise it throws
        /// CertificateNotFoundException.
        /// </summary>
        [HttpPost]
        public string SignCadesBesOvSmCrd(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }
            if (!SCardWrapper.isCertOnSmartCard(signRequest.Subject))
            {
                throw new CertificateNotFoundException("El certificado no se encunetra en el tarjetero.");
            }
            var data = Convert.FromBase64String(signRequest.Data);
            return Convert.ToBase64String(CadesServiceWrapper.SignWithCades_Bes_Deattached(signRequest.Subject, data));
        }
    
        /// <summary>
        /// Data is the base64 signature and OriginalData is the base64 of the signed content. Both
        /// are decoded before the call, and the wrapper's boolean is returned unchanged.
        /// </summary>
        [HttpPost]
        public bool VerifyCadesBes(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Verify)
            {
                throw new IncorrectSignatureOperationException();
            }

            var data = Convert.FromBase64String(signRequest.Data);
            var originalData = Convert.FromBase64String(signRequest.OriginalData);


            return (CadesServiceWrapper.VerifyWithCades_Bes(signRequest.Subject, data, originalData));
        }

        /// <summary>
        /// Base64 in, base64 out around PadesServiceWrapper.SignWithPades for the given subject.
        /// </summary>
        [HttpPost]
        public string SignPades(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            var data = Convert.FromBase64String(signRequest.Data);
            return Convert.ToBase64String(PadesServiceWrapper.SignWithPades(signRequest.Subject, data));
        }

        /// <summary>
        /// Unlike the enveloped variant, Data here is plain XML text, not base64. The reply is the
        /// InnerXml of the document after the SignXmlDsig extension has run on it.
        /// </summary>
        [HttpPost]
        public string SignXml(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            var certificate = wrapper.GetCertificateBySubject(signRequest.Subject);

            // PreserveWhitespace keeps whitespace nodes, so the signed content matches what a
            // verifier loads. A null XmlResolver stops external DTDs and entities from being
            // fetched while parsing.
            var xmlDoc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            xmlDoc.LoadXml(signRequest.Data);
            xmlDoc.SignXmlDsig(certificate);
            return (xmlDoc.InnerXml);
        }


        /// <summary>
        /// Loads the XML with the same settings as SignXml, so a document signed there and sent
        /// back unchanged is parsed the same way before VerifyXmlDsig checks it against the
        /// subject's certificate.
        /// </summary>
        [HttpPost]
        public bool VerifyXml(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Verify)
            {
                throw new IncorrectSignatureOperationException();
            }

            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            var certificate = wrapper.GetCertificateBySubject(signRequest.Subject);

            var xmlDoc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            xmlDoc.LoadXml(signRequest.Data);

            return (xmlDoc.VerifyXmlDsig(certificate));
        }

        /// <summary>
        /// Data is the base64 of an XML document. The reply is the base64 of the UTF-8 text of the
        /// signed XDocument.
        /// </summary>
        [HttpPost]
        public string SignXmlDsignEnveloped(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            var certificate = wrapper.GetCertificateBySubject(signRequest.Subject);

            var toBeSigned = XDocument.Load(new MemoryStream(Convert.FromBase64String(signRequest.Data)));
            var signed = XmlEnvelopedDsig.SignDocument(toBeSigned, certificate);
            // DisableFormatting writes the signed tree without adding indentation, which would
            // otherwise alter the text that the signature covers.
            return (Convert.ToBase64String(Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting))));
        }

        /// <summary>
        /// Takes a SingleRequest, so there is no operation check and no subject. The result depends
        /// only on what XmlEnvelopedDsig.VerifySignature finds in the decoded document.
        /// </summary>
        [HttpPost]
        public bool VerifyXmlDsignEnveloped(SingleRequest verifyRequest)
        {
            var verifying = XDocument.Load(new MemoryStream(Convert.FromBase64String(verifyRequest.Data)));
            return (XmlEnvelopedDsig.VerifySignature(verifying));
        }

        /// <summary>
        /// Prunes the parsed object with ClearJson before the SignJson extension signs it, so the
        /// signature covers the pruned form. That pruned form, rendered by JObject.ToString, is
        /// what the reply carries.
        /// </summary>
        [HttpPost]
        public string SignJson(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            var certificate = wrapper.GetCertificateBySubject(signRequest.Subject);
            
            var data = JObject.Parse(signRequest.Data);
            this.ClearJson(data);
            data.SignJson(certificate);
            return (data.ToString());
        }

        /// <summary>
        /// Same as SignJson, but Data arrives percent-encoded and is unescaped first; for example
        /// "%7B%7D" becomes "{}" before JObject.Parse.
        /// </summary>
        [HttpPost]
        public string SignJsonOldIE(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            var certificate = wrapper.GetCertificateBySubject(signRequest.Subject);
            
            var data = JObject.Parse(Uri.UnescapeDataString(signRequest.Data));
            this.ClearJson(data);
            data.SignJson(certificate);
            return (data.ToString());
        }

        /// <summary>
        /// Posts the request's JSON to Controller/Method under BaseAddress through ParseAndUpdate,
        /// using the subject's certificate as the TLS client certificate. It returns "OK" or "KO"
        /// according to the remote status.
        /// </summary>
        [HttpPost]
        public string ProxiForOldIE(ProxiForOldIEDto inputRequest)
        {
            if (inputRequest.SignOperation != SignOperation.ProxyForOldIE)
            {
                throw new IncorrectSignatureOperationException();
            }
            // The user's certificate is only presented to the directory API addresses of the configuration.
            if (!ConfigurationManager.AppSettings["DirectoryApiBaseAddresses"].Split(';').Any(a => new Uri(a).IsBaseOf(new Uri(inputRequest.BaseAddress))))
            {
                // DirectoryApiBaseAddresses is split on ';'. Each entry is parsed as a Uri, and
                // IsBaseOf requires the request address to lie at or under one of them. When no
                // entry matches, the request fails here, before any certificate is loaded.
                throw new ArgumentException("The base address is not a directory API address of the configuration: " + inputRequest.BaseAddress, "BaseAddress");
            }
            var wrapper = new CertificateStoreWrapper();

            string result;
            // This certificate is added to the handler below, so it is offered for TLS client
            // authentication on every request this HttpClient sends.
            X509Certificate2 certificate = wrapper.GetCertificateBySubject(inputRequest.Subject);
            using (var handler = new System.Net.Http.WebRequestHandler())
            {
                handler.ClientCertificates.Add(certificate);

                using (var client = new HttpClient(handler))
                {
                    client.BaseAddress = new Uri(inputRequest.BaseAddress);

                    // The Accept header is reset to application/json only, so the remote API is
                    // asked for JSON whatever the client defaults held.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Blocks on Result until the asynchronous post completes, so the handler and
                    // client stay alive, inside their using blocks, until the response has been
                    // read.
                    result = this.ParseAndUpdate(inputRequest.Data, inputRequest.ControllerOnServer, inputRequest.MethodOnServer, client).Result;
                }
            }
            return (result);
        }

        /// <summary>
        /// Names are compared against the property name after ToLower and Trim, so matching ignores
        /// case and surrounding whitespace. The check runs in ClearNode, which receives only
        /// properties with scalar values, so a listed name whose value is an object or array is not
        /// removed by this list.
        /// </summary>
        private List<string> excludedProperties = new List<string>{ "computeduniquenumberofassociated", 
                                                                    "fullvisualaddress",
                                                                    "procuratorstatelocal",
                                                                    "sexlocal"};

        /// <summary>
        /// Entry point for pruning. ClearArray walks objects and arrays alike, so the root object
        /// is handled like any other container.
        /// </summary>
        private void ClearJson(JObject json)
        {
             this.ClearArray(json);
        }

        /// <summary>
        /// Handles one scalar token, either a JProperty or a bare array element. It removes the
        /// property when its name is in excludedProperties, or removes the property or element when
        /// the value is null, a blank string, the all-zero GUID text, or Guid.Empty. Other scalars,
        /// such as numbers and booleans, stay.
        /// </summary>
        private void ClearNode(JToken node)
        {
            JToken workWithNode = node;
            JProperty foundProperty = null;
            if (workWithNode.Type == JTokenType.Property)
            {
                foundProperty = workWithNode as JProperty;
                workWithNode = foundProperty.Value;

                var lcName = foundProperty.Name.ToLower().Trim();
                if (excludedProperties.Contains(lcName))
                {
                    RemoveNode(foundProperty);
                    return;
                }
            }

            // There is no return after these removals, so the later type checks still run on the
            // same token. A Null token matches none of them and falls through quietly.
            if (workWithNode.Type == JTokenType.Null)
            {
                if (foundProperty != null)
                {
                    RemoveNode(foundProperty);
                }
                else
                {
                    RemoveNode(workWithNode);
                }
            }

            if (workWithNode.Type == JTokenType.String)
            {
                var strValue = workWithNode.Value<string>();
                // Trim makes padded values count too, so " 00000000-0000-0000-0000-000000000000 "
                // is removed just like "   " or "".
                if (String.IsNullOrWhiteSpace(strValue) || (strValue.Trim() == "00000000-0000-0000-0000-000000000000"))
                {
                    if (foundProperty != null)
                    {
                        RemoveNode(foundProperty);
                    }
                    else
                    {
                        RemoveNode(workWithNode);
                    }
                }
            }

            if (workWithNode.Type == JTokenType.Guid)
            {
                if (workWithNode.Value<Guid>() == Guid.Empty)
                {
                    if (foundProperty != null)
                    {
                        RemoveNode(foundProperty);
                    }
                    else
                    {
                        RemoveNode(workWithNode);
                    }
                }
            }

            // ClearArray recurses into containers itself, so reaching this point means ClearNode
            // was called directly with an object or array.
            if ((workWithNode.Type == JTokenType.Array) || (workWithNode.Type == JTokenType.Object))
            {
                throw new NotSupportedException("Node Type is not supported.");
            }

            // JTokenType.None marks an uninitialized token. It is reported as an error rather than
            // being kept or removed.
            if (workWithNode.Type == JTokenType.None)
            {
                throw new Exception("Token Type is empty.");
            }

        }

        /// <summary>
        /// For a value token whose parent is a property inside a container, the whole property is
        /// removed so no name is left without a value; for example, the null in {"a":null} removes
        /// "a". A JProperty argument or an array element is detached from its parent, and a token
        /// with no parent is left in place.
        /// </summary>
        private void RemoveNode(JToken node)
        {
            if ((node.Parent != null) 
                && (node.Parent.Type == JTokenType.Property && node.Parent.Parent != null))
            {
                node.Parent.Remove();
                return;
            }
            if (node.Parent != null)
            {
                node.Remove();
            }
        }

        /// <summary>
        /// Children are copied into a list first, so removing tokens during the loop does not
        /// disturb iteration. Containers are cleaned depth-first and removed if pruning left them
        /// empty. For example, {"x":{"y":""},"z":[1,null]} becomes {"z":[1]}: y goes, x is then
        /// empty and goes, and the null array element is removed.
        /// </summary>
        private void ClearArray(JToken node)
        {
            IList<JToken> propList = node.Children().ToList();
            for (int ipr = 0; ipr < propList.Count; ipr++)
            {
                JToken t = propList[ipr];
                JProperty foundProperty = null;
                if (t.Type == JTokenType.Property)
                {
                    foundProperty = t as JProperty;
                    t = foundProperty.Value;
                }

                if (t.Type == JTokenType.Object || t.Type == JTokenType.Array)
                {

                    this.ClearArray(t);

                    // Emptiness is checked only after the recursive call, so a container that held
                    // nothing but prunable values is removed too. Its own parent is then checked
                    // in turn by the caller one level up.
                    if (t.Children().Count() == 0)
                    {
                        if (foundProperty != null)
                        {
                            this.RemoveNode(foundProperty);
                        }
                        else
                        {
                            this.RemoveNode(t);
                        }
                    }
                }
                else if (foundProperty != null)
                {
                    this.ClearNode(foundProperty);
                }
                else
                {
                    this.ClearNode(t);
                }
            }
        }

        /// <summary>
        /// Data is percent-decoded and deserialized into the DTO chosen by the lowercased
        /// Controller name. It is then posted as JSON to "Controller/Method" relative to the
        /// client's BaseAddress, keeping Controller's original casing in the path. JSON properties
        /// the DTO does not map are dropped by this round trip. An unknown controller throws before
        /// any request is sent.
        /// </summary>
        private async Task<string> ParseAndUpdate(string Data, string Controller, string Method, HttpClient client)
        {
            string lcController = Controller.ToLower();
            var data = Uri.UnescapeDataString(Data);
            // The initial "KO" is replaced on every path that reaches the return; a 2xx status
            // gives "OK" and any other gives "KO".
            string result = "KO";
            HttpResponseMessage response;
            switch (lcController)
            {
                case "procurators":
                    var procuratorSignedDto = JsonConvert.DeserializeObject<ProcuratorSignedDto>(data);
                    response = await client.PostAsJsonAsync(Controller + "/" + Method, procuratorSignedDto); break;
                case "associations":
                    var associationSignedDto = JsonConvert.DeserializeObject<AssociationSignedDto>(data);
                    response = await client.PostAsJsonAsync(Controller + "/" + Method, associationSignedDto); break;
                case "security":
                    var aclUserSignedDto = JsonConvert.DeserializeObject<UserSignedDto>(data);
                    response = await client.PostAsJsonAsync(Controller + "/" + Method, aclUserSignedDto); break;
                default:
                    throw new IncorrectSignatureOperationException();
            }
            if (response.IsSuccessStatusCode)
            {
                result = "OK";
            }
            else
            {
                result = "KO";
            }
            return (result);
        }
        /// <summary>
        /// The data is parsed without ClearJson, so the caller must send the pruned and signed text
        /// that SignJson returned; unpruned input is verified as it stands.
        /// </summary>
        [HttpPost]
        public bool VerifyJson(SignRequestDto signRequest)
        {
            if (signRequest.SignOperation != SignOperation.Verify)
            {
                throw new IncorrectSignatureOperationException();
            }

            CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
            var certificate = wrapper.GetCertificateBySubject(signRequest.Subject);
            var data = JObject.Parse(signRequest.Data);
            return ((JsonSigExtensions.VerifyJson(data, certificate)));
        }

        /// <summary>
        /// Resolves the subject from CertSerialNumber, signs attached or detached according to
        /// Attached, and never throws after the operation check. Errors become codigo 1 with the
        /// exception message, and a success leaves codigo 0 with the base64 signature.
        /// </summary>
        [HttpPost]
        [Obsolete("Metodo mantenido solo para dar soporte a la aplicación de TdCyPdE. Usar en su  lugar SignCadesBes o SignCadesBesOvSmCrd.")]
        public ReturnValueFromLegacyTdcyPde dame_CADES_B64cadena_con_NSCert(SignRequestDtoFromLegacyTdcyPde request)
        {
            if (request.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            // One result object is reused across attempts, so a later success overwrites the
            // codigo and mensaje left by an earlier failure.
            ReturnValueFromLegacyTdcyPde result = new ReturnValueFromLegacyTdcyPde();
            int contador = 0; 
            do
            {
                try
                {
                    CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
                    var subject = wrapper.ObtainSubjectFromSerialNumber(request.CertSerialNumber);

                    var data = Convert.FromBase64String(request.Data);
                    byte[] signedData;
                    if (request.Attached)
                    {
                        signedData = CadesServiceWrapper.SignWithCades_Bes_Attached(subject, data);
                    }
                    else
                    {
                        signedData = CadesServiceWrapper.SignWithCades_Bes_Deattached(subject, data);
                    }
                    var signedCades = Convert.ToBase64String(signedData);
                    result.mensaje = signedCades;
                    result.codigo = 0;
                }
                catch (Exception ex)
                {
                    result.codigo = 1;
                    result.mensaje = ex.Message;
                }
                // The delay grows with contador: 0, 600, 1200 and 1800 ms after attempts one to
                // four. Because contador <= 3 is tested after the increment, at most four attempts
                // run, and the wait also happens once after the final attempt.
                System.Threading.Thread.Sleep(contador * 600);
                contador++;
            }
            while (result.codigo != 0 && contador <= 3);
            return (result);
        }

        /// <summary>
        /// PAdES counterpart of the CAdES legacy action, with the same subject lookup, error codes
        /// and four-attempt retry timing.
        /// </summary>
        [HttpPost]
        [Obsolete("Metodo mantenido solo para dar soporte a la aplicación de TdCyPdE. Usar en su  lugar SignPades.")]
        public ReturnValueFromLegacyTdcyPde dame_PADES_B64cadena_con_NSCert(SignRequestDtoFromLegacyTdcyPde request)
        {
            if (request.SignOperation != SignOperation.Sign)
            {
                throw new IncorrectSignatureOperationException();
            }

            ReturnValueFromLegacyTdcyPde result = new ReturnValueFromLegacyTdcyPde();
            int contador = 0; 
            do
            {
                try
                {
                    CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
                    var subject = wrapper.ObtainSubjectFromSerialNumber(request.CertSerialNumber);

                    var data = Convert.FromBase64String(request.Data);
                    var signedPades = Convert.ToBase64String(PadesServiceWrapper.SignWithPades(subject, data));
                    result.mensaje = signedPades;
                    result.codigo = 0;
                }
                catch (Exception ex)
                {
                    result.codigo = 1;
                    result.mensaje = ex.Message;
                }
                System.Threading.Thread.Sleep(contador * 600);
                contador++;
            }
            while (result.codigo != 0 && contador <= 3);
            return (result);
        }

        /// <summary>
        /// Has no SignOperation check. The subject lookup runs only so that its exception is
        /// caught; its result is discarded. Outcomes are codigo 0 when isSmartCardAndDevice is
        /// true, 1 when it is false, and 5 on any exception, and both 1 and 5 are retried like the
        /// other legacy actions.
        /// </summary>
        [HttpPost]
        [Obsolete("Metodo mantenido solo para dar soporte a la aplicación de TdCyPdE. Usar en su  lugar SignCadesBes o SignCadesBesOvSmCrd.")]
        public ReturnValueFromLegacyTdcyPde comprobarCertificadoUsuario(SignRequestDtoFromLegacyTdcyPde request)
        {
            ReturnValueFromLegacyTdcyPde result;
            int contador = 0; 
            do
            {
                try
                {
                    CertificateStoreWrapper wrapper = new CertificateStoreWrapper();
                    wrapper.ObtainSubjectFromSerialNumber(request.CertSerialNumber);
                    if (SCardWrapper.isSmartCardAndDevice())
                    {
                        result = new ReturnValueFromLegacyTdcyPde { codigo = 0, mensaje = "OK" };
                    }
                    else
                    {
                        result = new ReturnValueFromLegacyTdcyPde { codigo = 1, mensaje = "No se encuentra ningun lector de tarjetas conectado" };
                    }
                }
                catch (Exception ex)
                {
                    result = new ReturnValueFromLegacyTdcyPde { codigo = 5, mensaje = "Se produjo una excepción:" + ex.Message };
                }
                System.Threading.Thread.Sleep(contador * 600);
                contador++;
            }
            while (result.codigo != 0 && contador <= 3);
            return (result);
        }

        /// <summary>
        /// Returns Data unchanged as mensaje with codigo 0; the two-phase flow can dispatch its
        /// "echo" operation here.
        /// </summary>
        [HttpPost]
        public ReturnValueFromLegacyTdcyPde echo(SingleRequest request)
        {
            return (new ReturnValueFromLegacyTdcyPde { codigo = 0, mensaje = request.Data });
        }

        /// <summary>
        /// Shared across all requests. The first dictionary maps a ticket to its XML-serialized
        /// result, and the second maps a ticket to its state: "pendding", "ending" or "error". Add
        /// is called through IDictionary, so adding a ticket that is already present throws an
        /// ArgumentException.
        /// </summary>
        private static IDictionary<string, string> ieTowPhasesQueries = new ConcurrentDictionary<string, string>();
        private static IDictionary<string, string> preIeTowPhasesQueries = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Runs one legacy operation chosen by the lowercased Operation name and stores the
        /// XML-serialized result under the ticket. Phase two then fetches that result in a separate
        /// request.
        /// </summary>
        [HttpPost]
        public void doWorkOnTowPhasesOne(SignRequestDtoFromLegacyTdcyPdeOnTowPhases rqst)
        {
            // Registering the ticket before doing any work lets phase two report "pendding" while
            // the operation runs. A ticket still present from an earlier call throws here, before
            // any work starts.
            preIeTowPhasesQueries.Add(rqst.Ticket, "pendding");
            try
            {
                ReturnValueFromLegacyTdcyPde returnValue = new ReturnValueFromLegacyTdcyPde();
                if (rqst.Operation.ToLower() == "echo")
                {
                    returnValue = echo(new SingleRequest { Data = rqst.Data });
                }
                else if (rqst.Operation.ToLower() == "comprobarcertificadousuario")
                {
                    returnValue = comprobarCertificadoUsuario(new SignRequestDtoFromLegacyTdcyPde { CertSerialNumber = rqst.CertSerialNumber });
                }
                else if (rqst.Operation.ToLower() == "dame_cades_b64cadena_con_nscert")
                {
                    returnValue = dame_CADES_B64cadena_con_NSCert(new SignRequestDtoFromLegacyTdcyPde
                                                                        {
                                                                            SignOperation = rqst.SignOperation,
                                                                            CertSerialNumber = rqst.CertSerialNumber,
                                                                            Data = rqst.Data,
                                                                            Attached = rqst.Attached
                                                                        });
                }
                else
                {
                    throw new IncorrectSignatureOperationException();
                }
                var returnAsSerializedObject = SerializeObject<ReturnValueFromLegacyTdcyPde>(returnValue);
                // The result is stored before the state becomes "ending", so a reader that sees
                // "ending" can also find the result.
                ieTowPhasesQueries.Add(rqst.Ticket, returnAsSerializedObject);
                preIeTowPhasesQueries[rqst.Ticket] = "ending";
            }
            catch(Exception e)
            {
                // On failure the state records "error" for phase two and the exception propagates
                // to the caller. No result entry exists for this ticket at that point.
                preIeTowPhasesQueries[rqst.Ticket] = "error";
                throw e;
            }
        }

        /// <summary>
        /// Polls up to 20 times, 3 s apart, so it waits about 60 s at most for the result. A found
        /// result is removed together with its state and returned, which means each ticket's result
        /// can be read only once.
        /// </summary>
        [HttpGet]
        public ReturnValueFromLegacyTdcyPde doWorkOnTowPhasesTow(string guid)
        {
            for (int i = 0; i < 20; i++)
            {
                if (ieTowPhasesQueries.ContainsKey(guid))
                {
                    break;
                }
                System.Threading.Thread.Sleep(3000);
            }
            if (ieTowPhasesQueries.ContainsKey(guid))
            {
                var serializedReturnValue = ieTowPhasesQueries[guid];
                ieTowPhasesQueries.Remove(guid);
                preIeTowPhasesQueries.Remove(guid);
                return((ReturnValueFromLegacyTdcyPde)DeserializeObject<ReturnValueFromLegacyTdcyPde>(serializedReturnValue));
            }
            // Without a result, the reply carries codigo 9999 and the ticket's state: "pendding"
            // while it is still running, "error" after a failure, or "without phase one" for an
            // unknown ticket.
            string errorOrStateMessage = (preIeTowPhasesQueries.ContainsKey(guid)?preIeTowPhasesQueries[guid]:"without phase one");
            if (errorOrStateMessage == "error")
            {
                // Only an "error" ticket is cleared here, which lets the ticket be used again. A
                // "pendding" ticket stays registered for a later poll.
                preIeTowPhasesQueries.Remove(guid);
                if (ieTowPhasesQueries.ContainsKey(guid))
                {
                    ieTowPhasesQueries.Remove(guid);
                }
            }
            return (new ReturnValueFromLegacyTdcyPde { codigo = 9999, mensaje = errorOrStateMessage });
        }

        /// <summary>
        /// Reads a multipart upload with the form fields IsPrincipal, ACUMESSAGEID and SUBJECT,
        /// matched case-insensitively through ToUpper, plus one file. It signs the file with PAdES,
        /// posts it, then posts its first page under the message id returned by that post. Any
        /// exception becomes a 500 response carrying the exception message.
        /// </summary>
        [HttpPost]
        [ActionName("uploadfile")]
        public async Task<HttpResponseMessage> UploadFile()
        {
            string fileName = string.Empty;
            Guid solbenorMessageId = Guid.Empty;
            //We assume in our multi system that it can only be received one file one this service
            bool sinFichero = true;
            MemoryStream memFileSt = new MemoryStream();
            bool isPrincipal = false;
            string subject = string.Empty;

            try
            {
                if (!Request.Content.IsMimeMultipartContent())
                {
                    throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
                }
                var provider = new MultipartMemoryStreamProvider();
                await Request.Content.ReadAsMultipartAsync(provider);

                //access form data
                foreach (HttpContent ctnt in provider.Contents)
                {
                    //now read individual part into STREAM
                    string contentId; 
                    // A part whose Content-Disposition has no file name is treated as a form
                    // field. Quotes are stripped from its name before matching, and unrecognised
                    // names are ignored.
                    if (string.IsNullOrEmpty(ctnt.Headers.ContentDisposition.FileName))
                    {
                        contentId = ctnt.Headers.ContentDisposition.Name.Replace("\"", string.Empty);
                        string value = ctnt.ReadAsStringAsync().Result;
                        if (contentId.ToUpper() == "ISPRINCIPAL")
                        {
                            try
                            {
                                isPrincipal = Boolean.Parse(value);
                            }
                            catch (Exception)
                            {
                                throw new System.ArgumentException("IsPrincipal can not be parse to boolean value:" + value + ".", "IsPrincipal");
                            }
                        }
                        else if (contentId.ToUpper() == "ACUMESSAGEID")
                        {
                            try
                            {
                                // When this field is absent the id stays Guid.Empty, and that
                                // value is passed to the first post.
                                solbenorMessageId = Guid.Parse(value);
                            }
                            catch (Exception)
                            {
                                throw new System.ArgumentException("SolbenorMessageId can not be parse to Guid value:" + value + ".", "ACUMESSAGEID");
                            }
                        }
                        else if (contentId.ToUpper() == "SUBJECT")
                        {
                            subject = value;
                        }

                    }
                    else
                    {
                        if (!sinFichero)
                        {
                            throw new System.ArgumentException("It can not be uploaded more than one file.", "file");
                        }
                        fileName = ctnt.Headers.ContentDisposition.FileName.Replace("\"", string.Empty);
                        Stream fileStream = ctnt.ReadAsStreamAsync().Result;
                        fileStream.CopyTo(memFileSt);
                        sinFichero = false;
                    }
                }
                // The checks run only after every part has been read, so a field order such as the
                // file arriving before SUBJECT is accepted.
                if (!isPrincipal)
                {
                    throw new System.ArgumentException("The file upload would be Principal: please check than IsPrincipal as true.");
                }
                if (sinFichero)
                {
                    throw new System.ArgumentException("There is not file on this upload. Please send a file on this upload.");
                }
                if(String.IsNullOrEmpty(subject))
                {
                    throw new System.ArgumentException("There is not signature cert subject.Please add a cert subject.");
                }

                // MemoryStream.ToArray copies the whole buffer regardless of Position, so the copy
                // done in the loop needs no rewind.
                var uploadedFile = memFileSt.ToArray();
                // The first page is taken from the unsigned upload, while the full file is
                // PAdES-signed. Only the full file goes out signed.
                var firstPageResult = PdfTreatmentServiceWrapper.ExtractFirstPage(uploadedFile);
                var signedFile = PadesServiceWrapper.SignWithPades(subject, uploadedFile);
                var principalResponse = PrincipalFilePostWebRequest.GenerateStreamRequest(subject, solbenorMessageId, fileName, signedFile, false);
                string principalResponseText;
                string firstPageResponseText;
                HttpResponseMessage result;
                // HttpWebRequest.GetResponse throws WebException for error statuses, which the
                // outer catch turns into a 500. A status reaching this point is therefore a
                // success code.
                using (HttpWebResponse response = (HttpWebResponse)principalResponse.GetResponse())
                {
                    using (StreamReader stremRd = new StreamReader(response.GetResponseStream()))
                    {
                        principalResponseText = stremRd.ReadToEnd();
                        object o = JsonConvert.DeserializeObject(principalResponseText);
                        // The id returned in the first response's JSON replaces the one from the
                        // form, so the first-page post is tied to that message. A missing
                        // solbenorMessageId throws and ends as a 500.
                        solbenorMessageId = Guid.Parse(((dynamic)o).solbenorMessageId.ToString());
                        result = new HttpResponseMessage(response.StatusCode);
                    }
                }
                HttpResponseMessage result1;
                // The first-page file is named after the upload; for example "a.pdf" becomes "a
                // [1st page].pdf". It is posted with the flag true, while the signed file was
                // posted with false.
                using (HttpWebResponse response = (HttpWebResponse)(PrincipalFilePostWebRequest.GenerateStreamRequest(subject, solbenorMessageId, Path.GetFileNameWithoutExtension(fileName) + " [1st page]" + Path.GetExtension(fileName), firstPageResult, true)).GetResponse())
                {
                    using (StreamReader stremRd = new StreamReader(response.GetResponseStream()))
                    {
                        firstPageResponseText = stremRd.ReadToEnd();
                        result1 = new HttpResponseMessage(response.StatusCode);
                    }
                }
                // The first post's status is kept unless the second is not 200 OK; for example,
                // 200 then 201 gives a 201 response.
                if (result1.StatusCode != HttpStatusCode.OK)
                {
                    result.StatusCode = result1.StatusCode;
                }
                // Joins both response bodies into one text "[first, second]", which is a JSON
                // array when each body is JSON.
                result.Content = new StringContent("[" + principalResponseText + ", " + firstPageResponseText + "]", System.Text.Encoding.UTF8, "application/json");

                return result;
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns object, so callers cast to T, as phase two does. Input must be the XML text that
        /// SerializeObject produced for the same type.
        /// </summary>
        public static object DeserializeObject<T>(string toDeserialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringReader textReader = new StringReader(toDeserialize);
            return xmlSerializer.Deserialize(textReader);
        }

        /// <summary>
        /// Writes the object as XML through a StringWriter. The text round-trips through
        /// DeserializeObject with the same T in the two-phase flow.
        /// </summary>
        public static string SerializeObject<T>(T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringWriter textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }
    }
}
