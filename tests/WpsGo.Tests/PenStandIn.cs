using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace WpsGo.Tests
{
    /// <summary>
    /// Runs the pen stand-in (stubs/PenDevice) for a test: makes a temp content folder, starts the
    /// program on it (under mono when the tests run on Mono), waits until it listens, lets the test
    /// type lines to it and read what it printed, and stops it. The pen's ports are fixed, so tests
    /// that use it go in the "Pen" collection.
    /// </summary>
    public sealed class PenStandIn : IDisposable
    {
        private readonly StringBuilder output = new StringBuilder();
        private Process process;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pen-" + Guid.NewGuid().ToString("N"));

        public PenStandIn()
        {
            Directory.CreateDirectory(Folder);
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// Writes a file into the content folder, e.g. "recordings/memo.wav".
        /// </summary>
        public void AddFile(string relativePath, byte[] bytes)
        {
            string path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        public void Start(string arguments = "")
        {
            // The tests run from tests/WpsGo.Tests/bin/<Configuration>/net48; the stand-in builds to
            // the same place under stubs/PenDevice.
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            string exe = Path.Combine(root, "stubs", "PenDevice", "bin", bin.Parent.Name, bin.Name, "PenDevice.exe");
            string args = $"\"{Folder}\" {arguments}";
            bool onMono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? $"\"{exe}\" {args}" : args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            if (!WaitForOutput("listening"))
                throw new InvalidOperationException("The pen stand-in did not start: " + Output);
        }

        public bool WaitForOutput(string text, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void WriteLine(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            process?.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
