/*
 * Hosts one acquisition board in a WinForms user control, pairing an acquisition-settings panel
 * (acqControl) with a gate-and-scope display (gateControl). It turns the gate tree into board
 * parameters, collects results, and draws waveforms and gate results. A status thread polls the
 * encoder count and ADC temperature every 500 ms. An optional free-running thread calls
 * CollectAndDisplay in a loop, so the board, the Collecting flag and the display are shared
 * between those threads and the UI handlers. Init or the Board setter must run before any
 * collection, because NewBoardSetup binds the panel to the board and starts the status thread.
 * Results and state changes reach the host through five events, and the settings round-trip
 * through ToXML and FromXML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace nsCyvaBex
{
    /// <summary>
    /// Implements IBoardControl, IEncoder and IXML on top of UserControl. The encoder members read
    /// the last parameters built for a collection and write the acqControl input boxes.
    /// </summary>
    public class Acq8xGTBoardControl : UserControl, IFormInterface, IBoardControl, IEncoder, IXML
    {
        /// <summary>
        /// Delegate types that let a UI setter re-run itself on the thread that owns its control.
        /// SetlDebug uses delegateString; UpdateEncPos and UpdateTemp use delegateStringParam.
        /// </summary>
        private delegate void delegateString(String s);
        private delegate void delegateStringParam(String s);
        private delegate void delegateUpdateScope(nsNorriRix.nsAPI.AcqResult r);
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbEncoderPosition;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbTemp;
        private System.Windows.Forms.Timer WaveformUpdateTimer;
        private System.Windows.Forms.Button bOpenFFT;
        private System.Windows.Forms.CheckBox cbEnable;
        private System.Windows.Forms.Button bOpenResults;
        private System.Windows.Forms.Label lDisChan;
        private System.Windows.Forms.ComboBox cbChannel;
        private System.Windows.Forms.ComboBox cbMode;
        private System.Windows.Forms.Label lDispMode;
        private System.Windows.Forms.Label lDebug;
        private System.Windows.Forms.Button bCalAD;
        private System.Windows.Forms.CheckBox cbChan;
        private System.Windows.Forms.CheckBox cbPrimaryDeci;
        private System.Windows.Forms.Button bCE;
        private System.Windows.Forms.Button bE7;
        private System.Windows.Forms.Button bE0;
        private System.Windows.Forms.CheckBox cbSliceCont;
        private System.Windows.Forms.CheckBox cbSlice;
        private System.Windows.Forms.CheckBox cbSliceThres;
        private System.Windows.Forms.CheckBox cbFIFO;
        private System.Windows.Forms.NumericUpDown nuFLen;
        private System.Windows.Forms.CheckBox chkExternalClock;
        /// <summary>
        /// Designer container that owns WaveformUpdateTimer; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// au, av, aw, ax and ay hold the handler lists behind eventOpenFFT, eventOpenResults,
        /// eventFreeRunResult, eventFreeRunError and eventBoardEnabledChanged, in that order; the
        /// Fire methods invoke them after a null check.
        /// </summary>
        private delegateOpenFFT au;
        private delegateOpenResult av;
        private delegateFreeRunResult aw;
        private delegateFreeRunError ax;
        private MethodInvoker ay;
        public string myName;
        /// <summary>
        /// Created in InitializeComponent, so it exists before the constructor body adds the
        /// default gates to its tree.
        /// </summary>
        public ALGateScopeControl gateControl;
        /// <summary>
        /// Null until Init or the Board setter runs; every collect, status read and hardware button
        /// goes through it.
        /// </summary>
        private nsNorriRix.nsAPI.AL8xGT board;
        /// <summary>
        /// Parameters produced by the most recent BuildParams; stays null until the first
        /// collection, and the encoder limit getters return 0 until then.
        /// </summary>
        private nsNorriRix.nsAPI.AcqParams_AL8xGT ap;
        /// <summary>
        /// DisplayWaveform draws only while this is true; the timer tick sets it true.
        /// </summary>
        private bool OkToUpdateWaveform = true;
        /// <summary>
        /// Loop condition of CollectStatus; Dispose clears it so the status thread leaves its loop
        /// at the next check.
        /// </summary>
        private bool collectStatus = true;
        /// <summary>
        /// CollectFreeRunning is the requested state that the free-running loop tests on each pass.
        /// </summary>
        private bool CollectFreeRunning;
        /// <summary>
        /// Set by the free-running thread itself, so it reports whether the loop is actually
        /// running rather than merely requested.
        /// </summary>
        private bool CollectingFreeRunning;
        /// <summary>
        /// Guard that keeps CollectAndDisplay from starting while another call is still inside it;
        /// cleared in its finally block.
        /// </summary>
        private bool Collecting;
        private System.Threading.Thread FreeRunningThread;
        private System.Threading.Thread StatusThread;
        private bool boardEnabled = true;
        /// <summary>
        /// Pause in milliseconds between passes of the free-running loop, 50 by default.
        /// </summary>
        private int freeRunSleep = 50;
        private AL8xGTAcqControl acqControl; private System.Windows.Forms.Label lblCopyRight;
        private System.Windows.Forms.Panel pnlMiscControls;
        /// <summary>
        /// Last ADC temperature read by the status thread, kept as a whole number.
        /// </summary>
        public int ADCTemp;
        /// <summary>
        /// When true, BuildParams switches the trigger mode to software; when false, the trigger
        /// mode is left as cloned from acqControl.
        /// </summary>
        private bool freeRunSoftwareTrigger;
        /// <summary>
        /// Selects the collection path in CollectAndDisplay that starts a collection once and then
        /// reads from it. diagAlreadyStartCollected records that the start has happened, so the
        /// start runs only once and FreeRunningCollect knows to stop it afterwards.
        /// </summary>
        public bool diagUseSingleStartCollection;
        private bool diagAlreadyStartCollected;

        /// <summary>
        /// Thread-safe subscription without a lock. Snapshot the list, build the combined list, and
        /// store it with CompareExchange only if the field still holds the snapshot. If another
        /// thread changed the field in between, CompareExchange returns the newer list, a differs
        /// from b, and the loop retries on that list.
        /// </summary>
        public event delegateOpenFFT eventOpenFFT
        {
            add
            {
                delegateOpenFFT a = this.au;
                delegateOpenFFT b;

                do
                {
                    b = a;
                    delegateOpenFFT c = (delegateOpenFFT)System.Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateOpenFFT>(ref this.au, c, b);
                }
                while (a != b);
            }
            // Same retry loop with Delegate.Remove; removing a handler that was never added leaves
            // the list as it was.
            remove
            {
                delegateOpenFFT a = this.au;
                delegateOpenFFT b;

                do
                {
                    b = a;
                    delegateOpenFFT c = (delegateOpenFFT)System.Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateOpenFFT>(ref this.au, c, b);
                }
                while (a != b);
            }
        }

        /// <summary>
        /// Same compare-and-swap add and remove pattern as eventOpenFFT, over av;
        /// FireeventOpenResults passes this control to the handlers.
        /// </summary>
        public event delegateOpenResult eventOpenResults
        {
            add
            {
                delegateOpenResult a = this.av;
                delegateOpenResult b;

                do
                {
                    b = a;
                    delegateOpenResult c = (delegateOpenResult)System.Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateOpenResult>(ref this.av, c, b);
                }
                while (a != b);
            }
            remove
            {
                delegateOpenResult a = this.av;
                delegateOpenResult b;

                do
                {
                    b = a;
                    delegateOpenResult c = (delegateOpenResult)System.Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateOpenResult>(ref this.av, c, b);
                }
                while (a != b);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern over aw; raised once per acquisition result in
        /// CollectAndDisplay, before the scope is updated.
        /// </summary>
        public event delegateFreeRunResult eventFreeRunResult
        {
            add
            {
                delegateFreeRunResult a = this.aw;
                delegateFreeRunResult b;

                do
                {
                    b = a;
                    delegateFreeRunResult c = (delegateFreeRunResult)System.Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateFreeRunResult>(ref this.aw, c, b);
                }
                while (a != b);
            }
            remove
            {
                delegateFreeRunResult a = this.aw;
                delegateFreeRunResult b;

                do
                {
                    b = a;
                    delegateFreeRunResult c = (delegateFreeRunResult)System.Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateFreeRunResult>(ref this.aw, c, b);
                }
                while (a != b);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern over ax; raised from the free-running loop with the
        /// exception text.
        /// </summary>
        public event delegateFreeRunError eventFreeRunError
        {
            add
            {
                delegateFreeRunError a = this.ax;
                delegateFreeRunError b;

                do
                {
                    b = a;
                    delegateFreeRunError c = (delegateFreeRunError)System.Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateFreeRunError>(ref this.ax, c, b);
                }
                while (a != b);
            }
            remove
            {
                delegateFreeRunError a = this.ax;
                delegateFreeRunError b;

                do
                {
                    b = a;
                    delegateFreeRunError c = (delegateFreeRunError)System.Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<delegateFreeRunError>(ref this.ax, c, b);
                }
                while (a != b);
            }
        }

        /// <summary>
        /// Runs on the calling thread, which is the free-running thread when raised from
        /// FreeRunningCollect, so handlers that touch UI must marshal themselves.
        /// </summary>
        private void FireeventFreeRunError(string error) {
            if (ax != null)
                ax(error);
        }

        /// <summary>
        /// Same compare-and-swap pattern over ay; raised by SetEnable each time it runs.
        /// </summary>
        public event MethodInvoker eventBoardEnabledChanged
        {
            add
            {
                MethodInvoker a = this.ay;
                MethodInvoker b;

                do
                {
                    b = a;
                    MethodInvoker c = (MethodInvoker)System.Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<MethodInvoker>(ref this.ay, c, b);
                }
                while (a != b);
            }
            remove
            {
                MethodInvoker a = this.ay;
                MethodInvoker b;

                do
                {
                    b = a;
                    MethodInvoker c = (MethodInvoker)System.Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<MethodInvoker>(ref this.ay, c, b);
                }
                while (a != b);
            }
        }

        /// <summary>
        /// Builds the default gate tree: Absolute, then FSF under Absolute, then Data1 and Data2
        /// under FSF, so each parent exists before its children are added. The ALGateSettings
        /// numbers are passed as given.
        /// </summary>
        public Acq8xGTBoardControl() {
            this.InitializeComponent();
            // The Absolute gate is configured to start at 1 µs and run for 10 µs.
            ALGate a = this.gateControl.scope.GateTree.GetGate("Absolute");
            a.AbsoluteStartInSeconds = 0.000001M;
            a.LengthInSeconds = 0.000010M;
            a.GateColor = Color.Maroon;
            ALGateSettings a0 = new ALGateSettings(0.000001M, 0.000001M, 0.15M, false, ALPeakMode.RisingEdgeCrossing, 0);
            this.gateControl.GateTree.AddGate(a0, "FSF", "Absolute", Color.Yellow);
            a0 = new ALGateSettings(0.000016M, 0.000009M, 0.10M, false, ALPeakMode.Data, 0);
            this.gateControl.GateTree.AddGate(a0, "Data1", "FSF", Color.Tomato);
            a0 = new ALGateSettings(0.000006M, 0.000009M, 0.10M, false, ALPeakMode.Data, 0);
            this.gateControl.GateTree.AddGate(a0, "Data2", "FSF", Color.Blue);
            // Setting these indexes raises the selection handlers, which set display channel 0 and
            // Single display mode on gateControl.
            this.cbChannel.SelectedIndex = 0;
            this.cbMode.SelectedIndex = 0;
            // The calibration, channel and display-mode controls start hidden until a host calls
            // TurnOnOffOtherControls(true).
            this.TurnOnOffOtherControls(false);
        }//END METHOD - Acq8xGTBoardControl()

        /// <summary>
        /// Clears both loop flags before anything else, so the status and free-running loops leave
        /// at their next check. Any exception from aborting the status thread is discarded.
        /// </summary>
        protected override void Dispose(bool disposing) {
            collectStatus = false;
            CollectFreeRunning = false;
            if (disposing) {
                if (StatusThread != null) {
                    try {
                        StatusThread.Abort();
                    }
                    catch {
                    }
                }
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Read on every pass of the free-running loop, so a new value takes effect after the
        /// current sleep.
        /// </summary>
        public int FreeRunSleep {
            get {
                return freeRunSleep;
            }
            set {
                freeRunSleep = value;
            }
        }//END PROPERTY - FreeRunSleep()

        /// <summary>
        /// Reflects the running thread rather than the request: after StopFreeRunningCollect it
        /// stays true until the current pass ends and the loop has stopped the collection.
        /// </summary>
        public bool IsFreeRunning {
            get {
                return CollectingFreeRunning;
            }
        }//END PROPERTY - IsFreeRunning()

        public string MyName {
            get {
                return myName;
            }
            set {
                myName = value;
            }
        }//END PROPERTY - MyName()

        /// <summary>
        /// Creates the board object for the given board number, passing the second argument 2 as
        /// given, then binds the panels and starts the status thread.
        /// </summary>
        public void Init(int BoardNumber) {
            this.board = new nsNorriRix.nsAPI.AL8xGT(BoardNumber, 2);
            NewBoardSetup();
        }//END METHOD - Init()

        /// <summary>
        /// The getter wraps the current board in a new AL8xGTBoard on every read. The setter
        /// ignores null and any IBoard that is not an AL8xGTBoard; otherwise it rebinds through
        /// NewBoardSetup.
        /// </summary>
        public IBoard Board {
            get {
                return new AL8xGTBoard(this.board);
            }
            set {
                AL8xGTBoard al8xgtBoard = value as AL8xGTBoard;
                if (!(al8xgtBoard != null))
                    return;
                this.board = (nsNorriRix.nsAPI.AL8xGT)al8xgtBoard.Board;
                this.NewBoardSetup();
            }
        }// END PROPERTY - Board()

        public bool BoardEnabled {
            get {
                return boardEnabled;
            }
            set {
                SetEnable(value);
            }
        }//END PROPERTY - BoardEnabled()

        /// <summary>
        /// Any exception while reading the Absolute gate's settings yields false instead of
        /// propagating.
        /// </summary>
        public bool SaveWaveforms {
            get {
                try {
                    return this.gateControl.GateTree.GetGate("Absolute").CollectionSettings.CollectWF;
                }
                catch {
                    return false;
                }
            }
        }//END PROPERTY - SaveWaveforms()

        public nsNorriRix.nsAPI.AcqParams_AL8xGT AcqParams {
            get {
                return this.ap;
            }
        }//END PROPERTY - AcqParams()

        public ALGateScopeControl GateControl {
            get {
                return this.gateControl;
            }
        }//END PROPERTY - GateControl()

        public IAcqControl AcqControl {
            get {
                return this.acqControl;
            }
        }//END PROPERTY - AcqControl()

        /// <summary>
        /// Aborts a previous free-running thread if one exists. It then clears Collecting so the
        /// first pass is not blocked, and starts a lowest-priority background thread, so the thread
        /// does not keep the process alive on exit.
        /// </summary>
        public void StartFreeRunningCollect() {
            if (FreeRunningThread != null) {
                FreeRunningThread.Abort();
            }
            CollectFreeRunning = true;
            Collecting = false;
            FreeRunningThread = new System.Threading.Thread(new System.Threading.ThreadStart(FreeRunningCollect));
            FreeRunningThread.Name = MyName + " FreeRunning";
            FreeRunningThread.Priority = System.Threading.ThreadPriority.Lowest;
            FreeRunningThread.IsBackground = true;
            FreeRunningThread.Start();
        }//END METHOD - StartFreeRunningCollect()

        /// <summary>
        /// Only clears the request. The loop finishes its current pass, stops a started collection
        /// and then resets its own flags.
        /// </summary>
        public void StopFreeRunningCollect() {
            CollectFreeRunning = false;
        }//END METHOD - StopFreeRunningCollect()

        /// <summary>
        /// Lists one "gate:measurement" name per enabled output, in gate-tree order, and returns an
        /// empty array while the board is disabled. For example, a gate "Data1" with only positive
        /// peak and positive TOF enabled yields "Data1:PPA" then "Data1:TOFPP".
        /// </summary>
        public string[] ScanNames() {
            if (boardEnabled) {
                List<string> str = new List<string>();
                string[] allGateNames = GateControl.GateTree.GetAllGateNames();
                foreach (string str2 in allGateNames) {
                    ALGate gate = GateControl.GateTree.GetGate(str2);
                    // Absolute contributes at most the single name "WF:WF", and only when waveform
                    // collection is enabled; its other settings are skipped.
                    if (str2 == "Absolute") {
                        if (gate.CollectionSettings.CollectWF) {
                            str.Add("WF:WF");
                        }
                        continue;
                    }
                    // Edge-crossing gates contribute exactly one ":TOF" name, and their collection
                    // flags are not consulted.
                    if ((gate.PeakMode == ALPeakMode.FallingEdgeCrossing) || (gate.PeakMode == ALPeakMode.RisingEdgeCrossing)) {
                        str.Add(str2 + ":TOF");
                        continue;
                    }
                    // Every other gate adds one suffix per enabled flag, always in this fixed
                    // order.
                    if (gate.CollectionSettings.CollectAbsolutePeak) {
                        str.Add(str2 + ":APA");
                    }
                    if (gate.CollectionSettings.CollectAbsoluteTOF) {
                        str.Add(str2 + ":TOFAP");
                    }
                    if (gate.CollectionSettings.CollectPositivePeak) {
                        str.Add(str2 + ":PPA");
                    }
                    if (gate.CollectionSettings.CollectPositiveTOF) {
                        str.Add(str2 + ":TOFPP");
                    }
                    if (gate.CollectionSettings.CollectNegativePeak) {
                        str.Add(str2 + ":NPA");
                    }
                    if (gate.CollectionSettings.CollectNegativeTOF) {
                        str.Add(str2 + ":TOFNP");
                    }
                    if (gate.CollectionSettings.CollectTOFRisingEdge) {
                        str.Add(str2 + ":TOFRE");
                    }
                    if (gate.CollectionSettings.CollectTOFFallingEdge) {
                        str.Add(str2 + ":TOFFE");
                    }
                    if (gate.CollectionSettings.CollectThicknessAbsoluteTOF) {
                        str.Add(str2 + ":THAP");
                    }
                    if (gate.CollectionSettings.CollectThicknessNegativeTOF) {
                        str.Add(str2 + ":THNP");
                    }
                    if (gate.CollectionSettings.CollectThicknessPositiveTOF) {
                        str.Add(str2 + ":THPP");
                    }
                    if (gate.CollectionSettings.CollectThicknessTOFFallingEdge) {
                        str.Add(str2 + ":THFE");
                    }
                    if (gate.CollectionSettings.CollectThicknessTOFRisingEdge) {
                        str.Add(str2 + ":THRE");
                    }
                }
                return str.ToArray();
            }
            return new string[0];
        }//END METHOD - ScanNames()

        /// <summary>
        /// Draws each returned channel on the scope, then applies that channel's gate results. It
        /// does nothing while OkToUpdateWaveform is false.
        /// </summary>
        public void DisplayWaveform(nsNorriRix.nsAPI.AcqResult r) {
            if (OkToUpdateWaveform) {
                ALWaveform aLWaveform = null;
                for (int i = 0; i < r.Waveforms.Length; i++) {
                    // i indexes both Waveforms and ChanParams, so the parameters must hold at
                    // least as many channel entries as there are waveforms.
                    decimal num = (decimal) r.ap.ChanParams[i].InputRange.V;
                    gateControl.scope.SetVoltageRange(i, r.Waveforms.Length, num);
                    // Start offset = 1000 × start-from-trigger sample count ÷ SampleRate.mHz_long;
                    // for example, 200 samples and an mHz_long of 100 give 1000 × 200 / 100 =
                    // 2000.
                    decimal startTimeInMicroseconds = 1000M * (decimal) r.Waveforms[i].WaveformDataStartFromTrigger / (decimal) r.ap.SampleRate.mHz_long;
                    aLWaveform = new ALWaveform(r.Waveforms[i].Data, startTimeInMicroseconds, num, (decimal) r.ap.SampleRate.Hz);
                    gateControl.SetWaveform(i, r.Waveforms.Length, aLWaveform);
                    SetGateResults(aLWaveform, r, i);
                }
            }
        }//END METHOD - DisplayWaveform()

        /// <summary>
        /// Hardware-level variant that draws only channel 0 and reads only the first follower
        /// result to place or clear the FSF gate marker.
        /// </summary>
        public void DisplayWaveformHW(nsNorriRix.nsHardware.Result r) {
            if (OkToUpdateWaveform) {
                nsNorriRix.nsHardware.AcqParams_AL8xGT aparams = (nsNorriRix.nsHardware.AcqParams_AL8xGT)r.ap;
                nsNorriRix.nsHardware.ChanParams chanParams = (nsNorriRix.nsHardware.ChanParams)aparams.ChanParams[0];
                // The input range is divided by 1000 and the sample rate multiplied by 1,000,000.
                // For example, SampleRate 100 gives num2 = 100,000,000, and a start of 500 samples
                // then gives 500 / 100,000,000 = 0.000005.
                decimal num = ((decimal)chanParams.InputRange) / 1000M;
                decimal num2 = r.SampleRate * 1000000M;
                decimal startTimeInMicroseconds = (decimal)r.Waveforms[0].WaveformDataStartFromTrigger / num2;

                this.gateControl.scope.ScopeVoltageRange = num;
                ALWaveform alw = new ALWaveform(r.Waveforms[0].Data, startTimeInMicroseconds, (decimal)num, (decimal)num2);
                this.gateControl.SetWaveform(0, 1, alw);
                nsNorriRix.nsHardware.HWFollowerResult fres = r.Followers[0];
                if (fres.Found) {
                    // The follower's offset is subtracted before converting to time. For example,
                    // TOF 1200 and offset 200 at num2 = 100,000,000 give 1000 / 100,000,000 =
                    // 0.00001, used for both rising and falling edges.
                    int follow = fres.TOF - aparams.Processing.Followers[0].Offset;
                    decimal fsfTof = follow / num2;
                    // When no follower is found, the else branch clears both FSF flags and times
                    // to zero.
                    this.gateControl.GateTree.SetResultFSF("FSF", true, fsfTof, true, fsfTof);
                }
                else
                    this.gateControl.GateTree.SetResultFSF("FSF", false, 0, false, 0);
            }
        }//END METHOD - DisplayWaveformHW()

        /// <summary>
        /// Only shows or hides the external clock checkbox; the clock source changes only when its
        /// check state changes.
        /// </summary>
        public bool ShowExternalTrigger {
            get {
                return this.chkExternalClock.Visible;
            }
            set {
                this.chkExternalClock.Visible = value;
            }
        }//END PROPERTY - ShowExternalTrigger()

        public bool FreeRunSoftwareTrigger {
            get {
                return this.freeRunSoftwareTrigger;
            }
            set {
                this.freeRunSoftwareTrigger = value;
            }
        }

        /// <summary>
        /// Must run after board is assigned. It binds acqControl, builds the display name from
        /// board type and serial number, and starts a new status thread each time it is called.
        /// </summary>
        private void NewBoardSetup() {
            acqControl.Init(this.board);
            this.MyName = this.board.BoardType + " SN:" + this.board.SerialNumber;
            this.GateControl.BoardInfo = this.MyName;
            StatusThread = new System.Threading.Thread(new System.Threading.ThreadStart(CollectStatus));
            StatusThread.Name = this.MyName + " Status";
            StatusThread.Priority = System.Threading.ThreadPriority.Lowest;
            StatusThread.IsBackground = true;
            StatusThread.Start();
            // Boards without the dual-channel feature get the channel checkbox disabled, so they
            // stay in single-channel mode.
            bool a = this.board.board.hardware.Features.DualChannel;
            if (!a)
                this.cbChan.Enabled = false;
        }//END METHOD - NewBoardSetup()

        /// <summary>
        /// Works on a Clone of acqControl's parameters, stores it in ap, then adds one board gate
        /// per tree gate and sets trigger and decimation mode. Values handed to Time are seconds
        /// multiplied by 1,000,000.
        /// </summary>
        private nsNorriRix.nsAPI.AcqParams_AL8xGT BuildParams() {
            this.ap = (nsNorriRix.nsAPI.AcqParams_AL8xGT)((nsNorriRix.nsAPI.AcqParams)this.acqControl.AcqParams).Clone();
            // Both channel ranges are read up front, so the cloned parameters need two channel
            // entries even in single-channel mode.
            nsNorriRix.nsAPI.Voltage aVoltage1 = this.ap.ChanParams[0].InputRange;
            nsNorriRix.nsAPI.Voltage aVoltage2 = this.ap.ChanParams[1].InputRange;

            string[] allGateNames = this.gateControl.GateTree.GetAllGateNames();
            foreach (string str in allGateNames) {
                nsNorriRix.nsAPI.eEdgeMode edgeMode;
                // The tree's Absolute gate becomes the board gate "ABS", which other gates
                // reference as their followed gate.
                if (str == "Absolute") {
                    ALGate gate = this.gateControl.GateTree.GetGate("Absolute");
                    nsNorriRix.nsAPI.Time aTime1 = new nsNorriRix.nsAPI.Time(0L);
                    nsNorriRix.nsAPI.Time aTime2 = new nsNorriRix.nsAPI.Time(0L);

                    // While free running, the ABS gate spans the scope's visible window instead of
                    // the gate's own start and length.
                    if (CollectFreeRunning) {
                        aTime1 = new nsNorriRix.nsAPI.Time((double) this.gateControl.scope.ScopeDisplayStartTimeInSeconds * 1000000.0);
                        aTime2 = new nsNorriRix.nsAPI.Time((double) this.gateControl.scope.ScopeDisplayLengthInSeconds * 1000000.0);
                    }
                    else {
                        aTime1 = new nsNorriRix.nsAPI.Time((double) gate.AbsoluteStartInSeconds * 1000000.0);
                        aTime2 = new nsNorriRix.nsAPI.Time((double) gate.LengthInSeconds * 1000000.0);
                    }
                    this.ap.AddGate("ABS", aTime1, aTime2, 0.0, "ABS", nsNorriRix.nsAPI.eEdgeMode.Rising, 0, false);
                }
                else {
                    // Gate names without a tree node are skipped.
                    ALGateTreeNode gateTreeNode = this.gateControl.GateTree.GetGateTreeNode(str);
                    if (gateTreeNode != null) {
                        nsNorriRix.nsAPI.Time aTime1 = new nsNorriRix.nsAPI.Time((double) gateTreeNode.StartInSeconds * 1000000.0);
                        nsNorriRix.nsAPI.Time aTime2 = new nsNorriRix.nsAPI.Time((double) gateTreeNode.LengthInSeconds * 1000000.0);
                        // Channel 0 uses the first channel's range; any other channel number uses
                        // the second.
                        nsNorriRix.nsAPI.Voltage aVoltage3 = gateTreeNode.Channel == 0 ? aVoltage1 : aVoltage2;
                        // Threshold is passed as a fraction of half the input range; for example,
                        // 0.15 V on a 1.0 V range gives 0.15 / 0.5 = 0.3.
                        double num1 = (double) gateTreeNode.ThresholdVoltage / (aVoltage3.V / 2.0);
                        string str1 = "";
                        // Gates that follow Absolute are linked to "ABS". While free running, ABS
                        // starts at the display start, so the gate start is shifted by (absolute
                        // start − display start). For example, a start of 1 with Absolute at 5 and
                        // display at 0 becomes 1 + 5 − 0 = 6.
                        if (gateTreeNode.FollowedGateName == "Absolute") {
                            if (this.CollectFreeRunning) {
                                nsNorriRix.nsAPI.Time aTime3 = new nsNorriRix.nsAPI.Time((double) this.GateControl.GateTree.GetGate(gateTreeNode.FollowedGateName).AbsoluteStartInSeconds * 1000000.0);
                                aTime1 += aTime3 - new nsNorriRix.nsAPI.Time((double) this.gateControl.scope.ScopeDisplayStartTimeInSeconds * 1000000.0);
                            }
                            str1 = "ABS";
                        }
                        else
                            str1 = gateTreeNode.FollowedGateName;
                        // Gates that have children use RisingEdgeCrossing as Rising and every
                        // other peak mode as Falling, and never pass the absolute-threshold
                        // option.
                        if (gateTreeNode.NumberOfChildren > 0) {
                            if (gateTreeNode.PeakMode == ALPeakMode.RisingEdgeCrossing)
                                edgeMode = nsNorriRix.nsAPI.eEdgeMode.Rising;
                            else
                                edgeMode = nsNorriRix.nsAPI.eEdgeMode.Falling;
                            this.ap.AddGate(str, aTime1, aTime2, num1, str1, edgeMode, gateTreeNode.Channel, false);
                        }
                        else
                        {
                            // Leaf gates always use Rising and pass the node's AbsoluteThreshold
                            // setting.
                            this.ap.AddGate(str, aTime1, aTime2, num1, str1, nsNorriRix.nsAPI.eEdgeMode.Rising, gateTreeNode.Channel, gateTreeNode.AbsoluteThreshold);
                        }
                    }
                }
            }
            if (this.freeRunSoftwareTrigger)
                this.ap.TriggerMode = nsNorriRix.nsAPI.AcqParams.eTriggerMode.Software;
            // An unchecked primary-decimation box selects Secondary, so one of the two modes is
            // always written.
            if (this.cbPrimaryDeci.Checked)
                this.ap.DecimationMode = nsNorriRix.nsAPI.AcqParams_AL8xGT.eDecimationMode.Primary;
            else
                this.ap.DecimationMode = nsNorriRix.nsAPI.AcqParams_AL8xGT.eDecimationMode.Secondary;
            return this.ap;
        }//END METHOD - BuildParams()

        /// <summary>
        /// Called from the status thread; Invoke re-runs the method on the textbox's UI thread and
        /// blocks until the text is set.
        /// </summary>
        private void UpdateEncPos(string s) {
            if (this.tbEncoderPosition.InvokeRequired)
                this.tbEncoderPosition.Invoke((Delegate) new Acq8xGTBoardControl.delegateStringParam(this.UpdateEncPos), (object) s);
            else
                this.tbEncoderPosition.Text = s;
        }//END METHOD - UpdateEncPos()

        private void UpdateTemp(string s) {
            if (this.tbTemp.InvokeRequired)
                this.tbTemp.Invoke((Delegate) new Acq8xGTBoardControl.delegateStringParam(this.UpdateTemp), (object) s);
            else
                this.tbTemp.Text = s;
        }//END METHOD - UpdateTemp()

        /// <summary>
        /// Polls every 500 ms while collectStatus holds, reading the board only while enabled. An
        /// encoder count of 1234 shows as "1234.000 cnts" and a temperature of 45 as "45 deg C".
        /// Any exception ends the loop and the thread without a report.
        /// </summary>
        private void CollectStatus() {
            try {
                while (this.collectStatus) {
                    if (this.BoardEnabled) {
                        this.UpdateEncPos(string.Format("{0:f3} cnts", (object) this.board.EncCount));
                        this.ADCTemp = this.board.board.ADCTemperature;
                        this.UpdateTemp(string.Format("{0:f0} deg C", (object) ADCTemp));
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
            catch {
            }
        }//END METHOD - CollectStatus()

        /// <summary>
        /// Marshals to the label's thread like UpdateEncPos; a null string shows as empty text.
        /// </summary>
        public void SetlDebug(string s) {
            if (this.lDebug.InvokeRequired)
                this.lDebug.Invoke((Delegate) new Acq8xGTBoardControl.delegateString(this.SetlDebug), (object) s);
            else if (s != null)
                this.lDebug.Text = s;
            else
                this.lDebug.Text = "";
        }//END METHOD - SetlDebug()

        /// <summary>
        /// Draws every channel and its gate results without checking OkToUpdateWaveform, then
        /// writes the debug label from the result's back reference.
        /// </summary>
        private void UpdateScope(nsNorriRix.nsAPI.AcqResult rin) {
            ALWaveform alw = null;
            for (int i = 0; i < rin.Waveforms.Length; i++) {
                decimal voltageRange = (decimal) rin.ap.ChanParams[i].InputRange.V;
                decimal startTimeInMicroseconds = 1000M * (decimal) rin.Waveforms[i].WaveformDataStartFromTrigger / (decimal) rin.ap.SampleRate.mHz_long;
                this.gateControl.scope.SetVoltageRange(i, rin.Waveforms.Length, voltageRange);
                alw = new ALWaveform(rin.Waveforms[i].Data, startTimeInMicroseconds, voltageRange, (decimal) rin.ap.SampleRate.Hz);
                this.gateControl.SetWaveform(i, rin.Waveforms.Length, alw);
                this.SetGateResults(alw, rin, i);
            }
            if (rin.BackReference != null) {
                // BackReference is read as an object array whose element 4, when present, must be
                // a boxed uint, because the unbox cast needs that exact type. For example, 1500
                // with encoder 42 shows "TDC = 1500   Enc = 42"; a null back reference or element
                // clears the label.
                if (((object[])rin.BackReference)[4] != null) {
                    double tOFCount = (double) (uint) ((object[])rin.BackReference)[4];
                    string str = string.Format("TDC = {0}", tOFCount);
                    string s1 = str + string.Format("   Enc = {0}", (object) rin.EncoderValue);
                    this.SetlDebug(s1);
                }
                else
                    this.SetlDebug((string) null);
            }
            else
                this.SetlDebug((string) null);
        }//END METHOD - UpdateScope()

        /// <summary>
        /// Applies one channel's gate results in two passes: followers (edge flags and times)
        /// first, then non-follower gates with peaks and times. Sample positions become times
        /// relative to the named gate's AbsoluteStartInSeconds. Any exception ends this channel's
        /// update without a report.
        /// </summary>
        private void SetGateResults(ALWaveform alWF, nsNorriRix.nsAPI.AcqResult r, int Channel) {
            try {
                for (int i = 0; i < r.GateResults.Length; i++) {
                    nsNorriRix.nsAPI.GateResultElement gateResultElement = r.GateResults[i];
                    if (gateResultElement != null && gateResultElement.Follower) {
                        bool REF = gateResultElement.REF;
                        bool FEF = gateResultElement.FEF;
                        // Times are relative to the gate's own start; for example, a crossing
                        // converted to 0.000012 s in a gate starting at 0.000010 s is stored as
                        // 0.000002.
                        decimal TRE = alWF.ConvertSampleToTime((decimal) gateResultElement.TRE, false) - this.gateControl.GateTree.GetGate(gateResultElement.Name).AbsoluteStartInSeconds;
                        decimal TFE = alWF.ConvertSampleToTime((decimal) gateResultElement.TFE, false) - this.gateControl.GateTree.GetGate(gateResultElement.Name).AbsoluteStartInSeconds;
                        // Follower times are computed for every element but stored only for the
                        // channel being drawn.
                        if (gateResultElement.Channel == Channel)
                            this.gateControl.GateTree.SetResultFSF(gateResultElement.Name, REF, TRE, FEF, TFE);
                    }
                }
                // Second pass over the same results, restricted to non-follower gates on this
                // channel.
                for (int i = 0; i < r.GateResults.Length; i++) {
                    nsNorriRix.nsAPI.GateResultElement gateResultElement = r.GateResults[i];
                    if (gateResultElement != null && !gateResultElement.Follower && gateResultElement.Channel == Channel) {
                        decimal fre = alWF.ConvertSampleToTime((decimal) gateResultElement.TRE, false) - this.gateControl.GateTree.GetGate(gateResultElement.Name).AbsoluteStartInSeconds;
                        decimal tfe = alWF.ConvertSampleToTime((decimal) gateResultElement.TFE, false) - this.gateControl.GateTree.GetGate(gateResultElement.Name).AbsoluteStartInSeconds;
                        // Peak amplitudes go through the waveform's voltage conversion, and the
                        // peak times through the same time conversion and gate-start offset as the
                        // edges.
                        decimal ppa = alWF.ConvertSampleToVoltage((decimal) gateResultElement.PPA);
                        decimal npa = alWF.ConvertSampleToVoltage((decimal) gateResultElement.NPA);
                        decimal tpp = alWF.ConvertSampleToTime((decimal) gateResultElement.TPP, false) - this.gateControl.GateTree.GetGate(gateResultElement.Name).AbsoluteStartInSeconds;
                        decimal tnp = alWF.ConvertSampleToTime((decimal) gateResultElement.TNP, false) - this.gateControl.GateTree.GetGate(gateResultElement.Name).AbsoluteStartInSeconds;
                        this.gateControl.GateTree.SetResult(gateResultElement.Name, ppa, npa, gateResultElement.PPF, tpp, gateResultElement.NPF, tnp, gateResultElement.REF, fre, gateResultElement.FEF, tfe);
                    }
                }
                // The scope shows ghosted waveforms while the selected gate uses an absolute
                // threshold, and normal display otherwise or when no gate is selected.
                if (this.gateControl.GateTree.SelectedGate != null) {
                    if (this.gateControl.GateTree.SelectedGate.AbsoluteThreshold)
                        this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Ghosted;
                    else
                        this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
                }
                else
                    this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
            }
            catch (Exception ex) {
                ex.ToString();
            }
        }//END METHOD - SetGateResults()

        /// <summary>
        /// Runs one collect-and-draw cycle only when the board is enabled and no other cycle is in
        /// progress. Holding the board lock keeps other callers that lock the board from running at
        /// the same time. Collect errors are shown as scope text rather than thrown.
        /// </summary>
        public void CollectAndDisplay() {
            if (this.BoardEnabled && !this.Collecting) {
                try {
                    this.Collecting = true;
                    lock (this.board) {
                        try {
                            nsNorriRix.nsAPI.AcqResult[] aresult;

                            // The usual path builds fresh parameters and collects one acquisition
                            // per call. The diagnostic path starts a collection once and then
                            // reads one result per call.
                            if (!diagUseSingleStartCollection) {
                                nsNorriRix.nsAPI.AcqParams_AL8xGT _params = this.BuildParams();
                                // Slice switches come from the checkboxes; the threshold and
                                // window numbers are fixed and passed as given.
                                _params.SliceEnable = this.cbSlice.Checked;
                                _params.SliceContinous = this.cbSliceCont.Checked;
                                _params.SliceFIFO = this.cbFIFO.Checked;
                                // nuFLen runs from 0 to 250 with 100 as default, and its decimal
                                // value is cast to uint.
                                _params.SliceFIFOLength = (uint)this.nuFLen.Value;
                                _params.SliceThreshold = this.cbSliceThres.Checked;
                                _params.SliceThresChan = 1;
                                _params.SliceThresPol = false;
                                _params.SliceThresLength = 30000;
                                _params.SliceWinStart_1 = 0;
                                _params.SliceWinSize_1 = 460;
                                _params.SliceWinStart_2 = 920;
                                _params.SliceWinSize_2 = 460;
                                _params.SliceWinStart_3 = 2000;
                                _params.SliceWinSize_3 = 100;
                                _params.SliceWinStart_4 = 2200;

                                aresult = this.board.CollectAcquisition(_params, 1);
                            }
                            else {
                                // StartCollection runs only on the first diagnostic pass; later
                                // passes reuse it until FreeRunningCollect stops it.
                                if (!diagAlreadyStartCollected) {
                                    nsNorriRix.nsAPI.AcqParams_AL8xGT _paramscont = this.BuildParams();
                                    _paramscont.SliceEnable = this.cbSlice.Checked;
                                    _paramscont.SliceContinous = this.cbSliceCont.Checked;
                                    _paramscont.SliceFIFO = this.cbFIFO.Checked;
                                    _paramscont.SliceThreshold = this.cbSliceThres.Checked;
                                    _paramscont.SliceThresChan = 1;
                                    _paramscont.SliceThresPol = false;

                                    this.board.StartCollection(_paramscont, 0);
                                    diagAlreadyStartCollected = true;
                                }
                                aresult = this.board.CollectFreeRunning(1);
                            }

                            // Each result is announced to subscribers before it is drawn, so
                            // handlers see it even if drawing fails.
                            for (int i = 0; i < aresult.Length; i++) {
                                FireeventFreeRunResult(aresult[i]);
                                this.UpdateScope(aresult[i]);
                            }

                            // After a successful collect, the scope reports "PLL Unlocked" when
                            // the board's PLL is not locked and clears the text otherwise.
                            if (!this.board.PLLLocked)
                                this.gateControl.scope.DiagText = "PLL Unlocked";
                            else
                                this.gateControl.scope.DiagText = "";
                        }
                        catch (nsNorriRix.nsAPI.exDMATimeout) {
                            // A DMA timeout is reported as "Timeout", and Invalidate forces the
                            // scope to redraw with the new text.
                            this.gateControl.scope.DiagText = "Timeout";
                            this.gateControl.scope.Invalidate();
                        }
                        catch (Exception) {
                            // Other collect failures are shown as "PLL Unlocked" when the PLL is
                            // unlocked, since that state is checked first, and as "Error During
                            // Collect" otherwise.
                            if (!this.board.PLLLocked) {
                                this.gateControl.scope.DiagText = "PLL Unlocked";
                                this.gateControl.scope.Invalidate();
                            }
                            else {
                                this.gateControl.scope.DiagText = "Error During Collect";
                                this.gateControl.scope.Invalidate();
                            }
                        }
                    }
                }
                catch {
                }
                finally {
                    // Always released, so a failed cycle does not block later calls.
                    this.Collecting = false;
                }
            }
        }//END METHOD - CollectAndDisplay()

        /// <summary>
        /// Body of the free-running thread: collect, sleep FreeRunSleep milliseconds, and repeat
        /// until CollectFreeRunning is cleared. Cleanup then stops a started diagnostic collection
        /// and resets the flags.
        /// </summary>
        private void FreeRunningCollect() {
            this.CollectingFreeRunning = true;
            while (this.CollectFreeRunning) {
                try {
                    this.CollectAndDisplay();
                    System.Threading.Thread.Sleep(this.freeRunSleep);
                    // Disabling the board ends the loop after the current pass.
                    if (!this.BoardEnabled)
                        this.CollectFreeRunning = false;
                }
                catch (Exception ex) {
                    string str = ex.ToString();
                    // Exception text goes to eventFreeRunError subscribers and the loop continues.
                    this.FireeventFreeRunError(str);
                }
            }
            // StopCollection is needed only when the diagnostic path started one. Resetting
            // diagAlreadyStartCollected makes the next run start it again.
            if (diagAlreadyStartCollected)
                this.board.StopCollection();
            this.Collecting = false;
            this.CollectingFreeRunning = false;
            diagAlreadyStartCollected = false;
        }//END METHOD - FreeRunningCollect()

        /// <summary>
        /// Pauses the timer while setting the flag, then re-enables it so the next interval starts
        /// afresh.
        /// </summary>
        private void WaveformUpdateTimer_Tick(object sender, EventArgs e) {
            this.WaveformUpdateTimer.Enabled = false;
            this.OkToUpdateWaveform = true;
            this.WaveformUpdateTimer.Enabled = true;
        }//END METHOD - WaveformUpdateTimer_Tick()

        private void bOpenFFT_Click(object sender, EventArgs e) {
            FireOpenFFT();
        }//END METHOD - bOpenFFT_Click()

        /// <summary>
        /// Opens the programmatic gate dialog on this control's gate scope, modal and titled with
        /// the board name.
        /// </summary>
        private void bProgGates_Click(object sender, EventArgs e) {
            FormProgrammaticGates formProgrammaticGates = new FormProgrammaticGates(this.gateControl);
            formProgrammaticGates.Text = this.MyName;
            formProgrammaticGates.ShowDialog();
        }//END METHOD - bProgGates_Click()

        /// <summary>
        /// The checkbox and the BoardEnabled property share SetEnable, so both keep the same state.
        /// </summary>
        private void cbEnable_CheckedChanged(object sender, EventArgs e) {
            SetEnable(cbEnable.Checked);
        }//END METHOD - cbEnable_CheckedChanged()

        /// <summary>
        /// Stores the flag, then enables or disables the gate, acquisition and FFT controls and
        /// raises eventBoardEnabledChanged. When the value changes, setting cbEnable.Checked
        /// re-enters SetEnable through cbEnable_CheckedChanged. The nested call finds the box
        /// already at that value, so the re-entry stops there.
        /// </summary>
        private void SetEnable(bool enable) {
            this.boardEnabled = enable;
            this.cbEnable.Checked = enable;
            this.gateControl.Enabled = enable;
            this.acqControl.Enabled = enable;
            this.bOpenFFT.Enabled = enable;
            this.FireBoardEnabledChanged();
        }//END METHOD - SetEnable()

        /// <summary>
        /// Handlers receive this control as their argument.
        /// </summary>
        private void FireOpenFFT()
        {
            if (this.au != null)
            {
                this.au(this);
            }
        }

        private void FireBoardEnabledChanged() {
            if (this.ay != null)
                this.ay();
        }//END METHOD - FireBoardEnabledChanged()

        private void FireeventOpenResults() {
            if (this.av != null) {
                this.av(this);
            }
        }//END METHOD - FireeventOpenResults()

        private void FireeventFreeRunResult(nsNorriRix.nsAPI.AcqResult r) {
            if (this.aw != null) {
                this.aw(r);
            }
        }//END METHOD - FireeventFreeRunResult()

        private void bOpenResults_Click(object sender, EventArgs e) {
            this.FireeventOpenResults();
        }//END METHOD - bOpenResults_Click()

        /// <summary>
        /// Builds a BoardControl element holding the acquisition settings, the gate settings and
        /// four display values. Booleans are written as "True" or "False" and combo selections as
        /// indexes, for example &lt;DisplayMode&gt;0&lt;/DisplayMode&gt;.
        /// </summary>
        public string ToXML() {
            XmlDocument xmlDocument1 = new XmlDocument();
            XmlElement xmlElement = xmlDocument1.CreateElement("BoardControl");
            xmlDocument1.AppendChild((XmlNode)xmlElement);
            XmlDocument xmlDocument2 = new XmlDocument();
            xmlDocument2.XmlResolver = null;
            // The acquisition XML is parsed first, so a malformed string throws here, and its
            // OuterXml is nested inside AcqControl.
            xmlDocument2.LoadXml(this.acqControl.ToXML());
            xmlElement.InnerXml += "<AcqControl>" + xmlDocument2.OuterXml + "</AcqControl>";
            xmlElement.InnerXml += "<GateControl>" + this.gateControl.ToXML() + "</GateControl>";
            // Each append reassigns InnerXml, so the whole content is parsed again and must stay
            // well-formed after every step.
            xmlElement.InnerXml = xmlElement.InnerXml + "<Enabled>" + (object)this.BoardEnabled + "</Enabled>";
            xmlElement.InnerXml = xmlElement.InnerXml + "<TwoChannelMode>" + (object)this.cbChan.Checked + "</TwoChannelMode>";
            xmlElement.InnerXml = xmlElement.InnerXml + "<DisplayMode>" + (object)this.cbMode.SelectedIndex + "</DisplayMode>";
            xmlElement.InnerXml = xmlElement.InnerXml + "<DisplayChannel>" + (object)this.cbChannel.SelectedIndex + "</DisplayChannel>";
            return xmlDocument1.OuterXml;
        }//END METHOD - ToXML()

        /// <summary>
        /// Restores in the same layout ToXML writes. BoardControl, AcqControl and GateControl must
        /// exist, because a missing node makes the next member access throw. The four simple values
        /// are optional and fall back to enabled, single channel, mode 0 and channel 0 when absent
        /// or unparsable.
        /// </summary>
        public void FromXML(string Xml) {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(Xml);
            XmlNode xmlNode = xmlDocument.SelectSingleNode("BoardControl");
            this.acqControl.FromXML(xmlNode.SelectSingleNode("AcqControl").InnerXml);
            this.gateControl.FromXML(xmlNode.SelectSingleNode("GateControl").InnerXml);
            bool flag = true;
            try {
                flag = bool.Parse(xmlNode.SelectSingleNode("Enabled").InnerText);
            }
            catch {
            }
            // Goes through SetEnable, so the dependent controls follow and
            // eventBoardEnabledChanged is raised.
            this.BoardEnabled = flag;
            bool result1 = false;
            try {
                result1 = bool.Parse(xmlNode.SelectSingleNode("TwoChannelMode").InnerText);
            }
            catch {
            }
            // Changing the check state runs cbChan_CheckedChanged, which switches the board's
            // channel count.
            this.cbChan.Checked = result1;
            int result2 = 0;
            try {
                result2 = int.Parse(xmlNode.SelectSingleNode("DisplayMode").InnerText);
            }
            catch {
            }
            // Setting the index runs the selection handler, so the gate display mode follows; an
            // index outside the list throws.
            this.cbMode.SelectedIndex = result2;
            int num = 0;
            try {
                num = int.Parse(xmlNode.SelectSingleNode("DisplayChannel").InnerText);
            }
            catch {
            }
            this.cbChannel.SelectedIndex = num;
        }//END METHOD - FromXML()

        /// <summary>
        /// Reads the live count from the board, not from the last parameters.
        /// </summary>
        public int CurrentCount {
            get {
                return this.board.EncCount;
            }
        }//END PROPERTY - CurrentCount()

        /// <summary>
        /// Getters report the limit in the last built parameters. Setters only change acqControl's
        /// input box, so a new value reaches the board at the next BuildParams, and a value outside
        /// the box's range throws.
        /// </summary>
        public int LowerLimit {
            get {
                if (this.ap != null)
                    return this.ap.EncTrigger.LowerLimitPosition;
                else
                    return 0;
            }
            set {
                this.acqControl.nLowerLimit.Value = (decimal)value;
                
            }
        }//END PROPERTY - LowerLimit()

        public int UpperLimit {
            get {
                if (this.ap != null)
                    return this.ap.EncTrigger.UpperLimitPosition;
                else
                    return 0;
            }
            set {
                this.acqControl.nUpperLimit.Value = value;
            }
        }//END PROPERTY - UpperLimit()

        public int Increment {
            get {
                if (this.ap != null)
                    return this.ap.EncTrigger.Increment;
                else
                    return 0;
            }
            set {
                this.acqControl.nInc.Value = value;
            }
        }//END PROPERTY - Increment()

        /// <summary>
        /// Clears the count through the board's own method; bCE_Click instead writes 0 to the
        /// lower-level EncCount.
        /// </summary>
        public void ClearCounter() {
            board.ClearEncCount();
        }//END METHOD - ClearCounter()

        /// <summary>
        /// Designer layout: creates every child control, wires their handlers, enables
        /// WaveformUpdateTimer, and builds gateControl around a new gate tree. The constructor
        /// relies on it having run before it touches gateControl.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Acq8xGTBoardControl));
            this.label1 = new System.Windows.Forms.Label();
            this.tbEncoderPosition = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTemp = new System.Windows.Forms.TextBox();
            this.WaveformUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.bOpenFFT = new System.Windows.Forms.Button();
            this.cbEnable = new System.Windows.Forms.CheckBox();
            this.bOpenResults = new System.Windows.Forms.Button();
            this.lblCopyRight = new System.Windows.Forms.Label();
            this.pnlMiscControls = new System.Windows.Forms.Panel();
            this.chkExternalClock = new System.Windows.Forms.CheckBox();
            this.nuFLen = new System.Windows.Forms.NumericUpDown();
            this.cbFIFO = new System.Windows.Forms.CheckBox();
            this.cbSliceThres = new System.Windows.Forms.CheckBox();
            this.cbSliceCont = new System.Windows.Forms.CheckBox();
            this.cbSlice = new System.Windows.Forms.CheckBox();
            this.bCE = new System.Windows.Forms.Button();
            this.bE7 = new System.Windows.Forms.Button();
            this.bE0 = new System.Windows.Forms.Button();
            this.cbPrimaryDeci = new System.Windows.Forms.CheckBox();
            this.cbChan = new System.Windows.Forms.CheckBox();
            this.bCalAD = new System.Windows.Forms.Button();
            this.lDebug = new System.Windows.Forms.Label();
            this.cbMode = new System.Windows.Forms.ComboBox();
            this.lDispMode = new System.Windows.Forms.Label();
            this.lDisChan = new System.Windows.Forms.Label();
            this.cbChannel = new System.Windows.Forms.ComboBox();
            this.gateControl = new nsCyvaBex.ALGateScopeControl();
            ALGateTree algt = new nsCyvaBex.ALGateTree();
            this.acqControl = new nsCyvaBex.AL8xGTAcqControl();
            this.pnlMiscControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nuFLen)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbEncoderPosition
            // 
            resources.ApplyResources(this.tbEncoderPosition, "tbEncoderPosition");
            this.tbEncoderPosition.Name = "tbEncoderPosition";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbTemp
            // 
            resources.ApplyResources(this.tbTemp, "tbTemp");
            this.tbTemp.Name = "tbTemp";
            // 
            // WaveformUpdateTimer
            // 
            this.WaveformUpdateTimer.Enabled = true;
            this.WaveformUpdateTimer.Tick += new System.EventHandler(this.WaveformUpdateTimer_Tick);
            // 
            // bOpenFFT
            // 
            resources.ApplyResources(this.bOpenFFT, "bOpenFFT");
            this.bOpenFFT.Name = "bOpenFFT";
            this.bOpenFFT.Click += new System.EventHandler(this.bOpenFFT_Click);
            // 
            // cbEnable
            // 
            resources.ApplyResources(this.cbEnable, "cbEnable");
            this.cbEnable.Checked = true;
            this.cbEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbEnable.Name = "cbEnable";
            this.cbEnable.CheckedChanged += new System.EventHandler(this.cbEnable_CheckedChanged);
            // 
            // bOpenResults
            // 
            resources.ApplyResources(this.bOpenResults, "bOpenResults");
            this.bOpenResults.Name = "bOpenResults";
            this.bOpenResults.Click += new System.EventHandler(this.bOpenResults_Click);
            // 
            // lblCopyRight
            // 
            resources.ApplyResources(this.lblCopyRight, "lblCopyRight");
            this.lblCopyRight.Name = "lblCopyRight";
            // 
            // pnlMiscControls
            // 
            this.pnlMiscControls.Controls.Add(this.chkExternalClock);
            this.pnlMiscControls.Controls.Add(this.nuFLen);
            this.pnlMiscControls.Controls.Add(this.cbFIFO);
            this.pnlMiscControls.Controls.Add(this.cbSliceThres);
            this.pnlMiscControls.Controls.Add(this.cbSliceCont);
            this.pnlMiscControls.Controls.Add(this.cbSlice);
            this.pnlMiscControls.Controls.Add(this.bCE);
            this.pnlMiscControls.Controls.Add(this.bE7);
            this.pnlMiscControls.Controls.Add(this.bE0);
            this.pnlMiscControls.Controls.Add(this.cbPrimaryDeci);
            this.pnlMiscControls.Controls.Add(this.cbChan);
            this.pnlMiscControls.Controls.Add(this.bCalAD);
            this.pnlMiscControls.Controls.Add(this.lDebug);
            this.pnlMiscControls.Controls.Add(this.cbMode);
            this.pnlMiscControls.Controls.Add(this.lDispMode);
            this.pnlMiscControls.Controls.Add(this.lDisChan);
            this.pnlMiscControls.Controls.Add(this.cbChannel);
            this.pnlMiscControls.Controls.Add(this.tbTemp);
            this.pnlMiscControls.Controls.Add(this.label2);
            this.pnlMiscControls.Controls.Add(this.tbEncoderPosition);
            this.pnlMiscControls.Controls.Add(this.label1);
            this.pnlMiscControls.Controls.Add(this.bOpenFFT);
            this.pnlMiscControls.Controls.Add(this.cbEnable);
            this.pnlMiscControls.Controls.Add(this.bOpenResults);
            resources.ApplyResources(this.pnlMiscControls, "pnlMiscControls");
            this.pnlMiscControls.Name = "pnlMiscControls";
            // 
            // chkExternalClock
            // 
            resources.ApplyResources(this.chkExternalClock, "chkExternalClock");
            this.chkExternalClock.Name = "chkExternalClock";
            this.chkExternalClock.UseVisualStyleBackColor = true;
            this.chkExternalClock.CheckedChanged += new System.EventHandler(this.chkExternalClock_CheckedChanged);
            // 
            // nuFLen
            // 
            resources.ApplyResources(this.nuFLen, "nuFLen");
            this.nuFLen.Maximum = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.nuFLen.Name = "nuFLen";
            this.nuFLen.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // cbFIFO
            // 
            resources.ApplyResources(this.cbFIFO, "cbFIFO");
            this.cbFIFO.Name = "cbFIFO";
            this.cbFIFO.UseVisualStyleBackColor = true;
            // 
            // cbSliceThres
            // 
            resources.ApplyResources(this.cbSliceThres, "cbSliceThres");
            this.cbSliceThres.Name = "cbSliceThres";
            this.cbSliceThres.UseVisualStyleBackColor = true;
            // 
            // cbSliceCont
            // 
            resources.ApplyResources(this.cbSliceCont, "cbSliceCont");
            this.cbSliceCont.Name = "cbSliceCont";
            this.cbSliceCont.UseVisualStyleBackColor = true;
            // 
            // cbSlice
            // 
            resources.ApplyResources(this.cbSlice, "cbSlice");
            this.cbSlice.Name = "cbSlice";
            this.cbSlice.UseVisualStyleBackColor = true;
            // 
            // bCE
            // 
            resources.ApplyResources(this.bCE, "bCE");
            this.bCE.Name = "bCE";
            this.bCE.UseVisualStyleBackColor = true;
            this.bCE.Click += new System.EventHandler(this.bCE_Click);
            // 
            // bE7
            // 
            resources.ApplyResources(this.bE7, "bE7");
            this.bE7.Name = "bE7";
            this.bE7.UseVisualStyleBackColor = true;
            this.bE7.Click += new System.EventHandler(this.bE7_Click);
            // 
            // bE0
            // 
            resources.ApplyResources(this.bE0, "bE0");
            this.bE0.Name = "bE0";
            this.bE0.UseVisualStyleBackColor = true;
            this.bE0.Click += new System.EventHandler(this.bE0_Click);
            // 
            // cbPrimaryDeci
            // 
            resources.ApplyResources(this.cbPrimaryDeci, "cbPrimaryDeci");
            this.cbPrimaryDeci.Name = "cbPrimaryDeci";
            this.cbPrimaryDeci.UseVisualStyleBackColor = true;
            // 
            // cbChan
            // 
            resources.ApplyResources(this.cbChan, "cbChan");
            this.cbChan.Name = "cbChan";
            this.cbChan.Tag = "1";
            this.cbChan.UseVisualStyleBackColor = true;
            this.cbChan.CheckedChanged += new System.EventHandler(this.cbChan_CheckedChanged);
            // 
            // bCalAD
            // 
            resources.ApplyResources(this.bCalAD, "bCalAD");
            this.bCalAD.Name = "bCalAD";
            this.bCalAD.UseVisualStyleBackColor = true;
            this.bCalAD.Click += new System.EventHandler(this.bCalAD_Click);
            // 
            // lDebug
            // 
            resources.ApplyResources(this.lDebug, "lDebug");
            this.lDebug.Name = "lDebug";
            // 
            // cbMode
            // 
            this.cbMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMode.FormattingEnabled = true;
            this.cbMode.Items.AddRange(new object[] {
            resources.GetString("cbMode.Items"),
            resources.GetString("cbMode.Items1")});
            resources.ApplyResources(this.cbMode, "cbMode");
            this.cbMode.Name = "cbMode";
            this.cbMode.SelectedIndexChanged += new System.EventHandler(this.cbMode_SelectedIndexChanged);
            // 
            // lDispMode
            // 
            resources.ApplyResources(this.lDispMode, "lDispMode");
            this.lDispMode.Name = "lDispMode";
            // 
            // lDisChan
            // 
            resources.ApplyResources(this.lDisChan, "lDisChan");
            this.lDisChan.Name = "lDisChan";
            // 
            // cbChannel
            // 
            this.cbChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbChannel.FormattingEnabled = true;
            this.cbChannel.Items.AddRange(new object[] {
            resources.GetString("cbChannel.Items"),
            resources.GetString("cbChannel.Items1")});
            resources.ApplyResources(this.cbChannel, "cbChannel");
            this.cbChannel.Name = "cbChannel";
            this.cbChannel.SelectedIndexChanged += new System.EventHandler(this.cbChannel_SelectedIndexChanged);
            // 
            // gateControl
            // 
            gateControl.ConfigNodeName = "ALGateScopeControl";
            gateControl.DisplayMode = nsCyvaBex.eDisplayMode.Single;
            gateControl.FFTScope = null;
            algt.ConfigNodeName = "ALGateTree";
            algt.GatesLocked = false;
            gateControl.GateTree = algt;
            gateControl.HideGateControls = true;
            resources.ApplyResources(gateControl, "gateControl");
            gateControl.LockingPersist = false;
            gateControl.Name = "gateControl";
            gateControl.Persist = false;
            gateControl.ShowGateControl = false;
            gateControl.ShowThicknessControls = false;
            gateControl.UsePopupMenu = true;
            // 
            // acqControl
            // 
            this.acqControl.ConfigNodeName = "AcqControl";
            resources.ApplyResources(this.acqControl, "acqControl");
            this.acqControl.Name = "acqControl";
            // 
            // Acq8xGTBoardControl
            // 
            this.Controls.Add(gateControl);
            this.Controls.Add(this.pnlMiscControls);
            this.Controls.Add(this.lblCopyRight);
            this.Controls.Add(this.acqControl);
            this.Name = "Acq8xGTBoardControl";
            resources.ApplyResources(this, "$this");
            this.Resize += new System.EventHandler(this.Acq8xGTBoardControl_Resize);
            this.pnlMiscControls.ResumeLayout(false);
            this.pnlMiscControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nuFLen)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }//END METHOD - InitializeComponent()

        /// <summary>
        /// Passes straight through to gateControl.
        /// </summary>
        public bool HideGateControls {
            get {
                return this.gateControl.HideGateControls;
            }
            set {
                this.gateControl.HideGateControls = value;
            }
        }//END PROPERTY - HideGateControls()

        private bool _hideControls;
        /// <summary>
        /// Storing the flag and then calling DisplayControls shows or hides the acquisition panel
        /// and the misc panel at once, resizing the scope to match.
        /// </summary>
        public bool HideControls {
            get {
                return _hideControls;
            }
            set {
                _hideControls = value;
                DisplayControls();
                this.Refresh();
            }
        }

        private void Acq8xGTBoardControl_Resize(object sender, EventArgs e) {
            DoSizing();
        }//END METHOD - Acq8xGTBoardControl_Resize()

        /// <summary>
        /// Lays out the control with 12-pixel margins unless gateControl locks its layout. For
        /// example, a width of 800 gives a gate control 800 − 24 = 776 wide, and the bottom panels
        /// sit 12 pixels above the bottom edge.
        /// </summary>
        private void DoSizing() {
            if (!this.gateControl.LockingPersist) {
                this.lblCopyRight.Left = this.Width - this.lblCopyRight.Width - 5;
                this.lblCopyRight.Top = this.Height - this.lblCopyRight.Height - 10;
                this.pnlMiscControls.Top = this.Height - 12 - this.pnlMiscControls.Height;
                this.acqControl.Top = this.Height - 12 - this.acqControl.Height;
                this.gateControl.Width = this.Width - 12 - 12;
                this.gateControl.Top = 12;
                DisplayControls();
            }//END IF
        }//END METHOD - DoSizing()

        /// <summary>
        /// With the panels hidden, the scope takes height − 34; otherwise height − acqControl
        /// height − 36. For example, height 600 and acqControl 150 give 566 or 414.
        /// </summary>
        private void DisplayControls() {
            if (this._hideControls) {
                this.acqControl.Visible = false;
                this.pnlMiscControls.Visible = false;
                this.gateControl.Height = this.Height - 12 - 12 - 10;
            }
            else {
                this.acqControl.Visible = true;
                this.pnlMiscControls.Visible = true;
                this.gateControl.Height = this.Height - this.acqControl.Height - 12 - 12 - 12;
            }
        }//END METHOD - DisplayControls()

        /// <summary>
        /// Passes the combo index straight through as the display channel number.
        /// </summary>
        private void cbChannel_SelectedIndexChanged(object sender, EventArgs e) {
            int num = this.cbChannel.SelectedIndex;
            this.gateControl.SetDisplayChannel(num);
        }//END METHOD - cbChannel_SelectedIndexChanged()

        /// <summary>
        /// Index 0 maps to Single, 1 to All_Same and 2 to All_Own; any other index leaves the mode
        /// unchanged.
        /// </summary>
        private void cbMode_SelectedIndexChanged(object sender, EventArgs e) {
            switch (this.cbMode.SelectedIndex) {
                case 0:
                    this.gateControl.DisplayMode = eDisplayMode.Single;
                    break;
                case 1:
                    this.gateControl.DisplayMode = eDisplayMode.All_Same;
                    break;
                case 2:
                    this.gateControl.DisplayMode = eDisplayMode.All_Own;
                    break;
                default:
                    break;
            }
        }//END METHOD - cbMode_SelectedIndexChanged()

        /// <summary>
        /// Runs the hardware A/D calibration with the argument false.
        /// </summary>
        private void bCalAD_Click(object sender, EventArgs e) {
            this.board.board.hardware.CalibrateAD(false);
        }//END METHOD - bCalAD_Click()

        /// <summary>
        /// Uses Tag as the current channel count. Tag "2", or a board without dual channel,
        /// switches to one channel; otherwise it switches to two. Each branch then forces the box
        /// to match. On a single-channel board, checking the box runs the first branch, which
        /// unchecks it again, so the box reverts. On a dual-channel board the forced value already
        /// matches, so no further event fires.
        /// </summary>
        private void cbChan_CheckedChanged(object sender, EventArgs e) {
            bool a = this.board.board.hardware.Features.DualChannel;
            if (int.Parse((string)this.cbChan.Tag) == 2 || !a) {
                this.board.SetNumChannels(1);
                this.cbChan.Tag = (object)"1";
                this.acqControl.UpdateSampleRates(true);
                this.cbChan.Checked = false;
            }
            else {
                this.board.SetNumChannels(2);
                this.cbChan.Tag = (object)"2";
                this.acqControl.UpdateSampleRates(false);
                this.cbChan.Checked = true;
            }
        }//END METHOD - cbChan_CheckedChanged()

        /// <summary>
        /// Shows or hides the calibration button, the two-channel checkbox and the display channel
        /// and mode selectors together.
        /// </summary>
        public void TurnOnOffOtherControls(bool On) {
            if (On) {
                bCalAD.Visible = true;
                cbChan.Visible = true;
                lDisChan.Visible = true;
                cbChannel.Visible = true;
                lDispMode.Visible = true;
                cbMode.Visible = true;
            }
            else {
                bCalAD.Visible = false;
                cbChan.Visible = false;
                lDisChan.Visible = false;
                cbChannel.Visible = false;
                lDispMode.Visible = false;
                cbMode.Visible = false;
            }
        }//END METHOD - TurnOnOffOtherControls()

        /// <summary>
        /// Explicit IBoardControl members forward to the UserControl's own Location, Size, Name and
        /// TabIndex.
        /// </summary>
        System.Drawing.Point IBoardControl.Location {
            get {
                return base.Location;
            }
            set {
                base.Location = value;
            }
        }//END PROPERTY - Location()

        System.Drawing.Size IBoardControl.Size {
            get {
                return base.Size;
            }
            set {
                base.Size = value;
            }
        }//END PROPERTY - Size()

        string IBoardControl.Name {
            get {
                return base.Name;
            }
            set {
                base.Name = value;
            }
        }//END PROPERTY - Name()

        int IBoardControl.TabIndex {
            get {
                return base.TabIndex;
            }
            set {
                base.TabIndex = value;
            }
        }//END PROPERTY - TabIndex()

        /// <summary>
        /// Writes zero straight to the lower-level board's encoder count.
        /// </summary>
        private void bCE_Click(object sender, EventArgs e) {
            this.board.board.EncCount = 0;
        }//END METHOD - bCE_Click()

        /// <summary>
        /// bE0 writes 3 and bE7 writes 0 to the FPGA ENCFILTER register.
        /// </summary>
        private void bE0_Click(object sender, EventArgs e) {
            this.board.board.hardware.FPGA.ENCFILTER = (byte) 3;
        }//END METHOD - bE0_Click()

        private void bE7_Click(object sender, EventArgs e) {
            this.board.board.hardware.FPGA.ENCFILTER = (byte) 0;
        }//END METHOD - bE7_Click()

        /// <summary>
        /// Checking selects the external 10 MHz reference and unchecking the internal clock. Any
        /// exception is discarded, so the checkbox can show a state the board did not take.
        /// </summary>
        private void chkExternalClock_CheckedChanged(object sender, EventArgs e) {
            CheckBox _check = sender as CheckBox;
            try 
            {
                if (_check.Checked)
                {
                    board.UseExternal10MHz();
                }
                else
                {
                    board.UseInternalClock();
                }
            }
            catch
            { 
            }
        }
    }//END CLASS - Acq8xGTBoardControl

}//END NAMESPACE - nsCyvaBex
