using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static JallaRex.Tests.Bench;

namespace JallaRex.Tests
{
    public class WindowTests
    {
        [Fact]
        public void J1_StartOpensTheCompactStripWithItsMenusAndReady()
        {
            using (Bench bench = new Bench())
            {
                Main main = bench.Open();
                Assert.True(main.Height > main.Width);
                Assert.Equal("Ready", Status(main));
                Wait(1500);
                Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(bench.Directory, "errors.log")));
                foreach (string name in new[] { "languageMenu", "saveSettingsMenu", "loadSettingsMenu", "directionMenu", "deviceTypeMenu",
                    "autoBacklashMenu", "motionShortcutsMenu", "refreshPorts", "triggerMenu", "stepCalculatorMenu" })
                    Assert.False(string.IsNullOrEmpty(Menu(main, name).Text), name);
                Assert.Equal("Settings", main.MainMenuStrip.Items[0].Text);
                Assert.Equal("Tools", main.MainMenuStrip.Items[1].Text);
                Assert.Equal(new[] { "Controller", "CaptureOne", "Digicamcontrol", "EOSutility", "Lightroom", "OlympusCapture", "SonyEdgeRemote", "NXTether", "FUJIFILM_TetherApp" },
                    Menu(main, "triggerMenu").DropDownItems.OfType<ToolStripMenuItem>().Select(item => item.Name).Where(name => name != "CustomKeyboard" && name != "VirtualMouse" && name != "configureKeyboard" && name != "configureMouse" && name != "testTrigger").ToArray());
            }
        }

        [Fact]
        public void J2_LanguageChangesEveryCaptionAndIsKept()
        {
            using (Bench bench = new Bench())
            {
                Main main = bench.Open();
                Menu(main, "languageChinese").PerformClick();
                Assert.Equal("连接", Get<Button>(main, "btn_connect").Text);
                Assert.Equal("就绪", Status(main));
                Assert.Equal("设置", main.MainMenuStrip.Items[0].Text);
                Assert.StartsWith("zh\n", File.ReadAllText(Path.Combine(bench.Directory, "preferences.txt")));
                Close(main);
                Main again = bench.Open();
                Assert.Equal("运行", Get<Button>(again, "btn_start").Text);
            }
        }

        /// <summary>
        /// The compact layout: in English and Chinese, looping and by distance on and off, no two
        /// visible controls of one container overlap, and the window keeps its width.
        /// </summary>
        [Fact]
        public void CompactLayoutHasNoOverlapsAndKeepsItsWidth()
        {
            using (Bench bench = new Bench())
            {
                Main main = bench.Open();
                int width = main.Width;
                foreach (string language in new[] { "languageEnglish", "languageChinese" })
                {
                    Menu(main, language).PerformClick();
                    foreach (bool loop in new[] { true, false })
                        foreach (bool distance in new[] { true, false })
                        {
                            Get<CheckBox>(main, "chk_loop").Checked = loop;
                            Get<RadioButton>(main, distance ? "chk_by_distance" : "chk_e2e").Checked = true;
                            Application.DoEvents();
                            AssertNoOverlap(main, language + " loop=" + loop + " distance=" + distance);
                            Assert.Equal(width, main.Width);
                        }
                }
            }
        }

        private static void AssertNoOverlap(Control parent, string state)
        {
            // A control wholly below its container's bottom is hidden by it, as the loop rows are
            // while looping is off.
            List<Control> shown = parent.Controls.Cast<Control>().Where(c => c.Visible && c.Width > 0 && c.Height > 0 && !(c is MenuStrip) && !(c is StatusStrip)
                && (parent is Form || parent.GetType().Name == "ExperimentViewport" || c.Top < parent.ClientSize.Height)).ToList();
            for (int i = 0; i < shown.Count; i++)
            {
                // Inside its container: nothing is cut off at the right or the bottom.
                if (!(parent is Form) && !(parent.GetType().Name == "ExperimentViewport"))
                    Assert.True(shown[i].Right <= parent.ClientSize.Width && shown[i].Bottom <= parent.ClientSize.Height, state + ": " + shown[i].Name + " cut off in " + parent.Name);
                for (int j = i + 1; j < shown.Count; j++)
                    Assert.False(shown[i].Bounds.IntersectsWith(shown[j].Bounds), state + ": " + shown[i].Name + " overlaps " + shown[j].Name);
                if (!(shown[i] is NumericUpDown) && !(shown[i] is ComboBox)) AssertNoOverlap(shown[i], state);
            }
        }
    }
}
