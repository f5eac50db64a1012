/*
 * Configures and reads out a four-channel digitizer board through the register, DAC and EEPROM
 * accessors of a HW_4108 object created at construction. An acquisition runs StartCollection, then
 * CollectFreeRunData, then StopCollection, and CollectData chains the three. StartCollection
 * validates a cloned parameter set and programs triggers, channels, processing gates, TGC, encoder
 * and record length. CollectFreeRunData sizes and runs one DMA transfer and splits it into
 * per-trigger Result records. validate, CalcDMASize and ParseReturnData must agree on one record
 * layout: interleaved samples, a marker dword, follower results and gate results. The Calc helpers
 * turn millivolt settings into DAC counts, partly from EEPROM calibration tables, and virtual
 * members let a subclass change granularity, sizes and parsing.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108 {
    /// <summary>
    /// Implements the board interface and reports its own processing capabilities through PC. This
    /// class keeps only numProcessedTriggers and the trace switches; every property read or write
    /// goes straight to FPGA registers or to the userEEPROM.Data array behind hardware.
    /// </summary>
    [Serializable()]
    public class AL4108 : IALBoard , IProcessingCaps {
        /// <summary>
        /// Assigned by CreateHardware in the constructor before any register access; every other
        /// member dereferences it.
        /// </summary>
        public HW_4108 hardware = null;
        /// <summary>
        /// Counts the triggers parsed since the last StartCollection. The verbose log in
        /// CollectFreeRunData subtracts it from the board's TRIGCNT to show how many triggers are
        /// still waiting on the board.
        /// </summary>
        private int numProcessedTriggers;
        /// <summary>
        /// Controls the general log messages; as a TraceSwitch, its level is read from the
        /// application's diagnostics configuration under the given name.
        /// </summary>
        public TraceSwitch tsMainTrace = new TraceSwitch("LORBERIOHardware", "LORBERIO Hardware");
        /// <summary>
        /// Controls dumps of raw DMA data: Info logs only the failing record around a bad marker,
        /// and Verbose logs whole buffers.
        /// </summary>
        public TraceSwitch tsDataTrace = new TraceSwitch("LORBERIOHardwareData", "LORBERIO Hardware Data");
        #region Constructor
        /// <summary>
        /// Passes LoadRBF = true to the full constructor.
        /// </summary>
        public AL4108(long BoardNumber) : this(BoardNumber, true) {
        }

        /// <summary>
        /// The order matters: the switch levels are reported before CreateHardware, while ADIMODE
        /// and the diagnostics read need hardware to exist. The Diagnostics string is built as an
        /// argument before LogMessage checks its flag, so construction always reads all test
        /// voltages and dumps the FPGA registers, even with tracing off.
        /// </summary>
        public AL4108(long BoardNumber, bool LoadRBF) {
            LogMessage(tsMainTrace.TraceInfo, String.Format("Board {0}", BoardNumber), "Creating 4108");
            DisplayLogLevels();
            CreateHardware(BoardNumber, LoadRBF);
            hardware.FPGA.ADIMODE = 0;
            LogMessage(tsMainTrace.TraceInfo, Diagnostics, "Diagnostics");
        }

        ~AL4108() {
        }
        /// <summary>
        /// This is virtual and called from the base constructor, so an override runs before the
        /// derived class's own constructor body and cannot rely on fields that body sets.
        /// </summary>
        protected virtual void CreateHardware(long BoardNumber, bool LoadRBF) {
            hardware = new HW_4108(BoardNumber, LoadRBF);
        }
        #endregion


        #region Interface
        /// <summary>
        /// Returns this board, since AL4108 implements IProcessingCaps itself.
        /// </summary>
        public IProcessingCaps PC {
            get {
                return this;
            }
        }

        public int SerialNumber {
            get {
                // Bytes 5 to 8 of the user EEPROM hold the serial number, least significant byte
                // first: 0x34, 0x12, 0x00, 0x00 gives 0x1234 = 4660. Byte 8 shifted left by 24 can
                // set the sign bit, which gives a negative int.
                int SerialNumber = (hardware.userEEPROM.Data[8] << 24) + (hardware.userEEPROM.Data[7] << 16) + (hardware.userEEPROM.Data[6] << 8) + hardware.userEEPROM.Data[5];
                return SerialNumber;
            }
        }
        /// <summary>
        /// Virtual. Here a subSystemID of 1 selects the name AL4108T and any other value selects
        /// AL4108; the result also heads the Diagnostics and burn-in reports.
        /// </summary>
        public virtual string BoardType {
            get {
                if (hardware.FPGA.subSystemID == 1)
                    return "AL4108T";
                else
                    return "AL4108";
            }
        }
        /// <summary>
        /// Cast to int from the register type; Diagnostics prints it as six hex digits.
        /// </summary>
        public int FPGAVersion {
            get {
                return (int)hardware.FPGA.FPGAVERSION;
            }
        }
        /// <summary>
        /// Read and written directly on the FPGA register object; nothing is cached here.
        /// </summary>
        public int OEMNumber {
            get {
                return hardware.FPGA.OEMNumber;
            }
            set {
                hardware.FPGA.OEMNumber = value;
            }
        }
        /// <summary>
        /// The setter truncates to ushort, so values outside 0..65535 wrap.
        /// </summary>
        public int subSystemID {
            get {
                return hardware.FPGA.subSystemID;
            }
            set {
                hardware.FPGA.subSystemID = (ushort)value;
            }
        }
        /// <summary>
        /// The setter truncates to Int16, so 40000 is stored as -25536 and reads back negative.
        /// </summary>
        public int subVendorID {
            get {
                return hardware.FPGA.subVendorID;
            }
            set {
                hardware.FPGA.subVendorID = (Int16)value;
            }
        }
        /// <summary>
        /// Stored little-endian in user EEPROM bytes 12 and 13.
        /// </summary>
        public int CustomerNumber {
            get {
                return hardware.userEEPROM.Data[12] + (hardware.userEEPROM.Data[13] << 8);
            }
            // Writing 300 stores 0x2C in byte 12 and 0x01 in byte 13, and also copies the value
            // into the FPGA's oldCustomerNumber. The byte casts drop any bits above 16.
            set {
                hardware.userEEPROM.Data[12] = (byte)(value & 0xff);
                hardware.userEEPROM.Data[13] = (byte)(value >> 8);
                hardware.FPGA.oldCustomerNumber = (ushort)value;
            }
        }
        /// <summary>
        /// These three dumps only forward to the FPGA object's text dumps; the full register dump
        /// is the last section of Diagnostics.
        /// </summary>
        public string DumpFPGARegs() {
            return hardware.FPGA.DumpRegsFull(true);
        }
        public string DumpPLXRegs() {
            return hardware.FPGA.PLXDumpRegs();
        }
        public string DumpPciConfig() {
            return hardware.FPGA.DumpPciConfig();
        }
        /// <summary>
        /// Builds a multi-line report with these sections: header, driver version, PLX type, serial
        /// and customer numbers, FPGA version, a PLL warning, fourteen labelled test voltages and a
        /// full register dump. Each ReadTestAD call goes to the board, so every read of this
        /// property makes fifteen ReadTestAD calls.
        /// </summary>
        public string Diagnostics {
            get {
                string s;

                s = this.BoardType + " Diagnostics\n";
                s += "------------------\n";

                // Takes the second comma-separated field of the FullName string, splitting into at
                // most four fields. A FullName with no comma would make index 1 throw.
                s = s + String.Format("LORBERIO_Hardware{0}\n\n", new Version().FullName().Split(new char[] { ',' }, 4)[1]);
                s = s + String.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());

                s = s + "Serial Number : " + this.SerialNumber.ToString() + "\n";
                s = s + "Customer #    : " + this.CustomerNumber.ToString() + "\n";
                s = s + "FPGA Version  : " + this.FPGAVersion.ToString("X6") + "\n";
                // The PLL line appears only when PLLSTATUS reads 0; a nonzero status adds nothing.
                if (hardware.FPGA.PLLSTATUS == 0)
                    s += "PLL Status  : UNLOCKED\n";

                s = s + "\n        Voltages\n";
                s = s + "----------------------------\n";

                // Test A/D channels 0 to 12 are listed in order, each formatted with one decimal
                // in a five-character field, so 12.03 prints as " 12.0".
                s = s + String.Format("+12V Bus supply         {0, 5:F1}V\n", hardware.ReadTestAD(0));
                s = s + String.Format("-12V Bus supply         {0, 5:F1}V\n", hardware.ReadTestAD(1));
                s = s + String.Format("+5.0V Bus supply        {0, 5:F1}V\n", hardware.ReadTestAD(2));
                s = s + String.Format("+3.3V Bus supply        {0, 5:F1}V\n", hardware.ReadTestAD(3));
                s = s + String.Format("+3.3V analog supply     {0, 5:F1}V\n", hardware.ReadTestAD(4));
                s = s + String.Format("+1.5V FPGA supply       {0, 5:F1}V\n", hardware.ReadTestAD(5));
                s = s + String.Format("+4.5V analog supply     {0, 5:F1}V\n", hardware.ReadTestAD(6));
                s = s + String.Format("-5.5V analog supply     {0, 5:F1}V\n", hardware.ReadTestAD(7));
                s = s + String.Format("+2.5V PCI and DDC       {0, 5:F1}V\n", hardware.ReadTestAD(8));
                s = s + String.Format("+2.5V DAC reference     {0, 5:F1}V\n", hardware.ReadTestAD(9));
                s = s + String.Format("+3.3V PLL supply        {0, 5:F1}V\n", hardware.ReadTestAD(10));
                s = s + String.Format("PLL tune voltage        {0, 5:F1}V\n", hardware.ReadTestAD(11));
                s = s + String.Format("A/D Common mode         {0, 5:F1}V\n", hardware.ReadTestAD(12));
                // Channel 13 is labelled by board revision: revision 0 reports it as the video
                // rectifier bias, and later revisions as the oscillator supply.
                if (hardware.FPGA.BoardRevision == 0) {
                    s = s + String.Format("Video rectifier bias    {0, 5:F1}V\n", hardware.ReadTestAD(13));
                } else {
                    s = s + String.Format("+3.3V oscillator supply {0, 5:F1}V\n", hardware.ReadTestAD(13));
                }
                hardware.ReadTestAD(15);

                s += "\n       FPGA Registers\n";
                s = s + "----------------------------\n";

                s = s + this.DumpFPGARegs();

                return s;
            }
        }

        /// <summary>
        /// Builds the same voltage table as Diagnostics, without the version, identity, PLL or
        /// register sections. It makes the same fifteen ReadTestAD calls.
        /// </summary>
        public string DiagnosticsBurnIn {
            get {
                string s;

                s = this.BoardType + " Burnin\n";
                s = s + "------------------\n";


                s = s + "\n        Voltages\n";
                s = s + "----------------------------\n";

                s = s + String.Format("+12V Bus supply         {0, 5:F1}V\n", hardware.ReadTestAD(0));
                s = s + String.Format("-12V Bus supply         {0, 5:F1}V\n", hardware.ReadTestAD(1));
                s = s + String.Format("+5.0V Bus supply        {0, 5:F1}V\n", hardware.ReadTestAD(2));
                s = s + String.Format("+3.3V Bus supply        {0, 5:F1}V\n", hardware.ReadTestAD(3));
                s = s + String.Format("+3.3V analog supply     {0, 5:F1}V\n", hardware.ReadTestAD(4));
                s = s + String.Format("+1.5V FPGA supply       {0, 5:F1}V\n", hardware.ReadTestAD(5));
                s = s + String.Format("+4.5V analog supply     {0, 5:F1}V\n", hardware.ReadTestAD(6));
                s = s + String.Format("-5.5V analog supply     {0, 5:F1}V\n", hardware.ReadTestAD(7));
                s = s + String.Format("+2.5V PCI and DDC       {0, 5:F1}V\n", hardware.ReadTestAD(8));
                s = s + String.Format("+2.5V DAC reference     {0, 5:F1}V\n", hardware.ReadTestAD(9));
                s = s + String.Format("+3.3V PLL supply        {0, 5:F1}V\n", hardware.ReadTestAD(10));
                s = s + String.Format("PLL tune voltage        {0, 5:F1}V\n", hardware.ReadTestAD(11));
                s = s + String.Format("A/D Common mode         {0, 5:F1}V\n", hardware.ReadTestAD(12));
                if (hardware.FPGA.BoardRevision == 0) {
                    s = s + String.Format("Video rectifier bias    {0, 5:F1}V\n", hardware.ReadTestAD(13));
                } else {
                    s = s + String.Format("+3.3V oscillator supply {0, 5:F1}V\n", hardware.ReadTestAD(13));
                }
                hardware.ReadTestAD(15);

                return s;
            }
        }
        #endregion

        #region IProcessingCaps Members

        /// <summary>
        /// Fixed at four, matching the four follower register sets that ProgramProcessingSection
        /// writes and the four follower dwords that ParseReturnData reads.
        /// </summary>
        public int NumFollowers {
            get {
                return 4;
            }
        }

        /// <summary>
        /// Read from the FPGA's NGPR register on each access, so the count is reported by the FPGA
        /// rather than fixed in code.
        /// </summary>
        public int NumPeakDetectors {
            get {
                return this.hardware.FPGA.NGPR;
            }
        }

        public int NumSPPeakDetectors {
            get {
                return this.hardware.FPGA.NSPR;
            }
        }

        /// <summary>
        /// Cast from the PDGATENUM register on each access.
        /// </summary>
        public int NumGatesPerPeakDetector {
            get {
                return (int)this.hardware.FPGA.PDGATENUM;
            }

        }
        #endregion


        #region Util
        /// <summary>
        /// Converts millivolts to input-offset counts at 0.172 mV per count, truncating toward
        /// zero: 10 mV gives 58 and -10 mV gives -58. CalcThresholdTriggerRange uses the same
        /// factor to turn counts back into millivolts.
        /// </summary>
        public int CalcInputOffset(int mV) {
            return (int)(((double)mV) / 0.172);
        }

        /// <summary>
        /// Returns a 12-bit DAC value for the BNC trigger level, clamped to 0..4095. The formula
        /// depends on board revision.
        /// </summary>
        public int CalcBNCTriggerRange(int mV) {
            int bnc = 0;

            if (hardware.FPGA.BoardRevision == 0) {
                // For revision 0 the count falls as mV rises and is 2048 at 0 mV. For example,
                // 1000 mV gives 2048 - (int)(2048 * 1000 / 8070) = 2048 - 253 = 1795.
                bnc = 2048 - (int)(2048 * ((double)mV / 8070.0));
            } else {


                // For later revisions the count rises by about one per 3 mV. 1000 mV gives 2048 +
                // 333 = 2381, and -1000 mV gives 1715, since integer division truncates toward
                // zero.
                bnc = 2048 + (int)(mV / 3);

            }

            // Clamping holds out-of-range requests at the DAC's ends instead of letting them wrap.
            // For example, 7000 mV on a later revision would give 4381 and is held at 4095.
            if (bnc < 0)
                bnc = 0;
            if (bnc > 4095)
                bnc = 4095;

            return bnc;
        }

        /// <summary>
        /// Maps a threshold in millivolts to a 12-bit DAC value relative to the channel's input
        /// offset and input range. The value is 2048 when the threshold equals the applied offset,
        /// and a difference of one whole inRange_mV moves it by 3476 counts.
        /// </summary>
        public int CalcThresholdTriggerRange(int Thres_mV, int inOffset_cnt, double inRange_mV) {
            // The offset counts are turned back into mV with the CalcInputOffset factor, so both
            // sides of the difference are in mV.
            double appliedInputOffset = ((double)inOffset_cnt) * 0.172;
            // Example: Thres_mV 500, offset 0 counts and range 1000 mV give 2048 - (int)(0.5 *
            // 3476) = 2048 - 1738 = 310. A threshold above the offset lowers the value, and
            // results are clamped to 0..4095.
            int threshDac = 2048 - (int)(((double)(Thres_mV - appliedInputOffset)) / ((double)inRange_mV) * 3476.0);
            if (threshDac > 4095)
                threshDac = 4095;
            else if (threshDac < 0)
                threshDac = 0;
            return threshDac;
        }

        /// <summary>
        /// Interpolates the gain DAC setting for a requested full-scale range from seven EEPROM
        /// calibration points at 2000, 1000, 500, 200, 100, 50 and 20 mV. Throws exHardware for any
        /// mV outside 20..2000.
        /// </summary>
        public short CalcInputRange(int chan, int mV, bool VideoRec) {
            short[] ctc = new short[7];
            short[] ranges = new short[] { 2000, 1000, 500, 200, 100, 50, 20 };
            // Each channel has a 68-byte EEPROM block starting at byte 16, giving bases 16, 84,
            // 152 and 220 for channels 0 to 3; ProgramChannelParams uses the same bases. VideoRec
            // selects a second table 18 bytes further on.
            int baseAddr = 16 + (68 * (chan)) + (VideoRec ? 18 : 0);
            int i;

            for (i = 0; i < 7; i++) {
                // Point i is a little-endian 16-bit value at block offset 6 + 2i, so for channel 0
                // without VideoRec the seven points occupy bytes 22 to 35. The cast to short makes
                // stored values above 0x7FFF negative.
                ctc[i] = (short)((hardware.userEEPROM.Data[baseAddr + 7 + (i * 2)] << 8) + hardware.userEEPROM.Data[baseAddr + 6 + (i * 2)]);
            }

            // The range check keeps the search below from running past either end of the table.
            if (mV > ranges[0] || mV < ranges[6])
                throw new exHardware("Invalid InputRange");

            // Walks from the 20 mV end toward 2000 mV and stops at the first table range not below
            // mV. For example, 300 mV stops at idx 2 (500 mV), with idx + 1 (200 mV) as the lower
            // neighbour.
            int idx = 6;
            while (mV > ranges[idx]) {
                idx--;
                if (idx < 0)
                    throw new exHardware("index reduced to below zero in CalcInputRange");
            }

            // An exact table range returns its stored point. Only values strictly between two
            // ranges are interpolated, which also keeps idx + 1 inside the array.
            if (mV == ranges[idx])
                return ctc[idx];
            else {
                double x1 = ranges[idx + 1];
                double x0 = ranges[idx];
                double y1 = ctc[idx + 1];
                double y0 = ctc[idx];

                // The interpolation is linear in the logarithm of mV, giving y1 at x1 and y0 at
                // x0. With y0 = 1000 at 500 mV and y1 = 2000 at 200 mV, 300 mV gives A = -1000 /
                // ln(0.4) = 1091.4 and 2000 - 1091.4 * ln(1.5) = 1557.5, which truncates to 1557.
                double A = (y0 - y1) / (Math.Log(x1 / x0));
                short value = (short)(y1 - A * (Math.Log((double)mV / x1)));
                return value;
            }
        }

        /// <summary>
        /// Looks up the video-balance DAC value the same way as CalcInputRange, from a second set
        /// of seven points 18 bytes after that routine's table. Unlike CalcInputRange, it
        /// interpolates linearly in mV rather than in its logarithm.
        /// </summary>
        public short CalcVideoBalance(int chan, int mV, bool VideoRec) {
            short[] ctc = new short[7];
            short[] ranges = new short[] { 2000, 1000, 500, 200, 100, 50, 20 };
            int baseAddr = 16 + (68 * (chan)) + (VideoRec ? 18 : 0);
            int i;

            for (i = 0; i < 7; i++) {
                // For channel 0 without VideoRec, the points occupy bytes 40 to 53.
                ctc[i] = (short)((hardware.userEEPROM.Data[baseAddr + 7 + 18 + (i * 2)] << 8) + hardware.userEEPROM.Data[baseAddr + 6 + 18 + (i * 2)]);
            }

            if (mV > ranges[0] || mV < ranges[6])
                throw new exHardware("Invalid InputRange");

            int idx = 6;
            while (mV > ranges[idx]) {
                idx--;
                if (idx < 0)
                    throw new exHardware("index reduced to below zero in CalcVideoBalance");
            }

            if (mV == ranges[idx])
                return ctc[idx];
            else {
                double x1 = ranges[idx + 1];
                double x0 = ranges[idx];
                double y1 = ctc[idx + 1];
                double y0 = ctc[idx];

                // A is the slope and B the intercept of the line through (x1, y1) and (x0, y0).
                // With y0 = 1000 at 500 mV and y1 = 2000 at 200 mV, A = -3.333 and B = 2666.7, so
                // 300 mV gives 1666.7, which truncates to 1666.
                double A = (y0 - y1) / (x0 - x1);
                double B = y1 - x1 * (y0 - y1) / (x0 - x1);
                short value = (short)(A * mV + B);
                return value;
            }
        }

        #endregion
        #region Acq Routines
        /// <summary>
        /// Maps between trigger modes and the FPGA routing registers. The getter recovers only the
        /// TRIGSRC class, so ManualSoftware and SoftwareSMCOutDisable read back as Software,
        /// SMC_Sync as SMC, and every BNC variant as BNC. TRIGSRC values above 4 read back as
        /// Undefined.
        /// </summary>
        private eTriggerMode TriggerSource {
            get {
                switch (hardware.FPGA.TRIGSRC) {
                    case 0:
                        return eTriggerMode.Software;
                    case 1:
                        return eTriggerMode.SMC;
                    case 2:
                        return eTriggerMode.BNC;
                    case 3:
                        return eTriggerMode.Encoder;
                    case 4:
                        return eTriggerMode.Threshold;
                    default:
                        return eTriggerMode.Undefined;
                }
            }

            // Each listed mode writes TRIGSRC, BNCSRC, BNCOUTEN, BNCOUT, BNCTERM, SMCSRC, SMCOUT
            // and SMCPOL. The four BNC modes skip BNCPOL, which keeps its previous value.
            set {
                switch (value) {
                    case eTriggerMode.Software:
                    // ManualSoftware programs exactly the same registers as Software.
                    case eTriggerMode.ManualSoftware:
                        hardware.FPGA.TRIGSRC = 0;
                        hardware.FPGA.BNCSRC = 7;
                        hardware.FPGA.BNCOUTEN = 1;
                        hardware.FPGA.BNCOUT = 3;
                        hardware.FPGA.BNCPOL = 1;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 7;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    // Same as Software, except that SMCOUT is 0 instead of 3.
                    case eTriggerMode.SoftwareSMCOutDisable:
                        hardware.FPGA.TRIGSRC = 0;
                        hardware.FPGA.BNCSRC = 7;
                        hardware.FPGA.BNCOUTEN = 1;
                        hardware.FPGA.BNCOUT = 3;
                        hardware.FPGA.BNCPOL = 1;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 7;
                        hardware.FPGA.SMCOUT = 0;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    // SMC and SMC_Sync differ only in BNCSRC: 1 here and 7 in SMC_Sync.
                    case eTriggerMode.SMC:
                        hardware.FPGA.TRIGSRC = 1;
                        hardware.FPGA.BNCSRC = 1;
                        hardware.FPGA.BNCOUTEN = 1;
                        hardware.FPGA.BNCOUT = 3;
                        hardware.FPGA.BNCPOL = 1;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 0;
                        hardware.FPGA.SMCOUT = 0;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    case eTriggerMode.SMC_Sync:
                        hardware.FPGA.TRIGSRC = 1;
                        hardware.FPGA.BNCSRC = 7;
                        hardware.FPGA.BNCOUTEN = 1;
                        hardware.FPGA.BNCOUT = 3;
                        hardware.FPGA.BNCPOL = 1;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 0;
                        hardware.FPGA.SMCOUT = 0;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    // The BNC modes turn the BNC output off (BNCOUTEN 0, BNCOUT 0), and all but
                    // BNC_wSMC_Enable set BNCTERM to 1. They differ in SMCSRC: 2 here, 7 for
                    // BNC_Sync, 3 for BNC_QTRIGtoSMC and 5 for BNC_wSMC_Enable.
                    case eTriggerMode.BNC:
                        hardware.FPGA.TRIGSRC = 2;
                        hardware.FPGA.BNCSRC = 0;
                        hardware.FPGA.BNCOUTEN = 0;
                        hardware.FPGA.BNCOUT = 0;
                        hardware.FPGA.BNCTERM = 1;
                        hardware.FPGA.SMCSRC = 2;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    case eTriggerMode.BNC_Sync:
                        hardware.FPGA.TRIGSRC = 2;
                        hardware.FPGA.BNCSRC = 0;
                        hardware.FPGA.BNCOUTEN = 0;
                        hardware.FPGA.BNCOUT = 0;
                        hardware.FPGA.BNCTERM = 1;
                        hardware.FPGA.SMCSRC = 7;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    case eTriggerMode.Encoder:
                        hardware.FPGA.TRIGSRC = 3;
                        hardware.FPGA.BNCSRC = 7;
                        hardware.FPGA.BNCOUTEN = 1;
                        hardware.FPGA.BNCOUT = 3;
                        hardware.FPGA.BNCPOL = 1;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 7;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    case eTriggerMode.Threshold:
                        hardware.FPGA.TRIGSRC = 4;
                        hardware.FPGA.BNCSRC = 4;
                        hardware.FPGA.BNCOUTEN = 1;
                        hardware.FPGA.BNCOUT = 3;
                        hardware.FPGA.BNCPOL = 1;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 4;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    case eTriggerMode.BNC_QTRIGtoSMC:
                        hardware.FPGA.TRIGSRC = 2;
                        hardware.FPGA.BNCSRC = 0;
                        hardware.FPGA.BNCOUTEN = 0;
                        hardware.FPGA.BNCOUT = 0;
                        hardware.FPGA.BNCTERM = 1;
                        hardware.FPGA.SMCSRC = 3;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    // StartCollection replaces this SMCSRC of 5 with 6 once acquisition is
                    // enabled, and StopCollection turns 6 back into 5.
                    case eTriggerMode.BNC_wSMC_Enable:
                        hardware.FPGA.TRIGSRC = 2;
                        hardware.FPGA.BNCSRC = 0;
                        hardware.FPGA.BNCOUTEN = 0;
                        hardware.FPGA.BNCOUT = 0;
                        hardware.FPGA.BNCTERM = 0;
                        hardware.FPGA.SMCSRC = 5;
                        hardware.FPGA.SMCOUT = 3;
                        hardware.FPGA.SMCPOL = 1;
                        break;

                    // Advanced, Undefined and any other mode write nothing here; ProgramAcqParams
                    // sets the Advanced registers itself.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Splits the corrected start into a coarse count of 64-sample blocks and a fine delay
        /// within the block, sizes the coarse acquisition in blocks, and programs the multi-trigger
        /// count and holdoff. It expects validated parameters, since CorrectedStart and
        /// CorrectedAcqLength are set by validate.
        /// </summary>
        protected virtual void ProgramAcqLength(AcqParams_AL4108 ap) {
            // The divisor register counts from 0, so divisor 0 means every sample and the sample
            // span is length * (divisor + 1).
            int sampleRate = ap.SampleRateDivisor + 1;
            int length = ap.CorrectedAcqLength;
            bool pretrigger = ap.PreTrigger;
            int startL3 = 0;
            int LessL2Length = 0;
            byte fpd = 0;

            int MTCount = ap.MultiTriggerCount;
            int MTHoldoff = ap.MultiTriggerHoldoff;


            // In pretrigger mode the fine delay is counted from the other end of the block. For
            // example, CorrectedStart 200 gives 200 % 64 = 8, so fpd = 55 and startL3 = 3.
            if (pretrigger) {
                fpd = (byte)(63 - ap.CorrectedStart % 64);
                startL3 = ap.CorrectedStart / 64 + 0;
                // The coarse length is the sample span plus the fine delay, 127 and 16 extra
                // samples per divisor step, rounded down to whole 64-sample blocks.
                LessL2Length = (length * sampleRate + fpd + 127 + 16 * (sampleRate)) / 64;
                // In pretrigger mode the coarse length is raised to at least startL3 + 2, which
                // keeps it past the coarse start.
                if (LessL2Length <= startL3 + 1)
                    LessL2Length = startL3 + 2;
            }
            else {
                // Post-trigger example: divisor 0, length 1000 and CorrectedStart 200 give fpd 8,
                // startL3 3 and LessL2Length (1000 + 8 + 127 + 16) / 64 = 17.
                fpd = (byte)(ap.CorrectedStart % 64);
                startL3 = ap.CorrectedStart / 64;
                LessL2Length = (length * sampleRate + fpd + 127 + 16 * (sampleRate)) / 64;
            }

            #region Apply to board
            hardware.FPGA.PRETRIGGER = (byte)(pretrigger ? 1 : 0);

            // Write Config registers
            hardware.FPGA.FPOSTDELAY = fpd;
            hardware.FPGA.CPOSTDELAY = (uint)startL3;
            hardware.FPGA.CACQLEN = (uint)LessL2Length;
            // ACQLEN holds the sample span minus 2, which is 998 for the example above.
            hardware.FPGA.ACQLEN = (uint)(length * sampleRate - 2);
            hardware.FPGA.WDGOFF = (uint)ap.WaveformStart;
            hardware.FPGA.WDGLEN = (uint)ap.WaveformLength;
            hardware.FPGA.WDGNA = (uint)ap.FullWaveFormDownloads;
            // NUMWF is 512 * 1024 divided by LessL2Length + 1, so 524288 / 18 = 29127 for the
            // example.
            hardware.FPGA.NUMWF = (uint)((512 * 1024) / (LessL2Length + 1));
            // With a holdoff, a count of 0 is treated as 1, and the holdoff is raised to at least
            // 32 * (startL3 + LessL2Length + 3) + 10, which is 746 for the example. Without a
            // holdoff, the count is forced to 1.
            if (ap.MultiTriggerHoldoff > 0) {
                if (ap.MultiTriggerCount == 0)
                    MTCount = 1;
                if (ap.MultiTriggerHoldoff < (32 * (startL3 + LessL2Length + 3) + 10))
                    MTHoldoff = 32 * (startL3 + LessL2Length + 3) + 10;
            }
            else {
                MTCount = 1;
            }
            // Both registers take the value minus an offset: count 1 is written as MTCNT 0, and
            // holdoff 746 as MTHOLDOFF 744.
            hardware.FPGA.MTCNT = (byte)(MTCount - 1);
            hardware.FPGA.MTHOLDOFF = (uint)(MTHoldoff - 2);
            #endregion
        }

        /// <summary>
        /// Programs each of the four channels' DACs and front-end registers from ChanParams[0..3],
        /// adding factory calibration words from the user EEPROM to the user's offsets. Every
        /// EEPROM word is two bytes, low byte first.
        /// </summary>
        protected virtual void ProgramChannelParams(AcqParams_AL4108 ap) {
            ChanParams_AL4108 cp;
            int offset;

            #region Chan A
            cp = ap.ChanParams[0];

            // Input Offset
            offset = 16; //0x10
            // The input offset DAC is the user InputOffset plus the calibration word at bytes
            // 16/17. With 10 counts and bytes 0x00, 0x08 it is 10 + 2048 = 2058, and any sum
            // outside 0..65535 wraps on the UInt16 cast.
            hardware.dacs["A_InputOffset"] = (UInt16)(cp.InputOffset + (hardware.userEEPROM.Data[offset + 1] << 8) + hardware.userEEPROM.Data[offset]);
            // VideoBalance and SignalThreshold go to their DACs as given, with no calibration word
            // added.
            hardware.dacs["A_VideoBalance"] = (UInt16)cp.VideoBalance;
            hardware.dacs["A_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

            // The coupling register is the inverse of the flag: ACCoupled true writes 0, and false
            // writes 1.
            hardware.FPGA.ADCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
            hardware.FPGA.A50TERM = (byte)(cp.Term50Ohm ? 1 : 0);
            hardware.FPGA.AADSRC = (byte)cp.Source;

            // Gain
            byte prevRange = hardware.FPGA.AINRANGE;
            // The range register is written, followed by a 1 ms pause, only when the requested
            // range differs from the register's current value, so an unchanged range costs no
            // delay.
            if ((byte)cp.InputRangeDirect != prevRange) {
                hardware.FPGA.AINRANGE = (byte)cp.InputRangeDirect;
                Thread.Sleep(1);
            }

            // Source 2 picks per-range calibration. Ranges 0 to 3 use words 0 to 3 of the gain
            // table at byte 68 and the offset table at byte 76, and any other range uses word 0.
            // For example, range 2 reads its gain from bytes 72/73.
            if (cp.Source == 2) {
                int range = (int)cp.InputRangeDirect;

                switch (range) {
                    case 0:	//2.0
                        offset = 0;
                        break;
                    case 1: //1.0
                        offset = 2;
                        break;
                    case 2: //0.5
                        offset = 4;
                        break;
                    case 3: //0.2
                        offset = 6;
                        break;
                    default:
                        offset = 0;
                        break;
                }

                hardware.dacs["A_FineGain"] = (UInt16)((hardware.userEEPROM.Data[68 + 1 + offset] << 8) + hardware.userEEPROM.Data[68 + offset]);
                hardware.dacs["A_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[76 + 1 + offset] << 8) + hardware.userEEPROM.Data[76 + offset]);
            }
            else if (cp.Source == 1) {
                // Source 1 and the remaining sources each use single fixed words: gain at 38/39 or
                // 20/21, and A/D offset at 36/37 or 18/19.
                hardware.dacs["A_FineGain"] = (UInt16)((hardware.userEEPROM.Data[39] << 8) + hardware.userEEPROM.Data[38]);
                hardware.dacs["A_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[37] << 8) + hardware.userEEPROM.Data[36]);
            }
            else {
                hardware.dacs["A_FineGain"] = (UInt16)((hardware.userEEPROM.Data[20 + 1] << 8) + hardware.userEEPROM.Data[20]);
                hardware.dacs["A_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[18 + 1] << 8) + hardware.userEEPROM.Data[18]);
            }
            #endregion
            #region Chan B

            // Channel B repeats channel A's steps with its block at 84, per-range tables at 136
            // and 144, and fixed words at 104 to 107 or 86 to 89.
            cp = ap.ChanParams[1];

            // Input Offset
            offset = 84;
            hardware.dacs["B_InputOffset"] = (UInt16)(cp.InputOffset + (hardware.userEEPROM.Data[offset + 1] << 8) + hardware.userEEPROM.Data[offset]);
            hardware.dacs["B_VideoBalance"] = (UInt16)cp.VideoBalance;
            hardware.dacs["B_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

            hardware.FPGA.BDCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
            hardware.FPGA.B50TERM = (byte)(cp.Term50Ohm ? 1 : 0);
            hardware.FPGA.BADSRC = (byte)cp.Source;

            // Gain
            prevRange = hardware.FPGA.BINRANGE;
            if ((byte)cp.InputRangeDirect != prevRange) {
                hardware.FPGA.BINRANGE = (byte)cp.InputRangeDirect;
                Thread.Sleep(1);
            }
            hardware.FPGA.BINRANGE = (byte)cp.InputRangeDirect;

            if (cp.Source == 2) {
                switch (cp.InputRangeDirect) {
                    case 0:	//2.0
                        offset = 0;
                        break;
                    case 1: //1.0
                        offset = 2;
                        break;
                    case 2: //0.5
                        offset = 4;
                        break;
                    case 3: //0.2
                        offset = 6;
                        break;
                    default:
                        offset = 0;
                        break;
                }

                hardware.dacs["B_FineGain"] = (UInt16)((hardware.userEEPROM.Data[136 + 1 + offset] << 8) + hardware.userEEPROM.Data[136 + offset]);
                hardware.dacs["B_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[144 + 1 + offset] << 8) + hardware.userEEPROM.Data[144 + offset]);
            }
            else if (cp.Source == 1) {
                hardware.dacs["B_FineGain"] = (UInt16)((hardware.userEEPROM.Data[107] << 8) + hardware.userEEPROM.Data[106]);
                hardware.dacs["B_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[105] << 8) + hardware.userEEPROM.Data[104]);
            }
            else {
                hardware.dacs["B_FineGain"] = (UInt16)((hardware.userEEPROM.Data[88 + 1] << 8) + hardware.userEEPROM.Data[88]);
                hardware.dacs["B_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[86 + 1] << 8) + hardware.userEEPROM.Data[86]);
            }
            #endregion
            #region Chan C

            // Channels C and D have no range register or per-range tables here. Source 1 uses
            // fixed words (172 to 175 for C, 240 to 243 for D), and other sources use the words 2
            // to 5 bytes into the channel block.
            cp = ap.ChanParams[2];

            // Input Offset
            offset = 152;
            hardware.dacs["C_InputOffset"] = (UInt16)(cp.InputOffset + (hardware.userEEPROM.Data[offset + 1] << 8) + hardware.userEEPROM.Data[offset]);
            hardware.dacs["C_VideoBalance"] = (UInt16)cp.VideoBalance;
            hardware.dacs["C_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

            // Gain
            if (cp.Source == 1) {
                hardware.dacs["C_FineGain"] = (UInt16)((hardware.userEEPROM.Data[175] << 8) + hardware.userEEPROM.Data[174]);
                hardware.dacs["C_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[173] << 8) + hardware.userEEPROM.Data[172]);
            }
            else {
                hardware.dacs["C_FineGain"] = (UInt16)((hardware.userEEPROM.Data[offset + 5] << 8) + hardware.userEEPROM.Data[offset + 4]);
                hardware.dacs["C_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[offset + 3] << 8) + hardware.userEEPROM.Data[offset + 2]);
            }

            hardware.FPGA.CDCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
            hardware.FPGA.C50TERM = (byte)(cp.Term50Ohm ? 1 : 0);
            hardware.FPGA.CADSRC = (byte)cp.Source;
            #endregion
            #region Chan D
            cp = ap.ChanParams[3];

            // Input Offset
            offset = 220; //0xdc
            hardware.dacs["D_InputOffset"] = (UInt16)(cp.InputOffset + (hardware.userEEPROM.Data[offset + 1] << 8) + hardware.userEEPROM.Data[offset]);
            hardware.dacs["D_VideoBalance"] = (UInt16)cp.VideoBalance;
            hardware.dacs["D_ThresholdTrigRef"] = (UInt16)(cp.SignalThreshold);

            // Gain
            if (cp.Source == 1) {
                hardware.dacs["D_FineGain"] = (UInt16)((hardware.userEEPROM.Data[243] << 8) + hardware.userEEPROM.Data[242]);
                hardware.dacs["D_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[241] << 8) + hardware.userEEPROM.Data[240]);
            }
            else {
                hardware.dacs["D_FineGain"] = (UInt16)((hardware.userEEPROM.Data[offset + 5] << 8) + hardware.userEEPROM.Data[offset + 4]);
                hardware.dacs["D_ADOffset"] = (UInt16)(cp.ADOffset + (hardware.userEEPROM.Data[offset + 3] << 8) + hardware.userEEPROM.Data[offset + 2]);
            }

            // The BNC trigger DAC is written only for BNC and BNC_Sync; the other modes, including
            // the other BNC variants, leave its previous value.
            if (ap.TriggerMode == eTriggerMode.BNC || ap.TriggerMode == eTriggerMode.BNC_Sync) {
                hardware.dacs["BNCTriggerRef"] = (UInt16)ap.BNCThreshold;
            }

            hardware.FPGA.DDCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
            hardware.FPGA.D50TERM = (byte)(cp.Term50Ohm ? 1 : 0);
            hardware.FPGA.DADSRC = (byte)cp.Source;
            #endregion

        }


        /// <summary>
        /// Copies the threshold-trigger settings to the FPGA: the enables for two logic
        /// expressions, the edge polarity and the source, then a mask bit and a polarity bit for
        /// each channel A to D in each expression. Each flag becomes 1 for true and 0 for false.
        /// </summary>
        protected virtual void ProgramThresholdParams(AcqParams_AL4108 ap) {
            hardware.FPGA.TCRLE1E = (byte)(ap.ThresholdTriggerSettings.LogicExp1Enable ? 1 : 0);
            hardware.FPGA.TCRLE2E = (byte)(ap.ThresholdTriggerSettings.LogicExp2Enable ? 1 : 0);
            hardware.FPGA.TCRPOL = (byte)(ap.ThresholdTriggerSettings.EdgePol ? 1 : 0);
            hardware.FPGA.TCRSRC = (byte)ap.ThresholdTriggerSettings.Source;

            hardware.FPGA.TLE1AMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Mask_A ? 1 : 0);
            hardware.FPGA.TLE1APOL = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Pol_A ? 1 : 0);

            hardware.FPGA.TLE1BMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Mask_B ? 1 : 0);
            hardware.FPGA.TLE1BPOL = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Pol_B ? 1 : 0);

            hardware.FPGA.TLE1CMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Mask_C ? 1 : 0);
            hardware.FPGA.TLE1CPOL = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Pol_C ? 1 : 0);

            hardware.FPGA.TLE1DMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Mask_D ? 1 : 0);
            hardware.FPGA.TLE1DPOL = (byte)(ap.ThresholdTriggerSettings.LogicExp1.Pol_D ? 1 : 0);

            hardware.FPGA.TLE2AMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Mask_A ? 1 : 0);
            hardware.FPGA.TLE2APOL = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Pol_A ? 1 : 0);

            hardware.FPGA.TLE2BMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Mask_B ? 1 : 0);
            hardware.FPGA.TLE2BPOL = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Pol_B ? 1 : 0);

            hardware.FPGA.TLE2CMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Mask_C ? 1 : 0);
            hardware.FPGA.TLE2CPOL = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Pol_C ? 1 : 0);

            hardware.FPGA.TLE2DMASK = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Mask_D ? 1 : 0);
            hardware.FPGA.TLE2DPOL = (byte)(ap.ThresholdTriggerSettings.LogicExp2.Pol_D ? 1 : 0);
        }

        /// <summary>
        /// Uses each channel's InputRange both as the CorrectedGains argument and as that channel's
        /// range byte for SetTGC. When ApplyFilter is off, the caller's GainProfile array is passed
        /// unchanged. Mode, gate start and holdoff come from channel A's TGC settings only, and are
        /// passed once in the single SetTGC call.
        /// </summary>
        private void ProgramTGC(AcqParams_AL4108 ap) {
            short AInputRange = (short)ap.ChanParams[0].InputRange;
            short BInputRange = (short)ap.ChanParams[1].InputRange;
            short CInputRange = (short)ap.ChanParams[2].InputRange;
            short DInputRange = (short)ap.ChanParams[3].InputRange;

            short[] A_TGC = ap.ChanParams[0].TGC.GainProfile;
            short[] B_TGC = ap.ChanParams[1].TGC.GainProfile;
            short[] C_TGC = ap.ChanParams[2].TGC.GainProfile;
            short[] D_TGC = ap.ChanParams[3].TGC.GainProfile;

            short[] correctA_TGC = (ap.ChanParams[0].TGC.ApplyFilter) ? hardware.CorrectedGains(AInputRange, A_TGC) : A_TGC;
            short[] correctB_TGC = (ap.ChanParams[1].TGC.ApplyFilter) ? hardware.CorrectedGains(BInputRange, B_TGC) : B_TGC;
            short[] correctC_TGC = (ap.ChanParams[2].TGC.ApplyFilter) ? hardware.CorrectedGains(CInputRange, C_TGC) : C_TGC;
            short[] correctD_TGC = (ap.ChanParams[3].TGC.ApplyFilter) ? hardware.CorrectedGains(DInputRange, D_TGC) : D_TGC;

            hardware.FPGA.SetTGC((byte)AInputRange, (byte)BInputRange, (byte)CInputRange, (byte)DInputRange,
                correctA_TGC, correctB_TGC, correctC_TGC, correctD_TGC,
                ap.ChanParams[0].TGC.Mode,
                (UInt16)ap.ChanParams[0].TGC.GateStart,
                (UInt16)ap.ChanParams[0].TGC.Holdoff);
        }


        /// <summary>
        /// Writes the encoder increment and position limits, the counting mode, the selected input
        /// and, optionally, the digital I/O. It then enables encoder triggering and finally either
        /// clears the counters or starts a scan line, never both.
        /// </summary>
        protected virtual void ProgramEncoderParams(AcqParams_AL4108 ap) {
            hardware.FPGA.ENCINC = (UInt16)ap.EncTrigger.Increment;
            hardware.FPGA.ENCLLP = (UInt32)ap.EncTrigger.LowerLimitPosition;
            hardware.FPGA.ENCULP = (UInt32)ap.EncTrigger.UpperLimitPosition;

            // Quadrature writes only ENCSDMODE, so ENCCWMODE keeps its previous value; a mode not
            // listed here writes neither register.
            switch (ap.EncTrigger.Mode) {
                case eEncoderMode.Quadrature:
                    hardware.FPGA.ENCSDMODE = 0;
                    break;

                case eEncoderMode.StepDirection:
                    hardware.FPGA.ENCSDMODE = 1;
                    hardware.FPGA.ENCCWMODE = 0;
                    break;

                case eEncoderMode.CWCCW:
                    hardware.FPGA.ENCSDMODE = 1;
                    hardware.FPGA.ENCCWMODE = 1;
                    break;
            }

            hardware.FPGA.ENCSELECT = (byte)ap.EncTrigger.Select;
            // The direction bits and the I/O data word are written only when UpdateDigitalIO is
            // set; otherwise those registers keep their previous values.
            if (ap.EncTrigger.UpdateDigitalIO) {
                hardware.FPGA.ENCLOWDIR = (byte)(ap.EncTrigger.DigitalIO_Dir0 ? 1 : 0);
                hardware.FPGA.ENCHIDIR = (byte)(ap.EncTrigger.DigitalIO_Dir1 ? 1 : 0);
                hardware.FPGA.ENCDATA = (UInt16)ap.EncTrigger.DigitalIO;
            }

            hardware.FPGA.ENCTRIGEN = 1;

            // Clearing the counters and starting a scan line are alternatives here. ClearEncCount
            // and EncTriggerScanLineStart issue the same strobes later.
            if (ap.EncTrigger.ClearCounters) {
                hardware.FPGA.ENCCLRCNT = 1;
            }
            else {
                hardware.FPGA.ENCSLSTART = 1;
            }
        }


        /// <summary>
        /// Programs the four followers and the peak-detector gate tables. PDENABLE is cleared first
        /// and set again only after the last gate is written. With Processing.Enable false the
        /// detectors stay disabled and none of the follower or gate registers change.
        /// </summary>
        protected virtual void ProgramProcessingSection(AcqParams_AL4108 ap) {
            ProcessingSetup ps = ap.Processing;

            hardware.FPGA.PDENABLE = 0;
            if (ap.Processing.Enable == true) {
                hardware.FPGA.PDADDCLR = 1;

                hardware.FPGA.FOLNEGOFF = (UInt16)ap.Processing.NegativeOffsetDelay;

                // Followers 0 and 2 always have GranularityOffset added to their offsets. With a
                // Granularity of 1 in this class that offset is always 0, but a subclass can make
                // it nonzero.
                hardware.FPGA.FOL1OFF = (UInt32)(ps.Followers[0].Offset + ap.GranularityOffset);
                hardware.FPGA.FOL1LEN = (UInt32)ps.Followers[0].Length;
                hardware.FPGA.FOL1THRES = (UInt16)ps.Followers[0].Threshold;
                hardware.FPGA.FOL1MODEA = (byte)(ps.Followers[0].AbsValue ? 1 : 0);
                hardware.FPGA.FOL1MODEPT = (byte)(ps.Followers[0].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL1CHAN = ps.Followers[0].Channel;

                // Followers[1] (FOL2) gets the granularity correction only when its Reference is
                // 0; otherwise its offset is written as given.
                if (ps.Followers[1].Reference == 0)
                    hardware.FPGA.FOL2OFF = (UInt32)(ps.Followers[1].Offset + ap.GranularityOffset);
                else
                    hardware.FPGA.FOL2OFF = (UInt32)(ps.Followers[1].Offset);

                hardware.FPGA.FOL2LEN = (UInt32)ps.Followers[1].Length;
                hardware.FPGA.FOL2THRES = (UInt16)ps.Followers[1].Threshold;
                hardware.FPGA.FOL2MODEA = (byte)(ps.Followers[1].AbsValue ? 1 : 0);
                hardware.FPGA.FOL2MODEPT = (byte)(ps.Followers[1].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL2CHAN = ps.Followers[1].Channel;
                hardware.FPGA.FOL2REF = ps.Followers[1].Reference;

                hardware.FPGA.FOL3OFF = (UInt32)(ps.Followers[2].Offset + ap.GranularityOffset);
                hardware.FPGA.FOL3LEN = (UInt32)ps.Followers[2].Length;
                hardware.FPGA.FOL3THRES = (UInt16)ps.Followers[2].Threshold;
                hardware.FPGA.FOL3MODEA = (byte)(ps.Followers[2].AbsValue ? 1 : 0);
                hardware.FPGA.FOL3MODEPT = (byte)(ps.Followers[2].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL3CHAN = ps.Followers[2].Channel;

                if (ps.Followers[1].Reference == 0)
                    hardware.FPGA.FOL4OFF = (UInt32)(ps.Followers[3].Offset + ap.GranularityOffset);
                else
                    hardware.FPGA.FOL4OFF = (UInt32)(ps.Followers[3].Offset);

                hardware.FPGA.FOL4LEN = (UInt32)ps.Followers[3].Length;
                hardware.FPGA.FOL4THRES = (UInt16)ps.Followers[3].Threshold;
                hardware.FPGA.FOL4MODEA = (byte)(ps.Followers[3].AbsValue ? 1 : 0);
                hardware.FPGA.FOL4MODEPT = (byte)(ps.Followers[3].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL4CHAN = ps.Followers[3].Channel;
                hardware.FPGA.FOL4REF = ps.Followers[3].Reference;


                // All detector references are written in a separate pass, before any gate.
                for (int p = 0; p < ps.PeakDetectors.Length; ++p) {
                    hardware.FPGA.SetReference(p, (byte)ps.PeakDetectors[p].Reference);
                }
                // Gates are written one at a time through a single shared set of registers, and
                // PDTRANS is written last with detector index p after each gate's fields. A null
                // gate ends that detector's list early.
                for (int p = 0; p < ps.PeakDetectors.Length; ++p) {
                    for (int g = 0; g < ps.PeakDetectors[p].Gates.Length; ++g) {

                        if (ps.PeakDetectors[p].Gates[g] == null)
                            break;

                        // Only the first gate of a detector whose Reference is 0 gets the
                        // granularity correction, and every offset is written minus 1. Offset 100
                        // with GranularityOffset 3 becomes 102, and offset 100 on any other gate
                        // becomes 99.
                        if (g == 0 && ps.PeakDetectors[p].Reference == 0) {
                            hardware.FPGA.PDOFF = (UInt32)(ps.PeakDetectors[p].Gates[g].Offset + ap.GranularityOffset - 1);
                        }
                        else {
                            hardware.FPGA.PDOFF = (UInt32)(ps.PeakDetectors[p].Gates[g].Offset - 1);
                        }


                        hardware.FPGA.PDGLEN = (UInt32)ps.PeakDetectors[p].Gates[g].Length;
                        hardware.FPGA.PDTHRES = (UInt16)ps.PeakDetectors[p].Gates[g].Threshold;
                        hardware.FPGA.PDMODEABS = (byte)((ps.PeakDetectors[p].Gates[g].Absmode) ? 1 : 0);
                        hardware.FPGA.PDMODEEN = (byte)((ps.PeakDetectors[p].Gates[g].Enable) ? 1 : 0);
                        hardware.FPGA.PDCHAN = ps.PeakDetectors[p].Gates[g].Channel;
                        hardware.FPGA.PDTRANS = (byte)p;
                    }
                    // Clear last gate by putting a zero in Enable and PDMODE and PDOFF
                    hardware.FPGA.PDOFF = 0;
                    hardware.FPGA.PDMODEEN = 0;
                    // The terminating entry is transferred after every detector's loop, whether
                    // that loop ended at its last gate or at a null one.
                    hardware.FPGA.PDTRANS = (byte)p;
                }
                hardware.FPGA.PDENABLE = 1;
            }
        }


        /// <summary>
        /// Programs a validated parameter set in a fixed order: clocking and trigger routing, then
        /// channels, processing, threshold logic, TGC, record length and encoder. With
        /// SetAllAcqParameters false, only the clocking, trigger, processing, threshold and length
        /// sections are rewritten, and the DAC settle wait is skipped.
        /// </summary>
        protected virtual void ProgramAcqParams(AcqParams_AL4108 ap) {
            hardware.FPGA.SAMPLERATE = (byte)ap.SampleRateDivisor;

            // Only interpolation factors 1, 2 and 4 are accepted, mapped to INTPMODE 0, 1 and 2.
            // Any other factor throws, by which point SAMPLERATE has already been written.
            switch (ap.InterpolationFactor) {
                case 1:
                    hardware.FPGA.INTPMODE = 0;
                    break;
                case 2:
                    hardware.FPGA.INTPMODE = 1;
                    break;
                case 4:
                    hardware.FPGA.INTPMODE = 2;
                    break;
                default:
                    throw new exInvalidAcqParam("Interpolation Factor Invalid");
            }
            // The TriggerSource setter writes the routing registers, and TRIGPOL is then written
            // for every mode.
            TriggerSource = ap.TriggerMode;
            hardware.FPGA.TRIGPOL = (byte)(ap.TriggerPol);
            // Advanced mode unpacks one value: bits 0-3 go to ATC, bits 8-15 to BNCCON and bits
            // 16-21 to SMCCON. For example, 0x2A1305 gives ATC 5, BNCCON 0x13 and SMCCON 0x2A, and
            // bits 4-7 and those above 21 are ignored.
            if (ap.TriggerMode == eTriggerMode.Advanced) {
                Int32 temp = (Int32)ap.AdvancedTriggerValue;
                byte atc = (byte)(temp & 0xf);
                byte bnc = (byte)((temp >> 8) & 0xff);
                byte smc = (byte)((temp >> 16) & 0x3f);
                hardware.FPGA.ATC = atc;
                hardware.FPGA.BNCCON = bnc;
                hardware.FPGA.SMCCON = smc;
            }
            hardware.FPGA.CMS = (byte)ap.ClockSource;

            if (ap.SetAllAcqParameters) {
                this.ProgramChannelParams(ap);
            }

            this.ProgramProcessingSection(ap);
            // The threshold logic is also programmed when channel A's TGC is gated on a rising or
            // falling edge, not only for threshold triggering.
            if (ap.TriggerMode == eTriggerMode.Threshold || ap.ChanParams[0].TGC.Mode == eTGCMode.Gated_Rising || ap.ChanParams[0].TGC.Mode == eTGCMode.Gated_Falling) {

                this.ProgramThresholdParams(ap);
            }

            if (ap.SetAllAcqParameters)
                this.ProgramTGC(ap);

            // Record length and multi-trigger settings are written on every call, regardless of
            // SetAllAcqParameters.
            this.ProgramAcqLength(ap);

            if (ap.SetAllAcqParameters) {
                this.ProgramEncoderParams(ap);
                // The DAC settle wait follows the encoder step and runs only when the channel DACs
                // were rewritten above.
                hardware.WaitForDACSettle();
            }

        }


        /// <summary>
        /// Returns a corrected clone, leaving the caller's object unchanged. It rounds lengths up
        /// to Granularity multiples and splits the start into a granularity remainder and a start
        /// in hardware units adjusted for interpolation. It then chooses pretrigger or post-trigger
        /// by comparing that start with cPostTriggerDelayCorrection.
        /// </summary>
        protected virtual AcqParams_AL4108 validate(AcqParams_AL4108 ap) {
            AcqParams_AL4108 validAP = (AcqParams_AL4108)ap.Clone();

            // The full-download interval must lie in 0..254; ProgramAcqLength writes it to WDGNA.
            if (validAP.FullWaveFormDownloads > 254)
                throw new exInvalidAcqParam("<AL4108.validate> FullWaveFormDownloads must be less than 255");

            // Rounds the waveform length up to a multiple of Granularity; with Granularity 8, 1001
            // becomes 1008. Granularity is 1 here, so the length is unchanged.
            int waveformMod = ap.WaveformLength % Granularity;
            if (waveformMod > 0) {
                validAP.CorrectedWaveformLength = ap.WaveformLength + (Granularity - waveformMod);
            }
            else {
                validAP.CorrectedWaveformLength = ap.WaveformLength;
            }
            // The remainder is made non-negative. With Granularity 8, AcqStart -5 and divisor 0,
            // -5 % 8 is -5 in C#, which is corrected to 3.
            int acqDelayMod = validAP.AcqStart * (validAP.SampleRateDivisor + 1);
            validAP.GranularityOffset = acqDelayMod % Granularity;
            if (validAP.GranularityOffset < 0)
                validAP.GranularityOffset += Granularity;
            // start is the acquisition start in sample-clock steps, divided by StartDivideFactor,
            // which is 1 in this class.
            int start = validAP.AcqStart * (validAP.SampleRateDivisor + 1) / StartDivideFactor;
            int length = validAP.AcqLength;
            // Interpolation shrinks the start and length to pre-interpolation samples and pads
            // them. AcqLength 1000 at 2x gives length 516 and a transferred length of 1005, and at
            // 4x gives 272 and 1025. Factors 0 and 1 keep the length and transfer all of it.
            switch (ap.InterpolationFactor) {
                case 0:
                case 1:			// No A/D Interplation requested
                    validAP.TransferedFullWaveformLength = length;
                    break;

                case 2:			// 2x A/D Interpolation requested

                    start /= 2;
                    start -= 4;
                    length /= 2;
                    length += 16;
                    validAP.TransferedFullWaveformLength = length * 2 - 27;
                    break;

                case 4:			// 4x A/D Interpolation requested
                    start /= 4;
                    start -= 4;
                    length /= 4;
                    length += 22;		// Interpolation pipeline requires 12 extra samples. Plus 10 for good measure. :-)
                    validAP.TransferedFullWaveformLength = length * 4 - 63;
                    break;
            }
            validAP.CorrectedAcqLength = length;	// length is in Atomic units of sr.divisor
            // The transferred full-waveform length is rounded up to Granularity in the same way as
            // the normal length.
            int FWModMask = validAP.TransferedFullWaveformLength % Granularity;
            if (FWModMask > 0) {
                validAP.TransferedFullWaveformLength += (Granularity - FWModMask);
            }

            // With the correction of 68 used here, starts at or beyond 68 run post-trigger from
            // start - 68, and earlier starts run in pretrigger mode counted back from 67. Start
            // 300 gives 232 post-trigger, start 10 gives 57 pretrigger, and start -100 gives 167
            // pretrigger.
            if (start >= cPostTriggerDelayCorrection) {
                validAP.CorrectedStart = start - cPostTriggerDelayCorrection;
                validAP.PreTrigger = false;
            }
            else {
                validAP.CorrectedStart = cPostTriggerDelayCorrection - 1 - start;
                validAP.PreTrigger = true;
            }

            // Normal downloads transfer exactly the corrected waveform length; only full downloads
            // carry the interpolation padding.
            validAP.TransferedNormalWaveformLength = validAP.CorrectedWaveformLength;
            return validAP;
        }

        /// <summary>
        /// The sample-count multiple that waveform lengths are rounded up to and that
        /// GranularityOffset is taken modulo. It is 1 here, so neither adjustment changes anything
        /// unless a subclass overrides it.
        /// </summary>
        virtual protected int Granularity {
            get {
                return 1;
            }
        }
        /// <summary>
        /// The divisor that validate applies to the start; it is 1 here.
        /// </summary>
        virtual protected int StartDivideFactor {
            get {
                return 1;
            }
        }
        /// <summary>
        /// Deinterleaves one record. Sample i occupies four bytes, one per channel in the order A,
        /// B, C, D, starting Offset + GranOff bytes into data. Len samples need Len * 4 bytes, and
        /// each channel's Data array must hold at least Len bytes.
        /// </summary>
        protected virtual void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff, Result r, AcqParams_AL4108 ap, bool FullDownload) {
            byte[] wfA = r.Waveforms[0].Data;
            r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
            r.Waveforms[0].WFType = (Waveform.eWFType)(ap.ChanParams[0].VideoRec ? 1 : 0);
            byte[] wfB = r.Waveforms[1].Data;
            r.Waveforms[1].DataType = Waveform.eDataType.Signed8Bit;
            r.Waveforms[1].WFType = (Waveform.eWFType)(ap.ChanParams[1].VideoRec ? 1 : 0);
            byte[] wfC = r.Waveforms[2].Data;
            r.Waveforms[2].DataType = Waveform.eDataType.Signed8Bit;
            r.Waveforms[2].WFType = (Waveform.eWFType)(ap.ChanParams[2].VideoRec ? 1 : 0);
            byte[] wfD = r.Waveforms[3].Data;
            r.Waveforms[3].DataType = Waveform.eDataType.Signed8Bit;
            r.Waveforms[3].WFType = (Waveform.eWFType)(ap.ChanParams[3].VideoRec ? 1 : 0);

            for (int i = 0; i < Len; i++) {
                wfA[i] = data[i * 4 + Offset + GranOff];
                wfB[i] = data[i * 4 + 1 + Offset + GranOff];
                wfC[i] = data[i * 4 + 2 + Offset + GranOff];
                wfD[i] = data[i * 4 + 3 + Offset + GranOff];
            }

            // Full downloads report the data as starting at AcqStart, with WaveformStart extra
            // samples before the window. Normal downloads start at AcqStart + WaveformStart, with
            // no extra samples.
            for (int i = 0; i < r.Waveforms.Length; i++) {
                if (FullDownload) {
                    r.Waveforms[i].FullWaveform = true;
                    r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart;
                    r.Waveforms[i].FWDExtraSamplesAtStart = ap.WaveformStart;
                }
                else {
                    r.Waveforms[i].FullWaveform = false;
                    r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart + ap.WaveformStart;
                    r.Waveforms[i].FWDExtraSamplesAtStart = 0;
                }
            }
        }

        /// <summary>
        /// Virtual. ParseReturnData calls it once per record, with the chosen waveform length and
        /// the gate count summed over the four channels.
        /// </summary>
        virtual protected Result BuildNewResult(AcqParams_AL4108 ap, int WaveformLength, int NumGates) {
            return new Result(ap, WaveformLength, 4, NumGates, 4);
        }
        /// <summary>
        /// Parses one trigger record beginning at Offset and returns its length through
        /// SizeOfResult, so the caller can step to the next record. The record holds
        /// TransferedWaveformLength * NumBytesPerSample sample bytes and a four-byte marker. When
        /// processing is on, 16 bytes of follower results and 20 bytes per enabled gate follow.
        /// </summary>
        virtual protected Result ParseReturnData(byte[] data, int Offset, AcqParams_AL4108 ap, out int SizeOfResult) {
            Result r;
            int WaveformLength = 0;
            int TransferedWaveformLength = 0;
            int GranularityOffset = 0;
            bool FullDownload = false;
            // A record is a full download when ProcessedTriggers, already incremented for it, is a
            // multiple of FullWaveFormDownloads. With an interval of 5, records 5, 10, 15 and so
            // on use the full length and the granularity offset, and an interval of 0 disables
            // full downloads.
            if (ap.FullWaveFormDownloads > 0 && ap.ProcessedTriggers % ap.FullWaveFormDownloads == 0) {
                WaveformLength = ap.AcqLength;
                TransferedWaveformLength = ap.TransferedFullWaveformLength;
                GranularityOffset = ap.GranularityOffset;
                FullDownload = true;
            }
            else {
                WaveformLength = ap.WaveformLength;
                TransferedWaveformLength = ap.TransferedNormalWaveformLength;
                GranularityOffset = 0;
                FullDownload = false;
            }

            // The marker dword follows the samples and is read low byte first. Only bits 8 to 23
            // are checked against the expected pattern, so the low and high bytes can vary, and
            // the whole dword is kept in r.Status.
            int MarkerPos = TransferedWaveformLength * NumBytesPerSample + Offset;
            int marker = (data[MarkerPos + 3] << 24) + (data[MarkerPos + 2] << 16) + (data[MarkerPos + 1] << 8) + data[MarkerPos];
            if ((marker & 0xffff00) != 0x444d00) {
                string s;
                s = marker.ToString("X8") + " <-> ";
                // The error text shows the marker in hex, followed by the four bytes before it and
                // the four bytes after it.
                s = s + data[MarkerPos - 4].ToString("X2") + data[MarkerPos - 3].ToString("X2") + data[MarkerPos - 2].ToString("X2") + data[MarkerPos - 1].ToString("X2") + " - ";
                s = s + data[MarkerPos + 4].ToString("X2") + data[MarkerPos + 5].ToString("X2") + data[MarkerPos + 6].ToString("X2") + data[MarkerPos + 7].ToString("X2");
                if (tsMainTrace.TraceError) {
                    LogMessage(true, s, "Invalid Marker DWord");
                    LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Invalid Marker DWord");
                    LogAcqParams(ap);
                }
                // Verbose data tracing dumps the whole buffer; Info tracing dumps only this
                // record, up to and including the marker.
                if (tsDataTrace.TraceVerbose) {
                    LogMessage(true, Offset.ToString(), "Offset=");
                    LogMessage(true, MarkerPos.ToString(), "MDOffset=");
                    LogDataBlock(data, 0, data.Length);
                }
                else if (tsDataTrace.TraceInfo) {
                    LogMessage(true, Offset.ToString(), "Offset=");
                    LogMessage(true, MarkerPos.ToString(), "MDOffset=");
                    LogDataBlock(data, Offset, MarkerPos - Offset + 4);
                }
                throw new exInvalidMarkerDWord(s);
            }

            // The gate count summed over the four channels is passed to BuildNewResult as
            // NumGates.
            int numGates = ap.Processing.NumberOfGatesOnChannel(0) +
                            ap.Processing.NumberOfGatesOnChannel(1) +
                            ap.Processing.NumberOfGatesOnChannel(2) +
                            ap.Processing.NumberOfGatesOnChannel(3);

            r = this.BuildNewResult(ap, WaveformLength, numGates);

            this.ParseWaveformData(data, Offset, WaveformLength, GranularityOffset, r, ap, FullDownload);

            r.SampleRate = this.SamplingRate(ap);

            r.Status = marker;


            // SPPos counts bytes from the record start, without Offset, so its final value is the
            // record length. For example, 1000 transferred samples with 3 gates give 4000 + 4 + 16
            // + 60 = 4080, which matches CalcDMASize's per-record size.
            int SPPos = TransferedWaveformLength * NumBytesPerSample + 4;

            if (ap.Processing.Enable == true) {
                // Four follower results follow the marker, each a little-endian dword that is
                // handed to SetData; their Found and TOF values are read afterwards.
                r.Followers[0].SetData((UInt32)(data[SPPos + 3 + Offset] << 24) +
                    (UInt32)(data[SPPos + 2 + Offset] << 16) +
                    (UInt32)(data[SPPos + 1 + Offset] << 8) +
                    (UInt32)(data[SPPos + Offset]));
                r.Followers[1].SetData((UInt32)(data[SPPos + 7 + Offset] << 24) +
                    (UInt32)(data[SPPos + 6 + Offset] << 16) +
                    (UInt32)(data[SPPos + 5 + Offset] << 8) +
                    (UInt32)(data[SPPos + 4 + Offset]));
                r.Followers[2].SetData((UInt32)(data[SPPos + 11 + Offset] << 24) +
                    (UInt32)(data[SPPos + 10 + Offset] << 16) +
                    (UInt32)(data[SPPos + 9 + Offset] << 8) +
                    (UInt32)(data[SPPos + 8 + Offset]));
                r.Followers[3].SetData((UInt32)(data[SPPos + 15 + Offset] << 24) +
                    (UInt32)(data[SPPos + 14 + Offset] << 16) +
                    (UInt32)(data[SPPos + 13 + Offset] << 8) +
                    (UInt32)(data[SPPos + 12 + Offset]));

                // TOF is always a granule offset as referenced from Follower READ
                if (r.Followers[0].TOF > 0)
                    r.Followers[0].TOF -= ap.GranularityOffset;
                if (r.Followers[1].TOF > 0)
                    r.Followers[1].TOF -= ap.GranularityOffset;
                if (r.Followers[2].TOF > 0)
                    r.Followers[2].TOF -= ap.GranularityOffset;
                if (r.Followers[3].TOF > 0)
                    r.Followers[3].TOF -= ap.GranularityOffset;

                // The five-dword gate entries start right after the 16 follower bytes.
                SPPos += 16;
                int gateRes = 0;

                UInt32[] dwords = new UInt32[5];
                // preg holds the previous gate's result and is used only for the gates after a
                // detector's first.
                HWGateResult preg = new HWGateResult();
                ProcessingSetup ps = ap.Processing;
                for (int p = 0; p < ps.PeakDetectors.Length; ++p) {
                    for (int g = 0; g < ps.PeakDetectors[p].NumberOfEnabledGates; g++) {
                        for (int i = 0; i < 5; i++) {
                            dwords[i] = (UInt32)(data[SPPos + i * 4 + 3 + Offset] << 24) +
                                (UInt32)(data[SPPos + i * 4 + 2 + Offset] << 16) +
                                (UInt32)(data[SPPos + i * 4 + 1 + Offset] << 8) +
                                (UInt32)(data[SPPos + i * 4 + Offset]);
                        }
                        HWGateResult cGate = new HWGateResult(dwords);
                        cGate.Enabled = true;
                        cGate.Name = ps.PeakDetectors[p].Gates[g].GateName;

                        int refPos = 0;
                        // A detector's first gate is placed from its reference: the matching
                        // follower's measured TOF when found, else that follower's configured
                        // offset. Followers 1 and 3 with Reference 0 chain onto followers 0 and 2,
                        // so FSF2 with follower 1 not found, follower 0 found at TOF 150 and
                        // follower 1 offset 40 gives refPos 190.
                        if (g == 0) {
                            switch (ps.PeakDetectors[p].Reference) {
                                case eReference.FSF1:
                                    if (r.Followers[0].Found)
                                        refPos = r.Followers[0].TOF;
                                    else
                                        refPos = ps.Followers[0].Offset;
                                    break;
                                case eReference.FSF2:
                                    if (r.Followers[1].Found)
                                        refPos = r.Followers[1].TOF;
                                    else if (ps.Followers[1].Reference == 0) {
                                        if (r.Followers[0].Found)
                                            refPos = r.Followers[0].TOF + ps.Followers[1].Offset;
                                        else
                                            refPos = ps.Followers[0].Offset + ps.Followers[1].Offset;
                                    }
                                    else
                                        refPos = ps.Followers[1].Offset;
                                    break;
                                case eReference.FSF3:
                                    if (r.Followers[2].Found)
                                        refPos = r.Followers[2].TOF;
                                    else
                                        refPos = ps.Followers[2].Offset;
                                    break;
                                case eReference.FSF4:
                                    if (r.Followers[3].Found)
                                        refPos = r.Followers[3].TOF;
                                    else if (ps.Followers[3].Reference == 0) {
                                        if (r.Followers[2].Found)
                                            refPos = r.Followers[2].TOF + ps.Followers[3].Offset;
                                        else
                                            refPos = ps.Followers[2].Offset + ps.Followers[3].Offset;
                                    }
                                    else
                                        refPos = ps.Followers[3].Offset;
                                    break;
                                default:
                                    refPos = 0;
                                    break;
                            }
                            // NegativeOffsetDelay is subtracted only from first gates. Gate offset
                            // 20 on refPos 190 with a delay of 5 starts at 205.
                            cGate.Start = ps.PeakDetectors[p].Gates[g].Offset + refPos - ps.NegativeOffsetDelay;
                        }
                        else {
                            // Later gates start after the previous gate's end: previous start 205,
                            // length 50 and offset 10 give 265.
                            refPos = preg.Start + preg.Length;
                            cGate.Start = ps.PeakDetectors[p].Gates[g].Offset + refPos;
                        }
                        cGate.Length = ps.PeakDetectors[p].Gates[g].Length;
                        cGate.Threshold = ps.PeakDetectors[p].Gates[g].Threshold;
                        cGate.ConsiderThreshold = ps.PeakDetectors[p].Gates[g].ConsiderThreshold;
                        // Time-of-flight values above 0 get the same granularity correction as the
                        // followers; 0 and negative values are left as read.
                        if (cGate.TOFPP > 0)
                            cGate.TOFPP -= ap.GranularityOffset;
                        if (cGate.TOFNP > 0)
                            cGate.TOFNP -= ap.GranularityOffset;
                        if (cGate.TOFFE > 0)
                            cGate.TOFFE -= ap.GranularityOffset;
                        if (cGate.TOFRE > 0)
                            cGate.TOFRE -= ap.GranularityOffset;
                        // Gate results are stored in detector-then-gate order, the same order in
                        // which their entries were read from the buffer.
                        r.Gates[gateRes] = cGate;
                        preg = cGate;
                        SPPos += 5 * 4;
                        gateRes++;
                    }
                }
            }
            SizeOfResult = SPPos;
            return r;
        }

        /// <summary>
        /// Multiplies 100 by the interpolation factor, divides by divisor + 1, then scales by
        /// 0.001. Factor 2 with divisor 3 gives 200 / 4 * 0.001 = 0.05.
        /// </summary>
        virtual protected decimal SamplingRate(AcqParams_AL4108 ap) {
            return (ap.InterpolationFactor * 100) / ((decimal)(ap.SampleRateDivisor + 1)) * .001M;
        }

        /// <summary>
        /// Validates the parameters, stops and clears the board, programs it, resets the trigger
        /// counters and enables acquisition. The returned clone must be passed to
        /// CollectFreeRunData, because it carries the corrected lengths and the ProcessedTriggers
        /// counter that sizing and parsing depend on.
        /// </summary>
        virtual public AcqParams_AL4108 StartCollection(AcqParams_AL4108 ap) {
            this.LogMessage(this.tsMainTrace.TraceVerbose, "", "Start Collection");

            AcqParams_AL4108 validAP = this.validate(ap);
            // Acquisition and generation are disabled before programming. GENCLR and FIFOCLR are
            // pulsed 1 then 0, and the overrun and overflow flags are written with 1.
            hardware.FPGA.TRANSFERCNT = 0;
            hardware.FPGA.AENABLE = 0;
            hardware.FPGA.GENABLE = 0;
            hardware.FPGA.GENCLR = 1;
            hardware.FPGA.GENCLR = 0;
            hardware.FPGA.FIFOCLR = 1;
            hardware.FPGA.FIFOCLR = 0;
            hardware.FPGA.FOVERRUN = 1;
            hardware.FPGA.AOFOVERFLOW = 1;
            hardware.FPGA.DMAABORT = 0;
            this.ProgramAcqParams(validAP);

            if (this.tsMainTrace.TraceVerbose) {
                this.LogAcqParams(validAP);
            }
            // Trigger counts restart at zero in the parameters, on the board and in
            // numProcessedTriggers, so the full-download pattern starts with the first trigger.
            validAP.ProcessedTriggers = 0;

            hardware.FPGA.TRIGCNT = 0;
            hardware.FPGA.LED1 = 1;

            numProcessedTriggers = 0;
            // Generation is enabled before acquisition, the reverse of the disable order above.
            hardware.FPGA.GENABLE = 1;
            hardware.FPGA.AENABLE = 1;


            // TimeSpan(50) is 50 ticks, or 5 microseconds. Thread.Sleep takes whole milliseconds,
            // so this call gives up the rest of the current time slice.
            TimeSpan wait = new TimeSpan(50);
            Thread.Sleep(wait);

            // The following switched allows a tweak to when the
            // system is externaly triggered. THis should not affect
            // Software or Threshold
            if (validAP.TriggerMode == eTriggerMode.BNC_wSMC_Enable) {
                // SMCSRC 6 is written only after AENABLE is set, and StopCollection turns 6 back
                // into 5, the value the BNC_wSMC_Enable routing wrote.
                hardware.FPGA.SMCSRC = 6;
            }
            return validAP;
        }
        /// <summary>
        /// Bytes per interleaved sample, one per channel; CalcDMASize and ParseReturnData use it to
        /// size the sample section of each record.
        /// </summary>
        public virtual int NumBytesPerSample {
            get {
                return 4;
            }
        }

        /// <summary>
        /// Adds one record size per trigger and, when full downloads are on, the extra size of each
        /// trigger that will be a full download, replaying ParseReturnData's counter. With
        /// ProcessedTriggers 2, interval 4 and 5 triggers, counts 3 to 7 contain one multiple of 4,
        /// so one record is full. With normal length 1000, full length 1200 and no processing, the
        /// total is 5 * 4004 + 800 = 20820 bytes.
        /// </summary>
        virtual protected int CalcDMASize(AcqParams_AL4108 ap, int numTriggers) {
            int SPSize = 0;
            // Processing adds 16 follower bytes and 20 bytes per gate to every record.
            if (ap.Processing.Enable)
                SPSize = 16 + (ap.Processing.NumberOfTotalGates * 20);

            int SingleWaveSize = (ap.TransferedNormalWaveformLength * NumBytesPerSample) + 4 + SPSize;
            int szPerTrigger = SingleWaveSize * numTriggers;
            if (ap.FullWaveFormDownloads > 0) {
                int fullWaveformDataSize = (ap.TransferedFullWaveformLength * NumBytesPerSample) + 4 + SPSize;

                int counter = ap.ProcessedTriggers;
                int numFWD = 0;
                for (int i = 0; i < numTriggers; i++) {
                    counter += 1;
                    if ((counter % ap.FullWaveFormDownloads) == 0)
                        ++numFWD;
                }

                szPerTrigger += numFWD * (fullWaveformDataSize - SingleWaveSize);
            }
            return szPerTrigger;
        }

        /// <summary>
        /// Reads numTriggers records in one DMA transfer into a buffer sized by CalcDMASize,
        /// issuing software triggers first when the mode needs them, then parses the buffer record
        /// by record. ValidAP must be the object that StartCollection returned, and its
        /// ProcessedTriggers advances once per record.
        /// </summary>
        public Result[] CollectFreeRunData(AcqParams_AL4108 ValidAP, int numTriggers) {
            if (tsMainTrace.TraceVerbose) {
                // Logs how many triggers the board has counted that this object has not yet
                // parsed.
                int oldTrigCnt = (int)hardware.FPGA.TRIGCNT;

                int onBoard = oldTrigCnt - numProcessedTriggers;
                LogMessage(this.tsMainTrace.TraceVerbose, String.Format("numTriggers={0}", numTriggers), "Collect Free Run Data");
                LogMessage(true, String.Format("TrigCnt={0}, numProcessedTriggers={1}, OnBoard={2}", oldTrigCnt, numProcessedTriggers, onBoard), "Trigger Counts");
            }

            int DMASize = CalcDMASize(ValidAP, numTriggers);

            LogMessage(this.tsMainTrace.TraceVerbose, String.Format("SizeofDMA={0}", DMASize), "DMA Size");
            // The transfer count is in dwords. With NumBytesPerSample 4, every record size is a
            // multiple of 4, so the division loses nothing.
            hardware.FPGA.MAXDMATFERCNT = (DMASize / 4);
            byte[] data = new byte[DMASize];


            if (tsMainTrace.TraceVerbose) {
                this.LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Register Dump Before DMA");
            }

            // Triggers are issued from here only for the mode whose enum value is 0 and for
            // SoftwareSMCOutDisable; other modes rely on triggers from elsewhere.
            if (ValidAP.TriggerMode == 0 || ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable) {
                // TIMER is loaded first and polled until it drops below 0. In pretrigger mode the
                // loop spins until ACS reads 11 and throws exHardware on timeout.
                hardware.FPGA.TIMER = 500000;

                if (hardware.FPGA.PRETRIGGER == 1) {
                    while (hardware.FPGA.ACS != 11) {
                        if (hardware.FPGA.TIMER < 0) {
                            throw new exHardware("Timeout Waiting for PreTrigger Fill");
                        }
                    }
                }
                this.LogMessage(this.tsMainTrace.TraceVerbose, "", "SoftwareTrigger");
                hardware.FPGA.SWTRIG = 1;
                // With a multi-trigger count below 2, one software trigger is issued per requested
                // record, 5 ms apart. With 2 or more, the single trigger above is the only one.
                if (ValidAP.MultiTriggerCount < 2) {
                    for (int i = 0; i < numTriggers - 1; i++) {
                        Thread.Sleep(new TimeSpan(50000));	// 5 msec delay
                        hardware.FPGA.SWTRIG = 1;
                    }
                }
            }

            hardware.FPGA.TRANSFERCNT = 0;
            try {
                // The catch takes any exception from the transfer, logs registers and data if
                // those traces are enabled, and rethrows it as exDMATimeout carrying a register
                // dump.
                hardware.FPGA.DoDMATransfer(data);
            }
            catch {
                if (tsMainTrace.TraceError) {
                    this.LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true) + "\n", "DMA Timeout");
                }
                if (tsDataTrace.TraceVerbose) {
                    LogDataBlock(data, 0, data.Length);
                }
                throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
            }

            if (tsMainTrace.TraceVerbose) {
                this.LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Register Dump After DMA");
            }

            if (tsDataTrace.TraceVerbose) {
                this.LogDataBlock(data, 0, data.Length);
            }

            // When MAXDMATFERCNT reads back 1, the final dword is fetched from the DATA register
            // and stored little-endian in the last four bytes of the buffer. A value above 1
            // throws exALBoard, and 0 leaves the buffer as transferred.
            if (hardware.FPGA.MAXDMATFERCNT == 1) {	// cleanup overage that PLX may leave due to rounding errors
                UInt32 getClearLWord;
                getClearLWord = hardware.FPGA.DATA;
                DMASize -= 4;
                data[DMASize] = (byte)(getClearLWord & 0xff);
                data[++DMASize] = (byte)((getClearLWord & 0xff00) >> 8);
                data[++DMASize] = (byte)((getClearLWord & 0xff0000) >> 16);
                data[++DMASize] = (byte)((getClearLWord & 0xff000000) >> 24);
            }
            else if (hardware.FPGA.MAXDMATFERCNT > 1)
                throw new exALBoard("FPGA Did not transfer Enough data to Plx.");

            // rawoffset advances by each record's SizeOfResult, so each parse starts where the
            // previous record ended.
            int rawoffset = 0;
            int i0 = 0;

            Result[] rResult = new Result[numTriggers];

            for (int i = 0; i < numTriggers; i++) {
                // ProcessedTriggers is incremented before parsing, which matches the counter
                // CalcDMASize used to decide full downloads.
                ValidAP.ProcessedTriggers++;
                rResult[i] = ParseReturnData(data, rawoffset, ValidAP, out i0);
                rawoffset += i0;
                this.numProcessedTriggers += 1;
            }

            return rResult;
        }
        /// <summary>
        /// Disables acquisition, generation and LED1, and turns an SMCSRC of 6, written by
        /// StartCollection for BNC_wSMC_Enable, back into 5.
        /// </summary>
        public void StopCollection() {
            this.LogMessage(this.tsMainTrace.TraceVerbose, "", "Stop Collection");
            hardware.FPGA.AENABLE = 0;
            hardware.FPGA.GENABLE = 0;
            hardware.FPGA.LED1 = 0;
            if (hardware.FPGA.SMCSRC == 6)		// Special Shutdown for 4108
                hardware.FPGA.SMCSRC = 5;
        }

        /// <summary>
        /// Runs one complete start, collect and stop sequence. On any exception StopCollection runs
        /// before the exception is rethrown, and LED0 is cleared only on the success path.
        /// </summary>
        public Result[] CollectData(AcqParams_AL4108 ap, int numTriggers) {
            this.LogMessage(this.tsMainTrace.TraceVerbose, "", "CollectData");
            Result[] r;
            try {
                hardware.FPGA.LED0 = 1;
                AcqParams_AL4108 ValidAP = StartCollection(ap);
                r = CollectFreeRunData(ValidAP, numTriggers);
                StopCollection();
                hardware.FPGA.LED0 = 0;
            }
            catch (Exception e) {
                StopCollection();
                throw e;
            }
            return r;
        }

        /// <summary>
        /// Reads Amount bytes straight from the board by DMA, with no programming, triggering or
        /// parsing. The dword count is Amount / 4, so an Amount not divisible by 4 counts only its
        /// whole dwords.
        /// </summary>
        public byte[] CollectRawData(int Amount) {
            LogMessage(tsMainTrace.TraceVerbose, "", "CollectRawData");

            hardware.FPGA.MAXDMATFERCNT = Amount / 4;
            byte[] data = new byte[Amount];

            try {
                hardware.FPGA.DoDMATransfer(data);

            }
            catch {
                throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
            }

            return data;
        }
        /// <summary>
        /// Same as the overload above, but fills the caller's buffer through the size-aware
        /// transfer call.
        /// </summary>
        public void CollectRawData(byte[] data, int Amount) {
            LogMessage(tsMainTrace.TraceVerbose, "", "CollectRawData");

            hardware.FPGA.MAXDMATFERCNT = Amount / 4;
            try {
                hardware.FPGA.DoDMATransferWithSize(data, Amount);
            }
            catch {
                throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
            }
        }
        /// <summary>
        /// Issues the same scan-line start strobe that ProgramEncoderParams writes when counters
        /// are not cleared.
        /// </summary>
        public void EncTriggerScanLineStart() {
            this.LogMessage(this.tsMainTrace.TraceVerbose, "", "EncTriggerScanLineStart");

            hardware.FPGA.ENCSLSTART = 1;
        }

        /// <summary>
        /// Issues one software trigger, the same register write that CollectFreeRunData uses in
        /// software modes.
        /// </summary>
        public void IssueSoftwareTrigger() {
            this.LogMessage(this.tsMainTrace.TraceVerbose, "", "IssueSoftwareTrigger");

            hardware.FPGA.SWTRIG = 1;
        }

        /// <summary>
        /// Reads the encoder position register on every access and logs the value under verbose
        /// tracing.
        /// </summary>
        public int EncCount {
            get {
                int cnt;
                cnt = (int)hardware.FPGA.ENCCP;
                this.LogMessage(this.tsMainTrace.TraceVerbose, cnt.ToString(), "Read EncCount");
                return cnt;
            }
        }
        public void ClearEncCount() {
            this.LogMessage(this.tsMainTrace.TraceVerbose, "", "ClearEncCount");

            hardware.FPGA.ENCCLRCNT = 1;
        }

        /// <summary>
        /// The start value at which validate switches from pretrigger to post-trigger; it is 68
        /// here and can be overridden by a subclass.
        /// </summary>
        protected virtual int cPostTriggerDelayCorrection {
            get {
                return 68;
            }
        }
        #endregion

        #region Logging Config
        /// <summary>
        /// The category of each trace line is the current time and Title joined by a colon. Nothing
        /// is written when Log is false, although the caller has already built Message.
        /// </summary>
        protected void LogMessage(bool Log, string Message, string Title) {
            if (Log) {
                Trace.WriteLine(Message, string.Format("{0}:{1}", DateTime.Now.ToString(), Title));
            }
        }

        /// <summary>
        /// SOAP-serializes the parameter set and writes the bytes to the trace one char per byte.
        /// SoapFormatter requires AcqParams_AL4108 and everything it references to be serializable.
        /// </summary>
        protected void LogAcqParams(AcqParams_AL4108 ap) {
            MemoryStream stream = new MemoryStream();
            SoapFormatter formatter = new SoapFormatter();
            formatter.Serialize(stream, ap);
            byte[] buffer = stream.ToArray();
            stream.Close();
            char[] cbuffer = new char[buffer.Length];
            for (int i = 0; i < cbuffer.Length; i++) {
                cbuffer[i] = (char)buffer[i];
            }
            string st = new string(cbuffer);
            Trace.Write(st, string.Format("{0}:{1}\n", DateTime.Now.ToString(), "AcqParams"));
        }

        /// <summary>
        /// Produces a hex dump with 16 bytes per line and a dash after the eighth. Each line's
        /// prefix is the byte count from start in six hex digits: 000000, 000010, 000020 and so on.
        /// </summary>
        protected void LogDataBlock(byte[] data, int start, int length) {
            Trace.WriteLine(String.Format("Start={0}, Length={1}", start, length), "DataBlock");
            string val = "000000: ";
            for (int i = 0; i < length; i++) {
                val += data[i + start].ToString("X2") + " ";
                if (((i + 1) % 8) == 0 && ((i + 1) % 16) != 0) {
                    val += "- ";
                }
                if (((i + 1) % 16) == 0) {
                    Trace.WriteLine(val, "Data Dump");
                    val = (i + 1).ToString("X6") + ": ";
                }
            }
        }

        /// <summary>
        /// Logs the most detailed level enabled on each switch, checking from Verbose down to
        /// Error; a switch that is off logs nothing.
        /// </summary>
        public void DisplayLogLevels() {
            if (this.tsMainTrace.TraceVerbose) {
                LogMessage(true, "Verbose", "tsMainTrace");
            }
            else if (this.tsMainTrace.TraceInfo) {
                LogMessage(true, "Info", "tsMainTrace");
            }
            else if (this.tsMainTrace.TraceWarning) {
                LogMessage(true, "Warning", "tsMainTrace");
            }
            else if (this.tsMainTrace.TraceError) {
                LogMessage(true, "Error", "tsMainTrace");
            }

            if (this.tsDataTrace.TraceVerbose) {
                LogMessage(true, "Verbose", "tsDataTrace");
            }
            else if (this.tsDataTrace.TraceInfo) {
                LogMessage(true, "Info", "tsDataTrace");
            }
            else if (this.tsDataTrace.TraceWarning) {
                LogMessage(true, "Warning", "tsDataTrace");
            }
            else if (this.tsDataTrace.TraceError) {
                LogMessage(true, "Error", "tsDataTrace");
            }
        }

        #endregion
    }
}
