/*
 * Builds Intel HEX lines for test files; Record formats one record with its checksum, and
 * EndOfFile closes a file.
 */
using System.Text;

namespace SelriVia.Tests
{
    /// <summary>
    /// Writes Intel HEX records for the tests.
    /// </summary>
    internal static class HexFile
    {
        internal const string EndOfFile = ":00000001FF\r\n";

        internal static string Record(int address, int type, byte[] data)
        {
            StringBuilder line = new StringBuilder(":");
            int sum = data.Length + (address >> 8) + (address & 0xFF) + type;
            line.AppendFormat("{0:X2}{1:X4}{2:X2}", data.Length, address, type);
            foreach (byte b in data)
            {
                line.AppendFormat("{0:X2}", b);
                sum += b;
            }

            // The checksum is the two's complement of the sum's low byte, so a whole line sums to
            // zero; for EndOfFile, 1 gives FF.
            line.AppendFormat("{0:X2}\r\n", (256 - (sum & 0xFF)) & 0xFF);
            return line.ToString();
        }
    }
}
