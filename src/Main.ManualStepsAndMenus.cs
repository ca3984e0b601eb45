using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;


namespace JallaRex
{
	public partial class Main : Form, Connect, System.Windows.Forms.IMessageFilter
	{
		void InitializeManualStepMultiplier()
		{
			if(ExperimentalLayoutKind!=2) return;	// Only the vertical layout (kind 2) has the multiplier; the others stay unchanged.
			// A new panel keeps every original control and runtime disabling unchanged.
			manualMultiplierPanel=new Panel{Name="manualMultiplierPanel",Font=txt_total_time.Font,TabIndex=1};
			manualMultiplierLabel=new Label{Name="manualMultiplierLabel",AutoSize=false,
			                                TextAlign=ContentAlignment.MiddleLeft};
			manualMultiplierPanel.Controls.Add(manualMultiplierLabel);
			manualMultiplierChoices=new RadioButton[]{null,null,null};
			int[] steps={1,5,10};
			for(int index=0;index<steps.Length;index++){
				int amount=steps[index];
				RadioButton choice=new RadioButton{Name="manualMultiplier"+amount,AutoSize=false,
				                                   Tag=amount,TabIndex=index,Checked=amount==1};
				choice.CheckedChanged+=(sender,e)=>{
					if(!updatingManualMultiplier && choice.Checked) SetManualStepMultiplier(amount);
				};
				manualMultiplierChoices[index]=choice;
				manualMultiplierPanel.Controls.Add(choice);
			}
			experimentViewport.Controls.Add(manualMultiplierPanel);
			btn_one_back.MouseEnter+=(sender,e)=>RefreshManualStepTips();
			btn_one_go.MouseEnter+=(sender,e)=>RefreshManualStepTips();
			txt_step_length.TextChanged+=(sender,e)=>RefreshManualStepTips();
			lst_step_unit.SelectedIndexChanged+=(sender,e)=>RefreshManualStepTips();
		}

		bool SetManualStepMultiplier(int multiplier)
		{
			if(manualMultiplierPanel==null || (multiplier!=1 && multiplier!=5 && multiplier!=10)) return false;
			// A pending repetition must finish before the next command can know
			// which multiplier to use, so a chosen radio button cannot create an
			// ambiguous mixed movement.
			bool accepted=!taskActive && !manualBusy && !jogging && !disconnecting && !closing;
			if(accepted) manualStepMultiplier=multiplier;
			updatingManualMultiplier=true;
			try{
				foreach(RadioButton choice in manualMultiplierChoices)
					choice.Checked=(int)choice.Tag==manualStepMultiplier;
			}finally{updatingManualMultiplier=false;}
			if(!accepted) return false;
			RefreshManualStepPresentation();
			UpdateControls();
			return true;
		}

		string ManualStepCaption(bool backwards,int count)
		{
			if(count==1) return L(backwards ? "btn_one_back" : "btn_one_go");	// This avoids adding the old translation keys.
			return string.Format(System.Globalization.CultureInfo.CurrentCulture,
			                     L(backwards ? "manual.back-many" : "manual.forward-many"),count);
		}

		void RefreshManualStepPresentation()
		{
			if(manualMultiplierPanel==null) return;
			manualMultiplierLabel.Text=L("manual.multiplier");
			foreach(RadioButton choice in manualMultiplierChoices){
				int amount=(int)choice.Tag;
				choice.Text=string.Format(System.Globalization.CultureInfo.CurrentCulture,
				                          L(amount==1 ? "manual.one-option" : "manual.many-option"),amount);
			}
			btn_one_back.Text=ManualStepCaption(true,manualStepMultiplier);
			btn_one_go.Text=ManualStepCaption(false,manualStepMultiplier);
			RefreshManualStepTips();
		}

