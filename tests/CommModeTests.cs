/*
 * Drives CommMode and the dialogs it opens on board 0, and on board 1 for the two-board test,
 * setting controls and private fields by name and checking both the form's fields and what reaches
 * the board registers. xUnit builds a new instance per test, so each test opens the board afresh,
 * and the constructor first removes the saved CommMode sections and resets the "Ignore Events" and
 * "UseHardwareSPI" settings.
 */
using System;
using System.Windows.Forms;
using foxutils;
using Xunit;

namespace nrf24l01ec.Tests
{
	public class CommModeTests
	{
		Fox fox_ = Boards.Open(0);

		public CommModeTests()
		{
			Settings settings = new Settings();
			foreach (string section in new[] { "CommMode_conf", "CommMode_Config1" })
			{
				settings.Get(section, "x", 0);
				settings.Delete(section);
			}
			settings.Save("Settings", "Ignore Events", false);
			settings.Save("Settings", "UseHardwareSPI", true);
		}

		/// <summary>
		/// Showing the form raises its Load event before the caller inspects it.
		/// </summary>
		static CommMode Open(Fox fox)
		{
			CommMode commMode = new CommMode(ref fox);
			commMode.Show();
			return commMode;
		}

		[Fact]
		public void OpensShowingTheBoardState()
		{
			Nrf24l01 chip = new Nrf24l01(ref fox_);
			fox_.StopCommunicationMode();
			fox_.UpdateDevice();
			// CONFIG 0x03 sets PWR_UP and PRIM_RX, so the form must report a receiver (primTx_
			// false); EN_CRC is clear, hence crcEnabled false.
			chip.WriteConfig(0x03);
			// Channel 66 is read back as the frequency 2400 + 66 = 2466.
			chip.WriteRfChannel(66);
			// SETUP_RETR 0x25 splits into delay 2 (high nibble) and count 5 (low nibble), as pipe
			// 0 must show.
			chip.WriteSetupRetr(0x25);
			// Buttons rather than the timer drive transmission, so useTimer_ must come out false.
			fox_.WriteTransmitControl(true, 0);
			byte[] table = new byte[16];
			table[15] = 124;
			fox_.WriteChannelTable(table);
			CommMode commMode = Open(fox_);
			Assert.False(Ui.Get<bool>(commMode, "primTx_"));
			Assert.False(Ui.Get<bool>(commMode, "useTimer_"));
			Assert.Equal(2466, Ui.Get<int>(commMode, "rfFrequency_"));
			Assert.Equal(124, Ui.Get<byte[]>(commMode, "channelTable_")[15]);
			PipeConfig pipe0 = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_")[0];
			Assert.Equal(new object[] { (byte)5, (byte)2, false }, new object[] { pipe0.retranCounter, pipe0.retranDelay, pipe0.crcEnabled });
			// Visible because the constructor stored Ignore Events as false.
			Assert.True(Ui.Get<ListBox>(commMode, "listEvents").Visible);
			// The list shows Config0 although the constructor deleted the stored configuration
			// sections.
			Assert.Equal("Config0", Ui.Get<ConfigView>(commMode, "configView").Items[0].Text);
			commMode.Close();
		}

