/*
 * Stand-in for the native Baidu engine PPWV/PPWV2BaiduEngine.dll (outside code that can't be
 * had), written from the DllImport declarations and callers in 008_WpsGo/src/Translate/Baidu.cs.
 * The Baidu translation service behind it can't be had, so it makes up no translation: a
 * translate call on known languages answers PPTRANSLATION_ERROR_NETUNAVAILABLE, which
 * DictionaryWindow already handles. It exports only what WpsGo reaches.
 *
 * The ids are Baidu.GetBaiduTranslateId's, 0 to 57.
 */
#include <stdint.h>
#include <stdlib.h>

#ifdef _WIN32
#define API(type) __declspec(dllexport) type __stdcall
#else
#define API(type) __attribute__((visibility("default"))) type
#endif

#define BAIDU_LANG_COUNT 58
#define PPTRANSLATION_ERROR_FAIL 5
#define PPTRANSLATION_ERROR_NETUNAVAILABLE 6
#define PPTRANSLATION_ERROR_PARAMETER_INVALID 7

typedef uint16_t u16; /* strings cross as UTF-16 (CharSet.Unicode) */

static uint32_t lastServiceId, serviceId;

/* Gives a non-zero service id: Baidu.cs treats 0 as "no service". */
API(int) PPBD_Initial(uint32_t *dwServiceID, int bDumpLog)
{
    serviceId = ++lastServiceId;
    *dwServiceID = serviceId;
    return 1;
}

API(int) PPBD_Uninitial(uint32_t dwServiceID)
{
    if (dwServiceID == 0 || dwServiceID != serviceId)
        return 0;
    serviceId = 0;
    return 1;
}

API(int) PPBD_Translate(uint32_t dwServiceID, int srcLang, int dstLang, const u16 *pSrcText, u16 **pwszResultText)
{
    *pwszResultText = NULL;
    if (dwServiceID == 0 || dwServiceID != serviceId)
        return PPTRANSLATION_ERROR_FAIL;
    if (srcLang < 0 || srcLang >= BAIDU_LANG_COUNT || dstLang < 0 || dstLang >= BAIDU_LANG_COUNT)
        return PPTRANSLATION_ERROR_PARAMETER_INVALID;
    return PPTRANSLATION_ERROR_NETUNAVAILABLE;
}

API(void) PPBD_FreeMemory(uint32_t dwServiceID, u16 *lpText)
{
    free(lpText);
}
