using System;

namespace SQLDataCollector
{
    static class Program
    {
        /// <summary>
        /// The form sends its row and closes inside its constructor, so nothing is left to run.
        /// GetCommandLineArgs keeps the program's own path first, which MainForm skips.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new MainForm(Environment.GetCommandLineArgs());
        }
    }
}
