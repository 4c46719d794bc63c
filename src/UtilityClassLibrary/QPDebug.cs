namespace UtilityClassLibrary
{
    /// <summary>
    /// Formats a line and writes it to the debug output.
    /// </summary>
    public static class QPDebug
    {
        public static void WriteLine(string format, params object[] args)
        {
            System.Diagnostics.Debug.WriteLine(string.Format(format, args));
        }
    }
}
