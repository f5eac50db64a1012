/*
 * Drives a two-wire serial bus by toggling a clock register and a data-drive register and sampling
 * a data-read register, with a short pause after every register write. send_cmd runs one byte
 * transfer, framed by an optional start and stop, and Data holds the byte to send or the byte
 * received. busIDLE records whether a start is still open, so the first command after construction
 * or a stop must carry START.
 */
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Summary description for I2C_Memory.
	/// </summary>
	internal class I2C_Memory : II2C
	{
        private const byte CMD_READ = 1;
        private const byte CMD_NE = 2;
        private const byte CMD_STOP = 4;
        private const byte CMD_START = 8;

        private IRegister Data_R;
        private IRegister Clk_W;
        private IRegister Drive_W;

        /// <summary>
        /// Shifted out MSB first by a write command, then overwritten with the byte assembled by a
        /// read command.
        /// </summary>
        private byte PhantomData;

        private bool busIDLE;

        public I2C_Memory(IRegister Data_R, IRegister Clk_W, IRegister Drive_W)
		{
            this.Data_R = Data_R;
            this.Clk_W = Clk_W;
            this.Drive_W = Drive_W;
            busIDLE = true;

            // Both outputs are set to the levels MakeStop leaves them at, so the bus matches the
            // idle state that busIDLE claims.
            Clk_W.Set(0);
            delay();

            Drive_W.Set(0);
        }

        public byte Data
        {
            get
            {
                return PhantomData;
            }
            set
            {
                PhantomData = value;
            }
        }

        private void delay()
        {
            // 20 ticks is 2 microseconds, and Thread.Sleep truncates a TimeSpan to whole
            // milliseconds, so each call only yields the rest of the thread's time slice.
            System.TimeSpan delay = new System.TimeSpan(20);
            System.Threading.Thread.Sleep(delay);
            return;
        }

        private void MakeStart()
        {
            Drive_W.Set(0);
            delay();

            Clk_W.Set(0);
            delay();

            // Data bits change Drive_W only while Clk_W is 1; changing it here while Clk_W is 0 is
            // what sets a start apart, and MakeStop makes the opposite change.
            Drive_W.Set(1);
            busIDLE = false;
            delay();

            Clk_W.Set(1);
            delay();
        }
         private void MakeStop()
        {
            Clk_W.Set(1);
            delay();

            Drive_W.Set(1);
            delay();

            Clk_W.Set(0);
            delay();

            Drive_W.Set(0);
            delay();

             busIDLE = true;
        }

        public bool send_cmd(byte command)
        {
            bool NAload=false;

            // Make sure that bus is ready for command
            if (busIDLE)
            {
                // On an idle bus the command must include START and must not be a read:
                // CMD_START|CMD_STOP (12) passes, but CMD_READ|CMD_START (9) throws.
                if (((command & CMD_READ) != 0) || ((command & CMD_START) == 0))
                    throw new exI2C("Command without START or READ_CMD on IDLE bus.");
            }

            // Start Bus
            if ((command & CMD_START) != 0)
                MakeStart();

            // Data Out
            if ((command & CMD_READ) != 0)
            {
                PhantomData=0;
                Drive_W.Set(0);
                delay();
                for (int j=7;j>=0;j--)
                {
                    Clk_W.Set(0);
                    delay();

                    if (Data_R.Get()!=0)
                        PhantomData|=(byte)(1<<j);

                    Clk_W.Set(1);
                    delay();
                }

            }
            else
            {
                // Data In
                for (int j=7;j>=0;j--)
                {
                    // Bits are written inverted: a 1 bit sets Drive_W to 0 and a 0 bit sets it to
                    // 1.
                    Drive_W.Set( (uint) ((PhantomData &  (1<<j) )!=0 ? 0:1));
                    delay();

                    Clk_W.Set(0);
                    delay();
                    Clk_W.Set(1);
                    delay();
                }
            }

            // Set NE
            if ((command & CMD_NE)!=0)
                Drive_W.Set(1);
            else
                Drive_W.Set(0);
            delay();

            // Ninth clock: Drive_W follows CMD_NE, and the result is true when Data_R reads 0
            // while Clk_W is 0.
            Clk_W.Set(0);
            delay();

            NAload=(Data_R.Get()==0);

            Clk_W.Set(1);
            delay();

            // Make Stop
            if ((command & CMD_STOP)!=0)
                MakeStop();
            
            return NAload;
        }
    }
}
