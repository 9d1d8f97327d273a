/*
 * Holds the uploader's exception types, a UDP link to an Apex controller, and a dialog that
 * broadcasts new network settings for one unit. CommunicationsBase turns the controller's
 * millisecond timeout into send and receive timeouts, and routes Send, SendLine and the short
 * WaitForString overloads into abstract full forms. EthernetCommunications binds a local UDP port,
 * connects to the controller and keeps an asynchronous receive running. Its callback appends ASCII
 * text to a locked shared buffer and signals an event, and WaitForString drains that buffer and
 * waits on the event until the expected text appears. Connect must run before Send, because
 * Connect creates the socket and performs the synchronization exchange. ConfigureApex fills a
 * DISCOVERY_TELE record from the form and broadcasts its marshaled bytes.
 */
namespace SelriVia 
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Net.Sockets;
	using System.Threading;
	using System.Runtime.Serialization;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.ComponentModel;
    using System.Net;
    using System.Windows.Forms;
    using System.Security;

	/// <summary>
	/// The Serializable attribute and the protected SerializationInfo constructor let instances be
	/// serialized. The UDP code throws this type when socket setup, connection or a wait fails.
	/// </summary>
	[Serializable()]
	public class ApexUploaderException : System.Exception
	{
		public ApexUploaderException() : base() {}
		public ApexUploaderException(string message) : base(message) {}
		public ApexUploaderException(string message, System.Exception ex) : base(message, ex) {}
		protected ApexUploaderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}
 
	public class MissingArpEntryException : System.Exception
	{
		public MissingArpEntryException() : base() {}
		public MissingArpEntryException(string message) : base(message) {}
		public MissingArpEntryException(string message, System.Exception ex) : base(message, ex) {}
		protected MissingArpEntryException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}
}

namespace SelriVia {
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

	// Base class defining the interface for setting up the clsUart or EthernetObject
	internal abstract class CommunicationsBase:IDisposable
	{
		/// <summary>
		/// SendLine appends this, and so does WaitForString when includeEOL is set, so a line sent
		/// and a line matched both end in carriage return plus line feed.
		/// </summary>
		protected const string EndOfLineCharacters = "\r\n";
		bool disposed = false;

		#region Properties
		protected ApexController ApexControllerInstance { get; set; }
		/// <summary>
		/// Both timeouts are in milliseconds. The wait helpers divide by 1000 with integer
		/// division, so 2500 becomes 2 seconds and anything under 1000 becomes 0.
		/// </summary>
		protected int ReceiveTimeout { get; set; }
		protected int SendTimeout { get; set; }
		#endregion

		#region Constructor
		internal CommunicationsBase(ApexController controller)
		{
			ApexControllerInstance = controller;
			// The same TimeoutTimeMS value, parsed with the invariant culture, seeds both
			// timeouts.
			ReceiveTimeout = Convert.ToInt32(controller.TimeoutTimeMS, CultureInfo.InvariantCulture);
			SendTimeout = Convert.ToInt32(controller.TimeoutTimeMS, CultureInfo.InvariantCulture);
		}
		#endregion

		#region Methods
		internal abstract void Connect();
		internal abstract void Close();
		internal abstract void Send(string data, bool terminateLine);

		internal virtual void Send(string data)
		{
			Send(data, false);
		}

		internal virtual void SendLine(string data)
		{
			Send(data, true);
		}
		#endregion

		#region WaitForString
		internal virtual string WaitForString(string searchFor)
		{
			// A timeout of ReceiveTimeout in whole seconds is passed explicitly, so with 5000 ms
			// the wait is 5 seconds.
			return WaitForString(searchFor, (ReceiveTimeout/1000), false, null);
		}

		internal virtual string WaitForString(string searchFor, string failCase)
		{
			return WaitForString(searchFor, (ReceiveTimeout/1000), false, failCase);
		}

