/*
 * Configures the two-channel variant of the AL4108 board and unpacks its data. The constructor
 * puts the FPGA in two-channel mode and loads the four clock-skew DACs from the user EEPROM, using
 * defaults where a word is blank. ProgramChannelParams writes each channel's offsets, coupling and
 * range, adding EEPROM calibration words to the requested values. Channel A's range also picks the
 * calibration for C, and channel B's picks it for D. ParseWaveformData splits interleaved byte
 * pairs into two waveforms and sets their timing fields.
 */
using System;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108
{
    public class AL4108_2C : AL4108
    {
        public AL4108_2C(long BoardNumber) : this(BoardNumber, true)
        {
        }

        public AL4108_2C(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
            LogMessage(tsMainTrace.TraceVerbose, String.Format("Board {0}", BoardNumber), "Creating 4108_2C");
            hardware.FPGA.ADIMODE = 1;//Two Channel Mode.  Still use AIA->AOA path, but via a 420MB/s synch bus rather than the 210 async bus

            //Load Channel Skews from EEPROM
            ushort skew = (ushort)((hardware.userEEPROM.Data[305] << 8) + hardware.userEEPROM.Data[304]);
            // Each skew is a little-endian 16-bit EEPROM word; bytes 0x34 at 304 and 0x12 at 305
            // give 0x1234. 0xFFFF counts as unprogrammed, and then A gets 2048 while B, C and D
            // get 0.
            if (skew != 0xFFFF)
                hardware.dacs["A_ClockSkew"] = skew;
            else
                hardware.dacs["A_ClockSkew"] = 2048;
            // The four skew words sit 18 bytes apart at 304, 322, 340 and 358, each right after
            // that channel's fine-gain and AD-offset tables.
            skew = (ushort)((hardware.userEEPROM.Data[323] << 8) + hardware.userEEPROM.Data[322]);
            if (skew != 0xFFFF)
                hardware.dacs["B_ClockSkew"] = skew;
            else
                hardware.dacs["B_ClockSkew"] = 0x0000;
            skew = (ushort)((hardware.userEEPROM.Data[341] << 8) + hardware.userEEPROM.Data[340]);
            if (skew != 0xFFFF)
                hardware.dacs["C_ClockSkew"] = skew;
            else
                hardware.dacs["C_ClockSkew"] = 0x0000;
            skew = (ushort)((hardware.userEEPROM.Data[359] << 8) + hardware.userEEPROM.Data[358]);
            if (skew != 0xFFFF)
                hardware.dacs["D_ClockSkew"] = skew;
            else
                hardware.dacs["D_ClockSkew"] = 0x0000;
        }

        ~AL4108_2C()
        {
            LogMessage(tsMainTrace.TraceVerbose, "Destructor AL4108_2C", "Destroying 4108_2C");
        }

        public override string BoardType
        {
            get
            {
                return "AL4108_2C";
            }
        }

        /// <summary>
        /// Reads only ChanParams[0] and [1]; the C and D DACs are calibrated with channel A's and
        /// channel B's range and AD offset.
        /// </summary>
        protected override void ProgramChannelParams(AcqParams_AL4108 ap)
        {
            // Program Channel A
            ChanParams_AL4108 cp = ap.ChanParams[0];

            // Bytes 16..19 hold channel A's input-offset and AD-offset calibration words; channel
            // B's are at 84..87.
            int offset = 16;

            // The EEPROM word is added to the requested value and the sum is cast to ushort, so
            // totals above 65535 wrap.
            hardware.dacs["A_InputOffset"] = (ushort)(cp.InputOffset + ((hardware.userEEPROM.Data[offset + 1] << 8) + hardware.userEEPROM.Data[offset]));
            hardware.dacs["A_VideoBalance"] = (ushort)(cp.VideoBalance);
            // This A_ADOffset value is overwritten further down by the range-specific calibration.
            hardware.dacs["A_ADOffset"] = (ushort)(cp.ADOffset + ((hardware.userEEPROM.Data[offset + 3] << 8) + hardware.userEEPROM.Data[offset + 2]));
            hardware.dacs["A_ThresholdTrigRef"] = (ushort)(cp.SignalThreshold);

            // AC coupling writes 0 and DC writes 1; termination is set to 1 whatever the
            // parameters say.
            hardware.FPGA.ADCCOUPLE = (byte)((cp.ACCoupled) ? 0 : 1);
            hardware.FPGA.A50TERM = 1;
            hardware.FPGA.AINRANGE = (byte)(cp.InputRangeDirect);

            //Now Load Offsets/FGain according to the Input Range
            switch (cp.InputRangeDirect)
            {
                case 0: offset = 0; break;
                case 1: offset = 2; break;
                case 2: offset = 4; break;
                case 3: offset = 6; break;
                default: offset = 0; break;
            }
            // Ranges 0..3 pick a 2-byte step inside each calibration table, and any other range
            // uses step 0. For example, range 2 reads A_FineGain from bytes 292/293 and A_ADOffset
            // from 300/301.
            hardware.dacs["A_FineGain"] = (ushort)((hardware.userEEPROM.Data[289 + offset] << 8) + hardware.userEEPROM.Data[288 + offset]);
            hardware.dacs["A_ADOffset"] = (ushort)(cp.ADOffset + ((hardware.userEEPROM.Data[297 + offset] << 8) + hardware.userEEPROM.Data[296 + offset]));
            // Channel C takes channel A's range step and ADOffset, from the tables at 324 and 332.
            hardware.dacs["C_FineGain"] = (ushort)((hardware.userEEPROM.Data[325 + offset] << 8) + hardware.userEEPROM.Data[324 + offset]);
            hardware.dacs["C_ADOffset"] = (ushort)(cp.ADOffset + ((hardware.userEEPROM.Data[333 + offset] << 8) + hardware.userEEPROM.Data[332 + offset]));


            //////////////////////////////////////////
            // Program Channel B
            cp = ap.ChanParams[1];

            offset = 84;

            hardware.dacs["B_InputOffset"] = (ushort)(cp.InputOffset + ((hardware.userEEPROM.Data[offset + 1] << 8) + hardware.userEEPROM.Data[offset]));
            hardware.dacs["B_VideoBalance"] = (ushort)(cp.VideoBalance);
            hardware.dacs["B_ADOffset"] = (ushort)(cp.ADOffset + ((hardware.userEEPROM.Data[offset + 3] << 8) + hardware.userEEPROM.Data[offset + 2]));
            hardware.dacs["B_ThresholdTrigRef"] = (ushort)(cp.SignalThreshold);

            hardware.FPGA.BDCCOUPLE = (byte)((cp.ACCoupled) ? 0 : 1);
            hardware.FPGA.B50TERM = 1;
            hardware.FPGA.BINRANGE = (byte)(cp.InputRangeDirect);

            //Now Load Offsets/FGain according to the Input Range
            switch (cp.InputRangeDirect)
            {
                case 0: offset = 0; break;
                case 1: offset = 2; break;
                case 2: offset = 4; break;
                case 3: offset = 6; break;
                default: offset = 0; break;
            }
            hardware.dacs["B_FineGain"] = (ushort)((hardware.userEEPROM.Data[307 + offset] << 8) + hardware.userEEPROM.Data[306 + offset]);
            hardware.dacs["B_ADOffset"] = (ushort)(cp.ADOffset + ((hardware.userEEPROM.Data[315 + offset] << 8) + hardware.userEEPROM.Data[314 + offset]));
            // Channel D follows channel B's range and ADOffset in the same way, from the tables at
            // 342 and 350.
            hardware.dacs["D_FineGain"] = (ushort)((hardware.userEEPROM.Data[343 + offset] << 8) + hardware.userEEPROM.Data[342 + offset]);
            hardware.dacs["D_ADOffset"] = (ushort)(cp.ADOffset + ((hardware.userEEPROM.Data[351 + offset] << 8) + hardware.userEEPROM.Data[350 + offset]));

            // Turn on all channels on regardless of mode, the priority logic inside the board will handle it.
            hardware.FPGA.AADSRC = 2;	//AINA
            hardware.FPGA.CADSRC = 2;	//AINC
            hardware.FPGA.BADSRC = 2;	//AINB
            hardware.FPGA.DADSRC = 2;	//AIND
            // The BNC reference is written only in BNC trigger mode; otherwise that DAC keeps its
            // previous value.
            if (ap.TriggerMode == eTriggerMode.BNC)
                hardware.dacs["BNCTriggerRef"] = (ushort)(ap.BNCThreshold);
        }

        protected override int Granularity
        {
            get
            {
                return 2;
            }
        }

        protected override int StartDivideFactor
        {
            get
            {
                return 2;
            }
        }

        protected override decimal SamplingRate(AcqParams_AL4108 ap)
        {
            // Example: InterpolationFactor 1 and SampleRateDivisor 1 give 200*1/(1+1) = 100.
            return 200.0M * ap.InterpolationFactor / (1 + ap.SampleRateDivisor);
        }

        /// <summary>
        /// Each sample takes two bytes, A then B. Sample i of A is read from Offset + 2*GranOff +
        /// 2*i, and B from the following byte. With Offset 0 and GranOff 1, sample 0 takes A from
        /// data[2] and B from data[3].
        /// </summary>
        protected override void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff, Result r, AcqParams_AL4108 ap, bool FullDownload)
        {
            // Copy data from unit in the data buffer to the ZalteRo
            // data structures.
            byte[] channelA = r.Waveforms[0].Data;
            r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
            // VideoRec selects waveform type 1, otherwise 0.
            r.Waveforms[0].WFType = (Waveform.eWFType)((ap.ChanParams[0].VideoRec) ? 1 : 0);

            byte[] channelB = r.Waveforms[1].Data;
            r.Waveforms[1].DataType = Waveform.eDataType.Signed8Bit;
            r.Waveforms[1].WFType = (Waveform.eWFType)((ap.ChanParams[1].VideoRec) ? 1 : 0);

           

            for (int i1 = 0; i1 < Len; i1++)
            {
                channelA[i1] = (byte)data[i1 * 2 + Offset + (GranOff * 2)];
                channelB[i1] = (byte)data[i1 * 2 + 1 + Offset + (GranOff * 2)];
            }

            // Send data from processing to ZalteRo

            for (int i1 = 0; i1 < r.Waveforms.Length; i1++)
            {
                // A full download reports AcqStart as the start, with WaveformStart extra samples
                // in front. Otherwise the start is AcqStart+WaveformStart with no extras. This
                // loop sets every waveform in the result, not just the two filled above.
                if (FullDownload)
                {
                    r.Waveforms[i1].FullWaveform = true;
                    r.Waveforms[i1].WaveformDataStartFromTrigger = ap.AcqStart;
                    r.Waveforms[i1].FWDExtraSamplesAtStart = ap.WaveformStart;
                }
                else
                {
                    r.Waveforms[i1].FullWaveform = false;
                    r.Waveforms[i1].WaveformDataStartFromTrigger = ap.AcqStart + ap.WaveformStart;
                    r.Waveforms[i1].FWDExtraSamplesAtStart = 0;
                }
            }
        }

        protected override Result BuildNewResult(AcqParams_AL4108 ap, int WaveformLength, int NumGates)
        {
            return new Result(ap, WaveformLength, 4, NumGates, 2);
        }

        /// <summary>
        /// Two bytes per sample, one per channel, matching the interleave read in
        /// ParseWaveformData.
        /// </summary>
        public override int NumBytesPerSample
        {
            get { return 2; }
        }
    }
}
