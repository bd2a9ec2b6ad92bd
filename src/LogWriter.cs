/*
 * Appends timestamped, tab-separated lines to a log file in the application's base directory,
 * creating the file when absent.
 */
using System;

namespace TorvoTec
{
    class LogWriter
    {
        private string FileName = "";

        public LogWriter(string _FileName)
        {
            this.FileName = _FileName;
        }

        public void Log_Write(string writeData)
        {
            System.IO.File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + FileName, DateTime.Now + "\t" + writeData + Environment.NewLine);
        }

    }
}
