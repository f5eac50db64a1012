using System;
using nsNorriRix.nsAPI;
using System.Threading;
using System.Diagnostics;

namespace nsCyvaBex{
	/// <summary>
	/// Class controls multiple boards and collects the multiple boards at the same time.
	/// 
	/// This class communicates with all boards and will create threads to  
	/// collect data from the instruments.
	/// </summary>
	public class AcqControllerBase
	{
		///Hardware Acquisition Array
		public IBoard[] boards;
		///Software Acquisition Array.
		public nsNorriRix.nsAPI.AcqParams[] AcqParams;
		///Whether the board has been initialized.
		public bool[] boardEnables;
		///Number of Acquisition Boards.
		public int NumBoards;
		private DataCollectionBase[] collectThread;
		Config cfg;
		#region Parameters for configuring the Acqiupsition Boards.
		/// <summary>
		/// Whether to use an external clock or internal clock
		/// </summary>
		public bool useExternalTrigger;
		#endregion
		///Result of the asynchronous collection.
		System.IAsyncResult AsyncResult;
		#region Delegates to events.

		public event delegateStatusUpdate statusEvent;
		public event delegateBoardsArmed armedEvent;
		public event delegateAsyncCollectDone CollectDoneEvent;
		public event delegateDisplayError DisplayErrorEvent ;
		public event delegateDataReady DataEvent;

		private System.Threading.Thread[] threads;

		#endregion

		#region Constructors.
		

		/// <summary>
		/// Constructor sets up the class for communication with acquisition boards, creates boards if necessary.
		/// </summary>
		/// <param name="NumBoards">the number of boards to control</param>
		public AcqControllerBase(int NumBoards):this(NumBoards,null,false){}
		
