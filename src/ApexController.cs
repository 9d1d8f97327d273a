using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelriVia.Properties;

namespace SelriVia
{
    /// <summary>
    /// The main class controlling and responsible for the communications with the Apex Controller.
    /// </summary>
    public class ApexController : IDisposable
    {
        /// <summary>
        /// How many times to attmept to communicate if an error checksum is block checksum is received.
        /// </summary>
        private const int RETRY_COUNT = 5;

        /// <summary>
        /// The maximum flash size
        /// </summary>
        internal const int MaxFlash = 516096;

        /// <summary>
        /// The maximum ram size.
        /// </summary>
        internal const int MaxRam = 131072;

        /// <summary>
        /// The network ram offset to perform the sending of the data.
        /// </summary>
        private const int NETWORK_RAM_OFFSET = 1073742336;

        /// <summary>
        /// A boolean indicating whether this object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// A waitable signal used when attemping to resolve a host by name.
        /// </summary>
        private static ManualResetEvent getHostEntryCompleted = new ManualResetEvent(true);

        /// <summary>
        /// A value indicating the boot loader version the Apex Controller is currently running.
        /// </summary>
        private int bootLoaderVersion;

        ////--------------------------------------------------------------------
        //// Event: UploadCompleted
        ////
        private System.EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> UploadCompletedEvent;

        /// <summary>
        /// Occurs when the upload completes.
        /// </summary>
        internal event System.EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> UploadCompleted
        {
            add
            {
                EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> handler = UploadCompletedEvent;
                EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> prev;
                // Adds the handler without a lock. If another thread changed the delegate between
                // the read and CompareExchange, the combine is done again from the new value. The
                // other events follow the same pattern.
                do
                {
                    prev = handler;
                    EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> next = (EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs>)Delegate.Combine(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadCompletedEvent, next, prev);
                } while (handler != prev);
            }
            remove
            {
                EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> handler = UploadCompletedEvent;
                EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> prev;
                // Removes the handler with the same retry-on-conflict loop.
                do
                {
                    prev = handler;
                    EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> next = (EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs>)Delegate.Remove(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadCompletedEvent, next, prev);
                } while (handler != prev);
            }
        }

        ////--------------------------------------------------------------------
        //// Event: UploadConfiguration
        ////
        private EventHandler<ConfigurationEventArgs> UploadConfigurationEvent;

