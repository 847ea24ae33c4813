namespace ElleLix.DataStore.Consumer.V3.Messages
{
    /// <summary>
    /// The message type codes of requests sent to the service.
    /// </summary>
    public enum RequestMessageType : ushort
    {
        TestConnection = 1,
        GetNames,
        GetSecret,
        SetSecretUserGroup,
        DeleteSecret,
        GetAccessControl,
        AddAccessRuleUserGroup,
        RemoveAccessRuleUserGroup
    }
}