		void RefreshManualStepTips()
		{
			if(manualMultiplierPanel==null || tips==null || lst_step_unit.SelectedIndex<0) return;
			try{
				decimal displayedLength;
				PreciseNumericUpDown precise=txt_step_length as PreciseNumericUpDown;
				if(precise!=null && precise.HasPendingText){
					if(!decimal.TryParse(txt_step_length.Text,System.Globalization.NumberStyles.Number,
					                     System.Globalization.CultureInfo.CurrentCulture,out displayedLength))
						throw new System.FormatException();
				}else displayedLength=txt_step_length.Value;
				Settings preview=cfg.Clone();	// This preview never changes the live parameters.
				preview.step_unit=lst_step_unit.SelectedIndex;
				preview.step_length=(double)displayedLength;
				// The millimetre reading stays authoritative, including all eight decimal places.
				decimal millimeters=preview.Millimeters((long)preview.GetStepPulses()*manualStepMultiplier);
				decimal micrometers=millimeters*1000m;
				string selectedUnitText=(preview.step_unit==0 ? millimeters.ToString("0.########",System.Globalization.CultureInfo.CurrentCulture) : micrometers.ToString("0.#####",System.Globalization.CultureInfo.CurrentCulture))+" "+L(preview.step_unit==0 ? "lbl_11_02" : "lbl_09_02");
				string otherUnitText=(preview.step_unit==0 ? micrometers.ToString("0.#####",System.Globalization.CultureInfo.CurrentCulture) : millimeters.ToString("0.########",System.Globalization.CultureInfo.CurrentCulture))+" "+L(preview.step_unit==0 ? "lbl_09_02" : "lbl_11_02");
				string movement=selectedUnitText+" ("+otherUnitText+")";
				tips.SetToolTip(txt_step_length,preview.KnobPitch==0m ? L("tip.step") : "Micromate · " + (preview.Millimeters(preview.GetStepPulses())*1000m).ToString("0.############",System.Globalization.CultureInfo.CurrentCulture) + " µm");
				tips.SetToolTip(btn_one_back,string.Format(System.Globalization.CultureInfo.CurrentCulture,
				                                           L("manual.back-tip"),movement));
				tips.SetToolTip(btn_one_go,string.Format(System.Globalization.CultureInfo.CurrentCulture,
				                                         L("manual.forward-tip"),movement));
			}catch(System.ArgumentException){
				tips.SetToolTip(btn_one_back,L("manual.invalid-tip"));
				tips.SetToolTip(btn_one_go,L("manual.invalid-tip"));
			}catch(System.FormatException){
				tips.SetToolTip(btn_one_back,L("manual.invalid-tip"));
				tips.SetToolTip(btn_one_go,L("manual.invalid-tip"));
			}
		}

		void UpdateManualStepMultiplierState()
		{
			if(manualMultiplierPanel!=null)
				manualMultiplierPanel.Enabled=!taskActive && !manualBusy && !jogging && !disconnecting && !closing;
		}

		int LayoutManualStepMultiplier(int left,int top,int width,int headingHeight,int gap)
		{
			if(manualMultiplierPanel==null) return top+headingHeight;
			Size measured=TextRenderer.MeasureText(manualMultiplierLabel.Text,manualMultiplierPanel.Font);
			int labelWidth=measured.Width;
			int rowHeight=Math.Max(headingHeight,manualMultiplierPanel.Font.Height+gap);
			int[] choiceWidths=new int[manualMultiplierChoices.Length];
			int row=0;
			for(int index=0;index<choiceWidths.Length;index++){
				choiceWidths[index]=TextRenderer.MeasureText(manualMultiplierChoices[index].Text,
				                                             manualMultiplierPanel.Font).Width+SystemInformation.MenuCheckSize.Width+gap;
				row+=choiceWidths[index]+(index==0 ? 0 : gap);
			}
			bool narrow=labelWidth+gap+row>width;
			int panelWidth=narrow ? Math.Max(labelWidth,row) : labelWidth+gap+row;
			int panelHeight=rowHeight*(narrow ? 2 : 1)+(narrow ? gap : 0);
			int headingWidth=TextRenderer.MeasureText(experimentHeading.Text,experimentHeading.Font).Width;
			bool stackEditor=headingWidth+gap+panelWidth>width;
			experimentHeading.Bounds=new Rectangle(left,top,headingWidth,headingHeight);
			manualMultiplierPanel.Bounds=new Rectangle(left+width-panelWidth,
			                                           stackEditor ? top+headingHeight+gap : top,panelWidth,panelHeight);
			manualMultiplierLabel.Bounds=new Rectangle(0,0,labelWidth,rowHeight);
			int x=narrow ? 0 : labelWidth+gap;
			for(int index=0;index<choiceWidths.Length;index++){
				manualMultiplierChoices[index].Bounds=new Rectangle(x,narrow ? rowHeight+gap : 0,
				                                                    choiceWidths[index],rowHeight);
				x+=choiceWidths[index]+gap;
			}
			return Math.Max(experimentHeading.Bottom,manualMultiplierPanel.Bottom);
		}

