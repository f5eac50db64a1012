/*
 * Simulates an acquisition board that produces waveforms and gate results on software-counted
 * triggers. StartCollection validates a clone of the acquisition parameters, derives sample, block
 * and record sizes from it, zeroes the trigger counters and starts one background thread that
 * counts requested triggers. CollectFreeRunData sizes a reused byte buffer and waits in
 * GenerateData until that thread has counted enough triggers. It then fills one record per trigger
 * and lets ParseReturnData walk the records into cached Result objects. The caller and the thread
 * share the trigger counters, the request counters are guarded by _requestLock, and CollectData
 * runs StartCollection, CollectFreeRunData and StopCollection in that order.
 */
using System;
using System.Diagnostics ;
using System.Threading ;
using System.IO ;
using System.Text ;
using System.Runtime.Serialization.Formatters.Soap ;
using nsNorriRix.nsHardware.SupportHW ;

namespace nsNorriRix.nsHardware.nsALShell
{
	/// <summary>
	/// Answers both the board interface and IProcessingCaps itself, so PC returns this instance.
	/// Identity, temperature and register values are fixed, and state is kept between calls in the
	/// caches and counters below.
	/// </summary>
	[ System.Serializable ]
	public class ALShell : IALBoard , SupportHW.IProcessingCaps , IDisposable
	{
		
		#region class variables

		/// <summary>
		/// tsMainTrace gates status, error and parameter logging. tsDataTrace gates hex dumps of
		/// the transfer buffer. Both switches are read from configuration by name when an instance
		/// is created.
		/// </summary>
		public TraceSwitch tsMainTrace = new TraceSwitch( "LORBERIOHardware", "LORBERIO Hardware" ) ;
        public TraceSwitch tsDataTrace = new TraceSwitch("LORBERIOHardwareData", "LORBERIO Hardware Data");

        /// Functional
        protected long AmountOfMemory ;
        public Constants_ALShell Constants ;
        /// <summary>
        /// Reused across CollectFreeRunData calls while the trigger count stays the same, so
        /// ParseReturnData can refill existing Result objects. StartCollection sets it to null to
        /// force a fresh array.
        /// </summary>
        private Result[] ResultCache ;
        protected int SampleRate ;
        protected bool highSpeed ;

        /// Miscellaneous
        private bool _diagnosticsFlag = true;
        protected long boardNumber ;

        /// Diagnostic counters
        protected long DMATimeouts;
        protected long MarkerErrors;
        protected long TriggerOverRuns;
        protected bool TDCInited;

        /// Simulation Data
        private uint _trigCnt = 0;
        private int _encCount = 0;
        /// <summary>
        /// Holds the five little-endian dwords of one gate record while ParseReturnData copies them
        /// into an HWGateResult.
        /// </summary>
        private uint[] GateDataCache = new uint[5];
        /// <summary>
        /// Next slot in Result.Gates. ParseReturnData resets it to 0 for every record and advances
        /// it once per enabled gate.
        /// </summary>
        private int WhichGateCache;
        /// <summary>
        /// Total gate count copied from the processing setup in StartCollection. It sizes every
        /// Result that BuildNewResult creates.
        /// </summary>
        private int NumGatesCache;
        /// <summary>
        /// Created by the first StartCollection and reused by later ones. Dispose stops it.
        /// </summary>
        private Thread TriggerSimulationThread = null;
        /// <summary>
        /// Loop condition of TriggerSimulator. StartCollection sets it before starting the thread,
        /// and Dispose(true) clears it so the loop ends at its next check.
        /// </summary>
        private bool triggerSimulating = false;
        /// <summary>
        /// Triggers requested but not yet counted into _trigCnt, and the most the simulator moves
        /// per pass. Both are guarded by _requestLock.
        /// </summary>
        private uint _requestedTriggers = 0;
        private uint _requestedTriggerIncrement = 1;
        private object _requestLock = new object();
        /// <summary>
        /// Transfer buffer that only grows in CollectFreeRunData. StopCollection drops it to zero
        /// length, so the next collection allocates again.
        /// </summary>
        private byte[] cacheDMABuffer = new byte[0];

		#endregion


		#region constructors

        // This constructor is for a Non-Fast Load
        public ALShell(long BoardNumber) : this(BoardNumber, true, false){}


        /// <summary>
        /// The one-argument constructor passes LoadRBF true and HighSpeed false. highSpeed later
        /// picks the bus cycle time in ProgramAcqSection and is passed to the start correction in
        /// CalculateISvars.
        /// </summary>
        public ALShell(long BoardNumber, bool LoadRBF, Boolean HighSpeed)
        {
            this.LogMessage(tsMainTrace.TraceInfo, string.Format("Board {0}", BoardNumber), "Creating Shell");
            this.DisplayLogLevels();

            highSpeed = HighSpeed;

            // setup the board information, and get the board semaphore
            boardNumber = BoardNumber;
            DMATimeouts = 0;

            // Set up constants for this board AL_108D51_28M
            AmountOfMemory = 100 * 1024 * 1024; // 104857600
            // Constants must exist before any acquisition call, because CalculateISvars,
            // ProgramAcqSection, ParseReturnData and GenerateData all read sizes and corrections
            // from it.
            CreateConstants(AmountOfMemory);

            SampleRate = 1000;


            TDCInited = true;

            EncCount = 0;

            // demo status string
            LogMessage(tsMainTrace.TraceInfo, Diagnostics, "Diagnostics");

        }

        /// <summary>
        /// Dispose(false) does no work in this class. The simulator thread is a background thread,
        /// so it does not keep the process alive.
        /// </summary>
        ~ALShell()
        {
            Dispose(false);
        }
		#endregion


        #region IDisposable Methods

        public void Dispose()
        {
                Dispose(true);

                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true it clears the loop flag and then aborts the simulator thread if one
        /// was started. With disposing false, as from the finalizer, nothing is done.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // shutdown background thread output
                this.triggerSimulating = false;
                if (this.TriggerSimulationThread != null)
                    this.TriggerSimulationThread.Abort();

            }
        }

 
        #endregion

        protected void CreateConstants(long MemoryAmount)
        {
            Constants = new Constants_ALShell(MemoryAmount);
        }

        #region Properties

        public virtual string BoardType
        {
            get
            {
                return "ALShell";
            }
        }

        /// <summary>
        /// Number of simulated triggers counted since the last StartCollection. The simulator
        /// thread writes it, and GenerateData compares it with ProcessedTriggers plus the triggers
        /// wanted.
        /// </summary>
        public uint TrigCnt { get { return _trigCnt; } }

        public int BaseRate
        {
            get {return SampleRate;}
        }

        /// <summary>
        /// Returns this object, so the processing capability counts below come from the same
        /// instance.
        /// </summary>
        public IProcessingCaps PC
        {
            get { return this; }
        }

        /// <summary>
        /// boardNumber is a long and is cast to int here, so values outside the Int32 range wrap.
        /// </summary>
        public Int32 SerialNumber
        {
            get { return (int)boardNumber; }
        }

        public double SamplingRate
        {
            get { return BaseRate; }
        }

        public Int32 FPGAVersion
        {
            get { return 0; }
        }

        /// <summary>
        /// These identity properties have no backing store: each reads as 0 and each write is
        /// discarded.
        /// </summary>
        public Int32 OEMNumber
        {
            get { return 0; }
            set { ; }
        }

        public int subSystemID
        {
            get { return 0; }
            set { ; }
        }

        public int subVendorID
        {
            get { return 0; }
            set { ; }
        }

        public int CustomerNumber
        {
            get { return 0; }
            set { ; }
        }


        #endregion

        #region Dumps
        /// <summary>
        /// These return fixed labels instead of register contents. Diagnostics appends the FPGA one
        /// to its report.
        /// </summary>
        public string DumpFPGARegs()
        {
            return "FPGARegs";
        }

        public string DumpPLXRegs()
        {
            return "PLXRegs";
        }

        public string DumpPciConfig()
        {
            return "PCIConfig";
        }

        public bool DiagnosticsFlag
        {
            get
            {
                return _diagnosticsFlag;
            }
        }
        
