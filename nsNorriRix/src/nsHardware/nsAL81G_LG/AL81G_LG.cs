/*
 * Extends the AL1G board with one linear-gate peak detector. Programming runs the base processing
 * setup first and then saves three delay-counter registers. It writes the reference source and
 * gate registers, loads the threshold increment between two transform-enable writes, and finally
 * restores the saved registers. Parsing lets the base read its part of the returned buffer. When
 * the linear gate is enabled, it then decodes a further 20-byte block into a gate result, puts it
 * in the last Gates slot and adds those bytes to the reported size.
 */
using System;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL1G;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL81G_LG
{
    public class AL81G_LG : AL1G
    {
        public HW_81G_LG AL81G_LG_hardware;

        /// <summary>
        /// Loads the RBF by default by passing true to the two-argument constructor.
        /// </summary>
        public AL81G_LG(Int64 BoardNumber)
            : this(BoardNumber, true)
        {
        }

        public AL81G_LG(Int64 BoardNumber, Boolean LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
        }

        /// <summary>
        /// Stores one hardware object in both fields, so base code that uses hardware and this
        /// class using AL81G_LG_hardware act on the same board.
        /// </summary>
        protected override void CreateHardware(Int64 BoardNumber, Boolean LoadRBF)
        {
            AL81G_LG_hardware = new HW_81G_LG(BoardNumber, LoadRBF);
            hardware = AL81G_LG_hardware;
        }

        #region "Properties"

        #region "Common"

        public override string BoardType { get { return ("AL81G_LG"); } }

        #endregion

        #endregion // Properties

        #region PARAMETER  FUNCTIONS

        protected override void ProgramProcessingSection(AcqParams_AL1G ap)
        {
            base.ProgramProcessingSection(ap);
            // Since the delay counter is shared with the LG, we have to cache it
            uint wd_off = hardware.FPGA.WDGOFF;
            uint wd_len = hardware.FPGA.WDGLEN;
            uint wd_na = hardware.FPGA.WDGNA;

            // program the peak detector hardware
            AcqParams_AL81G_LG apu = (AcqParams_AL81G_LG)ap;
            // Only peak detector 0 is programmed. The direct cast above throws
            // InvalidCastException if ap is not an AcqParams_AL81G_LG.
            LG_GateSetup g = apu.LG_Processing.LG_PeakDetector[0].LinearGate;
            //Set reference source

            switch ((Int32)(hardware.FPGA.NGPR)) // cached so that we dont actually issue reads (slow)
            {
                // NGPR picks which of the eight GPRS registers takes the reference source; NGPR 2
                // writes GPRS2, and a value outside 0 to 7 writes none of them.
                case 0: //NGPRS =0
                    {
                        hardware.FPGA.GPRS0 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 1: //NGPRS =1
                    {
                        hardware.FPGA.GPRS1 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 2: //NGPRS =2
                    {
                        hardware.FPGA.GPRS2 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 3: //NGPRS =3
                    {
                        hardware.FPGA.GPRS3 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 4: //NGPRS =4
                    {
                        hardware.FPGA.GPRS4 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 5: //NGPRS =5
                    {
                        hardware.FPGA.GPRS5 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 6: //NGPRS =6
                    {
                        hardware.FPGA.GPRS6 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
                case 7: //NGPRS =7
                    {
                        hardware.FPGA.GPRS7 = (byte)apu.LG_Processing.LG_PeakDetector[0].Reference;
                        break;
                    }
            }

            // program the gate on the sampled data
            hardware.FPGA.PDOFF = (uint)(g.Offset - 1);
            // The offset above is written one lower than the gate setting, so an Offset of 10 puts
            // 9 in PDOFF.
            hardware.FPGA.PDGLEN = (uint)g.Length;
            hardware.FPGA.PDTHRES = (ushort)g.Threshold;
            hardware.FPGA.PDMODEABS = (byte)((g.Absmode == true) ? 1 : 0);
            hardware.FPGA.PDMODEEN = (byte)((g.Enable == true) ? 1 : 0);
            // The encoder-logic flag is reached through AL81G_LG_FPGA, so it goes through
            // AL81G_LG_hardware rather than hardware.
            AL81G_LG_hardware.AL81G_LG_FPGA.LG_ENCLOGIC = (byte)((g.encoderLogic == true) ? 1 : 0);

            // program the processor transform enable
            hardware.FPGA.PDTRANS = 14;

            // program the threshold counter increment
            hardware.FPGA.PDOFF = (uint)g.increment;

            // set the high bit
            hardware.FPGA.PDGLEN = (uint)(g.increment >> 31);

            // enable the processor transform
            hardware.FPGA.PDTRANS = 15;

            //restore the cached values
            hardware.FPGA.WDGOFF = wd_off;
            hardware.FPGA.WDGLEN = wd_len;
            hardware.FPGA.WDGNA = wd_na;

        }

        /// <summary>
        /// Returns the base result, with the linear-gate result added when that gate is enabled; in
        /// that case SizeOfResult is the base byte count plus 20.
        /// </summary>
        protected override Result ParseReturnData(byte[] data, Int32 Offset, AcqParams_AL1G ap, out Int32 SizeOfResult)
        {
            Int32 count;
            Result r = base.ParseReturnData(data, Offset, ap, out count);
            // Marks where the extra block starts, relative to Offset, and later becomes the total
            // size.
            Int32 cn = count;
            // Number of extra start samples, removed from the gate's TOF values below.
            Int32 isess = ap.isExtraStartSamples_SR;

            AcqParams_AL81G_LG apu = (AcqParams_AL81G_LG)ap;

            if (apu.LG_Processing.LG_PeakDetector[0].LinearGate.Enable)
            {
                // Five 32-bit words, each built little-endian from four bytes, so the bytes 0x01
                // 0x02 0x03 0x04 give 0x04030201.
                UInt32[] raw = new UInt32[5];
                for (int i = 0; i < 5; i++)
                {
                    raw[i] = (UInt32)((data[cn + (i * 4) + 3 + Offset] << 24) +
                             (data[cn + (i * 4) + 2 + Offset] << 16) +
                             (data[cn + (i * 4) + 1 + Offset] << 8) +
                              data[cn + (i * 4) + Offset]);
                }

                HWGateResult g = new HWGateResult(raw);

                g.Enabled = true;
                LG_GateSetup gg = apu.LG_Processing.LG_PeakDetector[0].LinearGate;
                ProcessingSetup ps = apu.Processing;
                g.Name = gg.GateName;

                // The gate start is measured from a follower: its TOF if found, otherwise its
                // configured offset.
                int ReferenceValue = 0;
                switch (apu.LG_Processing.LG_PeakDetector[0].Reference)
                {
                    case eReference.FSF1:
                        {
                            if (r.Followers[0].Found)
                                ReferenceValue = r.Followers[0].TOF;
                            else
                                ReferenceValue = ps.Followers[0].Offset;
                            break;
                        }
                    case eReference.FSF2:
                        {
                            // When Followers[1] is not found and references the peak detect, it
                            // chains from Followers[0]. For example, Followers[0] not found with
                            // offset 100 and Followers[1] offset 30 give 130.
                            if (r.Followers[1].Found)
                                ReferenceValue = r.Followers[1].TOF;
                            else
                                if (ps.Followers[1].Reference == (int)eFollowerReference.PeakDetect)
                                {
                                    if (r.Followers[0].Found)
                                        ReferenceValue = r.Followers[0].TOF + ps.Followers[1].Offset;
                                    else
                                        ReferenceValue = ps.Followers[0].Offset + ps.Followers[1].Offset;
                                }
                                else
                                    ReferenceValue = ps.Followers[1].Offset;
                            break;
                        }
                    case eReference.FSF3:
                        {
                            if (r.Followers[2].Found)
                                ReferenceValue = r.Followers[2].TOF;
                            else
                                ReferenceValue = ps.Followers[2].Offset;
                            break;
                        }
                    case eReference.FSF4:
                        {
                            // Same chaining as FSF2, with Followers[3] resting on Followers[2].
                            if (r.Followers[3].Found)
                                ReferenceValue = r.Followers[3].TOF;
                            else
                                if (ps.Followers[3].Reference == (int)eFollowerReference.PeakDetect)
                                {
                                    if (r.Followers[2].Found)
                                        ReferenceValue = r.Followers[2].TOF + ps.Followers[3].Offset;
                                    else
                                        ReferenceValue = ps.Followers[2].Offset + ps.Followers[3].Offset;
                                }
                                else
                                    ReferenceValue = ps.Followers[3].Offset;
                            break;
                        }

                    default:
                        {
                            // Any other reference leaves the start at the gate offset minus the
                            // negative offset delay.
                            ReferenceValue = 0;
                            break;
                        }
                }
                // For example, a gate offset of 50, a reference of 130 and a NegativeOffsetDelay
                // of 20 give a start of 160.
                g.Start = gg.Offset + ReferenceValue - ps.NegativeOffsetDelay;
                g.Length = gg.Length;
                g.Threshold = gg.Threshold;
                g.ConsiderThreshold = gg.ConsiderThreshold;
                // Each TOF is reduced by the extra start samples only when it is larger than that
                // count; a value at or below it stays as decoded.
                if (g.TOFRE > isess) g.TOFRE -= isess;
                if (g.TOFFE > isess) g.TOFFE -= isess;
                if (g.TOFPP > isess) g.TOFPP -= isess;
                if (g.TOFNP > isess) g.TOFNP -= isess;

                // The gate result takes the last slot of the Gates array, the one that
                // LG_ProcessingSetup counts for the linear gate.
                r.Gates[r.Gates.Length - 1] = (HWGateResult)g;
                // Moves past the 20 bytes just decoded.
                cn += 5 * 4;
            }

            // Without the linear gate this is just the base count.
            SizeOfResult = cn;
            return (r);
        }

        //These overrides are needed to calculate the index, offset for each peak detector.
        public override int NumSPPeakDetectors
        {
            // The code in this class only reads LG_PeakDetector[0], which matches the single
            // detector reported here.
            get { return (1); }
        }

        #endregion // Parameter Functions
    }
}
