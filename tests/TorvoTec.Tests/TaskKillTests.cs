/*
 * Copies /bin/sleep twice under different file names, so the two processes get different names. It
 * then calls Taskkill with one of those names plus ".exe", and with a name that no process has,
 * and checks that only the named process ends.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TorvoTec.Tests
{
    public class TaskKillTests
    {
        private static Process StartCopyOfSleep(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // The process takes its name from the copied file, so "tvkilled" and "tvkept" can be
            // told apart.
            File.Copy("/bin/sleep", path);
            return Process.Start(path, "60");
        }

        [Fact]
        public void Taskkill_EndsProcessesOfThatImageNameOnly()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Process target = StartCopyOfSleep(folder, "tvkilled");
            Process other = StartCopyOfSleep(folder, "tvkept");
            try
            {
                // Taskkill strips the ".exe", so this matches the process named tvkilled.
                TaskKill.Taskkill("tvkilled.exe");
                // No process has this name, so the call must do nothing and must not throw.
                TaskKill.Taskkill("tvabsent.exe");

                Assert.True(target.WaitForExit(5000));
                Assert.False(other.HasExited);
            }
            finally
            {
                // Only the surviving process needs ending here, because the other one has already
                // exited.
                other.Kill();
                Directory.Delete(folder, true);
            }
        }
    }
}