		internal virtual string WaitForString(string searchFor, bool includeEOL)
		{
			return WaitForString(searchFor, (ReceiveTimeout/1000), includeEOL, null);
		}

		internal virtual string WaitForString(string searchFor, int timeoutSeconds)
		{
			return WaitForString(searchFor, timeoutSeconds, false, null);
		}

		/// <summary>
		/// Implementations return all text gathered during the call once searchFor or the optional
		/// failCase appears, or throw on timeout. Callers must inspect the returned text to tell
		/// which one matched.
		/// </summary>
		internal abstract string WaitForString(string searchFor, int timeoutSeconds, bool includeEOL, string failCase);

		/// <summary>
		/// Returns a wait in seconds that is never below the receive timeout. With ReceiveTimeout
		/// 5000, a request of 2 or -1 gives 5 and a request of 10 gives 10. A result of 0 is raised
		/// to 1, so ReceiveTimeout 500 with a request of -1 or 0 still waits one second.
		/// </summary>
		protected virtual int GetWaitTimeout(int timeoutSeconds)
		{
			int waitTimeout;
			// This branch can only be taken when ReceiveTimeout itself is negative. It then falls
			// to the one-second floor below.
			if (timeoutSeconds < 0 && ReceiveTimeout/1000 < 0)
			{
				waitTimeout = 0;
			}
			else if (timeoutSeconds < 0) // timeoutSeconds == -1 default
			{
				waitTimeout = ReceiveTimeout/1000;
			}
			else if (timeoutSeconds < (ReceiveTimeout/1000))
			{
				waitTimeout = ReceiveTimeout/1000;
			}
			else
			{
				waitTimeout = timeoutSeconds;
			}

			return waitTimeout == 0 ? 1 : waitTimeout;
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// This only records that disposal ran. Derived classes release their own resources and
		/// call this method first.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				//Dispose of the manged resources
				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}

	/// <summary>
	/// Talks to the controller over a single UDP socket. Sends are fire-and-forget, and replies
	/// accumulate through a chain of asynchronous receives.
	/// </summary>
	internal class EthernetCommunications:CommunicationsBase
	{
		// objects for setting up the Ethernet Connection

		private bool disposed = false;
		/// <summary>
		/// This is null before Connect and after Close. ReadFromStream checks it under
		/// closeConnectionLock to stop the receive chain once the socket is gone.
		/// </summary>
		private UdpClient UDP;
		private IPEndPoint target;
		AsyncCallback receiveCallback;
		AsyncCallback sendCallBack;

		/// <summary>
		/// Each Set on this auto-reset event releases one WaitOne. A Set made while no one is
		/// waiting is kept until the next WaitOne, so text arriving between a buffer check and the
		/// wait is not missed.
		/// </summary>
		private System.Threading.AutoResetEvent receiveNotification = new System.Threading.AutoResetEvent(false);
		private object recievedCharactersLock = new object();
		/// <summary>
		/// The receive callback thread and WaitForString share this buffer, and both touch it only
		/// while holding recievedCharactersLock.
		/// </summary>
		private StringBuilder recievedCharacters = new StringBuilder(1024);
		private object closeConnectionLock = new object();
		
		internal EthernetCommunications(ApexController controller):base(controller)
		{
		}

