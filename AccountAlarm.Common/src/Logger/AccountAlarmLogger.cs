/*
 * Writes log entries as lines appended to one file under the user's application data folder,
 * implementing IAbLog. A single shared instance is created lazily through Instance. Every level
 * method passes a level tag to the static Write, which holds the same lock used for creating the
 * instance, so appends from concurrent threads do not interleave.
 */
using System;
using System.IO;
using AbLog.Commons.Interfaces;

namespace AccountAlarm.Common.Logger
{
    public class AccountAlarmLogger : IAbLog
    {
        private static readonly object _lock = new object();

        private static AccountAlarmLogger _instance;

        /// <summary>
        /// Every entry is appended to this file in the user's application data folder.
        /// </summary>
        public static string LogFile => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AccountAlarm", "AccountAlarm.log");

        public static AccountAlarmLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Checking again inside the lock stops two threads that both saw null from
                        // each creating an instance.
                        if (_instance == null)
                        {
                            _instance = new AccountAlarmLogger();
                        }
                    }
                }
                return _instance;
            }
        }

        public void Info(string message) => Write("INFO", message);

        public void Debug(string message) => Write("DEBUG", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(Exception exception) => Write("ERROR", exception.ToString());

        public void Error(string message, Exception exception) => Write("ERROR", message + ": " + exception);

        private static void Write(string level, string message)
        {
            lock (_lock)
            {
                // The folder is created on every write, so the first entry, or one written after
                // the folder was deleted, does not fail.
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
