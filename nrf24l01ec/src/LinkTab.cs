/*
 * Edits one pipe's settings inside a LinkEngine tab: enabled, auto-acknowledge, retransmit count
 * and retransmit delay. The constructor decides which controls apply. In receive mode the
 * retransmit controls are hidden, and auto-ack follows the pipe checkbox through
 * chkEnablePipe_CheckedChanged. In transmit mode the pipe is forced on and locked. Frequency
 * agility forces auto-ack on and locks it, and neither SetAutoAckEnabled nor the checkbox handler
 * changes that.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nrf24l01ec
{
	public class LinkTab : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox chkEnablePipe;
		private System.Windows.Forms.Label lblAutoretransmit;
		private System.Windows.Forms.NumericUpDown udRetranCounter;
		private System.Windows.Forms.CheckBox chkAutoAck;
		private System.Windows.Forms.Label lblus;
		private System.Windows.Forms.Label lblRetranDelay;
		private System.Windows.Forms.NumericUpDown udRetranDelay;
		private System.ComponentModel.Container components = null;
		private bool isPrimRx_;
		private bool freqAgility_;

		public LinkTab(bool isPrimRx, bool freqAgility)
		{
			isPrimRx_ = isPrimRx;
			freqAgility_ = freqAgility;
			InitializeComponent();
			// Replaces the designer's placeholder text with the micro sign.
			this.lblus.Text = '\u00B5' + "s";
			if(isPrimRx_) // can't use auto re-transmit if rx
			{
				lblus.Hide();
				udRetranDelay.Hide();
				lblRetranDelay.Hide();
				lblAutoretransmit.Hide();
				udRetranCounter.Hide();
				// The pipe starts unchecked, and a pipe left disabled fires no CheckedChanged.
				chkAutoAck.Enabled = false;
			}
			else
			{
				// Setting Checked here raises CheckedChanged; with isPrimRx false, that enables
				// auto-ack unless agility mode is on.
				chkEnablePipe.Checked = true;
				chkEnablePipe.Enabled = false;
			} 
			if(freqAgility_) // if agility mode, cannot disable autoacknowledge
			{
				chkAutoAck.Checked = true;
				chkAutoAck.Enabled = false;
			}
		}

		protected override void Dispose( bool disposing )
		{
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
		private void InitializeComponent()
		{
			this.chkEnablePipe = new System.Windows.Forms.CheckBox();
			this.chkAutoAck = new System.Windows.Forms.CheckBox();
			this.lblAutoretransmit = new System.Windows.Forms.Label();
			this.udRetranCounter = new System.Windows.Forms.NumericUpDown();
			this.lblRetranDelay = new System.Windows.Forms.Label();
			this.udRetranDelay = new System.Windows.Forms.NumericUpDown();
			this.lblus = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.udRetranCounter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udRetranDelay)).BeginInit();
			this.SuspendLayout();
			// 
			// chkEnablePipe
			// 
			this.chkEnablePipe.Location = new System.Drawing.Point(24, 24);
			this.chkEnablePipe.Name = "chkEnablePipe";
			this.chkEnablePipe.TabIndex = 0;
			this.chkEnablePipe.Text = "Enable Pipe";
			this.chkEnablePipe.CheckedChanged += new System.EventHandler(this.chkEnablePipe_CheckedChanged);
			// 
			// chkAutoAck
			// 
			this.chkAutoAck.Location = new System.Drawing.Point(24, 56);
			this.chkAutoAck.Name = "chkAutoAck";
			this.chkAutoAck.Size = new System.Drawing.Size(216, 24);
			this.chkAutoAck.TabIndex = 1;
			this.chkAutoAck.Text = "Enable auto acknowledgement";
			// 
			// lblAutoretransmit
			// 
			this.lblAutoretransmit.AutoSize = true;
			this.lblAutoretransmit.Location = new System.Drawing.Point(24, 96);
			this.lblAutoretransmit.Name = "lblAutoretransmit";
			this.lblAutoretransmit.Size = new System.Drawing.Size(117, 16);
			this.lblAutoretransmit.TabIndex = 2;
			this.lblAutoretransmit.Text = "Auto restransmit count";
			// 
			// udRetranCounter
			// 
			this.udRetranCounter.Location = new System.Drawing.Point(168, 94);
			this.udRetranCounter.Maximum = new System.Decimal(new int[] {
																			15,
																			0,
																			0,
																			0});
			this.udRetranCounter.Name = "udRetranCounter";
			this.udRetranCounter.Size = new System.Drawing.Size(40, 20);
			this.udRetranCounter.TabIndex = 3;
			this.udRetranCounter.Validating += new System.ComponentModel.CancelEventHandler(this.udRetranCounter_Validating);
			// 
			// lblRetranDelay
			// 
			this.lblRetranDelay.AutoSize = true;
			this.lblRetranDelay.Location = new System.Drawing.Point(24, 126);
			this.lblRetranDelay.Name = "lblRetranDelay";
			this.lblRetranDelay.Size = new System.Drawing.Size(115, 16);
			this.lblRetranDelay.TabIndex = 4;
			this.lblRetranDelay.Text = "Auto re-transmit delay";
			// 
			// udRetranDelay
			// 
			this.udRetranDelay.Increment = new System.Decimal(new int[] {
																			250,
																			0,
																			0,
																			0});
			this.udRetranDelay.Location = new System.Drawing.Point(152, 124);
			this.udRetranDelay.Maximum = new System.Decimal(new int[] {
																		  4000,
																		  0,
																		  0,
																		  0});
			this.udRetranDelay.Minimum = new System.Decimal(new int[] {
																		  250,
																		  0,
																		  0,
																		  0});
			this.udRetranDelay.Name = "udRetranDelay";
			this.udRetranDelay.Size = new System.Drawing.Size(56, 20);
			this.udRetranDelay.TabIndex = 5;
			this.udRetranDelay.Value = new System.Decimal(new int[] {
																		250,
																		0,
																		0,
																		0});
			this.udRetranDelay.Validating += new System.ComponentModel.CancelEventHandler(this.udRetranDelay_Validating);
			// 
			// lblus
			// 
			this.lblus.AutoSize = true;
			this.lblus.Location = new System.Drawing.Point(208, 126);
			this.lblus.Name = "lblus";
			this.lblus.Size = new System.Drawing.Size(16, 16);
			this.lblus.TabIndex = 6;
			this.lblus.Text = "us";
			// 
			// LinkTab
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 176);
			this.ControlBox = false;
			this.Controls.Add(this.lblus);
			this.Controls.Add(this.udRetranDelay);
			this.Controls.Add(this.lblRetranDelay);
			this.Controls.Add(this.udRetranCounter);
			this.Controls.Add(this.lblAutoretransmit);
			this.Controls.Add(this.chkAutoAck);
			this.Controls.Add(this.chkEnablePipe);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "LinkTab";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(this.udRetranCounter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udRetranDelay)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//==========================================================================================
		public bool GetPipeEnabled()
		{
			return chkEnablePipe.Checked;
		}

		//==========================================================================================
		public bool GetAutoAckEnabled()
		{
			return chkAutoAck.Checked;
		}

		//==========================================================================================
		public byte GetRetransmitCounter()
		{
			// The counter's range is 0 to 15, so the value fits the byte cast.
			return (byte)udRetranCounter.Value;
		}

		//==========================================================================================
		public uint GetRetransmitDelay()
		{
			return (uint)udRetranDelay.Value;
		}

		//==========================================================================================
		public void SetPipeEnabled(bool val)
		{
			// Changing Checked raises CheckedChanged, so in receive mode this also enables or
			// disables the auto-ack box.
			chkEnablePipe.Checked = val;
		}

		//==========================================================================================
		public void SetAutoAckEnabled(bool val)
		{
			// In agility mode, enable/disable is locked, so don't allow change
			if(!freqAgility_)
			{
				chkAutoAck.Checked = val;
			}
		}

		//==========================================================================================
		public void SetRetransmitCounter(byte val)
		{
			// Clamps into the control's range: 20 becomes 15, a value at or below Minimum becomes
			// Minimum, and 7 is kept.
			if(val < udRetranCounter.Maximum)
			{
				if(val > udRetranCounter.Minimum)
					udRetranCounter.Value = val;
				else
					udRetranCounter.Value = udRetranCounter.Minimum;
			}
			else
				udRetranCounter.Value = udRetranCounter.Maximum;
		}

		//==========================================================================================
		public void SetRetransmitDelay(uint val)
		{
			// Clamps into 250 to 4000 without rounding to the 250 step: 5000 becomes 4000, 100
			// becomes 250, and 300 stays 300.
			if(val < udRetranDelay.Maximum)
			{
				if(val > udRetranDelay.Minimum)
					udRetranDelay.Value = val;
				else
					udRetranDelay.Value = udRetranDelay.Minimum;
			}
			else
				udRetranDelay.Value = udRetranDelay.Maximum;
		}

		//==========================================================================================
		private void udRetranCounter_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		//==========================================================================================
		private void chkEnablePipe_CheckedChanged(object sender, System.EventArgs e)
		{
			// if rx, can't have ack without enabling pipe
			// can have enabled pipe without ack
			if(isPrimRx_ && !chkEnablePipe.Checked)
			{
				chkAutoAck.Enabled = false;
			}
			else
			{
				// In agility mode the box was locked by the constructor, so this branch leaves it
				// disabled.
				if(!freqAgility_)
					chkAutoAck.Enabled = true;
			}
		}

		//==========================================================================================
		private void udRetranDelay_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
