/*
 * Extends the AL8200 acquisition parameters with one analogue follower gate, two analogue gates,
 * rectification settings and a waveform binary flag. Building from processing capabilities creates
 * fresh, disabled gate objects. Clone goes through the copy constructor, which lets the base copy
 * its own part first.
 */
using System;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.SupportHW;

namespace nsAG_Assembly_LORBERIO
{
    [Serializable]
    public class AcqParams_AL8200_AG : AcqParams_AL8200
    {
        public AcqParams_AL8200_AG(IProcessingCaps pc)
            : base(pc)
        {
            AnalogueFSF = new AG_GateSetup();
            AnalogueGates = new AG_GateSetup[2];
            for (int i = 0; i < AnalogueGates.Length; i++)
            {
                AnalogueGates[i] = new AG_GateSetup();
            }
        }

        //Copy Constructor
        public AcqParams_AL8200_AG(AcqParams_AL8200_AG ap)
            : base((AcqParams_AL8200)ap)
        {
            // AnalogueFSF and each gate element are assigned by reference, so the copy shares the
            // same AG_GateSetup objects with the source; only the array itself is new.
            AnalogueFSF = ap.AnalogueFSF;
            AnalogueGates = new AG_GateSetup[ap.AnalogueGates.Length];
            for (int i = 0; i < AnalogueGates.Length; i++)
            {
                AnalogueGates[i] = ap.AnalogueGates[i];
            }
            AGRectification = ap.AGRectification;
            WFRectification = ap.WFRectification;
            WaveformBinaryMode = ap.WaveformBinaryMode;
        }

        public override object Clone()
        {
            return new AcqParams_AL8200_AG(this);
        }

        public AG_GateSetup AnalogueFSF;
        public AG_GateSetup[] AnalogueGates;

        public eAG_Rectification AGRectification;
        public eAG_Rectification WFRectification;
        public bool WaveformBinaryMode;
    }
}
