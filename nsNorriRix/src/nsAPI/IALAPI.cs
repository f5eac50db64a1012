namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Members every API board class (AL1G, AL212, AL4108, AL8xGT, ALShell and their subclasses)
	/// holds in common: the board's identity, capabilities and diagnostics.
	/// </summary>
	public interface IALAPI
	{
		string BoardType { get; }
		int SerialNumber { get; }
		int FPGAVersion { get; }
		int OEMNumber { get; }
		int subVendorID { get; }
		int subSystemID { get; }
		string Diagnostics { get; }
		string DiagnosticsBurnin { get; }
		string DumpFPGARegs { get; }
		Capabilities GetCapabilities { get; }
		int BitsPerSample { get; }
		int EncData { get; }
	}
}
