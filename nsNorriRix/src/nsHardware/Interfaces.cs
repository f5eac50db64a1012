using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Identity and register dumps common to every board class; ALBoard forwards these to the
	/// board it opened.
	/// </summary>
	public interface IALBoard
	{
		int SerialNumber { get; }
		string BoardType { get; }
		int FPGAVersion { get; }
		int OEMNumber { get; set; }
		int subSystemID { get; set; }
		int subVendorID { get; set; }
		int CustomerNumber { get; set; }
		string DumpFPGARegs();
		string DumpPLXRegs();
	}

	/// <summary>
	/// Channel parameters that carry a TGC profile.
	/// </summary>
	public interface ITGC
	{
		TGC TGC { get; set; }
	}

	/// <summary>
	/// Acquisition parameters that carry encoder trigger settings.
	/// </summary>
	public interface IEncTrigger
	{
		EncTrigger EncTrigger { get; set; }
	}

	/// <summary>
	/// The FPGA registers that RTG programs its real-time gates through.
	/// </summary>
	public interface IRTGRegisters
	{
		byte PDENABLE { set; }
		uint RTGREF0 { set; }
		uint RTGREF1 { set; }
		ushort THRESH1 { set; }
		ushort THRESH2 { set; }
		ushort THRESH3 { set; }
		uint PDOFF { set; }
		uint PDGLEN { set; }
		ushort PDTHRES { set; }
		byte PDMODEEN { set; }
		byte PDCHAN { set; }
		byte PDTRANS { set; }
	}

	/// <summary>
	/// Acquisition parameters with real-time gates: their setup and the DMA result size that RTG
	/// adds the gates' results to.
	/// </summary>
	public interface IRTGAcqParams
	{
		RTG_ProcessingSetup RTG_Processing { get; }
		int DMAResultSize { get; set; }
	}
}

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// How many followers and peak detectors a board offers; the acquisition parameters size
	/// their processing setup from it.
	/// </summary>
	public interface IProcessingCaps
	{
		int NumFollowers { get; }
		int NumPeakDetectors { get; }
		int NumGatesPerPeakDetector { get; }
		int NumSPPeakDetectors { get; }
	}
}
