namespace nsCyvaBex
{
    partial class AL4108AcqControl
    {
        public System.Windows.Forms.NumericUpDown nLowerLimit;
        public System.Windows.Forms.NumericUpDown nInc;
        public System.Windows.Forms.NumericUpDown nUpperLimit;
        public System.Windows.Forms.GroupBox gbBorder;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label17;
        public System.Windows.Forms.NumericUpDown nADOffsetA;
        private System.Windows.Forms.Label label19;
        public System.Windows.Forms.NumericUpDown nInputOffsetA;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.NumericUpDown nBNCThresh;
        private System.Windows.Forms.Label lblBNCThresh;
        private System.Windows.Forms.Label label4;
        public System.Windows.Forms.ComboBox cbTrigMode;
        public System.Windows.Forms.ComboBox cbSampRate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox gbEncoder;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        public System.Windows.Forms.ComboBox cbInputRange;
        public System.Windows.Forms.NumericUpDown nMTHoldoff;
        private System.Windows.Forms.Label lblMTHoldoff;
        public System.Windows.Forms.NumericUpDown nAvgCount;
        private System.Windows.Forms.Label lblAverages;
        private System.Windows.Forms.CheckBox chkAligned;
        private System.Windows.Forms.CheckBox chkMTrigger;
        private System.Windows.Forms.CheckBox cbDisAvg;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cbChannel;
        private System.Windows.Forms.GroupBox groupBox3;
        public System.Windows.Forms.CheckBox cbUseProfile;
        private System.Windows.Forms.Button bProfile;
        public System.Windows.Forms.CheckBox cbFilter;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.NumericUpDown nTGCDuration;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.NumericUpDown nTGCOffset;
        private System.Windows.Forms.Label label6;
        public System.Windows.Forms.NumericUpDown nTGCEndGain;
        public System.Windows.Forms.CheckBox cbTGCEnable;

