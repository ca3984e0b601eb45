/*
 * Runs one automated capture cycle as a chain of callbacks, then sizes the form from measured
 * localized text. StartHostCycle copies the settings into hostSettings. HostSettle waits, and
 * HostShutter fires the shutter until the per-step count is reached, then moves the rail and
 * settles again until every step is done. After that, HostReturn drives back if requested and
 * CompleteHostCycle either waits for the next loop or finishes the task. Each stage runs only from
 * the completion callback of the delay, command or move before it, so hostSteps, hostShots and
 * hostMovedPulses carry the cycle's state between callbacks. LayoutLocalizedControls places the
 * parameter group, the connection row and the right-hand run column, using helpers that measure
 * text in the current language or across all languages.
 */
using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace JallaRex {
    public partial class Main : Form, Connect, IMessageFilter
    {
        private void StartHostCycle()
        {
            // The cycle reads only hostSettings from here on, so its steps, pulses and timings
            // come from this copy. The starting direction is kept for HostReturn to choose its
            // finishing direction.
            hostSettings=cfg.Clone();hostSteps=hostShots=0;hostMovedPulses=0;hostStartDirection=lastMotionDirection;
            manualBusy=false;
            running=true;runStarted=clock.Elapsed.TotalSeconds;estimatedEnd=runStarted+hostSettings.GetCycleDuration();
            // Counted down at every start; CompleteHostCycle goes to the waiting state only while
            // this is still above zero.
            loopsRemaining--;
            if(loopSessionActive){schedule.Start(runStarted,(double)txt_loop_gap.Value);LoopGapTimer.Start();}
            else{LoopGapTimer.Stop();}
            SetStatus("running");LoopTimesTimer.Start();
            UpdateControls();
            // Starts the callback chain; this method returns before any shot is taken.
            HostSettle();
        }

        private void HostSettle()
        {
            // HostShutter counts up from zero to shutters_per_step, so the count restarts for each
            // step.
            hostShots=0;
            Delay(hostSettings.shutter_waiting_time,HostShutter);
        }

        private void HostShutter()
        {
            // Once the task is no longer active or running, the chain stops here instead of firing
            // another shot.
            if(!taskActive||!running)return;
            Controler c=new Controler(hostSettings,this);
            SendConfirmed(c.shutter,247,3.0,delegate{
                // Timestamped at acknowledgement so the camera's own time counts toward the
                // shutter interval.
                double acknowledgedAt=clock.Elapsed.TotalSeconds;
                QueueCamera(false,delegate{
                    hostShots++;
                    double elapsed=clock.Elapsed.TotalSeconds-acknowledgedAt;
                    // With an interval of 2.0 s and a camera that took 0.5 s, the wait is 1.5 s;
                    // if the camera took 2.5 s, the wait is clamped to 0.
                    Delay(Math.Max(0,hostSettings.shutter_interval-elapsed),delegate{
                        if(hostShots<hostSettings.shutters_per_step){HostShutter();return;}
                        // When every step is done, the return distance is the total moved if back
                        // is set, else 0, which makes HostReturn finish at once.
                        if(hostSteps<hostSettings.steps){
                            // Only the final step uses LastMovePulses. With steps=5, that is when
                            // hostSteps is 4, because 4+1 equals 5.
                            int pulses=hostSteps+1==hostSettings.steps?hostSettings.LastMovePulses:hostSettings.GetStepPulses();
                            // In mode 1 with a known position and range, the move is clamped to
                            // the distance left. With end 1000 and position 950, a 100-pulse step
                            // becomes 50; at or past the end it becomes 0.
                            if(hostSettings.mode==1&&endpointPositionKnown&&endpointRangeKnown){pulses=(int)Math.Min(pulses,Math.Max(0,endpointEnd-endpointPosition));}
                            // A zero-pulse move ends the cycle through CommunicationFailed rather
                            // than repeating steps that cannot move.
                            if(pulses==0){CommunicationFailed();return;}
                            // Runs after the move: it adds the pulses to the return total,
                            // advances the step, shows the steps left and settles for the next
                            // step's shots.
                            Action afterMove=delegate{hostMovedPulses+=pulses;hostSteps++;lbl_12_04.Text=(hostSettings.steps-hostSteps)+"";HostSettle();};
                            // A move that lands exactly on the end goes to the absolute endpoint
                            // instead of moving by relative pulses.
                            if(hostSettings.mode==1&&endpointPositionKnown&&endpointRangeKnown&&endpointPosition+pulses==endpointEnd){MoveToEndpoint(endpointEnd,hostSettings,afterMove);}
                            else{MovePulseSequence(false,pulses,hostSettings,afterMove);}
                        }
                        else{hostReturnPulses=hostSettings.back?hostMovedPulses:0;HostReturn();}
                    });
                });
            });
        }

        private void HostReturn(){
            // Nothing to return, either because back is off or nothing moved, so the cycle
            // completes directly.
            if(hostReturnPulses==0){CompleteHostCycle();return;}
            Action returnDone=delegate{hostReturnPulses=0;CompleteHostCycle();};
            // With a known range, the rail goes to absolute position 0 rather than reversing the
            // counted pulses.
            if(hostSettings.mode==1&&endpointPositionKnown&&endpointRangeKnown){
                MoveToEndpoint(0,hostSettings,returnDone);
                return;
            }
            // An unknown start direction (0) is treated as -1. The last direction is read before
            // the return move changes it.
            int previousDirection=lastMotionDirection;int finishDirection=hostStartDirection==0?-1:hostStartDirection;
            MovePulseSequence(true,hostReturnPulses,hostSettings,delegate{
                // Backlash calibration runs only when auto mode is on and the last or starting
                // motion was positive; otherwise completion follows directly.
                if(autoBacklash&&(previousDirection>0||finishDirection>0)){Calibrate(hostSettings,finishDirection<0,returnDone);}else{returnDone();}
            });
        }

        private void CompleteHostCycle()
        {
            // Pending commands, the sequence timer and any delayed action are cleared before
            // running goes false, so nothing from the finished chain fires afterwards.
            CancelHostCommand();sequenceTimer.Stop();delayedAction=null;running=false;UpdateRailAnimation();
            txt_total_time.Text="0";lbl_12_04.Text="0";
            // Reads the live cfg, not the cycle's copy, so the beep follows the current checkbox.
            if(cfg.beep&&!isolated)SystemSounds.Beep.Play();
            // With loops left, the form enters the waiting state; otherwise FinishTask ends the
            // task.
            if(loopSessionActive&&loopsRemaining>0){waiting=true;SetStatus("waiting");UpdateControls();}
            else FinishTask();
        }

        private int MaxTextWidth(Control control,params string[] keys){
            int width=0;
            // Takes the widest text of each key over every UI language, so a control sized this
            // way keeps its width when the language changes.
            for(int k=0;k<keys.Length;k++)for(int i=0;i<UILanguages.Count;i++)width=Math.Max(width,TextRenderer.MeasureText(UILanguages.Text(i,keys[k]),control.Font).Width);
            return width;
        }

        private int CurrentTextWidth(Control control,params string[] keys){
            int width=0;
            // Measures only the current language, so widths change with each language switch.
            for(int k=0;k<keys.Length;k++)width=Math.Max(width,TextRenderer.MeasureText(UILanguages.Text(lang,keys[k]),control.Font).Width);
            return width;
        }

        private static void LabelWidth(Label label,int width){
            // AutoSize is turned off so the fixed width holds. The height is at least the font
            // height plus 4, so larger fonts are not clipped.
            label.AutoSize=false;label.Width=width;
            label.Height=Math.Max(label.Height,label.Font.Height+4);
            label.TextAlign=ContentAlignment.MiddleLeft;
        }

        private static int InputWidth(NumericUpDown control,string maximumDisplay){
            // Sample text width plus the scroll bar width, to leave room for the spin buttons,
            // plus 8; the result is never below 72.
            return Math.Max(72,TextRenderer.MeasureText(maximumDisplay,control.Font).Width+SystemInformation.VerticalScrollBarWidth+8);
        }

        private void PlaceRightButton(Button button,int formLeft,int width){
            // formLeft is in form coordinates; buttons inside MainPanel are shifted by the panel's
            // left edge.
            button.Left=formLeft-(button.Parent==MainPanel?MainPanel.Left:0);
            button.Width=width;
        }

        private void LayoutLocalizedControls()
        {
            // Localized texts may not fit controls sized for English.  Measure
            // the real control fonts and reserve the exact text width before
            // placing inputs and buttons.
            parameterAppearanceDirty=true;
            RefreshActionIcons();
            SuspendLayout();grp_params.SuspendLayout();MainPanel.SuspendLayout();
            try{
                Control[] paramsToLower=new Control[]{lbl_07_01,chk_beep,chk_return,lbl_08_01,pnl_step_length,lst_step_unit,panel_by_distance,lbl_16_03,btn_save};
                // Base positions are captured on the first call only, so later layouts offset from
                // the original tops instead of stacking offsets.
                if(localizedBaseTops.Count==0){
                    localizedBaseGroupHeight=grp_params.Height;
                    localizedBaseTops[chk_e2e]=chk_e2e.Top;localizedBaseTops[chk_by_distance]=chk_by_distance.Top;
                    foreach(Control c in paramsToLower)localizedBaseTops[c]=c.Top;
                }
                // Spacing scales with the font. A 15-pixel font gives gap 6 and padding 12, since
                // 15*3/4 is 11; a 24-pixel font gives 8 and 18.
                int gap=Math.Max(6,grp_params.Font.Height/3);
                int padding=Math.Max(12,grp_params.Font.Height*3/4);
                int left=padding;

                Label label=lbl_02_01;
                // One width serves every first-column label, including those inside
                // panel_by_distance, so all inputs line up at x.
                int labelWidth=CurrentTextWidth(label,"lbl_02_01","lbl_03_01","lbl_04_01","lbl_05_01","lbl_06_01","lbl_07_01","lbl_08_01","lbl_09_01","lbl_10_01");
                foreach(Label firstColumnLabel in new Label[]{lbl_02_01,lbl_03_01,lbl_04_01,lbl_05_01,lbl_06_01,lbl_07_01,lbl_08_01}){
                    firstColumnLabel.Left=left;LabelWidth(firstColumnLabel,labelWidth);
                }
                int x=left+labelWidth+gap;

                // Widen every parameter input to the same width so the grid
                // remains tidy.
                int inputWidth=InputWidth(txt_backlash,"220.1234");
                int secondColumnLeft=x+inputWidth+gap;
                int secondLabelWidth=CurrentTextWidth(lbl_02_02,"lbl_02_02","lbl_03_02","lbl_04_02","lbl_05_02");
                foreach(NumericUpDown input in new NumericUpDown[]{txt_waiting_time,txt_shutters_per_step,txt_shutter_interval,txt_backlash}){input.Left=x;input.Width=inputWidth;}
                foreach(Label secondLabel in new Label[]{lbl_02_02,lbl_03_02,lbl_04_02,lbl_05_02}){
                    secondLabel.Left=secondColumnLeft;LabelWidth(secondLabel,secondLabelWidth);
                }

                chk_beep.Left=chk_e2e.Left=x;
                // The second option sits after the first one's text, the check glyph and two gaps.
                chk_by_distance.Left=x+CurrentTextWidth(chk_e2e,"chk_e2e")+SystemInformation.MenuCheckSize.Width+gap*2;
                chk_return.Left=x+CurrentTextWidth(chk_beep,"chk_beep")+SystemInformation.MenuCheckSize.Width+gap*2;
                pnl_step_length.Left=x;
                pnl_step_length.Width=InputWidth(txt_step_length,"1999.99999999");
                txt_step_length.Width=pnl_step_length.ClientSize.Width;
                lst_step_unit.Left=pnl_step_length.Right+gap;
                lst_step_unit.Width=CurrentTextWidth(lst_step_unit,"unit.fast","unit.slow")+SystemInformation.VerticalScrollBarWidth+gap;

                panel_by_distance.Left=left;LabelWidth(lbl_09_01,labelWidth);LabelWidth(lbl_10_01,labelWidth);
                // These labels sit at 0 inside panel_by_distance, and pnl_distance is converted to
                // panel coordinates so its input still aligns at x.
                lbl_10_01.Left=lbl_09_01.Left=0;
                pnl_distance.Left=x-panel_by_distance.Left;
                // The sample value depends on the unit in use, so the field fits the largest value
                // it can show.
                pnl_distance.Width=Math.Max(pnl_step_length.Width,InputWidth(txt_distance,distanceInMillimeters?"3999999.99999999":"3999999999.99999"));
                txt_distance.Width=pnl_distance.ClientSize.Width;txt_steps.Left=pnl_distance.Left;
                txt_steps.Width=pnl_distance.Width;
                lst_distance_unit.Left=lbl_10_02.Left=pnl_distance.Right+gap;
                lst_distance_unit.Top=pnl_distance.Top;
                lst_distance_unit.Width=CurrentTextWidth(lst_distance_unit,"lbl_09_02","lbl_11_02")+SystemInformation.VerticalScrollBarWidth+gap;
                LabelWidth(lbl_10_02,CurrentTextWidth(lbl_10_02,"lbl_10_02"));
                panel_by_distance.Width=Math.Max(lst_distance_unit.Right,lbl_10_02.Right)+gap;

                int firstRowRight=chk_by_distance.Left+CurrentTextWidth(chk_by_distance,"chk_by_distance")+SystemInformation.MenuCheckSize.Width+gap;
                int unitRx=chk_return.Left+CurrentTextWidth(chk_return,"chk_return")+SystemInformation.MenuCheckSize.Width+gap;
                int desiredWidth=Math.Max(Math.Max(secondColumnLeft+secondLabelWidth,lst_step_unit.Right),Math.Max(firstRowRight,unitRx));
                desiredWidth=Math.Max(desiredWidth,panel_by_distance.Right);
                int initialGroupWidth=Math.Max(Math.Max(secondColumnLeft+secondLabelWidth,lst_step_unit.Right),Math.Max(unitRx,panel_by_distance.Right));
                // When the two transfer options do not fit beside each other within the width
                // otherwise needed plus padding, the second option moves to its own row.
                // Everything listed in paramsToLower then shifts down by one row plus a gap.
                bool wrapTransferOptions=firstRowRight>initialGroupWidth+padding;
                int transferRows=wrapTransferOptions?chk_by_distance.Height+gap:0;
                chk_e2e.Top=localizedBaseTops[chk_e2e];
                chk_by_distance.Top=localizedBaseTops[chk_by_distance]+transferRows;
                if(wrapTransferOptions)chk_by_distance.Left=x;
                foreach(Control c in paramsToLower)c.Top=localizedBaseTops[c]+transferRows;
                grp_params.Height=localizedBaseGroupHeight+transferRows;
                // After wrapping, the width only needs to hold the longer of the two stacked
                // options.
                if(wrapTransferOptions)desiredWidth=Math.Max(initialGroupWidth,x+Math.Max(CurrentTextWidth(chk_e2e,"chk_e2e"),CurrentTextWidth(chk_by_distance,"chk_by_distance"))+SystemInformation.MenuCheckSize.Width+gap);
                // The final height is taken from the lowest input panel plus padding.
                grp_params.Height=Math.Max(panel_by_distance.Bottom,pnl_step_length.Bottom)+padding;
                grp_params.Width=Math.Max(desiredWidth+padding,CurrentTextWidth(grp_params,"grp_params")+padding*2);
                // Load and Save As are right-aligned from the group's inner edge, Save As
                // outermost.
                btn_save_as.Left=grp_params.ClientSize.Width-padding-CurrentTextWidth(btn_save_as,"btn_save_as");
                btn_load.Left=btn_save_as.Left-gap-CurrentTextWidth(btn_load,"btn_load");
                lbl_16_03.Width=grp_params.ClientSize.Width-lbl_16_03.Left-padding;
                // Measured across all languages so the save button keeps its size on a language
                // switch; it is then centered.
                btn_save.Width=Math.Max(btn_save.Width,MaxTextWidth(btn_save,"btn_save")+padding);
                btn_save.Left=(grp_params.ClientSize.Width-btn_save.Width)/2;
                // Size both port buttons identically to the widest of their
                // texts in any language.
                btn_disconnect.Width=btn_connect.Width=Math.Max(btn_connect.Width,MaxTextWidth(btn_connect,"btn_connect","btn_disconnect")+padding);
                // Device discovery widens the group to fit the label, the widest list text and the
                // connect button.
                if(useDeviceDiscovery)grp_params.Width=Math.Max(grp_params.Width,padding*2+CurrentTextWidth(lbl_01,"device.label")+gap*2+CurrentTextWidth(lst_com,"device.name","device.scanning","device.none")+SystemInformation.VerticalScrollBarWidth+gap+btn_connect.Width);
                grp_connect.Width=grp_params.Width;
                lbl_01.Left=left;LabelWidth(lbl_01,CurrentTextWidth(lbl_01,useDeviceDiscovery?"device.label":"lbl_01"));
                lst_com.Left=lbl_01.Right+gap;
                btn_disconnect.Left=btn_connect.Left=grp_connect.ClientSize.Width-padding-btn_connect.Width;
                // The port list fills the space up to the buttons but never drops below 80.
                lst_com.Width=Math.Max(80,btn_connect.Left-gap-lst_com.Left);

                // The experimental layout handles everything right of the groups, so the standard
                // right-column layout below is skipped.
                if(ExperimentalLayoutKind!=0){LayoutExperimentalControls(gap,padding);loopLayoutExpanded=chk_loop.Checked;return;}

                // RX is the right column's left edge in form coordinates; runRx is the same edge
                // inside MainPanel.
                int RX=grp_params.Right+padding*2,runRx=RX-MainPanel.Left;
                int actionWidth=btn_one_back.Width;
                // Every action button gets one width, the widest text across languages plus
                // padding and any icon.
                foreach(Button button in new Button[]{btn_one_back,btn_one_go,btn_back,btn_go,btn_mark_start,btn_mark_end,btn_check,btn_start,btn_stop,btn_shutter})actionWidth=Math.Max(actionWidth,MaxTextWidth(button,button.Name)+padding+(button.Image==null?0:button.Image.Width));
                int totalColumnWidth=MaxTextWidth(lbl_11_01,"lbl_11_01","lbl_12_01","lbl_13_01");
                int totalDisplayWidth=Math.Max(90,TextRenderer.MeasureText("999999999999",txt_total_time.Font).Width);
                int unitWidth=MaxTextWidth(lbl_13_02,"lbl_11_02","lbl_13_02");
                int metricWidth=Math.Max(MaxTextWidth(lbl_14_01,"lbl_14_01"),MaxTextWidth(lbl_15_01,"lbl_15_01"));
                metricWidth=Math.Max(metricWidth,Math.Max(MaxTextWidth(lbl_14_02,"lbl_14_02"),MaxTextWidth(lbl_15_03,"lbl_15_03")));
                int gapControlWidth=InputWidth(txt_loop_gap,"999999999999.99");
                int checkboxWidth=chk_loop.Width+gap;
                int labelColumn=checkboxWidth+metricWidth+gap;
                int controlColumn=labelColumn+gapControlWidth+gap;
                int leftPanelMetricLabel=checkboxWidth,leftPanelDisplay=labelColumn;
                int leftPanelDisplayWidth=Math.Max(lbl_loop_times_left.Width,TextRenderer.MeasureText("99999999999",lbl_loop_gap_left.Font).Width);
                // The column width must hold two action buttons side by side, the totals row, and
                // both loop rows with their trailing labels.
                int TX=Math.Max(actionWidth*2+padding,totalColumnWidth+gap*2+totalDisplayWidth+unitWidth);
                TX=Math.Max(TX,Math.Max(controlColumn+MaxTextWidth(lbl_15_02,"lbl_15_02"),leftPanelDisplay+leftPanelDisplayWidth+gap+MaxTextWidth(lbl_15_05,"lbl_15_05")));
                // The second button column starts where its right edge lands at RX+TX.
                int LT=RX+TX-actionWidth;
                foreach(Button actionButton in new Button[]{btn_one_back,btn_back,btn_mark_start,btn_mark_end,btn_start,btn_stop})PlaceRightButton(actionButton,RX,actionWidth);
                foreach(Button actionButton in new Button[]{btn_one_go,btn_go,btn_check,btn_shutter})PlaceRightButton(actionButton,LT,actionWidth);
                foreach(Label totalLabel in new Label[]{lbl_11_01,lbl_12_01,lbl_13_01}){totalLabel.Left=runRx;LabelWidth(totalLabel,totalColumnWidth);}
                txt_total_distance.Left=txt_total_time.Left=runRx+totalColumnWidth+gap;
                txt_total_distance.Width=txt_total_time.Width=totalDisplayWidth;
                lbl_11_02.Left=lbl_13_02.Left=txt_total_time.Right+gap;
                LabelWidth(lbl_11_02,unitWidth);LabelWidth(lbl_13_02,unitWidth);
                lbl_12_02.Left=txt_total_time.Left;
                // The step display is split into equal halves around the separator label; both
                // halves are right-aligned.
                lbl_12_02.Width=(totalDisplayWidth-lbl_12_03.Width)/2;lbl_12_03.Left=lbl_12_02.Right;lbl_12_04.Left=lbl_12_03.Right;lbl_12_04.Width=lbl_12_02.Width;
                lbl_12_02.TextAlign=lbl_12_04.TextAlign=ContentAlignment.MiddleRight;
                lbl_16_02.Left=runRx+(TX-lbl_16_02.Width)/2;
                lbl_16_04.Left=runRx;lbl_16_04.Width=TX;
                // Caption height is the tallest word-wrapped text at width TX over all languages,
                // so the buttons below it do not move.
                int captionHeight=0;for(int i=0;i<UILanguages.Count;i++)captionHeight=Math.Max(captionHeight,TextRenderer.MeasureText(UILanguages.Text(i,"lbl_16_04"),lbl_16_04.Font,new Size(TX,1000),TextFormatFlags.WordBreak).Height);
                lbl_16_04.Height=captionHeight+4;
                lbl_16_04.Top=btn_mark_start.Top-lbl_16_04.Height-gap;
                LayoutRailPicture(runRx,TX,gap);
                tips.SetToolTip(lbl_16_04,lbl_16_04.Text);

                panel2.Left=panel1.Left=runRx;panel2.Width=panel1.Width=TX;
                chk_loop.Left=0;
                int twoRowGap=Math.Max(3,gap/3);
                int summaryTop=Math.Max(txt_loop_times.Top,txt_loop_gap.Top);
                int summaryHeight=Math.Max(txt_loop_times.Height,txt_loop_gap.Height)+twoRowGap;
                int lowerGapHeight=Math.Max(Math.Max(lbl_14_02.Height,lbl_14_02.Font.Height+4),Math.Max(lbl_15_03.Height,lbl_15_03.Font.Height+4));
                lowerGapHeight=Math.Max(lowerGapHeight,Math.Max(lbl_loop_times_left.Height,lbl_loop_gap_left.Height));
                int lowerRowTop=summaryTop+summaryHeight;
                // Both loop panels are tall enough for the summary row and the lower row of
                // remaining values.
                panel2.Height=panel1.Height=lowerRowTop+lowerGapHeight+twoRowGap;
                panel2.Top=panel1.Bottom+twoRowGap;
                lbl_14_01.Left=lbl_15_01.Left=leftPanelMetricLabel;LabelWidth(lbl_14_01,metricWidth);LabelWidth(lbl_15_01,metricWidth);
                txt_loop_times.Left=lbl_loop_times.Left=txt_loop_gap.Left=lbl_loop_gap.Left=labelColumn;
                txt_loop_times.Width=lbl_loop_times.Width=txt_loop_gap.Width=lbl_loop_gap.Width=gapControlWidth;
                lbl_15_02.Left=controlColumn;
                lbl_14_02.Left=lbl_15_03.Left=leftPanelMetricLabel;LabelWidth(lbl_14_02,metricWidth);LabelWidth(lbl_15_03,metricWidth);
                lbl_14_02.Top=lbl_15_03.Top=lbl_loop_times_left.Top=lbl_loop_gap_left.Top=lbl_15_05.Top=lowerRowTop;
                lbl_loop_times_left.Left=lbl_loop_gap_left.Left=leftPanelDisplay;
                lbl_loop_times_left.Width=lbl_loop_gap_left.Width=leftPanelDisplayWidth;
                lbl_15_05.Left=leftPanelDisplay+leftPanelDisplayWidth+gap;
                lbl_16_01.Left=RX+(TX-lbl_16_01.Width)/2;
                // When looping is off, panel1 collapses to its checkbox row and panel2 is placed
                // under it.
                if(!chk_loop.Checked){panel1.Height=Math.Max(chk_loop.Bottom,lbl_14_01.Bottom)+twoRowGap;}
                panel2.Top=panel1.Bottom+twoRowGap;
                // The panel and the label below follow whichever loop panel is the last one shown.
                int currentLoopHeight=chk_loop.Checked?panel2.Bottom:panel1.Bottom;
                lbl_16_01.Top=MainPanel.Top+currentLoopHeight+twoRowGap;
                int rightColumnRight=RX+TX+padding;
                // The form height covers the lower of the label and the parameter group, plus the
                // status bar.
                int LH=Math.Max(lbl_16_01.Bottom,grp_params.Bottom)+statusBar.Height+gap;
                MainPanel.Size=new Size(rightColumnRight-MainPanel.Left,currentLoopHeight+gap);
                ClientSize=new Size(rightColumnRight,LH);
                // Records which loop layout was applied.
                loopLayoutExpanded=chk_loop.Checked;
            }
            finally{MainPanel.ResumeLayout(false);grp_params.ResumeLayout(false);ResumeLayout(true);}
        }
    }
}
