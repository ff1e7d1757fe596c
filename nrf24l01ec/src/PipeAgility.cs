/*
 * Borderless panel for one pipe's channel-agility setting: a check box that marks the pipe as
 * master, and a timeout of 2 to 60 ms. The timeout box is enabled only while the check box is
 * ticked. SetAgilityEnabled and the CheckedChanged handler both keep the two in step. Callers read
 * the settings back with GetAgilityEnabled and GetTime.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nrf24l01ec
{
	public class PipeAgility : System.Windows.Forms.Form
	{
		private int pipeNum_;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown udTime;
		private System.Windows.Forms.CheckBox chkEnableAgility;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PipeAgility(int pipeNum)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			pipeNum_ = pipeNum;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkEnableAgility = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.udTime = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.udTime)).BeginInit();
			this.SuspendLayout();
			// 
			// chkEnableAgility
			// 
			this.chkEnableAgility.Location = new System.Drawing.Point(8, 8);
			this.chkEnableAgility.Name = "chkEnableAgility";
			this.chkEnableAgility.Size = new System.Drawing.Size(224, 24);
			this.chkEnableAgility.TabIndex = 0;
			this.chkEnableAgility.Text = "Set this pipe as master";
			this.chkEnableAgility.CheckedChanged += new System.EventHandler(this.chkEnableAgility_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(224, 32);
			this.label1.TabIndex = 1;
			this.label1.Text = "Time before channel change if not heard from transmitter:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(168, 98);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(19, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "ms";
			// 
			// udTime
			// 
			this.udTime.Location = new System.Drawing.Point(112, 96);
			this.udTime.Maximum = new System.Decimal(new int[] {
																   60,
																   0,
																   0,
																   0});
			this.udTime.Minimum = new System.Decimal(new int[] {
																   2,
																   0,
																   0,
																   0});
			this.udTime.Name = "udTime";
			this.udTime.Size = new System.Drawing.Size(48, 20);
			this.udTime.TabIndex = 4;
			this.udTime.Value = new System.Decimal(new int[] {
																 2,
																 0,
																 0,
																 0});
			this.udTime.Validating += new System.ComponentModel.CancelEventHandler(this.udTime_Validating);
			// 
			// PipeAgility
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(240, 128);
			this.ControlBox = false;
			this.Controls.Add(this.udTime);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.chkEnableAgility);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PipeAgility";
			((System.ComponentModel.ISupportInitialize)(this.udTime)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Only the check box is affected. The time box keeps whatever enabled state it already
		/// had.
		/// </summary>
		public void EnableAgilityCheckBox(bool bEnable)
		{
			chkEnableAgility.Enabled = bEnable;
		}

		public void SetAgilityEnabled(bool val)
		{
			// When the value actually changes, this also raises CheckedChanged, which sets
			// udTime.Enabled the same way.
			chkEnableAgility.Checked = val;	
			udTime.Enabled = val;
		}

		public bool GetAgilityEnabled()
		{
			return chkEnableAgility.Checked;
		}

		public int GetTime()
		{
			return (int)udTime.Value;
		}

		/// <summary>
		/// Clamps into the control's 2 to 60 range so NumericUpDown never receives an out-of-range
		/// Value. For example, 100 gives 60, 0 gives 2, and 30 stays 30.
		/// </summary>
		public void SetTime(int val)
		{
			if (val < udTime.Maximum)
			{
				if (val > udTime.Minimum)
				{
					udTime.Value = val;
				}
				else 
				{
					udTime.Value = udTime.Minimum;
				}
			}
			else
			{
				udTime.Value = udTime.Maximum;
			}
		}

		private void udTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void chkEnableAgility_CheckedChanged(object sender, System.EventArgs e)
		{
			udTime.Enabled = chkEnableAgility.Checked;
		}
	}
}
