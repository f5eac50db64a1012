/*
 * Adapts an AL4108 board object to the IBoard interface by forwarding each property and call to
 * the wrapped instance. Callers go through this adapter, and data collections are built around it
 * rather than around the raw board.
 */
using System;
using nsNorriRix.nsAPI;
namespace nsCyvaBex
{
  class AL4108Board:IBoard
  {
    AL4108 board;
    public AL4108Board(AL4108 board)
    {
      this.board = board;
    }

    #region IBoard Members

    /// <summary>
    /// The setter casts, so assigning anything other than an AL4108 fails there instead of later.
    /// </summary>
    public object Board { get { return this.board; } set { this.board = (AL4108)value; } }
    public string BoardType { get { return this.board.BoardType; } }
    public DataCollectionBase CreateDataCollection(int BoardNumber, AcqParams a, int t, int n,
      bool SlowDMA,
      bool STF,
      bool HardwareReturnType
      )
    {
      // Passes this adapter, not the raw board, so the collection works through IBoard.
      return new DataCollection_4108(BoardNumber, this,a,t,n, SlowDMA, STF, HardwareReturnType);
      
    }
    public string Diagnostics { get { return this.board.Diagnostics; } }
    public string DiagnosticsBurnin { get { return this.board.DiagnosticsBurnin; } }
    public int SerialNumber { get { return this.board.SerialNumber; } }
    
    public int BitsPerSample { get { return board.BitsPerSample; } } 
    public UInt32 NumWFInMemory { get { return board.NumWFInMemory; } }
    public UInt32 TriggerCount { get { return board.TriggerCount; } }
    public void EncTrigMultiShotStart()
    {
      board.EncTrigMultiShotStart();
    }

    public void StartCollection(AcqParams ap, int trigsBetweenWFs)
    {
      // The parameters must actually be AcqParams_AL4108 for this cast to succeed.
      board.StartCollection((AcqParams_AL4108)ap, trigsBetweenWFs);
    }

    public AcqResult[] CollectFreeRunning(int triggerCount)
    {
      AcqResult[] results = board.CollectFreeRunning(triggerCount);
      return results;
    }

    public void StopCollection()
    {
      board.StopCollection();
    }

    #endregion
    #region IBoard Members


    public void DiagTestFunction(int type)
    {
      // do nothing, just to avoid break

    }

    #endregion
  }
}
