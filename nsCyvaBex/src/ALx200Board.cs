namespace nsCyvaBex
{
	/// <summary>
	/// Adapts an AL212 or an AL8200 (an AL212 subclass) to the common IBoard interface by
	/// forwarding each member to the wrapped board.
	/// </summary>
	internal class ALx200Board : IBoard
	{
		/// <summary>
		/// The board that is being controlled.
		/// </summary>
		protected nsNorriRix.nsAPI.AL212 board;

		#region BASE_INTERFACE
		public object Board {
			get { return board;}
			// The cast throws InvalidCastException if anything other than an AL212 is assigned.
			set { board = (nsNorriRix.nsAPI.AL212) value;}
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
			return new DataCollectionx200(BoardNumber,this,param,totAcq,n,SlowDMA,STF,HardwareReturnType);
		}
		public string Diagnostics { get {return board.Diagnostics;}}
		public string DiagnosticsBurnin { get { return board.DiagnosticsBurnin; } }
		public int SerialNumber { get {return board.SerialNumber;}	}
		public int BitsPerSample { get {return board.BitsPerSample;}}
		public uint NumWFInMemory { get {return board.NumWFInMemory;}	}

		public void EncTrigMultiShotStart() {board.EncTrigMultiShotStart();}
		/// <summary>
		/// The generic parameters are cast to AcqParams_AL212 (an AL8200 needs AcqParams_AL8200),
		/// so callers must pass that type or the cast throws.
		/// </summary>
		public void StartCollection(nsNorriRix.nsAPI.AcqParams ap,int trigsBetweenWFs) {board.StartCollection((nsNorriRix.nsAPI.AcqParams_AL212)ap,trigsBetweenWFs);}
		public nsNorriRix.nsAPI.AcqResult[] CollectFreeRunning(int triggerCount) {return board.CollectFreeRunning(triggerCount);}
		public void StopCollection() {board.StopCollection();}
		public uint TriggerCount { get { return board.TriggerCount; } }

		#endregion

		/// <summary>
		/// Kept to satisfy the IBoard interface; it does nothing for this board family.
		/// </summary>
		public void DiagTestFunction(int type)
		{
		}

		/// <summary>
		/// Constructor initializes the board interface
		/// </summary>
		/// <param name="board"> the board that is to be controlled </param>
		public ALx200Board(nsNorriRix.nsAPI.AL212 board)
		{
			this.board=board;
		}
	}
}
