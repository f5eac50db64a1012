/*
 * Hardware for the linear-gate AL4108 variant, which refuses boards whose feature map lacks linear
 * gates or whose FPGA subsystem ID is not 1. CreateFPGA stores one FPGA_4108_LG object in both the
 * typed field and the inherited FPGA field.
 */
namespace nsNorriRix.nsHardware.nsAL4108_LG
{
	using nsNorriRix.nsHardware.nsAL4108;

	public class HW_4108_LG:HW_4108
	{
		public FPGA_4108_LG AL4108_LG_FPGA;

		public HW_4108_LG(long BoardNumber):this(BoardNumber,true){}
		public HW_4108_LG(long BoardNumber, bool LoadRBF):base(BoardNumber,LoadRBF)
		{
			if(!this.featureMap.LinearGates || this.FPGA.subSystemID!=1)
				throw new exHardware("A/D Board does Not Support LinearGates.");
		}
	
		override protected void CreateFPGA(long BoardNumber,bool LoadRBF)
		{
			AL4108_LG_FPGA = new FPGA_4108_LG(BoardNumber,LoadRBF);
			FPGA = AL4108_LG_FPGA;
		}
	}
}
