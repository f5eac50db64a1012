using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsAPI
{
    /// <summary>
    /// AutoDual exposes these public fields directly to COM clients.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ChanParams_AL4108 : ChanParams 
    {
        public bool Term50Ohm; // false = 1MOhm on
        public bool ACCoupled; // false = DC / true = AC
        public int Source; // External BNC/Internal Diff Probe/Internal Single Ended Probe
        public int InputRangeDirect;// for internal probes to set the range directly
        public short InputOffset;	// Input 0-1000  is full scale neg to pos
        public short VideoBalance;	// Video Balance 0-1000
        public ChanParams_AL4108()
        {
        }
        /// <summary>
        /// Copies every field after the base copy. Clone depends on this constructor, so a new
        /// field must be added here too.
        /// </summary>
        public ChanParams_AL4108(ChanParams_AL4108 c)
            : base(c)
        {
            this.Term50Ohm = c.Term50Ohm;
            this.ACCoupled = c.ACCoupled;
            this.Source = c.Source;
            this.InputRangeDirect = c.InputRangeDirect;
            this.InputOffset = c.InputOffset;
            this.VideoBalance = c.VideoBalance;
        }
        public override object Clone()
        {
            return new ChanParams_AL4108(this);
        }
    }
}
