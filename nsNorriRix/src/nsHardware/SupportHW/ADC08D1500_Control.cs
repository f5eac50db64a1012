using System;
using System.Threading;
using nsNorriRix;

namespace nsNorriRix.nsHardware.SupportHW
{
[Serializable]
public class ADC08D1500_OFFSET : IDAC
{
	private UInt16[] Value;
	private eDACState[] State;
	private int[] SettleTimes;
	private int _SettleTime;

	ADC08D1500Type chip;

	public ADC08D1500_OFFSET(ADC08D1500Type Chip)
	{
		chip = Chip;
		Value = new UInt16[2];
		State = new eDACState[2];

		SettleTimes = new int[2];

		for(int i = 0 ; i < 2; i++)
		{
			State[i] = eDACState.PoweredDown;
			// Settle times are in microseconds: WaitForSettle multiplies by 10 ticks of 100 ns
			// each, so 50000 gives 50 ms.
			SettleTimes[i] = 50000;
		}
	}

	public void SetSettleTime(byte chan, Int32 value)
	{
		if(chan > 1)
			throw new exInvalidChannel(chan);
		SettleTimes[chan] = value;
	}

	public Int32 SettleTime
	{
		set { _SettleTime = value; }
		get { return _SettleTime; }
	}

	/// <summary>
	/// Values use a 0 to 4095 scale; SetDAC divides by 8 before writing to the chip.
	/// </summary>
	public Int32 MaxValue { get { return 4095; } }
	public Int32 MinValue { get { return 0; } }
	public Int32 Resolution { get { return 8; } }

	public void PowerUp()
	{
		for(int i = 0 ; i < 2; i++)
			State[i] = eDACState.Uninitlized;

	}

	public void PowerDown()
	{
		for(int i = 0 ; i < 2; i++)
			State[i] = eDACState.PoweredDown;
	}


	/// <summary>
	/// The chip is written when the value changes or the channel is Uninitlized, as after PowerUp.
	/// </summary>
	public void SetDAC(Byte chan, UInt16 data)
	{
		if(chan > 1)
			throw new exInvalidChannel(chan);

		if(State[chan] == eDACState.PoweredDown)
			throw new exDACPoweredDown();

		// The chip is written only on a change or after PowerUp, but the channel is marked Ready
		// in either case.
		if(Value[chan] != data || State[chan] == eDACState.Uninitlized)
		{
			Value[chan] = data;
			if(chan == 0)
			{
				// Values below 2047 are sent as (2047-data)/8 with flag 1, and the rest as (data-2048)/8
				// with flag 0. For example, 1000 gives 130 with flag 1, and 3000 gives 119 with
				// flag 0. A value of 2047 falls into the second branch and gives -1/8, which is 0
				// in integer division.
				if(data < 2047)
					chip.iOffset((2047 - data) / 8, 1);
				else
					chip.iOffset((data - 2048) / 8, 0);
			}
			else
			{
				if(data < 2047)
					chip.qOffset((2047 - data) / 8, 1);
				else
					chip.qOffset((data - 2048) / 8, 0);
			}

			// The pending settle time keeps the largest value among channels written since the
			// last wait.
			if(_SettleTime < SettleTimes[chan])
				_SettleTime = SettleTimes[chan];
		}
		State[chan] = eDACState.Ready;
	}

	public UInt16 ReadDAC(Byte chan)
	{ return 0; }

	public UInt16 ReadPhantom(Byte chan)
	{
		if(chan > 1)
			throw new exInvalidChannel(chan);

		if(State[chan] == eDACState.PoweredDown)
			throw new exDACPoweredDown();

		if(State[chan] == eDACState.Uninitlized)
			throw new exDACUninitlized();

		return Value[chan];
	}

	public UInt16 this[Byte index] { get { return ReadPhantom(index); } set { SetDAC(index, value); } }

	public void WaitForSettle()
	{
		// For example, a pending time of 50000 gives 500000 ticks, which is a 50 ms sleep; the
		// pending time is then reset to 0.
		TimeSpan ts = new TimeSpan(10*_SettleTime);
		Thread.Sleep(ts);
		_SettleTime = 0;
	}
}

/// <summary>
/// Works the same way as ADC08D1500_OFFSET, but writes data/8 to the full-scale register of the
/// chip; for example, 4000 writes 500.
/// </summary>
[Serializable]
public class ADC08D1500_FSVA : IDAC
{
	private UInt16[] Value;
	private eDACState[] State;
	private int[] SettleTimes;
	private int _SettleTime;

	ADC08D1500Type chip;

	public ADC08D1500_FSVA(ADC08D1500Type Chip)
	{
		chip = Chip;
		Value = new UInt16[2];
		State = new eDACState[2];

		SettleTimes = new int[2];

		for(int i = 0 ; i < 2; i++)
		{
			State[i] = eDACState.PoweredDown;
			SettleTimes[i] = 50000;
		}
	}

	public void SetSettleTime(byte chan, Int32 value)
	{
		if(chan > 1)
			throw new exInvalidChannel(chan);
		SettleTimes[chan] = value;
	}

	public Int32 SettleTime
	{
		set { _SettleTime = value; }
		get { return _SettleTime; }
	}

	public Int32 MaxValue { get { return 4095; } }
	public Int32 MinValue { get { return 0; } }
	public Int32 Resolution { get { return 8; } }

	public void PowerUp()
	{
		for(int i = 0 ; i < 2; i++)
			State[i] = eDACState.Uninitlized;

	}

	public void PowerDown()
	{
		for(int i = 0 ; i < 2; i++)
			State[i] = eDACState.PoweredDown;
	}


	public void SetDAC(Byte chan, UInt16 data)
	{
		if(chan > 1)
			throw new exInvalidChannel(chan);

		if(State[chan] == eDACState.PoweredDown)
			throw new exDACPoweredDown();

		if(Value[chan] != data || State[chan] == eDACState.Uninitlized)
		{
			Value[chan] = data;
			if(chan == 0)
				chip.iFSVA = (Int32)(data / 8);
			else
				chip.qFSVA = (Int32)(data / 8);

			if(_SettleTime < SettleTimes[chan])
				_SettleTime = SettleTimes[chan];
		}
		State[chan] = eDACState.Ready;
	}

	public UInt16 ReadDAC(Byte chan)
	{ return 0; }

	public UInt16 ReadPhantom(Byte chan)
	{
		if(chan > 1)
			throw new exInvalidChannel(chan);

		if(State[chan] == eDACState.PoweredDown)
			throw new exDACPoweredDown();

		if(State[chan] == eDACState.Uninitlized)
			throw new exDACUninitlized();

		return Value[chan];
	}

	public UInt16 this[Byte index] { get { return ReadPhantom(index); } set { SetDAC(index, value); } }

	public void WaitForSettle()
	{
		TimeSpan ts = new TimeSpan(10*_SettleTime);
		Thread.Sleep(ts);
		_SettleTime = 0;
	}
}
}
