/*
 * Wraps one acquisition board: it turns an API-level parameter set and its gate tree into a
 * hardware parameter set, runs collections on the board, and turns the raw hardware results into
 * averaged, peak-detected results. Each collection stores the caller's parameters in m_AP, builds
 * m_APHW from them with AP_To_HW, and then programs followers and peak detectors with
 * SetupPeakDetectors. That order is required, because SetParamsFromGateTree writes acquisition
 * start times back into m_AP and SetupPeakDetectors reads m_APHW.AcqStart. CollectAcquisition is a
 * blocking one-shot guarded by the Collecting flag. Free-running use is StartCollection, then
 * repeated CollectFreeRunning or CollectFreeRunningHW calls against the stored m_APHW, then
 * StopCollection.
 */
using System;
using System.Text;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsALShell;

namespace nsNorriRix.nsAPI
{
    /// <summary>
    /// API for AL8500et / AL8PC / AL8800et / AL8800pe and future boards
    /// </summary>
    public class ALShell : IALAPI
    {

        #region Variables

        /// <summary>
        /// Board index given to the constructor; CreateOurObjects passes this field, not its own
        /// parameter, to the hardware object.
        /// </summary>
        protected int BoardNumber;
        /// <summary>
        /// Hardware object that every property, collection call and range conversion in this class
        /// delegates to.
        /// </summary>
        public nsHardware.nsALShell.ALShell board;

        /// <summary>
        /// Parameters of the latest collection. Each CollectAcquisition or StartCollection replaces
        /// this with the caller's object, so later writes to it also change the caller's copy.
        /// </summary>
        protected AcqParams_ALShell m_AP;
        /// <summary>
        /// Hardware translation of m_AP. StartCollection replaces it with the object the board
        /// returns, and the free-run methods read it on every call.
        /// </summary>
        protected nsHardware.AcqParams_ALShell m_APHW;
        /// <summary>
        /// Gate tree used for software peak detection, copied from m_AP.GateTree whenever a
        /// collection starts.
        /// </summary>
        protected GateNode SWGateTree;

        /// <summary>
        /// Set this to true to make follower gates track the rising edge of the specified gate
        /// </summary>
        protected bool mFollowerEdgeRising;

        /// <summary>
        /// Set to true to prevent parameter changes when acquiring
        /// </summary>
        protected bool Collecting;

        /// <summary>
        /// Copied from board.BaseRate by SetNumChannels, and divided to produce every sample rate
        /// and divisor. AP_To_HW compares it against SampleRate.MHz, so it is used in the same
        /// unit.
        /// </summary>
        protected int BaseRate;

        #endregion

        #region Methods

        /// <summary>
        /// Defaults to a board that is not high-speed.
        /// </summary>
        public ALShell(int boardnumber, int NumChannels)
            : this(boardnumber, NumChannels, false)
        {
        }

        /// <summary>
        /// Root of the gate tree that followers were last programmed from. SetupPeakDetectors
        /// replaces it, and AcqResultFromHW names follower results from its Followers, so both must
        /// use the same tree.
        /// </summary>
        protected GateNode master = new GateNode();
        /// <summary>
        /// Channel count chosen by SetNumChannels. MakeCaps accepts only 1 or 2, and a value of 1
        /// also rejects interpolation in CheckForInterpolation.
        /// </summary>
        protected int ChannelMode = 2;
        /// <summary>
        /// Selects the holdoff and dual-trigger delay conversion factors in AP_To_HW and is passed
        /// to the hardware constructor.
        /// </summary>
        protected bool highSpeed;

        /// <summary>
        /// Copied into EncTrigger.UpdateDigitalIO each time AP_To_HW builds hardware parameters.
        /// </summary>
        private bool _UpdateDigitalIO = true;

        public ALShell(int boardnumber, int NumChannels, bool HighSpeed)
        {
            // Must be set before CreateOurObjects, which reads the field rather than its
            // parameter.
            BoardNumber = boardnumber;
            // Set before CreateOurObjects because the hardware object is built with this flag.
            highSpeed = HighSpeed;
            CreateOurObjects(boardnumber, NumChannels);
        }

        /// <summary>
        /// The board must exist first: SetNumChannels reads board.BaseRate, and the hardware
        /// parameter constructor takes the board.
        /// </summary>
        protected virtual void CreateOurObjects(int boardnumber, int NumChannels)
        {
            board = new nsHardware.nsALShell.ALShell(BoardNumber, true, highSpeed);

            // Placing this before the board is built would fail, since it reads board.BaseRate.
            SetNumChannels(NumChannels);

            m_APHW = new nsNorriRix.nsHardware.AcqParams_ALShell(board);
            m_AP = new AcqParams_ALShell();
        }

        /// <summary>
        /// Gets Board Type of this card
        /// </summary>
        public string BoardType
        {
            get { return board.BoardType; }
        }

        public int SerialNumber
        {
            get { return board.SerialNumber; }
        }

        public int FPGAVersion
        {
            get { return board.FPGAVersion; }
        }

        public int OEMNumber
        {
            get { return board.OEMNumber; }
        }

        public int subVendorID
        {
            get { return board.subVendorID; }
        }

        public int subSystemID
        {
            get { return board.subSystemID; }
        }

        /// <summary>
        /// Gets Diagnostics for Exception Reporting
        /// </summary>
        public string Diagnostics
        {
            get
            {

                string s;

                // Starts the report with the board type, then adds a version line and the board's
                // own diagnostics.
                s = BoardType + " API Diagnostics\n";
                s += "------------------\n";

                Version v = new Version();
                string[] vf;

                // Split keeps at most four fields, and only the second is printed, directly after
                // the prefix. The version name needs at least one comma or vf[1] throws.
                vf = v.FullName().Split(new char[] { ',' }, 4);
                s += String.Format("LORBERIO_API{0}\n\n", vf[1]);

                s += board.Diagnostics;

                return s;
            }
        }

        /// <summary>
        /// Gets DiagnosticsBurnin for Detailed Burnin Testing Feedback
        /// </summary>
        public string DiagnosticsBurnin
        {
            get
            {
                return board.DiagnosticsBurnIn;
            }
        }

        /// <summary>
        /// Dumps all FPGA registers to text string and returns them to caller.
        /// </summary>
        public string DumpFPGARegs
        {
            get
            {
                return board.DumpFPGARegs();
            }
        }

