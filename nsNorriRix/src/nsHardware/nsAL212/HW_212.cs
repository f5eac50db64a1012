/*
 * Wraps one acquisition board. The constructor first builds the FPGA interface through the virtual
 * CreateFPGA, so subclasses install their own FPGA object before anything reads it. It then loads
 * the EEPROM feature map, picks the clock rate on revision 2 boards and runs the customer check.
 * After that it sets up the DAC, records the PCB revision, programs the PLL and sets TGC gain and
 * encoder power. Later calls use the same FPGA field, and ProgramPLL and BaseRate depend on the
 * rate picked here.
 */
using System;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL212
{
	/// <summary>
	/// Summary description for FPGA_212.
	/// </summary>
	public class HW_212
	{
		public EEPROM_24xx64 userEEPROM;
		public DACS_212 dacs;
		public FPGA_212	FPGA;
        private eBaseRate_AL212		_baseRate;
        public ALFeatureMap Features;

		public HW_212(long BoardNumber) : this(BoardNumber, false)
		{
		}

		public HW_212(long BoardNumber, bool LoadRBF) : this(BoardNumber, LoadRBF, eBaseRate_AL212.Default)
		{
		}

		public HW_212(long BoardNumber, bool LoadRBF, eBaseRate_AL212 BaseRate)
		{
			//Create the FPGA Interface
			try 
			{
				CreateFPGA(BoardNumber, LoadRBF);

				//Create the Eeprom support object
				userEEPROM = new EEPROM_24xx64(FPGA.i2c);
                Features = new ALFeatureMap(userEEPROM.Data);

                // Only revision 2 boards choose a rate. An explicit nonzero rate wins; otherwise a
                // valid map with DefaultPLL 1 forces 200 MHz. Any other case leaves _baseRate at
                // zero, which BaseRate reports as 250.
                if(IsRevB_Board)
                {
                    if((int)BaseRate != 0)
                    {
                        _baseRate = BaseRate;
                    }
                    else if(Features.ValidFearuteMap && Features.DefaultPLL == 1)
                    {
                        _baseRate = eBaseRate_AL212.Force_200MHz;
                    }
                }

				//Create the Support objects
				if(CheckCustomerNumber() == false)
				{
					throw new exHardware("The Customer Number is invalid for this Board.");
				}

				dacs = new DACS_212(FPGA.RegDac1);
				dacs.SetSettleTime(0, 600000);
				dacs.SetSettleTime(1, 600000);

				int	rv;

				// Revisions above 250 are stored as 0; ProgramPLL reads BoardRevision itself, not
				// this value.
				rv = FPGA.BoardRevision;
				if (rv > 250) 
				{
					rv = 0;
				}
				FPGA.PCBREV = (byte)rv;

				ProgramPLL();

				if (rv == 1) 
				{
					FPGA.TGC6dBGAIN = (byte)0;
				} 
				else 
				{
					FPGA.TGC6dBGAIN = (byte)1;
				}
				FPGA.ENCPOWER = 1;

                if(IsRevB_Board)
                {
                    FPGA.MAXEN_Trigout = 1;
                    FPGA.DISGLITCH = 1;
                }
			}
			catch (Exception e) 
			{
				throw e;
			}
		}

		protected virtual void CreateFPGA(long BoardNumber, bool LoadRBF)
		{
			FPGA = new FPGA_212(BoardNumber, LoadRBF);
		}

		//Function to overide
		protected virtual bool CheckCustomerNumber() {return true;}

		/// <summary>
		/// Channels above 15 are rejected. The select is written twice, each time followed by a
		/// busy wait of at most one million polls. Example: channel 3, with factor 1.000 and a raw
		/// value of 500, gives 0.5 + 2.048 = 2.548.
		/// </summary>
		public double ReadTestAD(int channel) 
		{
            double[]	Factors = new double[16] {11.200, 11.200, 1.665, 1.000, 1.000, 1.000, 1.665, 4.650, 1.665, 3.000, 1.665, 2.000, 1.665, 1.665, 1.100, 1.665};
            if (channel > 15) 
			{
				throw new exHardware("Invalid Test A/D Channel Number");
			}
			FPGA.ADCSEL = (byte)channel;
			int		loopCount;
			double	curTest;

			//wait until ready
			loopCount = 0;
			while (FPGA.ADCBUSY == 1) 
			{
				loopCount++;
				if (loopCount > 1000000)
				{
                    throw new exHardware("Timeout Waiting for Test A/D");
                }
			}

			FPGA.ADCSEL = (byte)channel;
			
			//wait until ready
			loopCount = 0;
			while(FPGA.ADCBUSY == 1) 
			{
				loopCount++;
				if (loopCount > 1000000)
				{
                    throw new exHardware("Timeout Waiting for Test A/D");
                }
			}

			curTest = (FPGA.ADCDATA * (Factors[channel]/1000.0) + 2.048);
			return curTest;
		}

		/// <summary>
		/// Shifts the low 24 bits out most significant bit first, one PLLSD bit per PLLSC pulse,
		/// then pulses PLLCILE to latch the word.
		/// </summary>
		protected void pll_set(long data) 
		{
			FPGA.PLLCILE = 0;
			FPGA.PLLSC = 0;
			for(int cnt=23;cnt >=0;cnt--) 
			{
				FPGA.PLLSD = (byte)((data >> cnt) & 1);
				FPGA.PLLSC = 1;
				FPGA.PLLSC = 0;
			}
			FPGA.PLLCILE = 1;
			FPGA.PLLCILE = 0;
		}
		/// <summary>
		/// Performs the same 24-bit shift on the MAXPLL lines and leaves MAXPLLCE high.
		/// </summary>
		protected void pll_set_max(long data) 
		{
			FPGA.MAXPLLCE = 1;
			FPGA.MAXPLLLE = 0;
			FPGA.MAXPLLCLK = 0;
			for(int cnt=23;cnt >=0;cnt--) 
			{
				FPGA.MAXPLLDAT = (byte)((data >> cnt) & 1);
				FPGA.MAXPLLCLK = 1;
				FPGA.MAXPLLCLK = 0;
			}
			FPGA.MAXPLLLE = 1;
			FPGA.MAXPLLLE = 0;

		}

		/// <summary>
		/// Revisions 0 and 1 first check that PLLSTATUS reads 1 and then 0 after two test words.
		/// Revision 2 picks its words by base rate and refuses a rate a valid feature map rules
		/// out. Other revisions skip the PLL. Both paths poll until status is 1, TIMER drops below
		/// zero, or 500000 polls pass, and then return without an error.
		/// </summary>
		protected void ProgramPLL() 
		{
			if (FPGA.BoardRevision == 0 || FPGA.BoardRevision == 1) 
			{
				pll_set(0x32);

				if (FPGA.PLLSTATUS != 1)
				{
					throw new exHardware("Communications with the PLL could not be established");
				}

				pll_set(0x72);

				if (FPGA.PLLSTATUS != 0)
				{
					throw new exHardware("Communications with the PLL could not be established");
				}
				pll_set(0x1A);
				if (FPGA.BoardRevision == 1) 
				{	
					pll_set(0x93);
				} 
				else 
				{
					pll_set(0x13);
				}

				pll_set(0x100028);
				pll_set(0x3201);

				int loopCount=0;
				int timeoutval=500000;
				FPGA.TIMER = 500*15000;

				bool bPLLStat=false;

                while(!bPLLStat && FPGA.TIMER > -1 && loopCount < timeoutval)
                {
                    bPLLStat = FPGA.PLLSTATUS == 1;
                    loopCount++;
                }

			} 
			else if (FPGA.BoardRevision == 2) 
			{
				pll_set_max(0x32);
				pll_set_max(0x72);
				pll_set_max(0x1A);

				if(_baseRate == eBaseRate_AL212.Force_200MHz)
                {
                    if(Features.ValidFearuteMap && !Features.PLL10)
                        throw new exHardware("This board does not support a 200 MHz PLL");
                    FPGA.MAXMode=0;
                    pll_set_max(0x93);
                    pll_set_max(0x1000C8);
                    pll_set_max(0x1901);
                }
                else
                {
                    if(Features.ValidFearuteMap && !Features.PLL15)
                        throw new exHardware("This board does not support a 250 MHz PLL");
                    FPGA.MAXMode=1;
                    pll_set_max(0x93);
                    pll_set_max(0x1000C8);
                    pll_set_max(0x1F09);
                }

				int loopCount=0;
				bool bPLLStat=FPGA.PLLSTATUS == 1;
				int timeoutval=500000;
				FPGA.TIMER = 500*15000;
				while(!bPLLStat && FPGA.TIMER > -1 && loopCount < timeoutval) 
				{
					bPLLStat = FPGA.PLLSTATUS == 1;
					loopCount++;
				}
			}
		}

		public void WaitForDACSettle() 
		{
			dacs.WaitForDACSettle();
		}

		/// <summary>
		/// Spins until TIMER counts below zero, with no poll limit.
		/// </summary>
		public void HWWait(int delay) 
		{
			FPGA.TIMER = delay;
			do 
			{
            } while (FPGA.TIMER > -1);
		}

		/// <summary>
		/// Returns one more value than it gets, and the last one repeats the final requested gain.
		/// Each step overshoots the jump from a modelled previous gain by a factor of 5.51 and adds
		/// 0.5 before truncation. The model then moves by the step divided by 5.51. Example:
		/// InitialGain 0 with Gains {100} gives 551.5, written as 551; the model becomes 551 / 5.51
		/// = 100, so the result is {551, 100}.
		/// </summary>
		public short[] CorrectedGains(short InitialGain, short[] Gains) 
		{
			double TGCLogAtten = 5.51;//Get values from 0x4400400 to 0x442040c minimum to max

			short		Max = 16383;
			short		Min = 0;

			double PrevGsave;				
			short[] NewGains = new short[Gains.Length+1];

			PrevGsave = InitialGain;
			for(int cnt=0;cnt < Gains.Length;cnt++)
			{
				// Clamped before the cast to short, which would wrap a value out of its range.
				double gain = (Gains[cnt]-PrevGsave)*TGCLogAtten + PrevGsave + 0.5;
				if (gain > Max)
				{
					gain = Max;
				}
				if (gain < Min)
				{
					gain = Min;
				}
				NewGains[cnt] = (short)gain;
				PrevGsave = PrevGsave + (NewGains[cnt]-PrevGsave)/TGCLogAtten;
			}
			if (Gains.Length > 0) 
			{
				NewGains[Gains.Length] = Gains[Gains.Length-1];
			}
			return NewGains;
		}

		public bool IsRevB_Board 
		{
			get 
			{
				return FPGA.BoardRevision == 2;
			}
		}

		/// <summary>
		/// Revision 2 boards report 250 unless _baseRate is something other than zero or
		/// Force_250MHz; other revisions report 200.
		/// </summary>
		public int BaseRate
		{
			get{
				if(IsRevB_Board)
                {
                    if((int)_baseRate ==0 || _baseRate == eBaseRate_AL212.Force_250MHz)
                        return 250;
                    else
                        return 200;
                }
                else
                {
                    return 200;
                }
			}
		}

		/// <summary>
		/// Drives one Max5306 through the given register DAC and powers it up on construction.
		/// </summary>
		public class DACS_212 
		{
			private IDAC[]	adacs;

			public DACS_212(IRegDAC RegDac1) 
			{
				adacs = new IDAC[1];
				adacs[0] = new Max5306(ref RegDac1);

                foreach(IDAC dac in adacs)
				{
					dac.PowerUp();
				}
			}
			
			public void SetSettleTime(byte chan, int value)
			{
				adacs[0].SetSettleTime(chan, value);
			}

			/// <summary>
			/// Sleeps for the largest pending settle time and clears them all. Ten times that value
			/// is used as TimeSpan ticks of 100 ns, so the constructor's 600000 gives 0.6 s.
			/// </summary>
			public void WaitForDACSettle()
			{
				int maxTime=0;
                foreach(IDAC dac in this.adacs)
				{
					if(dac.SettleTime > maxTime)
						maxTime = dac.SettleTime;
					dac.SettleTime=0;
				}
				if(maxTime > 0)
				{
					TimeSpan settle = new TimeSpan((long)(10 * maxTime));
					Thread.Sleep(settle);
				}
			}

			public int MaxValue(byte chan)
			{
				if(chan > 8)
				{
					throw new exInvalidChannel(chan);
				}
				return adacs[0].MaxValue;
			}
			
			public int MinValue(byte chan)
			{

				if(chan > 8)
				{
					throw new exInvalidChannel(chan);
				}
				return adacs[0].MinValue;
			}
		
			/// <summary>
			/// Channel 8 passes the check and wraps through chan % 8 to DAC channel 0.
			/// </summary>
			public void SetDAC(byte chan, ushort value)
			{
				if(chan > 8)
				{
					throw new exInvalidChannel(chan);
				}
				byte board = (byte)0;
				byte newchan = (byte)(chan % 8);
				adacs[board][newchan] = value;
			}

			public ushort ReadDAC(byte chan)
			{
				if(chan > 8)
				{
					throw new exInvalidChannel(chan);
				}
				byte board = (byte)0;
				byte newchan = (byte)(chan % 8);
				return (ushort)adacs[board][newchan];
			}
			
			public ushort this[byte index]{
				get{
					return ReadDAC(index);
				}
				set{
					SetDAC(index, value);
				}
			}

			/// <summary>
			/// Resolution in bits
			/// </summary>
			/// <param name="Name">Name of the DAC channel</param>
			/// <returns>Resolution</returns>
			public int Resolution(string Name)
			{
				return adacs[0].Resolution;
			}
			public ushort this[string sindex]{
				get{
					ushort ret=0;
					ret = ReadDAC(NameToIndex(sindex));
					return ret;
				}
				set{
					SetDAC(NameToIndex(sindex), value);
				}
			}
			/// <summary>
			/// Maps the eight named DAC signals to channels 0 to 7; any other name throws.
			/// </summary>
			private byte NameToIndex(string Name)
			{
				switch(Name)
				{
					case "A_InputOffset":
						return 0;
					case "B_InputOffset":
						return 1;
					case "VideoBalance":
						return 2;
					case "ADOffset":
						return 3;
					case "ThresholdTrigRef":
						return 4;
					case "BNCTriggerRef":
						return 5;
					case "ADVernierGain":
						return 6;
					case "VideoBias":
						return 7;
					default:
						throw new ApplicationException("Invalid DAC Name, "+ Name);
				}
			}

		}
	}

}
