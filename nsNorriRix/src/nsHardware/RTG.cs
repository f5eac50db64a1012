/*
 * Programs the real-time gate (RTG) peak detectors and decodes their results. ProgramRegisters
 * stops the peak detector, writes each gate's threshold table and gate registers through transfer
 * indices, grows the DMA result size by 20 bytes per enabled gate, and restarts the detector.
 * ParseReturnData reads 20 bytes per enabled gate back in the same gate order, so both methods
 * need the same set of enabled gates.
 */
namespace nsNorriRix.nsHardware
{
	using System;

	public class RTG
	{
	    private IRTGRegisters regs;

		public  RTG(IRTGRegisters regs)
		{
			this.regs = regs;
		}

		public void ProgramRegisters(IRTGAcqParams a)
		{
			regs.PDENABLE = 0; // stop peak detector

			// RTG transfer indices follow the ordinary peak detectors: with 3 of them, gate 0 uses
			// 3 and 4 and gate 1 uses 5 and 6.
			int Idx = a.RTG_Processing.PeakDetectors.Length; // used to calcuate couneters registers pointer
	
			int RTGResSize = 0;
			
			for (int i = 0; i < a.RTG_Processing.RTG_PeakDetectors.Length; i++)
			{
				if(a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Enable)
				{
					//add gate result size as needed by PDGLEN bits
					RTGResSize += 20; // RTG is 5 unit32 for each gate size

					// Index 0 sets RTGREF0; every other index sets RTGREF1.
					if(i==0)
						regs.RTGREF0 = (uint)a.RTG_Processing.RTG_PeakDetectors[i].Reference;
					else
						regs.RTGREF1 = (uint)a.RTG_Processing.RTG_PeakDetectors[i].Reference;
			
					// Fills a 128-entry table in which entry j is the gate's fraction times j
					// times 256; for example, ThresholdA 0.5 at j 10 gives 1280. Each entry is
					// written with the transfer index one above the gate's own.
					for (ushort j = 0; j < 128; j++)
					{
						regs.THRESH1 = (ushort)(a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.ThresholdA * j * 256);
						regs.THRESH2 = (ushort)(a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.ThresholdB * j * 256);
						regs.THRESH3 = (ushort)(a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.ThresholdC * -j * 256);
						regs.PDTRANS = (byte)(Idx + 1 + i * 2);
					}

					regs.PDOFF = (uint)(a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Offset - 1);
					regs.PDGLEN = (uint)a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Length;
					regs.PDTHRES = (ushort)(a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Threshold);
					regs.PDMODEEN = (byte) (a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Enable ? 1 : 0);
					regs.PDCHAN = a.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Channel;

					// Writing the gate's own transfer index last follows the gate register writes
					// above.
					regs.PDTRANS = (byte)(Idx + i * 2);
				}
				else
				{
					// A disabled gate gets its mode cleared and adds nothing to the result size.
					regs.PDMODEEN = 0;
					regs.PDTRANS = (byte)(Idx + i * 2);
				}
			}

			// Adds to the caller's DMAResultSize rather than setting it.
			a.DMAResultSize += RTGResSize; // Add result size needed by RTG gates

			regs.PDENABLE = 1; // start peak detector
		}

		/// <summary>
		/// r must be a Result_RTG whenever any gate is enabled, or ApplicationException is thrown.
		/// Results land in RTGGates at the detector's own index, so a disabled gate's slot is left
		/// untouched. Each gate's five words are read little-endian from Index + Offset.
		/// </summary>
		public Result ParseReturnData(Result r, byte [] data, int Offset,
			object AcqParam, int Index, out int SizeOfResult)
		{
			int ResultOffset = 0; // Result Array index offset due to RTG gates
			
			AcqParams a = AcqParam as AcqParams;
			IRTGAcqParams irtgparams = AcqParam as IRTGAcqParams;
			
			if(irtgparams != null)
			{
				for (int i = 0; i < irtgparams.RTG_Processing.RTG_PeakDetectors.Length; i++)
				{
					if(irtgparams.RTG_Processing.RTG_PeakDetectors[i].RTGGate.Enable)
					{
						RTG_GateSetup g = irtgparams.RTG_Processing.RTG_PeakDetectors[i].RTGGate;

						Result_RTG R_RTG = r as Result_RTG;
						if(R_RTG != null)
						{
							uint [] regs = new uint [5];
							
							// convert 20 bytes to standard 5 uint32
							for (int j = 0; j < 5; j++)
								regs [j] = ((uint)data [Index + (j * 4) + 3 + Offset] << 24) 
									+ ((uint)data [Index + (j * 4) + 2 + Offset] << 16)
									+ ((uint)data [Index + (j * 4) + 1 + Offset] << 8)
									+ ((uint)data [Index + (j * 4) + 0 + Offset]);

							R_RTG.RTGGates [i] = new RTGGateResult(regs);
							R_RTG.RTGGates [i].Name = g.GateName;
							R_RTG.RTGGates [i].Enabled = g.Enable;
							
							// A gate referenced to FSF1 is placed from the first follower: its
							// measured TOF if found, otherwise the configured follower offset,
							// minus the negative offset delay. Example: offset 100, TOF 40 and
							// delay 10 give Start 130. Other references use the raw offset.
							int FSFTOF = 0;
							int NOD = 0;
							ProcessingSetup P = a != null ? a.Processing : null;
							if(irtgparams.RTG_Processing.RTG_PeakDetectors[i].Reference == eReference.FSF1)
							{
								NOD = P.NegativeOffsetDelay;
								if(r.Followers [ 0].Found)
									FSFTOF = r.Followers [ 0].TOF;
								else
									FSFTOF = P.Followers [ 0].Offset;
							}
							else // Assume WFO
							{
								NOD = 0;
							}
							
							R_RTG.RTGGates [i].Start = g.Offset + FSFTOF - NOD;
							
							R_RTG.RTGGates [i].Length = g.Length;
							R_RTG.RTGGates [i].Threshold = g.Threshold;
							R_RTG.RTGGates [i].ConsiderThreshold = g.ConsiderThreshold;
							R_RTG.RTGGates [i].ThresholdC = (int)((double)R_RTG.RTGGates [i].APA * g.ThresholdC);
							R_RTG.RTGGates [i].ThresholdA = (int)((double)R_RTG.RTGGates [i].APA * g.ThresholdA);
			 				R_RTG.RTGGates [i].ThresholdB = (int)((double)R_RTG.RTGGates [i].APA * g.ThresholdB);

							// TOFTC, and TOFTA and TOFTB when APF is set, are moved back by the
							// gate length plus 3; without APF the A and B times are zeroed.
							if(R_RTG.RTGGates [i].TOFTC != 0)
								R_RTG.RTGGates [i].TOFTC -= (g.Length + 3);

							if (R_RTG.RTGGates [i].APF)
							{
								R_RTG.RTGGates [i].TOFTA -= (g.Length + 3);
								R_RTG.RTGGates [i].TOFTB -= (g.Length + 3);
							}
							else
							{
								R_RTG.RTGGates [i].TOFTA = 0;
								R_RTG.RTGGates [i].TOFTB = 0;
							}

							// Offset moves to the next 20-byte block; SizeOfResult is Index plus
							// 20 per enabled gate, so Index 64 with two gates gives 104.
							ResultOffset += 20;
							Offset += 20;
						}
						else
							throw new ApplicationException("Invalid Result Type in ParseReturnData");
					}
				}
			}
			SizeOfResult = Index + ResultOffset;
			return r;
		}
	}
}
