/*
 * Tests for WpsCommon: the Logger's level filter and its dated log files, version parsing from
 * firmware strings, the newest-first order of file listings, the marshalled sizes of the packet
 * structs, and how Verificator signs a request packet. The Logger tests change static level state,
 * so each one sets the level it needs before it asserts anything. Sign builds one heartbeat packet
 * from three inputs and copies out its checksum and 16 verification bytes, and the signing test
 * compares those outputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using WpsCommon;
using Xunit;

namespace WpsGo.Tests
{
    /// <summary>
    /// The logger level is static, so this collection stops xUnit from running these tests in
    /// parallel with each other.
    /// </summary>
    [Collection("Logger")]
    public class LoggerTests
    {
        [Fact]
        public void WriteLog_WritesDatedFile_AndDropsLevelsAboveTheSetOne()
        {
            // At LL_SUB_FUNC the test expects a WARNING line to be written and a TRACE line to be
            // dropped.
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_SUB_FUNC));
            string kept = Guid.NewGuid().ToString();
            string dropped = Guid.NewGuid().ToString();

            Logger.WriteLog("UnitTest.txt", LOG_LEVEL.WARNING, kept);
            Logger.WriteLog("UnitTest.txt", LOG_LEVEL.TRACE, dropped);

            // The file path is GetLogPath(), then the base name, then today's date as yyyyMMdd,
            // then ".txt"; the invariant culture keeps the date digits fixed.
            string date = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            string text = File.ReadAllText(Logger.GetLogPath() + "UnitTest" + date + ".txt");
            Assert.Contains(kept, text);
            Assert.DoesNotContain(dropped, text);
        }

        [Fact]
        public void WriteLevel_RefusesOutOfRange_AndGetLogLevelNowFollowsIt()
        {
            Assert.True(Logger.WriteLevel(LOG_LEVEL.LL_TRACE_LOG));
            Assert.Equal(LOG_LEVEL.LL_TRACE_LOG, Logger.GetLogLevelNow());
            Assert.Equal(LOG_LEVEL.LL_TRACE_LOG, Logger.GetLogLevel());

            // Both 0 and 5 are refused, and the level stays LL_TRACE_LOG.
            Assert.False(Logger.WriteLevel((LOG_LEVEL)0));
            Assert.False(Logger.WriteLevel((LOG_LEVEL)5));
            Assert.Equal(LOG_LEVEL.LL_TRACE_LOG, Logger.GetLogLevelNow());

            // The call with no argument resets the level to LL_SUB_FUNC.
            Assert.True(Logger.WriteLevel());
            Assert.Equal(LOG_LEVEL.LL_SUB_FUNC, Logger.GetLogLevelNow());
        }
    }

    public class WpsDataTests
    {
        [Theory]
        [InlineData("V1.2.3", "1.2.3")]
        [InlineData("", "0.0")]
        [InlineData("junk", "0.0")]
        public void ParseVersion_ReadsFirmwareOrGivesEmptyVersion(string firmware, string expected)
        {
            // "V1.2.3" gives 1.2.3, and an empty or unparsable string gives 0.0.
            Assert.Equal(Version.Parse(expected), new DeviceData { FirmwareVersion = firmware }.ParseVersion());
        }

        [Fact]
        public void ListFileResponse_SortsNewestFirst()
        {
            var list = new List<ListFileResponse>
            {
                new ListFileResponse { Id = "old", ModifyTime = 10 },
                new ListFileResponse { Id = "new", ModifyTime = 30 },
                new ListFileResponse { Id = "mid", ModifyTime = 20 },
            };
            list.Sort();
            Assert.Equal(new[] { "new", "mid", "old" }, list.ConvertAll(x => x.Id));
            // Any item compares as greater than null.
            Assert.Equal(1, list[0].CompareTo(null));
        }

        [Fact]
        public void PacketStructs_HaveTheirWireSizes()
        {
            // These sizes pin the marshalled layout, so changing a field type or the packing
            // breaks these asserts.
            Assert.Equal(12, Marshal.SizeOf(typeof(ResponsePacket)));
            Assert.Equal(44, Marshal.SizeOf(typeof(RequestPacket)));
            Assert.Equal(36, Marshal.SizeOf(typeof(NotifyPacket)));
        }

        /// <summary>
        /// The method is unsafe because Verification is a fixed buffer that is read by index.
        /// </summary>
        private static unsafe byte[] Sign(uint serial, ulong timestamp, uint dataLength, out uint checksum)
        {
            var packet = new RequestPacket { Version = 1, Command = Command.HEART_BEAT, Serial = serial, Uid = 1234, Timestamp = timestamp, DataLength = dataLength };
            Verificator.ClientVerify(ref packet);
            checksum = packet.Checksum;
            var mac = new byte[16];
            for (int i = 0; i < 16; i++) mac[i] = packet.Verification[i];
            return mac;
        }

        [Fact]
        public void ClientVerify_IsStable_AndChangesWithSerialTimestampAndData()
        {
            byte[] first = Sign(1, 1000, 5, out uint sum1);
            byte[] again = Sign(1, 1000, 5, out uint sum2);
            Assert.Equal(first, again);
            Assert.Equal(sum1, sum2);
            Assert.Contains(first, b => b != 0);

            Assert.NotEqual(first, Sign(2, 1000, 5, out uint sumSerial));
            Assert.NotEqual(first, Sign(1, 1001, 5, out uint sumTime));
            Assert.NotEqual(sum1, sumSerial);
            Assert.NotEqual(sum1, sumTime);

            // DataLength changes the checksum but leaves the verification bytes the same: 5 and 6
            // give equal bytes and different sums.
            Assert.Equal(first, Sign(1, 1000, 6, out uint sumLength));
            Assert.NotEqual(sum1, sumLength);
        }
    }
}