        /// <summary>
        /// Builds a multi-line text report from the board type, the identity values and the three
        /// diagnostic counters. The constructor logs it. FPGAVersion is printed as six hex digits,
        /// so 0 shows as 000000.
        /// </summary>
        public string Diagnostics
        {
            get
            {
                string msg;

                msg = this.BoardType + " Diagnostics\n";
                msg = msg + "------------------\n";

                Version v = new Version();
                string ver = v.FullName();
                // The split keeps at most four pieces, and only the second comma-separated field
                // is printed. A name without a comma makes strings[1] throw
                // IndexOutOfRangeException.
                string[] strings = ver.Split(new char[] { ',' }, 4);
                msg += string.Format("LORBERIO_Hardware{0}\n\n", strings[1]);


                // now output all the various IDs like S/N, Firmware revision
                msg = msg + "Serial Number : " + SerialNumber.ToString() + "\n";
                msg = msg + "Customer #    : " + CustomerNumber.ToString() + "\n";
                msg = msg + "FPGA Version  : " + FPGAVersion.ToString("X6") + "\n";
                msg = msg + "TDC Init      : " + TDCInited.ToString() + "\n";
                msg += "FB Revision   : " ;
                msg += "\n";
                msg += "-------Hardware Supported Features-------\n";
                msg += "-----------------------------------------\n";
                msg += "-----------------------------------------\n";
                msg += "-----------------------------------------\n";
                msg += string.Format("Trigger Timeouts : {0:d}\n", DMATimeouts);
                msg += string.Format("Trigger OverRuns : {0:d}\n", TriggerOverRuns);
                msg += string.Format("Marker DWords    : {0:d}\n", MarkerErrors);
                msg += "-----------------------------------------\n";

                msg += DumpFPGARegs();

                return msg;
            }
        }


        /// <summary>
        /// Reading this property sets DiagnosticsFlag to true as a side effect. subSystemID is
        /// printed as four hex digits, so 0 appears as 0x0000.
        /// </summary>
        public string DiagnosticsBurnIn
        {
            get
            {
                _diagnosticsFlag = true;
                string msg;

                msg = this.BoardType + " Burnin\n";
                msg += "------------------\n";

                msg += string.Format("subSystemID      : 0x{0:X4} \n", this.subSystemID);
                msg = msg + "TDC Init         : " + TDCInited.ToString() + "\n";
                msg += "FB Revision      : " ;
                msg += "\n";

                msg += "\n";

                return msg;


            }
        }

        #endregion
        #region Misc

        /// <summary>
        /// These are the fixed counts reported through IProcessingCaps. ParseReturnData reads
        /// exactly four follower dwords per record, which matches NumFollowers.
        /// </summary>
        public  Int32 NumFollowers
        {
            get { return 4; }
        }

        public Int32 NumPeakDetectors
        {
            get { return 4; }
        }

        public Int32 NumSPPeakDetectors
        {
            get { return 0; }
        }

        public Int32 NumGatesPerPeakDetector
        {
            get { return 30; }
        }

        /// <summary>
        /// Maps a millivolt level to a 12-bit count in which 0 mV gives 2031 and each 3.132 mV
        /// lowers the count by one. Results are clamped to 0..4095.
        /// </summary>
        public Int32 CalcBNCTriggerRange(Int32 mV)
        {
            Int32 rangeValue = 0;

            // The cast truncates toward zero. For 1000 mV, 1000 / 3.132 = 319.28, which becomes
            // 319 and gives 1712. For 7000 mV the result is -204, clamped to 0. For -7000 mV it is
            // 4266, clamped to 4095.
            rangeValue = 2031 - (Int32)((double)mV / 3.132);
            if (rangeValue < 0)
                rangeValue = 0;
            if (rangeValue > 4095)
                rangeValue = 4095;

            return rangeValue;

        }

        /// <summary>
        /// Calculates the internal value given the mv level requested.  These calculations are specific to the FPGA which will be loaded in the dSP.
        /// Sent as a value in [-128, 127] depending on full range of 256.
        /// 
        /// Method requires the channel input range to calculate int32 which represents mv settings +/- sent to FPGA
        /// </summary>
        /// <param name="Thres_mV">Millivolts gate threshold to set.  Method performs conversion to -128-127 scale</param>
        /// <param name="inRange_mV">Input voltage range the mv is based on.  32mV -> [-16mv, 16mv], 256mV -> [-128mv, 128mv]</param>
        /// <returns>Gate threshold scaled to [-128, 127]</returns>
        public Int32 CalcThresholdTriggerRange(Int32 Thres_mV, double inRange_mV)
        {
            // Scales the threshold by 256 over the full input range and truncates toward zero. For
            // 8 mV on a 32 mV range, 8 / 32 * 256 = 64. For 16 mV on a 32 mV range the result is
            // 128, clamped to 127. inRange_mV must not be 0.
            Int32 levelValue = (Int32)(((double)Thres_mV / inRange_mV) * (double)256);
            

            if (levelValue > 127)
                levelValue = 127;
            else if (levelValue < -128)
                levelValue = -128;

            return levelValue;
        }


        /// <summary>
        /// Rounds Value up to the next multiple of Gran: 10 with Gran 4 gives 12, and 12 stays 12.
        /// C# remainders keep the sign of Value, so a negative Value is returned unchanged. A Gran
        /// of 0 throws DivideByZeroException.
        /// </summary>
        private Int32 RoundInt(int Value, int Gran)
        {
            int ratio;

            // A ratio of 0 means Value is already a multiple, and the else branch returns it as it
            // is.
            ratio = Value % Gran;
            if (ratio > 0)
            {
                return (Value + Gran - ratio);
            }
            else
            {
                return Value;
            }
        }


		#endregion


		/// <summary>
		/// The getter always reports Undefined and the setter discards its value, so the assignment
		/// in ProgramAcqSection stores nothing.
		/// </summary>
		private eTriggerMode TriggerSource
		{
			get {return eTriggerMode.Undefined;}
			set {;}
		}


        #region Acquisition methods

