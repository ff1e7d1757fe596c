/*
 * Exercises Fox and Nrf24l01 calls directly on boards 0 and 1: register and table round trips, the
 * error on a closed handle, board queries, and a two-chip transfer that first fails for want of a
 * receiver and then succeeds.
 */
using System;
using foxutils;
using nrf24l01ec;
using Xunit;

namespace nrf24l01ec.Tests
{
	/// <summary>
	/// Fox and Nrf24l01 on the stand-in's boards, with the calls no window makes.
	/// </summary>
	public class FoxTests
	{
		[Fact]
		public void FrequencyWrittenReadsBack()
		{
			Fox fox = Boards.Open(0);
			Nrf24l01 nrf = new Nrf24l01(ref fox);
			nrf.SetCE(0);
			nrf.WriteRfFrequency(2450);
			Assert.Equal(2450, nrf.ReadRfFrequency());
		}

		[Fact]
		public void ChannelTableAndPipeAgilityRoundTrip()
		{
			Fox fox = Boards.Open(0);
			byte[] table = new byte[16];
			for (int i = 0; i < 16; i++)
				table[i] = (byte)(3 * i + 1);
			fox.WriteChannelTable(table);
			byte[] read = new byte[16];
			fox.ReadChannelTable(read);
			Assert.Equal(table, read);
			fox.WritePipeFrequencyAgility(4, 37);
			Assert.Equal(37, fox.ReadPipeFrequencyAgility(4));
		}

		[Fact]
		public void CallOnClosedDeviceThrowsInvalidHandle()
		{
			UsbXDevice device = Boards.Device(1);
			Fox fox = new Fox(ref device);
			device.Close();
			ApplicationException e = Assert.Throws<ApplicationException>(() => fox.FirmwareVersion());
			// The failure surfaces as ApplicationException whose message carries the driver's
			// status name.
			Assert.Equal("USB Operation failed with status: Invalid Handle", e.Message);
		}

		[Fact]
		public void BoardCallsForCallersAreAnswered()
		{
			Fox fox = Boards.Open(1);
			// The second board opened reports 2, matching the number Program.OpenDevices gives it.
			Assert.Equal(2, fox.ReadUSBID());
			fox.WriteLED(1, 1);
			Environment.SetEnvironmentVariable("FOX_TEMPERATURE", "3000");
			Assert.Equal(3000u, fox.ReadTemperature());
			fox.WriteTxPayload(new byte[] { 5, 6, 7 }, 3);
			byte[] payload = new byte[32];
			Assert.Equal(3, fox.ReadTxPayload(payload));
			Assert.Equal(new byte[] { 5, 6, 7 }, new ArraySegment<byte>(payload, 0, 3));
			fox.WriteRxPayloadLength(2, 9);
			Assert.Equal(9, fox.ReadRxPayloadLength(2));
			fox.WriteTransmitControl(true, 7);
			bool useButtons = false;
			byte n = 0;
			fox.ReadTransmitControl(ref useButtons, ref n);
			Assert.True(useButtons);
			Assert.Equal(7, n);
			Assert.Equal(2, fox.ReadCommModeStatus());
			Assert.Equal(0u, fox.ReadRxData(new byte[256]));
			Assert.Equal(0xFF, fox.ReadLockByte());
			fox.Reset();
			fox = Boards.Open(1);
			// After Reset and a reopen, the TX payload length reads 32 and the link status event
			// reads 0.
			Assert.Equal(32, fox.ReadTxPayload(payload));
			byte e = 9, ch = 9;
			uint t = 9;
			fox.ReadLinkStatus(ref e, ref ch, ref t);
			Assert.Equal(0, e);
		}

		[Fact]
		public void ChipStatusFifoObserveAndPayloadCalls()
		{
			Fox tx = Boards.Open(0), rx = Boards.Open(1);
			Nrf24l01 chipTx = new Nrf24l01(ref tx), chipRx = new Nrf24l01(ref rx);
			byte[] address = { 1, 2, 3, 4, 5 };
			foreach (Nrf24l01 chip in new Nrf24l01[] { chipTx, chipRx })
			{
				chip.SetCE(0);
				chip.FlushTx();
				chip.FlushRx();
				// 0x70 writes ones to the three interrupt flags RX_DR, TX_DS and MAX_RT, clearing
				// them.
				chip.WriteStatus(0x70);
				chip.WriteSetupAw(5);
				chip.WriteRfChannel(40);
				chip.WriteEnRxAddr(0x01);
				chip.WriteEnAA(0x01);
				chip.WriteRxAddrPn(0, address, 5);
			}
			chipTx.WriteTxAddr(address, 5);
			// 0x0A powers up with CRC as transmitter; 0x0B adds PRIM_RX for the receiver.
			chipTx.WriteConfig(0x0A);
			chipRx.WriteConfig(0x0B);
			chipTx.WriteTxPayload(new byte[] { 0x11, 0x22 }, 2);
			// Masking with 0x11 keeps TX_EMPTY and RX_EMPTY: 0x01 means a payload waits to send
			// and nothing was received.
			Assert.Equal(0x01, chipTx.ReadFifoStatus() & 0x11);

			// No receiver listening: auto ack makes the chip retry and stop at MAX_RT.
			chipTx.SetCE(1);
			Assert.Equal(0x10, chipTx.ReadStatus() & 0x10);
			// The high nibble of OBSERVE_TX, the lost-packet count, reads 1 after that failure.
			Assert.Equal(0x10, chipTx.ReadObserveTx() & 0xF0);
			chipTx.SetCE(0);
			chipTx.WriteStatus(0x10);

			chipRx.SetCE(1);
			chipTx.SetCE(1);
			// TX_DS on the sender and RX_DR on the receiver; bits 3:1 give pipe 0 as the source.
			Assert.Equal(0x20, chipTx.ReadStatus() & 0x20);
			Assert.Equal(0x40, chipRx.ReadStatus() & 0x40);
			Assert.Equal(0, (chipRx.ReadStatus() >> 1) & 7);
			Assert.Equal(0x00, chipRx.ReadFifoStatus() & 0x01);
			byte[] received = new byte[2];
			chipRx.ReadRxPayload(received, 2);
			Assert.Equal(new byte[] { 0x11, 0x22 }, received);
			// Reading the payload empties the receive FIFO again.
			Assert.Equal(0x01, chipRx.ReadFifoStatus() & 0x01);
			chipTx.SetCE(0);
			chipRx.SetCE(0);
		}
	}
}
