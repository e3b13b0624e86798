using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TalkButton.Example
{
    /// <summary>
    /// Talks to a device from an audio file: logs in in TALK mode, sends the file through the talk
    /// session in fixed-size packets, then stops.
    /// </summary>
    public static class Program
    {
        private const int PacketSize = 1024;

        public static void Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.WriteLine("usage: TalkButtonExample IP PORT USER PASSWORD AUDIO_FILE");
                return;
            }
            // The library logs through Debug; show it here.
            Trace.Listeners.Add(new ConsoleTraceListener());

            VNPClient client = new VNPClient();
            client.OnCommandResponsed += (commandID, recCode) => Console.WriteLine("Refused: {0}, code {1}", commandID, recCode);
            client.OnDisconnected += mode => Console.WriteLine("Disconnected, mode {0}", mode);
            client.OnEventOccurred += (evtType, alarmPort) => Console.WriteLine("Device event {0}, port {1}", evtType, alarmPort);

            client.Start((int)MediaRequestMode.TALK, args[0], int.Parse(args[1]), args[2], args[3]);
            // Talk mode raises no event when the device grants the talk session its media session.
            Thread.Sleep(2000);

            byte[] abytAudio = File.ReadAllBytes(args[4]);
            for (int offset = 0; offset < abytAudio.Length; offset += PacketSize)
                client.SendTalkPacket(abytAudio[offset..Math.Min(offset + PacketSize, abytAudio.Length)]);
            Console.WriteLine("Sent {0} bytes", abytAudio.Length);

            client.Stop();
        }
    }
}
