/*
 * Write puts the library text into a fresh temporary file and returns its path, which the caller
 * must delete. DebugOutput runs an action with an extra trace listener attached and returns what
 * the action wrote.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ClassLibraryTests
{
    /// <summary>
    /// Writes the tests' library file of three records, and reads what a call writes to the debug output.
    /// </summary>
    public static class TestLibrary
    {
        public static string Write()
        {
            string path = Path.GetTempFileName();
            // Records are separated by an empty line. Each "Num Peaks" line is followed by that
            // many "mass intensity" lines, and Blank has none.
            File.WriteAllText(path, string.Join("\n",
                "Name: Methane", "Synon: Marsh gas", "Synon: R 50", "Formula: CH4", "MW: 16", "CAS#: 74-82-8",
                "Text: from the test", "Flags: F1", "Filter: none", "Comments: simplest alkane", "DB#: 7",
                "Num Peaks: 3", "12 30", "15 880", "16 999", "",
                "Name: Blank", "Num Peaks: 0", "",
                "Name: Water", "Formula: H2O", "MW: 18", "Num Peaks: 2", "17 212", "18 999", ""));
            return path;
        }

        public static string DebugOutput(Action action)
        {
            StringWriter output = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(output);
            // Debug and Trace share one listener collection, so Debug.WriteLine from QPDebug
            // reaches this writer. The finally removes the listener even when the action throws,
            // so later writes are not captured.
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return output.ToString();
        }
    }
}
