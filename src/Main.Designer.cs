namespace JallaRex
{
    partial class Main
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grp_connect = new System.Windows.Forms.GroupBox();
            this.lbl_01 = new System.Windows.Forms.Label();
            this.lst_com = new System.Windows.Forms.ComboBox();
            this.btn_connect = new System.Windows.Forms.Button();
            this.btn_disconnect = new System.Windows.Forms.Button();
            this.grp_params = new System.Windows.Forms.GroupBox();
            this.lbl_02_01 = new System.Windows.Forms.Label();
            this.txt_waiting_time = new System.Windows.Forms.NumericUpDown();
            this.lbl_02_02 = new System.Windows.Forms.Label();
            this.lbl_03_01 = new System.Windows.Forms.Label();
            this.txt_shutters_per_step = new System.Windows.Forms.NumericUpDown();
            this.lbl_03_02 = new System.Windows.Forms.Label();
            this.lbl_04_01 = new System.Windows.Forms.Label();
            this.txt_shutter_interval = new System.Windows.Forms.NumericUpDown();
            this.lbl_04_02 = new System.Windows.Forms.Label();
            this.lbl_05_01 = new System.Windows.Forms.Label();
            this.txt_backlash = new System.Windows.Forms.NumericUpDown();
            this.lbl_05_02 = new System.Windows.Forms.Label();
            this.lbl_06_01 = new System.Windows.Forms.Label();
            this.chk_e2e = new System.Windows.Forms.RadioButton();
            this.chk_by_distance = new System.Windows.Forms.RadioButton();
            this.lbl_07_01 = new System.Windows.Forms.Label();
            this.chk_beep = new System.Windows.Forms.CheckBox();
            this.chk_return = new System.Windows.Forms.CheckBox();
            this.lbl_08_01 = new System.Windows.Forms.Label();
            this.pnl_step_length = new System.Windows.Forms.Panel();
            this.txt_step_length = new JallaRex.PreciseNumericUpDown();
            this.lst_step_unit = new System.Windows.Forms.ComboBox();
            this.panel_by_distance = new System.Windows.Forms.Panel();
            this.lbl_09_01 = new System.Windows.Forms.Label();
            this.pnl_distance = new System.Windows.Forms.Panel();
            this.txt_distance = new System.Windows.Forms.NumericUpDown();
            this.lbl_09_02 = new System.Windows.Forms.Label();
            this.lbl_10_01 = new System.Windows.Forms.Label();
            this.txt_steps = new System.Windows.Forms.TextBox();
            this.lbl_10_02 = new System.Windows.Forms.Label();
            this.lbl_16_03 = new System.Windows.Forms.Label();
            this.btn_save = new System.Windows.Forms.Button();
            this.btn_load = new System.Windows.Forms.LinkLabel();
            this.btn_save_as = new System.Windows.Forms.LinkLabel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.btn_one_back = new System.Windows.Forms.Button();
            this.btn_one_go = new System.Windows.Forms.Button();
            this.btn_back = new System.Windows.Forms.Button();
            this.btn_go = new System.Windows.Forms.Button();
            this.lbl_16_02 = new System.Windows.Forms.Label();
            this.lbl_16_04 = new System.Windows.Forms.Label();
            this.btn_mark_start = new System.Windows.Forms.Button();
            this.btn_mark_end = new System.Windows.Forms.Button();
            this.btn_check = new System.Windows.Forms.Button();
            this.btn_start = new System.Windows.Forms.Button();
            this.btn_stop = new System.Windows.Forms.Button();
            this.btn_shutter = new System.Windows.Forms.Button();
            this.lbl_11_01 = new System.Windows.Forms.Label();
            this.txt_total_distance = new System.Windows.Forms.Label();
            this.lbl_11_02 = new System.Windows.Forms.Label();
            this.lbl_12_01 = new System.Windows.Forms.Label();
            this.lbl_12_02 = new System.Windows.Forms.Label();
            this.lbl_12_03 = new System.Windows.Forms.Label();
            this.lbl_12_04 = new System.Windows.Forms.Label();
            this.lbl_13_01 = new System.Windows.Forms.Label();
            this.txt_total_time = new System.Windows.Forms.Label();
            this.lbl_13_02 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chk_loop = new System.Windows.Forms.CheckBox();
            this.lbl_14_01 = new System.Windows.Forms.Label();
            this.txt_loop_times = new System.Windows.Forms.NumericUpDown();
            this.lbl_loop_times = new System.Windows.Forms.Label();
            this.lbl_15_01 = new System.Windows.Forms.Label();
            this.txt_loop_gap = new System.Windows.Forms.NumericUpDown();
            this.lbl_loop_gap = new System.Windows.Forms.Label();
            this.lbl_15_02 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbl_14_02 = new System.Windows.Forms.Label();
            this.lbl_loop_times_left = new System.Windows.Forms.Label();
            this.lbl_15_03 = new System.Windows.Forms.Label();
            this.lbl_loop_gap_left = new System.Windows.Forms.Label();
            this.lbl_15_05 = new System.Windows.Forms.Label();
            this.lbl_16_01 = new System.Windows.Forms.Label();
            this.MainContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Controller = new System.Windows.Forms.ToolStripMenuItem();
            this.CaptureOne = new System.Windows.Forms.ToolStripMenuItem();
            this.Digicamcontrol = new System.Windows.Forms.ToolStripMenuItem();
            this.EOSutility = new System.Windows.Forms.ToolStripMenuItem();
            this.Lightroom = new System.Windows.Forms.ToolStripMenuItem();
            this.OlympusCapture = new System.Windows.Forms.ToolStripMenuItem();
            this.SonyEdgeRemote = new System.Windows.Forms.ToolStripMenuItem();
            this.dlg_open = new System.Windows.Forms.OpenFileDialog();
            this.dlg_save = new System.Windows.Forms.SaveFileDialog();
            this.sp = new System.IO.Ports.SerialPort(this.components);
            this.LoopTimesTimer = new System.Windows.Forms.Timer(this.components);
            this.LoopGapTimer = new System.Windows.Forms.Timer(this.components);
            this.grp_connect.SuspendLayout();
            this.grp_params.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txt_waiting_time)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_shutters_per_step)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_shutter_interval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_backlash)).BeginInit();
            this.pnl_step_length.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txt_step_length)).BeginInit();
            this.panel_by_distance.SuspendLayout();
            this.pnl_distance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txt_distance)).BeginInit();
            this.MainPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txt_loop_times)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_loop_gap)).BeginInit();
            this.panel2.SuspendLayout();
            this.MainContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // grp_connect
            // 
            this.grp_connect.Controls.Add(this.lbl_01);
            this.grp_connect.Controls.Add(this.lst_com);
            this.grp_connect.Controls.Add(this.btn_connect);
            this.grp_connect.Controls.Add(this.btn_disconnect);
            this.grp_connect.Location = new System.Drawing.Point(12, 8);
            this.grp_connect.Name = "grp_connect";
            this.grp_connect.Size = new System.Drawing.Size(360, 64);
            this.grp_connect.TabStop = false;
            this.grp_connect.Text = "Connection";
            // 
            // lbl_01
            // 
            this.lbl_01.AutoSize = false;
            this.lbl_01.Location = new System.Drawing.Point(12, 28);
            this.lbl_01.Name = "lbl_01";
            this.lbl_01.Size = new System.Drawing.Size(92, 22);
            this.lbl_01.Text = "Select device";
            // 
            // lst_com
            // 
            this.lst_com.FormattingEnabled = true;
            this.lst_com.Location = new System.Drawing.Point(110, 25);
            this.lst_com.Name = "lst_com";
            this.lst_com.Size = new System.Drawing.Size(140, 25);
            // 
            // btn_connect
            // 
            this.btn_connect.Location = new System.Drawing.Point(260, 22);
            this.btn_connect.Name = "btn_connect";
            this.btn_connect.Size = new System.Drawing.Size(88, 30);
            this.btn_connect.Text = "Connect";
            this.btn_connect.UseVisualStyleBackColor = true;
            this.btn_connect.Click += new System.EventHandler(this.btn_connect_Click);
            // 
            // btn_disconnect
            // 
            this.btn_disconnect.Location = new System.Drawing.Point(260, 22);
            this.btn_disconnect.Name = "btn_disconnect";
            this.btn_disconnect.Size = new System.Drawing.Size(88, 30);
            this.btn_disconnect.Text = "Disconnect";
            this.btn_disconnect.UseVisualStyleBackColor = true;
            this.btn_disconnect.Click += new System.EventHandler(this.btn_disconnect_Click);
            // 
            // grp_params
            // 
            this.grp_params.Controls.Add(this.lbl_02_01);
            this.grp_params.Controls.Add(this.txt_waiting_time);
            this.grp_params.Controls.Add(this.lbl_02_02);
            this.grp_params.Controls.Add(this.lbl_03_01);
            this.grp_params.Controls.Add(this.txt_shutters_per_step);
            this.grp_params.Controls.Add(this.lbl_03_02);
            this.grp_params.Controls.Add(this.lbl_04_01);
            this.grp_params.Controls.Add(this.txt_shutter_interval);
            this.grp_params.Controls.Add(this.lbl_04_02);
            this.grp_params.Controls.Add(this.lbl_05_01);
            this.grp_params.Controls.Add(this.txt_backlash);
            this.grp_params.Controls.Add(this.lbl_05_02);
            this.grp_params.Controls.Add(this.lbl_06_01);
            this.grp_params.Controls.Add(this.chk_e2e);
            this.grp_params.Controls.Add(this.chk_by_distance);
            this.grp_params.Controls.Add(this.lbl_07_01);
            this.grp_params.Controls.Add(this.chk_beep);
            this.grp_params.Controls.Add(this.chk_return);
            this.grp_params.Controls.Add(this.lbl_08_01);
            this.grp_params.Controls.Add(this.pnl_step_length);
            this.grp_params.Controls.Add(this.lst_step_unit);
            this.grp_params.Controls.Add(this.panel_by_distance);
            this.grp_params.Controls.Add(this.lbl_16_03);
            this.grp_params.Controls.Add(this.btn_save);
            this.grp_params.Controls.Add(this.btn_load);
            this.grp_params.Controls.Add(this.btn_save_as);
            this.grp_params.Location = new System.Drawing.Point(12, 80);
            this.grp_params.Name = "grp_params";
            this.grp_params.Size = new System.Drawing.Size(360, 330);
            this.grp_params.TabStop = false;
            this.grp_params.Text = "Settings";
            // 
            // lbl_02_01
            // 
            this.lbl_02_01.AutoSize = false;
            this.lbl_02_01.Location = new System.Drawing.Point(12, 28);
            this.lbl_02_01.Name = "lbl_02_01";
            this.lbl_02_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_02_01.Text = "Settling time";
            // 
            // txt_waiting_time
            // 
            this.txt_waiting_time.Location = new System.Drawing.Point(150, 26);
            this.txt_waiting_time.Name = "txt_waiting_time";
            this.txt_waiting_time.Size = new System.Drawing.Size(80, 25);
            // 
            // lbl_02_02
            // 
            this.lbl_02_02.AutoSize = false;
            this.lbl_02_02.Location = new System.Drawing.Point(236, 28);
            this.lbl_02_02.Name = "lbl_02_02";
            this.lbl_02_02.Size = new System.Drawing.Size(118, 22);
            this.lbl_02_02.Text = "seconds (0.3–99)";
            // 
            // lbl_03_01
            // 
            this.lbl_03_01.AutoSize = false;
            this.lbl_03_01.Location = new System.Drawing.Point(12, 60);
            this.lbl_03_01.Name = "lbl_03_01";
            this.lbl_03_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_03_01.Text = "Shutters per step";
            // 
            // txt_shutters_per_step
            // 
            this.txt_shutters_per_step.Location = new System.Drawing.Point(150, 58);
            this.txt_shutters_per_step.Name = "txt_shutters_per_step";
            this.txt_shutters_per_step.Size = new System.Drawing.Size(80, 25);
            // 
            // lbl_03_02
            // 
            this.lbl_03_02.AutoSize = false;
            this.lbl_03_02.Location = new System.Drawing.Point(236, 60);
            this.lbl_03_02.Name = "lbl_03_02";
            this.lbl_03_02.Size = new System.Drawing.Size(118, 22);
            this.lbl_03_02.Text = "shots (1–99)";
            // 
            // lbl_04_01
            // 
            this.lbl_04_01.AutoSize = false;
            this.lbl_04_01.Location = new System.Drawing.Point(12, 92);
            this.lbl_04_01.Name = "lbl_04_01";
            this.lbl_04_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_04_01.Text = "Interval of shutters";
            // 
            // txt_shutter_interval
            // 
            this.txt_shutter_interval.Location = new System.Drawing.Point(150, 90);
            this.txt_shutter_interval.Name = "txt_shutter_interval";
            this.txt_shutter_interval.Size = new System.Drawing.Size(80, 25);
            // 
            // lbl_04_02
            // 
            this.lbl_04_02.AutoSize = false;
            this.lbl_04_02.Location = new System.Drawing.Point(236, 92);
            this.lbl_04_02.Name = "lbl_04_02";
            this.lbl_04_02.Size = new System.Drawing.Size(118, 22);
            this.lbl_04_02.Text = "seconds (0.3–200)";
            // 
            // lbl_05_01
            // 
            this.lbl_05_01.AutoSize = false;
            this.lbl_05_01.Location = new System.Drawing.Point(12, 124);
            this.lbl_05_01.Name = "lbl_05_01";
            this.lbl_05_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_05_01.Text = "Backlash";
            // 
            // txt_backlash
            // 
            this.txt_backlash.Location = new System.Drawing.Point(150, 122);
            this.txt_backlash.Name = "txt_backlash";
            this.txt_backlash.Size = new System.Drawing.Size(80, 25);
            // 
            // lbl_05_02
            // 
            this.lbl_05_02.AutoSize = false;
            this.lbl_05_02.Location = new System.Drawing.Point(236, 124);
            this.lbl_05_02.Name = "lbl_05_02";
            this.lbl_05_02.Size = new System.Drawing.Size(118, 22);
            this.lbl_05_02.Text = "µm (1–220)";
            // 
            // lbl_06_01
            // 
            this.lbl_06_01.AutoSize = false;
            this.lbl_06_01.Location = new System.Drawing.Point(12, 158);
            this.lbl_06_01.Name = "lbl_06_01";
            this.lbl_06_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_06_01.Text = "Run mode";
            // 
            // chk_e2e
            // 
            this.chk_e2e.AutoSize = true;
            this.chk_e2e.Checked = true;
            this.chk_e2e.Location = new System.Drawing.Point(150, 157);
            this.chk_e2e.Name = "chk_e2e";
            this.chk_e2e.Size = new System.Drawing.Size(96, 21);
            this.chk_e2e.TabStop = true;
            this.chk_e2e.Text = "Start To End";
            this.chk_e2e.UseVisualStyleBackColor = true;
            this.chk_e2e.CheckedChanged += new System.EventHandler(this.mode_Changed);
            // 
            // chk_by_distance
            // 
            this.chk_by_distance.AutoSize = true;
            this.chk_by_distance.Location = new System.Drawing.Point(252, 157);
            this.chk_by_distance.Name = "chk_by_distance";
            this.chk_by_distance.Size = new System.Drawing.Size(96, 21);
            this.chk_by_distance.Text = "By distance";
            this.chk_by_distance.UseVisualStyleBackColor = true;
            this.chk_by_distance.CheckedChanged += new System.EventHandler(this.mode_Changed);
            // 
            // lbl_07_01
            // 
            this.lbl_07_01.AutoSize = false;
            this.lbl_07_01.Location = new System.Drawing.Point(12, 190);
            this.lbl_07_01.Name = "lbl_07_01";
            this.lbl_07_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_07_01.Text = "After done";
            // 
            // chk_beep
            // 
            this.chk_beep.AutoSize = true;
            this.chk_beep.Checked = true;
            this.chk_beep.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chk_beep.Location = new System.Drawing.Point(150, 189);
            this.chk_beep.Name = "chk_beep";
            this.chk_beep.Size = new System.Drawing.Size(56, 21);
            this.chk_beep.Text = "beep";
            this.chk_beep.UseVisualStyleBackColor = true;
            // 
            // chk_return
            // 
            this.chk_return.AutoSize = true;
            this.chk_return.Checked = true;
            this.chk_return.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chk_return.Location = new System.Drawing.Point(252, 189);
            this.chk_return.Name = "chk_return";
            this.chk_return.Size = new System.Drawing.Size(64, 21);
            this.chk_return.Text = "return";
            this.chk_return.UseVisualStyleBackColor = true;
            this.chk_return.CheckedChanged += new System.EventHandler(this.chk_return_CheckedChanged);
            // 
            // lbl_08_01
            // 
            this.lbl_08_01.AutoSize = false;
            this.lbl_08_01.Location = new System.Drawing.Point(12, 222);
            this.lbl_08_01.Name = "lbl_08_01";
            this.lbl_08_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_08_01.Text = "Step length";
            // 
            // pnl_step_length
            // 
            this.pnl_step_length.Controls.Add(this.txt_step_length);
            this.pnl_step_length.Location = new System.Drawing.Point(150, 220);
            this.pnl_step_length.Name = "pnl_step_length";
            this.pnl_step_length.Size = new System.Drawing.Size(120, 25);
            // 
            // txt_step_length
            // 
            this.txt_step_length.Location = new System.Drawing.Point(0, 0);
            this.txt_step_length.Name = "txt_step_length";
            this.txt_step_length.Size = new System.Drawing.Size(120, 25);
            this.txt_step_length.ValueChanged += new System.EventHandler(this.txt_step_length_TextChanged);
            // 
            // lst_step_unit
            // 
            this.lst_step_unit.FormattingEnabled = true;
            this.lst_step_unit.Items.AddRange(new object[] {
            "mm (fast)",
            "µm (slow)"});
            this.lst_step_unit.Location = new System.Drawing.Point(276, 220);
            this.lst_step_unit.Name = "lst_step_unit";
            this.lst_step_unit.Size = new System.Drawing.Size(78, 25);
            this.lst_step_unit.SelectedIndexChanged += new System.EventHandler(this.lst_step_unit_SelectedIndexChanged);
            // 
            // panel_by_distance
            // 
            this.panel_by_distance.Controls.Add(this.lbl_09_01);
            this.panel_by_distance.Controls.Add(this.pnl_distance);
            this.panel_by_distance.Controls.Add(this.lbl_09_02);
            this.panel_by_distance.Controls.Add(this.lbl_10_01);
            this.panel_by_distance.Controls.Add(this.txt_steps);
            this.panel_by_distance.Controls.Add(this.lbl_10_02);
            this.panel_by_distance.Location = new System.Drawing.Point(12, 252);
            this.panel_by_distance.Name = "panel_by_distance";
            this.panel_by_distance.Size = new System.Drawing.Size(340, 60);
            // 
            // lbl_09_01
            // 
            this.lbl_09_01.AutoSize = false;
            this.lbl_09_01.Location = new System.Drawing.Point(0, 2);
            this.lbl_09_01.Name = "lbl_09_01";
            this.lbl_09_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_09_01.Text = "Total distance";
            // 
            // pnl_distance
            // 
            this.pnl_distance.Controls.Add(this.txt_distance);
            this.pnl_distance.Location = new System.Drawing.Point(138, 0);
            this.pnl_distance.Name = "pnl_distance";
            this.pnl_distance.Size = new System.Drawing.Size(120, 25);
            // 
            // txt_distance
            // 
            this.txt_distance.Location = new System.Drawing.Point(0, 0);
            this.txt_distance.Name = "txt_distance";
            this.txt_distance.Size = new System.Drawing.Size(120, 25);
            this.txt_distance.ValueChanged += new System.EventHandler(this.txt_distance_TextChanged);
            // 
            // lbl_09_02
            // 
            this.lbl_09_02.AutoSize = false;
            this.lbl_09_02.Location = new System.Drawing.Point(264, 2);
            this.lbl_09_02.Name = "lbl_09_02";
            this.lbl_09_02.Size = new System.Drawing.Size(60, 22);
            this.lbl_09_02.Text = "µm";
            // 
            // lbl_10_01
            // 
            this.lbl_10_01.AutoSize = false;
            this.lbl_10_01.Location = new System.Drawing.Point(0, 34);
            this.lbl_10_01.Name = "lbl_10_01";
            this.lbl_10_01.Size = new System.Drawing.Size(134, 22);
            this.lbl_10_01.Text = "Total Steps";
            // 
            // txt_steps
            // 
            this.txt_steps.Location = new System.Drawing.Point(138, 32);
            this.txt_steps.Name = "txt_steps";
            this.txt_steps.ReadOnly = true;
            this.txt_steps.Size = new System.Drawing.Size(120, 25);
            this.txt_steps.TabStop = false;
            // 
            // lbl_10_02
            // 
            this.lbl_10_02.AutoSize = false;
            this.lbl_10_02.Location = new System.Drawing.Point(264, 34);
            this.lbl_10_02.Name = "lbl_10_02";
            this.lbl_10_02.Size = new System.Drawing.Size(60, 22);
            this.lbl_10_02.Text = "steps";
            // 
            // lbl_16_03
            // 
            this.lbl_16_03.AutoSize = false;
            this.lbl_16_03.Location = new System.Drawing.Point(12, 300);
            this.lbl_16_03.Name = "lbl_16_03";
            this.lbl_16_03.Size = new System.Drawing.Size(110, 22);
            this.lbl_16_03.Text = "";
            // 
            // btn_save
            // 
            this.btn_save.Location = new System.Drawing.Point(130, 296);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(80, 30);
            this.btn_save.Text = "Save";
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);
            // 
            // btn_load
            // 
            this.btn_load.AutoSize = true;
            this.btn_load.Location = new System.Drawing.Point(220, 302);
            this.btn_load.Name = "btn_load";
            this.btn_load.Size = new System.Drawing.Size(40, 20);
            this.btn_load.TabStop = true;
            this.btn_load.Text = "Load";
            this.btn_load.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.btn_load_LinkClicked);
            // 
            // btn_save_as
            // 
            this.btn_save_as.AutoSize = true;
            this.btn_save_as.Location = new System.Drawing.Point(280, 302);
            this.btn_save_as.Name = "btn_save_as";
            this.btn_save_as.Size = new System.Drawing.Size(60, 20);
            this.btn_save_as.TabStop = true;
            this.btn_save_as.Text = "Save As";
            this.btn_save_as.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.btn_save_as_LinkClicked);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.btn_one_back);
            this.MainPanel.Controls.Add(this.btn_one_go);
            this.MainPanel.Controls.Add(this.btn_back);
            this.MainPanel.Controls.Add(this.btn_go);
            this.MainPanel.Controls.Add(this.lbl_16_02);
            this.MainPanel.Controls.Add(this.lbl_16_04);
            this.MainPanel.Controls.Add(this.btn_mark_start);
            this.MainPanel.Controls.Add(this.btn_mark_end);
            this.MainPanel.Controls.Add(this.btn_check);
            this.MainPanel.Controls.Add(this.btn_start);
            this.MainPanel.Controls.Add(this.btn_stop);
            this.MainPanel.Controls.Add(this.btn_shutter);
            this.MainPanel.Controls.Add(this.lbl_11_01);
            this.MainPanel.Controls.Add(this.txt_total_distance);
            this.MainPanel.Controls.Add(this.lbl_11_02);
            this.MainPanel.Controls.Add(this.lbl_12_01);
            this.MainPanel.Controls.Add(this.lbl_12_02);
            this.MainPanel.Controls.Add(this.lbl_12_03);
            this.MainPanel.Controls.Add(this.lbl_12_04);
            this.MainPanel.Controls.Add(this.lbl_13_01);
            this.MainPanel.Controls.Add(this.txt_total_time);
            this.MainPanel.Controls.Add(this.lbl_13_02);
            this.MainPanel.Controls.Add(this.panel1);
            this.MainPanel.Controls.Add(this.panel2);
            this.MainPanel.ContextMenuStrip = this.MainContextMenu;
            this.MainPanel.Location = new System.Drawing.Point(384, 8);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(360, 520);
            // 
            // btn_one_back
            // 
            this.btn_one_back.Location = new System.Drawing.Point(0, 0);
            this.btn_one_back.Name = "btn_one_back";
            this.btn_one_back.Size = new System.Drawing.Size(170, 40);
            this.btn_one_back.Text = "Step Backward";
            this.btn_one_back.UseVisualStyleBackColor = true;
            this.btn_one_back.Click += new System.EventHandler(this.btn_one_back_Click);
            // 
            // btn_one_go
            // 
            this.btn_one_go.Location = new System.Drawing.Point(180, 0);
            this.btn_one_go.Name = "btn_one_go";
            this.btn_one_go.Size = new System.Drawing.Size(170, 40);
            this.btn_one_go.Text = "Step Forward";
            this.btn_one_go.UseVisualStyleBackColor = true;
            this.btn_one_go.Click += new System.EventHandler(this.btn_one_go_Click);
            // 
            // btn_back
            // 
            this.btn_back.Location = new System.Drawing.Point(0, 48);
            this.btn_back.Name = "btn_back";
            this.btn_back.Size = new System.Drawing.Size(170, 40);
            this.btn_back.Text = "Backward";
            this.btn_back.UseVisualStyleBackColor = true;
            this.btn_back.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btn_back_MouseDown);
            this.btn_back.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btn_back_MouseUp);
            // 
            // btn_go
            // 
            this.btn_go.Location = new System.Drawing.Point(180, 48);
            this.btn_go.Name = "btn_go";
            this.btn_go.Size = new System.Drawing.Size(170, 40);
            this.btn_go.Text = "Forward";
            this.btn_go.UseVisualStyleBackColor = true;
            this.btn_go.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btn_go_MouseDown);
            this.btn_go.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btn_go_MouseUp);
            // 
            // lbl_16_02
            // 
            this.lbl_16_02.AutoSize = false;
            this.lbl_16_02.Location = new System.Drawing.Point(100, 96);
            this.lbl_16_02.Name = "lbl_16_02";
            this.lbl_16_02.Size = new System.Drawing.Size(160, 80);
            this.lbl_16_02.Text = "";
            this.lbl_16_02.Image = System.Drawing.Image.FromStream(typeof(Main).Assembly.GetManifestResourceStream("JallaRex.Resources.rail.gif"));
            // 
            // lbl_16_04
            // 
            this.lbl_16_04.AutoSize = false;
            this.lbl_16_04.Location = new System.Drawing.Point(0, 150);
            this.lbl_16_04.Name = "lbl_16_04";
            this.lbl_16_04.Size = new System.Drawing.Size(350, 30);
            this.lbl_16_04.Text = "Allow the capture, return and at least 30 extra seconds.";
            this.lbl_16_04.Visible = false;
            // 
            // btn_mark_start
            // 
            this.btn_mark_start.Location = new System.Drawing.Point(0, 184);
            this.btn_mark_start.Name = "btn_mark_start";
            this.btn_mark_start.Size = new System.Drawing.Size(170, 40);
            this.btn_mark_start.Text = "Set Start";
            this.btn_mark_start.UseVisualStyleBackColor = true;
            this.btn_mark_start.Click += new System.EventHandler(this.btn_mark_start_Click);
            // 
            // btn_mark_end
            // 
            this.btn_mark_end.Location = new System.Drawing.Point(0, 184);
            this.btn_mark_end.Name = "btn_mark_end";
            this.btn_mark_end.Size = new System.Drawing.Size(170, 40);
            this.btn_mark_end.Text = "Set End";
            this.btn_mark_end.UseVisualStyleBackColor = true;
            this.btn_mark_end.Click += new System.EventHandler(this.btn_mark_end_Click);
            // 
            // btn_check
            // 
            this.btn_check.Location = new System.Drawing.Point(180, 184);
            this.btn_check.Name = "btn_check";
            this.btn_check.Size = new System.Drawing.Size(170, 40);
            this.btn_check.Text = "Calibrate";
            this.btn_check.UseVisualStyleBackColor = true;
            this.btn_check.Click += new System.EventHandler(this.btn_check_Click);
            // 
            // btn_start
            // 
            this.btn_start.Location = new System.Drawing.Point(0, 232);
            this.btn_start.Name = "btn_start";
            this.btn_start.Size = new System.Drawing.Size(170, 40);
            this.btn_start.Text = "Run";
            this.btn_start.UseVisualStyleBackColor = true;
            this.btn_start.Click += new System.EventHandler(this.btn_start_Click);
            // 
            // btn_stop
            // 
            this.btn_stop.Location = new System.Drawing.Point(0, 232);
            this.btn_stop.Name = "btn_stop";
            this.btn_stop.Size = new System.Drawing.Size(170, 40);
            this.btn_stop.Text = "Stop";
            this.btn_stop.UseVisualStyleBackColor = true;
            this.btn_stop.Click += new System.EventHandler(this.btn_stop_Click);
            // 
            // btn_shutter
            // 
            this.btn_shutter.Location = new System.Drawing.Point(180, 232);
            this.btn_shutter.Name = "btn_shutter";
            this.btn_shutter.Size = new System.Drawing.Size(170, 40);
            this.btn_shutter.Text = "Shutter";
            this.btn_shutter.UseVisualStyleBackColor = true;
            this.btn_shutter.Click += new System.EventHandler(this.btn_shutter_Click);
            // 
            // lbl_11_01
            // 
            this.lbl_11_01.AutoSize = false;
            this.lbl_11_01.Location = new System.Drawing.Point(0, 284);
            this.lbl_11_01.Name = "lbl_11_01";
            this.lbl_11_01.Size = new System.Drawing.Size(116, 22);
            this.lbl_11_01.Text = "Total distance";
            // 
            // txt_total_distance
            // 
            this.txt_total_distance.AutoSize = false;
            this.txt_total_distance.Location = new System.Drawing.Point(120, 284);
            this.txt_total_distance.Name = "txt_total_distance";
            this.txt_total_distance.Size = new System.Drawing.Size(104, 22);
            this.txt_total_distance.Text = "0";
            this.txt_total_distance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_11_02
            // 
            this.lbl_11_02.AutoSize = false;
            this.lbl_11_02.Location = new System.Drawing.Point(230, 284);
            this.lbl_11_02.Name = "lbl_11_02";
            this.lbl_11_02.Size = new System.Drawing.Size(60, 22);
            this.lbl_11_02.Text = "mm";
            // 
            // lbl_12_01
            // 
            this.lbl_12_01.AutoSize = false;
            this.lbl_12_01.Location = new System.Drawing.Point(0, 310);
            this.lbl_12_01.Name = "lbl_12_01";
            this.lbl_12_01.Size = new System.Drawing.Size(116, 22);
            this.lbl_12_01.Text = "Total/Left";
            // 
            // lbl_12_02
            // 
            this.lbl_12_02.AutoSize = false;
            this.lbl_12_02.Location = new System.Drawing.Point(120, 310);
            this.lbl_12_02.Name = "lbl_12_02";
            this.lbl_12_02.Size = new System.Drawing.Size(46, 22);
            this.lbl_12_02.Text = "1";
            this.lbl_12_02.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_12_03
            // 
            this.lbl_12_03.AutoSize = false;
            this.lbl_12_03.Location = new System.Drawing.Point(166, 310);
            this.lbl_12_03.Name = "lbl_12_03";
            this.lbl_12_03.Size = new System.Drawing.Size(12, 22);
            this.lbl_12_03.Text = "/";
            // 
            // lbl_12_04
            // 
            this.lbl_12_04.AutoSize = false;
            this.lbl_12_04.Location = new System.Drawing.Point(178, 310);
            this.lbl_12_04.Name = "lbl_12_04";
            this.lbl_12_04.Size = new System.Drawing.Size(46, 22);
            this.lbl_12_04.Text = "1";
            this.lbl_12_04.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_13_01
            // 
            this.lbl_13_01.AutoSize = false;
            this.lbl_13_01.Location = new System.Drawing.Point(0, 336);
            this.lbl_13_01.Name = "lbl_13_01";
            this.lbl_13_01.Size = new System.Drawing.Size(116, 22);
            this.lbl_13_01.Text = "Estimated time";
            // 
            // txt_total_time
            // 
            this.txt_total_time.AutoSize = false;
            this.txt_total_time.Location = new System.Drawing.Point(120, 336);
            this.txt_total_time.Name = "txt_total_time";
            this.txt_total_time.Size = new System.Drawing.Size(104, 22);
            this.txt_total_time.Text = "0";
            this.txt_total_time.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_13_02
            // 
            this.lbl_13_02.AutoSize = false;
            this.lbl_13_02.Location = new System.Drawing.Point(230, 336);
            this.lbl_13_02.Name = "lbl_13_02";
            this.lbl_13_02.Size = new System.Drawing.Size(60, 22);
            this.lbl_13_02.Text = "seconds";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.chk_loop);
            this.panel1.Controls.Add(this.lbl_14_01);
            this.panel1.Controls.Add(this.txt_loop_times);
            this.panel1.Controls.Add(this.lbl_loop_times);
            this.panel1.Controls.Add(this.lbl_15_01);
            this.panel1.Controls.Add(this.txt_loop_gap);
            this.panel1.Controls.Add(this.lbl_loop_gap);
            this.panel1.Controls.Add(this.lbl_15_02);
            this.panel1.Location = new System.Drawing.Point(0, 370);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(350, 64);
            // 
            // chk_loop
            // 
            this.chk_loop.Location = new System.Drawing.Point(0, 4);
            this.chk_loop.Name = "chk_loop";
            this.chk_loop.Size = new System.Drawing.Size(18, 22);
            this.chk_loop.UseVisualStyleBackColor = true;
            this.chk_loop.CheckedChanged += new System.EventHandler(this.cbLoop_CheckedChanged);
            // 
            // lbl_14_01
            // 
            this.lbl_14_01.AutoSize = false;
            this.lbl_14_01.Location = new System.Drawing.Point(22, 4);
            this.lbl_14_01.Name = "lbl_14_01";
            this.lbl_14_01.Size = new System.Drawing.Size(84, 22);
            this.lbl_14_01.Text = "loop";
            // 
            // txt_loop_times
            // 
            this.txt_loop_times.Location = new System.Drawing.Point(110, 2);
            this.txt_loop_times.Name = "txt_loop_times";
            this.txt_loop_times.Size = new System.Drawing.Size(100, 25);
            this.txt_loop_times.TextChanged += new System.EventHandler(this.txt_loop_times_TextChanged);
            // 
            // lbl_loop_times
            // 
            this.lbl_loop_times.AutoSize = false;
            this.lbl_loop_times.Location = new System.Drawing.Point(110, 4);
            this.lbl_loop_times.Name = "lbl_loop_times";
            this.lbl_loop_times.Size = new System.Drawing.Size(100, 22);
            this.lbl_loop_times.Text = "3";
            // 
            // lbl_15_01
            // 
            this.lbl_15_01.AutoSize = false;
            this.lbl_15_01.Location = new System.Drawing.Point(22, 34);
            this.lbl_15_01.Name = "lbl_15_01";
            this.lbl_15_01.Size = new System.Drawing.Size(84, 22);
            this.lbl_15_01.Text = "gap";
            // 
            // txt_loop_gap
            // 
            this.txt_loop_gap.Location = new System.Drawing.Point(110, 32);
            this.txt_loop_gap.Name = "txt_loop_gap";
            this.txt_loop_gap.Size = new System.Drawing.Size(100, 25);
            this.txt_loop_gap.TextChanged += new System.EventHandler(this.txt_loop_gap_TextChanged);
            this.txt_loop_gap.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GapTips_Show);
            this.txt_loop_gap.MouseLeave += new System.EventHandler(this.GapTips_Hide);
            // 
            // lbl_loop_gap
            // 
            this.lbl_loop_gap.AutoSize = false;
            this.lbl_loop_gap.Location = new System.Drawing.Point(110, 34);
            this.lbl_loop_gap.Name = "lbl_loop_gap";
            this.lbl_loop_gap.Size = new System.Drawing.Size(100, 22);
            this.lbl_loop_gap.Text = "1";
            // 
            // lbl_15_02
            // 
            this.lbl_15_02.AutoSize = false;
            this.lbl_15_02.Location = new System.Drawing.Point(216, 34);
            this.lbl_15_02.Name = "lbl_15_02";
            this.lbl_15_02.Size = new System.Drawing.Size(30, 22);
            this.lbl_15_02.Text = "s";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lbl_14_02);
            this.panel2.Controls.Add(this.lbl_loop_times_left);
            this.panel2.Controls.Add(this.lbl_15_03);
            this.panel2.Controls.Add(this.lbl_loop_gap_left);
            this.panel2.Controls.Add(this.lbl_15_05);
            this.panel2.Location = new System.Drawing.Point(0, 440);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(350, 30);
            // 
            // lbl_14_02
            // 
            this.lbl_14_02.AutoSize = false;
            this.lbl_14_02.Location = new System.Drawing.Point(22, 4);
            this.lbl_14_02.Name = "lbl_14_02";
            this.lbl_14_02.Size = new System.Drawing.Size(84, 22);
            this.lbl_14_02.Text = "loop left";
            // 
            // lbl_loop_times_left
            // 
            this.lbl_loop_times_left.AutoSize = false;
            this.lbl_loop_times_left.Location = new System.Drawing.Point(110, 4);
            this.lbl_loop_times_left.Name = "lbl_loop_times_left";
            this.lbl_loop_times_left.Size = new System.Drawing.Size(60, 22);
            this.lbl_loop_times_left.Text = "—";
            // 
            // lbl_15_03
            // 
            this.lbl_15_03.AutoSize = false;
            this.lbl_15_03.Location = new System.Drawing.Point(176, 4);
            this.lbl_15_03.Name = "lbl_15_03";
            this.lbl_15_03.Size = new System.Drawing.Size(84, 22);
            this.lbl_15_03.Text = "time left";
            // 
            // lbl_loop_gap_left
            // 
            this.lbl_loop_gap_left.AutoSize = false;
            this.lbl_loop_gap_left.Location = new System.Drawing.Point(262, 4);
            this.lbl_loop_gap_left.Name = "lbl_loop_gap_left";
            this.lbl_loop_gap_left.Size = new System.Drawing.Size(50, 22);
            this.lbl_loop_gap_left.Text = "—";
            // 
            // lbl_15_05
            // 
            this.lbl_15_05.AutoSize = false;
            this.lbl_15_05.Location = new System.Drawing.Point(314, 4);
            this.lbl_15_05.Name = "lbl_15_05";
            this.lbl_15_05.Size = new System.Drawing.Size(34, 22);
            this.lbl_15_05.Text = "min";
            // 
            // lbl_16_01
            // 
            this.lbl_16_01.AutoSize = false;
            this.lbl_16_01.Location = new System.Drawing.Point(384, 540);
            this.lbl_16_01.Name = "lbl_16_01";
            this.lbl_16_01.Size = new System.Drawing.Size(360, 22);
            this.lbl_16_01.Text = "";
            this.lbl_16_01.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MainContextMenu
            // 
            this.MainContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Controller,
            this.CaptureOne,
            this.Digicamcontrol,
            this.EOSutility,
            this.Lightroom,
            this.OlympusCapture,
            this.SonyEdgeRemote});
            this.MainContextMenu.Name = "MainContextMenu";
            this.MainContextMenu.Size = new System.Drawing.Size(220, 158);
            this.MainContextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.MainContextMenu_ItemClicked);
            // 
            // Controller
            // 
            this.Controller.Name = "Controller";
            this.Controller.Size = new System.Drawing.Size(219, 22);
            this.Controller.Text = "Controller shutter";
            // 
            // CaptureOne
            // 
            this.CaptureOne.Name = "CaptureOne";
            this.CaptureOne.ShortcutKeyDisplayString = "Ctrl+K";
            this.CaptureOne.Size = new System.Drawing.Size(219, 22);
            this.CaptureOne.Text = "CaptureOne";
            // 
            // Digicamcontrol
            // 
            this.Digicamcontrol.Name = "Digicamcontrol";
            this.Digicamcontrol.ShortcutKeyDisplayString = "Space";
            this.Digicamcontrol.Size = new System.Drawing.Size(219, 22);
            this.Digicamcontrol.Text = "Digicamcontrol";
            // 
            // EOSutility
            // 
            this.EOSutility.Name = "EOSutility";
            this.EOSutility.ShortcutKeyDisplayString = "Space";
            this.EOSutility.Size = new System.Drawing.Size(219, 22);
            this.EOSutility.Text = "EOSutility";
            // 
            // Lightroom
            // 
            this.Lightroom.Name = "Lightroom";
            this.Lightroom.ShortcutKeyDisplayString = "F12";
            this.Lightroom.Size = new System.Drawing.Size(219, 22);
            this.Lightroom.Text = "Lightroom";
            // 
            // OlympusCapture
            // 
            this.OlympusCapture.Name = "OlympusCapture";
            this.OlympusCapture.ShortcutKeyDisplayString = "Enter";
            this.OlympusCapture.Size = new System.Drawing.Size(219, 22);
            this.OlympusCapture.Text = "OlympusCapture";
            // 
            // SonyEdgeRemote
            // 
            this.SonyEdgeRemote.Name = "SonyEdgeRemote";
            this.SonyEdgeRemote.ShortcutKeyDisplayString = "1";
            this.SonyEdgeRemote.Size = new System.Drawing.Size(219, 22);
            this.SonyEdgeRemote.Text = "SonyEdgeRemote";
            // 
            // sp
            // 
            this.sp.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.sp_DataReceived);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(756, 570);
            this.Controls.Add(this.grp_connect);
            this.Controls.Add(this.grp_params);
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.lbl_16_01);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "JallaRex";
            ((System.ComponentModel.ISupportInitialize)(this.txt_waiting_time)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_shutters_per_step)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_shutter_interval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_backlash)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_step_length)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_distance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_loop_times)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txt_loop_gap)).EndInit();
            this.MainContextMenu.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.MainPanel.ResumeLayout(false);
            this.pnl_distance.ResumeLayout(false);
            this.panel_by_distance.ResumeLayout(false);
            this.panel_by_distance.PerformLayout();
            this.pnl_step_length.ResumeLayout(false);
            this.grp_params.ResumeLayout(false);
            this.grp_params.PerformLayout();
            this.grp_connect.ResumeLayout(false);
            this.grp_connect.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
