/*
 * Declares the contracts that tie the board hardware, acquisition, encoder and form layers
 * together. A board control exposes its board, acquisition settings and gate scope. Boards create
 * the data-collection object that runs an acquisition, and the acquisition interface reports
 * progress through events typed with the shared callback delegates. Both XML interfaces let
 * objects save and load their settings as strings; IXMLConfig adds a settable node name.
 */
using System.Drawing;
using System.Windows.Forms;
using nsNorriRix.nsAPI;

namespace nsCyvaBex
{
    public interface IXML
    {
        string ToXML();
        void FromXML(string Xml);
    }

    public interface IXMLConfig
    {
        string ConfigNodeName { get; set; }
        string ToXML();
        void FromXML(string XMLText);
    }

    public interface IAcqControl : IXML
    {
        AcqParams AcqParams { get; }
        void ShowHideAvgParams(bool Show);
        void ShowHideChanParams(bool Show);
    }

    public interface IAcquisition
    {
        event delegateStatusUpdate statusEvent;
        event delegateBoardsArmed armedEvent;
        event delegateAsyncCollectDone collectDoneEvent;
        event delegateDisplayError displayErrorEvent;
        event delegateDataReady dataEvent;
        /// <summary>
        /// Carries raw hardware results instead of AcqResult, matching the two result kinds a data
        /// collection can produce.
        /// </summary>
        event delegateDataReadyHW dataEventHW;
        void ClearDataEvent();
        void AsyncCollectData(int NumPoints, int PaT, bool DisplayAScans);
        void STOPCollecting();
        void StartWaveformUpdating();
        void StopWaveformUpdating();
    }

    public interface IBoard
    {
        int SerialNumber { get; }
        int BitsPerSample { get; }
        uint NumWFInMemory { get; }
        uint TriggerCount { get; }
        string Diagnostics { get; }
        string DiagnosticsBurnin { get; }
        void EncTrigMultiShotStart();
        void StartCollection(AcqParams ap, int trigsBetweenWFs);
        AcqResult[] CollectFreeRunning(int triggerCount);
        void StopCollection();
        /// <summary>
        /// Returns a DataCollectionBase; DataCollection_4108 takes the same arguments and needs the
        /// board passed to it to be an AL4108Board.
        /// </summary>
        DataCollectionBase CreateDataCollection(int BoardNumber, AcqParams a, int t, int n, bool SlowDMA, bool STF, bool HardwareReturnType);
        void DiagTestFunction(int type);
        string BoardType { get; }
        object Board { get; }
    }

    public interface IEncoder
    {
        int CurrentCount { get; }
        int LowerLimit { get; set; }
        int UpperLimit { get; set; }
        int Increment { get; set; }
        void ClearCounter();
    }

    public interface IMultiEncoder
    {
        IEncoder[] Encoders { get; }
    }

    /// <summary>
    /// A board control also acts as an encoder and saves itself to XML, so one object fills those
    /// roles too.
    /// </summary>
    public interface IBoardControl : IEncoder, IXML
    {
        event MethodInvoker eventBoardEnabledChanged;
        event delegateOpenFFT eventOpenFFT;
        event delegateOpenResult eventOpenResults;
        event delegateFreeRunResult eventFreeRunResult;
        void DisplayWaveform(AcqResult b);
        void DisplayWaveformHW(nsNorriRix.nsHardware.Result b);
        string[] ScanNames();
        string MyName { get; set; }
        IBoard Board { get; set; }
        bool BoardEnabled { get; set; }
        ALGateScopeControl GateControl { get; }
        IAcqControl AcqControl { get; }
        bool SaveWaveforms { get; }
        void StartFreeRunningCollect();
        void StopFreeRunningCollect();
        bool IsFreeRunning { get; }
        bool FreeRunSoftwareTrigger { get; set; }
        void CollectAndDisplay();
        Point Location { get; set; }
        Size Size { get; set; }
        string Name { get; set; }
        int TabIndex { get; set; }
        bool HideControls { get; set; }
        bool HideGateControls { get; set; }
        void TurnOnOffOtherControls(bool On);
    }

    public interface IFormInterface
    {
        event delegateFreeRunResult eventFreeRunResult;
        event delegateFreeRunError eventFreeRunError;
        int FreeRunSleep { get; set; }
        string MyName { get; }
        ALGateScopeControl GateControl { get; }
    }
}
