namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// Interface for OPC UA client certificate to sign certificate.
    /// </summary>
    public interface IOpcuaClientCertificate : ICertificate
    {
        /// <summary>
        /// Signs the OPC UA certificate operation returns true if its successful.
        /// </summary>
        /// <returns>operation result.</returns>
        bool Sign();
    }
}
