using System.Windows.Controls;

namespace WpsGo.Controls
{
    /// <summary>
    /// The busy indicator the bookmark preview shows while a dictionary page loads.
    /// </summary>
    public class CircularProgressBar : ProgressBar
    {
        public CircularProgressBar()
        {
            IsIndeterminate = true;
            Width = 120;
            Height = 10;
        }
    }
}
