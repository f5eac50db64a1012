/*
 * Describes the AL4108 FPGA's registers as typed objects and exposes them as properties. The
 * constructor can have the base class load the configuration image, then calls SetupRegisters.
 * SetupRegisters builds one object per register: a byte address plus a mask and shift for bit
 * fields, or a fixed width of one, two, three or four bytes. Each property reads or writes the
 * hardware on every access and casts to a natural C# type. Follower properties write the bank
 * select RSSEL before each access. SetTGC and SetReference run multi-step write sequences over the
 * same objects, and the I2C and DAC helpers are built from them at the end of setup.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL4108
{
	/// <summary>
	/// Register map of the AL4108 FPGA, written from its callers (HW_4108, AL4108 and the C and LG
	/// variants). Small fields share a byte and are written read-modify-write. The follower
	/// registers sit in the banked window 0x11..0x1F: RSSEL (0x10) selects bank n-1 for follower n.
	/// Byte 0x0E and 0x81 belong to the LG and C variants; the other addresses are this map's own.
	/// </summary>
	[Serializable]
	public class FPGA_4108 : Base_FPGA
	{
		#region Registers
		/// <summary>
		/// Bank select with mask 0x07, a three-bit field that holds 0 to 7; the follower properties
		/// below write only 0 to 3. The last bank written stays selected after the property
		/// returns.
		/// </summary>
		protected TRegister _RSSEL;
		/// <summary>
		/// Every follower uses this same set of FOL objects. Which follower a field reaches depends
		/// on the bank last written to RSSEL, so any direct use of these fields must write RSSEL
		/// first.
		/// </summary>
		protected TRegister _FOLMODEA;
		protected TRegister _FOLMODEPT;
		protected TRegister _FOLCHAN;
		protected TRegister _FOLREF;
		protected TRegister _FOLTHRES;
		protected TRegister _FOLOFF;
		protected TRegister _FOLLEN;
		/// <summary>
		/// Byte 0x20 holds AENABLE through DMAABORT, one bit each from bit 0 to bit 7 in
		/// declaration order.
		/// </summary>
		protected TRegister _AENABLE;
		protected TRegister _GENABLE;
		protected TRegister _GENCLR;
		protected TRegister _FIFOCLR;
		protected TRegister _SWTRIG;
		protected TRegister _PDENABLE;
		protected TRegister _PDADDCLR;
		protected TRegister _DMAABORT;
		protected TRegister _FOVERRUN;
		protected TRegister _AOFOVERFLOW;
		protected TRegister _PRETRIGGER;
		protected TRegister _ACS;
		protected TRegister _TRIGSRC;
		protected TRegister _TRIGPOL;
		protected TRegister _ATC;
		protected TRegister _CMS;
		protected TRegister _INTPMODE;
		protected TRegister _ADIMODE;
		protected TRegister _LED0;
		protected TRegister _LED1;
		protected TRegister _BNCOUT;
		protected TRegister _BNCOUTEN;
		protected TRegister _BNCPOL;
		protected TRegister _BNCSRC;
		protected TRegister _BNCTERM;
		protected TRegister _SMCOUT;
		protected TRegister _SMCPOL;
		protected TRegister _SMCSRC;
		protected TRegister _A50TERM;
		protected TRegister _B50TERM;
		protected TRegister _C50TERM;
		protected TRegister _D50TERM;
		protected TRegister _ADCCOUPLE;
		protected TRegister _BDCCOUPLE;
		protected TRegister _CDCCOUPLE;
		protected TRegister _DDCCOUPLE;
		protected TRegister _AADSRC;
		protected TRegister _BADSRC;
		protected TRegister _CADSRC;
		protected TRegister _DADSRC;
		/// <summary>
		/// The two TCR enable bits, polarity and three-bit source share byte 0x2A; the TLE1 and
		/// TLE2 fields fill bytes 0x2B and 0x2C.
		/// </summary>
		protected TRegister _TCRLE1E;
		protected TRegister _TCRLE2E;
		protected TRegister _TCRPOL;
		protected TRegister _TCRSRC;
		protected TRegister _TLE1AMASK;
		protected TRegister _TLE1APOL;
		protected TRegister _TLE1BMASK;
		protected TRegister _TLE1BPOL;
		protected TRegister _TLE1CMASK;
		protected TRegister _TLE1CPOL;
		protected TRegister _TLE1DMASK;
		protected TRegister _TLE1DPOL;
		protected TRegister _TLE2AMASK;
		protected TRegister _TLE2APOL;
		protected TRegister _TLE2BMASK;
		protected TRegister _TLE2BPOL;
		protected TRegister _TLE2CMASK;
		protected TRegister _TLE2CPOL;
		protected TRegister _TLE2DMASK;
		protected TRegister _TLE2DPOL;
		protected TRegister _ENCCWMODE;
		protected TRegister _ENCSDMODE;
		protected TRegister _ENCTRIGEN;
		protected TRegister _ENCHIDIR;
		protected TRegister _ENCLOWDIR;
		protected TRegister _ENCPOWER;
		protected TRegister _ENCCLRCNT;
		protected TRegister _ENCSLSTART;
		protected TRegister _ENCSELECT;
		/// <summary>
		/// ADCSEL is the low four bits of 0x2F (values 0 to 15) and ADCBUSY is bit 4 of the same
		/// byte.
		/// </summary>
		protected TRegister _ADCSEL;
		protected TRegister _ADCBUSY;
		protected TRegister _PLLCILE;
		protected TRegister _PLLSC;
		protected TRegister _PLLSD;
		protected TRegister _PLLSTATUS;
		protected TRegister _PDMODEEN;
		protected TRegister _PDMODEABS;
		protected TRegister _PDCHAN;
		/// <summary>
		/// The three DAC busy bits have no public property and are reached only through the RegDac
		/// helpers built in SetupRegisters.
		/// </summary>
		protected TRegister _DAC1BUSY;
		protected TRegister _DAC2BUSY;
		protected TRegister _DAC3BUSY;
		/// <summary>
		/// TGCMODE and TGCSEL have no public property; in this class only SetTGC and LoadTGCTable
		/// write them.
		/// </summary>
		protected TRegister _TGCMODE;
		protected TRegister _TGCSEL;
		protected TRegister _BNCCON;
		protected TRegister _SMCCON;
		protected TRegister _AINRANGE;
		protected TRegister _BINRANGE;
		protected TRegister _PDTRANS;
		protected TRegister _PDGATENUM;
		protected TRegister _NGPR;
		protected TRegister _NSPR;
		protected TRegister _MTCNT;
		protected TRegister _SAMPLERATE;
		protected TRegister _PCBREV;
		/// <summary>
		/// The I2C command and data bytes are used only to build the i2c helper.
		/// </summary>
		protected TRegister _I2CCMD;
		protected TRegister _I2CDATA;
		protected TRegister _TGCDATA;
		protected TRegister _ENCDATA;
		protected TRegister _ENCINC;
		protected TRegister _ADCDATA;
		protected TRegister _PDTHRES;
		protected TRegister _FOLNEGOFF;
		protected TRegister _FPOSTDELAY;
		/// <summary>
		/// The DAC data words are reached only through RegDac1 to RegDac3.
		/// </summary>
		protected TRegister _DAC1;
		protected TRegister _DAC2;
		protected TRegister _DAC3;
		protected TRegister _TGCADDR;
		protected TRegister _TGCLEN;
		protected TRegister _TGCGATESTART;
		protected TRegister _TGCHOLDOFF;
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
		protected TRegister _TIMER;
		protected TRegister _DATA;
		protected TRegister _FPGAVERSION;
		/// <summary>
		/// Holds fourteen four-bit fields, two per byte; it backs both SetReference and the GPRS8
		/// to GPRS13 properties.
		/// </summary>
		protected TRegister[] _GPRS;
		#endregion

		/// <summary>
		/// These helpers are assigned at the end of the base SetupRegisters. They stay null if an
		/// override of SetupRegisters does not call the base.
		/// </summary>
		public II2C i2c;
		public IRegDAC RegDac1;
		public IRegDAC RegDac2;
		public IRegDAC RegDac3;

		/// <summary>
		/// With LoadRBF the bridge is reset and the FPGA is configured with the board's image before
		/// the registers are set up.
		/// </summary>
		public FPGA_4108(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
			// With LoadRBF false no image is loaded, but the register objects are still built, so
			// an FPGA that is already configured can be driven.
			if (LoadRBF)
				LoadFPGA(GetRBFArray());
			// SetupRegisters is virtual and is called from this constructor. A subclass override
			// therefore runs before that subclass's own constructor body, so it must not rely on
			// values set there; field initializers have already run.
			SetupRegisters();
		}

		#region Register Properties
		/// <summary>
		/// No property keeps a copy of the value. Each get and set goes to its register object, and
		/// the cast to byte keeps the low eight bits of the uint that Get returns.
		/// </summary>
		public byte AENABLE { get { return (byte)_AENABLE.Get(); } set { _AENABLE.Set(value); } }
		public byte GENABLE { get { return (byte)_GENABLE.Get(); } set { _GENABLE.Set(value); } }
		public byte GENCLR { get { return (byte)_GENCLR.Get(); } set { _GENCLR.Set(value); } }
		public byte FIFOCLR { get { return (byte)_FIFOCLR.Get(); } set { _FIFOCLR.Set(value); } }
		public byte SWTRIG { get { return (byte)_SWTRIG.Get(); } set { _SWTRIG.Set(value); } }
		public byte PDENABLE { get { return (byte)_PDENABLE.Get(); } set { _PDENABLE.Set(value); } }
		public byte PDADDCLR { get { return (byte)_PDADDCLR.Get(); } set { _PDADDCLR.Set(value); } }
		public byte DMAABORT { get { return (byte)_DMAABORT.Get(); } set { _DMAABORT.Set(value); } }
		public byte FOVERRUN { get { return (byte)_FOVERRUN.Get(); } set { _FOVERRUN.Set(value); } }
		public byte AOFOVERFLOW { get { return (byte)_AOFOVERFLOW.Get(); } set { _AOFOVERFLOW.Set(value); } }
		public byte PRETRIGGER { get { return (byte)_PRETRIGGER.Get(); } set { _PRETRIGGER.Set(value); } }
		public byte ACS { get { return (byte)_ACS.Get(); } set { _ACS.Set(value); } }
		public byte TRIGSRC { get { return (byte)_TRIGSRC.Get(); } set { _TRIGSRC.Set(value); } }
		public byte TRIGPOL { get { return (byte)_TRIGPOL.Get(); } set { _TRIGPOL.Set(value); } }
		public byte ATC { get { return (byte)_ATC.Get(); } set { _ATC.Set(value); } }
		public byte CMS { get { return (byte)_CMS.Get(); } set { _CMS.Set(value); } }
		public byte INTPMODE { get { return (byte)_INTPMODE.Get(); } set { _INTPMODE.Set(value); } }
		public byte ADIMODE { get { return (byte)_ADIMODE.Get(); } set { _ADIMODE.Set(value); } }
		public byte LED0 { get { return (byte)_LED0.Get(); } set { _LED0.Set(value); } }
		public byte LED1 { get { return (byte)_LED1.Get(); } set { _LED1.Set(value); } }
		public byte BNCOUT { get { return (byte)_BNCOUT.Get(); } set { _BNCOUT.Set(value); } }
		public byte BNCOUTEN { get { return (byte)_BNCOUTEN.Get(); } set { _BNCOUTEN.Set(value); } }
		public byte BNCPOL { get { return (byte)_BNCPOL.Get(); } set { _BNCPOL.Set(value); } }
		public byte BNCSRC { get { return (byte)_BNCSRC.Get(); } set { _BNCSRC.Set(value); } }
		public byte BNCTERM { get { return (byte)_BNCTERM.Get(); } set { _BNCTERM.Set(value); } }
		public byte SMCOUT { get { return (byte)_SMCOUT.Get(); } set { _SMCOUT.Set(value); } }
		public byte SMCPOL { get { return (byte)_SMCPOL.Get(); } set { _SMCPOL.Set(value); } }
		public byte SMCSRC { get { return (byte)_SMCSRC.Get(); } set { _SMCSRC.Set(value); } }
		public byte A50TERM { get { return (byte)_A50TERM.Get(); } set { _A50TERM.Set(value); } }
		public byte B50TERM { get { return (byte)_B50TERM.Get(); } set { _B50TERM.Set(value); } }
		public byte C50TERM { get { return (byte)_C50TERM.Get(); } set { _C50TERM.Set(value); } }
		public byte D50TERM { get { return (byte)_D50TERM.Get(); } set { _D50TERM.Set(value); } }
		public byte ADCCOUPLE { get { return (byte)_ADCCOUPLE.Get(); } set { _ADCCOUPLE.Set(value); } }
		public byte BDCCOUPLE { get { return (byte)_BDCCOUPLE.Get(); } set { _BDCCOUPLE.Set(value); } }
		public byte CDCCOUPLE { get { return (byte)_CDCCOUPLE.Get(); } set { _CDCCOUPLE.Set(value); } }
		public byte DDCCOUPLE { get { return (byte)_DDCCOUPLE.Get(); } set { _DDCCOUPLE.Set(value); } }
		public byte AADSRC { get { return (byte)_AADSRC.Get(); } set { _AADSRC.Set(value); } }
		public byte BADSRC { get { return (byte)_BADSRC.Get(); } set { _BADSRC.Set(value); } }
		public byte CADSRC { get { return (byte)_CADSRC.Get(); } set { _CADSRC.Set(value); } }
		public byte DADSRC { get { return (byte)_DADSRC.Get(); } set { _DADSRC.Set(value); } }
		public byte TCRLE1E { get { return (byte)_TCRLE1E.Get(); } set { _TCRLE1E.Set(value); } }
		public byte TCRLE2E { get { return (byte)_TCRLE2E.Get(); } set { _TCRLE2E.Set(value); } }
		public byte TCRPOL { get { return (byte)_TCRPOL.Get(); } set { _TCRPOL.Set(value); } }
		public byte TCRSRC { get { return (byte)_TCRSRC.Get(); } set { _TCRSRC.Set(value); } }
		public byte TLE1AMASK { get { return (byte)_TLE1AMASK.Get(); } set { _TLE1AMASK.Set(value); } }
		public byte TLE1APOL { get { return (byte)_TLE1APOL.Get(); } set { _TLE1APOL.Set(value); } }
		public byte TLE1BMASK { get { return (byte)_TLE1BMASK.Get(); } set { _TLE1BMASK.Set(value); } }
		public byte TLE1BPOL { get { return (byte)_TLE1BPOL.Get(); } set { _TLE1BPOL.Set(value); } }
		public byte TLE1CMASK { get { return (byte)_TLE1CMASK.Get(); } set { _TLE1CMASK.Set(value); } }
		public byte TLE1CPOL { get { return (byte)_TLE1CPOL.Get(); } set { _TLE1CPOL.Set(value); } }
		public byte TLE1DMASK { get { return (byte)_TLE1DMASK.Get(); } set { _TLE1DMASK.Set(value); } }
		public byte TLE1DPOL { get { return (byte)_TLE1DPOL.Get(); } set { _TLE1DPOL.Set(value); } }
		public byte TLE2AMASK { get { return (byte)_TLE2AMASK.Get(); } set { _TLE2AMASK.Set(value); } }
		public byte TLE2APOL { get { return (byte)_TLE2APOL.Get(); } set { _TLE2APOL.Set(value); } }
		public byte TLE2BMASK { get { return (byte)_TLE2BMASK.Get(); } set { _TLE2BMASK.Set(value); } }
		public byte TLE2BPOL { get { return (byte)_TLE2BPOL.Get(); } set { _TLE2BPOL.Set(value); } }
		public byte TLE2CMASK { get { return (byte)_TLE2CMASK.Get(); } set { _TLE2CMASK.Set(value); } }
		public byte TLE2CPOL { get { return (byte)_TLE2CPOL.Get(); } set { _TLE2CPOL.Set(value); } }
		public byte TLE2DMASK { get { return (byte)_TLE2DMASK.Get(); } set { _TLE2DMASK.Set(value); } }
		public byte TLE2DPOL { get { return (byte)_TLE2DPOL.Get(); } set { _TLE2DPOL.Set(value); } }
		public byte ENCCWMODE { get { return (byte)_ENCCWMODE.Get(); } set { _ENCCWMODE.Set(value); } }
		public byte ENCSDMODE { get { return (byte)_ENCSDMODE.Get(); } set { _ENCSDMODE.Set(value); } }
		public byte ENCTRIGEN { get { return (byte)_ENCTRIGEN.Get(); } set { _ENCTRIGEN.Set(value); } }
		public byte ENCHIDIR { get { return (byte)_ENCHIDIR.Get(); } set { _ENCHIDIR.Set(value); } }
		public byte ENCLOWDIR { get { return (byte)_ENCLOWDIR.Get(); } set { _ENCLOWDIR.Set(value); } }
		public byte ENCPOWER { get { return (byte)_ENCPOWER.Get(); } set { _ENCPOWER.Set(value); } }
		public byte ENCCLRCNT { get { return (byte)_ENCCLRCNT.Get(); } set { _ENCCLRCNT.Set(value); } }
		public byte ENCSLSTART { get { return (byte)_ENCSLSTART.Get(); } set { _ENCSLSTART.Set(value); } }
		public byte ENCSELECT { get { return (byte)_ENCSELECT.Get(); } set { _ENCSELECT.Set(value); } }
		public byte ADCSEL { get { return (byte)_ADCSEL.Get(); } set { _ADCSEL.Set(value); } }
		public byte ADCBUSY { get { return (byte)_ADCBUSY.Get(); } set { _ADCBUSY.Set(value); } }
		public byte PLLCILE { get { return (byte)_PLLCILE.Get(); } set { _PLLCILE.Set(value); } }
		public byte PLLSC { get { return (byte)_PLLSC.Get(); } set { _PLLSC.Set(value); } }
		public byte PLLSD { get { return (byte)_PLLSD.Get(); } set { _PLLSD.Set(value); } }
		public byte PLLSTATUS { get { return (byte)_PLLSTATUS.Get(); } set { _PLLSTATUS.Set(value); } }
		public byte PDMODEEN { get { return (byte)_PDMODEEN.Get(); } set { _PDMODEEN.Set(value); } }
		public byte PDMODEABS { get { return (byte)_PDMODEABS.Get(); } set { _PDMODEABS.Set(value); } }
		public byte PDCHAN { get { return (byte)_PDCHAN.Get(); } set { _PDCHAN.Set(value); } }
		public byte BNCCON { get { return (byte)_BNCCON.Get(); } set { _BNCCON.Set(value); } }
		public byte SMCCON { get { return (byte)_SMCCON.Get(); } set { _SMCCON.Set(value); } }
		public byte AINRANGE { get { return (byte)_AINRANGE.Get(); } set { _AINRANGE.Set(value); } }
		public byte BINRANGE { get { return (byte)_BINRANGE.Get(); } set { _BINRANGE.Set(value); } }
		public byte PDTRANS { get { return (byte)_PDTRANS.Get(); } set { _PDTRANS.Set(value); } }
		public byte PDGATENUM { get { return (byte)_PDGATENUM.Get(); } set { _PDGATENUM.Set(value); } }
		public byte NGPR { get { return (byte)_NGPR.Get(); } set { _NGPR.Set(value); } }
		public byte NSPR { get { return (byte)_NSPR.Get(); } set { _NSPR.Set(value); } }
		public byte MTCNT { get { return (byte)_MTCNT.Get(); } set { _MTCNT.Set(value); } }
		public byte SAMPLERATE { get { return (byte)_SAMPLERATE.Get(); } set { _SAMPLERATE.Set(value); } }
		public byte PCBREV { get { return (byte)_PCBREV.Get(); } set { _PCBREV.Set(value); } }
		/// <summary>
		/// Word registers are exposed as ushort, which holds the full sixteen bits.
		/// </summary>
		public ushort ENCDATA { get { return (ushort)_ENCDATA.Get(); } set { _ENCDATA.Set(value); } }
		public ushort ENCINC { get { return (ushort)_ENCINC.Get(); } set { _ENCINC.Set(value); } }
		/// <summary>
		/// The getter reads the sixteen bits as a signed value, so 0xFFFF reads as -1 and 0x8000 as
		/// -32768. The setter reverses the cast, so -2 is written as 0xFFFE.
		/// </summary>
		public short ADCDATA { get { return (short)_ADCDATA.Get(); } set { _ADCDATA.Set((ushort)value); } }
		public ushort PDTHRES { get { return (ushort)_PDTHRES.Get(); } set { _PDTHRES.Set(value); } }
		public ushort FOLNEGOFF { get { return (ushort)_FOLNEGOFF.Get(); } set { _FOLNEGOFF.Set(value); } }
		public ushort FPOSTDELAY { get { return (ushort)_FPOSTDELAY.Get(); } set { _FPOSTDELAY.Set(value); } }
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
		/// This property and TIMER expose a 32-bit register as int. A register value of 0x80000000
		/// therefore reads as int.MinValue, and setting -1 writes 0xFFFFFFFF.
		/// </summary>
		public int MAXDMATFERCNT { get { return (int)_MAXDMATFERCNT.Get(); } set { _MAXDMATFERCNT.Set((uint)value); } }
		public uint MTHOLDOFF { get { return _MTHOLDOFF.Get(); } set { _MTHOLDOFF.Set(value); } }
		public int TIMER { get { return (int)_TIMER.Get(); } set { _TIMER.Set((uint)value); } }
		public uint DATA { get { return _DATA.Get(); } set { _DATA.Set(value); } }
		/// <summary>
		/// The backing register is the three-byte one at 0xB0.
		/// </summary>
		public uint FPGAVERSION { get { return _FPGAVERSION.Get(); } set { _FPGAVERSION.Set(value); } }
		/// <summary>
		/// Only GPRS indices 8 to 13 have properties; indices 0 to 7 are reached through
		/// SetReference. GPRS9, for example, is the high nibble of byte 0x38.
		/// </summary>
		public byte GPRS8 { get { return (byte)_GPRS[8].Get(); } set { _GPRS[8].Set(value); } }
		public byte GPRS9 { get { return (byte)_GPRS[9].Get(); } set { _GPRS[9].Set(value); } }
		public byte GPRS10 { get { return (byte)_GPRS[10].Get(); } set { _GPRS[10].Set(value); } }
		public byte GPRS11 { get { return (byte)_GPRS[11].Get(); } set { _GPRS[11].Set(value); } }
		public byte GPRS12 { get { return (byte)_GPRS[12].Get(); } set { _GPRS[12].Set(value); } }
		public byte GPRS13 { get { return (byte)_GPRS[13].Get(); } set { _GPRS[13].Set(value); } }
		/// <summary>
		/// Each follower 1 access first writes 0 to RSSEL, so a get costs two bus operations and
		/// also changes the selected bank. Nothing may write RSSEL between the select and the field
		/// access, or the access reaches another follower.
		/// </summary>
		public byte FOL1CHAN { get { _RSSEL.Set(0); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(0); _FOLCHAN.Set(value); } }
		public uint FOL1LEN { get { _RSSEL.Set(0); return _FOLLEN.Get(); } set { _RSSEL.Set(0); _FOLLEN.Set(value); } }
		public byte FOL1MODEA { get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(0); _FOLMODEA.Set(value); } }
		public byte FOL1MODEPT { get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(0); _FOLMODEPT.Set(value); } }
		public uint FOL1OFF { get { _RSSEL.Set(0); return _FOLOFF.Get(); } set { _RSSEL.Set(0); _FOLOFF.Set(value); } }
		public ushort FOL1THRES { get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(0); _FOLTHRES.Set(value); } }
		/// <summary>
		/// The follower 2 to 4 properties repeat this pattern with RSSEL set to 1, 2 and 3.
		/// </summary>
		public byte FOL2CHAN { get { _RSSEL.Set(1); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(1); _FOLCHAN.Set(value); } }
		public uint FOL2LEN { get { _RSSEL.Set(1); return _FOLLEN.Get(); } set { _RSSEL.Set(1); _FOLLEN.Set(value); } }
		public byte FOL2MODEA { get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(1); _FOLMODEA.Set(value); } }
		public byte FOL2MODEPT { get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(1); _FOLMODEPT.Set(value); } }
		public uint FOL2OFF { get { _RSSEL.Set(1); return _FOLOFF.Get(); } set { _RSSEL.Set(1); _FOLOFF.Set(value); } }
		/// <summary>
		/// In this class only followers 2 and 4 have a REF property.
		/// </summary>
		public byte FOL2REF { get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(1); _FOLREF.Set(value); } }
		public ushort FOL2THRES { get { _RSSEL.Set(1); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(1); _FOLTHRES.Set(value); } }
		public byte FOL3CHAN { get { _RSSEL.Set(2); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(2); _FOLCHAN.Set(value); } }
		public uint FOL3LEN { get { _RSSEL.Set(2); return _FOLLEN.Get(); } set { _RSSEL.Set(2); _FOLLEN.Set(value); } }
		public byte FOL3MODEA { get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(2); _FOLMODEA.Set(value); } }
		public byte FOL3MODEPT { get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(2); _FOLMODEPT.Set(value); } }
		public uint FOL3OFF { get { _RSSEL.Set(2); return _FOLOFF.Get(); } set { _RSSEL.Set(2); _FOLOFF.Set(value); } }
		public ushort FOL3THRES { get { _RSSEL.Set(2); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(2); _FOLTHRES.Set(value); } }
		public byte FOL4CHAN { get { _RSSEL.Set(3); return (byte)_FOLCHAN.Get(); } set { _RSSEL.Set(3); _FOLCHAN.Set(value); } }
		public uint FOL4LEN { get { _RSSEL.Set(3); return _FOLLEN.Get(); } set { _RSSEL.Set(3); _FOLLEN.Set(value); } }
		public byte FOL4MODEA { get { _RSSEL.Set(3); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(3); _FOLMODEA.Set(value); } }
		public byte FOL4MODEPT { get { _RSSEL.Set(3); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(3); _FOLMODEPT.Set(value); } }
		public uint FOL4OFF { get { _RSSEL.Set(3); return _FOLOFF.Get(); } set { _RSSEL.Set(3); _FOLOFF.Set(value); } }
		public byte FOL4REF { get { _RSSEL.Set(3); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(3); _FOLREF.Set(value); } }
		public ushort FOL4THRES { get { _RSSEL.Set(3); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(3); _FOLTHRES.Set(value); } }
		#endregion

		/// <summary>
		/// Creates one register object per FPGA register; subclasses add theirs after calling this.
		/// </summary>
		protected virtual void SetupRegisters()
		{
			// The follower fields at 0x11 to 0x1F only reach the intended follower when this
			// register was written first with that follower's bank.
			_RSSEL = new TRegister(P, 0x10, eREG_SIZE.RBW_BYTE, 0x07, 0);
			// Byte 0x11 packs MODEA in bit 0 and MODEPT in bit 1. CHAN uses bits 2 and 3 (mask
			// 0x0C, values 0 to 3) and REF uses bits 4 and 5 (mask 0x30, values 0 to 3).
			_FOLMODEA = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_FOLMODEPT = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_FOLCHAN = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_FOLREF = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x30, 4);
			// In the bank, THRES takes bytes 0x12 and 0x13, OFF takes 0x18 to 0x1B and LEN takes
			// 0x1C to 0x1F; 0x14 to 0x17 are not mapped here.
			_FOLTHRES = new TRegWord(P, 0x12);
			_FOLOFF = new TRegLong(P, 0x18);
			_FOLLEN = new TRegLong(P, 0x1C);
			_AENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_GENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_GENCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_FIFOCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_SWTRIG = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_PDENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_PDADDCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_DMAABORT = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// In byte 0x21 the first three fields are single bits 0 to 2. ACS spans bits 3 to 6
			// (mask 0x78), so it holds 0 to 15, and bit 7 is not mapped.
			_FOVERRUN = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_AOFOVERFLOW = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PRETRIGGER = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_ACS = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x78, 3);
			// TRIGSRC is a three-bit field (0 to 7) and TRIGPOL a two-bit field at bits 3 and 4 (0
			// to 3). Bits 5 to 7 of 0x22 are not mapped.
			_TRIGSRC = new TRegister(P, 0x22, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_TRIGPOL = new TRegister(P, 0x22, eREG_SIZE.RBW_BYTE, 0x18, 3);
			// ATC takes the low nibble of 0x23 only.
			_ATC = new TRegister(P, 0x23, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			// Byte 0x24 holds three two-bit fields in bits 0 to 5, followed by single bits LED0
			// and LED1.
			_CMS = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_INTPMODE = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_ADIMODE = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x30, 4);
			_LED0 = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_LED1 = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// In byte 0x25, BNCSRC is three bits at 4 to 6 (values 0 to 7). Byte 0x26 repeats the
			// BNC output, polarity and source layout for SMC, without the enable and termination
			// bits.
			_BNCOUT = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_BNCOUTEN = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_BNCPOL = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_BNCSRC = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x70, 4);
			_BNCTERM = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_SMCOUT = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_SMCPOL = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_SMCSRC = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x38, 3);
			// Byte 0x27 holds the four TERM bits for A to D in its low nibble and the four
			// DCCOUPLE bits for A to D in its high nibble.
			_A50TERM = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_B50TERM = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_C50TERM = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_D50TERM = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_ADCCOUPLE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_BDCCOUPLE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_CDCCOUPLE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_DDCCOUPLE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// Each ADSRC field is a nibble, 0 to 15. A and B are the low and high halves of 0x28,
			// and C and D are those of 0x29.
			_AADSRC = new TRegister(P, 0x28, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_BADSRC = new TRegister(P, 0x28, eREG_SIZE.RBW_BYTE, 0xF0, 4);
			_CADSRC = new TRegister(P, 0x29, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_DADSRC = new TRegister(P, 0x29, eREG_SIZE.RBW_BYTE, 0xF0, 4);
			_TCRLE1E = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_TCRLE2E = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_TCRPOL = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_TCRSRC = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x38, 3);
			// Each TLE byte pairs a mask bit with a polarity bit per input A to D, rising from bit
			// 0. For example, TLE2 input C is bits 4 and 5 of 0x2C.
			_TLE1AMASK = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_TLE1APOL = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_TLE1BMASK = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_TLE1BPOL = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_TLE1CMASK = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_TLE1CPOL = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_TLE1DMASK = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_TLE1DPOL = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_TLE2AMASK = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_TLE2APOL = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_TLE2BMASK = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_TLE2BPOL = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_TLE2CMASK = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_TLE2CPOL = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_TLE2DMASK = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_TLE2DPOL = new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// Byte 0x2D is eight single-bit encoder fields; ENCSELECT is a separate three-bit
			// field in 0x2E.
			_ENCCWMODE = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_ENCSDMODE = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_ENCTRIGEN = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_ENCHIDIR = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_ENCLOWDIR = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_ENCPOWER = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_ENCCLRCNT = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_ENCSLSTART = new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_ENCSELECT = new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_ADCSEL = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_ADCBUSY = new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x10, 4);
			// The four PLL bits occupy bits 0 to 3 of 0x30.
			_PLLCILE = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PLLSC = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PLLSD = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_PLLSTATUS = new TRegister(P, 0x30, eREG_SIZE.RBW_BYTE, 0x08, 3);
			// Byte 0x31 holds two single-bit PD mode fields and a two-bit PDCHAN at bits 2 and 3.
			_PDMODEEN = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PDMODEABS = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PDCHAN = new TRegister(P, 0x31, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			// Each DAC has one busy bit in 0x32, paired below with its data word at 0x56, 0x58 or
			// 0x5A.
			_DAC1BUSY = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_DAC2BUSY = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_DAC3BUSY = new TRegister(P, 0x32, eREG_SIZE.RBW_BYTE, 0x04, 2);
			// TGCSEL is two bits wide, which matches the four channel numbers 0 to 3 that SetTGC
			// passes to LoadTGCTable.
			_TGCMODE = new TRegister(P, 0x33, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_TGCSEL = new TRegister(P, 0x33, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			// Whole-byte registers occupy one address each from 0x3B to 0x48; 0x49 is skipped, so
			// the word registers start on an even address.
			_BNCCON = new TRegByte(P, 0x3B);
			_SMCCON = new TRegByte(P, 0x3C);
			_AINRANGE = new TRegByte(P, 0x3D);
			_BINRANGE = new TRegByte(P, 0x3E);
			_PDTRANS = new TRegByte(P, 0x3F);
			_PDGATENUM = new TRegByte(P, 0x40);
			_NGPR = new TRegByte(P, 0x41);
			_NSPR = new TRegByte(P, 0x42);
			_MTCNT = new TRegByte(P, 0x43);
			_SAMPLERATE = new TRegByte(P, 0x44);
			_PCBREV = new TRegByte(P, 0x45);
			_I2CCMD = new TRegByte(P, 0x46);
			_I2CDATA = new TRegByte(P, 0x47);
			_TGCDATA = new TRegByte(P, 0x48);
			// Word registers sit at even addresses from 0x4A to 0x62, two bytes apart.
			_ENCDATA = new TRegWord(P, 0x4A);
			_ENCINC = new TRegWord(P, 0x4C);
			_ADCDATA = new TRegWord(P, 0x4E);
			_PDTHRES = new TRegWord(P, 0x50);
			_FOLNEGOFF = new TRegWord(P, 0x52);
			_FPOSTDELAY = new TRegWord(P, 0x54);
			_DAC1 = new TRegWord(P, 0x56);
			_DAC2 = new TRegWord(P, 0x58);
			_DAC3 = new TRegWord(P, 0x5A);
			_TGCADDR = new TRegWord(P, 0x5C);
			_TGCLEN = new TRegWord(P, 0x5E);
			_TGCGATESTART = new TRegWord(P, 0x60);
			_TGCHOLDOFF = new TRegWord(P, 0x62);
			// Four-byte registers sit at addresses from 0x64 to 0xAC that are multiples of four;
			// 0x80 to 0x83 are left out of this list.
			_ENCLLP = new TRegLong(P, 0x64);
			_ENCULP = new TRegLong(P, 0x68);
			_ENCCP = new TRegLong(P, 0x6C);
			_PDOFF = new TRegLong(P, 0x70);
			_PDGLEN = new TRegLong(P, 0x74);
			_ACQLEN = new TRegLong(P, 0x78);
			_CACQLEN = new TRegLong(P, 0x7C);
			_CPOSTDELAY = new TRegLong(P, 0x84);
			_WDGOFF = new TRegLong(P, 0x88);
			_WDGLEN = new TRegLong(P, 0x8C);
			_WDGNA = new TRegLong(P, 0x90);
			_NUMWF = new TRegLong(P, 0x94);
			_TRIGCNT = new TRegLong(P, 0x98);
			_TRANSFERCNT = new TRegLong(P, 0x9C);
			_MAXDMATFERCNT = new TRegLong(P, 0xA0);
			_MTHOLDOFF = new TRegLong(P, 0xA4);
			_TIMER = new TRegLong(P, 0xA8);
			_DATA = new TRegLong(P, 0xAC);
			// Three-byte register at 0xB0 to 0xB2.
			_FPGAVERSION = new TReg3Byte(P, 0xB0);
			// GPRS index i maps to byte 0x34 + i / 2: even indices use the low nibble (mask 0x0F)
			// and odd indices the high nibble (mask 0xF0, shift 4). For example, index 5 is the
			// high nibble of 0x36, and index 13 the high nibble of 0x3A.
			_GPRS = new TRegister[]
			{
				new TRegister(P, 0x34, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x34, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x35, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x35, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x36, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x36, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x37, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x37, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x38, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x38, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x39, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x39, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x3A, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x3A, eREG_SIZE.RBW_BYTE, 0xF0, 4)
			};

			// The I2C helper receives the command and data register objects built above, so its
			// traffic goes through bytes 0x46 and 0x47.
			i2c = new nsAL8xGT.I2C_8xGT(_I2CCMD, _I2CDATA, null);
			// Each DAC helper pairs a data word with its busy bit: DAC1 with bit 0 of 0x32, DAC2
			// with bit 1 and DAC3 with bit 2.
			RegDac1 = new RegDAC(_DAC1, _DAC1BUSY);
			RegDac2 = new RegDAC(_DAC2, _DAC2BUSY);
			RegDac3 = new RegDAC(_DAC3, _DAC3BUSY);
		}

		/// <summary>
		/// Each peak detector's reference has its own GPRS field.
		/// </summary>
		public void SetReference(int PeakDetector, byte Reference)
		{
			// PeakDetector is used directly as an index into the fourteen GPRS fields, so only 0
			// to 13 are accepted; any other index throws IndexOutOfRangeException before anything
			// is written. Reference goes into a four-bit nibble, so values 0 to 15 fit. For
			// example, PeakDetector 3 with Reference 7 targets the high nibble of 0x35.
			_GPRS[PeakDetector].Set(Reference);
		}

		/// <summary>
		/// Loads the four TGC tables. Mode, gate start and holdoff are shared by the channels. Each
		/// table starts with the channel's initial gain and goes on with the profile; the table
		/// address counts up on every TGCDATA write.
		/// </summary>
		public void SetTGC(byte AInitialGain, byte BInitialGain, byte CInitialGain, byte DInitialGain,
			short[] AProfile, short[] BProfile, short[] CProfile, short[] DProfile,
			eTGCMode Mode, UInt16 GateStart, UInt16 Holdoff)
		{
			// The shared settings are written before any table. Mode is cast into a two-bit field,
			// which holds values 0 to 3.
			_TGCMODE.Set((uint)Mode);
			_TGCGATESTART.Set(GateStart);
			_TGCHOLDOFF.Set(Holdoff);
			// The tables load in order A to D on channels 0 to 3. Each call leaves TGCSEL at its
			// own channel, so channel 3 is still selected when SetTGC returns.
			LoadTGCTable(0, AInitialGain, AProfile);
			LoadTGCTable(1, BInitialGain, BProfile);
			LoadTGCTable(2, CInitialGain, CProfile);
			LoadTGCTable(3, DInitialGain, DProfile);
		}

		/// <summary>
		/// Fills one table: select the channel, reset the address, write InitialGain, write each
		/// profile entry, then write the length. A profile of {10, 20, 30} gives four data writes
		/// (addresses 0 to 3) and TGCLEN 3. An empty profile writes only the initial gain and
		/// TGCLEN 0. A null profile throws at the foreach after the initial gain is written, so
		/// TGCLEN keeps its previous value.
		/// </summary>
		private void LoadTGCTable(byte Channel, byte InitialGain, short[] Profile)
		{
			// The channel number picks which of the four tables the following address, data and
			// length writes apply to.
			_TGCSEL.Set(Channel);
			// Resetting the address makes the initial gain land at entry 0, wherever an earlier
			// load left the counter.
			_TGCADDR.Set(0);
			_TGCDATA.Set(InitialGain);
			// Each entry is cast from short to byte, which keeps only the low eight bits: 300 is
			// written as 44 and -1 as 255.
			foreach (short gain in Profile)
				_TGCDATA.Set((byte)gain);
			// The length counts profile entries only; the initial gain written first is not
			// included.
			_TGCLEN.Set((uint)Profile.Length);
		}

		/// <summary>
		/// DeviceID is not used, so every device ID maps to the same configuration tag.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			return "AL4108_RBFFileName";
		}

		/// <summary>
		/// DeviceID is ignored here as well, so every device ID gets the same image resource name.
		/// </summary>
		protected override string RBFResourceName(ushort DeviceID)
		{
			return "nsNorriRix.RBF_Files.al4108.rbf";
		}

	}
}