		/// <summary>
		/// Turns the user's start and length in output samples into acquisition-rate start and
		/// length, decimated length and interpolated length, and writes them back into ap.
		/// ProgramAcqSection and GenerateData read these fields later. For example, take AcqStart
		/// 100, AcqLength 1000, a raw divisor of 2 (real 3, SRD 3), interpolation 1 and every
		/// Constants correction treated as 0. That gives temp 100, isAStart_AR 300, IStart 100,
		/// isALength 3000, isDLength 1000 and ILength 1000.
		/// </summary>
		protected virtual void CalculateISvars(AcqParams_ALShell ap)
		{
			/*
			Internal Vars:

			Decimation Factor:			isGranularity_DR = isPriDeci * isSRD		(Set By CalculateIS_Vars)
			Interpolation Factor:		isInterpFactor_SR = interpolation_factor	(Set By CalculateIS_Vars)

			AcqStart:					isAStart_AR									(Set By CalculateIS_Vars)
			AcqLength:					isALength									(Set By CalculateIS_Vars)

			WaveformStart:				isDStart_DR									(Set By CalculateIS_Vars)
			WaveformLength:				isDLength									(Set By CalculateIS_Vars)

			InterpolatedWFStart:		isIStart_SR * interpolation_factor
			InterpolatedWFLength:		isILength_SR								(Set By CalculateIS_Vars)

			*/

			// input params

			Int32 AcqStart = ap.AcqStart;
			Int32 AcqLength = ap.AcqLength;
			Int32 WaveformStart = ap.WaveformStart;
			Int32 WaveformLength = ap.WaveformLength;
			eTriggerMode TrigMode = ap.TriggerMode;
			// The parameter holds divisor minus one, so a stored 0 means no division.
			// ParseReturnData and GenerateData add the same 1 when they compute rates.
			Int32 SampleRateDivisor = ap.SampleRateDivisor + 1;
			Int32 InterpolationFactor = ap.InterpolationFactor;
			// Interleaved acquisition passes 0 channels to the start correction instead of the
			// real channel count.
			Int32 numChannels = (ap.Interleave ? 0 : ap.numChannels);

			// setup some local variables to calc params for FPGA
			Int32 priDeci;
			Int32 SRD;
			Int32 temp;
			Int32 temp2;

			// calculate the primary decimation and secondary decimation

			SRD = SampleRateDivisor;
			priDeci = 0;

			if (ap.DecimationMode == AcqParams_ALShell.eDecimationMode.Mixed)
			{
				// In Mixed mode, up to two factors of two move from the divisor into primary
				// decimation. A real divisor of 12 gives priDeci 2 and SRD 3. A real divisor of 5
				// stays at priDeci 0 and SRD 5. Other modes leave the whole divisor in SRD.
				while ((SRD > 1) && (((SRD % 2) == 0) && (priDeci < 2)))
				{
					priDeci = priDeci + 1;
					SRD = SRD / 2;
				}
			}

			ap.isPriDeci = priDeci;		// 0,1,2 - 2 inclusive for speed
			ap.isSRD = SRD;				// 1,3,5,7,9 - odd

			// now calculate start sample, start offset, IAStart, IALength and DLength
			SampleRateDivisor = SRD;
			// Evaluated left to right in integers: the offset correction is multiplied by the
			// interpolation factor and then divided by the divisor. The primary decimation
			// correction is added after that, unscaled.
			temp = AcqStart +	Constants.AcqOffsetCorrection_AR (TrigMode, numChannels, highSpeed) * InterpolationFactor / SampleRateDivisor
								+
								Constants.PrimaryDecimationCorrection_AR(priDeci);

			// C# integer division truncates toward zero, so for negative values the numerator is
			// lowered first to round down. With temp -5 and factor 4, (-5 - 4 + 1) / 4 = -2
			// instead of -1.
			if (temp < 0) 
				temp2 = (temp - InterpolationFactor + 1) / InterpolationFactor * SampleRateDivisor;
			else  
				temp2 = temp / InterpolationFactor * SampleRateDivisor;

			// Added extra downloaded data to forward sample rates.
			temp2 = temp2 - Constants.IntOffset_AR (InterpolationFactor);					// convert FPGA Start to SW coordinates

			// Start of Interpolation Routines Replacing om_utils - samplePointsToHWSimpleSW 
			// UserValues to HW Values
			// Start Sample Input		is the start Sample Value you would naturally expect ie assume start sample = 0 contains the trigger
			// Start Sample Output		must be start sample input rounded down to the closest decimation factor samples.  This is because of the way the
			//							decimation works, it can only start on dec factor intervals.  If we start the interpolation here and take AL all of 
			//							the taps required are in the buffer.  (Account for events before 0 when doing this operation.)

			int isAStart_AR = temp2;										// returned
			// Adds back the offset that was just removed, then converts to interpolated units.
			// With factor 4, divisor 1, temp 101 and a zero offset: temp2 is 25, DUStart is 25,
			// IStart is 100, and one extra start sample remains.
			int DUStart					= temp2 + Constants.IntOffset_AR(InterpolationFactor);					// convert back to user input units
			int IStart					= (DUStart * InterpolationFactor) / SampleRateDivisor;
			int isExtraStartSamples_SR	= temp - IStart;							// returned

			// Now get AL and round to Dec/primary decimation factor and calculate SW rounding value
			int isALength				= ((AcqLength + isExtraStartSamples_SR + (int)Constants.ILengthCorrection_SR(InterpolationFactor) + (InterpolationFactor - 1)) / InterpolationFactor) * SampleRateDivisor; // returned
			// isALength rounds AcqLength plus the extra start samples plus the length correction
			// up to whole input samples, then scales by the divisor. isDLength is isALength
			// divided by the divisor, rounded up, so 2999 with divisor 3 gives 1000. ILength
			// multiplies that back by the interpolation factor less the length correction.
			int isDLength				= ((isALength - 1) / SampleRateDivisor) + 1;					// returned

			// Get the Interpolated SW Values
			int ILength					= isDLength * InterpolationFactor - Constants.ILengthCorrection_SR(InterpolationFactor) ;  // returned
			// End of the Interpolator routines

			// do all assignments
			ap.isExtraStartSamples_SR = isExtraStartSamples_SR;
			ap.isAStart_AR = isAStart_AR;
			ap.isDStart_DR = isAStart_AR;
			ap.isIStart_SR = IStart;
			ap.isALength = isALength;
			ap.isDLength = isDLength;
			ap.isILength = ILength;
		}

		/// <summary>
		/// Converts the acquisition window into block units relative to the pre/post-trigger
		/// boundary, works out a minimum multi-trigger holdoff, and sets the per-trigger waveform
		/// byte counts that CalcDMASize, GenerateData and ParseReturnData depend on.
		/// </summary>
		protected virtual void ProgramAcqSection(AcqParams_ALShell ap)
		{
			// input variables
			int WaveformStart			= ap.WaveformStart ;
			int WaveformLength			= ap.WaveformLength ;
			int FullWaveFormDownloads	= ap.FullWaveFormDownloads;
			eTriggerMode TriggerMode				= ap.TriggerMode ;
			int InterpolationFactor		= ap.InterpolationFactor ;
			int MultiTriggerCount		= ap.MultiTriggerCount ;
			int MultiTriggerHoldoff		= ap.MultiTriggerHoldoff ;
			int isSRD					= ap.isSRD ;		// 1,3,5,7,9 - odd
			int isAStart_AR				= ap.isAStart_AR ;
			int isIStart_SR				= ap.isIStart_SR ;
			int isALength				= ap.isALength ;
			int isILength				= ap.isILength ;
			int isExtraStartSamples_SR	= ap.isExtraStartSamples_SR ;

			// -------------------------------------------
			// These ain't right for ZalteRo
			int BlockSize				= Constants.BlockSize;  // 1K for AL_80C48, 512 for AL_108D51
			// Single-channel data packs twice as many samples per block, so the block size
			// doubles.
			if (ap.numChannels == 1)
				BlockSize = BlockSize * 2;
			// -------------------------------------------



            UInt16 isAOffset_AD;
            UInt32 isAStart_AD;
            UInt32 isALen_AD;
            int start;
			// Starts at or after the boundary are counted forward from it. Earlier starts are
			// counted backward from the sample just before it.
			if (isAStart_AR >= Constants.PrePostBoundary_AR)
			{
				start = (isAStart_AR - Constants.PrePostBoundary_AR);		// post trigger
				isAOffset_AD = (UInt16)(start % BlockSize);
				isAStart_AD = (UInt32)(start / BlockSize);
				// Adding 2 * BlockSize - 1 before dividing gives the rounded-up block count plus
				// one. Take offset 276, isALength 1000, SRD 1 and BlockSize 512: (1000 + 276 +
				// 1023 + 16) / 512 = 4 blocks.
				isALen_AD = (UInt32)((isALength + isAOffset_AD + (BlockSize * 2 - 1) + 16 * isSRD) / BlockSize);
			}
			else
			{
				// Pre-trigger windows get 256 extra samples of margin. The length must stay at
				// least two blocks past the start block and never below four blocks.
				start = (Constants.PrePostBoundary_AR - 1 - isAStart_AR);	// pre trigger
				isAOffset_AD = (UInt16)(start % BlockSize);
				isAStart_AD = (UInt32)(start / BlockSize);
				isALen_AD = (UInt32)((isALength + isAOffset_AD + (BlockSize * 2 - 1) + 16 * isSRD + 256) / BlockSize);
				if (isALen_AD <= isAStart_AD + 1) isALen_AD = isAStart_AD + 2;
				if (isALen_AD < 4) isALen_AD = 4;
			}

			// Added extra downloaded data to forward sample rates.
			int FPGABusCycleTime;
			// Cycle time per block is used only to scale the minimum multi-trigger holdoff below.
			if (highSpeed)
				FPGABusCycleTime = 128;	// Gen rate?
			else
				FPGABusCycleTime = 151;


			// The holdoff is raised to cover the start blocks, the length blocks and three more.
			// Single-channel data counts the length twice. For example, at 151 with two channels,
			// start 2 and length 4, the minimum is 151 * 9 = 1359.
			if (MultiTriggerHoldoff > 0)
			{
				if (MultiTriggerCount == 0) MultiTriggerCount = 1;
				int MinMTHoldOff = 0;
				if (ap.numChannels == 2)
				{
					MinMTHoldOff = (int)(FPGABusCycleTime * (isAStart_AD + isALen_AD + 3));
				}
				else
				{
					MinMTHoldOff = (int)(FPGABusCycleTime * (isAStart_AD + isALen_AD * 2 + 3));
				}
				if (MultiTriggerHoldoff < MinMTHoldOff) MultiTriggerHoldoff = MinMTHoldOff;
			}
			else
				MultiTriggerCount = 1;

			TriggerSource = ap.TriggerMode ;

			// Now Check on the WaveFormLengths.
			int SizeMultiple = (ap.numChannels == 1) ? 4 : 2;
			// Lengths are rounded up to a multiple of 4 (one channel) or 2 (two channels),
			// multiplied by the channel count, and never go below 4. A WaveformLength of 1001
			// gives 1004 for one channel and 2004 for two.
			ap.isDMAWaveformLength = RoundInt(WaveformLength, SizeMultiple) * ap.numChannels;
			if (ap.isDMAWaveformLength < 4)
				ap.isDMAWaveformLength = 4;
			// Full downloads use the whole interpolated length from CalculateISvars instead of the
			// user's waveform window.
			ap.isDMAFullWaveformLength = RoundInt(isILength, SizeMultiple) * ap.numChannels;
			if (ap.isDMAFullWaveformLength < 4)
				ap.isDMAFullWaveformLength = 4;

		}

