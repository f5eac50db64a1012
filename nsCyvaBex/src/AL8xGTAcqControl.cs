/*
 * A WinForms user control that edits the acquisition settings of one AL8xGT board and keeps an
 * AcqParams_AL8xGT object in step with its controls. Init must run first: it stores the board,
 * creates the parameter object, fills the sample-rate and trigger lists and writes channel
 * defaults. After that, every control's change handler writes straight into that object. The
 * range, offset and gain controls are shared by all channels: cbChannel picks which channel entry
 * they edit, and switching it reloads them from stored values. ToXML and FromXML step cbChannel
 * through each channel, so loading goes through the same handlers and reaches the parameter
 * object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using nsNorriRix.nsAPI;

namespace nsCyvaBex
{
	public class AL8xGTAcqControl : System.Windows.Forms.UserControl,IXMLConfig,IAcqControl,IXML
	{
		/// <summary>
		/// Set only by Init; FromXML throws while it is null.
		/// </summary>
		private AL8xGT board;
		/// <summary>
		/// Created in Init and handed out by the AcqParams property; the change handlers
		/// dereference it without a null check.
		/// </summary>
		private AcqParams_AL8xGT _AP;
		public  NumericUpDown nLowerLimit;
		public  NumericUpDown nInc;
		public  NumericUpDown nUpperLimit;
		public  GroupBox gbBorder;
		private GroupBox groupBox1;
		private Label label17;
		public  NumericUpDown nADOffsetA;
		private Label label19;
		public  NumericUpDown nInputOffsetA;
		private Label label20;
		private GroupBox groupBox2;
		public NumericUpDown nBNCThresh;
		private Label lblBNCThresh;
		private Label label4;
		public ComboBox cbTrigMode;
		public ComboBox cbSampRate;
		private Label label1;
		private GroupBox gbEncoder;
		private Label label8;
		private Label label9;
		private Label label10;
		public ComboBox cbInputRange;
		/// <summary>
		/// Holdoff spinner steps by 0.1 (decimal scale 1) between 5 and 200000 and starts at 100.
		/// </summary>
		public NumericUpDown nMTHoldoff;
		public Label lblMTHoldoff;
		public NumericUpDown nAvgCount;
		public Label lblAverages;
		public CheckBox chkAligned;
		public CheckBox chkMTrigger;
		public  CheckBox cbDisAvg;
		private CheckBox cbUsedB;
		private Label label2;
		private NumericUpDown ndB;
		private Label label3;
		private NumericUpDown nFineGain;
		/// <summary>
		/// Element name that ToXML wraps around the settings block.
		/// </summary>
		public string _ConfigNodeName;
        public Label lChannel;
        public ComboBox cbChannel;
        private CheckBox chkHWAvg;
        private GroupBox grpDualTrigger;
        public NumericUpDown nDTSigDelay2;
        public NumericUpDown nDTTrigDelay2;
        private Label lblDTSigDelayUnits;
        private Label lblDTTrigDelayUnits;
        private Label lblDTSigDelay;
        private Label lblDTTrigDelay;
        public NumericUpDown nDTSigDelay;
        public NumericUpDown nDTTrigDelay;
        private CheckBox chkDTEnable;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only builds the controls; Init(board) must follow before the control is used.
		/// </summary>
		public AL8xGTAcqControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			this.gbBorder = new System.Windows.Forms.GroupBox();
			this.grpDualTrigger = new System.Windows.Forms.GroupBox();
			this.nDTSigDelay2 = new System.Windows.Forms.NumericUpDown();
			this.nDTTrigDelay2 = new System.Windows.Forms.NumericUpDown();
			this.lblDTSigDelayUnits = new System.Windows.Forms.Label();
			this.lblDTTrigDelayUnits = new System.Windows.Forms.Label();
			this.lblDTSigDelay = new System.Windows.Forms.Label();
			this.lblDTTrigDelay = new System.Windows.Forms.Label();
			this.nDTSigDelay = new System.Windows.Forms.NumericUpDown();
			this.nDTTrigDelay = new System.Windows.Forms.NumericUpDown();
			this.chkHWAvg = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbDisAvg = new System.Windows.Forms.CheckBox();
			this.chkMTrigger = new System.Windows.Forms.CheckBox();
			this.chkAligned = new System.Windows.Forms.CheckBox();
			this.nMTHoldoff = new System.Windows.Forms.NumericUpDown();
			this.lblMTHoldoff = new System.Windows.Forms.Label();
			this.nAvgCount = new System.Windows.Forms.NumericUpDown();
			this.lblAverages = new System.Windows.Forms.Label();
			this.nBNCThresh = new System.Windows.Forms.NumericUpDown();
			this.lblBNCThresh = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.cbTrigMode = new System.Windows.Forms.ComboBox();
			this.cbSampRate = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lChannel = new System.Windows.Forms.Label();
			this.cbChannel = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.nFineGain = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.ndB = new System.Windows.Forms.NumericUpDown();
			this.cbUsedB = new System.Windows.Forms.CheckBox();
			this.cbInputRange = new System.Windows.Forms.ComboBox();
			this.label17 = new System.Windows.Forms.Label();
			this.nADOffsetA = new System.Windows.Forms.NumericUpDown();
			this.label19 = new System.Windows.Forms.Label();
			this.nInputOffsetA = new System.Windows.Forms.NumericUpDown();
			this.label20 = new System.Windows.Forms.Label();
			this.gbEncoder = new System.Windows.Forms.GroupBox();
			this.nLowerLimit = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.nInc = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.nUpperLimit = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.chkDTEnable = new System.Windows.Forms.CheckBox();
			this.gbBorder.SuspendLayout();
			this.grpDualTrigger.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nDTSigDelay2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nDTTrigDelay2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nDTSigDelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nDTTrigDelay)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nMTHoldoff)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nBNCThresh)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nFineGain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ndB)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nADOffsetA)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nInputOffsetA)).BeginInit();
			this.gbEncoder.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nLowerLimit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nInc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nUpperLimit)).BeginInit();
			this.SuspendLayout();
			// 
			// gbBorder
			// 
			this.gbBorder.Controls.Add(this.grpDualTrigger);
			this.gbBorder.Controls.Add(this.chkHWAvg);
			this.gbBorder.Controls.Add(this.groupBox2);
			this.gbBorder.Controls.Add(this.groupBox1);
			this.gbBorder.Controls.Add(this.gbEncoder);
			this.gbBorder.Controls.Add(this.chkDTEnable);
			this.gbBorder.Location = new System.Drawing.Point(3, 0);
			this.gbBorder.Name = "gbBorder";
			this.gbBorder.Size = new System.Drawing.Size(150, 551);
			this.gbBorder.TabIndex = 0;
			this.gbBorder.TabStop = false;
			// 
			// grpDualTrigger
			// 
			this.grpDualTrigger.Controls.Add(this.nDTSigDelay2);
			this.grpDualTrigger.Controls.Add(this.nDTTrigDelay2);
			this.grpDualTrigger.Controls.Add(this.lblDTSigDelayUnits);
			this.grpDualTrigger.Controls.Add(this.lblDTTrigDelayUnits);
			this.grpDualTrigger.Controls.Add(this.lblDTSigDelay);
			this.grpDualTrigger.Controls.Add(this.lblDTTrigDelay);
			this.grpDualTrigger.Controls.Add(this.nDTSigDelay);
			this.grpDualTrigger.Controls.Add(this.nDTTrigDelay);
			this.grpDualTrigger.Location = new System.Drawing.Point(10, 370);
			this.grpDualTrigger.Name = "grpDualTrigger";
			this.grpDualTrigger.Size = new System.Drawing.Size(130, 111);
			this.grpDualTrigger.TabIndex = 12;
			this.grpDualTrigger.TabStop = false;
			// 
			// nDTSigDelay2
			// 
			this.nDTSigDelay2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.nDTSigDelay2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nDTSigDelay2.Increment = new System.Decimal(new int[] {
																		   16,
																		   0,
																		   0,
																		   0});
			this.nDTSigDelay2.Location = new System.Drawing.Point(5, 81);
			this.nDTSigDelay2.Maximum = new System.Decimal(new int[] {
																		 1310700,
																		 0,
																		 0,
																		 0});
			this.nDTSigDelay2.Name = "nDTSigDelay2";
			this.nDTSigDelay2.Size = new System.Drawing.Size(120, 20);
			this.nDTSigDelay2.TabIndex = 29;
			this.nDTSigDelay2.ValueChanged += new System.EventHandler(this.nDTSigDelay2_ValueChanged);
			// 
			// nDTTrigDelay2
			// 
			this.nDTTrigDelay2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.nDTTrigDelay2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nDTTrigDelay2.Increment = new System.Decimal(new int[] {
																			16,
																			0,
																			0,
																			0});
			this.nDTTrigDelay2.Location = new System.Drawing.Point(5, 31);
			this.nDTTrigDelay2.Maximum = new System.Decimal(new int[] {
																		  1310700,
																		  0,
																		  0,
																		  0});
			this.nDTTrigDelay2.Name = "nDTTrigDelay2";
			this.nDTTrigDelay2.Size = new System.Drawing.Size(120, 20);
			this.nDTTrigDelay2.TabIndex = 28;
			this.nDTTrigDelay2.ValueChanged += new System.EventHandler(this.nDTTrigDelay2_ValueChanged);
			// 
			// lblDTSigDelayUnits
			// 
			this.lblDTSigDelayUnits.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.lblDTSigDelayUnits.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDTSigDelayUnits.Location = new System.Drawing.Point(85, 18);
			this.lblDTSigDelayUnits.Name = "lblDTSigDelayUnits";
			this.lblDTSigDelayUnits.Size = new System.Drawing.Size(40, 16);
			this.lblDTSigDelayUnits.TabIndex = 27;
			this.lblDTSigDelayUnits.Text = "samples";
			this.lblDTSigDelayUnits.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblDTTrigDelayUnits
			// 
			this.lblDTTrigDelayUnits.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.lblDTTrigDelayUnits.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDTTrigDelayUnits.Location = new System.Drawing.Point(85, 68);
			this.lblDTTrigDelayUnits.Name = "lblDTTrigDelayUnits";
			this.lblDTTrigDelayUnits.Size = new System.Drawing.Size(40, 16);
			this.lblDTTrigDelayUnits.TabIndex = 26;
			this.lblDTTrigDelayUnits.Text = "samples";
			this.lblDTTrigDelayUnits.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblDTSigDelay
			// 
			this.lblDTSigDelay.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.lblDTSigDelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDTSigDelay.Location = new System.Drawing.Point(0, 18);
			this.lblDTSigDelay.Name = "lblDTSigDelay";
			this.lblDTSigDelay.Size = new System.Drawing.Size(90, 16);
			this.lblDTSigDelay.TabIndex = 25;
			this.lblDTSigDelay.Text = "Sig. Delay";
			this.lblDTSigDelay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblDTTrigDelay
			// 
			this.lblDTTrigDelay.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.lblDTTrigDelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDTTrigDelay.Location = new System.Drawing.Point(0, 68);
			this.lblDTTrigDelay.Name = "lblDTTrigDelay";
			this.lblDTTrigDelay.Size = new System.Drawing.Size(90, 16);
			this.lblDTTrigDelay.TabIndex = 24;
			this.lblDTTrigDelay.Text = "Trig. Delay";
			this.lblDTTrigDelay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// nDTSigDelay
			// 
			this.nDTSigDelay.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.nDTSigDelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nDTSigDelay.Increment = new System.Decimal(new int[] {
																		  16,
																		  0,
																		  0,
																		  0});
			this.nDTSigDelay.Location = new System.Drawing.Point(0, 35);
			this.nDTSigDelay.Maximum = new System.Decimal(new int[] {
																		1310700,
																		0,
																		0,
																		0});
			this.nDTSigDelay.Name = "nDTSigDelay";
			this.nDTSigDelay.Size = new System.Drawing.Size(120, 20);
			this.nDTSigDelay.TabIndex = 23;
			this.nDTSigDelay.ValueChanged += new System.EventHandler(this.nDTSigDelay_ValueChanged);
			// 
			// nDTTrigDelay
			// 
			this.nDTTrigDelay.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.nDTTrigDelay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nDTTrigDelay.Increment = new System.Decimal(new int[] {
																		   16,
																		   0,
																		   0,
																		   0});
			this.nDTTrigDelay.Location = new System.Drawing.Point(0, 85);
			this.nDTTrigDelay.Maximum = new System.Decimal(new int[] {
																		 1310700,
																		 0,
																		 0,
																		 0});
			this.nDTTrigDelay.Name = "nDTTrigDelay";
			this.nDTTrigDelay.Size = new System.Drawing.Size(120, 20);
			this.nDTTrigDelay.TabIndex = 22;
			this.nDTTrigDelay.ValueChanged += new System.EventHandler(this.nDTTrigDelay_ValueChanged);
			// 
			// chkHWAvg
			// 
			this.chkHWAvg.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
			this.chkHWAvg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.chkHWAvg.Location = new System.Drawing.Point(5, 30);
			this.chkHWAvg.Name = "chkHWAvg";
			this.chkHWAvg.Size = new System.Drawing.Size(130, 16);
			this.chkHWAvg.TabIndex = 11;
			this.chkHWAvg.Text = "Hardware Averaging";
			this.chkHWAvg.UseVisualStyleBackColor = true;
			this.chkHWAvg.CheckedChanged += new System.EventHandler(this.chkHWAvg_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cbDisAvg);
			this.groupBox2.Controls.Add(this.chkMTrigger);
			this.groupBox2.Controls.Add(this.chkAligned);
			this.groupBox2.Controls.Add(this.nMTHoldoff);
			this.groupBox2.Controls.Add(this.lblMTHoldoff);
			this.groupBox2.Controls.Add(this.nAvgCount);
			this.groupBox2.Controls.Add(this.lblAverages);
			this.groupBox2.Controls.Add(this.nBNCThresh);
			this.groupBox2.Controls.Add(this.lblBNCThresh);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.cbTrigMode);
			this.groupBox2.Controls.Add(this.cbSampRate);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(5, 205);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(139, 159);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			// 
			// cbDisAvg
			// 
			this.cbDisAvg.Location = new System.Drawing.Point(8, 140);
			this.cbDisAvg.Name = "cbDisAvg";
			this.cbDisAvg.Size = new System.Drawing.Size(130, 16);
			this.cbDisAvg.TabIndex = 23;
			this.cbDisAvg.Text = "Disable WF Averaging";
			this.cbDisAvg.UseVisualStyleBackColor = true;
			this.cbDisAvg.CheckedChanged += new System.EventHandler(this.cbDisAvg_CheckedChanged);
			// 
			// chkMTrigger
			// 
			this.chkMTrigger.Location = new System.Drawing.Point(8, 124);
			this.chkMTrigger.Name = "chkMTrigger";
			this.chkMTrigger.Size = new System.Drawing.Size(80, 16);
			this.chkMTrigger.TabIndex = 22;
			this.chkMTrigger.Text = "Multi-Trig";
			this.chkMTrigger.UseVisualStyleBackColor = true;
			this.chkMTrigger.CheckedChanged += new System.EventHandler(this.chkMTrigger_CheckedChanged);
			// 
			// chkAligned
			// 
			this.chkAligned.Location = new System.Drawing.Point(8, 108);
			this.chkAligned.Name = "chkAligned";
			this.chkAligned.Size = new System.Drawing.Size(110, 16);
			this.chkAligned.TabIndex = 21;
			this.chkAligned.Text = "Aligned Averaging";
			this.chkAligned.UseVisualStyleBackColor = true;
			this.chkAligned.CheckedChanged += new System.EventHandler(this.chkAligned_CheckedChanged);
			// 
			// nMTHoldoff
			// 
			this.nMTHoldoff.DecimalPlaces = 2;
			this.nMTHoldoff.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nMTHoldoff.Increment = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 65536});
			this.nMTHoldoff.Location = new System.Drawing.Point(72, 84);
			this.nMTHoldoff.Maximum = new System.Decimal(new int[] {
																	   200000,
																	   0,
																	   0,
																	   0});
			this.nMTHoldoff.Minimum = new System.Decimal(new int[] {
																	   5,
																	   0,
																	   0,
																	   0});
			this.nMTHoldoff.Name = "nMTHoldoff";
			this.nMTHoldoff.Size = new System.Drawing.Size(60, 20);
			this.nMTHoldoff.TabIndex = 19;
			this.nMTHoldoff.Value = new System.Decimal(new int[] {
																	 100,
																	 0,
																	 0,
																	 0});
			this.nMTHoldoff.ValueChanged += new System.EventHandler(this.nMTHoldoff_ValueChanged);
			// 
			// lblMTHoldoff
			// 
			this.lblMTHoldoff.Location = new System.Drawing.Point(8, 88);
			this.lblMTHoldoff.Name = "lblMTHoldoff";
			this.lblMTHoldoff.Size = new System.Drawing.Size(60, 16);
			this.lblMTHoldoff.TabIndex = 20;
			this.lblMTHoldoff.Text = "Holdoff (ms)";
			// 
			// nAvgCount
			// 
			this.nAvgCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nAvgCount.Location = new System.Drawing.Point(40, 56);
			this.nAvgCount.Maximum = new System.Decimal(new int[] {
																	  256,
																	  0,
																	  0,
																	  0});
			this.nAvgCount.Name = "nAvgCount";
			this.nAvgCount.Size = new System.Drawing.Size(80, 20);
			this.nAvgCount.TabIndex = 18;
			this.nAvgCount.ValueChanged += new System.EventHandler(this.nAvgCount_ValueChanged);
			// 
			// lblAverages
			// 
			this.lblAverages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAverages.Location = new System.Drawing.Point(8, 56);
			this.lblAverages.Name = "lblAverages";
			this.lblAverages.Size = new System.Drawing.Size(32, 16);
			this.lblAverages.TabIndex = 17;
			this.lblAverages.Text = "Avg:";
			// 
			// nBNCThresh
			// 
			this.nBNCThresh.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
			this.nBNCThresh.DecimalPlaces = 2;
			this.nBNCThresh.Increment = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 131072});
			this.nBNCThresh.Location = new System.Drawing.Point(40, 24);
			this.nBNCThresh.Maximum = new System.Decimal(new int[] {
																	   4,
																	   0,
																	   0,
																	   0});
			this.nBNCThresh.Minimum = new System.Decimal(new int[] {
																	   4,
																	   0,
																	   0,
																	   -2147483648});
			this.nBNCThresh.Name = "nBNCThresh";
			this.nBNCThresh.Size = new System.Drawing.Size(80, 20);
			this.nBNCThresh.TabIndex = 15;
			this.nBNCThresh.ValueChanged += new System.EventHandler(this.nBNCThresh_ValueChanged);
			// 
			// lblBNCThresh
			// 
			this.lblBNCThresh.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
			this.lblBNCThresh.Location = new System.Drawing.Point(8, 27);
			this.lblBNCThresh.Name = "lblBNCThresh";
			this.lblBNCThresh.Size = new System.Drawing.Size(32, 16);
			this.lblBNCThresh.TabIndex = 16;
			this.lblBNCThresh.Text = "Thr:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 76);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 16);
			this.label4.TabIndex = 10;
			this.label4.Text = "Trig Mode";
			// 
			// cbTrigMode
			// 
			this.cbTrigMode.Location = new System.Drawing.Point(8, 91);
			this.cbTrigMode.Name = "cbTrigMode";
			this.cbTrigMode.Size = new System.Drawing.Size(123, 21);
			this.cbTrigMode.TabIndex = 9;
			this.cbTrigMode.SelectedIndexChanged += new System.EventHandler(this.cbTrigMode_SelectedIndexChanged);
			// 
			// cbSampRate
			// 
			this.cbSampRate.Location = new System.Drawing.Point(8, 48);
			this.cbSampRate.Name = "cbSampRate";
			this.cbSampRate.Size = new System.Drawing.Size(123, 21);
			this.cbSampRate.TabIndex = 7;
			this.cbSampRate.SelectedIndexChanged += new System.EventHandler(this.cbSampRate_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Sample Rate";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lChannel);
			this.groupBox1.Controls.Add(this.cbChannel);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.nFineGain);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.ndB);
			this.groupBox1.Controls.Add(this.cbUsedB);
			this.groupBox1.Controls.Add(this.cbInputRange);
			this.groupBox1.Controls.Add(this.label17);
			this.groupBox1.Controls.Add(this.nADOffsetA);
			this.groupBox1.Controls.Add(this.label19);
			this.groupBox1.Controls.Add(this.nInputOffsetA);
			this.groupBox1.Controls.Add(this.label20);
			this.groupBox1.Location = new System.Drawing.Point(5, 57);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(140, 145);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// lChannel
			// 
			this.lChannel.Location = new System.Drawing.Point(8, 11);
			this.lChannel.Name = "lChannel";
			this.lChannel.Size = new System.Drawing.Size(115, 16);
			this.lChannel.TabIndex = 11;
			this.lChannel.Text = "Channel";
			// 
			// cbChannel
			// 
			this.cbChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbChannel.FormattingEnabled = true;
			this.cbChannel.Items.AddRange(new object[] {
														   "Channel A",
														   "Channel B"});
			this.cbChannel.Location = new System.Drawing.Point(8, 29);
			this.cbChannel.Name = "cbChannel";
			this.cbChannel.Size = new System.Drawing.Size(122, 21);
			this.cbChannel.TabIndex = 12;
			this.cbChannel.SelectedIndexChanged += new System.EventHandler(this.cbChannel_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 97);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = "Fine Gain";
			// 
			// nFineGain
			// 
			this.nFineGain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nFineGain.Increment = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.nFineGain.Location = new System.Drawing.Point(104, 123);
			this.nFineGain.Maximum = new System.Decimal(new int[] {
																	  256,
																	  0,
																	  0,
																	  0});
			this.nFineGain.Name = "nFineGain";
			this.nFineGain.Size = new System.Drawing.Size(32, 20);
			this.nFineGain.TabIndex = 7;
			this.nFineGain.ValueChanged += new System.EventHandler(this.nFineGain_ValueChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "2 dB";
			// 
			// ndB
			// 
			this.ndB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ndB.Location = new System.Drawing.Point(96, 51);
			this.ndB.Maximum = new System.Decimal(new int[] {
																23,
																0,
																0,
																0});
			this.ndB.Name = "ndB";
			this.ndB.Size = new System.Drawing.Size(40, 20);
			this.ndB.TabIndex = 5;
			this.ndB.ValueChanged += new System.EventHandler(this.ndB_ValueChanged);
			// 
			// cbUsedB
			// 
			this.cbUsedB.Location = new System.Drawing.Point(8, 37);
			this.cbUsedB.Name = "cbUsedB";
			this.cbUsedB.Size = new System.Drawing.Size(120, 16);
			this.cbUsedB.TabIndex = 4;
			this.cbUsedB.Text = "Use dB Gain";
			this.cbUsedB.UseVisualStyleBackColor = true;
			this.cbUsedB.CheckedChanged += new System.EventHandler(this.cbUsedB_CheckedChanged);
			// 
			// cbInputRange
			// 
			this.cbInputRange.Items.AddRange(new object[] {
															  "2 V",
															  "1 V",
															  "500 mV",
															  "250 mV",
															  "200 mV",
															  "125 mV"});
			this.cbInputRange.Location = new System.Drawing.Point(8, 75);
			this.cbInputRange.Name = "cbInputRange";
			this.cbInputRange.Size = new System.Drawing.Size(121, 21);
			this.cbInputRange.TabIndex = 3;
			this.cbInputRange.SelectedIndexChanged += new System.EventHandler(this.cbInputRange_ValueChanged);
			// 
			// label17
			// 
			this.label17.ForeColor = System.Drawing.Color.Black;
			this.label17.Location = new System.Drawing.Point(8, 101);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(80, 16);
			this.label17.TabIndex = 31;
			this.label17.Text = "ADC Offset";
			// 
			// nADOffsetA
			// 
			this.nADOffsetA.Location = new System.Drawing.Point(104, 99);
			this.nADOffsetA.Maximum = new System.Decimal(new int[] {
																	   2047,
																	   0,
																	   0,
																	   0});
			this.nADOffsetA.Minimum = new System.Decimal(new int[] {
																	   2047,
																	   0,
																	   0,
																	   -2147483648});
			this.nADOffsetA.Name = "nADOffsetA";
			this.nADOffsetA.Size = new System.Drawing.Size(32, 20);
			this.nADOffsetA.TabIndex = 30;
			this.nADOffsetA.ValueChanged += new System.EventHandler(this.nADOffsetA_ValueChanged);
			// 
			// label19
			// 
			this.label19.ForeColor = System.Drawing.Color.Black;
			this.label19.Location = new System.Drawing.Point(8, 125);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(88, 16);
			this.label19.TabIndex = 29;
			this.label19.Text = "Input Offset";
			// 
			// nInputOffsetA
			// 
			this.nInputOffsetA.Location = new System.Drawing.Point(104, 123);
			this.nInputOffsetA.Maximum = new System.Decimal(new int[] {
																		  4095,
																		  0,
																		  0,
																		  0});
			this.nInputOffsetA.Minimum = new System.Decimal(new int[] {
																		  4095,
																		  0,
																		  0,
																		  -2147483648});
			this.nInputOffsetA.Name = "nInputOffsetA";
			this.nInputOffsetA.Size = new System.Drawing.Size(32, 20);
			this.nInputOffsetA.TabIndex = 28;
			this.nInputOffsetA.ValueChanged += new System.EventHandler(this.nInputOffsetA_ValueChanged);
			// 
			// label20
			// 
			this.label20.ForeColor = System.Drawing.Color.Black;
			this.label20.Location = new System.Drawing.Point(8, 59);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(88, 16);
			this.label20.TabIndex = 27;
			this.label20.Text = "Input Range";
			// 
			// gbEncoder
			// 
			this.gbEncoder.Controls.Add(this.nLowerLimit);
			this.gbEncoder.Controls.Add(this.label8);
			this.gbEncoder.Controls.Add(this.nInc);
			this.gbEncoder.Controls.Add(this.label9);
			this.gbEncoder.Controls.Add(this.nUpperLimit);
			this.gbEncoder.Controls.Add(this.label10);
			this.gbEncoder.Location = new System.Drawing.Point(5, 483);
			this.gbEncoder.Name = "gbEncoder";
			this.gbEncoder.Size = new System.Drawing.Size(140, 60);
			this.gbEncoder.TabIndex = 26;
			this.gbEncoder.TabStop = false;
			// 
			// nLowerLimit
			// 
			this.nLowerLimit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nLowerLimit.Location = new System.Drawing.Point(80, 15);
			this.nLowerLimit.Maximum = new System.Decimal(new int[] {
																		0,
																		0,
																		0,
																		0});
			this.nLowerLimit.Name = "nLowerLimit";
			this.nLowerLimit.Size = new System.Drawing.Size(56, 20);
			this.nLowerLimit.TabIndex = 24;
			this.nLowerLimit.ValueChanged += new System.EventHandler(this.nLowerLimit_ValueChanged);
			// 
			// label8
			// 
			this.label8.ForeColor = System.Drawing.Color.Black;
			this.label8.Location = new System.Drawing.Point(8, 16);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(64, 16);
			this.label8.TabIndex = 15;
			this.label8.Text = "Lower Limit";
			// 
			// nInc
			// 
			this.nInc.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nInc.Location = new System.Drawing.Point(80, 39);
			this.nInc.Maximum = new System.Decimal(new int[] {
																 0,
																 0,
																 0,
																 0});
			this.nInc.Name = "nInc";
			this.nInc.Size = new System.Drawing.Size(56, 20);
			this.nInc.TabIndex = 22;
			this.nInc.ValueChanged += new System.EventHandler(this.nInc_ValueChanged);
			// 
			// label9
			// 
			this.label9.ForeColor = System.Drawing.Color.Black;
			this.label9.Location = new System.Drawing.Point(8, 40);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(64, 16);
			this.label9.TabIndex = 16;
			this.label9.Text = "Increment";
			// 
			// nUpperLimit
			// 
			this.nUpperLimit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nUpperLimit.Location = new System.Drawing.Point(80, 63);
			this.nUpperLimit.Maximum = new System.Decimal(new int[] {
																		0,
																		0,
																		0,
																		0});
			this.nUpperLimit.Name = "nUpperLimit";
			this.nUpperLimit.Size = new System.Drawing.Size(56, 20);
			this.nUpperLimit.TabIndex = 23;
			this.nUpperLimit.ValueChanged += new System.EventHandler(this.nUpperLimit_ValueChanged);
			// 
			// label10
			// 
			this.label10.ForeColor = System.Drawing.Color.Black;
			this.label10.Location = new System.Drawing.Point(8, 64);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(64, 16);
			this.label10.TabIndex = 17;
			this.label10.Text = "Upper Limit";
			// 
			// chkDTEnable
			// 
			this.chkDTEnable.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkDTEnable.Location = new System.Drawing.Point(14, 352);
			this.chkDTEnable.Name = "chkDTEnable";
			this.chkDTEnable.Size = new System.Drawing.Size(120, 16);
			this.chkDTEnable.TabIndex = 13;
			this.chkDTEnable.Text = "Dual Trigger Enable";
			this.chkDTEnable.UseVisualStyleBackColor = true;
			this.chkDTEnable.CheckedChanged += new System.EventHandler(this.chkDTEnable_CheckedChanged);
			// 
			// AL8xGTAcqControl
			// 
			this.Controls.Add(this.gbBorder);
			this.Name = "AL8xGTAcqControl";
			this.Size = new System.Drawing.Size(155, 551);
			this.gbBorder.ResumeLayout(false);
			this.gbBorder.PerformLayout();
			this.grpDualTrigger.ResumeLayout(false);
			this.grpDualTrigger.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nDTSigDelay2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nDTTrigDelay2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nDTSigDelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nDTTrigDelay)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nMTHoldoff)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nBNCThresh)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nFineGain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ndB)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nADOffsetA)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nInputOffsetA)).EndInit();
			this.gbEncoder.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nLowerLimit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nInc)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nUpperLimit)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns the live object the handlers edit, so callers see later UI changes through it.
		/// </summary>
		public AcqParams AcqParams
		{
			get{return	_AP;}
		}

		/// <summary>
		/// Same order as the cbSampRate items, so a selected index maps directly to a rate.
		/// </summary>
		private Frequency[] sampleRates;
		public string ConfigNodeName
		{
			set{_ConfigNodeName = value;}
			get{return _ConfigNodeName;}
		}

		/// <summary>
		/// Rebuilds the rate list from the board's capabilities and selects the first entry, which
		/// fires cbSampRate_SelectedIndexChanged and writes that rate into _AP.
		/// </summary>
		public void UpdateSampleRates(bool OneChan)
		{
			int currentSampleRateIDX = 0;
			cbSampRate.Items.Clear();
			Capabilities cap = board.GetCapabilities;
			sampleRates = new Frequency[cap.SampleRates.Length];
			for(int i = 0; i < cap.SampleRates.Length; i++)
			{
				sampleRates[i] = cap.SampleRates[i];
			}

			for(int i = 0; i < sampleRates.Length; i++)
			{
				// Shown as MHz with two decimals, for example 100 becomes "100.00".
				cbSampRate.Items.Add(sampleRates[i].MHz.ToString("F2"));
			}
			cbSampRate.SelectedIndex = currentSampleRateIDX;
		}


		public void Init(AL8xGT board)
		{
			this.board = board;
			// _AP must exist before UpdateSampleRates and the trigger selection below, because
			// both fire handlers that write into it.
			_AP = new AcqParams_AL8xGT();

			// Group box caption is the board type followed by its serial number.
			this.gbBorder.Text = board.BoardType + " " + board.SerialNumber.ToString();
			//
			//Sample Rate
			//
			UpdateSampleRates(true);
		
			//
			//Triggering
			//
			cbTrigMode.Items.Add("Auto-Software");
			// Item positions are the indexes switched on in cbTrigMode_SelectedIndexChanged and
			// saved as "Trigger" in XML, so inserting or reordering entries changes what saved
			// files mean.
			cbTrigMode.Items.Add("External(BNC)+");
			cbTrigMode.Items.Add("External(BNC)-");
			cbTrigMode.Items.Add("Internal(SMC)+");
			cbTrigMode.Items.Add("Internal(SMC)-");
			cbTrigMode.Items.Add("A_Threshold+");
			cbTrigMode.Items.Add("A_Threshold-");
			cbTrigMode.Items.Add("B_Threshold+");
			cbTrigMode.Items.Add("B_Threshold-");
			cbTrigMode.Items.Add("Encoder AB");			
			cbTrigMode.Items.Add("Encoder CW");
			cbTrigMode.Items.Add("Enc Custom");
			cbTrigMode.Items.Add("Manual"); 
			// Fires the trigger handler, which sets TrigMode to "SW".
			cbTrigMode.SelectedIndex = 0;

			//
			//Average
			//
			_AP.MultiTriggerCount = 0;
			_AP.ApplyWaveFormFIRFilter = false;

			ChanParams_AL8xGT cp;
			// Assumes every channel entry is a ChanParams_AL8xGT; each gets the same range, zero
			// ADC offset and an empty gain profile.
			foreach(ChanParams cp1 in _AP.ChanParams)
			{
				cp = (ChanParams_AL8xGT)cp1;
				cp.InputRange = new Voltage(1);
				cp.ADOffset = 0;
				cp.TGC.GainProfile = new Voltage[]{};
			}


			// The designer left these limits at a maximum of 0; widening them to the int range
			// keeps the (int) casts in their handlers in range.
			nLowerLimit.Minimum = Int32.MinValue;
			nLowerLimit.Maximum = Int32.MaxValue;
			nUpperLimit.Minimum = Int32.MinValue;
			nUpperLimit.Maximum = Int32.MaxValue; 
			// Kept at 32767 so the (short) cast in nInc_ValueChanged cannot overflow.
			nInc.Maximum = 32767;


			// Fires cbChannel_SelectedIndexChanged, loading the shared channel controls from the
			// defaults just written.
			cbChannel.SelectedIndex = 0;
			// Matches the holdoff spinner's designer default of 100.
			_AP.MultiTriggerHoldoff = new Time(100);
		}

		#region IXMLConfig Members
		/// <summary>
		/// Writes global keys plus per-channel keys suffixed with the channel index, for example
		/// "InputRange0" and "InputRange1". Each per-channel value is read from the shared controls
		/// after switching cbChannel to that channel, and the selection is restored afterwards.
		/// Dual-trigger delays, hardware averaging and the channel selection itself are not saved.
		/// </summary>
		public string ToXML()
		{
			Config Params = new Config("<Settings/>");
			int idx;

			Params["SampleRate"] = cbSampRate.SelectedIndex.ToString();
			Params["Trigger"] = cbTrigMode.SelectedIndex.ToString();
			Params["Threshold"] = nBNCThresh.Value.ToString();
			Params["NumWFsToAverage"] = nAvgCount.Value.ToString();
			Params["AlignWFs"] = chkAligned.Checked.ToString();
			Params["DisableAvg"] = cbDisAvg.Checked.ToString();
			Params["MultiTrigger"]= chkMTrigger.Checked.ToString();
			Params["TriggerHoldoff"] = nMTHoldoff.Value.ToString();

			idx = cbChannel.SelectedIndex;

			for(int i=0; i<_AP.ChanParams.Length; i++)
			{
				// Switching reloads the shared controls from this channel's stored parameters, so
				// the reads below reflect channel i.
				cbChannel.SelectedIndex = i;

				string str = i.ToString();
			
				Params["InputRange" + str] = cbInputRange.SelectedIndex.ToString();
				Params["InputOffset" + str] = nInputOffsetA.Value.ToString();
				Params["ADOffset" + str] = nADOffsetA.Value.ToString();
				Params["UsedB" + str] = cbUsedB.Checked.ToString();
				Params["StepGain" + str] = ndB.Value.ToString();
				Params["FineGain" + str] = nFineGain.Value.ToString();
				// The description keys are written for readability only; FromXML never reads them.
				Params["InputRange_Description" + str]   = cbInputRange.Text;
			}

			cbChannel.SelectedIndex = idx;

			Params["EncLowerLimit"] = nLowerLimit.Value.ToString();
			Params["EncUpperLimit"] = nUpperLimit.Value.ToString();
			Params["EncInc"] = nInc.Value.ToString();

			Params["SampleRate_Description"] = cbSampRate.Text;
			Params["Trigger_Description"] = cbTrigMode.Text;

			string ret = "<" + ConfigNodeName + ">" + Params.ToXML() + "</" + ConfigNodeName + ">";

			return ret;
		}

		/// <summary>
		/// Configure this object from the XML text
		/// </summary>
		/// <param name="XMLText"></param>
		private delegate void delegateFromXML(string XMLText);
		/// <summary>
		/// Needs Init first. When called off the UI thread it re-invokes itself through cbSampRate
		/// and returns. It reads the first Settings element anywhere in the text. Each key is
		/// applied in its own try block, so a missing or invalid key, or a value outside a
		/// spinner's range, either leaves that control unchanged or applies the fallback in the
		/// catch. Values go through the controls so their handlers update _AP.
		/// </summary>
		public void FromXML(string XMLText)
		{
			if(board == null)
			{
				throw(new System.ApplicationException("<AL8xGTAcqControl.FromXML> Board is not yet Initilazed"));
			}
			if(cbSampRate.InvokeRequired)
			{
				delegateFromXML dele = new delegateFromXML(FromXML);
				cbSampRate.Invoke(dele,new object[]{XMLText});
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(XMLText);
			XmlNode Params = doc.SelectSingleNode("//Settings");

			Config Param = new Config(Params.OuterXml);

			try{cbSampRate.SelectedIndex = Convert.ToInt32(Param["SampleRate"]);}catch{}
			try{cbTrigMode.SelectedIndex = Convert.ToInt32(Param["Trigger"]);}catch{}
			try{nBNCThresh.Value = Convert.ToDecimal(Param["Threshold"]);}catch{}
			// A missing count falls back to the spinner minimum, 0.
			try{nAvgCount.Value = Convert.ToDecimal(Param["NumWFsToAverage"]);}catch{nAvgCount.Value = nAvgCount.Minimum;}
			try{chkAligned.Checked = bool.Parse(Param["AlignWFs"]);}catch{chkAligned.Checked = false;}
			try
			{
				nMTHoldoff.Value = Convert.ToDecimal(Param["TriggerHoldoff"]);
				_AP.MultiTriggerHoldoff = new Time((double)nMTHoldoff.Value);
			}
			catch{nMTHoldoff.Value = nMTHoldoff.Minimum;}
			try{chkMTrigger.Checked = bool.Parse(Param["MultiTrigger"]);}catch{chkMTrigger.Checked = false;}
			
			//
			//channel settings
			//
			//Store the Channel Selector index
			int channelIndex = cbChannel.SelectedIndex;

			//Load the Channel settings for Channel A
			//This defines the defaults for all channels
			//this is neccesary for backwards compatability
			cbChannel.SelectedIndex = 0;
			// result becomes true when the unsuffixed "InputRange" key is absent or invalid, and
			// the other unsuffixed channel keys are then skipped.
			bool result = false;
			try{cbInputRange.SelectedIndex = Int32.Parse(Param["InputRange"]);}catch{result = true;}
			if(!result)
			{
				try{nInputOffsetA.Value   = Convert.ToDecimal(Param["InputOffset"]);}catch{}
				try{nADOffsetA.Value      = Convert.ToDecimal(Param["ADOffset"]);}catch{}
				try{cbUsedB.Checked       = Boolean.Parse(Param["UsedB"]);}catch{cbUsedB.Checked = false;}
				try{ndB.Value             = Convert.ToDecimal(Param["StepGain"]);}catch{}
				try{nFineGain.Value       = Convert.ToDecimal(Param["FineGain"]);}catch{}
			}

			//Load channel settings for each of the chanels (overiding the setting for A if they exist)
			for(int i=0; i<_AP.ChanParams.Length; i++)
			{
				cbChannel.SelectedIndex = i;

				string str = i.ToString();

				// Suffixed keys override the channel-0 values loaded above; a channel with none
				// keeps whatever its controls were set to.
				try{cbInputRange.SelectedIndex = Int32.Parse(Param["InputRange" + str]);}catch{}
				try{nInputOffsetA.Value   = Convert.ToDecimal(Param["InputOffset" + str]);}catch{}
				try{nADOffsetA.Value      = Convert.ToDecimal(Param["ADOffset"    + str]);}catch{}
				try{cbUsedB.Checked       = Boolean.Parse(Param["UsedB" + str]);}catch{cbUsedB.Checked = false;}
				try{ndB.Value             = Convert.ToDecimal(Param["StepGain" + str]);}catch{}
				try{nFineGain.Value       = Convert.ToDecimal(Param["FineGain" + str]);}catch{}
			}

			//Set the channel selector back
			cbChannel.SelectedIndex = channelIndex;

			try{nLowerLimit.Value  = Convert.ToDecimal(Param["EncLowerLimit"]);}catch{}
			try{nUpperLimit.Value  = Convert.ToDecimal(Param["EncUpperLimit"]);}catch{}
			try{nInc.Value         = Convert.ToDecimal(Param["EncInc"]);}catch{}

			// A missing or invalid value clears the checkbox.
			try{cbDisAvg.Checked  = Boolean.Parse(Param["DisableAvg"]);}catch{cbDisAvg.Checked = false;}
		}
		#endregion
		
		private void cbSampRate_SelectedIndexChanged(object sender, EventArgs e)
		{
			Capabilities cap = board.GetCapabilities;
			// A selection of -1 would index outside sampleRates.
			_AP.SampleRate = sampleRates[cbSampRate.SelectedIndex];
		}

		private void cbTrigMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// "+" entries set polarity 1 and "-" entries set 0. The software and manual modes
			// leave TriggerPol as it was. The encoder entries also choose the encoder mode.
			switch(cbTrigMode.SelectedIndex)
			{
				case 0: //Auto-Software
					_AP.TrigMode = "SW";
				break;
				case 1://External(BNC)+
					_AP.TrigMode = "BNC";
					_AP.TriggerPol = 1;
				break;
				case 2://External(BNC)-
					_AP.TrigMode = "BNC";
					_AP.TriggerPol = 0;
				break;
				case 3://Internal(SMC)+
					_AP.TrigMode = "SMC";
					_AP.TriggerPol = 1;
				break;
				case 4://Internal(SMC)-
					_AP.TrigMode = "SMC";
					_AP.TriggerPol = 0;
				break;
				case 5://A_Threshold+
					_AP.TrigMode = "A_Threshold";
					_AP.TriggerPol = 1;
				break;
				case 6://A_Threshold-
					_AP.TrigMode = "A_Threshold";
					_AP.TriggerPol = 0;
				break;
				case 7://B_Threshold+
					_AP.TrigMode = "B_Threshold";
					_AP.TriggerPol = 1;
				break;
				case 8://B_Threshold-
					_AP.TrigMode = "B_Threshold";
					_AP.TriggerPol = 0;
				break;
				case 9://Encoder AB					
					_AP.TrigMode = "Encoder";
					_AP.TriggerPol = 1;
					_AP.EncTrigger.Mode = nsNorriRix.nsAPI.EncTrigger.eEncoderMode.StepDirection;
				break;
				case 10://Encoder CW
					_AP.TrigMode = "Encoder";
					_AP.TriggerPol = 1;
					_AP.EncTrigger.Mode = nsNorriRix.nsAPI.EncTrigger.eEncoderMode.CWCCW;
				break;
				case 11://Enc Custom
					_AP.TrigMode = "Advanced";
					_AP.AdvancedTriggerValue = 0x3B0B;
					_AP.TriggerPol = 1;
					_AP.EncTrigger.Mode = nsNorriRix.nsAPI.EncTrigger.eEncoderMode.StepDirection;
				break;
				case 12://Manual
					_AP.TrigMode = "Manual";
				break;
			}
		}

		/// <summary>
		/// The same threshold goes to the BNC threshold and to every channel's signal threshold,
		/// not only the selected channel.
		/// </summary>
		private void nBNCThresh_ValueChanged(object sender, System.EventArgs e)
		{
			Voltage v = new Voltage();
			v.V = (double)nBNCThresh.Value;
			_AP.BNCThreshold = v;
			for(int i=0; i<_AP.ChanParams.Length; i++)
			{
				_AP.ChanParams[i].SignalThreshold = v;
			}
		}

		/// <summary>
		/// Copies the selected channel's stored values into the shared controls, and each
		/// assignment fires that control's handler, which writes back to the same channel. A range
		/// that is not one of the six listed mV values leaves the range selection unchanged.
		/// </summary>
		private void SetChanParamControlsFromAP()
		{
			int idx = cbChannel.SelectedIndex;
			ChanParams_AL8xGT cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
			
			switch((int)cp.InputRange.mV)
			{
				case 2000 :
					cbInputRange.SelectedIndex = 0;
					break;
				case 1000 :
					cbInputRange.SelectedIndex = 1;
					break;
				case 500 :
					cbInputRange.SelectedIndex = 2;
					break;
				case 250 :
					cbInputRange.SelectedIndex = 3;
					break;
				case 200 :
					cbInputRange.SelectedIndex = 4;
					break;
				case 125 :
					cbInputRange.SelectedIndex = 5;
					break;
			}

			nInputOffsetA.Value   = cp.InputOffset;
			nADOffsetA.Value      = cp.ADOffset;
			cbUsedB.Checked       = cp.UsedBGain;
			// StepGain is stored offset by 8: a StepGain of 15 shows 7, and anything at or below 8
			// shows 0.
			if(cp.StepGain > 8)
				ndB.Value = cp.StepGain - 8;
			else
				ndB.Value = 0;


			// Inverse of nFineGain_ValueChanged: a stored 2272 gives 2272/8 = 284, and 384 - 284 =
			// 100.
			if(cp.FineGain == 0)
				nFineGain.Value = 0;
			else
				nFineGain.Value = -1*((cp.FineGain/8) - 384);

		}

		/// <summary>
		/// Any index outside 0 to 5, such as -1, leaves v at its default value.
		/// </summary>
		private  void cbInputRange_ValueChanged(object sender, System.EventArgs e)
		{
			int idx = cbChannel.SelectedIndex;
            nsNorriRix.nsAPI.Voltage v;
            v = default(nsNorriRix.nsAPI.Voltage);

			switch(cbInputRange.SelectedIndex)
			{
				case 0 :
					v.mV = 2000;
					break;
				case 1 :
					v.mV = 1000;
					break;
				case 2 :
					v.mV = 500;
					break;
				case 3 :
					v.mV = 250;
					break;
				case 4 :
					v.mV = 200;
					break;
				case 5 :
					v.mV = 125;
					break;
			}

			_AP.ChanParams[idx].InputRange = v;
		}

		private void nInputOffsetA_ValueChanged(object sender, System.EventArgs e)
		{
			int idx = cbChannel.SelectedIndex;
			ChanParams_AL8xGT cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
			// The spinner range of ±4095 fits in a short.
			cp.InputOffset = (short)nInputOffsetA.Value;
		}

		private void nADOffsetA_ValueChanged(object sender, System.EventArgs e)
		{
			int idx = cbChannel.SelectedIndex;
			ChanParams_AL8xGT cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
			cp.ADOffset = (short)nADOffsetA.Value;
		}

		/// <summary>
		/// dB gain mode disables the range selector and enables the dB and fine-gain spinners;
		/// unchecking reverses this.
		/// </summary>
		private void cbUsedB_CheckedChanged(object sender, System.EventArgs e)
		{
			int idx = cbChannel.SelectedIndex;
			ChanParams_AL8xGT cp;
			if(cbUsedB.Checked)
			{
				cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
				cp.UsedBGain = true;
				cbInputRange.Enabled = false;
				ndB.Enabled = true;
				nFineGain.Enabled = true;
			}
			else
			{
				cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
				cp.UsedBGain = false;
				cbInputRange.Enabled = true;
				ndB.Enabled = false;
				nFineGain.Enabled = false;
			}
		}

		private void ndB_ValueChanged(object sender, System.EventArgs e)
		{
			int idx = cbChannel.SelectedIndex;
			ChanParams_AL8xGT cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
			// The spinner's 0 to 23 becomes a StepGain of 8 to 31.
			cp.StepGain = (short)ndB.Value + 8;
		}

		private void nFineGain_ValueChanged(object sender, System.EventArgs e)
		{
			int idx = cbChannel.SelectedIndex;
			ChanParams_AL8xGT cp = (ChanParams_AL8xGT)_AP.ChanParams[idx];
			// Fine gain is stored inverted and scaled by 8: a control value of 0 gives 3072 and
			// 256 gives 1024.
			cp.FineGain = (short)((384-nFineGain.Value)*8);
		}

		private void nLowerLimit_ValueChanged(object sender, System.EventArgs e)
		{
			_AP.EncTrigger.LowerLimitPosition = (int)nLowerLimit.Value;
		}

		private void nUpperLimit_ValueChanged(object sender, System.EventArgs e)
		{
			_AP.EncTrigger.UpperLimitPosition = (int)nUpperLimit.Value;
		}

		private void nInc_ValueChanged(object sender, System.EventArgs e)
		{
			_AP.EncTrigger.Increment = (short)nInc.Value;
		}

		/// <summary>
		/// The count is used as the average count and, while multi-trigger is on, also as the
		/// trigger count.
		/// </summary>
		private void nAvgCount_ValueChanged(object sender, System.EventArgs e)
		{
			_AP.NumberOfResultsToAverage = (int)nAvgCount.Value;
			if(chkMTrigger.Checked)
			{
				_AP.MultiTriggerCount = (int)nAvgCount.Value;
			}
			else
			{
				_AP.MultiTriggerCount = 0;
			}
		}
				
		private void chkAligned_CheckedChanged(object sender, System.EventArgs e)
		{
			_AP.AlignedAveraging = chkAligned.Checked;
		}

		private void cbDisAvg_CheckedChanged(object sender, System.EventArgs e)
		{
			_AP.DisableAveraging = cbDisAvg.Checked;
		}

		private void chkMTrigger_CheckedChanged(object sender, System.EventArgs e)
		{
			// Keeps MultiTriggerCount in step with the current average count when the checkbox
			// toggles.
			if(chkMTrigger.Checked)
			{
				_AP.MultiTriggerCount = _AP.NumberOfResultsToAverage;
			}
			else
			{
				_AP.MultiTriggerCount = 0;
			}
		}

		private void nMTHoldoff_ValueChanged(object sender, System.EventArgs e)
		{
			_AP.MultiTriggerHoldoff = new Time((double)nMTHoldoff.Value);
		}

		private void cbChannel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			SetChanParamControlsFromAP();
		}

		/// <summary>
		/// Changes only visibility; the values already in _AP stay in effect.
		/// </summary>
		public void ShowHideAvgParams(bool Show)
		{
			lblAverages.Visible = Show;
			nAvgCount.Visible = Show;
			chkAligned.Visible = Show;
			cbDisAvg.Visible = Show;
			chkMTrigger.Visible = Show;
			lblMTHoldoff.Visible = Show;
			nMTHoldoff.Visible = Show;
		}

		/// <summary>
		/// Hiding the selector leaves the shared controls editing whichever channel is currently
		/// selected.
		/// </summary>
		public void ShowHideChanParams(bool Show)
		{
			lChannel.Visible = Show;
			cbChannel.Visible = Show;
		}

		private void chkHWAvg_CheckedChanged(object sender, System.EventArgs e)
		{
			// Not saved by ToXML, so it resets to the checkbox state on the next load.
			if(chkHWAvg.Checked)
				_AP.AveragingMode = AcqParams.eAveragingMode.Hardware;
			else
				_AP.AveragingMode = AcqParams.eAveragingMode.Software;
		}

		private void chkDTEnable_CheckedChanged(object sender, System.EventArgs e)
		{
            _AP.EncTrigger.EnableDualTrigger = chkDTEnable.Checked;
		}

		/// <summary>
		/// The spinners map crosswise: Trig Delay goes to delay 1, Sig Delay to delay 2, Trig Delay
		/// 2 to delay 3 and Sig Delay 2 to delay 4. Each steps by 16 up to 1310700.
		/// </summary>
		private void nDTTrigDelay_ValueChanged(object sender, System.EventArgs e)
		{
            _AP.EncTrigger.DualTriggerDelay1 = (int)nDTTrigDelay.Value;
		}

		private void nDTTrigDelay2_ValueChanged(object sender, System.EventArgs e)
		{
            _AP.EncTrigger.DualTriggerDelay3 = (int)nDTTrigDelay2.Value;
		}

		private void nDTSigDelay_ValueChanged(object sender, System.EventArgs e)
		{
            _AP.EncTrigger.DualTriggerDelay2 = (int)nDTSigDelay.Value;
		}

		private void nDTSigDelay2_ValueChanged(object sender, System.EventArgs e)
		{
            _AP.EncTrigger.DualTriggerDelay4 = (int)nDTSigDelay2.Value;
		}



	}
}
