/*
 * Connects to a device over a device session, logs in, and then keeps the link alive with periodic
 * heartbeats while watchdog threads look for a missing login reply, a missing media reply or lost
 * heartbeats. Start stores the settings, parks the heartbeat thread on an event, retries the
 * connection until it succeeds, starts a five second login watchdog and sends the login request.
 * Replies come back through vnpDeviceSession_ResponseReceived, which picks a case from the command
 * byte and either reports failure codes, copies the object and device session IDs, connects the
 * talk session, releases heartbeats or forwards device events. The threads share _isRunning,
 * _isLogin, _isMediaReqSuccess and _isHeartBeatReceived. Clearing _isRunning ends the heartbeat
 * and watch loops, and every disconnect path clears it before raising OnDisconnected.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace TalkButton
{

    /// <summary>
    /// Up to five threads run against one instance: the caller's, the heartbeat sender, the login
    /// watchdog, a media watchdog for each media request, and the connection monitor, besides
    /// whatever thread the device session raises its callbacks on.
    /// </summary>
    public class VNPClient
    {
        private VNPDeviceSession vnpDeviceSession = null;
        private VNPTalkSession vnpTalkSession = null;

        private string _ipAddress;
        private string _username;
        private string _password;
        private int _devicePort;
        /// <summary>
        /// Filled from bytes 5 to 14 of a successful login reply and sent back with heartbeats,
        /// media requests and proprietary messages.
        /// </summary>
        private byte[] _abytObjectID = new byte[10];
        /// <summary>
        /// Filled from bytes 15 and 16 of a successful login reply; the talk session also needs it
        /// to connect.
        /// </summary>
        private byte[] _abytDeviceSessionID = new byte[2];
        private byte[] _abytStarttime;
        private byte[] _abytEndtime;
        private int _eventType;
        private int _mode;
        private int _profileID;

        /// <summary>
        /// Read by every loop in this class as its stop signal; it is set only by Start and cleared
        /// by Stop and by each disconnect path.
        /// </summary>
        private bool _isRunning = false;
        private Thread _heartBeatThread;
        private AutoResetEvent _heartBeatEvent = new AutoResetEvent(false);

        private Thread _monitorConnectThread;
        private DateTime _videoTime, _audioTime, _audioTime2;
        private int _videoCount = 0, _audioCount = 0;
        CodecType _curCodec;

        /// <summary>
        /// Starts true so that the monitor's first pass clears it and sleeps instead of reporting a
        /// drop before any heartbeat has been sent.
        /// </summary>
        private bool _isHeartBeatReceived = true;

        private bool _isLogin = false;
        private bool _isMediaReqSuccess = false;
        private Thread _loginMonitor;
        private Thread _mediaMonitor;
        private int _frameSizeCount = 0;
        private bool _videoFlag = false;
        #region Event Handler

        /// <summary>
        /// Handlers run on the thread that raises them, which for OnDisconnected may be a watchdog,
        /// the connection monitor or the device session's callback thread, so they must not assume
        /// the UI thread.
        /// </summary>
        public delegate void OnVideoFrameCompletedHandler(byte[] header, byte[] frame);
        public event OnVideoFrameCompletedHandler OnVideoFrameCompleted;

        public delegate void OnAudioFrameCompletedHandler(byte[] header, byte[] frame);
        public event OnAudioFrameCompletedHandler OnAudioFrameCompleted;

        public delegate void OnEventOccurredHandler(EventType evtType, int alarmPort);
        public event OnEventOccurredHandler OnEventOccurred;

        public delegate void OnResponseHandler(CommandID commandID, int recCode);
        public event OnResponseHandler OnCommandResponsed;

        public delegate void OnFirmwareUpgradeResponseHandler(UpgradeMessage message, FirmwareType firmwareType);
        public event OnFirmwareUpgradeResponseHandler OnFirmwareUpgradeResponse;

        public delegate void OnDisconnectedHandler(int mode);
        public event OnDisconnectedHandler OnDisconnected;
        public delegate void OnDownloadProgressedHandler(int size);
        public event OnDownloadProgressedHandler OnDownloadProgressed;
        public delegate void OnPresetListReceivedHandler(string s);
        public event OnPresetListReceivedHandler OnPresetListReceived;
        public delegate void OnFrameTimeDisplayedHandler(int year, int month, int day, int hour, int minute, int second);
        public event OnFrameTimeDisplayedHandler OnFrameTimeDisplayed;
        public delegate void OnAreazoomPositionReceivedHandler(int mode, int x, int y, int zoom);
        public event OnAreazoomPositionReceivedHandler OnAreazoomPositionReceived;
        public delegate void OnTemperatureReceivedHandler(int temperature);
        public event OnTemperatureReceivedHandler OnTemperatureReceived;

        public delegate void OnMJPEGFrameReceivedHandler(byte[] frame);
        public event OnMJPEGFrameReceivedHandler OnMJPEGFrameReceived;

        public delegate void OnConnectCompletedHandler();
        public event OnConnectCompletedHandler OnConnectCompleted;
        #endregion

        public VNPClient()
        {
        }

        ~VNPClient()
        {
        }

        /// <summary>
        /// Blocks the caller until the device session connects, then returns with the login request
        /// sent; the login result arrives later through the response handler or, on timeout, as
        /// OnDisconnected(1).
        /// </summary>
        public void Start(int mode, string ipAddress, int devicePort, string username, string password)
        {
            _mode = mode;
            _ipAddress = ipAddress;
            _devicePort = devicePort;
            _username = username;
            _password = password;

            _isRunning = true;

            // The thread starts now but waits on _heartBeatEvent until login completes. A signal
            // left by an earlier run is cleared first, so that it does not start heartbeats before
            // login.
            _heartBeatEvent.Reset();
            _heartBeatThread = new Thread(HandleHeartBeat);
            _heartBeatThread.IsBackground = true;
            _heartBeatThread.Start();

            vnpDeviceSession = new VNPDeviceSession();
            vnpDeviceSession.OnResponseReceived += vnpDeviceSession_ResponseReceived;
            vnpDeviceSession.OnDisconnected += vnpSession_OnDisconnected;

            // In TALK mode the talk session object exists from here on, but it is connected only
            // once a login reply reports success.
            if (mode == (int)MediaRequestMode.TALK)
            {
                vnpTalkSession = new VNPTalkSession();
            }

            // Retries every 2 seconds with no limit, so Start does not return while the device
            // cannot be reached.
            while (true)
            {
                vnpDeviceSession.Connect(ipAddress, devicePort);
                if (vnpDeviceSession.IsConnected)
                {
                    break;
                }

                Debug.WriteLine("VNP Device Session connection was failed");
                Thread.Sleep(2000);
            }
            Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session connection was successful {0}", (MediaRequestMode)mode);

            // The watchdog starts before the request goes out: a reply that came before its first
            // look would leave it spinning.
            _loginMonitor = new Thread(LoginMonitorHandler);
            _loginMonitor.Start();

            vnpDeviceSession.SendLogInRequest(username, password);
        }

        /// <summary>
        /// The stored value goes out with every later media request, so it must be set before
        /// MediaRequest is called.
        /// </summary>
        public void SetProfileID(int profileID)
        {
            _profileID = profileID;
        }

        /// <summary>
        /// Forwards a download progress size to OnDownloadProgressed subscribers, if any.
        /// </summary>
        void vnpFirmwareUpgradeSession_OnDownloadProgressed(int size)
        {
            if (OnDownloadProgressed != null)
                OnDownloadProgressed(size);
        }

        /// <summary>
        /// Gives the login five seconds: if _isLogin is still false after the sleep, it stops the
        /// run, waits for the heartbeat thread to end and raises OnDisconnected(1). A login reply
        /// with a nonzero code leaves _isLogin false, so a refused login ends here as well.
        /// </summary>
        private void LoginMonitorHandler()
        {
            while (_isRunning)
            {
                if (!_isLogin)
                {
                    Debug.WriteLine("[VNP TALK BUTTON]LoginMonitor started...");
                    Thread.Sleep(5000);

                    // The login reply handler sets _isLogin on another thread; a success that
                    // lands during the sleep makes the watchdog exit quietly.
                    if (_isLogin)
                        return;
                    Debug.WriteLine("[VNP TALK BUTTON]Login Failed! disconnecting...");
                    _isRunning = false;
                    // The heartbeat thread still waits for the login: release it and let it end.
                    _heartBeatEvent.Set();
                    _heartBeatThread.Join();
                    if (OnDisconnected != null)
                    {
                        Debug.WriteLine("[VNP TALK BUTTON]Disconnecting... Re-connect...");
                        OnDisconnected(1);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces any current talk session with a new one and connects it with the device session
        /// ID from the login reply, so it needs a completed login. A failed connect only logs, and
        /// the unconnected object stays in the field.
        /// </summary>
        public void CreateTalkSession()
        {
            vnpTalkSession = new VNPTalkSession();
            vnpTalkSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
            if (!vnpTalkSession.IsConnected)
            {
                Debug.WriteLine("[VNP TALK BUTTON]VNP Talk Session connection was failed");
                return;
            }
            Debug.WriteLine("[VNP TALK BUTTON]VNP Talk Session connection was successful");
        }

        /// <summary>
        /// Precondition: a talk session exists; afterwards the field is null until
        /// CreateTalkSession or Start makes a new one.
        /// </summary>
        public void ReleaseTalkSession()
        {
            vnpTalkSession.Close();
            vnpTalkSession = null;
        }

        /// <summary>
        /// Precondition: a talk session exists and is connected, and it sends the packet.
        /// </summary>
        public void SendTalkPacket(byte[] talkPacket)
        {
            Debug.WriteLine("[VNP TALK BUTTON]Captured Audio {0} : {1}", DateTime.Now.Ticks, talkPacket.Length);
            vnpTalkSession.Send(talkPacket);
        }

        /// <summary>
        /// Clearing _isRunning lets the heartbeat thread exit after its current sleep and ends the
        /// watch loops. Stop does not raise OnDisconnected.
        /// </summary>
        public void Stop()
        {
            Debug.WriteLine("[VNP TALK BUTTON]********STOP TALK***********");
            _isRunning = false;

            if (vnpDeviceSession != null)
            {
                // Handlers are detached before Close so that a disconnect raised while closing is
                // not passed on as a link drop.
                vnpDeviceSession.OnResponseReceived -= vnpDeviceSession_ResponseReceived;
                vnpDeviceSession.OnDisconnected -= vnpSession_OnDisconnected;
                vnpDeviceSession.Close();
                vnpDeviceSession = null;
            }

            if (vnpTalkSession != null)
            {
                vnpTalkSession.Close();
                vnpTalkSession = null;
            }
            // Clearing the field lets the next successful login start a fresh connection monitor,
            // since the login handler starts one only when this is null.
            _monitorConnectThread = null;
        }

        /// <summary>
        /// Reads a 16-bit code at byte 38 of the whole reply in the machine's byte order,
        /// sign-extended; on a little-endian machine the bytes 0x01 0x00 give 1. Any nonzero value
        /// counts as failure.
        /// </summary>
        private int GetResponseCode(byte[] abytData)
        {
            return BitConverter.ToInt16(abytData, 38);
        }

        /// <summary>
        /// Offset 96 is counted within the media block that follows the header, not within the
        /// whole reply.
        /// </summary>
        private int GetMediaSessionID(byte[] abytData)
        {
            return BitConverter.ToInt32(abytData, 96);
        }

        /// <summary>
        /// The mode is the single byte at offset 1 of the media block.
        /// </summary>
        private MediaRequestMode GetMediaResponseMode(byte[] abytData)
        {
            return (MediaRequestMode)abytData[1];
        }

        /// <summary>
        /// Shared end point for a drop reported by the device session, which passes its own mode,
        /// and for a lost heartbeat, which passes 0; the watchdogs raise OnDisconnected(1)
        /// themselves.
        /// </summary>
        private void vnpSession_OnDisconnected(int mode)
        {
            // Cleared first so that the heartbeat thread, the monitor and the watchdogs all leave
            // their loops before subscribers hear of the drop.
            _isRunning = false;

            try
            {
                // This releases the heartbeat thread if it still waits for the login, then blocks
                // until it sees _isRunning cleared and leaves its loop, which can take up to one 5
                // second sleep. OnDisconnected is therefore raised only after heartbeats have
                // stopped. Join lets a second caller (a drop and a heartbeat timeout) wait as well.
                _heartBeatEvent.Set();
                _heartBeatThread.Join();
            }
            catch (Exception e)
            {
                Debug.WriteLine("[VNP TALK BUTTON]********HeartbeatEvent Err:" + e.StackTrace);
            }

            Debug.WriteLine("[VNP TALK BUTTON]HEARTBEAT Thread was terminated.");
            if (OnDisconnected != null)
                OnDisconnected(mode);
            else
                Debug.WriteLine("[VNP TALK BUTTON]***OnDisconnect Handler call failed!!! mode : {0} ***", mode);
        }

        /// <summary>
        /// Gives each media request 30 seconds: if no successful reply has set _isMediaReqSuccess
        /// by then, it stops the run and raises OnDisconnected(1). A reply with a nonzero code
        /// leaves the flag false, so it also ends here.
        /// </summary>
        private void MediaMonitorHandler()
        {
            while (_isRunning)
            {
                if (!_isMediaReqSuccess)
                {
                    Thread.Sleep(30000);

                    if (_isMediaReqSuccess)
                        return;
                    Debug.WriteLine("[VNP TALK BUTTON]No media respond! disconnecting...");
                    _isRunning = false;
                    if (OnDisconnected != null)
                    {
                        Debug.WriteLine("[VNP TALK BUTTON]Disconnecting... Re-connect...");
                        OnDisconnected(1);
                    }
                }
            }
        }
        /// <summary>
        /// The command ID is byte 20 of the reply. Cases with a response code report nonzero codes
        /// through OnCommandResponsed and return without changing state, which leaves the matching
        /// watchdog to end the run.
        /// </summary>
        private void vnpDeviceSession_ResponseReceived(byte[] abytData)
        {
            #region VNPDeviceSession Response Handler
            CommandID commandId = (CommandID)abytData[20];
            int nRescode;
            switch (commandId)
            {
                #region CMD_Login
                case CommandID.CMD_LOGIN:
                    nRescode = GetResponseCode(abytData);
                    Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_LOGIN : ResCode({0:x})", nRescode);
                    if (nRescode != 0)
                    {
                        if (OnCommandResponsed != null)
                            OnCommandResponsed(CommandID.CMD_LOGIN, nRescode);
                        return;
                    }
                    // Only success reaches this point, since a nonzero code returned above.
                    if (nRescode == 0)
                    {
                        // Clearing the reference does not stop the watchdog thread; it is _isLogin
                        // that makes the watchdog return when it wakes.
                        _loginMonitor = null;
                        _isLogin = true;
                        #region get object id, device session id
                        Buffer.BlockCopy(abytData, 5, _abytObjectID, 0, _abytObjectID.Length);
                        Buffer.BlockCopy(abytData, 15, _abytDeviceSessionID, 0, _abytDeviceSessionID.Length);
                        #endregion
                        // In TALK mode the branch connects the talk session and does not release
                        // heartbeats or raise OnConnectCompleted. Heartbeats then start when a
                        // CMD_MOTION_RESET reply arrives. If the talk connect fails, the handler
                        // returns and nothing further starts.
                        if (vnpTalkSession != null)
                        {
                            vnpTalkSession.Connect(_ipAddress, _devicePort, _abytDeviceSessionID);
                            if (!vnpTalkSession.IsConnected)
                            {
                                Debug.WriteLine("[VNP TALK BUTTON]VNP Talk Session connection was failed");
                                return;
                            }
                            Debug.WriteLine("[VNP TALK BUTTON]VNP Talk Session connection was successful");
                        }
                        else
                        {
                            //monitor connection
                            if (_monitorConnectThread == null)
                            {
                                _monitorConnectThread = new Thread(MonitorConnection);
                                _monitorConnectThread.IsBackground = true;
                                _monitorConnectThread.Start();
                                Debug.WriteLine("monitorConnectThread started");
                            }
                            Debug.WriteLine("[VNP TALK BUTTON]LogIn Complete");
                           
                            // Releases the heartbeat thread, so the first heartbeat goes out about
                            // 5 seconds after login.
                            _heartBeatEvent.Set();
                            if (OnConnectCompleted != null)
                                OnConnectCompleted();
                        }
                    }
                    break;
                #endregion

                #region CMD_LogOut
                case CommandID.CMD_LOGOUT:
                    break;
                #endregion

                #region CMD_Media_Request
                case CommandID.CMD_MEDIA_REQUEST:
                    {
                        Debug.WriteLine("[VNP TALK BUTTON]VNP All Buffers are cleared!");
                        nRescode = GetResponseCode(abytData);

                        Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_MEDIA_REQUEST(mode = {0}) : ResCode({1:x})", _mode, nRescode);
                        if (nRescode != 0)
                        {
                            if (OnCommandResponsed != null)
                                OnCommandResponsed(CommandID.CMD_MEDIA_REQUEST, nRescode);
                            return;
                        }
                        _mediaMonitor = null;
                        // Stops the 30 second watchdog from ending the run; it is checked when the
                        // watchdog wakes.
                        _isMediaReqSuccess = true;
						 // For MediaSesionID Setting
                        byte[] abytMediaData = new byte[VNPMediaRequest.GetSize()];
                        Buffer.BlockCopy(abytData, VNPHeader.GetSize(), abytMediaData, 0, abytMediaData.Length);
                        // A TALK reply needs a talk session, which exists when Start ran in TALK
                        // mode or CreateTalkSession was called.
                        if (GetMediaResponseMode(abytMediaData) == MediaRequestMode.TALK)
                            vnpTalkSession.MediaSessionID = GetMediaSessionID(abytMediaData);

                        Debug.WriteLine("[VNP TALK BUTTON][VNP]CMD_MEDIA_REQUEST response, mediasessionid = {0}", GetMediaSessionID(abytMediaData));
                    }
                    break;
                #endregion

                #region CMD_Motion_Reset
                case CommandID.CMD_MOTION_RESET:
                    {
                        nRescode = GetResponseCode(abytData);

                        if (nRescode != 0)
                        {
                            if (OnCommandResponsed != null)
                                OnCommandResponsed(CommandID.CMD_MOTION_RESET, nRescode);
                            return;
                        }
                        // Byte 36 of the reply is compared with the talk session's pair ID. On a
                        // match, a TALK media request with that pair ID goes out, which starts its
                        // own media watchdog.
                        if (vnpTalkSession != null && abytData[36] == (byte)vnpTalkSession.GetSessionPairID())
                        {
                            Debug.WriteLine("[VNP TALK BUTTON]VNP TALK Session CMD_PAIR_CONN : ResCode({0:x})", nRescode);
                            MediaRequest((int)MediaRequestMode.TALK, vnpTalkSession.GetSessionPairID());
                        }
                        // Releases the heartbeat thread on any successful reply to this command,
                        // which in TALK mode is the only place it is released apart from a
                        // disconnect. Extra signals after the first do not change the loop, since
                        // the thread waits once.
                        _heartBeatEvent.Set();
                        break;
                    }

                #endregion

                #region CMD_HEARTBEAT
                case CommandID.CMD_HEARTBEAT:
                    {
                        nRescode = GetResponseCode(abytData);
                        // Any heartbeat reply, whatever its code, counts as proof of life for the
                        // connection monitor.
                        _isHeartBeatReceived = true;
                        Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_HEARTBEAT(LIVE) : ResCode({0:x})", nRescode);
                        break;
                    }
                #endregion
                #region CMD_DEVICE_EVENT
                case CommandID.CMD_DEVICE_EVENT:
                    {
                        Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_DEVICE_EVENT(LIVE)) DataSize={0}", abytData.Length);
                        // The event block follows the header. The branches below only choose a log
                        // format; every event type, including EVT_EMPTY, is passed on to
                        // OnEventOccurred.
                        byte[] abytDeviceEvent = new byte[VNPDeviceEvent.GetSize()];
                        Buffer.BlockCopy(abytData, VNPHeader.GetSize(), abytDeviceEvent, 0, abytDeviceEvent.Length);

                        // Occurred event type and port for I/O alarm
                        ushort eventType = VNPDeviceEvent.GetEventType(abytDeviceEvent);
                        int alarmPort = VNPDeviceEvent.GetAlarmPort(abytDeviceEvent);

                        Debug.WriteLine("[VNP TALK BUTTON]****EVTTYPE : {0}, PORT : {1}", (EventType)eventType, alarmPort);
                        if (eventType == (ushort)EventType.EVT_DI_ON || eventType == (ushort)EventType.EVT_DI_OFF || eventType == (ushort)EventType.EVT_ZONE)
                        {
                            Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}] PORT[{1}]", (EventType)eventType, alarmPort);
                        }
                        else if (eventType == (ushort)EventType.EVT_IV_OCCUR)
                        {
                            // For intelligent video events the same field is logged as an IVRule
                            // value rather than a port.
                            Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}] IV-RULE[{1}]", (EventType)eventType, (IVRule)alarmPort);
                        }
                        else if (eventType == (ushort)EventType.EVT_EMPTY)
                        {
                            Debug.WriteLine("[VNP TALK BUTTON]VNP Device Session CMD_DEVICE_EVENT(LIVE)) EVTTYPE[{0}]]", (EventType)eventType);
                        }

                        if (OnEventOccurred != null)
                            OnEventOccurred((EventType)eventType, alarmPort);
                    }
                    break;
                #endregion

                default:
                    Debug.WriteLine("[VNP TALK BUTTON]Unknown Response for CommandID[{0}]", commandId);
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Restarts the media watchdog before sending, so the reply must arrive within 30 seconds
        /// of this call.
        /// </summary>
        public void MediaRequest(int mode, int connPairID)
        {
            StartMediaMonitor();
            vnpDeviceSession.SendMediaRequest(mode, connPairID, _abytObjectID, _abytDeviceSessionID, _profileID);
        }

        /// <summary>
        /// Same as the other overload but also sends the start and end times and the event type.
        /// </summary>
        public void MediaRequest(int mode, int connPairID, byte[] abytStarttime, byte[] abytEndtime, int eventType)
        {
            StartMediaMonitor();
            vnpDeviceSession.SendMediaRequest(mode, connPairID, _abytObjectID, _abytDeviceSessionID, _profileID, abytStarttime, abytEndtime, eventType);
        }

        /// <summary>
        /// Each call resets the success flag and starts a new background watchdog thread.
        /// </summary>
        private void StartMediaMonitor()
        {
            // Started before the request goes out, so that a quick reply cannot come before the
            // watchdog's first look.
            _isMediaReqSuccess = false;
            _mediaMonitor = new Thread(MediaMonitorHandler);
            _mediaMonitor.IsBackground = true;
            _mediaMonitor.Start();
        }

        //// Monitoring whether connection is alive or not.
        private void MonitorConnection()
        {
            while (_isRunning)
            {
                if (!_isHeartBeatReceived)
                {
                    Debug.WriteLine("[VNP TALK BUTTON]NO HEARTBEAT");
                    vnpSession_OnDisconnected(0);
                }
                else
                {
                    _isHeartBeatReceived = false;
                    Thread.Sleep(7000);
                }
            }


        }

        /// <summary>
        /// Waits once for a login, a CMD_MOTION_RESET reply or a disconnect to release it. After
        /// that it sends a heartbeat every 5 seconds while the run lasts and the session is
        /// connected, and skips a round when the session is closed.
        /// </summary>
        private void HandleHeartBeat()
        {
            _heartBeatEvent.WaitOne();
            while (_isRunning)
            {
                Thread.Sleep(5000);
                // Checked again after the sleep so that no heartbeat goes out after Stop or a
                // disconnect has cleared the flag.
                if (!_isRunning)
                {
                    break;
                }
                // A local copy, since Stop may clear the field on another thread.
                VNPDeviceSession deviceSession = vnpDeviceSession;
                if (deviceSession != null && deviceSession.IsConnected)
                    deviceSession.SendHeartBeatRequest(_abytObjectID, _abytDeviceSessionID);
            }
        }
        /// <summary>
        /// Sends only while a connected device session exists; otherwise the call does nothing.
        /// </summary>
        public void SendProprietaryMsgRequest()
        {
            VNPDeviceSession deviceSession = vnpDeviceSession;
            if (deviceSession != null && deviceSession.IsConnected)
                deviceSession.SendProprietaryMsgRequest(_abytObjectID, _abytDeviceSessionID, 2);
        }
    }
}
