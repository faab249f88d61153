/*
 * Lists serial ports through WMI queries. MulGetHardwareInfo runs a "select *" query on the WMI
 * class named by a HardwareEnum value and keeps only property values that contain "COM".
 * GetSerialPort, GetportCom and GetCOMportList each call it and return, in turn, the whole names,
 * the text inside the last parentheses, or name and description pairs. searchDevicesRegistry runs
 * its own query over all Plug and Play entities and returns the port of the first device whose ID
 * holds one fixed USB vendor and product pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;


namespace SerialCom
{
    class get_portname
    {
        // USB 转 串口  获取端口名
        public enum HardwareEnum
        {
            // 硬件
            Win32_Processor, // CPU 处理器
            Win32_PhysicalMemory, // 物理内存条
            Win32_Keyboard, // 键盘
            Win32_PointingDevice, // 点输入设备，包括鼠标。
            Win32_FloppyDrive, // 软盘驱动器
            Win32_DiskDrive, // 硬盘驱动器
            Win32_CDROMDrive, // 光盘驱动器
            Win32_BaseBoard, // 主板
            Win32_BIOS, // BIOS 芯片
            Win32_ParallelPort, // 并口
            Win32_SerialPort, // 串口
            Win32_SerialPortConfiguration, // 串口配置
            Win32_SoundDevice, // 多媒体设置，一般指声卡。
            Win32_SystemSlot, // 主板插槽 (ISA & PCI & AGP)
            Win32_USBController, // USB 控制器
            Win32_NetworkAdapter, // 网络适配器
            Win32_NetworkAdapterConfiguration, // 网络适配器设置
            Win32_Printer, // 打印机
            Win32_PrinterConfiguration, // 打印机设置
            Win32_PrintJob, // 打印机任务
            Win32_TCPIPPrinterPort, // 打印机端口
            Win32_POTSModem, // MODEM
            Win32_POTSModemToSerialPort, // MODEM 端口
            Win32_DesktopMonitor, // 显示器
            Win32_DisplayConfiguration, // 显卡
            Win32_DisplayControllerConfiguration, // 显卡设置
            Win32_VideoController, // 显卡细节。
            Win32_VideoSettings, // 显卡支持的显示模式。

            // 操作系统
            Win32_TimeZone, // 时区
            Win32_SystemDriver, // 驱动程序
            Win32_DiskPartition, // 磁盘分区
            Win32_LogicalDisk, // 逻辑磁盘
            Win32_LogicalDiskToPartition, // 逻辑磁盘所在分区及始末位置。
            Win32_LogicalMemoryConfiguration, // 逻辑内存配置
            Win32_PageFile, // 系统页文件信息
            Win32_PageFileSetting, // 页文件设置
            Win32_BootConfiguration, // 系统启动配置
            Win32_ComputerSystem, // 计算机信息简要
            Win32_OperatingSystem, // 操作系统信息
            Win32_StartupCommand, // 系统自动启动程序
            Win32_Service, // 系统安装的服务
            Win32_Group, // 系统管理组
            Win32_GroupUser, // 系统组帐号
            Win32_UserAccount, // 用户帐号
            Win32_Process, // 系统进程
            Win32_Thread, // 系统线程
            Win32_Share, // 共享
            Win32_NetworkClient, // 已安装的网络客户端
            Win32_NetworkProtocol, // 已安装的网络协议
            Win32_PnPEntity, //all device
        }
        /// <summary>
        /// One port as GetCOMportList splits it: name holds the port, such as "COM1", and describe
        /// holds the text before the last '('.
        /// </summary>
        public struct Port_list
        {
            public string name;
            public string describe;
        }
        public static string[] MulGetHardwareInfo(HardwareEnum hardType, string propKey)
        {
            List<string> strs = new List<string>();
            try
            {
                // The enum value's name is used as the WMI class name, so Win32_SerialPort runs
                // "select * from Win32_SerialPort". The searcher is disposed when the block ends.
                using (var searcher = new ManagementObjectSearcher("select * from " + hardType))
                {
                    var hardInfos = searcher.Get();
                    foreach (var hardInfo in hardInfos)
                    {
                        // The match is case-sensitive and may fall anywhere in the text, so "USB
                        // Serial Device (COM5)" is kept and a value with no "COM" is dropped.
                        if ((hardInfo.Properties[propKey].Value != null) && (hardInfo.Properties[propKey].Value.ToString().Contains("COM")))
                        {
                            strs.Add(hardInfo.Properties[propKey].Value.ToString());
                        }
                    }
                }

                return strs.ToArray();
            }
            catch
            {
                // Any exception, such as a property name the class lacks or a failed query, ends
                // the scan and returns the values gathered so far, possibly none.
                return strs.ToArray();
            }
        }
        public static string[] GetSerialPort()
        {
            return MulGetHardwareInfo(HardwareEnum.Win32_SerialPort, "Name");
        }

        public static string[] GetportCom()
        {
            string[] hardwareInfo = MulGetHardwareInfo(HardwareEnum.Win32_PnPEntity, "Name");
            List<string> portCom = new List<string>();
            foreach (string str in hardwareInfo)
            {
                // Uses the last bracket pair, so "USB Serial Device (COM5)" gives "COM5". Names
                // lacking either bracket are skipped.
                int startIndex = str.LastIndexOf('(');
                int endIndex = str.LastIndexOf(')');
                if (startIndex != -1 && endIndex != -1)
                {
                    portCom.Add(str.Substring(startIndex + 1, endIndex - startIndex - 1));
                }
            }

            return portCom.ToArray();
        }

        // 枚举选择COM  获取端口名该函数返回的数据是处理后的,可以直接用来添加到列表项comboBox1.Items.AddRange(portList);  
        public static Port_list[] GetCOMportList()
        {
            string[] hardwareInfo = MulGetHardwareInfo(HardwareEnum.Win32_SerialPort, "Name");
            Port_list[] port_list = new Port_list[hardwareInfo.Length];

            if (hardwareInfo != null)
            {
                // 处理数据：使用正则表达式，只取出com#
                for (int i = 0; i < hardwareInfo.Length; i++)
                {
                    // The first greedy group runs to the last '(' and the second keeps what lies
                    // between it and the final ')', so "Communications Port (COM1)" gives "COM1".
                    // A name the pattern does not match is kept unchanged.
                    port_list[i].name = System.Text.RegularExpressions.Regex.Replace(hardwareInfo[i], @"(.*\()(.*)(\).*)", "$2");
                    // describe keeps the text before that '(' together with its trailing space,
                    // e.g. "Communications Port ".
                    int startIndex = hardwareInfo[i].LastIndexOf('(');

                    // Without a '(' the whole name is the description.
                    port_list[i].describe = startIndex < 0 ? hardwareInfo[i] : hardwareInfo[i].Substring(0, startIndex);
                }
            }
            return port_list;
        }

        public static string searchDevicesRegistry()
        {
            ManagementObjectCollection.ManagementObjectEnumerator enumManagemenObjectEnum = null;
            ManagementObjectCollection collection = null;
            string DeviceList = "";
            ManagementObjectSearcher Search = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM WIN32_PnPEntity");
            if (Search == null) return DeviceList;
            try
            {
                collection = Search.Get();
                enumManagemenObjectEnum = collection.GetEnumerator();
                while (enumManagemenObjectEnum.MoveNext())
                {
                    ManagementObject T = (ManagementObject)enumManagemenObjectEnum.Current;
                    // DeviceID is compared as a substring, so any ID that contains this text
                    // anywhere matches.
                    if (T["DeviceID"].ToString().Contains("USB\\VID_0483&PID_5740"))
                    {
                        // The same pattern as in GetCOMportList takes the port from the name, and
                        // the break keeps the first matching device. With no match the method
                        // returns an empty string.
                        DeviceList = System.Text.RegularExpressions.Regex.Replace(T["Name"].ToString(), @"(.*\()(.*)(\).*)", "$2");

                        break;
                    }
                }
            }
            finally
            {
                // No exception is caught here. Whether the loop finishes, breaks or throws, the
                // finally block disposes the enumerator, the collection and the searcher.
                if (enumManagemenObjectEnum != null)
                    enumManagemenObjectEnum.Dispose();
                if (collection != null)
                    collection.Dispose();
                Search.Dispose();
            }
            return DeviceList;
        }
    }
}
