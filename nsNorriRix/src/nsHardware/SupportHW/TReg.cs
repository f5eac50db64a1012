/*
 * Gives typed access to a bit field inside an 8-, 16- or 32-bit register reached through an
 * ISizedRegister at a fixed address. Get reads the register at its size, masks and right-shifts it
 * and caches the result in Value; Set writes either the whole truncated value or, for the RBW
 * sizes, merges the shifted value into the masked bits of a freshly read register. Passing the
 * same AutoResetEvent to several registers makes their accesses exclusive of each other; it must
 * start signaled, or the first call waits two seconds and throws. The helper subclasses fix size,
 * mask and shift for common widths.
 */
using System;
using System.Threading;

namespace nsNorriRix.nsHardware.SupportHW
{
  public class exRegister : exHardware
  {
    public exRegister() : base("General Register Exception") {}
    public exRegister(string s) : base(s) {}
  }
  [Serializable()]
  public class TRegister:IRegister
  {
    #region Private Class Variables
    private int         Address;              //Address of the device
    private ISizedRegister SR;
    private eREG_SIZE   Size;
    private uint        Value;                //value of the reg//masked
    private uint        Mask;                 //position of bits within this register
    private int         Shift;    //Must shift unsigned value RIGHT by this much before comparrison.
    /// <summary>
    /// Null disables locking; when set, Get and Set each wait on it and signal it again in their
    /// finally blocks.
    /// </summary>
    private AutoResetEvent waitMutex; 
    #endregion

    #region Constructors
    /// <summary>
    /// Chains with a null event, so this register does no locking.
    /// </summary>
    public TRegister(ISizedRegister sr, int a, eREG_SIZE s, uint M, int S) 
            : this(null, sr, a, s, M, S){}
    public TRegister(AutoResetEvent Mutex, ISizedRegister sr, int a, eREG_SIZE s, uint M, int S)
    {
      waitMutex = Mutex;
      SR        = sr; 
      Address   = a; 
      Size      = s; 
      Mask      = M;
      Shift     = S;
      Value     = 0;
    }   
    #endregion
    #region Public Members
    public uint     Get()
    {
      if(waitMutex != null)
      {
        // Waits up to 2 s for the lock, and Set releases it for the next caller. An exception
        // thrown after this wait still signals the event.
        if(!waitMutex.WaitOne(2000, false))
          throw new System.ApplicationException(
            string.Format("Timeout waiting for Mutex in TRegister.Get, Addr={0:X}", Address));
      }

      uint t;
      try
      {
        switch(Size)
        {
          case eREG_SIZE.RBW_BYTE:
          case eREG_SIZE.BYTE:
            t = (uint) SR.Get_byte(this.Address);
            break;
          case eREG_SIZE.RBW_WORD:
          case eREG_SIZE.WORD:
            t = (uint) SR.Get_ushort(this.Address);
            break;
          case eREG_SIZE.RBW_LONG:
          case eREG_SIZE.LONG:
            t = (uint) SR.Get_uint(this.Address);
            break;
          default:
            t = 0;
            break;
        }

        t &= this.Mask;
        // Example: Mask 0xF0 and Shift 4 with a raw byte 0xAB give 0xA0 >> 4 = 0xA. An
        // unrecognised size yields 0.
        this.Value = (uint)(t >>this.Shift);
      }
      finally
      {
        if(waitMutex != null)
          waitMutex.Set();
      }

      return this.Value;
    }

    public void     Set(uint V)
    {
      if(waitMutex != null)
      {
        if(!waitMutex.WaitOne(2000, false))
          throw new System.ApplicationException(
            string.Format("Timeout waiting for Mutex in TRegister.Set, Addr={0:X}", Address));
      }

      // Value caches V as passed, unshifted and before any truncation or masking.
      this.Value = V & uint.MaxValue;
      try
      {
        switch(Size)
        {
          // Plain sizes write the low bits of V directly and ignore Mask and Shift, replacing the
          // whole register.
          case eREG_SIZE.BYTE:
            SR.Set_byte(this.Address,(byte)(V & 0xFF));
            break;
          case eREG_SIZE.RBW_BYTE:
          {
            uint t = SR.Get_byte(this.Address);
            t &= ~this.Mask;

            // Read-modify-write: clears the field, then ORs in V shifted into place and clipped to
            // Mask, so bits outside Mask keep their current value.
            t |= (V << this.Shift) & this.Mask;

            SR.Set_byte(this.Address,(byte)t);
            break;
          }
          case eREG_SIZE.WORD:
            SR.Set_ushort(this.Address,(ushort)(V & 0xFFFF));
            break;
          case eREG_SIZE.RBW_WORD:
          {
            uint t = SR.Get_ushort(this.Address);
            t &= ~this.Mask;

            // Example: Mask 0x0F00, Shift 8, V = 0x5 and a current word 0x1234 give 0x1034 |
            // 0x0500 = 0x1534.
            t |=(V << this.Shift) & this.Mask;

            SR.Set_ushort(this.Address,(ushort)t);
            break;
          }
          case eREG_SIZE.LONG:
            SR.Set_uint(this.Address,V);
            break;
          case eREG_SIZE.RBW_LONG:
          {
            uint t = SR.Get_uint(this.Address);
            t &= ~this.Mask;

            t |=(V << this.Shift) & this.Mask;

            SR.Set_uint(this.Address,t);
            break;
          }
          default:
            break;
        }
      }
      finally
      {
        if(waitMutex != null)
          waitMutex.Set();
      }
    }

    #endregion
  } //TRegister

  #region Helpers
  /// <summary>
  /// Full-byte register at shift 0, written without reading it first.
  /// </summary>
  [Serializable()]
  public class TRegByte:TRegister
  {
    public TRegByte(ISizedRegister sr, int a) 
            : this(null, sr, a){}
    public TRegByte(AutoResetEvent Mutex, ISizedRegister sr, int a)
            : base(Mutex, sr, a, eREG_SIZE.BYTE,0x000000FF,0)
    {
    }
  }
  [Serializable()]
  public class TRegWord:TRegister
  {
    public TRegWord(ISizedRegister sr, int a) 
          : this(null, sr, a){}
    public TRegWord(AutoResetEvent Mutex, ISizedRegister sr, int a)
          : base(Mutex, sr, a,eREG_SIZE.WORD,0x0000FFFF,0)
    {
    }
  }
  [Serializable()]
  public class TRegLong:TRegister
  {
    public TRegLong(ISizedRegister sr, int a) 
            : this(null, sr, a){}
    public TRegLong(AutoResetEvent Mutex, ISizedRegister sr, int a)
            : base(Mutex, sr, a, eREG_SIZE.LONG,0xFFFFFFFF,0)
    {
    }
  }
  [Serializable()]
  public class TReg3Byte:TRegister
  {
    public TReg3Byte(ISizedRegister sr, int a)
            : this(null, sr, a){}
    /// <summary>
    /// Uses a 32-bit read-modify-write with a 24-bit mask, so Set leaves the top byte as read and
    /// Get returns only the low three bytes.
    /// </summary>
    public TReg3Byte(AutoResetEvent Mutex, ISizedRegister sr, int a)
            : base(Mutex, sr, a, eREG_SIZE.RBW_LONG,0x00FFFFFF,0)
    {
    }
  }
  #endregion
} //namespace
