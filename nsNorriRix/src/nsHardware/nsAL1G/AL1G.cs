/*
 * Drives a digitizer board through a hardware wrapper. The constructor opens the hardware, checks
 * the FPGA device ID and sizes the memory-dependent constants from a user EEPROM byte. A
 * collection runs validate, then CalculateISvars, ProgramAcqSection and ProgramProcessingSection,
 * optionally channel and encoder programming, and then enables the board. CollectFreeRunData
 * issues software triggers where the mode needs them, pulls one DMA block, and SplitData cuts it
 * into per-trigger Results through ParseReturnData. The AcqParams_AL1G object carries state
 * between these steps: the "is…" fields written while programming are read back later when sizing
 * the DMA and parsing it.
 */
namespace nsNorriRix.nsHardware.nsAL1G
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Diagnostics;
    using System.Runtime.Serialization.Formatters.Soap;
    using nsNorriRix.nsHardware.SupportHW;
	/*******************************************/
	/// <summary>
	/// Summary description for AL1G.
	/// </summary>
	public class AL1G: IALBoard, IProcessingCaps
	{
		/// <summary>
		/// Created by CreateHardware during construction; every register, EEPROM, DAC and test A/D
		/// access in this class goes through it, so nothing else may run before the constructor
		/// finishes.
		/// </summary>
		public HW_1G hardware;
		protected UInt32 AmountOfMemory;
		/// <summary>
		/// Built by CreateConstants once the memory size is known; supplies the block size,
		/// boundaries and corrections used by CalculateISvars and ProgramAcqSection.
		/// </summary>
		internal Constants_AL81G Constants;
		/// <summary>
		/// Writes only when Log is true; callers pass a TraceSwitch level. The Trace category is
		/// the current time and the title joined by a colon.
		/// </summary>
		protected void LogMessage(bool Log, String Message, String Title)
		{
			if (Log)
			{
				Trace.WriteLine(Message, String.Format("{0}:{1}",DateTime.Now.ToString(), Title));
			}
		}
		/// <summary>
		/// Serialises the parameters with SOAP into memory, then copies each byte into a char of
		/// the same value and writes the resulting string to Trace under a timestamped "AcqParams"
		/// category.
		/// </summary>
		protected void LogAcqParams(AcqParams_AL1G ap)
		{
			MemoryStream ms = new MemoryStream();
			SoapFormatter sf = new SoapFormatter();
			sf.Serialize(ms, ap);
			Byte[] ba= ms.ToArray();
			ms.Close();
			char[] ca = new Char[ba.Length];
			int i;
			for (i=0; i<ca.Length; i++)
			{
				ca[i] = (char)ba[i];
			}
			String s = new String(ca);
			Trace.Write(s, String.Format("{0}:{1}\n",DateTime.Now.ToString(), "AcqParams"));
		}
		/// <summary>
		/// Hex dump of length bytes starting at data[start], sixteen per line with "- " after the
		/// eighth. Each line is prefixed by a three-digit hex count relative to start; for example,
		/// length 20 gives a "000: " line of 16 bytes and a "010: " line of 4 bytes.
		/// </summary>
		protected void LogDataBlock(Byte[] data, int start, int length)
		{
			String S = "\n000: ";
			int i;
			for(i=0; i<length; i++)
			{
				S = S + data[i+start].ToString("X2") + " ";
				if (((i+1) % 8 == 0) && ((i+1) % 16 != 0))
				{
					S += "- ";
				}
				if ((i+1) % 16 == 0)
				{
					S += "\n";
					if (i < length-1)
					{
						S = S + (i+1).ToString("X3") + ": ";
					}
				}
			}
			Trace.Write(S, "Data Dump");
		}
		/// <summary>
		/// Delegates to the main constructor with LoadRBF set to true.
		/// </summary>
		public AL1G(Int64 BoardNumber): this(BoardNumber, true)
		{
			
		}
		/// <summary>
		/// Main switch gates control-flow and error logging; the data switch gates raw buffer dumps
		/// in ParseReturnData and CollectFreeRunData.
		/// </summary>
		public TraceSwitch tsMainTrace = new TraceSwitch("LORBERIOHardware", "LORBERIO Hardware");
		public TraceSwitch tsDataTrace = new TraceSwitch("LORBERIOHardwareData", "LORBERIO Hardware Data");
		/// <summary>
		/// The order matters: hardware must exist before EEPROM byte 12 can size memory, the
		/// constants need that size, and the final Diagnostics log reads live hardware.
		/// </summary>
		public AL1G(Int64 BoardNumber, bool LoadRBF)
		{
			LogMessage(tsMainTrace.TraceInfo, String.Format("Board {0}", 
				BoardNumber), "Creating AL1G");
			CreateHardware(BoardNumber, LoadRBF);
			// EEPROM byte 12 is an exponent of two; for example, 26 gives 2^26 = 0x4000000 bytes.
			UInt32 MemoryAmount = (UInt32)Math.Pow(2, hardware.userEEPROM.Data[12]);
			// Smaller sizes are raised to the floor; for example, byte value 24 (16 MB) is treated
			// as 64 MB.
			if (MemoryAmount < 0x4000000)//64MB
			{
				MemoryAmount = 0x4000000;
			}
			CreateConstants(MemoryAmount);
			LogMessage(tsMainTrace.TraceInfo, Diagnostics, "Diagnostics");
		}
		/// <summary>
		/// Virtual so a derived board can create different hardware; throws exHardware unless the
		/// FPGA reports one of the two accepted device IDs.
		/// </summary>
		protected virtual void CreateHardware(Int64 BoardNumber, bool LoadRBF)
		{
			hardware = new HW_1G(BoardNumber, LoadRBF);
			if (hardware.FPGA.DeviceID != 0x90A8 && 
				hardware.FPGA.DeviceID != 0x10A8) 
			{ //DeviceID does not match AL81G or AL81G4
				throw new exHardware("DeviceID does not match an AL1G or AL1G4");
			}
		}
		/// <summary>
		/// Virtual so a derived board can supply a subclass of Constants_AL81G with its own timing
		/// numbers.
		/// </summary>
		protected virtual void CreateConstants(UInt32 MemoryAmount)
		{
			Constants = new Constants_AL81G(MemoryAmount);
		}
		/// <summary>
		/// Exposes this instance through its IProcessingCaps interface.
		/// </summary>
		public IProcessingCaps PC
		{
			get
			{
				return this;
			}
		}
		public int SerialNumber
		{
			get
			{
				// Big-endian from EEPROM bytes 5 to 8; for example, bytes 00 01 02 03 give
				// 0x00010203. A byte 5 of 0x80 or more yields a negative int.
				int SerialNumber = hardware.userEEPROM.Data[5] << 24 | 
					hardware.userEEPROM.Data[6] << 16 | 
					hardware.userEEPROM.Data[7] << 8 | 
					hardware.userEEPROM.Data[8];
				return SerialNumber;
			}
		}
		/// <summary>
		/// Used as the heading of both diagnostic reports; derived boards may return another name.
		/// </summary>
		public virtual String BoardType
		{
			get
			{
				return "AL81G";
			}
		}
		public int FPGAVersion
		{
			get
			{
				return (int)hardware.FPGA.FPGAVERSION;
			}
		}
		public int OEMNumber
		{
			get
			{
				return hardware.FPGA.OEMNumber;
			}
			set
			{
				hardware.FPGA.OEMNumber = value;
			}
		}
		public int subSystemID
		{
			get
			{
				return hardware.FPGA.subSystemID;
			}
			set
			{
				hardware.FPGA.subSystemID = (ushort)value;
			}
		}
		public int subVendorID
		{
			get
			{
				return hardware.FPGA.subVendorID;
			}
			set
			{
				hardware.FPGA.subVendorID = (short)value;
			}
		}
		public int CustomerNumber
		{
			get
			{
				// Little-endian from EEPROM bytes 13 (low) and 14 (high); for example, 0x34 and
				// 0x12 give 0x1234.
				return hardware.userEEPROM.Data[13] + (hardware.userEEPROM.Data[14] << 8);
			}
			set
			{
				// Only bits 0 to 15 of value are kept: the low byte goes to byte 13 and bits 8 to
				// 15 to byte 14. The same 16-bit value is also written to the FPGA's
				// oldCustomerNumber.
				hardware.userEEPROM.Data[13] = (byte)(value & 0xff);
				hardware.userEEPROM.Data[14] = (byte)(value >> 8);
				hardware.FPGA.oldCustomerNumber = (UInt16)value;
			}
		}
		public String DumpFPGARegs()
		{
			var EncoderCounterPosition = hardware.FPGA.ENCCP;
			return hardware.FPGA.DumpRegs(true);
		}
		public String DumpPLXRegs()
		{
			return hardware.FPGA.PLXDumpRegs();
		}
		public double Temperature
		{
			get
			{
				// Test A/D channel 15, the same channel Diagnostics reports as the main A/D
				// temperature.
				return hardware.ReadTestAD(0+15);	
			}
		}
		/// <summary>
		/// Each read builds the whole report from live hardware reads, covering test A/D channels 0
		/// to 15 and the feature map.
		/// </summary>
		public String Diagnostics
		{
			get
			{
				String DString = BoardType+" Diagnostics\n";
				DString += "------------------\n";
				nsHardware.Version v = new nsHardware.Version();
				string VS = v.FullName();
				// Splits into at most four parts at commas; the name must contain a comma so that
				// VSS[1] exists, and that second part is appended after the label.
				string[] VSS = VS.Split(new char[] {','}, 4);
				DString += String.Format("LORBERIO_Hardware{0}\n\n", VSS[1]);
				DString += String.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());
				DString += "Serial Number : "+SerialNumber.ToString()+"\n";
				DString += "Customer #    : "+this.CustomerNumber.ToString()+"\n";
				DString += "FPGA Version  : "+this.FPGAVersion.ToString("X6")+"\n";
				DString += "FB Revision   : ";
				// Prints the first eight feature map entries as two hex digits each, run together
				// with no separator.
				for (int i=0; i<8; i++)
				{
					DString += String.Format("{0:X2}", hardware.featureMap.Map[i]);
				}
				DString += "\n";
				DString += "\n        Hardware Supported Features\n";
				DString += "-----------------------------------------\n";
				DString += "minSRD is "+hardware.featureMap.MinSRD.ToString()+"\n";
				if (hardware.featureMap.RelativeThresholdGates)
				{
					DString += "Relative Threshold Gates\n";
				}
				if (hardware.featureMap.LinearGates)
				{
					DString += "Linear Gates\n";
				}
				if (hardware.featureMap.CustomThresholdGates)
				{
					DString += "Custom Threshold Gates\n";
				}
				if (hardware.featureMap.Interleave)
				{
					DString += "Interleave\n";
				}
				if (hardware.featureMap.DualChannel)
				{
					DString += "Dual Channel\n";
				}
				DString += "\n      Temperature\n";
				DString += "-----------------------\n";
				DString += String.Format("Main A/D Temperature {0, 3:F0} deg C\n",
					hardware.ReadTestAD(0+15));
				DString += "\n        Voltages\n";
				DString += "----------------------------\n";
				// Channels 0 to 14 are voltages, each printed right-aligned in five characters
				// with one decimal.
				DString += String.Format("+12V Bus supply      {0, 5:F1} V\n",
					hardware.ReadTestAD(0));
				DString += String.Format("+7.2V PLL supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(1));
				DString += String.Format("+5.0V Bus supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(2));
				DString += String.Format("+3.3V Bus supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(3));
				DString += String.Format("+1.8V FPGA supply    {0, 5:F1} V\n",
					hardware.ReadTestAD(4));
				DString += String.Format("+1.3V termination    {0, 5:F1} V\n",
					hardware.ReadTestAD(5));
				DString += String.Format("Offset DAC output    {0, 5:F1} V\n",
					hardware.ReadTestAD(6));
				DString += String.Format("A/D Converter in     {0, 5:F1} V\n",
					hardware.ReadTestAD(7));
				DString += String.Format("LVDS Threshold       {0, 5:F1} V\n",
					hardware.ReadTestAD(8));
				DString += String.Format("-5.0V A/D supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(9));
				DString += String.Format("-5.0V analog supply  {0, 5:F1} V\n",
					hardware.ReadTestAD(10));
				DString += String.Format("-12V Bus supply      {0, 5:F1} V\n",
					hardware.ReadTestAD(11));
				DString += String.Format("Trigger threshold    {0, 5:F1} V\n", 
					hardware.ReadTestAD(12));
				DString += String.Format("Gain DAC output      {0, 5:F1} V\n",
					hardware.ReadTestAD(13));
				DString += String.Format("PLL tune voltage     {0, 5:F1} V\n",
					hardware.ReadTestAD(14));
				return DString;				
			}
		}
		/// <summary>
		/// Same voltage readings as Diagnostics but without the version, feature and temperature
		/// sections; channel 8 carries a different label here.
		/// </summary>
		public String DiagnosticsBurnIn
		{
			get
			{
				String DString = BoardType+" Burnin\n";
				DString += "------------------\n";
				DString += "\n        Voltages\n";
				DString += "----------------------------\n";
				DString += String.Format("+12V Bus supply      {0, 5:F1} V\n",
					hardware.ReadTestAD(0));
				DString += String.Format("+7.2V PLL supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(1));
				DString += String.Format("+5.0V Bus supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(2));
				DString += String.Format("+3.3V Bus supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(3));
				DString += String.Format("+1.8V FPGA supply    {0, 5:F1} V\n",
					hardware.ReadTestAD(4));
				DString += String.Format("+1.3V termination    {0, 5:F1} V\n",
					hardware.ReadTestAD(5));
				DString += String.Format("Offset DAC output    {0, 5:F1} V\n",
					hardware.ReadTestAD(6));
				DString += String.Format("A/D Converter in     {0, 5:F1} V\n",
					hardware.ReadTestAD(7));
				DString += String.Format("-3.3V ECL supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(8));
				DString += String.Format("-5.0V A/D supply     {0, 5:F1} V\n",
					hardware.ReadTestAD(9));
				DString += String.Format("-5.0V analog supply  {0, 5:F1} V\n",
					hardware.ReadTestAD(10));
				DString += String.Format("-12V Bus supply      {0, 5:F1} V\n",
					hardware.ReadTestAD(11));
				DString += String.Format("Trigger threshold    {0, 5:F1} V\n",
					hardware.ReadTestAD(12));
				DString += String.Format("Gain DAC output      {0, 5:F1} V\n",
					hardware.ReadTestAD(13));
				DString += String.Format("PLL tune voltage     {0, 5:F1} V\n",
					hardware.ReadTestAD(14));
				return DString;
			}
		}
		//**************************************
		// Processing Caps
		//**************************************
		public int NumFollowers
		{
			// Fixed at four, matching the four follower register sets written in
			// ProgramProcessingSection and the four follower words parsed in ParseReturnData.
			get
			{
				return 4;
			}
		}
		public int NumPeakDetectors
		{
			get
			{
				// Read from the FPGA's NGPR register. ProgramProcessingSection gives a reference
				// register only to the first eight detectors.
				return this.hardware.FPGA.NGPR;
			}
		}
		public virtual int NumSPPeakDetectors
		{
			get
			{
				// The base board reports none; derived boards may override.
				return 0;
			}
		}
		public int NumGatesPerPeakDetector
		{
			get
			{
				return hardware.FPGA.PDGATENUM;
			}
		}
		//**************************************
		// Utility Calcs
		//**************************************
		Int32 RoundInt(Int32 Value, Int32 Gran)
		{
			// Rounds Value up to a multiple of Gran; for example, (10, 4) gives 12 and (12, 4)
			// stays 12. A negative Value has a remainder of zero or less, so it is returned
			// unchanged.
			Int32 Rem = Value%Gran;
			if (Rem>0)
				return Value+Gran-Rem;
			else
				return Value;
		}
		public Int32 CalcThresholdTriggerRange(int Thres_mV, double inRange_mV)
		{
			// Maps millivolts to a code centred at 2048 with 1000 counts per full input range,
			// truncated toward zero; for example, 250 mV on a 500 mV range gives 0.5 × 1000 + 2048
			// = 2548.
			return (Int32)(((double)Thres_mV/inRange_mV)*1000.0+2048.0);
		}
		public Int32 CalcBNCTriggerRange(int mV)
		{
			// Three millivolts per count around 2048; for example, 300 mV gives 2148 and -300 mV
			// gives 1948.
			return (Int32)(((double)mV/3.0)+2048.0);
		}
		//**************************************



		protected eTriggerMode TriggerSource
		{
			get
			{
				// Only TRIGSRC values 0 to 4 map to modes. Several setter modes write the same
				// TRIGSRC, so a read returns the base mode; for example, BNC_Sync reads back as
				// BNC.
				switch(hardware.FPGA.TRIGSRC)
				{
					case 0x0://Software
						return eTriggerMode.Software;
					case 0x1://SMC
						return eTriggerMode.SMC;
					case 0x2://BNC
						return eTriggerMode.BNC;
					case 0x3://Encoder
						return eTriggerMode.Encoder;
					case 0x4://Threshold
						return eTriggerMode.Threshold;
					default:
						return eTriggerMode.Undefined;
				}
			}
			set
			{
				// Each mode writes TRIGSRC and the BNC and SMC routing registers together. Modes
				// with no case here, such as Advanced, leave every register unchanged; Advanced is
				// configured separately in ProgramAcqSection.
				switch (value)
				{
					case eTriggerMode.Software:
						hardware.FPGA.TRIGSRC = 0x0;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.ManualSoftware:
						hardware.FPGA.TRIGSRC = 0x0;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.SoftwareSMCOutDisable:
						hardware.FPGA.TRIGSRC = 0x00;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.InternalRepRate:
						hardware.FPGA.TRIGSRC = 0x0;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.SMC:
						hardware.FPGA.TRIGSRC = 0x01;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 1;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.SMC_Sync:
						hardware.FPGA.TRIGSRC = 0x01;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 0;
						hardware.FPGA.SMCOUT = 0;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.BNC:
						hardware.FPGA.TRIGSRC = 0x02;
						// The BNC-triggered modes clear BNCOUTEN and the other BNC output
						// registers; BNC and BNC_Sync differ only in SMCSRC (2 against 7).
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCPOL = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.SMCSRC = 2;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.BNC_Sync:
						hardware.FPGA.TRIGSRC = 0x02;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCPOL = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.Encoder:
						hardware.FPGA.TRIGSRC = 3;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 7;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 7;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.Threshold:
						hardware.FPGA.TRIGSRC = 4;
						hardware.FPGA.BNCOUTEN = 1;
						hardware.FPGA.BNCSRC = 4;
						hardware.FPGA.BNCPOL = 1;
						hardware.FPGA.BNCOUT = 3;
						hardware.FPGA.SMCSRC = 4;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					case eTriggerMode.BNC_QTRIGtoSMC:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCPOL = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.SMCSRC = 3;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					// Unlike the other BNC modes, this one writes BNCTERM and leaves BNCPOL as it
					// was.
					case eTriggerMode.BNC_wSMC_Enable:
						hardware.FPGA.TRIGSRC = 2;
						hardware.FPGA.BNCSRC = 0;
						hardware.FPGA.BNCOUTEN = 0;
						hardware.FPGA.BNCOUT = 0;
						hardware.FPGA.BNCTERM = 0;
						hardware.FPGA.SMCSRC = 5;
						hardware.FPGA.SMCOUT = 3;
						hardware.FPGA.SMCPOL = 1;
						break;
					default:
						break;
				}
			}
		}
		
		/// <summary>
		/// Turns the requested start and length into hardware-aligned values and stores them on ap
		/// for ProgramAcqSection, CalcDMASize and ParseReturnData. For example, Software mode, Int
		/// 2, divisor 0, Start 1 and Length 1000 give aStart 19, dStart 9 − 4 = 5, iStart2 18,
		/// extraStart 1, aLength (1000 + 1 + 27 + 1) / 2 = 514, dLength 514 and iLength 514 × 2 −
		/// 26 = 1002.
		/// </summary>
		protected virtual void CalculateISvars(AcqParams_AL1G ap)
		{
			int Start = ap.AcqStart;
			int Length = ap.AcqLength;
			int WFStart = ap.WaveformStart;
			int WFLength = ap.WaveformLength;
			eTriggerMode Mode = ap.TriggerMode;
			int TDiv = ap.SampleRateDivisor+1;
			int Int = ap.InterpolationFactor;
			// Converts the mode's offset correction into interpolated sample units by scaling with
			// Int and dividing by TDiv.
			int aStart = Start + ((Constants.AcqOffsetCorrection_AR(Mode)*Int)/TDiv);
			int dStart = 0;
			if (aStart >=0)
			{
				dStart = (aStart/Int)*TDiv;
			}
			else
			{
				// Integer division truncates toward zero, so negative starts are shifted first to
				// get floor division; for example, aStart −3 with Int 2 gives (−4)/2 = −2 rather
				// than −1.
				dStart = ((aStart-Int+1)/Int)*TDiv;
			}
			
			dStart = dStart - Constants.IntOffset_AR(Int);
			int iStart = dStart;
			int iStart2 = ((iStart+Constants.IntOffset_AR(Int))*Int)/TDiv;
			// The samples between the aligned start and the requested start; the waveform window
			// and all reported TOFs are later shifted by this amount.
			int extraStart = aStart-iStart2;
			// Adds the extra leading samples and the interpolation correction, rounds up to whole
			// groups of Int, then scales by TDiv.
			int aLength = ((Length+extraStart+Constants.ILengthCorrection_SR(Int))+Int-1)/Int*TDiv;
			int dLength = (aLength-1)/TDiv + 1;
			int iLength = dLength*Int+Constants.ILengthCorrection2_SR(Int);
		
			ap.isExtraStartSamples_SR = extraStart;
			ap.isAStart_AR = dStart;
			ap.isDStart_DR = iStart;
			ap.isIStart_SR = iStart2;
			ap.isALength = aLength;
			ap.isDLength = dLength;
			ap.isILength = iLength;
		}
		/// <summary>
		/// Reads the is… fields written by CalculateISvars, so it must run after it; note that
		/// dLength here is taken from isALength.
		/// </summary>
		protected virtual void ProgramAcqSection(AcqParams_AL1G ap)
		{// Program the desired aquisition parameters into the hardware
			int AS = ap.AcqStart;
			int AL = ap.AcqLength;
			int WFS = ap.WaveformStart;
			int WFL = ap.WaveformLength;
			int FWD = ap.FullWaveFormDownloads;
			eTriggerMode Mode = ap.TriggerMode;
			int TDiv = ap.SampleRateDivisor+1;
			int Int = ap.InterpolationFactor;

			int MTC = ap.MultiTriggerCount;
			int MTH = ap.MultiTriggerHoldoff;

			int  dStart = ap.isAStart_AR;
			int  iStart = ap.isIStart_SR;
			int  dLength= ap.isALength;
			int  iLength= ap.isILength;
			int  extraStart = ap.isExtraStartSamples_SR;
			int  Start;
			Int16 PreTrig;
			Boolean NegativeStart;
			
			// Starts below the boundary are pre-trigger. For example, dStart 100 gives Start 591 −
			// 1 − 100 = 490, PreTrig 512 − 1 − 490 = 21 and Cpostdelay 0, while dStart 1200 gives
			// Start 609, PreTrig 97 and Cpostdelay 1.
			if (dStart < Constants.PrePostBoundary_AR)
			{
				NegativeStart = true;
				Start = Constants.PrePostBoundary_AR-1-dStart;
				PreTrig = (Int16)(Constants.BlockSize-1-(Start % Constants.BlockSize));
			}
			else
			{
				NegativeStart = false;
				Start = dStart-Constants.PrePostBoundary_AR;
				PreTrig = (Int16)(Start % Constants.BlockSize);
			}
			UInt32 Cpostdelay = (UInt32)Start/(UInt32)Constants.BlockSize;	
			// Length in blocks, padded by up to two blocks plus 16 × TDiv samples; for example,
			// dLength 1000, PreTrig 97 and TDiv 1 give (1000 + 97 + 1023 + 16) / 512 = 4.
			UInt32 Cacqlength = (UInt32)(dLength+PreTrig+(Constants.BlockSize*2-1)+16*TDiv)/(UInt32)(Constants.BlockSize);
			// With a pre-trigger start, the acquisition spans at least two blocks beyond the post
			// delay.
			if ((NegativeStart) && (Cacqlength <= Cpostdelay+1)) Cacqlength = Cpostdelay+2;
			hardware.FPGA.SAMPLERATE = (Byte)(TDiv-1);
			if (NegativeStart)
				hardware.FPGA.PRETRIGGER = 1;
			else
				hardware.FPGA.PRETRIGGER = 0;
			hardware.FPGA.ACQLEN = (UInt32)(dLength + Constants.ALengthCorrection_AR);
			hardware.FPGA.CACQLEN = Cacqlength;
			hardware.FPGA.FPOSTDELAY = (UInt16)PreTrig; 
			hardware.FPGA.CPOSTDELAY = Cpostdelay;
			// Number of waveforms that fit in memory, each taking Cacqlength + 1 blocks; for
			// example, 64 MB gives 131072 blocks, and with Cacqlength 4 that is 131072 / 5 =
			// 26214.
			hardware.FPGA.NUMWF = (UInt32)((Int64)Constants.AmountOfMemory / Constants.BlockSize/((Int64)(Cacqlength+1)));
			// The waveform window is shifted by extraStart so that WaveformStart counts from the
			// requested start rather than the aligned one.
			hardware.FPGA.WDGOFF = (UInt32)(WFS + extraStart);
			hardware.FPGA.WDGLEN = (UInt32)(WFL + Constants.WFLengthCorrection_SR);
			hardware.FPGA.WDGNA = (UInt32)FWD;
			
			// With a holdoff set, a count of 0 is treated as 1 and the holdoff is raised to cover
			// the whole acquisition; for example, Cpostdelay 1 and Cacqlength 4 give a minimum of
			// 32 × 8 + 10 = 266. With no holdoff, the count is forced to 1.
			if (ap.MultiTriggerHoldoff > 0)
			{
				if (MTC == 0)
				{
					MTC = 1;
				}
				// if holdoff is smaller than pre-trigger then set it to 3 Bytes more than pretrigger
				// then make sure it is at least 10 times the pre-trigger
				if (MTH < 32*(Cpostdelay + Cacqlength + 3) + 10) 
				{// and in clock units
					MTH =  32 * ((int)Cpostdelay + (int)Cacqlength + 3) + 10;
				}
			}
			else
			{
				MTC = 1;
			}
			// Set the registers
			if (ap.TriggerMode == eTriggerMode.InternalRepRate) 
			{
				// InternalRepRate uses the largest 8-bit count; other modes store count − 1, so a
				// count of 1 writes 0.
				hardware.FPGA.MTCNT = 255;
			}
			else
			{
				hardware.FPGA.MTCNT = (byte)(MTC-1);
			}
			// The register holds the holdoff minus 2, with 0 as its floor.
			if (MTH > 2)
			{
				hardware.FPGA.MTHOLDOFF = (uint)MTH - 2; 
			}
			else
			{
				hardware.FPGA.MTHOLDOFF = 0;
			}

			// INTPMODE holds log2 of the factor; any factor other than 1, 2, 4 or 8 throws here.
			switch (ap.InterpolationFactor)
			{
				case 0x1: 
					hardware.FPGA.INTPMODE = 0x00; 
					break;
				case 0x2: 
					hardware.FPGA.INTPMODE = 0x01; 
					break;
				case 0x4: 
					hardware.FPGA.INTPMODE = 0x02; 
					break;
				case 0x8: 
					hardware.FPGA.INTPMODE = 0x03;
					break;
				default:
					throw new exInvalidAcqParam("Interpolation Factor Invalid");
			}

			// Trigger routing is written after the acquisition registers, then the polarity.
			this.TriggerSource = ap.TriggerMode;
			
			hardware.FPGA.TRIGPOL = ap.TriggerPol;

			if (ap.TriggerMode == eTriggerMode.Advanced)
			{
				byte D, B, S;
				// D takes bits 0 to 3, B bits 8 to 15 and S bits 16 to 21; for example, 0x2A1505
				// gives D 5, B 0x15 and S 0x2A.
				D = (byte)(ap.AdvancedTriggerValue & 0x0F);
				B = (byte)((ap.AdvancedTriggerValue >> 8) & 0xFF);
				S = (byte)((ap.AdvancedTriggerValue >> 16) & 0x3F);
				hardware.FPGA.ATC = D;
				hardware.FPGA.BNCCON = B;
				hardware.FPGA.SMCCON = S;
			}
			// DMA byte lengths are rounded up to whole DWords of four one-byte samples; for
			// example, WFL 1001 gives 1004 bytes.
			ap.isDMAWaveformLength = RoundInt(WFL, Constants.SamplesPerDWord)*Constants.NumBytesPerSample;
			ap.isDMAFullWaveformLength = RoundInt(iLength, Constants.SamplesPerDWord)*Constants.NumBytesPerSample;
		}
		
		/// <summary>
		/// Saves the waveform window registers written by ProgramAcqSection and writes them back at
		/// the end, so it must run after that method. The peak detectors are disabled while their
		/// gates are loaded.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_AL1G ap)
		{// Program the given processing scheme into the hardware
			UInt32 WFOFF = hardware.FPGA.WDGOFF;
			UInt32 WFLEN = hardware.FPGA.WDGLEN;
			UInt32 WFNA = hardware.FPGA.WDGNA;

			ProcessingSetup PS = ap.Processing;
			hardware.FPGA.PDENABLE = 0;
			// Presumably resets the gate-loading address before the shared PD registers are used
			// below.
			hardware.FPGA.PDADDCLR = 1;

			// Set up followers
			// First, HIT
			hardware.FPGA.FOLNEGOFF = (UInt16)ap.Processing.NegativeOffsetDelay;
			// Four follower register sets are written from Followers[0] to Followers[3], so the
			// array needs at least four entries.
			hardware.FPGA.FOL1OFF	= (UInt32)PS.Followers[0].Offset;
			hardware.FPGA.FOL1LEN	= (UInt32)PS.Followers[0].Length;
			hardware.FPGA.FOL1THRES	= (UInt16)PS.Followers[0].Threshold;
			hardware.FPGA.FOL1MODEA  = (Byte)(PS.Followers[0].AbsValue?1:0);
			hardware.FPGA.FOL1MODEPT = (Byte)(PS.Followers[0].PosThresCross?1:0);
			
			// Second, Follower 2 (last)
			hardware.FPGA.FOL2OFF	= (UInt32)PS.Followers[1].Offset;
			hardware.FPGA.FOL2LEN	= (UInt32)PS.Followers[1].Length;
			hardware.FPGA.FOL2THRES	= (UInt16)PS.Followers[1].Threshold;
			hardware.FPGA.FOL2MODEA  = (Byte)(PS.Followers[1].AbsValue?1:0);
			hardware.FPGA.FOL2MODEPT = (Byte)(PS.Followers[1].PosThresCross?1:0);
			hardware.FPGA.FOL2REF   = (Byte)PS.Followers[1].Reference;

			// Third, Follower 3
			hardware.FPGA.FOL3OFF	= (UInt32)PS.Followers[2].Offset;
			hardware.FPGA.FOL3LEN	= (UInt32)PS.Followers[2].Length;
			hardware.FPGA.FOL3THRES	= (UInt16)PS.Followers[2].Threshold;
			hardware.FPGA.FOL3MODEA  = (Byte)(PS.Followers[2].AbsValue?1:0);
			hardware.FPGA.FOL3MODEPT = (Byte)(PS.Followers[2].PosThresCross?1:0);
			
			// Last Xing Follower
			hardware.FPGA.FOL4OFF	= (UInt32)PS.Followers[3].Offset;
			hardware.FPGA.FOL4LEN	= (UInt32)PS.Followers[3].Length;
			hardware.FPGA.FOL4THRES	= (UInt16)PS.Followers[3].Threshold;
			hardware.FPGA.FOL4MODEA  = (Byte)(PS.Followers[3].AbsValue?1:0);
			hardware.FPGA.FOL4MODEPT = (Byte)(PS.Followers[3].PosThresCross?1:0);
			hardware.FPGA.FOL4REF   = (Byte)PS.Followers[3].Reference;

			// Setup of peak detector references
			for(int i=0; i<PS.PeakDetectors.Length; i++)
			{
				// Only detectors 0 to 7 have a reference register; a ninth or later detector falls
				// through the switch untouched.
				switch(i)
				{	
					case 0:
						hardware.FPGA.GPRS0 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 1:
						hardware.FPGA.GPRS1 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 2:
						hardware.FPGA.GPRS2 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 3:
						hardware.FPGA.GPRS3 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 4:
						hardware.FPGA.GPRS4 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 5:
						hardware.FPGA.GPRS5 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 6:
						hardware.FPGA.GPRS6 = (Byte)PS.PeakDetectors[i].Reference;
						break;
					case 7:
						hardware.FPGA.GPRS7 = (Byte)PS.PeakDetectors[i].Reference;
						break;
				}
			}
			// Every gate is loaded through the same PD registers and committed to detector j by
			// writing PDTRANS. A null gate ends that detector's list, and one more disabled entry
			// with offset 0 is then committed.
			for(int j=0; j<PS.PeakDetectors.Length; j++)
			{
				for(int k=0; k<PS.PeakDetectors[j].Gates.Length; k++)
				{
					if (PS.PeakDetectors[j].Gates[k] == null)
					{
						break; // stop looking for gates on this channel
					}
					// The register takes the offset minus one, so a gate offset of 1 is written as
					// 0.
					hardware.FPGA.PDOFF = (UInt32)(PS.PeakDetectors[j].Gates[k].Offset-1);
					hardware.FPGA.PDGLEN = (UInt32)PS.PeakDetectors[j].Gates[k].Length;
					hardware.FPGA.PDTHRES = (UInt16)PS.PeakDetectors[j].Gates[k].Threshold;
					hardware.FPGA.PDMODEABS = (Byte)(PS.PeakDetectors[j].Gates[k].Absmode?1:0);
					hardware.FPGA.PDMODEEN = (Byte)(PS.PeakDetectors[j].Gates[k].Enable?1:0);
					hardware.FPGA.PDTRANS = (Byte)j;				

				}
				hardware.FPGA.PDOFF = 0;
				hardware.FPGA.PDMODEEN = 0;
				hardware.FPGA.PDTRANS = (Byte)j; //Move to next channel
			}
			hardware.FPGA.PDENABLE = 1;

			hardware.FPGA.WDGOFF = WFOFF;
			hardware.FPGA.WDGLEN = WFLEN;
			hardware.FPGA.WDGNA = WFNA;
			// Twenty bytes of marker and follower words plus 20 bytes per gate, matching the
			// layout ParseReturnData reads; for example, 3 gates give 80 bytes.
			ap.isDMAResultSize = 20+(ap.Processing.NumberOfTotalGates*20);

		}
		
		protected virtual void ProgramChannelParams(AcqParams_AL1G ap)
		{// Program parameters of the channels, Range,gain,offset ect...
			// Each input range selects an IVR code and an EEPROM calibration pair: the big-endian
			// offset from bytes 24 to 31 plus ADOffset, and the gain from bytes 16 to 23. A range
			// not listed leaves the registers and DACs unchanged.
			switch (ap.InputRange)
			{
				case eInputRange_AL1G.IR_1000:
					hardware.FPGA.IVR = 0x00;
					hardware.dacs["Offset"] = (UInt16)((hardware.userEEPROM.Data[30] << 8) + hardware.userEEPROM.Data[31] +ap.ADOffset);
					hardware.dacs["Gain"]   = (UInt16)(hardware.userEEPROM.Data[22] << 8 | hardware.userEEPROM.Data[23]);
					break;
				case eInputRange_AL1G.IR_500:
					hardware.FPGA.IVR = 0x01;
					// For example, IR_500 sets Offset to Data[28] × 256 + Data[29] + ADOffset,
					// keeping only the low 16 bits.
					hardware.dacs["Offset"] = (UInt16)((hardware.userEEPROM.Data[28] << 8) + hardware.userEEPROM.Data[29] +ap.ADOffset);
					hardware.dacs["Gain"]   = (UInt16)(hardware.userEEPROM.Data[20] << 8 | hardware.userEEPROM.Data[21]);
					break;
				case eInputRange_AL1G.IR_250:
					hardware.FPGA.IVR = 0x02;
					hardware.dacs["Offset"] = (UInt16)((hardware.userEEPROM.Data[26] << 8) + hardware.userEEPROM.Data[27] +ap.ADOffset);
					hardware.dacs["Gain"]   = (UInt16)(hardware.userEEPROM.Data[18] << 8 | hardware.userEEPROM.Data[19]);
					break;
				case eInputRange_AL1G.IR_125:
					hardware.FPGA.IVR = 0x03;
					hardware.dacs["Offset"] = (UInt16)((hardware.userEEPROM.Data[24] << 8) + hardware.userEEPROM.Data[25] +ap.ADOffset);
					hardware.dacs["Gain"]   = (UInt16)(hardware.userEEPROM.Data[16] << 8 | hardware.userEEPROM.Data[17]);
					break;
			}
			// The threshold DAC is written only for BNC, BNC_Sync and Threshold modes; other modes
			// keep its previous value.
			if ((ap.TriggerMode == eTriggerMode.BNC) ||
				(ap.TriggerMode == eTriggerMode.BNC_Sync))
			{
				hardware.dacs["ThresholdTrigRef"]  = (UInt16)ap.BNCThreshold;
			}
			else if (ap.TriggerMode == eTriggerMode.Threshold)
			{
				hardware.dacs["ThresholdTrigRef"]  = (UInt16)ap.SignalThreshold;
			}
		}
		
		protected virtual void ProgramThresholdParams(AcqParams_AL1G ap)
		{// Program Threshold trigger source 
			// not used for AL
		}
		protected virtual void ProgramEncoderParams(AcqParams_AL1G ap)
		{// Program Encoder trigger source	
			// Loads the increment and the position limits, then the mode bits; Quadrature leaves
			// ENCCWMODE as it was.
			hardware.FPGA.ENCINC = (UInt16)ap.EncTrigger.Increment;
			hardware.FPGA.ENCLLP = (UInt32)ap.EncTrigger.LowerLimitPosition;
			hardware.FPGA.ENCULP = (UInt32)ap.EncTrigger.UpperLimitPosition;
			
			switch (ap.EncTrigger.Mode)
			{
				case eEncoderMode.Quadrature:
					hardware.FPGA.ENCSDMODE = 0;
					break;
				case eEncoderMode.StepDirection:
					hardware.FPGA.ENCSDMODE = 1;
					hardware.FPGA.ENCCWMODE = 0;
					break;
				case eEncoderMode.CWCCW:
					hardware.FPGA.ENCSDMODE = 1;
					hardware.FPGA.ENCCWMODE = 1;
					break;
			}
			if (ap.EncTrigger.UpdateDigitalIO)
			{
				hardware.FPGA.ENCLOWDIR = (Byte)((ap.EncTrigger.DigitalIO_Dir0)?1:0);
				hardware.FPGA.ENCHIDIR  = (Byte)((ap.EncTrigger.DigitalIO_Dir1)?1:0);
				hardware.FPGA.ENCDATA   = (UInt16)ap.EncTrigger.DigitalIO;
			}
			
			// After the trigger is enabled, either the counters are cleared or a scan line is
			// started, never both.
			hardware.FPGA.ENCTRIGEN = 1;
			if (ap.EncTrigger.ClearCounters)
			{
				hardware.FPGA.ENCCLRCNT = 1;
			}
			else
			{
				hardware.FPGA.ENCSLSTART = 1;
			}
		}

		protected virtual void ProgramAcqParams(AcqParams_AL1G ap)
		{// Program the given acq params (should be a valid set)
			// This order is required: CalculateISvars fills the fields ProgramAcqSection reads,
			// and ProgramProcessingSection saves the window registers ProgramAcqSection wrote.
			// DAC-based settings and the settle wait run only when SetAllAcqParameters is true.
			CalculateISvars(ap);
			ProgramAcqSection(ap);
			ProgramProcessingSection(ap);
			if (ap.SetAllAcqParameters)
			{
				ProgramChannelParams(ap);
				ProgramEncoderParams(ap);
				hardware.WaitForDACSettle();
			}
		}
		protected virtual AcqParams_AL1G validate(AcqParams_AL1G ap)
		{
			// Works on a clone, so the caller's object is untouched; all later is… fields and
			// ProcessedTriggers live on the returned copy.
			AcqParams_AL1G NewAP = (AcqParams_AL1G)ap.Clone();
			if (NewAP.FullWaveFormDownloads > 254)
			{
				throw new exInvalidAcqParam("<AL1G.validate> FullWaveFormDownloads must be less than 255");
			}
			return NewAP;
		}

		protected virtual void ParseWaveformData(Byte[] data, int Offset, int Len, 
			Result r, AcqParams_AL1G ap, Boolean FullDownload)
		{// Parses out the waveform data of len
			// Copies Len bytes into the first waveform only, while the flags are set on every
			// waveform. A full download reports AcqStart with WaveformStart as extra leading
			// samples; a windowed one reports AcqStart + WaveformStart.
			Byte[] wf = r.Waveforms[0].Data;
			r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
			r.Waveforms[0].WFType = Waveform.eWFType.RF;
			int i;
			for(i=0; i<Len; i++)
			{
				wf[i] = data[i+Offset];
			}
			for (i=0; i<r.Waveforms.Length; i++)
			{
				if (FullDownload)
				{
					r.Waveforms[i].FullWaveform = true;
					r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart;
					r.Waveforms[i].FWDExtraSamplesAtStart = ap.WaveformStart;
				}
				else
				{
					r.Waveforms[i].FullWaveform = false;
					r.Waveforms[i].WaveformDataStartFromTrigger = ap.AcqStart + ap.WaveformStart;
					r.Waveforms[i].FWDExtraSamplesAtStart = 0;
				}
			}
		}
		protected virtual Result BuildNewResult(AcqParams_AL1G ap, Int32 WaveformLength, Int32 NumGates)
		{// Build a new result object with the right number of waveforms and gates
			// Always four waveforms and one sample per clock for this board; derived classes may
			// override.
			return new Result(ap, // given parameter
					WaveformLength,		    // calculated
					4,						// number of channels
					NumGates,				// processing setup
					1);						// samples per clock cycle
		}
		protected virtual Result[] CreateResultArray(int numTriggers)
		{
			return new Result[numTriggers];
		}
		/// <summary>
		/// Parses one trigger laid out as waveform bytes (RSize), a 4-byte marker, four 4-byte
		/// follower words, then 20 bytes per enabled gate. SizeOfResult is the end of that block
		/// relative to Offset, which SplitData uses to advance.
		/// </summary>
		protected virtual Result ParseReturnData(Byte[] data, int Offset, 
			AcqParams_AL1G ap, out int SizeOfResult)
		{
			Result rew;
			int WFL = 0;
			int RSize = 0;
			int dStart = 0;
			Boolean isFull = false;
			int extraStart = ap.isExtraStartSamples_SR;
			// SplitData increments ProcessedTriggers before this call, so with
			// FullWaveFormDownloads 3 the triggers numbered 3, 6, 9 and so on are full downloads;
			// CalcDMASize counts the same way so the sizes agree.
			if ((ap.FullWaveFormDownloads > 0) && 
				(ap.ProcessedTriggers % ap.FullWaveFormDownloads == 0))
			{
				WFL = ap.AcqLength;
				RSize = ap.isDMAFullWaveformLength;
				dStart = extraStart;
				isFull = true;
			}
			else
			{
				WFL = ap.WaveformLength;
				RSize = ap.isDMAWaveformLength;
				isFull = false;
			}
			
			// Little-endian DWord directly after the waveform bytes; it is also stored as the
			// result Status.
			Int32 marker = data[RSize+3+Offset] << 24;
			marker += data[RSize+2+Offset] << 16;
			marker += data[RSize+1+Offset] << 8;
			marker += data[RSize+Offset];

			int MDOffset = RSize+Offset;

			// Only bits 8 to 23 are checked; the top and low bytes may vary. A mismatch means the
			// stream is out of step, so the method logs and then throws.
			if ((marker & 0x00FFFF00) != 0x00444300) 
			{// "DC"3 ; expected marker DWord not found
				String s = marker.ToString("X8")+" <-> "
					+data[RSize+Offset].ToString("X2")
					+data[RSize+1+Offset].ToString("X2")
					+data[RSize+2+Offset].ToString("X2")
					+data[RSize+3+Offset].ToString("X2")
					+" - "+ data[RSize+4+Offset].ToString("X2")
					+data[RSize+5+Offset].ToString("X2")
					+data[RSize+6+Offset].ToString("X2")
					+data[RSize+7+Offset].ToString("X2")+"\n";

				if (tsMainTrace.TraceError)
				{
					LogMessage(true, s, "Invalid Marker DWord");
					LogMessage(true, "\n"+hardware.FPGA.DumpRegs(true), "Invalid Marker DWord");
					LogAcqParams(ap);
				}
				// Verbose dumps the whole buffer; Info dumps only from this trigger's start
				// through the marker.
				if (tsDataTrace.TraceVerbose)
				{
					LogMessage(true, Offset.ToString(), "Offset=");
					LogMessage(true, MDOffset.ToString(), "MDOffset=");
					LogDataBlock(data, 0, data.Length);
				}
				else if (tsDataTrace.TraceInfo)
				{
					LogMessage(true, Offset.ToString(), "Offset=");
					LogMessage(true, MDOffset.ToString(), "MDOffset=");
					LogDataBlock(data, Offset, MDOffset-Offset+4);
				}
				throw new exInvalidMarkerDWord(s+"\n"+hardware.FPGA.DumpRegs(true));
			}
			// Create new result 

			rew = BuildNewResult(ap, WFL, ap.Processing.NumberOfGatesOnChannel(0));
			// In full mode the copy starts extraStart bytes in, so the leading alignment samples
			// are skipped and AcqLength bytes are taken.
			ParseWaveformData(data, Offset+dStart, WFL, rew, ap, isFull);
			rew.Status = marker;
			// Equals 1000 × InterpolationFactor / (SampleRateDivisor + 1); for example, factor 2
			// with divisor 1 gives 1000.
			rew.SampleRate = 10000 * (decimal)0.1 *(decimal)(ap.InterpolationFactor)/((decimal)1 + (decimal)(ap.SampleRateDivisor));

			int dOffset = RSize+4;
			// Follower 1
			rew.Followers[0].SetData((UInt32)data[dOffset+3+Offset] << 24 |
				(UInt32)data[dOffset+2+Offset] << 16 |
				(UInt32)data[dOffset+1+Offset] << 8  |
				(UInt32)data[dOffset+0+Offset]);
			// Follower 2
			rew.Followers[1].SetData((UInt32)data[dOffset+7+Offset] << 24 | 
				(UInt32)data[dOffset+6+Offset] << 16 | 
				(UInt32)data[dOffset+5+Offset] << 8  |
				(UInt32)data[dOffset+4+Offset]);
			// Follower 3
			rew.Followers[2].SetData((UInt32)data[dOffset+11+Offset] << 24 | 
				(UInt32)data[dOffset+10+Offset] << 16 | 
				(UInt32)data[dOffset+9+Offset] << 8  |
				(UInt32)data[dOffset+8+Offset]);
			// Follower 4
			rew.Followers[3].SetData((UInt32)data[dOffset+15+Offset] << 24 | 
				(UInt32)data[dOffset+14+Offset] << 16 | 
				(UInt32)data[dOffset+13+Offset] << 8  |
				(UInt32)data[dOffset+12+Offset]);

			dOffset = dOffset + 16;
			// Times beyond extraStart are moved back so they count from the requested start;
			// smaller times are kept as they are.
			if (rew.Followers[0].TOF > extraStart)
			{
				rew.Followers[0].TOF -= extraStart;
			}
			if (rew.Followers[1].TOF > extraStart)
			{
				rew.Followers[1].TOF -= extraStart;
			}
			if (rew.Followers[2].TOF > extraStart)
			{
				rew.Followers[2].TOF -= extraStart;
			}
			if (rew.Followers[3].TOF > extraStart)
			{
				rew.Followers[3].TOF -= extraStart;
			}

			int NGate = 0;
			UInt32[] gda = new UInt32[5];
			HWGateResult ghwgate = new HWGateResult();
			ProcessingSetup PS = ap.Processing;					
			for (int l=0; l<PS.PeakDetectors.Length; l++)
			{
				for (int m=0; m<PS.PeakDetectors[l].NumberOfEnabledGates; m++)
				{					
					// Each gate result is five little-endian DWords; the loop runs over
					// NumberOfEnabledGates for each detector.
					for (int dw=0; dw<5; dw++)
					{
						gda[dw]= (UInt32)data[dOffset+(dw*4)+3+Offset] << 24 | 
							(UInt32)data[dOffset+(dw*4)+2+Offset] << 16 | 
							(UInt32)data[dOffset+(dw*4)+1+Offset] << 8  |
							(UInt32)data[dOffset+(dw*4)+0+Offset];
					}

					HWGateResult ngp = new HWGateResult(gda);
					ngp.Enabled = true;
					ngp.Name = PS.PeakDetectors[l].Gates[m].GateName;
					int ngp_gch =	PS.PeakDetectors[l].Gates[m].Channel;
					int ngp_start;
					int Offset_FB = 0;

					//save gate start
					if (m == 0)
					{						
						switch (PS.PeakDetectors[l].Reference)
						{			
							case eReference.FSF1:
								if (rew.Followers[0].Found)
									Offset_FB = rew.Followers[0].TOF;
								else
									Offset_FB = PS.Followers[0].Offset;
								break;
							case eReference.FSF2:
								if (rew.Followers[1].Found)
									Offset_FB = rew.Followers[1].TOF;
								else
									if (PS.Followers[1].Reference == 0)
									if (rew.Followers[0].Found)
										Offset_FB = (rew.Followers[0].TOF) + (PS.Followers[1].Offset);
									else
										Offset_FB = (PS.Followers[0].Offset) + (PS.Followers[1].Offset);
								else
									Offset_FB = PS.Followers[1].Offset;
								break;
							case eReference.FSF3:
								if (rew.Followers[2].Found)
									Offset_FB = rew.Followers[2].TOF;
								else
									Offset_FB = PS.Followers[2].Offset;
								break;
							case eReference.FSF4:
								if (rew.Followers[3].Found)
									Offset_FB = rew.Followers[3].TOF;
								else
									if (PS.Followers[3].Reference == 0)
									if (rew.Followers[2].Found)
										Offset_FB = (rew.Followers[2].TOF) + (PS.Followers[3].Offset);
									else
										Offset_FB = (PS.Followers[2].Offset) + (PS.Followers[3].Offset);
								else
									Offset_FB = PS.Followers[3].Offset;
								break;
							default :
								Offset_FB = 0;
								break;
						}
						ngp_start = PS.PeakDetectors[l].Gates[m].Offset  + Offset_FB - PS.NegativeOffsetDelay;
					}
					else
					{
						// Later gates follow the previous one; for example, a previous gate
						// starting at 100 with length 50 and an own offset of 10 starts at 160.
						Offset_FB = ghwgate.Start + ghwgate.Length;
						ngp_start = PS.PeakDetectors[l].Gates[m].Offset + Offset_FB;
					}

					ngp.Start		=	ngp_start ;
					ngp.Length		=	PS.PeakDetectors[l].Gates[m].Length;
					ngp.Threshold	=	PS.PeakDetectors[l].Gates[m].Threshold;
          			ngp.ConsiderThreshold=	PS.PeakDetectors[l].Gates[m].ConsiderThreshold;
					if (ngp.TOFRE > extraStart)
					{
						ngp.TOFRE -= extraStart;
					}
					if (ngp.TOFFE > extraStart)
					{
						ngp.TOFFE -= extraStart;
					}
					if (ngp.TOFPP > extraStart)
					{
						ngp.TOFPP -= extraStart;
					}
					if (ngp.TOFNP > extraStart)
					{
						ngp.TOFNP -= extraStart;
					}

					// Gates from all detectors fill rew.Gates in one running sequence.
					rew.Gates[NGate++] = ngp;
					ghwgate = ngp;
					dOffset = dOffset + 20;
				}
			}
			SizeOfResult = dOffset;
			return rew;

		}

		/// <summary>
		/// Disables acquisition and the generator, pulses the clears, programs a validated copy,
		/// zeroes the counts and re-enables the generator before acquisition. The returned copy is
		/// the one CollectFreeRunData needs.
		/// </summary>
		public virtual AcqParams_AL1G StartCollection(AcqParams_AL1G ap)
		{// Programs AL for and causes it to start collecting data
			LogMessage(tsMainTrace.TraceVerbose, "", "Start Collection");
			AcqParams_AL1G ValidAP = validate(ap);
			// Disable the board for start collection
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
			// Clear the generator registers
			hardware.FPGA.GENCLR = 1;
			hardware.FPGA.GENCLR = 0;
			hardware.FPGA.FIFOCLR = 1;
			hardware.FPGA.FIFOCLR = 0;
			hardware.FPGA.PDENABLE = 0;
			hardware.FPGA.FOVERRUN = 1;
			hardware.FPGA.AOFOVERFLOW = 1;
			// Program the board with these parameters
			ProgramAcqParams(ValidAP);
			// init the params needed for next triggers
			ValidAP.ProcessedTriggers = 0;
			hardware.FPGA.TRIGCNT = 0;
			// and let her rip!
			hardware.FPGA.GENABLE = 1;
			hardware.FPGA.AENABLE = 1;
			// 50 ticks, that is 5 microseconds, before the first internal trigger.
			TimeSpan tick = new TimeSpan(50);
			Thread.Sleep(tick);
			if (ap.TriggerMode == eTriggerMode.InternalRepRate) 
			{
				hardware.FPGA.SWTRIG = 1;
			}
			return ValidAP;
		}
		/// <summary>
		/// For example, 1004 waveform bytes and 80 result bytes over 10 triggers give 10840 bytes.
		/// With FullWaveFormDownloads 3 starting from 0 processed triggers, triggers 3, 6 and 9 are
		/// full, adding 3 × (full − windowed) bytes.
		/// </summary>
		protected virtual int CalcDMASize(AcqParams_AL1G ap, int numTriggers)
		{
			int baseDMArequest = ap.isDMAWaveformLength + ap.isDMAResultSize;
			int DMArequest = baseDMArequest * numTriggers;
			if (ap.FullWaveFormDownloads > 0)
			{
				int totalCount = ap.ProcessedTriggers;
				int FullDLcount = 0;
				for (int i=0; i<numTriggers; i++)
				{
					totalCount = totalCount + 1;
					if (totalCount % ap.FullWaveFormDownloads == 0)
					{
						FullDLcount = FullDLcount + 1;
					}
				}
				int IncAmount = ap.isDMAFullWaveformLength - ap.isDMAWaveformLength;
				DMArequest = DMArequest + FullDLcount*IncAmount;
			}
			return DMArequest;
		}

		/// <summary>
		/// Advances ap.ProcessedTriggers before each parse, so ap reflects every trigger consumed
		/// and the next call continues the full-download cycle.
		/// </summary>
		protected virtual Result[] SplitData(AcqParams_AL1G ap, int numTriggers, Byte[] data)
		{
			int Offset = 0;
			int SizeOfResult = 0;
			Result[] returnResults = CreateResultArray(numTriggers);
			for(int i=0; i<numTriggers; i++)
			{
				ap.ProcessedTriggers = ap.ProcessedTriggers + 1;
				returnResults[i] = ParseReturnData(data, Offset, ap, out SizeOfResult);
				Offset += SizeOfResult;
			}
			return returnResults;
		}
		public virtual Result[] CollectFreeRunData(AcqParams_AL1G ValidAP, int numTriggers)
		{
			LogMessage(tsMainTrace.TraceVerbose, String.Format("numtrig={0}", numTriggers), 
				"Collect Free Run Data");
			// Collects the given number of triggers in free running mode
			int DMArequest = CalcDMASize(ValidAP, numTriggers);
			Byte[] data = new Byte[DMArequest];
			if ((int)(ValidAP.TriggerMode) == (int)eTriggerMode.Software ||
				(ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable))
			{	// Need to generate triggers
				// First, check for PRETRIGGER
				int NumberOfSoftwareTicks = 50000;
				// In pre-trigger mode it busy-polls until ACS reads 11, giving up after about
				// 50000 reads; the limit counts reads, not time.
				if (hardware.FPGA.PRETRIGGER == 1)
				{
					while (hardware.FPGA.ACS != 11)
					{
						if (NumberOfSoftwareTicks < 0)
						{
							throw new exHardware("Timeout Waiting for PreTrigger Fill");
						}
						else
						{
							NumberOfSoftwareTicks--;
						}
					}
				}
				hardware.FPGA.SWTRIG = 1;
				// When MultiTriggerCount is 0, the remaining numTriggers − 1 triggers follow at
				// 10000-tick (1 ms) gaps; otherwise only one software trigger is issued.
				if (ValidAP.MultiTriggerCount == 0)
				{
					for (int i=0; i<numTriggers-1; i++)
					{
						TimeSpan ts = new TimeSpan(10000);
						Thread.Sleep(ts);
						hardware.FPGA.SWTRIG = 1;
					}
				}
			}
						
			try
			{	// Possible timeout here if the trigger rate is too low or dma size is too big, user can recover
				// Blocks until the buffer is filled; any failure is logged and rethrown as
				// exDMATimeout with a register dump.
				hardware.FPGA.DoDMATransfer(data);
			}
			catch (Exception e)
			{
				if (tsMainTrace.TraceError)
				{
					LogMessage(true, String.Format("\n{0}\n", hardware.FPGA.DumpRegs(true)), "DMA Timeout");
					LogAcqParams(ValidAP);
				}
				if (tsDataTrace.TraceVerbose)
				{
					LogDataBlock(data,0, data.Length);
				}
				throw new exDMATimeout(e.ToString()+"\n"+hardware.FPGA.DumpRegs(true));
			}
			
			return SplitData(ValidAP, numTriggers, data);
		}
		
		/// <summary>
		/// Clears acquisition and then generator enable, the reverse of the order StartCollection
		/// enables them.
		/// </summary>
		public virtual void StopCollection()
		{// Stops the board from collecting
			LogMessage(tsMainTrace.TraceVerbose, "", "Stop Collection");
			hardware.FPGA.AENABLE = 0;
			hardware.FPGA.GENABLE = 0;
		}
		/// <summary>
		/// Any exception from start or collection still stops the board before being rethrown.
		/// </summary>
		public virtual Result[] CollectData(AcqParams_AL1G ap, int numTriggers)
		{
			LogMessage(tsMainTrace.TraceVerbose, String.Format("numtrig={0}",numTriggers), "CollectData");
			Result[] results = CreateResultArray(numTriggers);
			try 
			{
				AcqParams_AL1G ValidAP = StartCollection(ap);
				results = CollectFreeRunData(ValidAP, numTriggers);
				StopCollection();
			}
			catch (Exception e)
			{
				StopCollection();
				throw e;
			}

			return results;
		}
		/// <summary>
		/// Single-trigger form; returns the only element.
		/// </summary>
		public virtual Result CollectData(AcqParams_AL1G ap)
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "CollectData");
			Result[] ar;
			ar = CollectData(ap, 1);
			return ar[0];
		}

		/// <summary>
		/// Fills data with Amount bytes straight from DMA without parsing; any failure becomes
		/// exDMATimeout with a register dump.
		/// </summary>
		public void CollectRawData(Byte[] data, int Amount)
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "CollectRawData");
			try
			{
				hardware.FPGA.DoDMATransferWithSize(data, Amount);
			}
			catch
			{
				throw new exDMATimeout("\n"+hardware.FPGA.DumpRegs(true));
			}		
		}
		
		/// <summary>
		/// Writes the same register ProgramEncoderParams writes when ClearCounters is false.
		/// </summary>
		public void EncTriggerScanLineStart()
		{
			LogMessage(tsMainTrace.TraceVerbose, "","EncTriggerScanLineStart");
			hardware.FPGA.ENCSLSTART = 1;
		}


		
		public void IssueSoftwareTrigger()
		{// Forces a software trigger
			LogMessage(tsMainTrace.TraceVerbose, "", "IssueSoftwareTrigger");
			hardware.FPGA.SWTRIG = 1;
		}
		
		/// <summary>
		/// Reads the hardware trigger counter, which StartCollection zeroes.
		/// </summary>
		public UInt32 GetTriggerCount()
		{// Get Current Trigger Count
			UInt32 tc = hardware.FPGA.TRIGCNT;
			LogMessage(tsMainTrace.TraceVerbose, String.Format("tc={0}", tc), "Trigger Count");
			return tc;
		}

		/// <summary>
		/// Fixed timing and layout numbers for this board; only the memory amount varies per
		/// instance, and every member is virtual so a derived board can override them.
		/// </summary>
		internal class Constants_AL81G
		{
			private	UInt32 _AmountOfMemory;
			public Constants_AL81G(UInt32 MemoryAmount)
			{
				_AmountOfMemory = MemoryAmount;
			}
			public virtual UInt32 AmountOfMemory
			{
				get
				{
					return _AmountOfMemory;
				}
			}
			public virtual int PrePostBoundary_AR
			{
				get
				{
					return 591;
				}
			}
			public virtual int ALengthCorrection_AR
			{
				get
				{
					return -2;
				}
			}
			public virtual int WFLengthCorrection_SR
			{
				get
				{
					return 0;
				}
			}
			public virtual int NumBytesPerSample
			{
				get
				{
					return 1;
				}
			}
			public virtual int SamplesPerDWord
			{
				get
				{
					return 4;
				}
			}
			public virtual int BlockSize
			{
				get
				{
					return 512;
				}
			}
			/// <summary>
			/// Modes with no case here, such as Advanced, BNC_QTRIGtoSMC and BNC_wSMC_Enable, get
			/// 0.
			/// </summary>
			public virtual int AcqOffsetCorrection_AR(eTriggerMode mode)
			{
				switch (mode)
				{
					case eTriggerMode.Software:
						return 9;
					case eTriggerMode.ManualSoftware:
						return 9;
					case eTriggerMode.SoftwareSMCOutDisable:
						return 9;
					case eTriggerMode.InternalRepRate:
						return 9;
					case eTriggerMode.SMC:
						return -48;
					case eTriggerMode.SMC_Sync:
						return 8;
					case eTriggerMode.BNC:
						return -41;
					case eTriggerMode.BNC_Sync:
						return 8;
					case eTriggerMode.Encoder:
						return 8;
					case eTriggerMode.Threshold:
						return -43;
				}
				return 0;
			}
			/// <summary>
			/// Only factors 1, 2, 4 and 8 are accepted, so CalculateISvars throws exHardware for
			/// any other factor before ProgramAcqSection checks it.
			/// </summary>
			public virtual int IntOffset_AR(int IntFactor)
			{
				switch (IntFactor)
				{
					case 1:
						return 0;
					case 2:
						return 4;
					case 4:
						return 4;
					case 8:
						return 4;
				}
				throw new  exHardware("<IntOffset_AR> Invalid IntFactor");
			}
			/// <summary>
			/// Added before rounding the length up in CalculateISvars; with factor 2, Length 1000
			/// becomes (1028 + 1) / 2 = 514 groups.
			/// </summary>
			public virtual int ILengthCorrection_SR(int IntFactor)
			{
				switch (IntFactor)
				{
					case 1:
						return 0;
					case 2:
						return 27;
					case 4:
						return 61;
					case 8:
						return 123;
				}
				throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
			}
			/// <summary>
			/// Applied after scaling back up; for factors 2, 4 and 8 it is one smaller in magnitude
			/// than the first correction, so 514 groups at factor 2 give 1028 − 26 = 1002 samples.
			/// </summary>
			public virtual int ILengthCorrection2_SR(int IntFactor)
			{
				switch (IntFactor)
				{
					case 1:
						return 0;
					case 2:
						return -26;
					case 4:
						return -60;
					case 8:
						return -122;
				}
				throw new exHardware("<ILengthCorrection2_SR> Invalid IntFactor");
			}
		}
		//**********************************

	}
}