		[Fact]
		public void ApplicationValuesReturnAndChannelsAreValidated()
		{
			CommMode commMode = Open(fox_);
			// Pipe 1 is enabled before the dialog opens; its agility settings are changed below.
			Ui.Get<PipeConfig[]>(commMode, "pipesConfig_")[1].isEnabled = true;
			Ui.Click(commMode, "btnApplication");
			ApplicationLayer app = Ui.Get<ApplicationLayer>(commMode, "appLayer_");
			// Board 0 is numbered 1 by Program.OpenDevices, hence the title suffix.
			Assert.Equal("Application (USB 1)", app.Text);
			Ui.Get<CheckBox>(app, "chkPrimTx").Checked = false;
			Ui.Get<CheckBox>(app, "chkFreqAgility").Checked = true;
			Ui.Get<RadioButton>(app, "rdButton").Checked = true;
			TextBox[] ch = Ui.Get<TextBox[]>(app, "CH");
			ErrorProvider errors = Ui.Get<ErrorProvider>(app, "errorProvider1");
			ch[3].Text = "77";
			// 125 is one past the highest channel, 124.
			ch[4].Text = "125";
			Assert.Equal("Please enter a value between 0 and 124 decimal", errors.GetError(ch[4]));
			ch[5].Text = "x";
			Assert.Equal("Not a valid decimal value", errors.GetError(ch[5]));
			ch[6].Text = "1234";
			Assert.Equal("Please enter at most three digits", errors.GetError(ch[6]));
			PipeAgility[] agility = Array.ConvertAll(Ui.Get<object[]>(app, "pipeAgilityForms_"), o => (PipeAgility)o);
			agility[1].SetTime(44);
			agility[1].SetAgilityEnabled(false);
			app.Close();
			Ui.Pump(600);
			Assert.False(Ui.Get<bool>(commMode, "primTx_"));
			Assert.False(Ui.Get<bool>(commMode, "useTimer_"));
			Assert.True(Ui.Get<bool>(commMode, "freqAgility_"));
			// Only entry 3 took a value; the three rejected boxes leave 0 in entries 4 to 6.
			byte[] table = Ui.Get<byte[]>(commMode, "channelTable_");
			Assert.Equal(new byte[] { 77, 0, 0, 0 }, new[] { table[3], table[4], table[5], table[6] });
			PipeConfig pipe1 = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_")[1];
			// The agility time and switch set on pipe 1's page come back into pipesConfig_[1].
			Assert.Equal(44, pipe1.agilityTimer);
			Assert.False(pipe1.agilityEnabled);
			// The start button is enabled once the dialog has closed.
			Assert.True(Ui.Get<Button>(commMode, "btnCommMode").Enabled);
			commMode.Close();
		}

		[Fact]
		public void AgilitySetOnTheFirstTabIsClearedOnTheOtherPipes()
		{
			PipeConfig[] pipes = new PipeConfig[6];
			for (int i = 0; i < 6; i++)
			{
				pipes[i] = new PipeConfig(i);
				pipes[i].isEnabled = i == 1 || i == 2;
				pipes[i].agilityEnabled = i == 2;
			}
			ApplicationLayer app = new ApplicationLayer(false, pipes, 1);
			app.SetFrequencyAgility(true);
			app.Show();
			PipeAgility[] agility = Array.ConvertAll(Ui.Get<object[]>(app, "pipeAgilityForms_"), o => (PipeAgility)o);
			// Agility switched on for pipe 1, then a tab change, must clear it on pipe 2, which
			// started with it on.
			agility[1].SetAgilityEnabled(true);
			Ui.Get<TabControl>(app, "tabControl1").SelectedIndex = 1;
			Assert.False(agility[2].GetAgilityEnabled());
			app.Close();
		}

