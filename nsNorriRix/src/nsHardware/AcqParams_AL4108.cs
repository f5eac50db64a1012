/*
 * Holds the acquisition settings for the AL4108 board as serializable classes: the board-level
 * parameters, a variant with LG processing, per-channel settings, threshold trigger settings with
 * two logic expressions, encoder trigger, TGC and follower setups. Each class has a copy
 * constructor, and Clone calls it, so a clone gets new nested objects and arrays of its own. The
 * default constructors of AcqParams_AL4108 and AcqParams_AL4108_LG throw. Instances must be built
 * from an IProcessingCaps, which sizes the processing section, or copied from an existing
 * instance.
 */
using System;
using nsNorriRix;

namespace nsNorriRix.nsHardware
{
///////////////////////////////////////////////////////////////////////
// AcqParams_AL4108
///////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////
// struct for AL4108
[Serializable]
public class AcqParams_AL4108 : AcqParams
{
	/// <summary>
	/// Hides the base constant, so this class always asks the base for 4 channels.
	/// </summary>
	new private const int cAL4108_NumberChannels = 4;
	
    public ThresholdTriggerSettings_AL4108 ThresholdTriggerSettings;
    public eClockSource_AL4108 ClockSource;

	/// <summary>
	/// Declared with new, so this hides the base field: code that holds the object through an
	/// AcqParams reference sees the base array, not this one.
	/// </summary>
	public new ChanParams_AL4108[]	ChanParams;		// Board Software Controls

	/// <summary>
	/// Any call throws, so serialization or code that needs a parameterless constructor can't build
	/// this class this way.
	/// </summary>
	public AcqParams_AL4108()
	{ throw new Exception("Invalid Constructor Call for " + nameof(AcqParams_AL4108)); }

	public AcqParams_AL4108(SupportHW.IProcessingCaps pc) : this(pc, cAL4108_NumberChannels)
	{}

	internal AcqParams_AL4108(SupportHW.IProcessingCaps pc, int NumChan) : base(NumChan)
	{
        SampleRateDivisor = 0;			// Sets the Internal Clock to 200MHz
        TriggerMode = eTriggerMode.Software;	// Resets Trigm to 0, Master trigger
                                                // source to 0x0f
        TriggerPol = 1;					// Resets Trigp to 1, MTrigger edge to rising

        AcqStart = 0;					// Probably only applies to 14100
        AcqLength = 4;					// Setting it to 4 by default, just like the driver
        WaveformStart = 0;				// Has no affect because GDTC3 must be 0
		WaveformLength = 4;				// Setting it to 4 by default, just like the driver

        BNCThreshold = 2048;			// Default 2048 (zero volts)
        ClockSource = eClockSource_AL4108.Internal_OutputOff;

		_EncTrigger = new EncTrigger();

        // Sized by NumberChannels, which the base sets up from NumChan; each entry starts with
        // ChanParams_AL4108 defaults.
        ChanParams = new ChanParams_AL4108[NumberChannels];
        for(int i = 0; i < NumberChannels; i++)
           ChanParams[i] = new ChanParams_AL4108();

		// The processing section is sized from the capability counts of the board.
		Processing = new ProcessingSetup(pc.NumFollowers,
										 pc.NumPeakDetectors,
										 pc.NumGatesPerPeakDetector);

		ThresholdTriggerSettings = new ThresholdTriggerSettings_AL4108();
	}

	/// <summary>
	/// The channel array and threshold settings are deep-copied; ap.ChanParams must hold at least
	/// NumberChannels entries or the loop throws.
	/// </summary>
	public AcqParams_AL4108(AcqParams_AL4108 ap) : base(ap)
    {
        ChanParams = new ChanParams_AL4108[NumberChannels];
        for(int i = 0; i < NumberChannels; i++)
           ChanParams[i] = new ChanParams_AL4108(ap.ChanParams[i]);

        ThresholdTriggerSettings = new ThresholdTriggerSettings_AL4108(ap.ThresholdTriggerSettings);

        ClockSource = ap.ClockSource;
    }

	// required by ICloneable
	public virtual object Clone()
	{	
		return new AcqParams_AL4108(this);
	}
}

[Serializable]
public class AcqParams_AL4108_LG : AcqParams_AL4108
{
	public LG_ProcessingSetup LG_Processing;

	/// <summary>
	/// base() throws before this body runs, so this constructor always fails.
	/// </summary>
	public AcqParams_AL4108_LG() : base()
	{ throw new Exception("Invalid Constructor Call for " + nameof(AcqParams_AL4108_LG)); }

