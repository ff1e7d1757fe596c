using System;
using System.Windows.Forms;

namespace nrf24l01ec
{
	/// <summary>
	/// Opens every board the driver reports and shows them in the main window.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			UsbX usbx = new UsbX();
			usbx.SetTimeouts(1000, 1000);
			uint numDevices = usbx.GetNumDevices();
			if (numDevices == 0)
			{
				MessageBox.Show("No evaluation board was found. Please connect a board and start the program again.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			UsbXDevice[] devices = new UsbXDevice[numDevices];
			for (uint i = 0; i < numDevices; i++)
			{
				devices[i] = usbx.Open(i);
				devices[i].SetDeviceInt((int)i + 1);
			}
			Application.Run(new MainWindow(devices));
		}
	}
}
