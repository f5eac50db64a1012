/*
 * Declares the acquisition data collector for this board family, passing every constructor
 * argument unchanged to DataCollectionBase.
 */
#region Using Directives

using nsNorriRix;

using nsCyvaBex;

#endregion

namespace nsCyvaBex
{
    public class DataCollection_81G : DataCollectionBase
    {

        public DataCollection_81G(int BoardNumber, IBoard brd, nsNorriRix.nsAPI.AcqParams a, int t, int n, bool SlowDMA, bool STF, bool HardwareReturnType) : base(BoardNumber,brd,a,t,n,SlowDMA,STF,HardwareReturnType)
        {
        }


    }
}
