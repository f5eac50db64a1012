/*
 * Acquisition parameters for the AL500, which keep all AL1G behaviour and clone through the copy
 * constructor.
 */
namespace nsNorriRix.nsHardware
{
	using nsNorriRix.nsHardware.SupportHW;

	public class AcqParams_AL500:AcqParams_AL1G
	{
		public AcqParams_AL500(IProcessingCaps pc):base(pc){}
		public AcqParams_AL500(AcqParams_AL500 ap):base(ap){}

		public override object Clone()
		{
			return new AcqParams_AL500(this);
		}
	}
}
