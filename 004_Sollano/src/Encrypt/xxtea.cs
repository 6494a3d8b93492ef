using System;
using System.Text;


namespace Sollano.Encrypt
{
    /// <summary>
    /// xxtea Encryption algorithm implemented class (Chinese original note)
    /// </summary>
    public class xxtea
    {

        /// <summary>
        /// Encrypted xxtea (Chinese original note)
        /// </summary>
        /// <param name="Data">Content to be encrypted:byte[]</param>
        /// <param name="Key">content secret key:byte[]</param>
        /// <returns>Encrypted string:byte[]</returns>
        private static byte[] Encrypt(byte[] Data, byte[] Key)
        {
            // Empty input is returned as is, so an empty plaintext encrypts to an empty array and
            // Base64 of it is an empty string.
            if (Data.Length == 0)
            {
                return Data;
            }
            // The plaintext length is appended as a final word so decryption can cut the zero
            // padding; the key carries no length word.
            return ToByteArray(Encrypt(ToUInt32Array(Data, true), ToUInt32Array(Key, false)), false);
        }

        /// <summary>
        /// xxteaDecryption algorithm for encrypted strings (Chinese original note)
        /// </summary>
        /// <param name="Data">Encrypted string to be encrypted:byte[]</param>
        /// <param name="Key">Decrypt key:byte[]</param>
        /// <returns>decrypted string:byte[]</returns>
        private static byte[] Decrypt(byte[] Data, byte[] Key)
        {
            if (Data.Length == 0)
            {
                return Data;
            }
            // The ciphertext has no length word of its own; the last decrypted word holds the
            // plaintext byte count and sets the output size.
            return ToByteArray(Decrypt(ToUInt32Array(Data, false), ToUInt32Array(Key, false)), true);
        }

        /// <summary>
        /// xxtea encryption algorithm (Chinese original note)
        /// </summary>
        /// <param name="v"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        private static uint[] Encrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;

            // Fewer than two words are returned unchanged, but the length word added by
            // ToUInt32Array always gives at least two for non-empty data.
            if (n < 1)
            {
                return v;
            }

            uint z, y, sum, e;
            int q, rounds;

            // Keys shorter than 16 bytes are zero-padded to four words; bytes past the fourth word
            // are never read because indexes are masked with 3.
            if (k.Length < 4)
            {
                uint[] Key = new uint[4];
                k.CopyTo(Key, 0);
                k = Key;
            }

            z = v[n];
            y = v[0];
            const uint delta = 0x9e3779b9;
            sum = 0;
            // Round count falls as the block grows: 2 words give 6 + 52 / 2 = 32 rounds, 14 words
            // give 6 + 52 / 14 = 9.
            rounds = 6 + 52 / (n + 1);