		[Fact]
		public void LinkEngineShockBurstAndRFParametersValuesReturn()
		{
			CommMode commMode = Open(fox_);
			Ui.Set(commMode, "primTx_", true);
			Ui.Click(commMode, "btnLinkEngine");
			LinkEngine linkEngine = Ui.Get<LinkEngine>(commMode, "linkEngine_");
			Assert.Equal("Link Engine (USB 1)", linkEngine.Text);
			LinkTab linkTab = (LinkTab)Ui.Get<object[]>(linkEngine, "linkTabs_")[0];
			linkTab.SetRetransmitCounter(9);
			// A delay of 1000 is stored as code 3, that is 1000 / 250 - 1; the counter 9 is stored
			// as is.
			linkTab.SetRetransmitDelay(1000);
			linkEngine.Close();

			Ui.Click(commMode, "btnShockBurst");
			ShockBurst shockBurst = Ui.Get<ShockBurst>(commMode, "shockBurst_");
			ShockBurstPage page = (ShockBurstPage)Ui.Get<object[]>(shockBurst, "shockBurstTabs_")[0];
			page.SetAddrWidth(4);
			Ui.Get<TextBox>(page, "ADDR0").Text = "A1";
			// An invalid byte is flagged and then replaced by B4, so only valid bytes reach pipe
			// 0's address.
			Ui.Get<TextBox>(page, "ADDR3").Text = "zz";
			Assert.Equal("Not a valid hex value", Ui.Get<ErrorProvider>(page, "errorProvider1").GetError(Ui.Get<TextBox>(page, "ADDR3")));
			Ui.Get<TextBox>(page, "ADDR3").Text = "B4";
			Ui.Get<RadioButton>(page, "radioString").Checked = true;
			// String mode with "Hello" gives a payload length of 5 beginning with 'H'.
			Ui.Get<TextBox>(page, "txtBytes").Text = "Hello";
			shockBurst.Close();

			Ui.Click(commMode, "btnRFParams");
			RFParameters rf = Ui.Get<RFParameters>(commMode, "rfParameters_");
			rf.SetRFPower(-12);
			rf.SetRFFrequency(2480);
			rf.SetLNAHCURR(false);
			// This one is not kept on the form: it is written to the stored UseHardwareSPI
			// setting, read back at the end with a default of true.
			rf.SetHardwareSPI(false);
			rf.Close();
			Ui.Pump(600);

			PipeConfig pipe0 = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_")[0];
			Assert.Equal(9, pipe0.retranCounter);
			Assert.Equal(3, pipe0.retranDelay);
			Assert.Equal(4, pipe0.addressWidth);
			Assert.Equal(new byte[] { 0xA1, 0xB4 }, new[] { pipe0.address[0], pipe0.address[3] });
			Assert.True(pipe0.useString);
			Assert.Equal(5, pipe0.txPayloadLen);
			Assert.Equal((byte)'H', pipe0.payload[0]);
			Assert.Equal(-12, Ui.Get<int>(commMode, "rfPower_"));
			Assert.Equal(2480, Ui.Get<int>(commMode, "rfFrequency_"));
			Assert.False(Ui.Get<bool>(commMode, "lnaHCurr_"));
			Assert.False(new Settings().Get("Settings", "UseHardwareSPI", true));
			commMode.Close();
		}

		[Fact]
		public void ShockBurstKeepsTheValuesOfEmptiedOrBadBoxes()
		{
			CommMode commMode = Open(fox_);
			Ui.Set(commMode, "primTx_", true);
			PipeConfig[] pipes = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_");
			pipes[0].useString = false;
			pipes[0].payload[0] = 0x42;
			pipes[0].payload[1] = 0x43;
			pipes[0].address[0] = 0xA5;
			Ui.Click(commMode, "btnShockBurst");
			ShockBurst shockBurst = Ui.Get<ShockBurst>(commMode, "shockBurst_");
			ShockBurstPage page = (ShockBurstPage)Ui.Get<object[]>(shockBurst, "shockBurstTabs_")[0];
			// An emptied payload box, an invalid one and an emptied address box must leave the
			// bytes set above untouched; this is checked straight after Close.
			Ui.Get<TextBox[]>(page, "payloadBytes")[0].Text = "";
			Ui.Get<TextBox[]>(page, "payloadBytes")[1].Text = "zz";
			Ui.Get<TextBox>(page, "ADDR0").Text = "";
			shockBurst.Close();
			Assert.Equal(new byte[] { 0x42, 0x43, 0xA5 }, new[] { pipes[0].payload[0], pipes[0].payload[1], pipes[0].address[0] });
			Ui.Pump(600);

			Ui.Click(commMode, "btnShockBurst");
			shockBurst = Ui.Get<ShockBurst>(commMode, "shockBurst_");
			page = (ShockBurstPage)Ui.Get<object[]>(shockBurst, "shockBurstTabs_")[0];
			TextBox txtBytes = Ui.Get<TextBox>(page, "txtBytes");
			// An empty string is flagged as outside 1 to 32, yet closing still switches pipe 0 to
			// string mode while payload byte 0 keeps 0x42.
			txtBytes.Text = "";
			Ui.Get<RadioButton>(page, "radioString").Checked = true;
			Assert.Equal("Please enter 1 to 32 characters", Ui.Get<ErrorProvider>(page, "errorProvider1").GetError(txtBytes));
			shockBurst.Close();
			Assert.True(pipes[0].useString);
			Assert.Equal(0x42, pipes[0].payload[0]);
			commMode.Close();
		}

