/*
 * Reads and writes single values in an INI file at a path fixed at construction, through the
 * Windows Unicode profile-string functions. Each call opens the file by path, so nothing is held
 * open between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Sollano.Update
{
    public class Class_Ini
    {
        private const int DEF_BUFFER_SIZE = 16384;

        public String path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileStringW(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileStringW(string section, string key,
            string def, StringBuilder retVal, int size, string filePath);

        public Class_Ini(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileStringW(Section, Key, Value, this.path);
        }

        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(Class_Ini.DEF_BUFFER_SIZE);
            // The read returns the empty default when the file, section or key is missing, and it
            // cuts longer values to fit the 16384-character buffer.
            int i = GetPrivateProfileStringW(Section, Key, "", temp, Class_Ini.DEF_BUFFER_SIZE, this.path);
            return temp.ToString();
        }
    }
}
