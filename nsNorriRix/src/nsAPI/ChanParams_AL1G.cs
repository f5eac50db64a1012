namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Channel parameters of the AL1G family (AL1G, AL1G_D, AL500, AL81G_LG); the board uses only
	/// the shared ChanParams fields.
	/// </summary>
	public class ChanParams_AL1G : ChanParams
	{
		public ChanParams_AL1G()
		{
		}

		public ChanParams_AL1G(ChanParams_AL1G c) : base(c)
		{
		}

		public override object Clone()
		{
			return new ChanParams_AL1G(this);
		}
	}
}
