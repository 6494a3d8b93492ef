/*
 * Connects to a TCP server, runs a background loop that reads framed packets from it, and sends
 * request packets to it. ConnectAsync opens the socket and starts the read loop on the thread
 * pool, so the ServerMessage, ServerDisconnected and DownloadProgressChanged events are raised on
 * that pool thread rather than on the caller's. Each incoming frame is a one-byte mark, a
 * fixed-size marshalled header, then an optional payload whose length the header gives. The
 * isConnected and isDisposed flags are shared between the caller and the read loop: clearing
 * isConnected stops the loop and makes SendRequest fail, and Dispose sets isDisposed first so a
 * read failure it causes raises no ServerDisconnected event.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WpsCommon;

namespace WpsClient
{
    /// <summary>
    /// Carries one received frame to ServerMessage handlers.
    /// </summary>
    public class MessageArgs : EventArgs
    {
        /// <summary>
        /// Header that was read: a ResponsePacket for mark 170 or a NotifyPacket for mark 255.
        /// </summary>
        public PacketBase Message;

        /// <summary>
        /// Payload bytes, or null when the header announces no payload or reading it failed.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// For responses, true when the code is RepType.OK; for notifies it starts true; either
        /// becomes false if the payload read fails.
        /// </summary>
        public bool Success;
    }

    /// <summary>
    /// Thrown inside the read loop to mean the byte stream can no longer be trusted; the loop
    /// catches it and treats the server as gone.
    /// </summary>
    public class ClientReadException : Exception { }

    /// <summary>
    /// Progress of a long payload read, in whole percent from 0 to 100.
    /// </summary>
    public class ProgressArgs : EventArgs
    {
        public ProgressArgs(int percentage)
        {
            Percentage = percentage;
        }

        public int Percentage { get; }
    }

    /// <summary>
    /// server is like a tcp server, client is a tcp client which connect to server, server 會以自己的 ip address 當作 broadcast 訊息
    /// </summary>
    public class WpsTcpClient : IDisposable
    {
        /// <summary>
        /// Replaced on every ConnectAsync call that gets past the isConnected check, and set to
        /// null by Dispose.
        /// </summary>
        TcpClient tcpClient;
        private bool isConnected = false;
        private bool isDisposed = false;
        NetworkStream stream;
        /// <summary>
        /// Payloads longer than this many bytes take the ReadLongData path, which reports progress;
        /// SendRequest's local packetSize is a different value, the size of the request header.
        /// </summary>
        private const int packetSize = 1024 * 1;
        private const int connectTimeoutMs = 3000;
        /// <summary>
        /// Read timeout applied only while a payload is being read; the header wait stays infinite.
        /// </summary>
        private const int downloadTimeoutMs = 1000 * 6;
        private const int retryMax = 3;
        /// <summary>
        /// Counts consecutive end-of-stream reads; each valid frame resets it to zero.
        /// </summary>
        private int retryCount = 0;

        public event EventHandler ServerDisconnected;
        public event EventHandler<MessageArgs> ServerMessage;
        public event EventHandler<ProgressArgs> DownloadProgressChanged;

        /// <summary>
        /// Connect to Tcp server
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <param name="timeoutMs"></param>
        /// <returns>bool 連到 Server的結果，True為成功，False為失敗</returns>
        public async Task<bool> ConnectAsync(string address, int port, int timeoutMs = connectTimeoutMs)
        {
            // Returns true without reconnecting, even if a different address or port was passed.
            if (isConnected)
            {
                WriteLog(LOG_LEVEL.INFO, $"isConnected is aready true!");
                return true;
            }
            try
            {
                Console.WriteLine($"Connecting {address}...");
                WriteLog(LOG_LEVEL.INFO, $"Connecting to {address}:{port}...");
                tcpClient = new TcpClient();

                // A zero or negative timeout falls back to 3000 ms.
                if (timeoutMs <= 0)
                    timeoutMs = connectTimeoutMs;

                // Races the connect against a delay; the connect attempt is not cancelled, so the
                // socket is closed explicitly when the delay wins.
                var cancelTask = Task.Delay(timeoutMs);
                var connectTask = tcpClient.ConnectAsync(address, port);

                // WhenAny does not rethrow, so a failed connect shows up below as Connected being
                // false rather than as an exception caught here.
                await Task.WhenAny(connectTask, cancelTask);
                if (cancelTask.IsCompleted)
                {
                    cancelTask.Dispose();
                    Console.WriteLine($"TCP connect timeout {timeoutMs} ms.");
                    WriteLog(LOG_LEVEL.ERROR, $"TCP connect timeout {timeoutMs} ms.");
                    tcpClient.Close();

                    return false;
                }

                if (tcpClient.Connected)
                {
                    Console.WriteLine($"Connected!");
                    stream = new NetworkStream(tcpClient.Client);
                    // The read loop blocks on the mark byte until the server sends something, with
                    // no timeout.
                    stream.ReadTimeout = System.Threading.Timeout.Infinite;
                    // Must be set before StartReadLoop, which refuses to start while isConnected
                    // is false.
                    isConnected = true;
                    StartReadLoop();
                    WriteLog(LOG_LEVEL.INFO, $"Connected.");
                    return true;
                }
                WriteLog(LOG_LEVEL.INFO, $"Task complete but not connected.");
            }
            catch (SocketException e)
            {
                Console.WriteLine(e);
                WriteLog(LOG_LEVEL.ERROR, $"Connecting SocketException: {e.Message}");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                WriteLog(LOG_LEVEL.EXCEPTION, $"Connecting error: {e.Message}");
            }
            return false;
        }

        /// <summary>
        /// 開始讀取Server寄來的訊息迴圈
        /// </summary>
        /// <returns>是否有正確開始讀取迴圈，True為成功，False為失敗</returns>
        private bool StartReadLoop()
        {
            if (!isConnected)
                return false;

            // Runs ReadMessage on a pool thread and returns at once without waiting for the first
            // read.
            Task.Run(ReadMessage);
            Console.WriteLine("StartReadLoop");
            return true;
        }

        /// <summary>
        /// 讀取Server寄來的訊息
        /// </summary>
        private void ReadMessage()
        {
            // Runs until a handler below clears isConnected or Dispose does; each pass handles at
            // most one frame.
            while (isConnected)
            {
                //有可能會因為重複執行程式的關係，變成舊的client處理連線錯誤的事件，使顯示變成停住了，所以必須加以區別新舊的client
                if (!tcpClient.Connected)
                {
                    isConnected = false;
                    Console.WriteLine("Server disconnected.");
                    WriteLog(LOG_LEVEL.ERROR, $"Tcp client is disconnected.");
                    ServerDisconnected?.Invoke(null, null);
                    return;
                }

                try
                {
                    var args = new MessageArgs();

                    WriteLog(LOG_LEVEL.TRACE, $"Tcp client ReadByte()...");
                    // The mark byte picks the header type; -1 means ReadByte hit end of stream.
                    int mark = stream.ReadByte();
                    WriteLog(LOG_LEVEL.TRACE, $"Tcp client ReadByte() mark={mark}");

                    PacketBase packet;
                    int dataLength;

                    if (mark == 170)
                    {
                        // The mark byte has already been consumed, so ReadStruct reads only the
                        // remaining header bytes.
                        ResponsePacket responsePacket = ReadStruct<ResponsePacket>(stream);
                        responsePacket.Mark = 0;
                        // A header whose DataType is None has no payload, whatever its DataLength
                        // field holds.
                        dataLength = responsePacket.DataType == VerifyDataType.None ? 0 : (int)responsePacket.DataLength;

                        packet = responsePacket;
                        args.Success = responsePacket.Code == RepType.OK;

                        retryCount = 0;
                        Console.WriteLine($"Get server response message {responsePacket.ResponseCommand} #{responsePacket.RequestSerial}");
                    }
                    else if (mark == 255)
                    {
                        NotifyPacket notifyPacket = ReadStruct<NotifyPacket>(stream);
                        notifyPacket.Mark = 255;
                        dataLength = notifyPacket.DataType == VerifyDataType.None ? 0 : (int)notifyPacket.DataLength;

                        packet = notifyPacket;
                        args.Success = true;

                        retryCount = 0;
                        Console.WriteLine($"Get server noitce message {notifyPacket.Code}");
                    }
                    else if (mark == -1)
                    {
                        Console.WriteLine($"End of server data: {mark}, retry {retryCount}");
                        WriteLog(LOG_LEVEL.ERROR, $"End of server data: {mark}, retry {retryCount}");
                        retryCount++;
                        if (retryCount > retryMax)
                            throw new ClientReadException();
                        System.Threading.Thread.Sleep(50);
                        continue;
                    }
                    else
                    {
                        // An unknown mark is dropped and the next byte is read as a new mark, so
                        // the reader can skip stray bytes until it finds 170 or 255.
                        Console.WriteLine($"Unknown message mark: {mark}");
                        continue;
                    }
                    args.Message = packet;
                    if (dataLength > 0)
                    {
                        try
                        {
                            // Bounds each payload read to 6 s so a stalled transfer fails instead
                            // of blocking forever; the finally block restores the infinite wait
                            // for the next header.
                            stream.ReadTimeout = downloadTimeoutMs;
                            args.Data = ReadData(stream, dataLength);
                        }
                        catch (System.IO.EndOfStreamException)
                        {
                            args.Success = false;
                            WriteLog(LOG_LEVEL.ERROR, $"ReadMessage() EndOfStreamException reading data.");
                        }
                        catch (System.IO.IOException)
                        {
                            args.Success = false;
                            WriteLog(LOG_LEVEL.ERROR, $"ReadMessage() IOException reading data.");
                        }
                        finally
                        {
                            stream.ReadTimeout = System.Threading.Timeout.Infinite;
                        }
                    }
                    else
                        Console.WriteLine($"No data");

                    // Handlers also get frames whose payload read failed, with Success false and
                    // Data null.
                    ServerMessage?.Invoke(this, args);
                    // 資料沒讀完時，剩下的位元組已對不上封包邊界，當作斷線
                    if (dataLength > 0 && args.Data == null)
                        throw new ClientReadException();
                }
                catch (ClientReadException)
                {
                    // Raised for a short header, repeated end of stream, or a payload that could
                    // not be read in full; the loop ends here.
                    Console.WriteLine($"ClientReadException, server is gone.");
                    WriteLog(LOG_LEVEL.ERROR, $"ReadMessage() ClientReadException, server is gone. isDisposed={isDisposed}");
                    isConnected = false;
                    if (!isDisposed)
                        ServerDisconnected?.Invoke(this, null);
                    return;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex);
                    WriteLog(LOG_LEVEL.EXCEPTION, $"ReadMessage() error: {ex.Message}, isDisposed={isDisposed}");
                    // Any other error also stops the loop, through the while check, once this
                    // handler has cleared isConnected.
                    isConnected = false;
                    if (!isDisposed)
                        ServerDisconnected?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// 讀取資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="networkStream"></param>
        /// <returns></returns>
        private static T ReadStruct<T>(NetworkStream networkStream) where T : struct
        {
            // The header buffer is sized to the whole struct, mark byte included, so its field
            // offsets line up with the wire layout.
            int structSize = Marshal.SizeOf(default(T));
            byte[] bytes = new byte[structSize];
            // 標頭可能分成幾段到達，讀到滿或串流結束為止
            int readLength = 0;
            int got;
            do
            {
                // Fills from offset 1 because the mark was consumed by ReadByte; byte 0 stays
                // zero. For a 16-byte struct, 15 bytes are read into offsets 1 to 15, over as many
                // reads as needed.
                got = networkStream.Read(bytes, 1 + readLength, structSize - 1 - readLength);
                readLength += got;
            }
            while (got > 0 && readLength < structSize - 1);
            if (readLength == (structSize-1))
            {
                GCHandle gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try
                {
                    // Pins the buffer so the marshaller can read the struct straight from its
                    // memory.
                    return (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
                }
                finally
                {
                    gcHandle.Free();
                }
            }
            else
            {
                Console.WriteLine($"Only read {readLength} bytes!");
                WriteLog(LOG_LEVEL.EXCEPTION, $"ReadStruct() only read {readLength} bytes!");
                throw new ClientReadException();
            }
        }

        private byte[] ReadData(NetworkStream networkStream, int dataLength)
        {
            // Example: a 3000-byte payload goes to ReadLongData; a 1024-byte payload stays on this
            // path.
            if (dataLength > packetSize)
                return ReadLongData(networkStream, dataLength);

            byte[] buffer = new byte[dataLength];
            int toRead = dataLength;
            int index = 0;
            while (toRead > 0)
            {
                // A read may return fewer bytes than asked for, so the loop keeps going until
                // every byte has arrived.
                int readLength = networkStream.Read(buffer, index, toRead);
                if (readLength <= 0)
                    throw new System.IO.EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", toRead));
                toRead -= readLength;
                index += readLength;
            }
            return buffer;
        }

        private byte[] ReadLongData(NetworkStream networkStream, int dataLength)
        {
            Console.WriteLine($"Reading long data of {dataLength}");
            byte[] buffer = new byte[dataLength];
            int toRead = dataLength;
            int index = 0;
            while (toRead > 0)
            {
                int readLength = networkStream.Read(buffer, index, toRead);
                if (readLength <= 0)
                    throw new System.IO.EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", toRead));
                toRead -= readLength;
                index += readLength;
                // Percent of bytes received so far; for 2048 bytes with 512 in, 512 / 2048 × 100
                // gives 25.
                var readPercentage = (int)((float)index / dataLength * 100f);
                Console.WriteLine($"Read a block data of length {readLength}, {toRead} remaining. ({readPercentage}%)");
                DownloadProgressChanged?.Invoke(null, new ProgressArgs(readPercentage));
            }
            return buffer;
        }

        /// <summary>
        /// Send a packet header and data bytes to server
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="data"></param>
        /// <returns>bool 正確送出True，失敗False</returns>
        public bool SendRequest(RequestPacket packet, byte[] data)
        {
            if (!isConnected)
            {
                Console.WriteLine($"SendRequest fail because isConnected is false.");
                return false;
            }

            try
            {
                // Size of the marshalled request header; the payload bytes are placed right after
                // it in one buffer, so header and payload go out in a single Write.
                int packetSize = Marshal.SizeOf(packet);
                // Pass an empty array for no payload; a null array throws here, is caught below,
                // and the call returns false.
                byte[] reqBytes = new byte[packetSize + data.Length];
                IntPtr unmanagedPointer = Marshal.AllocHGlobal(packetSize);
                Marshal.StructureToPtr(packet, unmanagedPointer, true);
                Marshal.Copy(unmanagedPointer, reqBytes, 0, packetSize);
                Marshal.FreeHGlobal(unmanagedPointer);

                if (data.Length > 0)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        reqBytes[packetSize + i] = data[i];
                    }
                }
                stream.Write(reqBytes, 0, reqBytes.Length);
                stream.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WriteLog(LOG_LEVEL.ERROR, $"SendRequest() error: {ex.Message}");
                return false;
            }

            Console.WriteLine($"SendRequest success.");
            return true;
        }

        static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            GCHandle gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // Reads the struct starting at byte 0 of the array, unlike ReadStruct, which
                // leaves byte 0 for the mark.
                return (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                gcHandle.Free();
            }
        }

        //取消客戶端與Server连接 
        //SendRequest中使用isConnected，因此先把isconnected =false; 在停止send/read 操作
        public void Dispose()
        {
            Console.WriteLine("TCP Dispose...");
            // Set before the stream is closed so a read error this close causes is not reported as
            // a server disconnect.
            isDisposed = true;
            isConnected = false;
            stream?.Close();
            stream = null;
            tcpClient?.Close();
            tcpClient?.Dispose();
            tcpClient = null;
            Console.WriteLine("TCP Dispose... done.");
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            // Every log line from this class is tagged "Tcp".
            Logger.WriteLog("Tcp", level, log);
        }
    }
}
