using Ixdalor.Signature.Forms.Api.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Ixdalor.Signature.Forms.Wrappers
{
    public class CertificateStoreWrapper
    {
        public IEnumerable<X509Certificate2> GetFnmtCertificates()
        {
            List<X509Certificate2> listedcerts = new List<X509Certificate2>();
            X509Store store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadOnly);   
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (cert.IssuerName.Name.Contains("O=FNMT"))
                    listedcerts.Add(cert);
            }
            store.Close();
            return listedcerts;
        }
        
        public X509Certificate2 GetCertificateBySubject(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                throw new ArgumentException("subject");
            }
            X509Certificate2 cert = GetFnmtCertificates().FirstOrDefault(c => c.Subject == subject);
            if (cert == null)
                throw new CertificateNotFoundException();
            return cert;
        }


        public string ObtainSubjectFromSerialNumber(string number) {
            if (string.IsNullOrEmpty(number))
            {
                throw new ArgumentException("Param number it´s null",nameof(number));
            }
            X509Certificate2 cert = GetFnmtCertificates().FirstOrDefault(c => c.SerialNumber.Contains(number));
            //la repetición de la búsqueda está justificada por un fallo de la API de microsoft.
            //de vez en cuando la libreria con la que leemos los certificados es incapaz de obtener los certificados instalados la primera vez.
            //y se guarda en su memoria que no encuentra esos certificados. por ello no los encuentra aunque le lanzemos una nueva busqueda.
            //por ello si no los encuentra la primera vez hacemos una pausa para que microsoft refresque su memoria y lanzamos la busqueda otra vez.
            if (cert == null) {
                System.Threading.Thread.Sleep(500);
                cert = GetFnmtCertificates().FirstOrDefault(c => c.SerialNumber.Contains(number));
                if (cert == null) throw new CertificateNotFoundException();
            }
            return cert.Subject;
        }

    }
}
