/*
 * Shows the dialog that reports a failed connection, with a stock Windows icon beside the message.
 * IconUtilities asks Shell32 for the stock icon that matches a MessageBoxImage, copies it into a
 * GDI+ bitmap, re-encodes it as PNG in memory and loads that into a WPF BitmapImage; any failure
 * yields null. ConnectErrorWindow builds its text in the constructor, adding a firewall paragraph
 * with a help link when asked to, then sets its image from GetIcon. Both hyperlink handlers ignore
 * the link's own target and open a URL from SystemInfo through Utility.GoURL, passing this window.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using WpsCommon;
using WpsGo.Tools;

namespace WpsGo
{
    /// <summary>
    /// Interop helpers that turn Windows shell icons and GDI+ icons into WPF image sources,
    /// releasing the native handles each conversion creates.
    /// </summary>
    internal static class IconUtilities
    {
        /// <summary>
        /// The native struct reserves this many UTF-16 characters inline for szPath, so the size
        /// computed from SHSTOCKICONINFO only matches what Shell32 expects if this stays at the
        /// same value.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Returns an HRESULT rather than setting the last error, and fills psii, whose cbSize must
        /// already hold the struct size.
        /// </summary>
        [DllImport("Shell32.dll", SetLastError = false)]
        private static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        /// <summary>
        /// SetLastError is true so the Win32Exception thrown in ToImageSource can pick up the
        /// failing error code.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Maps the message box image to a shell stock icon and returns it as a fully loaded
        /// BitmapImage, or null if any step fails.
        /// </summary>
        public static BitmapImage GetIcon(MessageBoxImage icon)
        {
            // cbSize must be set before the call, because Shell32 uses it to check the layout of
            // the struct it fills.
            SHSTOCKICONINFO info = new SHSTOCKICONINFO { cbSize = (UInt32)Marshal.SizeOf(typeof(SHSTOCKICONINFO)) };
            SHSTOCKICONID id;
            
            // MessageBoxImage.Error and Stop have the same value as Hand, Warning the same as
            // Exclamation, and Information the same as Asterisk, so Information gives SIID_INFO.
            // Unknown values fall back to the same document icon as None.
            switch(icon)
            {
                case MessageBoxImage.None:
                    id = SHSTOCKICONID.SIID_DOCNOASSOC;
                    break;
                case MessageBoxImage.Hand:
                    id = SHSTOCKICONID.SIID_ERROR;
                    break;
                case MessageBoxImage.Question:
                    id = SHSTOCKICONID.SIID_HELP;
                    break;
                case MessageBoxImage.Exclamation:
                    id = SHSTOCKICONID.SIID_WARNING;
                    break;
                case MessageBoxImage.Asterisk:
                    id = SHSTOCKICONID.SIID_INFO;
                    break;
                default:
                    id = SHSTOCKICONID.SIID_DOCNOASSOC;
                    break;
            }

            try
            {
                // ThrowExceptionForHR throws for a failing HRESULT, and the catch below then
                // returns null. SHGSI_LARGEICON is 0, so passing only SHGSI_ICON asks for the
                // large icon.
                Marshal.ThrowExceptionForHR(SHGetStockIconInfo(id, SHGSI.SHGSI_ICON, ref info));

                // The bitmap is a copy, so the stock icon handle in info.hIcon is released at once.
                using System.Drawing.Icon stockIcon = System.Drawing.Icon.FromHandle(info.hIcon);
                using System.Drawing.Bitmap bitmap = stockIcon.ToBitmap();
                DestroyIcon(info.hIcon);

                using (MemoryStream ms = new MemoryStream())
                {
                    // PNG keeps the icon's alpha channel, so the transparent edges survive when
                    // WPF decodes the stream.
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // Rewinds the stream after Save so the decoder reads from the first byte.
                    ms.Position = 0;
                    BitmapImage image = new BitmapImage();

                    image.BeginInit();
                    image.StreamSource = ms;
                    // OnLoad decodes the whole image during EndInit, so the image still has its
                    // pixels after the using block disposes the MemoryStream.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();

                    return image;
                }
            }
            catch 
            {
                // Returning null leaves the caller's Image without a source rather than raising
                // the error.
                return null;            
            }
        }

        /// <summary>
        /// Flag values passed unchanged to SHGetStockIconInfo; GetIcon uses only SHGSI_ICON.
        /// </summary>
        [Flags]
        private enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_SMALLICON = 0x000000001,
            SHGSI_SHELLICONSIZE = 0x000000004
        };

        /// <summary>
        /// Numbers sent as-is to Shell32, so each member must keep its value. The gaps in the
        /// sequence have no members here.
        /// </summary>
        private enum SHSTOCKICONID : uint
        {
            SIID_DOCNOASSOC = 0,
            SIID_DOCASSOC = 1,
            SIID_APPLICATION = 2,
            SIID_FOLDER = 3,
            SIID_FOLDEROPEN = 4,
            SIID_DRIVE525 = 5,
            SIID_DRIVE35 = 6,
            SIID_DRIVEREMOVE = 7,
            SIID_DRIVEFIXED = 8,
            SIID_DRIVENET = 9,
            SIID_DRIVENETDISABLED = 10,
            SIID_DRIVECD = 11,
            SIID_DRIVERAM = 12,
            SIID_WORLD = 13,
            SIID_SERVER = 15,
            SIID_PRINTER = 16,
            SIID_MYNETWORK = 17,
            SIID_FIND = 22,
            SIID_HELP = 23,
            SIID_SHARE = 28,
            SIID_LINK = 29,
            SIID_SLOWFILE = 30,
            SIID_RECYCLER = 31,
            SIID_RECYCLERFULL = 32,
            SIID_MEDIACDAUDIO = 40,
            SIID_LOCK = 47,
            SIID_AUTOLIST = 49,
            SIID_PRINTERNET = 50,
            SIID_SERVERSHARE = 51,
            SIID_PRINTERFAX = 52,
            SIID_PRINTERFAXNET = 53,
            SIID_PRINTERFILE = 54,
            SIID_STACK = 55,
            SIID_MEDIASVCD = 56,
            SIID_STUFFEDFOLDER = 57,
            SIID_DRIVEUNKNOWN = 58,
            SIID_DRIVEDVD = 59,
            SIID_MEDIADVD = 60,
            SIID_MEDIADVDRAM = 61,
            SIID_MEDIADVDRW = 62,
            SIID_MEDIADVDR = 63,
            SIID_MEDIADVDROM = 64,
            SIID_MEDIACDAUDIOPLUS = 65,
            SIID_MEDIACDRW = 66,
            SIID_MEDIACDR = 67,
            SIID_MEDIACDBURN = 68,
            SIID_MEDIABLANKCD = 69,
            SIID_MEDIACDROM = 70,
            SIID_AUDIOFILES = 71,
            SIID_IMAGEFILES = 72,
            SIID_VIDEOFILES = 73,
            SIID_MIXEDFILES = 74,
            SIID_FOLDERBACK = 75,
            SIID_FOLDERFRONT = 76,
            SIID_SHIELD = 77,
            SIID_WARNING = 78,
            SIID_INFO = 79,
            SIID_ERROR = 80,
            SIID_KEY = 81,
            SIID_SOFTWARE = 82,
            SIID_RENAME = 83,
            SIID_DELETE = 84,
            SIID_MEDIAAUDIODVD = 85,
            SIID_MEDIAMOVIEDVD = 86,
            SIID_MEDIAENHANCEDCD = 87,
            SIID_MEDIAENHANCEDDVD = 88,
            SIID_MEDIAHDDVD = 89,
            SIID_MEDIABLURAY = 90,
            SIID_MEDIAVCD = 91,
            SIID_MEDIADVDPLUSR = 92,
            SIID_MEDIADVDPLUSRW = 93,
            SIID_DESKTOPPC = 94,
            SIID_MOBILEPC = 95,
            SIID_USERS = 96,
            SIID_MEDIASMARTMEDIA = 97,
            SIID_MEDIACOMPACTFLASH = 98,
            SIID_DEVICECELLPHONE = 99,
            SIID_DEVICECAMERA = 100,
            SIID_DEVICEVIDEOCAMERA = 101,
            SIID_DEVICEAUDIOPLAYER = 102,
            SIID_NETWORKCONNECT = 103,
            SIID_INTERNET = 104,
            SIID_ZIPFILE = 105,
            SIID_SETTINGS = 106,
            SIID_DRIVEHDDVD = 132,
            SIID_DRIVEBD = 133,
            SIID_MEDIAHDDVDROM = 134,
            SIID_MEDIAHDDVDR = 135,
            SIID_MEDIAHDDVDRAM = 136,
            SIID_MEDIABDROM = 137,
            SIID_MEDIABDR = 138,
            SIID_MEDIABDRE = 139,
            SIID_CLUSTEREDDRIVE = 140,
            SIID_MAX_ICONS = 175
        }

        /// <summary>
        /// Sequential layout with Unicode strings makes szPath marshal as an inline UTF-16 buffer,
        /// matching the struct that Shell32 fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public UInt32 cbSize;
            public IntPtr hIcon;
            public Int32 iSysIconIndex;
            public Int32 iIcon;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPath;
        }

        /// <summary>
        /// Extension method that copies a GDI+ icon into a WPF ImageSource by way of a temporary
        /// GDI bitmap handle.
        /// </summary>
        public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            System.Drawing.Bitmap bitmap = icon.ToBitmap();
            // GetHbitmap creates a GDI object that the garbage collector does not track, so it has
            // to be freed with DeleteObject below.
            IntPtr hBitmap = bitmap.GetHbitmap();
            // The pixels are copied into the new BitmapSource, which is why the GDI handle can be
            // deleted right after this call.
            System.Windows.Media.ImageSource wpfBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap, IntPtr.Zero, Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // A failed delete throws a Win32Exception built from the last error that DeleteObject
            // recorded.
            if (!DeleteObject(hBitmap))
            {
                throw new System.ComponentModel.Win32Exception();
            }

            return wpfBitmap;
        }
    }

    /// <summary>
    /// Interaction logic for ConnectErrorWindow.xaml
    /// </summary>
    public partial class ConnectErrorWindow : Window
    {
        /// <summary>
        /// Asterisk maps to SIID_INFO in GetIcon, so the window shows the information icon.
        /// </summary>
        MessageBoxImage icon = MessageBoxImage.Asterisk;

        /// <summary>
        /// When is3rdPartyExist is true, a firewall notice with a help link is appended to the
        /// message before the icon is set.
        /// </summary>
        public ConnectErrorWindow(bool is3rdPartyExist)
        {
            InitializeComponent();

            if (is3rdPartyExist)
            {
                // Adds the extra text to the existing run2 on a new line.
                run2.Text += "\n" + Properties.Resources.ConnectErrorMsg1;
                var run = new Run(Properties.Resources.ConnectErrorMsg2);
                var Hlink = new Hyperlink(run);
                Hlink.NavigateUri = new Uri("https://helpdesk.example/hc/en-us/articles/4403668482329");
                // The handler opens the firewall URL from SystemInfo, not the NavigateUri set on
                // the line above.
                Hlink.RequestNavigate += Hlink_RequestNavigate2;

                var run3 = new Run(Properties.Resources.ConnectErrorMsg3);
                // The link and then run3 go after the inlines already in p1, so the sentence reads
                // the link text followed by its trailing text.
                p1.Inlines.Add(Hlink);
                p1.Inlines.Add(run3);
            }

            // None hides the image element and returns before GetIcon, so no shell call is made.
            switch (icon)
            {
                case MessageBoxImage.None:
                    this.messageBoxImage.Visibility = Visibility.Collapsed;
                    return;
                default:
                    break;
            }

            this.messageBoxImage.Source = IconUtilities.GetIcon(icon);
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Ignores e.Uri and opens the connect FAQ URL that SystemInfo returns.
        /// </summary>
        private void Hlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = SystemInfo.GetConnectFaqlUrl();
            Utility.GoURL(url, this);
        }

        /// <summary>
        /// Ignores e.Uri and opens the firewall FAQ URL that SystemInfo returns.
        /// </summary>
        private void Hlink_RequestNavigate2(object sender, RequestNavigateEventArgs e)
        {
            var url = SystemInfo.GetFirewallFaqlUrl();
            Utility.GoURL(url, this);
        }

        /// <summary>
        /// Passes true to MailToUtility.SendSupportMail to start a support mail.
        /// </summary>
        private void BtnSupport_OnClick(object sender, RoutedEventArgs e) => MailToUtility.SendSupportMail(true);
    }
}
