using System;
using System.Diagnostics;
using System.Linq;

namespace nsNorriRix.nsAPI
{
    using nsHardware.nsAL8xGT;
    using nsHardware.SupportHW;
    using HW = nsNorriRix.nsHardware;
    public class AL8xGT : IALAPI
	{
        ///<summary>the board number</summary>
		protected int BoardNumber;
        /// <summary>the hardware driver for the board</summary>
        public nsHardware.nsAL8xGT.AL8xGT board;
        ///<summary>this is the AP given by the user</summary>
        protected AcqParams_AL8xGT m_AP;
        ///<summary>this is the Hw AP computed from AP</summary>
        protected nsHardware.AcqParams_AL8xGT m_APHW;
        ///<summary>this is the Gatetree, stored for use in Avg's</summary>
        protected GateNode SWGateTree;
        protected bool mFollowerEdgeRising = false;
        ///<summary>used to keep track if an acq is running or not</summary>
        protected bool Collecting = false;
        ///<summary>this is the highest acq rate of the board in per 1MHz samples</summary>
		protected int BaseRate;
        ///<summary>this is the number of channels for the API.</summary>
		protected int ChannelMode = 2; //2 = full, 1 = interlaced
        
        protected GateNode master = new GateNode();
        protected bool highSpeed; 
        private bool _UpdateDigitalIO = true;
        
        
        
        #region CREATORS

        public AL8xGT(int boardnumber, int NumChannels) 
            : this(boardnumber, NumChannels, false)
	    {
	    }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="boardnumber">BoardNumber</param>
        /// <param name="NumChannels">NumberOfChannels</param>
        /// <param name="HighSpeed"></param>
	    public AL8xGT(int boardnumber, int NumChannels, bool HighSpeed)
		{
		    BoardNumber = boardnumber;
            highSpeed = HighSpeed;
            CreateOurObjects(boardnumber, NumChannels);
		}

        protected virtual void CreateOurObjects(int boardnumber, int NumChannels)
        {
            // Uses the field set by the constructor, not the parameter.
            board = new nsHardware.nsAL8xGT.AL8xGT(BoardNumber, true, highSpeed);
            // Must run before building the hardware AP because it loads BaseRate from the board.
            SetNumChannels(NumChannels);
            m_APHW = new nsHardware.AcqParams_AL8xGT((IProcessingCaps)board);
            m_AP = new AcqParams_AL8xGT();
        }
        #endregion

        #region Board Properties
        public string BoardType { get { return board.BoardType; } }
        public int SerialNumber { get { return board.SerialNumber; } }
        public int FPGAVersion { get { return board.FPGAVersion; } }
        public int OEMNumber { get { return board.OEMNumber; } }
        public int subVendorID { get { return board.subVendorID; } }
        public int subSystemID { get { return board.subSystemID; } }
        /// <summary>
        /// This spits out some basic info about the board itself.
        /// </summary>
        /// <returns>string containing diagnostics information</returns>
        public string Diagnostics
        {
            get
            {
                string s = BoardType + " API Diagnostics\n";
                s += "------------------\n";
                Version v = new Version ();
                string ver = v.FullName();
                // Takes the second comma-separated field of the full name, which is assumed to be
                // present.
                string [] tempstr = ver.Split (new char[] { ',' }, 4);
                s += string.Format ("LORBERIO_API{0}\n\n", tempstr [1]);

                s += this.board.Diagnostics;
                return s;
            }
        }

        public string DiagnosticsBurnin { get { return board.DiagnosticsBurnIn; } }
        public string DumpFPGARegs { get { return (board.DumpFPGARegs()); } }
        public virtual int BitsPerSample { get { return 8; } }
        
        public Capabilities GetCapabilities
        {
            get
            {
                return MakeCaps(ChannelMode);
            }
        }

        public int EncData { get { return board.hardware.FPGA.ENCDATA; } }
        #endregion

        #region helpers
        protected int GetSampRateDivisor(double sr)
		{
			// does not guarantee legal sr, requires a sr divisible by 100K
			return (int)(((double)BaseRate / sr) - 1.0);
		}

		protected double GetSampRate(int d)
		{
			return BaseRate / ((double)d+1.0);
		}
        /// <summary>
        /// Checks if the sample rate is above the cut-off frequency and returns the interpolation factor. This is only valid on certain boards.
        /// </summary>
        /// <param name="sr"></param>
        /// <returns></returns>
        protected int GetInterpolationRate(double sr)
        {
            int rate = 1;
            if (sr > BaseRate)
            {
                // Truncates, so a rate of 2.5 times BaseRate gives 2.
                rate = (int)(sr / BaseRate);
            }
            return rate;
        }
        #endregion
        
