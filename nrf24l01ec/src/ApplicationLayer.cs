/*
 * Edits application-level settings for one USB device. These are a primary-TX flag, a timer or
 * button trigger with a 2 to 60 ms period, a frequency-agility switch, a 16-entry channel table,
 * and per-pipe agility settings held in PipeAgility forms on tabs. The constructor builds the
 * channel boxes, adds one tab per enabled pipe and loads their settings, then shows either the
 * transmit trigger controls or the pipe tabs. Channel text is checked on every change and kept in
 * chTable_, and callers read and write everything else through the Get/Set methods. Clearing
 * frequency agility disables both the channel table and the pipe tabs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nrf24l01ec
{
	/// <summary>
	/// Summary description for ApplicationLayer.
	/// </summary>
	public class ApplicationLayer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each box's TabIndex equals its row, and ValidateChannel uses it as the index into
		/// chTable_.
		/// </summary>
		private System.Windows.Forms.TextBox [] CH;
		private System.Windows.Forms.Label [] CHLabels;
		private System.Windows.Forms.CheckBox chkPrimTx;
		private System.Windows.Forms.CheckBox chkFreqAgility;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.RadioButton rdTimer;
		private System.Windows.Forms.RadioButton rdButton;
		private System.Windows.Forms.NumericUpDown udTimer;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		/// <summary>
		/// Holds the last accepted channel for each of the 16 rows, always 0 to 124, and starts at
		/// 0.
		/// </summary>
		byte [] chTable_;
		/// <summary>
		/// Six slots indexed by pipe number, null for a disabled pipe and otherwise the PipeAgility
		/// shown on that pipe's tab.
		/// </summary>
		object [] pipeAgilityForms_;
		/// <summary>
		/// Pipe number of the selected tab, kept because tab positions skip disabled pipes.
		/// </summary>
		int selectedPipe_;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblms;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// pipeConfig must hold at least 6 entries. The channel controls and pipe tabs must exist
		/// before SetPipesConfig, which uses both.
		/// </summary>
		public ApplicationLayer(bool isPrimTx, PipeConfig [] pipeConfig, int deviceNum)
		{

			InitializeComponent();

			Text = Text + " (USB " + deviceNum + ")";

			InitializeChannelTableControls();
			AddTabPages(pipeConfig);

			// chkFreqAgility is still unchecked here, so the channel table and pipe tabs start
			// disabled until SetFrequencyAgility or the user checks it.
			SetPipesConfig(pipeConfig,true);
			chkPrimTx.Checked = isPrimTx;
			// The first tab shows the lowest enabled pipe.
			selectedPipe_ = Array.FindIndex(pipeAgilityForms_, form => form != null);

			// Setting Checked above only raises CheckedChanged when the value changes, so this
			// call sets the visible controls when isPrimTx is false.
			ChangePrimTx(isPrimTx);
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
   this.chkPrimTx = new System.Windows.Forms.CheckBox();
   this.chkFreqAgility = new System.Windows.Forms.CheckBox();
   this.tabControl1 = new System.Windows.Forms.TabControl();
   this.rdTimer = new System.Windows.Forms.RadioButton();
   this.rdButton = new System.Windows.Forms.RadioButton();
   this.udTimer = new System.Windows.Forms.NumericUpDown();
   this.errorProvider1 = new System.Windows.Forms.ErrorProvider();
   this.groupBox2 = new System.Windows.Forms.GroupBox();
   this.lblms = new System.Windows.Forms.Label();
   ((System.ComponentModel.ISupportInitialize)(this.udTimer)).BeginInit();
   this.SuspendLayout();
   // 
   // chkPrimTx
   // 
   this.chkPrimTx.Location = new System.Drawing.Point(16, 16);
   this.chkPrimTx.Name = "chkPrimTx";
   this.chkPrimTx.Size = new System.Drawing.Size(72, 24);
   this.chkPrimTx.TabIndex = 0;
   this.chkPrimTx.Text = "Prim TX";
   this.chkPrimTx.CheckedChanged += new System.EventHandler(this.chkPrimTx_CheckedChanged);
   // 
   // chkFreqAgility
   // 
   this.chkFreqAgility.Location = new System.Drawing.Point(16, 56);
   this.chkFreqAgility.Name = "chkFreqAgility";
   this.chkFreqAgility.Size = new System.Drawing.Size(112, 24);
   this.chkFreqAgility.TabIndex = 1;
   this.chkFreqAgility.Text = "Frequency Agility";
   this.chkFreqAgility.CheckedChanged += new System.EventHandler(this.chkFreqAgility_CheckedChanged);
   // 
   // tabControl1
   // 
   this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Right;
   this.tabControl1.Location = new System.Drawing.Point(240, 104);
   this.tabControl1.Multiline = true;
   this.tabControl1.Name = "tabControl1";
   this.tabControl1.SelectedIndex = 0;
   this.tabControl1.Size = new System.Drawing.Size(272, 176);
   this.tabControl1.TabIndex = 2;
   this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
   // 
   // rdTimer
   // 
   this.rdTimer.Location = new System.Drawing.Point(240, 16);
   this.rdTimer.Name = "rdTimer";
   this.rdTimer.Size = new System.Drawing.Size(64, 24);
   this.rdTimer.TabIndex = 3;
   this.rdTimer.Text = "Timer";
   this.rdTimer.CheckedChanged += new System.EventHandler(this.rdTimer_CheckedChanged);
   // 
   // rdButton
   // 
   this.rdButton.Location = new System.Drawing.Point(240, 56);
   this.rdButton.Name = "rdButton";
   this.rdButton.Size = new System.Drawing.Size(64, 24);
   this.rdButton.TabIndex = 4;
   this.rdButton.Text = "Button 1";
   // 
   // udTimer
   // 
   this.udTimer.Location = new System.Drawing.Point(320, 16);
   this.udTimer.Maximum = new System.Decimal(new int[] {
                                                          60,
                                                          0,
                                                          0,
                                                          0});
   this.udTimer.Minimum = new System.Decimal(new int[] {
                                                          2,
                                                          0,
                                                          0,
                                                          0});
   this.udTimer.Name = "udTimer";
   this.udTimer.Size = new System.Drawing.Size(48, 20);
   this.udTimer.TabIndex = 5;
   this.udTimer.Value = new System.Decimal(new int[] {
                                                         2,
                                                         0,
                                                         0,
                                                         0});
   this.udTimer.Validating += new System.ComponentModel.CancelEventHandler(this.udTimer_Validating);
   // 
   // errorProvider1
   // 
   this.errorProvider1.ContainerControl = this;
   // 
   // groupBox2
   // 
   this.groupBox2.Location = new System.Drawing.Point(16, 102);
   this.groupBox2.Name = "groupBox2";
   this.groupBox2.Size = new System.Drawing.Size(216, 176);
   this.groupBox2.TabIndex = 9;
   this.groupBox2.TabStop = false;
   this.groupBox2.Text = "Channel Table";
   // 
   // lblms
   // 
   this.lblms.AutoSize = true;
   this.lblms.Location = new System.Drawing.Point(374, 17);
   this.lblms.Name = "lblms";
   this.lblms.Size = new System.Drawing.Size(19, 16);
   this.lblms.TabIndex = 10;
   this.lblms.Text = "ms";
   // 
   // ApplicationLayer
   // 
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.ClientSize = new System.Drawing.Size(544, 285);
   this.Controls.Add(this.lblms);
   this.Controls.Add(this.groupBox2);
   this.Controls.Add(this.udTimer);
   this.Controls.Add(this.rdButton);
   this.Controls.Add(this.rdTimer);
   this.Controls.Add(this.tabControl1);
   this.Controls.Add(this.chkFreqAgility);
   this.Controls.Add(this.chkPrimTx);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
   this.MaximizeBox = false;
   this.MinimizeBox = false;
   this.Name = "ApplicationLayer";
   this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
   this.Text = "Application";
   ((System.ComponentModel.ISupportInitialize)(this.udTimer)).EndInit();
   this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Adds tabs in ascending pipe order and skips disabled pipes, so a tab's position can
		/// differ from its pipe number. For example, with pipe 1 disabled, pipe 2 is on the second
		/// tab.
		/// </summary>
		private void AddTabPages(PipeConfig [] pipeConfig)
		{
			pipeAgilityForms_ = new object[6];

			for (int pipeIndex=0; pipeIndex<6; pipeIndex++)
			{
				if (pipeConfig[pipeIndex].isEnabled)
				{
					string name = "Pipe " + pipeIndex.ToString();
					TabPage newTab = new TabPage(name); 
					PipeAgility form = new PipeAgility(pipeIndex); 

					// A Form must stop being top-level before it can be placed inside another
					// control.
					form.TopLevel = false;
					newTab.Controls.Add(form); 
					newTab.ClientSize = form.Size; 
					newTab.Update(); 
					tabControl1.Update();
					Update();
					form.Show();
					form.Update();
					tabControl1.TabPages.Add(newTab); 
					pipeAgilityForms_[pipeIndex] = form;
				}
				else
				{
					pipeAgilityForms_[pipeIndex] = null;
				}
			}
		}

		/// <summary>
		/// A primary transmitter shows the trigger controls, and a receiver shows the per-pipe
		/// agility tabs instead.
		/// </summary>
		private void ChangePrimTx(bool isPrimTx)
		{
			if (isPrimTx)
			{
				lblms.Show();
				tabControl1.Hide();
				rdTimer.Show();
				rdButton.Show();
				udTimer.Show();
			}
			else
			{
				lblms.Hide();
				rdTimer.Hide();
				rdButton.Hide();
				udTimer.Hide();
				tabControl1.Show();
			}
		}

		private void chkPrimTx_CheckedChanged(object sender, System.EventArgs e)
		{
			ChangePrimTx(chkPrimTx.Checked);
		}

		private void rdTimer_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rdTimer.Checked)
			{
				udTimer.Enabled = true;
			}
			else
			{
				udTimer.Enabled = false;
			}
		}

		private void InitializeChannelTableControls()
		{
			CH = new TextBox[16];
			CHLabels = new Label[16];
			chTable_ = new byte [16];

			for (int rowIndex = 0; rowIndex < 16; rowIndex++)
			{
				CH[rowIndex] = new TextBox();
				groupBox2.Controls.Add(CH[rowIndex]);
				String strRowText = "CH" + rowIndex;
				CH[rowIndex].Name = strRowText;

				CHLabels[rowIndex] = new Label();
				groupBox2.Controls.Add(CHLabels[rowIndex]);
				CHLabels[rowIndex].Size = new Size(34,16);
				CHLabels[rowIndex].Text = strRowText;

				CH[rowIndex].Size = new Size(30,20);
				CH[rowIndex].TextAlign = HorizontalAlignment.Right;
				CH[rowIndex].TabIndex = rowIndex;
				CH[rowIndex].Text = "";
				CH[rowIndex].TextChanged += new EventHandler(CH_TextChanged);
			}

			int index = 0;
			// Lays the 16 boxes out in a 4 by 4 grid, 50 px apart across and 39 px down, with each
			// label 21 px below its box. For example, index 5 is row 1, column 1, so its box is at
			// (66,57) and its label at (66,78).
			for(int rIndex = 0; rIndex < 4; rIndex++)
			{
				for(int colIndex = 0; colIndex < 4; colIndex++)
				{
					CH[index].Location = new Point(16 + 50 * colIndex, 18+ 39 * rIndex);
					CHLabels[index].Location = new Point(16 + 50 * colIndex, 39 + 39 * rIndex);
					index++;
				}
			}
		}

		/// <summary>
		/// Returns defVal when the text is empty, longer than three characters or not a valid
		/// unsigned decimal. Values from 256 to 999 are clamped, so "300" gives 255. The error is
		/// cleared only after a successful parse.
		/// </summary>
		byte ValidateDecByteBox(TextBox ctrl, byte defVal)
		{
			byte retVal = defVal;
			try 
			{
				if (ctrl.Text.Length > 3)
				{
					errorProvider1.SetError(ctrl,"Please enter at most three digits");
				}
				else if (ctrl.Text.Length > 0)
				{
					uint val = Convert.ToUInt32(ctrl.Text,10);
					retVal = (byte)Math.Min(val, 255u);
					errorProvider1.SetError(ctrl,"");
				}
			}
			catch 
			{
				errorProvider1.SetError(ctrl,"Not a valid decimal value");
			}
			return retVal;
		}

		private void ValidateChannel(object sender)
		{
			TextBox ctrl = (TextBox) sender;
			// Starting from the stored value means rejected text leaves chTable_ unchanged.
			byte channel = chTable_[ctrl.TabIndex];
			channel = ValidateDecByteBox(ctrl,channel);
		
			// A parsed value from 125 to 255 is flagged and not stored. For example, "200" keeps
			// the previous channel.
			if (channel > 124 || channel < 0)
			{
				errorProvider1.SetError((TextBox)sender, "Please enter a value between 0 and 124 decimal");
			}
			else
			{
				chTable_[ctrl.TabIndex] = channel;
			}
		}

		private void CH_TextChanged(object sender, System.EventArgs e)
		{
			ValidateChannel(sender);
		}
		
		/// <summary>
		/// Copies as many entries as table holds, so table must have at most 16.
		/// </summary>
		public void GetChannelTable(byte [] table)
		{
			Array.Copy(chTable_,table,table.GetLength(0));
		}

		/// <summary>
		/// Writing the text raises CH_TextChanged, so each value goes through the same validation
		/// as typed input before it reaches chTable_.
		/// </summary>
		public void SetChannelTable(byte [] table)
		{
			
			for (int i=0 ; i < table.GetLength(0);i++)
			{
				CH[i].Text = table[i].ToString();
			}
		}

		public void SetFrequencyAgility( bool val)
		{
			// This raises chkFreqAgility_CheckedChanged only when the value changes, and that
			// handler also enables or disables the pipe tabs.
			chkFreqAgility.Checked = val;
			ChannelTableEnable(val);
		}

		public bool GetFrequencyAgility()
		{
			return chkFreqAgility.Checked;
		}

		public bool GetPrimTx()
		{
			return chkPrimTx.Checked;
		}

		public void SetPrimTx(bool val)
		{
			chkPrimTx.Checked = val;
		}

		public bool GetUseTimer()
		{
			return rdTimer.Checked;
		}

		public void SetUseTimer(bool val)
		{
			rdTimer.Checked = val;
			// Both radio buttons are set, and udTimer is enabled directly, because the
			// CheckedChanged handler only runs on a change.
			rdButton.Checked = !val;
			udTimer.Enabled = val;
		}

		public int GetTimer()
		{
			return (int)udTimer.Value;
		}

		/// <summary>
		/// Clamps to the up-down range of 2 to 60. For example, 0 becomes 2, 100 becomes 60 and 30
		/// stays 30.
		/// </summary>
		public void SetTimer(int val)
		{
			if (val < udTimer.Maximum)
			{
				if (val > udTimer.Minimum)
				{
					udTimer.Value = val;
				}
				else
				{
					udTimer.Value = udTimer.Minimum;
				}
			}
			else
			{
				udTimer.Value = udTimer.Maximum;
			}
		}

		/// <summary>
		/// Only entries for pipes that have a tab are overwritten. The time is narrowed to a byte.
		/// </summary>
		public void GetPipesConfig(PipeConfig [] pipeConfig)
		{
			for (int pipeIndex=0; pipeIndex<pipeAgilityForms_.GetLength(0); pipeIndex++)
			{
				if (pipeAgilityForms_[pipeIndex] != null)
				{
					PipeAgility agility = (PipeAgility)pipeAgilityForms_[pipeIndex];
					pipeConfig[pipeIndex].agilityTimer = (byte)agility.GetTime();
					pipeConfig[pipeIndex].agilityEnabled = agility.GetAgilityEnabled();
				}
			}
		}

		private void SetPipesConfig(PipeConfig [] pipeConfig, bool isPrimTx)
		{

			for (int pipeIndex=0; pipeIndex<pipeAgilityForms_.GetLength(0); pipeIndex++)
			{
				if (pipeAgilityForms_[pipeIndex] != null)
				{

					PipeAgility agility = (PipeAgility)pipeAgilityForms_[pipeIndex];

					//set the functional interface
					agility.SetTime(pipeConfig[pipeIndex].agilityTimer);
					agility.SetAgilityEnabled(pipeConfig[pipeIndex].agilityEnabled);
				}
			}
			
			// Enables the channel table and the pipe tabs only when frequency agility is on.
			ChannelTableEnable(chkFreqAgility.Checked);
			tabControl1.Enabled = chkFreqAgility.Checked;
		}

		private void ChannelTableEnable(bool enable)
		{
			for (int rowIndex = 0; rowIndex < 16; rowIndex++)
			{
				CH[rowIndex].Enabled = enable;
			}
		}

		private void chkFreqAgility_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkFreqAgility.Checked)
			{
				ChannelTableEnable(true);
				tabControl1.Enabled = true;
			}
			else
			{
				ChannelTableEnable(false);
				tabControl1.Enabled = false;
			}
		}

		private void udTimer_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// If frequency agility is on and the pipe in selectedPipe_ has agility enabled, agility is
		/// cleared on every other pipe.
		/// </summary>
		private void UpdateAgilityTabs(bool updateEnable)
		{
			// Each pipe's agility check box is also re-enabled. For example, if pipe 2 is being
			// left with agility on, pipes 0 and 1 lose theirs, and otherwise no pipe changes.
			PipeAgility active = (PipeAgility)pipeAgilityForms_[selectedPipe_];
			bool enabled = active != null && active.GetAgilityEnabled();

			if (chkFreqAgility.Checked)
			{
				for (int pipeIndex=0; pipeIndex<pipeAgilityForms_.GetLength(0); pipeIndex++)
				{
					if (pipeAgilityForms_[pipeIndex] != null)
					{
					PipeAgility agility = (PipeAgility)pipeAgilityForms_[pipeIndex];
					agility.EnableAgilityCheckBox(true);
						if (enabled)
						{
							if (pipeIndex != selectedPipe_)
							{
								agility.SetAgilityEnabled(false);
							}
						}
					}
				} //for
			} //if freqAgilityChecked
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Runs before selectedPipe_ is updated, so it acts on the tab being left.
			UpdateAgilityTabs(true);

			// Controls[0] is the PipeAgility form that AddTabPages put on the tab.
			PipeAgility newTab = (PipeAgility)tabControl1.TabPages[tabControl1.SelectedIndex].Controls[0];

			// The tab is matched to its pipe by form instance, because tab positions skip disabled
			// pipes.
			for (int pipeIndex=0; pipeIndex<pipeAgilityForms_.GetLength(0); pipeIndex++)
			{
				if (pipeAgilityForms_[pipeIndex] != null)
				{
					PipeAgility agility = (PipeAgility)pipeAgilityForms_[pipeIndex];

					if (newTab == agility)
					{
						selectedPipe_ = pipeIndex;
						return;
					}
				}
			}
		}

	}
}
