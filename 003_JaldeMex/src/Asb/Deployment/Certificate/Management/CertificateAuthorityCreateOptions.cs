namespace JaldeMex.Asb.Deployment.Certificate.Management
{
    /// <summary>
    /// Represents the options used when creating a certificate authority certificate.
    /// </summary>
    public class CertificateAuthorityCreateOptions : CertificateCreateOptions
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateAuthorityCreateOptions"/> class.
        /// </summary>
        /// <param name="subjectName">Name of the subject.</param>
        /// <param name="friendlyName">The friendly name.</param>
        public CertificateAuthorityCreateOptions(string subjectName, string friendlyName)
            : base(subjectName, friendlyName, CertificateUsage.Any)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateAuthorityCreateOptions"/> class.
        /// </summary>
        /// <param name="friendlyName">The friendly name.</param>
        public CertificateAuthorityCreateOptions(string friendlyName)
            : this("CN=" + friendlyName, friendlyName)
        {
        }

        #endregion Constructors
    }
}
