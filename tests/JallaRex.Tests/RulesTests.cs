using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using static JallaRex.Tests.Bench;

namespace JallaRex.Tests
{
    /// <summary>
    /// A transport that records what the program writes.
    /// </summary>
    internal sealed class Recorder : Connect
    {
        internal readonly List<byte[]> Frames = new List<byte[]>();
        internal bool Open = true;
        public bool isConnected() { return Open; }
        public int write(byte[] buffer) { lock (Frames) Frames.Add((byte[])buffer.Clone()); return 0; }
        internal int Count { get { lock (Frames) return Frames.Count; } }
    }

    public class ProtocolRules
    {
        [Fact]
        public void ChecksumIsCrc16Modbus()
        {
            Assert.Equal(0x4B37, ProtocolChecksum.Crc16(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
            Assert.Equal(0xFFFF, ProtocolChecksum.Crc16(new byte[] { 1, 2 }, 0));
        }

        [Fact]
        public void ParserCompletesARepliesSplitAcrossReadsAndResetDropsAHalfOne()
        {
            TriggerFrameParser parser = new TriggerFrameParser(0xF7);
            Assert.Equal(0, parser.Feed(new byte[] { 0x00, 0x5A, 0x5A }, 0, 3));
            Assert.Equal(2, parser.Feed(new byte[] { 0xA5, 0xF7, 0x5A, 0xA5, 0xF7, 0x5A, 0xA5, 0xF5 }, 0, 8));
            Assert.Equal(1, parser.Feed(new byte[] { 9, 0x5A, 0xA5, 0xF7 }, 1, 3));
            parser.Feed(new byte[] { 0x5A, 0xA5 }, 0, 2);
            parser.Reset();
            Assert.Equal(0, parser.Feed(new byte[] { 0xF7 }, 0, 1));
        }

        [Fact]
        public void ScheduleCountsFromOneStartToTheNext()
        {
            CycleSchedule schedule = new CycleSchedule();
            schedule.Start(100, 60);
            Assert.Equal(160, schedule.NextStartSeconds);
            Assert.Equal(60, schedule.IntervalSeconds);
            Assert.Equal(15, schedule.Remaining(145));
            Assert.Equal(0, schedule.Remaining(170));
        }

        [Fact]
        public void MotorSelectionReadsWhatSaveMotorWritesAndRefusesABadElement()
        {
            XElement saved = new XElement("last", new XAttribute("key", ""), new XAttribute("pending", true),
                new XAttribute("micromate", true), new XAttribute("pitch", 0.25m));
            MotorSelection motor = MotorSelection.Read(XElement.Parse(saved.ToString()));
            Assert.True(motor.Micromate);
            Assert.Equal(0.25m, motor.ActivePitch);
            Assert.Equal(0m, new MotorSelection(false, 0.25m).ActivePitch);
            foreach (string bad in new[] { "<last micromate=\"yes\" pitch=\"0.2\"/>", "<last micromate=\"true\"/>", "<last micromate=\"true\" pitch=\"200\"/>", "<last micromate=\"true\" pitch=\"0.0000001\"/>" })
                Assert.Equal("format", Assert.Throws<InvalidDataException>(() => MotorSelection.Read(XElement.Parse(bad))).Message);
        }

        [Fact]
        public void ControlerFramesAndRefusals()
        {
            Recorder wire = new Recorder();
            Settings settings = new Settings();
            Controler controler = new Controler(settings, wire);
            Assert.Equal(0, controler.go(1.0, false));
            byte[] frame = wire.Frames[0];
            Assert.Equal(new byte[] { 0xA5, 0x5A, 0x40, 1, 1, 1, 0, 0, 0x19, 0 }, frame.Take(10).ToArray());
            int crc = ProtocolChecksum.Crc16(frame, 10);
            Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, frame.Skip(10).ToArray());
            Assert.Equal(0, controler.back(0.5, true));
            Assert.Equal(new byte[] { 0x41, 0, 0, 0, 0, 0, 0x0C, 0x80 }, wire.Frames[1].Skip(2).Take(8).ToArray());
            Assert.Equal(0, controler.set_config());
            Assert.Equal(0x8A, wire.Frames[2][2]);
            // A shutter time that does not fit a whole byte is refused for a capture move.
            settings.shutter_waiting_time = 1.5;
            Assert.Equal(-1, controler.go(1.0, false));
            Assert.Equal(0, controler.go(1.0, true));
            Assert.Equal(-1, controler.MovePulses(false, 0));
            settings.shutter_waiting_time = 1;
            settings.mode = 0;
            settings.SetDistance(1.5m);
            Assert.Equal(-1, controler.run());
            wire.Open = false;
            Assert.Equal(-1, controler.stop());
            Assert.Equal(4, wire.Count);
        }
    }

