/*
 * Declares the callback signatures shared by the acquisition, gate and display code. Data batches
 * arrive through the callbacks that take a board number, results and trigger counts. The others
 * report errors, status, gate edits, cursor and mouse moves, or requests to open a form.
 */
using nsNorriRix.nsAPI;

namespace nsCyvaBex
{
    public delegate void delegateAsyncCollectDone(bool Error, string ErrorString);
    public delegate void delegateBoardsArmed();
    /// <summary>
    /// The bool result lets a listener answer each data batch; in DataCollection_4108 a false from
    /// the fire call stops further collection.
    /// </summary>
    public delegate bool delegateDataReady(int BoardNum, AcqResult[] b, uint Triggers, uint MaxAcq);
    public delegate bool delegateDataReadyHW(int BoardNum, nsNorriRix.nsHardware.Result[] b, uint Triggers, uint MaxAcq);
    public delegate void delegateDisplayError(string error);
    public delegate void delegateFreeRunError(string error);
    public delegate void delegateFreeRunResult(AcqResult r);
    public delegate void delegateGateModified();
    public delegate void delegateGateTreeGateModified();
    public delegate void delegateGateTreeModified();
    public delegate void delegateMeasurementCursorChanged();
    public delegate void delegateMouseChanged(decimal X, decimal Y);
    public delegate void delegateNewGateTreeSelected(ALGateTree NewGateTree);
    public delegate void delegateOpenFFT(IFormInterface cnt);
    public delegate void delegateOpenResult(IFormInterface cnt);
    public delegate bool delegateProcessDataAll(int BoardNum, AcqResult[] b, uint Triggers, uint MaxAcq);
    public delegate void delegateSelectedGateChanged();
    public delegate void delegateStatusUpdate(string s);
}
