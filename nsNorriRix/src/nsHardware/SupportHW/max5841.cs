using System;
using System.Threading;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Four-channel 12-bit DAC on I2C. It keeps the last written values and the settle time still
    /// owed.
    /// </summary>
    [Serializable]
    public class Max5841 : IDAC
    {
        II2C i2c;
        byte addr;
        UInt16[] Value;
        eDACState[] State;
        int[] SettleTimes;
        int _SettleTime;

        public Max5841(ref II2C bus, Byte address)
        {
            this.addr = address;
            this.i2c = bus;
            Value = new UInt16[4];
            State = new eDACState[4];
            SettleTimes = new int[4];
            for (int i = 0; i < 4; i++)
            {
                State[i] = eDACState.PoweredDown;
                // Each channel defaults to 50000 µs of settle time, which WaitForSettle reads as
                // microseconds.
                SettleTimes[i] = (int)(50 * 1000);
            }
        }

        public void SetSettleTime(Byte chan, Int32 value)
        {
            if (chan > 3) throw (new exInvalidChannel(chan));
            SettleTimes[chan] = value;
        }

        public Int32 SettleTime { get { return (_SettleTime); } set { _SettleTime = value; } }

        /// <summary>
        /// 12-bit range, 0 to 4095.
        /// </summary>
        public Int32 MaxValue { get { return 0xFFF; } }

        public Int32 MinValue { get { return 0; } }

        public Int32 Resolution { get { return 4; } } // 12 bits, 4096 levels, 1/4 mV


        public void PowerUp()
        {
            i2c.Data = (Byte)(addr);
            if (i2c.send_cmd(8) == false) // send address with W
                throw (new exMax5841("I2C Addressing of Max5841 address " + addr.ToString("X2") + " Failed"));
            i2c.Data = (Byte)(0xF0);
            if (i2c.send_cmd(0) == false) // a register address of zero tell the max5841 to look at the data as CONFIG1
                throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
            // The config byte 0x3C powers the device up and 0x3D powers it down. After power-up,
            // the channels are Uninitlized until SetDAC writes them.
            i2c.Data = (Byte)(0x3C);
            if (i2c.send_cmd(4) == false)
                throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
            for (int i = 0; i < 4; i++)
                State[i] = eDACState.Uninitlized;
        }

        public void PowerDown()
        {
            i2c.Data = (Byte)(addr);
            if (i2c.send_cmd(8) == false) // send address with W
                throw (new exMax5841("I2C Addressing of Max5841 address " + addr.ToString("X2") + " Failed"));
            i2c.Data = (Byte)(0xF0);
            if (i2c.send_cmd(0) == false) // a register address of zero tell the max5841 to look at the data as CONFIG1
                throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
            i2c.Data = (Byte)(0x3D);
            if (i2c.send_cmd(4) == false)
                throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
            for (int i = 0; i < 4; i++)
                State[i] = eDACState.PoweredDown;
        }

        public void SetDAC(Byte chan, UInt16 data)
        {
            if (chan > 3) throw (new exInvalidChannel(chan));
            if (State[chan] == eDACState.PoweredDown)
                throw (new exDACPoweredDown());

            // A value equal to the cached one skips the bus write but still marks the channel
            // Ready. An Uninitlized channel is always written, also after a power cycle and for
            // a first value of 0.
            if (Value[chan] != data || State[chan] == eDACState.Uninitlized)
            {
                i2c.Data = (Byte)(addr);
                if (i2c.send_cmd(8) == false) // send address with W
                    throw (new exMax5841("I2C Addressing of Max5841 address " + addr.ToString("X2") + " Failed"));

                // Form the send packet
                Byte pkt;
                // The first byte holds the channel in bits 5 and 4 and data bits 11 to 8. For
                // example, channel 2 with 0xABC gives 0x2A and then 0xBC.
                pkt = (Byte)(((chan & 0x03) << 4) | (data >> 8));  // remember the TX packet needs to be MSBF, so we need all the MSBs
                i2c.Data = (Byte)(pkt); // remember the TX packet needs to be MSBF
                if (i2c.send_cmd(0) == false) // Write to DAC cacheregister with update, 
                    throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
                pkt = (Byte)(data & 0xFF);
                i2c.Data = (Byte)(pkt);
                if (i2c.send_cmd(4) == false) // Write to DAC cacheregister with update, 
                    throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
                Value[chan] = data;
                // Only the largest pending settle time is kept, so one wait covers every channel
                // changed since the last wait.
                if(_SettleTime < SettleTimes[chan])
                    _SettleTime = SettleTimes[chan];
            }
            State[chan] = eDACState.Ready;
        }

        public UInt16 ReadDAC(Byte chan)
        {
            Byte a;
            UInt16 ret;

            switch (chan)
            {
                // The read command is one-hot per channel, from 0xF1 to 0xF8.
                case 0: a = (Byte)(0xF1); break;
                case 1: a = (Byte)(0xF2); break;
                case 2: a = (Byte)(0xF4); break;
                case 3: a = (Byte)(0xF8); break;
                default: throw (new exInvalidChannel(chan));
            }
            if (State[chan] == eDACState.PoweredDown)
                throw (new exDACPoweredDown());
            if (State[chan] == eDACState.Uninitlized)
                throw (new exDACUninitlized());

            i2c.Data = (Byte)(addr);
            if (i2c.send_cmd(8) == false) // send address with W
                throw (new exMax5841("I2C Addressing of Max5841 address " + addr.ToString("X2") + " Failed"));
            i2c.Data = (Byte)(a);
            if (i2c.send_cmd(0) == false)
                throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
            i2c.Data = (Byte)((addr) | 1);
            if (i2c.send_cmd(0) == false)
                throw (new exMax5841("I2C Write to Max5841 address " + addr.ToString("X2") + " Failed"));
            // The status of these reads is not checked. The top nibble of the high byte is masked
            // off, which leaves 12 bits.
            i2c.send_cmd(3); // get data byte.
            ret = (UInt16)((i2c.Data & 0x0F) << 8);
            i2c.send_cmd(7); // get data byte.--- send NAK and stop
            ret |= (UInt16)(i2c.Data & 0xFF);
            return (ret);
        }

        public UInt16 ReadPhantom(Byte chan)
        {
            if (chan > 3) throw (new exInvalidChannel(chan));
            if (State[chan] == eDACState.PoweredDown)
                throw (new exDACPoweredDown());
            if (State[chan] == eDACState.Uninitlized)
                throw (new exDACUninitlized());
            // This returns the cached value without any bus traffic.
            return (Value[chan]);
        }

        public UInt16 this[byte index]
        {
            get { return (ReadPhantom(index)); }
            set { SetDAC(index, value); }
        }

        public void WaitForSettle()
        {
            // 1000 µs gives 10000 ticks, which is 1 ms.
            TimeSpan t = new TimeSpan(10*_SettleTime); // there are 10 100ns intervals(ticks) in a microsecond
            System.Threading.Thread.Sleep(t);
            // The owed settle time is cleared, so a second call returns at once.
            _SettleTime = 0;
        }


    }


    public class exMax5841 : ApplicationException
    {
        public exMax5841()
            : base("Unknown Max5841 Exception")
        { }

        public exMax5841(string s)
            : base(s)
        { }
    }


}
