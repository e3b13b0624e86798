// A stand-in for a VNP network video device with a speaker, for trying and testing TalkButton
// without one. It is no real device: it keeps to ../shared/wire.md, checks logins against its
// arguments, pairs talk connections, grants media requests, appends the talk audio it is granted to
// a speaker file, and pushes the device events typed on its console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TalkButton.Stubs
{
    public class VNPDevice
    {
        private const byte Refused = 1;
        private static readonly byte[] _abytObjectID = Encoding.ASCII.GetBytes("VNP-DEVICE");

        private class Connection
        {
            public TcpClient Client;
            public ushort DeviceSessionID;
            // Set on a talk connection once it has paired, and once its TALK request is granted.
            public byte PairID;
            public int MediaSessionID;
        }

        private readonly TcpListener _listener;
        private readonly string _username, _password, _speakerFile;
        private readonly object _lock = new object();
        private readonly Dictionary<ushort, Connection> _sessions = new Dictionary<ushort, Connection>();
        private readonly List<Connection> _connections = new List<Connection>();
        private ushort _lastDeviceSessionID = 0;
        private int _lastMediaSessionID = 0;

        /// <summary>
        /// While set, heartbeats go unanswered, as from a device whose network hangs.
        /// </summary>
        public bool Quiet { get; set; }

        /// <summary>
        /// The body of the last media request, as answered.
        /// </summary>
        public byte[] LastMediaRequest { get; private set; }

        public int LastProprietaryMsgType { get; private set; }

        public int SessionCount
        {
            get { lock (_lock) return _sessions.Count; }
        }

        /// <summary>
        /// For each talk pair held, the media session ID granted to it (0 until a TALK grant).
        /// </summary>
        public int[] GetPairGrants()
        {
            lock (_lock)
                return _connections.Where(c => c.PairID != 0).Select(c => c.MediaSessionID).ToArray();
        }

        public VNPDevice(int port, string username, string password, string speakerFile)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _username = username;
            _password = password;
            _speakerFile = speakerFile;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: VNPDevice PORT USER PASSWORD SPEAKER_FILE");
                return;
            }
            VNPDevice device = new VNPDevice(int.Parse(args[0]), args[1], args[2], args[3]);
            device.Start();
            Console.WriteLine("VNP device stand-in on 127.0.0.1:{0}. Type \"EVENTTYPE PORT\" to push a device event, \"quiet\" to stop answering heartbeats; Ctrl+C ends it.", args[0]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] astrWords = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (line.Trim() == "quiet")
                    device.Quiet = true;
                else if (astrWords.Length == 2 && ushort.TryParse(astrWords[0], out ushort eventType) && int.TryParse(astrWords[1], out int alarmPort))
                    device.PushEvent(eventType, alarmPort);
            }
            // Without console input it runs on until Ctrl+C.
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Thread acceptThread = new Thread(AcceptHandler);
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        /// <summary>
        /// Stops listening and closes every connection, as a device that goes away.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            lock (_lock)
                _connections.ForEach(c => c.Client.Close());
        }

        public void PushEvent(ushort eventType, int alarmPort)
        {
            Console.WriteLine("[VNP DEVICE]Event {0}, port {1}, to every session", eventType, alarmPort);
            byte[] abytPacket = VNPHeader.Build(CommandID.CMD_DEVICE_EVENT, _abytObjectID, null, VNPDeviceEvent.Build(eventType, alarmPort));
            lock (_lock)
                _sessions.Values.ToList().ForEach(c => Send(c, abytPacket));
        }

        private void AcceptHandler()
        {
            try
            {
                while (true)
                {
                    Connection conn = new Connection { Client = _listener.AcceptTcpClient() };
                    lock (_lock)
                        _connections.Add(conn);
                    Thread connectionThread = new Thread(() => ConnectionHandler(conn));
                    connectionThread.IsBackground = true;
                    connectionThread.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // Stop closed the listener.
            }
        }

        private void ConnectionHandler(Connection conn)
        {
            try
            {
                NetworkStream stream = conn.Client.GetStream();
                while (true)
                    Handle(conn, VNPHeader.Read(stream));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            // A talk connection's pair goes with it. A device session stays until it logs out.
            lock (_lock)
                _connections.Remove(conn);
            conn.Client.Close();
        }

        private void Handle(Connection conn, byte[] abytPacket)
        {
            ushort deviceSessionID = BitConverter.ToUInt16(abytPacket, 15);
            bool isKnown;
            lock (_lock)
                isKnown = _sessions.ContainsKey(deviceSessionID) && abytPacket.AsSpan(5, 10).SequenceEqual(_abytObjectID);

            switch ((CommandID)abytPacket[20])
            {
                case CommandID.CMD_LOGIN:
                    string username = Encoding.ASCII.GetString(abytPacket, VNPHeader.GetSize(), 32).TrimEnd('\0');
                    string password = Encoding.ASCII.GetString(abytPacket, VNPHeader.GetSize() + 32, 32).TrimEnd('\0');
                    if (username != _username || password != _password)
                    {
                        Console.WriteLine("[VNP DEVICE]Login refused for \"{0}\"", username);
                        Send(conn, Reply(CommandID.CMD_LOGIN, Refused, new byte[0]));
                        break;
                    }
                    lock (_lock)
                    {
                        conn.DeviceSessionID = ++_lastDeviceSessionID;
                        _sessions[conn.DeviceSessionID] = conn;
                    }
                    Console.WriteLine("[VNP DEVICE]Login of \"{0}\": device session {1}", username, conn.DeviceSessionID);
                    Send(conn, VNPHeader.Build(CommandID.CMD_LOGIN, _abytObjectID, BitConverter.GetBytes(conn.DeviceSessionID), new byte[0]));
                    break;

                case CommandID.CMD_LOGOUT:
                    Console.WriteLine("[VNP DEVICE]Logout of device session {0}{1}", deviceSessionID, isKnown ? "" : " (unknown)");
                    if (isKnown)
                        lock (_lock)
                            _sessions.Remove(deviceSessionID);
                    break;

                case CommandID.CMD_HEARTBEAT:
                    Console.WriteLine("[VNP DEVICE]Heartbeat of device session {0}: {1}", deviceSessionID, Quiet ? "not answered (quiet)" : isKnown ? "answered" : "refused");
                    if (!Quiet)
                        Send(conn, Reply(CommandID.CMD_HEARTBEAT, isKnown ? (byte)0 : Refused, new byte[0]));
                    break;

                case CommandID.CMD_MOTION_RESET:
                    Connection session;
                    lock (_lock)
                    {
                        if (_sessions.TryGetValue(deviceSessionID, out session))
                        {
                            conn.DeviceSessionID = deviceSessionID;
                            conn.PairID = abytPacket[36];
                        }
                    }
                    if (session == null)
                    {
                        Console.WriteLine("[VNP DEVICE]Talk connection for unknown device session {0}: closed", deviceSessionID);
                        conn.Client.Close();
                        break;
                    }
                    Console.WriteLine("[VNP DEVICE]Talk pair {0} joined device session {1}", conn.PairID, deviceSessionID);
                    byte[] abytPaired = Reply(CommandID.CMD_MOTION_RESET, 0, new byte[0]);
                    abytPaired[36] = conn.PairID;
                    Send(session, abytPaired);
                    break;

                case CommandID.CMD_MEDIA_REQUEST:
                    HandleMediaRequest(conn, abytPacket, deviceSessionID, isKnown);
                    break;

                case CommandID.CMD_PROPRIETARY_MSG:
                    LastProprietaryMsgType = BitConverter.ToInt32(abytPacket, VNPHeader.GetSize());
                    Console.WriteLine("[VNP DEVICE]Proprietary message of type {0}", LastProprietaryMsgType);
                    Send(conn, Reply(CommandID.CMD_PROPRIETARY_MSG, 0, new byte[0]));
                    break;

                case CommandID.CMD_TALK_DATA:
                    int mediaSessionID = BitConverter.ToInt32(abytPacket, 24);
                    if (conn.MediaSessionID == 0 || mediaSessionID != conn.MediaSessionID)
                    {
                        Console.WriteLine("[VNP DEVICE]Dropped {0} bytes of talk audio with media session {1}, not granted to this connection", abytPacket.Length - VNPHeader.GetSize(), mediaSessionID);
                        break;
                    }
                    lock (_lock)
                        File.AppendAllBytes(_speakerFile, abytPacket[VNPHeader.GetSize()..]);
                    break;
            }
        }

        private void HandleMediaRequest(Connection conn, byte[] abytPacket, ushort deviceSessionID, bool isKnown)
        {
            byte[] abytBody = abytPacket[VNPHeader.GetSize()..];
            LastMediaRequest = abytBody;
            MediaRequestMode mode = (MediaRequestMode)abytBody[1];
            Console.WriteLine("[VNP DEVICE]Media request: mode {0}, pair {1}, profile {2}, start {3}, end {4}, event type {5}",
                mode, abytBody[2], BitConverter.ToInt32(abytBody, 4), Convert.ToHexString(abytBody, 8, 8), Convert.ToHexString(abytBody, 16, 8), BitConverter.ToInt32(abytBody, 24));

            Connection talk = null;
            bool isGranted;
            lock (_lock)
            {
                // TALK is granted only for a pair of this same device session.
                if (isKnown && mode == MediaRequestMode.TALK)
                    talk = _connections.Find(c => c.PairID == abytBody[2] && c.DeviceSessionID == deviceSessionID);
                isGranted = isKnown && (mode != MediaRequestMode.TALK || talk != null);
                if (isGranted)
                {
                    BitConverter.GetBytes(++_lastMediaSessionID).CopyTo(abytBody, 96);
                    if (talk != null)
                        talk.MediaSessionID = _lastMediaSessionID;
                }
            }
            Console.WriteLine("[VNP DEVICE]Media request {0}", isGranted ? "granted: media session " + BitConverter.ToInt32(abytBody, 96) : "refused");
            Send(conn, Reply(CommandID.CMD_MEDIA_REQUEST, isGranted ? (byte)0 : Refused, abytBody));
        }

        private static byte[] Reply(CommandID commandID, byte code, byte[] abytBody)
        {
            byte[] abytPacket = VNPHeader.Build(commandID, null, null, abytBody);
            abytPacket[38] = code;
            return abytPacket;
        }

        private static void Send(Connection conn, byte[] abytPacket)
        {
            lock (conn)
            {
                try
                {
                    conn.Client.GetStream().Write(abytPacket, 0, abytPacket.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    Console.WriteLine("[VNP DEVICE]Could not send to a closed connection");
                }
            }
        }
    }
}
