using System.Security.Cryptography.X509Certificates;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    partial class OpcuaClientCertificate
    {
        /// <summary>
        /// Wraps a certificate already found, so GetCertificate needs no store lookup.
        /// </summary>
        public OpcuaClientCertificate(X509Certificate2 certificate)
            : this(certificate.GetCertHash())
        {
            this.certificate = certificate;
        }
    }
}
