using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// Serial control of the 8xGT's dual 8-bit A/D converter (ADC08D1500 or ADC08D1520) through
	/// the FPGA's serial interface register. Each write is one 32-bit frame: the header 0x001 in
	/// bits 31..20, the register address in bits 19..16 and the 16-bit register value. The chip
	/// registers cannot be read back, so their values are kept here and every change rewrites the
	/// whole register. Registers used:
	///   0x1 configuration: DCS bit 12, DCP bit 11, nDE bit 10, OV bit 9, output edge bit 8
	///   0x2 / 0xA I / Q offset: magnitude bits 15..8, sign bit 7 (1 = negative)
	///   0x3 / 0xB I / Q full-scale adjust: bits 15..7
	///   0x9 extended configuration: DES (interleave) bit 13, input select bit 12
	/// Bits not listed keep their fixed values (1 in bits 7..0 and bit 15 of the configuration
	/// register, 1 in the unused low bits of the others).
	/// </summary>
	[Serializable]
	public abstract class ADC08D1500Type
	{
		protected const int ConfigAddress = 0x1;
		protected const int IOffsetAddress = 0x2;
		protected const int IFSVAAddress = 0x3;
		protected const int ExtConfigAddress = 0x9;
		protected const int QOffsetAddress = 0xA;
		protected const int QFSVAAddress = 0xB;

		private IRegister SerialReg;
		private IRegister BusyReg;

		protected ushort Config = 0xB2FF;
		protected ushort ExtConfig = 0x0FFF;

		protected ADC08D1500Type(IRegister Serial, IRegister Busy)
		{
			SerialReg = Serial;
			BusyReg = Busy;
		}

		/// <summary>
		/// Waits, without a timeout, until the serial interface is idle and sends one frame.
		/// </summary>
		protected void WriteRegister(int Address, ushort Value)
		{
			while (BusyReg.Get() != 0)
				;
			SerialReg.Set((uint)(0x00100000 | (Address << 16) | Value));
		}

		/// <summary>
		/// Sets or clears one bit of a kept register value and sends the register.
		/// </summary>
		protected void WriteBit(ref ushort Register, int Address, int Bit, byte Value)
		{
			if (Value != 0)
				Register = (ushort)(Register | (1 << Bit));
			else
				Register = (ushort)(Register & ~(1 << Bit));
			WriteRegister(Address, Register);
		}

		protected byte ReadBit(ushort Register, int Bit)
		{
			return (byte)((Register >> Bit) & 1);
		}

		/// <summary>
		/// I channel offset: an 8-bit magnitude and a sign (1 = negative).
		/// </summary>
		public void iOffset(int Value, int Sign)
		{
			WriteRegister(IOffsetAddress, (ushort)(((Value & 0xFF) << 8) | ((Sign & 1) << 7) | 0x7F));
		}

		/// <summary>
		/// Q channel offset: an 8-bit magnitude and a sign (1 = negative).
		/// </summary>
		public void qOffset(int Value, int Sign)
		{
			WriteRegister(QOffsetAddress, (ushort)(((Value & 0xFF) << 8) | ((Sign & 1) << 7) | 0x7F));
		}

		/// <summary>
		/// I channel full-scale voltage adjust, 9 bits.
		/// </summary>
		public Int32 iFSVA
		{
			set { WriteRegister(IFSVAAddress, (ushort)(((value & 0x1FF) << 7) | 0x7F)); }
		}

		/// <summary>
		/// Q channel full-scale voltage adjust, 9 bits.
		/// </summary>
		public Int32 qFSVA
		{
			set { WriteRegister(QFSVAAddress, (ushort)(((value & 0x1FF) << 7) | 0x7F)); }
		}

		/// <summary>Duty cycle stabilizer.</summary>
		public byte DCS
		{
			get { return ReadBit(Config, 12); }
			set { WriteBit(ref Config, ConfigAddress, 12, value); }
		}

		/// <summary>DDR clock phase.</summary>
		public byte DCP
		{
			get { return ReadBit(Config, 11); }
			set { WriteBit(ref Config, ConfigAddress, 11, value); }
		}

		/// <summary>DDR enable, active low (1 = SDR output).</summary>
		public byte nDE
		{
			get { return ReadBit(Config, 10); }
			set { WriteBit(ref Config, ConfigAddress, 10, value); }
		}

		/// <summary>Output voltage (LVDS swing) select.</summary>
		public byte OV
		{
			get { return ReadBit(Config, 9); }
			set { WriteBit(ref Config, ConfigAddress, 9, value); }
		}

		/// <summary>
		/// Selects the input the interleaved (DES) mode samples: 0 = I, 1 = Q.
		/// </summary>
		public byte InputSelect
		{
			get { return ReadBit(ExtConfig, 12); }
			set { WriteBit(ref ExtConfig, ExtConfigAddress, 12, value); }
		}

		/// <summary>
		/// 1 samples one input on both converters (dual edge sampling), 0 runs the two channels
		/// separately.
		/// </summary>
		public abstract byte Interleave { get; set; }
	}

	/// <summary>
	/// The ADC08D1500.
	/// </summary>
	[Serializable]
	public class ADC08D1500 : ADC08D1500Type
	{
		public ADC08D1500(IRegister Serial, IRegister Busy) : base(Serial, Busy)
		{
		}

		/// <summary>Output edge of the data clock (configuration bit 8).</summary>
		public byte OE
		{
			get { return ReadBit(Config, 8); }
			set { WriteBit(ref Config, ConfigAddress, 8, value); }
		}

		/// <summary>Automatic clock phase control (extended configuration bit 14).</summary>
		public byte ACP
		{
			get { return ReadBit(ExtConfig, 14); }
			set { WriteBit(ref ExtConfig, ExtConfigAddress, 14, value); }
		}

		/// <summary>Dual edge sampling (extended configuration bit 13).</summary>
		public byte DES
		{
			get { return ReadBit(ExtConfig, 13); }
			set { WriteBit(ref ExtConfig, ExtConfigAddress, 13, value); }
		}

		public override byte Interleave
		{
			get { return DES; }
			set { DES = value; }
		}
	}

	/// <summary>
	/// The ADC08D1520: calibration is started through register 0x0 (CAL, bit 15), and the test
	/// pattern output sits in bit 15 of the extended configuration.
	/// </summary>
	[Serializable]
	public class ADC08D1520 : ADC08D1500Type
	{
		protected const int CalibrationAddress = 0x0;

		protected ushort Calibration = 0x7FFF;

		public ADC08D1520(IRegister Serial, IRegister Busy) : base(Serial, Busy)
		{
		}

		/// <summary>Output edge and demultiplexer control (configuration bit 8).</summary>
		public byte OED
		{
			get { return ReadBit(Config, 8); }
			set { WriteBit(ref Config, ConfigAddress, 8, value); }
		}

		/// <summary>Dual edge sampling enable (extended configuration bit 13).</summary>
		public byte DEN
		{
			get { return ReadBit(ExtConfig, 13); }
			set { WriteBit(ref ExtConfig, ExtConfigAddress, 13, value); }
		}

		/// <summary>Test pattern output (extended configuration bit 15).</summary>
		public byte TPO
		{
			get { return ReadBit(ExtConfig, 15); }
			set { WriteBit(ref ExtConfig, ExtConfigAddress, 15, value); }
		}

		/// <summary>Writing 1 starts an on-chip calibration.</summary>
		public byte CAL
		{
			get { return ReadBit(Calibration, 15); }
			set { WriteBit(ref Calibration, CalibrationAddress, 15, value); }
		}

		public override byte Interleave
		{
			get { return DEN; }
			set { DEN = value; }
		}
	}
}
