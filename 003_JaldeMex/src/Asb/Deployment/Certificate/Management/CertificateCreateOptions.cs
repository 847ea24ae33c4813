using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;

namespace JaldeMex.Asb.Deployment.Certificate.Management
{
    /// <summary>
    /// Represents the options used when creating a new certificate signed  by the certificates authority.
    /// </summary>
    public class CertificateCreateOptions
    {
        #region Private fields

        /// <summary>
        /// The name is held in the form produced by X509Name.ToString(), not as the caller wrote
        /// it.
        /// </summary>
        private string subjectName;

        /// <summary>
        /// Both sets are filled in place by the property setters, so a set never shares storage
        /// with the collection that was passed in.
        /// </summary>
        private readonly HashSet<string> subjectAlternativeNames = new HashSet<string>();

        private readonly HashSet<CertificateUsage> usages = new HashSet<CertificateUsage>();

        #endregion Private fields

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateCreateOptions" /> class.
        /// </summary>
        /// <param name="that">The that.</param>
        public CertificateCreateOptions(CertificateCreateOptions that)
        {
            // Copy goes through the public setters, so the subject name is parsed again and both
            // collections are copied item by item.
            Copy(that);
        }

        #endregion Public constructors

        #region Protected constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateCreateOptions"/> class.
        /// </summary>
        /// <param name="subjectName">Subject name.</param>
        /// <param name="friendlyName">The friendly name.</param>
        /// <param name="purposes">The usages.</param>
        protected CertificateCreateOptions(string subjectName, string friendlyName, params CertificateUsage[] purposes)
        {
            SubjectName = subjectName;
            FriendlyName = friendlyName;

            KeyStrength = 2048;
            SignatureAlgorithm = "SHA256WithRSA";
            // This swaps in a new set built from the params array; duplicate usages collapse into
            // one entry, and passing no usages leaves the set empty.
            this.usages = new HashSet<CertificateUsage>(purposes);
        }
        #endregion Protected constructors

        #region Public properties

        /// <summary>
        /// Gets or sets the friendly name.
        /// </summary>
        /// <value>The friendly name.</value>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the subject.
        /// </summary>
        /// <value>The name of the subject.</value>
        public string SubjectName
        {
            get { return subjectName; }
            set
            {
                // An invalid distinguished name makes X509Name throw here, so the field is never
                // left holding text that failed to parse.
                var name = new X509Name(value);
                subjectName = name.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the key strength in bits.
        /// </summary>
        /// <value>The key strength.</value>
        public int KeyStrength { get; set; }

        /// <summary>
        /// Gets or sets the signature algorithm.
        /// </summary>
        /// <value>The signature algorithm.</value>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// Gets the subject alternative names.
        /// </summary>
        /// <value>The subject alternative names.</value>
        public IEnumerable<string> SubjectAlternativeNames
        {
            // The live set is handed out, so a caller that casts it back to its set type can
            // change these options.
            get { return subjectAlternativeNames; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // The input is read before the clear, so a sequence made from the current names
                // keeps them.
                var names = value.ToList();
                subjectAlternativeNames.Clear();
                foreach (var name in names)
                    subjectAlternativeNames.Add(name);
            }
        }

        /// <summary>
        /// Gets the usages.
        /// </summary>
        /// <value>The usages.</value>
        public IEnumerable<CertificateUsage> Usages
        {
            get { return usages; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                var newUsages = value.ToList();
                usages.Clear();
                foreach (var usage in newUsages)
                    usages.Add(usage);
            }
        }
        #endregion Public properties

        #region Private methods

        private void Copy(CertificateCreateOptions that)
        {
            SubjectName = that.SubjectName;
            FriendlyName = that.FriendlyName;
            KeyStrength = that.KeyStrength;
            SignatureAlgorithm = that.SignatureAlgorithm;
            SubjectAlternativeNames = that.SubjectAlternativeNames;
            // Copying the usages as the last step means a failure earlier in the copy leaves this
            // set empty.
            Usages = that.Usages;
        }
        #endregion Private methods
    }
}