    public class SettingsRules
    {
        [Fact]
        public void TextFormRoundTripsAndRefusesWhatToStringNeverWrites()
        {
            Settings settings = new Settings { KnobPitch = 0.5m, step_length = 0.001, mode = 0 };
            settings.SetDistance(0.01m);
            Settings parsed; string error;
            Assert.True(Settings.TryParse(settings.ToString(), out parsed, out error), error);
            Assert.Equal(settings.ToString(), parsed.ToString());
            Assert.Equal(0.01m, parsed.RequestedDistanceMm);
            Assert.False(Settings.TryParse("1, 1, 1, 180, True, True, 1, 0, 1, 1, 0", out parsed, out error));
            Assert.False(Settings.TryParse("1, 1, 1, 180, True, True, 1, 0, 1, 1, 0.5, 2", out parsed, out error));
            Assert.False(Settings.TryParse("1, 1, 1, 180, True, True, 1, 0, 1", out parsed, out error));
            Assert.False(Settings.TryParse("1, 1, 1, 500, True, True, 1, 0, 1, 1", out parsed, out error));
            Assert.Equal("backlash", error);
        }

        [Fact]
        public void ValidationNamesTheFirstFailingValue()
        {
            string error;
            Assert.False(new Settings { shutter_waiting_time = 0.2 }.Validate(false, out error));
            Assert.Equal("waiting", error);
            Assert.False(new Settings { shutters_per_step = 100 }.Validate(false, out error));
            Assert.Equal("shutters", error);
            Assert.False(new Settings { step_unit = 1, step_length = 0.2 }.Validate(false, out error));
            Assert.Equal("step", error);
            Assert.False(new Settings { KnobPitch = 1m, step_length = 2001 }.Validate(false, out error));
            Assert.Equal("device.step", error);
            Assert.False(new Settings { steps = 0 }.Validate(false, out error));
            Assert.Equal("steps", error);
            Assert.False(new Settings { KnobPitch = 1m, backlash = 0.01 }.Validate(false, out error));
            Assert.Equal("device.backlash", error);
        }

        [Fact]
        public void PulsesStepsAndDurations()
        {
            Assert.Equal(6, new Settings { step_unit = 1, step_length = 1 }.GetStepPulses());
            Assert.Equal(8, new Settings { step_unit = 1, step_length = 1.1 }.GetStepPulses());
            Assert.Equal(1, new Settings().getPulses(0.0001));
            Assert.Equal(25600, new Settings { KnobPitch = 0.5m }.getPulses(1));
            Settings distance = new Settings { mode = 0, step_length = 0.1 };
            distance.SetDistance(6500m / 6400m);
            Assert.Equal(11, distance.steps);
            Assert.Equal(100, distance.LastMovePulses);
            Assert.Equal("distance-pulse", Assert.Throws<ArgumentOutOfRangeException>(() => distance.SetDistance(0.0001m)).ParamName);
            Settings run = new Settings { steps = 10, step_length = 0.1 };
            // 11 shutter cycles of 2 s, and ten moves of 0.1 mm under the 0.2 mm rounding floor.
            Assert.Equal(22 + 10 * 0.0282, run.getDuration(), 6);
            Assert.Equal(run.getDuration() + 6400 / run.PulseRate, run.GetCycleDuration(), 6);
            Assert.Equal(3, new Settings { steps = 1, step_unit = 1, step_length = 100 }.getDuration() - 2, 6);
            Assert.Equal(3, new Settings { mode = 1, step_length = 0.5 }.getSteps(1.2));
        }
    }

