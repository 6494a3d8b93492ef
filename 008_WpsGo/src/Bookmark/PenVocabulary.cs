using System;
using System.Linq;
using WpsCommon;

namespace WpsGo.Bookmark
{
    /// <summary>
    /// Brings the pen's vocabulary into the bookmarks: lists the pen's words, downloads them and
    /// keeps each word not kept yet as a pen bookmark.
    /// </summary>
    internal static class PenVocabulary
    {
        public const string CATEGORY = "Pen";

        /// <summary>
        /// Starts the import and returns false when the request could not be sent. done gets the
        /// number of words added, on the client's thread.
        /// </summary>
        public static bool Import(BookmarkManager manager, Action<int> done)
        {
            EventHandler<ListArgs> onList = null;
            EventHandler<DataArgs> onData = null;
            onList = (s, e) =>
            {
                ClientManager.ListFileRespond -= onList;
                var request = e.Resources?.Select(x => new GetResourceDataRequest { Type = ResoueceType.Vocabulary, Id = x.Id }).ToList();
                if (request == null || request.Count == 0 || !ClientManager.RequestDownload(request))
                {
                    ClientManager.FileDataRespond -= onData;
                    done(0);
                }
            };
            onData = (s, e) =>
            {
                ClientManager.FileDataRespond -= onData;
                int added = 0;
                foreach (WordData word in e.Resources.OfType<WordData>())
                {
                    bool kept = manager.GetAll().Any(b => b.BookmarkSource == Source.Pen && b.Text == word.Word &&
                        b.SourceLanguage == word.WordLanguage && b.TargetLanguage == word.TranslationLanguage);
                    if (kept)
                        continue;
                    manager.Add(new Bookmark
                    {
                        BookmarkType = word.IsSentence ? BookmarkType.Sentence : BookmarkType.Vocabulary,
                        BookmarkSource = Source.Pen,
                        Text = word.Word,
                        Translation = word.Translation,
                        SourceLanguage = word.WordLanguage,
                        TargetLanguage = word.TranslationLanguage
                    }, CATEGORY);
                    added++;
                }
                done(added);
            };

            ClientManager.ListFileRespond += onList;
            ClientManager.FileDataRespond += onData;
            if (ClientManager.RequestAll(ResoueceType.Vocabulary))
                return true;

            ClientManager.ListFileRespond -= onList;
            ClientManager.FileDataRespond -= onData;
            return false;
        }
    }
}
