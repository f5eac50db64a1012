/*
 * Drives bring-up and low-level control of an 8xGT digitizer board through an FPGA register object
 * created by the virtual CreateFPGA. The constructor runs a fixed sequence: FPGA register
 * defaults, reading the user EEPROM into calibration and feature data, temperature monitors, clock
 * and PLL setup, ADC chip and DAC setup, memory module detection, and an ADC calibration. The
 * clock methods, memory setup and CalibrateAD share the FPGA register state, pausing acquisition
 * and memory and holding the PLL resets while they reprogram, then releasing them in order. Timing
 * relies on HWWait and on polling loops bounded both by the FPGA TIMER and by an iteration count.
 */
using System;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
    /// <summary>
    /// Handles HW Access to the given 8xGT board.
    /// </summary>
    [Serializable]
    public class HW_8xGT
    {
        /// <summary>
        /// Read in full at construction; its Data buffer is the source for both cal and Features.
        /// </summary>
        public nsNorriRix.nsHardware.SupportHW.EEPROM_24xx64 userEEPROM;
        public nsNorriRix.nsHardware.nsAL8xGT.FPGA_8xGT FPGA;
        public nsNorriRix.nsHardware.nsAL8xGT.DACS_8xGT dacs;
        public nsNorriRix.nsHardware.nsAL8xGT.TestADConverters testads;
        
        /// <summary>
        /// Set by Normal8xGMemorySetup from module 0's data; stays zero until memory setup
        /// completes.
        /// </summary>
        public long AmountOfMemory;
        public bool DemuxAlignedOK;
        /// <summary>
        /// Refers to whichever of ADChip_00 or ADChip_20 the constructor created; the other stays
        /// null, and code needing chip-specific registers tests which one is non-null.
        /// </summary>
        public nsNorriRix.nsHardware.SupportHW.ADC08D1500Type ADChip;
        public nsNorriRix.nsHardware.SupportHW.ADC08D1500 ADChip_00;
        public nsNorriRix.nsHardware.SupportHW.ADC08D1520 ADChip_20;
        /// <summary>
        /// Written only by DiagADC08, holding its last result.
        /// </summary>
        public byte ADCType;
        public Calibration_Data cal;
        public nsNorriRix.nsHardware.SupportHW.ADM1032 TempMonitorFPGA;
        public nsNorriRix.nsHardware.SupportHW.ADM1032 TempMonitorADC;
        public nsNorriRix.nsHardware.SupportHW.TDC_GP2 gp2;

        public nsNorriRix.nsHardware.ALFeatureMap Features;
        public nsNorriRix.nsHardware.SupportHW.EEPROM_24xx02 spd_Memory0;
        public nsNorriRix.nsHardware.SupportHW.EEPROM_24xx02 spd_Memory1;
        public byte MemoryVersion;
        public byte MemoryStamp;
        /// <summary>
        /// True after UseExternalClock completes and false after UseInternalClock completes.
        /// </summary>
        public bool extClock;
        public eBoardStyle boardStyle;


        /// <summary>
        /// Reads the device ID from the FPGA on each call, so FPGA must already be created.
        /// </summary>
        public bool isxGTe { get { return FPGA.DeviceID == 0x8311; } }
        #region Construction

        /// <summary>
        /// Loads firmware and selects the non-high-speed clock setting.
        /// </summary>
        public HW_8xGT(long BoardNumber) : this(BoardNumber, true, false)
        {

        }

        public HW_8xGT(long BoardNumber, bool LoadRBF, bool HighSpeed)
        {
            try
            {
                // CreateFPGA is virtual and is called from the constructor, so an override runs
                // before the derived class's constructor body and must not depend on anything that
                // body sets; it must assign FPGA, which every later step uses.
                CreateFPGA(BoardNumber, LoadRBF, HighSpeed);

                // make sure that any created object of type HW_8xG refers to a
                // boardStyle set correctly that is available in the instance of 
                // class FPGA_8xG referenced member boardStyle
                boardStyle = FPGA.boardStyle;
                
                FPGA.PLLFLIP = 1;

                FPGA.ENCHIDIR = 0; // Encode Direction should default to enabled always since we must enable Offset for this board.
                FPGA.ENCLOWDIR = 0;//Encode Direction should default to enabled always since we must enable Offset for this board.
                FPGA.TESTPOWER = 0;
                FPGA.ENCPOWER = 0;
                FPGA.INTERLEAVEW = 0;
                FPGA.CALIBRATE = 0;
                FPGA.ADPOWER = 0;
                FPGA.AMPDISABLE = 0;
                FPGA.LED1 = LedColors.Yellow;
                FPGA.LED2 = LedColors.Yellow;
                FPGA.LED3 = LedColors.Yellow;
                FPGA.LED4 = LedColors.Yellow;
                FPGA.BNC50OHMS = 0;
                FPGA.BNCOUTPUT = 0;
                FPGA.USER_WP = 1;

                FPGA.EEPRE = 0;
                FPGA.CLOCK50OHMS = 0;
                FPGA.CLOCKMODE = 0;
                FPGA.ADCLOCKEN = 1;
                // SELECT_3G is set while PLLCHIPENABLE is 0 and the chip is enabled afterwards,
                // the same order the clock methods use when changing SELECT_3G.
                FPGA.PLLCHIPENABLE = 0;
                FPGA.IOENABLE = 1;
                FPGA.SELECT_3G = 1;
                FPGA.PLLCHIPENABLE = 1;
                // Any failure from here on turns LED1 red before the exception is rethrown; errors
                // raised earlier, including from CreateFPGA, leave the LEDs as they were.
                try
                {
                    FPGA.REFENABLE = 1;
                    FPGA.PCR_OVERTEMP = 1;

                    // The power-on bit is written only when the FPGA reports the device ID that
                    // isxGTe tests for.
                    if(isxGTe)
                        FPGA.PCR_POWERON = 1;



                    // The whole EEPROM is read through i2c_1 here; cal and Features are built from
                    // the same buffer and must exist before UseInternalClock, which reads Features
                    // for SDR8x boards.
                    userEEPROM = new nsNorriRix.nsHardware.SupportHW.EEPROM_24xx64(FPGA.i2c_1);
                    cal = new Calibration_Data(userEEPROM.Data);

                    // Whatever Calibration_Data derived for subBoardType is replaced by the FPGA's
                    // subsystem ID.
                    cal.subBoardType = FPGA.subSystemID;
                    Features = new ALFeatureMap(userEEPROM.Data);
                    // A revision of 251 or more is written to PCBREV as 0; e.g. 251 becomes 0
                    // while 12 stays 12.
                    int rev = FPGA.BoardRevision;
                    if (rev > 250)
                        rev = 0;
                    FPGA.PCBREV = (byte) rev;

                    try
                    {
                    // Each monitor is first probed at I2C address 0x9A; if that constructor throws
                    // exADM1032 the address 0x98 is tried, and a second failure propagates out of
                    // the inner try. The FPGA monitor sits on i2c_3 and the ADC monitor on i2c_1.
                    TempMonitorFPGA = new ADM1032(FPGA.i2c_3, 0x9A);
                    }
                    catch(exADM1032)
                    {
                    TempMonitorFPGA = new ADM1032(FPGA.i2c_3, 0x98);
                    }


                    try
                    {
                    TempMonitorADC = new ADM1032(FPGA.i2c_1, 0x9A);
                    }
                    catch(exADM1032)
                    {
                    TempMonitorADC = new ADM1032(FPGA.i2c_1, 0x98);
                    }



                    // Runs after Features is loaded; for SDR8x boards with a valid feature map it
                    // throws when the PLL option requested by HighSpeed is not supported.
                    UseInternalClock(HighSpeed);

                    // componentRevision 1 selects the ADC08D1520 driver and every other value,
                    // including 0, selects the ADC08D1500; the DAC object is built around the
                    // chosen chip.
                    if(cal.componentRevision == 1)
                    {
                        ADChip_20 = new nsNorriRix.nsHardware.SupportHW.ADC08D1520(FPGA._ADSERIAL, FPGA._ADBUSY);
                        ADChip = ADChip_20;
                        dacs = new DACS_8xGT(FPGA.i2c_1, ADChip_20);
                    }
                    else
                    {
                        ADChip_00 = new nsNorriRix.nsHardware.SupportHW.ADC08D1500(FPGA._ADSERIAL, FPGA._ADBUSY);
                        ADChip = ADChip_00;
                        dacs = new DACS_8xGT(FPGA.i2c_1, ADChip_00);
                    }

                    for (byte i = 0; i < 8; ++i)
                    {
                        try
                        {
                            // Each of the eight DAC channels is parked at the midpoint of its
                            // range, e.g. min 0 and max 4095 give 2047; an exception on one
                            // channel is swallowed so the others are still set.
                            int midValue = (dacs.MaxValue(i) + dacs.MinValue(i)) / 2;
                            dacs.SetDAC(i, (ushort)(midValue));
                        }
                        catch
                        {
                        }
                    }
                    // All DAC outputs settle before the test ADCs and the offset registers are
                    // configured.
                    dacs.WaitForDACSettle();
                    testads = new nsNorriRix.nsHardware.nsAL8xGT.TestADConverters(FPGA.i2c_1);
                    FPGA.A_OFFSET = 4;
                    FPGA.B_OFFSET = 0;
                    FPGA.AMPDISABLE = 1;

                    // Memory setup comes before the ADC chip registers are written and before
                    // calibration, and throws exHardware or exMemorySPD when the modules are
                    // missing, invalid or of different types.
                    SetupMemory();
                    FPGA.NOGRAY = 0;
                    // Only one of these two blocks runs, matching the chip picked from
                    // cal.componentRevision; the two chips expose different register sets.
                    if (ADChip_00 != null)
                    {
                        ADChip_00.DCS = 1;
                        ADChip_00.DCP = 0;
                        ADChip_00.nDE = 1;
                        ADChip_00.OV = 1;
                        ADChip_00.OE = 1;
                        ADChip_00.ACP = 1;
                        ADChip_00.DES = 0;
                    }
                    if (ADChip_20 != null)
                    {
                        ADChip_20.DCS = 1;
                        ADChip_20.DCP = 0;
                        ADChip_20.nDE = 1;
                        ADChip_20.OV = 1;
                        ADChip_20.OED = 1;
                        ADChip_20.DEN = 0;
                    }
                    // CalibrateAD(true) resets the fine offset and gain DACs before calibrating;
                    // PROFILE is 1 only while it runs and 0xFF afterwards.
                    FPGA.PROFILE = 1;
                    CalibrateAD(true);
                    FPGA.PROFILE = 0xFF;
                    FPGA.ENCPOWER = 1;
                    // A TDC_GP2 that fails to initialise does not stop construction; gp2 stays
                    // null and setup continues.
                    try
                    {
                        gp2 = new nsNorriRix.nsHardware.SupportHW.TDC_GP2(FPGA._TDCSIZE,
                            FPGA._TDCWRITEDATA,
                            FPGA._TDCREADDATA,
                            FPGA._TDCCMD,
                            FPGA._TDCCONTROL,
                            FPGA._TIMER);
                    }
                    catch
                    {
                        FPGA.LED1 = LedColors.Yellow;
                    }
                }
                catch (Exception e)
                {
                    FPGA.LED1 = LedColors.Red;
                    throw e;
                }

            }
            catch (Exception eR)
            {
                throw eR;
            }
            // Reached only on success; LED1 to LED3 are cleared while LED4 keeps the colour
            // UseInternalClock set.
            FPGA.LED1 = LedColors.Black;
            FPGA.LED2 = LedColors.Black;
            FPGA.LED3 = LedColors.Black;
        }
        /// <summary>
        /// Derived board classes override this to create a more specific FPGA driver, which they
        /// also assign to FPGA.
        /// </summary>
        protected virtual void CreateFPGA(long BoardNumber, bool LoadRBF, bool HighSpeed)
        {
            FPGA = new FPGA_8xGT(BoardNumber, LoadRBF, HighSpeed);
        }

        #endregion

        #region Clock Control

        /// <summary>
        /// Operational method that powers the clock buffers, programs and tests clock distribution circuitry, and places the hardware in a default internal clock mode.
        /// 
        /// When called, it programs the hardware to the (HighSpeed True ? 1G, else 500M)
        /// </summary>
        /// <param name="HighSpeed">bool which is true if one needs the 1G or false if they need the 500M option</param>
        public void UseInternalClock(bool HighSpeed)
        {
            // Acquisition and memory are disabled and both PLLs held in reset before the clock
            // source changes; they are released only at the end, so a throw from the feature check
            // or ProgramPLL leaves them in this disabled state.
            FPGA.AENABLE = 0;
            FPGA.GENABLE = 0;
            FPGA.MEMORYEN = 0;
            FPGA.RXPLLRST = 1;
            FPGA.MEMPLLRST = 1;
            FPGA.PLLCHIPENABLE = 0;
            FPGA.CLOCKMODE = 0;
            FPGA.CLOCK50OHMS = 0;

            // Wait over 1 milliseconds
            for (int i = 0; i < 100; i++)
                HWWait(60000);
            FPGA.REFENABLE = 1;
            FPGA.PLLCHIPENABLE = 1;
            // SDR8x boards honour HighSpeed through SELECT_3G, after checking the feature map when
            // it is valid; other board styles always get SELECT_3G 0 whatever HighSpeed is.
            // SELECT_3G is changed only while PLLCHIPENABLE is 0.
            if (boardStyle == eBoardStyle.SDR8x)
            {
                if (Features.ValidFearuteMap)
                {
                    if (HighSpeed)
                    {
                        if (!Features.PLL15)
                        {
                            throw new exHardware("This board does not support a 1.5 GHz PLL");
                        }
                    }
                    else
                    {
                        if (!Features.PLL10)
                        {
                            throw new exHardware("This board does not support a 1.0 GHz PLL");
                        }
                    }
                    FPGA.PLLCHIPENABLE = 0;
                    FPGA.SELECT_3G = (byte)((HighSpeed) ? (1) : (0));
                    FPGA.PLLCHIPENABLE = 1;

                }
                else
                {
                    FPGA.PLLCHIPENABLE = 0;
                    FPGA.SELECT_3G = (byte)((HighSpeed) ? (1) : (0));
                    FPGA.PLLCHIPENABLE = 1;
                }
            }
            else
            {
                FPGA.PLLCHIPENABLE = 0;
                FPGA.SELECT_3G = 0;
                FPGA.PLLCHIPENABLE = 1;
            }
            // The internal reference is passed as 5 MHz, which ProgramPLL turns into a divider of
            // 10.
            ProgrammPLLLoop(boardStyle, 5000000);

            //now wait about 1.1mS
            for (int i = 0; i < 100; i++)
                HWWait(60000);

            // The receive PLL reset is pulsed before the memory PLL reset, with HWWait pauses
            // between them, and memory is enabled last.
            FPGA.RXPLLRST = 1;
            HWWait(10000);
            FPGA.RXPLLRST = 0;
            FPGA.MEMPLLRST = 1;
            HWWait(10000);
            FPGA.MEMPLLRST = 0;
            HWWait(10000);
            FPGA.MEMORYEN = 1;
            FPGA.LED4 = LedColors.Green;
            extClock = false;
        }


        /// <summary>
        /// Follows the same sequence as UseInternalClock, but with the on-board reference disabled
        /// (REFENABLE 0, CLOCKMODE 3) and no initial wait. FrequencyInHz must be a multiple of 500
        /// kHz or ProgramPLL throws exHardware. On success LED4 turns yellow and extClock is set.
        /// </summary>
        public void UseExternalClock(bool HighSpeed, long FrequencyInHz)
        {
            FPGA.AENABLE = 0;
            FPGA.GENABLE = 0;
            FPGA.MEMORYEN = 0;
            FPGA.RXPLLRST = 1;
            FPGA.MEMPLLRST = 1;
            FPGA.REFENABLE = 0;
            FPGA.CLOCKMODE = 3;
            FPGA.CLOCK50OHMS = 0;
            if (boardStyle == eBoardStyle.SDR8x)
            {
                if (Features.ValidFearuteMap)
                {
                    if (HighSpeed)
                    {
                        if (!Features.PLL15)
                        {
                            throw new exHardware("This board does not support a 1.5 GHz PLL");
                        }
                    }
                    else
                    {
                        if (!Features.PLL10)
                        {
                            throw new exHardware("This board does not support a 1.0 GHz PLL");
                        }
                    }
                    FPGA.PLLCHIPENABLE = 0;
                    FPGA.SELECT_3G = (byte)((HighSpeed) ? (1) : (0));
                    FPGA.PLLCHIPENABLE = 1;

                }
                else
                {
                    FPGA.PLLCHIPENABLE = 0;
                    FPGA.SELECT_3G = (byte)((HighSpeed) ? (1) : (0));
                    FPGA.PLLCHIPENABLE = 1;
                }
            }
            else
            {
                FPGA.PLLCHIPENABLE = 0;
                FPGA.SELECT_3G = 0;
                FPGA.PLLCHIPENABLE = 1;
            }
            this.ProgrammPLLLoop(boardStyle, FrequencyInHz);

            //now wait about 1.1mS
            for (int i = 0; i < 100; i++)
                HWWait(60000);

            FPGA.RXPLLRST = 1;
            HWWait(10000);
            FPGA.RXPLLRST = 0;
            FPGA.MEMPLLRST = 1;
            HWWait(10000);
            FPGA.MEMPLLRST = 0;
            // The wait after releasing the memory PLL reset is 60000 cycles here, against 10000 in
            // UseInternalClock.
            HWWait(60000);
            FPGA.MEMORYEN = 1;
            FPGA.LED4 = LedColors.Yellow;
            extClock = true;
        }

        /// <summary>
        /// Programs the PLL and polls PLLSTATUS until it reads 1, the FPGA TIMER runs out or 50000
        /// reads pass; it then programs the PLL again and reads the status once. Only if that read
        /// shows no lock is a third programming and poll done. Nothing is returned or thrown either
        /// way, so lock state is visible only through PLLSTATUS.
        /// </summary>
        public virtual void ProgrammPLLLoop(eBoardStyle BoardStyle, long RefFrequenceInHz)
        {
            ProgramPLL(BoardStyle, RefFrequenceInHz);
            int i = 0;
            const int TimeLoopMax = 50000;

            FPGA.TIMER = 500000;
            bool locked = false;
            while (!locked && (FPGA.TIMER > -1) && (i < TimeLoopMax))
            {
                locked = FPGA.PLLSTATUS == 1;
                i++;
            }
            ProgramPLL(BoardStyle, RefFrequenceInHz);
            locked = FPGA.PLLSTATUS == 1;
            if (!locked)
            {
                ProgramPLL(BoardStyle, RefFrequenceInHz);
                i = 0;
                const int TimeLoopMax2 = 50000;
                // check to make sure the PLL is still locked.

                FPGA.TIMER = 500000;
                locked = false;
                while (!locked && (FPGA.TIMER > -1) && (i < TimeLoopMax2))
                {
                    locked = FPGA.PLLSTATUS == 1;
                    i++;
                }
            }
        }

        protected void ProgramPLL(eBoardStyle BoardStyle, long RefFrequenceInHz)
        {
            // The divider is the integer quotient, so the reference must be an exact multiple of
            // 500 kHz; e.g. 5000000 Hz gives MDivider 10, shifted left two bits to 0x28 and ORed
            // into 0x40001 for a first word of 0x40029.
            if (RefFrequenceInHz % 500000 != 0)
                throw new exHardware("Reference Frequency Must be divisible by 500 KHz.");

            long MDivider = RefFrequenceInHz / 500000;
            // reset the PLL
            uint data = 0x40001;//msb first
            data |= (uint)(MDivider << 2);

            FPGA.PLLD = data;
            // Fixed control words follow the divider word, then a 250000-cycle HWWait comes before
            // the final word.
            FPGA.PLLD = 0x3168;
            int LockDetect = FPGA.PLLSTATUS;
            FPGA.PLLD = 0x31E8;
            int LockDetect2 = FPGA.PLLSTATUS;
            FPGA.PLLD = 0x3168;
            int LockDetect3 = FPGA.PLLSTATUS;
            FPGA.PLLD = 0x3128;
            HWWait(250000);
            // The final word depends on the board style and, for SDR8x, on the current SELECT_3G
            // value, so SELECT_3G must be set before this runs; styles other than SDR8x and D500
            // get no final word.
            if (BoardStyle == eBoardStyle.SDR8x)
            {
                if (FPGA.SELECT_3G == 0)
                {
                    FPGA.PLLD = 0xC0FA02;
                }
                else
                {
                    FPGA.PLLD = 0x17702;
                }
            }
            else if (BoardStyle == eBoardStyle.D500)
            {
                FPGA.PLLD = 0xC07D02;
            }

        }

        /// <summary>
        /// Diagnostic method that sends a command as if PLL was present to the hardware. 
        /// 
        /// It then retrieves the ADC Control Device Type to attempt to differentiate a
        /// whether the onbaord ADC sampling chips is a ADC08D1500 or a ADC08D1520.
        /// </summary>
        /// <remarks>
        /// Call this method repeatedly to try to get a successfull IDENTIFY bit back in the for loop. THIS IS A HACK.
        /// </remarks>
        /// <returns>byte 0 ADC08D1500, IDENTIFY True & 1 ADC08D1520, IDENTIFY True</returns>
        public byte DiagADC08()
        {
            // ADCType is cleared first and the result is both stored there and returned. The PLL
            // is programmed with a fixed divider word (10 shifted left two bits, the value
            // ProgramPLL builds for a 5 MHz reference). Bit 0 is set only if LOCK_1_0 reads 1
            // within the polling limits, and any exception leaves the result 0.
            ADCType = 0;
            FPGA.PLLCHIPENABLE = 0;
            FPGA.SELECT_3G = 0;
            FPGA.PLLCHIPENABLE = 1;
            try
            {
                FPGA.PLLD = 0x040001|(uint)(10<<2);
                FPGA.PLLD = 0x3128;
                Thread.Sleep(5);
                FPGA.PLLD = 0xC0FA02;
                Thread.Sleep(100);
                int i = 0;
                const int TimeLoopMax = 50000;
                FPGA.TIMER = 500000;
                bool locked = false;
                while (!locked && (FPGA.TIMER > -1) && (i < TimeLoopMax))
                {
                    locked = FPGA.LOCK_1_0 == 1;
                    i++;
                }
                if (locked)
                    ADCType |= 1;
            }
            catch
            {
            }

            return ADCType;
        }


        #endregion
        #region Memory Control

        /// <summary>
        /// Delegates to the virtual Normal8xGMemorySetup so derived boards can replace the module
        /// handling.
        /// </summary>
        public void SetupMemory()
        {
            Normal8xGMemorySetup();
        }
        /// <summary>
        /// The base version always returns true; derived classes can override it.
        /// </summary>
        protected virtual bool CheckCustomerNumber()
        {
            return true;
        }

        #endregion
        #region Utilities

        public void WaitForDACSettle()
        {
            dacs.WaitForDACSettle();
        }

        /// <summary>
        /// Support method to "Clock Wait Cycle" a given hardware timer for a given delay in cycles.
        /// </summary>
        /// <param name="delay">int cycle count to wait</param>
        public void HWWait(int delay)
        {
            // Loads the FPGA TIMER with the cycle count and busy-waits until it reads below zero,
            // so the call blocks the thread for the whole delay and has no timeout of its own.
            FPGA.TIMER = delay;
            do { } while (FPGA.TIMER > -1);
        }

        #endregion
        #region Internal Support Methods

        protected virtual void Normal8xGMemorySetup()
        {
            try
            {
                // The two module EEPROMs sit at I2C addresses 0xA0 and 0xA2 on i2c_3; a failure to
                // read either is reported as exHardware naming that module.
                spd_Memory0 = new nsNorriRix.nsHardware.SupportHW.EEPROM_24xx02(FPGA.i2c_3, 0xA0);
            }
            catch
            {
                throw new exHardware("<HW_8xGT> Could not find Memory Module Number 0");
            }
            try
            {
                spd_Memory1 = new nsNorriRix.nsHardware.SupportHW.EEPROM_24xx02(FPGA.i2c_3, 0xA2);
            }
            catch
            {
                throw new exHardware("<HW_8xGT> Could not find Memory Module Number 1");
            }
            // For module 0, byte 0xFF values 0 and 0xFF are rejected as invalid and values above 2
            // as needing a newer driver, so only 1 or 2 pass.
            if ((spd_Memory0.Data[0xFF] == 0xFF) || (spd_Memory0.Data[0xFF] == 0))
                throw new exHardware("<HW_8xGT> Invalid Memory Module 0.");
            if (spd_Memory0.Data[0xFF] > 2)
                throw new exHardware("<HW_8xGT> Memory Module 0 requires an updated software driver version.\n Version Type is " + spd_Memory0.Data[0xff].ToString());
            if ((spd_Memory1.Data[0xFF] == 0xFF) || (spd_Memory0.Data[0xFF] == 0))
                throw new exHardware("<HW_8xGT> Invalid Memory Module 1.");
            if (spd_Memory1.Data[0xFF] > 2)
                throw new exHardware("<HW_8xGT> Memory Module 1 requires an updated software driver version.\n Version Type is " + spd_Memory1.Data[0xff].ToString());
            // Byte 0xFE must match between the modules; the shared value becomes MemoryStamp and
            // is written to the FPGA MEMORY register while memory is disabled.
            byte mmt = spd_Memory0.Data[0xFE];
            byte mmt2 = spd_Memory1.Data[0xFE];
            if (mmt != mmt2)
                throw new exMemorySPD("<HW_8xGT> Memory Modules Must be the Same Type.");
            MemoryVersion = spd_Memory0[0xFF];
            MemoryStamp = mmt;
            FPGA.MEMORYEN = 0;
            FPGA.MEMORY = mmt;
            int i = 0;
            const int TimeLoopMax = 50000;
            // The memory reset and the memory PLL reset are pulsed, then a wait bounded by the
            // timer or 50000 iterations passes before memory is enabled; this wait raises no
            // timeout error.
            FPGA.PCR_MRESET = 1;
            FPGA.PCR_MRESET = 0;
            FPGA.MEMPLLRST = 1;
            FPGA.MEMPLLRST = 0;
            i = 0;


            FPGA.TIMER = 50000;
            while ((FPGA.TIMER > -1) && (i < TimeLoopMax))
                i++;
            FPGA.MEMORYEN = 1;
            i = 0;
            // MEMORYREADY is polled up to 50000 times, and reaching the limit throws.
            while ((FPGA.MEMORYREADY == 0) && (i < TimeLoopMax))
                i++;
            if (i >= TimeLoopMax)
                throw new exHardware("<HW_8xGT> Memory Module Reset Turn on Timed Out.");
            long tmp;
            // Byte 0x1F of module 0 must have exactly one bit set, each bit choosing a base size,
            // and any other value throws exMemorySPD. If bit 0 of byte 0x05 is set the size
            // doubles, and AmountOfMemory is twice the result; e.g. 0x04 with that bit set gives
            // 0x01000000 × 2 × 2 = 0x04000000.
            switch (spd_Memory0.Data[0x1F])
            {
                case 0x01:
                    tmp = 0x40000000;
                    break;
                case 0x02:
                    tmp = 0x80000000;
                    break;
                case 0x04:
                    tmp = 0x01000000;
                    break;
                case 0x08:
                    tmp = 0x02000000;
                    break;
                case 0x10:
                    tmp = 0x04000000;
                    break;
                case 0x20:
                    tmp = 0x08000000;
                    break;
                case 0x40:
                    tmp = 0x10000000;
                    break;
                case 0x80:
                    tmp = 0x20000000;
                    break;
                default:
                    throw new exMemorySPD("<HW_8xGT> Invalid Module Size Detected");
            }
            if ((spd_Memory0.Data[0x05] & 0x01) == 0x01)
            {
                tmp *= 2;
            }
            AmountOfMemory = (2 * tmp);
        }


        public void CalibrateAD(bool ClearADVals)
        {
            // Interleave is forced to 0 for the calibration and restored at the end; an exception
            // partway through leaves it at 0 and memory disabled.
            byte oldInterleave = ADChip.Interleave;
            ADChip.Interleave = 0;
            if (ClearADVals)
            {
                // With ClearADVals, the fine offset and gain DACs of both channels are set to half
                // the span (max minus min) of the A channel's range, e.g. 0 to 4095 gives 2047;
                // the B DACs reuse the A range.
                int MaxFineOffsetDAC = dacs.MaxValue("A_FINEOFFSET") - dacs.MinValue("A_FINEOFFSET");
                int MaxFineGainDAC = dacs.MaxValue("A_FINEGAIN") - dacs.MinValue("A_FINEGAIN");
                dacs["A_FINEOFFSET"] = (ushort)(MaxFineOffsetDAC / 2);
                dacs["B_FINEOFFSET"] = (ushort)(MaxFineOffsetDAC / 2);
                dacs["A_FINEGAIN"] = (ushort)(MaxFineGainDAC / 2);
                dacs["B_FINEGAIN"] = (ushort)(MaxFineGainDAC / 2);
            }
            FPGA.MEMORYEN = 0;
            // For the ADC08D1500 the FPGA runs the calibration: CALCOMMAND is set to 1 and polled
            // until it clears, bounded by the timer and 100000 reads, and a value still reading 1
            // afterwards throws.
            if (ADChip_00 != null)
            {
                FPGA.CALCOMMAND = 1;
                FPGA.TIMER = 500000;
                for (int i = 0; (FPGA.TIMER > -1) && (i < 100000) && (FPGA.CALCOMMAND == 1); i++) ;
                if (FPGA.CALCOMMAND == 1)
                    throw new exHardware("<CalibrateAD>ADC08D15x0 did not Return from Calibration before Timeout");
            }
            if (ADChip_20 != null)
            {
                // For the ADC08D1520 the CAL bit is set on the chip, then a fixed wait bounded by
                // the timer or 100000 iterations runs before CALCOMMAND is checked and TPO
                // cleared.
                ADChip_20.CAL = 1;
                FPGA.TIMER = 500000;
                for (int i = 0; (FPGA.TIMER > -1) && (i < 100000); i++) ;
                if (FPGA.CALCOMMAND == 1)
                    throw new exHardware("<CalibrateAD>ADC08D15x0 did not Return from Calibration before Timeout");
                ADChip_20.TPO = 0;
            }
            // Both PLL resets are pulsed and memory re-enabled after calibration, in the same
            // order the clock methods use.
            FPGA.RXPLLRST = 1;
            FPGA.RXPLLRST = 0;
            FPGA.MEMPLLRST = 1;
            FPGA.MEMPLLRST = 0;
            FPGA.MEMORYEN = 1;
            ADChip.Interleave = oldInterleave;

        }
        #endregion
        #region Gp2

        public void DiagGP2()
        {
            // Recreates the time-to-digital converter object and reports through LED1, green on
            // success and yellow on failure; the exception is swallowed and any previous gp2 is
            // kept.
            try
            {
                gp2 = new nsNorriRix.nsHardware.SupportHW.TDC_GP2(FPGA._TDCSIZE,
                    FPGA._TDCWRITEDATA,
                    FPGA._TDCREADDATA,
                    FPGA._TDCCMD,
                    FPGA._TDCCONTROL,
                    FPGA._TIMER);
                FPGA.LED1 = LedColors.Green;
            }
            catch
            {
                FPGA.LED1 = LedColors.Yellow;
            }
        }
        #endregion
    }
}