    public class MainRules
    {
        [Fact]
        public void ReverseDirectionSwapsMovesAndRefusesNativeRuns()
        {
            using (Bench bench = new Bench())
            {
                Recorder wire = new Recorder();
                Main main = new Main(wire, bench.Directory, null);
                main.Show();
                byte[] forward = Frame(0x40), run = Frame(0x10), stop = Frame(0x20);
                Assert.Equal(0, main.write(forward));
                Assert.Equal(forward, wire.Frames[0]);
                Menu(main, "directionReverse").PerformClick();
                Assert.Equal(0, main.write(forward));
                Assert.Equal(Frame(0x41), wire.Frames[1]);
                Assert.Equal(-1, main.write(run));
                Assert.Equal(0, main.write(stop));
                Assert.Equal(stop, wire.Frames[2]);
                Close(main);
            }
        }

        private static byte[] Frame(byte command)
        {
            byte[] frame = { 0xA5, 0x5A, command, 0, 0, 0, 0, 0, 0x19, 0, 0, 0 };
            int crc = ProtocolChecksum.Crc16(frame, 10);
            frame[10] = (byte)crc;
            frame[11] = (byte)(crc >> 8);
            return frame;
        }

        private static int Field(Main main, string name)
        {
            return (int)typeof(Main).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        }

        [Fact]
        public void AReplyForAnOlderRequestOrOperationCompletesNothing()
        {
            using (Bench bench = new Bench())
            {
                Recorder wire = new Recorder();
                Main main = new Main(wire, bench.Directory, null);
                main.Show();
                main.btn_check.PerformClick();
                // The configuration, then the first move of the compensation, which waits for F6.
                Assert.True(Until(() => wire.Count == 2));
                Assert.Equal(0x41, wire.Frames[1][2]);
                MethodInfo accept = typeof(Main).GetMethod("AcceptHostFeedback", BindingFlags.Instance | BindingFlags.NonPublic);
                int request = Field(main, "hostRequest"), session = Field(main, "sessionId"), operation = Field(main, "operationId");
                accept.Invoke(main, new object[] { 0xF6, request - 1, session, operation });
                accept.Invoke(main, new object[] { 0xF6, request, session, operation - 1 });
                accept.Invoke(main, new object[] { 0xF6, request, session - 1, operation });
                accept.Invoke(main, new object[] { 0xF5, request, session, operation });
                Wait(800);
                Assert.Equal(2, wire.Count);
                accept.Invoke(main, new object[] { 0xF6, request, session, operation });
                Assert.True(Until(() => wire.Count == 3));
                Assert.Equal(0x40, wire.Frames[2][2]);
                Close(main);
            }
        }
    }

    public class CounterAndQueueRules
    {
        [Fact]
        public void JogTimeIsNetSignedAndOnlyWhileEnabled()
        {
            Counter counter = new Counter();
            counter.start();
            counter.increment();
            Thread.Sleep(20);
            counter.stop();
            Assert.Equal(0, counter.delay);
            Assert.Equal(0, counter.count);
            counter.enable();
            counter.start();
            Thread.Sleep(200);
            counter.start();
            Thread.Sleep(100);
            counter.stop();
            Assert.InRange(counter.delay, 0.29, 0.6);
            double forward = counter.delay;
            counter.start();
            Thread.Sleep(100);
            counter.stopSub();
            Assert.InRange(counter.delay, forward - 0.3, forward - 0.09);
            counter.increment();
            counter.sub();
            counter.sub();
            Assert.Equal(-1, counter.count);
        }

        [Fact]
        public void CancelDropsQueuedWorkAndTheRunningCallbackAndDisposeEndsAll()
        {
            CommandQueue queue = new CommandQueue();
            ManualResetEvent started = new ManualResetEvent(false), release = new ManualResetEvent(false);
            List<int> results = new List<int>();
            bool ranSecond = false;
            queue.Enqueue(() => { started.Set(); release.WaitOne(); return 1; }, result => results.Add(result));
            queue.Enqueue(() => { ranSecond = true; return 2; }, result => results.Add(result));
            started.WaitOne();
            queue.CancelPending();
            release.Set();
            ManualResetEvent done = new ManualResetEvent(false);
            queue.Enqueue(() => { throw new InvalidOperationException(); }, result => { results.Add(result); done.Set(); });
            Assert.True(done.WaitOne(2000));
            Assert.False(ranSecond);
            Assert.Equal(new[] { -1 }, results);
            queue.Dispose();
            bool ranAfter = false;
            queue.Enqueue(() => { ranAfter = true; return 0; }, null);
            Thread.Sleep(100);
            Assert.False(ranAfter);
        }
    }

