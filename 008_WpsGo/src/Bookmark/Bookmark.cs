using System;
using System.Collections.Generic;

namespace WpsGo.Bookmark
{
    public enum BookmarkType
    {
        Vocabulary,
        Sentence
    }

    /// <summary>
    /// Where a bookmark came from: the pen's vocabulary, or a word saved from the dictionary
    /// window.
    /// </summary>
    public enum Source
    {
        Pen,
        Online
    }

    /// <summary>
    /// The dictionary page an online word is looked up in again; Google is 0.
    /// </summary>
    public enum DictionaryType
    {
        Google,
        Baidu,
        Yahoo
    }

    public class Bookmark
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        public BookmarkType BookmarkType { get; set; }

        public Source BookmarkSource { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// The pen's dictionary entry as JSON for pen bookmarks, else plain text or null.
        /// </summary>
        public string Translation { get; set; }

        public string SourceLanguage { get; set; }

        public string TargetLanguage { get; set; }

        public DictionaryType DictionaryType { get; set; }
    }

    /// <summary>
    /// A category the user names; its id is 0 or more (negative ids are the bookmark window's
    /// virtual categories).
    /// </summary>
    public class Category
    {
        public int CategoryId { get; set; }

        public string Name { get; set; }

        public List<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();
    }
}
