namespace ElleLix.DataStore.Consumer.V3.Messages
{
    /// <summary>
    /// The message type codes of replies sent by the service.
    /// </summary>
    public enum ResponseMessageType : ushort
    {
        ResultOnly = 1,
        GetNames,
        SingleValue,
        GetAccessControl,
        GetProcessDetail,
        Exception
    }
}
