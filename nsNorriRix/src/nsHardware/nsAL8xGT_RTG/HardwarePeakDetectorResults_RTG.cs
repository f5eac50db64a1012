namespace nsNorriRix.nsHardware.nsAL8xGT_RTG
{
    /// <summary>
    /// Class that defines the physical results returned by a Peak Detector instance.
    /// </summary>
    public class HardwarePeakDetectorResults_RTG : nsAL8xGT.HardwarePeakDetectorResults
    {
        #region Data Members

        /// <summary>
        /// The app Detected a Threshold_A  Ratio less than 1.0 crossing
        /// </summary>
        public bool ThresholdAFound;       //TOFTA
        /// <summary>
        /// The app Detected a Threshold_B  Ratio less than 1.0 crossing
        /// </summary>
        public bool ThresholdBFound;       //TOFTB
        /// <summary>
        /// Value of ThresholdA as a ratio of the max amplitude
        /// </summary>
        public double ThresholdA;
        /// <summary>
        /// Value of ThresholdB as a ratio of the max amplitude
        /// </summary>
        public double ThresholdB;
        /// <summary>
        /// Value of ThresholdC as a ratio of the max amplitude
        /// </summary>
        public double ThresholdC;

        /// <summary>
        /// The ADC Value of Max Amplitude
        /// </summary>
        public short APA;
        /// <summary>
        /// The APF flag defines if a value Exists in APA, if not it is arbitrary and shouldn't be used.
        /// </summary>
        public bool APF;
        /// <summary>
        /// The time of the Max Amplitude
        /// </summary>
        public int TOFAP;
        /// <summary>
        /// The physical first data point for a given cross of Threshold_A occured
        /// </summary>
        public int TOFTA;
        /// <summary>
        /// The physical first data point for a given cross of Threshold_B occured
        /// </summary>
        public int TOFTB;
        #endregion

        #region Construction
        /// <summary>
        /// Full Constructor Taking a PeakDetector(nsNorriRix.nsHardware.nsAL8xGT_RTG.RTG_PeakDetectorSetup) and a Gate(nsNorriRix.nsHardware.nsAL8xGT_RTG.RTG_GateSetup) Struures as Input.
        /// </summary>
        /// <param name="cpd">nsNorriRix.nsHardware.nsAL8xGT_RTG.RTG_PeakDetectorSetup</param>
        /// <param name="g">nsNorriRix.nsHardware.nsAL8xGT_RTG.RTG_GateSetup</param>
        public HardwarePeakDetectorResults_RTG(RTG_PeakDetectorSetup cpd, RTG_GateSetup g)
            : base((nsNorriRix.nsHardware.PeakDetectorSetup)cpd, (nsNorriRix.nsHardware.GateSetup)g)
        {
            // The ratios are copied from the gate, so later edits to the gate do not affect
            // results that have already been created.
            ThresholdA = g.ThresholdA;
            ThresholdB = g.ThresholdB;
            ThresholdC = g.ThresholdC;
        }
        #endregion
    }
}
