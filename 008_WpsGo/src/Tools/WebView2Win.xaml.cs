/*
 * Code-behind for a WPF window whose layout comes from its paired XAML markup.
 */
using Microsoft.Web.WebView2.Core;
using System.Windows;
using System.Windows.Controls;

namespace WpsGo.Tools
{
    /// <summary>
    /// WebView2Win.xaml 的交互逻辑
    /// </summary>
    public partial class WebView2Win : Window
    {
        public WebView2Win()
        {
            // Builds the XAML-defined content; named elements are unusable until this call has
            // run.
            InitializeComponent();
        }
    }
}
