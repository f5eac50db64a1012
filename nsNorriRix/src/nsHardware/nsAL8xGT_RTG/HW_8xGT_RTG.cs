using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL8xGT;


namespace nsNorriRix.nsHardware.nsAL8xGT_RTG
{
    /// <summary>
    /// Handles HW Access to the 8xGT RTG board.
    /// 
    /// This class extends the nsNorriRix.nsHardware.nsAL8xGT.HW_8xGT class by creating its own FPGA Device Driver.
    /// 
    /// It specializes the HW_8xGT class for nsNorriRix.nsHardware.nsAL8xGT_RTG.FPGA_8xGT_RTG FPGA Device Driver.
    /// </summary>

    public class HW_8xGT_RTG : nsNorriRix.nsHardware.nsAL8xGT.HW_8xGT
    {
        #region Data Members

        /// <summary>
        /// Reference to the Device driver opened with nsNorriRix.nsHardware.nsAL8xGT_RTG.FPGA_8xGT_RTG which exposes the hardware access methods. This reference is also held as HW_8xGT.FPGA.
        /// </summary>
        public FPGA_8xGT_RTG AL8xGT_FPGA_RTG;

        #endregion
        #region Construction

        /// <summary>
        /// Class Constructor.  This constructor opens the given BoardNumber for nsNorriRix.nsHardware.nsAL8xGT_RTG.FPGA_8xGT_RTG and attempts to load the nsNorriRix.nsHardware.SupportHW.ADC08D1520 or DC08D1500 firmware and configures the hardware without performing a calibration sequence, as this requires a command from the user.
        /// </summary>
        /// 
        /// <remarks>This constructor implies that the nsNorriRix.nsHardware.nsAL8xGT_RTG.FPGA_8xGT_RTG device driver is loading the firmware update with each reset of the board.</remarks>
        public HW_8xGT_RTG(long BoardNumber)
            : this(BoardNumber, true, false)
            {

            }

        /// <summary>
        /// Class Constructor.  This constructor opens the given BoardNumber for nsNorriRix.nsHardware.nsAL8xGT_RTG.FPGA_8xGT_RTG and optionally loads the nsNorriRix.nsHardware.SupportHW.ADC08D1520 or DC08D1500 firmware and configures the hardware without performing a calibration sequence, as this requires a command from the user.
        /// </summary>
        public HW_8xGT_RTG(long BoardNumber, bool LoadRBF, bool HighSpeed)
            : base( BoardNumber,  LoadRBF,  HighSpeed)
            {
            }

        /// <summary>
        /// This is called from the base constructor before this class's constructor body runs. The
        /// same driver is also stored in the base FPGA field.
        /// </summary>
        protected override void CreateFPGA(long BoardNumber, bool LoadRBF, bool HighSpeed)
            {
            AL8xGT_FPGA_RTG = new FPGA_8xGT_RTG(BoardNumber,LoadRBF,HighSpeed);
            FPGA = (nsAL8xGT.FPGA_8xGT)(AL8xGT_FPGA_RTG);
            }
        #endregion
    }
}
