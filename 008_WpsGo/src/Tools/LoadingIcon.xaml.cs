/*
 * Starts the storyboard from the control's beginSt resource whenever the control becomes visible,
 * and stops it when the control is hidden or collapsed.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpsGo.Tools
{
    public partial class LoadingIcon : UserControl
    {
#pragma warning disable CS0414
        private System.Windows.Media.Animation.Storyboard storyboard;
        System.Windows.Media.Animation.DoubleAnimation animation;
        System.Windows.Media.Animation.BeginStoryboard sb;
#pragma warning restore CS0414

        public LoadingIcon()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which loads the resources that FindResource
            // searches.
            sb = FindResource("beginSt") as System.Windows.Media.Animation.BeginStoryboard;
            IsVisibleChanged += (object sender, DependencyPropertyChangedEventArgs e) =>
            {
                if (Visibility == Visibility.Visible) sb.Storyboard.Begin();
                else sb.Storyboard.Stop();
            };
        }
    }
}
