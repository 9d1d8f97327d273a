namespace SelriVia
{
	using System.Windows.Forms;

	public class CommandlineOptions : Form
{
	/// <summary>
	/// This is never assigned, so it stays null. The check in Dispose is what stops a null
	/// dereference.
	/// </summary>
	private System.ComponentModel.IContainer components;

	public CommandlineOptions()
	{
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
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
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommandlineOptions));
		this.buttonOK = new System.Windows.Forms.Button();
		this.textBox1 = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		// 
		// buttonOK
		// 
		resources.ApplyResources(this.buttonOK, "buttonOK");
		this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.buttonOK.Name = "buttonOK";
		this.buttonOK.UseVisualStyleBackColor = true;
		// 
		// textBox1
		// 
		resources.ApplyResources(this.textBox1, "textBox1");
		this.textBox1.Name = "textBox1";
		// 
		// CommandlineOptions
		// 
		this.AcceptButton = this.buttonOK;
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.buttonOK;
		this.Controls.Add(this.textBox1);
		this.Controls.Add(this.buttonOK);
		this.Name = "CommandlineOptions";
		this.ShowIcon = false;
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion

	private Button buttonOK;
	private TextBox textBox1;
}
}
