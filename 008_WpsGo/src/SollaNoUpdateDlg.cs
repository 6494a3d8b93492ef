/*
 * Shows an update prompt with the release notes and new version number, with every label taken
 * from localized resources. Clicking update launches the setup file through the shell and then
 * closes, logging any start failure. "Not now" only closes. However the window closes, including
 * through the app-wide close event, the closing handler detaches that event and saves the
 * auto-update setting from the checkbox.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace WpsGo
{
    /// <summary>
    /// SollaNoUpdateDlg.xaml 的互動邏輯
    /// </summary>
    public partial class SollaNoUpdateDlg : Window
    {
        /// <summary>
        /// Installer path passed in by the caller. It is not checked here, so a bad path only shows
        /// up as a logged exception when the installer is started.
        /// </summary>
        readonly string m_SetupFilePath;
        public SollaNoUpdateDlg(string releaseNote, string setupFilePath, string version)
        {
            InitializeComponent();

            m_SetupFilePath = setupFilePath;
            Title = Properties.Resources.TitleUpdate;
            TB_RELEASE_NOTE_CONTENT.ContextMenu = null;
            TB_RELEASE_NOTE_CONTENT.Text = releaseNote;
            TB_UPDATE_MSG.Text = Properties.Resources.UpdateVersionText1+" " + version + " " + Properties.Resources.UpdateVersionText2;
            TB_RELEASE_NOTE.Text = Properties.Resources.UpdateReleaseNote;
            CB_NEXT_CHECK.Content = Properties.Resources.UpdateNoAutoCheck;
            BTN_NOT_NOW.Content = Properties.Resources.BtnNotNow;
            BTN_UPDATE.Content = Properties.Resources.BtnUpdate;

            // Removed again when the window closes, so the static event does not keep it.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            Close();
        }
        private void MainWnd_Closing(object sender, CancelEventArgs e)
        {
            GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
            // A checked box means no more automatic checks. An unchecked or indeterminate (null)
            // box leaves AutoUpdate true.
            Properties.Settings.Default.AutoUpdate = !(CB_NEXT_CHECK.IsChecked == true);
            Properties.Settings.Default.Save();
        }
        private void BTN_UPDATE_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process CMDProcess = new Process();
                CMDProcess.StartInfo.FileName = m_SetupFilePath;
                // Shell execution lets Windows open the path through its file association instead
                // of requiring a directly runnable image.
                CMDProcess.StartInfo.UseShellExecute = true;
                CMDProcess.StartInfo.RedirectStandardOutput = false;
                CMDProcess.Start();
            }
            catch (Exception ex)
            {
                WpsCommon.Logger.WriteLog("AutoUpdate", WpsCommon.LOG_LEVEL.ERR, "Run update installer error: " + ex.Message);
            }
            // Runs whether or not the installer started, so a failure leaves only the log entry
            // behind.
            this.Close();
        }
        private void BTN_NOT_NOW_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