        #region methods
        #region Capability  Descriptors
        /// <summary>
        /// Make the Caps for 2 Channel Mode
        /// </summary>
        /// <returns></returns>
        protected virtual Capabilities MakeCaps_2C()
        {
            Capabilities m_caps = new Capabilities();
            // Interleaving boards list 4x and 2x BaseRate ahead of the divided rates.
            if (board.hardware.Features.Interleave)
            {
                m_caps.SampleRates = new Frequency[256 + 2];
                m_caps.SampleRates[0] = new Frequency(BaseRate * 4);
                m_caps.SampleRates[1] = new Frequency(BaseRate * 2);
                for (int i = 0; i < 256; ++i)
                {
                    m_caps.SampleRates[i + 2] = new Frequency((double)BaseRate / (i + 1));
                }
            }
            else
            {
                m_caps.SampleRates = new Frequency[256];
                for (int i = 0; i < 256; ++i)
                {
                    m_caps.SampleRates[i] = new Frequency((double)BaseRate / (i + 1));
                }
            }
            string[] PriLegalRefs = new string[] { "ABS" };
            GateCapabilities PriGC = new GateCapabilities("FA", 2, PriLegalRefs);
            string[] FA2TELegalRefs = new string[] { "ABS", "FA" };
            GateCapabilities FA2TEGC = new GateCapabilities("FB", 2, FA2TELegalRefs);

            //DataGate
            string[] DATLegalRefs = new string[] { "ABS", "FA", "FB" };
            GateCapabilities DatGC = new GateCapabilities("DAT", 200, DATLegalRefs);
            GateCapabilities[] GCs = new GateCapabilities[3] { PriGC, FA2TEGC, DatGC };
            
            m_caps.Channels = new ChanCaps[2];
            for (int i = 0; i < 2; ++i)
            {
                m_caps.Channels[i] = new ChanCaps();
                
                m_caps.Channels[i].Mode = new ChanModes[1];
                m_caps.Channels[i].Mode[0] = new ChanModes();
                m_caps.Channels[i].Mode[0].Name = "Direct";
                m_caps.Channels[i].Mode[0].TGC = false;
                m_caps.Channels[i].Mode[0].ACCoupled = false;
                m_caps.Channels[i].GateCaps = GCs;
                // Always sets channel 0's TGC caps, so channel 1 keeps whatever default TGCCaps
                // the constructor leaves.
                m_caps.Channels[0].TGCCaps = new TGCcaps();
                m_caps.Channels[0].TGCCaps.TimeIncrement = new Time(0);
            }

            return m_caps;
        }
        /// <summary>
        /// Make the Caps for 1 channel mode
        /// </summary>
        /// <returns></returns>
        protected virtual Capabilities MakeCaps_1C()
        {
            Capabilities m_caps = new Capabilities();
            if (board.hardware.Features.Interleave)
            {
                m_caps.SampleRates = new Frequency[256 + 2];
                m_caps.SampleRates[0] = new Frequency(BaseRate * 8);
                m_caps.SampleRates[1] = new Frequency(BaseRate * 4);
                m_caps.SampleRates[2] = new Frequency(BaseRate * 2);
                // Runs 255 times so that 3 fixed rates plus 255 divided rates fill the 258 slots.
                for (int i = 0; i < 255; ++i)
                {
                    m_caps.SampleRates[i + 3] = new Frequency((double)BaseRate / (i + 1));
                }
            }
            else
            {
                m_caps.SampleRates = new Frequency[256];
                for (int i = 0; i < 256; ++i)
                {
                    m_caps.SampleRates[i] = new Frequency((double)BaseRate / (i + 1));
                }
            }
            string[] PriLegalRefs = new string[] { "ABS" };
            GateCapabilities PriGC = new GateCapabilities("FA", 2, PriLegalRefs);
            string[] FA2TELegalRefs = new string[] { "ABS", "FA" };
            GateCapabilities FA2TEGC = new GateCapabilities("FB", 2, FA2TELegalRefs);

            //DataGate
            string[] DATLegalRefs = new string[] { "ABS", "FA", "FB" };
            GateCapabilities DatGC = new GateCapabilities("DAT", 200, DATLegalRefs);
            GateCapabilities[] GCs = new GateCapabilities[3] { PriGC, FA2TEGC, DatGC };
            
            m_caps.Channels = new ChanCaps[1];
            
            m_caps.Channels[0] = new ChanCaps();

            m_caps.Channels[0].Mode = new ChanModes[1];
            m_caps.Channels[0].Mode[0] = new ChanModes();
            m_caps.Channels[0].Mode[0].Name = "Direct";
            m_caps.Channels[0].Mode[0].TGC = false;
            m_caps.Channels[0].Mode[0].ACCoupled = false;
            m_caps.Channels[0].GateCaps = GCs;
            m_caps.Channels[0].TGCCaps = new TGCcaps();
            m_caps.Channels[0].TGCCaps.TimeIncrement = new Time(0);

            return m_caps;
        }
        /// <summary>
        /// Make the caps for the described Channel number
        /// </summary>
        /// <param name="numChannels">number of channels; 2 in maximum sample rate</param>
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

        #endregion

        #region virtual stuff: first level inheretance should override these
        protected virtual bool IsSpecialGate(GateNode gate) { return false; }
        #endregion

        public virtual void SetNumChannels(int numChannels)
        {
            ChannelMode = numChannels;
            BaseRate = board.BaseRate;
        }
        
        
        

        /// <summary>
        /// This collects the requested count of triggers, and returns them as an array of acqResults.
        /// </summary>
        /// <param name="ap">Acq Parameters</param>
        /// <param name="NumTriggers">number of triggers to collect</param>
        /// <returns>array of AcqResults, NumTriggers long, ordered by time, first result is earliest in time</returns>
		public AcqResult[] CollectAcquisition(AcqParams_AL8xGT ap, int NumTriggers)
        {
		    // Collecting is a plain flag, so this guards against re-entry but not against
		    // concurrent calls from other threads.
		    if (Collecting) 
		    {
		        throw new exAPI("Already Collecting, Can't start another collection.");
		    }
		    try
		    {
		        Collecting = true;

		        m_AP = ap;
                SWGateTree = m_AP.GateTree;
                m_APHW = AP_To_HW(m_AP);

                SetupPeakDetectors();
                int AvgCnt = m_AP.NumberOfResultsToAverage;
                // A zero average count still collects one sweep per trigger.
                if (AvgCnt == 0) AvgCnt = 1;
                // Collects AvgCnt sweeps per requested trigger, e.g. 4 averages and 10 triggers
                // read 40 results.
                HW.Result[] results = board.CollectData(m_APHW, AvgCnt * NumTriggers);
                HW.Result[] avgResult = null;
                // Software averaging groups consecutive results in blocks of AvgCnt.
                if ((m_AP.NumberOfResultsToAverage > 0) && !(m_AP.DisableAveraging))
                {
                    avgResult = MiscFunctions.AverageResult(results, m_AP.AlignedAveraging, AvgCnt);
                }

                Collecting = false;

                // With averaging disabled every raw sweep is returned, so the array holds
                // NumTriggers times AvgCnt entries.
                int totalres = m_AP.DisableAveraging ? NumTriggers * AvgCnt : NumTriggers;
                AcqResult[] ret = new AcqResult[totalres];

                for (int i = 0; i < ret.Length; ++i)
                {
                    // Hardware averaging, no averaging or disabled averaging all return hardware
                    // results directly; only software averaging runs peak detection on the
                    // averaged blocks.
                    if ((m_AP.AveragingMode == AcqParams.eAveragingMode.Hardware) || (m_AP.NumberOfResultsToAverage == 0) || m_AP.DisableAveraging)
                    {
                        ret[i] = AcqResultFromHW(results[i]);
                    }
                    else
                    {
                        var ar = new AcqResult(m_AP);
                        ret[i] = MiscFunctions.SWPeakDetect(avgResult[i], m_AP, SWGateTree, ref ar);
                    }
                }
                return ret;
            }
            catch (HW.exDMATimeout me)
            {
                Collecting = false;
                throw new exDMATimeout(me.Message);
            }
            catch (Exception e)
            {
                Collecting = false;
                throw new exAPI(e.Message);
            }
		}