		internal override void Connect()
		{
			// The callbacks are created once and reused on later Connect calls.
			if (receiveCallback == null)
			{
				receiveCallback = new AsyncCallback(ReadFromStream);
			}
			if (sendCallBack == null)
			{
				sendCallBack = new AsyncCallback(WriteToStream);
			}
			
			// The loop retries every 100 ms while the source port is still bound, for example by a
			// socket closed moments earlier. Any other socket error ends Connect with
			// ApexUploaderException.
			while (true)
			{
				try
				{
					UDP = new UdpClient(Convert.ToInt32(ApexControllerInstance.SourcePortNumber, CultureInfo.InvariantCulture));
				}
				catch (SocketException se)//Socket in use
				{
					if (se.SocketErrorCode == SocketError.AddressAlreadyInUse)
					{
						Thread.Sleep(100);//This might be a terrible idea.
						continue;
					}
					else
					{
						throw new ApexUploaderException("UDP setup failed");
					}
				}
				break;//Only get here if the while loop suceeded.
			}

			// A BootLoaderVersion of 0 or an empty ControllerIPAddress selects the IPAddress
			// property; otherwise the controller's own address is used. Both paths use the same
			// destination port, and IPAddress.Parse throws FormatException on malformed text.
			if (ApexControllerInstance.BootLoaderVersion == 0 || String.IsNullOrEmpty(ApexControllerInstance.ControllerIPAddress))
			{
				target = new IPEndPoint(IPAddress.Parse(ApexControllerInstance.IPAddress),
					Convert.ToInt32(ApexControllerInstance.DestinationPortNumber, CultureInfo.InvariantCulture));
				ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(
					string.Format(CultureInfo.InvariantCulture, "Establishing UDP connection to address: {0}:{1}",
						ApexControllerInstance.IPAddress, ApexControllerInstance.DestinationPortNumber)));
			}
			else//The BOOTP/DHCP Setup is in here.
			{
				target = new IPEndPoint(IPAddress.Parse(ApexControllerInstance.ControllerIPAddress),
					Convert.ToInt32(ApexControllerInstance.DestinationPortNumber, CultureInfo.InvariantCulture));
				ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(
					string.Format(CultureInfo.InvariantCulture, "Establishing UDP connection to address: {0}:{1}",
						ApexControllerInstance.ControllerIPAddress, ApexControllerInstance.DestinationPortNumber)));
			}

            // Connecting a UdpClient fixes its default remote endpoint, so BeginSend needs no
            // address. Datagrams from other peers are also filtered out.
            UDP.Connect(target);
			
			if (!UDP.Client.Connected)
			{
				UDP = null;
				target = null;
				throw new ApexUploaderException("UDP connection failed");
			}
			
			// The receive must already be pending before the first send so the controller's reply
			// reaches the buffer. Each step below waits for its reply line, using the default
			// timeout, before sending the next.
			UDP.BeginReceive(receiveCallback, null);

			// The Apex enters a state of synchronization with the uploader.
			SendLine("?");
			WaitForString("Synchronized", true);
			SendLine("Synchronized");
			WaitForString("OK", true);

			// Matching is a case-insensitive substring search, so any reply text containing "0"
			// followed by the line end satisfies the wait below.
			SendLine("U 23130");
			WaitForString("0", true);
		}

		/// <summary>
		/// The line end is added before the empty check, so SendLine("") sends only the line end
		/// while Send("") throws. Encoding.ASCII turns characters outside ASCII into '?'.
		/// Completion and send errors are handled in WriteToStream.
		/// </summary>
		internal override void Send(string data, bool terminateLine)
		{
			if (terminateLine)
			{
				data = data + CommunicationsBase.EndOfLineCharacters;
			}

			if (string.IsNullOrEmpty(data))
			{
				throw new ArgumentNullException("data");
			}

			Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
			UDP.BeginSend(sendBytes, sendBytes.Length, sendCallBack, null);
		}

		/// <summary>
		/// This takes the same lock as ReadFromStream, so the callback never uses a socket while it
		/// is being closed. UDP is set to null even if closing throws, which makes a second call do
		/// nothing. Monitor locks are reentrant, so ReadFromStream can call this while already
		/// holding the lock.
		/// </summary>
		internal override void Close()
		{
			if (UDP != null)
			{
				lock (closeConnectionLock)
				{
					try
					{
						UDP.Close();
					}
					catch (SocketException)
					{
						//stick a breakpoint	here and catch any problems.
					}
                    finally
                    {
                        UDP = null;
                    }
				}
			}
		}