		void SendManualStepChunk(int generation)
		{
			if(generation!=operationId || generation!=manualStepGeneration || !manualBusy || closing || disconnecting ||
			   manualStepSettings==null) return;
			int pulses=(int)Math.Min(manualStepRemainingPulses,
			                         Settings.MaxPulseCount);	// The microcontroller receives 24-bit chunks.
			int request=++manualStepRequest;
			manualStepChunkPulses=pulses;
			Settings settings=manualStepSettings;
			bool backwards=manualStepBackwards;
			Controler command=new Controler(settings,this);
			Send(() => {
				if(generation!=operationId || closing || disconnecting) return -1;
				manualStepPending=true;
				return command.MovePulses(backwards,pulses);
			},delegate{
				if(!manualStepPending || request!=manualStepRequest) return;
				double movementSeconds=pulses/settings.PulseRate;
				double wait=Math.Max(2,movementSeconds*2+1);
				Delay(wait,delegate{
					if(manualStepPending && generation==operationId && request==manualStepRequest)
						FailCommunication("C04","Manual step completion feedback timed out; backwards="+
						                  backwards+" pulses="+pulses);
				});
			});
		}

		void CancelManualStepMultiplierMove()
		{
			++manualStepRequest;
			manualStepRemainingPulses=0L;
			manualStepChunkPulses=0;
			manualStepSettings=null;
		}

		// A motion shortcut is a separate user preference. The shortcut change
		// must never become part of exported or loaded run parameters.
		void InitializeMotionShortcuts()
		{
			motionShortcutsOn.Click+=(sender,e)=>SetMotionShortcuts(true);
			motionShortcutsOff.Click+=(sender,e)=>SetMotionShortcuts(false);
			motionShortcutsMenu.DropDownItems.AddRange(new ToolStripItem[]{motionShortcutsOn,motionShortcutsOff,new ToolStripSeparator()});
			motionShortcutsMenu.DropDownItems.AddRange(motionKeyLabels);
			motionShortcutsMenu.DropDownOpening+=(sender,e)=>RefreshMotionShortcuts();
			settingsMenu.DropDownItems.Add(motionShortcutsMenu);
			topMenu.MenuActivate+=(sender,e)=>{motionMenuActive=true;if(keyboardJogArrow!=Keys.None)StopJog();};
			topMenu.MenuDeactivate+=(sender,e)=>motionMenuActive=false;
			Shown+=(sender,e)=>Application.AddMessageFilter(this);
			Disposed+=(sender,e)=>Application.RemoveMessageFilter(this);
		}

		void RefreshMotionShortcuts()
		{
			motionShortcutsMenu.Text=L("menu.motion-shortcuts");
			motionShortcutsOn.Text=L("motion-shortcuts.enable");motionShortcutsOff.Text=L("auto-backlash.off");
			motionShortcutsOn.Checked=motionShortcutsEnabled;motionShortcutsOff.Checked=!motionShortcutsEnabled;
			string[] labels={"↓   "+ManualStepCaption(false,manualStepMultiplier),"↑   "+ManualStepCaption(true,manualStepMultiplier),
			                 "Ctrl + ↓   "+L("btn_go"),
			                 "Ctrl + ↑   "+L("btn_back")};
			for(int index=0;index<labels.Length;index++)
				motionKeyLabels[index].Text=labels[index];
			motionShortcutsOn.ToolTipText=string.Join(Environment.NewLine,labels);
		}

