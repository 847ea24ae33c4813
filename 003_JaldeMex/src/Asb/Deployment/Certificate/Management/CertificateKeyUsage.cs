using System;
using Org.BouncyCastle.Asn1.X509;

namespace JaldeMex.Asb.Deployment.Certificate.Management
{
    /// <summary>
    /// Provides a type safe for the certificate key usage.
    /// </summary>
    public struct CertificateKeyUsage : IEquatable<CertificateKeyUsage>
    {
        #region Private fields

        private readonly string objectIdentifier;
        private const string AnyOidText = "2.5.29.37.0"; // anyExtendedKeyUsage
        private const string RootKeyOidText = "2.5.29.15";
        private const string DigitalSignatureOidText = "2.5.29.15.1";
        private const string NonRepudiationOidText = "2.5.29.15.2";
        private const string KeyEnciphermentOidText = "2.5.29.15.3";
        #region Public fields
        /// <summary>
        /// Each instance stores only its identifier text, and equality and hashing compare that
        /// text with ordinal rules.
        /// </summary>
        public static readonly CertificateKeyUsage Any = new CertificateKeyUsage(AnyOidText);
        public static readonly CertificateKeyUsage DigitalSignature = new CertificateKeyUsage(DigitalSignatureOidText);
        public static readonly CertificateKeyUsage NonRepudiation = new CertificateKeyUsage(NonRepudiationOidText);
        public static readonly CertificateKeyUsage KeyEncipherment = new CertificateKeyUsage(KeyEnciphermentOidText);
        #endregion Public fields

        #endregion Private fields

        #region Private constructors

        private CertificateKeyUsage(string objectIdentifier)
        {
            this.objectIdentifier = objectIdentifier;
        }

        #endregion Private constructors

        #region Public properties

        /// <summary>
        /// Gets the key pupose id.
        /// </summary>
        /// <value>The key pupose id.</value>
        public KeyUsage KeyUsage
        {
            // Reading this on default(CertificateKeyUsage) throws, since a null identifier matches
            // no case.
            get { return GetKeyPurposeId(objectIdentifier); }
        }
        #endregion Public properties

        #region Internal methods

        /// <summary>
        /// Supported identifiers are digital signature, non-repudiation, key encipherment and any,
        /// which sets every key usage bit; any other text, including the root constant, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static KeyUsage GetKeyPurposeId(string certificateUsageOidText)
        {
            switch (certificateUsageOidText)
            {
                case DigitalSignatureOidText:
                    return new KeyUsage(KeyUsage.DigitalSignature);
                case NonRepudiationOidText:
                    return new KeyUsage(KeyUsage.NonRepudiation);
                case KeyEnciphermentOidText:
                    return new KeyUsage(KeyUsage.KeyEncipherment);
                case AnyOidText:
                    return new KeyUsage(
                        KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment |
                        KeyUsage.DataEncipherment | KeyUsage.KeyAgreement | KeyUsage.KeyCertSign |
                        KeyUsage.CrlSign | KeyUsage.EncipherOnly | KeyUsage.DecipherOnly);
                default:
                    throw new ArgumentOutOfRangeException("certificateUsageOidText");
            }
        }
        #endregion Internal methods

        #region IEquatable

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.NullReferenceException">The <paramref name="obj"/> parameter is null.</exception>
        public override bool Equals(object obj)
        {
            // This falls back to the default struct equality, which compares the field; it never
            // calls the typed Equals.
            return base.Equals(obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="CertificateKeyUsage"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="CertificateKeyUsage"/> to compare with this instance.</param>
        /// <returns>
        /// true if the specified <see cref="KeyUsage"/> is equal to
        /// this instance; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.NullReferenceException">
        /// The <paramref name="other"/> parameter is null.
        /// </exception>
        public bool Equals(CertificateKeyUsage other)
        {
            // default(CertificateKeyUsage) holds a null identifier, so it equals only other
            // default values.
            return string.Equals(objectIdentifier, other.objectIdentifier);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The null check gives default instances a hash of zero, so they are never
            // dereferenced.
            return objectIdentifier != null ? objectIdentifier.GetHashCode() : 0;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(CertificateKeyUsage left, CertificateKeyUsage right)
        {
            // The operators compare by identifier, so two instances built from the same text are
            // equal.
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(CertificateKeyUsage left, CertificateKeyUsage right)
        {
            return !left.Equals(right);
        }
        #endregion IEquatable
    }
}
