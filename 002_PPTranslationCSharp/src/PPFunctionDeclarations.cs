/*
 * Callback signatures that deliver translation results as three strings or as one result object.
 */
namespace PPTranslationCSharp
{
    public delegate void ResultCallback(string DictResult, string TransResult, string Copyright);
    public delegate void TheadCallback(PPResultObject mPPResObj);
}
