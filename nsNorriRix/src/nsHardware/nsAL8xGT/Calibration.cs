/*
 * Groups four unsigned 16-bit calibration fields in a value type, so copies are independent; the
 * constructor assigns each argument to the field in the same order.
 */
using System;
using System.Xml.Serialization;
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
		public struct Calibration
		{
			public UInt16 Gain;
            public UInt16 StepGain;
			public UInt16 In_Offset;
			public UInt16 AD_Offset;

            public Calibration(ushort gain, ushort stepgain, ushort inoffset, ushort adoffset)
            {
                Gain = gain;
                StepGain = stepgain;
                In_Offset = inoffset;
                AD_Offset = adoffset;
            }
        }
}
