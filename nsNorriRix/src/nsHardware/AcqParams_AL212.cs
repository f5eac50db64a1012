/*
 * Holds acquisition settings for a one-channel board. The main constructor fills defaults for the
 * trigger, the acquisition and waveform windows, the clock and every channel, and it sizes the
 * processing setup from the given capabilities. The copy constructor and Clone give a copy in
 * which each channel is cloned. The parameterless constructor always throws, so instances come
 * only from those two paths.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware
{
    [Serializable]
    public class AcqParams_AL212 : AcqParams
    {
        /// <summary>
        /// Passed to the base constructor as the channel count.
        /// </summary>
        private const Int32 cAL212_NumberChannels = 1;

        // board settings
        public eClockSource_AL212 ClockSource;
        // Channel controls
        public ChanParams_AL212[] ChanParams;

        /// <summary>
        /// Throws on every call, so callers must use the IProcessingCaps constructor or the copy
        /// constructor instead.
        /// </summary>
        public AcqParams_AL212()
        {
            throw new Exception("Invalid Constructor Call for AcqParams_AL212");
        }

        /// <summary>
        /// Starts with software triggering on a rising edge, 4-sample acquisition and waveform
        /// windows and the internal clock with its output off, and every channel in its default
        /// state.
        /// </summary>
        public AcqParams_AL212(IProcessingCaps pc)
            : base(cAL212_NumberChannels)
        {

            // Setup overall parameters
            this.SampleRateDivisor = 0;

            this.TriggerMode = eTriggerMode.Software;
            this.TriggerPol = (byte)eTriggerPol.Rising;
            this.AcqStart = 0;
            this.AcqLength = 4;
            this.WaveformStart = 0;
            this.WaveformLength = 4;

            this.BNCThreshold = 2048;
            this.ClockSource = eClockSource_AL212.Internal_OutputOff;

            // setup the ecnoder trigger buffer
            this._EncTrigger = new EncTrigger();


            // Setup each chanenl ot a default state
            this.ChanParams = new ChanParams_AL212[NumberChannels];

            for (int j = 0; j < NumberChannels; j++)
            {
                this.ChanParams[j] = new ChanParams_AL212();
            }
            // Setup the processing control structure
            this.Processing = new ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector);

        } // constructor

        public AcqParams_AL212(AcqParams_AL212 ap)
            : base(ap)
        {
            this.ChanParams = new ChanParams_AL212[NumberChannels];
            for (int j = 0; j < NumberChannels; j++)
            {
                // Each channel is cloned rather than shared, so editing a channel in the copy
                // leaves the source's channel as it was.
                this.ChanParams[j] = (ChanParams_AL212)ap.ChanParams[j].Clone();
            }
            this.ClockSource = ap.ClockSource;
        }

        public virtual object Clone()
        {
            return new AcqParams_AL212(this);
        }
    }
}
