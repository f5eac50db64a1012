using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// A DAC reached through an FPGA data register and its busy flag.
	/// </summary>
	[Serializable]
	public class RegDAC : IRegDAC
	{
		private TRegister data;
		private TRegister busy;

		public RegDAC(TRegister Data, TRegister Busy)
		{
			data = Data;
			busy = Busy;
		}

		public bool Busy { get { return busy.Get() != 0; } }
		public ushort Data { get { return (ushort)data.Get(); } set { data.Set(value); } }
	}
}