		/// <summary>
		/// Constructor sets up the class for communication with acquisition boards, creates boards if necessary.
		/// </summary>
		/// <param name="NumBoards">the number of boards to control</param>
		/// <param name="dsu">callback to status events,include null if no status handler</param>
		/// <param name="Create8xGTAs1GHz">create AL8xGTs as if they where AL1GHz</param>
		public object CollectAllRunning=false;
		private readonly object collectAllLock = new object();
		public System.Diagnostics.TraceSwitch tsMainTrace = new System.Diagnostics.TraceSwitch("AcqControllerSwitch", "AcqController Trace Switch");
		public AcqControllerBase(int NumBoards,delegateStatusUpdate dsu,bool Create8xGTAs1GHz)
		{
			#region Getting the Acquisition Configuration Settings.

			bool IgnoreSerialNumbers = true;
			bool HighSpdTransfer = true;				//whether to use high speed DMA transfer or not.
			int NumShells = 0;
			try
			{
				// If the file or section cannot be read, cfg stays null and every later lookup on
				// it throws and falls back to its default, so all boards get number 0.
				cfg = new Config("LORBERIO_Controls_Config.xml","BoardNumbers");			
				IgnoreSerialNumbers = System.Boolean.Parse(cfg.GetKey("IGNORE","false"));
				HighSpdTransfer = System.Boolean.Parse(cfg.GetKey("HIGHSPEED","true"));
			}
			catch 
			{
				// A file or section that can't be read takes the boards in the driver's order, with
				// high speed transfers.
				IgnoreSerialNumbers = true;
				HighSpdTransfer = true;				//whether to use high speed DMA transfer or not.
			}			
			// Shells are extra software boards appended after the real ones and need no hardware.
			try{NumShells = System.Int32.Parse(cfg.GetKey("UseShell","0"));}
			catch{NumShells = 0;}
			try{useExternalTrigger = bool.Parse(cfg.GetKey("ExternalClock","false"));}
			catch{useExternalTrigger=false;}
			// Forces high speed DMA off for every board built below, not only 8xGT boards.
			if (Create8xGTAs1GHz)HighSpdTransfer=false;			//if the kludge is set
			#endregion.
			int[] boardNumbers = new int[NumBoards+NumShells];
			for (int i=0;i<NumBoards;i++){
				try {boardNumbers[i] = System.Convert.ToInt32(cfg["Board" + i.ToString()]);}
				catch {boardNumbers[i]=0;}
			}
			for (int i = NumBoards;i<(NumBoards+NumShells);i++){
				// Shells take driver indices 0, 1, 2 and so on; with 2 boards and 2 shells the
				// array is {b0, b1, 0, 1}.
				boardNumbers[i] = i-NumBoards;
			}

			statusEvent += dsu;
			this.NumBoards = NumBoards+NumShells;
			boards = new IBoard[NumBoards+NumShells];
			AcqParams = new nsNorriRix.nsAPI.AcqParams[NumBoards+NumShells];
			boardEnables = new bool[NumBoards+NumShells];
			#region For each board.
			nsNorriRix.nsAPI.ALDriver driver = new nsNorriRix.nsAPI.ALDriver();
			for (int i=0;i<NumBoards;i++){
				#region Get the index of the board from the serial number
				int j;
				// With IgnoreSerialNumbers the configured numbers are unused and board i is simply
				// the i-th driver board.
				if (IgnoreSerialNumbers)
					j = i;
				else
					j = LocationBoardSerialNumber(boardNumbers[i]);
				#endregion
				// The driver index j selects the hardware while i stays the slot in boards, so
				// configured order controls slot order.
				switch (driver.boards[j].BoardType){
					#region Create AL212s.
					case nsNorriRix.nsAPI.eBoardType.AL212: 
            nsNorriRix.nsAPI.AL212 iAl212 = new nsNorriRix.nsAPI.AL212(j,HighSpdTransfer);
						boards[i] =new ALx200Board(iAl212);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL212();
						boardEnables[i] = true;
						break;
					#endregion
					#region Create AL8Gs.
					case nsNorriRix.nsAPI.eBoardType.AL8200: 
            nsNorriRix.nsAPI.AL8200 iAl8200 = new nsNorriRix.nsAPI.AL8200(j,HighSpdTransfer);
						boards[i] = new ALx200Board(iAl8200);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL8200();
						boardEnables[i] = true;
						break;
					#endregion
					#region Create AL500s.
					case nsNorriRix.nsAPI.eBoardType.AL500: 
						nsNorriRix.nsAPI.AL500 iAL500 = new nsNorriRix.nsAPI.AL500(j);
						boards[i] = new AL81GBoard(iAL500);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL1G();
						boardEnables[i] = true;
						break;
					#endregion
					#region Create AL1Gs.
					case nsNorriRix.nsAPI.eBoardType.AL1G: 
						nsNorriRix.nsAPI.AL1G iAL1G = new nsNorriRix.nsAPI.AL1G(j);
						boards[i] = new AL81GBoard(iAL1G);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL1G();
						boardEnables[i] = true;
						break;
					#endregion
					#region Create 8xGTAs.
					case nsNorriRix.nsAPI.eBoardType.AL8xGT10A:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT05A:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT052A:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS05A:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS052A:
						// These boards are always opened with high speed transfer off, whatever
						// the setting says.
						nsNorriRix.nsAPI.AL8xGT iAL8xGT = new nsNorriRix.nsAPI.AL8xGT(j,1,false);
						boards[i] = new AL8xGTBoard(iAL8xGT);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL8xGT();
						boardEnables[i] = true;
						break;
					#endregion
					#region Creating AL8xGT.
					case nsNorriRix.nsAPI.eBoardType.AL83G:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT1:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT2:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT3:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT15:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS1:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS2:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS3:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS15:
					case nsNorriRix.nsAPI.eBoardType.AL8xGT05:
					case nsNorriRix.nsAPI.eBoardType.AL8xGTS05:

						nsNorriRix.nsAPI.AL8xGT iAL8xGT2 = new nsNorriRix.nsAPI.AL8xGT(j,1,HighSpdTransfer);
						boards[i] = new AL8xGTBoard(iAL8xGT2);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL8xGT();
						boardEnables[i] = true;
						break;
					#endregion
					#region AL4108.
					case nsNorriRix.nsAPI.eBoardType.AL4108:
						nsNorriRix.nsAPI.AL4108 AL4108 = new nsNorriRix.nsAPI.AL4108(j);
						boards[i] = new AL4108Board(AL4108);
						AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_AL4108();
						boardEnables[i] = true;
						break;
					#endregion
					#region Default Error Handling.
					default: 
						// A serial number of -1 is reported separately because it means the board
						// was not read correctly, not that its type is unsupported.
						if(driver.boards[j].SerialNumber != -1) 
							throw new System.ApplicationException("Interface for " + driver.boards[j].BoardType.ToString() + ", SN: " +
								driver.boards[j].SerialNumber + " not yet supported.");
						else
							throw new System.ApplicationException("Board Serial Number returned -1, Please try to reboot or Contact SolriNo.");
					#endregion
				}
				string s = "Created Board " + i + " SN: " + boards[i].SerialNumber;
				FireStatusEvent(s);
				Trace.WriteLineIf(tsMainTrace.TraceVerbose,s,"<AcqControllerAll(int)>");
			}
			#region Create Any Shells.
			for (int i = NumBoards;i<(NumBoards+NumShells);i++){
        nsNorriRix.nsAPI.ALShell iALShell = new nsNorriRix.nsAPI.ALShell(i-NumBoards,1,false);
				boards[i] = new ALShellBoard(iALShell);
				AcqParams[i] = new nsNorriRix.nsAPI.AcqParams_ALShell();
				boardEnables[i] = true;
			}
			#endregion
			#endregion
		}
		#endregion
		bool hardwareEvents = false;
		public bool HardwareEvents{
			get{return hardwareEvents;}
			set{hardwareEvents = value;}
		}
		#region Methods that ask Boards.
		
