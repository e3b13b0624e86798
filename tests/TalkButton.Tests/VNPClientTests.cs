using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TalkButton.Stubs;
using Xunit;

// The tests mostly wait on the device, so the classes run side by side.
[assembly: CollectionBehavior(MaxParallelThreads = 8)]

namespace TalkButton.Tests
{
    /// <summary>
    /// Each test runs a VNPClient against its own device stand-in on a free loopback port, and
    /// records what the client raises as text: "connected", "CMD_LOGIN refused", "disconnected 1",
    /// "EVT_DI_ON 3".
    /// </summary>
    public abstract class DeviceTestBase : IDisposable
    {
        /// <summary>
        /// Binds port 0 to get a free loopback port from the system, then releases it so the device
        /// can bind it.
        /// </summary>
        protected readonly int _port = FreePort();
        /// <summary>
        /// GetTempFileName creates the file empty, so the speaker file's Length can be polled
        /// before any audio arrives.
        /// </summary>
        protected readonly string _speakerFile = Path.GetTempFileName();
        protected readonly VNPDevice _device;
        protected readonly VNPClient _client = new VNPClient();
        /// <summary>
        /// Thread-safe, so the client's threads can add while the test thread blocks in TryTake.
        /// </summary>
        private readonly BlockingCollection<string> _raised = new BlockingCollection<string>();

        protected DeviceTestBase()
        {
            _device = new VNPDevice(_port, "admin", "secret", _speakerFile);
            _client.OnConnectCompleted += () => _raised.Add("connected");
            // Any nonzero response code is recorded as "refused" and zero as "done".
            _client.OnCommandResponsed += (commandID, recCode) => _raised.Add(commandID + (recCode != 0 ? " refused" : " done"));
            _client.OnDisconnected += mode => _raised.Add("disconnected " + mode);
            _client.OnEventOccurred += (evtType, alarmPort) => _raised.Add(evtType + " " + alarmPort);
        }

        public void Dispose()
        {
            // The client stops first, while the device still has the link open.
            _client.Stop();
            _device.Stop();
            File.Delete(_speakerFile);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected void Start(MediaRequestMode mode, string password = "secret")
        {
            _device.Start();
            _client.Start((int)mode, "127.0.0.1", _port, "admin", password);
            // Only a LIVE run with the right password waits here for "connected". Every other run
            // returns at once and leaves the waiting to its test.
            if (mode == MediaRequestMode.LIVE && password == "secret")
                Expect("connected", 5);
        }

        /// <summary>
        /// Whether the client raises this within the time, passing over what it raises before.
        /// </summary>
        protected bool Raises(string what, int seconds)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            string raised;
            // Each TryTake waits only for the time left. For example, with 5 s allowed and 3.2 s
            // gone, it waits 1800 ms. Math.Max turns a passed deadline into 0, an immediate try,
            // instead of a negative timeout, which TryTake rejects unless it is -1. Strings that
            // don't match are dropped.
            while (_raised.TryTake(out raised, (int)Math.Max(0, (deadline - DateTime.Now).TotalMilliseconds)))
                if (raised == what)
                    return true;
            return false;
        }

        protected void Expect(string what, int seconds)
        {
            Assert.True(Raises(what, seconds), "not raised within " + seconds + " s: " + what);
        }

