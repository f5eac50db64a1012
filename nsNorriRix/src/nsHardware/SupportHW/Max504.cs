/*
 * Drives a single-channel DAC through an IRegDAC register, caching the last value written and a
 * power state. PowerUp marks the channel Uninitlized, so the next SetDAC writes even an unchanged
 * value. SetDAC waits for Busy to clear, writes the low 12 bits and loads the pending settle time
 * from SettleTimes. WaitForSettle then sleeps for that time and clears it, so a second wait
 * without a new write does not wait again.
 */
using System;
using System.Threading;

namespace nsNorriRix.nsHardware.SupportHW
{
    [Serializable()]
    public class Max504 : IDAC
    {
        private IRegDAC RegDac;

        private ushort Value;
        private eDACState State;
        private int[] SettleTimes;
        private int _SettleTime;
        

        public Max504(ref IRegDAC RegDac)
        {
            this.RegDac = RegDac;

            Value = 0;
            SettleTimes = new int[1];
            // WaitForSettle multiplies the settle time by 10 and uses the result as TimeSpan
            // ticks, so 80000 becomes 800000 ticks, or 80 ms.
            SettleTimes[0] = 80000;
        }

        /// <summary>
        /// Only channel 0 exists; any higher channel throws.
        /// </summary>
        public void SetSettleTime(byte chan, int value)
        {
            if (chan > 0) throw new exInvalidChannel(chan);
            SettleTimes[chan] = value;
        }

        public int SettleTime { get { return _SettleTime; } set { _SettleTime = value; } }

        public int MaxValue { get { return 4095; } }
        public int MinValue { get { return 0; } }
        public int Resolution { get { return 4; } }

        public void PowerUp()
        {
            State = eDACState.Uninitlized;
        }

        public void PowerDown()
        {
            State = eDACState.PoweredDown;
        }

        public void SetDAC(byte chan, ushort data)
        {
            if (chan > 0) throw new exInvalidChannel(chan);
            if (State == eDACState.PoweredDown) throw new exDACPoweredDown();

            // An unchanged value writes nothing once the channel is Ready. An Uninitlized channel
            // is always written, also after a power cycle and for SetDAC(0, 0).
            if (Value != data || State == eDACState.Uninitlized)
            {
                // Value keeps the unmasked data while the register gets only the low 12 bits:
                // SetDAC(0, 0x1234) writes 0x234, but ReadDAC later returns 0x1234.
                Value = data;
                //wait till CPLD not busy, per call to SetDAC
                while (RegDac.Busy) ;

                //write data to FPGA reg. this automatically sets dac value.
                RegDac.Data = (ushort)(data & 0xFFF);

                // A settle time is loaded only when a write happens, so an unchanged value leaves
                // any earlier pending time in place.
                _SettleTime = SettleTimes[chan];
                State = eDACState.Ready;
            }
        }

        public ushort ReadDAC(byte chan)
        {
            if (chan > 0) throw new exInvalidChannel(chan);
            if (State == eDACState.PoweredDown) throw new exDACPoweredDown();
            if (State == eDACState.Uninitlized) throw new exDACUninitlized();

            return Value;
        }

        public ushort this[byte index]
        {
            get { return ReadDAC(index); }
            set { SetDAC(index, value); }
        }

        public void WaitForSettle()
        {
			TimeSpan Dif = new TimeSpan(10 * _SettleTime);
            Thread.Sleep(Dif);

            _SettleTime = 0;
        }
    }
}
