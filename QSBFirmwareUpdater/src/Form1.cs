/*
 * Finds USB serial devices, opens the one on the chosen COM port through QSB, shows its model,
 * serial number, firmware and PCB versions, and downloads new firmware to it through Loader. A WMI
 * watcher puts USB controller events into mEvents, and a worker thread drains that queue, compares
 * the COM port list with the mPorts snapshot and updates the port combo and connection; every UI
 * change from that thread goes through Invoke. Choosing a port opens the device, then briefly
 * closes it to read PCB pins through FTDI, then enables the E-device firmware choices. A download
 * can first read the device configuration, then run the loader, reconnect and write the
 * configuration back. A timer starts downloads on its own for newly attached serial numbers, and
 * closing the form saves settings and stops the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using TALNOVIO;

namespace QSBFirmwareUpdater
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Two description/pattern pairs in the OpenFileDialog filter format, shared by the open
        /// and save dialogs.
        /// </summary>
        const string                        QSB_FIRMWARE_FILTER = "QSB Firmware Files (*.dat)|*.dat|All Files (*.*)|*.*";
        /// <summary>
        /// Default firmware file name, used both as the fallback path beside the executable and as
        /// the dialog's preset name.
        /// </summary>
        const string                        QSB_FIRMWARE_FILE = "QSB_firmware.dat";
        const string                        UPGRADE_FIRMWARE_TITLE = "Update QSB Firmware";
        /// <summary>
        /// Shown in lblFirmwareStatus when the device's version is at least the target version; the
        /// next constant is shown otherwise.
        /// </summary>
        const string                        QSB_FIRMWARE_ALREADY_UPDATED = "(QSB firmware has been updated.)";
        const string                        QSB_FIRMWARE_AVAILABLE_FOR_UPDATE = "(QSB firmware available for update.)";
        string                              mApplicationDirectory;
        /// <summary>
        /// Serial number of the device that last received firmware, set by ReopenDevice and kept in
        /// settings; timer1_Tick skips auto-download for a device with this serial.
        /// </summary>
        int                                 mLastSerialNumberUpdated;
        /// <summary>
        /// Holds the serial already reported as updated. UpgradeQSB sets it to 0 so
        /// ConnectionChanged logs the "has been updated" message once after the reconnect, then
        /// copies the serial back to stop repeats.
        /// </summary>
        int                                 mLastSerialNumberUpdatedAndNotified;
        /// <summary>
        /// Last text added by Log; a message equal to it is not added again, so only consecutive
        /// repeats are dropped.
        /// </summary>
        string                              mLastMessagedAdded;
        const string                        HW_EVENT_LISTENER_NAME = "HWEvent Listener";
        /// <summary>
        /// Snapshot of COM port names from the last ComparePorts call; each later call compares
        /// against it and then replaces it.
        /// </summary>
        static string[]                     mPorts;
        ManagementEventWatcher              mEventWatcher;
        /// <summary>
        /// Filled on the WMI callback thread and drained by the listener thread; both sides lock on
        /// the queue itself.
        /// </summary>
        Queue<EventArrivedEventArgs>        mEvents;
        Thread                              mThreadedListener;
        /// <summary>
        /// Set before the listener starts and cleared in Shutdown; the listener reads it through
        /// the form passed to it.
        /// </summary>
        bool                                mKeepThreadRunning;            // flag used to keep event monitoring thread running
        Stream                              mBaseStream = null;            // base stream used by QSB class (Stream used so .NET disposes object)
        /// <summary>
        /// Follows the Control key through KeyDown and KeyUp, which the form sees first because
        /// KeyPreview is on.
        /// </summary>
        bool                                mEnableDownloadOverride;        // flag used to enable download regardless of serial number match
        /// <summary>
        /// Set only when OpenAttachedDevice connects, and cleared each time the port selection
        /// changes.
        /// </summary>
        bool                                mHasOpened;                     // flag to indicate device has been opened (used for disabling/enabling download button).
        Loader                              mLoader;
        QSB                                 mQSB;
        /// <summary>
        /// FTDI device index matched to the current COM port, filled by
        /// GetFTDIDeviceIndexFromComPort.
        /// </summary>
        uint                                mFTDIDeviceNo;
        /// <summary>
        /// Result of DeterminePCBVersion: -1 when unknown, 0 for PCB C, and 2 or more for later
        /// boards; values above 0 enable the E-device options.
        /// </summary>
        int                                 mPCBVersion = -1;

        /// <summary>
        /// Created on first use by MyFTDI and set back to null after a failed pin read, so the next
        /// use builds a fresh instance.
        /// </summary>
        FTD2XX_NET.FTDI                     mMyFTDI = null;

        public delegate void QSBDeviceConnectionEventHandler(QSBDeviceConnectionEventArgs args);

        /// <summary>
        /// Only builds the controls; everything that needs the watcher, settings or devices waits
        /// for Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The override starts off until the Control key is seen.
            mEnableDownloadOverride = false;
            mLastMessagedAdded = string.Empty;

            // The queue must exist before Initialize starts the watcher, which enqueues into it.
            mEvents = new Queue<EventArrivedEventArgs>();

            // create instance of the loader
            mLoader = new Loader();
            // Loader events may arrive off the UI thread; the handler marshals them before
            // logging.
            mLoader.OnLogEvent += mLoader_OnLogEvent;

            // create our instance of QSB
            mQSB = new QSB(this);
            // This subscription is repeated on each new QSB instance, since Connect and
            // OpenAttachedDevice replace mQSB.
            mQSB.OnMessageEvent += mQSB_OnError;

            // Watch for unhandled exceptions
            Application.ThreadException += Application_ThreadException;

            // Remember the application's directory
            mApplicationDirectory = Application.StartupPath + "\\";

            // Retrieve last firmware downloaded from saved settings as well as the last serial number to receive the new firmware
            try
            {
                // A failure reading any setting only resets the path; the serial number then stays
                // at its default of 0.
                txtFirmwareFile.Text = Properties.Settings.Default.FirmwareDownloadFile;
                mLastSerialNumberUpdated = Properties.Settings.Default.LastSerialNumberUpdated;
                mLastSerialNumberUpdatedAndNotified = mLastSerialNumberUpdated;
                lblLastSerialNumberUpdated.Text = mLastSerialNumberUpdated.ToString();
            }
            catch
            {
                txtFirmwareFile.Text = "";
            }
            // An empty path, saved or from the catch, falls back to the default file beside the
            // executable.
            if (txtFirmwareFile.Text.Length == 0)
            {
                txtFirmwareFile.Text = mApplicationDirectory + QSB_FIRMWARE_FILE;
            }
            // The saved value is whether the embedded QSB option was checked at close, so true
            // restores that choice and false selects the file option.
            if (Properties.Settings.Default.DownloadFromFile == true)
            {
                optUpgradeFirmwareFromEmbeddedQSBFile.Checked = true;
            }
            else
            {
                optUpgradeFirmwareFromFile.Checked = true;
            }
            string[] assemblyVersion = GetAssemblyVersion().Split('.');
            lblUpdateEDIVIDEToVersion.Text = assemblyVersion[0];
            lblUpdateEQUADToVersion.Text = assemblyVersion[1];
            string[] version = Application.ProductVersion.Split('.');
            lblUpdateQSBToVersion.Text = version[3];

            // initialize the form
            Refresh();
            // Starts the hardware watcher and scans existing ports, which may select a port and
            // open a device while the form is loading.
            Initialize();

            // set the window title
            Text = Application.ProductName + " " + Application.ProductVersion;

            // Start checking version periodically.
            timer1.Enabled = true;
        }

        /// <summary>
        /// Returns the executing assembly's version as text; callers split it on '.' and index its
        /// parts.
        /// </summary>
        static private string GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Invoke blocks the raising thread until the UI thread has run the same method again, now
        /// on the else branch.
        /// </summary>
        void mLoader_OnLogEvent(MessageEventArgs args)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate { mLoader_OnLogEvent(args); };
                this.Invoke(method);
            }
            else
            {
                Log(args.Message);
            }
        }

        /// <summary>
        /// Exceptions on the UI thread that no handler catches end up here and are logged, not
        /// shown as a dialog.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Log("Caught application exception: " + e.Exception.Message);
        }

        /// <summary>
        /// Construct the communication object.
        /// </summary>
        /// <param name="serialProductVersion">Version</param>
        void Connect(uint serialProductVersion)
        {
            // Replaces mQSB with a new instance that keeps only the port name and Updating flag of
            // the old one, closing the old one first if open; ReopenDevice uses this overload
            // after a download.
            string portName = mQSB.PortName;
            bool isUpdating = mQSB.Updating;
            if (mQSB.IsOpen)
            {
                mQSB.Close();
            }
            // Cleared first and set again only on a successful open, so mBaseStream refers to the
            // open instance's stream or is null.
            mBaseStream = null;
            mQSB = new QSB(this);
            mQSB.OnMessageEvent += mQSB_OnError;
            mQSB.PortName = portName;
            mQSB.Updating = isUpdating;
            mQSB.Connect(serialProductVersion);
            if (mQSB.IsOpen)
            {
                mBaseStream = mQSB.BaseStream;
            }
        }
        /// <summary>
        /// Same rebuild as the overload above but without a product version; the download click
        /// uses it when the device is not open.
        /// </summary>
        void Connect()
        {
            string portName = mQSB.PortName;
            bool isUpdating = mQSB.Updating;
            if (mQSB.IsOpen)
            {
                mQSB.Close();
            }
            mBaseStream = null;
            mQSB = new QSB(this);
            mQSB.OnMessageEvent += mQSB_OnError;
            mQSB.PortName = portName;
            mQSB.Updating = isUpdating;
            mQSB.Connect();
            if (mQSB.IsOpen)
            {
                mBaseStream = mQSB.BaseStream;
            }
        }

        /// <summary>
        /// Load the list of available ports and initialize the driver.
        /// </summary>
        public void Initialize()
        {
            // Any failure below shows one error dialog and skips the remaining steps, including
            // the port scan.
            try
            {
                // Create a scope for root\cimv2
                ManagementScope scope = new ManagementScope(@"root\CIMV2");

                // Need admin privileges
                scope.Options.EnablePrivileges = true;

                // Create an EventQuery object using an query for
                // win32 hardware events (wmi object events)
                WqlEventQuery query = new WqlEventQuery();

                /* Possible wmi events...
                    __InstanceCreationEvent
                    __InstanceOperationEvent
                    __InstanceDeletionEvent
                    */

                query.EventClassName = "__InstanceOperationEvent";

                // specify querey interval
                query.WithinInterval = new TimeSpan(0, 0, 1);

                // Get notified when a USB device has been connected or removed.
                query.Condition = "TargetInstance ISA " + @"'Win32_USBControllerdevice'";

                // Create the event watcher
                mEventWatcher = new ManagementEventWatcher(scope, query);

                // Bind the event handler
                mEventWatcher.EventArrived += new EventArrivedEventHandler(mEventWatcher_EventArrived);
                // Events that arrive before the listener thread starts wait in mEvents.
                mEventWatcher.Start();

                // Keep Threaded event processor running
                mKeepThreadRunning = true;

                // Start threaded event processor 
                mThreadedListener = new Thread(ProcessHardwareEvents);
                // A new Thread is a foreground thread by default, so Shutdown must stop it for the
                // process to end.
                mThreadedListener.Name = HW_EVENT_LISTENER_NAME;
                mThreadedListener.Priority = ThreadPriority.AboveNormal;
                // The form is passed as the thread argument and ProcessHardwareEvents reads the
                // running flag through it.
                mThreadedListener.Start(this);

                // Scan for already attached devices...
                ScanForAttachedDevices();
            }
            catch (Exception err)
            {
                MessageBox.Show("Caught exception in Initialize(): " + err.Message, "Initializing " + Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets the snapshot to an empty array, not null, so ComparePorts counts every present port
        /// as added and then stores them all in mPorts; the added and removed lists it returns are
        /// ignored.
        /// </summary>
        void ScanForAttachedDevices()
        {
            mPorts = new string[] { };
            string[] removed;
            string[] added;
            ComparePorts(out removed, out added);

            Log("Scanning available COM ports...");

            // Builds the combo from the new snapshot, which selects the port itself when exactly
            // one exists.
            UpdateCOMPortsCombo();
        }

        /// <summary>
        /// Rebuilds the combo from mPorts. With exactly one port it selects it, which raises
        /// cbPorts_SelectedIndexChanged and opens the device; with several the user must pick one;
        /// with none it only logs.
        /// </summary>
        void UpdateCOMPortsCombo()
        {
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate { UpdateCOMPortsCombo(); };
                this.Invoke(method);
            }
            else
            {
                cbPorts.Text = "";
                cbPorts.Items.Clear();
                foreach (string port in mPorts)
                {
                    cbPorts.Items.Add(port);
                }

                if (cbPorts.Items.Count > 0)
                {
                    Log(cbPorts.Items.Count.ToString() + " available COM ports.");
                    if (cbPorts.Items.Count == 1)
                    {
                        cbPorts.SelectedIndex = 0;
                    }
                    else
                    {
                        Log("Please select the appropriate COM port.");
                    }
                }
                else
                {
                    Log("No device connected.");
                }

                // Runs after every rebuild so the download button reflects the new selection
                // state.
                TestReadyToDownload();
            }
        }

        /// <summary>
        /// Handles the QSB error event raised by the QSB class
        /// </summary>
        /// <param name="message"></param>
        void mQSB_OnError(string message)
        {
            // Called by QSB for its messages, possibly off the UI thread, so it marshals before
            // logging.
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate { mQSB_OnError(message); };
                this.Invoke(method);
            }
            else
            {
                Log(message);
            }
        }

        void Log(string message)
        {
            // The list's thread check decides, but the call is marshalled through the form, which
            // owns the same thread.
            if (EventLogList.InvokeRequired)
            {
                MethodInvoker method = delegate { Log(message); };
                this.Invoke(method);
            }
            else
            {
                // e.g. logging "A", "A", "B", "A" adds three lines, A, B, A.
                if (mLastMessagedAdded != message)
                {
                    mLastMessagedAdded = message;
                    EventLogList.Items.Add(message);
                    // Scrolls so the newest item sits on the last visible row, e.g. 10 visible
                    // rows and 25 items give TopIndex 15.
                    int visibleItemsCount = EventLogList.Height / EventLogList.ItemHeight;
                    EventLogList.TopIndex = EventLogList.Items.Count - visibleItemsCount;
                }

                // force redraw
                EventLogList.Refresh();

                // Enabled on every call, even when a repeated message was dropped.
                btnClearHistory.Enabled = true;
            }
        }

        /// <summary>
        /// Refreshes the device labels and logs a connection message from mQSB's state. Labels go
        /// back to "?" first so a closed device leaves none of its old values; "?" in lblVersion
        /// later means no version is known.
        /// </summary>
        void ConnectionChanged()
        {
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate { ConnectionChanged(); };
                this.Invoke(method);
            }
            else
            {
                lblModel.Text = "?";
                lblSerialNumber.Text = "?";
                lblVersion.Text = "?";
                lblPCBVersion.Text = "?";
                if (mQSB.IsOpen)
                {
                    lblBaudRate.Text = mQSB.BaudRate.ToString();
                    lblModel.Text = mQSB.Model;
                    lblSerialNumber.Text = mQSB.SerialNumber.ToString();
                    lblVersion.Text = mQSB.Version.ToString();

                    // A model string containing "Unknown" marks a device without a valid
                    // configuration, so the user is sent to the download path, which prompts for
                    // model and serial.
                    if (mQSB.Model.Contains("Unknown")) 
                    {
                        Log("The attached device has not been initialized or contains an invalid configuration.");
                        Log("Please update the firmware. You will be prompted for the model and serial number.");
                    }
                    else if (mLastSerialNumberUpdated > 0 && mLastSerialNumberUpdated == mQSB.SerialNumber && mLastSerialNumberUpdatedAndNotified != mLastSerialNumberUpdated)
                    {
                        Log(mQSB.Model + " device with serial number " + lblSerialNumber.Text + " has been updated.");
                        mLastSerialNumberUpdatedAndNotified = mLastSerialNumberUpdated;
                    }
                    else
                    {
                        Log("Device Connected.");
                    }
                }
                else
                {
                    // With no open device the message depends on whether Control is held to
                    // override.
                    if (mEnableDownloadOverride)
                    {
                        Log("Firmware download override has been enabled.");
                    }
                    else
                    {
                        Log("Not Connected. Please attach QSB device.");
                    }
                }
            }

            // Outside the marshalled branch, so on a worker thread it is reached both inside the
            // invoked call and here; it marshals itself.
            TestReadyToDownload();
        }

        /// <summary>
        /// Acts only when the file option has just become the checked one; the three controls are
        /// disabled and then TestReadyToDownload recomputes them from the current options.
        /// </summary>
        private void optUpgradeFirmwareFromEmbeddedQSBFile_CheckedChanged(object sender, EventArgs e)
        {
            if (optUpgradeFirmwareFromFile.Checked)
            {
                txtFirmwareFile.Enabled = false;
                btnLocateFirmware.Enabled = false;
                btnDownloadFirmware.Enabled = false;

                TestReadyToDownload();
            }
        }

        /// <summary>
        /// Acts only when the file option has been cleared; TestReadyToDownload then recomputes
        /// what the disabling above set.
        /// </summary>
        private void optUpgradeFirmwareFromFile_CheckedChanged(object sender, EventArgs e)
        {
            if (!optUpgradeFirmwareFromFile.Checked)
            {
                txtFirmwareFile.Enabled = false;
                btnLocateFirmware.Enabled = false;
                btnDownloadFirmware.Enabled = false;

                TestReadyToDownload();
            }
        }

        /// <summary>
        /// Opens the dialog in the folder of the current path, with the default file name preset.
        /// </summary>
        private void btnLocateFirmware_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlgOpenFile = new OpenFileDialog();

            dlgOpenFile.Title = "Open QSB Firmware File";
            dlgOpenFile.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(txtFirmwareFile.Text));
            dlgOpenFile.Filter = QSB_FIRMWARE_FILTER;
            dlgOpenFile.RestoreDirectory = true;
            dlgOpenFile.FileName = QSB_FIRMWARE_FILE;

            // The chosen file's existence is tested with File.Exists when the download starts.
            dlgOpenFile.CheckFileExists = false; // we need to test for existence differently

            if (dlgOpenFile.ShowDialog() == DialogResult.OK)
            {
                // Setting the text raises TextChanged, which reruns TestReadyToDownload.
                txtFirmwareFile.Text = dlgOpenFile.FileName;
            }
        }

        /// <summary>
        /// Runs one firmware update: picks the source, asks to confirm, connects if needed, gets
        /// the product version from the device or the user, optionally reads the configuration,
        /// opens the firmware stream, downloads it through UpgradeQSB and writes the configuration
        /// back. The auto-download timer also calls this method.
        /// </summary>
        private void btnDownloadFirmware_Click(object sender, EventArgs e)
        {
            // Temporarily stop watching for device connections changes
            timer1.Enabled = false;

            // The file path is the default source; an embedded choice replaces it with a display
            // name beginning "Embedded ".
            string firmware = txtFirmwareFile.Text;
            string[] assemblyVersion = GetAssemblyVersion().Split('.');

            if (optUpgradeFirmwareFromEmbeddedQSBFile.Checked)
            {
                // e.g. a target label of 12 gives "Embedded QSB_firmware_12.txt"; this name is not
                // padded.
                firmware = "Embedded QSB_firmware_" + lblUpdateQSBToVersion.Text + ".txt";
            }
            else if (optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Checked)
            {
                // Padded to two digits, e.g. first version part 3 gives
                // QSB_EDIVIDE_firmware_03.txt.
                firmware = "Embedded QSB_EDIVIDE_firmware_" + assemblyVersion[0].PadLeft(2, '0') + ".txt";
            }
            else if (optUpgradeFirmwareFromEmbeddedEQUADFile.Checked)
            {
                // Built from the second assembly version part, the one shown, padded to two digits,
                // e.g. 7 becomes QSB_EQUAD_firmware_07.txt.
                firmware = "Embedded QSB_EQUAD_firmware_" + assemblyVersion[1].PadLeft(2, '0') + ".txt";
            }

            // Cancelling the prompt also clears auto-download, so the timer does not ask again on
            // its next tick.
            if (MessageBox.Show(this, "Click OK to proceed with updating QSB firmware.\n\nSource File: " + firmware +
                "\n\nNotice: Do not disconnect the device while the firmware is being updated. ",
                UPGRADE_FIRMWARE_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                // disable controls to prevent interrupting process.
                grpDownload.Enabled = false;
                // Locking the port combo prevents a selection change from reopening a device
                // during the download.
                cbPorts.Enabled = false;

                this.Cursor = Cursors.WaitCursor;

                // Any exception from here to the end of the download is logged, and the UI is
                // still restored below.
                try
                {
                    // if not connected...
                    if (!mQSB.IsOpen)
                    {
                        // attempt to connect.
                        Connect();
                    }

                    // Connect copies this flag into each new QSB instance, so it stays set across
                    // the reconnects during the update.
                    mQSB.Updating = true;

                    // The device's Version register is read only when the connection is open; a
                    // closed device counts as version 0 and goes to the user prompt.
                    string targetFile;

                    // attempt to retrieve current version....
                    uint version = (mQSB.IsOpen) ? mQSB.ReadRegister(QSB.Register.Version) : 0;
                    // Set for a board reporting version 0; its download goes on with the product
                    // and serial number the user gives, and settings are not written back to it.
                    bool unconfiguredBoard = false;

                    // if not connected or the version is zero...
                    if (version == 0)
                    {
                        // board is in an unknown state, ask the user to identify the product and serial number.
                        version = mQSB.PromptUserForProductAndSerialNumber();
                        unconfiguredBoard = true;
                    }

                    // Still 0 after the prompt means the user gave no usable model and serial, so
                    // nothing is downloaded.
                    if (version == 0)
                    {
                        Log("Unable to determine Model and Serial Number. Firmware update canceled.");
                    }
                    else
                    {
                        // True by default so the download goes ahead when settings are not being
                        // read; a false ReadConfig result stops the download with no message from
                        // this method.
                        bool restoredSettings = true;

                        // Read settings if the user wants the settings restored after the download
                        //  and the network settings are not to be downloaded.
                        if (chkRestoreDeviceSettings.Checked &&
                            (optUpgradeFirmwareFromEmbeddedQSBFile.Checked || optUpgradeFirmwareFromFile.Checked))
                        {
                            Log("Reading configuration...");

                            // Read the config settings
                            restoredSettings = mQSB.ReadConfig();
                        }
                        else
                        {
                            // Unchecking here for the EDIVIDE and EQUAD choices also stops the
                            // write-back after the download, and the box stays unchecked
                            // afterwards.
                            chkRestoreDeviceSettings.Checked = false;
                        }

                        if (restoredSettings)
                        {
                            // Stays null when no source can be opened, which leads to the "Update
                            // canceled." branch.
                            StreamReader firmwareFile = null;

                            // if we're to download firmware that is embedded into the program
                            if (!optUpgradeFirmwareFromFile.Checked)
                            {
                                try
                                {
                                    // Open stream and read the embedded firmware file.
                                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                                    // Drops the display prefix, e.g. "Embedded
                                    // QSB_firmware_12.txt" is read as resource
                                    // "QSBFirmwareUpdater.Resources.QSB_firmware_12.txt".
                                    firmware = firmware.Replace("Embedded ", "");
                                    // GetManifestResourceStream returns null for an unknown
                                    // resource name, and StreamReader then throws, so a missing
                                    // resource lands in the catch below.
                                    firmwareFile = new StreamReader(myAssembly.GetManifestResourceStream("QSBFirmwareUpdater.Resources." + firmware));
                                }
                                catch
                                {
                                    Log("Error accessing embedded resource file (" + firmware + ")");
                                }
                            }
                            else
                            {
                                // an external file is to be downloaded.
                                targetFile = txtFirmwareFile.Text;

                                // does the file contain a path.
                                if (targetFile.Length > 0)
                                {
                                    // Only an existing path is opened; a missing or empty path is
                                    // logged and leaves the stream null.
                                    if (File.Exists(targetFile))
                                    {
                                        // Read the firmware file...
                                        try
                                        {
                                            firmwareFile = new StreamReader(targetFile);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log("Failed to open input file " + targetFile + ": " + ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        Log("Firmware file: " + targetFile + " not found.");
                                    }
                                }
                                else
                                {
                                    Log("No firmware file specified.");
                                }
                            }

                            // if we have a reference to a stream...
                            if (firmwareFile != null)
                            {
                                // Passes the product version from the device or the prompt so the
                                // reconnection can use it; true only means the device was open
                                // again afterwards.
                                if (UpgradeQSB(firmwareFile, mQSB.PortName, version))
                                {
                                    // if requested to write the configuration...
                                    if (chkRestoreDeviceSettings.Checked && !unconfiguredBoard)
                                    {
                                        Log("Saving configuration...");

                                        // attempt to restore the configuration...
                                        mQSB.WriteConfig();
                                    }
                                    // Refreshes the labels from the reconnected device, and logs
                                    // the one-time "has been updated" message when its serial
                                    // matches the last updated one.
                                    ConnectionChanged();

                                    // Re-reads the PCB version and sets the target version and
                                    // status text for the updated device.
                                    DetermineVersionToDownload();
                                }
                            }
                            else
                            {
                                // Turning off auto-download stops the timer from retrying a source
                                // that could not be opened.
                                chkAutoDownloadConnectedDevice.Checked = false;
                                Log("Update canceled.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Caught exception to attempting to download firmware. " + ex.Message);
                }

                // Both labels are parsed as whole numbers here. An unknown version leaves the
                // status blank.
                lblFirmwareStatus.Text = (lblVersion.Text == "?") ? "" : (Int32.Parse(lblVersion.Text) >= Int32.Parse(lblUpdateQSBToVersion.Text)) ? 
                    QSB_FIRMWARE_ALREADY_UPDATED : QSB_FIRMWARE_AVAILABLE_FOR_UPDATE;

                // restore UI and cursor
                grpDownload.Enabled = true;
                // The group and combo are enabled again whatever the outcome, without a call to
                // TestReadyToDownload.
                cbPorts.Enabled = true;
                this.Cursor = Cursors.Default;
            }
            else
            {
                chkAutoDownloadConnectedDevice.Checked = false;
                Log("Update canceled.");
            }

            // Clears the flag on whichever QSB instance is current, which may be a new one created
            // during the update.
            mQSB.Updating = false;

            // Re-enable monitoring of device insertions
            timer1.Enabled = true;
        }

        /// <summary>
        /// Returns the chosen save path, or an empty string when the dialog is cancelled; starts in
        /// the folder named by the Temp environment variable.
        /// </summary>
        string GetLocalPathToFirmwareFile()
        {
            string localPath = "";

            SaveFileDialog dlgGetLocalPath = new SaveFileDialog();

            dlgGetLocalPath.Title = "Save QSB Firmware File";
            dlgGetLocalPath.InitialDirectory = Environment.GetEnvironmentVariable("Temp");
            dlgGetLocalPath.Filter = QSB_FIRMWARE_FILTER;
            dlgGetLocalPath.FilterIndex = 3;
            dlgGetLocalPath.RestoreDirectory = true;
            dlgGetLocalPath.FileName = QSB_FIRMWARE_FILE;

            if (dlgGetLocalPath.ShowDialog() == DialogResult.OK)
            {
                localPath = dlgGetLocalPath.FileName;
            }

            return localPath;
        }

        /// <summary>
        /// Downloads from an already opened firmware stream. The result comes only from
        /// ReopenDevice, which runs whether the download returned success, failure or threw; e.g. a
        /// failed download on a device that reconnects still returns true.
        /// </summary>
        bool UpgradeQSB(StreamReader firmwareFile, string comPort, uint serialProductVersion)
        {
            try
            {
                // Resetting to 0 makes the next ConnectionChanged for this serial log the "has
                // been updated" message once.
                mLastSerialNumberUpdatedAndNotified = 0;
                // Download firmware file to target device.
                Log("Downloading firmware...");

                // close UI connection....
                mQSB.Close();

                // close and dispose the QSB object so the entry COM port for the device enters bootloader mode
                mQSB.Dispose();

                // The loader reports success with 0; any other value is only logged.
                int iRetVal = mLoader.Download(comPort, firmwareFile);
                if (iRetVal == 0)
                {
                    Log("Successfully downloaded firmware.");
                }
                else
                {
                    Log("Failed to download firmware.");
                }
            }
            catch (Exception ex)
            {
                Log("Caught exception in UpgradeQSB() " + ex.Message);
            }

            return ReopenDevice(serialProductVersion);
        }

        /// <summary>
        /// Same sequence as the stream overload, but the loader is given a file path.
        /// </summary>
        bool UpgradeQSB(string firmwareFile, string comPort, uint serialProductVersion)
        {
            try
            {
                mLastSerialNumberUpdatedAndNotified = 0;

                // Download firmware file to target device.
                Log("Downloading firmware: " + firmwareFile);

                // close UI connection....
                mQSB.Close();

                // close and dispose the QSB object so the entry COM port for the device enters bootloader mode
                mQSB.Dispose();

                // Result handling matches the stream overload: 0 is success, other values are only
                // logged.
                int iRetVal = mLoader.Download(comPort, firmwareFile);
                if (iRetVal == 0)
                {
                    Log("Successfully downloaded firmware.");
                }
                else
                {
                    Log("Failed to download firmware.");
                }
            }
            catch (Exception ex)
            {
                Log("Caught exception in UpgradeQSB() " + ex.Message);
            }

            return ReopenDevice(serialProductVersion);
        }

        /// <summary>
        /// Reconnects after a download and records the serial number the new QSB instance reports,
        /// whether or not it opened; returns the open state, or false when the reconnect throws.
        /// </summary>
        private bool ReopenDevice(uint serialProductVersion)
        {
            bool deviceIsOpen = false;

            try
            {
                // Reestablish the connection with the device.
                Connect(serialProductVersion);

                // if opened...
                mLastSerialNumberUpdated = mQSB.SerialNumber;
                lblLastSerialNumberUpdated.Text = mLastSerialNumberUpdated.ToString();
                deviceIsOpen = mQSB.IsOpen;
            }
            catch (Exception ex)
            {
                // On failure the instance is closed and disposed, and the caller gets false.
                mQSB.Close();
                mQSB.Dispose();
                Log(ex.Message);
            }

            return deviceIsOpen;
        }

        /// <summary>
        /// Editing the path can turn the download button on or off when the file option is active.
        /// </summary>
        private void txtFirmwareFile_TextChanged(object sender, EventArgs e)
        {
            TestReadyToDownload();
        }

        /// <summary>
        /// Sets control states from the shared flags and selections; it is called after connection
        /// changes, port list changes, option changes and path edits. It does not run when the
        /// Control key state changes.
        /// </summary>
        void TestReadyToDownload()
        {
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate { TestReadyToDownload(); };
                this.Invoke(method);
            }
            else
            {
                // enable or disable objects as needed
                grpDownload.Enabled = mEnableDownloadOverride || (mQSB != null && mQSB.IsOpen);

                // The file controls are enabled for every choice except the embedded QSB option,
                // including the EDIVIDE and EQUAD choices.
                btnLocateFirmware.Enabled = !optUpgradeFirmwareFromEmbeddedQSBFile.Checked;
                txtFirmwareFile.Enabled = !optUpgradeFirmwareFromEmbeddedQSBFile.Checked;

                // enable the download button if conditions are met
                btnDownloadFirmware.Enabled = ((mEnableDownloadOverride || mHasOpened) && cbPorts.SelectedIndex > -1 &&
                    ((txtFirmwareFile.Text.Length > 0 && optUpgradeFirmwareFromFile.Checked) || !optUpgradeFirmwareFromFile.Checked));

                // With a closed device the restore box keeps its current state; with an open one
                // it is allowed only for models containing "QSB" and cleared otherwise.
                if (mQSB.IsOpen)
                {
                    chkRestoreDeviceSettings.Enabled = mQSB.Model.Contains("QSB");
                    if (!chkRestoreDeviceSettings.Enabled)
                    {
                        chkRestoreDeviceSettings.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the FTDI device by index, switches it to bit mode 0x20 with mask 0x77, waits 250
        /// ms, reads the pins, and sets bit mode 0x20 with mask 0x00 again. Only when every step
        /// succeeds is the version computed from the pin states; any failed step leaves -1.
        /// </summary>
        private int DeterminePCBVersion(uint index)
        {
            int rval = -1;

            try
            {
                byte                        pinStates = 0;

                // initialize GPIO lines
                if (MyFTDI.OpenByIndex(index) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    if (MyFTDI.SetBitMode(0x77, 0x20) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                        Thread.Sleep(250); // allow lines to settle

                        // read the state of the pins
                        if (MyFTDI.GetPinStates(ref pinStates) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                        {
                            // release QS6 pins... (i.e. return them to default)
                            if (MyFTDI.SetBitMode(0x00, 0x20) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                            {
                                // derive the PCB version from the pin states
                                rval = 0x07 - (pinStates & 0x07);
                            }
                        }
                    }
                    else
                    {
                        Log("Failed to get QSB pin states.");
                    }
                }

                // release the pins...
                MyFTDI.Close();
            }
            catch (Exception ex)
            {
                // After an exception the device is closed and the FTDI object dropped so the next
                // access creates a new one.
                Log(string.Format("Failed to get number of devices (error {0}", ex));

                if (MyFTDI.IsOpen)
                {
                    MyFTDI.Close();
                    mMyFTDI = null;
                }
            }

            // Firmware upgrade only supported by QSB-M-D or newer devices....
            if (rval > 0)
            {
                // Nonzero results are shifted up by one, so 1 becomes 2 and no result is ever 1; 0
                // and -1 stay as they are.
                ++rval;
            }

            return rval;
        }

        /// <summary>
        /// Gets the PCB version of the selected port's FTDI device and from it the target QSB
        /// version and PCB letter, then sets the status text. The serial connection is closed for
        /// the FTDI access and reopened only if it had been open; an exception before that point
        /// leaves it closed.
        /// </summary>
        void DetermineVersionToDownload()
        {
            bool                        wasOpen = false;

            try
            {
                if (mQSB.IsOpen)
                {
                    wasOpen = true;
                    mQSB.Close();
                }

                // The combo's COM port is mapped to an FTDI device index; when no match is found,
                // only a log entry is made.
                if (MyFTDI.GetFTDIDeviceIndexFromComPort(mQSB.PortName, out mFTDIDeviceNo)) 
                {
                    mPCBVersion = DeterminePCBVersion(mFTDIDeviceNo);
                    if (mPCBVersion == -1)
                    {
                        Log("Failed to determine PCB version.");
                    }
                    else
                    {
                        // PCB 0 is shown as C with a fixed target of "11"; later boards use the
                        // fourth ProductVersion part.
                        if (mPCBVersion == 0)
                        {
                            lblUpdateQSBToVersion.Text = "11";
                            lblPCBVersion.Text = "C";
                        }
                        else
                        {
                            string[] version;

                            // if "new-style" products....
                            version = Application.ProductVersion.Split('.');

                            lblUpdateQSBToVersion.Text = version[3];
                            // The letter is offset from 'B' by the returned value, e.g. 2 gives
                            // 'D'.
                            lblPCBVersion.Text = Convert.ToChar('B' + mPCBVersion).ToString();
                        }
                    }
                }
                else
                {
                    Log("Failed to get QSB pin states.");
                }

                // Compares as floats, e.g. a device version of 9 against a target of 11 shows that
                // an update is available.
                if (lblVersion.Text == "?")
                {
                    lblFirmwareStatus.Text = "";
                }
                else
                {
                    lblFirmwareStatus.Text = (float.Parse(lblVersion.Text) >= float.Parse(lblUpdateQSBToVersion.Text)) ? 
                        QSB_FIRMWARE_ALREADY_UPDATED : QSB_FIRMWARE_AVAILABLE_FOR_UPDATE;
                }

                if (wasOpen)
                {
                    mQSB.Open();
                }
            }
            catch (Exception ex)
            {
                Log("Failed to get number of devices (error " + ex.ToString() + ")");
            }
        }

        /// <summary>
        /// Creates the FTDI wrapper on first use; after an error it is recreated, because
        /// DeterminePCBVersion resets the field to null.
        /// </summary>
        public FTD2XX_NET.FTDI MyFTDI
        {
            get
            {
                if (mMyFTDI == null)
                {
                    mMyFTDI = new FTD2XX_NET.FTDI();
                }

                return mMyFTDI;
            }
        }

        /// <summary>
        /// Fires on the timer's default interval, since none is set. It starts a download for an
        /// open device whose serial is not the last one updated, when auto-download is on and the
        /// button is enabled. After a download ReopenDevice records that serial, so the same device
        /// is not updated again.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Test for auto download request.
            if (mQSB.IsOpen &&
                mLastSerialNumberUpdated != mQSB.SerialNumber &&
                chkAutoDownloadConnectedDevice.Checked &&
                btnDownloadFirmware.Enabled)
            {
                // invoke download method.
                btnDownloadFirmware_Click(sender, e);
            }
        }

        private void cbPostDownloadBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            mQSB.Close();
        }

        private void cbCOMPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            mQSB.Close();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Settings are saved before Shutdown, and an exception is only logged, so the form
            // still closes.
            try
            {
                // Stop checking version periodically.
                timer1.Enabled = false;

                // save settings
                Properties.Settings.Default.FirmwareDownloadFile = (File.Exists(txtFirmwareFile.Text))  ? txtFirmwareFile.Text : "";
                Properties.Settings.Default.LastSerialNumberUpdated = mLastSerialNumberUpdated;
                // Stores whether the embedded QSB option was checked; Form1_Load reads it back.
                Properties.Settings.Default.DownloadFromFile = optUpgradeFirmwareFromEmbeddedQSBFile.Checked;
                Properties.Settings.Default.Save();

                // Cleanup...
                Shutdown();
            }
            catch (Exception ex)
            {
                Log("Caught exception in FormClosing(): " + ex.Message);
            }
        }

        private void cbPreDownloadBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            mQSB.Close();
        }

        /// <summary>
        /// Runs on a WMI thread and only enqueues, so the event's processing happens on the
        /// listener thread.
        /// </summary>
        void mEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The listener thread dequeues at the same time.
            lock (mEvents)
            {
                mEvents.Enqueue(e);
            }
        }

        // This a workder thread that processes hardware events for us.
        private void ProcessHardwareEvents(object objForm)
        {
            // The argument is the owning form
            Form1 form = (Form1)objForm;

            // Leave only when the form signals shutdown
            while (form.mKeepThreadRunning)
            {
                // Count is read without the lock; this thread is the only one that dequeues, so a
                // positive count still holds an item when it reaches the Dequeue.
                while (mEvents.Count > 0)
                {
                    string[]                portsAdded;
                    string[]                portsRemoved;
                    EventArrivedEventArgs   arrivedEvent;
                    lock (mEvents)
                    {
                        arrivedEvent = mEvents.Dequeue();
                    }

                    // TargetInstance is the Win32_USBControllerDevice instance the query selected;
                    // its Dependent property names the USB device.
                    ManagementBaseObject mo = (ManagementBaseObject)arrivedEvent.NewEvent.Properties["TargetInstance"].Value;
                    if (mo != null)
                    {
                        GetConnectionEvent(arrivedEvent.NewEvent.ClassPath.ToString());

                        // Only respond to FTDI devices...temp fix until general firmware is available.
                        if (mo.Properties["Dependent"].Value.ToString().Contains(@"FTDIBUS\\VID_0403+PID_6001"))
                        {
                            // Check for added ports...
                            ComparePorts(out portsAdded, out portsRemoved);

                            // if ports were added...
                            if (portsAdded.Length > 0)
                            {
                                // Only the first added port is logged and offered for selection;
                                // all of them are added to the combo.
                                Log("Added port: " + portsAdded[0]);

                                UpdateCOMPortsCombo();

                                // Chosen only when nothing is selected yet; the combo rebuild
                                // already selects it when it is the only port.
                                SelectNewlyAddedPort(portsAdded[0]);
                            }

                            // if ports were removed...
                            if (portsRemoved.Length > 0)
                            {
                                // Each removed port closes the current connection, and the combo
                                // entry goes only when it is the selected port.
                                foreach (string port in portsRemoved)
                                {
                                    Log("Removed port: " + port);
                                    ClosedAttachedDevice(port);
                                }
                            }
                        }
                    }

                    // The event and its target instance are disposed after each item, whether or
                    // not it matched the FTDI filter.
                    arrivedEvent.NewEvent.Dispose();
                    arrivedEvent = null;

                    // if created...
                    if (mo != null)
                    {
                        // release the resource
                        mo.Dispose();
                        mo = null;
                    }
                }

                // Slow thread checking for devices....
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Selects the new port only when the combo has no selection; setting the index raises
        /// cbPorts_SelectedIndexChanged, which opens the device.
        /// </summary>
        void SelectNewlyAddedPort(string connection)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker method = delegate { SelectNewlyAddedPort(connection); };
                this.Invoke(method);
            }
            else
            {
                if ( cbPorts.SelectedIndex == -1 )
                {
                    for (int index = 0; index < cbPorts.Items.Count; ++index)
                    {
                        if (cbPorts.Items[index].ToString() == connection)
                        {
                            cbPorts.SelectedIndex = index;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the current COM port names with the mPorts snapshot in both directions, e.g.
        /// snapshot {COM1, COM3} and current {COM1, COM4} give added {COM4} and removed {COM3}.
        /// Results are gathered as comma-joined strings and split at the end, and an empty result
        /// is an empty array.
        /// </summary>
        void ComparePorts(out string[] portsAdded, out string[] portsRemoved)
        {
            string[]                    ports = SerialPort.GetPortNames();
            string                      addedPorts = "";
            string                      removedPorts = "";
            bool                        found = false;

            // With no snapshot, every current port counts as added, the removed list is null and
            // the current list becomes the snapshot.
            if (mPorts == null)
            {
                portsRemoved = mPorts;
                portsAdded = ports;
                mPorts = portsAdded;
                return;
            }

            // locate contained items that are not referenced by the original list of ports
            foreach (string port1 in ports)
            {
                found = false;
                foreach (string port2 in mPorts)
                {
                    if (port1 == port2)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    if (addedPorts.Length == 0)
                    {
                        addedPorts += port1;
                    }
                    else
                    {
                        addedPorts += ',' + port1;
                    }
                }
            }

            // locate referenced items that are not contained in the current list of ports
            foreach (string port1 in mPorts)
            {
                found = false;
                foreach (string port2 in ports)
                {
                    if (port2 == port1)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    if (removedPorts.Length == 0)
                    {
                        removedPorts += port1;
                    }
                    else
                    {
                        removedPorts += ',' + port1;
                    }
                }
            }

            // reinitialize the referenced list
            mPorts = SerialPort.GetPortNames();

            if (addedPorts.Length > 0)
            {
                portsAdded = addedPorts.Split(',');
            }
            else
            {
                portsAdded = new string[] { };
            }

            if (removedPorts.Length > 0)
            {
                portsRemoved = removedPorts.Split(',');
            }
            else
            {
                portsRemoved = new string[] { };
            }
        }

        /// <summary>
        /// Opens the device on the named port through a fresh QSB instance, refreshes the labels
        /// and recomputes control states; an empty name does nothing. The cursor is reset on both
        /// the normal and the exception path.
        /// </summary>
        void OpenAttachedDevice(string connection)
        {
            try
            {
                if ( connection.Length > 0 )
                { 
                    Log("Attempting to connect to device on " + connection + "...");

                    // place cursor in wait state.
                    this.Cursor = Cursors.WaitCursor;

                    // if already open...
                    if ( mQSB.IsOpen )
                    {
                        mQSB.Close();
                    }

                    mQSB.PortName = connection;

                    mBaseStream = null;
                    mQSB = new QSB(this);
                    mQSB.OnMessageEvent += mQSB_OnError;
                    mQSB.PortName = connection;
                    mQSB.Connect();

                    // Only a successful open sets mHasOpened, which TestReadyToDownload needs to
                    // enable the download button without the override.
                    if (mQSB.IsOpen)
                    {
                        mHasOpened = true;
                        mBaseStream = mQSB.BaseStream;
                    }

                    // force connection message.
                    ConnectionChanged();

                    // return the cursor to its normal state.
                    this.Cursor = Cursors.Default;

                    TestReadyToDownload();
                }
            }
            catch (Exception ex)
            {
                Log("Caught exception in OpenAttachedDevice(" + connection + "): " + ex.Message);
            }

            // return the cursor to its normal state.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Reads the model from lblModel, so it must run after the connection labels are filled.
        /// The EDIVIDE and EQUAD options are enabled only for QSB-M, EDIVIDE or EQUAD models with a
        /// PCB version above 0, e.g. an EQUAD model on PCB D. Any model without "QSB-M" is switched
        /// to the embedded QSB option.
        /// </summary>
        void UpdateControlBasedOnModelAndPCBVersion()
        {
            bool isQSB_M = (lblModel.Text.Contains("QSB-M"));
            bool isEDIVIDE = (lblModel.Text.Contains("EDIVIDE"));
            bool isEQUAD = (lblModel.Text.Contains("EQUAD"));

            optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Enabled =
                (isQSB_M | isEDIVIDE | isEQUAD) && mPCBVersion > 0;
            lblUpdateEDIVIDEToVersion.Enabled = optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Enabled;

            optUpgradeFirmwareFromEmbeddedEQUADFile.Enabled =
                (isQSB_M | isEDIVIDE | isEQUAD) && mPCBVersion > 0;
            lblUpdateEQUADToVersion.Enabled = optUpgradeFirmwareFromEmbeddedEQUADFile.Enabled;

            if (!isQSB_M)
            {
                optUpgradeFirmwareFromEmbeddedQSBFile.Checked = true;
            }
        }

        /// <summary>
        /// Closes and disposes the current QSB instance and clears the base stream whatever port is
        /// named, then removes the combo entry on the UI thread; an empty name does nothing.
        /// </summary>
        void ClosedAttachedDevice(string connection)
        {
            if (connection.Length > 0)
            {
                mQSB.Close();
                if (mBaseStream != null)
                {
                    // Stops the finalizer of the shared stream before the reference is dropped.
                    GC.SuppressFinalize(mBaseStream);
                    mBaseStream = null;
                }
                mQSB.Dispose();

                // force connection message.
                ConnectionChanged();

                
                if (cbPorts.InvokeRequired)
                {
                    MethodInvoker method = delegate { RemovePort(connection); };
                    this.Invoke(method);
                }
                else
                {
                    RemovePort(connection);
                }
            }
        }
        /// <summary>
        /// Removes the entry only when it is the selected one; other entries stay in the list.
        /// </summary>
        void RemovePort(string connection)
        {
            if (cbPorts.Text == connection)
            {
                cbPorts.Items.RemoveAt(cbPorts.SelectedIndex);
            }
        }
        /// <summary>
        /// Returns "connected" only for creation events; any other event class, deletion included,
        /// gives "disconnected".
        /// </summary>
        string GetConnectionEvent(string sEvent)
        {
            string          sRetVal = "disconnected";

            if (sEvent.Contains("__InstanceCreationEvent"))
            {
                sRetVal = "connected";
            }

            return sRetVal;
        }

        /// <summary>
        /// Cleanup...
        /// </summary>
        public void Shutdown()
        {
            // Stops the watcher, closes the device, releases the base stream, then stops the
            // listener thread, in that order, so no new events are queued while the thread winds
            // down.
            try
            {
                // if the event watcher was allocated...
                if (mEventWatcher != null)
                {
                    // stop watching for events.
                    mEventWatcher.Stop();
                }
                // if connected...
                if (mQSB.IsOpen)
                {
                    // close the device.
                    mQSB.Close();
                }

                try
                {
                    // if the base stream was allocated...
                    if (mBaseStream != null)
                    {
                        // de-allocate it.
                        GC.SuppressFinalize(mBaseStream);
                    }
                }
                catch ( Exception ex )
                {
                    Log("Caught Exception in Shutdown(): " + ex.Message);
                }
                mBaseStream = null;

                // signal threaded function to exit.
                mKeepThreadRunning = false;

                // if the thread is still running...
                if ( mThreadedListener.IsAlive )
                {
                    // wait for the thread to finish, serving any call it is making to this form
                    // meanwhile.
                    while (!mThreadedListener.Join(10))
                    {
                        // The listener can be waiting in Invoke for this UI thread; pumping
                        // messages between short joins lets that call finish, so the two threads
                        // cannot wait on each other.
                        Application.DoEvents();
                    }
                    mThreadedListener = null;
                }
            }
            catch ( Exception ex )
            {
                Log("Caught exception in Shutdown() :" + ex.Message);
            }
        }

        /// <summary>
        /// The log records each change to the auto-download setting.
        /// </summary>
        private void chkAutoDownloadConnectedDevice_CheckedChanged(object sender, EventArgs e)
        {
            Log("Auto download " + (chkAutoDownloadConnectedDevice.Checked ? "enabled." : "disabled."));
        }

        private void btnClearHistory_Click(object sender, EventArgs e)
        {
            EventLogList.Items.Clear();
            // Clearing the last message lets the same text be logged again right after the list is
            // emptied.
            mLastMessagedAdded = string.Empty;
            btnClearHistory.Enabled = false;
        }

        /// <summary>
        /// The order matters: opening fills the model label, the version step sets mPCBVersion, and
        /// the control update reads both. The button is disabled first so it stays off until the
        /// new device has opened.
        /// </summary>
        private void cbPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            mHasOpened = false;
            btnDownloadFirmware.Enabled = false;
            OpenAttachedDevice(cbPorts.Text);

            DetermineVersionToDownload();

            UpdateControlBasedOnModelAndPCBVersion();
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // e.Control is true while Control is held during a key press, so the override is on
            // only while that key is down.
            mEnableDownloadOverride = e.Control;
        }

        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing a key with Control up sets the override back to false.
            mEnableDownloadOverride = e.Control;
        }

    }
}