	/// <summary>
	/// The LG setup adds a count of SP peak detectors and replaces the Processing object made by
	/// the base constructor.
	/// </summary>
	public AcqParams_AL4108_LG(SupportHW.IProcessingCaps pc) : base(pc)
	{
		LG_Processing = new LG_ProcessingSetup(pc.NumFollowers,
												pc.NumPeakDetectors,
												pc.NumGatesPerPeakDetector,
												pc.NumSPPeakDetectors);
		Processing = LG_Processing;
	}

	public AcqParams_AL4108_LG(AcqParams_AL4108_LG ap) : base(ap)
	{
		// The copy gets its own LG_Processing, so later changes to one set don't reach the other.
		LG_Processing = new LG_ProcessingSetup(ap.LG_Processing);
		// Processing and LG_Processing point at the same object, so changes through either field
		// are seen by both.
		Processing = LG_Processing;
	}

	public override object Clone()
	{	
		return new AcqParams_AL4108_LG(this);
	}
}

[Serializable]
public class ChanParams_AL4108 : ChanParams
{
	public bool VideoRec;
	
	public ChanParams_AL4108() : base()
	{ }

	public ChanParams_AL4108(ChanParams_AL4108 c) : base(c)
	{
		VideoRec = c.VideoRec;
	}

	// required by ICloneable
	public virtual object Clone()
	{	
		return new ChanParams_AL4108(this);
	}
}

[Serializable]
public class ThresholdTriggerLogicExp_AL4108 : ICloneable
{
	/// <summary>
	/// Each of channels A to D has a mask flag and a polarity flag; the defaults leave every
	/// channel unmasked with polarity true.
	/// </summary>
	public bool Mask_A;
    public bool Pol_A;
    public bool Mask_B;
    public bool Pol_B;
    public bool Mask_C;
    public bool Pol_C;
    public bool Mask_D;
    public bool Pol_D;

	public ThresholdTriggerLogicExp_AL4108()
	{
		Mask_A = false;
        Pol_A = true;
        Mask_B = false;
        Pol_B = true;
        Mask_C = false;
        Pol_C = true;
        Mask_D = false;
        Pol_D = true;
	}

	public ThresholdTriggerLogicExp_AL4108(ThresholdTriggerLogicExp_AL4108 le)
	{
		Mask_A = le.Mask_A;
        Pol_A = le.Pol_A;
        Mask_B = le.Mask_B;
        Pol_B = le.Pol_B;
        Mask_C = le.Mask_C;
        Pol_C = le.Pol_C;
        Mask_D = le.Mask_D;
        Pol_D = le.Pol_D;
	}

	public Object Clone()
	{
		return new ThresholdTriggerLogicExp_AL4108(this);
	}
}

[Serializable]
public class ThresholdTriggerSettings_AL4108 : ICloneable
{
	public eThresholdTriggerSource_AL4108 Source;
	public bool EdgePol;
    public bool LogicExp1Enable;
    public bool LogicExp2Enable;
    public ThresholdTriggerLogicExp_AL4108 LogicExp1;
    public ThresholdTriggerLogicExp_AL4108 LogicExp2;

	public ThresholdTriggerSettings_AL4108()
	{
		Source = eThresholdTriggerSource_AL4108.ChanA;
		EdgePol = true;
        LogicExp1Enable = false;
        LogicExp2Enable = false;
        LogicExp1 = new ThresholdTriggerLogicExp_AL4108();
        LogicExp2 = new ThresholdTriggerLogicExp_AL4108();
	}

	/// <summary>
	/// The two logic expressions are copied into new objects, so editing the copy leaves the source
	/// as it was.
	/// </summary>
	public ThresholdTriggerSettings_AL4108(ThresholdTriggerSettings_AL4108 s)
	{
		Source = s.Source;
		EdgePol = s.EdgePol;
        LogicExp1Enable = s.LogicExp1Enable;
        LogicExp2Enable = s.LogicExp2Enable;
        LogicExp1 = new ThresholdTriggerLogicExp_AL4108(s.LogicExp1);
        LogicExp2 = new ThresholdTriggerLogicExp_AL4108(s.LogicExp2);
	}

