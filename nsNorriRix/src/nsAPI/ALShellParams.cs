/*
 * Holds the parameter sets for a two-channel ALShell acquisition, and an AL81G_LG board class that
 * derives from AL1G. The parameter classes deep-copy through copy constructors, and Clone builds
 * on those, so a copy never shares channel or waveform objects with its source. AL81G_LG creates
 * its own board, hardware and API parameter objects. It treats GateNode_LG gates as special and
 * writes them into the hardware linear gate of the first LG peak detector. It also lengthens the
 * acquisition by the API parameters' extra length.
 */
using nsNorriRix.nsHardware;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsAPI
{
  [ClassInterface(ClassInterfaceType.AutoDual)]
  public class ChanParams_ALShell : ChanParams
  {
    #region public member variable
    public short InputOffset;
    public bool UsedBGain;
    public int StepGain;
    public int FineGain;
    #endregion public member variable

    #region constructor
    /// <summary>Instatiates a new ChanParams_ALShell</summary>
    public ChanParams_ALShell():base(){}
    /// <summary>Instatiates a new ChanParams_ALShell</summary>
    /// <param name="c">ChanParams_ALShell to copy</param>
    public ChanParams_ALShell( ChanParams_ALShell c ):base(c)
    {
      // The base copy constructor copies the inherited settings first; these lines add the four
      // ALShell channel fields.
      InputOffset=c.InputOffset;
      UsedBGain=c.UsedBGain;
      StepGain=c.StepGain;
      FineGain=c.FineGain;
    }
    #endregion constructor


    /// <summary>
    /// Returns a copy typed as object, so callers cast it back, as the acquisition copy constructor
    /// does.
    /// </summary>
    public override object Clone(){  	return new ChanParams_ALShell(this);  }


  }

  public class WFParams_ALShell
  {
    public enum WFType { Sine, Triangle, Square };
    public decimal AmpInMv;
    public decimal FrequencyInKHz;
    public uint burst;
    public uint noise;
    public WFType type;

    /// <summary>
    /// Defaults: a sine waveform of 1000 mV at 200 kHz, with burst 1 and noise 3.
    /// </summary>
    public WFParams_ALShell()
    {
      type = WFType.Sine;
      burst = 1;
      noise = 3;
      AmpInMv = 1000.0m;
      FrequencyInKHz = 200.0m;
    }
    public WFParams_ALShell(WFParams_ALShell a)
    {
      type = a.type;
      burst = a.burst;
      noise = a.noise;
      AmpInMv = a.AmpInMv;
      FrequencyInKHz = a.FrequencyInKHz;
    }
  }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AcqParams_ALShell : AcqParams
    {
    public enum eClockSource{ Internal_OutputOff, Internal_OutputOn,ExternalClock,ExternalReference}
    /// <summary>
    /// Both constructors size the channel array from this constant.
    /// </summary>
    public const int NumberChannels = 2;

    #region public variables
    public eInputChannel InputChannel;
    public eClockSource ClockSource;
    public enum eTriggerWidth{  Normal, Medium, Long, EntireAcq };
    public eTriggerWidth TriggerWidth;
    public WFParams_ALShell wfParams;
    public enum eDecimationMode{Primary, Mixed, Secondary}
      public eDecimationMode DecimationMode = eDecimationMode.Secondary;
    #endregion public variables

    #region constructor
    /// <summary>Instatiates a new AcqParams_ALShell</summary>
    public AcqParams_ALShell():base()
    {
      ChanParams = new ChanParams_ALShell[NumberChannels];
      for (int i = 0; i < NumberChannels; i++)
      {
        ChanParams[i] = new ChanParams_ALShell();
      }
      wfParams = new WFParams_ALShell();
    }
    /// <summary>Instatiates a new AcqParams_ALShell</summary>
    /// <param name="ap">AcqParams_ALShell to copy</param>
    public AcqParams_ALShell( AcqParams_ALShell ap ):base(ap)
    {
      InputChannel			    =	ap.InputChannel;
      ClockSource             = ap.ClockSource;
      ChanParams              = new ChanParams_ALShell[NumberChannels];   
      for (int i = 0; i < NumberChannels; i++)
      {
        // Each channel is cloned so that the copy owns its channel objects. The source needs at
        // least two entries, and each must be a ChanParams_ALShell, or the cast throws.
        ChanParams[i] = (ChanParams_ALShell)ap.ChanParams[i].Clone();
      }
      TriggerWidth            = ap.TriggerWidth;
      DecimationMode          = ap.DecimationMode;
      // The waveform settings are copied into a new object rather than shared.
      wfParams                = new WFParams_ALShell(ap.wfParams);
    }
    #endregion constructor


    public override object Clone(){  	return new AcqParams_ALShell(this);  }
  }

  



  public class AL81G_LG : AL1G
  {
    /// <summary>
    /// Opens board number 0.
    /// </summary>
    public AL81G_LG()
      : this(0)
    {
    }

    public AL81G_LG(int boardnumber)
      : base(boardnumber)
	  { 
	  }

    /// <summary>
    /// The hardware parameter object is bound to the board just created, so the board has to be
    /// assigned first.
    /// </summary>
    protected override void CreateObjects(int boardnumber)
    {
      this.board = new nsHardware.nsAL81G_LG.AL81G_LG(boardnumber);
      this.m_APHW = new nsHardware.AcqParams_AL81G_LG(board);
      this.m_AP = new AcqParams_AL81G_LG();
    }


    /// <summary>
    /// Only GateNode_LG gates get the linear-gate setup in SetupSpecialGate.
    /// </summary>
    protected override bool IsSpecialGate( GateNode gate )
    {
      if( gate is GateNode_LG ) 
        return true;
      return false;
    }

    protected override nsHardware.AcqParams_AL1G BuildHWParam()
    {
      return new nsHardware.AcqParams_AL81G_LG( board );
    }

    protected override void SetupSpecialGate(nsHardware.AcqParams_AL1G ap, GateNode gate, int offset )
    {
      nsHardware.AcqParams_AL81G_LG p = (nsHardware.AcqParams_AL81G_LG)ap;
      GateNode_LG rG_lG = (GateNode_LG)gate;

      // Only peak detector 0 is configured, so each call overwrites the settings of the previous
      // special gate.
      nsHardware.LG_GateSetup r_lG = p.LG_Processing.LG_PeakDetector[0].LinearGate;
      r_lG.Enable = true;
      r_lG.GateName = rG_lG.ID;
      r_lG.Offset = offset;
      // Converts the gate length from microseconds to samples: 2 us at 100 MHz gives 200 samples.
      r_lG.Length = (int)(((GateNode_LG)rG_lG).Length.us * m_AP.SampleRate.MHz);
      // Scales fractional thresholds to 16-bit fixed point: 0.25 becomes 8192.
      r_lG.Threshold = (short)(rG_lG.Threshold * 32768.0);
      r_lG.ConsiderThreshold = (short)(rG_lG.ConsiderThreshold * 32768.0);

      r_lG.increment = rG_lG.increment;
      r_lG.encoderLogic = rG_lG.encoderLogic;
      
      // A gate whose parent in the gate tree is "ABS" is measured from the absolute reference; any
      // other parent uses FSF1.
      if (master.Parent(rG_lG.ID) == "ABS")
      {
        p.LG_Processing.LG_PeakDetector[0].Reference = nsHardware.eReference.Absolute;
      }
      else
      {
        p.LG_Processing.LG_PeakDetector[0].Reference = nsHardware.eReference.FSF1;
      }

    }


    protected override nsHardware.AcqParams_AL1G AP_To_HW(AcqParams_AL1G ap)
    {
      nsHardware.AcqParams_AL1G result = base.AP_To_HW(ap);

      // Starts from the base conversion and adds the extra length, which exists only on
      // AcqParams_AL81G_LG. An argument of any other type makes the cast throw.
      result.AcqLength += ((AcqParams_AL81G_LG)ap).ExtraAcquisitionLength;
      return result;
    }
  }
}
