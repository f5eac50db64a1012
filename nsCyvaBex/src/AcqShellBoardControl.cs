/*
 * Runs a software-generated board from a WinForms panel. The acquisition parameters live in ap,
 * which the parameter controls keep current. The generated-waveform settings live in wfParams,
 * which the waveform controls keep current. For each capture, BuildParams copies both and adds the
 * gate tree; the board collects under a lock; ShowResult draws each channel, and SetGateResults
 * writes the gate measurements back into the gate tree. Init or the Board setter must run first,
 * because they create ap and start the encoder status thread. Free running repeats
 * CollectAndDisplay on a background thread while CollectFreeRunning stays set, and ToXML and
 * FromXML save and restore the panel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using nsNorriRix.nsAPI;
using System.Threading;
using System.Collections.Generic;
using System.Xml;

namespace nsCyvaBex
{
	/// <summary>
	/// Panel for the software board (ALShell): its scope with gates, its acquisition parameters
	/// (sample rate, input range, averaging) and the settings of the waveform it generates. The
	/// panel is its own IAcqControl.
	/// </summary>
	public class AcqShellBoardControl : System.Windows.Forms.UserControl, IFormInterface, IBoardControl, IEncoder, IXML, IAcqControl
	{
		/// <summary>
		/// Each tick sets OkToUpdateWaveform, which is the only check DisplayWaveform makes before
		/// drawing.
		/// </summary>
		private System.Windows.Forms.Timer WaveformUpdateTimer;
		private System.Windows.Forms.GroupBox grpParams;
		private System.Windows.Forms.Label lblSampRate;
		private System.Windows.Forms.ComboBox cbSampRate;
		private System.Windows.Forms.Label lblInputRange;
		private System.Windows.Forms.ComboBox cbInputRange;
		private System.Windows.Forms.Label lblAverages;
		private System.Windows.Forms.NumericUpDown nAvgCount;
		private System.Windows.Forms.CheckBox chkAligned;
		private System.Windows.Forms.GroupBox grpWaveform;
		private System.Windows.Forms.Label lblWFType;
		private System.Windows.Forms.ComboBox cbWFType;
		private System.Windows.Forms.Label lblFrequency;
		private System.Windows.Forms.NumericUpDown nFrequency;
		private System.Windows.Forms.Label lblAmplitude;
		private System.Windows.Forms.NumericUpDown nAmplitude;
		private System.Windows.Forms.Label lblBurst;
		private System.Windows.Forms.NumericUpDown nBurst;
		private System.Windows.Forms.Label lblNoise;
		private System.Windows.Forms.NumericUpDown nNoise;
		private System.Windows.Forms.Panel pnlMiscControls;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbEncoderPosition;
		private System.Windows.Forms.CheckBox cbEnable;
		private System.Windows.Forms.Button bOpenFFT;
		private System.Windows.Forms.Button bOpenResults;
		private System.Windows.Forms.Label lDisChan;
		private System.Windows.Forms.ComboBox cbChannel;
		/// <summary>
		/// Owns the timer and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Raised by SetEnable on every call, including the second call that the cbEnable echo
		/// produces.
		/// </summary>
		public event MethodInvoker eventBoardEnabledChanged;
		public event delegateOpenFFT eventOpenFFT;
		public event delegateOpenResult eventOpenResults;
		/// <summary>
		/// Raised from CollectAndDisplay for each result, so while free running the listeners run
		/// on the free-running thread.
		/// </summary>
		public event delegateFreeRunResult eventFreeRunResult;
		public event delegateFreeRunError eventFreeRunError;

		/// <summary>
		/// Lets UpdateEncPos re-invoke itself on the UI thread.
		/// </summary>
		private delegate void delegateStringParam(string s);

		private bool OkToUpdateWaveform = true;

		public string myName;
		public ALGateScopeControl gateControl;

		/// <summary>
		/// Null until Init or the Board setter runs, and most members use it without a check.
		/// </summary>
		private ALShell board;
		/// <summary>
		/// Working parameter set written by the control handlers; captures use clones of it, so
		/// gates added for a capture never land here.
		/// </summary>
		private AcqParams_ALShell ap;
		private WFParams_ALShell wfParams = new WFParams_ALShell();
		/// <summary>
		/// Request flag read by the free-running loop; while set, BuildParams also places ABS at
		/// the visible scope window.
		/// </summary>
		private bool CollectFreeRunning = false;
		/// <summary>
		/// True only while FreeRunningCollect is running, which can outlast CollectFreeRunning by
		/// one capture and sleep.
		/// </summary>
		private bool CollectingFreeRunning = false;
		/// <summary>
		/// Set during a capture so that an overlapping CollectAndDisplay returns at once.
		/// </summary>
		private bool Collecting = false;
		/// <summary>
		/// Keeps CollectStatus polling; Dispose clears it.
		/// </summary>
		private bool collectStatus = true;
		private Thread FreeRunningThread;
		private Thread StatusThread;

		/// <summary>
		/// Pause in milliseconds between free-running captures, read on every pass.
		/// </summary>
		private int freeRunSleep = 50;
		private bool freeRunSoftwareTrigger = false;
		private bool _hideControls = false;
		private bool boardEnabled = true;

		/// <summary>
		/// Input ranges in mV, in the order of the cbInputRange items.
		/// </summary>
		private static readonly int[] InputRanges_mV = { 2000, 1000, 500, 250, 100 };

		public AcqShellBoardControl()
		{
			// Must come first, because gateControl and its gate tree are created here.
			InitializeComponent();

			// Default tree, as on the hardware panels: FSF follows Absolute with a rising-edge
			// crossing, and Data1 and Data2 follow FSF. Times are in seconds.
			ALGate g = gateControl.scope.GateTree.GetGate("Absolute");
			// The Absolute gate starts at 1 µs and is 10 µs long.
			g.AbsoluteStartInSeconds = 0.000001M;
			g.LengthInSeconds = 0.000010M;
			g.GateColor = Color.Maroon;

			ALGateSettings set = new ALGateSettings(0.000001M, 0.000001M, 0.15M,
				false, ALPeakMode.RisingEdgeCrossing, 0);
			gateControl.GateTree.AddGate(set, "FSF", "Absolute", Color.Yellow);

			set = new ALGateSettings(0.000016M, 0.000009M, 0.10M,
				false, ALPeakMode.Data, 0);
			gateControl.GateTree.AddGate(set, "Data1", "FSF", Color.Tomato);

			set = new ALGateSettings(0.000006M, 0.000009M, 0.10M,
				false, ALPeakMode.Data, 0);
			gateControl.GateTree.AddGate(set, "Data2", "FSF", Color.Blue);

			// ap is still null at this point, so only wfParams and the waveform controls are
			// touched.
			FillWaveformControls();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Clearing the flags first lets both loops exit at their next check.
			collectStatus = false;
			CollectFreeRunning = false;
			if( disposing )
			{
				if(StatusThread != null)
				{
					// Abort wakes the status thread from its sleep, and CollectStatus swallows the
					// abort; an exception from Abort itself is ignored.
					try { StatusThread.Abort(); } catch { }
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// The item order of cbInputRange must match InputRanges_mV, and the order of cbWFType must
		/// match WFParams_ALShell.WFType, because the handlers index by position.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.WaveformUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.gateControl = new nsCyvaBex.ALGateScopeControl();
			ALGateTree aLGateTree1 = new ALGateTree();
			this.grpParams = new System.Windows.Forms.GroupBox();
			this.lblSampRate = new System.Windows.Forms.Label();
			this.cbSampRate = new System.Windows.Forms.ComboBox();
			this.lblInputRange = new System.Windows.Forms.Label();
			this.cbInputRange = new System.Windows.Forms.ComboBox();
			this.lblAverages = new System.Windows.Forms.Label();
			this.nAvgCount = new System.Windows.Forms.NumericUpDown();
			this.chkAligned = new System.Windows.Forms.CheckBox();
			this.grpWaveform = new System.Windows.Forms.GroupBox();
			this.lblWFType = new System.Windows.Forms.Label();
			this.cbWFType = new System.Windows.Forms.ComboBox();
			this.lblFrequency = new System.Windows.Forms.Label();
			this.nFrequency = new System.Windows.Forms.NumericUpDown();
			this.lblAmplitude = new System.Windows.Forms.Label();
			this.nAmplitude = new System.Windows.Forms.NumericUpDown();
			this.lblBurst = new System.Windows.Forms.Label();
			this.nBurst = new System.Windows.Forms.NumericUpDown();
			this.lblNoise = new System.Windows.Forms.Label();
			this.nNoise = new System.Windows.Forms.NumericUpDown();
			this.pnlMiscControls = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.tbEncoderPosition = new System.Windows.Forms.TextBox();
			this.cbEnable = new System.Windows.Forms.CheckBox();
			this.bOpenFFT = new System.Windows.Forms.Button();
			this.bOpenResults = new System.Windows.Forms.Button();
			this.lDisChan = new System.Windows.Forms.Label();
			this.cbChannel = new System.Windows.Forms.ComboBox();
			this.grpParams.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).BeginInit();
			this.grpWaveform.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nFrequency)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nAmplitude)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nBurst)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nNoise)).BeginInit();
			this.pnlMiscControls.SuspendLayout();
			this.SuspendLayout();
			// 
			// WaveformUpdateTimer
			// 
			this.WaveformUpdateTimer.Enabled = true;
			this.WaveformUpdateTimer.Tick += new System.EventHandler(this.WaveformUpdateTimer_Tick);
			// 
			// gateControl
			// 
			this.gateControl.ConfigNodeName = "ALGateScopeControl";
			this.gateControl.DisplayMode = nsCyvaBex.eDisplayMode.Single;
			this.gateControl.FFTScope = null;
			aLGateTree1.ConfigNodeName = "ALGateTree";
			aLGateTree1.GatesLocked = false;
			this.gateControl.GateTree = aLGateTree1;
			this.gateControl.HideGateControls = true;
			this.gateControl.Location = new System.Drawing.Point(12, 12);
			this.gateControl.LockingPersist = false;
			this.gateControl.Name = "gateControl";
			this.gateControl.Persist = false;
			this.gateControl.ShowThicknessControls = false;
			this.gateControl.Size = new System.Drawing.Size(736, 526);
			this.gateControl.UsePopupMenu = true;
			// 
			// grpParams
			// 
			this.grpParams.Controls.Add(this.lblSampRate);
			this.grpParams.Controls.Add(this.cbSampRate);
			this.grpParams.Controls.Add(this.lblInputRange);
			this.grpParams.Controls.Add(this.cbInputRange);
			this.grpParams.Controls.Add(this.lblAverages);
			this.grpParams.Controls.Add(this.nAvgCount);
			this.grpParams.Controls.Add(this.chkAligned);
			this.grpParams.Location = new System.Drawing.Point(12, 550);
			this.grpParams.Name = "grpParams";
			this.grpParams.Size = new System.Drawing.Size(250, 158);
			this.grpParams.TabStop = false;
			this.grpParams.Text = "ALShell";
			// 
			// lblSampRate
			// 
			this.lblSampRate.Location = new System.Drawing.Point(8, 22);
			this.lblSampRate.Name = "lblSampRate";
			this.lblSampRate.Size = new System.Drawing.Size(110, 16);
			this.lblSampRate.Text = "Sample Rate (MHz)";
			// 
			// cbSampRate
			// 
			this.cbSampRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSampRate.Location = new System.Drawing.Point(120, 20);
			this.cbSampRate.Name = "cbSampRate";
			this.cbSampRate.Size = new System.Drawing.Size(120, 21);
			this.cbSampRate.SelectedIndexChanged += new System.EventHandler(this.cbSampRate_SelectedIndexChanged);
			// 
			// lblInputRange
			// 
			this.lblInputRange.Location = new System.Drawing.Point(8, 50);
			this.lblInputRange.Name = "lblInputRange";
			this.lblInputRange.Size = new System.Drawing.Size(110, 16);
			this.lblInputRange.Text = "Input Range";
			// 
			// cbInputRange
			// 
			this.cbInputRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbInputRange.Items.AddRange(new object[] {
			"2 V",
			"1 V",
			"500 mV",
			"250 mV",
			"100 mV"});
			this.cbInputRange.Location = new System.Drawing.Point(120, 48);
			this.cbInputRange.Name = "cbInputRange";
			this.cbInputRange.Size = new System.Drawing.Size(120, 21);
			this.cbInputRange.SelectedIndexChanged += new System.EventHandler(this.cbInputRange_SelectedIndexChanged);
			// 
			// lblAverages
			// 
			this.lblAverages.Location = new System.Drawing.Point(8, 78);
			this.lblAverages.Name = "lblAverages";
			this.lblAverages.Size = new System.Drawing.Size(110, 16);
			this.lblAverages.Text = "Averages";
			// 
			// nAvgCount
			// 
			this.nAvgCount.Location = new System.Drawing.Point(120, 76);
			this.nAvgCount.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
			this.nAvgCount.Name = "nAvgCount";
			this.nAvgCount.Size = new System.Drawing.Size(70, 20);
			this.nAvgCount.ValueChanged += new System.EventHandler(this.nAvgCount_ValueChanged);
			// 
			// chkAligned
			// 
			this.chkAligned.Location = new System.Drawing.Point(8, 104);
			this.chkAligned.Name = "chkAligned";
			this.chkAligned.Size = new System.Drawing.Size(150, 18);
			this.chkAligned.Text = "Aligned Averaging";
			this.chkAligned.CheckedChanged += new System.EventHandler(this.chkAligned_CheckedChanged);
			// 
			// grpWaveform
			// 
			this.grpWaveform.Controls.Add(this.lblWFType);
			this.grpWaveform.Controls.Add(this.cbWFType);
			this.grpWaveform.Controls.Add(this.lblFrequency);
			this.grpWaveform.Controls.Add(this.nFrequency);
			this.grpWaveform.Controls.Add(this.lblAmplitude);
			this.grpWaveform.Controls.Add(this.nAmplitude);
			this.grpWaveform.Controls.Add(this.lblBurst);
			this.grpWaveform.Controls.Add(this.nBurst);
			this.grpWaveform.Controls.Add(this.lblNoise);
			this.grpWaveform.Controls.Add(this.nNoise);
			this.grpWaveform.Location = new System.Drawing.Point(274, 550);
			this.grpWaveform.Name = "grpWaveform";
			this.grpWaveform.Size = new System.Drawing.Size(250, 158);
			this.grpWaveform.TabStop = false;
			this.grpWaveform.Text = "Waveform";
			// 
			// lblWFType
			// 
			this.lblWFType.Location = new System.Drawing.Point(8, 22);
			this.lblWFType.Name = "lblWFType";
			this.lblWFType.Size = new System.Drawing.Size(110, 16);
			this.lblWFType.Text = "Type";
			// 
			// cbWFType
			// 
			this.cbWFType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbWFType.Items.AddRange(new object[] {
			"Sine",
			"Triangle",
			"Square"});
			this.cbWFType.Location = new System.Drawing.Point(120, 20);
			this.cbWFType.Name = "cbWFType";
			this.cbWFType.Size = new System.Drawing.Size(120, 21);
			this.cbWFType.SelectedIndexChanged += new System.EventHandler(this.WaveformSetting_Changed);
			// 
			// lblFrequency
			// 
			this.lblFrequency.Location = new System.Drawing.Point(8, 50);
			this.lblFrequency.Name = "lblFrequency";
			this.lblFrequency.Size = new System.Drawing.Size(110, 16);
			this.lblFrequency.Text = "Frequency (kHz)";
			// 
			// nFrequency
			// 
			this.nFrequency.DecimalPlaces = 1;
			this.nFrequency.Location = new System.Drawing.Point(120, 48);
			this.nFrequency.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.nFrequency.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nFrequency.Name = "nFrequency";
			this.nFrequency.Size = new System.Drawing.Size(90, 20);
			this.nFrequency.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.nFrequency.ValueChanged += new System.EventHandler(this.WaveformSetting_Changed);
			// 
			// lblAmplitude
			// 
			this.lblAmplitude.Location = new System.Drawing.Point(8, 76);
			this.lblAmplitude.Name = "lblAmplitude";
			this.lblAmplitude.Size = new System.Drawing.Size(110, 16);
			this.lblAmplitude.Text = "Amplitude (mV)";
			// 
			// nAmplitude
			// 
			this.nAmplitude.Location = new System.Drawing.Point(120, 74);
			this.nAmplitude.Maximum = new decimal(new int[] { 5000, 0, 0, 0 });
			this.nAmplitude.Name = "nAmplitude";
			this.nAmplitude.Size = new System.Drawing.Size(90, 20);
			this.nAmplitude.ValueChanged += new System.EventHandler(this.WaveformSetting_Changed);
			// 
			// lblBurst
			// 
			this.lblBurst.Location = new System.Drawing.Point(8, 102);
			this.lblBurst.Name = "lblBurst";
			this.lblBurst.Size = new System.Drawing.Size(110, 16);
			this.lblBurst.Text = "Burst (cycles)";
			// 
			// nBurst
			// 
			this.nBurst.Location = new System.Drawing.Point(120, 100);
			this.nBurst.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
			this.nBurst.Name = "nBurst";
			this.nBurst.Size = new System.Drawing.Size(90, 20);
			this.nBurst.ValueChanged += new System.EventHandler(this.WaveformSetting_Changed);
			// 
			// lblNoise
			// 
			this.lblNoise.Location = new System.Drawing.Point(8, 128);
			this.lblNoise.Name = "lblNoise";
			this.lblNoise.Size = new System.Drawing.Size(110, 16);
			this.lblNoise.Text = "Noise (counts)";
			// 
			// nNoise
			// 
			this.nNoise.Location = new System.Drawing.Point(120, 126);
			this.nNoise.Maximum = new decimal(new int[] { 127, 0, 0, 0 });
			this.nNoise.Name = "nNoise";
			this.nNoise.Size = new System.Drawing.Size(90, 20);
			this.nNoise.ValueChanged += new System.EventHandler(this.WaveformSetting_Changed);
			// 
			// pnlMiscControls
			// 
			this.pnlMiscControls.Controls.Add(this.label1);
			this.pnlMiscControls.Controls.Add(this.tbEncoderPosition);
			this.pnlMiscControls.Controls.Add(this.cbEnable);
			this.pnlMiscControls.Controls.Add(this.bOpenFFT);
			this.pnlMiscControls.Controls.Add(this.bOpenResults);
			this.pnlMiscControls.Controls.Add(this.lDisChan);
			this.pnlMiscControls.Controls.Add(this.cbChannel);
			this.pnlMiscControls.Location = new System.Drawing.Point(536, 556);
			this.pnlMiscControls.Name = "pnlMiscControls";
			this.pnlMiscControls.Size = new System.Drawing.Size(212, 152);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 16);
			this.label1.Text = "Encoder";
			// 
			// tbEncoderPosition
			// 
			this.tbEncoderPosition.Location = new System.Drawing.Point(64, 2);
			this.tbEncoderPosition.Name = "tbEncoderPosition";
			this.tbEncoderPosition.ReadOnly = true;
			this.tbEncoderPosition.Size = new System.Drawing.Size(140, 20);
			// 
			// cbEnable
			// 
			this.cbEnable.Checked = true;
			this.cbEnable.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbEnable.Location = new System.Drawing.Point(0, 32);
			this.cbEnable.Name = "cbEnable";
			this.cbEnable.Size = new System.Drawing.Size(100, 18);
			this.cbEnable.Text = "Enabled";
			this.cbEnable.CheckedChanged += new System.EventHandler(this.cbEnable_CheckedChanged);
			// 
			// bOpenFFT
			// 
			this.bOpenFFT.Location = new System.Drawing.Point(0, 60);
			this.bOpenFFT.Name = "bOpenFFT";
			this.bOpenFFT.Size = new System.Drawing.Size(100, 23);
			this.bOpenFFT.Text = "FFT";
			this.bOpenFFT.Click += new System.EventHandler(this.bOpenFFT_Click);
			// 
			// bOpenResults
			// 
			this.bOpenResults.Location = new System.Drawing.Point(104, 60);
			this.bOpenResults.Name = "bOpenResults";
			this.bOpenResults.Size = new System.Drawing.Size(100, 23);
			this.bOpenResults.Text = "Results";
			this.bOpenResults.Click += new System.EventHandler(this.bOpenResults_Click);
			// 
			// lDisChan
			// 
			this.lDisChan.Location = new System.Drawing.Point(0, 96);
			this.lDisChan.Name = "lDisChan";
			this.lDisChan.Size = new System.Drawing.Size(100, 16);
			this.lDisChan.Text = "Display Channel";
			// 
			// cbChannel
			// 
			this.cbChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbChannel.Items.AddRange(new object[] {
			"Channel A",
			"Channel B"});
			this.cbChannel.Location = new System.Drawing.Point(104, 94);
			this.cbChannel.Name = "cbChannel";
			this.cbChannel.Size = new System.Drawing.Size(100, 21);
			this.cbChannel.SelectedIndexChanged += new System.EventHandler(this.cbChannel_SelectedIndexChanged);
			// 
			// AcqShellBoardControl
			// 
			this.Controls.Add(this.gateControl);
			this.Controls.Add(this.grpParams);
			this.Controls.Add(this.grpWaveform);
			this.Controls.Add(this.pnlMiscControls);
			this.Name = "AcqShellBoardControl";
			this.Size = new System.Drawing.Size(760, 732);
			this.Resize += new System.EventHandler(this.AcqShellBoardControl_Resize);
			this.grpParams.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).EndInit();
			this.grpWaveform.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nFrequency)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nAmplitude)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nBurst)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nNoise)).EndInit();
			this.pnlMiscControls.ResumeLayout(false);
			this.pnlMiscControls.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows wfParams in the waveform controls. Each control's change handler reads all the
		/// controls back into wfParams, so the values are taken from a copy first.
		/// </summary>
		private void FillWaveformControls()
		{
			WFParams_ALShell w = new WFParams_ALShell(wfParams);
			// An index outside the three items, or a number outside a NumericUpDown's Minimum and
			// Maximum, throws ArgumentOutOfRangeException; the controls set before it keep their
			// new values.
			cbWFType.SelectedIndex = (int)w.type;
			nFrequency.Value = w.FrequencyInKHz;
			nAmplitude.Value = w.AmpInMv;
			nBurst.Value = w.burst;
			nNoise.Value = w.noise;
			// Setting a control to the value it already shows raises no change event, so wfParams
			// is synced explicitly.
			WaveformSetting_Changed(this, EventArgs.Empty);
		}

		/// <summary>
		/// The settings of the generated waveform, as the controls show them. AcqMultiControl copies
		/// them into the parameters of each collection.
		/// </summary>
		public WFParams_ALShell WaveformSettings
		{
			// Returns the live instance that the controls keep writing to; BuildParams takes its
			// own copy.
			get { return wfParams; }
		}

		/// <summary>
		/// Shared handler for all five waveform controls; it rereads every control, not only the
		/// sender.
		/// </summary>
		private void WaveformSetting_Changed(object sender, System.EventArgs e)
		{
			// The items of cbWFType are in the order of WFParams_ALShell.WFType.
			if (cbWFType.SelectedIndex >= 0)
				wfParams.type = (WFParams_ALShell.WFType)cbWFType.SelectedIndex;
			wfParams.FrequencyInKHz = nFrequency.Value;
			wfParams.AmpInMv = nAmplitude.Value;
			wfParams.burst = (uint)nBurst.Value;
			wfParams.noise = (uint)nNoise.Value;
		}

		/// <summary>
		/// Must run before any capture, encoder call or status poll.
		/// </summary>
		public void Init(int BoardNumber)
		{
			board = new ALShell(BoardNumber, 1, false);
			NewBoardSetup();
		}

		/// <summary>
		/// The getter wraps the current board in a new ALShellBoard on every call. The setter
		/// ignores any value that is not an ALShellBoard.
		/// </summary>
		public IBoard Board
		{
			get { return new ALShellBoard(board); }
			set
			{
				ALShellBoard b = value as ALShellBoard;
				if(b != null)
				{
					board = (ALShell)b.Board;
					// NewBoardSetup replaces ap, so encoder limits set earlier through IEncoder
					// are lost.
					NewBoardSetup();
				}
			}
		}

		/// <summary>
		/// Builds the parameters from the controls and starts the status thread. MyName is taken
		/// from the board type and serial number.
		/// </summary>
		private void NewBoardSetup()
		{
			// Created before the indexes are set so that the handlers have a target.
			ap = new AcqParams_ALShell();
			grpParams.Text = board.BoardType + " " + board.SerialNumber.ToString();

			Capabilities cs = board.GetCapabilities;
			cbSampRate.Items.Clear();
			for(int i = 0; i < cs.SampleRates.Length; i++)
			{
				// Item i stands for SampleRates[i]; cbSampRate_SelectedIndexChanged maps it back
				// by the same index.
				cbSampRate.Items.Add(cs.SampleRates[i].MHz.ToString("F2"));
			}
			// Setting the indexes fires the handlers, which write the values into ap.
			cbSampRate.SelectedIndex = 0;
			// Index 1 is 1 V, which is 1000 mV in InputRanges_mV.
			cbInputRange.SelectedIndex = 1;
			// Copied directly because the controls have not changed, so their handlers would not
			// fire.
			ap.NumberOfResultsToAverage = (int)nAvgCount.Value;
			ap.AlignedAveraging = chkAligned.Checked;
			// Defaults only when nothing is chosen, so a display channel picked before a board
			// change is kept.
			if(cbChannel.SelectedIndex < 0)
				cbChannel.SelectedIndex = 0;

			// Gives for example "<BoardType> SN:5"; the same name labels the threads.
			MyName = board.BoardType + " SN:" + board.SerialNumber;
			GateControl.BoardInfo = MyName;
			StatusThread = new Thread(new ThreadStart(CollectStatus));
			StatusThread.Name = MyName + " Status";
			StatusThread.Priority = ThreadPriority.Lowest;
			// A background thread does not keep the process alive after the forms close.
			StatusThread.IsBackground = true;
			StatusThread.Start();
		}

		private void cbSampRate_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Skips events that arrive before NewBoardSetup has created ap.
			if(ap != null && cbSampRate.SelectedIndex >= 0)
				ap.SampleRate = board.GetCapabilities.SampleRates[cbSampRate.SelectedIndex];
		}

		/// <summary>
		/// Both channels get the same range.
		/// </summary>
		private void cbInputRange_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(ap == null || cbInputRange.SelectedIndex < 0)
				return;
			for(int i = 0; i < ap.ChanParams.Length; i++)
			{
				Voltage v = new Voltage();
				// For example, index 2 sets every channel to 500 mV.
				v.mV = InputRanges_mV[cbInputRange.SelectedIndex];
				ap.ChanParams[i].InputRange = v;
			}
		}

		private void nAvgCount_ValueChanged(object sender, System.EventArgs e)
		{
			if(ap != null)
				ap.NumberOfResultsToAverage = (int)nAvgCount.Value;
		}

		private void chkAligned_CheckedChanged(object sender, System.EventArgs e)
		{
			if(ap != null)
				ap.AlignedAveraging = chkAligned.Checked;
		}

		#region IAcqControl Members
		/// <summary>
		/// The parameters as the controls set them; gates and the waveform settings are added to a
		/// copy when collecting.
		/// </summary>
		public AcqParams AcqParams
		{
			// Returns the live object, so callers see later control changes.
			get { return ap; }
		}

		public void ShowHideAvgParams(bool Show)
		{
			lblAverages.Visible = Show;
			nAvgCount.Visible = Show;
			chkAligned.Visible = Show;
		}

		public void ShowHideChanParams(bool Show)
		{
			lblInputRange.Visible = Show;
			cbInputRange.Visible = Show;
		}
		#endregion

		public int FreeRunSleep
		{
			get { return freeRunSleep; }
			set { freeRunSleep = value; }
		}
		public bool BoardEnabled
		{
			get { return boardEnabled; }
			// Goes through SetEnable so that the controls and eventBoardEnabledChanged follow.
			set { SetEnable(value); }
		}
		public bool SaveWaveforms
		{
			get
			{
				try
				{
					// Returns false when there is no Absolute gate or the lookup throws.
					return gateControl.GateTree.GetGate("Absolute").CollectionSettings.CollectWF;
				}
				catch { return false; }
			}
		}
		public ALGateScopeControl GateControl
		{
			get { return gateControl; }
		}
		public IAcqControl AcqControl
		{
			get { return this; }
		}
		public bool FreeRunSoftwareTrigger
		{
			get { return freeRunSoftwareTrigger; }
			set { freeRunSoftwareTrigger = value; }
		}
		public string MyName
		{
			get { return myName; }
			set { myName = value; }
		}
		public bool IsFreeRunning
		{
			get { return CollectingFreeRunning; }
		}

		public void StartFreeRunningCollect()
		{
			// A previous loop is aborted rather than asked to stop.
			if(FreeRunningThread != null)
			{
				FreeRunningThread.Abort();
			}
			CollectFreeRunning = true;
			// Cleared so the first pass of the new loop is not skipped by a capture the aborted
			// thread left marked.
			Collecting = false;
			FreeRunningThread = new Thread(new ThreadStart(FreeRunningCollect));
			FreeRunningThread.Name = MyName + " FreeRunning";
			FreeRunningThread.Priority = ThreadPriority.Lowest;
			FreeRunningThread.IsBackground = true;
			FreeRunningThread.Start();
		}
		public void StopFreeRunningCollect()
		{
			// The loop exits only after finishing its current capture and sleep.
			CollectFreeRunning = false;
		}

		/// <summary>
		/// A disabled board returns an empty array. Absolute only contributes WF:WF and an
		/// edge-crossing gate only NAME:TOF.
		/// </summary>
		public string[] ScanNames()
		{
			if(!boardEnabled)
				return new string[0];
			List<string> tnames = new List<string>();
			// Order follows GetAllGateNames and then the fixed flag order below. For example, a
			// Data-mode gate Data1 with CollectAbsolutePeak and CollectPositiveTOF set gives
			// Data1:APA then Data1:TOFPP.
			foreach(string name in GateControl.GateTree.GetAllGateNames())
			{
				ALGate g = GateControl.GateTree.GetGate(name);
				if(name == "Absolute")
				{
					if(g.CollectionSettings.CollectWF) tnames.Add("WF:WF");
				}
				else if(g.PeakMode == ALPeakMode.FallingEdgeCrossing || g.PeakMode == ALPeakMode.RisingEdgeCrossing)
				{
					// Crossing gates give a TOF name whatever their collection flags say.
					tnames.Add(name + ":TOF");
				}
				else
				{
					if(g.CollectionSettings.CollectAbsolutePeak) tnames.Add(name + ":APA");
					if(g.CollectionSettings.CollectAbsoluteTOF) tnames.Add(name + ":TOFAP");
					if(g.CollectionSettings.CollectPositivePeak) tnames.Add(name + ":PPA");
					if(g.CollectionSettings.CollectPositiveTOF) tnames.Add(name + ":TOFPP");
					if(g.CollectionSettings.CollectNegativePeak) tnames.Add(name + ":NPA");
					if(g.CollectionSettings.CollectNegativeTOF) tnames.Add(name + ":TOFNP");
					if(g.CollectionSettings.CollectTOFRisingEdge) tnames.Add(name + ":TOFRE");
					if(g.CollectionSettings.CollectTOFFallingEdge) tnames.Add(name + ":TOFFE");
					if(g.CollectionSettings.CollectThicknessAbsoluteTOF) tnames.Add(name + ":THAP");
					if(g.CollectionSettings.CollectThicknessNegativeTOF) tnames.Add(name + ":THNP");
					if(g.CollectionSettings.CollectThicknessPositiveTOF) tnames.Add(name + ":THPP");
					if(g.CollectionSettings.CollectThicknessTOFFallingEdge) tnames.Add(name + ":THFE");
					if(g.CollectionSettings.CollectThicknessTOFRisingEdge) tnames.Add(name + ":THRE");
				}
			}
			return tnames.ToArray();
		}

		public void DisplayWaveform(AcqResult r)
		{
			if(OkToUpdateWaveform)
			{
				// Positions the trace by AcqStart_Samples, where CollectAndDisplay uses
				// WaveformStart_Samples.
				ShowResult(r, r.ap.AcqStart_Samples);
			}
		}

		public void DisplayWaveformHW(nsNorriRix.nsHardware.Result r)
		{
			// Always throws; only AcqResult data can be shown here.
			throw new System.ApplicationException("HW Return Types are not supported for this board type.");
		}

		/// <summary>
		/// Start in seconds is 1000 * StartSamples / mHz_long. The software board gives 8-bit
		/// samples, so each channel becomes a byte waveform scaled by its input range.
		/// </summary>
		private void ShowResult(AcqResult r, int StartSamples)
		{
			// For example, with mHz_long at 100,000,000,000, a start of 100 samples gives 100000 /
			// 1e11 = 0.000001 s.
			decimal wfstart = (Convert.ToDecimal(1000.0 * (double)StartSamples) / r.ap.SampleRate.mHz_long);
			ALWaveform w = null;
			for(int i = 0; i < r.Waveforms.Length; ++i)
			{
				decimal voltrange = Convert.ToDecimal(r.ap.ChanParams[i].InputRange.V);
				// Scales scope channel i out of Waveforms.Length channels to that channel's range.
				gateControl.scope.SetVoltageRange(i, r.Waveforms.Length, voltrange);
				w = new ALWaveform(r.Waveforms[i].Data, wfstart, voltrange, (decimal)r.ap.SampleRate.Hz);
				gateControl.SetWaveform(i, r.Waveforms.Length, w);
			}
			// w is the last channel's waveform, so gate results use that channel's scaling.
			if(w != null)
				SetGateResults(w, r);
		}

		/// <summary>
		/// The ABS gate spans the Absolute gate, or the visible scope window while free running;
		/// the other gates follow their parents, with thresholds as fractions of half of channel
		/// 0's input range.
		/// </summary>
		private AcqParams_ALShell BuildParams()
		{
			// Cloning keeps each capture's gates out of ap, so gates do not pile up across
			// captures.
			AcqParams_ALShell buildap = (AcqParams_ALShell)ap.Clone();
			// A copy, so a waveform edit during a capture does not change it halfway.
			buildap.wfParams = new WFParams_ALShell(wfParams);
			// Thresholds of every gate are based on channel 0's range, whatever channel the gate
			// reads.
			Voltage chvoltrange = buildap.ChanParams[0].InputRange;

			foreach(string name in GateControl.GateTree.GetAllGateNames())
			{
				if(name == "Absolute")
				{
					ALGate gg = gateControl.GateTree.GetGate("Absolute");
					Time absStart;
					Time absLength;
					if(CollectFreeRunning)
					{
						// Seconds are scaled by 1E6, so 0.000001 s becomes 1.0.
						absStart = new Time((double)gateControl.scope.ScopeDisplayStartTimeInSeconds * 1E6);
						absLength = new Time((double)gateControl.scope.ScopeDisplayLengthInSeconds * 1E6);
					}
					else
					{
						absStart = new Time((double)gg.AbsoluteStartInSeconds * 1E6);
						absLength = new Time((double)gg.LengthInSeconds * 1E6);
					}
					// ABS always has threshold 0, a rising edge, channel 0 and no absolute
					// threshold.
					buildap.AddGate("ABS", absStart, absLength, 0.0, "ABS", eEdgeMode.Rising, 0, false);
				}
				else
				{
					ALGateTreeNode node = GateControl.GateTree.GetGateTreeNode(name);
					if(node == null)
						continue;
					Time nodetim = new Time((double)node.StartInSeconds * 1E6);
					Time nodelen = new Time((double)node.LengthInSeconds * 1E6);
					// For example, a 0.15 V threshold with a 1 V range gives 0.15 / 0.5 = 0.3.
					double ThresholdLevel = (double)node.ThresholdVoltage / (chvoltrange.V / 2.0);
					string follower;
					if(node.FollowedGateName == "Absolute")
					{
						// While free running ABS starts at the scope window, so gates that follow
						// Absolute are moved to stay on the same part of the signal.
						if(CollectFreeRunning)
						{
							Time t1 = new Time((double)GateControl.GateTree.GetGate(node.FollowedGateName).AbsoluteStartInSeconds * 1E6);
							// For example, Absolute at 1 µs with the scope window at 0 µs moves
							// the gate 1 µs later.
							nodetim += (t1 - new Time((double)gateControl.scope.ScopeDisplayStartTimeInSeconds * 1E6));
						}
						follower = "ABS";
					}
					else
					{
						follower = node.FollowedGateName;
					}
					// A gate with children is followed by others, so its edge comes from its peak
					// mode and any mode but rising crossing counts as falling; leaf gates get a
					// rising edge and their own AbsoluteThreshold flag.
					if(node.NumberOfChildren > 0)
					{
						eEdgeMode edgemode = (node.PeakMode == ALPeakMode.RisingEdgeCrossing) ? eEdgeMode.Rising : eEdgeMode.Falling;
						buildap.AddGate(name, nodetim, nodelen, ThresholdLevel, follower, edgemode, node.Channel, false);
					}
					else
					{
						buildap.AddGate(name, nodetim, nodelen, ThresholdLevel, follower, eEdgeMode.Rising, node.Channel, node.AbsoluteThreshold);
					}
				}
			}

			// The software board has only software triggering.
			buildap.TriggerMode = nsNorriRix.nsAPI.AcqParams.eTriggerMode.Software;
			return buildap;
		}

		/// <summary>
		/// Collecting makes an overlapping call return without capturing. Every result is raised to
		/// listeners before it is drawn.
		/// </summary>
		public void CollectAndDisplay()
		{
			// A disabled board never captures.
			if(boardEnabled && !Collecting)
			{
				try
				{
					Collecting = true;
					AcqParams_ALShell buildap = BuildParams();
					// Serializes captures of this board between the UI thread and the free-running
					// thread.
					lock(board)
					{
						try
						{
							AcqResult[] result = board.CollectAcquisition(buildap, 1);
							for(int i = 0; i < result.Length; ++i)
							{
								// Listeners get each result before it is drawn.
								if(eventFreeRunResult != null) eventFreeRunResult(result[i]);
								ShowResult(result[i], result[i].ap.WaveformStart_Samples);
							}
							// Clears any earlier Timeout or error text after a successful capture.
							gateControl.scope.DiagText = "";
						}
						catch(exDMATimeout)
						{
							// Timeouts are caught before the general handler so that they get
							// their own message.
							gateControl.scope.DiagText = "Timeout";
							gateControl.scope.Invalidate();
						}
						catch(Exception)
						{
							gateControl.scope.DiagText = "Error During Collect";
							gateControl.scope.Invalidate();
						}
					}
				}
				finally
				{
					// Runs even when BuildParams throws, so later calls are not blocked.
					Collecting = false;
				}
			}
		}

		/// <summary>
		/// Follower results are set first, so the gates that follow them are placed from the new
		/// edges. Times are made relative to each gate's absolute start.
		/// </summary>
		private void SetGateResults(ALWaveform alWF, AcqResult r)
		{
			try
			{
				// First pass: follower edge times are converted as given.
				for(int i = 0; i < r.GateResults.Length; ++i)
				{
					GateResultElement gr = r.GateResults[i];
					if(gr != null && gr.Follower)
					{
						decimal gs = gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						decimal tre = alWF.ConvertSampleToTime((decimal)gr.TRE, false) - gs;
						decimal tfe = alWF.ConvertSampleToTime((decimal)gr.TFE, false) - gs;
						gateControl.GateTree.SetResultFSF(gr.Name, gr.REF, tre, gr.FEF, tfe);
					}
				}
				for(int i = 0; i < r.GateResults.Length; ++i)
				{
					GateResultElement gr = r.GateResults[i];
					if(gr != null && !gr.Follower)
					{
						decimal gs = gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						// Non-follower edges are shifted by AcqStart_Samples before conversion;
						// for example TRE 50 with AcqStart_Samples 100 converts sample 150, and
						// the gate's start is then subtracted. Peak times are not shifted.
						decimal tre = alWF.ConvertSampleToTime((decimal)(gr.TRE + r.ap.AcqStart_Samples), false) - gs;
						decimal tfe = alWF.ConvertSampleToTime((decimal)(gr.TFE + r.ap.AcqStart_Samples), false) - gs;
						decimal ppa = alWF.ConvertSampleToVoltage((decimal)gr.PPA);
						decimal npa = alWF.ConvertSampleToVoltage((decimal)gr.NPA);
						decimal tpp = alWF.ConvertSampleToTime((decimal)gr.TPP, false) - gs;
						decimal tnp = alWF.ConvertSampleToTime((decimal)gr.TNP, false) - gs;
						gateControl.GateTree.SetResult(gr.Name, ppa, npa, gr.PPF, tpp, gr.NPF, tnp, gr.REF, tre, gr.FEF, tfe);
					}
				}

				// The trace is ghosted only when the selected gate uses an absolute threshold.
				if(gateControl.GateTree.SelectedGate != null && gateControl.GateTree.SelectedGate.AbsoluteThreshold)
					gateControl.scope.ScopeMode = ALWaveformDisplayMode.Ghosted;
				else
					gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
			}
			catch(Exception e)
			{
				e.ToString();
			}
		}

		/// <summary>
		/// Runs until StopFreeRunningCollect clears the flag or the board is disabled. Errors are
		/// passed to eventFreeRunError and the loop goes on.
		/// </summary>
		private void FreeRunningCollect()
		{
			// Set before the first capture so that IsFreeRunning reports true at once.
			CollectingFreeRunning = true;
			try
			{
				while(CollectFreeRunning)
				{
					try
					{
						CollectAndDisplay();
						Thread.Sleep(freeRunSleep);
						// Disabling the board also stops free running after the current pass.
						if(!BoardEnabled) { CollectFreeRunning = false; }
					}
					catch(Exception ex)
					{
						// A ThreadAbortException is raised again at the end of this catch, so an
						// abort still ends the loop.
						if(eventFreeRunError != null) eventFreeRunError(ex.ToString());
					}
				}
			}
			finally
			{
				// Also runs after an abort, so neither flag stays set.
				Collecting = false;
				CollectingFreeRunning = false;
			}
		}

		private void UpdateEncPos(string s)
		{
			if(this.tbEncoderPosition.InvokeRequired)
			{
				// Invoke waits until the UI thread has set the text.
				this.tbEncoderPosition.Invoke(new delegateStringParam(UpdateEncPos), new object[] { s });
			}
			else { tbEncoderPosition.Text = s; }
		}

		/// <summary>
		/// Polls the encoder every 500 ms until collectStatus is cleared. Any exception, including
		/// the abort from Dispose, ends the loop quietly.
		/// </summary>
		private void CollectStatus()
		{
			try
			{
				while(collectStatus)
				{
					if(BoardEnabled)
					{
						// For example, a count of 1234 shows as "1234 cnts".
						UpdateEncPos(String.Format("{0} cnts", board.EncCount));
					}
					Thread.Sleep(500);
				}
			}
			catch { }
		}

		private void WaveformUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			WaveformUpdateTimer.Enabled = false;
			OkToUpdateWaveform = true;
			WaveformUpdateTimer.Enabled = true;
		}
		private void bOpenFFT_Click(object sender, System.EventArgs e)
		{
			// Listeners receive this panel as the sender.
			if(eventOpenFFT != null) eventOpenFFT(this);
		}
		private void bOpenResults_Click(object sender, System.EventArgs e)
		{
			if(eventOpenResults != null) eventOpenResults(this);
		}
		private void cbEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			SetEnable(cbEnable.Checked);
		}
		private void cbChannel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Passes the item index, where 0 is Channel A and 1 is Channel B.
			gateControl.SetDisplayChannel(cbChannel.SelectedIndex);
		}

		/// <summary>
		/// Setting cbEnable.Checked raises CheckedChanged, which comes back here once with the same
		/// value.
		/// </summary>
		private void SetEnable(bool enable)
		{
			// Stored first, so the echoed call from cbEnable finds the value already set.
			boardEnabled = enable;
			cbEnable.Checked = enable;
			gateControl.Enabled = enable;
			grpParams.Enabled = enable;
			grpWaveform.Enabled = enable;
			// pnlMiscControls stays enabled so that cbEnable can turn the board back on;
			// bOpenResults also stays enabled.
			bOpenFFT.Enabled = enable;
			if(eventBoardEnabledChanged != null) eventBoardEnabledChanged();
		}

		#region IXML Members
		/// <summary>
		/// Sections in order: Settings (parameters and waveform), GateControl, Enabled,
		/// HideControls.
		/// </summary>
		public string ToXML()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("BoardControl");
			doc.AppendChild(root);

			Config c = new Config("<Settings/>");
			// Stores the selected indexes of the lists rather than their values, so restoring
			// depends on the same item order.
			c["SampleRate"] = cbSampRate.SelectedIndex.ToString();
			c["InputRange"] = cbInputRange.SelectedIndex.ToString();
			c["NumWFsToAverage"] = nAvgCount.Value.ToString();
			c["AlignWFs"] = chkAligned.Checked.ToString();
			c["WFType"] = wfParams.type.ToString();
			// Decimals are written in the invariant culture so that FromXML can parse them on any
			// machine.
			c["FrequencyInKHz"] = wfParams.FrequencyInKHz.ToString(System.Globalization.CultureInfo.InvariantCulture);
			c["AmpInMv"] = wfParams.AmpInMv.ToString(System.Globalization.CultureInfo.InvariantCulture);
			c["Burst"] = wfParams.burst.ToString();
			c["Noise"] = wfParams.noise.ToString();
			c["DisplayChannel"] = cbChannel.SelectedIndex.ToString();

			// Each section is appended as text inside BoardControl.
			root.InnerXml = root.InnerXml + c.ToXML();
			root.InnerXml = root.InnerXml + "<GateControl>" + gateControl.ToXML() + "</GateControl>";
			root.InnerXml = root.InnerXml + "<Enabled>" + BoardEnabled.ToString() + "</Enabled>";
			root.InnerXml = root.InnerXml + "<HideControls>" + _hideControls.ToString() + "</HideControls>";
			return doc.OuterXml;
		}

		/// <summary>
		/// GateControl must be present. Each other setting that is missing or unreadable keeps its
		/// current value; Enabled defaults to true and HideControls to false.
		/// </summary>
		public void FromXML(string Xml)
		{
			XmlDocument doc = new XmlDocument();
			// Without a resolver, external entities and DTDs are not fetched.
			doc.XmlResolver = null;
			doc.LoadXml(Xml);
			// Input whose root is not BoardControl makes root null, and the next line throws.
			XmlNode root = doc.SelectSingleNode("BoardControl");

			XmlNode settings = root.SelectSingleNode("Settings");
			if(settings != null)
			{
				Config c = new Config(settings.OuterXml);
				System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
				// Setting an index runs the matching handler, which writes into ap; an index out
				// of range throws and is ignored.
				try { cbSampRate.SelectedIndex = int.Parse(c["SampleRate"]); } catch { }
				try { cbInputRange.SelectedIndex = int.Parse(c["InputRange"]); } catch { }
				try { nAvgCount.Value = decimal.Parse(c["NumWFsToAverage"], inv); } catch { }
				try { chkAligned.Checked = bool.Parse(c["AlignWFs"]); } catch { }
				// Parses the enum name that ToXML wrote.
				try { wfParams.type = (WFParams_ALShell.WFType)Enum.Parse(typeof(WFParams_ALShell.WFType), c["WFType"]); } catch { }
				try { wfParams.FrequencyInKHz = decimal.Parse(c["FrequencyInKHz"], inv); } catch { }
				try { wfParams.AmpInMv = decimal.Parse(c["AmpInMv"], inv); } catch { }
				try { wfParams.burst = uint.Parse(c["Burst"]); } catch { }
				try { wfParams.noise = uint.Parse(c["Noise"]); } catch { }
				try { cbChannel.SelectedIndex = int.Parse(c["DisplayChannel"]); } catch { }
				// The waveform controls show what was read; an out-of-range value throws there and
				// the controls keep their previous values.
				try { FillWaveformControls(); } catch { WaveformSetting_Changed(this, EventArgs.Empty); }
			}
			// A missing GateControl section throws here, after the settings above have already
			// been applied.
			gateControl.FromXML(root.SelectSingleNode("GateControl").InnerXml);

			bool enabled = true;
			try { enabled = Boolean.Parse(root.SelectSingleNode("Enabled").InnerText); } catch { }
			// Uses the setter so that the controls and eventBoardEnabledChanged follow.
			BoardEnabled = enabled;
			bool hidecontrols = false;
			try { hidecontrols = Boolean.Parse(root.SelectSingleNode("HideControls").InnerText); } catch { }
			HideControls = hidecontrols;
		}
		#endregion

		#region IEncoder Members
		public int CurrentCount
		{
			// Reads the board directly, not a cached value.
			get { return board.EncCount; }
		}
		public int LowerLimit
		{
			// The limits are kept in ap, so each capture's clone carries them; they read 0 before
			// setup.
			get { return (ap != null) ? ap.EncTrigger.LowerLimitPosition : 0; }
			set { if(ap != null) ap.EncTrigger.LowerLimitPosition = value; }
		}
		public int UpperLimit
		{
			get { return (ap != null) ? ap.EncTrigger.UpperLimitPosition : 0; }
			set { if(ap != null) ap.EncTrigger.UpperLimitPosition = value; }
		}
		public int Increment
		{
			get { return (ap != null) ? ap.EncTrigger.Increment : 0; }
			// The cast keeps only 16 bits, so 40000 becomes -25536.
			set { if(ap != null) ap.EncTrigger.Increment = (short)value; }
		}
		public void ClearCounter()
		{
			// Resets the board's counter, which the status thread then shows.
			board.ClearEncCount();
		}
		#endregion

		public bool HideGateControls
		{
			get { return gateControl.HideGateControls; }
			set { gateControl.HideGateControls = value; }
		}
		public bool HideControls
		{
			get { return _hideControls; }
			set
			{
				_hideControls = value;
				// Lays the controls out again for the new state.
				DisplayControls();
				this.Refresh();
			}
		}

		private void AcqShellBoardControl_Resize(object sender, System.EventArgs e)
		{
			DoSizing();
		}
		private void DoSizing()
		{
			// Layout is left alone while the gate control is locking persistence.
			if(!gateControl.LockingPersist)
			{
				// 12 px margins; for example, a height of 732 and a grpParams height of 158 put
				// the groups at 562.
				grpParams.Top = this.Height - 12 - grpParams.Height;
				grpWaveform.Top = grpParams.Top;
				// The panel sits 6 px below the groups' top.
				pnlMiscControls.Top = grpParams.Top + 6;
				gateControl.Width = this.Width - 12 - 12;
				gateControl.Top = 12;
				DisplayControls();
			}
		}
		private void DisplayControls()
		{
			grpParams.Visible = !_hideControls;
			grpWaveform.Visible = !_hideControls;
			pnlMiscControls.Visible = !_hideControls;
			// For example, at a height of 732 the scope is 732 - 158 - 36 = 538 px with the
			// controls shown, or 732 - 34 = 698 px with them hidden.
			if(!_hideControls)
				gateControl.Height = this.Height - grpParams.Height - 12 - 12 - 12;
			else
				gateControl.Height = this.Height - 12 - 12 - 10;
		}

		public void TurnOnOffOtherControls(bool On)
		{
			// Shows or hides only the display-channel selector.
			lDisChan.Visible = On;
			cbChannel.Visible = On;
		}

		#region IBoardControl Members
		/// <summary>
		/// Explicit implementations that forward the IBoardControl layout members to the control's
		/// own properties.
		/// </summary>
		Point IBoardControl.Location
		{
			get { return base.Location; }
			set { base.Location = value; }
		}
		Size IBoardControl.Size
		{
			get { return base.Size; }
			set { base.Size = value; }
		}
		String IBoardControl.Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}
		Int32 IBoardControl.TabIndex
		{
			get { return base.TabIndex; }
			set { base.TabIndex = value; }
		}
		#endregion
	}
}