		/// <summary>
		/// Each call starts with an empty local buffer and moves in whatever the callback has
		/// gathered. Text drained by an earlier call is therefore never seen again. If searchFor
		/// and failCase both occur, searchFor is checked first and wins.
		/// </summary>
		internal override string WaitForString(string searchFor, int timeoutSeconds,
			bool includeEOL, string failCase)
		{
			ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(
				CultureInfo.InvariantCulture, "Looking for: '{0}'", searchFor + (includeEOL ? "<cr>" : ""))));
			StringBuilder received = new StringBuilder();

			if (includeEOL)
			{
				searchFor = searchFor + CommunicationsBase.EndOfLineCharacters;
			}
            
			while (true)
			{
				lock (recievedCharactersLock)
				{
					if (recievedCharacters.Length > 0)
					{
						received.Append(recievedCharacters.ToString());
						// Swapping in a new builder empties the shared buffer while the lock is
						// held only briefly.
						recievedCharacters = new StringBuilder(1024);
					}
				}

				ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(
				string.Format(CultureInfo.InvariantCulture, "Test string (rcv buffer): {0}", received.ToString())));

                // With searchFor "OK" and includeEOL set, received text "ok\r\n" matches, but "OK"
                // without the line end does not.
                int cmpResult = received.ToString().IndexOf(searchFor, StringComparison.OrdinalIgnoreCase);
				if (cmpResult >= 0)
				{
					ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Match found"));
					return received.ToString();
				}

				if (!string.IsNullOrEmpty(failCase))
				{
                    cmpResult = received.ToString().IndexOf(failCase, StringComparison.OrdinalIgnoreCase);
					if (cmpResult >= 0)
					{
						ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Match found"));
						return received.ToString();
					}
				}

				ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("No match found, waiting for more characters"));
				// The timeout applies to each wait, not to the whole call. Every datagram that
				// arrives starts a fresh wait, so steady traffic with no match keeps the loop
				// running.
				if (!receiveNotification.WaitOne((GetWaitTimeout(timeoutSeconds)*1000), false))
				{
					break; 
				}

				ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("More characters found, testing again"));
			}
			ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs("Match not found, timed out"));
			throw new ApexUploaderException("Waiting for input from Apex, timed out");
		}

		/// <summary>
		/// Runs on a thread-pool thread for each completed receive. EndReceive also overwrites
		/// target with the sender's endpoint. A new BeginReceive is issued only after a non-empty
		/// datagram, so an empty datagram or a swallowed reset ends the receive chain.
		/// </summary>
		private void ReadFromStream(IAsyncResult asyncResult)
		{
			lock (closeConnectionLock)
			{
				// Close may have run between the datagram arriving and this callback, and
				// returning here stops the chain.
				if (UDP == null || UDP.Client == null)
				{
					return;
				}
				try
				{
					string inBuffer = Encoding.ASCII.GetString(UDP.EndReceive(asyncResult, ref target));

					ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture,
					"\r\nReadFromStream: {0} bytes ready to be read", inBuffer.Length.ToString(CultureInfo.InvariantCulture))));
					ApexControllerInstance.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(string.Format(CultureInfo.InvariantCulture,
						"Buffer now contains: {0}", inBuffer)));

					if (inBuffer.Length > 0)
					{
						lock (recievedCharactersLock)
						{
							recievedCharacters.Append(inBuffer);
							// Set is called inside the lock, so a waiter woken by it always finds
							// the new text in the buffer.
							receiveNotification.Set();
						}
						UDP.BeginReceive(receiveCallback, null);
					}
				}
				catch (SocketException exception)
				{
					// 10054 == WSAECONNRESET
					// this error is received from Windows XP and later versions when you execute a
					// BeginReceiveFrom or ReceiveFrom after receiving an ICMP message “Port Unreachable” 	
					// from executing a BeginSendTo/SendTo to an IP address where nothing is there to receive any UDP packets.
					// In summary, this is normal when NOTHING is out there to answer your call	but it specifically
					// tells the client the the port you were sending to is “unreachable” and,
					// in some cases, Windows raises an unhandled exception when this happens.
					// Linux and macOS report the same ICMP message as 10061 (WSAECONNREFUSED).
					if (exception.SocketErrorCode != SocketError.ConnectionReset && exception.SocketErrorCode != SocketError.ConnectionRefused)
					{
						throw;
					}
				}
                catch (System.IO.IOException)
                {
                    // This error is received when the UDP session is closed.
                    Close();
                }
			}
		}

		/// <summary>
		/// Completes the asynchronous send. A null UDP after Close, or a socket or state error,
		/// closes the connection so the exception does not escape the callback.
		/// </summary>
		private void WriteToStream(IAsyncResult asyncResult)
		{
			try
			{
				UDP.EndSend(asyncResult);
			}
            catch (System.NullReferenceException)
            {
                Close();
            }
            catch(System.Net.Sockets.SocketException)
            {
                Close();
            }
            catch (System.InvalidOperationException)
            {
                Close();
            }
		}

		/// <summary>
		/// Close runs before the event is closed. Any later receive callback then finds UDP null
		/// and returns without touching receiveNotification.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing && !disposed)
			{
				//Dispose of the manged resources
				this.Close();
				this.receiveNotification.Close();
				disposed = true;
			}
		}
	}

