/*
 * Holds the acquisition settings for a two-channel board: clock source, trigger width, decimation
 * mode, slice and threshold-window options, a test selector and per-channel parameters. The
 * default constructor creates the two channel parameter objects. The copy constructor copies the
 * fields one by one and clones each channel entry, and Clone goes through it. The derived class
 * adds GateNode_RTG gates to the inherited GateTree, attaching each one after an existing gate
 * named by Follows.
 */
using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsHardware.SupportHW;
#pragma warning disable CS3008 // Identifier is not CLS-compliant
namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for AcqParams_AL8xGT.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class AcqParams_AL8xGT :AcqParams
	{
		public enum eClockSource
		{
			Internal_OutputOff,
			Internal_OutputOn,
			ExternalClock,
			ExternalReference
		};	

		public enum eDecimationMode
		{
			Primary,
			Mixed,
			Secondary
		};

		public enum eTriggerWidth
		{
			Normal,
			Medium,
			Long,
			EntireAcq
		};

		/// <summary>
		/// Hides the base count with the value 2, which sizes the ChanParams arrays built in this
		/// class.
		/// </summary>
		public new const int NumberChannels = 2;

		public eInputChannel InputChannel;
		public eClockSource ClockSource;
		public eTriggerWidth TriggerWidth;
		/// <summary>
		/// Defaults to Secondary, while the other enum fields start at their first member.
		/// </summary>
		public eDecimationMode DecimationMode = eDecimationMode.Secondary;

		// Slice Modes
		public bool SliceEnable;
		public bool SliceContinous;
		public bool SliceFIFO;
		public uint SliceFIFOLength;
		public bool SliceThreshold; // if threshold enable is true
		public bool SliceThresPol; // false = rising slew, true = falling slew
		public byte SliceThresChan;
		public uint SliceWinStart_1;
		public uint SliceWinStart_2;
		public uint SliceWinStart_3;
		public uint SliceWinStart_4;
		public uint SliceWinSize_1;
		public uint SliceWinSize_2;
		public uint SliceWinSize_3;
		public uint SliceThresLength;

		public uint TestSel;

		/***********************************************************************/
		/**                      <AcqParams_AL8xGT>					          */
		/***********************************************************************/

		public AcqParams_AL8xGT() : base()
		{
			TestSel = 0;
			SliceEnable = false;
			SliceContinous = true;
			// Replaces the base array with ChanParams_AL8xGT entries so the cast in the copy
			// constructor finds this type.
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for(Int32 i=0;i<NumberChannels;i++)
				ChanParams[i]= new ChanParams_AL8xGT();
		}

		public AcqParams_AL8xGT(AcqParams_AL8xGT ap) : base (ap)
		{
			InputChannel = ap.InputChannel;
			ClockSource = ap.ClockSource;
			
			// Builds a new array instead of sharing the source's. Each entry is the source entry's
			// Clone cast to ChanParams_AL8xGT, and the cast throws if the source holds another
			// ChanParams type.
			ChanParams = new ChanParams_AL8xGT[NumberChannels];
			for(int i=0;i<NumberChannels;i++)
				ChanParams[i]=(ChanParams_AL8xGT)ap.ChanParams[i].Clone();

			TriggerWidth = ap.TriggerWidth;
			DecimationMode = ap.DecimationMode;
			
			SliceEnable = ap.SliceEnable; 
			SliceFIFO = ap.SliceFIFO; 
			SliceFIFOLength = ap.SliceFIFOLength; 
			SliceContinous = ap.SliceContinous; 
			SliceThreshold = ap.SliceThreshold; 
			SliceWinStart_1 = ap.SliceWinStart_1;
			SliceWinStart_2 = ap.SliceWinStart_2;
			SliceWinStart_3 = ap.SliceWinStart_3;
			SliceWinStart_4 = ap.SliceWinStart_4;
			SliceWinSize_1 = ap.SliceWinSize_1;
			SliceWinSize_2 = ap.SliceWinSize_2;
			SliceWinSize_3 = ap.SliceWinSize_3;
			SliceThresLength = ap.SliceThresLength;
			SliceThresPol = ap.SliceThresPol;
			SliceThresChan = ap.SliceThresChan;

			TestSel = ap.TestSel;
		}

		public override object Clone()
		{
			// Copies through the copy constructor, so any field added to this class must also be
			// copied there.
			return new AcqParams_AL8xGT(this);
		}
	}

	public class AcqParams_AL8xGT_RTG :AcqParams_AL8xGT
	{

		/***********************************************************************/
		/**                      <AcqParams_AL8xGT_RTG>					      */
		/***********************************************************************/

		public AcqParams_AL8xGT_RTG()
		{
		}

		/// <summary>
		/// Adds no fields of its own and relies on the base copy constructor.
		/// </summary>
		public AcqParams_AL8xGT_RTG(AcqParams_AL8xGT_RTG ap) : base (ap)
		{
		}


		public void AddGate(string ID, Time Start, Time Length, double Threshold, string Follows, int Channel, double ThresA, double ThresB, double ThresC)
		{
			// The gate cannot be the tree's head, so this rejects a missing tree or the ID "ABS"
			// before anything is built.
			if(GateTree==null || ID=="ABS")
				throw new exAPI("Can't have the Relative Threshold Gate at the Head of the GateTree.");
			// The ID is passed for both of the first two constructor arguments.
			GateNode_RTG Gn=new GateNode_RTG(ID, ID, Start, Length,  Threshold,Channel,ThresA,ThresB,ThresC);
			GateTree.Add(Follows,Gn);
		}

		public void AddGate(string ID, Time Start, Time Length, double Threshold, double considerThreshold, string Follows, int Channel, double ThresA, double ThresB, double ThresC)
		{
			if(GateTree==null || ID=="ABS")
				throw new exAPI("Can't have the Relative Threshold Gate at the Head of the GateTree.");
			GateNode_RTG Gn=new GateNode_RTG(ID, ID, Start, Length,  Threshold,Channel,ThresA,ThresB,ThresC);
			// Differs from the other overload only by setting ConsiderThreshold before the node
			// joins the tree.
			Gn.ConsiderThreshold=considerThreshold;
			GateTree.Add(Follows,Gn);
		}


		public override object Clone()
		{
			// Returns the derived type, so a clone keeps the AddGate overloads.
			return new AcqParams_AL8xGT_RTG(this);
		}
	}
}
