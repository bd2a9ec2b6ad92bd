/*
 * Runs the panel update in one of two modes, chosen from the command line. With neither -v nor -f,
 * the window is shown. The device's connect event then fills in the current versions and enables
 * the buttons, and each button flashes one file on a BackgroundWorker whose completion handler
 * reports the result and re-enables the buttons. With -v or -f, the window stays hidden and the
 * constructor checks files, connection and versions synchronously. It then writes the versions to
 * the registry (-v) or runs the needed updates inline and records their results (-f), and exits.
 * The version strings, check flags, success flags and Updatable are shared state: the checks set
 * them, and the update and UI code read them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace TorvoTec
{
    public partial class MainWindow
    {
        private const string AppName = "PELRAVEL Update Tool";

        private readonly Class_TouchPanel_4483 device_4483 = new Class_TouchPanel_4483();

        private LogWriter log = new LogWriter("TorvoTec.log");
        /// <summary>
        /// Read again in Window_Closing to tell the command-line mode from the windowed mode.
        /// </summary>
        private string[] pargs = Environment.GetCommandLineArgs();
        /// <summary>
        /// Bit flags built by CheckUpdate: 1 means the firmware needs updating, 2 means the data
        /// image does, and 3 means both.
        /// </summary>
        private byte Updatable;
        private bool IsPassed_CheckConnect;
        private bool IsPassed_CheckBinfile;
        private bool IsPassed_CheckVersion;
        /// <summary>
        /// Stays true for the rest of the session once set, which keeps the matching update button
        /// disabled from then on.
        /// </summary>
        private bool IsFWUpdateSuccess_FW;
        private bool IsFWUpdateSuccess_Flash;

        public int _ProgressBar_Count;

        private readonly BackgroundWorker FWUpdateWorker_FW = new BackgroundWorker();
        private readonly BackgroundWorker FWUpdateWorker_Flash = new BackgroundWorker();

        private string Binfile_Path_4483 = "";
        private string Binfile_Path_Flash = "";

        /// <summary>
        /// Defaults of "0" are what WriteRegistry records when the file or device checks never fill
        /// these in.
        /// </summary>
        private string Binfile_Version_4483 = "0";
        private string Binfile_Version_Flash = "0";
        private string Current_Version_4483 = "0";
        private string Current_Version_Flash = "0";


        /// <summary>
        /// Progress arrives from the device event during flashing, so the setter posts the bar
        /// update to the UI thread with BeginInvoke. The backing field changes at once, and the bar
        /// follows later.
        /// </summary>
        public int ProgressBar_Count
        {
            get => _ProgressBar_Count;
            set
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressBar_FWUpdate.Value = value;
                }));
                _ProgressBar_Count = value;
            }
        }

        public MainWindow()
        {
            log.Log_Write("//==================== Start 4483 Update Tool ====================//");
            InitializeComponent();
            TextBlock_APVersion.Text = this.GetType().Assembly.GetName().Version.ToString();
            // Subscriptions are made before Init so that connect and progress events raised by the
            // device are not missed.
            device_4483.Event_UpdateFile += FWUpdateEventHandler;
            FWUpdateWorker_FW.DoWork += UpdateTask_FW;
            FWUpdateWorker_FW.RunWorkerCompleted += FWUpdateCompletedEventHandler_FW;
            FWUpdateWorker_Flash.DoWork += UpdateTask_Flash;
            FWUpdateWorker_Flash.RunWorkerCompleted += FWUpdateCompletedEventHandler_Flash;
            device_4483.Event_On4483ConnectChanged += Handler_On4483ConnectChanged;
            device_4483.Init();


            // check UI show or not
            int argv = Array.IndexOf(pargs, "-v");
            int argf = Array.IndexOf(pargs, "-f");

            bool normalOpen = (argv == -1) && (argf == -1);

            // Runs in both modes, so the objective-version labels are filled before the window
            // appears.
            IsPassed_CheckBinfile = CheckBinfile();

            if (!normalOpen)
            {
                this.Visibility = Visibility.Hidden;

                // Blocks for up to 30 seconds until the 4483 reports connected.
                IsPassed_CheckConnect = CheckConnect();

                if (IsPassed_CheckConnect)
                {
                    IsPassed_CheckVersion = CheckVersion();
                }

                // CheckUpdate's return value is not used; its result is read from the Updatable
                // field below.
                if (IsPassed_CheckBinfile && IsPassed_CheckConnect && IsPassed_CheckVersion)
                {
                    CheckUpdate();
                }


                if (argv > -1)
                {
                    log.Log_Write("// Command - v");
                    WriteRegistry();
                }
                else if (argf != -1)
                {
                    log.Log_Write("// Command - f");
                    if (IsPassed_CheckConnect && IsPassed_CheckBinfile && IsPassed_CheckVersion)
                    {
                        if (Updatable > 0)
                        log.Log_Write("// Start FW update.");
                        else
                        log.Log_Write("// No need to update.");
                    }
                    else
                    {
                        // Zeroing Updatable ensures neither update branch below runs, so the
                        // failure path continues straight to the exit.
                        Updatable = 0;
                        log.Log_Write("// Check fail, stop FW update.");
                        this.Close();
                    }

                    if (Updatable == 1 || Updatable == 3)
                    {
                        // In -f mode the update tasks run synchronously on this thread rather than
                        // on the workers, so the busy checks in Window_Closing do not apply.
                        UpdateTask_FW(null, null);
                        log.Log_Write("// UpdateFW - " + IsFWUpdateSuccess_FW.ToString());
                        // The bool is stored as a string value named UpdateFW.
                        CRegistry.SetKeyValue("", "UpdateFW", IsFWUpdateSuccess_FW, Microsoft.Win32.RegistryValueKind.String);
                    }

                    if (Updatable == 2 || Updatable== 3)
                    {
                        UpdateTask_Flash(null, null);
                        log.Log_Write("// UpdateFlash - " + IsFWUpdateSuccess_Flash.ToString());
                        CRegistry.SetKeyValue("", "UpdateFlash", IsFWUpdateSuccess_Flash, Microsoft.Win32.RegistryValueKind.String);
                    }
                    Thread.Sleep(2000);
                }
            }

            // Command-line runs always end here with exit code 1, whatever the outcome; the
            // results are reported through the registry instead.
            if (!normalOpen)
            {
                Close();
                Environment.Exit(1);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                });
            });
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            int argv = Array.IndexOf(pargs, "-v");
            int argf = Array.IndexOf(pargs, "-f");

            bool normalOpen = (argv == -1) && (argf == -1);

            // Closing is refused while either worker is flashing, so the device is never closed
            // mid-update.
            if (FWUpdateWorker_FW.IsBusy || FWUpdateWorker_Flash.IsBusy)
            {
                MessageBox.Show("FW updating, please wait.", AppName);
                e.Cancel = true;
                return;
            }

            device_4483.CloseDevice();

            // A restart is offered only in windowed mode, and only after at least one update was
            // verified.
            if (normalOpen)
            {
                if (IsFWUpdateSuccess_FW || IsFWUpdateSuccess_Flash)
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show("You must restart your system to take effect.\n Click Yes to restart now or click No to restart later.", "LED Update Tool", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        WindowsRestart.DoExitWin(2);
                    }
                }
            }
            log.Log_Write("//==================== End Update Tool ====================//");
        }

        private void Button_UpdateFW_Click(object sender, RoutedEventArgs e)
        {
            // The listed processes are ended before the busy check, so they are terminated even
            // when the click is then refused.
            KillExe();

            if (FWUpdateWorker_FW.IsBusy || FWUpdateWorker_Flash.IsBusy)
            {
                MessageBox.Show("FW updating, please wait.", AppName);
                return;
            }

            // Both buttons stay disabled until the completion handler decides which to re-enable,
            // so a second update cannot start in between.
            Button_UpdateFW.IsEnabled = false;
            Button_UpdateFlash.IsEnabled = false;
            TextBlock_CurrentVerFW.Text = "Updating...";
            log.Log_Write("// FW update UI - Start update FW");
            ProgressBar_FWUpdate.Value = 0;
            ProgressBar_Count = 0;
            FWUpdateWorker_FW.RunWorkerAsync();
        }

        private void Button_UpdateFlash_Click(object sender, RoutedEventArgs e)
        {
            KillExe();

            if (FWUpdateWorker_FW.IsBusy || FWUpdateWorker_Flash.IsBusy)
            {
                MessageBox.Show("FW updating, please wait.", AppName);
                return;
            }

            Button_UpdateFW.IsEnabled = false;
            Button_UpdateFlash.IsEnabled = false;
            TextBlock_CurrentVerFlash.Text = "Updating...";
            log.Log_Write("// FW update UI - Start update Flash");
            ProgressBar_FWUpdate.Value = 0;
            ProgressBar_Count = 0;
            FWUpdateWorker_Flash.RunWorkerAsync();
        }


        /// <summary>
        /// The device may raise this off the UI thread, so all UI work is posted through the
        /// Dispatcher.
        /// </summary>
        private void Handler_On4483ConnectChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (device_4483.IsConnected_4483)
                {
                    log.Log_Write("// On4483ConnectChanged - 4483 Connected.");
                    // Refreshes the current-version labels and the button states each time the
                    // panel reconnects, including after a flash.
                    CheckVersion();
                }
                else
                {
                    TextBlock_CurrentVerFW.Text = "Waiting for device connect...";
                    Button_UpdateFW.IsEnabled = false;
                    Button_UpdateFlash.IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Takes the last match returned for each file pattern and cuts its version out of the
        /// path. For example, "conprog_12345678.bin" gives "12345678" (8 characters after "conprog"
        /// plus one more), and "NAND_FAT_100MB_00012.bin" gives "00012". With no match,
        /// GetUpperBound returns -1, and the index throws into the catch, which returns false.
        /// </summary>
        private bool CheckBinfile()
        {
            bool result = true;
            DirectoryInfo directorys = new DirectoryInfo(Environment.CurrentDirectory);
            try
            {
                FileInfo[] fileList_FW = directorys.GetFiles("conprog*.bin");
                Binfile_Path_4483 = fileList_FW[fileList_FW.GetUpperBound(0)].FullName;
                Binfile_Version_4483 = Binfile_Path_4483.Substring(Binfile_Path_4483.IndexOf("conprog") + 8, 8);
                TextBlock_ObjectVerFW.Text = "FW:\t" + Binfile_Version_4483;
                log.Log_Write("// CheckBinfile - FW: v" + Binfile_Version_4483);
                result &= true;

                FileInfo[] fileList_Flash = directorys.GetFiles("NAND_FAT_100MB_*.bin");
                Binfile_Path_Flash = fileList_Flash[fileList_Flash.GetUpperBound(0)].FullName;
                Binfile_Version_Flash = Binfile_Path_Flash.Substring(Binfile_Path_Flash.IndexOf("NAND_FAT_100MB_") + 15, 5);
                TextBlock_ObjectVerFlash.Text = "Data:\t" + Binfile_Version_Flash;
                log.Log_Write("// CheckBinfile - Flash: v" + Binfile_Version_Flash);
                result &= true;
            }
            catch
            {
                log.Log_Write("// CheckBinfile - Load LED Binfile fail");
                result = false;
            }
            return result;
        }

        private bool CheckVersion()
        {
            bool result = true;

            uint devicever, backLight, lcmDir, statusCode;
            int Dataver;
            // The non-short-circuit & makes GetFlashVersion run even when GetDeviceInfo fails.
            result = result & device_4483.GetDeviceInfo(out devicever, out backLight, out lcmDir, out statusCode);
            result = result & device_4483.GetFlashVersion(out Dataver);

            // The firmware version is shown in hex, for example 0x12345678 as "12345678", and the
            // data version is padded to five digits, for example 12 as "00012", to match the
            // formats cut from the file names.
            Current_Version_4483 = devicever.ToString("X");
            Current_Version_Flash = Dataver.ToString("D5");

            if (devicever != 0)
            {
                log.Log_Write("// CheckVersion - FW: v" + Current_Version_4483);
                TextBlock_CurrentVerFW.Text = "FW:\t" + Current_Version_4483;
            }

            if (Dataver != 0)
            {
                log.Log_Write("// CheckVersion - Flash: v" + Current_Version_Flash);
                TextBlock_CurrentVerFlash.Text = "Data:\t" + Current_Version_Flash;
            }


            // Button states are left alone while a worker runs. The data update is offered only
            // once the device firmware equals the file's firmware version.
            if (!FWUpdateWorker_FW.IsBusy && !FWUpdateWorker_Flash.IsBusy)
            {
                if (!IsFWUpdateSuccess_FW)
                {
                    Button_UpdateFW.IsEnabled = true;
                }
                            if (!IsFWUpdateSuccess_Flash && Current_Version_4483.Equals(Binfile_Version_4483))
                            {
                                Button_UpdateFlash.IsEnabled = true;
                            }
            }

            return result;
        }

        /// <returns>
        /// true : 4483 connect
        /// false : 4483 not connect
        /// </returns>
        private bool CheckConnect()
        {
            log.Log_Write("// CheckConnect - Waiting for device 30s.");
            DateTime WaitingTimer = DateTime.Now;
            // Polls without sleeping until the panel connects or 30 seconds pass.
            while (!device_4483.IsConnected_4483)
            {
                if (DateTime.Now - WaitingTimer > TimeSpan.FromSeconds(30))
                    break;
            }

            if (device_4483.IsConnected_4483)
            {
                log.Log_Write("// CheckConnect - 4483 Connected.");
            }
            else
            {
                log.Log_Write("// CheckConnect - 4483 device not connected in 30s.");
            }

            // The 7D26 state is only logged; the result depends on the 4483 alone.
            if (device_4483.IsConnected_7D26)
            {
                log.Log_Write("// CheckConnect - 7D26 Connected.");
            }
            else
            {
                log.Log_Write("// CheckConnect - 7D26 device not connected.");
            }
            return device_4483.IsConnected_4483;
        }

        /// <summary>
        /// Parses the firmware versions as hex and the data versions as decimal integers, and adds
        /// to Updatable rather than resetting it. Example: device firmware 1A against file 20 adds 1,
        /// and a data version 00011 against 00012 with firmware not newer than the file adds 2, giving
        /// 3. When the device firmware is newer than the file, neither update is flagged.
        /// </summary>
        private byte CheckUpdate()
        {
            uint Objective_Version_4483 = Convert.ToUInt32(Binfile_Version_4483, 16);
            int Objective_Version_Flash = Convert.ToInt32(Binfile_Version_Flash);
            uint Current_Version_4483_int = Convert.ToUInt32(Current_Version_4483, 16);
            int Current_Version_Flash_int = Convert.ToInt32(Current_Version_Flash);


            if (Current_Version_4483_int < Objective_Version_4483)
            {
                Updatable++;
            }

            if ((Current_Version_Flash_int != Objective_Version_Flash) && (Current_Version_4483_int <= Objective_Version_4483))
            {
                Updatable += 2;
            }

            return Updatable;
        }

        private void WriteRegistry()
        {
            // Existing values are cleared first, so the key holds only the values written below.
            if (CRegistry.IsKeyExist(""))
            {
                CRegistry.DeleteAllKey("");
            }

            CRegistry.SetKeyValue("", "Updatable", Updatable.ToString(), Microsoft.Win32.RegistryValueKind.String);
            CRegistry.SetKeyValue("", "Current_Version_4483", Current_Version_4483, Microsoft.Win32.RegistryValueKind.String);
            CRegistry.SetKeyValue("", "Current_Version_Flash", Current_Version_Flash, Microsoft.Win32.RegistryValueKind.String);
            CRegistry.SetKeyValue("", "Binfile_Version_4483", Binfile_Version_4483, Microsoft.Win32.RegistryValueKind.String);
            CRegistry.SetKeyValue("", "Binfile_Version_Flash", Binfile_Version_Flash, Microsoft.Win32.RegistryValueKind.String);
            CRegistry.SetKeyValue("", "LED Version", Current_Version_4483 + "_" + Current_Version_Flash, Microsoft.Win32.RegistryValueKind.String);

            Version AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string AppVer = $"{AppVersion.Major}.{AppVersion.Minor}.{AppVersion.Build}.{AppVersion.Revision:00}";

            CRegistry.SetKeyValue("", "Tool Version", AppVer, Microsoft.Win32.RegistryValueKind.String);
        }

        private void FWUpdateEventHandler(object sender, EventArgs e)
        {
            // The device passes the progress value as the sender; anything other than a boxed int
            // throws here.
            this.ProgressBar_Count = (int)sender;
        }

        /// <summary>
        /// Used both as the FW worker's DoWork and as a direct call in -f mode. It sends the file
        /// under the name conprog.bin, then polls every 500 ms for up to 20 seconds until the
        /// reconnected device reports the file's version. Success is set only on an exact match of
        /// the hex string.
        /// </summary>
        private void UpdateTask_FW(object sender, DoWorkEventArgs e)
        {
            if (!IsPassed_CheckBinfile) return;
            if (!device_4483.IsConnected_4483) return;

            device_4483.UpdateFile(Binfile_Path_4483, "conprog.bin");
            // wait until error timeout.
            Thread.Sleep(1000);
            DateTimeOffset timeout = DateTimeOffset.UtcNow.Add(TimeSpan.FromSeconds(20));
            while (DateTimeOffset.UtcNow < timeout)
            {
                // wait for device connect
                if (device_4483.IsConnected_4483)
                {
                    uint devicever, backLight, lcmDir, statusCode;
                    device_4483.GetDeviceInfo(out devicever, out backLight, out lcmDir, out statusCode);

                    if (devicever.ToString("X") == Binfile_Version_4483)
                    {
                        IsFWUpdateSuccess_FW = true;
                        break;
                    }
                }
                Thread.Sleep(500);
            }
            // end check

            // wait message box read.
            Thread.Sleep(10000);
        }

        /// <summary>
        /// Same flow as UpdateTask_FW for the data image, sent as NAND_FAT.bin and verified against
        /// the five-digit data version.
        /// </summary>
        private void UpdateTask_Flash(object sender, DoWorkEventArgs e)
        {
            if (!IsPassed_CheckBinfile) return;
            if (!device_4483.IsConnected_4483) return;

            device_4483.UpdateFile(Binfile_Path_Flash, "NAND_FAT.bin");
            // wait until error timeout.
            Thread.Sleep(1000);
            DateTimeOffset timeout = DateTimeOffset.UtcNow.Add(TimeSpan.FromSeconds(20));
            while (DateTimeOffset.UtcNow < timeout)
            {
                // wait for device connect
                if (device_4483.IsConnected_4483)
                {
                    int verdata;
                    device_4483.GetFlashVersion(out verdata);

                    if (verdata.ToString("D5") == Binfile_Version_Flash)
                    {
                        IsFWUpdateSuccess_Flash = true;
                        break;
                    }
                }
                Thread.Sleep(500);
            }
            // end check

            // wait message box read.
            Thread.Sleep(10000);
        }

        /// <summary>
        /// Runs on the UI thread after the FW worker finishes. Current_Version_4483 here still
        /// holds the value from the last CheckVersion, so after a successful flash the data button
        /// is enabled only once a reconnect refreshes that value.
        /// </summary>
        private void FWUpdateCompletedEventHandler_FW(object sender, EventArgs e)
        {
            ProgressBar_FWUpdate.Value = 100;
            log.Log_Write("// FW update UI - Completed");
            if (IsFWUpdateSuccess_FW)
                MessageBox.Show("Completed!\n", AppName);
            else
                MessageBox.Show("Update Fail.\n", AppName);

            if (!IsFWUpdateSuccess_FW)
                Button_UpdateFW.IsEnabled = true;
            if (Current_Version_4483.Equals(Binfile_Version_4483) && !IsFWUpdateSuccess_Flash)
                                Button_UpdateFlash.IsEnabled = true;
        }

        private void FWUpdateCompletedEventHandler_Flash(object sender, EventArgs e)
        {
            ProgressBar_FWUpdate.Value = 100;
            log.Log_Write("// FW update UI - Completed");
            if (IsFWUpdateSuccess_Flash)
            {
                MessageBox.Show("Completed!\n", AppName);
                // After a successful data update, the user is prompted to calibrate the touch
                // screen.
                MessageBox.Show("Press the points on the screen to calibrate the touch screen.\n", AppName);
            }
            else
            {
                MessageBox.Show("Update Fail.\n", AppName);
            }
            

            // Re-applies the same button rules as CheckVersion.
            if (!IsFWUpdateSuccess_FW)
                Button_UpdateFW.IsEnabled = true;
            if (!IsFWUpdateSuccess_Flash && Current_Version_4483.Equals(Binfile_Version_4483))
                                Button_UpdateFlash.IsEnabled = true;
        }

        /// <summary>
        /// Ends these processes by image name before either update starts.
        /// </summary>
        private void KillExe()
        {
            TaskKill.Taskkill("PELRAVEL.CentralServer.exe");
            TaskKill.Taskkill("DCv2.exe");
        }

    }
}
