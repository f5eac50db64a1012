#region Using directives

using System;

#endregion

namespace nsNorriRix.nsHardware.SupportHW
{

  #region EEPROM93CS56
  /// <summary>
  /// Exception specific to the EEPROM 93CS56
  /// </summary>
  public class exEEPROM93CS56 : ApplicationException
  {
    public exEEPROM93CS56() : base("Unknown EEPROM 93CS56 Exception") {}
    public exEEPROM93CS56(string s) : base(s) {}

  }

  /// <summary>
  /// Class declaration to work with EEPROM 93CS56 chips.
  /// </summary>
  [Serializable()]
  public class EEPROM_93CS56
  {
    /// <summary>
    /// Mirrors the whole 256-byte chip. The constructor reads the chip immediately, so creating
    /// this object accesses the hardware.
    /// </summary>
    public byte[] Data;
    public const int EEPROM_SIZE = 256;

    protected ISerialEEProm regs;

    public EEPROM_93CS56(ISerialEEProm regs)
    {
      this.regs = regs;
      Data = new byte[EEPROM_SIZE];

      Read();
    }

    /// <summary>
    /// Waits by reading UPCLK x times, so the pause depends on register access time, not on a
    /// clock.
    /// </summary>
    private void delay(int x)
    {
      for (int i = 0; i < x; i++) {
        byte delaybyte = regs.UPCLK;
      }
    }

    /// <summary>
    /// Copies the given array into Data
    /// </summary>
    public void SetData(byte[] Data)
    {
      // The array is copied, not kept, so later changes by the caller do not reach Data.
      if (Data.Length != EEPROM_SIZE)
        throw new exEEPROM93CS56("Data Array is different size than the EEPROM size.");
      for (int i = 0; i < EEPROM_SIZE; i++)
        this.Data[i] = Data[i];
    }

    /// <summary>
    /// Shifts 8 bits from the EEPROM chip
    /// </summary>
    private byte shift_from_EEPROM()
    {
      // Bits arrive MSB first and are sampled after the clock returns low.
      byte r = 0;
      for (byte i = 8; i > 0; i--) {
        // Sender Transitions low to high.
        // skip the low and read on the high.
        // then go low again.
        regs.UPCLK = 0;
        delay(100);
        regs.UPCLK = 1;
        delay(100);
        regs.UPCLK = 0;
        delay(100);
        r = (byte)(r << 1);
        if (regs.UPDATA != 0)
          r |= 1;
      }
      return r;
    }

    /// <summary>
    /// shifts the data over to the EEPROM chip.  You need to ensure that count is
    /// correct or the first bits will be discarded.
    /// </summary>
    /// <param name="data">16 bit data. for bit count messages right just padd the left end with 0s</param>
    /// <param name="count">the number of bits to shift over</param>
    private void shift_to_EEPROM(ushort data, int count)
    {
      for (int i = count; i > 0; i--) {
        // set the next bit high or low.
        regs.UPDRIVE = (byte)(((data & (1 << (i - 1))) == 0) ? 0 : 1);
        // the chip shifts an in and out bit each time.
        // to stay easily syncd we pulse the clock high and low.
        regs.UPCLK = 0;
        delay(100);
        regs.UPCLK = 1;
        delay(100);
        regs.UPCLK = 0;
        delay(100);
      }
    }

    private void Read()
    {
      // transition cs low then high
      regs.UPCS = 0;
      delay(100);
      regs.UPCS = 1;
      delay(100);
      // One command followed by continuous clocking reads all Data.Length bytes in sequence.
      shift_to_EEPROM(0x600, 11);
      // load all the data.
      for (int i = 0; i < Data.Length; i++) {
        Data[i] = shift_from_EEPROM();
      }
      // done.  leave cs low.
      regs.UPCS = 0;
      delay(100);
    }
    #region TestCode
    public void Write()
    {
      // enable the writing and chip select pin
      regs.UPEN = 1;
      regs.UPCS = 1;
      delay(100);
      // invoke erase mode
      shift_to_EEPROM(0x4C0, 11);
      // taking the cs pin low allows the chip to complete its command!
      // failure to do this leaves the chip unable to perform any functions.
      regs.UPCS = 0;
      delay(100);

      // write the info back
      for (int i = 0; i < Data.Length / 2; i++) {
        // Each pass writes one 16-bit word, so 128 passes cover 256 bytes. Since i stays below
        // 128, it fits in the low bits left clear in 0x500.
        regs.UPCS = 1;
        delay(100);
        // tell the chip were doing the write bit.@ this addr
        shift_to_EEPROM((ushort)(0x500 | i), 11);
        // Shift our data in MSB first
        ushort towrite = (ushort)((Data[2 * i] << 8) | (Data[2 * i + 1]));
        // High byte first: Data[0]=0x12 and Data[1]=0x34 are sent as 0x1234.
        shift_to_EEPROM(towrite, 16);
        // exit writing mode, go to look at the chip for completion
        regs.UPCS = 0;
        delay(100);
        regs.UPDRIVE = 1;
        delay(100);
        regs.UPCS = 1;
        while (regs.UPDATA == 0)
          delay(100);
        regs.UPCS = 0;
        delay(100);
      }

      regs.UPCS = 1;
      delay(100);
      shift_to_EEPROM(0x400, 11);
      regs.UPDRIVE = 1;
      regs.UPCS = 0;
      delay(100);
      // disable the write functions and leave cs low (according to manual)
      regs.UPEN = 0;
    }
    #endregion
  }
  #endregion
}
