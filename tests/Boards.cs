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
			return Program.OpenDevices()[index];
		}

		public static Fox Open(uint index)
		{
			UsbXDevice device = Device(index);
			return new Fox(ref device);
		}
	}
}
