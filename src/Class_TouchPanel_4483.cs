/*
 * Drives a USB HID touch-panel display and a second HID device. It frames each command as a
 * 63-byte packet (two fixed header bytes, a command code and a little-endian declared length, then
 * parameters) and sends it as a 64-byte output report. Higher-level methods build these parameter
 * blocks for display modes, host sensor values, time, weather, sound clips and named file nodes. A
 * file upload announces a node name and length, then streams the bytes in 1024-byte writes. Init
 * starts a one-second reconnect timer, which opens both devices and sets connection properties
 * that raise events, and a heartbeat thread that polls device info; Lock_HID serializes report I/O
 * across these threads and callers.
 */
using PelravelHid;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace TorvoTec
{
    class Class_TouchPanel_4483
    {
        private LogWriter logWriter = new LogWriter("log.txt");

        /// <summary>
        /// USB_PID also gives SupportList its only value, and Timer_ReConnect_Task opens the
        /// display with this pair.
        /// </summary>
        internal const ushort USB_VID = 0x1462;
        internal const ushort USB_PID = 0x4483;

        /// <summary>
        /// Vendor and product IDs of the second HID device, which Timer_ReConnect_Task opens into
        /// device_NUC126.
        /// </summary>
        internal const ushort VID_7D26_2 = 0x0DB0;

        internal const ushort PID_7D26_2 = 0x77A5;

        /// <summary>
        /// Handle to the display. Timer_ReConnect_Task opens it with openMyDevice_Read, and it is
        /// IntPtr.Zero until then. Every command, reply, touch read and file-data write goes
        /// through it.
        /// </summary>
        IntPtr device = IntPtr.Zero;
        /// <summary>
        /// Handle to the second device, opened in overlapped mode. Only the heartbeat and the two
        /// port-switch methods write to it.
        /// </summary>
        IntPtr device_NUC126 = IntPtr.Zero;

        /// <summary>
        /// Folder beside the running assembly. SwitchMode_HWMonitor and SetUserApp build their
        /// source image paths under it.
        /// </summary>
        string ImagePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Images_75B6";

        /// <summary>
        /// Backing fields for the properties below. They are internal, so code that assigns them
        /// directly changes state without raising the change events.
        /// </summary>
        internal bool _IsConnected_4483 = false;
        internal bool _IsConnected_7D26 = false;
        internal bool _Controllable_4483 = false;

        /// <summary>
        /// Each event starts with an empty delegate so it can be raised without a null check. The
        /// sender is the new bool value, boxed, and the args are null.
        /// </summary>
        internal event EventHandler Event_On4483ConnectChanged = delegate { };
        internal event EventHandler Event_On7D26ConnectChanged = delegate { };
        internal event EventHandler Event_On4483ControllableChanged = delegate { };

        //准备发送文件
        internal event EventHandler Event_UpdateFile = delegate { };

        /// <summary>
        /// Values that appear in byte 2 of the touch-panel input report; TouchEventHandler switches
        /// on them after a change is seen.
        /// </summary>
        enum Enum_TouchModeIndex : int
        {
            NotExecute = 0x00,
            controller = 0x6d,
            music = 0x67,
            calculator = 0x63,
            browser = 0x61,
            PelravelCenter = 0x65,
            user1 = 0x79,
            user2 = 0x7a,
            user3 = 0x7b,
            plus = 0x49,
            minus = 0x47,
            shutdown = 0x51,
            restart = 0x4f,
            shutdown_Yes = 0x45,
            shutdown_Cancel = 0x3f,
            restart_Yes = 0x46,
            restart_Cancel = 0x40
        }
        //允许连接的设备列表
        public enum SupportList
        {
            MS_4483 = USB_PID,
        }

        #region 命令定义
        /// <summary>
        /// Command codes written to byte 2 of each packet. The codes ending in _R are the reply
        /// codes that GetDeviceID and GetDeviceInfo expect back.
        /// </summary>
        enum CMD : int
        {
            GET_DEV_ID = 0x10,
            GET_DEV_ID_R = 0x11,
            GET_DEV_INFO = 0x14,
            GET_DEV_INFO_R = 0x15,
            SET_DEV_TIME = 0x16,
            SET_LCM_DIR = 0x1A,
            SET_LCM_RESET = 0x1C,
            SEND_HOST_TIME = 0x36,
            SET_DISPLAY_MODE = 0x50,
            SEND_FILE_NODE = 0x20,
            SEND_FILE_NODE_R = 0x21,
            HMI_SEND_FILE_DATA_START = 0x22,
            HMI_SEND_FILE_DATA_END = 0x26,
            SAVE_FILE_NODE = 0x28,
            DEL_FILE_NODE = 0x2A,
            SEND_HOST_CPU_INFO = 0x30,
            SEND_HOST_FAN_SPEED = 0x32,
            SEND_HOST_FPS = 0x34,
            SEND_HOST_WEATHER = 0x38,
            SEND_HOST_MSG = 0x3A,
            SEND_HOST_GPU_INFO = 0x3C,
            SET_LCM_BACKLIGHT = 0x18,
            PLAY_MEDIA_NODE = 0x40,
            STOP_MEDIA_NODE = 0x42,
            PAUSE_MEDIA_NODE = 0x44,
        }
        /// <summary>
        /// Declared lengths that HMI_SetInfo writes into bytes 4-7. For example, SET_DISPLAY_MODE
        /// is 3 + 16 = 19: mode, slide-show and count bytes followed by 16 screen flags.
        /// SEND_FILE_NODE_LENGTH is not used for the node command; HMI_SendFileNode computes its
        /// length from the name.
        /// </summary>
        enum CMD_LENGTH : int
        {
            GET_DEV_ID_LENGTH = 4,
            GET_DEV_ID_R_LENGTH = 4,
            GET_DEV_INFO_LENGTH = 4,
            GET_DEV_INFO_R_LENGTH = 16,
            SET_DEV_TIME_LENGTH = 4,
            SET_LCM_DIR_LENGTH = 4,
            SET_LCM_RESET_LENGTH = 4,
            SEND_HOST_TIME_LENGTH = 4 + 4 + 4,
            SET_DISPLAY_MODE_LENGTH = 3 + 16,
            SEND_HOST_CPU_INFO_LENGTH = 3 * 4 + 20,
            SEND_HOST_FAN_SPEED_LENGTH = 4,
            SEND_HOST_FPS_LENGTH = 4,
            SEND_HOST_WEATHER_LENGTH = 5 * 4 + 30,
            SEND_HOST_MSG_LENGTH = 55,
            SEND_HOST_GPU_INFO_LENGTH = 3 * 4 + 20,

            SEND_FILE_NODE_LENGTH = 4 + 31,
            SEND_FILE_NODE_R_LENGTH = 4,

            SAVE_FILE_NODE_LENGTH = 32,
            DEL_FILE_NODE_LENGTH = 32,

            SET_LCM_BACKLIGHT_LENGTH = 4,
            PLAY_MEDIA_NODE_LENGTH = 32 + 4 + 4 + 1 + 1,
            STOP_MEDIA_NODE_LENGTH = 32,
            PAUSE_MEDIA_NODE_LENGTH = 32,
        }

        /// <summary>
        /// Sequential layout with Pack = 1 places the fields in declared order with no padding
        /// between them when marshaled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WeatherInfo
        {
            byte[] city;                // M4 City
            byte[] country;             // M4 Country
            float temperature;          // C2 0.001
            float minTemperature;       // C2 0.001
            float maxTemperature;       // C2 0.001
            short pressure;             // C1
            short humidity;             // C1
            float windSpeed;            // C2 0.001
            short cloud;                // C1
            short rain;                 // C1
            short snow;                 // C1
        }

        /// <summary>
        /// SendHostWeather clamps its weather code to 0..3, the range of these values.
        /// </summary>
        internal enum enum_Weathers : int
        {
            Sunny = 0,
            Cloud = 1,
            Rain = 2,
            Snow = 3,
        }

        /// <summary>
        /// Mode bytes passed to SetDisplayMode and kept in CurrentDisplayMode;
        /// SendHostHWMonitorInfo only sends while the mode is HWmonitor or HWmonitor2.
        /// </summary>
        internal enum enum_Modes : int
        {
            HWmonitor = 0,
            Image = 1,
            Banner = 2,
            FactoryColorTest = 3,
            FactoryLogoTest = 4,
            Clock = 5,
            Weather = 6,
            HWmonitor2 = 7,
            MainMenu = 8,
        }

        /// <summary>
        /// Indexes into HWMonitorInfos and into the screenOnOff array of SwitchMode_HWMonitor.
        /// Entries 0-15 go to the first screen and entries 16-26 to the second.
        /// </summary>
        internal enum enum_HWMonitorInfo : int
        {
            CPU_CORE_TEMP = 0,
            CPU_SOCKET_TEMP = 1,
            SYS_TEMP = 2,
            MOS_TEMP = 3,
            PCH_TEMP = 4,
            PCIE_1_TEMP = 5,
            PCIE_2_TEMP = 6,
            M2_1_TEMP = 7,
            M2_3_TEMP = 8,
            T_SEN_1_TEMP = 9,
            T_SEN_2_TEMP = 10,
            CPU_FAN = 11,
            PUMP_FAN = 12,
            SYS_FAN1 = 13,
            SYS_FAN2 = 14,
            SYS_FAN3 = 15,
            SYS_FAN4 = 16,
            SYS_FAN5 = 17,
            SYS_FAN6 = 18,
            SYS_FAN7 = 19,
            SYS_FAN8 = 20,
            W_FLOW = 21,
            CPU_Voltage = 22,
            DDR_Voltage = 23,
            CPU_Status = 24,
            DDR_Status = 25,
            GPU_Status = 26,
            /// <summary>
            /// Equals 27 and sizes HWMonitorInfos, so 27 - 16 = 11 entries belong to the second
            /// screen.
            /// </summary>
            end,
        }

        internal enum enum_Screens : int
        {
            Pump_Fan = 0,
            Cpu_Freq = 1,
            Cpu_Temp = 2,
            Fps = 3,
        }

        /// <summary>
        /// SwitchMode_Clock rejects values above 1, and SendHostTime sends the value as its first
        /// four bytes.
        /// </summary>
        internal enum enum_HourFormat : int
        {
            Hour_12 = 0,
            Hour_24 = 1,
        }

        /// <summary>
        /// UploadPCM maps the first five values to target file names. PlayPCM maps all seven values
        /// to host messages.
        /// </summary>
        internal enum enum_PCM_Index : int
        {
            booting = 0,
            cpu = 1,
            ddr = 2,
            vga = 3,
            booting_fail = 4,
            cpu_overheat = 5,
            stop = 6,
        }
        #endregion

        #region 訊號公用變數
        /// <summary>
        /// Size of every HID report. Byte 0 carries the report ID, which leaves 63 bytes for the
        /// packet that HMI_SetInfo builds.
        /// </summary>
        private const int HidDataLength = 64;
        /// <summary>
        /// Shared scratch buffers reused on every report; they are touched only while Lock_HID is
        /// held.
        /// </summary>
        private byte[] OutputReportBuffer = new byte[HidDataLength];
        private byte[] InputReportBuffer = new byte[HidDataLength];
        /// <summary>
        /// Holds the last touch-panel report. GetTouchPanelStatus compares its byte 2 against
        /// TouchPanel_CurrentModeIndex.
        /// </summary>
        private byte[] InputReportBuffer_TouchPanel = new byte[HidDataLength];
        /// <summary>
        /// Caller-filled sensor values, one per enum_HWMonitorInfo entry. Only the low 16 bits of
        /// each value are sent.
        /// </summary>
        public int[] HWMonitorInfos = new int[(int)enum_HWMonitorInfo.end];

        /// <summary>
        /// 0xff matches no enum_Modes value, so SendHostHWMonitorInfo refuses to send until
        /// SetDisplayMode has recorded a monitor mode.
        /// </summary>
        private byte CurrentDisplayMode = 0xff;

        /// <summary>
        /// Paths that TouchEventHandler passes to Process.Start for the three user buttons;
        /// SetUserApp assigns them.
        /// </summary>
        public string AppName_User1 = "";
        public string AppName_User2 = "";
        public string AppName_User3 = "";
        #endregion

        #region property
        /// <summary>
        /// The setter raises Event_On4483ConnectChanged on every assignment, even when the value
        /// does not change. Timer_ReConnect_Task assigns false on every tick while the display is
        /// missing, so the event repeats about once a second.
        /// </summary>
        internal bool IsConnected_4483
        {
            get { return _IsConnected_4483; }
            set
            {
                _IsConnected_4483 = value;
                // Setting false parks the one-shot controllable timer, so a pending 16 s grant
                // cannot mark a device controllable after it has gone. The null check covers calls
                // made before Timer_ReConnect_Start has created the timer.
                if (Timer_Controllable != null && value == false)
                {
                    Timer_Controllable.Change(-1, -1);
                }
                Event_On4483ConnectChanged(value, null);
            }
        }
        internal bool IsConnected_7D26
        {
            get { return _IsConnected_7D26; }
            set
            {
                // The reconnect task assigns false before each reopen attempt, so a successful
                // reopen raises the event twice: first false, then true.
                _IsConnected_7D26 = value;
                Event_On7D26ConnectChanged(value, null);
            }
        }
        internal bool IsControllable_4483
        {
            get { return _Controllable_4483; }
            set
            {
                // Set true by Timer_Controllable_Task once the delay after opening has passed, and
                // false on disconnect or CloseDevice.
                _Controllable_4483 = value;
                Event_On4483ControllableChanged(value, null);
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// Returns true as soon as HID_Basic reports at least one device for any SupportList
        /// product ID; the break stops the probe at the first ID found.
        /// </summary>
        internal static bool IsDeviceConnect()
        {
            int ret = 0;
            foreach (int e in Enum.GetValues(typeof(SupportList)))
            {
                ret = HID_Basic.IsDeviceConnect(USB_VID, (ushort)e, 0, 0);
                if (ret >= 1)
                {
                    break;
                }
            }
            return ret >= 1;
        }

        /// <summary>
        /// Connection happens later, on the reconnect timer. Callers learn of it through
        /// Event_On4483ConnectChanged rather than from this method.
        /// </summary>
        internal bool Init()
        {
            bool ret = false;
            Timer_ReConnect_Start();
            HeartBeat_Start();
            return ret;
        }
        /// <summary>
        /// Closes both handles, then stops the heartbeat thread and the reconnect timer and clears
        /// the three state properties, which raises their events. Clearing IsConnected_4483 also
        /// parks Timer_Controllable. device is reset to IntPtr.Zero only when HID_Basic reports
        /// that the close succeeded.
        /// </summary>
        public bool CloseDevice()
        {
            int ret = HID_Basic.CloseDevice(device);
            HID_Basic.CloseDevice(device_NUC126);
            device_NUC126 = IntPtr.Zero;
            HeartBeat_Stop();
            Timer_ReConnect_Stop();
            IsConnected_4483 = false;
            IsConnected_7D26 = false;
            IsControllable_4483 = false;

            if (ret == 1)
            {
                device = IntPtr.Zero;
                return true;
            }
            return false;
        }
        public bool GetDeviceID(out int id_Device, out int id_FlashVersion)
        {
            bool ret = false;
            id_Device = 0;
            id_FlashVersion = 0;

            byte[] src = new byte[4];
            byte id;
            uint length;
            byte[] data;
            // The request and its reply are taken under one lock, so no other thread's command can
            // slip in between and have its reply read here.
            lock (Lock_HID)
            {
                ret = HMI_SetInfo((byte)CMD.GET_DEV_ID, (uint)CMD_LENGTH.GET_DEV_ID_LENGTH, src);
                ret &= HMI_GetInfo(out id, out length, out data);
            }
            // Any reply other than GET_DEV_ID_R with length 4 is rejected, and both out values
            // stay 0.
            if (id != (byte)CMD.GET_DEV_ID_R || length != (uint)CMD_LENGTH.GET_DEV_ID_R_LENGTH)
            {
                return false;
            }
            // Each 2-byte field is copied into a zeroed 4-byte array and read as Int32. On a
            // little-endian host, data bytes 34 12 05 00 give a device ID of 0x1234 and a flash
            // version of 5.
            byte[] dst_device = new byte[4], dst_flash = new byte[4];
            Array.Copy(data, 0, dst_device, 0, 2);
            Array.Copy(data, 2, dst_flash, 0, 2);

            id_Device = BitConverter.ToInt32(dst_device, 0);
            id_FlashVersion = BitConverter.ToInt32(dst_flash, 0);
            return ret;
        }
        /// <summary>
        /// This function will return 4483's falsh version.
        /// </summary>
        /// <param name="flashVer"></param>
        /// <returns></returns>
        public bool GetFlashVersion(out int flashVer)
        {
            bool ret = true;
            flashVer = 0;

            int id_Device = 0, id_FlashVer = 0;
            // The fixed ASCII message goes out first through SendHostMsg; the flash version is
            // then taken from the second field of the device-ID reply.
            ret &= SendHostMsg("55AAGETNANDFATVERSION5AA5");
            ret &= GetDeviceID(out id_Device, out id_FlashVer);
            flashVer = id_FlashVer;

            return ret;
        }
        /// <summary>
        /// This function will return 4483's device informaction.
        /// </summary>
        /// <param name="fwVer"></param>
        /// <param name="backLight"></param>
        /// <param name="lcmDir"></param>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public bool GetDeviceInfo(out uint fwVer, out uint backLight, out uint lcmDir, out uint statusCode)
        {
            bool ret = false;
            fwVer = 0;
            backLight = 0;
            lcmDir = 0;
            statusCode = 0;

            // Returns false at once while disconnected. HeartBeat_Task counts such a false result
            // as a failed poll.
            if (IsConnected_4483 == false)
            {
                return false;
            }

            byte[] src = new byte[4];
            byte id;
            uint length;
            byte[] data;
            lock (Lock_HID)
            {
                ret = HMI_SetInfo((byte)CMD.GET_DEV_INFO, (uint)CMD_LENGTH.GET_DEV_INFO_LENGTH, src);
                ret &= HMI_GetInfo(out id, out length, out data);
            }
            // The reply must carry GET_DEV_INFO_R and a declared length of 16, which is four
            // 32-bit fields.
            if (id != (byte)CMD.GET_DEV_INFO_R || length != (uint)CMD_LENGTH.GET_DEV_INFO_R_LENGTH)
            {
                return false;
            }

            // Each field is assembled little-endian from four bytes. For example, data[4..7] = 64
            // 00 00 00 gives backLight = 100.
            fwVer = ((uint)((data[0]) + (data[1] << 8) + (data[2] << 16) + (data[3] << 24)));
            backLight = ((uint)((data[4]) + (data[5] << 8) + (data[6] << 16) + (data[7] << 24)));
            lcmDir = ((uint)((data[8]) + (data[9] << 8) + (data[10] << 16) + (data[11] << 24)));
            statusCode = ((uint)((data[12]) + (data[13] << 8) + (data[14] << 16) + (data[15] << 24)));

            return ret;
        }
        /// <summary>
        /// Accepts 0 to 100 inclusive and sends the value as four little-endian bytes; 75 becomes
        /// 4B 00 00 00. No reply is read.
        /// </summary>
        public bool SetBackLight(int brightness)
        {
            if (brightness < 0)
            {
                return false;
            }
            if (brightness > 100)
            {
                return false;
            }

            byte[] parameter = new byte[4];
            parameter[0] = (byte)((brightness >> 0) & 0xFF);
            parameter[1] = (byte)((brightness >> 8) & 0xFF);
            parameter[2] = (byte)((brightness >> 16) & 0xFF);
            parameter[3] = (byte)((brightness >> 24) & 0xFF);
            return HMI_SetInfo((byte)CMD.SET_LCM_BACKLIGHT, (uint)CMD_LENGTH.SET_LCM_BACKLIGHT_LENGTH, parameter);
        }
        /// <summary>
        /// Only the four right angles are sent. 270 is 0x10E, so the bytes are 0E 01 00 00; any
        /// other value returns false without sending.
        /// </summary>
        public bool SetLcmDir(int direction)
        {
            switch (direction)
            {
                case 0:
                case 90:
                case 180:
                case 270:
                    byte[] parameter = new byte[4];
                    parameter[0] = (byte)((direction >> 0) & 0xFF);
                    parameter[1] = (byte)((direction >> 8) & 0xFF);
                    parameter[2] = (byte)((direction >> 16) & 0xFF);
                    parameter[3] = (byte)((direction >> 24) & 0xFF);
                    return HMI_SetInfo((byte)CMD.SET_LCM_DIR, (uint)CMD_LENGTH.SET_LCM_DIR_LENGTH, parameter);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends one of two fixed ASCII messages through SendHostMsg: true sends the one ending in
        /// "00" before the suffix, and false the one ending in "01".
        /// </summary>
        public bool SetMute(bool OnOff)
        {
            bool ret = false;
            if (OnOff == true)
            {
                ret = SendHostMsg("55AAMUTEENABLE005AA5");
            }
            else
            {
                ret = SendHostMsg("55AAMUTEENABLE015AA5");
            }
            return ret;
        }

        public bool SetVolume(int volume)
        {
            // 0 to 99
            if (volume < 0)
            {
                return false;
            }
            if (volume >= 100)
            {
                return false;
            }
            // The volume goes as two decimal digits between the same prefix and suffix that
            // SetMute uses. For example, 7 becomes "07".
            string setVol = "55AAMUTEENABLE" + volume.ToString("D2") + "5AA5";
            return SendHostMsg(setVol);
        }

        public bool SaveSetting()
        {
            bool ret = false;
            byte[] src = new byte[3] { (byte)'M', (byte)'S', (byte)'I' };
            ret = HMI_SendFileNode(3, "HMI_FW_Setting.ini");
            ret &= HMI_StartSendData(src, 3);
            if (ret == false)
            {
                return false;
            }
            return ret;
        }
        public bool SaveMode()
        {
            bool ret = false;
            byte[] src = new byte[3] { (byte)'M', (byte)'S', (byte)'I' };
            ret = HMI_SendFileNode(3, "HMI_FW_Mode.ini");
            ret &= HMI_StartSendData(src, 3);
            if (ret == false)
            {
                return false;
            }
            return ret;
        }
        public bool ResetMCU()
        {
            // The reset flag is sent as the 32-bit value 1, which is the bytes 01 00 00 00.
            int rst = 1;
            byte[] parameter = new byte[4];
            parameter[0] = (byte)((rst >> 0) & 0xFF);
            parameter[1] = (byte)((rst >> 8) & 0xFF);
            parameter[2] = (byte)((rst >> 16) & 0xFF);
            parameter[3] = (byte)((rst >> 24) & 0xFF);
            return HMI_SetInfo((byte)CMD.SET_LCM_RESET, (uint)CMD_LENGTH.SET_LCM_RESET_LENGTH, parameter);
        }
        /// <summary>
        /// Work in 75B6. This function works when the Mode is 0x03. After LCMSET_Display_ModeI
        /// command executed, this command is used to set the displayed information.
        /// the value of Current Temp | Speed | Usage will be send by device when device startup
        /// </summary>
        /// <param name="parameter[]">Buffer that contains the command information.</param>
        /// <param name="parameter length">as 4 byte implemented</param>
        /// <returns>
        /// true: set cpu temp sucess.
        /// false: Error value or unexpected cause.
        /// </returns>
        public bool SendHostHWMonitorInfo()
        {
            if (HWMonitorInfos.Length < 1)
            {
                return false;
            }
            // Sending is allowed only while CurrentDisplayMode is 0 or 7, which SetDisplayMode
            // records. SwitchMode_HWMonitor ends in mode 7.
            if (CurrentDisplayMode != (byte)enum_Modes.HWmonitor &&
                CurrentDisplayMode != (byte)enum_Modes.HWmonitor2)
            {
                return false;
            }

            byte[] bufferParam = new byte[32], bufferParam2 = new byte[32];
            int i;
            // Each value goes as 16-bit little-endian; 1500 (0x05DC) becomes DC 05. The 16
            // first-screen values fill all 32 bytes of the first buffer.
            for (i = 0; i < 16; i++)
            {
                bufferParam[i * 2] = (byte)((HWMonitorInfos[i]) & 0xFF);
                bufferParam[i * 2 + 1] = (byte)((HWMonitorInfos[i] >> 8) & 0xFF);
            }

            //第二個螢幕
            for (i = 0; i < (int)enum_HWMonitorInfo.end - 16; i++)
            {
                bufferParam2[i * 2] = (byte)((HWMonitorInfos[i + 16]) & 0xFF);
                bufferParam2[i * 2 + 1] = (byte)((HWMonitorInfos[i + 16] >> 8) & 0xFF);
            }

            //New values send always also need modify GUI.
            HMI_SetInfo((byte)CMD.SEND_HOST_CPU_INFO, (uint)CMD_LENGTH.SEND_HOST_CPU_INFO_LENGTH, bufferParam);
            // The second-screen values go under the GPU info command code, with the same declared
            // length of 32.
            return HMI_SetInfo((byte)CMD.SEND_HOST_GPU_INFO, (uint)CMD_LENGTH.SEND_HOST_GPU_INFO_LENGTH, bufferParam2);
        }
        public bool SendHostCpuInfo(uint usage, uint temperature, uint frequency)
        {
            // Usage, temperature and frequency go as little-endian uint32 values in bytes 0-11.
            // Bytes 12-31 of the 32-byte block stay zero.
            byte[] parameter = new byte[32];
            parameter[0] = (byte)((usage) & 0xFF);
            parameter[1] = (byte)((usage >> 8) & 0xFF);
            parameter[2] = (byte)((usage >> 16) & 0xFF);
            parameter[3] = (byte)((usage >> 24) & 0xFF);
            parameter[4] = (byte)((temperature) & 0xFF);
            parameter[5] = (byte)((temperature >> 8) & 0xFF);
            parameter[6] = (byte)((temperature >> 16) & 0xFF);
            parameter[7] = (byte)((temperature >> 24) & 0xFF);
            parameter[8] = (byte)((frequency) & 0xFF);
            parameter[9] = (byte)((frequency >> 8) & 0xFF);
            parameter[10] = (byte)((frequency >> 16) & 0xFF);
            parameter[11] = (byte)((frequency >> 24) & 0xFF);

            return HMI_SetInfo((byte)CMD.SEND_HOST_CPU_INFO, (uint)CMD_LENGTH.SEND_HOST_CPU_INFO_LENGTH, parameter);
        }
        public bool SendHostFanSpeed(uint speed)
        {
            // A single little-endian uint32 with declared length 4; 1200 becomes B0 04 00 00.
            byte[] parameter = new byte[4];
            parameter[0] = (byte)((speed) & 0xFF);
            parameter[1] = (byte)((speed >> 8) & 0xFF);
            parameter[2] = (byte)((speed >> 16) & 0xFF);
            parameter[3] = (byte)((speed >> 24) & 0xFF);

            return HMI_SetInfo((byte)CMD.SEND_HOST_FAN_SPEED, (uint)CMD_LENGTH.SEND_HOST_FAN_SPEED_LENGTH, parameter);
        }
        public bool SendHostFps(uint fps)
        {
            byte[] parameter = new byte[4];
            parameter[0] = (byte)((fps) & 0xFF);
            parameter[1] = (byte)((fps >> 8) & 0xFF);
            parameter[2] = (byte)((fps >> 16) & 0xFF);
            parameter[3] = (byte)((fps >> 24) & 0xFF);
            return HMI_SetInfo((byte)CMD.SEND_HOST_FPS, (uint)CMD_LENGTH.SEND_HOST_FPS_LENGTH, parameter);
        }
        public bool SendHostGpuInfo(uint usage, uint temperature, uint frequency)
        {
            // Same layout as SendHostCpuInfo, sent under the GPU command code.
            byte[] parameter = new byte[32];
            parameter[0] = (byte)((usage) & 0xFF);
            parameter[1] = (byte)((usage >> 8) & 0xFF);
            parameter[2] = (byte)((usage >> 16) & 0xFF);
            parameter[3] = (byte)((usage >> 24) & 0xFF);
            parameter[4] = (byte)((temperature) & 0xFF);
            parameter[5] = (byte)((temperature >> 8) & 0xFF);
            parameter[6] = (byte)((temperature >> 16) & 0xFF);
            parameter[7] = (byte)((temperature >> 24) & 0xFF);
            parameter[8] = (byte)((frequency) & 0xFF);
            parameter[9] = (byte)((frequency >> 8) & 0xFF);
            parameter[10] = (byte)((frequency >> 16) & 0xFF);
            parameter[11] = (byte)((frequency >> 24) & 0xFF);

            return HMI_SetInfo((byte)CMD.SEND_HOST_GPU_INFO, (uint)CMD_LENGTH.SEND_HOST_GPU_INFO_LENGTH, parameter);
        }
        #endregion

        #region HWMonitor
        /// <summary>
        /// screenOnOff holds one byte per enum_HWMonitorInfo entry. If any entry equals 4, custom
        /// assets are uploaded first, then the flags are split across two display modes. Every
        /// upload is followed by a 500 ms pause before the next one. When the method returns,
        /// CurrentDisplayMode is 7.
        /// </summary>
        internal bool SwitchMode_HWMonitor(byte ReflashTime, byte[] screenOnOff, int direction)
        {
            bool ret = true;
            bool switchMode2 = false;
            string windowImagePath = this.ImagePath + "\\HWMonitor\\background\\";
            string numberImagePath = this.ImagePath + "\\HWMonitor\\number\\";
            string titleImagePath = this.ImagePath + "\\HWMonitor\\title\\";
            string unitImagePath = this.ImagePath + "\\HWMonitor\\unit\\";
            // Needs at least 27 flags, because both the scan and the split below index every
            // entry.
            if (screenOnOff.Length < (int)enum_HWMonitorInfo.end)
            {
                return false;
            }

            for (int i = 0; i < (int)enum_HWMonitorInfo.end; i++)
            {
                if (screenOnOff[i] == 4)
                {
                    switchMode2 = true;
                }
            }

            if (switchMode2 == true)
            {
                // Switches to image slot 2 before the asset uploads; this also sets
                // CurrentDisplayMode to the Image mode until the final SetDisplayMode calls.
                ret &= SwitchMode_Image(2);
                Thread.Sleep(500);

                //Tell 75b6 it needs to change to HWMonitor2
                ret &= UpdateFile(windowImagePath + "M0-S0-V-R6.png", "M0-S0-V-R6.png");
                Thread.Sleep(500);
                ret &= UpdateFile(windowImagePath + "M0-S0-V-R7.png", "M0-S0-V-R7.png");
                Thread.Sleep(500);

                // The rotation digit maps 0→0, 180→1, 90→2 and 270→3, and any other angle falls
                // back to 0. With 90, the prefix is "M0-S1-O-R2".
                string title = "M0-S1-O-R";
                if (direction == 180)
                {
                    title += "1";
                }
                else if (direction == 90)
                {
                    title += "2";
                }
                else if (direction == 270)
                {
                    title += "3";
                }
                else
                {
                    title += "0";
                }

                //Number
                for (int i = 0; i <= 10; i++)
                {
                    // Digit images 00-10 come from number\<i>\. For example, i = 3 at 90 degrees
                    // uploads number\3\M0-S1-O-R203.png.
                    string titleNumber = title;
                    titleNumber += (i).ToString("D2");
                    titleNumber += ".png";
                    ret &= UpdateFile(numberImagePath + i.ToString() + "\\" + titleNumber, titleNumber);
                    Thread.Sleep(500);
                }
                //Unit
                for (int i = 1; i <= 5; i++)
                {
                    string titleUnit = title;
                    titleUnit += "4"; titleUnit += (i).ToString("D1");
                    titleUnit += ".png";
                    // The starting value "C" matters only when i == 2, and i == 2 is skipped. Four
                    // unit images are sent, with suffixes 41, 43, 44 and 45; i = 4 at 90 degrees
                    // sends RPM\M0-S1-O-R244.png.
                    string unitPath = "C";
                    if (i != 2)
                    {
                        if (i == 1)
                        {
                            unitPath = "C\\";
                        }
                        else if (i == 3)
                        {
                            unitPath = "V\\";
                        }
                        else if (i == 4)
                        {
                            unitPath = "RPM\\";
                        }
                        else if (i == 5)
                        {
                            unitPath = "LM\\";
                        }
                        ret &= UpdateFile(unitImagePath + unitPath + titleUnit, titleUnit);
                        Thread.Sleep(500);
                    }
                }
                //Title
                for (int i = 0; i < (int)enum_HWMonitorInfo.end; i++)
                {
                    string titleName = title;
                    // Title numbers are offset by 11, so entries 0-26 become 11-37. These do not
                    // collide with the digits 00-10 or the unit codes 41-45.
                    titleName += (i + 11).ToString("D2");
                    titleName += ".png";
                    if (screenOnOff[i] == 4)  //自定义名称
                    {
                        ret &= UpdateFile(titleImagePath + i.ToString() + "\\" + titleName, titleName);
                        Thread.Sleep(500);
                    }
                }
            }
            //1st image display
            byte[] screen1OnOff = new byte[16], screen2OnOff = new byte[16];
            // The first 16 flags go to mode 0 and the remaining 11 to mode 7. Mode 7 is sent last,
            // so it becomes the recorded mode.
            for (int i = 0; i < 16; i++)
            {
                screen1OnOff[i] = screenOnOff[i];
            }
            for (int i = 0; i < (int)enum_HWMonitorInfo.end - 16; i++)
            {
                screen2OnOff[i] = screenOnOff[i + 16];
            }
            ret &= SetDisplayMode(0, ReflashTime, 16, screen1OnOff);
            ret &= SetDisplayMode(7, ReflashTime, 11, screen2OnOff);
            return ret;
        }

        internal bool UploadHWMonitorImageInfo(string fileName, int direction, int speed, int HWMonitorinfoIndex)
        {
            // The extension is lower-cased first, so ".PNG" also passes.
            string imageFormat = Path.GetExtension(fileName).ToLower();
            if (imageFormat.Contains(".png") == false)
            {
                return false;
            }
            string info1 = "M0-S0-O-R";
            if (direction == 180)
            {
                info1 += "1";
            }
            else if (direction == 90)
            {
                info1 += "2";
            }
            else if (direction == 270)
            {
                info1 += "3";
            }
            else
            {
                info1 += "0";
            }

            // Name layout is M0-S0-O-R<rotation>5<status>. For example, 270 degrees with
            // DDR_Status gives "M0-S0-O-R351.png"; indexes other than the three status entries use
            // 0, the same as CPU_Status.
            info1 += "5";

            if (HWMonitorinfoIndex == (int)enum_HWMonitorInfo.CPU_Status)
            {
                info1 += "0";
            }
            else if (HWMonitorinfoIndex == (int)enum_HWMonitorInfo.DDR_Status)
            {
                info1 += "1";
            }
            else if (HWMonitorinfoIndex == (int)enum_HWMonitorInfo.GPU_Status)
            {
                info1 += "2";
            }
            else
            {
                info1 += "0";
            }

            info1 += imageFormat;
            bool ret = true;
            // The node is played with the caller's speed as scroll speed before the file arrives.
            // The same file is then uploaded a second time under the S1 name, for example
            // "M0-S1-O-R351.png".
            ret &= PlayMediaNode(info1, 0, 0, 0, (byte)speed);
            ret &= UpdateFile(fileName, info1);
            Thread.Sleep(200);
            string info2 = info1.Replace("S0", "S1");
            ret &= UpdateFile(fileName, info2);
            return ret;
        }
        #endregion

        #region clock
        internal bool SwitchMode_Clock(int clockType, int hourFormat)
        {
            bool ret = true;
            if (clockType >= 10)
            {
                return false;    //only can implement clocktype from 0~9
            }

            // Values above 1 are rejected; 0 and 1 match the two enum_HourFormat entries.
            if (hourFormat > 1)
            {
                return false;
            }

            byte[] screen = new byte[10];
            byte slideShow = 0;
            // Exactly one of the ten screen flags is set, the one for the chosen clock type.
            screen[clockType] = 1;

            DateTimeOffset dtOffset = new DateTimeOffset(DateTime.UtcNow);
            Int64 unixTime = dtOffset.ToUnixTimeSeconds();
            //to correct uct time when run SetDeviceTime
            float jetLag = (float)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours;
            // Per SetDeviceTime's note, device time goes first, then the host time and format, and
            // the Clock display mode last.
            ret &= SetDeviceTime(unixTime);
            ret &= SendHostTime(hourFormat, jetLag, unixTime);
            ret &= SetDisplayMode((byte)enum_Modes.Clock, slideShow, 10, screen);
            return ret;
        }
        /// <summary>
        /// Set the current system time. This command must be used firstly, otherwise the device 
        /// does not have a clock module.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool SetDeviceTime(Int64 unixTime)
        {
            // Only the low 32 bits of the seconds count are sent, little-endian. For example,
            // 1,700,000,000 (0x6553F100) becomes 00 F1 53 65.
            byte[] parameter = new byte[4];
            parameter[0] = (byte)((unixTime >> 0) & 0xFF);
            parameter[1] = (byte)((unixTime >> 8) & 0xFF);
            parameter[2] = (byte)((unixTime >> 16) & 0xFF);
            parameter[3] = (byte)((unixTime >> 24) & 0xFF);
            return HMI_SetInfo((byte)CMD.SET_DEV_TIME, (uint)CMD_LENGTH.SET_DEV_TIME_LENGTH, parameter);
        }
        /// <summary>
        /// This command is used to synchronize the local time to the device and set the display time format. 
        /// Key explanation: 1, the structure member alignment needs to be defined as 2 byte.
        /// 2, The input value of unix time must be consistent with the local time.
        /// </summary>
        /// <param name="hourFormat"></param>
        /// <param name="jetLag"></param>
        /// <param name="unixTime"></param>
        /// <returns></returns>
        private bool SendHostTime(int hourFormat, float jetLag, Int64 unixTime)
        {

            // The float offset is copied in host byte order. 8.0f is 0x41000000, which becomes 00
            // 00 00 41 on a little-endian host.
            byte[] jetBytes = BitConverter.GetBytes(jetLag);
            byte[] parameter = new byte[4 + 4 + 4];
            parameter[0] = (byte)((hourFormat >> 0) & 0xFF);
            parameter[1] = (byte)((hourFormat >> 8) & 0xFF);
            parameter[2] = (byte)((hourFormat >> 16) & 0xFF);
            parameter[3] = (byte)((hourFormat >> 24) & 0xFF);
            parameter[4] = jetBytes[0];
            parameter[5] = jetBytes[1];
            parameter[6] = jetBytes[2];
            parameter[7] = jetBytes[3];
            parameter[8] = (byte)((unixTime >> 0) & 0xFF);
            parameter[9] = (byte)((unixTime >> 8) & 0xFF);
            parameter[10] = (byte)((unixTime >> 16) & 0xFF);
            parameter[11] = (byte)((unixTime >> 24) & 0xFF);

            return HMI_SetInfo((byte)CMD.SEND_HOST_TIME, (uint)CMD_LENGTH.SEND_HOST_TIME_LENGTH, parameter);
        }
        #endregion

        #region weather
        internal bool SwitchMode_Weather()
        {
            // Weather uses one screen flag, set to 1, with slide show off.
            byte[] screen = new byte[1];
            byte slideShow = 0;
            screen[0] = 1;

            return SetDisplayMode((byte)enum_Modes.Weather, slideShow, 1, screen);
        }

        public bool SendHostWeather(float temperature, float uv, short humidity, float probabilityPrecipitation, short weather)
        {
            // Each value is clamped before encoding: temperature to -99..999, uv, humidity and
            // precipitation to 0..999, and the weather code to 0..3.
            if (temperature < -99)
            {
                temperature = -99;
            }
            if (temperature > 999)
            {
                temperature = 999;
            }
            if (uv < 0)
            {
                uv = 0;
            }
            if (uv > 999)
            {
                uv = 999;
            }

            if (humidity < 0)
            {
                humidity = 0;
            }
            if (humidity > 999)
            {
                humidity = 999;
            }

            if (probabilityPrecipitation < 0)
            {
                probabilityPrecipitation = 0;
            }
            if (probabilityPrecipitation > 999)
            {
                probabilityPrecipitation = 999;
            }

            if (weather < 0)
            {
                weather = 0;
            }

            if (weather > 3)
            {
                weather = 3;
            }

            // The 50-byte block (declared 5*4+30) holds temperature at 28, uv at 32, humidity as a
            // 2-byte short at 42, precipitation at 44 and weather as a short at 48. The remaining
            // bytes are zero; for example, humidity 65 writes 41 00 at bytes 42-43.
            byte[] parameter = new byte[50];
            byte[] t = System.BitConverter.GetBytes(temperature);
            byte[] u = System.BitConverter.GetBytes(uv);
            byte[] h = System.BitConverter.GetBytes(humidity);
            byte[] p = System.BitConverter.GetBytes(probabilityPrecipitation);
            byte[] w = System.BitConverter.GetBytes(weather);

            Array.Copy(t, 0, parameter, 28, t.Length);
            Array.Copy(u, 0, parameter, 32, u.Length);
            Array.Copy(h, 0, parameter, 42, h.Length);
            Array.Copy(p, 0, parameter, 44, p.Length);
            Array.Copy(w, 0, parameter, 48, w.Length);

            return HMI_SetInfo((byte)CMD.SEND_HOST_WEATHER, (uint)CMD_LENGTH.SEND_HOST_WEATHER_LENGTH, parameter);
        }
        #endregion

        #region MainMenu
        /// <summary>
        /// Main menu is mode 8, with one screen flag set.
        /// </summary>
        internal bool SwitchMode_MainMenu()
        {
            byte[] screen = new byte[1];
            byte slideShow = 0;
            screen[0] = 1;
            return SetDisplayMode((byte)enum_Modes.MainMenu, slideShow, 1, screen);
        }
        #endregion

        #region image
        /// <summary>
        /// Packs mode, slide-show byte, flag count and up to 16 flags. A count above 16 would make
        /// Array.Copy throw, because the block has room for only 16 flags.
        /// </summary>
        internal bool SetDisplayMode(byte mode, byte slideShow, byte count, byte[] screen)
        {
            if (screen.Length < count)
            {
                return false;
            }
            byte[] parameter = new byte[3 + 16];
            parameter[0] = mode;
            parameter[1] = slideShow;
            parameter[2] = count;
            Array.Copy(screen, 0, parameter, 3, count);

            bool ret = HMI_SetInfo((byte)CMD.SET_DISPLAY_MODE, (uint)CMD_LENGTH.SET_DISPLAY_MODE_LENGTH, parameter);
            // The mode is recorded whatever ret is, so it reflects the last requested mode rather
            // than the last acknowledged one.
            this.CurrentDisplayMode = mode;
            return ret;
        }

        /// <summary>
        /// Sets one of eight image-slot flags; imageIndex must be 0..7, and the default is slot 7.
        /// </summary>
        internal bool SwitchMode_Image(int imageIndex = 7)
        {
            byte[] screen = new byte[8];
            byte slideShow = 0;
            screen[imageIndex] = 1;
            return SetDisplayMode((byte)enum_Modes.Image, slideShow, 8, screen);
        }

        /// <summary>
        /// Builds the same Image-mode command as SwitchMode_Image, with one flag set in eight
        /// slots.
        /// </summary>
        internal bool SwitchMode_Video(int imageIndex = 7)
        {
            byte[] screen = new byte[8];
            byte slideShow = 0;
            screen[imageIndex] = 1;
            return SetDisplayMode((byte)enum_Modes.Image, slideShow, 8, screen);
        }

        /// <summary>
        /// the video size is 240x240.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal bool UploadImage(string fileName, int direction, int imageIndex = 7)
        {
            bool ret = true;
            string imageFormat = Path.GetExtension(fileName);
            string info1 = "M1-S7-V-R0" + imageFormat;
            // The extension check is case-sensitive, so ".JPG" is rejected.
            if (imageFormat.Contains(".jpg") == false &&
                imageFormat.Contains(".png") == false &&
                imageFormat.Contains(".bmp") == false &&
                imageFormat.Contains(".gif") == false)
            {
                ret = false;
                return ret;
            }

            //upload jpg
            if (direction == 0 || direction == 180)
            {
                info1 = "M1-S" + imageIndex.ToString() + "-O-R0" + imageFormat;
            }
            else if (direction == 90 || direction == 270)
            {
                info1 = "M1-S" + imageIndex.ToString() + "-O-R1" + imageFormat;
            }

            ret &= UpdateFile(fileName, info1);
            return ret;
        }

        internal bool UploadVideo(string fileName, int direction, int imageIndex = 7)
        {
            string imageFormat = Path.GetExtension(fileName);
            string info1 = "M1-S7-V-R0" + imageFormat;
            if (imageFormat.Contains(".mp4") == false &&
                imageFormat.Contains(".avi") == false)
            {
                return false;
            }

            // Same naming as UploadImage but with V. For example, "clip.mp4" at 0 degrees into
            // slot 6 becomes "M1-S6-V-R0.mp4".
            if (direction == 0 || direction == 180)
            {
                info1 = "M1-S" + imageIndex.ToString() + "-V-R0" + imageFormat;
            }
            else if (direction == 90 || direction == 270)
            {
                info1 = "M1-S" + imageIndex.ToString() + "-V-R1" + imageFormat;
            }

            return UpdateFile(fileName, info1);
        }
        #endregion

        #region file transfer


        /// <summary>
        /// Serializes whole transfers, so one file's announcement and data stream cannot interleave
        /// with another's. Lock_HID guards each packet separately.
        /// </summary>
        object Lock_UpdateFile = new object();

        //是否在忙碌中(不能做Get Data這些事情)
        bool Is4483Busy = false;

        /// <summary>
        /// This function will sent a specified file with the node type given.
        /// General used for file transfer.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="NodeType"></param>
        internal bool UpdateFile(string fileName, string NodeName)
        {
            // Returns false when disconnected, when the file does not exist or when it cannot be
            // read. The whole file is loaded into memory before anything is sent.
            if (IsConnected_4483 == false)
            {
                return false;
            }
            lock (Lock_UpdateFile)
            {
                Is4483Busy = true;
                bool ret = false;
                if (System.IO.File.Exists(fileName) == true)
                {
                    byte[] fileBuffer = new byte[1]; int fileLength = 0;
                    ret = GetFileBuffer(fileName, out fileBuffer, out fileLength);
                    if (ret == true)
                    {
                        ret = HMI_SendFileNode(fileLength, NodeName);
                        ret &= HMI_StartSendData(fileBuffer, (uint)fileLength);
                    }
                }
                Is4483Busy = false;
                return ret;
            }
        }
        internal bool UploadLoadingImage(string fileName, int direction)
        {
            bool ret = true;
            string imageFormat = Path.GetExtension(fileName);
            // A ".mp4" file (exact match) takes the video path and the "V" node type; everything
            // else goes through UploadImage as "O". Both use slot 6.
            string nodeType = imageFormat == ".mp4" ? "V" : "O";
            if (imageFormat == ".mp4")
            {
                ret &= UploadVideo(fileName, direction, 6);
            }
            else
            {
                ret &= UploadImage(fileName, direction, 6);
            }
            Thread.Sleep(100);
            // Saves the same node name that the upload used; for example, "boot.gif" at 180
            // degrees saves "M1-S6-O-R0.gif". Other angles skip the save.
            if (direction == 0 || direction == 180)
            {
                ret &= SaveFileNode("M1-S6-" + nodeType + "-R0" + imageFormat);
            }
            else if (direction == 90 || direction == 270)
            {
                ret &= SaveFileNode("M1-S6-" + nodeType + "-R1" + imageFormat);
            }
            Thread.Sleep(100);
            return ret;
        }
        internal bool SaveFileNode(string NodeName)
        {
            // The ASCII name is zero-padded to 32 bytes. Names longer than 32 bytes return false
            // without sending.
            byte[] parameter = new byte[32];

            Byte[] nodeNameByte = Encoding.ASCII.GetBytes(NodeName);
            if (nodeNameByte.Length > 32)
            {
                return false;
            }
            Array.Copy(nodeNameByte, 0, parameter, 0, nodeNameByte.Length);

            return HMI_SetInfo((byte)CMD.SAVE_FILE_NODE, (uint)CMD_LENGTH.SAVE_FILE_NODE_LENGTH, parameter);
        }

        internal bool PlayMediaNode(string NodeName, int x, int y, byte scrollDir, byte scrollSpeed)
        {
            // 42-byte block: name in bytes 0-31, x as int32 at 32, y at 36, scroll direction at 40
            // and scroll speed at 41.
            byte[] parameter = new byte[42];

            Byte[] nodeNameByte = Encoding.ASCII.GetBytes(NodeName);
            if (nodeNameByte.Length > 32)
            {
                return false;
            }
            Array.Copy(nodeNameByte, 0, parameter, 0, nodeNameByte.Length);

            byte[] xbyte = System.BitConverter.GetBytes(x);
            byte[] ybyte = System.BitConverter.GetBytes(y);
            Array.Copy(xbyte, 0, parameter, 32, xbyte.Length);
            Array.Copy(ybyte, 0, parameter, 36, ybyte.Length);
            parameter[40] = scrollDir;
            parameter[41] = scrollSpeed;
            return HMI_SetInfo((byte)CMD.PLAY_MEDIA_NODE, (uint)CMD_LENGTH.PLAY_MEDIA_NODE_LENGTH, parameter);
        }

        internal bool StopMediaNode(string NodeName)
        {
            // Same 32-byte name block as SaveFileNode, sent with the stop command code.
            byte[] parameter = new byte[32];

            Byte[] nodeNameByte = Encoding.ASCII.GetBytes(NodeName);
            if (nodeNameByte.Length > 32)
            {
                return false;
            }
            Array.Copy(nodeNameByte, 0, parameter, 0, nodeNameByte.Length);

            return HMI_SetInfo((byte)CMD.STOP_MEDIA_NODE, (uint)CMD_LENGTH.STOP_MEDIA_NODE_LENGTH, parameter);
        }

        internal bool PauseMediaNode(string NodeName)
        {
            // Same 32-byte name block, sent with the pause command code.
            byte[] parameter = new byte[32];

            Byte[] nodeNameByte = Encoding.ASCII.GetBytes(NodeName);
            if (nodeNameByte.Length > 32)
            {
                return false;
            }
            Array.Copy(nodeNameByte, 0, parameter, 0, nodeNameByte.Length);

            return HMI_SetInfo((byte)CMD.PAUSE_MEDIA_NODE, (uint)CMD_LENGTH.PAUSE_MEDIA_NODE_LENGTH, parameter);
        }

        internal bool DeleteFileNode(string NodeName)
        {
            // Same 32-byte name block, sent with the delete command code; SetUserApp uses it to
            // remove icons.
            byte[] parameter = new byte[32];

            Byte[] nodeNameByte = Encoding.ASCII.GetBytes(NodeName);
            if (nodeNameByte.Length > 32)
            {
                return false;
            }
            Array.Copy(nodeNameByte, 0, parameter, 0, nodeNameByte.Length);

            return HMI_SetInfo((byte)CMD.DEL_FILE_NODE, (uint)CMD_LENGTH.DEL_FILE_NODE_LENGTH, parameter);
        }

        internal bool SendHostMsg(string message)
        {
            // Up to 46 ASCII bytes go into a zero-padded 55-byte block; 55 + 8 header bytes fill
            // the 63-byte packet exactly. An empty message sends 55 zero bytes.
            byte[] parameter = new byte[55];

            Byte[] messageBytes = Encoding.ASCII.GetBytes(message);
            if (messageBytes.Length > 46)
            {
                return false;
            }
            Array.Copy(messageBytes, 0, parameter, 0, messageBytes.Length);

            return HMI_SetInfo((byte)CMD.SEND_HOST_MSG, (uint)CMD_LENGTH.SEND_HOST_MSG_LENGTH, parameter);
        }

        /// <summary>
        /// This function will sent a specified file with the node type given.
        /// General used for file transfer.
        /// AP-> Dev:(34 11 XX XX XX XX 00 data) (DATA LEN:04 + 32)
        /// Dev-> AP:(35 05 04 00 00 00 00) (DATA LEN:04 + 32)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="NodeType"></param>
        private bool HMI_SendFileNode(int fileLength, string NodeName)
        {
            // Set before anything is sent, so HeartBeat_Task skips its GetDeviceInfo poll while a
            // transfer is starting; HMI_StartSendData clears it.
            SendingFileNodeFlag = true;
            byte[] parameter = new byte[55];
            parameter[0] = (byte)((fileLength >> 0) & 0xFF);
            parameter[1] = (byte)((fileLength >> 8) & 0xFF);
            parameter[2] = (byte)((fileLength >> 16) & 0xFF);
            parameter[3] = (byte)((fileLength >> 24) & 0xFF);

            Byte[] nodeNameByte = Encoding.ASCII.GetBytes(NodeName);
            if (nodeNameByte.Length > 32)
            {
                return false;
            }
            Array.Copy(nodeNameByte, 0, parameter, 4, nodeNameByte.Length);

            // The declared length covers only the 4-byte size and the actual name bytes. For
            // example, "HMI_FW_Mode.ini" (15 bytes) gives 19.
            return HMI_SetInfo((byte)CMD.SEND_FILE_NODE, (uint)(4 + nodeNameByte.Length), parameter);
        }
        /// <summary>
        /// Each data write is 1024 bytes: byte 0 is 0x02 and bytes 1-1023 carry payload,
        /// zero-padded on the last chunk.
        /// </summary>
        private const int HMI_PACKET_SIZE = 1024;  //size of data in HID packet
        /// <summary>
        /// Written by the file-node methods and read by HeartBeat_Task to decide whether to poll.
        /// </summary>
        private bool SendingFileNodeFlag = false;
        private bool HMI_StartSendData(byte[] lpBuffer, UInt32 nNumberOfBytesToWrite)
        {
            bool ret = false;
            byte[] parameter = new byte[55];
            byte[] bufferOutReport = new byte[HMI_PACKET_SIZE];


            // The start command carries the total byte count in its length field and 55 zero bytes
            // as parameters.
            ret = HMI_SetInfo((byte)CMD.HMI_SEND_FILE_DATA_START, nNumberOfBytesToWrite, parameter);


            SendingFileNodeFlag = false;
            #region Transmits data of the specified size
            int nIndex = 0;

            // For a 3000-byte file the chunks are 1023, 1023 and 954 bytes, reporting 34, 68 and
            // 100 percent through integer division. An empty file sends no chunks, only the start
            // and end commands.
            while (nIndex < nNumberOfBytesToWrite)
            {
                Array.Clear(bufferOutReport, 0, bufferOutReport.Length);
                int nSizeOfChunk = (int)nNumberOfBytesToWrite - nIndex;
                if (nSizeOfChunk > HMI_PACKET_SIZE - 1)
                {
                    nSizeOfChunk = HMI_PACKET_SIZE - 1;
                }

                bufferOutReport[0] = 0x02;
                Array.Copy(lpBuffer, nIndex, bufferOutReport, 1, nSizeOfChunk);
                nIndex += nSizeOfChunk;

                // The &= on bool evaluates both sides, so if the start command failed, the first
                // chunk is still written and the method then returns false. It returns at the
                // first failed write without sending the end command.
                ret &= WriteDeviceOutput(device, bufferOutReport, (ulong)bufferOutReport.Length) == 1;
                if (ret == false)
                {
                    return false;
                }
                int percent = Convert.ToInt32((nIndex * 100L) / nNumberOfBytesToWrite);
                Event_UpdateFile(percent, null);
            }
            #endregion

            HMI_EndSendData();
            return ret;
        }
        private bool HMI_EndSendData()
        {
            byte[] parameter = new byte[55];
            // The end command declares a length of 0.
            return HMI_SetInfo((byte)CMD.HMI_SEND_FILE_DATA_END, 0, parameter);
        }
        private bool GetFileBuffer(string fileName, out byte[] fileBuffer, out int fileLength)
        {
            bool ret = true;
            fileLength = 0;
            fileBuffer = new byte[1];
            try
            {
                // Opens read-only with shared read access. Any exception, including a file longer
                // than int.MaxValue failing in Convert.ToInt32, yields false with a 1-byte buffer
                // and length 0.
                System.IO.FileStream downLoadFile = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                System.IO.BinaryReader read = new System.IO.BinaryReader(downLoadFile);
                fileLength = Convert.ToInt32(downLoadFile.Length);
                fileBuffer = read.ReadBytes(Convert.ToInt32(downLoadFile.Length));
                read.Close();
                downLoadFile.Close();
            }
            catch
            {
                ret = false;
            }

            return ret;
        }
        #endregion

        #region banner
        internal bool SwitchMode_Banner(int style, int bannerDirection, int fanDirection, int speed, string bannerfileName)
        {
            bool ret = true;
            byte[] screen = new byte[2];
            byte slideShow = 0;
            // bannerDirection 0 puts the style in flag 0, and any other value puts it in flag 1.
            if (bannerDirection == 0)
            {
                screen[0] = (byte)style;
            }
            else
            {
                screen[1] = (byte)style;
            }

            ret &= SetDisplayMode((byte)enum_Modes.Banner, slideShow, 2, screen);
            // The display mode is sent, then after a 100 ms pause the banner text image is played
            // and uploaded.
            Thread.Sleep(100);
            ret &= UploadBannerWords(bannerDirection, fanDirection, speed, bannerfileName);
            return ret;
        }

        private bool UploadBannerWords(int bannerDirection, int fanDirection, int speed, string fileName)
        {
            // Upper-cased first, so ".png" and ".PNG" both pass.
            string imageFormat = Path.GetExtension(fileName).ToUpper();
            if (imageFormat.Contains(".PNG") == false)
            {
                return false;
            }
            // The name is M2-S0-O-R<fan rotation><position>. For example, fan at 90 degrees with a
            // bottom banner gives "M2-S0-O-R22.png".
            string info1 = "M2-S0-O-R";
            if (fanDirection == 0)
            {
                info1 += "0";
            }
            else if (fanDirection == 180)
            {
                info1 += "1";
            }
            else if (fanDirection == 90)
            {
                info1 += "2";
            }
            else if (fanDirection == 270)
            {
                info1 += "3";
            }
            else
            {
                info1 += "0";
            }
            if (bannerDirection == 1)
            {
                info1 += "2";     //bottom
            }
            else
            {
                info1 += "0";     //top
            }
            info1 += ".png";
            bool ret = true;
            // The bare name "M2-S0" is played with the caller's speed, then after 1 s the image is
            // uploaded under the full name.
            ret &= PlayMediaNode("M2-S0", 0, 0, 0, (byte)speed);
            Thread.Sleep(1000);
            ret &= UpdateFile(fileName, info1);
            return ret;
        }
        internal bool UploadBannerBackground(string fileName, int direction)
        {
            bool ret = true;
            string fileFormat = Path.GetExtension(fileName);
            // An exact, case-sensitive match against ".mp4" or ".png".
            if (fileFormat != ".mp4" &&
                fileFormat != ".png")
            {
                return false;
            }

            //upload bk
            if (direction == 0 || direction == 180)
            {
                ret &= UpdateFile(fileName, "M2-S0-V-R30" + fileFormat);
            }
            else if (direction == 90 || direction == 270)
            {
                ret &= UpdateFile(fileName, "M2-S0-V-R31" + fileFormat);
            }
            return ret;
        }
        #endregion

        #region HID relevant functions       
        /// <summary>
        /// C# lock is reentrant for the thread that holds it, so nested calls such as GetDeviceID →
        /// HMI_SetInfo → WriteOutputReport take it again without blocking.
        /// </summary>
        object Lock_HID = new object();
        /// <summary>
        /// Packet layout: bytes 0-1 are 6B 5A, byte 2 the command, byte 3 zero, bytes 4-7 DATA_LEN
        /// little-endian, then the parameters from byte 8. SetBackLight(75) gives 6B 5A 18 00 04 00
        /// 00 00 4B 00 00 00 followed by zeros.
        /// </summary>
        private bool HMI_SetInfo(byte CMD_CODE, uint DATA_LEN, byte[] parameter)
        {
            lock (Lock_HID)
            {
                bool ret = false;
                byte[] outputBuffer = new byte[63];
                // Parameter blocks longer than 55 bytes are refused, since 8 header bytes leave 55
                // of the 63.
                if (parameter.Length + 8 > 63)
                {
                    return false;
                }
                outputBuffer[0] = 0x6B;
                outputBuffer[1] = 0x5A;
                outputBuffer[2] = CMD_CODE;
                outputBuffer[3] = 0x00;

                outputBuffer[4] = (byte)((DATA_LEN >> 0) & 0xFF);
                outputBuffer[5] = (byte)((DATA_LEN >> 8) & 0xFF);
                outputBuffer[6] = (byte)((DATA_LEN >> 16) & 0xFF);
                outputBuffer[7] = (byte)((DATA_LEN >> 24) & 0xFF);
                Array.Copy(parameter, 0, outputBuffer, 8, parameter.Length);
                int count = 0;
                // Up to 10 write attempts, stopping at the first that HID_Basic reports as
                // successful.
                while (ret == false && count++ < 10)
                {
                    ret = WriteOutputReport(outputBuffer, (uint)outputBuffer.Length);
                }
                return ret;
            }
        }
        private bool HMI_GetInfo(out byte CMD_CODE, out uint DATA_LEN, out byte[] parameter)
        {
            lock (Lock_HID)
            {
                bool ret = false;
                CMD_CODE = 0;
                DATA_LEN = 0;
                parameter = new byte[HidDataLength];
                int count = 0;
                byte[] readBuffer = new byte[HidDataLength];
                // Up to 10 read attempts. The header check below runs on the last buffer even when
                // every attempt failed.
                while (ret == false && count++ < 10)
                {
                    ret = ReadInputReport(out readBuffer);
                }

                // A reply without the 6B 5A header returns false, with CMD_CODE and DATA_LEN left
                // at 0.
                if (readBuffer[0] != 0x6B || readBuffer[1] != 0x5A)
                {
                    return false;
                }
                CMD_CODE = readBuffer[2];
                DATA_LEN = (UInt32)((readBuffer[4]) + (readBuffer[5] << 8) + (readBuffer[6] << 16) + (readBuffer[7] << 24));
                // The payload is bytes 8-63, copied to the start of a 64-byte array, so its last 8
                // bytes stay zero.
                Array.Copy(readBuffer, 8, parameter, 0, parameter.Length - 8);
                return ret;
            }
        }

        private bool WriteOutputReport(byte[] Data, uint length)
        {
            lock (Lock_HID)
            {
                // The shared buffer is cleared first so bytes from an earlier, longer packet are
                // not resent. The data follows report ID 1 and must be at most 63 bytes.
                Array.Clear(OutputReportBuffer, 0, HidDataLength);
                OutputReportBuffer[0] = 1;
                Array.Copy(Data, 0, OutputReportBuffer, 1, length);
                bool ret = HID_Basic.SetOutputReport(device, OutputReportBuffer, HidDataLength) == 1;
                return ret;
            }
        }

        private bool ReadInputReport(out byte[] Data)
        {
            lock (Lock_HID)
            {
                Data = new byte[HidDataLength];
                //Read the Input report
                InputReportBuffer[0] = 1;
                bool ret = HID_Basic.GetInputReport(device, InputReportBuffer, HidDataLength) == 1;
                Array.Copy(InputReportBuffer, 0, Data, 0, Data.Length);
                return ret;
            }
        }
        /// <summary>
        /// Lock-taking wrapper. GetTouchPanelStatus uses it for touch reads, and HMI_StartSendData
        /// uses the write wrapper below for file chunks.
        /// </summary>
        private int ReadDeviceInput(IntPtr DevHandle, byte[] Data, ulong length)
        {
            lock (Lock_HID)
            {
                return HID_Basic.ReadDeviceInput(DevHandle, Data, length);
            }
        }

        private int WriteDeviceOutput(IntPtr DevHandle, byte[] Data, ulong length)
        {
            lock (Lock_HID)
            {
                return HID_Basic.WriteDeviceOutput(DevHandle, Data, length);
            }
        }
        #endregion

        #region Input report from MCU
        Thread Thread_TouchPanelScan = null;
        bool TouchPanelScan_IsWorking = false;
        public void TouchPanelScan_Start()
        {
            // Any running scan is stopped before a new thread starts, so at most one scan thread
            // exists through this pair of methods.
            TouchPanelScan_Stop();
            Thread_TouchPanelScan = new Thread(TouchPanelScan_Task);
            TouchPanelScan_IsWorking = true;
            Thread_TouchPanelScan.Start();
        }
        public void TouchPanelScan_Stop()
        {
            // App launching is disabled before the loop flag is cleared, so a report read during
            // shutdown starts no process.
            IsEnable_LaunchAppByTouchScreen = false;
            TouchPanelScan_IsWorking = false;
            if (Thread_TouchPanelScan != null)
            {
                Thread_TouchPanelScan.Abort();
            }
            Thread.Sleep(1);
        }
        void TouchPanelScan_Task()
        {
            // The first read, with launching off, records the value already on the panel as the
            // baseline, so that value does not launch an app; polling then runs every 50 ms.
            IsEnable_LaunchAppByTouchScreen = false;
            GetTouchPanelStatus();
            Thread.Sleep(50);
            IsEnable_LaunchAppByTouchScreen = true;
            while (TouchPanelScan_IsWorking == true)
            {
                GetTouchPanelStatus();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The last byte-2 value seen. A value reported again and again causes only one handler
        /// call, made when it first changes.
        /// </summary>
        byte TouchPanel_CurrentModeIndex = 0x00;
        public bool IsEnable_LaunchAppByTouchScreen = false;

        /// <summary>
        /// This function will return TouchPanel's current status.
        /// </summary>
        /// <returns></returns>
        public bool GetTouchPanelStatus()
        {
            bool ret = false;
            if (IsConnected_4483)
            {
                InputReportBuffer[0] = 1;

                //Touch Panel
                ret = ReadDeviceInput(device, InputReportBuffer_TouchPanel, HidDataLength) == 1;
                // The compare runs even if the read failed; the buffer then still holds the
                // previous report, so no change is seen.
                if (InputReportBuffer_TouchPanel[2] != TouchPanel_CurrentModeIndex)
                {
                    TouchPanel_CurrentModeIndex = InputReportBuffer_TouchPanel[2];
                    if (IsEnable_LaunchAppByTouchScreen)
                    {
                        TouchEventHandler(TouchPanel_CurrentModeIndex);
                    }
                }
            }
            return ret;
        }
        private bool TouchEventHandler(byte touchModeIndex)
        {
            bool ret = false;
            try
            {
                // Only the three user codes act on the host, starting the stored path with
                // Process.Start. Any exception, such as one from an empty path, is caught and
                // ignored here.
                switch ((Enum_TouchModeIndex)touchModeIndex)
                {
                    case Enum_TouchModeIndex.user1:
                        Process.Start(this.AppName_User1);
                        break;
                    case Enum_TouchModeIndex.user2:
                        Process.Start(this.AppName_User2);
                        break;
                    case Enum_TouchModeIndex.user3:
                        Process.Start(this.AppName_User3);
                        break;

                    //Will execute by 75b6
                    case Enum_TouchModeIndex.shutdown_Yes:
                        break;
                    case Enum_TouchModeIndex.shutdown_Cancel:
                        break;
                    case Enum_TouchModeIndex.restart_Yes:
                        break;
                    case Enum_TouchModeIndex.restart_Cancel:
                        break;

                    //Hot key
                    case Enum_TouchModeIndex.plus:
                        break;
                    case Enum_TouchModeIndex.minus:
                        break;
                    case Enum_TouchModeIndex.shutdown:
                        break;
                    case Enum_TouchModeIndex.restart:
                        break;
                    case Enum_TouchModeIndex.controller:
                        break;
                    case Enum_TouchModeIndex.music:
                        break;
                    case Enum_TouchModeIndex.calculator:
                        break;
                    case Enum_TouchModeIndex.browser:
                        break;
                    case Enum_TouchModeIndex.PelravelCenter:
                        break;
                    default: break;
                }
            }
            catch
            {
            }
            return ret;
        }
        public bool SetUserApp(int AppNumber, int direction, string appPath)
        {
            // AppNumber must be 1 to 3. appPath must have an .exe or .url extension
            // (case-insensitive) or be empty; an empty path deletes the button's icon nodes.
            if (AppNumber < 1 || AppNumber > 3)
            {
                return false;
            }
            bool ret = true;
            string Extensions = Path.GetExtension(appPath);
            string currentPackageIndex = "";
            string appIconPath = "M8-S0-O-R0121.jpg";
            string appIconPath_Select = "M8-S0-O-R0131.jpg";
            bool isEXECode = Extensions.ToUpper().Contains(".EXE");
            bool isURL = Extensions.ToUpper().Contains(".URL");

            if (!isEXECode && !isURL && appPath != "")
            {
                return false;
            }
            string direction_string = "0";
            if (direction == 180)
            {
                direction_string = "1";
            }
            else if (direction == 90)
            {
                direction_string = "2";
            }
            else if (direction == 270)
            {
                direction_string = "3";
            }
            else
            {
                direction_string = "0";
            }

            // Icons come from ImagePath\UserApp\<rotation digit>. For example, AppNumber 2 at 90
            // degrees writes "M8-S0-O-R2122.jpg" and "M8-S0-O-R2132.jpg".
            currentPackageIndex = "\\UserApp\\" + direction_string;
            switch (AppNumber)
            {
                case 1:
                    // The stored path is replaced before any upload, so it changes even if the
                    // icon transfer then fails.
                    AppName_User1 = appPath;
                    appIconPath = "M8-S0-O-R" + direction_string + "121.jpg";
                    appIconPath_Select = "M8-S0-O-R" + direction_string + "131.jpg";
                    break;
                case 2:
                    AppName_User2 = appPath;
                    appIconPath = "M8-S0-O-R" + direction_string + "122.jpg";
                    appIconPath_Select = "M8-S0-O-R" + direction_string + "132.jpg";
                    break;
                case 3:
                    AppName_User3 = appPath;
                    appIconPath = "M8-S0-O-R" + direction_string + "123.jpg";
                    appIconPath_Select = "M8-S0-O-R" + direction_string + "133.jpg";
                    break;

            }

            if (isEXECode)
            {
                ret &= UpdateFile(ImagePath + currentPackageIndex + "\\main_adv_btn_exe.jpg", appIconPath);
                Thread.Sleep(500);
                ret &= UpdateFile(ImagePath + currentPackageIndex + "\\main_adv_btn_exe_select.jpg", appIconPath_Select);
                Thread.Sleep(500);
            }
            else if (isURL)
            {
                ret &= UpdateFile(ImagePath + currentPackageIndex + "\\main_adv_btn_web.jpg", appIconPath);
                Thread.Sleep(500);
                ret &= UpdateFile(ImagePath + currentPackageIndex + "\\main_adv_btn_web_select.jpg", appIconPath_Select);
                Thread.Sleep(500);
            }
            else
            {
                ret &= DeleteFileNode(appIconPath);
                Thread.Sleep(500);
                ret &= DeleteFileNode(appIconPath_Select);
                Thread.Sleep(500);
            }
            return ret;
        }
        #endregion

        #region PCM
        internal bool UploadPCM(string fileName, int PcmIndex)
        {
            string pcmPath = "";
            //upload pcm
            if (Path.GetExtension(fileName).Contains(".pcm") == false)
            {
                return false;
            }
            // Maps the first five clip indexes to target file names. The file is uploaded, then
            // after 1 s its node is saved, followed by a 2 s pause.
            switch (PcmIndex)
            {
                case (int)enum_PCM_Index.booting:
                    pcmPath = "booting2.pcm";
                    break;
                case (int)enum_PCM_Index.cpu:
                    pcmPath = "cpu2.pcm";
                    break;
                case (int)enum_PCM_Index.vga:
                    pcmPath = "vga2.pcm";
                    break;
                case (int)enum_PCM_Index.ddr:
                    pcmPath = "ddr2.pcm";
                    break;
                case (int)enum_PCM_Index.booting_fail:
                    pcmPath = "booting_fail2.pcm";
                    break;
            }
            bool ret = true;
            ret = UpdateFile(fileName, pcmPath);
            Thread.Sleep(1000);
            ret &= SaveFileNode(pcmPath);
            Thread.Sleep(2000);
            return ret;
        }

        internal bool PlayPCM(int PcmIndex)
        {
            string setMessage = "";
            // Each index maps to a fixed ASCII message sent through SendHostMsg.
            switch (PcmIndex)
            {
                case (int)enum_PCM_Index.booting:
                    setMessage = "55AABOOT5AA5";
                    break;
                case (int)enum_PCM_Index.booting_fail:
                    setMessage = "55AABOOTFAIL5AA5";
                    break;
                case (int)enum_PCM_Index.cpu:
                    setMessage = "55AACPU5AA5";
                    break;
                case (int)enum_PCM_Index.cpu_overheat:
                    setMessage = "55AACPUOVERHEAT5AA5";
                    break;
                case (int)enum_PCM_Index.ddr:
                    setMessage = "55AADDR5AA5";
                    break;
                case (int)enum_PCM_Index.vga:
                    setMessage = "55AAVGA5AA5";
                    break;
                case (int)enum_PCM_Index.stop:
                    setMessage = "55AASTOPPCMPREVIEW5AA5";
                    break;
            }
            return SendHostMsg(setMessage);
        }

        internal bool SwitchPcmSource(int booting, int cpu, int vga, int ddr, int booting_fail)
        {
            // Each flag is normalized to 0 or 1, with any other value becoming 0.
            if (booting != 0 && booting != 1)
            {
                booting = 0;
            }
            if (cpu != 0 && cpu != 1)
            {
                cpu = 0;
            }
            if (vga != 0 && vga != 1)
            {
                vga = 0;
            }
            if (ddr != 0 && ddr != 1)
            {
                ddr = 0;
            }
            if (booting_fail != 0 && booting_fail != 1)
            {
                booting_fail = 0;
            }
            string setMessage = "55AAPCM1";
            // The flags go in the order booting, cpu, vga, ddr, booting_fail, which differs from
            // the enum order. For example, (1,0,1,1,0) gives "55AAPCM1101100008AA5".
            setMessage += booting.ToString() + cpu.ToString() + vga.ToString() + ddr.ToString() + booting_fail.ToString() + "0008AA5";
            return SendHostMsg(setMessage);
        }


        #endregion


        #region Timer
        /// <summary>
        /// Runs every second on a thread-pool thread. For each device it first checks whether the
        /// open handle still answers with the expected IDs, and it closes and reopens the handle
        /// only when that check fails and the device is present.
        /// </summary>
        public void Timer_ReConnect_Task(object obj)
        {
            ushort vid, pid;
            vid = 0;
            pid = 0;
            UInt16 rev = 0;
            ushort VID_7D26, PID_7D26, REV_7D26;
            VID_7D26 = 0;
            PID_7D26 = 0;
            REV_7D26 = 0;

            if (HID_Basic.GetAttributes(device_NUC126, ref VID_7D26, ref PID_7D26, ref REV_7D26) == 1 &&
                VID_7D26 == VID_7D26_2 &&
                PID_7D26 == PID_7D26_2) //NUC126
            {
                //Connected.
            }
            else
            {
                // Cleared before each reopen attempt and set true only when
                // openMyDevice_Overlapped returns a non-zero handle.
                IsConnected_7D26 = false;
                if (HID_Basic.IsDeviceConnect(VID_7D26_2, PID_7D26_2, 0, 0) == 1)  //連上裝置
                {
                    HID_Basic.CloseDevice(device_NUC126);
                    device_NUC126 = HID_Basic.openMyDevice_Overlapped(VID_7D26_2, PID_7D26_2, 0, 0, 1);
                    if (device_NUC126 != IntPtr.Zero)
                    {
                        IsConnected_7D26 = true;
                    }
                }
            }

            // The display counts as connected only while GetAttributes succeeds and reports
            // USB_VID.
            if (HID_Basic.GetAttributes(device, ref vid, ref pid, ref rev) != 1 ||
                vid != USB_VID)
            {
                IsConnected_4483 = false;
                IsControllable_4483 = false;
                // While no supported display is present, the task returns without touching the old
                // handle.
                if (IsDeviceConnect() == false)  //沒有裝置
                {
                    return;
                }
                HID_Basic.CloseDevice(device);
                device = HID_Basic.openMyDevice_Read(USB_VID, USB_PID, 0, 0, 1);
                if (device != IntPtr.Zero)
                {
                    IsConnected_4483 = true;
                    // One-shot: the period -1 means Timer_Controllable_Task runs once, 16000 ms
                    // after a successful open.
                    Timer_Controllable.Change(16000, -1);   //等bootloader時間是15秒,再加1s
                }
            }
        }

        /// <summary>
        /// The callback delegates are kept in fields alongside their timers.
        /// </summary>
        TimerCallback callback;
        Timer Timer_ReConnect;
        public void Timer_ReConnect_Start()
        {
            // Old timers are disposed first, so repeated calls leave one reconnect timer and one
            // controllable timer.
            if (Timer_ReConnect != null)
            {
                Timer_ReConnect.Dispose();
            }
            if (Timer_Controllable != null)
            {
                Timer_Controllable.Dispose();
            }
            callback = new TimerCallback(Timer_ReConnect_Task);
            // First tick after 1 s, then every 1 s. The controllable timer is created disarmed
            // (-1, -1) and only the reconnect task arms it.
            Timer_ReConnect = new System.Threading.Timer(callback, null, 1000, 1000);

            callback_Controllable = new TimerCallback(Timer_Controllable_Task);
            Timer_Controllable = new System.Threading.Timer(callback_Controllable, null, -1, -1);
        }
        public void Timer_ReConnect_Stop()
        {
            if (Timer_ReConnect != null)
            {
                // Disarmed before disposal and set to null so a later Start creates a fresh one;
                // Timer_Controllable is left to the IsConnected_4483 setter.
                Timer_ReConnect.Change(-1, -1);
                Timer_ReConnect.Dispose();
                Timer_ReConnect = null;
                Thread.Sleep(1);
            }
        }

        TimerCallback callback_Controllable;
        Timer Timer_Controllable;
        public void Timer_Controllable_Task(object obj)
        {
            // Fires once per arming and raises Event_On4483ControllableChanged with true.
            IsControllable_4483 = true;
        }



        #endregion

        #region HeartBeat to device

        Thread Thread_HeartBeat = null;
        bool HeartBeat_IsWorking = false;
        public void HeartBeat_Start()
        {
            // Any earlier heartbeat thread is stopped before a new one starts.
            HeartBeat_Stop();
            HeartBeat_IsWorking = true;
            Thread_HeartBeat = new Thread(HeartBeat_Task);
            Thread_HeartBeat.Start();
        }
        public void HeartBeat_Stop()
        {
            HeartBeat_IsWorking = false;
            if (Thread_HeartBeat != null)
            {
                Thread_HeartBeat.Abort();
            }
            Thread.Sleep(1);
        }
        void HeartBeat_Task()
        {
            bool IsDisconnect_4483 = false;
            int reconnectCount = 0;
            while (HeartBeat_IsWorking == true)
            {

                // Pings the second device on every cycle. The display is polled only when no
                // file-node announcement is in progress.
                Set_HeartBeat_NUC126();
                if (SendingFileNodeFlag == false)
                {
                    uint fwVer, backLight, lcmDir, statusCode;
                    bool dataValue = GetDeviceInfo(out fwVer, out backLight, out lcmDir, out statusCode);

                    // The first failed poll switches both ports with false and opens a window.
                    // reconnectCount rises every cycle, so the flag resets once the check sees 10,
                    // 11 cycles later. While failures continue, the switch repeats about every 11
                    // seconds.
                    if (dataValue == false)
                    {
                        if (IsDisconnect_4483 == false)
                        {
                            IsDisconnect_4483 = true;
                            reconnectCount = 0;
                            Set_USBPortSwitch(false);   //Disconnect will switch port
                            Set_BTBPortSwitch(false);
                        }
                    }
                    if (reconnectCount++ >= 10)
                    {
                        reconnectCount = 0;
                        IsDisconnect_4483 = false;
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 這是寫給NUC126看的
        /// </summary>
        /// <returns></returns>
        public bool Set_HeartBeat_NUC126()
        {
            // ret starts at 1 and is bitwise-ANDed with each call's int result, so true needs both
            // the write and the read to return 1.
            int ret = 1;
            byte[] OutputReport = new byte[HidDataLength];
            byte[] InputReport = new byte[HidDataLength];
            for (int i = 0; i < OutputReport.Length; i++)
            {
                OutputReport[i] = 0xcc;
            }
            // A 64-byte report filled with 0xCC, with report ID 1 in byte 0 and command 0xFF in
            // byte 1.
            OutputReport[0] = 0x01; OutputReport[1] = 0xFF;
            ret &= HID_Basic.WriteDeviceOutput_Overlapped(device_NUC126, OutputReport, (ulong)OutputReport.Length);
            ret &= HID_Basic.ReadDeviceInput_Overlapped(device_NUC126, InputReport, (ulong)InputReport.Length);

            return ret == 1;
        }
        /// <summary>
        /// 這是寫給NUC126看的
        /// </summary>
        /// <returns></returns>
        public bool Set_USBPortSwitch(bool isUart)
        {
            int ret = 1;
            byte[] OutputReport = new byte[HidDataLength];
            byte[] InputReport = new byte[HidDataLength];
            for (int i = 0; i < OutputReport.Length; i++)
            {
                OutputReport[i] = 0xcc;
            }
            // Command 0xE3. Byte 6 carries 1 when isUart is true and 0 otherwise; a 10 ms pause
            // separates the write from the read.
            OutputReport[0] = 0x01; OutputReport[1] = 0xE3;
            OutputReport[6] = isUart == true ? (byte)0x01 : (byte)0x00;
            ret &= HID_Basic.WriteDeviceOutput_Overlapped(device_NUC126, OutputReport, (ulong)OutputReport.Length);
            Thread.Sleep(10);
            ret &= HID_Basic.ReadDeviceInput_Overlapped(device_NUC126, InputReport, (ulong)InputReport.Length);

            return ret == 1;
        }

        public bool Set_BTBPortSwitch(bool isUart)
        {
            int ret = 1;
            byte[] OutputReport = new byte[HidDataLength];
            byte[] InputReport = new byte[HidDataLength];
            for (int i = 0; i < OutputReport.Length; i++)
            {
                OutputReport[i] = 0xcc;
            }
            // Same layout as Set_USBPortSwitch but with command 0xE5.
            OutputReport[0] = 0x01; OutputReport[1] = 0xE5;
            OutputReport[6] = isUart == true ? (byte)0x01 : (byte)0x00;
            ret &= HID_Basic.WriteDeviceOutput_Overlapped(device_NUC126, OutputReport, (ulong)OutputReport.Length);
            Thread.Sleep(10);
            ret &= HID_Basic.ReadDeviceInput_Overlapped(device_NUC126, InputReport, (ulong)InputReport.Length);

            return ret == 1;
        }
        #endregion

        #region Registry
        private bool SetKeyValue(string KeyPath, string KeyName, object KeyValue, RegistryValueKind Kind)
        {

            bool ret = false;
            // Any exception thrown by CRegistry.SetKeyValue is caught and turned into a false
            // result.
            try
            {
                ret = CRegistry.SetKeyValue(KeyPath, KeyName, KeyValue, Kind);
            }
            catch
            {

            }

            return ret;



        }

        #endregion


    }
}
