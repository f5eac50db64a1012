/*
 * Parameter types for a single-channel board. The constructor builds one ChanParams_AL1G, the copy
 * constructor copies the base fields and then each channel, and Clone goes through that copy
 * constructor. AcqParams_AL500 adds no state and overrides Clone only so that clones keep its own
 * type.
 */
using System.Runtime.InteropServices;

namespace nsNorriRix.nsAPI
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AcqParams_AL1G : AcqParams
    {
        public const int NumberChannels = 1;
        public AcqParams_AL1G()
        {
            ChanParams = new ChanParams_AL1G[NumberChannels];
            for (int i = 0; i < NumberChannels; i++)
            {
                ChanParams[i] = new ChanParams_AL1G();
            }
        }
        public AcqParams_AL1G(AcqParams_AL1G ap)
            : base((AcqParams)ap)
        {
            ChanParams = new ChanParams_AL1G[NumberChannels];
            for (int i = 0; i < NumberChannels; i++)
            {
                // Throws InvalidCastException if a source channel is not a ChanParams_AL1G, and
                // IndexOutOfRangeException if the source holds fewer channels.
                ChanParams[i] = new ChanParams_AL1G((ChanParams_AL1G)ap.ChanParams[i]);
            }
        }
        public override object Clone()
        {
            return new AcqParams_AL1G((AcqParams_AL1G)this);
        }
    }
    public class AcqParams_AL500 : AcqParams_AL1G
    {
        public AcqParams_AL500()
            : base()
        {
        }
        public AcqParams_AL500(AcqParams_AL500 ap)
            : base((AcqParams_AL1G)ap)
        {
        }
        public override object Clone()
        {
            return new AcqParams_AL500((AcqParams_AL500)this);
        }
    }
}
