/*
 * Declares the contract for searching, creating, storing, inspecting, exporting and granting key
 * access to client X.509 certificates, plus two settable default option sets for creation.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using JaldeMex.Asb.Deployment.Certificate.Management;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    public interface IOpcuaClientCertificateFactory
    {
        /// <summary>
        /// The predicate is applied to raw X509Certificate2 values, while results come back as
        /// IOpcuaClientCertificate.
        /// </summary>
        IEnumerable<IOpcuaClientCertificate> FindOpcuaCertificates(Func<X509Certificate2, bool> predicate);
        void AddCertificateToStore(X509Certificate2 certificate);
        void ViewCertificateInformation(X509Certificate2 certificate);
        void ExportCertificateAndCA(X509Certificate2 certificate, string filePath);
        void GrantPrivateKeyReadPermissions(X509Certificate2 certificate, IdentityReference identity);
        X509Certificate2 GetSelfSignedClientCertificate();
        /// <summary>
        /// Unlike the self-signed variant, this one takes the issuing CA certificate as input.
        /// </summary>
        X509Certificate2 GetCaSignedClientCertificate(X509Certificate2 caCertificate);
        CertificateAuthorityCreateOptions DefaultCertificateAuthorityOptions { get; set; }
        OpcuaClientCertificateCreateOptions DefaultOpcuaClientCertificateCreateOptions { get; set; }
    }
}
