using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// The FPGA image (RBF file or embedded resource) could not be read.
	/// </summary>
	public class exRBFFile : exHardware
	{
		public exRBFFile(string s) : base(s) {}
	}

	/// <summary>
	/// A board PLL did not lock.
	/// </summary>
	public class exPLLLock : exHardware
	{
		public exPLLLock() : base("PLL failed to lock.") {}
	}

	/// <summary>
	/// The SPD data of the memory modules is invalid or the modules do not match.
	/// </summary>
	public class exMemorySPD : exHardware
	{
		public exMemorySPD(string s) : base(s) {}
	}

	/// <summary>
	/// The marker DWord that closes each trigger's block in the DMA data was not found.
	/// </summary>
	public class exInvalidMarkerDWord : exHardware
	{
		public exInvalidMarkerDWord(string s) : base(s) {}
	}

	/// <summary>
	/// The DMA transfer of the acquired data did not complete. nsAPI catches it and throws its
	/// own exDMATimeout.
	/// </summary>
	public class exDMATimeout : exHardware
	{
		public exDMATimeout(string s) : base(s) {}
	}

	/// <summary>
	/// An acquisition parameter the board cannot take.
	/// </summary>
	public class exInvalidAcqParam : exHardware
	{
		public exInvalidAcqParam(string s) : base(s) {}
	}
}
