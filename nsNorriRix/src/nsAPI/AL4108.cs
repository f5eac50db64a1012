/*
 * Wraps an AL4108 board object behind the IALAPI interface. It reports board identity and
 * capabilities, turns software acquisition parameters into hardware parameters counted in samples,
 * runs blocking or free-running collections, and converts hardware results back into AcqResult
 * objects. The software parameters cover a gate tree with followers and leaf gates, plus trigger,
 * channel and TGC settings. A collection stores the parameters in m_AP, builds m_APHW through
 * AP_To_HW, which sizes the acquisition window from the gate tree, and then assigns followers and
 * peak detectors in SetupPeakDetectors before asking the board for data. Results are either
 * averaged and peak-detected in software or converted directly by AcqResultFromHW, which relies on
 * the master tree and m_APHW built by that same setup.
 */
using System;
using nsNorriRix.nsHardware.nsAL4108;
using nsNorriRix.nsHardware;

namespace nsNorriRix.nsAPI
{
    public class AL4108 : IALAPI
    {
        private delegate nsHardware.Result CollectMultiChannelDataDelegate(nsHardware.AcqParams_AL4108 ap);

        #region Protected Vars

        protected int BoardNumber;
        /// <summary>
        /// The hardware board object. SetNumChannels replaces it with a channel-specific variant,
        /// so hardware parameters built later take their processing caps from whichever board is
        /// current.
        /// </summary>
        public nsHardware.nsAL4108.AL4108 board;
        /// <summary>
        /// Software parameters of the current or last collection. SetParamsFromGateTree writes
        /// derived start values back into this object, so it must already hold the caller's
        /// parameters before AP_To_HW runs.
        /// </summary>
        protected AcqParams_AL4108 m_AP;
        /// <summary>
        /// Hardware parameters derived from m_AP. StartCollection replaces them with the object the
        /// board returns, and the free-running reads and FullWFDownloadLength use whatever is
        /// stored here.
        /// </summary>
        protected nsHardware.AcqParams_AL4108 m_APHW;
        protected GateNode SWGateTree;
        protected bool mFollowerEdgeRising;
        /// <summary>
        /// Set while a blocking or free-running collection is active. CollectAcquisition refuses to
        /// start while it is true; StartCollection does not check it.
        /// </summary>
        protected bool Collecting;
        #endregion

        #region Constructor
        /// <summary>
        /// Uses board number 0.
        /// </summary>
        public AL4108()
            : this(0)
        {
        }

        /// <summary>
        /// Root of the gate tree used for peak-detector setup. SetupPeakDetectors replaces it with
        /// m_AP.GateTree, and AcqResultFromHW reads its followers to name follower results, so
        /// conversion must follow a setup.
        /// </summary>
        protected GateNode master = new GateNode();
        /// <summary>
        /// CreateObjects is virtual, so an override runs here before the body of a derived
        /// constructor has run.
        /// </summary>
        public AL4108(int boardnumber)
        {
            BoardNumber = boardnumber;
            CreateObjects(boardnumber);
        }
        #endregion

        #region IALAPI Members

        /// <summary>
        /// Number of channels the board is configured for (4, 2 or 1). It selects which capability
        /// set GetCapabilities reports.
        /// </summary>
        private int ChannelMode = 4;
        /// <summary>
        /// Base sample rate in MHz used by the divisor and interpolation conversions.
        /// SetNumChannels sets it to 100, 200 or 400 for 4, 2 or 1 channels.
        /// </summary>
        protected int BaseRate = 100;
        private bool _UpdateDigitalIO = true; //Initialize to true for software triggering

        /// <summary>
        /// Creates the default board through its single-argument constructor, then a hardware
        /// parameter object bound to that board's processing caps, and an empty software parameter
        /// set.
        /// </summary>
        protected virtual void CreateObjects(int boardnumber)
        {
            board = new nsHardware.nsAL4108.AL4108((long)BoardNumber);
            m_APHW = new nsHardware.AcqParams_AL4108((nsHardware.SupportHW.IProcessingCaps)board);

            m_AP = new AcqParams_AL4108();
        }
        /// <summary>
        /// Return the BoardTypeID (AL1112, AL42xx (4 Ch), AL42xx (2 Ch), AL44xx (4Ch))
        /// </summary>
        public string BoardType
        {
            get { return board.BoardType; }
        }
        /// <summary>
        /// Return the Serial Number from the 'On Board' EEprom
        /// </summary>
        public int SerialNumber
        {
            get { return board.SerialNumber; }
        }
        /// <summary>
        /// Returns the Version of the 'On Board' EEPROM.
        /// </summary>
        public int FPGAVersion
        {
            get { return board.FPGAVersion; }
        }
        /// <summary>
        /// OEM ID from On Board EEPROM
        /// </summary>
        public int OEMNumber
        {
            get { return board.OEMNumber; }
        }
        /// <summary>
        /// Returns the Subvendor Id from the relevant PCI Bus
        /// </summary>
        public int subVendorID
        {
            get { return board.subVendorID; }
        }
        /// <summary>
        /// Returns the Subsystem Id from the releant PCI Bus
        /// </summary>
        public int subSystemID
        {
            get { return board.subSystemID; }
        }
        /// <summary>
        /// Get a string w/ diagnostics info
        /// </summary>
        public string Diagnostics
        {
            // Builds a header from the board type and the second comma-separated field of the API
            // version's full name, then appends the board's own diagnostics text. At least one
            // comma must be present in FullName or items[1] throws.
            get
            {
                string diagstring = this.BoardType + " API Diagnostics\n";
                diagstring += "------------------\n";

                Version APIver = new Version();
                string[] items = APIver.FullName().Split(new char[] { ',' }, 4);
                diagstring += string.Format("LORBERIO_API{0}\n\n", items[1]);

                diagstring += board.Diagnostics;

                return diagstring;
            }
        }
        /// <summary>
        /// Run's the board BurnIn Test routines
        /// </summary>
        public string DiagnosticsBurnin
        {
            get { return board.DiagnosticsBurnIn; }
        }

        /// <summary>
        /// Returns a stringcontaining a dump of the current FPGA registers.
        /// </summary>
        public string DumpFPGARegs
        {
            get { return board.DumpFPGARegs(); }
        }

        /// <summary>
        /// Returns an object containg board capabilites.
        /// </summary>
        public Capabilities GetCapabilities
        {
            // A new Capabilities object is built on every read, according to the channel mode set
            // by the last SetNumChannels call.
            get
            {
                return MakeCaps(ChannelMode);
            }
        }

        public virtual int BitsPerSample
        {
            get { return 8; }
        }

        public int EncData
        {
            get { return board.hardware.FPGA.ENCDATA; }
        }

        /// <summary>
        /// Gets the appropriate Sample Rate Divisor based on "BaseRate"
        /// </summary>
        /// <param name="sr">requested sample rate</param>
        /// <returns></returns>
        protected int GetSampRateDivisor(double sr)
        {
            // Converts a requested rate in MHz into the hardware divisor, where rate = BaseRate /
            // (divisor + 1). With BaseRate 100 and sr 25 this gives 100/25 - 1 = 3. Rates above
            // BaseRate give a value between -1 and 0 that the int cast truncates to 0; for
            // example, sr 400 gives 0.25 - 1 = -0.75, which becomes 0.
            return (int)((this.BaseRate / sr) - 1);
        }

