using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using SelriVia.Properties;
using Xunit;

namespace SelriVia.Tests
{
    /// <summary>
    /// Firmware update, erase and web page update through ApexController as the windows drive it,
    /// against the controller stand-in.
    /// </summary>
    [Collection("stand-in")]
    public class UploadTests
    {
        private readonly StandIn standIn;

        public UploadTests(StandIn standIn)
        {
            this.standIn = standIn;
            standIn.PointSettingsAtIt();
        }

        private static byte[] Image(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 % 251 + 1)).ToArray();
        }

        /// <summary>
        /// Writes image as a HEX file, with a www folder beside it holding the given files.
        /// </summary>
        private static string HexFileWithWebPages(byte[] image, params string[] webPages)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "firmware.hex");
            using (StreamWriter writer = new StreamWriter(path))
            {
                for (int address = 0; address < image.Length; address += 16)
                {
                    writer.Write(HexFile.Record(address, 0, image.Skip(address).Take(16).ToArray()));
                }

                writer.Write(HexFile.EndOfFile);
            }

            if (webPages.Length > 0)
            {
                Directory.CreateDirectory(Path.Combine(folder, "www"));
                foreach (string page in webPages)
                {
                    File.WriteAllText(Path.Combine(folder, "www", page), "<html>" + page + "</html>");
                }
            }

            return path;
        }

        /// <summary>
        /// The flash must hold the image, but for word 5, which makes the eight boot vector words
        /// add up to zero.
        /// </summary>
        private void AssertFlashHolds(byte[] image)
        {
            byte[] flash = File.ReadAllBytes(this.standIn.FlashPath);
            for (int i = 0; i < image.Length; i++)
            {
                if (i < 20 || i > 23)
                {
                    Assert.True(image[i] == flash[i], "flash byte " + i);
                }
            }

            uint sum = 0;
            for (int word = 0; word < 8; word++)
            {
                sum += BitConverter.ToUInt32(flash, word * 4);
            }

            Assert.Equal(0u, sum);
        }

        [Fact]
        public void UpdateFirmwareLogsInOverTelnetAndWritesTheHexFileIntoFlash()
        {
            byte[] image = Image(5000);
            List<string> log = new List<string>();
            using (ApexController controller = new ApexController())
            {
                controller.LoadedFileName = HexFileWithWebPages(image);
                controller.ExecuteAfterUpload = true;
                var result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(false), log);

                Assert.Null(result.Error);
                Assert.False(result.Cancelled);
            }

            Assert.Contains("Login successful", log);
            Assert.Contains("Starting Apex", log);
            this.AssertFlashHolds(image);
        }

        /// <summary>
        /// A unit in its boot loader (the Loader option, or found so by the search) skips the
        /// telnet step; with NoArp the manual ARP dialog comes first, and Verbose logs every step.
        /// Cancel in that dialog leaves no upload in progress, so the next one starts.
        /// </summary>
        [Fact]
        public void UpdateFirmwareOfAUnitInItsBootLoaderSkipsTelnetAndAsksForTheArpEntry()
        {
            byte[] image = Image(4100);
            List<string> log = new List<string>();
            List<string> dialogs = new List<string>();
            Utilities.ArpManagementEnabled = false;
            Timer answer = Forms.AnswerDialogs(DialogResult.Cancel, dialogs);
            try
            {
                using (ApexController controller = new ApexController())
                {
                    controller.LoadedFileName = HexFileWithWebPages(image);
                    controller.VerboseLogging = true;
                    Assert.Throws<InvalidOperationException>(() => controller.BeginFirmwareUpload(true));
                    answer.Dispose();
                    answer = Forms.AnswerDialogs(DialogResult.OK, dialogs);
                    var result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(true), log);

                    Assert.Null(result.Error);
                }
            }
            finally
            {
                answer.Dispose();
                Utilities.ArpManagementEnabled = true;
                Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "VerboseLogging", false);
            }

            Assert.Equal(new[] { "Manual Operation Required", "Manual Operation Required" }, dialogs);
            Assert.DoesNotContain("Login successful", log);
            Assert.Contains("Looking for: 'Synchronized<cr>'", log);
            this.AssertFlashHolds(image);
        }

        /// <summary>
        /// With ARP management on, a unit in its boot loader gets its ARP entry from the arp tool;
        /// here one whose listing is far larger than a pipe holds, with the controller's MAC on
        /// another network and the IP upload address taken, so the next address is used. The
        /// entry goes again with the controller.
        /// </summary>
        [Fact]
        public void UpdateFirmwareOfAUnitInItsBootLoaderCreatesItsArpEntry()
        {
            string table = FakeArp("? (10.1.1.5) at 0c:1d:12:e0:1f:10 [ether] on eth1\n? (127.0.0.2) at 00:00:00:00:00:02 [ether] on lo\n");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(table) + ":" + path);
            byte[] image = Image(64);
            List<string> log = new List<string>();
            try
            {
                using (ApexController controller = new ApexController())
                {
                    controller.LoadedFileName = HexFileWithWebPages(image);
                    var result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(true), log);

                    Assert.Null(result.Error);
                    Assert.Equal("127.0.0.3", controller.IPAddress);
                    Assert.Contains("(127.0.0.3) at c:1d:12:e0:1f:10", File.ReadAllText(table));

                    // A line that names the address without the HTTP address's network part.
                    controller.HttpIPAddress = "board.example";
                    controller.IPAddress = "127.0.0.2";
                    Assert.Equal("127.0.0.2", Utilities.FindHostArpIPEntry(controller));
                }

                Assert.DoesNotContain("127.0.0.3", File.ReadAllText(table));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            this.AssertFlashHolds(image);
        }

        /// <summary>
        /// Writes an arp command that lists 2000 other entries and then those of its table, which
        /// starts as entries and takes -s and -d; returns the table's path.
        /// </summary>
        private static string FakeArp(string entries)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string table = Path.Combine(folder, "table");
            File.WriteAllText(table, entries);
            File.WriteAllText(Path.Combine(folder, "arp"), "#!/bin/sh\ntable=\"$(dirname \"$0\")/table\"\ncase \"$1\" in\n"
                + "-a) seq 2000 | sed 's/.*/? (10.0.0.&) at 00:00:00:00:00:01 [ether] on eth9/'; cat \"$table\" ;;\n"
                + "-s) echo \"? ($2) at $3 [ether] PERM on lo\" >> \"$table\" ;;\n"
                + "-d) grep -v \"($2)\" \"$table\" > \"$table.new\"; mv \"$table.new\" \"$table\" ;;\nesac\n");
            Process.Start("chmod", "+x \"" + Path.Combine(folder, "arp") + "\"").WaitForExit();
            return table;
        }

        /// <summary>
        /// Erase in the extended window, with Selected sectors 2 to 3 saved, sets exactly those two
        /// sectors to FF.
        /// </summary>
        [Fact]
        public void EraseInTheExtendedWindowSetsTheSelectedSectorsToFF()
        {
            Utilities.SaveSetting("LPC2368_ISP", "Erase_Options", "StartingSector", 2);
            Utilities.SaveSetting("LPC2368_ISP", "Erase_Options", "EndSector", 3);
            byte[] before = File.ReadAllBytes(this.standIn.FlashPath);
            List<string> dialogs = new List<string>();
            using (Timer answer = Forms.AnswerDialogs(DialogResult.OK, dialogs))
            using (ApexController controller = new ApexController())
            using (ExtendedModeForm form = new ExtendedModeForm(controller))
            {
                form.Show();
                Forms.Field<Button>(form, "buttonErase").PerformClick();
            }

            byte[] flash = File.ReadAllBytes(this.standIn.FlashPath);
            Assert.Equal(new[] { Resources.OperationSuccessTitle }, dialogs);
            Assert.All(flash.Skip(8192).Take(8192), b => Assert.Equal(0xFF, b));
            Assert.True(flash.Take(8192).Concat(flash.Skip(16384)).SequenceEqual(before.Take(8192).Concat(before.Skip(16384))), "only sectors 2 and 3 change");
        }

        [Fact]
        public void UpdateWebPagesPutsEveryFileOfTheWwwFolderOnTheController()
        {
            List<string> log = new List<string>();
            using (ApexController controller = new ApexController())
            {
                controller.LoadedFileName = HexFileWithWebPages(Image(16), "index.htm", "setup.htm");
                var result = StandIn.Run(controller, controller.BeginWebsiteUpload, log);

                Assert.Null(result.Error);
            }

            Assert.Equal("<html>index.htm</html>", File.ReadAllText(Path.Combine(this.standIn.WwwPath, "index.htm")));
            Assert.Equal("<html>setup.htm</html>", File.ReadAllText(Path.Combine(this.standIn.WwwPath, "setup.htm")));
            Assert.Contains("setup.htm Success", log);
        }

        /// <summary>
        /// The first line of block 0's last group (lines 81 to 92) reaches the controller damaged;
        /// the controller answers RESEND, and the whole group goes again.
        /// </summary>
        [Fact]
        public void AGroupTheControllerAnswersWithResendIsSentAgainWhole()
        {
            byte[] image = Image(4100);
            string damaged = Utilities.UUEncode(80 * 45, 45, image);
            List<string> log = new List<string>();
            using (new LoaderRelay(datagram =>
            {
                if (damaged != null && Encoding.ASCII.GetString(datagram).StartsWith(damaged))
                {
                    damaged = null;
                    datagram[1] ^= 1;
                }

                return datagram;
            }))
            using (ApexController controller = new ApexController())
            {
                controller.LoadedFileName = HexFileWithWebPages(image);
                var result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(false), log);

                Assert.Null(result.Error);
            }

            Assert.Contains("Resending corrupted data, block: 3600", log);
            this.AssertFlashHolds(image);
        }

        /// <summary>
        /// The controller never hears a W command, so every try at block 0 fails: after the fifth
        /// the upload ends with an error, and the block is not reported sent.
        /// </summary>
        [Fact]
        public void ABlockThatFailsFiveTimesEndsTheUploadWithAnError()
        {
            List<string> log = new List<string>();
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TimeOut", "1000");
            using (new LoaderRelay(datagram => Encoding.ASCII.GetString(datagram).StartsWith("W ") ? null : datagram))
            using (ApexController controller = new ApexController())
            {
                controller.LoadedFileName = HexFileWithWebPages(Image(16));
                controller.ExecuteAfterUpload = false;
                var result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(false), log);
                controller.ExecuteAfterUpload = true;

                Assert.Equal("Cannot communicate with Apex", result.Error.Message);
            }

            Assert.DoesNotContain("Sent block: 0 of 0 successful.", log);
        }

        /// <summary>
        /// Relays the boot loader's datagrams between the program, on port 1067, and the stand-in;
        /// each one from the program goes through alter first, and a null from it is dropped.
        /// </summary>
        private sealed class LoaderRelay : IDisposable
        {
            private readonly UdpClient relay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1067));
            private readonly UdpClient loader = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            private IPEndPoint program;

            internal LoaderRelay(Func<byte[], byte[]> alter)
            {
                Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "DestinationPortNumber", 1067);
                this.loader.Connect(IPAddress.Loopback, 1066);
                Start(() => alter(this.relay.Receive(ref this.program)), datagram => this.loader.Send(datagram, datagram.Length));
                Start(() => { IPEndPoint from = null; return this.loader.Receive(ref from); }, datagram => this.relay.Send(datagram, datagram.Length, this.program));
            }

            private static void Start(Func<byte[]> receive, Action<byte[]> send)
            {
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            byte[] datagram = receive();
                            if (datagram != null)
                            {
                                send(datagram);
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (SocketException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                this.relay.Close();
                this.loader.Close();
            }
        }

        /// <summary>
        /// In the standard window, a firmware update after a web page update logs each line once.
        /// </summary>
        [Fact]
        public void AFirmwareUpdateAfterAWebPageUpdateLogsEachLineOnce()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            using (ApexController controller = new ApexController())
            using (StandardWindow window = new StandardWindow(controller))
            {
                controller.LoadedFileName = HexFileWithWebPages(Image(16), "index.htm");
                window.Show();
                StandardModeUserControl control = Forms.Field<StandardModeUserControl>(window, "standardModeUserControl1");
                foreach (string button in new[] { "buttonUploadWebPages", "buttonUploadFirmware" })
                {
                    Forms.Field<Button>(control, button).PerformClick();
                    for (DateTime end = DateTime.Now.AddSeconds(60); controller.UploadInProgress && DateTime.Now < end;)
                    {
                        Application.DoEvents();
                    }
                }

                string log = Forms.Field<TextBox>(control, "DeWin").Text;
                Assert.Single(log.Split('\n'), line => line.Trim() == Resources.UpdateComplete);
                Assert.Single(log.Split('\n'), line => line.Trim() == "Upload complete");
            }
        }

        [Fact]
        public void CancelStopsTheUploadBetweenSteps()
        {
            List<string> log = new List<string>();
            using (ApexController controller = new ApexController())
            {
                controller.LoadedFileName = HexFileWithWebPages(Image(16));
                var result = StandIn.Run(controller, () => { controller.BeginFirmwareUpload(false); controller.CancelUpload(); }, log);

                Assert.True(result.Cancelled);
            }

            Assert.DoesNotContain("Erasing flash memory", log);
        }

        [Fact]
        public void MistakesEndTheUploadWithTheirMessage()
        {
            List<string> log = new List<string>();
            using (ApexController controller = new ApexController())
            {
                // A HEX file with a bad checksum.
                string hex = HexFileWithWebPages(Image(16));
                File.WriteAllText(hex, ":10010000000102030405060708090A0B0C0D0E0F76\r\n" + HexFile.EndOfFile);
                controller.LoadedFileName = hex;
                var result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(false), log);
                Assert.Equal("Bad checksum", result.Error.Message);
                Assert.Contains("Firmware file is missing or corrupt", log);

                // No www folder beside the HEX file.
                controller.LoadedFileName = HexFileWithWebPages(Image(16));
                result = StandIn.Run(controller, controller.BeginWebsiteUpload, log);
                Assert.Equal(string.Format(Resources.FailedWWWFolderNotFound, Path.Combine(Path.GetDirectoryName(controller.LoadedFileName), "www")), result.Error.Message);

                // A wrong password.
                controller.HttpPassword = "wrong";
                try
                {
                    result = StandIn.Run(controller, () => controller.BeginFirmwareUpload(false), log);
                    Assert.Equal(Resources.BadUserOrPassword, result.Error.Message);
                }
                finally
                {
                    controller.HttpPassword = "1234";
                }
            }
        }

        [Fact]
        public void AnEmptyAddressUserNameOrPasswordDisablesBothUploadButtons()
        {
            using (ApexController controller = new ApexController())
            using (StandardModeUserControl control = new StandardModeUserControl())
            {
                control.ApexControllerInstance = controller;
                Button firmware = Forms.Field<Button>(control, "buttonUploadFirmware");
                Button webPages = Forms.Field<Button>(control, "buttonUploadWebPages");
                foreach (string name in new[] { "textBoxHttpIpAddress", "textBoxHttpUserName", "textBoxHttpPassword" })
                {
                    TextBox field = Forms.Field<TextBox>(control, name);
                    string value = field.Text;
                    field.Text = " ";
                    Assert.False(firmware.Enabled || webPages.Enabled, name);
                    field.Text = value;
                    Assert.True(firmware.Enabled && webPages.Enabled, name);
                }
            }
        }

        /// <summary>
        /// Linux answers a datagram to a closed port with ECONNREFUSED on the next receive, on a
        /// pool thread. The test host outlives an exception there, the program does not, so the
        /// connect runs in a process of its own and must end in ApexUploaderException.
        /// </summary>
        [Fact]
        public void ConnectingToAUdpPortWithNothingBehindItTimesOut()
        {
            Process connect = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelriVia.Tests.exe") + "\" connect 1")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            string output = connect.StandardOutput.ReadToEnd() + connect.StandardError.ReadToEnd();
            connect.WaitForExit();

            Assert.True(connect.ExitCode == 0, output);
            Assert.Contains(typeof(ApexUploaderException).Name, output);
        }
    }
}
