using System;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL1G;

namespace nsNorriRix.nsHardware
{
    public class AcqParams_AL1G : AcqParams
    {
        const int cAL1G_NumberChannels = 1;

        /// <summary>
        /// eInputRange_AL1G - Input Range IR_xxx or 1000, 500, 250 and SignalEnch.
        /// </summary>
        public eInputRange_AL1G InputRange;
        public int ADOffset;

        /// <summary>
        /// The signal threshold - Only used when DigitizerMode = 3.
        /// </summary>
        public int SignalThreshold;

        // Disable constructors to keep AL1G's mode AL2G configurations. Anywhere
        // that makes use of this default constructor - AL1G, AL2G, AL81G_LG or AL82G_LG
        // has to know what processing capabilities they have - which is how ProcessingSetup()
        // is now configured.

        public AcqParams_AL1G()
        {
            // A parameterless construction would leave the processing capabilities unknown, so it
            // always throws.
            throw (new Exception("Invalid Constructor Call for AcqParams_AL1G"));
        }

        /// <summary>
        /// Constructor - Needed to implicitely call base class constructor.
        /// </summary>

        public AcqParams_AL1G(IProcessingCaps pc)
            : base(cAL1G_NumberChannels)
        {
            this.SampleRateDivisor = 0;

            this.TriggerMode = eTriggerMode.Software;
            this.TriggerPol = 1;
            this.AcqStart = 0;
            this.AcqLength = 4;
            this.WaveformStart = 0;
            this.WaveformLength = 4;
            this.BNCThreshold = 2048;
            this.SignalThreshold = 2048;
            this.ADOffset = 0;
            this._EncTrigger = new EncTrigger();
            this.InputRange = eInputRange_AL1G.IR_1000;
            // The processing layout is sized from the board's reported follower, peak detector and
            // gate counts.
            this.Processing = new ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);
        }

        /// <summary>
        /// Constructor - Copy constructor
        /// </summary>

        public AcqParams_AL1G(AcqParams_AL1G ap)
            : base(ap)
        {
            this.InputRange = ap.InputRange;
            this.SignalThreshold = ap.SignalThreshold;
            this.ADOffset = ap.ADOffset;
        }

        /// <summary>
        /// Clone - Creates a deep copy of itself.
        /// </summary>
        public virtual object Clone()
        {
            // Fields of the base class are copied by the base copy constructor; this one copies
            // InputRange, SignalThreshold and ADOffset.
            return new AcqParams_AL1G(this);
        }
    }

    /// <summary>
    /// Aquisition parameters for AL81G_LG and AL82G_LG demodulation board.
    /// </summary>
    [Serializable()]
    public class AcqParams_AL81G_LG : AcqParams_AL1G
    {
        /// <summary>
        /// This hides the base member of the same name; Processing is pointed at the same object so
        /// both views stay in step.
        /// </summary>
        new public LG_ProcessingSetup LG_Processing;

        // Disable constructors to keep AL1G's mode AL2G configurations. Anywhere
        // that makes use of this default constructor - AL1G, AL2G, AL81G_LG or AL82G_LG
        // has to know what processing capabilities they have - which is how LG_ProcessingSetup()
        // is now configured.

        public AcqParams_AL81G_LG()
        {
            // Always throws for the same reason as the AcqParams_AL1G parameterless constructor.
            throw (new Exception("Invalid Constructor Call for AcqParams_AL81G_LG"));
        }

        public AcqParams_AL81G_LG(IProcessingCaps pc)
            : base(pc)
        {
            this.LG_Processing = new LG_ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector, pc.NumSPPeakDetectors);
            this.Processing = LG_Processing;
        }

        public override object Clone()
        {
            return new AcqParams_AL81G_LG(this);
        }

        public AcqParams_AL81G_LG(AcqParams_AL81G_LG ap)
            : base(ap)
        {
            // The copy gets its own LG_ProcessingSetup, so edits to one set don't reach the other.
            this.LG_Processing = new LG_ProcessingSetup(ap.LG_Processing);
            this.Processing = LG_Processing;
        }
    }
}
