namespace Demo
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.buttonStartUpgrade = new System.Windows.Forms.Button();
            this.numericUpDown_Gear = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownPoles = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxDec = new System.Windows.Forms.ComboBox();
            this.comboBox_ThrottleChannel = new System.Windows.Forms.ComboBox();
            this.comboBoxMode = new System.Windows.Forms.ComboBox();
            this.comboBoxAcc = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button_pro_tp_set = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel5 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel6 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxMaxPropRPM = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxMinPropRPM = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.numericUpDownGovPGain = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.numericUpDownGovIGain = new System.Windows.Forms.NumericUpDown();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonBrowseFile = new System.Windows.Forms.Button();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.button_go_to_bl_mode = new System.Windows.Forms.Button();
            this.Upgrade = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Gear)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPoles)).BeginInit();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGovPGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGovIGain)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 300;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // buttonStartUpgrade
            // 
            this.buttonStartUpgrade.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.buttonStartUpgrade.Location = new System.Drawing.Point(803, 358);
            this.buttonStartUpgrade.Name = "buttonStartUpgrade";
            this.buttonStartUpgrade.Size = new System.Drawing.Size(132, 40);
            this.buttonStartUpgrade.TabIndex = 0;
            this.buttonStartUpgrade.Text = "Upgrade";
            this.buttonStartUpgrade.UseVisualStyleBackColor = true;
            this.buttonStartUpgrade.Click += new System.EventHandler(this.buttonStartUpgrade_Click);
            // 
            // numericUpDown_Gear
            // 
            this.numericUpDown_Gear.DecimalPlaces = 2;
            this.numericUpDown_Gear.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.numericUpDown_Gear.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_Gear.Location = new System.Drawing.Point(596, 137);
            this.numericUpDown_Gear.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDown_Gear.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_Gear.Name = "numericUpDown_Gear";
            this.numericUpDown_Gear.Size = new System.Drawing.Size(121, 31);
            this.numericUpDown_Gear.TabIndex = 3;
            this.numericUpDown_Gear.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numericUpDownPoles
            // 
            this.numericUpDownPoles.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.numericUpDownPoles.Increment = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericUpDownPoles.Location = new System.Drawing.Point(190, 137);
            this.numericUpDownPoles.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericUpDownPoles.Name = "numericUpDownPoles";
            this.numericUpDownPoles.Size = new System.Drawing.Size(121, 31);
            this.numericUpDownPoles.TabIndex = 3;
            this.toolTip1.SetToolTip(this.numericUpDownPoles, "Only effective when connecting to an Exbus receiver");
            this.numericUpDownPoles.Value = new decimal(new int[] {
            14,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label7.Location = new System.Drawing.Point(371, 139);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(193, 24);
            this.label7.TabIndex = 2;
            this.label7.Text = "Reduction Gear Ratio";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label5.Location = new System.Drawing.Point(47, 134);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(114, 24);
            this.label5.TabIndex = 2;
            this.label5.Text = "Motor Poles";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label2.Location = new System.Drawing.Point(391, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(173, 24);
            this.label2.TabIndex = 2;
            this.label2.Text = "Spool Down Factor";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label1.Location = new System.Drawing.Point(13, 84);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(148, 24);
            this.label1.TabIndex = 2;
            this.label1.Text = "Spool Up Factor";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label6.Location = new System.Drawing.Point(411, 33);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(153, 24);
            this.label6.TabIndex = 2;
            this.label6.Text = "Throttle Channel";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label3.Location = new System.Drawing.Point(27, 33);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(134, 24);
            this.label3.TabIndex = 2;
            this.label3.Text = "Throttle Mode";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBoxDec
            // 
            this.comboBoxDec.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDec.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.comboBoxDec.FormattingEnabled = true;
            this.comboBoxDec.Items.AddRange(new object[] {
            "1(4000ms)",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9(800ms)"});
            this.comboBoxDec.Location = new System.Drawing.Point(596, 84);
            this.comboBoxDec.Name = "comboBoxDec";
            this.comboBoxDec.Size = new System.Drawing.Size(121, 32);
            this.comboBoxDec.TabIndex = 1;
            // 
            // comboBox_ThrottleChannel
            // 
            this.comboBox_ThrottleChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_ThrottleChannel.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.comboBox_ThrottleChannel.FormattingEnabled = true;
            this.comboBox_ThrottleChannel.Items.AddRange(new object[] {
            "Not Used",
            "CH1",
            "CH2",
            "CH3",
            "CH4",
            "CH5",
            "CH6"});
            this.comboBox_ThrottleChannel.Location = new System.Drawing.Point(596, 31);
            this.comboBox_ThrottleChannel.Name = "comboBox_ThrottleChannel";
            this.comboBox_ThrottleChannel.Size = new System.Drawing.Size(121, 32);
            this.comboBox_ThrottleChannel.TabIndex = 1;
            // 
            // comboBoxMode
            // 
            this.comboBoxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMode.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.comboBoxMode.FormattingEnabled = true;
            this.comboBoxMode.Items.AddRange(new object[] {
            "F3A/IMAC",
            "Freestyle",
            "Glider",
            "By User"});
            this.comboBoxMode.Location = new System.Drawing.Point(190, 31);
            this.comboBoxMode.Name = "comboBoxMode";
            this.comboBoxMode.Size = new System.Drawing.Size(150, 32);
            this.comboBoxMode.TabIndex = 1;
            this.comboBoxMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxMode_SelectedIndexChanged);
            // 
            // comboBoxAcc
            // 
            this.comboBoxAcc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAcc.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.comboBoxAcc.FormattingEnabled = true;
            this.comboBoxAcc.Items.AddRange(new object[] {
            "1(2000ms)",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9(300ms)"});
            this.comboBoxAcc.Location = new System.Drawing.Point(190, 84);
            this.comboBoxAcc.Name = "comboBoxAcc";
            this.comboBoxAcc.Size = new System.Drawing.Size(121, 32);
            this.comboBoxAcc.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.button1.Location = new System.Drawing.Point(803, 37);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(132, 40);
            this.button1.TabIndex = 0;
            this.button1.Text = "Read";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button_pro_tp_set
            // 
            this.button_pro_tp_set.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.button_pro_tp_set.Location = new System.Drawing.Point(803, 144);
            this.button_pro_tp_set.Name = "button_pro_tp_set";
            this.button_pro_tp_set.Size = new System.Drawing.Size(132, 40);
            this.button_pro_tp_set.TabIndex = 0;
            this.button_pro_tp_set.Text = "Save";
            this.toolTip1.SetToolTip(this.button_pro_tp_set, "Please read the parameters before modifying them");
            this.button_pro_tp_set.UseVisualStyleBackColor = true;
            this.button_pro_tp_set.Click += new System.EventHandler(this.button_pro_tp_set_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AutoSize = false;
            this.statusStrip1.Font = new System.Drawing.Font("Microsoft YaHei UI", 16F);
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel5,
            this.toolStripStatusLabel4,
            this.toolStripStatusLabel6});
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip1.Location = new System.Drawing.Point(0, 453);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(974, 27);
            this.statusStrip1.TabIndex = 12;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoSize = false;
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.Font = new System.Drawing.Font("Microsoft YaHei UI", 16F);
            this.toolStripStatusLabel1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(83, 22);
            this.toolStripStatusLabel1.Text = "Process:";
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.AutoSize = false;
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(180, 21);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.AutoSize = false;
            this.toolStripStatusLabel2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel2.Font = new System.Drawing.Font("Microsoft YaHei UI", 16F);
            this.toolStripStatusLabel2.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(100, 22);
            this.toolStripStatusLabel2.Text = "%";
            this.toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolStripStatusLabel5
            // 
            this.toolStripStatusLabel5.AutoSize = false;
            this.toolStripStatusLabel5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel5.Font = new System.Drawing.Font("Microsoft YaHei UI", 16F);
            this.toolStripStatusLabel5.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolStripStatusLabel5.Name = "toolStripStatusLabel5";
            this.toolStripStatusLabel5.Size = new System.Drawing.Size(120, 22);
            this.toolStripStatusLabel5.Text = "0/0 b";
            this.toolStripStatusLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.AutoSize = false;
            this.toolStripStatusLabel4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel4.Font = new System.Drawing.Font("Microsoft YaHei UI", 16F);
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(160, 22);
            this.toolStripStatusLabel4.Text = "Unconnected";
            this.toolStripStatusLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolStripStatusLabel6
            // 
            this.toolStripStatusLabel6.AutoSize = false;
            this.toolStripStatusLabel6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel6.Font = new System.Drawing.Font("Microsoft YaHei UI", 16F);
            this.toolStripStatusLabel6.Name = "toolStripStatusLabel6";
            this.toolStripStatusLabel6.Size = new System.Drawing.Size(180, 22);
            this.toolStripStatusLabel6.Text = "FW Vision:V0.00";
            this.toolStripStatusLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolStripStatusLabel6.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Enabled = false;
            this.label8.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label8.Location = new System.Drawing.Point(425, 37);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(139, 24);
            this.label8.TabIndex = 2;
            this.label8.Text = "Max Prop RPM";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxMaxPropRPM
            // 
            this.textBoxMaxPropRPM.Enabled = false;
            this.textBoxMaxPropRPM.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.textBoxMaxPropRPM.Location = new System.Drawing.Point(573, 32);
            this.textBoxMaxPropRPM.MaxLength = 5;
            this.textBoxMaxPropRPM.Name = "textBoxMaxPropRPM";
            this.textBoxMaxPropRPM.Size = new System.Drawing.Size(121, 31);
            this.textBoxMaxPropRPM.TabIndex = 13;
            this.textBoxMaxPropRPM.Text = "3000";
            this.textBoxMaxPropRPM.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            this.textBoxMaxPropRPM.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxMaxPropRPM_KeyUp);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Enabled = false;
            this.label9.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label9.Location = new System.Drawing.Point(25, 37);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(136, 24);
            this.label9.TabIndex = 2;
            this.label9.Text = "Min Prop RPM";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxMinPropRPM
            // 
            this.textBoxMinPropRPM.Enabled = false;
            this.textBoxMinPropRPM.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.textBoxMinPropRPM.Location = new System.Drawing.Point(167, 32);
            this.textBoxMinPropRPM.MaxLength = 5;
            this.textBoxMinPropRPM.Name = "textBoxMinPropRPM";
            this.textBoxMinPropRPM.Size = new System.Drawing.Size(121, 31);
            this.textBoxMinPropRPM.TabIndex = 13;
            this.textBoxMinPropRPM.Text = "800";
            this.textBoxMinPropRPM.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
            this.textBoxMinPropRPM.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxMaxPropRPM_KeyUp);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Enabled = false;
            this.label10.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label10.Location = new System.Drawing.Point(51, 81);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(106, 24);
            this.label10.TabIndex = 2;
            this.label10.Text = "Gov P-Gain";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numericUpDownGovPGain
            // 
            this.numericUpDownGovPGain.Enabled = false;
            this.numericUpDownGovPGain.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.numericUpDownGovPGain.Location = new System.Drawing.Point(190, 280);
            this.numericUpDownGovPGain.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownGovPGain.Name = "numericUpDownGovPGain";
            this.numericUpDownGovPGain.Size = new System.Drawing.Size(121, 31);
            this.numericUpDownGovPGain.TabIndex = 3;
            this.numericUpDownGovPGain.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Enabled = false;
            this.label11.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label11.Location = new System.Drawing.Point(464, 81);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(100, 24);
            this.label11.TabIndex = 2;
            this.label11.Text = "Gov I-Gain";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numericUpDownGovIGain
            // 
            this.numericUpDownGovIGain.Enabled = false;
            this.numericUpDownGovIGain.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.numericUpDownGovIGain.Location = new System.Drawing.Point(596, 280);
            this.numericUpDownGovIGain.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownGovIGain.Name = "numericUpDownGovIGain";
            this.numericUpDownGovIGain.Size = new System.Drawing.Size(121, 31);
            this.numericUpDownGovIGain.TabIndex = 3;
            this.numericUpDownGovIGain.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxMinPropRPM);
            this.groupBox1.Controls.Add(this.textBoxMaxPropRPM);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Enabled = false;
            this.groupBox1.Location = new System.Drawing.Point(23, 199);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(736, 127);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "X-GOV";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Location = new System.Drawing.Point(23, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(736, 190);
            this.groupBox2.TabIndex = 15;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Basic";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.label4.Location = new System.Drawing.Point(70, 368);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(96, 24);
            this.label4.TabIndex = 19;
            this.label4.Text = "File Paths:";
            // 
            // buttonBrowseFile
            // 
            this.buttonBrowseFile.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.buttonBrowseFile.Location = new System.Drawing.Point(585, 360);
            this.buttonBrowseFile.Name = "buttonBrowseFile";
            this.buttonBrowseFile.Size = new System.Drawing.Size(132, 40);
            this.buttonBrowseFile.TabIndex = 18;
            this.buttonBrowseFile.Text = "BrowseFile";
            this.buttonBrowseFile.UseVisualStyleBackColor = true;
            this.buttonBrowseFile.Click += new System.EventHandler(this.buttonBrowseFile_Click);
            // 
            // pathTextBox
            // 
            this.pathTextBox.Location = new System.Drawing.Point(215, 367);
            this.pathTextBox.Name = "pathTextBox";
            this.pathTextBox.Size = new System.Drawing.Size(287, 29);
            this.pathTextBox.TabIndex = 17;
            // 
            // button_go_to_bl_mode
            // 
            this.button_go_to_bl_mode.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.button_go_to_bl_mode.Location = new System.Drawing.Point(803, 251);
            this.button_go_to_bl_mode.Name = "button_go_to_bl_mode";
            this.button_go_to_bl_mode.Size = new System.Drawing.Size(132, 40);
            this.button_go_to_bl_mode.TabIndex = 0;
            this.button_go_to_bl_mode.Text = "BlMode";
            this.button_go_to_bl_mode.UseVisualStyleBackColor = true;
            this.button_go_to_bl_mode.Click += new System.EventHandler(this.button_go_to_bl_mode_Click);
            // 
            // Upgrade
            // 
            this.Upgrade.Location = new System.Drawing.Point(24, 334);
            this.Upgrade.Name = "Upgrade";
            this.Upgrade.Size = new System.Drawing.Size(735, 84);
            this.Upgrade.TabIndex = 20;
            this.Upgrade.TabStop = false;
            this.Upgrade.Text = "Upgrade";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(974, 480);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonBrowseFile);
            this.Controls.Add(this.pathTextBox);
            this.Controls.Add(this.numericUpDown_Gear);
            this.Controls.Add(this.numericUpDownGovIGain);
            this.Controls.Add(this.numericUpDownGovPGain);
            this.Controls.Add(this.numericUpDownPoles);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.buttonStartUpgrade);
            this.Controls.Add(this.button_go_to_bl_mode);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button_pro_tp_set);
            this.Controls.Add(this.comboBoxDec);
            this.Controls.Add(this.comboBoxAcc);
            this.Controls.Add(this.comboBox_ThrottleChannel);
            this.Controls.Add(this.comboBoxMode);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.Upgrade);
            this.Font = new System.Drawing.Font("微软雅黑", 16F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1366, 768);
            this.MinimumSize = new System.Drawing.Size(915, 422);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Northwind X-GOV V1.13";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Gear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPoles)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGovPGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGovIGain)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button buttonStartUpgrade;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button_pro_tp_set;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel6;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numericUpDownPoles;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.NumericUpDown numericUpDown_Gear;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxMaxPropRPM;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox textBoxMinPropRPM;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown numericUpDownGovPGain;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown numericUpDownGovIGain;
        private System.Windows.Forms.ComboBox comboBoxAcc;
        private System.Windows.Forms.ComboBox comboBoxDec;
        private System.Windows.Forms.ComboBox comboBoxMode;
        private System.Windows.Forms.ComboBox comboBox_ThrottleChannel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonBrowseFile;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Button button_go_to_bl_mode;
        private System.Windows.Forms.GroupBox Upgrade;
    }
}