        /// <summary>
        /// Fixed at 8; the method is virtual, so a derived board can report another width.
        /// </summary>
        public virtual int BitsPerSample
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Returns the current capabalities for this API
        /// </summary>
        public Capabilities GetCapabilities
        {
            get
            {
                // Builds a fresh structure on each read; a ChannelMode other than 1 or 2 makes
                // this throw exAPI.
                return MakeCaps(ChannelMode);
            }
        }

        /// <summary>
        /// For encoder trigger support, holds which encoder is being tracked by the board
        /// </summary>
        public int EncData
        {
            get
            {
                // Returns 0 whatever the board state is.
                return 0;
            }
        }

        /// <summary>
        /// Inverse of GetSampRate, truncated. With BaseRate 100 and sr 25, 100/25-1 gives divisor
        /// 3. With sr 200, 0.5-1 gives -0.5, which truncates to 0, and GetInterpolationRate then
        /// supplies factor 2.
        /// </summary>
        protected int GetSampRateDivisor(double sr)
        {
            return (int)((double)BaseRate / sr - 1);
        }

        protected double GetSampRate(int d)
        {
            // The division is done in int before the result widens to double, so the fraction is
            // lost: BaseRate 100 and d 2 give 33, not 33.33.
            return BaseRate / (d + 1);
        }

        /// <summary>
        /// Returns 1 at or below BaseRate, otherwise the truncated ratio: with BaseRate 100, sr 250
        /// gives 2.
        /// </summary>
        protected int GetInterpolationRate(double sr)
        {
            int d = 1;
            if (sr > BaseRate)
            {
                d = (int)(sr / BaseRate);
            }

            return d;
        }

        /// <summary>
        /// Lists 256 rates, BaseRate/(m+1), one for each divisor from 0 to 255 that
        /// GetSampRateDivisor can produce. Each gate name is paired with the parents it may hang
        /// under: FA under ABS, FB under ABS or FA, DAT under any of the three.
        /// </summary>
        protected virtual Capabilities MakeCaps_2C()
        {
            Capabilities c = new Capabilities();
            c.SampleRates = new Frequency[256];
            for (int m = 0; m < 256; m++)
            {
                c.SampleRates[m] = new Frequency((double)BaseRate / (double)(m + 1));
            }

            string[] s1 = { "ABS" };
            GateCapabilities g1 = new GateCapabilities("FA", 2, s1);
            string[] s2 = { "ABS", "FA" };
            GateCapabilities g2 = new GateCapabilities("FB", 2, s2);
            string[] s3 = { "ABS", "FA", "FB" };
            GateCapabilities g3 = new GateCapabilities("DAT", 200, s3);

            GateCapabilities[] GCaplist = { g1, g2, g3 };

            // Both channels get the same GCaplist array instance, not separate copies.
            c.Channels = new ChanCaps[2];
            for (int i = 0; i < 2; i++)
            {
                c.Channels[i] = new ChanCaps();
                c.Channels[i].Mode = new ChanModes[1];
                c.Channels[i].Mode[0] = new ChanModes();
                c.Channels[i].Mode[0].Name = "Direct";
                c.Channels[i].Mode[0].TGC = false;
                c.Channels[i].Mode[0].ACCoupled = false;

                c.Channels[i].GateCaps = GCaplist;

                c.Channels[0].TGCCaps = new TGCcaps();
                c.Channels[0].TGCCaps.TimeIncrement = new Time(0L);
            }

            return c;
        }

        /// <summary>
        /// Same rate table and gate list as the two-channel version, but with a single channel and
        /// no TGC capabilities assigned.
        /// </summary>
        protected virtual Capabilities MakeCaps_1C()
        {

            Capabilities c = new Capabilities();
            c.SampleRates = new Frequency[256];
            for (int m = 0; m < 256; m++)
            {
                c.SampleRates[m] = new Frequency((double)BaseRate / (double)(m + 1));
            }

            string[] s1 = { "ABS" };
            GateCapabilities g1 = new GateCapabilities("FA", 2, s1);
            string[] s2 = { "ABS", "FA" };
            GateCapabilities g2 = new GateCapabilities("FB", 2, s2);
            string[] s3 = { "ABS", "FA", "FB" };
            GateCapabilities g3 = new GateCapabilities("DAT", 200, s3);

            GateCapabilities[] GCaplist = { g1, g2, g3 };

            c.Channels = new ChanCaps[1];

            c.Channels[0] = new ChanCaps();
            c.Channels[0].Mode = new ChanModes[1];
            c.Channels[0].Mode[0] = new ChanModes();
            c.Channels[0].Mode[0].Name = "Direct";
            c.Channels[0].Mode[0].TGC = false;
            c.Channels[0].Mode[0].ACCoupled = false;

            c.Channels[0].GateCaps = GCaplist;

            return c;
        }


        /// <summary>
        /// Helper method to fill up the Capabilities structure
        /// </summary>
        /// <param name="numChannels">Number of input channels on the board</param>
        /// <returns></returns>
        private Capabilities MakeCaps(int numChannels)
        {
            switch (numChannels)
            {
                case 2:
                    return MakeCaps_2C();
                case 1:
                    return MakeCaps_1C();
                default:
                    throw new exAPI("Invalid Number of Channels");
            }
        }

        /// <summary>
        /// When an override returns true for a leaf gate, SetupPeakDetectors skips that gate and
        /// uses no detector slot for it.
        /// </summary>
        protected virtual bool IsSpecialGate(GateNode gate)
        {
            return false;
        }

        /// <summary>
        /// Refreshes BaseRate together with the channel count, so later rate math uses the board's
        /// current base rate.
        /// </summary>
        public virtual void SetNumChannels(int numChannels)
        {
            ChannelMode = numChannels;
            BaseRate = board.BaseRate;
        }
        
