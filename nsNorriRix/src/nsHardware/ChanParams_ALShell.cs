using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Added for the added hardware, and a class of its own, because the other stuff
	/// is based on the older acquiring and GPR software and works different, then this one!
	/// </summary>
	[Serializable()]
	public class ChanParams_ALShell : ChanParams
	{
		/// <summary>
		/// Indicating the usage of the bPriDec,bSRD [PriSecDec],[SRD] to apply that Gain or not.
		/// </summary>
		public bool	UsedBGain;

		//**** Gain Setting
		/// <summary>
		/// Step Gain from -1 to -10 !!! 
		/// </summary>
		public int	StepGain;

		/// <summary>
		/// Fine Gain for the PreAmp 0-12.9999 !!!
		/// </summary>
		public int	FineGain;


		/// <summary>
		/// Default Constructor.
		/// </summary>
		public ChanParams_ALShell()
		{
			// deliberatly left empty
		}
		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="c"></param>
		public ChanParams_ALShell(ChanParams_ALShell c) : base(c)
		{
			// Clone goes through this constructor, so any field added to this class must also be
			// copied here or clones lose it.
			UsedBGain = c.UsedBGain;
			StepGain = c.StepGain;
			FineGain = c.FineGain;
		}
		/// <summary>
		/// Clone method
		/// </summary>
		/// <returns></returns>
		public virtual object Clone(){ return new ChanParams_ALShell(this);}
	}
}
