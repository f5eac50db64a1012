/*
 * Extends the AL8200 acquisition parameters with one analogue FSF gate, two analogue gates, two
 * rectification modes and a waveform binary flag, all of which AL8200_AG.ProgramProcessingSection
 * writes to the FPGA. The default constructor fills every gate slot, so the programming code can
 * read entries 0 and 1 directly, and Clone goes through the copy constructor.
 */
using System;

using nsNorriRix;
using nsNorriRix.nsAPI;
using nsAG_Assembly_LORBERIO;

using System.Xml.Serialization;
using System.Resources;

namespace nsAG_Assembly
{
    [Serializable]
    public class AcqParams_AL8200_AG : AcqParams_AL8200
    {
        public AG_GateSetup AnalogueFSF;
        public AG_GateSetup[] AnalogueGates;
        public eAG_Rectification AGRectification, WFRectification;
        public bool WaveformBinaryMode;

        public AcqParams_AL8200_AG()
            : base()
        {
            AnalogueFSF = new AG_GateSetup();
            // Two slots, matching the two gate register sets that ProgramProcessingSection
            // programs from indices 0 and 1.
            AnalogueGates = new AG_GateSetup[2];
            for (int i = 0; i < AnalogueGates.Length; i++)
                AnalogueGates[i] = new AG_GateSetup();
        }

        public AcqParams_AL8200_AG(AcqParams_AL8200_AG ap)
            : base((AcqParams_AL8200)ap)
        {
            AnalogueFSF = ap.AnalogueFSF;
            // The array is new, so replacing an entry in the clone leaves the source's array
            // alone; the entries are assigned as they stand.
            AnalogueGates = new AG_GateSetup[ap.AnalogueGates.Length];
            for (int i = 0; i < AnalogueGates.Length; i++)
                AnalogueGates[i] = ap.AnalogueGates[i];
            AGRectification = ap.AGRectification;
            WFRectification = ap.WFRectification;
            WaveformBinaryMode = ap.WaveformBinaryMode;
        }

        public override object Clone()
        {
            return new AcqParams_AL8200_AG(this);
        }
    }
}