        /// <summary>
        /// Blocking one-shot: it requests nra * NumTriggers raw results, averages them in groups of
        /// nra, and peak-detects each average in software. Example: NumTriggers 4 and
        /// NumberOfResultsToAverage 8 request 32 raw results and return 4 results, or all 32 when
        /// DisableAveraging is set.
        /// </summary>
        public AcqResult[] CollectAcquisition(AcqParams_ALShell ap, int NumTriggers)
        {
            if (Collecting)
            {
                // Thrown before the try, so the flag owned by the running collection is left set.
                throw new exAPI("Already Collecting, Can't start another collection.");
            }
            try
            {
                // Set inside the try so that both catch blocks can clear it on failure.
                Collecting = true;
                m_AP = ap;
                SWGateTree = m_AP.GateTree;
                // Must run before SetupPeakDetectors, which reads m_APHW.AcqStart and its follower
                // array.
                m_APHW = AP_To_HW(m_AP);
                SetupPeakDetectors();

                // A value of 0 counts as one result per trigger.
                int nra = m_AP.NumberOfResultsToAverage;
                if (nra == 0)
                {
                    nra = 1;
                }
               
                // The board call can throw nsHardware.exDMATimeout, which the first catch
                // converts.
                nsHardware.Result[] ra = board.CollectData(m_APHW, nra * NumTriggers);

                nsHardware.Result[] r1 = null;
                r1 = MiscFunctions.AverageResult(ra, m_AP.AlignedAveraging, m_AP.DisableAveraging ? 1 : nra);

                // Cleared before results are built; a later failure still reaches a catch block,
                // which clears it again.
                Collecting = false;

                int numResults = NumTriggers;
                if (m_AP.DisableAveraging)
                {
                    // With averaging disabled, every raw result is reported, NumTriggers * nra in
                    // total. AverageResult was given a group of 1 then, so it returns them all.
                    numResults = NumTriggers*nra;
                }

                AcqResult[] res = new AcqResult[numResults];

                for (int i = 0; i < res.Length; i++)
                {
                    AcqResult r2 = new AcqResult(m_AP);
                    // Every result gets its own AcqResult and uses the SWGateTree snapshot taken
                    // at the start.
                    res[i] = MiscFunctions.SWPeakDetect(r1[i], m_AP, SWGateTree, ref r2);
                }
                return res;

            }
            catch (nsHardware.exDMATimeout exDMA)
            {
                // DMA timeouts keep their own exception type at API level and carry only the
                // message across.
                Collecting = false;
                throw new exDMATimeout(exDMA.Message);
            }
            catch (Exception ae)
            {
                // Any other failure, including an exAPI from parameter setup, is rewrapped as a
                // new exAPI that keeps only the message.
                Collecting = false;
                throw new exAPI(ae.Message);
            }
        }

        /// <summary>
        /// Unlike CollectAcquisition, this does not check Collecting before it starts.
        /// </summary>
        public void StartCollection(AcqParams_ALShell ap, int trigsBetweenWFs)
        {
            m_AP = ap;
            SWGateTree = m_AP.GateTree;

            // Writes into the caller's object, since m_AP refers to it. Because the value is then
            // at least 1, SetParamsFromGateTree always widens the window to cover the gate
            // extents.
            if (m_AP.NumberOfResultsToAverage < 1)
            {
                m_AP.NumberOfResultsToAverage = 1;
            }

            // Translation and peak detector setup happen before the flag is raised, so an
            // exception here leaves Collecting unchanged.
            m_APHW = AP_To_HW(m_AP);
            SetupPeakDetectors();

            Collecting = true;


            // Set after translation because AP_To_HW builds a fresh object without this field.
            m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
            // The board returns the parameters it actually uses, and the free-run methods read
            // this returned object.
            m_APHW = board.StartCollection(m_APHW);
        }

        /// <summary>
        /// Gives callers the hardware parameters the board returned, for example to read AcqLength.
        /// </summary>
        public nsHardware.AcqParams_ALShell StartCollectionWithHWAP(AcqParams_ALShell ap, int trigsBetweenWFs)
        {
            StartCollection(ap, trigsBetweenWFs);
            return m_APHW;
        }

        /// <summary>
        /// Returns raw hardware results with no averaging or peak detection; triggerCount * nra
        /// results are requested.
        /// </summary>
        public nsHardware.Result[] CollectFreeRunningHW(int triggerCount)
        {
            int nra = m_AP.NumberOfResultsToAverage;
            if (nra < 1)
            {
                nra = 1;
            }
            try
            {
                nsHardware.Result[] ra = board.CollectFreeRunData(m_APHW, triggerCount * nra);
                return ra;
            }
            catch (nsHardware.exDMATimeout exDMA)
            {
                // Only a DMA timeout clears Collecting here; other failures leave the free-run
                // state as it was.
                Collecting = false;
                throw new exDMATimeout(exDMA.Message);
            }
            catch (Exception ae)
            {
                throw new exAPI(ae.Message);
            }      
        }

        /// <summary>
        /// PeakDetect fills whatever object this returns, so an override changes the result type
        /// that CollectFreeRunning produces.
        /// </summary>
        public virtual AcqResult BuildNewAcqResult(AcqParams_ALShell Ap)
        {
            return new AcqResult(Ap);
        }

        /// <summary>
        /// Hands the averaged result and tree to the software peak detector, which fills the
        /// freshly built result.
        /// </summary>
        public virtual AcqResult PeakDetect(nsHardware.Result ravg, AcqParams_ALShell Ap, GateNode GateTree)
        {
            AcqResult res; 
            AcqResult _result0 = BuildNewAcqResult(Ap);
            res = MiscFunctions.SWPeakDetect(ravg, Ap, GateTree, ref _result0);
            return res;
        }

        /// <summary>
        /// Free-run counterpart of CollectAcquisition. It uses m_AP, m_APHW and SWGateTree from the
        /// last StartCollection and always averages, since it does not check DisableAveraging.
        /// </summary>
        public AcqResult[] CollectFreeRunning(int triggerCount)
        {
            int nra = m_AP.NumberOfResultsToAverage;
            if (nra < 1)
            {
                nra = 1;
            }

            try
            {
                nsHardware.Result[] ra = board.CollectFreeRunData(m_APHW, triggerCount * nra);

                // After the first read, later calls pass ClearCounters as false in the stored
                // m_APHW.
                m_APHW.EncTrigger.ClearCounters = false;

                // Integer division drops a trailing partial group: 10 raw results with nra 4 give
                // 2 results.
                AcqResult[] res = new AcqResult[ra.Length / nra];
                nsHardware.Result[] ravg = MiscFunctions.AverageResult(ra, m_AP.AlignedAveraging, nra);

                for (int i = 0; i < res.Length; i++)
                {
                    // Goes through the virtual PeakDetect, so derived classes can change the
                    // per-result processing.
                    res[i] = PeakDetect(ravg[i], m_AP, SWGateTree);
                }
                return res;
            }
            catch (nsHardware.exDMATimeout exDMA)
            {
                Collecting = false;
                throw new exDMATimeout(exDMA.Message);
            }
            catch (Exception ae)
            {
                throw new exAPI(ae.Message);
            }
        }

