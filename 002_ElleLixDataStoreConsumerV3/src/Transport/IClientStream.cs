namespace ElleLix.DataStore.Consumer.V3.Transport
{
    using System;

    /// <summary>
    /// A connection that carries request frames to the service and reply frames back.
    /// </summary>
    public interface IClientStream : IDisposable
    {
        bool IsConnected { get; }

        void Connect();

        ITransportFrame SendReceive(ITransportFrame requestFrame);
    }
}
