/*
 * Finds USB serial devices in the background and keeps the port combo box in step with them.
 * StartDeviceDiscovery arms a one-second poll timer and a 250 ms one-shot timer.
 * HandleDeviceChange bumps a change counter, drops removed ports from the verified list and
 * restarts the short timer. RequestDeviceScan runs one scan at a time on deviceQueue, folds
 * requests that arrive meanwhile into one follow-up scan, and hands results back to the UI thread
 * with BeginInvoke. RenderDeviceChoices rebuilds the list only when entries or labels changed, and
 * keeps the selection on the active or last device key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace JallaRex
{
	public partial class Main : Form, Connect
	{
		/// <summary>
		/// While discovery is active the list may hold only a placeholder string, so a string item
		/// gives null here instead of being read as a port name.
		/// </summary>
		private string SelectedDevicePort()
		{
			if (lst_com.SelectedItem is DeviceChoice)
				return ((DeviceChoice)lst_com.SelectedItem).Device.PortName;
			return useDeviceDiscovery ? null : lst_com.SelectedItem as string;
		}

		/// <summary>
		/// Must run before any device change is handled, because the other methods return early
		/// until useDeviceDiscovery is set and deviceDiscovery exists.
		/// </summary>
		private void StartDeviceDiscovery(IDevicePlatform platform)
		{
			useDeviceDiscovery = true;
			deviceDiscovery = new DeviceDiscovery(platform);
			lbl_01.Text = L("device.label");
			lst_com.Items.Clear();
			deviceTimer.Interval = 1000;
			deviceTimer.Tick += delegate { RequestDeviceScan(false); };
			deviceChangeTimer.Interval = 250;
			// This timer is one-shot because it stops itself, so a burst of notifications, each
			// restarting it, gives a single scan 250 ms after the last one.
			deviceChangeTimer.Tick += delegate
			{
				deviceChangeTimer.Stop();
				RequestDeviceScan(false);
			};
			tips.SetToolTip(lst_com, string.Empty);
			store.Log("device-discovery start: version=" + typeof(Main).Assembly.GetName().Version +
				"; polling=1000 ms; unverified-port retry=2000..3000 ms");
			deviceTimer.Start();
			// Scans once at once instead of waiting for the first one-second tick.
			RequestDeviceScan(false);
		}

		/// <summary>
		/// Only three event codes are acted on; each one increments deviceChangeVersion, which
		/// turns true the cancel predicate of any scan already running.
		/// </summary>
		private void HandleDeviceChange(int eventCode, IntPtr data)
		{
			if (!useDeviceDiscovery || deviceDiscovery == null || closing || deviceDiscoveryClosing)
				return;
			if (eventCode != 7 && eventCode != 0x8000 && eventCode != 0x8004)
				return;
			deviceChangeVersion++;
			if (eventCode == 0x8004)
			{
				// For a removal the port name comes from the message data; if the connected
				// device's key ends in "|" plus that name (for example "|COM5"), the connection is
				// torn down now rather than after the next scan.
				string path = RemovedPortName(data);
				if (path != null)
				{
					// Kept so the next scan can call InvalidatePort for this port.
					removedDevicePorts.Add(path);
					if (connectionReady && activeDeviceKey != null &&
						activeDeviceKey.EndsWith("|" + path, StringComparison.OrdinalIgnoreCase))
						DeviceRemoved();

					// The verified list is filtered and redrawn at once, so the removed port
					// leaves the combo box before the delayed scan runs.
					List<UsbSerialDevice> retained = new List<UsbSerialDevice>();
					foreach (UsbSerialDevice device in verifiedDevices)
					{
						if (!string.Equals(device.PortName, path, StringComparison.OrdinalIgnoreCase))
							retained.Add(device);
					}
					verifiedDevices = retained.ToArray();
					RenderDeviceChoices();
				}
			}
			// Stop then Start restarts the 250 ms interval from now.
			deviceChangeTimer.Stop();
			deviceChangeTimer.Start();
		}

		/// <summary>
		/// Reads a record with a 32-bit size at offset 0, a 32-bit kind at offset 4 and a UTF-16
		/// name from offset 12; only kind 3 with a size of 14 to 4096 is accepted, and a size of
		/// 24, for example, reads (24-12)/2 = 6 characters.
		/// </summary>
		private static string RemovedPortName(IntPtr data)
		{
			if (data == IntPtr.Zero)
				return null;
			int size = System.Runtime.InteropServices.Marshal.ReadInt32(data);
			int kind = System.Runtime.InteropServices.Marshal.ReadInt32(data, 4);
			if (kind != 3 || size < 14 || size > 4096)
				return null;
			string value = System.Runtime.InteropServices.Marshal.PtrToStringUni(IntPtr.Add(data, 12), (size - 12) / 2);
			value = value.TrimEnd('\0');
			// After trailing nulls are trimmed, "COM7" and "Serial Port (COM7)" both yield "COM7";
			// any other text gives null.
			Match match = Regex.Match(value, @"(?:^|\()(COM[0-9]+)\)?$", RegexOptions.IgnoreCase);
			return match.Success ? match.Groups[1].Value : null;
		}

		/// <summary>
		/// If a scan is already running, the request is only recorded: deviceRescanRequested and an
		/// OR of retryFailed cause exactly one more scan when the current one ends, so scans never
		/// overlap.
		/// </summary>
		private void RequestDeviceScan(bool retryFailed)
		{
			if (!useDeviceDiscovery || deviceDiscovery == null || closing || deviceDiscoveryClosing)
				return;
			if (deviceScanBusy)
			{
				deviceRescanRequested = true;
				retryDevices |= retryFailed;
				return;
			}

			deviceScanBusy = true;
			// Captured now, so the worker uses the idle state as it was when the scan was asked
			// for.
			bool canProbe = !manualBusy && !taskActive && !jogging && !disconnecting;
			// deviceScanBusy is already set, so with no verified devices the placeholder is
			// redrawn with the scanning text.
			if (verifiedDevices.Length == 0 && (retryFailed || lst_com.Items.Count == 0))
				RenderDeviceChoices();
			UpdateControls();
			// The worker gets copies; changeVersion lets its cancel predicate notice any device
			// change made during the scan, and removed ports are cleared here so each one is
			// invalidated once.
			DeviceDiscovery discovery = deviceDiscovery;
			bool probeBackwards = reverseDirection;
			long changeVersion = deviceChangeVersion;
			string[] removed = new string[removedDevicePorts.Count];
			removedDevicePorts.CopyTo(removed);
			removedDevicePorts.Clear();
			deviceQueue.Enqueue(delegate
			{
				UsbSerialDevice[] devices;
				try
				{
					Thread.Sleep(110);
					foreach (string port in removed)
						discovery.InvalidatePort(port);
					devices = discovery.Scan(retryFailed, canProbe,
						delegate { return deviceDiscoveryClosing || changeVersion != deviceChangeVersion; },
						store.Log, probeBackwards);
				}
				catch (Exception ex)
				{
					store.Log("device-discovery: " + ex.GetType().Name + ": " + ex.Message);
					devices = null;
				}
				// After an exception, devices stays null, so the previous verified list is kept.
				BeginInvoke((MethodInvoker)delegate()
				{
					// Cleared first so the follow-up RequestDeviceScan below can start; the
					// pending flags are taken before rendering, so a render failure, which is only
					// logged, does not block that follow-up.
					deviceScanBusy = false;
					if (deviceDiscoveryClosing)
						return;
					bool rescan = deviceRescanRequested;
					deviceRescanRequested = false;
					bool retry = retryDevices;
					retryDevices = false;
					try
					{
						if (devices != null)
							verifiedDevices = devices;
						RenderDeviceChoices();
					}
					catch (Exception ex)
					{
						store.Log("device-discovery: " + ex.GetType().Name + ": " + ex.Message);
					}
					if (rescan || retry)
						RequestDeviceScan(retry);
				});
				return 0;
			},
			null);
		}

		/// <summary>
		/// Does nothing while the drop-down is open. The wanted selection is the active device when
		/// connected, otherwise the current choice, or lastDeviceKey when none is chosen.
		/// </summary>
		private void RenderDeviceChoices()
		{
			if (!useDeviceDiscovery)
				return;
			if (lst_com.DroppedDown)
				return;
			DeviceChoice selected = lst_com.SelectedItem as DeviceChoice;
			string desired = connectionReady ? activeDeviceKey :
				(selected == null ? lastDeviceKey : selected.Device.Key);
			List<DeviceChoice> replacement = new List<DeviceChoice>();
			foreach (UsbSerialDevice device in verifiedDevices)
			{
				// A device in use is marked busy unless it is the one this window is connected to.
				bool busy = device.InUse && (!connectionReady ||
					!string.Equals(device.Key, activeDeviceKey, StringComparison.OrdinalIgnoreCase));
				replacement.Add(new DeviceChoice
				{
					Device = device,
					Text = L("device.name") + " (" + device.PortName + ")" + (busy ? " — " + L("device.busy") : "")
				});
			}
			string empty = L(deviceScanBusy ? "device.scanning" : "device.none");
			// The list is updated in place only if it has the same item count (1 for the
			// placeholder when there are no devices) and each item has the same key and text; with
			// zero devices the single item must equal the current placeholder text. Otherwise the
			// list is rebuilt.
			bool updateItems = lst_com.Items.Count == Math.Max(1, replacement.Count);
			for (int index = 0; updateItems && index < replacement.Count; index++)
			{
				DeviceChoice item = lst_com.Items[index] as DeviceChoice;
				updateItems = item != null && item.Device.Key == replacement[index].Device.Key &&
					item.Text == replacement[index].Text;
			}
			if (updateItems && replacement.Count == 0)
				updateItems = string.Equals(lst_com.Items[0] as string, empty, StringComparison.Ordinal);
			if (updateItems)
			{
				// In place, only the Device objects are swapped and the selection moved, so
				// Items.Clear never resets the selection.
				for (int index = 0; index < replacement.Count; index++)
				{
					DeviceChoice item = (DeviceChoice)lst_com.Items[index];
					item.Device = replacement[index].Device;
					if (string.Equals(item.Device.Key, desired, StringComparison.OrdinalIgnoreCase) &&
						lst_com.SelectedIndex != index)
						lst_com.SelectedIndex = index;
				}
				return;
			}

			lst_com.BeginUpdate();
			try
			{
				lst_com.Items.Clear();
				foreach (DeviceChoice choice in replacement)
				{
					lst_com.Items.Add(choice);
					if (string.Equals(choice.Device.Key, desired, StringComparison.OrdinalIgnoreCase))
						lst_com.SelectedItem = choice;
				}
				if (lst_com.Items.Count == 0)
				{
					lst_com.Items.Add(empty);
					lst_com.SelectedIndex = 0;
				}
				else if (lst_com.SelectedIndex < 0)
				{
					// If nothing matched the wanted key, the first device not in use is chosen,
					// with the first item as fallback.
					lst_com.SelectedIndex = 0;
					foreach (DeviceChoice choice in lst_com.Items)
					{
						if (!choice.Device.InUse)
						{
							lst_com.SelectedItem = choice;
							break;
						}
					}
				}
				// Wide enough for a label with a four-digit port number, plus a margin.
				lst_com.DropDownWidth = Math.Max(lst_com.Width,
					TextRenderer.MeasureText(L("device.name") + " (COM1000)", lst_com.Font).Width + 30);
				tips.SetToolTip(lst_com, string.Empty);
			}
			finally
			{
				lst_com.EndUpdate();
			}
			EnsureCompactDeviceTextFits();
		}

		/// <summary>
		/// Clears configuration, endpoint and connection state at once, and queues the port close
		/// on senderQueue, where a close failure is logged rather than thrown.
		/// </summary>
		private void DeviceRemoved()
		{
			appliedConfiguration = null;
			CancelLocal();
			InvalidateEndpoints();
			lastMotionDirection = 0;
			connectionReady = false;
			activeDeviceKey = null;
			senderQueue.Enqueue(delegate
			{
				try { CloseDevicePort(); }
				catch (Exception ex) { store.Log("device-removed: " + ex.Message); }
				return 0;
			},
			null);
			statusKey = "device-removed";
			RefreshStatusText();
			UpdateControls();
		}

		private void DisposeDeviceDiscovery()
		{
			// Set first, so queued UI callbacks and the cancel predicate of a running scan stop
			// before the timers and queue are disposed.
			deviceDiscoveryClosing = true;
			deviceTimer.Stop();
			deviceTimer.Dispose();
			deviceChangeTimer.Stop();
			deviceChangeTimer.Dispose();
			deviceQueue.Dispose();
		}
	}
}