        /// <summary>
        /// Occurs when the upload configuration information is available for process.
        /// </summary>
        internal event System.EventHandler<ConfigurationEventArgs> UploadConfiguration
        {
            add
            {
                EventHandler<ConfigurationEventArgs> handler = UploadConfigurationEvent;
                EventHandler<ConfigurationEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<ConfigurationEventArgs> next = (EventHandler<ConfigurationEventArgs>)Delegate.Combine(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadConfigurationEvent, next, prev);
                } while (handler != prev);
            }
            remove
            {
                EventHandler<ConfigurationEventArgs> handler = UploadConfigurationEvent;
                EventHandler<ConfigurationEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<ConfigurationEventArgs> next = (EventHandler<ConfigurationEventArgs>)Delegate.Remove(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadConfigurationEvent, next, prev);
                } while (handler != prev);
            }
        }

        ////--------------------------------------------------------------------
        //// Event: UploadWebpageStatus
        ////
        private EventHandler<WebpageStatusEventArgs> UploadWebpageStatusEvent;

        /// <summary>
        /// Occurs when the upload webpage status is availble for processing.
        /// </summary>
        internal event System.EventHandler<WebpageStatusEventArgs> UploadWebpageStatus
        {
            add
            {
                EventHandler<WebpageStatusEventArgs> handler = UploadWebpageStatusEvent;
                EventHandler<WebpageStatusEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<WebpageStatusEventArgs> next = (EventHandler<WebpageStatusEventArgs>)Delegate.Combine(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadWebpageStatusEvent, next, prev);
                } while (handler != prev);
            }
            remove
            {
                EventHandler<WebpageStatusEventArgs> handler = UploadWebpageStatusEvent;
                EventHandler<WebpageStatusEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<WebpageStatusEventArgs> next = (EventHandler<WebpageStatusEventArgs>)Delegate.Remove(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadWebpageStatusEvent, next, prev);
                } while (handler != prev);
            }
        }

        ////--------------------------------------------------------------------
        //// Event: UploadFirmwareStatus
        ////
        private EventHandler<FirmwareStatusEventArgs> UploadFirmwareStatusEvent;

        /// <summary>
        /// Occurs when the upload firmware status is availble for processing.
        /// </summary>
        internal event System.EventHandler<FirmwareStatusEventArgs> UploadFirmwareStatus
        {
            add
            {
                EventHandler<FirmwareStatusEventArgs> handler = UploadFirmwareStatusEvent;
                EventHandler<FirmwareStatusEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<FirmwareStatusEventArgs> next = (EventHandler<FirmwareStatusEventArgs>)Delegate.Combine(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadFirmwareStatusEvent, next, prev);
                } while (handler != prev);
            }
            remove
            {
                EventHandler<FirmwareStatusEventArgs> handler = UploadFirmwareStatusEvent;
                EventHandler<FirmwareStatusEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<FirmwareStatusEventArgs> next = (EventHandler<FirmwareStatusEventArgs>)Delegate.Remove(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadFirmwareStatusEvent, next, prev);
                } while (handler != prev);
            }
        }

        //--------------------------------------------------------------------
        // Event: UploadFirmwareStatusWith
        //
        private EventHandler<FirmwareStatusWithEventArgs> UploadFirmwareStatusWithEvent;

        /// <summary>
        /// Occurs when the upload block information is availble for processing.
        /// </summary>
        internal event System.EventHandler<FirmwareStatusWithEventArgs> UploadFirmwareStatusWith
        {
            add
            {
                EventHandler<FirmwareStatusWithEventArgs> handler = UploadFirmwareStatusWithEvent;
                EventHandler<FirmwareStatusWithEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<FirmwareStatusWithEventArgs> next = (EventHandler<FirmwareStatusWithEventArgs>)Delegate.Combine(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadFirmwareStatusWithEvent, next, prev);
                } while (handler != prev);
            }
            remove
            {
                EventHandler<FirmwareStatusWithEventArgs> handler = UploadFirmwareStatusWithEvent;
                EventHandler<FirmwareStatusWithEventArgs> prev;
                do
                {
                    prev = handler;
                    EventHandler<FirmwareStatusWithEventArgs> next = (EventHandler<FirmwareStatusWithEventArgs>)Delegate.Remove(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref UploadFirmwareStatusWithEvent, next, prev);
                } while (handler != prev);
            }
        }

        /// <summary>
        /// Gets or sets the maximum size of the flash memory.  This value controls how much memory is erased, checksummed, and reprogrammed.
        /// </summary>
        /// <value>The maximum size.</value>
        internal int MaximumSize { get; set; }

        /// <summary>
        /// Gets the size of the ram buffer not including system use.
        /// </summary>
        /// <value>The RAM buffer size.</value>
        internal int RamSize { get; set; }

        /// <summary>
        /// Gets the maximum ram address value.
        /// </summary>
        /// <value>The maximum ram address.</value>
        internal int MaximumRamAddress { get; set; }

        /// <summary>
        /// Gets the minimum address ram address value.
        /// </summary>
        /// <value>The minimum ram address.</value>
        internal int MinimumRamAddress { get; set; }

        /// <summary>
        /// Gets the maximum memory address value.
        /// </summary>
        /// <value>The maximum memory address.</value>
        internal int MaximumAddress { get; set; }

        /// <summary>
        /// Gets the minimum memory address value.
        /// </summary>
        /// <value>The minimum memory address.</value>
        internal int MinimumAddress { get; set; }

        /// <summary>
        /// Gets or sets the sector model where 0 is A-0000, 1, A-1000, 2 A-2000 and so on.
        /// </summary>
        /// <value>The sector model.</value>
        internal byte SectorModel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an upload is in progress.
        /// </summary>
        /// <value><c>true</c> if upload in progress; otherwise, <c>false</c>.</value>
        internal bool UploadInProgress { get; set; }

        /// <summary>
        /// Resets the user defined settings back to their defaults.
        /// </summary>
        public void ResetSettings()
        {
            Utilities.ResetSettings("LPC2368_ISP");
        }

        /// <summary>
        /// Gets or sets a value indicating whether to execute after upload.
        /// </summary>
        /// <value>
        /// <c>true</c> if [execute after upload]; otherwise, <c>false</c>.
        /// </value>
        public bool ExecuteAfterUpload
        {
            get { return Convert.ToBoolean(Utilities.GetSetting("LPC2368_ISP", "Device_Settings", "ExecuteAfterUpload", true), CultureInfo.InvariantCulture); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Device_Settings", "ExecuteAfterUpload", value); }
        }

        /// <summary>
        /// Gets or sets the name of the processor device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string Device
        {
            get
            {
                return "LPC2368";
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the end sector.
        /// </summary>
        /// <value>
        /// The end sector.
        /// </value>
        public string EndSector
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Erase_Options", "EndSector", 27).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Erase_Options", "EndSector", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the execution mode after upload.
        /// </summary>
        /// <value>
        /// The execution mode.
        /// </value>
        public string ExecutionMode
        {
            get { return (string)Utilities.GetSetting("LPC2368_ISP", "Device_Settings", "ExecutionMode", "A"); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Device_Settings", "ExecutionMode", value); }
        }

        /// <summary>
        /// Gets or sets the last loaded file's name.
        /// </summary>
        /// <value>
        /// The last loaded name of the file.
        /// </value>
        public string LoadedFileName
        {
            get { return (string)Utilities.GetSetting("LPC2368_ISP", "File_Settings", "LoadedFileName", "aqua4.hex"); }
            set { Utilities.SaveSetting("LPC2368_ISP", "File_Settings", "LoadedFileName", value); }
        }

        /// <summary>
        /// Gets or sets the HTTP IP address for site that Apex will upload.
        /// </summary>
        /// <value>
        /// The HTTP IP address.
        /// </value>
        public string HttpIPAddress
        {
            get { return (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "HttpIpAddress", "apex"); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "HttpIpAddress", value); }
        }

        /// <summary>
        /// Gets or sets the IP address of the Apex controller.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        public string ControllerIPAddress { get; set; }

        /// <summary>
        /// Gets the boot loader version.
        /// </summary>
        /// <value>
        /// The boot loader version.
        /// </value>
        public int BootLoaderVersion
        {
            get
            {
                // 0 stands for an unknown boot loader. Stored values outside 20 to 127 read back
                // as 0.
                if (this.bootLoaderVersion < 20 || this.bootLoaderVersion > 127)
                {
                    return 0;
                }

                return this.bootLoaderVersion;
            }

            set
            {
                // Values outside 20 to 127 are stored as 0.
                if (value > 127 || value < 20)
                {
                    this.bootLoaderVersion = 0;
                }
                else
                {
                    this.bootLoaderVersion = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the HTTP connection password for authentication.
        /// </summary>
        /// <value>
        /// The HTTP password.
        /// </value>
        public string HttpPassword
        {
            get { return (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "HttpPassword", "1234"); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "HttpPassword", value); }
        }

        /// <summary>
        /// Gets or sets the HTTP user name for authentication.
        /// </summary>
        /// <value>
        /// The HTTP user name.
        /// </value>
        public string HttpUserName
        {
            get { return (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "HttpUserName", "admin"); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "HttpUserName", value); }
        }

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        public string IPAddress
        {
            get
            {
                string address = (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "IpAddress", "192.168.1.171");
                IPAddress testAddress;
                // A stored value that does not parse as an IP address is replaced by the default,
                // and the default is saved.
                if (!System.Net.IPAddress.TryParse(address, out testAddress))
                {
                    this.IPAddress = "192.168.1.171";
                    return "192.168.1.171";
                }

                return address;
            }

            set
            {
                IPAddress testAddress;
                // Values that do not parse as an IP address are silently ignored.
                if (System.Net.IPAddress.TryParse(value, out testAddress))
                {
                    Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "IpAddress", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the MAC address.
        /// </summary>
        /// <value>
        /// The MAC address.
        /// </value>
        public string MacAddress
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "MacAddress", "c:1d:12:e0:1f:10");
                }
                else
                {
                    // Windows.
                    return (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "MacAddress", "0c-1d-12-e0-1f-10");
                }
            }

            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "MacAddress", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [network communications].
        /// </summary>
        /// <value>
        /// <c>true</c> if [network communications]; otherwise, <c>false</c>.
        /// </value>
        public bool NetworkCommunications
        {
            get { return true; }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "NetworkCommunications", value); }
        }

        /// <summary>
        /// Gets or sets the destination port number.
        /// </summary>
        /// <value>
        /// The destination port number.
        /// </value>
        public string DestinationPortNumber
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "DestinationPortNumber", 1066).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "DestinationPortNumber", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [simulate errors].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [simulate errors]; otherwise, <c>false</c>.
        /// </value>
        public bool SimulateErrors
        {
            get { return Convert.ToBoolean(Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "SimulateErrors", false), CultureInfo.InvariantCulture); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "SimulateErrors", value); }
        }

        /// <summary>
        /// Gets or sets the source port number.
        /// </summary>
        /// <value>
        /// The source port number.
        /// </value>
        public string SourcePortNumber
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "SourcePortNumber", 10000).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "SourcePortNumber", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the run address for executing after upload.
        /// </summary>
        /// <value>
        /// The run address.
        /// </value>
        public string RunAddress
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Device_Settings", "RunAddress", 16384).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Device_Settings", "RunAddress", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [serial communications].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [serial communications]; otherwise, <c>false</c>.
        /// </value>
        public bool SerialCommunications
        {
            get { return false; }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "SerialCommunications", value); }
        }

        /// <summary>
        /// Gets or sets the starting sector.
        /// </summary>
        /// <value>
        /// The starting sector.
        /// </value>
        public string StartingSector
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Erase_Options", "StartingSector", 4).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Erase_Options", "StartingSector", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets or sets the TCP IP connection port number.
        /// </summary>
        /// <value>
        /// The TCP IP port number.
        /// </value>
        public string TcpIPPortNumber
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "TcpIpPortNumber", 80).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TcpIpPortNumber", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }


        /// <summary>
        /// Gets or sets the timeout value for communicating with the host controller in milliseconds.
        /// </summary>
        /// <value>
        /// The timeout in miliseconds.
        /// </value>
        public string TimeoutTimeMS
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "TimeOut", 10000).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TimeOut", value); }
        }

        /// <summary>
        /// Gets or sets the time in milliseconds to wait after the telnet update session.
        /// </summary>
        /// <value>
        /// The telnet update wait time in miliseconds.
        /// </value>
        public string TelnetUpdateTimeoutTimeMS
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "TelnetTimeOut", 10000).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TelnetTimeOut", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [verbose logging].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [verbose logging]; otherwise, <c>false</c>.
        /// </value>
        public bool VerboseLogging
        {
            get
            {
                // The "Verbose" command line option turns verbose logging on, whatever the saved
                // setting says.
                if (Utilities.CommandlineOptionExists("Verbose") || Convert.ToBoolean(Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "VerboseLogging", false), CultureInfo.InvariantCulture))
                {
                    return true;
                }

                return false;
            }
            set
            {
                // While the "Verbose" option is present, the saved setting is not changed.
                if (Utilities.CommandlineOptionExists("Verbose"))
                {
                    return;
                }

                Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "VerboseLogging", value);
            }
        }

        /// <summary>
        /// Gets or sets the crystal frequency.
        /// </summary>
        /// <value>
        /// The crystal frequency.
        /// </value>
        public string CrystalFrequency
        {
            get { return Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "CrystalFrequency", 14745).ToString(); }
            set { Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "CrystalFrequency", Convert.ToInt32(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApexController" /> class.
        /// </summary>
        public ApexController()
        {
            this.MaximumSize = MaxFlash;
            this.RamSize = 32768; // Real board with maximum configuration is 32K, not including last programming sector.
            this.SectorModel = 2; // 32K - For code that spans less than 32000 bytes assume we have 8K sectors

            // If starting, ending sector are greater than 27 set to 27.  For some reason old alpha programs have this value set
            // incorrectly.
            if (Convert.ToInt32(this.EndSector, CultureInfo.InvariantCulture) > 27)
            {
                this.EndSector = "27";
            }

            // Start at application start.
            if (Convert.ToInt32(this.StartingSector, CultureInfo.InvariantCulture) > Convert.ToInt32(this.EndSector, CultureInfo.InvariantCulture))
            {
                this.StartingSector = this.EndSector;
            }

            this.MaximumAddress = this.MaximumSize - 1;
            this.MinimumAddress = 0;
            // RAM starts at 1073741824 (0x40000000). With RamSize 32768, the top address is
            // 0x40007FFF.
            this.MaximumRamAddress = 1073741824 + this.RamSize - 1;  // RAM 0-3FFF
            this.MinimumRamAddress = 1073741824; // Writable RAM
        }

        /// <summary>
        /// Browses the file system to find the decide hex file to upload.
        /// </summary>
        /// <returns>A value indicating the successful selection of the hex file.</returns>
        /// <exception cref="ApexUploaderException">Thrown when the HEX firmware load fails returning the error message.</exception>
        internal string BrowseAndLoadFile()
        {
            return this.BrowseAndLoadFile(false);
        }

        /// <summary>
        /// Browses and loads the file.
        /// </summary>
        /// <param name="loadOnly">A value indicating whether to prompt or if to load from the stored file name.</param>
        /// <returns>
        /// A flag indicating whether a file could be selected or loaded.  If not an exception will be thrown.
        /// </returns>
        /// <exception cref="ApexUploaderException">Thrown when the HEX firmware load fails returning the error message.</exception>
        internal string BrowseAndLoadFile(bool loadOnly)
        {
            string selectedFileName;

            if (!loadOnly)
            {
                OpenFileDialog fileSelect = new OpenFileDialog()
                {
                    Filter = string.Format(CultureInfo.InvariantCulture, "{0} (*.hex)|*.hex|{1} (*.*)|*.*", Resources.OpenHexFileType, Resources.OpenAllFileType),
                    FilterIndex = 1,
                    ShowReadOnly = false,
                    CheckFileExists = true,
                    InitialDirectory = Application.StartupPath,
                    Multiselect = false,
                    Title = Resources.OpenHexFileTitle
                };

                if (fileSelect.ShowDialog() != DialogResult.OK)
                {
                    throw new InvalidOperationException("User cancelled file selection");
                }

                // The startup folder prefix is removed, so the stored file name is relative when
                // the file is inside that folder.
                selectedFileName = fileSelect.FileName.Replace(Application.StartupPath + Path.DirectorySeparatorChar, string.Empty);
            }
            else
            {
                selectedFileName = this.LoadedFileName.Replace(Application.StartupPath + Path.DirectorySeparatorChar, string.Empty);
            }

            try
            {
                int runAddress = 0;
                // The file is loaded into scratch buffers only to check it. The upload loads it
                // again.
                byte[] tempBuffer = new byte[MaxFlash];
                bool[] changeBuffer = new bool[MaxFlash];
                this.LoadHex(selectedFileName, true, ref tempBuffer, ref changeBuffer, false, ref runAddress);
            }
            catch (ApexUploaderException ex)
            {
                MessageForm.Show(ex.Message, Resources.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The message is shown here and the exception is rethrown, so the caller also sees
                // the failure.
                throw;
            }

            this.LoadedFileName = selectedFileName;

            return this.LoadedFileName;
        }

        /// <summary>
        /// Gets or sets the upload worker.
        /// </summary>
        /// <value>
        /// The upload worker.
        /// </value>
        private BackgroundWorker UploadWorker { get; set; }

        /// <summary>
        /// Begins the firmware upload.
        /// </summary>
        /// <param name="runningBootloader">A value indicating whether we are to run in boot loader mode.</param>
        /// <exception cref="InvalidOperationException">If an upload is already in progress.</exception>
        /// <exception cref="ApexUploaderException">If a failure uploading the firmware occurs.</exception>
        internal void BeginFirmwareUpload(bool runningBootloader)
        {
            if (this.UploadInProgress)
            {
                throw new InvalidOperationException(Resources.UploadActiveException);
            }

            // Set before any work begins, so a second call throws until worker_RunWorkerCompleted
            // clears it.
            this.UploadInProgress = true;

            // Start the upload by spawning a background worker doing the work and wait for it to complete.  This allows the 
            // user to still interact with the UI.
            this.BootLoaderVersion = 0;
            this.UploadWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            // If ARP entries are not managed by the application, tell user to manually set ARP entries.
            if (!Utilities.ArpManagementEnabled)
            {
                if (string.IsNullOrEmpty(this.ControllerIPAddress))
                {
                    // Resets the shared event before the lookup. WaitOne blocks the calling (UI)
                    // thread until the callback sets it.
                    getHostEntryCompleted.Reset();
                    Dns.BeginGetHostEntry(this.HttpIPAddress, new AsyncCallback(GetHostEntryCallback), this);
                    getHostEntryCompleted.WaitOne();
                }

                // The same ARP argument text is put on the clipboard and shown in the message.
                Clipboard.SetText("ARP " + Utilities.ArpSetCommandLineArgs(this));
                StringBuilder message = new StringBuilder();
                message.Append(Resources.ArpManual);
                message.Append("\r\n\r\n");
                message.Append("ARP ");
                message.Append(Utilities.ArpSetCommandLineArgs(this));
                message.Append("\r\n\r\n");
                message.Append(Resources.ArpManualSteps);
                if (Environment.OSVersion.Platform == PlatformID.MacOSX || Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    message.Append("\r\n\r\n");
                    message.Append(Resources.SuMessage);
                }

                // Cancel ends the upload before the worker is started, so no upload is left in
                // progress.
                if (MessageForm.Show(message.ToString(), "Manual Operation Required", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                {
                    this.UploadInProgress = false;
                    this.UploadWorker.Dispose();
                    this.UploadWorker = null;
                    throw new InvalidOperationException(Resources.UpdateCancelled);
                }
            }

            this.UploadWorker.DoWork += new DoWorkEventHandler(this.updateFirmware_DoWork);
            this.UploadWorker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.UploadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.UploadWorker.RunWorkerAsync(runningBootloader);
        }

        /// <summary>
        /// Gets or sets the apex communications manager.
        /// </summary>
        /// <value>
        /// The apex communications manager.
        /// </value>
        private EthernetCommunications apexCommunicationsManager { get; set; }

        /// <summary>
        /// Gets a value indicating whether ARP entry was created by application.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [ARP created by application]; otherwise, <c>false</c>.
        /// </value>
        public bool ArpCreatedByApplication { get; set; }

        /// <summary>
        /// Uploads the firmware to the Apex controller.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments.</param>
        /// <exception cref="T:System.ApexUploaderException">Could not open hex file</exception>
        /// <exception cref="T:System.ApexUploaderException">Communications subsystem cannot connect to the Apex.</exception>
        /// <exception cref="T:System.ApexUploaderException">Upload firmware file is invalid</exception>
        private void updateFirmware_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int runAddress = 0;
            byte[] tempBuffer = new byte[MaxFlash];
            bool[] changeBuffer = new bool[MaxFlash];

            try
            {
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Loading firmware file into memory"));
                this.LoadHex(this.LoadedFileName, true, ref tempBuffer, ref changeBuffer, false, ref runAddress);
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Firmware file load complete..."));
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Calculating Apex Start Checksum Vector"));
                CalcArmVector(ref tempBuffer, ref changeBuffer);
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Calculating Apex Start Checksum Vector complete..."));
            }
            catch (FileNotFoundException ex)
            {
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Firmware file is missing or corrupt"));
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Error: {0}", ex.Message)));
                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(ex.ToString()));
                throw new ApexUploaderException(ex.Message);
            }
            catch (ApexUploaderException ex)
            {
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Firmware file is missing or corrupt"));
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Error: {0}", ex.Message)));
                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(ex.ToString()));
                throw;
            }

            // Cancellation is checked only between steps. A running load or transfer finishes its
            // current step first.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // If the user specified IP address uses the Host name instead attempt to resolve the name to the underlying IP
            // address and use that to ensure we have an ARP entry created for it.  If the name cannot be resolved just use
            // the name and hope for the best.
            getHostEntryCompleted.Reset();
            Dns.BeginGetHostEntry(this.HttpIPAddress, new AsyncCallback(GetHostEntryCallback), this);
            getHostEntryCompleted.WaitOne();

            this.PutApexInUploadMode((bool)e.Argument);

            try
            {
                int retryCount = 1;
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Trying to connect: attempt {0}", retryCount.ToString(CultureInfo.InvariantCulture))));
                    retryCount++;
                    try
                    {
                        this.apexCommunicationsManager = new EthernetCommunications(this);
                        // The ARP entry is set up on the first attempts when no boot loader
                        // version is known, and again on every attempt after the fourth.
                        if (this.BootLoaderVersion == 0 || retryCount > 5)
                        {
                            this.SetupArpEntry();
                            this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Connecting to controller at address: {0}", this.IPAddress)));
                        }
                        else
                        {
                            this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Connecting to controller at address: {0}", this.ControllerIPAddress)));
                        }

                        this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Boot loader version: {0}", this.BootLoaderVersion)));
                        // A successful connect leaves the loop. A failed one disposes the manager
                        // and tries again until cancelled.
                        this.apexCommunicationsManager.Connect();
                        break;
                    }
                    catch (ApexUploaderException ex)
                    {
                        this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, " {0}", ex.Message)));
                    }

                    if (this.apexCommunicationsManager != null)
                    {
                        this.apexCommunicationsManager.Dispose();
                    }
                }

                // If the telnet step gave no usable version, the version is asked for over the
                // upload connection instead.
                if (this.BootLoaderVersion <= 1)
                {
                    this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Requesting boot loader version information"));
                    this.TryGetBootLoaderVersion();
                }

                // Flash is sent in 4096-byte blocks. The block and sector limits come from the
                // address range the HEX load found. For example, MaximumAddress 516095 gives
                // endBlock 125.
                byte endBlock = (byte)(this.MaximumAddress / 4096);
                byte startBlock = (byte)(this.MinimumAddress / 4096);
                // Sector numbers depend on SectorModel, so they are worked out by
                // Utilities.SectorNumber rather than from the block size.
                byte endSector = Utilities.SectorNumber(this.MaximumAddress, this.SectorModel);
                byte startSector = Utilities.SectorNumber(this.MinimumAddress, this.SectorModel);
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Boot loader version: {0}", this.BootLoaderVersion)));
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Erasing flash memory"));
                // Erases the whole used sector range before any block is written.
                this.EraseFlash(startSector, endSector, false, ref tempBuffer, ref changeBuffer);
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Flash memory ready to receive new programming"));
                // Progress is configured with endBlock - startBlock. Block indexes reported below
                // run from 0 up to that value, inclusive.
                this.OnUploadConfiguration(new ConfigurationEventArgs(endBlock - startBlock));
                for (byte currentBlock = startBlock; currentBlock <= endBlock; currentBlock++)
                {
                    this.OnUploadFirmwareStatusWith(new FirmwareStatusWithEventArgs(string.Format(CultureInfo.InvariantCulture, "Sending block: {0} of {1}", currentBlock - startBlock, endBlock - startBlock), currentBlock - startBlock));
                    int startAddress;
                    int numberBytes;

                    // Works out the byte range of each block. The first and last blocks can be
                    // partial. For example, with MinimumAddress 0 and MaximumAddress 10239, blocks
                    // 0 and 1 send 4096 bytes each and block 2 sends 10239 - 8192 + 1 = 2048
                    // bytes.
                    if (currentBlock == endBlock)
                    {
                        // A range that fits inside one block is sent in a single piece.
                        if (currentBlock == startBlock)
                        {
                            startAddress = this.MinimumAddress;
                            numberBytes = (this.MaximumAddress - this.MinimumAddress) + 1;
                        }
                        else
                        {
                            startAddress = currentBlock * 4096;
                            numberBytes = this.MaximumAddress - (currentBlock * 4096) + 1;
                        }
                    }
                    else if (currentBlock == startBlock)
                    {
                        startAddress = this.MinimumAddress;
                        numberBytes = (currentBlock + 1) * 4096 - this.MinimumAddress;
                    }
                    else
                    {
                        startAddress = currentBlock * 4096;
                        numberBytes = 4096;
                    }

                    // Each block runs three steps in order: load RAM, prepare the sector, copy RAM
                    // to flash. Any failed step restarts all three. The loop ends after a
                    // successful copy or after five failures.
                    int errorCount = 0;
                    do
                    {
                        try
                        {
                            this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Sending buffer"));
                            this.UploadRAMPreCopy(startAddress, numberBytes, ref tempBuffer);
                        }
                        catch (ApexUploaderException ex)
                        {
                            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Error sending firmware block, retrying"));
                            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(ex.Message));
                            errorCount += 1;
                            continue;
                        }

                        try
                        {
                            // The sector is prepared again before each copy, because the copy
                            // writes into it.
                            this.PrepareFlashSector(Utilities.SectorNumber((currentBlock * 4096), this.SectorModel));
                        }
                        catch (ApexUploaderException ex)
                        {
                            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Error preparing flash, retrying"));
                            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(ex.Message));
                            errorCount += 1;
                            continue;
                        }

                        try
                        {
                            this.CopyRAM(currentBlock);
                            // Only a successful copy leaves the retry loop.
                            break;
                        }
                        catch (ApexUploaderException ex)
                        {
                            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Error copying from temporary space to run space, retrying"));
                            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(ex.Message));
                        }

                        errorCount += 1;
                    }
                    while (errorCount < RETRY_COUNT);

                    // After five failures the block is not in flash, so the upload ends here.
                    if (errorCount >= RETRY_COUNT)
                    {
                        throw new ApexUploaderException("Cannot communicate with Apex");
                    }

                    // Clears the change flags for the bytes just sent.
                    for (int i = startAddress; i <= (startAddress + numberBytes) - 1; i++)
                    {
                        changeBuffer[i] = false;
                    }

                    this.OnUploadFirmwareStatus(new FirmwareStatusWithEventArgs(string.Format(CultureInfo.InvariantCulture, "Sent block: {0} of {1} successful.", currentBlock - startBlock, endBlock - startBlock), currentBlock - startBlock));
                }

                if (this.ExecuteAfterUpload)
                {
                    this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Starting Apex"));
                    // G starts the program at RunAddress in ExecutionMode. The device answers "0"
                    // when it accepts the command.
                    this.apexCommunicationsManager.SendLine(string.Format(CultureInfo.InvariantCulture, "G {0} {1}", this.RunAddress, this.ExecutionMode));
                    this.apexCommunicationsManager.WaitForString("0", true);
                }

                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Upload complete"));
            }
            finally
            {
                if (this.apexCommunicationsManager != null)
                {
                    this.apexCommunicationsManager.Dispose();
                }
            }
        }

        /// <summary>
        /// A callback that is informed that the Apex host name has been resolved.
        /// </summary>
        /// <param name="ar">Results of the call to DNS which resolves the host name.</param>
        private static void GetHostEntryCallback(IAsyncResult ar)
        {
            // Runs on a thread-pool thread, not the worker thread. Status goes out through
            // ReportProgress.
            try
            {
                ApexController controller = ar.AsyncState as ApexController;
                string resolvedIpAddress = null;
                try
                {
                    IPHostEntry hostEntry = Dns.EndGetHostEntry(ar);
                    foreach (IPAddress address in hostEntry.AddressList)
                    {
                        // Only an IPv4 address is used, because the subnet logic below splits on
                        // dots.
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            resolvedIpAddress = address.ToString();
                            controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, Resources.ResolvedHostName, controller.HttpIPAddress, resolvedIpAddress)));
                            break;
                        }
                    }
                }
                catch (SocketException)
                {
                    // Just use the parse from the user.  If they gave us an IP address instead of the hostname use that.
                }

                // If resolution failed, the name itself is used, but only if it has four dotted
                // parts.
                if (string.IsNullOrEmpty(resolvedIpAddress))
                {
                    string[] ipVerification = controller.HttpIPAddress.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (ipVerification.Length != 4)
                    {
                        // Oh well, not much we can do here.  We tried to resolve and it fell through.  I guess that 
                        // means the user gave us a bad name or something else went wrong.
                        return;
                    }

                    resolvedIpAddress = controller.HttpIPAddress;
                }

                string localIP = (string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "IpAddress", "192.168.1.171");
                string localSubnet = localIP.Substring(0, localIP.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
                controller.ControllerIPAddress = resolvedIpAddress;
                controller.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, Resources.ControllerAddressLog, resolvedIpAddress)));
                string controllerSubnet;
                if (!resolvedIpAddress.StartsWith(localSubnet))
                {
                    // Some routers report ARP MAC address to IP address translations that are incorrect.
                    // In this case keep the configured device number but move it to the subnet of the
                    // resolved controller address.
                    try
                    {
                        controllerSubnet = resolvedIpAddress.Substring(0, resolvedIpAddress.LastIndexOf(".", StringComparison.OrdinalIgnoreCase));
                        string deviceID = localIP.Substring(localIP.LastIndexOf(".", StringComparison.OrdinalIgnoreCase));
                        controller.IPAddress = controllerSubnet + deviceID;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                }
            }
            finally
            {
                // Set in finally so a caller waiting on the event is never left blocked, even when
                // resolution throws.
                getHostEntryCompleted.Set();
            }
        }

        /// <summary>
        /// Puts the Apex controller in upload mode by connecting to the device and running the update command.
        /// </summary>
        /// <param name="runningBootloader">A value indicating whether we are running in boot loader mode.</param>
        /// <exception cref="InvalidOperationException">A bad login was attempted.</exception>
        private void PutApexInUploadMode(bool runningBootloader)
        {
            // With no resolved address the telnet step is skipped, and the device is assumed to be
            // in its boot loader already.
            if (string.IsNullOrEmpty(this.ControllerIPAddress))
            {
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Apex address not found; running uploader in boot loader mode."));
                return;
            }

            // The "Loader" command line option, or the caller's flag, skips the telnet step.
            if (Utilities.CommandlineOptionExists("Loader") || runningBootloader)
            {
                return;
            }

            this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Connecting to controller at address: {0}", this.ControllerIPAddress)));
            AC3TelnetConnection apexConnection = null;
            try
            {
                apexConnection = new AC3TelnetConnection(this);
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Connecting"));
                apexConnection.Connect();
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Connected, waiting for login prompt"));
                // The prompt order is fixed: Login:, then Password:, then either the command
                // prompt or a new Login:.
                apexConnection.WaitForString("Login:");
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Login prompt detected, sending user name information"));
                apexConnection.SendLine(this.HttpUserName);
                apexConnection.WaitForString("Password:");
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("User name accepted, sending password information"));
                apexConnection.SendLine(this.HttpPassword);
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Waiting for login to be accepted"));
                string responseString = apexConnection.WaitForString("AquaController>", "Login:");
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Login successful"));
                // A Login: prompt after the password means the login was rejected. The check is >
                // 0, so a match at position 0 is not counted.
                if (responseString.IndexOf("Login:", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Login unsuccessful, check user name and password."));
                    throw new InvalidOperationException(Resources.BadUserOrPassword);
                }

                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Login successful"));
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Requesting boot loader version information"));
                apexConnection.SendLine("N");
                string boot = apexConnection.WaitForString("AquaController>");
                // The version is taken only when the reply splits into exactly three non-empty
                // lines and the middle one is a number.
                string[] bootLoaderLines = boot.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                int version = 0;
                if (bootLoaderLines.Length == 3 && int.TryParse(bootLoaderLines[1], out version))
                {
                    this.BootLoaderVersion = version;
                }

                // With no version known, ARP setup happens here, before the device drops its
                // telnet session.
                if (this.BootLoaderVersion == 0)
                {
                    this.SetupArpEntry();
                }

                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Placing Apex in read to receive mode"));
                // "update" switches the device into update mode. The wait only looks for the
                // echoed word.
                apexConnection.SendLine("update");
                apexConnection.WaitForString("update");
            }
            catch (ArgumentException ex)
            {
                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(ex.ToString()));
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Apex running in boot loader mode"));
            }
            finally
            {
                if (apexConnection != null)
                {
                    apexConnection.Dispose();
                }

                // This wait runs after every telnet attempt, whether it succeeded or failed,
                // before the upload connection is tried. The value comes from the TelnetTimeOut
                // setting.
                Thread.Sleep(Convert.ToInt32(this.TelnetUpdateTimeoutTimeMS, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Sets up arp entry for host by attempting to find or create an entry to map the computer to the MAC address.
        /// </summary>
        private void SetupArpEntry()
        {
            string ipAddress;
            // ARP lookup only happens when ARP management is on and no boot loader version is
            // known. Otherwise no entry is searched for or created.
            if (!Utilities.ArpManagementEnabled || this.BootLoaderVersion != 0)
            {
                ipAddress = null;
            }
            else
            {
                ipAddress = Utilities.FindHostArpMacEntry(this);
            }

            if (!string.IsNullOrEmpty(ipAddress))
            {
                this.IPAddress = ipAddress;
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Found ARP entry at address: {0}", this.IPAddress)));
                return;
            }

            // When no ARP entry can be found, create one so the controller can be reached.
            if (Utilities.ArpManagementEnabled && this.BootLoaderVersion == 0)
            {
                Utilities.CreateHostArpEntry(this);
            }
        }

        /// <summary>
        /// Sends a block of memory to the RAM on the device.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="outputBuffer">The HEX file buffer.</param>
        /// <exception cref="T:System.ApexUploaderException">Cannot communicate with Apex</exception>
        private void UploadRAMPreCopy(int start, int length, ref byte[] outputBuffer)
        {
            int errCount = 0;
            int cs = 0;
            byte groupLines = 0;
            // Rounds start down to its 4096-byte block. The offset inside that block is where the
            // data lands in the device RAM window. For example, start 8200 gives block 8192 and
            // offset 8.
            int block = (start / 4096) * 4096;
            int startOffset = start - block;
            int resendFrom = start;

            try
            {
                // The W command gives the RAM address (NETWORK_RAM_OFFSET plus the offset) and the
                // byte count. The device must answer "0" before any data lines are sent.
                this.apexCommunicationsManager.SendLine("W " + (NETWORK_RAM_OFFSET + startOffset).ToString(CultureInfo.InvariantCulture) + " " + length.ToString(CultureInfo.InvariantCulture));
                this.apexCommunicationsManager.WaitForString("0", true);
                // Data goes out in UU-encoded lines of up to 45 bytes. After every 20 lines (900
                // bytes) a running decimal checksum is sent and acknowledged. For example, 4096
                // bytes make 92 lines, the last holding 1 byte, with checksums after lines 20, 40,
                // 60, 80 and 92.
                for (int fileCounter = start; fileCounter <= (start + length) - 1; fileCounter += 45)
                {
                    // groupLines counts the lines sent since the last checksum. The check runs
                    // before the next line is sent, so the checksum covers exactly the previous 20
                    // lines.
                    if (groupLines == 20)
                    {
                        groupLines = 0;
                        this.apexCommunicationsManager.SendLine(cs.ToString(CultureInfo.InvariantCulture));
                        this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Sending data block: {0}", fileCounter)));
                        cs = 0;

                        try
                        {
                            // An empty match string means the first reply line is taken, whatever
                            // it says.
                            string buffer = this.apexCommunicationsManager.WaitForString(string.Empty, true);
                            // RESEND means the device rejected the last group. Sending restarts
                            // from resendFrom, the first line after the last acknowledged group.
                            // At most RETRY_COUNT resends happen in a row.
                            if (buffer.Contains("RESEND") && errCount < RETRY_COUNT)
                            {
                                errCount += 1;
                                fileCounter = resendFrom;
                                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Resending corrupted data, block: {0}", fileCounter)));
                            }
                            else
                            {
                                // Error simulation throws on the first good acknowledgement, to
                                // exercise the retry path below.
                                if (this.SimulateErrors && errCount == 0)
                                {
                                    throw new ApexUploaderException();
                                }

                                // A good acknowledgement resets the consecutive-error count and
                                // moves the resend point to the current line.
                                errCount = 0;
                                resendFrom = fileCounter;
                                if (this.SimulateErrors && errCount == 1)
                                {
                                    throw new ApexUploaderException();
                                }

                                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Sending data to RAM, block: {0}", fileCounter)));
                                // Any reply without OK ends the transfer of this block early.
                                if (!buffer.Contains("OK"))
                                {
                                    break;
                                }
                            }
                        }
                        catch (ApexUploaderException)
                        {
                            // A failed wait or a simulated error is handled like RESEND until
                            // RETRY_COUNT is reached.
                            if (errCount < RETRY_COUNT)
                            {
                                errCount += 1;
                                fileCounter = resendFrom;
                                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Resending corrupted data, block: {0}", fileCounter)));
                            }
                        }
                    }

                    byte numToSend;
                    // The last line holds only the bytes left over. For example, 4096 - 91*45 = 1.
                    if (start + length - fileCounter < 45)
                    {
                        numToSend = (byte)(start + length - fileCounter);
                    }
                    else
                    {
                        numToSend = 45;
                    }

                    this.apexCommunicationsManager.SendLine(Utilities.UUEncode(fileCounter, numToSend, outputBuffer));

                    // The checksum is a plain int sum of the raw (not encoded) bytes in the
                    // current group.
                    for (int i = fileCounter; i <= (fileCounter + numToSend) - 1; i++)
                    {
                        cs = cs + outputBuffer[i];
                    }

                    groupLines++;
                    // This is true only for the line that reaches the end of the range. The last
                    // group is then closed with its checksum even if it has fewer than 20 lines.
                    if ((fileCounter + 45) > ((start + length) - 1))
                    {
                        this.apexCommunicationsManager.SendLine(cs.ToString(CultureInfo.InvariantCulture));
                        cs = 0;

                        try
                        {
                            // The reply is handled the same way as the one for a full group above.
                            string buffer = this.apexCommunicationsManager.WaitForString(string.Empty, true);

                            if (buffer.Contains("RESEND") && errCount < RETRY_COUNT)
                            {
                                errCount += 1;
                                fileCounter = resendFrom;
                                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Resending corrupted data, block: {0}", fileCounter)));
                                // The loop adds 45 before the next line, and the group's lines
                                // are counted again from its first line.
                                fileCounter -= 45;
                                groupLines = 0;
                            }
                            else
                            {
                                if (this.SimulateErrors && errCount == 0)
                                {
                                    throw new ApexUploaderException();
                                }

                                errCount = 0;
                                resendFrom = fileCounter;
                                if (this.SimulateErrors && errCount == 1)
                                {
                                    throw new ApexUploaderException();
                                }

                                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Sending data to RAM, block: {0}", fileCounter)));
                                if (!buffer.Contains("OK"))
                                {
                                    break;
                                }
                            }
                        }
                        catch (ApexUploaderException)
                        {
                            if (errCount < RETRY_COUNT)
                            {
                                errCount += 1;
                                fileCounter = resendFrom;
                                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Resending corrupted data, block: {0}", fileCounter)));
                                fileCounter -= 45;
                                groupLines = 0;
                            }
                        }
                    }
                }
            }
            catch (ApexUploaderException ex)
            {
                // Every communication failure in this block is reported to the caller as this one
                // exception. The caller counts it and retries the block.
                throw new ApexUploaderException("Cannot communicate with Apex", ex);
            }
        }

        /// <summary>
        /// Prepare the flash sector for writing.
        /// </summary>
        /// <param name="sector">The sector.</param>
        /// <exception cref="T:System.ApexUploaderException">Cannot communicate with Apex</exception>
        private void PrepareFlashSector(byte sector)
        {
            try
            {
                // The P command takes a start sector and an end sector. Passing the same number
                // twice prepares one sector.
                this.apexCommunicationsManager.SendLine("P " + sector.ToString(CultureInfo.InvariantCulture) + " " + sector.ToString(CultureInfo.InvariantCulture));
                // "0" is the success reply. A failure shows up as an ApexUploaderException from
                // the wait.
                this.apexCommunicationsManager.WaitForString("0", true);
            }
            catch (ApexUploaderException ex)
            {
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Preparation of FLASH Sector {0} Failed", sector.ToString(CultureInfo.InvariantCulture))));
                throw new ApexUploaderException("Cannot communicate with Apex", ex);
            }

            this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Preparation of FLASH sector succeeded"));
        }

        /// <summary>
        /// Copies the memory from RAM to flash.
        /// </summary>
        /// <param name="block">The flash block to write.</param>
        /// <exception cref="T:System.ApexUploaderException">Cannot communicate with Apex</exception>
        private void CopyRAM(byte block)
        {
            try
            {
                int location = block * 4096;
                // The copy always moves a full 4096 bytes from the RAM window to the start of the
                // block, whatever numberBytes was.
                this.apexCommunicationsManager.SendLine("C " + location.ToString(CultureInfo.InvariantCulture) + " " + NETWORK_RAM_OFFSET.ToString(CultureInfo.InvariantCulture) + " 4096");
                this.apexCommunicationsManager.WaitForString("0", true);
            }
            catch (ApexUploaderException ex)
            {
                this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Copy of RAM to flash block {0} Failed", block.ToString(CultureInfo.InvariantCulture))));
                throw new ApexUploaderException("Cannot communicate with Apex", ex);
            }

            this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Copy of RAM to flash succeeded"));
        }

        /// <summary>
        /// Erases the flash sector.
        /// </summary>
        /// <param name="fromSector">From sector.</param>
        /// <param name="toSector">To sector.</param>
        /// <param name="includeChangeBuffer">if set to <c>true</c> [include change buffer].</param>
        public void EraseFlash(byte fromSector, byte toSector, bool includeChangeBuffer)
        {
            // The range is prepared with P before E erases it. Each command must get "0" back
            // before the next one is sent.
            this.apexCommunicationsManager.SendLine(string.Format(CultureInfo.InvariantCulture, "P {0} {1}", fromSector.ToString(CultureInfo.InvariantCulture), toSector.ToString(CultureInfo.InvariantCulture)));
            this.apexCommunicationsManager.WaitForString("0", true);
            this.apexCommunicationsManager.SendLine(string.Format(CultureInfo.InvariantCulture, "E {0} {1}", fromSector.ToString(CultureInfo.InvariantCulture), toSector.ToString(CultureInfo.InvariantCulture)));
            this.apexCommunicationsManager.WaitForString("0", true);
        }

        /// <summary>
        /// Connects to the Apex controller.
        /// </summary>
        public void Connect()
        {
            this.PutApexInUploadMode(false);
            this.apexCommunicationsManager = new EthernetCommunications(this);
            this.apexCommunicationsManager.Connect();
        }

        /// <summary>
        /// Disconnects from the Apex controller.
        /// </summary>
        public void Disconnect()
        {
            if (this.apexCommunicationsManager != null)
            {
                this.apexCommunicationsManager.Dispose();
            }
        }

        /// <summary>
        /// Attempts to get booth loader version from the device.
        /// </summary>
        private void TryGetBootLoaderVersion()
        {
            try
            {
                this.apexCommunicationsManager.SendLine("N");
                string boot = this.apexCommunicationsManager.WaitForString("\n");
                string[] bootLoaderLines = boot.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                int version;
                // Any reply other than one numeric line gives version 0. The BootLoaderVersion
                // setter also turns values outside 20 to 127 into 0.
                if (bootLoaderLines.Length != 1 || !int.TryParse(bootLoaderLines[0], out version))
                {
                    this.BootLoaderVersion = 0;
                }
                else
                {
                    this.BootLoaderVersion = version;
                }
            }
            catch (ApexUploaderException)
            {
                this.BootLoaderVersion = 0;
            }
        }

        /// <summary>
        /// Erases the flash.
        /// </summary>
        /// <param name="fromSector">From sector.</param>
        /// <param name="toSector">To sector.</param>
        /// <param name="includeChangeBuffer">if set to <c>true</c> [include change buffer].</param>
        /// <param name="outputBuffer">The HEX file buffer.</param>
        /// <param name="outputChangeBuffer">The HEX file change buffer.</param>
        /// <exception cref="T:System.ApexUploaderException">
        /// Thrown when the Apex Controller could not be placed in upload mode.
        /// </exception>
        private void EraseFlash(byte fromSector, byte toSector, bool includeChangeBuffer, ref byte[] outputBuffer, ref bool[] outputChangeBuffer)
        {
            this.EraseFlash(fromSector, toSector, includeChangeBuffer);

            // After the erase, the buffer is reset to 0xff and the change flags cleared for the
            // erased sectors. Unless includeChangeBuffer is set, this only applies to addresses
            // past MaximumAddress, so loaded image bytes stay.
            for (int i = Utilities.StartOfSector(fromSector, this.SectorModel); i <= Utilities.EndOfSector(toSector, this.SectorModel); i++)
            {
                if (includeChangeBuffer || i > this.MaximumAddress)
                {
                    outputBuffer[i] = 0xff;
                    outputChangeBuffer[i] = false;
                }
            }

            this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Erase of FLASH succeeded"));
        }

        /// <summary>
        /// Loads the hex.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="checkFile">if set to <c>true</c> [check file].</param>
        /// <param name="outputBuffer">The output buffer.</param>
        /// <param name="outputChangeBuffer">The output change buffer.</param>
        /// <param name="usingRam">if set to <c>true</c> [using ram].</param>
        /// <param name="runAddress">The run address read from the file.</param>
        private void LoadHex(string filePath, bool checkFile, ref byte[] outputBuffer, ref bool[] outputChangeBuffer, bool usingRam, ref int runAddress)
        {
            int maxValue;
            int baseValue;

            if (usingRam)
            {
                maxValue = this.RamSize;
                // In RAM mode, addresses are relative to 0x40000000, the base also used for
                // MinimumRamAddress.
                baseValue = 0x00000000 + 0x40000000;
            }
            else
            {
                maxValue = this.MaximumSize;
                baseValue = 0x00000000;
            }

            int extendedAddress = 0;
            // Before parsing, every byte up to maxValue is set to the erased value 0xff and marked
            // changed.
            for (int address = 0; address < maxValue; address++)
            {
                outputBuffer[address] = 0xff;
                outputChangeBuffer[address] = true;
            }

            StreamReader srSourceFile = null;
            try
            {
                srSourceFile = new StreamReader(filePath);
                bool warnLength = false;
                bool warnRam = false;
                int recordAddress = 0;
                // minAddress starts at the top and maxAddress at the base, so the first data
                // record sets both.
                int minAddress = maxValue - 1 + baseValue;
                int maxAddress = baseValue;
                string inputLine;
                while ((inputLine = srSourceFile.ReadLine()) != null)
                {
                    string thisLine = inputLine.Trim();
                    if (!string.IsNullOrEmpty(thisLine))
                    {
                        if (!thisLine.StartsWith(":", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ApexUploaderException("File invalid FormatException");
                        }

                        byte numBytes = Utilities.CByte(thisLine.Substring(1, 2));
                        // The record length must match its byte count: colon, count, address, type
                        // and checksum take 11 characters, plus 2 per data byte. For example, 16
                        // data bytes give 43 characters.
                        if (((numBytes + 1) * 2) + 9 != thisLine.Length)
                        {
                            throw new ApexUploaderException("File invalid FormatException");
                        }

                        // The checksum is the sum of all record bytes, including the stored
                        // checksum byte, modulo 256. It must come to 0.
                        short checkSum = numBytes;
                        short lineType = Utilities.CByte(thisLine.Substring(7, 2));
                        checkSum = (short)((checkSum + lineType) % 256);
                        if (lineType == 0)
                        {
                            // The data address is the 16-bit record offset plus the base set by
                            // the last type 2 or 4 record.
                            recordAddress = extendedAddress + Utilities.CInt(thisLine.Substring(3, 4));
                            // Records outside the buffer are checksummed but not stored, and a
                            // warning is given once.
                            if (((recordAddress + numBytes) - baseValue) <= maxValue && (recordAddress - baseValue) >= 0)
                            {
                                checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(3, 2))) % 256);
                                checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(5, 2))) % 256);

                                // Records may come in any order, so each one widens the range
                                // on either side.
                                if (recordAddress + numBytes - 1 > maxAddress)
                                {
                                    maxAddress = recordAddress + numBytes - 1;
                                }

                                if (recordAddress < minAddress)
                                {
                                    minAddress = recordAddress;
                                }

                                for (int numberCounter = 0; numberCounter < numBytes; numberCounter++)
                                {
                                    byte data = Utilities.CByte(thisLine.Substring(9 + (numberCounter * 2), 2));
                                    outputBuffer[recordAddress - baseValue + numberCounter] = data;
                                    outputChangeBuffer[recordAddress - baseValue + numberCounter] = true;
                                    checkSum = (short)((checkSum + data) % 256);
                                }

                                checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(9 + (numBytes * 2), 2))) % 256);
                                if (checkSum != 0)
                                {
                                    throw new ApexUploaderException("Bad checksum");
                                }
                            }
                            else
                            {
                                if (!warnLength && checkFile)
                                {
                                    warnLength = true;
                                    if (usingRam)
                                    {
                                        this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Code in HEX file exceeds RAM Limitations!"));
                                    }
                                    else
                                    {
                                        this.OnUploadFirmwareStatus(new FirmwareStatusEventArgs("Code in HEX file exceeds Flash Limitations!"));
                                    }
                                }

                                checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(3, 2))) % 256);
                                checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(5, 2))) % 256);
                                for (int numberCounter = 0; numberCounter < numBytes; numberCounter++)
                                {
                                    byte data = Utilities.CByte(thisLine.Substring(9 + (numberCounter * 2), 2));
                                    checkSum = (short)((checkSum + data) % 256);
                                }

                                checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(9 + (numBytes * 2), 2))) % 256);
                                if (checkSum != 0)
                                {
                                    throw new ApexUploaderException("Bad checksum");
                                }
                            }

                            if (usingRam && !warnRam)
                            {
                                if ((recordAddress + numBytes < NETWORK_RAM_OFFSET && recordAddress > 1073742111) || (recordAddress + numBytes + 1 > 1073741824 + this.RamSize - 288))
                                {
                                    warnRam = true;
                                }
                            }
                        }
                        else if (lineType == 1)
                        {
                            // The end record must match the standard text exactly. Parsing stops
                            // there, so any lines after it are ignored.
                            if (string.Equals(thisLine, ":00000001FF", StringComparison.OrdinalIgnoreCase))
                            {
                                break;
                            }
                            else
                            {
                                throw new ApexUploaderException("Bad end of file value");
                            }
                        }
                        else if (lineType == 2)
                        {
                            recordAddress = Utilities.CInt(thisLine.Substring(3, 4));
                            // Address records must have a zero offset field and the fixed data
                            // length. Anything else is rejected.
                            if (recordAddress != 0 || numBytes != 2)
                            {
                                throw new ApexUploaderException("Invalid or unsupported HEX file!");
                            }

                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(3, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(5, 2))) % 256);
                            // A type 2 segment is multiplied by 16. For example, 0x1000 gives a
                            // base of 0x10000.
                            extendedAddress = Utilities.CInt(thisLine.Substring(9, 4)) * 0x10;
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(9, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(11, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(13, 2))) % 256);
                            if (checkSum != 0)
                            {
                                throw new ApexUploaderException("Bad checksum");
                            }
                        }
                        else if (lineType == 3)
                        {
                            recordAddress = Utilities.CInt(thisLine.Substring(3, 4));
                            if (recordAddress != 0 || numBytes != 4)
                            {
                                throw new ApexUploaderException("Invalid or unsupported HEX file!");
                            }

                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(3, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(5, 2))) % 256);
                            // Start address records (types 3 and 5) set runAddress from the 8 hex
                            // digits of data.
                            runAddress = Utilities.CInt(thisLine.Substring(9, 8));
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(9, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(11, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(13, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(15, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(17, 2))) % 256);
                            if (checkSum != 0)
                            {
                                throw new ApexUploaderException("Bad checksum");
                            }
                        }
                        else if (lineType == 4)
                        {
                            recordAddress = Utilities.CInt(thisLine.Substring(3, 4));
                            if (recordAddress != 0 || numBytes != 2)
                            {
                                throw new ApexUploaderException("Invalid or unsupported HEX file!");
                            }

                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(3, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(5, 2))) % 256);
                            // A type 4 upper word is shifted by 16 bits. For example, 0x0001 gives
                            // a base of 0x10000.
                            extendedAddress = Utilities.CInt(thisLine.Substring(9, 4)) * 0x10000;
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(9, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(11, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(13, 2))) % 256);
                            if (checkSum != 0)
                            {
                                throw new ApexUploaderException("Bad checksum");
                            }
                        }
                        else if (lineType == 5)
                        {
                            recordAddress = Utilities.CInt(thisLine.Substring(3, 4));
                            if (recordAddress != 0 || numBytes != 4)
                            {
                                throw new ApexUploaderException("Invalid or unsupported HEX file!");
                            }

                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(3, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(5, 2))) % 256);
                            runAddress = Utilities.CInt(thisLine.Substring(9, 8));
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(9, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(11, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(13, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(15, 2))) % 256);
                            checkSum = (short)((checkSum + Utilities.CShort(thisLine.Substring(17, 2))) % 256);
                            if (checkSum != 0)
                            {
                                throw new ApexUploaderException("Bad checksum");
                            }
                        }
                        else
                        {
                            throw new ApexUploaderException("Invalid line type identifier");
                        }
                    }
                }

                // Rounds the used length up to a whole number of 4-byte words. For example,
                // addresses 0 to 10 (length 11) give a maximum of 11.
                int lastAddress = maxAddress - minAddress + 1;
                if (lastAddress % 4 != 0)
                {
                    maxAddress = maxAddress + 4 - (lastAddress % 4);
                }

                // The range found here decides which blocks the upload erases and sends.
                if (usingRam)
                {
                    this.MaximumRamAddress = maxAddress;
                    this.MinimumRamAddress = minAddress;
                }
                else
                {
                    this.MaximumAddress = maxAddress;
                    this.MinimumAddress = minAddress;
                }
            }
            catch (FileNotFoundException ex)
            {
                // Missing files and folders are turned into ApexUploaderException, so callers only
                // catch one exception type.
                throw new ApexUploaderException(ex.Message);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new ApexUploaderException(ex.Message);
            }
            finally
            {
                if (srSourceFile != null)
                {
                    srSourceFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Calculates the ARM vector.  This is the place where the initial vector used to boot the Apex controller is located.
        /// In ARM7 CPU's there are places where the bootloader setups up known vectors to boot where code to start the ARM CPU
        /// are looked for at pre-ordained locations.
        /// </summary>
        /// <param name="outputBuffer">The output buffer.</param>
        /// <param name="outputChangeBuffer">The output change buffer.</param>
        /// <remarks>
        /// \n The checksum picked up from the hex file is +internal SUM([sp], [sp+4], [sp+8], [sp+0xc], [sp+0x10], [sp+0x18], [sp+0x1c]) where sp = 0.\n
        /// \n Here we calculate the SUM.\n
        /// </remarks>
        private static void CalcArmVector(ref byte[] outputBuffer, ref bool[] outputChangeBuffer)
        {
            // Computes the boot vector checksum. The eight 32-bit words at bytes 0 to 31 are read
            // little-endian, and word 5 (bytes 20 to 23) is left out of the sum. Word 5 is then
            // set to the two's complement of that sum, so all eight words add up to zero modulo
            // 2^32. For example, if the other seven words sum to 0x00000010, word 5 becomes
            // 0xFFFFFFF0.
            int temp;
            byte b1 = 0;
            byte b2 = 0;
            byte b3 = 0;
            byte b4 = 0;
            byte s0 = 0;
            // Adds the words byte by byte, carrying s0 from each byte into the next one up. The
            // buffer must hold at least 32 bytes.
            for (short i = 0; i <= 7; i++)
            {
                // Word 5 is the slot being computed, so it is excluded from the sum.
                if (i != 5)
                {
                    temp = b1 + outputBuffer[i * 4];
                    if (temp > 0xff)
                    {
                        s0 = 1;
                        b1 = (byte)(temp % 0x100);
                    }
                    else
                    {
                        s0 = 0;
                        b1 = (byte)temp;
                    }

                    temp = b2 + outputBuffer[(i * 4) + 1] + s0;
                    if (temp > 0xff)
                    {
                        s0 = 1;
                        b2 = (byte)(temp % 0x100);
                    }
                    else
                    {
                        s0 = 0;
                        b2 = (byte)temp;
                    }

                    temp = b3 + outputBuffer[(i * 4) + 2] + s0;
                    if (temp > 0xff)
                    {
                        s0 = 1;
                        b3 = (byte)(temp % 0x100);
                    }
                    else
                    {
                        s0 = 0;
                        b3 = (byte)temp;
                    }

                    temp = b4 + outputBuffer[(i * 4) + 3] + s0;
                    // Any carry out of the top byte is dropped, which keeps the sum modulo 2^32.
                    if (temp > 0xff)
                    {
                        s0 = 0;
                        b4 = (byte)(temp % 0x100);
                    }
                    else
                    {
                        s0 = 0;
                        b4 = (byte)temp;
                    }
                }
            }

            // Inverting every byte and then adding 1 to the low byte negates the 32-bit sum.
            b1 = (byte)(b1 ^ 0xff);
            b2 = (byte)(b2 ^ 0xff);
            b3 = (byte)(b3 ^ 0xff);
            b4 = (byte)(b4 ^ 0xff);
            // The +1 carries upward through the bytes the same way the sum did, and the final
            // carry is dropped again.
            temp = b1 + 1;
            if (temp > 0xff)
            {
                s0 = 1;
                outputBuffer[5 * 4] = (byte)(temp % 0x100);
            }
            else
            {
                s0 = 0;
                outputBuffer[5 * 4] = (byte)temp;
            }

            temp = b2 + s0;
            if (temp > 0xff)
            {
                s0 = 1;
                outputBuffer[(5 * 4) + 1] = (byte)(temp % 0x100);
            }
            else
            {
                s0 = 0;
                outputBuffer[(5 * 4) + 1] = (byte)temp;
            }

            temp = b3 + s0;
            if (temp > 0xff)
            {
                s0 = 1;
                outputBuffer[(5 * 4) + 2] = (byte)(temp % 0x100);
            }
            else
            {
                s0 = 0;
                outputBuffer[(5 * 4) + 2] = (byte)temp;
            }

            temp = b4 + s0;
            if (temp > 0xff)
            {
                s0 = 0;
                outputBuffer[(5 * 4) + 3] = (byte)(temp % 0x100);
            }
            else
            {
                s0 = 0;
                outputBuffer[(5 * 4) + 3] = (byte)temp;
            }

            for (int i = (5 * 4); i < ((5 * 4) + 3); i++)
            {
                outputChangeBuffer[i] = true;
            }
        }

        /// <summary>
        /// Begins the website upload.
        /// </summary>
        /// <exception cref="InvalidOperationException">An upload is already in progress.</exception>
        internal void BeginWebsiteUpload()
        {
            if (this.UploadInProgress)
            {
                throw new InvalidOperationException(Resources.UploadActiveException);
            }

            this.UploadInProgress = true;

            // Create the Worker that will handle the real upload.
            this.UploadWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            this.UploadWorker.DoWork += new DoWorkEventHandler(this.updateWebPages_DoWork);
            this.UploadWorker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
            this.UploadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            this.UploadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Updates the web pages.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event arguments.</param>
        /// <exception cref="T:System.ApexUploaderException">File open failed for selected folder for upload.</exception>
        private void updateWebPages_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Check for WWW folder.
            string currentDirectory = Path.GetDirectoryName(this.LoadedFileName);
            // A bare file name has no folder part, so "." is used and the www folder is looked for
            // in the current directory.
            if (string.IsNullOrEmpty(currentDirectory))
            {
                currentDirectory += ".";
            }

            DirectoryInfo wwwDirectory = new DirectoryInfo(Path.Combine(currentDirectory, "www"));
            if (!wwwDirectory.Exists)
            {
                throw new ApexUploaderException(string.Format(CultureInfo.InvariantCulture, Resources.FailedWWWFolderNotFound, wwwDirectory.FullName));
            }

            FileInfo[] info = wwwDirectory.GetFiles();
            int totalFiles = info.Count();
            if (totalFiles == 0)
            {
                throw new ApexUploaderException(string.Format(CultureInfo.InvariantCulture, Resources.FailedNoFilesFound, wwwDirectory.FullName));
            }

            this.OnUploadConfiguration(new ConfigurationEventArgs(totalFiles));
            int fileCounter = 0;
            int retryCount = 2;

            foreach (FileInfo currentFile in info)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // Names starting with a dot are skipped, but they still count in totalFiles.
                if (currentFile.Name.StartsWith(".", StringComparison.OrdinalIgnoreCase))
                {
                    this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Ignoring system file: {0}", currentFile.Name)));
                    continue;
                }
                else
                {
                    this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Beginning upload of file: {0}", currentFile.Name)));
                }

                this.OnUploadWebpageStatus(new WebpageStatusEventArgs(fileCounter, totalFiles, currentFile.Name, WebpageStatusEventArgs.StatusCode.Uploading));
                // A WebException retries the same file while retryCount stays above zero.
                // retryCount is set once before the loop, so the same count covers every file.
                while (true)
                {
                    try
                    {
                        this.UploadFile(currentFile);
                    }
                    catch (WebException)
                    {
                        retryCount--;
                        if (retryCount > 0)
                        {
                            continue;
                        }

                        throw;
                    }

                    break;
                }

                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Upload of file: {0} complete", currentFile.Name)));
                this.OnUploadWebpageStatus(new WebpageStatusEventArgs(fileCounter, totalFiles, currentFile.Name, WebpageStatusEventArgs.StatusCode.Success));
                fileCounter++;
            }
        }

        /// <summary>
        /// Uploads the file.
        /// </summary>
        /// <param name="fileInformation">The file information.</param>
        private void UploadFile(FileInfo fileInformation)
        {
            HttpWebResponse response = null;
            try
            {
                // Each file is sent with PUT to the site root under its own name.
                string uploadAddress = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/{2}", this.HttpIPAddress, this.TcpIPPortNumber, fileInformation.Name);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uploadAddress);
                webRequest.Method = "PUT";
                webRequest.MaximumAutomaticRedirections = 4;
                // This limit is given in kilobytes, so 4 means 4 KB of headers.
                webRequest.MaximumResponseHeadersLength = 4;
                webRequest.KeepAlive = true;
                webRequest.PreAuthenticate = true;
                if (!string.IsNullOrEmpty(this.HttpUserName) && !string.IsNullOrEmpty(this.HttpPassword))
                {
                    webRequest.AuthenticationLevel = AuthenticationLevel.None;
                    webRequest.Credentials = new NetworkCredential(this.HttpUserName, this.HttpPassword);
                }

                webRequest.ContentLength = fileInformation.Length;

                // HTTP 1.1 doesn't support 0 length files.  Just move on.
                if (fileInformation.Length > 0)
                {
                    this.AddFile(fileInformation.FullName, webRequest);
                }

                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Content length: {0}", webRequest.ContentLength)));
                response = (HttpWebResponse)webRequest.GetResponse();
                // Any status other than 200 is reported as an ArgumentException.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "File upload failed with the following status code: {0}: \r\n",
                            response.StatusCode,
                            response.StatusDescription));
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Adds the file to the HTTP request.
        /// </summary>
        /// <param name="addFileName">Name of the file to add.</param>
        /// <param name="httpRequest">The HTTP request to upload to.</param>
        internal void AddFile(string addFileName, WebRequest httpRequest)
        {
            // Open the file as a FileStream, in readonly and shared mode (Cross platform).
            FileStream inFile = File.Open(addFileName, FileMode.Open, FileAccess.Read);
            BinaryWriter postStreamWriter = null;
            try
            {
                postStreamWriter = new BinaryWriter(httpRequest.GetRequestStream());

                int bytesRead = 0;
                int totalBytesRead = 0;
                // Copies the file in chunks until Read returns 0.
                do
                {
                    // Read the file 100k bytes at a time as to not incur a large memory cost.
                    byte[] buffer = new byte[102401];
                    bytesRead = inFile.Read(buffer, 0, buffer.Length);
                    // Mono's request stream sends its whole buffered body again on a write of no
                    // bytes, so the last, empty read is not written.
                    if (bytesRead > 0)
                    {
                        postStreamWriter.Write(buffer, 0, bytesRead);
                    }

                    totalBytesRead += bytesRead;
                }
                while (bytesRead != 0);

                this.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture, "Read {0} bytes from file", totalBytesRead)));
            }
            catch (WebException)
            {
                // A request cut short must not be sent as it is; the caller retries the file.
                throw;
            }
            finally
            {
                if (postStreamWriter != null)
                {
                    postStreamWriter.Flush();
                    postStreamWriter.Close();
                }

                if (inFile != null)
                {
                    inFile.Close();
                }
            }
        }

        /// <summary>
        /// Cancels the upload.
        /// </summary>
        internal void CancelUpload()
        {
            if (this.UploadWorker != null)
            {
                this.UploadWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Handles the ProgressChanged event of the worker control, passing the reported information on to the matching event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the message type, not a percentage. UserState carries the
            // matching event arguments.
            if (e.ProgressPercentage == (int)UploadMessageTypes.UploadConfiguration)
            {
                var handler = UploadConfigurationEvent;
                if (handler != null)
                {
                    handler(this, (ConfigurationEventArgs)e.UserState);
                }
            }
            else if (e.ProgressPercentage == (int)UploadMessageTypes.UploadWebpage)
            {
                var handler = UploadWebpageStatusEvent;
                if (handler != null)
                {
                    handler(this, (WebpageStatusEventArgs)e.UserState);
                }
            }
            else if (e.ProgressPercentage == (int)UploadMessageTypes.UploadFirmware)
            {
                var handler = UploadFirmwareStatusEvent;
                if (handler != null)
                {
                    handler(this, e.UserState as FirmwareStatusEventArgs);
                }
            }
            else if (e.ProgressPercentage == (int)UploadMessageTypes.UploadBlockStatus)
            {
                var handler = UploadFirmwareStatusWithEvent;
                if (handler != null)
                {
                    handler(this, e.UserState as FirmwareStatusWithEventArgs);
                }
            }
        }

        /// <summary>
        /// Called when upload configuration information is passed to the system.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnUploadConfiguration(ConfigurationEventArgs e)
        {
            if (this.UploadWorker == null)
            {
                return;
            }

            // Status is passed through ReportProgress so the handlers run on the thread that
            // started the worker. With no worker, the message is dropped.
            this.UploadWorker.ReportProgress((int)UploadMessageTypes.UploadConfiguration, e);
        }

        /// <summary>
        /// Called when uploading HTTP site file status is available
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnUploadWebpageStatus(WebpageStatusEventArgs e)
        {
            if (this.UploadWorker == null)
            {
                return;
            }

            this.UploadWorker.ReportProgress((int)UploadMessageTypes.UploadWebpage, e);
        }

        /// <summary>
        /// Called when firmware status is available.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnUploadFirmwareStatus(FirmwareStatusEventArgs e)
        {
            if (this.UploadWorker == null)
            {
                return;
            }

            this.UploadWorker.ReportProgress((int)UploadMessageTypes.UploadFirmware, e);
        }

        /// <summary>
        /// Called when verbose status is available and ignored if in normal operation mode.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        public virtual void OnUploadFirmwareStatusVerbose(FirmwareStatusEventArgs e)
        {
            // Verbose messages are dropped unless verbose logging is on. After each one the worker
            // pauses for 10 ms.
            if (!this.VerboseLogging || this.UploadWorker == null)
            {
                return;
            }

            this.UploadWorker.ReportProgress((int)UploadMessageTypes.UploadFirmware, e);
            Thread.Sleep(10);
        }

        /// <summary>
        /// Called when status on the firmware load is available.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnUploadFirmwareStatusWith(FirmwareStatusWithEventArgs e)
        {
            if (this.UploadWorker == null)
            {
                return;
            }

            this.UploadWorker.ReportProgress((int)UploadMessageTypes.UploadBlockStatus, e);
        }

        /// <summary>
        /// Handles the RunWorkerCompleted event of the worker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Cleared before the handlers run, so a completion handler can start a new upload.
                this.UploadInProgress = false;
                var handler = UploadCompletedEvent;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            finally
            {
                // The worker is disposed and cleared even if a handler throws.
                var worker = sender as BackgroundWorker;
                worker.Dispose();
                this.UploadWorker = null;
            }
        }

        /// <summary>
        /// Dispose of controller.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                if (this.apexCommunicationsManager != null)
                {
                    this.apexCommunicationsManager.Dispose();
                }

                // The ARP entry is removed only if this application created it and ARP management
                // is on.
                if (this.ArpCreatedByApplication && Utilities.ArpManagementEnabled)
                {
                    Utilities.RemoveHostArpEntry(this);
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Disposes the Apex Controller object freeing its resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