    public class TriggerRules
    {
        private sealed class Platform : ICameraPlatform
        {
            internal List<IntPtr> Windows = new List<IntPtr>();
            internal bool Activates = true;
            internal readonly List<IntPtr> Sent = new List<IntPtr>();
            public IntPtr Foreground { get; set; }
            public List<IntPtr> FindWindows(string name) { return new List<IntPtr>(Windows); }
            public bool Activate(IntPtr window) { if (Activates) Foreground = window; return Activates; }
            public bool SendKeys(IntPtr window, int[] keys) { Sent.Add(window); return true; }
        }

        [Fact]
        public void WindowChoiceAndErrorKeys()
        {
            Platform platform = new Platform();
            CameraTrigger trigger = new CameraTrigger(platform);
            string error;
            Assert.True(trigger.TryTrigger("Controller", out error));
            Assert.False(trigger.TryTrigger("Unknown", out error));
            Assert.Equal("camera-unknown", error);
            Assert.False(trigger.TryTrigger("Lightroom", out error));
            Assert.Equal("camera-missing", error);
            platform.Windows = new List<IntPtr> { (IntPtr)1, (IntPtr)2 };
            Assert.False(trigger.TryTrigger("Lightroom", out error));
            Assert.Equal("camera-ambiguous", error);
            platform.Foreground = (IntPtr)2;
            Assert.True(trigger.TryTrigger("Lightroom", out error));
            Assert.Equal((IntPtr)2, platform.Sent.Single());
            platform.Windows = new List<IntPtr> { (IntPtr)1 };
            platform.Activates = false;
            Assert.False(trigger.TryTrigger("Lightroom", out error));
            Assert.Equal("camera-focus", error);
            platform.Activates = true;
            Assert.False(trigger.TryTrigger("Lightroom", () => false, out error));
            Assert.Equal("camera-cancelled", error);
            Assert.False(trigger.TryTrigger((KeyboardAction)null, out error));
            Assert.Equal("custom-missing", error);
            Assert.Single(platform.Sent);
        }

        [Fact]
        public void ProgramFamiliesMatch()
        {
            Assert.True(WindowsCameraPlatform.Matches("Capture One 23", "CaptureOne"));
            Assert.True(WindowsCameraPlatform.Matches("EOS Utility 3", "EOSutility"));
            Assert.False(WindowsCameraPlatform.Matches("EOSUtility", "EOSutility"));
            Assert.False(WindowsCameraPlatform.Matches("eosutilityx", "EOSutility"));
            Assert.True(WindowsCameraPlatform.Matches("CameraControl", "Digicamcontrol"));
            Assert.True(WindowsCameraPlatform.Matches("OMCapture", "OlympusCapture"));
            Assert.True(WindowsCameraPlatform.Matches("Remote", "SonyEdgeRemote"));
            Assert.True(WindowsCameraPlatform.Matches("NOTEPAD", "process:notepad"));
            Assert.False(WindowsCameraPlatform.Matches("notepad2", "process:notepad"));
            Assert.False(WindowsCameraPlatform.Matches("lightroom", "Unknown"));
        }

        [Fact]
        public void ShortcutsParseToKeysInModifierOrder()
        {
            int[] keys; string canonical;
            Assert.True(KeyboardAction.TryParse("shift + ctrl + k", out keys, out canonical));
            Assert.Equal(new[] { 17, 16, 75 }, keys);
            Assert.Equal("Ctrl+Shift+K", canonical);
            Assert.True(KeyboardAction.TryParse("1", out keys, out canonical));
            Assert.Equal("D1", canonical);
            Assert.True(KeyboardAction.TryParse("Alt", out keys, out canonical));
            foreach (string bad in new[] { "", "Ctrl+Ctrl+K", "Win+K", "Esc", "K+L", "Escape", "LButton", "Ctrl+Nothing" })
                Assert.False(KeyboardAction.TryParse(bad, out keys, out canonical), bad);
            Assert.Equal("Remote", new KeyboardAction(" Remote.EXE ", "F12").ProcessName);
            Assert.Throws<ArgumentException>(() => new KeyboardAction("a/b", "F12"));
        }
    }

