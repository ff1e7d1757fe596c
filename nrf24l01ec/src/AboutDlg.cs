/*
 * Fills in a fixed-size about dialog and centres it over its owner when it loads. The labels show
 * the application's product version, the build date string from BuildDate, and a firmware version
 * that the caller passes in as one packed number.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nrf24l01ec
{
	/// <summary>
	/// Summary description for AboutDlg.
	/// </summary>
	public class AboutDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblBuiltDate;
  private System.Windows.Forms.Label label4;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
  private System.Windows.Forms.Label lblFWVersion;

		public AboutDlg(uint fwVersion)
		{
			InitializeComponent();
			BuildDate bdate = new BuildDate();

   lblBuiltDate.Text = "Built on " + bdate.GetDate();

   lblVersion.Text = "Version " + Application.ProductVersion;

   // The major number sits in the bits above the low byte and the minor number in the low byte.
   // For example, 0x0103 gives 1 and 3 and is shown as "Firmware version 1.3".
   uint version = fwVersion >> 8;
   uint release = fwVersion & 0xFF;

   lblFWVersion.Text = "Firmware version " + version + "." + release;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
   this.groupBox1 = new System.Windows.Forms.GroupBox();
   this.label1 = new System.Windows.Forms.Label();
   this.groupBox2 = new System.Windows.Forms.GroupBox();
   this.label4 = new System.Windows.Forms.Label();
   this.lblBuiltDate = new System.Windows.Forms.Label();
   this.label3 = new System.Windows.Forms.Label();
   this.lblVersion = new System.Windows.Forms.Label();
   this.label2 = new System.Windows.Forms.Label();
   this.btnOK = new System.Windows.Forms.Button();
   this.lblFWVersion = new System.Windows.Forms.Label();
   this.groupBox1.SuspendLayout();
   this.groupBox2.SuspendLayout();
   this.SuspendLayout();
   // 
   // groupBox1
   // 
   this.groupBox1.Controls.Add(this.label1);
   this.groupBox1.Location = new System.Drawing.Point(8, 8);
   this.groupBox1.Name = "groupBox1";
   this.groupBox1.Size = new System.Drawing.Size(276, 40);
   this.groupBox1.TabIndex = 0;
   this.groupBox1.TabStop = false;
   // 
   // label1
   // 
   this.label1.AutoSize = true;
   this.label1.Location = new System.Drawing.Point(102, 16);
   this.label1.Name = "label1";
   this.label1.Size = new System.Drawing.Size(73, 16);
   this.label1.TabIndex = 0;
   this.label1.Text = "nRF24L01EC";
   // 
   // groupBox2
   // 
   this.groupBox2.Controls.Add(this.lblFWVersion);
   this.groupBox2.Controls.Add(this.label4);
   this.groupBox2.Controls.Add(this.lblBuiltDate);
   this.groupBox2.Controls.Add(this.label3);
   this.groupBox2.Controls.Add(this.lblVersion);
   this.groupBox2.Controls.Add(this.label2);
   this.groupBox2.Location = new System.Drawing.Point(8, 56);
   this.groupBox2.Name = "groupBox2";
   this.groupBox2.Size = new System.Drawing.Size(276, 128);
   this.groupBox2.TabIndex = 1;
   this.groupBox2.TabStop = false;
   // 
   // label4
   // 
   this.label4.AutoSize = true;
   this.label4.Location = new System.Drawing.Point(70, 70);
   this.label4.Name = "label4";
   this.label4.Size = new System.Drawing.Size(137, 16);
   this.label4.TabIndex = 4;
   this.label4.Text = "Developed by Jane Doe";
   // 
   // lblBuiltDate
   // 
   this.lblBuiltDate.AutoSize = true;
   this.lblBuiltDate.Location = new System.Drawing.Point(66, 106);
   this.lblBuiltDate.Name = "lblBuiltDate";
   this.lblBuiltDate.Size = new System.Drawing.Size(144, 16);
   this.lblBuiltDate.TabIndex = 3;
   this.lblBuiltDate.Text = "Built on 19 December, 2005";
   // 
   // label3
   // 
   this.label3.AutoSize = true;
   this.label3.Location = new System.Drawing.Point(26, 88);
   this.label3.Name = "label3";
   this.label3.Size = new System.Drawing.Size(224, 16);
   this.label3.TabIndex = 2;
   this.label3.Text = "Copyright 2005-2006 Example Devices";
   // 
   // lblVersion
   // 
   this.lblVersion.Location = new System.Drawing.Point(89, 34);
   this.lblVersion.Name = "lblVersion";
   this.lblVersion.Size = new System.Drawing.Size(103, 16);
   this.lblVersion.TabIndex = 1;
   this.lblVersion.Text = "Version 1.0.0000";
   // 
   // label2
   // 
   this.label2.AutoSize = true;
   this.label2.Location = new System.Drawing.Point(35, 16);
   this.label2.Name = "label2";
   this.label2.Size = new System.Drawing.Size(206, 16);
   this.label2.TabIndex = 0;
   this.label2.Text = "nRF24L01 Evaluation and Configuration";
   // 
   // btnOK
   // 
   this.btnOK.Location = new System.Drawing.Point(8, 192);
   this.btnOK.Name = "btnOK";
   this.btnOK.Size = new System.Drawing.Size(276, 23);
   this.btnOK.TabIndex = 2;
   this.btnOK.Text = "OK";
   this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
   // 
   // lblFWVersion
   // 
   this.lblFWVersion.Location = new System.Drawing.Point(82, 52);
   this.lblFWVersion.Name = "lblFWVersion";
   this.lblFWVersion.Size = new System.Drawing.Size(112, 16);
   this.lblFWVersion.TabIndex = 5;
   this.lblFWVersion.Text = "Firmware version 1.0";
   // 
   // AboutDlg
   // 
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.ClientSize = new System.Drawing.Size(292, 223);
   this.Controls.Add(this.btnOK);
   this.Controls.Add(this.groupBox2);
   this.Controls.Add(this.groupBox1);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
   this.MaximizeBox = false;
   this.MinimizeBox = false;
   this.Name = "AboutDlg";
   this.ShowInTaskbar = false;
   this.Text = "About nRF24L01EC";
   this.Load += new System.EventHandler(this.AboutDlg_Load);
   this.groupBox1.ResumeLayout(false);
   this.groupBox2.ResumeLayout(false);
   this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void AboutDlg_Load(object sender, System.EventArgs e)
		{
			// Owner is read here, so the dialog must be shown with an owner. For example, an owner
			// at X 100 that is 600 wide, with a 300-wide dialog, gives x = 100 + 300 - 150 = 250.
			int x = Owner.Location.X + Owner.Width/2 - Width/2;
			int y = Owner.Location.Y + Owner.Height/2 - Height/2;

			Location = new Point(x,y);
		}
	}
}
