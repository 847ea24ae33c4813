using System.Net;
using JaldeMex.Asb.Deployment.Certificate.Management;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// The options of the OPC UA client driver's certificate: subject CN=name, client and server
    /// authentication, and the application URI urn:host:postfix that the driver's certificates are
    /// looked up by.
    /// </summary>
    public class OpcuaClientCertificateCreateOptions : CertificateCreateOptions
    {
        public OpcuaClientCertificateCreateOptions(string friendlyName)
            : base("CN=" + friendlyName, friendlyName, CertificateUsage.ClientAuthentication, CertificateUsage.ServerAuthentication)
        {
            SubjectAlternativeNames = new[] { "urn:" + Dns.GetHostName() + ":" + Constants.OpcuaClientCertificateSubjectAlternativeNamePostfix };
        }
    }
}