        protected double GetSampRate(int d)
        {
            // Inverse of GetSampRateDivisor. With BaseRate 100 and d = 3 this returns 100/4 = 25.
            return this.BaseRate / (d + 1);
        }

        protected int GetInterpolationRate(double sr)
        {
            // Rates at or below BaseRate are not interpolated. Higher rates are interpolated by
            // the truncated ratio, so with BaseRate 100, sr 400 gives 4 and sr 250 gives 2.
            int InterpRate = 1;
            if (sr <= BaseRate)
                InterpRate = 1;
            else
                InterpRate = (int)(sr / BaseRate);
            return InterpRate;
        }

        private Capabilities MakeCaps_4C()
        {
            Capabilities capabilities = new Capabilities();

            //Gate Provile
            capabilities.SampleRates = new Frequency[2 + 256];
            // The first two entries are the interpolated rates above the 100 MHz base. The loop
            // then lists every divisor rate from 100/1 down to 100/256, for 258 entries in all.
            capabilities.SampleRates[0] = new Frequency(400.0);
            capabilities.SampleRates[1] = new Frequency(200.0);
            for (int i = 0; i < 256; i++)
            {
                capabilities.SampleRates[i + 2] = new Frequency(100d / (i + 1));
            }

            string[] s1 = { "ABS" };
            // Gate profile: FA may have ABS as parent, FB may have ABS or FA, and DAT may have
            // ABS, FA or FB. The same gco array instance is shared by every channel.
            GateCapabilities gc1 = new GateCapabilities("FA", 2, s1);
            string[] s2 = { "ABS", "FA" };
            GateCapabilities gc2 = new GateCapabilities("FB", 2, s2);
            string[] s3 = { "ABS", "FA", "FB" };
            GateCapabilities gc3 = new GateCapabilities("DAT", 200, s3);
            GateCapabilities[] gco = { gc1, gc2, gc3 };

            capabilities.Channels = new ChanCaps[4];
            for (int i = 0; i < 4; i++)
            {
                capabilities.Channels[i] = new ChanCaps();
                capabilities.Channels[i].TGCCaps = new TGCcaps();
                // Channels 0 and 1 offer both a TGC mode and a Direct mode; channels 2 and 3 offer
                // only TGC.
                if (i < 2)
                {
                    capabilities.Channels[i].Mode = new ChanModes[2];
                    capabilities.Channels[i].Mode[0] = new ChanModes();
                    capabilities.Channels[i].Mode[0].Name = "TGC";
                    capabilities.Channels[i].Mode[0].TGC = true;
                    capabilities.Channels[i].Mode[0].ACCoupled = true;
                    capabilities.Channels[i].Mode[1] = new ChanModes();
                    capabilities.Channels[i].Mode[1].Name = "Direct";
                    capabilities.Channels[i].Mode[1].TGC = false;
                    capabilities.Channels[i].Mode[1].ACCoupled = false;
                }
                else
                {
                    capabilities.Channels[i].Mode = new ChanModes[1];
                    capabilities.Channels[i].Mode[0] = new ChanModes();
                    capabilities.Channels[i].Mode[0].Name = "TGC";
                    capabilities.Channels[i].Mode[0].TGC = true;
                    capabilities.Channels[i].Mode[0].ACCoupled = true;
                }
                // The 1/50 time step matches the factor of 50 that AP_To_HW uses to turn TGC times
                // in microseconds into hardware counts.
                capabilities.Channels[i].TGCCaps.TimeIncrement = new Time(1.0 / 50);
                capabilities.Channels[i].TGCCaps.Available = true;
                capabilities.Channels[i].TGCCaps.MaxPoints = 16384;
                capabilities.Channels[i].GateCaps = gco;
            }

            return capabilities;
        }

        private Capabilities MakeCaps_2C()
        {
            Capabilities capabilities = new Capabilities();

            //Gate Provile
            capabilities.SampleRates = new Frequency[1];
            // The 2-channel set lists only the 200 MHz rate, which equals the 2-channel BaseRate.
            capabilities.SampleRates[0] = new Frequency(200.0);

            string[] s1 = { "ABS" };
            GateCapabilities gc1 = new GateCapabilities("FA", 2, s1);
            string[] s2 = { "ABS", "FA" };
            GateCapabilities gc2 = new GateCapabilities("FB", 2, s2);
            string[] s3 = { "ABS", "FA", "FB" };
            GateCapabilities gc3 = new GateCapabilities("DAT", 200, s3);
            GateCapabilities[] gco = { gc1, gc2, gc3 };

            capabilities.Channels = new ChanCaps[2];
            for (int i = 0; i < 2; i++)
            {
                capabilities.Channels[i] = new ChanCaps();
                capabilities.Channels[i].Mode = new ChanModes[1];
                capabilities.Channels[i].Mode[0] = new ChanModes();
                // The channels in this set offer only Direct mode, without TGC or AC coupling,
                // though TGC caps are still marked available.
                capabilities.Channels[i].Mode[0].Name = "Direct";
                capabilities.Channels[i].Mode[0].TGC = false;
                capabilities.Channels[i].Mode[0].ACCoupled = false;
                capabilities.Channels[i].GateCaps = gco;
                capabilities.Channels[i].TGCCaps = new TGCcaps();
                capabilities.Channels[i].TGCCaps.TimeIncrement = new Time(1.0 / 50);
                capabilities.Channels[i].TGCCaps.Available = true;
                capabilities.Channels[i].TGCCaps.MaxPoints = 16384;
            }

            return capabilities;
        }

        private Capabilities MakeCaps_1C()
        {
            Capabilities capabilities = new Capabilities();

            //Gate Provile
            capabilities.SampleRates = new Frequency[1];
            // The single-channel set lists only 400 MHz, which equals the 1-channel BaseRate, and
            // one Direct-mode channel.
            capabilities.SampleRates[0] = new Frequency(400.0);

            string[] s1 = { "ABS" };
            GateCapabilities gc1 = new GateCapabilities("FA", 2, s1);
            string[] s2 = { "ABS", "FA" };
            GateCapabilities gc2 = new GateCapabilities("FB", 2, s2);
            string[] s3 = { "ABS", "FA", "FB" };
            GateCapabilities gc3 = new GateCapabilities("DAT", 200, s3);
            GateCapabilities[] gco = { gc1, gc2, gc3 };

            capabilities.Channels = new ChanCaps[1];
            capabilities.Channels[0] = new ChanCaps();
            capabilities.Channels[0].Mode = new ChanModes[1];
            capabilities.Channels[0].Mode[0] = new ChanModes();
            capabilities.Channels[0].Mode[0].Name = "Direct";
            capabilities.Channels[0].Mode[0].TGC = false;
            capabilities.Channels[0].Mode[0].ACCoupled = false;
            capabilities.Channels[0].GateCaps = gco;
            capabilities.Channels[0].TGCCaps = new TGCcaps();
            capabilities.Channels[0].TGCCaps.TimeIncrement = new Time(1.0 / 50);
            capabilities.Channels[0].TGCCaps.Available = true;
            capabilities.Channels[0].TGCCaps.MaxPoints = 16384;

            return capabilities;
        }

