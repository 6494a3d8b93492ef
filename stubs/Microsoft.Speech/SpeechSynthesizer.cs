// Stand-in for the Microsoft Speech Platform 11 runtime (Microsoft.Speech.Synthesis), which no
// registry serves. It speaks through Debian's espeak-ng: a voice is "installed" when espeak-ng
// has a voice for its culture, and a machine without espeak-ng is one without the runtime
// (REGDB_E_CLASSNOTREG, as the missing COM class reports it).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        private FileStream output;
        private string voice;   // espeak-ng voice file, e.g. "gmw/en-US"

        public SpeechSynthesizer()
        {
            Run("--version", null);
        }

        /// <summary>
        /// Creates (or truncates) the file at once; Speak writes the WAV into it.
        /// </summary>
        public void SetOutputToWaveFile(string path)
        {
            SetOutputToNull();
            output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        public void SetOutputToNull()
        {
            if (output != null)
            {
                output.Dispose();
                output = null;
            }
        }

        /// <summary>
        /// Takes the culture from a name such as "... Voice (en-US, Helen)".
        /// </summary>
        public void SelectVoice(string name)
        {
            int open = name.LastIndexOf('(');
            string culture = open < 0 ? "" : name.Substring(open + 1).Split(',', ')')[0].Trim();
            voice = FindVoice(culture);
            if (voice == null)
            {
                throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", "name");
            }
        }

        public void Speak(PromptBuilder prompt)
        {
            string useVoice = voice ?? (prompt.Culture != null ? FindVoice(prompt.Culture.Name) : null);
            string wav = Path.GetTempFileName();
            try
            {
                Run((useVoice != null ? "-v " + useVoice + " " : "") + "--stdin -w \"" + wav + "\"", Encoding.UTF8.GetBytes(prompt.Text));
                byte[] data = File.ReadAllBytes(wav);
                output.Write(data, 0, data.Length);
                output.Flush();
            }
            finally
            {
                File.Delete(wav);
            }
        }

        public void Dispose()
        {
            SetOutputToNull();
        }

        /// <summary>
        /// The best espeak-ng voice for a culture such as "ja-JP", or null when it has none.
        /// </summary>
        private static string FindVoice(string culture)
        {
            string lang = culture.ToLowerInvariant();
            if (lang == "zh-hk")
            {
                lang = "yue";   // Hong Kong voices speak Cantonese; espeak-ng would pick Mandarin for "zh"
            }
            if (lang.Length == 0)
            {
                return null;   // "--voices=" alone would list every voice
            }

            // Lines after the header: Pty, Language, Age/Gender, VoiceName, File, Other Languages;
            // best match first. mbrola voices ("mb/...") need the separate mbrola program.
            string[] lines = Run("--voices=" + lang, null).Split('\n');
            for (int i = 1; i < lines.Length; ++i)
            {
                string[] cols = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length > 4 && !cols[4].StartsWith("mb/"))
                {
                    return cols[4];
                }
            }
            return null;
        }

        /// <summary>
        /// Runs espeak-ng, feeding it input on stdin when given; returns what it printed.
        /// </summary>
        private static string Run(string args, byte[] input)
        {
            var info = new ProcessStartInfo("espeak-ng", args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            Process p;
            try
            {
                p = Process.Start(info);
            }
            catch (Win32Exception e)
            {
                throw new COMException("Retrieving the COM class factory for the speech engine failed: espeak-ng cannot be started ("
                    + e.Message + "). Class not registered (Exception from HRESULT: 0x80040154 (REGDB_E_CLASSNOTREG)).", REGDB_E_CLASSNOTREG);
            }

            using (p)
            {
                if (input != null)
                {
                    p.StandardInput.BaseStream.Write(input, 0, input.Length);
                    p.StandardInput.Close();
                }
                var error = p.StandardError.ReadToEndAsync();
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException("espeak-ng " + args + " failed: " + error.Result.Trim());
                }
                return text;
            }
        }
    }
}