        /// <summary>
        /// The board is stopped before the flag is cleared, so a throwing stop leaves Collecting
        /// set.
        /// </summary>
        public void StopCollection()
        {
            board.StopCollection();
            Collecting = false;
        }

        public void EncTrigMultiShotStart()
        {
            board.EncTriggerScanLineStart();
        }

        public int FullWFDownloadLength
        {
            get
            {
                // Acquisition length in samples, from the last translation or from what the board
                // returned at StartCollection.
                return (int)m_APHW.AcqLength;
            }
        }

        /// <summary>
        /// Gets current Trigger Count for Free Run 1
        /// </summary>
        public uint TriggerCount
        {
            get { return board.TrigCnt; }
        }

        /// <summary>
        /// Set this to true to make follower gates track the rising edge of the specified gate instead of
        /// falling edge which is the default. Only works for AL8800 GT boards.
        /// </summary>
        public bool RisingEdgeMode
        {
            get { return mFollowerEdgeRising; }
            set { mFollowerEdgeRising = value; }
        }

        public bool UpdateDigitalIO
        {
            get { return _UpdateDigitalIO; }
            set { _UpdateDigitalIO = value; }
        }

        /// <summary>
        /// Writes bits, and also configures which bits are input and output
        /// </summary>
        /// <param name="Data"></param>
        public void SetDigitalIO(UInt16 Data, bool DirectionHigh, bool DirectionLow)
        {
        }
        
        /// <summary>
        /// Reads bits
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public UInt16 GetDigitalIO(UInt16 Data)
        {
            return 0;
        }

        /// <summary>
        /// Reads the counter value tracked by the board
        /// </summary>
        public int EncCount
        {
            // The setter passes the value straight to the board.
            get { return board.EncCount; }
            set { board.EncCount = (Int32)value; }
        }
        
        /// <summary>
        /// Clears Encoder Count
        /// </summary>
        public void ClearEncCount()
        {
            board.ClearEncCount();
        }
        
        /// <summary>
        /// Read-only property that returns the number of waveforms that can be stored in the card's memory.
        /// </summary>
        public UInt32 NumWFInMemory
        {
            // Fixed value, not read from the board.
            get { return 100000; }
        }
        
        /// <summary>
        /// Issues a software trigger from AL8PC
        /// </summary>
        public void IssueSoftwareTrigger()
        {
            board.IssueSoftwareTrigger();
        }

        public void SetIDLed()
        {

        }

        public void ClearIDLed()
        {

        }

        #endregion

        #region Hardware Translation

        /// <summary>
        /// Factory that ignores rHW; an override can build a different result type.
        /// </summary>
        protected virtual AcqResult BuildAcqResult(nsHardware.Result rHW, AcqParams_ALShell ap)
        {
            return new AcqResult(ap);
        }

        /// <summary>
        /// Copies status and waveforms, then lays out GateResults with the enabled followers first,
        /// in order, followed by every hardware gate. Times of flight are shifted by start, the
        /// acquisition start in samples, to become absolute positions. For example, AcqStart 10 µs
        /// at 100 MHz gives start 1000, so a TOF of 37 is reported as 1037.
        /// </summary>
        protected virtual AcqResult AcqResultFromHW(nsHardware.Result rHW)
        {
            AcqResult ar = BuildAcqResult(rHW, m_AP);
            // Enabled followers are counted from this result's own parameters, while offsets and
            // lengths further down come from m_APHW.
            nsHardware.AcqParams ap = (nsHardware.AcqParams)rHW.ap;

            ar.Status = rHW.Status;
            ar.NumberOfTriggerOverruns = rHW.NumberOfTriggerOverruns;
            ar.EncoderValue = rHW.EncoderValue;
            ar.HighTime = rHW.HighTime;
            ar.LowTime = rHW.LowTime;
            ar.BackReference = rHW.BackReference;			// Assigns Backreference tag set before this data was collected
            ar.Waveforms = new nsHardware.Waveform[rHW.Waveforms.Length];
            for (int i = 0; i < rHW.Waveforms.Length; i++)
            {
                ar.Waveforms[i] = rHW.Waveforms[i];
                ar.Waveforms[i].FullWaveform = rHW.Waveforms[i].FullWaveform;
            }
            nsHardware.ProcessingSetup ps = ap.Processing;


            int resultCount = 0;
            for (int i = 0; i < ps.Followers.Length; i++)
            {
                if (ps.Followers[i].Enable)
                {
                    resultCount++;
                }
            }
            // The array is sized exactly, so j ends at its last index.
            resultCount += rHW.Gates.Length;

            ar.GateResults = new GateResultElement[resultCount];

            int j = 0;
            int start = (int)(m_AP.AcqStart.us * m_AP.SampleRate.MHz);
            // Index i must match the follower order, which SetupPeakDetectors takes from
            // master.Followers in the same order.
            GateNode[] followerGates = master.Followers;

            for (int i = 0; i < ps.Followers.Length; i++)
            {
                nsHardware.FollowerSetup ipf = ps.Followers[i];

                if (ipf.Enable)
                {
                    string gateId = followerGates[i].ID;
                    master.Parent(gateId);

                    int reference = 0;
                    // Reference 1 marks an ABS-parented follower (see SetupPeakDetectors); other
                    // followers are placed relative to the TOF of the follower before them.
                    if (ipf.Reference != 1)
                    {
                        reference = rHW.Followers[i - 1].TOF;
                    }
                    GateResultElement g = new GateResultElement(gateId);
                    // Subtracts the 1 that SetupPeakDetectors added to Offset. A gate at 2 µs at
                    // 100 MHz with absOffset 102 gives Offset 303 and Start 302.
                    g.Start = (int)this.m_APHW.Processing.Followers[i].Offset + reference - 1;
                    g.Length = (int)this.m_APHW.Processing.Followers[i].Length;
                    g.Threshold = this.m_APHW.Processing.Followers[i].Threshold;
                    g.Follower = true;
                    // Only the edge the hardware was told to track is filled in: rising fields for
                    // a positive crossing, falling fields otherwise.
                    if (ipf.PosThresCross)
                    {
                        g.TRE = (int)(rHW.Followers[i].TOF + start);
                        g.REF = rHW.Followers[i].Found;
                    }
                    else
                    {
                        g.TFE = (int)(rHW.Followers[i].TOF + start);
                        g.FEF = rHW.Followers[i].Found;
                    }
                    ar.GateResults[j] = g;
                    j++;
                }
            }

            for (int i = 0; i < rHW.Gates.Length; i++)
            {
                nsHardware.HWGateResult gr = rHW.Gates[i];
                GateResultElement gx = new GateResultElement(
                    (int)gr.Start,
                    (int)gr.Length,
                    gr.Threshold,
                    gr.ConsiderThreshold,
                    gr.PPA,
                    gr.NPA,
                    gr.PPF,
                    (int)(gr.TOFPP + start),
                    gr.NPF,
                    (int)(gr.TOFNP + start),
                    gr.REF,
                    (int)(gr.TOFRE + start),
                    gr.FEF,
                    (int)(gr.TOFFE + start),
                    gr.Name,
                    gr.ParentName,
                    gr.Enabled,
                    false,
                    gr.Channel
                    );
                // Gates directly under ABS are reported 2 samples later than their hardware start;
                // gates under followers are not shifted.
                string parent = m_AP.GateTree.Parent(gr.Name);

                if (parent == "ABS")
                {
                    gx.Start += 2;
                }

                ar.GateResults[j] = gx;
                j++;
            }
            return ar;
        }

