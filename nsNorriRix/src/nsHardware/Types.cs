/*
 * Holds digitizer acquisition settings: an abstract base with trigger, window, multi-trigger and
 * derived length fields, and a two-channel AL8xGT subclass that adds decimation, hardware
 * averaging, input selection and slice-window settings. Parameterless constructors throw, so
 * objects must be built from a channel count, from processing capabilities, or by copying. The
 * subclass copy constructor first runs the base copy constructor, then rebuilds its per-channel
 * array and copies its own fields; Clone wraps that path.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware
{
	#region AcqParams & AcqParams_AL8xGT

	[System.Serializable]
	public abstract class AcqParams : IEncTrigger
	{

		#region Variables

		public int SampleRateDivisor;
		public int InterpolationFactor = 1;
		
		public bool SetAllAcqParameters = true;
		/// <summary>
		/// Fixed once per object; the initializer of 1 is replaced by whichever counted or copy
		/// constructor runs, and ChanParams arrays are sized from it.
		/// </summary>
		public readonly int NumberChannels = 1;

		public eTriggerMode TriggerMode;
		public int AdvancedTriggerValue;
		public byte TriggerPol;
		public int AcqStart;
		public int AcqLength;
		public int WaveformStart;
		public int WaveformLength;
		
		public int FullWaveFormDownloads;
		public int BNCThreshold;
		public int MultiTriggerCount;
		public int MultiTriggerHoldoff;

		public EncTrigger _EncTrigger;

		public ProcessingSetup Processing;

		#region NoLoggingFields

		protected internal int isAStart_AR;
		protected internal int isDStart_DR;
		protected internal int isIStart_SR;
		protected internal int isALength;
		protected internal int isDLength;
		protected internal int isILength;
		protected internal int isDMAWaveformLength;
		protected internal int isDMAFullWaveformLength;
		public int isDMAResultSize;

		public int isExtraStartSamples_SR;
		public bool isExtendedFormat = false;
		#endregion NoLoggingFields
		#region NotSaved
		protected internal int CorrectedAcqLength;

		protected internal int CorrectedStart;

		protected internal int CorrectedWaveformLength;

		protected internal bool PreTrigger;

		protected internal int ProcessedTriggers;

		protected internal int GranularityOffset;

		protected internal int NormalWaveformLength;

		protected internal int FullWaveformLength;

		protected internal int TransferedNormalWaveformLength;

		protected internal int TransferedFullWaveformLength;

		#endregion NotSaved
		#endregion Variables
		#region Constructors

		protected AcqParams()
		{
			// Any subclass constructor that does not chain to a counted or copy base constructor
			// lands here and fails at runtime.
			throw new System.Exception("Invalid Constructor Call for AcqParams");
		}

		protected AcqParams(int NumberChannels)
		{
			this.NumberChannels = NumberChannels;
		}

		/// <summary>
		/// Copies settings field by field; Corrected and transfer lengths, GranularityOffset,
		/// PreTrigger, isExtraStartSamples_SR and isExtendedFormat are not copied and keep their
		/// defaults, while ProcessedTriggers is copied.
		/// </summary>
		protected AcqParams(AcqParams ap)
		{
			NumberChannels = ap.NumberChannels;

			SampleRateDivisor = ap.SampleRateDivisor;
			InterpolationFactor = ap.InterpolationFactor;

			SetAllAcqParameters = ap.SetAllAcqParameters;

			TriggerMode = ap.TriggerMode;
			TriggerPol = ap.TriggerPol;
			AcqStart = ap.AcqStart;
			AcqLength = ap.AcqLength;
			WaveformStart = ap.WaveformStart;
			WaveformLength = ap.WaveformLength;
			
			FullWaveFormDownloads = ap.FullWaveFormDownloads;
			MultiTriggerCount = ap.MultiTriggerCount;
			MultiTriggerHoldoff = ap.MultiTriggerHoldoff;
			ProcessedTriggers = ap.ProcessedTriggers;      

			BNCThreshold = ap.BNCThreshold;      
			// Assigned directly rather than rebuilt, unlike Processing below.
			_EncTrigger = ap._EncTrigger; 
			AdvancedTriggerValue = ap.AdvancedTriggerValue;
			
			// Builds a new ProcessingSetup from the source's; the source's Processing is passed in
			// as is, so it needs to be set before copying.
			Processing = new ProcessingSetup(ap.Processing);

			isAStart_AR = ap.isAStart_AR;
			isDStart_DR = ap.isDStart_DR;
			isIStart_SR = ap.isIStart_SR;
			isALength = ap.isALength;
			isDLength = ap.isDLength;
			isILength = ap.isILength;
			isDMAWaveformLength = ap.isDMAWaveformLength;
			isDMAFullWaveformLength = ap.isDMAFullWaveformLength;
			isDMAResultSize = ap.isDMAResultSize;
		}
		#endregion Constructors
		public EncTrigger EncTrigger
		{
			get
			{
				return _EncTrigger;
			}
			set
			{
				_EncTrigger = value;
			}
		}

		/// <summary>
		/// Emits five settings, one per line; for a freshly built AL8xGT object this gives "SRD=
		/// 0", "AcqStart= 0", "AcqLen= 4", "WFStart= 0", "WFLength= 4".
		/// </summary>
		public override string ToString()
		{
			string res = "";
			res += "SRD= " + SampleRateDivisor.ToString() + "\n";
			res += "AcqStart= " + AcqStart.ToString() + "\n";
			res += "AcqLen= " + AcqLength.ToString() + "\n";
			res += "WFStart= " + WaveformStart.ToString() + "\n";
			res += "WFLength= " + WaveformLength.ToString() + "\n";

			return res;
		}
	}

	[System.Serializable]
	public class AcqParams_AL8xGT : AcqParams
	{
		#region enums
		public enum eDecimationMode
		{
			Primary = 0,
			Mixed = 1,
			Secondary = 2
		}

		public enum eTriggerWidth
		{
			Normal = 0,
			Medium = 1,
			Long = 2,
			EntireAcq = 3
		}

		#endregion //enums

		#region Variables

		// 8x variables

		public eDecimationMode DecimationMode;

		public ChanParams_AL8xGT[] ChanParams;
		private const int cAL8xGT_NumberChannels = 2;
		public int numChannels;
		public bool Interleave;
		public eInputChannel InputChannel;

		public int NumberOfResultsToHWAverage;
		public bool AlignedHWAveraging;
		public bool DisableHWAveraging;
		public int	isPriDeci;
		public int	isSRD;

		public bool UseTDC;

		public eTriggerWidth triggerWidth;

		#region Slice Window

		//these variables are for the slice window
		public bool SliceEnable;

		public bool SliceContinous;

		public bool SliceFIFO;

		public uint SliceFIFOLength;

		public bool SliceThreshold;

		public bool SliceThresPol;

		public byte SliceThresChan;

		public uint SliceWinStart_1;

		public uint SliceWinStart_2;

		public uint SliceWinStart_3;

		public uint SliceWinStart_4;

		public uint SliceWinSize_1;

		public uint SliceWinSize_2;

		public uint SliceWinSize_3;
		
		public uint SliceThresLength;
		#endregion
		
		public uint 	TestSel;
		#endregion

		#region Constructors

		public AcqParams_AL8xGT()
		{
			throw new System.Exception("Invalid Constructor Call for AcqParams_AL8xGT");
		}

		
		/// <summary>
		/// The public path always passes two channels, so NumberChannels, numChannels and the
		/// ChanParams length all equal 2.
		/// </summary>
		public AcqParams_AL8xGT(IProcessingCaps pc) : this(pc, cAL8xGT_NumberChannels)
		{
		}
		
		/// <summary>
		/// pc is dereferenced at the end, so it must not be null.
		/// </summary>
		internal AcqParams_AL8xGT(IProcessingCaps pc, int NumChan) : base(NumChan)
		{
			// Defaults: software trigger, polarity 1, acquisition and waveform windows starting at
			// 0 with length 4, BNC threshold 2048.
			SampleRateDivisor= 0;
			TriggerMode = eTriggerMode.Software;
			TriggerPol = 1;
			AcqStart = 0;
			AcqLength = 4;
			WaveformStart = 0;
			WaveformLength = 4;
			BNCThreshold = 2048;

			// Set from the constant, not from NumChan, so a different NumChan makes this differ
			// from NumberChannels.
			numChannels = cAL8xGT_NumberChannels;
			Interleave = false;
			InputChannel = eInputChannel.A;

			_EncTrigger = new EncTrigger();

			isPriDeci = 0;
			isSRD = 0;

			triggerWidth = eTriggerWidth.Normal;;

			SliceEnable = false;
			TestSel = 0;
			UseTDC = false;
			DecimationMode = eDecimationMode.Secondary;
			// Sized by the base NumberChannels, one default ChanParams_AL8xGT per channel.
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for (int i = 0 ; i < NumberChannels ; i++)
			{
				ChanParams[i] = new ChanParams_AL8xGT();
			}

			// Processing is sized from the capabilities' follower, peak-detector and
			// gates-per-detector counts.
			Processing = new ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
		}

		//Copy conztructor _CC
		public AcqParams_AL8xGT(AcqParams_AL8xGT ap) : base(ap)
		{
			// Uses NumberChannels already copied by the base constructor, so ap.ChanParams must
			// hold at least that many entries; each entry is copied through its own copy
			// constructor.
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for (int i = 0 ; i < NumberChannels ; i++)
			{
				ChanParams[i] = new ChanParams_AL8xGT(ap.ChanParams[i]);
			}

			numChannels = ap.numChannels;
			Interleave = ap.Interleave;
			InputChannel = ap.InputChannel;

			isPriDeci = ap.isPriDeci;
			isSRD = ap.isSRD;

			UseTDC = ap.UseTDC;
			triggerWidth = ap.triggerWidth;
			DecimationMode = ap.DecimationMode;

			NumberOfResultsToHWAverage = ap.NumberOfResultsToHWAverage;
			DisableHWAveraging = ap.DisableHWAveraging;
			AlignedHWAveraging = ap.AlignedHWAveraging;

			SliceEnable = ap.SliceEnable;

			SliceContinous = ap.SliceContinous;
			
			SliceFIFO = ap.SliceFIFO;
			
			SliceFIFOLength = ap.SliceFIFOLength;
			
			SliceThreshold = ap.SliceThreshold;
			
			SliceThresPol = ap.SliceThresPol;
			
			SliceThresChan = ap.SliceThresChan;
			
			SliceWinStart_1 = ap.SliceWinStart_1;
			
			SliceWinStart_2 = ap.SliceWinStart_2;
			
			SliceWinStart_3 = ap.SliceWinStart_3;
			
			SliceWinStart_4 = ap.SliceWinStart_4;
			
			SliceWinSize_1 = ap.SliceWinSize_1;
			
			SliceWinSize_2 = ap.SliceWinSize_2;
			
			SliceWinSize_3 = ap.SliceWinSize_3;

			SliceThresLength = ap.SliceThresLength;

			TestSel = ap.TestSel;
		}
	

		#endregion 
		/// <summary>
		/// Returns object, so callers cast the result back to AcqParams_AL8xGT; the copy goes
		/// through the copy constructor above.
		/// </summary>
		public virtual object Clone()
		{
			return new AcqParams_AL8xGT(this);
		}

	}
	#endregion

}
