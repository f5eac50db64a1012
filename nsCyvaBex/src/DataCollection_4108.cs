/*
 * Runs an acquisition in batches until the requested total is reached or a listener or error stops
 * it. Each batch is read either as raw hardware results or as API results, then passed on through
 * the inherited data events with the board's trigger and memory counts. In slow-DMA mode it waits
 * for the board's trigger count to get ahead of what has been read. It raises its own thread
 * priority as unread waveforms fill the board's memory. Failures are caught, reported through the
 * error event and recorded in ErrorHappened and ErrorString.
 */
using System;
using System.Threading;
using nsNorriRix.nsAPI;

namespace nsCyvaBex
{
    public class DataCollection_4108 : DataCollectionBase
    {
        AL4108 board_4108;
        /// <summary>
        /// Set by CollectData's catch blocks so a caller can check them after the run ends; nothing
        /// here resets them.
        /// </summary>
        public bool ErrorHappened = false;
        public string ErrorString = "";

        public DataCollection_4108(int BoardNumber, IBoard brd, AcqParams a, int t, int n, bool SlowDMA, bool STF, bool HardwareReturnType)
            : base(BoardNumber, brd, a, t, n, SlowDMA, STF, HardwareReturnType)
        {
            // Requires brd to be an AL4108Board; any other IBoard throws InvalidCastException
            // here.
            board_4108 = (AL4108)((AL4108Board)brd).Board;
        }

        public override void CollectData()
        {            
            int NumToActuallyCollect = this.NumToCollect;            
            int NumCollectedSoFar = 0;
            // Counts waveforms already read, compared against the board's trigger count for
            // throttling and memory use.
            int triggerCount = 0;
            SkipSlowDMA = false;
            int MainThreadPriorityState = 0;
            int newMainThreadPriorityState;
            try
            {
                while ((NumCollectedSoFar < TotalToCollect) && OKtoContinue)
                {
                    int NumYetToCollect = TotalToCollect - NumCollectedSoFar;
                    // Trims only the last batch: with TotalToCollect 250 and NumToCollect 100, the
                    // batches are 100, 100, then 50.
                    if (NumYetToCollect < NumToCollect)
                        NumToActuallyCollect = NumYetToCollect;
                    if (SlowDMA && (!SkipSlowDMA))
                    {  // check to be sure the data collection is not faster than the main thread.
                        // Polls every 50 ms until the board has counted enough triggers to cover
                        // this batch, or until OKtoContinue is cleared.
                        while (OKtoContinue && ((triggerCount + NumToActuallyCollect) > (long)board.TriggerCount))
                        { //if so then let the main thread catch up by having this thread sleep
                            Thread.Sleep(50);
                        }
                    }
                    if (OKtoContinue)
                    {
                        // Hardware-type listeners get the raw results, the others the API's.
                        nsNorriRix.nsHardware.Result[] hardwareresults = null;
                        AcqResult[] results = null;
                        if (hardwareReturnType)
                            hardwareresults = board_4108.CollectFreeRunningHW(NumToActuallyCollect);
                        else
                            results = board_4108.CollectFreeRunning(NumToActuallyCollect);
                        uint TrigCount = board.TriggerCount;
                        uint Triggers = board.NumWFInMemory;
                        triggerCount += NumToActuallyCollect;
                        bool retVal;
                        if (hardwareReturnType)
                            retVal = FireDataEventHW(BoardNumber, hardwareresults, TrigCount, Triggers);
                        else
                            retVal = FireDataEvent(BoardNumber, results, TrigCount, Triggers);
                        // A false answer from the data event ends the loop once this batch is
                        // counted.
                        if (retVal == false) OKtoContinue = false;
                        NumCollectedSoFar += NumToActuallyCollect;
                        //How much of the board's memory are we using?
                        double percentFull = ((double)board.TriggerCount - (double)triggerCount) / Triggers * 100;
                        //Let the display thread go as fast as it wants to
                        if (percentFull > 50) newMainThreadPriorityState = 2;
                        else if (percentFull > 10) newMainThreadPriorityState = 1;
                        else newMainThreadPriorityState = 0;
                        // percentFull is unread triggers over the board's waveform memory.
                        // Example: 600 triggers counted, 400 read and room for 1000 gives 20%,
                        // which is state 1. States 0 and 1 both use AboveNormal and state 2 uses
                        // Highest, and the priority changes only when the state does.
                        if (newMainThreadPriorityState != MainThreadPriorityState)
                        {
                            if (newMainThreadPriorityState == 0)
                                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                            else if (newMainThreadPriorityState == 1)
                                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                            else
                                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                            MainThreadPriorityState = newMainThreadPriorityState;
                        }
                        // Once SwitchToFastDMA is set, the slow-DMA wait is skipped for every
                        // later batch.
                        if (SwitchToFastDMA)
                            SkipSlowDMA = true;
                    }
                }
            }
            catch (exDMATimeout e)
            {
                // A DMA timeout is reported to the user as no triggers found.
                OKtoContinue = false;
                FireDisplayErrorEvent("No Triggers found.");
                ErrorHappened = true;
                ErrorString = "DMA Timeout " + e.Message;
            }
            catch (Exception e)
            {
                OKtoContinue = false;
                FireDisplayErrorEvent("Error During Collecting: " + e.ToString());
                ErrorHappened = true;
                ErrorString = "Error Data " + e.Message;
            }
        }
    }
}
