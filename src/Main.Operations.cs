/*
 * Runs the controller operations behind the main form. Button and menu handlers check the busy
 * flags, then queue controller commands on senderQueue. Each command's result comes back to the UI
 * thread through Post, and the result is dropped if operationId has changed since the command was
 * queued. operationId and sessionId serve as generation tokens: CancelLocal, starting a task and
 * each manual step advance them, so late results and stale serial feedback are ignored.
 * Configuration is sent only when its signature differs from appliedConfiguration. Timed waits
 * share one delayedAction slot that SequenceTick polls. Serial bytes flow from sp_DataReceived
 * into AcceptTriggerBytes, which routes feedback either to host-command handling or to manual-step
 * completion and camera triggering.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Globalization;
using System.Windows.Forms;

namespace JallaRex {
	public partial class Main : Form, Connect, IMessageFilter {
		/// <summary>
		/// Marshals the action onto the UI thread with BeginInvoke and skips it once the form is
		/// disposed or has no handle. IsDisposed is checked again when the action runs, because
		/// disposal can happen after it is queued. The catch covers the handle being destroyed
		/// between the check and BeginInvoke.
		/// </summary>
		void Post(Action action) {
			try { if (!IsDisposed && !Disposing && IsHandleCreated) BeginInvoke((MethodInvoker)delegate { if (!IsDisposed) action(); }); }
			catch (InvalidOperationException) { }
		}
		void Send(Func<int> command, Action completed) {
			// The token records the operation this command belongs to. If any cancellation or new
			// operation advances operationId first, neither the failure path nor completed runs.
			// The defaults describe a command that failed without recording its own reason.
			int token = operationId; string failureCode = "C01", failureDetail = command.Method.Name + " returned failure before a write";
			senderQueue.Enqueue(delegate {
				// These fields are cleared first so a failure code left by an earlier command is
				// not blamed on this one.
				controllerWriteFailureCode = controllerWriteFailureDetail = null;
				// A negative result means failure. A code the command stored itself takes
				// priority; otherwise the code is C01 while still connected and C05 once the
				// connection is gone. An exception becomes -1, with its full text as the detail.
				int result; try { result = command(); if (result < 0) { failureCode = controllerWriteFailureCode ?? (isConnected() ? "C01" : "C05"); failureDetail = controllerWriteFailureDetail ?? failureDetail; } }
				catch (Exception exception) { failureDetail = exception.ToString(); result = -1; }
				return result;
			}, delegate (int result) {
				Post(delegate {
					// Results from a superseded operation, or arriving while the form is closing,
					// are discarded.
					if (token != operationId || closing) return;
					if (result < 0) FailCommunication(failureCode, failureDetail);
					else if (completed != null) completed();
				});
			});
		}

		void SendConfiguration(Controler command, Action completed) {
			// appliedConfiguration is cleared before sending, so a failed or cancelled send leaves
			// no cached signature and EnsureConfiguration will resend. The signature is taken now
			// so a later change to the command cannot affect what gets recorded.
			string signature = command.ConfigurationSignature; appliedConfiguration = null;
			Send(command.set_config, delegate {
				// The 0.15 s wait runs through the single Delay slot, so it replaces any delay
				// that is still pending.
				Delay(0.15, delegate {
					appliedConfiguration = signature;
					if (completed != null) completed();
				});
			});
		}

		void EnsureConfiguration(Controler command, Action completed) {
			// When the signatures match, completed runs synchronously with no controller traffic.
			if (appliedConfiguration == command.ConfigurationSignature) { if (completed != null) completed(); }
			else SendConfiguration(command, completed);
		}

		void CommunicationFailed() {
			FailCommunication("C00", "Controller operation failed");
		}

		void btn_connect_Click(object sender, EventArgs e) {
			if (!connectionReady) ConnectSelectedDevice();
		}

		void btn_disconnect_Click(object sender, EventArgs e) {
			// Disconnect is ignored while a backlash compensation pair is moving.
			if (!compensationActive) StopOperation(true);
		}

		void CancelLocal() {
			// Position knowledge is discarded only if something was moving or counting, because an
			// interrupted motion leaves the true position unknown.
			if (counter.Enabled || taskActive || jogging || manualBusy) {
				InvalidateEndpoints(); lastMotionDirection = 0;
			}
			// Advancing both tokens makes queued callbacks and incoming serial feedback from the
			// cancelled work fail their token checks. Nothing is sent to the controller here.
			operationId++; sessionId++; CancelHostCommand(); KeepComputerAwake(false);
			senderQueue.CancelPending(); cameraQueue.CancelPending(); receiver.Reset();
			manualStepPending = false; forwardReceiver.Reset(); backwardReceiver.Reset();
			compensationActive = jogMotionSent = false; CancelManualStepMultiplierMove();
			LoopTimesTimer.Stop(); LoopGapTimer.Stop(); sequenceTimer.Stop(); delayedAction = null;
			// The counter state is read before disable so the range can still be invalidated when
			// a measurement was in progress.
			bool wasActive = counter.Enabled; counter.disable(); markedSettings = null;
			if (wasActive || taskActive || jogging || manualBusy) rangeReady = false;
			taskActive = running = waiting = manualBusy = jogging = suppressUnsolicitedShutters = false;
			keyboardJogArrow = Keys.None; ClearRailMotion(); UpdateRailAnimation();
			loopSessionActive = false; UpdateLoopLabels();
			btn_back.UseVisualStyleBackColor = btn_go.UseVisualStyleBackColor = true;
			btn_back.FlatStyle = btn_go.FlatStyle = FlatStyle.Standard;
		}

		void StopOperation(bool disconnect) {
			if (disconnect) { InvalidateEndpoints(); lastMotionDirection = 0; }
			// canSend is read before CancelLocal and queueing, because the worker decides from it
			// whether a stop command can reach the controller at all.
			bool canSend = isConnected(); CancelLocal(); disconnecting = disconnect;
			// manualBusy stays true until the queued stop completes, which keeps the controls
			// locked in the meantime.
			manualBusy = true; SetStatus("stopping"); UpdateControls();
			// The token is taken after CancelLocal has advanced operationId, so only an operation
			// started later suppresses this callback.
			int token = operationId;
			senderQueue.Enqueue(delegate {
				int result = canSend ? ctrl.stop() : -1;
				// The port is closed on disconnect, when no stop could be sent, or when the stop
				// failed. A close exception is logged and turns the result into a failure.
				if (disconnect || !canSend || result < 0) {
					try { CloseDevicePort(); } catch (Exception exception) { store.Log("serial-close: " + exception); result = -1; }
				}
				return result;
			}, delegate(int result) {
				Post(delegate {
					if (token != operationId) return;
					manualBusy = disconnecting = false;
					// After a disconnect or a failed stop, the cached position and configuration
					// are dropped because the controller's state is no longer known.
					if (disconnect || result < 0) { InvalidateEndpoints(); lastMotionDirection = 0; connectionReady = false; activeDeviceKey = null; appliedConfiguration = null; }
					SetStatus(disconnect ? "disconnected" : result >= 0 ? "stopped" : "stop-error"); UpdateControls();
				});
			});
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			if (!closeAllowed) {
				// The first close request is cancelled so the stop and port close can run in order
				// on senderQueue. Setting closing makes pending Send callbacks drop out.
				e.Cancel = true; closing = true; deviceDiscoveryClosing = true; deviceTimer.Stop(); bool wasConnected = isConnected(); CancelLocal(); UpdateControls();
				// The worker always returns 0 so the completion callback runs whatever happens to
				// stop or close. That callback sets closeAllowed and calls Close again, which then
				// reaches base.OnFormClosing.
				senderQueue.Enqueue(delegate { if (wasConnected) ctrl.stop(); try { CloseDevicePort(); } catch (Exception exception) { store.Log("close: " + exception); } return 0; }, delegate {
					Post(delegate { closeAllowed = true; Close(); });
				});
				return;
			}
			base.OnFormClosing(e);
		}

		void DisposeRuntime() {
			// runtimeDisposed makes teardown run only once. Advancing the tokens first makes any
			// callback still queued ignore itself.
			if (runtimeDisposed) return;
			runtimeDisposed = true; closing = true; operationId++; sessionId++; CancelHostCommand(); DisposeDeviceDiscovery(); KeepComputerAwake(false); DisposeRailPicture(); DisposeActionIcons();
			DisposeParameterReadOnlyView(); sequenceTimer.Stop(); sequenceTimer.Dispose(); senderQueue.Dispose(); cameraQueue.Dispose();
			CloseDevicePort(); if (instanceProfile != null) instanceProfile.Dispose();
		}

		bool load(string profilePath) {
			try {
				// If Read throws, path and parameters stay unchanged. On success, any marked range
				// and endpoints are cleared because they belong to the previous setup.
				Settings loaded = store.Read(profilePath); ApplyProfileParameters(loaded); path = Path.GetFullPath(profilePath);
				InvalidateEndpoints(); counter.disable(); markedSettings = null; loading(); return true;
			} catch (Exception exception) { ShowError(exception); return false; }
		}

		bool SaveProfile(string profilePath) {
			// path is updated only after Save succeeds.
			try { store.Save(profilePath, cfg); path = Path.GetFullPath(profilePath); return true; }
			catch (Exception exception) { ShowError(exception); SetStatus("save-error"); return false; }
		}

		void btn_load_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			if (CanChangeSetup) { RefreshSetupMenu(); loadSetupMenu.ShowDropDown(); }
		}

		void btn_save_as_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			ShowSaveSetup();
		}

		void btn_save_Click(object sender, EventArgs e) {
			// With no current setup name, the localized default name is used.
			SaveNamedSetup(currentSetupName ?? L("setup.default"));
		}

		void mode_Changed(object sender, EventArgs e) {
			if (!initialized || updatingUi) return;
			// A mode change discards any marking or measured range, because those were taken under
			// the old mode.
			counter.disable(); markedSettings = null; rangeReady = false; InvalidateEndpoints();
			if (chk_by_distance.Checked) changeTotalSteps();
			UpdateControls(); PreviewChanged(sender, e);
		}

		void chk_return_CheckedChanged(object sender, EventArgs e) {
			if (!initialized || updatingUi) return;
			// Loop requires return, so unchecking return while loop is checked is undone.
			// updatingUi stops the re-check from re-entering this handler.
			if (chk_loop.Checked && !chk_return.Checked) {
				updatingUi = true; chk_return.Checked = true; updatingUi = false;
			}
			PreviewChanged(sender, e); UpdateControls();
		}

		void cbLoop_CheckedChanged(object sender, EventArgs e) {
			if (!initialized || updatingUi) return;
			// Along with ticking return, cfg.back is set directly so the setting holds even before
			// inputs are committed.
			if (chk_loop.Checked) { updatingUi = true; chk_return.Checked = true; updatingUi = false; cfg.back = true; }
			PreviewChanged(sender, e); UpdateControls();
		}

		void txt_step_length_TextChanged(object sender, EventArgs e) {
			if (!initialized || updatingUi) return;
			if (chk_by_distance.Checked) changeTotalSteps();
			PreviewChanged(sender, e);
		}

		void changeTotalSteps() {
			if (updatingUi) return;
			try {
				// The count is computed on a clone that carries the on-screen unit and length, so
				// cfg is left untouched. Any exception from the conversion shows a dash instead of
				// a number.
				Settings preview = cfg.Clone(); preview.step_unit = lst_step_unit.SelectedIndex; preview.step_length = (double)txt_step_length.Value;
				int steps = preview.DistanceSteps(DistanceMillimeters());
				// updatingUi is set around the write so txt_steps change handlers ignore this
				// programmatic update.
				updatingUi = true; try { txt_steps.Text = steps.ToString(); } finally { updatingUi = false; }
			} catch (Exception) { updatingUi = true; try { txt_steps.Text = "—"; } finally { updatingUi = false; } }
		}

		void lst_step_unit_SelectedIndexChanged(object sender, EventArgs e) {
			if (!initialized || updatingUi || lst_step_unit.SelectedIndex < 0) return;
			int newUnit = lst_step_unit.SelectedIndex;
			if (newUnit == lastUnit) return;
			// source describes the current value in the previous unit (lastUnit), which is needed
			// to convert it into the new unit.
			Settings source = cfg.Clone(); source.step_unit = lastUnit;
			source.step_length = (double)txt_step_length.Value;
			// If the old value cannot be encoded in the old unit, nothing is converted. Only the
			// allowed range is switched and the step total recomputed.
			if (!source.CanEncodeStep(lastUnit, source.step_length)) {
				lastUnit = newUnit; SetStepRange(newUnit); changeTotalSteps(); PreviewChanged(sender, e); return;
			}
			double converted = source.getStepLength();
			// For unit 0 the converted step length is used. For any other unit the displayed value
			// is the step's pulse count turned back into millimetres and multiplied by 1000.
			double displayed = newUnit == 0 ? converted : (double)(source.Millimeters(source.GetStepPulses()) * 1000M);
			// If the converted value cannot be encoded in the new unit, the selection reverts to
			// the old unit and the user is told.
			if (!source.CanEncodeStep(newUnit, displayed)) {
				updatingUi = true; try { lst_step_unit.SelectedIndex = lastUnit; } finally { updatingUi = false; }
				notify(L("error.unit-change")); return;
			}
			updatingUi = true;
			// The range is changed before the value is assigned, so the converted number is not
			// rejected by the old limits.
			try { SetStepRange(newUnit); txt_step_length.Value = (decimal)displayed; lastUnit = newUnit; }
			finally { updatingUi = false; }
			changeTotalSteps(); PreviewChanged(sender, e);
		}

		void txt_distance_TextChanged(object sender, EventArgs e) {
			if (initialized && !updatingUi) { changeTotalSteps(); PreviewChanged(sender, e); }
		}

		void txt_loop_times_TextChanged(object sender, EventArgs e) {
			if (initialized && !updatingUi) UpdateLoopLabels();
		}

		void txt_loop_gap_TextChanged(object sender, EventArgs e) {
			if (initialized && !updatingUi) UpdateLoopLabels();
		}

		void Delay(double seconds, Action action) {
			// There is only one delay slot, so a new call replaces any action still pending.
			// Negative delays count as zero.
			delayedUntil = clock.Elapsed.TotalSeconds + Math.Max(0.0, seconds);
			delayedAction = action; sequenceTimer.Start();
		}

		void SequenceTick(object sender, EventArgs e) {
			if (delayedAction == null) { sequenceTimer.Stop(); return; }
			if (clock.Elapsed.TotalSeconds < delayedUntil) return;
			// The slot is cleared and the timer stopped before the action runs, so the action can
			// call Delay to schedule its own next step.
			Action action = delayedAction; delayedAction = null; sequenceTimer.Stop(); action();
		}

		/// <summary>
		/// Performs a backlash compensation pair on a snapshot with back and beep off. It moves
		/// opposite to the finishing direction by the backlash pulses, waits 0.5 s, then moves the
		/// same pulses in the finishing direction, so the last motion ends in finishBackwards.
		/// While compensationActive is set, serial feedback is treated as expected and disconnect
		/// is refused.
		/// </summary>
		void Calibrate(Settings settings, bool finishBackwards, Action done) {
			Settings snapshot = settings.Clone();
			snapshot.back = snapshot.beep = false;
			Controler command = new Controler(snapshot, this);
			int pulses = snapshot.getPulses(snapshot.backlash / 1000.0);
			TraceController("ACTION compensation pair pulses=" + pulses + " finishBackwards=" + finishBackwards);
			compensationActive = true; RefreshStatusText(); UpdateControls();
			SendConfiguration(command, delegate {
				RawHostMove(!finishBackwards, pulses, snapshot, delegate {
					Delay(0.5, delegate {
						RawHostMove(finishBackwards, pulses, snapshot, delegate {
							compensationActive = false; RefreshStatusText();
							if (done != null) done();
							UpdateControls();
						});
					});
				});
			});
		}

		void BeginCycle(bool first) {
			waiting = false; manualBusy = true; SetStatus("preparing"); UpdateControls();
			Action configure = delegate {
				Settings ordinary = cfg.Clone(); ordinary.back = ordinary.beep = false;
				SendConfiguration(new Controler(ordinary, this), delegate {
					// The first cycle starts after 0.1 s. A later cycle waits until
					// schedule.NextStartSeconds, or starts immediately if that time has passed.
					Delay(first ? 0.1 : Math.Max(0.0, schedule.NextStartSeconds - clock.Elapsed.TotalSeconds), StartHostCycle);
				});
			};
			// With a measured range and a known position, the rail first returns to endpoint 0.
			// Otherwise, if auto backlash is on and no motion direction is recorded, a
			// compensation pair finishing forward runs first.
			if (endpointPositionKnown && endpointRangeKnown && rangeReady) {
				Settings movement = cfg.Clone(); movement.back = movement.beep = false;
				EnsureConfiguration(new Controler(movement, this), delegate {
					MoveToEndpoint(0, movement, configure);
				});
				return;
			} else if (autoBacklash && lastMotionDirection == 0) Calibrate(cfg, false, configure);
			else configure();
		}

		void btn_start_Click(object sender, EventArgs e) {
			if (taskActive || manualBusy || jogging || !isConnected() || counter.Enabled) return;
			if (!CommitInputs(true) || !CheckMouseBeforeRun()) return;
			if (cfg.mode == 1 && !rangeReady) { notify(L("error.mark-first")); return; }
			// Pending sends are dropped and operationId is advanced so callbacks from earlier work
			// cannot interfere with the new task.
			senderQueue.CancelPending(); operationId++; taskActive = true;
			loopSessionActive = chk_loop.Checked;
			// With loop off there is exactly one pass; with loop on, the count comes from
			// txt_loop_times (for example 5 gives 5).
			loopsRemaining = loopSessionActive ? (int)txt_loop_times.Value : 1;
			suppressUnsolicitedShutters = true; KeepComputerAwake(true);
			BeginCycle(true);
		}

		void ProgressTick(object sender, EventArgs e) {
			if (!taskActive) { LoopTimesTimer.Stop(); LoopGapTimer.Stop(); return; }
			// Losing the connection during a task is reported as a communication failure.
			if (!isConnected()) { CommunicationFailed(); return; }
			double now = clock.Elapsed.TotalSeconds;
			if (running) {
				double remaining = Math.Max(0.0, estimatedEnd - now);
				txt_total_time.Text = Math.Ceiling(remaining).ToString(CultureInfo.CurrentCulture);
				lbl_12_04.Text = Math.Max(0, cfg.steps - hostSteps).ToString();
			}
			if (loopSessionActive) {
				// The next cycle is prepared 3.5 s before its scheduled start. BeginCycle clears
				// waiting, so it fires only once per gap. The configure step then waits out the
				// remaining time.
				if (waiting && now >= schedule.NextStartSeconds - 3.5) BeginCycle(false);
				lbl_loop_times_left.Text = loopsRemaining.ToString();
				lbl_loop_gap.Text = Math.Ceiling(schedule.Remaining(now)).ToString();
				// Minutes left are the current gap plus the full intervals still to come. For
				// example, 30 s remaining, 3 loops left and a 60 s interval give (30 + 2 × 60) /
				// 60 = 2.5, shown as 3.
				lbl_loop_gap_left.Text = Math.Ceiling((schedule.Remaining(now) + Math.Max(0, loopsRemaining - 1) * schedule.IntervalSeconds) / 60.0).ToString();
			}
		}

		void FinishTask() {
			CancelHostCommand(); ClearRailMotion(); KeepComputerAwake(false);
			LoopTimesTimer.Stop(); LoopGapTimer.Stop(); sequenceTimer.Stop(); delayedAction = null;
			taskActive = running = waiting = manualBusy = suppressUnsolicitedShutters = false;
			txt_total_time.Text = "0"; lbl_12_04.Text = "0";
			if (loopSessionActive) { lbl_loop_times_left.Text = "0"; lbl_loop_gap_left.Text = "0"; }
			else UpdateLoopLabels();
			loopSessionActive = false;
			SetStatus("finished"); UpdateControls();
		}

		void btn_stop_Click(object sender, EventArgs e) {
			StopOperation(false);
		}

		void btn_check_Click(object sender, EventArgs e) {
			if (manualBusy || taskActive || jogging || !isConnected() || !CommitInputs(true)) return;
			manualBusy = true; SetStatus("preparing"); UpdateControls();
			int endpointDirection = lastMotionDirection;
			// At endpoint 0 or at the far end, the direction comes from EndpointDirection rather
			// than the last motion, so the compensation pair finishes in the direction the
			// endpoint needs.
			if (endpointRangeKnown && endpointPosition == 0) endpointDirection = EndpointDirection(false);
			else if (endpointRangeKnown && endpointPosition == endpointEnd) endpointDirection = EndpointDirection(true);
			Calibrate(cfg, endpointDirection < 0, delegate {
				// After compensation, the full configuration (back and beep as set in cfg) is
				// sent, so the controller is not left with the compensation snapshot's settings.
				Controler command = new Controler(cfg.Clone(), this);
				SendConfiguration(command, delegate { manualBusy = false; SetStatus("ready"); UpdateControls(); });
			});
		}

		void btn_shutter_Click(object sender, EventArgs e) {
			if (taskActive || manualBusy || jogging) return;
			// Unless the trigger menu is set to Controller, the shutter fires the camera locally
			// through QueueCamera instead of sending a command.
			if (currentMenu != "Controller") {
				QueueCamera(true);
				return;
			}
			if (!isConnected() || taskActive || manualBusy || jogging) return;
			manualBusy = true; UpdateControls();
			Send(ctrl.shutter, delegate { manualBusy = false; UpdateControls(); });
		}

		void Step(bool backwards) {
			if (manualBusy || taskActive || jogging || !isConnected() || !CommitInputs(false)) return;
			// Total pulses are the step's pulses times the multiplier, or times 1 with no
			// multiplier panel; for example 200 pulses × 3 leaves 600 to send.
			Settings stepping = cfg.Clone(); manualStepCount = manualMultiplierPanel == null ? 1 : manualStepMultiplier;
			manualStepRemainingPulses = (long)stepping.GetStepPulses() * manualStepCount; manualStepSettings = stepping;
			manualStepPreviousDirection = lastMotionDirection;
			// Each step opens a new generation. Receivers are reset so leftover feedback bytes
			// cannot complete it, and the pulses go out in chunks through SendManualStepChunk.
			int token = ++operationId; manualStepGeneration = token; manualStepBackwards = backwards;
			forwardReceiver.Reset(); backwardReceiver.Reset();
			manualParameterAppearance = true;
			manualBusy = true; UpdateControls();
			Controler command = new Controler(stepping, this);
			EnsureConfiguration(command, delegate { SendManualStepChunk(token); });
		}

		void CompleteManualStep(bool backwards, int session, int generation, int request) {
			// Feedback counts only if it matches the pending request, direction, session and
			// generation, and no later operation has started.
			if (!manualStepPending || request != manualStepRequest || backwards != manualStepBackwards || session != sessionId || generation != manualStepGeneration || generation != operationId || !isConnected()) return;
			manualStepPending = false; sequenceTimer.Stop(); delayedAction = null; lastMotionDirection = backwards ? -1 : 1;
			RecordPositionMove(backwards, manualStepChunkPulses); manualStepRemainingPulses -= manualStepChunkPulses;
			// Pulses still remaining trigger the next chunk through Post rather than a direct
			// call.
			if (manualStepRemainingPulses > 0) { Post(delegate { SendManualStepChunk(generation); }); return; }
			// The counter moves once per repetition, so a multiplier of 3 advances it by three
			// steps.
			for (int repetition = 0; repetition < manualStepCount; repetition++) { if (backwards) counter.sub(); else counter.increment(); }
			Settings measured = manualStepSettings; manualStepSettings = null;
			FinishRelativeMovement(backwards, manualStepPreviousDirection, measured, delegate { manualBusy = false; UpdateControls(); });
		}

		void btn_one_back_Click(object sender, EventArgs e) {
			Step(true);
		}

		void btn_one_go_Click(object sender, EventArgs e) {
			Step(false);
		}

		void btn_mark_start_Click(object sender, EventArgs e) {
			if (manualBusy || taskActive || jogging || !isConnected() || !CommitInputs(true)) return;
			Settings snapshot = cfg.Clone(); TraceController("ACTION mark-start direction=" + lastMotionDirection + " settings=" + snapshot);
			InvalidateEndpoints(); counter.enable(); markedSettings = snapshot;
			// A last motion direction of 0 is treated as forward for the reference.
			endpointPositionKnown = true; endpointReferenceDirection = lastMotionDirection < 0 ? -1 : 1;
			SetStatus("marked"); UpdateControls();
		}

		void btn_mark_end_Click(object sender, EventArgs e) {
			if (!counter.Enabled || jogging || manualBusy || taskActive || markedSettings == null || !isConnected()) return;
			try {
				// The distance comes from the counter's jog time and step count, with the settings
				// captured at mark start.
				double distanceMm = markedSettings.getDistance(counter.delay, counter.count);
				if (distanceMm <= 0) throw new InvalidDataException("negative-end");
				// With a nonzero KnobPitch, the pulses are count × step pulses, plus the jog time
				// × PulseRate rounded up in mode 1 only. For example, count 10 with 200 pulses per
				// step in mode 0 gives 2000. checked turns an overflow into an exception, which is
				// shown to the user.
				long returnPulses = markedSettings.KnobPitch == 0 ? markedSettings.getPulses(distanceMm)
					: checked((long)counter.count * markedSettings.GetStepPulses() + (long)Math.Ceiling((decimal)counter.delay * (decimal)markedSettings.PulseRate * (markedSettings.mode == 1 ? 1 : 0)));
				if (returnPulses <= 0) throw new InvalidDataException("negative-end");
				TraceController("ACTION mark-end count=" + counter.count + " jogSeconds=" + counter.delay.ToString("R", CultureInfo.InvariantCulture) + " returnPulses=" + returnPulses + " settings=" + markedSettings);
				double rangeMm = (double)markedSettings.Millimeters(returnPulses);
				cfg.steps = markedSettings.getSteps(rangeMm);
				rangeDistance = rangeMm;
				// The rail is now at the far end, so position and end are set equal, and the move
				// below returns it to 0 before the range is marked ready.
				endpointEnd = endpointPosition = returnPulses;
				endpointPositionKnown = endpointRangeKnown = true;
				endpointEndDirection = lastMotionDirection == 0 ? endpointReferenceDirection : lastMotionDirection;
				Settings snapshot = markedSettings.Clone(); snapshot.back = snapshot.beep = false;
				counter.disable(); markedSettings = null; manualBusy = true; UpdateControls();
				EnsureConfiguration(new Controler(snapshot, this), delegate {
					MoveToEndpoint(0, snapshot, delegate {
						rangeReady = true; manualBusy = false; UpdatePreview(cfg); SetStatus("range"); UpdateControls();
					});
				});
			} catch (Exception exception) { ShowError(exception); }
		}

		void StartJog(bool backwards) {
			if (jogging || manualBusy || taskActive || !isConnected() || !CommitInputs(false)) return;
			// Jogging moves the rail by an unmeasured amount, so any measured range is discarded.
			if (endpointRangeKnown) { InvalidateEndpoints(); }
			jogPreviousDirection = lastMotionDirection; jogMotionSent = false;
			manualParameterAppearance = true;
			jogging = true; jogBackwards = backwards; SetStatus("jogging"); UpdateControls();
			Controler command = new Controler(cfg.Clone(), this);
			EnsureConfiguration(command, delegate {
				int token = operationId;
				Send(delegate {
					// The release may come before this queued command runs. It then does nothing
					// and returns 0, so no failure is reported.
					if (token != operationId || !jogging || closing || disconnecting) return 0;
					counter.start(); int result = command.StartJog(backwards);
					// jogMotionSent and the direction are recorded only when the start command
					// succeeded. StopJog uses jogMotionSent to decide whether a movement needs
					// finishing.
					if (result >= 0) { jogMotionSent = true; lastMotionDirection = backwards ? -1 : 1; }
					return result;
				}, null);
			});
		}

		void StopJog() {
			keyboardJogArrow = Keys.None;
			if (!jogging) return;
			// If a host command is still expected, a full stop is used instead of ending the jog.
			if (hostExpected != 0) { StopOperation(false); return; }
			bool backwards = jogBackwards; bool measured = false; Settings snapshot = cfg.Clone();
			// Advancing operationId makes a start command still queued see a changed token and
			// skip itself.
			jogging = false; ++operationId; senderQueue.CancelPending(); delayedAction = null; sequenceTimer.Stop(); ClearRailMotion();
			manualBusy = true; btn_go.UseVisualStyleBackColor = btn_back.UseVisualStyleBackColor = true;
			Send(delegate {
				// measured is read on the worker, after any queued start has had its chance to set
				// jogMotionSent.
				measured = jogMotionSent;
				if (backwards) counter.stopSub(); else counter.stop();
				return ctrl.stop();
			}, delegate {
				Action finish = delegate { manualBusy = false; SetStatus(counter.Enabled ? "marked" : "ready"); UpdateControls(); };
				if (measured) FinishRelativeMovement(backwards, jogPreviousDirection, snapshot, finish);
				else finish();
			});
			UpdateControls();
		}

		void JogCaptureChanged(object sender, EventArgs e) {
			Control owner = (Control)sender;
			// A jog ends when the button driving it loses mouse capture, not only on MouseUp.
			if (jogging && !owner.Capture && ((owner == btn_back && jogBackwards) || (owner == btn_go && !jogBackwards)))
				StopJog();
		}

		void btn_back_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) StartJog(true);
		}

		void btn_go_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) StartJog(false);
		}

		void btn_back_MouseUp(object sender, MouseEventArgs e) { StopJog(); }

		void btn_go_MouseUp(object sender, MouseEventArgs e) { StopJog(); }

		void MainContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			// Triggers cannot be changed while anything is running.
			if (!(e.ClickedItem is ToolStripMenuItem) || taskActive || manualBusy || jogging) return;
			if (e.ClickedItem == configureMouseMenu) { ConfigureMouse(); return; }
			if (e.ClickedItem == virtualMouseMenu) {
				if (currentMenu == "VirtualMouse") currentMenu = "Controller";
				else if (mouseTarget == null || mouseTarget.Invalid) { ConfigureMouse(); return; }
				else currentMenu = "VirtualMouse";
				SavePreferences(); UpdateTriggerChecks(); UpdateControls(); return;
			}
			if (e.ClickedItem == configureKeyboardMenu) { ConfigureKeyboard(); return; }
			if (e.ClickedItem == testTriggerMenu) { QueueCamera(true); return; }
			// Custom keyboard with no action defined opens the dialog. Any other item's Name
			// becomes currentMenu.
			if (e.ClickedItem == customKeyboardMenu && keyboardAction == null) { ConfigureKeyboard(); return; }
			currentMenu = e.ClickedItem.Name; UpdateTriggerChecks(); SavePreferences(); UpdateControls();
		}

		void UpdateTriggerChecks() {
			foreach (ToolStripItem item in triggerMenu.DropDownItems) {
				ToolStripMenuItem child = item as ToolStripMenuItem;
				if (child != null) child.Checked = item.Name == currentMenu;
			}
			virtualMouseMenu.ToolTipText = mouseTarget == null ? L("error.mouse-missing") : mouseTarget.Description;
			customKeyboardMenu.ToolTipText = keyboardAction == null ? L("error.custom-missing") : keyboardAction.ProcessName + " : " + keyboardAction.Shortcut;
		}

		void ConfigureKeyboard() {
			using (KeyboardActionDialog dialog = new KeyboardActionDialog(lang, keyboardAction)) {
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				try {
					// The action is saved before being adopted, so a save failure leaves the
					// previous action in place.
					store.SaveKeyboardAction(dialog.Action);
					keyboardAction = dialog.Action; currentMenu = "CustomKeyboard"; SavePreferences(); UpdateTriggerChecks(); UpdateControls();
				} catch (Exception exception) { ShowError(exception); }
			}
		}

		void AcceptTriggerBytes(byte[] bytes, int count, int token) {
			// Bytes read under an earlier session, or arriving while not ready, closing or
			// disconnecting, are ignored.
			if (token != sessionId || !connectionReady || closing || disconnecting) return;
			TraceController("RX " + BitConverter.ToString(bytes, 0, Math.Min(count, 32)));
			// These values are captured at receipt, so the posted handlers compare against the
			// state when the bytes arrived.
			int generation = operationId, request = hostRequest, manualRequest = manualStepRequest;
			bool expected = hostExpected != 0 || taskActive || compensationActive;
			int forwardFeedback = forwardReceiver.Feed(bytes, 0, count), backwardFeedback = backwardReceiver.Feed(bytes, 0, count);
			// With reverseDirection set, the forward and backward feedback counts are swapped.
			if (reverseDirection) {
				int reversed = forwardFeedback; forwardFeedback = backwardFeedback; backwardFeedback = reversed;
			}
			if (forwardFeedback > 0) AcceptRailMotionFeedback(0xF5, token, generation);
			if (backwardFeedback > 0) AcceptRailMotionFeedback(0xF6, token, generation);
			int triggers = receiver.Feed(bytes, 0, count);
			// While a host command, a task or compensation is in progress, all feedback and
			// triggers go to AcceptHostFeedback. Otherwise feedback completes manual steps, and
			// each trigger fires the camera unless unsolicited shutters are suppressed.
			if (expected) {
				if (forwardFeedback > 0) Post(delegate { AcceptHostFeedback(0xF5, request, token, generation); });
				if (backwardFeedback > 0) Post(delegate { AcceptHostFeedback(0xF6, request, token, generation); });
				if (triggers > 0) Post(delegate { AcceptHostFeedback(0xF7, request, token, generation); });
			}
			else {
				if (forwardFeedback > 0) Post(delegate { CompleteManualStep(false, token, generation, manualRequest); });
				if (backwardFeedback > 0) Post(delegate { CompleteManualStep(true, token, generation, manualRequest); });
				for (int index = 0; index < triggers; index++)
					Post(delegate {
						if (!suppressUnsolicitedShutters && token == sessionId && generation == operationId && isConnected()) TriggerCamera();
					});
			}
		}

		void sp_DataReceived(object sender, SerialDataReceivedEventArgs e) {
			// sessionId is captured when the event fires, so data read after a reset carries the
			// older token and is dropped by AcceptTriggerBytes.
			ReadSerialFeedback(sessionId, delegate { return sp.BytesToRead; }, delegate(byte[] buffer) { return sp.Read(buffer, 0, buffer.Length); });
		}
	}
}
