using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SelriVia.Tests
{
    /// <summary>
    /// Starts the controller stand-in from stubs/ on loopback, with a flash of zeros, and points
    /// the program's settings at it the way a user does: Apex address 127.0.0.1, the stand-in's
    /// HTTP port, and a 127.0.0.x IP upload address.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        internal const int HttpPort = 8081;

        private readonly Process process;

        public StandIn()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "selrivia-stand-in-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            File.WriteAllBytes(this.FlashPath, new byte[ApexController.MaxFlash]);

            // The tests run from tests/bin/<configuration>/net48; the stand-in is built beside them.
            string output = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            string configuration = Path.GetFileName(Path.GetDirectoryName(output));
            string standIn = Path.Combine(output, "../../../../stubs/bin", configuration, "net10.0/ControllerStandIn.dll");
            this.process = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" --http-port {1} --flash \"{2}\" --www \"{3}\"", Path.GetFullPath(standIn), HttpPort, this.FlashPath, this.WwwPath))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = this.Folder
            });
            string line = this.process.StandardOutput.ReadLine();
            Assert.True(line != null && line.Contains("running"), "the stand-in did not start: " + line);
            new Thread(this.KeepLog) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Points the settings at the stand-in; each test starts from here, since a test of its
        /// own may reset them.
        /// </summary>
        internal void PointSettingsAtIt()
        {
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "HttpIpAddress", "127.0.0.1");
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TcpIpPortNumber", HttpPort);
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "IpAddress", "127.0.0.2");
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "DestinationPortNumber", 1066);
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TelnetTimeOut", "300");
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "TimeOut", "2000");
            Utilities.SaveSetting("LPC2368_ISP", "Com_Settings", "BroadcastAddress", "127.0.0.1");
        }

        internal string Folder { get; private set; }

        internal string FlashPath
        {
            get { return Path.Combine(this.Folder, "flash.bin"); }
        }

        internal string WwwPath
        {
            get { return Path.Combine(this.Folder, "www"); }
        }

        /// <summary>
        /// Starts an upload as the window does and waits for UploadCompleted, gathering the log.
        /// The worker reports on its own thread, in order, so the wait here holds nothing up.
        /// </summary>
        internal static RunWorkerCompletedEventArgs Run(ApexController controller, Action start, List<string> log)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new ReportInline());
            ManualResetEvent done = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs result = null;
            controller.UploadFirmwareStatus += (sender, e) => { lock (log) { log.Add(e.Message); } };
            controller.UploadWebpageStatus += (sender, e) => { lock (log) { log.Add(e.FileName + " " + e.Status); } };
            controller.UploadCompleted += (sender, e) => { result = e; done.Set(); };
            start();
            Assert.True(done.WaitOne(120000), "the upload did not end");
            return result;
        }

        private sealed class ReportInline : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                callback(state);
            }
        }

        /// <summary>
        /// The stand-in's console goes to stand-in.log in its folder.
        /// </summary>
        private void KeepLog()
        {
            using (StreamWriter log = File.CreateText(Path.Combine(this.Folder, "stand-in.log")))
            {
                log.AutoFlush = true;
                for (string line; (line = this.process.StandardOutput.ReadLine()) != null;)
                {
                    log.WriteLine(line);
                }
            }
        }

        public void Dispose()
        {
            this.process.Kill();
            this.process.WaitForExit();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
