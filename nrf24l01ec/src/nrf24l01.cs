/*
 * Driver for an nRF24L01 radio that turns register and command access into SPI transfers through
 * the Fox board. Each transfer calls SPIChipSelect(0), clocks a command byte and any data bytes
 * through SPIReadWrite, then calls SPIChipSelect(1). Reads send 0x00 and keep the byte that comes
 * back. The public wrappers convert register fields to and from MHz, dBm and address width. Some
 * of them read and rewrite a register so its other bits are kept.
 */
using foxutils;

namespace nrf24l01ec
{
	public class Nrf24l01
	{
		// Bit Mnemonics
		private static byte R_REGISTER    = 0x00;  // last 5 bits will indicate reg address
		/// <summary>
		/// Writes OR this into the register address, so writing RF_CH sends 0x25. Reads send the
		/// bare address because R_REGISTER is zero.
		/// </summary>
		private static byte W_REGISTER    = 0x20;  // last 5 bits will indicate reg address
		private static byte CONFIG        = 0x00;
		private static byte EN_AA         = 0x01;
		private static byte EN_RXADDR     = 0x02;
		private static byte SETUP_AW      = 0x03;
		private static byte SETUP_RETR    = 0x04;
		private static byte RF_CH         = 0x05;
		private static byte RF_SETUP      = 0x06;
		private static byte STATUS        = 0x07;
		private static byte OBSERVE_TX    = 0x08;
		private static byte CD            = 0x09;
		private static byte RX_ADDR_P0    = 0x0A;
		private static byte RX_ADDR_P1    = 0x0B;
		private static byte RX_ADDR_P2    = 0x0C;
		private static byte RX_ADDR_P3    = 0x0D;
		private static byte RX_ADDR_P4    = 0x0E;
		private static byte RX_ADDR_P5    = 0x0F;
		private static byte TX_ADDR       = 0x10;
		private static byte RX_PW_P0      = 0x11;
		private static byte RX_PW_P1      = 0x12;
		private static byte RX_PW_P2      = 0x13;
		private static byte RX_PW_P3      = 0x14;
		private static byte RX_PW_P4      = 0x15;
		private static byte RX_PW_P5      = 0x16;
		private static byte FIFO_STATUS   = 0x17;
		private static byte TX_PLD        = 0xA0;
		private static byte RX_PLD        = 0x61;
		private static byte FLUSH_TX      = 0xE1;
		private static byte FLUSH_RX      = 0xE2;
		private static byte REUSE_TX_PL   = 0xE3;

		private Fox fox_;

		public Nrf24l01(ref Fox fox)
		{
			fox_ = fox;
		}

		/// <summary>
		/// The byte returned while the address is sent is discarded. The value is the byte clocked
		/// back by the dummy 0x00.
		/// </summary>
		private byte ReadSpiReg(byte addr)
		{
			byte val;
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(addr);
			val = fox_.SPIReadWrite(0x00);
			fox_.SPIChipSelect(1);
			return val;
		}

		/// <summary>
		/// Reads nBytes consecutive bytes within one chip-select window. val must hold at least
		/// nBytes.
		/// </summary>
		private void ReadSpiRegs(byte addr, byte[] val, int nBytes)
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(addr);
			for (int i = 0; i < nBytes; i++)
			{
				val[i] = fox_.SPIReadWrite(0x00);
			}
			fox_.SPIChipSelect(1);
		}