		public void StartCollection(AcqParams_AL8xGT ap, int trigsBetweenWFs)
        {
            m_AP = ap;
            SWGateTree = m_AP.GateTree;
            m_APHW = AP_To_HW(m_AP);
			SetupPeakDetectors();
			Collecting = true;
			// Set after AP_To_HW so the freshly built hardware parameters carry it into the board.
			m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
            // The board returns the parameters it actually uses; they replace the local copy so
            // later reads match the hardware.
            m_APHW = board.StartCollection(m_APHW);
		}
        
        /// <summary>
        /// This is a fancy way of starting a collection and returning the hardware version of the AP so that reconstructors can use it to create Acq Results.
        /// </summary>
        /// <param name="ap">AcqParams_AL8xGT</param>
        /// <param name="trigsBetweenWFs">Amount of triggers between full waveform downloads</param>
        /// <returns>HWs AP</returns>
        public HW.AcqParams_AL8xGT StartCollectionWithHWAP(AcqParams_AL8xGT ap, int trigsBetweenWFs)
        {
            StartCollection(ap, trigsBetweenWFs);
            return m_APHW;
        }
        /// <summary>
		/// This grabs Raw Data from the board. It differs from normal raw acqusitions in that the raw data collected is a single raw sweep. No averages, 
        /// and no special gates. This is a good way to check out how things work.
        /// </summary>
        /// <param name="triggerCount"></param>
        /// <returns>byte[] of RAW waveform data</returns>
		public byte[] CollectFreeRunningRawData (int triggerCount)
		{
			int AvgCnt = m_AP.NumberOfResultsToAverage;
			if (AvgCnt < 1) AvgCnt = 1;
            
			return board.CollectFreeRunRawData (m_APHW, triggerCount * AvgCnt);
		}

			
        /// <summary>
        /// This collects free running raw data, it does not process it, and returns it to the user.
        /// </summary>
        /// <param name="triggerCount">Number of triggers to collect</param>
        /// <returns>Hardware Result, size of triggercount</returns>
        public HW.Result[] CollectFreeRunningHW(int triggerCount)
        {
            int AvgCnt = m_AP.NumberOfResultsToAverage;
            if (AvgCnt < 1) AvgCnt = 1;
            try
            {
                HW.Result[] results = board.CollectFreeRunData(m_APHW, triggerCount * AvgCnt);
                //Indicate to firmware that we're done with processing
                SetProfileRegister(HW.nsAL8xGT.eProfileRegister.APIProcessing);
                SetProfileRegister(HW.nsAL8xGT.eProfileRegister.APIDone);
                return results;
            }
            catch (HW.exDMATimeout me)
            {
                Collecting = false;
                SetProfileRegister(HW.nsAL8xGT.eProfileRegister.APIDone);
                // A non-zero overrun count turns a DMA timeout into an overrun error.
                if (board.hardware.FPGA.OVERRUNCNT > 0)
                {
                    throw new exAPI("Timeout due to trigger overruns.");
                }
                throw new exDMATimeout(me.Message);
            }
            catch (Exception e)
            {
                SetProfileRegister(HW.nsAL8xGT.eProfileRegister.APIDone);
                throw new exAPI(e.Message);
            }
        }
		

        /// <summary>
        /// This is a virtual way of building the initial results values. This base class version just calls an acqResult constructor. Combines are 
        /// expected to override this with a combining AcqResult constructor which can combine several AcqResults.
        /// </summary>
        /// <param name="Ap"></param>
        /// <returns></returns>
        public virtual AcqResult BuildNewAcqResult(AcqParams_AL8xGT Ap)
        {
            return new AcqResult(Ap);
        }
        /// <summary>
        /// This does the software Peak detection. It is virtual so that it can be overridden.
        /// </summary>
        /// <param name="ravg">the averaged hardware result</param>
        /// <param name="Ap">AP</param>
        /// <param name="GateTree">the gate tree to detect against</param>
        /// <returns>the processed AcqResult</returns>
		public virtual AcqResult PeakDetect(HW.Result ravg, AcqParams_AL8xGT Ap, GateNode GateTree)
        {
            AcqResult AcqR;
            AcqResult Rslt = BuildNewAcqResult(Ap);
            AcqR =  MiscFunctions.SWPeakDetect(ravg, Ap, GateTree, ref Rslt);
            return AcqR;
        }

        /// <summary>
        /// This collects the specified number of free running triggers, it does not process using the gates, but it does get a full waveform set for every trigger collected.
        /// </summary>
        /// <param name="triggerCount">number of triggers to collect</param>
        /// <returns>AcqResults array, size of triggercount</returns>
        public AcqResult[] CollectFreeRunning(int triggerCount)
        {
            int AvgCnt = m_AP.NumberOfResultsToAverage;
            if (AvgCnt < 1) AvgCnt = 1;

            try
            {
                HW.Result[] results = board.CollectFreeRunData(m_APHW, triggerCount * AvgCnt);
                // Counters are cleared only on the first free-running collection after setup;
                // later calls keep counting.
                m_APHW.EncTrigger.ClearCounters = false;

                AcqResult[] ret;
                if ((m_AP.AveragingMode == AcqParams.eAveragingMode.Hardware) || (m_AP.NumberOfResultsToAverage == 0) || m_AP.DisableAveraging)
                {
                    ret = new AcqResult[results.Length];
                    for (int i = 0; i < ret.Length; ++i)
                    {
                        ret[i] = AcqResultFromHW(results[i]);
                    }
                }
                else
                {
                    // Integer division drops any trailing results that do not fill a whole
                    // averaging block.
                    ret = new AcqResult[results.Length / AvgCnt];
                    var avgResults = MiscFunctions.AverageResult(results, m_AP.AlignedAveraging, AvgCnt);
                    for (int i = 0; i < ret.Length; ++i)
                    {
                        ret[i] = PeakDetect(avgResults[i], m_AP, SWGateTree);
                    }
                }
                return ret;
            }
            catch (HW.exDMATimeout me)
            {
                Collecting = false;
                if (board.hardware.FPGA.OVERRUNCNT > 0)
                {
                    throw new exAPI("Timeout due to trigger overruns.");
                }
                throw new exDMATimeout(me.Message);
            }
            catch (Exception e)
            {
                throw new exAPI(e.Message);
            }
        }

