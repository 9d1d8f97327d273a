using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelriVia.Tests
{
    public class HexFileTests
    {
        [Fact]
        public void LoadingAHexFileSetsTheAddressRangeFromItsRecords()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, HexFile.Record(0x0100, 0, new byte[16]) + HexFile.Record(0x0110, 0, new byte[6]) + HexFile.EndOfFile);

            using (ApexController controller = new ApexController())
            {
                controller.LoadedFileName = path;
                controller.BrowseAndLoadFile(true);

                Assert.Equal(0x100, controller.MinimumAddress);
                // 22 bytes are rounded up to whole words: 0x100 + 24 - 1.
                Assert.Equal(0x117, controller.MaximumAddress);

                // The same records from the top down give the same range.
                File.WriteAllText(path, HexFile.Record(0x0110, 0, new byte[6]) + HexFile.Record(0x0100, 0, new byte[16]) + HexFile.EndOfFile);
                controller.BrowseAndLoadFile(true);

                Assert.Equal(0x100, controller.MinimumAddress);
                Assert.Equal(0x117, controller.MaximumAddress);
            }
        }

        /// <summary>
        /// The range an upload erases ends on the last byte of its last sector, in each layout.
        /// </summary>
        [Fact]
        public void EachSectorEndsTheByteBeforeTheNextBegins()
        {
            foreach (int[] model in new[] { new[] { 0, 30 }, new[] { 1, 16 }, new[] { 2, 26 } })
            {
                for (byte sector = 0; sector < model[1]; sector++)
                {
                    Assert.Equal(Utilities.StartOfSector((byte)(sector + 1), model[0]) - 1, Utilities.EndOfSector(sector, model[0]));
                }
            }
        }
    }
}
