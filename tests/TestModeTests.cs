/*
 * Exercises the Test Mode form against board 0 through reflection. Each test sets nRF24L01
 * registers directly, opens the form, and checks that its controls mirror the chip and that
 * changing a control writes the chip back. It also covers saving, reloading and deleting named
 * configurations, the confirmation dialog on double-click, and automatic naming in ConfigView.
 */
using System;
using System.Windows.Forms;
using foxutils;
using Xunit;

namespace nrf24l01ec.Tests
{
	public class TestModeTests
	{
		Fox fox_ = Boards.Open(0);
		Nrf24l01 chip_;

		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts from a freshly opened
		/// board with CE driven low before any register is written.
		/// </summary>
		public TestModeTests()
		{
			chip_ = new Nrf24l01(ref fox_);
			chip_.SetCE(0);
		}

		TestMode Open()
		{
			TestMode testMode = new TestMode(ref fox_);
			testMode.Show();
			return testMode;
		}

		[Fact]
		public void OpensShowingTheChipState()
		{
			// CONFIG 0x0B has PWR_UP and PRIM_RX set, shown as powered up and not in TX mode;
			// RF_SETUP 0x04 leaves LNA_HCURR clear; channel 30 appears as 2430, which is 2400 plus
			// the channel.
			chip_.WriteConfig(0x0B);
			chip_.WriteRfSetup(0x04);
			chip_.WriteRfChannel(30);
			TestMode testMode = Open();
			Assert.True(Ui.Get<CheckBox>(testMode, "chkPowerUp").Checked);
			Assert.False(Ui.Get<CheckBox>(testMode, "chkTxMode").Checked);
			Assert.False(Ui.Get<CheckBox>(testMode, "chkLnaHcurr").Checked);
			Assert.Equal(-6m, Ui.Get<NumericUpDown>(testMode, "udPower").Value);
			Assert.Equal(2430m, Ui.Get<NumericUpDown>(testMode, "udFrequency").Value);
			Assert.Equal("nRF24L01 Evaluation & Configuration - Test Mode Device 1", testMode.Text);
			testMode.Close();
		}

		[Fact]
		public void ControlsWriteTheChipWithCEHeldLow()
		{
			chip_.WriteConfig(0x08);
			TestMode testMode = Open();
			// Each control change is followed at once by a register read, so every assertion
			// checks that this single change reached the chip.
			Ui.Get<CheckBox>(testMode, "chkPowerUp").Checked = true;
			Assert.Equal(2, chip_.ReadConfig() & 2);
			// With CE high the chip is active and takes register writes only if CE drops first.
			Ui.Get<CheckBox>(testMode, "chkCE").Checked = true;
			Ui.Get<NumericUpDown>(testMode, "udFrequency").Value = 2477;
			Assert.Equal(2477, chip_.ReadRfFrequency());
			Ui.Get<NumericUpDown>(testMode, "udPower").Value = -12;
			Assert.Equal(-12, chip_.ReadRfPower());
			Ui.Get<CheckBox>(testMode, "chkLnaHcurr").Checked = false;
			Assert.False(chip_.ReadLNAHCURR());
			Ui.Get<CheckBox>(testMode, "chkTxMode").Checked = false;
			// Clearing TX mode sets bit 0 of CONFIG, the chip's receive select.
			Assert.Equal(1, chip_.ReadConfig() & 1);
			Ui.Get<CheckBox>(testMode, "chkPowerUp").Checked = false;
			Assert.Equal(0, chip_.ReadConfig() & 2);
			Ui.Get<RadioButton>(testMode, "radioSoftwareSPI").Checked = true;
			Assert.False(Ui.Get<RadioButton>(testMode, "radioHardwareSPI").Checked);
			testMode.Close();
		}

		[Fact]
		public void CarrierSetsUpAConstantCarrier()
		{
			chip_.WriteConfig(0x0A);
			TestMode testMode = Open();
			Ui.Get<NumericUpDown>(testMode, "udFrequency").Value = 2421;
			Ui.MouseClick(Ui.Get<CheckBox>(testMode, "chkCarrier"));
			// The carrier setup is checked bit by bit: PLL_LOCK in RF_SETUP, and CONFIG powered up
			// with receive select and CRC enable cleared. It also checks that the chosen frequency
			// is kept, TX_REUSE is set in the FIFO status, CE is raised and the power-up box is
			// locked.
			Assert.Equal(0x10, chip_.ReadRfSetup() & 0x10);
			Assert.Equal(0x02, chip_.ReadConfig() & 0x0B);
			Assert.Equal(2421, chip_.ReadRfFrequency());
			Assert.Equal(0x40, chip_.ReadFifoStatus() & 0x40);
			Assert.True(Ui.Get<CheckBox>(testMode, "chkCE").Checked);
			Assert.False(Ui.Get<CheckBox>(testMode, "chkPowerUp").Enabled);
			testMode.Close();
		}

