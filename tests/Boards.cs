using foxutils;

namespace nrf24l01ec.Tests
{
	/// <summary>
	/// Opens the stand-in's boards as the program does.
	/// </summary>
	static class Boards
	{
		public static UsbXDevice Device(uint index)
		{
			UsbXDevice device = new UsbX().Open(index);
			device.SetDeviceInt((int)index + 1);
			return device;
		}

		public static Fox Open(uint index)
		{
			UsbXDevice device = Device(index);
			return new Fox(ref device);
		}
	}
}
