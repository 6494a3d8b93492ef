using System.ComponentModel;
using WpsCommon;

namespace WpsGo
{
    /// <summary>
    /// One excerpt or recording of the pen as ListFileWindow lists it: its id, the file name it
    /// shows, and the tick of its row.
    /// </summary>
    public class FileViewModel : INotifyPropertyChanged
    {
        public FileViewModel(ListFileResponse file)
        {
            Id = file.Id;
            Name = file.FileName;
        }

        public string Id { get; }
        public string Name { get; }

        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