		/// <summary>
		/// Sets the size of the block that follows each waveform. That block always holds a 4-byte
		/// status word, which is the marker dword checked by ParseReturnData.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_ALShell ap)
		{
			// input variables

			ProcessingSetup ps = ap.Processing ;

			// outputs :
			ap.isDMAResultSize = 4;			// Just the status block

			if (ap.Processing.Enable)
			{
				// Adds 16 bytes for four follower dwords, 20 bytes for each gate (five dwords) and
				// 12 bytes for the extended words. With three gates the block is 4 + 16 + 60 + 12
				// = 92 bytes.
				ap.isDMAResultSize += 16 + ((ap.Processing.NumberOfTotalGates) * (4 * 5));
				ap.isExtendedFormat = true;
				ap.isDMAResultSize += 12;	//3DWords for Encoder, percent high, low time.
			}

		}

		/// <summary>
		/// Reads both channels' settings into locals only, so ChanParams is indexed at 1 even in
		/// one-channel setups.
		/// </summary>
		protected virtual void ProgramChannelParams(AcqParams_ALShell ap)
		{
			// Input variables
			Int32 CH1InputRange	= ap.ChanParams[0].InputRange;
			Int32 CH2InputRange	= ap.ChanParams[1].InputRange;
			Int32 CH1Offset		= ap.ChanParams[0].InputOffset;
			Int32 CH2Offset		= ap.ChanParams[1].InputOffset;
			Int32 CH1PreAmp		= ap.ChanParams[0].ADOffset;
			Int32 CH2PreAmp		= ap.ChanParams[1].ADOffset;

			Int32 numChannels = ap.numChannels;

			// Output Variables :
			// none
		}

		protected virtual void ProgramEncoderParams (AcqParams_ALShell ap)
		{
		}


		/// <summary>
		/// The order matters: CalculateISvars produces the start and length fields that
		/// ProgramAcqSection reads, and together with ProgramProcessingSection they set the byte
		/// counts CalcDMASize needs. Channel and encoder settings run only when SetAllAcqParameters
		/// is set.
		/// </summary>
		protected virtual void ProgramAcqParams(AcqParams_ALShell ap)
		{
			// only programmed one way for Interleave
			if(ap.Interleave && ap.numChannels == 2)
				throw new exHardware ("<ProgramAcqParams> Interleave must have numChannels of 1." );


			CalculateISvars (ap);
			ProgramAcqSection (ap);

			ProgramProcessingSection(ap);

			if (ap.SetAllAcqParameters)
			{
				ProgramChannelParams(ap);
				ProgramEncoderParams(ap);
			}
		}


        /// <summary>
        /// Validate that the AP is valid correctable. Raise exception on failure.
        /// </summary>
        /// <param name="ap"></param>
        /// <returns>Returns a cloned AP better suited for the AL</returns>
        protected virtual AcqParams_ALShell validate(AcqParams_ALShell ap)
        {
            // Every derived field is written into the returned object, so callers must pass
            // StartCollection's return value, not their own parameters, to CollectFreeRunData.
            AcqParams_ALShell _ap = (AcqParams_ALShell)ap.Clone();

            // A value of 0 disables full downloads. Any value above 254 is rejected before
            // anything is programmed.
            if (_ap.FullWaveFormDownloads > 254)
                throw new exInvalidAcqParam("<ALShell.validate> FullWaveFormDownloads must be less than 255");


            return _ap;
        }

        /// <summary>
        /// Total transfer bytes for numTriggers records, using the same full-download rule as
        /// GenerateData and ParseReturnData. For example, take a waveform of 2004 bytes, a result
        /// block of 92, a full length of 4000, FullWaveFormDownloads 10, ProcessedTriggers 0 and 25
        /// triggers. Triggers 10 and 20 are full, so the total is 2096 * 25 + 2 * 1996 = 56392.
        /// </summary>
        protected virtual int CalcDMASize(AcqParams_ALShell ap, int numTriggers)
        {

            int trialDMABytes = ap.isDMAWaveformLength + ap.isDMAResultSize;
            int DMABytes = trialDMABytes * numTriggers;

            // add some space for the 3 differences plus aligns to each full Download.
            if (ap.FullWaveFormDownloads > 0)
            {
                // first figure out how many full Downloads occur in the numTriggers.
                // Now modulo this number by the FullWaveFormDownloads
                int tempProcessedTriggers = ap.ProcessedTriggers;
                int numFWF=0;

                for (int i = 0; i < numTriggers ; i++)
                {
                    tempProcessedTriggers++;
                    // Trigger numbers are counted from 1 after ProcessedTriggers, matching the
                    // increment that CollectFreeRunData makes before each parse.
                    if (tempProcessedTriggers % ap.FullWaveFormDownloads == 0)
                        numFWF++;
                }

                // A full record replaces the normal waveform area, so only the difference in
                // length is added.
                int FWFExtraBytes = ap.isDMAFullWaveformLength - ap.isDMAWaveformLength;

                DMABytes = DMABytes + (numFWF*FWFExtraBytes);
            }
            return DMABytes;
        }

        public unsafe void DoDMATransfer(void* ptr , int size)
        {
        }


        /// <summary>
        /// Copies one record's raw signed 8-bit samples into the Result waveforms and records where
        /// each waveform sits relative to the trigger. The target arrays must hold Len bytes, and
        /// ParseReturnData builds them with that same length.
        /// </summary>
        protected virtual void ParseWaveformData(byte[] data, Int32 Offset, Int32 Len, int GranOff,
            Result r, AcqParams_ALShell ap , bool FullDownload)
        {
            UInt32 TriggerDelay = 0;

                if (ap.numChannels == 1)
                {
                    // shortened for readability
                    byte[] c0 = r.Waveforms[0].Data;
                    
                    r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
                    r.Waveforms[0].WFType = Waveform.eWFType.RF;
   
                    // One channel is a straight copy starting at Offset + GranOff.
                    for (int n = 0; n < Len; n++)
                        c0[n] =	data[n + Offset + GranOff];
                }
                else
                {
                    // shortened for readability
                    byte [] c0 = r.Waveforms[0].Data;
                    byte [] c1 = r.Waveforms[1].Data;
                    
                    r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
                    r.Waveforms[0].WFType = Waveform.eWFType.RF;
                    r.Waveforms[1].DataType = Waveform.eDataType.Signed8Bit;
                    r.Waveforms[1].WFType = Waveform.eWFType.RF;

                    // Two-channel data is interleaved by byte: even positions go to channel 0 and
                    // odd positions to channel 1.
                    for (int n = 0; n < Len; n++)
                    {
                        c0[n] = data[n * 2 + Offset + GranOff];
                        c1[n] = data[n * 2 + Offset + GranOff + 1];
                    }
                }

            // TriggerDelay is 0 here. A full record therefore starts at AcqStart, and
            // FWDExtraSamplesAtStart gives the position of the normal window inside it. A normal
            // record starts at AcqStart + WaveformStart.
            if (FullDownload == true)
		    {
			    for (int i = 0; i < r.Waveforms.Length; i++)
			    {
                    r.Waveforms[i].FullWaveform = true;
				    r.Waveforms[i].WaveformDataStartFromTrigger = (Int32)(ap.AcqStart - (Int32)TriggerDelay);
                    r.Waveforms[i].FWDExtraSamplesAtStart = ap.WaveformStart;
			    }
		    }
		    else
		    {
			    for (int i = 0; i < r.Waveforms.Length; i++)
			    {
                    r.Waveforms[i].FullWaveform = false;
				    r.Waveforms[i].WaveformDataStartFromTrigger = (Int32)(ap.AcqStart - (Int32)TriggerDelay + ap.WaveformStart);
                    r.Waveforms[i].FWDExtraSamplesAtStart = 0;
			    }
		    }

        }

        /// <summary>
        /// get a new results class instance for populating into.
        /// </summary>
        /// <param name="ap">parameters being used for collection</param>
        /// <param name="WaveformLength">The size of one of the waveforms.  This can be different when a FWF is downloaded</param>
        /// <param name="NumGates">Number of gates to pull off</param>
        /// <returns></returns>
        protected virtual Result BuildNewResult(AcqParams_ALShell ap, int WaveformLength, int NumGates)
        {
            // Any channel count other than 1 gets a two-channel Result.
            if (ap.numChannels == 1)
                return new Result(ap, WaveformLength, 4, NumGates, 1);
            else
                return new Result(ap, WaveformLength, 4, NumGates, 2);
        }

