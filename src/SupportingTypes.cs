/*
 * Builds a modal WinForms dialog that turns macro or micro imaging inputs into a step size through
 * StepCalculator, and holds the state of a virtual mouse target. The constructor lays out only the
 * rows for the chosen mode, then loads a clone of the caller's inputs while the updating flag
 * silences change handlers. Any edit clears the shown results and disables Apply. Calculate reads
 * the controls into a new clone, computes magnification, depth, effective aperture, step and
 * device step, and passes a further clone to the save callback. VirtualMouseTarget carries window,
 * process and automation data, and its Dispose removes the marker only when Active is zero.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;

namespace JallaRex {

internal sealed class StepCalculatorDialog : Form {
	private readonly CalculatorMode mode;
	private readonly Settings device;
	private readonly Func<string,string> text;
	private readonly Action<CalculatorInputs> remember;
	private readonly Func<decimal,bool> apply;
	private readonly TableLayoutPanel fields = new TableLayoutPanel();
	/// <summary>
	/// Last accepted inputs. It is replaced only after StepCalculator.Calculate succeeds, so a
	/// failed calculation keeps the previous values.
	/// </summary>
	private CalculatorInputs input;
	/// <summary>
	/// Null whenever the controls have changed since the last successful calculation.
	/// </summary>
	private CalculatorResult result;
	/// <summary>
	/// While true, InputsChanged and the Format-to-Sensor sync do nothing, so Populate can set
	/// controls without overwriting each other.
	/// </summary>
	private bool updating;
	internal readonly ComboBox Format = Choice("calculatorFormat");
	internal readonly ComboBox Method = Choice("calculatorMethod");
	internal readonly ComboBox Magnification = Choice("calculatorMagnification");
	internal readonly ComboBox Aperture = Choice("calculatorAperture");
	internal readonly ComboBox Overlap = Choice("calculatorOverlap");
	/// <summary>
	/// Sensor and Target pass directInputOnly as true, so they are DirectInputNumericUpDown
	/// instances. NA and Objective are plain PreciseNumericUpDown controls.
	/// </summary>
	internal readonly PreciseNumericUpDown Sensor=Number("calculatorSensor",0.1m,100,3,0.1m,true),Target=Number("calculatorTarget",0.1m,100,3,0.1m,true),NA=Number("calculatorNA",0.01m,1.49m,2,.01m,false),Objective=Number("calculatorObjective",0.01m,1000,2,1,false);
	internal readonly Label MagnificationResult=Output("calculatorMagnificationResult"),DepthResult=Output("calculatorDepthResult"),EffectiveResult=Output("calculatorEffectiveResult"),StepResult=Output("calculatorStepResult"),ActualResult=Output("calculatorActualResult"),Message=Output("calculatorMessage");
	internal readonly Button Calculate=new Button{Name="calculateStep"},Apply=new Button{Name="applyStep"},Reset=new Button{Name="resetCalculator"};

	internal StepCalculatorDialog(
		int language,
		CalculatorMode calculatorMode,
		CalculatorInputs inputs,
		Action<CalculatorInputs> saveInputs,
		Func<decimal,bool> applyStep,
		Settings settings=null)
	{
		device=settings??new Settings();
		mode=calculatorMode;
		// The dialog edits a clone, so the caller's object is never changed here.
		input=inputs.Clone();
		input.Validate();
		remember=saveInputs;
		apply=applyStep;
		text=key=>UILanguages.Text(language,key);
		Name=mode==CalculatorMode.Macro?"macroCalculator":"microCalculator";
		Text=text(mode==CalculatorMode.Macro?"calc.macro":"calc.micro");
		Font=new Font("Segoe UI",10);
		AutoScaleMode=AutoScaleMode.Font;
		FormBorderStyle=FormBorderStyle.FixedDialog;
		StartPosition=FormStartPosition.CenterParent;
		MinimizeBox=MaximizeBox=ShowInTaskbar=false;
		AutoSize=true;AutoSizeMode=AutoSizeMode.GrowAndShrink;
		var panel=new TableLayoutPanel{Name="calculatorRoot",ColumnCount=1,AutoSize=true,Dock=DockStyle.Fill,Padding=new Padding(16)};
		fields.Name="calculatorFields";fields.ColumnCount=2;fields.AutoSize=true;fields.Dock=DockStyle.Fill;
		fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,220));
		if(mode==CalculatorMode.Macro){
			// The order of these items must match StepCalculator.SensorWidths, because the handler
			// registered later indexes that array with Format.SelectedIndex.
			Format.Items.AddRange(new object[]{"APS-C (CoC 0.018 mm)","M4/3 (CoC 0.015 mm)",text("calc.fullFrame")+" (CoC 0.029 mm)","GFX 44×33 (CoC 0.033 mm)"});
			Method.Items.AddRange(new object[]{text("calc.byWidth"),text("calc.direct")});
			// Items are added in array order, so a SelectedIndex refers to the same position in
			// StepCalculator.Magnifications; Apertures works the same way.
			foreach(var value in StepCalculator.Magnifications)Magnification.Items.Add(FormatNumber(value)+"×");
			foreach(var value in StepCalculator.Apertures)Aperture.Items.Add("f/"+FormatNumber(value));
			AddRow("calc.format",Format);AddRow("calc.method",Method);AddRow("calc.sensor",Sensor);AddRow("calc.target",Target);
			AddRow("calc.magnification",Magnification);AddRow("calc.aperture",Aperture);
		}else{
			// Micro mode adds no Method row, so Method.SelectedIndex stays -1 and InputsChanged
			// treats direct as false.
			AddRow("calc.na",NA);AddRow("calc.objective",Objective);
		}
		// Shows each overlap fraction as a whole percent, so a value of 0.25 would appear as
		// "25%".
		foreach(var value in StepCalculator.Overlaps)Overlap.Items.Add((value*100).ToString("0",System.Globalization.CultureInfo.CurrentCulture)+"%");
		AddRow("calc.overlap",Overlap);
		if(mode==CalculatorMode.Macro)AddRow("calc.magnification",MagnificationResult);
		AddRow("calc.depth",DepthResult);AddRow("calc.effective",EffectiveResult);
		StepResult.Font=new Font(Font,FontStyle.Bold);AddRow("calc.step",StepResult);AddRow("calc.actual",ActualResult);
		panel.Controls.Add(fields);
		// The value column is at least 220 pixels wide. It grows to the widest combo item text
		// plus the scrollbar width plus 18.
		int width=220;
		foreach(var box in new[]{Format,Method,Magnification,Aperture,Overlap})
			foreach(object item in box.Items)width=Math.Max(width,TextRenderer.MeasureText(item.ToString(),Font).Width+SystemInformation.VerticalScrollBarWidth+18);
		fields.ColumnStyles[1].Width=width;
		int contentWidth=550;
		// Only labels that AddRow created (prefix "label_") are measured. The content stays at
		// least 550 wide and fits label, value column and 32 pixels.
		foreach(Control control in fields.Controls)
			if(control is Label && control.Name.StartsWith("label_",StringComparison.Ordinal))contentWidth=Math.Max(contentWidth,TextRenderer.MeasureText(control.Text,Font).Width+width+32);
		fields.MinimumSize=new Size(contentWidth,0);
		var help=new Label{Name="calculatorHelp",Text=text(mode==CalculatorMode.Macro?"calc.macroHelp":"calc.microHelp"),AutoSize=true,MaximumSize=new Size(contentWidth,0),Margin=new Padding(3,14,3,6),ForeColor=SystemColors.GrayText,UseMnemonic=false};
		// When KnobPitch is 0 a generic note is shown, otherwise the pitch and its unit.
		var applyNote=new Label{Name="calculatorApplyNote",Text=device.KnobPitch==0?text("calc.applyNote"):"Micromate · "+device.KnobPitch.ToString(System.Globalization.CultureInfo.CurrentCulture)+" "+text("device.pitch-unit"),AutoSize=true,MaximumSize=new Size(contentWidth,0),Margin=new Padding(3,4,3,6),ForeColor=SystemColors.GrayText,UseMnemonic=false};
		Message.MaximumSize=new Size(contentWidth,0);Message.MinimumSize=new Size(contentWidth,Font.Height*2+6);Message.Margin=new Padding(3,6,3,6);
		panel.Controls.Add(help);panel.Controls.Add(applyNote);panel.Controls.Add(Message);
		var buttons=new FlowLayoutPanel{Name="calculatorButtons",AutoSize=true,Dock=DockStyle.Fill,MaximumSize=new Size(contentWidth,0),FlowDirection=FlowDirection.LeftToRight,WrapContents=true,Margin=new Padding(0,5,0,0)};
		Calculate.Text=text("calc.calculate");Apply.Text=text("calc.apply");Reset.Text=text("calc.reset");
		var close=new Button{Name="closeCalculator",Text=text("calc.close"),DialogResult=DialogResult.Cancel};
		foreach(var button in new[]{Calculate,Apply,Reset,close}){button.AutoSize=true;button.Padding=new Padding(10,3,10,3);button.Margin=new Padding(3,3,6,3);buttons.Controls.Add(button);}
		// Enter runs Calculate, and Escape or close ends the dialog with Cancel.
		panel.Controls.Add(buttons);Controls.Add(panel);AcceptButton=Calculate;CancelButton=close;
		Calculate.Click+=(sender,e)=>CalculateCurrent();
		Apply.Click+=(sender,e)=>{
			// Apply first recalculates from the current controls, so the applied step always
			// matches what is shown. It stops if calculation failed or gave no device step.
			if(!CalculateCurrent())return;
			if(apply==null||!apply(result.StepMicrometers))ShowMessage("calc.cannotApply",true);else ShowMessage("calc.applied",false);
		};
		Reset.Click+=(sender,e)=>ResetInputs();
		// Every input edit clears the result, and TextChanged catches typing before the value is
		// committed.
		foreach(var box in new[]{Format,Method,Magnification,Aperture,Overlap})box.SelectedIndexChanged+=(sender,e)=>InputsChanged();
		foreach(var box in new[]{Sensor,Target,NA,Objective}){box.ValueChanged+=(sender,e)=>InputsChanged();box.TextChanged+=(sender,e)=>InputsChanged();}
		// The format table sets the sensor width, which raises ValueChanged and clears results
		// again. It is skipped during Populate so the saved SensorWidth is not overwritten.
		Format.SelectedIndexChanged+=(sender,e)=>{if(!updating&&Format.SelectedIndex>=0)Sensor.Value=StepCalculator.SensorWidths[Format.SelectedIndex];};
		// Runs after all handlers are attached, so its final InputsChanged call sets field
		// visibility and blank results.
		Populate();
	}

	private static ComboBox Choice(string name){return new ComboBox{Name=name,DropDownStyle=ComboBoxStyle.DropDownList,Width=210,DropDownWidth=280};}
	private static PreciseNumericUpDown Number(string name,decimal min,decimal max,int digits,decimal increment,bool directInputOnly=false){
		PreciseNumericUpDown control=directInputOnly?new DirectInputNumericUpDown():new PreciseNumericUpDown();
		control.Name=name;control.Minimum=min;control.Maximum=max;control.DecimalPlaces=digits;control.Increment=increment;control.Width=210;
		control.TextAlign=HorizontalAlignment.Left;return control;
	}
	private static Label Output(string name){return new Label{Name=name,Text="—",AutoSize=true,UseMnemonic=false,TextAlign=ContentAlignment.MiddleLeft};}
	private void AddRow(string key,Control value){
		// The post-increment gives the new row index. Adding one RowStyle per row lets ShowField
		// index RowStyles by row.
		int row=fields.RowCount++;fields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
		var label=new Label{Name="label_"+value.Name,Text=text(key),AutoSize=true,Anchor=AnchorStyles.Left,Margin=new Padding(3,6,18,6),UseMnemonic=false};
		value.Anchor=AnchorStyles.Left|AnchorStyles.Right;value.Margin=new Padding(3,4,3,4);
		fields.Controls.Add(label,0,row);fields.Controls.Add(value,1,row);
	}
	/// <summary>
	/// Up to five decimals with trailing zeros dropped, e.g. 2.50 becomes "2.5".
	/// </summary>
	private static string FormatNumber(decimal value){return value.ToString("0.#####",System.Globalization.CultureInfo.CurrentCulture);}
	/// <summary>
	/// Macro shows millimetres first, micro shows micrometres first, e.g. 1500 in macro gives "1.5
	/// mm  (1500 µm)".
	/// </summary>
	private string Distance(decimal micrometers){return mode==CalculatorMode.Macro?FormatNumber(micrometers/1000)+" mm  ("+FormatNumber(micrometers)+" µm)":FormatNumber(micrometers)+" µm  ("+FormatNumber(micrometers/1000)+" mm)";}
	private void Populate(){
		updating=true;
		// The finally block clears updating even if a Value or SelectedIndex assignment throws for
		// an out-of-range stored value.
		try{
			Sensor.Value=input.SensorWidth;Target.Value=input.TargetWidth;NA.Value=input.NumericalAperture;Objective.Value=input.ObjectiveMagnification;
			if(mode==CalculatorMode.Macro){Format.SelectedIndex=input.FormatIndex;Method.SelectedIndex=input.DirectMagnification?1:0;Magnification.SelectedIndex=input.MagnificationIndex;Aperture.SelectedIndex=input.ApertureIndex;}
			// Both modes share one Overlap combo, so the stored index comes from the field for the
			// current mode.
			Overlap.SelectedIndex=mode==CalculatorMode.Macro?input.OverlapIndex:input.MicroOverlapIndex;
		}finally{updating=false;}InputsChanged();
	}
	private void InputsChanged(){
		if(updating)return;
		bool direct=Method.SelectedIndex==1;
		Sensor.Enabled=Target.Enabled=!direct;Magnification.Enabled=direct;
		if(mode==CalculatorMode.Macro){
			// Layout is suspended so hiding three rows causes a single relayout.
			fields.SuspendLayout();try{ShowField(Sensor,!direct);ShowField(Target,!direct);ShowField(Magnification,direct);}finally{fields.ResumeLayout(true);}
		}
		result=null;Apply.Enabled=false;MagnificationResult.Text=DepthResult.Text=EffectiveResult.Text=StepResult.Text=ActualResult.Text="—";Message.Text="";
	}
	private void ShowField(Control control,bool visible){
		int row=fields.GetRow(control);
		// Hides the row's label in column 0 together with the control.
		control.Visible=fields.GetControlFromPosition(0,row).Visible=visible;
		// A hidden row becomes a zero-height absolute row. A visible row is AutoSize, where the
		// Height of 0 is ignored.
		fields.RowStyles[row].SizeType=visible?SizeType.AutoSize:SizeType.Absolute;
		fields.RowStyles[row].Height=0;
	}
	internal CalculatorInputs ReadInputs(){
		// Commits text typed into the up-down controls to their Value before it is read.
		ValidateChildren();
		// Starts from a clone of input so the other mode's fields keep their stored values.
		var value=input.Clone();
		if(mode==CalculatorMode.Macro){
			value.FormatIndex=Format.SelectedIndex;value.DirectMagnification=Method.SelectedIndex==1;
			value.SensorWidth=Sensor.Value;value.TargetWidth=Target.Value;
			value.MagnificationIndex=Magnification.SelectedIndex;value.ApertureIndex=Aperture.SelectedIndex;value.OverlapIndex=Overlap.SelectedIndex;
		}else{
			value.NumericalAperture=NA.Value;value.ObjectiveMagnification=Objective.Value;value.MicroOverlapIndex=Overlap.SelectedIndex;
		}
		return value;
	}
	internal bool CalculateCurrent(){
		try{
			var value=ReadInputs();result=StepCalculator.Calculate(mode,value);input=value;
			MagnificationResult.Text=FormatNumber(result.Magnification)+"×";DepthResult.Text=Distance(result.DepthOfFieldMicrometers);
			EffectiveResult.Text="f/"+FormatNumber(result.EffectiveAperture);StepResult.Text=Distance(result.StepMicrometers);
			// Null means the step cannot be produced for this device. Apply is enabled only when
			// there is a value and an apply callback.
			decimal? actual=StepCalculator.ActualStepMicrometers(result.StepMicrometers,device);
			ActualResult.Text=actual.HasValue?FormatNumber(actual.Value)+" µm":"—";Apply.Enabled=actual.HasValue&&apply!=null;
			if(!actual.HasValue)ShowMessage(device.KnobPitch==0?"calc.outOfRange":"device.step",true);else Message.Text="";
			// A failing save shows an error but keeps the shown results. The return value still
			// reflects only the device step.
			if(remember!=null){try{remember(value.Clone());}catch(Exception){ShowMessage("status.save-error",true);}}
			return actual.HasValue;
		}catch(ArgumentException){InputsChanged();ShowMessage("calc.invalid",true);return false;}
		catch(ArithmeticException){InputsChanged();ShowMessage("calc.invalid",true);return false;}
	}
	private void ResetInputs(){
		var defaults=new CalculatorInputs();
		// Resets only the current mode's fields to defaults or index 0. The other mode's stored
		// values stay as they were.
		if(mode==CalculatorMode.Macro){input.SensorWidth=defaults.SensorWidth;input.TargetWidth=defaults.TargetWidth;input.FormatIndex=input.MagnificationIndex=input.ApertureIndex=input.OverlapIndex=0;input.DirectMagnification=false;}
		else{input.NumericalAperture=defaults.NumericalAperture;input.ObjectiveMagnification=defaults.ObjectiveMagnification;input.MicroOverlapIndex=0;}
		Populate();
		// The reset inputs are saved straight away, without waiting for a calculation.
		if(remember!=null){try{remember(input.Clone());}catch(Exception){ShowMessage("status.save-error",true);}}
	}
	/// <summary>
	/// Errors are shown in red and success messages in dark green.
	/// </summary>
	private void ShowMessage(string key,bool error){Message.Text=text(key);Message.ForeColor=error?System.Drawing.Color.Firebrick:System.Drawing.Color.FromArgb(0,0x6e,0x5a);}
}

internal sealed class VirtualMouseTarget:IDisposable{
	internal IntPtr Window,Root;internal uint ProcessId,ContentProcessId;internal long ProcessStarted,ContentProcessStarted;internal Point Position;internal Size ClientSize,RootSize;
	internal uint Dpi;internal string Marker,Description,Diagnostic;
	internal AutomationElement Element;
	internal int[] RuntimeId;
	internal volatile bool Invalid;
	internal bool NativeButton;
	/// <summary>
	/// True for a native button or when an automation element is set.
	/// </summary>
	internal bool UsesAutomation{get{return NativeButton||Element!=null;}}
	/// <summary>
	/// Read atomically in Dispose through Interlocked.CompareExchange with 0 and 0.
	/// </summary>
	internal int Active;
	internal volatile bool Disposed;

	public void Dispose(){
		Disposed=Invalid=true;
		// When Active is nonzero, Dispose only sets the flags and leaves the marker in place.
		if(Interlocked.CompareExchange(ref Active,0,0)==0)VirtualMouse.RemoveMarker(this);
	}
}
}
