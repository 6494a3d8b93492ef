/*
 * Covers pieces of the Sollano library: xxtea Base64 encryption round trips, Class_Pojo_UpdateInfo
 * Encode/Decode round trips field by field, and GetFromJson and Decode return null for malformed
 * JSON. It also checks that the memo list looks up entries by language name ignoring case, and
 * that MutexCheck lets only one creator hold a name while others can open and watch it.
 */
using System;
using Sollano.Encrypt;
using Sollano.Update;
using Xunit;

namespace WpsGo.Tests
{
    public class SollanoTests
    {
        [Fact]
        public void Xxtea_RoundTrips()
        {
            // The text includes non-ASCII characters and escaped backslashes, so the round trip
            // covers more than plain ASCII.
            string text = "{\"ID\":\"WpsGo\",\"Path\":\"C:\\\\更新\"}";
            string sealedText = xxtea.Encrypt_Base64(text, "key");
            Assert.NotEqual(text, sealedText);
            Assert.Equal(text, xxtea.Decrypt_Base64(sealedText, "key"));
        }

        [Fact]
        public void UpdateInfo_EncodeDecodeRoundTrips_AndBadJsonGivesNull()
        {
            var info = new Class_Pojo_UpdateInfo { ID = "WPSGO", Version = "1.0.0.1", FilePath = @"C:\Temp", Status = Class_Pojo_UpdateInfo.STATUS_INIT, MutexString = "key" };
            var back = Class_Pojo_UpdateInfo.Decode(Class_Pojo_UpdateInfo.Encode(info));
            Assert.Equal(info.ID, back.ID);
            Assert.Equal(info.Version, back.Version);
            Assert.Equal(info.FilePath, back.FilePath);
            Assert.Equal(info.Status, back.Status);
            Assert.Equal(info.MutexString, back.MutexString);

            Assert.Null(Class_Pojo_UpdateInfo.GetFromJson("{not json"));
            // Malformed JSON that is properly sealed still makes Decode return null instead of a
            // half-filled object.
            Assert.Null(Class_Pojo_UpdateInfo.Decode(xxtea.Encrypt_Base64("{not json", "YOUR_ENCODE_DECODE_KEY")));
        }

        [Fact]
        public void MemoList_GetByLanguage_IgnoresCase_AndGivesEmptyWithoutMatch()
        {
            var list = Class_PoJo_PPMemo_List.ToObject("{\"datas\":[{\"language\":\"English\",\"language_code\":\"en\",\"memo\":\"fixes\"}]}");
            Assert.Equal("fixes", list.GetByLanguage("ENGLISH"));
            // "en" is only the language_code, not the language, so the lookup finds nothing and
            // returns "".
            Assert.Equal("", list.GetByLanguage("en"));
        }

        [Fact]
        public void MutexCheck_AllowsOneHolder_AndOthersCanSeeIt()
        {
            // A fresh name per run keeps a mutex left by another test or run from clashing.
            string name = "WpsGoTest" + Guid.NewGuid().ToString("N");
            MutexCheck holder = MutexCheck.Create(name);
            Assert.NotNull(holder);
            // While the holder keeps the name, a second Create returns null.
            Assert.Null(MutexCheck.Create(name));

            MutexCheck watcher = MutexCheck.Open(name);
            Assert.NotNull(watcher);
            Assert.True(watcher.CheckLive());
            watcher.Close();
            holder.Close();

            Assert.Null(MutexCheck.Open("WpsGoTest" + Guid.NewGuid().ToString("N")));
        }
    }
}
