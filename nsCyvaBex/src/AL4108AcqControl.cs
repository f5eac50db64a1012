/*
 * A WinForms user control that edits the acquisition settings of one AL4108 board and keeps them
 * in an AcqParams_AL4108 object exposed through AcqParams. Init must run first: it binds the
 * board, creates that object and fills the lists, whose selection events write the first values
 * into it. The offset, input-range and TGC controls show only the channel picked in cbChannel, so
 * each of their handlers writes into that channel's entry. TGC settings live per channel in
 * tgcParams and profileForms, and ApplyTGC rebuilds all four channels' gain profiles and the
 * shared holdoff after any change. ToXML and FromXML step cbChannel through every channel, so the
 * change handlers carry the values between the controls and the parameter object.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using nsNorriRix.nsAPI;

namespace nsCyvaBex
{
    public partial class AL4108AcqControl : UserControl, IXMLConfig, IAcqControl, IXML
    {
        /// <summary>
        /// Board given to Init; the sample-rate code reads its capabilities, and FromXML refuses to
        /// run while it is still null.
        /// </summary>
        AL4108 board = null;
        /// <summary>
        /// Parameter object that every handler writes into; it stays null until Init, so the
        /// handlers rely on Init having run.
        /// </summary>
        AcqParams_AL4108 _AP = null;
        /// <summary>
        /// One profile editor per channel, indexed like cbChannel; ApplyTGC reads its StartTime and
        /// Profile when that channel is in profile mode.
        /// </summary>
        TGC4108ProfileForm[] profileForms;
        /// <summary>
        /// Per-channel TGC settings; the TGC controls show only the selected channel, so these keep
        /// the values of the other channels between switches.
        /// </summary>
        TGC4108Params[] tgcParams;

        /// <summary>
        /// Creates the four profile forms and TGC settings and seeds every channel from the TGC
        /// controls' designer defaults, so all channels start with identical TGC settings.
        /// </summary>
        public AL4108AcqControl()
        {
            InitializeComponent();

            profileForms = new TGC4108ProfileForm[4];
            tgcParams = new TGC4108Params[4];
            for (int i = 0; i < profileForms.Length; i++)
            {
                profileForms[i] = new TGC4108ProfileForm();
                profileForms[i].formTitle = string.Format("Channel {0}", i);

                tgcParams[i] = new TGC4108Params();
                tgcParams[i].Enable = cbTGCEnable.Checked;
                tgcParams[i].Filter = cbFilter.Checked;
                tgcParams[i].Offset = nTGCOffset.Value;
                tgcParams[i].Duration = nTGCDuration.Value;
                tgcParams[i].EndGain = nTGCEndGain.Value;
                tgcParams[i].useProfile = cbUseProfile.Checked;
            }
        }

        /// <summary>
        /// Returns null until Init has created the parameter object.
        /// </summary>
        public AcqParams AcqParams
        {
            get { return _AP; }
        }

        /// <summary>
        /// Name of the element that ToXML wraps around everything it writes.
        /// </summary>
        public string _ConfigNodeName;
        public string ConfigNodeName
        {
            get { return _ConfigNodeName; }
            set { _ConfigNodeName = value; }
        }

        /// <summary>
        /// Rates listed in cbSampRate, index for index, so the selected index alone picks the rate
        /// handed to the parameter object.
        /// </summary>
        Frequency[] sampleRates;
        /// <summary>
        /// Rebuilds the rate list for a channel count: one fixed rate for one or two channels,
        /// otherwise the board's full capability list with the third entry preselected, which needs
        /// that list to hold at least three rates. Setting SelectedIndex at the end raises
        /// cbSampRate_SelectedIndexChanged, which stores the rate, so _AP must already exist.
        /// </summary>
        public void UpdateSampleRates(int numChan)
        {
            int newSrateIndex = 0;
            cbSampRate.Items.Clear();
            Capabilities cap = board.GetCapabilities;
            if (numChan == 1)
            {
                sampleRates = new Frequency[1];
                sampleRates[0] = new Frequency(400.00);
                newSrateIndex = 0;
            }
            else if (numChan == 2)
            {
                sampleRates = new Frequency[1];
                sampleRates[0] = new Frequency(200.00);
                newSrateIndex = 0;
            }
            else
            {
                newSrateIndex = 2;
                sampleRates = new Frequency[cap.SampleRates.Length];
                for (int i = 0; i < cap.SampleRates.Length; i++)
                {
                    sampleRates[i] = cap.SampleRates[i];
                }
            }
            for (int i = 0; i < sampleRates.Length; i++)
            {
                // Entries are only text formatted from MHz with two decimals; the link back to a
                // Frequency is the list position.
                cbSampRate.Items.Add(sampleRates[i].MHz.ToString("F2"));
            }
            cbSampRate.SelectedIndex = newSrateIndex;
        }

        /// <summary>
        /// Binds the board and creates a fresh parameter object, then fills and selects the lists
        /// so their handlers write the first settings into it. Any settings held in an earlier
        /// parameter object are dropped when this runs.
        /// </summary>
        public void Init(AL4108 board)
        {
            this.board = board;
            _AP = new AcqParams_AL4108();

            this.gbBorder.Text = board.BoardType + " " + board.SerialNumber.ToString();

            // Four channels selects the board's capability list with index 2 preselected.
            UpdateSampleRates(4);

            // add the trigger modes "BNC+/-", "SMC+/-" and "SMC_Sync+/-"
            cbTrigMode.Items.Add("Auto-Software");
            cbTrigMode.Items.Add("External+");
            cbTrigMode.Items.Add("External-");
            cbTrigMode.Items.Add("Internal+");
            cbTrigMode.Items.Add("Internal-");
            cbTrigMode.Items.Add("Int Sync+");
            cbTrigMode.Items.Add("Int Sync-");
            cbTrigMode.Items.Add("Channel A+");
            cbTrigMode.Items.Add("Channel A-"); 
            cbTrigMode.Items.Add("Channel B+");
            cbTrigMode.Items.Add("Channel B-");
            cbTrigMode.Items.Add("Channel C+");
            cbTrigMode.Items.Add("Channel C-");
            cbTrigMode.Items.Add("Channel D+");
            cbTrigMode.Items.Add("Channel D-");
            cbTrigMode.Items.Add("Encoder AB");
            cbTrigMode.Items.Add("Encoder CW");
            cbTrigMode.Items.Add("Encoder Custom");
            // Entry order is the index that cbTrigMode_SelectedIndexChanged switches on, so
            // entries cannot be moved or inserted without changing that switch; selecting index 0
            // runs it once to set the software trigger.
            cbTrigMode.SelectedIndex = 0;

            _AP.MultiTriggerCount = 0;
            _AP.ApplyWaveFormFIRFilter = false;
            // Default for every channel: 1 V input range, zero AD offset, empty gain profile, AC
            // coupling and 50 ohm termination; SetChanParamControlsFromAP later shows these in the
            // controls.
            foreach (ChanParams_AL4108 cp in _AP.ChanParams)
            {
                cp.InputRange = new Voltage(1);
                cp.ADOffset = 0;
                cp.TGC.GainProfile = new Voltage[0];
                cp.ACCoupled = true;
                cp.Term50Ohm = true;
            }

            // The designer leaves these maxima at 0; widening them lets any int position through,
            // matching the int casts in the encoder handlers, while nInc is capped at
            // Int16.MaxValue so its short cast cannot overflow.
            nLowerLimit.Minimum = int.MinValue; nLowerLimit.Maximum = int.MaxValue;
            nUpperLimit.Minimum = int.MinValue; nUpperLimit.Maximum = int.MaxValue;
            nInc.Maximum = (Int16.MaxValue);
            // Selecting channel 0 runs SetChanParamControlsFromAP, which shows the defaults just
            // set; the 1000 mV range maps to list index 1.
            cbChannel.SelectedIndex = 0;
        }

        /// <summary>
        /// Writes the scalar settings, the per-channel keys suffixed with the channel index
        /// (InputRange0 to UseProfile3), the encoder values, the visible rate and trigger texts,
        /// and one TGCProfileN element per profile form, all inside an element named
        /// ConfigNodeName. Selections are saved as list indexes, so reordering a list changes what
        /// saved files mean.
        /// </summary>
        public string ToXML()
        {
            Config c = new Config("<Settings/>");

            c["SampleRate"] = cbSampRate.SelectedIndex.ToString();
            c["Trigger"] = cbTrigMode.SelectedIndex.ToString();
            c["Threshold"] = nBNCThresh.Value.ToString();
            c["NumWFsToAverage"] = nAvgCount.Value.ToString();
            c["AlignWFs"] = chkAligned.Checked.ToString();
            c["DisableAvg"] = cbDisAvg.Checked.ToString();
            c["MultiTrigger"] = chkMTrigger.Checked.ToString(); ;
            c["TriggerHoldoff"] = nMTHoldoff.Value.ToString();

            // save parameters for all the channels
            int cCh = cbChannel.SelectedIndex;
            string cStr;
            // Per-channel values are only reachable through the controls, so each channel is
            // selected in turn; the selection handler loads that channel from _AP and tgcParams
            // before the keys are read, and the original channel is restored after the loop.
            for (int i = 0; i < _AP.ChanParams.Length; i++)
            {
                cbChannel.SelectedIndex = i;
                cStr = i.ToString();
                c["InputRange" + cStr] = cbInputRange.SelectedIndex.ToString();
                c["InputOffset" + cStr] = nInputOffsetA.Value.ToString();
                c["ADOffset" + cStr] = nADOffsetA.Value.ToString();

                c["TGCEnable" + cStr] = cbTGCEnable.Checked.ToString();
                c["TGCFilter" + cStr] = cbFilter.Checked.ToString();
                c["TGCOffset" + cStr] = nTGCOffset.Value.ToString();
                c["TGCDuration" + cStr] = nTGCDuration.Value.ToString();
                c["TGCEndGain" + cStr] = nTGCEndGain.Value.ToString();
                c["UseProfile" + cStr] = cbUseProfile.Checked.ToString();                
            }
            cbChannel.SelectedIndex = cCh;

            c["EncLowerLimit"] = nLowerLimit.Value.ToString();
            c["EncUpperLimit"] = nUpperLimit.Value.ToString();
            c["EncInc"] = nInc.Value.ToString();

            // and some descriptions
            c["SampleRate_Description"] = cbSampRate.Text;
            c["Trigger_Description"] = cbTrigMode.Text;

            // save TGC Profile forms
            string _profileStr = "";
            // Each form's XML sits in its own numbered element so FromXML can find it again by
            // channel index.
            for (int i = 0; i < profileForms.Length; i++)
            {
                _profileStr += "<TGCProfile" + i.ToString() + ">";
                _profileStr += profileForms[i].ToXML();
                _profileStr += "</TGCProfile" + i.ToString() + ">";
            }

            string xmlStr;
            xmlStr = "<" + ConfigNodeName + ">" + c.ToXML() + _profileStr +
                "</" + ConfigNodeName + ">";

            return xmlStr;
        }

        /// <summary>
        /// Restores the controls from text written by ToXML; each assignment fires the control's
        /// handler, which is how the values reach _AP. Every key is read in its own try, so a
        /// missing, malformed or out-of-range value (a NumericUpDown rejects values outside
        /// Minimum..Maximum) leaves that control unchanged, or resets it to its minimum or to false
        /// where the catch says so.
        /// </summary>
        public void FromXML(string XMLText)
        {
            if (board == null)
                throw new ApplicationException("<ALx200AcqControl.FromXML> Board is not yet Initilazed");

            // Controls may be touched only on the UI thread; from any other thread the same call
            // is run there through Invoke, which waits for it, and this call then returns.
            if (cbSampRate.InvokeRequired)
            {   // We're not in the UI thread, so we need to call Invoke            
                this.cbSampRate.Invoke(new delegateFromXML(FromXML), new object[] { XMLText });
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XMLText);
            // Only the Settings element feeds Config; the TGCProfile elements are read from doc at
            // the end.
            XmlNode node = doc.SelectSingleNode("//Settings");
            Config cp = new Config(node.OuterXml);

            try { cbSampRate.SelectedIndex = Convert.ToInt32(cp["SampleRate"]); }
            catch { }
            try { cbTrigMode.SelectedIndex = Convert.ToInt32(cp["Trigger"]); }
            catch { }
            try { nBNCThresh.Value = Convert.ToDecimal(cp["Threshold"]); }
            catch { }

            try { nAvgCount.Value = Convert.ToDecimal(cp["NumWFsToAverage"]); }
            catch { nAvgCount.Value = nAvgCount.Minimum; }

            try { chkAligned.Checked = bool.Parse(cp["AlignWFs"]); }
            catch { chkAligned.Checked = false; }
            try { nMTHoldoff.Value = Convert.ToDecimal(cp["TriggerHoldoff"]); }
            catch { nMTHoldoff.Value = nMTHoldoff.Minimum; } ;
            try { chkMTrigger.Checked = bool.Parse(cp["MultiTrigger"]); }
            catch { chkMTrigger.Checked = false; }

            int chnNum;
            bool newFormatFound;

            // Remembers the shown channel so it can be restored once the loop below has walked
            // every channel.
            chnNum = cbChannel.SelectedIndex;
            cbChannel.SelectedIndex = 0;
            // An unsuffixed InputRange key marks the older single-channel layout; when it parses,
            // it and the unsuffixed offsets are applied to channel 0, and the flag stays false
            // only in that case.
            newFormatFound = false;
            try // check whether it is old XML or new one
            {                
                cbInputRange.SelectedIndex = int.Parse(cp["InputRange"]);
            }
            catch
            {
                newFormatFound = true;
            }

            if (!newFormatFound)// old config XML
            {
                try { nInputOffsetA.Value = Convert.ToDecimal(cp["InputOffset"]); }
                catch { }
                try { nADOffsetA.Value = Convert.ToDecimal(cp["ADOffset"]); }
                catch { }
            }

            // For the older layout the suffixed keys fail, so channel 0 keeps the values applied
            // above and the other channels keep what they already held.
            for (int i = 0; i < _AP.ChanParams.Length; i++)
            {
                cbChannel.SelectedIndex = i;
                string inrgKey = "InputRange" + i.ToString();
                try
                {
                    cbInputRange.SelectedIndex = int.Parse(cp[inrgKey]);
                    // Setting SelectedIndex raises no event when that index is already selected,
                    // so the range and StartGain are pushed explicitly.
                    UpdateInputRange();
                }
                catch { }
                string ioffsKey = "InputOffset" + i.ToString();
                try { nInputOffsetA.Value = Convert.ToDecimal(cp[ioffsKey]); }
                catch { }
                string adoffsKey = "ADOffset" + i.ToString();
                try { nADOffsetA.Value = Convert.ToDecimal(cp[adoffsKey]); }
                catch { }

                #region TGC Params
                string kStr;
                kStr = "TGCEnable" + i.ToString();
                try { cbTGCEnable.Checked = bool.Parse(cp[kStr]); }
                catch { }
                kStr = "TGCFilter" + i.ToString();
                try { cbFilter.Checked = bool.Parse(cp[kStr]); }
                catch { }
                kStr = "TGCOffset" + i.ToString();
                try { nTGCOffset.Value = Convert.ToDecimal(cp[kStr]); }
                catch { }
                kStr = "TGCDuration" + i.ToString();
                try { nTGCDuration.Value = Convert.ToDecimal(cp[kStr]); }
                catch { }
                kStr = "TGCEndGain" + i.ToString();
                try { nTGCEndGain.Value = Convert.ToDecimal(cp[kStr]); }
                catch { }
                kStr = "UseProfile" + i.ToString();
                try { cbUseProfile.Checked = bool.Parse(cp[kStr]); }
                catch { }

                // Copies the controls back into tgcParams so the stored settings match what is
                // shown even where an assignment raised no change event.
                tgcParams[i].Enable = cbTGCEnable.Checked;
                tgcParams[i].Filter = cbFilter.Checked;
                tgcParams[i].Offset = nTGCOffset.Value;
                tgcParams[i].Duration = nTGCDuration.Value;
                tgcParams[i].EndGain = nTGCEndGain.Value;
                tgcParams[i].useProfile = cbUseProfile.Checked;
                #endregion
            }
            // Restoring the channel reloads that channel's values into the controls.
            cbChannel.SelectedIndex = chnNum;

            #region Encoder Trigger Control
            try { nLowerLimit.Value = Convert.ToDecimal(cp["EncLowerLimit"]); }
            catch { }
            try { nUpperLimit.Value = Convert.ToDecimal(cp["EncUpperLimit"]); }
            catch { }
            try { nInc.Value = Convert.ToDecimal(cp["EncInc"]); }
            catch { }
            #endregion

            try { cbDisAvg.Checked = bool.Parse(cp["DisableAvg"]); }
            catch { cbDisAvg.Checked = false; }

            // Each profile form parses its own element; a missing element leaves that form as it
            // was.
            for (int i = 0; i < profileForms.Length; i++)
            {
                node = doc.SelectSingleNode("//TGCProfile" + i.ToString());
                if (node != null)
                {
                    profileForms[i].FromXML(node.InnerXml);
                }
            }
            // Loading a profile form raises no handler here, so TGC is recomputed once after all
            // channels and profiles are restored.
            ApplyTGC();

        }

        /// <summary>
        /// Stores the rate at the same position in sampleRates, so the selected index must lie
        /// inside that array.
        /// </summary>
        private void cbSampRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            Capabilities cap = board.GetCapabilities;
            _AP.SampleRate = sampleRates[cbSampRate.SelectedIndex];

        }

        /// <summary>
        /// Maps the list order from Init to trigger settings. Indexes 1 to 6 set TrigMode, with
        /// TriggerPol 1 on odd indexes and 0 on even ones; 7 to 14 switch to the threshold trigger
        /// on channel A to D, leave TrigMode as it was, keep EdgePol true and carry the direction
        /// in TriggerPol; 15 and 16 differ only in encoder mode; 17 sets the advanced mode with a
        /// fixed value. Any other index changes nothing.
        /// </summary>
        private void cbTrigMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cbTrigMode.SelectedIndex)
            {
                default:
                    break;
                case 0: // Auto-Software
                    _AP.TrigMode = "SW";
                    break;
                case 1: // BNC+
                    _AP.TrigMode = "BNC";
                    _AP.TriggerPol = 1;
                    break;
                case 2: // BNC-
                    _AP.TrigMode = "BNC";
                    _AP.TriggerPol = 0;
                    break;
                case 3: // SMC+
                    _AP.TrigMode = "SMC";
                    _AP.TriggerPol = 1;
                    break;
                case 4: // SMC-
                    _AP.TrigMode = "SMC";
                    _AP.TriggerPol = 0;
                    break;
                case 5: // Int Sync+
                    _AP.TrigMode = "SMC_Sync";
                    _AP.TriggerPol = 1;
                    break;
                case 6: // Int Sync-
                    _AP.TrigMode = "SMC_Sync";
                    _AP.TriggerPol = 0;
                    break;
                case 7: // Channel A+
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHA;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 1;
                    break;
                case 8: // Channel A-
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHA;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 0;
                    break;
                case 9: // Channel B+
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHB;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 1;
                    break;
                case 10: // Channel B-
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHB;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 0;
                    break;
                case 11: // Channel C+
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHC;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 1;
                    break;
                case 12: // Channel C-
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHC;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 0;
                    break;
                case 13: // Channel D+
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHD;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 1;
                    break;
                case 14: // Channel D-
                    _AP.TriggerMode = AcqParams.eTriggerMode.Threshold;
                    _AP.ThresholdTrigger.Source =
                        AcqParams_AL4108.eThresholdTriggerSource.CHD;
                    _AP.ThresholdTrigger.EdgePol = true;
                    _AP.TriggerPol = 0;
                    break;
                case 15: // Encoder AB
                    _AP.TrigMode = "Encoder";
                    _AP.TriggerPol = 1;
                    _AP.EncTrigger.Mode = EncTrigger.eEncoderMode.Quadrature;
                    break;
                case 16: // Encoder CW
                    _AP.TrigMode = "Encoder";
                    _AP.TriggerPol = 1;
                    _AP.EncTrigger.Mode = EncTrigger.eEncoderMode.CWCCW;
                    break;
                case 17: // Encoder Custom
                    _AP.TrigMode = "Advanced";
                    _AP.AdvancedTriggerValue = 15115;
                    _AP.TriggerPol = 1;
                    _AP.EncTrigger.Mode = EncTrigger.eEncoderMode.Quadrature;
                    break;
            }
        }

        /// <summary>
        /// The same threshold goes to the BNC threshold and to every channel's signal threshold;
        /// the designer range is -4 to 4 in steps of 0.01.
        /// </summary>
        private void nBNCThresh_ValueChanged(object sender, EventArgs e)
        {
            Voltage thrsh = new Voltage();
            thrsh.V = (Double)nBNCThresh.Value;
            _AP.BNCThreshold = thrsh;
            for (int i = 0; i < _AP.ChanParams.Length; i++)
            {
                _AP.ChanParams[i].SignalThreshold = thrsh;
            }
        }

        /// <summary>
        /// Loads the selected channel's stored values into the controls. Where a value changes, its
        /// handler fires and writes it back, and the TGC handlers also rerun ApplyTGC. An input
        /// range outside the eight-entry table leaves the list as it was, and the TGC assignments
        /// sit in try blocks so a stored value outside a control's range keeps the control's
        /// current value.
        /// </summary>
        private void SetChanParamControlsFromAP()
        {
            int cIndex = cbChannel.SelectedIndex;
            ChanParams_AL4108 cp = (ChanParams_AL4108)_AP.ChanParams[cIndex];

            switch ((int)cp.InputRange.mV)
            {
                case 2000: cbInputRange.SelectedIndex = 0; break;
                case 1000: cbInputRange.SelectedIndex = 1; break;
                case 500: cbInputRange.SelectedIndex = 2; break;
                case 250: cbInputRange.SelectedIndex = 3; break;
                case 200: cbInputRange.SelectedIndex = 4; break;
                case 125: cbInputRange.SelectedIndex = 5; break;
                case 50: cbInputRange.SelectedIndex = 6; break;
                case 20: cbInputRange.SelectedIndex = 7; break;
            }
            // StartGain follows the input range in mV, e.g. 500 mV gives 500; ApplyTGC uses it as
            // the first gain of each channel's profile.
            tgcParams[cIndex].StartGain = (decimal)cp.InputRange.mV;

            nInputOffsetA.Value = cp.InputOffset;
            nADOffsetA.Value = cp.ADOffset; 

            #region TGC params
            try
            {
                cbTGCEnable.Checked = tgcParams[cIndex].Enable;
            }
            catch { }
            try
            {
                cbFilter.Checked = tgcParams[cIndex].Filter;
            }
            catch { }
            try
            {
                nTGCOffset.Value = tgcParams[cIndex].Offset;
            }
            catch { }
            try
            {
                nTGCDuration.Value = tgcParams[cIndex].Duration;
            }
            catch { }
            try
            {
                nTGCEndGain.Value = tgcParams[cIndex].EndGain;
            }
            catch { }
            try
            {
                cbUseProfile.Checked = tgcParams[cIndex].useProfile;
            }
            catch { }
            #endregion
        }

        /// <summary>
        /// Turns the list index into millivolts, from index 0 = 2000 mV down to index 7 = 20 mV,
        /// stores it as the selected channel's input range and mirrors it into StartGain. An index
        /// outside 0 to 7 stores the Voltage as new Voltage() left it. ApplyTGC is not called here,
        /// so a new range reaches the gain profile only at the next TGC recompute.
        /// </summary>
        private void UpdateInputRange()
        {
            int cIndex = cbChannel.SelectedIndex;
            Voltage v = new Voltage();
            switch (cbInputRange.SelectedIndex)
            {
                case 0: v.mV = 2000; break;
                case 1: v.mV = 1000; break;
                case 2: v.mV = 500; break;
                case 3: v.mV = 250; break;
                case 4: v.mV = 200; break;
                case 5: v.mV = 125; break;
                case 6: v.mV = 50; break;
                case 7: v.mV = 20; break;
            }
            _AP.ChanParams[cIndex].InputRange = v;

            tgcParams[cIndex].StartGain = (decimal)v.mV;
        }
        private void cbInputRange_ValueChanged(object sender, EventArgs e)
        {
            UpdateInputRange();
        }
        /// <summary>
        /// The designer range of -4095 to 4095 fits the Int16 cast.
        /// </summary>
        private void nInputOffsetA_ValueChanged(object sender, EventArgs e)
        {
            int cIndex = cbChannel.SelectedIndex;
            ChanParams_AL4108 cp = (ChanParams_AL4108)_AP.ChanParams[cIndex];
            cp.InputOffset = (Int16)nInputOffsetA.Value;
        }
        /// <summary>
        /// The designer range of -2047 to 2047 fits the Int16 cast.
        /// </summary>
        private void nADOffsetA_ValueChanged(object sender, EventArgs e)
        {
            int cIndex = cbChannel.SelectedIndex;
            ChanParams_AL4108 cp = (ChanParams_AL4108)_AP.ChanParams[cIndex];
            cp.ADOffset = (Int16)nADOffsetA.Value;
        }
        /// <summary>
        /// Encoder limits go straight to the parameter object; Init widened both ranges to int so
        /// this cast cannot overflow.
        /// </summary>
        private void nLowerLimit_ValueChanged(object sender, EventArgs e)
        {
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
        /// Keeps MultiTriggerCount equal to the average count while multi-trigger is checked and 0
        /// otherwise; chkMTrigger_CheckedChanged applies the same rule from its side, so the result
        /// is the same whichever control changes last. The count ranges from 0 to 256.
        /// </summary>
        private void nAvgCount_ValueChanged(object sender, EventArgs e)
        {
            _AP.NumberOfResultsToAverage = (int)nAvgCount.Value;
            if (chkMTrigger.Checked == true) _AP.MultiTriggerCount = (int)nAvgCount.Value;
            else _AP.MultiTriggerCount = 0;
        }
        private void chkAligned_CheckedChanged(object sender, EventArgs e)
        {
            _AP.AlignedAveraging = chkAligned.Checked;
        }
        private void cbDisAvg_CheckedChanged(object sender, EventArgs e)
        {
            _AP.DisableAveraging = cbDisAvg.Checked;
        }
        /// <summary>
        /// Reads the count from _AP, not from the control, so it relies on nAvgCount_ValueChanged
        /// having stored it.
        /// </summary>
        private void chkMTrigger_CheckedChanged(object sender, EventArgs e)
        {
            if (chkMTrigger.Checked == true)
                _AP.MultiTriggerCount = _AP.NumberOfResultsToAverage;
            else
                _AP.MultiTriggerCount = 0;
        }
        /// <summary>
        /// The designer range is 5 to 200000 with two decimals and steps of 0.1; the value passes
        /// to Time unchanged as a double.
        /// </summary>
        private void nMTHoldoff_ValueChanged(object sender, EventArgs e)
        {
            _AP.MultiTriggerHoldoff = new Time((Double)nMTHoldoff.Value);
        }

        /// <summary>
        /// Switching channel only reloads the controls; _AP changes only through the handlers that
        /// the reload fires.
        /// </summary>
        private void cbChannel_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetChanParamControlsFromAP();
        }

        /// <summary>
        /// Runs after every TGC change and at the end of FromXML, and rewrites all four channels
        /// each time, since one channel's start time moves the shared holdoff and the padding of
        /// the others.
        /// </summary>
        private void ApplyTGC()
        {

            // The following algorithm sets the TGC parameters and sets the FF strcuture
            // for AL4108 boards. The TGC parameters for each channel is calculated
            // based on the data in the TGCParams structure.
            // The algorithm does:
            // 1. Calculate the suggested triggerholdoff period based on the channel with
            //    the smallest triggerholdoff time
            // 2. For each channel calculate the FF length values
            // 3. For each channel set the trigggerholdoff and TGC params in the
            //    acquisition parameters.

            lock (_AP)
            {
                // A channel's start time is its profile's StartTime in profile mode and its Offset
                // otherwise; -1 marks a disabled channel so the minimum search skips it.
                decimal[] triggerHoldoffs = new decimal[4];
                for (int i = 0; i < triggerHoldoffs.Length; i++)
                {
                    if (tgcParams[i].Enable == true)
                    {
                        if (tgcParams[i].useProfile == true)
                            triggerHoldoffs[i] = profileForms[i].StartTime;
                        else
                            triggerHoldoffs[i] = tgcParams[i].Offset;
                    }
                    else
                        triggerHoldoffs[i] = -1;
                }

                int[] ffLengths = new int[4];
                // With no channel enabled, minStart stays decimal.MaxValue, and that is the value
                // every channel's Holdoff receives below.
                decimal minStart = decimal.MaxValue;
                for (int i = 0; i < ffLengths.Length; i++)
                    if ((triggerHoldoffs[i] > -1) && (triggerHoldoffs[i] < minStart))
                        minStart = triggerHoldoffs[i];

                // Each gain entry spans 0.02 in the units of Offset and StartTime, so a channel
                // starting later is padded by that many entries, truncated. Example: enabled
                // offsets 0.120 and 0.200 give minStart 0.120 and lengths 0 and (0.200 - 0.120) /
                // 0.02 = 4; a gap of 0.09 gives 4.5, cut to 4.
                decimal tDelay = new decimal(0.02);
                for (int i = 0; i < ffLengths.Length; i++)
                {
                    if (triggerHoldoffs[i] > -1)
                    {
                        decimal diff = triggerHoldoffs[i] - minStart;
                        ffLengths[i] = (int)(diff / tDelay);
                    }
                    else
                        ffLengths[i] = 0;
                }

                for (int i = 0; i < 4; i++)
                {
                    ChanParams_AL4108 cp =
                        (ChanParams_AL4108)_AP.ChanParams[i];

                    // Every channel shares the earliest start as its holdoff; later channels make
                    // up the difference with the flat entries counted in ffLengths.
                    cp.TGC.Holdoff = new Time((double)minStart);
                    cp.TGC.Mode = TGC.eTGCMode.Absolute;
                    cp.TGC.ApplyFilter = tgcParams[i].Filter;

                    if (tgcParams[i].Enable == true)
                    {
                        // StartGain is set from the channel's input range, so it is the channel's
                        // input range in mV.
                        double startGain = (double)(tgcParams[i].StartGain);
                        int fflen = ffLengths[i];
                        if (!tgcParams[i].useProfile)
                        {
                            // Ramp points are Duration / 0.02, truncated, plus one for the
                            // starting point, so dG spreads the gain change over ffDelay - 1
                            // intervals. Example: StartGain 1000, EndGain 500 and 11 points give
                            // dG = -50 and gains 1000, 950, ..., 500, after fflen entries held at
                            // 1000.
                            int ffDelay = (int)((double)tgcParams[i].Duration / 20e-3);
                            ffDelay += 1;
                            double endGain = (double)tgcParams[i].EndGain;
                            double dG = (endGain - startGain) / (double)(ffDelay - 1);
                            ffDelay += fflen;
                            cp.TGC.GainProfile = new Voltage[ffDelay];
                            if (fflen > 0)
                            {
                                for (int k = 0; k < fflen; k++)
                                    cp.TGC.GainProfile[k].mV = startGain;
                            }
                            for (int k = fflen; k < ffDelay; k++)
                                cp.TGC.GainProfile[k].mV =
                                    startGain + dG * (k - fflen);

                            // Forcing the last entry to EndGain removes rounding left by startGain
                            // + dG * n.
                            cp.TGC.GainProfile[ffDelay - 1].mV = endGain;
                        }
                        else
                        {
                            // Profile mode copies the form's gain values unchanged after the flat
                            // entries; Duration and EndGain play no part.
                            decimal[] profile = profileForms[i].Profile;
                            int ffDelay = profile.Length + fflen;
                            cp.TGC.GainProfile = new Voltage[ffDelay];
                            if (fflen > 0)
                            {
                                for (int k = 0; k < fflen; k++)
                                    cp.TGC.GainProfile[k].mV = startGain;
                            }
                            for (int k = fflen; k < ffDelay; k++)
                                cp.TGC.GainProfile[k].mV = (double)profile[k - fflen];
                        }
                    }
                    else
                    {
                        // A disabled channel gets an empty profile but still receives the shared
                        // holdoff, the absolute mode and its filter flag.
                        cp.TGC.GainProfile = new Voltage[0];
                    }
                }
            }
        }

        #region TGC related callbacks
        /// <summary>
        /// Each TGC handler stores the new value for the selected channel only and then recomputes
        /// every channel.
        /// </summary>
        private void cbTGCEnable_CheckedChanged(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            tgcParams[chn].Enable = cbTGCEnable.Checked;
            ApplyTGC();
        }
        private void cbFilter_CheckedChanged(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            tgcParams[chn].Filter = cbFilter.Checked;
            ApplyTGC();
        }
        /// <summary>
        /// In profile mode Offset, Duration and EndGain are ignored by ApplyTGC, so their fields
        /// are disabled; DoEvents lets the enable changes repaint before returning.
        /// </summary>
        private void cbUseProfile_CheckedChanged(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            tgcParams[chn].useProfile = cbUseProfile.Checked;
            ApplyTGC();
            if (cbUseProfile.Checked)
            {
                nTGCOffset.Enabled = false;
                nTGCDuration.Enabled = false;
                nTGCEndGain.Enabled = false;
            }
            else
            {
                nTGCOffset.Enabled = true;
                nTGCDuration.Enabled = true;
                nTGCEndGain.Enabled = true;
            }
            Application.DoEvents();
        }

        private void nTGCOffset_ValueChanged(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            tgcParams[chn].Offset = nTGCOffset.Value;
            ApplyTGC();
        }
        private void nTGCDuration_ValueChanged(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            tgcParams[chn].Duration = nTGCDuration.Value;
            ApplyTGC();
        }
        private void nTGCEndGain_ValueChanged(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            tgcParams[chn].EndGain = nTGCEndGain.Value;
            ApplyTGC();
        }
        /// <summary>
        /// Edits the selected channel's profile in a modal dialog; the edited profile changes the
        /// gains at once only in profile mode, otherwise the form keeps it for a later ApplyTGC.
        /// </summary>
        private void bProfile_Click(object sender, EventArgs e)
        {
            int chn = cbChannel.SelectedIndex;
            profileForms[chn].ShowDialog();
            if (cbUseProfile.Checked)
                ApplyTGC();
        }
        #endregion

        /// <summary>
        /// Shows or hides the averaging and multi-trigger controls together; their values and _AP
        /// are left as they are.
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

        public void ShowHideChanParams(bool Show)
        {
        }

        /// <summary>
        /// Matches FromXML's signature so FromXML can be passed to Invoke.
        /// </summary>
        private delegate void delegateFromXML(string XMLText);
    }
}
