using System;
using nsNorriRix.nsHardware.nsAL8xGT_RTG;

namespace nsNorriRix.nsHardware
{
    /// <summary>
    /// Defines the set of acquisition parameters for an acquisition using the nsNorriRix.nsHardware.nsAL8xGT_RTG.DIGITIZER_ALx502 hardware module.
    /// 
    /// This class extends the nsNorriRix.nsHardware.AcqParams_AL8xGT class to add storage of RTG acquisition specific parameters.
    /// </summary>
    /// 
    [Serializable]
    public class AcqParams_AL8xGT_RTG: AcqParams_AL8xGT, IRTGAcqParams 
    {
        #region Data Members
        /// <summary>
        /// The same instance is also assigned to base Processing, so the two always refer to one
        /// object.
        /// </summary>
        public RTG_ProcessingSetup _RTG_Processing;

        #endregion

        #region Properties
        /// <summary>
        /// nsNorriRix.nsHardware.RTG_ProcessingSetup which defines the 
        /// set of peak detectors and support which the instance of 
        /// nsNorriRix.nsHardware.AcqParams_AL8xGT_RTG requests from the hardware.
        /// 
        /// This property wraps the base member Processing and only returns an instance of nsNorriRix.nsHardware.RTG_ProcessingSetup.
        /// 
        /// nsNorriRix.nsHardware.RTG_ProcessingSetup is nsNorriRix.nsHardware.ProcessingSetup with the addition of member RTG_PeakDetectors which allows access to nsNorriRix.nsHardware.RTG_PeakDetectorSetup objects.
        /// </summary>
        public nsNorriRix.nsHardware.RTG_ProcessingSetup RTG_Processing
        {
            get { return _RTG_Processing; }
            set { _RTG_Processing = value; }
        }

        public int DMAResultSize
        {
            get { return isDMAResultSize; }
            set { isDMAResultSize = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor.
        /// Configures thenumber of channels to the capability of the hardware with nsNorriRix.nsHardware.SupportHW.IProcessingCaps, sets the trigger class to nsNorriRix.nsHardware.nsAL8xGT.TriggerEdgeBoard_8xGT, and the clock to internal.
        /// </summary>
        /// 
        /// <param name="pc">nsNorriRix.nsHardware.SupportHW.IProcessingCaps, usually a reference to a class in the nsNorriRix.nsHardware.nsAL8xGT namespace.</param> 
        public AcqParams_AL8xGT_RTG(nsNorriRix.nsHardware.SupportHW.IProcessingCaps pc): base(pc)
        {
            // The trailing 2 is passed through unchanged. Processing is cast to the base type so
            // that base-class code sees the RTG setup.
            _RTG_Processing = new RTG_ProcessingSetup(pc.NumFollowers, pc.NumPeakDetectors, pc.NumGatesPerPeakDetector,2);
            Processing = (ProcessingSetup)_RTG_Processing;
        }

        /// <summary>
        /// Class copy constructor.  Initializes all the members of this instance with the values of the other instance with the exception of the Processing member as a fully deep copy can cause infinite recursion in the serialization system, and it is a unique instance.
        /// </summary>
        /// 
        /// <param name="ap">nsNorriRix.nsHardware.AcqParams_AL8xGT_RTG reference to an existing instance.</param>
        /// 

        public AcqParams_AL8xGT_RTG(AcqParams_AL8xGT_RTG ap):base((AcqParams_AL8xGT)ap)
        {
            // The setup is shared by reference rather than copied, so a clone and its source both
            // alter the same processing setup.
            _RTG_Processing = ap.RTG_Processing;
            base.Processing = (ProcessingSetup)_RTG_Processing;
        }
        #endregion

        #region object's (Implicit Interface) Methods 

        /// <summary>
        /// The clone is shallow for RTG_Processing because it goes through the copy constructor.
        /// </summary>
        public override object Clone()
        {
            return (object)new AcqParams_AL8xGT_RTG(this);
        }

        #endregion

        #region Access to Protected Members

       
        /// <summary>
        /// These members expose protected base members to code outside the class hierarchy. Only
        /// ProcessedTriggers is writable.
        /// </summary>
        public int Access_ProcessedTriggers
        {
            get {return ProcessedTriggers; }
            set { ProcessedTriggers = value; }
        }

        public int Access_isDMAFullWaveformLength
        {
            get {return isDMAFullWaveformLength; }
        }

        public int Access_isDMAWaveformLength
        {
            get { return isDMAWaveformLength; }
        }
        
        public int Access_GranularityOffset
        {
            get { return GranularityOffset; }
        
        }

        #endregion
    }
}
