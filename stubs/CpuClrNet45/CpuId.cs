// Stand-in for the CpuClrNet45 library (CpuId), which no registry serves. It has only what
// WpsGo's SystemInfo calls: the processor name, from the registry value Windows keeps it in,
// else from /proc/cpuinfo.
using System.IO;
using Microsoft.Win32;

namespace CpuClrNet45
{
    public class CpuId
    {
        private const string CPU_KEY = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";

        /// <summary>
        /// Empty when neither source names the processor.
        /// </summary>
        public string GetName()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CPU_KEY))
            {
                string name = key?.GetValue("ProcessorNameString") as string;
                if (!string.IsNullOrEmpty(name))
                    return name.Trim();
            }

            if (File.Exists("/proc/cpuinfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && line.Substring(0, colon).Trim() == "model name")
                        return line.Substring(colon + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
