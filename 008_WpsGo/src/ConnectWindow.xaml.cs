/*
 * Runs the connect dialog: it shows the last saved host address and a picture chosen by UI
 * language, connects through ClientManager, and closes with DialogResult true only after the
 * server reports LanguageSet. On success it saves the address, subscribes to LanguageSet, then
 * sends the saved scan language. The LanguageSet handler requests device info and closes the
 * window. On failure it shows a message picked from the connection error and turns the controls
 * back on. Loaded hooks a registered close message and, when reconnecting, starts connecting by
 * itself; Closing removes the hook and the subscription.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using WpsCommon;
using WpsGo.Translate;

namespace WpsGo
{
    /// <summary>
    /// ConnectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectWindow
    {
        /// <summary>
        /// Stays 0 until Loaded registers the message; WndProc ignores 0, so message 0 never closes
        /// the window.
        /// </summary>
        private int closeMsg;
        private HwndSource hSource;

        public ConnectWindow(bool reconnect = false)
        {
            InitializeComponent();
            this.reconnect = reconnect;
            lbConnecting.Visibility = Visibility.Hidden;
            tbHost.Address = Properties.Settings.Default.LastAddress;
            Loaded += ConnectWindow_Loaded;
            Closing += ConnectWindow_Closing;

            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                // The guarded case must come before plain "zh" so zh-CN gets the simplified image.
                // Other Chinese cultures fall to the later case, and any other language keeps the
                // image set in XAML.
                case "zh" when CultureInfo.CurrentUICulture.Name == "zh-CN":
                    {
                        var bitmap = new BitmapImage(new Uri(@"pack://application:,,,/Images/main/安裝精靈_簡.jpg"));
                        // Freezing makes the bitmap read-only, so WPF can share it without
                        // tracking changes.
                        bitmap.Freeze();
                        connectImage.Source = bitmap;

                        break;
                    }
                case "ja":
                    var bitmap2 = new BitmapImage(new Uri(@"pack://application:,,,/Images/main/安裝精靈_日.jpg"));
                    bitmap2.Freeze();
                    connectImage.Source = bitmap2;
                    break;
                case "zh":
                    var bitmap1 = new BitmapImage(new Uri(@"pack://application:,,,/Images/main/安裝精靈_繁.jpg"));
                    bitmap1.Freeze();
                    connectImage.Source = bitmap1;
                    break;
            }
        }

        private readonly bool reconnect = false;

        private void ConnectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            hSource?.RemoveHook(WndProc);
            ClientManager.LanguageSet -= ClientManager_LanguageSet;
        }

        private void ConnectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached at once so the hook and the automatic connect run only once, even if Loaded
            // is raised again.
            Loaded -= ConnectWindow_Loaded;
            closeMsg = NativeMethods.RegisterCloseMessage();
            // If the window has no HwndSource, no hook is added and the close message is never
            // handled.
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            if (reconnect)
            {
                System.Threading.Thread.Sleep(100);
                BtnConnect_OnClick(null, null);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Closes with DialogResult false, so ShowDialog reports that no connection was made.
            if (msg != 0 && msg == closeMsg)
            {
                DialogResult = false;
                Close();
            }

            // Zero is returned and handled stays false, so every message, the close message
            // included, still goes to normal processing.
            return IntPtr.Zero;
        }

        private void TbHost_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnConnect_OnClick(null, null);
            }
        }

        /// <summary>
        /// Also called with null arguments by the Enter key and by the reconnect path. Disabling
        /// the box and the button stops a second attempt while the await runs.
        /// </summary>
        private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            lbConnecting.Visibility = Visibility.Visible;
            tbHost.IsEnabled = btnConnect.IsEnabled = false;
            bool connected = await ClientManager.ConnectAsync(tbHost.Address, 5000);
            if (connected)
            {
                Properties.Settings.Default.LastAddress = tbHost.Address;
                Properties.Settings.Default.Save();

                // Subscribed before the request is sent, so the reply cannot arrive before the
                // handler is attached. The controls stay disabled until the window closes.
                ClientManager.LanguageSet += ClientManager_LanguageSet;
                SetDefaultLang();
            }
            else
            {
                // Only NoInternet and IpNotReach get their own message; any other error shows the
                // generic one.
                var error = ClientManager.GetConnectionError(tbHost.Address);

                string message;
                switch (error)
                {
                    case ClientManager.Error.NoInternet:
                        message = Properties.Resources.MsgCheckInternetOnConnect;
                        break;
                    case ClientManager.Error.IpNotReach:
                        message = Properties.Resources.MsgIpNotReachable;
                        break;

                    default:
                        message = Properties.Resources.MsgConnectError;
                        break;
                }
                MessageBox.Show(this, message, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                tbHost.IsEnabled = btnConnect.IsEnabled = true;
                lbConnecting.Visibility = Visibility.Hidden;
            }
        }

        private void ClientManager_LanguageSet(object sender, RespondArgs e)
        {
            // Unsubscribes first so the handler runs only once per successful connect.
            ClientManager.LanguageSet -= ClientManager_LanguageSet;
            ClientManager.RequestDeviceInfo();
            // Invoke runs the close on the window's dispatcher thread, because WPF windows can
            // only be changed there.
            Dispatcher.Invoke(() =>
            {
                DialogResult = true;
                Close();
            });
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }

        private void SetDefaultLang()
        {
            // The OCR language id is built from the last saved scan language together with its
            // orientation.
            var request = new SetLanguageRequest
            {
                LanguageId = Languages.LanguageCodeToOcrId(Properties.Settings.Default.LastScanLang, Properties.Settings.Default.LastScanLangOrientation)
            };
            ClientManager.RequestSetLanguage(request);
        }
    }
}
