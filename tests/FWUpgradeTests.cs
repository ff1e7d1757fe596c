/*
 * Runs FWUpgrade against board 1 with hex files generated into a fresh temporary folder, then
 * reads the flash back through the board's 512-byte page buffer in 32-byte blocks. Page 0's reset
 * jump tells which half the board runs; the tests set it, upgrade, and check which file was
 * written and where the jump then points.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using foxutils;
using Xunit;

namespace nrf24l01ec.Tests
{
	public class FWUpgradeTests
	{
		Fox fox_ = Boards.Open(1);

		/// <summary>
		/// Writes an Intel HEX file of len bytes from address 0: page 0 jumps to jump, the rest
		/// counts up.
		/// </summary>
		static void WriteHex(string path, int len, int jump)
		{
			StringBuilder hex = new StringBuilder();
			for (int addr = 0; addr < len; addr += 16)
			{
				int n = Math.Min(16, len - addr);
				// The checksum sums the count, both address bytes, the type (0) and each data
				// byte, and writes the low byte of the negated total, so the whole record sums to
				// 0 mod 256.
				int sum = n + (addr >> 8) + (addr & 0xFF);
				hex.AppendFormat(":{0:X2}{1:X4}00", n, addr);
				for (int i = 0; i < n; i++)
				{
					int b = Byte(addr + i, jump);
					sum += b;
					hex.AppendFormat("{0:X2}", b);
				}
				hex.AppendFormat("{0:X2}\n", (-sum) & 0xFF);
			}
			hex.Append(":00000001FF\n");
			File.WriteAllText(path, hex.ToString());
		}

		static int Byte(int addr, int jump)
		{
			// Bytes 0 to 2 hold 0x02 and the jump target, high byte first; every other address
			// holds addr * 7 mod 256.
			if (addr == 0) return 0x02;
			if (addr == 1) return jump >> 8;
			if (addr == 2) return jump & 0xFF;
			return (addr * 7) & 0xFF;
		}

		string Folder(int upperLen)
		{
			string folder = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// Both files start at address 0; the upper file's length decides how far it reaches
			// past 0x2000.
			WriteHex(Path.Combine(folder, "nrf24l01fw-h.hex"), upperLen, 0x2000);
			WriteHex(Path.Combine(folder, "nrf24l01fw-l.hex"), 6000, 0x0200);
			return folder;
		}

		byte[] ReadFlash(int addr, int len)
		{
			// Rounded up to whole blocks, so 5200 becomes 5216. A page is loaded only on a
			// 512-byte boundary, so addr must be page-aligned.
			byte[] flash = new byte[(len + 31) / 32 * 32];
			byte[] block = new byte[32];
			for (int i = 0; i < len; i += 32)
			{
				if ((addr + i) % 512 == 0)
					fox_.ReadFlashPage((byte)((addr + i) / 512));
				fox_.ReadFlashBufferBlock((byte)((addr + i) % 512 / 32), block);
				Array.Copy(block, 0, flash, i, 32);
			}
			return flash;
		}

		DialogResult Upgrade(string folder, Action<Form> answer, string retryFolder = null)
		{
			FWUpgrade dlg = new FWUpgrade(ref fox_);
			dlg.Show();
			Ui.Get<TextBox>(dlg, "txtFirmwareLocation").Text = folder;
			if (answer == null)
				Ui.Click(dlg, "btnUpgrade");
			else
				Ui.Answer<Form>(() => Ui.Click(dlg, "btnUpgrade"), answer);
			if (retryFolder != null)
			{
				Ui.Get<TextBox>(dlg, "txtFirmwareLocation").Text = retryFolder;
				Ui.Click(dlg, "btnUpgrade");
			}
			DialogResult result = dlg.DialogResult;
			dlg.Close();
			return result;
		}

		/// <summary>
		/// Points page 0's reset jump at the lower half, as a board running lower code has it.
		/// </summary>
		void RunLowerCode()
		{
			fox_.ReadFlashPage(0);
			byte[] page0 = new byte[32];
			fox_.ReadFlashBufferBlock(0, page0);
			// Only the high byte of the target changes, to 0x02, so the jump lands in the lower
			// half.
			page0[1] = 0x02;
			fox_.WriteFlashBufferBlock(0, page0);
			fox_.WriteFlashPage(0);
		}

		[Fact]
		public void UpgradeProgramsTheHalfNotInUseThenPageZero()
		{
			RunLowerCode();
			string folder = Folder(0x2000 + 5200);
			Assert.Equal(DialogResult.OK, Upgrade(folder, null));
			byte[] upper = ReadFlash(0x2000, 5200);
			for (int i = 0; i < 5200; i++)
				Assert.Equal(Byte(0x2000 + i, 0x2000), upper[i]);
			// Page 0 now jumps to 0x2000, the start of the upper half.
			Assert.Equal(new byte[] { 0x02, 0x20, 0x00 }, new ArraySegment<byte>(ReadFlash(0, 32), 0, 3));
			Assert.Equal(folder, new Settings().Get("Settings", "FirmwareLocation", ""));

			// The board now runs the upper half (a reset jump to 0x2000), so the next upgrade takes the
			// lower file.
			Assert.Equal(DialogResult.OK, Upgrade(folder, null));
			// Byte 0x300 is at offset 0x100 of the read from 0x200; (0x300 * 7) & 0xFF = 0.
			Assert.Equal(Byte(0x300, 0x200), ReadFlash(0x200, 512)[0x100]);
			Assert.Equal(0x02, ReadFlash(0, 32)[1]);
		}

		[Fact]
		public void AShortOrMissingFileIsRefused()
		{
			string shown = null;
			// An upper file of only 0x2000 + 100 bytes is refused; the retry folder has the full
			// 5200 bytes past 0x2000.
			string folder = Folder(0x2000 + 100);
			RunLowerCode();
			// The refusal leaves the dialog open, so the user can pick another folder and go on.
			Assert.Equal(DialogResult.OK, Upgrade(folder, form => { shown = MessageText(form); form.Close(); }, Folder(0x2000 + 5200)));
			Assert.Contains("No valid hex file found at the specified location", shown);
			File.Delete(Path.Combine(folder, "nrf24l01fw-h.hex"));
			File.Delete(Path.Combine(folder, "nrf24l01fw-l.hex"));
			// With both files gone the dialog ends with No.
			Assert.Equal(DialogResult.No, Upgrade(folder, form => form.Close()));
		}

		static string MessageText(Form form)
		{
			// Reads the text by reflection from a non-public field of the runtime's internal
			// message box form.
			return (string)typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
		}

		[Fact]
		public void NeedUpgradeComparesVersionIniWithTheBoard()
		{
			string versionFile = Path.Combine(Application.StartupPath, "version.ini");
			UsbXDevice device = Boards.Device(1);
			MainForm mainForm = new MainForm(ref device);
			File.Delete(versionFile);
			Assert.False(mainForm.NeedUpgrade());
			File.WriteAllText(versionFile, "[firmware]\nversion=0200\n");
			Assert.True(mainForm.NeedUpgrade());
			File.WriteAllText(versionFile, "version=0102\n");
			// Without the [firmware] header the version is not used, so no upgrade is reported.
			Assert.False(mainForm.NeedUpgrade());
			File.Delete(versionFile);
		}
	}
}
