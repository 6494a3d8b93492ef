// Stand-in for the Microsoft Speech Platform 11 runtime (Microsoft.Speech.Synthesis), which no
// registry serves: the prompt that SpeechSynthesizer.Speak reads, with only what ppspttsnet sets.
using System.Globalization;
using System.Text;

namespace Microsoft.Speech.Synthesis
{
    public class PromptBuilder
    {
        private readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// Language the text is read in when no voice was selected.
        /// </summary>
        public CultureInfo Culture { get; set; }

        public string Id { get; set; }

        internal string Text
        {
            get { return text.ToString(); }
        }

        public void AppendText(string textToSpeak)
        {
            if (text.Length > 0)
            {
                text.Append(' ');
            }
            text.Append(textToSpeak);
        }
    }
}
