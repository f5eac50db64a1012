using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL8xGT_RTG;
using nsNorriRix.nsHardware.SupportHW;
using nsNorriRix.nsHardware.nsAL8xGT;

namespace nsNorriRix.nsAPI
{
    /// <summary>
    /// The class for AL8xG boards
    /// </summary>
    public class AL8xGT_RTG : AL8xGT
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public AL8xGT_RTG() : this(0, 1, true) { }
        /// <summary>
        /// Creates an API object
        /// </summary>
        /// <param name="boardnumber">The number of the board you want to connect to</param>
        /// <param name="NumChannels">The number of active channels</param>
        /// <param name="HighSpeed">High speed mode</param>
        public AL8xGT_RTG(int boardnumber, int NumChannels, bool HighSpeed) : base(boardnumber, NumChannels, HighSpeed) { }

        /// <summary>
        /// Inherited function to create the hardware objects
        /// </summary>
        /// <param name="boardnumber"></param>
        protected override void CreateOurObjects(int boardnumber, int NumChannels)
        {
            // now create the matching objects
            board = new nsHardware.nsAL8xGT_RTG.AL8xGT_RTG((long)BoardNumber, true, highSpeed);
            // Channel count is set after the hardware board exists and before the parameter
            // objects are built from it.
            SetNumChannels(NumChannels);
            m_APHW = new nsHardware.AcqParams_AL8xGT_RTG((IProcessingCaps)board);
            m_AP = new AcqParams_AL8xGT_RTG();
        }

        /// <summary>
        /// Currently working  only Gate_RTGs are special gates
        /// </summary>
        /// <param name="gate"></param>
        /// <returns></returns>
        protected override bool IsSpecialGate(GateNode gate)
        {
            // Only RTG gates are handled separately from the normal gate tree processing.
            if (gate is GateNode_RTG)
                return true;
            return false;
        }

        /// <summary>
        /// build the hardware acquisition parameter structure
        /// </summary>
        /// <returns></returns>
        protected override nsHardware.AcqParams_AL8xGT BuildHWParam()
        {
            // Builds the RTG variant so the RTG peak detector settings have a place in the
            // hardware parameters.
            return new nsHardware.AcqParams_AL8xGT_RTG((IProcessingCaps)board);
        }

        /// <summary>
        /// Traverse the gate tree and setup the normal gates.
        /// </summary>
        protected override void SetupPeakDetectors()
        {
            // First, setup the peak detectors as usual
            base.SetupPeakDetectors();

            // Now loop over the RTG gates and find the parents 
            int start;
            // Converts the master gate start from microseconds to samples and removes the
            // acquisition start. For example, 10 us at 100 MHz with AcqStart 200 gives 800.
            int totalDelay = (int)(master.Start.us * m_AP.SampleRate.MHz - m_APHW.AcqStart);
            int offset = m_APHW.Processing.NegativeOffsetDelay;

            // Get access to the RTG objects
            nsHardware.AcqParams_AL8xGT_RTG rtghw = (nsHardware.AcqParams_AL8xGT_RTG)m_APHW;

            // Look for RTGs that are setup
            int numberOfRTGs = 0;   // There can only be two rtgs right now
            GateNode gt = m_AP.GateTree;
            int maxLength = 0;
            // RTG slots are filled in tree order, so the first RTG found uses detector 0 and the
            // second uses detector 1.
            foreach (GateNode gate in gt.AllChildren)
                if (gate is GateNode_RTG)
                {
                    // The hardware has two RTG peak detectors. A third RTG gate would index past
                    // them.
                    if (numberOfRTGs >= 2)
                        throw new exAPI("There can be only two RTG Gates." );
                    GateNode_RTG rtgNode = gate as GateNode_RTG;
                    RTG_GateSetup rtg = rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].RTGGate;
                    rtg.Enable = true;
                    rtg.GateName = rtgNode.ID;
                    rtg.Channel = (byte)rtgNode.Channel;

                    start=0;
                    // RTGs under the ABS gate start two samples earlier than follower-referenced
                    // ones. The two samples are added back when results are read.
                    if (gt.Parent(rtgNode.ID) == "ABS")
                    {
                        rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].Reference = eReference.Absolute;
                        start = (int)(rtgNode.Start.us * m_AP.SampleRate.MHz) + totalDelay + offset - 2;
                    }
                    else // Must be FSF gate
                    {
                        // This default stays in place when no enabled follower matches the parent
                        // name.
                        rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].Reference = eReference.FSF1;
 
