/*
 * Each test works in its own temporary folder and sets HID_PANEL_DIR to a "panel" subfolder, which
 * is not created at first. The device counts as unplugged until MakePanel creates that subfolder
 * and its two version files. StartPanel then calls Init and waits for a connect event. The event
 * handlers record each progress value and signal each connect, and Dispose closes the device
 * before it deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace TorvoTec.Tests
{
    /// <summary>
    /// Drives Class_TouchPanel_4483 as MainWindow does, on the panel stand-in in stubs/, whose
    /// panel is the folder named by HID_PANEL_DIR.
    /// </summary>
    public class TouchPanelTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh random folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string panel;
        private readonly Class_TouchPanel_4483 device = new Class_TouchPanel_4483();
        /// <summary>
        /// Each Set releases only one WaitOne, so each later wait needs a new connect event.
        /// </summary>
        private readonly AutoResetEvent connected = new AutoResetEvent(false);
        private readonly List<int> progress = new List<int>();

        public TouchPanelTests()
        {
            panel = Path.Combine(folder, "panel");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("HID_PANEL_DIR", panel);
            device.Event_UpdateFile += (sender, e) => progress.Add((int)sender);
            device.Event_On4483ConnectChanged += (sender, e) =>
            {
                // The event also fires on disconnect; only a connect signals the waiting test.
                if (device.IsConnected_4483)
                {
                    connected.Set();
                }
            };
        }

        public void Dispose()
        {
            device.CloseDevice();
            Directory.Delete(folder, true);
        }

        private string WriteFile(string path, int length, params byte[] head)
        {
            byte[] data = new byte[length];
            // Seeding Random with the length makes the content repeat between runs. The head bytes
            // then overwrite the start of the data, which is where the version numbers are read
            // from.
            new Random(length).NextBytes(data);
            Array.Copy(head, data, head.Length);
            File.WriteAllBytes(path, data);
            return path;
        }

        private void MakePanel()
        {
            Directory.CreateDirectory(panel);
            // The bytes 01 01 24 20, read little-endian, give firmware version 0x20240101.
            WriteFile(Path.Combine(panel, "conprog.bin"), 64, 0x01, 0x01, 0x24, 0x20);
            // The bytes 0B 00 give data version 11.
            WriteFile(Path.Combine(panel, "NAND_FAT.bin"), 64, 0x0B, 0x00);
        }

        private void StartPanel()
        {
            MakePanel();
            device.Init();
            // The bound makes a missing connect fail the test after 10 seconds instead of hanging
            // it.
            Assert.True(connected.WaitOne(10000));
        }

        [Fact]
        public void Init_ConnectsAndReadsVersions()
        {
            StartPanel();

            uint fwVer, backLight, lcmDir, statusCode;
            int flashVer;
            Assert.True(device.IsConnected_4483);
            Assert.True(device.GetDeviceInfo(out fwVer, out backLight, out lcmDir, out statusCode));
            Assert.True(device.GetFlashVersion(out flashVer));
            Assert.Equal("20240101", fwVer.ToString("X"));
            // The format "D5" pads 11 to "00011".
            Assert.Equal("00011", flashVer.ToString("D5"));

            // The heartbeat asks for the device info while the window asks for the versions.
            bool infoRead = true, versionRead = true;
            // Both callers' replies pass through a single reply queue. A request that got the
            // other caller's reply would show up as a false return or as a version other than 11.
            Thread heartbeat = new Thread(() =>
            {
                uint fw, light, dir, status;
                for (int i = 0; i < 5000; i++)
                {
                    infoRead &= device.GetDeviceInfo(out fw, out light, out dir, out status);
                }
            });
            heartbeat.Start();
            for (int i = 0; i < 5000; i++)
            {
                versionRead &= device.GetFlashVersion(out flashVer) && flashVer == 11;
            }
            heartbeat.Join();
            Assert.True(infoRead && versionRead);
        }

        [Fact]
        public void UpdateFile_Firmware_IsStoredAndReportedAfterRestart()
        {
            StartPanel();
            // The head 05 01 24 20 should read back as 0x20240105 after the panel restarts.
            string binfile = WriteFile(Path.Combine(folder, "conprog_20240105.bin"), 5000, 0x05, 0x01, 0x24, 0x20);

            Assert.True(device.UpdateFile(binfile, "conprog.bin"));

            // The progress values must rise strictly, with no value repeated, and must end at 100.
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.True(progress.Count >= 5);
            for (int i = 1; i < progress.Count; i++)
            {
                Assert.True(progress[i] > progress[i - 1]);
            }
            // The file stored on the panel must equal the source file byte for byte.
            Assert.Equal(File.ReadAllBytes(binfile), File.ReadAllBytes(Path.Combine(panel, "conprog.bin")));
            // Writing conprog.bin restarts the panel, which closes its handles. The test waits for
            // the reconnect before it queries again.
            Assert.True(connected.WaitOne(10000));
            uint fwVer, backLight, lcmDir, statusCode;
            Assert.True(device.GetDeviceInfo(out fwVer, out backLight, out lcmDir, out statusCode));
            Assert.Equal("20240105", fwVer.ToString("X"));
        }

        [Fact]
        public void UpdateFile_Data_ChangesFlashVersion()
        {
            StartPanel();
            // The head 0C 00 gives data version 12. NAND_FAT.bin causes no restart, so the query
            // below can follow at once.
            string binfile = WriteFile(Path.Combine(folder, "NAND_FAT_100MB_00012.bin"), 3000, 0x0C, 0x00);

            Assert.True(device.UpdateFile(binfile, "NAND_FAT.bin"));

            int flashVer;
            Assert.True(device.GetFlashVersion(out flashVer));
            Assert.Equal(12, flashVer);
        }

        [Fact]
        public void UpdateFile_FailsWithoutPanelOrFile()
        {
            string binfile = WriteFile(Path.Combine(folder, "conprog_20240105.bin"), 3000, 0x05, 0x01, 0x24, 0x20);
            device.Init();
            // Gives Init time to try the connection, so the asserts below check a settled,
            // disconnected state.
            Thread.Sleep(2500);

            uint fwVer, backLight, lcmDir, statusCode;
            Assert.False(device.IsConnected_4483);
            Assert.False(device.GetDeviceInfo(out fwVer, out backLight, out lcmDir, out statusCode));
            Assert.False(device.UpdateFile(binfile, "conprog.bin"));
            Assert.Empty(progress);

            // The reconnect timer finds the panel once it is plugged in.
            MakePanel();
            Assert.True(connected.WaitOne(10000));
            // The panel is now connected, but a missing source file must still fail the update and
            // raise no progress.
            Assert.False(device.UpdateFile(Path.Combine(folder, "missing.bin"), "conprog.bin"));
            Assert.Empty(progress);
        }
    }
}