        /// <summary>
        /// Decodes one trigger record starting at Offset: waveform bytes, the marker dword,
        /// optional extended words, four followers and five dwords per enabled gate. It returns the
        /// record's byte length through SizeOfResult so the caller can step to the next record.
        /// Result is reused when its waveform length still fits.
        /// </summary>
        protected virtual void ParseReturnData (byte[] data, Int32 Offset, 
		    AcqParams_ALShell ap, Int32 Overruns, out Int32 SizeOfResult, 
		    ref Result Result)
        {
            Int32 WaveformLength = 0;
            Int32 DMAWaveformLength = 0;
            Int32 HWExtraStartSamples = 0;
            HWExtraStartSamples = ap.isExtraStartSamples_SR;
            // ProcessedTriggers has already been incremented for this record, so every
            // FullWaveFormDownloads-th trigger number, counting from 1, is decoded as a full
            // download.
            bool FullDownload = false;

            // Do for two channel
            if (ap.FullWaveFormDownloads > 0  &&  (ap.ProcessedTriggers  % ap.FullWaveFormDownloads) == 0)
            {
                WaveformLength = ap.AcqLength;
                DMAWaveformLength = ap.isDMAFullWaveformLength;
                FullDownload = true;
            }
            else
            {
                WaveformLength = ap.WaveformLength;
                DMAWaveformLength = ap.isDMAWaveformLength;
                FullDownload = false;
            }

            // The marker dword sits right after the waveform bytes.
            int index01 = (DMAWaveformLength * Constants.NumBytesPerSample) + Offset;
            // Assembled little-endian: byte 0 is least significant.
            Int32 MarkerBlock = (Int32)((uint)(data[index01 + 3] << 24) + (uint)(data[index01 + 2] << 16) + (uint)(data[index01 + 1] << 8) + (uint)(data[index01 + 0])) ;
			
            // Bytes 1 and 2 must hold 'M' and 'D', as GenerateData writes them. The outer two
            // bytes are not checked and end up in Status.
            if ((MarkerBlock & 0x00ffff00) != 0x00444D00)
            {
                // Abort this at this time.
                this.MarkerErrors++;

                Int32 status = (data[(index01 + 4) + 3] << 24) + (data[(index01 + 4) + 2] << 16) + (data[(index01 + 4) + 1] << 8) + (data[(index01 + 4) + 0]);

                // The message shows the marker, the four bytes before it in buffer order, and the
                // following dword printed as a little-endian value. The method then logs as the
                // switches allow and throws, so no Result is filled for this record.
                string msg = MarkerBlock.ToString("X8")
                    + " <-> "
                    + data[index01 - 4].ToString("X2")
                    + data[index01 - 3].ToString("X2")
                    + data[index01 - 2].ToString("X2")
                    + data[index01 - 1].ToString("X2")
                    + " - "
                    + data[(index01 + 7)].ToString("X2")
                    + data[(index01 + 6)].ToString("X2")
                    + data[(index01 + 5)].ToString("X2")
                    + data[(index01 + 4)].ToString("X2");

                if (tsMainTrace.TraceError)
                {
                    this.LogMessage(true, msg, "Invalid Marker DWord");
                    this.LogAcqParams(ap);
                }
                if (tsDataTrace.TraceInfo)
                {
                    LogMessage(true, Offset.ToString(), "Offset=");
                    LogMessage(true, index01.ToString(), "MDOffset=");
                    this.LogDataBlock(data, 0, data.Length);
                }
                else if (tsDataTrace.TraceError)
                {
                    LogMessage(true, Offset.ToString(), "Offset=");
                    LogMessage(true, index01.ToString(), "MDOffset=");
                    this.LogDataBlock(data, Offset, index01 - Offset + 4);
                }

                throw new exInvalidMarkerDWord(msg);
			}

            // A slot's Result is built on the first parse into it, and again when this trigger's
            // waveform length differs from it (full downloads are longer), sized from that length
            // and NumGatesCache. Otherwise later calls refill the same object.
            if (Result == null || Result.Waveforms[0].Data.Length != WaveformLength)
			{
                Result = BuildNewResult(ap, WaveformLength, NumGatesCache);
			}

            // Gate slots are filled from 0 for every record, so a reused Result is overwritten
            // gate by gate.
            WhichGateCache = 0;

			// The sample rate doubles when interleaved and is scaled by interpolation over the
			// real divisor. With 1000, no interleave, interpolation 4 and a stored divisor 1, it
			// is 1000 * 4 / 2 = 2000.
			Result tempResult = Result;

			// evaluate the 5 channels gates and followers 

            tempResult.SampleRate = (BaseRate * (ap.Interleave ? 2 : 1)) * ((decimal)ap.InterpolationFactor / ((decimal)ap.SampleRateDivisor + 1));
		    // GranOff is 0, so waveform bytes start right at the record offset.
		    ParseWaveformData(data, Offset, WaveformLength, 0, tempResult, ap, FullDownload);

		    tempResult.Status = MarkerBlock;
            tempResult.NumberOfTriggerOverruns = Overruns;

		    // CurResPtr is relative to Offset and now points past the waveform and the marker
		    // dword.
		    int CurResPtr = DMAWaveformLength + 4;

            if (ap.Processing.Enable)
            {
                Int32 Encoder;
                Int32 HighTime;
                Int32 LowTime;

                // The extended flag is only set by ProgramProcessingSection when processing is on.
                // Its three little-endian signed dwords are encoder, high time and low time.
                if (ap.isExtendedFormat)
                {
                    Encoder = (data[(CurResPtr + 3) + Offset] << 24) + (data[(CurResPtr + 2) + Offset] << 16)
                        + (data[(CurResPtr + 1) + Offset] << 8) + (data[CurResPtr + Offset]);
                    CurResPtr += 4;
                    HighTime = (data[(CurResPtr + 3) + Offset] << 24) + (data[(CurResPtr + 2) + Offset] << 16)
                        + (data[(CurResPtr + 1) + Offset] << 8) + (data[CurResPtr + Offset]);
                    CurResPtr += 4;
                    LowTime = (data[(CurResPtr + 3) + Offset] << 24) + (data[(CurResPtr + 2) + Offset] << 16)
                        + (data[(CurResPtr + 1) + Offset] << 8) + (data[CurResPtr + Offset]);
                    CurResPtr += 4;

                    tempResult.EncoderValue = Encoder;
                    tempResult.HighTime = HighTime;
                    tempResult.LowTime = LowTime;
                }
                else
                {
                    // Int32.MinValue marks these three values as absent.
                    tempResult.EncoderValue = Int32.MinValue;
                    tempResult.HighTime = Int32.MinValue;
                    tempResult.LowTime = Int32.MinValue;
                }

                ProcessingSetup Scfg = ap.Processing;

                // Each follower is a little-endian unsigned dword at a 4-byte step, in order 0 to
                // 3.
                tempResult.Followers[0].SetData((((uint)data[(CurResPtr + 3) + Offset]) << 24) + (((uint)data[(CurResPtr + 2) + Offset]) << 16) +
                    (((uint)data[(CurResPtr + 1) + Offset]) << 8) + ((uint)data[(CurResPtr) + Offset]));
                tempResult.Followers[1].SetData((((uint)data[(CurResPtr + 7) + Offset]) << 24) + (((uint)data[(CurResPtr + 6) + Offset]) << 16) +
                    (((uint)data[(CurResPtr + 5) + Offset]) << 8) + ((uint)data[(CurResPtr + 4) + Offset]));
                tempResult.Followers[2].SetData((((uint)data[(CurResPtr + 11) + Offset]) << 24) + (((uint)data[(CurResPtr + 10) + Offset]) << 16) +
                    (((uint)data[(CurResPtr + 9) + Offset]) << 8) + ((uint)data[(CurResPtr + 8) + Offset]));
                tempResult.Followers[3].SetData((((uint)data[(CurResPtr + 15) + Offset]) << 24) + (((uint)data[(CurResPtr + 14) + Offset]) << 16) +
                    (((uint)data[(CurResPtr + 13) + Offset]) << 8) + ((uint)data[(CurResPtr + 12) + Offset]));

                // Only positive TOF values are shifted by GranularityOffset, so 0 and negative
                // values keep their meaning. The shift happens before gate starts read the
                // followers below.
                if (tempResult.Followers[0].TOF > 0)
                    tempResult.Followers[0].TOF -= ap.GranularityOffset;
                if (tempResult.Followers[1].TOF > 0)
                    tempResult.Followers[1].TOF -= ap.GranularityOffset;
                if (tempResult.Followers[2].TOF > 0)
                    tempResult.Followers[2].TOF -= ap.GranularityOffset;
                if (tempResult.Followers[3].TOF > 0)
                    tempResult.Followers[3].TOF -= ap.GranularityOffset;

                // Copies names by Result.Followers index, so the configuration must have at least
                // as many followers.
                for (int i = 0; i < tempResult.Followers.Length; i++)
                    tempResult.Followers[i].Name = Scfg.Followers[i].GateName;

                CurResPtr += 16;

                // prevGate carries the previous gate's position so later gates in a peak detector
                // can chain from it.
                HWGateResult prevGate = null;
                int prevFSFOffset = 0;
                for (int peaknum = 0; (peaknum < Scfg.PeakDetectors.Length); peaknum++)
                {
                    for (int gatenum = 0; (gatenum < Scfg.PeakDetectors[peaknum].NumberOfEnabledGates); gatenum++)
                    {
                        // Reads the gate's five little-endian dwords at 4-byte steps.
                        for (int offset = 0; (offset < 5); offset++)
                            GateDataCache[offset] = (((uint)data[(CurResPtr + offset * 4 + 3) + Offset]) << 24) +
                                (((uint)data[(CurResPtr + offset * 4 + 2) + Offset]) << 16) +
                                (((uint)data[(CurResPtr + offset * 4 + 1) + Offset]) << 8) +
                                (((uint)data[(CurResPtr + offset * 4) + Offset]));
                        // Reuses the HWGateResult already in the slot and creates one only when
                        // the slot is empty.
                        HWGateResult curGate = tempResult.Gates[WhichGateCache];
                        if (curGate == null)
                            curGate = new HWGateResult(GateDataCache);
                        else
                            curGate.SetData(GateDataCache);

                        curGate.Enabled = true;
                        curGate.Name = Scfg.PeakDetectors[peaknum].Gates[gatenum].GateName;
                        curGate.ParentName = Scfg.PeakDetectors[peaknum].Gates[gatenum].ParentGateName;
                        curGate.Channel = Scfg.PeakDetectors[peaknum].Gates[gatenum].Channel;

                        int curFSFOffset = 0;

                        // The first gate of a peak detector is placed from its reference follower
                        // minus NegativeOffsetDelay. For example, gate offset 50, FSF1 found at
                        // TOF 300 and delay 20 give a Start of 330. Without a follower reference
                        // the Start is just the gate offset.
                        if (gatenum == 0)
                        {
                            switch (Scfg.PeakDetectors[peaknum].Reference)
                            {
                                // A follower that was not found falls back to its configured
                                // offset.
                                case eReference.FSF1:
                                    prevFSFOffset = Scfg.NegativeOffsetDelay;
                                    if (tempResult.Followers[0].Found)
                                        curFSFOffset = tempResult.Followers[0].TOF;
                                    else
                                        curFSFOffset = Scfg.Followers[0].Offset;
                                    break;
                                // When the second follower is not found and is set to follow a
                                // peak detect, its position is the first follower's position plus
                                // its own offset. FSF4 does the same with the third follower.
                                case eReference.FSF2:
                                    prevFSFOffset = Scfg.NegativeOffsetDelay;
                                    if (tempResult.Followers[1].Found)
                                        curFSFOffset = tempResult.Followers[1].TOF;
                                    else if (Scfg.Followers[1].Reference == (int)eFollowerReference.PeakDetect) // user FSF2
                                    {
                                        if (tempResult.Followers[0].Found)
                                            curFSFOffset = tempResult.Followers[0].TOF + Scfg.Followers[1].Offset;
                                        else
                                            curFSFOffset = Scfg.Followers[0].Offset + Scfg.Followers[1].Offset;
                                    }
                                    else
                                        curFSFOffset = Scfg.Followers[1].Offset;
                                    break;
                                case eReference.FSF3:
                                    prevFSFOffset = Scfg.NegativeOffsetDelay;
                                    if (tempResult.Followers[2].Found)
                                        curFSFOffset = tempResult.Followers[2].TOF;
                                    else
                                        curFSFOffset = Scfg.Followers[2].Offset;
                                    break;
                                case eReference.FSF4:
                                    prevFSFOffset = Scfg.NegativeOffsetDelay;
                                    if (tempResult.Followers[3].Found)
                                        curFSFOffset = tempResult.Followers[3].TOF;
                                    else if (Scfg.Followers[3].Reference == (int)eFollowerReference.PeakDetect) // user FSF4
                                    {
                                        if (tempResult.Followers[2].Found)
                                            curFSFOffset = tempResult.Followers[2].TOF + Scfg.Followers[3].Offset;
                                        else
                                            curFSFOffset = Scfg.Followers[2].Offset + Scfg.Followers[3].Offset;
                                    }
                                    else
                                        curFSFOffset = Scfg.Followers[3].Offset;
                                    break;
                                default:
                                    prevFSFOffset = 0;
                                    curFSFOffset = 0;
                                    break;
                            }
                            curGate.Start = Scfg.PeakDetectors[peaknum].Gates[gatenum].Offset
                                    + curFSFOffset - prevFSFOffset;
                        }
                        else
                        {
                            // Later gates start after the previous gate's end. A previous Start of
                            // 330 with Length 100 and an own offset of 10 gives 440.
                            curFSFOffset = prevGate.Start + prevGate.Length;

                            curGate.Start = Scfg.PeakDetectors[peaknum].Gates[gatenum].Offset
                                    + curFSFOffset;
                        }

                        curGate.Length = Scfg.PeakDetectors[peaknum].Gates[gatenum].Length;
                        curGate.Threshold = Scfg.PeakDetectors[peaknum].Gates[gatenum].Threshold;

                        // Gate times get the same positive-only GranularityOffset shift as the
                        // followers.
                        if (curGate.TOFPP > 0)
                            curGate.TOFPP -= ap.GranularityOffset;
                        if (curGate.TOFNP > 0)
                            curGate.TOFNP -= ap.GranularityOffset;
                        if (curGate.TOFFE > 0)
                            curGate.TOFFE -= ap.GranularityOffset;
                        if (curGate.TOFRE > 0)
                            curGate.TOFRE -= ap.GranularityOffset;

                        tempResult.Gates[WhichGateCache] = curGate;

                        prevGate = curGate;
                        // 20 bytes per gate, matching the five dwords read and the size counted in
                        // ProgramProcessingSection.
                        CurResPtr += 20;
                        WhichGateCache++;
                    }
                }
            }

            // For a 2004-byte waveform with extended words and three gates this is 2004 + 4 + 12 +
            // 16 + 60 = 2096, the same per-trigger size used in CalcDMASize.
            SizeOfResult = CurResPtr;

        }


