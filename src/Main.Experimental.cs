using System;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRex
{
    public partial class Main : Form, Connect, IMessageFilter
    {
        /// <summary>
        /// Kind 2 moves the designer layout into one scrolling column: the connection and parameter
        /// groups, then the heading with the step multiplier and the controls of MainPanel.
        /// </summary>
        private void InitializeExperimentalLayout()
        {
            if (ExperimentalLayoutKind != 2) return;
            // The designer window is the legacy two-column layout; the strip is measured from it.
            compactLegacyWidth = Width;
            compactFrameWidth = Width - ClientSize.Width;
            experimentViewport = new ExperimentViewport { Name = "experimentViewport", AutoScroll = true, Dock = DockStyle.Fill };
            experimentParameters = new Panel { Name = "experimentParameters" };
            experimentHeading = new Label { Name = "experimentHeading", AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, Font = txt_total_time.Font };
            experimentControls = MainPanel;
            Controls.Remove(grp_connect);
            Controls.Remove(grp_params);
            Controls.Remove(MainPanel);
            Controls.Remove(lbl_16_01);
            experimentParameters.Controls.AddRange(new Control[] { grp_connect, grp_params });
            MainPanel.Controls.Add(lbl_16_01);
            experimentViewport.Controls.AddRange(new Control[] { experimentParameters, experimentHeading, experimentControls });
            Controls.Add(experimentViewport);
            // The filling viewport docks last, inside the menu and the status bar.
            experimentViewport.BringToFront();
            InitializeManualStepMultiplier();
        }

        private void LayoutExperimentalControls(int gap, int padding)
        {
            if (ExperimentalLayoutKind != 2)
            {
                experimentDistanceLayout = chk_by_distance.Checked;
                return;
            }
            experimentArranging = true;
            experimentViewport.SuspendLayout();
            try
            {
                float scale;
                using (Graphics graphics = CreateGraphics()) scale = graphics.DpiX / 96.0f;
                int margin = padding;
                int width = Math.Max(LayoutCompactParameters(gap, margin, scale),
                    (int)Math.Round(compactLegacyWidth * 0.8) - compactFrameWidth
                    - SystemInformation.VerticalScrollBarWidth - margin * 2);

                // The connection group: its label, the device list and the connect button in one row.
                int caption = grp_connect.Font.Height + gap;
                int rowHeight = Math.Max(lst_com.Height, CompactButtonHeight(btn_connect, btn_connect.Width, btn_connect.Height, gap, scale));
                grp_connect.Bounds = new Rectangle(0, 0, width, caption + rowHeight + margin);
                btn_connect.Bounds = btn_disconnect.Bounds = new Rectangle(width - margin - btn_connect.Width, caption, btn_connect.Width, rowHeight);
                CompactLabel(lbl_01, new Rectangle(margin, caption, lbl_01.Width, rowHeight));
                lst_com.Location = new Point(lbl_01.Right + gap, caption + (rowHeight - lst_com.Height) / 2);
                lst_com.Width = Math.Max(80, btn_connect.Left - gap - lst_com.Left);

                // The parameter group keeps room for the distance rows, so switching the mode needs
                // no new layout.
                grp_params.Bounds = new Rectangle(0, grp_connect.Bottom + gap, width, panel_by_distance.Bottom + margin);
                experimentParameters.Bounds = new Rectangle(margin, margin + experimentViewport.AutoScrollPosition.Y, width, grp_params.Bottom);

                int headingHeight = Math.Max(experimentHeading.Font.Height + gap, (int)Math.Round(24 * scale));
                int top = LayoutManualStepMultiplier(margin, experimentParameters.Bottom + gap * 2, width, headingHeight, gap) + gap;

                // The controls, inside MainPanel: two columns of buttons with the rail picture
                // between the jog buttons and the range buttons.
                int column = (width - gap) / 2, second = column + gap;
                int y = 0;
                y = ButtonRow(y, gap, scale, column, new[] { btn_one_back }, new[] { btn_one_go });
                y = ButtonRow(y, gap, scale, column, new[] { btn_back }, new[] { btn_go });
                int picture = Math.Min(width * railStill.Height / railStill.Width, (int)Math.Round(110 * scale));
                y += picture + gap * 2;
                y = ButtonRow(y, gap, scale, width, new[] { btn_mark_start, btn_mark_end }, null);
                LayoutRailPicture(0, width, gap);
                y = ButtonRow(y, gap, scale, column, new[] { btn_goto_start }, new[] { btn_goto_end });
                y = ButtonRow(y, gap, scale, width, new[] { btn_check }, null);
                y = ButtonRow(y, gap, scale, column, new[] { btn_start, btn_stop }, new[] { btn_shutter });
                y += gap;

                // The totals: caption, value and unit in three rows.
                int line = Math.Max(txt_total_time.Font.Height + gap, (int)Math.Round(22 * scale));
                int totalLabel = CurrentTextWidth(lbl_11_01, "lbl_11_01", "lbl_12_01", "lbl_13_01") + gap;
                int totalUnit = CurrentTextWidth(lbl_13_02, "lbl_11_02", "lbl_13_02") + gap;
                int totalValue = width - totalLabel - totalUnit - gap * 2;
                int slash = TextRenderer.MeasureText("/", lbl_12_03.Font).Width;
                foreach (Label[] row in new[] { new[] { lbl_11_01, txt_total_distance, lbl_11_02 }, new[] { lbl_12_01, null, null }, new[] { lbl_13_01, txt_total_time, lbl_13_02 } })
                {
                    CompactLabel(row[0], new Rectangle(0, y, totalLabel, line));
                    if (row[1] != null)
                    {
                        row[1].Bounds = new Rectangle(totalLabel + gap, y, totalValue, line);
                        CompactLabel(row[2], new Rectangle(width - totalUnit, y, totalUnit, line));
                    }
                    else
                    {
                        int half = (totalValue - slash) / 2;
                        lbl_12_02.Bounds = new Rectangle(totalLabel + gap, y, half, line);
                        lbl_12_03.Bounds = new Rectangle(lbl_12_02.Right, y, slash, line);
                        lbl_12_04.Bounds = new Rectangle(lbl_12_03.Right, y, half, line);
                    }
                    y += line;
                }
                y += gap;

                // The loop area: the check box row, the gap row, the counts left and the gap tip.
                int check = SystemInformation.MenuCheckSize.Width + gap;
                int metric = CurrentTextWidth(lbl_14_01, "lbl_14_01", "lbl_15_01", "lbl_14_02", "lbl_15_03") + gap;
                int inputLeft = check + metric;
                int inputWidth = Math.Min(width - inputLeft - gap - CurrentTextWidth(lbl_15_05, "lbl_15_02", "lbl_15_05") - gap,
                    CompactNumericWidth(txt_loop_gap, "999999999999.99", gap));
                int loopRow = Math.Max(txt_loop_gap.Height, line);
                int tail = inputLeft + inputWidth + gap;
                chk_loop.Bounds = new Rectangle(0, 0, check, loopRow);
                CompactLabel(lbl_14_01, new Rectangle(check, 0, metric, loopRow));
                txt_loop_times.Bounds = lbl_loop_times.Bounds = new Rectangle(inputLeft, (loopRow - txt_loop_times.Height) / 2, inputWidth, txt_loop_times.Height);
                CompactLabel(lbl_15_01, new Rectangle(check, loopRow + gap, metric, loopRow));
                txt_loop_gap.Bounds = lbl_loop_gap.Bounds = new Rectangle(inputLeft, loopRow + gap + (loopRow - txt_loop_gap.Height) / 2, inputWidth, txt_loop_gap.Height);
                CompactLabel(lbl_15_02, new Rectangle(tail, loopRow + gap, width - tail, loopRow));
                panel1.Bounds = new Rectangle(0, y, width, chk_loop.Checked ? loopRow * 2 + gap : loopRow);
                y = panel1.Bottom + gap;
                CompactLabel(lbl_14_02, new Rectangle(check, 0, metric, line));
                CompactLabel(lbl_loop_times_left, new Rectangle(inputLeft, 0, inputWidth, line));
                CompactLabel(lbl_15_03, new Rectangle(check, line, metric, line));
                CompactLabel(lbl_loop_gap_left, new Rectangle(inputLeft, line, inputWidth, line));
                CompactLabel(lbl_15_05, new Rectangle(tail, line, width - tail, line));
                panel2.Bounds = new Rectangle(0, y, width, line * 2);
                if (chk_loop.Checked)
                {
                    y = panel2.Bottom + gap;
                    int tip = TextRenderer.MeasureText(lbl_16_04.Text, lbl_16_04.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak).Height + gap;
                    lbl_16_04.AutoSize = false;
                    lbl_16_04.Bounds = new Rectangle(0, y, width, tip);
                    y = lbl_16_04.Bottom;
                }
                tips.SetToolTip(lbl_16_04, lbl_16_04.Text);
                lbl_16_01.AutoSize = false;
                lbl_16_01.Bounds = new Rectangle(0, y + gap, width, string.IsNullOrEmpty(lbl_16_01.Text) ? 0 : line);
                MainPanel.Bounds = new Rectangle(margin, top, width, lbl_16_01.Bottom + gap);

                experimentViewport.AutoScrollMargin = new Size(0, margin);
                int contentHeight = MainPanel.Bottom - experimentViewport.AutoScrollPosition.Y + margin;
                SizeCompactWindow(width + margin * 2 + SystemInformation.VerticalScrollBarWidth, contentHeight, scale);
                experimentDistanceLayout = chk_by_distance.Checked;
            }
            finally
            {
                experimentViewport.ResumeLayout(true);
                experimentArranging = false;
            }
        }

        /// <summary>
        /// Places one row of buttons: the first column's buttons share one place (only one of them
        /// is visible at a time), and so do the second column's. Returns the top of the next row.
        /// </summary>
        private int ButtonRow(int top, int gap, float scale, int width, Button[] first, Button[] second)
        {
            int minimum = (int)Math.Round(36 * scale), height = minimum;
            foreach (Button[] buttons in new[] { first, second })
                if (buttons != null)
                    foreach (Button button in buttons) height = Math.Max(height, CompactButtonHeight(button, width, minimum, gap, scale));
            foreach (Button button in first) button.Bounds = new Rectangle(0, top, width, height);
            if (second != null)
                foreach (Button button in second) button.Bounds = new Rectangle(width + gap, top, width, height);
            return top + height + gap;
        }

        private void UpdateExperimentalNavigation()
        {
            // Only the paged layout (kind 1) turns pages; the vertical strip shows every control.
        }

        /// <summary>
        /// The layout's name in the title. It has no translation table.
        /// </summary>
        private static string ExperimentText(string key)
        {
            return key;
        }
    }
}
