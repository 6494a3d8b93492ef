/*
 * Drives WpsClient end to end against a PenStandIn process on a fixed loopback port, covering UDP
 * discovery, signed TCP requests, pen-typed notices and disconnects. It also uses a bare
 * TcpListener that writes hand-marshalled response headers in pieces, to check how the client
 * reassembles and abandons frames, and it exercises the static EventListener dispatcher. Connect
 * and WithServer subscribe to ServerMessage before connecting and queue each MessageArgs, so the
 * test thread waits for replies with a timeout instead of racing the client's callbacks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WpsClient;
using WpsCommon;
using Xunit;

namespace WpsGo.Tests
{
    /// <summary>
    /// WpsClient's discovery and TCP protocol against the pen stand-in.
    /// </summary>
    [Collection("Pen")]
    public class PenDeviceTests
    {
        /// <summary>
        /// This is both the UDP port the listener waits on and the TCP port the client dials.
        /// Because it is fixed, the class sits in the Pen collection, whose tests xUnit runs one at
        /// a time, so two pens never compete for it.
        /// </summary>
        private const int PORT = 12345;

        [Fact]
        public async Task UdpListener_FindsThePen_WithAddressAndSn()
        {
            using (var pen = new PenStandIn())
            {
                pen.Start("--sn TEST-SN-1");
                var listener = new WpsUdpListener();
                // ListenAsync gets up to 5000 ms. With one pen running, exactly one UdpPackage is
                // expected, carrying the loopback address and the SN passed with --sn.
                Assert.True(await listener.ListenAsync(5000, PORT));
                UdpPackage found = Assert.Single(listener.ServerAddresses);
                Assert.Equal("127.0.0.1", found.Address);
                Assert.Equal("TEST-SN-1", found.SN);
            }
        }

        [Fact]
        public async Task UdpListener_TimesOutToFalse_WhenNothingBroadcasts()
        {
            var listener = new WpsUdpListener();
            // No pen is started, and the Pen collection keeps the other pen tests from running
            // alongside, so 300 ms passes in silence and ends with false and an empty list.
            Assert.False(await listener.ListenAsync(300, PORT));
            Assert.Empty(listener.ServerAddresses);
        }

        [Fact]
        public void TcpClient_SendsVerifiedRequest_AndGetsTheMatchingResponseAndData()
        {
            using (var pen = new PenStandIn())
            using (var client = new WpsTcpClient())
            {
                // The file goes under excerpts in the pen's folder, and a GET_RESOURCE_LIST of
                // type Excerpt is expected to list it with the bare name note.txt as its Id.
                pen.AddFile("excerpts/note.txt", Encoding.UTF8.GetBytes("hello"));
                pen.Start();
                BlockingCollection<MessageArgs> messages = Connect(client);

                byte[] json = Json(new GetResourceListRequest { Type = ResoueceType.Excerpt });
                // The same json array sets DataLength inside Signed and is sent as the body, so
                // header and payload agree. Serial 7 comes back as RequestSerial, tying the reply
                // to this request.
                Assert.True(client.SendRequest(Signed(Command.GET_RESOURCE_LIST, 7, json), json));

                MessageArgs reply = Next(messages);
                var response = (ResponsePacket)reply.Message;
                Assert.True(reply.Success);
                Assert.Equal(Command.GET_RESOURCE_LIST, response.ResponseCommand);
                Assert.Equal(7u, response.RequestSerial);
                var list = JsonConvert.DeserializeObject<List<ListFileResponse>>(Encoding.UTF8.GetString(reply.Data));
                Assert.Equal("note.txt", Assert.Single(list).Id);
            }
        }

        [Fact]
        public void TcpClient_TamperedRequest_GetsTheErrorCodeAndNoData()
        {
            using (var pen = new PenStandIn())
            using (var client = new WpsTcpClient())
            {
                pen.Start();
                BlockingCollection<MessageArgs> messages = Connect(client);
                byte[] data = new byte[1];

                // Uid is part of the verification code; Version only of the checksum.
                RequestPacket forged = Signed(Command.HEART_BEAT, 1, data);
                // Uid is changed after ClientVerify has run, so the code it computed no longer
                // matches what the pen receives.
                forged.Uid++;
                RequestPacket corrupted = Signed(Command.HEART_BEAT, 2, data);
                corrupted.Version++;
                // Each send waits for its reply through Next before the following send, so first
                // is surely the forged packet's reply and second the corrupted one's.
                client.SendRequest(forged, data);
                MessageArgs first = Next(messages);
                client.SendRequest(corrupted, data);
                MessageArgs second = Next(messages);

                Assert.Equal(RepType.INVALID_CODE_ERROR, ((ResponsePacket)first.Message).Code);
                Assert.Equal(RepType.CHECKSUM_ERROR, ((ResponsePacket)second.Message).Code);
                Assert.False(first.Success);
                Assert.Null(first.Data);
                Assert.Null(second.Data);
            }
        }

        [Fact]
        public void TcpClient_LongRecording_ReportsProgressUpTo100()
        {
            using (var pen = new PenStandIn())
            using (var client = new WpsTcpClient())
            {
                // The 200000-byte body is filled from a seeded Random, so every run sends the same
                // bytes and the reply can be compared byte for byte.
                byte[] audio = new byte[200000];
                new Random(1).NextBytes(audio);
                pen.AddFile("recordings/memo.wav", audio);
                pen.Start();
                var progress = new List<int>();
                // The test needs at least one progress report, and the last one must be 100.
                client.DownloadProgressChanged += (s, e) => progress.Add(e.Percentage);
                BlockingCollection<MessageArgs> messages = Connect(client);

                byte[] json = Json(new GetRecordRequest { Id = "memo.wav" });
                client.SendRequest(Signed(Command.GET_RECORDINGS, 1, json), json);
                MessageArgs reply = Next(messages);

                Assert.Equal(VerifyDataType.Binary, ((ResponsePacket)reply.Message).DataType);
                Assert.Equal(audio, reply.Data);
                Assert.NotEmpty(progress);
                Assert.Equal(100, progress.Last());
            }
        }

        [Fact]
        public void TcpClient_ScanTypedOnThePen_ArrivesAsNotifyPacket()
        {
            using (var pen = new PenStandIn())
            using (var client = new WpsTcpClient())
            {
                pen.Start();
                BlockingCollection<MessageArgs> messages = Connect(client);
                // Waits until the pen prints that the client connected, so the scan line typed
                // next has a connection to go out on.
                Assert.True(pen.WaitForOutput("Client connected"));

                // The word after scan becomes Language and the rest of the line becomes Content,
                // so this gives Language "3" and Content "hello world". It arrives unasked as a
                // ScanExcerption NotifyPacket.
                pen.WriteLine("scan 3 hello world");
                MessageArgs notice = Next(messages);

                Assert.Equal(NotifyType.ScanExcerption, ((NotifyPacket)notice.Message).Code);
                var excerpt = JsonConvert.DeserializeObject<ExcerptNotice>(Encoding.UTF8.GetString(notice.Data));
                Assert.Equal("hello world", excerpt.Content);
                Assert.Equal("3", excerpt.Language);
            }
        }

        [Fact]
        public void TcpClient_PenGoingAway_RaisesServerDisconnected()
        {
            using (var pen = new PenStandIn())
            using (var client = new WpsTcpClient())
            {
                pen.Start();
                var gone = new ManualResetEventSlim();
                client.ServerDisconnected += (s, e) => gone.Set();
                Connect(client);

                // Kills the pen process, after which the client must notice the closed connection
                // by itself and raise ServerDisconnected within 5 s.
                pen.Stop();

                Assert.True(gone.Wait(5000));
            }
        }

        private static BlockingCollection<MessageArgs> Connect(WpsTcpClient client)
        {
            // The handler is attached before ConnectAsync, so a message arriving right after
            // connecting is still queued.
            var messages = new BlockingCollection<MessageArgs>();
            client.ServerMessage += (s, e) => messages.Add(e);
            Assert.True(client.ConnectAsync("127.0.0.1", PORT).Result);
            return messages;
        }

        private static MessageArgs Next(BlockingCollection<MessageArgs> messages)
        {
            // Waits at most 5000 ms and fails with a message rather than letting a silent pen hang
            // the test.
            Assert.True(messages.TryTake(out MessageArgs message, 5000), "no message from the pen");
            return message;
        }

        /// <summary>
        /// A request signed as ClientManager.Send signs it.
        /// </summary>
        private static RequestPacket Signed(Command command, uint serial, byte[] data)
        {
            // Every field is set before ClientVerify runs, because a later change breaks the
            // signature, as the tamper test shows.
            var packet = new RequestPacket
            {
                Command = command,
                Serial = serial,
                DataLength = (uint)data.Length,
                Version = 1,
                Uid = 1234,
                Timestamp = (ulong)DateTimeOffset.Now.ToUnixTimeSeconds()
            };
            // ClientVerify takes the packet by ref and that same variable is returned, so what it
            // fills in goes out with the request.
            Verificator.ClientVerify(ref packet);
            return packet;
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }
    }

    /// <summary>
    /// WpsTcpClient's reading of frames that a plain loopback server sends in pieces.
    /// </summary>
    public class TcpClientReadTests
    {
        [Fact]
        public void TcpClient_HeaderSplitAcrossSegments_IsReadWhole()
        {
            WithServer((peer, messages, gone) =>
            {
                byte[] header = Header(3, 0);
                // The header is sent as 5 bytes, then a 200 ms pause, then the rest, so a first
                // read ends mid-header. The client must wait for the remainder, yield one reply
                // with serial 3, and stay connected.
                peer.Write(header, 0, 5);
                Thread.Sleep(200);
                peer.Write(header, 5, header.Length - 5);

                Assert.True(messages.TryTake(out MessageArgs reply, 10000), "no message");
                Assert.Equal(3u, ((ResponsePacket)reply.Message).RequestSerial);
                Assert.False(gone.IsSet);
            });
        }

        [Fact]
        public void TcpClient_PayloadTimesOut_DropsTheConnection_InsteadOfReadingItsRestAsFrames()
        {
            WithServer((peer, messages, gone) =>
            {
                // 4 bytes of data promised, 1 sent; what comes after the 6 s timeout looks like a frame.
                byte[] header = Header(1, 4);
                // The header promises 4 data bytes but only 1 follows, so the payload read cannot
                // complete.
                peer.Write(header, 0, header.Length);
                peer.WriteByte(1);

                Assert.True(messages.TryTake(out MessageArgs failed, 30000), "no message");
                Assert.False(failed.Success);
                byte[] rest = Header(2, 0);
                // This is a complete header with serial 2. Had the client kept reading this
                // stream, it would take these bytes as a new frame and report a second message.
                peer.Write(rest, 0, rest.Length);

                Assert.True(gone.Wait(2000));
                Assert.False(messages.TryTake(out _, 500));
            });
        }

        private static void WithServer(Action<NetworkStream, BlockingCollection<MessageArgs>, ManualResetEventSlim> run)
        {
            // Port 0 lets the OS pick a free port, so these tests need neither the fixed pen port
            // nor the Pen collection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new WpsTcpClient())
                {
                    var messages = new BlockingCollection<MessageArgs>();
                    var gone = new ManualResetEventSlim();
                    client.ServerMessage += (s, e) => messages.Add(e);
                    client.ServerDisconnected += (s, e) => gone.Set();
                    Assert.True(client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port).Result);
                    using (TcpClient peer = listener.AcceptTcpClient())
                    {
                        // Sends each Write at once rather than coalescing them, which the
                        // split-header test relies on.
                        peer.NoDelay = true;
                        run(peer.GetStream(), messages, gone);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        private static byte[] Header(uint serial, uint dataLength)
        {
            var packet = new ResponsePacket
            {
                Mark = 170,
                Code = RepType.SUCCEED,
                DataType = dataLength > 0 ? VerifyDataType.Binary : VerifyDataType.None,
                ResponseCommand = Command.HEART_BEAT,
                RequestSerial = serial,
                DataLength = dataLength
            };
            byte[] bytes = new byte[Marshal.SizeOf(packet)];
            // Pins the array so its address stays put while StructureToPtr copies the packet in.
            // The false argument is used because the new buffer holds nothing to free.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(packet, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }
    }

    public class EventListenerTests
    {
        [Fact]
        public void Trigger_ReachesListenersOfThePacketTypeOnly_UntilRemoved()
        {
            int notices = 0;
            int responses = 0;
            EventListener.GameEventListener<NotifyPacket> onNotice = p => notices++;
            EventListener.GameEventListener<ResponsePacket> onResponse = p => responses++;
            EventListener.AddListener(onNotice);
            EventListener.AddListener(onResponse);

            EventListener.Trigger(new NotifyPacket());
            Assert.Equal(1, notices);
            Assert.Equal(0, responses);

            // After onNotice is removed, a NotifyPacket changes nothing, while a ResponsePacket
            // reaches onResponse, leaving both counts at 1.
            EventListener.RemoveListener(onNotice);
            EventListener.Trigger(new NotifyPacket());
            EventListener.Trigger(new ResponsePacket());
            Assert.Equal(1, notices);
            Assert.Equal(1, responses);
            // EventListener is static, so the last listener is removed to keep it from counting
            // packets triggered by other tests.
            EventListener.RemoveListener(onResponse);
        }
    }
}
