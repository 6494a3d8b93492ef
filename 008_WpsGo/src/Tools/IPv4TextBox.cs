using System.Windows.Controls;

namespace WpsGo.Tools
{
    /// <summary>
    /// The box where the user types the pen's IPv4 address, e.g. 192.168.1.20.
    /// </summary>
    public class IPv4TextBox : TextBox
    {
        public string Address
        {
            get => Text.Trim();
            set => Text = value;
        }
    }
}
