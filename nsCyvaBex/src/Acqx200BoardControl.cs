/*
 * Hosts one acquisition board in a WinForms user control, together with an acquisition-settings
 * control and a gate/scope control, and turns the gate tree into acquisition parameters. Init or
 * the Board setter picks the board, and NewBoardSetup then wires the settings control to it and
 * starts a background thread that polls the encoder count. Each collection goes through
 * CollectAndDisplay: BuildParams turns the gate tree into parameters, the board is read under a
 * lock on it, eventFreeRunResult is raised, and each channel's waveform and gate results are drawn
 * on the scope. StartFreeRunningCollect repeats that on a low-priority background thread until it
 * is stopped or the board is disabled. Settings round-trip through ToXML and FromXML.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using nsNorriRix.nsAPI;
using System.Threading;
using System.Xml;

namespace nsCyvaBex
{
	public class Acqx200BoardControl : UserControl, IFormInterface, IBoardControl, IEncoder, IXML
	{
		/// <summary>
		/// Each tick sets OkToUpdateWaveform back to true, and DisplayWaveform checks that flag
		/// before drawing.
		/// </summary>
		private System.Windows.Forms.Timer WaveformUpdateTimer;
		private delegate void delegateStringParam(string s);

		/// <summary>
		/// DisplayWaveform returns without drawing while this is false.
		/// </summary>
		private bool OkToUpdateWaveform = true;
		private delegate void delegateUpdateScope(AcqResult r);
		public string myName;

		public ALGateScopeControl gateControl;
		/// <summary>
		/// Declared as AL212, yet Init also stores an AL8200 here, so AL8200 must be assignable to
		/// AL212.
		/// </summary>
		AL212 board;
		/// <summary>
		/// Parameter object taken from acqControl in NewBoardSetup. It stays null until a board is
		/// set up, so the encoder getters return 0 before then.
		/// </summary>
		AcqParams_AL212 ap;
		private ALx200AcqControl acqControl;
		/// <summary>
		/// Tells the free-running loop to keep going. Start sets it, and Stop, Dispose and a
		/// disabled board clear it.
		/// </summary>
		bool CollectFreeRunning = false;
		/// <summary>
		/// Re-entry guard, so a call to CollectAndDisplay is skipped while another collection is in
		/// progress.
		/// </summary>
		bool Collecting = false;
		/// <summary>
		/// True from the start of FreeRunningCollect until its finally block runs. IsFreeRunning
		/// reports it.
		/// </summary>
		bool CollectingFreeRunning = false;
		/// <summary>
		/// The status polling loop runs while this is true. Dispose ends that thread by aborting it
		/// instead.
		/// </summary>
		bool collectStatus = true;
		public event MethodInvoker eventBoardEnabledChanged;
		public event delegateOpenFFT eventOpenFFT;
        private System.Windows.Forms.Label lblCopyRight;
        private System.Windows.Forms.Panel pnlMiscControls;
        private System.Windows.Forms.TextBox tbTemp;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbEncoderPosition;
        private System.Windows.Forms.Label label1;
		Thread FreeRunningThread;
		Thread StatusThread;
		bool boardEnabled = true;
        private System.Windows.Forms.Button bOpenFFT;
		/// <summary>
		/// Pause in milliseconds between free-running collections.
		/// </summary>
		int freeRunSleep = 50;
		private System.Windows.Forms.CheckBox cbEnable;
        private System.Windows.Forms.Button bOpenResults;
		/// <summary>
		/// When set, BuildParams switches the trigger mode of the built parameters to software.
		/// </summary>
		bool freeRunSoftwareTrigger;
		/// <summary>
		/// Diagnostic mode: the board is started once with StartCollection and then read
		/// repeatedly, instead of running a full acquisition per collect.
		/// </summary>
		public bool diagUseSingleStartCollection = false;
		/// <summary>
		/// Records that StartCollection was issued, so the finally block of FreeRunningCollect
		/// knows to call StopCollection.
		/// </summary>
		bool diagAlreadyStartCollected = false;
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Serialized by ToXML. DisplayControls uses it to choose the layout.
		/// </summary>
		bool _hideControls = false;

		/// <summary>
		/// Seeds the default gate tree. The Absolute window starts at 1 µs and lasts 10 µs. FSF
		/// follows Absolute in rising-edge-crossing mode, so ScanNames reports it as a single TOF
		/// channel. Data1 and Data2 follow FSF in Data mode, so they report one channel per enabled
		/// collection flag.
		/// </summary>
		public Acqx200BoardControl()
		{
			InitializeComponent();
            ALGate g = gateControl.scope.GateTree.GetGate("Absolute");
			g.AbsoluteStartInSeconds = 0.000001m;
			g.LengthInSeconds = 0.000010m;
			g.GateColor = Color.Maroon;
			ALGateSettings x = new ALGateSettings(0.000001m,0.000001m,0.15m,false,ALPeakMode.RisingEdgeCrossing,0);
			gateControl.GateTree.AddGate(x,"FSF","Absolute",Color.Yellow);
			x = new ALGateSettings(0.000016m,0.0000090m,0.10m,false,ALPeakMode.Data,0);
			gateControl.GateTree.AddGate(x,"Data1","FSF",Color.Tomato);
			x = new ALGateSettings(0.000006m,0.0000090m,0.10m,false,ALPeakMode.Data,0);
			gateControl.GateTree.AddGate(x,"Data2","FSF",Color.Blue);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Cleared first so that a running free-running loop exits at its next check. That
			// thread is not aborted here.
			CollectFreeRunning = false;
			if( disposing )
			{
				if (StatusThread != null)
				{
					// Any exception from Abort is ignored so that disposal still reaches the
					// container and the base class.
					try{StatusThread.Abort();}catch{}
				}
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		public int FreeRunSleep
		{
			get{return this.freeRunSleep;}
			set{this.freeRunSleep = value;}
		}


		/// <summary>
		/// Initialize for the given board number.
		/// This will create the correct board type
		/// </summary>
		/// <param name="BoardNumber">index of board to initialize</param>
		public void Init(int BoardNumber)
        {
			// BoardNumber must be a valid index into the driver's board list.
			ALDriver driver = new ALDriver();
            // A board type other than the two handled matches no case, so board keeps its previous
            // value.
            switch (driver.boards[BoardNumber].BoardType)
            {
                case eBoardType.AL8200:
                    board = new AL8200(BoardNumber);
                    break;
                case eBoardType.AL212:
                    board = new AL212(BoardNumber);
                    break;
            }
			NewBoardSetup();
		}

        public IBoard Board
        {
            get
            {
                // Wraps the current board in a new ALx200Board on every read. The AL212 cast also
                // covers an AL8200.
                return new ALx200Board((AL212)this.board);
            }
            set
            {
                // A value that is not an ALx200Board is ignored without error. An accepted value
                // rebuilds the setup and starts a new status thread.
                ALx200Board b = value as ALx200Board;
                if (b != null)
                {
                    if (b.Board is AL8200)
                    {
                        this.board = (AL8200)b.Board;
                    }
                    else if (b.Board is AL212)
                    {
                        this.board = (AL212)b.Board;
                    }
                    NewBoardSetup();
                }
            }
        }

        public bool IsFreeRunning { get { return this.CollectingFreeRunning;}}
        public bool BoardEnabled { get { return this.boardEnabled; } set { SetEnable(value); } }
        public bool SaveWaveforms
        {
            get
            {
                try
                {
                    // Any exception, such as a missing Absolute gate, makes this report false.
                    return (this.gateControl.GateTree.GetGate("Absolute").CollectionSettings.CollectWF);
                }
                catch
                {
                    return false;
                }
            }
        }

        public AcqParams_AL212 AcqParams { get { return this.ap; } }
		public ALGateScopeControl GateControl {get{return this.gateControl;}}
		public IAcqControl AcqControl{ get { return this.acqControl;}}

		public void StartFreeRunningCollect()
		{
			// Only one free-running thread is kept: any earlier one is aborted before the new one
			// starts.
			if(FreeRunningThread != null)
			{FreeRunningThread.Abort();}
			CollectFreeRunning=true;
			// Reset so that a stale guard left by an aborted collection cannot block the first
			// pass of the new thread.
			Collecting=false;
			FreeRunningThread = new Thread(new ThreadStart(FreeRunningCollect));
			FreeRunningThread.Name = MyName + " FreeRunning";
			FreeRunningThread.Priority = ThreadPriority.Lowest;
			// A background thread does not keep the process alive on exit.
			FreeRunningThread.IsBackground=true;
			FreeRunningThread.Start();
		}
		public void StopFreeRunningCollect()
		{
			// Cooperative stop: the loop notices it only after the current collection and sleep
			// finish, and IsFreeRunning stays true until then.
			CollectFreeRunning = false;
		}

		/// <summary>
		/// Builds channel names as "gate:suffix", in the order GetAllGateNames returns the gates. A
		/// disabled board yields an empty array.
		/// </summary>
		public string[] ScanNames()
		{
			if(boardEnabled)
			{
				System.Collections.Generic.List<string>a = new System.Collections.Generic.List<string>();
				string[] names = GateControl.GateTree.GetAllGateNames();
				foreach(string name in names)
				{
					ALGate g = GateControl.GateTree.GetGate(name);
					// Absolute contributes only "WF:WF", and only when waveform collection is on.
					if(name == "Absolute")
					{
						if(g.CollectionSettings.CollectWF)
						{
							a.Add("WF:WF");
						}
					}
					else if(g.PeakMode == ALPeakMode.FallingEdgeCrossing || g.PeakMode == ALPeakMode.RisingEdgeCrossing)
					{
                        // Edge-crossing gates always give exactly one TOF channel, whatever their
                        // collection flags are.
                        a.Add(name + ":TOF");
					}
					else
					{
						// Other gates add one name per enabled flag, in this fixed order. For
						// example, Data1 with only the positive-peak and positive-TOF flags gives
						// "Data1:PPA" then "Data1:TOFPP".
						if(g.CollectionSettings.CollectAbsolutePeak)
						{
							a.Add(name + ":APA");
						}
						if(g.CollectionSettings.CollectAbsoluteTOF)
						{
							a.Add(name + ":TOFAP");
						}
						if(g.CollectionSettings.CollectPositivePeak)
						{
							a.Add(name + ":PPA");
						}
						if(g.CollectionSettings.CollectPositiveTOF)
						{
							a.Add(name + ":TOFPP");
						}
						if(g.CollectionSettings.CollectNegativePeak)
						{
							a.Add(name + ":NPA");
						}
						if(g.CollectionSettings.CollectNegativeTOF)
						{
							a.Add(name + ":TOFNP");
						}
						if(g.CollectionSettings.CollectTOFRisingEdge)
						{
							a.Add(name + ":TOFRE");
						}
						if(g.CollectionSettings.CollectTOFFallingEdge)
						{
							a.Add(name + ":TOFFE");
						}
						if(g.CollectionSettings.CollectThicknessAbsoluteTOF)
						{
							a.Add(name + ":THAP");
						}
						if(g.CollectionSettings.CollectThicknessNegativeTOF)
						{
							a.Add(name + ":THNP");
						}
						if(g.CollectionSettings.CollectThicknessPositiveTOF)
						{
							a.Add(name + ":THPP");
						}
						if(g.CollectionSettings.CollectThicknessTOFFallingEdge)
						{
							a.Add(name + ":THFE");
						}
						if(g.CollectionSettings.CollectThicknessTOFRisingEdge)
						{
							a.Add(name + ":THRE");
						}
					}

				}
				return a.ToArray();
			}
			else
			{
				return new string[0];
			}
		}

        /// <summary>
        /// Same drawing path as UpdateScope, but gated by OkToUpdateWaveform and offset by
        /// AcqStart_Samples instead of WaveformStart_Samples.
        /// </summary>
        public void DisplayWaveform(AcqResult rin)
        {
            if (OkToUpdateWaveform)
            {
                    // Start time from the acquisition start offset and the sample rate. For
                    // example, an AcqStart_Samples of 200 with an mHz_long of 100 gives
                    // 1000*200/100 = 2000.
                    decimal StartTime_uS = (1000 * rin.ap.AcqStart_Samples) / rin.ap.SampleRate.mHz_long;
                    // The VideoENA flag read from channel 0 decides rectification for every
                    // channel.
                    ChanParams_AL212 chanParam = (ChanParams_AL212)rin.ap.ChanParams[0];
                    ALWaveform alWF = null;
                    for (int i = 0; i < rin.Waveforms.Length; i++)
                    {
                        // Each channel uses its own input range as its full-scale value.
                        decimal fsValue = (decimal)rin.ap.ChanParams[i].InputRange.V;
                        this.gateControl.scope.SetVoltageRange(i, rin.Waveforms.Length, fsValue);
                        if (rin.Waveforms[i].DataType == nsNorriRix.nsHardware.Waveform.eDataType.Signed16Bit)
                        {
                            short[] data16 = new short[rin.Waveforms[i].NumDataPoints];
                            for (int j = 0; j < data16.Length; j++)
                            {
                                // Two bytes per sample, low byte first. Bytes 0x34, 0x12 give
                                // 0x1234. Bytes 0xFE, 0xFF give 0xFFFE, which the short cast turns
                                // into -2.
                                data16[j] = (short)(rin.Waveforms[i].Data[j * 2] + (rin.Waveforms[i].Data[j * 2 + 1] << 8));
                            }
                            alWF = new ALWaveform(data16, StartTime_uS, fsValue, (decimal)rin.ap.SampleRate.Hz);
                            if (chanParam.VideoENA)
                            {
                                alWF.IsRectified = true;
                            }
                        }
                        else
                        {
                            alWF = new ALWaveform(rin.Waveforms[i].Data, StartTime_uS, fsValue, (decimal)rin.ap.SampleRate.Hz);
                            if (chanParam.VideoENA)
                            {
                                alWF.IsRectified = true;
                            }
                        }
                        // The channel count is passed along with the index so that the scope can
                        // lay out each channel.
                        gateControl.SetWaveform(i, rin.Waveforms.Length, alWF);
                        SetGateResults(alWF, rin, i);
                    }
            }
        }

        public void DisplayWaveformHW(nsNorriRix.nsHardware.Result r)
        {
            // This board type accepts only AcqResult, so this always throws.
            throw new System.ApplicationException("HW Return Types are not supported for this board type.");
        }

        public bool FreeRunSoftwareTrigger
        {
            get { return this.freeRunSoftwareTrigger; }
            set { this.freeRunSoftwareTrigger = value; }
        }


        public string MyName
        {
            get
            {
                return myName;
            }
            set
            {
                myName = value;
            }
        }

		/// <summary>
		/// acqControl.Init must run first, because the parameters and the name are read back from
		/// it and the board.
		/// </summary>
		private void NewBoardSetup()
        {
			this.acqControl.Init(this.board);
		 	ap = (AcqParams_AL212)this.acqControl.AcqParams;
			// The board type name plus its serial number. It labels the gate control and names
			// both worker threads.
			MyName = this.board.BoardType.ToString() + " SN:" + this.board.SerialNumber;
			GateControl.BoardInfo = MyName;

			// Every call starts a fresh status thread that polls the encoder twice a second.
			StatusThread = new Thread(new ThreadStart  (CollectStatus ));
			StatusThread.Name = MyName + " Status";
			StatusThread.Priority = ThreadPriority.Lowest;
			StatusThread.IsBackground=true;
			StatusThread.Start();


		}
        private void FireOpenFFT()
        {
            if (eventOpenFFT != null)
            {
                eventOpenFFT(this);
            }
        }
		private void FireBoardEnabledChanged()
		{
			if(eventBoardEnabledChanged != null)
			{
				eventBoardEnabledChanged();
			}
		}

		/// <summary>
		/// Builds the parameters for one collection from a clone of the settings-control
		/// parameters, adding one gate per gate-tree node. Times are converted from seconds by a
		/// factor of 1e6.
		/// </summary>
		private AcqParams_AL212 BuildParams()
		{
			AcqParams_AL212 ap = (AcqParams_AL212)((AcqParams_AL212)this.acqControl.AcqParams).Clone();
			// Channel 0's input range scales every threshold below.
			Voltage fsVoltage = ap.ChanParams[0].InputRange;
			string[] names = GateControl.GateTree.GetAllGateNames();
			foreach(string name in names)
			{
				if(name == "Absolute")
				{
					ALGate g = this.gateControl.GateTree.GetGate("Absolute");
					Time start, length;
					// While free-running, the Absolute window follows the visible scope span
					// instead of the gate, so the whole displayed trace is acquired.
					if(this.CollectFreeRunning)
					{
						start = new Time((double)this.gateControl.scope.ScopeDisplayStartTimeInSeconds*1e6);
						length = new Time((double)this.gateControl.scope.ScopeDisplayLengthInSeconds*1e6);
					}
					else
					{
						start = new Time((double)g.AbsoluteStartInSeconds*1e6);
						length = new Time((double)g.LengthInSeconds*1e6);

					}
					// The Absolute gate is passed as "ABS". Gates that follow Absolute refer to it
					// by that name.
					ap.AddGate("ABS",start, length,0,"ABS",eEdgeMode.Rising,0, false);
				}
				else
				{
					ALGateTreeNode n = this.GateControl.GateTree.GetGateTreeNode(name);
					if(n != null)
					{
						Time start = new Time((double)n.StartInSeconds*1e6);
						Time length = new Time((double)n.LengthInSeconds*1e6);
						// Threshold as a fraction of half the full-scale range. For example, 0.15
						// V on a 1.0 V range gives 0.15/0.5 = 0.3.
						double voltage = (double)n.ThresholdVoltage/(fsVoltage.V/2);
						string follower = "";
						
						if(n.FollowedGateName == "Absolute")
						{
							// While free-running, the acquired window starts at the display start
							// instead of the Absolute start, so the gate is shifted by their
							// difference. For example, start 1 µs, Absolute start 1 µs and display
							// start 0.5 µs give 1.5 µs.
							if(this.CollectFreeRunning)
							{
								Time followerStart = new Time((double)this.GateControl.GateTree.GetGate(n.FollowedGateName).AbsoluteStartInSeconds*1e6);
								start = start + followerStart - new Time((double)this.gateControl.scope.ScopeDisplayStartTimeInSeconds*1e6);
							}
							follower = "ABS";
						}
						else
						{
							follower = n.FollowedGateName;
						}
					
						// A gate with children is sent as an edge trigger: Rising for
						// RisingEdgeCrossing, and Falling for every other mode, Data included.
						if(n.NumberOfChildren > 0)
						{
							eEdgeMode edge;
							if(n.PeakMode == ALPeakMode.RisingEdgeCrossing)
								edge = eEdgeMode.Rising;
							else
								edge = eEdgeMode.Falling;
							ap.AddGate(name,start,length, voltage,follower,edge,0,false);
						}
						else
						{
							// Leaf gates are always sent as Rising and carry the gate's
							// absolute-threshold setting.
							ap.AddGate(name,start,length, voltage, follower, eEdgeMode.Rising, 0, n.AbsoluteThreshold);
						}
					}
				}
			}
            // Applied last, so it overrides whatever trigger mode was in the cloned parameters.
            if (freeRunSoftwareTrigger)
            {
                ap.TriggerMode = nsNorriRix.nsAPI.AcqParams.eTriggerMode.Software;
            }
			return ap;
		}

		private void UpdateEncPos(string s)
		{
			// Called from the status thread, so the update is marshalled to the UI thread with a
			// synchronous Invoke.
			if(this.tbEncoderPosition.InvokeRequired)
			{
				this.tbEncoderPosition.Invoke(new delegateStringParam(UpdateEncPos), new object[]{s});
			}
			else
			{
				this.tbEncoderPosition.Text = s;
			}
		}
		private void UpdateTemp(string s)
		{
			if(this.tbTemp.InvokeRequired)
			{
				this.tbTemp.Invoke(new delegateStringParam(UpdateTemp), new object[]{s});
			}
			else
			{
				this.tbTemp.Text = s;
			}
		}
		/// <summary>
		/// Polls the encoder every 500 ms while the board is enabled. The "f3" format turns a count
		/// of 1234 into "1234.000 cnts".
		/// </summary>
		private void CollectStatus()
		{
			try
			{
				while(collectStatus)
				{
                    if (this.BoardEnabled)
                    {
                        UpdateEncPos(String.Format("{0:f3} cnts", this.board.EncCount));
                    }
					Thread.Sleep(500);
				}
			}
			catch
			{
			;}
		}
		/// <summary>
		/// Drawing path used by CollectAndDisplay. The time base starts at WaveformStart_Samples,
		/// and there is no OkToUpdateWaveform check.
		/// </summary>
		private void UpdateScope(AcqResult rin)
		{
            decimal StartTime_uS = (1000 * rin.ap.WaveformStart_Samples) / rin.ap.SampleRate.mHz_long;
            ChanParams_AL212 chanParam = (ChanParams_AL212)rin.ap.ChanParams[0];
            ALWaveform alWF = null;
            for (int i = 0; i < rin.Waveforms.Length; i++)
            {
                decimal fsValue = (decimal)rin.ap.ChanParams[i].InputRange.V;
                this.gateControl.scope.SetVoltageRange(i, rin.Waveforms.Length, fsValue);
                if (rin.Waveforms[i].DataType == nsNorriRix.nsHardware.Waveform.eDataType.Signed16Bit)
                {
                    short[] data16 = new short[rin.Waveforms[i].NumDataPoints];
                    for (int j = 0; j < data16.Length; j++)
                    {
                        data16[j] = (short)(rin.Waveforms[i].Data[j * 2] + (rin.Waveforms[i].Data[j * 2 + 1] << 8));
                    }
                    alWF = new ALWaveform(data16, StartTime_uS, fsValue, (decimal)rin.ap.SampleRate.Hz);
                    if (chanParam.VideoENA)
                    {
                        alWF.IsRectified = true;
                    }
                }
                else
                {
                    alWF = new ALWaveform(rin.Waveforms[i].Data, StartTime_uS, fsValue, (decimal)rin.ap.SampleRate.Hz);
                    if (chanParam.VideoENA)
                    {
                        alWF.IsRectified = true;
                    }
                }
                gateControl.SetWaveform(i, rin.Waveforms.Length, alWF);
                SetGateResults(alWF, rin, i);
            }
        }

		/// <summary>
		/// Runs on the free-running thread or on a direct caller. It does nothing while the board
		/// is disabled or another collection is in progress.
		/// </summary>
		public void CollectAndDisplay()
		{
			if(BoardEnabled)
			{
				if(!Collecting)
				{
					try
					{
						Collecting = true;
						AcqResult[] r;
                        // Serializes board access with any other code that locks the same board
                        // object.
                        lock (this.board)
                        {
                            try
                            {
                                // Normal mode builds parameters from the current gates and runs a
                                // single acquisition on every call.
                                if (!diagUseSingleStartCollection)
                                {
                                    AcqParams_AL212 ap = BuildParams();
                                    r = board.CollectAcquisition(ap, 1);
                                }
                                else
                                {
                                    // Diagnostic mode builds parameters only on the first call, so
                                    // gate edits take effect only after free-running restarts and
                                    // the flag is reset.
                                    if (!diagAlreadyStartCollected)
                                    {
                                        AcqParams_AL212 ap = BuildParams();
                                        this.board.StartCollection(ap, 0);
                                        diagAlreadyStartCollected = true;
                                    }
                                    r = board.CollectFreeRunning(1);
                                }
                                for (int i = 0; i < r.Length; i++)
                                {
                                    // Subscribers receive each result before it is drawn.
                                    FireeventFreeRunResult(r[i]);
                                    UpdateScope(r[i]);
                                }
                                // A successful collect clears any earlier error text on the scope.
                                gateControl.scope.DiagText = "";
                            }
                            catch (exDMATimeout)
                        {
                            gateControl.scope.DiagText = "Timeout";
                            gateControl.scope.Invalidate();
                        }
                            catch (Exception)
                            {
                                gateControl.scope.DiagText = "Error During Collect";
                                gateControl.scope.Invalidate();
                            }
                        }
					}
					finally
					{
						// Releases the guard even when an exception escapes, so later collections
						// are not blocked.
						Collecting = false;
					}
				}
			}
		}

		/// <summary>
		/// Copies the gate results for one channel into the gate tree, converting sample positions
		/// to seconds relative to each gate's absolute start. Follower results are written in a
		/// first pass, before any peak results. Any exception is swallowed, so a display problem
		/// does not interrupt collection.
		/// </summary>
		private void SetGateResults(ALWaveform alWF,AcqResult r,int Channel)
		{
			try
			{

				for(int i=0; i<r.GateResults.Length; i++)
				{
					GateResultElement e = r.GateResults[i];
					// Null entries in GateResults are skipped.
					if(e != null)
					{
						if(e.Follower == true)
						{
							bool foundFSF = e.REF;
							bool foundFFF = e.FEF;
							// Follower edge positions are converted without adding the acquisition
							// start offset.
							decimal fsfStart = alWF.ConvertSampleToTime((decimal)e.TRE, false)-this.gateControl.GateTree.GetGate(e.Name).AbsoluteStartInSeconds;
							decimal fsfEnd = alWF.ConvertSampleToTime((decimal)e.TFE, false)-this.gateControl.GateTree.GetGate(e.Name).AbsoluteStartInSeconds;
							if(e.Channel == Channel)
							{
								gateControl.GateTree.SetResultFSF(e.Name,foundFSF,fsfStart,foundFFF,fsfEnd);
							}
						}
						
					}
				}
				for(int i=0; i<r.GateResults.Length; i++)
				{
					GateResultElement e = r.GateResults[i];
					if(e != null)
					{
						if(e.Follower == false)
						{
							if(e.Channel == Channel)
							{
								// set result
								decimal fsfStart = alWF.ConvertSampleToTime((decimal)(e.TRE + r.ap.AcqStart_Samples), false)-this.gateControl.GateTree.GetGate(e.Name).AbsoluteStartInSeconds;
								decimal fsfEnd = alWF.ConvertSampleToTime((decimal)(e.TFE + r.ap.AcqStart_Samples), false)-this.gateControl.GateTree.GetGate(e.Name).AbsoluteStartInSeconds;
								decimal ppa = alWF.ConvertSampleToVoltage((decimal)e.PPA);
								decimal npa = alWF.ConvertSampleToVoltage((decimal)e.NPA);
								decimal tpa = alWF.ConvertSampleToTime((decimal)e.TPP, false)-this.gateControl.GateTree.GetGate(e.Name).AbsoluteStartInSeconds;
                                decimal tna = alWF.ConvertSampleToTime((decimal)e.TNP, false)-this.gateControl.GateTree.GetGate(e.Name).AbsoluteStartInSeconds;
								gateControl.GateTree.SetResult(e.Name, ppa,npa,e.PPF,tpa,e.NPF,tna,e.REF, fsfStart,e.FEF,fsfEnd);
							}
						}
						
					}
				}

				// The scope is ghosted only while the selected gate uses an absolute threshold.
				// Otherwise, or when no gate is selected, it is shown normally.
				if(this.gateControl.GateTree.SelectedGate != null)
				{
					if(this.gateControl.GateTree.SelectedGate.AbsoluteThreshold)
					{
						this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Ghosted;
					}
					else
					{
						this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
					}

				}
				else
				{
					this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
				}
			
			}
			catch(Exception ex)
			{
				ex.ToString();
			}
		}

		/// <summary>
		/// Free-running loop. An exception in one pass is reported through eventFreeRunError and
		/// the loop continues. Disabling the board ends the loop after the current sleep.
		/// </summary>
		private void FreeRunningCollect()
		{
			CollectingFreeRunning = true;
			try
			{

				while(CollectFreeRunning)
				{
					try
					{
						CollectAndDisplay();
						Thread.Sleep(FreeRunSleep);

						if(!BoardEnabled)
						{
							CollectFreeRunning = false;
						}
					}
					catch(Exception ex)
					{
						string exString = ex.ToString();
						FireeventFreeRunError(exString);
					}
				}
			}
			finally
			{
				if(this.diagAlreadyStartCollected)
				{
					this.board.StopCollection();
				}
				Collecting = false;
				CollectingFreeRunning = false;
				diagAlreadyStartCollected=false;
			}
		}



		public event delegateOpenResult eventOpenResults;
		private void FireeventOpenResults()
		{
			if(eventOpenResults != null)
			{
				eventOpenResults(this);
			}
		}
		public event delegateFreeRunResult eventFreeRunResult;
		private void FireeventFreeRunResult(AcqResult r)
		{
			if(eventFreeRunResult != null)
			{
				eventFreeRunResult(r);
			}
		}
		public event delegateFreeRunError eventFreeRunError;
		private void FireeventFreeRunError(string error)
		{
			if(eventFreeRunError != null)
			{
				eventFreeRunError(error);
			}
		}

		private void WaveformUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer is paused while the flag is re-armed.
			this.WaveformUpdateTimer.Enabled = false;
			OkToUpdateWaveform = true;
			this.WaveformUpdateTimer.Enabled = true;
		}



		private void bOpenFFT_Click(object sender, System.EventArgs e)
		{
		    FireOpenFFT();
		}

		private void bProgGates_Click(object sender, System.EventArgs e)
		{
			FormProgrammaticGates pg = new FormProgrammaticGates(gateControl);
			pg.Text = MyName;
			pg.ShowDialog();
		}

		private void cbEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			SetEnable(cbEnable.Checked);
		}

		/// <summary>
		/// Setting cbEnable.Checked to a new value raises CheckedChanged, which calls this again.
		/// The second call finds Checked already equal and stops, so a change made through
		/// BoardEnabled notifies subscribers twice.
		/// </summary>
		private void SetEnable(bool enable)
		{
			this.boardEnabled =enable;
			this.cbEnable.Checked = enable;
			this.gateControl.Enabled = enable;
			this.acqControl.Enabled = enable;
			this.bOpenFFT.Enabled = enable;
			this.FireBoardEnabledChanged();
		}

		private void bOpenResults_Click(object sender, System.EventArgs e)
		{
			FireeventOpenResults();
		}

		#region IEncoder Members

		/// <summary>
		/// Read straight from the board, not from the parameter snapshot.
		/// </summary>
		public int CurrentCount
		{
			get
			{
                return this.board.EncCount;
			}
		}

		public int LowerLimit
		{
			get
			{
				// Getters read the parameter snapshot from setup, and setters write the settings
				// control's numeric field.
				if(ap != null)
					return this.ap.EncTrigger.LowerLimitPosition;
				else
					return 0;
			}
			set
			{
				this.acqControl.nLowerLimit.Value = value;
			}
		}

		public int UpperLimit
		{
			get
			{
				if(ap != null)
					return this.ap.EncTrigger.UpperLimitPosition;
				else
					return 0;
			}
			set
			{
				this.acqControl.nUpperLimit.Value = value;
			}
		}

		public int Increment
		{
			get
			{
				if(ap != null)
					return this.ap.EncTrigger.Increment;
				else
					return 0;
			}
			set
			{
				this.acqControl.nInc.Value = value;
			}
		}

		public void ClearCounter()
		{
            // Resets the encoder count on the board itself.
            this.board.ClearEncCount();
		}

		#endregion
		#region IXML Members

		/// <summary>
		/// Nests the settings XML, the gate XML, the enabled state and the hide-controls state
		/// under one BoardControl element. Each += re-parses the whole InnerXml.
		/// </summary>
		public string ToXML()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement el = doc.CreateElement("BoardControl");
			doc.AppendChild(el);
			XmlDocument doc1 = new XmlDocument();
			// The settings XML is parsed first, so malformed output from acqControl throws here.
			doc1.LoadXml(this.acqControl.ToXML());
			el.InnerXml += "<AcqControl>" + doc1.OuterXml + "</AcqControl>";
			el.InnerXml += "<GateControl>"+this.gateControl.ToXML()+"</GateControl>";
			// bool.ToString writes "True" or "False", which Boolean.Parse in FromXML reads back.
			el.InnerXml +="<Enabled>" + this.BoardEnabled.ToString() + "</Enabled>";
			el.InnerXml +="<HideControls>" + this._hideControls.ToString() + "</HideControls>";
			return doc.OuterXml;
		}

		public void FromXML(string Xml)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources referenced by the document are not fetched.
			doc.XmlResolver = null;
			doc.LoadXml(Xml);
			XmlNode el = doc.SelectSingleNode("BoardControl");
			// The AcqControl and GateControl nodes are required. If either is missing,
			// SelectSingleNode returns null and the access throws.
			this.acqControl.FromXML(el.SelectSingleNode("AcqControl").InnerXml);
			this.gateControl.FromXML(el.SelectSingleNode("GateControl").InnerXml);
			bool enabled=true;
			try
			{
				// A missing or unparsable Enabled node leaves the board enabled.
				enabled = Boolean.Parse(el.SelectSingleNode("Enabled").InnerText);
			}
			catch{}
			// Goes through SetEnable, so the enabled-changed event fires and the child controls
			// follow.
			this.BoardEnabled = enabled;
			bool hideControls = false;
			// A missing or unparsable HideControls node means the controls are shown.
			try{hideControls = Boolean.Parse(el.SelectSingleNode("HideControls").InnerText);}catch{}
			this.HideControls = hideControls;
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Acqx200BoardControl));
            ALGateTree algateTree1 = new ALGateTree();
            this.WaveformUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.lblCopyRight = new System.Windows.Forms.Label();
            this.pnlMiscControls = new System.Windows.Forms.Panel();
            this.tbTemp = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbEncoderPosition = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.bOpenFFT = new System.Windows.Forms.Button();
            this.cbEnable = new System.Windows.Forms.CheckBox();
            this.bOpenResults = new System.Windows.Forms.Button();
            this.gateControl = new nsCyvaBex.ALGateScopeControl();
            this.acqControl = new nsCyvaBex.ALx200AcqControl();
            this.pnlMiscControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // WaveformUpdateTimer
            // 
            this.WaveformUpdateTimer.Enabled = true;
            this.WaveformUpdateTimer.Tick += new System.EventHandler(this.WaveformUpdateTimer_Tick);
            // 
            // lblCopyRight
            // 
            resources.ApplyResources(this.lblCopyRight, "lblCopyRight");
            this.lblCopyRight.Name = "lblCopyRight";
            // 
            // pnlMiscControls
            // 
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
            // tbTemp
            // 
            resources.ApplyResources(this.tbTemp, "tbTemp");
            this.tbTemp.Name = "tbTemp";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbEncoderPosition
            // 
            resources.ApplyResources(this.tbEncoderPosition, "tbEncoderPosition");
            this.tbEncoderPosition.Name = "tbEncoderPosition";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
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
            // gateControl
            // 
            this.gateControl.ConfigNodeName = "ALGateScopeControl";
            this.gateControl.DisplayMode = nsCyvaBex.eDisplayMode.Single;
            this.gateControl.FFTScope = null;
            algateTree1.ConfigNodeName = "ALGateTree";
            algateTree1.GatesLocked = false;
            this.gateControl.GateTree = algateTree1;
            this.gateControl.HideGateControls = true;
            resources.ApplyResources(this.gateControl, "gateControl");
            this.gateControl.LockingPersist = false;
            this.gateControl.Name = "gateControl";
            this.gateControl.Persist = false;
            this.gateControl.ShowGateControl = false;
            // 
            // acqControl
            // 
            this.acqControl.ConfigNodeName = "AcqControl";
            resources.ApplyResources(this.acqControl, "acqControl");
            this.acqControl.Name = "acqControl";
            // 
            // Acqx200BoardControl
            // 
            this.Controls.Add(this.lblCopyRight);
            this.Controls.Add(this.gateControl);
            this.Controls.Add(this.acqControl);
            this.Controls.Add(this.pnlMiscControls);
            this.Name = "Acqx200BoardControl";
            resources.ApplyResources(this, "$this");
            this.Resize += new System.EventHandler(this.Acq8200BoardControl_Resize);
            this.pnlMiscControls.ResumeLayout(false);
            this.pnlMiscControls.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void Acq8200BoardControl_Resize(object sender, System.EventArgs e)
		{
			DoSizing();
		}
		/// <summary>
		/// Lays out the children with a 12-pixel margin. Nothing is done while the gate control's
		/// LockingPersist is set.
		/// </summary>
		private void DoSizing()
		{
			if(!gateControl.LockingPersist)
			{
				this.lblCopyRight.Left = this.Width - this.lblCopyRight.Width - 5;
				this.lblCopyRight.Top = this.Height - this.lblCopyRight.Height - 10;
				this.pnlMiscControls.Top = this.Height - 12 - this.pnlMiscControls.Height;
				this.acqControl.Top = this.Height - 12 - this.acqControl.Height;
				this.gateControl.Width = this.Width - 12 - 12;
				this.gateControl.Top = 12;
				DisplayControls();
			}
		}

		public bool HideGateControls
		{
			get
			{
				return this.gateControl.HideGateControls;
			}
			set
			{
				this.gateControl.HideGateControls = value;
			}
		}

		public bool HideControls
		{
			get
			{
				return _hideControls;
			}
			set
			{
				_hideControls = value;
				DisplayControls();
				this.Refresh();
			}
		}
		/// <summary>
		/// For example, with a height of 600 and an acqControl height of 150, the visible layout
		/// gives the gate control 600-150-36 = 414 pixels, and the hidden layout gives 600-34 =
		/// 566.
		/// </summary>
		private void DisplayControls()
		{
			if(_hideControls)
			{
				this.acqControl.Visible = false;
				this.pnlMiscControls.Visible = false;
				this.gateControl.Height = this.Height - 12 - 12 - 10;
			}
			else
			{
				this.acqControl.Visible = true;
				this.pnlMiscControls.Visible = true;
				this.gateControl.Height = this.Height - this.acqControl.Height - 12 - 12 - 12;
			}
		}

		public void TurnOnOffOtherControls(bool On)
		{
			;
		}

		#region IBoardControl Members


		/// <summary>
		/// The IBoardControl members below forward directly to the matching Control properties.
		/// </summary>
		Point IBoardControl.Location
		{
			get
			{
				return this.Location;
			}
			set
			{
				this.Location = value;
			}
		}

		Size IBoardControl.Size
		{
			get
			{
				return this.Size;
			}
			set
			{
				this.Size = value;
			}
		}

		string IBoardControl.Name
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		int IBoardControl.TabIndex
		{
			get
			{
				return this.TabIndex;
			}
			set
			{
				this.TabIndex = value;
			}
		}

		#endregion
	}
}
