/*
 * Decodes an eight-byte feature map taken from the tail of a byte array into capability flags. The
 * constructor picks the map by the array's last byte: 1 copies the final eight bytes and marks the
 * map valid, while 0, 0xFF or any other value leaves it invalid. Every feature property checks
 * validMap first, so an invalid map always reports base features: false for each flag, 0 for
 * DefaultPLL and 3 for MinSRD.
 */
using System;
namespace nsNorriRix.nsHardware
{
  public class ALFeatureMap
  {
    //Byte offsets and bit masks of the features in the 8 byte feature map
    private const int   addressLinearGates          =  6;
    private const byte  maskLinearGates             = (0x1 << 0);

    private const int   addressCTG                  =  6;
    private const byte  maskCTG                     = (0x1 << 1);

    private const int   addressRTG                  =  6;
    private const byte  maskRTG                     = (0x1 << 2);

    private const int   addressInterleave           =  5;
    private const byte  maskInterleave              = (0x1 << 0);
    private const int   addressDualChannel          =  5;
    private const byte  maskDualChannel             = (0x1 << 1);
    private const int   addressPLL10                =  5;
    private const byte  maskPLL10                   = (0x1 << 2);
    private const int   addressPLL15                =  5;
    private const byte  maskPLL15                   = (0x1 << 3);
    private const int   addressDefaultPLL           =  4;
    private const byte  maskDefaultPLL              = (0x1 << 4);

    private const int   addressMinSRD               =  5;
    /// <summary>
    /// MinSRD is a two-bit field in bits 4 and 5 of byte 5, moved down by shiftMinSRD before use.
    /// </summary>
    private const byte  maskMinSRD                  = (0x3 << 4); 
    private const byte  shiftMinSRD                 = 4;

    //Class Variables
    private bool        validMap;
    private byte[]      map;

    public ALFeatureMap(byte[] Incomming)
    {
      validMap                                      = false;

      // The last byte of Incomming is the format marker; an empty array throws
      // IndexOutOfRangeException here.
      byte fmapFormat                               = Incomming[Incomming.Length - 1];

      if((fmapFormat == 0) || (fmapFormat == 0xFF))
      {
        //No feature map was found, assume base features
        map                                         = new byte[8];
        
        for(int i = 0; i < map.Length; i++)
          map[i]                                    = 0xFF;

        validMap                                    = false;
        return;
      }

      // A marker other than 0, 0xFF or 1 skips both branches, leaving map null and validMap false,
      // so Map returns null while the feature properties still return base values.
      if(fmapFormat == 1)       //do the processing of a novel feature map
      {
        map                                         = new byte[8];
        // Copies the final eight bytes, so the marker itself lands in map[7]; for a 256-byte input
        // start is 248 and bytes 248 to 255 are copied, while an input shorter than eight bytes
        // gives a negative start and throws.
        int start                                   = Incomming.Length - map.Length;

        for(int i = 0; i < map.Length; i++)
          map[i]                                    = Incomming[start + i];

        validMap                                    = true;
      }
    }
    public bool ValidFearuteMap {get{return validMap;}}
    public byte[] Map {get {return map;}}
    //Class Properties
    public int    MinSRD
    {
      get
      {
        // Example: byte 5 = 0x20 gives (0x20 & 0x30) >> 4 = 2, so this returns 1; field values 0
        // to 3 map to results 3 down to 0.
        if(!validMap) return 3;     //Base features

        int mSRD = (map[addressMinSRD] & maskMinSRD) >> shiftMinSRD;
        return (3 - mSRD);
      }
    }
    public bool   Interleave
      { get {return validMap && (map[addressInterleave] & maskInterleave) == maskInterleave;}}
    public bool   DualChannel
      { get { return validMap && (map[addressDualChannel] & maskDualChannel) == maskDualChannel; } }
    public bool   PLL10
      { get { return validMap && (map[addressPLL10] & maskPLL10) == maskPLL10; } }
    public bool   PLL15
      { get { return validMap && (map[addressPLL15] & maskPLL15) == maskPLL15; } }
    /// <summary>
    /// Unlike the other flags this returns 1 or 0 rather than a bool.
    /// </summary>
    public int   DefaultPLL
    { get { if (validMap && (map[addressDefaultPLL] & maskDefaultPLL) == maskDefaultPLL) return 1; else return 0; } }
    public bool   LinearGates
      { get { return validMap && (map[addressLinearGates] & maskLinearGates) == maskLinearGates; } }
    public bool   CustomThresholdGates
      { get { return validMap && (map[addressCTG] & maskCTG) == maskCTG; } }
    public bool   RelativeThresholdGates
      { get { return validMap && (map[addressRTG] & maskRTG) == maskRTG; } }
  } //class
} //namespace
