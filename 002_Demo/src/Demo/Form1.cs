/*
 * Drives a serial configuration and firmware-update window for a connected device. Requests are
 * framed byte arrays: 0xAA, a command, a sequence byte, a data length, the data and an XOR check.
 * They are written through the communicator. Replies reach ProtocolBinary_OnDataAnalyzed, which
 * updates the version fields and controls and sets one AutoResetEvent per command. Button handlers
 * block on that event with a timeout on the UI thread, while the firmware download runs on its own
 * thread through request, boot check, file size, 240-byte packets and finish. usb_dect, run at
 * load and on device change, opens the port and probes the device; log lines pass through a queue
 * to a background writer, and resizing rescales every control from its design geometry.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Xml;
using KoboldCom;
using System.Threading;
using DSxbus;
using SummitXGOV;
using System.Text.RegularExpressions;

namespace Demo
{    /// <summary>
    ///20241113: get device info 对 BOOT1.2 时候引起的异常应答         
    ///20240725:get version changed to get device info
    /// </summary>
    public partial class Form1 : Form
    {
        private const int flash_room_max = 43008;
        /// <summary>
        /// Pairs the serial port with the protocol analyzers. Form1_Load subscribes to the
        /// analyzers through this object, and every request in this class is written directly with
        /// Com.Write.
        /// </summary>
        private readonly Communicator communicator =
            new Communicator
        (
            new KoboldCom.SerialPort(),
            new MyProtocols()
        );

        /// <summary>
        /// A relative path, so the config file is read and written in the process's current working
        /// directory.
        /// </summary>
        string xml_path = "paraConfig.xml";     //XML文件夹路径 
        XmlDocument xmldoc = new XmlDocument(); //XmlDocument实例
        /// <summary>
        /// Each AutoResetEvent below is set by ProtocolBinary_OnDataAnalyzed when the matching
        /// reply arrives and is consumed by a single WaitOne with a timeout. A set with no waiter
        /// stays signaled and releases the next wait at once, which is why usb_dect calls Reset
        /// before some requests.
        /// </summary>
        public AutoResetEvent get_fw_version_s = new AutoResetEvent(false);
        public AutoResetEvent upgrade_req_s = new AutoResetEvent(false);
        public AutoResetEvent is_in_boot_s = new AutoResetEvent(false);
        public AutoResetEvent file_infomation_trans_s = new AutoResetEvent(false);
        public AutoResetEvent fw_packet_trans_s = new AutoResetEvent(false);
        public AutoResetEvent fw_tans_finised_s = new AutoResetEvent(false);
        public AutoResetEvent pram_set_s = new AutoResetEvent(false);
        public AutoResetEvent pram_read_s = new AutoResetEvent(false);
        public AutoResetEvent get_version_s = new AutoResetEvent(false);
        public AutoResetEvent goto_to_bl_mode = new AutoResetEvent(false);

        public AutoResetEvent get_device_infomation = new AutoResetEvent(false);

        // 定义一个互斥对象
        Mutex mutex = new Mutex();
        /// <summary>
        /// Firmware version as last reported by a get_fw_version or get_dev_info reply. The
        /// read_pram handler uses it to remap the mode byte, and downloadThread uses it to decide
        /// whether an upgrade may go ahead.
        /// </summary>
        private int FW_Main_version;
        private int FW_Sub_version;
        /// <summary>
        /// True while downloadThread is past its version check; usb_dect reads it to skip its
        /// device queries during an upgrade.
        /// </summary>
        bool upgrade_state = false;

        /// <summary>
        /// Static, so the date is taken once when the type is first used, and every message of a
        /// run goes into that day's file even after midnight.
        /// </summary>
        private static string nowDate = DateTime.Now.ToString("yyyy-MM-dd");
        private static string logFilePath = "log/com" + nowDate + ".log";
        /// <summary>
        /// Filled by logWrite from any thread and drained by logWriteThred.
        /// </summary>
        ConcurrentQueue<string> logMessageQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Port settings shared by usb_dect calls; only Port is changed there, from the number in
        /// the detected COM name.
        /// </summary>
        SerialPortSetting sps = new SerialPortSetting();    //ser通过串口配置文件获取参数

        /// <summary>
        /// Product and vendor ids passed to USBDeviceDetect.GetCOMFromPIDVID to find the device's
        /// COM port.
        /// </summary>
        int USB_PID = 0x5750;
        int USB_VID = 0x483;

        string[] cdc_com_port_list;
        string cdc_com_port = "";
        /// <summary>
        /// Set after usb_dect opens the port and cleared on disconnect, on a boot-mode switch, or
        /// on a get_dev_info reply with length 0 or 1. usb_dect opens the port only while this is
        /// false or the port is closed.
        /// </summary>
        bool com_connected_state = false;

        /// <summary>
        /// Form size right after InitializeComponent, used by ReWinformLayout as the reference for
        /// a scale of 1.0.
        /// </summary>
        readonly float x;
        readonly float y;
        public Form1()
        {
            InitializeComponent();
            this.x = Width;
            this.y = Height;
            // Records each control's design geometry in its Tag before any resize can scale it.
            setTag(this);
        }

        /// <summary>
        /// Loads paraConfig.xml and reads the text of its tabControl1.SelectedIndex element. Any
        /// failure, including a missing element whose SelectSingleNode result is null, is printed
        /// to the console instead of reaching the caller.
        /// </summary>
        void read_cfg()
        {
            try
            {
                xmldoc.Load(xml_path);
                XmlNode root = xmldoc.SelectSingleNode("paraConfig");
                string selectedIndex = root.SelectSingleNode("tabControl1.SelectedIndex").InnerText;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Overwrites paraConfig.xml with an indented document that holds only an empty
        /// tabControl1.SelectedIndex element under the paraConfig root, without an XML declaration.
        /// A write failure is shown in a message box.
        /// </summary>
        private void paraConfigure_Save_()                      //配置文件保存
        {
            try
            {
                XmlWriterSettings setting = new XmlWriterSettings(); //生成XmlWriter实例
                setting.Indent = true;
                setting.OmitXmlDeclaration = true;
                XmlWriter xWriter = XmlWriter.Create("paraConfig.xml", setting);
                //保存配置文件
                xWriter.WriteStartElement("paraConfig");
                xWriter.WriteStartElement("tabControl1.SelectedIndex");
                xWriter.WriteEndElement();
                xWriter.WriteEndElement();
                xWriter.Flush();
                xWriter.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            Array.Sort(System.IO.Ports.SerialPort.GetPortNames());            // 对数组使用排序方法
            Thread serial_port_search_thread = new Thread(serial_port_auto_detect_thred);
            serial_port_search_thread.IsBackground = true;

            // Handlers are attached before usb_dect runs at the end of this method, so replies to
            // its first queries already reach ProtocolBinary_OnDataAnalyzed.
            communicator.OnRawDataReceived += Communicator_OnRawDataReceived;
            if (communicator.Analyzers is MyProtocols protocol)
            {
                protocol.ProtocolText.OnDataAnalyzed += ProtocolText_OnDataAnalyzed;
                protocol.ProtocolBinary.OnDataAnalyzed += ProtocolBinary_OnDataAnalyzed;
            }
            if (File.Exists(xml_path) == true)//判断XML文件是否存在
            {
                read_cfg();
            }

            // Ensures a firmwareBIN folder exists in the working directory.
            if (Directory.Exists("firmwareBIN") == false)
            {
                Directory.CreateDirectory("firmwareBIN");
            }

            // Indices 2 and 6 select "3" and "7", the same pair comboBoxMode_SelectedIndexChanged
            // applies for mode 0. Setting comboBoxMode next raises that handler, which locks the
            // acceleration lists and disables the governor fields.
            comboBoxAcc.SelectedIndex = 2;
            comboBoxDec.SelectedIndex = 6;
            comboBoxMode.SelectedIndex = 0;
            comboBox_ThrottleChannel.SelectedIndex = 0;

            comboBox_Serial_Pro_Type.SelectedIndex = 0;

            // A background thread, so it ends with the process instead of keeping it alive.
            Thread logThrad = new Thread(logWriteThred)
            {
                IsBackground = true
            };  //log线程

            logThrad.Start();

            // Connects to a device that is already plugged in; later plug and unplug events reach
            // usb_dect through WndProc.
            usb_dect();
        }

        /// <summary>
        /// Runs forever on a background thread. It prepares the log folder, keeps only the four
        /// newest .log files, then writes queued messages one at a time.
        /// </summary>
        void logWriteThred()
        {
            if (!Directory.Exists("log"))
            {
                Directory.CreateDirectory("log");
            }

            DeleteOldLogs("log/", 4);

            string now_date = Date_now();
            logMessageQueue.Enqueue("\n\n" + now_date + "GOV APP V1.14 StartUp:");
            // Each pass writes at most one message, opening the file in append mode with ReadWrite
            // sharing and closing it again, then sleeps 10 ms. A burst of 100 messages therefore
            // takes at least one second to reach disk.
            while (true)
            {
                if (logMessageQueue.Count > 0)
                {
                    string messageContent = null;
                    logMessageQueue.TryDequeue(out messageContent);
                    using (FileStream fs = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(messageContent);
                            sw.Flush();
                            sw.Close();
                            fs.Close();
                        }
                    }
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Prefixes the text with the timestamp from Date_now and only enqueues it, so the UI
        /// thread, the download thread and the reply handler can all call it without touching the
        /// file.
        /// </summary>
        void logWrite(string text)
        {
            string now_date = Date_now();
            logMessageQueue.Enqueue(now_date + text);
        }

        /// <summary>
        /// 删除多余的日志文件
        /// </summary>
        /// <param name="logDirectory">日志存放路径</param>
        /// <param name="numberToKeep">保留最新的多少个日志文件</param>
        public static void DeleteOldLogs(string logDirectory, int numberToKeep)
        {
            // Only top-level files ending in .log, in any letter case, are considered. They are
            // ordered newest first by last write time, so Skip(numberToKeep) leaves exactly the
            // newest ones. Example: six logs with numberToKeep 4 lose the two oldest.
            var logFiles = Directory.GetFiles(logDirectory, "*.*", SearchOption.TopDirectoryOnly)
                .Where(s => s.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => File.GetLastWriteTime(f));
            if (logFiles.Count() > numberToKeep)
            {
                foreach (string oldLogFile in logFiles.Skip(numberToKeep))   // 保留日志个数
                {
                    File.Delete(oldLogFile);
                }
            }
        }

        /// <summary>
        /// Formats the received bytes as uppercase two-digit hex separated by spaces; for example,
        /// {0xAA, 0x05} becomes "AA 05 ". A null buffer returns before any work.
        /// </summary>
        void Communicator_OnRawDataReceived(byte[] bytes)  //接收 
        {
            StringBuilder text = new StringBuilder();   //字符串生成器
            if (bytes == null)
            {
                return;
            }

            string now_date = Date_now();    //时间

            foreach (var @byte in bytes)
            {
                text.Append(@byte.ToString("X2") + " ");
            }
            BeginInvoke(new Action(() =>
            {
            }));

        }

        /// <summary>
        /// Uses the same hex formatting as the receive side, but over the first length bytes only,
        /// so a 100-byte buffer with length 5 yields just the five frame bytes. Every sender calls
        /// it right after Com.Write.
        /// </summary>
        void Communicator_OnRawDataSend(byte[] bytes, int length)            //发送
        {
            StringBuilder text = new StringBuilder();   //字符串生成器
            for (int i = 0; i < length; i++)                   //取出单个字符
            {
                text.Append(bytes[i].ToString("X2") + " ");
            }
            string now_date = Date_now();      //时间
            BeginInvoke(new Action(() =>
            {
            }));
        }

        public static string Search_string(string s, string s1, string s2)  //查找字符串
        {
            // If s1 is not found, i becomes s1.Length - 1 and the search starts from there. If s2
            // is missing, the result is empty.
            Int32 i = s.IndexOf(s1, 0) + s1.Length;
            Int32 j = s.IndexOf(s2, i);
            return j < 0 ? "" : (s.Substring(i, j - i));
        }

        /// <summary>
        /// Dispatches a validated reply by its command byte at Raw[1], and ignores invalid frames
        /// entirely. For the upgrade acknowledgements, Raw[4] is a status where 0 sets the matching
        /// event; any other status leaves it unset, so the waiting sender times out.
        /// </summary>
        void ProtocolBinary_OnDataAnalyzed(ProtocolAnalyzer<DemoDataModel> m)
        {
            if (m.Valid == true)
            {
                cmd cmd = (cmd)m.Raw[1];
                switch (cmd)
                {
                    case cmd.read_dev_sn:
                        break;
                    case cmd.wrte_dev_sn:
                        break;
                    case cmd.get_iap_version:
                        // Raw[4] and Raw[5] hold the boot main and sub version of this reply.
                        byte iap_main_version = m.Raw[4];
                        byte iap_sub_version = m.Raw[5];

                        BeginInvoke(new Action(() =>
                        {
                        }));
                        break;

                    case cmd.get_fw_version:
                        {
                            // Raw[3] is the payload length. Payloads shorter than 8 bytes are
                            // logged and dropped without setting get_fw_version_s.
                            int Length = m.Raw[3];
                            if (Length < 8)
                            {
                                logWrite("get_fw_version error");
                                break;
                            }
                            get_fw_version_s.Set();
                            // The whole payload as ASCII text; the version numbers below are
                            // parsed from it.
                            string str_data = System.Text.Encoding.ASCII.GetString(m.Raw, 4, Length);
                            // The logged part skips the first five payload bytes and drops the
                            // last three. It is copied only when Length exceeds 10, so for Length
                            // 8 to 10 the Length-8 byte buffer stays zero-filled. Example: Length
                            // 12 copies Raw[9] to Raw[12].
                            byte[] str_data1 = new byte[(Length - 5 - 3)];
                            if (Length > 10)
                            {
                                for (int i = 0; i < (Length - 5 - 3); i++) // run the length our index size
                                {
                                    str_data1[i] = m.Raw[9 + i];
                                }
                            }
                            StringBuilder text = new StringBuilder();   //字符串生成器
                            text.Append("FW Version:");
                            text.Append(System.Text.Encoding.ASCII.GetString(str_data1));
                            logWrite("Geted " + text.ToString());


                            // Expects a payload string such as "..._1.20-...", giving main 1 and
                            // sub 20. If a marker is missing, the part reads as 0.
                            int.TryParse(Search_string(str_data, "_", "."), out FW_Main_version);
                            int.TryParse(Search_string(str_data, ".", "-"), out FW_Sub_version);

                            BeginInvoke(new Action(() =>
                            {
                            }));
                        }
                        break;
                    case cmd.upgrade_req:
                        // Acknowledgement of the upgrade request; only status 0 releases
                        // downloadThread.
                        if (m.Raw[4] == 0)
                        {
                            upgrade_req_s.Set();
                        }
                        break;
                    case cmd.is_in_boot_mode:
                        if (m.Raw[4] == 0)
                        {
                            is_in_boot_s.Set();
                        }
                        break;

                    case cmd.file_infomation_trans:
                        if (m.Raw[4] == 0)
                        {
                            file_infomation_trans_s.Set();
                        }
                        break;

                    case cmd.fw_packet_trans:
                        if (m.Raw[4] == 0)
                        {
                            fw_packet_trans_s.Set();
                        }
                        break;

                    // A nonzero status shows an error box from the reply handler and leaves
                    // fw_tans_finised_s unset, so downloadThread also reports a timeout after 3 s.
                    case cmd.fw_tans_finised:
                        if (m.Raw[4] == 0)
                        {
                            fw_tans_finised_s.Set();
                        }
                        else
                        {
                            MessageBox.Show("upgrade failed", "ERROR");
                        }
                        break;
                    case cmd.read_pram:
                        {
                            // Only a full reply releases the read wait; a short one is dropped and
                            // the wait times out.
                            if (m.Raw.Length >= 19)
                            {
                                // Set before the Invoke below. A button1_Click blocked in WaitOne
                                // on the UI thread is therefore released first and can then run
                                // the marshalled update.
                                pram_read_s.Set();
                                // Maps the acceleration byte to a list index: 1 to 9 give index 0
                                // to 8, and 0 gives index 9, "10(Direct)". This mirrors the save
                                // handler, which sends 0 for index 9. Example: byte 3 selects
                                // index 2, "3".
                                int acc_level = m.Raw[4];

                                if (acc_level >= 1)
                                {
                                    acc_level = acc_level - 1;
                                }
                                else
                                {
                                    acc_level = 9;
                                }
                                // Deceleration uses the same mapping as acceleration.
                                int dec_level = m.Raw[5];
                                if (dec_level >= 1)
                                {
                                    dec_level = dec_level - 1;
                                }
                                else
                                {
                                    dec_level = 9;
                                }

                                int moed = m.Raw[6];

                                int pols = m.Raw[7];

                                // Channel 0 is "Not Used"; values of 24 and above are limited to
                                // 24, the last list entry.
                                int thr_chanle = m.Raw[8];
                                if (thr_chanle >= 24) thr_chanle = 24;

                                // The gear ratio is a little-endian 16-bit value in hundredths.
                                // Example: Raw[9] = 0x96 and Raw[10] = 0x00 give 150, then 1.50.
                                // numericUpDown_Gear covers 1 to 10 with two decimals.
                                float gear_0 = m.Raw[9] + ((m.Raw[10]) << 8);
                                gear_0 = gear_0 / 100;
                                gear_0 = (float)Math.Round(gear_0, 2);
                                decimal gear = (decimal)gear_0;

                                // Both RPM limits are little-endian 16-bit values, 0 to 65535.
                                int MaxPropRPM = (m.Raw[11]) + ((m.Raw[12]) << 8);
                                int MinPropRPM = (m.Raw[13]) + ((m.Raw[14]) << 8);
                                int GovPgain = (m.Raw[15]);
                                int GovIgain = (m.Raw[16]);
                                // A telemetry code of 1, 2 or 3 selects list entry 1, 2 or 3, and
                                // anything else selects entry 0. A Raw[18] equal to 1 checks the
                                // propeller RPM box.
                                int pro_type = m.Raw[17];
                                int ispropellerRPM = m.Raw[18];


                                // Invoke waits for the UI thread, so the log lines below are
                                // written after the controls show the values.
                                Invoke(new Action(() =>
                                {
                                    comboBoxAcc.SelectedIndex = acc_level;
                                    comboBoxDec.SelectedIndex = dec_level;
                                    // For firmware with a main version above 0 and a sub version
                                    // of 10 or 11, the mode byte is lowered by one and capped at 3
                                    // before it becomes a list index. Example: byte 2 shows index
                                    // 1, and byte 5 becomes 4 and then 3.
                                    if (FW_Main_version > 0)
                                        if ((FW_Sub_version >= 10) && (FW_Sub_version <= 11))
                                        {
                                            if (moed > 0) moed--;
                                            if (moed > 3) moed = 3;
                                        }

                                    // When this changes the index,
                                    // comboBoxMode_SelectedIndexChanged runs. For modes other than
                                    // By User, it replaces the acceleration and deceleration
                                    // indices set above with its presets.
                                    comboBoxMode.SelectedIndex = moed;
                                    numericUpDownPoles.Value = pols;
                                    comboBox_ThrottleChannel.SelectedIndex = thr_chanle;
                                    numericUpDown_Gear.Value = gear;
                                    textBoxMaxPropRPM.Text = MaxPropRPM.ToString();
                                    textBoxMinPropRPM.Text = MinPropRPM.ToString();
                                    numericUpDownGovPGain.Value = GovPgain;
                                    numericUpDownGovIGain.Value = GovIgain;
                                    // A completed read is what enables Save again after a
                                    // successful write.
                                    button_pro_tp_set.Enabled = true;
                                    if (pro_type == 1)
                                    {
                                        comboBox_Serial_Pro_Type.SelectedIndex = 1;
                                    }
                                    else if (pro_type == 2)
                                    {
                                        comboBox_Serial_Pro_Type.SelectedIndex = 2;
                                    }
                                    else if (pro_type == 3)
                                    {
                                        comboBox_Serial_Pro_Type.SelectedIndex = 3;
                                    }
                                    else
                                    {
                                        comboBox_Serial_Pro_Type.SelectedIndex = 0;
                                    }
                                    if (ispropellerRPM == 1)
                                    {
                                        checkBox_propeller_RPM.Checked = true;
                                    }
                                    else
                                    {
                                        checkBox_propeller_RPM.Checked = false;
                                    }
                                }));
                                logWrite("Parameter reading");
                                logWrite("acc_level = " + acc_level.ToString());
                                logWrite("dec_level = " + dec_level.ToString());
                                logWrite("mode = " + moed.ToString());
                                logWrite("plols = " + pols.ToString());
                                logWrite("thrchanle = " + thr_chanle.ToString());
                                logWrite("gear = " + gear.ToString());
                                logWrite("maxRPM = " + MaxPropRPM.ToString());
                                logWrite("minRPM = " + MinPropRPM.ToString());
                                logWrite("GovPgain = " + GovPgain.ToString());
                                logWrite("GovIgain = " + GovIgain.ToString());
                            }
                        }
                        break;

                    // Any write_pram reply releases the save wait, whatever its content.
                    case cmd.write_pram:
                        pram_set_s.Set();
                        break;

                    case cmd.get_dev_info:

                        // A get_dev_info reply whose length byte Raw[3] is 0 or 1 counts as no
                        // device. The connection flag and labels are reset and
                        // get_device_infomation stays unset, so usb_dect falls back to the
                        // firmware version request.
                        if ((m.Raw[3] == 0) || (m.Raw[3] == 1))
                        {
                            com_connected_state = false;
                            BeginInvoke(new Action(() =>
                            {
                                label_connected.BackColor = Color.LightGray;
                                label_connected.Text = "Disconnected";
                                label_FW_ver.Text = "Firmware  V0.00";
                                button_go_to_bl_mode.Enabled = false;
                            }));
                            break;
                        }
                        // Signaled before the fields are read. The version bytes at Raw[4] and
                        // Raw[5] replace any earlier get_fw_version result.
                        get_device_infomation.Set();
                        FW_Main_version = m.Raw[4];
                        FW_Sub_version = m.Raw[5];

                        var DEV_Type = m.Raw[6];
                        var HD_version = m.Raw[7];

                        string IAP_version = string.Empty;

                        string pcbType = "PCB Type: ";

                        // The boot version and board type need at least 11 bytes (indices 8 to
                        // 10). Enum.GetName returns null for a value T_PcbType does not define,
                        // which leaves just "PCB Type: ".
                        if (m.Raw.Length >= 11)
                        {
                            var BOOT_main_VER = m.Raw[8];
                            var BOOT_sub_VER = m.Raw[9];
                            pcbType += Enum.GetName(typeof(T_PcbType), ((int)m.Raw[10]));


                            // A value of 100 or more in either byte leaves IAP_version empty, so
                            // the boot label is blanked.
                            if ((BOOT_main_VER < 100) && (BOOT_sub_VER < 100))
                            {
                                // The sub version is always printed with two digits. Example: 1.2
                                // shows as "BOOT V1.02" and 1.12 as "BOOT V1.12".
                                IAP_version = "BOOT V" + BOOT_main_VER.ToString() + "." + BOOT_sub_VER.ToString("00");
                            }
                        }

                        BeginInvoke(new Action(() =>
                        {
                            label_FW_ver.Text = "Firmware V" + FW_Main_version.ToString() + "." + FW_Sub_version.ToString();
                            label1BOOT_Ver.Text = IAP_version;
                            button_go_to_bl_mode.Enabled = true;
                        }));
                        logWrite("Devices information:");
                        logWrite("FW_version: " + FW_Main_version.ToString() + "." + FW_Sub_version.ToString());



                        // Device types 1 and 2 are logged by name; any other value logs no type
                        // line.
                        if (DEV_Type == 1)
                        {
                            logWrite("DEV_Type:  SMT X GOV");
                        }
                        else if (DEV_Type == 2)
                        {
                            logWrite("DEV_Type:  SMT X GOV EXT");
                        }

                        string uidStr = string.Empty;

                        // The UID is 12 bytes starting at index 11, before the check byte. A
                        // shorter reply logs no UID.
                        if (m.Raw.Length > 23)
                        {
                            

                            // Only the first 12 bytes of this buffer are filled, and only those 12
                            // are passed on for conversion.
                            byte[] uid = new byte[100];

                            
                            Array.Copy(m.Raw, 11, uid, 0, 12);
                            uidStr = HexStrConverter.nByteToHexStr(uid, 12);

                        }


                    

                        logWrite("HD_version: " + HD_version.ToString());
                        logWrite("IAP_version: " + IAP_version);

                        logWrite(pcbType);

                        logWrite("MCU UID: " + uidStr);


                        break;

                    case cmd.goto_to_bl_mode:
                        // The event is set first, so button_go_to_bl_mode_Click stops waiting. The
                        // port is then closed and the connection state cleared, so the next
                        // usb_dect call opens it again.
                        goto_to_bl_mode.Set();
                        try
                        {
                            communicator.Com.Close();  //close com
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        com_connected_state = false;
                        BeginInvoke(new Action(() =>
                        {
                            label_connected.BackColor = Color.LightGray;
                            label_connected.Text = "Disconnected";
                            label_FW_ver.Text = "Firmware V0.00";
                            button_go_to_bl_mode.Enabled = false;
                        }));
                        logWrite("goto_to_bl_mode, port closed");
                        break;
                    case cmd.UN_DO:


                        // An UN_DO reply that names write_pram as the rejected command releases
                        // the save wait before the error box, so the Save handler does not also
                        // report a timeout. Save stays disabled until the next parameter read.
                        if (m.Raw[4] == (byte)cmd.write_pram)
                        {
                            pram_set_s.Set();
                            MessageBox.Show("Parameter error or Throttle Mode error, please recheck", "ERROR");
                        }
                        break;
                }
            }
        }

        void ProtocolText_OnDataAnalyzed(ProtocolAnalyzer<int> m)
        {
        }

        /// <summary>
        /// Timestamp prefix in yyyy-MM-dd HH:mm:ss:fff form followed by a space; a colon, not a
        /// dot, separates the milliseconds.
        /// </summary>
        string Date_now()
        {
            DateTime dt = DateTime.Now;
            return ($"{dt:yyyy-MM-dd HH:mm:ss:fff} ");
        }
        /// <summary>
        /// XORs len bytes starting at index; frames pass index 1 so the 0xAA header is left out.
        /// Example: bytes 0x01, 0x02, 0x03 give 0x00, and a request with sequence 0 and length 0
        /// gets its command byte as check. A len of 0 returns 0.
        /// </summary>
        public static byte XorCheck(byte[] buf, int index, int len)
        {
            byte check = 0x00;
            for (int i = index; i < (index + len); i++)
            {
                check ^= buf[i];
            }

            return check;
        }

        /// <summary>
        /// Each tick retries serial_port_auto_detect at the 300 ms interval set in the designer.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            serial_port_auto_detect();
        }

        /// <summary>
        /// Each of these three handlers rewrites paraConfig.xml through paraConfigure_Save_.
        /// </summary>
        private void comboBaudrate_SelectedValueChanged(object sender, EventArgs e)
        {
            paraConfigure_Save_();
        }

        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            paraConfigure_Save_();  //保存当前串口及其波特率
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            paraConfigure_Save_();
        }

        /// <summary>
        /// Builds and sends the 20-byte write_pram frame from the form, then waits up to 3 s for
        /// the reply. Save is disabled at once and enabled again only on a parameter error, a
        /// closed port, a timeout, or a later read_pram reply.
        /// </summary>
        private void button_pro_tp_set_Click(object sender, EventArgs e)
        {
            button_pro_tp_set.Enabled = false;
            DateTime startdate = DateTime.Now;
            byte cmdseq = 0;
            byte selectmode;

            // The mode byte comes from the item text rather than the index. The five texts give 0
            // to 4 in list order, and any other text gives 0xFF.
            if (comboBoxMode.SelectedItem.ToString() == "F3A/IMAC")
            {
                selectmode = 0;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "F3A w/GOV")
            {
                selectmode = 1;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Freestyle")
            {
                selectmode = 2;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Glider")
            {
                selectmode = 3;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "By User")
            {
                selectmode = 4;
            }
            else
            {
                selectmode = 0xff;
            }
            // run through the length of bytes
            byte[] buf = new byte[50];
            // Frame layout: 0xAA header, command, sequence, payload length 15, payload at indices
            // 4 to 18, and the XOR check at index 19 over indices 1 to 18, 20 bytes in all.
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.write_pram;
            buf[2] = cmdseq++;
            buf[3] = 15; //data long
            // Index 9, "10(Direct)", is sent as 0 and every other index as index + 1, the inverse
            // of the read mapping. Example: index 2 sends 3.
            if (comboBoxAcc.SelectedIndex >= 9)
                buf[4] = 0;
            else
                buf[4] = (byte)(comboBoxAcc.SelectedIndex + 1); //data0 
            if (comboBoxDec.SelectedIndex >= 9)
                buf[5] = 0;
            else
                buf[5] = (byte)(comboBoxDec.SelectedIndex + 1); //data1 
            buf[6] = selectmode; //mode
            buf[7] = (byte)numericUpDownPoles.Value;
            buf[8] = (byte)(comboBox_ThrottleChannel.SelectedIndex);
            // Gear is sent in hundredths, low byte first. Example: 2.35 becomes 235, giving buf[9]
            // = 235 and buf[10] = 0; the maximum of 10.00 gives 1000, bytes 0xE8 and 0x03.
            int gear = (int)(numericUpDown_Gear.Value * 100);
            buf[9] = (byte)(gear >> 0);
            buf[10] = (byte)(gear >> 8);
            // The key filter allows only digits and backspace, but the box can still be cleared. An
            // empty box does not parse and counts as a parameter error.
            bool rpmParsed = int.TryParse(textBoxMaxPropRPM.Text, out int MaxRPM);
            // Values are limited to 65535 so they fit in two bytes; with MaxLength 5 a box holds
            // at most 99999.
            if (MaxRPM >= 65535)
            {
                MaxRPM = 65535;
            }
            buf[11] = (byte)(MaxRPM >> 0);
            buf[12] = (byte)(MaxRPM >> 8);
            // rpmParsed stays true only if both boxes parse; a failed parse leaves that value at
            // 0.
            rpmParsed &= int.TryParse(textBoxMinPropRPM.Text, out int MinRPM);
            if (MinRPM >= 65535)
            {
                MinRPM = 65535;
            }
            // Max RPM must be strictly greater than min. If it is not, nothing is sent and the Save
            // button is enabled again.
            if (!rpmParsed || (MaxRPM - MinRPM) <= 0)
            {
                MessageBox.Show("Parameter error, please recheck", "ERROR");
                button_pro_tp_set.Enabled = true;
                return;
            }
            buf[13] = (byte)(MinRPM >> 0);
            buf[14] = (byte)(MinRPM >> 8);
            buf[15] = (byte)numericUpDownGovPGain.Value;
            buf[16] = (byte)numericUpDownGovIGain.Value;


            // Telemetry codes by item text: list entries 1 to 3 send 1 to 3, and Automatic or any
            // other text sends 0, matching the read handler.
            if (comboBox_Serial_Pro_Type.SelectedItem.ToString() == "CRSF")
            {
                buf[17] = 1;
            }
            else if (comboBox_Serial_Pro_Type.SelectedItem.ToString() == "S.Port")
            {
                buf[17] = 2;
            }
            else if (comboBox_Serial_Pro_Type.SelectedItem.ToString() == "KISS")
            {
                buf[17] = 3;
            }
            else
            {
                buf[17] = 0;
            }

            if (checkBox_propeller_RPM.Checked == true)
            {
                buf[18] = 1;
            }
            else
            {
                buf[18] = 0;
            }
            // The check covers the command through the propeller flag, indices 1 to 18.
            buf[19] = XorCheck(buf, 1, 18);
            // The port is checked only after the frame is built; if it is closed, nothing is
            // logged or sent.
            if (communicator.Com.IsOpen == false)
            {
                MessageBox.Show("device not connected", "ERROR");
                button_pro_tp_set.Enabled = true;
                return;
            }
            logWrite("Parameter save");
            logWrite("acc_level = " + (comboBoxAcc.SelectedIndex + 1).ToString());
            logWrite("dec_level = " + (comboBoxDec.SelectedIndex + 1).ToString());
            logWrite("mode = " + comboBoxMode.SelectedIndex.ToString());
            logWrite("plols = " + numericUpDownPoles.Value.ToString());
            logWrite("thrchanle = " + comboBox_ThrottleChannel.SelectedIndex.ToString());
            logWrite("gear = " + numericUpDown_Gear.Value.ToString());
            logWrite("Serial_Pro_Type = " + comboBox_Serial_Pro_Type.SelectedIndex.ToString());
            logWrite("maxRPM = " + MaxRPM.ToString());
            logWrite("minRPM = " + MinRPM.ToString());
            logWrite("GovPgain = " + numericUpDownGovPGain.Value.ToString());
            logWrite("GovIgain = " + numericUpDownGovIGain.Value.ToString());
            communicator.Com.Write(buf, 0, 20);
            Communicator_OnRawDataSend(buf, 20);
            // This waits up to 3 s on the UI thread, so the window freezes until the device
            // replies; the receive thread sets pram_set_s.
            if (!pram_set_s.WaitOne(3000))
            {
                // BeginInvoke from the UI thread queues the message box until this handler
                // returns.
                BeginInvoke(new Action(() =>
                {
                    var timeDif = DateTime.Now - startdate;
                    MessageBox.Show("Response timeout，write failed! Total time consumption：" + timeDif.TotalSeconds.ToString() + " s", "ERROR");
                    button_pro_tp_set.Enabled = true;
                }));
            }
        }
        /// <summary>
        /// 读取参数按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            // Sends a 5-byte read_pram request and blocks the UI thread for up to 3 s. The reply
            // handler fills the controls and signals pram_read_s, and on timeout the message box
            // is queued with BeginInvoke.
            DateTime startdate = DateTime.Now;
            byte cmdseq = 0;
            byte[] buf = new byte[15];
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.read_pram;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            // The check covers the command, the sequence and the zero length, indices 1 to 3.
            buf[4] = XorCheck(buf, 1, 3);
            if (communicator.Com.IsOpen == false)
            {
                MessageBox.Show("device not connected", "ERROR");
                return;
            }
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
            if (!pram_read_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    var timeDif = DateTime.Now - startdate;
                    MessageBox.Show("Response timeout，read failed! Total time consumption：" + timeDif.TotalSeconds.ToString() + " s");
                    buttonStartUpgrade.Enabled = true;
                }));
            }
        }

        /// <summary>
        /// Sends the same request as the Read button but without waiting. usb_dect uses it after
        /// the version query, and the reply handler fills the form when the device answers.
        /// </summary>
        private void send_read_pram_cmd()
        {
            byte[] buf = new byte[15];
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.read_pram;
            buf[2] = 0;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);
            if (communicator.Com.IsOpen == false)
            {
                MessageBox.Show("device not connected", "ERROR");
                return;
            }
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
        }

        /// <summary>
        /// Requests the boot version; only the first five of the 100 buffer bytes are sent.
        /// </summary>
        private void send_get_IAP_version_cmd()
        {
            byte cmdseq = 0;

            byte[] buf = new byte[100];
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.get_iap_version;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);

            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
        }

        /// <summary>
        /// Asks for the firmware version string that get_fw_version replies parse; usb_dect uses it
        /// only after get_dev_info has gone unanswered.
        /// </summary>
        private void send_get_version_cmd()
        {
            byte cmdseq = 0;

            byte[] buf = new byte[100];
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.get_fw_version;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);

            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
        }

        /// <summary>
        /// Requests device information; the reply sets the version fields, the boot label and the
        /// logged board type and UID.
        /// </summary>
        private void send_get_dev_version_cmd()
        {

            byte cmdseq = 0;

            byte[] buf = new byte[10];

            buf[0] = 0xAA;
            buf[1] = (byte)cmd.get_dev_info;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);

            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
        }

        /// <summary>
        /// Accepts only a drive letter, colon and backslash followed by text free of * ? " &lt;
        /// &gt; | that contains a dot with at least one character after it. Example: C:\fw\app.bin
        /// matches, while C:\fw\app and a relative fw\app.bin do not.
        /// </summary>
        public static bool IsValidFilePath(string path)
        {
            // 使用正则表达式匹配路径
            Regex regex = new Regex(@"^[a-zA-Z]:\\[^*?\""<>|]+\.[^*?\""<>|]+$");
            return regex.IsMatch(path);
        }

        /// <summary>
        /// Runs the firmware download on its own thread, in a fixed order where each step waits for
        /// its acknowledgement. The steps are: upgrade request (3 s), a 3 s pause, boot-mode check
        /// (3 s), file size (8 s), one frame per 240-byte block (2 s each), then the finish frame
        /// (3 s). Any timeout shows an error, re-enables the buttons, closes the file and clears
        /// upgrade_state.
        /// </summary>
        private void downloadThread()
        {
            // Parses the version from the chosen file name for the log only; the gate below passes
            // the path itself to IsUpdateAllowed.
            var pendingVer = FirmwareUpdateService.ParseFirmwareVersion(pathTextBox.Text);
            logWrite("pendingVer" + pendingVer?.ToString() + pathTextBox.Text);
            logWrite("currentVer" + FW_Main_version.ToString() + "." + FW_Sub_version.ToString());

            // Only a device reporting firmware 1.53 is gated; for any other current version the
            // update service is not consulted. The message box here runs on this worker thread.
            if (FW_Main_version == 1 && FW_Sub_version == 53 && !FirmwareUpdateService.IsUpdateAllowed(FW_Main_version, FW_Sub_version, pathTextBox.Text))
            {
                
                upgrade_state = false;
                MessageBox.Show("FW1.53 doesn't support upgrading the current firmware.\r\nPlease downgrade to FW1.20 before upgrading.\r\nFor questions, please contact support@vendor.example.", "Error");
                BeginInvoke(new Action(() =>
                {
                    buttonStartUpgrade.Enabled = true;
                }));
                return;
            }

            // From here on, usb_dect skips its device queries until the download ends.
            upgrade_state = true;
            var startDate = DateTime.Now;

            byte cmdseq = 0;
            // One buffer is reused for every frame; 1500 bytes covers the largest one, the
            // 246-byte packet frame.
            byte[] buf = new byte[1500];

            // The path must be non-empty, match drive-letter\...name.ext and name a file that
            // exists. A UNC or relative path is rejected before the file is opened.
            if ((pathTextBox.Text == string.Empty) || (IsValidFilePath(pathTextBox.Text) == false) || !File.Exists(pathTextBox.Text))
            {
                BeginInvoke(new Action(() =>
                {
                    MessageBox.Show("File path error !", "Error");
                    buttonStartUpgrade.Enabled = true;
                }));
                upgrade_state = false;
                return;
            }

            // The stream is closed on each timeout return after this point and after the last
            // packet.
            FileStream fs = new FileStream(pathTextBox.Text, FileMode.Open, FileAccess.Read);
            FileInfo fileinfo = new FileInfo(pathTextBox.Text);
            logWrite("BIN filepath: " + pathTextBox.Text);
            logWrite("BIN size: " + fileinfo.Length +" Bytes");
            

            // Read, Save, BL Mode and BrowseFile stay disabled until the download ends;
            // buttonStartUpgrade_Click already disabled the Upgrade button.
            BeginInvoke(new Action(() =>
            {
                button1.Enabled = false;
                button_pro_tp_set.Enabled = false;
                button_go_to_bl_mode.Enabled = false;
                buttonBrowseFile.Enabled = false;
            }));



            // cmdseq rises by one per frame across the whole download and wraps from 255 to 0 as a
            // byte.
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.upgrade_req;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
            if (!upgrade_req_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    var timeDif = DateTime.Now - startDate;
                    MessageBox.Show("Response timeout，download failed! Total time consumption：" + timeDif.TotalSeconds.ToString() + " s");
                    buttonStartUpgrade.Enabled = true;
                    button1.Enabled = true;
                    button_pro_tp_set.Enabled = true;
                    button_go_to_bl_mode.Enabled = true;
                    buttonBrowseFile.Enabled = true;
                }));
                fs.Close();
                upgrade_state = false;
                return;
            }

            // Pauses 3 s between the acknowledged request and the boot-mode check.
            Thread.Sleep(3000);
            // If the port is closed at this point no query is sent, but the wait below still runs
            // and times out unless is_in_boot_s was already set.
            if (communicator.Com.IsOpen == true)
            {
                buf[0] = 0xAA;
                buf[1] = (byte)cmd.is_in_boot_mode;
                buf[2] = cmdseq++;
                buf[3] = 0; //data
                buf[4] = XorCheck(buf, 1, 3);
                communicator.Com.Write(buf, 0, 5);
                Communicator_OnRawDataSend(buf, 5);
            }
            if (!is_in_boot_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    var timeDif = DateTime.Now - startDate;
                    MessageBox.Show("Response timeout，download failed! Total time consumption：" + timeDif.TotalSeconds.ToString() + " s");
                    buttonStartUpgrade.Enabled = true;
                    button1.Enabled = true;
                    button_pro_tp_set.Enabled = true;
                    button_go_to_bl_mode.Enabled = true;
                    buttonBrowseFile.Enabled = true;
                }));
                fs.Close();
                upgrade_state = false;
                return;
            }
            // The file size goes as 8 bytes, least significant first. Example: 1000 bytes (0x3E8)
            // gives 0xE8, 0x03 and six zeros. The check covers indices 1 to 11, and 13 bytes are
            // written.
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.file_infomation_trans;
            buf[2] = cmdseq++;
            buf[3] = 8; //data
            for (var i = 0; i < 8; i++)
            {
                buf[4 + i] = (byte)(fileinfo.Length >> (i * 8));
            }
            buf[4 + 8] = XorCheck(buf, 1, 3 + 8);
            communicator.Com.Write(buf, 0, 4 + 8 + 1);
            Communicator_OnRawDataSend(buf, 4 + 8 + 1);

            if (!file_infomation_trans_s.WaitOne(8000))
            {
                BeginInvoke(new Action(() =>
                {
                    var timeDif = DateTime.Now - startDate;
                    MessageBox.Show("Response timeout，download failed! Total time consumption：" + timeDif.TotalSeconds.ToString() + " s");
                    buttonStartUpgrade.Enabled = true;
                    button1.Enabled = true;
                    button_pro_tp_set.Enabled = true;
                    button_go_to_bl_mode.Enabled = true;
                    buttonBrowseFile.Enabled = true;
                }));
                fs.Close();
                upgrade_state = false;
                return;
            }

            // packetNumber is the one-byte packet id; packetNumber_total counts all packets sent,
            // for progress.
            int packetNumber = 0;
            int packetNumber_total = 0;
            int tran_byet_num = 0;
            byte[] file_buf = new byte[240];
            while (true)
            {
                int bytesRead = fs.Read(file_buf, 0, 240);
                if (bytesRead == 0)
                    break; //读取完毕

                // A short final block is padded with 0xFF up to 240 bytes, so every packet frame
                // has the same size.
                if (bytesRead < 240)
                {
                    for (int i = bytesRead; i < (240); i++)
                    {
                        file_buf[i] = 0xFF;
                    }
                }
                // Packet ids run 1 to 255, then 256 wraps to 0, then 1, and so on.
                packetNumber++;
                if (packetNumber > 0xff)
                    packetNumber = packetNumber - 0xff - 1;

                // The payload length of 241 is the id byte plus 240 data bytes. The check at index
                // 245 covers indices 1 to 244, and 246 bytes are written.
                buf[0] = 0xAA;
                buf[1] = (byte)cmd.fw_packet_trans;
                buf[2] = cmdseq++;
                buf[3] = 240 + 1; //data
                buf[4] = (byte)packetNumber;
                for (int i = 0; i < 240; i++)
                {
                    buf[4 + 1 + i] = file_buf[i];
                }
                buf[4 + 240 + 1] = XorCheck(buf, 1, 3 + 240 + 1);
                communicator.Com.Write(buf, 0, 4 + 1 + 240 + 1);
                Communicator_OnRawDataSend(buf, 4 + 1 + 240 + 1);
                // Progress divides by size / 240 + 1 in integer math. Example: a 1000-byte file
                // gives 5, and its five packets reach 100%. A 960-byte file also gives 5 but sends
                // four packets, so the loop ends at 80% and the step after it shows 100%.
                int progress = (int)(100 * (++packetNumber_total) / ((fileinfo.Length / 240) + 1));
                if (progress > 100)
                {
                    progress = 100;
                }

                // Invoke blocks until the UI shows the progress. The byte count is capped at the
                // file size so the padded last packet does not overshoot; for example, 1000 bytes
                // after five packets shows 1000/1000, not 1200.
                Invoke(new Action(() =>
                {
                    label1_process_persent.Text = progress.ToString() + "%";    //  更新ui界面
                    progressBar_iap.Value = progress;
                    tran_byet_num = packetNumber_total * 240;
                    if (tran_byet_num > fileinfo.Length)
                    {
                        tran_byet_num = (int)(fileinfo.Length);
                    }
                    label_file_persent.Text = tran_byet_num.ToString() + "/" + fileinfo.Length.ToString();
                }));

                // The acknowledgement is awaited after the UI update; a reply that arrived earlier
                // stays signaled in the AutoResetEvent and releases this wait at once.
                if (!fw_packet_trans_s.WaitOne(2000))
                {
                    BeginInvoke(new Action(() =>
                    {
                        var timeDif = DateTime.Now - startDate;
                        MessageBox.Show("Response timeout，download failed! Total time consumption：" + timeDif.TotalSeconds.ToString() + " s");
                        buttonStartUpgrade.Enabled = true;
                        button1.Enabled = true;
                        button_pro_tp_set.Enabled = true;
                        button_go_to_bl_mode.Enabled = true;
                        buttonBrowseFile.Enabled = true;
                    }));
                    fs.Close();
                    upgrade_state = false;
                    return;
                }
            }

            // Shows 100% whatever the last computed value was, which covers the case where the
            // loop stopped below 100.
            Invoke(new Action(() =>
            {
                label1_process_persent.Text = "100%";
                progressBar_iap.Value = 100;
                label_file_persent.Text = fileinfo.Length.ToString() + "/" + fileinfo.Length.ToString();

            }));
            fs.Close();

            // The finish frame has no payload; its reply handler shows its own error for a nonzero
            // status.
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.fw_tans_finised;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
            // This MessageBox runs on the worker thread. A timeout here still falls through to
            // re-enable the buttons, and the log says the upgrade was not confirmed.
            bool finished = fw_tans_finised_s.WaitOne(3000);
            if (!finished)
            {
                MessageBox.Show("Timeout", "ERROR");
            }

            Invoke(new Action(() =>
            {
                buttonStartUpgrade.Enabled = true;
                button1.Enabled = true;
                button_pro_tp_set.Enabled = true;
                button_go_to_bl_mode.Enabled = true;
                buttonBrowseFile.Enabled = true;
            }));
            upgrade_state = false;
            logWrite(finished ? "upgrade finished" : "upgrade not confirmed");
        }

        private void buttonBrowseFile_Click(object sender, EventArgs e)
        {
            // The filter offers .bin files first and all files second. Choosing a file only sets
            // the path and shows 0 of its size in bytes.
            OpenFileDialog openFileDialog1 = new OpenFileDialog
            {
                //设置后缀名
                Filter = @"BIN File(*.bin)|*.bin|ALL File|*.*"
            };

            //判断选择完内容后，点击的确实是对话框的确认按钮，而不是取消或其他关闭方式       
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                pathTextBox.Text = openFileDialog1.FileName;
                FileInfo fileinfo = new FileInfo(pathTextBox.Text);
                BeginInvoke(new Action(() =>
                {
                    label_file_persent.Text = "0/" + fileinfo.Length.ToString() + " B";
                }));
            }
        }

        /// <summary>
        /// Refuses to start while the port is closed. Otherwise it resets the progress and version
        /// labels, disables the Upgrade button, and starts downloadThread on a new foreground
        /// thread. That thread keeps the process alive until the download ends.
        /// </summary>
        private void buttonStartUpgrade_Click(object sender, EventArgs e)
        {
            logWrite("start upgrade");
            if (communicator.Com.IsOpen == false)
            {
                MessageBox.Show("Device not connected", "Warning");
                return;
            }
            Thread upThread = new Thread(downloadThread); //创建文件上传线程

            label1_process_persent.Text = "0%";
            label_FW_ver.Text = "Firmware V0.00";
            label1BOOT_Ver.Text = "";

            progressBar_iap.Value = 0;
            buttonStartUpgrade.Enabled = false;
            upThread.Start();
        }

        /// <summary>
        /// Called by the timer. When the port is closed, it asks
        /// SerialCom.get_portname.searchDevicesRegistry for a port name and, if the name contains
        /// "COM", opens it with a fresh SerialPortSetting that has only Port set. Example: "COM12"
        /// opens port 12. Exceptions from opening appear in a message box.
        /// </summary>
        void serial_port_auto_detect()
        {
            // 检查是否已有串口号  
            if (communicator.Com.IsOpen == false)
            {
                BeginInvoke(new Action(() =>
                {
                    label_connected.BackColor = Color.LightGray;
                    label_connected.Text = "Disconnected:";
                }));
                string own_com_port = SerialCom.get_portname.searchDevicesRegistry();
                if (own_com_port.Contains("COM"))
                {
                    SerialPortSetting sps = new SerialPortSetting
                    {
                        Port = int.Parse(Regex.Match(own_com_port, @"\d+").Value)
                    };

                    try
                    {
                        if (communicator.Com.Open(sps))
                        {
                            // 串口已成功打开  
                            BeginInvoke(new Action(() =>
                            {
                                label_connected.BackColor = Color.LightGreen;
                                label_connected.Text = "Connected:" + own_com_port;
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                }
            }
        }

        /// <summary>
        /// Loops forever with 50 ms sleeps and does nothing else.
        /// </summary>
        void serial_port_auto_detect_thred()
        {
            while (true)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Finds the device's COM ports by USB product and vendor id and takes the first. With
        /// none, the port is closed and the state and labels are reset. Otherwise, if not yet
        /// connected, it opens the port and, unless an upgrade is running, probes the device. The
        /// probes can block the caller, usually the UI thread via WndProc, for up to 5 s in all.
        /// </summary>
        void usb_dect()
        {
            cdc_com_port = string.Empty;

            cdc_com_port_list = USBDeviceDetect.GetCOMFromPIDVID(this.USB_PID, this.USB_VID);

            if (cdc_com_port_list.Length > 0)
            {
                foreach (var com_port in cdc_com_port_list)
                {
                    cdc_com_port = com_port;
                    logWrite("Find com port: " + com_port);
                    break;
                }
            }

            // A null result, a single space, or any name without "COM" counts as no device.
            if (cdc_com_port == null || cdc_com_port == " " || !(cdc_com_port.Contains("COM")))
            {
                try
                {
                    communicator.Com.Close();  //close com
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                com_connected_state = false;
                logWrite("Disconnected: ");
                BeginInvoke(new Action(() =>
                {
                    label_connected.BackColor = Color.LightGray;
                    label_connected.Text = "Disconnected:";
                    label_FW_ver.Text = "Firmware V0.00";
                    label1BOOT_Ver.Text = "";
                }));

                return;
            }

            // Takes the first run of digits in the name, so "COM7" gives 7.
            sps.Port = int.Parse(Regex.Match(cdc_com_port, @"\d+").Value);   //提取串口号

            if ((com_connected_state == false) || (communicator.Com.IsOpen == false))  //串口还没有配置，第一次配置
            {
                if (cdc_com_port.Contains("COM"))
                {
                    try
                    {
                        if (communicator.Com.Open(sps))  //配置串口
                        {
                            // Skipped during an upgrade, so these queries neither add frames to
                            // the download nor take the is_in_boot_s signal downloadThread waits
                            // on.
                            if (upgrade_state == false)     //不是升级模式
                            {
                                send_cmd_to_get_is_in_iap();
                                // A successful boot-mode reply within 1 s leads only to a device
                                // information request, without a parameter read. Otherwise device
                                // information is requested with a 2 s wait; if that fails, the
                                // firmware version request is tried, and parameters are read after
                                // whichever one succeeds.
                                if (is_in_boot_s.WaitOne(1000))
                                {
                                    send_get_dev_version_cmd();   //get iap version;
                                }
                                else
                                {
                                    // Reset clears any stale signal before the request, so that only
                                    // a reply to it releases the wait.
                                    get_device_infomation.Reset();
                                    send_get_dev_version_cmd();
                                    logWrite("send get dev version cmd");
                                    if (!get_device_infomation.WaitOne(2000))
                                    {
                                        logWrite("get dev version faild");
                                        get_fw_version_s.Reset();
                                        send_get_version_cmd();
                                        logWrite("send get version cmd");
                                        if (get_fw_version_s.WaitOne(2000))
                                        {
                                            send_read_pram_cmd();
                                            logWrite("send read pram cmd 1");
                                        }
                                    }
                                    else
                                    {
                                        send_read_pram_cmd();
                                        logWrite("send read pram cmd 1");
                                    }
                                }
                            }
                            // The connected state and labels are set whenever the port opened,
                            // whether or not the device answered the probes.
                            com_connected_state = true;
                            BeginInvoke(new Action(() =>
                            {
                                label_connected.BackColor = Color.LightGreen;
                                label_connected.Text = "Connected:" + cdc_com_port;

                                label1_process_persent.Text = "%0";
                                progressBar_iap.Value = 0;
                                label_file_persent.Text = ("0/0") + (" B");
                            }));

                            logWrite("Connected: " + cdc_com_port);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// The base handler runs first. Device arrival and removal notifications then both re-run
        /// usb_dect, which connects or disconnects to match the ports now enumerated.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            const int WM_DEVICECHANGE = 0x219;
            const int DBT_DEVICEARRIVAL = 0x8000;
            const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

            if (m.Msg == WM_DEVICECHANGE)
            {
                if ((int)m.WParam == DBT_DEVICEARRIVAL)
                {
                    usb_dect();
                }
                else if ((int)m.WParam == DBT_DEVICEREMOVECOMPLETE)
                {
                    usb_dect();
                }
            }
        }

        /// <summary>
        /// Marks every key other than a digit or backspace (character 8) as handled, so it never
        /// reaches the box.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            //只允许数字和 backspace 在 KeyPress 事件中输入  
            if (e.KeyChar != 8 && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the presets of the chosen mode. Modes 0 to 3 lock the acceleration and
        /// deceleration lists at fixed indices, By User unlocks them, and only mode 1 enables the
        /// RPM and gain fields. Example: Freestyle sets acceleration index 5 ("6") and deceleration
        /// index 7 ("8").
        /// </summary>
        private void comboBoxMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            byte selectmode;
            if (comboBoxMode.SelectedItem.ToString() == "F3A/IMAC")
            {
                selectmode = 0;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "F3A w/GOV")
            {
                selectmode = 1;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Freestyle")
            {
                selectmode = 2;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Glider")
            {
                selectmode = 3;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "By User")
            {
                selectmode = 4;
            }
            else
            {
                selectmode = 0xff;
            }
            // An unmatched text (0xFF) also locks both lists but leaves their indices unchanged.
            if (selectmode != 4)
            {
                comboBoxAcc.Enabled = false;
                comboBoxDec.Enabled = false;
                if (selectmode == 0)
                {
                    comboBoxAcc.SelectedIndex = 2;
                    comboBoxDec.SelectedIndex = 6;
                }
                else if (selectmode == 1)
                {
                    comboBoxAcc.SelectedIndex = 2;
                    comboBoxDec.SelectedIndex = 6;
                }
                else if (selectmode == 2)
                {
                    comboBoxAcc.SelectedIndex = 5;
                    comboBoxDec.SelectedIndex = 7;
                }
                else if (selectmode == 3)
                {
                    comboBoxAcc.SelectedIndex = 5;
                    comboBoxDec.SelectedIndex = 8;
                }
            }
            else
            {
                comboBoxAcc.Enabled = true;
                comboBoxDec.Enabled = true;
            }

            // When enabled, the governor fields follow the form's own Enabled state instead of
            // being set to true.
            if (selectmode != 1)
            {
                textBoxMaxPropRPM.Enabled = false;
                textBoxMinPropRPM.Enabled = false;
                numericUpDownGovPGain.Enabled = false;
                numericUpDownGovIGain.Enabled = false;
            }
            else
            {
                textBoxMaxPropRPM.Enabled = this.Enabled;
                textBoxMinPropRPM.Enabled = this.Enabled;
                numericUpDownGovPGain.Enabled = this.Enabled;
                numericUpDownGovIGain.Enabled = this.Enabled;
            }
        }

        /// <summary>
        /// Runs after each key in either RPM box and rewrites any value over 65535 in both boxes as
        /// 65535; empty boxes are skipped. MaxLength 5 keeps the text within int range, so 99999
        /// becomes 65535.
        /// </summary>
        private void textBoxMaxPropRPM_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxMaxPropRPM.Text != "")
            {
                var value = Int32.Parse(textBoxMaxPropRPM.Text);
                if ((value > 65535))
                {
                    textBoxMaxPropRPM.Text = (65535).ToString();
                }
            }
            if (textBoxMinPropRPM.Text != "")
            {
                var value = Int32.Parse(textBoxMinPropRPM.Text);
                if ((value > 65535))
                {
                    textBoxMinPropRPM.Text = (65535).ToString();
                }
            }
        }

        /// <summary>
        /// Stores width, height, left, top and font size in each control's Tag as
        /// semicolon-separated text, recursing into containers. setControls then always scales from
        /// these design values rather than from already scaled ones.
        /// </summary>
        private void setTag(Control cons)   //遍历控制各器组建
        {
            foreach (Control con in cons.Controls)
            {
                con.Tag = con.Width + ";" + con.Height + ";" + con.Left + ";" + con.Top + ";" + con.Font.Size;
                if (con.Controls.Count > 0) //递归
                    setTag(con);
            }
        }
        /// <summary>
        ///     /// 根据窗体大小调整控件大小
        /// </summary>
        /// <param name="newx">宽度比例因子</param>
        /// <param name="newy">高度比例因子</param>
        /// <param name="cons"></param>
        private void setControls(float newx, float newy, Control cons)
        {
            // Controls with a null Tag are skipped together with their children, since the
            // recursion sits inside the check.
            foreach (Control con in cons.Controls)
            {
                if (con.Tag != null)
                {
                    var mytag = con.Tag.ToString().Split(new[] {';'});
                    // Size and position scale by the form's width and height ratios, and the font
                    // by the height ratio only. Example: with the form 1.5 times wider, a
                    // 132-pixel-wide button becomes 198 wide.
                    con.Width = Convert.ToInt32(Convert.ToSingle(mytag[0]) * newx); //调整控件大小
                    con.Height = Convert.ToInt32(Convert.ToSingle(mytag[1]) * newy);
                    con.Left = Convert.ToInt32(Convert.ToSingle(mytag[2]) * newx);
                    con.Top = Convert.ToInt32(Convert.ToSingle(mytag[3]) * newy);
                    var currentSize = Convert.ToSingle(mytag[4]) * newy;
                    if (currentSize > 0)
                        con.Font = new Font(con.Font.Name, currentSize, con.Font.Style, con.Font.Unit); //调整字体大小
                                                                                                        //在setControls()中让所有控件重获焦点，再加Control_ResizeEnd方法，及可有效解决keypress失灵问题
                    con.Focus();

                    if (con.Controls.Count > 0)
                        setControls(newx, newy, con);
                }
            }
        }

        /// <summary>
        /// The ratios are the current size over the size captured in the constructor; at design
        /// size both are 1.0 and every control returns to its recorded geometry.
        /// </summary>
        private void ReWinformLayout()
        {
            float newx = this.Width / x; //根据设计界面的宽度和新的宽度求宽的比例因子         
            float newy = this.Height / y; //根据设计界面的高度和新的高度求高的比例因子
            // setControls focuses each control in turn; the control that had the focus gets it back.
            Control focused = this.ActiveControl;
            setControls(newx, newy, this);
            this.ActiveControl = focused;
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            ReWinformLayout();
        }

        /// <summary>
        /// Sends the boot-mode switch request and waits up to 3 s on the UI thread; the reply
        /// handler closes the port and resets the connection state.
        /// </summary>
        private void button_go_to_bl_mode_Click(object sender, EventArgs e)
        {
            byte[] buf = new byte[5];
            byte cmdseq = 0;
            buf[0] = 0xAA;
            buf[1] = (byte)cmd.goto_to_bl_mode;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
            if (!goto_to_bl_mode.WaitOne(3000))
            {
                MessageBox.Show("goto_to_bl_mode Timeout", "ERROR");
            }
        }

        /// <summary>
        /// Probe used by usb_dect; an acknowledgement with status 0 sets is_in_boot_s.
        /// </summary>
        private void send_cmd_to_get_is_in_iap()
        {
            byte[] buf = new byte[5];
            byte cmdseq = 0;

            buf[0] = 0xAA;
            buf[1] = (byte)cmd.is_in_boot_mode;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
        }
        /// <summary>
        /// Boot version request with the same 5-byte layout; the get_iap_version reply carries the
        /// version in Raw[4] and Raw[5].
        /// </summary>
        private void send_cmd_to_get_iap_ver()
        {
            byte[] buf = new byte[5];
            byte cmdseq = 0;



            buf[0] = 0xAA;
            buf[1] = (byte)cmd.get_iap_version;
            buf[2] = cmdseq++;
            buf[3] = 0; //data
            buf[4] = XorCheck(buf, 1, 3);
            communicator.Com.Write(buf, 0, 5);
            Communicator_OnRawDataSend(buf, 5);
        }
    }
}
