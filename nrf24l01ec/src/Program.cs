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
			UsbXDevice[] devices = OpenDevices();
			if (devices.Length == 0)
			{
				MessageBox.Show("No evaluation board was found. Please connect a board and start the program again.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			Application.Run(new MainWindow(devices));
		}

		/// <summary>
		/// Opens every board the driver reports, numbered from 1 in the driver's order.
		/// </summary>
		public static UsbXDevice[] OpenDevices()
		{
			UsbX usbx = new UsbX();
			usbx.SetTimeouts(1000, 1000);
			UsbXDevice[] devices = new UsbXDevice[usbx.GetNumDevices()];
			for (uint i = 0; i < devices.Length; i++)
			{
				devices[i] = usbx.Open(i);
				devices[i].SetDeviceInt((int)i + 1);
			}
			return devices;
		}
	}
}
