using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static JallaRex.Tests.Bench;

namespace JallaRex.Tests
{
    /// <summary>
    /// The jobs of the parameter group, the menus and their dialogs.
    /// </summary>
    public class DialogTests
    {
        private static void SaveAs(Main main, string name)
        {
            Drive(() => Dialog<SaveSetupDialog>() != null, () =>
            {
                SaveSetupDialog dialog = Dialog<SaveSetupDialog>();
                Get<ComboBox>(dialog, "setupName").Text = name;
                return Click(dialog, "saveSetup");
            });
            Menu(main, "saveSettingsMenu").PerformClick();
        }

        [Fact]
        public void J3_PreviewFollowsTheParametersAndRefusesARunTooLong()
        {
            using (Bench bench = new Bench())
            {
                Main main = bench.Open();
                // Typed a key at a time, then committed as Tab does.
                TextBox edit = main.txt_step_length.Controls.OfType<TextBox>().First();
                edit.SelectAll();
                foreach (char key in "0.3") edit.SelectedText = key.ToString();
                main.Activate();
                main.txt_step_length.Focus();
                main.txt_waiting_time.Focus();
                Assert.True(Until(() => main.txt_step_length.Value == 0.3m), main.txt_step_length.Text);
                // The default 1 mm in steps of 0.3 mm, the last one shorter.
                Get<RadioButton>(main, "chk_by_distance").Checked = true;
                Assert.Equal("4", main.txt_steps.Text);
                main.txt_distance.Value = 3000m;
                Assert.Equal("10", main.txt_steps.Text);
                Assert.Equal("3.0000", main.txt_total_distance.Text);
                Assert.Equal("10", main.lbl_12_02.Text);
                int time = int.Parse(main.txt_total_time.Text);
                main.txt_shutters_per_step.Value = 2;
                // One more one-second shot at each of the eleven positions.
                Assert.Equal(time + 11, int.Parse(main.txt_total_time.Text));
                main.lst_step_unit.SelectedIndex = 1;
                Assert.Equal(300m, main.txt_step_length.Value);
                Get<ComboBox>(main, "lst_distance_unit").SelectedIndex = 1;
                Assert.Equal(3m, main.txt_distance.Value);
                Assert.Equal("mm", File.ReadAllText(Path.Combine(bench.Directory, "distance-unit.txt")));
                main.lst_step_unit.SelectedIndex = 0;
                main.txt_step_length.Value = 0.01m;
                main.txt_distance.Value = 100m;
                Assert.Equal("—", main.txt_steps.Text);
                SaveAs(main, "Too long");
                Assert.Equal(new[] { UILanguages.Text(1, "error.steps") }, bench.Messages);
            }
        }

        [Fact]
        public void J4_NamedSettingsAreSavedLoadedAndComeBack()
        {
            using (Bench bench = new Bench())
            {
                Main main = bench.Open();
                main.txt_step_length.Value = 0.25m;
                SaveAs(main, "Small");
                main.txt_step_length.Value = 2m;
                SaveAs(main, "Large");
                ToolStripMenuItem load = Menu(main, "loadSettingsMenu");
                Assert.Equal(new[] { "Small", "Large" }, load.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text).ToArray());
                load.DropDownItems[0].PerformClick();
                Assert.Equal(0.25m, main.txt_step_length.Value);
                Close(main);
                main = bench.Open();
                Assert.Equal(0.25m, main.txt_step_length.Value);
                Assert.True(((ToolStripMenuItem)Menu(main, "loadSettingsMenu").DropDownItems[0]).Checked);
                // Up to 100 sets: a 101st name is refused, and the same name still replaces its set.
                SavedSetupStore store = new SavedSetupStore(bench.Directory);
                for (int index = 0; index < 98; index++)
                    store.Save(new SavedSetup { Name = "Set " + index, Settings = new Settings(), LoopTimes = 3, LoopGap = 1m });
                SaveAs(main, "One too many");
                Assert.Equal(new[] { UILanguages.Text(1, "setup.limit") }, bench.Messages);
                SaveAs(main, "small");
                Assert.Single(bench.Messages);
                Assert.Equal(100, store.Read().Items.Count);
            }
        }

        [Fact]
        public void J4_AnOlderProfileIsImportedOnce()
        {
            using (Bench bench = new Bench())
            {
                string profile = Path.Combine(bench.Directory, "default.wm");
                File.WriteAllText(profile, "1, 2, 1, 180, True, True, 1, 0, 0.5, 1");
                Main main = bench.Open();
                Assert.Equal(0.5m, main.txt_step_length.Value);
                Assert.Equal(2m, main.txt_shutters_per_step.Value);
                Close(main);
                File.WriteAllText(profile, "1, 3, 1, 180, True, True, 1, 0, 0.7, 1");
                main = bench.Open();
                Assert.Equal(0.5m, main.txt_step_length.Value);
                Assert.Equal(UILanguages.Text(1, "setup.default"), new SavedSetupStore(bench.Directory).Read().Selected);
            }
        }

