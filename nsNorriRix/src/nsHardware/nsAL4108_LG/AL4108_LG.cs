/*
 * Extends the AL4108 board with linear-gate peak detectors, using HW_4108_LG hardware that is
 * stored in both its own typed field and the inherited one. When programming, the base section is
 * written first, every detector slot is disabled, and then each configured detector is written
 * through ProgramLGPD. When parsing, the base result comes first; each enabled detector then
 * consumes 20 more bytes and fills the first disabled gate in the result.
 */
namespace nsNorriRix.nsHardware.nsAL4108_LG
{
    using nsNorriRix.nsHardware.nsAL4108;
    public class AL4108_LG : AL4108
	{
		public HW_4108_LG AL4108_LG_hardware;

		public AL4108_LG(long BoardNumber): this(BoardNumber,true){}
		public AL4108_LG(long BoardNumber, bool LoadRBF):base(BoardNumber,LoadRBF){}

		override protected void CreateHardware(long BoardNumber,bool LoadRBF)
		{
			AL4108_LG_hardware = new HW_4108_LG(BoardNumber,LoadRBF);
			hardware = AL4108_LG_hardware;
		}

		public override string BoardType
		{get{return("AL4108_LG");}}

		/// <summary>
		/// Detector numbers 0 to 5 set a reference register from GPRS8 to GPRS13, and any other
		/// number sets none. The WDG offset, length and NA values read on entry are written back on
		/// exit, so they end as they were before the call.
		/// </summary>
		private void ProgramLGPD(int PDNum, LG_GateSetup Lg, AcqParams_AL4108_LG Ap)
		{
			uint oldOff = hardware.FPGA.WDGOFF;
			uint OldLen = hardware.FPGA.WDGLEN;
			uint oldNA = hardware.FPGA.WDGNA;

			switch(PDNum)
			{
				case 0:
					hardware.FPGA.GPRS8 = (byte)Ap.LG_Processing.LG_PeakDetector[PDNum].Reference;
					break;
				case 1:
					hardware.FPGA.GPRS9  = (byte)Ap.LG_Processing.LG_PeakDetector[PDNum].Reference;
					break;
				case 2:
					hardware.FPGA.GPRS10 = (byte)Ap.LG_Processing.LG_PeakDetector[PDNum].Reference;
					break;
				case 3:
					hardware.FPGA.GPRS11 = (byte)Ap.LG_Processing.LG_PeakDetector[PDNum].Reference;
					break;
				case 4:
					hardware.FPGA.GPRS12 = (byte)Ap.LG_Processing.LG_PeakDetector[PDNum].Reference;
					break;
				case 5:
					hardware.FPGA.GPRS13 = (byte)Ap.LG_Processing.LG_PeakDetector[PDNum].Reference;
					break;
			}

			// The register receives one less than the configured offset, so an Offset of 100 is
			// written as 99.
			hardware.FPGA.PDOFF		= (uint)(Lg.Offset-1);
			hardware.FPGA.PDGLEN		= (uint)Lg.Length;
			hardware.FPGA.PDTHRES		= (ushort)Lg.Threshold;
			hardware.FPGA.PDMODEABS	= (byte)(Lg.Absmode?1:0);
			hardware.FPGA.PDMODEEN	= (byte)(Lg.Enable?1:0);
			hardware.FPGA.PDCHAN		= Lg.Channel;

			AL4108_LG_hardware.AL4108_LG_FPGA.LG_ENCLOGIC		= (byte)(Lg.encoderLogic? 1:0);

			// Each detector owns two consecutive slots after the NGPR gate slots: the even slot
			// follows the gate settings and the odd slot follows the increment. For example, with
			// NGPR 4, detector 1 uses slots 6 and 7.
			hardware.FPGA.PDTRANS		= (byte)(hardware.FPGA.NGPR+PDNum*2);
			hardware.FPGA.PDOFF		= Lg.increment;
			hardware.FPGA.PDGLEN		= Lg.increment>>31;
			hardware.FPGA.PDTRANS		= (byte)(hardware.FPGA.NGPR+PDNum*2+1);

			hardware.FPGA.WDGOFF		= oldOff;
			hardware.FPGA.WDGLEN		= OldLen;
			hardware.FPGA.WDGNA		= oldNA;
		}

