/*
 * A borderless form page for editing a 3 to 5 byte address, the CRC setting and a payload of 1 to
 * 32 bytes; the owner reads and writes these through the public Get and Set methods. The
 * constructor locks controls according to the pipe number and forceCrc, and builds per-byte hex
 * boxes only when primTx is true. The udNumBytes count, the ReadOnly flags of the byte boxes and
 * the length of txtBytes are kept in step by event handlers. pgmUpdate_ mutes
 * udNumBytes_ValueChanged while code sets the count. Hex entries go through ValidateHexByteBox,
 * which flags errors on errorProvider1 and falls back to a default.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nrf24l01ec
{
	public class ShockBurstPage : System.Windows.Forms.Form
	{
		private bool useString_;
		public ShockBurstPage(bool forceCrc, bool primTx, int nPipe)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			forceCrc_ = forceCrc;
			pgmUpdate_ = false;
			chkEnableCrc.Checked     = true;
			radio8Bits.Checked       = true;
			if (forceCrc_)
                chkEnableCrc.Enabled = false;
			// Any pipe other than 0 gets a fixed width and CRC setting, and pipes above 1 may edit
			// only address byte 0.
			nPipe_ = nPipe;
			if (nPipe_ != 0)
			{
				udAW.Enabled = false;
				chkEnableCrc.Enabled = false;
				radio16Bits.Enabled = false;
				radio8Bits.Enabled = false;
			}

			if (nPipe_ > 1)
			{
				ADDR4.ReadOnly = true;
				ADDR3.ReadOnly = true;
				ADDR2.ReadOnly = true;
				ADDR1.ReadOnly = true;
			}

			useString_ = false;
			radioBytes.Checked = true;
			udNumBytes.Value = 32;
			// This fires udAW_ValueChanged while aw_ is still 0, so empty ADDR3 and ADDR4 are
			// filled with "0".
			udAW.Value = 5;
			aw_ = 5;
			// Setting the count to 32 above ran its handler before payloadBytes existed, so it
			// returned early. UpdatePayloadControls then counts 32 editable new boxes and keeps
			// the count at 32. Without primTx, payloadBytes stays null.
			if (primTx)
			{
				InitializePayloadControls();
				UpdatePayloadControls();
			}
			else
			{
				txtBytes.Hide();
				radioString.Hide();
				radioBytes.Hide();
				lblPayload.Hide();
			}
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
			this.ADDR4 = new System.Windows.Forms.TextBox();
			this.ADDR0 = new System.Windows.Forms.TextBox();
			this.ADDR1 = new System.Windows.Forms.TextBox();
			this.ADDR2 = new System.Windows.Forms.TextBox();
			this.ADDR3 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.udAW = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label8 = new System.Windows.Forms.Label();
			this.lblPayload = new System.Windows.Forms.Label();
			this.txtBytes = new System.Windows.Forms.TextBox();
			this.udNumBytes = new System.Windows.Forms.NumericUpDown();
			this.radioBytes = new System.Windows.Forms.RadioButton();
			this.radioString = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkEnableCrc = new System.Windows.Forms.CheckBox();
			this.radio16Bits = new System.Windows.Forms.RadioButton();
			this.radio8Bits = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.udAW.BeginInit();
			this.groupBox2.SuspendLayout();
			this.udNumBytes.BeginInit();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// ADDR4
			// 
			this.ADDR4.Location = new System.Drawing.Point(104, 32);
			this.ADDR4.Name = "ADDR4";
			this.ADDR4.Size = new System.Drawing.Size(24, 20);
			this.ADDR4.TabIndex = 0;
			this.ADDR4.Text = "";
			this.ADDR4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ADDR4.TextChanged += new System.EventHandler(this.ADDRn_TextChanged);
			// 
			// ADDR0
			// 
			this.ADDR0.Location = new System.Drawing.Point(200, 32);
			this.ADDR0.Name = "ADDR0";
			this.ADDR0.Size = new System.Drawing.Size(24, 20);
			this.ADDR0.TabIndex = 4;
			this.ADDR0.Text = "";
			this.ADDR0.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ADDR0.TextChanged += new System.EventHandler(this.ADDRn_TextChanged);
			// 
			// ADDR1
			// 
			this.ADDR1.Location = new System.Drawing.Point(176, 32);
			this.ADDR1.Name = "ADDR1";
			this.ADDR1.Size = new System.Drawing.Size(24, 20);
			this.ADDR1.TabIndex = 3;
			this.ADDR1.Text = "";
			this.ADDR1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ADDR1.TextChanged += new System.EventHandler(this.ADDRn_TextChanged);
			// 
			// ADDR2
			// 
			this.ADDR2.Location = new System.Drawing.Point(152, 32);
			this.ADDR2.Name = "ADDR2";
			this.ADDR2.Size = new System.Drawing.Size(24, 20);
			this.ADDR2.TabIndex = 2;
			this.ADDR2.Text = "";
			this.ADDR2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ADDR2.TextChanged += new System.EventHandler(this.ADDRn_TextChanged);
			// 
			// ADDR3
			// 
			this.ADDR3.Location = new System.Drawing.Point(128, 32);
			this.ADDR3.Name = "ADDR3";
			this.ADDR3.Size = new System.Drawing.Size(24, 20);
			this.ADDR3.TabIndex = 1;
			this.ADDR3.Text = "";
			this.ADDR3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ADDR3.TextChanged += new System.EventHandler(this.ADDRn_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(112, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(10, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "4";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(136, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(10, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "3";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(160, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(10, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "2";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(184, 56);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(10, 16);
			this.label4.TabIndex = 9;
			this.label4.Text = "1";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(208, 56);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(10, 16);
			this.label5.TabIndex = 10;
			this.label5.Text = "0";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.udAW);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.ADDR4);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.ADDR0);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.ADDR1);
			this.groupBox1.Controls.Add(this.ADDR3);
			this.groupBox1.Controls.Add(this.ADDR2);
			this.groupBox1.Location = new System.Drawing.Point(16, 24);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(240, 80);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Address";
			// 
			// udAW
			// 
			this.udAW.Location = new System.Drawing.Point(56, 32);
			this.udAW.Maximum = new System.Decimal(new int[] {
																  5,
																  0,
																  0,
																  0});
			this.udAW.Minimum = new System.Decimal(new int[] {
																  3,
																  0,
																  0,
																  0});
			this.udAW.Name = "udAW";
			this.udAW.Size = new System.Drawing.Size(32, 20);
			this.udAW.TabIndex = 12;
			this.udAW.Value = new System.Decimal(new int[] {
															   3,
															   0,
															   0,
															   0});
			this.udAW.Validating += new System.ComponentModel.CancelEventHandler(this.udAW_Validating);
			this.udAW.ValueChanged += new System.EventHandler(this.udAW_ValueChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(16, 32);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(33, 16);
			this.label6.TabIndex = 11;
			this.label6.Text = "Width";
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.lblPayload);
			this.groupBox2.Controls.Add(this.txtBytes);
			this.groupBox2.Controls.Add(this.udNumBytes);
			this.groupBox2.Controls.Add(this.radioBytes);
			this.groupBox2.Controls.Add(this.radioString);
			this.groupBox2.Location = new System.Drawing.Point(16, 112);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(432, 200);
			this.groupBox2.TabIndex = 12;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Payload";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(16, 26);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(42, 16);
			this.label8.TabIndex = 0;
			this.label8.Text = "Length:";
			// 
			// lblPayload
			// 
			this.lblPayload.AutoSize = true;
			this.lblPayload.Location = new System.Drawing.Point(16, 52);
			this.lblPayload.Name = "lblPayload";
			this.lblPayload.Size = new System.Drawing.Size(48, 16);
			this.lblPayload.TabIndex = 4;
			this.lblPayload.Text = "Payload:";
			// 
			// txtBytes
			// 
			this.txtBytes.Location = new System.Drawing.Point(16, 72);
			this.txtBytes.Name = "txtBytes";
			this.txtBytes.Size = new System.Drawing.Size(256, 20);
			this.txtBytes.TabIndex = 5;
			this.txtBytes.Text = "Test";
			this.txtBytes.TextChanged += new System.EventHandler(this.txtBytes_TextChanged);
			// 
			// udNumBytes
			// 
			this.udNumBytes.Location = new System.Drawing.Point(64, 24);
			this.udNumBytes.Maximum = new System.Decimal(new int[] {
																	   32,
																	   0,
																	   0,
																	   0});
			this.udNumBytes.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.udNumBytes.Name = "udNumBytes";
			this.udNumBytes.Size = new System.Drawing.Size(40, 20);
			this.udNumBytes.TabIndex = 1;
			this.udNumBytes.Value = new System.Decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			this.udNumBytes.Validating += new System.ComponentModel.CancelEventHandler(this.udNumBytes_Validating);
			this.udNumBytes.ValueChanged += new System.EventHandler(this.udNumBytes_ValueChanged);
			// 
			// radioBytes
			// 
			this.radioBytes.Location = new System.Drawing.Point(224, 24);
			this.radioBytes.Name = "radioBytes";
			this.radioBytes.Size = new System.Drawing.Size(56, 24);
			this.radioBytes.TabIndex = 3;
			this.radioBytes.Text = "Bytes";
			// 
			// radioString
			// 
			this.radioString.Location = new System.Drawing.Point(144, 24);
			this.radioString.Name = "radioString";
			this.radioString.Size = new System.Drawing.Size(64, 24);
			this.radioString.TabIndex = 2;
			this.radioString.Text = "String";
			this.radioString.CheckedChanged += new System.EventHandler(this.radioString_CheckedChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.chkEnableCrc);
			this.groupBox3.Controls.Add(this.radio16Bits);
			this.groupBox3.Controls.Add(this.radio8Bits);
			this.groupBox3.Location = new System.Drawing.Point(272, 24);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(176, 80);
			this.groupBox3.TabIndex = 13;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "CRC";
			// 
			// chkEnableCrc
			// 
			this.chkEnableCrc.Location = new System.Drawing.Point(16, 16);
			this.chkEnableCrc.Name = "chkEnableCrc";
			this.chkEnableCrc.Size = new System.Drawing.Size(64, 24);
			this.chkEnableCrc.TabIndex = 2;
			this.chkEnableCrc.Text = "Enable";
			this.chkEnableCrc.CheckedChanged += new System.EventHandler(this.chkEnableCrc_CheckedChanged);
			// 
			// radio16Bits
			// 
			this.radio16Bits.Location = new System.Drawing.Point(96, 48);
			this.radio16Bits.Name = "radio16Bits";
			this.radio16Bits.Size = new System.Drawing.Size(72, 24);
			this.radio16Bits.TabIndex = 1;
			this.radio16Bits.Text = "16 bits";
			// 
			// radio8Bits
			// 
			this.radio8Bits.Location = new System.Drawing.Point(96, 16);
			this.radio8Bits.Name = "radio8Bits";
			this.radio8Bits.Size = new System.Drawing.Size(64, 24);
			this.radio8Bits.TabIndex = 0;
			this.radio8Bits.Text = "8 bits";
			// 
			// ShockBurstPage
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(464, 320);
			this.ControlBox = false;
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "ShockBurstPage";
			this.groupBox1.ResumeLayout(false);
			this.udAW.EndInit();
			this.groupBox2.ResumeLayout(false);
			this.udNumBytes.EndInit();
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// aw_ still holds the previous width. When widening, newly enabled empty boxes get "0", so
		/// 3 to 5 fills both ADDR3 and ADDR4. Narrowing only disables the boxes and keeps their
		/// text.
		/// </summary>
		private void udAW_ValueChanged(object sender, System.EventArgs e)
		{
			switch((int)udAW.Value)
			{
				case 3:
					ADDR4.Enabled = false;
					ADDR3.Enabled = false;
					break;
				case 4:
					if(aw_<4 && ADDR3.Text=="") ADDR3.Text="0";
					ADDR4.Enabled = false;
					ADDR3.Enabled = true;
					break;
				case 5:
					if(aw_<4 && ADDR3.Text=="") ADDR3.Text="0";
					if(aw_<5 && ADDR4.Text=="") ADDR4.Text="0";
					ADDR4.Enabled = true;
					ADDR3.Enabled = true;
					break;
			}
			aw_ = (int)udAW.Value;
		}
		// check address boxes
		private byte ValidateHexByteBox(System.Windows.Forms.TextBox ctrl, byte defVal)
		{
			// For example, "1f" returns 0x1F and clears the error. "", "123" or "zz" set an error
			// and return defVal.
			byte x = defVal;
			try
			{
				if(ctrl.Text.Length > 2)
				{
					errorProvider1.SetError(ctrl, "Please enter at most two hex-digits");
				}
				else if (ctrl.Text.Length == 0)
				{
					errorProvider1.SetError(ctrl, "Please enter one or two hex-digits");
				}
				else if(ctrl.Text.Length>0)
				{
					// At most two hex digits, so the value is at most 0xFF and the byte cast loses
					// nothing.
					uint val = Convert.ToUInt32(ctrl.Text, 16);
					x = (byte)val;
					errorProvider1.SetError(ctrl,"");
				}
			}
			catch
			{
				errorProvider1.SetError(ctrl, "Not a valid hex value");
			}
			return x;
		}

		private void ADDRn_TextChanged(object sender, System.EventArgs e)
		{
			// Boxes disabled by the address width are not checked, so they show no error while
			// empty.
			if (((System.Windows.Forms.TextBox)sender).Enabled) 
			{
				ValidateHexByteBox((System.Windows.Forms.TextBox)sender, 0);
			}
		}

		/// <summary>
		/// The 32 label and box pairs stay hidden until UpdatePayloadControls shows them. The boxes
		/// take tab indexes 0 to 31, and the count and mode controls take 32 to 34.
		/// </summary>
		private void InitializePayloadControls()
		{
			payloadBytes = new TextBox[32];
			byteLabels = new Label[32];
			txtBytes.Hide();
			int i;
			// dynamically create textboxes for payload
			for (i=0; i<32; i++)
			{
				byteLabels[i] = new Label();
				byteLabels[i].Hide();
				String s = i.ToString();
				byteLabels[i].Text = s;
				byteLabels[i].Size = new System.Drawing.Size(20, 16);
				this.groupBox2.Controls.Add(byteLabels[i]);
				
				payloadBytes[i] = new System.Windows.Forms.TextBox();
				payloadBytes[i].Hide();
				this.groupBox2.Controls.Add(payloadBytes[i]);
				payloadBytes[i].Size = new System.Drawing.Size(25, 20);
				payloadBytes[i].TabIndex = i;
				payloadBytes[i].Text = "";
				payloadBytes[i].TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			}
			udNumBytes.TabIndex = 32;
			radioString.TabIndex = 33;
			radioBytes.TabIndex = 34;

			// The grid has 11 boxes per row, 30 px apart, with rows 39 px apart. Index 31 lands at
			// row 2, column 9. The break ends only the inner loop, and the outer loop stops at j =
			// 3.
			i=0;
			for(int j=0; j<3; j++)
				for(int k=0; k<11; k++)
				{
					payloadBytes[i].Location = new System.Drawing.Point(16+30*k, 72+39*j);
					byteLabels[i].Location = new System.Drawing.Point(16+30*k+8, 72+39*j+20);
					i++;
					if(i==32) break;
				}
		}
		/// <summary>
		/// In string mode the length follows the text, so the count is disabled. In byte mode the
		/// count becomes the number of editable boxes, so 5 editable boxes give 5. pgmUpdate_ keeps
		/// that assignment from rewriting the ReadOnly flags.
		/// </summary>
		private void UpdatePayloadControls()
		{
			int i, j=0;
			if(useString_)
			{
				for (i=0; i<32; i++)
				{
					byteLabels[i].Hide();
					payloadBytes[i].Hide();
				}
				txtBytes.Show();
				pgmUpdate_ = true;
				// Takes the string's length only when it lies in 1 to 32; else it flags the box.
				txtBytes_TextChanged(txtBytes, EventArgs.Empty);
				udNumBytes.Enabled = false;
				pgmUpdate_ = false;
			}
			else
			{
				for (i=0; i<32; i++)
				{
					byteLabels[i].Show();
					payloadBytes[i].Show();
					if(payloadBytes[i].ReadOnly == false) j++;
				}
				pgmUpdate_ = true;
				udNumBytes.Value = j;
				udNumBytes.Enabled = true;
				pgmUpdate_ = false;
				txtBytes.Hide();
			}
		}

		private void radioString_CheckedChanged(object sender, System.EventArgs e)
		{
			useString_ = radioString.Checked;
			UpdatePayloadControls();
		}

		/// <summary>
		/// For a value of 4, boxes 31 down to 4 become read-only, and boxes 0 to 3 become editable,
		/// with empty ones set to "0".
		/// </summary>
		private void udNumBytes_ValueChanged(object sender, System.EventArgs e)
		{
			if(payloadBytes == null || pgmUpdate_) return;
			int i;
			for(i=0; i<(int)(32-udNumBytes.Value); i++)
			{
				payloadBytes[31-i].ReadOnly = true;
			}
			for(i=0; i<(int)(udNumBytes.Value); i++)
			{
				payloadBytes[i].ReadOnly = false;
				if(payloadBytes[i].Text=="") payloadBytes[i].Text="0";
			}
		}
		/// <summary>
		/// The 8 or 16 bit choice is editable only while CRC is checked.
		/// </summary>
		private void chkEnableCrc_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkEnableCrc.Checked)
			{
				radio8Bits.Enabled = true;
				radio16Bits.Enabled = true;
			}
			else
			{
				radio8Bits.Enabled = false;
				radio16Bits.Enabled = false;
			}
		}

		public void SetCrc(bool enabled, bool crc16Bits)
		{
			chkEnableCrc.Checked = enabled;
			radio16Bits.Checked  = crc16Bits;
			radio8Bits.Checked   = !crc16Bits;
		}
		public void GetCrc(ref bool enabled, ref bool crc16Bits)
		{
			enabled = chkEnableCrc.Checked;
			crc16Bits = radio16Bits.Checked;
		}
		public int GetAddrWidth()
		{
			return (int)udAW.Value;
		}
		/// <summary>
		/// Setting Value outside 3 to 5 throws ArgumentOutOfRangeException. The handler runs first
		/// and may fill "0", and boxes above the width are then cleared.
		/// </summary>
		public void SetAddrWidth(int val)
		{
			udAW.Value = val;
			if(val < 5) ADDR4.Text = "";
			if(val < 4) ADDR3.Text = "";
		}
		/// <summary>
		/// addr needs at least as many entries as the current width.
		/// </summary>
		public void GetAddress(byte[] addr)
		{
			// An empty or non-hex box is flagged and leaves its entry unchanged. Entries of addr
			// above the width are left unchanged.
			addr[0] = ValidateHexByteBox(ADDR0, addr[0]);
			addr[1] = ValidateHexByteBox(ADDR1, addr[1]);
			addr[2] = ValidateHexByteBox(ADDR2, addr[2]);
			if(udAW.Value >3) addr[3] = ValidateHexByteBox(ADDR3, addr[3]);
			if(udAW.Value >4) addr[4] = ValidateHexByteBox(ADDR4, addr[4]);
		}
		/// <summary>
		/// Bytes are written as two uppercase hex digits, so 0x0A becomes "0A". The aw argument,
		/// not udAW, decides which boxes are cleared. When setByte0 is false, ADDR0 keeps its text.
		/// </summary>
		public void SetAddress(byte[] addr, bool setByte0, int aw)
		{
			if(setByte0) ADDR0.Text = addr[0].ToString("X2");
			ADDR1.Text = addr[1].ToString("X2");
			ADDR2.Text = addr[2].ToString("X2");
			if(aw>3) ADDR3.Text = addr[3].ToString("X2");
			else ADDR3.Text = "";
			if(aw>4) ADDR4.Text = addr[4].ToString("X2");
			else ADDR4.Text = "";
		}
		public void GetPayload(byte[] payload, ref bool useString)
		{
			// payload needs at least len entries.
			int len = (int)udNumBytes.Value;
			useString = useString_;
			if(useString_)
			{
				String s = txtBytes.Text;
				// Each char keeps only its low 8 bits. For example, 'é' (U+00E9) becomes 0xE9. A string
				// shorter than len, such as an emptied box, leaves the rest of payload unchanged.
				for(int i=0; i<len && i<s.Length; i++) payload[i] = (byte)s[i];
			}
			else
			{
				// An empty or invalid box is flagged and leaves its byte unchanged.
				for(int i=0; i<len; i++)
					payload[i] = ValidateHexByteBox(payloadBytes[i], payload[i]);
			}
		}
		/// <summary>
		/// Setting the count first lets its handler set the ReadOnly flags in byte mode. In string
		/// mode each byte becomes the char with the same code, so 0x41 gives 'A'.
		/// </summary>
		public void SetPayload(byte[] payload, int len, bool useString)
		{
			udNumBytes.Value = len;
			useString_ = useString;
			if(useString_)
			{
				String s = "";
				for(int i=0; i<len; i++) s = s + Convert.ToChar(payload[i]);
				txtBytes.Text = s;
			}
			else
			{
				for(int i=0; i<len; i++)
					payloadBytes[i].Text = payload[i].ToString("X2");
			}
			// radioString_CheckedChanged, and with it UpdatePayloadControls, runs only if the
			// checked state actually changes.
			radioString.Checked = useString_;
		}
		public byte GetPayloadLength()
		{
			return (byte)(udNumBytes.Value);
		}
		public void SetPayloadLength(byte val)
		{
			udNumBytes.Value = val;
		}
		/// <summary>
		/// A text of 1 to 32 characters sets the count, so "Test" gives 4. pgmUpdate_ keeps the
		/// byte boxes' flags untouched. Any other length leaves the count unchanged and shows an
		/// error.
		/// </summary>
		private void txtBytes_TextChanged(object sender, System.EventArgs e)
		{
			if(txtBytes.Text.Length >0 && txtBytes.Text.Length <= 32)
			{
				pgmUpdate_ = true;
				udNumBytes.Value = txtBytes.Text.Length;
				pgmUpdate_ = false;
				errorProvider1.SetError(txtBytes,"");
			}
			else
			{
				errorProvider1.SetError(txtBytes, "Please enter 1 to 32 characters");
			}
		}

		private void udAW_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void udNumBytes_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		#region private members
		
		/// <summary>
		/// Both arrays stay null unless InitializePayloadControls runs from the constructor.
		/// </summary>
		private TextBox[] payloadBytes = null;
		private Label[] byteLabels = null;
		private bool forceCrc_;
		private int nPipe_;
		/// <summary>
		/// The previous address width, which udAW_ValueChanged compares against to decide which
		/// boxes to fill.
		/// </summary>
		private int aw_;
		/// <summary>
		/// True while code sets udNumBytes, so udNumBytes_ValueChanged returns without touching the
		/// boxes.
		/// </summary>
		private bool pgmUpdate_;
		private System.Windows.Forms.TextBox ADDR4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown udAW;
		private System.Windows.Forms.TextBox ADDR0;
		private System.Windows.Forms.TextBox ADDR1;
		private System.Windows.Forms.TextBox ADDR2;
		private System.Windows.Forms.TextBox ADDR3;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioBytes;
		private System.Windows.Forms.RadioButton radioString;
		private System.Windows.Forms.TextBox txtBytes;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.NumericUpDown udNumBytes;
		private System.Windows.Forms.RadioButton radio8Bits;
		private System.Windows.Forms.CheckBox chkEnableCrc;
		private System.Windows.Forms.RadioButton radio16Bits;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label lblPayload;

		private System.ComponentModel.Container components = null;		
		#endregion
	}
}
