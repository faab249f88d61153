extern alias v002;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using v002::Demo;
using Xunit;

namespace Demo.Tests
{
    /// <summary>One test for each job of ../shared/JOBS.md, on both programs where both have it.</summary>
    public class JobTests
    {
        [Theory, InlineData("001"), InlineData("002")]
        public void Start_LogsStartUpCreatesFolderSetsDefaultsAndKeepsFourNewestLogs(string program)
        {
            Directory.CreateDirectory("log");
            foreach (string file in Directory.GetFiles("log"))
                File.Delete(file);
            if (Directory.Exists("firmwareBIN"))
                Directory.Delete("firmwareBIN");
            for (int i = 1; i <= 5; i++)
            {
                File.WriteAllText($"log/com2020-01-0{i}.log", "old");
                File.SetLastWriteTime($"log/com2020-01-0{i}.log", new DateTime(2020, 1, i));
            }

            using (var tool = new Tool(program))
            {
                Tool.WaitFor(() => Tool.Log().Contains("StartUp:"), "the start-up line");
                Assert.True(Directory.Exists("firmwareBIN"));
                Assert.False(File.Exists("log/com2020-01-01.log"));
                Assert.Equal(5, Directory.GetFiles("log", "*.log").Length);
                tool.WaitForText(tool.Status, "Disconnected");
                Tool.Do(() =>
                {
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
            using (var tool = new Tool(program, device: ""))
            {
                tool.WaitForText(tool.Status, "COM7");
                Assert.Contains("Connected", tool.Text(tool.Status));
                tool.WaitForText(tool.Firmware, "1.20");
                Tool.WaitFor(() => Tool.Do(() => tool.Get<ComboBox>("comboBox_ThrottleChannel").SelectedIndex) == 1, "the parameters");
                if (program == "002")
                {
                    Assert.Equal("BOOT V1.02", tool.Text("label1BOOT_Ver"));
                    Tool.WaitFor(() => Tool.Log().Contains("PCB Type: " + T_PcbType.Extended), "the PCB type in the log");
                    Assert.Contains("MCU UID: 10 11 12 13 14 15 16 17 18 19 1A 1B", Tool.Log());
                }
            }
        }
    }
}
