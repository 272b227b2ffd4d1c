using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace RensaRix.Shared
{
    public static partial class Logger
    {
        private static readonly object FileLock = new object();
        private static string LastLine;

        /// <summary>
        /// Every access recreates the Logs folder if missing, so deleting it while the app runs
        /// does not stop logging.
        /// </summary>
        private static string LogFile => Path.Combine(Directory.CreateDirectory(Path.Combine(Utilities.ConfigFolder, "Logs")).FullName, "RensaRix.log");

        /// <summary>
        /// filter: skip a message identical to the one logged just before; include_tab: indent the message under the previous one;
        /// writeToFile: a log file to write to instead of the app's
        /// </summary>
        public static void Log(Type type, string message, bool writeConsole = true, bool writeFile = true, string writeToFile = null,
            [CallerMemberName] string callerMemberName = "", bool toDebug = false, bool filter = true, bool include_tab = false)
        {
            string entry = $"{type.Name}.{callerMemberName}: {(include_tab ? "\t" : "")}{message}";
            // One lock covers both the duplicate check and the append. Concurrent calls neither
            // interleave lines nor race on LastLine.
            lock (FileLock)
            {
                // The comparison excludes the timestamp, so a repeat is dropped however much later
                // it comes. LastLine updates even when every output is switched off.
                if (filter && entry == LastLine)
                    return;
                LastLine = entry;

                string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {entry}";
                if (writeFile)
                    File.AppendAllText(writeToFile ?? LogFile, line + Environment.NewLine);
                if (writeConsole)
                    Console.WriteLine(line);
                if (toDebug)
                    System.Diagnostics.Debug.WriteLine(line);
            }
        }

        /// <summary>
        /// IsDebug: the exception goes to the debug output only, not to the log file; showAlert / isCriticalAlert mark the entry and show it to the user
        /// </summary>
        public static void Log(Type type, Exception exception, bool IsDebug = false, bool showAlert = false, string writeToFile = null,
            [CallerMemberName] string callerMethod = "", bool isCriticalAlert = false)
        {
            string mark = isCriticalAlert ? "[CRITICAL] " : showAlert ? "[ALERT] " : "";
            // Exception entries skip the duplicate filter and always reach debug output. IsDebug
            // only suppresses the console and file.
            Log(type, mark + exception, writeConsole: !IsDebug, writeFile: !IsDebug, writeToFile, callerMethod, toDebug: true, filter: false);
            if (showAlert || isCriticalAlert)
                ShowAlert(exception.Message, isCriticalAlert);
        }

        /// <summary>
        /// tells the user; the app that shows windows implements it
        /// </summary>
        static partial void ShowAlert(string message, bool isCriticalAlert);
    }
}
