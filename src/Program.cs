/*
 * Checks the command line and shows the options dialog and exits when it is invalid. Otherwise it
 * optionally resets saved settings and runs one of two main windows over a single ApexController.
 * That controller is disposed in the finally block after the window closes or if startup throws.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SelriVia
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (!Utilities.CommandlineOptionValid())
            {
                (new CommandlineOptions()).ShowDialog();
                return;
            }

            if (Utilities.CommandlineOptionExists("ResetAll"))
            {
                Utilities.ResetSettings("LPC2368_ISP");
            }

            ApexController apexController = null;

            try
            {
                apexController = new ApexController();

                // The enhanced window opens on the "Enhanced" option or when mode.dat exists in
                // the working directory.
                if (Utilities.CommandlineOptionExists("Enhanced") || File.Exists("mode.dat"))
                {
                    Application.Run(new ExtendedModeForm(apexController));
                }
                else
                {
                    Application.Run(new StandardWindow(apexController));
                }
            }
            finally
            {
                if (apexController != null)
                {
                    apexController.Dispose();
                }
            }
		}
	}
}