        /// <summary>
        /// Validates and programs a clone of ap and resets trigger counting. The simulator thread
        /// is started on the first call only. Callers must keep the returned object for
        /// CollectFreeRunData.
        /// </summary>
        public virtual AcqParams_ALShell StartCollection(AcqParams_ALShell ap)
        {
            LogMessage(tsMainTrace.TraceInfo, "", "Start Collection");

            AcqParams_ALShell ValidAcqParams = validate(ap);

            // Clearing the cache makes the next CollectFreeRunData build new Results sized with
            // the new gate count.
            ResultCache = null;

            this.NumGatesCache = ValidAcqParams.Processing.NumberOfTotalGates;

            ProgramAcqParams(ValidAcqParams);

            if (tsMainTrace.TraceVerbose)
                LogAcqParams(ValidAcqParams);

            // Both counts restart at 0 together, because GenerateData waits for _trigCnt to reach
            // ProcessedTriggers plus the triggers wanted.
            ValidAcqParams.ProcessedTriggers = 0;
            _trigCnt = 0;

            // Later calls reuse the running thread, whose loop keeps polling for requests.
            if (TriggerSimulationThread == null)
            {
                triggerSimulating = true;

                TriggerSimulationThread = new Thread(new ThreadStart(TriggerSimulator));
                TriggerSimulationThread.IsBackground = true;
                TriggerSimulationThread.Name = "Trigger Simulator";
                TriggerSimulationThread.Priority = ThreadPriority.Normal;
                TriggerSimulationThread.Start();
            }

            // 50 ticks is less than a millisecond, so Thread.Sleep rounds it down to 0 and only
            // yields the time slice.
            TimeSpan delay = new TimeSpan(50); // 50 ticks
            Thread.Sleep(delay);

            eTriggerMode triggerMode = ap.TriggerMode;

            return ValidAcqParams;
        }

