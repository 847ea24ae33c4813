namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// Container for defined constsnts, for example Torleren product names and certificate names and Torleren driver user Group.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        ///   <para>The Security Settings file name for generate unencrypted settings file</para>
        /// </summary>
        public const string SecuritySettingsFileName = @"OPCUASettings.xml";

        /// <summary>
        /// Torleren Scada 2016 product name.
        /// </summary>
        public const string TorlerenScada2016ProductName = "Torleren SCADA 2016";

        /// <summary>
        /// Torleren Scada 2018 product name.
        /// </summary>
        public const string TorlerenScada2018ProductName = "Torleren SCADA 2018";

        /// <summary>
        /// Torleren Scada product name.
        /// </summary>
        public const string TorlerenScadaProductName = "Torleren SCADA";

        /// <summary>
        /// PowerSCADA Expert 8.2 product name.
        /// </summary>
        public const string PowerScadaExpert82ProductName = "PowerSCADA Expert 8.2";

        /// <summary>
        /// PowerSCADA Expert 9.0 product name.
        /// </summary>
        public const string PowerScadaExpert90ProductName = "Power SCADA Operation 9.0";

        /// <summary>
        /// Power Scada Operation product name.
        /// </summary>
        public const string PowerScadaOperationProductName = "Power SCADA Operation";

        /// <summary>
        /// OPC UA client driver Certificate Authority name.
        /// </summary>
        public const string OpcuaClientCertificateAuthorityName = "Torleren OPC UA Client Driver CA";

        /// <summary>
        /// OPC UA client driver Certificate name.
        /// </summary>
        public const string OpcuaClientCertificateName = "Torleren OPC UA Client Driver";

        /// <summary>
        /// OPC UA client driver Certificate SAN postfix for uniquness on client machine.
        /// </summary>
        public const string OpcuaClientCertificateSubjectAlternativeNamePostfix = "Torleren.OPCUA.Client.Driver";

        /// <summary>
        /// Certificate Authority expiry in years.
        /// </summary>
        public const int CertificateAuthorityExpiryYears = 10;

        /// <summary>
        /// OPCUA Certificate expiry in years
        /// </summary>
        public const int OpcuaCertificateExpiryYears = 5;

        /// <summary>
        /// The Torleren driver user Group name.
        /// </summary>
        public const string TorlerenDriverWindowsGroup = "Torleren.Driver.Users";

        /// <summary>
        /// The OPC UA Torleren driver users credential stored in registry as anaymous user
        /// </summary>
        public const string UserNamePrefix = "Torleren.OPCUA.Client.Driver.UserName";

        /// <summary>
        /// The OPC UA Torleren driver users credential stored in registry as anaymous user password
        /// </summary>
        public const string UserPasswordPrefix = "Torleren.OPCUA.Client.Driver.Password";

        /// <summary>
        /// Torleren Scada Runtime Manager service name
        /// </summary>
        public const string TorlerenRuntimeManagerServiceName = "Torleren Runtime Manager";
    }
}