        [Fact]
        public void J5_CalculatorShowsTheStepAndAppliesIt()
        {
            using (Bench bench = new Bench())
            {
                Main main = bench.Open();
                string step = null, actual = null, invalid = null;
                Drive(() => Dialog<StepCalculatorDialog>() != null, () =>
                {
                    StepCalculatorDialog dialog = Dialog<StepCalculatorDialog>();
                    dialog.Calculate.PerformClick();
                    step = dialog.StepResult.Text;
                    actual = dialog.ActualResult.Text;
                    dialog.Apply.PerformClick();
                    dialog.Close();
                    return true;
                });
                Menu(main, "macroCalculatorMenu").PerformClick();
                Assert.Equal("0.016 mm  (16 µm)", step);
                Assert.Equal("16.09375 µm", actual);
                Assert.Equal(1, main.lst_step_unit.SelectedIndex);
                Assert.Equal(16m, main.txt_step_length.Value);
                Assert.Contains("format=\"0\"", File.ReadAllText(Path.Combine(bench.Directory, "calculator.xml")));
                Drive(() => Dialog<StepCalculatorDialog>() != null, () =>
                {
                    StepCalculatorDialog dialog = Dialog<StepCalculatorDialog>();
                    dialog.NA.Value = 0.5m;
                    dialog.Calculate.PerformClick();
                    invalid = dialog.Message.Text;
                    dialog.Close();
                    return true;
                });
                Menu(main, "microCalculatorMenu").PerformClick();
                Assert.Equal(UILanguages.Text(1, "calc.invalid"), invalid);
            }
        }

