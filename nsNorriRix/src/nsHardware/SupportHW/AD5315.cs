using System;
using System.Threading;

namespace nsNorriRix.nsHardware.SupportHW
{
  public class exAD5315:System.ApplicationException
  {
    public exAD5315() : base("Unknown AD5315 Exception") {}
    public exAD5315(string s) : base(s) {}
  }

  [Serializable()]
  public class AD5315:IDAC
  {
    #region Private Member Variables
    private II2C i2c;
    //Variables used to store local state
    private byte    addr;
    private ushort[] Value;
    private eDACState[] State;
    private int[] SettleTimes;
    private int  _SettleTime;
    #endregion

    #region Constructor
    //Getting the class initiated by setting up AD5315 varibles
    public AD5315(ref II2C bus, byte address)
    {
      addr          = address; 
      i2c           = bus;  
      Value         = new ushort[4];     
      State         = new eDACState[4];
      SettleTimes	  = new int[4];

      for(int i = 0; i < 4; i++)
      {
        State[i]    = eDACState.PoweredDown;
        SettleTimes [i]  = 50000;
      }
    }
    #endregion

    #region Properties
    public void         SetSettleTime(byte chan, int value)
    {
      if(chan > 3)                  throw new exInvalidChannel(chan);

      SettleTimes[chan] = value;
    }
    public int          SettleTime
                          {get {return _SettleTime;}  set {_SettleTime = value;}}
    public int          MaxValue
                          {get {return 4095;}}
    public int          MinValue
                          {get {return 0;}}
    public virtual int  Resolution
                          {get {return 4;}}
    #endregion

    #region Public Members
    //Puts the AD5315 into normal operation mode.  Assumes that it is coming 
    //up from a hardware POR, thus the device was powered down.  This function
    //sets the device to Uninitlized because we don't know the state of the part
    //We don't read it because of the problems of read race conditions and delay.
    public void PowerUp()
    {
      for(int i = 0; i < 4; i++)
      {
        //Makes sure that the sequential writing is being used
        i2c.Data        = addr;
        if (i2c.send_cmd(I2C_CMD.WRITE | I2C_CMD.START) != true) throw new exAD5315("I2C Addressing of AD5315 address " + addr.ToString("X2") + " Failed");

        //Tells which DAC is about to be written
        byte below      = (byte) (1 << i);
        i2c.Data        = below;
        if (i2c.send_cmd(I2C_CMD.WRITE) != true)       throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");

        //Gets out of the POD mode by setting the power down bits to zero
        i2c.Data        = 0x20;
        if (i2c.send_cmd(I2C_CMD.WRITE) != true)       throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");

        i2c.Data        = 0x00;
        if (i2c.send_cmd(I2C_CMD.WRITE | I2C_CMD.STOP) != true) throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");

        // The output value is unknown after power-up, so ReadPhantom throws until SetDAC is
        // called.
        State[i]        = eDACState.Uninitlized;
      }

      return;
    }

    //Stops the AD5315 and places it into the Power Down mode.
    //Assumes the device is coming up Power Up mode, thus does not
    //Read the state of the part from the device and adjusts the state
    //accordinly.  Sets each Channels to PodState
    public void PowerDown()
    {
      for(int i = 0; i < 4; i++)
      {
        i2c.Data        = addr;       //Addresses the device (just in case)
        if (i2c.send_cmd(I2C_CMD.WRITE | I2C_CMD.START) != true) throw new exAD5315("I2C Addressing of AD5315 address " + addr.ToString("X2") + " Failed");

        byte below      = (byte) (1 << i);   //Determines which DAC to write to.
        i2c.Data        = below;
        if (i2c.send_cmd(I2C_CMD.WRITE) != true)       throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");

        i2c.Data        = 0xF0;       //Sets the device to the POD state
        if (i2c.send_cmd(I2C_CMD.WRITE) != true)       throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");

        i2c.Data        = 0x00;       //Unused, empty Output
        if (i2c.send_cmd(I2C_CMD.WRITE | I2C_CMD.STOP) != true) throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");

        State[i]        = eDACState.PoweredDown;
      }

      return;
    }

    //Sets a particular output channel on the DAC to the value specified in data
    public void SetDAC(byte chan, ushort data)
    {
      if(chan > 3)                  throw new exInvalidChannel(chan);
      // A write is sent when the value changes or the channel is uninitialised, but the channel is
      // still marked Ready either way.
      if(State[chan] == eDACState.PoweredDown)    throw new exDACPoweredDown();

      if (Value[chan] != data || State[chan] == eDACState.Uninitlized)
      {
        i2c.Data        = addr;               //You must rewrite the device address in random mode
        if (i2c.send_cmd(I2C_CMD.WRITE | I2C_CMD.START) != true) throw new exAD5315("I2C Addressing of AD5315 address " + addr.ToString("X2") + " Failed");      

        byte below      = (byte) (1 << chan);   //Must rewrite the DAC that is about to be written
        i2c.Data        = below;      
        if (i2c.send_cmd(I2C_CMD.WRITE) != true)       throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");      

        // 0x20 is combined with the top 4 bits of the 12-bit value. Example: 0xABC is sent as 0x2A
        // followed by 0xBC.
        below           = (byte) (0x20 + ((data >> 8) & 0xF));
        i2c.Data        = below;                      
        if (i2c.send_cmd(I2C_CMD.WRITE) != true)       throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");      
        below           = (byte) ((data)     & 0xFF);
        i2c.Data        = below;                      
        if (i2c.send_cmd(I2C_CMD.WRITE | I2C_CMD.STOP) != true) throw new exAD5315("I2C Write to AD5315 address " + addr.ToString("X2") + " Failed");      

        Value[chan]   = data;

        // Keeps the largest settle time of the channels changed since the last WaitForSettle.
        if(_SettleTime < SettleTimes [chan])
          _SettleTime = SettleTimes [chan];
      }

      State[chan]       = eDACState.Ready;
      return; 
    }

    //Because this is an outputting DAC, it can't really read anything.
    //ReadPhantom returns the last value written instead.
    public ushort ReadDAC(byte chan)
    {
      return (0);
    }
    public ushort ReadPhantom(byte chan)
    {
      if(chan > 3)                  throw new exInvalidChannel(chan);
      if(State[chan] == eDACState.PoweredDown)    throw new exDACPoweredDown();
      if(State[chan] == eDACState.Uninitlized)    throw new exDACUninitlized();

      return Value[chan];
    }

    public ushort this[byte index]
                     {get{return ReadPhantom(index);} set{SetDAC(index, value);}}

    /// <summary>
    /// TimeSpan ticks are 100 ns, so 10 ticks make 1 µs. Example: 50000 sleeps 0.5 s. The settle
    /// time is then reset to 0.
    /// </summary>
    public void WaitForSettle()
    {
      TimeSpan timeSpan = new TimeSpan(10*_SettleTime);
      Thread.Sleep(timeSpan);
      _SettleTime = 0;
    }

    #endregion
  }//class
}//namespace
