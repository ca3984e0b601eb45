/*
 * Handles the controller type, rail or Micromate with a knob pitch, chosen from the settings menu,
 * and saves it. A selection is checked against the current step and backlash inputs, then saved,
 * then applied to cfg, where a pitch change invalidates endpoints and recomputes the UI ranges.
 * The last choice lives in device-types.xml; when it belongs to a connected device it is also
 * saved per device in controller-types under a hashed file name. With no connection the saved
 * choice is marked pending, and MotorForConnection passes it to the next matching connection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Linq;

namespace JallaRex
{
	public partial class Main
	{
		private void InitializeDeviceTypeMenu()
		{
			// With an instance profile, the per-device directory comes from a SettingsStore built
			// with null rather than from this instance's store.
			string root = instanceProfile == null ? store.DirectoryPath : new SettingsStore(null).DirectoryPath;
			motorDirectory = Path.Combine(root, "controller-types");
			deviceTypeMenu = new ToolStripMenuItem { Name = "deviceTypeMenu" };
			railMenu = new ToolStripMenuItem("Rail") { Name = "typeRail" };
			micromateMenu = new ToolStripMenuItem("Micromate") { Name = "typeMicromate" };
			// Rail keeps the current pitch value but clears the Micromate flag.
			railMenu.Click += delegate { SelectMotor(new MotorSelection(false, motor.Pitch)); };
			micromateMenu.Click += delegate { EditMicromate(); };
			deviceTypeMenu.DropDownItems.AddRange(new ToolStripItem[] { railMenu, micromateMenu });
			settingsMenu.DropDownItems.Add(deviceTypeMenu);
		}

		private void RefreshDeviceTypeMenu()
		{
			deviceTypeMenu.Text = L("device.type");
			railMenu.Checked = !motor.Micromate;
			micromateMenu.Checked = motor.Micromate;
			micromateMenu.Text = motor.Micromate ? "Micromate (" +
				motor.Pitch.ToString("0.######", CultureInfo.CurrentCulture) + " " + L("device.pitch-unit") + ")" : "Micromate";
		}

		/// <summary>
		/// Opens a modal pitch dialog that closes on OK only when the text parses in the current
		/// culture without a sign, passes Settings.ValidPitch and has at most six decimals: 0.25
		/// passes the rounding check, while 0.1234567 fails it. Cancel leaves the motor unchanged.
		/// </summary>
		private void EditMicromate()
		{
			if (!CanChangeSetup)
				return;
			using (Form dialog = new Form())
			{
				dialog.Text = "Micromate";
				dialog.Font = Font;
				dialog.AutoSize = true;
				dialog.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.MinimizeBox = dialog.MaximizeBox = dialog.ShowInTaskbar = false;
				FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown,
					WrapContents = false, Padding = new Padding(12) };
				row.Controls.Add(new Label { Text = L("device.pitch-label"), AutoSize = true });
				TextBox input = new TextBox { Name = "knobPitch", Width = 180,
					Text = motor.Pitch.ToString("0.######", CultureInfo.CurrentCulture) };
				row.Controls.Add(input);
				FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
				Button ok = new Button { Text = "OK", AutoSize = true };
				Button cancel = new Button { Text = L("custom.cancel"), AutoSize = true, DialogResult = DialogResult.Cancel };
				// The OK handler writes this variable, so after the dialog returns it holds the
				// last value that parsed.
				decimal pitch = motor.Pitch;
				ok.Click += delegate
				{
					if (!decimal.TryParse(input.Text.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out pitch) ||
						!Settings.ValidPitch(pitch) || decimal.Round(pitch, 6) != pitch)
					{
						MessageBox.Show(dialog, L("device.pitch-error"), "Micromate");
						input.Focus();
						input.SelectAll();
						return;
					}
					dialog.DialogResult = DialogResult.OK;
				};
				buttons.Controls.AddRange(new Control[] { ok, cancel });
				row.Controls.Add(buttons);
				dialog.Controls.Add(row);
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				dialog.Shown += delegate { input.Focus(); input.SelectAll(); };
				if (dialog.ShowDialog(this) == DialogResult.OK)
					SelectMotor(new MotorSelection(true, pitch));
			}
		}

		private string MotorPreferencePath { get { return Path.Combine(store.DirectoryPath, "device-types.xml"); } }

		/// <summary>
		/// Loads the last selection at startup. A file over 1 MB or with a root other than last is
		/// rejected, and every failure is only logged, so the defaults stay in place.
		/// </summary>
		private void RestoreDeviceType()
		{
			try
			{
				if (!File.Exists(MotorPreferencePath))
					return;
				if (new FileInfo(MotorPreferencePath).Length > 1048576L)
					throw new InvalidDataException("format");
				XElement element = XElement.Load(MotorPreferencePath);
				if (element.Name != "last")
					throw new InvalidDataException("format");
				MotorSelection selection = MotorSelection.Read(element);
				lastMotorPreference = element;
				motor = selection;
				cfg.KnobPitch = selection.ActivePitch;
			}
			catch (Exception ex) { store.Log("device types: " + ex.Message); }
		}

		/// <summary>
		/// The file name is the SHA-256 of the upper-cased key in 64 hex digits, so keys that
		/// differ only in case share one file and the key's characters never appear in the path.
		/// </summary>
		private string MotorFile(string key)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key.ToUpperInvariant()));
				return Path.Combine(motorDirectory, BitConverter.ToString(hash).Replace("-", "") + ".xml");
			}
		}

		/// <summary>
		/// A pending preference wins when its key is empty or equals this key. Otherwise the
		/// device's own file is read; a device with no file defaults to rail with pitch 0.2, and a
		/// file over 4 KB throws.
		/// </summary>
		private MotorSelection MotorForConnection(string key)
		{
			XElement pending = lastMotorPreference;
			if (pending != null && (bool)pending.Attribute("pending") &&
				((string)pending.Attribute("key") == "" || (string)pending.Attribute("key") == key))
				return MotorSelection.Read(pending);

			string file = MotorFile(key);
			if (!File.Exists(file))
				return new MotorSelection(false, 0.2m);
			if (new FileInfo(file).Length > 4096L)
				throw new InvalidDataException("format");
			return MotorSelection.Read(XElement.Load(file));
		}

		private void SaveMotor(string key, MotorSelection selection)
		{
			// Not connected gives pending=true and a key from the combo choice, or "" when there
			// is none.
			bool saveController = connectionReady && key != null && key == activeDeviceKey;
			XElement element = new XElement("last", new XAttribute("key", key ?? ""),
				new XAttribute("pending", !saveController),
				new XAttribute("micromate", selection.Micromate), new XAttribute("pitch", selection.Pitch));
			if (saveController)
				SettingsStore.AtomicWrite(MotorFile(key), element.ToString());
			// The preference file is always written. Its failure is rethrown only when no device
			// file was written, because then nothing else recorded the choice.
			try { SettingsStore.AtomicWrite(MotorPreferencePath, element.ToString()); }
			catch (Exception ex)
			{
				if (!saveController)
					throw;
				store.Log("last device type: " + ex.Message);
			}
			// Set only after the writes, so a write that throws leaves the previous pending
			// preference in effect.
			lastMotorPreference = element;
		}

		private void ApplyProfileParameters(Settings source)
		{
			cfg.set(ProfileForCurrentDevice(source));
		}

		/// <summary>
		/// Copies the profile but keeps the current pitch. In mode 0 with a requested distance and
		/// a pitch different from the source, the distance is applied again for the new pitch. The
		/// result must validate, or its error text is thrown.
		/// </summary>
		private Settings ProfileForCurrentDevice(Settings source)
		{
			Settings profile = source.Clone();
			profile.KnobPitch = cfg.KnobPitch;
			if (profile.mode == 0 && profile.RequestedDistanceMm.HasValue && profile.KnobPitch != source.KnobPitch)
				profile.SetDistance(profile.RequestedDistanceMm.Value);
			string error;
			if (!profile.Validate(false, out error))
				throw new InvalidDataException(error);
			return profile;
		}

		private void CheckMotorStep(MotorSelection selection)
		{
			CheckMotorParameters(selection, lst_step_unit.SelectedIndex,
				(double)txt_step_length.Value, txt_backlash.Value);
		}

		/// <summary>
		/// Checks against a throwaway Settings that holds only the new pitch. Backlash below its
		/// minimum throws a message key that depends on whether the pitch is zero, and a step the
		/// profile cannot encode throws device.step.
		/// </summary>
		private static void CheckMotorParameters(MotorSelection selection, int unit, double length, decimal backlash)
		{
			Settings profile = new Settings { KnobPitch = selection.ActivePitch };
			if (backlash < profile.MinimumBacklashMicrometers)
				throw new InvalidDataException(selection.ActivePitch == 0.0m ? "backlash" : "device.backlash");
			if (!profile.CanEncodeStep(unit, length))
				throw new InvalidDataException("device.step");
		}

		/// <summary>
		/// The target key is the connected device, else the combo's choice, or null while a
		/// placeholder is shown. Check, save and apply run in that order, so a failed check or save
		/// leaves cfg untouched and shows the error.
		/// </summary>
		private bool SelectMotor(MotorSelection selection)
		{
			if (!CanChangeSetup)
				return false;
			DeviceChoice choice = lst_com.SelectedItem as DeviceChoice;
			string key = connectionReady ? activeDeviceKey : (choice == null ? null : choice.Device.Key);
			try
			{
				CheckMotorStep(selection);
				SaveMotor(key, selection);
				ApplyMotor(selection);
				return true;
			}
			catch (Exception ex) { ShowError(ex); return false; }
		}

		private void SetBacklashRange()
		{
			txt_backlash.Minimum = cfg.MinimumBacklashMicrometers;
			txt_backlash.DecimalPlaces = cfg.KnobPitch == 0 ? 4 : 12;
		}

		/// <summary>
		/// On a pitch change, endpoints and the applied configuration are dropped. Ranges are
		/// recomputed with updatingUi set so change handlers stay quiet, and the control values,
		/// which the new limits may have clamped, are copied back into cfg.
		/// </summary>
		private void ApplyMotor(MotorSelection selection)
		{
			bool changed = cfg.KnobPitch != selection.ActivePitch;
			motor = selection;
			cfg.KnobPitch = selection.ActivePitch;
			RefreshDeviceTypeMenu();
			if (changed)
			{
				InvalidateEndpoints();
				lastMotionDirection = 0;
				appliedConfiguration = null;
				bool oldUpdating = updatingUi;
				updatingUi = true;
				try
				{
					SetStepRange(lst_step_unit.SelectedIndex);
					SetBacklashRange();
					ApplyDistanceUnitRange();
					cfg.step_unit = lst_step_unit.SelectedIndex;
					cfg.step_length = (double)txt_step_length.Value;
					cfg.backlash = (double)txt_backlash.Value;
				}
				finally { updatingUi = oldUpdating; }
				if (chk_by_distance.Checked)
					changeTotalSteps();
				SetStatus("ready");
				PreviewChanged(this, EventArgs.Empty);
				RefreshManualStepTips();
			}
			UpdateControls();
		}
	}
}
