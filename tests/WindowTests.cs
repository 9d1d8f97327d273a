/*
 * Tests for the two main windows and the message dialog, driven through an ApexController and
 * private controls that Forms.Field fetches by field name. One test reads bound settings in both
 * windows, writes an address through a binding, and checks a second controller sees it. One clicks
 * Help > About in each window while Forms.AnswerDialogs records the dialogs. One clicks No on a
 * MessageForm from a timer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelriVia.Properties;
using Xunit;

namespace SelriVia.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Both windows open from their resources with the saved settings in their fields, and a
        /// field changed in the extended window is there again after a restart.
        /// </summary>
        [Fact]
        public void TheWindowsOpenAndTheirFieldsKeepTheSettings()
        {
            using (ApexController controller = new ApexController())
            {
                using (StandardWindow window = new StandardWindow(controller))
                {
                    // The window is shown before its fields are read, so they hold what a user
                    // would see.
                    window.Show();
                    Assert.Equal(Resources.ReadyStatusText, Forms.Field<ToolStripStatusLabel>(window, "toolStripStatusLabel1").Text);
                    StandardModeUserControl standard = Forms.Field<StandardModeUserControl>(window, "standardModeUserControl1");
                    Assert.Equal(controller.HttpIPAddress, Forms.Field<TextBox>(standard, "textBoxHttpIpAddress").Text);
                }

                using (ExtendedModeForm form = new ExtendedModeForm(controller))
                {
                    form.Show();
                    TextBox address = Forms.Field<TextBox>(form, "textBoxIpUploadAddress");
                    Assert.Equal(controller.IPAddress, address.Text);
                    address.Text = "127.0.0.7";
                    // Setting Text in code does not validate the control, so WriteValue pushes the
                    // new address into the bound controller explicitly.
                    address.DataBindings[0].WriteValue();
                }
            }

            // A separate controller must read the address back, so the assertion checks
            // persistence and not the first controller's memory.
            using (ApexController restarted = new ApexController())
            {
                Assert.Equal("127.0.0.7", restarted.IPAddress);
            }
        }

        /// <summary>
        /// Help > About opens the About dialog from either window.
        /// </summary>
        [Fact]
        public void HelpAboutOpensTheAboutDialogInEitherWindow()
        {
            List<string> dialogs = new List<string>();
            using (ApexController controller = new ApexController())
            using (StandardWindow window = new StandardWindow(controller))
            using (ExtendedModeForm form = new ExtendedModeForm(controller))
            using (Forms.AnswerDialogs(DialogResult.OK, dialogs))
            {
                foreach (Form owner in new Form[] { window, form })
                {
                    owner.Show();
                    Forms.Field<ToolStripMenuItem>(owner, "AboutToolStripMenuItem").PerformClick();
                }
            }

            // Two entries are expected, one About dialog per window.
            Assert.Equal(2, dialogs.Count);
        }

        /// <summary>
        /// On Linux MessageForm stands in for MessageBox; the button clicked gives the answer.
        /// </summary>
        [Fact]
        public void AMessageBoxAnswersWithTheButtonClicked()
        {
            // A Forms timer ticks on the UI thread inside the modal loop that MessageForm.Show
            // runs, so it can click while Show blocks.
            using (Timer click = new Timer() { Interval = 300 })
            {
                click.Tick += delegate
                {
                    // The forms are copied first because clicking closes a form and changes
                    // OpenForms during the loop.
                    foreach (MessageForm form in Application.OpenForms.OfType<MessageForm>().ToArray())
                    {
                        form.Controls.OfType<Button>().Single(button => button.Text == Resources.ButtonNo).PerformClick();
                    }
                };
                click.Start();

                Assert.Equal(DialogResult.No, MessageForm.Show(Resources.ResetDefaultsConfirmation, Resources.ConfirmationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question));
            }
        }
    }
}
