/*
 * Opens a board and builds its hardware subsystems in a fixed order. The FPGA object comes first,
 * then the user EEPROM read through it, then the feature map and PCB revision taken from the
 * EEPROM data, then a customer-number check, and last the three DACs bound to the FPGA's DAC
 * registers. Subclasses swap in their own FPGA type by overriding CreateFPGA and can add a
 * customer check by overriding CheckCustomerNumber. ReadTestAD starts a conversion on the test A/D
 * through FPGA registers and scales the raw count. DACS_1G wraps three Max504 DACs, indexed by
 * number or by name, and waits out their settle time.
 */
using System;
using nsNorriRix.nsHardware.SupportHW;
using System.Threading;

namespace nsNorriRix.nsHardware.nsAL1G
{
    /// <summary>
    /// Base HW class for AL1G and AL2G (125 MHz A/D),
    /// class defines HW subsystems, but does not define FPGA instructions.
    /// </summary>
    public class HW_1G
    {
        /// <summary>
        /// Interface to the User EEPROM
        /// </summary>
        public EEPROM_93CS56 userEEPROM;

        /// <summary>
        /// Interface to the board DAC's
        /// </summary> 
        public DACS_1G dacs;

        /// <summary>
        /// Interface to the FPGA, defines FPGA instructions
        /// </summary>
        public FPGA_1G FPGA;

        /// <summary>
        /// ALFeatureMap instance for board constructed from UserEEPROM -
        /// Values indicate what features this instance supports
        /// </summary>
        public ALFeatureMap featureMap;

        /// <summary>
        /// Leaves LoadRBF false.
        /// </summary>
        public HW_1G(long BoardNumber)
            : this(BoardNumber, false)
        {
        }

