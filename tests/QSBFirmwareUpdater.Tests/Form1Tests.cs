using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace QSBFirmwareUpdater.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void StartShowsVersionInTitleAndTargetVersions()
        {
            using (FormRunner runner = new FormRunner())
            {
                // The version numbers in the title are the same 3, 7 and 14 that the three
                // target-version labels are expected to show.
                Assert.EndsWith(" 3.7.0.14", runner.OnUi(() => runner.Form.Text));
                Assert.Equal("14", runner.Find<Label>("lblUpdateQSBToVersion").Text);
                Assert.Equal("3", runner.Find<Label>("lblUpdateEDIVIDEToVersion").Text);
                Assert.Equal("7", runner.Find<Label>("lblUpdateEQUADToVersion").Text);
                Assert.Contains("Scanning available COM ports...", runner.Log());
            }
        }

        [Fact]
        public void PluggedPortIsListedAndUnpluggedPortIsRemoved()
        {
            const string port = "/dev/ttyUSB91";
            using (FormRunner runner = new FormRunner())
            {
                ComboBox ports = runner.Find<ComboBox>("cbPorts");
                Assert.True(runner.OnUi(() => ports.Items.Contains(FormRunner.OtherPort)));
                try
                {
                    FormRunner.MakeLink(port, "/dev/null");
                    Assert.True(runner.WaitForLog("Added port: " + port));
                    Assert.True(runner.OnUi(() => ports.Items.Contains(port)));
                }
                finally
                {
                    File.Delete(port);
                }
                Assert.True(runner.WaitForLog("Removed port: " + port));
                Assert.False(runner.OnUi(() => ports.Items.Contains(port)));
            }
        }

        [Fact]
        public void ClearEmptiesTheLog()
        {
            using (FormRunner runner = new FormRunner())
            {
                Button clear = runner.Find<Button>("btnClearHistory");
                runner.OnUi(() => { clear.PerformClick(); return 0; });
                Assert.Empty(runner.Log());
                Assert.False(runner.OnUi(() => clear.Enabled));
            }
        }

        [Fact]
        public void SettingsSavedOnCloseAreShownAtNextStart()
        {
            string firmwareFile = Path.GetTempFileName();
            try
            {
                using (FormRunner runner = new FormRunner())
                {
                    TextBox file = runner.Find<TextBox>("txtFirmwareFile");
                    RadioButton embedded = runner.Find<RadioButton>("optUpgradeFirmwareFromEmbeddedQSBFile");
                    runner.OnUi(() => { file.Text = firmwareFile; embedded.Checked = true; return 0; });
                }
                // Reload drops the values held in memory and rereads the stored ones, so the
                // second window proves the first one saved them when its runner was disposed, not
                // just that they stayed in Settings.Default.
                Properties.Settings.Default.Reload();
                using (FormRunner runner = new FormRunner())
                {
                    Assert.Equal(firmwareFile, runner.Find<TextBox>("txtFirmwareFile").Text);
                    Assert.True(runner.Find<RadioButton>("optUpgradeFirmwareFromEmbeddedQSBFile").Checked);
                }
            }
            finally
            {
                File.Delete(firmwareFile);
            }
        }
    
        [Fact]
        public void SelectedPortShowsThePCBVersionOfItsStrapPins()
        {
            Environment.SetEnvironmentVariable("FTDI_PIN_STATES", "06");
            using (FormRunner runner = new FormRunner())
            {
                ComboBox ports = runner.Find<ComboBox>("cbPorts");
                runner.OnUi(() => ports.SelectedItem = FormRunner.OtherPort);
                Assert.Equal("D", runner.Find<Label>("lblPCBVersion").Text);
            }
        }

        [Fact]
        public void UpdateToTheEmbeddedEQUADImage()
        {
            const string port = "/dev/ttyUSB92";
            using (new Board(port, "QSB-M", "0007B40B"))
            using (FormRunner runner = new FormRunner())
            {
                ComboBox ports = runner.Find<ComboBox>("cbPorts");
                RadioButton equad = runner.Find<RadioButton>("optUpgradeFirmwareFromEmbeddedEQUADFile");
                Button update = runner.Find<Button>("btnDownloadFirmware");
                runner.OnUi(() => ports.SelectedItem = port);
                Assert.Equal("11", runner.Find<Label>("lblVersion").Text);
                runner.OnUi(() => equad.Checked = true);

                // The click goes through BeginInvoke rather than OnUi, so this thread is not held
                // while the click's modal prompts are open and can answer them.
                runner.Form.BeginInvoke(new MethodInvoker(update.PerformClick));
                runner.Answer("Update QSB Firmware", DialogResult.OK);
                Assert.True(runner.WaitForLog("Successfully downloaded firmware.", 30000), string.Join("\n", runner.Log()));
                // 7 is the EQUAD target version the first test expects in lblUpdateEQUADToVersion.
                Assert.Equal("7", runner.Find<Label>("lblVersion").Text);
            }
        }

        [Fact]
        public void CtrlOverrideUpdatesABoardWithoutFirmware()
        {
            const string port = "/dev/ttyUSB95";
            // Control.OnKeyDown is protected, so it is reached by reflection to press Ctrl on the
            // form.
            MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            using (new Board(port, "QSB-M", "000000FF"))
            using (FormRunner runner = new FormRunner())
            {
                ComboBox ports = runner.Find<ComboBox>("cbPorts");
                Button update = runner.Find<Button>("btnDownloadFirmware");
                runner.OnUi(() => onKeyDown.Invoke(runner.Form, new object[] { new KeyEventArgs(Keys.Control | Keys.ControlKey) }));
                runner.OnUi(() => ports.SelectedItem = port);
                Assert.Contains("Firmware download override has been enabled.", runner.Log());

                // Canceling the prompt leaves the window as it was.
                runner.Form.BeginInvoke(new MethodInvoker(update.PerformClick));
                runner.Answer("Update QSB Firmware", DialogResult.OK);
                runner.Answer("Product Type and Serial Number", DialogResult.Cancel);
                Assert.True(runner.WaitForLog("Unable to determine Model and Serial Number. Firmware update canceled."));
                Assert.True(runner.OnUi(() => ports.Enabled && update.Enabled));

                runner.Form.BeginInvoke(new MethodInvoker(update.PerformClick));
                runner.Answer("Update QSB Firmware", DialogResult.OK);
                // These values make FormProductSerial.SerialProductVersion 789 << 12 | 4 << 8 =
                // 00315400h, with the version byte left 0.
                runner.Answer("Product Type and Serial Number", DialogResult.OK, dialog =>
                {
                    ((NumericUpDown)dialog.Controls.Find("numSerialNumber", true)[0]).Value = 789;
                    ((NumericUpDown)dialog.Controls.Find("numProductType", true)[0]).Value = 4;
                });
                Assert.True(runner.WaitForLog("QSB-M device with serial number 789 has been updated.", 60000), string.Join("\n", runner.Log()));
                Assert.Contains("Successfully downloaded firmware.", runner.Log());
                Assert.Equal("789", runner.Find<Label>("lblSerialNumber").Text);
                Assert.Equal("14", runner.Find<Label>("lblVersion").Text);
            }
        }
    }
}