		override protected void ProgramProcessingSection(AcqParams_AL4108 ap)
		{
			base.ProgramProcessingSection(ap);

			AcqParams_AL4108_LG Ap = (AcqParams_AL4108_LG)ap;
			int nGates = hardware.FPGA.NGPR;

			// Writing enable 0 to the first slot of each of the NSPR detectors disables those that
			// LG_PeakDetector does not reprogram.
			hardware.FPGA.PDMODEEN = 0;
			for(int i = 0;i< hardware.FPGA.NSPR;i++)
				hardware.FPGA.PDTRANS=(byte)(nGates+i*2);

			for(int i=0;i<Ap.LG_Processing.LG_PeakDetector.Length;i++)
			{
				LG_GateSetup lg = Ap.LG_Processing.LG_PeakDetector[i].LinearGate;
				ProgramLGPD(i,lg,Ap);
			}
		}
		/// <summary>
		/// Detector data begins at Offset plus the size the base parser consumed; each enabled
		/// detector adds 20 bytes, and disabled ones add none. For example, a base size of 40 with
		/// two enabled detectors gives a SizeOfResult of 80.
		/// </summary>
		override protected Result ParseReturnData(byte[] data, int Offset, AcqParams_AL4108 ap, out int SizeOfResult)
		{
			int size = 0;
			Result r = base.ParseReturnData (data, Offset,ap, out size);
			int total = size;
			int extra = ap.isExtraStartSamples_SR;
			AcqParams_AL4108_LG Ap = (AcqParams_AL4108_LG)ap;

			for(int i=0;i<Ap.LG_Processing.LG_PeakDetector.Length;i++)
			{
				if(Ap.LG_Processing.LG_PeakDetector[i].LinearGate.Enable)
				{
					uint[] array = new uint[5];
					int j;
					// Five little-endian words: the bytes 01 00 00 00 give 1.
					for(j=0;j<5;j++)
						array[j] = ((uint)data[total+j*4+3+Offset]<<24)
							+((uint)data[total+j*4+2+Offset]<<16)
							+((uint)data[total+j*4+1+Offset]<<8)
							+(uint)data[total+j*4+Offset];
					HWGateResult LGR = new HWGateResult(array);
				
					LGR.Enabled = true;
					LG_GateSetup Lg = Ap.LG_Processing.LG_PeakDetector[i].LinearGate;
					ProcessingSetup pu = Ap.Processing;

					LGR.Name = Lg.GateName;
					int chan = Lg.Channel;

					int ToF = 0;
					// An FSF reference takes its follower's found TOF. Otherwise, for FSF2 and
					// FSF4, a follower with Reference 0 chains off the previous follower (its
					// found TOF, or else its offset) plus its own offset; other cases use the
					// follower's configured offset, and any other reference gives 0.
					switch(Ap.LG_Processing.LG_PeakDetector[i].Reference)
					{
						case eReference.FSF1:
							if(r.Followers[0].Found)
								ToF = r.Followers[0].TOF;
							else
								ToF = pu.Followers[0].Offset;
							break;
						case eReference.FSF2:
							if(r.Followers[1].Found)
								ToF = r.Followers[1].TOF;
							else
								if(pu.Followers[1].Reference == 0)
								if(r.Followers[0].Found)
								ToF = r.Followers[0].TOF+pu.Followers[1].Offset;
							else
								ToF = pu.Followers[0].Offset+pu.Followers[1].Offset;
							else
								ToF = pu.Followers[1].Offset;
							break;
						case eReference.FSF3:
							if(r.Followers[2].Found)
								ToF = r.Followers[2].TOF;
							else
								ToF = pu.Followers[2].Offset;
							break;
						case eReference.FSF4:
							if(r.Followers[3].Found)
								ToF = r.Followers[3].TOF;
							else
								if(pu.Followers[3].Reference == 0)
								if(r.Followers[2].Found)
								ToF = r.Followers[2].TOF+pu.Followers[3].Offset;
							else
								ToF = pu.Followers[2].Offset+pu.Followers[3].Offset;
							else
								ToF = pu.Followers[3].Offset;
							break;
						default:
							ToF = 0;
							break;
					}

					// Example: Offset 100, ToF 250 and NegativeOffsetDelay 10 give a Start of 340.
					LGR.Start = Lg.Offset+ToF - pu.NegativeOffsetDelay;
					LGR.Length = Lg.Length;
					LGR.Threshold = Lg.Threshold;
					LGR.ConsiderThreshold=Lg.ConsiderThreshold;

					// Times greater than extra have the extra start samples subtracted; times at
					// or below extra are kept as they are.
					if(LGR.TOFRE > extra) LGR.TOFRE-=extra;
					if(LGR.TOFFE > extra) LGR.TOFFE-=extra;
					if(LGR.TOFPP > extra) LGR.TOFPP-=extra;
					if(LGR.TOFNP > extra) LGR.TOFNP-=extra;

					// The result fills the first disabled gate; if every gate is enabled, it is
					// not stored.
					for(int k=0;k<r.Gates.Length;k++)
						if(r.Gates[k].Enabled == false)
						{
							r.Gates[k]=LGR;
							break;
						}

					total+=20;
				}
			}

			SizeOfResult = total;
			return r;
		}
	}
}
