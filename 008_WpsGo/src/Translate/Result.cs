namespace WpsGo.Translate
{
    /// <summary>
    /// Codes of the native dictionary and translation engines. Native codes are cast in when
    /// defined here, so the numbers follow Baidu.BaiduResult; 4 is a language pair the engine
    /// does not translate.
    /// </summary>
    public enum Result
    {
        PPTRANSLATION_ERROR_SUCCESS = 0,
        PPTRANSLATION_DICT_TYPE_ERROR = 1,
        PPTRANSLATION_CALLBACK_UNASSIGN_ERROR = 2,
        PPTRANSLATION_ERROR_ISBUSY = 3,
        PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE = 4,
        PPTRANSLATION_ERROR_FAIL = 5,
        PPTRANSLATION_ERROR_NETUNAVAILABLE = 6,
        PPTRANSLATION_ERROR_PARAMETER_INVALID = 7,
        PPTRANSLATION_ERROR_NOT_ENOUGH_MEMORY = 8,
        PPDICTIONARY_ERROR_PARSINGERROR = 9,
        PPTRANSLATION_PREV_CALL_CANCEL = 10
    }
}
