using System;
using System.Threading;

namespace TalkButton
{
    /// <summary>
    /// The talk session: its own connection, paired with a device session, that carries talk
    /// packets to the device's speaker.
    /// </summary>
    public class VNPTalkSession : VNPSession
    {
        private static int _lastPairID = 0;
        private int _pairID;

        /// <summary>
        /// Set from the TALK media reply; the device plays only audio that carries it.
        /// </summary>
        public int MediaSessionID { get; set; }

        public VNPTalkSession()
        {
            // 1 to 255, a new one for each talk session.
            _pairID = (Interlocked.Increment(ref _lastPairID) - 1) % 255 + 1;
        }

        public int GetSessionPairID()
        {
            return _pairID;
        }

        /// <summary>
        /// Connects and asks the device to pair this connection with the device session. The
        /// device answers with CMD_MOTION_RESET on the device session's connection.
        /// </summary>
        public void Connect(string ipAddress, int port, byte[] abytDeviceSessionID)
        {
            if (!ConnectSocket(ipAddress, port))
                return;
            byte[] abytPacket = VNPHeader.Build(CommandID.CMD_MOTION_RESET, null, abytDeviceSessionID, new byte[0]);
            abytPacket[36] = (byte)_pairID;
            SendPacket(abytPacket);
        }

        public void Send(byte[] abytTalkPacket)
        {
            byte[] abytPacket = VNPHeader.Build(CommandID.CMD_TALK_DATA, null, null, abytTalkPacket);
            BitConverter.GetBytes(MediaSessionID).CopyTo(abytPacket, 24);
            abytPacket[36] = (byte)_pairID;
            SendPacket(abytPacket);
        }
    }
}
