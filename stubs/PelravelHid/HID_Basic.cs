/*
 * Stand-in for the vendor's HID library (PelravelHid.dll), which can't be had here; replace it
 * with the vendor's library on a real machine. It simulates the touch panel (VID 0x1462,
 * PID 0x4483) and the port-switch MCU (VID 0x0DB0, PID 0x77A5) in the protocol that
 * Class_TouchPanel_4483 speaks. The panel is a folder: the one named by the environment variable
 * HID_PANEL_DIR, else "panel" in the current folder, and both devices are present while it exists.
 * The firmware version is the first four bytes (little-endian) of its conprog.bin, the data
 * version the first two bytes of its NAND_FAT.bin, 0 when the file is missing. A file sent to the
 * panel is stored there under its node name; after a conprog.bin the panel restarts, which closes
 * its open handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelravelHid
{
    public static class HID_Basic
    {
        private const ushort PanelVid = 0x1462, PanelPid = 0x4483, McuVid = 0x0DB0, McuPid = 0x77A5;

        private static readonly object Lock = new object();
        // Open handles with the PID of their device.
        private static readonly Dictionary<long, ushort> Handles = new Dictionary<long, ushort>();
        private static long NextHandle = 1;
        // Reply frames that the panel has queued for GetInputReport.
        private static readonly Queue<byte[]> Replies = new Queue<byte[]>();
        private static string FileNode = "";
        private static int FileLength;
        private static MemoryStream FileData = new MemoryStream();

        private static string PanelDir
        {
            get { return Environment.GetEnvironmentVariable("HID_PANEL_DIR") ?? Path.Combine(Environment.CurrentDirectory, "panel"); }
        }

        public static int IsDeviceConnect(ushort vid, ushort pid, ushort usagePage, ushort usage)
        {
            bool known = (vid == PanelVid && pid == PanelPid) || (vid == McuVid && pid == McuPid);
            return known && Directory.Exists(PanelDir) ? 1 : 0;
        }

        public static IntPtr openMyDevice_Read(ushort vid, ushort pid, ushort usagePage, ushort usage, int mode)
        {
            lock (Lock)
            {
                if (IsDeviceConnect(vid, pid, usagePage, usage) != 1)
                {
                    return IntPtr.Zero;
                }
                Handles[NextHandle] = pid;
                return new IntPtr(NextHandle++);
            }
        }

        public static IntPtr openMyDevice_Overlapped(ushort vid, ushort pid, ushort usagePage, ushort usage, int mode)
        {
            return openMyDevice_Read(vid, pid, usagePage, usage, mode);
        }

        public static int CloseDevice(IntPtr device)
        {
            lock (Lock)
            {
                Handles.Remove((long)device);
                return 1;
            }
        }

        public static int GetAttributes(IntPtr device, ref ushort vid, ref ushort pid, ref ushort version)
        {
            lock (Lock)
            {
                ushort devicePid;
                if (!IsOpen(device, out devicePid))
                {
                    return 0;
                }
                vid = devicePid == PanelPid ? PanelVid : McuVid;
                pid = devicePid;
                return 1;
            }
        }

        /// <summary>
        /// Takes report id 1 at [0], then the frame 6B 5A cmd 00 len(4 bytes, LE) params.
        /// </summary>
        public static int SetOutputReport(IntPtr device, byte[] report, int length)
        {
            lock (Lock)
            {
                if (!IsDevice(device, PanelPid))
                {
                    return 0;
                }
                uint dataLength = BitConverter.ToUInt32(report, 5);
                switch (report[3])
                {
                    case 0x10: // GET_DEV_ID: device id, then data version
                        byte[] dataVersion = ReadPanelFile("NAND_FAT.bin", 2);
                        Reply(0x11, new byte[] { PanelPid & 0xFF, PanelPid >> 8, dataVersion[0], dataVersion[1] });
                        break;
                    case 0x14: // GET_DEV_INFO: firmware version, backlight, LCM direction, status
                        byte[] info = new byte[16];
                        Array.Copy(ReadPanelFile("conprog.bin", 4), info, 4);
                        Reply(0x15, info);
                        break;
                    case 0x20: // SEND_FILE_NODE: file length, then node name
                        FileLength = (int)BitConverter.ToUInt32(report, 9);
                        FileNode = Encoding.ASCII.GetString(report, 13, (int)dataLength - 4);
                        break;
                    case 0x22: // HMI_SEND_FILE_DATA_START
                        FileData = new MemoryStream();
                        break;
                    case 0x26: // HMI_SEND_FILE_DATA_END
                        byte[] file = FileData.ToArray();
                        Array.Resize(ref file, Math.Min(file.Length, FileLength));
                        File.WriteAllBytes(Path.Combine(PanelDir, FileNode), file);
                        if (FileNode == "conprog.bin")
                        {
                            Restart();
                        }
                        break;
                }
                return 1;
            }
        }

        public static int GetInputReport(IntPtr device, byte[] report, int length)
        {
            lock (Lock)
            {
                if (!IsDevice(device, PanelPid) || Replies.Count == 0)
                {
                    return 0;
                }
                byte[] frame = Replies.Dequeue();
                Array.Clear(report, 0, length);
                Array.Copy(frame, report, Math.Min(frame.Length, length));
                return 1;
            }
        }

        /// <summary>
        /// Takes a packet of file data: 0x02, then up to 1023 bytes.
        /// </summary>
        public static int WriteDeviceOutput(IntPtr device, byte[] data, ulong length)
        {
            lock (Lock)
            {
                if (!IsDevice(device, PanelPid))
                {
                    return 0;
                }
                if (data[0] == 0x02)
                {
                    FileData.Write(data, 1, (int)length - 1);
                }
                return 1;
            }
        }

        /// <summary>
        /// Touch status: an idle report.
        /// </summary>
        public static int ReadDeviceInput(IntPtr device, byte[] data, ulong length)
        {
            lock (Lock)
            {
                if (!IsDevice(device, PanelPid))
                {
                    return 0;
                }
                Array.Clear(data, 0, (int)length);
                return 1;
            }
        }

        public static int WriteDeviceOutput_Overlapped(IntPtr device, byte[] data, ulong length)
        {
            lock (Lock)
            {
                return IsDevice(device, McuPid) ? 1 : 0;
            }
        }

        public static int ReadDeviceInput_Overlapped(IntPtr device, byte[] data, ulong length)
        {
            lock (Lock)
            {
                return IsDevice(device, McuPid) ? 1 : 0;
            }
        }

        private static bool IsOpen(IntPtr device, out ushort pid)
        {
            return Handles.TryGetValue((long)device, out pid) && Directory.Exists(PanelDir);
        }

        private static bool IsDevice(IntPtr device, ushort pid)
        {
            ushort openPid;
            return IsOpen(device, out openPid) && openPid == pid;
        }

        private static byte[] ReadPanelFile(string name, int count)
        {
            byte[] prefix = new byte[count];
            string path = Path.Combine(PanelDir, name);
            if (File.Exists(path))
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    stream.Read(prefix, 0, count);
                }
            }
            return prefix;
        }

        private static void Reply(byte cmd, byte[] data)
        {
            byte[] frame = new byte[8 + data.Length];
            frame[0] = 0x6B;
            frame[1] = 0x5A;
            frame[2] = cmd;
            Array.Copy(BitConverter.GetBytes(data.Length), 0, frame, 4, 4);
            Array.Copy(data, 0, frame, 8, data.Length);
            Replies.Enqueue(frame);
        }

        /// <summary>
        /// As the panel does after flashing: its open handles close and its pending replies are lost.
        /// </summary>
        private static void Restart()
        {
            foreach (long handle in new List<long>(Handles.Keys))
            {
                if (Handles[handle] == PanelPid)
                {
                    Handles.Remove(handle);
                }
            }
            Replies.Clear();
        }
    }
}
