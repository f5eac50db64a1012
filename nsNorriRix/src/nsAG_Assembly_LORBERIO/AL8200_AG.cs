/*
 * Specialises the AL8200 board driver for the analogue-gate hardware. CreateHardware builds an
 * HW_8200_AG and points all three hardware references at it. ProgramProcessingSection runs the
 * base processing setup first, then writes the analogue FSF gate, both analogue gates and the
 * rectification and binary-mode options from an AcqParams_AL8200_AG into the AG FPGA registers.
 * Encoder programming is overridden with an empty body.
 */
using System;

using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL212;
using nsNorriRix.nsHardware.nsAL8200;

using nsAG_Assembly;

namespace nsAG_Assembly_LORBERIO
{
	public class AL8200_AG : nsNorriRix.nsHardware.nsAL8200.AL8200
	{       
        /// <summary>
        /// Offsets added to a gate start before it is written: STARTFSFOFFSET for the FSF gate,
        /// SFSFCORRECT for gates that follow the FSF, STARTOFFSET for gates that do not.
        /// </summary>
        const int STARTOFFSET = 23;
        const int STARTFSFOFFSET = 33;
        const int SFSFCORRECT = 12;

		public HW_8200_AG	hardware_8200_AG;

		public AL8200_AG() : this(0)
		{
		}

		public AL8200_AG(long BoardNumber) : this(BoardNumber, true)
		{
		}

		public AL8200_AG(long BoardNumber, bool LoadRBF) : base(BoardNumber, LoadRBF)
		{
		}

        /// <summary>
        /// hardware_8200_AG gives access to the AG-specific FPGA, while AL8200_hardware and
        /// hardware serve base-class code; all three refer to one object. The rate argument is not
        /// used.
        /// </summary>
        protected override void CreateHardware(long BoardNumber, bool LoadRBF, nsNorriRix.nsHardware.nsAL212.eBaseRate_AL212 rate)
		{
			hardware_8200_AG = new HW_8200_AG(BoardNumber, LoadRBF);
            AL8200_hardware = hardware_8200_AG;
            hardware = AL8200_hardware;
		}

		public override string BoardType
		{
			get{return "AL8200_AG";}
		}

        /// <summary>
        /// Packs a per-gate scale word. lenPerVal spreads 0xFF00 over Len-1 steps, and scale is
        /// floor(log2(lenPerVal)) - 7, so adjust lands in 128..255. The top byte holds scale + 10
        /// and bits 16-23 hold adjust. Example: Len 256 gives lenPerVal 256, scale 1, top byte 11
        /// and adjust 128, so the result is 0x0B800000.
        /// </summary>
        private uint CalcTOFScale(int Len)
        {
            double lenPerVal = (double)(0xFF00) / (Len - 1);
            int scale = (int)Math.Floor(Math.Log(lenPerVal, 2) - 7);
            int round = scale + 10;
            int adjust = (int)Math.Floor(lenPerVal / Math.Pow(2, scale));
            uint ret = (uint)((round << 24) | (adjust << 16));

            return ret;
        }

		protected override void ProgramProcessingSection(nsNorriRix.nsHardware.AcqParams_AL212 ap)
		{
            base.ProgramProcessingSection(ap);

            // The three waveform-gate registers are captured after the base setup and written back
            // at the end, so they finish with the values the base programmed.
            uint off = hardware.FPGA.WDGOFF;
            uint len = hardware.FPGA.WDGLEN;
            uint na = hardware.FPGA.WDGNA;
            
            // Throws InvalidCastException unless the caller passed an AcqParams_AL8200_AG.
            AcqParams_AL8200_AG ap_8200 = (AcqParams_AL8200_AG)(object)ap;

            FPGA_8200_AG AG_FPGA = hardware_8200_AG.AL8200_FPGA_AG;

            AG_FPGA.FOLAGOFF = (uint)(ap_8200.AnalogueFSF.gateStart + STARTFSFOFFSET);
            AG_FPGA.FOLAGLEN = (uint)ap_8200.AnalogueFSF.gateLength;
            AG_FPGA.FOLAGTHRES = (ushort)ap_8200.AnalogueFSF.threshold;
            
            AG_GateSetup AGGS = ap_8200.AnalogueGates[0];
            AG_FPGA.AG0_ENABLE = (byte)(AGGS.enable ? 3 : 1); // 1 if not enabled | 3 for 54Mhz mode enabled
            AG_FPGA.AG0_LENGTH = (uint)AGGS.gateLength;
            AG_FPGA.AG0_SCALE = CalcTOFScale(AGGS.gateLength);

            // A gate that follows the FSF gets SFSFCORRECT and the follow flag; any other gate
            // gets STARTOFFSET. Example: gateStart 100 is written as 112 when following and 123
            // when not.
            if (AGGS.followFSF)
            {
                AG_FPGA.AG0_FOLLOW = 1;
                AG_FPGA.AG0_START = (uint)(AGGS.gateStart + SFSFCORRECT);
            }
            else
            {
                AG_FPGA.AG0_FOLLOW = 0;
                AG_FPGA.AG0_START = (uint)(AGGS.gateStart + STARTOFFSET);
            }

            // Gate 1 goes through the same steps into its own register set.
            AGGS = ap_8200.AnalogueGates[1];
            AG_FPGA.AG1_ENABLE = (byte)(AGGS.enable ? 3 : 1);
            AG_FPGA.AG1_LENGTH = (uint)AGGS.gateLength;
            AG_FPGA.AG1_SCALE = CalcTOFScale(AGGS.gateLength);
            if (AGGS.followFSF)
            {
                AG_FPGA.AG1_FOLLOW = 1;
                AG_FPGA.AG1_START = (uint)(AGGS.gateStart + SFSFCORRECT);
            }
            else
            {
                AG_FPGA.AG1_FOLLOW = 0;
                AG_FPGA.AG1_START = (uint)(AGGS.gateStart + STARTOFFSET);
            }

            // The enum values are written as their underlying numbers cast to byte.
            AG_FPGA.AG_AGRECTIFICATION = (byte)ap_8200.AGRectification;
            AG_FPGA.AG_WFRECTIFICATION = (byte)ap_8200.WFRectification;
            AG_FPGA.AG_WFBINARYMODE = (byte)(ap_8200.WaveformBinaryMode ? 1 : 0);

            hardware.FPGA.WDGOFF = off;
            hardware.FPGA.WDGLEN = len;
            hardware.FPGA.WDGNA = na;
		}

		/// <summary>
		/// Empty, so this board writes no encoder parameters here.
		/// </summary>
		protected override void ProgramEncoderParams(nsNorriRix.nsHardware.AcqParams_AL212 ap)
		{
		}
	}
}
