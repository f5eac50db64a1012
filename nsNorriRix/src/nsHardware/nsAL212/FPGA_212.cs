/*
 * Maps every field of the AL212 FPGA onto a TRegister over the bridge window P and exposes most
 * fields as typed properties that cast the shifted-down value from Get. The constructor checks the
 * DeviceID, optionally loads the image, then calls SetupRegisters, which builds every register
 * with registerMutex. The TGC table registers have no properties: SetTGC writes them in a fixed
 * order and advances the table address through TGCFAST writes. The I2C command and data bytes are
 * wrapped as i2c, and the DAC word with its busy bit as RegDac1. ConfigTagName and RBFResourceName
 * choose image names from the DeviceID.
 */
using System;
using System.Threading;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL212
{
	/// <summary>
	/// Register map of the AL212 FPGA, written from its callers (HW_212, AL212, FPGA_8200 and
	/// FPGA_8200_AG). Small fields share a byte and are written read-modify-write. The follower
	/// registers sit in the banked window 0x11..0x1F: RSSEL (0x10) selects bank n-1 for follower n.
	/// 0x00, 0x20..0x3F, 0x81, 0xAC..0xAF and 0xD0 belong to the AL8200 maps; the other addresses
	/// are this map's own.
	/// </summary>
	[Serializable]
	public class FPGA_212 : Base_FPGA
	{
		#region Registers
		/// <summary>
		/// A three-bit bank select at 0x10; the follower fields at 0x11 to 0x1F reach whichever
		/// bank it holds.
		/// </summary>
		protected TRegister _RSSEL;
		protected TRegister _FOLMODEA;
		protected TRegister _FOLMODEPT;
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
		protected TRegister _CMS;
		protected TRegister _INTPMODE;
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
		protected TRegister _ADCCOUPLE;
		protected TRegister _BDCCOUPLE;
		protected TRegister _ENCCWMODE;
		protected TRegister _ENCSDMODE;
		protected TRegister _ENCTRIGEN;
		protected TRegister _ENCHIDIR;
		protected TRegister _ENCLOWDIR;
		protected TRegister _ENCPOWER;
		protected TRegister _ENCCLRCNT;
		protected TRegister _ENCSLSTART;
		protected TRegister _ENCSELECT;
		protected TRegister _ADCSEL;
		protected TRegister _ADCBUSY;
		protected TRegister _PLLCILE;
		protected TRegister _PLLSC;
		protected TRegister _PLLSD;
		protected TRegister _PLLSTATUS;
		protected TRegister _PDMODEEN;
		protected TRegister _PDMODEABS;
		protected TRegister _DAC1BUSY;
		protected TRegister _CHANNELSEL;
		protected TRegister _VIDEOENA;
		protected TRegister _EXTFORMAT;
		protected TRegister _AUTOCHANGEINPUT;
		protected TRegister _DISGLITCH;
		protected TRegister _DUALTRIGGERENABLE;
		protected TRegister _MAXDirect;
		protected TRegister _MAXDirectAtt;
		protected TRegister _MAXEN_Trigout;
		protected TRegister _MAXMode;
		protected TRegister _MAXPLLCE;
		protected TRegister _MAXPLLCLK;
		protected TRegister _MAXPLLDAT;
		protected TRegister _MAXPLLLE;
		/// <summary>
		/// _TGCMODE, _TGCSECONDARY and the TGC table registers from _TGCADDR to _TGCHOLDOFF have no
		/// property, so only SetTGC or a subclass writes them.
		/// </summary>
		protected TRegister _TGCMODE;
		protected TRegister _TGCSECONDARY;
		protected TRegister _TGC6dBGAIN;
		protected TRegister _TGCDUALPROFILE;
		protected TRegister _TGCPROFILESELECT;
		protected TRegister _BNCCON;
		protected TRegister _SMCCON;
		protected TRegister _PDTRANS;
		protected TRegister _PDGATENUM;
		protected TRegister _NGPR;
		protected TRegister _MTCNT;
		protected TRegister _SAMPLERATE;
		protected TRegister _PCBREV;
		/// <summary>
		/// No property exposes the I2C command and data bytes; only i2c drives them.
		/// </summary>
		protected TRegister _I2CCMD;
		protected TRegister _I2CDATA;
		protected TRegister _ENCDATA;
		protected TRegister _ENCINC;
		protected TRegister _ADCDATA;
		protected TRegister _PDTHRES;
		protected TRegister _FOLNEGOFF;
		protected TRegister _FPOSTDELAY;
		/// <summary>
		/// This word is reached only through RegDac1, together with _DAC1BUSY.
		/// </summary>
		protected TRegister _DAC1;
		protected TRegister _DUALTRIGGERDELAY1;
		protected TRegister _DUALTRIGGERDELAY2;
		protected TRegister _DUALTRIGGERDELAY3;
		protected TRegister _DUALTRIGGERDELAY4;
		protected TRegister _TGCADDR;
		protected TRegister _TGCGAIN;
		protected TRegister _TGCFAST;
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
		protected TRegister _MTHOLDOFF;
		protected TRegister _TIMER;
		protected TRegister _FPGAVERSION;
		protected TRegister[] _GPRS;
		#endregion

		/// <summary>
		/// Every register of this map waits on this event, so a caller that holds it (AL212 during a
		/// DMA transfer) keeps other threads off the registers.
		/// </summary>
		[NonSerialized]
		public AutoResetEvent registerMutex = new AutoResetEvent(true);
		/// <summary>
		/// The I2C master over the command byte at 0x5D and the data byte at 0x5E; it stays null
		/// until SetupRegisters builds it.
		/// </summary>
		public II2C i2c;
		/// <summary>
		/// Pairs the DAC word at 0x6C with bit 0 of 0x4D; Busy reads true while that bit is set.
		/// </summary>
		public IRegDAC RegDac1;

		/// <summary>
		/// The DeviceID is checked first. With LoadRBF the bridge is reset and the FPGA is configured
		/// with the board's image before the registers are set up.
		/// </summary>
		public FPGA_212(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
			// This check runs before any image load or register setup. A board whose DeviceID is
			// neither 0x102C nor 0x902C throws exHardware before any FPGA image is loaded and
			// before any register object is built. The call is virtual, so a subclass's own test
			// applies here.
			CheckDeviceID();
			// With LoadRBF false this constructor loads no image, and SetupRegisters still runs.
			if (LoadRBF)
				LoadFPGA(GetRBFArray());
			// SetupRegisters passes registerMutex to every register. C# runs that field's
			// initializer before the base constructor, so the event already exists here. Because
			// the call is virtual, an override runs before the subclass constructor body.
			SetupRegisters();
		}

		#region Register Properties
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
		public byte CMS { get { return (byte)_CMS.Get(); } set { _CMS.Set(value); } }
		public byte INTPMODE { get { return (byte)_INTPMODE.Get(); } set { _INTPMODE.Set(value); } }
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
		public byte ADCCOUPLE { get { return (byte)_ADCCOUPLE.Get(); } set { _ADCCOUPLE.Set(value); } }
		public byte BDCCOUPLE { get { return (byte)_BDCCOUPLE.Get(); } set { _BDCCOUPLE.Set(value); } }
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
		public byte CHANNELSEL { get { return (byte)_CHANNELSEL.Get(); } set { _CHANNELSEL.Set(value); } }
		public byte VIDEOENA { get { return (byte)_VIDEOENA.Get(); } set { _VIDEOENA.Set(value); } }
		public byte EXTFORMAT { get { return (byte)_EXTFORMAT.Get(); } set { _EXTFORMAT.Set(value); } }
		public byte AUTOCHANGEINPUT { get { return (byte)_AUTOCHANGEINPUT.Get(); } set { _AUTOCHANGEINPUT.Set(value); } }
		public byte DISGLITCH { get { return (byte)_DISGLITCH.Get(); } set { _DISGLITCH.Set(value); } }
		public byte DUALTRIGGERENABLE { get { return (byte)_DUALTRIGGERENABLE.Get(); } set { _DUALTRIGGERENABLE.Set(value); } }
		public byte MAXDirect { get { return (byte)_MAXDirect.Get(); } set { _MAXDirect.Set(value); } }
		public byte MAXDirectAtt { get { return (byte)_MAXDirectAtt.Get(); } set { _MAXDirectAtt.Set(value); } }
		public byte MAXEN_Trigout { get { return (byte)_MAXEN_Trigout.Get(); } set { _MAXEN_Trigout.Set(value); } }
		public byte MAXMode { get { return (byte)_MAXMode.Get(); } set { _MAXMode.Set(value); } }
		public byte MAXPLLCE { get { return (byte)_MAXPLLCE.Get(); } set { _MAXPLLCE.Set(value); } }
		public byte MAXPLLCLK { get { return (byte)_MAXPLLCLK.Get(); } set { _MAXPLLCLK.Set(value); } }
		public byte MAXPLLDAT { get { return (byte)_MAXPLLDAT.Get(); } set { _MAXPLLDAT.Set(value); } }
		public byte MAXPLLLE { get { return (byte)_MAXPLLLE.Get(); } set { _MAXPLLLE.Set(value); } }
		/// <summary>
		/// Of the TGC bits in byte 0x50, only these three have properties; TGCMODE and TGCSECONDARY
		/// are set through SetTGC.
		/// </summary>
		public byte TGC6dBGAIN { get { return (byte)_TGC6dBGAIN.Get(); } set { _TGC6dBGAIN.Set(value); } }
		public byte TGCDUALPROFILE { get { return (byte)_TGCDUALPROFILE.Get(); } set { _TGCDUALPROFILE.Set(value); } }
		public byte TGCPROFILESELECT { get { return (byte)_TGCPROFILESELECT.Get(); } set { _TGCPROFILESELECT.Set(value); } }
		public byte BNCCON { get { return (byte)_BNCCON.Get(); } set { _BNCCON.Set(value); } }
		public byte SMCCON { get { return (byte)_SMCCON.Get(); } set { _SMCCON.Set(value); } }
		public byte PDTRANS { get { return (byte)_PDTRANS.Get(); } set { _PDTRANS.Set(value); } }
		public byte PDGATENUM { get { return (byte)_PDGATENUM.Get(); } set { _PDGATENUM.Set(value); } }
		public byte NGPR { get { return (byte)_NGPR.Get(); } set { _NGPR.Set(value); } }
		public byte MTCNT { get { return (byte)_MTCNT.Get(); } set { _MTCNT.Set(value); } }
		public byte SAMPLERATE { get { return (byte)_SAMPLERATE.Get(); } set { _SAMPLERATE.Set(value); } }
		public byte PCBREV { get { return (byte)_PCBREV.Get(); } set { _PCBREV.Set(value); } }
		public ushort ENCDATA { get { return (ushort)_ENCDATA.Get(); } set { _ENCDATA.Set(value); } }
		public ushort ENCINC { get { return (ushort)_ENCINC.Get(); } set { _ENCINC.Set(value); } }
		/// <summary>
		/// ADCDATA is signed: the low 16 bits of Get are reinterpreted, so a raw 0xFFFE reads as
		/// -2, and -2 is written back as 0xFFFE.
		/// </summary>
		public short ADCDATA { get { return (short)_ADCDATA.Get(); } set { _ADCDATA.Set((ushort)value); } }
		public ushort PDTHRES { get { return (ushort)_PDTHRES.Get(); } set { _PDTHRES.Set(value); } }
		public ushort FOLNEGOFF { get { return (ushort)_FOLNEGOFF.Get(); } set { _FOLNEGOFF.Set(value); } }
		public ushort FPOSTDELAY { get { return (ushort)_FPOSTDELAY.Get(); } set { _FPOSTDELAY.Set(value); } }
		public uint DUALTRIGGERDELAY1 { get { return _DUALTRIGGERDELAY1.Get(); } set { _DUALTRIGGERDELAY1.Set(value); } }
		public uint DUALTRIGGERDELAY2 { get { return _DUALTRIGGERDELAY2.Get(); } set { _DUALTRIGGERDELAY2.Set(value); } }
		public uint DUALTRIGGERDELAY3 { get { return _DUALTRIGGERDELAY3.Get(); } set { _DUALTRIGGERDELAY3.Set(value); } }
		public uint DUALTRIGGERDELAY4 { get { return _DUALTRIGGERDELAY4.Get(); } set { _DUALTRIGGERDELAY4.Set(value); } }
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
		public uint MTHOLDOFF { get { return _MTHOLDOFF.Get(); } set { _MTHOLDOFF.Set(value); } }
		/// <summary>
		/// TIMER is signed: the uint from Get is cast to int, so a count of 0x80000000 reads as
		/// -2147483648, and -1 is written as 0xFFFFFFFF.
		/// </summary>
		public int TIMER { get { return (int)_TIMER.Get(); } set { _TIMER.Set((uint)value); } }
		public uint FPGAVERSION { get { return _FPGAVERSION.Get(); } set { _FPGAVERSION.Set(value); } }
		public byte GPRS0 { get { return (byte)_GPRS[0].Get(); } set { _GPRS[0].Set(value); } }
		public byte GPRS1 { get { return (byte)_GPRS[1].Get(); } set { _GPRS[1].Set(value); } }
		public byte GPRS2 { get { return (byte)_GPRS[2].Get(); } set { _GPRS[2].Set(value); } }
		public byte GPRS3 { get { return (byte)_GPRS[3].Get(); } set { _GPRS[3].Set(value); } }
		public byte GPRS4 { get { return (byte)_GPRS[4].Get(); } set { _GPRS[4].Set(value); } }
		public byte GPRS5 { get { return (byte)_GPRS[5].Get(); } set { _GPRS[5].Set(value); } }
		public byte GPRS6 { get { return (byte)_GPRS[6].Get(); } set { _GPRS[6].Set(value); } }
		public byte GPRS7 { get { return (byte)_GPRS[7].Get(); } set { _GPRS[7].Set(value); } }
		/// <summary>
		/// Each follower access is two register operations, an RSSEL write then the field access;
		/// the RSSEL write is needed because all banks share 0x11 to 0x1F. Setting FOL2MODEPT to 1,
		/// for example, writes 1 to RSSEL, then sets bit 1 of 0x11. RSSEL keeps the last bank
		/// selected afterwards.
		/// </summary>
		public uint FOL1LEN { get { _RSSEL.Set(0); return _FOLLEN.Get(); } set { _RSSEL.Set(0); _FOLLEN.Set(value); } }
		public byte FOL1MODEA { get { _RSSEL.Set(0); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(0); _FOLMODEA.Set(value); } }
		public byte FOL1MODEPT { get { _RSSEL.Set(0); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(0); _FOLMODEPT.Set(value); } }
		public uint FOL1OFF { get { _RSSEL.Set(0); return _FOLOFF.Get(); } set { _RSSEL.Set(0); _FOLOFF.Set(value); } }
		public ushort FOL1THRES { get { _RSSEL.Set(0); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(0); _FOLTHRES.Set(value); } }
		public uint FOL2LEN { get { _RSSEL.Set(1); return _FOLLEN.Get(); } set { _RSSEL.Set(1); _FOLLEN.Set(value); } }
		public byte FOL2MODEA { get { _RSSEL.Set(1); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(1); _FOLMODEA.Set(value); } }
		public byte FOL2MODEPT { get { _RSSEL.Set(1); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(1); _FOLMODEPT.Set(value); } }
		public uint FOL2OFF { get { _RSSEL.Set(1); return _FOLOFF.Get(); } set { _RSSEL.Set(1); _FOLOFF.Set(value); } }
		/// <summary>
		/// FOLREF, bits 4 and 5 of 0x11, is exposed only for followers 2 and 4.
		/// </summary>
		public byte FOL2REF { get { _RSSEL.Set(1); return (byte)_FOLREF.Get(); } set { _RSSEL.Set(1); _FOLREF.Set(value); } }
		public ushort FOL2THRES { get { _RSSEL.Set(1); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(1); _FOLTHRES.Set(value); } }
		public uint FOL3LEN { get { _RSSEL.Set(2); return _FOLLEN.Get(); } set { _RSSEL.Set(2); _FOLLEN.Set(value); } }
		public byte FOL3MODEA { get { _RSSEL.Set(2); return (byte)_FOLMODEA.Get(); } set { _RSSEL.Set(2); _FOLMODEA.Set(value); } }
		public byte FOL3MODEPT { get { _RSSEL.Set(2); return (byte)_FOLMODEPT.Get(); } set { _RSSEL.Set(2); _FOLMODEPT.Set(value); } }
		public uint FOL3OFF { get { _RSSEL.Set(2); return _FOLOFF.Get(); } set { _RSSEL.Set(2); _FOLOFF.Set(value); } }
		public ushort FOL3THRES { get { _RSSEL.Set(2); return (ushort)_FOLTHRES.Get(); } set { _RSSEL.Set(2); _FOLTHRES.Set(value); } }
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
			// Every register here is given registerMutex. A register added without it would sit
			// outside the exclusion that holding the event provides.
			_RSSEL = new TRegister(registerMutex, P, 0x10, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_FOLMODEA = new TRegister(registerMutex, P, 0x11, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_FOLMODEPT = new TRegister(registerMutex, P, 0x11, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_FOLREF = new TRegister(registerMutex, P, 0x11, eREG_SIZE.RBW_BYTE, 0x30, 4);
			_FOLTHRES = new TRegWord(registerMutex, P, 0x12);
			_FOLOFF = new TRegLong(registerMutex, P, 0x18);
			_FOLLEN = new TRegLong(registerMutex, P, 0x1C);
			// The control block starts at 0x40. Byte 0x40 holds the seven one-bit flags AENABLE to
			// PDADDCLR in bits 0 to 6, written RBW so a write to one flag keeps the rest.
			_AENABLE = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_GENABLE = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_GENCLR = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_FIFOCLR = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_SWTRIG = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_PDENABLE = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_PDADDCLR = new TRegister(registerMutex, P, 0x40, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_FOVERRUN = new TRegister(registerMutex, P, 0x41, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_AOFOVERFLOW = new TRegister(registerMutex, P, 0x41, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PRETRIGGER = new TRegister(registerMutex, P, 0x41, eREG_SIZE.RBW_BYTE, 0x04, 2);
			// ACS is bits 3 to 6 (mask 0x78). ACS = 9 writes 0x48 into those bits of 0x41, and a
			// raw 0x4F reads back as 9.
			_ACS = new TRegister(registerMutex, P, 0x41, eREG_SIZE.RBW_BYTE, 0x78, 3);
			_TRIGSRC = new TRegister(registerMutex, P, 0x42, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_TRIGPOL = new TRegister(registerMutex, P, 0x42, eREG_SIZE.RBW_BYTE, 0x18, 3);
			_ATC = new TRegister(registerMutex, P, 0x43, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			// Byte 0x44 is split four ways: CMS at bits 0 and 1, INTPMODE at bits 2 and 3, LED0 at
			// bit 4 and LED1 at bit 5.
			_CMS = new TRegister(registerMutex, P, 0x44, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_INTPMODE = new TRegister(registerMutex, P, 0x44, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_LED0 = new TRegister(registerMutex, P, 0x44, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_LED1 = new TRegister(registerMutex, P, 0x44, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_BNCOUT = new TRegister(registerMutex, P, 0x45, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_BNCOUTEN = new TRegister(registerMutex, P, 0x45, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_BNCPOL = new TRegister(registerMutex, P, 0x45, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_BNCSRC = new TRegister(registerMutex, P, 0x45, eREG_SIZE.RBW_BYTE, 0x70, 4);
			_BNCTERM = new TRegister(registerMutex, P, 0x45, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_SMCOUT = new TRegister(registerMutex, P, 0x46, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_SMCPOL = new TRegister(registerMutex, P, 0x46, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_SMCSRC = new TRegister(registerMutex, P, 0x46, eREG_SIZE.RBW_BYTE, 0x38, 3);
			_A50TERM = new TRegister(registerMutex, P, 0x47, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_B50TERM = new TRegister(registerMutex, P, 0x47, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_ADCCOUPLE = new TRegister(registerMutex, P, 0x47, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_BDCCOUPLE = new TRegister(registerMutex, P, 0x47, eREG_SIZE.RBW_BYTE, 0x08, 3);
			// Byte 0x48 uses all eight bits for encoder flags, from ENCCWMODE at bit 0 up to
			// ENCSLSTART at bit 7.
			_ENCCWMODE = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_ENCSDMODE = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_ENCTRIGEN = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_ENCHIDIR = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_ENCLOWDIR = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_ENCPOWER = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_ENCCLRCNT = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_ENCSLSTART = new TRegister(registerMutex, P, 0x48, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_ENCSELECT = new TRegister(registerMutex, P, 0x49, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_ADCSEL = new TRegister(registerMutex, P, 0x4A, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_ADCBUSY = new TRegister(registerMutex, P, 0x4A, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_PLLCILE = new TRegister(registerMutex, P, 0x4B, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PLLSC = new TRegister(registerMutex, P, 0x4B, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PLLSD = new TRegister(registerMutex, P, 0x4B, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_PLLSTATUS = new TRegister(registerMutex, P, 0x4B, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_PDMODEEN = new TRegister(registerMutex, P, 0x4C, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PDMODEABS = new TRegister(registerMutex, P, 0x4C, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_DAC1BUSY = new TRegister(registerMutex, P, 0x4D, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_CHANNELSEL = new TRegister(registerMutex, P, 0x4E, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_VIDEOENA = new TRegister(registerMutex, P, 0x4E, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_EXTFORMAT = new TRegister(registerMutex, P, 0x4E, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_AUTOCHANGEINPUT = new TRegister(registerMutex, P, 0x4E, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_DISGLITCH = new TRegister(registerMutex, P, 0x4E, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_DUALTRIGGERENABLE = new TRegister(registerMutex, P, 0x4E, eREG_SIZE.RBW_BYTE, 0x20, 5);
			// Byte 0x4F is fully used by eight one-bit fields. The four MAXPLL lines at bits 4 to
			// 7 are separate fields, so each can be driven alone while the others keep their
			// values.
			_MAXDirect = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_MAXDirectAtt = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_MAXEN_Trigout = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_MAXMode = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_MAXPLLCE = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_MAXPLLCLK = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_MAXPLLDAT = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_MAXPLLLE = new TRegister(registerMutex, P, 0x4F, eREG_SIZE.RBW_BYTE, 0x80, 7);
			// TGCMODE is bits 0 and 1 of 0x50; SetTGC writes the eTGCMode value, cast to uint,
			// into it.
			_TGCMODE = new TRegister(registerMutex, P, 0x50, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_TGCSECONDARY = new TRegister(registerMutex, P, 0x50, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_TGC6dBGAIN = new TRegister(registerMutex, P, 0x50, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_TGCDUALPROFILE = new TRegister(registerMutex, P, 0x50, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_TGCPROFILESELECT = new TRegister(registerMutex, P, 0x50, eREG_SIZE.RBW_BYTE, 0x20, 5);
			// From 0x55 each register fills its whole byte, with words from 0x60 and longs from
			// 0x84, and none is given a mask or shift.
			_BNCCON = new TRegByte(registerMutex, P, 0x55);
			_SMCCON = new TRegByte(registerMutex, P, 0x56);
			_PDTRANS = new TRegByte(registerMutex, P, 0x57);
			_PDGATENUM = new TRegByte(registerMutex, P, 0x58);
			_NGPR = new TRegByte(registerMutex, P, 0x59);
			_MTCNT = new TRegByte(registerMutex, P, 0x5A);
			_SAMPLERATE = new TRegByte(registerMutex, P, 0x5B);
			_PCBREV = new TRegByte(registerMutex, P, 0x5C);
			_I2CCMD = new TRegByte(registerMutex, P, 0x5D);
			_I2CDATA = new TRegByte(registerMutex, P, 0x5E);
			_ENCDATA = new TRegWord(registerMutex, P, 0x60);
			_ENCINC = new TRegWord(registerMutex, P, 0x62);
			_ADCDATA = new TRegWord(registerMutex, P, 0x64);
			_PDTHRES = new TRegWord(registerMutex, P, 0x66);
			_FOLNEGOFF = new TRegWord(registerMutex, P, 0x68);
			_FPOSTDELAY = new TRegWord(registerMutex, P, 0x6A);
			_DAC1 = new TRegWord(registerMutex, P, 0x6C);
			// The four delay words sit two bytes apart at 0x6E, 0x70, 0x72 and 0x74.
			_DUALTRIGGERDELAY1 = new TRegWord(registerMutex, P, 0x6E);
			_DUALTRIGGERDELAY2 = new TRegWord(registerMutex, P, 0x70);
			_DUALTRIGGERDELAY3 = new TRegWord(registerMutex, P, 0x72);
			_DUALTRIGGERDELAY4 = new TRegWord(registerMutex, P, 0x74);
			_TGCADDR = new TRegWord(registerMutex, P, 0x76);
			_TGCGAIN = new TRegWord(registerMutex, P, 0x78);
			_TGCFAST = new TRegWord(registerMutex, P, 0x7A);
			_TGCLEN = new TRegWord(registerMutex, P, 0x7C);
			_TGCGATESTART = new TRegWord(registerMutex, P, 0x7E);
			_TGCHOLDOFF = new TRegWord(registerMutex, P, 0x82);
			_ENCLLP = new TRegLong(registerMutex, P, 0x84);
			_ENCULP = new TRegLong(registerMutex, P, 0x88);
			_ENCCP = new TRegLong(registerMutex, P, 0x8C);
			_PDOFF = new TRegLong(registerMutex, P, 0x90);
			_PDGLEN = new TRegLong(registerMutex, P, 0x94);
			_ACQLEN = new TRegLong(registerMutex, P, 0x98);
			_CACQLEN = new TRegLong(registerMutex, P, 0x9C);
			_CPOSTDELAY = new TRegLong(registerMutex, P, 0xA0);
			_WDGOFF = new TRegLong(registerMutex, P, 0xA4);
			_WDGLEN = new TRegLong(registerMutex, P, 0xA8);
			_WDGNA = new TRegLong(registerMutex, P, 0xB0);
			_NUMWF = new TRegLong(registerMutex, P, 0xB4);
			_TRIGCNT = new TRegLong(registerMutex, P, 0xB8);
			_TRANSFERCNT = new TRegLong(registerMutex, P, 0xBC);
			_MTHOLDOFF = new TRegLong(registerMutex, P, 0xC0);
			_TIMER = new TRegLong(registerMutex, P, 0xC4);
			_FPGAVERSION = new TReg3Byte(registerMutex, P, 0xC8);
			// Eight four-bit GPRS fields cover 0x51 to 0x54, with the low nibble for an even index
			// and the high nibble for an odd one. GPRS6, for example, is bits 0 to 3 of 0x54.
			_GPRS = new TRegister[]
			{
				new TRegister(registerMutex, P, 0x51, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(registerMutex, P, 0x51, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(registerMutex, P, 0x52, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(registerMutex, P, 0x52, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(registerMutex, P, 0x53, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(registerMutex, P, 0x53, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(registerMutex, P, 0x54, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(registerMutex, P, 0x54, eREG_SIZE.RBW_BYTE, 0xF0, 4)
			};

			// The I2C master is built from the command byte 0x5D and the data byte 0x5E, with null
			// as its third argument.
			i2c = new nsAL8xGT.I2C_8xGT(_I2CCMD, _I2CDATA, null);
			// Both registers this RegDAC pairs are built above, so they are non-null here.
			RegDac1 = new RegDAC(_DAC1, _DAC1BUSY);
		}

		/// <summary>
		/// Accepts only 0x102C and 0x902C. The method is virtual, so a map for another board can
		/// accept its own IDs in place of these.
		/// </summary>
		protected virtual void CheckDeviceID()
		{
			if (DeviceID != 0x102C && DeviceID != 0x902C)
				throw new exHardware("DeviceID does not match an AL212 or AL2124");
		}

		/// <summary>
		/// Loads a TGC table: the initial gain and fast offset, then one gain and fast offset per
		/// profile point; the table address counts up on every TGCFAST write. The secondary table
		/// (dual-profile mode) keeps the primary's mode, gate start and holdoff.
		/// </summary>
		public void SetTGC(short InitialGain, short[] Profile, short InitialFastOffset, short[] FastOffsets,
			eTGCMode Mode, UInt16 GateStart, UInt16 Holdoff, bool Secondary)
		{
			// Mode, gate start and holdoff are written only for the primary table, so a later
			// secondary load leaves them as the primary load set them.
			if (!Secondary)
			{
				_TGCMODE.Set((uint)Mode);
				_TGCGATESTART.Set(GateStart);
				_TGCHOLDOFF.Set(Holdoff);
			}
			// TGCSECONDARY is written on both paths, 0 for the primary, so a primary load after a
			// secondary one does not leave the flag at 1.
			_TGCSECONDARY.Set((uint)(Secondary ? 1 : 0));
			// Resets the table address to 0, so the entries written below start at the beginning
			// of the table whatever a previous load left.
			_TGCADDR.Set(0);
			// Entry 0 holds the initial gain and fast offset. The gain goes first because the
			// address moves on only with the TGCFAST write.
			_TGCGAIN.Set((ushort)InitialGain);
			_TGCFAST.Set((ushort)InitialFastOffset);
			// Writes Profile.Length further entries; with three points the table gets entries 0 to
			// 3, the initial pair followed by Profile[i] with FastOffsets[i]. FastOffsets needs at
			// least Profile.Length items, or indexing throws IndexOutOfRangeException after the
			// earlier entries are already written; extra items are ignored. A null Profile throws
			// at the loop test, while a null FastOffsets throws only when Profile is not empty.
			for (int i = 0; i < Profile.Length; i++)
			{
				// The short values are cast to ushort, so a gain of -1 is written as 0xFFFF.
				_TGCGAIN.Set((ushort)Profile[i]);
				_TGCFAST.Set((ushort)FastOffsets[i]);
			}
			// TGCLEN gets Profile.Length, which leaves out the initial entry: three points give 3,
			// though four entries were written. It is set only after all entries.
			_TGCLEN.Set((uint)Profile.Length);
		}

		/// <summary>
		/// Only 0x102C gets AL212_RBFFileName; 0x902C, and any other ID an overriding CheckDeviceID
		/// lets through, gets AL2124_RBFFileName.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			if (DeviceID == 0x102C)
				return "AL212_RBFFileName";
			return "AL2124_RBFFileName";
		}

		/// <summary>
		/// Uses the same test as ConfigTagName: 0x102C maps to al212.rbf, and every other ID maps
		/// to al212_400.rbf.
		/// </summary>
		protected override string RBFResourceName(ushort DeviceID)
		{
			if (DeviceID == 0x102C)
				return "nsNorriRix.RBF_Files.al212.rbf";
			return "nsNorriRix.RBF_Files.al212_400.rbf";
		}

	}
}
