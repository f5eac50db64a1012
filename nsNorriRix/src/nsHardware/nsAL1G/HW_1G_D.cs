using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL8xGT;
using nsNorriRix.nsHardware.nsAL1G;


namespace nsNorriRix.nsHardware.nsAL1G
{
    /// <summary>
    /// Handles HW Access to the 1G_D board.
    /// 
    /// This class extends the nsNorriRix.nsHardware.nsAL1G.HW_1G class by creating its own FPGA Device Driver.
    /// 
    /// It specializes the HW_1G class for nsNorriRix.nsHardware.nsAL1G.FPGA_1G_D FPGA Device Driver.
    /// </summary>

    public class HW_1G_D : HW_1G
    {
        #region Data Members

        /// <summary>
        /// Reference to the Device driver opened with nsNorriRix.nsHardware.nsAL1G.FPGA_1G_D which exposes the hardware access methods.
        /// </summary>
        public FPGA_1G_D AL1G_FPGA_D;

        #endregion
        #region Construction

        /// <summary>
        /// Class Constructor.  This constructor opens the given BoardNumber for nsNorriRix.nsHardware.nsAL1G.FPGA_1G_D without loading the firmware and configures the hardware without performing a calibration sequence, as this requires a command from the user.
        /// </summary>
        public HW_1G_D(long BoardNumber)
            : this(BoardNumber, false)
            {

            }

        /// <summary>
        /// Class Constructor.  This constructor opens the given BoardNumber for nsNorriRix.nsHardware.nsAL1G.FPGA_1G_D and optionally loads the firmware and configures the hardware without performing a calibration sequence, as this requires a command from the user.
        /// </summary>
        public HW_1G_D(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
            {
            }

        /// <summary>
        /// This is called from the base constructor, before this class's constructor body runs. It
        /// sets both AL1G_FPGA_D and the base FPGA field to the same driver.
        /// </summary>
        protected override void CreateFPGA(long BoardNumber, bool LoadRBF )
            {
            AL1G_FPGA_D = new FPGA_1G_D(BoardNumber,LoadRBF);
            FPGA = AL1G_FPGA_D;
            }
        #endregion
    }
}