                        FollowerSetup[] fsfs = rtghw.Processing.Followers;
                        for (int i = 0; i < fsfs.Length; i++)
                        {
                            if (fsfs[i].Enable && gt.Parent(rtgNode.ID) == fsfs[i].GateName)
                            {
                                // The follower index maps to the reference. Only indices 0 to 3
                                // have a case, so a higher index keeps FSF1.
                                switch (i)
                                {
                                    case 0:
                                        rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].Reference = eReference.FSF1;
                                        break;
                                    case 1:
                                        rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].Reference = eReference.FSF2;
                                        break;
                                    case 2:
                                        rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].Reference = eReference.FSF3;
                                        break;
                                    case 3:
                                        rtghw.RTG_Processing.RTG_PeakDetectors[numberOfRTGs].Reference = eReference.FSF4;
                                        break;
                                }
                                // The first matching enabled follower wins.
                                break;
                            }
                        }
                        start = (int)(rtgNode.Start.us * m_AP.SampleRate.MHz) + totalDelay + offset;
                    }
                    rtg.Offset = start;
                    // Length in samples, truncated. For example, 2.5 us at 100 MHz gives 250.
                    rtg.Length = (int)(rtgNode.Length.us * m_AP.SampleRate.MHz);
                    // 8192 samples is the largest RTG length the hardware accepts.
                    if (rtg.Length > 8192)
                        throw new exAPI("RTG can't exceed 8192 Samples.");
                    if (rtg.Length > maxLength)
                        maxLength = rtg.Length;
                    // Thresholds are fractions of full scale turned into signed 16-bit values. For
                    // example, 0.5 gives 16384. A value of 1.0 or more overflows the short.
                    rtg.Threshold = (short)(rtgNode.Threshold * 32768.0);
                    rtg.ConsiderThreshold = (short)(rtgNode.ConsiderThreshold * 32768.0);
                    rtg.ThresholdA = rtgNode.ThresholdA;
                    rtg.ThresholdB = rtgNode.ThresholdB;
                    rtg.ThresholdC = rtgNode.ThresholdC;
                    numberOfRTGs++;
                }

            // Adjust the final acquisition length to take the largest gate into account
            rtghw.AcqLength += maxLength + 20;

        }


        //Build the final hardware peak detect structure
        protected override nsHardware.AcqParams_AL8xGT AP_To_HW(AcqParams_AL8xGT ap)
        {
            // let the base AL8xGT handle a few things
            nsHardware.AcqParams_AL8xGT hw = base.AP_To_HW(ap);
            // Now do the special stuff
            nsHardware.AcqParams_AL8xGT_RTG hwRTG = (nsHardware.AcqParams_AL8xGT_RTG)hw;
            return hwRTG;
        }

        // Build result from hardware
        protected override AcqResult BuildAcqResult(nsHardware.Result rHW, AcqParams_AL8xGT ap)
        {
            return new AcqResult_RTG(ap);
        }

        // decode results from hardware
        protected override AcqResult AcqResultFromHW(nsHardware.Result rHW)
        {
            AcqResult_RTG rtgAP = (AcqResult_RTG)base.AcqResultFromHW(rHW);
            nsHardware.Result_RTG rtgHW = (nsHardware.Result_RTG)rHW;

            // We need to know how many enabled RTGS there are
            int countRTG = 0;
            // Enabled gates are counted, but the copy loop below takes the first countRTG entries.
            // That assumes the enabled gates come first.
            for (int i = 0; i < rtgHW.RTGGates.Length; i++)
                if (rtgHW.RTGGates[i].Enabled)
                    countRTG++;

            // Allocate some object to hold them
            rtgAP.RTGGateResults = new RTGGateResult[countRTG];

            for (int i = 0; i < countRTG; i++)
            {
                nsHardware.RTGGateResult hw = rtgHW.RTGGates[i];
                RTGGateResult result = new RTGGateResult(hw.Start, hw.Length, hw.Threshold, hw.ConsiderThreshold,
                    hw.APA, hw.APF, 
                    hw.TOFAP, hw.ECF, 
                    hw.TOFTC, hw.EAF, 
                    hw.TOFTA, hw.EBF,
                    hw.TOFTB, hw.Name, hw.Enabled);
                string parent = m_AP.GateTree.Parent(hw.Name);
                // Undoes the two-sample shift applied to ABS-referenced RTG starts in
                // SetupPeakDetectors, so the reported start matches the gate definition.
                if (parent == "ABS")
                    result.Start += 2;
                rtgAP.RTGGateResults[i] = result;
            }
            
            return rtgAP;
        }

        /// <summary>
        /// Calls the DLL method PerformDMAIntoUserBuffer with a
        /// hadle to an external buffer for DMA, such as from LabVIEW.
        /// </summary>
        /// <param name="ptr">Handle to pointer</param>
        /// <param name="size">Size of buffer in bytes</param>
        public unsafe void PerformDMAIntoUserBuffer(void* ptr, int size, bool DebugFill)
        {
            // Fills the whole buffer with 0xAD so that bytes the DMA did not write stand out.
            if (DebugFill)
            {
                byte* Ptr = (byte*)ptr;
                for (int i = 0; i < size; i++)
                    Ptr[i] = 0xad;
            }

            nsHardware.AcqParams_AL8xGT_RTG rtghw = (nsHardware.AcqParams_AL8xGT_RTG)m_APHW;
            // Hardware averaging needs a different transfer path than plain acquisition.
            if (rtghw.NumberOfResultsToHWAverage == 0)
                board.DoDMATransfer(ptr, size);
            else
                board.DoHWAveragedDMATransfer(ptr, size);
        }

        // New for Peak BDB
        public int DMASize(nsHardware.AcqParams_AL8xGT ap, int numTriggers)
        {
            int size = 0;

            // The board object is always the RTG hardware class created in CreateOurObjects, so
            // this cast holds.
            size = ((nsHardware.nsAL8xGT_RTG.AL8xGT_RTG)board).DMASize(ap, numTriggers);
            return size;
        }


        public override AcqResult BuildNewAcqResult(AcqParams_AL8xGT Ap)
        {
            return new AcqResult_RTG(Ap);
        }


        /// <summary>
        /// Performs peak detect on Result and returns an AcqResult
        /// </summary>
        /// <param name="ravg">Hardware result</param>
        /// <param name="Ap">Acquistion parameters</param>
        /// <param name="GateTree">Gate tree</param>
        /// <returns>AcqResult class object of results</returns>
        public override AcqResult PeakDetect(nsHardware.Result ravg, AcqParams_AL8xGT Ap, GateNode GateTree)
        {
            AcqResult peakAuto = base.PeakDetect(ravg, Ap, GateTree);

            return peakAuto;
        }


    }
}
