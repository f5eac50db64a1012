/*
 * Gives typed access to the AL8xGT FPGA's registers through the bus object P that Base_FPGA
 * provides. The constructor classifies the board from its subsystem ID, picks the 0.5, 1.0 or 1.5
 * GHz image, optionally loads it, and only then builds the register objects in SetupRegisters, so
 * every register field is null until that call. Each property wraps Get or Set with a cast to its
 * own type. The follower properties first write RSSEL to pick a bank and then reach the shared
 * window. ConfigTagName and RBFResourceName turn the chosen image and the device ID into a
 * configuration key and an embedded resource name.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Register map of the AL8xGT FPGA, written from its callers (HW_8xGT, AL8xGT, Calibration_8xGT
	/// and FPGA_8xGT_RTG). Small fields share a byte and are written read-modify-write. The follower
	/// registers sit in the banked window 0x11..0x1F: RSSEL (0x10) selects bank n-1 for follower n.
	/// 0x04..0x0D and 0x14 belong to the RTG variant; the other addresses are this map's own.
	/// </summary>
	[Serializable]
	public class FPGA_8xGT : Base_FPGA
	{
		#region Registers
		/// <summary>
		/// Bank select for the follower window. It has no property of its own and is written only
		/// by the FOLn accessors below.
		/// </summary>
		protected TRegister _RSSEL;
		/// <summary>
		/// These seven follower fields share one set of addresses for all followers; which follower
		/// they reach depends on the value last written to _RSSEL.
		/// </summary>
		protected TRegister _FOLMODEA;
		protected TRegister _FOLMODEPT;
		protected TRegister _FOLCHAN;
		protected TRegister _FOLREF;
		protected TRegister _FOLTHRES;
		protected TRegister _FOLOFF;
		protected TRegister _FOLLEN;
		protected TRegister _AENABLE;
		protected TRegister _GENABLE;
		protected TRegister _GENCLR;
		protected TRegister _FIFOCLR;
		protected TRegister _SWTRIG;
		protected TRegister _PDENABLE;
		protected TRegister _PDADDCLR;
		protected TRegister _FOVERRUN;
		protected TRegister _AOFOVERFLOW;
		protected TRegister _PRETRIGGER;
		protected TRegister _ACS;
		protected TRegister _TRIGSRC;
		protected TRegister _TRIGPOL;
		protected TRegister _ATC;
		protected TRegister _INTPMODE;
		protected TRegister _BNCOUT;
		protected TRegister _BNCPOL;
		protected TRegister _BNCSRC;
		protected TRegister _BNC50OHMS;
		protected TRegister _BNCOUTPUT;
		protected TRegister _SMCOUT;
		protected TRegister _SMCPOL;
		protected TRegister _SMCSRC;
		protected TRegister _ENCCWMODE;
		protected TRegister _ENCSDMODE;
		protected TRegister _ENCTRIGEN;
		protected TRegister _ENCHIDIR;
		protected TRegister _ENCLOWDIR;
		protected TRegister _ENCPOWER;
		protected TRegister _ENCCLRCNT;
		protected TRegister _ENCSLSTART;
		protected TRegister _ENCSELECT;
		protected TRegister _ENCFILTER;
		protected TRegister _PLLSTATUS;
		protected TRegister _PDMODEEN;
		protected TRegister _PDMODEABS;
		protected TRegister _PDCHAN;
		protected TRegister _EXTFORMAT;
		protected TRegister _DUALTRIGGERENABLE;
		protected TRegister _ADCLOCKEN;
		protected TRegister _REFENABLE;
		protected TRegister _PLLCHIPENABLE;
		protected TRegister _SELECT_3G;
		protected TRegister _PLLFLIP;
		protected TRegister _CLOCK50OHMS;
		protected TRegister _CLOCKMODE;
		protected TRegister _RXPLLRST;
		protected TRegister _MEMPLLRST;
		protected TRegister _MEMORYEN;
		protected TRegister _PCR_MRESET;
		protected TRegister _IOENABLE;
		protected TRegister _USER_WP;
		protected TRegister _EEPRE;
		protected TRegister _TESTPOWER;
		protected TRegister _ADATALOCK;
		protected TRegister _BDATALOCK;
		protected TRegister _MEMORYLOCK;
		protected TRegister _MEMORYREADY;
		protected TRegister _LOCK_1_0;
		protected TRegister _ARM;
		protected TRegister _AOFEMPTY;
		/// <summary>
		/// Public, and it has no property wrapper, so callers poll the register object directly.
		/// </summary>
		public TRegister _ADBUSY;
		protected TRegister _ADPOWER;
		protected TRegister _AMPDISABLE;
		protected TRegister _PCR_OVERTEMP;
		protected TRegister _PCR_POWERON;
		protected TRegister _CALIBRATE;
		protected TRegister _CALCOMMAND;
		protected TRegister _ADSYNC;
		protected TRegister _INTERLEAVEW;
		protected TRegister _NOGRAY;
		protected TRegister _NOTRIGPOS;
		protected TRegister _FREEZE;
		protected TRegister _CHANNEL_B;
		protected TRegister _SINGLE_CHAN;
		protected TRegister _TRIGWIDTH;
		protected TRegister _SLICECONT;
		protected TRegister _SLICEENABLE;
		protected TRegister _SLICEFIFO;
		protected TRegister _SLICETHRESHOLD;
		protected TRegister _SLICETHRESPOL;
		protected TRegister _SLICETHRESCHAN;
		protected TRegister _WDEC;
		protected TRegister _LED1;
		protected TRegister _LED2;
		protected TRegister _LED3;
		protected TRegister _LED4;
		protected TRegister _MEMSDA;
		protected TRegister _MEMSCL;
		protected TRegister _MEMDRIVE;
		protected TRegister _BNCCON;
		protected TRegister _SMCCON;
		protected TRegister _PDTRANS;
		protected TRegister _PDGATENUM;
		protected TRegister _NGPR;
		protected TRegister _MTCNT;
		protected TRegister _SAMPLERATE;
		protected TRegister _PCBREV;
		protected TRegister _I2CCMD;
		protected TRegister _I2CDATA;
		protected TRegister _AGAIN;
		protected TRegister _BGAIN;
		protected TRegister _A_OFFSET;
		protected TRegister _B_OFFSET;
		protected TRegister _MEMORY;
		protected TRegister _PROFILE;
		protected TRegister _THRESHOLD;
		protected TRegister _TESTSEL;
		protected TRegister _TDCLUTLOAD;
		/// <summary>
		/// The TDC command and data registers are public and, apart from TDCCONTROL, have no
		/// property wrappers; callers drive them through the register objects.
		/// </summary>
		public TRegister _TDCSIZE;
		public TRegister _TDCCMD;
		public TRegister _TDCCONTROL;
		protected TRegister _ENCDATA;
		protected TRegister _ENCINC;
		protected TRegister _PDTHRES;
		protected TRegister _FOLNEGOFF;
		protected TRegister _FPOSTDELAY;
		protected TRegister _DUALTRIGGERDELAY1;
		protected TRegister _DUALTRIGGERDELAY2;
		protected TRegister _DUALTRIGGERDELAY3;
		protected TRegister _DUALTRIGGERDELAY4;
		protected TRegister _IODELAYA;
		protected TRegister _IODELAYB;
		protected TRegister _TDCLUTSIZE;
		protected TRegister _TDCMAX;
		protected TRegister _TDCMIN;
		protected TRegister _ENCLLP;
		protected TRegister _ENCULP;
		protected TRegister _ENCCP;
		protected TRegister _PDOFF;
		protected TRegister _PDGLEN;
		protected TRegister _ACQLEN;
		protected TRegister _CACQLEN;
		protected TRegister _CPOSTDELAY;
		protected TRegister _WDGOFF;
		protected TRegister _WDGLEN;
		protected TRegister _WDGNA;
		protected TRegister _NUMWF;
		protected TRegister _TRIGCNT;
		protected TRegister _TRANSFERCNT;
		protected TRegister _MAXDMATFERCNT;
		protected TRegister _MTHOLDOFF;
		/// <summary>
		/// Public alongside its TIMER property, so the same register can be reached either way.
		/// </summary>
		public TRegister _TIMER;
		protected TRegister _DATA;
		protected TRegister _PLLD;
		protected TRegister _OVERRUNCNT;
		protected TRegister _SLICEFIFOLENGTH;
		protected TRegister _SLICE_THRESSIZE;
		protected TRegister _SLICE_WINSIZE_1;
		protected TRegister _SLICE_WINSIZE_2;
		protected TRegister _SLICE_WINSIZE_3;
		protected TRegister _SLICE_WINSTART_1;
		protected TRegister _SLICE_WINSTART_2;
		protected TRegister _SLICE_WINSTART_3;
		protected TRegister _SLICE_WINSTART_4;
		public TRegister _TDCWRITEDATA;
		public TRegister _TDCREADDATA;
		/// <summary>
		/// Public with no property wrapper, so it is read through the register object.
		/// </summary>
		public TRegister _ADSERIAL;
		/// <summary>
		/// Built as a three-byte register at 0xEC, unlike the four-byte registers before it.
		/// </summary>
		protected TRegister _FPGAVERSION;
		/// <summary>
		/// Eight four-bit fields, one per peak detector reference, written through SetReference.
		/// </summary>
		protected TRegister[] _GPRS;
		#endregion

		/// <summary>
		/// Set once in the constructor from the subsystem ID; D500 also forces the 0.5 GHz image.
		/// </summary>
		public eBoardStyle boardStyle;
		/// <summary>
		/// I2C bus driven through the command and data byte registers at 0x41 and 0x42.
		/// </summary>
		public II2C i2c_1;
		/// <summary>
		/// Second I2C bus, built by toggling the data, clock and drive bits of register 0x34.
		/// </summary>
		public II2C i2c_3;
		/// <summary>
		/// The image chosen at construction; the DeviceID overloads of ConfigTagName and
		/// RBFResourceName that Base_FPGA calls follow it.
		/// </summary>
		protected eFPGAOptions fpgaOption;

		/// <summary>
		/// The board style comes from the subsystem ID; the image is the 0.5 GHz one for D500 boards,
		/// else the 1.5 or 1.0 GHz one as HighSpeed asks. With LoadRBF the bridge is reset and the
		/// FPGA is configured before the registers are set up.
		/// </summary>
		public FPGA_8xGT(long BoardNumber, bool LoadRBF, bool HighSpeed) : base(BoardNumber, LoadRBF)
		{
			// subSystemID is already set by the base constructor at this point, which this
			// classification depends on.
			boardStyle = StyleOf(subSystemID);
			// A D500 board always gets the 0.5 GHz image, whatever HighSpeed asks. For example,
			// subsystem 0x1102 with HighSpeed true still yields Base0_5Gig.
			if (boardStyle == eBoardStyle.D500)
				fpgaOption = eFPGAOptions.Base0_5Gig;
			else
				fpgaOption = HighSpeed ? eFPGAOptions.Base1_5Gig : eFPGAOptions.Base1_0Gig;
			// Both branches above assign fpgaOption before this point, so the name overrides
			// reached from the base lookups already return the chosen image. No register object
			// exists yet, so loading must not touch the typed properties.
			if (LoadRBF)
				LoadFPGA(GetRBFArray());
			// A virtual call made from a constructor. An override in a subclass runs before that
			// subclass's own constructor body, so at that moment it sees only those of its fields
			// that have initializers.
			SetupRegisters();
		}

		#region Register Properties
		/// <summary>
		/// Byte properties cast the register's uint value. A wider value would be truncated to its
		/// low eight bits on read.
		/// </summary>
		public byte AENABLE { get { return (byte)_AENABLE.Get(); } set { _AENABLE.Set(value); } }
		public byte GENABLE { get { return (byte)_GENABLE.Get(); } set { _GENABLE.Set(value); } }
		public byte GENCLR { get { return (byte)_GENCLR.Get(); } set { _GENCLR.Set(value); } }
		public byte FIFOCLR { get { return (byte)_FIFOCLR.Get(); } set { _FIFOCLR.Set(value); } }
		public byte SWTRIG { get { return (byte)_SWTRIG.Get(); } set { _SWTRIG.Set(value); } }
		public byte PDENABLE { get { return (byte)_PDENABLE.Get(); } set { _PDENABLE.Set(value); } }
		public byte PDADDCLR { get { return (byte)_PDADDCLR.Get(); } set { _PDADDCLR.Set(value); } }
		public byte FOVERRUN { get { return (byte)_FOVERRUN.Get(); } set { _FOVERRUN.Set(value); } }
		public byte AOFOVERFLOW { get { return (byte)_AOFOVERFLOW.Get(); } set { _AOFOVERFLOW.Set(value); } }
		public byte PRETRIGGER { get { return (byte)_PRETRIGGER.Get(); } set { _PRETRIGGER.Set(value); } }
		public byte ACS { get { return (byte)_ACS.Get(); } set { _ACS.Set(value); } }
		public byte TRIGSRC { get { return (byte)_TRIGSRC.Get(); } set { _TRIGSRC.Set(value); } }
		public byte TRIGPOL { get { return (byte)_TRIGPOL.Get(); } set { _TRIGPOL.Set(value); } }
		public byte ATC { get { return (byte)_ATC.Get(); } set { _ATC.Set(value); } }
		public byte INTPMODE { get { return (byte)_INTPMODE.Get(); } set { _INTPMODE.Set(value); } }
		public byte BNCOUT { get { return (byte)_BNCOUT.Get(); } set { _BNCOUT.Set(value); } }
		public byte BNCPOL { get { return (byte)_BNCPOL.Get(); } set { _BNCPOL.Set(value); } }
		public byte BNCSRC { get { return (byte)_BNCSRC.Get(); } set { _BNCSRC.Set(value); } }
		public byte BNC50OHMS { get { return (byte)_BNC50OHMS.Get(); } set { _BNC50OHMS.Set(value); } }
		public byte BNCOUTPUT { get { return (byte)_BNCOUTPUT.Get(); } set { _BNCOUTPUT.Set(value); } }
		public byte SMCOUT { get { return (byte)_SMCOUT.Get(); } set { _SMCOUT.Set(value); } }
		public byte SMCPOL { get { return (byte)_SMCPOL.Get(); } set { _SMCPOL.Set(value); } }
		public byte SMCSRC { get { return (byte)_SMCSRC.Get(); } set { _SMCSRC.Set(value); } }
		public byte ENCCWMODE { get { return (byte)_ENCCWMODE.Get(); } set { _ENCCWMODE.Set(value); } }
		public byte ENCSDMODE { get { return (byte)_ENCSDMODE.Get(); } set { _ENCSDMODE.Set(value); } }
		public byte ENCTRIGEN { get { return (byte)_ENCTRIGEN.Get(); } set { _ENCTRIGEN.Set(value); } }
		public byte ENCHIDIR { get { return (byte)_ENCHIDIR.Get(); } set { _ENCHIDIR.Set(value); } }
		public byte ENCLOWDIR { get { return (byte)_ENCLOWDIR.Get(); } set { _ENCLOWDIR.Set(value); } }
		public byte ENCPOWER { get { return (byte)_ENCPOWER.Get(); } set { _ENCPOWER.Set(value); } }
		public byte ENCCLRCNT { get { return (byte)_ENCCLRCNT.Get(); } set { _ENCCLRCNT.Set(value); } }
		public byte ENCSLSTART { get { return (byte)_ENCSLSTART.Get(); } set { _ENCSLSTART.Set(value); } }
		public byte ENCSELECT { get { return (byte)_ENCSELECT.Get(); } set { _ENCSELECT.Set(value); } }
		public byte ENCFILTER { get { return (byte)_ENCFILTER.Get(); } set { _ENCFILTER.Set(value); } }
		public byte PLLSTATUS { get { return (byte)_PLLSTATUS.Get(); } set { _PLLSTATUS.Set(value); } }
		public byte PDMODEEN { get { return (byte)_PDMODEEN.Get(); } set { _PDMODEEN.Set(value); } }
		public byte PDMODEABS { get { return (byte)_PDMODEABS.Get(); } set { _PDMODEABS.Set(value); } }
		public byte PDCHAN { get { return (byte)_PDCHAN.Get(); } set { _PDCHAN.Set(value); } }
		public byte EXTFORMAT { get { return (byte)_EXTFORMAT.Get(); } set { _EXTFORMAT.Set(value); } }
		public byte DUALTRIGGERENABLE { get { return (byte)_DUALTRIGGERENABLE.Get(); } set { _DUALTRIGGERENABLE.Set(value); } }
		public byte ADCLOCKEN { get { return (byte)_ADCLOCKEN.Get(); } set { _ADCLOCKEN.Set(value); } }
		public byte REFENABLE { get { return (byte)_REFENABLE.Get(); } set { _REFENABLE.Set(value); } }
		public byte PLLCHIPENABLE { get { return (byte)_PLLCHIPENABLE.Get(); } set { _PLLCHIPENABLE.Set(value); } }
		public byte SELECT_3G { get { return (byte)_SELECT_3G.Get(); } set { _SELECT_3G.Set(value); } }
		public byte PLLFLIP { get { return (byte)_PLLFLIP.Get(); } set { _PLLFLIP.Set(value); } }
		public byte CLOCK50OHMS { get { return (byte)_CLOCK50OHMS.Get(); } set { _CLOCK50OHMS.Set(value); } }
		public byte CLOCKMODE { get { return (byte)_CLOCKMODE.Get(); } set { _CLOCKMODE.Set(value); } }
		public byte RXPLLRST { get { return (byte)_RXPLLRST.Get(); } set { _RXPLLRST.Set(value); } }
		public byte MEMPLLRST { get { return (byte)_MEMPLLRST.Get(); } set { _MEMPLLRST.Set(value); } }
		public byte MEMORYEN { get { return (byte)_MEMORYEN.Get(); } set { _MEMORYEN.Set(value); } }
		public byte PCR_MRESET { get { return (byte)_PCR_MRESET.Get(); } set { _PCR_MRESET.Set(value); } }
		public byte IOENABLE { get { return (byte)_IOENABLE.Get(); } set { _IOENABLE.Set(value); } }
		public byte USER_WP { get { return (byte)_USER_WP.Get(); } set { _USER_WP.Set(value); } }
		public byte EEPRE { get { return (byte)_EEPRE.Get(); } set { _EEPRE.Set(value); } }
		public byte TESTPOWER { get { return (byte)_TESTPOWER.Get(); } set { _TESTPOWER.Set(value); } }
		public byte ADATALOCK { get { return (byte)_ADATALOCK.Get(); } set { _ADATALOCK.Set(value); } }
		public byte BDATALOCK { get { return (byte)_BDATALOCK.Get(); } set { _BDATALOCK.Set(value); } }
		public byte MEMORYLOCK { get { return (byte)_MEMORYLOCK.Get(); } set { _MEMORYLOCK.Set(value); } }
		public byte MEMORYREADY { get { return (byte)_MEMORYREADY.Get(); } set { _MEMORYREADY.Set(value); } }
		public byte LOCK_1_0 { get { return (byte)_LOCK_1_0.Get(); } set { _LOCK_1_0.Set(value); } }
		public byte ARM { get { return (byte)_ARM.Get(); } set { _ARM.Set(value); } }
		public byte AOFEMPTY { get { return (byte)_AOFEMPTY.Get(); } set { _AOFEMPTY.Set(value); } }
		public byte ADPOWER { get { return (byte)_ADPOWER.Get(); } set { _ADPOWER.Set(value); } }
		public byte AMPDISABLE { get { return (byte)_AMPDISABLE.Get(); } set { _AMPDISABLE.Set(value); } }
		public byte PCR_OVERTEMP { get { return (byte)_PCR_OVERTEMP.Get(); } set { _PCR_OVERTEMP.Set(value); } }
		public byte PCR_POWERON { get { return (byte)_PCR_POWERON.Get(); } set { _PCR_POWERON.Set(value); } }
		public byte CALIBRATE { get { return (byte)_CALIBRATE.Get(); } set { _CALIBRATE.Set(value); } }
		public byte CALCOMMAND { get { return (byte)_CALCOMMAND.Get(); } set { _CALCOMMAND.Set(value); } }
		public byte ADSYNC { get { return (byte)_ADSYNC.Get(); } set { _ADSYNC.Set(value); } }
		public byte INTERLEAVEW { get { return (byte)_INTERLEAVEW.Get(); } set { _INTERLEAVEW.Set(value); } }
		public byte NOGRAY { get { return (byte)_NOGRAY.Get(); } set { _NOGRAY.Set(value); } }
		public byte NOTRIGPOS { get { return (byte)_NOTRIGPOS.Get(); } set { _NOTRIGPOS.Set(value); } }
		public byte FREEZE { get { return (byte)_FREEZE.Get(); } set { _FREEZE.Set(value); } }
		public byte CHANNEL_B { get { return (byte)_CHANNEL_B.Get(); } set { _CHANNEL_B.Set(value); } }
		public byte SINGLE_CHAN { get { return (byte)_SINGLE_CHAN.Get(); } set { _SINGLE_CHAN.Set(value); } }
		public byte TRIGWIDTH { get { return (byte)_TRIGWIDTH.Get(); } set { _TRIGWIDTH.Set(value); } }
		public byte SLICECONT { get { return (byte)_SLICECONT.Get(); } set { _SLICECONT.Set(value); } }
		public byte SLICEENABLE { get { return (byte)_SLICEENABLE.Get(); } set { _SLICEENABLE.Set(value); } }
		public byte SLICEFIFO { get { return (byte)_SLICEFIFO.Get(); } set { _SLICEFIFO.Set(value); } }
		public byte SLICETHRESHOLD { get { return (byte)_SLICETHRESHOLD.Get(); } set { _SLICETHRESHOLD.Set(value); } }
		public byte SLICETHRESPOL { get { return (byte)_SLICETHRESPOL.Get(); } set { _SLICETHRESPOL.Set(value); } }
		public byte SLICETHRESCHAN { get { return (byte)_SLICETHRESCHAN.Get(); } set { _SLICETHRESCHAN.Set(value); } }
		public byte WDEC { get { return (byte)_WDEC.Get(); } set { _WDEC.Set(value); } }
		/// <summary>
		/// Each LED is a two-bit field. The enum value is cast to uint on write and back to
		/// LedColors on read.
		/// </summary>
		public LedColors LED1 { get { return (LedColors)_LED1.Get(); } set { _LED1.Set((uint)value); } }
		public LedColors LED2 { get { return (LedColors)_LED2.Get(); } set { _LED2.Set((uint)value); } }
		public LedColors LED3 { get { return (LedColors)_LED3.Get(); } set { _LED3.Set((uint)value); } }
		public LedColors LED4 { get { return (LedColors)_LED4.Get(); } set { _LED4.Set((uint)value); } }
		public byte BNCCON { get { return (byte)_BNCCON.Get(); } set { _BNCCON.Set(value); } }
		public byte SMCCON { get { return (byte)_SMCCON.Get(); } set { _SMCCON.Set(value); } }
		public byte PDTRANS { get { return (byte)_PDTRANS.Get(); } set { _PDTRANS.Set(value); } }
		public byte PDGATENUM { get { return (byte)_PDGATENUM.Get(); } set { _PDGATENUM.Set(value); } }
		public byte NGPR { get { return (byte)_NGPR.Get(); } set { _NGPR.Set(value); } }
		public byte MTCNT { get { return (byte)_MTCNT.Get(); } set { _MTCNT.Set(value); } }
		public byte SAMPLERATE { get { return (byte)_SAMPLERATE.Get(); } set { _SAMPLERATE.Set(value); } }
		public byte PCBREV { get { return (byte)_PCBREV.Get(); } set { _PCBREV.Set(value); } }
		public byte AGAIN { get { return (byte)_AGAIN.Get(); } set { _AGAIN.Set(value); } }
		public byte BGAIN { get { return (byte)_BGAIN.Get(); } set { _BGAIN.Set(value); } }
		public byte A_OFFSET { get { return (byte)_A_OFFSET.Get(); } set { _A_OFFSET.Set(value); } }
		public byte B_OFFSET { get { return (byte)_B_OFFSET.Get(); } set { _B_OFFSET.Set(value); } }
		public byte MEMORY { get { return (byte)_MEMORY.Get(); } set { _MEMORY.Set(value); } }
		public byte PROFILE { get { return (byte)_PROFILE.Get(); } set { _PROFILE.Set(value); } }
		public byte THRESHOLD { get { return (byte)_THRESHOLD.Get(); } set { _THRESHOLD.Set(value); } }
		/// <summary>
		/// TESTSEL is exposed as uint although the register is built as a single byte at 0x4A.
		/// </summary>
		public uint TESTSEL { get { return _TESTSEL.Get(); } set { _TESTSEL.Set(value); } }
		public byte TDCLUTLOAD { get { return (byte)_TDCLUTLOAD.Get(); } set { _TDCLUTLOAD.Set(value); } }
		public byte TDCCONTROL { get { return (byte)_TDCCONTROL.Get(); } set { _TDCCONTROL.Set(value); } }
		/// <summary>
		/// ushort properties cast the register value, keeping only its low sixteen bits on read.
		/// </summary>
		public ushort ENCDATA { get { return (ushort)_ENCDATA.Get(); } set { _ENCDATA.Set(value); } }
		public ushort ENCINC { get { return (ushort)_ENCINC.Get(); } set { _ENCINC.Set(value); } }
		public ushort PDTHRES { get { return (ushort)_PDTHRES.Get(); } set { _PDTHRES.Set(value); } }
		public ushort FOLNEGOFF { get { return (ushort)_FOLNEGOFF.Get(); } set { _FOLNEGOFF.Set(value); } }
		public ushort FPOSTDELAY { get { return (ushort)_FPOSTDELAY.Get(); } set { _FPOSTDELAY.Set(value); } }
		public uint DUALTRIGGERDELAY1 { get { return _DUALTRIGGERDELAY1.Get(); } set { _DUALTRIGGERDELAY1.Set(value); } }
		public uint DUALTRIGGERDELAY2 { get { return _DUALTRIGGERDELAY2.Get(); } set { _DUALTRIGGERDELAY2.Set(value); } }
		public uint DUALTRIGGERDELAY3 { get { return _DUALTRIGGERDELAY3.Get(); } set { _DUALTRIGGERDELAY3.Set(value); } }
		public uint DUALTRIGGERDELAY4 { get { return _DUALTRIGGERDELAY4.Get(); } set { _DUALTRIGGERDELAY4.Set(value); } }
		public ushort IODELAYA { get { return (ushort)_IODELAYA.Get(); } set { _IODELAYA.Set(value); } }
		public ushort IODELAYB { get { return (ushort)_IODELAYB.Get(); } set { _IODELAYB.Set(value); } }
		/// <summary>
		/// The int is cast to uint for writing, so a negative value is written as its
		/// two's-complement bit pattern; for example, -1 becomes 0xFFFFFFFF.
		/// </summary>
		public int TDCLUTSIZE { get { return (int)_TDCLUTSIZE.Get(); } set { _TDCLUTSIZE.Set((uint)value); } }
		public ushort TDCMAX { get { return (ushort)_TDCMAX.Get(); } set { _TDCMAX.Set(value); } }
		public ushort TDCMIN { get { return (ushort)_TDCMIN.Get(); } set { _TDCMIN.Set(value); } }
		public uint ENCLLP { get { return _ENCLLP.Get(); } set { _ENCLLP.Set(value); } }
		public uint ENCULP { get { return _ENCULP.Get(); } set { _ENCULP.Set(value); } }
		public uint ENCCP { get { return _ENCCP.Get(); } set { _ENCCP.Set(value); } }
		public uint PDOFF { get { return _PDOFF.Get(); } set { _PDOFF.Set(value); } }
		public uint PDGLEN { get { return _PDGLEN.Get(); } set { _PDGLEN.Set(value); } }
		public uint ACQLEN { get { return _ACQLEN.Get(); } set { _ACQLEN.Set(value); } }
		public uint CACQLEN { get { return _CACQLEN.Get(); } set { _CACQLEN.Set(value); } }
		public uint CPOSTDELAY { get { return _CPOSTDELAY.Get(); } set { _CPOSTDELAY.Set(value); } }
		public uint WDGOFF { get { return _WDGOFF.Get(); } set { _WDGOFF.Set(value); } }
		public uint WDGLEN { get { return _WDGLEN.Get(); } set { _WDGLEN.Set(value); } }
		public uint WDGNA { get { return _WDGNA.Get(); } set { _WDGNA.Set(value); } }
		public uint NUMWF { get { return _NUMWF.Get(); } set { _NUMWF.Set(value); } }
		public uint TRIGCNT { get { return _TRIGCNT.Get(); } set { _TRIGCNT.Set(value); } }
		public uint TRANSFERCNT { get { return _TRANSFERCNT.Get(); } set { _TRANSFERCNT.Set(value); } }
		/// <summary>
		/// Reads cast uint to int, so a register value of 0x80000000 or more reads back as
		/// negative; for example, 0x80000000 gives -2147483648.
		/// </summary>
		public int MAXDMATFERCNT { get { return (int)_MAXDMATFERCNT.Get(); } set { _MAXDMATFERCNT.Set((uint)value); } }
		public uint MTHOLDOFF { get { return _MTHOLDOFF.Get(); } set { _MTHOLDOFF.Set(value); } }
		/// <summary>
		/// Same int cast as MAXDMATFERCNT: register values at or above 2^31 read back negative.
		/// </summary>
		public int TIMER { get { return (int)_TIMER.Get(); } set { _TIMER.Set((uint)value); } }
		public uint DATA { get { return _DATA.Get(); } set { _DATA.Set(value); } }
		public uint PLLD { get { return _PLLD.Get(); } set { _PLLD.Set(value); } }
		public uint OVERRUNCNT { get { return _OVERRUNCNT.Get(); } set { _OVERRUNCNT.Set(value); } }
		public uint SLICEFIFOLENGTH { get { return _SLICEFIFOLENGTH.Get(); } set { _SLICEFIFOLENGTH.Set(value); } }
		public uint SLICE_THRESSIZE { get { return _SLICE_THRESSIZE.Get(); } set { _SLICE_THRESSIZE.Set(value); } }
		public uint SLICE_WINSIZE_1 { get { return _SLICE_WINSIZE_1.Get(); } set { _SLICE_WINSIZE_1.Set(value); } }
		public uint SLICE_WINSIZE_2 { get { return _SLICE_WINSIZE_2.Get(); } set { _SLICE_WINSIZE_2.Set(value); } }
		public uint SLICE_WINSIZE_3 { get { return _SLICE_WINSIZE_3.Get(); } set { _SLICE_WINSIZE_3.Set(value); } }
		public uint SLICE_WINSTART_1 { get { return _SLICE_WINSTART_1.Get(); } set { _SLICE_WINSTART_1.Set(value); } }
		public uint SLICE_WINSTART_2 { get { return _SLICE_WINSTART_2.Get(); } set { _SLICE_WINSTART_2.Set(value); } }
		public uint SLICE_WINSTART_3 { get { return _SLICE_WINSTART_3.Get(); } set { _SLICE_WINSTART_3.Set(value); } }
		public uint SLICE_WINSTART_4 { get { return _SLICE_WINSTART_4.Get(); } set { _SLICE_WINSTART_4.Set(value); } }
		/// <summary>
		/// Reads the three-byte version register as a uint.
		/// </summary>
		public uint FPGAVERSION { get { return _FPGAVERSION.Get(); } set { _FPGAVERSION.Set(value); } }
		/// <summary>
		/// Follower 1 is bank 0. Each get and set writes RSSEL before touching the window, so it
		/// never relies on the bank left by an earlier access.
		/// </summary>
		public byte FOL1CHAN { get { _RSSEL.Set(0); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(0); _FOLCHAN.Set(value); } }
		public uint FOL1LEN { get { _RSSEL.Set(0); return _FOLLEN.Get(); } set { _RSSEL.Set(0); _FOLLEN.Set(value); } }
		public byte FOL1MODEA { get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(0); _FOLMODEA.Set(value); } }
		public byte FOL1MODEPT { get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(0); _FOLMODEPT.Set(value); } }
		public uint FOL1OFF { get { _RSSEL.Set(0); return _FOLOFF.Get(); } set { _RSSEL.Set(0); _FOLOFF.Set(value); } }
		public ushort FOL1THRES { get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(0); _FOLTHRES.Set(value); } }
		/// <summary>
		/// Follower 2 is bank 1. Setting FOL2CHAN to 3 writes 1 to RSSEL, then writes 3 into bits
		/// 2..3 of 0x11.
		/// </summary>
		public byte FOL2CHAN { get { _RSSEL.Set(1); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(1); _FOLCHAN.Set(value); } }
		public uint FOL2LEN { get { _RSSEL.Set(1); return _FOLLEN.Get(); } set { _RSSEL.Set(1); _FOLLEN.Set(value); } }
		public byte FOL2MODEA { get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(1); _FOLMODEA.Set(value); } }
		public byte FOL2MODEPT { get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(1); _FOLMODEPT.Set(value); } }
		public uint FOL2OFF { get { _RSSEL.Set(1); return _FOLOFF.Get(); } set { _RSSEL.Set(1); _FOLOFF.Set(value); } }
		/// <summary>
		/// A REF accessor exists only for followers 2 and 4; followers 1 and 3 expose none.
		/// </summary>
		public byte FOL2REF { get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(1); _FOLREF.Set(value); } }
		public ushort FOL2THRES { get { _RSSEL.Set(1); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(1); _FOLTHRES.Set(value); } }
		/// <summary>
		/// Follower 3 is bank 2, following the same select-then-access pattern.
		/// </summary>
		public byte FOL3CHAN { get { _RSSEL.Set(2); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(2); _FOLCHAN.Set(value); } }
		public uint FOL3LEN { get { _RSSEL.Set(2); return _FOLLEN.Get(); } set { _RSSEL.Set(2); _FOLLEN.Set(value); } }
		public byte FOL3MODEA { get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(2); _FOLMODEA.Set(value); } }
		public byte FOL3MODEPT { get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(2); _FOLMODEPT.Set(value); } }
		public uint FOL3OFF { get { _RSSEL.Set(2); return _FOLOFF.Get(); } set { _RSSEL.Set(2); _FOLOFF.Set(value); } }
		public ushort FOL3THRES { get { _RSSEL.Set(2); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(2); _FOLTHRES.Set(value); } }
		/// <summary>
		/// Follower 4 is bank 3. RSSEL is three bits wide, but these accessors use only banks 0..3.
		/// </summary>
		public byte FOL4CHAN { get { _RSSEL.Set(3); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(3); _FOLCHAN.Set(value); } }
		public uint FOL4LEN { get { _RSSEL.Set(3); return _FOLLEN.Get(); } set { _RSSEL.Set(3); _FOLLEN.Set(value); } }
		public byte FOL4MODEA { get { _RSSEL.Set(3); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(3); _FOLMODEA.Set(value); } }
		public byte FOL4MODEPT { get { _RSSEL.Set(3); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(3); _FOLMODEPT.Set(value); } }
		public uint FOL4OFF { get { _RSSEL.Set(3); return _FOLOFF.Get(); } set { _RSSEL.Set(3); _FOLOFF.Set(value); } }
		/// <summary>
		/// Writes follower 4's reference into bits 4..5 of 0x11 after selecting bank 3.
		/// </summary>
		public byte FOL4REF { get { _RSSEL.Set(3); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(3); _FOLREF.Set(value); } }
		public ushort FOL4THRES { get { _RSSEL.Set(3); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(3); _FOLTHRES.Set(value); } }
		#endregion

		/// <summary>
		/// Creates one register object per FPGA register; subclasses add theirs after calling this.
		/// </summary>
		protected virtual void SetupRegisters()
		{
			// Each constructor call takes P, the address, the access width, a mask and the mask's
			// shift. The mask 0x07 here gives RSSEL a range of 0..7.
			_RSSEL = new TRegister(P, 0x10, eREG_SIZE.RBW_BYTE, 0x07, 0);
			// Address 0x11 packs four follower fields: mode A in bit 0, mode PT in bit 1, channel
			// in bits 2..3 (0..3) and reference in bits 4..5.
			_FOLMODEA = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_FOLMODEPT = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_FOLCHAN = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_FOLREF = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x30, 4);
			// The threshold is a word at 0x12. 0x14 belongs to the RTG variant, so offset and
			// length start at 0x18 and 0x1C.
			_FOLTHRES = new TRegWord(P, 0x12);
			_FOLOFF = new TRegLong(P, 0x18);
			_FOLLEN = new TRegLong(P, 0x1C);
			// Address 0x20 holds seven single-bit control flags, bits 0..6. Because they share a
			// byte, each write must keep the other bits intact.
			_AENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_GENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_GENCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_FIFOCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_SWTRIG = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_PDENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_PDADDCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x40, 6);
			// Address 0x21 holds the overrun, overflow and pretrigger bits, with ACS in bits 3..6.
			_FOVERRUN = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_AOFOVERFLOW = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PRETRIGGER = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x04, 2);
			// Mask 0x78 with shift 3 makes ACS a four-bit field, value range 0..15.
			_ACS = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x78, 3);
			// Trigger source takes bits 0..2 (0..7); trigger polarity takes bits 3..4 (0..3).
			_TRIGSRC = new TRegister(P, 0x22, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_TRIGPOL = new TRegister(P, 0x22, eREG_SIZE.RBW_BYTE, 0x18, 3);
			// ATC has the low nibble of 0x23 to itself; INTPMODE uses the low two bits of 0x24.
			_ATC = new TRegister(P, 0x23, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_INTPMODE = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x03, 0);
			// BNC output settings in 0x25: output mode in bits 0..1, polarity in bit 2, source in
			// bits 3..5, then the 50-ohm and output-enable bits.
			_BNCOUT = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_BNCPOL = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_BNCSRC = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x38, 3);
			_BNC50OHMS = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_BNCOUTPUT = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// The SMC connector uses the same bit layout at 0x26 as the BNC's low six bits.
			_SMCOUT = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_SMCPOL = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_SMCSRC = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x38, 3);
			// Address 0x27 packs eight single-bit encoder flags. Select and filter follow in 0x28,
			// at bits 0..2 and 3..4.
			_ENCCWMODE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_ENCSDMODE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_ENCTRIGEN = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_ENCHIDIR = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_ENCLOWDIR = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_ENCPOWER = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_ENCCLRCNT = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_ENCSLSTART = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_ENCSELECT = new TRegister(P, 0x28, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_ENCFILTER = new TRegister(P, 0x28, eREG_SIZE.RBW_BYTE, 0x18, 3);
			// PLLSTATUS is bit 0 of 0x29; PDMODEEN, PDMODEABS and the two-bit PDCHAN share 0x2A.
			_PLLSTATUS = new TRegister(P, 0x29, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PDMODEEN = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PDMODEABS = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PDCHAN = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_EXTFORMAT = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_DUALTRIGGERENABLE = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x02, 1);
			// Address 0x2C gathers the clock and PLL enables in bits 0..5, with CLOCKMODE taking
			// the top two bits.
			_ADCLOCKEN = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_REFENABLE = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PLLCHIPENABLE = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_SELECT_3G = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_PLLFLIP = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_CLOCK50OHMS = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x20, 5);
			// Mask 0xC0 with shift 6 gives CLOCKMODE a range of 0..3.
			_CLOCKMODE = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0xC0, 6);
			// Address 0x2D holds the reset, enable, write-protect and power bits, one per bit.
			_RXPLLRST = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_MEMPLLRST = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_MEMORYEN = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_PCR_MRESET = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_IOENABLE = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_USER_WP = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_EEPRE = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_TESTPOWER = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// Address 0x2E holds the lock, ready, arm and empty flags. ADBUSY, in bit 7, is also
			// reachable through the public field.
			_ADATALOCK = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_BDATALOCK = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_MEMORYLOCK = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_MEMORYREADY = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_LOCK_1_0 = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_ARM = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_AOFEMPTY = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_ADBUSY = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// Address 0x2F holds the A/D power, amplifier, PCR, calibration, sync and interleave
			// bits.
			_ADPOWER = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_AMPDISABLE = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PCR_OVERTEMP = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_PCR_POWERON = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_CALIBRATE = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_CALCOMMAND = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_ADSYNC = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_INTERLEAVEW = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// Address 0x30 holds six single-bit acquisition options in bits 0..5.
			_NOGRAY = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_NOTRIGPOS = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_FREEZE = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_CHANNEL_B = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_SINGLE_CHAN = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_TRIGWIDTH = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x20, 5);
			// Address 0x31 holds the slice flags in bits 0..4, with a two-bit threshold channel in
			// bits 5..6.
			_SLICECONT = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_SLICEENABLE = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_SLICEFIFO = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_SLICETHRESHOLD = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_SLICETHRESPOL = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_SLICETHRESCHAN = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x60, 5);
			// WDEC is the low nibble of 0x32, so it ranges 0..15.
			_WDEC = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			// Four two-bit LED fields fill address 0x33 from the low bits up, LED1 through LED4.
			_LED1 = new TRegister(P, 0x33, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_LED2 = new TRegister(P, 0x33, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_LED3 = new TRegister(P, 0x33, eREG_SIZE.RBW_BYTE, 0x30, 4);
			_LED4 = new TRegister(P, 0x33, eREG_SIZE.RBW_BYTE, 0xC0, 6);
			// These three bits of 0x34 carry no property; they exist only to build i2c_3 below.
			_MEMSDA = new TRegister(P, 0x34, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_MEMSCL = new TRegister(P, 0x34, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_MEMDRIVE = new TRegister(P, 0x34, eREG_SIZE.RBW_BYTE, 0x04, 2);
			// Full-byte registers run from 0x39 to 0x4E, one address each.
			_BNCCON = new TRegByte(P, 0x39);
			_SMCCON = new TRegByte(P, 0x3A);
			_PDTRANS = new TRegByte(P, 0x3B);
			_PDGATENUM = new TRegByte(P, 0x3C);
			_NGPR = new TRegByte(P, 0x3D);
			_MTCNT = new TRegByte(P, 0x3E);
			_SAMPLERATE = new TRegByte(P, 0x3F);
			_PCBREV = new TRegByte(P, 0x40);
			// The command and data bytes have no properties; they are used only by i2c_1.
			_I2CCMD = new TRegByte(P, 0x41);
			_I2CDATA = new TRegByte(P, 0x42);
			_AGAIN = new TRegByte(P, 0x43);
			_BGAIN = new TRegByte(P, 0x44);
			_A_OFFSET = new TRegByte(P, 0x45);
			_B_OFFSET = new TRegByte(P, 0x46);
			_MEMORY = new TRegByte(P, 0x47);
			_PROFILE = new TRegByte(P, 0x48);
			_THRESHOLD = new TRegByte(P, 0x49);
			_TESTSEL = new TRegByte(P, 0x4A);
			_TDCLUTLOAD = new TRegByte(P, 0x4B);
			_TDCSIZE = new TRegByte(P, 0x4C);
			_TDCCMD = new TRegByte(P, 0x4D);
			_TDCCONTROL = new TRegByte(P, 0x4E);
			// Word registers run from 0x50 to 0x6A in steps of two.
			_ENCDATA = new TRegWord(P, 0x50);
			_ENCINC = new TRegWord(P, 0x52);
			_PDTHRES = new TRegWord(P, 0x54);
			_FOLNEGOFF = new TRegWord(P, 0x56);
			_FPOSTDELAY = new TRegWord(P, 0x58);
			_DUALTRIGGERDELAY1 = new TRegWord(P, 0x5A);
			_DUALTRIGGERDELAY2 = new TRegWord(P, 0x5C);
			_DUALTRIGGERDELAY3 = new TRegWord(P, 0x5E);
			_DUALTRIGGERDELAY4 = new TRegWord(P, 0x60);
			_IODELAYA = new TRegWord(P, 0x62);
			_IODELAYB = new TRegWord(P, 0x64);
			_TDCLUTSIZE = new TRegWord(P, 0x66);
			_TDCMAX = new TRegWord(P, 0x68);
			_TDCMIN = new TRegWord(P, 0x6A);
			// Long registers run from 0x6C to 0xE8 in steps of four.
			_ENCLLP = new TRegLong(P, 0x6C);
			_ENCULP = new TRegLong(P, 0x70);
			_ENCCP = new TRegLong(P, 0x74);
			_PDOFF = new TRegLong(P, 0x78);
			_PDGLEN = new TRegLong(P, 0x7C);
			_ACQLEN = new TRegLong(P, 0x80);
			_CACQLEN = new TRegLong(P, 0x84);
			_CPOSTDELAY = new TRegLong(P, 0x88);
			_WDGOFF = new TRegLong(P, 0x8C);
			_WDGLEN = new TRegLong(P, 0x90);
			_WDGNA = new TRegLong(P, 0x94);
			_NUMWF = new TRegLong(P, 0x98);
			_TRIGCNT = new TRegLong(P, 0x9C);
			_TRANSFERCNT = new TRegLong(P, 0xA0);
			_MAXDMATFERCNT = new TRegLong(P, 0xA4);
			_MTHOLDOFF = new TRegLong(P, 0xA8);
			_TIMER = new TRegLong(P, 0xAC);
			_DATA = new TRegLong(P, 0xB0);
			_PLLD = new TRegLong(P, 0xB4);
			_OVERRUNCNT = new TRegLong(P, 0xB8);
			_SLICEFIFOLENGTH = new TRegLong(P, 0xBC);
			_SLICE_THRESSIZE = new TRegLong(P, 0xC0);
			_SLICE_WINSIZE_1 = new TRegLong(P, 0xC4);
			_SLICE_WINSIZE_2 = new TRegLong(P, 0xC8);
			_SLICE_WINSIZE_3 = new TRegLong(P, 0xCC);
			_SLICE_WINSTART_1 = new TRegLong(P, 0xD0);
			_SLICE_WINSTART_2 = new TRegLong(P, 0xD4);
			_SLICE_WINSTART_3 = new TRegLong(P, 0xD8);
			_SLICE_WINSTART_4 = new TRegLong(P, 0xDC);
			_TDCWRITEDATA = new TRegLong(P, 0xE0);
			_TDCREADDATA = new TRegLong(P, 0xE4);
			_ADSERIAL = new TRegLong(P, 0xE8);
			_FPGAVERSION = new TReg3Byte(P, 0xEC);
			// The GPRS fields take the low nibble, then the high nibble, of 0x35..0x38. Index 0 is
			// the low nibble of 0x35, index 1 its high nibble, and index 7 the high nibble of
			// 0x38.
			_GPRS = new TRegister[]
			{
				new TRegister(P, 0x35, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x35, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x36, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x36, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x37, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x37, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x38, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x38, eREG_SIZE.RBW_BYTE, 0xF0, 4)
			};

			// Must come after _I2CCMD and _I2CDATA are created above, since the helper is built
			// from those register objects; the third argument is null.
			i2c_1 = new I2C_8xGT(_I2CCMD, _I2CDATA, null);
			// Likewise depends on the three 0x34 bit registers already existing.
			i2c_3 = new I2C_Memory(_MEMSDA, _MEMSCL, _MEMDRIVE);
		}

		/// <summary>
		/// Each peak detector's reference has its own GPRS field.
		/// </summary>
		public void SetReference(int PeakDetector, byte Reference)
		{
			// PeakDetector must be 0..7; any other index throws IndexOutOfRangeException from the
			// array access. The field is four bits wide.
			_GPRS[PeakDetector].Set(Reference);
		}

		/// <summary>
		/// The 0.5 GHz models (the AL8xGT05, S05, 05A and 052A subsystem IDs listed in ALDriver) are
		/// D500 boards; every other model is an xGT board.
		/// </summary>
		private static eBoardStyle StyleOf(ushort SubSystemID)
		{
			// Anything not listed below, including an unknown ID, is treated as an xGT board.
			switch (SubSystemID)
			{
				// These eight subsystem IDs are the D500 boards.
				case 0x0005:
				case 0x0105:
				case 0x1005:
				case 0x1105:
				case 0x1002:
				case 0x1003:
				case 0x1102:
				case 0x1103:
					return eBoardStyle.D500;
				// Every other subsystem ID falls through to xGT, which then picks its image from
				// HighSpeed.
				default:
					return eBoardStyle.xGT;
			}
		}

		/// <summary>
		/// Ignores the DeviceID argument and answers from fpgaOption, which is assigned only in
		/// this class's constructor body, after the base constructor returns.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			return ConfigTagName(fpgaOption);
		}

		/// <summary>
		/// Like ConfigTagName above, this ignores its argument and follows fpgaOption.
		/// </summary>
		protected override string RBFResourceName(ushort DeviceID)
		{
			return RBFResourceName(fpgaOption);
		}

		/// <summary>
		/// Device 0x8311 (the PCI Express xGTe) uses the "AL8xGTe" keys, other devices "AL8xGT".
		/// </summary>
		protected virtual string ConfigTagName(eFPGAOptions Option)
		{
			// Uses the DeviceID property, not an argument. For device 0x8311 and Base1_5Gig the
			// key becomes "AL8xGTe_15_RBFFileName"; for any other device it becomes
			// "AL8xGT_15_RBFFileName".
			string board = (DeviceID == 0x8311) ? "AL8xGTe" : "AL8xGT";
			// Each of the three options maps to one key suffix; any other enum value throws.
			switch (Option)
			{
				case eFPGAOptions.Base0_5Gig:
					return board + "_05_RBFFileName";
				case eFPGAOptions.Base1_0Gig:
					return board + "_10_RBFFileName";
				case eFPGAOptions.Base1_5Gig:
					return board + "_15_RBFFileName";
				// Reached only for an eFPGAOptions value outside the three handled here.
				default:
					throw (new exHardware("Invalid FPGA Option"));
			}
		}

		/// <summary>
		/// Maps the option to an embedded resource name, choosing the file by speed and the suffix
		/// by device.
		/// </summary>
		protected virtual string RBFResourceName(eFPGAOptions Option)
		{
			// For device 0x8311 with Base0_5Gig the name is "nsNorriRix.RBF_Files.AL81GT_e.rbf";
			// for any other device it is "nsNorriRix.RBF_Files.AL81GT.rbf".
			string suffix = (DeviceID == 0x8311) ? "_e.rbf" : ".rbf";
			switch (Option)
			{
				// 0.5, 1.0 and 1.5 GHz map to the AL81GT, AL82GT and AL83GT files respectively.
				case eFPGAOptions.Base0_5Gig:
					return "nsNorriRix.RBF_Files.AL81GT" + suffix;
				case eFPGAOptions.Base1_0Gig:
					return "nsNorriRix.RBF_Files.AL82GT" + suffix;
				case eFPGAOptions.Base1_5Gig:
					return "nsNorriRix.RBF_Files.AL83GT" + suffix;
				// An unhandled option throws here, just as in ConfigTagName.
				default:
					throw (new exHardware("Invalid FPGA Option"));
			}
		}
	}
}
