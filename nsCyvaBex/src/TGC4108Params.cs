using System;

namespace nsCyvaBex
{
	/// <summary>
	/// TGC settings of one AL4108 channel as the acquisition panel holds them: either a linear
	/// ramp (Offset, Duration, StartGain to EndGain) or the breakpoint profile of the channel's
	/// TGC4108ProfileForm when useProfile is set. Gains are in mV of input range.
	/// </summary>
	public class TGC4108Params
	{
		public bool Enable;
		public bool Filter;
		public bool useProfile;
		/// <summary>
		/// Start of the ramp, in the unit of the panel's offset input.
		/// </summary>
		public decimal Offset;
		public decimal Duration;
		/// <summary>
		/// Gain at the start of the ramp; the panel sets it to the channel's input range.
		/// </summary>
		public decimal StartGain;
		public decimal EndGain;
	}
}
