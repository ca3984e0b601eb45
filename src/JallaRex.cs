using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Threading;
using System.Text.RegularExpressions;

namespace JallaRex
{
    internal sealed class DeviceDiscovery
    {
        // Remembers every candidate confirmed to be a motor device. Confirmed
        // ports are listed immediately in future scans without being reopened;
        // unrecognized candidates are re-probed only when Retry is pressed or
        // a retryable serial failure occurs.
        private readonly IDevicePlatform platform;
        internal Func<long> NowMilliseconds;
        private readonly Dictionary<string, ProbeState> attempted = new Dictionary<string, ProbeState>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> unavailableReported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Stopwatch retryClock = Stopwatch.StartNew();
        internal int Timeout = 1800, Settle = 150, RetryDelay = 2000, MaxRetryDelay = 3000;
        // Raw operating-system candidate list from the most recent scan,
        // including serial ports that have not yet passed motor handshake.
        internal UsbSerialDevice[] Present = new UsbSerialDevice[0];

        private sealed class ProbeState
        {
            // Verified devices are reused by port and are not probed again.
            // Failed probes of a probeable port are automatically retried
            // with bounded exponential backoff. A cancelled probe waits for
            // an explicit Retry request.
            internal bool Verified, RetryAfterFailure;
            internal int Failures;
            internal long RetryAt;
        }
        internal DeviceDiscovery(IDevicePlatform value) { platform = value; NowMilliseconds = delegate { return retryClock.ElapsedMilliseconds; }; }
        internal void InvalidatePort(string port)
        {
            foreach (string key in new List<string>(attempted.Keys)) if (key.EndsWith("|" + port, StringComparison.OrdinalIgnoreCase)) attempted.Remove(key);
            unavailableReported.RemoveWhere(key => key.EndsWith("|" + port, StringComparison.OrdinalIgnoreCase));
        }
        // Exponential retry delay with a configurable cap (MaxRetryDelay).
        private long RetryInterval(int failures)
        {
            long cap = Math.Max(1, MaxRetryDelay), delay = Math.Min(cap, Math.Max(1, RetryDelay));
            for (int i = 1; i < failures && delay < cap; i++) delay = Math.Min(cap, delay * 2);
            return delay;
        }

        // Ports already owned by another instance remain visible but are
        // never touched.
        internal UsbSerialDevice[] Scan(bool retryFailed, bool allowProbe, Func<bool> cancelled, Action<string> log, bool backwards = false)
        {
            UsbSerialDevice[] present = platform.Enumerate();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in present) seen.Add(item.Key);
            foreach (var key in new List<string>(attempted.Keys)) if (!seen.Contains(key)) attempted.Remove(key);
            unavailableReported.RemoveWhere(key => !seen.Contains(key));

