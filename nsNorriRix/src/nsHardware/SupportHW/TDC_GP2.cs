using System;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Drives a GP2 time-to-digital converter through FPGA registers. Register access throws while
    /// automatic mode is on, unless the caller passes ignoreAutomatic.
    /// </summary>
    public class TDC_GP2
    {
        #region Constant definitions

        private const byte cmdWrite = 128;
        private const byte cmdRead = 176;
        private const byte cmdInit = 112;
        private const byte cmdReset = 80;
        private const byte cmdStartCycle = 1;
        private const byte cmdStartTemp = 2;
        private const byte cmdStartResonator = 3;
        private const byte cmdStartCalib = 4;

        #endregion End of Constant definitions

        #region Member Declarations

        private TRegister regSize;
        private TRegister regWrite;
        private TRegister regRead;
        private TRegister regCommand;
        private TRegister regControl;
        private TRegister timer;
        private bool inAutomaticMode;

        #endregion End of Member Declarations

        // Class Constructor
        public TDC_GP2(TRegister Size, TRegister Write, TRegister Read, TRegister Command, TRegister Control, TRegister Timereg)
        {
            // Note Automatic Mode off
            inAutomaticMode = false;

            /* Set private registers to individual FPGA register passed through class constructor.
               Should match FPGA file names. */
            regSize = Size;
            regWrite = Write;
            regRead = Read;
            regCommand = Command;
            regControl = Control;
            timer = Timereg;

            // Check TDC for not busy
            WaitBusy(false);

            // Write Control Reg. Initiate remote register transfer mode
            regControl.Set(0x08);

            // Check TDC for not busy
            WaitBusy(false);

            // Do hardware and software reset
            HardwareReset();
            Reset();

            // Configure the TDC GP2
            this.WriteRegister(1, 0x554100);

            // Verify that the communication is OK
            Byte read = (byte)ReadRegister(5);

            // Register 1 was just written with 0x554100. Reading register 5 must echo its top byte
            // 0x55, or the chip is taken as absent.
            if (read != 0x55)
            {
                throw new ApplicationException("TDC_GP2 did not Respond.");
            }
        }

        // Check whether TDC is busy.
        public void WaitBusy(bool ignoreAutomatic)
        {
            if (inAutomaticMode && !ignoreAutomatic)
                throw new ApplicationException("Can't touch the TDC Registers while in Automatic Mode");

            int loopCount = 0;
            int timeout = 50000;                                                    // Standard Timeout

            // Set the timer for 0.5s
            timer.Set(0x7A120);

            bool ready = false;
            while (!ready)
            {
                // timeout if waiting to long
                if ((int)timer.Get() <= -1) break;
                if (loopCount >= timeout) break;

                if ((Status & 0x80) == 0)
                {
                    ready = true;
                    break;
                }

                // increment timeout
                loopCount++;
            }

            // Timed out - Throw Exception
            if ((Status & 0x80) == 0x80)
            {
                throw new ApplicationException("Timeout waiting for TDC");
            }
        }

        /// <summary>
        /// Returns false when status bit 5 stays high past the 0.5 s timer. There is no poll-count
        /// limit here.
        /// </summary>
        public bool WaitForInterrupt()
        {
            int loopCount = 0;

            // Set the timer for 0.5s
            timer.Set(0x7A120);

            // The interrupt line is low if the TDC has generated an interrupt
            // The rising edge of the interrupt gives the pulse to the Counter
            bool received = false;
            while (!received)
            {
                // Timeout if waiting too long
                if ((int)timer.Get() <= -1) break;

                if ((Status & 0x20) == 0)
                {
                    received = true;
                    break;
                }

                // Increment timeout
                loopCount++;
            }
            return received;
        }

        #region GetBinSize
        // Set Registers to default values
        public decimal GetBinSize()
        {
            // Wait until TDC is currently not busy.
            WaitBusy(false);

            // Set registers to default settings.
            WriteRegister(0, 0x210640);			// ALU mode
            WriteRegister(1, 0x554100);			// Configure resolution
            WriteRegister(2, 0xe00000);			// Set to N:1 Stop, Reset of Cx not used
            WriteRegister(3, 0x380000);			// Set timeout
            WriteRegister(4, 0x200000);			// Start resonator at 1Mhz
            WriteRegister(5, 0x000000);			// Init Pins
            StartCalibrate();					// Perform the clk cal

            // Check for end time and interrupt the microcontoller
            // GP2 Interrupt
            this.WaitForInterrupt();

            // Calculation Clock Period and Cal2
            decimal ret = 0;

			// Set back to remote mode
			WriteRegister(1, 0x670000);

			// Read the clockperiod
			uint clockPeriod = (ReadRegister(0) >> 16);

			// Calculate binsize
			if (clockPeriod > 0)
				ret = (decimal)(250000.0/clockPeriod);
			else
				return 0;
						
			return ret;
        }
        #endregion

        #region Properties
        // pointer to the amount of bits in a single data write access.
        public byte TDCSIZE
        {
            get
            {
                // The register holds size minus one, so the property adds 1 back on read.
                return (byte)(regSize.Get() + 1);
            }
            set
            {
                WaitBusy(false);
                regSize.Set((byte)(value - 1));
            }
        }

        // pointer to location of converter data to write to chip via spi
        public uint TDCWRITEDATA
        {
            set
            {
                WaitBusy(false);
                regWrite.Set(value);
            }
        }

        // pointer to converter data to read from chip via serial peripheral interface
        public uint TDCREADDATA
        {
            get
            {
                WaitBusy(false);
                return regRead.Get();
            }
        }

        // pointer to access GP2 chip.
        public byte TDCCMD
        {
            get
            {
                return (byte)regCommand.Get();
            }
            set
            {
                WaitBusy(false);
                regCommand.Set(value);
            }
        }

        /* pointer to select various modes of the TDC timer.
           0 bit - SEL0 - input channel select
           1 bit - SEL1 - target channel for another SPI access (register select)
           4 bit - RES0 - timer reset
           5 bit - RES1 - timer reset
           6 bit - AMODE - automatic mode
           7 bit - STATUS - busy*/
        public byte TDCCONTROL
        {
            get
            {
                return (byte)regControl.Get();
            }
            set
            {
                WaitBusy(false);
                regControl.Set(value);
            }
        }

        // Read the Tdc status
        public byte Status
        {
            get
            {
                return TDCCONTROL;
            }
        }

        #endregion End of Properties

        #region GP2 Accessor Functions
        /* Write a value into a register. Minimum possible transfer is 1 byte.
           Register bytes are written from left to right*/
        public void WriteRegister(byte Register, uint value)
        {
            // GP2 has up to 32 bit registers
            TDCSIZE = 32;

            // Set the Value to Write
            TDCWRITEDATA = value;

            // Send the Command
            TDCCMD = (byte)(cmdWrite | Register);
        }

        /* Read a value from a register.
           Requires some special management because not all registers have
           the same bitcount, and some are read-only*/
        public uint ReadRegister(byte Register)
        {
            // Reads use a size per register: 40 bits for 0-3, 24 for 4 and 10, 16 for 5. Any other
            // register keeps mask 0 and always returns 0.
            uint mask = 0;

            // Set size and mask according to register
            switch (Register)
            {
                case 0:// Four Holdoff Register
                case 1:// Configuration 1 Register
                case 2:// Configuration 2 Register
                case 3:// Config3 Timeout Register
                    TDCSIZE = 40;
                    mask = 0xFFFFFFFF;
                    break;
                case 4:// Start Register
                case 10:
                    TDCSIZE = 24;
                    mask = 0xFFFF;
                    break;
                case 5:// Init Register
                    TDCSIZE = 16;
                    mask = 0xFF;
                    break;
            }

            // Register 10 is read as register 0 with 24 bits, which is what the dummy read in
            // SetAutomaticMode relies on.
            if (Register >= 10) Register -= 10;

            // Request the read
            TDCWRITEDATA = 0;
            TDCCMD = (byte)(cmdRead | Register);

            // Return the read. Mask off the unwanted bytes.
            return TDCREADDATA & mask;
        }

        // Hardware reset of the TDC.
        public void HardwareReset()
        {
            // Check TDC is not busy
            WaitBusy(false);

            // Hardware Reset
            TDCCONTROL = 0x10;

            // Check TDC is not busy
            WaitBusy(false);

            // Reset and clear reset
            TDCCONTROL = 0x00;
        }

        // Begin Automatic Mode Start/Stop TDC
        public void SetAutomaticMode(bool flag)
        {
            // Wait until TDC is currently not busy.
            WaitBusy(true);

            if (flag)
            {
                // Dummy Register Access. Clears the stop interrupt if one is standing
                ReadRegister(10);

                // Wait until TDC is currently not busy.
                WaitBusy(true);

                // Start Automatic mode
                TDCCONTROL |= 0x40;
                // The flag is set only after the mode bit, and cleared before the bit is removed,
                // so the TDCCONTROL write is not blocked by the automatic-mode guard.
                inAutomaticMode = true;
            }
            else
            {
                // Stop Automatic mode
                inAutomaticMode = false;
                TDCCONTROL &= 0xbf;
            }
        }

        // Reset and Clear TDC GP2 Registers.
        public void ResetandClearRegisters()
        {
            // Wait until TDC is currently not busy.
            WaitBusy(false);

            // Hardware Reset
            HardwareReset();

            // Software Reset
            Reset();

            // Set Registers to Startup Values

            // ALU mode
            this.WriteRegister(0, 0x210640);

            // Set the resolution
            this.WriteRegister(1, 0x554100);

            // Set Stop counter, stop timeout and low level live time detection
            // Set Cx1 and Cx2 switches for hot and cold target temperatures
            this.WriteRegister(2, 0xe80000);

            // Set the Software Timeout
            this.WriteRegister(3, 0x380000);

            // Start monitoring at 1Mhz
            this.WriteRegister(4, 0x200000);

            // No Settings for the init pins
            this.WriteRegister(5, 0x000000);

            // Start Temperature Meas and clear interrupt
            StartTemp();

            // Wait for temerpature measurement to finish
            this.WaitForInterrupt();

            // Software Reset
            Reset();
        }
        #endregion

        #region Command Write Functions
        private void WriteCommand(byte cmd)
        {
            // Set Size
            TDCSIZE = 8;

            // Send the Command
            TDCCMD = cmd;
        }

        // Reset the TDC
        public void Reset()
        {
            WriteCommand(cmdReset);
        }

        // Init the TDC
        public void Init()
        {
            WriteCommand(cmdInit);
        }

        // Start a Cycle
        public void StartCycle()
        {
            WriteCommand(cmdStartCycle);
        }

        // Start a Cal2 measurement
        public void StartCalibrate()
        {
            WriteCommand(cmdStartCalib);
        }

        // Start Resonator
        public void StartResonator()
        {
            WriteCommand(cmdStartResonator);
        }

        // Start Temperature Measurement
        public void StartTemp()
        {
            WriteCommand(cmdStartTemp);
        }
        #endregion
    }
}