/// <summary>
/// A dialog that shows one discovered unit's settings and, on OK, broadcasts an edited copy of them
/// with a reboot request.
/// </summary>
public class ConfigureApex : Form
{
	private System.ComponentModel.IContainer components;

	public ConfigureApex(ApexBrowser.DISCOVERY_TELE apexUnit)
	{
		Apex = apexUnit;
		InitializeComponent();
		this.textBoxHostName.Text = apexUnit.Hostname;
		// DhcpMode 0 selects manual and 1 selects automatic; any other value leaves both radio
		// buttons unchecked. Checking a button fires its CheckedChanged handler, which enables or
		// disables the IP group.
		if (apexUnit.DhcpMode == 0)
		{
			this.radioButtonManual.Checked = true;
		}
		else if (apexUnit.DhcpMode == 1)
		{
			this.radioButtonAutomatic.Checked = true;
		}
		// Addresses are held as byte arrays and shown in dotted form, so {192,168,1,5} becomes
		// 192.168.1.5. Each array must have at least four elements.
		this.textBoxHttpIpAddress.Text = string.Format("{0}.{1}.{2}.{3}",
			apexUnit.LastKnownIpAddress[0].ToString(), apexUnit.LastKnownIpAddress[1].ToString(),
			apexUnit.LastKnownIpAddress[2].ToString(),apexUnit.LastKnownIpAddress[3].ToString());
		this.textBoxSubnetMask.Text = string.Format("{0}.{1}.{2}.{3}",
			apexUnit.IpAddressMask[0].ToString(), apexUnit.IpAddressMask[1].ToString(),
			apexUnit.IpAddressMask[2].ToString(), apexUnit.IpAddressMask[3].ToString());
		this.textBoxDefaultGateway.Text = string.Format("{0}.{1}.{2}.{3}",
			apexUnit.DefaultGatewayAddress[0].ToString(), apexUnit.DefaultGatewayAddress[1].ToString(),
			apexUnit.DefaultGatewayAddress[2].ToString(), apexUnit.DefaultGatewayAddress[3].ToString());
	}

	#region Properties

	private ApexBrowser.DISCOVERY_TELE Apex { get; set; }

	#endregion

	private void radioButtonManual_CheckedChanged(object sender, EventArgs e)
	{
		this.groupBoxIpSettings.Enabled = true;
	}

	private void radioButtonAutomatic_CheckedChanged(object sender, EventArgs e)
	{
		this.groupBoxIpSettings.Enabled = false;
	}

