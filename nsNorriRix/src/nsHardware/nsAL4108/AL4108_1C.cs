using System;

namespace nsNorriRix {
	namespace nsHardware {
		namespace nsAL4108 {
			/// <summary>
			/// This class is the API interface to an AL4108_1C digitizer.
			/// This class provides functions to
			///		start/stop data acuisition
			///		download data
			///		modify acquisition parameters
			///		query for capabilities
			///		query/set hardware parameters
			///		get scope capture data
			///		set/clear time markers
			/// This board has 4 A/D's and 1 Channel.  The A D's are all set to the same pararmeters and will be download as one waveform.
			/// </summary>
			public class AL4108_1C : AL4108 {

				/// <summary>
				/// This constructor contructs an object that allows communication with an AL4108_1C digitizer.
				/// </summary>
				/// <param name="BoardNumber">Hardware Board Number (0-based - Primary board is board 0)</param>
				public AL4108_1C(long BoardNumber)
					: this(BoardNumber, true) {
				}


				/// <summary>
				/// This constructor contructs an object that allows communication with an AL4108_1C digitizer.
				/// </summary>
				/// <param name="BoardNumber">Hardware Board Number (0-based - Primary board is board 0)</param>
				/// <param name="LoadRBF">We only want to load the FPGA once, and we may want to create this class multiple times.
				/// So after the FPGA is loaded (the first call to create this class), this parameter will be set to false.</param>
				public AL4108_1C(long BoardNumber, bool LoadRBF)
					: base(BoardNumber, LoadRBF) {

					this.LogMessage(tsMainTrace.TraceVerbose, string.Format("Board {0}", BoardNumber), "Creating 4108_1C");

					this.hardware.FPGA.ADIMODE = 3;
					// Each calibration word is stored low byte first, so byte 376 = 0x00 and byte
					// 377 = 0x08 give 0x0800 (2048). A word of 0xFFFF is taken as no stored value
					// and replaced by a default: 2048 for A, 0 for B, C and D.
					UInt16 val = (UInt16)((this.hardware.userEEPROM.Data[377] << 8) + this.hardware.userEEPROM.Data[376]);
					if (val != (UInt16)0xFFFF) {
						this.hardware.dacs["A_ClockSkew"] = val;
					} else {
						this.hardware.dacs["A_ClockSkew"] = (UInt16)2048;
					}
					val = (UInt16)((this.hardware.userEEPROM.Data[395] << 8) + this.hardware.userEEPROM.Data[394]);
					if (val != (UInt16)0xFFFF) {
						this.hardware.dacs["B_ClockSkew"] = val;
					} else {
						this.hardware.dacs["B_ClockSkew"] = (UInt16)0;
					}
					val = (UInt16)((this.hardware.userEEPROM.Data[413] << 8) + this.hardware.userEEPROM.Data[412]);
					if (val != (UInt16)0xFFFF) {
						this.hardware.dacs["C_ClockSkew"] = val;
					} else {
						this.hardware.dacs["C_ClockSkew"] = (UInt16)0;
					}
					val = (UInt16)((this.hardware.userEEPROM.Data[431] << 8) + this.hardware.userEEPROM.Data[430]);
					if (val != (UInt16)0xFFFF) {
						this.hardware.dacs["D_ClockSkew"] = val;
					} else {
						this.hardware.dacs["D_ClockSkew"] = (UInt16)0;
					}

				}

				/// <summary>
				/// Destructor
				/// </summary>
				~AL4108_1C() {
					this.LogMessage(tsMainTrace.TraceVerbose, "Destructor AL4108_1C", "Destroying 4108_1C");
				}

				#region Public Properties

				/// <summary>
				/// This property returns the type of board.
				/// </summary>
				public override string BoardType {
					get {
						return ("AL4108_1C");
					}
				}

				#endregion


				#region Private Methods

