using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelriVia.Properties;

namespace SelriVia
{
	/// <summary>
	/// Emulate MessageBox on platforms where it is unavailable.
	/// </summary>
	public class MessageForm : Form
	{
		IContainer components = null;
		TextBox textBox1;
		Button button1;
		Button button2;
		Button button3;
		PictureBox pictureBox1;

		/// <summary>
		/// Displays a message box with specified text.
		/// </summary>
		/// <param name="text">A String that specifies the text to display.</param>
		/// <returns>One of the DialogResult values.</returns>
		public static DialogResult Show(string text)
		{
			// The native MessageBox is used everywhere except Unix and MacOSX; only those two
			// platforms get this form.
			if (Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
			{
				return MessageBox.Show(text);
			}
			using (MessageForm form = new MessageForm(text, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information))
			{
				return form.ShowDialog();
			}
		}

		/// <summary>
		/// Displays a message box with specified text, caption, buttons and icon.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		/// <param name="caption">The text to display in the title bar of the message box.</param>
		/// <param name="buttons">The buttons to display in the message box.</param>
		/// <param name="icon">The icon to display in the message box.</param>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons,
			MessageBoxIcon icon)
		{
			if (Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
			{
				return MessageBox.Show(text, caption, buttons, icon);
			}
			using (MessageForm form = new MessageForm(text, caption, buttons, icon))
			{
				return form.ShowDialog();
			}
		}

		/// <summary>
		/// Displays a message box with specified text, caption, buttons, icon and default button.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		/// <param name="caption">The text to display in the title bar of the message box.</param>
		/// <param name="buttons">The buttons to display in the message box.</param>
		/// <param name="icon">The icon to display in the message box.</param>
		/// <param name="defaultButton">The default button to display in the message box.</param>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons,
			MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			if (Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
			{
				return MessageBox.Show(text, caption, buttons, icon, defaultButton);
			}
			using (MessageForm form = new MessageForm(text, caption, buttons, icon))
			{
				// Choices fill from button3 leftward, so Button1 is the leftmost button shown.
				int choices = buttons == MessageBoxButtons.OK ? 1 : (buttons == MessageBoxButtons.AbortRetryIgnore || buttons == MessageBoxButtons.YesNoCancel) ? 3 : 2;
				form.ActiveControl = new Button[] { form.button1, form.button2, form.button3 }[Math.Min(2, 3 - choices + (int)defaultButton / 256)];
				return form.ShowDialog();
			}
		}

		/// <summary>
		/// MessageForm constructor
		/// </summary>
		/// <param name="text">Message text</param>
		/// <param name="caption">Window title</param>
		/// <param name="buttons">Buttons to show</param>
		/// <param name="icon">Icon to show</param>
		MessageForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// Must run first, because the controls configured below are created here and are null
			// until then.
			InitializeComponent(); 
			
			Text = caption;

			textBox1.Text = text;

			// Values not listed here, such as None, leave the picture box without an image.
			// Aliases like Hand or Exclamation share values with the listed members and so match
			// them.
			switch (icon)
			{
				case MessageBoxIcon.Question:
					pictureBox1.Image = SystemIcons.Question.ToBitmap(); break;
				case MessageBoxIcon.Information:
					pictureBox1.Image = SystemIcons.Information.ToBitmap(); break;
				case MessageBoxIcon.Error:
					pictureBox1.Image = SystemIcons.Error.ToBitmap(); break;
				case MessageBoxIcon.Warning:
					pictureBox1.Image = SystemIcons.Warning.ToBitmap(); break;
			}

			// Choices fill from button3 leftward, and unused slots are hidden starting at button1.
			// With two choices, button2 and button3 carry them. With one choice, only button3 is
			// shown.
			switch (buttons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					button1.Text = Resources.ButtonAbort;
					button2.Text = Resources.ButtonRetry;
					button3.Text = Resources.ButtonIgnore;
					break;
				case MessageBoxButtons.YesNoCancel:
					button1.Text = Resources.ButtonYes;
					button2.Text = Resources.ButtonNo;
					button3.Text = Resources.ButtonCancel;
					break;
				case MessageBoxButtons.YesNo:
					button1.Visible = false;
					button2.Text = Resources.ButtonYes;
					button3.Text = Resources.ButtonNo;
					break;
				case MessageBoxButtons.RetryCancel:
					button1.Visible = false;				
					button2.Text = Resources.ButtonRetry;
					button3.Text = Resources.ButtonCancel;
					break;
				case MessageBoxButtons.OKCancel:
					button1.Visible = false;
					button2.Text = Resources.ButtonOK;
					button3.Text = Resources.ButtonCancel;
					break;
				case MessageBoxButtons.OK:
				// Any unlisted value gets the single OK button.
				default:
					button1.Visible = false;
					button2.Visible = false;
					button3.Text = Resources.ButtonOK;
					break;
			}
		}

		/// <summary>
		/// The result is derived from the clicked button's caption, compared without regard to
		/// case. The captions set in the constructor must therefore be the same resource strings
		/// tested here. ButtonApply maps to OK as well. A caption that matches none leaves
		/// DialogResult unset here and only closes the form.
		/// </summary>
		private void button_Click(object sender, EventArgs e)
		{
			string caption = ((Button)sender).Text;

			if (String.Equals(caption, Resources.ButtonAbort, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.Abort;
			}
			else if (String.Equals(caption, Resources.ButtonApply, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.OK;
			}
			else if (String.Equals(caption, Resources.ButtonCancel, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.Cancel;
			}
			else if (String.Equals(caption, Resources.ButtonIgnore, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.Ignore;
			}
			else if (String.Equals(caption, Resources.ButtonNo, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.No;
			}
			else if (String.Equals(caption, Resources.ButtonOK, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.OK;
			}
			else if (String.Equals(caption, Resources.ButtonRetry, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.Retry;
			}
			else if (String.Equals(caption, Resources.ButtonYes, StringComparison.OrdinalIgnoreCase))
			{
				DialogResult = DialogResult.Yes;
			}
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer components are disposed only on an explicit Dispose, not from a
			// finalizer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MessageForm));
			this.textBox1 = new TextBox();
			this.button1 = new Button();
			this.pictureBox1 = new PictureBox();
			this.button2 = new Button();
			this.button3 = new Button();
			this.SuspendLayout();
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.BorderStyle = BorderStyle.None;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += button_Click;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += button_Click;
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += button_Click;
			// 
			// MessageForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Show;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
