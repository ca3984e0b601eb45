/*
 * Builds and runs the main window's controls in code: it creates the menu bar and status bar,
 * configures the numeric inputs, loads and saves preferences, and applies the chosen language's
 * texts. The form fields are read into a validated clone of cfg; this feeds the preview labels
 * and, once committed, cfg itself. UpdateControls is the single place that sets which controls are
 * enabled and visible, based on connection, motion and marking state. The updatingUi flag is
 * raised around every programmatic value change, so the ValueChanged handlers ignore changes the
 * code makes itself. Status and error keys become localized text through L, and write sends
 * command bytes to the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Linq;
#pragma warning disable 612, 618, 67
#pragma warning disable 168, 169, CS0414, 108
namespace JallaRex
{
	public partial class Main : System.Windows.Forms.Form, Connect, System.Windows.Forms.IMessageFilter
	{


		/// <summary>
		/// ReadPreferences checks the stored trigger name against triggerMenu, and ChangeLanguages
		/// needs topMenu and tips, so this must run before both.
		/// </summary>
		private void BuildMenu()
		{
			this.topMenu = new System.Windows.Forms.MenuStrip();
			this.topMenu.Name = "topMenu";
			this.topMenu.Font = new System.Drawing.Font("Segoe UI", 10.0F);


			this.languageMenu = new System.Windows.Forms.ToolStripMenuItem("语言 / Language");
			this.languageMenu.Name = "languageMenu";
			for (int i = 0; i < UILanguages.Count; i++)
			{
				// A per-iteration copy is needed: the for variable i is shared across iterations,
				// so capturing it would make every Click call SetLanguage(UILanguages.Count).
				int index = i;
				ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem(UILanguages.NativeName(i));
				item.Name = "language_" + UILanguages.Code(i);
				item.Tag = UILanguages.Code(i);
				item.Click += delegate { SetLanguage(index); };
				languageItems.Add(item);
				this.languageMenu.DropDownItems.Add(item);
			}
			// The first two language entries are also kept as chineseMenu and englishMenu, so this
			// indexing needs UILanguages to supply at least two entries.
			this.chineseMenu = this.languageItems[0];
			this.chineseMenu.Name = "languageChinese";
			this.englishMenu = this.languageItems[1];
			this.englishMenu.Name = "languageEnglish";
			this.connectionMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.connectionMenu.Name = "connectionMenu";
			this.refreshMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.refreshMenu.Name = "refreshPorts";
			this.refreshMenu.Click += delegate { RefreshPorts(); };
			this.connectionMenu.DropDownItems.Add(this.refreshMenu);


			this.triggerMenu = new System.Windows.Forms.ToolStripMenuItem { Name = "triggerMenu" };
			// The loop takes item 0 each time until the context menu is empty, because the
			// collection cannot be modified while a foreach walks it.
			while (MainContextMenu.Items.Count > 0)
			{
				ToolStripItem item = MainContextMenu.Items[0];
				MainContextMenu.Items.Remove(item);
				this.triggerMenu.DropDownItems.Add(item);
			}
			// OlympusCapture is added only if it was not among the moved items, so the menu never
			// holds two items with that key.
			if (!triggerMenu.DropDownItems.ContainsKey ("OlympusCapture"))
			{
				this.triggerMenu.DropDownItems.Add(this.OlympusCapture);
			}
			// ShortcutKeyDisplayString only shows the key text beside the item; it does not
			// register Ctrl+1 or F12 as a shortcut.
			this.triggerMenu.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem ("NXTether") { Name = "NXTether", ShortcutKeyDisplayString = "Ctrl+1" });
			this.triggerMenu.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem ("FUJIFILM_TetherApp") { Name = "FUJIFILM_TetherApp", ShortcutKeyDisplayString = "F12" });
			this.customKeyboardMenu = new ToolStripMenuItem { Name = "CustomKeyboard" };
			this.configureKeyboardMenu = new ToolStripMenuItem { Name = "configureKeyboard" };
			this.testTriggerMenu = new ToolStripMenuItem { Name = "testTrigger" };
			this.triggerMenu.DropDownItems.Add(this.customKeyboardMenu);
			this.triggerMenu.DropDownItems.Add(new ToolStripSeparator());
			this.triggerMenu.DropDownItems.Add(this.configureKeyboardMenu);
			this.triggerMenu.DropDownItems.Add(this.testTriggerMenu);
			// The width cap of 17 font heights makes a long hint wrap; a height of 0 leaves the
			// height unlimited.
			this.triggerPreviewHint = new System.Windows.Forms.Label
			{
				AutoSize = true, Font = this.topMenu.Font,
				BackColor = Color.Transparent, ForeColor = Color.Black,
				UseMnemonic = false, MaximumSize = new Size (this.topMenu.Font.Height * 17, 0),
				Padding = new System.Windows.Forms.Padding(6, 3, 6, 3)
			};
			this.triggerMenu.DropDownItems.Add(new System.Windows.Forms.ToolStripControlHost(this.triggerPreviewHint)
			{
				Name = "triggerPreviewHint"
			});
			// While the trigger drop-down is open, the hint switches between black and dim gray
			// every 800 ms. Closing the menu stops the timer and resets the colour to black. The
			// timer is owned by components, so it is disposed with the form.
			System.Windows.Forms.Timer previewHintTimer = new System.Windows.Forms.Timer(this.components) { Interval = 800 };
			previewHintTimer.Tick += delegate { this.triggerPreviewHint.ForeColor = this.triggerPreviewHint.ForeColor == Color.Black ? Color.DimGray : Color.Black; };
			this.triggerMenu.DropDown.Opened += delegate { previewHintTimer.Start(); };
			this.triggerMenu.DropDown.Closed += delegate { previewHintTimer.Stop(); this.triggerPreviewHint.ForeColor = Color.Black; };
			this.InitializeVirtualMouseMenu();
			// The moved items keep their names, so clicks on the top menu reach the handler the
			// context menu used. The panel's context menu is cleared because its items now live
			// here.
			this.triggerMenu.DropDownItemClicked += this.MainContextMenu_ItemClicked;
			this.MainPanel.ContextMenuStrip = null;
			this.settingsMenu = new System.Windows.Forms.ToolStripMenuItem { Name = "settingsMenu" };
			this.topMenu.Items.Add(this.settingsMenu);
			this.settingsMenu.DropDownItems.Add(this.languageMenu);
			this.InitializeSetupMenus();
			this.InitializeDirectionMenu();
			this.InitializeDeviceTypeMenu();
			this.InitializeAutoBacklashMenu();
			this.InitializeMotionShortcuts();
			// connectionMenu is added after the Initialize calls, so it appears below anything
			// they add to settingsMenu.
			this.settingsMenu.DropDownItems.Add(this.connectionMenu);
			this.InitializeToolsMenu();


			// Measured and applied before topMenu and statusBar join Controls below, so only
			// the designer controls are shifted.
			int menuInset = this.topMenu.GetPreferredSize(Size.Empty).Height;
			foreach (Control control in this.Controls)
			{
				control.Top += menuInset;
			}

			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.statusBar.Name = "statusBar";
			this.statusBar.Font = this.topMenu.Font;
			this.statusBar.MinimumSize = new System.Drawing.Size(0, this.topMenu.Font.Height + 6);
			this.statusText = new System.Windows.Forms.ToolStripStatusLabel ();
			this.statusText.Name = "statusText";
			this.statusText.Spring = true;
			this.statusText.TextAlign = ContentAlignment.MiddleLeft;
			this.statusBar.Items.Add(this.statusText);

			// The client area grows by both strip heights, so the shifted designer controls keep
			// their space. For example, a 400-pixel client with a 28-pixel menu and a 26-pixel
			// status bar becomes 454.
			this.ClientSize = new Size (this.ClientSize.Width, this.ClientSize.Height + menuInset + this.statusBar.GetPreferredSize (Size.Empty).Height);
			this.Controls.Add(this.topMenu);
			this.Controls.Add(this.statusBar);
			// Both strips are brought to the front so they are drawn above the designer controls
			// that now sit under them.
			this.topMenu.BringToFront();
			this.statusBar.BringToFront();

			this.MainMenuStrip = this.topMenu;
			this.tips = new ToolTip(this.components);
		}
		/// <summary>
		/// Walks the tree depth-first and indexes every named descendant by Name. A later control
		/// with the same name overwrites an earlier one. Unnamed controls are skipped, but their
		/// children are still visited. ChangeLanguages uses this map to match package keys to
		/// controls.
		/// </summary>
		private void CollectControls(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				if (!string.IsNullOrEmpty(child.Name))
				{
					this.controls[child.Name] = child;
				}
				this.CollectControls(child);
			}
		}
		private void ConfigureInputs()
		{
			// Changing Minimum or Maximum can clamp Value and raise ValueChanged, so the flag
			// stays up until all ranges are set.
			this.updatingUi = true;
			try
			{
				this.txt_waiting_time.Minimum = 0.3M;
				this.txt_waiting_time.Maximum = 99.0M;
				this.txt_waiting_time.DecimalPlaces = 1;
				this.txt_waiting_time.Increment = 0.1M;
				this.txt_shutters_per_step.Minimum = 1.0M;
				this.txt_shutters_per_step.Maximum = 99.0M;
				this.txt_shutter_interval.Minimum = 0.3M;
				this.txt_shutter_interval.Increment = 0.1M;
				this.txt_shutter_interval.Maximum = 200.0M;
				this.txt_shutter_interval.DecimalPlaces = 1;
				this.txt_backlash.Minimum = 1.0M;
				this.txt_backlash.Maximum = 220.0M;
				this.txt_backlash.DecimalPlaces = 4;
				this.txt_step_length.Maximum = Settings.MaxSteps;
				this.txt_step_length.Width = this.pnl_step_length.ClientSize.Width;
				this.txt_step_length.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
				this.txt_distance.Width = this.pnl_distance.ClientSize.Width;
				this.txt_distance.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
				this.lbl_13_01.AutoSize = true;
				this.lbl_13_01.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.InitializeDistanceUnits();
				// This near-unbounded maximum is the limit UpdatePreview checks the computed
				// minimum loop gap against.
				this.txt_loop_gap.Maximum = 999999999999L;
				this.txt_loop_gap.DecimalPlaces = 2;
				this.txt_loop_gap.Minimum = 1.0M;
				this.txt_loop_times.Maximum = 9999.0M;
				this.txt_loop_times.Minimum = 2.0M;
				this.txt_loop_times.Value = 3.0M;
				this.lst_com.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.lst_com.SelectionChangeCommitted += this.DeviceSelectionCommitted;
				// The redraw is deferred through Post rather than run inside the DropDownClosed
				// event.
				this.lst_com.DropDownClosed += delegate { this.Post(this.RenderDeviceChoices); };
				this.lst_step_unit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				// With 500 ms timeouts, a stalled write on sp throws instead of waiting, and
				// write() catches it.
				this.sp.WriteTimeout = 500;
				this.sp.ReadTimeout = 500;
			}
			finally
			{
				this.updatingUi = false;
			}

			// The preview handlers are attached only after the finally block, so setting the
			// ranges above never triggers a preview.
			this.txt_waiting_time.ValueChanged += this.PreviewChanged;
			this.txt_shutters_per_step.ValueChanged += this.PreviewChanged;
			this.txt_shutter_interval.ValueChanged += this.PreviewChanged;
			this.txt_backlash.ValueChanged += this.PreviewChanged;
			this.chk_beep.CheckedChanged += this.PreviewChanged;
		}
		private void ReadPreferences()
		{
			// Defaults are set before the file is read: with layout kind 2 the language follows
			// the UI culture, otherwise index 1 is used.
			followSystemLanguage = ExperimentalLayoutKind == 2;
			lang = followSystemLanguage
				? UILanguages.FromDisplayCulture(CultureInfo.CurrentUICulture)
				: 1;
			try
			{
				string[] values = this.store.ReadPreferences().Replace("\r", string.Empty).Split('\n');
				string storedLanguage = values.Length > 0 ? values[0].Trim() : "auto";
				if (storedLanguage.Length > 0 && !string.Equals(storedLanguage, "auto", StringComparison.OrdinalIgnoreCase))
				{
					followSystemLanguage = false;
					lang = UILanguages.IndexOf(storedLanguage);
				}
				if ((values.Length > 1) && this.triggerMenu.DropDownItems.ContainsKey(values[1]))
				{
					this.currentMenu = values[1];
				}
				// A failure in any read inside this try skips the reads after it, but the
				// auto-backlash and motion-shortcut blocks below still run.
				this.keyboardAction = this.store.ReadKeyboardAction();
				this.reverseDirection = this.store.ReadReverseDirection();
				ReadDistancePreference();
			}
			catch (Exception exception)
			{
				this.store.Log("preferences: " + exception);
			}
			try
			{
				this.autoBacklash = this.store.ReadAutoBacklash();
			}
			catch (Exception exception)
			{
				this.store.Log("auto-backlash: " + exception);
			}
			try
			{
				// Motion shortcuts are on only when the file exists and its trimmed text is
				// exactly "on", case included.
				this.motionShortcutsEnabled = File.Exists(MotionShortcutPath) &&
					File.ReadAllText(MotionShortcutPath).Trim() == "on";
			}
			catch (Exception exception) { this.store.Log("motion-shortcuts: " + exception); }
		}
		private void SavePreferences()
		{
			try
			{
				// Following the system language is saved as "auto", which ReadPreferences treats
				// as no fixed choice.
				this.store.SavePreferences(followSystemLanguage ? "auto" : UILanguages.Code(lang), this.currentMenu);
			}
			catch (Exception exception)
			{
				this.store.Log("preferences-save: " + exception);
				SetStatus("save-error");
			}
		}
		/// <summary>
		/// Takes an internal startup setup if LoadInternalStartup reports one. Otherwise it applies
		/// a startup profile file, if one is found, and saves it as the default named setup. With
		/// neither, cfg is left as it was.
		/// </summary>
		private void LoadStartupSettings()
		{
			this.path = store.DefaultPath;
			try
			{
				if (this.LoadInternalStartup())
				{
					return;
				}
				string startupPath = store.FindStartupPath();
				if (startupPath != null)
				{
					this.ApplyProfileParameters(this.store.Read(startupPath));
					// A profile in mode 1 already carries a range, so it counts as ready without
					// marking endpoints.
					this.rangeReady = cfg.mode == 1;
					this.currentSetupName = L("setup.default");
					this.setupStore.Save(CaptureSetup(this.currentSetupName, cfg));
				}
			}
			catch (Exception exception)
			{
				this.store.Log("profile-load: " + exception);
				// statusKey is set directly without RefreshStatusText, so the error shows on the
				// next status refresh.
				this.statusKey = "load-error";
			}
		}
		private void SetLanguage(int value)
		{
			// The language is locked during compensation, and indexes outside the known languages
			// are ignored.
			if (compensationActive || value < 0 || value >= UILanguages.Count)
			{
				return;
			}
			followSystemLanguage = false;
			lang = value;
			this.ChangeLanguages();
			this.SavePreferences();
		}
		private void ChangeLanguages()
		{
			if (this.topMenu == null) { return; }
			// The caller's flag is saved and restored rather than cleared, so a call made while
			// updatingUi is already true leaves it true.
			bool previous = updatingUi;
			this.updatingUi = true;
			try
			{
				Hashtable package = UILanguages.GetPackage(UILanguages.Code(lang));
				foreach (DictionaryEntry entry in package)
				{
					string key = entry.Key.ToString();
					// Input controls and the computed value labels are skipped, so translation
					// never overwrites entered numbers or preview results. For example, a package
					// key btn_start sets that button's text, while txt_steps is ignored.
					if (key.StartsWith("txt_", StringComparison.Ordinal) ||
						key.StartsWith("lst_", StringComparison.Ordinal) ||
						key == "lbl_12_02" || key == "lbl_12_04" ||
						key.StartsWith("lbl_loop", StringComparison.Ordinal)) { continue; }
					if (this.controls.TryGetValue(key, out Control control))
					{
						control.Text = Convert.ToString(entry.Value);
					}
				}
				// The step unit labels are replaced only when the list holds exactly two entries.
				// The distance unit list below is written at indexes 0 and 1 without a count
				// check.
				if (this.lst_step_unit.Items.Count == 2)
				{
					this.lst_step_unit.Items[0] = this.L("unit.fast");
					this.lst_step_unit.Items[1] = this.L("unit.slow");
				}
				this.lst_distance_unit.Items[0] = this.L("lbl_09_02");
				this.lst_distance_unit.Items[1] = this.L("lbl_11_02");
				this.languageMenu.Text = this.L("menu.language");
				this.settingsMenu.Text = this.L("menu.settings");
				this.RefreshToolsMenu();
				this.RefreshDirectionMenu();
				this.RefreshDeviceTypeMenu();
				this.RefreshAutoBacklashMenu();
				this.RefreshMotionShortcuts();
				this.connectionMenu.Text = this.L("menu.connection");
				this.refreshMenu.Text = this.L(useDeviceDiscovery ? "device.refresh" : "menu.refresh");
				for (int index = 0; index < this.languageItems.Count; index++)
				{
					this.languageItems[index].Checked = index == lang;
				}
				this.Controller.Text = this.L("menu.controller");
				// Both dialogs share one filter. Because DefaultExt is "wm" and AddExtension is
				// on, a file name typed without an extension is saved with .wm.
				this.dlg_open.Filter = this.dlg_save.Filter = this.L("dialog.filter");
				this.dlg_open.Title = this.L("dialog.open");
				this.dlg_save.Title = this.L("dialog.save");
				this.dlg_save.DefaultExt = "wm";
				this.dlg_save.AddExtension = true;
				// This tooltip reuses lbl_16_04's text, so it must come after the package loop
				// above has translated that label.
				this.tips.SetToolTip(this.txt_loop_gap, this.lbl_16_04.Text);
				this.tips.SetToolTip(this.txt_shutter_interval, this.L("tip.interval"));
				this.tips.SetToolTip(this.txt_step_length, this.L("tip.step"));
				this.triggerMenu.Text = this.L("menu.trigger");
				this.customKeyboardMenu.Text = this.L("menu.custom");
				this.configureKeyboardMenu.Text = this.L("menu.configure");
				this.testTriggerMenu.Text = this.L("menu.test");
				this.triggerPreviewHint.Text = this.L("trigger.preview-hint");
				this.virtualMouseMenu.Text = this.L("mouse.title");
				this.configureMouseMenu.Text = this.L("mouse.configure");
				this.UpdateTriggerChecks();
				if (this.useDeviceDiscovery)
				{
					this.lbl_01.Text = this.L("device.label");
					this.RenderDeviceChoices();
				}
				this.RefreshSetupMenu();
				this.RefreshStatusText();
				this.RefreshManualStepPresentation();
				LayoutLocalizedControls();
			}
			finally { updatingUi = previous; }
			// UpdateControls runs after the flag is restored, so the state it sets is not treated
			// as a programmatic update.
			UpdateControls();
		}
		/// <summary>
		/// Copies cfg into the form with handlers muted. NumericUpDown throws when Value is outside
		/// Minimum and Maximum, so the backlash range and the step range are set before their
		/// values.
		/// </summary>
		private void loading()
		{
			this.updatingUi = true;
			try
			{
				this.txt_waiting_time.Value = (decimal)cfg.shutter_waiting_time;
				this.txt_shutters_per_step.Value = cfg.shutters_per_step;
				this.txt_shutter_interval.Value = (decimal)cfg.shutter_interval;
				this.SetBacklashRange();
				this.txt_backlash.Value = (decimal)cfg.backlash;
				this.chk_by_distance.Checked = (cfg.mode == 0);
				this.chk_e2e.Checked = (cfg.mode == 1);
				this.chk_beep.Checked = cfg.beep;
				this.chk_return.Checked = cfg.back;
				this.lst_step_unit.SelectedIndex = cfg.step_unit;
				lastUnit = cfg.step_unit;
				this.SetStepRange(cfg.step_unit);
				this.txt_step_length.Value = (decimal)cfg.step_length;
				ApplyDistanceUnitRange();
				// Shows the distance the user asked for when one is stored; otherwise the distance
				// is computed from the planned pulses.
				DisplayDistance(cfg.RequestedDistanceMm ?? cfg.Millimeters(cfg.PlannedPulses));
				this.txt_steps.Text = cfg.steps.ToString(CultureInfo.CurrentCulture);
				if (cfg.mode == 1)
				{
					// The marked range distance is kept only in mode 1, where ReadInputs later
					// turns it back into a step count.
					this.rangeDistance = cfg.getDistance();
				}
			}
			finally
			{
				this.updatingUi = false;
			}
			this.UpdatePreview(cfg);
			this.UpdateControls();
		}
		private void SetStepRange(int unit)
		{
			this.txt_step_length.Minimum = cfg.MinimumStep(unit);
			// Unit 0 steps by 0.01 and unit 1 steps by 1. The number of decimals depends on unit
			// and knob pitch: with no knob pitch, unit 1 gets 5 decimals; with a knob pitch, unit
			// 0 gets 15.
			this.txt_step_length.DecimalPlaces = cfg.KnobPitch > 0 ? (unit == 0 ? 15 : 12) : (unit == 0 ? 8 : 5);
			this.txt_step_length.Increment = unit == 0 ? 0.01M : 1.0M;
		}
		/// <summary>
		/// Works on a clone, so cfg is unchanged unless validation passes. Failures are thrown as
		/// InvalidDataException whose message is a key that ErrorText translates.
		/// </summary>
		private Settings ReadInputs(bool forDevice)
		{
			// ValidateChildren first commits any text still being typed in a numeric box, so the
			// values read below are current.
			this.ValidateChildren();
			Settings value = cfg.Clone();
			value.shutter_waiting_time = (double)this.txt_waiting_time.Value;
			value.shutters_per_step = (int)this.txt_shutters_per_step.Value;
			value.shutter_interval = (double)this.txt_shutter_interval.Value;
			value.backlash = (double)this.txt_backlash.Value;
			value.beep = this.chk_beep.Checked;
			// Looping forces a return to the start even when the return box is unchecked.
			value.back = this.chk_loop.Checked || this.chk_return.Checked;
			value.mode = this.chk_by_distance.Checked ? 0 : 1;
			value.step_unit = this.lst_step_unit.SelectedIndex;
			value.step_length = (double)this.txt_step_length.Value;
			value.RequestedDistanceMm = null;
			// Distance mode takes steps from the entered distance. Range mode recomputes them from
			// the marked range if one exists; otherwise the cloned step count is kept.
			if (value.mode == 0)
			{
				value.SetDistance(DistanceMillimeters());
			}
			else if (this.rangeReady)
			{
				value.steps = value.getSteps(this.rangeDistance);
			}
			string key;
			if (!value.Validate(forDevice, out key))
			{
				throw new InvalidDataException(key);
			}
			return value;
		}
		private bool CommitInputs(bool forDevice)
		{
			try
			{
				Settings value = ReadInputs(forDevice);
				// While endpoint marking is running, the step unit and pulse size must match those
				// used when marking began, or the marked range would no longer fit.
				if (this.counter.Enabled && this.markedSettings != null)
				{
					if (value.step_unit != this.markedSettings.step_unit ||
						value.GetStepPulses() != this.markedSettings.GetStepPulses())
					{
						throw new InvalidDataException("marked-step");
					}
				}
				this.cfg.set(value);
				this.updatingUi = true;
				try
				{
					// The derived step count and the forced return flag are written back under the
					// flag, so the form shows what cfg now holds.
					this.txt_steps.Text = this.cfg.steps.ToString();
					this.chk_return.Checked = this.cfg.back;
				}
				finally { this.updatingUi = false; }
				this.UpdatePreview(this.cfg);
				return true;
			}
			catch (Exception exception)
			{
				// Every failure, including a loop-gap overflow from UpdatePreview, becomes an
				// error message and a false return instead of an exception.
				this.ShowError(exception);
				return false;
			}
		}
		private void PreviewChanged(object sender, EventArgs e)
		{
			// Previews run only after startup and never during programmatic updates or motion.
			// Invalid input sets the "invalid" status instead of opening an error message.
			if (!this.initialized || this.updatingUi || this.taskActive || this.manualBusy || this.jogging)
			{
				return;
			}
			try
			{
				this.UpdatePreview(this.ReadInputs(false));
			}
			catch (Exception) { this.SetStatus("invalid"); }
		}
		private void UpdatePreview(Settings value)
		{
			if (taskActive) { return; }
			// The total distance shows at least four decimals and up to fifteen: 12.5 becomes
			// "12.5000" and 0.123456789 stays "0.123456789".
			this.txt_total_distance.Text = value.Millimeters(value.PlannedPulses).ToString(
				"0.0000###########", CultureInfo.CurrentCulture);
			this.lbl_12_02.Text = value.steps.ToString();
			this.lbl_12_04.Text = value.steps.ToString();
			this.txt_total_time.Text = Math.Ceiling(value.GetCycleDuration()).ToString(CultureInfo.CurrentCulture);
			if (this.chk_loop.Checked)
			{
				// The loop gap must exceed one cycle by at least 30 seconds, rounded up. For
				// example, a 95.2 s cycle gives a minimum of 126. Raising Minimum can raise Value,
				// so the change is made under the flag.
				double minimumGap = Math.Ceiling(value.GetCycleDuration() + 30.0);
				if (minimumGap > (double)this.txt_loop_gap.Maximum)
				{
					throw new ArgumentOutOfRangeException("loop-gap");
				}
				bool previous = this.updatingUi;
				this.updatingUi = true;
				try { this.txt_loop_gap.Minimum = (decimal)minimumGap; }
				finally { this.updatingUi = previous; }
			}
			this.UpdateLoopLabels();
			this.RefreshManualStepTips();
		}
		private void UpdateLoopLabels()
		{
			if (taskActive) { return; }
			this.lbl_loop_times.Text = this.txt_loop_times.Value.ToString ();
			this.lbl_loop_times_left.Text = this.chk_loop.Checked ? this.txt_loop_times.Value.ToString () : "—";
			this.lbl_loop_gap.Text = this.txt_loop_gap.Value.ToString ();
			// Total wait between loops in minutes, rounded up: a gap of 120 s with 3 loops gives
			// 120 × 2 / 60 = 4. A dash is shown when looping is off.
			this.lbl_loop_gap_left.Text = this.chk_loop.Checked ?
				Math.Ceiling ((double)(this.txt_loop_gap.Value * (this.txt_loop_times.Value - 1)) / 60.0).ToString () : "—";
		}
		private void UpdateControls()
		{
			// In layout kind 2 the viewport's scroll position is held while controls change, and
			// its previous setting is restored in finally, including after the early return below.
			ExperimentViewport viewport = ExperimentalLayoutKind == 2 ? experimentViewport : null;
			bool preservedScroll = viewport != null && viewport.PreserveScrollPosition;
			if (viewport != null) { viewport.PreserveScrollPosition = true; }
			try
			{
				UpdateRailAnimation();
				if (this.topMenu == null) { return; }
				UpdateConnectionTitle();
				// Connected needs both the ready flag and a live transport, so a port that closes
				// unexpectedly counts as disconnected.
				bool connected = connectionReady && this.isConnected();
				bool operating = taskActive || manualBusy || jogging || disconnecting || closing;
				this.btn_connect.Visible = !connected;
				this.btn_connect.Enabled = !operating && (!useDeviceDiscovery || this.SelectedDevicePort() != null);
				this.btn_disconnect.Visible = connected;
				this.btn_disconnect.Enabled = !disconnecting && !closing && !compensationActive;
				this.languageMenu.Enabled = !compensationActive;
				this.lst_com.Enabled = !operating;
				this.chk_loop.Enabled = !operating && !this.counter.Enabled;
				this.chk_return.Enabled = !this.chk_loop.Checked;
				this.panel_by_distance.Visible = this.chk_by_distance.Checked;
				bool interactive = connected && !taskActive && !manualBusy && !disconnecting && !closing;
				this.btn_one_back.Enabled = this.btn_one_go.Enabled = interactive && !jogging;
				this.btn_back.Enabled = this.btn_go.Enabled = interactive;
				// The shutter button works without a connection unless the selected trigger is
				// Controller, which fires through the device.
				this.btn_shutter.Enabled = !operating && (connected || this.currentMenu != "Controller");
				this.btn_check.Enabled = interactive && !jogging && !counter.Enabled;
				this.btn_mark_start.Enabled = interactive && !jogging && !chk_by_distance.Checked;
				this.btn_mark_end.Enabled = interactive && !jogging && this.counter.Enabled;
				bool ready = rangeReady && endpointPositionKnown && endpointRangeKnown;
				// Mark end replaces mark start while marking is running. In layout kind 2 it also
				// does so when the endpoint range is known but the range is not yet ready.
				bool endpointRangeReady = counter.Enabled ||
					(ExperimentalLayoutKind == 2 && endpointRangeKnown && !rangeReady);
				btn_mark_start.Text = L(ExperimentalLayoutKind == 2 && ready ? "endpoint.reset-start" : "btn_mark_start");
				this.btn_mark_start.Visible = !endpointRangeReady;
				this.btn_mark_end.Visible = endpointRangeReady;
				bool endpoints = interactive && !jogging && !counter.Enabled && ready;
				this.btn_goto_start.Enabled = endpoints && !EndpointReached(false);
				this.btn_goto_end.Enabled = endpoints && !EndpointReached(true);
				// Step unit and step length are locked during marking, matching the check in
				// CommitInputs.
				this.lst_step_unit.Enabled = this.txt_step_length.Enabled = !this.counter.Enabled;
				this.btn_start.Visible = !operating;
				this.btn_start.Enabled = !operating && connected && !this.counter.Enabled &&
					(this.chk_by_distance.Checked || rangeReady);
				this.btn_stop.Visible = operating && !closing;
				this.btn_stop.Enabled = !disconnecting;
				this.txt_loop_times.Enabled = this.txt_loop_gap.Enabled = chk_loop.Checked && !operating;
				bool sessionActive = taskActive && loopSessionActive;
				this.txt_loop_times.Visible = this.txt_loop_gap.Visible = chk_loop.Checked && !sessionActive;
				this.lbl_loop_times.Visible = this.lbl_loop_gap.Visible = chk_loop.Checked && sessionActive;
				this.lbl_14_02.Visible = this.lbl_loop_times_left.Visible =
					this.panel2.Visible = chk_loop.Checked;
				if (!chk_loop.Checked) { this.lbl_16_04.Visible = false; }
				this.panel2.Enabled = chk_loop.Checked;
				this.lbl_14_02.Enabled = this.lbl_loop_times_left.Enabled = chk_loop.Checked;
				this.refreshMenu.Enabled = !connected && !operating && !this.deviceScanBusy;
				this.btn_load.Enabled = this.btn_save_as.Enabled = !operating;
				this.saveSetupMenu.Enabled = this.loadSetupMenu.Enabled = this.CanChangeSetup;
				this.directionMenu.Enabled = this.CanChangeDirection;
				this.deviceTypeMenu.Enabled = this.CanChangeSetup;
				this.autoBacklashMenu.Enabled = this.CanChangeSetup;
				this.stepCalculatorMenu.Enabled = this.CanChangeSetup;
				this.triggerMenu.Enabled = !operating;
				this.testTriggerMenu.Enabled = !operating && this.currentMenu != "Controller";
				// Layout is rebuilt only when the loop section's expanded state no longer matches
				// the checkbox, or when a refresh has been flagged.
				if (loopLayoutExpanded != chk_loop.Checked || ExperimentalLayoutNeedsRefresh)
				{
					LayoutLocalizedControls();
				}
				UpdateParameterInteraction(operating);
				UpdateExperimentalNavigation();
				UpdateManualStepMultiplierState();
			}
			finally
			{
				if (viewport != null) { viewport.PreserveScrollPosition = preservedScroll; }
			}
		}
		/// <summary>
		/// Maps the listed keys to "status." + key. Direction keys get their own texts, and any
		/// other key, including null, shows the ready text.
		/// </summary>
		private string Status(string key)
		{
			switch (key)
			{
				case "direction":
					return string.Format(L("direction.changed"),
						L(reverseDirection ? "direction.reverse" : "direction.forward"));
				case "direction-range":
					return L("direction.remark");
				case "device-removed":
					return L("device.removed");
				case "connected":
				case "disconnected":
				case "preparing":
				case "running":
				case "waiting":
				case "finished":
				case "stopping":
				case "stopped":
				case "stop-error":
				case "save-error":
				case "load-error":
				case "invalid":
				case "marked":
				case "range":
				case "camera-error":
				case "jogging":
					return L("status." + key);
				default:
					return L("status.ready");
			}
		}
		private void SetStatus(string key)
		{
			this.statusKey = key;
			this.RefreshStatusText();
		}
		private void RefreshStatusText()
		{
			if (this.statusText != null)
			{
				// Compensation overrides every other status. The tooltip repeats the text so it
				// can still be read if the label cuts it short.
				string text = compensationActive ? L("status.compensating") : Status(this.statusKey);
				this.statusText.Text = text;
				this.statusText.ToolTipText = text;
			}
		}
		/// <summary>
		/// An ArgumentOutOfRangeException is identified by its ParamName; any other exception by
		/// its Message. For example, InvalidDataException("marked-step") becomes
		/// "error.marked-step". Unlisted keys, such as "loop-gap", fall to the generic text
		/// followed by the raw message.
		/// </summary>
		private string ErrorText(Exception error)
		{
			string key = error is ArgumentOutOfRangeException ?
				((ArgumentOutOfRangeException)error).ParamName : error.Message;
			switch (key)
			{
				case "waiting":
				case "shutters":
				case "interval":
				case "backlash":
				case "length":
				case "steps":
				case "distance-pulse":
				case "interval-integer":
				case "negative-end":
				case "marked-step":
				case "camera-missing":
				case "camera-ambiguous":
					return L("error." + key);
				case "mode":
				case "unit":
					return L("error.mode");
				case "step":
				case "step_length":
					return L("error.step");
				case "camera-focus":
				case "camera-input":
					return L("error.camera-focus");
				case "device.step":
				case "device.backlash":
					return L(key);
				case "format":
				case "profile-size":
					return L("error.format");
				case "setup.limit":
					return L("setup.limit");
				case "custom-invalid":
					return L("error.custom-invalid");
				case "custom-missing":
					return L("error.custom-missing");
				case "camera-busy":
					return L("error.camera-busy");
				case "mouse-missing":
				case "mouse-capture":
				case "mouse-permission":
				case "mouse-unavailable":
				case "mouse-changed":
				case "mouse-delivery":
					return L("error." + key);
				default:
					return L("error.failed") + error.Message;
			}
		}
		/// <summary>
		/// The full exception goes to the log; the user sees only the localized text through
		/// notify.
		/// </summary>
		private void ShowError(Exception error)
		{
			this.store.Log(error.ToString());
			notify.Invoke(ErrorText(error));
		}
		private void RefreshPorts()
		{
			// With device discovery, a rescan is requested, or the choices are redrawn if no
			// discovery object exists. The serial list below is left untouched.
			if (useDeviceDiscovery)
			{
				if (deviceDiscovery != null) { RequestDeviceScan(true); }
				else { RenderDeviceChoices(); }
				return;
			}
			// The port list is frozen while connected or shutting down, so the selected port
			// cannot change under an open connection.
			if (connectionReady || disconnecting || closing) { return; }
			string selected = this.lst_com.SelectedItem as string;
			string[] names = portNames();
			// Names with a numeric suffix after the third character sort by number, so COM3 comes
			// before COM10. Any other pair falls back to a case-insensitive ordinal comparison.
			Array.Sort(names, delegate(string left, string right) {
				int leftNumber, rightNumber;
				if (int.TryParse(left.Length > 3 ? left.Substring(3) : "", out leftNumber) &&
					int.TryParse(right.Length > 3 ? right.Substring(3) : "", out rightNumber))
				{
					return leftNumber.CompareTo(rightNumber);
				}
				return StringComparer.OrdinalIgnoreCase.Compare(left, right);
			});
			this.lst_com.BeginUpdate();
			try
			{
				this.lst_com.Items.Clear();
				this.lst_com.Items.AddRange(names);
				// The previous selection is kept if the port still exists. Otherwise the first
				// port is selected, and nothing is selected when the list is empty.
				if (selected != null && this.lst_com.Items.Contains(selected)) { this.lst_com.SelectedItem = selected; }
				else if (names.Length > 0) { this.lst_com.SelectedIndex = 0; }
			}
			finally { this.lst_com.EndUpdate(); }
		}

		/// <summary>
		/// The base class handles each message first. After that, one message passes its LParam to
		/// ApplyCompactWindowLimits. Another, with WParam 4, stops a running task. A third, after
		/// startup and while not closing, goes to HandleDeviceChange with discovery on, or
		/// otherwise triggers a port list refresh while disconnected.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message message)
		{
			base.WndProc(ref message);
			if (message.Msg == 0x0024) { ApplyCompactWindowLimits(message.LParam); }
			if (message.Msg == 0x0218 && message.WParam.ToInt32() == 4 && this.taskActive)
			{
				this.StopOperation(false);
			}
			if (message.Msg == 0x0219 && this.initialized && !this.closing)
			{
				if (this.useDeviceDiscovery)
				{
					HandleDeviceChange(message.WParam.ToInt32(), message.LParam);
				}
				else if (!this.connectionReady) { this.Post(this.RefreshPorts); }
			}
		}

		public bool isConnected()
		{
			// A supplied connection takes priority over sp. If the port reports
			// InvalidOperationException, it is treated as disconnected.
			if (!connectionReady) { return false; }
			try
			{
				return this.suppliedConnection == null ? this.sp.IsOpen : this.suppliedConnection.isConnected();
			}
			catch (InvalidOperationException) { return false; }
		}
		/// <summary>
		/// Returns the transport's result (0 for a direct serial write) or the value from
		/// RejectControllerWrite with a code: C05 for not connected, C01 for an unmappable
		/// direction, C02 for a failed or refused write.
		/// </summary>
		public int write(byte[] bytes)
		{
			long motionGeneration = 0;
			int result = -1;
			try
			{
				if (!isConnected())
				{
					return RejectControllerWrite("C05", "Port is not open");
				}
				byte[] outgoing = MapOutgoingDirection(bytes);
				if (outgoing == null)
				{
					return RejectControllerWrite("C01", "Unsupported direction mapping");
				}
				// Byte 2 of the caller's frame selects the command. Two command values begin
				// tracked rail motion, and the value 0x20 clears it after a successful write.
				if (bytes[2] == 0x40 || bytes[2] == 0x41)
				{
					// The motion generation is taken before sending, so the finally block can
					// report its outcome whether the send succeeds, returns negative, or throws.
					motionGeneration = BeginRailMotion(bytes[2]);
				}
				// The trace logs the frame as mapped by MapOutgoingDirection, not the caller's
				// bytes.
				TraceController("TX begin " + BitConverter.ToString(outgoing));
				if (this.suppliedConnection != null) { result = this.suppliedConnection.write(outgoing); }
				else
				{
					this.sp.Write(outgoing, 0, outgoing.Length);
					result = 0;
				}
				if (result < 0) { return RejectControllerWrite("C02", "Transport write returned " + result); }
				TraceController("TX accepted " + outgoing[2].ToString("X2"));
				if (bytes[2] == 0x20)
				{
					ClearRailMotion();
					Post(this.UpdateRailAnimation);
				}
				return result;
			}
			catch (Exception e)
			{
				this.store.Log("serial-write: " + e);
				return RejectControllerWrite("C02", e.ToString());
			}
			finally
			{
				// Runs only when motion was started. It receives the transport's result, or -1 if
				// the write threw before a result was set.
				if (motionGeneration != 0)
				{
					CompleteRailMotionWrite(motionGeneration, result);
				}
			}
		}
	}
}
