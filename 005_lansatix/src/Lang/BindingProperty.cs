namespace lansatix.Lang
{
  /// <summary>
  /// The status texts the helper's windows show (English). App.xaml keeps one in its resources
  /// as "BProperty", where InstallTTS finds it.
  /// </summary>
  public class BindingProperty
  {
    public string Installing_Status { get; } = "Installing the speech components, please wait...";
    public string Repairing_Status { get; } = "Repairing the speech components, please wait...";
  }
}
