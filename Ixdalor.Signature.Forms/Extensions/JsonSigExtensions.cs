/*
 * Adds an RSA signature to a JSON object, and checks one, by hashing the object's serialized text
 * with SHA-1. SignJson stores the Base64 signature as a "signature" property on the object.
 * VerifyJson removes that property from a copy and hashes the rest. A check passes only if the
 * remaining object serializes to exactly the same text that was signed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ixdalor.Signature.Forms.Extensions
{
    public static class JsonSigExtensions
    {
        public static void SignJson(this JObject obj, X509Certificate2 certificate)
        {
            // JObject.ToString() gives indented JSON text, so the hash covers property order and
            // formatting as well as the values.
            byte[] objByte = Encoding.UTF8.GetBytes(obj.ToString());
            SHA1Managed sha1 = new SHA1Managed();
            byte[] objHash = sha1.ComputeHash(objByte);

            // The certificate's private key must be an RSACryptoServiceProvider, and SignHash must
            // be told the same SHA-1 OID that produced objHash.
            byte[] signature = (certificate.PrivateKey as RSACryptoServiceProvider).SignHash(objHash, CryptoConfig.MapNameToOID("SHA1"));

            // JObject.Add throws if a "signature" property already exists, so an object can be
            // signed only once.
            obj.Add("signature", Convert.ToBase64String(signature));
        }

        public static bool VerifyJson(this JObject obj, X509Certificate2 certificate)
        {
            JToken sigToken = obj["signature"];
            string sig = sigToken == null ? null : sigToken.ToString();
            // If the object has no signature, this throws instead of returning false.
            if (sig == null) throw new ArgumentException(nameof(obj));
            obj = (JObject)obj.DeepClone(); // the caller's object keeps its signature
            // Removing the property restores the text that SignJson hashed, because Add put it at
            // the end.
            obj.Remove("signature");
            byte[] signatureArray = Convert.FromBase64String(sig);
            SHA1Managed sha1 = new SHA1Managed();
            byte[] objByte = Encoding.UTF8.GetBytes(obj.ToString());
            byte[] objHash = sha1.ComputeHash(objByte);
           return (certificate.PublicKey.Key as RSACryptoServiceProvider).VerifyHash(objHash, CryptoConfig.MapNameToOID("SHA1"), signatureArray);
          
        }
    }
}