        private System.ComponentModel.Container components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AL4108AcqControl));
            this.gbBorder = new System.Windows.Forms.GroupBox();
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
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cbUseProfile = new System.Windows.Forms.CheckBox();
            this.bProfile = new System.Windows.Forms.Button();
            this.cbFilter = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nTGCDuration = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.nTGCOffset = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.nTGCEndGain = new System.Windows.Forms.NumericUpDown();
            this.cbTGCEnable = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cbChannel = new System.Windows.Forms.ComboBox();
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
            this.gbBorder.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nMTHoldoff)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nBNCThresh)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nTGCDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nTGCOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nTGCEndGain)).BeginInit();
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
            this.gbBorder.Controls.Add(this.groupBox2);
            this.gbBorder.Controls.Add(this.groupBox1);
            this.gbBorder.Controls.Add(this.gbEncoder);
            resources.ApplyResources(this.gbBorder, "gbBorder");
            this.gbBorder.Name = "gbBorder";
            this.gbBorder.TabStop = false;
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
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // cbDisAvg
            // 
            resources.ApplyResources(this.cbDisAvg, "cbDisAvg");
            this.cbDisAvg.Name = "cbDisAvg";
            this.cbDisAvg.UseVisualStyleBackColor = true;
            this.cbDisAvg.CheckedChanged += new System.EventHandler(this.cbDisAvg_CheckedChanged);
            // 
            // chkMTrigger
            // 
            resources.ApplyResources(this.chkMTrigger, "chkMTrigger");
            this.chkMTrigger.Name = "chkMTrigger";
            this.chkMTrigger.UseVisualStyleBackColor = true;
            this.chkMTrigger.CheckedChanged += new System.EventHandler(this.chkMTrigger_CheckedChanged);
            // 
            // chkAligned
            // 
            resources.ApplyResources(this.chkAligned, "chkAligned");
            this.chkAligned.Name = "chkAligned";
            this.chkAligned.UseVisualStyleBackColor = true;
            this.chkAligned.CheckedChanged += new System.EventHandler(this.chkAligned_CheckedChanged);
            // 
            // nMTHoldoff
            // 
            this.nMTHoldoff.DecimalPlaces = 2;
            this.nMTHoldoff.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            resources.ApplyResources(this.nMTHoldoff, "nMTHoldoff");
            this.nMTHoldoff.Maximum = new decimal(new int[] {
            200000,
            0,
            0,
            0});
            this.nMTHoldoff.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nMTHoldoff.Name = "nMTHoldoff";
            this.nMTHoldoff.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nMTHoldoff.ValueChanged += new System.EventHandler(this.nMTHoldoff_ValueChanged);
            // 
            // lblMTHoldoff
            // 
            resources.ApplyResources(this.lblMTHoldoff, "lblMTHoldoff");
            this.lblMTHoldoff.Name = "lblMTHoldoff";
            // 
            // nAvgCount
            // 
            resources.ApplyResources(this.nAvgCount, "nAvgCount");
            this.nAvgCount.Maximum = new decimal(new int[] {
            256,
            0,
            0,
            0});
            this.nAvgCount.Name = "nAvgCount";
            this.nAvgCount.ValueChanged += new System.EventHandler(this.nAvgCount_ValueChanged);
            // 
            // lblAverages
            // 
            resources.ApplyResources(this.lblAverages, "lblAverages");
            this.lblAverages.Name = "lblAverages";
            // 
            // nBNCThresh
            // 
            this.nBNCThresh.DecimalPlaces = 2;
            this.nBNCThresh.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            resources.ApplyResources(this.nBNCThresh, "nBNCThresh");
            this.nBNCThresh.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.nBNCThresh.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            -2147483648});
            this.nBNCThresh.Name = "nBNCThresh";
            this.nBNCThresh.ValueChanged += new System.EventHandler(this.nBNCThresh_ValueChanged);
            // 
            // lblBNCThresh
            // 
            resources.ApplyResources(this.lblBNCThresh, "lblBNCThresh");
            this.lblBNCThresh.Name = "lblBNCThresh";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbTrigMode
            // 
            resources.ApplyResources(this.cbTrigMode, "cbTrigMode");
            this.cbTrigMode.Name = "cbTrigMode";
            this.cbTrigMode.SelectedIndexChanged += new System.EventHandler(this.cbTrigMode_SelectedIndexChanged);
            // 
            // cbSampRate
            // 
            resources.ApplyResources(this.cbSampRate, "cbSampRate");
            this.cbSampRate.Name = "cbSampRate";
            this.cbSampRate.SelectedIndexChanged += new System.EventHandler(this.cbSampRate_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.cbChannel);
            this.groupBox1.Controls.Add(this.cbInputRange);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.nADOffsetA);
            this.groupBox1.Controls.Add(this.label19);
            this.groupBox1.Controls.Add(this.nInputOffsetA);
            this.groupBox1.Controls.Add(this.label20);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cbUseProfile);
            this.groupBox3.Controls.Add(this.bProfile);
            this.groupBox3.Controls.Add(this.cbFilter);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.nTGCDuration);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.nTGCOffset);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.nTGCEndGain);
            this.groupBox3.Controls.Add(this.cbTGCEnable);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // cbUseProfile
            // 
            resources.ApplyResources(this.cbUseProfile, "cbUseProfile");
            this.cbUseProfile.ForeColor = System.Drawing.Color.Black;
            this.cbUseProfile.Name = "cbUseProfile";
            this.cbUseProfile.CheckedChanged += new System.EventHandler(this.cbUseProfile_CheckedChanged);
            // 
            // bProfile
            // 
            resources.ApplyResources(this.bProfile, "bProfile");
            this.bProfile.Name = "bProfile";
            this.bProfile.Click += new System.EventHandler(this.bProfile_Click);
            // 
            // cbFilter
            // 
            resources.ApplyResources(this.cbFilter, "cbFilter");
            this.cbFilter.ForeColor = System.Drawing.Color.Black;
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.CheckedChanged += new System.EventHandler(this.cbFilter_CheckedChanged);
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nTGCDuration
            // 
            this.nTGCDuration.DecimalPlaces = 3;
            this.nTGCDuration.Increment = new decimal(new int[] {
            20,
            0,
            0,
            196608});
            resources.ApplyResources(this.nTGCDuration, "nTGCDuration");
            this.nTGCDuration.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nTGCDuration.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            65536});
            this.nTGCDuration.Name = "nTGCDuration";
            this.nTGCDuration.Value = new decimal(new int[] {
            2,
            0,
            0,
            65536});
            this.nTGCDuration.ValueChanged += new System.EventHandler(this.nTGCDuration_ValueChanged);
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // nTGCOffset
            // 
            this.nTGCOffset.DecimalPlaces = 3;
            this.nTGCOffset.Increment = new decimal(new int[] {
            20,
            0,
            0,
            196608});
            resources.ApplyResources(this.nTGCOffset, "nTGCOffset");
            this.nTGCOffset.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nTGCOffset.Minimum = new decimal(new int[] {
            120,
            0,
            0,
            196608});
            this.nTGCOffset.Name = "nTGCOffset";
            this.nTGCOffset.Value = new decimal(new int[] {
            120,
            0,
            0,
            196608});
            this.nTGCOffset.ValueChanged += new System.EventHandler(this.nTGCOffset_ValueChanged);
            // 
            // label6
            // 
            this.label6.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // nTGCEndGain
            // 
            resources.ApplyResources(this.nTGCEndGain, "nTGCEndGain");
            this.nTGCEndGain.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nTGCEndGain.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nTGCEndGain.Name = "nTGCEndGain";
            this.nTGCEndGain.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nTGCEndGain.ValueChanged += new System.EventHandler(this.nTGCEndGain_ValueChanged);
            // 
            // cbTGCEnable
            // 
            resources.ApplyResources(this.cbTGCEnable, "cbTGCEnable");
            this.cbTGCEnable.ForeColor = System.Drawing.Color.Black;
            this.cbTGCEnable.Name = "cbTGCEnable";
            this.cbTGCEnable.CheckedChanged += new System.EventHandler(this.cbTGCEnable_CheckedChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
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
            // cbInputRange
            // 
            this.cbInputRange.Items.AddRange(new object[] {
            resources.GetString("cbInputRange.Items"),
            resources.GetString("cbInputRange.Items1"),
            resources.GetString("cbInputRange.Items2"),
            resources.GetString("cbInputRange.Items3"),
            resources.GetString("cbInputRange.Items4"),
            resources.GetString("cbInputRange.Items5"),
            resources.GetString("cbInputRange.Items6"),
            resources.GetString("cbInputRange.Items7")});
            resources.ApplyResources(this.cbInputRange, "cbInputRange");
            this.cbInputRange.Name = "cbInputRange";
            this.cbInputRange.SelectedIndexChanged += new System.EventHandler(this.cbInputRange_ValueChanged);
            // 
            // label17
            // 
            this.label17.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // nADOffsetA
            // 
            resources.ApplyResources(this.nADOffsetA, "nADOffsetA");
            this.nADOffsetA.Maximum = new decimal(new int[] {
            2047,
            0,
            0,
            0});
            this.nADOffsetA.Minimum = new decimal(new int[] {
            2047,
            0,
            0,
            -2147483648});
            this.nADOffsetA.Name = "nADOffsetA";
            this.nADOffsetA.ValueChanged += new System.EventHandler(this.nADOffsetA_ValueChanged);
            // 
            // label19
            // 
            this.label19.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // nInputOffsetA
            // 
            resources.ApplyResources(this.nInputOffsetA, "nInputOffsetA");
            this.nInputOffsetA.Maximum = new decimal(new int[] {
            4095,
            0,
            0,
            0});
            this.nInputOffsetA.Minimum = new decimal(new int[] {
            4095,
            0,
            0,
            -2147483648});
            this.nInputOffsetA.Name = "nInputOffsetA";
            this.nInputOffsetA.ValueChanged += new System.EventHandler(this.nInputOffsetA_ValueChanged);
            // 
            // label20
            // 
            this.label20.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // gbEncoder
            // 
            this.gbEncoder.Controls.Add(this.nLowerLimit);
            this.gbEncoder.Controls.Add(this.label8);
            this.gbEncoder.Controls.Add(this.nInc);
            this.gbEncoder.Controls.Add(this.label9);
            this.gbEncoder.Controls.Add(this.nUpperLimit);
            this.gbEncoder.Controls.Add(this.label10);
            resources.ApplyResources(this.gbEncoder, "gbEncoder");
            this.gbEncoder.Name = "gbEncoder";
            this.gbEncoder.TabStop = false;
            // 
            // nLowerLimit
            // 
            resources.ApplyResources(this.nLowerLimit, "nLowerLimit");
            this.nLowerLimit.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.nLowerLimit.Name = "nLowerLimit";
            this.nLowerLimit.ValueChanged += new System.EventHandler(this.nLowerLimit_ValueChanged);
            // 
            // label8
            // 
            this.label8.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // nInc
            // 
            resources.ApplyResources(this.nInc, "nInc");
            this.nInc.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.nInc.Name = "nInc";
            this.nInc.ValueChanged += new System.EventHandler(this.nInc_ValueChanged);
            // 
            // label9
            // 
            this.label9.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // nUpperLimit
            // 
            resources.ApplyResources(this.nUpperLimit, "nUpperLimit");
            this.nUpperLimit.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.nUpperLimit.Name = "nUpperLimit";
            this.nUpperLimit.ValueChanged += new System.EventHandler(this.nUpperLimit_ValueChanged);
            // 
            // label10
            // 
            this.label10.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // AL4108AcqControl
            // 
            this.Controls.Add(this.gbBorder);
            this.Name = "AL4108AcqControl";
            resources.ApplyResources(this, "$this");
            this.gbBorder.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nMTHoldoff)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nBNCThresh)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nTGCDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nTGCOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nTGCEndGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nADOffsetA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nInputOffsetA)).EndInit();
            this.gbEncoder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nLowerLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nInc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nUpperLimit)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
