/*
 * Holds the AL212 board's channel settings on top of the shared ChanParams fields, including a
 * second TGC profile and several RevB switches. The copy constructor copies each field after the
 * base copy. It calls Clone on the secondary TGC profile instead of copying its reference. Clone
 * goes through that constructor.
 */
namespace nsNorriRix.nsAPI
{
    public class ChanParams_AL212 : ChanParams
    {
        public bool Term50Ohm;
        public bool ACCoupled;
        public int Source;
        public int InputRangeDirect;
        public short InputOffset;
        public short VideoBalance;
        public eInputChannel InputChannel;
        public bool RevB_DirectMode;
        public bool RevB_Attenuate;
        public bool RevB_AlternateChannels;
        public TGC RevB_SecondaryTGCProfile;
        public bool RevB_DualProfile;
        public bool VideoENA;

        public ChanParams_AL212()
        {
            // The default constructor must set a TGC here, because the copy constructor calls
            // Clone on this field with no null check.
            RevB_SecondaryTGCProfile = new TGC();
        }

        // Copy constructor
        public ChanParams_AL212(ChanParams_AL212 c) : base(c)
        {
            Term50Ohm = c.Term50Ohm;
            ACCoupled = c.ACCoupled;
            Source = c.Source;
            InputRangeDirect = c.InputRangeDirect;
            InputOffset = c.InputOffset;
            VideoBalance = c.VideoBalance;
            InputChannel = c.InputChannel;
            RevB_AlternateChannels = c.RevB_AlternateChannels;
            RevB_Attenuate = c.RevB_Attenuate;
            RevB_DirectMode = c.RevB_DirectMode;
            // Uses Clone rather than reusing the source object's reference to the profile.
            RevB_SecondaryTGCProfile = (TGC)c.RevB_SecondaryTGCProfile.Clone();
            RevB_DualProfile = c.RevB_DualProfile;
            VideoENA = c.VideoENA;
        }

        public override object Clone()
        {
            return new ChanParams_AL212(this);
        }
    }
}
