/*
 * Runs one shared instance of the signature service over HTTPS on port 8444 and gives tests a
 * client pointed at its base address. xUnit builds this fixture once for every class that joins
 * the "Service" collection through ServiceCollection. The constructor starts the service before it
 * builds the client, and Dispose releases them in the reverse order. Post sends any object as
 * UTF-8 JSON and blocks until the reply arrives; Post<T> also checks for a 200 status before
 * reading the body as T.
 */
using Ixdalor.Signature.Forms.Wrappers;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Ixdalor.Tests
{
    /// <summary>
    /// The signature service as the window starts it, on the tests' HTTPS port 8444.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string BaseAddress = "https://localhost:8444/api/signature/";
        private readonly WebServiceWrapper service = new WebServiceWrapper();

        public ServiceFixture()
        {
            service.StartService(8444);
            Client = NewClient();
            Client.BaseAddress = new Uri(BaseAddress);
        }

        /// <summary>
        /// A client that takes the service's self-made certificate.
        /// </summary>
        public static HttpClient NewClient()
        {
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true };
            return new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(3) };
        }

        public HttpClient Client { get; }

        public HttpResponseMessage Post(string action, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Client.PostAsync(action, content).Result;
        }

        public T Post<T>(string action, object body)
        {
            var response = Post(action, body);
            // Checking the status first means a failed call shows up as an assertion on the status
            // code rather than as a JSON error.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            Client.Dispose();
            service.StopService();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
