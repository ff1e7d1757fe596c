/*
 * Builds one tab per opened board, titled with the board's number, each holding that board's
 * MainForm embedded as a child control. The About item shows the selected tab's firmware version,
 * loading resizes the window to fit the embedded form, and closing calls Cleanup on every form.
 */
using System;
using System.Windows.Forms;

namespace nrf24l01ec
{
	/// <summary>
	/// Main window: one tab per board, each holding that board's MainForm.
	/// </summary>
	public class MainWindow : System.Windows.Forms.Form
	{
		private MainForm[] mainForms_;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.TabControl tabControl1;

		public MainWindow(UsbXDevice[] devices)
		{
			InitializeComponent();
			// Forms share their index with devices and tab pages, which mnuAbout_Click relies on
			// through SelectedIndex.
			mainForms_ = new MainForm[devices.Length];
			for (int i = 0; i < devices.Length; i++)
			{
				TabPage tabPage = new TabPage("USB " + devices[i].GetDeviceInt());
				mainForms_[i] = new MainForm(ref devices[i]);
				// A Form has to stop being top-level before another control can hold it.
				mainForms_[i].TopLevel = false;
				tabPage.Controls.Add(mainForms_[i]);
				mainForms_[i].Show();
				tabControl1.TabPages.Add(tabPage);
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnuFile,
																					  this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuExit});
			this.mnuFile.Text = "&File";
			// 
			// mnuExit
			// 
			this.mnuExit.Index = 0;
			this.mnuExit.Text = "E&xit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 1;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuAbout});
			this.mnuHelp.Text = "&Help";
			// 
			// mnuAbout
			// 
			this.mnuAbout.Index = 0;
			this.mnuAbout.Text = "&About...";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(512, 282);
			this.tabControl1.TabIndex = 0;
			// 
			// MainWindow
			// 
			this.ClientSize = new System.Drawing.Size(512, 282);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "MainWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "nRF24L01 Evaluation and Configuration";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
			this.Load += new System.EventHandler(this.MainWindow_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			AboutDlg dlg = new AboutDlg(mainForms_[tabControl1.SelectedIndex].FirmwareVersion());
			dlg.Owner = this;
			dlg.ShowDialog(this);
			dlg.Dispose();
		}

		/// <summary>
		/// Reads only the first form; Program opens this window only when at least one board
		/// exists.
		/// </summary>
		private void MainWindow_Load(object sender, System.EventArgs e)
		{
			// Each MainForm has taken its final size by now; the window grows to show it whole.
			ClientSize += mainForms_[0].Size - tabControl1.DisplayRectangle.Size;
		}

		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			foreach (MainForm mainForm in mainForms_)
				mainForm.Cleanup();
		}
	}
}
