/*
 * Edits an AL212-family board's acquisition settings through a WinForms panel and keeps them in
 * one parameter object that callers read through AcqParams. Init must run first. It stores the
 * board and creates the parameter object that matches the board type. It then fills the
 * sample-rate list from the board's capabilities, adds the fixed trigger entries and selects
 * defaults, and each selection fires a change handler. Each handler writes its control's value
 * straight into the parameter object. ToXML saves control indexes and values under ConfigNodeName,
 * and FromXML sets the controls from such XML on the GUI thread so the same handlers update the
 * parameters.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using System.Xml;

#endregion

namespace nsCyvaBex
{
    /// <summary>
    /// Acquisition parameters panel for the AL212 and the AL8200: sample rate, trigger, averaging,
    /// input range and offsets, and encoder limits, kept in an AcqParams_AL212 (AcqParams_AL8200
    /// for an AL8200).
    /// </summary>
    public class ALx200AcqControl : System.Windows.Forms.UserControl, IXMLConfig, IAcqControl, IXML
    {
        /// <summary>
        /// Set by Init and read again by the sample-rate handler; FromXML refuses to run while it
        /// is still null.
        /// </summary>
        private nsNorriRix.nsAPI.AL212 board;
        /// <summary>
        /// Created by Init and changed field by field by the handlers, all of which expect Init to
        /// have run first.
        /// </summary>
        private nsNorriRix.nsAPI.AcqParams_AL212 _AP;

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

        /// <summary>
        /// Element name that wraps the Settings node in ToXML. FromXML does not use it, because it
        /// searches for Settings at any depth.
        /// </summary>
        public string _ConfigNodeName;
        public System.Windows.Forms.ComboBox cbInputRange;
        public System.Windows.Forms.NumericUpDown nMTHoldoff;
        private System.Windows.Forms.Label lblMTHoldoff;
        public System.Windows.Forms.NumericUpDown nAvgCount;
        private System.Windows.Forms.Label lblAverages;
        private System.Windows.Forms.CheckBox chkAligned;
        private System.Windows.Forms.CheckBox chkMTrigger;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Input ranges in mV, in the order of the cbInputRange items.
        /// </summary>
        private static readonly int[] InputRanges_mV = { 5000, 2000, 1000, 500, 250, 100, 50 };

        public ALx200AcqControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbBorder = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkMTrigger = new System.Windows.Forms.CheckBox();
            this.chkAligned = new System.Windows.Forms.CheckBox();
            this.nBNCThresh = new System.Windows.Forms.NumericUpDown();
            this.lblBNCThresh = new System.Windows.Forms.Label();
            this.nMTHoldoff = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.cbTrigMode = new System.Windows.Forms.ComboBox();
            this.lblMTHoldoff = new System.Windows.Forms.Label();
            this.cbSampRate = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nAvgCount = new System.Windows.Forms.NumericUpDown();
            this.lblAverages = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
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
            ((System.ComponentModel.ISupportInitialize)(this.nBNCThresh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nMTHoldoff)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).BeginInit();
            this.groupBox1.SuspendLayout();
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
            this.gbBorder.Location = new System.Drawing.Point(3, 0);
            this.gbBorder.Name = "gbBorder";
            this.gbBorder.Size = new System.Drawing.Size(590, 152);
            this.gbBorder.TabStop = false;
            this.gbBorder.Text = "AL212";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkMTrigger);
            this.groupBox2.Controls.Add(this.chkAligned);
            this.groupBox2.Controls.Add(this.nBNCThresh);
            this.groupBox2.Controls.Add(this.lblBNCThresh);
            this.groupBox2.Controls.Add(this.nMTHoldoff);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.cbTrigMode);
            this.groupBox2.Controls.Add(this.lblMTHoldoff);
            this.groupBox2.Controls.Add(this.cbSampRate);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.nAvgCount);
            this.groupBox2.Controls.Add(this.lblAverages);
            this.groupBox2.Location = new System.Drawing.Point(6, 16);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(262, 128);
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Acquisition";
            // 
            // chkMTrigger
            // 
            this.chkMTrigger.Location = new System.Drawing.Point(134, 66);
            this.chkMTrigger.Name = "chkMTrigger";
            this.chkMTrigger.Size = new System.Drawing.Size(120, 18);
            this.chkMTrigger.Text = "Multi-Trigger";
            this.chkMTrigger.CheckedChanged += new System.EventHandler(this.chkMTrigger_CheckedChanged);
            // 
            // chkAligned
            // 
            this.chkAligned.Location = new System.Drawing.Point(134, 44);
            this.chkAligned.Name = "chkAligned";
            this.chkAligned.Size = new System.Drawing.Size(120, 18);
            this.chkAligned.Text = "Aligned Avg";
            this.chkAligned.CheckedChanged += new System.EventHandler(this.chkAligned_CheckedChanged);
            // 
            // nBNCThresh
            // 
            this.nBNCThresh.DecimalPlaces = 2;
            this.nBNCThresh.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            this.nBNCThresh.Location = new System.Drawing.Point(54, 100);
            this.nBNCThresh.Maximum = new decimal(new int[] { 2, 0, 0, 0 });
            this.nBNCThresh.Minimum = new decimal(new int[] { 2, 0, 0, -2147483648 });
            this.nBNCThresh.Name = "nBNCThresh";
            this.nBNCThresh.Size = new System.Drawing.Size(66, 20);
            this.nBNCThresh.ValueChanged += new System.EventHandler(this.nBNCThresh_ValueChanged);
            // 
            // lblBNCThresh
            // 
            this.lblBNCThresh.Location = new System.Drawing.Point(6, 102);
            this.lblBNCThresh.Name = "lblBNCThresh";
            this.lblBNCThresh.Size = new System.Drawing.Size(46, 16);
            this.lblBNCThresh.Text = "Thr (V)";
            // 
            // nMTHoldoff
            // 
            this.nMTHoldoff.DecimalPlaces = 2;
            this.nMTHoldoff.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.nMTHoldoff.Location = new System.Drawing.Point(192, 90);
            this.nMTHoldoff.Maximum = new decimal(new int[] { 200000, 0, 0, 0 });
            this.nMTHoldoff.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            this.nMTHoldoff.Name = "nMTHoldoff";
            this.nMTHoldoff.Size = new System.Drawing.Size(62, 20);
            this.nMTHoldoff.Value = new decimal(new int[] { 5, 0, 0, 0 });
            this.nMTHoldoff.ValueChanged += new System.EventHandler(this.nMTHoldoff_ValueChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(6, 58);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(120, 14);
            this.label4.Text = "Trigger";
            // 
            // cbTrigMode
            // 
            this.cbTrigMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTrigMode.Location = new System.Drawing.Point(6, 73);
            this.cbTrigMode.Name = "cbTrigMode";
            this.cbTrigMode.Size = new System.Drawing.Size(120, 21);
            this.cbTrigMode.SelectedIndexChanged += new System.EventHandler(this.cbTrigMode_SelectedIndexChanged);
            // 
            // lblMTHoldoff
            // 
            this.lblMTHoldoff.Location = new System.Drawing.Point(134, 92);
            this.lblMTHoldoff.Name = "lblMTHoldoff";
            this.lblMTHoldoff.Size = new System.Drawing.Size(56, 16);
            this.lblMTHoldoff.Text = "Holdoff";
            // 
            // cbSampRate
            // 
            this.cbSampRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSampRate.Location = new System.Drawing.Point(6, 33);
            this.cbSampRate.Name = "cbSampRate";
            this.cbSampRate.Size = new System.Drawing.Size(120, 21);
            this.cbSampRate.SelectedIndexChanged += new System.EventHandler(this.cbSampRate_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 14);
            this.label1.Text = "Sample Rate (MHz)";
            // 
            // nAvgCount
            // 
            this.nAvgCount.Location = new System.Drawing.Point(192, 18);
            this.nAvgCount.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
            this.nAvgCount.Name = "nAvgCount";
            this.nAvgCount.Size = new System.Drawing.Size(62, 20);
            this.nAvgCount.ValueChanged += new System.EventHandler(this.nAvgCount_ValueChanged);
            // 
            // lblAverages
            // 
            this.lblAverages.Location = new System.Drawing.Point(134, 20);
            this.lblAverages.Name = "lblAverages";
            this.lblAverages.Size = new System.Drawing.Size(56, 16);
            this.lblAverages.Text = "Averages";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbInputRange);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.nADOffsetA);
            this.groupBox1.Controls.Add(this.label19);
            this.groupBox1.Controls.Add(this.nInputOffsetA);
            this.groupBox1.Controls.Add(this.label20);
            this.groupBox1.Location = new System.Drawing.Point(274, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(150, 128);
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Channel";
            // 
            // cbInputRange
            // 
            this.cbInputRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInputRange.Items.AddRange(new object[] {
            "5 V",
            "2 V",
            "1 V",
            "500 mV",
            "250 mV",
            "100 mV",
            "50 mV"});
            this.cbInputRange.Location = new System.Drawing.Point(6, 33);
            this.cbInputRange.Name = "cbInputRange";
            this.cbInputRange.Size = new System.Drawing.Size(136, 21);
            this.cbInputRange.SelectedIndexChanged += new System.EventHandler(this.cbInputRange_ValueChanged);
            // 
            // label17
            // 
            this.label17.ForeColor = System.Drawing.Color.Black;
            this.label17.Location = new System.Drawing.Point(6, 64);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(70, 16);
            this.label17.Text = "ADC Offset";
            // 
            // nADOffsetA
            // 
            this.nADOffsetA.Location = new System.Drawing.Point(78, 62);
            this.nADOffsetA.Maximum = new decimal(new int[] { 2047, 0, 0, 0 });
            this.nADOffsetA.Minimum = new decimal(new int[] { 2047, 0, 0, -2147483648 });
            this.nADOffsetA.Name = "nADOffsetA";
            this.nADOffsetA.Size = new System.Drawing.Size(64, 20);
            this.nADOffsetA.ValueChanged += new System.EventHandler(this.nADOffsetA_ValueChanged);
            // 
            // label19
            // 
            this.label19.ForeColor = System.Drawing.Color.Black;
            this.label19.Location = new System.Drawing.Point(6, 90);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(70, 16);
            this.label19.Text = "Input Offset";
            // 
            // nInputOffsetA
            // 
            this.nInputOffsetA.Location = new System.Drawing.Point(78, 88);
            this.nInputOffsetA.Maximum = new decimal(new int[] { 4095, 0, 0, 0 });
            this.nInputOffsetA.Minimum = new decimal(new int[] { 4095, 0, 0, -2147483648 });
            this.nInputOffsetA.Name = "nInputOffsetA";
            this.nInputOffsetA.Size = new System.Drawing.Size(64, 20);
            this.nInputOffsetA.ValueChanged += new System.EventHandler(this.nInputOffsetA_ValueChanged);
            // 
            // label20
            // 
            this.label20.ForeColor = System.Drawing.Color.Black;
            this.label20.Location = new System.Drawing.Point(6, 18);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(100, 14);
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
            this.gbEncoder.Location = new System.Drawing.Point(430, 16);
            this.gbEncoder.Name = "gbEncoder";
            this.gbEncoder.Size = new System.Drawing.Size(150, 128);
            this.gbEncoder.TabStop = false;
            this.gbEncoder.Text = "Encoder";
            // 
            // nLowerLimit
            // 
            this.nLowerLimit.Location = new System.Drawing.Point(78, 18);
            this.nLowerLimit.Maximum = new decimal(new int[] { 0, 0, 0, 0 });
            this.nLowerLimit.Name = "nLowerLimit";
            this.nLowerLimit.Size = new System.Drawing.Size(64, 20);
            this.nLowerLimit.ValueChanged += new System.EventHandler(this.nLowerLimit_ValueChanged);
            // 
            // label8
            // 
            this.label8.ForeColor = System.Drawing.Color.Black;
            this.label8.Location = new System.Drawing.Point(6, 20);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(70, 16);
            this.label8.Text = "Lower Limit";
            // 
            // nInc
            // 
            this.nInc.Location = new System.Drawing.Point(78, 44);
            this.nInc.Maximum = new decimal(new int[] { 0, 0, 0, 0 });
            this.nInc.Name = "nInc";
            this.nInc.Size = new System.Drawing.Size(64, 20);
            this.nInc.ValueChanged += new System.EventHandler(this.nInc_ValueChanged);
            // 
            // label9
            // 
            this.label9.ForeColor = System.Drawing.Color.Black;
            this.label9.Location = new System.Drawing.Point(6, 46);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(70, 16);
            this.label9.Text = "Increment";
            // 
            // nUpperLimit
            // 
            this.nUpperLimit.Location = new System.Drawing.Point(78, 70);
            this.nUpperLimit.Maximum = new decimal(new int[] { 0, 0, 0, 0 });
            this.nUpperLimit.Name = "nUpperLimit";
            this.nUpperLimit.Size = new System.Drawing.Size(64, 20);
            this.nUpperLimit.ValueChanged += new System.EventHandler(this.nUpperLimit_ValueChanged);
            // 
            // label10
            // 
            this.label10.ForeColor = System.Drawing.Color.Black;
            this.label10.Location = new System.Drawing.Point(6, 72);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(70, 16);
            this.label10.Text = "Upper Limit";
            // 
            // ALx200AcqControl
            // 
            this.Controls.Add(this.gbBorder);
            this.Name = "ALx200AcqControl";
            this.Size = new System.Drawing.Size(596, 170);
            this.gbBorder.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nBNCThresh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nMTHoldoff)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nAvgCount)).EndInit();
            this.groupBox1.ResumeLayout(false);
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
        /// Returns the same object the handlers change, so a caller holding it sees later edits
        /// without asking again. It is null until Init runs.
        /// </summary>
        public nsNorriRix.nsAPI.AcqParams AcqParams
        {
            get
            {
                return _AP;
            }
        }

        public string ConfigNodeName
        {
            get
            {
                return _ConfigNodeName;
            }
            set
            {
                _ConfigNodeName = value;
            }
        }

        /// <summary>
        /// An AL8200 gets AcqParams_AL8200, which its board requires; an AL212 gets
        /// AcqParams_AL212.
        /// </summary>
        public void Init(nsNorriRix.nsAPI.AL212 board)
        {

            this.board = board;
            if (board is nsNorriRix.nsAPI.AL8200)
                this._AP = new nsNorriRix.nsAPI.AcqParams_AL8200();
            else
                this._AP = new nsNorriRix.nsAPI.AcqParams_AL212();

            // The group box title shows the actual board type and serial number instead of the
            // designer's fixed text.
            gbBorder.Text = board.BoardType + " " + board.SerialNumber.ToString();

            // Item i of cbSampRate is built from cs.SampleRates[i], and
            // cbSampRate_SelectedIndexChanged relies on that to map the selected index back to a
            // rate.
            nsNorriRix.nsAPI.Capabilities cs = board.GetCapabilities;
            cbSampRate.Items.Clear();
            for (int i = 0; i < cs.SampleRates.Length; i++)
            {
                cbSampRate.Items.Add(cs.SampleRates[i].MHz.ToString("F2"));
            }
            // The first rate is the board's base rate; selecting it fires
            // cbSampRate_SelectedIndexChanged.
            cbSampRate.SelectedIndex = 0;

            // The order of these entries is the contract with cbTrigMode_SelectedIndexChanged and
            // with the saved "Trigger" index.
            cbTrigMode.Items.Clear();
            cbTrigMode.Items.Add("Auto-Software");
            cbTrigMode.Items.Add("External+");
            cbTrigMode.Items.Add("External-");
            cbTrigMode.Items.Add("Internal+");
            cbTrigMode.Items.Add("Internal-");
            cbTrigMode.Items.Add("Int Sync+");
            cbTrigMode.Items.Add("Int Sync-");
            cbTrigMode.Items.Add("Channel+");
            cbTrigMode.Items.Add("Channel-");
            cbTrigMode.Items.Add("Encoder AB");
            cbTrigMode.Items.Add("Encoder CW");
            cbTrigMode.Items.Add("Encoder Custom");
            cbTrigMode.SelectedIndex = 0;

            // Multi-trigger starts off to match the unchecked chkMTrigger, and waveform FIR
            // filtering is turned off.
            _AP.MultiTriggerCount = 0;
            _AP.ApplyWaveFormFIRFilter = false;

            // 1 V; the handler writes it into channel 0.
            cbInputRange.SelectedIndex = 2;

            // The encoder limits start at a maximum of zero; widening them here lets any int
            // position be entered, matching the (int) casts in the handlers.
            nLowerLimit.Minimum = Int32.MinValue;
            nLowerLimit.Maximum = Int32.MaxValue;
            nUpperLimit.Minimum = Int32.MinValue;
            nUpperLimit.Maximum = Int32.MaxValue;
            // The cap matches the short cast in nInc_ValueChanged. The minimum stays at
            // NumericUpDown's default of zero, so the increment never goes negative.
            nInc.Maximum = Int16.MaxValue;
        }

        /// <summary>
        /// Combo boxes are saved as indexes, not text, so a saved file is tied to the item order
        /// built in Init; for example, "Internal-" is saved as Trigger "4". The *_Description
        /// entries are for reading only and FromXML ignores them.
        /// </summary>
        public string ToXML()
        {
            Config c = new Config("<Settings/>");
            c["SampleRate"] = cbSampRate.SelectedIndex.ToString();
            c["Trigger"] = cbTrigMode.SelectedIndex.ToString();
            c["Threshold"] = nBNCThresh.Value.ToString();
            c["NumWFsToAverage"] = nAvgCount.Value.ToString();
            c["AlignWFs"] = chkAligned.Checked.ToString();
            c["MultiTrigger"] = chkMTrigger.Checked.ToString();
            c["TriggerHoldoff"] = nMTHoldoff.Value.ToString();
            c["InputRange"] = cbInputRange.SelectedIndex.ToString();
            c["InputOffset"] = nInputOffsetA.Value.ToString();
            c["ADOffset"] = nADOffsetA.Value.ToString();
            c["EncLowerLimit"] = nLowerLimit.Value.ToString();
            c["EncUpperLimit"] = nUpperLimit.Value.ToString();
            c["EncInc"] = nInc.Value.ToString();
            c["SampleRate_Description"] = cbSampRate.Text;
            c["Trigger_Description"] = cbTrigMode.Text;

            // ConfigNodeName is joined in without escaping, so it must be a valid XML element name
            // or the result will not parse.
            return "<" + ConfigNodeName + ">" + c.ToXML() + "</" + ConfigNodeName + ">";
        }

        /// <summary>
        /// Lets FromXML re-enter itself on the control's GUI thread through Invoke.
        /// </summary>
        private delegate void delegateFromXML(string XMLText);

        public void FromXML(string XMLText)
        {

            // The check comes before marshalling because setting the controls fires handlers that
            // need the board and the parameter object.
            if (board == null) { throw new System.ApplicationException("<ALx200AcqControl.FromXML> Board is not yet Initilazed"); }

            // Do this on the GUI thread
            if (cbSampRate.InvokeRequired)
            {
                // Invoke blocks until the GUI thread has applied the XML; this call then returns
                // without doing the work a second time.
                cbSampRate.Invoke(new delegateFromXML(this.FromXML), new object[] { XMLText });
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading the text fetches no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(XMLText);
            // Takes the first Settings element anywhere in the text, so the wrapper name need not
            // match. If there is none, node is null and OuterXml throws.
            XmlNode node = xmlDoc.SelectSingleNode("//Settings");
            Config c = new Config(node.OuterXml);
            // Each setting sits in its own try, so a missing or bad value skips only that control.
            // Most controls then keep their current value, but averaging, alignment, holdoff and
            // multi-trigger fall back to defaults. NumericUpDown throws on out-of-range values, so
            // a saved Threshold of 3 is ignored because the control allows only ±2.
            try { cbSampRate.SelectedIndex = Convert.ToInt32(c["SampleRate"]); } catch { }
            try { cbTrigMode.SelectedIndex = Convert.ToInt32(c["Trigger"]); } catch { }
            try { nBNCThresh.Value = Convert.ToDecimal(c["Threshold"]); } catch { }
            // On failure the count drops to the control's minimum, which is the designer default
            // of 0.
            try { nAvgCount.Value = Convert.ToInt32(c["NumWFsToAverage"]); } catch { nAvgCount.Value = nAvgCount.Minimum; }
            try { chkAligned.Checked = bool.Parse(c["AlignWFs"]); } catch { chkAligned.Checked = false; }
            try { nMTHoldoff.Value = Convert.ToDecimal(c["TriggerHoldoff"]); } catch { nMTHoldoff.Value = nMTHoldoff.Minimum; }
            try { chkMTrigger.Checked = bool.Parse(c["MultiTrigger"]); } catch { chkMTrigger.Checked = false; }
            try { cbInputRange.SelectedIndex = int.Parse(c["InputRange"]); } catch { }
            try { nInputOffsetA.Value = Convert.ToInt32(c["InputOffset"]); } catch { }
            try { nADOffsetA.Value = Convert.ToInt32(c["ADOffset"]); } catch { }
            try { nLowerLimit.Value = Convert.ToInt32(c["EncLowerLimit"]); } catch { }
            try { nUpperLimit.Value = Convert.ToInt32(c["EncUpperLimit"]); } catch { }
            try { nInc.Value = Convert.ToInt32(c["EncInc"]); } catch { }
        }

        /// <summary>
        /// Reads the capabilities again and picks the entry at the same index used to fill the list
        /// in Init.
        /// </summary>
        private void cbSampRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            nsNorriRix.nsAPI.Capabilities cs = board.GetCapabilities;
            _AP.SampleRate = cs.SampleRates[cbSampRate.SelectedIndex];
        }

        private void cbTrigMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entries come in +/- pairs that share a mode and set TriggerPol to 1 for + and 0 for
            // -; for example, index 4 "Internal-" gives "SMC" with polarity 0. "Auto-Software"
            // sets no polarity, and only the encoder entries touch EncTrigger.Mode, so other modes
            // keep whatever was set before.
            switch (cbTrigMode.SelectedIndex)
            {
                case 0:
                    _AP.TrigMode = "SW";
                    break;
                case 1:
                    _AP.TrigMode = "BNC";
                    _AP.TriggerPol = 1;
                    break;
                case 2:
                    _AP.TrigMode = "BNC";
                    _AP.TriggerPol = 0;
                    break;
                case 3:
                    _AP.TrigMode = "SMC";
                    _AP.TriggerPol = 1;
                    break;
                case 4:
                    _AP.TrigMode = "SMC";
                    _AP.TriggerPol = 0;
                    break;
                case 5:
                    _AP.TrigMode = "SMC_Sync";
                    _AP.TriggerPol = 1;
                    break;
                case 6:
                    _AP.TrigMode = "SMC_Sync";
                    _AP.TriggerPol = 0;
                    break;
                case 7:
                    _AP.TrigMode = "Threshold";
                    _AP.TriggerPol = 1;
                    break;
                case 8:
                    _AP.TrigMode = "Threshold";
                    _AP.TriggerPol = 0;
                    break;
                case 9:
                    _AP.TrigMode = "Encoder";
                    _AP.TriggerPol = 1;
                    _AP.EncTrigger.Mode = nsNorriRix.nsAPI.EncTrigger.eEncoderMode.Quadrature;
                    break;
                case 10:
                    _AP.TrigMode = "Encoder";
                    _AP.TriggerPol = 1;
                    _AP.EncTrigger.Mode = nsNorriRix.nsAPI.EncTrigger.eEncoderMode.CWCCW;
                    break;
                case 11:
                    _AP.TrigMode = "Advanced";
                    _AP.AdvancedTriggerValue = 0xfb0b;
                    _AP.TriggerPol = 1;
                    _AP.EncTrigger.Mode = nsNorriRix.nsAPI.EncTrigger.eEncoderMode.Quadrature;
                    break;
            }
        }

        private void nBNCThresh_ValueChanged(object sender, EventArgs e)
        {
            // The control gives volts from -2 to +2 in 0.01 steps.
            nsNorriRix.nsAPI.Voltage v = new nsNorriRix.nsAPI.Voltage();
            v.V = Convert.ToDouble(nBNCThresh.Value);
            _AP.BNCThreshold = v;
            // The same voltage is used for the BNC threshold and channel 0's signal threshold, so
            // both follow one control.
            _AP.ChanParams[0].SignalThreshold = v;
        }

        private void cbInputRange_ValueChanged(object sender, EventArgs e)
        {
            // No selection (-1) leaves the range as it is.
            if (cbInputRange.SelectedIndex < 0)
                return;
            nsNorriRix.nsAPI.Voltage v = new nsNorriRix.nsAPI.Voltage();
            // InputRanges_mV is indexed in the same order as the items, so index 3 ("500 mV")
            // gives 500.
            v.mV = InputRanges_mV[cbInputRange.SelectedIndex];
            _AP.ChanParams[0].InputRange = v;
        }

        private void nADOffsetA_ValueChanged(object sender, EventArgs e)
        {
            // The control limits of ±2047 make the int cast exact.
            _AP.ChanParams[0].ADOffset = (int)nADOffsetA.Value;
        }

        private void nInputOffsetA_ValueChanged(object sender, EventArgs e)
        {
            // The cast requires channel 0's parameters to be a ChanParams_AL212; any other type
            // throws InvalidCastException.
            nsNorriRix.nsAPI.ChanParams_AL212 cp = (nsNorriRix.nsAPI.ChanParams_AL212)_AP.ChanParams[0];
            // The control limits ±4095 fit in a short.
            cp.InputOffset = (short)nInputOffsetA.Value;
        }

        private void nLowerLimit_ValueChanged(object sender, EventArgs e)
        {
            // Init widens this control to the full int range, so the cast cannot overflow; the
            // same holds for the upper limit below.
            _AP.EncTrigger.LowerLimitPosition = (int)nLowerLimit.Value;
        }

        private void nUpperLimit_ValueChanged(object sender, EventArgs e)
        {
            _AP.EncTrigger.UpperLimitPosition = (int)nUpperLimit.Value;
        }

        private void nInc_ValueChanged(object sender, EventArgs e)
        {
            _AP.EncTrigger.Increment = (short)nInc.Value;
        }

        /// <summary>
        /// With multi-trigger on, the trigger count tracks the averaging count.
        /// </summary>
        private void nAvgCount_ValueChanged(object sender, EventArgs e)
        {
            // The count is applied to averaging either way. For example, 16 with Multi-Trigger
            // checked gives 16 averages and 16 triggers, and with it unchecked gives 16 averages
            // and 0 triggers.
            this._AP.NumberOfResultsToAverage = (int)nAvgCount.Value;
            if (chkMTrigger.Checked)
            {
                this._AP.MultiTriggerCount = (int)nAvgCount.Value;
            }
            else
            {
                this._AP.MultiTriggerCount = 0;
            }
        }

        private void chkAligned_CheckedChanged(object sender, EventArgs e)
        {
            this._AP.AlignedAveraging = chkAligned.Checked;
        }

        private void nMTHoldoff_ValueChanged(object sender, EventArgs e)
        {
            // The control allows 5 to 200000 in steps of 0.1, and the decimal is converted to
            // double for Time.
            this._AP.MultiTriggerHoldoff = new nsNorriRix.nsAPI.Time(Convert.ToDouble(nMTHoldoff.Value));
        }

        private void chkMTrigger_CheckedChanged(object sender, EventArgs e)
        {
            // This copies the stored average count rather than reading the control. Together with
            // nAvgCount_ValueChanged, it keeps MultiTriggerCount equal to the average count while
            // checked and 0 otherwise, whichever control changes first.
            if (chkMTrigger.Checked)
            {
                this._AP.MultiTriggerCount = this._AP.NumberOfResultsToAverage;
            }
            else
            {
                this._AP.MultiTriggerCount = 0;
            }
        }

        /// <summary>
        /// Only changes visibility; the hidden controls keep their values, and the parameters they
        /// set stay in effect.
        /// </summary>
        public void ShowHideAvgParams(bool Show)
        {
            lblAverages.Visible = Show;
            nAvgCount.Visible = Show;
            chkAligned.Visible = Show;
            chkMTrigger.Visible = Show;
            lblMTHoldoff.Visible = Show;
            nMTHoldoff.Visible = Show;
        }
        public void ShowHideChanParams(bool Show)
        {
            // Hides the whole Channel group; range and offsets already written to channel 0 stay
            // as they are.
            groupBox1.Visible = Show;
        }
    }
}
