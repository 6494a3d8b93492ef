using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpsGo.Tools;
using WpsGoTracker;

namespace WpsGo.Bookmark
{
    /// <summary>
    /// The bookmarks by category, with "All" as a virtual category first; the selected bookmark
    /// shows in the preview. Categories are renamed in place and deleted with their bookmarks, and
    /// "Add from pen" keeps the pen's vocabulary as pen bookmarks.
    /// </summary>
    public partial class BookmarkWindow : Window
    {
        private const int ALL_ID = -1;

        private bool browserReady = false;
        /// <summary>
        /// An online word selected before the preview's browser was ready; it is looked up then.
        /// </summary>
        private Bookmark waitingBookmark = null;

        public BookmarkWindow()
        {
            InitializeComponent();
            ShowCategories(null);
        }

        private BookmarkManager Manager => BookmarkManager.Instance;

        private CategoryVM SelectedCategory => lbCategories.SelectedItem as CategoryVM;

        /// <summary>
        /// Lists the categories again (their counts change) and selects the given one, else "All".
        /// </summary>
        private void ShowCategories(Category select)
        {
            var all = new CategoryVM(new Category { CategoryId = ALL_ID, Name = "All" }) { IsFake = true, FakeCount = Manager.GetAll().Count };
            var items = new List<CategoryVM> { all };
            items.AddRange(Manager.Categories.Select(c => new CategoryVM(c)));
            lbCategories.ItemsSource = items;
            lbCategories.SelectedItem = items.FirstOrDefault(x => x.Data == select) ?? all;
        }

        private void LbCategories_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CategoryVM category = SelectedCategory;
            if (category == null)
                return;
            lbBookmarks.ItemsSource = category.IsFake ? Manager.GetAll() : category.Data.Bookmarks.ToList();
        }

        private void LbBookmarks_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(lbBookmarks.SelectedItem is Bookmark bookmark))
            {
                preview.HideAll();
                return;
            }

            // An online word is looked up again in the browser, which the preview starts first.
            bool online = bookmark.BookmarkType == BookmarkType.Vocabulary && bookmark.BookmarkSource != Source.Pen;
            if (online && !browserReady)
                waitingBookmark = bookmark;
            else
                preview.SetBookmark(bookmark);
        }

        private void Preview_OnBrowserReady(object sender, EventArgs e)
        {
            browserReady = true;
            if (waitingBookmark != null && lbBookmarks.SelectedItem == waitingBookmark)
                preview.SetBookmark(waitingBookmark);
            waitingBookmark = null;
        }

        private void BtnRenameCategory_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedCategory != null && !SelectedCategory.IsFake)
                SelectedCategory.IsEdit = true;
        }

        private void CategoryName_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                EndRename((TextBox)sender, true);
            else if (e.Key == Key.Escape)
                EndRename((TextBox)sender, false);
        }

        private void CategoryName_OnLostFocus(object sender, RoutedEventArgs e)
        {
            EndRename((TextBox)sender, true);
        }

        private void EndRename(TextBox box, bool keep)
        {
            var category = (CategoryVM)box.DataContext;
            if (!category.IsEdit)
                return;
            category.IsEdit = false;
            string name = box.Text.Trim();
            if (keep && name.Length > 0 && name != category.Name)
            {
                category.UpdateName(name);
                Manager.Save();
            }
        }

        private void BtnDeleteCategory_OnClick(object sender, RoutedEventArgs e)
        {
            CategoryVM category = SelectedCategory;
            if (category == null || category.IsFake || !Confirm(category.Name))
                return;
            Manager.DeleteCategory(category.Data);
            ShowCategories(null);
        }

        private void BtnDeleteBookmark_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(lbBookmarks.SelectedItem is Bookmark bookmark) || !Confirm(bookmark.Text))
                return;
            Manager.Delete(bookmark);
            ShowCategories(SelectedCategory?.Data);
        }

        private bool Confirm(string name)
        {
            return MessageBox.Show(this, "Delete \"" + name + "\"?", Properties.Resources.TitleMessage, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Asks the pen for its vocabulary; each word not kept yet goes into the "Pen" category.
        /// </summary>
        private void BtnAddFromPen_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ClientManager.IsConnected)
            {
                MessageBox.Show(this, Properties.Resources.MsgPlzConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            IsEnabled = false;
            // The request waits while the client is busy, so it is sent off the UI thread.
            Task.Run(() => PenVocabulary.Import(Manager, added => Dispatcher.BeginInvoke(new Action(() =>
            {
                IsEnabled = true;
                MatomoAnalytics.TrackOP(WPS_OP.DownloadBookmark);
                ShowCategories(Manager.Categories.FirstOrDefault(c => c.Name == PenVocabulary.CATEGORY));
            })))).ContinueWith(t =>
            {
                if (!t.Result)
                    Dispatcher.BeginInvoke(new Action(() => IsEnabled = true));
            });
        }
    }
}
