/*
 * Holds one nRF24L01 setup in its fields: the radio's role, its RF settings, a 16-byte channel
 * table and six pipe configurations. It moves that setup between named stored configurations, four
 * modeless editor windows and the device, reaching the device through the Fox object. Each editor
 * window is built from the current fields. A 250 ms timer notices when an editor has been
 * disposed, pulls its values back, and re-enables Start once no editor is open. Starting
 * communication mode writes registers and Fox settings to the device. For a primary receiver it
 * then spins a DoEvents loop that logs link events; stopping halts the device and reads its state
 * back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using foxutils;

namespace nrf24l01ec
{
	public class CommMode : System.Windows.Forms.Form
	{
		private Fox fox_;
		private ApplicationLayer appLayer_;
		private LinkEngine linkEngine_;
		private ShockBurst shockBurst_;
		private RFParameters rfParameters_;
		/// <summary>
		/// Indexed by pipe number 0-5. Entry 0 also carries the settings for the whole radio: CRC,
		/// TX payload and its length, retransmit values and address width.
		/// </summary>
		private PipeConfig[] pipesConfig_ = new PipeConfig[6];
		/// <summary>
		/// Saved under the keys "Channel 0" to "Channel 15" and sent to the device as a whole
		/// table.
		/// </summary>
		private byte[] channelTable_ = new byte[16];

		/// <summary>
		/// True for primary TX. It sets the number of pipes the code handles (1 for TX, 6 for RX)
		/// and the PRIM_RX bit.
		/// </summary>
		private bool primTx_;
		private bool useTimer_;
		/// <summary>
		/// Sent to WriteTransmitControl only while useTimer_ is true.
		/// </summary>
		private byte timerValue_;
		/// <summary>
		/// Set by CommMode_Load when the device is already receiving in communication mode; the
		/// next timer tick clears it and enters the logging loop.
		/// </summary>
		private bool enterCommMode_;

		private bool useHardwareSPI_;
		private bool lnaHCurr_;
		/// <summary>
		/// Drives the Start/Stop button text and whether the four editor buttons are enabled.
		/// </summary>
		private bool isCommMode_;
		/// <summary>
		/// Keeps DoCommMode looping; the Stop click and form closing clear it.
		/// </summary>
		private bool loopLogEvents_;

		private int rfFrequency_;
		private int rfPower_;
		/// <summary>
		/// Each editor window opened adds one. timer1_Tick subtracts one per window it finds
		/// disposed, never going below zero.
		/// </summary>
		private int openWindows_;    // for checking if modeless dialog boxes are closed
		private int deviceNum_;   // device number of FoxUtil server 1 or 2
		private bool freqAgility_;
		/// <summary>
		/// Becomes true only after ReadDevice has read back the full register set, not just the
		/// role. While false, Stop reads the device again.
		/// </summary>
		private bool deviceIsRead_;

		private ConfigView configView;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnNewConfig;
		private System.Windows.Forms.Button btnDelConfig;
		private System.Windows.Forms.ListBox listEvents;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Button btnApplication;
		private System.Windows.Forms.Button btnLinkEngine;
		private System.Windows.Forms.Button btnShockBurst;
		private System.Windows.Forms.Button btnRFParams;
		private System.Windows.Forms.Button btnSaveConfig;
		private System.Windows.Forms.Button btnCommMode;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem mnuSaveEvents;
		private System.Windows.Forms.MenuItem mnuClearEvents;
		private System.Windows.Forms.CheckBox chkIgnoreEvents;
		private System.Windows.Forms.Label lblEvents;
		private System.ComponentModel.IContainer components;

		public CommMode()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The device number is taken from Fox before the editor windows need it, and the six pipe
		/// entries are created with their own index.
		/// </summary>
		public CommMode(ref Fox fox)
		{
			InitializeComponent();
			fox_ = fox;
			deviceNum_ = fox_.GetDeviceInt();
			for (int i = 0; i < 6; i++)
				pipesConfig_[i] = new PipeConfig(i);
			SetDefaults();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CommMode));
			this.configView = new nrf24l01ec.ConfigView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnSaveConfig = new System.Windows.Forms.Button();
			this.btnDelConfig = new System.Windows.Forms.Button();
			this.btnNewConfig = new System.Windows.Forms.Button();
			this.listEvents = new System.Windows.Forms.ListBox();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.mnuSaveEvents = new System.Windows.Forms.MenuItem();
			this.mnuClearEvents = new System.Windows.Forms.MenuItem();
			this.lblEvents = new System.Windows.Forms.Label();
			this.btnApplication = new System.Windows.Forms.Button();
			this.btnLinkEngine = new System.Windows.Forms.Button();
			this.btnShockBurst = new System.Windows.Forms.Button();
			this.btnRFParams = new System.Windows.Forms.Button();
			this.btnCommMode = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.chkIgnoreEvents = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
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
			// listEvents
			// 
			this.listEvents.ContextMenu = this.contextMenu1;
			this.listEvents.Location = new System.Drawing.Point(296, 368);
			this.listEvents.Name = "listEvents";
			this.listEvents.Size = new System.Drawing.Size(376, 95);
			this.listEvents.TabIndex = 2;
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.mnuSaveEvents,
																						 this.mnuClearEvents});
			// 
			// mnuSaveEvents
			// 
			this.mnuSaveEvents.Index = 0;
			this.mnuSaveEvents.Text = "&Save events...";
			this.mnuSaveEvents.Click += new System.EventHandler(this.mnuSaveEvents_Click);
			// 
			// mnuClearEvents
			// 
			this.mnuClearEvents.Index = 1;
			this.mnuClearEvents.Text = "&Clear events";
			this.mnuClearEvents.Click += new System.EventHandler(this.mnuClearEvents_Click);
			// 
			// lblEvents
			// 
			this.lblEvents.AutoSize = true;
			this.lblEvents.Location = new System.Drawing.Point(296, 346);
			this.lblEvents.Name = "lblEvents";
			this.lblEvents.Size = new System.Drawing.Size(42, 16);
			this.lblEvents.TabIndex = 3;
			this.lblEvents.Text = "Events:";
			// 
			// btnApplication
			// 
			this.btnApplication.Location = new System.Drawing.Point(392, 32);
			this.btnApplication.Name = "btnApplication";
			this.btnApplication.Size = new System.Drawing.Size(160, 48);
			this.btnApplication.TabIndex = 4;
			this.btnApplication.Text = "Application";
			this.btnApplication.Click += new System.EventHandler(this.btnApplication_Click);
			// 
			// btnLinkEngine
			// 
			this.btnLinkEngine.Location = new System.Drawing.Point(392, 88);
			this.btnLinkEngine.Name = "btnLinkEngine";
			this.btnLinkEngine.Size = new System.Drawing.Size(160, 48);
			this.btnLinkEngine.TabIndex = 5;
			this.btnLinkEngine.Text = "Link Engine";
			this.btnLinkEngine.Click += new System.EventHandler(this.btnLinkEngine_Click);
			// 
			// btnShockBurst
			// 
			this.btnShockBurst.Location = new System.Drawing.Point(392, 144);
			this.btnShockBurst.Name = "btnShockBurst";
			this.btnShockBurst.Size = new System.Drawing.Size(160, 48);
			this.btnShockBurst.TabIndex = 6;
			this.btnShockBurst.Text = "ShockBurst";
			this.btnShockBurst.Click += new System.EventHandler(this.btnShockBurst_Click);
			// 
			// btnRFParams
			// 
			this.btnRFParams.Location = new System.Drawing.Point(392, 200);
			this.btnRFParams.Name = "btnRFParams";
			this.btnRFParams.Size = new System.Drawing.Size(160, 48);
			this.btnRFParams.TabIndex = 7;
			this.btnRFParams.Text = "RF Parameters";
			this.btnRFParams.Click += new System.EventHandler(this.btnRFParams_Click);
			// 
			// btnCommMode
			// 
			this.btnCommMode.Location = new System.Drawing.Point(392, 280);
			this.btnCommMode.Name = "btnCommMode";
			this.btnCommMode.Size = new System.Drawing.Size(160, 48);
			this.btnCommMode.TabIndex = 8;
			this.btnCommMode.Text = "Start Communication Mode";
			this.btnCommMode.Click += new System.EventHandler(this.btnCommMode_Click);
			// 
			// timer1
			// 
			this.timer1.Interval = 250;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// chkIgnoreEvents
			// 
			this.chkIgnoreEvents.Location = new System.Drawing.Point(384, 340);
			this.chkIgnoreEvents.Name = "chkIgnoreEvents";
			this.chkIgnoreEvents.TabIndex = 9;
			this.chkIgnoreEvents.Text = "Ignore Events";
			// 
			// CommMode
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(680, 478);
			this.Controls.Add(this.chkIgnoreEvents);
			this.Controls.Add(this.btnCommMode);
			this.Controls.Add(this.btnRFParams);
			this.Controls.Add(this.btnShockBurst);
			this.Controls.Add(this.btnLinkEngine);
			this.Controls.Add(this.btnApplication);
			this.Controls.Add(this.lblEvents);
			this.Controls.Add(this.listEvents);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "CommMode";
			this.Text = "CommMode";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CommMode_Closing);
			this.Load += new System.EventHandler(this.CommMode_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Values used until ReadConfig or ReadDevice replaces them. rfPower_, useHardwareSPI_ and
		/// freqAgility_ keep their zero/false field defaults.
		/// </summary>
		private void SetDefaults()
		{
			primTx_ = true;
			useTimer_ = true;
			timerValue_ = 2;
			rfFrequency_ = 2400;
			lnaHCurr_ = true;
		}

		private void btnNewConfig_Click(object sender, System.EventArgs e)
		{
			configView.NewAutoNameItem();
		}

		private void btnDelConfig_Click(object sender, System.EventArgs e)
		{
			configView.RemoveSelectedItems();
		}

		/// <summary>
		/// The editor gets the current role, pipes, timer, agility and channel table. Its button
		/// and Start stay disabled until timer1_Tick finds the window disposed and takes the values
		/// back.
		/// </summary>
		private void btnApplication_Click(object sender, System.EventArgs e)
		{
			appLayer_ = new ApplicationLayer(primTx_, pipesConfig_, deviceNum_);
			appLayer_.SetUseTimer(useTimer_);
			appLayer_.SetTimer(timerValue_);
			appLayer_.SetFrequencyAgility(freqAgility_);
			appLayer_.SetChannelTable(channelTable_);
			btnApplication.Enabled = false;
			btnCommMode.Enabled = false;
			appLayer_.Show();
			openWindows_++;
			timer1.Enabled = true;
		}

		/// <summary>
		/// Only the pipe configuration comes back from this editor, in timer1_Tick.
		/// </summary>
		private void btnLinkEngine_Click(object sender, System.EventArgs e)
		{
			linkEngine_ = new LinkEngine(primTx_, freqAgility_, deviceNum_);
			linkEngine_.SetPipesConfig(pipesConfig_);
			btnCommMode.Enabled = false;
			btnLinkEngine.Enabled = false;
			linkEngine_.Show();
			openWindows_++;
			timer1.Enabled = true;
		}

		/// <summary>
		/// A primary TX checks only pipe 0; a primary RX checks all six. If any checked pipe uses
		/// auto-ack, CRC is switched on in pipe 0 and the editor is told CRC is required. For
		/// example, an RX with auto-ack only on pipe 3 stops at i = 3 with CRC forced on. The pipe
		/// array is passed by ref, so this editor edits this form's array, and timer1_Tick takes
		/// nothing else back from it.
		/// </summary>
		private void btnShockBurst_Click(object sender, System.EventArgs e)
		{
			bool crcNeeded = false;
			int lastPipeNum;

			if (primTx_ == true)
				lastPipeNum = 1;
			else
				lastPipeNum = 6;

			for (int i = 0; i < lastPipeNum; ++i)
			{
				if (pipesConfig_[i].autoAckEnabled == true)
				{
					pipesConfig_[0].crcEnabled = true;
					crcNeeded = true;
					break;
				}
			}

			shockBurst_ = new ShockBurst(primTx_, crcNeeded, deviceNum_, ref pipesConfig_);
			btnCommMode.Enabled = false;
			btnShockBurst.Enabled = false;
			shockBurst_.Show();
			openWindows_++;
			timer1.Enabled = true;
		}

		/// <summary>
		/// The values come back in timer1_Tick, which also stores the hardware SPI choice in
		/// Settings.
		/// </summary>
		private void btnRFParams_Click(object sender, System.EventArgs e)
		{
			rfParameters_ = new RFParameters(freqAgility_, deviceNum_);
			rfParameters_.SetHardwareSPI(useHardwareSPI_);
			rfParameters_.SetLNAHCURR(lnaHCurr_);
			rfParameters_.SetRFFrequency(rfFrequency_);
			rfParameters_.SetRFPower(rfPower_);
			btnCommMode.Enabled = false;
			btnRFParams.Enabled = false;
			rfParameters_.Show();
			openWindows_++;
			timer1.Enabled = true;
		}

		/// <summary>
		/// Fills the fields from the section "CommMode_" + name, using the same key names
		/// SaveConfig writes. It changes only fields and the Ignore Events box; the device sees the
		/// values at the next start.
		/// </summary>
		private void ReadConfig(string name)
		{
			string s1;
			string s2 = "CommMode_" + name;
			Configuration configCommMode = new Configuration(s2);

			primTx_ = configCommMode.Read("Primary TX", false);
			useTimer_ = configCommMode.Read("Use Timer", false);
			timerValue_ = (byte)configCommMode.Read("Timer Value", 2);
			useHardwareSPI_ = configCommMode.Read("Hardware SPI", true);
			lnaHCurr_ = configCommMode.Read("LNA HCURR", true);
			rfFrequency_ = configCommMode.Read("RF Frequency", 2400);
			rfPower_ = configCommMode.Read("RF Power", 0);
			// One key per channel table entry, "Channel 0" to "Channel 15". The byte cast keeps
			// only the low 8 bits of the stored value.
			for (int i = 0; i < channelTable_.Length; ++i)
			{
				s2 = "Channel " + i.ToString();
				channelTable_[i] = (byte)configCommMode.Read(s2, 0);
			}
			freqAgility_ = configCommMode.Read("Frequency Agility", true);
			// Per-pipe keys end in the pipe index, and address keys also carry the byte index,
			// e.g. "ADDR2_4" for byte 4 of pipe 2.
			for (int pipe = 0; pipe < 6; ++pipe)
			{
				for (int byteNum = 0; byteNum < 5; ++byteNum)
				{
					s1 = "ADDR" + pipe.ToString() + "_" + byteNum.ToString();
					// The current address byte is passed as the second argument, so the result
					// depends on what the array held before this read.
					pipesConfig_[pipe].address[byteNum] = (byte)configCommMode.Read(s1, pipesConfig_[pipe].address[byteNum]);
				}
				s1 = "Agility" + pipe.ToString();
				pipesConfig_[pipe].agilityEnabled = configCommMode.Read(s1, true);
				s1 = "Agility timer" + pipe.ToString();
				pipesConfig_[pipe].agilityTimer = (byte)configCommMode.Read(s1, 10);
				s1 = "Autoack" + pipe.ToString();
				pipesConfig_[pipe].autoAckEnabled = configCommMode.Read(s1, true);
				s1 = "Enable pipe" + pipe.ToString();
				pipesConfig_[pipe].isEnabled = configCommMode.Read(s1, true);
				s1 = "RX Payload Length" + pipe.ToString();
				pipesConfig_[pipe].rxPayloadLen = (byte)configCommMode.Read(s1, 32);
			}
			// These radio-wide values exist only once, in pipe entry 0.
			pipesConfig_[0].crc16Bits = configCommMode.Read("CRC16Bits", true);
			pipesConfig_[0].crcEnabled = configCommMode.Read("Enable CRC", true);
			pipesConfig_[0].txPayloadLen = (byte)configCommMode.Read("TX Payload Length", 32);
			pipesConfig_[0].retranCounter = (byte)configCommMode.Read("Retransmit Counter", 3);
			pipesConfig_[0].retranDelay = (byte)configCommMode.Read("Retransmit Delay", 0);
			pipesConfig_[0].addressWidth = configCommMode.Read("Address width", 5);
			for (int i = 0; i < 32; ++i)
			{
				s1 = "Payload Byte" + i.ToString();
				pipesConfig_[0].payload[i] = (byte)configCommMode.Read(s1, 0);
			}
			chkIgnoreEvents.Checked = configCommMode.Read("Ignore Events", false);
		}

		/// <summary>
		/// Mirror of ReadConfig. Any key renamed here must be renamed there too, or saved values
		/// stop being read back.
		/// </summary>
		private void SaveConfig(string name)
		{
			string s1;
			string s2 = "CommMode_" + name;
			Configuration configCommMode = new Configuration(s2);

			
			configCommMode.Write("Primary TX", primTx_);
			configCommMode.Write("Use Timer", useTimer_);
			configCommMode.Write("Timer Value", timerValue_);
			configCommMode.Write("Hardware SPI", useHardwareSPI_);
			configCommMode.Write("LNA HCURR", lnaHCurr_);
			configCommMode.Write("RF Frequency", rfFrequency_);
			configCommMode.Write("RF Power", rfPower_);
			for (int i = 0; i < channelTable_.Length; ++i)
			{
				s2 = "Channel " + i.ToString();
				configCommMode.Write(s2, channelTable_[i]);
			}
			for (int pipe = 0; pipe < 6; ++pipe)
			{
				for (int byteNum = 0; byteNum < 5; ++byteNum)
				{
					s1 = "ADDR" + pipe.ToString() + "_" + byteNum.ToString();
					configCommMode.Write(s1, pipesConfig_[pipe].address[byteNum]);
				}
				s1 = "Agility" + pipe.ToString();
				configCommMode.Write(s1, pipesConfig_[pipe].agilityEnabled);
				s1 = "Agility timer" + pipe.ToString();
				configCommMode.Write(s1, pipesConfig_[pipe].agilityTimer);
				s1 = "Autoack" + pipe.ToString();
				configCommMode.Write(s1, pipesConfig_[pipe].autoAckEnabled);
				s1 = "Enable pipe" + pipe.ToString();
				configCommMode.Write(s1, pipesConfig_[pipe].isEnabled);
				s1 = "RX Payload Length" + pipe.ToString();
				configCommMode.Write(s1, pipesConfig_[pipe].rxPayloadLen);
			}
			configCommMode.Write("CRC16Bits", pipesConfig_[0].crc16Bits);
			configCommMode.Write("Enable CRC", pipesConfig_[0].crcEnabled);
			configCommMode.Write("TX Payload Length", pipesConfig_[0].txPayloadLen);
			configCommMode.Write("Retransmit Counter", pipesConfig_[0].retranCounter);
			configCommMode.Write("Retransmit Delay", pipesConfig_[0].retranDelay);
			configCommMode.Write("Address width", pipesConfig_[0].addressWidth);
			configCommMode.Write("Frequency Agility", freqAgility_);
			for (int i = 0; i < 32; ++i)
			{
				s1 = "Payload Byte" + i.ToString();
				configCommMode.Write(s1, pipesConfig_[0].payload[i]);
			}
			configCommMode.Write("Ignore Events", chkIgnoreEvents.Checked);
		}

		/// <summary>
		/// The list of configuration names lives in section "CommMode_conf" as "NumberOfConfigs"
		/// plus "Config0" to "ConfigN-1". Each name is read with its own key as the second
		/// argument.
		/// </summary>
		private void ReadSettings()
		{
			string s1, s2;
			int i, j;

			Configuration configCommMode = new Configuration("CommMode_conf");

			j = configCommMode.Read("NumberOfConfigs", 1);
			for (i = 0; i < j; i++)
			{
				s1 = "Config" + i.ToString();
				s2 = configCommMode.Read(s1, s1);
				configView.Items.Add(s2, 0);
			}
			j = configCommMode.Read("SelectedConfig", 0);
			// A save with none selected keeps an older index, which may lie past the list's end.
			if (j < configView.Items.Count)
				configView.Items[j].Selected = true;
			configView.Select();
		}

		/// <summary>
		/// Writes every name, but stores the contents of a configuration, and the SelectedConfig
		/// index, only for selected items. With several items selected, each is saved and the last
		/// index written remains.
		/// </summary>
		private void SaveSettings()
		{
			string s1;
			int i;

			Configuration configCommMode = new Configuration("CommMode_conf");
			int num = configView.Items.Count;
			configCommMode.Write("NumberOfConfigs", num);
			for(i = 0; i < num; i++)
			{
				s1 = "Config" + i.ToString();
				configCommMode.Write(s1, configView.Items[i].Text);
				if (configView.Items[i].Selected == true)
				{
					configCommMode.Write("SelectedConfig", i);
					SaveConfig(configView.Items[i].Text);
				}
			}
		}

		private void btnSaveConfig_Click(object sender, System.EventArgs e)
		{
			SaveSettings();
		}

		/// <summary>
		/// Writes the whole setup to the device and then starts communication mode. The
		/// role-specific blocks depend on primTx_, so a role change must reach this field before
		/// the call.
		/// </summary>
		private void StartCommunicationMode()
		{
			byte regValue;

			Nrf24l01 nrf24l01 = new Nrf24l01(ref fox_);

			fox_.UpdateDevice();    // needed since debug mode may have changed the state
			// Gives the device time to settle after UpdateDevice before SPI is selected.
			Thread.Sleep(100);
			if (useHardwareSPI_)
			{
				fox_.SPISelect(1);      // hardware SPI
			}
			else
			{
				fox_.SPISelect(0);      // GPIO
			}
			nrf24l01.WriteRfPower(rfPower_);
			nrf24l01.WriteRfFrequency(rfFrequency_);
			nrf24l01.WriteLNAHCURR(lnaHCurr_);
			nrf24l01.WriteSetupAw((byte)pipesConfig_[0].addressWidth);

			regValue = nrf24l01.ReadConfig();
			// 0xf3 clears CRCO and EN_CRC and keeps the other bits. For example, 0x0F becomes
			// 0x03, stays 0x03 after PWR_UP, and returns to 0x0F with 16-bit CRC, or 0x0E for TX.
			regValue = (byte)(regValue & 0xf3);
			regValue = (byte)(regValue | 2);      // set PWR_UP

			if(pipesConfig_[0].crcEnabled == true)
			{
				regValue = (byte)(regValue | 8);        // set EN_CRC
				if(pipesConfig_[0].crc16Bits == true)
				{
					regValue = (byte)(regValue | 4);    // set CRCO
				}
			}

			if(primTx_ == true)
			{
				regValue = (byte)(regValue & 0xfe);     // set PRIM_RX to 0
			}
			else
			{
				regValue = (byte)(regValue | 1);        // set PRIM_RX to 1
			}
			nrf24l01.WriteConfig(regValue);

			byte n;
			if(primTx_ == true)
			{
				n = 1;
			}
			else
			{
				n = 6;
			}

			byte pipe;
			if(primTx_ == true)
			{
				// TX_ADDR and RX_ADDR_P0 get the same address so auto-ack replies can arrive on
				// pipe 0.
				nrf24l01.WriteTxAddr(pipesConfig_[0].address, pipesConfig_[0].addressWidth);
				nrf24l01.WriteRxAddrPn(0, pipesConfig_[0].address, pipesConfig_[0].addressWidth);
				fox_.WriteTxPayload(pipesConfig_[0].payload, pipesConfig_[0].txPayloadLen);
				regValue = pipesConfig_[0].retranDelay;
				// Delay goes in the high nibble and count in the low nibble: delay 2 with count 3
				// gives 0x23.
				regValue = (byte)(regValue << 4);
				regValue = (byte)(regValue | pipesConfig_[0].retranCounter);
				nrf24l01.WriteSetupRetr(regValue);

			}
			else
			{
				for(pipe = 0; pipe < n; ++pipe)
				{
					fox_.WriteRxPayloadLength(pipe, pipesConfig_[pipe].rxPayloadLen);
					// Pipes 0 and 1 take a full-width address. On the nRF24L01, pipes 2-5 hold one
					// byte and share the upper bytes with pipe 1, so only address[0] is sent.
					if (pipe < 2)
						nrf24l01.WriteRxAddrPn(pipe, pipesConfig_[pipe].address, pipesConfig_[0].addressWidth);
					else
					{
						byte[] address = new byte[1];
						address[0] = pipesConfig_[pipe].address[0];
						nrf24l01.WriteRxAddrPn(pipe, address, 1);
					}
				}
			}

			fox_.WriteChannelTable(channelTable_);
			if(useTimer_)
			{
				fox_.WriteTransmitControl(false, timerValue_);
			}
			else
			{
				fox_.WriteTransmitControl(true, 0);
			}
			byte enAA = 0, enRxAddr = 0, onOff = 1;

			fox_.WriteFrequencyAgility(freqAgility_);

			// Bit i stands for pipe i. For an RX with pipes 0, 1 and 3 enabled, enRxAddr ends as
			// 0x0B; a TX only ever sets bit 0. A disabled agility is sent as timer value 0.
			for(byte i = 0; i < n; ++i)
			{
				if (pipesConfig_[i].isEnabled)
					enRxAddr = (byte)(enRxAddr | onOff);
				if(pipesConfig_[i].autoAckEnabled)
					enAA = (byte)(enAA | onOff);
				onOff = (byte)(onOff << 1);
				if (pipesConfig_[i].agilityEnabled)
					fox_.WritePipeFrequencyAgility(i, pipesConfig_[i].agilityTimer);
				else
					fox_.WritePipeFrequencyAgility(i, 0);
			}
			nrf24l01.WriteEnAA(enAA);
			nrf24l01.WriteEnRxAddr(enRxAddr);

			if (primTx_)
				fox_.StartCommunicationMode(0);     // primary TX
			else
				fox_.StartCommunicationMode(1);     // primary RX

		}

		/// <summary>
		/// Only the four editor buttons follow the mode. Start/Stop itself is enabled or disabled
		/// by the editor handlers and timer1_Tick.
		/// </summary>
		private void ChangeButtonStatus()
		{
			if(isCommMode_ == true)
			{
				btnCommMode.Text = "Stop Communication Mode";
			}
			else
			{
				btnCommMode.Text = "Start Communication Mode";
			}
			btnApplication.Enabled = !isCommMode_;
			btnLinkEngine.Enabled = !isCommMode_;
			btnShockBurst.Enabled = !isCommMode_;
			btnRFParams.Enabled = !isCommMode_;
		}

		/// <summary>
		/// A status of 0 means nothing to report, 1 means link lost, and any other value means link
		/// established. A time count of 42 on channel 7 gives "00042, &lt;local time&gt; Link lost
		/// on channel 7". Each new line is inserted at the top.
		/// </summary>
		private void ReportLinkStatus()
		{
			byte status = 0;
			byte channel = 0;
			uint timeCount = 0;

			fox_.ReadLinkStatusNC(ref status, ref channel, ref timeCount);

			if(status != 0)
			{
				DateTime now = DateTime.Now;
				string s = timeCount.ToString("D5") + ", " + now.ToString();
				if(status == 1)     // link lost
				{
					s = s + " Link lost on channel ";
				}
				else
				{
					s = s + " Link established on channel ";
				}
				s = s + channel;

				listEvents.Items.Insert(0, s);
				// The menu items are disabled after a clear, so the first new event turns them
				// back on.
				if(mnuClearEvents.Enabled == false)
				{
					mnuSaveEvents.Enabled = true;
					mnuClearEvents.Enabled = true;
				}				
			}
		}

		/// <summary>
		/// Runs on the UI thread. A TX leaves the flag as it is, so the loop normally returns at
		/// once. For an RX, DoEvents lets the Stop click and form closing run inside the loop; they
		/// end it by clearing loopLogEvents_.
		/// </summary>
		private void DoCommMode()
		{
			if(primTx_ == false)
				loopLogEvents_ = true;
			while(loopLogEvents_)
			{
				Application.DoEvents();
				if (chkIgnoreEvents.Checked == false)
				{
					// Read the link status if RX buffer is not empty
					if (fox_.CheckRXQueue() > 1)
						ReportLinkStatus();
				}
			}
		}

		/// <summary>
		/// The Start handler stays inside DoCommMode until a later Stop click, handled within
		/// DoEvents, clears the loop flag. Then both handlers return.
		/// </summary>
		private void btnCommMode_Click(object sender, System.EventArgs e)
		{
			if(isCommMode_ == false)
			{
				StartCommunicationMode();
				isCommMode_ = true;
				ChangeButtonStatus();
				DoCommMode();
			}
			else
			{
				fox_.StopCommunicationMode();
				isCommMode_ = false;
				loopLogEvents_ = false;
				ChangeButtonStatus();
				// ReadDevice returns early while the device is in communication mode, so the full
				// read can be due only now, after the stop.
				if (deviceIsRead_ == false)
				{
					try
					{
						ReadDevice();
					}
					catch(Exception ex)
					{
						MessageBox.Show(this.Parent, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			} 
		}

		/// <summary>
		/// A status of 2 or more means not in communication mode; 0 means primary TX; 1 means
		/// primary RX. While in the mode, only the role is taken and the registers are left unread.
		/// </summary>
		private void ReadDevice()
		{
			Nrf24l01 nrf24l01 = new Nrf24l01(ref fox_);
			byte commMode;

			if (useHardwareSPI_)
			{
				fox_.SPISelect(1);      // hardware SPI
			}
			else
			{
				fox_.SPISelect(0);      // GPIO
			}
			commMode = fox_.ReadCommModeStatus();
			if(commMode >= 2)
				isCommMode_ = false;
			else
				isCommMode_ = true;
			ChangeButtonStatus();
			if(isCommMode_ == true)
			{
				if(commMode == 0)
				{
					primTx_ = true;
				}
				else
				{
					primTx_ = false;
				}
				return;
			}
			else
			{
				rfPower_ = nrf24l01.ReadRfPower();
				rfFrequency_ = nrf24l01.ReadRfFrequency();
				lnaHCurr_ = nrf24l01.ReadLNAHCURR();
				pipesConfig_[0].addressWidth = nrf24l01.ReadSetupAw();
				// The width is held to 3-5: a read of 2 becomes 3 and a read of 7 becomes 5.
				if(pipesConfig_[0].addressWidth < 3)
					pipesConfig_[0].addressWidth = 3;
				if(pipesConfig_[0].addressWidth > 5)
					pipesConfig_[0].addressWidth = 5;
				byte config = nrf24l01.ReadConfig();
				// Reverses the CONFIG bits that StartCommunicationMode sets: bit 0 PRIM_RX, bit 3
				// EN_CRC, bit 2 CRCO.
				if((config & 1) == 0)
					primTx_ = true;
				else
					primTx_ = false;
				if((config & 8) == 0)
					pipesConfig_[0].crcEnabled = false;
				else
					pipesConfig_[0].crcEnabled = true;
				if((config & 4) == 0)
					pipesConfig_[0].crc16Bits = false;
				else
					pipesConfig_[0].crc16Bits = true;
				nrf24l01.ReadTxAddr(pipesConfig_[0].address, pipesConfig_[0].addressWidth);
				pipesConfig_[0].txPayloadLen = fox_.ReadTxPayload(pipesConfig_[0].payload);
				config = nrf24l01.ReadSetupRetr();
				// Splits SETUP_RETR the way it is built on start: 0x23 gives counter 3 and delay
				// 2.
				pipesConfig_[0].retranCounter = (byte)(config & 0xf);
				pipesConfig_[0].retranDelay = (byte)(config >> 4);
				byte enAA = nrf24l01.ReadEnAA();
				byte enRxAddr = nrf24l01.ReadEnRxAddr();
				byte onOff = 0x01;
				byte[] b = new byte[1];
				freqAgility_ = fox_.ReadFrequencyAgility();
				// All six pipes are read whatever the role. Bit i of each mask gives pipe i's
				// enabled and auto-ack flags.
				for (byte pipe = 0; pipe < 6; ++pipe)
				{
					if(pipe < 2)
						nrf24l01.ReadRxAddrPn(pipe, pipesConfig_[pipe].address, pipesConfig_[0].addressWidth);
					else
					{
						nrf24l01.ReadRxAddrPn(pipe, b, 1);
						pipesConfig_[pipe].address[0] = b[0];
					}
					pipesConfig_[pipe].rxPayloadLen = fox_.ReadRxPayloadLength(pipe);
					if((enRxAddr & onOff) == 0)
						pipesConfig_[pipe].isEnabled = false;
					else
						pipesConfig_[pipe].isEnabled = true;
					if((enAA & onOff) == 0)
						pipesConfig_[pipe].autoAckEnabled = false;
					else
						pipesConfig_[pipe].autoAckEnabled = true;
					onOff = (byte)(onOff << 1);
					pipesConfig_[pipe].agilityTimer = fox_.ReadPipeFrequencyAgility(pipe);
					// A timer of 0 means agility is off; larger values are held to at most 60, so
					// 90 becomes 60.
					if (pipesConfig_[pipe].agilityTimer == 0)
						pipesConfig_[pipe].agilityEnabled = false;
					else
					{
						if (pipesConfig_[pipe].agilityTimer > 60)
							pipesConfig_[pipe].agilityTimer = 60;
						pipesConfig_[pipe].agilityEnabled = true;
					}
				}
				bool tCntrlFoxN = false;
				byte tCntrlTimeout = 0;
				fox_.ReadTransmitControl(ref tCntrlFoxN, ref tCntrlTimeout);
				// A true flag means no timer, matching WriteTransmitControl(true, 0) in
				// StartCommunicationMode.
				if(tCntrlFoxN == true)
					useTimer_ = false;
				else
				{
					useTimer_ = true;
					timerValue_ = tCntrlTimeout;
				}
				fox_.ReadChannelTable(channelTable_);
				deviceIsRead_ = true;
			}
		}

		/// <summary>
		/// Loads the configuration names, then the SPI choice and Ignore Events from Settings, then
		/// the device state. The SPI choice is needed before ReadDevice selects the SPI mode.
		/// </summary>
		private void CommMode_Load(object sender, System.EventArgs e)
		{
			ReadSettings();
			Settings settings = new Settings();
			useHardwareSPI_ = settings.Get("Settings", "UseHardwareSPI", true);
			chkIgnoreEvents.Checked = settings.Get("Settings", "Ignore Events", false);
			try
			{
				ReadDevice();
				if(primTx_ == true)
				{
					listEvents.Hide();
					chkIgnoreEvents.Hide();
					lblEvents.Hide();
				}
				else
				{
					// The device is already receiving. The timer starts the logging loop on its
					// first tick, after Load has returned and the window can show.
					if(isCommMode_ == true)
					{
						enterCommMode_ = true;
						timer1.Interval = 500;
						timer1.Enabled = true;
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this.Parent, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Asks before loading the selected configuration. Once "DoNotShowAgain" is stored as 1,
		/// the whole body is skipped, so double-clicking no longer loads anything.
		/// </summary>
		private void configView_DoubleClick(object sender, System.EventArgs e)
		{
			int i;
			DialogResult result;

			Configuration configCommMode = new Configuration("CommMode_conf");
			i = configCommMode.Read("DoNotShowAgain", 0);
			if (i == 0)
			{
				DoNotShowAgain dontShow = new DoNotShowAgain("Question", "Do you want to read the configuration?");
				result = dontShow.ShowDialog();
				if(result == DialogResult.Yes)
				{
					i = configView.SelectedConfig();
					ReadConfig(configView.Items[i].Text);
				}
				if(dontShow.GetShowAgain() == true)
				{
					configCommMode.Write("DoNotShowAgain", 1);
				}
			}
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// A one-shot entry into the logging loop from CommMode_Load; the timer is stopped
			// first so no further ticks run during the loop.
			if(enterCommMode_ == true)
			{
				timer1.Enabled = false;
				enterCommMode_ = false;
				DoCommMode();
				return;
			}

			if((appLayer_ != null) && (appLayer_.IsDisposed == true))
			{
				// Get data from the closed app layer
				appLayer_.GetChannelTable(channelTable_);
				primTx_ = appLayer_.GetPrimTx();
				useTimer_ = appLayer_.GetUseTimer();
				timerValue_ = (byte)appLayer_.GetTimer();
				appLayer_.GetPipesConfig(pipesConfig_);
				freqAgility_ = appLayer_.GetFrequencyAgility();
				appLayer_ = null;
				btnApplication.Enabled = true;

				// A role change made in the Application editor shows or hides the event controls,
				// which only a receiver uses.
				if(primTx_ == true)
				{
					listEvents.Hide();
					chkIgnoreEvents.Hide();
					lblEvents.Hide();
				}
				else
				{
					listEvents.Show();
					chkIgnoreEvents.Show();
					lblEvents.Show();
				}
				if(openWindows_ > 0)
				{
					openWindows_--;
				}
			}
			if((linkEngine_ != null) && (linkEngine_.IsDisposed == true))
			{
				linkEngine_.GetPipesConfig(pipesConfig_);
				linkEngine_ = null;
				btnLinkEngine.Enabled = true;
				if(openWindows_ > 0)
				{
					openWindows_--;
				}
			}
			// Nothing is copied back here, because this editor worked on pipesConfig_ itself.
			if((shockBurst_ != null) && (shockBurst_.IsDisposed == true))
			{
				shockBurst_ = null;
				btnShockBurst.Enabled = true;
				if(openWindows_ > 0)
				{
					openWindows_--;
				}
			}
			if((rfParameters_ != null) && (rfParameters_.IsDisposed == true))
			{
				useHardwareSPI_ = rfParameters_.GetHardwareSPI();
				Settings settings = new Settings();
				settings.Save("Settings", "UseHardwareSPI", useHardwareSPI_);
				lnaHCurr_ = rfParameters_.GetLNAHCURR();
				rfFrequency_ = rfParameters_.GetRFFrequency();
				rfPower_ = rfParameters_.GetRFPower();

				rfParameters_ = null;
				btnRFParams.Enabled = true;
				if(openWindows_ > 0)
				{
					openWindows_--;
				}
			}
			// Polling ends, and Start is enabled again, only when every editor opened has been
			// seen closed.
			if(openWindows_ == 0)
			{
				timer1.Enabled = false;
				btnCommMode.Enabled = true;
			}
		}

		private void mnuSaveEvents_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			saveFileDialog.RestoreDirectory = true;
			if(saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// Writes the lines in list order, which is newest first.
				using (StreamWriter sw = File.CreateText(saveFileDialog.FileName))
				{
					for(int i = 0; i < listEvents.Items.Count; ++i)
					{
						string s = listEvents.Items[i].ToString();
						sw.WriteLine(s);
					}
					sw.Flush();
					sw.Close();
				}
			}
		}

		private void mnuClearEvents_Click(object sender, System.EventArgs e)
		{
			listEvents.Items.Clear();
			mnuClearEvents.Enabled = false;
			mnuSaveEvents.Enabled = false;
		}

		private void CommMode_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Lets a running DoCommMode loop end. Ignore Events is stored globally here as well as
			// in each saved configuration.
			loopLogEvents_ = false;
			Settings settings = new Settings();
			settings.Save("Settings", "Ignore Events", chkIgnoreEvents.Checked);
		}
	}
}
