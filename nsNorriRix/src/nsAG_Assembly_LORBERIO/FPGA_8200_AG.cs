/*
 * Extends the AL8200 FPGA register map with two anti-grab channels and a follower register view.
 * SetupRegisters runs the base setup first, then binds each field to a board address, packing
 * several bit fields into the control bytes at 0x20, 0x21 and 0x30. The properties wrap Get and
 * Set on those fields. The follower properties write 0x04 to _RSSEL before each access to the
 * inherited _FOLOFF, _FOLLEN and _FOLTHRES. The overrides pick the configuration tag and the
 * embedded RBF resource by device ID, and resolve that resource from this assembly.
 */
using System;
using System.Reflection;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL8200;

namespace nsAG_Assembly_LORBERIO
{
	/// <summary>
	/// Summary description for FPGA_8200_AG.
	/// </summary>
	[Serializable()]
	public class FPGA_8200_AG : FPGA_8200
	{
		// Define the Anti-Grab Registers
		protected TRegister _AG_POWERFAIL;
		protected TRegister _AG_POWER;
		protected TRegister _AG_AGRECTIFICATION;
		protected TRegister _AG_WFBINARYMODE;
		protected TRegister _AG_WFRECTIFICATION;
		protected TRegister _AG_BUSY;

		protected TRegister _AG0_ENABLE;
		protected TRegister _AG0_PEAKVAL;
		protected TRegister _AG0_TOFVAL;
		protected TRegister _AG0_START;
		protected TRegister _AG0_LENGTH;
		protected TRegister _AG0_SCALE;
		protected TRegister _AG0_FOLLOW;

		protected TRegister _AG1_ENABLE;
		protected TRegister _AG1_PEAKVAL;
		protected TRegister _AG1_TOFVAL;
		protected TRegister _AG1_START;
		protected TRegister _AG1_LENGTH;
		protected TRegister _AG1_SCALE;
		protected TRegister _AG1_FOLLOW;

		protected TRegister _AG_DIRECTDATA;

		// The Follower Registers
		public uint FOLAGOFF
		{
			get 
			{ 
				// The select write comes before every read or write, so a follower access is not
				// affected by whatever _RSSEL value another caller left behind.
				_RSSEL.Set(0x04);
				return _FOLOFF.Get();
			}
			set 
			{
				_RSSEL.Set(0x04);
				_FOLOFF.Set(value);
			}
		}
		public uint FOLAGLEN
		{
			get 
			{ 
				_RSSEL.Set(0x04);
				return _FOLLEN.Get();
			}
			set 
			{
				_RSSEL.Set(0x04);
				_FOLLEN.Set(value);
			}
		}
		public ushort FOLAGTHRES
		{
			// The getter narrows the register value to 16 bits, so any higher bits are dropped.
			get { _RSSEL.Set(0x04); return (UInt16)(_FOLTHRES.Get());}
			set {_RSSEL.Set(0x04);_FOLTHRES.Set(value);}
		}

		// The Anti-Grab Registers
		public Byte AG_POWERFAIL
		{
			get { return (Byte)_AG_POWERFAIL.Get();}
		}

		public Byte AG_POWER
		{
			get { return (Byte)_AG_POWER.Get();}
			set  { _AG_POWER.Set(value);}
		}

		public Byte AG_WFBINARYMODE
		{
			get { return (Byte)_AG_WFBINARYMODE.Get();}
			set  { _AG_WFBINARYMODE.Set(value);}
		}

		public Byte AG_AGRECTIFICATION
		{
			get { return (Byte)_AG_AGRECTIFICATION.Get();}
			set {  _AG_AGRECTIFICATION.Set(value);}
		}

		public Byte AG_WFRECTIFICATION
		{
			get { return (Byte)_AG_WFRECTIFICATION.Get();}
			set {  _AG_WFRECTIFICATION.Set(value);}
		}

		public bool AG_BUSY
		{
			get 
			{ 
				// Only an exact value of 1 counts as busy; zero or any other value reads as not
				// busy.
				if (_AG_BUSY.Get() != 0x01)
					return false;
				return true;
			}
		}

		public Byte AG0_ENABLE
		{
			get { return (Byte)_AG0_ENABLE.Get();}
			set { _AG0_ENABLE.Set(value);}
		}

		public Byte AG0_PEAKVAL
		{
			get { return (Byte)_AG0_PEAKVAL.Get();}
			set { _AG0_PEAKVAL.Set(value);}
		}

		public Byte AG0_TOFVAL
		{
			get { return (Byte)_AG0_TOFVAL.Get();}
			set { _AG0_TOFVAL.Set(value);}
		}

		public UInt32 AG0_START
		{
			get { return ( (_AG0_START.Get()));}
			set { _AG0_START.Set((value));}
		}

		public UInt32 AG0_LENGTH
		{
			get { return ( (_AG0_LENGTH.Get()));}
			set { _AG0_LENGTH.Set((value));}
		}

		public UInt32 AG0_SCALE
		{
			get { return ( (_AG0_SCALE.Get()));}
			set { _AG0_SCALE.Set((value));}
		}

		public Byte AG0_FOLLOW
		{
			get { return (Byte)_AG0_FOLLOW.Get();}
			set { _AG0_FOLLOW.Set(value);}
		}

		public Byte AG1_ENABLE
		{
			get { return (Byte)_AG1_ENABLE.Get();}
			set { _AG1_ENABLE.Set(value);}
		}

		public Byte AG1_PEAKVAL
		{
			get { return (Byte)_AG1_PEAKVAL.Get();}
			set { _AG1_PEAKVAL.Set(value);}
		}

