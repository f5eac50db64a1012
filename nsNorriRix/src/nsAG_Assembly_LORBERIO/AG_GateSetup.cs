/*
 * Holds the settings of one analogue gate: enable flag, start, length, threshold and a follow
 * flag. A new instance starts disabled with the numeric fields at zero. Clone builds an
 * independent copy through the copy constructor.
 */
using System;
using System.Runtime.Remoting;

namespace nsAG_Assembly_LORBERIO
{
[Serializable]
    public class AG_GateSetup:ICloneable
    {
        public AG_GateSetup()
        {
            enable = false;
        }

        //Copy Constructor
        public AG_GateSetup(AG_GateSetup g)
        {
            enable = g.enable;
            gateStart = g.gateStart;
            gateLength = g.gateLength;
            threshold = g.threshold;
            followFSF = g.followFSF; 

        }

        #region ICloneable Members

        public virtual object Clone()
        {
            return new AG_GateSetup(this);
        }

        #endregion


        public bool enable;
        public int gateStart;
        public int gateLength;
        public short threshold;
        public bool followFSF;
    }
}
