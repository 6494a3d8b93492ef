using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WpsGo.Tests")]

namespace PPTranslationCSharp
{
    /// <summary>
    /// Language ids, UI language ids and result codes shared by the dictionaries and their hosts.
    /// </summary>
    public static class PPDefine
    {
        // Result codes, the same numbers the host's native engines return
        public const int PPTRANSLATION_ERROR_SUCCESS = 0;
        public const int PPTRANSLATION_ERROR_FAIL = 5;
        public const int PPTRANSLATION_ERROR_NETUNAVAILABLE = 6;
        public const int PPTRANSLATION_ERROR_PARAMETER_INVALID = 7;
        public const int PPDICTIONARY_ERROR_PARSINGERROR = 9;

        // Yahoo languages, the indices of YahooTranslation's language code table
        public const int PPTRANSLATION_LANG_ENGLISH = 0;
        public const int PPTRANSLATION_LANG_CHINESE_TRADITIONAL = 1;
        public const int PPTRANSLATION_LANG_JAPANESE = 2;
        public const int PPTRANSLATION_LANG_KOREAN = 3;

        // UI languages, numbered as the host numbers its UI cultures
        public const int PPTRANSLATION_UILANG_ENGLISH = 1;
        public const int PPTRANSLATION_UILANG_CHINESE_SIMPLIFIED = 2;
        public const int PPTRANSLATION_UILANG_CHINESE_TRADITIONAL = 3;
        public const int PPTRANSLATION_UILANG_JAPANESE = 4;
        public const int PPTRANSLATION_UILANG_KOREAN = 5;
        public const int PPTRANSLATION_UILANG_FRENCH = 6;
        public const int PPTRANSLATION_UILANG_GERMAN = 7;
        public const int PPTRANSLATION_UILANG_ITALIAN = 8;
        public const int PPTRANSLATION_UILANG_SPANISH = 9;

        // Baidu languages, the indices of OldBaiduTranslation's language code table
        public const int BAIDU_ARA = 0;
        public const int BAIDU_DE = 1;
        public const int BAIDU_RU = 2;
        public const int BAIDU_FRA = 3;
        public const int BAIDU_KOR = 4;
        public const int BAIDU_PT = 5;
        public const int BAIDU_JP = 6;
        public const int BAIDU_TH = 7;
        public const int BAIDU_WYW = 8;
        public const int BAIDU_SPA = 9;
        public const int BAIDU_IT = 10;
        public const int BAIDU_EN = 11;
        public const int BAIDU_CHT = 12;
        public const int BAIDU_ZH = 13;
        public const int BAIDU_NL = 14;
        public const int BAIDU_EL = 15;
        public const int BAIDU_EST = 16;
        public const int BAIDU_BUL = 17;
        public const int BAIDU_PL = 18;
        public const int BAIDU_DAN = 19;
        public const int BAIDU_FIN = 20;
        public const int BAIDU_CS = 21;
        public const int BAIDU_ROM = 22;
        public const int BAIDU_SWE = 23;
        public const int BAIDU_SLO = 24;
        public const int BAIDU_HU = 25;
        public const int BAIDU_VIE = 26;
        public const int BAIDU_YUE = 27;
    }
}
