using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Trigger source of an acquisition. nsAPI casts its AcqParams.eTriggerMode to this by number,
	/// so both keep the same members in the same order.
	/// </summary>
	public enum eTriggerMode
	{
		Software = 0,
		SMC = 1,
		SMC_Sync = 2,
		BNC = 3,
		BNC_Sync = 4,
		Encoder = 5,
		Threshold = 6,
		StaticHigh = 7,
		Synchronous = 8,
		StaticLow = 9,
		Undefined = 10,
		BNC_QTRIGtoSMC = 11,
		BNC_wSMC_Enable = 12,
		Advanced = 13,
		InternalRepRate = 14,
		A_Threshold = 15,
		B_Threshold = 16,
		ManualSoftware = 17,
		SoftwareSMCOutDisable = 18
	}

	/// <summary>
	/// Encoder input mode; numbered as nsAPI's EncTrigger.eEncoderMode, which is cast to it.
	/// </summary>
	public enum eEncoderMode
	{
		Quadrature = 0,
		StepDirection = 1,
		CWCCW = 2
	}

	/// <summary>
	/// TGC profile mode; numbered as nsAPI's TGC.eTGCMode, which is cast to it.
	/// </summary>
	public enum eTGCMode
	{
		Absolute = 0,
		Gated = 1,
		Gated_Rising = 2,
		Gated_Falling = 3
	}

	/// <summary>
	/// AL212 clock source; numbered as nsAPI's AcqParams_AL212.eClockSource_AL212.
	/// </summary>
	public enum eClockSource_AL212
	{
		Internal_OutputOff = 0,
		Internal_OutputOn = 1,
		ExternalClock = 2,
		ExternalReference = 3
	}

	/// <summary>
	/// AL4108 clock source; numbered as nsAPI's AcqParams_AL4108.eClockSource.
	/// </summary>
	public enum eClockSource_AL4108
	{
		Internal_OutputOff = 0,
		Internal_OutputOn = 1,
		ExternalClock = 2,
		ExternalReference = 3
	}

	/// <summary>
	/// Channel that drives the AL4108 threshold trigger (written to TCRSRC); numbered as nsAPI's
	/// AcqParams_AL4108.eThresholdTriggerSource (CHA..CHD).
	/// </summary>
	public enum eThresholdTriggerSource_AL4108
	{
		ChanA = 0,
		ChanB = 1,
		ChanC = 2,
		ChanD = 3
	}

	/// <summary>
	/// What the first gate of a peak detector is placed from: the trigger (Absolute) or one of the
	/// four followers. The number is written to the GPRSn reference registers, and nsAPI's AL212
	/// maps the bytes 0..4 to these members.
	/// </summary>
	public enum eReference
	{
		Absolute = 0,
		FSF1 = 1,
		FSF2 = 2,
		FSF3 = 3,
		FSF4 = 4
	}

	/// <summary>
	/// Reference byte of followers 2 and 4 (FollowerSetup.Reference): 0 places the follower after
	/// the previous follower's crossing; 1 (the default) is from the trigger.
	/// </summary>
	public enum eFollowerReference
	{
		PeakDetect = 0
	}

	/// <summary>
	/// Analog input used by one-input modes.
	/// </summary>
	public enum eInputChannel
	{
		A = 0,
		B = 1
	}

	/// <summary>
	/// AL1G input range in mV, in the order of the IVR register codes 0..3.
	/// </summary>
	public enum eInputRange_AL1G
	{
		IR_1000 = 0,
		IR_500 = 1,
		IR_250 = 2,
		IR_125 = 3
	}

	/// <summary>
	/// Trigger edge as the TriggerPol byte holds it: 1 is the rising edge.
	/// </summary>
	public enum eTriggerPol
	{
		Rising = 1
	}

	/// <summary>
	/// Waveform shape of the software board's generator, in the order of nsAPI's
	/// WFParams_ALShell.WFType.
	/// </summary>
	public enum eWFGeneratorType
	{
		Sine = 0,
		Triangle = 1,
		Square = 2
	}

	/// <summary>
	/// Board types that ALDriver reads from the PCI device and subsystem IDs.
	/// </summary>
	public enum eBoardType
	{
		Unknown,
		AL4108,
		AL212,
		AL8200,
		AL500,
		AL1G,
		AL82G,
		AL83G,
		AL8xGT1,
		AL8xGT2,
		AL8xGT3,
		AL8xGT15,
		AL8xGT05,
		AL8xGTS1,
		AL8xGTS3,
		AL8xGTS15,
		AL8xGTS05,
		AL8xGT10A,
		AL8xGT05A,
		AL8xGT052A,
		AL8xGTS05A,
		AL8xGTS052A
	}
}

namespace nsNorriRix.nsHardware.nsAL212
{
	/// <summary>
	/// Base sample clock of the AL212. Default (0) leaves the choice to the feature map.
	/// </summary>
	public enum eBaseRate_AL212
	{
		Default = 0,
		Force_200MHz = 1,
		Force_250MHz = 2
	}
}

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Board family of an 8xGT-class board, as its FPGA reports it.
	/// </summary>
	public enum eBoardStyle
	{
		xGT = 0,
		SDR8x = xGT,
		D500 = 2
	}

	/// <summary>
	/// Base-rate variant of an 8xGT FPGA image: 0.5, 1.0 or 1.5 GS/s.
	/// </summary>
	public enum eFPGAOptions
	{
		Base0_5Gig = 0,
		Base1_0Gig = 1,
		Base1_5Gig = 2
	}

	/// <summary>
	/// Colour of a front LED (FPGA LED1..LED4): two bits, green and red, both lit for yellow.
	/// </summary>
	public enum LedColors
	{
		Black = 0,
		Green = 1,
		Red = 2,
		Yellow = 3
	}

	/// <summary>
	/// Values written to the PROFILE register so that the state of the board and the software can
	/// be watched on its pins. 1 is left out: HW_8xGT holds PROFILE at 1 during its start-up
	/// calibration.
	/// </summary>
	public enum eProfileRegister
	{
		Idle = 0,
		ResetAcquisition = 2,
		DDSAmp = 3,
		WaveformTransfer = 4,
		DMAInProgress = 5,
		DMATimeout = 6,
		DMADoneLORBERIOProcessing = 7,
		MarkerError = 8,
		OverRuns = 9,
		S1 = 10,
		S2 = 11,
		LORBERIODone = 12,
		APIProcessing = 13,
		APIDone = 14
	}
}
