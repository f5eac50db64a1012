namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Which threshold crossing a gate (GateNode.Mode) follows. Rising is 0: the boards' follower
	/// setup takes Mode == 0 as a positive threshold crossing.
	/// </summary>
	public enum eEdgeMode
	{
		Rising = 0,
		Falling = 1
	}

	/// <summary>
	/// How the encoder direction is decided (EncTrigger.DirectionControl).
	/// </summary>
	public enum eDirectionControl
	{
		Automatic = 0
	}

	/// <summary>
	/// Encoder direction polarity (EncTrigger.DirectionPol).
	/// </summary>
	public enum eDirectionPol
	{
		CW = 0
	}

	/// <summary>
	/// Analog input used by one-input modes; numbered as nsHardware.eInputChannel, which it is
	/// cast to.
	/// </summary>
	public enum eInputChannel
	{
		A = 0,
		B = 1
	}

	/// <summary>
	/// Board types that ALDriver reads from the PCI device and subsystem IDs.
	/// </summary>
	public enum eBoardType
	{
		Unknown,
		AL4108,
		AL212,
		AL8200,
		AL500,
		AL1G,
		AL82G,
		AL83G,
		AL8xGT1,
		AL8xGT2,
		AL8xGT3,
		AL8xGT15,
		AL8xGT05,
		AL8xGTS1,
		AL8xGTS2,
		AL8xGTS3,
		AL8xGTS15,
		AL8xGTS05,
		AL8xGT10A,
		AL8xGT05A,
		AL8xGT052A,
		AL8xGTS05A,
		AL8xGTS052A
	}
}