		[Fact]
		public void SweepStartsBetweenTheTwoFrequencies()
		{
			chip_.WriteConfig(0x0B);
			TestMode testMode = Open();
			// The end frequency is set below the start, yet the chip is left on 2410, the lower of
			// the two.
			Ui.Get<NumericUpDown>(testMode, "udStartFreq").Value = 2470;
			Ui.Get<NumericUpDown>(testMode, "udEndFreq").Value = 2410;
			Ui.Click(testMode, "btnSweep");
			Assert.Equal(2410, chip_.ReadRfFrequency());
			Assert.Equal(1, chip_.ReadConfig() & 1);
			Assert.False(Ui.Get<CheckBox>(testMode, "chkCE").Checked);
			testMode.Close();
		}

		[Fact]
		public void ConfigurationIsSavedAndReadBackAfterTheQuestion()
		{
			Settings settings = new Settings();
			// Both stored sections are cleared first, so neither the configuration list nor the
			// do-not-show flag carries over from earlier runs.
			foreach (string section in new[] { "TestMode_conf", "TestMode_Config1" })
			{
				settings.Get(section, "x", 0);
				settings.Delete(section);
			}
			TestMode testMode = Open();
			ConfigView configView = Ui.Get<ConfigView>(testMode, "configView");
			Ui.Click(testMode, "btnNewConfig");
			Assert.Equal("Config1", configView.Items[configView.SelectedConfig()].Text);
			Ui.Get<CheckBox>(testMode, "chkPowerUp").Checked = true;
			Ui.Get<NumericUpDown>(testMode, "udFrequency").Value = 2444;
			Ui.Get<NumericUpDown>(testMode, "udEndFreq").Value = 2500;
			Ui.Click(testMode, "btnSaveConfig");
			testMode.Close();

			// CONFIG is reset to powered down, so a power-up bit seen later can only come from
			// reading the saved configuration.
			chip_.WriteConfig(0x08);
			testMode = Open();
			configView = Ui.Get<ConfigView>(testMode, "configView");
			Assert.Equal(1, configView.SelectedConfig());
			Assert.Equal(2, configView.Items.Count);
			// The double-click handler opens the question modally. Answer ticks the check box and
			// clicks Yes inside that loop, and the call returns only after the dialog closes.
			Ui.Answer<DoNotShowAgain>(() => Ui.Call(testMode, "configView_DoubleClick", configView, EventArgs.Empty), dlg =>
			{
				Assert.Equal("Do you want to read the configuration?", Ui.Get<Label>(dlg, "lblText").Text);
				Ui.Get<CheckBox>(dlg, "chkDoNotShow").Checked = true;
				Ui.Click(dlg, "btnYes");
			});
			Assert.Equal(2444m, Ui.Get<NumericUpDown>(testMode, "udFrequency").Value);
			Assert.Equal(2500m, Ui.Get<NumericUpDown>(testMode, "udEndFreq").Value);
			Assert.Equal(2444, chip_.ReadRfFrequency());
			Assert.Equal(2, chip_.ReadConfig() & 2);
			// Ticking the box is stored as 1 under DoNotShowAgain in the TestMode_conf section.
			Assert.Equal(1, new Configuration("TestMode_conf").Read("DoNotShowAgain", 0));

			// Every configuration deleted and saved: the stored index is past the list.
			foreach (ListViewItem item in configView.Items)
				item.Selected = true;
			Ui.Click(testMode, "btnDelConfig");
			Ui.Click(testMode, "btnSaveConfig");
			testMode.Close();
			testMode = Open();
			Assert.Empty(Ui.Get<ConfigView>(testMode, "configView").Items);
			Assert.False(testMode.IsDisposed);
			testMode.Close();
		}

		[Fact]
		public void NewItemSkipsANameInUseAndDelRemovesTheSelection()
		{
			ConfigView configView = new ConfigView();
			configView.LabelEdit = true;
			configView.CreateControl();
			configView.Items.Add("Config0", 0);
			configView.Items.Add("Config2", 0);
			// Each new item takes the lowest free ConfigN name. After Config0 and Config2, the
			// first new item is Config1 and the second is Config3, which ends up selected at index
			// 3.
			configView.NewAutoNameItem();
			configView.NewAutoNameItem();
			Assert.Equal(new[] { "Config0", "Config2", "Config1", "Config3" }, new[] { configView.Items[0].Text, configView.Items[1].Text, configView.Items[2].Text, configView.Items[3].Text });
			Assert.Equal(3, configView.SelectedConfig());
			// Only the selected item is removed, leaving three of the four.
			configView.RemoveSelectedItems();
			Assert.Equal(3, configView.Items.Count);
		}
	}
}