		public Byte AG1_TOFVAL
		{
			get { return (Byte)_AG1_TOFVAL.Get();}
			set { _AG1_TOFVAL.Set(value);}
		}

		public UInt32 AG1_START
		{
			get { return ( (_AG1_START.Get()));}
			set { _AG1_START.Set((value));}
		}

		public UInt32 AG1_LENGTH
		{
			get { return ( (_AG1_LENGTH.Get()));}
			set { _AG1_LENGTH.Set((value));}
		}

		public UInt32 AG1_SCALE
		{
			get { return ( (_AG1_SCALE.Get()));}
			set { _AG1_SCALE.Set((value));}
		}

		public Byte AG1_FOLLOW
		{
			get { return (Byte)_AG1_FOLLOW.Get();}
			set { _AG1_FOLLOW.Set(value);}
		}

		public Byte AG_DIRECTDATA
		{ 
			get { return (Byte)_AG_DIRECTDATA.Get(); }
			set { _AG_DIRECTDATA.Set(value); }
		}

		/// <summary>
		/// Chains with LoadRBF set to true, so this form always asks the base to load the RBF.
		/// </summary>
		public FPGA_8200_AG(long BoardNumber) : this(BoardNumber,true)
		{}

		public FPGA_8200_AG(long BoardNumber, bool LoadRBF) : base (BoardNumber, LoadRBF)
		{ }

		protected override void SetupRegisters()
		{
			// Base registers must exist first, because this override adds to them and shares
			// address 0x21 with them.
			base.SetupRegisters();
			// Each bit field passes a mask and the position of its lowest bit, for example 0x30
			// with shift 4. The masks in byte 0x20 (0x80, 0x40, 0x30, 0x08 and 0x03) do not
			// overlap.
			_AG_POWERFAIL = new TRegister(P,0x20,eREG_SIZE.RBW_BYTE,0x80,7);
			_AG_POWER     = new TRegister(P,0x20,eREG_SIZE.RBW_BYTE,0x40,6);
			_AG_AGRECTIFICATION  = new TRegister(P ,0x20 ,eREG_SIZE.RBW_BYTE ,0x30 ,4);

			//FolAG0
			_AG0_FOLLOW   = new TRegister(P,0x20,eREG_SIZE.RBW_BYTE,0x08,3);
			//Ag0
			_AG0_ENABLE   = new TRegister(P,0x20,eREG_SIZE.RBW_BYTE,0x03,0);
			// Masks 0x04 and 0x01 stay clear of the base class's 0x40 and 0x02 fields in this same
			// byte.
			_AG_WFBINARYMODE   = new TRegister(P,0x21,eREG_SIZE.RBW_BYTE,0x04,2);
			_AG_WFRECTIFICATION = new TRegister(P,0x21,eREG_SIZE.RBW_BYTE,0x01,0);

			//continue Ag0
			_AG0_PEAKVAL  = new TRegByte(P,0x22);
			// The long registers follow at 4-byte steps: 0x24, 0x28 and 0x2C.
			_AG0_TOFVAL   = new TRegByte(P,0x23);
			_AG0_START     = new TRegLong(P,0x24);	
			_AG0_LENGTH   = new TRegLong(P,0x28);
			_AG0_SCALE    = new TRegLong(P,0x2C);
		
			// Byte 0x30 repeats the layout of 0x20 for channel 1 (0x08 and 0x03), and its top bit
			// 0x80 holds the busy flag.
			_AG_BUSY = new TRegister(P,0x30,eREG_SIZE.RBW_BYTE,0x80,7);
			//FolAG1
			_AG1_FOLLOW   = new TRegister(P,0x30,eREG_SIZE.RBW_BYTE,0x08,3);
			//AG1
			_AG1_ENABLE   = new TRegister(P,0x30,eREG_SIZE.RBW_BYTE,0x03,0);
			//continue AG1
			_AG1_PEAKVAL  = new TRegByte(P,0x32);
			// Channel 1 sits 0x10 above channel 0 at every offset, for example 0x23 becomes 0x33.
			_AG1_TOFVAL   = new TRegByte(P,0x33);
			_AG1_START     = new TRegLong(P,0x34);	
			_AG1_LENGTH   = new TRegLong(P,0x38);
			_AG1_SCALE    = new TRegLong(P,0x3C);

			_AG_DIRECTDATA = new TRegister(P,0x81,eREG_SIZE.RBW_BYTE,0x02,1);
		}


		protected override string ConfigTagName(UInt16 DeviceID)
		{
			// Device IDs 0x1028 and 0x102C select the first tag; any other ID falls through to the
			// AL82004 tag.
			if (DeviceID == 0x1028 || DeviceID == 0x102C)
				return "AL8200_AG_RBFFileName";
			return "AL82004_AG_RBFFileName";
		}

		protected override string RBFResourceName(UInt16 DeviceID)
		{
			// The same ID split picks the resource name, so the tag and the resource always refer
			// to the same board variant.
			if (DeviceID == 0x1028 || DeviceID == 0x102C)
				return "AG_Assembly.LORBERIO_Hardware.RBF_Files.al8200_sdi_A_1_27.rbf";
			return "AG_Assembly.LORBERIO_Hardware.RBF_Files.al8200_sdi_400_A_1_27.rbf";
		}

		/// <summary>
		/// Returns this assembly, so the resource names above are looked up among the resources
		/// embedded here.
		/// </summary>
		protected override Assembly GetRBFAssembly { get { return Assembly.GetExecutingAssembly(); } }

	}
}
