using System;

namespace nsNorriRix.nsHardware.SupportHW
{
  public class exEEPROM24xx02:System.ApplicationException
  {
    public exEEPROM24xx02() : base("Unknown EEPROM SPD Exception") {}
    public exEEPROM24xx02(string s) : base(s) {}
  }

  [Serializable]
  public class EEPROM_24xx02
  {
    //Size of memory 256Bytes
    public const int EEPROM_SIZE = 0x100;
    private const int PAGE_SIZE = 32;
    //Indexed Property
    public byte     this[byte index]
                     {get {return Data[index];} set {Data[index] = value;}}
    private II2C    i2c;
    private byte    WADDR, RADDR;   
    public  byte[]  Data;          

    /// <summary>
    /// Address is the write address on the I2C bus and the read address is Address+1. The whole
    /// device is read during construction.
    /// </summary>
    public EEPROM_24xx02(II2C i2c, byte Address)
    {
      this.i2c        = i2c;
      WADDR           = Address;
      RADDR           = (byte) (Address + 1);
      Data            = new byte[EEPROM_SIZE];
      Read();
    }

    public ushort GetShort(int ByteAddress)
    {
      ushort retval = (ushort)((Data[ByteAddress+1]<< 8) + Data[ByteAddress]);
      return retval;
    }

    //This function executes a random read of the whole EEPROM.
    private void Read()
    {
      //Sets up the Write pointer
      i2c.Data        = WADDR;
      if (i2c.send_cmd(I2C_CMD.START | I2C_CMD.WRITE) != true) 
      {
        i2c.send_cmd(I2C_CMD.STOP);
        throw new exEEPROM24xx02("EEPROM Read Failed");
      }

      //Sets the starting address
      i2c.Data =  0x00;
      if (i2c.send_cmd(I2C_CMD.WRITE) != true)       
      {
        i2c.send_cmd(I2C_CMD.STOP);
        throw new exEEPROM24xx02("EEPROM Read Failed");
      }

      //Sets up the read.
      i2c.Data =  RADDR;    
      if (i2c.send_cmd(I2C_CMD.START | I2C_CMD.WRITE) != true) 
      {
        i2c.send_cmd(I2C_CMD.STOP);
        throw new exEEPROM24xx02("EEPROM Read Failed");
      }

      //Does the bulk of reading from the EEPROM.
      for(int i = 0;i < EEPROM_SIZE-1; i++)
      {
        i2c.send_cmd(I2C_CMD.READ);
        Data[i]      = i2c.Data;
      }

      //Reads the last byte, sends the stop command, and completes the read.
      i2c.send_cmd(5);  
      Data[255]      = i2c.Data;
    }
  } //EEPROM
} //namespace
