/*
 * Turns a camera preset name or a saved custom action into keystrokes delivered to one window of a
 * matching running process. CameraTrigger picks the key sequence, asks the ICameraPlatform for
 * candidate windows, chooses one, brings it to the foreground, checks the optional cancellation
 * callback and sends the keys, reporting each failure as a short error code. WindowsCameraPlatform
 * implements those operations with Win32 calls. It maps process names to preset families and
 * filters top-level windows per family, sometimes by UI Automation identifiers. It injects
 * key-down/key-up pairs through SendInput after checking that focus and the held modifiers are
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace JallaRex
{
    /// <summary>
    /// Sends a preset-specific camera key through the platform seam.
    /// </summary>
    public sealed class CameraTrigger
    {
        /// <summary>
        /// Supplies window discovery, foreground state, activation and key injection; every send
        /// goes through it, so the selection rules here can run against any implementation.
        /// </summary>
        readonly ICameraPlatform platform;

        /// <summary>
        /// Initializes a camera trigger with platform window and input operations.
        /// </summary>
        public CameraTrigger(ICameraPlatform value)
        {
            platform = value;
        }

        /// <summary>
        /// Sends the configured trigger to the single visible, focusable main window.
        /// </summary>
        public bool TryTrigger(string name, out string error)
        {
            return TryTrigger(name, null, out error);
        }

        /// <summary>
        /// Sends the configured trigger with cancellation checked around focus and input.
        /// </summary>
        public bool TryTrigger(string name, Func<bool> current, out string error)
        {
            // The error is cleared first so the Controller success path returns an empty code.
            error = "";
            // The Controller preset sends no keystroke and reports success at once, so no window
            // lookup or focus change happens for it.
            if(name == "Controller") {
                return true;
            }
            int key;
            switch(name) {
            // Two-key presets list Ctrl (virtual key 0x11) first; SendKeys presses keys in array
            // order and releases them in reverse, so Ctrl is held while the second key goes down
            // and up.
            case "CaptureOne": return Send(name, new int[] {0x11, 0x4B}, current, out error);
            case "NXTether": return Send(name, new int[] {0x11, 0x31}, current, out error);
            case "Digicamcontrol":
            case "EOSutility": key = 0x20; break;
            case "Lightroom":
            case "FUJIFILM_TetherApp": key = 0x7B; break;
            case "OlympusCapture": key = 0x0D; break;
            case "SonyEdgeRemote": key = 0x31; break;
            // Names outside this list fail with camera-unknown before any window search.
            default: error = "camera-unknown"; return false;
            }
            // Single-key presets share one send path; the preset name is also the family name
            // FindWindows matches against.
            return Send(name, new int[] {key}, current, out error);
        }

        /// <summary>
        /// Sends a saved custom action to its process's single visible main window.
        /// </summary>
        public bool TryTrigger(KeyboardAction action, out string error)
        {
            return TryTrigger(action, null, out error);
        }

        /// <summary>
        /// Sends a saved custom action with cancellation checked before input.
        /// </summary>
        public bool TryTrigger(KeyboardAction action, Func<bool> current, out string error)
        {
            // A null action fails with custom-missing rather than throwing on ProcessName.
            if(action == null) {
                error = "custom-missing";
                return false;
            }
            // The process: prefix makes Matches compare the executable name exactly, ignoring
            // case, instead of applying preset family rules; FindWindows then keeps only that
            // process's main window. Keys are sent as stored in the action.
            return Send("process:" + action.ProcessName, action.Keys, current, out error);
        }

        /// <summary>
        /// Runs the shared sequence: find candidates, pick a target, focus it, recheck
        /// cancellation, then inject keys. Each failing step returns false with its own error code,
        /// and later steps are skipped.
        /// </summary>
        bool Send(string name, int[] keys, Func<bool> current, out string error)
        {
            error = "";
            List<IntPtr> matches = platform.FindWindows(name);
            // The foreground window wins whenever it is a candidate; otherwise exactly one
            // candidate is required. Example: with two matching windows and one already in front,
            // the keys go to that one; with two matches and neither in front, the target is
            // IntPtr.Zero and the error is camera-ambiguous; with no match it is camera-missing.
            IntPtr target = matches.Contains(platform.Foreground) ? platform.Foreground : matches.Count == 1 ? matches[0] : IntPtr.Zero;
            if(target == IntPtr.Zero) {
                error = matches.Count == 0 ? "camera-missing" : "camera-ambiguous";
                return false;
            }
            // Activation is requested only when the target is not already in front, so an already
            // focused window is never re-activated.
            if(platform.Foreground != target && !platform.Activate(target)) {
                error = "camera-focus";
                return false;
            }
            // Foreground is read again because focus can move after activation; input is never
            // sent to a window that is not in front.
            if(platform.Foreground != target) {
                error = "camera-focus";
                return false;
            }
            // Cancellation is checked after focusing and just before input, so a caller that
            // cancelled during the activation wait gets camera-cancelled and no keys. A null
            // callback means no cancellation.
            if(current != null && !current()) {
                error = "camera-cancelled";
                return false;
            }
            // SendKeys can refuse on its own (focus changed, modifier held, partial injection);
            // all of these are reported as camera-input.
            if(!platform.SendKeys(target, keys)) {
                error = "camera-input";
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Exposes Win32/process discovery behind the camera trigger policy seam.
    /// </summary>
    public sealed class WindowsCameraPlatform : ICameraPlatform
    {
        [DllImport("user32.dll")][return:MarshalAs(UnmanagedType.Bool)] static extern bool EnumWindows(WindowCallback callback, IntPtr parameter);
        [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr window);
        [DllImport("user32.dll")] static extern bool IsWindowEnabled(IntPtr window);
        [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr window, out uint process);
        [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")] static extern IntPtr GetAncestor(IntPtr window, uint flags);
        [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr window);
        [DllImport("user32.dll")] static extern int GetWindowLong(IntPtr window, int index);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetWindowText(IntPtr window, System.Text.StringBuilder text, int length);
        [DllImport("user32.dll")] static extern short GetAsyncKeyState(int key);
        [DllImport("user32.dll")] static extern uint MapVirtualKey(uint key, uint mapType);
        [DllImport("user32.dll", SetLastError = true)] static extern uint SendInput(uint count, Input[] input, int size);

        /// <summary>
        /// Current foreground top-level window.
        /// </summary>
        public IntPtr Foreground {
            get {
                // GetAncestor with flag 2 (GA_ROOT) maps a focused child to its top-level window,
                // so comparisons with enumerated top-level handles work; a zero handle (no
                // foreground window) is returned unchanged.
                IntPtr current = GetForegroundWindow();
                return current == IntPtr.Zero ? current : GetAncestor(current, 2);
            }
        }

        /// <summary>
        /// Requests activation and polls briefly for foreground ownership.
        /// </summary>
        public bool Activate(IntPtr window)
        {
            if (window == IntPtr.Zero) {
                return false;
            }
            // The SetForegroundWindow result is ignored; success is judged only by polling
            // Foreground.
            SetForegroundWindow(window);
            // Polls up to 25 times at 20 ms, about half a second, then makes one last check.
            for (int index = 0; index < 25; index++) {
                if (Foreground == window) {
                    return true;
                }
                System.Threading.Thread.Sleep(20);
            }
            return Foreground == window;
        }

        /// <summary>
        /// Custom targets compare the text after the 8-character process: prefix exactly, ignoring
        /// case. Preset targets first drop spaces and lowercase the name, so Capture One 23 becomes
        /// captureone23 and passes the versioned CaptureOne check. Unknown targets never match.
        /// </summary>
        internal static bool Matches(string process, string target)
        {
            if (target.StartsWith("process:", StringComparison.Ordinal)) {
                return string.Equals(process, target.Substring(8), StringComparison.OrdinalIgnoreCase);
            }
            string normal = process.Replace(" ", "").ToLowerInvariant();
            switch (target) {
            case "CaptureOne": return normal == "captureone" || Versioned(normal, "captureone");
            case "Digicamcontrol": return normal == "cameracontrol" || normal == "digicamcontrol";
            case "EOSutility": return Versioned(normal, "eosutility");
            case "Lightroom": return normal == "lightroom";
            case "NXTether": return normal == "nxtether";
            case "FUJIFILM_TetherApp": return normal == "fujifilm_tetherapp";
            case "OlympusCapture": return normal == "omcapture" || normal == "olympuscapture" || normal == "olycapture" || normal == "olycamera" || normal == "oly";
            case "SonyEdgeRemote": return normal == "remote";
            default: return false;
            }
        }

        /// <summary>
        /// Accepts a name that is the prefix followed by at least one character, all of them digits
        /// or dots. Example with prefix eosutility: eosutility3 and eosutility3.1 pass, while
        /// eosutility alone and eosutilityx fail.
        /// </summary>
        static bool Versioned(string name, string prefix)
        {
            if(!name.StartsWith(prefix, StringComparison.Ordinal) || name.Length == prefix.Length) {
                return false;
            }
            for(int i = prefix.Length; i < name.Length; i++) {
                if(!Char.IsDigit(name[i]) && name[i] != '.') {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds processes in the target family and their top-level windows.
        /// </summary>
        public List<IntPtr> FindWindows(string target)
        {
            // Maps process id to the handle the per-family window filter compares against: the
            // .NET main window handle, or IntPtr.Zero for families whose windows are found without
            // it.
            Dictionary<uint, IntPtr> processes = new Dictionary<uint, IntPtr>();
            // Several target process families are versioned while retaining
            // one stable executable or visible-window prefix.
            foreach (Process process in Process.GetProcesses()) {
                // Each Process is disposed after inspection; a process that exits or denies access
                // while being read throws and is skipped by the catches below.
                using (process) {
                    try {
                        string name = process.ProcessName;
                        if (!Matches(name, target)) {
                            continue;
                        }
                        // For these families the main window handle is not used, so the process is
                        // listed even without one. EOS Utility is in this group unless its
                        // spaceless name is EOSUtility2, which keeps its main handle and can
                        // therefore also pass the main-window rule in FindProcessWindows.
                        bool noMainWindow = target == "SonyEdgeRemote" || target == "NXTether" || target == "FUJIFILM_TetherApp" || (target == "EOSutility" && !string.Equals(name.Replace(" ", ""), "EOSUtility2", StringComparison.OrdinalIgnoreCase));
                        if (noMainWindow) {
                            processes[(uint)process.Id] = IntPtr.Zero;
                        }
                        else if (process.MainWindowHandle != IntPtr.Zero) {
                            // Other families are listed only when .NET reports a main window; a
                            // process without one contributes no candidates.
                            processes[(uint)process.Id] = process.MainWindowHandle;
                        }
                    }
                    catch (InvalidOperationException) {}
                    catch (System.ComponentModel.Win32Exception) {}
                }
            }
            return FindProcessWindows(target, processes);
        }

        internal static List<IntPtr> FindProcessWindows(string target, Dictionary<uint, IntPtr> processes)
        {
            List<IntPtr> result = new List<IntPtr>();
            // The callback always returns true, so enumeration of top-level windows never stops
            // early and every qualifying window is collected.
            EnumWindows((window, _) => {
                uint process;
                GetWindowThreadProcessId(window, out process);
                IntPtr nativeMain;
                // A window reaches the family rules only if its owning process was listed, it is
                // visible, and it is its own root.
                if (processes.TryGetValue(process, out nativeMain) && IsWindowVisible(window) && GetAncestor(window, 2) == window) {
                    System.Text.StringBuilder title = new System.Text.StringBuilder(512);
                    // Windows with an empty title, or whose title read fails, are skipped for
                    // every family.
                    if (GetWindowText(window, title, title.Capacity) <= 0) {
                        return true;
                    }
                    if (target == "SonyEdgeRemote") {
                        // Sony Edge identifies its base bar by the root window's
                        // own Remote-family title and current enabled state.
                        if (IsWindowEnabled(window) && string.Equals(title.ToString().Trim(), "Remote", StringComparison.OrdinalIgnoreCase)) {
                            result.Add(window);
                        }
                    }
                    else if (target == "FUJIFILM_TetherApp") {
                        // FUJIFILM's Pro and Standard control panels use distinct
                        // native identifiers; the release button is the base bar.
                        if (!IsWindowEnabled(window)) {
                            return true;
                        }
                        // Only enabled windows whose own AutomationId is one of the two control
                        // panel names are kept.
                        string automationId = ReadWindowAutomationId(window);
                        if (automationId == "ProControlPanel" || automationId == "StdControlPanel") {
                            result.Add(window);
                        }
                    }
                    else if (target == "NXTether") {
                        // NX Tether's usable base bar is the one child releasing
                        // the shutter from that control panel, not any main form.
                        if (IsWindowEnabled(window) && ReadWindowAutomationId(window, "btn_Release") == "btn_Release") {
                            // With a descendant id, ReadWindowAutomationId returns that id only
                            // when a matching descendant exists, so this keeps enabled root
                            // windows containing a btn_Release element.
                            result.Add(window);
                        }
                    }
                    else if (target == "EOSutility") {
                        // EOS Utility 2.x remains alive with a hidden main form.
                        // Its named capture panel is the live, interactive bar.
                        if (!IsWindowEnabled(window)) {
                            return true;
                        }
                        string automationId = ReadWindowAutomationId(window);
                        if (automationId == "CaptureView") {
                            // A CaptureView window is accepted regardless of the main handle; for
                            // versions listed with IntPtr.Zero this is the only accepted window.
                            result.Add(window);
                        }
                        else if (nativeMain != IntPtr.Zero && window == nativeMain && automationId != "QuickPreview" && (GetWindowLong(window, -20) & 0x80) == 0) {
                            // EOS Utility 3 quick-preview windows are tool
                            // windows; never accept one as a camera bar.
                            result.Add(window);
                        }
                    }
                    else if (window == nativeMain && (GetWindowLong(window, -20) & 0x80) == 0) {
                        // This default rule also covers process: targets. It keeps only the
                        // process's main window, and only if its extended style (GetWindowLong
                        // index -20) lacks 0x80, the tool-window bit.
                        result.Add(window);
                    }
                }
                return true;
            }, IntPtr.Zero);
            return result;
        }

        // Reads a native AutomationId; element access errors are remote-state
        // conditions handled by yielding an empty identity (process boundary).
        static string ReadWindowAutomationId(IntPtr window, string descendantId = null)
        {
            try {
                System.Windows.Automation.AutomationElement element =
                    System.Windows.Automation.AutomationElement.FromHandle(window);
                if (element != null && descendantId != null) {
                    element = element.FindFirst(
                        System.Windows.Automation.TreeScope.Descendants,
                        new System.Windows.Automation.PropertyCondition(
                            System.Windows.Automation.AutomationElement.AutomationIdProperty,
                            descendantId));
                }
                // Without descendantId this is the window element's own id; with it, it is the
                // first descendant carrying that id, or an empty string when none is found.
                return element == null ? "" : element.Current.AutomationId;
            }
            catch (System.Windows.Automation.ElementNotAvailableException) { return ""; }
            catch (InvalidOperationException) { return ""; }
            catch (System.ComponentModel.Win32Exception) { return ""; }
            catch (UnauthorizedAccessException) { return ""; }
            catch (System.Runtime.InteropServices.COMException) { return ""; }
        }

        // Distinguishes Microsoft's extended navigation range from the numeric
        // pad via the keyboard's authoritative VK-to-scan matching table.
        static uint KeyInputFlags(int key)
        {
            // Fixed list of virtual keys that always get the extended flag; any other key falls
            // through to the scan-code lookup below.
            bool extended = key == 3 || (key >= 33 && key <= 40)
                || (key >= 44 && key <= 46) || (key >= 91 && key <= 93)
                || key == 111 || key == 144 || key == 163 || key == 165;
            // Numeric Enter maps through VK_RETURN as 0xE01C; a zero high byte
            // means the scan code must identify the physical extended key.
            if (!extended) {
                // MapVirtualKey with type 4 returns an extended scan code whose high byte is 0xE0
                // for extended keys, so only that pattern sets the flag.
                extended = (MapVirtualKey((uint)key, 4) & 0xFF00) == 0xE000;
            }
            // 1 is the keyboard extended-key flag; SendKeys applies it to both the press and the
            // release.
            return extended ? 1u : 0u;
        }

        /// <summary>
        /// Atomically sends matched key-down/key-up events after rechecking focus
        /// and the physical modifier state immediately before the native call.
        /// </summary>
        public bool SendKeys(IntPtr target, int[] keys)
        {
            // Refuses if focus moved or if Ctrl, Shift, Alt or either Windows key (0x11, 0x10,
            // 0x12, 0x5B, 0x5C) is physically held, since a held modifier would combine with the
            // injected keys.
            if (Foreground != target || (GetAsyncKeyState(0x11) & 0x8000) != 0 || (GetAsyncKeyState(0x10) & 0x8000) != 0 || (GetAsyncKeyState(0x12) & 0x8000) != 0 || (GetAsyncKeyState(0x5B) & 0x8000) != 0 || (GetAsyncKeyState(0x5C) & 0x8000) != 0) {
                return false;
            }
            // Presses fill the first half in array order and releases mirror them in the second
            // half. Example: keys {A, B} give [A down, B down, B up, A up].
            Input[] inputs = new Input[keys.Length * 2];
            for (int index = 0; index < keys.Length; index++) {
                // Type 1 marks a keyboard input; only the virtual key is set, and the scan code
                // stays zero.
                inputs[index].Type = 1;
                inputs[index].Data.Keyboard.Key = (ushort)keys[index];
                uint flags = KeyInputFlags(keys[index]);
                inputs[index].Data.Keyboard.Flags = flags;
                int releaseIndex = inputs.Length - 1 - index;
                inputs[releaseIndex].Type = 1;
                inputs[releaseIndex].Data.Keyboard.Key = (ushort)keys[index];
                // Flag 2 adds key-up to the same extended flag used for the press.
                inputs[releaseIndex].Data.Keyboard.Flags = 2 | flags;
            }
            // Focus is checked again right before SendInput to shorten the gap between the first
            // check and injection.
            if (Foreground != target) {
                return false;
            }
            uint result = SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(Input)));
            // SendInput returns how many events it inserted; anything short of all of them counts
            // as failure.
            if (result == inputs.Length) {
                return true;
            }
            // On a partial insert, the second half (all releases) is sent so no key is left held;
            // the result of this send is not checked, and false is returned either way.
            Input[] releases = new Input[keys.Length];
            Array.Copy(inputs, keys.Length, releases, 0, keys.Length);
            SendInput((uint)releases.Length, releases, Marshal.SizeOf(typeof(Input)));
            return false;
        }

        // These fields mirror the Win32 ABI consumed by P/Invoke.
        struct Input
        {
            public uint Type;
            public InputData Data;
        }

        /// <summary>
        /// The explicit layout overlays Keyboard and Mouse at offset 0. Mouse is the larger member,
        /// so the union has the size SendInput expects, and Marshal.SizeOf(typeof(Input)) reports
        /// that size.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct InputData
        {
            [FieldOffset(0)] public Keyboard Keyboard;
            [FieldOffset(0)] public Mouse Mouse;
        }

        struct Keyboard
        {
            public ushort Key;
            public ushort Scan;
            public uint Flags;
            public uint Time;
            public UIntPtr Extra;
        }

        struct Mouse
        {
            public int X;
            public int Y;
            public uint Data;
            public uint Flags;
            public uint Time;
            public UIntPtr Extra;
        }

        /// <summary>
        /// Callback signature for EnumWindows; returning false would end enumeration.
        /// </summary>
        delegate bool WindowCallback(IntPtr window, IntPtr parameter);
    }
}