        private Capabilities MakeCaps(int numChannels)
        {
            // Channel counts other than 4, 2 and 1 throw exAPI.
            switch (numChannels)
            {
                case 4:
                    return MakeCaps_4C();
                case 2:
                    return MakeCaps_2C();
                case 1:
                    return MakeCaps_1C();
                default:
                    throw new exAPI("Invalid Number of Channels");
            }
        }

        /// <summary>
        /// Setup the Object Model for the number of channels
        /// </summary>
        /// <param name="numChannels"></param>
        public void SetNumChannels(int numChannels)
        {
            // Each case sets the mode, the base rate and a new board object together, so the
            // capabilities, the rate conversions and the board class always match. Hardware
            // parameters are rebuilt from the new board at the next collection. An unsupported
            // count throws before any field changes.
            switch (numChannels)
            {
                case 4:
                    this.ChannelMode = 4;
                    this.BaseRate = 100;
                    this.board = new nsHardware.nsAL4108.AL4108((long)BoardNumber, false);
                    break;
                case 2:
                    this.ChannelMode = 2;
                    this.BaseRate = 200;
                    this.board = new nsHardware.nsAL4108.AL4108_2C((long)BoardNumber, false);
                    break;
                case 1:
                    this.ChannelMode = 1;
                    this.BaseRate = 400;
                    this.board = new nsHardware.nsAL4108.AL4108_1C((long)BoardNumber, false);
                    break;
                default:
                    throw new exAPI("Invalid number of Channels");
            }

        }

