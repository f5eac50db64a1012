/*
 * Single-channel acquisition parameters that add a clock source and keep ChanParams typed as
 * ChanParams_AL212, both when built new and when copied.
 */
using nsNorriRix.nsHardware;
namespace nsNorriRix.nsAPI
{
	public class AcqParams_AL212 : AcqParams
	{
		public const int NumberChannels = 1;
		
		public enum eClockSource_AL212
		{
			Internal_OutputOff = 0,
			Internal_OutputOn = 1,
			ExternalClock = 2,
			ExternalReference = 3
		};

		public eClockSource_AL212 ClockSource;

		public AcqParams_AL212():base()
		{
			ChanParams = new ChanParams_AL212[NumberChannels];
			for(int i = 0; i < NumberChannels; i++)
				ChanParams[i] = new ChanParams_AL212();
		}
		public AcqParams_AL212(AcqParams_AL212 ap):base(ap)
		{
			lock(ap)
			{
				// Replaces the array the base copy built with NumberChannels typed entries; each
				// source entry's Clone must return a ChanParams_AL212, or the cast throws.
				ChanParams = new ChanParams_AL212[NumberChannels];
				for(int i = 0; i < NumberChannels; i++)
					ChanParams[i] = (ChanParams_AL212)ap.ChanParams[i].Clone();

				ClockSource = ap.ClockSource;
			}
		}
		
		public override object Clone()
		{
			return new AcqParams_AL212(this);
		}
	}
}