		public void StopCollection()
		{
			board.StopCollection();
			Collecting = false;
        }

        #region properties
        /// <summary>
        /// This is use to check if the PLL is LOCKED
        /// </summary>
        public bool PLLLocked { get { return board.hardware.FPGA.PLLSTATUS == 1; } }
        
        /// <summary>
        /// This is a conveniance, calls UseExternalClock(new Frequency(10.0)).
        /// </summary>
        public void UseExternal10MHz()
        {
            UseExternalClock(new Frequency(10.0));
        }
        
        /// <summary>
        /// this sets the board to external clocking with the clock frequency being 'f'.
        /// </summary>
        /// <param name="f">The External Clock Frequency</param>
		public void UseExternalClock(Frequency f)
		{
            board.UseExternalClock((long)f.Hz);
		}

        /// <summary>
        /// Change the Clock source to INTERNAL
        /// </summary>
        public void UseInternalClock()
		{
            board.UseInternalClock();
        }

        /// <summary>
        /// This starts an encoder triggered multi-shot acquisition.
        /// </summary>
		public void EncTrigMultiShotStart ()
		{
			board.EncTriggerScanLineStart ();
		}
        
        /// <summary>
        /// Get the length of the full waveform download, if available.
        /// </summary>
        public int FullWFDownloadLength { get { return m_APHW.AcqLength; } }
		
        public uint TriggerCount { get { return board.hardware.FPGA.TRIGCNT; } }
        
        public bool RisingEdgeMode
        {
            //return true if the Positive Follower Edge is set to rising
            get
            {
                return mFollowerEdgeRising;
            }
            //if set is true, then the positive follower will use the rising edge crossing
            set
            {
                mFollowerEdgeRising = value;
            }
        }
        
        public bool UpdateDigitalIO
        {
            get
            {
                return _UpdateDigitalIO;
            }
            set
            {
                _UpdateDigitalIO = value;
            }
        }

        public void SetDigitalIO(ushort Data, bool DirectionHigh, bool DirectionLow)
        {
            // Directions are written before data so the data lands on pins already set as outputs
            // or inputs.
            board.hardware.FPGA.ENCLOWDIR = (byte)(DirectionLow ? 1 : 0);
            board.hardware.FPGA.ENCHIDIR = (byte)(DirectionHigh ? 1 : 0);
            board.hardware.FPGA.ENCDATA = Data;
        }

        /// <summary>
        /// The argument is ignored; the current digital I/O register is returned.
        /// </summary>
        public ushort GetDigitalIO(ushort Data)
        {
            return board.hardware.FPGA.ENCDATA;
        }

        /// <summary>
        /// Property to change the encoder count
        /// </summary>
        public int EncCount 
        {
            get 
            {
                return (board.EncCount); 
            }

            set { board.EncCount = value; }
        }
        /// <summary>
        /// Clear the encoder count.
        /// </summary>
        public void ClearEncCount()
        {
            board.ClearEncCount();
        }

        /// <summary>
        /// Get the Triggers in memory.
        /// </summary>
        public uint NumWFInMemory { get { return board.hardware.FPGA.NUMWF; } }

        #endregion

        /// <summary>
        /// This is software generated trigger, it can be used to generate a trigger when there isn't one available.
        /// </summary>
        public void IssueSoftwareTrigger()
        {
            board.IssueSoftwareTrigger();
        }
        
        /// <summary>
        /// This adjusts the onboard Profile Register Simply so that one can watch the state of the board by watching these values.
        /// </summary>
        /// <param name="Val">value of register</param>
        public void SetProfileRegister(HW.nsAL8xGT.eProfileRegister Val)
        {
            board.SetProfile(Val);
        }
        /// <summary>
        /// This sets the ID LED is the 8xGT as been labled as a specif unit.
        /// </summary>
        public void SetIDLed()
        {
            board.hardware.FPGA.LED1 = HW.nsAL8xGT.LedColors.Green;
        }
        /// <summary>
        /// This clears the ID LED
        /// </summary>
        public void ClearIDLed()
        {
            board.hardware.FPGA.LED1 = HW.nsAL8xGT.LedColors.Black;
        }
        #endregion

		#region These methods are internal to the API
		
		protected virtual AcqResult BuildAcqResult(HW.Result rHW, AcqParams_AL8xGT ap)
		{
			return new AcqResult(ap);	
		}

