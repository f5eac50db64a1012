namespace nsNorriRix.nsAPI
{
	public class AcqParams_AL8200 : AcqParams_AL212
	{
		public ushort InternalTriggerDelay;
		public byte  SMCTriggerSkip;
		/// <summary>
		/// set to true if the EncEnable value is to be ignored.
		/// Note that this will reset to false after every Start.
		/// </summary>
		public bool		EncEnOnZero;

		/// <summary>
		///		External and Internal Position are relative to FSF1 (O_THRES).
		///		External FSF1 (I_THRES) and FSF2 (T_THRES) can be set relative to:
		///			FSF1 (false) or themselves (true).
		/// </summary>
		public bool		WaveformRelFSF1;

		public AcqParams_AL8200() : base()
		{
		}
		/// <summary>
		/// Copies the base fields first, then the AL8200-specific fields under a lock on the
		/// source.
		/// </summary>
		public AcqParams_AL8200(AcqParams_AL8200 ap) : base(ap)
		{
			lock(ap)
			{
				InternalTriggerDelay = ap.InternalTriggerDelay;
				SMCTriggerSkip = ap.SMCTriggerSkip;
				EncEnOnZero = ap.EncEnOnZero;
                WaveformRelFSF1 = ap.WaveformRelFSF1;
			}
		}
		public override object Clone()
		{
			return new AcqParams_AL8200(this);
		}
	}
}
