/*
 * Adds gain fields to the channel settings; Clone copies them through the copy constructor, which
 * also gives the copy its own TGC.
 */
using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Summary description for ChanParams_AL8xGT.
	/// </summary>
	[Serializable]
	public class ChanParams_AL8xGT : ChanParams
	{
		public bool	UsedBGain;
		public int StepGain;
		public int FineGain;

		public ChanParams_AL8xGT()
		{
		}
		public ChanParams_AL8xGT(ChanParams_AL8xGT c) : base(c)
		{
			UsedBGain = c.UsedBGain;
			StepGain = c.StepGain;
			FineGain = c.FineGain;
		}
		public virtual object Clone()
		{
			return new ChanParams_AL8xGT(this);
		}

	}
}