        /// <summary>
        /// Process the HW raw results into a standard AcqResult format based on the supplied 'm_AP' value
        /// </summary>
        /// <param name="rHW">Raw HW Result to be processed</param>
        /// <returns>An AcqResulr</returns>
        protected virtual AcqResult AcqResultFromHW(HW.Result rHW)
        {
            AcqResult r = BuildAcqResult(rHW, m_AP );
			HW.AcqParams ApHW = (HW.AcqParams)rHW.ap;

            r.Status = rHW.Status;
            r.NumberOfTriggerOverruns = rHW.NumberOfTriggerOverruns;
			r.EncoderValue = rHW.EncoderValue;
            r.HighTime = rHW.HighTime;
            r.LowTime = rHW.LowTime;
            r.BackReference = rHW.BackReference;

            r.Waveforms = new HW.Waveform[rHW.Waveforms.Length];
            for (int i = 0; i < rHW.Waveforms.Length; ++i)
            {
                // The array is new but the waveform objects are shared with the hardware result.
                r.Waveforms[i] = rHW.Waveforms[i];
                r.Waveforms[i].FullWaveform = rHW.Waveforms[i].FullWaveform;
            }
			var PS = ApHW.Processing;
			int lt = 0;
			// The result array holds one entry per enabled follower first, then one per hardware
			// gate, in that order.
			for (int i = 0; i < PS.Followers.Length; ++i) {
				if (PS.Followers[i].Enable) lt ++;
			}
			lt += rHW.Gates.Length;
			
			r.GateResults = new GateResultElement[lt];
			int ri = 0;
		
			// smod is the acquisition start in samples, added to each hardware time-of-flight so
			// results are reported from time zero instead of from the acquisition start.
			int smod = (int)(m_AP.AcqStart.us * m_AP.SampleRate.MHz);
            // master is the gate tree saved by the last SetupPeakDetectors, so followers line up
            // by index with PS.Followers only if both come from the same setup.
            GateNode[] GN = master.Followers;

			for (int i = 0; i < PS.Followers.Length; ++i) {
				var F = PS.Followers[i];
				if (F.Enable) {
					string gateName = GN[i].ID;
					master.Parent (gateName);
					
					int off = 0;
					// Followers not referenced to ABS are positioned relative to the previous
					// follower's time of flight; this assumes such a follower is never index 0.
					if (F.Reference != 1) {
						off = rHW.Followers[i-1].TOF;
					}
					GateResultElement GR = null;
					GR = new GateResultElement (gateName);

					// Undoes the +1 applied when the follower offset was programmed.
					GR.Start = (m_APHW.Processing.Followers[i].Offset + off) - 1;
					GR.Length = m_APHW.Processing.Followers[i].Length;
					GR.Threshold = m_APHW.Processing.Followers[i].Threshold;
					GR.Follower = true;
					
					if (F.PosThresCross) {
						GR.TRE = rHW.Followers[i].TOF + smod;
						GR.REF = rHW.Followers[i].Found;
						
					} else {
						GR.TFE = rHW.Followers[i].TOF + smod;
						GR.FEF = rHW.Followers[i].Found;
					}
					r.GateResults[ri] = GR;
					ri++;
				}
			}

			for (int i = 0; i < rHW.Gates.Length; ++i) {
                var gHW = rHW.Gates[i];
				var gr = new GateResultElement (gHW.Start, gHW.Length, gHW.Threshold, gHW.ConsiderThreshold, gHW.PPA, gHW.NPA, gHW.PPF, gHW.TOFPP + smod, gHW.NPF, gHW.TOFNP + smod, gHW.REF, gHW.TOFRE + smod, gHW.FEF, gHW.TOFFE + smod, gHW.Name, gHW.ParentName, gHW.Enabled, false, gHW.Channel);
				var parentGate = m_AP.GateTree.Parent (gHW.Name);
				// Gates directly under ABS get 2 samples added to their start, matching the two
				// padding samples collected before the acquisition.
				if (parentGate == "ABS")
					gr.Start += 2;
				
				r.GateResults [ri] = gr;
				ri++;
			}
            return r;
        }
        
        /// <summary>
        /// Entrypoint for mooch classes. This will allow them to override and return type derived from HW.AcqParams_AL8xGT.
        /// </summary>
        /// <returns>AL8xGT hardware AP</returns>
        protected virtual HW.AcqParams_AL8xGT BuildHWParam()
        {
            return new HW.AcqParams_AL8xGT((IProcessingCaps)board);
        }
        /// <summary>
        /// This function converts the API's AcqParams to the hardware AL8xGT AcqParams.
        /// </summary>
        /// <param name="ap"></param>
        /// <returns></returns>
        protected virtual HW.AcqParams_AL8xGT AP_To_HW(AcqParams_AL8xGT ap)
        {
            HW.AcqParams_AL8xGT r = BuildHWParam();
            // Gate-tree timing must run before peak detector setup, which reads AcqStart from
            // these parameters.
            SetParamsFromGateTree(r, ap);
            r.numChannels = ChannelMode;
            r.Processing.Enable = true;
           
            r.DisableHWAveraging = ap.DisableAveraging;
            // Hardware averaging count is set only in hardware averaging mode with averaging
            // enabled; otherwise it is 0.
            if (ap.AveragingMode == AcqParams.eAveragingMode.Hardware && !ap.DisableAveraging)
            {
                r.NumberOfResultsToHWAverage = ap.NumberOfResultsToAverage;
                r.AlignedHWAveraging = ap.AlignedAveraging;
            }
            else
            {
                r.NumberOfResultsToHWAverage = 0;
            }

            r.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
            // The divisor assumes BaseRate divides evenly by the rate; e.g. BaseRate 1000 at 250
            // MHz gives 3, and rates above BaseRate give a negative divisor.
            r.SampleRateDivisor = GetSampRateDivisor(ap.SampleRate.MHz);
            r.InterpolationFactor = GetInterpolationRate(ap.SampleRate.MHz);

            // Must follow setting InterpolationFactor, since it may halve it and turn on
            // interleave.
            CheckForInterpolation(r);

            r.MultiTriggerCount = ap.MultiTriggerCount;
            if (highSpeed == true)
            {
                // Holdoff is converted from microseconds to clock ticks, e.g. 2 us becomes 293
                // ticks at 146.5 MHz or 250 at 125 MHz.
                r.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 146.5);    // 146.5 MHz
            }
            else
            {
                r.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 125);
            }

            r.TriggerPol = ap.TriggerPol;
            r.TriggerMode = (HW.eTriggerMode)ap.TriggerMode;
            r.EncTrigger.Mode = (HW.eEncoderMode)ap.EncTrigger.Mode;
            r.AdvancedTriggerValue = ap.AdvancedTriggerValue;
            r.triggerWidth = (HW.AcqParams_AL8xGT.eTriggerWidth)ap.TriggerWidth;
            r.DecimationMode = (HW.AcqParams_AL8xGT.eDecimationMode)ap.DecimationMode;
            r.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
            r.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
            r.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
            r.EncTrigger.UpdateDigitalIO  = _UpdateDigitalIO;
            r.EncTrigger.Increment = ap.EncTrigger.Increment;
            r.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
            r.EncTrigger.Select = ap.EncTrigger.Select;
            r.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
            r.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;
            r.InputChannel = (HW.eInputChannel)ap.InputChannel;

 
            r.EncTrigger.EnableDualTrigger = ap.EncTrigger.EnableDualTrigger;
            
