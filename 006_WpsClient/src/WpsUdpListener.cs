/*
 * Listens for UDP broadcasts in which servers announce their IPv4 address, optionally followed by
 * a colon and a serial, and collects each distinct address in ServerAddresses. ListenAsync clears
 * that list, binds the given port, and keeps receiving until a receive waits longer than the
 * timeout, a receive faults, an address is seen a second time, or Close is called. Close sets a
 * flag that ListenAsync never resets, so after Close any later ListenAsync call returns false
 * without receiving anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WpsCommon;

namespace WpsClient
{
    public class WpsUdpListener
    {
        const int DEFAULT_TIMEOUT = 10000;
        /// <summary>
        /// Filled in the order broadcasts arrive, with no duplicate addresses; it is cleared at the
        /// start of every ListenAsync call.
        /// </summary>
        public List<UdpPackage> ServerAddresses { get; } = new List<UdpPackage>();
        UdpClient udpClient;
        bool isClosed = false;

        /// <summary>
        /// 監聽Server的UDP Broadcast訊息直到逾時。此訊息會包含該Server IPv4位址
        /// </summary>
        /// <param name="timeoutMs">等待訊息多久，預設值10秒</param>
        /// <returns></returns>
        public async Task<bool> ListenAsync(int timeoutMs = 10000, int port = 12345)
        {
            var success = false;
            ServerAddresses.Clear();
            try
            {
                using (udpClient = new UdpClient(port, AddressFamily.InterNetwork))
                {
                    // The timeout applies to each receive separately, so the whole listen can last
                    // longer than timeoutMs while broadcasts keep arriving.
                    while (!isClosed)
                    {
                        var cancelTask = Task.Delay(timeoutMs);
                        var connectTask = udpClient.ReceiveAsync();

                        await Task.WhenAny(connectTask, cancelTask);
                        if (cancelTask.IsCompleted)
                        {
                            cancelTask.Dispose();

                            Console.WriteLine($"UDP listen timeout {timeoutMs} ms.");
                            WriteLog(LOG_LEVEL.ERROR, $"UDP listen timeout {timeoutMs} ms.");
                            break;
                        }
                        else if (connectTask.Status == TaskStatus.Faulted)
                        {
                            connectTask.Dispose();

                            Console.WriteLine($"UDP listen task is faulted");
                            WriteLog(LOG_LEVEL.ERROR, $"UDP listen task is faulted");
                            break;
                        }
                        UdpReceiveResult result = connectTask.Result;
                        connectTask.Dispose();
                        string data = Encoding.UTF8.GetString(result.Buffer);

                        if (string.IsNullOrEmpty(data))
                            continue;

                        int index = data.IndexOf(':');
                        string sn = null;
                        if (index > 0 && index < data.Length-1)
                        {
                            sn = data.Substring(index + 1);
                            data = data.Substring(0, index);
                        }

                        if (IPAddress.TryParse(data, out IPAddress ip))
                        {
                            Console.WriteLine($"Get UDP broadcast address: {data}, SN: {sn}");
                            WriteLog(LOG_LEVEL.INFO, $"Get UDP broadcast address: {data}, SN: {sn}");
                            // Success only means at least one broadcast held a valid address; text
                            // that does not parse is skipped without ending the loop.
                            success = true;

                            // A repeated address ends the listen, on the view that every
                            // broadcasting server has now been heard once.
                            if (ServerAddresses.Any(x => x.Address == data))
                            {
                                WriteLog(LOG_LEVEL.INFO, $"Get repeated address!");
                                break;
                            }
                            else
                                ServerAddresses.Add(new UdpPackage { Address = data, SN = sn });
                        }
                        sn = null;
                    }
                    udpClient.Close();
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine($"Get UDP SocketException: {ex}");
                WriteLog(LOG_LEVEL.ERROR, $"Get UDP SocketException: {ex}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Get UDP error: {ex}");
                WriteLog(LOG_LEVEL.EXCEPTION, $"Get UDP error: {ex}");
            }
            udpClient = null;

            Console.WriteLine($"ListenAsync result = {success}");
            if (success)
                WriteLog(LOG_LEVEL.INFO, $"ListenAsync result = {success}");
            else
                WriteLog(LOG_LEVEL.ERROR, $"ListenAsync result = {success}");
            return success;
        }

        public void Close()
        {
            // The flag alone ends the loop only at its next check; closing the socket makes a
            // pending receive finish at once.
            isClosed = true;
            udpClient?.Close();
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Udp", level, log);
        }
    }

    public class UdpPackage
    {
        public string Address { get; set; }
        public string SN;

        public override string ToString()
        {
            // Lists and log text that show this object show only the address, not the serial.
            return Address;
        }
    }
}