				#region Program Hardware
				/// <summary>
				/// This function writes Channel Parameters to the digitizer.
				/// </summary>
				/// <param name="ap">Acquisition Parameters</param>
				protected override void ProgramChannelParams(AcqParams_AL4108 ap) {
					// Everything except the four A/D offsets comes from entry 0. ap.ChanParams
					// needs at least four entries, because entries 1 to 3 are read further down.
					ChanParams_AL4108 cp = ap.ChanParams[0];
					// The input offset adds the word at EEPROM bytes 16 (low) and 17 (high) to
					// cp.InputOffset and cuts the sum to 16 bits. For example, InputOffset 100
					// with a stored 2000 writes 2100.
					int adjust = 16;  // The rest of the DACs are from the A Channel

					// A offset and balance DACs are in the A_ chip
					this.hardware.dacs["A_InputOffset"] = (UInt16)((int)cp.InputOffset + ((int)this.hardware.userEEPROM.Data[adjust + 1] << 8) + (int)this.hardware.userEEPROM.Data[adjust]);
					this.hardware.dacs["A_VideoBalance"] = (UInt16)cp.VideoBalance;
					this.hardware.dacs["A_ThresholdTrigRef"] = (UInt16)cp.SignalThreshold;

					// Channel Controls are top-level hardware controls
					this.hardware.FPGA.ADCCOUPLE = (byte)(cp.ACCoupled ? 0 : 1);
					this.hardware.FPGA.A50TERM = 1; // 50 Ohm Terminated
					this.hardware.FPGA.AINRANGE = (byte)(cp.InputRangeDirect);

					// Documentation is screwy, it takes the index into a 7 entry array.  
					// This translates from the 0-3 Scale into the needed values
					switch (cp.InputRangeDirect) {
						case 0:
							adjust = 0;
							break;
						case 1:
							adjust = 2;
							break;
						case 2:
							adjust = 4;
							break;
						case 3:
							adjust = 6;
							break;
						default:
							adjust = 0;
							break;
					}

					// Each converter has an 18-byte calibration block (A at 360, B at 378, C at
					// 396, D at 414). Fine gain words sit at +0 to +7, A/D offset words at +8 to
					// +15, and the clock skew word read by the constructor at +16. For range 2,
					// A's fine gain comes from bytes 364 and 365.
					this.hardware.dacs["A_FineGain"] = (UInt16)((this.hardware.userEEPROM.Data[361 + adjust] << 8) +
												 this.hardware.userEEPROM.Data[360 + adjust]);
					this.hardware.dacs["B_FineGain"] = (UInt16)((this.hardware.userEEPROM.Data[379 + adjust] << 8) +
												 this.hardware.userEEPROM.Data[378 + adjust]);
					this.hardware.dacs["C_FineGain"] = (UInt16)((this.hardware.userEEPROM.Data[397 + adjust] << 8) +
												 this.hardware.userEEPROM.Data[396 + adjust]);
					this.hardware.dacs["D_FineGain"] = (UInt16)((this.hardware.userEEPROM.Data[415 + adjust] << 8) +
												 this.hardware.userEEPROM.Data[414 + adjust]);
					// Each converter's A/D offset is the ADOffset from its own ChanParams entry
					// plus the stored word, cut to 16 bits like the input offset.
					this.hardware.dacs["A_ADOffset"] = (UInt16)((int)cp.ADOffset + ((int)this.hardware.userEEPROM.Data[369 + adjust] << 8) +
																(int)this.hardware.userEEPROM.Data[368 + adjust]);

					cp = ap.ChanParams[1];
					this.hardware.dacs["B_ADOffset"] = (UInt16)((int)cp.ADOffset + ((int)this.hardware.userEEPROM.Data[387 + adjust] << 8) +
																(int)this.hardware.userEEPROM.Data[386 + adjust]);

					cp = ap.ChanParams[2];
					this.hardware.dacs["C_ADOffset"] = (UInt16)((int)cp.ADOffset + ((int)this.hardware.userEEPROM.Data[405 + adjust] << 8) +
																(int)this.hardware.userEEPROM.Data[404 + adjust]);

					cp = ap.ChanParams[3];
					this.hardware.dacs["D_ADOffset"] = (UInt16)((int)cp.ADOffset + ((int)this.hardware.userEEPROM.Data[423 + adjust] << 8) +
																(int)this.hardware.userEEPROM.Data[422 + adjust]);

					this.hardware.FPGA.AADSRC = 2;
					this.hardware.FPGA.BADSRC = 3;
					this.hardware.FPGA.CADSRC = 2;
					this.hardware.FPGA.DADSRC = 3;

					// In other trigger modes the BNC reference DAC keeps whatever value it last
					// held.
					if (ap.TriggerMode == eTriggerMode.BNC) {
						this.hardware.dacs["BNCTriggerRef"] = (UInt16)ap.BNCThreshold;
					}
				}

