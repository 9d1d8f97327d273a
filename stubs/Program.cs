// Stand-in for the controller board, which is a device and is not rebuilt here. It serves, on this
// machine's loopback addresses, what SelriVia talks to: the telnet console (TCP 23), the boot
// loader (UDP), the web server's PUT upload and the discovery telegrams (UDP 9806). Every answer
// is worked out from what it received and what it holds; its flash is kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ControllerStandIn
{
    internal static class Program
    {
        const int FlashSize = 516096;
        const int RamBase = 0x40000000;
        const int RamSize = 131072;

        static readonly Dictionary<string, string> Options = new Dictionary<string, string>
        {
            ["user"] = "admin", ["password"] = "1234", ["version"] = "25", ["loader-port"] = "1066",
            ["http-port"] = "80", ["flash"] = "flash.bin", ["www"] = "www", ["hostname"] = "StandIn",
            ["address"] = "127.0.0.1",
        };

        static readonly object Board = new object();
        static byte[] flash = new byte[FlashSize];
        static readonly byte[] ram = new byte[RamSize];
        static readonly bool[] prepared = new bool[28];
        static bool inBootLoader;
        static bool unlocked;

        // Discovery values; a configuration telegram changes them.
        static readonly uint exchangeIdentifier = (uint)new Random().Next();
        static string hostname;
        static int httpPort;
        static byte dhcpMode;
        static byte[] address, mask = { 255, 0, 0, 0 }, gateway = new byte[4];

        static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                Options[args[i].TrimStart('-')] = args[i + 1];
            }

            hostname = Options["hostname"];
            httpPort = int.Parse(Options["http-port"]);
            address = IPAddress.Parse(Options["address"]).GetAddressBytes();
            if (File.Exists(Options["flash"]))
            {
                flash = File.ReadAllBytes(Options["flash"]);
            }
            else
            {
                Array.Fill(flash, (byte)0xFF);
                File.WriteAllBytes(Options["flash"], flash);
            }

            Directory.CreateDirectory(Options["www"]);
            var loopback = IPAddress.Parse(Options["address"]);
            Start(() => ServeTcp(new TcpListener(loopback, 23), TelnetSession));
            Start(() => ServeBootLoader(int.Parse(Options["loader-port"])));
            Start(() => ServeTcp(new TcpListener(loopback, httpPort), HttpSession));
            Start(() => ServeDiscovery(new UdpClient(new IPEndPoint(loopback, 9806))));
            Log("Controller stand-in running on {0}: telnet 23, boot loader UDP {1}, HTTP {2}, discovery UDP 9806. Ctrl+C stops it.",
                loopback, Options["loader-port"], httpPort);
            Thread.Sleep(Timeout.Infinite);
        }

        static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(format, args));
        }

        #region Telnet console

        /// <summary>
        /// Takes each connection in a session of its own.
        /// </summary>
        static void ServeTcp(TcpListener listener, Action<TcpClient> session)
        {
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Start(() => session(client));
            }
        }

        static void TelnetSession(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Log("telnet: connection from {0}", client.Client.RemoteEndPoint);
                while (true)
                {
                    Send(stream, "Login:");
                    string user = ReadLine(stream);
                    Send(stream, "Password:");
                    string password = ReadLine(stream);
                    if (user == null || password == null)
                    {
                        return;
                    }

                    if (user == Options["user"] && password == Options["password"])
                    {
                        break;
                    }

                    Log("telnet: login refused for '{0}'", user);
                    Send(stream, "\r\nLogin incorrect\r\n");
                }

                Log("telnet: logged in");
                while (true)
                {
                    Send(stream, "AquaController>");
                    string command = ReadLine(stream);
                    Log("telnet: {0}", command);
                    if (command == null)
                    {
                        return;
                    }

                    if (command == "N")
                    {
                        Send(stream, Options["version"] + "\r\n");
                    }
                    else if (command == "update")
                    {
                        lock (Board)
                        {
                            inBootLoader = true;
                        }

                        Log("telnet: console closed, boot loader running");
                        return;
                    }
                    else if (command.Length > 0)
                    {
                        Send(stream, "Unknown command\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Reads one line, echoing each byte as a console does. Null when the peer closed.
        /// </summary>
        static string ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }

                stream.WriteByte((byte)b);
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r', '\0');
                }

                line.Append((char)b);
            }
        }

        #endregion

        #region Boot loader

        // A W command's transfer: the RAM address and count, what has been confirmed by group sums,
        // and the lines of the group not yet confirmed.
        static int writeAddress, writeCount, writeConfirmed;
        static readonly List<byte> group = new List<byte>();
        static int groupLines;
        static bool writing;

        /// <summary>
        /// The program connects its UDP socket to the address it sends to, so each answer must come
        /// from that address. The first datagram to a new loopback address arrives on the wildcard
        /// socket; a socket bound to that address is then opened, and it answers from then on.
        /// Datagrams to any other address are passed over.
        /// </summary>
        static void ServeBootLoader(int port)
        {
            Socket wildcard = LoaderSocket(new IPEndPoint(IPAddress.Any, port));
            wildcard.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
            var bound = new Dictionary<IPAddress, Socket>();
            byte[] buffer = new byte[2048];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                SocketFlags flags = SocketFlags.None;
                int length = wildcard.ReceiveMessageFrom(buffer, 0, buffer.Length, ref flags, ref sender, out IPPacketInformation info);
                if (!IPAddress.IsLoopback(info.Address))
                {
                    continue;
                }

                if (!bound.TryGetValue(info.Address, out Socket socket))
                {
                    socket = LoaderSocket(new IPEndPoint(info.Address, port));
                    bound[info.Address] = socket;
                    Start(() => ServeLoaderSocket(socket));
                }

                Answer(socket, buffer, length, sender);
            }
        }

        static Socket LoaderSocket(IPEndPoint local)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(local);
            return socket;
        }

        static void ServeLoaderSocket(Socket socket)
        {
            byte[] buffer = new byte[2048];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int length = socket.ReceiveFrom(buffer, ref sender);
                Answer(socket, buffer, length, sender);
            }
        }

        static void Answer(Socket socket, byte[] buffer, int length, EndPoint sender)
        {
            string text = Encoding.ASCII.GetString(buffer, 0, length);
            foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string answer;
                lock (Board)
                {
                    answer = BootLoaderCommand(line);
                }

                Log("loader: {0} -> {1}", line.Length > 40 ? line.Substring(0, 40) + "..." : line, answer ?? "(data)");
                if (answer != null)
                {
                    socket.SendTo(Encoding.ASCII.GetBytes(answer + "\r\n"), sender);
                }
            }
        }

        /// <summary>
        /// One line to the boot loader and its answer, or null for a data line that needs none.
        /// The codes are those of the LPC23xx ISP commands.
        /// </summary>
        static string BootLoaderCommand(string line)
        {
            if (writing)
            {
                return WriteData(line);
            }

            string[] word = line.Split(' ');
            int[] number = word.Skip(1).Select(w => int.TryParse(w, out int n) ? n : -1).ToArray();
            switch (word[0])
            {
                case "?":
                    return "Synchronized";
                case "Synchronized":
                    return "OK";
                case "N":
                    return Options["version"];
                case "U":
                    unlocked = number.Length == 1 && number[0] == 23130;
                    return unlocked ? "0" : "16";
            }

            if (!unlocked)
            {
                return "15";
            }

            switch (word[0])
            {
                case "W":
                    // Unlike the LPC23xx ISP, which needs a word-aligned address and a count that
                    // is a multiple of 4, this stub accepts any address and count that fit in RAM.
                    if (number.Length != 2 || number[0] < RamBase || number[1] < 0 || number[0] - RamBase + number[1] > RamSize)
                    {
                        return "2";
                    }

                    writeAddress = number[0] - RamBase;
                    writeCount = number[1];
                    writeConfirmed = 0;
                    group.Clear();
                    groupLines = 0;
                    writing = writeCount > 0;
                    return "0";
                case "P":
                case "E":
                    if (number.Length != 2 || number[0] < 0 || number[0] > number[1] || number[1] >= prepared.Length)
                    {
                        return "7";
                    }

                    if (word[0] == "P")
                    {
                        for (int sector = number[0]; sector <= number[1]; sector++)
                        {
                            prepared[sector] = true;
                        }

                        return "0";
                    }

                    if (Enumerable.Range(number[0], number[1] - number[0] + 1).Any(sector => !prepared[sector]))
                    {
                        return "9";
                    }

                    int start = SectorStart(number[0]);
                    Array.Fill(flash, (byte)0xFF, start, SectorStart(number[1] + 1) - start);
                    Array.Clear(prepared, number[0], number[1] - number[0] + 1);
                    SaveFlash();
                    return "0";
                case "C":
                    // Unlike the LPC23xx ISP, this stub does not require the flash address to be
                    // on a 256-byte boundary or the count to be 256, 512, 1024 or 4096.
                    if (number.Length != 3 || number[0] < 0 || number[2] <= 0 || number[0] + number[2] > FlashSize)
                    {
                        return "3";
                    }

                    if (number[1] < RamBase || number[1] - RamBase + number[2] > RamSize)
                    {
                        return "2";
                    }

                    int first = SectorOf(number[0]), last = SectorOf(number[0] + number[2] - 1);
                    if (Enumerable.Range(first, last - first + 1).Any(sector => !prepared[sector]))
                    {
                        return "9";
                    }

                    Array.Copy(ram, number[1] - RamBase, flash, number[0], number[2]);
                    Array.Clear(prepared, first, last - first + 1);
                    SaveFlash();
                    return "0";
                case "G":
                    if (word.Length != 3 || number[0] < 0 || (word[2] != "A" && word[2] != "T"))
                    {
                        return "12";
                    }

                    // The LPC23xx ISP jumps to the given address here. This stub runs nothing and
                    // only leaves the boot loader state.
                    inBootLoader = false;
                    Log("loader: firmware started at {0} in mode {1}", word[1], word[2]);
                    return "0";
            }

            return "1";
        }

        /// <summary>
        /// Data lines of a W command are UU-encoded. After 20 lines, or when the count is reached,
        /// the next line is the decimal sum of the group's bytes: OK keeps the group, RESEND drops
        /// it so that it can be sent again.
        /// </summary>
        static string WriteData(string line)
        {
            if (groupLines == 20 || writeConfirmed + group.Count >= writeCount)
            {
                bool match = int.TryParse(line, out int sum) && sum == group.Sum(b => b);
                if (match)
                {
                    group.CopyTo(0, ram, writeAddress + writeConfirmed, Math.Min(group.Count, writeCount - writeConfirmed));
                    writeConfirmed += group.Count;
                    writing = writeConfirmed < writeCount;
                }

                group.Clear();
                groupLines = 0;
                return match ? "OK" : "RESEND";
            }

            int count = (line[0] - 0x20) & 0x3F;
            byte[] decoded = new byte[(line.Length - 1) / 4 * 3];
            for (int i = 0; i < decoded.Length / 3; i++)
            {
                int[] six = Enumerable.Range(1 + i * 4, 4).Select(p => (line[p] - 0x20) & 0x3F).ToArray();
                decoded[i * 3] = (byte)((six[0] << 2) | (six[1] >> 4));
                decoded[i * 3 + 1] = (byte)((six[1] << 4) | (six[2] >> 2));
                decoded[i * 3 + 2] = (byte)((six[2] << 6) | six[3]);
            }

            group.AddRange(decoded.Take(count));
            groupLines++;
            return null;
        }

        /// <summary>
        /// The sector layout of the LPC2368's 504 KB flash: eight 4 KB sectors, fourteen of 32 KB,
        /// then six of 4 KB.
        /// </summary>
        static int SectorStart(int sector)
        {
            return sector < 8 ? sector * 4096 : sector < 22 ? 32768 + (sector - 8) * 32768 : 491520 + (sector - 22) * 4096;
        }

        static int SectorOf(int address)
        {
            int sector = 0;
            while (sector + 1 < 28 && SectorStart(sector + 1) <= address)
            {
                sector++;
            }

            return sector;
        }

        static void SaveFlash()
        {
            File.WriteAllBytes(Options["flash"], flash);
        }

        #endregion

        #region HTTP upload

        /// <summary>
        /// PUT /name with Basic authentication stores the body as that file in the www folder.
        /// </summary>
        static void HttpSession(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                while (true)
                {
                    string requestLine = ReadHeaderLine(stream);
                    if (string.IsNullOrEmpty(requestLine))
                    {
                        return;
                    }

                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string header; !string.IsNullOrEmpty(header = ReadHeaderLine(stream));)
                    {
                        int colon = header.IndexOf(':');
                        headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                    }

                    string[] request = requestLine.Split(' ');
                    string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(Options["user"] + ":" + Options["password"]));
                    bool authorized = headers.TryGetValue("Authorization", out string authorization) && authorization == expected;
                    headers.TryGetValue("Content-Length", out string lengthText);
                    int length = lengthText == null ? 0 : int.Parse(lengthText);
                    byte[] body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n == 0)
                        {
                            return;
                        }

                        read += n;
                    }

                    string status;
                    if (!authorized)
                    {
                        status = "401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"" + hostname + "\"";
                    }
                    else if (request[0] != "PUT")
                    {
                        status = "405 Method Not Allowed";
                    }
                    else
                    {
                        string name = Path.GetFileName(Uri.UnescapeDataString(request[1]));
                        File.WriteAllBytes(Path.Combine(Options["www"], name), body);
                        status = "200 OK";
                    }

                    Log("http: {0} {1} ({2} bytes) -> {3}", request[0], request[1], length, status.Split('\r')[0]);
                    Send(stream, "HTTP/1.1 " + status + "\r\nContent-Length: 0\r\n\r\n");
                }
            }
        }

        static string ReadHeaderLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b; (b = stream.ReadByte()) >= 0 && b != '\n';)
            {
                line.Append((char)b);
            }

            return line.ToString().TrimEnd('\r');
        }

        static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Discovery

        /// <summary>
        /// The telegram of ApexBrowser.DISCOVERY_TELE: identifier (4), message type, protocol
        /// version, HTTP port (2), last known and current address, mask, gateway (4 each), DHCP
        /// mode, reboot request, execution mode, host name (32). Numbers are little-endian.
        /// </summary>
        static void ServeDiscovery(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint sender = null;
                byte[] telegram = udp.Receive(ref sender);
                if (telegram.Length != 59)
                {
                    continue;
                }

                lock (Board)
                {
                    if (telegram[4] == 1)
                    {
                        byte[] answer = new byte[59];
                        BitConverter.GetBytes(exchangeIdentifier).CopyTo(answer, 0);
                        answer[4] = 1;
                        answer[5] = 1;
                        BitConverter.GetBytes((ushort)httpPort).CopyTo(answer, 6);
                        address.CopyTo(answer, 8);
                        address.CopyTo(answer, 12);
                        mask.CopyTo(answer, 16);
                        gateway.CopyTo(answer, 20);
                        answer[24] = dhcpMode;
                        answer[26] = (byte)(inBootLoader ? 1 : 0);
                        Encoding.ASCII.GetBytes(hostname.Length > 31 ? hostname.Substring(0, 31) : hostname).CopyTo(answer, 27);
                        udp.Send(answer, answer.Length, sender);
                        Log("discovery: request from {0}, answered as {1}", sender, hostname);
                    }
                    else if (telegram[4] == 2 && BitConverter.ToUInt32(telegram, 0) == exchangeIdentifier)
                    {
                        httpPort = BitConverter.ToUInt16(telegram, 6);
                        address = telegram.Skip(8).Take(4).ToArray();
                        mask = telegram.Skip(16).Take(4).ToArray();
                        gateway = telegram.Skip(20).Take(4).ToArray();
                        dhcpMode = telegram[24];
                        hostname = Encoding.ASCII.GetString(telegram, 27, 32).Split('\0')[0];
                        Log("discovery: configured as {0}, {1}, mask {2}, gateway {3}, DHCP {4}, HTTP port {5}{6}", hostname,
                            new IPAddress(address), new IPAddress(mask), new IPAddress(gateway), dhcpMode, httpPort,
                            telegram[25] != 0 ? "; reboot requested" : "");
                    }
                }
            }
        }

        #endregion
    }
}
