/*
 * Dialog that edits one USB device's radio settings: RF power in dBm, the LNA HCURR flag, hardware
 * or software SPI, and RF frequency. The constructor builds the controls and adds the device
 * number to the title. Callers push values in through the Set methods, show the form, then read
 * the controls' current state back through the Get methods.
 */
using System.Drawing;
using System.Windows.Forms;

namespace nrf24l01ec {
	/// <summary>
	/// Summary description for RFParameters.
	/// </summary>
	public class RFParameters : Form {
	
		private NumericUpDown udRFPower;
		private Label label1;
		private Label label2;
		private GroupBox groupBox1;
		private RadioButton radioHardware;
		private RadioButton radioSoftware;
		private CheckBox chkLna;
		private NumericUpDown udRFFrequency;
		private Label lblRFFreq;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RFParameters(bool hideFrequency, int deviceNum) {
			InitializeComponent();

			Text = Text + " (USB " + deviceNum + ")";

			// Hidden frequency controls still exist, so GetRFFrequency keeps returning the last
			// set value or the default of 2400.
			if (hideFrequency) {
				udRFFrequency.Hide();
				lblRFFreq.Hide();
			}
		}
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.udRFPower = new NumericUpDown();
			this.label1 = new Label();
			this.label2 = new Label();
			this.groupBox1 = new GroupBox();
			this.radioSoftware = new RadioButton();
			this.radioHardware = new RadioButton();
			this.chkLna = new CheckBox();
			this.udRFFrequency = new NumericUpDown();
			this.lblRFFreq = new Label();
			((System.ComponentModel.ISupportInitialize)(this.udRFPower)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udRFFrequency)).BeginInit();
			this.SuspendLayout();
			// 
			// udRFPower
			// 
			this.udRFPower.Increment = new decimal(new int[] {
															 6,
															 0,
															 0,
															 0});
			this.udRFPower.Location = new System.Drawing.Point(24, 48);
			this.udRFPower.Maximum = new decimal(new int[] {
															   0,
															   0,
															   0,
															   0});
			this.udRFPower.Minimum = new decimal(new int[] {
															   18,
															   0,
															   0,
															   -2147483648});
			this.udRFPower.Name = "udRFPower";
			this.udRFPower.Size = new System.Drawing.Size(56, 20);
			this.udRFPower.TabIndex = 0;
			this.udRFPower.Validating += new System.ComponentModel.CancelEventHandler(this.udRFPower_Validating);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(24, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(58, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "RF Power:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(88, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(27, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "dBm";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioSoftware);
			this.groupBox1.Controls.Add(this.radioHardware);
			this.groupBox1.Location = new System.Drawing.Point(24, 96);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(144, 100);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "SPI Mode";
			// 
			// radioSoftware
			// 
			this.radioSoftware.Location = new System.Drawing.Point(16, 64);
			this.radioSoftware.Name = "radioSoftware";
			this.radioSoftware.Size = new System.Drawing.Size(88, 24);
			this.radioSoftware.TabIndex = 1;
			this.radioSoftware.Text = "Software";
			// 
			// radioHardware
			// 
			this.radioHardware.Checked = true;
			this.radioHardware.Location = new System.Drawing.Point(16, 24);
			this.radioHardware.Name = "radioHardware";
			this.radioHardware.Size = new System.Drawing.Size(88, 24);
			this.radioHardware.TabIndex = 0;
			this.radioHardware.TabStop = true;
			this.radioHardware.Text = "Hardware";
			// 
			// chkLna
			// 
			this.chkLna.Location = new System.Drawing.Point(184, 48);
			this.chkLna.Name = "chkLna";
			this.chkLna.TabIndex = 4;
			this.chkLna.Text = "LNA HCURR";
			// 
			// udRFFrequency
			// 
			this.udRFFrequency.Location = new System.Drawing.Point(184, 168);
			this.udRFFrequency.Maximum = new decimal(new int[] {
																   2524,
																   0,
																   0,
																   0});
			this.udRFFrequency.Minimum = new decimal(new int[] {
																   2400,
																   0,
																   0,
																   0});
			this.udRFFrequency.Name = "udRFFrequency";
			this.udRFFrequency.Size = new System.Drawing.Size(64, 20);
			this.udRFFrequency.TabIndex = 5;
			this.udRFFrequency.Value = new decimal(new int[] {
																 2400,
																 0,
																 0,
																 0});
			this.udRFFrequency.Validating += new System.ComponentModel.CancelEventHandler(this.udRFFrequency_Validating);
			// 
			// lblRFFreq
			// 
			this.lblRFFreq.AutoSize = true;
			this.lblRFFreq.Location = new System.Drawing.Point(184, 144);
			this.lblRFFreq.Name = "lblRFFreq";
			this.lblRFFreq.Size = new System.Drawing.Size(79, 16);
			this.lblRFFreq.TabIndex = 6;
			this.lblRFFreq.Text = "RF Frequency:";
			// 
			// RFParameters
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(304, 206);
			this.Controls.Add(this.lblRFFreq);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.udRFFrequency);
			this.Controls.Add(this.chkLna);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.udRFPower);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RFParameters";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Text = "RF Parameters";
			((System.ComponentModel.ISupportInitialize)(this.udRFPower)).EndInit();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udRFFrequency)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		public int GetRFFrequency() {
			return (int)udRFFrequency.Value;
		}

		public bool GetLNAHCURR() {
			return chkLna.Checked;
		}

		public int GetRFPower() {
			return (int)udRFPower.Value;
		}

		public bool GetHardwareSPI() {
			return radioHardware.Checked;
		}

		/// <summary>
		/// Clamps to the control's range before assigning, because NumericUpDown throws on an
		/// out-of-range Value; for example, 2600 becomes 2524 and 2300 becomes 2400.
		/// </summary>
		public void SetRFFrequency(int val) {
			if(val >= udRFFrequency.Maximum) {
				udRFFrequency.Value = udRFFrequency.Maximum;
			}
			else if(val <= udRFFrequency.Minimum) {
				udRFFrequency.Value = udRFFrequency.Minimum;
			}
			else {
				udRFFrequency.Value = val;
			}
		}

		public void SetLNAHCURR(bool val) {
			chkLna.Checked = val;
		}

		/// <summary>
		/// Clamps the same way as SetRFFrequency, against the power control's Minimum and Maximum.
		/// </summary>
		public void SetRFPower(int val) {
			if(val >= udRFPower.Maximum) {
				udRFPower.Value = udRFPower.Maximum;
			}
			else if(val <= udRFPower.Minimum) {
				udRFPower.Value = udRFPower.Minimum;
			}
			else {
				udRFPower.Value = val;
			}
		}

		/// <summary>
		/// Sets both buttons explicitly, so false selects Software rather than leaving neither
		/// button checked.
		/// </summary>
		public void SetHardwareSPI(bool val) {
			radioHardware.Checked = val;
			radioSoftware.Checked = !val;
		}

		private void udRFFrequency_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
		}

		private void udRFPower_Validating(object sender, System.ComponentModel.CancelEventArgs e) {	
		}
	}
}
