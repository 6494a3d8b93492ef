/*
 * Defines the one-byte codes of the device protocol: command opcodes, response results,
 * notification kinds and payload formats, plus the resource kinds and button values used in the
 * JSON bodies. Most of the enums add alias names that share the same numbers, so code should
 * compare values rather than names.
 */
using System;

namespace WpsCommon
{
    public enum Command : Byte
    {
        HEART_BEAT = 0x10,
        GET_RESOURCE_LIST = 0x11,
        GET_RESOURCE_DATA = 0x12,
        DELETE_RESOURCE = 0x13,
        GET_RECORDINGS = 0x20,
        GET_DEVINFO = 0x1D,
        SET_LANGUAGE = 0x14,

        // Names the callers use for the same codes.
        Heartbeat = HEART_BEAT,
        GetResourceList = GET_RESOURCE_LIST,
        GetResourceData = GET_RESOURCE_DATA,
        DeleteResource = DELETE_RESOURCE,
        GetRecord = GET_RECORDINGS,
        GetDeviceData = GET_DEVINFO,
        Language = SET_LANGUAGE
    }

    public enum ResoueceType : int
    {
        Excerpt = 0x0,
        Vocabulary = 0x1,
        Record = 0x2,

        Document = Excerpt,
        Word = Vocabulary,
        Recording = Record
    }

    public enum NotifyType : Byte
    {
        Update = 0x00,
        ScanExcerption = 0x01,
        ButtonPress = 0x02,

        Button = ButtonPress,
        Excerpt = ScanExcerption,
        FirmwareStatus = Update
    }

    /// <summary>
    /// Every alias here equals SUCCEED (0), so 0 is the only success value and each non-zero value
    /// names a kind of failure.
    /// </summary>
    public enum RepType : Byte
    {
        SUCCEED = 0x00,
        VERSION_ERROR = 0x01,
        INFO_ERROR = 0x02,
        INVALID_CODE_ERROR = 0x03,
        CHECKSUM_ERROR = 0x04,
        DATATYPE_ERROR = 0x05,
        DATA_READ_ERROR = 0x06,

        OK = SUCCEED,
        Finish = SUCCEED,
        Success = SUCCEED
    }

    public enum VerifyDataType : Byte
    {
        None = 0x0,
        Json = 0x1,
        Binary = 0x2,
        String = 0x3
    }

    public enum WpsButton
    {
        A = 1,
        B = 0
    }
}
