/*
 * Adds AL8200 trigger settings to the AL212 acquisition parameters and gives each channel an
 * AL8200 channel parameter object. Clone goes through the copy constructor. That constructor lets
 * the AL212 base copy its part before taking the four fields declared here.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware
{
    [Serializable]
    public class AcqParams_AL8200: AcqParams_AL212
    {
        /// <summary>
        /// Blocks parameterless construction: any call throws exHardware.
        /// </summary>
        private AcqParams_AL8200()
        {
            throw new exHardware("Invalid Constructor Call for AcqParams_AL8200");
        }

        public AcqParams_AL8200(IProcessingCaps pc)
            : base(pc)
        {
            // Sizes the channel array by NumberChannels, with one new ChanParams_AL8200 per
            // channel.
            this.ChanParams = new ChanParams_AL8200[NumberChannels];
            for(int x = 0; x < NumberChannels; x++)
            {
                ChanParams[x] = new ChanParams_AL8200();
            }
        }

        //Copy Constructor 
        public AcqParams_AL8200(AcqParams_AL8200 ap)
            : base((AcqParams_AL212)ap)
        {
            InternalTriggerDelay = ap.InternalTriggerDelay;
            SMCTriggerSkip = ap.SMCTriggerSkip;
            WaveformRelFSF = ap.WaveformRelFSF;
            EncEnOnZero = ap.EncEnOnZero;
        }

        public override object Clone()
        {
            return new AcqParams_AL8200(this);
        }



        public ushort InternalTriggerDelay;
		 
		public byte SMCTriggerSkip;
        public bool WaveformRelFSF;
        public bool EncEnOnZero;

    }
}