		string MotionShortcutPath{get{return Path.Combine(store.DirectoryPath,"motion-shortcuts.txt");}}

		void SetMotionShortcuts(bool enabled)
		{
			try{SettingsStore.AtomicWrite(MotionShortcutPath,enabled?"on":"off");}
			catch(Exception error){ShowError(error);return;}
			motionShortcutsEnabled=enabled;if(!enabled && keyboardJogArrow!=Keys.None) StopJog();
			RefreshMotionShortcuts();
		}

		bool IMessageFilter.PreFilterMessage(ref Message message)
		{
			// Only WM_KEYDOWN (0x100) through WM_SYSKEYUP (0x105) are of interest.
			if(message.Msg<0x100 || message.Msg>0x105 || !motionShortcutsEnabled) return false;
			return FilterMotionKey(message,Form.ActiveForm,Control.ModifierKeys);
		}

		bool FilterMotionKey(Message message,Form activeForm,Keys modifiers)
		{
			// 0x100 WM_KEYDOWN, 0x101 WM_KEYUP, 0x105 WM_SYSKEYUP.
			if(!motionShortcutsEnabled || (message.Msg!=0x100 && message.Msg!=0x101 && message.Msg!=0x105)) return false;
			Keys key=(Keys)message.WParam.ToInt32();
			if(message.Msg!=0x100){
				if(keyboardJogArrow!=Keys.None && (key==keyboardJogArrow || key==Keys.ControlKey || key==Keys.LControlKey || key==Keys.RControlKey)) StopJog();
				return false;
			}
			if(key!=Keys.Up && key!=Keys.Down) return false;
			Control target=Control.FromChildHandle(message.HWnd);
			// Cursor keys still navigate the language and unit controls.
			if(target==null || target.FindForm()!=this || activeForm!=this || !Enabled || !ContainsFocus ||
			   motionMenuActive || lst_com.DroppedDown || lst_step_unit.DroppedDown || lst_distance_unit.DroppedDown)
				return false;
			bool repeated=(message.LParam.ToInt64()&0x40000000L)!=0;
			if(modifiers!=Keys.None && modifiers!=Keys.Control) return false;
			if(jogging || manualBusy || taskActive) return true;
			bool backwards=key==Keys.Up;bool ramped=modifiers==Keys.Control;
			Button button=ramped?(backwards?btn_back:btn_go):(backwards?btn_one_back:btn_one_go);
			if(!button.Enabled) return false;
			if(repeated) return true;
			if(ramped){
				keyboardJogArrow=key;StartJog(backwards);if(!jogging)keyboardJogArrow=Keys.None;	// A rejected ramp cannot leave a hidden key latched.
			}
			else Step(backwards);
			return true;
		}

