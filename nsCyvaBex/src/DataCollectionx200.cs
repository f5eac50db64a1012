using nsNorriRix.nsAPI;

namespace nsCyvaBex
{
	/// <summary>
	/// Class that collects data from AL212's or AL8200's.
	/// </summary>
	public class DataCollectionx200 : DataCollectionBase  
	{
		/// <summary>
		/// Passes every argument unchanged to DataCollectionBase; this board family adds no
		/// collection behaviour of its own.
		/// </summary>
		public DataCollectionx200(int BoardNumber,IBoard brd,AcqParams PParams,int NumAcq,int TrigsPerWF,bool SlowDMA,bool STF,bool HardwareReturnType):
			base(BoardNumber,brd,PParams,NumAcq,TrigsPerWF,SlowDMA,STF,HardwareReturnType){
		}//end class DataCollectionx200 - constructor

	}
}
