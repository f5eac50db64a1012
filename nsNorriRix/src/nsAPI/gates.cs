/*
 * Holds the acquisition settings that are passed around and copied: per-channel input settings
 * with a gain table (TGC), encoder trigger settings, and the abstract AcqParams that gathers
 * sample rate, trigger, averaging, FIR filter and gate tree settings. Each class implements
 * ICloneable through a copy constructor. AcqParams' copy constructor clones the nested EncTrigger,
 * filter array and GateTree, so a copy can be edited without touching those parts of the source.
 * TrigMode turns a short text name into an eTriggerMode. AddGate either starts a new gate tree or
 * adds a node to the existing one.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using nsNorriRix.nsHardware;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// TGC premises a 32 point table of voltages
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class TGC : ICloneable
	{
		/// <summary>
		/// GainProfile starts as an empty array rather than null, and the copy constructor relies
		/// on that when it reads GainProfile.Length; setting it to null makes copying throw.
		/// </summary>
		public Voltage[] 	GainProfile;
		public eTGCMode Mode;
		public Time GateStart;
		public Time Holdoff;
		public bool ApplyFilter=false;

		public enum eTGCMode
		{
			Absolute		= 0,
			Gated			= 1,
			Gated_Rising	= 2,
			Gated_Falling	= 3
		};

		public TGC()
		{
			//Default Mode
			GainProfile = new Voltage[0];
			Mode = eTGCMode.Absolute;
			GateStart 	= new Time(0);
			Holdoff		= new Time(0);
		}
        public TGC(TGC t)
        {
            // A new array is allocated and filled entry by entry, so replacing entries in the
            // copy, or swapping in a different array, never changes the source's array.
            GainProfile = new Voltage[t.GainProfile.Length];
            for( int i = 0; i < t.GainProfile.Length; ++i )
                GainProfile[i] = t.GainProfile[i];
            Mode = t.Mode;
            GateStart = t.GateStart;
            Holdoff = t.Holdoff;
            ApplyFilter = t.ApplyFilter;
        }
        /// <summary>
        /// Clone returns object, so callers cast the result back to TGC, as the ChanParams copy
        /// constructor does.
        /// </summary>
        public Object Clone()
        {
            return new TGC(this);
        }
	}

	public class ChanParams : ICloneable
	{
		public Voltage InputRange;
		public Voltage SignalThreshold;
		public int ADOffset;
		/// <summary>
		/// _tgc is public and is the same storage that the TGC property reads and writes, so
		/// setting either one changes both.
		/// </summary>
		public TGC _tgc;

		/// <summary>
		/// Only the gain table object is created; InputRange, SignalThreshold and ADOffset keep
		/// their type defaults.
		/// </summary>
		public ChanParams ()
		{
			_tgc 			= new TGC();
		}

        public ChanParams(ChanParams c)
        {
            InputRange = c.InputRange;
            SignalThreshold = c.SignalThreshold;
            ADOffset = c.ADOffset;
            // The gain table is cloned instead of shared, so changing the copy's TGC leaves the
            // source channel as it was; this throws if the source's TGC was set to null.
            _tgc = (TGC)c.TGC.Clone();
        }
        /// <summary>
        /// Declared virtual, so a derived channel type can override it to return a copy of its own
        /// type.
        /// </summary>
        public virtual Object Clone()
        {
            return new ChanParams(this);
        }

		public TGC TGC
		{
			get
			{
				return(_tgc);
			}
			set
			{
				_tgc = value;
			}
		}
	}

	public class EncTrigger : ICloneable
	{
		//Used when not managing encoder in GUI
		public bool ClearCounters;
		
		public short Increment;
		public int LowerLimitPosition;
		public int UpperLimitPosition;
		public eDirectionControl DirectionControl;
		public eDirectionPol DirectionPol;
		public	eEncoderMode	Mode;
		public byte Select;
		public bool DigitalIO_Dir0;
		public bool DigitalIO_Dir1;
		public short DigitalIO;

		//These four values are in ticks. The value in nanoseconds is four times the tick value
		public bool EnableDualTrigger;
		public int DualTriggerDelay1;
		public int DualTriggerDelay2;
		public int DualTriggerDelay3;
		public int DualTriggerDelay4;

        /// <summary>
        /// Leaves every field at its type default: zero limits, increment and delays, false flags,
        /// and Mode at Quadrature.
        /// </summary>
        public EncTrigger()
        {
        }
        /// <summary>
        /// ClearCounters, DirectionControl and DirectionPol are copied along with the other settings.
        /// </summary>
        public EncTrigger(EncTrigger e)
        {
            // Every one of the sixteen fields is assigned here; a field added to the class must be
            // added to this list too, or copies will hold its default.
            ClearCounters = e.ClearCounters;
            DirectionControl = e.DirectionControl;
            DirectionPol = e.DirectionPol;
            Increment = e.Increment;
            LowerLimitPosition = e.LowerLimitPosition;
            UpperLimitPosition = e.UpperLimitPosition;
            Mode = e.Mode;
            Select = e.Select;
            DigitalIO_Dir0 = e.DigitalIO_Dir0;
            DigitalIO_Dir1 = e.DigitalIO_Dir1;
            DigitalIO = e.DigitalIO;
            EnableDualTrigger = e.EnableDualTrigger;
            DualTriggerDelay1 = e.DualTriggerDelay1;
            DualTriggerDelay2 = e.DualTriggerDelay2;
            DualTriggerDelay3 = e.DualTriggerDelay3;
            DualTriggerDelay4 = e.DualTriggerDelay4;
        }
        public object Clone()
        {
            return new EncTrigger(this);
        }
        public enum eEncoderMode
        {
            Quadrature = 0,
            StepDirection = 1,
            CWCCW = 2
        }
    }

    /// <summary>
    /// Summary description for AcqParams.
    /// </summary>
    public abstract class AcqParams:ICloneable
    {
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

        public enum eAveragingMode
        {
            Software = 0,
            Hardware = 1
        }

        public Frequency SampleRate;
        public eTriggerMode TriggerMode;
        //advanced trigger settings
        public int AdvancedTriggerValue;
        //Trigger Edge
        public byte TriggerPol;
        public Voltage BNCThreshold;
        //Place for encoder settings
        public EncTrigger EncTrigger;
        public Time AcqStart;
        public Time WaveformStart;
        public ChanParams[] ChanParams;
        public double[] WaveFormFIRFilter;
        public bool ApplyWaveFormFIRFilter = false;
        public int NumberOfResultsToAverage;
        public bool AlignedAveraging;
        public bool DisableAveraging = false;
        public int MultiTriggerCount;
        //multitrigger holdoff
        public Time MultiTriggerHoldoff = new Time(0);
        public eAveragingMode AveragingMode;
        public int AcqStart_Samples;
        public int WaveformStart_Samples;
        //GateTree
        public GateNode GateTree;

        /// <summary>
        /// Sets the defaults a new acquisition starts with: 100 MHz sampling, software trigger, 500
        /// mV BNC threshold, an empty FIR filter, no averaging or multi-trigger count and a fresh
        /// gate tree; ChanParams, AcqStart and WaveformStart are not assigned here.
        /// </summary>
        protected AcqParams()
        {
            SampleRate.MHz = 100;
            TriggerMode = eTriggerMode.Software;
            TriggerPol = 0x01;				//Positive is now standard
            BNCThreshold.mV = 500;
            EncTrigger = new EncTrigger();
            WaveFormFIRFilter = new Double[0];
            ApplyWaveFormFIRFilter = false;
            AlignedAveraging = false;
            NumberOfResultsToAverage = 0;
            MultiTriggerCount = 0;
            GateTree = new GateNode();
        }

        protected AcqParams(AcqParams a)
        {
            // Holding a's lock keeps other code that locks the same instance from changing it
            // while the fields are read, so the copy comes from one consistent state.
            lock (a)
            {
                this.SampleRate = a.SampleRate;
                this.TriggerMode = (eTriggerMode)a.TriggerMode;
                this.AdvancedTriggerValue = (int)a.AdvancedTriggerValue;
                this.TriggerPol = (byte)a.TriggerPol;
                this.BNCThreshold = (Voltage)a.BNCThreshold;
                // EncTrigger, the filter array and GateTree are cloned rather than shared; each
                // must be non-null in the source, which the default constructor sets up.
                this.EncTrigger = (EncTrigger)a.EncTrigger.Clone();
                this.WaveFormFIRFilter = (double[])a.WaveFormFIRFilter.Clone();
                this.ApplyWaveFormFIRFilter = a.ApplyWaveFormFIRFilter;
                this.NumberOfResultsToAverage = a.NumberOfResultsToAverage;
                this.AlignedAveraging = a.AlignedAveraging;
                this.MultiTriggerCount = (int)a.MultiTriggerCount;
                this.MultiTriggerHoldoff = a.MultiTriggerHoldoff;
                this.DisableAveraging = a.DisableAveraging;
                this.AcqStart_Samples = a.AcqStart_Samples;
                this.WaveformStart_Samples = a.WaveformStart_Samples;
                this.AveragingMode = a.AveragingMode;
                this.GateTree = (GateNode)a.GateTree.Clone();
            };
        }

        /// <summary>
        /// Derived classes supply Clone; this protected copy constructor is available for them to
        /// call.
        /// </summary>
        public abstract object Clone();

        public string TrigMode
        {
            get
            {
                // Returns the enum member's name: SMC_Sync gives "SMC_Sync" and Software gives
                // "Software".
                return ((eTriggerMode)TriggerMode).ToString();
            }
            set
            {
                // Matching is exact and case-sensitive, and "SW", "SWnoSMC" and "Manual" are
                // accepted as short aliases. Any other text, including null, lower-case forms and
                // names with no case here such as "StaticHigh" or "InternalRepRate", becomes
                // Software. Those modes therefore cannot be set through this property, even though
                // the getter reports their names.
                switch (value)
                {
                    case "SW":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.Software;
                        break;
                    case "SWnoSMC":
                    case "SoftwareSMCOutDisable":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.SoftwareSMCOutDisable;
                        break;
                    case "Manual":
                    case "ManualSoftware":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.ManualSoftware;
                        break;
                    case "BNC":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.BNC;
                        break;
                    case "BNC_Sync":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.BNC_Sync;
                        break;
                    case "SMC":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.SMC;
                        break;
                    case "SMC_Sync":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.SMC_Sync;
                        break;
                    case "Threshold":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.Threshold;
                        break;
                    case "A_Threshold":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.A_Threshold;
                        break;
                    case "B_Threshold":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.B_Threshold;
                        break;
                    case "Encoder":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.Encoder;
                        break;
                    case "Advanced":
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.Advanced;
                        break;
                    default:
                        TriggerMode = (AcqParams.eTriggerMode)eTriggerMode.Software;
                        break;
                }

            }
        }

        public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, eEdgeMode mode, int Channel, bool Rectify)
        {
            // An ID of "ABS", or a missing tree, replaces the whole tree with a new root that
            // holds only this gate, and Follows is ignored. Otherwise GateTree.Add places the node
            // in the existing tree and receives Follows. ID is passed as both of the node's first
            // two arguments.
            if (GateTree == null || ID == "ABS")
            {
                GateTree = new GateNode(ID, ID, Start, Length, Threshold, mode, Channel, Rectify);
                return;
            }
            GateTree.Add(ID, ID, Start, Length, Threshold, mode, Follows, Channel, Rectify);
        }

        public void AddGate(string ID, Time Start, Time Length, double Threshold, double considerThreshold, string Follows, eEdgeMode mode, int Channel, bool Rectify)
        {
            // Same rule as the other overload, except that considerThreshold is passed only to
            // GateTree.Add; a new root gate is built without it.
            if (GateTree == null || ID == "ABS")
            {
                GateTree = new GateNode(ID, ID, Start, Length, Threshold, mode, Channel, Rectify);
                return;
            }
            GateTree.Add(ID, ID, Start, Length, Threshold, considerThreshold, mode, Follows, Channel, Rectify);
        }
    }
}