        protected virtual nsHardware.AcqParams_ALShell BuildHWParam()
        {
            return new nsHardware.AcqParams_ALShell(board);
        }

        /// <summary>
        /// Builds a fresh hardware parameter set on each call. As a side effect it writes start
        /// times into m_AP and replaces any zero input range in the caller's channel parameters
        /// with 1 V. Enum fields are cast by numeric value, so each API enum must share values with
        /// its hardware counterpart.
        /// </summary>
        protected virtual nsHardware.AcqParams_ALShell AP_To_HW(AcqParams_ALShell ap)
        {
            // Setup Acq Params
            nsHardware.AcqParams_ALShell hwap = BuildHWParam();

            // Runs first so that AcqStart, WaveformStart and the lengths are in place before the
            // rest of the setup.
            SetParamsFromGateTree(hwap, ap);
            hwap.numChannels = ChannelMode;

            hwap.Processing.Enable = true;

            // Hardware averaging is requested only in Hardware mode with averaging enabled; in
            // that branch DisableHWAveraging is always false.
            if (ap.AveragingMode == AcqParams.eAveragingMode.Hardware && !ap.DisableAveraging)
            {

                hwap.NumberOfResultsToHWAverage = ap.NumberOfResultsToAverage;
                hwap.AlignedHWAveraging = ap.AlignedAveraging;
                hwap.DisableHWAveraging = ap.DisableAveraging;
            }
            else
            {
                // Zero leaves averaging to software.
                hwap.NumberOfResultsToHWAverage = 0;
            }

            // The board converts the millivolt threshold into its own range value.
            hwap.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
            // Example with BaseRate 100: 50 MHz gives divisor 1 and interpolation 1, while 200 MHz
            // gives divisor 0 and interpolation 2.
            hwap.SampleRateDivisor = GetSampRateDivisor(ap.SampleRate.MHz);
            hwap.InterpolationFactor = GetInterpolationRate(ap.SampleRate.MHz);

            // A one-channel board throws exAPI here when the requested rate needs an interpolation
            // factor above 1.
            CheckForInterpolation(hwap);

            hwap.MultiTriggerCount = ap.MultiTriggerCount;
            
            // Holdoff in microseconds times a fixed factor, truncated: 2 µs gives 250 normally and
            // 293 in high-speed mode.
            if(highSpeed)
                hwap.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 146.5);
            else
                hwap.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 125.0);

            hwap.TriggerPol = ap.TriggerPol;
            // Cast by numeric value, so reordering either enum changes the mode that is selected.
            hwap.TriggerMode = (nsHardware.eTriggerMode)(ap.TriggerMode);

            hwap.EncTrigger.Mode = (nsHardware.eEncoderMode)(ap.EncTrigger.Mode);
            hwap.AdvancedTriggerValue = ap.AdvancedTriggerValue;
            hwap.triggerWidth = (nsHardware.AcqParams_ALShell.eTriggerWidth)ap.TriggerWidth;
            hwap.DecimationMode = (nsHardware.AcqParams_ALShell.eDecimationMode)ap.DecimationMode;

            // Encoder Trigger
            hwap.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
            hwap.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
            hwap.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
            // Comes from the UpdateDigitalIO property, not from ap.
            hwap.EncTrigger.UpdateDigitalIO = _UpdateDigitalIO;
            hwap.EncTrigger.Increment = ap.EncTrigger.Increment;
            hwap.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
            hwap.EncTrigger.Select = ap.EncTrigger.Select;
            hwap.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
            hwap.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;

            hwap.InputChannel = (nsHardware.eInputChannel)ap.InputChannel;
            hwap.EncTrigger.EnableDualTrigger = ap.EncTrigger.EnableDualTrigger;

            // The delays are divided in decimal and truncated: 100 gives 6 (6.25) normally and 7
            // (about 7.32) in high-speed mode. A quotient outside the UInt16 range throws
            // OverflowException.
            decimal Delay_Conversion = 16m;
            if (highSpeed)
                Delay_Conversion = 13.6518m;

            hwap.EncTrigger.DualTriggerDelay1 = (UInt16)((decimal)ap.EncTrigger.DualTriggerDelay1 / Delay_Conversion);
            hwap.EncTrigger.DualTriggerDelay2 = (UInt16)((decimal)ap.EncTrigger.DualTriggerDelay2 / Delay_Conversion);
            hwap.EncTrigger.DualTriggerDelay3 = (UInt16)((decimal)ap.EncTrigger.DualTriggerDelay3 / Delay_Conversion);
            hwap.EncTrigger.DualTriggerDelay4 = (UInt16)((decimal)ap.EncTrigger.DualTriggerDelay4 / Delay_Conversion);


