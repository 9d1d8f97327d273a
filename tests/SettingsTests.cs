using Xunit;

namespace SelriVia.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// ResetAll and the extended window's Reset button: the saved settings go, the getters
        /// answer the defaults, and a reset with nothing saved is no error.
        /// </summary>
        [Fact]
        public void ResetSettingsLeavesTheDefaultsWhetherOrNotAnythingWasSaved()
        {
            using (ApexController controller = new ApexController())
            {
                controller.IPAddress = "127.0.0.9";
                controller.DestinationPortNumber = "2000";

                controller.ResetSettings();
                Assert.Equal("192.168.1.171", controller.IPAddress);
                Assert.Equal("1066", controller.DestinationPortNumber);

                Utilities.ResetSettings("LPC2368_ISP");
                Assert.Equal("apex", controller.HttpIPAddress);
            }
        }
    }
}