            decimal conv = 16;
            if (highSpeed == true)
            {
                conv = 13.6518M;
            }
            // Dual trigger delays are divided by a clock-period factor and truncated to 16 bits,
            // e.g. 160 becomes 10 at the normal rate.
            r.EncTrigger.DualTriggerDelay1 = (ushort)(ap.EncTrigger.DualTriggerDelay1 / conv);
            r.EncTrigger.DualTriggerDelay2 = (ushort)(ap.EncTrigger.DualTriggerDelay2 / conv);
            r.EncTrigger.DualTriggerDelay3 = (ushort)(ap.EncTrigger.DualTriggerDelay3 / conv);
            r.EncTrigger.DualTriggerDelay4 = (ushort)(ap.EncTrigger.DualTriggerDelay4 / conv);


            r.SliceEnable = ap.SliceEnable;
            r.SliceFIFO = ap.SliceFIFO;
            r.SliceFIFOLength = ap.SliceFIFOLength;
            r.SliceContinous = ap.SliceContinous;
            r.SliceThreshold = ap.SliceThreshold;
            r.SliceWinStart_1 = ap.SliceWinStart_1;
            r.SliceWinStart_2 = ap.SliceWinStart_2;
            r.SliceWinStart_3 = ap.SliceWinStart_3;
            r.SliceWinStart_4 = ap.SliceWinStart_4;
            r.SliceWinSize_1 = ap.SliceWinSize_1;
            r.SliceWinSize_2 = ap.SliceWinSize_2;
            r.SliceWinSize_3 = ap.SliceWinSize_3;
            r.SliceThresLength = ap.SliceThresLength;
            r.SliceThresChan = ap.SliceThresChan;
            r.SliceThresPol = ap.SliceThresPol;

            r.TestSel = ap.TestSel;

            // Indexes r.ChanParams by the API channel count, so the hardware AP must have at least
            // as many channel entries.
            for (int i = 0; i < ap.ChanParams.Length; ++i)
            {
                var ChanParameters = r.ChanParams[i];
                ChanParams_AL8xGT chanParams = (ChanParams_AL8xGT)ap.ChanParams[i];
                // A zero input range is changed to 1 V in the caller's own channel parameters, not
                // just in the hardware copy.
                if (chanParams.InputRange.V == 0)
                {
                    chanParams.InputRange.V = 1.0;
                }
                ChanParameters.InputRange = (int)chanParams.InputRange.mV;
                ChanParameters.InputOffset = chanParams.InputOffset;
                ChanParameters.ADOffset = chanParams.ADOffset;
                ChanParameters.UsedBGain = chanParams.UsedBGain;
                ChanParameters.StepGain = chanParams.StepGain;
                ChanParameters.FineGain = chanParams.FineGain;
                ChanParameters.SignalThreshold = board.CalcThresholdTriggerRange((int)chanParams.SignalThreshold.mV, chanParams.InputRange.mV);
            }

