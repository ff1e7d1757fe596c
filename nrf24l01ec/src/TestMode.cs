/*
 * Windows Forms dialog that switches a Fox-attached radio into test mode and lets the user drive
 * its registers: power-up, CE, transmit/receive, LNA current, RF power and frequency, plus a
 * continuous carrier and a frequency sweep. On load it copies the device registers into the
 * controls, fills the list of saved configurations, enters test mode and selects hardware SPI.
 * Closing leaves test mode. Most handlers drop CE, read-modify-write one register, then raise CE
 * again if the CE box is checked. Named settings are stored through Configuration under
 * "TestMode_" plus the name, and the list itself under "TestMode_conf".
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using foxutils;

namespace nrf24l01ec{
/// <summary>
/// Test mode form for the nRF24L01 device.
/// </summary>
public class TestMode : System.Windows.Forms.Form
{
	/// <summary>
	/// Set to true while code changes controls itself, so the CheckedChanged and ValueChanged
	/// handlers, which all test it first, make no device writes for those changes.
	/// </summary>
	private bool bInit_;
	
	private Nrf24l01 nrf24l01_;
	/// <summary>
	/// Device handle used directly for SPI selection and for entering and leaving test mode.
	/// </summary>
	private Fox fox_;
	private nrf24l01ec.ConfigView configView;
	private System.Windows.Forms.GroupBox groupBox1;
	private System.Windows.Forms.Button btnDelConfig;
	private System.Windows.Forms.Button btnNewConfig;
	private System.Windows.Forms.ImageList imageList1;
	private System.Windows.Forms.CheckBox chkPowerUp;
	private System.Windows.Forms.CheckBox chkCE;
	private System.Windows.Forms.CheckBox chkTxMode;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.GroupBox groupBox2;
	private System.Windows.Forms.RadioButton radioHardwareSPI;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.NumericUpDown udPower;
	private System.Windows.Forms.NumericUpDown udFrequency;
	private System.Windows.Forms.GroupBox groupBox3;
	private System.Windows.Forms.Label label5;
	private System.Windows.Forms.Label label6;
	private System.Windows.Forms.Button btnSweep;
	private System.Windows.Forms.NumericUpDown udStartFreq;
	private System.Windows.Forms.NumericUpDown udEndFreq;
	private System.Windows.Forms.RadioButton radioSoftwareSPI;
	private System.Windows.Forms.CheckBox chkLnaHcurr;
	private System.Windows.Forms.Button btnSaveConfig;
	private System.Windows.Forms.CheckBox chkCarrier;
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// Leaves nrf24l01_ null and fox_ unassigned, so only the layout and the title are set up.
	/// </summary>
	public TestMode()
	{
		bInit_ = true;

		InitializeComponent();

		bInit_ = false;
		
		nrf24l01_ = null;
		this.Text = "nRF24L01 Evaluation & Configuration - Test Mode Device ";
	}

	/// <summary>
	/// Stores the handle, builds the register wrapper over it and appends the device number from
	/// GetDeviceInt to the title.
	/// </summary>
	public TestMode( ref Fox fox ){
		fox_ = fox;
		// Designer assignments such as chkLnaHcurr.Checked and udFrequency.Value raise events
		// during InitializeComponent, before nrf24l01_ exists; the flag makes those handlers skip.
		bInit_ = true;

		InitializeComponent();
		
		bInit_ = false;
		
		nrf24l01_ = new Nrf24l01( ref fox_ );

		int num;
		num = fox_.GetDeviceInt();
		this.Text = "nRF24L01 Evaluation & Configuration - Test Mode Device "
			+ num;
	}
	
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// The designer components, which include the image list, are released only on explicit
		// disposal.
		if( disposing )
		{
			if (components != null) 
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
		System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TestMode));
		this.configView = new nrf24l01ec.ConfigView();
		this.imageList1 = new System.Windows.Forms.ImageList(this.components);
		this.groupBox1 = new System.Windows.Forms.GroupBox();
		this.btnSaveConfig = new System.Windows.Forms.Button();
		this.btnDelConfig = new System.Windows.Forms.Button();
		this.btnNewConfig = new System.Windows.Forms.Button();
		this.chkPowerUp = new System.Windows.Forms.CheckBox();
		this.chkCE = new System.Windows.Forms.CheckBox();
		this.chkTxMode = new System.Windows.Forms.CheckBox();
		this.udPower = new System.Windows.Forms.NumericUpDown();
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.groupBox2 = new System.Windows.Forms.GroupBox();
		this.radioSoftwareSPI = new System.Windows.Forms.RadioButton();
		this.radioHardwareSPI = new System.Windows.Forms.RadioButton();
		this.udFrequency = new System.Windows.Forms.NumericUpDown();
		this.label3 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.groupBox3 = new System.Windows.Forms.GroupBox();
		this.btnSweep = new System.Windows.Forms.Button();
		this.label6 = new System.Windows.Forms.Label();
		this.udEndFreq = new System.Windows.Forms.NumericUpDown();
		this.udStartFreq = new System.Windows.Forms.NumericUpDown();
		this.label5 = new System.Windows.Forms.Label();
		this.chkLnaHcurr = new System.Windows.Forms.CheckBox();
		this.chkCarrier = new System.Windows.Forms.CheckBox();
		this.groupBox1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.udPower)).BeginInit();
		this.groupBox2.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.udFrequency)).BeginInit();
		this.groupBox3.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.udEndFreq)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.udStartFreq)).BeginInit();
		this.SuspendLayout();
		// 
		// configView
		// 
		this.configView.HideSelection = false;
		this.configView.LabelEdit = true;
		this.configView.LargeImageList = this.imageList1;
		this.configView.Location = new System.Drawing.Point(8, 24);
		this.configView.Name = "configView";
		this.configView.Size = new System.Drawing.Size(256, 352);
		this.configView.SmallImageList = this.imageList1;
		this.configView.TabIndex = 0;
		this.configView.Text = "ConfigView";
		this.configView.DoubleClick += new System.EventHandler(this.configView_DoubleClick);
		// 
		// imageList1
		// 
		this.imageList1.ImageSize = new System.Drawing.Size(32, 32);
		this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
		this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
		// 
		// groupBox1
		// 
		this.groupBox1.Controls.Add(this.btnSaveConfig);
		this.groupBox1.Controls.Add(this.btnDelConfig);
		this.groupBox1.Controls.Add(this.btnNewConfig);
		this.groupBox1.Controls.Add(this.configView);
		this.groupBox1.Location = new System.Drawing.Point(16, 24);
		this.groupBox1.Name = "groupBox1";
		this.groupBox1.Size = new System.Drawing.Size(272, 440);
		this.groupBox1.TabIndex = 1;
		this.groupBox1.TabStop = false;
		this.groupBox1.Text = "Configurations";
		// 
		// btnSaveConfig
		// 
		this.btnSaveConfig.Location = new System.Drawing.Point(99, 400);
		this.btnSaveConfig.Name = "btnSaveConfig";
		this.btnSaveConfig.TabIndex = 3;
		this.btnSaveConfig.Text = "Save Config";
		this.btnSaveConfig.Click += new System.EventHandler(this.btnSaveConfig_Click);
		// 
		// btnDelConfig
		// 
		this.btnDelConfig.Location = new System.Drawing.Point(190, 400);
		this.btnDelConfig.Name = "btnDelConfig";
		this.btnDelConfig.TabIndex = 2;
		this.btnDelConfig.Text = "Del Config";
		this.btnDelConfig.Click += new System.EventHandler(this.btnDelConfig_Click);
		// 
		// btnNewConfig
		// 
		this.btnNewConfig.Location = new System.Drawing.Point(8, 400);
		this.btnNewConfig.Name = "btnNewConfig";
		this.btnNewConfig.TabIndex = 1;
		this.btnNewConfig.Text = "New Config";
		this.btnNewConfig.Click += new System.EventHandler(this.btnNewConfig_Click);
		// 
		// chkPowerUp
		// 
		this.chkPowerUp.Location = new System.Drawing.Point(312, 32);
		this.chkPowerUp.Name = "chkPowerUp";
		this.chkPowerUp.Size = new System.Drawing.Size(88, 24);
		this.chkPowerUp.TabIndex = 2;
		this.chkPowerUp.Text = "Power Up";
		this.chkPowerUp.CheckedChanged += new System.EventHandler(this.chkPowerUp_CheckedChanged);
		// 
		// chkCE
		// 
		this.chkCE.Location = new System.Drawing.Point(424, 32);
		this.chkCE.Name = "chkCE";
		this.chkCE.Size = new System.Drawing.Size(48, 24);
		this.chkCE.TabIndex = 3;
		this.chkCE.Text = "CE";
		this.chkCE.CheckedChanged += new System.EventHandler(this.chkCE_CheckedChanged);
		// 
		// chkTxMode
		// 
		this.chkTxMode.Location = new System.Drawing.Point(512, 32);
		this.chkTxMode.Name = "chkTxMode";
		this.chkTxMode.Size = new System.Drawing.Size(80, 24);
		this.chkTxMode.TabIndex = 4;
		this.chkTxMode.Text = "Tx Mode";
		this.chkTxMode.CheckedChanged += new System.EventHandler(this.chkTxMode_CheckedChanged);
		// 
		// udPower
		// 
		this.udPower.Increment = new System.Decimal(new int[] {
																												 6,
																												 0,
																												 0,
																												 0});
		this.udPower.Location = new System.Drawing.Point(312, 136);
		this.udPower.Maximum = new System.Decimal(new int[] {
																													0,
																													0,
																													0,
																													0});
		this.udPower.Minimum = new System.Decimal(new int[] {
																													18,
																													0,
																													0,
																													-2147483648});
		this.udPower.Name = "udPower";
		this.udPower.Size = new System.Drawing.Size(56, 20);
		this.udPower.TabIndex = 5;
		this.udPower.ValueChanged += new System.EventHandler(this.udPower_ValueChanged);
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(312, 112);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(58, 16);
		this.label1.TabIndex = 6;
		this.label1.Text = "RF Power:";
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(376, 136);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(27, 16);
		this.label2.TabIndex = 7;
		this.label2.Text = "dBm";
		// 
		// groupBox2
		// 
		this.groupBox2.Controls.Add(this.radioSoftwareSPI);
		this.groupBox2.Controls.Add(this.radioHardwareSPI);
		this.groupBox2.Location = new System.Drawing.Point(312, 392);
		this.groupBox2.Name = "groupBox2";
		this.groupBox2.Size = new System.Drawing.Size(320, 72);
		this.groupBox2.TabIndex = 8;
		this.groupBox2.TabStop = false;
		this.groupBox2.Text = "SPI Mode";
		// 
		// radioSoftwareSPI
		// 
		this.radioSoftwareSPI.Location = new System.Drawing.Point(200, 24);
		this.radioSoftwareSPI.Name = "radioSoftwareSPI";
		this.radioSoftwareSPI.TabIndex = 1;
		this.radioSoftwareSPI.Text = "Software SPI";
		// 
		// radioHardwareSPI
		// 
		this.radioHardwareSPI.Location = new System.Drawing.Point(16, 24);
		this.radioHardwareSPI.Name = "radioHardwareSPI";
		this.radioHardwareSPI.TabIndex = 0;
		this.radioHardwareSPI.Text = "Hardware SPI";
		this.radioHardwareSPI.CheckedChanged += new System.EventHandler(this.radioHardwareSPI_CheckedChanged);
		// 
		// udFrequency
		// 
		this.udFrequency.Location = new System.Drawing.Point(416, 136);
		this.udFrequency.Maximum = new System.Decimal(new int[] {
																														2524,
																														0,
																														0,
																														0});
		this.udFrequency.Minimum = new System.Decimal(new int[] {
																														2400,
																														0,
																														0,
																														0});
		this.udFrequency.Name = "udFrequency";
		this.udFrequency.Size = new System.Drawing.Size(80, 20);
		this.udFrequency.TabIndex = 10;
		this.udFrequency.Value = new System.Decimal(new int[] {
																														2400,
																														0,
																														0,
																														0});
		this.udFrequency.ValueChanged += new System.EventHandler(this.udFrequency_ValueChanged);
		// 
		// label3
		// 
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(416, 112);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(79, 16);
		this.label3.TabIndex = 11;
		this.label3.Text = "RF Frequency:";
		// 
		// label4
		// 
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(504, 136);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(27, 16);
		this.label4.TabIndex = 12;
		this.label4.Text = "MHz";
		// 
		// groupBox3
		// 
		this.groupBox3.Controls.Add(this.btnSweep);
		this.groupBox3.Controls.Add(this.label6);
		this.groupBox3.Controls.Add(this.udEndFreq);
		this.groupBox3.Controls.Add(this.udStartFreq);
		this.groupBox3.Controls.Add(this.label5);
		this.groupBox3.Location = new System.Drawing.Point(312, 192);
		this.groupBox3.Name = "groupBox3";
		this.groupBox3.Size = new System.Drawing.Size(320, 160);
		this.groupBox3.TabIndex = 13;
		this.groupBox3.TabStop = false;
		this.groupBox3.Text = "Frequency Sweep";
		// 
		// btnSweep
		// 
		this.btnSweep.Location = new System.Drawing.Point(168, 48);
		this.btnSweep.Name = "btnSweep";
		this.btnSweep.TabIndex = 17;
		this.btnSweep.Text = "Start Sweep";
		this.btnSweep.Click += new System.EventHandler(this.btnSweep_Click);
		// 
		// label6
		// 
		this.label6.AutoSize = true;
		this.label6.Location = new System.Drawing.Point(24, 96);
		this.label6.Name = "label6";
		this.label6.Size = new System.Drawing.Size(84, 16);
		this.label6.TabIndex = 16;
		this.label6.Text = "End Frequency:";
		// 
		// udEndFreq
		// 
		this.udEndFreq.Location = new System.Drawing.Point(24, 120);
		this.udEndFreq.Maximum = new System.Decimal(new int[] {
																														2524,
																														0,
																														0,
																														0});
		this.udEndFreq.Minimum = new System.Decimal(new int[] {
																														2400,
																														0,
																														0,
																														0});
		this.udEndFreq.Name = "udEndFreq";
		this.udEndFreq.Size = new System.Drawing.Size(80, 20);
		this.udEndFreq.TabIndex = 15;
		this.udEndFreq.Value = new System.Decimal(new int[] {
																														2480,
																														0,
																														0,
																														0});
		// 
		// udStartFreq
		// 
		this.udStartFreq.Location = new System.Drawing.Point(24, 48);
		this.udStartFreq.Maximum = new System.Decimal(new int[] {
																														 2524,
																														 0,
																														 0,
																														 0});
		this.udStartFreq.Minimum = new System.Decimal(new int[] {
																														 2400,
																														 0,
																														 0,
																														 0});
		this.udStartFreq.Name = "udStartFreq";
		this.udStartFreq.Size = new System.Drawing.Size(80, 20);
		this.udStartFreq.TabIndex = 14;
		this.udStartFreq.Value = new System.Decimal(new int[] {
																														 2400,
																														 0,
																														 0,
																														 0});
		// 
		// label5
		// 
		this.label5.AutoSize = true;
		this.label5.Location = new System.Drawing.Point(24, 24);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(88, 16);
		this.label5.TabIndex = 14;
		this.label5.Text = "Start Frequency:";
		// 
		// chkLnaHcurr
		// 
		this.chkLnaHcurr.Checked = true;
		this.chkLnaHcurr.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chkLnaHcurr.Location = new System.Drawing.Point(552, 136);
		this.chkLnaHcurr.Name = "chkLnaHcurr";
		this.chkLnaHcurr.Size = new System.Drawing.Size(96, 24);
		this.chkLnaHcurr.TabIndex = 14;
		this.chkLnaHcurr.Text = "LNA HCURR";
		this.chkLnaHcurr.CheckedChanged += new System.EventHandler(this.chkLnaHcurr_CheckedChanged);
		// 
		// chkCarrier
		// 
		this.chkCarrier.Location = new System.Drawing.Point(512, 64);
		this.chkCarrier.Name = "chkCarrier";
		this.chkCarrier.TabIndex = 15;
		this.chkCarrier.Text = "Carrier";
		this.chkCarrier.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chkCarrier_MouseUp);
		// 
		// TestMode
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(680, 478);
		this.Controls.Add(this.chkCarrier);
		this.Controls.Add(this.chkLnaHcurr);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.groupBox3);
		this.Controls.Add(this.udFrequency);
		this.Controls.Add(this.groupBox2);
		this.Controls.Add(this.udPower);
		this.Controls.Add(this.chkTxMode);
		this.Controls.Add(this.chkCE);
		this.Controls.Add(this.chkPowerUp);
		this.Controls.Add(this.groupBox1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.Name = "TestMode";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "TestMode";
		this.Closing += new System.ComponentModel.CancelEventHandler(this.TestMode_Closing);
		this.Load += new System.EventHandler(this.TestMode_Load);
		this.groupBox1.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.udPower)).EndInit();
		this.groupBox2.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.udFrequency)).EndInit();
		this.groupBox3.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.udEndFreq)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.udStartFreq)).EndInit();
		this.ResumeLayout(false);

	}
	#endregion

	/// <summary>
	/// Adds an entry to the list only; nothing is persisted until Save Config runs.
	/// </summary>
	private void btnNewConfig_Click(object sender, System.EventArgs e) {
		configView.NewAutoNameItem();
	}

	/// <summary>
	/// Like adding, removal reaches storage only when Save Config rewrites the count and names.
	/// </summary>
	private void btnDelConfig_Click(object sender, System.EventArgs e) {
		configView.RemoveSelectedItems();
	}

	/// <summary>
	/// OR 2 sets only the bit of value 2 and AND 253 (0xFD) clears only that bit, so the other
	/// config bits survive; for example 0x0B with the box cleared becomes 0x09.
	/// </summary>
	private void chkPowerUp_CheckedChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				bool bCE = chkCE.Checked;
				// CE is held low during the register write and raised afterwards only if the CE
				// box was checked before the change.
				if( bCE ){
					nrf24l01_.SetCE(0);
				}

				byte config;
				config = nrf24l01_.ReadConfig();
				if( chkPowerUp.Checked ){
					config |= 2;
				}
				else{
					config &= 253;
				}
				nrf24l01_.WriteConfig(config);

				if( bCE ){
					nrf24l01_.SetCE(1);
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// Mirrors the box straight onto the CE pin, with no register access.
	/// </summary>
	private void chkCE_CheckedChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				if( chkCE.Checked ){
					nrf24l01_.SetCE(1);
				}
				else{
					nrf24l01_.SetCE(0);
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// Transmit clears the bit of value 1 (AND 254) and receive sets it (OR 1), matching
	/// ReadDevice, which reads a clear bit as Tx. The Carrier box is usable only in Tx mode.
	/// </summary>
	private void chkTxMode_CheckedChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				bool bCE = chkCE.Checked;
				if( bCE ){
					nrf24l01_.SetCE(0);
				}

				byte config;
				config = nrf24l01_.ReadConfig();
				if( chkTxMode.Checked ){
					chkCarrier.Enabled = true;
					config &= 254;
				}
				else{
					chkCarrier.Enabled = false;
					config |= 1;
				}
				nrf24l01_.WriteConfig(config);

				if( bCE ){
					nrf24l01_.SetCE(1);
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// The designer limits this control to -18 through 0, with arrow steps of 6.
	/// </summary>
	private void udPower_ValueChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				bool bCE = chkCE.Checked;
				if( bCE ){
					nrf24l01_.SetCE(0);
				}

				nrf24l01_.WriteRfPower((int)udPower.Value);

				if( bCE ){
					nrf24l01_.SetCE(1);
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// Only the hardware radio has a handler; because both radios share groupBox2, choosing
	/// software clears this one, and the event then selects 0.
	/// </summary>
	private void radioHardwareSPI_CheckedChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				if( radioHardwareSPI.Checked ){
					fox_.SPISelect( 1 );
				}
				else{
					fox_.SPISelect( 0 );
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// Value is whole MHz, limited by the designer to 2400 through 2524.
	/// </summary>
	private void udFrequency_ValueChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				bool bCE = chkCE.Checked;
				if( bCE ){
					nrf24l01_.SetCE(0);
				}

				nrf24l01_.WriteRfFrequency((int)udFrequency.Value);

				bCE = chkCE.Checked;
				if( bCE ){
					nrf24l01_.SetCE(1);
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// Sets up continuous transmission. CE goes low, the device powers up with CRC off,
	/// auto-acknowledge is disabled, and a 5-byte address and 32-byte payload of 0xFF are loaded.
	/// The payload is then marked for reuse. With carrier true, CE is also pulsed high, low, high.
	/// </summary>
	private void CarrierConfig( bool carrier ){
		byte[] addressBytes;
		byte config;
		byte RfSetup;
		// One buffer filled with 0xFF serves as both the address, using its first 5 bytes, and the
		// payload, using all 32.
		addressBytes = new byte[32];
		// Set CE low
		nrf24l01_.SetCE(0);

		// PWR_UP = 1, EN_CRC = 0
		config = nrf24l01_.ReadConfig();
		// OR 2 sets the power-up bit and AND 247 (0xF7) clears only the bit of value 8; for
		// example 0x08 becomes 0x0A and then 0x02.
		config |= 2;
		config &= 247;
		nrf24l01_.WriteConfig(config);

		// PLL_LOCK = 1
		RfSetup = nrf24l01_.ReadRfSetup();
		// Sets the bit of value 0x10 and keeps the others.
		RfSetup |= (0x10);
		nrf24l01_.WriteRfSetup(RfSetup);
		
		for( int i = 0; i < 32; ++i ){
			addressBytes[i] = 0xff;
		}
		// Power comes from the control, not from the register.
		nrf24l01_.WriteRfPower((int)udPower.Value);

		// Disable Enhanced Shockburst
		nrf24l01_.WriteEnAA(0);
		// Set Address Width = 5 bytes
		nrf24l01_.WriteSetupAw( 5 );
		nrf24l01_.WriteTxAddr( addressBytes, 5 );
		// Set Payload Width = 32 bytes
		nrf24l01_.WriteTxPayload( addressBytes, 32 );

		// The Thread.Sleep calls block the UI thread for the CE timing, so the form does not
		// respond during the pulse.
		if( carrier ){
			// Set to user preferred frequency
			nrf24l01_.WriteRfFrequency((int)udFrequency.Value);
			// Set CE high
			nrf24l01_.SetCE(1);

			// Wait for at least 1ms = 1000us
			Thread.Sleep(1);

			// Make CE low
			nrf24l01_.SetCE(0);

			// Wait for at least 10ms = 10000us
			Thread.Sleep(10);

			// Make CE high
			nrf24l01_.SetCE(1);

			// The flag stops chkCE_CheckedChanged from issuing SetCE again; the box only mirrors
			// the pin state already set.
			bInit_ = true;
			chkCE.Checked = true;
			bInit_ = false;
		}
		else{
			bInit_ = true;
			chkCE.Checked = false;
			bInit_ = false;
		}

		// Recycle transmit payload
		nrf24l01_.ReuseTxPl();

		// The box shows the power-up bit set above without firing a second register write.
		bInit_ = true;
		chkPowerUp.Checked = true;
		bInit_ = false;
	}

	/// <summary>
	/// The larger bound always becomes starting: start 2400 and end 2480 give starting 2480 and
	/// ending 2400. The sweep call runs synchronously on the UI thread. CarrierConfig(false) leaves
	/// CE low before the sweep starts.
	/// </summary>
	private void btnSweep_Click(object sender, System.EventArgs e) {
		try{
			int starting, ending;
			if( udStartFreq.Value > udEndFreq.Value ){
				starting = (int)udStartFreq.Value;
				ending = (int)udEndFreq.Value;
			}
			else{
				ending = (int)udStartFreq.Value;
				starting = (int)udEndFreq.Value;
			}

			CarrierConfig( false );

			// if Tx mode, send data
			if( chkTxMode.Checked ){
				nrf24l01_.StartFrequencySweepTx( starting, ending );
			}
			// Rx mode, receive data
			else{
				nrf24l01_.StartFrequencySweepRx( starting, ending );
			}

			// Restores the controls that the carrier path disabled, without triggering handlers.
			bInit_ = true;
			chkCarrier.Checked = false;
			chkPowerUp.Enabled = true;
			chkCE.Enabled = true;
			chkTxMode.Enabled = true;
			bInit_ = false;
		}
		catch( Exception ex ){
			MessageBox.Show( this.Parent, ex.Message, "ERROR", 
				MessageBoxButtons.OK, MessageBoxIcon.Stop );
		}
	}

	/// <summary>
	/// Asks before loading the selected configuration unless "DoNotShowAgain" is stored as 1. Once
	/// that flag is set, a double-click does nothing. The flag is written whenever GetShowAgain is
	/// true, whatever the answer was.
	/// </summary>
	private void configView_DoubleClick(object sender, System.EventArgs e) {
		Configuration conf = new Configuration( "TestMode_conf" );
		int dontShow = conf.Read( "DoNotShowAgain", 0 );

		if( dontShow == 0 ){
			DoNotShowAgain diag1 = new DoNotShowAgain(
				"Question",
				"Do you want to read the configuration?" );
			DialogResult result1 = diag1.ShowDialog();

			if( result1 == DialogResult.Yes ){
				int index = configView.SelectedConfig();
				ReadConfig( configView.Items[index].Text );
			}

			if( diag1.GetShowAgain() ){
				conf.Write( "DoNotShowAgain", 1 );
			}
		}
	}

	/// <summary>
	/// Does not set bInit_, so every control whose value actually changes fires its handler and
	/// writes to the device. Missing keys default to 0, to 2400/2400/2524 for the frequencies, and
	/// to hardware SPI.
	/// </summary>
	private void ReadConfig( string name ){
		Configuration conf = new Configuration( "TestMode_" + name );

		if( conf.Read( "Power Up", 0 ) == 0 ){
			chkPowerUp.Checked = false;
		}
		else{
			chkPowerUp.Checked = true;
		}

		if( conf.Read( "CE", 0 ) == 0 ){
			chkCE.Checked = false;
		}
		else{
			chkCE.Checked = true;
		}

		if( conf.Read( "Tx Mode", 0 ) == 0 ){
			chkTxMode.Checked = false;
		}
		else{
			chkTxMode.Checked = true;
		}

		if( conf.Read( "LNA HCURR", 0 ) == 0 ){
			chkLnaHcurr.Checked = false;
		}
		else{
			chkLnaHcurr.Checked = true;
		}

		int val = conf.Read( "RF Power", 0 );
		udPower.Value = val;

		val = conf.Read( "RF Frequency", 2400 );
		udFrequency.Value = val;

		val = conf.Read( "Start Frequency", 2400 );
		udStartFreq.Value = val;

		val = conf.Read( "End Frequency", 2524 );
		udEndFreq.Value = val;

		// Only a stored 1 selects hardware; any other value selects software.
		if( conf.Read( "Hardware SPI", 1 ) == 1 ){
			radioHardwareSPI.Checked = true;
			radioSoftwareSPI.Checked = false;
		}
		else{
			radioHardwareSPI.Checked = false;
			radioSoftwareSPI.Checked = true;
		}
	}

	/// <summary>
	/// Writes each control under the same keys ReadConfig reads, with checkboxes stored as 1 or 0.
	/// </summary>
	private void SaveConfig( string name ){
		Configuration conf = new Configuration( "TestMode_" + name );

		if( chkPowerUp.Checked ){
			conf.Write( "Power Up", 1 );
		}
		else{
			conf.Write( "Power Up", 0 );
		}
		if( chkCE.Checked ){
			conf.Write( "CE", 1 );
		}
		else{
			conf.Write( "CE", 0 );
		}
		if( chkTxMode.Checked ){
			conf.Write( "Tx Mode", 1 );
		}
		else{
			conf.Write( "Tx Mode", 0 );
		}
		if( chkLnaHcurr.Checked ){
			conf.Write( "LNA HCURR", 1 );
		}
		else{
			conf.Write( "LNA HCURR", 0 );
		}

		conf.Write( "RF Power", (int) udPower.Value );
		conf.Write( "RF Frequency", (int) udFrequency.Value );
		conf.Write( "Start Frequency", (int) udStartFreq.Value );
		conf.Write( "End Frequency", (int) udEndFreq.Value );

		if( radioHardwareSPI.Checked ){
			conf.Write( "Hardware SPI", 1 );
		}
		else{
			conf.Write( "Hardware SPI", 0 );
		}
	}

	/// <summary>
	/// NumberOfConfigs defaults to 1 and each "ConfigN" defaults to its own key, so with nothing
	/// stored the list shows a single "Config0".
	/// </summary>
	private void ReadConfigs(){
		Configuration conf = new Configuration( "TestMode_conf" );

		int numConfigs = conf.Read("NumberOfConfigs", 1 );
		for( int count = 0; count < numConfigs; ++count ){
			string name = "Config" + count;
			string index = conf.Read( name, name );
			configView.Items.Add( index,  0 ); // icon 0 = file
		}

		int selected = conf.Read( "SelectedConfig", 0 );
		// A save with none selected keeps an older index, which may lie past the list's end.
		if( selected < configView.Items.Count ){
			configView.Items[selected].Selected = true;
		}
		// Gives the list focus so the restored selection is visible.
		configView.Select();
	}

	/// <summary>
	/// Holds bInit_ for the whole block, so copying registers into the controls writes nothing
	/// back. CE is forced low on both the box and the pin first. Power-up is read from the bit of
	/// value 2, transmit from a clear bit of value 1, and LNA from the bit of value 1 in RF setup.
	/// </summary>
	private void ReadDevice(){
		try{
			bInit_ = true;
			chkCE.Checked = false;
			nrf24l01_.SetCE(0);
		
			byte config;
			config = nrf24l01_.ReadConfig();
			if( ( config & 2 ) != 0 ){
				chkPowerUp.Checked = true;
			}
			else{
				chkPowerUp.Checked = false;
			}
			if( ( config & 1 ) == 0 ){
				chkCarrier.Enabled = true;
				chkTxMode.Checked = true;
			}
			else{
				chkCarrier.Enabled = false;
				chkTxMode.Checked = false;
			}

			// LNA HCURR, RF Front end gain and level, Datarate
			byte RfSetup;
			RfSetup = nrf24l01_.ReadRfSetup();
			if( ( RfSetup & 1 ) != 0 ){
				chkLnaHcurr.Checked = true;
			}
			else{
				chkLnaHcurr.Checked = false;
			}

			// RF Power
			int power;
			power = nrf24l01_.ReadRfPower();
			udPower.Value = power;

			// RF Frequency
			int frequency;
			frequency = nrf24l01_.ReadRfFrequency();
			udFrequency.Value = frequency;

			bInit_ = false;
		}
		catch( Exception ex ){
			MessageBox.Show( this.Parent, ex.Message, "ERROR", 
				MessageBoxButtons.OK, MessageBoxIcon.Stop );
		}
	}

	/// <summary>
	/// Device state is read before the saved list and before test mode is entered. The catch clears
	/// bInit_ so the handlers keep working after a failure.
	/// </summary>
	private void TestMode_Load(object sender, System.EventArgs e) {
		ReadDevice();
		ReadConfigs();

		// Enter test mode, 1 = on
		try{
			fox_.EnterTestMode(1);
			bInit_ = true;
			radioHardwareSPI.Checked = true;
			radioSoftwareSPI.Checked = false;
			fox_.SPISelect( 1 );
			bInit_ = false;
		}
		catch( Exception ex ){
			// Clears the flag in case the exception came after it was set.
			bInit_ = false;
			MessageBox.Show( this.Parent, ex.Message, "ERROR", 
				MessageBoxButtons.OK, MessageBoxIcon.Stop );
		}
	}

	private void chkLnaHcurr_CheckedChanged(object sender, System.EventArgs e) {
		if( ! bInit_ ){
			try{
				bool bCE = chkCE.Checked;
				if( bCE ){
					nrf24l01_.SetCE(0);
				}

				byte RfSetup;
				RfSetup = nrf24l01_.ReadRfSetup();
				if( chkLnaHcurr.Checked ){
					RfSetup |= 1;
				}
				else{
					RfSetup &= 254;
				}
				nrf24l01_.WriteRfSetup(RfSetup);

				bCE = chkCE.Checked;
				if( bCE ){
					nrf24l01_.SetCE(1);
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}

	/// <summary>
	/// Rewrites the count and every name, but stores SelectedConfig and settings only for selected
	/// items; with several selected, the last index wins.
	/// </summary>
	private void btnSaveConfig_Click(object sender, System.EventArgs e) {
		Configuration conf = new Configuration( "TestMode_conf" );

		int numConfig = configView.Items.Count;
		conf.Write( "NumberOfConfigs", numConfig );

		for( int count = 0; count < numConfig; ++count ){
			string name = "Config" + count;
			conf.Write( name, configView.Items[count].Text );
			if( configView.Items[count].Selected ){
				conf.Write( "SelectedConfig", count );
				SaveConfig( configView.Items[count].Text );
			}
		}				
	}

	/// <summary>
	/// Runs on every close attempt and always leaves test mode.
	/// </summary>
	private void TestMode_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
		// Enter test mode, 0 = off
		fox_.EnterTestMode(0);
	}

	/// <summary>
	/// Handled on MouseUp rather than CheckedChanged, so only mouse clicks start or stop the
	/// carrier, and the programmatic Checked change in btnSweep_Click does not.
	/// </summary>
	private void chkCarrier_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e){
		if( ! bInit_ ){
			try{
				if( chkCarrier.Checked ){
					chkPowerUp.Enabled = false;
					chkCE.Enabled = false;
					chkTxMode.Enabled = false;
					// Repaints before CarrierConfig blocks the thread in its sleeps.
					chkCarrier.Update();
					Update();
					CarrierConfig( true );
				}
				else{
					// When the box was checked, this fires chkTxMode_CheckedChanged, which sets
					// receive mode and disables the Carrier box before the transmit FIFO is
					// flushed.
					chkTxMode.Checked = false;
					nrf24l01_.FlushTx();
					chkPowerUp.Enabled = true;
					chkCE.Enabled = true;
					chkTxMode.Enabled = true;
				}
			}
			catch( Exception ex ){
				MessageBox.Show( this.Parent, ex.Message, "ERROR", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop );
			}
		}
	}
}

}
