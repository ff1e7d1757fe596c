using System;
using foxutils;
using nrf24l01ec;
using Xunit;

namespace nrf24l01ec.Tests
{
	public class FoxTests
	{
		[Fact]
		public void FrequencyWrittenReadsBack()
		{
			Fox fox = Boards.Open(0);
			Nrf24l01 nrf = new Nrf24l01(ref fox);
			nrf.WriteRfFrequency(2450);
			Assert.Equal(2450, nrf.ReadRfFrequency());
		}
	}
}
