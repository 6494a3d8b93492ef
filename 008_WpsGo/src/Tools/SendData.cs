namespace WpsGo.Tools
{
    /// <summary>
    /// Names of the values MatomoAnalytics keeps in the registry; Uuid holds the user id.
    /// </summary>
    internal class SendData
    {
        public string Uuid;
    }
}