		void UpdateParameterInteraction(bool busy)
		{
			if(!busy) manualParameterAppearance=false;
			bool manual=manualParameterAppearance && busy && !taskActive && !disconnecting && !closing;
			if(!manual){
				grp_params.Enabled=!busy;ClearParameterReadOnlyView();return;
			}
			if(parameterReadOnlyView==null){
				parameterReadOnlyView=new PictureBox{Name="parameterReadOnlyView",TabStop=false,Visible=false,
				                                     SizeMode=PictureBoxSizeMode.Normal,
				                                     AccessibleRole=System.Windows.Forms.AccessibleRole.None};
				grp_params.Parent.Controls.Add(parameterReadOnlyView);
			}
			// Only the group's own drawing is copied; surrounding controls remain interactive.
			if(parameterReadOnlyView.Image==null || parameterAppearanceDirty ||
			   parameterReadOnlyView.Size!=grp_params.Size){
				var snapshot=new Bitmap(grp_params.Width,grp_params.Height);
				bool restore=grp_params.Enabled;
				try{
					grp_params.Enabled=true;
					grp_params.DrawToBitmap(snapshot,new Rectangle(Point.Empty,grp_params.Size));
					var previous=parameterReadOnlyView.Image;
					parameterReadOnlyView.Image=snapshot;snapshot=null;
					if(previous!=null)previous.Dispose();
					parameterAppearanceDirty=false;
				}
				finally{grp_params.Enabled=restore;if(snapshot!=null)snapshot.Dispose();}
			}
			parameterReadOnlyView.Bounds=grp_params.Bounds;parameterReadOnlyView.Visible=true;
			parameterReadOnlyView.BringToFront();
			grp_params.Enabled=false;
		}

		void ClearParameterReadOnlyView()
		{
			if(parameterReadOnlyView!=null){
				parameterReadOnlyView.Visible=false;var image=parameterReadOnlyView.Image;parameterReadOnlyView.Image=null;
				if(image!=null)image.Dispose();
			}
		}

		void DisposeParameterReadOnlyView(){ClearParameterReadOnlyView();if(parameterReadOnlyView!=null)parameterReadOnlyView.Dispose();parameterReadOnlyView=null;}

		void InitializeSetupMenus()
		{
			setupStore=new SavedSetupStore(store.DirectoryPath);
			saveSetupMenu=new ToolStripMenuItem{Name="saveSettingsMenu"};
			loadSetupMenu=new ToolStripMenuItem{Name="loadSettingsMenu"};
			saveSetupMenu.Click+=(sender,e)=>ShowSaveSetup();
			loadSetupMenu.DropDownOpening+=(sender,e)=>RefreshSetupMenu();
			settingsMenu.DropDownItems.Add(saveSetupMenu);
			settingsMenu.DropDownItems.Add(loadSetupMenu);
			// The original setup-list fields remain only for layout/localization compatibility.
			btn_load.Visible=btn_save_as.Visible=btn_save.Visible=lbl_16_03.Visible=false;
		}

		bool CanChangeSetup{get{return !taskActive && !manualBusy && !jogging && !disconnecting && !closing && !counter.Enabled;}}

		// The menu deliberately captures the same machine state used by the indicator.
		// Port and derived position remain omitted; they are operation/session details.
		SavedSetup CaptureSetup(string name,Settings settings)
		{
			return new SavedSetup{Name=name,Settings=settings.Clone(),Millimeters=distanceInMillimeters,
			                        Loop=chk_loop.Checked,LoopTimes=(int)txt_loop_times.Value,
			                        LoopGap=txt_loop_gap.Value};
		}

		bool SaveNamedSetup(string name)
		{
			if(!CanChangeSetup) return false;
			try{
				Settings settings=ReadInputs(false);
				setupStore.Save(CaptureSetup(name,settings));
				cfg.set(settings);currentSetupName=name;RefreshSetupMenu();
				statusText.Text=string.Format(L("setup.saved"),name);
				statusText.ToolTipText=statusText.Text;
				return true;
			}catch(Exception error){ShowError(error);SetStatus("save-error");return false;}
		}

		bool LoadNamedSetup(string name)
		{
			if(!CanChangeSetup) return false;
			try{
				SavedSetup setup=setupStore.Select(name,ProfileForCurrentDevice);
				ApplySavedSetup(setup);loading();LayoutLocalizedControls();RefreshSetupMenu();
				statusText.Text=string.Format(L("setup.loaded"),name);statusText.ToolTipText=statusText.Text;
				return true;
			}catch(Exception error){ShowError(error);SetStatus("load-error");return false;}
		}

