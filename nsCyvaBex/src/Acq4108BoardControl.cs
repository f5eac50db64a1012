/*
 * Drives one AL4108 acquisition board from a WinForms user control. It builds acquisition
 * parameters from a gate tree and the acquisition panel, collects waveforms from the board, and
 * draws them on a scope with per-gate results. Init or the Board setter attaches a board and
 * starts a low-priority background thread that shows the encoder count every 500 ms. Collection
 * runs on demand through CollectAndDisplay, or on a background thread that repeats it until
 * stopped. Each pass runs BuildParams, locks the board, raises the free-run result event, then
 * runs UpdateScope and SetGateResults. ToXML and FromXML persist the panel, gate, enable and
 * display-mode settings.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using nsNorriRix;
using nsNorriRix.nsAPI;


namespace nsCyvaBex
{
	public class Acq4108BoardControl : System.Windows.Forms.UserControl, IFormInterface, IBoardControl, IEncoder, IXML
	{
		public string myName;
		/// <summary>
		/// DisplayWaveform and DisplayWaveformHW check this before drawing; the timer tick sets it
		/// back to true.
		/// </summary>
		private bool OkToUpdateWaveform = true;
		public ALGateScopeControl gateControl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbEncoderPosition;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbTemp;
		private System.Windows.Forms.Timer WaveformUpdateTimer;
		/// <summary>
		/// Created by Init or replaced by the Board setter; CollectAndDisplay locks on it so that
		/// only one acquisition runs on the board at a time.
		/// </summary>
		private AL4108 board;
		/// <summary>
		/// Taken from acqControl in NewBoardSetup; it stays null until a board is attached, and the
		/// encoder limit getters return 0 in that case.
		/// </summary>
		private nsNorriRix.nsAPI.AcqParams_AL4108 ap;
		/// <summary>
		/// CollectFreeRunning is the request the free-run loop polls, CollectingFreeRunning is true
		/// while that loop's thread is inside it, and Collecting stops CollectAndDisplay from
		/// starting a second pass while one is running.
		/// </summary>
		private bool CollectFreeRunning;
		private bool CollectingFreeRunning;
		private bool Collecting;
		private Thread FreeRunningThread;
		private delegateOpenFFT ac;
		private System.Windows.Forms.Button bOpenFFT;
		/// <summary>
		/// Keeps the status thread looping; Dispose clears it so the loop ends at its next check.
		/// </summary>
		private bool collectStatus = true;
		private Thread StatusThread;
		private bool boardEnabled = true;
		/// <summary>
		/// Milliseconds the free-run loop sleeps after each collect pass.
		/// </summary>
		private int freeRunSleep = 50;
		private System.Windows.Forms.CheckBox cbEnable;
		private delegateOpenResult ad; 
		private delegateFreeRunResult ae; 
		private delegateFreeRunError af; 
		private System.Windows.Forms.Button bOpenResults;
		private System.Windows.Forms.Label lDisChan;
		private System.Windows.Forms.ComboBox cbChannel;
		private System.Windows.Forms.ComboBox cbMode;
		private System.Windows.Forms.Label lDispMode;
		private MethodInvoker ag;
		private System.Windows.Forms.Label lDebug;
		private System.ComponentModel.IContainer components;

		private AL4108AcqControl acqControl;
		private System.Windows.Forms.Label lblCopyRight;
		private System.Windows.Forms.Panel pnlMiscControls;

		/// <summary>
		/// When true, BuildParams switches the trigger mode of the built parameters to
		/// SoftwareSMCOutDisable.
		/// </summary>
		private bool freeRunSoftwareTrigger;

		/// <summary>
		/// Each public event stores its handlers in one of the private delegate fields ac, ad, ae,
		/// af and ag, and the matching Fire method invokes that field only when it is not null.
		/// </summary>
		public event delegateOpenFFT eventOpenFFT
		{
			add {ac += value;}
			remove {ac -= value;}
		}
		public event delegateOpenResult eventOpenResults
		{
			add {ad += value;}
			remove {ad -= value;}
		}
		public event delegateFreeRunResult eventFreeRunResult
		{
			add {ae += value;}
			remove {ae -= value;}
		}
		public event delegateFreeRunError eventFreeRunError
		{
			add {af += value;}
			remove {af -= value;}
		}
		/// <summary>
		/// Called from the free-run thread, so handlers run on that thread and not on the UI
		/// thread.
		/// </summary>
		private void	FireeventFreeRunError(string error)
		{
			if (af!=null)
				af(error);
		}
		public event System.Windows.Forms.MethodInvoker eventBoardEnabledChanged
		{
			add {ag += value;}
			remove {ag -= value;}
		}

		private bool _hideControls;

		/// <summary>
		/// Builds a default gate chain. The Absolute gate starts at 1 µs and lasts 10 µs, FSF is a
		/// rising-edge-crossing gate under Absolute, and Data1 and Data2 are data gates under FSF.
		/// Setting both combo boxes to index 0 raises their SelectedIndexChanged handlers, which
		/// select display channel 0 and Single mode.
		/// </summary>
		public Acq4108BoardControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			ALGate gate = gateControl.scope.GateTree.GetGate("Absolute");
			gate.AbsoluteStartInSeconds = (decimal) 0.000001;
			gate.LengthInSeconds = (decimal) 0.000010;
			gate.GateColor = System.Drawing.Color.Maroon;

			ALGateSettings gs = new ALGateSettings((decimal) 0.000001, (decimal) 0.000001, (decimal) 0.15, false, ALPeakMode.RisingEdgeCrossing, 0);
			gateControl.GateTree.AddGate(gs, "FSF", "Absolute", System.Drawing.Color.Yellow);

			gs = new ALGateSettings((decimal) 0.000016, (decimal) 0.000009, (decimal) 0.10, false, ALPeakMode.Data, 0);
			this.gateControl.GateTree.AddGate(gs, "Data1", "FSF", System.Drawing.Color.Tomato);

			gs = new ALGateSettings((decimal) 0.000006, (decimal) 0.000009, (decimal) 0.10, false, ALPeakMode.Data, 0);
			this.gateControl.GateTree.AddGate(gs, "Data2", "FSF", System.Drawing.Color.Blue);

			cbChannel.SelectedIndex = 0;
			cbMode.SelectedIndex = 0;
			TurnOnOffOtherControls(false);
		}

		/// <summary>
		/// Both loop flags are cleared first, so the status loop and the free-run loop leave at
		/// their next check even when disposing is false. The status thread is also aborted, and
		/// any exception from the abort is ignored.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			collectStatus = false;
			CollectFreeRunning = false;
			if( disposing )
			{
				if(StatusThread!=null)
				{
					try
					{
						StatusThread.Abort();
					}
					catch
					{}
				}
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public bool IsFreeRunning
		{
			get{return CollectingFreeRunning;}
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
		/// No board exists until this runs, so collection and the encoder members need Init or the
		/// Board setter first.
		/// </summary>
		public void Init(int BoardNumber)
		{
			board = new AL4108(BoardNumber);
			NewBoardSetup();
		}

		/// <summary>
		/// The getter wraps the current board in a new AL4108Board on each call. The setter ignores
		/// any value that is not an AL4108Board; an accepted value runs NewBoardSetup again, which
		/// re-inits acqControl and starts a new status thread.
		/// </summary>
		public IBoard Board
		{
			get{return new nsCyvaBex.AL4108Board(board);}
			set
			{
				AL4108Board bb = value as AL4108Board;
				if(bb!=null)
				{
					board = (AL4108) bb.Board;
					NewBoardSetup();
				}
			}
		}

		/// <summary>
		/// The setter goes through SetEnable, so the check box, the child controls and the
		/// eventBoardEnabledChanged event follow the same value.
		/// </summary>
		public bool BoardEnabled
		{
			get
			{
				return boardEnabled;
			}
			set
			{
				SetEnable(value);
			}
		}
		public int FreeRunSleep
		{
			get
			{
				return freeRunSleep;
			}
			set
			{
				freeRunSleep = value;
			}
		}
		/// <summary>
		/// Any exception while looking up the Absolute gate or its settings gives false.
		/// </summary>
		public bool SaveWaveforms
		{
			get
			{
				try
				{
					return gateControl.GateTree.GetGate("Absolute").CollectionSettings.CollectWF;
				}
				catch
				{
					return false;
				}
			}
		}
		public nsNorriRix.nsAPI.AcqParams_AL4108 AcqParams
		{
			get{return ap;}
		}
		public nsCyvaBex.ALGateScopeControl GateControl
		{
			get{return gateControl;}
		}

		public IAcqControl AcqControl
		{
			get{return acqControl;}
		}

		/// <summary>
		/// Any previous free-run thread is aborted first. Collecting is cleared so that the new
		/// loop's first pass is not skipped. The thread is a background thread, so it does not keep
		/// the process alive.
		/// </summary>
		public void StartFreeRunningCollect()
		{
			if(FreeRunningThread!=null)
				FreeRunningThread.Abort();

			CollectFreeRunning = true;
			Collecting = false;

			FreeRunningThread = new Thread(new ThreadStart(this.FreeRunningCollect));
			FreeRunningThread.Name = MyName + " FreeRunning";
			FreeRunningThread.Priority = System.Threading.ThreadPriority.Lowest;
			FreeRunningThread.IsBackground = true;
			FreeRunningThread.Start();
		}

		/// <summary>
		/// Pumps messages until the loop reports that it has ended. This lets Invoke calls from the
		/// loop, such as InvalidateGateControl, reach the UI thread while this method waits.
		/// </summary>
		public void StopFreeRunningCollect()
		{
			CollectFreeRunning=false;
			while(CollectingFreeRunning)
				Application.DoEvents();
		}

		/// <summary>
		/// Returns one "gate:code" entry per enabled product, or an empty array when the board is
		/// disabled. Absolute gives "WF:WF" only when it collects waveforms, and an edge-crossing
		/// gate gives a single ":TOF". Any other gate adds one entry per collection flag, in this
		/// order. For example, Data1 with CollectAbsolutePeak and CollectPositiveTOF gives
		/// "Data1:APA" and "Data1:TOFPP".
		/// </summary>
		public string[] ScanNames()
		{
			if(boardEnabled)
			{
				System.Collections.Generic.List<string> myScans = new System.Collections.Generic.List<string>();

				string[] gateNames = this.GateControl.GateTree.GetAllGateNames();
				foreach(string gn in gateNames)
				{
					ALGate g = this.GateControl.GateTree.GetGate(gn);
					if(gn=="Absolute")
					{
						if(g.CollectionSettings.CollectWF)
							myScans.Add("WF:WF");
					}
					else if((g.PeakMode==ALPeakMode.FallingEdgeCrossing) || (g.PeakMode == ALPeakMode.RisingEdgeCrossing))
					{
						myScans.Add(gn + ":TOF");
					}
					else
					{
						if(g.CollectionSettings.CollectAbsolutePeak)
							myScans.Add(gn + ":APA");
						if(g.CollectionSettings.CollectAbsoluteTOF)
							myScans.Add(gn + ":TOFAP");
						if(g.CollectionSettings.CollectPositivePeak)
							myScans.Add(gn + ":PPA");
						if(g.CollectionSettings.CollectPositiveTOF)
							myScans.Add(gn + ":TOFPP");
						if(g.CollectionSettings.CollectNegativePeak)
							myScans.Add(gn + ":NPA");
						if(g.CollectionSettings.CollectNegativeTOF)
							myScans.Add(gn + ":TOFNP");
						if(g.CollectionSettings.CollectTOFRisingEdge)
							myScans.Add(gn + ":TOFRE");
						if(g.CollectionSettings.CollectTOFFallingEdge)
							myScans.Add(gn + ":TOFFE");
						if(g.CollectionSettings.CollectThicknessAbsoluteTOF)
							myScans.Add(gn + ":THAP");
						if(g.CollectionSettings.CollectThicknessNegativeTOF)
							myScans.Add(gn + ":THNP");
						if(g.CollectionSettings.CollectThicknessPositiveTOF)
							myScans.Add(gn + ":THPP");
						if(g.CollectionSettings.CollectThicknessTOFFallingEdge)
							myScans.Add(gn + ":THFE");
						if(g.CollectionSettings.CollectThicknessTOFRisingEdge)
							myScans.Add(gn + ":THRE");
					}
				}
				return myScans.ToArray();
			}
			else
				return new string[0];

		}

		public void DisplayWaveform(AcqResult r)
		{
			if(OkToUpdateWaveform)
			{
				// Converts the sample offset to seconds through the millihertz rate. For example,
				// 1000 samples at 100 MHz (1e11 mHz) gives 1000*1000/1e11 = 10 µs.
				decimal STime = (decimal) 1000 * (decimal)r.ap.AcqStart_Samples / (decimal)r.ap.SampleRate.mHz_long;
				ALWaveform alWF = null;
				// Waveform i uses ChanParams[i], so there must be no more waveforms than channel
				// parameters.
				for(int i=0; i<r.Waveforms.Length; i++)
				{
					decimal vRange = (decimal)r.ap.ChanParams[i].InputRange.V;
					gateControl.scope.SetVoltageRange(i,r.Waveforms.Length, vRange);
					alWF = new ALWaveform(r.Waveforms[i].Data, STime , vRange, (decimal)r.ap.SampleRate.Hz);
					gateControl.SetWaveform(i,r.Waveforms.Length, alWF);
					SetGateResults(alWF, r,i);
				}

			}
		}
		/// <summary>
		/// Shows only the first waveform and the first follower result. The input range is divided
		/// by 1000, and SampleRate is scaled by 1e6 to Hz. For example, AcqStart+WaveformStart =
		/// 500 at rate 100 gives 500/1e8 = 5 µs.
		/// </summary>
		public void DisplayWaveformHW(nsNorriRix.nsHardware.Result r)
		{
			if(OkToUpdateWaveform)
			{
				nsNorriRix.nsHardware.AcqParams_AL4108 hw = (nsNorriRix.nsHardware.AcqParams_AL4108) r.ap;

				decimal vRange = (decimal) hw.ChanParams[0].InputRange / 1000;
				decimal SRate = (decimal)r.SampleRate * 1000000;
				decimal STime = (decimal)(hw.AcqStart + hw.WaveformStart)/SRate;

				gateControl.scope.ScopeVoltageRange = vRange;
				ALWaveform alWF = new ALWaveform(r.Waveforms[0].Data, STime , vRange, SRate);
				gateControl.SetWaveform(0,1, alWF);
				nsNorriRix.nsHardware.HWFollowerResult fr = r.Followers[0];
				if(fr.Found)
				{
					// The follower offset is subtracted in samples before the value is converted
					// to seconds. The same time is reported as both the rising and the falling FSF
					// result.
					int TmpTOF = (int) fr.TOF - hw.Processing.Followers[0].Offset;
					decimal ctTOF = (decimal) TmpTOF / SRate;
					gateControl.GateTree.SetResultFSF("FSF",true, ctTOF,true, ctTOF);
				}
				else
				{
					gateControl.GateTree.SetResultFSF("FSF",false, (decimal) 0,false, (decimal) 0);
				}

			}
		}


		public bool FreeRunSoftwareTrigger
		{
			get
			{
				return freeRunSoftwareTrigger;
			}
			set
			{
				freeRunSoftwareTrigger = value;
			}
		}
		/// <summary>
		/// acqControl must be initialised before its AcqParams is read into ap.
		/// </summary>
		private void NewBoardSetup()
		{
			acqControl.Init(board);
			ap = (AcqParams_AL4108)acqControl.AcqParams;
			MyName = board.BoardType + " SN:" + board.SerialNumber;
			GateControl.BoardInfo=MyName;
			StatusThread = new Thread(new ThreadStart(this.CollectStatus));
			StatusThread.Name = MyName + " Status";
			StatusThread.Priority = System.Threading.ThreadPriority.Lowest;
			StatusThread.IsBackground = true;
			StatusThread.Start();
		}

		/// <summary>
		/// Works on the result of Clone on acqControl's parameters. The time values passed to Time
		/// are microseconds, taken as seconds × 1e6.
		/// </summary>
		private nsNorriRix.nsAPI.AcqParams_AL4108 BuildParams()
		{
			nsNorriRix.nsAPI.AcqParams_AL4108 p = (nsNorriRix.nsAPI.AcqParams_AL4108) ((nsNorriRix.nsAPI.AcqParams_AL4108)acqControl.AcqParams).Clone();
			Voltage v0 = p.ChanParams[0].InputRange;
			Voltage v1 = p.ChanParams[1].InputRange;

			string[] gateNames = this.GateControl.GateTree.GetAllGateNames();
			foreach(string gn in gateNames)
			{
				if(gn == "Absolute")
				{
					// Add the Absolute gate
					ALGate g = this.gateControl.GateTree.GetGate("Absolute");
					nsNorriRix.nsAPI.Time st = new Time(0);
					nsNorriRix.nsAPI.Time en = new Time(0);
					// While free running, the ABS gate covers the scope's visible window instead
					// of the Absolute gate's own start and length.
					if(CollectFreeRunning)
					{
						st = new Time((double)this.gateControl.scope.ScopeDisplayStartTimeInSeconds * 1e06);
						en = new Time((double)this.gateControl.scope.ScopeDisplayLengthInSeconds * 1e06);
					}
					else
					{
						st = new Time((double)g.AbsoluteStartInSeconds * 1e06);
						en = new Time((double)g.LengthInSeconds * 1e06);
					}
					p.AddGate("ABS",st, en, 0, "ABS", eEdgeMode.Rising, 0, false);
				}
				else
				{
					ALGateTreeNode gn1 = this.GateControl.GateTree.GetGateTreeNode(gn);
					if(gn1!=null)
					{
						Time st = new Time((double)gn1.StartInSeconds * 1e06);
						Time en = new Time((double)gn1.LengthInSeconds * 1e06);
						// Channel 0 uses the first channel's range and any other channel uses the
						// second. The threshold is divided by half of that range: 0.15 V on a 2 V
						// range gives 0.15, and on a 1 V range gives 0.3.
						Voltage v = gn1.Channel==0?v0:v1;
						double th = (double)gn1.ThresholdVoltage  / ((double)v.V / 2);
						string FollowedGateName="";
						// Followers of Absolute are linked to "ABS", the name the Absolute gate is
						// given above. While free running, their start shifts by the Absolute
						// start minus the display start because ABS now begins at the display
						// start. For example, Absolute 1 µs, display 0 µs and follower 2 µs give 3
						// µs.
						if(gn1.FollowedGateName == "Absolute")
						{
							if(CollectFreeRunning)
							{
								Time offset = new Time((double)this.gateControl.GateTree.GetGate(gn1.FollowedGateName).AbsoluteStartInSeconds * 1e06);
								st += offset - new Time((double)this.gateControl.scope.ScopeDisplayStartTimeInSeconds*1e06);
							}
							FollowedGateName = "ABS";
						}
						else
						{
							FollowedGateName = gn1.FollowedGateName;
						}
						// A gate with children gets its edge from its peak mode, where any mode
						// other than rising-edge crossing becomes Falling, and its last argument
						// is always false. A leaf gate is always Rising and passes its
						// AbsoluteThreshold flag.
						if(gn1.NumberOfChildren > 0)
						{
							eEdgeMode ee;
							if(gn1.PeakMode == ALPeakMode.RisingEdgeCrossing)
								ee = eEdgeMode.Rising;
							else
								ee = eEdgeMode.Falling;
							p.AddGate(gn,st, en, th, FollowedGateName,ee, gn1.Channel, false);
						}
						else
							p.AddGate(gn,st,en,th, FollowedGateName,eEdgeMode.Rising, gn1.Channel, gn1.AbsoluteThreshold);
					}
				}
			}
			if(freeRunSoftwareTrigger)
			{
				p.TriggerMode = nsNorriRix.nsAPI.AcqParams.eTriggerMode.SoftwareSMCOutDisable;
			}
			return p;		
		}



		delegate void delegateStringParam(string s);
		/// <summary>
		/// When called from the status thread, it re-invokes itself on the text box's UI thread.
		/// </summary>
		private void UpdateEncPos(string s)
		{
			if(tbEncoderPosition.InvokeRequired)
				tbEncoderPosition.Invoke(new delegateStringParam(UpdateEncPos), new object [] {s});
			else
				tbEncoderPosition.Text = s;
		}
		private void UpdateTemp(string s)
		{
			if(tbTemp.InvokeRequired)
				tbTemp.Invoke(new delegateStringParam(UpdateTemp), new object [] {s});
			else
				tbTemp.Text = s;
		}
		/// <summary>
		/// Any exception, including the ThreadAbortException raised by Dispose, ends the loop
		/// without a message. The int count is formatted with three decimals, so 123 shows as
		/// "123.000 cnts".
		/// </summary>
		private void CollectStatus()
		{
			try
			{
				while(collectStatus)
				{
					if(BoardEnabled)
						UpdateEncPos(string.Format("{0:f3} cnts",board.EncCount));
					Thread.Sleep(500);
				}
			}
			catch
			{}
		}

		delegate void delegateString(string s);
		/// <summary>
		/// A null string leaves the label unchanged.
		/// </summary>
		public void SetlDebug(string s)
		{
			if(lDebug.InvokeRequired)
				lDebug.Invoke(new delegateString(SetlDebug), new object [] {s});
			else
			{
				if (s != null)
					lDebug.Text = s;
			}
		}

		/// <summary>
		/// Marshals to the UI thread and then calls Update, which repaints any invalid region at
		/// once.
		/// </summary>
		public void InvalidateGateControl()
		{
			if(gateControl.InvokeRequired)
				gateControl.Invoke(new MethodInvoker(this.InvalidateGateControl));
			else
			{
				gateControl.Update();
			}
		}
		delegate void delegateUpdateScope(AcqResult r);
		/// <summary>
		/// Like DisplayWaveform, but the start time comes from WaveformStart_Samples,
		/// OkToUpdateWaveform is not checked, and the control is repainted at the end. When reached
		/// from the free-run thread, only that final repaint is marshalled to the UI thread.
		/// </summary>
		private void UpdateScope(AcqResult rin)
		{
			decimal STime = (decimal) 1000 * (decimal)rin.ap.WaveformStart_Samples / (decimal)rin.ap.SampleRate.mHz_long;
			ALWaveform alWF = null;
			for(int i=0; i<rin.Waveforms.Length; i++)
			{
				decimal vRange = (decimal) rin.ap.ChanParams[i].InputRange.V;
				gateControl.scope.SetVoltageRange(i,rin.Waveforms.Length,vRange);
				alWF = new ALWaveform(rin.Waveforms[i].Data, STime , vRange, (decimal)rin.ap.SampleRate.Hz);
				gateControl.SetWaveform(i,rin.Waveforms.Length, alWF);
				SetGateResults(alWF, rin,i);
			}
			InvalidateGateControl();
		}
		/// <summary>
		/// Two passes over all gate results. The first pass takes follower gates, whose sample
		/// positions are converted as they are. The second takes other gates on this channel and
		/// adds AcqStart_Samples to their edge positions. Times are reported relative to each
		/// gate's AbsoluteStartInSeconds. Any exception, such as a result naming an unknown gate,
		/// ends the remaining updates for this channel.
		/// </summary>
		private void SetGateResults(ALWaveform alWF, nsNorriRix.nsAPI.AcqResult r, int Channel)
		{

			try
			{
				for(int i=0; i<r.GateResults.Length; i++)
				{
					nsNorriRix.nsAPI.GateResultElement gr = r.GateResults[i];
					if(gr != null && gr.Follower)
					{
						bool rEF = gr.REF;
						bool fEF = gr.FEF;
						decimal rt = alWF.ConvertSampleToTime((decimal)gr.TRE,false) - gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						decimal ft = alWF.ConvertSampleToTime((decimal)gr.TFE,false) - gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						// Follower times are computed for every channel but stored only when the
						// result's channel matches.
						if(gr.Channel==Channel)
							gateControl.GateTree.SetResultFSF(gr.Name, rEF, rt, fEF, ft);
					}
				}
				for(int i=0; i<r.GateResults.Length; i++)
				{
					nsNorriRix.nsAPI.GateResultElement gr = r.GateResults[i];
					if(gr != null && !gr.Follower && gr.Channel == Channel)
					{
						decimal rt = alWF.ConvertSampleToTime((decimal) (gr.TRE + r.ap.AcqStart_Samples),false) - gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						decimal ft = alWF.ConvertSampleToTime((decimal) (gr.TFE + r.ap.AcqStart_Samples),false) - gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						decimal PPAv = alWF.ConvertSampleToVoltage((decimal) gr.PPA);
						decimal NPAv = alWF.ConvertSampleToVoltage((decimal) gr.NPA);
						decimal ppt = alWF.ConvertSampleToTime((decimal) gr.TPP,false) - gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						decimal npt = alWF.ConvertSampleToTime((decimal) gr.TNP,false) - gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
						gateControl.GateTree.SetResult(gr.Name, PPAv, NPAv, gr.PPF, ppt, gr.NPF, npt, gr.REF, rt, gr.FEF, ft);
					}
				}
				// The scope shows Ghosted mode when the selected gate uses an absolute threshold;
				// otherwise, or with no selected gate, it shows Normal mode.
				if(this.gateControl.GateTree.SelectedGate != null)
				{
					if(this.gateControl.GateTree.SelectedGate.AbsoluteThreshold)
						this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Ghosted;
					else
						this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;

				}
				else
				{
					this.gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
				}
			}
			catch(Exception e)
			{
				e.ToString();
			}
		}



		/// <summary>
		/// Does nothing while the board is disabled. If a pass is already running, it pumps
		/// messages and waits 100 ms instead of starting another. Each result raises
		/// eventFreeRunResult before the scope is updated. A DMA timeout and other collect errors
		/// are shown as different scope text, and Collecting is cleared in the finally block on
		/// every path.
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
						nsNorriRix.nsAPI.AcqParams_AL4108 p = BuildParams();
						lock(board)
						{
							nsNorriRix.nsAPI.AcqResult [] rs = null;
							try
							{
								rs = board.CollectAcquisition(p,1);
								for(int i=0; i<rs.Length; i++)
								{
									FireeventFreeRunResult(rs[i]);
									UpdateScope(rs[i]);
								}
								this.gateControl.scope.DiagText = "";
							}
							catch(exDMATimeout)
							{
								this.gateControl.scope.DiagText = "Timeout";
								this.gateControl.scope.Invalidate();
							}
							catch(Exception)
							{
								this.gateControl.scope.DiagText = "Error During Collect";
								this.gateControl.scope.Invalidate();
							}
						}
					}
					catch
					{
						Collecting=false;
					}
					finally
					{
						Collecting = false;
					}
				}
				else
				{
					Application.DoEvents();
					Thread.Sleep(100);
				}
			}
		}
		/// <summary>
		/// Repeats CollectAndDisplay, sleeping freeRunSleep ms after each pass, until the request
		/// flag is cleared or the board is disabled. An exception is reported through
		/// eventFreeRunError and the loop continues. Clearing CollectingFreeRunning at exit lets
		/// StopFreeRunningCollect return.
		/// </summary>
		private void FreeRunningCollect()
		{
			CollectingFreeRunning = true;
			while(CollectFreeRunning)
			{
				try
				{
					CollectAndDisplay();
					Thread.Sleep(freeRunSleep);
					if(!BoardEnabled)
						CollectFreeRunning = false;
				}
				catch(Exception e)
				{
					string s = e.ToString();
					FireeventFreeRunError(s);
				}
			}
			Collecting=false;
			CollectingFreeRunning = false;
		}

		private void WaveformUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// Disabling and re-enabling the timer restarts its interval.
			WaveformUpdateTimer.Enabled=false;
			OkToUpdateWaveform = true;
			WaveformUpdateTimer.Enabled=true;
		}

		private void bOpenFFT_Click(object sender, System.EventArgs e)
		{
			FireOpenFFT();
		}

		private void bProgGates_Click(object sender, System.EventArgs e)
		{
			FormProgrammaticGates f = new FormProgrammaticGates(gateControl);
			f.Text = MyName;
			f.ShowDialog();
		}

		private void cbEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			SetEnable(cbEnable.Checked);
		}
		/// <summary>
		/// Setting cbEnable.Checked to a new value raises cbEnable_CheckedChanged, which calls this
		/// method again with the same value. The nested call runs to the end and raises the event,
		/// and the outer call then raises it again.
		/// </summary>
		private void SetEnable(bool enable)
		{
			boardEnabled = enable;
			cbEnable.Checked = enable;
			gateControl.Enabled = enable;
			acqControl.Enabled = enable;
			bOpenFFT.Enabled = enable;
			FireBoardEnabledChanged();
		}
		private void FireOpenFFT()
		{
			if(ac!=null)
				ac(this);
		}
		private void FireBoardEnabledChanged()
		{
			if(ag!=null)
				ag();
		}

		private void FireeventOpenResults()
		{
			if(ad!=null)
				ad(this);
		}

		private void FireeventFreeRunResult(nsNorriRix.nsAPI.AcqResult r)
		{
			if(ae!=null)
				ae(r);
		}

		private void bOpenResults_Click(object sender, System.EventArgs e)
		{
			FireeventOpenResults();
		}

		/// <summary>
		/// Produces a BoardControl element with AcqControl, GateControl, Enabled and DisplayMode
		/// children. The acqControl output is parsed first, so it must be well-formed. The parts
		/// are joined as InnerXml strings, so gateControl.ToXML must also give a well-formed
		/// fragment.
		/// </summary>
		public string ToXML()
		{
			XmlDocument xdRet = new XmlDocument();
			
			XmlElement xeThis = xdRet.CreateElement("BoardControl");
			xdRet.AppendChild(xeThis);
			XmlDocument xd = new XmlDocument();
  
			xd.LoadXml(this.acqControl.ToXML());
			xeThis.InnerXml = xeThis.InnerXml + "<AcqControl>" + xd.OuterXml + "</AcqControl>";

			xeThis.InnerXml = xeThis.InnerXml + "<GateControl>" + gateControl.ToXML() + "</GateControl>";
			xeThis.InnerXml = xeThis.InnerXml + "<Enabled>" + this.BoardEnabled.ToString() + "</Enabled>";

			xeThis.InnerXml = xeThis.InnerXml + "<DisplayMode>" + cbMode.SelectedIndex + "</DisplayMode>";
			return xdRet.OuterXml;
		}
		/// <summary>
		/// The AcqControl and GateControl nodes must be present, because their InnerXml is read
		/// without a null check. Enabled falls back to true and DisplayMode to 0 when missing or
		/// unparsable. Setting BoardEnabled also raises eventBoardEnabledChanged.
		/// </summary>
		public void FromXML(string Xml)
		{
			XmlDocument xd = new XmlDocument();
			xd.LoadXml(Xml);
			XmlNode xn = xd.SelectSingleNode("BoardControl");

			acqControl.FromXML(xn.SelectSingleNode("AcqControl").InnerXml);
			gateControl.FromXML(xn.SelectSingleNode("GateControl").InnerXml);

			bool boardEn = true;
			try
			{
				boardEn = bool.Parse(xn.SelectSingleNode("Enabled").InnerText);
			}
			catch
			{}
			BoardEnabled = boardEn;
			int cbMode=0;
			try
			{
				cbMode = int.Parse(xn.SelectSingleNode("DisplayMode").InnerText);
			}
			catch
			{}
			this.cbMode.SelectedIndex = cbMode;
			
		}

		#region Encoder/Board Methods
		/// <summary>
		/// The getters read ap, which was captured at board setup, and return 0 when no board is
		/// attached. The setters write to acqControl's numeric inputs and not to ap.
		/// </summary>
		public int CurrentCount
		{
			get{return board.EncCount;}
		}
		public int LowerLimit
		{
			get
			{
				if (ap!=null)
				{
					return ap.EncTrigger.LowerLimitPosition;
				}
				else
					return 0;
			}
			set
			{
				acqControl.nLowerLimit.Value = value;
			}
		}
		public int UpperLimit
		{
			get
			{
				if (ap!=null)
				{
					return ap.EncTrigger.UpperLimitPosition;
				}
				else
					return 0;
			}
			set
			{
				acqControl.nUpperLimit.Value = value;
			}
		}
		public int Increment
		{
			get
			{
				if (ap!=null)
				{
					return ap.EncTrigger.Increment;
				}
				else
					return 0;
			}
			set
			{
				acqControl.nInc.Value = value;
			}
		}
		public void ClearCounter()
		{
			board.ClearEncCount();
		}
		#endregion

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Acq4108BoardControl));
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
			this.lDebug = new System.Windows.Forms.Label();
			this.cbMode = new System.Windows.Forms.ComboBox();
			this.lDispMode = new System.Windows.Forms.Label();
			this.lDisChan = new System.Windows.Forms.Label();
			this.cbChannel = new System.Windows.Forms.ComboBox();
			this.acqControl = new nsCyvaBex.AL4108AcqControl();
			this.gateControl = new nsCyvaBex.ALGateScopeControl();
			ALGateTree _tree1 = new ALGateTree();
			this.pnlMiscControls.SuspendLayout();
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
            resources.GetString("cbChannel.Items1"),
            resources.GetString("cbChannel.Items2"),
            resources.GetString("cbChannel.Items3")});
			resources.ApplyResources(this.cbChannel, "cbChannel");
			this.cbChannel.Name = "cbChannel";
			this.cbChannel.SelectedIndexChanged += new System.EventHandler(this.cbChannel_SelectedIndexChanged);
			// 
			// acqControl
			// 
			this.acqControl.ConfigNodeName = "AcqControl";
			resources.ApplyResources(this.acqControl, "acqControl");
			this.acqControl.Name = "acqControl";
			// 
			// gateControl
			// 
			this.gateControl.ConfigNodeName = "ALGateScopeControl";
			this.gateControl.DisplayMode = nsCyvaBex.eDisplayMode.Single;
			this.gateControl.FFTScope = null;
			_tree1.ConfigNodeName = "ALGateTree";
			_tree1.GatesLocked = false;
			this.gateControl.GateTree = _tree1;
			this.gateControl.HideGateControls = true;
			resources.ApplyResources(this.gateControl, "gateControl");
			this.gateControl.LockingPersist = false;
			this.gateControl.Name = "gateControl";
			this.gateControl.Persist = false;
			this.gateControl.ShowGateControl = false;
			// 
			// Acq4108BoardControl
			// 
			this.Controls.Add(this.pnlMiscControls);
			this.Controls.Add(this.lblCopyRight);
			this.Controls.Add(this.acqControl);
			this.Controls.Add(this.gateControl);
			this.Name = "Acq4108BoardControl";
			resources.ApplyResources(this, "$this");
			this.Resize += new System.EventHandler(this.Acq4108BoardControl_Resize);
			this.pnlMiscControls.ResumeLayout(false);
			this.pnlMiscControls.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		public bool HideGateControls
		{
			get{return gateControl.HideGateControls;}
			set
			{
				gateControl.HideGateControls = value;
			}
		}
		/// <summary>
		/// The setter shows or hides the lower panels and resizes the scope at once, then repaints.
		/// </summary>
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

		#region DoSizingStuff
		private void Acq4108BoardControl_Resize(object sender, System.EventArgs e)
		{
			DoSizing();
		}
		/// <summary>
		/// Skipped while gateControl.LockingPersist is set. For example, a height of 600 and an
		/// acqControl height of 150 put acqControl at 438 and the panel at 444, with 12 px side
		/// margins on the scope.
		/// </summary>
		private void DoSizing()
		{
			if(!gateControl.LockingPersist)
			{
				lblCopyRight.Left = this.Width - lblCopyRight.Width - 5;
				lblCopyRight.Top = this.Height - lblCopyRight.Height - 10;
				acqControl.Top = (this.Height) - 12 - acqControl.Height;
				pnlMiscControls.Top = this.acqControl.Top + 6;
				gateControl.Width = this.Width - 12 - 12;
				gateControl.Top = 12;
				DisplayControls();
			}
		}
		/// <summary>
		/// The scope height is the control height minus margins, and minus acqControl's height when
		/// the panels are shown. For example, height 600 and acqControl 150 give 414 when shown and
		/// 566 when hidden.
		/// </summary>
		private void DisplayControls()
		{
			if(this._hideControls)
			{
				acqControl.Visible=false;
				pnlMiscControls.Visible=false;
				gateControl.Height = this.Height - 12 - 12 - 10;
			}
			else
			{
				acqControl.Visible=true;
				pnlMiscControls.Visible=true;
				gateControl.Height = this.Height - acqControl.Height - 12 - 12 - 12 ;
			}
		}



		#endregion

		private void cbChannel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int i = cbChannel.SelectedIndex;
			this.gateControl.SetDisplayChannel(i);
		}

		private void cbMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 0 selects Single, 1 All_Same and 2 All_Own; any other index leaves the display
			// mode unchanged.
			switch(cbMode.SelectedIndex)
			{
				case 0:
					this.gateControl.DisplayMode = eDisplayMode.Single;
					break;
				case 1:
					this.gateControl.DisplayMode = eDisplayMode.All_Same;
					break;
				case 2:
					this.gateControl.DisplayMode = eDisplayMode.All_Own;
					break;
			}
		}

		private void cbChan_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Shows or hides the channel and mode selectors with their labels; the debug label is
		/// hidden in both cases.
		/// </summary>
		public void TurnOnOffOtherControls(bool On)
		{
			if(On)
			{
				lDisChan.Visible=true;
				cbChannel.Visible=true;
				lDispMode.Visible=true;
				cbMode.Visible=true;
				lDebug.Visible = false;
			}
			else
			{
				lDisChan.Visible=false;
				cbChannel.Visible=false;
				lDispMode.Visible=false;
				cbMode.Visible=false;
				lDebug.Visible= false;
			}
		}

		/// <summary>
		/// Goes through the combo box, so its SelectedIndexChanged handler applies the channel;
		/// Chan must be a valid index into its four items.
		/// </summary>
		public void ChangeDisplayChannel(int Chan)
		{
			cbChannel.SelectedIndex = Chan;
		}
		/// <summary>
		/// Goes through the combo box, so cbMode_SelectedIndexChanged applies the mode.
		/// </summary>
		public void ChangeDispMode(int Mode)
		{
			cbMode.SelectedIndex = Mode;
		}
	}
}
