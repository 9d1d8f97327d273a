using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SelriVia.Properties;

namespace SelriVia
{
    /// <summary>
    /// What a discovered unit is running. Any value other than Default means its boot loader,
    /// which takes a firmware upload without the telnet step.
    /// </summary>
    public enum ApexExecutionMode : byte
    {
        Default = 0,
        BootLoader = 1
    }

    /// <summary>
    /// Search dialog. It asks every unit on the network to identify itself with a discovery
    /// telegram to UDP port 9806, and lists the units that answer.
    /// </summary>
    public partial class ApexBrowser : System.Windows.Forms.Form
    {
        #region Telegram

        /// <summary>
        /// The discovery telegram, laid out byte for byte as it travels: MessageType 1 asks units
        /// to identify themselves, each unit answers with its own values, and MessageType 2 sets
        /// the values of the unit whose ExchangeIdentifier it carries. A new telegram holds zeros
        /// and empty addresses, so it marshals as it stands.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public class DISCOVERY_TELE
        {
            /// <summary>
            /// The number of bytes the telegram takes on the wire.
            /// </summary>
            public static readonly int Length = Marshal.SizeOf(typeof(DISCOVERY_TELE));

            public uint ExchangeIdentifier;
            public byte MessageType;
            public byte ProtocolVersion;
            public ushort HttpPort;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] LastKnownIpAddress = new byte[4];

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] CurrentIpAddress = new byte[4];

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] IpAddressMask = new byte[4];

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] DefaultGatewayAddress = new byte[4];

            public byte DhcpMode;
            public byte RequestReboot;
            public ApexExecutionMode CurrentExecutionMode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Hostname = string.Empty;
        }

        #endregion Telegram

        #region Properties

        /// <summary>
        /// Where discovery and configuration telegrams are sent; the limited broadcast address
        /// unless the BroadcastAddress setting names another.
        /// </summary>
        internal static IPAddress BroadcastAddress
        {
            get { return IPAddress.Parse((string)Utilities.GetSetting("LPC2368_ISP", "Com_Settings", "BroadcastAddress", "255.255.255.255")); }
        }

        /// <summary>
        /// The unit picked when the dialog closed with OK.
        /// </summary>
        public DISCOVERY_TELE SelectedApex { get; private set; }

        #endregion Properties

        #region Constructors

        public ApexBrowser()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Discovery

        /// <summary>
        /// Sends one discovery request and gathers every telegram that answers within
        /// waitMilliseconds. Datagrams of another length are not telegrams and are passed over.
        /// </summary>
        internal static List<DISCOVERY_TELE> Discover(int waitMilliseconds)
        {
            List<DISCOVERY_TELE> units = new List<DISCOVERY_TELE>();
            DISCOVERY_TELE request = new DISCOVERY_TELE();
            request.MessageType = 1;

            UdpClient udpSender = new UdpClient();
            try
            {
                udpSender.EnableBroadcast = true;
                byte[] sendbuff = new byte[DISCOVERY_TELE.Length];
                GCHandle handle = GCHandle.Alloc(sendbuff, GCHandleType.Pinned);
                try
                {
                    Marshal.StructureToPtr(request, handle.AddrOfPinnedObject(), false);
                }
                finally
                {
                    handle.Free();
                }

                udpSender.Send(sendbuff, sendbuff.Length, new IPEndPoint(BroadcastAddress, 9806));

                DateTime endOfSearch = DateTime.Now.AddMilliseconds(waitMilliseconds);
                while (DateTime.Now < endOfSearch)
                {
                    udpSender.Client.ReceiveTimeout = Math.Max(1, (int)(endOfSearch - DateTime.Now).TotalMilliseconds);
                    IPEndPoint sender = null;
                    byte[] answer;
                    try
                    {
                        answer = udpSender.Receive(ref sender);
                    }
                    catch (SocketException)
                    {
                        // The time-out: no more answers.
                        break;
                    }

                    if (answer.Length == DISCOVERY_TELE.Length)
                    {
                        handle = GCHandle.Alloc(answer, GCHandleType.Pinned);
                        try
                        {
                            units.Add((DISCOVERY_TELE)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(DISCOVERY_TELE)));
                        }
                        finally
                        {
                            handle.Free();
                        }
                    }
                }
            }
            finally
            {
                udpSender.Close();
            }

            return units;
        }

        /// <summary>
        /// Lists every unit that answers a new discovery request.
        /// </summary>
        private void SearchForControllers()
        {
            this.Cursor = Cursors.WaitCursor;
            this.listViewControllers.Items.Clear();
            try
            {
                foreach (DISCOVERY_TELE unit in Discover(1500))
                {
                    ListViewItem item = new ListViewItem(new string[]
                        {
                            unit.Hostname,
                            new IPAddress(unit.LastKnownIpAddress).ToString(),
                            unit.HttpPort.ToString(CultureInfo.InvariantCulture),
                            unit.CurrentExecutionMode == ApexExecutionMode.Default ? Resources.RunMode_Firmware : Resources.RunMode_BootLoader
                        });
                    item.Tag = unit;
                    this.listViewControllers.Items.Add(item);
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
                this.UpdateButtons(null, EventArgs.Empty);
            }
        }

        #endregion Discovery

        #region Event Handlers

        private void ApexBrowser_Shown(object sender, EventArgs e)
        {
            this.SearchForControllers();
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            this.SearchForControllers();
        }

        /// <summary>
        /// OK and Configure act on the selected unit, so they are enabled only while one is.
        /// </summary>
        private void UpdateButtons(object sender, EventArgs e)
        {
            this.buttonOK.Enabled = this.listViewControllers.SelectedItems.Count > 0;
            this.buttonConfigure.Enabled = this.listViewControllers.SelectedItems.Count > 0;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.SelectedApex = (DISCOVERY_TELE)this.listViewControllers.SelectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// A unit that took new settings answers with them, so the list is searched again.
        /// </summary>
        private void buttonConfigure_Click(object sender, EventArgs e)
        {
            using (ConfigureApex configure = new ConfigureApex((DISCOVERY_TELE)this.listViewControllers.SelectedItems[0].Tag))
            {
                if (configure.ShowDialog(this) == DialogResult.OK)
                {
                    this.SearchForControllers();
                }
            }
        }

        #endregion Event Handlers

        #region Member Functions

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApexBrowser));
            this.listViewControllers = new System.Windows.Forms.ListView();
            this.columnHeaderHostname = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderHttpPort = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderMode = new System.Windows.Forms.ColumnHeader();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.buttonConfigure = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewControllers
            // 
            resources.ApplyResources(this.listViewControllers, "listViewControllers");
            this.listViewControllers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderHostname,
            this.columnHeaderAddress,
            this.columnHeaderHttpPort,
            this.columnHeaderMode});
            this.listViewControllers.FullRowSelect = true;
            this.listViewControllers.HideSelection = false;
            this.listViewControllers.MultiSelect = false;
            this.listViewControllers.Name = "listViewControllers";
            this.listViewControllers.UseCompatibleStateImageBehavior = false;
            this.listViewControllers.View = System.Windows.Forms.View.Details;
            this.listViewControllers.SelectedIndexChanged += new System.EventHandler(this.UpdateButtons);
            // 
            // columnHeaderHostname
            // 
            resources.ApplyResources(this.columnHeaderHostname, "columnHeaderHostname");
            // 
            // columnHeaderAddress
            // 
            resources.ApplyResources(this.columnHeaderAddress, "columnHeaderAddress");
            // 
            // columnHeaderHttpPort
            // 
            resources.ApplyResources(this.columnHeaderHttpPort, "columnHeaderHttpPort");
            // 
            // columnHeaderMode
            // 
            resources.ApplyResources(this.columnHeaderMode, "columnHeaderMode");
            // 
            // buttonSearch
            // 
            resources.ApplyResources(this.buttonSearch, "buttonSearch");
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // buttonConfigure
            // 
            resources.ApplyResources(this.buttonConfigure, "buttonConfigure");
            this.buttonConfigure.Name = "buttonConfigure";
            this.buttonConfigure.UseVisualStyleBackColor = true;
            this.buttonConfigure.Click += new System.EventHandler(this.buttonConfigure_Click);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // ApexBrowser
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonConfigure);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.listViewControllers);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApexBrowser";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ApexBrowser_Shown);
            this.ResumeLayout(false);

        }

        #endregion Member Functions

        #region Fields

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ListView listViewControllers;
        private System.Windows.Forms.ColumnHeader columnHeaderHostname;
        private System.Windows.Forms.ColumnHeader columnHeaderAddress;
        private System.Windows.Forms.ColumnHeader columnHeaderHttpPort;
        private System.Windows.Forms.ColumnHeader columnHeaderMode;
        private System.Windows.Forms.Button buttonSearch;
        private System.Windows.Forms.Button buttonConfigure;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        #endregion Fields
    }
}
