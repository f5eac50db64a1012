using System;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL212;

namespace nsNorriRix.nsHardware.nsAL8200
{
	/// <summary>
	/// Summary description for FPGA_8200.
	/// </summary>
	public class FPGA_8200 : FPGA_212
	{
		/// <summary>
		/// These are created in SetupRegisters. They are valid only after the base constructor has
		/// called it.
		/// </summary>
		protected TRegister _INTERNALTRIGGERDELAY;
		protected TRegister _SMCTRIGGERSKIP;
		protected TRegister _ENCENONZERO;
		protected TRegister _ENCSWAPPINS;
		protected TRegister _WFDGFSF;
		protected TRegister _TGCRELSYNC;


		#region AL8200 specific properties
		/// <summary>
		/// Get or Set the internal trigger delay.
		/// </summary>
		public UInt16 INTERNALTRIGGERDELAY
		{
			get { return (UInt16)(_INTERNALTRIGGERDELAY.Get()); }
			set { _INTERNALTRIGGERDELAY.Set(value); }
		}


		/// <summary>
		/// Get or Set the SMCTRIGGERSKIP bit.
		/// </summary>
		public Byte SMCTRIGGERSKIP
		{
			get { return (Byte)_SMCTRIGGERSKIP.Get(); }
			set { _SMCTRIGGERSKIP.Set(value); }
		}

		/// <summary>
		/// Get or Set the ENCENONZERO bit.
		/// </summary>
		public Byte ENCENONZERO
		{
			get { return (Byte)_ENCENONZERO.Get(); }
			set { _ENCENONZERO.Set(value); }
		}

		/// <summary>
		/// Get or Set the ENCSWAPPINS bit.
		/// </summary>
		public Byte ENCSWAPPINS
		{
			get { return (Byte)_ENCSWAPPINS.Get(); }
			set { _ENCSWAPPINS.Set(value); }
		}

		/// <summary>
		/// Get or Set the WFDGFSF bit.
		/// </summary>
		public Byte WFDGFSF
		{
			get { return (Byte)_WFDGFSF.Get(); }
			set { _WFDGFSF.Set(value); }
		}

		/// <summary>
		/// Get or Set the TGCRELSYNC bit.
		/// </summary>
		public Byte TGCRELSYNC
		{
			get { return (Byte)_TGCRELSYNC.Get(); }
			set { _TGCRELSYNC.Set(value); }
		}


		#endregion

		public FPGA_8200(long BoardNumber) : this(BoardNumber,true)
		{}

		public FPGA_8200(long BoardNumber, bool LoadRBF) : base (BoardNumber,LoadRBF)
		{ }

		protected override void SetupRegisters()
		{
			// The base registers must exist first, because the fields below share P and the
			// register space with them.
			base.SetupRegisters();
			_INTERNALTRIGGERDELAY = new TRegWord(P,0xAC);
			_SMCTRIGGERSKIP		= new TRegByte(P,0xAF);
			// The mask selects the field and the last argument is its shift. For example, 0x40
			// with shift 6 is bit 6 of byte 0x21.
			_ENCENONZERO	= new TRegister(P,0x21,eREG_SIZE.RBW_BYTE,0x40,6);
			_ENCSWAPPINS	= new TRegister(P,0x21,eREG_SIZE.RBW_BYTE,0x02,1);
			_WFDGFSF		= new TRegister(P,0x00,eREG_SIZE.RBW_BYTE,0x20,5);
			_TGCRELSYNC		= new TRegister(P,0xD0,eREG_SIZE.RBW_BYTE,0x20,5);
		}

		protected override void CheckDeviceID()
		{
			// Four device IDs are accepted. The 0x10xx IDs pick the non-4 image in ConfigTagName
			// and RBFResourceName.
			if (DeviceID != 0x9028 &&DeviceID !=0x1028 && DeviceID != 0x902C && DeviceID != 0x102C)
				throw new exHardware("DeviceID does not match an AL8200, AL82004, AL12200, or AL122004");
		}

		protected override string ConfigTagName(UInt16 DeviceID)
		{
			if (DeviceID == 0x1028 || DeviceID == 0x102C)
				return "AL8200_RBFFileName";
			return "AL82004_RBFFileName";
		}

		protected override string RBFResourceName(UInt16 DeviceID)
		{
			// This name must match an embedded resource in the assembly that GetRBFAssembly
			// returns.
			if (DeviceID == 0x1028 || DeviceID == 0x102C)
				return "nsNorriRix.RBF_Files.al8200_b_0_1_2a.rbf";
			return "nsNorriRix.RBF_Files.al8200_b_400_0_1_2D.rbf";
		}

	}
}
