using System;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for GateNode_RTG.
	/// </summary>
	public class GateNode_RTG : GateNode
	{
		/// <summary>
		/// These default to 0 unless set through a constructor that takes them.
		/// </summary>
		public double ThresholdA;    
		public double ThresholdB;
		public double ThresholdC;

		public GateNode_RTG()
		{
			ThresholdA = 0;
			ThresholdB = 0;
			ThresholdC = 0;
		}


		public GateNode_RTG(Time start, Time length) : base(start, length)
		{
			ThresholdA = 0;
			ThresholdB = 0;
			ThresholdC = 0;
		}


		public GateNode_RTG (string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan,
			double ThresA, double ThresB, double ThresC) : base (id, alias, start, length, thresh, mode, chan)
		{
			ThresholdA	= ThresA;
			ThresholdB	= ThresB;
			ThresholdC	= ThresC;
		}

		public GateNode_RTG (string id, string alias, Time start, Time length, double thresh, int chan,
			double ThresA, double ThresB, double ThresC) : base (id, alias, start, length, thresh, chan)
		{
			ThresholdA	= ThresA;
			ThresholdB	= ThresB;
			ThresholdC	= ThresC;
		}
	

		/// <summary>
		/// Copy Constructor.
		/// </summary>
		/// <param name="gn"></param>
		public GateNode_RTG (GateNode_RTG gn) : base (gn as GateNode)
		{
			ThresholdA = gn.ThresholdA;
			ThresholdB = gn.ThresholdB;
			ThresholdC = gn.ThresholdC;
		}

	
		protected bool GetNode (string alias, ref GateNode_RTG target) 
		{	
			// Every child is assumed to be a GateNode_RTG. A plain GateNode child would throw
			// InvalidCastException here. The search is depth-first, and a match found deeper is
			// kept in target even when the loop goes on.
			foreach (GateNode_RTG rtg in _children)
			{
				rtg.GetNode(alias, ref target);
				if (rtg.Alias == alias)
				{
					target = rtg;
					return true;
				}
			}
			// This covers a match set by a recursive call. target must be non-null when the method
			// is entered, which is why Add passes a fresh node.
			if (target.Alias == alias)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds RTG nodes.  This version does not add ConsiderThresh capabilities.
		/// Instead the ThresholdA, ThresholdB, and ThresholdC parameters are added.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="alias"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		/// <param name="thresh"></param>
		/// <param name="parent"></param>
		/// <param name="channel"></param>
		/// <param name="ThresA"></param>
		/// <param name="ThresB"></param>
		/// <param name="ThresC"></param>
		/// <returns></returns>
		public bool Add(string id, string alias, Time start, Time length, double thresh, string parent, int channel,
			double ThresA, double ThresB, double ThresC)
		{
			GateNode_RTG parentGN; 
			GateNode_RTG cloneGate = new GateNode_RTG(id, alias, start, length, thresh, channel, ThresA, ThresB, ThresC);

			// The parent is matched by ID here, but by Alias through GetNode below.
			if (this.ID == parent)
			{
				this.AddChild(cloneGate);
				return true;
			}

			// This is a placeholder only. It is replaced when GetNode finds a match, and its empty
			// Alias keeps it from matching.
			parentGN = new GateNode_RTG();
		
			if (this.GetNode(parent, ref parentGN))
			{
				parentGN.AddChild(cloneGate); 
				return true;
			}
			return false;
		}


		/// <summary>
		/// Adds RTG nodes.  This version does add ConsiderThresh capabilities, and
		/// will not add the ThresholdA, ThresholdB, and ThresholdC params.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="alias"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		/// <param name="thresh"></param>
		/// <param name="considerThresh"></param>
		/// <param name="parent"></param>
		/// <param name="channel"></param>
		/// <param name="ThresA"></param>
		/// <param name="ThresB"></param>
		/// <param name="ThresC"></param>
		/// <returns></returns>
		public bool Add(string id, string alias, Time start, Time length, double thresh, 
			double considerThresh, string parent, int channel,
			double ThresA, double ThresB, double ThresC)
		{
			GateNode_RTG parentGN; 
			GateNode_RTG cloneGate = new GateNode_RTG(id, alias, start, length, thresh, channel, ThresA, ThresB, ThresC);
			// ConsiderThreshold is assigned after construction because the constructor has no
			// parameter for it.
			cloneGate.ConsiderThreshold = considerThresh;

			if (this.ID == parent)
			{
				this.AddChild(cloneGate);
				return true;
			}

			parentGN = new GateNode_RTG();
		
			if (this.GetNode(parent, ref parentGN))
			{
				parentGN.AddChild(cloneGate); 
				return true;
			}
			return false;
		}


		public override string ToString()
		{
			return ID + 
				" Start=" + Start.us.ToString() +
				" Len=" + Length.us.ToString() +
				" Thresh=" + Threshold.ToString() +
				" ConsiderThresh=" + ConsiderThreshold.ToString() +
				" ThreshA=" + ThresholdA.ToString() +
				" ThreshB=" + ThresholdB.ToString() +
				" ThreshC=" + ThresholdC.ToString() +
				" Chan=" + Channel.ToString() +
				" Children=" + _children.Count.ToString();
		}


	

		/// <summary>
		/// Source is analyzed and an isomorphic object is defined at Dest
		/// </summary>
		/// <param name="source">Source Node - Will use the String of this node for a parent name in dest.</param>
		/// <param name="dest"></param>
		protected void cloneTree(GateNode_RTG source, ref GateNode_RTG dest)
		{
			GateNode_RTG baby;
			string parentName = source.ID;

			foreach (GateNode_RTG rtg in source.Children)
			{
				baby = rtg;
				// Each child is re-added under its source parent's ID. The parent must already be
				// in dest for Add to succeed.
				dest.Add(
					baby.ID, 
					baby.Alias,
					baby.Start, 
					baby.Length, 
					baby.Threshold, 
					baby.ConsiderThreshold, 
					parentName, 
					baby.Channel,
					baby.ThresholdA,
					baby.ThresholdB,
					baby.ThresholdC); 
				cloneTree(baby, ref dest);
			}
		}


		public override Object Clone()
		{
			// This goes through the copy constructor, so the threshold fields are copied. How
			// children are copied depends on the base class.
			GateNode_RTG clone = new GateNode_RTG(this); 
			return clone;
		}
	}
}
