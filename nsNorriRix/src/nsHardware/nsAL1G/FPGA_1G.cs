/*
 * Maps every field of the AL1G FPGA onto a TRegister built over the bridge window P, and exposes
 * each field as a typed property. A getter casts the shifted-down field that Get returns, and a
 * setter passes the value to Set. The constructor runs the base constructor, optionally loads the
 * FPGA image, then calls SetupRegisters. Every property and every RegDAC dereferences an object
 * created there, so nothing may be touched before it has run. Each follower property writes RSSEL
 * before it touches the shared banked registers, and ConfigTagName and RBFResourceName choose
 * image names from the DeviceID.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL1G
{
	/// <summary>
	/// Register map of the AL1G FPGA, written from its callers (HW_1G, AL1G, FPGA_1G_D and
	/// FPGA_81G_LG). Small fields share a byte and are written read-modify-write. The follower
	/// registers sit in the banked window 0x11..0x1F: RSSEL (0x10) selects bank n-1 for follower n.
	/// 0x04..0x0B and 0x0E belong to the D and LG variants; the other addresses are this map's own.
	/// The UP* lines reach the user EEPROM.
	/// </summary>
	[Serializable]
	public class FPGA_1G : Base_FPGA, ISerialEEProm
	{
		#region Registers
		/// <summary>
		/// Bank select for the follower window, a three-bit field (mask 0x07) in byte 0x10.
		/// _FOLMODEA through _FOLLEN sit at fixed addresses inside the window, so the follower they
		/// reach depends on the value last written here.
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
		protected TRegister _INTPMODE;
		protected TRegister _IVR;
		protected TRegister _BNCOUT;
		protected TRegister _BNCOUTEN;
		protected TRegister _BNCPOL;
		protected TRegister _BNCSRC;
		protected TRegister _BNCTERM;
		protected TRegister _SMCOUT;
		protected TRegister _SMCPOL;
		protected TRegister _SMCSRC;
		protected TRegister _ENCCWMODE;
		protected TRegister _ENCSDMODE;
		protected TRegister _ENCTRIGEN;
		protected TRegister _ENCHIDIR;
		protected TRegister _ENCLOWDIR;
		protected TRegister _ENCCLRCNT;
		protected TRegister _ENCSLSTART;
		protected TRegister _ADCMD;
		protected TRegister _ADS;
		protected TRegister _PDMODEEN;
		protected TRegister _PDMODEABS;
		/// <summary>
		/// The three DAC busy bits and the DAC words at 0x44, 0x46 and 0x48 have no property of
		/// their own; callers reach them only through RegDac1 to RegDac3.
		/// </summary>
		protected TRegister _DAC1BUSY;
		protected TRegister _DAC2BUSY;
		protected TRegister _DAC3BUSY;
		protected TRegister _UPCLK;
		protected TRegister _UPCS;
		protected TRegister _UPDATA;
		protected TRegister _UPDRIVE;
		protected TRegister _UPEN;
		protected TRegister _BNCCON;
		protected TRegister _SMCCON;
		protected TRegister _PDTRANS;
		protected TRegister _PDGATENUM;
		protected TRegister _NGPR;
		protected TRegister _MTCNT;
		protected TRegister _SAMPLERATE;
		protected TRegister _PCBREV;
		protected TRegister _ENCDATA;
		protected TRegister _ENCINC;
		protected TRegister _ADRD;
		protected TRegister _PDTHRES;
		protected TRegister _FOLNEGOFF;
		protected TRegister _FPOSTDELAY;
		protected TRegister _DAC1;
		protected TRegister _DAC2;
		protected TRegister _DAC3;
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
		protected TRegister _MTHOLDOFF;
		protected TRegister _FPGAVERSION;
		protected TRegister[] _GPRS;
		#endregion

		/// <summary>
		/// Each RegDAC pairs a DAC data word with its busy bit: RegDac1 is 0x44 with bit 0 of 0x2A,
		/// RegDac2 is 0x46 with bit 1, and RegDac3 is 0x48 with bit 2. Busy reads true while that
		/// bit is set. All three stay null until SetupRegisters runs.
		/// </summary>
		public IRegDAC RegDac1;
		public IRegDAC RegDac2;
		public IRegDAC RegDac3;

		/// <summary>
		/// With LoadRBF the bridge is reset and the FPGA is configured with the board's image before
		/// the registers are set up.
		/// </summary>
		public FPGA_1G(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
			// With LoadRBF false this constructor loads no image, and SetupRegisters still runs.
			if (LoadRBF)
				LoadFPGA(GetRBFArray());
			// SetupRegisters is virtual, so a subclass override runs from here, before that
			// subclass's constructor body. The override may use the subclass's field initializers,
			// which C# runs first, but not anything the subclass constructor body assigns.
			SetupRegisters();
		}

		#region Register Properties
		public byte AENABLE { get { return (byte)_AENABLE.Get(); } set { _AENABLE.Set(value); } }
		/// <summary>
		/// Get already shifts the field down to bit 0, so GENABLE, the one-bit field at bit 1 of
		/// 0x20, reads 1 when set rather than 2.
		/// </summary>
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
		public byte IVR { get { return (byte)_IVR.Get(); } set { _IVR.Set(value); } }
		public byte BNCOUT { get { return (byte)_BNCOUT.Get(); } set { _BNCOUT.Set(value); } }
		public byte BNCOUTEN { get { return (byte)_BNCOUTEN.Get(); } set { _BNCOUTEN.Set(value); } }
		public byte BNCPOL { get { return (byte)_BNCPOL.Get(); } set { _BNCPOL.Set(value); } }
		public byte BNCSRC { get { return (byte)_BNCSRC.Get(); } set { _BNCSRC.Set(value); } }
		public byte BNCTERM { get { return (byte)_BNCTERM.Get(); } set { _BNCTERM.Set(value); } }
		public byte SMCOUT { get { return (byte)_SMCOUT.Get(); } set { _SMCOUT.Set(value); } }
		public byte SMCPOL { get { return (byte)_SMCPOL.Get(); } set { _SMCPOL.Set(value); } }
		public byte SMCSRC { get { return (byte)_SMCSRC.Get(); } set { _SMCSRC.Set(value); } }
		public byte ENCCWMODE { get { return (byte)_ENCCWMODE.Get(); } set { _ENCCWMODE.Set(value); } }
		public byte ENCSDMODE { get { return (byte)_ENCSDMODE.Get(); } set { _ENCSDMODE.Set(value); } }
		public byte ENCTRIGEN { get { return (byte)_ENCTRIGEN.Get(); } set { _ENCTRIGEN.Set(value); } }
		public byte ENCHIDIR { get { return (byte)_ENCHIDIR.Get(); } set { _ENCHIDIR.Set(value); } }
		public byte ENCLOWDIR { get { return (byte)_ENCLOWDIR.Get(); } set { _ENCLOWDIR.Set(value); } }
		public byte ENCCLRCNT { get { return (byte)_ENCCLRCNT.Get(); } set { _ENCCLRCNT.Set(value); } }
		public byte ENCSLSTART { get { return (byte)_ENCSLSTART.Get(); } set { _ENCSLSTART.Set(value); } }
		public byte ADCMD { get { return (byte)_ADCMD.Get(); } set { _ADCMD.Set(value); } }
		public byte ADS { get { return (byte)_ADS.Get(); } set { _ADS.Set(value); } }
		public byte PDMODEEN { get { return (byte)_PDMODEEN.Get(); } set { _PDMODEEN.Set(value); } }
		public byte PDMODEABS { get { return (byte)_PDMODEABS.Get(); } set { _PDMODEABS.Set(value); } }
		/// <summary>
		/// UPCLK, UPCS, UPDATA, UPDRIVE and UPEN fulfil ISerialEEProm. All five are bits 0 to 4 of
		/// byte 0x2B and are RBW fields, so toggling the clock rewrites only bit 0 and leaves chip
		/// select, drive and enable as they were.
		/// </summary>
		public byte UPCLK { get { return (byte)_UPCLK.Get(); } set { _UPCLK.Set(value); } }
		public byte UPCS { get { return (byte)_UPCS.Get(); } set { _UPCS.Set(value); } }
		public byte UPDATA { get { return (byte)_UPDATA.Get(); } set { _UPDATA.Set(value); } }
		public byte UPDRIVE { get { return (byte)_UPDRIVE.Get(); } set { _UPDRIVE.Set(value); } }
		public byte UPEN { get { return (byte)_UPEN.Get(); } set { _UPEN.Set(value); } }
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
		/// ADRD is signed: the cast keeps the low 16 bits of Get and reinterprets them, so a raw
		/// 0xFFFF reads as -1 and 0x8000 as -32768. The setter casts back, so -1 is written as
		/// 0xFFFF.
		/// </summary>
		public short ADRD { get { return (short)_ADRD.Get(); } set { _ADRD.Set((ushort)value); } }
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
		public uint MTHOLDOFF { get { return _MTHOLDOFF.Get(); } set { _MTHOLDOFF.Set(value); } }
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
		/// Each follower property writes RSSEL first because the registers at 0x11 to 0x1F are
		/// shared by every bank, and without that write the access lands in whichever bank was
		/// selected last. Reading FOL3LEN, for example, writes 2 to RSSEL, then reads the long at
		/// 0x1C. RSSEL stays on that bank after the call.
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
		/// Only followers 2 and 4 have a REF property. FOLREF is bits 4 and 5 of 0x11 (mask 0x30),
		/// so it takes 0 to 3.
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
			// The mask 0x07 allows banks 0 to 7, but the follower properties select only banks 0
			// to 3.
			_RSSEL = new TRegister(P, 0x10, eREG_SIZE.RBW_BYTE, 0x07, 0);
			// Byte 0x11 holds three fields: FOLMODEA at bit 0, FOLMODEPT at bit 1 and FOLREF at
			// bits 4 and 5. RBW access means writing one of them keeps the other two.
			_FOLMODEA = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_FOLMODEPT = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_FOLREF = new TRegister(P, 0x11, eREG_SIZE.RBW_BYTE, 0x30, 4);
			// These are the wider banked registers: FOLTHRES is the word at 0x12, and FOLOFF and
			// FOLLEN are the longs at 0x18 to 0x1B and 0x1C to 0x1F.
			_FOLTHRES = new TRegWord(P, 0x12);
			_FOLOFF = new TRegLong(P, 0x18);
			_FOLLEN = new TRegLong(P, 0x1C);
			// Byte 0x20 carries seven one-bit flags in bits 0 to 6. Each is RBW, so writing GENCLR
			// or SWTRIG does not disturb AENABLE or GENABLE.
			_AENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_GENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_GENCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_FIFOCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_SWTRIG = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_PDENABLE = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_PDADDCLR = new TRegister(P, 0x20, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_FOVERRUN = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_AOFOVERFLOW = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_PRETRIGGER = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x04, 2);
			// Mask and shift work together: ACS is bits 3 to 6 (mask 0x78). ACS = 5 puts 0x28 into
			// those bits of 0x21, and a raw byte of 0x2D reads back as ACS 5.
			_ACS = new TRegister(P, 0x21, eREG_SIZE.RBW_BYTE, 0x78, 3);
			_TRIGSRC = new TRegister(P, 0x22, eREG_SIZE.RBW_BYTE, 0x07, 0);
			_TRIGPOL = new TRegister(P, 0x22, eREG_SIZE.RBW_BYTE, 0x18, 3);
			_ATC = new TRegister(P, 0x23, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_INTPMODE = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_IVR = new TRegister(P, 0x24, eREG_SIZE.RBW_BYTE, 0x0C, 2);
			_BNCOUT = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_BNCOUTEN = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_BNCPOL = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_BNCSRC = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x70, 4);
			_BNCTERM = new TRegister(P, 0x25, eREG_SIZE.RBW_BYTE, 0x80, 7);
			_SMCOUT = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x03, 0);
			_SMCPOL = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_SMCSRC = new TRegister(P, 0x26, eREG_SIZE.RBW_BYTE, 0x38, 3);
			_ENCCWMODE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_ENCSDMODE = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_ENCTRIGEN = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_ENCHIDIR = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_ENCLOWDIR = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_ENCCLRCNT = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x20, 5);
			_ENCSLSTART = new TRegister(P, 0x27, eREG_SIZE.RBW_BYTE, 0x40, 6);
			_ADCMD = new TRegister(P, 0x28, eREG_SIZE.RBW_BYTE, 0x0F, 0);
			_ADS = new TRegister(P, 0x28, eREG_SIZE.RBW_BYTE, 0x10, 4);
			_PDMODEEN = new TRegister(P, 0x29, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_PDMODEABS = new TRegister(P, 0x29, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_DAC1BUSY = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_DAC2BUSY = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_DAC3BUSY = new TRegister(P, 0x2A, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_UPCLK = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x01, 0);
			_UPCS = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x02, 1);
			_UPDATA = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x04, 2);
			_UPDRIVE = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x08, 3);
			_UPEN = new TRegister(P, 0x2B, eREG_SIZE.RBW_BYTE, 0x10, 4);
			// From 0x30 on, each register fills its whole byte, word or long, so these
			// constructors are given no mask or shift.
			_BNCCON = new TRegByte(P, 0x30);
			_SMCCON = new TRegByte(P, 0x31);
			_PDTRANS = new TRegByte(P, 0x32);
			_PDGATENUM = new TRegByte(P, 0x33);
			_NGPR = new TRegByte(P, 0x34);
			_MTCNT = new TRegByte(P, 0x35);
			_SAMPLERATE = new TRegByte(P, 0x36);
			_PCBREV = new TRegByte(P, 0x37);
			// Words run two bytes apart from 0x38 to 0x48, and longs run four apart from 0x4C to
			// 0x80. This map assigns nothing to 0x4A and 0x4B between them.
			_ENCDATA = new TRegWord(P, 0x38);
			_ENCINC = new TRegWord(P, 0x3A);
			_ADRD = new TRegWord(P, 0x3C);
			_PDTHRES = new TRegWord(P, 0x3E);
			_FOLNEGOFF = new TRegWord(P, 0x40);
			_FPOSTDELAY = new TRegWord(P, 0x42);
			_DAC1 = new TRegWord(P, 0x44);
			_DAC2 = new TRegWord(P, 0x46);
			_DAC3 = new TRegWord(P, 0x48);
			_ENCLLP = new TRegLong(P, 0x4C);
			_ENCULP = new TRegLong(P, 0x50);
			_ENCCP = new TRegLong(P, 0x54);
			_PDOFF = new TRegLong(P, 0x58);
			_PDGLEN = new TRegLong(P, 0x5C);
			_ACQLEN = new TRegLong(P, 0x60);
			_CACQLEN = new TRegLong(P, 0x64);
			_CPOSTDELAY = new TRegLong(P, 0x68);
			_WDGOFF = new TRegLong(P, 0x6C);
			_WDGLEN = new TRegLong(P, 0x70);
			_WDGNA = new TRegLong(P, 0x74);
			_NUMWF = new TRegLong(P, 0x78);
			_TRIGCNT = new TRegLong(P, 0x7C);
			_MTHOLDOFF = new TRegLong(P, 0x80);
			_FPGAVERSION = new TReg3Byte(P, 0x84);
			// Eight four-bit GPRS fields sit two per byte at 0x2C to 0x2F, with the low nibble for
			// an even index and the high nibble for an odd one. GPRS3 is thus bits 4 to 7 of 0x2D,
			// and writing 0xA there leaves GPRS2 in bits 0 to 3 alone.
			_GPRS = new TRegister[]
			{
				new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x2C, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x2D, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x2E, eREG_SIZE.RBW_BYTE, 0xF0, 4),
				new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0x0F, 0),
				new TRegister(P, 0x2F, eREG_SIZE.RBW_BYTE, 0xF0, 4)
			};

			// The data words and busy bits are built above these lines, so each RegDAC receives
			// non-null registers. Moving these lines above those assignments would pass null.
			RegDac1 = new RegDAC(_DAC1, _DAC1BUSY);
			RegDac2 = new RegDAC(_DAC2, _DAC2BUSY);
			RegDac3 = new RegDAC(_DAC3, _DAC3BUSY);
		}

		/// <summary>
		/// The tag depends only on DeviceID: 0x10A8 and 0x1058 give AL1G_RBFFileName, and any other
		/// ID, such as 0x1234, falls through to AL1G4_RBFFileName.
		/// </summary>
		protected override string ConfigTagName(ushort DeviceID)
		{
			if (DeviceID == 0x10A8 || DeviceID == 0x1058)
				return "AL1G_RBFFileName";
			return "AL1G4_RBFFileName";
		}

		/// <summary>
		/// This tests the same DeviceID pair as ConfigTagName, so a board that gets
		/// AL1G_RBFFileName also gets the al81g.rbf resource. Every other ID gets al81g_400.rbf.
		/// </summary>
		protected override string RBFResourceName(ushort DeviceID)
		{
			if (DeviceID == 0x10A8 || DeviceID == 0x1058)
				return "nsNorriRix.RBF_Files.al81g.rbf";
			return "nsNorriRix.RBF_Files.al81g_400.rbf";
		}

	}
}