		public uint NumberofAcquisitionsMemoryCanHold(int board) { return boards[board].NumWFInMemory; }
		/// <summary>
		/// This function gets the total number of acquisition boards that are available.
		/// </summary>
		/// <returns>the number of initialized Acquisition Boards.</returns>
		public int NumberofBoards() {return boards.Length;}
		public void ClearDataEvent(){DataEvent = null;}

		#endregion


		#region Control Data Collection.
		/// <summary>
		/// Immediately stops all current collection.
		/// </summary>
		public void STOPCollecting(){
			// Only boards that were given a collector are stopped; Join waits for each thread to
			// see the flag and exit, so this blocks.
			for (int i=0;i<NumBoards;i++){
                 if (collectThread!=null && collectThread[i]!=null) {
                        collectThread[i].OKtoContinue = false;
                        threads[i].Join();
                  }
			}
		}
		public void AbortCollecting() 
		{
      for (int i = 0; i < NumBoards; i++)
      {
        if (collectThread != null && collectThread[i] != null)
        {
          collectThread[i].OKtoContinue = false;
          // Thread.Abort ends the threads without waiting for them, so a board may be left
          // mid-transfer and StopCollection is not called here.
          threads[i].Abort();
        }
      }
		}
		/// <summary>
		/// Collect Waveforms for all enabled boards
		/// </summary>
		/// <param name="total">Total number of acquisitions</param>
		/// <param name="n">Number of triggers between acquisitions</param>
		public void CollectAll(int total,int n) //total = number or waveforms, n = num of trig between waveforms 
		{
			// Collecting garbage before and after a multi-waveform run gets large buffers freed
			// outside the timed collection.
			if (total>1) GC.Collect();
			#region Stop multiple Collect Alls from Running together.
			bool b = false;
			object lockObj = null;
			try{
				// The lock is one fixed object: the field gets a new box on every change, so a lock
				// on the box would let two calls in at once.
				System.Threading.Monitor.Enter(lockObj = collectAllLock,ref b);		//take control.
				if((bool)CollectAllRunning){
					Trace.WriteLineIf(tsMainTrace.TraceError,"CollectAll Already Running","<CollectAll>");
					// A second concurrent call throws here and leaves the flag set by the running
					// call untouched.
					throw new System.ApplicationException("CollectAll is All ready running.");
				}
				CollectAllRunning = (object) true;			//this function is running now!
			}finally{	if (b) {System.Threading.Monitor.Exit(lockObj);}}			//release control.
			#endregion
			try{
				if (System.Threading.Thread.CurrentThread.Name == null)
					System.Threading.Thread.CurrentThread.Name = "AcqControllerAll CollectAll";
				#region Create threads for each of the boards and start collection.

				threads = new System.Threading.Thread[NumBoards];
				collectThread = new DataCollectionBase[NumBoards];			//Create an array of Data Collectors.
				for (int i=0;i<NumBoards;i++){
					if (boardEnables[i]){
						int tot = total;
						// Each board is started and armed before its collector thread exists, so
						// it may already be acquiring when the thread starts.
						boards[i].StartCollection(AcqParams[i],n);
						boards[i].EncTrigMultiShotStart();
						collectThread[i] = boards[i].CreateDataCollection(i,AcqParams[i],tot,n,true,true,hardwareEvents);
						// Subscribe to a data collection event method from DataCollection class.
						collectThread[i].dataEvent += new delegateProcessDataAll(AcqControllerAll_dataevent);
						collectThread[i].dataEventHW += new delegateDataReadyHW(AcqControllerBase_dataEventHW);

						collectThread[i].DisplayErrorEvent += new delegateDisplayError(AcqControllerAll_DisplayErrorEvent);
						threads[i] = new System.Threading.Thread(new System.Threading.ThreadStart(collectThread[i] .CollectData));
						threads[i].Name = "Board " + i.ToString() + " Collect Thread";
						// Background threads do not keep the process alive if the application
						// closes mid-collection.
						threads[i].IsBackground = true;
						threads[i].Start();
					}
				}
				#endregion
				// Raised only after every enabled board has a running thread.
				if (armedEvent != null) {armedEvent();}			//Call Boards Armed Event.
				#region Wait until all threads are done.
				// Disabled slots have no thread, so they are skipped when joining.
				for (int i=0;i<NumBoards;i++)if(boardEnables[i]) threads[i].Join();
				#endregion
				#region Stop all boards.
				// All boards are stopped after the threads finish, including any that were not
				// enabled.
				for (int i = 0;i<NumBoards;i++)boards[i].StopCollection();
				#endregion
				if (total>1) GC.Collect();
			}catch{
				// A board that fails to start or arm would leave the boards and collectors already
				// started running: they are stopped before the error goes on.
				STOPCollecting();
				for (int i = 0;i<NumBoards;i++)boards[i].StopCollection();
				throw;
			}finally{
				#region Mark this thread as done.
				b = false;
				try{
					System.Threading.Monitor.Enter(lockObj = collectAllLock,ref b);		//take control.
					// Runs even when collection throws, so a failed run does not block later
					// calls.
					CollectAllRunning = false;			//Mark this function is done running now!
				}finally{	if (b) {System.Threading.Monitor.Exit(lockObj);}}			//release control.
				#endregion
			}
		}
		/// <summary>
		/// A delegate called to start the Async Collect Thread.
		/// </summary>
		delegate void delegateCollect(int total,int n);
		/// <summary>
		/// Returns at once; CollectAll runs on a thread pool thread and CollectDoneEvent is raised
		/// when it ends.
		/// </summary>
		public void AsyncCollectData(int NumPoints,int PaT)
		{
			// Collect point per effect (PaT)
			delegateCollect ops = new delegateCollect(this.CollectAll);			//create the delegate for the function.
			AsyncResult = ops.BeginInvoke(NumPoints,PaT,new AsyncCallback(AsyncCollectCallbackMethod),ops);
		}
		private void AsyncCollectCallbackMethod(System.IAsyncResult ar)
		{
			bool error = false;
			string message = "";
			try{
				delegateCollect op = (delegateCollect) ar.AsyncState;
				// EndInvoke rethrows any exception from CollectAll; it reaches the host in the
				// done event instead of ending the process from this thread pool thread.
				op.EndInvoke(ar);
			}catch(Exception e){
				error = true;
				message = e.Message;
			}finally{			
				if (CollectDoneEvent != null){
					CollectDoneEvent(error,message);
				}
			}
		}
		#endregion
		#region Utility Methods.
		/// <summary>
		/// Used by the constructor to translate index numbers in ALDriver to the Board Serial Numbers.
		/// </summary>
		/// <param name="Number">the serial number to look for.</param>
		/// <returns>the index to the boards that has the given Serial Number.</returns>
		private int LocationBoardSerialNumber(int Number)
		{
			int j=-1;
      nsNorriRix.nsAPI.ALDriver ald = new nsNorriRix.nsAPI.ALDriver();
			for (int k=0;k<ald.boards.Length;k++){	
				if (ald.boards[k].SerialNumber == Number){
					j = k;
					break;
				}
			}
			// Throws when no driver board has that serial number, which stops construction.
			if (j==-1) throw new System.ApplicationException("Can't locate the board Serial Number " + Number);
			return j;
		}
		#endregion

