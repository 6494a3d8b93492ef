/*
 * Carries the update request that Class_IxleTro passes to the updater: mutex name, ID, version,
 * file path and a status step. Encode serializes it to JSON, encrypts it with xxtea under a fixed
 * class key and Base64-encodes it. Decode reverses those steps, and GetFromJson reads plain JSON.
 */
using Sollano.Encrypt;
using Newtonsoft.Json;

namespace Sollano.Update
{
    public class Class_Pojo_UpdateInfo
    {
        /// <summary>
        /// These are the status steps; Class_IxleTro sets STATUS_INIT before launching the updater.
        /// </summary>
        public static int STATUS_NONE = 0;
        public static int STATUS_INIT = 1;
        public static int STATUS_INIT_OK = 2;
        public static int STATUS_CHECKUPD = 3;
        public static int STATUS_DOWNLOADING = 4;
        public static int STATUS_DOWNLOAD_OK = 5;
            
        public string MutexString = "";
        public string ID = "";
        public string Version = "";
        public string FilePath = "";
        public int Status = Class_Pojo_UpdateInfo.STATUS_NONE;

        private static string DEF_ENCODE_DECODE_KEY = "YOUR_ENCODE_DECODE_KEY";

        /// <summary>
        /// Malformed, empty or null input gives null instead of an exception.
        /// </summary>
        public static Class_Pojo_UpdateInfo GetFromJson(string jsonStr)
        {
            Class_Pojo_UpdateInfo reObj = null;
            try
            {
                 reObj = JsonConvert.DeserializeObject<Class_Pojo_UpdateInfo>(jsonStr);
            }
            catch (System.Exception)
            {
            }
            return reObj;
        }

        /// <summary>
        /// Inverse of Encode; input that is not Base64 can still throw before the try, and a
        /// wrong key or JSON failure gives null.
        /// </summary>
        public static Class_Pojo_UpdateInfo Decode(string SrcStr)
        {
            string jsonObjStr = xxtea.Decrypt_Base64(SrcStr, DEF_ENCODE_DECODE_KEY);
            Class_Pojo_UpdateInfo reObj = null;
            try
            {
                reObj = JsonConvert.DeserializeObject<Class_Pojo_UpdateInfo>(jsonObjStr);
            }
            catch (System.Exception)
            {
            }
            return reObj;
        }

        public static string Encode(Class_Pojo_UpdateInfo oneObj)
        {
            string jsonObjStr = JsonConvert.SerializeObject(oneObj, Newtonsoft.Json.Formatting.None);
            // Base64 text contains no spaces, so the result fits in a single command-line
            // argument.
            string encodeStr = xxtea.Encrypt_Base64(jsonObjStr, DEF_ENCODE_DECODE_KEY);
            return encodeStr;
        }
    }
}