            // Transfer params from generic model to specific AcqParams per channel
            // Do the Acqparams first so CalcXXXRange will work
            for (int i = 0; i < ap.ChanParams.Length; i++)
            {
                // Assumes hwap has at least as many channel entries as ap; each ap entry must be a
                // ChanParams_ALShell or the cast throws.
                nsHardware.ChanParams_ALShell cp_hw = hwap.ChanParams[i];
                ChanParams_ALShell cp_aw = (ChanParams_ALShell)ap.ChanParams[i];
                // Writes back into the caller's channel object, so the 1 V default stays in place
                // after this call.
                if (cp_aw.InputRange.V == 0)
                {
                    cp_aw.InputRange.V = 1.0;
                }

                cp_hw.InputRange = (Int32)cp_aw.InputRange.mV;
                cp_hw.InputOffset = cp_aw.InputOffset;
                cp_hw.ADOffset = cp_aw.ADOffset;
                cp_hw.UsedBGain = cp_aw.UsedBGain;
                cp_hw.StepGain = cp_aw.StepGain;
                cp_hw.FineGain = cp_aw.FineGain;
                // The threshold is scaled against the input range, which is why a zero range is
                // replaced first.
                cp_hw.SignalThreshold = board.CalcThresholdTriggerRange((Int32)cp_aw.SignalThreshold.mV, cp_aw.InputRange.mV);
            }

            // Sine is used when the type matches none of the three branches below.
            nsHardware.eWFGeneratorType wfType = nsHardware.eWFGeneratorType.Sine;

            if(ap.wfParams.type == WFParams_ALShell.WFType.Sine)
                wfType = nsHardware.eWFGeneratorType.Sine;
            else if(ap.wfParams.type == WFParams_ALShell.WFType.Square)
                wfType = nsHardware.eWFGeneratorType.Square;
            else if(ap.wfParams.type == WFParams_ALShell.WFType.Triangle)
                wfType = nsHardware.eWFGeneratorType.Triangle;

