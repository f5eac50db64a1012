/*
 * Holds one channel's input, termination, coupling, threshold and TGC settings, plus a second TGC
 * profile and the RevB flags. The copy constructor copies every field, and Clone goes through it.
 * The ITGC properties expose the two profiles as TGC and SecondaryTGC.
 */
using System;

namespace nsNorriRix.nsHardware
{
    [Serializable]
    public class ChanParams_AL212 : ITGC, ICloneable
    {
        public Int32 InputRange;
        public Int32 InputOffset;
        public Int32 ADOffset;
        public eInputChannel InputChannel;
        public Boolean Term50Ohm;
        public Boolean ACCoupled;
        public Boolean VideoENA;
        public Int32 SignalThreshold = 2048; /* 12bit oflow*/


        public TGC _tgc;

        public Boolean RevB_DirectMode;
        public Boolean RevB_Attenuate;
        public Boolean RevB_AlternateChannels;
        public TGC RevB_SecondaryTGCProfile;
        public Boolean RevB_DualProfile;

        /// <summary>
        /// Creates both TGC objects, so TGC and SecondaryTGC are non-null on a new channel.
        /// </summary>
        public ChanParams_AL212()
        {
            _tgc = new TGC();
            RevB_SecondaryTGCProfile = new TGC();
        }

        public ChanParams_AL212(ChanParams_AL212 c)
        {
            this.InputRange = c.InputRange;
            this.InputOffset = c.InputOffset;
            this.ADOffset = c.ADOffset;
            this.InputChannel = c.InputChannel;
            this.Term50Ohm = c.Term50Ohm;
            this.ACCoupled = c.ACCoupled;
            this.VideoENA = c.VideoENA;
            this.SignalThreshold = c.SignalThreshold;

            // Builds a new TGC from the source's profile instead of assigning the same reference.
            this._tgc = new TGC(c._tgc);

            // setup rev b features
            this.RevB_AlternateChannels = c.RevB_AlternateChannels;
            this.RevB_Attenuate = c.RevB_Attenuate;
            this.RevB_DirectMode = c.RevB_DirectMode;
            this.RevB_SecondaryTGCProfile = c.RevB_SecondaryTGCProfile;
            this.RevB_DualProfile = c.RevB_DualProfile;
        }

        #region ICloneable Members

        /// <summary>
        /// Returns a new instance built by the copy constructor, so a clone has the same field
        /// values as this channel.
        /// </summary>
        public virtual object Clone()
        {
            return new ChanParams_AL212(this);
        }

        #endregion

        #region ITGC Members

        /// <summary>
        /// The setters store whatever object is given, with no copy and no null check.
        /// </summary>
        public TGC TGC { get { return (_tgc); } set { _tgc = value; } }
        public TGC SecondaryTGC { get { return (RevB_SecondaryTGCProfile); } set { RevB_SecondaryTGCProfile = value; } }
        #endregion
    } // class ChanParams_AL212

} // Namespace
