/*
 * Pulls acquisition data from a board in fixed-size batches and hands each batch to subscribers,
 * stopping on request, on error or once the target count is reached. Subclasses build it with the
 * board, the acquisition parameters, the total and batch sizes and the DMA flags, then call
 * CollectData. Each batch goes to the dataEvent handlers, and a false return from them ends
 * collection. Failures are reported through DisplayErrorEvent. The three events use a lock-free
 * add/remove loop, so handlers can be attached from other threads while collection runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using nsNorriRix;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware;

// DataCollectionBase: abstract class that allows you to pass event handlers for data collection.
namespace nsCyvaBex
{
    public abstract class DataCollectionBase
    {
        protected int         BoardNumber;
        protected IBoard      board;
        protected nsNorriRix.nsAPI.AcqParams   ap;
        /// <summary>
        /// Total number of acquisitions CollectData gathers before it returns.
        /// </summary>
        protected int         TotalToCollect;
        /// <summary>
        /// Batch size per CollectFreeRunning call; the last batch shrinks to whatever remains.
        /// </summary>
        protected int         NumToCollect;
        public    bool        SlowDMA;
        /// <summary>
        /// Set by CollectData once SwitchToFastDMA applies, so later batches skip the slow-DMA
        /// wait; reset to false at the start of each run.
        /// </summary>
        public bool SkipSlowDMA;
        /// <summary>
        /// Any thread may clear this to stop collection; it is checked in the outer loop, in the
        /// slow-DMA wait and before each read.
        /// </summary>
        public    bool        OKtoContinue;
        public    bool        SwitchToFastDMA;
        protected bool        hardwareReturnType;

        ////////////////////
        // Events stuff

        // Software Data Handling
        private delegateProcessDataAll q = null; // event
        public event delegateProcessDataAll dataEvent // add and remove handlers for the event
        {
            add {
                delegateProcessDataAll temp1, temp2;
                // Lock-free subscribe: build the combined delegate from a snapshot and publish it
                // only if q still equals that snapshot, otherwise retry with the new value.
                do { temp1 = q;
                    temp2 = (delegateProcessDataAll)delegateProcessDataAll.Combine(temp1, value);
                } while(temp1 != System.Threading.Interlocked.CompareExchange(ref q, temp2, temp1));
            }
            remove {
                delegateProcessDataAll temp1, temp2;
                // Same compare-and-retry loop as add, so a concurrent add or remove is never lost.
                do { temp1 = q;
                    temp2 = (delegateProcessDataAll)delegateProcessDataAll.Remove(temp1, value);
                } while(temp1 != System.Threading.Interlocked.CompareExchange(ref q, temp2, temp1));
            }
        }
        // Hardware Data Handling
        private delegateDataReadyHW u = null; // event
        public event delegateDataReadyHW dataEventHW // add and remove handlers for the event
        {
            add {
                delegateDataReadyHW temp1, temp2;
                do { temp1 = u;
                    temp2 = (delegateDataReadyHW)delegateDataReadyHW.Combine(temp1, value);
                } while(temp1 != System.Threading.Interlocked.CompareExchange(ref u, temp2, temp1));
            }
            remove {
                delegateDataReadyHW temp1, temp2;
                do { temp1 = u;
                    temp2 = (delegateDataReadyHW)delegateDataReadyHW.Remove(temp1, value);
                } while(temp1 != System.Threading.Interlocked.CompareExchange(ref u, temp2, temp1));
            }
        }
        // Error Handling
        private delegateDisplayError v = null; //event
        public event delegateDisplayError DisplayErrorEvent
        {
                add
                {
                        delegateDisplayError temp1, temp2;
                        do
                        {
                                temp1 = v;
                                temp2 = (delegateDisplayError)delegateDisplayError.Combine(temp1, value);
                        }
                        while (temp1 != System.Threading.Interlocked.CompareExchange(ref v, temp2, temp1));
                }
                remove
                {
                        delegateDisplayError temp1, temp2;
                        do
                        {
                                temp1 = v;
                                temp2 = (delegateDisplayError)delegateDisplayError.Remove(temp1, value);
                        }
                        while (temp1 != System.Threading.Interlocked.CompareExchange(ref v, temp2, temp1));
                }
        }

        public DataCollectionBase(int BoardNumber, IBoard brd, nsNorriRix.nsAPI.AcqParams a, int t, int n, bool SlowDMA, bool STF, bool HardwareReturnType)
        {
            this.BoardNumber = BoardNumber;
            this.board = brd;
            this.ap = a;
            this.TotalToCollect = t;
            this.NumToCollect = n;
            this.OKtoContinue = true;
            this.SlowDMA = SlowDMA;
            this.SwitchToFastDMA = STF;
            this.hardwareReturnType = HardwareReturnType;
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void FireDisplayErrorEvent(string error)
        {
            if (v != null) v(error);
        }

        /// <summary>
        /// Returns false when nobody is subscribed, which callers cannot tell apart from a handler
        /// asking to stop.
        /// </summary>
        protected bool FireDataEvent(int BoardNumber, AcqResult[] R, uint AcceptedTriggers, uint MaxAcqInMemory)
        {
            if (q == null)
                return false;
            else
                return q(BoardNumber, R, AcceptedTriggers, MaxAcqInMemory);
        }

        protected bool FireDataEventHW(int BoardNumber, Result[] R, uint AcceptedTriggers, uint MaxAcqInMemory)
        {
            if (u == null)
                return false;
            else
                return u(BoardNumber, R, AcceptedTriggers, MaxAcqInMemory);
        }

        public virtual void CollectData()
        {
            // Example: with TotalToCollect 250 and NumToCollect 100, batches are 100, 100 and then
            // 50.
            int NewNumToCollect = NumToCollect; 
            int CollectedData = 0; // how data we collect with the board
            // Counts batches already handed to the application, compared against the board's
            // TriggerCount in the slow-DMA wait.
            int CollectedData_app = 0; // how much data the application has seen
            SkipSlowDMA = false;
            while ((CollectedData < TotalToCollect) && OKtoContinue)
            {
                int remaining = TotalToCollect - CollectedData;
                if (remaining < NumToCollect)
                    NewNumToCollect = remaining;
                try
                {
                    if (SlowDMA && !SkipSlowDMA)
                    {
                        // Polls every 50 ms until the board has seen enough triggers to cover
                        // everything delivered so far plus the next batch, so the read does not
                        // outrun the hardware.
                        while (OKtoContinue && CollectedData_app+NewNumToCollect > board.TriggerCount)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    if (OKtoContinue)
                    {
                        AcqResult[] R = board.CollectFreeRunning(NewNumToCollect);
                        uint AcceptedTriggers = board.TriggerCount;
                        uint MaxAcqInMemory = board.NumWFInMemory;

                        // The batch counts as delivered before the handler runs, and it also
                        // counts when the handler returns false.
                        CollectedData_app += NewNumToCollect;
                        bool status;
                        if (q != null)
                        {
                            // A false return ends the loop after this batch is counted.
                            status = q(BoardNumber, R, AcceptedTriggers, MaxAcqInMemory);
                            if (status == false)
                                OKtoContinue = false;
                        }
                        CollectedData += NewNumToCollect;

                        // Backlog of triggers not yet delivered, as a percent of on-board
                        // capacity. Example: 600 triggers, 200 delivered and 1000 capacity give
                        // 40, so AboveNormal. With zero capacity, double division yields infinity
                        // or NaN, which selects Highest or Normal.
                        double convRate = ((double)board.TriggerCount - (double)CollectedData_app)/MaxAcqInMemory * 100;
                        if (convRate > 50)// you need to speed up prority to escape things
                            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Highest;
                        else if (convRate > 10)// speed up prority to try to escape things
                            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                        else // your time is coming.
                            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Normal;
                        // After the first successful batch, later batches skip the trigger wait.
                        if (SwitchToFastDMA)
                            SkipSlowDMA = true;
                    }
                }
                catch (nsNorriRix.nsAPI.exDMATimeout)
                {
                    // A DMA timeout is read as no triggers arriving; collection stops and the
                    // message is reported.
                    OKtoContinue = false;
                    if (v != null) v("No Triggers found.");
                }
                catch (Exception e)
                {
                    // Any other failure also stops the loop, and the full exception text goes to
                    // the error handlers.
                    OKtoContinue = false;
                    if (v != null) v("Error During Collecting: " + e.ToString());
                }
            }
        }
    }
}
