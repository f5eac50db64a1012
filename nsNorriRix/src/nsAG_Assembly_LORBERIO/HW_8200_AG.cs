/*
 * Extends the 8200 board wrapper with an AG-capable FPGA. The base constructor calls the
 * overridden CreateFPGA, which builds one FPGA_8200_AG and stores it in all three FPGA fields. The
 * constructor then turns on power and both AG channels, zeroes their peak and TOF values and
 * rectification, and turns on direct data.
 */
using nsNorriRix.nsHardware.nsAL8200;

namespace nsAG_Assembly_LORBERIO
{
	/// <summary>
	/// Summary description for HW_8200_AG.
	/// </summary>
	public class HW_8200_AG : HW_8200
	{
		// FPGA
		public FPGA_8200_AG	AL8200_FPGA_AG;

		public HW_8200_AG(long BoardNumber) : this(BoardNumber, true)
		{
		}
		/// <summary>
		/// The base constructor has already run CreateFPGA, so AL8200_FPGA_AG is set before these
		/// register writes.
		/// </summary>
		public HW_8200_AG(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
			AL8200_FPGA_AG.AG_POWER = 1;
			AL8200_FPGA_AG.AG0_ENABLE = 1;
      AL8200_FPGA_AG.AG0_PEAKVAL = 0;
      AL8200_FPGA_AG.AG0_TOFVAL = 0;
      AL8200_FPGA_AG.AG1_ENABLE = 1;
      AL8200_FPGA_AG.AG1_PEAKVAL = 0;
      AL8200_FPGA_AG.AG1_TOFVAL = 0;
      AL8200_FPGA_AG.AG_AGRECTIFICATION = 0;
      AL8200_FPGA_AG.AG_WFRECTIFICATION = 0;
      AL8200_FPGA_AG.AG_DIRECTDATA = 1;

		}

		protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
		{
			AL8200_FPGA_AG = new FPGA_8200_AG(BoardNumber, LoadRBF);
			AL8200_FPGA = AL8200_FPGA_AG;
			FPGA = AL8200_FPGA_AG;
		}

	}
}
