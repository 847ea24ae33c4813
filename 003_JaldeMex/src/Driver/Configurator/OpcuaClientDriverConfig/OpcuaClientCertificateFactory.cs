/*
 * Finds, installs, exports and issues the machine's OPC UA client certificates in the local
 * machine stores. The factory filters the personal store for certificates whose URL name matches
 * this host and that carry a private key. It wraps each match in an OpcuaClientCertificate, which
 * later finds its certificate again by hash. New client certificates are either self-signed or
 * issued by a given CA, using the option objects the factory holds. Other methods place
 * certificates into the root or personal store, export an issuer, and grant read access to a CSP
 * private key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using JaldeMex.Asb.Deployment.Certificate.Management;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// <para>
    /// Encapsulates the policy for retrieving certificates and creating new certificates for the client driver.
    /// </para>
    /// 
    /// <para>
    /// Changes to the certificate generation policy should be made here.
    /// </para>
    /// </summary>
    public sealed class OpcuaClientCertificateFactory : IOpcuaClientCertificateFactory
    {
        /// <summary>
        /// Builds a factory whose CA and client certificate options are made from the names in
        /// Constants.
        /// </summary>
        public OpcuaClientCertificateFactory()
            : this(new CertificateAuthorityCreateOptions(Constants.OpcuaClientCertificateAuthorityName),
                    new OpcuaClientCertificateCreateOptions(Constants.OpcuaClientCertificateName))
        { }

        public OpcuaClientCertificateFactory(CertificateAuthorityCreateOptions certificateAuthorityOptions, OpcuaClientCertificateCreateOptions opcuaClientCertificateCreateOptions)
        {
            DefaultCertificateAuthorityOptions = certificateAuthorityOptions;
            DefaultOpcuaClientCertificateCreateOptions = opcuaClientCertificateCreateOptions;
        }

        public CertificateAuthorityCreateOptions DefaultCertificateAuthorityOptions { get; set; }

        public OpcuaClientCertificateCreateOptions DefaultOpcuaClientCertificateCreateOptions { get; set; }


        public IEnumerable<IOpcuaClientCertificate> FindOpcuaCertificates(Func<X509Certificate2, bool> predicate)
        {
            // A null predicate keeps every certificate that passes the host and private-key
            // checks.
            if (predicate == null) { predicate = x => true; }

            // The expected URL name is "urn:", then this machine's DNS host name, a colon and the
            // Constants postfix. Certificates from another host, or without a private key, are
            // excluded.
            var opcuaCerts = from cert in X509Utilities.FindCertificates(StoreName.My, StoreLocation.LocalMachine)
                             where string.Equals(cert.GetNameInfo(X509NameType.UrlName, false), "urn:" + Dns.GetHostName() + ":" + Constants.OpcuaClientCertificateSubjectAlternativeNamePostfix) // equals client cert with private key
                                                                     && cert.HasPrivateKey
                                                                     && predicate(cert)
                             select new OpcuaClientCertificate(cert);

            // ToArray reads the store once, at call time, so the caller gets a fixed snapshot and
            // not a query that is run again on each enumeration.
            return opcuaCerts.ToArray();

        }

        public void AddCertificateToStore(X509Certificate2 certificate)
        {
            // A certificate with no Basic Constraints extension, or one that marks it as a non-CA,
            // stays false and goes to the personal store.
            bool isCa = false;
            var enumerator = certificate.Extensions.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Extension ext = enumerator.Current;
                // The extension is matched by the Basic Constraints OID, since its friendly name
                // follows the display language. If several are present, the last one decides.
                if (ext.Oid.Value == "2.5.29.19")
                {
                    X509BasicConstraintsExtension ca = (X509BasicConstraintsExtension)ext;
                    isCa = ca.CertificateAuthority;
                }
            }
            // CA certificates go to the trusted root store and all others to the personal store,
            // both in the local machine location.
            X509Utilities.AddToStore(certificate, isCa ? StoreName.Root : StoreName.My, StoreLocation.LocalMachine);
        }

        public void ViewCertificateInformation(X509Certificate2 certificate)
        {
            X509Utilities.ViewCertificateInformation(certificate);
        }

        public void ExportCertificateAndCA(X509Certificate2 certificate, string filePath)
        {
            // Only one DER-encoded certificate is written, and an existing file at filePath is
            // overwritten. That certificate is the issuer when one can be found, and otherwise the
            // certificate itself.
            X509Certificate2 ca = GetIssuer(certificate);
            if(ca != null)
            {
                byte[] rawData = ca.Export(X509ContentType.Cert);
                File.WriteAllBytes(filePath, rawData);
            }
            else
            {
                byte[] rawData = certificate.Export(X509ContentType.Cert);
                File.WriteAllBytes(filePath, rawData);
            }
        }

        /// <summary>
        /// Gets a chained certificate of a given certificate
        /// </summary>
        public static X509Certificate2 GetIssuer(X509Certificate2 certificate)
        {
            X509Certificate2 issuer = null;
            // When Subject equals Issuer, the certificate is treated as self-issued, and null is
            // returned without building a chain.
            if (certificate.Subject != certificate.Issuer)
            {
                X509Chain chainPublic = new X509Chain();
                chainPublic.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // The Build result is ignored, so a chain that fails validation is still used if
                // it reached past the leaf.
                chainPublic.Build(certificate);
                if (chainPublic.ChainElements.Count > 1)
                {
                    // Element 0 is the certificate itself, so element 1 is its direct issuer.
                    issuer = chainPublic.ChainElements[1].Certificate;
                }
                chainPublic.Reset();
            }
            return issuer;
        }

        /// <summary>
        /// Grants read permissions to an account for a given certificate
        /// </summary>
        public void GrantPrivateKeyReadPermissions(X509Certificate2 certificate, IdentityReference identity)
        {
            // Only keys exposed through a CSP are handled. For any other key type the method does
            // nothing.
            var rsaPrivateKey = certificate.PrivateKey as ICspAsymmetricAlgorithm;
            if (rsaPrivateKey != null)
            {
                // UseExistingKey opens the certificate's existing machine key container instead of
                // creating a new key. The container's current ACL is copied in so the new rule is
                // added to it.
                var cspParameters = new CspParameters(rsaPrivateKey.CspKeyContainerInfo.ProviderType, rsaPrivateKey.CspKeyContainerInfo.ProviderName, rsaPrivateKey.CspKeyContainerInfo.KeyContainerName)
                {
                    Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey,
                    CryptoKeySecurity = rsaPrivateKey.CspKeyContainerInfo.CryptoKeySecurity
                };
                cspParameters.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(identity, CryptoKeyRights.GenericRead, AccessControlType.Allow));

                // Opening the container with these parameters applies the changed ACL. The
                // provider is disposed at once because only that effect is needed.
                new RSACryptoServiceProvider(cspParameters).Dispose();
            }
        }

        public X509Certificate2 GetSelfSignedClientCertificate()
        {
            // Expiry is the current local time plus Constants.OpcuaCertificateExpiryYears, for
            // example five years from now if that constant is 5.
            return X509Utilities.CreateSelfSignedCertificate(DefaultOpcuaClientCertificateCreateOptions, DateTime.Now.AddYears(Constants.OpcuaCertificateExpiryYears));
        }

        public X509Certificate2 GetCaSignedClientCertificate(X509Certificate2 caCertificate)
        {
            // The certificate is signed by caCertificate, with the same options and the same
            // expiry rule as the self-signed case.
            return X509Utilities.IssueCertificate(caCertificate, DefaultOpcuaClientCertificateCreateOptions, DateTime.Now.AddYears(Constants.OpcuaCertificateExpiryYears));
        }
    }

    partial class OpcuaClientCertificate : IOpcuaClientCertificate, ICertificate
    {
        private readonly byte[] certificateHash;
        private X509Certificate2 certificate;

        public OpcuaClientCertificate(IEnumerable<byte> certificateHash)
        {
            // The hash is copied into an array, so later changes to the caller's sequence do not
            // affect lookups.
            this.certificateHash = certificateHash.ToArray();
        }

        public bool Sign()
        {
            return false;
        }

        public X509Certificate2 GetCertificate()
        {
            // The lookup runs only until a certificate is found. A null result is not cached, so
            // the next call searches the store again. SingleOrDefault throws if the store holds
            // two certificates with this hash.
            if (certificate == null)
                certificate = X509Utilities.FindCertificates(StoreName.My, StoreLocation.LocalMachine).SingleOrDefault(x => x.GetCertHash().SequenceEqual(certificateHash));

            return certificate;
        }

        public IEnumerable<byte> Hash
        {
            get { return certificateHash; }
        }
    }
}
