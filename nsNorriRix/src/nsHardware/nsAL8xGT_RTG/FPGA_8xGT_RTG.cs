/*
 * Adds the RTG registers to the AL8xGT FPGA register map: three 16-bit threshold registers and two
 * reference fields that share one byte. It also chooses the configuration tag and the embedded RBF
 * resource name from the FPGA option and DeviceID, and loads the resources from the executing
 * assembly.
 */
using System;
using System.Reflection;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.nsAL8xGT;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT_RTG
{
	[Serializable]
	public class FPGA_8xGT_RTG : FPGA_8xGT, IRTGRegisters
	{
		protected TRegister _THRESH1;
		protected TRegister _THRESH2;
		protected TRegister _THRESH3;
		protected TRegister _RTGREF0;
		protected TRegister _RTGREF1;

		public UInt16 THRESH1
		{ set { _THRESH1.Set(value); } get { return (UInt16)_THRESH1.Get(); } }
		public UInt16 THRESH2
		{ set { _THRESH2.Set(value); } get { return (UInt16)_THRESH2.Get(); } }
		public UInt16 THRESH3
		{ set { _THRESH3.Set(value); } get { return (UInt16)_THRESH3.Get(); } }

		/// <summary>
		/// Each access, reads as well as writes, first sets _RSSEL to 7 before touching the
		/// reference field.
		/// </summary>
		public UInt32 RTGREF0 { set { _RSSEL.Set(7); //RSSEL overlaps with REF0
			_RTGREF0.Set(value); } get { _RSSEL.Set(7); //RSSEL overlaps with REF0
			return _RTGREF0.Get(); } }
		public UInt32 RTGREF1 { set { _RSSEL.Set(7); //RSSEL overlaps with REF0
			_RTGREF1.Set(value); } get { _RSSEL.Set(7); //RSSEL overlaps with REF0
			return _RTGREF1.Get(); } }

		public FPGA_8xGT_RTG(long BoardNumber) : this(BoardNumber, true, false)
		{ }

		public FPGA_8xGT_RTG(long BoardNumber, bool LoadRBF, bool HighSpeed) : base(BoardNumber, LoadRBF, HighSpeed)
		{ }

		protected override void SetupRegisters()
		{
			base.SetupRegisters();
			// The registers are built after base.SetupRegisters; the offsets 4, 8 and 12 belong to
			// THRESH3, THRESH1 and THRESH2 in that order.
			_THRESH3 = new TRegWord(P, 4);
			_THRESH1 = new TRegWord(P, 8);
			_THRESH2 = new TRegWord(P, 12);
			
			// Both reference fields sit in the byte at offset 20; the masks 0x07 and 0x70 keep
			// them in separate bits of that byte.
			_RTGREF0 = new TRegister(P, 20, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_RTGREF1 = new TRegister(P, 20, eREG_SIZE.RBW_BYTE, 0x070, 4);
		}

		protected override string ConfigTagName(eFPGAOptions Option)
		{
			// DeviceID 0x8311 selects the "AL8xGTe" tag names and other IDs select the "AL8xGT"
			// names; an option outside the three base rates throws exHardware.
			if(DeviceID == 0x8311)
			{
				switch(Option)
				{
				case eFPGAOptions.Base0_5Gig:
					return "AL8xGTe_RTG_05_RBFFileName";
				case eFPGAOptions.Base1_0Gig:
					return "AL8xGTe_RTG_10_RBFFileName";
				case eFPGAOptions.Base1_5Gig:
					return "AL8xGTe_RTG_15_RBFFileName";
				default:
					throw (new exHardware("Invalid FPGA Option"));
				}
			}
			else
			{
				switch(Option)
				{
				case eFPGAOptions.Base0_5Gig:
					return "AL8xGT_RTG_05_RBFFileName";
				case eFPGAOptions.Base1_0Gig:
					return "AL8xGT_RTG_10_RBFFileName";
				case eFPGAOptions.Base1_5Gig:
					return "AL8xGT_RTG_15_RBFFileName";
				default:
					throw (new exHardware("Invalid FPGA Option"));
				}
			}
		}

		protected override string RBFResourceName(eFPGAOptions Option)
		{
			// Both DeviceID branches return the same resource names; only the config tag names
			// depend on DeviceID.
			if(DeviceID == 0x8311)
			{
				switch(Option)
				{
				case eFPGAOptions.Base0_5Gig:
					return "nsNorriRix.RBF_Files.AL81GT_e_01_02_FE.rbf";
				case eFPGAOptions.Base1_0Gig:
					return "nsNorriRix.RBF_Files.AL82GT_e_01_02_FE.rbf";
				case eFPGAOptions.Base1_5Gig:
					return "nsNorriRix.RBF_Files.AL83GT_e_120102FF.rbf";
				default:
					throw (new exHardware("Invalid FPGA Option"));
				}
			}
			else
			{
				switch(Option)
				{
				case eFPGAOptions.Base0_5Gig:
					return "nsNorriRix.RBF_Files.AL81GT_e_01_02_FE.rbf";
				case eFPGAOptions.Base1_0Gig:
					return "nsNorriRix.RBF_Files.AL82GT_e_01_02_FE.rbf";
				case eFPGAOptions.Base1_5Gig:
					return "nsNorriRix.RBF_Files.AL83GT_e_120102FF.rbf";
				default:
					throw (new exHardware("Invalid FPGA Option"));
				}
			}
		}

		protected override Assembly GetRBFAssembly
		{
			// The RBF files are read from resources embedded in the assembly that contains this
			// code.
			get { return Assembly.GetExecutingAssembly(); }
		}
	}
}
