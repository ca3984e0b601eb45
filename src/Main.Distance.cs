/*
 * Shows the distance field in micrometres or millimetres, and tracks endpoint positions in pulses.
 * Changing the unit converts the current value through millimetres, adjusts precision and maximum,
 * and saves the choice. Endpoint moves split a distance into chunks of at most
 * Settings.MaxPulseCount pulses and update endpointPosition after each chunk. They end with
 * Calibrate when the motion reversed, or when the approach differs from the endpoint's recorded
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRex
{
	public partial class Main
	{
		private void InitializeDistanceUnits()
		{
			lst_distance_unit = new WheelLockedComboBox();
			lst_distance_unit.Name = "lst_distance_unit";
			lst_distance_unit.Font = txt_distance.Font;
			lst_distance_unit.DropDownStyle = ComboBoxStyle.DropDownList;
			lst_distance_unit.TabIndex = txt_distance.TabIndex + 1;
			lst_distance_unit.Items.AddRange(new object[] { L("lbl_09_02"), L("lbl_11_02") });
			lst_distance_unit.SelectedIndex = 0;
			lst_distance_unit.SelectedIndexChanged += DistanceUnitChanged;
			panel_by_distance.Controls.Add(lst_distance_unit);
			lbl_09_02.Visible = false;
			ApplyDistanceUnitRange();
		}

		/// <summary>
		/// In the micrometre unit 2500 gives 2.5 mm.
		/// </summary>
		private decimal DistanceMillimeters()
		{
			return distanceInMillimeters ? txt_distance.Value : txt_distance.Value / 1000m;
		}

		/// <summary>
		/// A nonzero knob pitch allows more decimals. In micrometres the maximum is scaled by 1000,
		/// so a 100 mm limit becomes 100000.
		/// </summary>
		private void ApplyDistanceUnitRange()
		{
			txt_distance.DecimalPlaces = cfg.KnobPitch == 0 ? (distanceInMillimeters ? 8 : 5) :
				(distanceInMillimeters ? 15 : 12);
			txt_distance.Increment = distanceInMillimeters ? 0.001m : 1m;
			decimal maximum = cfg.MaximumDistanceMm;
			txt_distance.Maximum = distanceInMillimeters ? maximum : maximum * 1000m;
			txt_distance.Minimum = 0;
		}

		private void DisplayDistance(decimal millimeters)
		{
			txt_distance.Value = distanceInMillimeters ? millimeters : millimeters * 1000m;
		}

		private void ReadDistancePreference()
		{
			bool oldUpdating = updatingUi;
			updatingUi = true;
			try
			{
				distanceInMillimeters = store.ReadDistanceInMillimeters();
				lst_distance_unit.SelectedIndex = distanceInMillimeters ? 1 : 0;
				ApplyDistanceUnitRange();
			}
			finally { updatingUi = oldUpdating; }
		}

		/// <summary>
		/// ValidateChildren commits typed text before the value is read in the old unit, and then
		/// it is shown in the new one: 1.5 mm becomes 1500. updatingUi keeps other handlers quiet
		/// during the change, and a failed save is shown but the new unit stays.
		/// </summary>
		private void DistanceUnitChanged(object sender, EventArgs e)
		{
			if (updatingUi || lst_distance_unit.SelectedIndex < 0)
				return;
			bool nextUnit = lst_distance_unit.SelectedIndex == 1;
			if (nextUnit == distanceInMillimeters)
				return;

			bool oldUpdating = updatingUi;
			updatingUi = true;
			try
			{
				ValidateChildren();
				decimal millimeters = DistanceMillimeters();
				distanceInMillimeters = nextUnit;
				ApplyDistanceUnitRange();
				DisplayDistance(millimeters);
			}
			finally { updatingUi = oldUpdating; }

			if (initialized)
			{
				changeTotalSteps();
				PreviewChanged(sender, e);
				LayoutLocalizedControls();
			}
			try { store.SaveDistanceUnit(distanceInMillimeters); }
			catch (Exception ex) { ShowError(ex); }
		}

		/// <summary>
		/// Both buttons are created in every layout but are visible only in layout kind 2.
		/// </summary>
		private void InitializeEndpointButtons()
		{
			bool experimental = ExperimentalLayoutKind == 2;
			btn_goto_start = new Button { Name = "btn_goto_start", Font = btn_mark_start.Font, UseVisualStyleBackColor = true };
			btn_goto_end = new Button { Name = "btn_goto_end", Font = btn_mark_end.Font, UseVisualStyleBackColor = true };
			btn_goto_start.Click += delegate { GoToEndpoint(false); };
			btn_goto_end.Click += delegate { GoToEndpoint(true); };
			MainPanel.Controls.AddRange(new Control[] { btn_goto_start, btn_goto_end });
			btn_goto_start.Visible = btn_goto_end.Visible = experimental;
		}

		/// <summary>
		/// Called on device removal, pitch change and direction change, because positions counted
		/// in pulses no longer hold after any of them.
		/// </summary>
		private void InvalidateEndpoints()
		{
			endpointPositionKnown = endpointRangeKnown = rangeReady = false;
			endpointPosition = endpointEnd = 0;
			endpointReferenceDirection = endpointEndDirection = 0;
			rangeDistance = 0;
		}

		private void RecordPositionMove(bool backwards, long pulses)
		{
			if (endpointPositionKnown)
				endpointPosition += backwards ? -pulses : pulses;
		}

		/// <summary>
		/// The end uses its own direction when one is recorded, else the reference direction; the
		/// start always uses the reference direction.
		/// </summary>
		private int EndpointDirection(bool end)
		{
			return !end || endpointEndDirection == 0 ? endpointReferenceDirection : endpointEndDirection;
		}

		/// <summary>
		/// Reached means being at the position (0 for the start) and, when a direction is recorded,
		/// having last moved that way; arriving from the other side counts as not reached.
		/// </summary>
		private bool EndpointReached(bool end)
		{
			int direction = EndpointDirection(end);
			return endpointPosition == (end ? endpointEnd : 0) &&
				(direction == 0 || lastMotionDirection == direction);
		}

		/// <summary>
		/// Calibrate runs only when tracking is active (auto backlash, known position or counter)
		/// and this move reversed a known earlier direction.
		/// </summary>
		private void FinishRelativeMovement(bool backwards, int previousDirection, Settings settings, Action done)
		{
			int movedDirection = backwards ? -1 : 1;
			if ((autoBacklash || endpointPositionKnown || counter.Enabled) &&
				previousDirection != 0 && previousDirection != movedDirection)
			{
				Calibrate(settings, backwards, done);
				return;
			}
			if (done != null)
				done();
		}

		/// <summary>
		/// Each chunk's completion records it and sends the rest; with a cap of 100000, 250000
		/// pulses go as 100000, 100000 and 50000.
		/// </summary>
		private void MovePulseSequence(bool backwards, long remaining, Settings settings, Action done)
		{
			if (remaining == 0)
			{
				if (done != null) done();
				return;
			}
			int pulses = (int)Math.Min(remaining, Settings.MaxPulseCount);
			RawHostMove(backwards, pulses, settings, delegate
			{
				RecordPositionMove(backwards, pulses);
				MovePulseSequence(backwards, remaining - pulses, settings, done);
			});
		}

		private void MoveToEndpoint(long target, Settings settings, Action done)
		{
			// Returns without calling done when the position or range is unknown.
			if (!endpointPositionKnown || !endpointRangeKnown)
				return;
			long distance = target - endpointPosition;
			int finishDirection = EndpointDirection(target == endpointEnd);
			int previous = lastMotionDirection;
			// Already at the target: calibrate only if the last motion differs from the finishing
			// direction.
			if (distance == 0)
			{
				if (finishDirection != 0 && previous != finishDirection)
					Calibrate(settings, finishDirection < 0, done);
				else if (done != null)
					done();
				return;
			}
			bool backwards = distance < 0;
			int movedDirection = backwards ? -1 : 1;
			if (finishDirection == 0)
				finishDirection = movedDirection;
			// Compensate when this move reverses the previous one, or when it travels against the
			// direction the endpoint must be approached from.
			bool compensate = (previous != 0 && previous != movedDirection) || movedDirection != finishDirection;
			MovePulseSequence(backwards, Math.Abs(distance), settings, delegate
			{
				if (compensate) Calibrate(settings, finishDirection < 0, done);
				else if (done != null) done();
			});
		}

		/// <summary>
		/// Ignored unless a range is known and the device is connected and idle. Inputs are
		/// committed, a snapshot with back and beep off is configured, and manualBusy stays set
		/// until the move finishes.
		/// </summary>
		private void GoToEndpoint(bool end)
		{
			if (!endpointPositionKnown || !endpointRangeKnown || !rangeReady || counter.Enabled ||
				taskActive || manualBusy || jogging || disconnecting || closing || !isConnected())
				return;
			long target = end ? endpointEnd : 0;
			if (EndpointReached(end))
				return;
			if (!CommitInputs(false))
				return;
			operationId++;
			manualBusy = true;
			manualParameterAppearance = true;
			SetStatus("preparing");
			UpdateControls();
			Settings snapshot = cfg.Clone();
			snapshot.back = snapshot.beep = false;
			EnsureConfiguration(new Controler(snapshot, this), delegate
			{
				MoveToEndpoint(target, snapshot, delegate
				{
					manualBusy = false;
					SetStatus("range");
					UpdateControls();
				});
			});
		}

	}
}
