/*
 * A WinForms user control that drives one acquisition board and shows its waveforms and gate
 * results on a scope control. NewBoardSetup, reached from Init or the Board setter, hands the
 * board to acqControl, snapshots its parameters into ap and starts a status thread that polls
 * encoder count and temperature. CollectAndDisplay turns the gate tree into acquisition parameters
 * with BuildParams, collects under a lock on the board, raises eventFreeRunResult and pushes
 * waveforms and gate results to the scope. A background free-running thread repeats that cycle.
 * The enable flag gates collection and scan names, and ToXML/FromXML persist the settings of both
 * child controls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware;
using System.Threading;
using System.Collections.Generic;
using System.Xml;

namespace nsCyvaBex
{
	/// <summary>
	/// Summary description for Acq81GBoardControl.
	/// </summary>
	public class Acq81GBoardControl : System.Windows.Forms.UserControl, IFormInterface, IBoardControl, IEncoder, IXML
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbEncoderPosition;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbTemp;
		private System.Windows.Forms.Timer WaveformUpdateTimer;
		private System.Windows.Forms.Button bOpenFFT;
		private System.Windows.Forms.CheckBox cbEnable;
		private System.Windows.Forms.Button bOpenResults;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Each event keeps its own delegate field through explicit add/remove, and each Fire
		/// method invokes the field only when it is non-null.
		/// </summary>
		private delegateOpenFFT				openFFTHandler = null;
		public event delegateOpenFFT		eventOpenFFT { add {openFFTHandler = (delegateOpenFFT)System.Delegate.Combine( openFFTHandler, value ); } remove {openFFTHandler = (delegateOpenFFT)System.Delegate.Remove( openFFTHandler, value ); } }
		private delegateOpenResult			openResultsHandler = null;
		public event delegateOpenResult		eventOpenResults { add {openResultsHandler = (delegateOpenResult)System.Delegate.Combine( openResultsHandler, value ); } remove {openResultsHandler = (delegateOpenResult)System.Delegate.Remove( openResultsHandler, value ); } }
		private delegateFreeRunResult		freeRunResultHandler = null;
		public event delegateFreeRunResult	eventFreeRunResult { add {freeRunResultHandler = (delegateFreeRunResult)System.Delegate.Combine( freeRunResultHandler, value ); } remove {freeRunResultHandler = (delegateFreeRunResult)System.Delegate.Remove( freeRunResultHandler, value ); } }
		private MethodInvoker				boardEnabledChangedHandler = null;
		public event MethodInvoker			eventBoardEnabledChanged { add {boardEnabledChangedHandler = (MethodInvoker)System.Delegate.Combine( boardEnabledChangedHandler, value ); } remove {boardEnabledChangedHandler = (MethodInvoker)System.Delegate.Remove( boardEnabledChangedHandler, value ); } }
		private delegateFreeRunError		freeRunErrorHandler = null;
		public event delegateFreeRunError	eventFreeRunError { add {freeRunErrorHandler = (delegateFreeRunError)System.Delegate.Combine( freeRunErrorHandler, value ); } remove {freeRunErrorHandler = (delegateFreeRunError)System.Delegate.Remove( freeRunErrorHandler, value ); } }

		/// <summary>
		/// Called from FreeRunningCollect, so handlers run on the free-running thread rather than
		/// the UI thread.
		/// </summary>
		private void FireeventFreeRunError(string error)
		{
			if(freeRunErrorHandler != null) { freeRunErrorHandler(error); }
		}

		/// <summary>
		/// Checked by DisplayWaveform; WaveformUpdateTimer_Tick sets it to true.
		/// </summary>
		private bool OkToUpdateWaveform = true;

		public string myName;
		public ALGateScopeControl gateControl;

		/// <summary>
		/// The hardware object; CollectAndDisplay also locks on it to serialize acquisitions.
		/// </summary>
		private AL1G board;
		/// <summary>
		/// Snapshot of acqControl.AcqParams taken in NewBoardSetup; the encoder limit getters
		/// return 0 while it is null.
		/// </summary>
		private nsNorriRix.nsAPI.AcqParams_AL1G ap;
		/// <summary>
		/// Loop flag for the free-running thread; BuildParams also reads it to choose between the
		/// scope display window and the Absolute gate's own timing.
		/// </summary>
		private bool CollectFreeRunning = false;
		/// <summary>
		/// Guards CollectAndDisplay against starting a second acquisition while one is running.
		/// </summary>
		private bool Collecting = false;
		/// <summary>
		/// Keeps the status polling loop alive; Dispose clears it.
		/// </summary>
		private bool collectStatus = true;
		private Thread FreeRunningThread;
		private Thread StatusThread;

		/// <summary>
		/// Milliseconds slept between free-running collections.
		/// </summary>
		private int freeRunSleep = 50;

		private AL81GAcqControl acqControl;
		private Label lblCopyRight;
		private Panel pnlMiscControls;
		private bool freeRunSoftwareTrigger = false;

		private bool _hideControls = false;
		private bool boardEnabled = true;

		/// <summary>
		/// Runs after InitializeComponent and relies on the gate tree already holding a gate named
		/// Absolute, which it sets to start at 1 µs for 10 µs.
		/// </summary>
		public Acq81GBoardControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			ALGate g = gateControl.scope.GateTree.GetGate("Absolute");
			g.AbsoluteStartInSeconds = 0.000001M;
			g.LengthInSeconds = 0.000010M;
			g.GateColor = Color.Maroon;

			// FSF follows Absolute in RisingEdgeCrossing mode; because Data1 and Data2 follow it,
			// BuildParams sends FSF with a rising edge mode, and ScanNames reports it only as
			// "FSF:TOF".
			ALGateSettings set = new ALGateSettings(0.000001M, 0.000001M, 0.15M,
				false, ALPeakMode.RisingEdgeCrossing, 0);
			gateControl.GateTree.AddGate(set, "FSF", "Absolute", Color.Yellow);

			set = new ALGateSettings(0.000016M, 0.000009M, 0.10M,
				false, ALPeakMode.Data, 0);
			// Data1 and Data2 both follow FSF in Data mode, so ScanNames lists one channel for
			// each collection flag set on them.
			gateControl.GateTree.AddGate(set, "Data1", "FSF", Color.Tomato);

			set = new ALGateSettings(0.000006M, 0.000009M, 0.10M,
				false, ALPeakMode.Data, 0);
			gateControl.GateTree.AddGate(set, "Data2", "FSF", Color.Blue);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The flags are cleared before anything else so the status and free-running loops stop
			// at their next check.
			collectStatus = false;
			CollectFreeRunning = false;
			if( disposing )
			{
				if(StatusThread != null) 
				{
					// Any exception from Abort is discarded so disposal continues.
					try { StatusThread.Abort(); } catch { }
				}

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public void Init(int BoardNumber)
		{
			// Creates the board object for the given number and wires it in through the same setup
			// path as the Board setter.
			board = new AL1G_D(BoardNumber);
			NewBoardSetup();
		}
		public IBoard Board
		{
			// Each get wraps the current board in a new AL81GBoard; the setter ignores any value
			// that is not an AL81GBoard.
			get { return new AL81GBoard(board); }
			set
			{
				AL81GBoard b = value as AL81GBoard;
				if(b != null)
				{
					board = (AL1G)b.Board;
					NewBoardSetup();
				}
			}
		}
		public int FreeRunSleep
		{
			get { return freeRunSleep; }
			set { freeRunSleep = value; }
		}
		public bool BoardEnabled
		{
			get { return boardEnabled; }
			set { SetEnable(value); }
		}
		public bool SaveWaveforms
		{
			get
			{
				try
				{
					// Any exception during the lookup, such as a missing Absolute gate, makes this
					// return false.
					return gateControl.GateTree.GetGate("Absolute").CollectionSettings.CollectWF;
				}
				catch { return false; }
			}
		}
		public nsNorriRix.nsAPI.AcqParams_AL1G AcqParams
		{
			get { return ap; }
		}
		public ALGateScopeControl GateControl
		{
			get { return gateControl; }
		}
		public IAcqControl AcqControl
		{
			get { return acqControl; }
		}
		public void StartFreeRunningCollect()
		{
			// A previous free-running thread is aborted before a new one starts, so only one loop
			// runs at a time.
			if(FreeRunningThread != null) 
			{
				FreeRunningThread.Abort();
			}
			CollectFreeRunning = true;
			// Reset so the new loop is not blocked by a guard left set by the aborted thread.
			Collecting = false;
			FreeRunningThread = new Thread(new ThreadStart(FreeRunningCollect));
			FreeRunningThread.Name = MyName + " FreeRunning";
			FreeRunningThread.Priority = ThreadPriority.Lowest;
			FreeRunningThread.IsBackground = true;
			FreeRunningThread.Start();
		}
		public void StopFreeRunningCollect()
		{
			// Only clears the flag; the loop exits after finishing its current collection and
			// sleep.
			CollectFreeRunning = false;
		}
		/// <summary>
		/// Builds "gate:channel" names from the gate tree, or returns an empty array when the board
		/// is disabled. For example, a Data1 gate with CollectAbsolutePeak and CollectPositiveTOF
		/// set yields "Data1:APA" then "Data1:TOFPP", in the fixed order of the checks below.
		/// </summary>
		public string[] ScanNames()
		{
			if(boardEnabled)
			{
				List<string> tnames = new List<string>();

				string[] gatenames = GateControl.GateTree.GetAllGateNames();
				ALGate g;
				foreach(string name in gatenames)
				{
					g = GateControl.GateTree.GetGate(name);
					// The Absolute gate contributes only the waveform entry, and only when
					// waveform collection is on.
					if(name == "Absolute")
					{
						if(g.CollectionSettings.CollectWF)
						{
							tnames.Add("WF:WF"); 
						}
					}
					else if(g.PeakMode == ALPeakMode.FallingEdgeCrossing ||
						g.PeakMode == ALPeakMode.RisingEdgeCrossing)
					{
						// Edge-crossing gates report a single time-of-flight entry and ignore
						// their other collection flags.
						tnames.Add(name + ":TOF");
					}
					else
					{
						if(g.CollectionSettings.CollectAbsolutePeak)
						{
							tnames.Add(name + ":APA");
						}
						if(g.CollectionSettings.CollectAbsoluteTOF)
						{
							tnames.Add(name + ":TOFAP");
						}
						if(g.CollectionSettings.CollectPositivePeak)
						{
							tnames.Add(name + ":PPA");
						}
						if(g.CollectionSettings.CollectPositiveTOF)
						{
							tnames.Add(name + ":TOFPP");
						}
						if(g.CollectionSettings.CollectNegativePeak)
						{
							tnames.Add(name + ":NPA");
						}
						if(g.CollectionSettings.CollectNegativeTOF)
						{
							tnames.Add(name + ":TOFNP");
						}
						if(g.CollectionSettings.CollectTOFRisingEdge)
						{
							tnames.Add(name + ":TOFRE");
						}
						if(g.CollectionSettings.CollectTOFFallingEdge)
						{
							tnames.Add(name + ":TOFFE");
						}
						//Thickness stuff
						if(g.CollectionSettings.CollectThicknessAbsoluteTOF)
						{
							tnames.Add(name + ":THAP");
						}
						if(g.CollectionSettings.CollectThicknessNegativeTOF)
						{
							tnames.Add(name + ":THNP");
						}
						if(g.CollectionSettings.CollectThicknessPositiveTOF)
						{
							tnames.Add(name + ":THPP");
						}
						if(g.CollectionSettings.CollectThicknessTOFFallingEdge)
						{
							tnames.Add(name + ":THFE");
						}
						if(g.CollectionSettings.CollectThicknessTOFRisingEdge)
						{
							tnames.Add(name + ":THRE");
						}
					}
				}
				return tnames.ToArray();
			}
			else { return new string[0]; }
		}
		/// <summary>
		/// Does nothing unless OkToUpdateWaveform is true.
		/// </summary>
		public void DisplayWaveform(AcqResult r)
		{
			if(OkToUpdateWaveform)
			{
					// Waveform start from the acquisition start sample: for 200 samples and an
					// mHz_long of 2,000,000,000, 1000*200/2e9 gives 0.0001.
					decimal wfstart =
						(Convert.ToDecimal(1000.0
						* (double)r.ap.AcqStart_Samples) / r.ap.SampleRate.mHz_long);
					ALWaveform w = null;

					for(int i = 0; i < r.Waveforms.Length; ++i)
					{
						// Each channel takes its voltage range from its own ChanParams entry.
						decimal voltrange = Convert.ToDecimal(r.ap.ChanParams[i].InputRange.V);
						gateControl.scope.SetVoltageRange(i, r.Waveforms.Length, voltrange);
						w = new ALWaveform(r.Waveforms[i].Data, wfstart,
							voltrange, (decimal)r.ap.SampleRate.Hz);
						gateControl.SetWaveform(i, r.Waveforms.Length, w);
					}

					// Gate results are converted using the last channel's waveform; with no
					// waveforms w stays null, and any resulting exception is caught inside
					// SetGateResults.
					SetGateResults(w, r);
			}
		}
		public void DisplayWaveformHW(Result r)
		{
		}
		public bool FreeRunSoftwareTrigger
		{
			get { return freeRunSoftwareTrigger; }
			set { freeRunSoftwareTrigger = value; }
		}
		public string MyName
		{
			get { return myName; }
			set { myName = value; }
		}
		public bool IsFreeRunning
		{
			// The loop itself can clear this on disable or on an error, so it can turn false
			// without StopFreeRunningCollect being called.
			get { return CollectFreeRunning; }
		}

		private void NewBoardSetup()
		{
			// acqControl must be initialised before its AcqParams are read into ap.
			acqControl.Init(board);
			ap = (nsNorriRix.nsAPI.AcqParams_AL1G)acqControl.AcqParams;
			MyName = board.BoardType + " SN:" + board.SerialNumber;
			GateControl.BoardInfo = MyName;
			// Starts a low-priority background thread that runs CollectStatus.
			StatusThread = new Thread(new ThreadStart(CollectStatus));
			StatusThread.Name = MyName + " Status";
			StatusThread.Priority = ThreadPriority.Lowest;
			StatusThread.IsBackground = true;
			StatusThread.Start();
		}
		/// <summary>
		/// Builds the parameters for one acquisition from a clone of acqControl's parameters, so
		/// adding gates leaves the control's own copy unchanged. Seconds are multiplied by 1E6
		/// before they become Time values.
		/// </summary>
		private nsNorriRix.nsAPI.AcqParams_AL1G BuildParams()
		{
			nsNorriRix.nsAPI.AcqParams_AL1G buildap = (nsNorriRix.nsAPI.AcqParams_AL1G)((nsNorriRix.nsAPI.AcqParams_AL1G)acqControl.AcqParams).Clone();
			Voltage chvoltrange = buildap.ChanParams[0].InputRange;			//Just use channel 0 voltage range for time and voltage calculations, if they
			//want garbage in, let them have it.
			string[] gatenames = GateControl.GateTree.GetAllGateNames();

			foreach(string name in gatenames)
			{
				if(name == "Absolute")
				{
					ALGate gg = gateControl.GateTree.GetGate("Absolute");
					Time absStart = new Time(0L);
					Time absLength = new Time(0L);
					if(CollectFreeRunning)
					{
						// While free running, the hardware Absolute gate spans whatever the scope
						// is displaying; otherwise it uses the Absolute gate's own start and
						// length.
						absStart = new Time((double)gateControl.scope.ScopeDisplayStartTimeInSeconds * 1E6);
						absLength = new Time((double)gateControl.scope.ScopeDisplayLengthInSeconds * 1E6);
					}
					else
					{
						absStart = new Time((double)gg.AbsoluteStartInSeconds * 1E6);
						absLength = new Time((double)gg.LengthInSeconds * 1E6);
					}

					buildap.AddGate("ABS", absStart, absLength, 0.0, "ABS",
						eEdgeMode.Rising, 0, false);
				}
				else
				{
					ALGateTreeNode node = GateControl.GateTree.GetGateTreeNode(name);
					if(node != null)
					{
						Time nodetim = new Time((double)node.StartInSeconds * 1000000);
						Time nodelen = new Time((double)node.LengthInSeconds * 1000000);
						// Threshold as a fraction of half the channel 0 range: 0.15 V with a 1 V
						// range gives 0.15/0.5 = 0.3.
						double ThresholdLevel = (double)node.ThresholdVoltage / (chvoltrange.V / 2.0);

						string follower = "";
						if(node.FollowedGateName == "Absolute")
						{
							if(CollectFreeRunning)
							{
								// While free running, gates that follow Absolute are shifted by
								// Absolute's start minus the display start: with Absolute at 1 µs
								// and the display at 0, the start moves 1 later.
								Time t1 = new Time((double)GateControl.GateTree.GetGate(
									node.FollowedGateName).AbsoluteStartInSeconds * 1000000);
								nodetim += (t1 - new Time((double)gateControl.scope.ScopeDisplayStartTimeInSeconds * 1000000));
							}
							follower = "ABS";
						}
						else { follower = node.FollowedGateName; }
						
						// Gates that others follow get an edge mode taken from their peak mode,
						// with RisingEdgeCrossing mapped to Rising and anything else to Falling;
						// leaf gates always pass Rising together with their own absolute-threshold
						// flag.
						if(node.NumberOfChildren > 0)
						{
							eEdgeMode edgemode;
							if(node.PeakMode == ALPeakMode.RisingEdgeCrossing)
							{
								edgemode = eEdgeMode.Rising;
							}
							else
							{
								edgemode = eEdgeMode.Falling;
							}
							buildap.AddGate(name, nodetim, nodelen, ThresholdLevel, follower,
								edgemode, 0, false);
						}
						else
						{
							buildap.AddGate(name, nodetim, nodelen, ThresholdLevel, follower,
								eEdgeMode.Rising, 0, node.AbsoluteThreshold);
						}
					}
				}
			}

			if(freeRunSoftwareTrigger)
			{
				// The software trigger overrides whatever trigger mode acqControl supplied.
				buildap.TriggerMode = nsNorriRix.nsAPI.AcqParams.eTriggerMode.Software;
			}

			return buildap;
		}
		private delegate void delegateStringParam(string s);

		/// <summary>
		/// Called from the status thread, so it re-invokes itself on the text box's UI thread
		/// before it sets Text.
		/// </summary>
		private void UpdateEncPos(string s)
		{
			if(this.tbEncoderPosition.InvokeRequired)
			{
				this.tbEncoderPosition.Invoke(new delegateStringParam(UpdateEncPos), new object[] { s });
			}
			else { tbEncoderPosition.Text = s; }
		}
		private void UpdateTemp(string s)
		{
			if(this.tbTemp.InvokeRequired)
			{
				this.tbTemp.Invoke(new delegateStringParam(UpdateTemp), new object[] { s });
			}
			else { this.tbTemp.Text = s; }
		}

		/// <summary>
		/// Polls every 500 ms while collectStatus is true and reads the board only while it is
		/// enabled. Any exception, including an abort from Dispose, ends the loop silently.
		/// </summary>
		private void CollectStatus()
		{
			try
			{
				while(collectStatus)
				{
					if(BoardEnabled)
					{
						// EncCount is shown with three decimals, so 123 becomes "123.000 cnts".
						UpdateEncPos(String.Format("{0:f3} cnts", board.EncCount));
						UpdateTemp(String.Format("{0:f0} deg C", board.Temperature));
					}

					Thread.Sleep(500);
				}
			}
			catch { }
		}
		/// <summary>
		/// Skips the call when the board is disabled or an acquisition is already running; it runs
		/// on whichever thread calls it, which is the free-running thread when that loop is active.
		/// </summary>
		public void CollectAndDisplay()
		{
			if(boardEnabled)
			{
				if(!Collecting)
				{
					try
					{
						Collecting = true;
						nsNorriRix.nsAPI.AcqParams_AL1G buildap = BuildParams();
						lock(board)
						{
							// Each result is raised to listeners before it is drawn on the scope.
							AcqResult[] result = board.CollectAcquisition(buildap, 1);
							for(int i = 0; i < result.Length; ++i)
							{
								FireeventFreeRunResult(result[i]);
								UpdateScope(result[i]);
							}
						}
					}
					finally
					{
						// Cleared even when BuildParams or the collection throws; the exception
						// still reaches the caller, where FreeRunningCollect stops the loop on it.
						Collecting = false;
					}
				}
			}
		}
		private delegate void delegateUpdateScope(AcqResult r);
		/// <summary>
		/// Draws a collected result like DisplayWaveform, but takes the waveform start from
		/// WaveformStart_Samples and ignores OkToUpdateWaveform.
		/// </summary>
		private void UpdateScope(AcqResult rin)
		{
				AcqResult r = rin;
				decimal wfstart =
					(Convert.ToDecimal(1000.0
					* (double)r.ap.WaveformStart_Samples) / (decimal)r.ap.SampleRate.mHz_long);
				ALWaveform w = null;

				for(int i = 0; i < r.Waveforms.Length; ++i)
				{
					decimal voltrange = Convert.ToDecimal(r.ap.ChanParams[i].InputRange.V);
					gateControl.scope.SetVoltageRange(i, r.Waveforms.Length, voltrange);
					w = new ALWaveform(r.Waveforms[i].Data, wfstart,
						voltrange, (decimal)r.ap.SampleRate.Hz);
					gateControl.SetWaveform(i, r.Waveforms.Length, w);
				}

				SetGateResults(w, r);
		}
		/// <summary>
		/// Writes gate results in two passes, follower (FSF) entries first through SetResultFSF and
		/// then every other gate through SetResult. Sample positions become seconds through the
		/// waveform and are then made relative to the gate's absolute start. Any exception is
		/// discarded, which also skips the remaining gates and the scope mode update.
		/// </summary>
		private void SetGateResults(ALWaveform alWF, AcqResult r)
		{
			try
			{
				for(int i = 0; i < r.GateResults.Length; ++i)
				{
					GateResultElement gr = r.GateResults[i];
					if(gr != null)
					{
						if(gr.Follower)
						{
							bool rev = gr.REF;
							bool fev = gr.FEF;
							// Follower edge times are converted as they are, without the
							// acquisition start offset.
							decimal tre = alWF.ConvertSampleToTime(
								(decimal)gr.TRE, false) -
								gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
							decimal tfe = alWF.ConvertSampleToTime(
								(decimal)gr.TFE, false) -
								gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
							gateControl.GateTree.SetResultFSF(gr.Name, rev, tre, fev, tfe);
						}
					}
				}
				for(int i = 0; i < r.GateResults.Length; ++i)
				{
					GateResultElement gr = r.GateResults[i];
					if(gr != null)
					{
						if(!gr.Follower)
						{
							//Adjust TOFs for wf acq start time
							decimal tre = alWF.ConvertSampleToTime(
								(decimal)(gr.TRE + r.ap.AcqStart_Samples), false) -
								gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
							decimal tfe = alWF.ConvertSampleToTime(
								(decimal)(gr.TFE + r.ap.AcqStart_Samples), false) -
								gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
							// Peak amplitudes are converted from sample values to volts using the
							// last channel's range.
							decimal ppa = alWF.ConvertSampleToVoltage((decimal)gr.PPA);
							decimal npa = alWF.ConvertSampleToVoltage((decimal)gr.NPA);
							decimal tpp = alWF.ConvertSampleToTime((decimal)gr.TPP, false) -
								gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
							decimal tnp = alWF.ConvertSampleToTime((decimal)gr.TNP, false) -
								gateControl.GateTree.GetGate(gr.Name).AbsoluteStartInSeconds;
							//Name may not be the same as GateName, but should work.
							gateControl.GateTree.SetResult(gr.Name,
								ppa, npa, gr.PPF, tpp, gr.NPF, tnp, gr.REF, tre, gr.FEF, tfe);
						}
					}
				}

				// The scope is ghosted only while the selected gate uses an absolute threshold,
				// and is normal otherwise or when nothing is selected.
				if(gateControl.GateTree.SelectedGate != null)
				{
					if(gateControl.GateTree.SelectedGate.AbsoluteThreshold)
					{
						gateControl.scope.ScopeMode = ALWaveformDisplayMode.Ghosted;
					}
					else
					{
						gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
					}
				}
				else
				{
					gateControl.scope.ScopeMode = ALWaveformDisplayMode.Normal;
				}
			}
			catch(Exception e)
			{
				e.ToString();
			}
		}
		/// <summary>
		/// The loop ends when StopFreeRunningCollect clears the flag or the board is disabled. An
		/// exception also ends the loop, clears the flag and raises eventFreeRunError.
		/// </summary>
		private void FreeRunningCollect()
		{
			try
			{
				while(CollectFreeRunning)
				{
					CollectAndDisplay();
					Thread.Sleep(freeRunSleep);
					if(!BoardEnabled) { CollectFreeRunning = false; }
				}
			}
			catch(Exception e)
			{
				// An abort from StartFreeRunningCollect ends the thread without reporting an
				// error.
				if(!(e is ThreadAbortException))
				{
					CollectFreeRunning = false;
					FireeventFreeRunError(e.Message);
				}
			}
			// Reset so a CollectAndDisplay interrupted mid-acquisition cannot leave the guard set.
			Collecting = false;
		}



		private void WaveformUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// The timer is disabled while the flag is set and then re-enabled.
			WaveformUpdateTimer.Enabled = false;
			OkToUpdateWaveform = true;
			WaveformUpdateTimer.Enabled = true;
		}
		private void bOpenFFT_Click(object sender, System.EventArgs e)
		{
			FireOpenFFT();
		}
		private void bProgGates_Click(object sender, System.EventArgs e)
		{
			// Opens a modal dialog that edits this control's gate tree, titled with the board
			// name.
			FormProgrammaticGates form = new FormProgrammaticGates(gateControl);
			form.Text = MyName;
			form.ShowDialog();
		}
		private void cbEnable_CheckedChanged(object sender, System.EventArgs e)
		{
			// SetEnable writes cbEnable.Checked back, but CheckedChanged fires only when the value
			// actually changes, so this does not recurse endlessly.
			SetEnable(cbEnable.Checked);
		}
		/// <summary>
		/// Also reached through the BoardEnabled setter. Disabling makes ScanNames empty, pauses
		/// status polling and stops the free-running loop at its next check. The event is raised on
		/// every call, even when the value is unchanged.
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
			if(openFFTHandler != null) { openFFTHandler(this); }
		}
		private void FireBoardEnabledChanged()
		{
			if(boardEnabledChangedHandler != null) { boardEnabledChangedHandler(); }
		}
		private void FireeventOpenResults()
		{
			if(openResultsHandler != null) { openResultsHandler(this); }
		}
		private void FireeventFreeRunResult(AcqResult r)
		{
			if(freeRunResultHandler != null) { freeRunResultHandler(r); }
		}

		private void bOpenResults_Click(object sender, System.EventArgs e)
		{
			FireeventOpenResults();
		}

		/// <summary>
		/// Builds a BoardControl root holding AcqControl, GateControl, Enabled and HideControls
		/// children. The acquisition XML is parsed before it is embedded, and each InnerXml
		/// assignment re-parses the whole text, so malformed child XML throws here. Booleans are
		/// written as "True" or "False", which FromXML reads back with Boolean.Parse.
		/// </summary>
		public string ToXML()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("BoardControl");
			doc.AppendChild(root);

			XmlDocument acqdoc = new XmlDocument();
			acqdoc.LoadXml(acqControl.ToXML());
			root.InnerXml = root.InnerXml + "<AcqControl>" + acqdoc.OuterXml + "</AcqControl>";
			root.InnerXml = root.InnerXml + "<GateControl>" + gateControl.ToXML() + "</GateControl>";
			root.InnerXml = root.InnerXml + "<Enabled>" + BoardEnabled.ToString() + "</Enabled>";
			root.InnerXml = root.InnerXml + "<HideControls>" + _hideControls.ToString() + "</HideControls>";

			return doc.OuterXml;
		}
		/// <summary>
		/// Reads the layout ToXML writes. AcqControl and GateControl must be present, or
		/// SelectSingleNode returns null and the call throws; Enabled and HideControls are optional
		/// and default to true and false when missing or unparsable.
		/// </summary>
		public void FromXML(string Xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Xml);

			XmlNode root = doc.SelectSingleNode("BoardControl");

			acqControl.FromXML(root.SelectSingleNode("AcqControl").InnerXml);
			gateControl.FromXML(root.SelectSingleNode("GateControl").InnerXml);
			bool xml_boardenabled = true;
			try
			{
				xml_boardenabled = Boolean.Parse(root.SelectSingleNode("Enabled").InnerText);
			}
			catch { }
			// Applied after both child controls are loaded, so SetEnable acts on their restored
			// state.
			BoardEnabled = xml_boardenabled;
			bool hidecontrols = false;
			try
			{
				hidecontrols = Boolean.Parse(root.SelectSingleNode("HideControls").InnerText);
			}
			catch { }
			HideControls = hidecontrols;
		}
		public int CurrentCount
		{
			get { return board.EncCount; }
		}
		/// <summary>
		/// The getter reads the ap snapshot, while the setter writes acqControl's nLowerLimit
		/// field; UpperLimit and Increment below follow the same split.
		/// </summary>
		public int LowerLimit
		{
			get
			{
				if(ap != null)
				{
					return ap.EncTrigger.LowerLimitPosition;
				}
				else { return 0; }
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
				{
					return ap.EncTrigger.UpperLimitPosition;
				}
				else { return 0; }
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
				{
					return ap.EncTrigger.Increment;
				}
				else { return 0; }
			}
			set
			{
				this.acqControl.nInc.Value = value;
			}
		}
		public void ClearCounter()
		{
			// Resets the hardware encoder count that CurrentCount and the status display read.
			board.ClearEncCount();
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Acq81GBoardControl));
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
			this.gateControl = new nsCyvaBex.ALGateScopeControl();
			ALGateTree aLGateTree1 = new ALGateTree();
			this.acqControl = new nsCyvaBex.AL81GAcqControl();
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
			// gateControl
			// 
			this.gateControl.ConfigNodeName = "ALGateScopeControl";
			this.gateControl.DisplayMode = nsCyvaBex.eDisplayMode.Single;
			this.gateControl.FFTScope = null;
			aLGateTree1.ConfigNodeName = "ALGateTree";
			aLGateTree1.GatesLocked = false;
			this.gateControl.GateTree = aLGateTree1;
			this.gateControl.HideGateControls = true;
			resources.ApplyResources(this.gateControl, "gateControl");
			this.gateControl.LockingPersist = false;
			this.gateControl.Name = "gateControl";
			this.gateControl.Persist = false;
			this.gateControl.ShowGateControl = false;
			this.gateControl.ShowThicknessControls = false;
			this.gateControl.UsePopupMenu = true;
			// 
			// acqControl
			// 
			this.acqControl.ConfigNodeName = "AcqControl";
			resources.ApplyResources(this.acqControl, "acqControl");
			this.acqControl.Name = "acqControl";
			// 
			// Acq81GBoardControl
			// 
			this.Controls.Add(this.pnlMiscControls);
			this.Controls.Add(this.lblCopyRight);
			this.Controls.Add(this.gateControl);
			this.Controls.Add(this.acqControl);
			this.Name = "Acq81GBoardControl";
			resources.ApplyResources(this, "$this");
			this.Resize += new System.EventHandler(this.Acq81GBoardControl_Resize);
			this.pnlMiscControls.ResumeLayout(false);
			this.pnlMiscControls.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public bool HideGateControls
		{
			get { return gateControl.HideGateControls; }
			set { gateControl.HideGateControls = value; }
		}
		/// <summary>
		/// Setting it re-runs DisplayControls and repaints straight away, without waiting for a
		/// resize.
		/// </summary>
		public bool HideControls
		{
			get { return _hideControls; }
			set
			{
				this._hideControls = value;
				this.DisplayControls();
				this.Refresh();
			}
		}

		private void Acq81GBoardControl_Resize(object sender, System.EventArgs e)
		{
			DoSizing();
		}
		private void DoSizing()
		{
			if(!gateControl.LockingPersist)
			{
				lblCopyRight.Left = this.Width - lblCopyRight.Width - 5;
				lblCopyRight.Top = this.Height - lblCopyRight.Height - 10;

				// Places the panel 24 pixels above the bottom edge, while acqControl sits 12 above
				// it.
				pnlMiscControls.Top = this.Height - 12 - pnlMiscControls.Height - 12;
				acqControl.Top = this.Height - 12 - acqControl.Height;
				gateControl.Width = this.Width - 12 - 12;
				gateControl.Top = 12;

				DisplayControls();
			}
		}
		/// <summary>
		/// Sizes the gate control around whichever controls are shown: at height 600 with a
		/// 150-pixel acqControl it gets 600-150-36 = 414, and with the controls hidden it gets
		/// 600-34 = 566.
		/// </summary>
		private void DisplayControls()
		{
			if(!_hideControls)
			{
				acqControl.Visible = true;
				pnlMiscControls.Visible = true;
				this.gateControl.Height = this.Height - acqControl.Height - 12 - 12 - 12;
			}
			else
			{
				acqControl.Visible = false;
				pnlMiscControls.Visible = false;
				this.gateControl.Height  = this.Height - 12 - 12 - 10;
			}
		}
		#region IBoardControl Members

		public void TurnOnOffOtherControls(bool On)
		{
		}

		/// <summary>
		/// The IBoardControl members below forward directly to the base Control properties.
		/// </summary>
		Point IBoardControl.Location
		{
			get
			{
				return base.Location;
			}
			set
			{
				base.Location = value;
			}
		}

		System.Drawing.Size IBoardControl.Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
			}
		}
		String IBoardControl.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}
		Int32 IBoardControl.TabIndex
		{
			get
			{
				return base.TabIndex;
			}
			set
			{
				base.TabIndex = value;
			}
		}
		#endregion
}
}
