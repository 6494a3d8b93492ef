/*
 * Covers three areas. BookmarkManager is checked on its JSON file, reopened to prove what was
 * saved. Baidu, GoogleDictionary and GoogleTranslate are checked for which language pairs give a
 * dictionary link and which error codes the rest return. Last come the per-engine language id
 * tables and Chinese detection. Each BookmarkManagerTests instance works in its own temp folder,
 * named by a Guid, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using WpsGo.Bookmark;
using WpsGo.Tools;
using WpsGo.Translate;
using Xunit;

namespace WpsGo.Tests
{
    using Bookmark = WpsGo.Bookmark.Bookmark;

    public class BookmarkManagerTests : IDisposable
    {
        /// <summary>
        /// "N" formats the Guid without hyphens; the folder is unique per test instance.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "bookmarks-" + Guid.NewGuid().ToString("N"), "bookmarks.json");

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        private static Bookmark Word(string text, DictionaryType type)
        {
            // Bookmarks built here differ only in text and dictionary type, so the lookups show
            // that the type is part of the match.
            return new Bookmark { BookmarkType = BookmarkType.Vocabulary, BookmarkSource = Source.Online, Text = text, SourceLanguage = "en", TargetLanguage = "zh-TW", DictionaryType = type };
        }

        [Fact]
        public async Task SavedWord_IsFoundByTextLanguagesAndType_AlsoFromTheFile_UntilDeleted()
        {
            var manager = new BookmarkManager(file);
            // Add returns the category it used. Reusing the name "Fruit" puts pear in the same
            // category, giving 2 bookmarks in "Fruit" and 2 categories in all.
            Category words = manager.Add(Word("apple", DictionaryType.Yahoo), "Fruit");
            manager.Add(Word("pear", DictionaryType.Yahoo), "Fruit");
            manager.Add(Word("run", DictionaryType.Google), "Verbs");
            Assert.Equal(2, words.Bookmarks.Count);
            Assert.Equal(2, manager.Categories.Count);

            Assert.NotNull(await manager.FindVocabularyByTextAsync("apple", "en", "zh-TW", DictionaryType.Yahoo));
            // The same text and languages with another dictionary type, or another target
            // language, find nothing.
            Assert.Null(await manager.FindVocabularyByTextAsync("apple", "en", "zh-TW", DictionaryType.Baidu));
            Assert.Null(await manager.FindVocabularyByTextAsync("apple", "en", "ja", DictionaryType.Yahoo));

            // A new manager over the same file sees the saved words with their source and the
            // category order, counts [2, 1].
            var reopened = new BookmarkManager(file);
            Bookmark apple = await reopened.FindVocabularyByTextAsync("apple", "en", "zh-TW", DictionaryType.Yahoo);
            Assert.NotNull(apple);
            Assert.Equal(Source.Online, apple.BookmarkSource);
            Assert.Equal(new[] { 2, 1 }, reopened.Categories.ConvertAll(c => c.Bookmarks.Count));

            // Delete writes the file at once: a fresh manager no longer finds apple, and "Fruit"
            // keeps only pear.
            reopened.Delete(apple);
            Assert.Null(await new BookmarkManager(file).FindVocabularyByTextAsync("apple", "en", "zh-TW", DictionaryType.Yahoo));
            Assert.Single(new BookmarkManager(file).Categories[0].Bookmarks);
        }

        [Fact]
        public void Categories_KeepTheirIds_AndANameIsMadeOnce()
        {
            var manager = new BookmarkManager(file);
            Category first = manager.AddCategory("A");
            Category second = manager.AddCategory("B");
            // Adding an existing name returns the same Category object instead of a second one.
            Assert.Same(first, manager.AddCategory("A"));
            Assert.Equal(new[] { 0, 1 }, new[] { first.CategoryId, second.CategoryId });

            manager.DeleteCategory(first);
            // Ids are not reused: A=0 and B=1; after A is deleted, C gets 2, not 0.
            Assert.Equal(2, manager.AddCategory("C").CategoryId);
            Assert.Equal(new[] { "B", "C" }, new BookmarkManager(file).Categories.ConvertAll(c => c.Name));
        }
    }

    public class DictionaryEngineTests
    {
        [Fact]
        public void GoogleDictionary_LinksAPairWithADictionary_OtherPairsGoToTranslation_WhichHasNoService()
        {
            GoogleDictionary.Init(false);
            GoogleTranslate.Init(false);
            // Baidu.Init reports success; the other two Init calls return nothing to check.
            Assert.True(Baidu.Init(false));
            string link = null;
            EventHandler<BaiduUrlArgs> onUrl = (sender, e) => link = e.URL;
            Baidu.UrlCallback += onUrl;
            try
            {
                // For en→ja, GoogleDictionaryWV2 returns 0 and hands the Google Translate page to
                // UrlCallback.
                Assert.Equal(0, Baidu.GoogleDictionaryWV2("en", "ja", "apple", 1));
                Assert.Equal("https://translate.google.com/?hl=en&sl=en&tl=ja&text=apple&op=translate", link);

                link = null;
                // ja→fr has no dictionary: the call returns 6 and raises no link.
                Assert.Equal(6, Baidu.GoogleDictionaryWV2("ja", "fr", "りんご", 1));
                Assert.Null(link);
                // Translation has no service here: a real pair gives NETUNAVAILABLE with empty
                // text, while the same source and target gives LANGUAGE_NOT_TRANSLATE.
                Assert.Equal(Baidu.BaiduResult.PPTRANSLATION_ERROR_NETUNAVAILABLE, GoogleTranslate.TranslateContext(
                    GoogleTranslate.GetPPTranslateId("ja"), GoogleTranslate.GetPPTranslateId("fr"), 1, "りんご", out string text, out _));
                Assert.Equal(string.Empty, text);
                Assert.Equal(Baidu.BaiduResult.PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE, GoogleTranslate.TranslateContext(
                    GoogleTranslate.GetPPTranslateId("ja"), GoogleTranslate.GetPPTranslateId("ja"), 1, "りんご", out _, out _));
                Assert.Equal(6, Baidu.Translate(Baidu.GetBaiduTranslateId("ja"), Baidu.GetBaiduTranslateId("fr"), "りんご", out text));
            }
            finally
            {
                Baidu.UrlCallback -= onUrl;
            }
        }
    }

    public class LanguageIdTests
    {
        [Fact]
        public void EngineIds_ForSupportedAndUnsupportedCodes()
        {
            // zh-TW and zh-HK get separate ids. An unsupported code and null both give -1 rather
            // than throwing.
            Assert.Equal(12, Baidu.GetBaiduTranslateId("zh-TW"));
            Assert.Equal(27, Baidu.GetBaiduTranslateId("zh-HK"));
            Assert.Equal(-1, Baidu.GetBaiduTranslateId("af"));
            Assert.Equal(-1, Baidu.GetBaiduTranslateId(null));

            Assert.Equal(4, GoogleDictionary.GetGoogleDictId("zh-CN"));
            // The code lookup ignores case.
            Assert.Equal(4, GoogleDictionary.GetGoogleDictId("ZH-cn"));
            Assert.Equal(-1, GoogleDictionary.GetGoogleDictId("xx"));
        }

        [Fact]
        public void ContainsChinese_OnlyForCjkIdeographs()
        {
            Assert.True(Chinese.ContainsChinese("apple 蘋果"));
            // Only CJK ideographs count: kana alone gives false.
            Assert.False(Chinese.ContainsChinese("りんご"));
            Assert.False(Chinese.ContainsChinese("apple"));
        }
    }
}
