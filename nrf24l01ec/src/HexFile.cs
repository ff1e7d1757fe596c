using System;
using System.IO;

namespace nrf24l01ec
{
	/// <summary>
	/// An Intel HEX file, named relative to the current directory.
	/// </summary>
	public class HexFile
	{
		private string fileName_;

		public HexFile(string fileName)
		{
			fileName_ = fileName;
		}

		/// <summary>
		/// Puts each data record (type 00) into buf at its address less offset, up to the end
		/// record (01). haddr comes back as one past the highest address written. A missing file
		/// throws.
		/// </summary>
		public void Read(byte[] buf, int len, int offset, ref uint haddr)
		{
			using (StreamReader f = new StreamReader(fileName_))
			{
				string line;
				while ((line = f.ReadLine()) != null)
				{
					line = line.Trim();
					if (!line.StartsWith(":"))
						continue;
					int count = Convert.ToInt32(line.Substring(1, 2), 16);
					int addr = Convert.ToInt32(line.Substring(3, 4), 16);
					int type = Convert.ToInt32(line.Substring(7, 2), 16);
					if (type == 1)
						break;
					if (type != 0)
						continue;
					for (int i = 0; i < count; i++)
					{
						int index = addr + i - offset;
						if (index < 0 || index >= len)
							continue;
						buf[index] = Convert.ToByte(line.Substring(9 + 2 * i, 2), 16);
						if (addr + i + 1 > haddr)
							haddr = (uint)(addr + i + 1);
					}
				}
			}
		}
	}
}
