namespace nsCyvaBex
{
	/// <summary>
	/// This class is used to control the boards in the AL1G or AL500 family through the common IBoard interface.
	/// </summary>
	internal class AL81GBoard : IBoard
	{
		/// <summary>
		/// The board that is being controlled.
		/// </summary>
		protected nsNorriRix.nsAPI.AL1G board;

		#region BASE_INTERFACE
		public object Board { 
			get { return board;}
			// The cast throws InvalidCastException if anything other than an AL1G is assigned.
			set { board = (nsNorriRix.nsAPI.AL1G) value;}	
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
			// Each call returns a new collector bound to this wrapper, so CollectAll gets a fresh
			// one per run.
			return new DataCollection_81G(BoardNumber,this,param,totAcq,n,SlowDMA,STF,HardwareReturnType);
		}
		public string Diagnostics { get {return board.Diagnostics;}}
		public string DiagnosticsBurnin { get { return board.DiagnosticsBurnin; } }
		public int SerialNumber { get {return board.SerialNumber;}	}
		public int BitsPerSample { get {return board.BitsPerSample;}}
		public uint NumWFInMemory { get {return board.NumWFInMemory;}	}

		public void EncTrigMultiShotStart() {board.EncTrigMultiShotStart();}
		/// <summary>
		/// The generic parameters are cast to AcqParams_AL1G, so callers must pass that type or the
		/// cast throws.
		/// </summary>
		public void StartCollection(nsNorriRix.nsAPI.AcqParams ap,int trigsBetweenWFs) {board.StartCollection((nsNorriRix.nsAPI.AcqParams_AL1G)ap,trigsBetweenWFs);}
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
		#region Setting up the abstract interface.

		/// <summary>
		/// Constructor initializes the board interface
		/// </summary>
		/// <param name="board"> the board that is to be controlled </param>
		public AL81GBoard(nsNorriRix.nsAPI.AL1G board)
		{
			this.board=board;
		}

		#endregion
	}
}
