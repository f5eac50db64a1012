/*
 * Drives one acquisition board through a single hardware object. The constructor builds that
 * object, sizes the constants from its memory, picks the base sample rate from the board style and
 * calibrates the time-to-digital converter range. StartCollection checks a clone of the
 * parameters, resets the board, derives the internal sample values in CalculateISvars, writes them
 * with the processing, channel and encoder settings into FPGA registers, and then enables
 * acquisition. CollectFreeRunData sizes the DMA with CalcDMASize, reads the records into a reused
 * byte buffer, can average them in place, and parses each record into a reused Result.
 * ParseReturnData counts processed triggers on the clone, so full waveform downloads fall on the
 * same records that CalcDMASize counted. StopCollection disables acquisition and drops the buffer,
 * CollectData runs these three in order, and the diagnostic, clock, calibration and converter
 * helpers share the same hardware object and error counters.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
    /// <summary>
    /// Summary description for AL8xGT.
    /// </summary>
    [Serializable()]
    public class AL8xGT : nsNorriRix.nsHardware.IALBoard, nsNorriRix.nsHardware.SupportHW.IProcessingCaps
    {
        /// <summary>
        /// Debuging object for setting trace levels
        /// </summary>
        public System.Diagnostics.TraceSwitch
            tsMainTrace = new System.Diagnostics.TraceSwitch("LORBERIOHardware", "LORBERIO Hardware");

        /// <summary>
        /// Second trace switch, used for data rather than messages. At verbose level every DMA
        /// block is hex dumped. When a marker check fails, info level dumps the whole buffer and
        /// error level dumps only the failing record.
        /// </summary>
        public System.Diagnostics.TraceSwitch
            tsDataTrace = new System.Diagnostics.TraceSwitch("LORBERIOHardwareData", "LORBERIO Hardware Data");
        /// <summary>
        /// Every register, DAC, EEPROM and converter access goes through this object. DiagFunction
        /// case 5 replaces it with a new instance built with LoadRBF true and HighSpeed false.
        /// </summary>
        public HW_8xGT hardware;
        /// <summary>
        /// Copied from the hardware in the constructor and handed to CreateConstants, so the
        /// constants are sized from the memory the board reports.
        /// </summary>
        protected long AmountOfMemory;
        /// <summary>
        /// Supplies the board corrections, the block size and the pre/post boundary that
        /// CalculateISvars and ProgramAcqSection build their register values from.
        /// </summary>
        public Constants_AL8xGT Constants;
        /// <summary>
        /// Built once at the end of the constructor; Adjustoffsets and AdjustGain delegate to it,
        /// while Calibrate and ReturnPhase each build a fresh Calibration_8xGT instead.
        /// </summary>
        private Calibration_8xGT cal8xgt;
        /// <summary>
        /// Starts true. Diagnostics only ever clears it, while DiagnosticsBurnIn first sets it back
        /// to true and then clears it on its own subset of checks.
        /// </summary>
        private bool _diagnosticsFlag = true;
        /// <summary>
        /// Array returned by CollectFreeRunData and reused while the result count stays the same. A
        /// caller holding an earlier array sees its Result objects overwritten by the next
        /// collection; StartCollection nulls it.
        /// </summary>
        private Result[] ResultCache = null;
        /// <summary>
        /// Base rate in MHz: 1500 or 1000 for the xGT style depending on HighSpeed, and 500 for
        /// D500. Any other style leaves it at 0. BaseRate returns it and BuildTDCTable divides by
        /// it.
        /// </summary>
        protected int SampleRate;
        protected bool highSpeed;
        /// <summary>
        /// Holds the five dwords of one gate record, 5 × 4 = 20 bytes, which matches the 20-byte
        /// gate stride in ParseReturnData and in the result size from ProgramProcessingSection.
        /// </summary>
        private uint[] GateDataCache = new uint[5];
        /// <summary>
        /// Kept so that DiagFunction case 5 can rebuild the hardware object for the same board.
        /// </summary>
        protected long boardNumber;
        /// <summary>
        /// This and the next two counters are printed by Diagnostics and zeroed by
        /// ClearDiagCounters. They grow on DMA exceptions, bad marker dwords and nonzero overrun
        /// counts.
        /// </summary>
        protected long DMATimeouts = 0;
        protected long MarkerErrors = 0;
        protected long TriggerOverRuns = 0;
        /// <summary>
        /// DMA buffer that only grows, when a collection needs more bytes than it holds;
        /// StopCollection swaps it for an empty array so the next collection allocates again.
        /// </summary>
        byte[] cacheDMABuffer = new byte[0];
        /// <summary>
        /// Set by the constructor from whether CalibrateTDCRange let an exception out, and reported
        /// as TDC Init in both diagnostic texts.
        /// </summary>
        protected bool TDCInited = false;

        /// <summary>
        /// Created by InitHWAveraging. The averaging in CollectFreeRunData and
        /// DoHWAveragedDMATransfer uses it, so either StartCollection with
        /// NumberOfResultsToHWAverage above zero or a direct InitHWAveraging must come first.
        /// </summary>
        protected HWAvg_8xGT HWAvgMgr;
        /// <summary>
        /// Remembers that LED4 was turned red for a lost PLL lock, so that CollectFreeRunData
        /// restores the LED colour once, on the first call that sees the lock again.
        /// </summary>
        private bool SignalingPLLError = false;
        /// <summary>
        /// Running minimum of the times ReadTDCResult computes; starting at 100 means any reading
        /// below 100 replaces it. Tmax below starts at 0 and is only raised.
        /// </summary>
        double Tmin = 100;
        /// <summary>
        /// Index into Result.Gates while one record is parsed; ParseReturnData resets it to 0 for
        /// every record and advances it once per enabled gate.
        /// </summary>
        private int WhichGateCache;
        /// <summary>
        /// Total gate count taken from the processing setup in StartCollection, used to size any
        /// Result that ParseReturnData has to build.
        /// </summary>
        private int NumGatesCache;
        /// <summary>
        /// Selects between the two register sets in StartTDC, and between the two ways
        /// ReadTDCResult and GetTDCResult turn converter registers into a time.
        /// </summary>
        private bool TDCCalibrated = false;
        double Tmax = 0;

        /// <summary>
        /// Defaults to loading the FPGA image (LoadRBF true) and to the slower PLL setting
        /// (HighSpeed false).
        /// </summary>
        public AL8xGT(long BoardNumber) : this(BoardNumber, true, false)
        {
        }

        public AL8xGT(long BoardNumber, bool LoadRBF, bool HighSpeed)
        {
            // The order below matters: the hardware must exist before memory, constants, rate and
            // converter calibration can be read or set, and cal8xgt is built last because it
            // receives this.
            LogMessage(tsMainTrace.TraceInfo, string.Format("Board {0}", BoardNumber),
                "Creating 8xGT");
			// Logs which level each of the two trace switches is set to before any hardware is
			// touched.
			DisplayLogLevels();
            bool Done = false;
            highSpeed = HighSpeed;
            boardNumber = BoardNumber;
            DMATimeouts = 0;

            // The body runs once, since Done becomes true after the first CreateHardware; an
            // exception from CreateHardware leaves the constructor.
            while (!Done)
            {
                CreateHardware(BoardNumber, LoadRBF, HighSpeed);
                Done = true;
            }

            // Read from the hardware just created; CreateConstants needs it to size the Constants
            // object.
            AmountOfMemory = hardware.AmountOfMemory;

            CreateConstants(AmountOfMemory);
            // Rate by board style: xGT gives 1500 with HighSpeed and 1000 without, and D500 gives
            // 500; Diagnostics prints the matching 1.5, 1.0 or 0.5 GHz PLL line.
            if (hardware.boardStyle == eBoardStyle.xGT)
            {
                if (HighSpeed)
                {
                    SampleRate = 1500;
                }
                else
                {
                    SampleRate = 1000;
                }
            }
            else if (hardware.boardStyle == eBoardStyle.D500)
            {
                SampleRate = 500;
            }

            // A failed converter calibration does not stop construction; it only leaves TDCInited
            // false for the diagnostic text.
            try
            {
                CalibrateTDCRange();
                TDCInited = true;
            }
            catch
            {
                TDCInited = false;
            }
            // Turns the interleave bit on after calibration; ProgramAcqSection later writes it
            // again from each collection's Interleave flag.
            hardware.FPGA.INTERLEAVEW = 1;

            cal8xgt = new Calibration_8xGT(this);
            // Writes zero into the encoder position register through the EncCount setter.
            EncCount = 0;
            // The Diagnostics getter runs here even when info tracing is off, because the argument
            // is evaluated before LogMessage checks its flag. Every construction therefore builds
            // the full report, queries the A/D strings and can clear _diagnosticsFlag.
            LogMessage(tsMainTrace.TraceInfo, Diagnostics, "Diagnostics");
        }

        /// <summary>
        /// Creates a device specific Constants object
        /// </summary>
        /// <param name="MemoryAmount"></param>
        protected void CreateConstants(long MemoryAmount)
        {
            // Kept separate from the constructor so that the memory amount read from hardware
            // decides every constant the acquisition math uses.
            Constants = new Constants_AL8xGT(MemoryAmount);
        }

        /// <summary>
        /// Called from the base constructor before any derived constructor body runs, so an
        /// override can swap in another hardware object but cannot rely on state that a derived
        /// constructor body sets.
        /// </summary>
        protected virtual void CreateHardware(long BoardNumber, bool LoadRBF, bool HighSpeed)
        {
            hardware = new HW_8xGT(BoardNumber, LoadRBF, HighSpeed);
        }

        public virtual string BoardType
        {
            // Used as the heading of both diagnostic texts, with an extra e in the burn-in heading
            // on xGTe hardware.
            get { return "AL8xGT"; }
        }

        #region IALBoard Members

        /// <summary>
        /// The native sampling speed in MHz
        /// </summary>
        public int BaseRate
        {
            get
            {
                // The MHz rate chosen in the constructor; ParseReturnData doubles it for
                // interleaved collections when it fills in Result.SampleRate.
                return SampleRate;
            }
        }

        public nsNorriRix.nsHardware.SupportHW.IProcessingCaps PC
        {
            get
            {
                // The board itself implements IProcessingCaps, so the processing capabilities
                // object is this instance.
                return this;
            }
        }

        public int SerialNumber
        {
            get
            {
                // Assembled from user EEPROM bytes 5 to 8, with byte 8 as the most significant:
                // bytes 01 02 00 00 give 0x0201 = 513. A byte 8 of 0x80 or more makes the int
                // negative.
                int SerialNumber = hardware.userEEPROM.Data[8] << 24 | hardware.userEEPROM.Data[7] <<
                    16 | hardware.userEEPROM.Data[6] << 8 | hardware.userEEPROM.Data[5];
                return SerialNumber;
            }
        }

        /// <summary>
        /// SampleRate was added to complete the IALBoard Interface 
        /// for FPGATracker v8.2.6.0. This SampleRate is in MHz.
        /// </summary>
        public double SamplingRate
        {
            get
            {
                // Same value as BaseRate, widened to double.
                return BaseRate;
            }
        }

        public int FPGAVersion
        {
            get
            {
                return (int)hardware.FPGA.FPGAVERSION;
            }
        }

        public int OEMNumber
        {
            get
            {
                return hardware.FPGA.OEMNumber;
            }
            // Pass-through to the FPGA object in both directions.
            set { hardware.FPGA.OEMNumber = value; }
        }

        /// <summary>
        /// Get Sub System ID of FPGA
        /// </summary>
        public int subSystemID
        {
            get { return hardware.FPGA.subSystemID; }
            // The setter keeps only the low 16 bits of the value, through the ushort cast.
            set { hardware.FPGA.subSystemID = (ushort)value; }
        }

        /// <summary>
        /// Get Sub Vendor ID of FPGA
        /// </summary>
        public int subVendorID
        {
            get { return hardware.FPGA.subVendorID; }
            // The setter keeps only the low 16 bits of the value, through the short cast.
            set { hardware.FPGA.subVendorID = (short)value; }
        }

        /// <summary>
        /// returns the physical order number of the board.  It must be assigned 
        /// when factory tested.
        /// </summary>
        public int CustomerNumber
        {
            get
            {
                // Always reports 0, and the setter below discards what it is given, so Diagnostics
                // prints Customer # as 0.
                return 0;
            }
            set
            {
            }
        }



        /// <summary>
        /// A formatted text listing of all of the FPGA registers.  Useful for debugging 
        /// software or firmware.
        /// </summary>
        /// <returns></returns>
        public string DumpFPGARegs()
        {
            // Full register listing; Diagnostics appends it to the end of its text.
            return hardware.FPGA.DumpRegsFull(true);
        }

        public string DumpPLXRegs()
        {
            return hardware.FPGA.PLXDumpRegs();
        }

        public string DumpPciConfig()
        {
            return hardware.FPGA.DumpPciConfig();
        }
        /// <summary>
        /// Used to signification passing the Boards Diagnostics.  This will be true if 
        /// all diagnostic test pass.
        /// </summary>
        public bool DiagnosticsFlag
        {
            get
            {
                // Reflects the last Diagnostics or DiagnosticsBurnIn read. Before either has run
                // it is still true from the field initializer; the constructor, however, already
                // reads Diagnostics once.
                return _diagnosticsFlag;
            }
        }

        /// <summary>
        /// This is A diagnostic function used to determine the health of the OEM Board.  
        /// It reports very low level states such as PLL lock, AD Chip status and Board 
        /// Temperatures.
        /// </summary>
        public string Diagnostics
        {
            get
            {

                // Reading this property has side effects: it queries hardware status and A/D
                // strings, and it clears _diagnosticsFlag on any failed check without ever setting
                // it back to true.
                string retVal = BoardType + " Diagnostics\n" +
                    "------------------\n";
                Version v = new Version();
                string fv = v.FullName();
                // Splits FullName on commas into at most four parts and prints the second, which
                // is the text after the first comma.
                string[] fvData = fv.Split(new Char[] { ',' }, 4);
                retVal += string.Format("LORBERIO_Hardware{0}\n\n", fvData[1]);
                retVal += string.Format(" ALPLX Type:\n  {0}\n\n",
                    hardware.FPGA.P.ToString());
                retVal += "Serial Number : " + SerialNumber.ToString() + "\n";
                retVal += "Customer #    : " + this.CustomerNumber.ToString() + "\n";
                retVal += "FPGA Version  : " + FPGAVersion.ToString("X6") + "\n";
                // The custom format #,# groups thousands, so 268435456 prints as 268,435,456; a
                // memory size of zero prints as an empty string.
                retVal += "Memory Size   : " + string.Format("{0:#,#}\n",
                    hardware.AmountOfMemory);
                retVal += "Memory Ver/Smp: " + string.Format("0x{0:X2}/0x{1:X2}\n",
                    hardware.MemoryVersion, hardware.MemoryStamp);
                retVal += "TDC Init      : " + TDCInited.ToString() + "\n";
                int x;
                retVal += "FB Revision   : ";
                // Prints the first eight feature map bytes as one run of hex pairs, two digits per
                // byte.
                for (x = 0; x < 8; x++)
                {
                    retVal += string.Format("{0:X2}", hardware.Features.Map[x]);
                }
                retVal += "\n";
                if (hardware.boardStyle == eBoardStyle.xGT)
                {
                    if (highSpeed == true)
                    {
                        retVal += "PLL Speed     : 1.5 GHz\n";
                    }
                    else
                    {
                        retVal += "PLL Speed     : 1.0 GHz\n";
                    }
                }
                else if (hardware.boardStyle == eBoardStyle.D500)
                {
                    retVal += "PLL Speed     : 0.5 GHz\n";
                }

                if (hardware.extClock == false)
                {
                    retVal += "Clock Type    : Internal\n";
                }
                else
                {
                    retVal += "Clock Type    : External\n";
                }

                // Each of the four lock checks adds a line only when a lock register reads
                // something other than 1, and clears the flag; a locked board adds no lock lines
                // at all.
                if (hardware.FPGA.PLLSTATUS != 1)
                {
                    retVal += "PLL Status    : UNLOCKED\n";
                    _diagnosticsFlag = false;
                }
                if (hardware.FPGA.ADATALOCK != 1)
                {
                    retVal += "RX Clk A Pll  : UNLOCKED\n";
                    _diagnosticsFlag = false;
                }
                if (hardware.FPGA.BDATALOCK != 1)
                {
                    retVal += "RX Clk B Pll  : UNLOCKED\n";
                    _diagnosticsFlag = false;
                }
                if (hardware.FPGA.MEMORYLOCK != 1)
                {
                    retVal += "Memory Clk Pll: UNLOCKED\n";
                    _diagnosticsFlag = false;
                }
                retVal += "PCB Rev       : " + hardware.cal.pcBoardRevision.ToString() + "\n";
                retVal += "Component Rev : " + hardware.cal.componentRevision.ToString() + "\n";

                if (hardware.isxGTe)
                {
                    retVal += "Bus Type      : PCI Express\n";
                }
                else
                {
                    retVal += "Bus Type      : PCI\n";
                }
                // Tests bit 0 of the PCI EEPROM byte at offset 0x1d; the line below tests bit 24
                // of the bridge register at offset 0x8.
                if ((hardware.FPGA.pciEEPROM[0x1d] & 0x1) > 0)
                {
                    retVal += "PCI 2.2 EEPROM: Enabled\n";
                }
                else
                {
                    retVal += "PCI 2.2 EEPROM: Disabled\n";
                }

                if ((hardware.FPGA.P.Get_PLX_uint(0x8) & 0x01000000) > 0)
                {
                    retVal += "PCI 2.2 Reg   : Enabled\n";
                }
                else
                {
                    retVal += "PCI 2.2 Reg   : Disabled\n";
                }

                retVal += "-------Hardware Supported Features-------\n";

                retVal += string.Format("subSystemID   : 0x{0:X4} \n",
                    hardware.FPGA.subSystemID);
                retVal += "minSRD is " + hardware.Features.MinSRD.ToString() + "\n";
                if (hardware.Features.RelativeThresholdGates == true)
                {
                    retVal += "Relative Threshold Gates\n";
                }
                if (hardware.Features.LinearGates == true)
                {
                    retVal += "Linear Gates\n";
                }
                if (hardware.Features.CustomThresholdGates == true)
                {
                    retVal += "Custom Threshold Gates\n";
                }
                if (hardware.Features.Interleave == true)
                {
                    retVal += "Interleave\n";
                }
                if (hardware.Features.DualChannel == true)
                {
                    retVal += "Dual Channel\n";
                }
                // The PLL feature lines are printed only for the xGT style; a D500 shows none of
                // them, whatever the feature map holds.
                if (hardware.boardStyle == eBoardStyle.xGT)
                {
                    if (hardware.Features.PLL10 == true)
                    {
                        retVal += "PLL 1.0 GHz\n";
                    }
                    if (hardware.Features.PLL15 == true)
                    {
                        retVal += "PLL 1.5 GHz\n";
                    }
                }
                retVal += "-----------------------------------------\n";

                byte ad;
                string temp;
                // Walks 24 A/D status strings, indexes 0 to 23, skipping index 8 on xGTe boards.
                // Any string containing an asterisk marks a failed reading and clears the flag.
                for (ad = 0; ad < 24; ad++)
                {
                    //The SSL is not populated on an xGTe so skip getting the info.
                    if ((ad == 8) && (hardware.isxGTe))
                    {
                        continue;
                    }
                    temp = hardware.testads.GetADString(ad);
                    if (temp.Contains("*"))
                    {
                        _diagnosticsFlag = false;
                    }
                    retVal += temp + "\n";
                }

                retVal += "-----------------------------------------\n";
                // Each temperature is cast to int, so 41.9 prints as 41. The FPGA and ADC monitors
                // each give an external and an internal reading, labelled here as four separate
                // sensors.
                retVal += string.Format("FPGA Temperature : {0:d} deg C\n",
                    (int)hardware.TempMonitorFPGA.Ext_Temp);
                retVal += string.Format("A/D  Temperature : {0:d} deg C\n",
                    (int)hardware.TempMonitorADC.Ext_Temp);
                retVal += string.Format("Osc  Temperature : {0:d} deg C\n",
                    (int)hardware.TempMonitorFPGA.Int_Temp);
                retVal += string.Format("Brd  Temperature : {0:d} deg C\n",
                    (int)hardware.TempMonitorADC.Int_Temp);
                retVal += "-----------------------------------------\n";
                // The three error counters since construction or the last ClearDiagCounters; the
                // DMA timeout counter is labelled Trigger Timeouts.
                retVal += string.Format("Trigger Timeouts : {0:d}\n", DMATimeouts);
                retVal += string.Format("Trigger OverRuns : {0:d}\n", TriggerOverRuns);
                retVal += string.Format("Marker DWords    : {0:d}\n", MarkerErrors);
                retVal += "-----------------------------------------\n";
                retVal += DumpFPGARegs();
                return retVal;
            }
        }

        public string DiagnosticsBurnIn
        {
            get
            {
                // Burn-in resets the flag first, so it reflects only this report: PLL lock and the
                // A/D strings. The other three lock registers are not checked here.
                _diagnosticsFlag = true;
                string retVal;
                if (hardware.isxGTe)
                {
                    retVal = BoardType + "e Burnin\n";
                }
                else
                {
                    retVal = BoardType + " Burnin\n";
                }
                retVal += "------------------\n";
                retVal += string.Format("subSystemID      : 0x{0:X4} \n",
                hardware.FPGA.subSystemID);
                // Integer division by 1048576 gives whole megabytes, so 268435456 bytes prints as
                // 256.
                retVal += "Memory Size (MB) : " + string.Format("{0:#,#}\n",
                    hardware.AmountOfMemory / 1048576);
                retVal += "Memory Ver/Stamp : " + string.Format("0x{0:X2} / 0x{1:X2}\n",
                    hardware.MemoryVersion, hardware.MemoryStamp);
                retVal += "TDC Init         : " + TDCInited.ToString() + "\n";
                int x;
                retVal += "FB Revision      : ";
                for (x = 0; x < 8; x++)
                {
                    retVal += string.Format("{0:X2}", hardware.Features.Map[x]);
                }
                retVal += "\n";

                if (hardware.FPGA.PLLSTATUS != 1)
                {
                    retVal += "PLL Status       : UNLOCKED\n";
                    _diagnosticsFlag = false;
                }

                retVal += string.Format("A/D  Temperature : {0:d} deg C\n",
                    (int)hardware.TempMonitorADC.Ext_Temp);
                retVal += "\n";

                byte ad;
                string temp;
                for (ad = 0; ad < 24; ad++)
                {
                    //The SSL is not populated on an xGTe so skip getting the info.
                    if ((ad == 8) && (hardware.isxGTe))
                    {
                        continue;
                    }
                    temp = hardware.testads.GetADString(ad);
                    if (temp.Contains("*"))
                    {
                        _diagnosticsFlag = false;
                    }
                    retVal += temp + "\n";
                }

                return retVal;
            }
        }

        /// <summary>
        /// The number of modifiable followers on the system.  Currently a const accross all systems.
        /// </summary>
        public int NumFollowers
        {
            // Fixed at four, matching the four follower register sets written in
            // ProgramProcessingSection and the four follower dwords parsed in ParseReturnData.
            get { return 4; }
        }

        /// <summary>
        /// The number of Peak detectors supported.  Default naming convention follows AR
        /// </summary>
        public int NumPeakDetectors
        {
            // Low nibble of NGPR. With NGPR 0x23 this gives 3 peak detectors, and
            // NumSPPeakDetectors below gives 2 from the high nibble.
            get { return hardware.FPGA.NGPR & 15; }
        }

        /// <summary>
        /// The number of Range Signal Peak Detectors to be supported.
        /// </summary>
        public int NumSPPeakDetectors
        {
            get { return (hardware.FPGA.NGPR & 0xF0) >> 4; }
        }

        /// <summary>
        /// The number of gates supported per peak detector
        /// </summary>
        public int NumGatesPerPeakDetector
        {
            get { return hardware.FPGA.PDGATENUM; }
        }

        /// <summary>
        /// Calculate the Gain in for the BNC External Trigger
        /// </summary>
        /// <param name="mV"></param>
        /// <returns></returns>
        public int CalcBNCTriggerRange(int mV)
        {
            int val = 0;
            // Maps millivolts onto a 12-bit DAC code that falls as the voltage rises. 0 mV gives
            // 2031, 3132 mV gives 2031 − 1000 = 1031, and −3132 mV gives 3031. The cast truncates
            // toward zero, and the clamps below hold the code within 0 to 4095.
            val = 2031 - (int)(mV / 3.132);

            if (val < 0)
            {
                val = 0;
            }
            if (val > 4095)
            {
                val = 4095;
            }
            return (val);
        }

        /// <summary>
        /// Calculate the Gain for the Trigger Threshold mode. 
        /// </summary>
        /// <param name="Thres_mV"></param>
        /// <param name="inRange_mV"></param>
        /// <returns></returns>
        public int CalcThresholdTriggerRange(int Thres_mV, double inRange_mV)
        {
            // Scales the threshold to a signed 8-bit fraction of the input range: 100 mV of 500 mV
            // gives 0.2 × 256 = 51.2, truncated to 51. 250 of 500 would give 128, which is clamped
            // to 127.
            int Ret = (int)(Thres_mV / inRange_mV * 256);
            if (Ret > 127)
            {
                Ret = 127;
            }
            else if (Ret < -128)
            {
                Ret = -128;
            }
            return Ret;
        }

        /// <summary>
        /// Rounds up the Value to the specified Granularity
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Gran"></param>
        /// <returns>Guaranteed Granular Value >= Value</returns>
        private int RoundInt(int Value, int Gran)
        {
            // With Value 10 and Gran 4, v is 2 and the result is 12; 12 stays 12. A negative Value
            // gives a negative remainder in C#, so it is returned unchanged, and a Gran of 0
            // throws DivideByZeroException.
            int v = Value % Gran;
            if (v > 0)
            {
                return Value + Gran - v;
            }
            return Value;
        }

        /// <summary>
        /// Defines the trigger source.  All 
        /// TriggerSources are handled, input, cable length issues and Trigger style (Rising Edge),
        /// however it is here so that it can be set the general trigger mode.
        /// </summary>
        private eTriggerMode TriggerSource
        {
            // The getter reports Undefined whatever was set, so only the setter matters; it is
            // used once per collection, from ProgramAcqSection.
            get { return eTriggerMode.Undefined; }
            set
            {
                // Each case writes the trigger source and the routing of the BNC and SMC
                // connectors. Software and ManualSoftware write identical values, and
                // SoftwareSMCOutDisable differs from them only in SMCOUT 0.
                switch (value)
                {
                    case eTriggerMode.Software:
                        {
                            hardware.FPGA.TRIGSRC = 0;
                            hardware.FPGA.BNCSRC = 0;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCPOL = 1;
                            hardware.FPGA.SMCSRC = 0;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.ManualSoftware:
                        {
                            hardware.FPGA.TRIGSRC = 0;
                            hardware.FPGA.BNCSRC = 0;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCPOL = 1;
                            hardware.FPGA.SMCSRC = 0;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        {
                            hardware.FPGA.TRIGSRC = 0;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCSRC = 0;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCPOL = 1;

                            hardware.FPGA.SMCSRC = 0;
                            hardware.FPGA.SMCOUT = 0;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.SMC:
                        {
                            hardware.FPGA.TRIGSRC = 1;
                            hardware.FPGA.BNCSRC = 7;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCPOL = 1;

                            hardware.FPGA.SMCSRC = 0;
                            hardware.FPGA.SMCOUT = 0;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.BNC:
                        {
                            // In the BNC modes the BNC connector is an input (BNCOUTPUT 0). This
                            // case and BNC_QTRIGtoSMC also switch on the 50 ohm load, while
                            // BNC_wSMC_Enable leaves it off; BNCPOL is not written in any of the
                            // three.
                            hardware.FPGA.TRIGSRC = 2;
                            hardware.FPGA.BNCSRC = 0;
                            hardware.FPGA.BNCOUT = 0;
                            hardware.FPGA.BNCOUTPUT = 0;
                            hardware.FPGA.SMCSRC = 2;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 1;
                        }
                        break;
                    case eTriggerMode.Encoder:
                        {
                            hardware.FPGA.TRIGSRC = 3;
                            hardware.FPGA.BNCSRC = 3;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCPOL = 1;
                            hardware.FPGA.SMCSRC = 3;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.A_Threshold:
                        {
                            hardware.FPGA.TRIGSRC = 4;
                            hardware.FPGA.BNCSRC = 4;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCPOL = 1;

                            hardware.FPGA.SMCSRC = 4;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.B_Threshold:
                        {
                            hardware.FPGA.TRIGSRC = 5;
                            hardware.FPGA.BNCSRC = 5;
                            hardware.FPGA.BNCOUT = 3;
                            hardware.FPGA.BNCOUTPUT = 1;
                            hardware.FPGA.BNCPOL = 1;

                            hardware.FPGA.SMCSRC = 5;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                            hardware.FPGA.BNC50OHMS = 0;
                        }
                        break;
                    case eTriggerMode.BNC_QTRIGtoSMC:
                        {
                            hardware.FPGA.TRIGSRC = 2;
                            hardware.FPGA.BNCSRC = 0;
                            hardware.FPGA.BNCOUT = 0;
                            hardware.FPGA.BNCOUTPUT = 0;

                            hardware.FPGA.SMCSRC = 3;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;

                            hardware.FPGA.BNC50OHMS = 1;
                        }
                        break;
                    case eTriggerMode.BNC_wSMC_Enable:
                        {
                            hardware.FPGA.TRIGSRC = 2;
                            hardware.FPGA.BNCSRC = 0;
                            hardware.FPGA.BNCOUT = 0;
                            hardware.FPGA.BNCOUTPUT = 0;
                            hardware.FPGA.BNC50OHMS = 0;

                            hardware.FPGA.SMCSRC = 5;
                            hardware.FPGA.SMCOUT = 3;
                            hardware.FPGA.SMCPOL = 1;
                        }
                        break;
                    default:
                        // Any mode not listed here throws, after ProgramAcqSection has already
                        // written its timing registers. The case order after default does not
                        // matter in C#.
                        throw new System.ApplicationException("Invalid Trigger Mode for this Board Type");
                    case eTriggerMode.Advanced:
                        // Advanced leaves the routing untouched; ProgramAcqSection writes ATC,
                        // BNCCON and SMCCON from AdvancedTriggerValue instead.
                        break;
                }
            }
        }

        /// <summary>
        /// Calculates the Internal Acquisition Variables for the Programming
        /// </summary>
        /// <remarks>
        /// AcqParams  - Desired Head can find issues in gates prior to the actual RF Waveform showing
        /// in the final data.  It is calculated to compensate for this and to know when this point is or 
        /// what direction it is in.</remarks>
        /// <param name="ap"></param>
        protected virtual void CalculateISvars(AcqParams_AL8xGT ap)
        {
            int Start = ap.AcqStart; //Start of Waveform in Samples
            int Length = ap.AcqLength; //Length of Waveform in Samples
            int WFStart = ap.WaveformStart; //Strip start in Samples
            int WFLength = ap.WaveformLength; //Strip Length in Samples
            eTriggerMode trigMode = ap.TriggerMode; //Trig Mode
            // The divisor is stored one below the rate, so a SampleRateDivisor of 0 means every
            // sample is kept.
            int sr = ap.SampleRateDivisor + 1; //Sample Decimation Rate
            int p = ap.InterpolationFactor; //Interpolation type

            // Interleaved collections pass 0 as the channel count to the offset correction;
            // otherwise it is 1 or 2.
            int numCh = (ap.Interleave == true) ? 0 : ap.numChannels; //number of channels
            int SR = sr; //Sample Decimation Rate
            //Calulate Secondary Decimation Rate Parameters

            int Pri = 0;
            // Only Mixed mode moves factors of two into the primary decimator. In any other mode
            // Pri stays 0 and SR keeps the full rate.
            if (ap.DecimationMode == AcqParams_AL8xGT.eDecimationMode.Mixed)
            {
                // At most two factors of two are moved from the decimation rate into the primary
                // decimator, and only in Mixed mode. With SR = 8 this gives Pri = 2 and SR = 2;
                // with SR = 6 it gives Pri = 1 and SR = 3; an odd SR is left unchanged.
                while ((SR > 1) && (SR % 2 == 0) && (Pri < 2))
                {
                    Pri++;
                    SR /= 2;
                }
            }
            // ProgramAcqSection writes this into WDEC, and PrimaryDecimationCorrection_AR below
            // adds its delay to the start.
            ap.isPriDeci = Pri;

            //Calculate AR
            //Memory Allocation
            //Internally we don't care about anything other that decimation rate.  
            //They were to simplify the User interface.  This means that sr is going to 
            //be readjusted following the PriDeci calcuation.
            ap.isSRD = SR;
            // From here on sr is the residual decimation left after the primary decimator, not the
            // requested rate.
            sr = SR;
            //Divide by Interp Rate

            //Add in System Delay
            int StartLORBERIO = Start;
            // The correction is multiplied by p before dividing by sr, so integer truncation
            // happens once: a correction of 10 with p 4 and sr 3 adds 40 / 3 = 13.
            StartLORBERIO += Constants.AcqOffsetCorrection_AR(trigMode, numCh, highSpeed) * p / sr;
            StartLORBERIO += Constants.PrimaryDecimationCorrection_AR(Pri);

            // This is floor division by p, so negative starts round toward minus infinity rather
            // than toward zero. With StartLORBERIO = -5, p = 2 and sr = 1, (-5 - 2 + 1) / 2 = -3 gives
            // AST = -3, where plain -5 / 2 would give -2.
            int AST = (StartLORBERIO >= 0) ? (StartLORBERIO / p) * sr : ((StartLORBERIO - p + 1) / p) * sr;
            // AST starts as the start in decimated samples scaled back up by sr, then moves
            // earlier by the interpolator offset for this factor; DST keeps that shifted value.
            AST -= Constants.IntOffset_AR(p);
            int DST = AST; //Total Number of samples to jump back

            //Calculate SR
            int IST = ((DST + Constants.IntOffset_AR(p)) * p) / sr;
            // IST is the start rounded down to a multiple of p, because DST plus the offset
            // restores (floor(S / p)) × sr and the sr factors cancel. RV is therefore the start
            // modulo p, always 0 to p − 1: S = 101 with p 2 gives IST 100 and RV 1, and S = −5
            // gives IST −6 and RV 1.
            int RV = StartLORBERIO - IST;
            // Rounds the length plus the extra start samples and the correction up to whole
            // multiples of p, then scales by sr. A sum of 1003 with p 2 and sr 3 gives (1003 + 1)
            // / 2 = 502, so AL is 1506.
            int AL = ((Length +
                RV +
                Constants.ILengthCorrection_SR(p) +
                p - 1) / p) * sr;

            //Calculate DR
            int DL = (AL - 1) / sr + 1;

            //Calculate IR
            int IL = DL * p - Constants.ILengthCorrection_SR(p);

            // DL recovers the rounded-up count, (1506 − 1) / 3 + 1 = 502 in the example, and IL is
            // DL × p minus the length correction. These is* values are the contract that
            // ProgramAcqSection, ParseReturnData and CalcDMASize read, so this method must run
            // first.
            ap.isExtraStartSamples_SR = RV;
            ap.isAStart_AR = AST;
            ap.isDStart_DR = DST;
            ap.isIStart_SR = IST;
            ap.isALength = AL;
            ap.isDLength = DL;
            ap.isILength = IL;

        }

        /// <summary>
        /// Program the appropriate FPGA Memory Area with Data
        /// </summary>
        /// <param name="ap"></param>
        protected virtual void ProgramAcqSection(AcqParams_AL8xGT ap)
        {
            int WFStart = ap.WaveformStart;
            int WFLength = ap.WaveformLength;
            int Full = ap.FullWaveFormDownloads;
            eTriggerMode trigMode = ap.TriggerMode;
            int interp = ap.InterpolationFactor;
            int MTC = ap.MultiTriggerCount;
            int MTH = ap.MultiTriggerHoldoff;
            int sr = ap.isSRD;
            int AST = ap.isAStart_AR;
            int IST = ap.isIStart_SR;
            int AL = ap.isALength;
            int IL = ap.isILength;
            int Extra = ap.isExtraStartSamples_SR;
            int si = Constants.BlockSize;
            // The channel and interleave checks run only when the feature map is valid; otherwise
            // any combination is programmed as given.
            if (hardware.Features.ValidFearuteMap == true)
            {
                if ((ap.numChannels == 2) && (hardware.Features.DualChannel == false))
                {
                    throw new exHardware("This board does not support dual Channel Mode.");
                }
                if ((ap.Interleave == true) && (hardware.Features.Interleave == false))
                {
                    throw new exHardware("This board does not support Interleave Mode.");
                }
            }

            if (ap.numChannels == 1)
            {
                // In single channel mode one block holds twice as many samples of that channel, so
                // the sample count per block doubles.
                si *= 2;
            }

            int AT, DT;
            ushort SPT;
            bool pre;
            uint APT;
            // Splits the start into whole blocks (DT) and leftover samples (SPT) measured from the
            // pre/post boundary. With si 64, AST 1000 past the boundary, AL 1506 and sr 3: SPT is
            // 40, DT is 15, and APT is (1506 + 40 + 127 + 48) / 64 = 26.
            if (AST >= Constants.PrePostBoundary_AR)
            {
                pre = false;
                AT = AST - Constants.PrePostBoundary_AR;
                SPT = (ushort)(AT % si);
                DT = AT / si;
                APT = (uint)((AL + SPT + (2 * si - 1) + (16 * sr)) / si);
            }
            else
            {
                pre = true;
                // For starts before the boundary the distance is measured backwards. The block
                // count gets 256 more samples of margin and is raised to at least DT + 2 and at
                // least 4, so it covers the pretrigger span.
                AT = Constants.PrePostBoundary_AR - 1 - AST;
                SPT = (ushort)(AT % si);
                DT = AT / si;
                APT = (uint)((AL + SPT + (2 * si - 1) + (16 * sr) + 256) / si);
                if (APT <= DT + 1)
                {
                    APT = (uint)(DT + 2);
                }
                if (APT < 4)
                {
                    APT = 4;
                }
            }

            hardware.FPGA.WDEC = (byte)ap.isPriDeci;
            // Written and then read back; if the register does not hold sr − 1, this decimation is
            // not available and the collection stops with exHardware.
            hardware.FPGA.SAMPLERATE = (byte)(sr - 1);
            if (hardware.FPGA.SAMPLERATE != (byte)(sr - 1))
            {
                throw new exHardware("Invalid Sample Rate");
            }
            if (pre == true)
            {
                hardware.FPGA.PRETRIGGER = 1;
            }
            else
            {
                hardware.FPGA.PRETRIGGER = 0;
            }
            hardware.FPGA.ACQLEN = (uint)(AL + Constants.ALengthCorrection_AR);
            hardware.FPGA.CACQLEN = APT;
            if (ap.numChannels == 1)
            {
                // The fine post delay is in samples of the stored stream, so dual channel mode,
                // with both channels interleaved in the stream, doubles it.
                hardware.FPGA.FPOSTDELAY = SPT;
            }
            else
            {
                hardware.FPGA.FPOSTDELAY = (ushort)(SPT * 2);
            }
            hardware.FPGA.CPOSTDELAY = (uint)DT;
            // Memory divided by bytes per block and by blocks per record (APT + 1), minus one.
            // 268435456 bytes with a block size of 32 and APT 26 gives 4194304 / 27 = 155344, so
            // NUMWF is 155343.
            hardware.FPGA.NUMWF = (uint)(Constants.AmountOfMemory /
                (2 * Constants.BlockSize) /
                (APT + 1)) - 1;
            // The strip offset includes RV, so that the strip begins at the requested start rather
            // than at the rounded interpolator start.
            hardware.FPGA.WDGOFF = (uint)(WFStart + Extra);
            hardware.FPGA.WDGLEN = (uint)(WFLength + Constants.WFLengthCorrection_SR);
            // A strip shorter than two samples is raised to two.
            if (hardware.FPGA.WDGLEN < 2) hardware.FPGA.WDGLEN = 2;
            hardware.FPGA.WDGNA = (uint)Full;

            int SSPDTime;
            if (highSpeed == true)
            {
                SSPDTime = 128;
            }
            else
            {
                // The expression evaluates to 151; 128 is used in high-speed mode.
                SSPDTime = (151 * 1000 / 1000); //151 Is for 8000, should scale to current Sample Rate
            }
            double SamplesInSPD;
            // A nonzero holdoff is raised to at least the estimated record time: with SSPDTime
            // 151, DT 15 and APT 26 in dual mode that is 151 × 44 = 6644. Single channel counts
            // APT twice.
            if (MTH > 0)
            {
                if (MTC == 0)
                    MTC = 1;
                SamplesInSPD = 0;
                if (ap.numChannels == 2)
                    SamplesInSPD = SSPDTime * (DT + APT + 3);
                else
                    SamplesInSPD = SSPDTime * (DT + APT * 2 + 3);
                if (MTH < SamplesInSPD)
                    MTH = (int)SamplesInSPD;
            }
            else
            {
                // Without a holdoff only one trigger per burst is used, so MTCNT becomes 0.
                MTC = 1;
            }
            if (ap.TriggerMode == eTriggerMode.InternalRepRate)
            {
                // The internal repetition mode always writes 255, whatever the multi-trigger
                // count.
                hardware.FPGA.MTCNT = 255;
            }
            else
            {
                hardware.FPGA.MTCNT = (byte)(MTC - 1);
            }
            if (MTH > 2)
            {
                // The register holds the holdoff minus 2; holdoffs of 2 or less write 0.
                hardware.FPGA.MTHOLDOFF = (uint)(MTH - 2);
            }
            else
            {
                hardware.FPGA.MTHOLDOFF = 0;
            }
            // Factor 2 writes mode 1 and factor 4 writes mode 2; 3 and every other factor write
            // mode 0.
            switch (ap.InterpolationFactor)
            {
                case 2:
                    hardware.FPGA.INTPMODE = 1;
                    break;
                case 4:
                    hardware.FPGA.INTPMODE = 2;
                    break;
                case 3:
                default:
                    hardware.FPGA.INTPMODE = 0;
                    break;
            }
            TriggerSource = ap.TriggerMode;
            hardware.FPGA.TRIGPOL = ap.TriggerPol;

            if (ap.TriggerMode == eTriggerMode.Advanced)
            {
                // AdvancedTriggerValue packs three fields: bits 0 to 3 go to ATC, bits 8 to 13 to
                // BNCCON, and bits 16 to 21 to SMCCON. 0x00050203 gives 3, 2 and 5.
                byte ATrigValue = (byte)(ap.AdvancedTriggerValue & 15);
                byte BNCTrigValue = (byte)((ap.AdvancedTriggerValue >> 8) & 63);
                byte SMCTrigValue = (byte)((ap.AdvancedTriggerValue >> 16) & 63);
                hardware.FPGA.ATC = ATrigValue;
                hardware.FPGA.BNCCON = BNCTrigValue;
                hardware.FPGA.SMCCON = SMCTrigValue;
            }

            hardware.FPGA.TRIGWIDTH = 1;

            // DMA lengths are rounded to 4 samples in single channel and 2 in dual, then
            // multiplied by the channel count: a strip of 10 single gives 12, and 11 dual gives 12
            // × 2 = 24. Four is the floor.
            int dgran = (ap.numChannels == 1) ? 4 : 2;
            ap.isDMAWaveformLength = RoundInt(WFLength, dgran) * ap.numChannels;
            if (ap.isDMAWaveformLength < 4)
            {
                ap.isDMAWaveformLength = 4; //Absolute Minimum
            }
            // The full download length is rounded the same way from IL, the interpolated length
            // CalculateISvars produced.
            ap.isDMAFullWaveformLength = RoundInt(IL, dgran) * ap.numChannels; ;
            if (ap.isDMAFullWaveformLength < 4)
            {
                ap.isDMAFullWaveformLength = 4; //Absolute Minimum
            }

            if ((ap.numChannels == 1) && (ap.Interleave == false))
            {
                hardware.FPGA.SINGLE_CHAN = 1;
            }
            else
            {
                hardware.FPGA.SINGLE_CHAN = 0;
            }
            // The A/D chip and the FPGA interleave bit always get the same value; this also
            // replaces the 1 the constructor wrote.
            if (ap.Interleave == false)
            {
                hardware.ADChip.Interleave = 0;
                hardware.FPGA.INTERLEAVEW = 0;
            }
            else
            {
                hardware.ADChip.Interleave = 1;
                hardware.FPGA.INTERLEAVEW = 1;
            }


            // SINGLE_CHAN is written a second time, after the interleave registers, with the same
            // condition.
            if ((ap.numChannels == 1) && (ap.Interleave == false))
                hardware.FPGA.SINGLE_CHAN = 1;
            else
                hardware.FPGA.SINGLE_CHAN = 0;
        }

        /// <summary>
        /// Program  all of the Signal Processing Parameters.
        /// </summary>
        /// <param name="ap"></param>
        protected virtual void ProgramProcessingSection(AcqParams_AL8xGT ap)
        {
            hardware.FPGA.TESTSEL = ap.TestSel;
            // These three strip registers are saved and written back at the end, so they end with
            // the values ProgramAcqSection set, whatever the processing writes do to them.
            uint WD_O = hardware.FPGA.WDGOFF;
            uint WD_L = hardware.FPGA.WDGLEN;
            uint WD_NA = hardware.FPGA.WDGNA;

            ProcessingSetup ps = ap.Processing;

            // Processing off means each record carries only the 4-byte marker after its waveform,
            // which is the size ParseReturnData steps over.
            hardware.FPGA.PDENABLE = 0;
            ap.isDMAResultSize = 4;
            if (ap.Processing.Enable == true)
            {

                hardware.FPGA.PDADDCLR = 1;
                hardware.FPGA.FOLNEGOFF = (ushort)ap.Processing.NegativeOffsetDelay;
                // Followers 1 and 3 always get the granularity offset. Followers 2 and 4 get it
                // only when their Reference is 0; otherwise their offset is written as given.
                hardware.FPGA.FOL1OFF = (uint)(ps.Followers[0].Offset + ap.GranularityOffset);
                hardware.FPGA.FOL1LEN = (uint)(ps.Followers[0].Length);
                hardware.FPGA.FOL1THRES = (ushort)(ps.Followers[0].Threshold);
                hardware.FPGA.FOL1MODEA = (byte)(ps.Followers[0].AbsValue ? 1 : 0);
                hardware.FPGA.FOL1MODEPT = (byte)(ps.Followers[0].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL1CHAN = (byte)(ps.Followers[0].Channel);
                if (ps.Followers[1].Reference == 0)
                {
                    hardware.FPGA.FOL2OFF = (uint)(ps.Followers[1].Offset + ap.GranularityOffset);
                }
                else
                {
                    hardware.FPGA.FOL2OFF = (uint)(ps.Followers[1].Offset);
                }
                hardware.FPGA.FOL2LEN = (uint)(ps.Followers[1].Length);
                hardware.FPGA.FOL2THRES = (ushort)(ps.Followers[1].Threshold);
                hardware.FPGA.FOL2MODEA = (byte)(ps.Followers[1].AbsValue ? 1 : 0);
                hardware.FPGA.FOL2MODEPT = (byte)(ps.Followers[1].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL2CHAN = (byte)(ps.Followers[1].Channel);
                hardware.FPGA.FOL2REF = (byte)(ps.Followers[1].Reference);
                hardware.FPGA.FOL3OFF = (uint)(ps.Followers[2].Offset + ap.GranularityOffset);
                hardware.FPGA.FOL3LEN = (uint)(ps.Followers[2].Length);
                hardware.FPGA.FOL3THRES = (ushort)(ps.Followers[2].Threshold);
                hardware.FPGA.FOL3MODEA = (byte)(ps.Followers[2].AbsValue ? 1 : 0);
                hardware.FPGA.FOL3MODEPT = (byte)(ps.Followers[2].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL3CHAN = (byte)(ps.Followers[2].Channel);
                if (ps.Followers[3].Reference == 0)
                {
                    hardware.FPGA.FOL4OFF = (uint)(ps.Followers[3].Offset + ap.GranularityOffset);
                }
                else
                {
                    hardware.FPGA.FOL4OFF = (uint)(ps.Followers[3].Offset);
                }
                hardware.FPGA.FOL4LEN = (uint)(ps.Followers[3].Length);
                hardware.FPGA.FOL4THRES = (ushort)(ps.Followers[3].Threshold);
                hardware.FPGA.FOL4MODEA = (byte)(ps.Followers[3].AbsValue ? 1 : 0);
                hardware.FPGA.FOL4MODEPT = (byte)(ps.Followers[3].PosThresCross ? 1 : 0);
                hardware.FPGA.FOL4CHAN = (byte)(ps.Followers[3].Channel);
                hardware.FPGA.FOL4REF = (byte)(ps.Followers[3].Reference);

                // All detector references are written before any gate, so that each gate commit
                // below applies to a detector whose reference is already set.
                for (int i = 0; i < ps.PeakDetectors.Length; i++)
                {
                    hardware.FPGA.SetReference(i, (byte)(int)ps.PeakDetectors[i].Reference);
                }
                for (int i = 0; i < ps.PeakDetectors.Length; i++)
                {
                    // Each gate fills the staging registers, and the PDTRANS write commits them to
                    // detector i. The first null gate ends the list, and after the list one more
                    // commit, with offset 0 and enable 0, closes that detector.
                    for (int j = 0; j < ps.PeakDetectors[i].Gates.Length; j++)
                    {
                        if (ps.PeakDetectors[i].Gates[j] == null)
                            break;
                        if ((j == 0) && ((int)ps.PeakDetectors[i].Reference == 0))
                        {
                            //The first gate of a detector without a follower reference also
                            //carries the granularity offset.
                            hardware.FPGA.PDOFF = (uint)(ps.PeakDetectors[i].Gates[j].Offset +
                                ap.GranularityOffset - 1);
                        }
                        else
                        {
                            hardware.FPGA.PDOFF = (uint)(ps.PeakDetectors[i].Gates[j].Offset - 1); //Offset
                        }
                        hardware.FPGA.PDGLEN = (uint)(ps.PeakDetectors[i].Gates[j].Length); //Length
                        hardware.FPGA.PDTHRES = (ushort)(ps.PeakDetectors[i].Gates[j].Threshold); //Threshold
                        hardware.FPGA.PDMODEABS = (byte)(ps.PeakDetectors[i].Gates[j].Absmode ? 1 : 0); //Absmode
                        hardware.FPGA.PDMODEEN = (byte)(ps.PeakDetectors[i].Gates[j].Enable ? 1 : 0); //Enable
                        hardware.FPGA.PDCHAN = (byte)(ps.PeakDetectors[i].Gates[j].Channel); //Channel
                        hardware.FPGA.PDTRANS = (byte)i; //Program for detectors
                    }
                    hardware.FPGA.PDOFF = 0; //Offset
                    hardware.FPGA.PDMODEEN = 0; //Absmode
                    hardware.FPGA.PDTRANS = (byte)i;  //Program for detectors
                }

                hardware.FPGA.PDENABLE = 1;
                // The result size is 4 marker bytes, 16 follower bytes and 20 per gate: three
                // gates give 4 + 16 + 60 = 80, and the extended format adds 12 for the encoder,
                // high time and low time dwords.
                ap.isDMAResultSize = 4 + 16 + ap.Processing.NumberOfTotalGates * 20;

                // Written and then read back. ParseReturnData reads the three extra dwords only
                // when the readback was 1 and isExtendedFormat was set.
                hardware.FPGA.EXTFORMAT = 1;
                if (hardware.FPGA.EXTFORMAT == 1)
                {
                    ap.isExtendedFormat = true;
                    ap.isDMAResultSize += 12;
                }
                else
                    ap.isExtendedFormat = false;
            }

            hardware.FPGA.WDGOFF = WD_O;
            hardware.FPGA.WDGLEN = WD_L;
            hardware.FPGA.WDGNA = WD_NA;
        }

        /// <summary>
        /// Program all of the Channel Parameters.  This is useful for any adjustments 
        /// or Option control.
        /// </summary>
        /// <param name="ap"></param>
        protected virtual void ProgramChannelParams(AcqParams_AL8xGT ap)
        {
            int InputRngA = ap.ChanParams[0].InputRange;
            int InputRngB = ap.ChanParams[1].InputRange;
            int InputOffA = ap.ChanParams[0].InputOffset;
            int InputOffB = ap.ChanParams[1].InputOffset;
            int ADOffA = ap.ChanParams[0].ADOffset;
            int ADOffB = ap.ChanParams[1].ADOffset;
            bool UsedBGainA = ap.ChanParams[0].UsedBGain;
            bool UsedBGainB = ap.ChanParams[1].UsedBGain;
            int StepGainA = ap.ChanParams[0].StepGain;
            int StepGainB = ap.ChanParams[1].StepGain;
            int FineGainA = ap.ChanParams[0].FineGain;
            int FineGainB = ap.ChanParams[1].FineGain;

            // With one channel, B takes A's range, input offset and A/D offset, so both converters
            // use one calibration range; the gain settings are not copied.
            if (ap.numChannels == 1)
            {
                InputRngB = InputRngA;
                InputOffB = InputOffA;
                ADOffB = ADOffA;
            }
            Calibration CalA;
            Calibration CalB;
            // Interleaved collections take their calibration from the interleave tables instead of
            // the per-channel ones.
            if (ap.Interleave == false)
            {
                CalA = hardware.cal.GetChanA(InputRngA);
                CalB = hardware.cal.GetChanB(InputRngB);
            }
            else
            {
                CalA = hardware.cal.GetInterleaveChanA(InputRngA);
                CalB = hardware.cal.GetInterleaveChanB(InputRngB);
            }
            if (ap.InputChannel == eInputChannel.A)
            {
                hardware.FPGA.CHANNEL_B = 0;
                hardware.ADChip.InputSelect = 0;
            }
            else
            {
                hardware.FPGA.CHANNEL_B = 1;
                hardware.ADChip.InputSelect = 1;
            }

            // Without interleave, each channel gets its calibration offset plus the user offset.
            // Gains come from calibration unless UsedBGain asks for the user's step and fine gain.
            if (ap.Interleave == false)
            {
                hardware.dacs["A_INPUTOFFSET"] = (ushort)(CalA.In_Offset + InputOffA);
                hardware.dacs["A_FINEOFFSET"] = (ushort)(CalA.AD_Offset + ADOffA);
                if (UsedBGainA == false)
                {
                    hardware.FPGA.AGAIN = (byte)CalA.StepGain;
                    hardware.dacs["A_FINEGAIN"] = (ushort)(CalA.Gain);
                }
                else
                {
                    hardware.FPGA.AGAIN = (byte)StepGainA;
                    hardware.dacs["A_FINEGAIN"] = (ushort)(FineGainA);
                }

                hardware.dacs["B_INPUTOFFSET"] = (ushort)(CalB.In_Offset + InputOffB);
                hardware.dacs["B_FINEOFFSET"] = (ushort)(CalB.AD_Offset + ADOffB);
                if (UsedBGainB == false)
                {
                    hardware.FPGA.BGAIN = (byte)CalB.StepGain;
                    hardware.dacs["B_FINEGAIN"] = (ushort)(CalB.Gain);
                }
                else
                {
                    hardware.FPGA.BGAIN = (byte)StepGainB;
                    hardware.dacs["B_FINEGAIN"] = (ushort)(FineGainB);
                }
            }
            else
            {
                if (ap.InputChannel == eInputChannel.A)
                {
                    // In interleave mode the selected input's calibrated A/D offset and fine gain
                    // are written to both converters, so both halves of the sample stream match;
                    // only the selected channel's input offset is set.
                    hardware.dacs["A_INPUTOFFSET"] = (ushort)(CalA.In_Offset + InputOffA);
                    hardware.dacs["A_FINEOFFSET"] = (ushort)(CalA.AD_Offset + ADOffA);

                    hardware.dacs["B_FINEOFFSET"] = (ushort)(CalA.AD_Offset + ADOffA);

                    if (UsedBGainA == false)
                    {
                        hardware.FPGA.AGAIN = (byte)CalA.StepGain;
                        hardware.dacs["A_FINEGAIN"] = (ushort)(CalA.Gain);
                        hardware.dacs["B_FINEGAIN"] = (ushort)(CalA.Gain);
                    }
                    else
                    {
                        hardware.FPGA.AGAIN = (byte)StepGainA;
                        hardware.dacs["A_FINEGAIN"] = (ushort)(FineGainA);
                        hardware.dacs["B_FINEGAIN"] = (ushort)(FineGainA);
                    }
                }
                else
                {
                    hardware.dacs["B_INPUTOFFSET"] = (ushort)(CalB.In_Offset + InputOffB);
                    hardware.dacs["B_FINEOFFSET"] = (ushort)(CalB.AD_Offset + ADOffB);

                    hardware.dacs["A_FINEOFFSET"] = (ushort)(CalB.AD_Offset + ADOffB);
                    if (UsedBGainA == false)
                    {
                        hardware.FPGA.BGAIN = (byte)CalB.StepGain;
                        hardware.dacs["B_FINEGAIN"] = (ushort)(CalB.Gain);
                        hardware.dacs["A_FINEGAIN"] = (ushort)(CalB.Gain);
                    }
                    else
                    {
                        hardware.FPGA.BGAIN = (byte)StepGainA;
                        hardware.dacs["B_FINEGAIN"] = (ushort)(FineGainA);
                        hardware.dacs["A_FINEGAIN"] = (ushort)(FineGainA);
                    }
                }

            }

            hardware.dacs["BNCTHRESHOLD"] = (ushort)ap.BNCThreshold;
            // The B_Threshold trigger uses channel B's signal threshold; every other mode writes
            // channel A's.
            if (ap.TriggerMode == eTriggerMode.A_Threshold)
            {
                hardware.FPGA.THRESHOLD =
                    (byte)ap.ChanParams[0].SignalThreshold;
            }
            else if (ap.TriggerMode == eTriggerMode.B_Threshold)
            {
                hardware.FPGA.THRESHOLD =
                    (byte)ap.ChanParams[1].SignalThreshold;
            }
            else
            {
                hardware.FPGA.THRESHOLD =
                    (byte)ap.ChanParams[0].SignalThreshold;
            }

        }

        /// <summary>
        /// Program the Encoder specific Params.  Currently, this contains encoder filtering 
        /// code for the AD211, but is incomplete.
        /// </summary>
        /// <param name="ap"></param>
        /// 
        protected virtual void ProgramEncoderParams(AcqParams_AL8xGT ap)
        {
            hardware.FPGA.ENCINC = (ushort)ap.EncTrigger.Increment;
            hardware.FPGA.ENCLLP = (uint)ap.EncTrigger.LowerLimitPosition;
            hardware.FPGA.ENCULP = (uint)ap.EncTrigger.UpperLimitPosition;

            // Only the three listed modes write ENCSDMODE; any other mode leaves it and ENCCWMODE
            // as they were.
            switch (ap.EncTrigger.Mode)
            {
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
            // The digital I/O registers are written only when asked, so a collection can leave
            // outputs from an earlier configuration in place.
            if (ap.EncTrigger.UpdateDigitalIO)
            {
                hardware.FPGA.ENCLOWDIR = (byte)(ap.EncTrigger.DigitalIO_Dir0 ? 1 : 0);
                hardware.FPGA.ENCHIDIR = (byte)(ap.EncTrigger.DigitalIO_Dir1 ? 1 : 0);
                hardware.FPGA.ENCDATA = (ushort)ap.EncTrigger.DigitalIO;
            }
            if (ap.EncTrigger.EnableDualTrigger)
            {
                // In dual trigger mode this runs after the Dir1 write above, so the high byte ends
                // up as inputs whatever DigitalIO_Dir1 held.
                hardware.FPGA.ENCHIDIR = 1; //Force the HighByte to inputs for dual trigger mode.
                hardware.FPGA.DUALTRIGGERENABLE = 1;
                hardware.FPGA.DUALTRIGGERDELAY1 = (uint)ap.EncTrigger.DualTriggerDelay1;
                hardware.FPGA.DUALTRIGGERDELAY2 = (uint)ap.EncTrigger.DualTriggerDelay2;
                hardware.FPGA.DUALTRIGGERDELAY3 = (uint)ap.EncTrigger.DualTriggerDelay3;
                hardware.FPGA.DUALTRIGGERDELAY4 = (uint)ap.EncTrigger.DualTriggerDelay4;
            }
            else
            {
                hardware.FPGA.DUALTRIGGERENABLE = 0;
            }

            // Encoder triggering is enabled only when the encoder is the trigger mode; in other
            // modes the encoder can still be counting, through the writes above.
            if (ap.TriggerMode == eTriggerMode.Encoder)
            {
                hardware.FPGA.ENCTRIGEN = 1;
            }
            else
            {
                hardware.FPGA.ENCTRIGEN = 0;
            }

            // Exactly one of two writes happens: a counter clear, or a scan line start that keeps
            // the current counts.
            if (ap.EncTrigger.ClearCounters)
            {
                hardware.FPGA.ENCCLRCNT = 1;
            }
            else
            {
                hardware.FPGA.ENCSLSTART = 1;
            }
        }

        /// <summary>
        /// Program the FPGA registers based upon the AcqParams object passed in.
        /// </summary>
        /// <remarks>
        /// The first version of ProgramAcqParams did not take all of the encoder,
        /// channel parameters, bnc threshold into account, so the flag
        /// SetAllAcqParams was added to provide a migration path for legcy 
        /// code.
        /// </remarks>
        /// <param name="ap"></param>

        protected virtual void ProgramAcqParams(AcqParams_AL8xGT ap)
        {
            if ((ap.Interleave == true) && (ap.numChannels == 2))
            {
                throw new exHardware("<ProgramAcqParams> Interleave must have numChannels of 1.");
            }

            // The order matters. CalculateISvars fills the is* values that ProgramAcqSection
            // reads, and ProgramProcessingSection saves and restores the strip registers that
            // ProgramAcqSection has just written.
            CalculateISvars(ap);
            ProgramAcqSection(ap);
            ProgramProcessingSection(ap);

            // Channel gains, offsets and encoder settings are written only when
            // SetAllAcqParameters is set, followed by a wait for the DACs to settle.
            if (ap.SetAllAcqParameters == true)
            {
                ProgramChannelParams(ap);
                ProgramEncoderParams(ap);
                hardware.WaitForDACSettle();
            }
        }

        /// <summary>
        /// Returns a checked copy of the AcqParams object passed in.
        /// </summary>
        /// <param name="ap"></param>

        protected virtual AcqParams_AL8xGT validate(AcqParams_AL8xGT ap)
        {
            // Later steps write their is* values and ProcessedTriggers into the object returned by
            // Clone, not into the caller's parameters. The only check is that
            // FullWaveFormDownloads is at most 254.
            AcqParams_AL8xGT ret = (AcqParams_AL8xGT)ap.Clone();
            if (ret.FullWaveFormDownloads > 254)
                throw new exInvalidAcqParam("<AL8xGT.validate> FullWaveFormDownloads must be less " +
                    "than 255");
            return ret;
        }

        /// <summary>
        /// Calculated the number of bytes that the DMA is anticipating
        /// </summary>
        /// <param name="ap"></param>
        /// <param name="numTriggers"></param>
        /// <returns></returns>
        protected virtual int CalcDMASize(AcqParams_AL8xGT ap, int numTriggers)
        {
            int MainRecord = ap.isDMAWaveformLength + ap.isDMAResultSize;
            int FullRecord = ap.isDMAFullWaveformLength;
            int NewRecord = ap.isDMAWaveformLength;

            // Every trigger costs a strip plus its result block. Triggers that carry a full
            // waveform add the difference between the full and strip lengths on top.
            int DMATotl = MainRecord * numTriggers;
            if (ap.FullWaveFormDownloads > 0)
            {
                int ptrigs = ap.ProcessedTriggers;

                int BigCount = 0;
                int i = 0;
                // Counts triggers from ProcessedTriggers + 1, the way ParseReturnData numbers
                // them. With strip 100, result 80, full 1000, downloads every 4, 0 processed and
                // 10 triggers: triggers 4 and 8 are full, so the total is 1800 + 2 × 900 = 3600.
                for (i = 0; i < numTriggers; i++)
                {
                    ptrigs++;
                    if ((ptrigs % ap.FullWaveFormDownloads) == 0)
                    {
                        BigCount++;
                    }
                }
                int AddedRecord = FullRecord - NewRecord;
                DMATotl += BigCount * AddedRecord;
            }
            return (DMATotl);
        }

        #endregion

        public virtual bool SupportHWAveraging()
        {
            // The D500 style has no hardware averaging; every other style reports it.
            if (hardware.boardStyle == eBoardStyle.D500)
            {
                return false;
            }
            return true;
        }

        public virtual void InitHWAveraging(AcqParams_AL8xGT ValidAP)
        {
            if (!SupportHWAveraging())
            {
                throw new exHardware("Hardware Averaging is not support on this Board.");
            }
            // Each call replaces the manager, so it averages with the parameters of the latest
            // collection.
            HWAvgMgr = new HWAvg_8xGT(ValidAP);
        }

        /// <summary>
        /// Sets the FPGA with the target and size, and sets the DMA queue
        /// up for transfer and tests if DMA is valid for Trace Levels
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="size"></param>
        public unsafe void DoDMATransfer(void* ptr, int size)
        {
            //Calc Number of DWORD pairs.

            hardware.FPGA.MAXDMATFERCNT = size / 4;

            // Runs after the count register has been given size / 4, so 1000 bytes sets 250. The
            // verbose data trace then dumps the size bytes at ptr.
            hardware.FPGA.DoDMATransferWithSize(ptr, size);

            if (tsDataTrace.TraceVerbose)
            {
                LogDataBlock((byte*)ptr, 0, size);
            }
        }

        /// <summary>
        /// Transfers the raw records of the running collection into the buffer, then averages
        /// them there in place, as CollectFreeRunData does. The records are counted from size as
        /// CalcDMASize counts them, full waveform downloads included: no more records fit than
        /// plain ones, and each full download in them takes the place of some.
        /// </summary>
        public unsafe void DoHWAveragedDMATransfer(void* ptr, int size)
        {
            DoDMATransfer(ptr, size);
            AcqParams_AL8xGT ap = HWAvgMgr.AP;
            // Starts from as many plain records as fit, then lowers the count until CalcDMASize,
            // with its full downloads, fits in size. In the CalcDMASize example a size of 3600
            // first suggests 20 records and settles on 10.
            int numTriggers = size / (ap.isDMAWaveformLength + ap.isDMAResultSize);
            while (numTriggers > 0 && CalcDMASize(ap, numTriggers) > size)
                numTriggers--;
            // Averages in place, with the same buffer as source and destination.
            HWAvgMgr.doHWAveraging(ptr, ptr, numTriggers);
        }

        /// <summary>
        /// reads in a waveform array passed in and assigns the wave
        /// form information to the proper object member.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="Offset"></param>
        /// <param name="Len"></param>
        /// <param name="GranOff"></param>
        /// <param name="r"></param>
        /// <param name="ap"></param>
        /// <param name="FullDownload"></param>
        protected virtual void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff,
            Result r, AcqParams_AL8xGT ap, bool FullDownload)
        {
            if (ap.numChannels == 1)
            {
                //Single Channel
                byte[] wf = r.Waveforms[0].Data;
                r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
                r.Waveforms[0].WFType = Waveform.eWFType.RF;
                // Single channel bytes are copied straight from Offset; this relies on the Result
                // having been built with at least Len samples, which ParseReturnData arranges.
                for (int i = 0; i < Len; i++)
                {
                    wf[i] = data[i + (Offset + GranOff)];
                }
            }
            else
            {
                //DualChannel
                byte[] wf0 = r.Waveforms[0].Data;
                byte[] wf1 = r.Waveforms[1].Data;
                r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
                r.Waveforms[1].DataType = Waveform.eDataType.Signed8Bit;
                r.Waveforms[0].WFType = Waveform.eWFType.RF;
                r.Waveforms[1].WFType = Waveform.eWFType.RF;
                // Dual channel samples alternate in the stream: byte 2i goes to channel 0 and byte
                // 2i + 1 to channel 1, so Len samples read 2 × Len bytes.
                for (int i = 0; i < Len; i++)
                {
                    wf0[i] = data[(i * 2) + (Offset + GranOff)];
                    wf1[i] = data[(i * 2) + (Offset + GranOff) + 1];
                }
            }

            for (int i = 0; i < r.Waveforms.Length; i++)
            {
                // A full download starts at AcqStart and records the strip start as extra leading
                // samples. A strip starts at AcqStart + WaveformStart, with no extra samples.
                if (FullDownload == true)
                {
                    r.Waveforms[i].FullWaveform = true;
                    r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart;
                    r.Waveforms[i].FWDExtraSamplesAtStart = ap.WaveformStart;
                }
                else
                {
                    r.Waveforms[i].FullWaveform = false;
                    r.Waveforms[i].WaveformDataStartFromTrigger =
                        ap.AcqStart + ap.WaveformStart;
                    r.Waveforms[i].FWDExtraSamplesAtStart = 0;
                }
            }
        }

        protected virtual Result BuildNewResult(AcqParams_AL8xGT ap, int WaveformLength, int NumGates)
        {
            // The only difference between the two branches is the final argument, the waveform
            // count: 1 for single channel and 2 for dual.
            if (ap.numChannels == 1)
            {
                return new Result(ap, WaveformLength, 4, NumGates, 1);
            }
            else
            {
                return new Result(ap, WaveformLength, 4, NumGates, 2);
            }
        }

        /// <summary>
        /// parse out all of the return data from the device and placed it in
        /// in the result object.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="Offset"></param>
        /// <param name="ap"></param>
        /// <param name="Overruns"></param>
        /// <param name="SizeOfResult"></param>
        /// <param name="Result"></param>
        protected virtual void ParseReturnData(byte[] data, int Offset, AcqParams_AL8xGT ap,
            int Overruns, out int SizeOfResult, ref Result Result)
        {
            int WaveformLength = 0;
            int DMAWaveformLength = 0;
            bool Full;
            int ex = ap.isExtraStartSamples_SR;
            // The caller increments ProcessedTriggers before each record, so with downloads every
            // 4 the 4th, 8th and later multiples are parsed as full waveforms, the same records
            // CalcDMASize counted.
            if ((ap.FullWaveFormDownloads > 0) && (ap.ProcessedTriggers % ap.FullWaveFormDownloads) == 0)
            {
                WaveformLength = ap.AcqLength;
                DMAWaveformLength = ap.isDMAFullWaveformLength;
                Full = true;
            }
            else
            {
                WaveformLength = ap.WaveformLength;
                DMAWaveformLength = ap.isDMAWaveformLength;
                Full = false;
            }

            // The marker dword follows the waveform bytes, and it is read little-endian from four
            // bytes.
            int md = DMAWaveformLength * Constants.NumBytesPerSample + Offset;
            int MarkerDWord = (data[md + 3] << 24);
            MarkerDWord += (data[md + 2] << 16);
            MarkerDWord += (data[md + 1] << 8);
            MarkerDWord += (data[md + 0]);
            int DWord4;
            int z;
            // Bits 8 to 23 must equal the fixed pattern. Bits 0 to 7 are not checked, and the top
            // byte carries a status tested further down. A mismatch means the record boundaries
            // are lost.
            if ((MarkerDWord & 0xFFFF00) != 0x444D00)
            {
                string tmp;
                SetProfile(eProfileRegister.MarkerError);
                MarkerErrors++;
                DWord4 = (data[md + 4 + 3] << 24);
                DWord4 += (data[md + 4 + 2] << 16);
                DWord4 += (data[md + 4 + 1] << 8);
                DWord4 += (data[md + 4 + 0]);
                // The exception text shows the marker and the four bytes on each side of it, so a
                // shifted record boundary can be spotted in the log.
                tmp = MarkerDWord.ToString("X8") + " <-> " +
                    data[md - 4].ToString("X2") +
                    data[md - 3].ToString("X2") +
                    data[md - 2].ToString("X2") +
                    data[md - 1].ToString("X2") +
                    " - " +
                    data[md + 4].ToString("X2") +
                    data[md + 5].ToString("X2") +
                    data[md + 6].ToString("X2") +
                    data[md + 7].ToString("X2");

                if (tsMainTrace.TraceError == true)
                {
                    LogMessage(true, tmp, "Invalid Marker DWord");
                    LogMessage(true, "\n" + hardware.FPGA.DumpRegs(true), "Invalid Marker DWord");
                    LogAcqParams(ap);
                }
                if (tsDataTrace.TraceInfo == true)
                {
                    LogMessage(true, Offset.ToString(), "Offset=");
                    LogMessage(true, md.ToString(), "MDOffset=");
                    LogDataBlock(data, 0, data.Length);
                }
                else if (tsDataTrace.TraceError == true)
                {
                    LogMessage(true, Offset.ToString(), "Offset=");
                    LogMessage(true, md.ToString(), "MDOffset=");
                    LogDataBlock(data, Offset, md - Offset + 4);
                }
                //stop the Auto Pump to stop the board from spoutting data.
                hardware.FPGA.AENABLE = 0;
                // Both enables are cleared before throwing, so a record framing error stops
                // acquisition as well as the parse.
                hardware.FPGA.GENABLE = 0;
                throw new exInvalidMarkerDWord(tmp);
            }

            // A status byte of 2 or more turns LED3 yellow; the parse continues.
            if ((MarkerDWord >> 24) > 1)
            {
                //Status other than zero or one is the bit 8 overrun condition.  LED3 is 
                //Use to indicate WaveFormMemory and SMC external TriggerMode Condition.
                hardware.FPGA.LED3 = LedColors.Yellow;
            }

            // Result objects are reused across calls and only built when the slot is empty or its
            // waveform length differs from this record's. Their contents are overwritten by each
            // parse.
            if (Result == null || Result.Waveforms[0].Data.Length != WaveformLength)
            {
                SetProfile(eProfileRegister.S1);
                Result = BuildNewResult(ap, WaveformLength, NumGatesCache);
            }

            WhichGateCache = 0;
            Result r = Result;
            // The rate of the output: BaseRate, doubled when interleaved, times the interpolation
            // factor, divided by the decimation. 1000 MHz with interpolation 2 and divisor 3 gives
            // 1000 × 2 / 4 = 500.
            r.SampleRate = (decimal)(BaseRate * (ap.Interleave == true ? 2 : 1)) *
                ((decimal)ap.InterpolationFactor / ((decimal)ap.SampleRateDivisor + 1));

            ParseWaveformData(data, Offset, WaveformLength, 0, r, ap, Full);

            r.Status = MarkerDWord;
            r.NumberOfTriggerOverruns = Overruns;

            // i2 is relative to Offset and points past the waveform bytes and the 4-byte marker.
            int i2 = DMAWaveformLength + 4;
            if (ap.Processing.Enable == true)
            {
                int a;
                int b;
                int c;

                ProcessingSetup ps = ap.Processing;
                // The three extended dwords come before the followers; without them the three
                // fields are set to int.MinValue, which means no value.
                if (ap.isExtendedFormat)
                {
                    a = (data[i2 + 3 + Offset] << 24) +
                        (data[i2 + 2 + Offset] << 16) +
                        (data[i2 + 1 + Offset] << 8) +
                        (data[i2 + 0 + Offset]);

                    i2 += 4;

                    b = (data[i2 + 3 + Offset] << 24) +
                        (data[i2 + 2 + Offset] << 16) +
                        (data[i2 + 1 + Offset] << 8) +
                        (data[i2 + 0 + Offset]);

                    i2 += 4;

                    c = (data[i2 + 3 + Offset] << 24) +
                        (data[i2 + 2 + Offset] << 16) +
                        (data[i2 + 1 + Offset] << 8) +
                        (data[i2 + 0 + Offset]);

                    i2 += 4;

                    r.EncoderValue = a;
                    r.HighTime = b;
                    r.LowTime = c;
                }
                else
                {
                    r.EncoderValue = int.MinValue;
                    r.HighTime = int.MinValue;
                    r.LowTime = int.MinValue;
                }

                r.Followers[0].SetData(((uint)data[i2 + 3 + Offset] << 24) +
                    ((uint)data[i2 + 2 + Offset] << 16) +
                    ((uint)data[i2 + 1 + Offset] << 8) +
                    (uint)(data[i2 + 0 + Offset]));
                r.Followers[1].SetData(((uint)data[i2 + 7 + Offset] << 24) +
                    ((uint)data[i2 + 6 + Offset] << 16) +
                    ((uint)data[i2 + 5 + Offset] << 8) +
                    (uint)(data[i2 + 4 + Offset]));
                r.Followers[2].SetData(((uint)data[i2 + 11 + Offset] << 24) +
                    ((uint)data[i2 + 10 + Offset] << 16) +
                    ((uint)data[i2 + 9 + Offset] << 8) +
                    (uint)(data[i2 + 8 + Offset]));
                r.Followers[3].SetData(((uint)data[i2 + 15 + Offset] << 24) +
                    ((uint)data[i2 + 14 + Offset] << 16) +
                    ((uint)data[i2 + 13 + Offset] << 8) +
                    (uint)(data[i2 + 12 + Offset]));

                // A positive time of flight has the granularity offset that
                // ProgramProcessingSection added taken back out; a zero time is left as is.
                if (r.Followers[0].TOF > 0) r.Followers[0].TOF -= ap.GranularityOffset;
                if (r.Followers[1].TOF > 0) r.Followers[1].TOF -= ap.GranularityOffset;
                if (r.Followers[2].TOF > 0) r.Followers[2].TOF -= ap.GranularityOffset;
                if (r.Followers[3].TOF > 0) r.Followers[3].TOF -= ap.GranularityOffset;
                for (int j = 0; j < r.Followers.Length; j++)
                {
                    r.Followers[j].Name = ps.Followers[j].GateName;
                    r.Followers[j].Channel = ps.Followers[j].Channel;
                }
                i2 += 16;
                HWGateResult GatePrev = null;
                z = 0;

                SetProfile(eProfileRegister.S2);
                int peakdetectors = ps.PeakDetectors.Length;
                // Gate records follow the followers at 20 bytes each, for each detector's enabled
                // gates in order. The count must agree with the NumberOfTotalGates used for the
                // result size, or later offsets drift.
                for (int i = 0; i < peakdetectors; i++)
                {
                    int enabledgates = ps.PeakDetectors[i].NumberOfEnabledGates;
                    for (int j = 0; j < enabledgates; j++)
                    {
                        for (int k = 0; k < 5; k++)
                        {
                            GateDataCache[k] = ((uint)data[i2 + k * 4 + 3 + Offset] << 24) +
                                ((uint)data[i2 + k * 4 + 2 + Offset] << 16) +
                                ((uint)data[i2 + k * 4 + 1 + Offset] << 8) +
                                (uint)(data[i2 + k * 4 + 0 + Offset]);
                        }
                        // Reuses the gate object held by the reused Result and builds one only for
                        // an empty slot.
                        HWGateResult hwg = r.Gates[WhichGateCache];
                        if (hwg == null)
                        {
                            hwg = new HWGateResult(GateDataCache);
                        }
                        else
                        {
                            hwg.SetData(GateDataCache);
                        }
                        hwg.Enabled = true;
                        hwg.Name = ps.PeakDetectors[i].Gates[j].GateName;
                        hwg.ParentName = ps.PeakDetectors[i].Gates[j].ParentGateName;
                        hwg.Channel = ps.PeakDetectors[i].Gates[j].Channel;
                        int p;
                        // The first gate of a detector starts from its reference follower: the
                        // measured time if that follower was found, else its configured offset,
                        // less the negative offset delay. Follower 2 chains to follower 1, and
                        // follower 4 to follower 3, when their Reference is 0.
                        if (j == 0)
                        {
                            switch (ps.PeakDetectors[i].Reference)
                            {
                                case eReference.FSF1:
                                    z = ps.NegativeOffsetDelay;
                                    if (r.Followers[0].Found == true)
                                    {
                                        p = r.Followers[0].TOF;
                                    }
                                    else
                                    {
                                        p = ps.Followers[0].Offset;
                                    }
                                    break;
                                case eReference.FSF2:
                                    z = ps.NegativeOffsetDelay;
                                    if (r.Followers[1].Found == true)
                                    {
                                        p = r.Followers[1].TOF;
                                    }
                                    else
                                    {
                                        if (ps.Followers[1].Reference == 0)
                                        {
                                            if (r.Followers[0].Found == true)
                                            {
                                                p = r.Followers[0].TOF + ps.Followers[1].Offset;
                                            }
                                            else
                                            {
                                                // Example for FSF2: follower 2 not found and
                                                // follower 1 found at 300, with follower 2's offset
                                                // at 50, gives p = 350. A gate offset of 20 with a
                                                // delay of 10 then gives Start = 20 + 350 − 10 =
                                                // 360.
                                                p = ps.Followers[0].Offset + ps.Followers[1].Offset;
                                            }
                                        }
                                        else
                                        {
                                            p = ps.Followers[1].Offset;
                                        }
                                    }
                                    break;
                                case eReference.FSF3:
                                    z = ps.NegativeOffsetDelay;
                                    if (r.Followers[2].Found == true)
                                    {
                                        p = r.Followers[2].TOF;
                                    }
                                    else
                                    {
                                        p = ps.Followers[2].Offset;
                                    }
                                    break;
                                case eReference.FSF4:
                                    z = ps.NegativeOffsetDelay;
                                    if (r.Followers[3].Found == true)
                                    {
                                        p = r.Followers[3].TOF;
                                    }
                                    else
                                    {
                                        if (ps.Followers[3].Reference == 0)
                                        {
                                            if (r.Followers[2].Found == true)
                                            {
                                                p = r.Followers[2].TOF + ps.Followers[3].Offset;
                                            }
                                            else
                                            {
                                                p = ps.Followers[2].Offset + ps.Followers[3].Offset;
                                            }
                                        }
                                        else
                                        {
                                            p = ps.Followers[3].Offset;
                                        }
                                    }
                                    break;
                                default:
                                    // A detector without a follower reference starts its first
                                    // gate at the gate's own offset.
                                    z = 0;
                                    p = 0;
                                    break;
                            }

                            hwg.Start = ps.PeakDetectors[i].Gates[j].Offset + p - z;
                        }
                        else
                        {
                            // Each later gate starts from the end of the previous one: a previous
                            // gate at 360 of length 100 with an offset of 5 gives 465.
                            p = GatePrev.Start + GatePrev.Length;
                            hwg.Start = ps.PeakDetectors[i].Gates[j].Offset + p;
                        }

                        hwg.Length = ps.PeakDetectors[i].Gates[j].Length;
                        hwg.Threshold = ps.PeakDetectors[i].Gates[j].Threshold;
                        hwg.ConsiderThreshold = ps.PeakDetectors[i].Gates[j].ConsiderThreshold;

                        // The same granularity correction as for the followers is applied to the
                        // four gate times, each only when positive.
                        if (hwg.TOFPP > 0) hwg.TOFPP -= ap.GranularityOffset;
                        if (hwg.TOFNP > 0) hwg.TOFNP -= ap.GranularityOffset;
                        if (hwg.TOFFE > 0) hwg.TOFFE -= ap.GranularityOffset;
                        if (hwg.TOFRE > 0) hwg.TOFRE -= ap.GranularityOffset;
                        r.Gates[WhichGateCache] = hwg;
                        GatePrev = hwg;
                        i2 += 20;
                        WhichGateCache++;
                    }
                }
            }
            // The bytes this record used past Offset; CollectFreeRunData adds it to its running
            // ByteOffset to find the next record. With processing off it is the DMA length plus 4.
            SizeOfResult = i2;
        }

        /// <summary>
        /// Pseudo Method is temporary until an exception bug can be fixed in Calibrate
        /// </summary>
        public double ReturnPhase()
        {
            // Builds a fresh calibration object each call rather than using cal8xgt.
            Calibration_8xGT Cal = new Calibration_8xGT(this);
            return Cal.ReturnPhase();
        }

        public virtual AcqParams_AL8xGT StartCollection(AcqParams_AL8xGT ap)
        {
            LogMessage(tsMainTrace.TraceInfo, "", "Start Collection");
            // LED3 is reset at each start; a bad status, a DMA failure or a marker error can turn
            // it yellow or red during the collection.
            hardware.FPGA.LED3 = LedColors.Black;


            // The returned clone must be the one passed to CollectFreeRunData, because it carries
            // the computed is* values and the ProcessedTriggers count.
            AcqParams_AL8xGT ValidAP = validate(ap);
            if (ap.NumberOfResultsToHWAverage > 0)
            {
                InitHWAveraging(ValidAP);
            }

            // Dropping the cache forces new Result objects, since gate counts and lengths can
            // change between collections.
            ResultCache = null;

            NumGatesCache = ValidAP.Processing.NumberOfTotalGates;

            // Acquisition stops, and the general and FIFO clears are pulsed 1 then 0, before any
            // parameter is programmed.
            hardware.FPGA.AENABLE = 0;
            hardware.FPGA.GENABLE = 0;
            hardware.FPGA.GENCLR = 1;
            hardware.FPGA.GENCLR = 0;
            hardware.FPGA.FIFOCLR = 1;
            hardware.FPGA.FIFOCLR = 0;
            hardware.FPGA.PDENABLE = 0;
            hardware.FPGA.FOVERRUN = 1;
            hardware.FPGA.AOFOVERFLOW = 1;
            hardware.FPGA.TRANSFERCNT = 0;

            ProgramAcqParams(ValidAP);
            if (tsMainTrace.TraceVerbose)
            {
                LogAcqParams(ValidAP);
            }

            //SliceScan
            hardware.FPGA.SLICEENABLE = (byte)(ap.SliceEnable == true ? 1 : 0);
            hardware.FPGA.SLICECONT = (byte)(ap.SliceContinous == true ? 1 : 0);
            hardware.FPGA.SLICEFIFO = (byte)(ap.SliceFIFO == true ? 1 : 0);
            hardware.FPGA.SLICEFIFOLENGTH = ap.SliceFIFOLength;

            hardware.FPGA.SLICETHRESHOLD = (byte)(ap.SliceThreshold == true ? 1 : 0);
            hardware.FPGA.SLICETHRESCHAN = ap.SliceThresChan;
            hardware.FPGA.SLICETHRESPOL = (byte)(ap.SliceThresPol == true ? 1 : 0);
            hardware.FPGA.SLICE_THRESSIZE = ap.SliceThresLength;

            hardware.FPGA.SLICE_WINSTART_1 = ap.SliceWinStart_1;
            hardware.FPGA.SLICE_WINSIZE_1 = ap.SliceWinSize_1;

            hardware.FPGA.SLICE_WINSTART_2 = ap.SliceWinStart_2;
            hardware.FPGA.SLICE_WINSIZE_2 = ap.SliceWinSize_2;

            hardware.FPGA.SLICE_WINSTART_3 = ap.SliceWinStart_3;
            hardware.FPGA.SLICE_WINSIZE_3 = ap.SliceWinSize_3;

            hardware.FPGA.SLICE_WINSTART_4 = ap.SliceWinStart_4;

            // The software count and the hardware trigger count are zeroed together, so their
            // difference in the verbose log counts the triggers still on the board.
            ValidAP.ProcessedTriggers = 0;
            hardware.FPGA.TRIGCNT = 0;

            hardware.FPGA.FREEZE = 0;
            // GENABLE is set before AENABLE, the reverse of the order in which the stop paths
            // clear them.
            hardware.FPGA.GENABLE = 1;
            hardware.FPGA.AENABLE = 1;
            // 50 ticks is 5 microseconds.
            TimeSpan wait = new TimeSpan(50);
            System.Threading.Thread.Sleep(wait);

            if (ap.TriggerMode == eTriggerMode.InternalRepRate)
            {
                // The internal repetition mode is started with one software trigger.
                hardware.FPGA.SWTRIG = 1;
            }
            return ValidAP;
        }

        public Result[] CollectFreeRunData(AcqParams_AL8xGT ValidAP, int numTriggers)
        {
            if (tsMainTrace.TraceVerbose == true)
            {
                int trigSize = (int)hardware.FPGA.TRIGCNT;
                int trigProcessed = ValidAP.ProcessedTriggers;
                int trigOnBoard = (int)trigSize - (int)trigProcessed;
                LogMessage(tsMainTrace.TraceVerbose, string.Format("numTriggers={0}", numTriggers),
                        "Collect Free Run Data");
                LogMessage(true, string.Format("TrigCnt={0}, numProcessedTriggers={1}, OnBoard={2}",
                    trigSize, trigProcessed, trigOnBoard), "Trigger Counts");
            }

            // The temperature and power checks both stop acquisition before throwing, so the board
            // does not keep acquiring after an error.
            if (hardware.FPGA.PCR_OVERTEMP == 1)
            {
                hardware.FPGA.AENABLE = 0;
                hardware.FPGA.GENABLE = 0;
                throw new exHardware("A/D Thermal Protection showing Over Temperature.");
            }
            if (hardware.FPGA.PCR_POWERON == 0)
            {
                hardware.FPGA.AENABLE = 0;
                hardware.FPGA.GENABLE = 0;
                throw new exHardware("A/D Power is Turned Off.");
            }

            int DMATotl = CalcDMASize(ValidAP, numTriggers);
            LogMessage(tsMainTrace.TraceVerbose, string.Format("SizeofDMA={0}", DMATotl),
                "DMA Size");

            // The buffer only grows, so it can be longer than DMATotl after a larger earlier
            // collection; the count register written below carries DMATotl / 4.
            if (cacheDMABuffer.Length < DMATotl)
            {
                cacheDMABuffer = new byte[DMATotl];
            }

            byte[] localDmaBuffer = cacheDMABuffer;
            if (tsMainTrace.TraceVerbose)
            {
                LogMessage(true, string.Format("\n{0}", hardware.FPGA.DumpRegs(true)),
                    "Register MaxDMATFERCNT Write");
            }

            //Calc Number of DWORD pairs.
            hardware.FPGA.MAXDMATFERCNT = DMATotl / 4;

            if (tsMainTrace.TraceVerbose)
            {
                LogMessage(true, string.Format("\n{0}", hardware.FPGA.DumpRegs(true)),
                    "Register Dump Before DMA");
            }

            int i; //Looping var
            // Software trigger modes wait on TIMER with a start value of 500000 and throw once it
            // reads below zero. In pretrigger mode they first wait for ARM to be nonzero and then
            // for ACS to read 11.
            if ((ValidAP.TriggerMode == eTriggerMode.Software) ||
                (ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable))
            {
                hardware.FPGA.TIMER = 500000;
                if (hardware.FPGA.PRETRIGGER == 1)
                {
                    while (hardware.FPGA.ARM == 0)
                    {
                        if (hardware.FPGA.TIMER < 0)
                        {
                            hardware.FPGA.AENABLE = 0;
                            hardware.FPGA.GENABLE = 0;
                            throw new exHardware("Timeout Waiting for PreTrigger Fill. ARM");
                        }
                    }
                    while (hardware.FPGA.ACS != 11)
                    {
                        if (hardware.FPGA.TIMER < 0)
                        {
                            hardware.FPGA.AENABLE = 0;
                            hardware.FPGA.GENABLE = 0;
                            throw new exHardware("Timeout Waiting for PreTrigger Fill. STATUS");
                        }
                    }
                }

                LogMessage(tsMainTrace.TraceVerbose, "", "SoftwareTrigger");
                hardware.FPGA.SWTRIG = 1;
                // With no multi-trigger count, the remaining triggers are issued one by one, each
                // after TIMER counts 50000 down: 5 triggers means the first plus 4 more.
                if (ValidAP.MultiTriggerCount == 0)
                {
                    for (i = 0; i < numTriggers - 1; i++)
                    {
                        hardware.FPGA.TIMER = 50000;
                        while (hardware.FPGA.TIMER > 0) ;
                        hardware.FPGA.SWTRIG = 1;
                    }
                }
            }
            // A lost lock turns LED4 red. The first call that sees the lock back sets it to green
            // for the internal clock or yellow for an external one.
            if (hardware.FPGA.PLLSTATUS != 1)
            {
                hardware.FPGA.LED4 = LedColors.Red;
                SignalingPLLError = true;
            }
            else if (SignalingPLLError)
            {
                SignalingPLLError = false;
                if (hardware.extClock == false)
                {
                    hardware.FPGA.LED4 = LedColors.Green;
                }
                else
                {
                    hardware.FPGA.LED4 = LedColors.Yellow;
                }
            }

            string pStr;
            try
            {
                SetProfile(eProfileRegister.DMAInProgress);
                hardware.FPGA.DoDMATransfer(localDmaBuffer);
            }
            catch (System.Exception e)
            {
                // The registers are captured before any logging, so the exception text shows their
                // state at the moment of failure.
                pStr = hardware.FPGA.DumpRegs(true);
                SetProfile(eProfileRegister.DMATimeout);
                DMATimeouts++;
                hardware.FPGA.LED3 = LedColors.Red;
                if (tsMainTrace.TraceError == true)
                {
                    LogMessage(true, string.Format("\n{0}", hardware.FPGA.DumpRegs(true)),
                        "DMA Timeout");
                    LogMessage(true, e.Message, "DMA Timeout exception detail");
                }
                if (tsDataTrace.TraceError == true)
                {
                    LogDataBlock(localDmaBuffer, 0, localDmaBuffer.Length);
                }
                //stop the Auto Pump to stop the board from spoutting data.
                hardware.FPGA.AENABLE = 0;
                hardware.FPGA.GENABLE = 0;
                // A DMA failure also counts as a trigger overrun when the overrun counter is
                // nonzero, so one event can raise two counters.
                if (hardware.FPGA.OVERRUNCNT > 0)
                {
                    TriggerOverRuns++;
                }

                throw new exDMATimeout(e.Message + "\n" + pStr);
            }

            int numResults = numTriggers;
            if (ValidAP.NumberOfResultsToHWAverage > 0)
            {
                // With averaging, every N triggers become one record: 100 triggers with N 10 give
                // 10 results. A remainder of triggers is not parsed, and the averaged records are
                // parsed from the start of the buffer.
                numResults = numTriggers / ValidAP.NumberOfResultsToHWAverage;
                unsafe
                {
                    fixed (byte* pDmaBuffer = localDmaBuffer)
                        HWAvgMgr.doHWAveraging(pDmaBuffer, pDmaBuffer, numTriggers);
                }
            }

            if (tsMainTrace.TraceVerbose)
            {
                LogMessage(true, string.Format("\n{0}", hardware.FPGA.DumpRegs(true)),
                    "Register Dump After DMA");
            }
            if (tsDataTrace.TraceVerbose)
            {
                LogDataBlock(localDmaBuffer, 0, localDmaBuffer.Length);
            }

            SetProfile(eProfileRegister.DMADoneLORBERIOProcessing);
            // Read once after the DMA and stored in every Result of this call.
            int Overruns = (int)hardware.FPGA.OVERRUNCNT;
            if (Overruns > 0)
            {
                SetProfile(eProfileRegister.OverRuns);
                TriggerOverRuns++;
            }
            int ByteOffset = 0;
            int total_len=0;

            // The array is reused while the count stays the same; ParseReturnData then reuses each
            // Result inside it.
            if ((ResultCache == null) || (ResultCache.Length != numResults))
            {
                ResultCache = new Result[numResults];
            }
            Result[] res = ResultCache;
            for (i = 0; i < numResults; i++)
            {
                // Incremented before the parse, so the full-download test sees a count starting at
                // 1, as CalcDMASize does.
                ValidAP.ProcessedTriggers++;
                
                ParseReturnData(localDmaBuffer, ByteOffset, ValidAP, Overruns, out total_len, ref res[i]);
                ByteOffset += total_len;

            }
            SetProfile(eProfileRegister.LORBERIODone);
            return res;
        }

        public void StopCollection()
        {
            LogMessage(tsMainTrace.TraceInfo, "", "Stop Collection");
            hardware.FPGA.AENABLE = 0;
            hardware.FPGA.GENABLE = 0;
            //Clears cache to allow System.GC to free the memory.
            cacheDMABuffer = new byte[0];
           
        }

        public Result[] CollectData(AcqParams_AL8xGT ap, int numTriggers)
        {
            LogMessage(tsMainTrace.TraceVerbose, "", "CollectData");
            Result[] Ret;
            // If CollectFreeRunData throws, StopCollection is not reached. The explicit throws in
            // CollectFreeRunData and ParseReturnData clear AENABLE and GENABLE themselves, but the
            // buffer stays allocated.
            AcqParams_AL8xGT ValidAP = StartCollection(ap);
            Ret = CollectFreeRunData(ValidAP, numTriggers);
            StopCollection();
            return (Ret);
        }

        /// <summary>
        /// Collects a defined amount of information from the board.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="Amount"></param>
        public virtual void CollectRawData(byte[] data, int Amount)
        {
            LogMessage(tsMainTrace.TraceInfo, "", "CollectRawData");
            //Calc Number of DWORD pairs.
            hardware.FPGA.MAXDMATFERCNT = Amount / 4;
            try
            {
                // Any exception from the transfer stops acquisition and is replaced by
                // exDMATimeout carrying a register dump; the original exception's message is not
                // kept.
                hardware.FPGA.DoDMATransferWithSize(data, Amount);
            }
            catch
            {
                hardware.FPGA.AENABLE = 0;
                hardware.FPGA.GENABLE = 0;
                throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
            }
        }

        /// <summary>
        /// Collects a defined amount of information from the board.
        /// </summary>
        /// <param name="Amount"></param>
        /// <returns></returns>
        public virtual byte[] CollectRawData(int Amount)
        {
            LogMessage(tsMainTrace.TraceVerbose, "", "CollectRawData");
            // Allocates a fresh array on every call, unlike CollectFreeRunRawData, which uses the
            // shared cache.
            byte[] data = new byte[Amount];
            CollectRawData(data, data.Length);
            return data;
        }

        /// <summary>
        /// Collects raw data from selected boards
        /// </summary>
        /// <param name="ValidAP"></param>
        /// <param name="numTriggers"></param>
        /// <returns></returns>
        public byte[] CollectFreeRunRawData(AcqParams_AL8xGT ValidAP, int numTriggers)
        {
            // Sized like a parsed collection but neither parsed nor counted: ProcessedTriggers
            // does not advance, so repeated calls size the same full downloads again.
            int DMATotl = CalcDMASize(ValidAP, numTriggers);

            if (cacheDMABuffer.Length < DMATotl)
            {
                cacheDMABuffer = new byte[DMATotl];
            }

            CollectRawData(cacheDMABuffer, DMATotl);
            // Returns the cached buffer itself, which can be longer than DMATotl and is
            // overwritten by the next collection.
            return cacheDMABuffer;
        }

        /// <summary>
        ///  Start the Encoder Line Counter at zero.
        /// </summary>
        public void EncTriggerScanLineStart()
        {
            LogMessage(tsMainTrace.TraceInfo, "", "EncTriggerScanLineStart");
            hardware.FPGA.ENCSLSTART = 1;
        }

        public void IssueSoftwareTrigger()
        {
            LogMessage(tsMainTrace.TraceInfo, "", "IssueSoftwareTrigger");
            hardware.FPGA.SWTRIG = 1;
        }

        /// <summary>
        /// Use this property to read and set the positional encoder count
        /// </summary>
        public int EncCount
        {
            get
            {
                // The unsigned register is reinterpreted as int, so counts above int.MaxValue read
                // negative; the setter writes −1 as 0xFFFFFFFF.
                int v = (int)hardware.FPGA.ENCCP;
                return v;
            }
            set
            {
                hardware.FPGA.ENCCP = (uint)value;
            }
        }

        public void ClearEncCount()
        {
            hardware.FPGA.ENCCLRCNT = 1;
        }

        private void ReadDebug()
        {
            // Creates or overwrites debug.log in the current directory.
            System.IO.FileStream fs = new System.IO.FileStream("debug.log", System.IO.FileMode.Create);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
            int c = 2000;
            // Logs up to 2000 dwords from offset 0xB8 while bit 7 of the byte at 0x9a stays clear.
            while (((hardware.FPGA.ReadByte(0x9a) & 0x80) == 0) && c > 0)
            {
                long Val = hardware.FPGA.ReadDWord(0xB8);
                sw.WriteLine(Val.ToString("X"));
                c--;
            }
            sw.Close();
            fs.Close(); ;
        }

        public void SetProfile(eProfileRegister Val)
        {
            // Collection stages write these values so the PROFILE register shows how far a
            // collection got, including DMA in progress, DMA timeout, marker error and done.
            hardware.FPGA.PROFILE = (byte)Val;
        }

        public void UseExternalClock(long FrequencyInHz)
        {
            // One switch and up to 10 retries while the memory PLL is unlocked, so at most 11
            // calls; then the main and the memory PLL must both report lock or exHardware is
            // thrown.
            hardware.UseExternalClock(highSpeed, FrequencyInHz);
            int count = 10;
            while ((hardware.FPGA.MEMORYLOCK != 1) && (count > 0))
            {
                count--;
                hardware.UseExternalClock(highSpeed, FrequencyInHz);
            }

            if (hardware.FPGA.PLLSTATUS != 1)
            {
                throw new exHardware("After Clock switch, PLL failed to lock,  Check external Clock source and retry Switch.");
            }
            if (hardware.FPGA.MEMORYLOCK != 1)
            {
                throw new exHardware("After Clock switch, Memory PLL failed to lock.  Retry Switch");
            }
        }

        public void UseInternalClock()
        {
            // Same retry and lock checks as UseExternalClock, for the internal clock.
            hardware.UseInternalClock(highSpeed);
            int count = 10;
            while ((hardware.FPGA.MEMORYLOCK != 1) && (count > 0))
            {
                count--;
                hardware.UseInternalClock(highSpeed);
            }
            if (hardware.FPGA.PLLSTATUS != 1)
            {
                throw new exHardware("After Clock switch, PLL failed to lock, Retry Switch");
            }
            if (hardware.FPGA.MEMORYLOCK != 1)
            {
                throw new exHardware("After Clock switch, Memory PLL failed to lock.  Retry Switch");
            }

        }

        public void AlignDeMux()
        {
        }

        public void CalibrateSignal(bool onoff)
        {
            // Any true value writes 1, and false writes 0.
            hardware.FPGA.CALIBRATE = (byte)(onoff == true ? 1 : 0);
        }

        public void SetOffsets(byte A, byte B)
        {
            hardware.FPGA.A_OFFSET = A;
            hardware.FPGA.B_OFFSET = B;
        }

        public void SetDelays(ushort A, ushort B)
        {
            hardware.FPGA.IODELAYA = A;
            hardware.FPGA.IODELAYB = B;
        }

        /// <summary>
        /// Direct DAC writes with no calibration applied; the next ProgramChannelParams replaces
        /// them.
        /// </summary>
        public void SetGains(ushort A, ushort B)
        {
            hardware.dacs["A_FINEGAIN"] = A;
            hardware.dacs["B_FINEGAIN"] = B;
        }

        public void SetFOffsets(ushort A, ushort B)
        {
            hardware.dacs["A_FINEOFFSET"] = A;
            hardware.dacs["B_FINEOFFSET"] = B;
        }

        public void Calibrate()
        {
            Calibration_8xGT Cal = new Calibration_8xGT(this);
            hardware.FPGA.A_OFFSET = (byte)(0);
            hardware.FPGA.B_OFFSET = (byte)(0);
            // Both whole-sample offsets are zeroed first, so Cal.Calibrate measures the unshifted
            // channels.
            double offset = Cal.Calibrate();
            // The integer part moves into a byte offset and the fraction stays: 2.3 sets A_OFFSET
            // 2 and leaves 0.3. A value of −0.4 gives B_OFFSET = (byte)1.4 = 1 and leaves 0.6.
            // Values from 0 to 1 are kept whole.
            if (offset > 1.0)
            {
                byte ao = (byte)offset;
                hardware.FPGA.A_OFFSET = ao;
                offset -= ao;
            }
            else if (offset < 0.0)
            {
                byte bo = (byte)(1.0 - offset);
                hardware.FPGA.B_OFFSET = bo;
                offset += bo;
            }
            // The remaining fraction becomes delay steps around 0.5. With SamplingRate 1000 there
            // are 216 steps per unit: 0.6 gives (int)22.1 = 22 on A, and 0.3 gives (int)(−42.7) =
            // −42, so 42 on B. Only one of the two delays is written.
            double SteppingSize = 216000.0 / (Constants.SamplingRate);
            int steps = (int)((offset - 0.5) * SteppingSize + 0.5);
            if (steps < 0)
            {
                hardware.FPGA.IODELAYB = (ushort)(-1 * steps);
            }
            else
            {
                hardware.FPGA.IODELAYA = (ushort)steps;
            }
        }

        public int ADCTemperature
        {
            get
            {
                // Same reading as the A/D temperature line in Diagnostics, truncated to int.
                return (int)hardware.TempMonitorADC.Ext_Temp;
            }
        }

        public int FPGATemperature
        {
            get
            {
                return (int)hardware.TempMonitorFPGA.Ext_Temp;
            }
        }

        /// <summary>
        /// This will adjust the desired DAC channel so that it will give the desired A/D code. 
        /// This method assumes that the A and B channels should have the same A/D code
        /// offset.
        /// </summary>
        /// <param name="A_DAC"></param>
        /// <param name="B_DAC"></param>
        public void Adjustoffsets(string A_DAC, string B_DAC)
        {
            // Both calls pass −0.5 as the third argument to the calibration object's offset
            // adjustment.
            cal8xgt.AdjustOffsets(A_DAC, B_DAC, -0.5);
        }

        /// <summary>
        /// This will adjust the desired DAC channel so that it will give the desired A/D code.
        /// </summary>
        /// <param name="DAC"></param>
        public void Adjustoffsets(string DAC)
        {
            cal8xgt.AdjustOffsets(DAC, -0.5);
        }

        /// <summary>
        /// Sets the gains of both channels.
        /// </summary>
        public void AdjustGain()
        {
            cal8xgt.AdjustGain();
        }

        /// <summary>
        /// Sets the gain of a single channel
        /// </summary>
        /// <param name="IsChannelA"></param>
        public void AdjustGain(bool IsChannelA)
        {
            cal8xgt.AdjustGain(IsChannelA);
        }

        /// <summary>
        /// Misc funtions for diagnostic use in planned hardware tests.  
        /// Please do not use in production software
        /// </summary>
        /// <param name="type">function number to invoke</param>
        public void DiagFunction(int type)
        {
            // Type 0 is allowed at any time; every other type is refused while acquisition is
            // enabled. Types not listed do nothing.
            if ((type > 0) && (hardware.FPGA.AENABLE == 1))
            {
                throw new System.ApplicationException("Can't Use DiagFunction with Acquisition Enabled");
            }
            switch (type)
            {
                case 0:
                    ClearDiagCounters();
                    // Clear Trig OverRun registers
                    break;
                case 1:
                    // Memory reset: disable the memory and pulse the reset. Then wait until TIMER
                    // passes −1 or 50000 loop turns have run, re-enable it, and wait up to 50000
                    // turns for the ready flag; no error is raised if it never becomes ready.
                    hardware.FPGA.MEMORYEN = 0;
                    hardware.FPGA.PCR_MRESET = 1;
                    int i = 0;
                    int t = 50000;

                    hardware.FPGA.PCR_MRESET = 0;
                    i = 0;
                    hardware.FPGA.TIMER = 50000;
                    while (hardware.FPGA.TIMER > -1 && (i < t))
                    {
                        i++;
                    }

                    hardware.FPGA.MEMORYEN = 1;
                    i = 0;

                    while ((hardware.FPGA.MEMORYREADY == 0) && (i < t))
                    {
                        i++;
                    }
                    break;
                case 2:
                    //Reset Memory Clock PLL and Flags
                    hardware.FPGA.MEMPLLRST = 1;
                    hardware.FPGA.MEMPLLRST = 0;
                    break;
                case 3:
                    //Reset RX Clock Offset PLL and Flags
                    hardware.FPGA.RXPLLRST = 1;
                    hardware.FPGA.RXPLLRST = 0;
                    break;
                case 4:
                    // Disables the PLL chip, selects the high-speed setting from this board's
                    // flag, enables the chip again and reprograms the loop with 5000000.
                    hardware.FPGA.PLLCHIPENABLE = 0;
                    hardware.FPGA.SELECT_3G = (byte)(this.highSpeed == true ? 1 : 0);
                    hardware.FPGA.PLLCHIPENABLE = 1;
                    hardware.ProgrammPLLLoop(hardware.boardStyle, 5000000);
                    // Reset the PLL Chip
                    break;
                case 5:
                    // Replaces the hardware object with LoadRBF true and HighSpeed false;
                    // highSpeed, SampleRate and Constants keep their previous values.
                    hardware = new HW_8xGT(boardNumber, true, false);
                    //Reload the FPGA
                    break;
                case 6:
                    hardware.FPGA.ADSYNC = 1;
                    //Reset the Phase aligner
                    break;
                case 7:
                    hardware.DiagGP2();
                    break;
                case 8:
                    PlayWithTDC();
                    break;
                case 9:
                    hardware.DiagADC08();
                    break;
            }
        }

        public void ClearDiagCounters()
        {
            // Zeroes the three counters that Diagnostics reports.
            DMATimeouts = 0;
            MarkerErrors = 0;
            TriggerOverRuns = 0;
        }

        public void StartTDC()
        {
            // Inits GP2 and Use
            // CLKHS
            // CLK_OSC
            // Neg Edge Stop on INP_B (Setting the 3 to 1 will make the stop positive edge)
            if (!TDCCalibrated)
            {
                hardware.gp2.WriteRegister(0, 0x00000650);
                hardware.gp2.WriteRegister(1, 0x00014100);
                hardware.gp2.WriteRegister(2, 0x00200000);	//	Interrup at a count of 2
                hardware.gp2.WriteRegister(3, 0x00200000);
                hardware.gp2.WriteRegister(4, 0x00200000);
                hardware.gp2.WriteRegister(5, 0x00080000);
            }
            else
            {
                hardware.gp2.WriteRegister(0, 0x00000660);
                hardware.gp2.WriteRegister(1, 0x00014100);
                hardware.gp2.WriteRegister(2, 0x00E00000);	//	Interrup at a count of 14
                hardware.gp2.WriteRegister(3, 0x00200000);
                hardware.gp2.WriteRegister(4, 0x00200000);
                hardware.gp2.WriteRegister(5, 0x00080000);
            }
            hardware.gp2.Init();
        }

        public void StartTDC_Only()
        {
            // Inits GP2 and Use
            // CLKHS
            // CLK_OSC
            // Neg Edge Stop on INP_B (Setting the 3 to 1 will make the stop positive edge)
            hardware.gp2.WriteRegister(0, 0x00000650);
            // Differs from the StartTDC set used when TDCCalibrated is false in registers 1 and 3;
            // CalibrateTDCRange uses this set before and after loading the table.
            hardware.gp2.WriteRegister(1, 0x0001c100);
            hardware.gp2.WriteRegister(2, 0x00200000);	//	Interrup at a count of 2
            hardware.gp2.WriteRegister(3, 0x00380000);
            hardware.gp2.WriteRegister(4, 0x00200000);
            hardware.gp2.WriteRegister(5, 0x00080000);

            hardware.gp2.Init();
        }

        public string ReadTDCResult()
        {
            uint Val = hardware.gp2.Status;
            uint r0;
            uint r1;
            uint r2;
            ushort r4;
            double resclk;

            if (!TDCCalibrated)
            {

                // Pulses the clear bit and waits for an interrupt twice before reading, as
                // GetTDCResult does when transfer is true.
                hardware.gp2.WriteRegister(1, 0x00060000);	//	Pulse the Clear Bit in Config1
                hardware.gp2.WaitForInterrupt();
                hardware.gp2.WriteRegister(1, 0x00070000);  //	Clear the Interrupt Stat Bit
                hardware.gp2.WaitForInterrupt();



                r0 = hardware.gp2.ReadRegister(0);
                r1 = hardware.gp2.ReadRegister(1);
                r2 = hardware.gp2.ReadRegister(2);
                r4 = (ushort)hardware.gp2.ReadRegister(4);
                // Only the upper 16 bits of each register are used.
                r0 = r0 >> 16;
                r1 = r1 >> 16;
                r2 = r2 >> 16;

                // Bit 3 of register 4 marks a valid result. The time is r0 × 250 / (r2 − r1): r0
                // 1000, r1 100 and r2 350 give 1000.000.
                if ((r4 & 0x0008) == 0x0008)
                {
                    resclk = 250.0 / (r2 - r1);

                    double d = r0 * resclk;
                    if (d < Tmin) Tmin = d;
                    if (d > Tmax) Tmax = d;
                    return String.Format("{0:F3}", d);
                }
                else
                {
                    return "No Result";
                }
            }
            else
            {
                r4 = (ushort)hardware.gp2.ReadRegister(4);
                if ((r4 & 0x0008) == 0x0008)
                {
                    uint r1234;
                    r1234 = hardware.gp2.ReadRegister(0);
                    // Register 0 read as a 16.16 fixed-point number and scaled by 250: 0x00028000
                    // is 2.5, which prints 625.000.
                    double d234 = r1234 / 65536.0;
                    double d1234 = d234 * 250.0;
                    if (d1234 < Tmin) Tmin = d1234;
                    if (d1234 > Tmax) Tmax = d1234;
                    return String.Format("{0:F3}", d1234);
                }
                else
                {
                    return "No Result";
                }
            }
        }

        public double GetTDCResult(bool transfer)
        {
            if (!TDCCalibrated)
            {
                uint Val;
                if (transfer)
                {
                    hardware.gp2.WriteRegister(1, 0x00060000);	//	Pulse the Clear Bit in Config1
                    hardware.gp2.WaitForInterrupt();
                    hardware.gp2.WriteRegister(1, 0x00070000);  //	Clear the Interrupt Stat Bit
                    hardware.gp2.WaitForInterrupt();
                }
                // In this branch the raw register 0 value is returned without scaling, unlike
                // ReadTDCResult; Tmin and Tmax are not updated.
                Val = hardware.gp2.ReadRegister(0);
                return (Val);
            }
            else
            {
                ushort r4 = (ushort)hardware.gp2.ReadRegister(4);
                if ((r4 & 0x0008) == 0x0008)
                {
                    uint r1234 = hardware.gp2.ReadRegister(0);
                    double d234 = r1234 / 65536.0;
                    double d1234 = d234 * 250.0;
                    return d1234;
                }
                else
                {
                    // 0.0 means no valid result, because bit 3 of register 4 was clear.
                    return (0.0);
                }
            }
        }

        public string ReadTDC()
        {
            string str = "";
            str += String.Format("Status = 0x{0:X2} ", hardware.gp2.Status);

            str += String.Format("R0 = 0x{0:X8} ", hardware.gp2.ReadRegister(0));
            str += String.Format("R1 = 0x{0:X8} ", hardware.gp2.ReadRegister(1));
            str += String.Format("R2 = 0x{0:X8} ", hardware.gp2.ReadRegister(2));
            str += String.Format("R3 = 0x{0:X8} ", hardware.gp2.ReadRegister(3));
            str += String.Format("R4 = 0x{0:X4} ", hardware.gp2.ReadRegister(4));
            str += String.Format("R5 = 0x{0:X2} ", hardware.gp2.ReadRegister(5));
            return str;
        }

        /// <summary>
        /// Diagnostic test that write TDC values
        /// </summary>
        /// <returns></returns>
        public string PlayWithTDC()
        {
            // Reruns the full range calibration, which also rewrites acquisition registers;
            // reachable through DiagFunction type 8.
            CalibrateTDCRange();

            return "";

        }

        /// <summary>
        /// Resets the Minimum and Maximum Boundaries in the FPGA.
        /// </summary>
        public void ClearTDCMinMax()
        {
            // The minimum starts at the largest value and the maximum at 0, so the first
            // measurement sets both.
            hardware.FPGA.TDCMIN = unchecked((ushort)0xFFFF);
            hardware.FPGA.TDCMAX = unchecked((ushort)0x0000);
        }

        protected void LogMessage(bool Log, string Message, string Title)
        {
            if (Log == true)
            {
                // The title gets the current time as a prefix, and nothing is written unless Log
                // is true.
                System.Diagnostics.Trace.WriteLine(Message,
                    string.Format("{0}:{1}", System.DateTime.Now.ToString(), Title));
            }
        }

        protected void LogAcqParams(AcqParams_AL8xGT ap)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Soap.SoapFormatter
                formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
            // The parameter object must be serializable for the SOAP formatter. Each byte of the
            // output is then widened to one char, so any multibyte character shows up as several
            // chars.
            formatter.Serialize(stream, ap);
            byte[] data = stream.ToArray();

            stream.Close();
            char[] res = new char[data.Length];
            int i;
            for (i = 0; i < res.Length; i++)
            {
                res[i] = (char)data[i];
            }
            string str = new string(res);
            System.Diagnostics.Trace.Write(str,
                string.Format("{0}:{1}\n", System.DateTime.Now.ToString(), "AcqParams"));
        }

        protected unsafe void LogDataBlock(byte* data, int start, int length)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("Start={0}, Length={1}", start, length),
                "DataBlock");
            string str = "000000: ";
            for (int i = 0; i < length; i++)
            {
                str += (data[i + start]).ToString("X2") + " ";
                // A dash goes after the 8th byte of each row, and the row is written after the
                // 16th. Each new row is labelled with the count of bytes from start, in six hex
                // digits.
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                {
                    str += "- ";
                }
                if ((i + 1) % 16 == 0)
                {
                    System.Diagnostics.Trace.WriteLine(str, "Data Dump");
                    str = (i + 1).ToString("X6") + ": ";
                }
            }

        }

        protected void LogDataBlock(byte[] data, int start, int length)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("Start={0}, Length={1}", start, length),
                "DataBlock");
            string str = "000000: ";
            for (int i = 0; i < length; i++)
            {
                str += (data[i + start]).ToString("X2") + " ";
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                {
                    str += "- ";
                }
                if ((i + 1) % 16 == 0)
                {
                    System.Diagnostics.Trace.WriteLine(str, "Data Dump");
                    str = (i + 1).ToString("X6") + ": ";
                }
            }
        }

        /// <summary>
        /// Write out the trace levels
        /// </summary>
        public void DisplayLogLevels()
        {
            // Reports only the highest level enabled on each switch; a switch that is off prints
            // nothing.
            if (tsMainTrace.TraceVerbose)
            {
                LogMessage(true, "Verbose", "tsMainTrace");
            }
            else if (tsMainTrace.TraceInfo)
            {
                LogMessage(true, "Info", "tsMainTrace");
            }
            else if (tsMainTrace.TraceWarning)
            {
                LogMessage(true, "Warning", "tsMainTrace");
            }
            else if (tsMainTrace.TraceError)
            {
                LogMessage(true, "Error", "tsMainTrace");
            }

            if (tsDataTrace.TraceVerbose)
            {
                LogMessage(true, "Verbose", "tsDataTrace");
            }
            else if (tsDataTrace.TraceInfo)
            {
                LogMessage(true, "Info", "tsDataTrace");
            }
            else if (tsDataTrace.TraceWarning)
            {
                LogMessage(true, "Warning", "tsDataTrace");
            }
            else if (tsDataTrace.TraceError)
            {
                LogMessage(true, "Error", "tsDataTrace");
            }
        }

        /// <summary>
        /// loads up the positioning look-up table in the TDC-GP2 controller
        /// </summary>
        /// <param name="data">An array of data that must be the same lengh as <code>TDCLUTSIZE</code> 
        ///   										   found in <code>ReturnPositionSize()</code> of the hardware.  An 
        ///  										   Exception of type <code>ApplicationException</code> is thrown
        ///   										   if this is not true.</param>
        protected void LoadPositioningLUT(UInt32[] data)
        {
            // The table must hold exactly TDCLUTSIZE entries.
            if (data.Length != hardware.FPGA.TDCLUTSIZE)
            {
                throw new System.ApplicationException("Wrong size of data for TDC lookup table load, expected size: "
                    + hardware.FPGA.TDCLUTSIZE);
            }

            hardware.gp2.WaitBusy(false);
            // Bit 0 of TDCCONTROL is cleared, then set to open table loading, and cleared again
            // after the last entry. Each write to TDCLUTLOAD stores the low byte of one entry, in
            // order.
            hardware.FPGA.TDCCONTROL = (byte)(hardware.FPGA.TDCCONTROL & ~(0x01));
            hardware.FPGA.TDCCONTROL = (byte)(hardware.FPGA.TDCCONTROL | 0x01);

            for (int index = 0; index < data.Length; index++)
            {
                hardware.FPGA.TDCLUTLOAD = (byte)(data[index]);
            }

            hardware.FPGA.TDCCONTROL = (byte)(hardware.FPGA.TDCCONTROL & ~(0x01));
        }

        private UInt32[] BuildTDCTable(UInt16 min, UInt16 max, decimal BinSize)
        {
            if (min >= max)
            {
                throw new System.ApplicationException("Invalid min and max during call to BuildTDCTable");
            }
            UInt32[] ret = new UInt32[hardware.FPGA.TDCLUTSIZE];
            int[] binTransition = new Int32[17];
            // alpha is the width of one bin in table slots and must not exceed TDCLUTSIZE / 17.
            // BinSize 65 with SampleRate 1000 gives 1000000 / 130000 = 7.69.
            decimal alpha = 1000000 / (2 * BinSize * (decimal)SampleRate);
            if (alpha > ((decimal)hardware.FPGA.TDCLUTSIZE) / 17)
            {
                throw new System.ApplicationException(@"Trigger positioning bin size reported by TDC-GP2 exceeds limit");
            }
            // binTransition[0] ... binTransition[15] will hold the interval boundaries of 15 bins' transition time of 15 bin (in samples)
            // transition boundaries are rounded to whole nanoseconds
            // bin 0 is positive out of time slice
            // bin 15 is negetive out of time slice
            // bin 1 ... 14 is evenly distributed in time slice

            binTransition[8] = (max + min) / 2;
            // The 17 boundaries span exactly TDCLUTSIZE slots, since [16] − [0] + 1 equals the
            // size, so the fill below writes every slot once. With size 256 and min and max of
            // 1000 and 1040, the center is 1020, [0] is 892 and [16] is 1147.
            binTransition[0] = binTransition[8] - (hardware.FPGA.TDCLUTSIZE / 2);
            binTransition[16] = binTransition[0] + (hardware.FPGA.TDCLUTSIZE - 1);
            for (int index = 7; index > 0; index--)
            {
                // Inner boundaries sit at whole multiples of alpha from the center, rounded by
                // adding 0.5 before the cast: with alpha 5, [7] is 1015, [1] is 985, [9] is 1025
                // and [15] is 1055.
                binTransition[index] = (int)((decimal)binTransition[8] - (alpha * (8 - index))
                 + 0.5m);
            }
            for (int index = 9; index < 16; index++)
            {
                binTransition[index] = (int)((decimal)binTransition[8] + (alpha * (index - 8))
                 + 0.5m);
            }
            // Slot positions wrap modulo the table size. Values count down from 15 below [1] to 0
            // above [15]: in the example, 892 to 985 hold 15, 986 to 990 hold 14, and 1056 to 1147
            // hold 0.
            ret[binTransition[0] % (hardware.FPGA.TDCLUTSIZE)] = 15;
            for (int index = 0; index < 16; index++)
            {
                for (int index2 = binTransition[index] + 1; index2 <= binTransition[index + 1]; index2++)
                {
                    ret[index2 % (hardware.FPGA.TDCLUTSIZE)] = (UInt32)(15 - index);
                }
            }

            return ret;
        }

        // New Feature: TDC Range Calibration
        protected void CalibrateTDCRange()
        {
            try
            {
                // Get Resolution
                hardware.gp2.SetAutomaticMode(false);
                // Frequency of the clock which is down after the PLL in the FPGA (1000MHz)
                decimal BinSize = hardware.gp2.GetBinSize();

                // The bin size is read in manual mode, then the converter is started and switched
                // to automatic for the measurement run.
                StartTDC_Only();
                hardware.gp2.SetAutomaticMode(true);
                hardware.FPGA.AENABLE = 0;
                hardware.FPGA.GENABLE = 0;
                hardware.FPGA.GENCLR = 1;
                hardware.FPGA.GENCLR = 0;
                hardware.FPGA.FIFOCLR = 1;
                hardware.FPGA.FIFOCLR = 0;
                hardware.FPGA.PDENABLE = 0;
                hardware.FPGA.FOVERRUN = 1;
                hardware.FPGA.WDEC = 0;
                hardware.FPGA.PRETRIGGER = 0;
                // A short fixed acquisition with trigger source 7 runs while TIMER counts down
                // from 2500000. TDCMIN and TDCMAX collect the range of converter values, from the
                // reset that ClearTDCMinMax gives them.
                hardware.FPGA.ACQLEN = 100;
                hardware.FPGA.CACQLEN = 3;
                hardware.FPGA.FPOSTDELAY = 0;
                hardware.FPGA.CPOSTDELAY = 0;
                hardware.FPGA.NUMWF = 10000;
                hardware.FPGA.BNCSRC = 0;
                hardware.FPGA.SMCSRC = 0;
                hardware.FPGA.TRIGSRC = 7;

                ClearTDCMinMax();
                hardware.FPGA.AENABLE = 1;
                hardware.FPGA.TIMER = 2500000;
                do
                {
                } while (hardware.FPGA.TIMER > -1);
                hardware.FPGA.AENABLE = 0;
                hardware.gp2.SetAutomaticMode(false);

                UInt16 TDCMin;
                UInt16 TDCMax;
                TDCMin = hardware.FPGA.TDCMIN;
                TDCMax = hardware.FPGA.TDCMAX;
                // The measured range becomes the lookup table. If min is not below max,
                // BuildTDCTable throws and the catch below takes over.
                UInt32[] buffer = BuildTDCTable(TDCMin, TDCMax, BinSize);

                LoadPositioningLUT(buffer);
                StartTDC_Only();
                // After the table is loaded the converter restarts, bit 1 of TDCCONTROL is
                // cleared, and automatic mode is turned back on.
                hardware.FPGA.TDCCONTROL = (byte)(hardware.FPGA.TDCCONTROL & ~(0x02));
                hardware.gp2.SetAutomaticMode(true);
            }
            catch
            {
                // Exceptions stop here, after manual mode is restored and bit 1 is cleared, so the
                // constructor only sees one that this block itself raises. The acquisition
                // registers stay as the run left them until StartCollection programs them again.
                hardware.gp2.SetAutomaticMode(false);
                hardware.FPGA.TDCCONTROL = (byte)(hardware.FPGA.TDCCONTROL & ~(0x02));
            }
        }
    }
}
