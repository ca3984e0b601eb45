/*
 * Gives the main window its drawn action-button icons, a rail picture that animates only while the
 * rail moves, an auto-backlash menu, and a record of controller traffic for failure reports. Icons
 * are drawn at the current DPI and cached until the wanted size changes. Rail motion is tracked
 * under one lock as a serial, expected feedback, session and operation. BeginRailMotion runs
 * before a write, CompleteRailMotionWrite gets the write result, and AcceptRailMotionFeedback gets
 * the device's reply. Each step that changes the state sends UpdateRailAnimation through Post.
 * Controller messages go into a 128-entry trace, which DescribeControllerFailure puts into the
 * text report that SaveControllerFailure writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace JallaRex
{
    public partial class Main : Form, Connect, IMessageFilter
    {
        /// <summary>
        /// These are indexes into the array from ActionButtons. DrawActionIcon also uses them as
        /// icon kinds, so 1, 3 and 5 (single step forward, forward and shutter) are the kinds that
        /// have no constant of their own.
        /// </summary>
        private const int IconOneBack = 0;
        private const int IconBack = 2;
        private const int IconStart = 4;
        private const int IconStop = 6;

        /// <summary>
        /// Cached icons, one per action button in ActionButtons order. actionIconSize is the pixel
        /// height they were drawn at.
        /// </summary>
        private Bitmap[] actionIcons;
        private int actionIconSize;
        private PictureBox railPicture;
        private Image railAnimation;
        private Bitmap railStill;
        /// <summary>
        /// railMotionLock guards the five railMotion fields below, because writes, feedback and the
        /// UI all reach them.
        /// </summary>
        private readonly object railMotionLock = new object();
        /// <summary>
        /// Each BeginRailMotion, accepted feedback and clear raises this, so a write result that
        /// arrives for an older serial is ignored.
        /// </summary>
        private long railMotionSerial;
        private int railMotionExpected;
        private int railMotionSession;
        private int railMotionGeneration;
        private bool railMotionActive;
        private ToolStripMenuItem autoBacklashMenu;
        private ToolStripMenuItem autoBacklashOnMenu;
        private ToolStripMenuItem autoBacklashOffMenu;
        private bool autoBacklash;
        private readonly object controllerTraceGate = new object();
        /// <summary>
        /// Ring buffer of timestamped controller messages, capped at 128 entries, read under
        /// controllerTraceGate when a failure report is built.
        /// </summary>
        private readonly Queue<string> controllerTrace = new Queue<string>();
        /// <summary>
        /// Code and detail of the most recent rejected controller write, set by
        /// RejectControllerWrite.
        /// </summary>
        private string controllerWriteFailureCode;
        private string controllerWriteFailureDetail;
        private int compactStripWidth;
        private int compactFrameWidth;
        private int compactLegacyWidth;
        private ResourceLease activePortLease;
        private readonly object devicePortGate = new object();
        private readonly Settings cfg = new Settings();
        private readonly Counter counter = new Counter();
        private readonly TriggerFrameParser receiver = new TriggerFrameParser(0xF7);
        private readonly TriggerFrameParser forwardReceiver = new TriggerFrameParser(0xF5);
        private readonly TriggerFrameParser backwardReceiver = new TriggerFrameParser(0xF6);
        private readonly CommandQueue senderQueue = new CommandQueue();
        private readonly CommandQueue cameraQueue = new CommandQueue();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// When set, this replaces the serial port as the controller link, and ControllerPortName
        /// reports it as "test-transport".
        /// </summary>
        private readonly Connect suppliedConnection;
        private readonly SettingsStore store;
        private readonly InstanceProfile instanceProfile;
        private readonly CameraTrigger camera;
        private readonly System.Windows.Forms.Timer sequenceTimer = new System.Windows.Forms.Timer();
        private readonly Dictionary<string, Control> controls = new Dictionary<string, Control>();
        private readonly CycleSchedule schedule = new CycleSchedule();
        private Controler ctrl;
        private MenuStrip topMenu;
        private ToolStripMenuItem languageMenu;
        private ToolStripMenuItem chineseMenu;
        private ToolStripMenuItem englishMenu;
        private ToolStripMenuItem connectionMenu;
        private ToolStripMenuItem refreshMenu;
        private readonly List<ToolStripMenuItem> languageItems = new List<ToolStripMenuItem>();
        private ToolStripMenuItem triggerMenu;
        private ToolStripMenuItem customKeyboardMenu;
        private ToolStripMenuItem configureKeyboardMenu;
        private ToolStripMenuItem testTriggerMenu;
        private Label triggerPreviewHint;
        private KeyboardAction keyboardAction;
        private StatusStrip statusBar;
        private ToolStripStatusLabel statusText;
        private ToolTip tips;
        private int lang;
        private bool followSystemLanguage;
        private string path;
        private string currentMenu;
        private string statusKey;
        private bool initialized;
        private bool updatingUi;
        private bool taskActive;
        private bool running;
        private bool waiting;
        private bool manualBusy;
        private bool jogging;
        private bool jogBackwards;
        private bool rangeReady;
        private bool closeAllowed;
        private bool runtimeDisposed;
        private bool compensationActive;
        private int manualStepPreviousDirection;
        private int jogPreviousDirection;
        private volatile bool jogMotionSent;
        private bool loopSessionActive;
        private volatile bool connectionReady;
        private volatile bool closing;
        private volatile bool disconnecting;
        private int operationId;
        private int loopsRemaining;
        private int lastUnit;
        private volatile int sessionId;
        private double runStarted;
        private double estimatedEnd;
        private double delayedUntil;
        private double rangeDistance;
        private Action delayedAction;
        private Settings markedSettings;
        private Action<string> notify;
        /// <summary>
        /// Port enumeration is kept as a delegate, so another source can replace
        /// SerialPort.GetPortNames.
        /// </summary>
        private Func<string[]> portNames = SerialPort.GetPortNames;
        private readonly bool isolated;
        private string appliedConfiguration;
        private volatile bool manualStepPending;
        private bool manualStepBackwards;
        private int manualStepGeneration;
        private IContainer components;
        internal Label txt_total_time;
        internal GroupBox grp_connect;
        internal ComboBox lst_com;
        internal Button btn_connect;
        internal Label txt_total_distance;
        internal Button btn_shutter;
        internal Button btn_start;
        internal Button btn_go;
        internal Button btn_back;
        internal Button btn_one_back;
        internal Button btn_one_go;
        internal GroupBox grp_params;
        internal ComboBox lst_step_unit;
        internal Button btn_save;
        internal NumericUpDown txt_step_length;
        internal CheckBox chk_return;
        internal NumericUpDown txt_shutter_interval;
        internal CheckBox chk_beep;
        internal NumericUpDown txt_waiting_time;
        internal NumericUpDown txt_shutters_per_step;
        private SerialPort sp;
        private RadioButton chk_by_distance;
        private RadioButton chk_e2e;
        internal TextBox txt_steps;
        internal NumericUpDown txt_distance;
        private LinkLabel btn_load;
        private OpenFileDialog dlg_open;
        private SaveFileDialog dlg_save;
        private LinkLabel btn_save_as;
        internal Label lbl_13_02;
        private Panel panel_by_distance;
        internal Button btn_stop;
        internal Button btn_check;
        internal Button btn_mark_end;
        private System.Windows.Forms.Timer LoopTimesTimer;
        private ContextMenuStrip MainContextMenu;
        private ToolStripMenuItem Controller;
        private ToolStripMenuItem CaptureOne;
        private ToolStripMenuItem Digicamcontrol;
        private ToolStripMenuItem EOSutility;
        private ToolStripMenuItem Lightroom;
        private ToolStripMenuItem OlympusCapture;
        private ToolStripMenuItem SonyEdgeRemote;
        private Panel MainPanel;
        private Panel panel1;
        private NumericUpDown txt_loop_gap;
        private NumericUpDown txt_loop_times;
        internal CheckBox chk_loop;
        private NumericUpDown txt_backlash;
        internal Label lbl_15_03;
        internal Label lbl_14_02;
        internal Label lbl_15_01;
        internal Label lbl_15_02;
        internal Label lbl_loop_times_left;
        internal Label lbl_loop_gap_left;
        internal Label lbl_15_05;
        internal Label lbl_03_02;
        internal Label lbl_02_02;
        internal Label lbl_05_02;
        internal Label lbl_01;
        internal Label lbl_02_01;
        internal Label lbl_03_01;
        internal Label lbl_05_01;
        internal Label lbl_04_01;
        internal Label lbl_04_02;
        internal Label lbl_11_01;
        internal Label lbl_06_01;
        internal Label lbl_16_01;
        internal Label lbl_09_01;
        internal Label lbl_08_01;
        internal Label lbl_13_01;
        internal Label lbl_16_02;
        internal Label lbl_07_01;
        internal Label lbl_09_02;
        internal Label lbl_10_01;
        internal Label lbl_10_02;
        internal Label lbl_16_03;
        internal Label lbl_11_02;
        internal Label lbl_12_01;
        internal Label lbl_14_01;
        internal Button btn_disconnect;
        internal Button btn_mark_start;
        private Label lbl_16_04;
        private Panel panel2;
        internal Label lbl_12_04;
        internal Label lbl_12_03;
        internal Label lbl_12_02;
        private System.Windows.Forms.Timer LoopGapTimer;
        private Panel pnl_step_length;
        private Panel pnl_distance;
        internal Label lbl_loop_gap;
        internal Label lbl_loop_times;
        private bool useDeviceDiscovery;
        private bool deviceScanBusy;
        private bool deviceRescanRequested;
        private bool retryDevices;
        private volatile bool deviceDiscoveryClosing;
        private readonly CommandQueue deviceQueue = new CommandQueue();
        private readonly System.Windows.Forms.Timer deviceTimer = new System.Windows.Forms.Timer();
        private readonly System.Windows.Forms.Timer deviceChangeTimer = new System.Windows.Forms.Timer();
        private readonly HashSet<string> removedDevicePorts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private int deviceChangeVersion;
        private DeviceDiscovery deviceDiscovery;
        private UsbSerialDevice[] verifiedDevices = new UsbSerialDevice[0];
        private string activeDeviceKey;
        private string lastDeviceKey;
        private ToolStripMenuItem deviceTypeMenu;
        private ToolStripMenuItem railMenu;
        private ToolStripMenuItem micromateMenu;
        private MotorSelection motor = new MotorSelection(false, 0.2m);
        private XElement lastMotorPreference;
        private string motorDirectory;
        private ToolStripMenuItem settingsMenu;
        private ToolStripMenuItem directionMenu;
        private ToolStripMenuItem forwardDirectionMenu;
        private ToolStripMenuItem reverseDirectionMenu;
        private volatile bool reverseDirection;
        private ComboBox lst_distance_unit;
        private bool distanceInMillimeters;
        private Button btn_goto_start;
        private Button btn_goto_end;
        private bool endpointPositionKnown;
        private bool endpointRangeKnown;
        private long endpointPosition;
        private long endpointEnd;
        private int endpointReferenceDirection;
        private int endpointEndDirection;
        private int lastMotionDirection;
        private ExperimentViewport experimentViewport;
        private Panel experimentParameters;
        private Panel experimentControls;
        private Button experimentNext;
        private Button experimentPrevious;
        private Label experimentHeading;
        private bool experimentControlPageActive;
        private bool experimentArranging;
        private bool? experimentDistanceLayout;
        private volatile int hostExpected;
        private volatile int hostRequest;
        private Action hostCompleted;
        private Settings hostSettings;
        private int hostSteps;
        private int hostShots;
        private long hostReturnPulses;
        private long hostMovedPulses;
        private int hostStartDirection;
        private bool suppressUnsolicitedShutters;
        private readonly Dictionary<Control, int> localizedBaseTops = new Dictionary<Control, int>();
        private int localizedBaseGroupHeight;
        private bool? loopLayoutExpanded;
        private Panel manualMultiplierPanel;
        private Label manualMultiplierLabel;
        private RadioButton[] manualMultiplierChoices;
        private int manualStepMultiplier = 1;
        private int manualStepCount;
        private bool updatingManualMultiplier;
        private volatile int manualStepRequest;
        private long manualStepRemainingPulses;
        private int manualStepChunkPulses;
        private Settings manualStepSettings;
        private readonly ToolStripMenuItem motionShortcutsMenu = new ToolStripMenuItem { Name = "motionShortcutsMenu" };
        private readonly ToolStripMenuItem motionShortcutsOn = new ToolStripMenuItem { Name = "motionShortcutsOn" };
        private readonly ToolStripMenuItem motionShortcutsOff = new ToolStripMenuItem { Name = "motionShortcutsOff" };
        private readonly ToolStripLabel[] motionKeyLabels = { new ToolStripLabel(), new ToolStripLabel(), new ToolStripLabel(), new ToolStripLabel() };
        private bool motionShortcutsEnabled;
        private bool motionMenuActive;
        private Keys keyboardJogArrow;
        private bool manualParameterAppearance;
        private bool parameterAppearanceDirty;
        private PictureBox parameterReadOnlyView;
        private SavedSetupStore setupStore;
        private string currentSetupName;
        private ToolStripMenuItem saveSetupMenu;
        private ToolStripMenuItem loadSetupMenu;
        private ToolStripMenuItem toolsMenu;
        private ToolStripMenuItem stepCalculatorMenu;
        private ToolStripMenuItem macroCalculatorMenu;
        private ToolStripMenuItem microCalculatorMenu;
        private ToolStripMenuItem virtualMouseMenu;
        private ToolStripMenuItem configureMouseMenu;
        private VirtualMouseTarget mouseTarget;

        /// <summary>
        /// Win32 SetWindowPos, imported under a different managed name.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetCompactWindowPos(IntPtr window, IntPtr after, int x, int y, int width, int height, uint flags);

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
        private static extern uint SetThreadExecutionState(uint flags);

        /// <summary>
        /// The order here sets each button's icon kind: 0 single back, 1 single forward, 2 back, 3
        /// forward, 4 start, 5 shutter, 6 stop. DrawActionIcon and DisposeActionIcons depend on
        /// this order.
        /// </summary>
        private Button[] ActionButtons()
        {
            return new Button[] { btn_one_back, btn_one_go, btn_back, btn_go, btn_start, btn_shutter, btn_stop };
        }

        private void RefreshActionIcons()
        {
            // The icon size is 24 px at 96 DPI, scaled by DPI and at least 16. It is then shrunk
            // to fit the shortest button with a margin that also scales with DPI. At 144 DPI the
            // scale is 1.5, so the start size is 36. A button with a client height of 40 gives 40
            // − 12 = 28, so 28 is used.
            Button[] buttons = ActionButtons();
            float scale;
            using (Graphics graphics = CreateGraphics()) scale = graphics.DpiX / 96.0f;
            int size = Math.Max(16, (int)Math.Round(24.0f * scale));
            foreach (Button button in buttons)
                size = Math.Min(size, Math.Max(16, button.ClientSize.Height - (int)Math.Round(8.0f * scale)));
            // Rebuilds only when nothing is cached or the wanted size changed, so repeated layout
            // passes reuse the bitmaps.
            if (actionIcons != null && actionIconSize == size) return;
            // The old bitmaps are released before the new ones are assigned. DisposeActionIcons
            // also detaches them from the buttons first.
            DisposeActionIcons();
            actionIconSize = size;
            actionIcons = new Bitmap[buttons.Length];
            for (int kind = 0; kind < buttons.Length; kind++)
            {
                actionIcons[kind] = DrawActionIcon(kind, size);
                buttons[kind].Image = actionIcons[kind];
                buttons[kind].TextImageRelation = TextImageRelation.ImageBeforeText;
                buttons[kind].ImageAlign = ContentAlignment.MiddleCenter;
                buttons[kind].TextAlign = ContentAlignment.MiddleCenter;
            }
        }

        private static Bitmap DrawActionIcon(int kind, int size)
        {
            // The bitmap is wider than the icon by a blank gap on the right, which separates the
            // glyph from the button text. For size 28 the gap is 7, so the bitmap is 35×28.
            int gap = Math.Max(4, (int)Math.Round(size / 4.0f));
            Bitmap bitmap = new Bitmap(size + gap, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Stop and start each get their own colour, and every other kind shares a third.
                Color color = kind == IconStop
                    ? Color.FromArgb(202, 68, 68)
                    : kind == IconStart ? Color.FromArgb(35, 137, 91) : Color.FromArgb(42, 108, 160);
                using (Pen pen = new Pen(color, 2.0f))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    // All shapes are drawn in a 24×24 design grid, and this transform scales them
                    // to the real pixel size.
                    graphics.ScaleTransform(size / 24.0f, size / 24.0f);
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    // Kinds 0–3 are the motion arrows.
                    if (kind < IconStart)
                    {
                        // The backward kinds are the forward drawings mirrored across the 24-unit
                        // grid. The translate comes before the flip, so the mirrored shape stays
                        // inside 0..24 and out of the gap.
                        if (kind == IconOneBack || kind == IconBack)
                        {
                            graphics.TranslateTransform(24.0f, 0.0f);
                            graphics.ScaleTransform(-1.0f, 1.0f);
                        }
                        // Kinds 0 and 1 draw an arrow up to a bar for a single step. Kinds 2 and 3
                        // draw two chevrons for continuous motion.
                        if (kind < IconBack)
                        {
                            graphics.DrawLine(pen, 5, 12, 15, 12);
                            graphics.DrawLines(pen, new[] { new PointF(10, 7), new PointF(15, 12), new PointF(10, 17) });
                            graphics.DrawLine(pen, 20, 6, 20, 18);
                        }
                        else
                        {
                            graphics.DrawLines(pen, new[] { new PointF(5, 6), new PointF(11, 12), new PointF(5, 18) });
                            graphics.DrawLines(pen, new[] { new PointF(12, 6), new PointF(18, 12), new PointF(12, 18) });
                        }
                    }
                    else if (kind == IconStart)
                    {
                        PointF[] play = { new PointF(7, 4.5f), new PointF(19, 12), new PointF(7, 19.5f) };
                        // The triangle is filled and then outlined with the round-joined pen,
                        // which softens its corners.
                        using (Brush brush = new SolidBrush(pen.Color)) graphics.FillPolygon(brush, play);
                        graphics.DrawPolygon(pen, play);
                    }
                    else if (kind == IconStop)
                    {
                        // A filled square from 5 to 19 whose corners are arcs of radius 2.
                        using (GraphicsPath dot = new GraphicsPath())
                        using (Brush brush = new SolidBrush(pen.Color))
                        {
                            dot.AddArc(5, 5, 4, 4, 180.0f, 90.0f);
                            dot.AddArc(15, 5, 4, 4, 270.0f, 90.0f);
                            dot.AddArc(15, 15, 4, 4, 0.0f, 90.0f);
                            dot.AddArc(5, 15, 4, 4, 90.0f, 90.0f);
                            dot.CloseFigure();
                            graphics.FillPath(brush, dot);
                        }
                    }
                    else
                    {
                        using (GraphicsPath body = new GraphicsPath())
                        {
                            body.AddLine(5, 7, 8, 7);
                            body.AddLine(8, 7, 10, 4);
                            body.AddLine(10, 4, 14, 4);
                            body.AddLine(14, 4, 16, 7);
                            body.AddLine(16, 7, 19, 7);
                            body.AddArc(17, 7, 4, 4, 270.0f, 90.0f);
                            body.AddLine(21, 9, 21, 18);
                            body.AddArc(17, 16, 4, 4, 0.0f, 90.0f);
                            body.AddLine(19, 20, 5, 20);
                            body.AddArc(3, 16, 4, 4, 90.0f, 90.0f);
                            body.AddLine(3, 18, 3, 9);
                            body.AddArc(3, 7, 4, 4, 180.0f, 90.0f);
                            body.CloseFigure();
                            graphics.DrawPath(pen, body);
                        }
                        graphics.DrawEllipse(pen, 8.0f, 9.5f, 8.0f, 8.0f);
                    }
                }
            }
            // The caller owns the bitmap. RefreshActionIcons caches it and DisposeActionIcons
            // frees it.
            return bitmap;
        }

        /// <summary>
        /// This assumes the cached array matches the ActionButtons order and length.
        /// </summary>
        private void DisposeActionIcons()
        {
            if (actionIcons == null) return;
            Button[] buttons = ActionButtons();
            for (int kind = 0; kind < actionIcons.Length; kind++)
            {
                // A button still showing the bitmap is detached before it is disposed, so it never
                // paints a disposed image. An image set on the button by other code is left in
                // place.
                if (ReferenceEquals(buttons[kind].Image, actionIcons[kind]))
                    buttons[kind].Image = null;
                if (actionIcons[kind] != null) actionIcons[kind].Dispose();
            }
            // A null array makes the next RefreshActionIcons rebuild the icons.
            actionIcons = null;
        }

        /// <summary>
        /// Takes the image placed on lbl_16_02 and moves it to a PictureBox made here, and hides
        /// the label. lbl_16_02 must hold an image when this runs.
        /// </summary>
        private void InitializeRailPicture()
        {
            railAnimation = lbl_16_02.Image;
            lbl_16_02.Image = null;
            lbl_16_02.Visible = false;
            // Frame 0 is selected before copying, so the still bitmap shows the first frame of the
            // animation.
            railAnimation.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Time, 0);
            railStill = new Bitmap(railAnimation);
            railPicture = new PictureBox
            {
                Name = "railPicture",
                SizeMode = PictureBoxSizeMode.Zoom,
                TabStop = false,
                Image = railStill,
                BackColor = lbl_16_02.BackColor
            };
            // The picture box is added to the label's parent. LayoutRailPicture places it later.
            lbl_16_02.Parent.Controls.Add(railPicture);
        }

        /// <summary>
        /// Shows the animation while a task runs or while a rail motion for the current session and
        /// operation is active, but only if connected and not disconnecting or closing. In every
        /// other case the still frame is shown.
        /// </summary>
        private void UpdateRailAnimation()
        {
            if (railPicture == null || runtimeDisposed) return;
            bool motion;
            lock (railMotionLock)
            {
                // A motion started under an older session or operation does not count, even if its
                // flag is still set.
                motion = railMotionActive
                    && railMotionSession == sessionId
                    && railMotionGeneration == operationId;
            }
            Image next = (taskActive || motion)
                && isConnected() && !disconnecting && !closing
                ? railAnimation : railStill;
            // The image is assigned only when it changes, so repeated calls do not set it again.
            if (!ReferenceEquals(railPicture.Image, next)) railPicture.Image = next;
        }

        /// <summary>
        /// The serial returned here must be passed to CompleteRailMotionWrite once the write is
        /// done.
        /// </summary>
        private long BeginRailMotion(byte command)
        {
            lock (railMotionLock)
            {
                // Command 0x41 expects feedback 0xF6 and every other command expects 0xF5. Session and
                // operation are captured so stale feedback can be told apart, and the motion stays
                // inactive until the write succeeds.
                railMotionExpected = MotionDeviceProbe.Completion(command == 0x41);
                railMotionSession = sessionId;
                railMotionGeneration = operationId;
                railMotionActive = false;
                return ++railMotionSerial;
            }
        }

        /// <summary>
        /// A negative result means the write failed, as with the -1 from RejectControllerWrite.
        /// Success marks the motion active, and failure clears the expected feedback.
        /// </summary>
        private void CompleteRailMotionWrite(long serial, int result)
        {
            lock (railMotionLock)
            {
                // If the serial changed, a newer motion, an accepted feedback or a clear came
                // first. That includes feedback that arrived before this write result, so the
                // result is dropped.
                if (serial != railMotionSerial) return;
                railMotionActive = result >= 0;
                if (result < 0) railMotionExpected = 0;
            }
            Post(UpdateRailAnimation);
        }

        /// <summary>
        /// Ends the motion only when the feedback byte, session and operation all match what
        /// BeginRailMotion recorded. Anything else is ignored.
        /// </summary>
        private void AcceptRailMotionFeedback(int feedback, int session, int generation)
        {
            lock (railMotionLock)
            {
                if (feedback != railMotionExpected || session != railMotionSession
                    || generation != railMotionGeneration) return;
                // Raising the serial also makes any write result still pending for this motion a
                // no-op.
                railMotionSerial++;
                railMotionExpected = 0;
                railMotionActive = false;
            }
            Post(UpdateRailAnimation);
        }

        /// <summary>
        /// Drops any tracked motion and makes pending write results stale. It does not refresh the
        /// picture itself.
        /// </summary>
        private void ClearRailMotion()
        {
            lock (railMotionLock)
            {
                railMotionSerial++;
                railMotionExpected = 0;
                railMotionActive = false;
            }
        }

        /// <summary>
        /// Fits the still image's aspect ratio into the space below the go/back buttons and above
        /// btn_mark_start, with gap on each side, and centres it.
        /// </summary>
        private void LayoutRailPicture(int left, int width, int gap)
        {
            int top = Math.Max(btn_go.Bottom, btn_back.Bottom) + gap;
            int textTop = btn_mark_start.Top - gap;
            // Even when the buttons overlap, the height is at least 1.
            int availableHeight = Math.Max(1, textTop - top);
            // Example: a width of 200 and a height of 100 with a 300×150 still give min(200,
            // 100·300/150) = 200 wide and 200·150/300 = 100 high. Integer division rounds down.
            int imageWidth = Math.Min(width,
                availableHeight * railStill.Width / railStill.Height);
            int imageHeight = imageWidth * railStill.Height / railStill.Width;
            railPicture.Bounds = new Rectangle(left + (width - imageWidth) / 2,
                top + (availableHeight - imageHeight) / 2, imageWidth, imageHeight);
        }

        /// <summary>
        /// Motion is cleared first, so writes still in flight find their serial stale.
        /// </summary>
        private void DisposeRailPicture()
        {
            ClearRailMotion();
            if (railPicture != null)
            {
                // The image is detached before the box and both bitmaps are disposed, so the box
                // no longer refers to them.
                railPicture.Image = null;
                railPicture.Dispose();
            }
            if (railStill != null) railStill.Dispose();
            if (railAnimation != null) railAnimation.Dispose();
        }

        /// <summary>
        /// settingsMenu must already exist. The item texts and checks are filled in by
        /// RefreshAutoBacklashMenu.
        /// </summary>
        private void InitializeAutoBacklashMenu()
        {
            autoBacklashMenu = new ToolStripMenuItem { Name = "autoBacklashMenu" };
            autoBacklashOnMenu = new ToolStripMenuItem { Name = "autoBacklashOn" };
            autoBacklashOffMenu = new ToolStripMenuItem { Name = "autoBacklashOff" };
            autoBacklashOnMenu.Click += (sender, e) => SetAutoBacklash(true);
            autoBacklashOffMenu.Click += (sender, e) => SetAutoBacklash(false);
            autoBacklashMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
                autoBacklashOnMenu,
                autoBacklashOffMenu
            });
            settingsMenu.DropDownItems.Add(autoBacklashMenu);
        }

        /// <summary>
        /// Does nothing before InitializeAutoBacklashMenu has run. It sets the localized texts and
        /// checks exactly one item to match autoBacklash.
        /// </summary>
        private void RefreshAutoBacklashMenu()
        {
            if (autoBacklashMenu == null) return;
            autoBacklashMenu.Text = L("menu.auto-backlash");
            autoBacklashOnMenu.Text = L("auto-backlash.on");
            autoBacklashOffMenu.Text = L("auto-backlash.off");
            autoBacklashOnMenu.Checked = autoBacklash;
            autoBacklashOffMenu.Checked = !autoBacklash;
        }

        /// <summary>
        /// Returns false when the setup may not change or the save fails. Choosing the current
        /// value only refreshes the menu and returns true.
        /// </summary>
        private bool SetAutoBacklash(bool enabled)
        {
            if (!CanChangeSetup) return false;
            if (autoBacklash == enabled) { RefreshAutoBacklashMenu(); return true; }
            try
            {
                // The value is saved before the field changes, so a failed save leaves both the
                // menu and the setting as they were.
                store.SaveAutoBacklash(enabled);
            }
            catch (Exception ex)
            {
                ShowError(ex);
                return false;
            }
            autoBacklash = enabled;
            RefreshAutoBacklashMenu();
            return true;
        }

        private void TraceController(string message)
        {
            // Entries look like "1234.5ms session=3 operation=7 TX ...". Time comes from the
            // stopwatch, with one decimal place, in invariant culture.
            string entry = clock.Elapsed.TotalMilliseconds.ToString("F1",
                CultureInfo.InvariantCulture) + "ms session=" + sessionId
                + " operation=" + operationId + " " + message;
            lock (controllerTraceGate)
            {
                while (controllerTrace.Count >= 128) controllerTrace.Dequeue();
                controllerTrace.Enqueue(entry);
            }
        }

        /// <summary>
        /// Returns -1 so a write method can return this call directly as its failure result, which
        /// CompleteRailMotionWrite treats as a failed write.
        /// </summary>
        private int RejectControllerWrite(string code, string detail)
        {
            controllerWriteFailureCode = code;
            controllerWriteFailureDetail = detail;
            TraceController("TX failed " + code + " " + detail);
            return -1;
        }

        private string ControllerPortName()
        {
            return suppliedConnection != null ? "test-transport" : sp.PortName;
        }

        /// <summary>
        /// Builds a plain-text report of time, assembly version, failure code, port, connection and
        /// motion state, endpoint tracking and settings. The trace follows, oldest entry first.
        /// </summary>
        private string DescribeControllerFailure(string code, string detail)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("JallaRex controller diagnostic");
            // The "o" format gives an ISO 8601 round-trip timestamp with its offset.
            text.AppendLine("Time: " + DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture));
            text.AppendLine("Version: " + typeof(Main).Assembly.GetName().Version);
            text.AppendLine("Code: " + code + " / " + detail);
            text.AppendLine("Port: " + ControllerPortName() + " / device=" + activeDeviceKey);
            text.AppendLine("State: connected=" + connectionReady + " reverse="
                + reverseDirection + " manual=" + manualBusy + " jog=" + jogging
                + " compensation=" + compensationActive + " expected="
                + hostExpected.ToString("X2") + " request=" + hostRequest);
            text.AppendLine("Endpoints: known=" + endpointPositionKnown + " range="
                + endpointRangeKnown + " position=" + endpointPosition + " end="
                + endpointEnd + " direction=" + lastMotionDirection + " startDirection="
                + endpointReferenceDirection + " endDirection=" + endpointEndDirection);
            text.AppendLine("Settings: " + cfg);
            // The trace is read under its lock, so entries added during the report cannot disturb
            // the loop.
            lock (controllerTraceGate) foreach (string line in controllerTrace) text.AppendLine(line);
            return text.ToString();
        }

        /// <summary>
        /// Writes the report to the settings directory and, unless this instance is isolated, also
        /// to a file next to the executable. Write failures are logged, not thrown.
        /// </summary>
        private string SaveControllerFailure(string report)
        {
            string result = null;
            string current = Path.Combine(store.DirectoryPath, "last-communication-error.txt");
            try { SettingsStore.AtomicWrite(current, report); result = current; }
            catch (Exception ex) { store.Log("diagnostic-save: " + ex.Message); }
            if (!isolated)
            {
                string portable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "JallaRex-communication-error-" + (instanceProfile == null ? 1
                    : instanceProfile.Number) + ".txt");
                try { SettingsStore.AtomicWrite(portable, report); result = portable; }
                catch (Exception ex) { store.Log("portable-diagnostic-save: " + ex.Message); }
            }
            // This is the last path written. The file next to the executable wins when both
            // succeed, and null means neither write worked.
            return result;
        }
    }
}
