/*
 * Main window logic for a motorized rail controller. The constructor wires up settings, the camera
 * trigger, the controller, the layout and the timers, and starts device discovery once the form is
 * shown, unless a connection was passed in. Connecting and failure handling put the port work on
 * senderQueue and run their follow-up through Post. A running operationId token drops results that
 * arrive too late, and devicePortGate keeps port open, close and lease handover from overlapping.
 * The compact layout methods measure the localized texts to find one strip width, and the
 * window-limit methods then pin the form to that width.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JallaRex
{
    public partial class Main : Form, Connect, IMessageFilter
    {
        /// <summary>
        /// Passing all nulls gives the normal mode: not isolated, with discovery, the default
        /// settings directory and the Windows camera platform.
        /// </summary>
        public Main() : this(null, null, null)
        {
        }

        /// <summary>
        /// A non-null connection makes the form isolated: no instance profile, no device discovery,
        /// and the serial port object is never opened or closed, because every port call checks
        /// suppliedConnection.
        /// </summary>
        internal Main(Connect connection, string settingsDirectory, ICameraPlatform cameraPlatform)
        {
            isolated = connection != null;
            useDeviceDiscovery = !isolated;
            suppliedConnection = connection;
            // The instance profile is built only when not isolated and no directory was given;
            // settings are then read from the profile's directory instead of the default store's
            // directory.
            if (!isolated && string.IsNullOrEmpty(settingsDirectory))
            {
                instanceProfile = new InstanceProfile(new SettingsStore(null).DirectoryPath);
                settingsDirectory = instanceProfile.DirectoryPath;
            }

            store = new SettingsStore(settingsDirectory);
            camera = new CameraTrigger(cameraPlatform ?? new WindowsCameraPlatform());
            // User notices go through this delegate, so every message box in this file is owned by
            // the form and uses the same caption and icon.
            notify = text => MessageBox.Show(this, text, "JallaRex",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The designer controls must exist before the steps below touch them; preferences and
            // the device type are read before the startup settings are loaded.
            InitializeComponent();
            InitializeRailPicture();
            ctrl = new Controler(cfg, this);
            BuildMenu();
            InitializeEndpointButtons();
            InitializeExperimentalLayout();
            CollectControls(this);
            ConfigureInputs();
            ReadPreferences();
            RestoreDeviceType();
            LoadStartupSettings();
            // These come after LoadStartupSettings, so whatever the settings held, the form starts
            // in mode 1 with no usable range.
            cfg.mode = 1;
            rangeReady = false;
            rangeDistance = 0d;
            loading();
            RefreshPorts();
            // When isolated, the form is ready only if the supplied connection already reports
            // connected; otherwise it stays false until a device is opened.
            connectionReady = isolated && connection.isConnected();
            // The sequence timer ticks every 40 ms; both progress timers share ProgressTick at 200
            // ms.
            sequenceTimer.Interval = 40;
            sequenceTimer.Tick += SequenceTick;
            LoopTimesTimer.Interval = 200;
            LoopGapTimer.Interval = 200;
            LoopTimesTimer.Tick += ProgressTick;
            LoopGapTimer.Tick += ProgressTick;
            // Losing activation ends any jog, so a jog cannot keep running while the form is in
            // the background; a change of mouse capture on either jog button is routed to the same
            // kind of handling.
            Deactivate += (sender, e) =>
            {
                if (jogging) StopJog();
            };
            btn_go.MouseCaptureChanged += JogCaptureChanged;
            btn_back.MouseCaptureChanged += JogCaptureChanged;
            initialized = true;
            Shown += (sender, e) =>
            {
                // Discovery waits until the window is first shown, and isolated forms skip it.
                if (!isolated) StartDeviceDiscovery(new WindowsDevicePlatform());
            };
            ChangeLanguages();
            UpdateControls();
        }

        /// <summary>
        /// Looks up the localized text for key in the current language.
        /// </summary>
        string L(string key)
        {
            return UILanguages.Text(lang, key);
        }

        /// <summary>
        /// Returns early unless a connection is ready and no close or disconnect is under way.
        /// Because it clears connectionReady, only the first failure of a connection produces a
        /// report and a message; later calls return here.
        /// </summary>
        void FailCommunication(string code, string detail)
        {
            if (!connectionReady || closing || disconnecting)
            {
                return;
            }

            TraceController("FAIL " + code + " " + detail);
            string receiverSummary = DescribeControllerFailure(code, detail);
            // The diagnostic reads as "[assembly version / port / code]".
            string version = typeof(Main).Assembly.GetName().Version + " / " + ControllerPortName();
            string diagnostic = "[" + version + " / " + code + "]";
            // UI-side state is reset at once, so controls are updated before the queued port work
            // runs.
            appliedConfiguration = null;
            CancelLocal();
            InvalidateEndpoints();
            lastMotionDirection = 0;
            connectionReady = false;
            activeDeviceKey = null;
            // The emergency stop and the port close run as one queued item. A failed stop is
            // logged but does not stop the port from being closed. There is no completion
            // callback, so the 0 or -1 result is dropped.
            senderQueue.Enqueue(() =>
            {
                try { EmergencyStop(); }
                catch (Exception ex) { store.Log("emergency-stop: " + ex.Message); }
                try { CloseDevicePort(); return 0; }
                catch (Exception) { return -1; }
            }, null);
            SetStatus("disconnected");
            UpdateControls();
            // A null report path means no report was saved, and the message then leaves out the
            // report line.
            string reportPath = SaveControllerFailure(receiverSummary);
            store.Log("controller-failure " + diagnostic + " " + detail);
            string message = L("error.communication") + "\n\n" +
                L("communication." + code) + "\n" + diagnostic;
            if (reportPath != null)
            {
                message += "\n\n" + L("communication.report") + "\n" + reportPath;
            }

            notify(message);
        }

        /// <summary>
        /// The width is the sample text width plus padding, plus one scroll-bar width for the spin
        /// buttons unless the input is a DirectInputNumericUpDown. Example: sample 30, padding 8,
        /// scroll bar 17 gives 55, or 38 for the direct-input type.
        /// </summary>
        int CompactNumericWidth(NumericUpDown input, string sample, int padding)
        {
            return TextRenderer.MeasureText(sample, input.Font).Width + padding
                + (input is DirectInputNumericUpDown ? 0 : SystemInformation.VerticalScrollBarWidth);
        }

        /// <summary>
        /// Fixes a label to exact bounds, left-aligned, with right-to-left off, so measured layouts
        /// are not changed by auto-sizing.
        /// </summary>
        static void CompactLabel(Label label, Rectangle bounds)
        {
            label.AutoSize = false;
            label.RightToLeft = RightToLeft.No;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Bounds = bounds;
        }

        static int CompactButtonHeight(Button button, int width, int minimum, int gap, float scale)
        {
            return CompactButtonHeight(button, button.Text, width, minimum, gap, scale);
        }

        /// <summary>
        /// The text may use the button width minus any image, two gaps and 8·scale, but never less
        /// than 16. Example: width 120, image 16, gap 4, scale 1 gives 88; if wrapped text measures
        /// 30 high, the result is max(minimum, 30+8+4=42).
        /// </summary>
        static int CompactButtonHeight(Button button, string caption, int width, int minimum,
            int gap, float scale)
        {
            button.AutoEllipsis = false;
            int textWidth = Math.Max(16, width
                - (button.Image == null ? 0 : button.Image.Width) - gap * 2
                - (int)Math.Round(8 * scale));
            Size text = TextRenderer.MeasureText(caption, button.Font,
                new Size(textWidth, int.MaxValue),
                TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl
                | TextFormatFlags.NoPrefix);
            return Math.Max(minimum,
                text.Height + gap * 2
                + (int)Math.Round(4 * scale));
        }

        /// <summary>
        /// Only for layout kind 2, once a strip width exists and no arrangement is running. It
        /// re-lays out when the widest device entry plus scroll bar and guard overflows the list.
        /// The guard is 4 px scaled by DPI with a floor of 5, so 5 at 96 DPI and 6 at 144 DPI.
        /// </summary>
        void EnsureCompactDeviceTextFits()
        {
            if (ExperimentalLayoutKind != 2 || compactStripWidth <= 0 || experimentArranging)
            {
                return;
            }

            int text = 0;
            foreach (object item in lst_com.Items)
            {
                text = Math.Max(text,
                    TextRenderer.MeasureText(item.ToString(), lst_com.Font).Width);
            }

            using (var graphics = CreateGraphics())
            {
                int guard = Math.Max(5, (int)Math.Round(4.0 * graphics.DpiX / 96.0));
                if (text + SystemInformation.VerticalScrollBarWidth + guard
                    > lst_com.Width)
                {
                    LayoutLocalizedControls();
                }
            }
        }

        /// <summary>
        /// Places the parameter rows, option rows, step-length row and distance panel from top to
        /// bottom. It returns the smallest content width that fits every section, growing
        /// compactWidth with Math.Max after each section is measured.
        /// </summary>
        int LayoutCompactParameters(int gap, int margin, float scale)
        {
            int inputPadding = Math.Max(8, (int)Math.Round(8 * scale));
            // One label width and one unit width serve all four rows, so they are measured from
            // the keys of every row.
            int compactLabel = CurrentTextWidth(lbl_02_01, new[]
                { "lbl_02_01", "lbl_03_01", "lbl_04_01", "lbl_05_01" });
            // The input column takes the widest of four sample-string measurements, so all four
            // inputs line up at one width.
            int compactInput = Math.Max(Math.Max(
                    CompactNumericWidth(txt_waiting_time, "99.9", inputPadding),
                    CompactNumericWidth(txt_shutters_per_step, "99", inputPadding)),
                Math.Max(CompactNumericWidth(txt_shutter_interval, "200.0", inputPadding),
                    CompactNumericWidth(txt_backlash, "220.1234", inputPadding)));
            int compactUnit = CurrentTextWidth(lbl_02_02, new[]
                { "lbl_02_02", "lbl_03_02", "lbl_04_02", "lbl_05_02" });
            // Example: margin 8, label 100, input 60, unit 30, gap 4 gives 16+100+60+30+8 = 214.
            int compactWidth = margin * 2 + compactLabel + compactInput
                + compactUnit + gap * 2;
            int rowHeight = Math.Max(txt_waiting_time.Height,
                grp_params.Font.Height + gap);
            // rowPitch adds a 12·scale gap between rows; rowHeight is at least the input height.
            int rowPitch = rowHeight + (int)Math.Round(12 * scale);
            int compactY = grp_params.Font.Height + gap;
            var labels = new[] { lbl_02_01, lbl_03_01, lbl_04_01, lbl_05_01 };
            var inputs = new[] { txt_waiting_time, txt_shutters_per_step,
                                 txt_shutter_interval, txt_backlash };
            var units = new[] { lbl_02_02, lbl_03_02, lbl_04_02, lbl_05_02 };
            // In each row the input is centred vertically within rowHeight, between its label and
            // its unit.
            for (int row = 0; row < inputs.Length; row++)
            {
                CompactLabel(labels[row], new Rectangle(
                    margin, compactY, compactLabel, rowHeight));
                inputs[row].Location = new Point(
                    margin + compactLabel + gap,
                    compactY + (rowHeight - inputs[row].Height) / 2);
                inputs[row].Width = compactInput;
                CompactLabel(units[row], new Rectangle(
                    inputs[row].Right + gap, compactY,
                    compactUnit, rowHeight));
                compactY += rowPitch;
            }

            int modeLabel = CurrentTextWidth(lbl_06_01, new[] { "lbl_06_01" });
            int modeText = CurrentTextWidth(chk_e2e, new[] { "chk_e2e" });
            // An option's width is the wider of its two checkbox texts plus the check glyph and
            // one gap.
            int modeOptions = Math.Max(
                modeText,
                CurrentTextWidth(chk_by_distance, new[] { "chk_by_distance" }))
                + SystemInformation.MenuCheckSize.Width + gap;
            int effectLabel = CurrentTextWidth(lbl_07_01, new[] { "lbl_07_01" });
            int effectText = CurrentTextWidth(chk_beep, new[] { "chk_beep" });
            int effectOptions = Math.Max(
                effectText,
                CurrentTextWidth(chk_return, new[] { "chk_return" }))
                + SystemInformation.MenuCheckSize.Width + gap;
            // The content must fit each group label followed by one option; a second option that
            // does not fit is stacked later by PlaceCompactOptions.
            compactWidth = Math.Max(compactWidth,
                margin * 2 + Math.Max(modeLabel + gap + modeOptions,
                    effectLabel + gap + effectOptions));

            int shortestLabel =
                CurrentTextWidth(lbl_08_01, new[] { "lbl_08_01" });
            // The step-length panel is sized from a sample, and the text box fills the panel's
            // client width.
            pnl_step_length.Width = CompactNumericWidth(
                txt_step_length, "1999.99999999", inputPadding);
            txt_step_length.Width = pnl_step_length.ClientSize.Width;
            lst_step_unit.Width = CurrentTextWidth(lst_step_unit,
                new[] { "unit.fast", "unit.slow" })
                + SystemInformation.VerticalScrollBarWidth + gap * 2;
            compactWidth = Math.Max(compactWidth,
                margin * 2 + shortestLabel
                + pnl_step_length.Width + lst_step_unit.Width + gap * 2);

            int distanceLabel = CurrentTextWidth(
                lbl_09_01, new[] { "lbl_09_01", "lbl_10_01" });
            // The distance sample string depends on distanceInMillimeters, so the field's width
            // follows the chosen unit.
            pnl_distance.Width = CompactNumericWidth(txt_distance,
                distanceInMillimeters ? "3999999.99999999" : "3999999999.99999", inputPadding);
            txt_distance.Width = pnl_distance.ClientSize.Width;
            lst_distance_unit.Width = CurrentTextWidth(lst_distance_unit,
                new[] { "lbl_09_02", "lbl_11_02" })
                + SystemInformation.VerticalScrollBarWidth + gap * 2;
            int distanceTail = Math.Max(lst_distance_unit.Width,
                CurrentTextWidth(lbl_10_02, new[] { "lbl_10_02" }));
            compactWidth = Math.Max(compactWidth,
                margin * 2 + distanceLabel + pnl_distance.Width
                + distanceTail + gap * 2);

            // Both buttons get one width, measured from both captions' keys.
            btn_connect.Width = btn_disconnect.Width =
                CurrentTextWidth(btn_connect,
                    new[] { "btn_connect", "btn_disconnect" }) + gap * 2;
            int deviceLabel = CurrentTextWidth(lbl_01, new[] {
                useDeviceDiscovery ? "device.label" : "lbl_01" });
            // With discovery, the device column is measured from the status texts; otherwise from
            // a port-name sample. The current list items can only widen it.
            int deviceControl = useDeviceDiscovery
                ? CurrentTextWidth(lst_com, new[] {
                    "device.name", "device.scanning", "device.none" })
                : TextRenderer.MeasureText("COM1000", lst_com.Font).Width;
            foreach (object item in lst_com.Items)
            {
                deviceControl = Math.Max(deviceControl,
                    TextRenderer.MeasureText(item.ToString(), lst_com.Font).Width);
            }
            deviceControl += SystemInformation.VerticalScrollBarWidth + gap;
            compactWidth = Math.Max(compactWidth, margin * 2 + deviceLabel
                + deviceControl + btn_connect.Width + gap * 2);
            CompactLabel(lbl_01, new Rectangle(margin, lbl_01.Top, deviceLabel,
                Math.Max(lbl_01.Height, lbl_01.Font.Height + gap)));
            lst_com.Left = lbl_01.Right + gap;
            // The content width is the larger of the measured width and 80% of the legacy width
            // minus frame, scroll bar and margins. Example: legacy 600, frame 16, scroll bar 17,
            // margin 8 gives 480−16−17−16 = 431.
            int compactContentWidth = Math.Max(compactWidth,
                (int)Math.Round(compactLegacyWidth * 0.8)
                - compactFrameWidth  - SystemInformation.VerticalScrollBarWidth
                - margin * 2);

            // Each call returns the bottom of its second option, which becomes the next free y;
            // 8·scale separates the groups.
            int top = PlaceCompactOptions(
                lbl_06_01, chk_e2e, chk_by_distance,
                "lbl_06_01", "chk_e2e", "chk_by_distance",
                compactY, compactContentWidth, rowHeight, gap, margin);
            top += (int)Math.Round(8 * scale);
            top = PlaceCompactOptions(
                lbl_07_01, chk_beep, chk_return,
                "lbl_07_01", "chk_beep", "chk_return",
                top, compactContentWidth, rowHeight, gap, margin);
            top += (int)Math.Round(8 * scale);

            CompactLabel(lbl_08_01, new Rectangle(margin, top,
                shortestLabel, rowHeight));
            pnl_step_length.Location = new Point(
                lbl_08_01.Right + gap,
                top + (rowHeight - pnl_step_length.Height) / 2);
            lst_step_unit.Location = new Point(
                pnl_step_length.Right + gap,
                top + (rowHeight - lst_step_unit.Height) / 2);
            top += rowHeight + gap;

            panel_by_distance.Location = new Point(margin, top);
            // These bounds are relative to panel_by_distance: the distance row sits at y 0 and the
            // steps row at rowPitch.
            CompactLabel(lbl_09_01, new Rectangle(0, 0,
                distanceLabel, rowHeight));
            CompactLabel(lbl_10_01, new Rectangle(0, rowPitch,
                distanceLabel, rowHeight));
            pnl_distance.Location = new Point(distanceLabel + gap,
                (rowHeight - pnl_distance.Height) / 2);
            lst_distance_unit.Location = new Point(
                pnl_distance.Right + gap,
                (rowHeight - lst_distance_unit.Height) / 2);
            txt_steps.Bounds = new Rectangle(
                pnl_distance.Left, rowPitch, pnl_distance.Width, rowHeight);
            CompactLabel(lbl_10_02, new Rectangle(
                pnl_distance.Right + gap, rowPitch,
                distanceTail, rowHeight));
            // The panel is sized to hold both rows and the wider of the unit list and the steps
            // label.
            panel_by_distance.Size = new Size(
                distanceLabel + gap * 2 + pnl_distance.Width + distanceTail,
                rowPitch + rowHeight);
            return compactWidth;
        }

        /// <summary>
        /// Puts the label at the margin and the two options to its right. The second option moves
        /// under the first when both would exceed width. Example: optionLeft 80, first 90, gap 4,
        /// second 100, margin 8 needs 282; with width 250 the second goes to optionLeft at
        /// top+rowHeight+gap.
        /// </summary>
        int PlaceCompactOptions(
            Label label, ButtonBase first, ButtonBase second,
            string labelKey, string firstKey, string secondKey,
            int top, int width, int rowHeight, int gap, int margin)
        {
            int labelWidth = CurrentTextWidth(label, new[] { labelKey });
            int optionFrame = SystemInformation.MenuCheckSize.Width + gap;
            int firstWidth = CurrentTextWidth(first, new[] { firstKey })
                + optionFrame;
            int secondWidth = CurrentTextWidth(second, new[] { secondKey })
                + optionFrame;
            CompactLabel(label, new Rectangle(
                margin, top, labelWidth, rowHeight));
            int optionLeft = label.Right + gap;

            first.AutoSize = second.AutoSize = false;
            first.Bounds = new Rectangle(
                optionLeft, top, firstWidth, rowHeight);
            bool stacked = optionLeft + firstWidth + gap + secondWidth + margin
                > width;
            second.Bounds = new Rectangle(
                stacked ? optionLeft : first.Right + gap,
                stacked ? top + rowHeight + gap : top,
                secondWidth, rowHeight);
            return second.Bottom;
        }

        /// <summary>
        /// Edits the min/max record that data points to, in place. The maximized size becomes strip
        /// width by working-area height. The maximized position is the current left edge clamped so
        /// the strip stays inside the working area, stored relative to the screen origin. The
        /// tracking width is fixed by setting min and max to the strip width.
        /// </summary>
        private void ApplyCompactWindowLimits(IntPtr data)
        {
            if (ExperimentalLayoutKind != 2 || compactStripWidth <= 0
                || data == IntPtr.Zero)
            {
                return;
            }

            Screen screen = Screen.FromHandle(Handle);
            Rectangle work = screen.WorkingArea;
            Rectangle bounds = screen.Bounds;
            var info = (CompactMinMaxInfo)Marshal.PtrToStructure(
                data, typeof(CompactMinMaxInfo));
            // Example: work area 0–1920, strip 400, Left 1700 gives min(1700, 1520) = 1520.
            int left = Math.Max(work.Left, Math.Min(Left,
                work.Right - compactStripWidth));
            info.MaxSize = new Point(compactStripWidth, work.Height);
            info.MaxPosition = new Point(left - bounds.Left, work.Top - bounds.Top);
            info.MinTrackSize.X = info.MaxTrackSize.X = compactStripWidth;
            info.MaxTrackSize.Y = work.Height;
            Marshal.StructureToPtr(info, data, false);
        }

        private void SizeCompactWindow(int clientWidth, int contentHeight,
            float scale)
        {
            // The frame width is taken once, from the first call, and reused by later layouts and
            // by the 80% legacy width calculation.
            if (compactFrameWidth == 0)
            {
                compactFrameWidth = Width - ClientSize.Width;
            }

            compactStripWidth = clientWidth + compactFrameWidth;
            Rectangle work = Screen.FromControl(this).WorkingArea;
            int chromeHeight = Height - ClientSize.Height;
            int frameReserve = (int)(20 * scale);
            // The minimum height is 400·scale, but never more than the working-area height.
            int floor = Math.Min(work.Height, (int)(400 * scale));
            // Clearing MaximumSize first lets the new MinimumSize be set without clashing with an
            // older, narrower maximum.
            MaximumSize = Size.Empty;
            MinimumSize = new Size(compactStripWidth, floor);
            MaximumSize = new Size(compactStripWidth, work.Height);
            if (WindowState == FormWindowState.Maximized)
            {
                // The hard width must win even when Maximized is remembered.
                int compactLeft = Math.Max(work.Left,
                    Math.Min(Left, work.Right - compactStripWidth));
                SetCompactWindowPos(Handle, IntPtr.Zero, compactLeft, work.Top,
                    compactStripWidth, work.Height, 0x0010 | 0x0004);
            }
            else
            {
                // The client height is the content plus menu and status bar, capped at the working
                // height minus chrome and a 20·scale reserve, with the cap never below 320.
                ClientSize = new Size(clientWidth, Math.Min(
                    contentHeight + topMenu.Height + statusBar.Height,
                    Math.Max(320, work.Height - chromeHeight - frameReserve)));
            }
        }

        /// <summary>
        /// The serial port is closed only when no connection was supplied. The lease is released in
        /// finally even if Close throws, and the field is cleared before Dispose, so a second call
        /// finds nothing to release.
        /// </summary>
        void CloseDevicePort()
        {
            lock (devicePortGate)
            {
                try
                {
                    if (suppliedConnection == null && sp.IsOpen) sp.Close();
                }
                finally
                {
                    ResourceLease lease = activePortLease;
                    activePortLease = null;
                    if (lease != null) lease.Dispose();
                }
            }
        }

        /// <summary>
        /// Ignores the choice while not connected, while another action runs, or when the same
        /// device is picked again.
        /// </summary>
        void DeviceSelectionCommitted(object sender, EventArgs e)
        {
            if (!connectionReady || taskActive || manualBusy || jogging
                || disconnecting || closing) return;
            var choice = lst_com.SelectedItem as DeviceChoice;
            if (choice == null ||
                string.Equals(choice.Device.Key, activeDeviceKey,
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            ConnectSelectedDevice();
        }

        void ConnectSelectedDevice()
        {
            // Input values are captured here, before queueing, so the queued work uses the values
            // from the moment of connecting.
            if (manualBusy || taskActive || jogging || disconnecting || closing) return;
            string port = SelectedDevicePort();
            if (string.IsNullOrEmpty(port))
            {
                notify(L("error.no-port"));
                return;
            }

            var choice = lst_com.SelectedItem as DeviceChoice;
            // A device marked in use is refused unless it is the one already connected.
            if (choice != null && choice.Device.InUse && (!connectionReady
                || !string.Equals(choice.Device.Key, activeDeviceKey,
                    StringComparison.OrdinalIgnoreCase)))
            {
                RenderDeviceChoices();
                notify(L("device.busy-error"));
                return;
            }

            string key = choice == null ? null : choice.Device.Key;
            MotorSelection targetMotor = motor;
            Exception calibrationError = null;
            int stepUnit = lst_step_unit.SelectedIndex;
            double stepLength = (double)txt_step_length.Value;
            decimal backlash = txt_backlash.Value;
            bool wasConnected = isConnected();
            manualBusy = disconnecting = true;
            UpdateControls();
            // Each connect increments operationId. The queued work and its callback stop as soon
            // as another operation has started or the form is closing.
            int token = ++operationId;
            senderQueue.Enqueue(() =>
            {
                lock (devicePortGate)
                {
                    ResourceLease lease = null;
                    try
                    {
                        // Results: -1 for a stale operation or an open failure, -2 when no port
                        // lease is available, -3 when stopping the current connection failed, -4
                        // when the motor parameters were rejected, and 0 for success.
                        if (token != operationId || closing || runtimeDisposed) return -1;
                        lease = ResourceLease.TryPort(port);
                        if (lease == null) return -2;
                        if (token != operationId || closing || runtimeDisposed)
                        {
                            lease.Dispose();
                            return -1;
                        }
                        try
                        {
                            if (key != null) targetMotor = MotorForConnection(key);
                            CheckMotorParameters(targetMotor, stepUnit, stepLength, backlash);
                        }
                        catch (Exception ex)
                        {
                            calibrationError = ex;
                            lease.Dispose();
                            return -4;
                        }
                        // An existing connection is stopped before switching, and a failed stop is
                        // reported as a communication failure.
                        if (wasConnected && ctrl.stop() < 0)
                        {
                            lease.Dispose();
                            return -3;
                        }
                        if (token != operationId || closing || runtimeDisposed)
                        {
                            lease.Dispose();
                            return -1;
                        }

                        // Ownership of the lease moves to activePortLease, and the local is nulled
                        // so the catch does not dispose it. CloseDevicePort first releases the
                        // previous lease, taking the same lock again on this thread.
                        connectionReady = false;
                        CloseDevicePort();
                        activePortLease = lease;
                        lease = null;
                        if (suppliedConnection == null)
                        {
                            sp.PortName = port;
                            sp.Open();
                            sp.DiscardInBuffer();
                        }
                        else if (!suppliedConnection.isConnected())
                        {
                            throw new InvalidOperationException("Disconnected test transport");
                        }
                        return 0;
                    }
                    catch (Exception ex)
                    {
                        store.Log("serial-open: " + ex);
                        if (lease != null) lease.Dispose();
                        try { CloseDevicePort(); } catch (Exception cleanupEx) { store.Log("serial-open-cleanup: " + cleanupEx); }
                        return -1;
                    }
                }
            }, result => Post(() =>
            {
                if (token != operationId || closing) return;
                    manualBusy = disconnecting = false;
                    if (result == -2)
                    {
                        RenderDeviceChoices();
                        UpdateControls();
                        notify(L("device.busy-error"));
                        return;
                    }
                    if (result == -4)
                    {
                        RenderDeviceChoices();
                        UpdateControls();
                        ShowError(calibrationError);
                        return;
                    }
                    if (result == -3)
                    {
                        CommunicationFailed();
                        return;
                    }
                    // Every remaining result resets motion and endpoint state, because the old
                    // port was or may have been closed.
                    CancelLocal();
                    InvalidateEndpoints();
                    lastMotionDirection = 0;
                    appliedConfiguration = null;
                    if (result < 0)
                    {
                        connectionReady = false;
                        activeDeviceKey = null;
                        SetStatus("disconnected");
                        UpdateControls();
                        notify(L("error.open-port"));
                        return;
                    }

                    connectionReady = true;
                    activeDeviceKey = lastDeviceKey = key;
                    ApplyMotor(targetMotor);
                    if (key != null)
                    {
                        try { SaveMotor(key, targetMotor); }
                        catch (Exception ex) { store.Log("device type save: " + ex.Message); ShowError(ex); }
                    }
                    SetStatus("connected");
                    RenderDeviceChoices();
                    // After a successful connect, valid inputs are sent through a controller built
                    // on a clone of cfg, and manualBusy stays set until the send completes.
                    if (CommitInputs(false))
                    {
                        manualBusy = true;
                        UpdateControls();
                        var prepared = new Controler(cfg.Clone(), this);
                        SendConfiguration(prepared, delegate { manualBusy = false; UpdateControls(); });
                    }
                    else UpdateControls();
                }));
        }
        /// <summary>
        /// Titles change only for the experimental layouts. The device shown is the part of the key
        /// after the last '|', or the whole key when there is no '|', since LastIndexOf returns -1.
        /// Instance numbers above 1 are appended.
        /// </summary>
        private void UpdateConnectionTitle()
        {
            if (ExperimentalLayoutKind == 0)
            {
                return;
            }

            string baseTitle = ExperimentalLayoutKind == 1
                ? "JallaRex — " + ExperimentText("paged")
                : "JallaRex " + ExperimentText("vertical");
            baseTitle += " 1.0.59 — " + (cfg.KnobPitch == 0m ? "Rail" : "Micromate");
            if (connectionReady && activeDeviceKey != null)
            {
                baseTitle += " — " + activeDeviceKey.Substring(
                    activeDeviceKey.LastIndexOf('|') + 1);
            }
            if (instanceProfile != null && instanceProfile.Number > 1)
            {
                baseTitle += " — #" + instanceProfile.Number;
            }
            Text = baseTitle;
        }
    }
}
