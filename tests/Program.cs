using System;

namespace SelriVia.Tests
{
    /// <summary>
    /// "connect PORT": ApexController.Connect to that UDP port with the settings as they are,
    /// printing the exception it ends in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (ApexController controller = new ApexController())
            {
                controller.DestinationPortNumber = args[1];
                try
                {
                    controller.Connect();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().Name + ": " + e.Message);
                }
                finally
                {
                    controller.DestinationPortNumber = "1066";
                    controller.Disconnect();
                }
            }

            return 0;
        }
    }
}
