/*
 * Runs the connect flow. On load the window finds servers by UDP broadcast, picks one, connects,
 * sends the saved scan language and closes with DialogResult true. BtnConnect_OnClick loops over
 * listen-and-connect rounds timed by one Stopwatch: it waits for the remembered device up to
 * STOP_TIMEOUT, then forgets it, and retries failed connects until CLEAR_TIMEOUT has passed before
 * showing ConnectErrorWindow. A successful ConnectAsync subscribes to DeviceInfoRespond, whose
 * handler calls SetDefaultLang to close the window. A registered window message, caught by a hook
 * on the HwndSource, closes it with DialogResult false, and Closing removes the hook, closes the
 * listener and drops the subscription.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using WpsClient;
using WpsCommon;
using WpsGo.Tools;

namespace WpsGo
{
    public partial class ConnectUdpWindow : Window
    {
        /// <summary>
        /// Seconds, measured from the start of the connect loop, during which a missing remembered
        /// device makes the loop listen again. After that, the stored LastDeviceId is cleared.
        /// </summary>
        const int STOP_TIMEOUT = 10; // 10 sec
        /// <summary>
        /// Seconds, on the same Stopwatch, during which a failed connect is retried. The Stopwatch
        /// is never reset, so a connect that fails after the 10-second device search shows the
        /// error at once.
        /// </summary>
        const int CLEAR_TIMEOUT = 5; // 5 sec

        /// <summary>
        /// Window message id from NativeMethods.RegisterCloseMessage, set in the Loaded handler. It
        /// stays 0 until then, and WndProc ignores 0.
        /// </summary>
        int closeMsg = 0;
        private HwndSource hSource = null;
        /// <summary>
        /// Created with the window and closed in ConnectWindow_Closing. Its ServerAddresses hold
        /// the answers from the latest ListenAsync.
        /// </summary>
        private readonly WpsUdpListener listener;

        /// <summary>
        /// Makes the firewall check and the window growth in ShowFirewallError happen once per
        /// window, however many attempts fail.
        /// </summary>
        bool is3rdPartyErrorShown = false;
        /// <summary>
        /// Result of that firewall check, passed to every ConnectErrorWindow this window opens.
        /// </summary>
        bool is3rdPartyExist = false;

        /// <summary>
        /// Read by ShowError, so a closing window is not made the owner of the error dialog.
        /// </summary>
        private bool isClosed = false; // the window is closed

        public ConnectUdpWindow(bool reconnect = false)
        {

            InitializeComponent();

            connectTextPanel.Visibility = Visibility.Collapsed;

            listener = new WpsUdpListener();

            Loaded += ConnectWindow_Loaded;
            Closing += ConnectWindow_Closing;
        }

        /// <summary>
        /// Unhooks WndProc, closes the listener and drops the device-info subscription, so later
        /// messages and responses no longer reach this window.
        /// </summary>
        private void ConnectWindow_Closing(object sender, CancelEventArgs e)
        {
            isClosed = true;

            hSource?.RemoveHook(WndProc);

            listener.Close();
            ClientManager.DeviceInfoRespond -= ClientManager_DeviceInfoRespond;

            WriteLog(LOG_LEVEL.Info, "ConnectWindow close.");
        }

        private void ConnectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.Info, "ConnectWindow load.");

            // Removes itself so the automatic first connect runs only once, even if Loaded is
            // raised again.
            this.Loaded -= ConnectWindow_Loaded;

            closeMsg = NativeMethods.RegisterCloseMessage();

            // The HwndSource exists only once the window has a handle, which is why the hook is
            // added here and not in the constructor.
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // scanner didn't get ready yet if we show connect again
            Thread.Sleep(100);

            // Calls the click handler directly with null arguments, which it never reads, to start
            // the first attempt without a click.
            BtnConnect_OnClick(null, null);
        }

        private void Hlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = SystemInfo.GetConnectFaqlUrl();
            Utility.GoURL(url, this);
        }

        /// <summary>Whenever a message is sent to the hwnd defined against the object of the HwndSource class, the HwndSourceHook delegate is called.</summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Message 0 never closes the window, because closeMsg is still 0 before Loaded has
            // run.
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.Warn, "Got WPSGO_CLOSE message, will close.");
                // DialogResult false tells the ShowDialog caller that the window closed without a
                // connection.
                DialogResult = false;
                Close();
            }
            // Leaves handled unset, so every message, the close message included, still goes on to
            // the window's normal processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs the connect rounds with the panel shown and the button disabled. It returns when
        /// there is no internet, when the selector is cancelled, on success, when the window
        /// closes, or after showing the error; the button is enabled again on every path except
        /// success and closing.
        /// </summary>
        private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.Debug, "BtnConnect_OnClick");

            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = false;


            // Without internet the attempt ends before any listening, and the panel and button are
            // restored so the user can try again.
            if (!NativeMethods.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                connectTextPanel.Visibility = Visibility.Collapsed;
                btnConnect.IsEnabled = true;
                return;
            }

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            while (true)
            {
                // Each round broadcasts anew, so ServerAddresses reflects only the answers to this
                // round.
                var listenResult = await listener.ListenAsync(10000, 12345);

                // Closing the window during the await does not stop this loop. IsLoaded is false
                // by then, so the loop returns instead of touching a closed window.
                if (!this.IsLoaded)
                {
                    WriteLog(LOG_LEVEL.Info, "Window was already closed. Will not retry.");
                    return;
                }

                if (listenResult)
                {
                    string selectedAddress;

                    // An empty LastDeviceId means that no device is remembered yet, or that the
                    // branch below has just cleared it.
                    if (string.IsNullOrEmpty(Properties.Settings.Default.LastDeviceId))
                    {
                        // first launch
                        if (listener.ServerAddresses.Count == 1)
                        {
                            selectedAddress = listener.ServerAddresses.First().Address;
                        }
                        else
                        {
                            WriteLog(LOG_LEVEL.Info, "Showing DeviceSelectorWin for multiple choices.");
                            // Modal selector. An empty SelectedAddress means the user chose
                            // nothing, which ends the attempt and enables the button without
                            // showing an error.
                            var deviceSelector = new DeviceSelectorWin(listener.ServerAddresses);
                            deviceSelector.Owner = this;
                            deviceSelector.ShowDialog();
                            selectedAddress = deviceSelector.SelectedAddress;
                            if (string.IsNullOrEmpty(selectedAddress))
                            {
                                connectTextPanel.Visibility = Visibility.Collapsed;
                                btnConnect.IsEnabled = true;
                                stopWatch.Stop();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // not first launch
                        selectedAddress = listener.ServerAddresses.FirstOrDefault(x => x.SN == Properties.Settings.Default.LastDeviceId)?.Address;

                        // udp broadcast response order seems not always fixed, 
                        // so if sn matched response is not 1st in the list, selectedAddress could be null
                        if (string.IsNullOrEmpty(selectedAddress))
                        {
                            // try again
                            if (stopWatch.Elapsed < TimeSpan.FromSeconds(STOP_TIMEOUT))
                            {
                                continue;
                            }

                            // reset device id
                            Properties.Settings.Default.LastDeviceId = null;
                            Properties.Settings.Default.Save();

                            continue;
                        }
                    }

                    WriteLog(LOG_LEVEL.Warn, "Try connecting " + selectedAddress);

                    var conntectResult = await ConnectAsync(selectedAddress);

                    WriteLog(LOG_LEVEL.Warn, "Try connecting result=" + conntectResult);

                    // On success the window stays open. SetDefaultLang, reached through the
                    // subscription made in ConnectAsync, closes it.
                    if (conntectResult)
                    {
                        stopWatch.Stop();
                        return;
                    }

                    if (!this.IsLoaded)
                    {
                        WriteLog(LOG_LEVEL.Warn, "Connect to " + selectedAddress + " failed, window was already closed.");
                        stopWatch.Stop();
                        return;
                    }

                    // For example, a failure 3 s into the loop retries, while a failure at 6 s
                    // shows the error.
                    if (stopWatch.Elapsed <= TimeSpan.FromSeconds(CLEAR_TIMEOUT))
                    {
                        continue;
                    }

                    ShowError();
                    stopWatch.Stop();
                    return;
                }

                // A failed listen shows the error right away, with no retry.
                ShowError();
                stopWatch.Stop();
                return;
            }
        }

        /// <summary>
        /// Connects with the argument 5000 and, on success, saves the address and asks for device
        /// info. It returns the connect result unchanged.
        /// </summary>
        private async Task<bool> ConnectAsync(string address)
        {
            var connected = await ClientManager.ConnectAsync(address, 5000);
            if (connected)
            {
                WriteLog(LOG_LEVEL.Info, "Saving connected address: " + address);
                Properties.Settings.Default.LastAddress = address;
                Properties.Settings.Default.Save();

                WriteLog(LOG_LEVEL.Info, "After connected, requesting device info...");
                // Subscribes before sending the request so the handler is already attached when
                // the response arrives.
                ClientManager.DeviceInfoRespond += ClientManager_DeviceInfoRespond;
                ClientManager.RequestDeviceInfo();
            }

            return connected;
        }

        /// <summary>
        /// Handles a single response and then moves on to setting the language.
        /// ConnectWindow_Closing also removes this handler in case no response arrives.
        /// </summary>
        private void ClientManager_DeviceInfoRespond(object sender, DeviceInfoArgs e)
        {
            WriteLog(LOG_LEVEL.Info, "Got device info after connect.");
            ClientManager.DeviceInfoRespond -= ClientManager_DeviceInfoRespond;

            SetDefaultLang();
        }

        private void ShowError()
        {
            // check again
            ShowFirewallError();

            // Hides the progress text before the modal error dialog opens.
            connectTextPanel.Visibility = Visibility.Collapsed;

            var errorPopup = new ConnectErrorWindow(is3rdPartyExist);

            // window owner
            if (!this.isClosed)
            {
                // Uses the main window's bookmarkWindow as owner when it exists, and otherwise
                // this window. A closed window is never set as owner, which leaves the popup
                // unowned.
                if (((MainWindow)Application.Current.MainWindow)?.bookmarkWindow != null)
                {
                    errorPopup.Owner = ((MainWindow)Application.Current.MainWindow).bookmarkWindow;
                }
                else
                {
                    errorPopup.Owner = Window.GetWindow(this);
                }
            }
            // ShowDialog blocks here until the popup is dismissed. The button is then enabled for
            // a manual retry.
            errorPopup.ShowDialog();
            btnConnect.IsEnabled = true;
        }

        private void ShowFirewallError()
        {
            if (is3rdPartyErrorShown)
                return;

            is3rdPartyErrorShown = true;

            // Runs the firewall query; isActive is received here but not read further.
            is3rdPartyExist = Check3rdPartyFirewallProducts(out bool isActive, out string firewallName);

            if (is3rdPartyExist)
            {
                // Named widthAnimation but targets Height. It grows the window by 40 over 300 ms
                // to make room for the inserted firewall text.
                var widthAnimation = new DoubleAnimation(this.Height,
                                                         this.Height + 40,
                                                         new Duration(TimeSpan.FromMilliseconds(300)));

                Storyboard.SetTarget(widthAnimation, this);
                Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.HeightProperty));

                var storyboard = new Storyboard();
                storyboard.Children.Add(widthAnimation);
                storyboard.Begin();

                string text1 = Properties.Resources.ConnectTextAntivirus1;
                // The resource holds literal backslash-n sequences, which are turned into real
                // line breaks here.
                string text2 = Properties.Resources.ConnectTextAntivirus2.Replace("\\n", "\n");
                var pText1 = new Run(text1);
                var pText2 = new Bold(new Run(firewallName));
                var pText3 = new Run(text2);
                // The three inlines are inserted in order before run4, so the paragraph reads
                // text1, the bold firewall name, text2, then run4.
                this.paragraph4.Inlines.InsertBefore(run4, pText1);
                this.paragraph4.Inlines.InsertBefore(run4, pText2);
                this.paragraph4.Inlines.InsertBefore(run4, pText3);
            }
        }

        /// <summary>
        /// Removes itself so it runs once, asks for device info again, then closes with
        /// DialogResult true if the window is still loaded.
        /// </summary>
        private void ClientManager_LanguageSet(object sender, RespondArgs e)
        {
            ClientManager.LanguageSet -= ClientManager_LanguageSet;
            ClientManager.RequestDeviceInfo();
            this.Dispatcher.Invoke(() =>
            {
                if (this.IsLoaded)
                {
                    DialogResult = true;
                    Close();
                }
            });
        }

        /// <summary>
        /// Sends the saved scan language and orientation, mapped to an OCR language id, then closes
        /// the window without waiting for a reply.
        /// </summary>
        private void SetDefaultLang()
        {
            SetLanguageRequest languageRequest = new SetLanguageRequest
            {
                LanguageId = Translate.Languages.LanguageCodeToOcrId(Properties.Settings.Default.LastScanLang, Properties.Settings.Default.LastScanLangOrientation)
            };

            WriteLog(LOG_LEVEL.Info, "SetDefaultLang() " + Properties.Settings.Default.LastScanLang + " id=" + languageRequest.LanguageId);

            ClientManager.RequestSetLanguage(languageRequest);

            // DialogResult and Close have to run on the window's thread, so they go through its
            // Dispatcher. The IsLoaded check skips them once the window has already closed.
            this.Dispatcher.Invoke(() =>
            {
                if (this.IsLoaded)
                {
                    DialogResult = true;
                    Close();
                }
            });
        }

        /// <summary>
        /// Tags every entry from this window with the "Connect" category.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Connect", level, log);
        }

        /// <summary>
        /// Queries WMI on the local machine for the first registered firewall product. It returns
        /// true if one exists, with its display name in name and active set for one specific
        /// productState; on any error it logs and keeps whatever values were already set.
        /// </summary>
        private static bool Check3rdPartyFirewallProducts(out bool active, out string name)
        {
            bool result = false;
            active = false;
            name = null;

            WriteLog(LOG_LEVEL.Info, "Check3rdPartyFirewallProducts()...");

            try
            {
                // A major OS version above 5 selects the SecurityCenter2 namespace, and older
                // versions use SecurityCenter.
                string scope = (Environment.OSVersion.Version.Major > 5) ? "SecurityCenter2" : "SecurityCenter";
                ManagementScope wmiScope = new ManagementScope(string.Format(@"\\{0}\root\{1}", "localhost", scope), null);
                wmiScope.Connect();
                ObjectQuery oQuery = new ObjectQuery("SELECT * FROM FirewallProduct");
                using ManagementObjectSearcher SearchProcedure = new ManagementObjectSearcher(wmiScope, oQuery);
                using ManagementObjectCollection products = SearchProcedure.Get();

                // Only the first product is read, because of the break at the end of the loop
                // body. result becomes true as soon as one product exists.
                foreach (var item in products)
                {
                    result = true;
                    name = item["displayName"].ToString();
                    Console.WriteLine("{0,-35} {1,-40}", "Firewall Name", item["displayName"]);

                    // Below major version 6 only the enabled value is printed, and active stays
                    // false.
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        Console.WriteLine("{0,-35} {1,-40}", "Enabled", item["enabled"]);
                    }
                    else
                    {
                        var status = item["productState"]?.ToString();
                        // active is set only for this exact productState string; every other state
                        // leaves it false.
                        if (status == "266240")
                        {
                            active = true;
                            Console.WriteLine("{0,-35} {1,-40} (Active)", "State", status);
                        }
                        Console.WriteLine("{0,-35} {1,-40}", "State", status);
                        WriteLog(LOG_LEVEL.Warn, $"Found firewall name={name}, state={status}.");
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                // Failures in the WMI connect, the query or reading displayName are logged here.
                // result and name keep the values they had before the failure.
                string mse = string.Format("Exception {0} Trace {1}", ex.Message, ex.StackTrace);
                Console.WriteLine(mse);
                WriteLog(LOG_LEVEL.Error, $"Check error: {mse}");
            }

            WriteLog(LOG_LEVEL.Info, "Check3rdPartyFirewallProducts()... done.");

            return result;
        }
    }
}
