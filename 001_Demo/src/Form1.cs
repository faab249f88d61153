/*
 * Main window of a configuration and firmware-upgrade tool for a device that talks a framed binary
 * protocol over a USB serial port, which is found by product and vendor id. Each command is a
 * frame of 0xAA, a command byte, a sequence byte, the payload length, the payload and an XOR
 * checksum over everything after 0xAA, written through the shared communicator. Replies come back
 * through the binary analyzer into ProtocolBinary_OnDataAnalyzed, which sets one AutoResetEvent
 * per command; the method that sent the command waits on that event with a timeout. usb_dect runs
 * on load and on each device-change message: it opens the port and probes bootloader state, device
 * info, version and parameters in that order. Parameter reads fill the controls, saves pack the
 * controls back into one frame, and downloadThread streams a .bin file in 240-byte packets on a
 * worker thread, while log lines from any thread are queued and written to a daily file by one
 * background thread.
 */
using KoboldCom;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;


namespace Demo
{
    public partial class Form1 : Form
    {
        private const int flash_room_max = 43008;
        /// <summary>
        /// Windows device-change message and its wParam codes for a device arriving and a device
        /// being removed; WndProc compares against these three values.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        /// <summary>
        /// Main and sub firmware version from the last device-info reply; the parameter-read
        /// handler uses them to decide how the wire mode byte maps to a list index.
        /// </summary>
        private byte FW_Main_version;
        private byte FW_Sub_version;
        /// <summary>
        /// True while downloadThread runs, from its first line until any exit; usb_dect checks it
        /// so a reconnect during an upgrade opens the port without sending the probe commands.
        /// </summary>
        private bool upgrade_state;
        private string[] cdc_com_port_list;
        /// <summary>
        /// Single serial link shared by every command in this form; its MyProtocols analyzers split
        /// incoming bytes into frames and raise the handlers subscribed in Form1_Load.
        /// </summary>
        private readonly Communicator communicator = new Communicator(new KoboldCom.SerialPort(), new MyProtocols());
        private string xml_path = "paraConfig.xml";
        private XmlDocument xmldoc = new XmlDocument();
        /// <summary>
        /// Each of these events is set by ProtocolBinary_OnDataAnalyzed when the matching reply
        /// arrives and is waited on by the code that sent the command. As AutoResetEvents they
        /// release one wait and then reset, so a reply that comes after a timeout stays signalled
        /// until the next wait or an explicit Reset.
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
        /// <summary>
        /// Date and log path are fixed once for the class, so all lines from one run go to the file
        /// named log/com plus the start day in yyyy-MM-dd form plus .log.
        /// </summary>
        private readonly static string nowDate = System.DateTime.Now.ToString("yyyy-MM-dd");
        private readonly static string logFilePath = "log/com" + nowDate + ".log";
        
