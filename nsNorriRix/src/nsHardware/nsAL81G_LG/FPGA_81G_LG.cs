/*
 * Extends the FPGA_1G board class with one extra byte-wide register. It also chooses the
 * configuration tag name and the embedded RBF resource from the device ID, with resources read
 * from the assembly that holds this class.
 */
using System.Reflection;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL81G_LG
{
    public class FPGA_81G_LG : nsNorriRix.nsHardware.nsAL1G.FPGA_1G
    {
        /// <summary>
        /// Stays null until SetupRegisters runs.
        /// </summary>
        protected SupportHW.TRegister _LG_ENCLOGIC;


        public FPGA_81G_LG(long BoardNumber)
            : this(BoardNumber, true)
        {
        }

        public FPGA_81G_LG(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
        }

        #region Properites

        public byte LG_ENCLOGIC
        {
            // Casting to byte keeps only the low 8 bits of Get's result.
            get { return (byte)_LG_ENCLOGIC.Get(); }
            set { _LG_ENCLOGIC.Set(value); }
        }
        #endregion


        protected override void SetupRegisters()
        {
            // Base registers are set up first, then this register is added.
            base.SetupRegisters();
            _LG_ENCLOGIC = new TRegister((ISizedRegister)P, 14, eREG_SIZE.RBW_BYTE, 4, 2);
        }

        protected override string ConfigTagName(ushort DeviceID)
        {
            // Only IDs 0x10A8 and 0x1058 get this tag; every other ID falls through to the second
            // tag.
            if ((DeviceID == 0x10A8) || (DeviceID == 0x1058))
                return "AL1G_LG_RBFFileName";
            else
                return "AL1G4_LG_RBFFileName";
        }

        protected override string RBFResourceName(ushort DeviceID)
        {
            // Uses the same ID test as ConfigTagName, so the tag and the image stay paired.
            if ((DeviceID == 0x10A8) || (DeviceID == 0x1058))
                return "nsLG_Assembly.LORBERIO_Hardware.RBF_Files.al81g_f_0_7_1.rbf";
            else
                return "nsLG_Assembly.LORBERIO_Hardware.RBF_Files.al81g_f_400_0_7_1.rbf";
        }

        protected override System.Reflection.Assembly GetRBFAssembly
        {
            // The resource names above are looked up in this assembly.
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

    }
}