    public class DiscoveryRules
    {
        private sealed class Port : IProbePort
        {
            private readonly byte[] reply;
            private bool written;
            internal Port(byte[] reply) { this.reply = reply; }
            public void DiscardInput() { }
            public void Write(byte[] bytes) { written = true; }
            public int Read(byte[] bytes) { if (!written || reply.Length == 0) return 0; written = false; reply.CopyTo(bytes, 0); return reply.Length; }
            public void Dispose() { }
        }

        private sealed class Platform : IDevicePlatform
        {
            internal readonly Dictionary<string, byte[]> Replies = new Dictionary<string, byte[]>();
            internal readonly List<string> Opened = new List<string>();
            public UsbSerialDevice[] Enumerate() { return Replies.Keys.Select(port => new UsbSerialDevice(port, "USB\\TEST")).ToArray(); }
            public IProbePort Open(string portName) { Opened.Add(portName); return new Port(Replies[portName]); }
        }

        [Fact]
        public void VerifiedDevicesAreReusedAndFailedOnesRetriedWithBackoff()
        {
            Platform platform = new Platform();
            string good = "TESTGOOD" + Guid.NewGuid().ToString("N"), silent = "TESTSILENT" + Guid.NewGuid().ToString("N");
            platform.Replies[good] = new byte[] { 0x5A, 0xA5, 0xF5 };
            platform.Replies[silent] = new byte[0];
            long now = 0;
            DeviceDiscovery discovery = new DeviceDiscovery(platform) { Timeout = 50, Settle = 0, NowMilliseconds = () => now };
            List<string> log = new List<string>();
            Assert.Equal(new[] { good }, discovery.Scan(false, true, () => false, log.Add).Select(device => device.PortName).ToArray());
            Assert.Contains(log, line => line.Contains("automatic retry after 2000 ms"));
            Assert.Single(discovery.Scan(false, true, () => false, log.Add));
            Assert.Equal(2, platform.Opened.Count);
            now = 2000;
            discovery.Scan(false, true, () => false, log.Add);
            Assert.Equal(silent, platform.Opened.Last());
            Assert.Contains(log, line => line.Contains("automatic retry after 3000 ms"));
            now = 4000;
            discovery.Scan(false, true, () => false, log.Add);
            Assert.Equal(3, platform.Opened.Count);
            discovery.Scan(true, true, () => false, log.Add);
            Assert.Equal(4, platform.Opened.Count);
            // A forgotten port is probed again.
            discovery.InvalidatePort(good);
            discovery.Scan(false, true, () => false, log.Add);
            Assert.Equal(good, platform.Opened.Last());
        }
    }

    public class StoreRules
    {
        [Fact]
        public void StartupSearchOrderAndFlagFiles()
        {
            using (Bench bench = new Bench())
            {
                SettingsStore store = new SettingsStore(bench.Directory);
                Assert.Null(store.FindStartupPath());
                File.WriteAllText(store.DefaultPath, "1, 1, 1, 180, True, True, 1, 0, 1, 1");
                Assert.Equal(store.DefaultPath, store.FindStartupPath());
                string saved = Path.Combine(bench.Directory, "saved.wm");
                store.Save(saved, new Settings { step_length = 0.5 });
                Assert.Equal(saved, store.FindStartupPath());
                Assert.Equal(0.5, store.Read(saved).step_length);
                File.WriteAllText(store.LastPath, "relative.wm");
                Assert.Equal(store.DefaultPath, store.FindStartupPath());
                File.WriteAllText(saved, new string('1', 4097));
                Assert.Equal("profile-size", Assert.Throws<InvalidDataException>(() => store.Read(saved)).Message);
                Assert.True(store.ReadAutoBacklash());
                store.SaveAutoBacklash(false);
                Assert.False(store.ReadAutoBacklash());
                Assert.False(store.ReadReverseDirection());
                File.WriteAllText(Path.Combine(bench.Directory, "direction.txt"), "reverse\r\n");
                Assert.True(store.ReadReverseDirection());
                Assert.Equal("auto\nController", store.ReadPreferences());
                File.WriteAllText(Path.Combine(bench.Directory, "keyboard-action.txt"), "notepad\r\nCtrl+K");
                Assert.Equal("Ctrl+K", store.ReadKeyboardAction().Shortcut);
                File.WriteAllText(Path.Combine(bench.Directory, "keyboard-action.txt"), "notepad\nCtrl+K\n");
                Assert.Throws<InvalidDataException>(() => store.ReadKeyboardAction());
            }
        }