		private void WriteSpiReg(byte addr, byte val)
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite((byte)(W_REGISTER | addr));
			fox_.SPIReadWrite(val);
			fox_.SPIChipSelect(1);
		}

		private void WriteSpiRegs(byte addr, byte[] val, int nBytes)
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite((byte)(W_REGISTER | addr));
			for (int i = 0; i < nBytes; i++)
			{
				fox_.SPIReadWrite(val[i]);
			}
			fox_.SPIChipSelect(1);
		}

		public byte ReadConfig() { return ReadSpiReg(CONFIG); }
		public byte ReadEnAA() { return ReadSpiReg(EN_AA); }
		public byte ReadEnRxAddr() { return ReadSpiReg(EN_RXADDR); }
		/// <summary>
		/// The register stores the width minus 2, so a stored 3 reads as 5, and WriteSetupAw(5)
		/// stores 3.
		/// </summary>
		public byte ReadSetupAw() { byte b = ReadSpiReg(SETUP_AW); return (byte)(b + 2); }
		public byte ReadSetupRetr() { return ReadSpiReg(SETUP_RETR); }
		public byte ReadRfChannel() { return ReadSpiReg(RF_CH); }
		/// <summary>
		/// Uses the low 7 bits, capped at 124, and offsets them from 2400 MHz. For example, 2 gives
		/// 2402, and 127 gives 2524.
		/// </summary>
		public int ReadRfFrequency() { int n = ReadSpiReg(RF_CH) & 0x7F; if (n > 124) n = 124; return n + 2400; }
		public byte ReadRfSetup() { return ReadSpiReg(RF_SETUP); }
		/// <summary>
		/// Bits 2..1 give 0..3, which map to -18, -12, -6 and 0 dBm.
		/// </summary>
		public int ReadRfPower() { int n = ReadSpiReg(RF_SETUP); n = (n & 0x06) >> 1; return n * 6 - 18; }
		public bool ReadLNAHCURR() { byte n = ReadSpiReg(RF_SETUP); return !((n & 0x01) == 0); }
		public byte ReadStatus() { return ReadSpiReg(STATUS); }
		public byte ReadObserveTx() { return ReadSpiReg(OBSERVE_TX); }
		public byte ReadCD() { return ReadSpiReg(CD); }
		/// <summary>
		/// The pipe registers are consecutive, so n from 0 to 5 selects RX_ADDR_P0 through
		/// RX_ADDR_P5. RX_PW_P0 + n works the same way.
		/// </summary>
		public void ReadRxAddrPn(byte n, byte[] val, int nBytes) { ReadSpiRegs((byte)(RX_ADDR_P0 + n), val, nBytes); }
		public void ReadTxAddr(byte[] addr, int nBytes) { ReadSpiRegs(TX_ADDR, addr, nBytes); }
		public byte ReadRxPwPn(byte n) { return ReadSpiReg((byte)(RX_PW_P0 + n)); }
		public byte ReadFifoStatus() { return ReadSpiReg(FIFO_STATUS); }
		
		public void WriteConfig(byte val) { WriteSpiReg(CONFIG, val); }
		public void WriteEnAA(byte val) { WriteSpiReg(EN_AA, val); }
		public void WriteEnRxAddr(byte val) { WriteSpiReg(EN_RXADDR, val); }
		public void WriteSetupAw(byte val) { WriteSpiReg(SETUP_AW, (byte)(val - 2)); }
		public void WriteSetupRetr(byte val) { WriteSpiReg(SETUP_RETR, val); }
		public void WriteRfChannel(byte val) { WriteSpiReg(RF_CH, val); }
		/// <summary>
		/// The value is not clamped: 2450 writes 50, and a value below 2400 wraps when cast to
		/// byte.
		/// </summary>
		public void WriteRfFrequency(int val) { WriteSpiReg(RF_CH, (byte)(val - 2400)); }
		public void WriteRfSetup(byte val) { WriteSpiReg(RF_SETUP, val); }
		/// <summary>
		/// Inverse of ReadRfPower using integer division, so -6 writes 2, and -10 gives 8/6 = 1
		/// (-12 dBm). The mask 0xF9 keeps every RF_SETUP bit except bits 2..1.
		/// </summary>
		public void WriteRfPower(int val) { val = (18 + val)/6; byte n = ReadSpiReg(RF_SETUP); n = (byte)((n & 0xF9) | (val << 1)); WriteSpiReg(RF_SETUP, n); }
		/// <summary>
		/// Reads the register and rewrites only bit 0, so the rest of RF_SETUP is unchanged.
		/// </summary>
		public void WriteLNAHCURR(bool val) { byte n = ReadSpiReg(RF_SETUP); if (val) n |= 0x01; else n &= 0xFE; WriteSpiReg(RF_SETUP, n); }
		public void WriteStatus(byte val) { WriteSpiReg(STATUS, val); }
		public void WriteObserveTx(byte val) { WriteSpiReg(OBSERVE_TX, val); }
		public void WriteCD(byte val) { WriteSpiReg(CD, val); }
		public void WriteRxAddrPn(byte n, byte[] val, int nBytes) { WriteSpiRegs((byte)(RX_ADDR_P0 + n), val, nBytes); }
		public void WriteTxAddr(byte[] addr, int nBytes) { WriteSpiRegs(TX_ADDR, addr, nBytes); }
		public void WriteRxPwPn(byte n, byte val) { WriteSpiReg((byte)(RX_PW_P0 + n), val); }
		public void WriteFifoStatus(byte val) { WriteSpiReg(FIFO_STATUS, val); }
		/// <summary>
		/// Drives the chip-enable line directly instead of through an SPI transfer.
		/// </summary>
		public void SetCE(byte val) { fox_.ChipEnable(val); }
		public void WriteTxPayload(byte[] val, int nBytes)
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(TX_PLD);
			for (int i = 0; i < nBytes; i++)
			{
				fox_.SPIReadWrite(val[i]);
			}
			fox_.SPIChipSelect(1);
		}
		/// <summary>
		/// After the command byte, each 0x00 sent clocks one payload byte back into val, which must
		/// hold nBytes.
		/// </summary>
		public void ReadRxPayload(byte[] val, int nBytes)
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(RX_PLD);
			for (int i = 0; i < nBytes; i++)
			{
				val[i] = fox_.SPIReadWrite(0x00);
			}
			fox_.SPIChipSelect(1);
		}
		public void FlushTx()
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(FLUSH_TX);
			fox_.SPIChipSelect(1);
		}
		public void FlushRx()
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(FLUSH_RX);
			fox_.SPIChipSelect(1);
		}
		public void ReuseTxPl()
		{
			fox_.SPIChipSelect(0);
			fox_.SPIReadWrite(REUSE_TX_PL);
			fox_.SPIChipSelect(1);
		}

		/// <summary>
		/// Converts MHz to channel offsets before the Fox call, high value first. For example, 2480
		/// and 2402 become 80 and 2.
		/// </summary>
		public void StartFrequencySweepTx(int fh, int fl)
		{
			fox_.StartFrequencySweepTx((byte)(fh - 2400), (byte)(fl - 2400));
		}

		public void StartFrequencySweepRx(int fh, int fl)
		{
			fox_.StartFrequencySweepRx((byte)(fh - 2400), (byte)(fl - 2400));
		}

		public void StopFrequencySweep()
		{
			fox_.StopFrequencySweep();
		}
	}
}
