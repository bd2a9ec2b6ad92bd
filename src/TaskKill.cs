/*
 * Ends running processes by image name, as "taskkill /IM name" does.
 */
using System.Diagnostics;
using System.IO;

namespace TorvoTec
{
    static class TaskKill
    {
        /// <summary>
        /// Ends every process whose image name is imageName, for example "DCv2.exe" for the
        /// process named DCv2. Does nothing when none runs.
        /// </summary>
        public static void Taskkill(string imageName)
        {
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(imageName)))
            {
                process.Kill();
            }
        }
    }
}
