namespace nrf24l01ec
{
	/// <summary>
	/// This is a struct, but address and payload are arrays, so copies of it share them.
	/// </summary>
	public struct PipeConfig
	{
		public bool isEnabled;					// Pipe status.
		public bool agilityEnabled;			// Logical channel management enabled flag.
		public byte agilityTimer;				// Logical channel management timer.
		public bool autoAckEnabled;
		public byte retranCounter;
		public byte retranDelay;
		public byte[] address;
		public int addressWidth;
		public byte[] payload;					// Payload to be transmitted.
		public byte txPayloadLen;				// Transmit payload length.
		public byte rxPayloadLen;				// Receive payload length.
		public bool crcEnabled;
		public bool crc16Bits;
		public bool useString;					// Payload is a string.

		/// <summary>
		/// Pipe 0 gets address E7 E7 E7 E7 E7 and a 32-byte zero payload. Pipe n gets C1+n followed
		/// by four C2 bytes, for example pipe 3 gives C4 C2 C2 C2 C2, and a null payload.
		/// </summary>
		public PipeConfig(int pipeNum)
		{
			isEnabled = true;
			agilityEnabled = true;
			agilityTimer = 2;
			autoAckEnabled = true;
			retranCounter = 3;
			retranDelay = 0;
			addressWidth = 5;
			address = new byte[addressWidth];
			txPayloadLen = rxPayloadLen = 32;
			if (pipeNum == 0) {
				payload = new byte[txPayloadLen];
				for (int i = 0; i < txPayloadLen; i++) payload[i] = 0;
				for (int i = 0; i < addressWidth; i++) address[i] = 0xE7;
			} else {
				payload = null;
				for (int i = 1; i < addressWidth; i++) address[i] = 0xC2;
				address[0] = (byte)(0xC1 + pipeNum);
			}

			crcEnabled = true;
			crc16Bits = true;
			useString = false;
		}
	}
}