        [Fact]
        public void J6_MicromateChangesThePulsesAndIsKeptPerController()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                Drive(() => Dialog<Form>() != null, () =>
                {
                    Form dialog = Dialog<Form>();
                    Get<TextBox>(dialog, "knobPitch").Text = "0.5";
                    ((Button)dialog.AcceptButton).PerformClick();
                    return true;
                });
                Menu(main, "typeMicromate").PerformClick();
                Assert.Contains("Micromate", main.Text);
                Assert.Equal(0.5m / 12800m, main.txt_step_length.Minimum);
                main.btn_one_go.PerformClick();
                Assert.True(Until(() => bench.RailLog.Contains("frame 40 00 00 00 value=25600") && main.btn_one_go.Enabled));
                string kept = File.ReadAllText(Directory.GetFiles(Path.Combine(bench.Directory, "controller-types")).Single());
                Assert.Contains("micromate=\"true\" pitch=\"0.5\"", kept);
                Close(main);
                main = bench.Open();
                Assert.Contains("Micromate", main.Text);
                Menu(main, "typeRail").PerformClick();
                Assert.Contains("Rail", main.Text);
                Assert.Equal(0.01m, main.txt_step_length.Minimum);
            }
        }

        [Fact]
        public void J15_PresetSendsItsKeyToItsProgramsWindow()
        {
            using (Bench bench = new Bench())
            {
                bench.Program("Remote", "Remote");
                System.Diagnostics.Process second = bench.Program("Remote", "Remote");
                Main main = bench.Open();
                Menu(main, "Lightroom").PerformClick();
                Menu(main, "testTrigger").PerformClick();
                Assert.True(Until(() => bench.Messages.Count == 1));
                Assert.Equal(UILanguages.Text(1, "error.camera-missing"), bench.Messages[0]);
                Menu(main, "SonyEdgeRemote").PerformClick();
                Menu(main, "testTrigger").PerformClick();
                Assert.True(Until(() => bench.Messages.Count == 2));
                Assert.Equal(UILanguages.Text(1, "error.camera-ambiguous"), bench.Messages[1]);
                string windows = Path.Combine(bench.Directory, "windows.txt");
                File.WriteAllLines(windows, File.ReadAllLines(windows).Where(line => !line.StartsWith(second.Id + "\t")));
                Menu(main, "testTrigger").PerformClick();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "trigger.test-ok")));
                Assert.Contains("key 0x31 down", bench.InputLog);
                Assert.Contains("key 0x31 up", bench.InputLog);
                Assert.Equal("auto\nSonyEdgeRemote", File.ReadAllText(Path.Combine(bench.Directory, "preferences.txt")));
            }
        }

        private sealed class Camera : ICameraPlatform
        {
            internal readonly List<int[]> Sent = new List<int[]>();
            public IntPtr Foreground { get; private set; }
            public List<IntPtr> FindWindows(string name) { return new List<IntPtr>(name == "process:notepad" ? new[] { (IntPtr)7 } : new IntPtr[0]); }
            public bool Activate(IntPtr window) { Foreground = window; return true; }
            public bool SendKeys(IntPtr window, int[] keys) { Sent.Add(keys); return true; }
        }

        [Fact]
        public void J16_CustomKeyboardActionIsRecordedKeptAndSent()
        {
            using (Bench bench = new Bench())
            {
                Camera camera = new Camera();
                Main main = bench.Open(camera);
                Drive(() => Dialog<KeyboardActionDialog>() != null, () =>
                {
                    KeyboardActionDialog dialog = Dialog<KeyboardActionDialog>();
                    Get<ComboBox>(dialog, "customProcess").Text = "notepad.exe";
                    TextBox shortcut = Get<TextBox>(dialog, "customShortcut");
                    Message key = new Message();
                    shortcut.GetType().GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(shortcut, new object[] { key, Keys.Control | Keys.K });
                    Assert.Equal("Ctrl+K", shortcut.Text);
                    return Click(dialog, "saveCustomAction");
                });
                Menu(main, "configureKeyboard").PerformClick();
                Assert.Equal("notepad\nCtrl+K", File.ReadAllText(Path.Combine(bench.Directory, "keyboard-action.txt")));
                Assert.True(Menu(main, "CustomKeyboard").Checked);
                Menu(main, "testTrigger").PerformClick();
                Assert.True(Until(() => camera.Sent.Count == 1));
                Assert.Equal(new[] { 17, 75 }, camera.Sent[0]);
            }
        }

        [Fact]
        public void J17_VirtualMouseClicksItsTargetAndIsCheckedBeforeARun()
        {
            using (Bench bench = new Bench(true))
            {
                bench.Program("Target", "Target");
                File.WriteAllText(Path.Combine(bench.Directory, "cursor.txt"), "150 160");
                Main main = bench.Connected();
                Drive(() => Dialog<VirtualMouseDialog>() != null && Click(Dialog<VirtualMouseDialog>(), "locateMouse"),
                    () => Get<Button>(Dialog<VirtualMouseDialog>(), "testMouse").Enabled && Click(Dialog<VirtualMouseDialog>(), "testMouse"),
                    () => bench.InputLog.Contains("message=0x0202") && Get<Button>(Dialog<VirtualMouseDialog>(), "acceptMouse").Enabled
                        && Click(Dialog<VirtualMouseDialog>(), "acceptMouse"));
                Menu(main, "configureMouse").PerformClick();
                Assert.True(Until(() => Menu(main, "VirtualMouse").Checked, 15000));
                Assert.Contains("message=0x0201 wparam=1 x=50 y=60", bench.InputLog);
                Assert.EndsWith("\nVirtualMouse", File.ReadAllText(Path.Combine(bench.Directory, "preferences.txt")));
                // The target window changed size: the run is refused before it starts.
                string windows = Path.Combine(bench.Directory, "windows.txt");
                File.WriteAllText(windows, File.ReadAllText(windows).Replace("\t400\t300", "\t500\t300"));
                Get<RadioButton>(main, "chk_by_distance").Checked = true;
                main.txt_distance.Value = 2000m;
                main.btn_start.PerformClick();
                Assert.Equal(new[] { UILanguages.Text(1, "error.mouse-changed") }, bench.Messages);
                Assert.DoesNotContain("frame 04", bench.RailLog);
            }
        }

        [Fact]
        public void J19_ASecondWindowKeepsItsOwnSettingsAndSeesTheDeviceBusy()
        {
            using (Bench bench = new Bench(true))
            {
                Main first = bench.Connected(defaultProfile: true);
                Main second = bench.Open(defaultProfile: true);
                Assert.Contains("#2", second.Text);
                Assert.DoesNotContain("#", first.Text);
                Assert.True(Until(() => second.lst_com.Text == "JallaRex device (COM7) — " + UILanguages.Text(1, "device.busy")), second.lst_com.Text);
                Menu(second, "languageChinese").PerformClick();
                string root = new SettingsStore(null).DirectoryPath;
                Assert.StartsWith("zh", File.ReadAllText(Path.Combine(root, "instances", "2", "preferences.txt")));
                Assert.False(File.Exists(Path.Combine(root, "preferences.txt")));
            }
        }
    }
}
