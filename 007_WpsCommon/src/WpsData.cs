/*
 * Defines the JSON bodies exchanged with the device through Newtonsoft.Json, whose JsonProperty
 * names fix the wire keys. They cover requests, resource records built on ResourceBase, list
 * entries, device details, and button or excerpt notices. Verificator signs an outgoing
 * RequestPacket. ClientVerify first fills the 16-byte Verification from a keyed MD5 hash, then
 * stores an FNV-1a checksum over the whole header, so the hash step must come first.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace WpsCommon
{
    public class CheckSyncData
    {
        [JsonProperty("type")]
        public ResoueceType Type;

        [JsonProperty("count")]
        public int Count;

        /// <summary>
        /// 傳輸量（以Bytes為單位）
        /// </summary>
        [JsonProperty("total_size")]
        public int TotalSize;
    }

    /// <summary>
    /// The header of resource data, all other resource message class must inherited this type.
    /// </summary>
    public abstract class ResourceBase
    {
        [JsonProperty("type")]
        public ResoueceType DataType { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("modify_time")]
        public long ModifyTime { get; set; }
    }

    public class ExcerptData : ResourceBase
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// The key is "Content" with a capital C, unlike the lower-case keys around it, and
        /// serialization writes it exactly as given.
        /// </summary>
        [JsonProperty("Content")]
        public string Content { get; set; }

        [JsonProperty("content_language")]
        public string Language { get; set; }
    }

    public class WordData : ResourceBase
    {
        [JsonProperty("word")]
        public string Word { get; set; }

        [JsonProperty("translation")]
        public string Translation { get; set; }

        [JsonProperty("word_language")]
        public string WordLanguage { get; set; }

        [JsonProperty("translation_language")]
        public string TranslationLanguage { get; set; }

        [JsonProperty("isSentence")]
        public bool IsSentence { get; set; }
    }

    public class RecordData : ResourceBase
    {
        [JsonProperty("name")]
        public string FileName { get; set; }

        [JsonProperty("format")]
        public int FileFormat { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        [JsonProperty("Content")]
        public string Content { get; set; }

        [JsonProperty("content_file_name")]
        public string ContentFileName { get; set; }

        [JsonProperty("content_file_hash")]
        public string ContentHash { get; set; }

        /// <summary>
        /// Unlike ExcerptData, where the language is a string, the language here is a number.
        /// </summary>
        [JsonProperty("content_language")]
        public int Language { get; set; }
    }

    public class ListFileResponse : IComparable<ListFileResponse>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("modify_time")]
        public long ModifyTime { get; set; }

        [JsonProperty("file_name")]
        public string FileName { get; set; }

        [JsonProperty("has_text_content")]
        public int HasTextContnet { get; set; }

        /// <summary>
        /// Compares in reverse so List.Sort puts the newest first. With this at 200 and b at 100,
        /// 100.CompareTo(200) gives -1, so this sorts ahead. A null argument returns 1, so null
        /// sorts before every entry.
        /// </summary>
        public int CompareTo(ListFileResponse b)
        {
            if (b == null) return 1;
            return b.ModifyTime.CompareTo(ModifyTime);
        }
    }

    public class ListWordResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("modify_time")]
        public long ModifyTime { get; set; }

        [JsonProperty("word")]
        public string Word { get; set; }
    }

    public class DeviceData
    {
        [JsonProperty("sn")]
        public string SN;

        [JsonProperty("certification")]
        public string Certification;

        [JsonProperty("device_model")]
        public string Model;

        [JsonProperty("firmware_version")]
        public string FirmwareVersion;

        [JsonProperty("bluetooth_mac_address")]
        public string BluetoothMacAddress;

        public Version ParseVersion()
        {
            if (string.IsNullOrEmpty(FirmwareVersion)) return new Version();
            // Removes every capital V, so "V1.2.3" parses as 1.2.3. A value that still fails, such
            // as a lone number like "V5", gives 0.0, and so does an empty value.
            var version = FirmwareVersion.Replace("V", "");
            if (Version.TryParse(version, out Version result))
                return result;
            return new Version();
        }
    }

    public class GetResourceListRequest
    {
        [JsonProperty("type")]
        public ResoueceType Type;

        [JsonProperty("after_modify_time")]
        public long AfterModifyTime;
    }

    public class GetResourceDataRequest
    {
        [JsonProperty("type")]
        public ResoueceType Type;

        [JsonProperty("id")]
        public string Id;
    }

    public class DeleteResoueceRequest
    {
        [JsonProperty("id")]
        public string Id;
    }
    public class GetRecordRequest
    {
        [JsonProperty("id")]
        public string Id;
    }
    public class SetLanguageRequest
    {
        [JsonProperty("language")]
        public int LanguageId = 0;
    }

    public class ButtonNotice
    {
        [JsonProperty("button")]
        public WpsButton Button;
    }

    public class ExcerptNotice
    {
        [JsonProperty("content")]
        public string Content;

        [JsonProperty("content_language")]
        public string Language;
    }

    public static class Verificator
    {
        const string APP_ID = "com.sollano.wps";
        const string APP_KEY = "YOUR_APP_KEY";
        /// <summary>
        /// 32-bit FNV-1a offset basis and prime, used only by FNV_1A.
        /// </summary>
        const uint OFFSET_BASIS = 0x811C9DC5;
        const uint FNV_PRIME = 16777619;
        /// <summary>
        /// Matches both the Verification array in RequestPacket and the 16-byte MD5 digest, so the
        /// copy in ClientVerify fits exactly.
        /// </summary>
        const int VERIFICATION_LENGTH = 16;

        /// <summary>
        /// Computes an HMAC-MD5 of the input with the app key.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static byte[] MD5(string input)
        {
            // Both the message and the key are UTF-8 encoded, and the HMAC-MD5 digest is always 16
            // bytes.
            var message = System.Text.Encoding.UTF8.GetBytes(input);
            var key = System.Text.Encoding.UTF8.GetBytes(APP_KEY);
            var mac = new System.Security.Cryptography.HMACMD5(key);
            var result = mac.ComputeHash(message);
            return result;
        }

        /// <summary>
        /// Signs a request before it is sent: Verification is the HMAC-MD5 of the app id with the
        /// packet's serial, uid and timestamp, and Checksum is FNV-1a over all header bytes taken
        /// with Checksum 0. A peer recomputes both on a copy of the packet to check it.
        /// </summary>
        public static unsafe void ClientVerify(ref RequestPacket packet)
        {
            // Example: serial 5, uid 7 and timestamp 9 sign the text APP_ID followed by ":5:7:9".
            byte[] mac = MD5($"{APP_ID}:{packet.Serial}:{packet.Uid}:{packet.Timestamp}");
            for (int i = 0; i < VERIFICATION_LENGTH; i++)
                packet.Verification[i] = mac[i];

            // Zeroed before the copy so the hash covers a fixed value in the checksum slot and
            // does not depend on a checksum from an earlier call.
            packet.Checksum = 0;
            int size = sizeof(RequestPacket);
            byte[] header = new byte[size];
            // Pinning the packet lets Marshal.Copy read its raw bytes, including the Verification
            // just written.
            fixed (RequestPacket* p = &packet)
            {
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)p, header, 0, size);
            }
            packet.Checksum = FNV_1A(header, 0, size);
        }

        private static uint FNV_1A(byte[] data, int start, int length)
        {
            uint hash = OFFSET_BASIS;
            // Each byte is XORed in before the multiply, which is the FNV-1a order. The uint
            // product wraps modulo 2^32 in the default unchecked context, and a zero length
            // returns the offset basis unchanged.
            for (int i = start; i < length + start; i++)
            {
                hash = hash ^ data[i];
                hash = hash * FNV_PRIME;
            }
            return hash;
        }
    }
}
