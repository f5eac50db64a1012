/*
 * Hosts one tab per acquisition board, each holding a board-specific control, and relays events
 * from the acquisition controller and from those board controls to its own subscribers. Init has
 * to run before anything else: CreateACObject counts boards through the driver, builds an
 * AcqControllerBase, fills parallel per-board arrays and wires the controller events.
 * AsyncCollectData copies each enabled board's parameters and gate tree into the controller and
 * then starts collection. While data arrives, callbacks store the last result of each batch per
 * board, and a one-shot threading timer, re-armed on each tick while waveformUpdating is set,
 * marshals to the UI thread to draw the stored result for the selected tab. ToXML and FromXML
 * persist each board control's settings plus two hide flags.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

using nsNorriRix.nsAPI;


using System.Xml.Serialization;

using System.Drawing;
using System.Windows.Forms;

using nsNorriRix.nsHardware;

namespace nsCyvaBex {
    public partial class AcqMultiControl : UserControl, IMultiEncoder, IAcquisition, IXML {
        /// <summary>
        /// The threading timer is created with no due time, so it stays idle until
        /// StartWaveformUpdating arms it.
        /// </summary>
        public AcqMultiControl() {
            InitializeComponent();
            updateTimer_new = new System.Threading.Timer(UpdateTimer);
        }


        /// <summary>
        /// Set first from the driver's board count and then replaced by the controller's NumBoards;
        /// it sizes every per-board array below.
        /// </summary>
        private int numBoards;

        // ASRL objects
        AcqControllerBase acqController;
        /// <summary>
        /// boards, gateControls, acqControls, boardControls and the two waveform arrays are
        /// parallel, indexed by board number.
        /// </summary>
        IBoard[] boards;

        ALGateScopeControl[] gateControls;

        IAcqControl[] acqControls;
        IBoardControl[] boardControls;

        /// <summary>
        /// Holds per board the latest result not yet drawn; data callbacks write it and the
        /// timer-driven update clears it after drawing.
        /// </summary>
        AcqResult[] waveformUpdates;
        nsNorriRix.nsHardware.Result[] waveformUpdatesHW;

        /// <summary>
        /// Set by AsyncCollectData; when false, timer ticks skip drawing but still re-arm.
        /// </summary>
        bool displayAScans = true;

        // events
        public event delegateOpenFFT eventOpenFFT;
        public event delegateOpenResult eventOpenResults;
        public event delegateFreeRunResult eventFreeRunResult;

        // Timer for scope updates
        System.Threading.Timer updateTimer_new;
        // Cleared by StopWaveformUpdating, so a tick that is running then does not re-arm the timer.
        bool waveformUpdating;

        // Trace switch for the A-Scan control
        public TraceSwitch tsMainTrace = new TraceSwitch("AcqMultiControlAll", "Main Switch");

        /// <summary>
        /// Defaults written by ToXML; FromXML falls back to these same values when an element is
        /// missing or unparsable.
        /// </summary>
        bool _hideControls = false;
        bool _hideGateControls = true;

        #region Event Accessors

        /// <summary>
        /// The tab control is sized before its pages because page sizes are derived from the tab
        /// control's size.
        /// </summary>
        private void AcqMultiControlAll_Load(object sender, EventArgs e) {
            DoSizing();
            DoTabSizing();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The update timer fires on a pool thread and would go on invoking on this control.
            if (disposing) {
                // Cleared before disposing, so a tick already running skips its Change call on the
                // disposed timer, which would raise ObjectDisposedException.
                waveformUpdating = false;
                updateTimer_new.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FireOpenFFT(IFormInterface cnt) {
            if (eventOpenFFT != null) eventOpenFFT(cnt);
        }

        #endregion

        /// <summary>
        /// Initialize all the boards in the system and a controller for them -
        /// do not start acquisition.
        /// </summary>
        /// <param name="EventType">True->Use Interupt / False->Use Polling</param>
        /// <param name="FreeRunSoftwareTrigger">If the Triggering mode is Free-Run and SoftwareTrigger is the trigger to use 
        /// then this needs to be set to true so that the STOP Collecting function will work
        /// </param>
        private void CreateACObject(bool EventType, bool FreeRunSoftwareTrigger, bool Start8xGTsIn1GHz) {
            // The driver only supplies the initial board count; the controller then owns the
            // boards and its NumBoards replaces that count.
            ALDriver ald = new ALDriver();
            numBoards = ald.boards.Length;
            Trace.WriteLineIf(tsMainTrace.TraceInfo, string.Format("Using {0} A/D Board(s)", numBoards), "CreateAMObject");

            acqController = new AcqControllerBase(numBoards, null, Start8xGTsIn1GHz);
            acqController.HardwareEvents = EventType;

            numBoards = acqController.NumBoards;

            if (tsMainTrace.TraceVerbose) {
                for (int i = 0; i < acqController.boards.Length; i++) {
                    Trace.WriteLine(string.Format("  Board {0} is SerialNumber {1}", i, acqController.boards[i].SerialNumber));
                }
            }

            boards = new IBoard[numBoards];
            gateControls = new ALGateScopeControl[numBoards];

            acqControls = new IAcqControl[numBoards];
            boardControls = new IBoardControl[numBoards];

            waveformUpdates = new AcqResult[numBoards];
            waveformUpdatesHW = new Result[numBoards];





            // Removes the designer's placeholder page so the tab list holds only board pages.
            tabControl1.Controls.Clear();
            for(int i = 0; i < numBoards; i++) {
                boards[i] = acqController.boards[i];

                TabPage tp = new TabPage("Board" + i.ToString());
                tp.Name = "Board" + i.ToString();
                // Leaves an 8 by 26 pixel margin inside the tab control, the same margin
                // DoTabSizing reapplies on resize.
                tp.Size = new System.Drawing.Size(tabControl1.Width - 8, tabControl1.Height - 26);
                IBoardControl boardControl = null;

                // Create x200 Board Controls
                if (boards[i] is ALx200Board) {
                    boardControl = new Acqx200BoardControl();
                    boardControl.Location = new System.Drawing.Point(0, 0);
                    boardControl.Name = "Acq8200BoardControl" + i.ToString();
                    boardControl.Size = new System.Drawing.Size(776, 746);
                    boardControl.Board = boards[i];

                    tp.Controls.Add((Acqx200BoardControl)boardControl);
                }

                // Create a81G Board Controls
                if (boards[i] is AL81GBoard) {
                    boardControl = new Acq81GBoardControl();
                    boardControl.Location = new System.Drawing.Point(0, 0);
                    boardControl.Name = "Acq81GBoardControl" + i.ToString();
                    boardControl.Size = new System.Drawing.Size(760, 632);
                    boardControl.Board = boards[i];

                    tp.Controls.Add((Acq81GBoardControl)boardControl);
                }

                // Create a8xGT Board Controls
                if (boards[i] is AL8xGTBoard) {
                    boardControl = new Acq8xGTBoardControl();

                    // Only 8xGT controls show the external trigger setting, and only when the
                    // controller reports it uses an external trigger.
                    if (acqController.useExternalTrigger) {
                        Acq8xGTBoardControl boardControl8xGTControl = boardControl as Acq8xGTBoardControl;

                        boardControl8xGTControl.ShowExternalTrigger = true;
                    }

                    boardControl.Location = new System.Drawing.Point(0, 0);
                    boardControl.Name = "Acq8xGTBoardControl" + i.ToString();
                    boardControl.Size = new System.Drawing.Size(760, 732);
                    boardControl.Board = boards[i];

                    tp.Controls.Add((Acq8xGTBoardControl)boardControl);
                }

                // Create a4108 Board Controls
                if (boards[i] is AL4108Board) {
                    boardControl = new Acq4108BoardControl();
                    boardControl.Location = new System.Drawing.Point(0, 0);
                    boardControl.Name = "Acq4108BoardControl" + i.ToString();
                    boardControl.Size = new System.Drawing.Size(760, 732);
                    boardControl.Board = boards[i];

                    tp.Controls.Add((Acq4108BoardControl)boardControl);
                }

                // Create Shell Board Controls
                if (boards[i] is ALShellBoard) {
                    boardControl = new AcqShellBoardControl();
                    boardControl.Location = new System.Drawing.Point(0, 0);
                    boardControl.Name = "AcqShellBoardControl" + i.ToString();
                    boardControl.Size = new System.Drawing.Size(760, 732);
                    boardControl.Board = boards[i];

                    tp.Controls.Add((AcqShellBoardControl)boardControl);
                }

                // Everything below runs only for a board that got a control, so the arrays are
                // filled and the tab is added together.
                if (boardControl != null) {
                    boardControl.TabIndex = i;

                    gateControls[i] = boardControl.GateControl;

                    acqControls[i] = boardControl.AcqControl;
                    boardControls[i] = boardControl;
                    // Board control events are forwarded unchanged to this control's own events,
                    // so callers subscribe once for all boards.
                    boardControls[i].eventOpenFFT += AcqMultiControlAll_eventOpenFFT;

                    boardControls[i].eventBoardEnabledChanged += AcqMultiControlAll_eventBoardEnabledChanged;
                    boardControls[i].eventOpenResults += AcqMultiControlAll_eventOpenResults;
                    boardControls[i].eventFreeRunResult += AcqMultiControlAll_eventFreeRunResult;

                    boardControl.FreeRunSoftwareTrigger = FreeRunSoftwareTrigger;


                    // The tab caption set above is replaced by the board control's own name.
                    tp.Text = boardControl.MyName;
                    tabControl1.Controls.Add(tp);

                }

            }

            // Controller events are wired after every array is filled, so the callbacks can index
            // them by board number.
            acqController.armedEvent += new delegateBoardsArmed(am_armedEvent);
            acqController.CollectDoneEvent += new delegateAsyncCollectDone(am_CollectDoneEvent);
            acqController.DataEvent += new delegateDataReady(am_DataEvent);
            acqController.dataEventHW += new delegateDataReadyHW(acqController_dataEventHW);
            acqController.DisplayErrorEvent += new delegateDisplayError(am_DisplayErrorEvent);
            acqController.statusEvent += new delegateStatusUpdate(am_statusEvent);
        }

        #region "Board Control Events"

        void AcqMultiControlAll_eventOpenResults(IFormInterface cnt) {
            FireeventOpenResults(cnt);
        }

        void AcqMultiControlAll_eventFreeRunResult(AcqResult r) {
            FireeventFreeRunResult(r);
        }

        /// <summary>
        /// Explicit backing field so FireBoardEnabledChanged can test for subscribers before
        /// invoking.
        /// </summary>
        MethodInvoker _BoardEnableChanged;
        public event MethodInvoker eventBoardEnableChanged {
            add {
                _BoardEnableChanged += value;
            }
            remove {
                _BoardEnableChanged -= value;
            }
        }

        private void FireBoardEnabledChanged() {
            if (_BoardEnableChanged != null) _BoardEnableChanged();
        }

        void AcqMultiControlAll_eventBoardEnabledChanged() {
            FireBoardEnabledChanged();
        }

        void AcqMultiControlAll_eventOpenFFT(IFormInterface cnt) {
            FireOpenFFT(cnt);
        }

        #endregion

        public void Init(bool EventType, bool FreeRunSoftwareTrigger) {
            CreateACObject(EventType, FreeRunSoftwareTrigger, false);
        }

        public void Init(bool EventType, bool FreeRunSoftwareTrigger, bool Start8xGTsIn1GHz) {
            CreateACObject(EventType, FreeRunSoftwareTrigger, Start8xGTsIn1GHz);
        }

        public IBoard[] Boards {
            get {
                return boards;
            }
        }

        public ALGateScopeControl[] GateControls {
            get {
                return gateControls;
            }
        }

        public IAcqControl[] AcqControls {
            get {
                return acqControls;
            }
        }

        public IBoardControl[] BoardControls {
            get {
                return boardControls;
            }
        }

        /// <summary>
        /// The selected tab index doubles as the board index into boardControls and the waveform
        /// arrays.
        /// </summary>
        public int SelectedChannel {
            get { return tabControl1.SelectedIndex; }
        }

        public void CollectSingleShot() {
            // Collects and displays on the selected board only.
            boardControls[SelectedChannel].CollectAndDisplay();
        }


        public void TurnOnOffOtherControls(bool On) {
            foreach (IBoardControl c in boardControls)
                c.TurnOnOffOtherControls(On);
        }

        /// <summary>
        /// Only records the result; drawing waits for a timer tick, so any results arriving between
        /// ticks overwrite each other and only the last is shown.
        /// </summary>
        private void DisplayWaveformDuringAsync(int BoardNum, AcqResult b) {
            waveformUpdates[BoardNum] = b;
        }

        private void DisplayWaveformDuringAsyncHW(int BoardNum, Result b) {
            waveformUpdatesHW[BoardNum] = b;
        }

        #region AcqController Events
        void am_statusEvent(string s) {
            if (_StatusUpdate != null) _StatusUpdate(s);
        }

        void am_DisplayErrorEvent(string error) {
            if (_DisplayError != null) _DisplayError(error);
        }

        /// <summary>
        /// Only a batch whose length equals pointsAtATime is queued for display, and only its last
        /// element; with PaT 50 a 50-result batch queues b[49], while a shorter batch is forwarded
        /// to subscribers without being displayed. Returns true in every case.
        /// </summary>
        bool am_DataEvent(int BoardNum, AcqResult[] b, uint Triggers, uint MaxAcq) {
            int boardnum = b.Length;
            if (boardnum == pointsAtATime) DisplayWaveformDuringAsync(BoardNum, b[boardnum - 1]);

            if (_DataReady != null) _DataReady(BoardNum, b, Triggers, MaxAcq);
            return true;
        }

        /// <summary>
        /// Same rule as am_DataEvent for hardware Result batches, queued in waveformUpdatesHW.
        /// </summary>
        bool acqController_dataEventHW(int BoardNum, Result[] b, uint Triggers, uint MaxAcq) {
            int boardnum = b.Length;
            if (boardnum == pointsAtATime) DisplayWaveformDuringAsyncHW(BoardNum, b[boardnum - 1]);
            
            if (_DataReadyHW != null) _DataReadyHW(BoardNum, b, Triggers, MaxAcq);
            return true;
        }

        void am_CollectDoneEvent(bool Error, string ErrorString) {
            // Stops the form timer before telling subscribers that collection finished.
            updateTimer.Enabled = false;
            if (_AsyncCollectDone != null) _AsyncCollectDone(Error, ErrorString);
        }

        void am_armedEvent() {
            if (_BoardsArmed != null) _BoardsArmed();
        }
        #endregion AcqController Events

        /// <summary>
        /// Takes the pending result for the selected tab only; other boards keep theirs until their
        /// tab is selected and a newer result replaces them. A result whose first waveform has 10
        /// or fewer samples is not drawn, but its slot is cleared either way.
        /// </summary>
        private void UpdateWaveforms() {
            int selchan = tabControl1.SelectedIndex;
            AcqResult ar = waveformUpdates[selchan];
            if (ar != null) {
                if (ar.Waveforms[0].Data.Length > 10) boardControls[selchan].DisplayWaveform(ar);
                waveformUpdates[selchan] = null;
            }
        }

        private void UpdateWaveformsHW() {
            int selchan = tabControl1.SelectedIndex;
            Result ar = waveformUpdatesHW[selchan];
            if (ar != null) {
                if (ar.Waveforms[0].Data.Length > 10) boardControls[selchan].DisplayWaveformHW(ar);
                waveformUpdatesHW[selchan] = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; each Invoke blocks until the UI thread has run the update,
        /// first for the pending AcqResult and then for the pending hardware Result.
        /// </summary>
        private void UpdateTimer(Object sender) {
            if (displayAScans) {
                if (tabControl1.InvokeRequired) {
                    tabControl1.Invoke(new MethodInvoker(UpdateWaveforms));
                    tabControl1.Invoke(new MethodInvoker(UpdateWaveformsHW));
                } else {
                    UpdateWaveforms();
                }
            }
            // With an infinite period, each tick schedules the next one 10 ms after it finishes,
            // so ticks never overlap however long drawing takes.
            if (waveformUpdating) updateTimer_new.Change(10, System.Threading.Timeout.Infinite);
        }

        private void FireeventOpenResults(IFormInterface cnt) {
            if (eventOpenResults != null) eventOpenResults(cnt);
        }

        private void FireeventFreeRunResult(AcqResult r) {
            if (eventFreeRunResult != null) eventFreeRunResult(r);
        }

        #region IMultiEncoder Members
        public IEncoder[] Encoders {
            // The cast returns the boardControls array itself, so callers see the same instances.
            get { return (IEncoder[])boardControls; }
        }
        #endregion


        #region IAcquisition Members

        /// <summary>
        /// Explicit add/remove accessors over private delegate fields let the forwarding methods
        /// test for subscribers and let ClearDataEvent drop them all at once.
        /// </summary>
        delegateStatusUpdate _StatusUpdate;
        public event delegateStatusUpdate statusEvent {
            add {
                _StatusUpdate += value;
            }
            remove {
                _StatusUpdate -= value;
            }
        }

        delegateBoardsArmed _BoardsArmed;
        public event delegateBoardsArmed armedEvent {
            add {
                _BoardsArmed += value;
            }
            remove {
                _BoardsArmed -= value;
            }
        }

        delegateAsyncCollectDone _AsyncCollectDone;
        public event delegateAsyncCollectDone collectDoneEvent {
            add {
                _AsyncCollectDone += value;
            }
            remove {
                _AsyncCollectDone -= value;
            }
        }

        delegateDisplayError _DisplayError;
        public event delegateDisplayError displayErrorEvent {
            add {
                _DisplayError += value;
            }
            remove {
                _DisplayError -= value;
            }
        }

        delegateDataReady _DataReady;
        public event delegateDataReady dataEvent        {
            add {
                _DataReady += value;
            }
            remove {
                _DataReady -= value;
            }
        }

        delegateDataReadyHW _DataReadyHW;
        public event delegateDataReadyHW dataEventHW {
            add {
                _DataReadyHW += value;
            }
            remove {
                _DataReadyHW -= value;
            }
        }

        /// <summary>
        /// Removes every dataEvent subscriber; dataEventHW subscribers stay attached.
        /// </summary>
        public void ClearDataEvent() {
            _DataReady=null;
        }

        public void STOPCollecting() {
            acqController.STOPCollecting();
        }

        public void AbortCollecting() {
            acqController.AbortCollecting();
        }

        public int NumberofBoards() {
            // Reads the boards array, so Init must have run first.
            return boards.Length;
        }

        public void StartFreeRunning() {
            // Screen updates stop first; each board control then runs its own free-run collection.
            StopWaveformUpdating();
            foreach (IBoardControl c in boardControls)
                c.StartFreeRunningCollect();
        }

        /// <summary>
        /// Stops boards one at a time and pumps UI messages while each still reports free-running,
        /// so work it posts to the UI thread can complete; a board that never clears IsFreeRunning
        /// keeps this loop running.
        /// </summary>
        public void StopFreeRunning() {
            foreach (IBoardControl c in boardControls) {
                c.StopFreeRunningCollect();
                while (c.IsFreeRunning) {
                    Application.DoEvents();
                }
            }
        }

        public void StartWaveformUpdating() {
            waveformUpdating = true;
            // The first tick comes 100 ms after this call; later ticks follow 10 ms after each one
            // ends.
            updateTimer_new.Change(100, System.Threading.Timeout.Infinite);
        }

        public void StopWaveformUpdating() {
            waveformUpdating = false;
            // Setting both times to Infinite cancels pending ticks; a tick already running sees
            // the cleared flag and does not re-arm.
            updateTimer_new.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Prefixes each scan name with its board index, so board 1's scan "X" becomes "Brd1:X".
        /// </summary>
        public string[] ScanNames() {
            List<string> names = new List<string>();

            for (int i = 0; i < boardControls.Length; i++) {
                string[] bnames = boardControls[i].ScanNames();
                foreach (string s in bnames)
                    names.Add(string.Format("Brd{0}:{1}", i, s));
            }

            return names.ToArray();
        }

        /// <summary>
        /// Samples per waveform are the Absolute gate's length in seconds times the sample rate,
        /// truncated to int; the length goes into Time scaled by 1E6 and comes back through sec, so
        /// a 20 µs gate at 100 MHz gives 2000.
        /// </summary>
        public int WaveformSize(int chan) {
            // the sample rate is set in the acq params
            // multiply by the time length of the scan
            double SampleRate = acqControls[chan].AcqParams.SampleRate.Hz;
            ALGate g = GateControls[chan].GateTree.GetGate("Absolute");
            nsNorriRix.nsAPI.Time gatetime = new Time((double)g.LengthInSeconds * 1E6);
            int ALen = (int)(gatetime.sec * SampleRate);
            return ALen;
        }

        public int BitsPerSample(int chan) {
            return boards[chan].BitsPerSample;
        }

        public short[] Waveform(int chan) {
            // Returns the data of the first waveform held by the channel's gate control.
            return GateControls[chan].GetWaveform(0).WaveformData;
        }

        /// <summary>
        /// Batch size from the last AsyncCollectData call; data callbacks compare each batch's
        /// length against it.
        /// </summary>
        private int pointsAtATime;

        public void AsyncCollectData(int NumPoints,int PaT, bool DisplayAScans) {
            displayAScans = DisplayAScans;

            // Copy over AcqParams
            // needs to be done here as the params might have to undergo some fixing
            // for the selected board type
            for (int i = 0; i < acqControls.Length; i++) {
                // A disabled board only gets boardEnables false; its controller parameters are
                // left as they were.
                if (boardControls[i].BoardEnabled) {
                    // Cloned so the gates added below go into the controller's copy rather than
                    // the board control's parameters.
                    acqController.AcqParams[i] = (nsNorriRix.nsAPI.AcqParams)acqControls[i].AcqParams.Clone();

                    // Special work for the nAcqParams_ALShell type
                    if (acqController.AcqParams[i] is nsNorriRix.nsAPI.AcqParams_ALShell) {
                        ((nsNorriRix.nsAPI.AcqParams_ALShell)acqController.AcqParams[i]).wfParams = new WFParams_ALShell(
                            ((AcqShellBoardControl)boardControls[i]).WaveformSettings);
                    }

                    // create gates
                    Voltage v = acqController.AcqParams[i].ChanParams[0].InputRange;
                    // The Absolute gate is renamed "ABS"; every other gate keeps its name and is
                    // added only if the gate tree returns a node for it.
                    string[] gatenames = GateControls[i].GateTree.GetAllGateNames();
                    foreach (string Name in gatenames) {
                        if (Name == "Absolute") {
                            ALGate tmp_g = GateControls[i].GateTree.GetGate("Absolute");
                            Time abs_start = new Time((double)tmp_g.AbsoluteStartInSeconds * 1e6);
                            Time abs_length = new Time((double)tmp_g.LengthInSeconds * 1e6);
                            // When waveforms are not saved and MultiTriggerCount is below 2, the
                            // ABS gate length is replaced with a fixed Time(0.01).
                            if (!boardControls[i].SaveWaveforms) {
                                if (acqController.AcqParams[i].MultiTriggerCount < 2)
                                    abs_length = new Time(0.01);
                            }

                            acqController.AcqParams[i].AddGate("ABS", abs_start, abs_length, 0, "ABS", eEdgeMode.Rising, 0, false);
                        } else {
                            ALGateTreeNode n = GateControls[i].GateTree.GetGateTreeNode(Name);
                            if (n != null) {
                                Time start = new Time((double)n.StartInSeconds * 1e6);
                                Time length = new Time((double)n.LengthInSeconds * 1e6);
                                // Threshold is expressed as a fraction of half the input range:
                                // 0.5 V against a 2 V range gives 0.5 / 1.0 = 0.5.
                                double threshold = (double)n.ThresholdVoltage / (v.V / 2.0);
                                string follgate = "";
                                // Maps a gate following Absolute onto the "ABS" name used for that
                                // gate above.
                                if (n.FollowedGateName == "Absolute")
                                    follgate = "ABS";
                                else
                                    follgate = n.FollowedGateName;

                                // Only gates with children take their edge mode from PeakMode;
                                // gates without children are always added with Rising.
                                if (n.NumberOfChildren > 0) {
                                    eEdgeMode em;
                                    if (n.PeakMode == ALPeakMode.RisingEdgeCrossing)
                                        em = eEdgeMode.Rising;
                                    else
                                        em = eEdgeMode.Falling;
                                    acqController.AcqParams[i].AddGate(Name, start, length, threshold, follgate, em, 0, false);
                                } else {
                                    acqController.AcqParams[i].AddGate(Name, start, length,
                                        threshold, follgate, eEdgeMode.Rising, 0, false);
                                }
                            }
                        }
                    }

                    // Encoder trigger direction and counter clearing are fixed for every enabled
                    // board, overwriting the cloned values.
                    acqController.AcqParams[i].EncTrigger.DirectionControl = nsNorriRix.nsAPI.eDirectionControl.Automatic;
                    acqController.AcqParams[i].EncTrigger.DirectionPol = nsNorriRix.nsAPI.eDirectionPol.CW;
                    acqController.AcqParams[i].EncTrigger.ClearCounters = false;

                    acqController.boardEnables[i] = true;
                } else {
                    acqController.boardEnables[i] = false;
                }
            }
            // Stored before collection starts, so the first data callbacks already compare against
            // the new batch size.
            pointsAtATime = PaT;
            acqController.AsyncCollectData(NumPoints, PaT);
        }








        #endregion




        /// <summary>
        /// Produces an AcqManager element with one Board element per board carrying a Channel
        /// attribute and the board control's XML as its body, followed by HideControls and
        /// HideGateControls elements holding "True" or "False".
        /// </summary>
        public string ToXML() {
            XmlDocument xd = new XmlDocument();

            XmlElement er = xd.CreateElement("AcqManager");
            xd.AppendChild(er);

            for (int i = 0; i < boards.Length; i++) {
                XmlElement dboard = xd.CreateElement("Board");
                dboard.SetAttribute("Channel", i.ToString());
                dboard.InnerXml = boardControls[i].ToXML();
                er.AppendChild(dboard);
            }
            er.InnerXml = er.InnerXml + "<HideControls>" + _hideControls.ToString() + "</HideControls>";

            er.InnerXml = er.InnerXml + "<HideGateControls>" + _hideGateControls.ToString() + "</HideGateControls>";

            return xd.OuterXml;
        }

        /// <summary>
        /// Boards are matched by their Channel attribute, so element order does not matter; a
        /// missing Board element leaves that control unchanged and any exception while loading one
        /// board is swallowed so the other boards still load.
        /// </summary>
        public void FromXML(string Xml) {
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(Xml);
            XmlNode er = xd.SelectSingleNode("AcqManager");

            for (int i = 0; i < boards.Length; i++) {
                try {
                    XmlNode n = er.SelectSingleNode("Board[@Channel='" + i.ToString() + "']");
                    if (n != null) boardControls[i].FromXML(n.InnerXml);
                } catch {
                }
            }

            // Falls back to false, the field's default, when HideControls is missing or not a
            // boolean.
            bool b = false;
            try {
                b = bool.Parse(er.SelectSingleNode("HideControls").InnerText);
            } catch {
            }
            // Assigned through the property so every board control receives the value too.
            HideControls = b;
            
            // Falls back to true, the field's default, when HideGateControls is missing or not a
            // boolean.
            bool bb = true;
            try {
                bb = bool.Parse(er.SelectSingleNode("HideGateControls").InnerText);
            } catch {
            }
            HideGateControls = bb;
        }

        private void AcqMultiControlAll_Resize(object sender, EventArgs e) {
            DoSizing();
        }

        private void DoSizing() {
            // Keeps a 20 pixel margin and clamps at zero so a very small control does not produce
            // negative sizes.
            tabControl1.Size = new Size(Math.Max(0, this.Width - 20), Math.Max(0, this.Height - 20));
        }

        public bool HideControls {
            get {
                return _hideControls;
            }
            set {
                _hideControls = value;
                // Before Init boardControls is null, so the value is only stored; board controls
                // created later are not updated from it here.
                if (boardControls != null) foreach (IBoardControl c in boardControls) c.HideControls = value;
            }
        }

        public bool HideGateControls {
            get {
                return _hideGateControls;
            }
            set {
                _hideGateControls = value;
                if (boardControls != null) foreach (IBoardControl c in boardControls) c.HideGateControls = value;
            }
        }

        private void tabControl1_Resize(object sender, EventArgs e) {
            DoTabSizing();
        }

        /// <summary>
        /// Applies the same 8 by 26 pixel margin as CreateACObject to every page and every board
        /// control.
        /// </summary>
        private void DoTabSizing() {
            foreach (TabPage p in tabControl1.Controls) {
                p.Size = new Size(tabControl1.Width - 8, tabControl1.Height - 26);
            }

            if (boardControls != null) {
                foreach (IBoardControl b in boardControls) {
                    b.Size = new Size(tabControl1.Width - 8, tabControl1.Height - 26);
                }
            }
        }
    }
}