        public HW_1G(long BoardNumber, bool LoadRBF)
        {
            try
            {
                // CreateFPGA runs first because the EEPROM, the feature map and the DACs are all
                // reached through FPGA.
                CreateFPGA(BoardNumber, LoadRBF);

                userEEPROM = new EEPROM_93CS56(FPGA);

                featureMap = new ALFeatureMap(userEEPROM.Data);

                // Both the feature map and PCBREV come from the EEPROM contents, with byte 9 taken
                // as the PCB revision.
                FPGA.PCBREV = userEEPROM.Data[9];

                // A false result from the virtual check stops construction before the DACs are
                // created; the base version always passes.
                if (!CheckCustomerNumber())
                    throw new exHardware("The Customer Number is invalid for this Board.");

                dacs = new DACS_1G(FPGA.RegDac1, FPGA.RegDac2, FPGA.RegDac3);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Called from the base constructor, so an override must assign FPGA itself; HW_81G_LG does
        /// this with its own FPGA type.
        /// </summary>
        protected virtual void CreateFPGA(long BoardNumber, bool LoadRBF)
        {
            FPGA = new FPGA_1G(BoardNumber, LoadRBF);
        }

        public double ReadTestAD(int channel)
        {
            // Scale factors for channels 0 to 14. Channel 15 has no entry and uses its own scale
            // and offset below.
            double[] R1 = new double[15] { 10.00, 4.210, 3.210, 2.000, 1, 1, 3.210, 1, 2.000, 3.210, 3.210, 10.00, 1.10, 2.000, 4.210 };

            if (channel > 15)
                throw new exHardware("Invalid Test A/D Channel Number");

            // Writing the channel number to ADCMD starts the conversion. The loop then spins while
            // ADS reads 1 and throws after more than a million polls.
            FPGA.ADCMD = (byte)channel;
            double TestADs;
            int Timeout = 0;

            while (FPGA.ADS == 1)
            {
                Timeout++;
                if (Timeout > 1e6)
                    throw new exHardware("Timeout Waiting for Test A/D");
            }

            // The raw count is divided by 2048, then multiplied by 2.5 and by the channel's
            // factor; for example, ADRD 1024 on channel 0 gives 1024/2048*2.5*10 = 12.5.
            if (channel != 15)
                TestADs = FPGA.ADRD / 2048.0 * 2.5 * R1[channel];
            else
                TestADs = FPGA.ADRD / 2048.0 * 2.5 * 135.75 + 27.0;

            return TestADs;
        }

        public class DACS_1G
        {
            public DACS_1G(IRegDAC RegDac1, IRegDAC RegDac2, IRegDAC RegDac3)
            {
                // Indexes 0, 1 and 2 match RegDac1 to RegDac3 and the names Offset, Gain and
                // ThresholdTrigRef used by the string indexer. Every DAC is powered up before use.
                adacs = new IDAC[3];
                adacs[0] = new Max504(ref RegDac1);
                adacs[1] = new Max504(ref RegDac2);
                adacs[2] = new Max504(ref RegDac3);

                foreach (IDAC d in adacs)
                    d.PowerUp();
            }

            /// <summary>
            /// Sleeps once for the largest pending SettleTime of the three DACs, built as a
            /// TimeSpan of that value times 10 ticks of 100 ns, so a value of 500 gives 5000 ticks.
            /// Each SettleTime is reset to 0, so a second call with no new writes returns at once.
            /// </summary>
            public void WaitForDACSettle()
            {
                int Slowest = 0;
                foreach (IDAC d in adacs)
                {
                    if (d.SettleTime > Slowest)
                        Slowest = d.SettleTime;
                    d.SettleTime = 0;
                }

                if (Slowest > 0)
                {
                    TimeSpan t = new TimeSpan(Slowest * 10L);
                    Thread.Sleep(t);
                }
            }

            IDAC[] adacs;

            public int MaxValue(byte chan)
            {
                // Channels above 2 throw exInvalidChannel; since byte cannot be negative, 0 to 2
                // are the only accepted values.
                if (chan > 2)
                    throw new exInvalidChannel(chan);

                return adacs[chan].MaxValue;
            }

            public int MinValue(byte chan)
            {
                if (chan > 2)
                    throw new exInvalidChannel(chan);

                return adacs[chan].MinValue;
            }

            public void SetDAC(byte chan, ushort value)
            {
                if (chan > 2)
                    throw new exInvalidChannel(chan);

                // Each Max504 is reached through its own index 0.
                adacs[chan][0] = value;
            }

            public ushort ReadDAC(byte chan)
            {
                if (chan > 2)
                    throw new exInvalidChannel(chan);

                return adacs[chan][0];
            }

            public ushort this[byte index]
            {
                get { return ReadDAC(index); }
                set { SetDAC(index, value); }
            }

            /// <summary>
            /// Names are matched case-sensitively, and any other string throws exDACException on
            /// both get and set.
            /// </summary>
            public ushort this[string sindex]
            {
                get
                {
                    ushort d = 0;
                    switch (sindex)
                    {
                        case "Offset":
                            d = ReadDAC(0);
                            break;
                        case "Gain":
                            d = ReadDAC(1);
                            break;
                        case "ThresholdTrigRef":
                            d = ReadDAC(2);
                            break;
                        default:
                            throw new exDACException("Invalid DAC Name");
                    }
                    return d;
                }

                set
                {
                    switch (sindex)
                    {
                        case "Offset":
                            SetDAC(0, value);
                            break;
                        case "Gain":
                            SetDAC(1, value);
                            break;
                        case "ThresholdTrigRef":
                            SetDAC(2, value);
                            break;
                        default:
                            throw new exDACException("Invalid DAC Name");
                    }
                }
            }

        }

        public void WaitForDACSettle()
        {
            dacs.WaitForDACSettle();
        }

        /// <summary>
        /// Base boards accept every customer number; a subclass may override this to reject a
        /// board.
        /// </summary>
        protected virtual bool CheckCustomerNumber()
        {
            return true;
        }

    }
}
