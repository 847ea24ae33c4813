namespace ElleLix.DataStore.Consumer.V3.Transport
{
    /// <summary>
    /// A message type and its serialized body.
    /// </summary>
    public interface ITransportFrame
    {
        ushort MessageType { get; }

        byte[] Payload { get; }
    }
}
