/*
 * Writes timestamped, level-tagged lines to a daily log file in a "logs" folder under the given
 * base directory. Initialize must run first: it creates the folder, deletes stale logs and opens
 * the writer. Until then, or after Close, writes do nothing because the writer is null. Write and
 * Close share one lock, and file errors are caught and ignored.
 */
using System;
using System.IO;
using System.Text;

namespace MenuTester
{
    internal static class AppLogger
    {
        /// <summary>
        /// Guards _writer in Write and Close; Close calls Info while holding it, which works
        /// because a thread can re-enter a lock it already holds.
        /// </summary>
        private static readonly object _lock = new();
        private static StreamWriter? _writer;

        public static void Initialize(string baseDir)
        {
            try
            {
                string logsDir = Path.Combine(baseDir, "logs");
                Directory.CreateDirectory(logsDir);
                PurgeOldLogs(logsDir);
                // Every session on the same local day appends to one file; a session running past
                // midnight keeps writing to the file it opened.
                string logPath = Path.Combine(logsDir, $"menu-tester-{DateTime.Now:yyyy-MM-dd}.log");
                // AutoFlush sends each line to disk right away, so a crash loses at most the line
                // being written.
                _writer = new StreamWriter(logPath, append: true, Encoding.UTF8) { AutoFlush = true };
                Info("=== Session started ===");
            }
            catch (Exception) { }
        }

        public static void Info(string message)  => Write("INFO ", message);

        public static void Error(string message, Exception? ex = null)
        {
            // With an exception, the line reads "message | TypeName: text", then the stack trace
            // on a new line.
            string detail = ex is not null ? $"{message} | {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}" : message;
            Write("ERROR", detail);
        }

        public static void Close()
        {
            lock (_lock)
            {
                try
                {
                    if (_writer is not null)
                    {
                        Info("=== Session closed ===");
                        _writer.Flush();
                        _writer.Close();
                        _writer = null;
                    }
                }
                catch (Exception) { }
            }
        }

        private static void Write(string level, string message)
        {
            lock (_lock)
            {
                try
                {
                    _writer?.WriteLine($"[{level}] {DateTime.Now:yyyy-MM-dd HH:mm:ss} | {message}");
                }
                catch (Exception) { }
            }
        }

        private static void PurgeOldLogs(string logsDir)
        {
            try
            {
                // Deletes matching logs last written more than ten days ago; the first failure
                // silently stops the purge.
                var cutoff = DateTime.Now.AddDays(-10);
                foreach (string file in Directory.GetFiles(logsDir, "menu-tester-*.log"))
                {
                    if (File.GetLastWriteTime(file) < cutoff)
                        File.Delete(file);
                }
            }
            catch (Exception) { }
        }
    }
}
