/*
 * Shows a dictionary tip that closes on OK or when the app-wide close event is raised. While
 * closing it detaches from that event and, if the don't-show box is checked, saves
 * HideDictionaryTip.
 */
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

            // Removed again when the window closes, so the static event does not keep it.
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
            GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as unchecked.
            if (chkDontShow.IsChecked == true)
            {
                Properties.Settings.Default.HideDictionaryTip = true;
                Properties.Settings.Default.Save();
            }
        }
    }
}