        /// <summary>
        /// Returns numTriggers parsed Results from one simulated transfer. The array and its
        /// Results are the cached ones, so a later call with the same count overwrites what an
        /// earlier call returned. ValidAP.ProcessedTriggers advances by numTriggers.
        /// </summary>
        public Result[] CollectFreeRunData(AcqParams_ALShell ValidAP, int numTriggers)
        {
            if (tsMainTrace.TraceVerbose)
            {
                int present = 0;
                int processed = ValidAP.ProcessedTriggers;
                int onBoard = present - processed;
                this.LogMessage(tsMainTrace.TraceVerbose, string.Format("numTriggers={0}", numTriggers), "Collect Free Run Data");
                this.LogMessage(true, string.Format("TrigCnt={0}, numProcessedTriggers={1}, OnBoard={2}", present, processed, onBoard), "Trigger Counts" );
            }

            int SizeofDMA = CalcDMASize(ValidAP, numTriggers);
            this.LogMessage(tsMainTrace.TraceVerbose, string.Format("SizeofDMA={0}", SizeofDMA), "DMA Size");

            // The buffer only grows, so a smaller transfer reuses the larger buffer and its
            // leftover bytes.
            if (cacheDMABuffer.Length < SizeofDMA)
            {
                cacheDMABuffer = new byte[(int)(SizeofDMA)];
            }
            byte[] data = cacheDMABuffer; //memOfAcq
            string regDump = "Shell DumpRegs";

            if (tsMainTrace.TraceVerbose)
            {
                this.LogMessage(true, string.Format("\n{0}", regDump), "Register MaxDMATFERCNT Write" );
            }


            if (tsMainTrace.TraceVerbose)
            {
                this.LogMessage(true, string.Format("\n{0}", regDump), "Register Dump Before DMA");

            }

            // Note that we will want to wait on the DMA Transfer done message with other wait stating stuff
            // issue this now, just before starting the DMA transfer.
            if (ValidAP.TriggerMode == eTriggerMode.Software || ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable)
            {
                this.LogMessage(tsMainTrace.TraceVerbose, "", "SoftwareTrigger");
                this.RequestTriggers(numTriggers, numTriggers);
            }

			// Any failure while waiting or generating is counted in DMATimeouts and rethrown as
			// exDMATimeout carrying the original message.
			try
            {
                GenerateData(data, ValidAP, numTriggers);
            }
			catch (Exception ex)
            {
                string regData = "Shell DumpRegs";
                DMATimeouts++;

                if (tsMainTrace.TraceError)
                {
                    this.LogMessage(true, string.Format("\n{0}", regData), "DMA Timeout");
                    this.LogMessage(true, ex.Message, "DMA Timeout exception detail");
                }
                if (tsDataTrace.TraceError)
                    LogDataBlock(data, 0, data.Length);

                throw new exDMATimeout( ex.Message + "\n" + regData);
			}

            if (tsMainTrace.TraceVerbose)
            {
                this.LogMessage(true, string.Format("\n{0}", regDump), "Register Dump After DMA");
            }

            if (tsDataTrace.TraceVerbose)
                LogDataBlock(data, 0, data.Length);

			Int32 tOverRuns = 0;

            //Offset into the Acq Array for the next bit of data
            Int32 CumulativeBytesOffset = 0;
            Int32 SizeOfResult = 0;

            // A change in trigger count replaces the array. Its null slots make ParseReturnData
            // build new Results.
            if (ResultCache == null || ResultCache.Length != numTriggers)
                ResultCache = new Result[numTriggers];

			Result[] Res = ResultCache;

			for (Int32 i = 0; i < numTriggers; i++)
			{
                // Incremented before the parse, so record i is decoded as trigger number
                // ProcessedTriggers + 1, as CalcDMASize and GenerateData count it.
                ValidAP.ProcessedTriggers++;
                ParseReturnData(data, CumulativeBytesOffset, ValidAP, tOverRuns, out SizeOfResult, ref Res[i]);
				CumulativeBytesOffset += SizeOfResult;
			}

			return Res;
        }

        /// <summary>
        /// t is the number of triggers to add and n the most counted per simulator pass. Both are
        /// cast to uint, so negative values become very large counts.
        /// </summary>
        public void RequestTriggers(int t, int n)
        {
            // This lock is shared with the simulator loop, so the count and increment are always
            // seen as a pair. Requests add to the triggers still pending, so none is lost.
            lock (_requestLock)
            {
                _requestedTriggers += (uint)t;
                _requestedTriggerIncrement = (uint)n;
            }
        }

