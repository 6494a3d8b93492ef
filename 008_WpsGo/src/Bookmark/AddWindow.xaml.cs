using System.Linq;
using System.Windows;

namespace WpsGo.Bookmark
{
    /// <summary>
    /// Saves a word from the dictionary window as a bookmark in the category the user picks or
    /// names; DialogResult is true once it is saved.
    /// </summary>
    public partial class AddWindow : Window
    {
        private const string DEFAULT_CATEGORY = "My words";

        private readonly Bookmark bookmark;

        public AddWindow(BookmarkType type, string text, string translation, string sourceLanguage, string targetLanguage, DictionaryType dictionaryType)
        {
            InitializeComponent();

            // Trimmed as the dictionary window trims it when it looks for an existing bookmark.
            bookmark = new Bookmark
            {
                BookmarkType = type,
                BookmarkSource = Source.Online,
                Text = text?.Trim(),
                Translation = translation,
                SourceLanguage = sourceLanguage,
                TargetLanguage = targetLanguage,
                DictionaryType = dictionaryType
            };
            tbText.Text = bookmark.Text;
            var names = BookmarkManager.Instance.Categories.Select(c => c.Name).ToList();
            cbCategory.ItemsSource = names;
            cbCategory.Text = names.FirstOrDefault() ?? DEFAULT_CATEGORY;
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            string name = cbCategory.Text.Trim();
            if (name.Length == 0 || string.IsNullOrEmpty(bookmark.Text))
                return;

            BookmarkManager.Instance.Add(bookmark, name);
            DialogResult = true;
        }
    }
}