            return r;                
        }

        /// <summary>
        /// Check for interpolation. This should be implemented to check that the high speed interpolation modes are working properly.
        /// </summary>
        /// <param name="apHW">Hardware APs</param>
        protected virtual void CheckForInterpolation(nsHardware.AcqParams_AL8xGT apHW)
        {
            // Only single-channel mode can use rates above BaseRate; interleaving supplies one
            // doubling and the remaining factor is halved, e.g. 4x becomes interleave plus 2.
            if (ChannelMode == 1 && apHW.InterpolationFactor > 1)
            {
                if (board.hardware.Features.Interleave)
                {
                    apHW.Interleave = true;
                    apHW.InterpolationFactor = apHW.InterpolationFactor / 2;
                }
                else
                {
                    throw new exAPI("This board does not support Upsampling.");
                }
            }
        }

        /// <summary>
        /// This creates the 'Overall' gate that will encapsulate the entire gate tree. It creates an encompassing window around the data.
        /// </summary>
        /// <param name="apHW">HW APs</param>
        /// <param name="ap">API APs</param>
        protected virtual void SetParamsFromGateTree(nsHardware.AcqParams_AL8xGT apHW, AcqParams_AL8xGT ap)
        {
            //set initial start to beyond the end
            double minStart = double.MaxValue;
            //Set initial end to before the beginning
            double maxEnd = 0;

            double acqStart = ap.GateTree.Start.us;
            double acqLen = ap.GateTree.Length.us;

            //Walk the gate tree and find our largest and smallest start and ends
            double start2, end2;
            try
            {
                start2 = 0;
                end2 = 0;
                GateNode gn = ap.GateTree;
                if (gn.Children.Length > 0)
                {
                    start2 = gn.TreeStart.us;
                    end2 = gn.TreeEnd.us;
                }
                else
                {
                    start2 = gn.Start.us;
                    end2 = gn.Start.us + gn.Length.us;
                }
                if (end2 > maxEnd) maxEnd = end2;
                if (start2 < minStart) minStart = start2;
            }
            catch
            {

            }
            //minimum length is 1 us
            if (maxEnd <= minStart)
            {
                maxEnd = minStart + 1;
            }

            // Gate and acquisition bounds are converted from microseconds to sample indices by
            // truncation, e.g. 2.5 us at 100 MHz gives sample 250.
            int startSample = (int)(minStart * ap.SampleRate.MHz);
            int endSample = (int)(maxEnd * ap.SampleRate.MHz);
            int acqStartSample = (int)(acqStart * ap.SampleRate.MHz);
            int acqEndSample = acqStartSample + (int)(acqLen * ap.SampleRate.MHz);

            //we want to start 1 sample before the start or the gate tree if averaging so that
            //we avoid artifacts as best as possible but then we only get the requested waveform length
            if (ap.NumberOfResultsToAverage > 0)
            {
                acqStartSample = Math.Min(startSample, acqStartSample);
                acqEndSample = Math.Max(endSample, acqEndSample);
            }

            // Only true without averaging, since with averaging acqStartSample was already lowered
            // to at most startSample.
            if (startSample > acqStartSample)
            {
                //collect 1 before the start of the gatetree
                apHW.AcqStart = acqStartSample;
                apHW.WaveformStart = 0;
                // m_AP is updated here, not ap, so these derived times land in whichever AP object
                // m_AP holds at call time.
                m_AP.AcqStart = new Time((double)apHW.AcqStart / ap.SampleRate.MHz);
                m_AP.WaveformStart = m_AP.AcqStart;
                m_AP.WaveformStart_Samples = apHW.AcqStart;
            }
            else
            {
                //collect 1 before the start of the waveform
                apHW.AcqStart = startSample;
                apHW.WaveformStart = acqStartSample - startSample;
                // Two extra leading samples are collected and WaveformStart moves forward by the
                // same two, so the downloaded waveform still begins where requested.
                apHW.AcqStart -= 2;
                apHW.WaveformStart += 2;
                m_AP.AcqStart = new Time((double)apHW.AcqStart / ap.SampleRate.MHz);
                m_AP.WaveformStart = new Time(((double)apHW.AcqStart + apHW.WaveformStart) / ap.SampleRate.MHz);
                m_AP.WaveformStart_Samples = apHW.AcqStart + apHW.WaveformStart;
            }
            m_AP.AcqStart_Samples = apHW.AcqStart;
            //collect at least until the end of the gate tree, and before the start of the waveform if averaging
            if (endSample > acqEndSample)
            {
                apHW.AcqLength = endSample - apHW.AcqStart;
            }
            else
            {
                apHW.AcqLength = acqEndSample - apHW.AcqStart;
            }

            // WaveformStart can go negative when the requested window begins before the gate tree;
            // it is clamped to the start of the acquisition.
            if (apHW.WaveformStart < 0)
            {
                apHW.WaveformStart = 0;
            }
            if (ap.NumberOfResultsToAverage > 0)
            {
                //if averaging, we want to download just our waveform length, without the 2 samples we collected
                // for averaging so we dont have artifacts.
                apHW.WaveformLength = apHW.AcqLength - 2;
            }
            else
            {
                apHW.WaveformLength = (int)(acqLen * ap.SampleRate.MHz);
            }
        }
        
        /// <summary>
        /// Get an available Peak detector for this channel/reference combo
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private nsHardware.PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference)
		{
			nsHardware.PeakDetectorSetup PDS;
			for (int i = 0; i < m_APHW.Processing.PeakDetectors.Length; ++i)
			{
				PDS = m_APHW.Processing.PeakDetectors[i];
				int index = PDS.NumberOfEnabledGates;
				nsHardware.eReference reference_enum;
				switch (reference)
                {
                    case 0:
                        reference_enum = nsHardware.eReference.Absolute;
                        break;
                    case 1:
                        reference_enum = nsHardware.eReference.FSF1;
                        break;
                    case 2:
                        reference_enum = nsHardware.eReference.FSF2;
                        break;
                    case 3:
                        reference_enum = nsHardware.eReference.FSF3;
                        break;
                    case 4:
                        reference_enum = nsHardware.eReference.FSF4;
                        break;
                    default:
                        reference_enum = nsHardware.eReference.Absolute;
                        break;
				}
				// An unused detector takes whatever reference is asked for; the start offset is
				// left absolute.
				if (index == 0)
				{
					PDS.Reference = reference_enum;
					return PDS;
				}
				// A detector already holding gates is reused only when it has the same reference
				// and the new start lies more than 2 samples past its last gate; the start is then
				// made relative to that last gate's end.
				if (PDS.Reference == reference_enum && (PDS.EndingOffset + 2) < start)
				{
					// When the detector's gate slots are all used, the loop goes on to the next
					// detector instead of returning this one.
					if (index < PDS.Gates.Length)
					{
						start = start - PDS.EndingOffset;
						return PDS;
					}
				}
			}
			// Reached when every detector is either full or bound to another reference, or the
			// gate overlaps the previous one.
			throw new exAPI ("Can't set up peak detectors");
		}

        /// <summary>
        /// This does all the setting up of the peakdetectors, with reference to the fact that we've been supplied a gate tree.
        /// </summary>
		protected virtual void SetupPeakDetectors ()
		{
			master = m_AP.GateTree;
            //this is use to move the peak detector gates right if the acquisition starts later then the top gate (usually ABS)
			int smd = (int)(master.Start.us * m_AP.SampleRate.MHz - m_APHW.AcqStart);

			#region Setup Followers
            //Followers are always FF_1, FF_2, FF_3, and/or FF_4 BEFORE setup from the fcc
            //GN is the GateNode contigent from the master, probably from the PC's GateTree
            nsHardware.FollowerSetup F;
			int off;
            GateNode[] GN = master.Followers;

			for (int i = 0; i < m_APHW.Processing.Followers.Length; ++i) {
				F = m_APHW.Processing.Followers [i];
				if ((i < GN.Length)) {
					var gn = GN[i];
					
					try {
						var pg = master.Parent(GN[i].ID);

						if (pg == "ABS") {
							off = smd;
							F.Reference = 1;
						} else {
							off = 0;
							F.Reference = 0;
						}
						
						// The +1 here is undone by the -1 in AcqResultFromHW when the follower's
						// reported start is rebuilt.
						F.Offset = ((int)(gn.Start.us * m_AP.SampleRate.MHz) + off) + 1;
						F.Length = (int)(gn.Length.us * m_AP.SampleRate.MHz);
						// Thresholds are fractions of full scale scaled to a signed 16-bit value,
						// e.g. 0.5 becomes 16384; a value of 1.0 would overflow to a negative
						// short.
						F.Threshold = (short)(gn.Threshold * 32768);
						F.Channel = (byte)gn.Channel;
						F.AbsValue = gn.RectifyPeakData;
						F.Enable = true;
						F.PosThresCross = (gn.Mode == eEdgeMode.Rising) ? true : false;
						F.GateName = gn.ID;
						
					} catch {
					}
				} else {
					F.Enable = false;
				}
			}
			#endregion

			#region Setup Gates
			// Array.Initialize only runs value-type constructors, so on an array of references it
			// leaves existing entries untouched.
			m_APHW.Processing.PeakDetectors.Initialize();
			nsHardware.PeakDetectorSetup PDS;
			
			//figure out how far "back" (before the beginning of the gate tree) we need to offset gates
            //The offset delay (whatever it is at this moment) is needed to ensure that when a follower gate/gate crosses
            //into the past, we still have the right number of samples (with the correct values) to peak detect.
            int min = 0; // need this for hardware post and pre gates
            for (int i = 0; i < GN.Length; ++i)
            {
                string FFName = GN[i].ID;
                GateNode[] GNs = master.Gate(FFName).Children;
                for (int j = 0; j < GNs.Length; ++j)
                {
                    if (GNs[j].Children.Length == 0)
                    {
                        int n = (int)(GNs[j].Start.us * m_AP.SampleRate.MHz);
                        if (n < min)
                        {
                            min = n;
                        }
                    }
                }
            }
            // min is the most negative child start in samples (0 or less), so this yields 2 plus
            // its magnitude, e.g. a child at -10 samples gives a delay of 12.
            min = 2 - min;// Subtract off 2 and make it negative
            m_APHW.Processing.NegativeOffsetDelay = (short)min; // Set the Negative Processing Offset in the HW

			#region HW gates
            GateNode[] XS = master.Children;
            try
            {
                for (int i = 0; i < XS.Length; ++i)
                {
                    if (IsSpecialGate(XS[i]) == false && XS[i].Children.Length == 0)
                    {
                        int offs = (int)(XS[i].Start.us * m_AP.SampleRate.MHz) + smd;
                        PDS = GetAvailablePeakDetector(ref offs, 0); // reference to absolute
                        //Get the next open gate on the Peak Detector
                        int gateNum = PDS.NumberOfEnabledGates;
                        // Gate slots are created lazily; an existing slot is overwritten in place.
                        if (PDS.Gates[gateNum] == null)
                        {
                            PDS.Gates[gateNum] = new HW.GateSetup();
                        }
                        PDS.Gates[gateNum].Offset = offs;
                        PDS.Gates[gateNum].Length = (int)(XS[i].Length.us * m_AP.SampleRate.MHz);
                        PDS.Gates[gateNum].Threshold = (short)(XS[i].Threshold * 32768);
                        PDS.Gates[gateNum].ConsiderThreshold = (short)(XS[i].ConsiderThreshold * 32768);
                        PDS.Gates[gateNum].GateName = XS[i].ID;
                        //These are all root level guys, so they should be referenced to the ABS gate
                        PDS.Gates[gateNum].ParentGateName = "ABS";
                        PDS.Gates[gateNum].Channel = (byte)XS[i].Channel;
                        PDS.Gates[gateNum].Enable = true;
                        PDS.Gates[gateNum].Absmode = XS[i].RectifyPeakData;
                    }
                }
            }
            catch
            {
                throw new exAPI("Can't set up peak detectors");
            }

			for (int s = 0; s < GN.Length; ++s)  {
                try
                {
                    string FFName = GN[s].ID;
                    GateNode[] GNs = master.Gate(FFName).Children;
                    try
                    {
                        if (GNs.Length > 0)
                        {
                            for (int i = 0; i < GNs.Length; ++i)
                            {
                                if (IsSpecialGate(GNs[i]) == false && GNs[i].Children.Length == 0)
                                {
                                    // Follower-relative gates are shifted by the negative offset
                                    // delay so that starts before the follower crossing stay
                                    // non-negative in hardware.
                                    int offs = (int)(GNs[i].Start.us * m_AP.SampleRate.MHz) + min;
                                    // Reference s+1 maps follower s to FSF1..FSF4, so only the
                                    // first four followers have a matching reference; others fall
                                    // back to Absolute.
                                    PDS = GetAvailablePeakDetector(ref offs, (byte)(s + 1));

                                    int gateNum = PDS.NumberOfEnabledGates;
                                    if (PDS.Gates[gateNum] == null)
                                    {
                                        PDS.Gates[gateNum] = new HW.GateSetup();
                                    }
                                    PDS.Gates[gateNum].Offset = offs;
                                    PDS.Gates[gateNum].Length = (int)(GNs[i].Length.us * m_AP.SampleRate.MHz);
                                    PDS.Gates[gateNum].Threshold = (short)(GNs[i].Threshold * 32768);
                                    PDS.Gates[gateNum].ConsiderThreshold = (short)(GNs[i].ConsiderThreshold * 32768);
                                    PDS.Gates[gateNum].GateName = GNs[i].ID;
                                    PDS.Gates[gateNum].ParentGateName = FFName;
                                    PDS.Gates[gateNum].Channel = (byte)GNs[i].Channel;
                                    PDS.Gates[gateNum].Enable = true;
                                    PDS.Gates[gateNum].Absmode = GNs[i].RectifyPeakData;
                                }
                            }
                        }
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
                { }
            }
			#endregion
			#endregion

			// Runs last because it may lengthen AcqLength to cover the furthest gate end set
			// above.
			ValidatePeakDetectors (m_APHW);
		}

        private void ValidatePeakDetectors(HW.AcqParams_AL8xGT ap)
        {
            HW.PeakDetectorSetup[] pds = ap.Processing.PeakDetectors;
            HW.FollowerSetup[] waveFollowers = ap.Processing.Followers;
            int maxSize = 0;
            for(int i = 0; i < pds.Length; ++i)
            {
                //get follower padding for followers, to make sure we get enough padding for the gates when there are followers before gates
                int followerIndex = -1;
                switch (pds[i].Reference)
                {
                    case HW.eReference.FSF1: followerIndex = 0; break;
                    case HW.eReference.FSF2: followerIndex = 1; break;
                    case HW.eReference.FSF3: followerIndex = 2; break;
                    case HW.eReference.FSF4: followerIndex = 3; break;
                }

                for (int j = 0; j < pds[i].NumberOfEnabledGates; ++j )
                {
                    // Gate end is offset plus length in samples; for follower-referenced detectors
                    // the follower's own offset and length are added as worst-case padding.
                    int gateLen = pds[i].Gates[j].Length+pds[i].Gates[j].Offset;
                    if (followerIndex >= 0)
                    {
                        gateLen += waveFollowers[followerIndex].Offset + waveFollowers[followerIndex].Length;
                    }
                    if (gateLen > maxSize)
                    {
                        maxSize = gateLen;
                    }

                }
            }
            // Acquisition is only ever lengthened here, never shortened.
            if (maxSize > ap.AcqLength)
            {
                ap.AcqLength = maxSize;
            }
        }
		#endregion
	}
}
