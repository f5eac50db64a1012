/*
 * Holds one channel's input settings and its TGC. The default constructor sets both offsets and
 * the threshold to 2048. The copy constructor copies every field and builds a new TGC from the
 * source's. The TGC property hands out and replaces _tgc itself.
 */
using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Summary description for ChanParams.
	/// </summary>
	[Serializable]
	public abstract class ChanParams : ITGC
	{
		public int InputRange, ADOffset;
		public bool Term50Ohm;
		public bool ACCoupled;
		public int Source;
		public int InputRangeDirect;
		public short InputOffset;
		public short VideoBalance;
		public int SignalThreshold;
		public TGC _tgc;

		protected ChanParams()
		{
			InputRange=0;
			ADOffset=0;
			Term50Ohm=false;
			ACCoupled=false;
			Source=0;
			InputRangeDirect=0;
			InputOffset=2048;
			VideoBalance=2048;
			SignalThreshold=2048;
			_tgc = new TGC();
		}

		protected ChanParams(ChanParams c)
		{
			InputRange = c.InputRange;
			ADOffset = c.ADOffset;
			Term50Ohm = c.Term50Ohm;
			ACCoupled = c.ACCoupled;
			Source = c.Source;
			InputRangeDirect = c.InputRangeDirect;
			InputOffset = c.InputOffset;
			VideoBalance = c.VideoBalance;
			SignalThreshold = c.SignalThreshold;
			_tgc = new TGC(c._tgc);
		}

		#region ITGC Members

		public TGC TGC
		{
			get
			{
				return _tgc;
			}
			set
			{
				_tgc = value;
			}
		}

		#endregion
	}
}
