/*
 * Lets the JSON formatter also read and write bodies declared as application/octet-stream,
 * alongside its inherited JSON types.
 */
using System.Net.Http.Formatting;
using System.Net.Http.Headers;

namespace Ixdalor.Signature.Forms.Api
{
  public class OctetStreamMediaFormatter : JsonMediaTypeFormatter
  {
    public OctetStreamMediaFormatter()
    {
      SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/octet-stream"));
    }
  }
}
