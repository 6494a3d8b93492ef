/*
 * Mirrors a native record for interop: four Unicode strings, each in a fixed 256-character inline
 * buffer, then two raw pointers, in declaration order.
 */
using System.Runtime.InteropServices;
namespace PPTranslationCSharp {
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PSTARDICT_LIST {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string wszGuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string wszDictName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string wszDatFilePath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string wszDictFilePath;
        /// <summary>
        /// The marshaler does not follow these addresses, so any record they point to must be read
        /// separately.
        /// </summary>
        public System.IntPtr pPrevDict;
        public System.IntPtr pNextDict;
    }
}
