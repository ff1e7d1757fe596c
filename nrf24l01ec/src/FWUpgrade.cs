/*
 * Reflashes the evaluation board over USB in two halves, so the half that is not currently running
 * is replaced while the running one stays intact. btnUpgrade_Click reads byte 1 of flash page 0 to
 * decide which half is live. It then loads the hex image for the other half into a 16 KB buffer,
 * writes and verifies that half page by page, and only after that rewrites page 0. Every transfer
 * goes through the shared Fox object: 16 blocks of 32 bytes (one 0x200 page) are moved with the
 * buffer-block calls, and the page number is passed to ReadFlashPage or WriteFlashPage. The
 * firmware folder is read from Settings on construction and saved back on close.
 */
using System;
using System.Drawing;
using foxutils;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace nrf24l01ec
{
	public class FWUpgrade : System.Windows.Forms.Form
	{
		/// <summary>
		/// Total image size, 16384 bytes, which is 32 pages of 0x200; hexBuf in btnUpgrade_Click is
		/// sized to it.
		/// </summary>
		private const uint flashSize = 0x4000;
		/// <summary>
		/// One flash page, 512 bytes, moved as 16 blocks of 32 bytes; page numbers sent to the
		/// device are addresses divided by this.
		/// </summary>
		private const uint flashPage = 0x200;
		/// <summary>
		/// Boundary between the lower and upper 8 KB halves; the upper image is written from here,
		/// and CheckHexBuf adds it to the minimum code size when it checks an upper image.
		/// </summary>
		private const uint flashDiv = 0x2000;

		/// <summary>
		/// Loaded when the board is running from the upper half, so the lower half is the one
		/// rewritten.
		/// </summary>
		private const string hexFileLower_ = "nrf24l01fw-l.hex";
		/// <summary>
		/// Loaded when the board is running from the lower half, so the upper half is the one
		/// rewritten.
		/// </summary>
		private const string hexFileUpper_ = "nrf24l01fw-h.hex";

		/// <summary>
		/// Flags for EnableMenuItem: the item is addressed by its position and is either greyed or
		/// enabled again.
		/// </summary>
		private const Int32 MF_BYPOSITION = 0x400;
		private const Int32 MF_GRAYED = 0x1;
		private const Int32 MF_ENABLED = 0x0;

		/// <summary>
		/// Device link passed in by the caller; every flash read and write in this form goes
		/// through it.
		/// </summary>
		private Fox fox_;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button btnUpgrade;
		private System.Windows.Forms.Label labelFlash;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtFirmwareLocation;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.ComponentModel.Container components = null;

		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		private static extern int GetMenuItemCount(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern int EnableMenuItem(IntPtr hWnd, int nPos, int wFlags);

		public FWUpgrade(ref Fox fox)
		{
			InitializeComponent();
			fox_ = fox;
			// The title gains the device number, and the folder box starts with the saved firmware
			// location, falling back to the application folder.
			this.Text += " (USB " + fox_.GetDeviceInt() + ")";
			Settings settings = new Settings();
			txtFirmwareLocation.Text = settings.Get("Settings", "FirmwareLocation", Application.StartupPath);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.labelFlash = new System.Windows.Forms.Label();
			this.btnUpgrade = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.txtFirmwareLocation = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 112);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(344, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "Your evaluation board must be upgraded with new firmware. Please press the \"Upgra" +
				"de\" button to start.";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 80);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(264, 23);
			this.progressBar1.TabIndex = 1;
			// 
			// labelFlash
			// 
			this.labelFlash.Location = new System.Drawing.Point(8, 56);
			this.labelFlash.Name = "labelFlash";
			this.labelFlash.Size = new System.Drawing.Size(344, 16);
			this.labelFlash.TabIndex = 2;
			this.labelFlash.Text = "Upgrade progress:";
			// 
			// btnUpgrade
			// 
			this.btnUpgrade.Location = new System.Drawing.Point(280, 80);
			this.btnUpgrade.Name = "btnUpgrade";
			this.btnUpgrade.TabIndex = 3;
			this.btnUpgrade.Text = "Upgrade";
			this.btnUpgrade.Click += new System.EventHandler(this.btnUpgrade_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.TabIndex = 4;
			this.label2.Text = "Firmware Location:";
			// 
			// txtFirmwareLocation
			// 
			this.txtFirmwareLocation.Location = new System.Drawing.Point(8, 30);
			this.txtFirmwareLocation.Name = "txtFirmwareLocation";
			this.txtFirmwareLocation.Size = new System.Drawing.Size(264, 20);
			this.txtFirmwareLocation.TabIndex = 5;
			this.txtFirmwareLocation.Text = "";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(280, 30);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 22);
			this.btnBrowse.TabIndex = 6;
			this.btnBrowse.Text = "Browse...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// FWUpgrade
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(358, 147);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtFirmwareLocation);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnUpgrade);
			this.Controls.Add(this.labelFlash);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FWUpgrade";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Firmware Upgrade";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FWUpgrade_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		//==========================================================================================
		private string GetStatus(int status)
		{    
			// Codes 1 to 14 append a name; any other code returns the prefix with nothing after
			// it.
			string msg = "Operation failed with status: ";    
			switch(status)    
			{      
				case 1:        
					msg += "Invalid Handle";        
					break;      

				case 2:        
					msg += "Read Error";        
					break;      

				case 3:        
					msg += "RX Queue Not Ready";        
					break;      

				case 4:        
					msg += "Write Error";        
					break;

				case 5:        
					msg += "Reset Error";        
					break;      

				case 6:        
					msg += "Invalid Parameter";        
					break;      

				case 7:        
					msg += "Invalid Request Length";        
					break;      

				case 8:        
					msg += "Device IO Failed";        
					break;      

				case 9:        
					msg += "Invalid Baud Rate";        
					break;      

				case 10:        
					msg += "Function Not Supported";        
					break;      

				case 11:        
					msg += "Global Data Error";       
					break;      

				case 12:        
					msg += "System Error Code";
					break;

				case 13:
					msg += "Read Timed Out";
					break;

				case 14:
					msg += "Write Timed Out";
					break;
			}    
			return(msg);  
		}

		//==========================================================================================
		private bool IsFirmwareLocationUpper()
		{
			// Byte 1 of page 0 of 0x20 or more (a reset jump to 0x2000 or above) is taken to mean the
			// running code is in the upper half.
			// This is why page 0 is written last.
			byte[] buf = new byte[64];
			// Asks the device to load page 0, waits, then reads block 0 into buf; only buf[1] is
			// examined.
			fox_.ReadFlashPage(0);
			Thread.Sleep(100);
			fox_.ReadFlashBufferBlock(0, buf);
			if(buf[1] >= 0x20)
				return(true);
			return(false);
		}

		//==========================================================================================
		private uint ReadHexFile(string fileName, byte[] hexBuf)
		{
			uint haddr = 0;
			string currentDir = Environment.CurrentDirectory;
			// The current directory is switched to the chosen folder so the bare file name
			// resolves there, and it is restored after the read; haddr comes back from
			// HexFile.Read unchanged.
			Environment.CurrentDirectory = txtFirmwareLocation.Text;
			HexFile hexFile = new HexFile(fileName);
			hexFile.Read(hexBuf, hexBuf.Length, 0, ref haddr);
			Environment.CurrentDirectory = currentDir;
			return(haddr);
		}

		//==========================================================================================
		private bool CheckHexBuf(byte[] hexBuf, uint haddr, bool isUpper)
		{
			Settings settings = new Settings();
			uint minAppCodeSize = (uint)settings.Get("Settings", "MinCodeSize", 5000);
			// With the default of 5000, a lower image (isUpper true) must reach address 5000; an
			// upper image starts at 0x2000, so it must reach 5000 + 8192 = 13192. Anything less
			// counts as no valid file.
			if(isUpper)
			{
				if(haddr >= minAppCodeSize)
					return(true);
			}
			else
			{
				if(haddr >= (minAppCodeSize+flashDiv))
					return(true);
			}
			return(false);
		}

		//==========================================================================================
		private void FlashProgramSection(byte[] hexBuf, uint haddr, bool bUpper)
		{
			byte[] flashBuf = new byte[32];
			uint baseAddr;
			uint nPages = 0;
			uint i, j;
			labelFlash.Text = "Programming Flash...";
			Update();
			// The lower image starts at page 1, not page 0, because page 0 is left for
			// FlashInterruptVectors at the very end; the upper image starts at 0x2000.
			if(bUpper)
				baseAddr = flashPage;
			else
				baseAddr = flashDiv;
			// Pages are counted from baseAddr up to haddr, and a partial page is rounded up.
			// Example: lower image with haddr 0x1450 gives (0x1450 - 0x200) / 0x200 = 9, remainder
			// 0x50, so 10 pages cover 0x200 to 0x15FF. With the default minimum, CheckHexBuf keeps
			// haddr above baseAddr, so the unsigned subtraction stays positive.
			nPages = (haddr - baseAddr) / flashPage;
			if((haddr % flashPage) > 0)
				nPages++;
			progressBar1.Minimum = 0;
			progressBar1.Maximum = (int)nPages;
			progressBar1.Value = 0;
			for(i = 0; i < nPages; i++)
			{
				uint pageAddress = baseAddr + (flashPage * i);
				// Sixteen 32-byte blocks fill one page in the device buffer before WriteFlashPage
				// receives the page number, e.g. 0x2400 / 0x200 = 18.
				for(j = 0; j < 16; j++)
				{
					Array.Copy(hexBuf, pageAddress+(32*j), 
						flashBuf, 0, 32);
					fox_.WriteFlashBufferBlock((byte)j, flashBuf);
					Thread.Sleep(10);
				}      
				fox_.WriteFlashPage((byte)(pageAddress/flashPage));
				Thread.Sleep(100);
				progressBar1.Increment(1);
			}
		}

		//=========================================================================================
		private bool BlockCompare(byte[] src, uint srcIndex, byte[] dest, uint destIndex, uint nBytes)
		{
			// Stops at the first byte that differs; with nBytes 0 it returns true.
			uint i;
			for(i = 0; i < nBytes; i++)
				if(src[srcIndex+i] != dest[destIndex+i])
					return(false);
			return(true);
		}

		//==========================================================================================
		private bool VerifyProgramSection(byte[] hexBuf, uint haddr, bool bUpper)
		{
			byte[] flashBuf = new byte[32];
			uint baseAddr;
			uint nPages = 0;
			uint i, j;
			labelFlash.Text = "Verifying Flash...";
			Update();
			if(bUpper)
				baseAddr = flashPage;
			else
				baseAddr = flashDiv;
			// Same base address and page count as FlashProgramSection, so each page just written
			// is read back.
			nPages = (haddr - baseAddr) / flashPage;
			if((haddr % flashPage) > 0)
				nPages++;
			progressBar1.Minimum = 0;
			progressBar1.Maximum = (int)nPages;
			progressBar1.Value = 0;
			for(i = 0; i < nPages; i++)
			{
				uint pageAddress = baseAddr + (flashPage * i);
				// Each page is loaded into the device buffer and then read back block by block;
				// the first block that does not match ends verification with false and leaves the
				// progress bar part-way.
				fox_.ReadFlashPage((byte)(pageAddress/flashPage));
				Thread.Sleep(100);
				for(j = 0; j < 16; j++)
				{
					fox_.ReadFlashBufferBlock((byte)j, flashBuf);
					if(!BlockCompare(hexBuf, pageAddress+(32*j), flashBuf, 0, 32))
						return(false);
					Thread.Sleep(10);
				}      
				progressBar1.Increment(1);
			}   
			return(true);
		}

		//==========================================================================================
		private void FlashInterruptVectors(byte[] hexBuf)
		{
			byte[] flashBuf = new byte[32];
			uint i;
			labelFlash.Text = "Programming boot block...";
			progressBar1.Minimum = 0;
			progressBar1.Maximum = 16;
			progressBar1.Value = 0;
			// Page 0 is taken from the first 512 bytes of the newly loaded image; once it is
			// written, its byte 1 decides which half IsFirmwareLocationUpper reports next time.
			for(i = 0; i < 16; i++)
			{
				Array.Copy(hexBuf, 32*i, flashBuf, 0, 32);
				fox_.WriteFlashBufferBlock((byte)i, flashBuf);
				Thread.Sleep(10);
				progressBar1.Increment(1);   
			}      
			fox_.WriteFlashPage(0x0);
			progressBar1.Increment(1);
		}

		//==========================================================================================
		private void btnUpgrade_Click(object sender, System.EventArgs e)
		{
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				byte[] hexBuf = new byte[flashSize];
				uint i, haddr;
				bool bUpper;
				string hexFile;
				btnBrowse.Enabled = false;
				btnUpgrade.Enabled = false;
				// Disable close button to prevent user from exiting
				// this form!
				IntPtr hMenu = GetSystemMenu(Handle, false);
				int menuItemCount = GetMenuItemCount(hMenu);
				// The last system-menu item stays greyed for the whole upgrade; it is enabled
				// again only on the invalid-file path below.
				EnableMenuItem(hMenu, menuItemCount-1, MF_BYPOSITION | MF_GRAYED);
				// Determine what code is on board
				bUpper = IsFirmwareLocationUpper();
				// The file chosen is for the half that is not running, so the live code is not
				// overwritten while the other half is programmed.
				if(bUpper)
					hexFile = hexFileLower_;
				else
					hexFile = hexFileUpper_;
				// Because of the 0xFF prefill, addresses the hex file leaves out are written and
				// verified as 0xFF.
				for(i = 0; i < flashSize; i++)
					hexBuf[i] = 0xff;
				haddr = ReadHexFile(hexFile, hexBuf);
				if(!CheckHexBuf(hexBuf, haddr, bUpper))
				{
					MessageBox.Show("No valid hex file found at the specified location");
					// The dialog stays open for another try, so it is unlocked again.
					btnBrowse.Enabled = true;
					btnUpgrade.Enabled = true;
					EnableMenuItem(hMenu, menuItemCount-1, MF_BYPOSITION | MF_ENABLED);
					this.Cursor = oldCursor;
					return;
				}
				fox_.ReadLockByte();
				// The half is written and verified before page 0 is replaced, so any failure
				// before FlashInterruptVectors leaves the old page 0 in place.
				FlashProgramSection(hexBuf, haddr, bUpper);
				if(!VerifyProgramSection(hexBuf, haddr, bUpper))
					throw new ApplicationException("Verification error");
				FlashInterruptVectors(hexBuf);
				this.DialogResult = DialogResult.OK;
				this.Cursor = oldCursor;
			}
			catch(Exception ex)
			{
				// Any exception, including a failed verify, is shown to the user and the dialog
				// result becomes No.
				MessageBox.Show(this.Parent, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.DialogResult = DialogResult.No;
				this.Cursor = oldCursor;
			}
		}

		//==========================================================================================
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			DialogResult result = folderBrowserDialog1.ShowDialog();
			if(result == DialogResult.OK)
				txtFirmwareLocation.Text = folderBrowserDialog1.SelectedPath;
		}

		//==========================================================================================
		private void FWUpgrade_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Save firmware location folder for next time
			Settings settings = new Settings();
			// Saved on every close, whether or not an upgrade ran or succeeded.
			settings.Save("Settings", "FirmwareLocation", txtFirmwareLocation.Text);
		}
	}
}
