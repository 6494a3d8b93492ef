using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Sollano.Update;
using Xunit;

namespace WpsGo.Tests
{
    /// <summary>
    /// Update checks through Class_IxleTro as SollanoUpdate drives it, against the ConsolePPUpdate
    /// stand-in copied with its own .config into a temp folder, and a temp server folder.
    /// Mono runs the managed exe itself from Process.Start; the INI and installer paths that
    /// Class_IxleTro builds with a backslash need MONO_IOMAP=all.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private const string ID = "WPSGO1";
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "WpsGoUpd" + Guid.NewGuid().ToString("N"));
        private readonly string m_Server;
        private int m_Events;
        private int m_Code = -1;
        private readonly ManualResetEventSlim m_Returned = new ManualResetEventSlim(false);

        public UpdaterTests()
        {
            m_Server = Path.Combine(m_Root, "server");
            string exeFolder = Path.Combine(m_Root, "AutoUpdate");
            Directory.CreateDirectory(exeFolder);
            foreach (string name in new[] { "ConsolePPUpdate.exe", "Sollano.dll", "Newtonsoft.Json.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(exeFolder, name));
            File.WriteAllText(Path.Combine(exeFolder, "ConsolePPUpdate.exe.config"),
                "<configuration><appSettings><add key=\"UpdateServerFolder\" value=\"" + m_Server + "\"/></appSettings></configuration>");
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Root, true); } catch (Exception) { }
        }

        private Class_IxleTro NewCheck(string version)
        {
            var check = new Class_IxleTro();
            check.m_ID = ID;
            check.m_Version = version;
            // SollanoUpdate writes AutoUpdate\ConsolePPUpdate.exe; under Mono a backslash there makes the
            // child's base folder the one above, where its dlls are not, so the path is built natively.
            check.m_ConsolePPUpdateExe = Path.Combine(m_Root, "AutoUpdate", "ConsolePPUpdate.exe");
            check.m_FilePath = Path.Combine(m_Root, "download");
            check.ProcessReturnEvent += (sender, code) => { m_Code = code; Interlocked.Increment(ref m_Events); m_Returned.Set(); };
            return check;
        }

        private int RunCheck(Class_IxleTro check)
        {
            Assert.Equal(1, check.Start(check.m_ID + "_" + check.m_Version + Guid.NewGuid().ToString("N")));
            Assert.True(m_Returned.Wait(30000));
            return m_Code;
        }

        private string AddVersion(string version, string installer)
        {
            string folder = Path.Combine(m_Server, ID, version);
            Directory.CreateDirectory(folder);
            string setup = Path.Combine(folder, "setup.exe");
            if (installer != null)
                File.WriteAllText(setup, installer);
            else
                Process.Start("mkfifo", "\"" + setup + "\"").WaitForExit();
            return setup;
        }

        /// <summary>Lets the stand-in's copy of a FIFO installer finish; a stand-in that never opens it ends anyway.</summary>
        private static void FinishDownload(string fifo)
        {
            Task.Run(() => File.WriteAllText(fifo, "installer")).Wait(10000);
        }

        [Fact]
        public void NoNewerVersion_Reports2()
        {
            AddVersion("1022", "same version");
            Assert.Equal(Class_IxleTro.DEFINE_RETCODE_OK_NOUPDATE, RunCheck(NewCheck("1022")));
        }

        [Fact]
        public void NewerVersion_Reports10_WithInstallerNamedForTheNewVersion()
        {
            AddVersion("1100", "new installer");
            Class_IxleTro check = NewCheck("1022");
            Assert.Equal(Class_IxleTro.DEFINE_RETCODE_OK_DOWNLOAD_OK, RunCheck(check));

            // GetUpdateFileName reads the version from the INI through kernel32, which is not here:
            // the same path is built from the new version instead.
            Assert.True(File.Exists(check.GetIniFileName()));
            Assert.Equal("new installer", File.ReadAllText(check.m_FilePath + @"\" + check.m_ID + "_1100.exe"));
        }

        [Fact]
        public void NoServerFolder_Reports102()
        {
            Assert.Equal(Class_IxleTro.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR, RunCheck(NewCheck("1022")));
        }

        [Fact]
        public void WhileOneCheckRuns_SecondWithSameKeyCannotTakeMutex_Reports100()
        {
            string fifo = AddVersion("1100", null);
            var first = new Class_IxleTro { m_ID = ID, m_Version = "1022", m_FilePath = Path.Combine(m_Root, "download") };
            first.m_ConsolePPUpdateExe = NewCheck("1022").m_ConsolePPUpdateExe;
            string key = "WPSGO1_1022" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.Equal(1, first.Start(key));
                // The first check holds the mutex while the stand-in waits on its download.
                for (int i = 0; i < 100 && MutexCheck.Open(key) == null; i++)
                    Thread.Sleep(100);

                Class_IxleTro second = NewCheck("1022");
                Assert.Equal(1, second.Start(key));
                Assert.True(m_Returned.Wait(30000));
                Assert.Equal(Class_IxleTro.DEFINE_RETCODE_ERR_UNKNOW, m_Code);
                Assert.Equal(0, first.CheckStop());
            }
            finally
            {
                FinishDownload(fifo);
            }
            first.Stop();
            Assert.Equal(Class_IxleTro.DEFINE_RETCODE_OK_DOWNLOAD_OK, first.GetReturnCode());
        }

        [Fact]
        public void StartTwiceGivesZero_AndStopReturnsOnceTheCheckHasEnded()
        {
            string fifo = AddVersion("1100", null);
            Class_IxleTro check = NewCheck("1022");
            try
            {
                Assert.Equal(1, check.Start("WPSGO1_1022" + Guid.NewGuid().ToString("N")));
                Assert.Equal(0, check.Start("WPSGO1_1022" + Guid.NewGuid().ToString("N")));

                // The stand-in is still waiting on its download, so Stop gives up on it and the
                // check ends with the unknown code.
                check.Stop();
                Assert.Equal(1, check.CheckStop());
                Assert.Equal(1, m_Events);
                Assert.Equal(Class_IxleTro.DEFINE_RETCODE_ERR_UNKNOW, m_Code);
            }
            finally
            {
                FinishDownload(fifo);
            }
        }
    }
}
