namespace PPTranslationCSharp
{
    /// <summary>
    /// The outcome of one dictionary search: its result code, the dictionary page (HTML), the plain
    /// sentence translation, the credit line, and the page link when only the link was asked for.
    /// </summary>
    public class PPResultObject
    {
        public long ErrorCode = PPDefine.PPTRANSLATION_ERROR_SUCCESS;
        public string DictResult = "";
        public string TransResult = "";
        public string Copyright = "";
        public string Link = null;
    }
}
