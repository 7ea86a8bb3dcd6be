/*
 * Builds a POST request whose multipart/form-data body carries a PDF and three text fields, with a
 * client certificate chosen by subject. GenerateStreamRequest makes one boundary and hands it to
 * each FormValue and FormUploadedFile part. It writes the text parts first, then the file, then
 * the closing delimiter into the request stream. The target address is read once from app settings
 * and cached in a static field that every call shares.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixdalor.Signature.Forms.Wrappers;

namespace Ixdalor.Signature.Forms.Api
{
  /// <summary>
  /// Esta classe preenche uma requisição http do tipo POST. O método usado é um multipart/form-data. O multipart/form-data
  /// é necessario por que o metodo posta um arquivo binario junto com outros campos textos para serem enviados.o
  /// </summary>
  internal class PrincipalFilePostWebRequest
  {
    private static string uri;
    private static string alternativeUri = "https://localhost:3843/api/fileservice/uploadfile/";

    public static string Uri
    {
      get
      {
        // The address is resolved lazily on the first read. Later reads return the cached value,
        // or one assigned through the setter, without reading configuration again.
        if (uri == null)
        {
          var configurations = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
          var exists = ConfigurationManager.AppSettings.AllKeys.Contains("SOLBENOR_TcPdE_FilePrincipalUri");
          if (exists)
          {
            uri = ConfigurationManager.AppSettings["SOLBENOR_TcPdE_FilePrincipalUri"];
          }
          else
          {
            // The missing key is only added to the opened configuration object. The default
            // address becomes the cached value.
            configurations.AppSettings.Settings.Add("SOLBENOR_TcPdE_FilePrincipalUri", alternativeUri);
            uri = alternativeUri;
          }
        }
        return uri;
      }
      set { uri = value;}
    }

    public static string CreateFormDataBoundary()
    {
        // The boundary is a run of dashes followed by the current tick count in lowercase hex, so
        // it changes from call to call.
        return "---------------------------" + DateTime.Now.Ticks.ToString("x");
    }

    /// <summary>
    /// The request comes back with its whole body already written, and the caller still has to get
    /// the response to send it. The certificate subject must match one that the store wrapper can
    /// find.
    /// </summary>
    public static HttpWebRequest GenerateStreamRequest(string certSubject,Guid solbenorMsgId, string fileName, byte[] file, bool isFirstPageOfAttachment)
    {
        var httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri);
        httpWebRequest.Method = "POST";
        httpWebRequest.KeepAlive = true;

        var certStoreWrapper = new CertificateStoreWrapper();
        httpWebRequest.ClientCertificates.Add(certStoreWrapper.GetCertificateBySubject(certSubject));

        var fDBoundary = CreateFormDataBoundary();
        httpWebRequest.ContentType = "multipart/form-data; boundary=" + fDBoundary;

        using (Stream stream = httpWebRequest.GetRequestStream())
        {
          FormValue isPmcPrincipalField = null;
          FormValue isPmcFirstPageField = null;
          // The two flags are always opposite. The first page of an attachment is sent as
          // IsFirstPage=true and IsPrincipal=false, and anything else as IsPrincipal=true and
          // IsFirstPage=false.
          if (isFirstPageOfAttachment)
          {
            isPmcFirstPageField = new FormValue("IsFirstPage", "true", fDBoundary);
            isPmcPrincipalField = new FormValue("IsPrincipal", "false", fDBoundary);
          }
          else
          {
            isPmcPrincipalField = new FormValue("IsPrincipal", "true", fDBoundary);
            isPmcFirstPageField = new FormValue("IsFirstPage", "false", fDBoundary);
          }


          FormValue solbenorMessageIdField = new FormValue("SolbenorMessageId", solbenorMsgId.ToString(), fDBoundary);
          FormUploadedFile fUpFile = new FormUploadedFile("file", fileName, fDBoundary, "application/pdf");
          //todos os campos do form devem ser gravados no stream antes do arq
          isPmcPrincipalField.WrittePart(stream);
          isPmcFirstPageField.WrittePart(stream);
          solbenorMessageIdField.WrittePart(stream);
          //FIM... A gravação do arquivo deve ser a ultima coisa a ser gravada.
          fUpFile.WrittePart(stream, file);

          // The closing delimiter "--" + boundary + "--" ends the multipart body. It relies on the
          // file part having ended with CRLF.
          byte[] endBoundaryMarkerTmp = Encoding.UTF8.GetBytes("--" + fDBoundary + "--");
          stream.Write(endBoundaryMarkerTmp, 0, endBoundaryMarkerTmp.Length);
          stream.Flush();
        }

        return httpWebRequest;
    }
  }

  class FormUploadedFile:FormValue
  {
    /// <summary>
    /// This is the header of a file part: the delimiter line, the disposition with field name and
    /// filename, the content type, then a blank line before the raw bytes.
    /// </summary>
    private const string FormUploadesTemplate = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n";
    private string contentType;

    internal string ContentType
    {
      get { return contentType; }
      set { contentType = value; }
    }


    internal FormUploadedFile(string formFieldName, string formFieldVal, string boundary,string contenType)
      :base(formFieldName, formFieldVal, boundary)
    {
      ContentType = contenType;
    }

    /// <summary>
    /// This is an overload with an extra byte array, not an override. Calling WrittePart(stream) on
    /// this object would emit a plain text part without the file.
    /// </summary>
    internal void WrittePart(Stream stream, byte[] rawFile)
    {
      var strtemplate = string.Format(FormUploadesTemplate, Boundary, FormFieldName, FormFieldVal, ContentType);
      var bytestemplate = Encoding.UTF8.GetBytes(strtemplate);
      stream.Write(bytestemplate, 0, bytestemplate.Length);

      // The file bytes are copied unencoded, followed by CRLF so that the next delimiter starts on
      // its own line.
      stream.Write(rawFile, 0, rawFile.Length);

      var byteCrLf = Encoding.UTF8.GetBytes("\r\n");
      stream.Write(byteCrLf, 0, byteCrLf.Length);
    }
  }

  class FormValue
  {
    /// <summary>
    /// For example, name IsPrincipal, value true and boundary B give "--B", the disposition line,
    /// an empty line, then "true", each ended by CRLF. Name and value are inserted as given.
    /// </summary>
    private const string FormValueTemplate = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n";
    private string boundary;
    private string formFieldName;
    private string formFieldVal;


    internal string FormFieldName
    {
      get { return formFieldName; }
      set { formFieldName = value; }
    }

    internal string FormFieldVal
    {
      get { return formFieldVal; }
      set { formFieldVal = value; }
    }

    internal string Boundary
    {
      get { return boundary; }
      set { boundary = value; }
    }

    internal FormValue(string formFieldName, string formFieldVal, string boundary)
    {
      FormFieldName = formFieldName;
      FormFieldVal = formFieldVal;
      Boundary = boundary;
    }

    internal virtual void WrittePart(Stream stream)
    {
      // The formatted text is UTF-8 encoded before it is written. Nothing is flushed here; the
      // caller flushes after the closing delimiter.
      var strtemplate = string.Format(FormValueTemplate, Boundary, formFieldName, formFieldVal);
      var bytestemplate = Encoding.UTF8.GetBytes(strtemplate);
      stream.Write(bytestemplate, 0, bytestemplate.Length);
    }
  }
}
