namespace ElleLix.DataStore.Consumer.V3.Transport
{
    using System;

    /// <summary>
    /// The client end of a named pipe.
    /// </summary>
    public interface IPipeClientStream : IDisposable
    {
        bool IsConnected { get; }

        void Connect(int timeout);

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);

        void WaitForPipeDrain();

        void Close();
    }
}