        protected static void WaitUntil(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, 10000));
        }

        protected void WaitForTalkGrant()
        {
            // True once any talk pair on the device has been granted a nonzero media session ID.
            WaitUntil(() => _device.GetPairGrants().Any(mediaSessionID => mediaSessionID != 0));
            // The client takes the media session ID from the grant's reply and raises no event.
            Thread.Sleep(500);
        }
    }

    public class LoginTests : DeviceTestBase
    {
        [Fact]
        public void StartRetriesUntilTheDeviceIsUpThenLogsIn()
        {
            // Start runs on a task because it does not return while the device is not listening.
            // After 3 s it is asserted still running.
            Task start = Task.Run(() => _client.Start((int)MediaRequestMode.LIVE, "127.0.0.1", _port, "admin", "secret"));
            Thread.Sleep(3000);
            Assert.False(start.IsCompleted);
            _device.Start();
            Expect("connected", 10);
            Assert.Equal(1, _device.SessionCount);
        }

        [Fact]
        public void AWrongPasswordIsRefusedThenEndsTheRun()
        {
            Start(MediaRequestMode.LIVE, "wrong");
            Expect("CMD_LOGIN refused", 5);
            // A refused login ends the run with mode 1, and the device holds no session, since it
            // registers one only on a good login.
            Expect("disconnected 1", 10);
            Assert.Equal(0, _device.SessionCount);
        }

        [Fact]
        public void StopLogsOut()
        {
            Start(MediaRequestMode.LIVE);
            _client.Stop();
            // The logout sent by Stop makes the device drop the session.
            WaitUntil(() => _device.SessionCount == 0);
        }
    }

    public class TalkTests : DeviceTestBase
    {
        [Fact]
        public void TalkModeSendsPacketsToTheSpeakerInOrder()
        {
            Start(MediaRequestMode.TALK);
            WaitForTalkGrant();
            byte[][] aabytPackets = { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 }, new byte[] { 6, 7, 8, 9 } };
            foreach (byte[] abytPacket in aabytPackets)
                _client.SendTalkPacket(abytPacket);
            // The packets total 3 + 2 + 4 = 9 bytes. Once the file has all 9, their order in it is
            // checked.
            WaitUntil(() => new FileInfo(_speakerFile).Length == 9);
            Assert.Equal(aabytPackets.SelectMany(abytPacket => abytPacket), File.ReadAllBytes(_speakerFile));
        }

        [Fact]
        public void ATalkSessionCreatedInALiveRunTalksUntilReleased()
        {
            Start(MediaRequestMode.LIVE);
            _client.CreateTalkSession();
            WaitForTalkGrant();
            _client.SendTalkPacket(new byte[] { 1, 2, 3 });
            _client.ReleaseTalkSession();
            // The device forgets a pair when its talk connection closes, so no grants remain once
            // release has closed it.
            WaitUntil(() => _device.GetPairGrants().Length == 0);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(_speakerFile));
        }
    }

    public class MediaRequestTests : DeviceTestBase
    {
        [Fact]
        public void BothOverloadsCarryTheirFieldsAndTheirGrantsKeepTheRun()
        {
            Start(MediaRequestMode.LIVE);
            _client.SetProfileID(7);
            _client.MediaRequest((int)MediaRequestMode.LIVE, 3);
            WaitUntil(() => _device.LastMediaRequest != null);
            // Body bytes 1 and 2 carry the mode and the pair ID, and bytes 4 to 7 the profile ID
            // set before the request.
            Assert.Equal(new byte[] { (byte)MediaRequestMode.LIVE, 3 }, _device.LastMediaRequest[1..3]);
            Assert.Equal(7, BitConverter.ToInt32(_device.LastMediaRequest, 4));

            byte[] abytStarttime = { 1, 2, 3, 4, 5, 6, 7, 8 }, abytEndtime = { 9, 10, 11, 12, 13, 14, 15, 16 };
            _client.MediaRequest((int)MediaRequestMode.PLAYBACK, 4, abytStarttime, abytEndtime, 2);
            WaitUntil(() => _device.LastMediaRequest[1] == (byte)MediaRequestMode.PLAYBACK);
            byte[] abytBody = _device.LastMediaRequest;
            Assert.Equal(4, abytBody[2]);
            Assert.Equal(7, BitConverter.ToInt32(abytBody, 4));
            // Bytes 8 to 23 hold the two 8-byte times exactly as given.
            Assert.Equal(abytStarttime.Concat(abytEndtime), abytBody[8..24]);
            Assert.Equal(2, BitConverter.ToInt32(abytBody, 24));

            // Past the media watchdog's 30 second window.
            Assert.False(Raises("disconnected 1", 33));
        }
    }

    public class MediaRefusalTests : DeviceTestBase
    {
        [Fact]
        public void ATalkRequestWithoutItsTalkSessionIsRefusedThenEndsTheRun()
        {
            Start(MediaRequestMode.LIVE);
            // Pair 99 has no talk connection on the device, so the TALK request is refused.
            _client.MediaRequest((int)MediaRequestMode.TALK, 99);
            Expect("CMD_MEDIA_REQUEST refused", 5);
            // The drop must come after 25 s but within 10 s after that, so it falls between 25 s
            // and 35 s after the refusal.
            Assert.False(Raises("disconnected 1", 25));
            Expect("disconnected 1", 10);
        }
    }

    public class DeviceMessageTests : DeviceTestBase
    {
        [Fact]
        public void ADeviceEventReachesOnEventOccurred()
        {
            Start(MediaRequestMode.LIVE);
            _device.PushEvent((ushort)EventType.EVT_DI_ON, 3);
            Expect("EVT_DI_ON 3", 5);
        }

        [Fact]
        public void AProprietaryMessageReachesTheDeviceWithType2()
        {
            Start(MediaRequestMode.LIVE);
            _client.SendProprietaryMsgRequest();
            WaitUntil(() => _device.LastProprietaryMsgType == 2);
        }
    }

    public class DropTests : DeviceTestBase
    {
        [Fact]
        public void ADeviceThatStopsAnsweringHeartbeatsIsADrop()
        {
            Start(MediaRequestMode.LIVE);
            _device.Quiet = true;
            // With heartbeats unanswered, the drop is expected as mode 0 within 25 s.
            Expect("disconnected 0", 25);
        }

        [Theory]
        [InlineData("secret")]
        // Before the run's heartbeats have started.
        [InlineData("wrong")]
        public void TheDeviceClosingTheLinkIsADrop(string password)
        {
            Start(MediaRequestMode.LIVE, password);
            _device.Stop();
            // Both a logged-in run and a refused one report the closed link as mode 0.
            Expect("disconnected 0", 7);
        }
    }
}
