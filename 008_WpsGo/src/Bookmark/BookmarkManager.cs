using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WpsCommon;

namespace WpsGo.Bookmark
{
    /// <summary>
    /// The bookmarks by category, kept in one JSON file that every change rewrites. Calls may come
    /// from the UI and from the pen's thread, so each takes the lock.
    /// </summary>
    public class BookmarkManager
    {
        public static BookmarkManager Instance { get; } = new BookmarkManager(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WpsGo", "bookmarks.json"));

        private readonly string filePath;
        private readonly object sync = new object();

        public List<Category> Categories { get; }

        public BookmarkManager(string filePath)
        {
            this.filePath = filePath;
            Categories = Load() ?? new List<Category>();
        }

        public List<Bookmark> GetAll()
        {
            lock (sync)
            {
                return Categories.SelectMany(c => c.Bookmarks).ToList();
            }
        }

        public Task<Bookmark> FindVocabularyByTextAsync(string text, string sourceLanguage, string targetLanguage, DictionaryType dictionaryType)
        {
            return Task.Run(() => GetAll().FirstOrDefault(b => b.BookmarkType == BookmarkType.Vocabulary && b.Text == text &&
                b.SourceLanguage == sourceLanguage && b.TargetLanguage == targetLanguage && b.DictionaryType == dictionaryType));
        }

        /// <summary>
        /// Adds the bookmark to the category of that name, which is made when there is none.
        /// </summary>
        public Category Add(Bookmark bookmark, string categoryName)
        {
            lock (sync)
            {
                Category category = AddCategory(categoryName);
                category.Bookmarks.Add(bookmark);
                Save();
                return category;
            }
        }

        /// <summary>
        /// The category of that name, made and saved when there is none.
        /// </summary>
        public Category AddCategory(string name)
        {
            lock (sync)
            {
                Category category = Categories.FirstOrDefault(c => c.Name == name);
                if (category == null)
                {
                    category = new Category { CategoryId = Categories.Count == 0 ? 0 : Categories.Max(c => c.CategoryId) + 1, Name = name };
                    Categories.Add(category);
                    Save();
                }
                return category;
            }
        }

        public void DeleteCategory(Category category)
        {
            lock (sync)
            {
                Categories.Remove(category);
                Save();
            }
        }

        public void Delete(Bookmark bookmark)
        {
            lock (sync)
            {
                foreach (Category category in Categories)
                    category.Bookmarks.Remove(bookmark);
                Save();
            }
        }

        /// <summary>
        /// Writes every category; callers that rename one in place call it themselves.
        /// </summary>
        public void Save()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, JsonConvert.SerializeObject(Categories, Formatting.Indented));
            }
        }

        private List<Category> Load()
        {
            if (!File.Exists(filePath))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<List<Category>>(File.ReadAllText(filePath));
            }
            catch (Exception e)
            {
                Logger.WriteLog("Bookmark", LOG_LEVEL.ERROR, "Cannot read " + filePath + ": " + e.Message);
                return null;
            }
        }
    }
}
