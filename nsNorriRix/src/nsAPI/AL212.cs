/*
 * Drives one acquisition board through a software-level API. A caller hands acquisition parameters
 * to CollectAcquisition or StartCollection. AP_To_HW turns them into a hardware parameter object,
 * with SetParamsFromGateTree deriving the sample window from the gate tree, and SetupPeakDetectors
 * maps the tree's followers and leaf gates onto hardware follower and peak-detector slots. Raw
 * hardware results come back as AcqResult objects, either converted directly or averaged and
 * software peak-detected. Setup writes m_AP, m_APHW, master, SWGateTree and SampleOffset, and
 * result conversion reads them, so results only match the parameters most recently set up.
 */
using System;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Implements IALAPI by delegating hardware work to the board object and keeping per-collection
	/// state in the fields below.
	/// </summary>
	public class AL212:nsAPI.IALAPI
	{
		/// <summary>
		/// Hardware-layer board that every register read, collection and conversion call goes
		/// through; CreateObjects creates it.
		/// </summary>
		public nsHardware.nsAL212.AL212 board;

		/// <summary>
		/// Factory hook that AP_To_HW calls for each new hardware parameter object, so a subclass
		/// can supply a derived parameter type.
		/// </summary>
		protected virtual nsNorriRix.nsHardware.AcqParams_AL212 BuildapHW(nsHardware.nsAL212.AL212 board) {
			return new nsHardware.AcqParams_AL212(board);
		}


		/// <summary>
		/// Hardware parameters of the last setup; AP_To_HW replaces it on every collection, and
		/// StartCollection then replaces it with the object the board returns. Result conversion
		/// reads follower offsets and lengths from it.
		/// </summary>
		protected nsHardware.AcqParams_AL212 m_APHW = null;
		/// <summary>
		/// Software parameters of the current collection; collection entry points assign the
		/// caller's object here, so SetParamsFromGateTree's writes to it also change the caller's
		/// object.
		/// </summary>
		protected AcqParams_AL212 m_AP = null;
		/// <summary>
		/// Gate tree handed to MiscFunctions.SWPeakDetect on the averaging paths.
		/// </summary>
		protected GateNode SWGateTree = null;
		/// <summary>
		/// Backing store for RisingEdgeMode.
		/// </summary>
		protected bool mFollowerEdgeRising = false;

		//This number gets subtracted from waveform indices
		//because of the 2 sample advance that the card adds
		protected int SampleOffset = 0;

		/// <summary>
		/// True from CollectAcquisition's start to its end, or from StartCollection until
		/// StopCollection or a DMA timeout in CollectFreeRunning; CollectAcquisition refuses to
		/// start while it is set.
		/// </summary>
		protected bool Collecting = false;

		/// <summary>
		/// Built once by MakeCaps in the constructor and returned unchanged by GetCapabilities.
		/// </summary>
		private Capabilities _Caps = null;

		/// <summary>
		/// Base sample rate in MHz; CreateObjects overwrites the default with the hardware's rate
		/// before MakeCaps and the divisor math use it.
		/// </summary>
		protected int BaseRate = 200;

		/// <summary>
		/// Root of the gate tree used for result naming; SetupPeakDetectors replaces it with
		/// m_AP.GateTree, and both result converters look up follower IDs through it by slot index.
		/// </summary>
		protected GateNode master = new GateNode();

		/// <summary>
		/// When true, CollectFreeRunning's non-averaging path converts through AcqResultFromHW, as
		/// CollectAcquisition does, instead of ResultBaseFromHW.
		/// </summary>
		public bool UseSameReturnForBothCollections = false;

		/// <summary>
		/// Default board index 0, high-speed mode.
		/// </summary>
		public AL212():this(0)
		{
		}

        /// <summary>
        /// Copied into every hardware parameter object's EncTrigger.UpdateDigitalIO by AP_To_HW,
        /// rather than taken from the caller's parameters.
        /// </summary>
        private bool _UpdateDigitalIO = true;


		/// <summary>
		/// CreateObjects must run before MakeCaps so the advertised sample rates use the hardware's
		/// BaseRate.
		/// </summary>
		public AL212(int boardnumber) 
		{
			CreateObjects(boardnumber,true);

			_Caps = MakeCaps();
		}
		public AL212(int boardNumber, bool HighSpeed) 
		{
			CreateObjects(boardNumber,HighSpeed);
			_Caps = MakeCaps();
		}

		/// <summary>
		/// HighSpeed false forces a 200 MHz base rate; true leaves the choice to the board
		/// constructor. BaseRate is then read back from the hardware either way.
		/// </summary>
		virtual protected void CreateObjects(int boardnumber, bool HighSpeed) 
		{
			if(HighSpeed)
				board = new nsHardware.nsAL212.AL212(boardnumber);
			else
				board = new nsHardware.nsAL212.AL212(boardnumber, eBaseRate_AL212.Force_200MHz);

			m_APHW = new nsHardware.AcqParams_AL212(this.board);
			m_AP = new AcqParams_AL212();

			BaseRate = (int)board.hardware.BaseRate;
		}

		#region Info
		public string BoardType {get{return board.BoardType;}}
		public int SerialNumber {get{return board.SerialNumber;}}
		public int FPGAVersion {get{return board.FPGAVersion;}}
		public int OEMNumber {get{return board.OEMNumber;}}
		public int subVendorID {get{return board.subVendorID; }}
		public int subSystemID {get{return board.subSystemID; }}
		public string DumpFPGARegs {
			get {
				return board.DumpFPGARegs();
			}
		}
		public string Diagnostics 
		{ 
			get 
			{ 
				string ret = this.BoardType + " API Diagnostics\n";
				ret += "------------------\n";
				// Splits the version string into at most four comma-separated parts and prints the
				// second, so the string needs at least one comma or indexing throws.
				string[] versionParts = new Version().FullName().Split(new char[] { ',' }, 4);
				ret += string.Format("LORBERIO_API{0}\n\n", versionParts[1]);
				ret += board.Diagnostics;
				return ret;
			}
		}
		public string DiagnosticsBurnin 
		{ 
			get 
			{ 
				return board.DiagnosticsBurnIn;
			} 
		}

		
		public Capabilities GetCapabilities 
		{
			get 
			{
				return _Caps;
			} 
		}

        /// <summary>
        /// Inverse of GetSampRate, using rate = BaseRate / (d + 1) and truncating. With BaseRate
        /// 200: 50 MHz gives 200/50-1 = 3; 60 MHz gives 2.33, truncated to 2, which actually runs
        /// at 66.7 MHz.
        /// </summary>
        protected int GetSampRateDivisor(double sr)
        {
            return (int)((double)BaseRate / sr - 1);
        }

        /// <summary>
        /// With BaseRate 200, divisor 3 gives 200/4 = 50 MHz.
        /// </summary>
        protected double GetSampRate(int d)
        {
            return (double)BaseRate / ((double)d + 1);
        }

        /// <summary>
        /// Advertises one channel with a single non-TGC, DC-coupled "Direct" mode, three gate types
        /// and TGC support. Virtual so a derived board can describe different hardware.
        /// </summary>
        protected virtual Capabilities MakeCaps()
        {
            Capabilities Ret = new Capabilities();

            // 200 MHz
            // Rate(MHZ) = 200/(i+1)
            Ret.SampleRates = new Frequency[256];
            // Index i holds BaseRate/(i+1): i = 0 is BaseRate, i = 255 is BaseRate/256, matching
            // the divisor range that GetSampRateDivisor produces.
            for (int i = 0; i < 256; i++)
                Ret.SampleRates[i] = new Frequency(BaseRate / (double)(i + 1));

            string[] ln = { "ABS" };
            // Each gate type gets the list of names that come before it in the chain ABS, FA, FB,
            // DAT, so later types may list more names.
            GateCapabilities fsf1gc = new GateCapabilities("FA", 2, ln);

            string[] lf = { "ABS", "FA" };
            GateCapabilities fsf2gc = new GateCapabilities("FB", 2, lf);

            string[] ld = { "ABS", "FA", "FB" };
            GateCapabilities dtgc = new GateCapabilities("DAT", 200, ld);  //be sure MaxGates is also set to sensible value!

            GateCapabilities[] gcs = { fsf1gc, fsf2gc, dtgc };

            // "Direct"
            // Gain: TGC Capable 50mV to 5V

            // Create the array of channels
            Ret.Channels = new ChanCaps[1];

            // Create the channel we are working on
            Ret.Channels[0] = new ChanCaps();

            // Create the mode for the channel(s)
            Ret.Channels[0].Mode = new ChanModes[1];
            Ret.Channels[0].Mode[0] = new ChanModes();
 
            // Set the mode to Direct
            Ret.Channels[0].Mode[0].Name = "Direct";
            // Let the user know if this Gain works with TGC
            Ret.Channels[0].Mode[0].TGC = false;
            // Tells us wether or not a channel is AC Coupled or DC
            Ret.Channels[0].Mode[0].ACCoupled = false;

            // Assign it the Gates created above " ABS, FA, FB or ABS, FA or ABS"
            Ret.Channels[0].GateCaps = gcs;

            // Create the TGC Capabilities , what we are capable of TGCing
            Ret.Channels[0].TGCCaps = new TGCcaps();
            Ret.Channels[0].TGCCaps.TimeIncrement = new Time(0.02);
            Ret.Channels[0].TGCCaps.Available = true;
            Ret.Channels[0].TGCCaps.MaxPoints = 65536;

            return Ret;
        }
		#endregion

        #region Common Wrappers
        /// <summary>
        /// Reads the FPGA digital data register on every access; the value is not cached.
        /// </summary>
        public int EncData {
			get {
				return board.hardware.FPGA.ENCDATA;
            }
        }
		/// <summary>
		/// These report the last hardware parameters in sample or converter counts, not in the
		/// caller's time or voltage units.
		/// </summary>
		public int StartingSamples {get{return m_APHW.AcqStart;}}
		public int LengthSamples {get{return m_APHW.AcqLength;}}
		public int ThresholdCnts {get{return m_APHW.ChanParams[0].SignalThreshold;}}
		public int InputRangeCnts {get{return m_APHW.ChanParams[0].InputRange;}}

		public virtual int BitsPerSample { get { return 12; } }
		#endregion

		#region Acquisition Setup Routines
		/// <summary>
		/// Builds a fresh hardware parameter object from ap. The gate tree goes first so the
		/// acquisition window exists before the rest is filled in. The sample rate is read from
		/// m_AP rather than ap; both callers assign m_AP = ap first, so the two agree. The caller
		/// stores the result in m_APHW.
		/// </summary>
		virtual protected nsNorriRix.nsHardware.AcqParams_AL212 AP_To_HW(AcqParams_AL212 ap) 
		{
			// Only channel 0's input selection is checked; when it is B, every channel's range and
			// TGC gains use the alternate conversion.
			bool alt = ((ChanParams_AL212)ap.ChanParams[0]).InputChannel == eInputChannel.B;

            nsHardware.AcqParams_AL212 hwp = BuildapHW(this.board);

			// Process GateTree: determine acq start and length
			this.SetParamsFromGateTree(hwp,ap);

			// Gates and Followers
			hwp.Processing.Enable = true;

			// BNC Trigger Range
			hwp.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);

			// Clock Source
			hwp.ClockSource = (nsHardware.eClockSource_AL212) ap.ClockSource;

			// Sample Rate and Interpolation
            if (Convert.ToDecimal(m_AP.SampleRate.MHz) <= BaseRate ) {
				// Rates up to BaseRate use a divisor and no interpolation. Faster rates use
				// divisor 0 and an interpolation factor found by adding 0.05 and truncating: with
				// BaseRate 200, 399.97 MHz gives 400.02, truncated to 400 = 2*200, so factor 2. A
				// faster rate matching no multiple keeps the factor BuildapHW's object started
				// with.
				hwp.SampleRateDivisor = GetSampRateDivisor(m_AP.SampleRate.MHz);
                hwp.InterpolationFactor = 1;
            } else {
				hwp.SampleRateDivisor = 0;

				if ((int)(Convert.ToDecimal(m_AP.SampleRate.MHz) + (decimal).05) == BaseRate*2)	// because I don't trust doubles
					hwp.InterpolationFactor = 2;
				if ((int)(Convert.ToDecimal(m_AP.SampleRate.MHz) + (decimal).05) == BaseRate*4)	// because I don't trust doubles
					hwp.InterpolationFactor = 4;
				if ((int)(Convert.ToDecimal(m_AP.SampleRate.MHz) + (decimal).05) == BaseRate*8)	// because I don't trust doubles
					hwp.InterpolationFactor = 8;
			}

			// Trigger
			hwp.MultiTriggerCount = ap.MultiTriggerCount;
			// Holdoff in microseconds times 62.5, truncated: 2 µs gives 125.
			hwp.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 62.5);
			hwp.TriggerPol = ap.TriggerPol;
			hwp.TriggerMode = (nsHardware.eTriggerMode)ap.TriggerMode;
			hwp.AdvancedTriggerValue = ap.AdvancedTriggerValue;

			// EncoderTriggering
			hwp.EncTrigger.Mode = (nsHardware.eEncoderMode)ap.EncTrigger.Mode;
			hwp.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
			hwp.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
			hwp.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
			hwp.EncTrigger.Increment = ap.EncTrigger.Increment;
			hwp.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
			hwp.EncTrigger.Select = ap.EncTrigger.Select;
			hwp.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
			hwp.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;
			hwp.EncTrigger.UpdateDigitalIO = UpdateDigitalIO;
			hwp.EncTrigger.EnableDualTrigger = ap.EncTrigger.EnableDualTrigger;
			// Each delay is divided by 20 before narrowing to ushort, so 100 becomes 5.
			hwp.EncTrigger.DualTriggerDelay1 = (ushort)(ap.EncTrigger.DualTriggerDelay1/20);
			hwp.EncTrigger.DualTriggerDelay2 = (ushort)(ap.EncTrigger.DualTriggerDelay2/20);
			hwp.EncTrigger.DualTriggerDelay3 = (ushort)(ap.EncTrigger.DualTriggerDelay3/20);
			hwp.EncTrigger.DualTriggerDelay4 = (ushort)(ap.EncTrigger.DualTriggerDelay4/20);

			// Channel Params
			for(int i=0; i<ap.ChanParams.Length; i++) 
			{
				ChanParams_AL212 cp = (ChanParams_AL212) ap.ChanParams[i];

				hwp.ChanParams[i].ACCoupled = cp.ACCoupled;

                // A zero input range becomes 1 V and is written back into the caller's channel
                // parameters, so later reads of ap see 1 V.
                if (cp.InputRange.V == 0.0d)
                    cp.InputRange.V = 1.0d;

                hwp.ChanParams[i].InputRange = board.CalcInputRange(alt,cp.VideoENA,(short)cp.InputRange.mV);
                hwp.ChanParams[i].InputChannel = (nsHardware.eInputChannel)cp.InputChannel;

				hwp.ChanParams[i].InputOffset = cp.InputOffset;
				hwp.ChanParams[i].ADOffset = cp.ADOffset;

				// Needs the hardware InputOffset assigned two lines above, so these two
				// assignments must stay in this order.
				hwp.ChanParams[i].SignalThreshold = board.CalcThresholdTriggerRange((int)cp.SignalThreshold.mV, hwp.ChanParams[i].InputOffset, cp.InputRange.mV);


				hwp.ChanParams[i].Term50Ohm			 = cp.Term50Ohm;
				hwp.ChanParams[i].RevB_AlternateChannels = cp.RevB_AlternateChannels;
				hwp.ChanParams[i].RevB_Attenuate		 = cp.RevB_Attenuate;
				hwp.ChanParams[i].RevB_DirectMode		 = cp.RevB_DirectMode;
				hwp.ChanParams[i].RevB_DualProfile		 = cp.RevB_DualProfile;
				hwp.ChanParams[i].VideoENA				 = cp.VideoENA;

				int res = 50;
				// TGC times are microseconds times 50, truncated: 1.5 µs gives 75. Holdoff is then
				// reduced by 5 when above 5, so 0.2 µs gives 10 and then 5, while 0.1 µs stays at
				// 5.
				hwp.ChanParams[i].TGC.GateStart = (int)(cp.TGC.GateStart.us * res);
				hwp.ChanParams[i].TGC.Holdoff = (int)(cp.TGC.Holdoff.us * res);
                hwp.ChanParams[i].TGC.ApplyFilter = cp.TGC.ApplyFilter;
                hwp.ChanParams[i].TGC.Mode = (nsHardware.eTGCMode)cp.TGC.Mode;

				if(hwp.ChanParams[i].TGC.Holdoff > 5)
					hwp.ChanParams[i].TGC.Holdoff -= 5;


                hwp.ChanParams[i].TGC.GainProfile = new short[cp.TGC.GainProfile.Length];
                /// Validation of required input range
                for (int j = 0; j < hwp.ChanParams[i].TGC.GainProfile.Length; j++) {
                    // Points from 50 to 5000 mV are converted. Any other point copies the previous
                    // converted point, or the channel's InputRange for the first: [20, 1000, 9000]
                    // becomes [range, conv(1000), conv(1000)]. If the conversion throws, that
                    // element stays 0 from array creation.
                    int x = (int)cp.TGC.GainProfile[j].mV;

					if (x >= 50 & x <= 5000)
                        try {
                            hwp.ChanParams[i].TGC.GainProfile[j] = board.CalcInputRange(alt,hwp.ChanParams[i].VideoENA, (short)x);
                        } catch {
                        }
					else
						hwp.ChanParams[i].TGC.GainProfile[j] = 
						(j > 0)?hwp.ChanParams[i].TGC.GainProfile[j-1]:(short)hwp.ChanParams[i].InputRange;
				}

				// The secondary profile is only rebuilt when the caller supplied points, and
				// follows the same range and fallback rules as the primary one.
				if (cp.RevB_SecondaryTGCProfile.GainProfile.Length > 0) {
					hwp.ChanParams[i].RevB_SecondaryTGCProfile.GainProfile = new short[cp.RevB_SecondaryTGCProfile.GainProfile.Length];
					for (int j = 0; j < hwp.ChanParams[i].RevB_SecondaryTGCProfile.GainProfile.Length; j++) {
						int x = (int)cp.RevB_SecondaryTGCProfile.GainProfile[j].mV;
						if (x >= 50 & x <= 5000)
							try {
								hwp.ChanParams[i].RevB_SecondaryTGCProfile.GainProfile[j] = board.CalcInputRange(alt,hwp.ChanParams[i].VideoENA, (short)x);
							} catch {
							}
						else
							hwp.ChanParams[i].RevB_SecondaryTGCProfile.GainProfile[j] = 
								(j > 0)?hwp.ChanParams[i].RevB_SecondaryTGCProfile.GainProfile[j-1]:(short)hwp.ChanParams[i].InputRange;
					}
				}
			}
			return hwp;
		}

        /// <summary>
        /// Converts microsecond windows to samples, as µs times MHz, truncated. The waveform window
        /// comes from GateTree.Start and Length. The gate window is the tree's overall extent, or
        /// the node itself when it has no children. Sets AcqStart, WaveformStart, AcqLength and
        /// WaveformLength in samples, writes matching times into m_AP, and sets SampleOffset to 0
        /// or 2.
        /// </summary>
        protected virtual void SetParamsFromGateTree(nsHardware.AcqParams_AL212 apHW, AcqParams_AL212 ap) {
            double minStart = double.MaxValue;
            double maxEnd = 0.0;

            double AcqStart = ap.GateTree.Start.us;
            double AcqLength = ap.GateTree.Length.us;

            // Acquisition range from SW gates
            try {
                GateNode tree = ap.GateTree;

                double start = 0.0;
                double end = 0.0;

                if (tree.Children.Length > 0) {
                    start = tree.TreeStart.us;
                    end = tree.TreeEnd.us;
                } else {
                    start = tree.Start.us;
                    end = tree.Start.us + tree.Length.us;
                }

                if (end > maxEnd) maxEnd = end;
                if (start < minStart) minStart = start;
            } catch { }

            // Guarantees a positive gate window: a zero-length tree at 10 µs is treated as ending
            // at 11 µs.
            if (maxEnd <= minStart)
				maxEnd = minStart + 1;

			// 10 µs at 100 MHz gives sample 1000.
			int acqStart = (int)(minStart * ap.SampleRate.MHz);
			int acqEnd = (int)(maxEnd * ap.SampleRate.MHz);
			int wfStart = (int)(AcqStart * ap.SampleRate.MHz);
			int wfEnd = wfStart + (int)(AcqLength * ap.SampleRate.MHz);

			/// If the SW peak detect or FIR filter is on, make sure that the
			/// hardware gates cover the area for both SW things.
			if(ap.NumberOfResultsToAverage > 0)
			{
				// When averaging, the waveform window is widened to cover the gates too, so
				// software peak detection on the waveform sees every gate.
				wfStart = System.Math.Min(acqStart,wfStart);
				wfEnd = System.Math.Max(acqEnd,wfEnd);
			}

            // Gates starting 2 or more samples after the waveform give acquisition from the
            // waveform start with no offset: acqStart 1000 and wfStart 900 give AcqStart 900,
            // WaveformStart 0. Otherwise acquisition starts 2 samples before the gates: acqStart
            // 1000 and wfStart 1000 give AcqStart 998, WaveformStart 2, SampleOffset 2.
            if (acqStart - wfStart >= 2) {
                apHW.AcqStart = wfStart;
                apHW.WaveformStart = 0;
                m_AP.AcqStart = new Time(apHW.AcqStart / ap.SampleRate.MHz);
                m_AP.WaveformStart = m_AP.AcqStart;
                m_AP.WaveformStart_Samples = apHW.AcqStart;
                SampleOffset = 0;
            } else {
                apHW.AcqStart = acqStart;
                apHW.WaveformStart = wfStart - acqStart;

                apHW.AcqStart -= 2;
                apHW.WaveformStart += 2;

                m_AP.AcqStart = new Time(apHW.AcqStart / ap.SampleRate.MHz);
                m_AP.WaveformStart = new Time((apHW.AcqStart + apHW.WaveformStart) / ap.SampleRate.MHz);
                m_AP.WaveformStart_Samples = apHW.AcqStart + apHW.WaveformStart;
                SampleOffset = 2;
            }

			m_AP.AcqStart_Samples = apHW.AcqStart;

            // Length runs from AcqStart to the later of the two ends, plus 2 samples: AcqStart
            // 998, acqEnd 1500 and wfEnd 1200 give 504.
            if(acqEnd>wfEnd) 
				apHW.AcqLength = acqEnd-apHW.AcqStart + 2;
            else
                apHW.AcqLength = wfEnd - apHW.AcqStart + 2;

            if (apHW.WaveformStart < 0)
                apHW.WaveformStart = 0;

			// When averaging, the waveform spans the whole acquisition minus the 2 pad samples;
			// otherwise it keeps the caller's software length.
			if(ap.NumberOfResultsToAverage > 0)
				apHW.WaveformLength = apHW.AcqLength-2;
			else
				apHW.WaveformLength = (int)(AcqLength * ap.SampleRate.MHz);
		}

		/// <summary>
		/// Scans PeakDetectors in order and returns the first that is either empty, after setting
		/// its reference, or has the same reference, a free gate slot and a last gate ending more
		/// than 2 samples before start. Only the reuse case rewrites start relative to that
		/// detector's EndingOffset. Reference codes 0 to 4 map to Absolute and FSF1 to FSF4; any
		/// other code means Absolute. Throws exAPI when no detector fits.
		/// </summary>
		private nsHardware.PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference) 
		{
			int gates;
			PeakDetectorSetup pd;

			int i;
			for(i=0; i<m_APHW.Processing.PeakDetectors.Length; i++)
			{
				pd = m_APHW.Processing.PeakDetectors[i];
				gates = pd.NumberOfEnabledGates;

				nsHardware.eReference newReference;
				switch(reference)
				{
					case (byte)0: newReference = nsHardware.eReference.Absolute; break;
					case (byte)1: newReference = nsHardware.eReference.FSF1; break;
					case (byte)2: newReference = nsHardware.eReference.FSF2; break;
					case (byte)3: newReference = nsHardware.eReference.FSF3; break;
					case (byte)4: newReference = nsHardware.eReference.FSF4; break;
					default: newReference = nsHardware.eReference.Absolute; break;
				}

				if(gates == 0)
				{	// Empty one found. Configure it with proper reference.
					pd.Reference = newReference;
					return pd;
				}

				// With EndingOffset 300 and start 310, 302 < 310 holds and start becomes 10.
				if((pd.Reference == newReference) && (pd.EndingOffset + 2 < start))
				{	// Same reference type found, starting after its last gate
					if(gates<pd.Gates.Length)
					{	// There is room for another gate
						start = start - pd.EndingOffset;
						return pd;
					}
				}
			}

			throw new exAPI("Can't set up peak detectors");
		}

		/// <summary>
		/// Needs m_APHW from AP_To_HW, since offsets are taken relative to its AcqStart. First it
		/// fills the follower slots, then sets NegativeOffsetDelay from follower children. Next the
		/// root's leaf gates go on Absolute detectors and each follower's leaf gates on detectors
		/// referencing that follower. Last, ValidatePeakDetectors may lengthen the acquisition.
		/// </summary>
		private void SetupPeakDetectors() 
		{
			// Result conversion later maps follower slots back to names through master, so it must
			// hold this collection's tree.
			master = this.m_AP.GateTree;
			int gateOffsetPeak = 0;
			// Root start in samples relative to hardware acquisition start: a root at 10 µs, 100
			// MHz, with AcqStart 998, gives 2.
			int gateOffsetPeakChild = (int)(this.master.Start.us * this.m_AP.SampleRate.MHz - this.m_APHW.AcqStart);

			ChanParams_AL212 cp = (ChanParams_AL212)this.m_AP.ChanParams[0];

			FollowerSetup ffs;

			GateNode[] followers = master.Followers;

			// Slots past the tree's follower count are disabled. An exception while filling a slot
			// is swallowed, leaving that slot partly configured.
			for(int i=0; i<this.m_APHW.Processing.Followers.Length; i++) 
			{
				ffs = m_APHW.Processing.Followers[i];

				if(i < followers.Length)
				{
					GateNode fsf;

					fsf = followers[i];
					try
					{
						string parent = master.Parent(followers[i].ID);
						// Followers directly under ABS get reference 1 and the root offset. Others
						// get reference 0, and result conversion adds the preceding follower's
						// crossing time for slots whose reference is not 1.
						if(parent == "ABS")
						{
							gateOffsetPeak = gateOffsetPeakChild;
							ffs.Reference = 1;
						} 
						else 
						{
							gateOffsetPeak = 0;
							ffs.Reference = 0;
						}
						ffs.Offset = (int)(fsf.Start.us * this.m_AP.SampleRate.MHz) + gateOffsetPeak;
						ffs.Length = (int)(fsf.Length.us * this.m_AP.SampleRate.MHz);
						// Fractional threshold scaled by 32768 into counts: 0.5 gives 16384.
						ffs.Threshold = (short)(fsf.Threshold * 32768.0);
						ffs.Channel = (byte) fsf.Channel;
						ffs.PosThresCross = true;
						ffs.AbsValue = fsf.RectifyPeakData;
						ffs.Enable = true;

						// Mode 0 selects a positive threshold crossing and overrides the true set
						// above.
						ffs.PosThresCross = fsf.Mode == 0;

						ffs.GateName = followers[i].ID;
					}
					catch {}
				}
				else 
				{
					ffs.Enable = false;
				}
			}

			m_APHW.Processing.PeakDetectors.Initialize();

			PeakDetectorSetup pd;

			//Calculate the number of hardware gate offset
			int hwGateOffset = 0;
			// Finds the most negative start, in samples, among the leaf children of all followers,
			// starting from 0. The delay becomes 2 minus that minimum: a minimum of -30 gives 32,
			// and no negative start gives 2. The same value is added to every follower-child gate
			// offset below.
			for(int i=0; i<followers.Length; i++)
			{
				string id = followers[i].ID;

				GateNode[] children = master.Gate(id).Children;

				for(int y=0; y<children.Length; y++)
				{
					if(children[y].Children.Length==0)
					{
					    // Limit offset to exclude 0 sample
						int of = (int)(children[y].Start.us * m_AP.SampleRate.MHz);

						if(of<hwGateOffset) hwGateOffset = of;
					}
				}
			}

			hwGateOffset = 2 - hwGateOffset;

			m_APHW.Processing.NegativeOffsetDelay = (short)hwGateOffset;

			try
			{
				GateNode[] fs = master.Children;

				// Only the root's leaf children become Absolute gates here; children that have
				// their own children are followers, handled separately. Any failure becomes exAPI.
				for(int i=0; i<fs.Length; i++)
				{
					if(fs[i].Children.Length==0)
					{
						// Limit offset to exclude 0 sample
						int x = (int)(fs[i].Start.us * m_AP.SampleRate.MHz) + gateOffsetPeakChild;

						pd = GetAvailablePeakDetector(ref x, 0);

						// The enabled-gate count is the next free slot; a reused detector was
						// already checked for room by GetAvailablePeakDetector, and an empty one
						// starts at slot 0.
						int g = pd.NumberOfEnabledGates;
						
						if(pd.Gates[g] == null)
							pd.Gates[g] = new GateSetup();
						pd.Gates[g].Offset = x;
						pd.Gates[g].Length = (int)(fs[i].Length.us * m_AP.SampleRate.MHz);
						pd.Gates[g].Threshold = (short)(fs[i].Threshold * 32768.0);
						pd.Gates[g].ConsiderThreshold = (short)(fs[i].ConsiderThreshold * 32768.0);
						pd.Gates[g].GateName = fs[i].ID;
						pd.Gates[g].Channel = (byte) fs[i].Channel;
						pd.Gates[g].Enable = true;
						pd.Gates[g].Absmode = fs[i].RectifyPeakData;
					}
				}
			}
			catch {
				throw new exAPI("Can't set up peak detectors");
			}

			// Follower i's leaf gates go on detectors referencing FSFi+1, so follower 0 maps to
			// FSF1. Failures while placing gates become exAPI and propagate. Only an exception in
			// the ID or Gate lookup is swallowed, which skips that follower.
			for(int i=0; i<followers.Length; i++)
			{
				try
				{
					string nextGates = followers[i].ID;

					GateNode[] children = master.Gate(nextGates).Children;
				
					try
					{
						if(children.Length>0)
						{						
							for(int y=0; y<children.Length; y++)
							{
                                if (children[y].Children.Length == 0)
                                {
                                    // Limit offset to exclude 0 sample
                                    int x = (int)(children[y].Start.us * m_AP.SampleRate.MHz) + hwGateOffset;

                                    pd = GetAvailablePeakDetector(ref x, (byte)(i + 1));

                                    int g = pd.NumberOfEnabledGates;

                                    if (pd.Gates[g] == null)
                                        pd.Gates[g] = new GateSetup();
                                    pd.Gates[g].Offset = x;
                                    pd.Gates[g].Length = (int)(children[y].Length.us * m_AP.SampleRate.MHz);
                                    pd.Gates[g].Threshold = (short)(children[y].Threshold * 32768.0);
                                    pd.Gates[g].ConsiderThreshold = (short)(children[y].ConsiderThreshold * 32768.0);
                                    pd.Gates[g].GateName = children[y].ID;
                                    pd.Gates[g].Channel = (byte)children[y].Channel;
                                    pd.Gates[g].Enable = true;
                                    pd.Gates[g].Absmode = children[y].RectifyPeakData;
                                    pd.Gates[g].ParentGateName = followers[i].ID;
                                }
							}
						}
					}
					catch {
						throw new exAPI("Can't set up peak detectors");
					}
				}
				catch(exAPI) { throw; }
				catch { }
			}

			ValidatePeakDetectors(m_APHW);
		}

		/// <summary>
		/// Determines if we picked enough acquisition points
		/// for the gates we have.
		/// </summary>
		private void ValidatePeakDetectors(nsHardware.AcqParams_AL212 ap) 
		{
			// Raises AcqLength to the farthest gate end. For a gate referencing a follower, that
			// follower's offset and length are added: offset 40, length 20 on FSF1, with the
			// follower at offset 100, length 50, gives 210, so an AcqLength of 150 grows to 210.
			PeakDetectorSetup[] pd = ap.Processing.PeakDetectors;
			FollowerSetup[] ffs = ap.Processing.Followers;

			int i;
			int gateEnd = 0;
			for(i=0; i<pd.Length; i++)
			{
				int ffsIndex = -1;
				switch(pd[i].Reference)
				{
					case nsHardware.eReference.FSF1: ffsIndex = 0; break;
					case nsHardware.eReference.FSF2: ffsIndex = 1; break;
					case nsHardware.eReference.FSF3: ffsIndex = 2; break;
					case nsHardware.eReference.FSF4: ffsIndex = 3; break;
				}
				int j;
				for(j=0; j<pd[i].NumberOfEnabledGates; j++)
				{
					int ge = pd[i].Gates[j].Length + pd[i].Gates[j].Offset;
					if(ffsIndex >= 0)
					{
						ge += ffs[ffsIndex].Offset + ffs[ffsIndex].Length;
					}
					if(ge > gateEnd) gateEnd = ge;
				}
			}
			if(gateEnd>ap.AcqLength) ap.AcqLength = gateEnd;
		}
		#endregion

		#region Encoder Triggered Acquisition Methods
		public void EncTrigMultiShotStart() 
		{
			board.EncTriggerScanLineStart();
		}
		/// <summary>
		/// Hardware acquisition length from the last setup, including the 2-sample pad and any
		/// extension from ValidatePeakDetectors.
		/// </summary>
		public int FullWFDownloadLength 
		{
			get 
			{
				return m_APHW.AcqLength;
			}
		}

		public bool RisingEdgeMode
		{
			get 
			{
				return mFollowerEdgeRising;
			}
			set 
			{
				mFollowerEdgeRising = value;
			}
		}
		#endregion

		#region Data Collection
		/// <summary>
		/// Factory hook for ResultBaseFromHW; Length is not used here.
		/// </summary>
		virtual protected AcqResult BuildNewResult(AcqParams ap, int Length)
		{
			return new AcqResult(ap);
		}
		/// <summary>
		/// Copies each waveform's fields into new Waveform objects, then lists enabled followers
		/// first and hardware gates after. Unlike AcqResultFromHW, follower starts are not reduced
		/// by 1, follower crossing times are not shifted, and ABS-child gate starts are not
		/// increased by 2. Follower names come from master by slot index, which matches because
		/// setup enables only slots below master's follower count.
		/// </summary>
		virtual protected AcqResult ResultBaseFromHW(nsHardware.Result rHW) 
		{
			AcqResult ar = this.BuildNewResult(m_AP, rHW.Waveforms[0].Data.Length);
			
			ar.Status = rHW.Status;
			ar.EncoderValue = rHW.EncoderValue;
			ar.HighTime = rHW.HighTime;
			ar.LowTime = rHW.LowTime;
			ar.NumberOfTriggerOverruns = rHW.NumberOfTriggerOverruns;
			ar.Waveforms = new nsNorriRix.nsHardware.Waveform[rHW.Waveforms.Length];
			int i;
			for(i=0; i<ar.Waveforms.Length; i++) 
			{
				ar.Waveforms[i] = new nsHardware.Waveform();
				ar.Waveforms[i].FullWaveform = rHW.Waveforms[i].FullWaveform;
				ar.Waveforms[i].Data = rHW.Waveforms[i].Data;
				ar.Waveforms[i].DataType = rHW.Waveforms[i].DataType;
				ar.Waveforms[i].WFType = rHW.Waveforms[i].WFType;
				ar.Waveforms[i].WaveformDataStartFromTrigger = rHW.Waveforms[i].WaveformDataStartFromTrigger;
			}

			// Assumes the hardware result carries AL212 hardware parameters; any other type makes
			// the cast throw.
			nsHardware.AcqParams_AL212 apHW = (nsHardware.AcqParams_AL212)rHW.ap;

			ProcessingSetup psetup = apHW.Processing;

			int n = 0;
			for(i=0; i<psetup.Followers.Length; i++) 
			{
				if(psetup.Followers[i].Enable) n++;
			}
			n += rHW.Gates.Length;


			ar.GateResults = new GateResultElement[n];

			int ind = 0;
			// Acquisition start converted back to samples from the time SetParamsFromGateTree
			// stored: AcqStart 998 at 100 MHz stored as 9.98 µs gives about 998.
			int start = (int)(this.m_AP.AcqStart.us * this.m_AP.SampleRate.MHz);
            GateNode[] follow = this.master.Followers;
			for(i=0; i<psetup.Followers.Length; i++) 
			{
				FollowerSetup fs = psetup.Followers[i];
				if(fs.Enable) 
				{
					string name = follow[i].ID;
					string parent = master.Parent(name);
					int d = 0;
					if(fs.Reference != 1) 
					{
						d = rHW.Followers[i-1].TOF;
					}
					GateResultElement re = new GateResultElement(name);
					re.Start = m_APHW.Processing.Followers[(i)].Offset + d;
					re.Length = m_APHW.Processing.Followers[(i)].Length;
					re.Threshold = m_APHW.Processing.Followers[(i)].Threshold;
					re.Follower = true;
					if(fs.PosThresCross) 
					{
						re.TRE = rHW.Followers[i].TOF;
						re.REF = rHW.Followers[i].Found;
					} else 
					{
						re.TFE = rHW.Followers[i].TOF;
						re.FEF = rHW.Followers[i].Found;
					}
					ar.GateResults[ind++] = re;
				}
			}

			for(int x=0; x<rHW.Gates.Length; x++) 
			{
				HWGateResult hwgr = rHW.Gates[x];
				// Hardware crossing times count from acquisition start; adding start gives them
				// the same origin as AcqStart in samples.
				GateResultElement ge = new GateResultElement(hwgr.Start,
					hwgr.Length,
					hwgr.Threshold,
					hwgr.ConsiderThreshold,
					hwgr.PPA,
					hwgr.NPA,
					hwgr.PPF,
					hwgr.TOFPP+start,
					hwgr.NPF,
					hwgr.TOFNP+start,
					hwgr.REF,
					hwgr.TOFRE+start,
					hwgr.FEF,
					hwgr.TOFFE+start,
					hwgr.Name,
					hwgr.ParentName,
					hwgr.Enabled,
					false,
					hwgr.Channel);
				ar.GateResults[ind++] = ge;
			}

			return ar;
		}

		delegate nsNorriRix.nsHardware.Result CollectDataDelegate(nsNorriRix.nsHardware.AcqParams_AL212 ap);

		/// <summary>
		/// Copies the caller's parameters into shared state, then hardware setup and peak-detector
		/// setup run in that order, and the board collects NumTriggers times navg records. A DMA
		/// timeout is rethrown as the API's exDMATimeout; anything else is wrapped with an "API-"
		/// prefix. Collecting is cleared on every path.
		/// </summary>
		public AcqResult[] CollectAcquisition(AcqParams_AL212 ap, int NumTriggers) {
			if(Collecting) throw new exAPI("Already Collecting, Can't start another collection.");
			try
			{
				Collecting = true;
				m_AP = ap;

				// The FIR filter flag forces an averaging count of at least 1, which routes
				// results through software peak detection.
				if(m_AP.ApplyWaveFormFIRFilter)
					if(m_AP.NumberOfResultsToAverage == 0) m_AP.NumberOfResultsToAverage = 1;

				SWGateTree = m_AP.GateTree;
				m_APHW = AP_To_HW(m_AP);
				SetupPeakDetectors();
                int navg = m_AP.NumberOfResultsToAverage;
                if (navg == 0) navg = 1;
				nsNorriRix.nsHardware.Result[] hwr = board.CollectData(m_APHW,NumTriggers*navg);
				nsNorriRix.nsHardware.Result[] hwr_ave = null;
				if(m_AP.NumberOfResultsToAverage > 0 && !m_AP.DisableAveraging) {
					hwr_ave = MiscFunctions.AverageResult(hwr, m_AP.AlignedAveraging,navg);
				}

				Collecting = false;
				// With 4 triggers and averaging 8, the board returns 32 records: 4 averaged
				// results, or all 32 raw when DisableAveraging is set. An averaging count of 0
				// gives navg 1 and 4 raw results.
				int numacqresults = m_AP.DisableAveraging?NumTriggers*navg:NumTriggers;
				AcqResult[] Ret = new AcqResult[numacqresults];

				for(int i=0; i<Ret.Length; i++) 
				{
					if(m_AP.NumberOfResultsToAverage == 0 || m_AP.DisableAveraging)
						Ret[i] = AcqResultFromHW(hwr[i]);
					else 
					{
						AcqResult ar = new AcqResult(m_AP);
						Ret[i] = MiscFunctions.SWPeakDetect(hwr_ave[i], m_AP, SWGateTree, ref ar);
					}
				}
				return Ret;
			}
			catch(nsNorriRix.nsHardware.exDMATimeout exd)
			{
				Collecting = false;
				throw new exDMATimeout(exd.Message);
			}
			catch(Exception ex)
			{
				Collecting = false;
				throw new exAPI("API-" + ex.Message);
			}
		}

		/// <summary>
		/// Same setup sequence as CollectAcquisition but with no reentry check. trigsBetweenWFs
		/// goes to FullWaveFormDownloads, and m_APHW is replaced by the board's returned
		/// parameters, which CollectFreeRunning then uses.
		/// </summary>
		public void StartCollection(AcqParams_AL212 ap, int trigsBetweenWFs) {

			m_AP = ap;

			if(m_AP.ApplyWaveFormFIRFilter)
				if(m_AP.NumberOfResultsToAverage == 0) m_AP.NumberOfResultsToAverage = 1;

			SWGateTree = m_AP.GateTree;
			m_APHW = AP_To_HW(m_AP);
			SetupPeakDetectors();
			Collecting = true;

			m_APHW.FullWaveFormDownloads = trigsBetweenWFs;

			m_APHW = board.StartCollection(m_APHW);
		}

        /// <summary>
        /// Reads records from a collection started by StartCollection, requesting triggerCount
        /// times navg records. The averaging path ignores DisableAveraging and sizes its output by
        /// integer division: 25 records with navg 8 give 3 results. Non-timeout errors are wrapped
        /// without clearing Collecting.
        /// </summary>
        public AcqResult[] CollectFreeRunning(int triggerCount)
        {
            try
            {
                int navg = m_AP.NumberOfResultsToAverage;
                if (navg < 1) navg = 1;

                nsNorriRix.nsHardware.Result[] hwr = board.CollectFreeRunData(m_APHW, triggerCount * navg);
                // Later reads of m_APHW carry ClearCounters false, so only the first read after
                // setup has the caller's setting.
                m_APHW.EncTrigger.ClearCounters = false;

                AcqResult[] Ret = new AcqResult[hwr.Length];

                if (m_AP.NumberOfResultsToAverage == 0)
                {
                    Ret = new AcqResult[hwr.Length];
                    for (int i = 0; i < Ret.Length; i++) {
                        if(!UseSameReturnForBothCollections)
                            Ret[i] = this.ResultBaseFromHW(hwr[i]);
                        else
                            Ret[i] = AcqResultFromHW(hwr[i]);
                    }
                }
                else
                {
                    Ret = new AcqResult[hwr.Length / navg];

                    nsNorriRix.nsHardware.Result[] hwr_ave = MiscFunctions.AverageResult(hwr, m_AP.AlignedAveraging, navg);

                    for (int i = 0; i < Ret.Length; i++)
                    {
                        AcqResult ar = new AcqResult(m_AP);
                        Ret[i] = MiscFunctions.SWPeakDetect(hwr_ave[i], m_AP, SWGateTree, ref ar);
                    }
                }

                return Ret;
            }
            catch (nsNorriRix.nsHardware.exDMATimeout exd)
            {
                Collecting = false;
                throw new exDMATimeout(exd.Message);
            }
            catch (Exception ex)
            {
                throw new exAPI(ex.Message);
            }
        }

        /// <summary>
        /// Clears Collecting after the board stops, whether or not StartCollection was called.
        /// </summary>
        public void StopCollection() {
            board.StopCollection();
            Collecting = false;
        }

		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; results clamp to
		/// -128..127, so 200.3 gives 127.
		/// </summary>
		private sbyte RoundAndSaturateByte(double x)
		{
			const double byteMax = System.SByte.MaxValue;
			const double byteMin = System.SByte.MinValue;
			sbyte y;
			double r = System.Math.Round(x);

			if(r > byteMax)
				y = (sbyte) byteMax;
			else if(r < byteMin)
				y = (sbyte) byteMin;
			else
				y = (sbyte) r;

			return y;
		}

		/// <summary>
		/// Causal FIR of the same length as the input: o[m] sums h[k]*wf[m-(taps-1)+k], treating
		/// samples before index 0 as zero, so the last tap weights the current sample. With h =
		/// {0.5, 0.5}, o[m] = 0.5*wf[m-1] + 0.5*wf[m] and o[0] = 0.5*wf[0].
		/// </summary>
		private sbyte[] ApplyFIRFilter8(sbyte[] wf, double[] h)
		{
			int taps = h.Length;
			int n = wf.Length;
			sbyte[] o = new sbyte[n];

			for(int m = 0; m < n; m++)
			{
				double acc = 0.0;
				for(int k = 0; k < taps; k++)
				{
					int i = m + k - (taps - 1);
					if(i>=0)
					{
						acc += (double) wf[i] * h[k];
					}
				}
				o[m] = RoundAndSaturateByte(acc);
			}

			return o;
		}

		/// <summary>
		/// Same indexing and zero padding as ApplyFIRFilter8, for 16-bit samples.
		/// </summary>
		private short[] ApplyFIRFilter16(short[] wf, double[] h)
		{
			int taps = h.Length;
			int n = wf.Length;
			short[] o = new short[n];

			for(int m = 0; m < n; m++)
			{
				double acc = 0.0;
				for(int k = 0; k < taps; k++)
				{
					int i = m + k - (taps - 1);
					if(i>=0)
					{
						acc += ((double) wf[i]) * h[k];
					}
				}
				o[m] = RoundAndSaturateByte(acc);
			}

			return o;
		}

		#endregion

		#region Common Stuff
		/// <summary>
		/// Both counters are read from FPGA registers on every access.
		/// </summary>
		public uint TriggerCount {get{return board.hardware.FPGA.TRIGCNT;}}
		public uint NumWFInMemory {get{return board.hardware.FPGA.NUMWF;}}

        public bool UpdateDigitalIO {
            get { return _UpdateDigitalIO;  }
            set { _UpdateDigitalIO = value; }
        }

        /// <summary>
        /// Each flag becomes 1 or 0; both direction registers are written before the data register.
        /// </summary>
        public void SetDigitalIO(ushort Data,bool DirectionHigh,bool DirectionLow) {
            board.hardware.FPGA.ENCLOWDIR = (byte)((DirectionLow)?1:0);
            board.hardware.FPGA.ENCHIDIR = (byte)((DirectionHigh)?1:0);
            board.hardware.FPGA.ENCDATA = Data;
        }

			/// <summary>
			/// Returns the current digital data register value.
			/// </summary>
			public ushort GetDigitalIO(ushort Data) {
			return board.hardware.FPGA.ENCDATA;
		}

		public int EncCount {get{return board.EncCount;}}
        public void ClearEncCount() {
            board.ClearEncCount();
        }

        public void IssueSoftwareTrigger() {
            board.IssueSoftwareTrigger();
        }
		#endregion

		#region Appendix Access Methods
		virtual protected AcqResult BuildAcqResult(nsHardware.Result rHW, AcqParams_AL212 ap)
		{
			return new AcqResult(ap);
		}

		/// <summary>
		/// Shares the hardware Waveform objects rather than copying them. Follower starts are
		/// reduced by 1 and follower crossing times shifted by start, and gates whose parent is ABS
		/// get Start increased by 2. Used by CollectAcquisition without averaging, and by
		/// CollectFreeRunning when UseSameReturnForBothCollections is set.
		/// </summary>
		virtual protected AcqResult AcqResultFromHW(nsHardware.Result rHW) 
		{
			AcqResult ar = this.BuildAcqResult(rHW, this.m_AP);
            nsHardware.AcqParams ap = (nsHardware.AcqParams)rHW.ap;

			ar.Status = rHW.Status;

			ar.Waveforms = new nsNorriRix.nsHardware.Waveform[rHW.Waveforms.Length];
			int i;
			for(i=0; i<ar.Waveforms.Length; i++) 
			{
				ar.Waveforms[i] = rHW.Waveforms[i];
			}
			
			ProcessingSetup psetup = ap.Processing;

			int n = 0;
			for(i=0; i<psetup.Followers.Length; i++) 
			{
				if(psetup.Followers[i].Enable) n++;
			}
			n += rHW.Gates.Length;

			ar.GateResults = new GateResultElement[n];

			int ind = 0;
			int start = (int)(m_AP.AcqStart.us * m_AP.SampleRate.MHz);
            GateNode[] follow = this.master.Followers;
			for(i=0; i<psetup.Followers.Length; i++) 
			{
				FollowerSetup fs = psetup.Followers[i];
				if(fs.Enable) 
				{
					string name = follow[i].ID;
					master.Parent(name);
					int d = 0;
					if(fs.Reference != 1) 
					{
						d = rHW.Followers[i-1].TOF;
					}
					GateResultElement re = new GateResultElement(name);
					re.Start = m_APHW.Processing.Followers[i].Offset + d - 1;
					re.Length = m_APHW.Processing.Followers[i].Length;
					re.Threshold = m_APHW.Processing.Followers[i].Threshold;
					re.Follower = true;
					if(fs.PosThresCross) 
					{
						re.TRE = rHW.Followers[i].TOF + start;
						re.REF = rHW.Followers[i].Found;
					} else 
					{
						re.TFE = rHW.Followers[i].TOF + start;
						re.FEF = rHW.Followers[i].Found;
					}
					ar.GateResults[ind++] = re;
				}
			}

			for(i=0; i<rHW.Gates.Length; i++) 
			{
				HWGateResult hwgr = rHW.Gates[i];
				GateResultElement ge = new GateResultElement(hwgr.Start,
					hwgr.Length,
					hwgr.Threshold,
					hwgr.ConsiderThreshold,
					hwgr.PPA,
					hwgr.NPA,
					hwgr.PPF,
					hwgr.TOFPP+start,
					hwgr.NPF,
					hwgr.TOFNP+start,
					hwgr.REF,
					hwgr.TOFRE+start,
					hwgr.FEF,
					hwgr.TOFFE+start,
					hwgr.Name,
					hwgr.ParentName,
					hwgr.Enabled,
					false,
					hwgr.Channel);
				// The parent is looked up in m_AP's gate tree, which SetupPeakDetectors also
				// assigned to master.
				if(m_AP.GateTree.Parent(hwgr.Name) == "ABS") {
					ge.Start+=2;
				}
				ar.GateResults[ind++] = ge;
			}
			return ar;
		}
		#endregion

		
		/// <summary>
		/// Reports the board revision flag straight from the hardware object.
		/// </summary>
		public bool IsRevB_Board 
		{
			get 
			{
				return this.board.hardware.IsRevB_Board;
			}
		}
	}
}
