/*
 * Wraps a bookmark Category for data binding and adds UI state for checking, selecting and
 * editing, plus a count label. The IsChecked and IsEdit setters and UpdateName raise
 * PropertyChanged so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WpsGo.Bookmark
{
    public class CategoryVM : INotifyPropertyChanged
    {
        public Category Data { get; private set; }
        
        private bool isChecked;
        public bool IsChecked
        { 
            get { return this.isChecked; }
            set
            {
                // Returning early on an unchanged value avoids raising a redundant change
                // notification.
                if (this.isChecked == value)
                    return;
                this.isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Unlike IsChecked, these auto-properties raise no PropertyChanged, so bound views will
        /// not see changes made to them in code.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool IsFake { get; set; }
        public int FakeCount { get; set; }

        public CategoryVM(Category modelData)
        {
            this.Data = modelData;
        }

        public String Name { get { return this.Data?.Name; } }
        /// <summary>
        /// Does nothing when Data is null; otherwise writes the new name into the model itself
        /// before notifying.
        /// </summary>
        public void UpdateName(String newName)
        {
            if (this.Data == null)
                return;
            this.Data.Name = newName;
            OnPropertyChanged("Name");
        }
        public String Display
        {
            get
            {
                // A category with CategoryId 3 and 5 bookmarks gives " (5)". Null Data or a
                // negative id falls back to FakeCount. No notification is raised for Display.
                return (this.Data != null && this.Data.CategoryId >= 0) ? (" (" + this.Data.Bookmarks.Count + ")") : (" (" + this.FakeCount + ")");
            }
        }

        private bool isEdit;
        public bool IsEdit
        {
            get { return this.isEdit; }
            set
            {
                if (this.isEdit == value)
                    return;
                this.isEdit = value;
                OnPropertyChanged("IsEdit");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