            hwap.wfGenerator = new nsHardware.ALShell_WFGenerator(wfType, ap.wfParams.FrequencyInKHz, ap.wfParams.AmpInMv, ap.wfParams.burst, ap.wfParams.noise);
            return hwap;
        }


        /// <summary>
        /// Virtual; only single-channel mode with a factor above 1 is rejected here.
        /// </summary>
        protected virtual void CheckForInterpolation(nsHardware.AcqParams_ALShell apHW)
        {
            if (ChannelMode == 1 && apHW.InterpolationFactor > 1)
            {
                throw new exAPI("This board does not support Upsampling.");
            }
        }

        /// <summary>
        /// Sets the hardware acquisition window in samples from the root gate. With children, the
        /// extent is TreeStart to TreeEnd; without, it is the root's own start and length. The
        /// window is then merged with the root's Start and Length. The start times it derives are
        /// written to this.m_AP, which the callers have already set to ap.
        /// </summary>
        protected virtual void SetParamsFromGateTree(
            nsHardware.AcqParams_ALShell apHW,
            AcqParams_ALShell ap
            )
        {
            double minStart = Double.MaxValue;
            double maxEnd = 0.0;


            // Kept apart from the extent, which comes from TreeStart and TreeEnd when the root has
            // children.
            double treeStart = ap.GateTree.Start.us;
            double treeLength = ap.GateTree.Length.us;

            try
            {
                double gateStart = 0.0;
                double gateEnd = 0.0;

                // Only the root node is examined; the reported tree extent stands in for its
                // descendants.
                GateNode g = ap.GateTree;

                if (g.Children.Length > 0)
                {
                    Time t = g.TreeStart;
                    gateStart = t.us;
                    gateEnd = g.TreeEnd.us;
                }
                else
                {
                    gateStart = g.Start.us;
                    gateEnd = g.Start.us + g.Length.us;
                }

                if (gateEnd > maxEnd)
                {
                    maxEnd = gateEnd;
                }
                if (gateStart < minStart)
                {
                    minStart = gateStart;
                }
            }
            catch
            {
            }

            // Forces a window of at least 1 µs when the end does not lie after the start.
            if (maxEnd <= minStart)
            {
                maxEnd = minStart + 1.0;
            }

            // Truncation to whole samples: 4.005 µs at 100 MHz gives 400.
            int minStartSamples = (int)(minStart * ap.SampleRate.MHz);
            int maxEndSamples = (int)(maxEnd * ap.SampleRate.MHz);
            int treeStartSamples = (int)(treeStart * ap.SampleRate.MHz);
            int treeEndSamples = treeStartSamples + (int)(treeLength * ap.SampleRate.MHz);

            // When averaging is set, the tree range is widened to cover the extent.
            // treeStartSamples can then not exceed minStartSamples, so only the else branch below
            // can run.
            if (ap.NumberOfResultsToAverage > 0)
            {
                treeStartSamples = Math.Min(minStartSamples, treeStartSamples);
                treeEndSamples = Math.Max(maxEndSamples, treeEndSamples);
            }

            // Reached only without averaging, when the root starts before the extent; the
            // acquisition then starts at the root and the waveform at offset 0.
            if (minStartSamples > treeStartSamples)
            {
                apHW.AcqStart = treeStartSamples;
                apHW.WaveformStart = 0;
                this.m_AP.AcqStart = new Time(
                    ((double)(apHW.AcqStart / ap.SampleRate.MHz))
                    );
                this.m_AP.WaveformStart = this.m_AP.AcqStart;
                this.m_AP.WaveformStart_Samples = apHW.AcqStart;
            }
            else
            {
                // Example at 100 MHz with extent 4–20 µs and root 5 µs, length 10 µs: minStart 400
                // and tree start 500 widen to 400. AcqStart becomes 398 and WaveformStart 2, so
                // m_AP gets AcqStart 3.98 µs and WaveformStart 4 µs (400 samples).
                apHW.AcqStart = minStartSamples;
                apHW.WaveformStart = treeStartSamples - minStartSamples;
                // Acquisition begins 2 samples early, and WaveformStart grows by 2 so the waveform
                // still lands on the same absolute sample.
                apHW.AcqStart -= 2;
                apHW.WaveformStart += 2;
                this.m_AP.AcqStart = new Time(
                    ((double)(apHW.AcqStart / ap.SampleRate.MHz))
                    );
                this.m_AP.WaveformStart = new Time(
                    (((double)apHW.AcqStart + (double)apHW.WaveformStart) / ((double)ap.SampleRate.MHz))
                    );
                this.m_AP.WaveformStart_Samples = apHW.AcqStart + apHW.WaveformStart;
            }

            // Recorded in samples for AcqResultFromHW and peak detector offsets.
            this.m_AP.AcqStart_Samples = apHW.AcqStart;

            // Continuing the example: the ends are both 2000, so AcqLength is 2000-398 = 1602.
            if (maxEndSamples > treeEndSamples)
            {
                apHW.AcqLength = maxEndSamples - apHW.AcqStart;
            }
            else
            {
                apHW.AcqLength = treeEndSamples - apHW.AcqStart;
            }
            // Keeps the waveform start from falling before the acquisition start.
            if (apHW.WaveformStart < 0)
            {
                apHW.WaveformStart = 0;
            }
            // With averaging, the waveform spans the acquisition minus the 2 leading samples: 1600
            // in the example.
            if (ap.NumberOfResultsToAverage > 0)
            {
                apHW.WaveformLength = (int)(apHW.AcqLength - 2);
            }
            else
            {
                // Without averaging, the waveform length is just the root length in samples.
                apHW.WaveformLength = (int)(treeLength * ap.SampleRate.MHz);
            }
        }

        /// <summary>
        /// This returns the first detector that is unused, or that already serves the same
        /// reference, ends at least 2 samples before start, and has a free gate slot. start is
        /// reduced by that detector's EndingOffset, so it becomes relative to it. A detector that
        /// matches but is full leaves start as it is. Throws when none fits.
        /// </summary>
        private nsHardware.PeakDetectorSetup GetAvailablePeakDetector(ref int start,
            byte reference)
        {
            nsHardware.PeakDetectorSetup r = null;
            int num = 0;
            // Detectors are searched in array order, so lower-index detectors fill first.
            for (int i = 0; i < this.m_APHW.Processing.PeakDetectors.Length; i++)
            {
                r = this.m_APHW.Processing.PeakDetectors[i];
                num = r.NumberOfEnabledGates;
                nsHardware.eReference fsfId;
                // 0 maps to Absolute and 1–4 to FSF1–FSF4; any other value also maps to Absolute.
                switch (reference)
                {
                    case 0:
                        fsfId = nsHardware.eReference.Absolute;
                        break;
                    case 1:
                        fsfId = nsHardware.eReference.FSF1;
                        break;
                    case 2:
                        fsfId = nsHardware.eReference.FSF2;
                        break;
                    case 3:
                        fsfId = nsHardware.eReference.FSF3;
                        break;
                    case 4:
                        fsfId = nsHardware.eReference.FSF4;
                        break;
                    default:
                        fsfId = nsHardware.eReference.Absolute;
                        break;
                }

                // An empty detector is claimed for this reference, and start is left unchanged.
                if (num == 0)
                {
                    r.Reference = fsfId;
                    return r;
                }
                else if (r.Reference == fsfId &&
                        r.EndingOffset + 2 < start)
                {
                    if (num < r.Gates.Length)
                    {
                        // Example: EndingOffset 100 and start 150 pass the gap test (102 < 150),
                        // and start becomes 50.
                        start -= r.EndingOffset;
                        return r;
                    }
                }
            }
            throw new exAPI("Can't set up peak detectors");
        }

        /// <summary>
        /// Programs the hardware in three passes: followers from master.Followers, then root leaf
        /// gates on Absolute-referenced detectors, then each follower's leaf children on detectors
        /// referenced to that follower. Any failure while placing a gate becomes exAPI.
        /// ValidatePeakDetectors then extends AcqLength to cover every placed gate.
        /// </summary>
        protected virtual void SetupPeakDetectors()
        {
            // AcqResultFromHW reads this tree later, so it follows the latest collection.
            master = this.m_AP.GateTree;
            // Root start in samples relative to the acquisition start: root 5 µs at 100 MHz with
            // AcqStart 398 gives 102.
            int absOffset =	(int)((double)(this.master.Start.us * this.m_AP.SampleRate.MHz - (double)this.m_APHW.AcqStart))	;

            // Hardware follower slots beyond the tree's follower count are disabled.
            for (int j = 0; j < this.m_APHW.Processing.Followers.Length; j++)
            {
                nsHardware.FollowerSetup follower = this.m_APHW.Processing.Followers[j]	;
                GateNode[] followers = this.master.Followers;
                if (j < followers.Length)
                {
                    GateNode g = followers[j];
                    try
                    {
                        // An exception anywhere in this block is swallowed, leaving that follower
                        // slot only partly updated.
                        string parentName = this.master.Parent(followers[j].ID);
                        int refOffset;
                        if (parentName == "ABS")
                        {
                            refOffset = absOffset;
                            follower.Reference = 1;
                        }
                        else
                        {
                            refOffset = 0;
                            follower.Reference = 0;
                        }
                        // Example: a follower at 1 µs at 100 MHz under ABS with absOffset 102
                        // gives 100 + 102 + 1 = 203. AcqResultFromHW subtracts the 1 again.
                        follower.Offset = (int)(g.Start.us * this.m_AP.SampleRate.MHz) + refOffset + 1;
                        follower.Length = (int)(g.Length.us * this.m_AP.SampleRate.MHz);

                        // The gate threshold is scaled by 32768: 0.5 gives 16384.
                        follower.Threshold = (Int16)(g.Threshold * 32768.0);
                        follower.Channel = (byte)g.Channel;
                        follower.AbsValue = g.RectifyPeakData;
                        follower.Enable = true;
                        // Gate mode 0 selects positive threshold crossing; any other mode selects
                        // the falling edge.
                        follower.PosThresCross = (int)g.Mode == 0;
                        follower.GateName = g.ID;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Disabled slots are skipped when AcqResultFromHW counts and lays out results.
                    follower.Enable = false;
                }
            }

            this.m_APHW.Processing.PeakDetectors.Initialize();
            nsHardware.PeakDetectorSetup detector;
            // Finds the most negative leaf-child start under any follower, in samples; it stays 0
            // if none is negative.
            int negOffset = 0;
            GateNode[] followerGates = this.master.Followers;

            for (int f = 0; f < followerGates.Length; f++)
            {
                string followerId = followerGates[f].ID;
                GateNode[] children = this.master.Gate(followerId).Children;
                for (int c = 0; c < children.Length; c++)
                {
                    if (children[c].Children.Length == 0)
                    {
                        int childStart = (int)(children[c].Start.us * this.m_AP.SampleRate.MHz);
                        if (childStart < negOffset)
                        {
                            negOffset = childStart;
                        }
                    }
                }
            }

            // Shifts the delay so that the earliest child lands at sample 2: a child at -0.3 µs at
            // 100 MHz gives -30, so the delay is 32; with no negative child it is 2.
            negOffset = 2 - negOffset;
            this.m_APHW.Processing.NegativeOffsetDelay = (short)negOffset;
            try
            {
                GateNode[] rootChildren = this.master.Children;
                for (int c = 0; c < rootChildren.Length; c++)
                {
                    // Only leaf children of the root get detector slots, and special gates are
                    // skipped.
                    if (!IsSpecialGate(rootChildren[c]) && (rootChildren[c].Children.Length == 0))
                    {
                        // Example with negOffset 2: a root gate at 2 µs at 100 MHz with absOffset
                        // 102 gives 200 + 102 + 2 - 2 = 302.
                        int offset = (int)(rootChildren[c].Start.us * this.m_AP.SampleRate.MHz) + absOffset + negOffset - 2	;
                        detector = GetAvailablePeakDetector(ref offset, 0);
                        // The next free slot is at index NumberOfEnabledGates, and a GateSetup is
                        // created there if the slot is empty.
                        int gateIndex = detector.NumberOfEnabledGates;
                        if (detector.Gates[gateIndex] == null)
                        {
                            detector.Gates[gateIndex] = new nsHardware.GateSetup();
                        }
                        detector.Gates[gateIndex].Offset = offset;
                        detector.Gates[gateIndex].Length = (int)(rootChildren[c].Length.us * this.m_AP.SampleRate.MHz);
                        detector.Gates[gateIndex].Threshold = (short)(rootChildren[c].Threshold * 32768.0);
                        detector.Gates[gateIndex].ConsiderThreshold = (short)(rootChildren[c].ConsiderThreshold * 32768.0);
                        detector.Gates[gateIndex].GateName = rootChildren[c].ID;
                        detector.Gates[gateIndex].ParentGateName = "ABS";
                        detector.Gates[gateIndex].Channel = (byte)rootChildren[c].Channel;
                        detector.Gates[gateIndex].Enable = true;
                        detector.Gates[gateIndex].Absmode = rootChildren[c].RectifyPeakData;
                    }
                }
            }
            catch
            {
                // Any failure here, including running out of detectors, is reported with one fixed
                // message.
                throw new exAPI("Can't set up peak detectors");
            }

            for (int f = 0; f < followerGates.Length; f++)
            {
                // The outer try catches only failures while looking up the follower's gate; such a
                // follower is skipped. The inner catch turns every placement failure into exAPI,
                // which the outer block rethrows.
                try
                {
                    string followerId = followerGates[f].ID;
                    GateNode[] children = this.master.Gate(followerId).Children;
                    try
                    {
                        if (children.Length > 0)
                        {
                            for (int c = 0; c < children.Length; c++)
                            {
                                if (!IsSpecialGate(children[c]) &&
                                   (children[c].Children.Length == 0))
                                {
                                    // Offsets here are relative to the follower, shifted by the
                                    // negative-offset delay: a child at -0.3 µs with negOffset 32
                                    // gives 2.
                                    int offset = (int)(children[c].Start.us * this.m_AP.SampleRate.MHz) + negOffset;
                                    // Follower index f+1 maps to FSF1–FSF4 for the first four
                                    // followers.
                                    detector = GetAvailablePeakDetector(ref offset,
                                        (byte)(f + 1));
                                    int gateIndex = detector.NumberOfEnabledGates;
                                    if (detector.Gates[gateIndex] == null)
                                    {
                                        detector.Gates[gateIndex] = new nsHardware.GateSetup();
                                    }
                                    detector.Gates[gateIndex].Offset = offset;
                                    detector.Gates[gateIndex].Length = (int)(children[c].Length.us * this.m_AP.SampleRate.MHz);
                                    detector.Gates[gateIndex].Threshold = (short)(children[c].Threshold * 32768.0);
                                    detector.Gates[gateIndex].ConsiderThreshold = (short)(children[c].ConsiderThreshold * 32768.0);
                                    detector.Gates[gateIndex].GateName = children[c].ID;
                                    detector.Gates[gateIndex].ParentGateName = followerId;
                                    detector.Gates[gateIndex].Channel = (byte)children[c].Channel;
                                    detector.Gates[gateIndex].Enable = true;
                                    detector.Gates[gateIndex].Absmode = children[c].RectifyPeakData;
                                }
                            }
                            continue;
                        }
                        continue;
                    }
                    catch
                    {
                        throw new exAPI("Can't set up peak detectors");
                    }
                }
                catch (exAPI)
                {
                    throw;
                }
                catch
                {
                    continue;
                }
            }
            // Runs last, so AcqLength can grow to cover gates placed after the window was
            // computed.
            this.ValidatePeakDetectors(this.m_APHW);
        }

        /// <summary>
        /// Extends AcqLength to the furthest end of any enabled gate and never shrinks it.
        /// </summary>
        private void ValidatePeakDetectors(nsHardware.AcqParams_ALShell ap)
        {
            nsHardware.PeakDetectorSetup[] pda = ap.Processing.PeakDetectors;
            nsHardware.FollowerSetup[] fsa = ap.Processing.Followers;
            int maxEnd = 0;
            for (int i = 0; i < pda.Length; i++)
            {
                // FSF1–FSF4 map to follower slots 0–3; Absolute detectors keep -1 and add nothing.
                int fsf = -1;
                switch (pda[i].Reference)
                {
                    case nsHardware.eReference.FSF1:
                        fsf = 0;
                        break;
                    case nsHardware.eReference.FSF2:
                        fsf = 1;
                        break;
                    case nsHardware.eReference.FSF3:
                        fsf = 2;
                        break;
                    case nsHardware.eReference.FSF4:
                        fsf = 3;
                        break;
                    default:
                        break;
                }
                for (int j = 0; j < pda[i].NumberOfEnabledGates; j++)
                {
                    int end = pda[i].Gates[j].Length + pda[i].Gates[j].Offset;
                    if (fsf >= 0)
                    {
                        // For follower-referenced gates, the follower's window end is added:
                        // follower Offset 203 and Length 100 with a gate at offset 2, length 50,
                        // end at 355.
                        end += (fsa[fsf].Offset + fsa[fsf].Length);
                    }

                    if (end > maxEnd)
                    {
                        maxEnd = end;
                    }
                }
            }

            // With the earlier example AcqLength stays 1602, since 355 is smaller.
            if (maxEnd > ap.AcqLength)
            {
                ap.AcqLength = maxEnd;
            }
        }

        #endregion
    }
}
