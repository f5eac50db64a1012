/*
 * Gathers the board's devices around one FPGA object. The constructor builds the FPGA first, then
 * the user EEPROM and feature map on its I2C bus. It checks the customer number, records the PCB
 * revision, builds the DAC set, programs the PLL and finally sets ENCPOWER. DACS_4108 maps 25
 * logical DAC channels onto five chips and also takes channel names, routing the BNC reference by
 * revision. Subclasses can swap the FPGA type and the customer-number check.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// Summary description for HW_4108.
	/// </summary>
	[Serializable]
	public class HW_4108
	{
		//Declare the I2C Bus Connected Devices
		public EEPROM_24xx64 userEEPROM;
		/// <summary>
		/// Built only once the board revision is known, since the BNC reference channel depends on
		/// it.
		/// </summary>
		public DACS_4108 dacs;
		public FPGA_4108 FPGA;

		public ALFeatureMap featureMap;

		public HW_4108(long BoardNumber) : this(BoardNumber, true)
		{
		}

		/// <summary>
		/// Order matters: the EEPROM needs FPGA.i2c and the DACs need the revision read from the
		/// FPGA. Any exception is rethrown to the caller.
		/// </summary>
		public HW_4108(long BoardNumber, bool LoadRBF)
		{
			try
			{
				//create one FPGA instance.
				CreateFPGA(BoardNumber, LoadRBF);

				//create the rest of the devices
				userEEPROM = new EEPROM_24xx64(FPGA.i2c);
				featureMap = new ALFeatureMap(userEEPROM.Data);

				if (!CheckCustomerNumber())
					throw new exHardware("The Customer Number is invalid for this Board.");

				// Revisions above 250 are treated as 1, so a reading of 255 is stored in PCBREV
				// and passed to the DACs as 1.
				int rev = FPGA.BoardRevision;
				if (rev > 250)
					rev = 1;
				FPGA.PCBREV = (byte) rev;

				dacs = new DACS_4108(FPGA.i2c, FPGA.RegDac1, FPGA.RegDac2, FPGA.RegDac3, rev);
	
				// Throws if the PLL does not answer or lock, which aborts construction.
				ProgramPLL();

				FPGA.ENCPOWER = 1;
			
			}
			catch (System.Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Virtual so a subclass can create another FPGA type; it runs inside the base constructor.
		/// </summary>
		protected virtual void CreateFPGA(long BoardNumber, bool LoadRBF)
		{
			FPGA = new FPGA_4108(BoardNumber, LoadRBF);
		}

		/// <summary>
		/// Always passes here; an override returning false makes the constructor throw exHardware.
		/// </summary>
		protected virtual bool CheckCustomerNumber()
		{
			return true;
		}

		#region ReadTestAD
		/// <summary>
		/// Selects test A/D channel 0..15 and waits, selects it again and waits again, then scales
		/// ADCDATA. Each wait gives up with exHardware after a million polls of ADCBUSY.
		/// </summary>
		public double ReadTestAD(int channel)
		{
			double readingscale;
			// One factor per channel; channels 14 and 15 scale to 0, so they always return 2.048.
			double[] scaletable= new double[]
				{11.2, 11.2, 1.665, 1, 1, 1, 1.665, 4.65, 1, 1.665, 1.665, 2.458, 1.35, 
				1.665, 0, 0};

			// Revision 0 uses another factor for channel 13; the table is rebuilt on each call, so
			// this never carries over.
			if (FPGA.BoardRevision == 0)
				scaletable[13] = 1.142;
			
			if (channel > 15)
				throw new exHardware("Invalid Test A/D Channel Number");

			FPGA.ADCSEL = (byte) channel;
			int timeout = 0;
			while ((FPGA.ADCBUSY) == 1)
			{
				timeout++;
				if (timeout > 1000000)
					throw new exHardware("Timeout Waiting for Test A/D");

			}
			FPGA.ADCSEL = (byte) channel;

			timeout = 0;
			while ((FPGA.ADCBUSY) == 1)
			{
				timeout++;
				if (timeout > 1000000)
					throw new exHardware("Timeout Waiting for Test A/D");
			}
			// Example: channel 3 with ADCDATA 1000 gives 1000*(1/1000)+2.048 = 3.048.
			readingscale = (FPGA.ADCDATA)*(scaletable[channel]/1000.0)+2.048;
			return readingscale;
		}
		#endregion

		#region PLLProgram

		//Set the PLL Registers
		protected void pll_set(long data)
		{
			// Sends the low 24 bits of data MSB first. For each bit it sets PLLSD and pulses
			// PLLSC, then pulses PLLCILE once all 24 bits are clocked in. Higher bits are ignored.
			FPGA.PLLCILE = 0;
			FPGA.PLLSC = 0;

			//Send Data
			for (int i = 23; i >= 0; i--)
			{
				FPGA.PLLSD = (byte) ((data >> i) & 0x1);
				FPGA.PLLSC = 1;	
				FPGA.PLLSC = 0;
			}
		
			FPGA.PLLCILE=1;
			FPGA.PLLCILE=0;
		}

		//Setup the PLL and wait for Lock
		protected void ProgramPLL()
		{
			//Initial Fast Frequency and Test
			pll_set(0x32);
			// The first two words double as a link check: after 0x32 the status must read 1, and
			// after 0x72 it must read 0.
			if (FPGA.PLLSTATUS != 0x1)
				throw new exHardware("Communications with the PLL could not be established");

			//Main Timing
			pll_set(0x72);
			if (FPGA.PLLSTATUS !=0x0)
				throw new exHardware("Communications with the PLL could not be established");

			pll_set(0x1A);
			pll_set(0x93);
			pll_set(0x100028);
			// Assembly revisions 9 and 10 get 0x1901, and all others get 0x6401.
			if (FPGA.AssemblyRevision == 9 || FPGA.AssemblyRevision == 10)
				pll_set(0x1901);	//Use the internal 20 MHz oscillator
			else
				pll_set(0x6401);	//Use the external 20 MHz oscillator

			int loopCount=0;
			int timeout = 50000;
			bool LockComplete = false;
			//Timer
			FPGA.TIMER = 500000;
			// Ends when PLLSTATUS reads 1, when the timer loaded with 500000 falls below 0, or
			// after 50000 polls. LockComplete is assigned inside the condition, so a lock seen on
			// the last check still passes the test below.
			while ((!LockComplete)&&
				(FPGA.TIMER >-1) &&			//Timer
				(loopCount < timeout)&&		//While Loop
				(!(LockComplete = (FPGA.PLLSTATUS==0x1))))
				loopCount++;

			if (!LockComplete)
				throw new exPLLLock();
		}
		#endregion

		/// <summary>
		/// Delegates to DACS_4108, which sleeps for the longest pending settle time.
		/// </summary>
		public void WaitForDACSettle()
		{
			dacs.WaitForDACSettle();
		}

		/// <summary>
		/// Spins without sleeping until the FPGA timer, loaded with delay, reads below zero.
		/// </summary>
		public void HWWait(int delay)
		{
			FPGA.TIMER = delay;
			do
			{
			} while (FPGA.TIMER > -1);
		}

		/// <summary>
		/// Models a chain where each stage moves an accumulator toward its setting by 1/10.5 of the
		/// gap, so each setting overshoots the wanted step by 10.5 times. Example: InitialGain 100
		/// and Gains {110} give ret[0] = 10*10.5+100+0.5 = 205.5, cast to 205. The accumulator then
		/// becomes 100+105/10.5 = 110, and ret[1] = 110.
		/// </summary>
		public short [] CorrectedGains(short InitialGain, short [] Gains)
		{
			double accumulator;
			double Attenuator = 10.5;
			short MaxGain = 255;
			short MinGain = 0;
			
			//Given the initial gain calulate all the teh other
			//gains the DAC cards must be set to to acheive the expected
			//behavior
			accumulator = InitialGain;
			// One longer than Gains; the last entry repeats the final target. An empty Gains
			// yields the single value 0.
			short []ret = new short[Gains.Length+1];
			for (int i = 0; i < Gains.Length; i++)
			{
				// The +0.5 before the cast rounds non-negative values. Results are clamped to
				// 0..255, and the accumulator follows the clamped value.
				ret[i] = (short)(((Gains[i] - accumulator)*Attenuator) + accumulator + 0.5);
				if (ret[i] > MaxGain)
					ret[i] = MaxGain;
				if (ret[i] < MinGain)
					ret[i] = MinGain;
				accumulator += (ret[i] - accumulator)/Attenuator;
			}
			if (Gains.Length > 0)
				ret[Gains.Length] = Gains[Gains.Length - 1];
			return ret;
		}

		#region Sub Classes
		#region DACS_4108
		/// <summary>
		/// Maps logical channels to chips: 0..7 and 8..15 go to the two Max5306 parts, 16..19 and
		/// 20..23 to the Max5841 parts at I2C addresses 0xB8 and 0xBA, and 24 to the Max504.
		/// </summary>
		[Serializable]
		public class DACS_4108
		{
			IDAC[] adacs;
			int BoardRevision;
			
            public DACS_4108(II2C i2c, IRegDAC RegDac1, IRegDAC RegDac2, IRegDAC RegDac3, int board_rev)
			{
				adacs = new IDAC[5];
                adacs[0] = new Max5306(ref RegDac1);
                adacs[1] = new Max5306(ref RegDac2);
                adacs[2] = new Max5841(ref i2c, 0xB8);
                adacs[3] = new Max5841(ref i2c, 0xBA);
                adacs[4] = new Max504(ref RegDac3);
                // Used only to route BNCTriggerRef, which goes to channel 15 on revision 0 and to
                // channel 24 otherwise.
                BoardRevision = board_rev;

                // Every chip is powered up as soon as all five exist.
                foreach(IDAC d in adacs)
                    d.PowerUp();
			}

			/// <summary>
			/// Takes the largest SettleTime and resets each to 0, so a second call does not wait
			/// again. It then sleeps iMax*10 ticks, i.e. iMax microseconds; if all are 0 it does
			/// not sleep.
			/// </summary>
			public void WaitForDACSettle()
			{
				int	iMax = 0;
				
				foreach(IDAC d in adacs)
				{
					if (d.SettleTime > iMax)
						iMax = d.SettleTime;
					d.SettleTime = 0;
				}

				if (iMax > 0)
				{
					TimeSpan duration = new TimeSpan(iMax*10);
					System.Threading.Thread.Sleep(duration);
				}
			}

			/// <summary>
			/// Channels above 24 throw exInvalidChannel; the same split as SetDAC picks the chip.
			/// </summary>
			public int MaxValue(byte chan)
			{
				if (chan > 24)
					throw new exInvalidChannel(chan);

				byte chip;
				if ( chan < 8 )
					chip = 0;
				else if (chan < 16)
					chip = 1;
				else if (chan < 20)
					chip = 2;
				else if (chan < 24)
					chip = 3;
                else
                    chip = 4;

				return adacs[chip].MaxValue;
			}

			public int MinValue(byte chan)
			{
                if (chan > 24)
                    throw new exInvalidChannel(chan);

                byte chip;
                if (chan < 8)
                    chip = 0;
                else if (chan < 16)
                    chip = 1;
                else if (chan < 20)
                    chip = 2;
                else if (chan < 24)
                    chip = 3;
                else
                    chip = 4;

                return adacs[chip].MinValue;
			}

			/// <summary>
			/// Example mappings: channel 18 goes to chip 2, local 18%4 = 2; channel 21 to chip 3,
			/// local 1; channel 24 to chip 4, local 0.
			/// </summary>
			public void SetDAC(byte chan, ushort value)
			{
				if (chan > 24)
                    throw new exInvalidChannel(chan);

                byte chip;
                byte chipchan;
                if (chan < 8)
                {
                    chip = 0;
                    chipchan = (byte)(chan % 8);
                }
                else if (chan < 16)
                {
                    chip = 1;
                    chipchan = (byte)(chan % 8);
                }
                else if (chan < 20)
                {
                    chip = 2;
                    chipchan = (byte)(chan % 4);
                }
                else if (chan < 24)
                {
                    chip = 3;
                    chipchan = (byte)(chan % 4);
                }
                else
                {
                    chip = 4;
                    chipchan = (byte)(0);
                }

                adacs[chip][chipchan] = value;
			}

			/// <summary>
			/// Uses the same mapping as SetDAC, read through the chip's indexer.
			/// </summary>
			public ushort ReadDAC(byte chan)
			{
				if (chan > 24)
					throw new exInvalidChannel(chan);

                byte chip;
                byte chipchan;
                if (chan < 8)
                {
                    chip = 0;
                    chipchan = (byte)(chan % 8);
                }
                else if (chan < 16)
                {
                    chip = 1;
                    chipchan = (byte)(chan % 8);
                }
                else if (chan < 20)
                {
                    chip = 2;
                    chipchan = (byte)(chan % 4);
                }
                else if (chan < 24)
                {
                    chip = 3;
                    chipchan = (byte)(chan % 4);
                }
                else
                {
                    chip = 4;
                    chipchan = (byte)(0);
                }

                return adacs[chip][chipchan]; 
			}

			#region DAC Indexes
			//Access a DAC by index
			public ushort this[byte index]
			{
				// Passes through ReadDAC, so the 0..24 check applies.
				get
				{
					return ReadDAC(index);
				}
				set
				{
					SetDAC(index, value);
				}
			}

            // Access a DAC by string name.
            public ushort this[string sindex]
            {
                get
                {
                    // An unknown name matches no case and reads as 0.
                    ushort ret = 0;
                    switch (sindex)
                    {
                        case "A_InputOffset":
                            ret = ReadDAC(0);
                            break;
                        case "A_VideoBalance":
                            ret = ReadDAC(1);
                            break;
                        case "A_ADOffset":
                            ret = ReadDAC(2);
                            break;
                        case "A_ThresholdTrigRef":
                            ret = ReadDAC(3);
                            break;
                        case "B_InputOffset":
                            ret = ReadDAC(4);
                            break;
                        case "B_VideoBalance":
                            ret = ReadDAC(5);
                            break;
                        case "B_ADOffset":
                            ret = ReadDAC(6);
                            break;
                        case "B_ThresholdTrigRef":
                            ret = ReadDAC(7);
                            break;
                        case "C_InputOffset":
                            ret = ReadDAC(8);
                            break;
                        case "C_VideoBalance":
                            ret = ReadDAC(9);
                            break;
                        case "C_ADOffset":
                            ret = ReadDAC(10);
                            break;
                        case "C_ThresholdTrigRef":
                            ret = ReadDAC(11);
                            break;
                        case "D_InputOffset":
                            ret = ReadDAC(12);
                            break;
                        case "D_VideoBalance":
                            ret = ReadDAC(13);
                            break;
                        case "D_ADOffset":
                            ret = ReadDAC(14);
                            break;
                        case "D_ThresholdTrigRef":
                            ret = ReadDAC(15);
                            break;
                        // On revision 0 this name shares channel 15 with D_ThresholdTrigRef.
                        case "BNCTriggerRef":	
                            ret = (BoardRevision == 0) ? ReadDAC(15) : ReadDAC(24);
                            break;
                        case "D_ClockSkew":
                            ret = ReadDAC(16);
                            break;
                        case "C_ClockSkew":
                            ret = ReadDAC(17);
                            break;
                        case "B_ClockSkew":
                            ret = ReadDAC(18);
                            break;
                        case "A_ClockSkew":
                            ret = ReadDAC(19);
                            break;
                        case "A_FineGain":
                            ret = ReadDAC(20);
                            break;
                        case "B_FineGain":
                            ret = ReadDAC(21);
                            break;
                        case "C_FineGain":
                            ret = ReadDAC(22);
                            break;
                        case "D_FineGain":
                            ret = ReadDAC(23);
                            break;
                    }
                    return ret;
                }
                set
                {
                    // An unknown name matches no case, so the write is dropped.
                    switch (sindex)
                    {
                        case "A_InputOffset":
                            SetDAC(0, value);
                            break;
                        case "A_VideoBalance":
                            SetDAC(1, value);
                            break;
                        case "A_ADOffset":
                            SetDAC(2, value);
                            break;
                        case "A_ThresholdTrigRef":
                            SetDAC(3, value);
                            break;
                        case "B_InputOffset":
                            SetDAC(4, value);
                            break;
                        case "B_VideoBalance":
                            SetDAC(5, value);
                            break;
                        case "B_ADOffset":
                            SetDAC(6, value);
                            break;
                        case "B_ThresholdTrigRef":
                            SetDAC(7, value);
                            break;
                        case "C_InputOffset":
                            SetDAC(8, value);
                            break;
                        case "C_VideoBalance":
                            SetDAC(9, value);
                            break;
                        case "C_ADOffset":
                            SetDAC(10, value);
                            break;
                        case "C_ThresholdTrigRef":
                            SetDAC(11, value);
                            break;
                        case "D_InputOffset":
                            SetDAC(12, value);
                            break;
                        case "D_VideoBalance":
                            SetDAC(13, value);
                            break;
                        case "D_ADOffset":
                            SetDAC(14, value);
                            break;
                        case "D_ThresholdTrigRef":
                            SetDAC(15, value);
                            break;
						// On revision 0 this write also changes D_ThresholdTrigRef, since both use
						// channel 15.
						case "BNCTriggerRef":	
                            if (BoardRevision == 0)
                                SetDAC(15,value);
                            else
                                SetDAC(24,value);
							break;
                        case "D_ClockSkew":
                            SetDAC(16, value);
                            break;
                        case "C_ClockSkew":
                            SetDAC(17, value);
                            break;
                        case "B_ClockSkew":
                            SetDAC(18, value);
                            break;
                        case "A_ClockSkew":
                            SetDAC(19, value);
                            break;
                        case "A_FineGain":
                            SetDAC(20, value);
                            break;
                        case "B_FineGain":
                            SetDAC(21, value);
                            break;
                        case "C_FineGain":
                            SetDAC(22, value);
                            break;
                        case "D_FineGain":
                            SetDAC(23, value);
                            break;
                    }
                }
            }
		
			#endregion
		}
		#endregion
		#endregion

	}
}
