/*
 * Runs each job of the form against program 001 and program 002 in turn, through a Tool that
 * starts the program, optionally with a device found on COM7, and reaches its controls, log,
 * labels and message boxes. Most tests set controls inside Tool.Do, press buttons with Click, then
 * poll with WaitFor or WaitForText until the form shows the expected result, because the device's
 * replies come in on a background thread. A test that needs the device passes a device argument,
 * and without one the port stays closed. The constructor first makes Tool.Folder the current
 * folder, so relative files such as log, firmwareBIN and received.bin are the ones the tools see.
 * The last test feeds bytes straight into the analyzers of MyProtocols, with no form at all.
 */
extern alias v002;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using v002::Demo;
using Xunit;

namespace Demo.Tests
{
    /// <summary>One test for each job of ../shared/JOBS.md, on both programs where both have it.</summary>
    public class JobTests
    {
        /// <summary>Files a test makes before its tool starts go to the tools' working folder.</summary>
        public JobTests() => Environment.CurrentDirectory = Tool.Folder;

        [Theory, InlineData("001"), InlineData("002")]
        public void Start_LogsStartUpCreatesFolderSetsDefaultsAndKeepsFourNewestLogs(string program)
        {
            // Empties log so that the count of files afterwards depends only on this test.
            Directory.CreateDirectory("log");
            foreach (string file in Directory.GetFiles("log"))
                File.Delete(file);
            // Removed so that the assertion below can only pass if start-up creates firmwareBIN
            // itself.
            if (Directory.Exists("firmwareBIN"))
                Directory.Delete("firmwareBIN");
            // Five old logs with write times one day apart, the first being the oldest.
            for (int i = 1; i <= 5; i++)
            {
                File.WriteAllText($"log/com2020-01-0{i}.log", "old");
                File.SetLastWriteTime($"log/com2020-01-0{i}.log", new DateTime(2020, 1, i));
            }

            using (var tool = new Tool(program))
            {
                // Waiting for the start-up line gives the program time to create its folder and
                // prune the logs before anything is counted.
                Tool.WaitFor(() => tool.Log().Contains("StartUp:"), "the start-up line");
                Assert.True(Directory.Exists("firmwareBIN"));
                // Five old logs plus the new one for this run make six, and dropping the oldest
                // leaves five: the four newest old logs and the new log.
                Assert.False(File.Exists("log/com2020-01-01.log"));
                Assert.Equal(5, Directory.GetFiles("log", "*.log").Length);
                // No device argument was given, so no port opens and the status settles on
                // Disconnected.
                tool.WaitForText(tool.Status, "Disconnected");
                Tool.Do(() =>
                {
                    // The default indexes at start-up; the Read test expects the device to send
                    // back the same acc 2 and dec 6.
                    Assert.Equal(2, tool.Get<ComboBox>("comboBoxAcc").SelectedIndex);
                    Assert.Equal(6, tool.Get<ComboBox>("comboBoxDec").SelectedIndex);
                    Assert.Equal(0, tool.Get<ComboBox>("comboBoxMode").SelectedIndex);
                    Assert.Equal(0, tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex);
                });
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void Connect_AtStartFindsDeviceShowsPortAndFirmwareAndReadsParameters(string program)
        {
            // An empty device argument still starts a device, and the tool is expected to find it
            // on COM7 at start.
            using (var tool = new Tool(program, device: ""))
            {
                tool.WaitForText(tool.Status, "COM7");
                Assert.Contains("Connected", tool.Text(tool.Status));
                tool.WaitForText(tool.Firmware, "1.20");
                // The throttle channel starts at index 0, so index 1 proves that the parameters
                // came from the device.
                Tool.WaitFor(() => Tool.Do(() => tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex) == 1, "the parameters");
                if (program == "002")
                {
                    // Only 002 shows the boot version and logs the UID and board type.
                    Assert.Equal("BOOT V1.02", tool.Text("label1BOOT_Ver"));
                    Tool.WaitFor(() => tool.Log().Contains("MCU UID: 10 11 12 13 14 15 16 17 18 19 1A 1B"), "the MCU UID in the log");
                    Assert.Contains("PCB Type: " + T_PcbType.Extended, tool.Log());
                    // A device-info reply without the full UID still shows its version.
                    tool.Receive(0xC0, 1, 21, 1, 1, 1, 2, 1, 0x10, 0x11);
                    // 0xC0 is get_dev_info; this shorter reply must still move the shown version
                    // off 1.20.
                    tool.WaitForText(tool.Firmware, "1.21");
                }
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void Read_FillsEveryControlFromTheDevice(string program)
        {
            using (var tool = new Tool(program, device: ""))
            {
                // Waits for the start-up read first, so that it cannot overwrite the values set
                // next and the read under test is the later one.
                Tool.WaitFor(() => Tool.Do(() => tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex) == 1, "the parameters");
                Tool.Do(() =>
                {
                    // Each value differs from what the device holds, so each assertion below can
                    // only pass once the read has been applied.
                    tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex = 3;
                    tool.Get<NumericUpDown>("numericUpDownPoles").Value = 10;
                    tool.Get<NumericUpDown>("numericUpDown_Gear").Value = 4.5m;
                    tool.Get<TextBox>("textBoxMaxPropRPM").Text = "9000";
                    tool.Get<TextBox>("textBoxMinPropRPM").Text = "10";
                    tool.Get<NumericUpDown>("numericUpDownGovIGain").Value = 50;
                });
                // button1 is the read button and asks the device for its parameters again.
                tool.Click("button1");
                // Max RPM was set to 9000, so seeing 3000 means the read reply has reached the
                // form.
                Tool.WaitFor(() => tool.Text("textBoxMaxPropRPM") == "3000", "the read");
                Tool.Do(() =>
                {
                    Assert.Equal(1, tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex);
                    Assert.Equal(14, tool.Get<NumericUpDown>("numericUpDownPoles").Value);
                    Assert.Equal(1m, tool.Get<NumericUpDown>("numericUpDown_Gear").Value);
                    Assert.Equal("800", tool.Get<TextBox>("textBoxMinPropRPM").Text);
                    Assert.Equal(7, tool.Get<NumericUpDown>("numericUpDownGovIGain").Value);
                    Assert.Equal(2, tool.Get<ComboBox>("comboBoxAcc").SelectedIndex);
                    Assert.Equal(6, tool.Get<ComboBox>("comboBoxDec").SelectedIndex);
                });
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void Save_SendsTheFormsValuesAndALaterReadShowsThem(string program)
        {
            using (var tool = new Tool(program, device: ""))
            {
                Tool.WaitFor(() => Tool.Do(() => tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex) == 1, "the parameters");
                Tool.Do(() =>
                {
                    // Every value differs from the device's, so the later read can only return
                    // them if the save reached the device.
                    tool.Get<ComboBox>("comboBoxMode").SelectedItem = "By User";
                    tool.Get<ComboBox>("comboBoxAcc").SelectedIndex = 4;
                    tool.Get<ComboBox>("comboBoxDec").SelectedIndex = 1;
                    tool.Get<NumericUpDown>("numericUpDownPoles").Value = 12;
                    tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex = 2;
                    tool.Get<NumericUpDown>("numericUpDown_Gear").Value = 2.5m;
                    tool.Get<TextBox>("textBoxMaxPropRPM").Text = "4000";
                    tool.Get<TextBox>("textBoxMinPropRPM").Text = "1000";
                    tool.Get<NumericUpDown>("numericUpDownGovPGain").Value = 20;
                    if (program == "002")
                    {
                        // Only 002 has the serial protocol type and propeller RPM controls.
                        tool.Get<ComboBox>("comboBox_Serial_Pro_Type").SelectedItem = "S.Port";
                        tool.Get<CheckBox>("checkBox_propeller_RPM").Checked = true;
                    }
                });
                // button_pro_tp_set sends the form's values to the device.
                tool.Click("button_pro_tp_set");
                Tool.Do(() =>
                {
                    // Scrambles the form so that the read that follows has to restore each saved
                    // value.
                    tool.Get<ComboBox>("comboBoxMode").SelectedItem = "Freestyle";
                    tool.Get<ComboBox>("comboBoxAcc").SelectedIndex = 0;
                    tool.Get<NumericUpDown>("numericUpDownPoles").Value = 2;
                    tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex = 0;
                    tool.Get<NumericUpDown>("numericUpDown_Gear").Value = 1;
                    tool.Get<TextBox>("textBoxMaxPropRPM").Text = "1";
                    tool.Get<NumericUpDown>("numericUpDownGovPGain").Value = 0;
                    if (program == "002")
                        tool.Get<CheckBox>("checkBox_propeller_RPM").Checked = false;
                });
                tool.Click("button1");
                // 4000 is the saved max RPM, so seeing it means the read reply has been applied.
                Tool.WaitFor(() => tool.Text("textBoxMaxPropRPM") == "4000", "the read");
                Tool.Do(() =>
                {
                    Assert.Equal("By User", tool.Get<ComboBox>("comboBoxMode").SelectedItem);
                    Assert.Equal(4, tool.Get<ComboBox>("comboBoxAcc").SelectedIndex);
                    Assert.Equal(1, tool.Get<ComboBox>("comboBoxDec").SelectedIndex);
                    Assert.Equal(12, tool.Get<NumericUpDown>("numericUpDownPoles").Value);
                    Assert.Equal(2, tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex);
                    Assert.Equal(2.5m, tool.Get<NumericUpDown>("numericUpDown_Gear").Value);
                    Assert.Equal("1000", tool.Get<TextBox>("textBoxMinPropRPM").Text);
                    Assert.Equal(20, tool.Get<NumericUpDown>("numericUpDownGovPGain").Value);
                    if (program == "002")
                    {
                        Assert.Equal("S.Port", tool.Get<ComboBox>("comboBox_Serial_Pro_Type").SelectedItem);
                        Assert.True(tool.Get<CheckBox>("checkBox_propeller_RPM").Checked);
                    }
                });
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void ThrottleMode_SetsSpoolPresetsAndEnablesTheFieldsOfTheMode(string program)
        {
            using (var tool = new Tool(program))
            {
                Tool.Do(() =>
                {
                    ComboBox mode = tool.Get<ComboBox>("comboBoxMode"), acc = tool.Get<ComboBox>("comboBoxAcc"), dec = tool.Get<ComboBox>("comboBoxDec");
                    // Choosing a mode fills acc and dec with its preset and locks them; the
                    // Freestyle dec preset is 4 in 001 and 7 in 002.
                    mode.SelectedItem = "Freestyle";
                    Assert.Equal(5, acc.SelectedIndex);
                    Assert.Equal(program == "001" ? 4 : 7, dec.SelectedIndex);
                    Assert.False(acc.Enabled || dec.Enabled);
                    Assert.False(tool.Get<TextBox>("textBoxMaxPropRPM").Enabled);
                    mode.SelectedItem = "Glider";
                    Assert.Equal(8, dec.SelectedIndex);
                    // By User hands both spool boxes back to the user.
                    mode.SelectedItem = "By User";
                    Assert.True(acc.Enabled && dec.Enabled);
                    if (program == "002")
                    {
                        mode.SelectedItem = "F3A w/GOV";
                        Assert.Equal(2, acc.SelectedIndex);
                        Assert.True(tool.Get<TextBox>("textBoxMaxPropRPM").Enabled && tool.Get<NumericUpDown>("numericUpDownGovIGain").Enabled);
                    }
                });
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void RpmBoxes_TakeDigitsAndBackspaceOnlyAndHoldAt65535(string program)
        {
            using (var tool = new Tool(program))
            {
                Tool.Do(() =>
                {
                    var box = tool.Get<TextBox>("textBoxMinPropRPM");
                    // OnKeyPress is protected, so reflection calls it and raises KeyPress the way
                    // a real key would.
                    MethodInfo keyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The keys a, minus and dot must come back handled, which means rejected,
                    // while 5 and backspace pass through.
                    foreach (char key in "a-.5\b")
                    {
                        var e = new KeyPressEventArgs(key);
                        keyPress.Invoke(box, new object[] { e });
                        Assert.Equal(!char.IsDigit(key) && key != '\b', e.Handled);
                    }
                    // 70000 is over the limit; the check runs on key-up, raised here through
                    // OnKeyUp, and clamps the text to 65535.
                    box.Text = "70000";
                    typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.D0) });
                    Assert.Equal("65535", box.Text);
                });
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void Browse_PutsThePathInTheBoxAndTheSizeInTheProgressText(string program)
        {
            // A full path, because the box is expected to hold exactly this string.
            string path = Path.GetFullPath("browse.bin");
            // 1234 zero bytes, since only the size matters here.
            File.WriteAllBytes(path, new byte[1234]);
            using (var tool = new Tool(program))
            {
                tool.Click("buttonBrowseFile");
                // Answers the open-file dialog that the browse button shows.
                Tool.PickFile(path);
                Tool.WaitFor(() => tool.Text("pathTextBox") == path, "the path");
                // Nothing has been sent yet, so the progress text reads 0 of 1234 bytes.
                tool.WaitForText(tool.FileSize, "0/1234 B");
            }
        }

        /// <summary>
        /// 001 gets a file name that carries a version and 002 a plain name, both as drive, folder,
        /// name and extension under C:\fw.
        /// </summary>
        [Theory, InlineData("001", @"C:\fw\X_FW_V1.20.bin"), InlineData("002", @"C:\fw\firmware.bin")]
        public void Upgrade_SendsTheFileInPacketsAndTheDeviceEndsUpWithIt(string program, string path)
        {
            var firmware = new byte[1000];
            // The fixed seed 7 gives the same 1000 bytes on every run, so a failure can be
            // repeated.
            new Random(7).NextBytes(firmware);
            File.WriteAllBytes(path, firmware);
            // Deleted so that a file left by an earlier run cannot match.
            File.Delete("received.bin");
            using (var tool = new Tool(program, device: ""))
            {
                // Starts the upgrade only once the connection has shown the firmware version.
                tool.WaitForText(tool.Firmware, "1.20");
                Tool.Do(() => tool.Get<TextBox>("pathTextBox").Text = path);
                tool.Click("buttonStartUpgrade");
                // Allows 20000 ms for all the packets of the 1000-byte file to go through.
                Tool.WaitFor(() => tool.Log().Contains("upgrade finished"), "the upgrade", 20000);
                Assert.Equal("100%", tool.Text(tool.Progress));
                // received.bin must equal the sent file byte for byte.
                Assert.Equal(firmware, File.ReadAllBytes("received.bin"));
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void BlMode_DeviceAcknowledgesThenThePortIsClosedAndShownDisconnected(string program)
        {
            using (var tool = new Tool(program, device: ""))
            {
                tool.WaitForText(tool.Firmware, "1.20");
                // Asks the device to enter bootloader mode; after the device acknowledges, the
                // tool is expected to close the port.
                tool.Click("button_go_to_bl_mode");
                tool.WaitForText(tool.Status, "Disconnected");
                Assert.False(tool.PortOpen);
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void DeviceChange_ArrivalConnectsAndRemovalDisconnects(string program)
        {
            using (var tool = new Tool(program))
            {
                tool.WaitForText(tool.Status, "Disconnected");
                // Starts the device only after the tool has found none, so only the arrival
                // message below can connect it.
                tool.StartDevice();
                // 0x219 is the Windows WM_DEVICECHANGE message, and 0x8000 is DBT_DEVICEARRIVAL.
                tool.Send(0x219, 0x8000);
                tool.WaitForText(tool.Status, "COM7");
                tool.WaitForText(tool.Firmware, "1.20");
                tool.StopDevice();
                // 0x8004 is DBT_DEVICEREMOVECOMPLETE; the device is already stopped, so the tool
                // must close its port.
                tool.Send(0x219, 0x8004);
                tool.WaitForText(tool.Status, "Disconnected");
                Assert.False(tool.PortOpen);
            }
        }

        [Theory, InlineData("001"), InlineData("002")]
        public void Resize_ScalesEveryControlFromItsDesignedSize(string program)
        {
            using (var tool = new Tool(program))
            {
                Tool.Do(() =>
                {
                    Form form = tool.Form;
                    var designed = form.Size;
                    // After the size is restored, the second pass must again scale from the
                    // designed values and not from the first result.
                    for (int pass = 0; pass < 2; pass++)
                    {
                        // Sets the form to 5/4 of its designed size, so for example 800 by 600
                        // becomes 1000 by 750.
                        form.Size = new System.Drawing.Size(designed.Width * 5 / 4, designed.Height * 5 / 4);
                        // The expected factors are the new width and height divided by the form's
                        // fields x and y.
                        float scaleX = form.Width / tool.Get<float>("x"), scaleY = form.Height / tool.Get<float>("y");
                        // Docked controls are sized by their container, so only undocked ones are
                        // checked.
                        foreach (Control control in form.Controls.Cast<Control>().Where(c => c.Dock == DockStyle.None))
                        {
                            // Each Tag holds numbers separated by semicolons; index 0 is compared
                            // with the width and index 3 with the top.
                            float[] tag = control.Tag.ToString().Split(';').Select(float.Parse).ToArray();
                            // AutoSize controls pick their own width, so only their top is
                            // checked; one pixel either way allows for rounding.
                            if (!control.AutoSize)
                                Assert.InRange(control.Width, tag[0] * scaleX - 1, tag[0] * scaleX + 1);
                            Assert.InRange(control.Top, tag[3] * scaleY - 1, tag[3] * scaleY + 1);
                        }
                        form.Size = designed;
                    }
                });
            }
        }

        [Fact]
        public void Parsers_TurnACheckedFrameIntoItsModelAndTextIntoTheDeviceId()
        {
            // Uses no form or port: bytes go straight in through IAnalyzer, which
            // InternalsVisibleTo opens to this test assembly.
            var protocols = new MyProtocols();
            var frames = new System.Collections.Generic.List<DemoDataModel>();
            protocols.ProtocolBinary.OnDataAnalyzed += m => { if (m.Valid) frames.Add(m.Data); };
            var binary = (KoboldCom.IAnalyzer)protocols.ProtocolBinary;
            // A junk 0x00, then the start of a frame with header AA, command C0, sequence 05 and
            // length 02; the rest comes in the next chunk, so the analyzer has to keep these
            // bytes.
            binary.Append(new byte[] { 0x00, 0xAA, 0xC0, 0x05, 0x02 });
            // Payload 01 14 and check byte D2, which equals C0 xor 05 xor 02 xor 01 xor 14.
            binary.Append(new byte[] { 0x01, 0x14, 0xD2 });
            // The check byte 00 does not equal BD xor 00 xor 00, which is BD, so this frame yields
            // no valid model.
            binary.Append(new byte[] { 0xAA, 0xBD, 0x00, 0x00, 0x00 });
            // Length 1, payload 00 and check byte BE, which equals BE xor 01 xor 01 xor 00, so the
            // frame is valid.
            binary.Append(new byte[] { 0xAA, 0xBE, 0x01, 0x01, 0x00, 0xBE });
            Assert.Equal(new byte[] { 0xC0, 0xBE }, frames.Select(d => d.Command));
            Assert.Equal("AA C0 05 02 01 14 D2", frames[0].RawStr.Trim());
            Assert.Equal("c0,1", frames[0].ToString());
            // Publish makes a new model for each frame, so the two models are separate objects.
            Assert.NotSame(frames[0], frames[1]);

            int id = 0;
            protocols.ProtocolText.OnDataAnalyzed += m => { if (m.Valid) id = m.Data; };
            ((KoboldCom.IAnalyzer)protocols.ProtocolText).Append(Encoding.ASCII.GetBytes("xx^&Device ID:16392$$"));
            Assert.Equal(16392, id);
        }
    }
}
