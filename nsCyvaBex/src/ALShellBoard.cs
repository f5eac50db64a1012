namespace nsCyvaBex
{
	/// <summary>
	/// Adapts the software board nsAPI.ALShell to the common IBoard interface by forwarding each
	/// member to the wrapped board.
	/// </summary>
	internal class ALShellBoard : IBoard
	{
		/// <summary>
		/// The board that is being controlled.
		/// </summary>
		protected nsNorriRix.nsAPI.ALShell board;

		#region BASE_INTERFACE
		public object Board {
			get { return board;}
			// The cast throws InvalidCastException if anything other than an ALShell is assigned.
			set { board = (nsNorriRix.nsAPI.ALShell) value;}
		}
		public string BoardType {get {return board.BoardType;}}

		public DataCollectionBase CreateDataCollection(
			int BoardNumber,
			nsNorriRix.nsAPI.AcqParams param,
			int totAcq,
			int n ,
			bool SlowDMA,
			bool STF,
			bool HardwareReturnType)
		{
			return new DataCollection_ALShell(BoardNumber,this,param,totAcq,n,SlowDMA,STF,HardwareReturnType);
		}
		public string Diagnostics { get {return board.Diagnostics;}}
		public string DiagnosticsBurnin { get { return board.DiagnosticsBurnin; } }
		public int SerialNumber { get {return board.SerialNumber;}	}
		public int BitsPerSample { get {return board.BitsPerSample;}}
		public uint NumWFInMemory { get {return board.NumWFInMemory;}	}

		public void EncTrigMultiShotStart() {board.EncTrigMultiShotStart();}
		/// <summary>
		/// The generic parameters are cast to AcqParams_ALShell, so callers must pass that type or
		/// the cast throws.
		/// </summary>
		public void StartCollection(nsNorriRix.nsAPI.AcqParams ap,int trigsBetweenWFs) {board.StartCollection((nsNorriRix.nsAPI.AcqParams_ALShell)ap,trigsBetweenWFs);}
		public nsNorriRix.nsAPI.AcqResult[] CollectFreeRunning(int triggerCount) {return board.CollectFreeRunning(triggerCount);}
		public void StopCollection() {board.StopCollection();}
		public uint TriggerCount { get { return board.TriggerCount; } }

		#endregion

		/// <summary>
		/// Kept to satisfy the IBoard interface; it does nothing for the software board.
		/// </summary>
		public void DiagTestFunction(int type)
		{
		}

		/// <summary>
		/// Constructor initializes the board interface
		/// </summary>
		/// <param name="board"> the board that is to be controlled </param>
		public ALShellBoard(nsNorriRix.nsAPI.ALShell board)
		{
			this.board=board;
		}
	}
}