		void ApplySavedSetup(SavedSetup setup)
		{
			setup.Validate();bool old=updatingUi;updatingUi=true;
			try{
				ApplyProfileParameters(setup.Settings);
				currentSetupName=setup.Name;InvalidateEndpoints();counter.disable();markedSettings=null;
				distanceInMillimeters=setup.Millimeters;ApplyDistanceUnitRange();
				lst_distance_unit.SelectedIndex=distanceInMillimeters ? 1 : 0;
				chk_loop.Checked=setup.Loop;txt_loop_times.Value=setup.LoopTimes;
				txt_loop_gap.Minimum=setup.Loop ? (decimal)Math.Ceiling(cfg.GetCycleDuration()+30) : 1m;
				txt_loop_gap.Value=Math.Max(txt_loop_gap.Minimum,setup.LoopGap);
			}finally{updatingUi=old;}
		}

		bool LoadInternalStartup()
		{
			if(!setupStore.Exists) return false;
			SetupLibrary library=setupStore.Read();
			ApplySavedSetup(library.Find(library.Selected));
			return true;
		}

		void ShowSaveSetup()
		{
			if(!CanChangeSetup) return;
			try{
				System.Collections.Generic.List<string> names=new System.Collections.Generic.List<string>();
				foreach(SavedSetup item in setupStore.Read().Items) names.Add(item.Name);
				using(SaveSetupDialog dialog=new SaveSetupDialog(lang,currentSetupName ?? L("setup.default"),names.ToArray()))
					if(dialog.ShowDialog(this)==DialogResult.OK) SaveNamedSetup(dialog.SetupName);
			}
			catch(Exception error){ShowError(error);}
		}

		void RefreshSetupMenu()
		{
			if(loadSetupMenu==null)return;
			saveSetupMenu.Text=L("setup.save");loadSetupMenu.Text=L("setup.load");
			while(loadSetupMenu.DropDownItems.Count>0){
				ToolStripItem item=loadSetupMenu.DropDownItems[0];loadSetupMenu.DropDownItems.Remove(item);item.Dispose();
			}
			try{
				SetupLibrary library=setupStore.Read();
				foreach(SavedSetup item in library.Items){
					string name=item.Name;
					ToolStripMenuItem menu=new ToolStripMenuItem(name.Replace("&","&&")){Checked=string.Equals(name,currentSetupName,StringComparison.OrdinalIgnoreCase),
					                          ToolTipText=name};
					menu.Click+=(sender,e)=>LoadNamedSetup(name);
					loadSetupMenu.DropDownItems.Add(menu);
				}
				if(loadSetupMenu.DropDownItems.Count==0)
					loadSetupMenu.DropDownItems.Add(new ToolStripMenuItem(L("setup.empty")){Enabled=false});
			}catch(Exception error){store.Log("saved-settings: "+error);
				loadSetupMenu.DropDownItems.Add(new ToolStripMenuItem(L("status.load-error")){Enabled=false});
			}
		}

		// Step calculation is a utility, not a saved setup. The completed result is
		// copied into the ordinary step-length control.
		void InitializeToolsMenu()
		{
			toolsMenu=new ToolStripMenuItem{Name="toolsMenu"};
			stepCalculatorMenu=new ToolStripMenuItem{Name="stepCalculatorMenu"};
			macroCalculatorMenu=new ToolStripMenuItem{Name="macroCalculatorMenu"};
			microCalculatorMenu=new ToolStripMenuItem{Name="microCalculatorMenu"};
			macroCalculatorMenu.Click+=(sender,e)=>ShowStepCalculator(CalculatorMode.Macro);
			microCalculatorMenu.Click+=(sender,e)=>ShowStepCalculator(CalculatorMode.Micro);
			stepCalculatorMenu.DropDownItems.AddRange(new ToolStripItem[]{macroCalculatorMenu,microCalculatorMenu});
			toolsMenu.DropDownItems.AddRange(new ToolStripItem[]{triggerMenu,stepCalculatorMenu});
			topMenu.Items.Add(toolsMenu);
		}

