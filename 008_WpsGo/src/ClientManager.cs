/*
 * Keeps one TCP session to a device, sends it JSON requests, and turns its replies and notices
 * into static events. ConnectAsync must succeed first; until then every Request method returns
 * false. Only one request is in flight at a time: a Request method waits on the isWorking flag,
 * sets it, and Send numbers and sends the packet. The flag clears when any response arrives, when
 * a send fails, on disconnect and in Stop. Client_ServerMessage routes each response by command
 * and each notice by type to a handler that parses the payload and raises the matching event. A
 * dispatcher timer sends heartbeats, and a server disconnect triggers one reconnect attempt before
 * Disconnected is raised.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using WpsClient;
using WpsCommon;

namespace WpsGo
{
    /// <summary>
    /// Carries only the reply code, for responses whose payload is not read, such as delete and
    /// language.
    /// </summary>
    internal class RespondArgs : EventArgs
    {
        public RespondArgs(RepType reply)
        {
            Reply = reply;
        }

        public RepType Reply { get; }
    }

    internal class HeartBeatArgs : EventArgs
    {
        public HeartBeatArgs(int battery, RepType reply)
        {
            Battery = battery;
            Reply = reply;
        }

        public int Battery { get; }
        public RepType Reply { get; }
    }

    internal class ListArgs : EventArgs
    {
        public ListArgs(List<ListFileResponse> resources, RepType reply)
        {
            Resources = resources;
            Reply = reply;
        }

        public List<ListFileResponse> Resources { get; }
        public RepType Reply { get; }
    }

    internal class DataArgs : EventArgs
    {
        public DataArgs(List<ResourceBase> resources, RepType reply)
        {
            Resources = resources;
            Reply = reply;
        }

        public List<ResourceBase> Resources { get; }
        public RepType Reply { get; }
    }

    /// <summary>
    /// Unlike the other argument types it uses public fields, and Data is the response payload
    /// passed on as received, without decoding.
    /// </summary>
    internal class RecordingArgs : EventArgs
    {
        public RepType Reply;
        public byte[] Data;
    }

    internal class DeviceInfoArgs : EventArgs
    {
        public DeviceInfoArgs(DeviceData data, RepType reply)
        {
            Data = data;
            Reply = reply;
        }

        public DeviceData Data { get; }
        public RepType Reply { get; }
    }

    internal class ButtonArgs : EventArgs
    {
        public ButtonArgs(WpsButton button)
        {
            Button = button;
        }

        public WpsButton Button { get; private set; }
    }

    internal class ScanArgs : EventArgs
    {
        public ScanArgs(string text, string lang)
        {
            Text = text;
            Language = lang;
        }

        public string Text { get; private set; }
        public string Language { get; private set; }
    }

    /// <summary>
    /// All state is static and shared by every caller, so the connection, the busy flag and the
    /// serial counter are process-wide.
    /// </summary>
    internal static class ClientManager
    {
        /// <summary>
        /// Interval in seconds between heartbeats after the first one, which ConnectAsync schedules
        /// one second after connecting.
        /// </summary>
        private const int HEARTBEAT_INTERVAL_S = 3;
        private const int UID = 1234;
        private const int PORT = 12345;
        /// <summary>
        /// Poll period, in milliseconds, of the busy-wait loop in each Request method.
        /// </summary>
        private const int WAIT_MS = 100;
        private static WpsTcpClient client = null;
        private static DispatcherTimer heartBeatTimer = null;
        private static bool isConnected = false;
        /// <summary>
        /// True from a send until a response arrives; it keeps heartbeats and Request methods from
        /// overlapping another request.
        /// </summary>
        private static bool isWorking = false;
        /// <summary>
        /// Set on each successful connect and cleared once a non-empty serial number has been saved
        /// to settings, so the saved id is written at most once per connection.
        /// </summary>
        private static bool isNeedUpdateSn = false;
        /// <summary>
        /// Guards ConnectAsync against a second call while the first is still awaiting the socket.
        /// </summary>
        private static bool isConnecting = false;
        /// <summary>
        /// Last serial used by Send; replies are checked against it, and Stop resets it to 0.
        /// </summary>
        private static uint serial = 0;
        private static RequestPacket? lastCommand = null;
        private static string lastAddress = null;
        private static string lastMac = null;
        private static string lastModel = null;
        private static string lastFirmware = null;
        private static string lastSN = null;

        public static bool IsConnected => isConnected;
        public static string LastModel => lastModel;
        public static string LastFwVersion => lastFirmware;
        public static string LastSN => lastSN;

        public static event EventHandler Disconnected;
        public static event EventHandler<HeartBeatArgs> HeartBeat;
        public static event EventHandler<ListArgs> ListFileRespond;
        public static event EventHandler<DataArgs> FileDataRespond;
        public static event EventHandler<DeviceInfoArgs> DeviceInfoRespond;
        public static event EventHandler<RecordingArgs> RecordRespond;
        public static event EventHandler<ProgressArgs> RecordProgressChanged;
        public static event EventHandler<RespondArgs> DeleteRespond;
        public static event EventHandler<ButtonArgs> ButtonPressed;
        public static event EventHandler<ScanArgs> TextScanned;
        public static event EventHandler<RespondArgs> LanguageSet;

        public enum Error
        {
            NoInternet,
            IpNotReach,
            Others
        }

        public static async Task<bool> ConnectAsync(string address, int timeoutMs = 3000)
        {
            WriteLog(LOG_LEVEL.DEBUG, "ConnectAsync...");

            // Avoid connecting to many times
            if (isConnecting)
            {
                WriteLog(LOG_LEVEL.DEBUG, "ConnectAsync already working, return false.");
                return false;
            }
            isConnecting = true;

            // Reset last client
            if (client != null)
            {
                WriteLog(LOG_LEVEL.DEBUG, "Try closing old clinet...");
                try
                {
                    // Handlers are removed before Dispose so events from the old client no longer
                    // reach this class, including a disconnect that would otherwise start a
                    // reconnect.
                    client.ServerDisconnected -= Client_ServerDisconnected;
                    client.ServerMessage -= Client_ServerMessage;
                    client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                    client.Dispose();
                    client = null;
                    WriteLog(LOG_LEVEL.DEBUG, "Try closing old clinet...done.");
                }
                catch(Exception e)
                {
                    WriteLog(LOG_LEVEL.WARNING, "Close old clinet error: " + e?.ToString());
                }
            }

            // Create new client
            client = new WpsTcpClient();
            // Handlers are attached before connecting so no early message or disconnect from the
            // new client is missed.
            client.ServerDisconnected += Client_ServerDisconnected;
            client.ServerMessage += Client_ServerMessage;
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            bool success = await client.ConnectAsync(address, PORT, timeoutMs);

            // Connect fail
            if (!success)
            {
                isConnecting = false;
                WriteLog(LOG_LEVEL.WARNING, "ConnectAsync... failed.");
                return false;
            }

            // Connect success, start heart beat
            const int initialInterval = 1;
            // Any timer from an earlier connection is stopped and replaced, so only one timer
            // sends heartbeats.
            heartBeatTimer?.Stop();
            heartBeatTimer = new DispatcherTimer();
            // The first heartbeat goes out one second after connecting; HeartBeatTimer_Tick then
            // widens the interval to HEARTBEAT_INTERVAL_S.
            heartBeatTimer.Interval = new TimeSpan(0, 0, 0, initialInterval);
            heartBeatTimer.Tick += HeartBeatTimer_Tick;
            heartBeatTimer.Start();
            isConnected = true;
            // Lets the first device info of this connection update the saved device id.
            isNeedUpdateSn = true;
            lastAddress = address;
            isConnecting = false;

            WriteLog(LOG_LEVEL.DEBUG, "ConnectAsync... OK");
            return true;
        }

        /// <summary>
        /// Asks for the full resource list of one type; the result arrives later through
        /// ListFileRespond, not through the return value, which only tells whether the request was
        /// sent.
        /// </summary>
        public static bool RequestAll(ResoueceType type)
        {
            if (!isConnected)
                return false;

            // Blocks the calling thread, polling every WAIT_MS, until the previous request's
            // response or a failure clears the flag.
            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            // Checked again because the link may drop while waiting, and a disconnect also clears
            // isWorking, which would end the loop.
            if (!isConnected)
                return false;

            // Set before Send; Send clears it again if the request could not be sent.
            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.GetResourceList
            };

            GetResourceListRequest data = new GetResourceListRequest
            {
                Type = type,
                AfterModifyTime = 0
            };

            // AfterModifyTime 0 is the Unix epoch, where RequestAfter sends a real cut-off time.
            string json = JsonConvert.SerializeObject(data);
            return Send(packet, Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// Like RequestAll, but lists only resources changed after the given time; the answer comes
        /// through ListFileRespond.
        /// </summary>
        public static bool RequestAfter(ResoueceType type, DateTime afterTime)
        {
            if (!isConnected)
                return false;

            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            if (!isConnected)
                return false;

            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.GetResourceList
            };

            // A DateTime of Kind Utc converts with zero offset, while Local or Unspecified use the
            // machine's local offset; a Utc value of 1970-01-01 00:00:10 gives 10.
            GetResourceListRequest data = new GetResourceListRequest
            {
                Type = type,
                AfterModifyTime = new DateTimeOffset(afterTime).ToUnixTimeSeconds()
            };

            string json = JsonConvert.SerializeObject(data);
            return Send(packet, Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// Sends the whole list as one JSON array in a single request; the decoded resources come
        /// back through FileDataRespond.
        /// </summary>
        public static bool RequestDownload(List<GetResourceDataRequest> requestData)
        {
            if (!isConnected)
                return false;

            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            if (!isConnected)
                return false;

            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.GetResourceData
            };

            string json = JsonConvert.SerializeObject(requestData);
            WriteLog(LOG_LEVEL.TRACE, "RequestDownload json: " + json);

            return Send(packet, Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// The response payload reaches RecordRespond undecoded, and transfer progress is reported
        /// separately through RecordProgressChanged.
        /// </summary>
        public static bool RequestRecording(GetRecordRequest requestData)
        {
            if (!isConnected)
                return false;

            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            if (!isConnected)
                return false;

            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.GetRecord
            };

            string json = JsonConvert.SerializeObject(requestData);
            WriteLog(LOG_LEVEL.TRACE, "RequestRecording json: " + json);

            return Send(packet, Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// The outcome is reported only as a reply code through DeleteRespond.
        /// </summary>
        public static bool RequestDelete(List<DeleteResoueceRequest> requestData)
        {
            if (!isConnected)
                return false;

            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            if (!isConnected)
                return false;

            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.DeleteResource
            };

            string json = JsonConvert.SerializeObject(requestData);
            return Send(packet, Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// The reply is parsed in DoDeviceInfoRespond, which also updates the cached model,
        /// firmware and serial number.
        /// </summary>
        public static bool RequestDeviceInfo()
        {
            if (!isConnected)
                return false;

            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            if (!isConnected)
                return false;

            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.GetDeviceData
            };

            // The payload is a single zero byte, so DataLength in the header is 1.
            return Send(packet, new byte[1]);
        }

        /// <summary>
        /// Completion is reported through LanguageSet with the reply code only.
        /// </summary>
        public static bool RequestSetLanguage(SetLanguageRequest requestData)
        {
            if (!isConnected)
                return false;

            while (isWorking)
            {
                Thread.Sleep(WAIT_MS);
            }

            if (!isConnected)
                return false;

            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.Language
            };

            string json = JsonConvert.SerializeObject(requestData);
            return Send(packet, Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// Any response, matched or not, clears isWorking, so the next queued request may go out.
        /// </summary>
        private static void Client_ServerMessage(object sender, MessageArgs e)
        {
            // Only a response ends the request in flight; a notice may arrive before it.
            if (e.Message is ResponsePacket)
            {
                isWorking = false;
                ResponsePacket packet = (ResponsePacket)e.Message;
                // A serial mismatch is only logged; the response is still dispatched below.
                if (packet.RequestSerial != serial)
                {
                    Console.WriteLine("Unmatched serail! " + packet.RequestSerial);
                    WriteLog(LOG_LEVEL.WARNING, $"Unmatched server serail {packet.RequestSerial}, I have {serial}.");
                }

                WriteLog(LOG_LEVEL.TRACE, $"Got response #{packet.RequestSerial} {packet.ResponseCommand}");

                // Routing uses the command echoed in the response, not the command stored when
                // sending.
                switch (packet.ResponseCommand)
                {
                    case Command.Heartbeat:
                        HeartBeatRespond(packet.Code, e.Data);
                        break;
                    case Command.GetResourceList:
                        DoListFileRespond(packet.Code, e.Data);
                        break;
                    case Command.GetResourceData:
                        DoFileDataRespond(packet.Code, e.Data);
                        break;
                    case Command.GetDeviceData:
                        DoDeviceInfoRespond(packet.Code, e.Data);
                        break;
                    case Command.GetRecord:
                        DoRecordingRespond(packet.Code, e.Data);
                        break;
                    case Command.DeleteResource:
                        DoDeleteRespond(packet.Code);
                        break;
                    case Command.Language:
                        DoLanguageRespond(packet.Code);
                        break;
                    default:
                        Console.WriteLine("Unknown response command: " + packet.ResponseCommand);
                        WriteLog(LOG_LEVEL.DEBUG, "Unknown response command: " + packet.ResponseCommand);
                        break;
                }
            }
            else if (e.Message is NotifyPacket)
            {
                NotifyPacket packet = (NotifyPacket)e.Message;
                WriteLog(LOG_LEVEL.TRACE, $"Got notice #{packet.NotifySerial} {packet.Code}");

                switch (packet.Code)
                {
                    case NotifyType.Button:
                        DoButtonNotify(e.Data);
                        break;
                    case NotifyType.Excerpt:
                        DoScanNotify(e.Data);
                        break;
                    // Firmware status notices are accepted and ignored without logging.
                    case NotifyType.FirmwareStatus:
                        break;
                    default:
                        Console.WriteLine("Unknown notice command: " + packet.Code);
                        WriteLog(LOG_LEVEL.DEBUG, "Unknown notice command: " + packet.Code);
                        break;
                }
            }
        }

        /// <summary>
        /// Raises HeartBeat only when the JSON has a battery key; without it, nothing is raised and
        /// no error is logged.
        /// </summary>
        private static void HeartBeatRespond(RepType reply, byte[] data)
        {
            try
            {
                string json = Encoding.UTF8.GetString(data);
                JObject jobject = JObject.Parse(json);
                if(jobject.ContainsKey("battery"))
                {
                    // The cast throws if the value is not numeric; the catch below logs it and no
                    // event is raised.
                    int battery = (int)jobject["battery"];
                    HeartBeat?.Invoke(null, new HeartBeatArgs(battery, reply));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "HeartBeatRespond error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// The list is parsed only for a Finish reply; for any other code subscribers get a null
        /// list with the code.
        /// </summary>
        private static void DoListFileRespond(RepType reply, byte[] data)
        {
            try
            {
                string json = Encoding.UTF8.GetString(data);

                List<ListFileResponse> info = null;
                if (reply == RepType.Finish)
                {
                    info = JsonConvert.DeserializeObject<List<ListFileResponse>>(json);
                }

                ListFileRespond?.Invoke(null, new ListArgs(info, reply));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoListFileRespond error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// For a non-Finish reply subscribers receive an empty list, not null.
        /// </summary>
        private static void DoFileDataRespond(RepType reply, byte[] data)
        {
            try
            {
                List<ResourceBase> info = new List<ResourceBase>();
                if(reply == RepType.Finish)
                {
                    string json = Encoding.UTF8.GetString(data);

                    JArray array = JArray.Parse(json);
                    foreach (JToken jToken in array)
                    {
                        // Entries without a type field, and types other than excerpt, word and
                        // record, are skipped, so the list can be shorter than the JSON array.
                        if (jToken["type"] == null)
                            continue;

                        ResoueceType type = jToken["type"].ToObject<ResoueceType>();
                        switch (type)
                        {
                            case ResoueceType.Excerpt:
                                ExcerptData obj0 = jToken.ToObject<ExcerptData>();
                                info.Add(obj0);
                                break;
                            case ResoueceType.Word:
                                WordData obj = jToken.ToObject<WordData>();
                                info.Add(obj);
                                break;
                            case ResoueceType.Record:
                                RecordData obj2 = jToken.ToObject<RecordData>();
                                info.Add(obj2);
                                break;
                            default:
                                break;
                        }
                    }

                }

                DataArgs args = new DataArgs(info, reply);
                FileDataRespond?.Invoke(null, args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoFileDataRespond error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Only a Finish reply is parsed; subscribers otherwise receive null data with the reply
        /// code.
        /// </summary>
        private static void DoDeviceInfoRespond(RepType reply, byte[] data)
        {
            try
            {
                string json = Encoding.UTF8.GetString(data);

                DeviceData info = null;
                if (reply == RepType.Finish)
                {
                    info = JsonConvert.DeserializeObject<DeviceData>(json);
                    // A JSON null body deserializes to null and throws here, so the catch logs it
                    // and no event is raised.
                    lastMac = info.BluetoothMacAddress;
                    lastModel = info.Model;
                    lastFirmware = info.FirmwareVersion;
                    lastSN = info.SN;

                    // Save to settings
                    if(!string.IsNullOrEmpty(lastSN) && isNeedUpdateSn)
                    {
                        // Sets the value in memory only; nothing here calls Save on the settings.
                        Properties.Settings.Default.LastDeviceId = lastSN;
                        isNeedUpdateSn = false;
                    }
                }

                DeviceInfoRespond?.Invoke(null, new DeviceInfoArgs(info, reply));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoDeviceInfoRespond error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Exceptions thrown by subscribers are caught and logged here, as in every handler below,
        /// so they do not reach the client's message loop.
        /// </summary>
        private static void DoRecordingRespond(RepType reply, byte[] data)
        {
            try
            {
                RecordRespond?.Invoke(null, new RecordingArgs() { Reply = reply, Data = data });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoRecordingRespond error: " + ex?.ToString());
            }
        }

        private static void DoDeleteRespond(RepType reply)
        {
            try
            {
                DeleteRespond?.Invoke(null, new RespondArgs(reply));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoDeleteRespond error: " + ex?.ToString());
            }
        }

        private static void DoLanguageRespond(RepType reply)
        {
            try
            {
                LanguageSet?.Invoke(null, new RespondArgs(reply));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoLanguageRespond error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Raises ButtonPressed with the button taken from the notice JSON.
        /// </summary>
        private static void DoButtonNotify(byte[] data)
        {
            try
            {
                string json = Encoding.UTF8.GetString(data);

                ButtonNotice info = JsonConvert.DeserializeObject<ButtonNotice>(json);
                ButtonPressed?.Invoke(null, new ButtonArgs(info.Button));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, "DoButtonNotify error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Decodes a scanned-text notice and adds a trailing space when the text ends in a Latin
        /// letter, so consecutive scans of Latin text do not run together.
        /// </summary>
        private static void DoScanNotify(byte[] data)
        {
            try
            {
                string json = Encoding.UTF8.GetString(data);

                ExcerptNotice info = JsonConvert.DeserializeObject<ExcerptNotice>(json);
                string lang = Translate.Languages.OcrIdToLanguageCode(info.Language, false);

                // Append a space after Latin text
                if (!string.IsNullOrEmpty(info.Content))
                {
                    // With "Hello" or "Hello." the text gets a space; with "x2" or "." (one
                    // character) it is unchanged, since the last character or the one before the
                    // symbol is not Latin.
                    if (IsLatin(info.Content.Last()))
                        info.Content += " ";
                    else if (info.Content.Length > 1 && IsSymbol(info.Content.Last()) && IsLatin(info.Content[info.Content.Length - 2]))
                        info.Content += " ";
                }

                TextScanned?.Invoke(null, new ScanArgs(info.Content, lang));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                WriteLog(LOG_LEVEL.ERROR, "DoScanNotify error: " + e?.ToString());
            }
        }

        /// <summary>
        /// A tick is skipped when a request is in flight, so heartbeats never overlap another
        /// request; it is not queued for later.
        /// </summary>
        private static void HeartBeatTimer_Tick(object sender, EventArgs e)
        {
            if (!isConnected)
                return;

            if (isWorking)
                return;

            // Widens the interval from the initial one second to HEARTBEAT_INTERVAL_S on the first
            // tick that sends.
            heartBeatTimer.Interval = new TimeSpan(0, 0, 0, HEARTBEAT_INTERVAL_S);
            isWorking = true;
            RequestPacket packet = new RequestPacket
            {
                Command = Command.Heartbeat
            };

            // The result is not checked here; Send itself clears isWorking if sending fails, so
            // the next tick can try again.
            Send(packet, new byte[1]);
        }

        private static void Client_DownloadProgressChanged(object sender, ProgressArgs e)
        {
            RecordProgressChanged?.Invoke(null, e);
        }

        /// <summary>
        /// Pausing the timer leaves the connection and isWorking unchanged.
        /// </summary>
        public static void StopHeartbeat()
        {
            heartBeatTimer?.Stop();
        }

        /// <summary>
        /// Restarts the existing timer only while connected, so a stopped manager does not resume
        /// heartbeats.
        /// </summary>
        public static void ResumeHeartBeat()
        {
            if (isConnected)
                heartBeatTimer.Start();
        }

        /// <summary>
        /// Runs as an async void event handler: it retries once with a shorter timeout, and only if
        /// that fails tears everything down and tells subscribers.
        /// </summary>
        private static async void Client_ServerDisconnected(object sender, EventArgs e)
        {
            Console.WriteLine("Retry after disconnect...");
            WriteLog(LOG_LEVEL.DEBUG, "Retry after disconnect...");
            // Stopped first so no heartbeat is sent while the connection is being rebuilt.
            StopHeartbeat();

            // Clear working state
            isConnected = false;
            isWorking = false;

            // Wait a short while
            await Task.Delay(500);

            // Try re-connect
            bool success = await ConnectAsync(lastAddress, 1500);
            if (success)
            {
                // Re-connect success, resume work
                isConnected = true;
                Console.WriteLine("Retry success.");
                WriteLog(LOG_LEVEL.DEBUG, "Retry after disconnect success.");
                return;
            }

            // Re-connect fail, do diagnostics
            WriteLog(LOG_LEVEL.DEBUG, "Retry fail, try to ping remote " + lastAddress);

            // The ping result is only logged; it does not change the outcome below.
            bool pingResult = Ping(lastAddress);

            WriteLog(LOG_LEVEL.DEBUG, "Retry fail, try to ping remote result = " + pingResult.ToString());

            // Connect fail? disconnect!
            Console.WriteLine("Retry fail.");
            WriteLog(LOG_LEVEL.DEBUG, "Retry fail.");
            // Stop removes the handlers and disposes the client before subscribers hear of the
            // disconnect.
            Stop();
            // Raised with a null sender and null arguments, so handlers must not read the
            // arguments.
            Disconnected?.Invoke(null, null);
        }

        /// <summary>
        /// Clears the state, drops the client and stops the timer; a new ConnectAsync call is
        /// needed before any request can be sent.
        /// </summary>
        public static void Stop()
        {
            Console.WriteLine("Stopping client manager...");
            WriteLog(LOG_LEVEL.DEBUG, "Stopping client manager...");

            isConnected = false;
            isWorking = false;
            lastCommand = null;
            // Numbering starts again at 1 on the next Send.
            serial = 0;

            if (client != null)
            {
                client.ServerDisconnected -= Client_ServerDisconnected;
                client.ServerMessage -= Client_ServerMessage;
                client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                client.Dispose();
                client = null;
            }

            heartBeatTimer?.Stop();
            Console.WriteLine("Stopping client manager...done.");
            WriteLog(LOG_LEVEL.DEBUG, "Stopping client manager...done.");
        }

        /// <summary>
        /// Fills the request header, counts the serial up and hands the packet with its payload to
        /// the client; the caller must already have set isWorking.
        /// </summary>
        private static bool Send(RequestPacket packet, byte[] data)
        {
            // Calculate serial
            serial++;
            // The counter wraps: after MaxValue - 1 the increment yields MaxValue, which is reset
            // to 0, so that request goes out as serial 0 and the next as 1.
            if (serial >= uint.MaxValue)
                serial = 0;

            packet.Serial = serial;
            packet.DataLength = (uint)data.Length;
            packet.Version = 1;
            packet.Uid = 1234;
            // The timestamp is Unix seconds at send time.
            packet.Timestamp = (ulong)DateTimeOffset.Now.ToUnixTimeSeconds();

            lastCommand = packet;
            // Called after every header field is set, including DataLength and Timestamp.
            Verificator.ClientVerify(ref packet);

            Console.WriteLine($"Sending request #{serial} {packet.Command}");
            WriteLog(LOG_LEVEL.TRACE, $"Sending request #{serial} {packet.Command}");

            // A request that was not sent gets no response, so it no longer holds the line.
            bool sent = client.SendRequest(packet, data);
            if (!sent)
                isWorking = false;
            return sent;
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("ClientManager", level, log);
        }

        /// <summary>
        /// Checks run in order: no internet connection gives NoInternet, an address that does not
        /// answer a ping gives IpNotReach, anything else gives Others.
        /// </summary>
        public static Error GetConnectionError(string address)
        {
            if (!NativeMethods.IsConnectedToInternet())
                return Error.NoInternet;

            if (!Ping(address))
                return Error.IpNotReach;

            return Error.Others;
        }

        /// <summary>
        /// Sends a single ping with a one-second timeout; any non-success status or exception gives
        /// false and is logged, and only a success returns early without logging.
        /// </summary>
        private static bool Ping(string address)
        {
            string logMsg;
            using Ping pinger = new Ping();
            try
            {
                PingReply reply = pinger.Send(address, 1000);
                if (reply.Status == IPStatus.Success)
                {
                    logMsg = String.Format("Ping {0} success, RTT={1}.", address, reply.RoundtripTime);
                    return true;
                }
                else
                {
                    logMsg = String.Format("Cannot ping address {0}, result={1}, RTT={2}.", address, reply.Status, reply.RoundtripTime);
                }
            }
            catch (PingException pe)
            {
                logMsg = "Cannot ping address " + address + ", PingException=" + pe.Message;
            }
            catch (Exception ex)
            {
                logMsg = "Cannot ping address " + address + ", Exception=" + ex.Message + ".";
            }

            WriteLog(LOG_LEVEL.DEBUG, logMsg);
            return false;
        }

        /// <summary>
        /// A-Z and a-z count as Latin, as does the range from Latin-1 letters through the spacing
        /// modifiers, except the listed division and multiplication signs and click letters.
        /// </summary>
        private static bool IsLatin(char c)
        {
            // https://en.wikipedia.org/wiki/List_of_Unicode_characters
            if (c >= 0x0041 && c <= 0x005A) return true;
            if (c >= 0x0061 && c <= 0x007A) return true;
            if (c >= 0x00C0 && c <= 0x02B8)
            {
                switch (c)
                {
                    case '÷':
                    case '×':
                    case 'ǃ':
                    case 'ǀ':
                    case 'ǁ':
                    case 'ǂ':
                        return false;
                    default:
                        return true;
                }
            }
            // Greek and Cyrillic letters are counted as Latin here too, so they also get the
            // trailing space in DoScanNotify.
            if (c >= 0x0386 && c <= 0x052F) return true;
            return false;
        }

        /// <summary>
        /// Only period, comma, semicolon and colon count; other punctuation such as "!" or "?"
        /// after a Latin word adds no space.
        /// </summary>
        private static bool IsSymbol(char c)
        {
            switch (c)
            {
                case '.':
                case ',':
                case ';':
                case ':':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Parses the cached firmware version; null when none has been received or it does not
        /// parse.
        /// </summary>
        public static Version GetLastFwVersion()
        {
            if (string.IsNullOrEmpty(LastFwVersion))
                return null;

            // Every "V" is removed, not only a leading one, so "V1.2.3" gives 1.2.3, while "abc"
            // fails TryParse and gives null.
            string verString = LastFwVersion.Replace("V", "");
            if (Version.TryParse(verString, out Version ver))
                return ver;

            return null;
        }
    }
}