            var devices = new List<UsbSerialDevice>();
            foreach (var candidate in present)
            {
                if (cancelled()) break;
                if (ResourceLease.PortBusy(candidate.PortName)) { devices.Add(new UsbSerialDevice(candidate.PortName, candidate.Identity) { InUse = true }); continue; }

                ProbeState state;
                if (attempted.TryGetValue(candidate.Key, out state))
                {
                    if (state.Verified) { devices.Add(candidate); continue; }
                    if (!retryFailed && (!state.RetryAfterFailure || NowMilliseconds() < state.RetryAt)) continue;
                }
                if (!allowProbe) continue;

                bool matched = false, probeable = false, incomplete = false, failure = false;
                StringBuilder reply = new StringBuilder();
                try
                {
                    matched = MotionDeviceProbe.Identify(platform, candidate, cancelled, Timeout, Settle, out probeable, out incomplete, backwards, delegate(byte[] bytes, int count)
                    {
                        int free = (72 - reply.Length) / 3;
                        if (free <= 0) return;
                        if (reply.Length > 0) reply.Append(' ');
                        reply.Append(BitConverter.ToString(bytes, 0, Math.Min(count, free)));
                    });
                }
                catch (Exception ex)
                {
                    failure = true;
                    if (probeable || unavailableReported.Add(candidate.Key)) log("device-probe " + candidate.PortName + ": " + ex.GetType().Name + ": " + ex.Message);
                }
                bool scheduleRetry = probeable && !matched && !cancelled();
                if (probeable) { int failures = matched ? 0 : state == null ? 1 : Math.Min(30, state.Failures + 1); attempted[candidate.Key] = new ProbeState { Verified = matched, RetryAfterFailure = scheduleRetry, Failures = failures, RetryAt = NowMilliseconds() + RetryInterval(failures) }; }
                if (cancelled()) break;
                if (probeable)
                {
                    unavailableReported.Remove(candidate.Key);
                    log("device-probe " + candidate.PortName + (matched ? ": 2-pulse move complete, 5A A5 " + MotionDeviceProbe.Completion(backwards).ToString("X2") + " received" : ": " + (failure ? "I/O failure" : incomplete ? "incomplete or non-matching reply" : "no reply") + "; " + (scheduleRetry ? "automatic retry after " + RetryInterval(attempted[candidate.Key].Failures) + " ms" : "cancelled; manual retry required")) + (reply.Length == 0 ? "" : "; rx=" + reply));
                    if (matched) devices.Add(candidate);
                }
            }
            Present = present;
            return devices.ToArray();
        }
    }
    internal sealed class WindowsDevicePlatform : IDevicePlatform
    {
        private static readonly Guid PortsClass = new Guid("4D36E978-E325-11CE-BFC1-08002BE10318");
        [StructLayout(LayoutKind.Sequential)]
        private struct DeviceInfo { internal uint Size; internal Guid ClassGuid; internal uint DevInst; internal IntPtr Reserved; }
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid guid, IntPtr enumerator, IntPtr parent, uint flags);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr set, uint index, ref DeviceInfo info);
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr set, ref DeviceInfo info, StringBuilder value, int size, out int required);
        [DllImport("setupapi.dll")]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr set);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiOpenDevRegKey(IntPtr set, ref DeviceInfo info, uint scope, uint profile, uint keyType, uint access);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(IntPtr key, string name, IntPtr reserved, out uint type, StringBuilder data, ref uint size);
        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr key);
        [DllImport("cfgmgr32.dll")]
        private static extern int CM_Get_Parent(out uint parent, uint child, uint flags);
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_ID(uint device, StringBuilder id, int size, uint flags);

        internal static bool IsUsbIdentity(string identity)
        {
            return identity != null && (identity.StartsWith("USB\\", StringComparison.OrdinalIgnoreCase)
                || identity.StartsWith("FTDIBUS\\", StringComparison.OrdinalIgnoreCase));
        }

        // Walk upward until either Bluetooth or USB provenance is established.
        private static bool HasUsbParent(uint instance)
        {
            for (int depth = 0; depth < 12; depth++)
            {
                StringBuilder id = new StringBuilder(1024);
                if (CM_Get_Device_ID(instance, id, id.Capacity, 0) != 0) return false;
                string identity = id.ToString();
                if (identity.StartsWith("BTH", StringComparison.OrdinalIgnoreCase)) return false;
                if (IsUsbIdentity(identity)) return true;
                uint parent;
                if (CM_Get_Parent(out parent, instance, 0) != 0) return false;
                instance = parent;
            }
            return false;
        }

        public UsbSerialDevice[] Enumerate()
        {
            Guid portsClass = PortsClass;
            IntPtr set = SetupDiGetClassDevs(ref portsClass, IntPtr.Zero, IntPtr.Zero, 0x2);
            if (set == new IntPtr(-1)) throw new Win32Exception(Marshal.GetLastWin32Error());
            List<UsbSerialDevice> candidates = new List<UsbSerialDevice>();
            HashSet<string> ports = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                for (uint index = 0; ; index++)
                {
                    DeviceInfo info = new DeviceInfo();
                    info.Size = (uint)Marshal.SizeOf(typeof(DeviceInfo));
                    if (!SetupDiEnumDeviceInfo(set, index, ref info))
                    {
                        int error = Marshal.GetLastWin32Error();
                        if (error == 259) break;
                        throw new Win32Exception(error);
                    }
                    StringBuilder instance = new StringBuilder(1024);
                    int required;
                    if (!SetupDiGetDeviceInstanceId(set, ref info, instance, instance.Capacity, out required)) continue;
                    if (instance.ToString().StartsWith("BTH", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!HasUsbParent(info.DevInst)) continue;
                    IntPtr key = SetupDiOpenDevRegKey(set, ref info, 0x00000001, 0, 0x00000001, 0x20019);
                    if (key == new IntPtr(-1)) continue;
                    string port;
                    try
                    {
                        StringBuilder data = new StringBuilder(128);
                        uint size = 256, type;
                        if (RegQueryValueEx(key, "PortName", IntPtr.Zero, out type, data, ref size) != 0) continue;
                        port = data.ToString();
                    }
                    finally { RegCloseKey(key); }
                    if (!Regex.IsMatch(port, "^COM[0-9]+$", RegexOptions.IgnoreCase) || !ports.Add(port)) continue;
                    // Retain the stable USB/FTDIBUS identity with its COM port.
                    candidates.Add(new UsbSerialDevice(port, instance.ToString()));
                }
            }
            finally { SetupDiDestroyDeviceInfoList(set); }
            candidates.Sort(delegate(UsbSerialDevice a, UsbSerialDevice b){ return int.Parse(a.PortName.Substring(3)).CompareTo(int.Parse(b.PortName.Substring(3))); });
            return candidates.ToArray();
        }
        public IProbePort Open(string portName) { return new SerialProbePort(portName); }
    }
    // Named, non-blocking file locks let independent JallaRex instances know
    // which serial ports and shared pointer/keyboard input are already owned.
    internal sealed class ResourceLease : IDisposable
    {
        private FileStream handle;
        private ResourceLease(FileStream value) { handle = value; }
        internal static ResourceLease TryAcquire(string resource)
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JallaRex2021", "locks");
            Directory.CreateDirectory(root);
            string name;
            using (SHA256 sha = SHA256.Create()) name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(resource))).Replace("-", "");
            try { return new ResourceLease(new FileStream(Path.Combine(root, name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)); }
            catch (IOException error) { int code = error.HResult & 0xffff; if (code == 32 || code == 33) return null; throw; }
        }
        internal static ResourceLease TryPort(string port) { return TryAcquire("port:" + port.ToUpperInvariant()); }
        // A linked-camera trigger needs the same global keyboard lock as any
        // other instance. Try deterministically, but avoid pinning the app's
        // thread indefinitely behind a long move by this or another instance.
        internal static ResourceLease WaitForInput(Func<bool> current)
        {
            Stopwatch timeout = Stopwatch.StartNew();
            while (current() && timeout.ElapsedMilliseconds < 5000)
            {
                ResourceLease lease = TryAcquire("linked-camera-input");
                if (lease != null) return lease;
                Thread.Sleep(20);
            }
            return null;
        }
        internal static bool PortBusy(string port) { using (var lease = TryPort(port)) return lease == null; }
        public void Dispose() { FileStream value = Interlocked.Exchange(ref handle, null); if (value != null) value.Dispose(); }
    }

    // The first instance keeps the default profile in the root and every
    // subsequent instance is stored below instances\<n>. Settings files from
    // the root are copied when that numbered instance directory is first
    // created.
    internal sealed class InstanceProfile : IDisposable
    {
        internal readonly int Number;
        internal readonly string DirectoryPath;
        private readonly ResourceLease lease;
        internal InstanceProfile(string root)
        {
            for (int value = 1; value <= 100; value++)
            {
                ResourceLease candidate = ResourceLease.TryAcquire("profile:" + Path.GetFullPath(root).ToUpperInvariant() + ":" + value);
                if (candidate == null) continue;
                lease = candidate; Number = value;
                DirectoryPath = value == 1 ? root : Path.Combine(root, "instances", value.ToString());
                try
                {
                    if (!Directory.Exists(DirectoryPath))
                    {
                        Directory.CreateDirectory(DirectoryPath);
                        string[] names = { "preferences.txt", "direction.txt", "auto-backlash.txt", "distance-unit.txt", "keyboard-action.txt", "saved-settings.xml", "saved-settings-device-types.xml", "default.wm" };
                        for (int i = 0; i < names.Length; i++)
                        {
                            string name = names[i]; string seed = Path.Combine(root, name);
                            if (File.Exists(seed)) File.Copy(seed, Path.Combine(DirectoryPath, name));
                        }
                    }
                }
                catch { candidate.Dispose(); throw; }
                return;
            }
            throw new IOException("Too many JallaRex instances.");
        }
        public void Dispose() { lease.Dispose(); }
    }

    public sealed class KeyboardAction
    {
        public readonly string ProcessName, Shortcut;
        private readonly int[] keys;
        public int[] Keys { get { return (int[])keys.Clone(); } }
        public KeyboardAction(string process, string shortcut)
        {
            string name = (process ?? "").Trim();
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 4);
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new[] { '\r', '\n', '/', '\\' }) >= 0) throw new ArgumentException("custom-invalid");
            int[] parsed; string canonical;
            if (!TryParse(shortcut, out parsed, out canonical)) throw new ArgumentException("custom-invalid");
            ProcessName = name; Shortcut = canonical; keys = parsed;
        }
        public static bool TryParse(string shortcut, out int[] keys, out string canonical)
        {
            keys = null; canonical = "";
            if (String.IsNullOrWhiteSpace(shortcut)) return false;
            bool control = false, alt = false, shift = false;
            int main = 0;
            foreach (string raw in shortcut.Split('+'))
            {
                string part = raw.Trim();
                switch (part.ToLowerInvariant())
                {
                    case "ctrl": case "control": case "controlkey": if (control) return false; control = true; break;
                    case "alt": case "menu": if (alt) return false; alt = true; break;
                    case "shift": case "shiftkey": if (shift) return false; shift = true; break;
                    case "win": case "esc": return false;
                    default:
                        if (part.Length == 1 && part[0] >= '0' && part[0] <= '9') part = "D" + part;
                        Keys parsed;
                        if (main != 0 || !Enum.TryParse(part, true, out parsed) || !Enum.IsDefined(typeof(Keys), parsed)) return false;
                        int key = (int)parsed;
                        if (key <= 0 || key > 254 || key == 1 || key == 2 || (key >= 4 && key <= 6) || key == 0x1b || key == 0x5b || key == 0x5c) return false;
                        main = key;
                        break;
                }
            }
            if (main == 0 && !control && !alt && !shift) return false;
            List<int> modifiers = new List<int>(); List<string> parts = new List<string>();
            if (control) { modifiers.Add(17); parts.Add("Ctrl"); }
            if (alt) { modifiers.Add(18); parts.Add("Alt"); }
            if (shift) { modifiers.Add(16); parts.Add("Shift"); }
            if (main != 0) { modifiers.Add(main); parts.Add(((Keys)main).ToString()); }
            keys = modifiers.ToArray(); canonical = String.Join("+", parts.ToArray()); return true;
        }
    }

    internal sealed class ShortcutBox : TextBox
    {
        [DllImport("user32.dll")] private static extern short GetKeyState(int key);
        public ShortcutBox() { ReadOnly = true; ShortcutsEnabled = false; }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Escape) return base.ProcessCmdKey(ref msg, keyData);
            RecordKey(keyData); return true;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Snapshot) { RecordKey(e.KeyData); e.Handled = true; }
            base.OnKeyUp(e);
        }
        private void RecordKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            // Never capture the Windows key, alone or held with another key.
            if (key == Keys.LWin || key == Keys.RWin || ((GetKeyState(91) & 0x8000) != 0) || ((GetKeyState(92) & 0x8000) != 0)) return;
            bool modifier = true;
            switch (key)
            {
                case Keys.ControlKey: case Keys.LControlKey: case Keys.RControlKey: keyData |= Keys.Control; break;
                case Keys.ShiftKey: case Keys.LShiftKey: case Keys.RShiftKey: keyData |= Keys.Shift; break;
                case Keys.Menu: case Keys.LMenu: case Keys.RMenu: keyData |= Keys.Alt; break;
                default: modifier = false; break;
            }
            string shortcut = ((keyData & Keys.Control) != 0 ? "Ctrl+" : "") + ((keyData & Keys.Alt) != 0 ? "Alt+" : "") + ((keyData & Keys.Shift) != 0 ? "Shift+" : "") + (modifier ? "" : key.ToString());
            shortcut = shortcut.TrimEnd('+');
            int[] parsed; string canonical;
            if (KeyboardAction.TryParse(shortcut, out parsed, out canonical)) Text = canonical;
        }
    }

    internal sealed class KeyboardActionDialog : Form
    {
        public KeyboardAction Action { get; private set; }
        private readonly ComboBox process = new ComboBox();
        private readonly ShortcutBox shortcut = new ShortcutBox();
        public KeyboardActionDialog(int language, KeyboardAction current)
        {
            Func<string, string> text = key => UILanguages.Text(language, key);
            Text = text("custom.title"); Name = "KeyboardActionDialog"; Font = new Font("Segoe UI", 10F);
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false; StartPosition = FormStartPosition.CenterParent; AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var panel = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(16), Dock = DockStyle.Fill };
            panel.Controls.Add(new Label { Text = text("custom.target"), AutoSize = true });
            process.Name = "customProcess"; process.Width = 460; process.DropDownStyle = ComboBoxStyle.DropDown;
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Process candidate in Process.GetProcesses()) using (candidate) try
            {
                if (candidate.MainWindowHandle != IntPtr.Zero && candidate.Id != Process.GetCurrentProcess().Id) names.Add(candidate.ProcessName);
            }
            catch (InvalidOperationException) { } catch (Win32Exception) { }
            foreach (string name in names) process.Items.Add(name);
            panel.Controls.Add(process);
            panel.Controls.Add(new Label { Text = text("custom.shortcut"), AutoSize = true, Margin = new Padding(0, 12, 0, 3) });
            shortcut.Name = "customShortcut"; shortcut.Width = 460; panel.Controls.Add(shortcut);
            panel.Controls.Add(new Label { Text = text("custom.hint"), AutoSize = true, MaximumSize = new Size(460, 0), Margin = new Padding(0, 8, 0, 12) });
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
            var save = new Button { Text = text("custom.save"), AutoSize = true, Name = "saveCustomAction" };
            var cancel = new Button { Text = text("custom.cancel"), AutoSize = true, DialogResult = DialogResult.Cancel };
            save.Click += delegate
            {
                try { Action = new KeyboardAction(process.Text, shortcut.Text); DialogResult = DialogResult.OK; }
                catch (ArgumentException) { MessageBox.Show(this, text("error.custom-invalid"), Text); }
            };
            buttons.Controls.Add(save); buttons.Controls.Add(cancel); panel.Controls.Add(buttons);
            Controls.Add(panel); CancelButton = cancel;
            if (current != null) { process.Text = current.ProcessName; shortcut.Text = current.Shortcut; }
        }
    }
}
