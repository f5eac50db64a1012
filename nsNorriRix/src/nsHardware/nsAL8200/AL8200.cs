/*
 * Adapts the AL212 driver to an 8-bit board with a single waveform. It creates HW_8200 hardware
 * and a constants set of 1 byte per sample, and sizes memory from the EEPROM. After each base
 * programming step it writes the extra FPGA fields this board has. Downloaded bytes are copied
 * straight into waveform 0 as signed 8-bit data. ProgramAcqParams and ProgramEncoderParams cast
 * their parameters to AcqParams_AL8200, so they need that type.
 */
using System;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL81G_LG;

namespace nsNorriRix.nsHardware.nsAL8200
{
    public class AL8200 : AL212
    {
        public HW_8200 AL8200_hardware;
        internal Constants_AL8200 Constants_8200;
        public AL8200(long BoardNumber)
            : this(BoardNumber, true)
        {
        }

        public AL8200(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
        }

        public AL8200(long BoardNumber, bool LoadRBF, eBaseRate_AL212 rate)
            : base(BoardNumber, LoadRBF, rate)
        {
        }

        public AL8200(long BoardNumber, eBaseRate_AL212 rate)
            : base(BoardNumber, rate)
        {
        }

        protected override void CreateHardware(long BoardNumber, bool LoadRBF, eBaseRate_AL212 rate)
        {
            LogMessage(tsMainTrace.TraceInfo, "Board " + BoardNumber, "Creating 8200");
            DisplayLogLevels();

            // Keeps hardware and AL8200_hardware pointing at the same HW_8200, so base code and
            // the 8200-only writes reach one device.
            hardware = AL8200_hardware = new HW_8200(BoardNumber, LoadRBF, rate);
        }

        protected override void CreateConstants()
        {
            Constants = Constants_8200 = new AL8200.Constants_AL8200();
            // EEPROM byte 15 is used as a power of two for the memory size, and only sizes above
            // 2^27 bytes replace the default. For example, a value of 30 gives 2^30 and is
            // applied, while 27 leaves the default.
            UInt32 _16GBSize = (UInt32)Math.Pow(2.0, hardware.userEEPROM.Data[15]);

            if (_16GBSize > (1 << 27)) // > 128MBytes
                this.Constants.SetAmountOfMemory(_16GBSize);
        }

        public override string BoardType
        {
            get
            {
                // Rev B boards report AL8250 and all others report AL8200.
                if (hardware.IsRevB_Board)
                    return "AL8250";

                return "AL8200";
            }
        }

        internal class Constants_AL8200 : Constants_AL212
        {
            public override int NumBytesPerSample
            {
                get { return 1; }
            }

            public override int SamplesPerDWord
            {
                get { return 4; }
            }

            public override int IntOffset_AR(int IntFactor)
            {
                // Only IntFactor values 1, 2, 4 and 8 are accepted here and in the two correction
                // tables below. Any other value throws exHardware, and factor 1 gives 0 in all
                // three tables.
                switch (IntFactor)
                {
                    case 1: return 0;
                    case 2: return 3;
                    case 4: return 3;
                    case 8: return 3;
                    default: throw new exHardware("<IntOffset_AR> Invalid IntFactor");
                }
            }

            public override int ILengthCorrection_SR(int IntFactor)
            {
                switch (IntFactor)
                {
                    case 1: return 0;
                    case 2: return 27;
                    case 4: return 61;
                    case 8: return 123;
                    default: throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
                }
            }

            /// <summary>
            /// For each factor above 1, this value is negative and one smaller in magnitude than
            /// the ILengthCorrection_SR value, for example -26 against 27.
            /// </summary>
            public override int ILengthCorrection2_SR(int IntFactor)
            {
                switch (IntFactor)
                {
                    case 1: return 0;
                    case 2: return -26;
                    case 4: return -60;
                    case 8: return -122;
                    default: throw new exHardware("<ILengthCorrection2_SR> Invalid IntFactor");
                }
            }
        }

        protected override void ProgramAcqParams(AcqParams_AL212 ap)
        {
            base.ProgramAcqParams(ap);
            // Runs after the base programming; the cast throws if ap is not an AcqParams_AL8200.
            AcqParams_AL8200 ap8200 = (AcqParams_AL8200)ap;
            this.AL8200_hardware.AL8200_FPGA.INTERNALTRIGGERDELAY = ap8200.InternalTriggerDelay;
            this.AL8200_hardware.AL8200_FPGA.SMCTRIGGERSKIP = 0;
            this.AL8200_hardware.AL8200_FPGA.SMCTRIGGERSKIP = ap8200.SMCTriggerSkip;
            // Boolean settings reach the FPGA as 1 for true and 0 for false.
            this.AL8200_hardware.AL8200_FPGA.WFDGFSF = (byte)(ap8200.WaveformRelFSF ? 1 : 0);
        }

        protected override void ProgramTGC(AcqParams_AL212 ap)
        {
            base.ProgramTGC(ap);
            // The unsynchronized TGC flag is taken from channel 0 only.
            this.AL8200_hardware.AL8200_FPGA.TGCRELSYNC = (byte)(ap.ChanParams[0].TGC.TGCRelUnsynchronized ? 1 : 0);
        }

        protected override void ProgramEncoderParams(AcqParams_AL212 ap)
        {
            base.ProgramEncoderParams(ap);
            this.hardware.FPGA.ENCTRIGEN = 0; // Disable Access to encoder settings register
            this.AL8200_hardware.AL8200_FPGA.ENCSWAPPINS = 1; // inverted logic (8 vs 16 bit motor controllers)

            // The 8200-specific encoder writes happen after ENCTRIGEN is cleared and before it is
            // set back to 1.
            AcqParams_AL8200 ap8200 = (AcqParams_AL8200)ap;
            this.AL8200_hardware.AL8200_FPGA.ENCENONZERO = (byte)(ap8200.EncEnOnZero ? 1 : 0);
            this.hardware.FPGA.ENCTRIGEN = 1; // Enable Access to encoder settings register

        }

        protected override void ParseWaveformData(byte[] data, int Offset, int Len, Result r, AcqParams_AL212 ap, bool FullDownload)
        {
            // Only waveform 0 receives samples: Len bytes are copied from data starting at Offset,
            // so Data0 must hold at least Len bytes. WFType is 1 when video is enabled on channel
            // 0, else 0.
            byte[] Data0 = r.Waveforms[0].Data;
            r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
            r.Waveforms[0].WFType = (Waveform.eWFType)(ap.ChanParams[0].VideoENA ? 1 : 0);
            for (int i = 0; i < Len; i++)
            {
                Data0[i] = data[i + Offset];
            }
            // A full download keeps AcqStart as the start from trigger and records WaveformStart
            // as extra leading samples. Otherwise the start is shifted by WaveformStart. For
            // example, AcqStart 100 and WaveformStart 20 give 100 and 20 in the first case and 120
            // and 0 in the second.
            for (int i = 0; i < r.Waveforms.Length; i++)
                if (FullDownload)
                {
                    r.Waveforms[i].FullWaveform = true;
                    r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart;
                    r.Waveforms[i].FWDExtraSamplesAtStart = ap.WaveformStart;
                }
                else
                {
                    r.Waveforms[i].FullWaveform = false;
                    r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart + ap.WaveformStart;
                    r.Waveforms[i].FWDExtraSamplesAtStart = 0;
                }
        }

        protected override Result BuildNewResult(AcqParams_AL212 ap, int WaveformLength, int NumGates)
        {
            return new Result(ap, WaveformLength, 4, NumGates, 1);
        }
    }
}
