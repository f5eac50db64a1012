using System;
using System.Threading;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware;
using nsNorriRix.nsHardware.nsAL8xGT;

namespace nsCyvaBex
{
	public class DataCollection_8xGT : DataCollectionBase
	{
		nsNorriRix.nsAPI.AL8xGT board_8xGT ;
		public bool ErrorHappened;
		public string ErrorString = "";

		// ******************** constructor ********************************/
		public DataCollection_8xGT(  
			// the board number of this board
					int BoardNumber,
					// The control board object (not the interface)
					IBoard brd,  
				// The acquisition parameters, as passed from the GUI
					nsNorriRix.nsAPI.AcqParams a,  int t, int n, bool SlowDMA, bool STF,
			bool HardwareReturnType
			) : 
			base(
					BoardNumber,
					brd,
					a, 
					t, 
					n, 
					SlowDMA,
					STF,
			HardwareReturnType
					)
		{
			board_8xGT = (nsNorriRix.nsAPI.AL8xGT) ((AL8xGTBoard) brd).Board;
		}


		// ******************** Methods ******************************/
		//		**********************		Collection routine			*******************/

		/// <summary>
		///  This is the main loop for collecting data.  It is executed in a separate thread.
		/// </summary>
		public override void CollectData()
		{
			int num;		// The number to collect in a given call - may vary

			// go to a loop to collect max 64k
			int numAvailable;
			uint overallStart ;
			int numCollected = 0;
			int state ;
			int savedState ;
			uint numWF;

			double evtPct;

			num = NumToCollect;
			int totalCollected = 0 ;

			SkipSlowDMA = false ;
			state = 0 ;
			savedState = 0 ;
			try
			{
				while ((totalCollected < TotalToCollect) && OKtoContinue)
				{
					board_8xGT.board.hardware.FPGA.LED2 = LedColors.Green;
					board_8xGT.SetProfileRegister(eProfileRegister.DDSAmp);
					numAvailable = TotalToCollect - totalCollected;
					// The last batch is cut down so that totalCollected ends exactly at
					// TotalToCollect.
					if (numAvailable < NumToCollect)
						num = numAvailable;

					// Once SkipSlowDMA is set it stays set for the rest of this run, so later
					// batches read without waiting for triggers.
					if (SlowDMA && (!SkipSlowDMA))
					{
						// Slow DMA waits until the board has counted enough triggers to cover this
						// whole batch, so the read does not block; clearing OKtoContinue ends the
						// wait.
						while (OKtoContinue && (numCollected + num > board.TriggerCount))
						{
							Thread.Sleep(50);
						}
					}

					if (OKtoContinue)	// The DMA may have timed out
					{

						// Read the waveforms

						Result[] results = null ;
						AcqResult[] acq = null ;
						if (hardwareReturnType)
							results = board_8xGT.CollectFreeRunningHW(num);
						else
							acq = board_8xGT.CollectFreeRunning(num);
						// The trigger count and memory depth are sampled after the read, so the
						// listener sees the board state that follows this batch.
						overallStart = board.TriggerCount;
						numWF = (uint)board.NumWFInMemory;

						numCollected += num;

						board_8xGT.SetProfileRegister(eProfileRegister.ResetAcquisition);

						bool keepGoing;
						if (hardwareReturnType)
							keepGoing = FireDataEventHW(BoardNumber, results, overallStart, (uint)numWF);
						else
							keepGoing = FireDataEvent(BoardNumber, acq, overallStart, (uint)numWF);
						board_8xGT.SetProfileRegister(eProfileRegister.WaveformTransfer);


						// A false return from the listener ends the loop after this batch is
						// counted.
						if (!keepGoing)
							OKtoContinue = false;

						totalCollected += num;

						// Percentage of the on-board waveform memory still waiting to be read:
						// triggers seen minus waveforms read, over NumWF. Example: 1500 triggers,
						// 1000 read, 1000 in memory gives 50%. If NumWFInMemory is zero the
						// quotient is infinite or NaN.
						evtPct = (long) ((long)board.TriggerCount - (long)numCollected) / (double)numWF * 100.0;
						if (evtPct > 50)		// fast - buffer filling up
							state = 2 ;
						else if (evtPct > 10)	// normal
							state = 1 ;
						else
							state = 0 ;

						// Adjust the state of the threads to accommodate the chance of a critically full buffer.
						if (state != savedState)
						{
							// Priority is set only when the state changes; states 0 and 1 both use
							// AboveNormal.
							switch (state)
							{
								case 0 :	// lowerlimit :
									Thread.CurrentThread.Priority = ThreadPriority.AboveNormal ;
									break ;
								case 1 :	// highlimit :
									Thread.CurrentThread.Priority = ThreadPriority.AboveNormal ;
									break ;
								case 2 :	// fast
									Thread.CurrentThread.Priority = ThreadPriority.Highest ;
									break ;
							}
							savedState = state ;
						}

						// The switch to a fast DMA will only be requested for architectures that can handle it
						// So this should be safe without further architecture checks
						if (SwitchToFastDMA)
						{
							SkipSlowDMA = true ;
						}
					}
				}

			}
			catch (nsNorriRix.nsAPI.exDMATimeout tex)
			{
				OKtoContinue = false ;
				FireDisplayErrorEvent("No Triggers found.");
				ErrorHappened = true;
				ErrorString = "DMA Timeout " + tex.Message;
			}
			catch (System.Exception e)
			{
				OKtoContinue = false ;
				FireDisplayErrorEvent( "Error During Collecting: " + e.ToString());
				ErrorHappened = true;
				ErrorString = "Error Data " + e.Message;
			}
			// Runs after both normal completion and a caught error, so the profile register is
			// always left at Idle.
			board_8xGT.SetProfileRegister(eProfileRegister.Idle);

		}
	}
}
