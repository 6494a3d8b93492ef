/*
 * Holds language codes as compile-time constants. Because the lookup reads them by reflection, the
 * field name is what has to match: renaming a field or a resource key breaks the match without any
 * compiler error. A language that needs an exact-match code gets a field whose name equals its
 * key, and changing a value here changes the code that key yields.
 */
namespace WpsGo.Translate
{
    /// <summary>
    /// Language codes by the LangNames resource key of their name; Languages.StringToLanguageCode
    /// reads them by reflection. Keys it matches by prefix (regional variants and a few others)
    /// have no field here.
    /// </summary>
    internal static class PPLangID
    {
        /// <summary>
        /// Chinese is the only language here split by region. Traditional, Simplified and Hong Kong
        /// each carry a region suffix, so their codes are five characters long while most others
        /// have two.
        /// </summary>
        public const string IDS_TRAN_CHINESE_TRADITIONAL = "zh-TW";
        public const string IDS_TRAN_CHINESE_SIMPLIFIED = "zh-CN";
        public const string IDS_TRAN_CHINESE_HONGKONG = "zh-HK";
        public const string IDS_TRAN_JAPANESE = "ja";
        public const string IDS_TRAN_AFRIKAANS = "af";
        public const string IDS_TRAN_ALBANIAN = "sq";
        public const string IDS_TRAN_ARABIC = "ar";
        public const string IDS_TRAN_ARMENIAN = "hy";
        public const string IDS_TRAN_AZERBAIJANI = "az";
        public const string IDS_TRAN_BASQUE = "eu";
        public const string IDS_TRAN_BELARUSIAN = "be";
        public const string IDS_TRAN_BENGALI = "bn";
        public const string IDS_TRAN_BOSNIAN = "bs";
        public const string IDS_TRAN_BULGARIAN = "bg";
        public const string IDS_TRAN_CATALAN = "ca";
        /// <summary>
        /// Cebuano has one of three three-letter codes here, along with Hawaiian and Hmong. Code
        /// that compares or slices these values must not assume two letters.
        /// </summary>
        public const string IDS_TRAN_CEBUANO = "ceb";
        public const string IDS_TRAN_CROATIAN = "hr";
        public const string IDS_TRAN_CZECH = "cs";
        public const string IDS_TRAN_DANISH = "da";
        /// <summary>
        /// This is the same string as LastScanLang's default in Settings, so a first run starts on
        /// English.
        /// </summary>
        public const string IDS_TRAN_ENGLISH = "en";
        public const string IDS_TRAN_ESPERANTO = "eo";
        public const string IDS_TRAN_ESTONIAN = "et";
        public const string IDS_TRAN_FILIPINO = "tl";
        public const string IDS_TRAN_FINNISH = "fi";
        public const string IDS_TRAN_FRENCH = "fr";
        public const string IDS_TRAN_GALICIAN = "gl";
        public const string IDS_TRAN_GEORGIAN = "ka";
        public const string IDS_TRAN_GREEK = "el";
        public const string IDS_TRAN_GUJARATI = "gu";
        public const string IDS_TRAN_HAITIANCREOLE = "ht";
        public const string IDS_TRAN_HAWAIIAN = "haw";
        public const string IDS_TRAN_HEBREW = "he";
        public const string IDS_TRAN_HINDI = "hi";
        public const string IDS_TRAN_HMONG = "hmn";
        public const string IDS_TRAN_HUNGARIAN = "hu";
        public const string IDS_TRAN_ICELANDIC = "is";
        public const string IDS_TRAN_INDONESIAN = "id";
        public const string IDS_TRAN_IRISH = "ga";
        public const string IDS_TRAN_ITALIAN = "it";
        public const string IDS_TRAN_JAVANESE = "jw";
        public const string IDS_TRAN_KANNADA = "kn";
        public const string IDS_TRAN_KHMER = "km";
        public const string IDS_TRAN_KOREAN = "ko";
        public const string IDS_TRAN_LAO = "lo";
        public const string IDS_TRAN_LATIN = "la";
        public const string IDS_TRAN_LATVIAN = "lv";
        public const string IDS_TRAN_LITHUANIAN = "lt";
        public const string IDS_TRAN_MACEDONIAN = "mk";
        public const string IDS_TRAN_MALAY = "ms";
        public const string IDS_TRAN_MALTESE = "mt";
        public const string IDS_TRAN_MAORI = "mi";
        public const string IDS_TRAN_MARATHI = "mr";
        public const string IDS_TRAN_PERSIAN = "fa";
        public const string IDS_TRAN_POLISH = "pl";
        public const string IDS_TRAN_ROMANIAN = "ro";
        public const string IDS_TRAN_SAMOAN = "sm";
        public const string IDS_TRAN_SCOTTISH_GAELIC = "gd";
        public const string IDS_TRAN_SERBIAN = "sr";
        public const string IDS_TRAN_SHONA = "sn";
        public const string IDS_TRAN_SLOVAK = "sk";
        public const string IDS_TRAN_SLOVENIAN = "sl";
        public const string IDS_TRAN_SOMALI = "so";
        public const string IDS_TRAN_SPANISH = "es";
        public const string IDS_TRAN_SWAHILI = "sw";
        public const string IDS_TRAN_SWEDISH = "sv";
        public const string IDS_TRAN_TAJIK = "tg";
        public const string IDS_TRAN_TAMIL = "ta";
        public const string IDS_TRAN_TELUGU = "te";
        public const string IDS_TRAN_THAI = "th";
        public const string IDS_TRAN_TIBETAN = "bo";
        public const string IDS_TRAN_TURKISH = "tr";
        public const string IDS_TRAN_UKRAINIAN = "uk";
        public const string IDS_TRAN_URDU = "ur";
        public const string IDS_TRAN_UYGHUR = "ug";
        public const string IDS_TRAN_VIETNAMESE = "vi";
        public const string IDS_TRAN_WELSH = "cy";
        /// <summary>
        /// After the Chinese and Japanese entries at the top, the fields run alphabetically by
        /// name. Order has no effect on a by-name reflection lookup, so a new entry can go
        /// anywhere.
        /// </summary>
        public const string IDS_TRAN_YIDDISH = "yi";
    }
}
