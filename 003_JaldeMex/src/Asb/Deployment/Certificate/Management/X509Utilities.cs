/*
 * Opens a certificate store for each store call and closes it in a finally block, and makes new
 * RSA certificates with BouncyCastle. CreateSelfSignedCertificate and IssueCertificate both go
 * through CreateCertificate and differ only in the issuer name and the signing key.
 * CreateCertificate packs the new certificate and its private key into an in-memory PKCS#12 blob
 * and loads that back, so the X509Certificate2 it returns carries its private key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace JaldeMex.Asb.Deployment.Certificate.Management
{
    /// <summary>
    /// Reads and writes certificate stores, and makes certificates from certificate create options.
    /// </summary>
    public static class X509Utilities
    {
        #region Public methods

        /// <summary>
        /// Gets the certificates in a store.
        /// </summary>
        public static IEnumerable<X509Certificate2> FindCertificates(StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // ToList copies the certificates into a list before the finally block closes the
                // store, so the whole result is read while the store is open.
                return store.Certificates.Cast<X509Certificate2>().ToList();
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Adds a certificate to a store.
        /// </summary>
        public static void AddToStore(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(certificate);
            }
            finally
            {
                // Closing in finally releases the store even when Add throws.
                store.Close();
            }
        }

        /// <summary>
        /// Shows the certificate in the system's certificate dialog.
        /// </summary>
        public static void ViewCertificateInformation(X509Certificate2 certificate)
        {
            X509Certificate2UI.DisplayCertificate(certificate);
        }

        /// <summary>
        /// Creates a certificate signed with its own new key.
        /// </summary>
        public static X509Certificate2 CreateSelfSignedCertificate(CertificateCreateOptions options, DateTime expiry)
        {
            return CreateCertificate(options, expiry, null, null);
        }

        /// <summary>
        /// Creates a certificate signed by the certificate authority, whose private key must be at
        /// hand.
        /// </summary>
        public static X509Certificate2 IssueCertificate(X509Certificate2 caCertificate, CertificateCreateOptions options, DateTime expiry)
        {
            // Only an RSA private key can sign here; a certificate without one gives null, and the
            // call stops before any key is generated.
            var caPrivateKey = caCertificate.GetRSAPrivateKey();
            if (caPrivateKey == null)
                throw new CryptographicException("The certificate authority '" + caCertificate.Subject + "' has no private key.");

            // The authority's subject name, read from its BouncyCastle form, becomes the new
            // certificate's issuer name.
            var issuer = DotNetUtilities.FromX509Certificate(caCertificate);
            // The new certificate still gets its own key pair; only the authority's private half
            // is used, to sign it.
            return CreateCertificate(options, expiry, issuer, DotNetUtilities.GetRsaKeyPair(caPrivateKey).Private);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Makes a certificate with a new RSA key; without an issuer it signs itself. The result
        /// holds its private key, read back through PKCS#12 with the friendly name as alias.
        /// </summary>
        private static X509Certificate2 CreateCertificate(
            CertificateCreateOptions options, DateTime expiry, Org.BouncyCastle.X509.X509Certificate issuer, AsymmetricKeyParameter issuerPrivateKey)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, options.KeyStrength));
            var keyPair = keyGenerator.GenerateKeyPair();

            var subject = new X509Name(options.SubjectName);
            var generator = new X509V3CertificateGenerator();
            // The serial number is random between 1 and long.MaxValue inclusive, so it is positive
            // and fits in 63 bits.
            generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
            generator.SetSubjectDN(subject);
            // Without an issuer, the certificate names its own subject as issuer.
            generator.SetIssuerDN(issuer != null ? issuer.SubjectDN : subject);
            // Validity starts at midnight UTC of the current day.
            generator.SetNotBefore(DateTime.UtcNow.Date);
            generator.SetNotAfter(expiry.ToUniversalTime());
            generator.SetPublicKey(keyPair.Public);

            // Only certificate-authority options get the critical basic constraints extension with
            // cA set, which marks the certificate as able to sign others.
            var isCertificateAuthority = options is CertificateAuthorityCreateOptions;
            if (isCertificateAuthority)
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));

            // A certificate authority gets the key usage bits of CertificateKeyUsage.Any, and any
            // other certificate gets digital signature, non-repudiation and key encipherment ORed
            // into one bit string.
            var keyUsage = isCertificateAuthority
                ? CertificateKeyUsage.Any.KeyUsage
                : new KeyUsage(CertificateKeyUsage.DigitalSignature.KeyUsage.IntValue
                    | CertificateKeyUsage.NonRepudiation.KeyUsage.IntValue
                    | CertificateKeyUsage.KeyEncipherment.KeyUsage.IntValue);
            generator.AddExtension(X509Extensions.KeyUsage, true, keyUsage);

            var purposes = options.Usages.Select(u => u.KeyPurposeId).ToArray();
            if (purposes.Length > 0)
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(purposes));

            // An absolute, well-formed URI such as urn:myhost:app becomes a URI name, and anything
            // else, such as a bare host name, is taken as a DNS name.
            var alternativeNames = options.SubjectAlternativeNames
                .Select(n => new GeneralName(Uri.IsWellFormedUriString(n, UriKind.Absolute) ? GeneralName.UniformResourceIdentifier : GeneralName.DnsName, n))
                .ToArray();
            if (alternativeNames.Length > 0)
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(alternativeNames));

            // The issuer's key signs when one is given, otherwise the new private key does, with
            // the options' signature algorithm.
            var certificate = generator.Generate(new Asn1SignatureFactory(options.SignatureAlgorithm, issuerPrivateKey ?? keyPair.Private, random));

            // The alias is the friendly name, or the subject name when that is null. The key and
            // certificate are stored together under it.
            var alias = options.FriendlyName ?? options.SubjectName;
            var pkcs12 = new Pkcs12StoreBuilder().Build();
            pkcs12.SetKeyEntry(alias, new AsymmetricKeyEntry(keyPair.Private), new[] { new X509CertificateEntry(certificate) });
            // A fresh random password guards only this in-memory round trip and is not kept.
            var password = Guid.NewGuid().ToString("N");
            using (var stream = new MemoryStream())
            {
                pkcs12.Save(stream, password.ToCharArray(), random);
                // MachineKeySet puts the private key in the machine key store, PersistKeySet keeps
                // it there after the object is disposed, and Exportable lets it be exported again.
                return new X509Certificate2(
                    stream.ToArray(),
                    password,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            }
        }

        #endregion Private methods
    }
}
