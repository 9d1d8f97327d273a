/*
 * Static helpers for five jobs: checking command-line options, reading and writing per-user
 * registry settings under a fixed HKEY_CURRENT_USER\Software path, parsing hex text and uuencoding
 * byte ranges, and mapping flash addresses to sectors for three layouts. The fifth job is managing
 * the host ARP table by running the arp tool. The ARP methods share one pattern: start arp with
 * redirected output, read all of it, wait for exit, then scan the text for the controller's IP
 * address or MAC address. CreateHostArpEntry chains the others: FindHostArpIPEntry, then
 * RemoveHostArpEntry, arp -s with ArpSetCommandLineArgs, and VerifyHostArpEntry. Progress text
 * goes through controller.OnUploadFirmwareStatusVerbose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using SelriVia.Properties;

namespace SelriVia
{
    internal static class Utilities
    {
        /// <summary>
        /// Returns false as soon as any argument after the program path in args[0] fails to match
        /// one of the five accepted options, ignoring case. With no arguments, or with repeats such
        /// as Verbose verbose, it returns true.
        /// </summary>
        public static bool CommandlineOptionValid()
        {
            List<string> options = new List<string>();
            options.Add("Enhanced");
            options.Add("NoArp");
            options.Add("Verbose");
            options.Add("ResetAll");
            options.Add("Loader");

            string []args = System.Environment.GetCommandLineArgs();
            for (int parameterNum = 1; parameterNum < args.Length; parameterNum++)
            {
                // Find returns null when no option matches, which is how an unknown argument is
                // detected; the delegate reads parameterNum while Find runs, so it always sees the
                // current index.
                string arg = options.Find(delegate(string match) { return args[parameterNum].Equals(match, StringComparison.OrdinalIgnoreCase); });
                if (arg == null)
                {
                    return false; 
                }
            }

            return true; 
        }

        /// <summary>
        /// Starts at index 1 so the program path in args[0] is never compared; the first exact
        /// match, ignoring case, returns true.
        /// </summary>
        public static bool CommandlineOptionExists(string option)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            for (int parameterNum = 1; parameterNum < args.Length; parameterNum++)
            {
                if(string.Equals(args[parameterNum], option, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Resets the registry keys and Application Settings.
        /// </summary>
        /// <param name="applicationName"></param>
        internal static void ResetSettings(String applicationName)
        {
            // With section null, FormRegKey returns the application's own key, so every section
            // beneath it is deleted. An empty applicationName yields the base path and deletes the
            // settings of every application stored there.
            string keyPath = FormRegKey(applicationName, null);

            // An absent key means nothing was saved, so there is nothing to reset.
            Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
        }
        
        /// <summary>
        /// Get a registry key value to use as a setting for this application.
        /// </summary>
        /// <param name="applicationName"> Prefix to use as application name on the registry path</param>
        /// <param name="section"> group of settings </param>
        /// <param name="key"> setting to save </param>
        /// <param name="defaultValue"> setting value </param>
        internal static object GetSetting(String applicationName, String section, String key, object defaultValue)
        {
            // All four arguments are required; an empty string counts as missing and raises
            // ArgumentNullException naming the parameter.
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new System.ArgumentNullException("applicationName");
            }
            if (string.IsNullOrEmpty(section))
            {
                throw new System.ArgumentNullException("section");
            }
            if (string.IsNullOrEmpty(key))
            {
                throw new System.ArgumentNullException("key");
            }
            if (defaultValue == null)
            {
                throw new System.ArgumentNullException("defaultValue");
            }

            string keyPath = FormRegKey(applicationName, section);

            RegistryKey settingsKey = null;

            try
            {
                // The one-argument OpenSubKey opens the key read-only and returns null when the
                // section does not exist, which falls back to defaultValue.
                settingsKey = Registry.CurrentUser.OpenSubKey(keyPath);
                if (settingsKey == null)
                {
                    return defaultValue;
                }

                // GetValue also returns defaultValue when the section holds no value of that name,
                // so a missing section and a missing value behave alike.
                return settingsKey.GetValue(key, defaultValue);
            }
            finally
            {
                // settingsKey is null only when the section was missing, so every opened key is
                // closed here, also when GetValue throws.
                if (settingsKey != null)
                {
                    settingsKey.Close();
                }
            }
        }

        /// <summary>
        /// returns the subkey path for the given section
        /// </summary>
        /// <param name="applicationName"> Prefix to use as application name on the registry path </param>
        /// <param name="section"> group of settings </param>
        private static string FormRegKey(String applicationName, String section)
        {
            // Builds one of three depths below the fixed base path: the base alone when
            // applicationName is empty, the base plus applicationName when section is empty, else
            // the base plus both. For example, applicationName App and section Main give the base
            // path followed by \App\Main.
            if (string.IsNullOrEmpty(applicationName))
            {
                return "Software\\AlsaNor\\Apex";
            }
            
            if (string.IsNullOrEmpty(section))
            {
                return "Software\\AlsaNor\\Apex\\" + applicationName;
            }

            return "Software\\AlsaNor\\Apex\\" + applicationName + "\\" + section ;
        }

        /// <summary>
        /// Save a registry key value to use as a setting for this application.
        /// </summary>
        /// <param name="applicationName"> Prefix to use as application name on the registry path </param>
        /// <param name="section"> group of settings </param>
        /// <param name="key"> setting to save </param>
        /// <param name="value"> setting value </param>
        internal static void SaveSetting(String applicationName, String section, String key, Object value)
        {
            
            // Unlike GetSetting, a null or empty argument raises ArgumentException with the same
            // fixed message for all three, and value itself is not checked here.
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new System.ArgumentException("PathNullOrEmpty");
            }

            if (string.IsNullOrEmpty(section))
            {
                throw new System.ArgumentException("PathNullOrEmpty");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new System.ArgumentException("PathNullOrEmpty");
            }

            string keyPath = FormRegKey(applicationName, section);

            // CreateSubKey opens the section for writing and creates any missing keys along the
            // path, so a first save needs no setup.
            RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(keyPath);
            if (settingsKey == null)
            {
                throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Resource Key Not Created: {0}", keyPath));
            }

            try
            {
                 // SetValue picks the registry value kind from the object's type and overwrites
                 // any earlier value of that name; Close in finally runs even when it throws.
                 settingsKey.SetValue(key, value);
            }
            finally
            {
                settingsKey.Close();
            }
        }

        /// <summary>
        /// Parses value as base-16 text through a 64-bit parse and narrows it to a byte, so FF
        /// gives 255; text that is not hexadecimal makes Convert.ToInt64 throw FormatException.
        /// </summary>
        internal static byte CByte(string value)
        {
            return (byte)Convert.ToInt64(value, 16);
        }

        /// <summary>
        /// Same base-16 parse as CByte, narrowed to 16 bits; for example 7FFF gives 32767.
        /// </summary>
        internal static short CShort(string value)
        {
            return (short)Convert.ToInt64(value, 16);
        }

        /// <summary>
        /// Same base-16 parse narrowed to 32 bits; for example 100 gives 256.
        /// </summary>
        internal static int CInt(string value)
        {
            return (int)Convert.ToInt64(value, 16);
        }
        
        /// <summary>
        /// Encodes length bytes of buffer, starting at start, as one uuencoded line: a count
        /// character (length + 0x20), then four characters per group of three bytes, each holding
        /// six bits plus 0x20. For example, the bytes 0x43 0x61 0x74 give the count 0x23 and the
        /// characters 0x30, 0x56, 0x25 and 0x54, so the line is #0V%T.
        /// </summary>
        internal static string UUEncode(int start, byte length, byte[] buffer)
        {
            byte count;

            // A zero length is written as 0x60 rather than a space; the loop then runs no times,
            // so the result is that single count character.
            if (length == 0)
            {
                count = 0x60;
            }
            else
            {
                count = (byte)(length + 0x20);
            }

            string line = ((char)count).ToString();
            // Steps three bytes at a time. A final group with fewer than three bytes left reads
            // zeros for the missing ones, so every started group yields four characters; length 4,
            // for example, gives eight characters after the count.
            for (int i = start; i <= start + length - 1; i = i + 3)
            {
                byte first;
                if (i < start + length)
                {
                    first = buffer[i];
                }
                else
                {
                    first = 0;
                }

                byte second;
                if (i+1 < start + length)
                {
                    second = buffer[i+1];
                }
                else
                {
                    second = 0x00;
                }

                byte third;
                if (i+2 < start + length)
                {
                    third = buffer[i+2];
                }
                else
                {
                    third = 0x00;
                }

                // A six-bit value of zero would come out as a space (0x20); each of the four
                // characters maps it to 0x60 instead, the same substitution used for a zero count.
                byte character4 = (byte)((third & 0x3F) + 0x20);
                if (character4 == 0x20)
                {
                    character4 = 0x60;
                }

                // character3 joins the top two bits of third (divided by 0x40) with the low four
                // bits of second (times 4); together the four characters split the 24 bits in
                // order, starting from the high bits of first.
                byte character3 = (byte)((third & 0xC0) / 0x40 + (second & 15) * 4 + 0x20);
                if (character3 == 0x20)
                {
                    character3 = 0x60;
                }

                // character2 joins the top four bits of second with the low two bits of first.
                byte character2 = (byte)((second & 240) / 0x10 + (first & 3) * 0x10 + 0x20);
                if (character2 == 0x20)
                {
                    character2 = 0x60;
                }

                // character1 is the top six bits of first.
                byte character1 = (byte)((first & 0xFC) / 4 + 0x20);
                if (character1 == 0x20)
                {
                    character1 = 0x60;
                }

                line = line + (char)character1 + (char)character2 + (char)character3 + (char)character4;
            }

            return line;
        }

        /// <summary>
        /// Maps a byte address to its sector index in one of three layouts, selected by
        /// sectorModel. An address outside that layout's ranges, or an unknown model, throws
        /// ArgumentException. Model 0 uses 8 KB sectors throughout and checks no upper bound.
        /// </summary>
        internal static byte SectorNumber(int address, int sectorModel)
        {
            if (sectorModel == 0)
            {
                return (byte)(address / 8192);
            }

            // Model 1 has eight 8 KB sectors (0-7) up to 64 KB, two 64 KB sectors (8-9) up to 192
            // KB, then 8 KB sectors from index 10 up to 256 KB; address 196608 is the first byte
            // of sector 10.
            if (sectorModel == 1)
            {
                if (address >= 0 && address < 65536)
                {
                    return (byte)(address / 8192);
                }

                if (address >= 65536 && address < 196608)
                {
                    return (byte)((address - 65536) / 65536 + 8);
                }

                if (address >= 196608 && address < 262144)
                {
                    return (byte)((address - 196608) / 8192 + 10);
                }
            }

            // Model 2 has eight 4 KB sectors (0-7) up to 32 KB, fourteen 32 KB sectors (8-21) up
            // to 480 KB, then 4 KB sectors from index 22 up to ApexController.MaxFlash. Address
            // 100000 gives (100000 - 32768) / 32768 + 8 = 10.
            if (sectorModel == 2)
            {
                if (address >= 0 && address < 32768)
                {
                    return (byte)(address / 4096);
                }
                if (address >= 32768 && address < 491520)
                {
                    return (byte)((address - 32768) / 32768 + 8);
                }
                if (address >= 491520 && address < ApexController.MaxFlash)
                {
                    return (byte)((address - 491520) / 4096 + 22);
                }
            }
            throw new System.ArgumentException("Address");
        }

        /// <summary>
        /// Reverse of SectorNumber: returns the first byte address of a sector in the same layouts,
        /// and throws ArgumentException for a sector outside them or an unknown model.
        /// </summary>
        internal static int StartOfSector(byte sector, int sectorModel)
        {
            if (sectorModel == 0)
            {
                return sector * 8192;
            }
            if (sectorModel == 1)
            {
                if (sector >= 0 && sector < 8)
                {
                    return sector * 8192;
                }
                if (sector >= 8 && sector < 10)
                {
                    return (sector - 8) * 65536 + 65536;
                }
                if (sector >= 10 && sector < 17)
                {
                    return (sector - 10) * 8192 + 196608;
                }
            }
            if (sectorModel == 2)
            {
                if (sector >= 0 && sector < 8)
                {
                    return sector * 4096;
                }
                if (sector >= 8 && sector < 22)
                {
                    // Sector 10 gives (10 - 8) * 32768 + 32768 = 98304, the start of the block
                    // that holds address 100000 in the SectorNumber example.
                    return (sector - 8) * 32768 + 32768;
                }
                if (sector >= 22 && sector < 27)
                {
                    return (sector - 22) * 4096 + 491520;
                }
            }
            throw new System.ArgumentException("Address");
        }

        /// <summary>
        /// Returns the last byte address of a sector, the one before the next sector starts. Uses
        /// the same sector ranges as StartOfSector and throws ArgumentException outside them.
        /// </summary>
        internal static int EndOfSector(byte sector, int sectorModel)
        {
            if (sectorModel == 0)
            {
                return (sector + 1) * 8192 - 1;
            }
            if (sectorModel == 1)
            {
                if (sector >= 0 && sector < 8)
                {
                    return (sector + 1) * 8192 - 1;
                }
                if (sector >= 8 && sector < 10)
                {
                    // (sector - 7) is the next sector's offset, so sector 8 ends at 65536 + 65536
                    // - 1 = 131071, one byte before sector 9 starts at 131072.
                    return (sector - 7) * 65536 + 65536 - 1;
                }
                if (sector >= 10 && sector < 17)
                {
                    return (sector - 9) * 8192 + 196608 - 1;
                }
            }
            if (sectorModel == 2)
            {
                if (sector >= 0 && sector < 8)
                {
                    return (sector + 1) * 4096 - 1;
                }
                if (sector >= 8 && sector < 22)
                {
                    // Sector 10 ends at 3 * 32768 + 32768 - 1 = 131071, so the block holding
                    // address 100000 spans 98304 to 131071.
                    return (sector - 7) * 32768 + 32768 - 1;
                }
                if (sector >= 22 && sector < 27)
                {
                    return (sector - 21) * 4096 + 491520 - 1;
                }
            }
            throw new System.ArgumentException("Address");
        }

        /// <summary>
        /// Backing value for the setter; it starts true, so ARP management is on unless turned off.
        /// </summary>
        private static bool arpManagementEnabled=true;
        internal static bool ArpManagementEnabled
        {
            // A NoArp argument anywhere on the command line, including args[0] and ignoring case,
            // makes the getter return false whatever the setter stored.
            get
            {
                foreach (string arg in System.Environment.GetCommandLineArgs())
                {
                    if (String.Equals(arg, "NoArp", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return false;
                    }
                }
                return arpManagementEnabled;
            }
            set
            {
                Utilities.arpManagementEnabled = value;
            }
        }

        private static string SanitizeArpArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder sanitized = new StringBuilder(value.Length);
            foreach (char character in value)
            {
                if (Char.IsLetterOrDigit(character) || character == '.' || character == ':' || character == '-' || character == '%')
                {
                    sanitized.Append(character);
                }
            }
            return sanitized.ToString().TrimStart('-');
        }

        /// <summary>
        /// Builds the arguments for arp -s from controller.IPAddress and controller.MacAddress. On
        /// platforms other than Unix and macOS it adds a local interface address that shares the
        /// ControllerIPAddress subnet. Throws ArgumentNullException for a null controller, and
        /// ApexUploaderException when ControllerIPAddress is empty.
        /// </summary>
        internal static string ArpSetCommandLineArgs(ApexController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            if (string.IsNullOrEmpty(controller.ControllerIPAddress) == true)
            {
                throw new ApexUploaderException(Resources.BadHostnameOrIPAddress);
            }

            // Stays null on Unix and macOS, which therefore always get the two-argument form.
            string localAddress = null;

            // if its Unix, then we don't need to specify an interface
            if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix)
            {
                // pick out the network part of the controller's IP address
                // so a Apex controller address of 192.168.0.200 would yield 192.168.0.
                string subnet = controller.ControllerIPAddress.Substring(0, controller.ControllerIPAddress.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);

                // find an IP address on the host that matches the subnet of the controller
                // so, a controller at 192.168.0.1 would yield 192.168.0.104

                IPHostEntry myself = System.Net.Dns.GetHostEntry(String.Empty);

                // The first IPv4 address whose text contains the subnet prefix is used. A
                // ControllerIPAddress with no dot gives an empty prefix, which matches the first
                // IPv4 address. No match leaves localAddress null, so the two-argument form is
                // used.
                foreach (IPAddress address in myself.AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork && address.ToString().IndexOf(subnet) >= 0)
                    {
                        localAddress = address.ToString();
                        break;
                    }
                }
                controller.HttpIPAddress = controller.HttpIPAddress; // hack for the property to find the local interface
            }

            if (string.IsNullOrEmpty(localAddress) == true)
            {
                return string.Format(CultureInfo.InvariantCulture, "-s {0} {1}", SanitizeArpArgument(controller.IPAddress), SanitizeArpArgument(controller.MacAddress));
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "-s {0} {1} {2}", SanitizeArpArgument(controller.IPAddress), SanitizeArpArgument(controller.MacAddress), SanitizeArpArgument(localAddress));
            }
        }

        /// <summary>
        /// Returns the address, within the HttpIPAddress subnet, from the first arp -a line holding
        /// the controller's MAC as stored. Returns empty when no line does. The matching line must
        /// contain that subnet; the address ends at the next space or the end of the line.
        /// </summary>
        internal static string FindHostArpMacEntry(ApexController controller)
        {
            // The process is disposed in finally on every path, including the return from inside
            // the loop.
            Process arpProcess = new Process();
            try
            {
                arpProcess.StartInfo.FileName = "arp";
                if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Version.Major >= 6)
                {
                    // Windows Vista and later require us to Elevate the application to use the ARP command. So we'll use the most verbose version.
                    arpProcess.StartInfo.Arguments = "-a -v";
                }
                else
                {
                    arpProcess.StartInfo.Arguments = "-a";
                }
                arpProcess.StartInfo.UseShellExecute = false;
                arpProcess.StartInfo.RedirectStandardOutput = true;
                arpProcess.StartInfo.RedirectStandardError = true;
                arpProcess.StartInfo.CreateNoWindow = true;

                arpProcess.Start();
                arpProcess.StartInfo.RedirectStandardError = true;
                // The output is read before the wait, so a listing larger than the pipe cannot
                // keep arp from exiting. Both CR and LF act as separators and empty entries are
                // dropped, so CRLF and LF output split the same way.
                string[] output = arpProcess.StandardOutput.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                arpProcess.WaitForExit();

                controller.HttpIPAddress = controller.HttpIPAddress; // hack for the property to search for the correct IP address
                string subnet = controller.HttpIPAddress.Substring(0, controller.HttpIPAddress.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
                foreach (string line in output)
                {
                    if (line.IndexOf(controller.MacAddress, StringComparison.OrdinalIgnoreCase) >= 0 && line.IndexOf(subnet) >= 0)
                    {
                        // Starting at the first occurrence of the prefix drops anything before the
                        // address, such as the opening parenthesis on a Linux line; splitting on a
                        // space ends the address there.
                        string ipAddressPart = line.Substring(line.IndexOf(subnet));
                        string ipAddress = ipAddressPart.Split(' ')[0];


                        for (int i = 1; i < ipAddress.Length; i++)
                        {
                            if (Char.IsNumber(ipAddress[ipAddress.Length - i]))
                            {
                                ipAddress = ipAddress.Substring(0, ipAddress.Length - (i - 1));
                                break;
                            }
                        }
                        return ipAddress;
                    }
                }
            }
            finally
            {
                if (arpProcess != null)
                {
                    arpProcess.Dispose();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the address text from the first arp -a line containing controller.IPAddress, or
        /// empty when no line has it. CreateHostArpEntry reads a non-empty result as meaning the
        /// address is already in the table.
        /// </summary>
        internal static string FindHostArpIPEntry(ApexController controller)
        {
            string notFoundIP = controller.IPAddress;

            Process arpProcess = new Process();
            try
            {
                arpProcess.StartInfo.FileName = "arp";
                if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Version.Major >= 6)
                {
                    // Windows Vista and later require us to Elevate the application to use the ARP command. So we'll use the most verbose version.
                    arpProcess.StartInfo.Arguments = "-a -v";
                }
                else
                {
                    arpProcess.StartInfo.Arguments = "-a";
                }
                arpProcess.StartInfo.UseShellExecute = false;
                arpProcess.StartInfo.RedirectStandardOutput = true;
                arpProcess.StartInfo.RedirectStandardError = true;
                arpProcess.StartInfo.CreateNoWindow = true;

                arpProcess.Start();
                arpProcess.StartInfo.RedirectStandardError = true;
                string[] output = arpProcess.StandardOutput.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                arpProcess.WaitForExit();

                controller.HttpIPAddress = controller.HttpIPAddress; // hack for the property to search for the correct IP address
                // Same prefix as in FindHostArpMacEntry, taken from HttpIPAddress; here it only
                // decides where the address text starts.
                string subnet = controller.HttpIPAddress.Substring(0, controller.HttpIPAddress.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
                foreach (string line in output)
                {
                    if (line.IndexOf(notFoundIP, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // A line without the subnet still names the address, where it stands.
                        string ipAddressPart = line.Substring(line.IndexOf(subnet) >= 0 ? line.IndexOf(subnet) : line.IndexOf(notFoundIP, StringComparison.OrdinalIgnoreCase));
                        string ipAddress = ipAddressPart.Split(' ')[0];


                        for (int i = 1; i < ipAddress.Length; i++)
                        {
                            if (Char.IsNumber(ipAddress[ipAddress.Length - i]))
                            {
                                ipAddress = ipAddress.Substring(0, ipAddress.Length - (i - 1));
                                break;
                            }
                        }
                        return ipAddress;
                    }
                }
            }
            finally
            {
                if (arpProcess != null)
                {
                    arpProcess.Dispose();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Makes the host ARP table map controller.IPAddress to controller.MacAddress. It first
        /// moves off an address already listed, then makes up to three attempts, each removing old
        /// entries for the MAC, adding the static entry and verifying it.
        /// </summary>
        internal static void CreateHostArpEntry(ApexController controller)
        {
            // Each pass that finds the address saves the next-higher address to the IpAddress
            // setting. The next pass checks controller.IPAddress again, so the loop moves on only
            // once that property returns an address absent from the table.
            while (!String.IsNullOrEmpty(FindHostArpIPEntry(controller)))
            {
                IPAddress bootLoaderAddress = IPAddress.Parse(controller.IPAddress);

                // make absolute sure we don't roll over into the next byte
                if (bootLoaderAddress.GetAddressBytes()[3] + 1 > 254)
                {
                    throw new ArgumentException("There was an error creating a shadow IP for the Apex boot loader");
                }
                // bump IP address by one and try again
                string address = String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", bootLoaderAddress.GetAddressBytes()[0], bootLoaderAddress.GetAddressBytes()[1], bootLoaderAddress.GetAddressBytes()[2], bootLoaderAddress.GetAddressBytes()[3] + 1);
                SaveSetting("LPC2368_ISP", "Com_Settings", "IpAddress", address);
            }

            for (int i = 0; i < 3; i++)
            {
                // Each attempt first deletes every listed entry carrying the controller's MAC,
                // then adds the new one.
                RemoveHostArpEntry(controller);

                Process arpProcess = new Process();
                try
                {
                    arpProcess.StartInfo.FileName = "arp";
                    arpProcess.StartInfo.Arguments = Utilities.ArpSetCommandLineArgs(controller);
                    arpProcess.StartInfo.UseShellExecute = false;
                    arpProcess.StartInfo.RedirectStandardOutput = true;
                    arpProcess.StartInfo.RedirectStandardError = true;
                    arpProcess.StartInfo.CreateNoWindow = true;
                    controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Creating ARP entry using command line: arp {0}", arpProcess.StartInfo.Arguments)));
                    arpProcess.Start();
                    arpProcess.StartInfo.RedirectStandardError = true;
                    // Only the exit is awaited and arp's output is not read; success is judged by
                    // VerifyHostArpEntry listing the table again.
                    arpProcess.WaitForExit();
                }
                finally
                {
                    if (arpProcess != null)
                    {
                        arpProcess.Dispose();
                    }
                }
                // Success sets ArpCreatedByApplication and returns; after three failed checks,
                // MissingArpEntryException is thrown.
                if (Utilities.VerifyHostArpEntry(controller))
                {
                    controller.ArpCreatedByApplication = true;
                    return;
                }
            }

            throw new MissingArpEntryException("Failed creating ARP table entry");
        }

        /// <summary>
        /// Runs arp -a and returns true when the listing contains controller.IPAddress and also the
        /// MAC in one of two forms. Each is searched for independently across the whole output,
        /// ignoring case. Every step is reported through OnUploadFirmwareStatusVerbose.
        /// </summary>
        internal static bool VerifyHostArpEntry(ApexController controller)
        {
            Process arpProcess = new Process();
            try
            {
                arpProcess.StartInfo.FileName = "arp";
                if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Version.Major >= 6)
                {
                    // Windows Vista and later require us to Elevate the application to use the ARP command. So we'll use the most verbose version.
                    arpProcess.StartInfo.Arguments = "-a -v";
                }
                else
                {
                    arpProcess.StartInfo.Arguments = "-a";
                }

                controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Platform: {0}", Environment.OSVersion.Platform.ToString())));
                controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, "Verifying ARP entry using command line: arp {0}", arpProcess.StartInfo.Arguments)));
                arpProcess.StartInfo.UseShellExecute = false;
                arpProcess.StartInfo.RedirectStandardOutput = true;
                arpProcess.StartInfo.RedirectStandardError = true;
                arpProcess.StartInfo.CreateNoWindow = true;

                arpProcess.Start();
                arpProcess.StartInfo.RedirectStandardError = true;
                // Kept as one string, unlike the other listings, since only containment is tested.
                string results = arpProcess.StandardOutput.ReadToEnd();
                arpProcess.WaitForExit();
                controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, Properties.Resources.VerifyArpPresentController, controller.IPAddress, controller.MacAddress)));
                controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, Properties.Resources.VerifyArpPresent, results)));
                // works for Windows
                if (results.IndexOf(controller.IPAddress, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (results.IndexOf(controller.MacAddress, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                    // works for Linux. Convert the MAC address back to the BSD way of representing it with ':' except the leading zero.
                    if (results.IndexOf(controller.MacAddress.Substring(1).Replace('-', ':'), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                if (arpProcess != null)
                {
                    arpProcess.Dispose();
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes every ARP entry whose listing line carries the controller's MAC in either form,
        /// running one arp -d per matching line; a null controller does nothing.
        /// </summary>
        internal static void RemoveHostArpEntry(ApexController controller)
        {
            if (controller == null)
            {
                return;
            }

            Process arpProcess = new Process();
            try
            {
                arpProcess.StartInfo.FileName = "arp";
                if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Version.Major >= 6)
                {
                    // Windows Vista and later require us to Elevate the application to use the ARP command. So we'll use the most verbose version.
                    arpProcess.StartInfo.Arguments = "-a -v";
                }
                else
                {
                    arpProcess.StartInfo.Arguments = "-a";
                }
                arpProcess.StartInfo.UseShellExecute = false;
                arpProcess.StartInfo.RedirectStandardOutput = true;
                arpProcess.StartInfo.RedirectStandardError = true;
                arpProcess.StartInfo.CreateNoWindow = true;

                arpProcess.Start();
                arpProcess.StartInfo.RedirectStandardError = true;
                string[] results = arpProcess.StandardOutput.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                arpProcess.WaitForExit();

                foreach (string line in results)
                {
                    controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, Properties.Resources.RemoveArpEntryTest, line)));
                    // works for Windows
                    if (line.IndexOf(controller.MacAddress, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // A Windows line starts with the address; a Linux line ("? (address) at
                        // MAC ...") holds it in parentheses as its second word.
                        string[] values = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        RemoveHostArpEntry(line.Contains("(") ? values[1] : values[0], controller);
                    }
                    // works for Linux. Convert the MAC address back to the BSD way of representing it with ':' except the leading zero.
                    else if (line.IndexOf(controller.MacAddress.Substring(1).Replace('-', ':'), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Reached only when the dash form did not match, so one line triggers at
                        // most one delete.
                        string[] values = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        RemoveHostArpEntry(line.Contains("(") ? values[1] : values[0], controller);
                    }
                }
            }
            finally
            {
                if (arpProcess != null)
                {
                    arpProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs arp -d for one sanitized address and waits for it to exit. The command line is
        /// reported through controller, which must be non-null. arp's output and exit code are not
        /// checked here; CreateHostArpEntry relies on VerifyHostArpEntry afterwards.
        /// </summary>
        internal static void RemoveHostArpEntry(String address, ApexController controller)
        {
            string commandLineArg = String.Format(CultureInfo.InvariantCulture, "-d {0}", SanitizeArpArgument(address));


            Process arpProcess = new Process();
            arpProcess.StartInfo.FileName = "arp";
            arpProcess.StartInfo.Arguments = commandLineArg;
            arpProcess.StartInfo.UseShellExecute = false;
            arpProcess.StartInfo.RedirectStandardOutput = true;
            arpProcess.StartInfo.RedirectStandardError = true;
            arpProcess.StartInfo.CreateNoWindow = true;
            controller.OnUploadFirmwareStatusVerbose(new FirmwareStatusEventArgs(String.Format(CultureInfo.InvariantCulture, Properties.Resources.RemoveArpCommandLine, commandLineArg)));
            arpProcess.Start();
            arpProcess.WaitForExit();
            arpProcess.Dispose();
        }
    }
}
