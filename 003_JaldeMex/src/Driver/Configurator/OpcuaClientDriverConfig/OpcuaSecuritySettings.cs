/*
 * Holds one named OPC UA client security profile as plain settable properties: whether user
 * credentials are used, whether the client runs as a service, the security policy and mode as
 * strings, and the client certificate's thumbprint, subject and friendly names with its store
 * location and store name.
 */
namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// One named security profile of the OPC UA client driver, kept in OPCUASettings.xml.
    /// </summary>
    public class OpcuaSecuritySettings
    {
        public string Name { get; set; }

        public bool UseUserCredentials { get; set; }

        public bool RunClientProcessAsService { get; set; }

        public bool DisableEncryptedPasswordCheck { get; set; }

        public string SecurityPolicy { get; set; }

        public string SecurityMode { get; set; }

        public string ClientCertificateThumbprint { get; set; }

        public string ClientCertificateSubjectName { get; set; }

        public string ClientCertificateFriendlyName { get; set; }

        public string ClientCertificateStoreLocation { get; set; }

        public string ClientCertificateStoreName { get; set; }
    }
}
