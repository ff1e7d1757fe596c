/*
 * Main window that runs a one-time firmware check on its first timer tick, then lets the user open
 * a test or communication form. If the board's version is older than the one in version.ini, the
 * upgrade dialog runs; otherwise the supply voltage is shown. All forms share the Fox object built
 * here. While a child form is open, both mode buttons stay disabled, and the 500 ms timer
 * re-enables them once that form is disposed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using foxutils;

namespace nrf24l01ec
{
		/// <summary>
		/// Main program form.
		/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Passed by ref to every child form and dialog, so all of them reach the board through
		/// this one instance.
		/// </summary>
		private Fox fox_;
		private TestMode testMode_ = null;
		private CommMode commMode_ = null;
		private System.Windows.Forms.Button btnTestMode;
		private System.Windows.Forms.Button btnCommMode;
		private bool checkFWUpgrade_;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtVoltage;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnUpdateVoltage;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Both mode buttons start disabled, so no mode form can open before the first tick has
		/// done the firmware check.
		/// </summary>
		public MainForm(ref UsbXDevice usbxDevice)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			fox_ = new Fox(ref usbxDevice);
			btnTestMode.Select();
			txtVoltage.Text = "";
			checkFWUpgrade_ = true;
			btnTestMode.Enabled = false;
			btnCommMode.Enabled = false;
			timer1.Interval = 500;
			timer1.Enabled = true;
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
			this.components = new System.ComponentModel.Container();
			this.btnTestMode = new System.Windows.Forms.Button();
			this.btnCommMode = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtVoltage = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.btnUpdateVoltage = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnTestMode
			// 
			this.btnTestMode.Location = new System.Drawing.Point(312, 48);
			this.btnTestMode.Name = "btnTestMode";
			this.btnTestMode.Size = new System.Drawing.Size(104, 48);
			this.btnTestMode.TabIndex = 0;
			this.btnTestMode.Text = "Test Mode";
			this.btnTestMode.Click += new System.EventHandler(this.btnTestMode_Click);
			// 
			// btnCommMode
			// 
			this.btnCommMode.Location = new System.Drawing.Point(312, 120);
			this.btnCommMode.Name = "btnCommMode";
			this.btnCommMode.Size = new System.Drawing.Size(104, 48);
			this.btnCommMode.TabIndex = 1;
			this.btnCommMode.Text = "Communication Mode";
			this.btnCommMode.Click += new System.EventHandler(this.btnCommMode_Click);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnUpdateVoltage);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.txtVoltage);
			this.groupBox1.Location = new System.Drawing.Point(72, 44);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(200, 72);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Voltage";
			// 
			// txtVoltage
			// 
			this.txtVoltage.Location = new System.Drawing.Point(16, 32);
			this.txtVoltage.Name = "txtVoltage";
			this.txtVoltage.ReadOnly = true;
			this.txtVoltage.Size = new System.Drawing.Size(40, 20);
			this.txtVoltage.TabIndex = 3;
			this.txtVoltage.Text = "";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(56, 34);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(12, 16);
			this.label3.TabIndex = 7;
			this.label3.Text = "V";
			// 
			// btnUpdateVoltage
			// 
			this.btnUpdateVoltage.Location = new System.Drawing.Point(96, 32);
			this.btnUpdateVoltage.Name = "btnUpdateVoltage";
			this.btnUpdateVoltage.TabIndex = 8;
			this.btnUpdateVoltage.Text = "Update";
			this.btnUpdateVoltage.Click += new System.EventHandler(this.btnUpdateVoltage_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 256);
			this.ControlBox = false;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCommMode);
			this.Controls.Add(this.btnTestMode);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.ShowInTaskbar = false;
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The firmware check runs on the first tick only, because checkFWUpgrade_ is cleared
		/// before the work starts.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			if (checkFWUpgrade_)
			{
				checkFWUpgrade_ = false;
				if (NeedUpgrade())
				{
					UpgradeFirmware();
				}
				else
				{
					UpdateVoltage();
					UpdateVoltage();
				}
				btnTestMode.Enabled = true;
				btnCommMode.Enabled = true;
			}
			// A closed child form shows up as IsDisposed. The timer then stops, and the next mode
			// button click starts it again.
			if (testMode_ != null && testMode_.IsDisposed)
			{
				testMode_ = null;
				btnTestMode.Enabled = true;
				btnCommMode.Enabled = true;
				timer1.Enabled = false;
			}
			if (commMode_ != null && commMode_.IsDisposed)
			{
				commMode_ = null;
				btnTestMode.Enabled = true;
				btnCommMode.Enabled = true;
				timer1.Enabled = false;
			}
		}

		private void btnTestMode_Click(object sender, System.EventArgs e)
		{
			// Disabling both buttons keeps a second mode form from opening alongside this one.
			testMode_ = new TestMode(ref fox_);
			btnTestMode.Enabled = false;
			btnCommMode.Enabled = false;
			testMode_.Show();
			timer1.Enabled = true;
		}

		private void btnCommMode_Click(object sender, System.EventArgs e)
		{
			commMode_ = new CommMode(ref fox_);
			btnTestMode.Enabled = false;
			btnCommMode.Enabled = false;
			commMode_.Show();
			timer1.Enabled = true;
		}

		/// <summary>
		/// ShowDialog blocks until the dialog closes. OK and No each get a message, and any other
		/// result shows nothing.
		/// </summary>
		public void UpgradeFirmware()
		{
			FWUpgrade dlg = new FWUpgrade(ref fox_);
			DialogResult result = dlg.ShowDialog(this);
			dlg.Dispose();
			if (result == DialogResult.OK)
			{
				System.Windows.Forms.MessageBox.Show(this, "Firmware upgrade is now finished. Please exit this\nprogram and cycle the power on the evaluation board.", "IMPORTANT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (result == DialogResult.No)
			{
				System.Windows.Forms.MessageBox.Show(this, "Firmware upgrade failed. Please exit this program, cycle\nthe power on the evaluation board and try again.", "IMPORTANT", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		public uint FirmwareVersion()
		{
			return fox_.FirmwareVersion();
		}

		/// <summary>
		/// Returns true only when the board's version is lower than the file's. A missing file
		/// leaves both at 0, so the result is false.
		/// </summary>
		public bool NeedUpgrade()
		{
			uint fwFoxVersion = 0;
			uint fwFileVersion = 0;
			string versionFile = System.Windows.Forms.Application.StartupPath + "\\version.ini";
			// Does firmware version file exist? If not, we give up.
			if (System.IO.File.Exists(versionFile))
			{
				// Get firmware version.
				fwFoxVersion = FirmwareVersion();
				// Open data file
				using (StreamReader f = new StreamReader(versionFile))
				{
					string line;
					while((line = f.ReadLine()) != null)
					{
						line = line.Trim();
						if (line.StartsWith("version="))
						{
							string v = line.Substring(8);
							// The text after "version=" is parsed as hex, so "version=1A" gives
							// 26. The last such line wins, and non-hex text makes Convert throw
							// FormatException.
							fwFileVersion = Convert.ToUInt32(v, 16);
						}
					}
				}
			}
			if (fwFoxVersion < fwFileVersion)
				return true;
			return false;
		}

		private void UpdateVoltage()
		{
			double v = fox_.ReadVoltage();
			// For example, a raw 512 becomes 512 × 3 / 1024 = 1.5, then 1.5 × 1.468… ≈ 2.2,
			// displayed with one decimal.
			v = v * 3.0 / 1024.0 * 1.4680851063829787;
			txtVoltage.Text = v.ToString("F1");
		}

		private void btnUpdateVoltage_Click(object sender, System.EventArgs e)
		{
			UpdateVoltage();
		}

		/// <summary>
		/// fox_ is nulled after the child forms close, so a later UpdateVoltage call would throw
		/// NullReferenceException.
		/// </summary>
		public void Cleanup()
		{
			if (commMode_ != null)
			{
				commMode_.Close();
				commMode_ = null;
			}
			if (testMode_ != null)
			{
				testMode_.Close();
				testMode_ = null;
			}
			fox_ = null;
		}
	}
}