        private Mutex mutex = new Mutex();
        /// <summary>
        /// Log lines from any thread; logWrite adds them and logWriteThred is the only reader.
        /// </summary>
        private ConcurrentQueue<string> logMessageQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Port settings reused by usb_dect; only Port is changed, the other fields keep their
        /// defaults.
        /// </summary>
        SerialPortSetting sps = new SerialPortSetting();
        /// <summary>
        /// Product and vendor id passed to GetCOMFromPIDVID to find the device's serial port.
        /// </summary>
        int USB_PID = 0x5740;
        int USB_VID = 0x483;
        /// <summary>
        /// Set after usb_dect opens the port, cleared on unplug, on a device-info reply with length
        /// 0 or 1 and after the bootloader command; usb_dect reopens only when this is false or the
        /// port is closed.
        /// </summary>
        private bool com_connected_state;
        /// <summary>
        /// Outer form size right after InitializeComponent; ReWinformLayout divides the current
        /// size by these to get the scale factors.
        /// </summary>
        private readonly float x;
        private readonly float y;
        /// <summary>
        /// Port name picked by the last usb_dect, the first entry of the detection list.
        /// </summary>
        string cdc_com_port ="";
        public Form1()
        {
            
            // Sizes are captured and each control's layout is stored in its Tag before any resize
            // can run, since setControls always scales from these stored values.
            InitializeComponent();
            x = this.Width;
            y = this.Height;
            setTag(this);
        }
        /// <summary>
        /// Loads paraConfig.xml into xmldoc and reads the text of
        /// paraConfig/tabControl1.SelectedIndex; bad XML or a missing node raises an exception that
        /// is only written to the console.
        /// </summary>
        private void read_cfg()
        {
            try
            {
                xmldoc.Load(xml_path);
                string selectindex = xmldoc.SelectSingleNode("paraConfig").SelectSingleNode("tabControl1.SelectedIndex").InnerText;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Rewrites paraConfig.xml from scratch with an empty tabControl1.SelectedIndex element
        /// under paraConfig and no XML declaration; any write error is shown in a message box.
        /// </summary>
        private void paraConfigure_Save_()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                XmlWriter xmlWriter = XmlWriter.Create("paraConfig.xml", settings);
                xmlWriter.WriteStartElement("paraConfig");
                xmlWriter.WriteStartElement("tabControl1.SelectedIndex");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();
                xmlWriter.Close();
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            Array.Sort(System.IO.Ports.SerialPort.GetPortNames());

            Thread serial_port_auto_detect_thread = new Thread(serial_port_auto_detect_thred);
            serial_port_auto_detect_thread.IsBackground = true;
            // Handlers are attached before usb_dect runs at the end of this method, so the replies
            // to its probe commands reach ProtocolBinary_OnDataAnalyzed.
            communicator.OnRawDataReceived += Communicator_OnRawDataReceived; 


            // If the analyzer set is not a MyProtocols the cast gives null, no reply handler is
            // attached and every wait for a reply times out.
            MyProtocols proto = communicator.Analyzers as MyProtocols;
            if (proto != null)
            {
                proto.ProtocolText.OnDataAnalyzed += ProtocolText_OnDataAnalyzed;
                proto.ProtocolBinary.OnDataAnalyzed += ProtocolBinary_OnDataAnalyzed;
            }

            if (File.Exists(xml_path))
            {
                read_cfg();
            }
            if (!Directory.Exists("firmwareBIN"))
            {
                Directory.CreateDirectory("firmwareBIN");
            }
            // Defaults are level 3 up and level 7 down; setting the mode index next runs
            // comboBoxMode_SelectedIndexChanged, which for F3A/IMAC sets the same two values and
            // locks both lists.
            comboBoxAcc.SelectedIndex = 2;
            comboBoxDec.SelectedIndex = 6;
            comboBoxMode.SelectedIndex = 0;
            comboBox_ThrottleChannel.SelectedIndex = 0;
            // The log thread starts before usb_dect so the connect messages it queues get written.
            Thread logWrite_thred = new Thread(logWriteThred);
            logWrite_thred.IsBackground = true;
            logWrite_thred.Start();
            // Connects at once if the device is already plugged in; later plugs and unplugs arrive
            // through WndProc.
            usb_dect();
        }
        /// <summary>
        /// Runs for the life of the process as a background thread: it prepares the log folder,
        /// keeps the four newest .log files, then polls the queue every 10 ms and appends at most
        /// one message per pass, opening and closing the file each time.
        /// </summary>
        private void logWriteThred()
        {
            if (!Directory.Exists("log"))
            {
                Directory.CreateDirectory("log");
            }
            // Old files are pruned before anything is written, so with six .log files present the
            // two with the oldest write time are deleted.
            DeleteOldLogs("log/", 4);
            string nowdate = Date_now();
            logMessageQueue.Enqueue("\n\n" + nowdate + "GOV APP V1.06 StartUp:");

            while (true)
            {
                if (logMessageQueue.Count > 0)
                {
                    string log = null;
                    logMessageQueue.TryDequeue(out log);
                    // FileShare.ReadWrite lets other readers open the file while a line is being
                    // appended.
                    using (FileStream fs = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (System.IO.StreamWriter file = new System.IO.StreamWriter(fs))
                        {
                            file.WriteLine(log);
                            file.Flush();
                            file.Close();
                            fs.Close();
                        }
                    }
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Puts the timestamp from Date_now in front of the text and only queues it; the file write
        /// happens later on the log thread.
        /// </summary>
        private void logWrite(string text)
        {
            string now_date = Date_now();
            logMessageQueue.Enqueue(now_date + text);
        }
        /// <summary>
        /// Lists top-level files ending in .log in any letter case, newest write time first, and
        /// deletes everything after the first numberToKeep; when numberToKeep is at or above the
        /// count nothing is deleted.
        /// </summary>
        public static void DeleteOldLogs(string logDirectory, int numberToKeep)
        {
            var logFiles = Directory.GetFiles(logDirectory, "*.*", SearchOption.TopDirectoryOnly)
                                    .Where(s => s.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                                    .OrderByDescending(f => File.GetLastWriteTime(f));

            if (logFiles.Count() > numberToKeep)
            {
                foreach (var file in logFiles.Skip(numberToKeep))
                {
                    File.Delete(file);
                }
            }
        }
        /// <summary>
        /// Formats each received byte as two uppercase hex digits and a space, so bytes 0xAA and
        /// 0x01 become "AA 01 "; a null buffer returns before any work.
        /// </summary>
        private void Communicator_OnRawDataReceived(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            if (bytes == null)
            {
                return;
            }
            string date_tine = Date_now();
            foreach (byte b in bytes)
                sb.Append(b.ToString("X2") + " ");
            BeginInvoke(new Action(() =>
            {
            }));
        }
        /// <summary>
        /// Called after each Write with the frame and the count written; only the first length
        /// bytes are formatted because frame buffers are often larger than the frame, such as the
        /// 1500-byte upgrade buffer with a 5-byte request in it.
        /// </summary>
        private void Communicator_OnRawDataSend(byte[] bytes, int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; ++i)
                sb.Append(bytes[i].ToString("X2") + " ");
            string date_tine = Date_now();
            BeginInvoke(new Action(() =>
            {
            }));
        }
        /// <summary>
        /// Dispatch on the command byte of a checked reply. Layout as read here: Raw[1] command,
        /// Raw[3] payload length, payload from Raw[4]. For the four upgrade acknowledgements Raw[4]
        /// is a status and only 0 sets the event, so a nonzero status leaves the sender to time
        /// out.
        /// </summary>
        private void ProtocolBinary_OnDataAnalyzed(ProtocolAnalyzer<DemoDataModel> m)
        {
            if (m.Valid)
            {
                cmd command = (cmd)m.Raw[1];   
                
                switch (command)
                {
                    case cmd.get_fw_version:
                        {
                            // len is the payload length and replies under 8 are logged and
                            // dropped. The version text is len minus 8 bytes starting at Raw[9],
                            // copied only when len is over 10: for len 12 that is Raw[9] to
                            // Raw[12], and for len 9 or 10 the one or two bytes stay zero.
                            int len = m.Raw[3];
                            if (len < 8)
                            {
                               logWrite("get_fw_vision error");
                               return;
                            }
                            get_fw_version_s.Set();
                            byte[] version = new byte[len - 5 - 3];
                            if (len > 10)
                            {
                                for (int i = 0; i < len - 5 - 3; i++)
                                {
                                    version[i] = m.Raw[9 + i];
                                }
                            }  
                            StringBuilder FW_version = new StringBuilder();
                            FW_version.Append("FW Vision:");
                            FW_version.Append(Encoding.ASCII.GetString(version));
                            logWrite("Geted " + FW_version.ToString());
                            // The version text is expected as "main.minor". A part that is
                            // missing or not a number reads as 0.
                            string[] str1 = Encoding.ASCII.GetString(version).Split('.');
                            int.TryParse(str1[0], out int primary_version);
                            int.TryParse(str1.ElementAtOrDefault(1), out int minor_version);
                            BeginInvoke(new Action(() =>
                            {
                                toolStripStatusLabel6.Text = FW_version.ToString();
                            }));
                        }
                        break;
                    case cmd.read_dev_sn:
                        break;
                    case cmd.wrte_dev_sn:
                        break;
                    case cmd.upgrade_req:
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
                    // The transfer-finished reply signals whatever its status byte holds.
                    case cmd.fw_tans_finised:
                        {
                            fw_tans_finised_s.Set();
                        }
                        break;
                    case cmd.read_pram:                        
                        {
                            int acc_level, dec_level, moed, pols, thr_chanle;
                            decimal gear;
                            int MaxPropRPM, MinPropRPM, GovPgain, GovIgain;
                            // A parameter reply shorter than 17 bytes is dropped, and the wait is
                            // left to time out.
                            if (m.Raw.Length < 17)
                            {
                                break;
                            }
                            pram_read_s.Set();
                            acc_level = m.Raw[4];
                            dec_level = m.Raw[5];
                            moed = m.Raw[6];
                            pols = m.Raw[7];

                            thr_chanle = m.Raw[8];
                            // Channel numbers of 16 and up are held at 16 before being used as a
                            // list index.
                            if (thr_chanle >= 16)
                            {
                                thr_chanle = 16;
                            } 
                            // Gear is the low byte plus the high byte shifted 8, divided by 100
                            // and rounded to two places; bytes 0x2C and 0x01 give 300 and so 3.00.
                            float temp = m.Raw[9] + (m.Raw[10] << 8);
                            temp = temp / 100;
                            temp = (float)Math.Round(temp, 2);
                            gear = (decimal)temp;
                            // Both RPM values are 16-bit little-endian, so bytes 0xB8 and 0x0B
                            // give 3000.
                            MaxPropRPM = m.Raw[11] + (m.Raw[12] << 8);
                            MinPropRPM = m.Raw[13] + (m.Raw[14] << 8);
                            GovPgain = m.Raw[15];
                            GovIgain = m.Raw[16];

                            // Control updates run on the UI thread through BeginInvoke; the save
                            // button is re-enabled at the end of this block, which is how an
                            // answered read unlocks saving again.
                            BeginInvoke(new Action(() =>
                            {
                                // For firmware with main version above 0 and sub version 10 or
                                // more, such as 1.10, the wire mode is shifted down by one and
                                // capped at 3. This undoes the save mapping: Freestyle sent as 2
                                // comes back as index 1, By User sent as 4 comes back as index 3,
                                // and F3A/IMAC stays 0. For 1.5 or 2.3 the value is used as the
                                // index directly.
                                if (FW_Main_version > 0 && FW_Sub_version >= 10)
                                {
                                    if (moed > 0)
                                    {
                                        moed--;
                                    }
                                    if (moed > 3)
                                    {
                                        moed = 3;
                                    } 
                                }
                                comboBoxMode.SelectedIndex = moed;
                                // Acc and dec levels are 1 to 9 on the wire and 0 to 8 as list
                                // indexes. They are set after the mode, whose change handler sets
                                // its own presets.
                                comboBoxAcc.SelectedIndex = acc_level - 1;
                                comboBoxDec.SelectedIndex = dec_level - 1;
                                numericUpDownPoles.Value = pols;
                                comboBox_ThrottleChannel.SelectedIndex = thr_chanle;
                                numericUpDown_Gear.Value = gear;
                                textBoxMaxPropRPM.Text = MaxPropRPM.ToString();
                                textBoxMinPropRPM.Text = MinPropRPM.ToString();
                                numericUpDownGovPGain.Value = GovPgain;
                                numericUpDownGovIGain.Value = GovIgain;
                                button_pro_tp_set.Enabled = true;
                            }));
                            logWrite("Parameter reading");
                            logWrite("acc_level = " + acc_level.ToString());
                            logWrite("dec_level = " + dec_level.ToString());
                            logWrite("mode = " + moed.ToString() );
                            logWrite("plols = " + pols.ToString());
                            logWrite("thrchanle = " + thr_chanle.ToString());
                            logWrite("gear = "+gear.ToString());
                            logWrite("maxRPM = " + MaxPropRPM);
                            logWrite("minRPM = " + MinPropRPM);
                            logWrite("GovPgain = " +GovPgain.ToString());
                            logWrite("GovIgain = " + GovIgain.ToString());
                        }
                        break;
                    case cmd.write_pram:
                        // Any write_pram reply ends the save wait; no status byte is checked for
                        // it.
                        pram_set_s.Set();
                        break;
                    case cmd.get_dev_info:
                        {
                            // A device-info payload length of 0 or 1 means no usable device: the
                            // form shows disconnected and the event is not set, so usb_dect's 500
                            // ms wait fails and it falls back to the version query.
                            if ((m.Raw[3] == 0)||(m.Raw[3] == 1))
                            {
                                com_connected_state = false;
                                BeginInvoke(new Action(() =>
                                {
                                    toolStripStatusLabel4.BackColor = Color.LightGray;
                                    toolStripStatusLabel4.Text = "Disconnected";
                                    toolStripStatusLabel6.Text = "FW Vision:V0.00";
                                    button_go_to_bl_mode.Enabled = false;                               
                                }));
                                return;
                            }
                            get_device_infomation.Set();
                            // Payload bytes are main version, sub version, device type and
                            // hardware version, in that order.
                            FW_Main_version = m.Raw[4];
                            FW_Sub_version = m.Raw[5];
                            byte FW_DEV_Type = m.Raw[6];
                            byte FW_HD_Version = m.Raw[7];

                            BeginInvoke(new Action(() =>
                            {
                                toolStripStatusLabel6.Text = "FW Vision: "+ FW_Main_version.ToString() + "." + FW_Sub_version.ToString();
                                // The upgrade button turns green only for main version 1 or below
                                // together with sub version below 3, such as 1.2 or 0.1; 1.3 and
                                // 2.0 stay grey.
                                if (FW_Main_version <= 1 && FW_Sub_version < 3)
                                {
                                    buttonStartUpgrade.BackColor = Color.LightGreen;
                                }
                                else
                                {
                                    buttonStartUpgrade.BackColor = Color.LightGray;
                                }
                                    button_go_to_bl_mode.Enabled = true;
                            }));
                            logWrite("Devices information:");
                            logWrite("FW_vision: " + FW_Main_version.ToString()+"."+ FW_Sub_version.ToString());
                            logWrite("DEV_Type: " + FW_DEV_Type.ToString());
                            logWrite("HD_vision: " + FW_HD_Version.ToString());
                        }
                        break;
                    case cmd.goto_to_bl_mode:
                        // Once the bootloader command is answered, this side closes the port and
                        // marks the form disconnected; the next device-change message lets
                        // usb_dect reopen.
                        goto_to_bl_mode.Set();
                        try
                        {
                            communicator.Com.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        com_connected_state = false;
                        BeginInvoke(new Action(() =>
                        {
                            toolStripStatusLabel4.BackColor = Color.LightGray;
                            toolStripStatusLabel4.Text = "Disconnected";
                            toolStripStatusLabel6.Text = "FW Vision:V0.00";
                            button_go_to_bl_mode.Enabled = false;
                        }));
                        logWrite("goto_to_bl_mode, port closed");
                        break;
                    case cmd.UN_DO:
                        {
                            // Raw[4] names the rejected command. A rejected save releases the save
                            // wait so no timeout box follows, and an error box is shown instead.
                            if (m.Raw[4] == (byte)cmd.write_pram)
                            {
                                pram_set_s.Set();
                                MessageBox.Show("Parameter error or Throttle Mode error, please recheck", "ERROR");
                            }
                        }
                        break;
                }
            }

         }

        private void ProtocolText_OnDataAnalyzed(ProtocolAnalyzer<int> m)
        {
        }
        /// <summary>
        /// Timestamp prefix for log lines: year-month-day, then hours, minutes, seconds and
        /// milliseconds joined by colons, with a trailing space so the logged text follows
        /// directly.
        /// </summary>
        private string Date_now()
        {
            DateTime nowTime = DateTime.Now;
            return String.Format("{0:yyyy-MM-dd HH:mm:ss:fff} ", nowTime);
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // With the designer interval of 300 ms, each tick retries opening the port while it is
            // closed.
            serial_port_auto_detect();
        }
       
        #region helper functions
        /// <summary>
        /// XOR of len bytes from buf[index]; frames pass index 1 so the 0xAA header is left out,
        /// and the result goes in the byte after the payload. Bytes 0x01, 0x02 and 0x00 give 0x03.
        /// </summary>
        public static byte XorCheck(byte[] buf, int index, int len)
        {
            byte checksum = 0x00;
            for (int i = index; i < index + len; ++i)
                checksum ^= buf[i];
            return checksum;
        }
        private void comboBaudrate_SelectedValueChanged(object sender, EventArgs e)
        {
            // These three handlers each rewrite the config file through paraConfigure_Save_.
            paraConfigure_Save_();
        }
        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            paraConfigure_Save_();
        }
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            paraConfigure_Save_();
        }
      
        private void button_pro_tp_set_Click(object sender, EventArgs e)
        {
            // The button is re-enabled on every early return and on timeout; after an answered
            // save it stays disabled until the next parameter-read reply.
            button_pro_tp_set.Enabled = false;
            DateTime startTime = DateTime.Now;
            // packet_number is local to each command method, so every single-frame command goes
            // out with sequence 0.
            byte packet_number = 0;
            byte moed;
            // The mode byte comes from the selected item's text, not its index; text that matches
            // none of the names sends 0xff.
            if (comboBoxMode.SelectedItem.ToString() == "F3A/IMAC")
            {
                moed = (byte)ThrottleMode.F3A_imac;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "F3A w/GOV")
            {
                moed = (byte)ThrottleMode.F3A_x_GOV;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Freestyle")
            {
                moed = (byte)ThrottleMode.FREESTYLE;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Glider")
            {
                moed = (byte)ThrottleMode.GILDER;
            }
            else
            if (comboBoxMode.SelectedItem.ToString() == "By User")
            {
                moed = (byte)ThrottleMode.BY_USER;
            }
            else
            {
                moed = 0xff;
            }
            // The frame is 18 bytes: header, command, sequence, payload length 13, payload in
            // bytes 4 to 16, and the XOR of bytes 1 to 16 in byte 17.
            byte[] data = new byte[50];
            data[0] = 0xAA;
            data[1] = (byte)cmd.write_pram;
            data[2] = packet_number++;
            data[3] = 13;
            // List indexes 0 to 8 go out as levels 1 to 9.
            data[4] = (byte)(comboBoxAcc.SelectedIndex + 1);
            data[5] = (byte)(comboBoxDec.SelectedIndex + 1);
            data[6] = moed;
            data[7] = (byte)(numericUpDownPoles.Value);
            data[8] = (byte)comboBox_ThrottleChannel.SelectedIndex;
            // Gear in hundredths, little-endian: 2.35 becomes 235, bytes 0xEB and 0x00; the
            // control's maximum of 10 gives 1000, well inside 16 bits.
            int gear_temp = (int)(numericUpDown_Gear.Value * 100);
            data[9] = (byte)(gear_temp & 0xFF);
            data[10] = (byte)((gear_temp >> 8) & 0xFF);

            // The text boxes accept only digits and backspace, and allow at most 5 characters. So
            // the largest value is 99999, which is held at 0xFFFF to fit the 16-bit field. An
            // empty box does not parse and counts as a parameter error.
            bool rpmParsed = int.TryParse(textBoxMaxPropRPM.Text, out int maxRPM);
            if (maxRPM >= 0xFFFF)
            {
                maxRPM = 0xFFFF;
            }           
            data[11] = (byte)(maxRPM & 0xFF);
            data[12] = (byte)((maxRPM>>8)&0xFF);

            rpmParsed &= int.TryParse(textBoxMinPropRPM.Text, out int minRPM);
            if (minRPM >= 0xFFFF)
            {
                minRPM = 0xFFFF;
            }
            // Max must be above min after clamping: 3000 and 800 pass, 800 and 800 fail.
            if(!rpmParsed || (maxRPM-minRPM) <= 0)
            {
                MessageBox.Show("Parameter error, please recheck", "ERROR");
                button_pro_tp_set.Enabled = true;
                return;
            }
            data[13] = (byte)(minRPM & 0xFF);
            data[14] = (byte)((minRPM >> 8) & 0xFF);


            // Both gain controls limit input to 0 to 255, so the byte casts keep the whole value.
            data[15] = (byte)numericUpDownGovPGain.Value;
            data[16] = (byte)numericUpDownGovIGain.Value;

            data[17] = XorCheck(data, 1, 16);
            // The connection check comes after packing and validation, so a bad value is reported
            // before a missing device.
            if (communicator.Com.IsOpen==false)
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
            logWrite("maxRPM = " + maxRPM);
            logWrite("minRPM = " + minRPM);
            logWrite("GovPgain = " + numericUpDownGovPGain.Value.ToString());
            logWrite("GovIgain = " + numericUpDownGovIGain.Value.ToString());
            // The wait below runs on the UI thread and holds it for up to 3000 ms, until the reply
            // handler sets pram_set_s.
            communicator.Com.Write(data, 0, 18);
            Communicator_OnRawDataSend(data, 18);
            if (!pram_set_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    TimeSpan consumedTime = DateTime.Now - startTime;
                    MessageBox.Show("Response timeout，write failed! Total time consumption：" + consumedTime.TotalSeconds + " s", "ERROR");
                    button_pro_tp_set.Enabled = true;
                }));
                return;
            }
        }

        /// <summary>
        /// Sends the 5-byte read_pram request and waits up to 3000 ms; the reply handler fills the
        /// controls, so this method only has to report a timeout.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {            
            DateTime startTime = DateTime.Now;
            byte packet_number = 0;
            byte[] data = new byte[15];
            data[0] = 0xAA;
            data[1] = (byte)cmd.read_pram;
            data[2] = packet_number++;
            data[3] = 0;
           
            data[4] = XorCheck(data, 1, 3);
            if (communicator.Com.IsOpen == false)
            {
                MessageBox.Show("device not connected", "ERROR");
                return;
            }
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);
            if (!pram_read_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    TimeSpan consumedTime = DateTime.Now - startTime;
                    MessageBox.Show("Response timeout，read failed! Total time consumption：" + consumedTime.TotalSeconds + " s");                  
                    buttonStartUpgrade.Enabled = true;
                }));
                return;
            }
        }
        /// <summary>
        /// Same read request as button1_Click but without waiting; usb_dect sends it after the
        /// device answers a probe, and the controls are filled when the reply arrives.
        /// </summary>
        private void send_read_pram_cmd()
        {            
            byte[] data = new byte[15];
            data[0] = 0xAA;
            data[1] = (byte)cmd.read_pram;
            data[2] = 0x00;
            data[3] = 0;

            data[4] = XorCheck(data, 1, 3);
            if (communicator.Com.IsOpen == false)
            {
                MessageBox.Show("device not connected", "ERROR");
                return;
            }
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);            
        }       
        /// <summary>
        /// Sends the get_fw_version request. It has no open check; usb_dect calls it only after
        /// Open succeeded.
        /// </summary>
        private void send_get_version_cmd()
        {
            byte packet_number = 0;
            byte[] data = new byte[100];
            data[0] = 0xAA;
            data[1] = (byte)cmd.get_fw_version;
            data[2] = packet_number++;
            data[3] = 0;
            data[4] = XorCheck(data, 1, 3);            
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);            
        }
        /// <summary>
        /// Sends the get_dev_info request, whose reply sets the firmware version fields and
        /// releases usb_dect's wait.
        /// </summary>
        private void send_get_dev_version_cmd()
        {          
            byte packet_number = 0;
            byte[] data = new byte[10];
            data[0] = 0xAA;
            data[1] = (byte)cmd.get_dev_info;
            data[2] = packet_number++;
            data[3] = 0;
            data[4] = XorCheck(data, 1, 3);          
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);
        }       
        public static bool IsValidFilePath(string path)
        {
            // Needs a drive letter, a colon and a backslash, then at least one character other
            // than * ? " < > |, a dot and an extension: C:\fw\app.bin matches, while C:\fw\app and
            // paths starting with two backslashes do not.
            Regex regex = new Regex(@"^[a-zA-Z]:\\[^*?""<>|]+\.[^*?""<>|]+$");
            return regex.IsMatch(path);
        }
        /// <summary>
        /// Runs on its own thread. Each step waits for its acknowledgement: upgrade request, a 3 s
        /// pause, boot-mode query, file length, the file in 240-byte packets, then the finish
        /// command. Sequence bytes count up across the whole run from 0 and wrap as a byte. Each
        /// failed wait shows the elapsed time, re-enables the five buttons, closes the file and
        /// clears upgrade_state.
        /// </summary>
        private void downloadThread()
        {
            upgrade_state = true;
            DateTime startTime = DateTime.Now;
            byte packet_number = 0;
            byte[] data = new byte[1500];
           
            // The path must start with a drive letter, end in a file name with an extension and
            // name a file that exists. Other paths stop the upgrade before any frame is sent.
            if (pathTextBox.Text == string.Empty||(IsValidFilePath(pathTextBox.Text) == false) || !File.Exists(pathTextBox.Text))
            {
                BeginInvoke(new Action(() =>
                {
                    MessageBox.Show("File path error !", "Error");
                    buttonStartUpgrade.Enabled = true;
                }));
                upgrade_state = false;
                return;
            }
            FileStream fs = new FileStream(pathTextBox.Text, FileMode.Open, FileAccess.Read);
            FileInfo fileinfo = new FileInfo(pathTextBox.Text);
            logWrite("BIN filepath: " + pathTextBox.Text);
            logWrite("BIN size: " + fileinfo.Length.ToString() + " Bytes");
            long fw_room = fileinfo.Length;
            // Read, save, boot-mode and browse stay disabled until the transfer ends or fails.
            BeginInvoke(new Action(() =>
            {
                button1.Enabled = false;
                button_pro_tp_set.Enabled = false;
                button_go_to_bl_mode.Enabled = false;
                buttonBrowseFile.Enabled = false;
            }));

            data[0] = 0xAA;
            data[1] = (byte)cmd.upgrade_req;
            data[2] = packet_number++;
            data[3] = 0;
            
            data[4] = XorCheck(data, 1, 3);
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);
            if (!upgrade_req_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    TimeSpan consumedTime = DateTime.Now - startTime;
                    MessageBox.Show("Response timeout，download failed! Total time consumption：" + consumedTime.TotalSeconds + " s");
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
            // The boot-mode query goes out 3 s after the request was acknowledged; if the port has
            // closed by then nothing is sent and the 3000 ms wait below fails.
            Thread.Sleep(3000);
            if (communicator.Com.IsOpen)
            {
                data[0] = 0xAA;
                data[1] = (byte)cmd.is_in_boot_mode;
                data[2] = packet_number++;
                data[3] = 0;
                data[4] = XorCheck(data, 1, 3);
                communicator.Com.Write(data, 0, 5);
                Communicator_OnRawDataSend(data, 5);
            }           
            if (!is_in_boot_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    TimeSpan consumedTime = DateTime.Now - startTime;
                    MessageBox.Show("Response timeout，download failed! Total time consumption：" + consumedTime.TotalSeconds + " s");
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
            data[0] = 0xAA;
            data[1] = (byte)cmd.file_infomation_trans;
            data[2] = packet_number++;
            // File length as 8 little-endian bytes, so a 43008-byte file sends 00 A8 00 00 00 00
            // 00 00.
            data[3] = 8;
            for (int i = 0; i < 8; i++)
            {
                data[4 + i] = (byte)(fileinfo.Length >> (i * 8));
            }
            data[12] = XorCheck(data, 1, 11);
            communicator.Com.Write(data, 0, 13);
            Communicator_OnRawDataSend(data, 13);
            if (!file_infomation_trans_s.WaitOne(3000))
            {
                BeginInvoke(new Action(() =>
                {
                    TimeSpan consumedTime = DateTime.Now - startTime;
                    MessageBox.Show("Response timeout，download failed! Total time consumption：" + consumedTime.TotalSeconds + " s");                    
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
            int packetNumber_total = 0;
            int packetNumber = 0;
            byte[] packet_data = new byte[240];
            int iRtn = 0;          
            do
            {
                iRtn = fs.Read(packet_data, 0, 240);                
                if (iRtn == 0)
                {
                    break;
                }
                // A short last read is padded with zeros to a full 240-byte packet, so the device
                // always gets 240 data bytes.
                for (int i1 = iRtn; i1 < 240; i1++)
                {
                    packet_data[i1] = 0;
                }
                // packetNumber is the 1-based packet index sent in byte 4; it wraps to 0 after
                // 255, so packets run 1 to 255, then 0, 1 and so on.
                packetNumber++;
                if (packetNumber > 255)
                {
                    packetNumber -= 256;
                }
                data[0] = 0xAA;
                data[1] = (byte)cmd.fw_packet_trans;
                data[2] = packet_number++;
                // Payload length 241 is the packet index plus 240 data bytes; the XOR covers bytes
                // 1 to 244 and the frame is 246 bytes long.
                data[3] = 241;
                data[4] = (byte)packetNumber;
                for (int i = 0; i < 240; ++i)
                {
                    data[5 + i] = packet_data[i];
                }
                data[245] = XorCheck(data, 1, 244);
                communicator.Com.Write(data, 0, 246);
                Communicator_OnRawDataSend(data, 246);
                // Progress divides by the file length over 240 plus one. A 1000-byte file gives 5
                // and steps 20, 40, 60, 80, 100; a 960-byte file sends 4 packets and stops at 80
                // until the 100% update after the loop.
                int progress = (int)(100 * ++packetNumber_total / (fw_room / 240 + 1));
                if (progress > 100)
                {
                    progress = 100;
                }
                BeginInvoke(new Action(() =>
                {
                    toolStripStatusLabel2.Text = progress.ToString() + "%";
                    toolStripProgressBar1.Value = progress;
                    // The total shown is the length rounded up to a multiple of 240: 1000 shows
                    // 1200, 960 shows 960.
                    toolStripStatusLabel5.Text = (packetNumber_total * 240).ToString() + "/" + (fileinfo.Length + (240 - fileinfo.Length % 240) % 240).ToString();
                }));
                // Each packet waits up to 2000 ms, and the next packet is read only after this one
                // is acknowledged.
                if (!fw_packet_trans_s.WaitOne(2000))
                {
                    BeginInvoke(new Action(() =>
                    {
                        TimeSpan consumedTime = DateTime.Now - startTime;
                        MessageBox.Show("Response timeout，download failed! Total time consumption：" + consumedTime.TotalSeconds + " s");                      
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
            } while (iRtn == 240);
            BeginInvoke(new Action(() =>
            {
                toolStripStatusLabel2.Text = 100.ToString() + "%";
                toolStripProgressBar1.Value = 100;
                toolStripStatusLabel5.Text = (fileinfo.Length + (240 - fileinfo.Length % 240) % 240).ToString() + "/" + (fileinfo.Length + (240 - fileinfo.Length % 240) % 240).ToString();
            }));
            fs.Close();
            data[0] = 0xAA;
            data[1] = (byte)cmd.fw_tans_finised;
            data[2] = packet_number++;
            data[3] = 0;
            data[4] = XorCheck(data, 1, 3);
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);
            // The finish reply sets this event whatever its status; a timeout shows a box from
            // this worker thread, but the buttons are still re-enabled and the outcome logged.
            bool finished = fw_tans_finised_s.WaitOne(3000);
            if (!finished)
            {
                MessageBox.Show("Timeout", "ERROR");
            }
            BeginInvoke(new Action(() =>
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
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "BIN File(*.bin)|*.bin|ALL File|*.*";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                pathTextBox.Text = openFileDialog.FileName;
                FileInfo fileinfo = new FileInfo(pathTextBox.Text);
                // The size shown after browsing is the raw file length; during the upgrade the
                // padded length is shown instead.
                toolStripStatusLabel5.Text = "0/" + fileinfo.Length.ToString() + " B";
            }
        }
        private void buttonStartUpgrade_Click(object sender, EventArgs e)
        {
            logWrite("start upgrade");
            // The download starts only when the port is open; the upgrade button is disabled here
            // and downloadThread re-enables it on each exit.
            if (communicator.Com.IsOpen == true)
            {
                Thread downloadprogram = new Thread(downloadThread);
                toolStripStatusLabel2.Text = "0%";
                toolStripStatusLabel6.Text = "FW Vision:V0.00";
                toolStripProgressBar1.Value = 0;
                buttonStartUpgrade.Enabled = false;               
                downloadprogram.Start();
            }
            else 
            {
                MessageBox.Show("Device not connected", "Warning");
            }
        }
        /// <summary>
        /// Opens the port when it is closed, using a name from the registry search. A fresh
        /// SerialPortSetting is used, so only Port differs from the defaults, and unlike usb_dect
        /// no probe commands are sent.
        /// </summary>
        private void serial_port_auto_detect()
        {
            if (communicator.Com.IsOpen == false)
            {
                BeginInvoke(new Action(() =>
                {
                    toolStripStatusLabel4.BackColor = Color.LightGray;
                    toolStripStatusLabel4.Text = "Disconnected:";
                }));
                string cdc_com_port = SerialCom.get_portname.searchDevicesRegistry();
                if (cdc_com_port.Contains("COM"))
                {
                    SerialPortSetting spsp = new SerialPortSetting();                    
                    // The port number is the first run of digits in the name, so COM7 gives 7 and
                    // a name like "USB Serial (COM12)" gives 12.
                    spsp.Port = (int.Parse(Regex.Match(cdc_com_port, @"\d+").Value));
                    try
                    {
                        if (communicator.Com.Open(spsp))
                        {                            
                            BeginInvoke(new Action(() =>
                            {                               
                                toolStripStatusLabel4.BackColor = Color.LightGreen;
                                toolStripStatusLabel4.Text = "Connected:" + cdc_com_port;
                                
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            return;
        }          
        private void serial_port_auto_detect_thred()
        { 
            // The loop only sleeps 50 ms at a time and never exits.
            while (true) {
                Thread.Sleep(50);
            }
        }
        
        /// <summary>
        /// Finds the device's port by product and vendor id, then either tears the connection down
        /// or opens and probes it; it runs on the UI thread from Form1_Load and from WndProc on
        /// every arrival and removal.
        /// </summary>
        private void usb_dect()
        {
            cdc_com_port = "";
            cdc_com_port_list = DSxbus.USBDeviceDetect.GetCOMFromPIDVID(USB_PID, USB_VID);
            // Only the first port is used when several match.
            if (cdc_com_port_list.Length != 0)
            {
                foreach (string s in cdc_com_port_list)
                {
                    cdc_com_port = s;
                    break;
                }
            }
            // With no usable name the device counts as gone: the port is closed, the state cleared
            // and the status bar reset.
            if ((cdc_com_port == null) || (cdc_com_port == " ") || !(cdc_com_port.Contains("COM")))
            {
                try
                {
                    communicator.Com.Close(); 
                    

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }               
                com_connected_state = false; 
                logWrite("Disconnected: ");
                BeginInvoke(new Action(() =>
                {
                    toolStripStatusLabel4.BackColor = Color.LightGray;
                    toolStripStatusLabel4.Text = "Disconnected";
                    toolStripStatusLabel6.Text = "FW Vision:V0.00";
                }));
                return;
            }          
            sps.Port = (int.Parse(Regex.Match(cdc_com_port, @"\d+").Value));
            
            // Nothing is reopened while the form is marked connected and the port is open, so a
            // device-change message for some other device leaves the link alone.
            if ((com_connected_state == false)||(communicator.Com.IsOpen==false))
            {
                if (cdc_com_port.Contains("COM"))
                {
                    try
                    {
                        if (communicator.Com.Open(sps))
                        {
                            // Probe order: a bootloader reply within 500 ms ends probing;
                            // otherwise device info is requested, and if that also fails within
                            // 500 ms the version query is tried, for up to 1500 ms of waiting.
                            // Parameters are read after either the device-info or the version
                            // reply, and the Reset calls drop replies left over from earlier
                            // waits.
                            if (!upgrade_state)
                            {
                                send_cmd_to_get_is_in_iap();
                                if (!is_in_boot_s.WaitOne(500))
                                {
                                    get_device_infomation.Reset();
                                    send_get_dev_version_cmd();
                                    if (!get_device_infomation.WaitOne(500))
                                    {
                                        get_fw_version_s.Reset();
                                        send_get_version_cmd();
                                        if (get_fw_version_s.WaitOne(500))
                                        {
                                            send_read_pram_cmd();
                                        }                                      
                                    }
                                    else
                                    {
                                        send_read_pram_cmd();
                                    }                                    
                                }
                            }
                            // The link counts as connected once Open succeeds, whatever the probes
                            // returned.
                            com_connected_state = true;
                            BeginInvoke(new Action(() =>
                            {
                                toolStripStatusLabel4.BackColor = Color.LightGreen;
                                toolStripStatusLabel4.Text = "Connected: " + cdc_com_port;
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
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Base processing runs first; arrival and removal both rescan, since usb_dect decides
            // from the current port list whether to connect or disconnect.
            base.WndProc(ref m);
            //判断是否是设备改变的消息
            if (m.Msg == WM_DEVICECHANGE)
            {
                if ((int)m.WParam == DBT_DEVICEARRIVAL)//插入
                {
                    usb_dect();
                }
                else if ((int)m.WParam == DBT_DEVICEREMOVECOMPLETE)//拔出
                {
                    usb_dect();
                }
            }
        }      
        /// <summary>
        /// Used by both RPM boxes: backspace (char 8) and characters that char.IsDigit accepts get
        /// through, and any other key is marked handled and dropped.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(e.KeyChar == (char)8))//这是允许输入退格键
            {
                if (!char.IsDigit(e.KeyChar))//这是允许输入0-9数字
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// For fixed modes this sets acc and dec presets and locks both lists: F3A/IMAC level 3 up
        /// and 7 down, Freestyle 6 and 5, Glider 6 and 9. By User sets 3 and 3 and unlocks them.
        /// Any mode other than F3A_x_GOV disables the governor RPM and gain inputs.
        /// </summary>
        private void comboBoxMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            byte moed;
            if (comboBoxMode.SelectedItem.ToString() == "F3A/IMAC")
            {
                moed = (byte)ThrottleMode.F3A_imac;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "F3A w/GOV")
            {
                moed = (byte)ThrottleMode.F3A_x_GOV;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Freestyle")
            {
                moed = (byte)ThrottleMode.FREESTYLE;
            }
            else if (comboBoxMode.SelectedItem.ToString() == "Glider")
            {
                moed = (byte)ThrottleMode.GILDER;
            }
            else
            if (comboBoxMode.SelectedItem.ToString() == "By User")
            {
                moed = (byte)ThrottleMode.BY_USER;
            }
            else
            {
                moed = 0xff;
            }
            if (moed != (int)ThrottleMode.BY_USER)
            {
                comboBoxAcc.Enabled = false;
                comboBoxDec.Enabled = false;
                if (moed == (int)ThrottleMode.F3A_imac)
                {
                    comboBoxAcc.SelectedIndex = 2;
                    comboBoxDec.SelectedIndex = 6;
                }
                else if (moed == (int)ThrottleMode.F3A_x_GOV)
                {
                    comboBoxAcc.SelectedIndex = 2;
                    comboBoxDec.SelectedIndex = 6;
                }
                else if (moed == (int)ThrottleMode.FREESTYLE)
                {
                    comboBoxAcc.SelectedIndex = 5;
                    comboBoxDec.SelectedIndex = 4;
                }
                else if (moed == (int)ThrottleMode.GILDER)
                {
                    comboBoxAcc.SelectedIndex = 5;
                    comboBoxDec.SelectedIndex = 8;
                }
            }
            else
            {
                comboBoxAcc.SelectedIndex = 2;
                comboBoxDec.SelectedIndex = 2;
                comboBoxAcc.Enabled = true;
                comboBoxDec.Enabled = true;
            }
            if (moed != (int)ThrottleMode.F3A_x_GOV)
            {

                textBoxMaxPropRPM.Enabled = false;
                textBoxMinPropRPM.Enabled = false;
                numericUpDownGovPGain.Enabled = false;
                numericUpDownGovIGain.Enabled = false;

            }



        }
        /// <summary>
        /// Runs on key release in either RPM box and replaces a value above 65535 with 65535, so
        /// typing 99999 within the 5-character limit becomes 65535; empty boxes are skipped.
        /// </summary>
        private void textBoxMaxPropRPM_KeyUp(object sender, KeyEventArgs e)
        {
            if(textBoxMaxPropRPM.Text != "")
            {
                if (int.Parse(textBoxMaxPropRPM.Text) > 0xFFFF)
                {
                    textBoxMaxPropRPM.Text = 0xFFFF.ToString();
                }
            }  
            if (textBoxMinPropRPM.Text != "")
            {
                if (int.Parse(textBoxMinPropRPM.Text) > 0xFFFF)
                {
                    textBoxMinPropRPM.Text = 0xFFFF.ToString();
                }
            }      
        }
        #endregion

        //窗体自适应
        private void setTag(Control cons)
        {
            // Stores width;height;left;top;font size in each control's Tag and recurses into
            // containers, so a button 132 by 40 at 803,358 with an 18-point font stores
            // "132;40;803;358;18".
            foreach (Control con in cons.Controls)
            {
                con.Tag = con.Width + ";" + con.Height + ";" + con.Left + ";" + con.Top + ";" + con.Font.Size;
                if (con.Controls.Count > 0)
                {
                    setTag(con);
                }
            }
        }

        /// <summary>
        /// Resizes and moves each tagged control by the ratios and scales its font by newy alone; a
        /// control with no Tag is skipped together with its children. Doubling the width at
        /// unchanged height moves a control at Left 803 to 1606 and keeps its font size.
        /// </summary>
        private void setControls(float newx, float newy, Control cons)
        {
            foreach (Control con in cons.Controls)
            {
                if (con.Tag != null)
                {
                    string[] mytag = con.Tag.ToString().Split(new char[] { ';' });

                    con.Width = Convert.ToInt32(Convert.ToSingle(mytag[0]) * newx);

                    con.Height = Convert.ToInt32(Convert.ToSingle(mytag[1]) * newy);

                    con.Left = Convert.ToInt32(Convert.ToSingle(mytag[2]) * newx);

                    con.Top = Convert.ToInt32(Convert.ToSingle(mytag[3]) * newy);

                    Single currentSize = Convert.ToSingle(mytag[4]) * newy;

                    if (currentSize > 0)
                    {
                        con.Font = new Font(con.Font.Name, currentSize, con.Font.Style, con.Font.Unit);
                    }

                    con.Focus();

                    if (con.Controls.Count > 0)
                    {
                        setControls(newx, newy, con);
                    }
                }
            }
        }
        /// <summary>
        /// 窗体大小变化执行
        /// </summary>
        private void ReWinformLayout()
        {
            // x and y hold the outer size from construction, so both ratios are 1 at the starting
            // size.
            float newx = (this.Width) / x;
            float newy = (this.Height) / y;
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
        /// Sends the bootloader command and waits up to 3000 ms on the UI thread; the reply handler
        /// closes the port and marks the link disconnected.
        /// </summary>
        private void button_go_to_bl_mode_Click(object sender, EventArgs e)
        {
            byte[] data = new byte[5];
            byte packet_number = 0;
            data[0] = 0xAA;
            data[1] = (byte)cmd.goto_to_bl_mode;
            data[2] = packet_number++;
            data[3] = 0;
            data[4] = XorCheck(data, 1, 3);
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);
            if (!goto_to_bl_mode.WaitOne(3000))
            {
                MessageBox.Show("goto_to_bl_mode Timeout", "ERROR");
            }
        }
        /// <summary>
        /// Boot-mode query with sequence 0, the first probe usb_dect sends; a reply with status 0
        /// sets is_in_boot_s.
        /// </summary>
        private void send_cmd_to_get_is_in_iap()
        {
            byte[] data = new byte[5];
            byte packet_number = 0;
            data[0] = 0xAA;
            data[1] = (byte)cmd.is_in_boot_mode;
            data[2] = packet_number++;
            data[3] = 0;
            data[4] = XorCheck(data, 1, 3);
            communicator.Com.Write(data, 0, 5);
            Communicator_OnRawDataSend(data, 5);
        }
    }

    /// <summary>
    /// Mode byte values sent in the save frame; button_pro_tp_set_Click and
    /// comboBoxMode_SelectedIndexChanged map the mode list's item text to these.
    /// </summary>
    public enum ThrottleMode
    {
        F3A_imac = 0,
        F3A_x_GOV = 1,
        FREESTYLE = 2,
        GILDER = 3,
        BY_USER = 4
    }
}