		#region Call Back and Event Methods.
		private void FireStatusEvent(string s)
		{
			if (statusEvent != null){
				statusEvent(s);
			}
		}
		private void FireDisplayErrorEvent(string error)
		{
			if(DisplayErrorEvent != null){
				DisplayErrorEvent(error);
			}
		}
		
		private void FireDataReadyEvent(int BoardNum,nsNorriRix.nsAPI.AcqResult[] b,uint Triggers,uint MaxAcq)
		{
			if(DataEvent != null){
				DataEvent(BoardNum,b,Triggers,MaxAcq);
			}
		}
		
		private void AcqControllerAll_DisplayErrorEvent(string error)
		{
			FireDisplayErrorEvent(error);
		}

		private bool AcqControllerAll_dataevent(int BoardNum,nsNorriRix.nsAPI.AcqResult[] b,uint Triggers,uint MaxAcq)
		{
			FireDataReadyEvent(BoardNum,b,Triggers,MaxAcq);
			// Always reports the data as handled, whether or not any DataEvent handler is
			// attached.
			return true;			//done processing.
		}

		public event delegateDataReadyHW dataEventHW;
		private bool FireDataReadyEventHW(int BoardNum,nsNorriRix.nsHardware.Result[] b,uint Triggers,uint MaxAcq)
		{
            if (dataEventHW != null)
                return dataEventHW(BoardNum, b, Triggers, MaxAcq);
            else return false;
		}
		
		private bool AcqControllerBase_dataEventHW(int BoardNum, nsNorriRix.nsHardware.Result[] b, uint Triggers, uint MaxAcq)
		{
			return FireDataReadyEventHW(BoardNum,b,Triggers,MaxAcq);
		}
	
		#endregion
	}
}
