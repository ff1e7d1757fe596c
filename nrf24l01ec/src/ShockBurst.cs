using System.Windows.Forms;

namespace nrf24l01ec {
	/// <summary>
	/// Summary description for ShockBurst.
	/// </summary>
	public class ShockBurst : Form {
		
		private object[]		shockBurstTabs_;
		private bool			isPrimTx_;
		private bool			forceCrc_;
		private PipeConfig[]	pipesConfig_;
		private TabControl		tabControl1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Keeps the caller's array, not a copy. The Closing handler writes each pipe's values back
		/// into it. The array needs at least 1 entry for TX and 6 for RX.
		/// </summary>
		public ShockBurst(bool isPrimTx, bool forceCrc, int deviceNum, ref PipeConfig[] pipesConfig) {
			InitializeComponent();
			
			pipesConfig_ = pipesConfig;

			Text = Text + " (USB " + deviceNum + ")";

			isPrimTx_ = isPrimTx;
			forceCrc_ = forceCrc;
			// For PRIM TX, only the first tab will be provided to the users
			if(isPrimTx_) {
				shockBurstTabs_ = new object[1];
			}
			// For PRIM RX, All pipes are visible to the users
			else {
				shockBurstTabs_ = new object[6];
			}
			// AddTabPages must run first, since SetPipesConfig reads the pages it stores.
			AddTabPages();
			SetPipesConfig();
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
		private void InitializeComponent()
		{
			this.tabControl1 = new TabControl();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Dock = DockStyle.Top;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(472, 341);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// ShockBurst
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 341);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShockBurst";
			this.Text = "ShockBurst";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ShockBurst_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		private void AddTabPages() {
			int numOfPages;
			if(isPrimTx_) {
				numOfPages = 1;
			}
			else {
				numOfPages = 6;
			}
			for(int i=0; i<numOfPages; i++) {
				string tabName = "Pipe " + i.ToString();
				
				System.Windows.Forms.TabPage tabPage = new System.Windows.Forms.TabPage(tabName);
				
				// Add shockBurst page
				ShockBurstPage page = new ShockBurstPage(forceCrc_, isPrimTx_, i);
				// A Form must be made non-top-level before it can be added to another control's
				// Controls collection; otherwise adding it throws.
				page.TopLevel = false;
				tabPage.Controls.Add(page);
				tabPage.ClientSize = page.Size;
				tabPage.Update();
				this.tabControl1.Update();
				this.Update();
				page.Show();
				page.Update();

				this.tabControl1.TabPages.Add(tabPage);
				
				// Update the local variable
				shockBurstTabs_[i] = page;
			}		
		}

		/// <summary>
		/// Runs on SelectedIndexChanged. Pipes 1-5 copy address width and CRC from pipe 0, and
		/// pipes 2-5 also copy pipe 1's address. The copy happens only when a tab is selected, so a
		/// pipe never opened keeps its loaded values.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e) {
			int curPage = tabControl1.SelectedIndex;
			ShockBurstPage curPageObj = (ShockBurstPage) shockBurstTabs_[curPage];
			ShockBurstPage pipe0Page = (ShockBurstPage) shockBurstTabs_[0];
			
			// Get the address width of PIPE0 (if any)
			bool crcEnabled, crc16Bits;
			int addrWidth;
			// Initial values are needed because ref arguments must be definitely assigned.
			crcEnabled = true;
			crc16Bits = false;
			addrWidth = pipe0Page.GetAddrWidth();
			pipe0Page.GetCrc(ref crcEnabled, ref crc16Bits);
			// Apply the pipe0's configuration to all other pipes
			if(curPage > 0) {
				curPageObj.SetAddrWidth(addrWidth);
				curPageObj.SetCrc(crcEnabled, crc16Bits);
			}
			// Don't do for Pipe1, since itself is Pipe1
			if(curPage > 1) {
				// Fixed 5-byte buffer, whatever addrWidth is.
				byte[] pipe1Addr = new byte[5];
				ShockBurstPage pipe1Page = (ShockBurstPage) shockBurstTabs_[1];
				pipe1Page.GetAddress(pipe1Addr);
				curPageObj.SetAddress(pipe1Addr, false, addrWidth);
			}
		}

		private void SetPipesConfig() {
			for(int i=0; i<shockBurstTabs_.GetLength(0); i++) {
				ShockBurstPage page = (ShockBurstPage)shockBurstTabs_[i];
				// Set the address width
				page.SetAddrWidth(pipesConfig_[i].addressWidth);
				// Set the address
				page.SetAddress(pipesConfig_[i].address, true, pipesConfig_[i].addressWidth);
				// Set CRC enable
				page.SetCrc(pipesConfig_[i].crcEnabled, pipesConfig_[i].crc16Bits);
				// Set payload length and payload
				if(isPrimTx_) {
					page.SetPayloadLength(pipesConfig_[i].txPayloadLen);
					page.SetPayload(pipesConfig_[i].payload, pipesConfig_[i].txPayloadLen, pipesConfig_[i].useString);
				}
				else {
					page.SetPayloadLength(pipesConfig_[i].rxPayloadLen);
				}
			}
		}

		private void ShockBurst_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// save the ShockBurst configuration back to pipesConfig_

			for(int i=0; i<shockBurstTabs_.GetLength(0); i++) {
				ShockBurstPage page = (ShockBurstPage)shockBurstTabs_[i];
				// Get address
				page.GetAddress(pipesConfig_[i].address);
				// Get the address width
				pipesConfig_[i].addressWidth = page.GetAddrWidth();
				// Get CRC
				page.GetCrc(ref pipesConfig_[i].crcEnabled, ref pipesConfig_[i].crc16Bits);
				// Get payload length and payload
				if(isPrimTx_) {
					pipesConfig_[i].txPayloadLen = page.GetPayloadLength();
					// In TX mode only one page exists, so i is always 0 here.
					page.GetPayload(pipesConfig_[0].payload, ref pipesConfig_[0].useString);
				}
				else {
					pipesConfig_[i].rxPayloadLen = page.GetPayloadLength();
				}
			}
		}
	}
}
