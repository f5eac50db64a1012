/*
 * Runs the AL4108 board in averaging mode and streams its data by DMA. CreateHardware supplies a
 * HW_4108_C, so the typed field and the base hardware field refer to one object. StartCollection
 * halts and clears the FPGA before programming. CollectStreamData runs the DMA on the calling
 * thread. On the first call, a background thread also waits for an interrupt bit and then arms
 * acquisition.
 */
using nsNorriRix.nsAPI;

namespace nsNorriRix.nsHardware.nsAL4108
{
    public class AL4108_C : AL4108
    {
        public HW_4108_C AL4108_C_hardware;

        /// <summary>
        /// Uses board 0 and loads the RBF image.
        /// </summary>
        public AL4108_C() : this(0, true)
        {
        }

        public AL4108_C(long BoardNumber) : this(BoardNumber, true)
        {
        }

        public AL4108_C(long BoardNumber, bool LoadRBF)
            : base(BoardNumber, LoadRBF)
        {
        }

        protected override void CreateHardware(long BoardNumber, bool LoadRBF)
        {
            // Both fields get the same object, so base-class code and the averaging-specific
            // registers act on one board.
            AL4108_C_hardware = new HW_4108_C(BoardNumber, LoadRBF);
            this.hardware = AL4108_C_hardware;
        }

        public override string BoardType
        {
            get
            {
                return "AL4108_C";
            }
        }

        protected override void ProgramAcqParams(AcqParams_AL4108 ap)
        {
            // Setup Averaging
            base.ProgramAcqParams(ap);
            // Written after the base programming, so it is the last AMODE write in this sequence.
            AL4108_C_hardware.AL4108_FPGA_C.AMODE = 0x10;	//Averaging
        }

        public override AcqParams_AL4108 StartCollection(AcqParams_AL4108 ap)
        {
            // Perform basic checks  
            AcqParams_AL4108 ap2 = this.validate(ap);

            // Clears TRANSFERCNT, AENABLE and GENABLE, and pulses GENCLR and FIFOCLR high then
            // low. It then writes 1 to the overflow flags before reprogramming.
            hardware.FPGA.TRANSFERCNT = 0;
            hardware.FPGA.AENABLE = 0;
            hardware.FPGA.GENABLE = 0;
            hardware.FPGA.GENCLR = 1;
            hardware.FPGA.GENCLR = 0;
            hardware.FPGA.FIFOCLR = 1;
            hardware.FPGA.FIFOCLR = 0;
            hardware.FPGA.FOVERRUN = 1;
            hardware.FPGA.AOFOVERFLOW = 1;
            hardware.FPGA.DMAABORT = 0;

            // Program the board
            this.ProgramAcqParams(ap2);

            // Clear out the trigger counter
            ap2.ProcessedTriggers = 0;

            hardware.FPGA.LED1 = 1;
            // A TimeSpan of 50 ticks.
            System.TimeSpan duration = new System.TimeSpan(50);
            System.Threading.Thread.Sleep(duration);
            return ap2;
        }

        public void CollectStreamData(byte[] data, int Amount, bool FirstCall)
        {
            // For example, Amount 4096 sets 1024.
            hardware.FPGA.MAXDMATFERCNT = Amount / 4;

            System.Threading.Thread dt = null;
            // Only the first call starts the arming thread; later calls just transfer.
            if (FirstCall)
            {
                dt = new System.Threading.Thread(this.Arm);
                dt.IsBackground = true;
                dt.Start();
            }

            try
            {
                // This statement performs the hardware DMA transfer and waits for
                // completion.

                hardware.FPGA.DoDMATransferWithSize(data, Amount);
            }
            catch
            {
                // Any DMA failure becomes exDMATimeout carrying a register dump; the arming thread
                // is not joined on this path.
                throw new exDMATimeout("\n" + hardware.FPGA.DumpRegs(true));
            }

            if (dt != null)
                dt.Join();
        }

        public bool Overflow
        {
            get
            {
                if (AL4108_C_hardware.AL4108_FPGA_C.AOFOVERFLOW != 0) return true;
                else return false;
            }
        }

        /// <summary>
        /// Polls PLX byte 168 every millisecond until bit 0 is set, with no timeout. It then sets
        /// GENABLE and AENABLE and issues a software trigger.
        /// </summary>
        private void Arm()
        {
            byte ints;

            ints = hardware.FPGA.P.PLXReadByte(168);
            while ((ints & 0x01) == 0)
            {
                System.Threading.Thread.Sleep(1);
                ints = hardware.FPGA.P.PLXReadByte(168);
            }
            hardware.FPGA.GENABLE = 1;
            hardware.FPGA.AENABLE = 1;
            this.IssueSoftwareTrigger();
        }
    }
}