		void RefreshToolsMenu()
		{
			toolsMenu.Text=L("menu.tools");
			stepCalculatorMenu.Text=L("calc.title");
			macroCalculatorMenu.Text=L("calc.macro");
			microCalculatorMenu.Text=L("calc.micro");
		}

		void ShowStepCalculator(CalculatorMode mode)
		{
			if(!CanChangeSetup) return;
			CalculatorStore calculatorStore=new CalculatorStore(store.DirectoryPath);
			CalculatorInputs inputs;
			try{inputs=calculatorStore.Read();}
			catch(Exception error){store.Log("calculator-settings: "+error);inputs=new CalculatorInputs();}
			using(StepCalculatorDialog dialog=new StepCalculatorDialog(lang,mode,inputs,calculatorStore.Save,ApplyCalculatedStep,cfg.Clone()))
				dialog.ShowDialog(this);
		}

		bool ApplyCalculatedStep(decimal micrometers)
		{
			if(!CanChangeSetup) return false;
			int unit; decimal displayedLength;
			if(!StepCalculator.TryGetStepSetting(micrometers,out unit,out displayedLength,cfg)) return false;
			bool old=updatingUi;updatingUi=true;
			try{
				lst_step_unit.SelectedIndex=unit;SetStepRange(unit);
				txt_step_length.Value=displayedLength;
				lastUnit=unit;cfg.step_unit=unit;
				// Keep the complete uncommitted decimal result in the run profile.
				cfg.step_length=(double)displayedLength;
			}finally{updatingUi=old;}
			if(chk_by_distance.Checked) changeTotalSteps();
			PreviewChanged(this,EventArgs.Empty);UpdateControls();return true;
		}

		void InitializeVirtualMouseMenu()
		{
			virtualMouseMenu=new ToolStripMenuItem{Name="VirtualMouse"};
			configureMouseMenu=new ToolStripMenuItem{Name="configureMouse"};
			triggerMenu.DropDownItems.Insert(triggerMenu.DropDownItems.IndexOf(customKeyboardMenu)+1,virtualMouseMenu);
			triggerMenu.DropDownItems.Insert(triggerMenu.DropDownItems.IndexOf(testTriggerMenu),configureMouseMenu);
			Disposed+=(sender,e)=>{if(mouseTarget!=null)mouseTarget.Dispose();};
		}

		// Successful configuration switches the output and persists it through SavePreferences.
		void ConfigureMouse()
		{
			if(taskActive || manualBusy || jogging) return;
			BeginInvoke(new Action(()=>{
				using(VirtualMouseDialog dialog=new VirtualMouseDialog(lang)){
					if(dialog.ShowDialog(this)!=DialogResult.OK) return;
					if(mouseTarget!=null)mouseTarget.Dispose();
					mouseTarget=dialog.TakeTarget();currentMenu="VirtualMouse";SavePreferences();
					UpdateTriggerChecks();UpdateControls();
				}
			}));
		}

		bool CheckMouseBeforeRun()
		{
			if(currentMenu!="VirtualMouse") return true;string error;
			if(VirtualMouse.Validate(mouseTarget,out error)) return true;
			notify(L("error."+error));return false;
		}

		void ShowInformation(string text){MessageBox.Show(this,text,"JallaRex",MessageBoxButtons.OK,MessageBoxIcon.Information);}

		void JogReleased(object sender,EventArgs e)
		{
			if(jogging){StopJog();}
		}


		void DiscoverDevices(object sender,EventArgs e)
		{
			if(!isolated)StartDeviceDiscovery(new WindowsDevicePlatform());
		}


		// Experimental viewport keeps plain focus navigation but ignores it during setup edits.
		sealed class ExperimentViewport : Panel{
			internal bool PreserveScrollPosition;
			protected override Point ScrollToControl(Control activeControl){
				return PreserveScrollPosition ? DisplayRectangle.Location : base.ScrollToControl(activeControl);
			}
		}

		sealed class DeviceChoice
		{
			internal UsbSerialDevice Device;internal string Text;
			public override string ToString(){return Text;}
		}

	}
}