        /// <summary>
        /// Perfoms a threshold triggered collection with the specified AcqParams.
        /// </summary>
        /// <param name="ap">Aquisition Parameters</param>
        /// <param name="NumTriggers"># of Trigger pulses to wait for</param>
        /// <returns>The results of the collection (a result per trigger)</returns>
        public AcqResult[] CollectAcquisition(AcqParams_AL4108 ap, int NumTriggers)
        {
            // This check is outside the try, so a rejected call leaves the running collection's
            // flag untouched.
            if (Collecting)
                throw new exAPI("Already Collecting, Can't start another collection.");
            try
            {
                Collecting = true;                                          //Flag for the API

                // m_AP must be assigned before AP_To_HW, because SetParamsFromGateTree writes the
                // derived start values into m_AP rather than into its ap argument.
                m_AP = ap;                                                  //Store for future use.
                SWGateTree = m_AP.GateTree;

                m_APHW = AP_To_HW(m_AP);                                    //Convert and store for future use.

                // Must follow AP_To_HW: it reads m_APHW.AcqStart and fills the follower and
                // peak-detector setups inside m_APHW.
                SetupPeakDetectors();                                       //Put the peak detectors into effect.

                int iavg = m_AP.NumberOfResultsToAverage;
                // Zero means no averaging. It is treated as one result per trigger so the hardware
                // request below is never for zero results.
                if (iavg == 0)
                    iavg = 1;

                // The board collects iavg results per trigger. For example, 3 triggers with 4
                // results to average requests 12 results.
                nsHardware.Result[] tempResult = board.CollectData(m_APHW, iavg * NumTriggers);  //Collect Data
                nsHardware.Result[] AvgResult = null;                       //Storage for the aligned-averaged result.

                // Averaging runs whenever an average count is set, even when DisableAveraging
                // later causes the raw results to be used instead.
                if (m_AP.NumberOfResultsToAverage > 0)                                //If collecting multiple results.....
                {
                    AvgResult = MiscFunctions.AverageResult(tempResult, m_AP.AlignedAveraging, iavg);
                }

                Collecting = false;                                         //Clear The API flag.

                // With DisableAveraging every raw result is returned, so in the example above 12
                // results are returned instead of 3.
                int RDCount = m_AP.DisableAveraging ? (NumTriggers * iavg) : NumTriggers;
                AcqResult[] AppResult = new AcqResult[RDCount]; //we know the final result size planned on the trigs collected.

                for (int i = 0; i < AppResult.Length; i++)                  //For each Result (we should have as many as NumTriggers).
                {
                    if ((m_AP.NumberOfResultsToAverage == 0) || m_AP.DisableAveraging) //If no Average just convert it.
                    {
                        // The raw path converts hardware results one-to-one and performs no
                        // software peak detection.
                        AppResult[i] = AcqResultFromHW(tempResult[i]);
                    }
                    else                                                    //otherwise do the Alighned Averaging.
                    {
                        AcqResult tAP = new AcqResult(m_AP);
                        // Each averaged result gets a fresh AcqResult, and software peak detection
                        // is run over it using the stored gate tree.
                        AppResult[i] = MiscFunctions.SWPeakDetect(AvgResult[i], m_AP, SWGateTree, ref tAP);
                    }
                }
                return AppResult;
            }
            catch (nsHardware.exDMATimeout e)
            {
                // Both handlers clear the flag so a new collection can start. A hardware DMA
                // timeout is rethrown as the API's own timeout type, and any other failure as
                // exAPI with only the message kept.
                Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (Exception e)
            {
                Collecting = false;
                throw new exAPI(e.Message);
            }

        }

        /// <summary>
        /// Start's a non-blocking free run collection. 
        /// </summary>
        /// <param name="ap">Acquisition Parameters</param>
        /// <param name="trigsBetweenWFs">Number of triggers between full waveform downloads.</param>
        public void StartCollection(AcqParams_AL4108 ap, int trigsBetweenWFs)
        {
            // Performs the same parameter conversion and peak-detector setup as
            // CollectAcquisition, but leaves the board running. CollectFreeRunning and
            // CollectFreeRunningHW then read from it until StopCollection is called.
            m_AP = ap;                              //Keep for later use.
            SWGateTree = m_AP.GateTree;

            m_APHW = AP_To_HW(m_AP);                //Make HW Params

            SetupPeakDetectors();                   //Setup the Peak Detectors

            Collecting = true;
            // Sets how many triggers pass between full waveform downloads. It must be written
            // before the board starts, and the board's returned parameters replace m_APHW for the
            // later reads.
            m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
            m_APHW = board.StartCollection(m_APHW);
        }

        /// <summary>
        ///  Collects "triggerCount" results, assuming StartCollection was called first and is still running.
        /// </summary>
        /// <param name="triggerCount">how many Results to collect</param>
        /// <returns></returns>
        public AcqResult[] CollectFreeRunning(int triggerCount)
        {
            int iavg = m_AP.NumberOfResultsToAverage;
            // Same rule as CollectAcquisition: with no averaging each trigger yields one hardware
            // result.
            if (iavg < 1) iavg = 1;

            try
            {
                nsHardware.Result[] tempResult = board.CollectFreeRunData(m_APHW, triggerCount * iavg); // Collect the Results
                // After the first read, later reads pass ClearCounters as false, even if the
                // parameters asked for the counters to be cleared.
                m_APHW.EncTrigger.ClearCounters = false;
                AcqResult[] AppResult;

                if ((m_AP.NumberOfResultsToAverage == 0) || m_AP.DisableAveraging)     //If no averaging just convert it.
                {
                    AppResult = new AcqResult[tempResult.Length];
                    for (int i = 0; i < AppResult.Length; i++)
                    {
                        AppResult[i] = AcqResultFromHW(tempResult[i]);
                    }
                }
                else                    //Otherwise do Aligned Averaging
                {
                    // Integer division keeps only whole groups of iavg results. For example, 10
                    // results with iavg 4 give 2 averaged results.
                    AppResult = new AcqResult[(tempResult.Length / iavg)];

                    nsHardware.Result[] tRes = MiscFunctions.AverageResult(tempResult, m_AP.AlignedAveraging, iavg);

                    for (int i = 0; i < AppResult.Length; i++)
                    {                        
                        AcqResult tAP = new AcqResult(m_AP);
                        AppResult[i] = MiscFunctions.SWPeakDetect(tRes[i], m_AP, SWGateTree, ref tAP);
                    }
                }

                return AppResult;       
            }
            catch (nsHardware.exDMATimeout e)
            {
                // Only a DMA timeout clears Collecting here. Other errors are wrapped as exAPI and
                // leave the flag set, so the free run is still considered active.
                Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (Exception e)
            {
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// Returns the raw hardware results, triggerCount times the averaging count of them, for
        /// listeners that take the hardware return type.
        /// </summary>
        public nsHardware.Result[] CollectFreeRunningHW(int triggerCount)
        {
            int iavg = m_AP.NumberOfResultsToAverage;
            if (iavg < 1) iavg = 1;

            try
            {
                // Same read as CollectFreeRunning, but the hardware results are returned
                // unconverted, and there is no averaging or software peak detection.
                nsHardware.Result[] tempResult = board.CollectFreeRunData(m_APHW, triggerCount * iavg);
                m_APHW.EncTrigger.ClearCounters = false;
                return tempResult;
            }
            catch (nsHardware.exDMATimeout e)
            {
                Collecting = false;
                throw new exDMATimeout(e.Message);
            }
            catch (Exception e)
            {
                throw new exAPI(e.Message);
            }
        }

        /// <summary>
        /// Stops a free running acquisition
        /// </summary>
        public void StopCollection()
        {
            // The board is stopped before the flag is cleared.
            board.StopCollection();
            Collecting = false;
        }

        /// <summary>
        /// Factory hook so subclasses can return a derived AcqResult. The base version ignores the
        /// hardware result and uses only the parameters.
        /// </summary>
        protected virtual AcqResult BuildAcqResult(nsHardware.Result rHW, AcqParams_AL4108 ap)
        {
            return new AcqResult(ap);
        }

        protected virtual AcqResult AcqResultFromHW(nsHardware.Result rHW)
        {
            // Uses m_AP, m_APHW and master from the most recent setup. This is only consistent
            // when the results come from that same collection.
            AcqResult result = this.BuildAcqResult(rHW, m_AP);
            nsHardware.AcqParams hwAP = (nsHardware.AcqParams)rHW.ap;

            result.Status = rHW.Status;
            result.Waveforms = new nsHardware.Waveform[rHW.Waveforms.Length];

           for (int i = 0; i < rHW.Waveforms.Length; i++)
            {
                result.Waveforms[i] = rHW.Waveforms[i];
                result.Waveforms[i].FullWaveform = rHW.Waveforms[i].FullWaveform;
            }

            nsHardware.ProcessingSetup hwP = hwAP.Processing;

            //----- Count up the number of results (FOLLOWER and GATES).
            int ResultSize = 0;
            // Result slots = enabled followers + hardware gates. For example, 2 enabled followers
            // and 5 gates give 7 GateResultElements, with followers first.
            for (int i = 0; i < hwP.Followers.Length; i++)
            {
                if (hwP.Followers[i].Enable) ResultSize++;
            }
            ResultSize += rHW.Gates.Length;
            //-----
            result.GateResults = new GateResultElement[ResultSize];

            // Converts the stored acquisition start into samples, and this is added to every
            // time-of-flight value so it counts from the gate-tree origin rather than from the
            // start of the acquisition window. For example, 4.98 µs at 100 MHz adds 498.
            int offsettofix = (int)(this.m_AP.AcqStart.us * this.m_AP.SampleRate.MHz);
            int iarr = 0;
            GateNode[] followerGates = master.Followers;
            //Fill in the FOLLOWER Results.
            for (int i = 0; i < hwP.Followers.Length; i++)
            {
                nsHardware.FollowerSetup hwF = hwP.Followers[i];

                if (hwF.Enable)
                {
                    // Follower names come from master by the same index as the hardware follower
                    // slot, matching how SetupPeakDetectors filled those slots.
                    string ID = followerGates[i].ID;
                    master.Parent(ID);

                    int correction = 0;
                    
                    // Reference 1 marks an ABS-parented follower, as set in SetupPeakDetectors.
                    // For any other reference, the start is shifted by the previous follower's
                    // measured TOF.
                    if (hwF.Reference != 1)
                    {
                        correction = rHW.Followers[i - 1].TOF;
                    }
                    GateResultElement gre = new GateResultElement(ID);
                    // The -1 cancels the +1 that SetupPeakDetectors adds when it writes the
                    // follower offset.
                    gre.Start = m_APHW.Processing.Followers[i].Offset + correction - 1;
                    gre.Length = m_APHW.Processing.Followers[i].Length;
                    gre.Threshold = m_APHW.Processing.Followers[i].Threshold;
                    gre.Follower = true;
                    // A rising-edge follower reports into the rising-edge fields (TRE/REF) and a
                    // falling-edge follower into the falling-edge fields (TFE/FEF); the other pair
                    // stays at its default.
                    if (hwF.PosThresCross)
                    {
                        gre.TRE = rHW.Followers[i].TOF + offsettofix;
                        gre.REF = rHW.Followers[i].Found;
                    }
                    else
                    {
                        gre.TFE = rHW.Followers[i].TOF + offsettofix;
                        gre.FEF = rHW.Followers[i].Found;
                    }
                    result.GateResults[iarr] = gre;
                    iarr++;
                }
            }
            //--
            for (int i = 0; i < rHW.Gates.Length; i++) //Fill in the GATE results
            {
                nsHardware.HWGateResult hwGR = rHW.Gates[i];
                // Each hardware gate result is copied field by field, with all four time-of-flight
                // values shifted by offsettofix.
                GateResultElement gre = new GateResultElement(
                    hwGR.Start,
                    hwGR.Length,
                    hwGR.Threshold,
                    hwGR.ConsiderThreshold,
                    hwGR.PPA,
                    hwGR.NPA,
                    hwGR.PPF,
                    hwGR.TOFPP + offsettofix,
                    hwGR.NPF,
                    hwGR.TOFNP + offsettofix,
                    hwGR.REF,
                    hwGR.TOFRE + offsettofix,
                    hwGR.FEF,
                    hwGR.TOFFE + offsettofix,
                    hwGR.Name,
                    hwGR.ParentName,
                    hwGR.Enabled,
                    false,
                    hwGR.Channel);
                
                string parent = this.m_AP.GateTree.Parent(hwGR.Name);

                // Gates whose parent in the software tree is ABS have their start moved by 2
                // samples. Gates under followers keep the start the hardware reported.
                if (parent == "ABS")
                    gre.Start += 2;

                result.GateResults[iarr] = gre;
                iarr++;
            }
            //-----
            return result;
        }

        /// <summary>
        /// Factory hook for subclasses with another hardware parameter type. It binds the new
        /// parameters to the current board's processing caps.
        /// </summary>
        protected virtual nsHardware.AcqParams_AL4108 BuildHWParam()
        {
            return new nsHardware.AcqParams_AL4108((nsHardware.SupportHW.IProcessingCaps)board);
        }

        protected virtual nsHardware.AcqParams_AL4108 AP_To_HW(AcqParams_AL4108 ap)
        {
            nsHardware.AcqParams_AL4108 apHW = this.BuildHWParam();
            
            // The acquisition window is sized first. Later steps leave the window fields alone,
            // but ValidatePeakDetectors may still grow AcqLength.
            SetParamsFromGateTree(apHW, ap);

            apHW.Processing.Enable = true; //hard coded

            apHW.ClockSource = (nsHardware.eClockSource_AL4108)ap.ClockSource;

            // Thresholds and input ranges are converted to hardware codes by the board object, so
            // the result depends on the current board variant.
            apHW.BNCThreshold = board.CalcBNCTriggerRange((int)ap.BNCThreshold.mV);
            // For example, on a 4-channel board (BaseRate 100) a 50 MHz rate gives divisor 1 and
            // interpolation 1, while 400 MHz gives divisor 0 and interpolation 4.
            apHW.SampleRateDivisor = GetSampRateDivisor(ap.SampleRate.MHz);

            apHW.InterpolationFactor = GetInterpolationRate(ap.SampleRate.MHz);
            apHW.MultiTriggerCount = ap.MultiTriggerCount;
            // Converts microseconds to hardware counts at 50 per µs, so a 2 µs holdoff becomes
            // 100.
            apHW.MultiTriggerHoldoff = (int)(ap.MultiTriggerHoldoff.us * 50);

            // The threshold-trigger source, edge polarity and both four-input logic expressions
            // (masks, polarities and enable flags) are copied one to one, with the source cast to
            // the hardware enum.
            apHW.ThresholdTriggerSettings.Source = (nsHardware.eThresholdTriggerSource_AL4108)ap.ThresholdTrigger.Source;
            apHW.ThresholdTriggerSettings.EdgePol = ap.ThresholdTrigger.EdgePol;
            apHW.ThresholdTriggerSettings.LogicExp1.Mask_A = ap.ThresholdTrigger.LogicExp1.Mask_A;
            apHW.ThresholdTriggerSettings.LogicExp1.Mask_B = ap.ThresholdTrigger.LogicExp1.Mask_B;
            apHW.ThresholdTriggerSettings.LogicExp1.Mask_C = ap.ThresholdTrigger.LogicExp1.Mask_C;
            apHW.ThresholdTriggerSettings.LogicExp1.Mask_D = ap.ThresholdTrigger.LogicExp1.Mask_D;
            apHW.ThresholdTriggerSettings.LogicExp1.Pol_A = ap.ThresholdTrigger.LogicExp1.Pol_A;
            apHW.ThresholdTriggerSettings.LogicExp1.Pol_B = ap.ThresholdTrigger.LogicExp1.Pol_B;
            apHW.ThresholdTriggerSettings.LogicExp1.Pol_C = ap.ThresholdTrigger.LogicExp1.Pol_C;
            apHW.ThresholdTriggerSettings.LogicExp1.Pol_D = ap.ThresholdTrigger.LogicExp1.Pol_D;
            apHW.ThresholdTriggerSettings.LogicExp1Enable = ap.ThresholdTrigger.LogicExp1Enable;
            apHW.ThresholdTriggerSettings.LogicExp2.Mask_A = ap.ThresholdTrigger.LogicExp2.Mask_A;
            apHW.ThresholdTriggerSettings.LogicExp2.Mask_B = ap.ThresholdTrigger.LogicExp2.Mask_B;
            apHW.ThresholdTriggerSettings.LogicExp2.Mask_C = ap.ThresholdTrigger.LogicExp2.Mask_C;
            apHW.ThresholdTriggerSettings.LogicExp2.Mask_D = ap.ThresholdTrigger.LogicExp2.Mask_D;
            apHW.ThresholdTriggerSettings.LogicExp2.Pol_A = ap.ThresholdTrigger.LogicExp2.Pol_A;
            apHW.ThresholdTriggerSettings.LogicExp2.Pol_B = ap.ThresholdTrigger.LogicExp2.Pol_B;
            apHW.ThresholdTriggerSettings.LogicExp2.Pol_C = ap.ThresholdTrigger.LogicExp2.Pol_C;
            apHW.ThresholdTriggerSettings.LogicExp2.Pol_D = ap.ThresholdTrigger.LogicExp2.Pol_D;
            apHW.ThresholdTriggerSettings.LogicExp2Enable = ap.ThresholdTrigger.LogicExp2Enable;

            apHW.TriggerPol = ap.TriggerPol;

            apHW.TriggerMode = (nsHardware.eTriggerMode)ap.TriggerMode;
            apHW.EncTrigger.Mode = (nsHardware.eEncoderMode)ap.EncTrigger.Mode;
            apHW.AdvancedTriggerValue = ap.AdvancedTriggerValue;
            apHW.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
            apHW.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
            apHW.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
            // Comes from the class-level UpdateDigitalIO property rather than from ap, so that
            // property has to be set before a collection is set up.
            apHW.EncTrigger.UpdateDigitalIO = _UpdateDigitalIO;
            apHW.EncTrigger.Increment = ap.EncTrigger.Increment;
            apHW.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
            apHW.EncTrigger.Select = ap.EncTrigger.Select;
            apHW.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
            apHW.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;

            int cnv = 50;

            // Iterates over the software channel list and indexes the hardware list with the same
            // i, so the hardware parameters must have at least as many channels.
            for (int i = 0; i < ap.ChanParams.Length; i++)
            {
                nsHardware.ChanParams_AL4108 cp = apHW.ChanParams[i];
                ChanParams_AL4108 cpSW = (ChanParams_AL4108)ap.ChanParams[i];

                cp.ACCoupled = cpSW.ACCoupled;
                // A zero input range is replaced by 1 V, and the change is written back into the
                // caller's channel parameters.
                if (cpSW.InputRange.V == 0d)
                    cpSW.InputRange.V = 1d;
                cp.InputRange = board.CalcInputRange(i, (int)cpSW.InputRange.mV, false);
                cp.InputOffset = cpSW.InputOffset;
                cp.ADOffset = cpSW.ADOffset;
                cp.InputRangeDirect = cpSW.InputRangeDirect;
                cp.Source = cpSW.Source;
                cp.Term50Ohm = cpSW.Term50Ohm;
                cp.VideoBalance = cpSW.VideoBalance;
                cp.SignalThreshold = this.board.CalcThresholdTriggerRange((int)cpSW.SignalThreshold.mV, cpSW.InputOffset, cpSW.InputRange.mV);
                // TGC times use the same 50-per-µs factor; then holdoffs above 5 counts lose 5.
                // For example, 1 µs becomes 50 and then 45, while 0.1 µs becomes 5 and stays 5.
                cp.TGC.GateStart = (int)(cpSW.TGC.GateStart.us * cnv);
                cp.TGC.Holdoff = (int)(cpSW.TGC.Holdoff.us * cnv);   

                //<added for AL16/32xx>
                if (cp.TGC.Holdoff > 5)
                    cp.TGC.Holdoff -= 5;
                //</added for AL16/32xx>

                cp.TGC.Mode = (nsHardware.eTGCMode)cpSW.TGC.Mode;
                cp.TGC.GainProfile = new short[cpSW.TGC.GainProfile.Length];
                cp.TGC.ApplyFilter = cpSW.TGC.ApplyFilter;
                // Only gain points strictly between 20 and 2000 mV are converted. Any other point
                // repeats the previous converted value, and the first point falls back to the
                // channel's input range code. For example, [500, 3000, 10] mV gives three copies
                // of the code for 500 mV.
                for (int j = 0; j < cpSW.TGC.GainProfile.Length; j++)
                {
                    int checkrange = (int)cpSW.TGC.GainProfile[j].mV;
                    if (checkrange > 20 && checkrange < 2000)
                    {
                        cp.TGC.GainProfile[j] = board.CalcInputRange(i, (int)cpSW.TGC.GainProfile[j].mV, false);
                    }
                    else if (j > 0)
                    {
                        cp.TGC.GainProfile[j] = cp.TGC.GainProfile[j - 1];
                    }
                    else
                    {
                        cp.TGC.GainProfile[j] = (short)cp.InputRange;
                    }
                }
            }

            return apHW;
        }

        protected virtual void SetParamsFromGateTree(nsHardware.AcqParams_AL4108 apHW, AcqParams_AL4108 ap)
        {
            // minStart and maxEnd collect the time span covered by the gates, in microseconds.
            // offset and length hold the root's own window, which is the waveform the caller asked
            // for.
            double minStart = double.MaxValue;
            double maxEnd = 0;
            double offset = ap.GateTree.Start.us;
            double length = ap.GateTree.Length.us;

            try
            {

                double start = 0.0;
                double end = 0.0;

                GateNode n = ap.GateTree;
                // A root with children uses the tree's overall span; a childless root uses its own
                // start and length.
                if (n.Children.Length > 0)
                {
                    start = n.TreeStart.us;
                    end = n.TreeEnd.us;
                }
                else
                {
                    start = n.Start.us;
                    end = n.Start.us + n.Length.us;
                }
                if (end > maxEnd) maxEnd = end;
                if (start < minStart) minStart = start;  
            }
            catch
            {
            }

            // Ensures the gate span is at least 1 µs, so EndGate is always after BeginGate.
            if (maxEnd <= minStart) { maxEnd = minStart + 1; }

            // Converts both spans to samples. For example, gates over 5–15 µs with a waveform at 8
            // µs for 4 µs, at 100 MHz, give BeginGate 500, EndGate 1500, Offset 800 and End 1200.
            int BeginGate = (int)(minStart * ap.SampleRate.MHz);
            int EndGate = (int)(maxEnd * ap.SampleRate.MHz);

            int Offset = (int)(offset * ap.SampleRate.MHz);
            int End = Offset + (int)(length * ap.SampleRate.MHz);

            // When averaging, the waveform window is widened to cover the gates as well. In the
            // example it becomes Offset 500 and End 1500.
            if (ap.NumberOfResultsToAverage > 0)
            {
                Offset = Math.Min(BeginGate, Offset);
                End = Math.Max(EndGate, End);
            }

            // If the waveform starts before the gates, acquisition starts at the waveform and the
            // waveform begins at sample 0 of the acquisition.
            if (BeginGate > Offset)
            {
                apHW.AcqStart = Offset;
                apHW.WaveformStart = 0;
                
                m_AP.AcqStart = new Time(apHW.AcqStart / ap.SampleRate.MHz); //Store for future use.
                m_AP.WaveformStart = m_AP.AcqStart;
                m_AP.WaveformStart_Samples = apHW.AcqStart;
            }
            else
            {
                // Otherwise acquisition starts 2 samples before the gates, and the waveform start,
                // relative to the acquisition, grows by the same 2. In the example without
                // averaging this gives AcqStart 498 and WaveformStart 302; with averaging it gives
                // AcqStart 498 and WaveformStart 2.
                apHW.AcqStart = BeginGate;
                apHW.WaveformStart = Offset - BeginGate;                

                apHW.AcqStart -= 2;
                apHW.WaveformStart += 2;

                m_AP.AcqStart = new Time(apHW.AcqStart / ap.SampleRate.MHz); //Store for future use.
                // Stores the waveform's absolute start. In the example 498 + 302 = 800 samples,
                // which is 8 µs.
                m_AP.WaveformStart = new Time((apHW.AcqStart + apHW.WaveformStart) / ap.SampleRate.MHz);
                m_AP.WaveformStart_Samples = apHW.AcqStart + apHW.WaveformStart;
            }

            m_AP.AcqStart_Samples = apHW.AcqStart;

            // The acquisition runs to whichever ends later, the waveform or the gates. In the
            // example both cases give 1500 - 498 = 1002 samples.
            if (End > EndGate)
            {
                apHW.AcqLength = End - apHW.AcqStart;
            }
            else
            {
                apHW.AcqLength = (EndGate) - apHW.AcqStart;
            }

            if (apHW.WaveformStart < 0)
            {
                apHW.WaveformStart = 0;
            }

            if (ap.NumberOfResultsToAverage > 0)
            {
                // With averaging the whole acquisition except 2 samples is kept as the waveform
                // (1000 in the example). Without averaging the requested length is kept (400 in
                // the example).
                apHW.WaveformLength = apHW.AcqLength - 2;
            }
            else
            {
                apHW.WaveformLength = (int)(length * ap.SampleRate.MHz);
            }
        }

        /// <summary>
        /// Returns a detector for a gate that starts at sample start with the given reference: 0 is
        /// Absolute, 1–4 are FSF1–FSF4, and other values fall back to Absolute. Detectors are
        /// scanned in order. An empty one is claimed at once and keeps its reference. A used one is
        /// taken only if it has the same reference, its last gate ends more than 2 samples before
        /// start, and it still has a free gate slot.
        /// </summary>
        private PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference)
        {
            int PDNumGates = 0;
            for (int i = 0; i < m_APHW.Processing.PeakDetectors.Length; i++)
            {
                PeakDetectorSetup tPD = m_APHW.Processing.PeakDetectors[i];
                PDNumGates = tPD.NumberOfEnabledGates;
                eReference tRef;
                switch (reference)
                {
                    case 0:
                        tRef = eReference.Absolute;
                        break;
                    case 1:
                        tRef = eReference.FSF1;
                        break;
                    case 2:
                        tRef = eReference.FSF2;
                        break;
                    case 3:
                        tRef = eReference.FSF3;
                        break;
                    case 4:
                        tRef = eReference.FSF4;
                        break;
                    default:
                        tRef = eReference.Absolute;
                        break;
                }
                if (PDNumGates == 0)                                                      // If the PD is empty then spend it. 
                {                                            
                    tPD.Reference = tRef;
                    return tPD;

                }
                else if (tPD.Reference == tRef && (tPD.EndingOffset + 2) < start)    // If Reference same and FitGate is after last gate.
                {
                    // start is passed by ref. When the detector has room it becomes relative to
                    // the end of the detector's last gate, and the caller stores that value as the
                    // gate offset. A full detector leaves start as it is for the next one.
                    if (PDNumGates < tPD.Gates.Length)
                    {
                        // For example, if the last gate ends at 300 and the new gate starts at
                        // 500, the stored offset becomes 200. A gate at 301 fails the spacing
                        // test, and the search moves on to the next detector.
                        start = start - tPD.EndingOffset;
                        return tPD;
                    }
                }
            }
            // Reached when no detector fits: every detector is either in use with another
            // reference, too close to the new gate, or full.
            throw new exAPI("Can't set up peak detectors (Out of Peak Detectors)");
        }

        /// <summary>
        /// Extension hook: the base class never treats a gate as special, so every gate goes
        /// through the normal peak-detector path.
        /// </summary>
        protected virtual bool IsSpecialGate(GateNode gate)
        {
            return (false);
        }

        /// <summary>
        /// Extension hook for subclasses that place special gates themselves; the base version does
        /// nothing.
        /// </summary>
        protected virtual void SetupSpecialGate(nsHardware.AcqParams_AL4108 ap, GateNode gate, int offset)
        {
        }

        private void SetupPeakDetectors()
        {
            //We need to find the 'true' start of the results, this affects APP Offsets.
            int offsettofix = 0;
            // The gate tree root is kept in master, and AcqResultFromHW reads it later when naming
            // follower results.
            master = m_AP.GateTree;

            // Converts the root start into samples and subtracts the hardware acquisition start,
            // giving how far the tree origin lies inside the acquired data. For example, a root at
            // 8 µs at 100 MHz with AcqStart 498 gives 800 - 498 = 302.
            offsettofix = (int)(master.Start.us * this.m_AP.SampleRate.MHz - this.m_APHW.AcqStart); 
            
            //Setup Follower's
            FollowerSetup hwF;

            int correction;

            GateNode[] followerGates = master.Followers;
            // Every hardware follower slot is visited. Slots beyond the number of software
            // followers are disabled, so followers left over from an earlier setup do not stay
            // active.
            for (int i = 0; i < m_APHW.Processing.Followers.Length; i++)
            {
                hwF = m_APHW.Processing.Followers[i];
                if (i < followerGates.Length) //Check that the hw processing does not exceed the possible number of followers needed
                {//only if true, calculate
                    GateNode TrueFollower = followerGates[i];
                    try
                    {//determine the type of reference
                        string parentID = master.Parent(followerGates[i].ID);
                        // ABS-parented followers get reference 1 and are shifted by offsettofix
                        // into acquisition-relative samples. Other followers keep their plain
                        // offset with reference 0. AcqResultFromHW checks the same reference
                        // value.
                        if (parentID == "ABS")
                        {
                            correction = offsettofix;
                            hwF.Reference = 1;
                        }
                        else
                        {
                            correction = 0;
                            hwF.Reference = 0;
                        }
                        // The +1 here is removed again in AcqResultFromHW, which subtracts 1 when
                        // it reports the follower start.
                        hwF.Offset = (int)(TrueFollower.Start.us * this.m_AP.SampleRate.MHz) + correction + 1;
                        
                        hwF.Length = (int)(TrueFollower.Length.us * this.m_AP.SampleRate.MHz);
                        // Thresholds are fractions of full scale, scaled to 16-bit signed values.
                        // For example, 0.5 becomes 16384.
                        hwF.Threshold = (short)(TrueFollower.Threshold * 32768);
                        hwF.Channel = (byte)TrueFollower.Channel;
                        hwF.AbsValue = TrueFollower.RectifyPeakData;
                        hwF.Enable = true;
                        hwF.PosThresCross = (TrueFollower.Mode == eEdgeMode.Rising) ? true : false;                       
                    }
                    catch
                    {
                    }
                }
                else
                {
                    hwF.Enable = false;
                }
            }

            // The placement loops below depend on free detectors reporting zero enabled gates.
            m_APHW.Processing.PeakDetectors.Initialize();   //Mark all PD's as unused.          

            PeakDetectorSetup tPD;
            //Find the gates that should be only considered when using follower.
            int NegativeMaximumOffset = 0;

            // Finds the most negative start, in samples, among leaf gates under any follower. If
            // no start is negative it stays 0.
            for (int n = 0; n < followerGates.Length; n++) // For each Follower
            {
                string FollowerName = followerGates[n].ID;
                GateNode[] tChildren = master.Gate(FollowerName).Children; 
            
                for (int p = 0; p < tChildren.Length; p++) //For each child in Gate.... 
                {
                    if (tChildren[p].Children.Length == 0) //Only for leaf gates
                    {
                        int tOffset = (int)(tChildren[p].Start.us * this.m_AP.SampleRate.MHz); // Calculate its offset w/in the PD.                       

                        if (tOffset < NegativeMaximumOffset)
                        {
                            NegativeMaximumOffset = tOffset;                            
                        }
                    }
                }
            }

            // Turns the most negative offset into a positive delay with 2 samples added. For
            // example, -150 gives 152, and no negative starts gives 2. Every leaf gate offset
            // below adds this delay so it cannot go negative.
            NegativeMaximumOffset = 2 - NegativeMaximumOffset; //add 2*NegativeMaximumOffset ns worth of re-midpointed noise to place the Peak Detector in range           
            m_APHW.Processing.NegativeOffsetDelay = (short)NegativeMaximumOffset; // Set the PeakDetectors up with the necessary buffer for any negative measurements.

            try
            {            
                GateNode[] tChildren = master.Children;
                for (int i = 0; i < tChildren.Length; i++)
                {
                    if (!this.IsSpecialGate(tChildren[i]))
                    {
                        if (tChildren[i].Children.Length == 0)
                        {
                            // ABS leaf gates are placed relative to the acquisition. For example,
                            // a 10 µs gate at 100 MHz with offsettofix 302 and delay 2 gives 1000
                            // + 302 + 2 - 2 = 1302, before GetAvailablePeakDetector makes it
                            // relative to a shared detector.
                            int Offset = (int)(tChildren[i].Start.us * this.m_AP.SampleRate.MHz) + offsettofix + NegativeMaximumOffset - 2;
                            tPD = GetAvailablePeakDetector(ref Offset, (byte)0);
                            int gcount = tPD.NumberOfEnabledGates;
                            // The next free gate slot is the detector's current enabled count. The
                            // slot object is created on first use and fully overwritten, so it can
                            // be reused.
                            if (tPD.Gates[gcount] == null)
                                tPD.Gates[gcount] = new GateSetup();

						    tPD.Gates[gcount].Offset = Offset;
						    tPD.Gates[gcount].Length = (int)(tChildren[i].Length.us * this.m_AP.SampleRate.MHz);
						    tPD.Gates[gcount].Threshold = (short)(tChildren[i].Threshold * 32768);
						    tPD.Gates[gcount].ConsiderThreshold = (short)(tChildren[i].ConsiderThreshold * 32768);
						    tPD.Gates[gcount].GateName = tChildren[i].ID;
						    tPD.Gates[gcount].Channel = (byte)tChildren[i].Channel;
		                    tPD.Gates[gcount].Enable = true;
                            tPD.Gates[gcount].Absmode = tChildren[i].RectifyPeakData;
                        }
                    }
                    else
                    {
                        // Special gates get the same offset but without the -2 that normal ABS
                        // gates get, and the subclass hook places them.
                        int Offset = (int)(tChildren[i].Start.us * m_AP.SampleRate.MHz) + offsettofix + NegativeMaximumOffset;
                        SetupSpecialGate(this.m_APHW, tChildren[i], Offset);
                    }
                }
            }
            catch (exAPI e)
            {
                throw e;
            }
            catch
            {
                throw new exAPI("Can't set up peak detectors (ABS Children Setup)");
            }

            // Follower children use reference i + 1, so follower 0 maps to FSF1. Their offsets are
            // relative to the follower and get only the negative-offset delay, not offsettofix.
            for (int i = 0; i < followerGates.Length; i++)
            {
                try
                {
                    string FollowerName = followerGates[i].ID;
                    GateNode[] tChildren;
                    try
                    {
                        tChildren = master.Gate(FollowerName).Children;
                    }
                    catch
                    {
                        // A follower whose gate cannot be found in the tree is skipped instead of
                        // raising an error.
                        tChildren = null;
                    }
                    try
                    {
                        if ((tChildren != null) && (tChildren.Length > 0))
                        {
                            for (int j = 0; j < tChildren.Length; j++)
                            {
                                if (!this.IsSpecialGate(tChildren[j]))
                                {
                                    if (tChildren[j].Children.Length == 0)
                                    {
                                        int Offset = (int)(tChildren[j].Start.us * m_AP.SampleRate.MHz) + NegativeMaximumOffset;

                                        tPD = GetAvailablePeakDetector(ref Offset, (byte)(i + 1));
                                        int gcount = tPD.NumberOfEnabledGates;
                                        if (tPD.Gates[gcount] == null)
                                            tPD.Gates[gcount] = new GateSetup();

                                        tPD.Gates[gcount].Offset = Offset;
                                        tPD.Gates[gcount].Length = (int)(tChildren[j].Length.us * this.m_AP.SampleRate.MHz);
                                        tPD.Gates[gcount].Threshold = (short)(tChildren[j].Threshold * 32768);
                                        tPD.Gates[gcount].ConsiderThreshold = (short)(tChildren[j].ConsiderThreshold * 32768);
                                        tPD.Gates[gcount].GateName = tChildren[j].ID;
                                        tPD.Gates[gcount].Channel = (byte)tChildren[j].Channel;
                                        tPD.Gates[gcount].Enable = true;
                                        tPD.Gates[gcount].Absmode = tChildren[j].RectifyPeakData;
                                    }
                                }
                                else
                                {
                                    // Special gates under a follower are passed to the hook with
                                    // offsettofix included, unlike normal follower children.
                                    int Offset = (int)(tChildren[j].Start.us * this.m_AP.SampleRate.MHz) + offsettofix + NegativeMaximumOffset;
                                    SetupSpecialGate(this.m_APHW, tChildren[j], Offset);
                                }
                            }
                        }
                    }
                    catch (exAPI e)
                    {
                        throw e;
                    }
                    catch
                    {
                        throw new exAPI("Can't set up peak detectors (FOLLOWER Children Setup)");
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    throw new exAPI("Error Setting up Peak Detectors locating Follower");
                }
            }

            // Runs last, so AcqLength covers every gate that was placed.
            ValidatePeakDetectors(m_APHW);
        }

        /// <summary>
        /// Finds the furthest sample any enabled gate reaches and grows the acquisition length to
        /// cover it. The length is never reduced.
        /// </summary>
        private void ValidatePeakDetectors(nsHardware.AcqParams_AL4108 ap)
        {
            PeakDetectorSetup[] pds = ap.Processing.PeakDetectors;
            FollowerSetup[] fls = ap.Processing.Followers;

            int max = 0;
            for (int n = 0; n < pds.Length; n++)
            {
                // p is fol index            
                int p = -1;

                // Detectors with an FSF reference are tied to follower 0–3. Absolute detectors
                // keep p = -1 and add no follower span.
                switch (pds[n].Reference)
                {
                    case eReference.FSF1:
                        p = 0;
                        break;
                    case eReference.FSF2:
                        p = 1;
                        break;
                    case eReference.FSF3:
                        p = 2;
                        break;
                    case eReference.FSF4:
                        p = 3;
                        break;
                }

                // q amount of gate in pds[n]                
                for (int q = 0; q < pds[n].NumberOfEnabledGates; q++)
                {
                    // For example, a gate with offset 200 and length 100 in an FSF1 detector,
                    // whose follower 0 has offset 1000 and length 500, reaches 1800. An AcqLength
                    // of 1002 is then raised to 1800.
                    int tLength = pds[n].Gates[q].Length + pds[n].Gates[q].Offset;

                    if (p >= 0)
                        tLength += fls[p].Offset + fls[p].Length;

                    if (tLength > max)
                        max = tLength;
                }
            }

            if (max > ap.AcqLength)
            {
                ap.AcqLength = max;
            }
        }

        #endregion

        #region 42xx Specific Interface

        public void EncTrigMultiShotStart()
        {
            // Passes straight through to the board's encoder-trigger scan-line start.
            board.EncTriggerScanLineStart();
        }

        public int FullWFDownloadLength
        {
            // Reports the acquisition length of the current hardware parameters, including any
            // growth from ValidatePeakDetectors.
            get { return m_APHW.AcqLength; }
        }

        public uint TriggerCount
        {
            // Reads the trigger counter register directly from the FPGA.
            get { return board.hardware.FPGA.TRIGCNT; }
        }

        /// <summary>
        ///  True For sampling on Rising Edge.
        /// </summary>
        public bool RisingEdgeMode
        {
            get { return this.mFollowerEdgeRising; }
            set { this.mFollowerEdgeRising = value; }
        }

        /// <summary>
        /// Copied into EncTrigger.UpdateDigitalIO by AP_To_HW, so a change takes effect at the next
        /// collection setup. It defaults to true.
        /// </summary>
        public bool UpdateDigitalIO
        {
            get { return _UpdateDigitalIO; }
            set { _UpdateDigitalIO = value; }
        }

        public void SetDigitalIO(ushort Data, bool DirectionHigh, bool DirectionLow)
        {
            // Writes both direction flags as 0 or 1 before writing the data word to the encoder
            // data register.
            board.hardware.FPGA.ENCLOWDIR = (byte)(DirectionLow ? 1 : 0);
            board.hardware.FPGA.ENCHIDIR = (byte)(DirectionHigh ? 1 : 0);
            board.hardware.FPGA.ENCDATA = Data;
        }

        public ushort GetDigitalIO(ushort Data)
        {
            // Reads the encoder data register directly from the FPGA.
            return board.hardware.FPGA.ENCDATA;
        }

        public int EncCount
        {
            // Encoder count as reported by the board object.
            get { return board.EncCount; }
        }

        public void ClearEncCount()
        {
            board.ClearEncCount();
        }
        public uint NumWFInMemory
        {
            // Reads the FPGA's count of waveforms held in board memory.
            get { return board.hardware.FPGA.NUMWF; }
        }

        public void IssueSoftwareTrigger()
        {
            // Issues a trigger from software through the board object.
            board.IssueSoftwareTrigger();
        }

        #endregion
    }
}
