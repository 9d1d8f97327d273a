using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SelriVia.Tests
{
    /// <summary>
    /// The search dialog's discovery and the configure dialog's telegram, against the stand-in.
    /// </summary>
    [Collection("stand-in")]
    public class SearchTests
    {
        public SearchTests(StandIn standIn)
        {
            standIn.PointSettingsAtIt();
        }

        [Fact]
        public void SearchFindsTheControllerWithItsAddressPortAndMode()
        {
            // The console's update command puts the unit in its boot loader.
            using (TcpClient telnet = new TcpClient("127.0.0.1", 23))
            {
                byte[] login = Encoding.ASCII.GetBytes("admin\r\n1234\r\nupdate\r\n");
                telnet.GetStream().Write(login, 0, login.Length);
                // Drains the console until it closes the connection, before discovery begins.
                while (telnet.GetStream().Read(new byte[256], 0, 256) > 0)
                {
                }
            }

            // Assert.Single fails unless exactly one unit answers the discovery.
            ApexBrowser.DISCOVERY_TELE unit = Assert.Single(ApexBrowser.Discover(1000));

            Assert.Equal("127.0.0.1", new IPAddress(unit.LastKnownIpAddress).ToString());
            Assert.Equal(StandIn.HttpPort, unit.HttpPort);
            Assert.NotEqual(ApexExecutionMode.Default, unit.CurrentExecutionMode);
        }

        [Fact]
        public void ConfigureSendsTheNewHostnameWhichTheNextSearchShows()
        {
            ApexBrowser.DISCOVERY_TELE unit = Assert.Single(ApexBrowser.Discover(1000));
            // A tick-count suffix makes the name likely to differ from one an earlier run left.
            string hostname = "Renamed" + Environment.TickCount % 1000;
            WindowsFormsSynchronizationContext.AutoInstall = false;
            List<string> dialogs = new List<string>();
            using (ConfigureApex configure = new ConfigureApex(unit))
            using (Forms.AnswerDialogs(DialogResult.Yes, dialogs))
            {
                Forms.Field<TextBox>(configure, "textBoxHostName").Text = hostname;
                // Calls the OK handler directly, without showing the dialog; the timer answers Yes
                // to the modal dialog it raises.
                typeof(ConfigureApex).GetMethod("buttonOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(configure, new object[] { null, EventArgs.Empty });
            }

            // Exactly one modal dialog must have appeared and been answered.
            Assert.Single(dialogs);
            ApexBrowser.DISCOVERY_TELE configured = Assert.Single(ApexBrowser.Discover(1000));
            Assert.Equal(hostname, configured.Hostname);
            Assert.Equal(unit.HttpPort, configured.HttpPort);
        }
    }
}