	public Object Clone()
	{
		return new ThresholdTriggerSettings_AL4108(this);
	}
}

[Serializable]
public class EncTrigger : ICloneable
{
	public bool			ClearCounters;
	public short		Increment;
	public int			LowerLimitPosition;
	public int			UpperLimitPosition;
	public eEncoderMode	Mode;
	public byte			Select;
    public bool         DigitalIO_Dir0;
    public bool         DigitalIO_Dir1;
    public short        DigitalIO;
	/// <summary>
	/// UpdateDigitalIO is the only field that doesn't start at its type's default: it starts true,
	/// while the other fields start at zero or false.
	/// </summary>
	public bool			UpdateDigitalIO = true;
    public bool         EnableDualTrigger;
    public UInt16       DualTriggerDelay1;
    public UInt16       DualTriggerDelay2;
    public UInt16       DualTriggerDelay3;
    public UInt16       DualTriggerDelay4;
    public Byte         DirectionMode;
    public Byte         DirectionPol;

	public EncTrigger()
	{}
	
	/// <summary>
	/// Copies every field one by one; a field added later must also be copied here, or clones will
	/// lose it.
	/// </summary>
	public EncTrigger(EncTrigger e)
	{
		ClearCounters = e.ClearCounters;
		Increment = e.Increment;
		LowerLimitPosition = e.LowerLimitPosition;
		UpperLimitPosition = e.UpperLimitPosition;
		Mode = e.Mode;
		Select = e.Select;
        DigitalIO_Dir0 = e.DigitalIO_Dir0;
        DigitalIO_Dir1 = e.DigitalIO_Dir1;
        DigitalIO = e.DigitalIO;
        UpdateDigitalIO = e.UpdateDigitalIO;
        EnableDualTrigger = e.EnableDualTrigger;
        DualTriggerDelay1 = e.DualTriggerDelay1;
        DualTriggerDelay2 = e.DualTriggerDelay2;
        DualTriggerDelay3 = e.DualTriggerDelay3;
        DualTriggerDelay4 = e.DualTriggerDelay4;
        DirectionMode = e.DirectionMode;
        DirectionPol = e.DirectionPol;
	}
	
	public Object Clone()
	{
		return new EncTrigger(this);
	}
}

[Serializable]
public class TGC : ICloneable
{
	/// <summary>
	/// Starts as an empty array; the copy constructor copies it element by element, so a null
	/// GainProfile in the source throws NullReferenceException.
	/// </summary>
	public short[] GainProfile;
	public eTGCMode Mode;
	public int GateStart;
	public int Holdoff;
	public bool ApplyFilter;
	public bool TGCRelUnsynchronized;

	public TGC()
	{
		GainProfile = new short[0];
		Mode = eTGCMode.Absolute;
		GateStart = 0;
		Holdoff = 0;

		ApplyFilter = false;
		TGCRelUnsynchronized = false;
	}

	public TGC(TGC t)
	{
		GainProfile = new short[t.GainProfile.Length];
		for(int i = 0; i < t.GainProfile.Length; i++)
			GainProfile[i] = t.GainProfile[i];
		Mode = t.Mode;
		GateStart = t.GateStart;
		Holdoff = t.Holdoff;
		ApplyFilter = t.ApplyFilter;
		TGCRelUnsynchronized = t.TGCRelUnsynchronized;
	}

	public Object Clone()
	{
		return new TGC(this);
	}
}

[Serializable]
public class FollowerSetup : ICloneable
{
	public int			Offset;			// Offset can be negative - for rel gate types.
	public int			Length;
	public short		Threshold;
	public bool			AbsValue;
	public bool			PosThresCross;
	public byte			Channel;
	public byte			Reference;
	public bool			Enable;

	// These two parameters are only used by the API - not the driver
	public string		GateName;
	public string		ParentName;

	/// <summary>
	/// Defaults: length 4, reference 1, rising threshold crossing, disabled, and both names set to
	/// "NUL".
	/// </summary>
	public FollowerSetup()
	{
		Offset = 0;
		Length = 4;
		Threshold = 0;
		AbsValue = false;
		PosThresCross = true;
		Channel = 0;
		Reference = 1;
		Enable = false;
		GateName = "NUL";
		ParentName = "NUL";
	}

	public FollowerSetup(FollowerSetup f)
	{
		Offset = f.Offset;
		Length = f.Length;
		Threshold = f.Threshold;
		AbsValue = f.AbsValue;
		PosThresCross = f.PosThresCross;
		Channel = f.Channel;
		Reference = f.Reference;
		Enable = f.Enable;
		GateName = f.GateName;
		ParentName = f.ParentName;
	}

	public Object Clone()
	{
		return new FollowerSetup(this);
	}
}

}
