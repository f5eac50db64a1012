using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// Summary description for HW_4108_C.
	/// </summary>
	public class HW_4108_C : nsNorriRix.nsHardware.nsAL4108.HW_4108
	{
        /// <summary>
        /// Provides typed access to the FPGA object.
        /// </summary>
        public FPGA_4108_C AL4108_FPGA_C=null;

        #region Constructors
        /// <summary>
        /// Defaults LoadRBF to true, so this constructor always downloads the firmware image.
        /// </summary>
        public HW_4108_C(long BoardNumber):
            	this(BoardNumber,true)
        {
        }

        public HW_4108_C(long BoardNumber, bool LoadRBF):
            base(BoardNumber, LoadRBF)
        {
        }

        #endregion

        /// <summary>
        /// Builds an instance on the FPGA object.
        /// </summary>
        /// <param name="BoardNumber"></param>
        /// <param name="LoadRBF"></param>
        protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            // AL4108_FPGA_C stays null until the base constructor calls CreateFPGA.
            AL4108_FPGA_C=new FPGA_4108_C(BoardNumber,LoadRBF);
            FPGA = AL4108_FPGA_C;
        }
    }
}
