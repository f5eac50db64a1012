/*
 * Swaps in an 8200 FPGA. The overridden CreateFPGA, called from the base constructor, stores the
 * new object as both AL8200_FPGA and FPGA, so the base setup drives it. Here the one-argument
 * constructor loads the RBF by default.
 */
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL212;
namespace nsNorriRix.nsHardware.nsAL8200
{
	/// <summary>
	/// Summary description for FPGA_212.
	/// </summary>
	public class HW_8200 : HW_212
	{
		// FPGA
		public FPGA_8200 AL8200_FPGA;
		public HW_8200(long BoardNumber) : this(BoardNumber, true)
		{
		}
		public HW_8200(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
		}
		public HW_8200(long BoardNumber, bool LoadRBF, eBaseRate_AL212 rate) : base(BoardNumber, LoadRBF, rate)
		{
		}
		protected override void CreateFPGA(long BoardNumber, bool LoadRBF)
		{
			AL8200_FPGA = new FPGA_8200(BoardNumber, LoadRBF);
			FPGA = AL8200_FPGA;
		}
	}
}
