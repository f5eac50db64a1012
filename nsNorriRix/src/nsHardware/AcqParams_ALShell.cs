using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware

{

	/// <summary>
	/// Added firmware and hardware specific paramters.
	/// </summary>

	[Serializable()]
	public class AcqParams_ALShell: AcqParams {



		/// <summary>
		/// Channel count the public constructor hands to the base. ChanParams is sized from it.
		/// </summary>
		const int cALShell_NumberChannels = 2;			// fixed

		
		#region Additional Params

		/// <summary>
		/// Allow the user to change the way of Decimation and OTF
		/// </summary>
		public eDecimationMode DecimationMode;

		/// <summary>
		/// The channels can have a different trigger widht: long, very long...
		/// This is used for shearquiz measurements.
		/// </summary>
		public eTriggerWidth triggerWidth;

		/// <summary>
		/// Channel Parameter of ALSHell
		/// </summary>
		public ChanParams_ALShell[]	ChanParams;

		/// <summary>
		/// Number of Channels to use.
		/// </summary>
		public int		numChannels;

		/// <summary>
		/// Interleaved or Nonoverlapping acq.
		/// </summary>
		public bool		Interleave;

		/// <summary>
		/// Which input Channel should be used.
		/// </summary>
		public eInputChannel InputChannel;
	
		/// <summary>
		/// The main constructor does not set these, so they start at 0 and false. The copy
		/// constructor carries them over.
		/// </summary>
		public int NumberOfResultsToHWAverage;
		public bool AlignedHWAveraging;
		public bool DisableHWAveraging;

		/// <summary>
		/// FOR DEBUGGING ONLY: Delay and Resolution Values for the 
		/// Primary and Secondary Decimator.
		/// </summary>
		public int		isPriDeci, isSRD; 

		/// <summary>
		/// Use the extra hotchip DAC-Trigger for AD9089.
		/// </summary>
		public bool UseTDC;

		/// <summary>
		/// FOR DEBUGGING ONLY : Selftest ALBoard
		/// </summary>
		public ALShell_WFGenerator wfGenerator;

		#endregion


		#region Enums 
		public enum eDecimationMode {Primary,Mixed,Secondary}
		public enum eTriggerWidth {Normal,Medium,Long,EntireAcq}
		#endregion Enums
		#region Constructors / Destructors

		/// <summary>
		/// Upper Constructor Prohibited.
		/// </summary>
		public AcqParams_ALShell() 
		{
			// Every instance must come through a constructor that takes IProcessingCaps, because
			// Processing is built from it.
			throw new Exception("Invalid Constructor Call for AcqParams_ALShell");
		}

		public AcqParams_ALShell(IProcessingCaps pc) : this(pc,cALShell_NumberChannels)
		{
			// deliberatly left empty
		}

		/// <param name="pc"></param>
		/// <param name="NumChan"></param>
		internal AcqParams_ALShell(IProcessingCaps pc, int NumChan) : base(NumChan) 
		{

			this.SampleRateDivisor = 0;
			this.TriggerMode = eTriggerMode.Software ;
			this.TriggerPol = 1;
			this.AcqStart = 0;
			this.AcqLength = 4;
			this.WaveformStart = 0; 
			this.WaveformLength = 4;
			this.BNCThreshold = 2048;
			this.numChannels = 2;
			this.Interleave = false;
			this.InputChannel =  eInputChannel.A;
			this._EncTrigger = new global::nsNorriRix.nsHardware.EncTrigger();
			this.isPriDeci = 0;
			this.isSRD = 0;
			this.triggerWidth = eTriggerWidth.Normal;
			this.UseTDC = false;
			this.DecimationMode = eDecimationMode.Secondary;
			
			// ChanParams follows the base NumberChannels, not numChannels, so its length is fixed
			// at construction.
			this.ChanParams = new ChanParams_ALShell[this.NumberChannels];
			for(int i = 0; i < this.NumberChannels;i++)
			{
				this.ChanParams[i] = new ChanParams_ALShell();
			}
			// pc must not be null. Its counts size the processing setup.
			this.Processing = new global::nsNorriRix.nsHardware.ProcessingSetup(pc.NumFollowers,pc.NumPeakDetectors,pc.NumGatesPerPeakDetector);
			// Default test signal is a 200 kHz sine at 1000 mV, 10 cycles, noise 3. At 100 MHz
			// that is 500 samples per cycle.
			this.wfGenerator = new ALShell_WFGenerator(eWFGeneratorType.Sine,(decimal)200.0,(decimal)1000.0,10,3);
		}


		/// <summary>
		/// Additional Params in Copy Constructor
		/// </summary>
		/// <param name="ap"></param>
		public AcqParams_ALShell(AcqParams_ALShell ap) : base((AcqParams)ap)
		{
			// ap.ChanParams must hold at least NumberChannels entries. Each is deep-copied, so
			// clones do not share channel settings.
			this.ChanParams = new ChanParams_ALShell[this.NumberChannels];
			for(int i = 0; i < this.NumberChannels;i++)
			{
				this.ChanParams[i] = new ChanParams_ALShell(ap.ChanParams[i]);
			}
			this.numChannels = ap.numChannels;
			this.Interleave = ap.Interleave;
			this.InputChannel = ap.InputChannel;
			this.isPriDeci = ap.isPriDeci;
			this.isSRD = ap.isSRD;
			this.UseTDC = ap.UseTDC;
			this.triggerWidth = ap.triggerWidth;
			this.DecimationMode = ap.DecimationMode;
			this.NumberOfResultsToHWAverage = ap.NumberOfResultsToHWAverage;
			this.DisableHWAveraging = ap.DisableHWAveraging;
			this.AlignedHWAveraging = ap.AlignedHWAveraging;
			// Copied, not shared. A null ap.wfGenerator throws NullReferenceException.
			this.wfGenerator = new ALShell_WFGenerator(ap.wfGenerator);
		}


		public virtual object Clone(){ return new AcqParams_ALShell(this);}

	}
	#endregion  Constructors / Destrcutors

}
