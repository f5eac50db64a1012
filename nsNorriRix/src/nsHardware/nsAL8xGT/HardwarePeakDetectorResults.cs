using System;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
    /// <summary>
    /// Thresholds from the setup are shifted right by 8, moving them from 16-bit scale to 8-bit
    /// sample scale. For example, 0x1000 becomes 16.
    /// </summary>
    public class HardwarePeakDetectorResults
    {
        /// <summary>
        /// This class is used for results even though it contains some configuration values.
        /// </summary>
        /// 
        public HardwarePeakDetectorResults(FollowerSetup f)
        {
            IsAFollower = true;

            GateID = f.GateName;
            Length = f.Length;
            Start = f.Offset;
            // Follower thresholds keep their sign; gate thresholds below take the absolute value.
            Thresh = f.Threshold >> 8;
            ParentGateName = f.ParentName;
            FollowerReference = f.Reference;
            Enabled = f.Enable;
            PosThresCross = f.PosThresCross;
            Channel = f.Channel;
        }

        public HardwarePeakDetectorResults(PeakDetectorSetup pd, GateSetup g)
        {
            IsAFollower = false;

            GateID = g.GateName;
            Length = g.Length;
            Start = g.Offset;
            Thresh = Math.Abs(g.Threshold) >> 8; 
            ConsiderThresh = Math.Abs(g.ConsiderThreshold) >> 8;
            ParentGateName = g.ParentGateName;
            GateReference = pd.Reference;
            Enabled = g.Enable;
            Channel = g.Channel;
        }

        public string GateID;
        public bool NegPeakFound;			// Negative peak found.
        public bool NegEdgeFound;			// Negative TOF found.
        public bool PosPeakFound;			// Positive peak found.
        public bool PosEdgeFound;			// Positive TOF found..
        public short PosPeak;					// Positive peak amplitude.
        public short NegPeak;					// Negative peak amplitude.
        public int TFE;						// Time of fall edge.
        public int TRE;						// Time of rise edge.
        public int TNP;						// Negative peak time.
        public int TPP;						// Positive peak time.
        public short PPA;						// Positive peak amplitude.
        public short NPA;						// Negative peak amplitude.
        public int Thresh;
        public int ConsiderThresh;

        public int Length;
        public int Start;
        public bool IsAFollower;
        public string ParentGateName;
        public byte FollowerReference;
        public eReference GateReference;
        public bool Enabled;
        public bool PosThresCross;
        public byte Channel;

        /// <summary>
        /// For a follower with a crossing, returns the edge time in the chosen direction. Otherwise
        /// it returns Start, the configured offset, not a measured time.
        /// </summary>
        public int TOF
        {
            get
            {
                if (FollowerCrossingFound)
                {
                    if (PosThresCross)
                        return TRE;
                    else
                        return TFE;
                }
                else
                    return Start;

            }
        }

 
        public bool FollowerCrossingFound //only valid for follower HF
        {
            get
            {
                // Always false for gate results, since only followers set IsAFollower.
                return IsAFollower && (PosEdgeFound || NegEdgeFound);
            }
        }

    }
}