            while (rounds-- > 0)
            {
                sum += delta;
                e = sum >> 2 & 3;
                for (q = 0; q < n; q++)
                {
                    y = v[q + 1];
                    // Each word is mixed with its two neighbours; v[n] is handled after the loop
                    // so it wraps round to v[0].
                    z = v[q] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[q & 3 ^ e] ^ z));
                }
                y = v[0];
                // Here q equals n, so the key index is n & 3 ^ e, matching the index Decrypt uses
                // when it reaches q == 0 in reverse.
                z = v[n] += ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[q & 3 ^ e] ^ z));
            }
            return v;
        }

        /// <summary>
        /// xxtea Decrypt the algorithm (Chinese original note)
        /// </summary>
        /// <param name="v"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        private static uint[] Decrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;

            if (n < 1)
            {
                return v;
            }

            uint z, y, sum, e;
            int q, rounds;

            if (k.Length < 4)
            {
                uint[] Key = new uint[4];
                k.CopyTo(Key, 0);
                k = Key;
            }

            z = v[n];
            y = v[0];
            const uint delta = 0x9e3779b9;
            rounds = 6 + 52 / (n + 1);
            // The starting sum is the encryption's final sum; the multiply wraps modulo 2^32 in an
            // unchecked context, so counting down by delta reaches zero after exactly rounds
            // steps.
            sum = (uint)(rounds * delta);

            while (sum != 0)
            {
                e = sum >> 2 & 3;
                // Words are undone in reverse order with the same sum and key index, so this must
                // stay the exact mirror of Encrypt.
                for (q = n; q > 0; q--)
                {
                    z = v[q - 1];
                    y = v[q] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[q & 3 ^ e] ^ z));
                }
                z = v[n];
                y = v[0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[q & 3 ^ e] ^ z));
                sum -= delta;
            }
            return v;
        }

        /// <summary>
        /// Converting strings to 32-bit unsigned integers (Chinese original note)
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="IncludeLength"></param>
        /// <returns></returns>
        private static uint[] ToUInt32Array(byte[] Data, bool IncludeLength)
        {
            // Rounds up to whole words: 5 bytes give 2 words, 8 bytes give 2 words.
            int n = ((Data.Length & 3) == 0) ? (Data.Length >> 2) : ((Data.Length >> 2) + 1);
            uint[] Result;

            if (IncludeLength)
            {
                Result = new uint[n + 1];
                Result[n] = (uint)Data.Length;
            }
            else
            {
                Result = new uint[n];
            }

            n = Data.Length;

            for (int i = 0; i < n; ++i)
            {
                // Little-endian packing: byte i goes to word i / 4 at bit offset 8 * (i % 4);
                // missing tail bytes stay zero.
                Result[i >> 2] |= (uint)Data[i] << ((i & 3) << 3);
            }

            return Result;
        }

        /// <summary>
        /// Converts a 32-bit unsigned integer array to a string (Chinese original note)
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="IncludeLength"></param>
        /// <returns></returns>
        private static byte[] ToByteArray(uint[] Data, bool IncludeLength)
        {
            int n;

            if (IncludeLength)
            {
                // With a wrong key or damaged data this length word is arbitrary; one that does
                // not fit the words before it gives an empty result, as an empty key does.
                n = (int)Data[Data.Length - 1];
                if (n < 0 || n > (Data.Length - 1) << 2)
                {
                    return new byte[0];
                }
            }
            else
            {
                n = Data.Length << 2;
            }

            byte[] Result = new byte[n];

            for (int i = 0; i < n; ++i)
            {
                // The byte count must not exceed four times the word count minus the length word,
                // or this indexing runs past Data.
                Result[i] = (byte)(Data[i >> 2] >> ((i & 3) << 3));
            }

            return Result;
        }

        /// <summary>
        /// xxtea Base64 encryption algorithm encrypted string (Chinese original note)
        /// </summary>
        /// <param name="Target">Encrypted string:string</param>
        /// <param name="Key">Key string:string</param>
        /// <returns>encrypted string:string</returns>
        public static string Encrypt_Base64(string Target, string Key)
        {
            // An empty key gives an empty result instead of ciphertext.
            if (Key.Length == 0)
            {
                return "";
            }
            else
            {
                Encoding Code = Encoding.UTF8;
                byte[] Data = Encrypt(Code.GetBytes(Target), Code.GetBytes(Key));
                return Convert.ToBase64String(Data);
            }
        }

        /// <summary>
        /// xxtea Base64 encryption algorithm for decrypting a string (Chinese original note)
        /// </summary>
        /// <param name="Target">Decrypted string:string</param>
        /// <param name="Key">Key string:string</param>
        /// <returns>Decrypted String:string</returns>
        public static string Decrypt_Base64(string Target, string Key)
        {
            if (Key.Length == 0)
            {
                return "";
            }
            else
            {
                Encoding Code = Encoding.UTF8;
                // Throws FormatException if Target is not valid Base64.
                return Code.GetString(Decrypt(Convert.FromBase64String(Target), Code.GetBytes(Key)));
            }
        }


        /// <summary>
        /// xxtea Hex encryption algorithm encrypted string (Chinese original note)
        /// </summary>
        /// <param name="Target">Encrypted string:string</param>
        /// <param name="Key">Key string:string</param>
        /// <returns>encrypted string:string</returns>
        public static string Encrypt_Hex(string Target, string Key)
        {
            if (Key.Length == 0)
            {
                return "";
            }
            else
            {
                Encoding Code = Encoding.UTF8;
                byte[] Data = Encrypt(Code.GetBytes(Target), Code.GetBytes(Key));
                return ByteArrayToHex(Data);
            }
        }

        /// <summary>
        /// xxteaHex encryption algorithm for decrypting the decrypted string (Chinese original note)
        /// </summary>
        /// <param name="Target">Decrypted string:string</param>
        /// <param name="Key">Key string:string</param>
        /// <returns>Decrypted String:string</returns>
        public static string Decrypt_Hex(string Target, string Key)
        {
            string result = "";
            if (Key.Length == 0)
            {
                return "";
            }
            else
            {
                Encoding Code = Encoding.UTF8;
                byte[] hexBs = StringToHexBytes(Target);
                // Malformed hex gives null and the result stays empty instead of throwing.
                if (hexBs != null)
                {
                    result = Code.GetString(Decrypt(hexBs, Code.GetBytes(Key)));
                }
                return result;
            }
        }

        private static string ByteArrayToHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Convert 16 base string to string (Chinese original note)
        /// </summary>
        /// <param name="hexString">16 string:string</param>
        /// <returns>string:string</returns>
        public static string HexToString(string hexString)
        {
            string result;
            try
            {
                // An odd final hex digit is dropped because the length is halved with integer
                // division.
                byte[] buff = new byte[hexString.Length / 2];
                for (int i = 0; i < buff.Length; i++)
                {
                    // Any invalid pair makes the whole result empty rather than partly decoded.
                    buff[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);//Convert.ToByte()Method converted to an unsigned byte type,StringThe incoming value is the base16 digit
                }
                result = Encoding.UTF8.GetString(buff);
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Convert 16 base string to byte[] (Chinese original note)
        /// </summary>
        /// <param name="hexString">16 base string:string</param>
        /// <returns>byte[]</returns>
        public static byte[] StringToHexBytes(string hexString)
        {
            byte[] buff = null;
            try
            {
                // An odd-length string loses its final hex digit.
                buff = new byte[hexString.Length / 2];
                for (int i = 0; i < buff.Length; i++)
                {
                    buff[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);//Convert.ToByte()Method converted to an unsigned byte type,StringThe incoming value is the base16 digit
                }
                return buff;
            }
            catch (Exception)
            {
                buff = null;
            }
            return null;
        }
    }
}
