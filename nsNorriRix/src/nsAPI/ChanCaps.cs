namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// One input mode a channel offers (Capabilities.Channels[i].Mode). A struct, like
	/// GateCapabilities: the boards fill the array elements in place.
	/// </summary>
	public struct ChanModes
	{
		public string Name;
		public bool TGC;
		public bool ACCoupled;
	}

	/// <summary>
	/// TGC limits of a channel: time step of the profile and its largest number of points.
	/// </summary>
	public struct TGCcaps
	{
		public bool Available;
		public Time TimeIncrement;
		public int MaxPoints;
	}

	/// <summary>
	/// Capabilities of one input channel: its modes, the gates it takes and its TGC. A struct, so
	/// a channel whose TGCCaps is not set holds an empty TGCcaps.
	/// </summary>
	public struct ChanCaps
	{
		public ChanModes[] Mode;
		public GateCapabilities[] GateCaps;
		public TGCcaps TGCCaps;
	}
}
