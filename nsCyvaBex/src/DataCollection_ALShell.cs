namespace nsCyvaBex
{
	/// <summary>
	/// Collects data from the software board (ALShell) with the batch loop of DataCollectionBase.
	/// The software board has no trigger source of its own: its trigger simulator only releases
	/// the triggers that are requested from it, so the whole run's triggers are requested first.
	/// </summary>
	public class DataCollection_ALShell : DataCollectionBase
	{
		/// <summary>
		/// All arguments pass straight to the base constructor unchanged.
		/// </summary>
		public DataCollection_ALShell(int BoardNumber, IBoard brd, nsNorriRix.nsAPI.AcqParams a, int t, int n, bool SlowDMA, bool STF, bool HardwareReturnType) : base(BoardNumber,brd,a,t,n,SlowDMA,STF,HardwareReturnType)
		{
		}

		/// <summary>
		/// The simulator releases NumToCollect triggers at a time until TotalToCollect have
		/// arrived, which the base loop waits for and collects.
		/// </summary>
		public override void CollectData()
		{
			((nsNorriRix.nsAPI.ALShell)board.Board).board.RequestTriggers(TotalToCollect, NumToCollect);
			base.CollectData();
		}
	}
}
