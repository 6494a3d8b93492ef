// Stand-in for the updater ConsolePPUpdate.exe (an outside program, with its update server) that
// Sollano's Class_IxleTro starts with one argument, Class_Pojo_UpdateInfo.Encode(...), and whose
// exit code it reports. A local folder stands for the update server (appSettings
// "UpdateServerFolder" in ConsolePPUpdate.exe.config; a relative path is taken from this exe's
// folder), laid out as <folder>\<ID>\<version>\setup.exe plus an optional message.json (a
// Class_PoJo_PPMemo_List). Versions are folder names in the form the caller sends (digits such as
// "1022") and are compared as numbers. With a newer version it copies setup.exe to
// <FilePath>\<ID>_<new version>.exe, writes <FilePath>\<ID>_<Version>.ini as Class_Update_Ini.Set
// does and exits 10; else 2. Exits 101 when the argument does not decode, 102 when the server
// folder is missing, 100 on any other error.
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Sollano.Update;

namespace ConsolePPUpdate
{
    class Program
    {
        static int Main(string[] args)
        {
            Class_Pojo_UpdateInfo info = null;
            try
            {
                if (args.Length == 1)
                    info = Class_Pojo_UpdateInfo.Decode(args[0]);
            }
            catch (Exception)
            {
            }
            // The mutex name comes inside the argument, so without it there is none to use.
            if (info == null)
                return Exit(Class_IxleTro.DEFINE_RETCODE_ERR_MUTEX, "the argument does not decode");

            string server = ConfigurationManager.AppSettings["UpdateServerFolder"];
            if (string.IsNullOrEmpty(server))
                return Exit(Class_IxleTro.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR, "UpdateServerFolder is not set");
            server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, server);
            if (!Directory.Exists(server))
                return Exit(Class_IxleTro.DEFINE_RETCODE_ERR_CANT_CONNECT_TO_SVR, "no server folder " + server);

            try
            {
                string newest = FindNewerVersion(Path.Combine(server, info.ID), info.Version);
                if (newest == null)
                    return Exit(Class_IxleTro.DEFINE_RETCODE_OK_NOUPDATE, "no version newer than " + info.Version);

                string version = Path.GetFileName(newest);
                Directory.CreateDirectory(info.FilePath);
                string setupFile = Path.Combine(info.FilePath, info.ID + "_" + version + ".exe");
                using (FileStream src = File.OpenRead(Path.Combine(newest, "setup.exe")))
                using (FileStream dst = File.Create(setupFile))
                {
                    src.CopyTo(dst);
                }

                Class_Update_Ini ini = new Class_Update_Ini();
                ini.m_FileSize = new FileInfo(setupFile).Length;
                ini.m_MD5 = GetMD5(setupFile);
                string messageFile = Path.Combine(newest, "message.json");
                if (File.Exists(messageFile))
                    ini.m_MessageLst = Class_PoJo_PPMemo_List.ToObject(File.ReadAllText(messageFile));
                ini.m_Version = version;
                ini.m_OK = "1";
                WriteIni(Path.Combine(info.FilePath, info.ID + "_" + info.Version + ".ini"), ini);
                return Exit(Class_IxleTro.DEFINE_RETCODE_OK_DOWNLOAD_OK, "downloaded " + setupFile);
            }
            catch (Exception e)
            {
                return Exit(Class_IxleTro.DEFINE_RETCODE_ERR_UNKNOW, e.Message);
            }
        }

        /// <summary>
        /// The version folder with the highest number above the current version, or null.
        /// </summary>
        private static string FindNewerVersion(string idFolder, string currentVersion)
        {
            long newestNumber;
            long.TryParse(currentVersion, out newestNumber);
            string newest = null;
            if (Directory.Exists(idFolder))
            {
                foreach (string dir in Directory.GetDirectories(idFolder))
                {
                    long number;
                    if (long.TryParse(Path.GetFileName(dir), out number) && number > newestNumber)
                    {
                        newest = dir;
                        newestNumber = number;
                    }
                }
            }
            return newest;
        }

        private static string GetMD5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(fileName))
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Writes the keys Class_Update_Ini.Set writes, in its order. Set goes through kernel32,
        /// which is not there off Windows, so the text is written here: UTF-16LE with its BOM,
        /// which GetPrivateProfileStringW reads as Unicode, so a non-ASCII Message survives.
        /// </summary>
        private static void WriteIni(string iniName, Class_Update_Ini inIni)
        {
            string message = inIni.m_MessageLst != null ? Class_PoJo_PPMemo_List.ToJsonString(inIni.m_MessageLst) : "";
            string text = "[Main]\r\n"
                + "FileSize=" + inIni.m_FileSize + "\r\n"
                + "MD5=" + inIni.m_MD5 + "\r\n"
                + "Message=" + message + "\r\n"
                + "Version=" + inIni.m_Version + "\r\n"
                + "OK=" + inIni.m_OK + "\r\n";
            File.WriteAllText(iniName, text, Encoding.Unicode);
        }

        private static int Exit(int code, string text)
        {
            Console.WriteLine("ConsolePPUpdate: " + code + " (" + text + ")");
            return code;
        }
    }
}
