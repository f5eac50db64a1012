/*
 * Opens the linear-gate board variant with its own FPGA type, loading the RBF by default, and
 * rejects any board whose EEPROM feature map lacks LinearGates.
 */
using nsNorriRix.nsHardware.nsAL1G;

namespace nsNorriRix.nsHardware.nsAL81G_LG
{
    public class HW_81G_LG : HW_1G
    {
        public FPGA_81G_LG AL81G_LG_FPGA;

        public HW_81G_LG(long BoardNumber)
            : this(BoardNumber, true)
        {
        }

        public HW_81G_LG(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
            if (!featureMap.LinearGates)
                throw new exHardware("A/D Board does Not Support LinearGates.");
        }

        /// <summary>
        /// Sets both references to one object, so base code using FPGA drives the same instance as
        /// AL81G_LG_FPGA.
        /// </summary>
        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            AL81G_LG_FPGA = new FPGA_81G_LG(BoardNumber, LoadRBF);

            FPGA = AL81G_LG_FPGA;
        }
    }
}
