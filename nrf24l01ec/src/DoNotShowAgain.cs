/*
 * Shows a fixed, centred Yes/No dialog with the caller's caption and text; Enter answers Yes and
 * Escape answers No, and after closing the caller reads the box through GetShowAgain.
 */
using System.Windows.Forms;

namespace nrf24l01ec
{
	/// <summary>
	/// A Yes / No question with a "Do not show this again" check box.
	/// </summary>
	public class DoNotShowAgain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.CheckBox chkDoNotShow;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;

		public DoNotShowAgain(string caption, string text)
		{
			InitializeComponent();
			Text = caption;
			lblText.Text = text;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.chkDoNotShow = new System.Windows.Forms.CheckBox();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.Location = new System.Drawing.Point(16, 16);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(264, 32);
			this.lblText.TabIndex = 0;
			// 
			// chkDoNotShow
			// 
			this.chkDoNotShow.Location = new System.Drawing.Point(16, 56);
			this.chkDoNotShow.Name = "chkDoNotShow";
			this.chkDoNotShow.Size = new System.Drawing.Size(176, 24);
			this.chkDoNotShow.TabIndex = 3;
			this.chkDoNotShow.Text = "Do not show this again";
			// 
			// btnYes
			// 
			this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnYes.Location = new System.Drawing.Point(120, 88);
			this.btnYes.Name = "btnYes";
			this.btnYes.TabIndex = 1;
			this.btnYes.Text = "Yes";
			// 
			// btnNo
			// 
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnNo.Location = new System.Drawing.Point(205, 88);
			this.btnNo.Name = "btnNo";
			this.btnNo.TabIndex = 2;
			this.btnNo.Text = "No";
			// 
			// DoNotShowAgain
			// 
			this.AcceptButton = this.btnYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnNo;
			this.ClientSize = new System.Drawing.Size(296, 122);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.chkDoNotShow);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DoNotShowAgain";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// True when the box was checked.
		/// </summary>
		public bool GetShowAgain()
		{
			return chkDoNotShow.Checked;
		}
	}
}
