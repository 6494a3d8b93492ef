/*
 * Fixed-layout headers for the device protocol. A request carries a command plus a signature and
 * checksum that Verificator fills in. Responses and notifications carry a result or notice code,
 * the payload format and the payload length.
 */
using System;
using System.Runtime.InteropServices;

namespace WpsCommon
{
    public interface PacketBase
    {
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ResponsePacket : PacketBase
    {
        public Byte Mark;
        public RepType Code;
        public VerifyDataType DataType;
        public Command ResponseCommand;
        public UInt32 RequestSerial;
        public UInt32 DataLength;
    };

    /// <summary>
    /// With Pack = 4, Timestamp aligns to 4, giving 44 bytes with no padding. The checksum hashes
    /// all of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public unsafe struct RequestPacket
    {
        public fixed Byte Verification[16];
        public Byte Version;
        public Command Command;
        public UInt16 Reserved;
        public UInt32 Serial;
        public UInt32 Uid;
        public UInt64 Timestamp;
        public UInt32 Checksum;
        public UInt32 DataLength;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public unsafe struct NotifyPacket : PacketBase
    {
        public Byte Mark;
        public NotifyType Code;
        public VerifyDataType DataType;
        public Byte Reserved;
        public fixed Byte Verification[16];
        public UInt64 Timestamp;
        public UInt32 NotifySerial;
        public UInt32 DataLength;
    };
}
