using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JallaRex
{
    /// <summary>
    /// A NumericUpDown that tells whether typed text is still waiting to be committed to Value.
    /// </summary>
    internal class PreciseNumericUpDown : NumericUpDown
    {
        internal bool HasPendingText => UserEdit;
    }

    /// <summary>
    /// Typed input only: no spin buttons, and the arrow keys and wheel leave the value alone.
    /// </summary>
    internal sealed class DirectInputNumericUpDown : PreciseNumericUpDown
    {
        public DirectInputNumericUpDown() {
            foreach(Control part in Controls) {
                if(!(part is TextBox)) part.Visible = false;
            }
        }

        public override void UpButton() { }

        public override void DownButton() { }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            // The text box takes the room the hidden buttons leave.
            foreach(Control part in Controls) {
                if(part is TextBox) part.Width = ClientSize.Width - part.Left;
            }
        }
    }

    /// <summary>
    /// A ComboBox whose selection the mouse wheel does not change while it is closed.
    /// </summary>
    internal sealed class WheelLockedComboBox : ComboBox
    {
        protected override void WndProc(ref Message m) {
            // 0x020A is WM_MOUSEWHEEL.
            if(m.Msg == 0x020A && !DroppedDown) return;
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// The MINMAXINFO structure of WM_GETMINMAXINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CompactMinMaxInfo
    {
        public Point Reserved;
        public Point MaxSize;
        public Point MaxPosition;
        public Point MinTrackSize;
        public Point MaxTrackSize;
    }
}
