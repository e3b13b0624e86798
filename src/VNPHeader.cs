using System;
using System.IO;

namespace TalkButton
{
    /// <summary>
    /// The 40-byte header that starts every VNP packet: body length (0), object ID (5), device
    /// session ID (15), command (20), media session ID (24), pair ID (36) and response code (38).
    /// </summary>
    public static class VNPHeader
    {
        public static int GetSize()
        {
            return 40;
        }

        /// <summary>
        /// Builds a whole packet: the header with the body length, the command and the two IDs
        /// (either may be null, and stays 0), then the body.
        /// </summary>
        public static byte[] Build(CommandID commandID, byte[] abytObjectID, byte[] abytDeviceSessionID, byte[] abytBody)
        {
            byte[] abytPacket = new byte[GetSize() + abytBody.Length];
            BitConverter.GetBytes(abytBody.Length).CopyTo(abytPacket, 0);
            if (abytObjectID != null)
                Buffer.BlockCopy(abytObjectID, 0, abytPacket, 5, 10);
            if (abytDeviceSessionID != null)
                Buffer.BlockCopy(abytDeviceSessionID, 0, abytPacket, 15, 2);
            abytPacket[20] = (byte)commandID;
            abytBody.CopyTo(abytPacket, GetSize());
            return abytPacket;
        }

        /// <summary>
        /// Reads one whole packet, header and body. Throws EndOfStreamException when the stream
        /// ends first.
        /// </summary>
        public static byte[] Read(Stream stream)
        {
            byte[] abytHeader = new byte[GetSize()];
            stream.ReadExactly(abytHeader);
            byte[] abytPacket = new byte[GetSize() + BitConverter.ToInt32(abytHeader, 0)];
            abytHeader.CopyTo(abytPacket, 0);
            stream.ReadExactly(abytPacket, GetSize(), abytPacket.Length - GetSize());
            return abytPacket;
        }
    }
}
