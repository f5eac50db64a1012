/*
 * Decodes and holds per-gate results of a real-time gate unit, and adds an array of them to the
 * general Result. A gate result is filled in one of three ways: from five consecutive 32-bit words
 * of raw data, by copying another result, or left empty with Name "NUL". Result_RTG sizes its
 * array by NumRTG and fills it with empty results, so every element is non-null after
 * construction.
 */
using System;

namespace nsNorriRix.nsHardware
{
    public class RTGGateResult
    {
        public int Start;
        public int Length;

        public int Threshold;
        public int ConsiderThreshold;
        public int ThresholdA;
        public int ThresholdB;
        public int ThresholdC;

        public string Name;
        public bool Enabled;

        public bool GateRan;
        public short APA;
        public bool APF;
        public int TOFAP;
        public bool EAF;
        public int TOFTA;
        public bool EBF;
        public int TOFTB;
        public bool ECF;
        public int TOFTC;

        public RTGGateResult()
        {
            Name = "NUL";
            Enabled = false;
            GateRan = false;
        }

        public RTGGateResult(uint[] Data)
            : this(Data, 0)
        {
        }

        /// <summary>
        /// Reads Data[Index] through Data[Index+4]. Bit 31 of each word is a flag and the low 31
        /// bits are a time of flight, except in word 0, whose low 16 bits are the amplitude. Word 2
        /// carries edge C and words 3 and 4 carry edges A and B. For example, 0x8000FFFF in word 0
        /// gives GateRan true and APA -1 after the short cast. An array shorter than Index+5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public RTGGateResult(uint[] Data, int Index)
        {
            GateRan = ((Data[Index + 0] & 0x80000000) == 0x80000000);
            APA = (short)(Data[Index + 0] & (UInt32)0x0000FFFF);
            APF = ((Data[Index + 1] & 0x80000000) == 0x80000000);
            TOFAP = (int)(Data[Index + 1] & (UInt32)0x7FFFFFFF);
            ECF = ((Data[Index + 2] & 0x80000000) == 0x80000000);
            TOFTC = (int)(Data[Index + 2] & (UInt32)0x7FFFFFFF);
            EAF = ((Data[Index + 3] & 0x80000000) == 0x80000000);
            TOFTA = (int)(Data[Index + 3] & (UInt32)0x7FFFFFFF);
            EBF = ((Data[Index + 4] & 0x80000000) == 0x80000000);
            TOFTB = (int)(Data[Index + 4] & (UInt32)0x7FFFFFFF);
        }

        public RTGGateResult(RTGGateResult r)
        {
            Start = r.Start;
            Length = r.Length;
            GateRan = r.GateRan;
            Threshold = r.Threshold;
            ConsiderThreshold = r.ConsiderThreshold; 
            ThresholdC = r.ThresholdC;
            ThresholdA = r.ThresholdA;
            ThresholdB = r.ThresholdB;
            APA = r.APA;
            TOFAP = r.TOFAP;
            TOFTC = r.TOFTC;
            TOFTA = r.TOFTA;
            TOFTB = r.TOFTB;
            Name = r.Name;
            Enabled = r.Enabled;
        }

        /// <summary>
        /// Lists the name and the decoded flags and times; GateRan, start, length and the
        /// thresholds are not included.
        /// </summary>
        public override string ToString()
        {
            string rs = "";
            rs += "Gate Name            = " + Name + "\n";
            rs += "Abs Peak Found       = " + APF.ToString() + "\n";
            rs += "Abs Peak Amp         = " + APA.ToString() + "\n";
            rs += "TOF Abs Peak         = " + TOFAP.ToString() + "\n";
            rs += "Edge A Found  = " + EAF.ToString() + "\n";
            rs += "TOF Edge A    = " + TOFTA.ToString() + "\n";
            rs += "Edge B Found  = " + EBF.ToString() + "\n";
            rs += "TOF Edge B    = " + TOFTB.ToString() + "\n";
            rs += "Edge C Found  = " + ECF.ToString() + "\n";
            rs += "TOF Edge C    = " + TOFTC.ToString() + "\n";

            return rs;
        }
    }


    public class Result_RTG : Result
    {
        public RTGGateResult[] RTGGates;

        public Result_RTG(Object ap, int WaveformLenght, int NumFollowers, int NumGates, int NumChannels, int NumRTG)
            : base(ap, WaveformLenght, NumFollowers, NumGates, NumChannels)
        {
            #region Setup RTG Arrays
            RTGGates = new RTGGateResult[NumRTG];
            for (int i = 0; i < RTGGates.Length; i++)
            {
                RTGGates[i] = new RTGGateResult();
            }
            #endregion
        }
    }
}
