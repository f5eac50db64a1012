/*
 * Ties the AL1G board class to HW_1G_D hardware, keeping one object both in its own typed field
 * and in the inherited hardware field.
 */
namespace nsNorriRix.nsHardware.nsAL1G
{
	public class AL1G_D:AL1G
	{
		public HW_1G_D AL1G_D_hardware;

		public AL1G_D(long BoardNumber) : this(BoardNumber,true){}
		public AL1G_D(long BoardNumber,bool LoadRBF):base(BoardNumber,LoadRBF){}

		override protected void CreateHardware(long BoardNumber,bool LoadRBF)
		{
			AL1G_D_hardware = new HW_1G_D(BoardNumber,LoadRBF);
			hardware = AL1G_D_hardware;
		}
	}
}
