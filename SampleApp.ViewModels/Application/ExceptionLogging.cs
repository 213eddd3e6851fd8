using System;
using System.IO;

namespace XBRLReportApp.Application
{
    /// <summary>
    /// Appends messages with their time to the program's log file.
    /// </summary>
    public static class ExceptionLogging
    {
        public static string LogFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");

        public static void LogFileWrite(string message)
        {
            File.AppendAllText(LogFileName, DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
