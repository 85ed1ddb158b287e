using System;
using System.IO;

namespace WritingHelper
{
    /// <summary>
    /// Writes errors to a log file in the user's application data folder, where a user can find
    /// and send it.
    /// </summary>
    public static class ErrorHandler
    {
        public static string LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Claro Software", "TalsatecWritingHelper", "error.log");

        public static void LogError(Exception exception)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + exception + Environment.NewLine + Environment.NewLine);
            }
            catch
            {
                Console.WriteLine(exception);
            }
        }
    }
}
