namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Interface for X.509 certificate.
    /// </summary>
    public interface ICertificate
    {
        /// <summary>
        /// Gets the hash.
        /// </summary>
        /// <value>
        /// The hash.
        /// </value>
        IEnumerable<byte> Hash { get; }

        /// <summary>
        /// Gets the certificate.
        /// </summary>
        /// <returns>
        /// X.509 certificate.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Avoid evaluation in the debugger")]
        X509Certificate2 GetCertificate();
    }
}
