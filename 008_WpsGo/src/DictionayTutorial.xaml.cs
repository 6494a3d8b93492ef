using System.ComponentModel;
using System.Windows;

namespace WpsGo
{
    /// <summary>
    /// DictionayTutorial.xaml 的交互逻辑
    /// </summary>
    public partial class DictionayTutorial
    {
        public DictionayTutorial()
        {
            InitializeComponent();

            // The static event keeps a reference to this window, and the handler is never removed.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        private void GlobalEvent_OnCloseApp(object sender, System.EventArgs e)
        {
            Close();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DictionayTutorial_OnClosing(object sender, CancelEventArgs e)
        {
            // The tip is hidden only when the box is checked; unchecking never resets a saved
            // choice.
            if (chkDontShow.IsChecked == true)
            {
                Properties.Settings.Default.HideDictionaryTip = true;
                Properties.Settings.Default.Save();
            }
        }
    }
}
