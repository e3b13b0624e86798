/*
 * Connect opens the socket and starts a background thread that reads whole packets for as long as
 * the stream lasts. That thread takes the object ID and device session ID from a successful login
 * reply and hands every packet, header included, to OnResponseReceived. Heartbeat, media and
 * proprietary sends take their IDs from the caller. Only the logout in Close uses the captured
 * IDs. Close sets _isClosed before it closes the socket, so the read failure that follows ends the
 * thread without raising OnDisconnected. Every send goes through SendPacket, which drops packets
 * once IsConnected is false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace TalkButton
{
    /// <summary>
    /// The device session: logs in, sends heartbeats, media requests and proprietary messages,
    /// and passes on every packet the device sends, whole, through OnResponseReceived.
    /// </summary>
    public class VNPDeviceSession : VNPSession
    {
        public delegate void OnResponseReceivedEventHandler(byte[] abytData);
        public event OnResponseReceivedEventHandler OnResponseReceived;

        public delegate void OnDisconnectedEventHandler(int mode);
        public event OnDisconnectedEventHandler OnDisconnected;

        // Taken from the login reply, for the CMD_LOGOUT that Close sends.
        private byte[] _abytObjectID = new byte[10];
        private byte[] _abytDeviceSessionID = new byte[2];
        /// <summary>
        /// Set by Close before the socket closes, so that ReceiveHandler can tell a local close
        /// from a drop by the device.
        /// </summary>
        private bool _isClosed = false;

        /// <summary>
        /// Does not throw when the device can't be reached: IsConnected stays false, and it can be
        /// called again.
        /// </summary>
        public void Connect(string ipAddress, int port)
        {
            if (!ConnectSocket(ipAddress, port))
                return;
            // Background, so this thread alone does not keep the process running.
            Thread receiveThread = new Thread(ReceiveHandler);
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        public void SendLogInRequest(string username, string password)
        {
            byte[] abytBody = new byte[64];
            // The username fills body bytes 0 to 31 and the password bytes 32 to 63, each cut to
            // 32 characters, with the rest zero. For example, a 40-character name loses its last
            // 8. Encoding.ASCII writes '?' for any non-ASCII character.
            Encoding.ASCII.GetBytes(username, 0, Math.Min(username.Length, 32), abytBody, 0);
            Encoding.ASCII.GetBytes(password, 0, Math.Min(password.Length, 32), abytBody, 32);
            // The IDs are null because the login goes out before the device has issued them, so
            // header bytes 5 to 16 stay zero.
            SendPacket(VNPHeader.Build(CommandID.CMD_LOGIN, null, null, abytBody));
        }

        public void SendHeartBeatRequest(byte[] abytObjectID, byte[] abytDeviceSessionID)
        {
            SendPacket(VNPHeader.Build(CommandID.CMD_HEARTBEAT, abytObjectID, abytDeviceSessionID, new byte[0]));
        }

        public void SendMediaRequest(int mode, int connPairID, byte[] abytObjectID, byte[] abytDeviceSessionID, int profileID)
        {
            // No start or end time is passed, so body bytes 8 to 23 stay zero, and the event type
            // is written as 0.
            SendMediaRequest(mode, connPairID, abytObjectID, abytDeviceSessionID, profileID, null, null, 0);
        }

        public void SendMediaRequest(int mode, int connPairID, byte[] abytObjectID, byte[] abytDeviceSessionID, int profileID, byte[] abytStarttime, byte[] abytEndtime, int eventType)
        {
            byte[] abytBody = VNPMediaRequest.Build(mode, connPairID, profileID, abytStarttime, abytEndtime, eventType);
            SendPacket(VNPHeader.Build(CommandID.CMD_MEDIA_REQUEST, abytObjectID, abytDeviceSessionID, abytBody));
        }

        public void SendProprietaryMsgRequest(byte[] abytObjectID, byte[] abytDeviceSessionID, int msgType)
        {
            // The message type is the whole body: 4 bytes, giving a 44-byte packet.
            SendPacket(VNPHeader.Build(CommandID.CMD_PROPRIETARY_MSG, abytObjectID, abytDeviceSessionID, BitConverter.GetBytes(msgType)));
        }

        /// <summary>
        /// Logs out and closes the connection. OnDisconnected is not raised for it.
        /// </summary>
        public override void Close()
        {
            _isClosed = true;
            // Sent before base.Close, while the stream is still open. It carries the IDs from the
            // last successful login reply.
            SendPacket(VNPHeader.Build(CommandID.CMD_LOGOUT, _abytObjectID, _abytDeviceSessionID, new byte[0]));
            base.Close();
        }

        private void ReceiveHandler()
        {
            while (true)
            {
                byte[] abytPacket;
                try
                {
                    // Blocks until a whole packet has arrived. EndOfStreamException derives from
                    // IOException, so the device closing the link also ends the loop.
                    abytPacket = VNPHeader.Read(_stream);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    break;
                }
                // Byte 20 holds the command and bytes 38 and 39 the response code. Only a login
                // reply with code 0 replaces the stored IDs, so a refused login keeps the earlier
                // ones.
                if ((CommandID)abytPacket[20] == CommandID.CMD_LOGIN && BitConverter.ToInt16(abytPacket, 38) == 0)
                {
                    Buffer.BlockCopy(abytPacket, 5, _abytObjectID, 0, _abytObjectID.Length);
                    Buffer.BlockCopy(abytPacket, 15, _abytDeviceSessionID, 0, _abytDeviceSessionID.Length);
                }
                // Runs on the receive thread, so a slow handler delays reading the next packet.
                OnResponseReceived?.Invoke(abytPacket);
            }

            // From here on SendPacket drops every packet.
            IsConnected = false;
            if (!_isClosed)
            {
                Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session link was closed by the device or broke");
                // Mode 0 is what this class reports for a link the device closed or that broke.
                OnDisconnected?.Invoke(0);
            }
        }
    }
}
