/*
 * Hosts one LinkTab per pipe in a tab control: a single tab when the device is the primary
 * transmitter, and six otherwise. The caller moves settings in and out with SetPipesConfig and
 * GetPipesConfig, which translate between the PipeConfig retransmit-delay code and the microsecond
 * value the tabs show.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nrf24l01ec
{
	public class LinkEngine : System.Windows.Forms.Form
	{
		/// <summary>
		/// Its length sets the pipe count that every loop here uses; each entry is a LinkTab form.
		/// </summary>
		private object[] linkTabs_;
		private bool isPrimTx_;
		private bool freqAgility_;
		private System.Windows.Forms.TabControl tabControl1;

		public LinkEngine(bool isPrimTx, bool freqAgility, int deviceNum)
		{
			freqAgility_ = freqAgility;
			InitializeComponent();
			this.Text += " (USB " + deviceNum + ")";
			isPrimTx_ = isPrimTx;
			if(isPrimTx_)
			{
				linkTabs_ = new object[1];
			}
			else
			{
				linkTabs_ = new object[6];
			}
			AddTabPages();
		}
		
		private System.ComponentModel.Container components = null;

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
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(400, 213);
			this.tabControl1.TabIndex = 0;
			// 
			// LinkEngine
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 213);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LinkEngine";
			this.Text = "Link Engine";
			this.ResumeLayout(false);
		}
		#endregion

		//==========================================================================================
		private void AddTabPages()
		{
			int i;
			int nPipes = linkTabs_.GetLength(0);
			for(i = 0; i < nPipes; i++)
			{
				string tabText = "Pipe " + i.ToString();
				System.Windows.Forms.TabPage tabPage = new TabPage(tabText);
				// Each tab receives the inverse of isPrimTx as its receive flag; TopLevel is
				// cleared because a top-level Form cannot be added to another control's
				// collection.
				LinkTab linkTab = new LinkTab(!isPrimTx_, freqAgility_);
				linkTab.TopLevel = false;
				tabPage.Controls.Add(linkTab);
				tabPage.ClientSize = linkTab.Size;
				tabPage.Update();
				tabControl1.Update();
				Update();
				linkTab.Show();
				linkTab.Update();
				tabControl1.TabPages.Add(tabPage);
				linkTabs_[i] = linkTab;
			}
		}

		//==========================================================================================
		public void SetPipesConfig(PipeConfig[] pipesConfig)
		{
			int nPipes = linkTabs_.GetLength(0);
			// pipesConfig must have at least as many entries as there are tabs. The delay code
			// maps to 250 * (code + 1) microseconds, so code 3 gives 1000.
			for(int i = 0; i < nPipes; i++)
			{
				LinkTab linkTab = (LinkTab)linkTabs_[i];
				linkTab.SetPipeEnabled(pipesConfig[i].isEnabled);
				linkTab.SetAutoAckEnabled(pipesConfig[i].autoAckEnabled);
				linkTab.SetRetransmitCounter(pipesConfig[i].retranCounter);
				linkTab.SetRetransmitDelay(250 * (1u + pipesConfig[i].retranDelay));
			}
		}

		//==========================================================================================
		public void GetPipesConfig(PipeConfig[] pipesConfig)
		{
			int nPipes = linkTabs_.GetLength(0);
			for(int i = 0; i < nPipes; i++)
			{
				LinkTab linkTab = (LinkTab)linkTabs_[i];
				pipesConfig[i].isEnabled = linkTab.GetPipeEnabled();
				pipesConfig[i].autoAckEnabled = linkTab.GetAutoAckEnabled();
				pipesConfig[i].retranCounter = linkTab.GetRetransmitCounter();
				// Reverse of the mapping above with integer division: 1000 gives 3, and 300 gives
				// 0.
				pipesConfig[i].retranDelay = (byte)((linkTab.GetRetransmitDelay() / 250) - 1);
			}
		}
	}
}
