// PenDevice: a stand-in for the handheld scanning pen, a device that is not on this machine.
// It does what WpsClient and ClientManager expect of the pen: it announces "127.0.0.1:<SN>" by UDP
// about once a second, answers the pen's TCP requests from the files in a content folder (see
// ContentFolder.cs), and sends the notices typed on its standard input.
//
// Usage: PenDevice.exe <content folder> [--port <tcp port>] [--sn <serial number>]
// Input: scan <ocr-language-id> <text>    a scanned excerpt
//        button A|B                        a button press
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WpsCommon;

namespace PenDevice
{
    internal static class Program
    {
        private const int UDP_PORT = 12345;
        private const byte RESPONSE_MARK = 170;
        private const byte NOTIFY_MARK = 255;
        private static readonly List<NetworkStream> clients = new List<NetworkStream>();
        private static ContentFolder content;
        private static string sn = "PEN0000001";
        private static uint notifySerial = 0;

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("Usage: PenDevice.exe <content folder> [--port <tcp port>] [--sn <serial number>]");
                return 1;
            }
            int port = 12345;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--sn")
                    sn = args[i + 1];
            }
            content = new ContentFolder(args[0]);

            var listener = new TcpListener(IPAddress.Loopback, port);
            // Lets a restarted stand-in take the port while the last run's connections are in TIME_WAIT.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
            new Thread(Broadcast) { IsBackground = true }.Start();
            WriteLog(LOG_LEVEL.INFO, $"Pen {sn} listening on TCP {port}, content in {Path.GetFullPath(args[0])}");

            string line;
            while ((line = Console.ReadLine()) != null)
                ReadNotice(line.Trim());
            // No more input: keep answering until the process is stopped.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Announces the pen's address and SN the way WpsUdpListener reads them. The network here is
        /// loopback only, so the message goes to the loopback address.
        /// </summary>
        private static void Broadcast()
        {
            byte[] message = Encoding.UTF8.GetBytes("127.0.0.1:" + sn);
            using (var udp = new UdpClient())
            {
                while (true)
                {
                    udp.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, UDP_PORT));
                    Thread.Sleep(1000);
                }
            }
        }

        private static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads requests (a 44-byte RequestPacket, then DataLength bytes) until the client goes away.
        /// </summary>
        private static unsafe void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            lock (clients)
                clients.Add(stream);
            WriteLog(LOG_LEVEL.INFO, $"Client connected from {client.Client.RemoteEndPoint}.");
            try
            {
                byte[] header;
                while ((header = ReadBytes(stream, sizeof(RequestPacket))) != null)
                {
                    RequestPacket request;
                    fixed (byte* p = header)
                        request = *(RequestPacket*)p;
                    byte[] data = ReadBytes(stream, (int)request.DataLength);
                    if (data == null)
                        break;
                    Answer(stream, request, data);
                }
            }
            catch (IOException)
            {
            }
            lock (clients)
                clients.Remove(stream);
            client.Close();
            WriteLog(LOG_LEVEL.INFO, "Client disconnected.");
        }

        private static void Answer(NetworkStream stream, RequestPacket request, byte[] data)
        {
            RepType code = Check(request);
            VerifyDataType type = VerifyDataType.None;
            byte[] reply = new byte[0];
            if (code == RepType.SUCCEED)
            {
                string json = Encoding.UTF8.GetString(data);
                try
                {
                    switch (request.Command)
                    {
                        case Command.HEART_BEAT:
                            reply = Json(new { battery = 100 });
                            break;
                        case Command.GET_RESOURCE_LIST:
                            var list = JsonConvert.DeserializeObject<GetResourceListRequest>(json);
                            reply = Json(content.List(list.Type, list.AfterModifyTime));
                            break;
                        case Command.GET_RESOURCE_DATA:
                            reply = Json(content.Data(JsonConvert.DeserializeObject<List<GetResourceDataRequest>>(json)));
                            break;
                        case Command.GET_RECORDINGS:
                            reply = content.Recording(JsonConvert.DeserializeObject<GetRecordRequest>(json).Id);
                            type = VerifyDataType.Binary;
                            break;
                        case Command.DELETE_RESOURCE:
                            content.Delete(JsonConvert.DeserializeObject<List<DeleteResoueceRequest>>(json).ConvertAll(x => x.Id));
                            break;
                        case Command.GET_DEVINFO:
                            reply = Json(new DeviceData { SN = sn, Model = "PenDevice", FirmwareVersion = "V2.0.30", BluetoothMacAddress = "02:00:00:00:00:01" });
                            break;
                        case Command.SET_LANGUAGE:
                            WriteLog(LOG_LEVEL.INFO, "Language set to " + JsonConvert.DeserializeObject<SetLanguageRequest>(json).LanguageId);
                            break;
                        default:
                            code = RepType.INFO_ERROR;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.ERROR, $"#{request.Serial} {request.Command}: {ex.Message}");
                    code = RepType.DATA_READ_ERROR;
                    reply = new byte[0];
                }
            }
            if (reply.Length > 0 && type == VerifyDataType.None)
                type = VerifyDataType.Json;

            var response = new ResponsePacket
            {
                Mark = RESPONSE_MARK,
                Code = code,
                DataType = type,
                ResponseCommand = request.Command,
                RequestSerial = request.Serial,
                DataLength = (uint)reply.Length
            };
            Write(stream, ToBytes(response), reply);
            WriteLog(LOG_LEVEL.INFO, $"#{request.Serial} {request.Command} -> {code}, {type} {reply.Length} bytes");
        }

        /// <summary>
        /// Signs a copy of the request as the app does and compares: the verification code first,
        /// then the checksum.
        /// </summary>
        private static unsafe RepType Check(RequestPacket request)
        {
            RequestPacket expected = request;
            Verificator.ClientVerify(ref expected);
            for (int i = 0; i < 16; i++)
            {
                if (expected.Verification[i] != request.Verification[i])
                    return RepType.INVALID_CODE_ERROR;
            }
            return expected.Checksum == request.Checksum ? RepType.SUCCEED : RepType.CHECKSUM_ERROR;
        }

        private static void ReadNotice(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 3 && parts[0] == "scan")
                Notify(NotifyType.ScanExcerption, new ExcerptNotice { Language = parts[1], Content = parts[2] });
            else if (parts.Length == 2 && parts[0] == "button" && (parts[1] == "A" || parts[1] == "B"))
                Notify(NotifyType.ButtonPress, new ButtonNotice { Button = parts[1] == "A" ? WpsButton.A : WpsButton.B });
            else if (parts.Length > 0)
                Console.WriteLine("Type: scan <ocr-language-id> <text> | button A|B");
        }

        /// <summary>
        /// Sends a notice (a 36-byte NotifyPacket, then its JSON) to every connected client.
        /// </summary>
        private static void Notify(NotifyType code, object notice)
        {
            byte[] data = Json(notice);
            var packet = new NotifyPacket
            {
                Mark = NOTIFY_MARK,
                Code = code,
                DataType = VerifyDataType.Json,
                Timestamp = (ulong)DateTimeOffset.Now.ToUnixTimeSeconds(),
                NotifySerial = ++notifySerial,
                DataLength = (uint)data.Length
            };
            lock (clients)
            {
                foreach (NetworkStream stream in clients)
                {
                    try
                    {
                        Write(stream, ToBytes(packet), data);
                    }
                    catch (IOException)
                    {
                    }
                }
                WriteLog(LOG_LEVEL.INFO, $"Notice #{packet.NotifySerial} {code} to {clients.Count} client(s): {Encoding.UTF8.GetString(data)}");
            }
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }

        private static unsafe byte[] ToBytes<T>(T packet) where T : unmanaged
        {
            byte[] bytes = new byte[sizeof(T)];
            fixed (byte* p = bytes)
                *(T*)p = packet;
            return bytes;
        }

        /// <summary>
        /// Header and data go out in one write, so a reply and a notice never interleave.
        /// </summary>
        private static void Write(NetworkStream stream, byte[] header, byte[] data)
        {
            byte[] bytes = new byte[header.Length + data.Length];
            header.CopyTo(bytes, 0);
            data.CopyTo(bytes, header.Length);
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} ({(int)level}) {log}");
        }
    }
}
