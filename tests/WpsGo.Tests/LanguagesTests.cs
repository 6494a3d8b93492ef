/*
 * Checks the scan-language tables in Languages. InitLanguages must run first, filling OcrLangs
 * with names and orientation and filling the per-service target lists. The OCR id functions
 * convert both ways: unknown input falls back to English ids, and the true flag narrows which ids
 * map to a code.
 */
using System.Linq;
using WpsGo.Translate;
using Xunit;

namespace WpsGo.Tests
{
    public class LanguagesTests
    {
        [Fact]
        public void InitLanguages_NamesEachScanLanguage_AndFillsTheServiceLists()
        {
            Languages.InitLanguages();

            Assert.Contains(Languages.OcrLangs, x => x.LanguageCode == "fr" && x.Name == "French");
            Assert.Contains(Languages.OcrLangs, x => x.LanguageCode == "ja" && x.Orientation == Orientation.Vertical && x.Name == "Japanese (vertical)");
            // Names come back to their codes through PPLangID.
            Assert.Contains(Languages.GoogleDictTargetLangs, x => x.LanguageCode == "zh-TW");
            Assert.Contains(Languages.BaiduTargetLangs, x => x.LanguageCode == "ko");
            // Every list entry must have a code, meaning no name failed to map back.
            Assert.DoesNotContain(Languages.GoogleDictTargetLangs, x => x.LanguageCode == null);
        }

        [Fact]
        public void OcrIds_MapToCodes_AndBack()
        {
            Assert.Equal("fr", Languages.OcrIdToLanguageCode("15"));
            Assert.Equal("ja", Languages.OcrIdToLanguageCode("918"));
            // With true, a value that is not a number reads as "en", while id 26 gives null,
            // though it gives "af" without the flag.
            Assert.Equal("en", Languages.OcrIdToLanguageCode("not a number", true));
            Assert.Null(Languages.OcrIdToLanguageCode("26", true));
            Assert.Equal("af", Languages.OcrIdToLanguageCode("26"));

            // Code to id is not the reverse of id to code: "fr" gives 16, yet id 15 also reads as
            // "fr". An unknown code gives 3, the English id.
            Assert.Equal(16, Languages.LanguageCodeToOcrId("fr", false));
            Assert.Equal(3, Languages.LanguageCodeToOcrId("xx", false));
            // Horizontal Japanese is 18; the vertical id used by the pen is 918.
            Assert.Equal(18, Languages.LanguageCodeToOcrId("ja", false));
        }
    }
}
