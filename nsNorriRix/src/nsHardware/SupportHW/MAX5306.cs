using System;
using System.Threading;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// The Max5306 class implements a driver for the multi-channel
	/// Maxim 5306 Digital Analog Converter (DAC).
	/// </summary>
	[Serializable]
	public class Max5306 : IDAC
	{
		private const int MAX_CHAN = 8;
		private const int MIN_DATA_VALUE = 0;
		private const int MAX_DATA_VALUE = 4095;
		private const int MIN_DATA_DELTA = 1;

		IRegDAC	RegDac; 				// The low level master register
		ushort[] Value;					// Channel Values
		eDACState[] State;				// Channel State
		int[]	SettleTimes;			// Channel Voltage Settle Time
		/// <summary>
		/// This holds the largest settle time among channels written since the last WaitForSettle,
		/// and starts at 0.
		/// </summary>
		int _SettleTime;				// Current Max Settle Time
		/// <summary>
		/// Class Constructor.
		/// </summary>
		/// <param name="RegDac">The register through which the DAC is to be accessed.</param>
		/// <returns>void</returns>
		public Max5306(ref IRegDAC RegDac)			// Master intermediate register
		{
			this.RegDac=RegDac;

			Value=new ushort[MAX_CHAN];
			State=new eDACState[MAX_CHAN];
			SettleTimes=new int[MAX_CHAN];
			
			for (int i=0;i<MAX_CHAN;++i)
			{
				State[i]=eDACState.PoweredDown;
				// 80000 timer cycles becomes 800000 ticks in WaitForSettle, which is 80 ms per
				// channel unless SetSettleTime changes it.
				SettleTimes[i]=80000;
			}
		}

		/// <summary>
		/// Property SettleTime returns the current settling time of
		/// the DAC which  will be determined by the value DAC which				 
		/// would require the longest time to settle. This property
		/// is read and written by WaitForSettle.  It is expected
		/// that you should only write to this value after calling
		/// 	WaitForSettle()
		/// </summary>
		public int SettleTime
		{
			get
			{
				return _SettleTime;
			}
			set
			{
				_SettleTime=value;
			}
		}

		/// <summary>
		/// Used to adjust the settling timeouts of the DAC channels in
		/// order to reflect experimentaly determined higher (and lower?) 
		/// settle times.
		/// </summary>
		/// <param name="chan">Channel in question.</param>
		/// <param name="value">New Settle Time in timer clock cycles.</param>
		/// <returns>void</returns>
		public void SetSettleTime(byte chan, int value)
		{
			if (chan>=MAX_CHAN)
				throw new exInvalidChannel(chan);
			SettleTimes[chan]=value;
		}

		/// <summary>
		/// Readonly Property: Smallest Allowable Value
		/// </summary>
		public int MinValue
		{
			get
			{
				return MIN_DATA_VALUE;
			}
		}

		/// <summary>
		/// Readonly Property: Largest Allowable Value
		/// </summary>
		public int MaxValue
		{
			get
			{
				return MAX_DATA_VALUE;
			}
		}

		/// <summary>
		/// Readonly Property: Number of allowable discrete values
		/// between MinValue and MaxValue.
		/// </summary>
		public int Resolution
		{
			get
			{
				return MIN_DATA_DELTA;
			}
		}

		/// <summary>
		/// Turn on all DAC channels.  For backward
		/// compatibility all channels are left in a shutdown
		/// state with their op-amps at 0VDC output. It is
		/// necessary that applications reset or zero their
		/// desired starting values after power up.
		/// </summary>
		public void PowerUp()
		{
			while (RegDac.Busy);
			// This control word powers all channels up with the outputs still shut down, so every
			// state becomes Uninitlized rather than Ready.
			RegDac.Data=0xFFFF;			// All channels on, Output value is Enable shutdown
			while (RegDac.Busy);
			for (int j=0;j<MAX_CHAN;++j)
				State[j]=eDACState.Uninitlized;
		}

		/// <summary>
		/// Brings down all channels which reduces power consumption
		/// but also resets all DAC outputs to (virtual) Zero Volts.
		/// </summary>
		public void PowerDown()
		{
			while (RegDac.Busy);
			RegDac.Data=0xFFF4;
			while (RegDac.Busy);
			for (int j=0;j<MAX_CHAN;++j)
				State[j]=eDACState.PoweredDown;
		}

		/// <summary>
		/// Sets the value of a channel.
		/// </summary>
		/// <param name="chan">Channel in question</param>
		/// <param name="data">Raw Value
		///<para> If chan is invalid throws an exInvalidChannel</para>
		///<para> If the channel is powered down throws an exDACPoweredDown</para></param>
		/// <returns>void</returns>
		public void SetDAC(byte chan, ushort data)
		{
			if (chan>=MAX_CHAN)
				throw new exInvalidChannel(chan);
			if (State[chan]==eDACState.PoweredDown)
				throw new exDACPoweredDown();

			// An unchanged value writes nothing once the channel is Ready. An Uninitlized channel
			// is always written, also after a power cycle and for SetDAC(chan, 0).
			if (Value[chan]!=data || State[chan]==eDACState.Uninitlized)
			{
				Value[chan]=data;
				while (RegDac.Busy);
				// The low 12 bits carry the data and the top nibble carries the channel as chan+2:
				// channel 0 with 0x123 gives 0x2123, and channel 7 gives 0x9123. Bits of data
				// above 4095 are dropped.
				RegDac.Data=((ushort)((data&0xfff)|(((chan+2)<<12))));			// Write Value
				while (RegDac.Busy);
				// The load command sets one bit per channel starting at bit 4: channel 0 gives
				// 0xE010 and channel 7 gives 0xE800.
				RegDac.Data=((ushort)(0xE000|(1<<((int)chan+4))));			// Write Load Command
				while (RegDac.Busy);
				// Keeps only the longest pending settle time, so one WaitForSettle covers every
				// channel changed since the last wait.
				if (SettleTime<SettleTimes[chan])
					SettleTime=SettleTimes[chan];
				State[chan]=eDACState.Ready;
			}
		}

		public ushort ReadDAC(byte chan)
		{
			if (chan>=MAX_CHAN)
				throw new exInvalidChannel(chan);
			if (State[chan]==eDACState.PoweredDown)
				throw new exDACPoweredDown();
			if (State[chan]==eDACState.Uninitlized)
				throw new exDACUninitlized();

			return Value[chan];
		}

		public ushort this[byte index]
		{
			get
			{
				return ReadDAC(index);
			}
			set
			{
				SetDAC(index, value);
			}
		}

		/// <summary>
		/// Will sleep for the amount of time indicated by
		/// SettleTime and then "resets" the next call to
		/// SettleTime to 0.
		/// </summary>
		/// <returns>void</returns>
		public void WaitForSettle()
		{
			// _SettleTime counts in units of 10 ticks (1 microsecond): 80000 gives 800000 ticks,
			// which is 80 ms.
			TimeSpan SettleTimeOut=new TimeSpan((long)(10*_SettleTime));
			System.Threading.Thread.Sleep(SettleTimeOut);
			// Clears the value so the next wait counts only channels written after this one.
			_SettleTime=0;
		}
	}

	public class exDACException: System.ApplicationException
	{
		public exDACException():
			base("Unknown DAC Exception")
		{

		}
		public exDACException(string s):
			base(s)
		{
		}
	}

	public class exInvalidChannel: exDACException
	{
		public exInvalidChannel(byte c):
			base("Invalid DAC Channel Number " + c.ToString())
		{

		}
	}

	public class exDACPoweredDown:exDACException
	{
		public exDACPoweredDown():
			base("Attempt to Access Powered Down DAC")
		{

		}
	}

	public class exDACUninitlized:exDACException
	{
		public exDACUninitlized():
			base("Read Attempt from Uninitlized DAC")
		{

		}
	}
}
