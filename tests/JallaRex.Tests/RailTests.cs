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
                Main main = bench.Open();
                ComboBox list = Get<ComboBox>(main, "lst_com");
                Assert.True(Until(() => list.Text == "JallaRex device (COM7)"));
                Assert.Contains("frame 40 00 00 00 value=2", bench.RailLog);
                bench.StopRail();
                Menu(main, "refreshPorts").PerformClick();
                Assert.True(Until(() => list.Text == "No device found"));
                // A device that does not answer the probe is not listed.
                File.WriteAllText(Path.Combine(bench.Directory, "COM7.mute"), "");
                bench.StartRail();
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
    }
}