				/// <summary>
				/// The 4108 has a granualirity
				/// </summary>
				protected override int Granularity {
					get {
						return (4);
					}
				}

				/// <summary>
				/// To Start, there is no Interpolation, but the FCLK is at 125E6MHz.
				/// Same as Interpolating 2 into 4.
				/// </summary>
				protected override int StartDivideFactor {
					get {
						// return the sample rat base
						return (4);
					}
				}

				/// <summary>
				/// Sample Rate is 500E6MHz.
				/// Interpolations can take this to 2GHz
				/// </summary>
				/// <param name="ap">Acquisition Parameters</param>
				/// <returns>Current Sampling Rate in MHz</returns>
				protected override decimal SamplingRate(AcqParams_AL4108 ap) {
					// The value is 500E06 times InterpolationFactor over (SampleRateDivisor + 1).
					// Interpolation 4 with divisor 0 gives 2E09, and interpolation 1 with divisor
					// 1 gives 250E06.
					return ((decimal)500E06*((decimal)ap.InterpolationFactor/((decimal)ap.SampleRateDivisor+(1.0m))));
				}
				#endregion

				#region Parse Waveform Data

				/// <summary>
				/// This function converts raw data stream from the board into exceptional coordinates
				/// </summary>
				/// <param name="data">raw data from the board</param>
				/// <param name="Offset">Offset into <paramref name="data"/></param>
				/// <param name="Len">Number of Bytes to parse</param>
				/// <param name="GranOff">Amount of Padding to account for granularity</param>
				/// <param name="r">Where to put converted data</param>
				/// <param name="ap">Acquisition Parameters</param>
				/// <param name="FullDownload">Is this a full downlod or decimated</param>
				protected override void ParseWaveformData(byte[] data, int Offset, int Len, int GranOff, Result r, AcqParams_AL4108 ap, bool FullDownload) {
					byte[] cdata;

					cdata = r.Waveforms[0].Data;

					r.Waveforms[0].DataType = Waveform.eDataType.Signed8Bit;
					r.Waveforms[0].WFType = (ap.ChanParams[0].VideoRec) ? Waveform.eWFType.Video : Waveform.eWFType.RF;

					Array.Clear(cdata, 0, cdata.Length);   // Clear the buffer so if there are any errors the display will look like a flat line

					for (int j = 0; j < Len; j++) {
						cdata[j] = data[j + Offset + GranOff];
					}

					// For a full download, WaveformDataStartFromTrigger is AcqStart and
					// FWDExtraSamplesAtStart is WaveformStart. Otherwise the start moves to
					// AcqStart + WaveformStart with no extras. With AcqStart 100 and WaveformStart
					// 20, that is 100 and 20, or 120 and 0.
					for (int j = 0; j < r.Waveforms.Length; j++) {
						if (FullDownload) {
							r.Waveforms[j].FullWaveform = true;
							r.Waveforms[j].WaveformDataStartFromTrigger = (double)ap.AcqStart;
							r.Waveforms[j].FWDExtraSamplesAtStart = ap.WaveformStart;
						} else {
							r.Waveforms[j].FullWaveform = false;
							r.Waveforms[j].WaveformDataStartFromTrigger = (double)(ap.AcqStart + ap.WaveformStart);
							r.Waveforms[j].FWDExtraSamplesAtStart = 0;
						}
					}
				}

				/// <summary>
				/// The AL4108 captures 2 gates per channel
				/// </summary>
				/// <param name="ap">Acquisition Parameters</param>
				/// <param name="WaveformLength">Number of Samples per gate.</param>
				/// <param name="NumGates">Number of Gates per Waveform</param>
				/// <returns>The Result object created</returns>
				protected override Result BuildNewResult(AcqParams_AL4108 ap, int WaveformLength, int NumGates) {
					return new Result(ap, WaveformLength, 4, NumGates, 1);
				}
				#endregion
				#endregion

				#region Public Override Methods

				/// <summary>
				/// 8 bits/sample
				/// </summary>
				public override int NumBytesPerSample {
					get {
						// One byte per sample, matching the Signed8Bit data type that
						// ParseWaveformData sets.
						return (1);
					}
				}
				#endregion
			}
		}
	}
}
