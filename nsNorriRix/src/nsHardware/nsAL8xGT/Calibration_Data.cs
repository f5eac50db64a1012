/*
 * Holds a board's identity fields, feature bits and per-input-range calibration for four channel
 * sets, and converts them to and from an EEPROM byte image with little-endian fields.
 * FromEEPROMArray reads the header, takes the feature bits from the image's last eight bytes and
 * then reads the range table; a missing or invalid range table swaps in four fixed factory ranges.
 * ToEEPROMArray writes the same layout into a 0x2000-byte image pre-filled with 0xFF, and the Get
 * methods find a range's calibration by its input range value.
 */
using System;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
  public class Calibration_Data  
  {
    #region Public Member Variables

    /// <summary>
    /// Only the NumRanges constructor allocates this; FromEEPROMArray never sets it, so it stays
    /// null for an object built from data.
    /// </summary>
    public bool[] calibrate;

    public byte 		eepromFormat;
    /// <summary>
    /// Allocated inline so both constructors have four bytes ready before any header parse.
    /// </summary>
    public byte[]   brdType = new byte[4];
    public int 		  serialNumber;
    public byte 		pcBoardRevision;
    public byte 		assemblyRevision;
    public byte 		epldRevision;
    public ushort		customerNumber;
    public byte 		componentRevision;
    public int		  subBoardType;
    public int[]    InputRanges;
    public Calibration[]   ChanA;
    public Calibration[]   ChanB;
    public Calibration[]   InterleaveChanA;
    public Calibration[]   InterleaveChanB;
    public bool     DefaultedCalibration;
    public byte[]   FeatureBits;


    #endregion

    #region Constructors
    /// <summary>
    /// Starts an empty set with NumRanges slots per channel array and all feature bits at 0xFF;
    /// eepromFormat stays 0, so ToEEPROMArray accepts it.
    /// </summary>
    public Calibration_Data(int NumRanges)
    {
      calibrate         = new Boolean[NumRanges];

      ChanA             = new Calibration[NumRanges];
      ChanB             = new Calibration[NumRanges];
      InterleaveChanA   = new Calibration[NumRanges];
      InterleaveChanB   = new Calibration[NumRanges];
      InputRanges       = new int[NumRanges];
      FeatureBits       = new byte[8];
      for(int i = 0; i < FeatureBits.Length; i++)
        FeatureBits[i]  = 0xFF;
    }

    public Calibration_Data(byte[] Data)
    {
      this.FromEEPROMArray(Data);
    } 
    #endregion

    #region Strongly Typed Gets/Sets for ushort and int types with Binary EEPROM Data Array
    public static ushort shortFromArray(int i, byte[] data)
    { 
      // Little-endian: data[i] = 0x34 and data[i+1] = 0x12 give 0x1234.
      return (ushort)(data[i] + (data[i+1] << 8));
    }

    public static int intFromArray(int i, byte[] data)
    { 
      // Little-endian four bytes; a top byte of 0x80 or more makes the result negative.
      return (int)(data[i] + (data[i+1] << 8) + (data[i+2] << 16) + (data[i+3] << 24));
    }

    public static void shortToArray(ushort v, int i, byte[] data)
    {
      data[i]   = (byte)((v)       & 0xFF);
      data[i+1] = (byte)((v >> 8) & 0xFF);
    } 

    public static void intToArray(int v, int i, byte[] data)
    {
      data[i]   = (byte)( v        & 0xFF);
      data[i+1] = (byte)((v >> 8)  & 0xFF);
      data[i+2] = (byte)((v >> 16) & 0xFF);
      data[i+3] = (byte)((v >> 24) & 0xFF);
    }

    public static void intToArrayBigEndian(int v, int i, byte[] data)
    {
      // Most significant byte first: 0x01020304 is stored as 01 02 03 04 starting at i.
      data[i+3] = (byte)( v        & 0xFF);
      data[i+2] = (byte)((v >> 8)  & 0xFF);
      data[i+1] = (byte)((v >> 16) & 0xFF);
      data[i]   = (byte)((v >> 24) & 0xFF);
    }
    #endregion

    #region Public Methods
    public void FromEEPROMArray(byte[] data)
    {
      eepromFormat = (data[0]);

      // Only formats 0 and 255 are accepted; with 255 the header bytes 1 to 15 are skipped and the
      // identity fields keep their current values.
      if(eepromFormat != 0 && eepromFormat != 255)
        throw new System.ApplicationException("Unknown eepromFormat");

      FeatureBits       = new byte[8];

      if(eepromFormat == 0)
      {
        brdType[0]        = data[ 1];
        brdType[1]        = data[ 2];
        brdType[2]        = data[ 3];
        brdType[3]        = data[ 4];
        serialNumber      = intFromArray(5, data);
        pcBoardRevision   = (byte)(data[ 9]);
        assemblyRevision  = (byte)(data[10]);
        epldRevision      = (byte)(data[11]);
        customerNumber    = shortFromArray(12, data);
        // A stored 0xFF reads back as revision 0.
        componentRevision = data[15] == 0xFF ? (byte)0 : (byte)(data[15]);
      }

      // Feature bits come from the last eight bytes of data whatever its length or format.
      for(int i = 0 ; i < FeatureBits.Length; i++)
        FeatureBits[i]  = data[data.Length - FeatureBits.Length + i];

      int numRange = 0;
      try
      {
        // The range count is the word at offset 16; 0xFFFF makes GetRomUShort throw, and 0 or 255
        // also select the defaults. The bare catch also turns an array too short to hold this word
        // into defaults.
        numRange          = GetRomUShort(16, data);
        if(numRange == 0 || numRange == 255)
          DefaultedCalibration = true;
        else
          DefaultedCalibration = false;
      }
      catch
      {
        DefaultedCalibration = true;
      }

      if(!DefaultedCalibration)
      {
        try
        {
          ChanA 	          = new Calibration[numRange];
          ChanB             = new Calibration[numRange];
          InterleaveChanA   = new Calibration[numRange];
          InterleaveChanB   = new Calibration[numRange];
          // Word 18 gives the words per range, doubled here to a byte stride; each range block
          // starts at 20 + i * stride. With the 17 words ToEEPROMArray writes, the stride is 34,
          // so range 1 starts at 54 and its ChanA gain is at 56.
          int rangeDataSize = 2 * GetRomUShort(18, data);

          InputRanges       = new int[numRange];
          for(int i = 0; i < numRange; i++)
          {
            InputRanges[i]     = GetRomUShort(20 +000 + i * rangeDataSize, data);
            ChanA[i].Gain      = GetRomUShort(22 +000 + i * rangeDataSize, data);
            ChanA[i].StepGain  = GetRomUShort(24 +000 + i * rangeDataSize, data);
            ChanA[i].In_Offset = GetRomUShort(26 +000 + i * rangeDataSize, data);
            ChanA[i].AD_Offset = GetRomUShort(28 +000 + i * rangeDataSize, data);

            ChanB[i].Gain      = GetRomUShort(30 +000 + i * rangeDataSize, data);
            ChanB[i].StepGain  = GetRomUShort(32 +000 + i * rangeDataSize, data);
            ChanB[i].In_Offset = GetRomUShort(34 +000 + i * rangeDataSize, data);
            ChanB[i].AD_Offset = GetRomUShort(36 +000 + i * rangeDataSize, data);

            InterleaveChanA[i].Gain      = GetRomUShort(38 +000 + i * rangeDataSize, data);
            InterleaveChanA[i].StepGain  = GetRomUShort(40 +000 + i * rangeDataSize, data);
            InterleaveChanA[i].In_Offset = GetRomUShort(42 +000 + i * rangeDataSize, data);
            InterleaveChanA[i].AD_Offset = GetRomUShort(44 +000 + i * rangeDataSize, data);

            InterleaveChanB[i].Gain      = GetRomUShort(46 +000 + i * rangeDataSize, data);
            InterleaveChanB[i].StepGain  = GetRomUShort(48 +000 + i * rangeDataSize, data);
            InterleaveChanB[i].In_Offset = GetRomUShort(50 +000 + i * rangeDataSize, data);
            InterleaveChanB[i].AD_Offset = GetRomUShort(52 +000 + i * rangeDataSize, data);
          }
        }
        catch(System.ApplicationException)
        {
          DefaultedCalibration = true;
        } 
      }

      // The fallback gives four ranges of 2000, 1000, 500 and 250 with fixed values per channel
      // set, so lookups by those ranges succeed.
      if(DefaultedCalibration)
      {
        /*----- Factory fall back values for older boards with missing calibrations -----*/
        InputRanges               = new int[4];
        InputRanges[0] = 2000;
        InputRanges[1] = 1000;
        InputRanges[2] = 500;
        InputRanges[3] = 250;

        ChanA                     = new Calibration[InputRanges.Length];
        ChanB                     = new Calibration[InputRanges.Length];
        InterleaveChanA           = new Calibration[InputRanges.Length];
        InterleaveChanB           = new Calibration[InputRanges.Length];

        ChanA[0]         = new Calibration(2000, 8,     1227,  2048);
        ChanA[1]         = new Calibration(2000, 16,    1227,  2048);
        ChanA[2]         = new Calibration( 381, 13,     485,  2047);
        ChanA[3]         = new Calibration(2600, 28,    1227,  2048);

        ChanB[0]         = new Calibration(2000, 8,     1209,  2048);
        ChanB[1]         = new Calibration(2000, 16,    1209,  2048);
        ChanB[2]         = new Calibration(2200, 22,    1209,  2048);
        ChanB[3]         = new Calibration(2600, 28,    1209,  2048);

        InterleaveChanA[0]         = new Calibration(2000, 8,     1227,  2048);
        InterleaveChanA[1]         = new Calibration(2000, 16,    1227,  2048);
        InterleaveChanA[2]         = new Calibration( 381, 13,     485,  2047);
        InterleaveChanA[3]         = new Calibration(2600, 28,    1227,  2048);

        InterleaveChanB[0]         = new Calibration(2000, 8,     1209,  2048);
        InterleaveChanB[1]         = new Calibration(2000, 16,    1209,  2048);
        InterleaveChanB[2]         = new Calibration( 381, 13,     485,  2047);
        InterleaveChanB[3]         = new Calibration(2600, 28,    1209,  2048);
      }
    }

    public byte[] ToEEPROMArray()
    {
      // Unwritten bytes, including offset 14 and everything between the range table and the
      // feature bits, stay 0xFF.
      byte[] array = new byte[0x2000];

      for(int i = 0; i < array.Length; i++)
        array[i] = 0xFF;

      // Only format 0 can be written, matching the one format whose header FromEEPROMArray reads
      // back.
      if(eepromFormat != 0)
        throw new System.ApplicationException("Unknown eepromFormat");

      array[0]        = eepromFormat;
      array[1]      = brdType[0];
      array[2]      = brdType[1];
      array[3]      = brdType[2];
      array[4]      = brdType[3];
      intToArray(serialNumber,    5, array);
      array[9]      = pcBoardRevision;
      array[10]     = assemblyRevision;
      array[11]     = epldRevision;
      shortToArray(customerNumber, 12, array);
      array[15]     = componentRevision;

      shortToArray((ushort)InputRanges.Length, 16, array);
      // 17 words per range: the range value plus four words for each of the four channel sets,
      // then doubled to a 34-byte stride for the offsets.
      ushort rangeDataSize = 17;
      shortToArray(rangeDataSize, 18, array);
      rangeDataSize *= 2;

      // ChanA and the other channel arrays must have at least InputRanges.Length entries or this
      // throws IndexOutOfRangeException.
      for(int i = 0; i < InputRanges.Length; i++)
      {
        shortToArray((ushort)InputRanges[i],  20 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanA[i].Gain,           22 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanA[i].StepGain,       24 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanA[i].In_Offset,      26 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanA[i].AD_Offset,      28 + 0x000 + i * rangeDataSize, array);

        shortToArray(ChanB[i].Gain,           30 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanB[i].StepGain,       32 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanB[i].In_Offset,      34 + 0x000 + i * rangeDataSize, array);
        shortToArray(ChanB[i].AD_Offset,      36 + 0x000 + i * rangeDataSize, array);

        shortToArray(InterleaveChanA[i].Gain, 38 + 0x000 + i * rangeDataSize, array);
        shortToArray(InterleaveChanA[i].StepGain,40 + 0x000 + i*rangeDataSize, array);
        shortToArray(InterleaveChanA[i].In_Offset, 42+0x000 + i * rangeDataSize, array);
        shortToArray(InterleaveChanA[i].AD_Offset,44 + 0x000 + i*rangeDataSize, array);

        shortToArray(InterleaveChanB[i].Gain,  46 + 0x000 + i*rangeDataSize, array);
        shortToArray(InterleaveChanB[i].StepGain,48+ 0x000+i*rangeDataSize, array);
        shortToArray( InterleaveChanB[i].In_Offset,50 + 0x000+i*rangeDataSize, array);
        shortToArray(InterleaveChanB[i].AD_Offset,52  + 0x000+i*rangeDataSize, array);
      }

      // Feature bits fill the last eight bytes, 0x1FF8 to 0x1FFF, where FromEEPROMArray reads them
      // back.
      for(int i = 0 ; i < FeatureBits.Length; i++)
        array[array.Length - FeatureBits.Length + i]  = FeatureBits[i];

      return array;
    }
    public Calibration GetChanA(int InputRange)
    {
      // Linear search on the range value; with the defaults, 500 returns ChanA[2]. The first match
      // wins if a value repeats, and a missing value throws.
      for(int i = 0; i < InputRanges.Length; i++)
      {
        if(InputRange == InputRanges[i])
          return ChanA[i];
      }
      throw new System.ApplicationException("Invalid InputRange");
    }
    public Calibration GetChanB(int InputRange)
    {
      for(int i = 0; i < InputRanges.Length; i++)
      {
        if(InputRange == InputRanges[i])
          return ChanB[i];
      }
      throw new System.ApplicationException("Invalid InputRange");
    }
    public Calibration GetInterleaveChanA(int InputRange)
    {
      for(int i = 0; i < InputRanges.Length; i++)
      {
        if(InputRange == InputRanges[i])
          return InterleaveChanA[i];
      }
      throw new System.ApplicationException("Invalid InputRange");
    }
    public Calibration GetInterleaveChanB(int InputRange)
    {
      for(int i = 0; i < InputRanges.Length; i++)
      {
        if(InputRange == InputRanges[i])
          return InterleaveChanB[i];
      }
      throw new System.ApplicationException("Invalid InputRange");
    }
    #endregion

    #region Private Methods
    private ushort GetRomUShort(int address, byte[] data)
    {
      // Little-endian word; 0xFFFF is treated as invalid and throws, which FromEEPROMArray uses as
      // its signal to fall back to default calibration.
      ushort value = (ushort)(data[address] | data[address+1] << 8);
    
      if(value == 65535)
        throw new System.ApplicationException("Invalid Calibration Value at address " + address.ToString());
    
      return value;
    }
    #endregion
    }
}