		[Fact]
		public void ConfigurationRoundTrip()
		{
			CommMode commMode = Open(fox_);
			// Config0 already exists, so the new item is named Config1.
			Ui.Click(commMode, "btnNewConfig");
			Ui.Set(commMode, "rfFrequency_", 2411);
			Ui.Set(commMode, "timerValue_", (byte)33);
			Ui.Get<byte[]>(commMode, "channelTable_")[9] = 99;
			PipeConfig[] pipes = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_");
			pipes[4].address[0] = 0x5A;
			pipes[0].payload[31] = 0x77;
			pipes[5].isEnabled = false;
			// Saving then reopening must bring back the selection and, after a load, every value
			// set here.
			Ui.Click(commMode, "btnSaveConfig");
			commMode.Close();

			commMode = Open(fox_);
			ConfigView configView = Ui.Get<ConfigView>(commMode, "configView");
			// The reopened list selects the item saved as selected.
			Assert.Equal("Config1", configView.Items[configView.SelectedConfig()].Text);
			// A double-click asks for confirmation through DoNotShowAgain; answering Yes loads
			// Config1 into the form's fields.
			Ui.Answer<DoNotShowAgain>(() => Ui.Call(commMode, "configView_DoubleClick", configView, EventArgs.Empty), dlg => Ui.Click(dlg, "btnYes"));
			Assert.Equal(2411, Ui.Get<int>(commMode, "rfFrequency_"));
			Assert.Equal(33, Ui.Get<byte>(commMode, "timerValue_"));
			Assert.Equal(99, Ui.Get<byte[]>(commMode, "channelTable_")[9]);
			pipes = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_");
			Assert.Equal(0x5A, pipes[4].address[0]);
			Assert.Equal(0x77, pipes[0].payload[31]);
			Assert.False(pipes[5].isEnabled);

			// Every configuration deleted and saved: the stored index is past the list.
			foreach (ListViewItem item in configView.Items)
				item.Selected = true;
			Ui.Click(commMode, "btnDelConfig");
			Ui.Click(commMode, "btnSaveConfig");
			commMode.Close();
			commMode = Open(fox_);
			// Opening with a stored selection past the empty list gives an empty list and a live
			// form.
			Assert.Empty(Ui.Get<ConfigView>(commMode, "configView").Items);
			Assert.False(commMode.IsDisposed);
			commMode.Close();
		}

		[Fact]
		public void StartWritesTheSettingsAndStopEndsIt()
		{
			CommMode commMode = Open(fox_);
			Ui.Set(commMode, "primTx_", true);
			Ui.Set(commMode, "useTimer_", true);
			Ui.Set(commMode, "timerValue_", (byte)12);
			Ui.Set(commMode, "rfFrequency_", 2433);
			PipeConfig[] pipes = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_");
			// Delay 1 and count 3 pack into SETUP_RETR as 1 << 4 | 3 = 0x13, checked after
			// starting.
			pipes[0].retranDelay = 1;
			pipes[0].retranCounter = 3;
			// With auto ack off on pipe 0, EN_AA must read 0x00.
			pipes[0].autoAckEnabled = false;
			Ui.Click(commMode, "btnCommMode");
			// Status 0 while communication mode runs; 2 once it has stopped.
			Assert.Equal(0, fox_.ReadCommModeStatus());
			Assert.Equal("Stop Communication Mode", Ui.Get<Button>(commMode, "btnCommMode").Text);
			Nrf24l01 chip = new Nrf24l01(ref fox_);
			Assert.Equal(0x13, chip.ReadSetupRetr());
			Assert.Equal(2433, chip.ReadRfFrequency());
			Assert.Equal(0x01, chip.ReadEnRxAddr());
			Assert.Equal(0x00, chip.ReadEnAA());
			bool useButtons = true;
			byte timer = 0;
			fox_.ReadTransmitControl(ref useButtons, ref timer);
			// useTimer_ true reaches the board as useButtons false with the timer value 12.
			Assert.False(useButtons);
			Assert.Equal(12, timer);
			Ui.Click(commMode, "btnCommMode");
			Assert.Equal(2, fox_.ReadCommModeStatus());
			commMode.Close();

			// A new form shows the values the started session used, so they outlast the form.
			commMode = Open(fox_);
			pipes = Ui.Get<PipeConfig[]>(commMode, "pipesConfig_");
			Assert.Equal(new object[] { (byte)3, (byte)1, true, (byte)12 }, new object[] { pipes[0].retranCounter, pipes[0].retranDelay, Ui.Get<bool>(commMode, "useTimer_"), Ui.Get<byte>(commMode, "timerValue_") });
			commMode.Close();
		}

