/*
 * Extends FPGA_4108 with a one-byte AMODE register at address 129. It names a configuration tag
 * and an embedded RBF resource, both of which stay the same whatever the device ID. By default the
 * constructor loads the RBF file.
 */
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108
{
    [System.Serializable()]
    public class FPGA_4108_C : FPGA_4108
    {
      protected TRegister _AMODE;
      public byte AMODE
      {
        get { return (byte)_AMODE.Get(); }
        set { _AMODE.Set(value); }
      }

      public FPGA_4108_C(long BoardNumber): this(BoardNumber, true){}
      public FPGA_4108_C(long BoardNumber, bool LoadRBF)
        : base(BoardNumber, LoadRBF)
      {
      }

      protected override void SetupRegisters()
      {
        base.SetupRegisters();
        // Base registers are set up first, then the AMODE register on the same handle P.
        _AMODE = new nsNorriRix.nsHardware.SupportHW.TRegister(P, 129, nsNorriRix.nsHardware.SupportHW.eREG_SIZE.RBW_BYTE, 0x3F, 0);
      }

      protected override string ConfigTagName(ushort DeviceID)
      {
        return "AL4108_C_RBFFileName";
      }

      protected override string RBFResourceName(ushort DeviceID)
      {
        return "nsNorriRix.RBF_Files.al4108_c_0_2_f.rbf";
      }

    }
}
