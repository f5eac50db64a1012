/*
 * Serializable AL8200 channel parameters that reuse the AL212 ones unchanged, with Clone returning
 * a copy-constructed ChanParams_AL8200.
 */
namespace nsNorriRix.nsHardware
{
	using System;

	 
	[Serializable()]
	public class ChanParams_AL8200:ChanParams_AL212
	{
		public ChanParams_AL8200():base(){}
		public ChanParams_AL8200(ChanParams_AL8200 c):base(c){}

		public override object Clone()
		{
			return new ChanParams_AL8200(this);
		}
	}
}
