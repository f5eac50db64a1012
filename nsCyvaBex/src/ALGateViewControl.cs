/*
 * A WinForms user control that edits one ALGate: its start, length, threshold, color, channel,
 * peak mode and the flags for which values to collect. Assigning Gate fills every control from the
 * gate and then subscribes to its GateModified event. From then on, each control handler writes
 * its value into the gate, and each gate change refills the form. SuppressGateChangeEventCounter
 * is shared by all handlers and breaks this loop: a handler raises it while writing, so echoes
 * from the gate, or from checkboxes set in code, return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace nsCyvaBex {
public class ALGateViewControl : UserControl {
	/// <summary>
	/// UpdateThicknessControls must run after InitializeComponent because it moves and hides
	/// controls created there. With _showThickness still false, the thickness column starts hidden.
	/// </summary>
	public ALGateViewControl() {
		InitializeComponent();
		UpdateThicknessControls();}
	/// <summary>
	/// Disposes the designer container when called with disposing true, then lets the base class
	/// release the control itself.
	/// </summary>
	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if( components != null ) {
				components.Dispose();}}
		base.Dispose( disposing );}

	/// <summary>
	/// Text, positions and sizes come from the resource file through ApplyResources. The three
	/// numeric boxes show 3 decimals and step by 0.010 (decimal 10 with scale 3). Their range is
	/// -1,000,000 to 1,000,000, the minimum being the same magnitude with the sign bit set. Rising
	/// edge starts checked, and the channel list holds four resource strings.
	/// </summary>
	protected void InitializeComponent() {
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ALGateViewControl));
		this.grpGate = new System.Windows.Forms.GroupBox();
		this.label13 = new System.Windows.Forms.Label();
		this.chkWFs = new System.Windows.Forms.CheckBox();
		this.label12 = new System.Windows.Forms.Label();
		this.cbChannel = new System.Windows.Forms.ComboBox();
		this.grpCollectionSettings = new System.Windows.Forms.GroupBox();
		this.lblThk = new System.Windows.Forms.Label();
		this.chkFEThk = new System.Windows.Forms.CheckBox();
		this.chkREThk = new System.Windows.Forms.CheckBox();
		this.chkNegThk = new System.Windows.Forms.CheckBox();
		this.chkAbsThk = new System.Windows.Forms.CheckBox();
		this.chkPosThk = new System.Windows.Forms.CheckBox();
		this.chkFETOF = new System.Windows.Forms.CheckBox();
		this.chkRETOF = new System.Windows.Forms.CheckBox();
		this.chkNegTOF = new System.Windows.Forms.CheckBox();
		this.chkAbsTOF = new System.Windows.Forms.CheckBox();
		this.chkPosTOF = new System.Windows.Forms.CheckBox();
		this.chkNegPeak = new System.Windows.Forms.CheckBox();
		this.chkPosPeak = new System.Windows.Forms.CheckBox();
		this.chkAbsPeak = new System.Windows.Forms.CheckBox();
		this.label11 = new System.Windows.Forms.Label();
		this.label9 = new System.Windows.Forms.Label();
		this.label8 = new System.Windows.Forms.Label();
		this.label7 = new System.Windows.Forms.Label();
		this.label6 = new System.Windows.Forms.Label();
		this.label5 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.label10 = new System.Windows.Forms.Label();
		this.alGateColorPicker1 = new nsCyvaBex.ALGateColorPicker();
		this.gbGateMode = new System.Windows.Forms.GroupBox();
		this.rbData = new System.Windows.Forms.RadioButton();
		this.rbFallingEdge = new System.Windows.Forms.RadioButton();
		this.rbRisingEdge = new System.Windows.Forms.RadioButton();
		this.chkAbsoluteThreshold = new System.Windows.Forms.CheckBox();
		this.nudThreshold = new System.Windows.Forms.NumericUpDown();
		this.label3 = new System.Windows.Forms.Label();
		this.nudGateLength = new System.Windows.Forms.NumericUpDown();
		this.label2 = new System.Windows.Forms.Label();
		this.nudGateStart = new System.Windows.Forms.NumericUpDown();
		this.label1 = new System.Windows.Forms.Label();
		this.grpGate.SuspendLayout();
		this.grpCollectionSettings.SuspendLayout();
		this.gbGateMode.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.nudGateLength)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.nudGateStart)).BeginInit();
		this.SuspendLayout();
		// 
		// grpGate
		// 
		this.grpGate.Controls.Add(this.label13);
		this.grpGate.Controls.Add(this.chkWFs);
		this.grpGate.Controls.Add(this.label12);
		this.grpGate.Controls.Add(this.cbChannel);
		this.grpGate.Controls.Add(this.grpCollectionSettings);
		this.grpGate.Controls.Add(this.label10);
		this.grpGate.Controls.Add(this.alGateColorPicker1);
		this.grpGate.Controls.Add(this.gbGateMode);
		this.grpGate.Controls.Add(this.chkAbsoluteThreshold);
		this.grpGate.Controls.Add(this.nudThreshold);
		this.grpGate.Controls.Add(this.label3);
		this.grpGate.Controls.Add(this.nudGateLength);
		this.grpGate.Controls.Add(this.label2);
		this.grpGate.Controls.Add(this.nudGateStart);
		this.grpGate.Controls.Add(this.label1);
		resources.ApplyResources(this.grpGate, "grpGate");
		this.grpGate.Name = "grpGate";
		this.grpGate.TabStop = false;
		// 
		// label13
		// 
		resources.ApplyResources(this.label13, "label13");
		this.label13.Name = "label13";
		// 
		// chkWFs
		// 
		resources.ApplyResources(this.chkWFs, "chkWFs");
		this.chkWFs.Name = "chkWFs";
		this.chkWFs.UseVisualStyleBackColor = true;
		this.chkWFs.CheckedChanged += new System.EventHandler(this.chkWFs_CheckedChanged);
		// 
		// label12
		// 
		resources.ApplyResources(this.label12, "label12");
		this.label12.Name = "label12";
		// 
		// cbChannel
		// 
		this.cbChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cbChannel.FormattingEnabled = true;
		this.cbChannel.Items.AddRange(new object[] {
            resources.GetString("cbChannel.Items"),
            resources.GetString("cbChannel.Items1"),
            resources.GetString("cbChannel.Items2"),
            resources.GetString("cbChannel.Items3")});
		resources.ApplyResources(this.cbChannel, "cbChannel");
		this.cbChannel.Name = "cbChannel";
		this.cbChannel.SelectedIndexChanged += new System.EventHandler(this.cbChannel_SelectedIndexChanged);
		// 
		// grpCollectionSettings
		// 
		this.grpCollectionSettings.Controls.Add(this.lblThk);
		this.grpCollectionSettings.Controls.Add(this.chkFEThk);
		this.grpCollectionSettings.Controls.Add(this.chkREThk);
		this.grpCollectionSettings.Controls.Add(this.chkNegThk);
		this.grpCollectionSettings.Controls.Add(this.chkAbsThk);
		this.grpCollectionSettings.Controls.Add(this.chkPosThk);
		this.grpCollectionSettings.Controls.Add(this.chkFETOF);
		this.grpCollectionSettings.Controls.Add(this.chkRETOF);
		this.grpCollectionSettings.Controls.Add(this.chkNegTOF);
		this.grpCollectionSettings.Controls.Add(this.chkAbsTOF);
		this.grpCollectionSettings.Controls.Add(this.chkPosTOF);
		this.grpCollectionSettings.Controls.Add(this.chkNegPeak);
		this.grpCollectionSettings.Controls.Add(this.chkPosPeak);
		this.grpCollectionSettings.Controls.Add(this.chkAbsPeak);
		this.grpCollectionSettings.Controls.Add(this.label11);
		this.grpCollectionSettings.Controls.Add(this.label9);
		this.grpCollectionSettings.Controls.Add(this.label8);
		this.grpCollectionSettings.Controls.Add(this.label7);
		this.grpCollectionSettings.Controls.Add(this.label6);
		this.grpCollectionSettings.Controls.Add(this.label5);
		this.grpCollectionSettings.Controls.Add(this.label4);
		resources.ApplyResources(this.grpCollectionSettings, "grpCollectionSettings");
		this.grpCollectionSettings.Name = "grpCollectionSettings";
		this.grpCollectionSettings.TabStop = false;
		// 
		// lblThk
		// 
		resources.ApplyResources(this.lblThk, "lblThk");
		this.lblThk.Name = "lblThk";
		// 
		// chkFEThk
		// 
		resources.ApplyResources(this.chkFEThk, "chkFEThk");
		this.chkFEThk.Name = "chkFEThk";
		this.chkFEThk.CheckedChanged += new System.EventHandler(this.chkFEThk_CheckedChanged);
		// 
		// chkREThk
		// 
		resources.ApplyResources(this.chkREThk, "chkREThk");
		this.chkREThk.Name = "chkREThk";
		this.chkREThk.CheckedChanged += new System.EventHandler(this.chkREThk_CheckedChanged);
		// 
		// chkNegThk
		// 
		resources.ApplyResources(this.chkNegThk, "chkNegThk");
		this.chkNegThk.Name = "chkNegThk";
		this.chkNegThk.CheckedChanged += new System.EventHandler(this.chkNegThk_CheckedChanged);
		// 
		// chkAbsThk
		// 
		resources.ApplyResources(this.chkAbsThk, "chkAbsThk");
		this.chkAbsThk.Name = "chkAbsThk";
		this.chkAbsThk.CheckedChanged += new System.EventHandler(this.chkAbsThk_CheckedChanged);
		// 
		// chkPosThk
		// 
		resources.ApplyResources(this.chkPosThk, "chkPosThk");
		this.chkPosThk.Name = "chkPosThk";
		this.chkPosThk.CheckedChanged += new System.EventHandler(this.chkPosThk_CheckedChanged);
		// 
		// chkFETOF
		// 
		resources.ApplyResources(this.chkFETOF, "chkFETOF");
		this.chkFETOF.Name = "chkFETOF";
		this.chkFETOF.CheckedChanged += new System.EventHandler(this.chkFETOF_CheckedChanged);
		// 
		// chkRETOF
		// 
		resources.ApplyResources(this.chkRETOF, "chkRETOF");
		this.chkRETOF.Name = "chkRETOF";
		this.chkRETOF.CheckedChanged += new System.EventHandler(this.chkRETOF_CheckedChanged);
		// 
		// chkNegTOF
		// 
		resources.ApplyResources(this.chkNegTOF, "chkNegTOF");
		this.chkNegTOF.Name = "chkNegTOF";
		this.chkNegTOF.CheckedChanged += new System.EventHandler(this.chkNegTOF_CheckedChanged);
		// 
		// chkAbsTOF
		// 
		resources.ApplyResources(this.chkAbsTOF, "chkAbsTOF");
		this.chkAbsTOF.Name = "chkAbsTOF";
		this.chkAbsTOF.CheckedChanged += new System.EventHandler(this.chkAbsTOF_CheckedChanged);
		// 
		// chkPosTOF
		// 
		resources.ApplyResources(this.chkPosTOF, "chkPosTOF");
		this.chkPosTOF.Name = "chkPosTOF";
		this.chkPosTOF.CheckedChanged += new System.EventHandler(this.chkPosTOF_CheckedChanged);
		// 
		// chkNegPeak
		// 
		resources.ApplyResources(this.chkNegPeak, "chkNegPeak");
		this.chkNegPeak.Name = "chkNegPeak";
		this.chkNegPeak.CheckedChanged += new System.EventHandler(this.chkNegPeak_CheckedChanged);
		// 
		// chkPosPeak
		// 
		resources.ApplyResources(this.chkPosPeak, "chkPosPeak");
		this.chkPosPeak.Name = "chkPosPeak";
		this.chkPosPeak.CheckedChanged += new System.EventHandler(this.chkPosPeak_CheckedChanged);
		// 
		// chkAbsPeak
		// 
		resources.ApplyResources(this.chkAbsPeak, "chkAbsPeak");
		this.chkAbsPeak.Name = "chkAbsPeak";
		this.chkAbsPeak.CheckedChanged += new System.EventHandler(this.chkAbsPeak_CheckedChanged);
		// 
		// label11
		// 
		resources.ApplyResources(this.label11, "label11");
		this.label11.Name = "label11";
		// 
		// label9
		// 
		resources.ApplyResources(this.label9, "label9");
		this.label9.Name = "label9";
		// 
		// label8
		// 
		resources.ApplyResources(this.label8, "label8");
		this.label8.Name = "label8";
		// 
		// label7
		// 
		resources.ApplyResources(this.label7, "label7");
		this.label7.Name = "label7";
		// 
		// label6
		// 
		resources.ApplyResources(this.label6, "label6");
		this.label6.Name = "label6";
		// 
		// label5
		// 
		resources.ApplyResources(this.label5, "label5");
		this.label5.Name = "label5";
		// 
		// label4
		// 
		resources.ApplyResources(this.label4, "label4");
		this.label4.Name = "label4";
		// 
		// label10
		// 
		resources.ApplyResources(this.label10, "label10");
		this.label10.Name = "label10";
		// 
		// alGateColorPicker1
		// 
		this.alGateColorPicker1.Color = System.Drawing.Color.White;
		resources.ApplyResources(this.alGateColorPicker1, "alGateColorPicker1");
		this.alGateColorPicker1.Name = "alGateColorPicker1";
		this.alGateColorPicker1.ColorChanged += new System.EventHandler(this.alColorPicker1_ColorChanged);
		// 
		// gbGateMode
		// 
		this.gbGateMode.Controls.Add(this.rbData);
		this.gbGateMode.Controls.Add(this.rbFallingEdge);
		this.gbGateMode.Controls.Add(this.rbRisingEdge);
		resources.ApplyResources(this.gbGateMode, "gbGateMode");
		this.gbGateMode.Name = "gbGateMode";
		this.gbGateMode.TabStop = false;
		// 
		// rbData
		// 
		resources.ApplyResources(this.rbData, "rbData");
		this.rbData.Name = "rbData";
		this.rbData.CheckedChanged += new System.EventHandler(this.GateModeRadioButton_CheckedChanged);
		// 
		// rbFallingEdge
		// 
		resources.ApplyResources(this.rbFallingEdge, "rbFallingEdge");
		this.rbFallingEdge.Name = "rbFallingEdge";
		this.rbFallingEdge.CheckedChanged += new System.EventHandler(this.GateModeRadioButton_CheckedChanged);
		// 
		// rbRisingEdge
		// 
		this.rbRisingEdge.Checked = true;
		resources.ApplyResources(this.rbRisingEdge, "rbRisingEdge");
		this.rbRisingEdge.Name = "rbRisingEdge";
		this.rbRisingEdge.TabStop = true;
		this.rbRisingEdge.CheckedChanged += new System.EventHandler(this.GateModeRadioButton_CheckedChanged);
		// 
		// chkAbsoluteThreshold
		// 
		resources.ApplyResources(this.chkAbsoluteThreshold, "chkAbsoluteThreshold");
		this.chkAbsoluteThreshold.Name = "chkAbsoluteThreshold";
		this.chkAbsoluteThreshold.CheckedChanged += new System.EventHandler(this.chkAbsolute_CheckedChanged);
		// 
		// nudThreshold
		// 
		this.nudThreshold.DecimalPlaces = 3;
		this.nudThreshold.Increment = new decimal(new int[] {
            10,
            0,
            0,
            196608});
		resources.ApplyResources(this.nudThreshold, "nudThreshold");
		this.nudThreshold.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
		this.nudThreshold.Minimum = new decimal(new int[] {
            1000000,
            0,
            0,
            -2147483648});
		this.nudThreshold.Name = "nudThreshold";
		this.nudThreshold.ValueChanged += new System.EventHandler(this.nudThreshold_ValueChanged);
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// nudGateLength
		// 
		this.nudGateLength.DecimalPlaces = 3;
		this.nudGateLength.Increment = new decimal(new int[] {
            10,
            0,
            0,
            196608});
		resources.ApplyResources(this.nudGateLength, "nudGateLength");
		this.nudGateLength.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
		this.nudGateLength.Minimum = new decimal(new int[] {
            1000000,
            0,
            0,
            -2147483648});
		this.nudGateLength.Name = "nudGateLength";
		this.nudGateLength.ValueChanged += new System.EventHandler(this.nudGateLength_ValueChanged);
		// 
		// label2
		// 
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		// 
		// nudGateStart
		// 
		this.nudGateStart.DecimalPlaces = 3;
		this.nudGateStart.Increment = new decimal(new int[] {
            10,
            0,
            0,
            196608});
		resources.ApplyResources(this.nudGateStart, "nudGateStart");
		this.nudGateStart.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
		this.nudGateStart.Minimum = new decimal(new int[] {
            1000000,
            0,
            0,
            -2147483648});
		this.nudGateStart.Name = "nudGateStart";
		this.nudGateStart.ValueChanged += new System.EventHandler(this.nudGateStart_ValueChanged);
		// 
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// ALGateViewControl
		// 
		this.Controls.Add(this.grpGate);
		this.Name = "ALGateViewControl";
		resources.ApplyResources(this, "$this");
		this.grpGate.ResumeLayout(false);
		this.grpGate.PerformLayout();
		this.grpCollectionSettings.ResumeLayout(false);
		this.gbGateMode.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.nudGateLength)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.nudGateStart)).EndInit();
		this.ResumeLayout(false);

	}
	protected GroupBox grpGate;
	protected Label label10;
	protected ALGateColorPicker alGateColorPicker1;
	protected GroupBox gbGateMode;
	protected RadioButton rbData;
	protected RadioButton rbFallingEdge;
	protected RadioButton rbRisingEdge;
	protected Label label3;
	protected NumericUpDown nudGateLength;
	protected Label label2;
	protected NumericUpDown nudGateStart;
	protected Label label1;
	protected NumericUpDown nudThreshold;
	protected CheckBox chkAbsoluteThreshold;
	protected Label label4;
	protected Label label5;
	protected Label label6;
	protected Label label7;
	protected Label label8;
	protected Label label9;
	protected Label label11;
	protected CheckBox chkAbsPeak;
	protected CheckBox chkPosPeak;
	protected CheckBox chkNegPeak;
	protected CheckBox chkPosTOF;
	protected CheckBox chkAbsTOF;
	protected CheckBox chkNegTOF;
	protected CheckBox chkRETOF;
	protected CheckBox chkFETOF;
	protected GroupBox grpCollectionSettings;
	protected Label label12;
	protected ComboBox cbChannel;
	protected Label label13;
	private CheckBox chkWFs;
	protected Label lblThk;
	protected CheckBox chkFEThk;
	protected CheckBox chkREThk;
	protected CheckBox chkNegThk;
	protected CheckBox chkAbsThk;
	protected CheckBox chkPosThk;
	/// <summary>
	/// Backing field for ShowThickness; it only takes effect through UpdateThicknessControls.
	/// </summary>
	private bool _showThickness;
	protected System.ComponentModel.Container components;
	/// <summary>
	/// Greater than zero while this control is writing to the gate or refilling itself; every
	/// handler returns at once in that state.
	/// </summary>
	protected int SuppressGateChangeEventCounter;
	/// <summary>
	/// The gate being edited, or null, in which case the handlers and fill methods do nothing to
	/// any gate.
	/// </summary>
	protected ALGate MyGate;
	/// <summary>
	/// Kept so that the handler removed from the gate is the same delegate instance that was added.
	/// </summary>
	protected delegateGateModified MyGateModifiedDelegate;


	/// <summary>
	/// Start and length are shown in microseconds, so a start of 0.000025 s appears as 25.000.
	/// NumericUpDown throws if a value lies outside ±1,000,000, and the combo box throws for a
	/// channel outside its four entries. Called from the Gate setter with the counter at zero,
	/// changed controls fire their handlers and write their values back, before the gate is
	/// subscribed to.
	/// </summary>
	protected void FillForm() {
		if( MyGate == null ) {
			return;}
		nudGateStart.Value = MyGate.StartInSeconds * 1000000M;
		nudGateLength.Value = MyGate.LengthInSeconds * 1000000M;
		nudThreshold.Value = MyGate.ThresholdVoltage;
		alGateColorPicker1.Color = MyGate.GateColor;
		chkAbsoluteThreshold.Checked = MyGate.AbsoluteThreshold;
		cbChannel.SelectedIndex = MyGate.Channel;
		FillGateMode();
		FillCollectionSettings();}

	/// <summary>
	/// Setting this re-lays out the collection group immediately.
	/// </summary>
	public bool ShowThickness {
		get {
			return _showThickness;}
		set {
			_showThickness = value;
			UpdateThicknessControls();}}

	/// <summary>
	/// Showing thickness adds a column, so the peak and TOF columns and their headings shift left
	/// to make room. For example, the TOF boxes move from 76 to 60 and the peak boxes from 45 to
	/// 35.
	/// </summary>
	private void UpdateThicknessControls() {
		if( _showThickness ) {
			chkAbsThk.Visible = true;
			chkPosThk.Visible = true;
			chkNegThk.Visible = true;
			chkREThk.Visible = true;
			chkFEThk.Visible = true;
			lblThk.Visible = true;
			label4.Left = 25;
			label5.Left = 54;
			chkAbsPeak.Left = 35;
			chkPosPeak.Left = 35;
			chkNegPeak.Left = 35;
			chkAbsTOF.Left = 60;
			chkPosTOF.Left = 60;
			chkNegTOF.Left = 60;
			chkRETOF.Left = 60;
			chkFETOF.Left = 60;
		} else {
			chkAbsThk.Visible = false;
			chkPosThk.Visible = false;
			chkNegThk.Visible = false;
			chkREThk.Visible = false;
			chkFEThk.Visible = false;
			lblThk.Visible = false;
			label4.Left = 35;
			label5.Left = 70;
			chkAbsPeak.Left = 45;
			chkPosPeak.Left = 45;
			chkNegPeak.Left = 45;
			chkAbsTOF.Left = 76;
			chkPosTOF.Left = 76;
			chkNegTOF.Left = 76;
			chkRETOF.Left = 76;
			chkFETOF.Left = 76;}}

	/// <summary>
	/// A PeakMode other than these three leaves the radio buttons unchanged. Checking a button here
	/// fires GateModeRadioButton_CheckedChanged, which refreshes the collection settings.
	/// </summary>
	protected void FillGateMode() {
		if( MyGate == null ) {
			return;}
		if( MyGate.PeakMode == ALPeakMode.RisingEdgeCrossing ) {
			rbRisingEdge.Checked = true;
		} else if( MyGate.PeakMode == ALPeakMode.FallingEdgeCrossing ) {
			rbFallingEdge.Checked = true;
		} else if( MyGate.PeakMode == ALPeakMode.Data ) {
			rbData.Checked = true;}}

	/// <summary>
	/// Collection options are enabled only in Data mode, and waveform collection only for a gate
	/// named exactly "Absolute". The counter is raised before the checkboxes are set. Without it,
	/// unchecking chkAbsTOF would run its handler and clear CollectThicknessAbsoluteTOF in the gate
	/// before that flag is read a few lines later. Each thickness box is enabled only when its
	/// paired TOF flag is set.
	/// </summary>
	protected void FillCollectionSettings() {
		if( MyGate == null ) {
			return;}
		if( MyGate.PeakMode == ALPeakMode.Data ) {
			grpCollectionSettings.Enabled = true;
		} else {
			grpCollectionSettings.Enabled = false;}
		if( MyGate.GateName.Equals("Absolute") ) {
			chkWFs.Enabled = true;
			label13.Enabled = true;
		} else {
			chkWFs.Enabled = false;
			label13.Enabled = false;}
		SuppressGateChangeEventCounter++;
		chkAbsPeak.Checked = MyGate.CollectionSettings.CollectAbsolutePeak;
		chkPosPeak.Checked = MyGate.CollectionSettings.CollectPositivePeak;
		chkNegPeak.Checked = MyGate.CollectionSettings.CollectNegativePeak;
		chkAbsTOF.Checked = MyGate.CollectionSettings.CollectAbsoluteTOF;
		chkAbsThk.Enabled = MyGate.CollectionSettings.CollectAbsoluteTOF;
		chkPosTOF.Checked = MyGate.CollectionSettings.CollectPositiveTOF;
		chkPosThk.Enabled = MyGate.CollectionSettings.CollectPositiveTOF;
		chkNegTOF.Checked = MyGate.CollectionSettings.CollectNegativeTOF;
		chkNegThk.Enabled = MyGate.CollectionSettings.CollectNegativeTOF;
		chkRETOF.Checked = MyGate.CollectionSettings.CollectTOFRisingEdge;
		chkREThk.Enabled = MyGate.CollectionSettings.CollectTOFRisingEdge;
		chkFETOF.Checked = MyGate.CollectionSettings.CollectTOFFallingEdge;
		chkFEThk.Enabled = MyGate.CollectionSettings.CollectTOFFallingEdge;
		chkWFs.Checked = MyGate.CollectionSettings.CollectWF;
		chkAbsThk.Checked = MyGate.CollectionSettings.CollectThicknessAbsoluteTOF;
		chkPosThk.Checked = MyGate.CollectionSettings.CollectThicknessPositiveTOF;
		chkNegThk.Checked = MyGate.CollectionSettings.CollectThicknessNegativeTOF;
		chkREThk.Checked = MyGate.CollectionSettings.CollectThicknessTOFRisingEdge;
		chkFEThk.Checked = MyGate.CollectionSettings.CollectThicknessTOFFallingEdge;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Unsubscribes from the old gate before replacing it. Assigning null leaves the form showing
	/// the previous gate's values and title.
	/// </summary>
	public ALGate Gate {
		get {
			return MyGate;}
		set {
			DetachGateChangedHandler();
			MyGateModifiedDelegate = null;
			MyGate = value;
			if( MyGate != null ) {
				this.grpGate.Text = MyGate.GateName;
				FillForm();
				AttachGateModifiedHandler();}}}

	/// <summary>
	/// Creates the delegate only once per subscription, so that Detach can remove that exact
	/// instance.
	/// </summary>
	protected void AttachGateModifiedHandler() {
		if( MyGate != null ) {
			if( MyGateModifiedDelegate == null ) {
				MyGateModifiedDelegate = new delegateGateModified(MyGate_GateModified);}
			MyGate.GateModified += MyGateModifiedDelegate;}}

	/// <summary>
	/// Clearing the delegate afterwards lets the next Attach create a fresh one.
	/// </summary>
	protected void DetachGateChangedHandler() {
		if( (MyGateModifiedDelegate != null) && (MyGate != null) ) {
			MyGate.GateModified -= MyGateModifiedDelegate;
			MyGateModifiedDelegate = null;}}

	/// <summary>
	/// Skipped when the change came from one of this control's own handlers, since the form already
	/// shows the new value.
	/// </summary>
	protected void MyGate_GateModified() {
		if( SuppressGateChangeEventCounter > 0 ) {
			return;}
		SuppressGateChangeEventCounter++;
		FillForm();
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// The gate's resulting GateModified event is ignored because the counter is raised.
	/// </summary>
	protected void alColorPicker1_ColorChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 ) {
			return;}
		SuppressGateChangeEventCounter++;
		if( MyGate != null )
			MyGate.GateColor = alGateColorPicker1.Color;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into the gate's AbsoluteThreshold flag.
	/// </summary>
	protected void chkAbsolute_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 ) {
			return;}
		SuppressGateChangeEventCounter++;
		if( MyGate != null ) {
			MyGate.AbsoluteThreshold = chkAbsoluteThreshold.Checked;}
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Shared by all three radio buttons. It reads their states in order rather than using sender,
	/// so whichever button raised the event, the gate receives the mode of the button that is
	/// checked. The collection group's enabled state is then refreshed.
	/// </summary>
	protected void GateModeRadioButton_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 ) {
			return;}
		SuppressGateChangeEventCounter++;
		if( MyGate != null ) {
			if( rbRisingEdge.Checked ) {
				MyGate.PeakMode = ALPeakMode.RisingEdgeCrossing;
			} else if( rbFallingEdge.Checked ) {
				MyGate.PeakMode = ALPeakMode.FallingEdgeCrossing;
			} else if( rbData.Checked ) {
				MyGate.PeakMode = ALPeakMode.Data;}}
		FillCollectionSettings();
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Converts microseconds back to seconds, so 25.000 becomes 0.000025.
	/// </summary>
	protected void nudGateStart_ValueChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.StartInSeconds = nudGateStart.Value / 1000000M;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Converts microseconds to seconds in the same way as the start value.
	/// </summary>
	protected void nudGateLength_ValueChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.LengthInSeconds = nudGateLength.Value / 1000000M;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// The threshold is stored as entered, without any unit scaling.
	/// </summary>
	protected void nudThreshold_ValueChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.ThresholdVoltage = nudThreshold.Value;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into CollectAbsolutePeak.
	/// </summary>
	protected void chkAbsPeak_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectAbsolutePeak = chkAbsPeak.Checked;
		SuppressGateChangeEventCounter--;}

	protected void chkPosPeak_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectPositivePeak = chkPosPeak.Checked;
		SuppressGateChangeEventCounter--;}

	protected void chkNegPeak_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectNegativePeak = chkNegPeak.Checked;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Clearing a TOF flag also clears its thickness flag, both in the gate and on screen, and
	/// disables that box. The raised counter stops chkAbsThk's own handler from writing a second
	/// time.
	/// </summary>
	protected void chkAbsTOF_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectAbsoluteTOF = chkAbsTOF.Checked;
		if(!chkAbsTOF.Checked) {
			MyGate.CollectionSettings.CollectThicknessAbsoluteTOF = false;
			chkAbsThk.Checked = false;
			chkAbsThk.Enabled = false;
		} else {
			chkAbsThk.Enabled = true;}
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Same TOF-and-thickness pairing as chkAbsTOF, applied to the positive TOF flags.
	/// </summary>
	protected void chkPosTOF_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectPositiveTOF = chkPosTOF.Checked;
		if(!chkPosTOF.Checked) {
			MyGate.CollectionSettings.CollectThicknessPositiveTOF = false;
			chkPosThk.Checked = false;
			chkPosThk.Enabled = false;
		} else {
			chkPosThk.Enabled = true;}
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Same pairing, applied to the negative TOF flags.
	/// </summary>
	protected void chkNegTOF_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectNegativeTOF = chkNegTOF.Checked;
		if(!chkNegTOF.Checked) {
			MyGate.CollectionSettings.CollectThicknessNegativeTOF = false;
			chkNegThk.Checked = false;
			chkNegThk.Enabled = false;
		} else {
			chkNegThk.Enabled = true;}
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Same pairing, applied to the rising-edge TOF flags.
	/// </summary>
	protected void chkRETOF_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectTOFRisingEdge = chkRETOF.Checked;
		if(!chkRETOF.Checked) {
			MyGate.CollectionSettings.CollectThicknessTOFRisingEdge = false;
			chkREThk.Checked = false;
			chkREThk.Enabled = false;
		} else {
			chkREThk.Enabled = true;}
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Same pairing, applied to the falling-edge TOF flags.
	/// </summary>
	protected void chkFETOF_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectTOFFallingEdge = chkFETOF.Checked;
		if(!chkFETOF.Checked) {
			MyGate.CollectionSettings.CollectThicknessTOFFallingEdge = false;
			chkFEThk.Checked = false;
			chkFEThk.Enabled = false;
		} else {
			chkFEThk.Enabled = true;}
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// The list index is stored directly as the channel number, 0 to 3.
	/// </summary>
	protected void cbChannel_SelectedIndexChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.Channel = cbChannel.SelectedIndex;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into CollectWF; the box is enabled only for the "Absolute" gate.
	/// </summary>
	private void chkWFs_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectWF = chkWFs.Checked;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// The user can reach this only while the absolute TOF box is checked, because the box is
	/// disabled otherwise.
	/// </summary>
	private void chkAbsThk_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectThicknessAbsoluteTOF = chkAbsThk.Checked;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into CollectThicknessPositiveTOF.
	/// </summary>
	private void chkPosThk_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectThicknessPositiveTOF = chkPosThk.Checked;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into CollectThicknessNegativeTOF.
	/// </summary>
	private void chkNegThk_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectThicknessNegativeTOF = chkNegThk.Checked;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into CollectThicknessTOFRisingEdge.
	/// </summary>
	private void chkREThk_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectThicknessTOFRisingEdge = chkREThk.Checked;
		SuppressGateChangeEventCounter--;}

	/// <summary>
	/// Copies the checkbox state into CollectThicknessTOFFallingEdge.
	/// </summary>
	private void chkFEThk_CheckedChanged(object sender, EventArgs e) {
		if( SuppressGateChangeEventCounter > 0 || MyGate == null ) {
			return;}
		SuppressGateChangeEventCounter++;
		MyGate.CollectionSettings.CollectThicknessTOFFallingEdge = chkFEThk.Checked;
		SuppressGateChangeEventCounter--;}}}
