/*
 * Stand-in for the native dictionary engine PPWV/PPWV2Dictionary.dll (outside code that can't be
 * had), written from the DllImport declarations and callers in
 * 008_WpsGo/src/Translate/GoogleDictionary.cs. It exports only what WpsGo reaches: Initialize,
 * UnInitialize and IsValidDictionary.
 *
 * The ids are GoogleDictionary.GetGoogleDictId's: 1-based positions in GoogleDictList (67
 * entries, "en" is 9). Google's dictionaries are English ones: English itself, or English paired
 * with another language. Any other pair has none, and the callers translate it instead.
 */
#ifdef _WIN32
#define API(type) __declspec(dllexport) type __stdcall
#else
#define API(type) __attribute__((visibility("default"))) type
#endif

#define GOOGLE_DICT_COUNT 67
#define GOOGLE_DICT_ENGLISH 9

static int initialized;

API(int) PPDictionary_Initialize(int bDumpLog)
{
    initialized = 1;
    return 0;
}

API(void) PPDictionary_UnInitialize(void)
{
    initialized = 0;
}

/* A C# bool return is a 4-byte BOOL. */
API(int) PPDictionary_IsValidDictionary(int srcLang, int dstLang)
{
    if (!initialized || srcLang < 1 || srcLang > GOOGLE_DICT_COUNT || dstLang < 1 || dstLang > GOOGLE_DICT_COUNT)
        return 0;
    return srcLang == GOOGLE_DICT_ENGLISH || dstLang == GOOGLE_DICT_ENGLISH;
}