        [Fact]
        public void CalculatorInputsRoundTripAndAForeignFileIsRefused()
        {
            using (Bench bench = new Bench())
            {
                CalculatorStore store = new CalculatorStore(bench.Directory);
                CalculatorInputs inputs = new CalculatorInputs { FormatIndex = 2, SensorWidth = 36m, NumericalAperture = 0.14m, DirectMagnification = true };
                store.Save(inputs);
                CalculatorInputs read = store.Read();
                Assert.Equal(2, read.FormatIndex);
                Assert.Equal(36m, read.SensorWidth);
                Assert.Equal(0.14m, read.NumericalAperture);
                Assert.True(read.DirectMagnification);
                string path = Path.Combine(bench.Directory, "calculator.xml");
                File.WriteAllText(path, File.ReadAllText(path).Replace("version=\"1\"", "version=\"2\""));
                Assert.Throws<InvalidDataException>(() => store.Read());
                Assert.Throws<ArgumentOutOfRangeException>(() => store.Save(new CalculatorInputs { OverlapIndex = 7 }));
            }
        }

        [Fact]
        public void LanguagesFallBackToEnglish()
        {
            Assert.Equal("en", UILanguages.Code(99));
            Assert.Equal(10, UILanguages.IndexOf("zh-TW"));
            Assert.Equal(0, UILanguages.IndexOf("zh-CN"));
            Assert.Equal(1, UILanguages.IndexOf("de-DE"));
            Assert.Equal(2, UILanguages.FromDisplayCulture(new CultureInfo("de-CH")));
            Assert.Equal(10, UILanguages.FromDisplayCulture(new CultureInfo("zh-TW")));
            Assert.Equal(1, UILanguages.FromDisplayCulture(CultureInfo.InvariantCulture));
            Assert.Throws<KeyNotFoundException>(() => UILanguages.Text(0, "no.such.key"));
            UILanguages.GetPackage("de")["btn_go"] = "changed";
            Assert.Equal("Vorwärts", UILanguages.Text(2, "btn_go"));
        }
    }

    public class VirtualMouseRules
    {
        [Fact]
        public void MissingOrDisposedTargetsAreRefusedAndAClickInProgressKeepsTheMarker()
        {
            using (Bench bench = new Bench())
            {
                string error;
                Assert.False(VirtualMouse.Validate(null, out error));
                Assert.Equal("mouse-missing", error);
                bench.Program("Target", "Target");
                File.WriteAllText(Path.Combine(bench.Directory, "cursor.txt"), "110 120");
                VirtualMouseTarget target = VirtualMouse.Capture(true);
                Assert.Equal(new System.Drawing.Point(10, 20), target.Position);
                Assert.True(VirtualMouse.Validate(target, out error), error);
                MethodInfo getProp = typeof(VirtualMouse).GetMethod("GetProp", BindingFlags.Static | BindingFlags.NonPublic);
                Func<bool> marked = () => (IntPtr)getProp.Invoke(null, new object[] { target.Window, target.Marker }) != IntPtr.Zero;
                bool keptDuringClick = false;
                Assert.True(VirtualMouse.TryClick(target, () => { target.Dispose(); keptDuringClick = marked(); return true; }, out error));
                Assert.True(keptDuringClick);
                Assert.False(marked());
                Assert.False(VirtualMouse.Validate(target, out error));
                Assert.Equal("mouse-missing", error);
                File.WriteAllText(Path.Combine(bench.Directory, "cursor.txt"), "5 5");
                Assert.Equal("mouse-capture", Assert.Throws<InvalidOperationException>(() => VirtualMouse.Capture(true)).Message);
            }
        }
    }
}
