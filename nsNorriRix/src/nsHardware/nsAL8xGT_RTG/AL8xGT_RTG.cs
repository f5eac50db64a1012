/*
 * Extends the AL8xGT board with RTG. It builds RTG-aware hardware and an RTG helper on that
 * hardware's FPGA. When the parameters are RTG types, it programs the RTG registers after the base
 * processing section, picks the RTG averaging and result classes, and parses RTG data after the
 * base data. With other parameters, it keeps the base behaviour.
 */
using System;
using nsNorriRix.nsHardware.nsAL8xGT;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT_RTG
{
	public class AL8xGT_RTG : AL8xGT
	{
		protected RTG RTG;

		public HW_8xGT_RTG hardware_8xGT_RTG;

		public AL8xGT_RTG() : this(0, true, false)
		{ }
		
		public AL8xGT_RTG(long BoardNumber, bool LoadRBF, bool HighSpeed) : base(BoardNumber, LoadRBF, HighSpeed)
		{ }

		protected override void CreateHardware(long BoardNumber, bool LoadRBF, bool HighSpeed)
		{
			// The same object is stored in both hardware fields, so base code and RTG code drive
			// one device.
			hardware_8xGT_RTG = new HW_8xGT_RTG(BoardNumber, LoadRBF, HighSpeed);
			hardware = hardware_8xGT_RTG;
			RTG = new RTG(hardware_8xGT_RTG.AL8xGT_FPGA_RTG);
		}

		public override string BoardType { get { return "AL8xGT RTG"; } }
		//-------------------------------------------------------------------------------
		protected override void ProgramProcessingSection(AcqParams_AL8xGT ap)
		{
			base.ProgramProcessingSection(ap);

			if(ap is AcqParams_AL8xGT_RTG)
			{
				// The WDG registers are saved before RTG programming so that they can be written
				// back after it, since the base overrun logic depends on them.
				UInt32 tmpWDGOFF = hardware.FPGA.WDGOFF;
				UInt32 tmpWDGLEN = hardware.FPGA.WDGLEN;
				UInt32 tmpWDGNA = hardware.FPGA.WDGNA;

				RTG.ProgramRegisters((AcqParams_AL8xGT_RTG)ap);

				// restore the WDG registers for normal overrun logic
				hardware.FPGA.WDGOFF = tmpWDGOFF;
				hardware.FPGA.WDGLEN = tmpWDGLEN;
				hardware.FPGA.WDGNA = tmpWDGNA;
			}
		}
		//-------------------------------------------------------------------------------
		public override void InitHWAveraging(AcqParams_AL8xGT ValidAP)
		{
			// Boards of style D500 are refused before any averaging manager is built.
			if(hardware.boardStyle == eBoardStyle.D500)
				throw (new exHardware("Hardware Averaging is not support on this Board."));

			if(ValidAP is AcqParams_AL8xGT_RTG)
				HWAvgMgr = new HWAvg_8xGT_RTG((AcqParams_AL8xGT_RTG)ValidAP);
			else
				HWAvgMgr = new HWAvg_8xGT(ValidAP);
		}
		//-------------------------------------------------------------------------------
		protected override Result BuildNewResult(AcqParams_AL8xGT ap, int WaveformLength, int NumGates)
		{
			if(ap is AcqParams_AL8xGT_RTG)
			{
				// Built like the base result, plus the count of RTG peak detectors taken from the
				// RTG processing setup.
				return new Result_RTG(ap, WaveformLength, 4,
									NumGates, ap.numChannels,
									((AcqParams_AL8xGT_RTG)ap).RTG_Processing.RTG_PeakDetectors.Length);
			}
			else
				return new Result(ap, WaveformLength, 4, NumGates, ap.numChannels);
		}
		//-------------------------------------------------------------------------------
		protected override void ParseReturnData(Byte[] data, int Offset, AcqParams_AL8xGT ap,
											int Overruns, out int SizeOfResult, ref Result Result)
		{
			int TempSizeOfResult;
			base.ParseReturnData(data, Offset, ap, Overruns, out TempSizeOfResult, ref Result);
				
			Result result = Result;

			// The RTG data is parsed after the base part, which is TempSizeOfResult bytes long;
			// the call writes the combined byte count back into the same variable.
			if(ap is IRTGAcqParams)
				RTG.ParseReturnData(result, data, Offset, (IRTGAcqParams)ap, TempSizeOfResult, out TempSizeOfResult);
			
			// let the outside world know how many bytes were read
			SizeOfResult = TempSizeOfResult;
		}
		//-------------------------------------------------------------------------------
		public int DMASize(AcqParams_AL8xGT ap, int numTriggers)
		{
			// A public wrapper over the protected CalcDMASize.
			return CalcDMASize(ap, numTriggers);
		}
	}
}
