using System;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Summary description for DACs_8xGT.
	/// </summary>
	[Serializable()]

	//	The AL8xGT DACS
	//	0	A_INPUTOFFSET	0..50V	0..65535
	//	1	B_INPUTOFFSET	0..50V	0..65535
	//	2	UNUSED_1				0..65535
	//	3	Threshold		0..25V	0..65535
	//	4	A_FineOffset	0..2V	0..65535
	//	5	B_FineOffset    0..2V	0..65535
	//	6	A_FineGain				0..65535
	//	7	B_FineGain				0..65535
	public class DACS_8xGT
	{
		/// <summary>
		/// Index 0 covers logical channels 0-3, index 1 channels 4-5 and index 2 channels 6-7;
		/// GetDacNumber depends on this order.
		/// </summary>
		private IDAC[]	adacs;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pi2c"></param>
		public DACS_8xGT(II2C pi2c, ADC08D1500Type Chip)
		{
			// Every DAC is powered up as soon as it is built, so any DACS_8xGT instance is ready
			// to take writes.
			adacs		= new IDAC[3];
			adacs[0]	= new AD5315(ref pi2c,0x1a);
			adacs[1]	= new ADC08D1500_OFFSET(Chip);   
			adacs[2]	= new ADC08D1500_FSVA(Chip);
			for(int i=0; i<adacs.Length;++i)
				adacs[i].PowerUp();
		}

		
		/// <summary>
		/// Sleeps once for the longest pending settle time, then clears every SettleTime so the
		/// next call waits only for newer writes.
		/// </summary>
		public void WaitForDACSettle()
		{
			int timeval = 0;

			// Get the maximum of all the DAC's settle times.
			foreach (IDAC id in adacs)
			{
				if (id.SettleTime > timeval)
					timeval = id.SettleTime;
				id.SettleTime = 0;
			}

			if (timeval > 0)
			{
				// TimeSpan counts in 100 ns ticks, so this treats SettleTime as microseconds: 50
				// gives 500 ticks, which is 50 us.
				TimeSpan ts = new TimeSpan(10 * timeval);
				Thread.Sleep(ts);
			}
		}





		/// <summary>
		/// Accepts an 8 bit DAC Channel number.  Returns the associated DAC Number.
		/// </summary>
		/// <param name="chan">DAC Channel number.</param>
		/// <returns>DAC number associated with chan.</returns>
		private int GetDacNumber(byte chan)
		{
			// Channels above 7 throw here, so every public accessor rejects a bad channel before
			// any array is indexed.
			if (chan > 7)
				throw new exInvalidChannel(chan);

			byte return_DacNumber = 0;

			if (chan < 4)			// chans 0-3 are on DAC 0
				return_DacNumber = 0;
			else if (chan < 6)		// chans 4&5 are on DAC 1
				return_DacNumber = 1;
			else					// chans 6&7 are on DAC 2
				return_DacNumber = 2;

			return return_DacNumber;
		}


		/// <summary>
		/// Takes in an 8 bit DAC Channel number and returns the DAC's internal 
		/// Channel number.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		private byte GetDacChannelNumber(byte chan)			
		{
			// DAC 0 holds four channels, so channel 3 maps to internal 3. The other two DACs hold
			// two each, so channel 5 maps to 1 and channel 6 maps to 0.
			if (GetDacNumber(chan) == 0)
				return (byte)(chan % 4);
			return (byte)(chan % 2);
		}


		/// <summary>
		/// The limits and resolution belong to the whole physical DAC, so every channel on the same
		/// chip reports the same values.
		/// </summary>
		public int MaxValue (byte chan)		{ return adacs[GetDacNumber(chan)].MaxValue; }
		public int MaxValue (string sindex)	{ return adacs[GetDacNumber(this.StringNameToInt(sindex))].MaxValue; }

		public int MinValue (byte chan)		{ return adacs[GetDacNumber(chan)].MinValue; }
		public int MinValue (string sindex)	{ return adacs[GetDacNumber(this.StringNameToInt(sindex))].MinValue; }

		public int Resolution (byte chan)	    { return adacs[GetDacNumber(chan)].Resolution; }
		public int Resolution (string sindex)	{ return adacs[GetDacNumber(this.StringNameToInt(sindex))].Resolution; }


		public void	SetDAC (byte chan, UInt16 value)
		{ adacs[GetDacNumber(chan)][GetDacChannelNumber(chan)] = value; }

		public UInt16 ReadDAC (byte chan)
		{ return adacs[GetDacNumber(chan)][GetDacChannelNumber(chan)]; }


		/// <summary>
		/// DACS_8XGT Indexer.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.IndexerName("IValue")]
		public UInt16 this [byte index]
		{
			get	{ return ReadDAC(index); }
			set	{ SetDAC(index, value);  }
		}



		/// <summary>
		/// Converts a string in to a numeric index.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private byte StringNameToInt (string s)
		{
			// These names must match exactly, including case. Any other string, including the
			// "Threshold" spelling in the table above, throws exHardware.
			byte retVal;
			switch (s)
			{
				case "A_INPUTOFFSET":	retVal = 0x00; break;
				case "B_INPUTOFFSET":	retVal = 0x01; break;
				case "UNUSED_1":		retVal = 0x02; break;
				case "BNCTHRESHOLD":	retVal = 0x03; break;
				case "A_FINEOFFSET":	retVal = 0x04; break;
				case "B_FINEOFFSET":	retVal = 0x05; break;
				case "A_FINEGAIN":		retVal = 0x06; break;
				case "B_FINEGAIN":		retVal = 0x07; break;
				default: throw new exHardware("<AL8xGT> invalid DAC Name");
			}
			return retVal;
		}

		/// <summary>
		/// DACS_8XGT Indexer.
		/// </summary>
		/// <param name="sindex"></param>
		/// <returns></returns>
		[System.Runtime.CompilerServices.IndexerName("IValue")]
		public UInt16 this [string sindex]
		{
			get	{ return ReadDAC(StringNameToInt(sindex)); }
			set	{ SetDAC(StringNameToInt(sindex), value); }
		}
	}
}
