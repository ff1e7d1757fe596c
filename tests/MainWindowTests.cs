/*
 * Drives the main window built from the opened devices through reflection, checking its tabs for
 * each board, the voltage text taken from the FOX_VOLTAGE environment variable, and the About
 * dialog.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace nrf24l01ec.Tests
{
	public class MainWindowTests
	{
		static MainWindow Start()
		{
			return new MainWindow(Program.OpenDevices());
		}

		[Fact]
		public void StartShowsATabPerBoardAndTheVoltage()
		{
			Environment.SetEnvironmentVariable("FOX_VOLTAGE", "698");
			MainWindow window = Start();
			window.Show();
			// Running the message loop for 900 ms lets timers started by Show tick before the tab
			// and voltage text are read.
			Ui.Pump(900);
			TabControl tabs = Ui.Get<TabControl>(window, "tabControl1");
			Assert.Equal(new[] { "USB 1", "USB 2" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
			MainForm mainForm = (MainForm)tabs.TabPages[1].Controls[0];
			Assert.Equal("3.0", Ui.Get<TextBox>(mainForm, "txtVoltage").Text);
			window.Close();
		}

		[Fact]
		public void UpdateShowsTheVoltageInVolts()
		{
			MainWindow window = Start();
			window.Show();
			MainForm mainForm = Ui.Get<MainForm[]>(window, "mainForms_")[0];
			// The variable changes only after the window is up, so the expected text must come
			// from the read that the button click makes.
			Environment.SetEnvironmentVariable("FOX_VOLTAGE", "512");
			Ui.Click(mainForm, "btnUpdateVoltage");
			Assert.Equal("2.2", Ui.Get<TextBox>(mainForm, "txtVoltage").Text);
			window.Close();
		}

		[Fact]
		public void AboutShowsVersionsAndBuildDate()
		{
			MainWindow window = Start();
			window.Show();
			string[] shown = null;
			Ui.Answer<AboutDlg>(() => Ui.Call(window, "mnuAbout_Click", null, EventArgs.Empty), dlg =>
			{
				shown = new[] { Ui.Get<Label>(dlg, "lblVersion").Text, Ui.Get<Label>(dlg, "lblBuiltDate").Text, Ui.Get<Label>(dlg, "lblFWVersion").Text };
				Assert.Same(window, dlg.Owner);
				dlg.Close();
			});
			// The labels are copied inside the answer callback and compared only after the modal
			// call returns, because the dialog is closed by then.
			Assert.Equal(new[] { "Version 1.2.0", "Built on 3 March, 2006", "Firmware version 1.2" }, shown);
			window.Close();
		}
	}
}
