namespace PPTranslationCSharp
{
    /// <summary>
    /// Debug output of the dictionaries, through System.Diagnostics.Trace.
    /// </summary>
    static class MyTracer
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
