/*
 * Lists the UdpPackage entries passed to the constructor and, once the user picks one, exposes
 * that entry's Address through SelectedAddress.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpsClient;

namespace WpsGo.Tools
{
    /// <summary>
    /// Interaction logic for DeviceSelectorWin.xaml
    /// </summary>
    public partial class DeviceSelectorWin : Window
    {
        public string SelectedAddress { get; private set; }

        public DeviceSelectorWin(List<UdpPackage> addresses)
        {
            InitializeComponent();

            ipListBox.ItemsSource = addresses;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IpListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking any entry closes the window at once with DialogResult true, which requires
            // the window to have been opened with ShowDialog. Cancel closes without setting it, so
            // SelectedAddress stays null.
            if (ipListBox.SelectedItem is UdpPackage device)
            {
                SelectedAddress = device.Address;
                DialogResult = true;
                Close();
            }
        }
    }
}
