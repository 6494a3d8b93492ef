/*
 * Shows the given text in a dialog; OK closes it with DialogResult true, while Cancel closes it
 * without setting DialogResult, so ShowDialog returns false.
 */
using System.Windows;

namespace WpsGo
{
    /// <summary>
    /// ListFilePreview.xaml 的交互逻辑
    /// </summary>
    public partial class ListFilePreview
    {
        public ListFilePreview(string text)
        {
            InitializeComponent();

            textBox.Text = text;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