	/// <summary>
	/// buttonOK's DialogResult is OK, so the form closes with OK unless this handler changes it. No
	/// sets None to keep the dialog open, Cancel closes it with Cancel, and Yes goes on to the
	/// broadcast.
	/// </summary>
	private void buttonOK_Click(object sender, EventArgs e)
	{
		DialogResult result = MessageBox.Show(SelriVia.Properties.Resources.UpdateConfirmation,
			SelriVia.Properties.Resources.UpdateConfirmationTitle, MessageBoxButtons.YesNoCancel,
			MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

		if (result == DialogResult.No)
		{
			this.DialogResult = DialogResult.None;
			return;
		}

		if (result == DialogResult.Cancel)
		{
			this.DialogResult = DialogResult.Cancel;
			return;
		}

		UdpClient udpSender = null;
		try
		{
			udpSender = new UdpClient();
			udpSender.EnableBroadcast = true;
			IPEndPoint target = new IPEndPoint(ApexBrowser.BroadcastAddress, 9806);
			udpSender.Connect(target);
			// Returning here leaves DialogResult as OK, so the dialog still closes.
			if (!udpSender.Client.Connected)
			{
				udpSender.Close();
				return;
			}

			ApexBrowser.DISCOVERY_TELE newApexValues = new ApexBrowser.DISCOVERY_TELE();

			newApexValues.ExchangeIdentifier = Apex.ExchangeIdentifier;
			newApexValues.MessageType = 2;
			newApexValues.ProtocolVersion = Apex.ProtocolVersion;
			newApexValues.Hostname = this.textBoxHostName.Text;
			if (this.checkBoxResetHttpPort.Checked)
			{
				newApexValues.HttpPort = 80;
			}
			else
			{
				newApexValues.HttpPort = Apex.HttpPort;
			}

			if (this.radioButtonAutomatic.Checked)
			{
				newApexValues.DhcpMode = 0x01;
				newApexValues.LastKnownIpAddress = IPAddress.Any.GetAddressBytes();
				newApexValues.CurrentIpAddress = IPAddress.Any.GetAddressBytes();
			}
			else
			{
				newApexValues.DhcpMode = 0x00;

				IPAddress ipAddress;
				// Text that fails to parse is skipped. That field then stays as the new record was
				// constructed; it does not fall back to the unit's old value.
				if (!string.IsNullOrEmpty(this.textBoxHttpIpAddress.Text) && 
					IPAddress.TryParse(this.textBoxHttpIpAddress.Text, out ipAddress))
				{
					newApexValues.LastKnownIpAddress = ipAddress.GetAddressBytes();
					newApexValues.CurrentIpAddress = ipAddress.GetAddressBytes();
				}

				IPAddress ipMask;
				if (!string.IsNullOrEmpty(this.textBoxSubnetMask.Text) &&
					IPAddress.TryParse(this.textBoxSubnetMask.Text, out ipMask))
				{
					newApexValues.IpAddressMask = ipMask.GetAddressBytes();
				}

				IPAddress ipGateway;
				if (!string.IsNullOrEmpty(this.textBoxDefaultGateway.Text) &&
					IPAddress.TryParse(this.textBoxDefaultGateway.Text, out ipGateway))
				{
					newApexValues.DefaultGatewayAddress = ipGateway.GetAddressBytes();
				}
			}

			newApexValues.RequestReboot = 1;

			//Send the structure to the unit
			IntPtr data_p = Marshal.AllocHGlobal(ApexBrowser.DISCOVERY_TELE.Length);
			// Marshaling to unmanaged memory and copying back gives the struct's native layout as
			// DISCOVERY_TELE.Length bytes. The inner finally frees that block even if Send throws.
			Marshal.StructureToPtr(newApexValues, data_p, false);//Cram all the values into a block.
			//Marshal the data
			byte[] sendbuff = new byte[ApexBrowser.DISCOVERY_TELE.Length];
			Marshal.Copy(data_p, sendbuff, 0, ApexBrowser.DISCOVERY_TELE.Length);//Copy the values to a managed object.
			try
			{
				udpSender.Send(sendbuff, ApexBrowser.DISCOVERY_TELE.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(data_p);
			}
		}
		finally
		{
			if (udpSender != null)
			{
				udpSender.Close();
				udpSender = null;
				Thread.Sleep(100);//Give it a moment to clean up, or we get socket errors on the next run.
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureApex));
		this.groupBox1 = new System.Windows.Forms.GroupBox();
		this.buttonCancel = new System.Windows.Forms.Button();
		this.buttonOK = new System.Windows.Forms.Button();
		this.label1 = new System.Windows.Forms.Label();
		this.Label13 = new System.Windows.Forms.Label();
		this.textBoxHttpIpAddress = new System.Windows.Forms.TextBox();
		this.label2 = new System.Windows.Forms.Label();
		this.textBoxSubnetMask = new System.Windows.Forms.TextBox();
		this.label3 = new System.Windows.Forms.Label();
		this.textBoxDefaultGateway = new System.Windows.Forms.TextBox();
		this.radioButtonAutomatic = new System.Windows.Forms.RadioButton();
		this.radioButtonManual = new System.Windows.Forms.RadioButton();
		this.groupBoxIpSettings = new System.Windows.Forms.GroupBox();
		this.panel1 = new System.Windows.Forms.Panel();
		this.label4 = new System.Windows.Forms.Label();
		this.textBoxHostName = new System.Windows.Forms.TextBox();
		this.groupBox3 = new System.Windows.Forms.GroupBox();
		this.groupBox4 = new System.Windows.Forms.GroupBox();
		this.checkBoxResetHttpPort = new System.Windows.Forms.CheckBox();
		this.groupBoxIpSettings.SuspendLayout();
		this.panel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// groupBox1
		// 
		resources.ApplyResources(this.groupBox1, "groupBox1");
		this.groupBox1.Name = "groupBox1";
		this.groupBox1.TabStop = false;
		// 
		// buttonCancel
		// 
		resources.ApplyResources(this.buttonCancel, "buttonCancel");
		this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.buttonCancel.Name = "buttonCancel";
		this.buttonCancel.UseVisualStyleBackColor = true;
		// 
		// buttonOK
		// 
		resources.ApplyResources(this.buttonOK, "buttonOK");
		this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.buttonOK.Name = "buttonOK";
		this.buttonOK.UseVisualStyleBackColor = true;
		this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
		// 
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// Label13
		// 
		resources.ApplyResources(this.Label13, "Label13");
		this.Label13.Name = "Label13";
		// 
		// textBoxHttpIpAddress
		// 
		resources.ApplyResources(this.textBoxHttpIpAddress, "textBoxHttpIpAddress");
		this.textBoxHttpIpAddress.Name = "textBoxHttpIpAddress";
		// 
		// label2
		// 
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		// 
		// textBoxSubnetMask
		// 
		resources.ApplyResources(this.textBoxSubnetMask, "textBoxSubnetMask");
		this.textBoxSubnetMask.Name = "textBoxSubnetMask";
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// textBoxDefaultGateway
		// 
		resources.ApplyResources(this.textBoxDefaultGateway, "textBoxDefaultGateway");
		this.textBoxDefaultGateway.Name = "textBoxDefaultGateway";
		// 
		// radioButtonAutomatic
		// 
		resources.ApplyResources(this.radioButtonAutomatic, "radioButtonAutomatic");
		this.radioButtonAutomatic.Name = "radioButtonAutomatic";
		this.radioButtonAutomatic.TabStop = true;
		this.radioButtonAutomatic.UseVisualStyleBackColor = true;
		this.radioButtonAutomatic.CheckedChanged += new System.EventHandler(this.radioButtonAutomatic_CheckedChanged);
		// 
		// radioButtonManual
		// 
		resources.ApplyResources(this.radioButtonManual, "radioButtonManual");
		this.radioButtonManual.Name = "radioButtonManual";
		this.radioButtonManual.TabStop = true;
		this.radioButtonManual.UseVisualStyleBackColor = true;
		this.radioButtonManual.CheckedChanged += new System.EventHandler(this.radioButtonManual_CheckedChanged);
		// 
		// groupBoxIpSettings
		// 
		resources.ApplyResources(this.groupBoxIpSettings, "groupBoxIpSettings");
		this.groupBoxIpSettings.Controls.Add(this.textBoxHttpIpAddress);
		this.groupBoxIpSettings.Controls.Add(this.Label13);
		this.groupBoxIpSettings.Controls.Add(this.label3);
		this.groupBoxIpSettings.Controls.Add(this.textBoxSubnetMask);
		this.groupBoxIpSettings.Controls.Add(this.textBoxDefaultGateway);
		this.groupBoxIpSettings.Controls.Add(this.label2);
		this.groupBoxIpSettings.Name = "groupBoxIpSettings";
		this.groupBoxIpSettings.TabStop = false;
		// 
		// panel1
		// 
		resources.ApplyResources(this.panel1, "panel1");
		this.panel1.Controls.Add(this.radioButtonManual);
		this.panel1.Controls.Add(this.radioButtonAutomatic);
		this.panel1.Name = "panel1";
		// 
		// label4
		// 
		resources.ApplyResources(this.label4, "label4");
		this.label4.Name = "label4";
		// 
		// textBoxHostName
		// 
		resources.ApplyResources(this.textBoxHostName, "textBoxHostName");
		this.textBoxHostName.Name = "textBoxHostName";
		// 
		// groupBox3
		// 
		resources.ApplyResources(this.groupBox3, "groupBox3");
		this.groupBox3.Name = "groupBox3";
		this.groupBox3.TabStop = false;
		// 
		// groupBox4
		// 
		resources.ApplyResources(this.groupBox4, "groupBox4");
		this.groupBox4.Name = "groupBox4";
		this.groupBox4.TabStop = false;
		// 
		// checkBoxResetHttpPort
		// 
		resources.ApplyResources(this.checkBoxResetHttpPort, "checkBoxResetHttpPort");
		this.checkBoxResetHttpPort.Name = "checkBoxResetHttpPort";
		this.checkBoxResetHttpPort.UseVisualStyleBackColor = true;
		// 
		// ConfigureApex
		// 
		this.AcceptButton = this.buttonOK;
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.buttonCancel;
		this.Controls.Add(this.checkBoxResetHttpPort);
		this.Controls.Add(this.groupBox4);
		this.Controls.Add(this.groupBox3);
		this.Controls.Add(this.textBoxHostName);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.panel1);
		this.Controls.Add(this.groupBoxIpSettings);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.groupBox1);
		this.Controls.Add(this.buttonCancel);
		this.Controls.Add(this.buttonOK);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "ConfigureApex";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.groupBoxIpSettings.ResumeLayout(false);
		this.groupBoxIpSettings.PerformLayout();
		this.panel1.ResumeLayout(false);
		this.panel1.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion

	/// <summary>
	/// These controls are created in InitializeComponent, and their text and layout come from the
	/// form's resources.
	/// </summary>
	private GroupBox groupBox1;
	private Button buttonCancel;
	private Button buttonOK;
	private Label label1;
	private Label Label13;
	private TextBox textBoxHttpIpAddress;
	private Label label2;
	private TextBox textBoxSubnetMask;
	private Label label3;
	private TextBox textBoxDefaultGateway;
	private RadioButton radioButtonAutomatic;
	private RadioButton radioButtonManual;
	private GroupBox groupBoxIpSettings;
	private Panel panel1;
	private Label label4;
	private TextBox textBoxHostName;
	private GroupBox groupBox3;
	private GroupBox groupBox4;
	private CheckBox checkBoxResetHttpPort;
}
}