        /// <summary>
        /// Runs on the background thread. Each pass moves at most the increment from pending
        /// requests into _trigCnt, then yields. With 10 pending and an increment of 3 it counts 3,
        /// 3, 3 and then the last 1. An increment of 0 leaves pending triggers uncounted.
        /// </summary>
        private void TriggerSimulator()
        {
            while (triggerSimulating)
            {
                lock (_requestLock)
                {
                    if (_requestedTriggers > 0)
                    {
                        // When the increment is not smaller than what is pending, all the pending
                        // triggers are counted at once. CollectData's equal t and n always take
                        // this branch.
                        if (_requestedTriggerIncrement < _requestedTriggers)
                        {
                            _trigCnt += _requestedTriggerIncrement;
                            _requestedTriggers -= _requestedTriggerIncrement;
                        }
                        else
                        {
                            _trigCnt += _requestedTriggers;
                            _requestedTriggers = 0;                            
                        }
                    }
                }

                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Fills data with one simulated record per trigger, laid out as ParseReturnData reads it.
        /// The wait for triggers is described below.
        /// </summary>
        private void GenerateData(byte[] data, AcqParams_ALShell ap, int numTriggers)
        {
            DateTime start = DateTime.Now;
            TimeSpan delta = new TimeSpan();
            // Waits up to one second of wall-clock time for the simulator thread to raise _trigCnt
            // to the triggers already processed plus numTriggers, yielding on each pass. If it
            // falls short, the exception is turned into exDMATimeout and counted by
            // CollectFreeRunData.
            while (_trigCnt < ap.ProcessedTriggers + numTriggers && delta.TotalSeconds < 1.0)
            {
                Thread.Sleep(0);
                delta = DateTime.Now - start;
            }
            if (_trigCnt < ap.ProcessedTriggers + numTriggers)
                throw new exDMATimeout("Timeout when simulating DMA Transfer!");

            // Full-download numbering starts at the next trigger, as in CalcDMASize.
            int tempProcessedTriggers = ap.ProcessedTriggers + 1;
            int capInUse=0;
            int upper = ap.isExtraStartSamples_SR;
            int DMAoffset = 0;
            int WFLEN;

            for (int i = 0; i < numTriggers; i++)
            {
                // A full record uses AcqLength samples and the full byte count, while other
                // records use the user window.
                bool fullDownload = ap.FullWaveFormDownloads > 0 && tempProcessedTriggers % ap.FullWaveFormDownloads == 0;
                if (fullDownload)
                {
                    WFLEN = ap.AcqLength;
                    capInUse = ap.isDMAFullWaveformLength;
                }
                else
                {
                    WFLEN = ap.WaveformLength;
                    capInUse = ap.isDMAWaveformLength;
                }

                int WaveformLeadupEnd = ap.AcqStart;
                // Only a positive WaveformStart extends the lead-up; zero or negative values leave
                // it at AcqStart. A full download starts at AcqStart, as ParseWaveformData labels it.
                if (ap.WaveformStart > 0 && !fullDownload)
                    WaveformLeadupEnd += ap.WaveformStart;
                // The rate passed to the generator is the base rate over the real divisor, without
                // the interpolation factor used in ParseReturnData.
                ap.wfGenerator.GenerateWaveform(data, ap.ChanParams[0].InputRange, ((decimal)SampleRate / ((decimal)ap.SampleRateDivisor + 1)), WaveformLeadupEnd, capInUse, DMAoffset);

                // Writes bytes 0, 'M', 'D', 0 after the waveform, which is the little-endian
                // marker value ParseReturnData accepts.
                int index01 = (capInUse * Constants.NumBytesPerSample) + DMAoffset;
                data[(int)index01 + 3] = 0;
                data[(int)index01 + 2] = (byte)'D';
                data[(int)index01 + 1] = (byte)'M';
                data[(int)index01 + 0] = 0;

                // Only the marker is written. The offset then skips the bytes ParseReturnData
                // reads as extended words, followers and gates. For extended format with three
                // gates that is 4 + 12 + 16 + 60 = 92 bytes past the marker start.
                int index02 = index01 + 4;
                if (ap.isExtendedFormat)
                    index02 = index02 + (3 * 4);

                ProcessingSetup Scfg = ap.Processing;

                // The follower and gate blocks are there only with processing on, as in
                // ProgramProcessingSection and ParseReturnData.
                if (Scfg.Enable)
                {
                    index02 = index02 + 16;

                    for (int peaknum = 0; (peaknum < Scfg.PeakDetectors.Length); peaknum++)
                    {
                        for (int gatenum = 0; (gatenum < Scfg.PeakDetectors[peaknum].NumberOfEnabledGates); gatenum++)
                        {
                            index02 = index02 + (4 * 5);
                        }
                    }
                }
                // The next record starts where this one ends, so the records lie back to back as
                // CollectFreeRunData steps through them.
                DMAoffset = index02;
                tempProcessedTriggers++;
            }
            return ;
        }

        /// <summary>
        /// Releases the transfer buffer. ResultCache and the simulator thread are kept.
        /// </summary>
        public void StopCollection()
        {
            LogMessage(tsMainTrace.TraceInfo, "", "Stop Collection");

            cacheDMABuffer = new byte[0];
        }

		/// <summary>
		/// CollectData
		/// </summary>
		/// <param name="ap">Acquisition Parameters</param>
		/// <param name="numTriggers">Number of forward triggers data is to be sent.</param>
		/// <returns>Results</returns>
        /// 
		public Result[] CollectData(AcqParams_ALShell ap, int numTriggers)
		{

            // Each call restarts the trigger counts, so full downloads fall on trigger numbers
            // FullWaveFormDownloads, 2 × FullWaveFormDownloads and so on within this call.
            LogMessage(tsMainTrace.TraceVerbose, "", "CollectData");
            Result[] res;
			AcqParams_ALShell ValidAP = this.StartCollection (ap);

            // give the simulator hardware the requested triggers; in the software trigger modes
            // CollectFreeRunData requests them, as a board issues its software triggers there
            if (ValidAP.TriggerMode != eTriggerMode.Software && ValidAP.TriggerMode != eTriggerMode.SoftwareSMCOutDisable)
                this.RequestTriggers(numTriggers, numTriggers);

            res = this.CollectFreeRunData(ValidAP, numTriggers);

            // When CollectFreeRunData throws, this line is not reached and the buffer stays
            // allocated until the next StopCollection.
            this.StopCollection();

			return res;
		}



        public void EncTriggerScanLineStart()
        {
            LogMessage(tsMainTrace.TraceInfo, "", "EncTriggerScanLineStart");
        }

        /// <summary>
        /// Adds one pending trigger with a step of 1, and the simulator thread counts it on a later
        /// pass.
        /// </summary>
        public void IssueSoftwareTrigger()
        {
            LogMessage(tsMainTrace.TraceInfo, "", "IssueSoftwareTrigger");
            RequestTriggers(1, 1);
        }

        #endregion

        #region Encoder Methods

        /// <summary>
        /// EncCount is plain storage that nothing in the simulation updates. ClearEncCount is the
        /// same as setting it to 0.
        /// </summary>
        public Int32 EncCount
        {
            get { return this._encCount; }
            set { this._encCount = value; }
        }

        public void ClearEncCount()
        {
            this._encCount = 0;
        }

		#endregion

        #region Temperature Methods

		public Int32 ADCTemperature
		{
			get { return 0 ; }
		}
		public Int32 FPGATemperature
		{
			get { return 0 ; }
		}

        #endregion


		#region Diagnostic Functions

        /// <summary>
        /// Only type 0 has an effect, and it clears the counters. Any other value is ignored.
        /// </summary>
        public void DiagFunction(int type)
        {
            switch (type)
            {
                case 0:
                    ClearDiagCounters();
                    break;
            }
        }

        /// <summary>
        /// Resets the three counters shown in Diagnostics. TDCInited is left as it is.
        /// </summary>
        public void ClearDiagCounters()
        {
            this.DMATimeouts = 0;
            this.MarkerErrors = 0;
            this.TriggerOverRuns = 0;
        }


        #endregion

        #region Logging

        /// <summary>
        /// Writes only when Log is true, with the current time and the title joined into the trace
        /// category.
        /// </summary>
        protected void LogMessage(bool Log, string Message, string Title)
        {
            if( Log )
                Trace.WriteLine(Message, string.Format("{0}:{1}", DateTime.Now.ToString(), Title) );
        }

		/// <summary>
		/// Serializes ap with SoapFormatter, so its type must be serializable. Each byte becomes
		/// one char, which keeps only single-byte characters unchanged.
		/// </summary>
		protected void LogAcqParams(AcqParams_ALShell ap)
		{
            MemoryStream mem = new MemoryStream();
            SoapFormatter formatter = new SoapFormatter();
            formatter.Serialize(mem, ap);
            byte[] data = mem.ToArray();
            mem.Close();
            char[] array = new char[data.Length];
            for (int n=0 ; n < array.Length ; n++)
                array[n] = (char)data[n] ;
            string soapText = new string (array);
            Trace.Write(soapText, string.Format("{0}:{1}\n", DateTime.Now.ToString(), "AcqParams"));
		}

        /// <summary>
        /// Writes 16 bytes per line as hex, with "- " after the eighth byte, and prefixes each line
        /// with its offset from start in six hex digits, so the second line begins "000010: ". This
        /// overload reads through a raw pointer.
        /// </summary>
        protected unsafe void LogDataBlock(byte* data, int start, int length)
        {
            Trace.WriteLine(string.Format("Start={0}, Length={1}", start, length), "DataBlock");

            String sLine = "000000: ";

            for (int i = 0; i < length; i++)
            {
                sLine = sLine + data[i + start].ToString("X2") + " ";
                if ((((i + 1) % 8) == 0) && (((i + 1) % 16) != 0))
                    sLine = sLine + "- ";
                if (((i + 1) % 16) == 0)
                {
                    Trace.WriteLine(sLine, "Data Dump");
                    sLine = (i + 1).ToString("X6") + ": ";
                }
            }
        }

        /// <summary>
        /// Same layout as the pointer overload, reading from a managed array.
        /// </summary>
        protected void LogDataBlock(byte[] data, int start, int length)
        {
            Trace.WriteLine(string.Format("Start={0}, Length={1}", start, length), "DataBlock");

            String sLine = "000000: ";

            for (int i = 0; i < length; i++)
            {
                sLine = sLine + data[i + start].ToString("X2") + " ";
                if ((((i + 1) % 8) == 0) && (((i + 1) % 16) != 0))
                    sLine = sLine + "- ";
                if (((i + 1) % 16) == 0)
                {
                    Trace.WriteLine(sLine, "Data Dump");
                    sLine = (i + 1).ToString("X6") + ": ";
                }
            }
        }

        /// <summary>
        /// TraceSwitch levels include the lower ones, so checking from Verbose downward logs only
        /// the highest enabled level for each switch. A switch that is off logs nothing.
        /// </summary>
        public void DisplayLogLevels()
        {
            if (tsMainTrace.TraceVerbose )
                LogMessage(true, "Verbose", "tsMainTrace");
            else if (tsMainTrace.TraceInfo)
                LogMessage(true, "Info", "tsMainTrace");
            else if (tsMainTrace.TraceWarning)
                LogMessage(true, "Warning", "tsMainTrace");
            else if (tsMainTrace.TraceError)
                LogMessage(true, "Error", "tsMainTrace");

            if (tsDataTrace.TraceVerbose)
                LogMessage(true, "Verbose", "tsDataTrace");
            else if (tsDataTrace.TraceInfo)
                LogMessage(true, "Info", "tsDataTrace");
            else if (tsDataTrace.TraceWarning)
                LogMessage(true, "Warning", "tsDataTrace");
            else if (tsDataTrace.TraceError)
                LogMessage(true, "Error", "tsDataTrace");
        }


        #endregion

        protected void LoadPositioningLUT(UInt32[] data)
        {
            ; // do nothing, is not always necessary
        }


        /// <summary>
        /// Rejects min &gt;= max with ApplicationException. Otherwise it returns an empty table.
        /// </summary>
        private UInt32[] BuildTDCTable(UInt16 min, UInt16 max, decimal BinSize)
        {
            if (min >= max)
                throw new System.ApplicationException("Invalid min and max during call to BuildTDCTable");

            return new UInt32[0];
        }


    }
}
