/*
 * Writes trace messages to a file with the current local time prefixed to each; the constructor
 * empties the file once, then each Write or WriteLine reopens it for appending and closes it
 * again, so no file handle stays open between calls.
 */
using System;
using System.IO;
using System.Diagnostics;
namespace lansatix.Class
{
    class MyTraceListener : TextWriterTraceListener
    {
        private TextWriter sw;
        private string logPath;

        public MyTraceListener(string s)
        {
            logPath = s;
            // Opening without append creates the file or truncates an existing one, so each
            // listener starts with an empty log.
            sw = new StreamWriter(logPath);
            sw.Close();
            sw = null;
        }

        public override void Write(string s)
        {
            if (sw == null)
            {
                sw = new StreamWriter(logPath, true);
            }
            // Ends with a comma instead of a newline, so consecutive Write calls stay on one line.
            sw.Write(string.Format("[{0}] {1},", DateTime.Now, s));
            sw.Close();
            sw = null;
        }
        public override void WriteLine(string s)
        {
            if (sw == null)
            {
                sw = new StreamWriter(logPath, true);
            }
            sw.WriteLine(string.Format("[{0}] {1}", DateTime.Now, s));
            sw.Close();
            sw = null;
        }
        /// <summary>
        /// Left empty because every write already closes its writer.
        /// </summary>
        public override void Close()
        {
        }
        ~MyTraceListener()
        {
            Close();
        }
    }
}
