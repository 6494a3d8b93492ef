/*
 * Stand-in for the native translation engine PPWV/PPWV2Translation.dll (outside code that can't
 * be had), written from the DllImport declarations and callers in
 * 008_WpsGo/src/Translate/GoogleTranslate.cs. The online translation service behind it can't be
 * had either, so it makes up no translation: every translate call answers
 * PPTRANSLATION_ERROR_NETUNAVAILABLE, which GoogleTranslate.TranslateContext passes on and
 * DictionaryWindow already handles.
 *
 * The ids are GoogleTranslate.GetPPTranslateId's, 1 to 76.
 */
#include <stdint.h>
#include <stdlib.h>

#ifdef _WIN32
#define API(type) __declspec(dllexport) type __stdcall
#else
#define API(type) __attribute__((visibility("default"))) type
#endif

#define PP_TRANSLATE_COUNT 76
#define PPTRANSLATION_ERROR_NETUNAVAILABLE 6

typedef uint16_t u16; /* strings cross as UTF-16 (CharSet.Unicode) */

static int initialized;

API(void) PPTranslation_Initialize(int bDumpLog)
{
    initialized = 1;
}

API(void) PPTranslation_UnInitialize(void)
{
    initialized = 0;
}

/* Two known, different languages can be translated. */
API(int) PPTranslation_IsValidTranslation(int srcLang, int dstLang)
{
    return initialized && srcLang >= 1 && srcLang <= PP_TRANSLATE_COUNT && dstLang >= 1 && dstLang <= PP_TRANSLATE_COUNT
        && srcLang != dstLang;
}

API(int) PPTranslation_GetTranslateResult(int srcLang, int dstLang, int uiLang, const u16 *pSrcText, u16 **pResultText, u16 **pCopyright)
{
    *pResultText = *pCopyright = NULL;
    return PPTRANSLATION_ERROR_NETUNAVAILABLE;
}

API(void) PPTranslation_FreeTranslateResult(u16 **pResultText, u16 **pCopyright)
{
    free(*pResultText);
    free(*pCopyright);
    *pResultText = *pCopyright = NULL;
}
