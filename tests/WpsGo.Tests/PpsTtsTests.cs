/*
 * Checks ppspttsnet_Class after Initialize. TTSToAudioFile must write a RIFF/WAVE file, reject an
 * unknown language id or an empty text or path with distinct error codes without creating a file,
 * and GetLangInfoIndex must stop working once Uninitialize has run.
 */
using System;
using System.IO;
using System.Text;
using ppspttsnet;
using Xunit;

namespace WpsGo.Tests
{
    // ppspttsnet keeps its voice table in a static list, so these run one after another.
    public class PpsTtsTests
    {
        [Fact]
        public void TTSToAudioFile_WritesEnglishWave()
        {
            var tts = new ppspttsnet_Class();
            Assert.True(tts.Initialize());
            string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            try
            {
                Assert.Equal(ppspttsnet_Class.Err_Succeed, tts.TTSToAudioFile(11, "hello world", wav));
                byte[] data = File.ReadAllBytes(wav);
                // A canonical PCM WAV header is 44 bytes, so anything longer holds some audio.
                Assert.True(data.Length > 44, "only " + data.Length + " bytes");
                Assert.Equal("RIFF", Encoding.ASCII.GetString(data, 0, 4));
                Assert.Equal("WAVE", Encoding.ASCII.GetString(data, 8, 4));
            }
            finally
            {
                File.Delete(wav);
            }
        }

        [Fact]
        public void TTSToAudioFile_RejectsUnknownLangId_AndEmptyTextOrPath()
        {
            var tts = new ppspttsnet_Class();
            tts.Initialize();
            string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");

            // Id 7 gives the out-of-range code, while id 11 is accepted in the other tests.
            Assert.Equal(ppspttsnet_Class.Err_OutOfRange_LangId, tts.TTSToAudioFile(7, "hello", wav));
            Assert.Equal(ppspttsnet_Class.Err_NullOrEmptyParameter, tts.TTSToAudioFile(11, "", wav));
            Assert.Equal(ppspttsnet_Class.Err_NullOrEmptyParameter, tts.TTSToAudioFile(11, "hello", null));
            Assert.False(File.Exists(wav));
        }

        [Fact]
        public void GetLangInfoIndex_AfterUninitialize_Throws()
        {
            var tts = new ppspttsnet_Class();
            tts.Initialize();
            Assert.Equal(5, tts.GetLangInfoIndex(11));

            tts.Uninitialize();
            // After Uninitialize the same lookup that gave 5 throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => tts.GetLangInfoIndex(11));
        }
    }
}
