/*
 * Signs the XML file named by the first argument with the PFX certificate and password of the next
 * two arguments in both signature forms, and exits 0 only when both reloaded copies verify, else
 * 1.
 */
using IXDALOR.SOLBENOR.SignatureAuth;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace Example
{
    /// <summary>
    /// Signs an XML file with XmlEnvelopingDsig and with XmlEnvelopedDsig, writes both signed files
    /// beside it, reads them back and verifies both.
    /// Usage: mono Example.exe FILE.xml CERTIFICATE.pfx PASSWORD
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Whitespace is kept on load and left unformatted at the saves below, because added or
            // dropped whitespace changes the signed content and its digest would no longer match.
            var document = XDocument.Load(args[0], LoadOptions.PreserveWhitespace);
            var certificate = new X509Certificate2(args[1], args[2], X509KeyStorageFlags.Exportable);

            string envelopingFile = Path.ChangeExtension(args[0], ".enveloping.xml");
            string envelopedFile = Path.ChangeExtension(args[0], ".enveloped.xml");
            XmlEnvelopingDsig.SignDocument(document, certificate).Save(envelopingFile, SaveOptions.DisableFormatting);
            XmlEnvelopedDsig.SignDocument(document, certificate).Save(envelopedFile, SaveOptions.DisableFormatting);

            bool envelopingValid = XmlEnvelopingDsig.VerifySignature(XDocument.Load(envelopingFile, LoadOptions.PreserveWhitespace));
            bool envelopedValid = XmlEnvelopedDsig.VerifySignature(XDocument.Load(envelopedFile, LoadOptions.PreserveWhitespace));
            Console.WriteLine(envelopingFile + ": " + (envelopingValid ? "valid" : "INVALID"));
            Console.WriteLine(envelopedFile + ": " + (envelopedValid ? "valid" : "INVALID"));
            return envelopingValid && envelopedValid ? 0 : 1;
        }
    }
}
