using System.IO;
using System.Windows.Forms;
using Xunit;
using static JallaRex.Tests.Bench;

namespace JallaRex.Tests
{
    /// <summary>
    /// The jobs that talk to the controller, on the rail stand-in through the program's own
    /// device discovery and serial port.
    /// </summary>
    public class RailTests
    {
        [Fact]
        public void J8_FindControllersListsAnsweringDevicesAndDropsRemovedOnes()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                ComboBox list = Get<ComboBox>(main, "lst_com");
                Assert.Contains("frame 40 00 00 00 value=2", bench.RailLog);
                // The connected rail is unplugged: it leaves the list and the connection ends.
                bench.StopRail();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "device.removed"), 3000), Status(main));
                Assert.True(Until(() => list.Text == "No device found"));
                Assert.True(main.btn_connect.Visible);
                // A device that does not answer the probe is not listed.
                File.WriteAllText(Path.Combine(bench.Directory, "COM7.mute"), "");
                bench.StartRail();
                Menu(main, "refreshPorts").PerformClick();
                Wait(3000);
                Assert.Equal("No device found", list.Text);
            }
        }

        [Fact]
        public void J9_ConnectSendsTheConfigurationAndDisconnectCloses()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                Assert.Contains("frame 8A FF 00 00 value=6400", bench.RailLog);
                Assert.Contains("COM7", main.Text);
                main.btn_disconnect.PerformClick();
                Assert.True(Until(() => Status(main) == "Disconnected"));
                Assert.True(main.btn_connect.Visible);
                Assert.Contains("frame 20", bench.RailLog);
            }
        }

        [Fact]
        public void J10_StepsWaitForTheRailAndJogRunsUntilReleased()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                main.btn_one_go.PerformClick();
                Assert.False(main.btn_one_go.Enabled);
                Assert.True(Until(() => main.btn_one_go.Enabled));
                Assert.Contains("frame 40 00 00 00 value=6400\ndone position=6402", bench.RailLog);
                Get<RadioButton>(main, "manualMultiplier5").Checked = true;
                Assert.Equal("Move Back 5 Steps", main.btn_one_back.Text);
                main.btn_one_back.PerformClick();
                Assert.True(Until(() => bench.RailLog.Contains("frame 41 00 00 00 value=32000")));
                Assert.True(Until(() => main.btn_back.Enabled));
                Mouse(main.btn_go, "MouseDown");
                Assert.True(Until(() => bench.RailLog.Contains("frame 40 00 00 00 value=16777215")));
                Assert.Equal(UILanguages.Text(1, "status.jogging"), Status(main));
                Mouse(main.btn_go, "MouseUp");
                Assert.True(Until(() => bench.RailLog.Contains("stopped position=") && main.btn_one_go.Enabled));
            }
        }

        [Fact]
        public void J11_RangeMarksReturnToStartAndGoesToTheEnds()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                main.btn_mark_start.PerformClick();
                Assert.True(main.btn_mark_end.Visible);
                main.btn_one_go.PerformClick();
                Assert.True(Until(() => main.btn_one_go.Enabled));
                main.btn_one_go.PerformClick();
                Assert.True(Until(() => main.btn_one_go.Enabled));
                main.btn_mark_end.PerformClick();
                // Set End takes the rail back to the start: 12800 pulses backwards, then the
                // backlash compensation that ends in the start's direction.
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.range")), Status(main) + bench.RailLog);
                Assert.Contains("frame 41 00 00 00 value=12800", bench.RailLog);
                Button toEnd = Get<Button>(main, "btn_goto_end"), toStart = Get<Button>(main, "btn_goto_start");
                Assert.False(toStart.Enabled);
                toEnd.PerformClick();
                Assert.True(Until(() => toStart.Enabled));
                Assert.False(toEnd.Enabled);
                int moves = Count(bench.RailLog, "frame 4");
                main.btn_check.PerformClick();
                Assert.True(Until(() => main.btn_check.Enabled && Count(bench.RailLog, "done position") >= moves + 2));
                Assert.Equal(moves + 2, Count(bench.RailLog, "frame 4"));
            }
        }
    
        /// <summary>
        /// By distance: 2 mm in steps of 1 mm is three positions, each settled and shot after
        /// the controller confirms the shutter, then the return.
        /// </summary>
        private static Main StackOfThree(Bench bench, ICameraPlatform camera = null)
        {
            Main main = bench.Connected(camera);
            main.txt_waiting_time.Value = 0.3m;
            main.txt_shutter_interval.Value = 0.3m;
            Get<RadioButton>(main, "chk_by_distance").Checked = true;
            main.txt_distance.Value = 2000m;
            Assert.Equal("2", main.txt_steps.Text);
            return main;
        }

        [Fact]
        public void J12_RunShootsAtEachPositionReturnsAndFinishes()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = StackOfThree(bench);
                main.btn_start.PerformClick();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.running")));
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.finished"), 20000), Status(main) + bench.RailLog);
                string log = bench.RailLog;
                Assert.Equal(3, Count(log, "frame 04"));
                Assert.Equal(2, Count(log, "frame 40 00 00 00 value=6400"));
                Assert.Contains("frame 41 00 00 00 value=12800", log);
                // Each step follows the shutter confirmed before it.
                Assert.True(log.IndexOf("frame 04") < log.IndexOf("frame 40 00 00 00 value=6400"));
                Assert.Equal("0", main.txt_total_time.Text);
                Assert.Equal("0", main.lbl_12_04.Text);
            }
        }

        [Fact]
        public void J13_LoopStartsRunsAGapApartAndCountsDown()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = StackOfThree(bench);
                main.txt_distance.Value = 1000m;
                main.chk_loop.Checked = true;
                NumericUpDown times = Get<NumericUpDown>(main, "txt_loop_times"), gap = Get<NumericUpDown>(main, "txt_loop_gap");
                times.Value = 2;
                gap.Value = gap.Minimum;
                Assert.InRange((double)gap.Minimum, 31, 40);
                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                main.btn_start.PerformClick();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.waiting"), 20000));
                Assert.Equal("1", main.lbl_loop_times_left.Text);
                Assert.Equal(2, Count(bench.RailLog, "frame 04"));
                Wait(1500);
                Assert.InRange(int.Parse(Get<Label>(main, "lbl_loop_gap").Text), 1, (int)gap.Value - 1);
                Assert.Equal("1", main.lbl_loop_gap_left.Text);
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.finished"), (int)gap.Value * 1000 + 20000));
                // The second run starts a gap after the first.
                Assert.True(watch.Elapsed.TotalSeconds > (double)gap.Value);
                Assert.Equal(4, Count(bench.RailLog, "frame 04"));
                Assert.Equal("0", main.lbl_loop_times_left.Text);
            }
        }

        [Fact]
        public void J14_StopHaltsARunAndASilentControllerEndsInC04WithAReport()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = StackOfThree(bench);
                main.txt_waiting_time.Value = 5m;
                main.btn_start.PerformClick();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.running")));
                main.btn_stop.PerformClick();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.stopped")));
                Assert.Contains("frame 20", bench.RailLog);
                Assert.DoesNotContain("frame 04", bench.RailLog);

                main.txt_waiting_time.Value = 0.3m;
                File.WriteAllText(Path.Combine(bench.Directory, "COM7.mute"), "");
                main.btn_start.PerformClick();
                Assert.True(Until(() => bench.Messages.Count > 0, 15000));
                Assert.Contains(UILanguages.Text(1, "communication.C04"), bench.Messages[0]);
                Assert.Contains("C04]", bench.Messages[0]);
                string report = File.ReadAllText(Path.Combine(bench.Directory, "last-communication-error.txt"));
                Assert.Contains("Code: C04", report);
                Assert.Equal(UILanguages.Text(1, "status.disconnected"), Status(main));
                // The emergency stop reaches the controller after the shutter it never confirmed.
                Assert.True(Until(() => bench.RailLog.LastIndexOf("frame 20") > bench.RailLog.IndexOf("frame 04")));
            }
        }

        [Fact]
        public void J7_ReverseSwapsMovesOnTheWireAndTogglesAreKept()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                Menu(main, "directionReverse").PerformClick();
                Menu(main, "autoBacklashOff").PerformClick();
                Menu(main, "motionShortcutsOn").PerformClick();
                main.btn_one_go.PerformClick();
                Assert.True(Until(() => main.btn_one_go.Enabled));
                Assert.True(bench.RailLog.Contains("frame 41 00 00 00 value=6400\ndone position=-6398"), bench.RailLog);
                Assert.Equal("reverse", File.ReadAllText(Path.Combine(bench.Directory, "direction.txt")));
                Assert.Equal("off", File.ReadAllText(Path.Combine(bench.Directory, "auto-backlash.txt")));
                Assert.Equal("on", File.ReadAllText(Path.Combine(bench.Directory, "motion-shortcuts.txt")));
                Close(main);
                Main again = bench.Open();
                Assert.True(Menu(again, "directionReverse").Checked);
                Assert.True(Menu(again, "autoBacklashOff").Checked);
                Assert.True(Menu(again, "motionShortcutsOn").Checked);
            }
        }

        [Fact]
        public void J7_WithShortcutsDownStepsAndCtrlDownJogs()
        {
            using (Bench bench = new Bench(true))
            {
                Main main = bench.Connected();
                Menu(main, "motionShortcutsOn").PerformClick();
                main.Activate();
                main.txt_waiting_time.Focus();
                Assert.True(Until(() => main.ContainsFocus));
                Assert.True(Key(main, 0x100, Keys.Down, Keys.None));
                Assert.True(Until(() => bench.RailLog.Contains("frame 40 00 00 00 value=6400") && main.btn_one_go.Enabled));
                Assert.True(Key(main, 0x100, Keys.Down, Keys.Control));
                Assert.True(Until(() => bench.RailLog.Contains("value=16777215")));
                Key(main, 0x101, Keys.Down, Keys.Control);
                Assert.True(Until(() => bench.RailLog.Contains("stopped position=")));
            }
        }

        private static bool Key(Main main, int message, Keys key, Keys modifiers)
        {
            Message msg = Message.Create(main.txt_waiting_time.Handle, message, (System.IntPtr)(int)key, System.IntPtr.Zero);
            return (bool)typeof(Main).GetMethod("FilterMotionKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(main, new object[] { msg, main, modifiers });
        }

        [Fact]
        public void J18_TheControllerButtonFiresTheChosenTrigger()
        {
            using (Bench bench = new Bench(true))
            {
                bench.Program("Remote", "Remote");
                Main main = StackOfThree(bench);
                Menu(main, "SonyEdgeRemote").PerformClick();
                Assert.True(Menu(main, "SonyEdgeRemote").Checked);
                // The button still fires after a run has finished.
                main.btn_start.PerformClick();
                Assert.True(Until(() => Status(main) == UILanguages.Text(1, "status.finished"), 20000), Status(main) + bench.RailLog);
                int shots = Count(bench.InputLog, "key 0x31 up");
                File.WriteAllText(Path.Combine(bench.Directory, "COM7.button"), "");
                Assert.True(Until(() => Count(bench.InputLog, "key 0x31 up") == shots + 1), bench.InputLog + bench.RailLog);
                Assert.Equal(shots + 1, Count(bench.InputLog, "key 0x31 down"));
            }
        }
    }
}
