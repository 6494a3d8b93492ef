namespace WpsGo.Translate
{
    /// <summary>
    /// Text direction of a scan language; Default is a language without vertical scanning.
    /// </summary>
    public enum Orientation
    {
        Default,
        Horizontal,
        Vertical
    }
}
