using System;
using Org.BouncyCastle.Asn1.X509;

namespace JaldeMex.Asb.Deployment.Certificate.Management
{
    /// <summary>
    /// Provides a type safe for the certificate usage.
    /// </summary>
    public struct CertificateUsage : IEquatable<CertificateUsage>
    {
        #region Private fields

        private readonly string objectIdentifier;
        private const string AnyOidText = "2.5.29.37.0"; // anyExtendedKeyUsage
        private const string RootOidText = "1.3.6.1.5.5.7.3";
        private const string ServerAuthenticationOidText = "1.3.6.1.5.5.7.3.1";
        private const string ClientAuthenticationOidText = "1.3.6.1.5.5.7.3.2";
        private const string CodeSigningOidText = "1.3.6.1.5.5.7.3.3";

        #region Public fields
        /// <summary>
        /// These four values are the only instances apart from default(CertificateUsage), because
        /// the constructor is private.
        /// </summary>
        public static readonly CertificateUsage Any = new CertificateUsage(AnyOidText);
        public static readonly CertificateUsage ServerAuthentication = new CertificateUsage(ServerAuthenticationOidText);
        public static readonly CertificateUsage ClientAuthentication = new CertificateUsage(ClientAuthenticationOidText);
        public static readonly CertificateUsage CodeSigning = new CertificateUsage(CodeSigningOidText);
        #endregion Public fields
        #endregion Private fields

        #region Private constructors

        private CertificateUsage(string objectIdentifier)
        {
            this.objectIdentifier = objectIdentifier;
        }

        #endregion Private constructors

        #region Public properties

        /// <summary>
        /// Gets the key pupose id.
        /// </summary>
        /// <value>The key pupose id.</value>
        public KeyPurposeID KeyPurposeId
        {
            // Reading this on default(CertificateUsage) throws, since a null identifier matches no
            // case.
            get { return GetKeyPurposeId(objectIdentifier); }
        }
        #endregion Public properties

        #region Internal methods

        /// <summary>
        /// Supported identifiers are server authentication, client authentication, code signing and
        /// any; any other text, including the root prefix constant, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static KeyPurposeID GetKeyPurposeId(string certificateUsageOidText)
        {
            switch (certificateUsageOidText)
            {
                case ServerAuthenticationOidText:
                    return KeyPurposeID.IdKPServerAuth;
                case ClientAuthenticationOidText:
                    return KeyPurposeID.IdKPClientAuth;
                case CodeSigningOidText:
                    return KeyPurposeID.IdKPCodeSigning;
                case AnyOidText:
                    return KeyPurposeID.AnyExtendedKeyUsage;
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
            // This uses the default value-type equality through reflection and does not call the
            // typed Equals.
            return base.Equals(obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="CertificateUsage"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="CertificateUsage"/> to compare with this instance.</param>
        /// <returns>
        /// true if the specified <see cref="CertificateUsage"/> is equal to
        /// this instance; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.NullReferenceException">
        /// The <paramref name="other"/> parameter is null.
        /// </exception>
        public bool Equals(CertificateUsage other)
        {
            // Equality depends only on the identifier text, which makes these values usable as
            // members of the usages set.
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
            // Default instances hash to zero, consistent with the null-safe comparison in Equals.
            return objectIdentifier != null ? objectIdentifier.GetHashCode() : 0;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(CertificateUsage left, CertificateUsage right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(CertificateUsage left, CertificateUsage right)
        {
            return !left.Equals(right);
        }

        #endregion IEquatable
    }
}
