using System;
using System.Reflection;


using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL4108;

namespace nsNorriRix.nsHardware.nsAL4108_LG
{
	/// <summary>
	/// Summary description for FPGA_4108_LG.
	/// </summary>
	public class FPGA_4108_LG: FPGA_4108
	{
		//FPGA_4108 board registers.
		protected TRegister _LG_ENCLOGIC; // 14 - special DualPort ENC/PNPM Event Logic Control

		//
		//Class methods.
		//This is the (constructor) method that will initialize this class.
		//
		public FPGA_4108_LG(long BoardNumber):this(BoardNumber,true)
		{}

		public FPGA_4108_LG(long BoardNumber,bool LoadRBF): base(BoardNumber, LoadRBF)
		{ }

		//
		// Setup the board-level registers.  Read/write access to the registers
		// are handled by the members of the TRegister class.
		//
		public byte LG_ENCLOGIC
		{
			get{return (byte)_LG_ENCLOGIC.Get();}
			set{ _LG_ENCLOGIC.Set(value);}
		}


		protected override void SetupRegisters()
		{
			base.SetupRegisters ();
			// Created after the base registers, so the base layout is complete before offset 14 is
			// mapped as a byte register.
			_LG_ENCLOGIC        = new TRegister(P, 14, eREG_SIZE.RBW_BYTE,4,2);
		}

		// ------------------------------------------------------------------------

		protected override string RBFResourceName(UInt16 DeviceID)
		{
			// The same image is returned for every DeviceID.
			return "nsLG_Assembly.LORBERIO_Hardware.RBF_Files.al4108_b_1_2D.rbf";
		}
	
		// identify object where rbf file is stored
		protected override Assembly GetRBFAssembly
		{
			// Resolves to the assembly containing this class, so the rbf resource must be embedded
			// there.
			get{return Assembly.GetExecutingAssembly();}
		}
	}
}
