using System;

namespace TalkButton
{
    /// <summary>
    /// The 100-byte body of a media request: mode (1), connection pair ID (2), profile ID (4),
    /// start time (8), end time (16), event type (24) and, in the device's reply, the media
    /// session ID (96).
    /// </summary>
    public static class VNPMediaRequest
    {
        public static int GetSize()
        {
            return 100;
        }

        public static byte[] Build(int mode, int connPairID, int profileID, byte[] abytStarttime, byte[] abytEndtime, int eventType)
        {
            byte[] abytBody = new byte[GetSize()];
            abytBody[1] = (byte)mode;
            abytBody[2] = (byte)connPairID;
            BitConverter.GetBytes(profileID).CopyTo(abytBody, 4);
            // The times go as the caller gives them, 8 bytes at most each.
            if (abytStarttime != null)
                Buffer.BlockCopy(abytStarttime, 0, abytBody, 8, Math.Min(abytStarttime.Length, 8));
            if (abytEndtime != null)
                Buffer.BlockCopy(abytEndtime, 0, abytBody, 16, Math.Min(abytEndtime.Length, 8));
            BitConverter.GetBytes(eventType).CopyTo(abytBody, 24);
            return abytBody;
        }
    }
}