		[Fact]
		public void RxBoardLogsTheLinkComingAndGoing()
		{
			// Board 1 listens and board 0 transmits on 2450, which is channel 50 in the logged
			// events.
			Fox foxRx = Boards.Open(1);
			CommMode tx = Open(fox_), rx = Open(foxRx);
			Ui.Set(tx, "primTx_", true);
			Ui.Set(rx, "primTx_", false);
			foreach (CommMode commMode in new[] { tx, rx })
				Ui.Set(commMode, "rfFrequency_", 2450);
			PipeConfig[] rxPipes = Ui.Get<PipeConfig[]>(rx, "pipesConfig_");
			for (int i = 0; i < 6; i++)
			{
				// Pipes 0, 1, 3, 4 and 5 enabled give EN_RXADDR 1 + 2 + 8 + 16 + 32 = 0x3B; auto
				// ack on all but pipe 4 gives 1 + 2 + 4 + 8 + 32 = 0x2F.
				rxPipes[i].isEnabled = i != 2;
				rxPipes[i].autoAckEnabled = i != 4;
			}
			// Pipe 1's receive address matches the transmitter's pipe 0 address.
			rxPipes[1].address = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 };
			Ui.Get<PipeConfig[]>(tx, "pipesConfig_")[0].address = new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 };
			ListBox events = Ui.Get<ListBox>(rx, "listEvents");
			// A Forms timer ticks only while window messages are handled, so its steps run during
			// the blocking click on rx below; every 300 ms it starts or stops tx, and its last
			// step stops rx.
			Timer script = new Timer();
			int step = 0;
			script.Interval = 300;
			script.Tick += delegate
			{
				switch (step++)
				{
					case 0: Ui.Click(tx, "btnCommMode"); break;
					case 1: Ui.Click(tx, "btnCommMode"); break;
					// From here events are ignored, so only the first start and stop are logged.
					case 2: Ui.Get<CheckBox>(rx, "chkIgnoreEvents").Checked = true; Ui.Click(tx, "btnCommMode"); break;
					case 3: Ui.Click(tx, "btnCommMode"); break;
					default: script.Stop(); Ui.Click(rx, "btnCommMode"); break;
				}
			};
			script.Start();
			Ui.Click(rx, "btnCommMode");
			script.Dispose();
			// Two entries, newest first: the loss at index 0 follows the establishment at index 1.
			Assert.Equal(2, events.Items.Count);
			Assert.EndsWith("Link lost on channel 50", events.Items[0].ToString());
			Assert.EndsWith("Link established on channel 50", events.Items[1].ToString());
			Nrf24l01 chip = new Nrf24l01(ref foxRx);
			Assert.Equal(0x3B, chip.ReadEnRxAddr());
			Assert.Equal(0x2F, chip.ReadEnAA());
			Ui.Call(rx, "mnuClearEvents_Click", null, EventArgs.Empty);
			Assert.Empty(events.Items);
			tx.Close();
			rx.Close();
		}
	}
}
