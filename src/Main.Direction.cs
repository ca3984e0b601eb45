/*
 * Handles the forward/reverse direction setting and applies it to outgoing frames. A switch is
 * saved first, then all motion knowledge is dropped (range, marks, counter, endpoints, pending
 * sends, receiver state) and operationId is incremented. MapOutgoingDirection is where the flag
 * changes what is sent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JallaRex
{
	public partial class Main
	{
		private bool CanChangeDirection { get { return CanChangeSetup; } }

		private void InitializeDirectionMenu()
		{
			directionMenu = new ToolStripMenuItem { Name = "directionMenu" };
			forwardDirectionMenu = new ToolStripMenuItem { Name = "directionForward" };
			reverseDirectionMenu = new ToolStripMenuItem { Name = "directionReverse" };
			forwardDirectionMenu.Click += delegate { SetReverseDirection(false); };
			reverseDirectionMenu.Click += delegate { SetReverseDirection(true); };
			directionMenu.DropDownItems.AddRange(new ToolStripItem[] { forwardDirectionMenu, reverseDirectionMenu });
			settingsMenu.DropDownItems.Add(directionMenu);
		}

		private void RefreshDirectionMenu()
		{
			if (directionMenu == null)
				return;
			directionMenu.Text = L("menu.direction");
			forwardDirectionMenu.Text = L("direction.forward");
			reverseDirectionMenu.Text = L("direction.reverse");
			forwardDirectionMenu.Checked = !reverseDirection;
			reverseDirectionMenu.Checked = reverseDirection;
		}

		/// <summary>
		/// Returns false when setup is locked or saving fails. An unchanged value only refreshes
		/// the menu, and saving comes before any reset, so a failed save leaves all state as it
		/// was.
		/// </summary>
		private bool SetReverseDirection(bool reverse)
		{
			if (!CanChangeDirection)
				return false;
			if (reverseDirection == reverse)
			{
				RefreshDirectionMenu();
				return true;
			}
			try
			{
				store.SaveReverseDirection(reverse);
			}
			catch (Exception ex)
			{
				ShowError(ex);
				return false;
			}

			// Read before rangeReady is cleared, so the status can show that a range was
			// discarded.
			bool restoreRange = rangeReady && cfg.mode == 1;
			rangeReady = false;
			rangeDistance = 0;
			markedSettings = null;
			counter.disable();
			InvalidateEndpoints();
			lastMotionDirection = 0;
			operationId++;
			senderQueue.CancelPending();
			forwardReceiver.Reset();
			backwardReceiver.Reset();
			receiver.Reset();

			reverseDirection = reverse;
			RefreshDirectionMenu();
			SetStatus(restoreRange ? "direction-range" : "direction");
			UpdateControls();
			return true;
		}

		/// <summary>
		/// Only 12-byte frames beginning A5 5A are changed, and only when reversed. A command byte
		/// whose high nibble is 1 makes the frame dropped (null). 0x40 and 0x41 are swapped by
		/// flipping bit 0 on a copy, and then the CRC of bytes 0 to 9 is written low byte first
		/// into bytes 10 and 11.
		/// </summary>
		private byte[] MapOutgoingDirection(byte[] logical)
		{
			if (logical == null || !reverseDirection)
				return logical;
			if (logical.Length != 12 || logical[0] != 0xA5 || logical[1] != 0x5A)
				return logical;
			if ((logical[2] & 0xf0) == 0x10)
				return null;
			if (logical[2] != 0x40 && logical[2] != 0x41)
				return logical;
			byte[] mapped = (byte[])logical.Clone();
			mapped[2] = (byte)(mapped[2] ^ 1);
			int crc = ProtocolChecksum.Crc16(mapped, 10);
			mapped[10] = (byte)crc; mapped[11] = (byte)(crc >> 8);
			return mapped;
		}
	}
}
