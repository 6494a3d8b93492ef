namespace WpsGo.Translate
{
    /// <summary>
    /// Outcomes of a dictionary lookup as the engines return them: the page is not found for the
    /// pair (6), the dictionary does not take the pair (7), the answer cannot be read (4), or
    /// the browser part fails (100 to 102).
    /// </summary>
    public enum TranslateException
    {
        EXCEPTION_SUCCESS = 0,
        EXCEPTION_JSON_PARSE_FAIL = 4,
        EXCEPTION_NOT_FOUND = 6,
        EXCEPTION_DICT_NOT_SUPPORTED = 7,
        EXCEPTION_COM = 100,
        EXCEPTION_BROWSER = 101,
        EXCEPTION_WEBVIEW = 102
    }
}
