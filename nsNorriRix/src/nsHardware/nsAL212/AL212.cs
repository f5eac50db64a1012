/*
 * Drives one digitizer board: it builds the hardware wrapper, reads calibration and memory size
 * from the user EEPROM, reports board facts and voltage diagnostics, and runs acquisitions. A
 * collection goes StartCollection (validate a copy of the parameters, reset the FPGA, program it,
 * enable it), then CollectFreeRunData (size the DMA, issue software triggers, transfer, split),
 * then StopCollection. Programming must run CalculateISvars before ProgramAcqSection, because the
 * derived is* fields it stores on the parameter copy drive the register values, DMA sizes and
 * result parsing. The copy returned by StartCollection also carries ProcessedTriggers, which
 * decides full or partial waveform downloads per trigger.
 */
#define TRACE

namespace nsNorriRix.nsHardware.nsAL212  
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Threading;
	using System.Runtime.Serialization.Formatters.Soap;
	using nsNorriRix.nsHardware.SupportHW;

	public class AL212 : IALBoard, IProcessingCaps
	{
		#region Embedded class Constants_AL212
		/// <summary>
		/// Per-board timing and memory constants used by CalculateISvars, ProgramAcqSection and the
		/// DMA size math; the methods are virtual so a derived board can change any correction.
		/// Every interpolation-dependent correction accepts only factor 1 and throws exHardware for
		/// any other factor.
		/// </summary>
		public class Constants_AL212
		{
		    //The current AL210 algorithm uses the number of wf based upon what the 
		    //implied amount of memory based upon the A/D.  So the 12 bit must multiple by the number of bits to get the correct
		    //size of memory.  Setting the Amount of memory was used (at first) to override the values, but then take care of the
		    //12 by the calculation.  
		    //It has been decided to rework code and add the 12 bit calculation to the constant file.


			private int RealAmountofMemory=524288;    // in dWords, x4 = bytes

			/// <summary>
			/// Memory depth in dwords as used for NUMWF; it holds the built-in default unless
			/// CreateConstants calls SetAmountOfMemory.
			/// </summary>
			public virtual int AmountOfMemory
			{
				get
				{
					return RealAmountofMemory;
				}
			}
			
			/// <summary>
			/// Stores the EEPROM-derived byte figure divided by 256. Example: 2^28 = 268435456
			/// gives 1048576. The cast to int happens after the division, so any uint input fits.
			/// </summary>
			public void SetAmountOfMemory(uint Amount)
			{
				int tmp=(int)(Amount/256); //added due to the calculation of memory in CalculateSpecs() in FPGA.cs
				RealAmountofMemory=tmp;
			}
			
			/// <summary>
			/// Sample position that splits pre-trigger from post-trigger programming in
			/// ProgramAcqSection; starts below it set PRETRIGGER.
			/// </summary>
			public virtual int PrePostBoundary_AR
			{
				get
				{
					return 130;
				}
			}
			/// <summary>
			/// Added to ALength before it is written to ACQLEN, so 108 samples program 106.
			/// </summary>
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
			/// <summary>
			/// Together with SamplesPerDWord this turns sample counts into DMA byte counts:
			/// RoundInt(n, 2) * 2.
			/// </summary>
			public virtual int NumBytesPerSample
			{
				get
				{
					return 2;
				}
			}
			public virtual int SamplesPerDWord
			{
				get
				{
					return 2;
				}
			}
			/// <summary>
			/// Unit of the coarse start and length counters (CPOSTDELAY, CACQLEN); the fine
			/// remainder goes into FPOSTDELAY.
			/// </summary>
			public virtual int BlockSize
			{
				get
				{
					return 128;
				} 
			}
			/// <summary>
			/// Start correction in samples per trigger mode, scaled by interp/sampleRate in
			/// CalculateISvars; any mode not listed here throws exHardware.
			/// </summary>
			public virtual int AcqOffsetCorrection_AR(eTriggerMode mode)
			{
				switch (mode)
				{
					case eTriggerMode.Software: 
						return -3 ;
					case eTriggerMode.ManualSoftware: 
						return -3 ;
					case eTriggerMode.SoftwareSMCOutDisable:
						return -3 ;
					case eTriggerMode.SMC: 
						return -17 ;
					case eTriggerMode.SMC_Sync: 
						return -2 ;
					case eTriggerMode.BNC:
						return -23 ;
					case eTriggerMode.BNC_Sync: 
						return -2 ;
					case eTriggerMode.Encoder:
						return 0 ;
					case eTriggerMode.Threshold:
						return -20 ;
					case eTriggerMode.BNC_QTRIGtoSMC:
						return -2 ;
					default:
						throw new exHardware("<AcqOffsetCorrection> Invalid Trigger Mode");
				}
			}
			/// <summary>
			/// Only factor 1 is accepted, and CalculateISvars calls this first, so in practice
			/// acquisition always runs at interpolation factor 1.
			/// </summary>
			public virtual int IntOffset_AR(int InterpFactor)
			{
				switch (InterpFactor)
				{
					case 1:
						return 0;
					default:
						throw new exHardware("<IntOffset_AR> Invalid IntFactor");
				}
			}
			public virtual int ILengthCorrection_SR(int InterpFactor)
			{
				switch(InterpFactor)
				{
					case 1:
						return 0;
					default:
						throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
				}
			}
			public virtual int ILengthCorrection2_SR(int InterpFactor)
			{
				switch (InterpFactor)
				{
					case 1:
						return 0 ;
					default:
						throw new exHardware("<ILengthCorrection2_SR> Invalid IntFactor");
				}
			}
		}
		#endregion


		// Data -------------------------------------------------------------
		public HW_212 hardware;

		/// <summary>
		/// Created in CreateConstants after the hardware exists, because its memory size comes from
		/// the EEPROM.
		/// </summary>
		public Constants_AL212 Constants;
		/// <summary>
		/// Gates the general log messages; the second switch gates raw data dumps. Both are read
		/// through Trace, which is compiled in by the TRACE define.
		/// </summary>
		public TraceSwitch tsMainTrace = new TraceSwitch("LORBERIOHardware","LORBERIO Hardware");
		public TraceSwitch tsDataTrace = new TraceSwitch("LORBERIOHardwareData","LORBERIO Hardware Data");

		/// <summary>
		/// Read only for the verbose trigger-count log in CollectFreeRunData; this class never
		/// writes it, so it stays at its initial 0.
		/// </summary>
		private int numProcessedTriggers;		
		/// <summary>
		/// Result of the most recent Diagnostics or DiagnosticsBurnIn run: set true at the start
		/// and cleared by an unlocked PLL or any out-of-range voltage.
		/// </summary>
		bool _diagnosticsFlag=true;
		/// <summary>
		/// Lower limits, indexed by test A/D channel, used by getDiagString only on Rev B boards
		/// and only for channels 0 to 10.
		/// </summary>
		private double [] minRangeRevB = {11.0, -12.7, 4.75, 3.1, 1.90, 1.70, 4.0, -6.0, 2.4, 6.8, 3.1, 0.0, -0.2, 0.0, 0.0};
		/// <summary>
		/// Upper limits matching minRangeRevB index for index; a reading above one marks that line
		/// with "*".
		/// </summary>
		private double [] maxRangeRevB = {12.5, -11.0, 5.10, 3.5, 3.10, 1.90, 5.0, -4.5, 2.6, 7.6, 3.5, 5.0,  0.2, 1.0, 0.5};

		// Tracing: -----------------------------------------------------------
		protected void LogMessage(bool Log, string Message, string Title)
		{
			// The caller passes the result of a TraceSwitch test, so disabled levels cost only the
			// argument evaluation.
			if (Log)
			{
				Trace.WriteLine(
					Message,
					string.Format("{0}:{1}", DateTime.Now.ToString(), Title));
			}
		}
		/// <summary>
		/// Serializes the acquisition parameters with SoapFormatter and writes them to Trace. Each
		/// byte is widened to one char, so the text is not decoded as UTF-8.
		/// </summary>
		protected void LogAcqParams(AcqParams_AL212 ap)
		{
			MemoryStream s=new MemoryStream();
			SoapFormatter formatter= new SoapFormatter();
			formatter.Serialize(s, ap);
			byte[] data= s.ToArray();
			s.Close();
			
			char [] truncator = new char[data.Length];
			for (int i=0; i<data.Length; i++)
				truncator[i]=(char)data[i];
			string output_data = new string(truncator);

			Trace.Write(
				output_data,
				string.Format("{0}:{1}\n", DateTime.Now.ToString(), "AcqParams"));

		}
		/// <summary>
		/// Writes a hex dump of data[start..start+length), 16 bytes per line with "- " after the
		/// 8th. Each line is prefixed with its offset from start in 6 hex digits, and a line is
		/// written only when 16 bytes have accumulated.
		/// </summary>
		protected void LogDataBlock(byte[] data, int start, int length)
		{
			int i;
			string str= "000000: ";

			Trace.WriteLine(
				string.Format("Start={0}, Length={1}", start, length), "DataBlock");

			for (i=0; i<length; i++)
			{
				str += data[i+start].ToString("X2") + " ";
				if (((i+1)%8) == 0 && ((i+1)%16) != 0)
					str += "- " ;
				if (((i+1)%16)==0)
				{
					Trace.WriteLine(str, "Data Dump");
					str=(i+1).ToString("X6")+": " ;
				}

			}


		}
		/// <summary>
		/// For each switch, logs only the most detailed level that is enabled, checking Verbose,
		/// then Info, then Warning, then Error.
		/// </summary>
		public void DisplayLogLevels()
		{
			if (tsMainTrace.TraceVerbose)
				LogMessage(true, "Verbose", "tsMainTrace");
			else if (tsMainTrace.TraceInfo)
				LogMessage(true, "Info", "tsMainTrace");
			else if (tsMainTrace.TraceWarning)
				LogMessage(true, "Warning", "tsMainTrace");
			else if (tsMainTrace.TraceError)
				LogMessage(true, "Error", "tsMainTrace");

			if (tsDataTrace.TraceVerbose)
				LogMessage(true, "Verbose", "tsDataTrace");
			else if (tsDataTrace.TraceInfo)
				LogMessage(true, "Info", "tsDataTrace");
			else if (tsDataTrace.TraceWarning)
				LogMessage(true, "Warning", "tsDataTrace");
			else if (tsDataTrace.TraceError)
				LogMessage(true, "Error", "tsDataTrace");

		}
		// Rev B Board Support ---------------------------------------------------
		public AL212() : this(0)
		{
		}
		/// <summary>
		/// The overloads chain down to the three-argument constructor, which defaults to board 0,
		/// LoadRBF true and eBaseRate_AL212.Default.
		/// </summary>
		public AL212(long BoardNumber) : this(BoardNumber, true)
		{
		}
		public AL212(long BoardNumber, bool LoadRBF) : this(BoardNumber, LoadRBF, eBaseRate_AL212.Default)
		{
		}
		public AL212(long BoardNumber, eBaseRate_AL212 rate) : this(BoardNumber,true,rate)
		{
		}
		/// <summary>
		/// Order matters: CreateConstants reads hardware.userEEPROM, so the hardware must exist
		/// first, and the Diagnostics property read for the log needs both. Reading it also sets
		/// DiagnosticsFlag at construction time.
		/// </summary>
		public AL212(long BoardNumber, bool LoadRBF, eBaseRate_AL212 rate)
		{
			// Creation flow:
			CreateHardware(BoardNumber, LoadRBF, rate);
			CreateConstants();
			LogMessage(tsMainTrace.TraceInfo, this.Diagnostics, "Diagnostics");
		}
		/// <summary>
		/// Virtual so a derived board can build a different hardware wrapper; anything created here
		/// must expose userEEPROM and FPGA for the rest of the class.
		/// </summary>
		protected virtual void CreateHardware(long BoardNumber, bool LoadRBF, eBaseRate_AL212 rate)
		{
			LogMessage(tsMainTrace.TraceInfo, 
				string.Format("Board {0}",BoardNumber), "Creating 12200");
			DisplayLogLevels();

			hardware=new HW_212(BoardNumber, LoadRBF, rate);
			
		}
		protected virtual void CreateConstants()
		{
			Constants=new Constants_AL212();
			
			// EEPROM byte 15 holds a power-of-two exponent for memory size in bytes.
			uint AmountOfMemory= (uint)Math.Pow(2, hardware.userEEPROM.Data[15]);  //calc to get the correct number of wf for the algo.
	        // Overrides the default only for a size above 2^27 bytes, so EEPROM byte 15 must be at
	        // least 28. Example: 28 gives 2^28 bytes, stored as 1048576 dwords.
	        if (AmountOfMemory > 134217728)  
			{
				Constants.SetAmountOfMemory(AmountOfMemory);
			}
		}

		/// <summary>
		/// The processing-capabilities view is the board object itself, so both interfaces share
		/// one instance and one hardware state.
		/// </summary>
		public IProcessingCaps PC
		{
			get
			{
				return this;
			}
		}

		// System Information -------------------------------------------------
		public int SerialNumber
		{
			get
			{
				int result;
				// Reads EEPROM bytes 5 to 8 little-endian: byte 8 is the most significant. A set
				// top bit in byte 8 gives a negative int.
				result=(
					hardware.userEEPROM.Data[8]<<24 |
					hardware.userEEPROM.Data[7]<<16 |
					hardware.userEEPROM.Data[6]<<8 |
					hardware.userEEPROM.Data[5] );
				return result;
			}
		}
		/// <summary>
		/// The returned string is chosen only by hardware.IsRevB_Board.
		/// </summary>
		public virtual string BoardType
		{
			get
			{
				if (hardware.IsRevB_Board)
					return "AL12250";
				else
					return "AL12200";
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
				hardware.FPGA.OEMNumber=value;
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
				// The value is truncated to ushort, so anything above 65535 loses its high bits.
				hardware.FPGA.subSystemID=(ushort)value;
			}

		}
		public int subVendorID
		{ 
			get
			{
				return (int)hardware.FPGA.subVendorID;
			}
			set
			{
				// Narrowed to short, so values from 32768 to 65535 read back negative through the
				// getter.
				hardware.FPGA.subVendorID=(short)value;
			}

		}
		/// <summary>
		/// Stored little-endian in EEPROM bytes 12 and 13. The getter adds the bytes, so it always
		/// returns 0 to 65535.
		/// </summary>
		public int CustomerNumber
		{ 
			get
			{
				return hardware.userEEPROM.Data[12] + (hardware.userEEPROM.Data[13] << 8);
			}
			set
			{
				// Example: 0x1234 writes 0x34 to byte 12 and 0x12 to byte 13, and mirrors the
				// value into the FPGA's oldCustomerNumber. Bits above 16 are dropped by the byte
				// and ushort casts.
				hardware.userEEPROM.Data[12] = (byte)(value & 0xFF);
				hardware.userEEPROM.Data[13] = (byte)(value >> 8);
				hardware.FPGA.oldCustomerNumber = (ushort)value;
			}

		}

		public string DumpFPGARegs()
		{
			return hardware.FPGA.DumpRegs(true);
		}

		public string DumpPLXRegs()
		{
			return hardware.FPGA.PLXDumpRegs();
		}

		
		/// <summary>
		/// Builds a text report (version, serial, customer number, FPGA version, PLL state, 15
		/// voltage readings, FPGA register dump) and sets DiagnosticsFlag as a side effect.
		/// </summary>
		public string Diagnostics
		{
			get
			{
				_diagnosticsFlag = true;  //passes until one fails.
				
				string Diag="";

				Diag += BoardType + " Hardware Diagnostics\n";
				Diag += "------------------\n"  ;
				nsNorriRix.nsHardware.Version Ver= new nsNorriRix.nsHardware.Version();
				string s= Ver.FullName();
				// Splits the full assembly name on commas into at most 4 parts; the second part is
				// printed, so the version text needs at least one comma.
				string [] st= s.Split(new Char[] {','},4);
				Diag += String.Format("LORBERIO_Hardware{0}\n\n",st[1] ) ;
				Diag += String.Format(" ALPLX Type:\n  {0}\n\n", hardware.FPGA.P.ToString());
				Diag += "Serial Number : " + this.SerialNumber.ToString() + "\n";
				Diag += "Customer #    : " + this.CustomerNumber.ToString() + "\n";
				Diag += "FPGA Version  : " + this.FPGAVersion.ToString("X6") + "\n";

				// Only PLLSTATUS equal to 1 counts as locked; any other value fails the
				// diagnostics.
				if(hardware.FPGA.PLLSTATUS != 1)
				{
					Diag += "PLL Status    : UNLOCKED\n";
					_diagnosticsFlag = false;
				}
				Diag += "\n        Voltages\n";
				Diag += "----------------------------\n"  ;
				// Each call reads one test A/D channel and can clear _diagnosticsFlag, so the
				// report text and the flag are produced together.
				Diag += getDiagString(0);
				Diag += getDiagString(1);
				Diag += getDiagString(2);
				Diag += getDiagString(3);
				Diag += getDiagString(4);
				Diag += getDiagString(5);
				Diag += getDiagString(6);
				Diag += getDiagString(7);
				Diag += getDiagString(8);
				Diag += getDiagString(9);
				Diag += getDiagString(10);
				Diag += getDiagString(11);
				Diag += getDiagString(12);
				Diag += getDiagString(13);
				Diag += getDiagString(14);
				// Channel 15 is read, but the reading is not added to the report.
				hardware.ReadTestAD(15); 

				Diag += "-----------------------------------------\n"   ;
				Diag += this.DumpFPGARegs();
				return Diag;
			}
		
		
		}


		/// <summary>
		/// Shorter report for burn-in: voltages for channels 0 to 13 only, with no version, PLL or
		/// register data. It resets and updates DiagnosticsFlag the same way as Diagnostics.
		/// </summary>
		public string DiagnosticsBurnIn
		{
			get
			{
				_diagnosticsFlag = true;  //passes until one fails.
				string Diag="";


                Diag += BoardType + " Burnin\n";
				Diag += "------------------\n";
				Diag += "\n        Voltages\n";
				Diag += "----------------------------\n"  ;

				Diag += getDiagString(0);
				Diag += getDiagString(1);
				Diag += getDiagString(2);
				Diag += getDiagString(3);
				Diag += getDiagString(4);
				Diag += getDiagString(5);
				Diag += getDiagString(6);
				Diag += getDiagString(7);
				Diag += getDiagString(8);
				Diag += getDiagString(9);
				Diag += getDiagString(10);
				Diag += getDiagString(11);
				Diag += getDiagString(12);
				Diag += getDiagString(13);
				hardware.ReadTestAD(15); 
				
				return Diag;
			}
		}

		/// <summary>
		/// Reads one test A/D channel and formats it as a fixed-width line with one decimal. On Rev
		/// B boards channels 0 to 10 are also checked against the limit arrays.
		/// </summary>
		private string getDiagString(int ad)
		{
			string Diag = "";
			string Flag = "";

			double val = hardware.ReadTestAD(ad);

			// Channels above 10 and all channels on other boards are reported without a range
			// check, so they never clear the flag. Example: a Rev B channel 0 reading of 13.0
			// exceeds 12.5 and gets "*".
			if(hardware.IsRevB_Board && (ad <= 10))
			{
				if (val < minRangeRevB[ad] || val > maxRangeRevB[ad])
				{
					_diagnosticsFlag = false;
					Flag = "*";
				}
			}

			// Channels 4 and 6 have different labels on Rev B boards. A channel outside 0 to 14
			// yields an empty string even though the A/D was still read.
			switch(ad)
			{
				case 0:
					Diag +=  string.Format("+12V Bus supply      {0, 5:F1}" + Flag + "\n",val);
					break;
				case 1:
					Diag +=  string.Format("-12V Bus supply      {0, 5:F1}" + Flag + "\n",val);
					break;
				case 2:
					Diag +=  string.Format("+5.0V Bus supply     {0, 5:F1}" + Flag + "\n",val);
					break;
				case 3:
					Diag +=  string.Format("+3.3V Bus supply     {0, 5:F1}" + Flag + "\n",val);
					break;
				case 4:
					if(hardware.IsRevB_Board)
						Diag +=  string.Format("+2.5V analog supply  {0, 5:F1}" + Flag + "\n",val);
					else
						Diag +=  string.Format("+3.3V analog supply  {0, 5:F1}" + Flag + "\n",val);
					break;
				case 5:
					Diag +=  string.Format("+1.8V FPGA supply    {0, 5:F1}" + Flag + "\n",val);
					break;
				case 6:
					if(hardware.IsRevB_Board)
						Diag += string.Format("+4.5V analog supply  {0, 5:F1}" + Flag + "\n",val);
					else
						Diag += string.Format("+5V analog supply    {0, 5:F1}" + Flag + "\n",val);
					break;
				case 7:
					Diag +=  string.Format("-5V analog supply    {0, 5:F1}" + Flag + "\n",val);
					break;
				case 8:
					Diag +=  string.Format("+2.5V DAC reference  {0, 5:F1}" + Flag + "\n",val);
					break;
				case 9:
					Diag +=  string.Format("+7.2V PLL supply     {0, 5:F1}" + Flag + "\n",val);
					break;
				case 10:
					Diag +=  string.Format("+3.3V PLL supply     {0, 5:F1}" + Flag + "\n",val);
					break;
				case 11:
					Diag += string.Format("PLL tune voltage     {0, 5:F1}" + Flag + "\n",val);
					break;
				case 12:
					Diag +=  string.Format("Trigger threshold    {0, 5:F1}" + Flag + "\n",val);
					break;
				case 13:
					Diag +=  string.Format("BNC trigger ref      {0, 5:F1}" + Flag + "\n",val);
					break;
				case 14:
					Diag +=  string.Format("Gain DAC output      {0, 5:F1}" + Flag + "\n",val);
					break;
			}
			return Diag;
		}


		/// <summary>
		/// Only meaningful after Diagnostics or DiagnosticsBurnIn has run; the constructor runs
		/// Diagnostics once.
		/// </summary>
		public bool DiagnosticsFlag
		{
			get
			{
				return _diagnosticsFlag;
			}
		
		}
		
		// Processing Capabilities --------------------------------------------
		/// <summary>
		/// IProcessingCaps interface member - see nsHardware.SupportHW.IProcessingCaps
		/// </summary>
		public int NumFollowers
		{
			// Four followers, matching the FOL1 to FOL4 register sets programmed in
			// ProgramProcessingSection and the four follower words parsed from each result.
			get { return 4; }
		}
		/// <summary>
		/// Reported by the FPGA; ProgramProcessingSection writes select registers for at most eight
		/// detectors.
		/// </summary>
		public int NumPeakDetectors
		{
			get { return this.hardware.FPGA.NGPR; }
		}
		public int NumSPPeakDetectors
		{
			get { return 0; } // AL212 has no sequential peak detectors
		}
		public int NumGatesPerPeakDetector
		{
			get { return this.hardware.FPGA.PDGATENUM; }
		}

		#region Local Functions
		/// <summary>
		/// Rounds Value up to the next multiple of Gran. Example: RoundInt(13, 2) = 14 and
		/// RoundInt(14, 2) = 14. A negative Value gives a remainder of 0 or less and is returned
		/// unchanged.
		/// </summary>
		private int RoundInt(int Value, int Gran)
		{
			int rmder;
			rmder = Value % Gran;
			if (rmder > 0)
				return Value + Gran - rmder;
			
			return Value;
		}
		/// <summary>
		/// Finds range value based upon the threshold in mV and the ADoffset and range in mV
		/// Converts mV to Offset.
		/// </summary>
		/// <param name="Thres_mV"></param>
		/// <param name="inOffset_cnt"></param>
		/// <param name="inRange_mV"></param>
		/// <returns></returns>
		public int CalcThresholdTriggerRange(int Thres_mV, int inOffset_cnt, double inRange_mV)
		{
            // new board version default offset is 0 (0 to 2 volts) works, range is about 2mV per bit.
			double adOffset_mV = inOffset_cnt * -0.43;

			// Converts the threshold to DAC counts: the offset count times -0.43 gives a mV shift,
			// and the corrected threshold scaled by the range is mapped about a board-specific
			// midpoint.
			if (this.hardware.IsRevB_Board)
			{		// regulators on board are 4.5V rather than 5V so need the offset - the value to subtract from the measured volts.
				// Example on Rev B: Thres_mV 100, offset 0, range 1000 gives (110/1000)*1925 +
				// 2048 = 2259.75, truncated to 2259.
				return ((int)((Thres_mV+10 - adOffset_mV) / inRange_mV * 1925 + 2048));
			}
			else
			{
				return ((int)((Thres_mV - adOffset_mV) / inRange_mV * 819 + 2408));
			}
		}

		/// <summary>
		/// Converts a mV voltage to DAC counts.
		/// </summary>
		/// <param name="mV"></param>
		/// <returns></returns>
		public int CalcBNCTriggerRange(int mV)
		{
            // new board version default trigger is 0 (0 to 2 volts) works, range is about 0.980mV per bit.
            return ((int)(mV / 0.980 + 2048));
		}
		/// <summary>
		/// Returns the gain DAC value for an input range in mV. It uses a 64-entry range table and
		/// a 64-entry gain table from the EEPROM, and interpolates linearly between neighbouring
		/// entries.
		/// </summary>
		public short CalcInputRange(bool chan, bool video, short mV)
		{
			// these values stolen from the 12100
			short[] InRangeVal = {50,54,58,62,67,72,78,83,
			90,97,104, 112,120,129,139,150,161,173,186,201,
			216,232,250, 269,289,311,334,360,387,416,448,482,
			519,558,600, 646,695,747,804,865,931,1000,
			1080,1160,1250, 1340,1440,1550,1670,1800,1930,2080,
			2240,2410,2590, 2790,3000,3220,3470,3730,4020,4320,4650,5000 };

			short[] VGR = new short[64];

			// EEPROM base for the gain table: 280 for RF on one channel, 408 for RF on the other,
			// and 576 or 1600 for video depending on the channel.
			int offset;
			offset = 280;
			if (video == false)
			{
				// R001.312 - Allow a bigger range for RF inputs
				offset = 280;
				if (!chan)
					offset += 128;
			}
			else
			{
				if (chan)
					offset = 576;
				else
					offset = 1600;
			}

			// Each table entry is two EEPROM bytes, low byte first. Example: bytes 0x10, 0x02 give
			// 0x0210 = 528.
			for (int i=0; i<64; i++)
				VGR[i]= (short)( (hardware.userEEPROM.Data[offset+i*2+1]<<8) + hardware.userEEPROM.Data[offset+i*2] );


			// Validate the request and set the index value into the InRange table
			if (mV < InRangeVal[0] || mV > InRangeVal[63])
				throw new exHardware("Invalid InputRange");

			// After the range check above, this loop stops at the first table entry not below mV,
			// so index ends between 0 and 63.
			int index=0;
			// Example: mV 100 passes 97 (index 9) and stops at 104 (index 10), so the result is
			// interpolated between entries 9 and 10. An exact match such as 104 returns VGR[10]
			// directly.
			while (mV > InRangeVal[index])
			{
				index++;
				if (index >= 64)
					throw new exHardware("index reduced to below zero in CalcInputRange");
			}

			// If its equal to one of the in range table values, then return its coresponding gain value
			if (mV == InRangeVal[index])
				return (short)(VGR[index]);


			// index is at least 1 here, because mV equal to the first entry (50) returns in the
			// exact-match branch and smaller values were rejected.
			double x1= InRangeVal[index-1];
			double x2= InRangeVal[index];
			double y1= VGR[index-1];
			double y2= VGR[index];

			// Use Y=mX+b and solve for m and b - plug in mV for X and solve for Y
			double m= (y2-y1) / (x2-x1);
			// The line through (x1, y1) and (x2, y2) evaluated at mV. Example: x1 97, x2 104, y1
			// 1000, y2 1070 gives m 10 and value 1030 at mV 100; the result is truncated to short.
			double b= y1 - x1*(y2-y1) /(x2-x1); 
			short shortValue= (short)(m*mV+b);

			return shortValue;
		}

		/// <summary>
		/// Maps a gain value to the fast-offset table, read from the EEPROM at 24 or 152 depending
		/// on the channel. The table is treated as 64 entries spaced 256 gain units apart, with
		/// linear blending in between.
		/// </summary>
		protected short CalcFastOffset(bool chan, int gain)
		{
			// from a normal gain value find the corresonding fastoffset value
			// from the fast gain walk table.
			short result=0;
			int offset;

			short[] tempVGR = new short[64];
			offset = 24;
			if (!chan)
				offset += 128;

			for (int i=0; i<64; i++)
				tempVGR[i]= (short)( (hardware.userEEPROM.Data[offset+i*2+1]<<8) + hardware.userEEPROM.Data[offset+i*2] );

			int diff=256;
			// Example: gain 600 gives index 2 and remainder 88, so the result blends entries 2 and
			// 3.
			int index=gain/diff;

			if (index*diff == gain)
				result=tempVGR[index];
			else
			{
				int x1, x2;
				x1=tempVGR[index];
				// For the last entry the blend partner wraps to entry 0.
				if (index+1 == 64)
					x2=tempVGR[0];
				else
					x2=tempVGR[index+1];

				// A weighted average with weights (256 - remainder) and remainder; the *64 and
				// /(64*256) together divide by 256. Example: x1 100, x2 200, gain 600 gives
				// (100*168 + 200*88)/256 = 134.
				result=(short)( (x1 * (diff-gain%diff) + x2 * (gain%diff)) * 64 / (64*256) ); 
			}
			return result;
		}


		#endregion


		// ============== AL212 Pulser/Receiver Card Functions ================
		#region AL212 Pulser/Receiver Card Stuff

		// Trigger Source -----------------------------------------------------
		private eTriggerMode TriggerSource
		{
			get
			{
				return eTriggerMode.Undefined;
			}
			// Each mode sets the trigger source register and routes the BNC and SMC connectors as
			// inputs or outputs with their polarity. A mode without a case (for example Advanced)
			// leaves every register unchanged, and ProgramAcqParams handles Advanced separately.
			set
			{
				switch (value)
				{
					case eTriggerMode.Software:
						hardware.FPGA.TRIGSRC=0;
						
						//BNC (out)
						hardware.FPGA.BNCSRC=7;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=3;
						hardware.FPGA.BNCPOL=1;

						//SMC (out)
						hardware.FPGA.SMCSRC=7;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.ManualSoftware:
						hardware.FPGA.TRIGSRC=0;
						
						//BNC (out)
						hardware.FPGA.BNCSRC=7;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=3;
						hardware.FPGA.BNCPOL=1;

						//SMC (out)
						hardware.FPGA.SMCSRC=7;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.SoftwareSMCOutDisable:
						hardware.FPGA.TRIGSRC=0x00;
						
						//BNC (out)
						hardware.FPGA.BNCSRC=7;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=3;
						hardware.FPGA.BNCPOL=1;

						//SMC (out)
						hardware.FPGA.SMCSRC=7;
						hardware.FPGA.SMCOUT=0;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.SMC:
						hardware.FPGA.TRIGSRC=0x01;
						
						//BNC (in)
						hardware.FPGA.BNCSRC=1;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=3;
						hardware.FPGA.BNCPOL=1;

						//SMC
						hardware.FPGA.SMCSRC=0;
						hardware.FPGA.SMCOUT=0;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.SMC_Sync:
						hardware.FPGA.TRIGSRC=0x01;
						
						//BNC (out)
						hardware.FPGA.BNCSRC=7;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=3;
						hardware.FPGA.BNCPOL=1;

						//SMC
						hardware.FPGA.SMCSRC=7;
						hardware.FPGA.SMCOUT=0;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.BNC:
						hardware.FPGA.TRIGSRC=0x02;
						
						//BNC (in)
						hardware.FPGA.BNCSRC=0;
						hardware.FPGA.BNCOUTEN=0;
						hardware.FPGA.BNCOUT=0;
						hardware.FPGA.BNCPOL=1;

						//SMC (out)
						hardware.FPGA.SMCSRC=2;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.BNC_Sync:
						hardware.FPGA.TRIGSRC=0x02;
						
						//BNC (in)
						hardware.FPGA.BNCSRC=0;
						hardware.FPGA.BNCOUTEN=0;
						hardware.FPGA.BNCOUT=0;
						hardware.FPGA.BNCPOL=1;

						//SMC (out)
                        hardware.FPGA.SMCSRC=7;
                        hardware.FPGA.SMCOUT=3;
                        hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.Encoder:
						hardware.FPGA.TRIGSRC=0x03;
						
						//BNC
						hardware.FPGA.BNCSRC=7;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=3;
						hardware.FPGA.BNCPOL=1;

						//SMC
						hardware.FPGA.SMCSRC=7;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.Threshold:
						hardware.FPGA.TRIGSRC=0x04;
						
						//BNC (in/out)
						hardware.FPGA.BNCSRC=4;
						hardware.FPGA.BNCOUTEN=1;
						hardware.FPGA.BNCOUT=1;
						hardware.FPGA.BNCPOL=1;

						//SMC
						hardware.FPGA.SMCSRC=4;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					case eTriggerMode.BNC_QTRIGtoSMC:
						hardware.FPGA.TRIGSRC=0x02;
						
						//BNC (in)
						hardware.FPGA.BNCSRC=0;
						hardware.FPGA.BNCOUTEN=0;
						hardware.FPGA.BNCOUT=0;
						hardware.FPGA.BNCPOL=1;

						//SMC
						hardware.FPGA.SMCSRC=3;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					// Unlike the other modes, this one writes BNCTERM instead of BNCPOL.
					case eTriggerMode.BNC_wSMC_Enable:
						hardware.FPGA.TRIGSRC=0x02;

						//BNC (in)
						hardware.FPGA.BNCSRC=0;
						hardware.FPGA.BNCOUTEN=0;
						hardware.FPGA.BNCOUT=0;
						hardware.FPGA.BNCTERM=0;

						//SMC
						hardware.FPGA.SMCSRC=5;
						hardware.FPGA.SMCOUT=3;
						hardware.FPGA.SMCPOL=1;
						break;

					default:
						break;
				}  //end switch
			} //end property
		}
		#endregion

		// REG(uses reg addr)  Enable (MFPGA0) -------------------------------------------
		#region Acquisition

		// Acquisition Preprocessing ==========================================
    
		// Private acquisition preprocessing support --------------------------
		protected virtual void CalculateISvars(AcqParams_AL212 ap)
		{
			// Turns the user's start, length and trigger mode into derived start and length
			// values, and stores them on ap in the is* fields. ProgramAcqSection,
			// ProgramProcessingSection, CalcDMASize and ParseReturnData all read those fields.
			int AcqStart = ap.AcqStart;
			int AcqLength = ap.AcqLength;
			int WaveformStart = ap.WaveformStart;
			int WaveformLength = ap.WaveformLength;
			eTriggerMode triggerMode = ap.TriggerMode;

			// The register holds the divisor minus one, so divisor 0 means every sample.
			int sampleRate = ap.SampleRateDivisor+1;
			int interp = ap.InterpolationFactor;
			// Throws exHardware for any mode without a correction entry, which stops programming
			// before any register is written.
			int acqOffsetCorrection = Constants.AcqOffsetCorrection_AR(triggerMode);

			// Eight extra samples are added to the length used for all derived sizes; ap.AcqLength
			// itself is not changed.
			AcqLength+=8; /* 4Q for fifo down times */

			// Example with AcqStart 0, divisor 0, interp 1 and Software mode (-3): AStart = -3.
			int AStart = AcqStart + acqOffsetCorrection*interp/sampleRate;
			// C# integer division truncates toward zero, so the negative branch first subtracts
			// interp-1 to round toward minus infinity; with interp 1 both branches give
			// AStart*sampleRate. Example: -3 stays -3.
			int DStart = ((AStart>=0) ? AStart/interp*sampleRate : (AStart-interp+1)/interp*sampleRate);

			DStart-=Constants.IntOffset_AR(interp);
			int IStart = DStart;

			// Maps the aligned start back to samples; the difference from AStart is the number of
			// extra leading samples the hardware will capture.
			int AStart2= ((IStart+Constants.IntOffset_AR(interp))*interp)/sampleRate;
			int ExtraStartSamples = AStart-AStart2;
			// Length is rounded up to a whole number of interpolation steps. Example: AcqLength
			// 100 becomes 108, and with no extra samples ALength = 108.
			int ALength = (AcqLength + ExtraStartSamples+Constants.ILengthCorrection_SR(interp)+(interp-1))/interp*sampleRate;

			// This is a ceiling division by sampleRate: 108 samples at divisor 0 give DLength 108,
			// and at divisor 1 give 54.
			int DLength = (ALength-1)/sampleRate+1;
			int ILength = DLength*interp+Constants.ILengthCorrection2_SR(interp);

			// The stored names do not match the local names: isAStart_AR gets DStart, isDStart_DR
			// gets IStart and isIStart_SR gets AStart2. Readers of these fields rely on this
			// mapping.
			ap.isExtraStartSamples_SR= ExtraStartSamples;
			ap.isAStart_AR=DStart;
			ap.isDStart_DR=IStart;
			ap.isIStart_SR=AStart2;
			ap.isALength=ALength;
			ap.isDLength=DLength;
			ap.isILength=ILength;
		}

		// Acquisition Programming ============================================

		// Private support functions ------------------------------------------
		protected virtual void ProgramAcqSection(AcqParams_AL212 ap)
		{
			// Writes the acquisition registers from ap and the is* fields, and stores the DMA byte
			// sizes of partial and full waveforms back on ap.
			int AcqStart = ap.AcqStart;
			int AcqLength = ap.AcqLength;
			int WaveformStart = ap.WaveformStart;
			int WaveformLength = ap.WaveformLength;

			// The programmed waveform length is at least 8 samples, and the DMA size below uses
			// the same clamped value.
			if (WaveformLength<8) WaveformLength=8;

			int FullWaveFormDownloads = ap.FullWaveFormDownloads;
			eTriggerMode triggerMode = ap.TriggerMode;
			int sampleRate = ap.SampleRateDivisor+1;
			int interp = ap.InterpolationFactor;
			int multiTrigCount = ap.MultiTriggerCount;
			int multiTrigHoldoff = ap.MultiTriggerHoldoff;

			// This start value is the DStart stored by CalculateISvars.
			int AStart = ap.isAStart_AR;
                      int IStart = ap.isIStart_SR;
                      int WDGStart = ap.isIStart_SR;
			int ALength = ap.isALength;
			int ILength = ap.isILength;
			int ExtraStartSamples=ap.isExtraStartSamples_SR; 
                       
			int Pretrigger;
			int AStart_R; 
			byte AStart_F;
                   
			// A start at or after the boundary counts blocks forward from it. A start before it
			// counts backward and sets pre-trigger mode, and the fine offset is then measured from
			// the end of a block.
			if (AStart>=Constants.PrePostBoundary_AR) 
			{
				Pretrigger=0;
				AStart_R=AStart-Constants.PrePostBoundary_AR;
				AStart_F=(byte)(AStart_R%Constants.BlockSize);
			} 
			else 
			{
				// Example: AStart -3 with boundary 130 gives AStart_R = 130-1+3 = 132 and AStart_F
				// = 128-1-(132%128) = 123.
				Pretrigger=1;
				AStart_R=Constants.PrePostBoundary_AR-1-AStart;
				AStart_F=(byte)(Constants.BlockSize-1-(AStart_R%Constants.BlockSize));
			}
 
              // Coarse start in whole blocks: 132/128 = 1.
              uint AStart_C = (uint)(AStart_R/Constants.BlockSize);
			// Coarse length in blocks, padded by one block plus rounding plus 16 samples per
			// sample-rate step. Example: (108+123+255+16)/128 = 3.
			uint ALength_C=(uint)(((ALength+AStart_F)+2*Constants.BlockSize-1+16*sampleRate)/Constants.BlockSize);
                       
			// programming for strip chart
			if (Pretrigger==1 && ALength_C <= AStart_C+1) 
			{
				// In pre-trigger mode the coarse length is raised to at least two blocks more than
				// the coarse start.
				ALength_C = AStart_C+2;
			}
                         
			// The register takes the divisor, so the +1 taken earlier is undone here.
			hardware.FPGA.SAMPLERATE=(byte)(sampleRate-1);
			if (Pretrigger==1)
			{
				hardware.FPGA.PRETRIGGER=1;
			}
			else
			{
				hardware.FPGA.PRETRIGGER=0;
			}
                  
               // Example: ALength 108 with correction -2 programs 106.
               hardware.FPGA.ACQLEN=(uint)(ALength+Constants.ALengthCorrection_AR);
                  hardware.FPGA.CACQLEN=ALength_C;
			hardware.FPGA.FPOSTDELAY=AStart_F;
			hardware.FPGA.CPOSTDELAY=AStart_C;
			// Number of waveforms the memory holds, one per (coarse length + 1) blocks. Example:
			// 524288/(3+1) = 131072.
			hardware.FPGA.NUMWF= (uint)((Constants.AmountOfMemory)/((long)(ALength_C+1)));
                  
                  // The waveform download window is shifted by the extra leading samples, so the
                  // window still starts where the user asked.
                  hardware.FPGA.WDGOFF=((uint)(WaveformStart+ExtraStartSamples));
                  hardware.FPGA.WDGLEN=((uint)(WaveformLength+Constants.WFLengthCorrection_SR));
			hardware.FPGA.WDGNA=(uint)FullWaveFormDownloads;

			/* program multitrigger hw */
			/* defaults if multi trigger not used */
			if (multiTrigHoldoff > 0)
			{
				// With a holdoff, a count of 0 is treated as 1, and the holdoff is raised to a
				// minimum derived from the block counts. Example: AStart_C 1 and ALength_C 3 give
				// 32*(1+3+3)+10 = 234.
				if (multiTrigCount==0) multiTrigCount=1;
				if ( multiTrigHoldoff < ( 32*( AStart_C+ALength_C+3 )+10 ) )
					multiTrigHoldoff=32*((int)(AStart_C+ALength_C)+3)+10;
			}
			else
			{
				multiTrigCount=1;
			}
                  
			// Count and holdoff registers are offset by one and two. These adjustments change only
			// local copies, so ap.MultiTriggerCount keeps the caller's value.
			hardware.FPGA.MTCNT=(byte)(multiTrigCount-1);
			hardware.FPGA.MTHOLDOFF=(uint)(multiTrigHoldoff-2);

				
			// Factors 1, 2, 4 and 8 map to mode codes 0 to 3, and any other factor throws.
			// CalculateISvars has already accepted only factor 1 on this board's constants.
			switch (ap.InterpolationFactor)
			{
				case 1:
					hardware.FPGA.INTPMODE=0;
					break;
				case 2:
					hardware.FPGA.INTPMODE=1;
					break;
				case 4:
					hardware.FPGA.INTPMODE=2;
					break;
				case 8:
					hardware.FPGA.INTPMODE=3;
					break;
				default:
					throw new exInvalidAcqParam("Interpolation Factor Invalid");
			}

			// The clock source enum value is written directly as the register byte.
			hardware.FPGA.CMS=(byte) ap.ClockSource;

			// Bytes per partial waveform: the clamped length rounded up to whole dwords, times 2
			// bytes. Example: 101 samples give 102*2 = 204. The full-waveform size uses ILength
			// the same way.
			ap.isDMAWaveformLength=
				RoundInt(WaveformLength, Constants.SamplesPerDWord) *
				Constants.NumBytesPerSample;
			ap.isDMAFullWaveformLength=
				RoundInt(ILength, Constants.SamplesPerDWord) *
				Constants.NumBytesPerSample;
		}
		/// <summary>
		/// Programs followers and peak-detector gates. It saves the watchdog offset, length and
		/// count written by ProgramAcqSection and writes them back at the end. It also sets the
		/// per-trigger result size on ap for CalcDMASize and ParseReturnData.
		/// </summary>
		protected virtual void ProgramProcessingSection(AcqParams_AL212 ap)
		{
			// Must run after ProgramAcqSection, because the values restored at the end are read
			// from the FPGA here.
			uint WDGOFF= hardware.FPGA.WDGOFF;
			uint WDGLEN = hardware.FPGA.WDGLEN;
			uint WDGNA = hardware.FPGA.WDGNA;

			ProcessingSetup ps=ap.Processing;
			int ExtraStartSamples=ap.isExtraStartSamples_SR;

			/* Clear Processing results */
			hardware.FPGA.PDENABLE=0;
			// Processing is disabled and its results cleared before any follower or gate register
			// is touched.
			hardware.FPGA.PDADDCLR=1; /* Per Al Manual Page 48 */

			/* load PD offset */
			hardware.FPGA.FOLNEGOFF=(ushort) ap.Processing.NegativeOffsetDelay;

			/* Program Followers */
			hardware.FPGA.FOL1OFF=(uint)(ps.Followers[0].Offset+ExtraStartSamples);
			hardware.FPGA.FOL1LEN=(uint)ps.Followers[0].Length;
			hardware.FPGA.FOL1THRES=(ushort)ps.Followers[0].Threshold;
			hardware.FPGA.FOL1MODEA=(byte)( (ps.Followers[0].AbsValue==true) ? 1: 0 );
			hardware.FPGA.FOL1MODEPT=(byte)( (ps.Followers[0].PosThresCross==true) ? 1: 0 );

			// Followers 2 and 4 get the extra-sample shift only when their reference is 1.
			// Followers 1 and 3 always get it.
			hardware.FPGA.FOL2OFF=(uint)(ps.Followers[1].Offset + ((ps.Followers[1].Reference==1) ? ExtraStartSamples : 0));
			hardware.FPGA.FOL2LEN=(uint)ps.Followers[1].Length;
			hardware.FPGA.FOL2THRES=(ushort )ps.Followers[1].Threshold;
			hardware.FPGA.FOL2MODEA=(byte)( (ps.Followers[1].AbsValue==true) ? 1: 0 );
			hardware.FPGA.FOL2MODEPT =(byte)( (ps.Followers[1].PosThresCross==true) ? 1: 0 );
			hardware.FPGA.FOL2REF=(byte)ps.Followers[1].Reference;

			hardware.FPGA.FOL3OFF= (uint)(ps.Followers[2].Offset+ExtraStartSamples);
			hardware.FPGA.FOL3LEN=(uint)ps.Followers[2].Length;
			hardware.FPGA.FOL3THRES=(ushort)ps.Followers[2].Threshold;
			hardware.FPGA.FOL3MODEA=(byte)( (ps.Followers[2].AbsValue==true) ? 1: 0 );
			hardware.FPGA.FOL3MODEPT =(byte)( (ps.Followers[2].PosThresCross==true) ? 1: 0 );

			hardware.FPGA.FOL4OFF=(uint)(ps.Followers[3].Offset + ((ps.Followers[3].Reference==1) ? ExtraStartSamples : 0));
			hardware.FPGA.FOL4LEN=(uint)ps.Followers[3].Length;
			hardware.FPGA.FOL4THRES=(ushort)ps.Followers[3].Threshold;
			hardware.FPGA.FOL4MODEA=(byte)( (ps.Followers[3].AbsValue==true) ? 1: 0 );
			hardware.FPGA.FOL4MODEPT=(byte)( (ps.Followers[3].PosThresCross==true) ? 1: 0 );
			hardware.FPGA.FOL4REF=(byte) ps.Followers[3].Reference;

			/* Program Peak detector Select Registers */
			int i;
			// Only the first eight detectors have select registers; later indices fall through the
			// switch and are skipped.
			for (i=0; i<ps.PeakDetectors.Length; i++)
			{
				switch (i)
				{
					case 0: hardware.FPGA.GPRS0=(byte) ps.PeakDetectors[i].Reference; break;
					case 1: hardware.FPGA.GPRS1=(byte) ps.PeakDetectors[i].Reference; break;
					case 2: hardware.FPGA.GPRS2=(byte) ps.PeakDetectors[i].Reference; break;
					case 3: hardware.FPGA.GPRS3=(byte) ps.PeakDetectors[i].Reference; break;
					case 4: hardware.FPGA.GPRS4=(byte) ps.PeakDetectors[i].Reference; break;
					case 5: hardware.FPGA.GPRS5=(byte) ps.PeakDetectors[i].Reference; break;
					case 6: hardware.FPGA.GPRS6=(byte) ps.PeakDetectors[i].Reference; break;
					case 7: hardware.FPGA.GPRS7=(byte) ps.PeakDetectors[i].Reference; break;
				}
			}

			int iChan;
			int iGate;

			// Gates are loaded one at a time: the offset, length, threshold and mode registers are
			// written, then the channel number is written to PDTRANS to latch the entry. The first
			// null gate ends that channel's list.
			for(iChan=0; iChan<(int)ps.PeakDetectors.Length; iChan++)
			{
				for(iGate=0; iGate<ps.PeakDetectors[iChan].Gates.Length; iGate++)
				{
					// Everything after the first null gate in the array is ignored.
					if(ps.PeakDetectors[iChan].Gates[iGate] == null)
						break;

					// Only the first gate of an Absolute-reference detector is shifted by the extra
					// start samples. The offset has 1 subtracted because the FPGA adds 1 to it.
					if (iGate==0 && ps.PeakDetectors[iChan].Reference == eReference.Absolute)
						hardware.FPGA.PDOFF=(uint)(ps.PeakDetectors[iChan].Gates[iGate].Offset-1+ExtraStartSamples);
					else
						hardware.FPGA.PDOFF=(uint)(ps.PeakDetectors[iChan].Gates[iGate].Offset-1); // rx to fpga adds 1 already, this backs it off

					hardware.FPGA.PDGLEN=(uint)ps.PeakDetectors[iChan].Gates[iGate].Length;
					hardware.FPGA.PDTHRES=(ushort)(ps.PeakDetectors[iChan].Gates[iGate].Threshold);
					hardware.FPGA.PDMODEABS=(byte)( (ps.PeakDetectors[iChan].Gates[iGate].Absmode==true) ? 1:0 );
					hardware.FPGA.PDMODEEN=(byte)( (ps.PeakDetectors[iChan].Gates[iGate].Enable==true) ? 1:0 );
					hardware.FPGA.PDTRANS=(byte) iChan;
				}
				// After each channel's gates, a disabled entry with offset 0 is latched, so the
				// channel's gate list is terminated.
				hardware.FPGA.PDOFF=0;
				hardware.FPGA.PDMODEEN=0;
				hardware.FPGA.PDTRANS=(byte) iChan;			// Loading of nonexisting channels must be done
			}

			/* One Last ReLoad of Watchdog registers that got screwed up along the way */
			hardware.FPGA.PDENABLE=1;
			hardware.FPGA.WDGOFF=WDGOFF;
			hardware.FPGA.WDGLEN=WDGLEN;
			hardware.FPGA.WDGNA=WDGNA;

			// Per-trigger result bytes after the waveform: 20 (4-byte marker plus four 4-byte
			// followers) and 20 per gate. Example: 3 gates give 80 bytes.
			ap.isDMAResultSize= 20 + ap.Processing.NumberOfTotalGates*20;

			// The extended format is requested, then read back; 12 more bytes are expected only if
			// the FPGA reports it enabled, matching the three extra words parsed in
			// ParseReturnData.
			hardware.FPGA.EXTFORMAT=1;
			if (hardware.FPGA.EXTFORMAT == 1)
			{
				ap.isExtendedFormat = true;
				ap.isDMAResultSize += 12;		// 3 additional dwords
			}
			else
				ap.isExtendedFormat = false;
		}
		/// <summary>
		/// Programs only ap.ChanParams[0]: channel select, termination, coupling and video enable,
		/// then the offset, trigger and video DACs. Each offset adds a calibration value read as a
		/// little-endian pair from the EEPROM.
		/// </summary>
		protected virtual void ProgramChannelParams(AcqParams_AL212 ap)
		{
			// Note: Where the signal path is known to be the same for both boards,
			// there is no need for the board type specific code.

			ChanParams_AL212 cp = ap.ChanParams[0];

			// Input coupling controls for the selected channel
			if (cp.InputChannel == eInputChannel.A)
			{
				// Register value 1 selects DC coupling; AC coupling writes 0.
				hardware.FPGA.CHANNELSEL= 0 ;

				if (cp.Term50Ohm)
					hardware.FPGA.A50TERM=1 ;
				else
					hardware.FPGA.A50TERM=0;

				if (cp.ACCoupled)
					hardware.FPGA.ADCCOUPLE=0 ;
				else
					hardware.FPGA.ADCCOUPLE=1 ;
			}
			else
			{
				hardware.FPGA.CHANNELSEL= 1;

				if (cp.Term50Ohm)
					hardware.FPGA.B50TERM=1 ;
				else
					hardware.FPGA.B50TERM=0;

				if (cp.ACCoupled)
					hardware.FPGA.BDCCOUPLE=0 ;
				else
					hardware.FPGA.BDCCOUPLE=1 ;
			}
			
			if (cp.VideoENA)
			{
				hardware.FPGA.VIDEOENA=1 ;
				// DCoupled should be set to true by the user to ensure this looks right!
			}
			else
				hardware.FPGA.VIDEOENA=0;


			// Board specific functions
			if (!hardware.IsRevB_Board)
			{
				// The user offset is added to the EEPROM calibration for each input, and the sum
				// is truncated to ushort.
				hardware.dacs["A_InputOffset"] = (ushort) (ap.ChanParams[0].InputOffset + 
					(ushort)((hardware.userEEPROM.Data[21]<<8) + hardware.userEEPROM.Data[20]));

				hardware.dacs["B_InputOffset"] = (ushort) (ap.ChanParams[0].InputOffset +
					(ushort)((hardware.userEEPROM.Data[23]<<8) + hardware.userEEPROM.Data[22]));

				if (cp.InputChannel == eInputChannel.A)
					hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
						(ushort)((hardware.userEEPROM.Data[17]<<8) + hardware.userEEPROM.Data[16]));
				else
					hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
						(ushort)((hardware.userEEPROM.Data[19]<<8) + hardware.userEEPROM.Data[18]));

				// Common TriggerThreshold and BNCTrigger controls
				hardware.dacs["ThresholdTrigRef"] = (ushort)ap.ChanParams[0].SignalThreshold;
				// SignalThreshold and BNCThreshold are written as raw DAC counts, for example from
				// CalcThresholdTriggerRange and CalcBNCTriggerRange.
				hardware.dacs["BNCTriggerRef"] = (ushort)ap.BNCThreshold;

				// Video reset -- in case evaluation of RF leaves it in a fucked up state
				hardware.dacs["ADVernierGain"]=2048;
				if (!ap.ChanParams[0].VideoENA)
				{
					hardware.dacs["VideoBalance"]=2048;
					hardware.dacs["VideoBias"]=2048;
				}
				else
				{
					if (cp.InputChannel == eInputChannel.A)
					{
						// Video balance and bias come from the EEPROM pairs at 536/568 for channel
						// A and 552/570 for B.
						ushort videoBalance= (ushort)((hardware.userEEPROM.Data[537]<<8) + hardware.userEEPROM.Data[536]);
						ushort videoBias= (ushort)((hardware.userEEPROM.Data[569]<<8) + hardware.userEEPROM.Data[568]);
						hardware.dacs["VideoBalance"]=videoBalance;
						hardware.dacs["VideoBias"]=videoBias;
					}
					else
					{
						ushort videoBalance= (ushort)((hardware.userEEPROM.Data[553]<<8) + hardware.userEEPROM.Data[552]);
						ushort videoBias= (ushort)((hardware.userEEPROM.Data[571]<<8) + hardware.userEEPROM.Data[570]);
						hardware.dacs["VideoBalance"]=videoBalance;
						hardware.dacs["VideoBias"]=videoBias;
					}
					// ADOffset - this can be changed based on video mode
						if (cp.InputChannel == eInputChannel.A)
						{
							// In video mode the A/D offset is written again with video
							// calibration, replacing the RF value set above.
							hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
								(ushort)((hardware.userEEPROM.Data[573]<<8) + hardware.userEEPROM.Data[572]));
						}
						else
						{
							hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
								(ushort)((hardware.userEEPROM.Data[575]<<8) + hardware.userEEPROM.Data[574]));
						}
				}
			}
			else // Handle the Rev.B specific DAC programming
			{
				// Rev B path: the trigger DACs are programmed first, then either the normal or the
				// direct signal path.
				hardware.dacs["ThresholdTrigRef"] = (ushort)ap.ChanParams[0].SignalThreshold;
				hardware.dacs["BNCTriggerRef"] = (ushort)ap.BNCThreshold;

				// The normal path sets the vernier gain to 4095 for RF only. The A/D offset here
				// is written only for RF, because the video branch further down writes it.
				if(cp.RevB_DirectMode == false)
				{
					hardware.FPGA.MAXDirect = 0;
					// Video reset -- in case evaluation of RF leaves it in a fucked up state
					if (!ap.ChanParams[0].VideoENA)
					{
						hardware.dacs["ADVernierGain"]=4095;
					}
					hardware.dacs["A_InputOffset"] = (ushort) (ap.ChanParams[0].InputOffset + 
						(ushort)((hardware.userEEPROM.Data[21]<<8) + hardware.userEEPROM.Data[20]));

					hardware.dacs["B_InputOffset"] = (ushort) (ap.ChanParams[0].InputOffset + 
						(ushort)((hardware.userEEPROM.Data[23]<<8) + hardware.userEEPROM.Data[22]));

					if (!ap.ChanParams[0].VideoENA)
					{
						if (cp.InputChannel == eInputChannel.A)
							hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
								(ushort)((hardware.userEEPROM.Data[17]<<8) + hardware.userEEPROM.Data[16]));
						else
							hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
								(ushort)((hardware.userEEPROM.Data[19]<<8) + hardware.userEEPROM.Data[18]));
					}
				}
				else // Direct Mode
				{
					hardware.FPGA.MAXDirect = 1;
					// Direct-mode calibration is stored as three consecutive shorts (input offset,
					// A/D offset, vernier gain) at 0xA40, or 6 bytes later when attenuation is
					// off.
					int indx = 0xA40;  // 2624	x10MHzOffset
					if (cp.RevB_Attenuate == false) 
						indx += 6;//2630	+0xDOffset
		    
					// Only the A input offset is programmed in direct mode.
					hardware.dacs["A_InputOffset"] = (ushort) (ap.ChanParams[0].InputOffset + hardware.userEEPROM.GetShort(indx));
					if (!ap.ChanParams[0].VideoENA)
					{
						hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + hardware.userEEPROM.GetShort(indx+2));
						
						hardware.dacs["ADVernierGain"] = hardware.userEEPROM.GetShort(indx+4);
					}
					if (cp.RevB_Attenuate == false)
					{
						hardware.FPGA.MAXDirectAtt = 0;
					}
					else
					{
						hardware.FPGA.MAXDirectAtt = 1;
					}
				}

				// Shared by both Rev B paths: video mode replaces balance, bias and A/D offset
				// with video calibration and resets the vernier gain to 2048.
				if (!ap.ChanParams[0].VideoENA)
				{
					hardware.dacs["VideoBalance"]=2048;
					hardware.dacs["VideoBias"]=2048;
				}
				else
				{
					if (cp.InputChannel == eInputChannel.A)
					{
						ushort videoBalance= (ushort)((hardware.userEEPROM.Data[537]<<8) + hardware.userEEPROM.Data[536]);
						ushort videoBias= (ushort)((hardware.userEEPROM.Data[569]<<8) + hardware.userEEPROM.Data[568]);
						hardware.dacs["VideoBalance"]=videoBalance;
						hardware.dacs["VideoBias"]=videoBias;
					}
					else
					{
						ushort videoBalance= (ushort)((hardware.userEEPROM.Data[553]<<8) + hardware.userEEPROM.Data[552]);
						ushort videoBias= (ushort)((hardware.userEEPROM.Data[571]<<8) + hardware.userEEPROM.Data[570]);
						hardware.dacs["VideoBalance"]=videoBalance;
						hardware.dacs["VideoBias"]=videoBias;
					}


					// ADOffset - this can be changed based on video mode
					if (cp.InputChannel == eInputChannel.A)
					{
						hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
							(ushort)((hardware.userEEPROM.Data[573]<<8) + hardware.userEEPROM.Data[572]));
					}
					else
					{
						hardware.dacs["ADOffset"] = (ushort) (ap.ChanParams[0].ADOffset + 
							(ushort)((hardware.userEEPROM.Data[575]<<8) + hardware.userEEPROM.Data[574]));
					}
					hardware.dacs["ADVernierGain"]=2048;
				}

				// Cleared first so that a previous run's alternate-channel setting does not
				// persist.
				hardware.FPGA.AUTOCHANGEINPUT = 0;
				if (cp.RevB_AlternateChannels)
				{
					hardware.FPGA.AUTOCHANGEINPUT = 1;
				}

			}	// End of Rev.B DAC specific programming

		}
		/// <summary>
		/// Called for the Threshold trigger mode; it has no registers to set on this board, and a
		/// derived class can override it.
		/// </summary>
		protected virtual void ProgramThresholdParams(AcqParams_AL212 ap)
		{
			// no params to program
		}
		/// <summary>
		/// Loads the time-varying gain profile or profiles for channel 0. Each gain point is paired
		/// with the fast-offset value that CalcFastOffset derives from the EEPROM.
		/// </summary>
		protected virtual void ProgramTGC(AcqParams_AL212 ap)
		{

			// true selects the channel-A tables in CalcFastOffset.
			bool chan = (ap.ChanParams[0].InputChannel == eInputChannel.A);

			// The hardware correction filter is applied only when ApplyFilter is set and the
			// profile has at least one point; otherwise the profile is used as given.
			bool applyFilter = ap.ChanParams[0].TGC.GainProfile.Length > 0? true: false;
			short[] gainProfile= ap.ChanParams[0].TGC.ApplyFilter && applyFilter? 
				hardware.CorrectedGains((short)ap.ChanParams[0].InputRange, ap.ChanParams[0].TGC.GainProfile):
				ap.ChanParams[0].TGC.GainProfile;

			short[] fastGain= new short[gainProfile.Length];
			for (int i=0; i<fastGain.Length; i++)
				fastGain[i]= CalcFastOffset(chan, gainProfile[i]);

			// The base gain is the channel's InputRange value, with its own fast offset. The last
			// argument false loads the primary profile.
			hardware.FPGA.SetTGC((short)ap.ChanParams[0].InputRange, gainProfile,
				CalcFastOffset(chan, (short)ap.ChanParams[0].InputRange), fastGain,
				ap.ChanParams[0].TGC.Mode, (ushort)ap.ChanParams[0].TGC.GateStart, (ushort)ap.ChanParams[0].TGC.Holdoff,
				false);

			// For a dual profile, dual mode is cleared and profile 0 selected while the secondary
			// is loaded (last argument true). Dual mode is enabled only after both are in place.
			if (ap.ChanParams[0].RevB_DualProfile == true)
			{
				hardware.FPGA.TGCDUALPROFILE = 0; // Needed to load the profile into the buffer
				hardware.FPGA.TGCPROFILESELECT = 0;

				applyFilter = ap.ChanParams[0].RevB_SecondaryTGCProfile.GainProfile.Length > 0? true: false;
				gainProfile= ap.ChanParams[0].RevB_SecondaryTGCProfile.ApplyFilter && applyFilter? 
					hardware.CorrectedGains((short)ap.ChanParams[0].InputRange, ap.ChanParams[0].RevB_SecondaryTGCProfile.GainProfile):
					ap.ChanParams[0].RevB_SecondaryTGCProfile.GainProfile;

				fastGain= new short[gainProfile.Length];
				for (int i=0; i<fastGain.Length; i++)
					fastGain[i]= CalcFastOffset(chan, gainProfile[i]);

				// The secondary profile always uses Absolute mode with zero gate start and
				// holdoff.
				hardware.FPGA.SetTGC((short)ap.ChanParams[0].InputRange, gainProfile,
					CalcFastOffset(chan, (short)ap.ChanParams[0].InputRange), fastGain,
					eTGCMode.Absolute, 0, 0,
					true);

				hardware.FPGA.TGCDUALPROFILE = 1;
			}
			else
			{
				hardware.FPGA.TGCDUALPROFILE = 0;	// Just programmed the single profile
				hardware.FPGA.TGCPROFILESELECT = 0;
			}
		}
		/// <summary>
		/// Configures encoder triggering, which stays disabled while the increment, limits,
		/// counting mode, selection and digital I/O are written.
		/// </summary>
		protected virtual void ProgramEncoderParams(AcqParams_AL212 ap)
		{
			hardware.FPGA.ENCTRIGEN=0;  /* Disable Encoder Trigger Mode */

			hardware.FPGA.ENCINC=(ushort)ap.EncTrigger.Increment;
			hardware.FPGA.ENCLLP=(uint)ap.EncTrigger.LowerLimitPosition;
			hardware.FPGA.ENCULP=(uint)ap.EncTrigger.UpperLimitPosition;

			// Quadrature clears step/direction mode; the other two modes set it and choose between
			// step/direction and CW/CCW counting.
			switch(ap.EncTrigger.Mode)
			{
				case eEncoderMode.Quadrature:
				{
					hardware.FPGA.ENCSDMODE=0;
					break;
				}
				case eEncoderMode.StepDirection:
				{
					hardware.FPGA.ENCSDMODE=1;
					hardware.FPGA.ENCCWMODE=0;
					break;
				}
				case eEncoderMode.CWCCW:
				{
					hardware.FPGA.ENCSDMODE=1;
					hardware.FPGA.ENCCWMODE=1;
					break;
				}
			}

			hardware.FPGA.ENCSELECT=ap.EncTrigger.Select;

			if(ap.EncTrigger.UpdateDigitalIO == true)
			{
				hardware.FPGA.ENCLOWDIR=(byte)((ap.EncTrigger.DigitalIO_Dir0==true)?1:0);
				hardware.FPGA.ENCHIDIR=(byte)((ap.EncTrigger.DigitalIO_Dir1==true)?1:0);
				hardware.FPGA.ENCDATA=(ushort)ap.EncTrigger.DigitalIO;
			}

			// Dual trigger forces the high I/O pin to output, overriding any direction set just
			// above.
			if(ap.EncTrigger.EnableDualTrigger == true)
			{
				hardware.FPGA.ENCHIDIR = 1;//Enable the Output on the Hi Pin.
				hardware.FPGA.DUALTRIGGERENABLE = 1;
				hardware.FPGA.DUALTRIGGERDELAY1 = ap.EncTrigger.DualTriggerDelay1;
				hardware.FPGA.DUALTRIGGERDELAY2 = ap.EncTrigger.DualTriggerDelay2;
				hardware.FPGA.DUALTRIGGERDELAY3 = ap.EncTrigger.DualTriggerDelay3;
				hardware.FPGA.DUALTRIGGERDELAY4 = ap.EncTrigger.DualTriggerDelay4;
			}
			else
			{
				hardware.FPGA.DUALTRIGGERENABLE = 0;
			}

			// After enabling, clearing the counters and starting a scan line are alternatives;
			// only one of them is done.
			hardware.FPGA.ENCTRIGEN=1; /* Enable Encoder Trigger Mode */
			if(ap.EncTrigger.ClearCounters == true)
			{
				hardware.FPGA.ENCCLRCNT=1;			/* Clear Encoder Counters */
			}
			else
			{
				hardware.FPGA.ENCSLSTART=1;	// Start Scan Line with counter already setup
			}
		}

		// Acquisition Program Invocation -------------------------------------
		protected virtual void ProgramAcqParams(AcqParams_AL212 ap)
		{

			// Fixed order: derived values first, then acquisition registers, then processing.
			// Processing restores the watchdog registers written by the acquisition step.
			CalculateISvars(ap);
			ProgramAcqSection(ap);
			ProgramProcessingSection(ap);			

			// Channel, TGC and encoder programming run only when SetAllAcqParameters is set, so a
			// partial update keeps the previous analog and encoder settings.
			if (ap.SetAllAcqParameters)
				ProgramChannelParams(ap);

			// Trigger polarity is written before the trigger source routing.
			hardware.FPGA.TRIGPOL=ap.TriggerPol;
			this.TriggerSource=ap.TriggerMode;
			if (ap.TriggerMode == eTriggerMode.Threshold)
				ProgramThresholdParams(ap);
			
			// Advanced mode takes raw register bytes from one packed value: bits 0 to 3 are the
			// pattern, bits 8 to 15 the BNC configuration and bits 16 to 21 the SMC configuration.
			// Example: 0x120305 gives 5, 3 and 0x12.
			if (ap.TriggerMode == eTriggerMode.Advanced)
			{
				byte ATCpattern = (byte)(ap.AdvancedTriggerValue & 0x0F);
				byte BNCconfig =  (byte)((ap.AdvancedTriggerValue & 0xFF00)>>8);
				byte SMCconfig =  (byte)((ap.AdvancedTriggerValue & 0x3F0000)>>16);

				hardware.FPGA.ATC = ATCpattern;
				hardware.FPGA.BNCCON = BNCconfig;
				hardware.FPGA.SMCCON = SMCconfig;
			}

			if (ap.SetAllAcqParameters)
				ProgramTGC(ap);

			if (ap.SetAllAcqParameters)
			{
				ProgramEncoderParams(ap);
				// Called after all DAC writes, before acquisition is enabled by the caller.
				hardware.WaitForDACSettle();
			}
		
		}
		/// <summary>
		/// Works on the object returned by Clone, so the is* fields and ProcessedTriggers are
		/// written to the copy rather than the caller's parameters. The download count is limited
		/// to 0 to 254.
		/// </summary>
		protected virtual AcqParams_AL212 validate(AcqParams_AL212 ap)
		{
			AcqParams_AL212 result=(AcqParams_AL212)ap.Clone();
            if (result.FullWaveFormDownloads>254)
                throw new exInvalidAcqParam("<AL212.validate> FullWaveFormDownloads must be less than 255");

			return result;
		}


		// Acquisition Data Parsing -------------------------------------------
		protected virtual void ParseWaveformData(
			byte[] data, int Offset, int Len, Result r, AcqParams_AL212 ap, bool FullDownload)
		{
			// Only the first waveform receives sample data; the loop below sets full-download
			// metadata on every waveform.
			byte[] wf=r.Waveforms[0].Data;

			r.Waveforms[0].DataType=Waveform.eDataType.Signed16Bit;	// No choice for Data Type
			r.Waveforms[0].WFType = (ap.ChanParams[0].VideoENA)? Waveform.eWFType.Video : Waveform.eWFType.RF;


            // Copies Len 16-bit samples (2 bytes each) starting at Offset.
            for (int j=0; j<Len*2; j++)
                wf[j]=data[j+Offset];

			// A full download reports its start at AcqStart plus WaveformStart extra samples. A
			// partial one reports its start at AcqStart + WaveformStart with no extras.
			for (int i=0; i<r.Waveforms.Length; i++)
			{
				if (FullDownload)
				{
					r.Waveforms[i].FullWaveform=true;
					r.Waveforms[i].WaveformDataStartFromTrigger=ap.AcqStart;
					r.Waveforms[i].FWDExtraSamplesAtStart=ap.WaveformStart;
				}
				else
				{
					r.Waveforms[i].FullWaveform=false;
					r.Waveforms[i].WaveformDataStartFromTrigger=ap.AcqStart+ap.WaveformStart;
					r.Waveforms[i].FWDExtraSamplesAtStart=0;
				}
			}
		}
		/// <summary>
		/// The waveform buffer is sized in bytes, twice the sample count. Gate capacity is
		/// NumGates.
		/// </summary>
		protected virtual Result BuildNewResult(
			AcqParams_AL212 ap, int WaveformLength, int NumGates)
		{
			return new Result(ap, 
				WaveformLength*2, 4, NumGates, 1);	// Not double len of Raw Data was WaveformLength
		}
		protected virtual Result[] CreateResultArray(int numTriggers)
		{
			return new Result[numTriggers];
		}
		// Result:
		protected virtual Result ParseReturnData(
			byte[] data, int Offset, AcqParams_AL212 ap, out int SizeOfResult)
		{

			// Decodes one trigger's record starting at Offset: waveform bytes, a 4-byte marker,
			// optionally three extended words, four follower words, then five words per enabled
			// gate. SizeOfResult returns the record length so SplitData can step to the next one.
			Result r;
			int NumSamples=0;
			int DMASize=0;
			int Extra=0;
			bool FullWaveFormDownload;
			// Subtracted from every time of flight below, so that times are relative to the start
			// the user asked for.
			int ExtraStartSamples=ap.isExtraStartSamples_SR;

			// Make sure that there is either a Full or a partial each time
			if ((ap.FullWaveFormDownloads>0 ) &&
				(ap.ProcessedTriggers%(ap.FullWaveFormDownloads)==0))
			{
				// A trigger whose ProcessedTriggers is a multiple of FullWaveFormDownloads carries
				// the full waveform; others carry the partial window. Example: with 3, triggers 3,
				// 6 and 9 are full.
				NumSamples=ap.AcqLength;
				DMASize=ap.isDMAFullWaveformLength;
				Extra=ExtraStartSamples;
				FullWaveFormDownload=true;
			}
			else	// Transfer the 12200/50 calculated NumSampls
			{
				NumSamples=ap.WaveformLength;
				DMASize=ap.isDMAWaveformLength;
				FullWaveFormDownload=false;
			}

			// The marker sits right after the waveform bytes and is read little-endian.
			int MDOffset=DMASize+Offset; //offset of Mdword from first waveform
			int MD=data[MDOffset+3]<<24;
			MD+=data[MDOffset+2]<<16;
			MD+=data[MDOffset+1]<<8;
			MD+=data[MDOffset];           

			// Only bits 8 to 23 of the marker are checked against a fixed pattern. On a mismatch
			// the surroundings are logged and exInvalidMarkerDWord is thrown, because the record
			// boundaries cannot be trusted.
			if ((MD & 0xFFFF00)!=(0x444400))
			{
				// interesting stuff for tracing
				string MDString = MD.ToString("X8") + " <-> " + 
					data[MDOffset-4].ToString("X2") + data[MDOffset-3].ToString("X2") + data[MDOffset-2].ToString("X2") + data[MDOffset-1].ToString("X2") +
					" - " +
					data[MDOffset+4].ToString("X2") + data[MDOffset+5].ToString("X2") + data[MDOffset+6].ToString("X2") + data[MDOffset+7].ToString("X2");

				// Trace Critical Register Data
				if (tsMainTrace.TraceError)
				{
					LogMessage(tsMainTrace.TraceError, MDString, "Invalid Marker DWord");
					LogMessage(tsMainTrace.TraceError, "\n" + hardware.FPGA.DumpRegs(true), "Invalid Marker DWord");
					LogAcqParams(ap);
				}

				if (tsDataTrace.TraceVerbose)
				{
					LogMessage(tsDataTrace.TraceVerbose, Offset.ToString(), "Offset=");
					LogMessage(tsDataTrace.TraceVerbose, MDOffset.ToString(), "MDOffset=");
					LogDataBlock(data, 0, data.Length);

				}
				else if (tsDataTrace.TraceInfo)
				{
					LogMessage(tsDataTrace.TraceInfo, Offset.ToString(), "Offset=");
					LogMessage(tsDataTrace.TraceInfo, MDOffset.ToString(), "MDOffset=");
					LogDataBlock(data, Offset, MDOffset-Offset+4);
				}

				// The exception text holds the marker and the 4 bytes before and after it in hex.
				throw new exInvalidMarkerDWord(MDString);
			}
			
			//			-------------------- Form the Result --------------------
			r=BuildNewResult(ap, NumSamples, ap.Processing.NumberOfGatesOnChannel(0) +
				ap.Processing.NumberOfGatesOnChannel(1));

			// Full downloads start copying ExtraStartSamples further in. The sample rate set next
			// is BaseRate × interp/(divisor+1); for example a divisor of 1 halves it.
			ParseWaveformData(data, Offset+Extra, NumSamples, r, ap, FullWaveFormDownload);

			// Construct the Traditional Values -----------------------------------
	
			// Sample rate of raw data, not of the interpolated data!!!
			r.SampleRate=(decimal)hardware.BaseRate*(decimal)(((decimal)ap.InterpolationFactor)/((decimal)(ap.SampleRateDivisor+1)));
			r.Status=MD;

			// Retreive the followers -----------------------------------
			int resultIndx;
			// resultIndx is relative to Offset and is added to it at every read.
			resultIndx = DMASize+4;		// move past the 4 byte marker

			// The three extended words are present only when ProgramProcessingSection confirmed
			// the extended format; without them the fields are set to int.MinValue.
			if (ap.isExtendedFormat)
			{
				int temp1 = (data[resultIndx+3+Offset]<<24) + (data[resultIndx+2+Offset]<<16) + 
					(data[resultIndx+1+Offset]<<8) + data[resultIndx+Offset];
				resultIndx += 4;
				int temp2 = (data[resultIndx+3+Offset]<<24) + (data[resultIndx+2+Offset]<<16) + 
					(data[resultIndx+1+Offset]<<8) + data[resultIndx+Offset];
				resultIndx += 4;
				int temp3 = (data[resultIndx+3+Offset]<<24) + (data[resultIndx+2+Offset]<<16) + 
					(data[resultIndx+1+Offset]<<8) + data[resultIndx+Offset];
				resultIndx += 4;

				r.EncoderValue = temp1;
				r.HighTime = temp2;
				r.LowTime = temp3;
			}
			else
			{
				r.EncoderValue = int.MinValue;
				r.HighTime = int.MinValue;
				r.LowTime = int.MinValue;
			}

			// The four follower words follow in order, each little-endian.
			r.Followers[0].SetData(
				(((uint)data[resultIndx+3+Offset]) << 24) +
				(((uint)data[resultIndx+2+Offset]) << 16) +
				(((uint)data[resultIndx+1+Offset]) << 8) +
				data[resultIndx+Offset]);

			r.Followers[1].SetData(
				(((uint)data[resultIndx+7+Offset]) << 24) +
				(((uint)data[resultIndx+6+Offset]) << 16) +
				(((uint)data[resultIndx+5+Offset]) << 8) +
				data[resultIndx+4+Offset]);

			r.Followers[2].SetData(
				(((uint)data[resultIndx+11+Offset]) << 24) +
				(((uint)data[resultIndx+10+Offset]) << 16) +
				(((uint)data[resultIndx+9+Offset]) << 8) +
				data[resultIndx+8+Offset]);

			r.Followers[3].SetData(
				(((uint)data[resultIndx+15+Offset]) << 24) +
				(((uint)data[resultIndx+14+Offset]) << 16) +
				(((uint)data[resultIndx+13+Offset]) << 8) +
				data[resultIndx+12+Offset]);
			resultIndx+=16;

			// Times of flight are shifted only when they exceed the extra-sample count, so small
			// values are never pushed to zero or below.
			if (r.Followers[0].TOF>ExtraStartSamples)
				r.Followers[0].TOF-=ExtraStartSamples;
			if (r.Followers[1].TOF>ExtraStartSamples)
				r.Followers[1].TOF-=ExtraStartSamples;
			if (r.Followers[2].TOF>ExtraStartSamples)
				r.Followers[2].TOF-=ExtraStartSamples;
			if (r.Followers[3].TOF>ExtraStartSamples)
				r.Followers[3].TOF-=ExtraStartSamples;

			// Reconstruct the Peak Detectors
			int whichGate=0;

			// Reused for every gate; the HWGateResult built from it is a new object each time.
			uint[] RawData=new uint [5];
			HWGateResult prevGate=new HWGateResult();

			ProcessingSetup ps=ap.Processing;

			int iChannel;
			int iGate;
			// Gates are read in channel order and then gate order, and each is written to the next
			// slot of r.Gates. This must match the order in which the FPGA appends gate records.
			for (iChannel=0; iChannel<ps.PeakDetectors.Length; iChannel++)
			{
				// The loop runs up to NumberOfEnabledGates, while programming stops at the first
				// null gate; both counts must agree for the record length to match.
				for (iGate=0; iGate<ps.PeakDetectors[iChannel].NumberOfEnabledGates; iGate++)
				{
					// Left is MSB, Right is LSB
					for (int jj=0; jj<5; jj++)
					{
						// Five little-endian words per gate, 20 bytes.
						RawData[jj] = ((uint)data[resultIndx+jj*4+3+Offset])<<24 | 
							((uint)data[resultIndx+jj*4+2+Offset])<<16 | 
							((uint)data[resultIndx+jj*4+1+Offset])<<8 | 
							data[resultIndx+jj*4+Offset];
					}

					HWGateResult gateResult=new HWGateResult(RawData);
					gateResult.Enabled=true;
					gateResult.Name = ps.PeakDetectors[iChannel].Gates[iGate].GateName;
					gateResult.ParentName = ps.PeakDetectors[iChannel].Gates[iGate].ParentGateName;
					int channel = ps.PeakDetectors[iChannel].Gates[iGate].Channel;

					int refFollower;
					// The first gate's start is its offset plus a reference point minus
					// NegativeOffsetDelay. The reference is the measured follower time when the
					// follower fired, and otherwise the follower's configured offset.
					if (iGate==0)
					{
						switch (ps.PeakDetectors[iChannel].Reference)
						{
							case eReference.FSF1:
								if (r.Followers[0].Found)
									refFollower=r.Followers[0].TOF;
								else
									refFollower=ps.Followers[0].Offset;
								break;
							// If follower 2 did not fire and has reference 0, it is chained to
							// follower 1, so the reference is follower 1's time or offset plus
							// follower 2's offset. FSF4 chains to follower 3 the same way.
							case eReference.FSF2:
								if (r.Followers[1].Found)
									refFollower=r.Followers[1].TOF;
								else if (ps.Followers[1].Reference == 0)
								{
									if (r.Followers[0].Found)
										refFollower=r.Followers[0].TOF+ps.Followers[1].Offset;
									else
										refFollower=ps.Followers[0].Offset+ps.Followers[1].Offset;
								}
								else
									refFollower=ps.Followers[1].Offset;
								break;
							case eReference.FSF3:
								if (r.Followers[2].Found)
									refFollower=r.Followers[2].TOF;
								else
									refFollower=ps.Followers[2].Offset;
								break;
							case eReference.FSF4:
								if (r.Followers[3].Found)
									refFollower=r.Followers[3].TOF;
								else if (ps.Followers[3].Reference == 0)
								{
									if (r.Followers[2].Found)
										refFollower=r.Followers[2].TOF+ps.Followers[3].Offset;
									else
										refFollower=ps.Followers[2].Offset+ps.Followers[3].Offset;
								}
								else
									refFollower=ps.Followers[3].Offset;
								break;
							case eReference.Absolute:
							default:
								refFollower=0;
								break;
						} // end switch

						// Example: FSF1 found at 200, gate offset 10 and negative delay 5 give
						// start 205.
						gateResult.Start=ps.PeakDetectors[iChannel].Gates[iGate].Offset+refFollower-ps.NegativeOffsetDelay;

					} // end if
					else
					{
						// Later gates start after the previous gate ends. Example: previous start
						// 205 and length 50, plus offset 3, give 258.
						refFollower=prevGate.Start+prevGate.Length;
						gateResult.Start=ps.PeakDetectors[iChannel].Gates[iGate].Offset+refFollower;
					}

					gateResult.Length=ps.PeakDetectors[iChannel].Gates[iGate].Length;
					gateResult.Threshold=ps.PeakDetectors[iChannel].Gates[iGate].Threshold;
					gateResult.ConsiderThreshold=ps.PeakDetectors[iChannel].Gates[iGate].ConsiderThreshold;

					if (gateResult.TOFRE>ExtraStartSamples)
						gateResult.TOFRE-=ExtraStartSamples;
					if (gateResult.TOFFE>ExtraStartSamples)
						gateResult.TOFFE-=ExtraStartSamples;
					if (gateResult.TOFPP>ExtraStartSamples)
						gateResult.TOFPP-=ExtraStartSamples;
					if (gateResult.TOFNP>ExtraStartSamples)
						gateResult.TOFNP-=ExtraStartSamples;


					// r.Gates must have room for every enabled gate on the processed channels;
					// BuildNewResult sized it from channels 0 and 1.
					r.Gates[whichGate++]=gateResult;
					prevGate=gateResult;
					resultIndx+=20;
				} // end for iGate
			} // end for iChannel

			// Example in extended format with 2 gates and 204 waveform bytes: 204+4+12+16+40 =
			// 276.
			SizeOfResult=resultIndx;
			return r;
		}

		// Acquisition Operation Control -------------------------------------
		public virtual AcqParams_AL212 StartCollection(AcqParams_AL212 ap)
		{	
			// Returns the validated copy, which the caller must pass to CollectFreeRunData because
			// it holds the derived values and the processed-trigger count.
			LogMessage(tsMainTrace.TraceVerbose, "", "Start Collection");
			AcqParams_AL212 validAP = validate(ap);

			// Acquisition and processing are disabled, and the processing and DMA FIFOs are
			// cleared by pulsing 1 then 0, before any parameter is programmed.
			hardware.FPGA.TRANSFERCNT=0;   /* Program The appropriate X Transfer Count */
			hardware.FPGA.AENABLE=0;       /* Disable Acquisition */
			hardware.FPGA.GENABLE=0;       /* Disable Processing */
			hardware.FPGA.GENCLR=1;       /* Reset Processing logic so values start over */
			hardware.FPGA.GENCLR=0;       
			hardware.FPGA.FIFOCLR=1;      /* Reset DMA logic so values start over */
			hardware.FPGA.FIFOCLR=0;

			// Both overflow flags are written with 1 before programming.
			hardware.FPGA.FOVERRUN=1;
			hardware.FPGA.AOFOVERFLOW=1;

			// Programming happens while acquisition and processing are off, so no trigger can be
			// captured with half-written settings.
			this.ProgramAcqParams(validAP);
			if (tsMainTrace.TraceVerbose)
				LogAcqParams(validAP);
			validAP.ProcessedTriggers = 0;			// New Collection - reset the processed counter

			hardware.FPGA.TRIGCNT=0;		// Get this done AFTER the fifos are flushed and before I look at TrigCnt

			hardware.FPGA.LED1=1;
			hardware.FPGA.GENABLE=1;       /* Enable Processing */
			hardware.FPGA.AENABLE=1;       /* Enable Acquisition */

			// TimeSpan(50) is 50 ticks of 100 ns, that is 5 microseconds.
			TimeSpan ts=new TimeSpan(50);
			Thread.Sleep(ts);
			return validAP;
		}

		// Collect Data Functions ---------------------------------------------
		protected virtual int CalcDMASize(AcqParams_AL212 ap, int numTriggers)
		{
			// Every trigger costs a partial waveform plus a result record; triggers that will be
			// full downloads add the difference between the full and partial sizes.
			int dmaSize = (ap.isDMAWaveformLength + ap.isDMAResultSize)*numTriggers;
			
			// Counts full downloads the way ParseReturnData will see them: the counter is
			// incremented before the test. Example: ProcessedTriggers 0, 5 triggers, every 2nd
			// full gives triggers 2 and 4, so 2 full.
			if (ap.FullWaveFormDownloads>0)
			{
				int numProcessed = ap.ProcessedTriggers;
				int numPartials=0;
				for (int i=0; i<numTriggers; i++)
				{
					numProcessed++;

					if (numProcessed % ap.FullWaveFormDownloads == 0)
						numPartials++;
				}
				// The count variable named numPartials actually counts full downloads; each adds
				// this many bytes.
				int dmaSizeDiff = ap.isDMAFullWaveformLength - ap.isDMAWaveformLength;
				dmaSize += numPartials*dmaSizeDiff;
			}
			return dmaSize;
		}
		/// <summary>
		/// Parses numTriggers consecutive records from one DMA buffer. Each record's size comes
		/// from ParseReturnData, and ProcessedTriggers on ap is advanced before each parse.
		/// </summary>
		protected virtual Result[] SplitData(AcqParams_AL212 ap, int numTriggers, byte[] data)
		{
			int offset=0;
			int sizeOfResult;

			Result[] all = CreateResultArray(numTriggers);
			
			for (int i=0; i<numTriggers; i++)
			{
				// Incremented first so the first trigger of a collection counts as 1; CalcDMASize
				// uses the same convention.
				ap.ProcessedTriggers++;
				all[i] = ParseReturnData(data, offset, ap, out sizeOfResult);
				offset+=sizeOfResult;
			}
			return all;
		}

		/// <summary>
		/// Reads numTriggers results in one DMA transfer. In Software and SoftwareSMCOutDisable
		/// modes the triggers are issued here first; other modes rely on external or hardware
		/// triggers.
		/// </summary>
		public virtual Result[] CollectFreeRunData(AcqParams_AL212 ValidAP, int numTriggers)
		{	
			if (tsMainTrace.TraceVerbose)
			{
				int trigCnt = (int)hardware.FPGA.TRIGCNT;
				// Uses a field this class never updates, so the on-board figure is trigCnt minus
				// 0.
				int onBoard = trigCnt - numProcessedTriggers;
				LogMessage(tsMainTrace.TraceVerbose, String.Format("numTriggers={0}",numTriggers), "Collect Free Run Data");
				LogMessage(tsMainTrace.TraceVerbose, String.Format("TrigCnt={0}, numProcessedTriggers={1}, OnBoard={2}",trigCnt,numProcessedTriggers, onBoard), "Trigger Counts");
			}

			// Must be computed before SplitData advances ProcessedTriggers, since both use the
			// same starting count.
			int dmaSize = CalcDMASize(ValidAP, numTriggers);
			LogMessage(tsMainTrace.TraceVerbose, String.Format("SizeofDMA={0}",dmaSize), "DMA Size");

			byte[] data=new byte[dmaSize];
			if (tsMainTrace.TraceVerbose)
				LogMessage(tsMainTrace.TraceVerbose, String.Format("\n{0}",hardware.FPGA.DumpRegs(true)), "Register Dump Before DMA");


			// Integrate in SoftwareTriggers in appropriate sequence.
			// Issue the Trigger(s) if the trigger mode is 0 (software trigger)
			if ((ValidAP.TriggerMode == eTriggerMode.Software) || (ValidAP.TriggerMode == eTriggerMode.SoftwareSMCOutDisable))
			{
				hardware.FPGA.TIMER = 500000;  // This waits for some reason!
				if (hardware.FPGA.PRETRIGGER==1)
				{
					// In pre-trigger mode, the loop waits while the state register reads 9 and
					// throws if the timer set above goes negative first.
					while(hardware.FPGA.ACS==9)
					{	
						if (hardware.FPGA.TIMER <0) 
							throw new exHardware("Timeout Waiting for PreTrigger Fill");
					}                    
				}
				LogMessage(tsMainTrace.TraceVerbose, "", "SoftwareTrigger");
				hardware.FPGA.SWTRIG=1;

				// With a multi-trigger count of 0, the remaining triggers are issued one by one 1
				// ms apart (10000 ticks). Otherwise a single trigger is issued.
				if (ValidAP.MultiTriggerCount == 0)
				{
					for (int i=0; i<numTriggers-1; i++)
					{
						System.Threading.Thread.Sleep(new TimeSpan(10000)); /* This enables delaysin between triggers in FreeRunning to avoid overrun*/
						hardware.FPGA.SWTRIG=1;
					}
				}
			} 

			// Any failure of the transfer is reported as exDMATimeout with a register dump; the
			// original exception is not kept.
			try
			{
				hardware.FPGA.DoDMATransfer(data);
			}
			catch
			{
				if (tsMainTrace.TraceError)
					LogMessage(tsMainTrace.TraceError, String.Format("\n{0}\n",hardware.FPGA.DumpRegs(true)), "DMA Timeout");
				if (tsDataTrace.TraceVerbose)
					LogDataBlock(data, 0, data.Length);
				throw new exDMATimeout("\n"+hardware.FPGA.DumpRegs(true));
			}

			if (tsMainTrace.TraceVerbose)
				LogMessage(tsMainTrace.TraceVerbose, String.Format("\n{0}",hardware.FPGA.DumpRegs(true)), "Register Dump After DMA");
			if (tsDataTrace.TraceVerbose)
				LogDataBlock(data, 0, data.Length);

			// The buffer is parsed only after a complete transfer, and ValidAP.ProcessedTriggers
			// advances by numTriggers.
			Result[] all=SplitData(ValidAP, numTriggers, data);
			return all;
		}

		// Stop / Cleanup:
		public virtual void StopCollection()
		{
			// Disables acquisition and processing and turns LED1 off; other FPGA settings stay as
			// programmed.
			LogMessage(tsMainTrace.TraceVerbose, "", "Stop Collection");
			hardware.FPGA.AENABLE=0;       /* Disable Acquisition         */
			hardware.FPGA.GENABLE=0;       /* Disable Processing          */
                                         
			hardware.FPGA.LED1=0;
		}

		// Collect Data Functions --------------------------
		public virtual Result[] CollectData(AcqParams_AL212 ap, int numTriggers)
		{
			// Runs a complete start, collect and stop cycle, validating ap again on every call,
			// and keeps LED0 on while it runs.
			LogMessage(tsMainTrace.TraceVerbose, String.Format("NumTrigs={0}",numTriggers), "CollectData");
			// This empty array is replaced by the collected results on success; on failure the
			// exception is rethrown.
			Result[] results = CreateResultArray(numTriggers);
			try
			{
				hardware.FPGA.LED0=1;
				AcqParams_AL212 validAP = StartCollection(ap);
				results = CollectFreeRunData(validAP, numTriggers);
				StopCollection();
				hardware.FPGA.LED0=0;
			}
			catch(Exception e)
			{
				// Acquisition is disabled before rethrowing, but LED0 is left as it was.
				StopCollection();
				throw e;
			}
			return results;
		}
		/// <summary>
		/// Collects exactly one trigger and returns its result.
		/// </summary>
		public virtual Result CollectData(AcqParams_AL212 ap)
		{
			Result[] Results = this.CollectData(ap, 1);
			return Results[0];
		}

		/// <summary>
		/// Allocates Amount bytes and fills them with one sized transfer.
		/// </summary>
		public virtual byte[] CollectRawData(int Amount)
		{
			byte[] data = new byte[Amount];
			CollectRawData(data, data.Length);
			return data;
		}

		/// <summary>
		/// Transfers Amount bytes into data without parsing. The FPGA's registerMutex, when
		/// present, is held for the whole transfer, with a 2 second wait to acquire it.
		/// </summary>
		public virtual void CollectRawData(byte[] data, int Amount)
		{
			// Tracks acquisition so the catch releases the event only if this call took it.
			bool locked = false;
			try
			{
				// Synchronize with the watchdog routines
				if ((this.hardware.FPGA.registerMutex != null) && (!this.hardware.FPGA.registerMutex.WaitOne(2000, false)))
				{
					// A timeout here is caught below and rethrown as exDMATimeout as well.
					throw new System.ApplicationException("Timeout Waiting for registerMutex");
				}
				locked = true;

				// The event is released with Set only after the transfer has completed.
				this.hardware.FPGA.DoDMATransferWithSize(data, Amount)	;	// May take a while

				// Synchronize with the watchdog routines
				if (this.hardware.FPGA.registerMutex != null)
				{
					this.hardware.FPGA.registerMutex.Set();
				}

			}
			catch
			{
				// Synchronize with the watchdog routines
				if (locked && this.hardware.FPGA.registerMutex != null)
				{
					this.hardware.FPGA.registerMutex.Set();
				}

				// Every failure, including the lock timeout, surfaces as exDMATimeout with a
				// register dump.
				throw new exDMATimeout("\n"+hardware.FPGA.DumpRegs(true));
			}

		}

		/// <summary>
		/// Starts a scan line on the encoder trigger without clearing the counters, as the
		/// ClearCounters-false path of ProgramEncoderParams does.
		/// </summary>
		public void EncTriggerScanLineStart()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "EncTriggerScanLineStart");
			hardware.FPGA.ENCSLSTART=1;
		}

		/// <summary>
		/// Issues one trigger immediately, without the pre-trigger fill wait that
		/// CollectFreeRunData performs.
		/// </summary>
		public void IssueSoftwareTrigger()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "IssueSoftwareTrigger");
			hardware.FPGA.SWTRIG=1;
		}
		/// <summary>
		/// The encoder register value is cast to int, so values above int.MaxValue read negative.
		/// </summary>
		public Int32 EncCount
		{
			get
			{
				int count = (int)hardware.FPGA.ENCCP;
				LogMessage(tsMainTrace.TraceVerbose, String.Format("{0}", count), "Read EncCount");
				return count;
			}
		}
		/// <summary>
		/// Clears the encoder counters the same way ProgramEncoderParams does when ClearCounters is
		/// set.
		/// </summary>
		public void ClearEncCount()
		{
			LogMessage(tsMainTrace.TraceVerbose, "", "ClearEncCount");
			hardware.FPGA.ENCCLRCNT = 1;
		}
		#endregion
	}
}
