using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace TalkButton
{
    /// <summary>
    /// What the device and talk sessions share: one TCP connection to the device, on which each
    /// packet goes out in one write under a lock, since several threads send.
    /// </summary>
    public abstract class VNPSession
    {
        private TcpClient _tcpClient;
        protected NetworkStream _stream;
        private readonly object _sendLock = new object();

        public bool IsConnected { get; protected set; }

        /// <summary>
        /// Returns false, and leaves IsConnected false, when the device can't be reached.
        /// </summary>
        protected bool ConnectSocket(string ipAddress, int port)
        {
            _tcpClient = new TcpClient();
            try
            {
                _tcpClient.Connect(ipAddress, port);
                _stream = _tcpClient.GetStream();
                IsConnected = true;
            }
            catch (SocketException e)
            {
                Debug.WriteLine("[VNP TALK BUTTON]Connect to {0}:{1} failed: {2}", ipAddress, port, e.Message);
                _tcpClient.Close();
            }
            return IsConnected;
        }

        protected void SendPacket(byte[] abytPacket)
        {
            lock (_sendLock)
            {
                if (!IsConnected)
                    return;
                try
                {
                    _stream.Write(abytPacket, 0, abytPacket.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Debug.WriteLine("[VNP TALK BUTTON]Send failed: " + e.Message);
                    IsConnected = false;
                }
            }
        }

        public virtual void Close()
        {
            IsConnected = false;
            if (_tcpClient != null)
                _tcpClient.Close();
        }
    }
}
