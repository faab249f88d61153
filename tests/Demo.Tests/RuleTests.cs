/*
 * Checks the guards that the jobs rely on, for programs 001 and 002: parameter values that are
 * refused, a closed port, bad firmware paths, a device that stops answering, 002's firmware
 * version rule and devices without the device-info request. Message-box text is compared exactly,
 * so rewording a message breaks these tests. FirmwareUpdateService is tested directly, without a
 * form.
 */
extern alias v002;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using v002::SummitXGOV;
using Xunit;

namespace Demo.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>Files a test makes before its tool starts go to the tools' working folder.</summary>
        public RuleTests() => Environment.CurrentDirectory = Tool.Folder;

        [Theory, InlineData("001"), InlineData("002")]
        public void Save_RefusesMaxNotAboveMinAndShowsWhatTheDeviceRefuses(string program)
        {
            using (var tool = new Tool(program, device: ""))
            {
                // Waits for the start-up read, which puts min prop RPM at 800.
                Tool.WaitFor(() => Tool.Do(() => tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex) == 1, "the parameters");
                // A max of 800 equals the min of 800 instead of exceeding it, so the tool refuses
                // it.
                Tool.Do(() => tool.Get<TextBox>("textBoxMaxPropRPM").Text = "800");
                tool.Click("button_pro_tp_set");
                Assert.Equal("Parameter error, please recheck", Tool.Message());
                // An empty max is refused with the same message.
                Tool.Do(() => tool.Get<TextBox>("textBoxMaxPropRPM").Text = "");
                tool.Click("button_pro_tp_set");
                Assert.Equal("Parameter error, please recheck", Tool.Message());

                // The read restores valid values, so the next refusal can only come from the
                // poles.
                tool.Click("button1");
                Tool.WaitFor(() => tool.Text("textBoxMaxPropRPM") == "3000", "the read");
                // The tool sends poles 15; the device refuses it, and that refusal gets the longer
                // message.
                Tool.Do(() => tool.Get<NumericUpDown>("numericUpDownPoles").Value = 15);
                tool.Click("button_pro_tp_set");
                Assert.Equal("Parameter error or Throttle Mode error, please recheck", Tool.Message());
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void PortClosed_ReadSaveAndUpgradeSayTheDeviceIsNotConnected(string program)
        {
            // No device argument is given, so the port is closed.
            using (var tool = new Tool(program))
            {
                tool.Click("button1");
                Assert.Equal("device not connected", Tool.Message());
                tool.Click("button_pro_tp_set");
                Assert.Equal("device not connected", Tool.Message());
                tool.Click("buttonStartUpgrade");
                // The upgrade message starts with a capital D, unlike the other two.
                Assert.Equal("Device not connected", Tool.Message());
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void Upgrade_RefusesAPathThatIsNotDriveFolderNameExtensionOfAFileAndGivesTheButtonsBackOnTimeout(string program)
        {
            using (var tool = new Tool(program, device: ""))
            {
                File.WriteAllBytes(@"C:\fw\X_FW_V1.20.bin", new byte[10]);
                tool.WaitForText(tool.Firmware, "1.20");
                // A path in the working folder does not have the form C:\folder\name.ext, and the
                // second path is under C:\fw but absent; both give the same message.
                foreach (string path in new[] { Path.GetFullPath("firmware.bin"), @"C:\fw\missing.bin" })
                {
                    Tool.Do(() => tool.Get<TextBox>("pathTextBox").Text = path);
                    tool.Click("buttonStartUpgrade");
                    Assert.Equal("File path error !", Tool.Message());
                }

                // An enabled save button means the start-up read has finished.
                Tool.WaitFor(() => Tool.Do(() => tool.Get<Button>("button_pro_tp_set").Enabled), "the parameters");
                Tool.Do(() => tool.Get<TextBox>("pathTextBox").Text = @"C:\fw\X_FW_V1.20.bin");
                // The paused device stops answering, so the upgrade runs into its response
                // timeout.
                tool.PauseDevice(true);
                tool.Click("buttonStartUpgrade");
                Assert.StartsWith("Response timeout", Tool.Message());
                // After the timeout, all five buttons must be enabled again.
                Tool.WaitFor(() => Tool.Do(() => new[] { "buttonStartUpgrade", "button1", "button_pro_tp_set", "button_go_to_bl_mode", "buttonBrowseFile" }
                    .All(button => tool.Get<Button>(button).Enabled)), "the buttons");
            }
        }

        [Fact]
        public void Upgrade002_OnFirmware153RefusesAFileOfANewerVersion()
        {
            // The file name carries version 1.60, which is newer than the 1.53 the device reports.
            File.WriteAllBytes(@"C:\fw\X_FW_V1.60.bin", new byte[10]);
            using (var tool = new Tool("002", device: "--fw 1.53"))
            {
                tool.WaitForText(tool.Firmware, "1.53");
                Tool.Do(() => tool.Get<TextBox>("pathTextBox").Text = @"C:\fw\X_FW_V1.60.bin");
                tool.Click("buttonStartUpgrade");
                Assert.StartsWith("FW1.53 doesn't support upgrading", Tool.Message());
                Tool.WaitFor(() => Tool.Do(() => tool.Get<Button>("buttonStartUpgrade").Enabled), "Upgrade to be enabled again");
            }
        }

        [Fact]
        public void FirmwareUpdateService_ReadsTheVersionFromTheNameAndAllowsNoNewerOne()
        {
            // Reads both the v in GOV_fw_v2.34_A and the V in X_FW_V1.60, so 2.34 comes back as
            // Version 2.34.
            Assert.Equal(new Version(2, 34), FirmwareUpdateService.ParseFirmwareVersion(@"C:\fw\GOV_fw_v2.34_A.bin"));
            // A name without a version, or a blank path, gives null.
            Assert.Null(FirmwareUpdateService.ParseFirmwareVersion(@"C:\fw\firmware.bin"));
            Assert.Null(FirmwareUpdateService.ParseFirmwareVersion(" "));
            // On firmware 1.53 a newer file is refused, an equal or older one is allowed, and a
            // name without a version is refused.
            Assert.False(FirmwareUpdateService.IsUpdateAllowed(1, 53, "X_FW_V1.60.bin"));
            Assert.True(FirmwareUpdateService.IsUpdateAllowed(1, 53, "X_FW_V1.53.bin"));
            Assert.True(FirmwareUpdateService.IsUpdateAllowed(1, 53, "X_FW_V1.20.bin"));
            Assert.False(FirmwareUpdateService.IsUpdateAllowed(1, 53, "firmware.bin"));
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void OldFirmware_WithoutDeviceInfoFallsBackToTheVersionRequest(string program)
        {
            // --old gives a device without the device-info request, so the tool has to ask for the
            // version instead.
            using (var tool = new Tool(program, device: "--old"))
            {
                // 001 logs FW Vision and 002 logs FW Version, and the test matches each as
                // written.
                Tool.WaitFor(() => tool.Log().Contains(program == "001" ? "FW Vision:1.20" : "FW Version:1.20"), "the version in the log");
                Tool.WaitFor(() => Tool.Do(() => tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex) == 1, "the parameters");
                // Only 001 puts the whole logged text into the firmware label.
                if (program == "001")
                    tool.WaitForText(tool.Firmware, "FW Vision:1.20");
                // A version without a dot is logged and not taken apart.
                tool.Receive(0xB0, Encoding.ASCII.GetBytes("XGOV_120-A1"));
                // 0xB0 is get_fw_version, and the log line ends in the raw 120 after the colon.
                Tool.WaitFor(() => tool.Log().Contains(":120"), "the dotless version in the log");
            }
        }
    }
}
