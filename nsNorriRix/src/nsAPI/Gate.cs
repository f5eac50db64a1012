/*
 * Builds a tree of gates, each with a start, length, threshold, channel and edge mode, and answers
 * questions about the whole tree. A new node goes under a parent named by ID at the node called
 * and by Alias further down. Each node keeps its direct children sorted by start and ignores a
 * second child with the same alias and channel. Lookups walk the tree depth first and pass results
 * back through ref parameters, and TreeStart and TreeEnd add offsets along each path to give
 * absolute times.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Summary description for GateNode.
	/// </summary>
	/// 
	public class GateNode : IComparable, ICloneable
	{
		/// <summary>
		/// Holds only the direct children, kept in CompareTo order; the Children property casts
		/// every entry to GateNode.
		/// </summary>
		protected ArrayList _children = new ArrayList();
		public string ID = "";
		public string Alias = "";
		public Time Start;
		public Time Length;
		public double Threshold;
		public double ConsiderThreshold;
		public eEdgeMode Mode;
		public int Channel;
		public bool RectifyPeakData;

		/// <summary>
		/// A node built this way has ID and Alias "ABS", which GetStart and GetEnd treat as the
		/// time origin rather than as a gate.
		/// </summary>
		public GateNode()
		{
			Start = new Time(0);
			Length = new Time(0);
			Threshold = 0;
			ConsiderThreshold = 0;
			ID = "ABS";
			Alias = ID;
			Mode = eEdgeMode.Falling;
			RectifyPeakData = false;
		}
        public GateNode(Time start, Time length)
        {
            Start = start;
            Length = length;
            Threshold = 0;
            ConsiderThreshold = 0;
            ID = "ABS";
            Alias = ID;
            Mode = eEdgeMode.Falling;
            RectifyPeakData = false;
        }
        /// <summary>
        /// An empty alias falls back to the ID, while a null alias does not equal "" and is stored
        /// as null. ConsiderThreshold and RectifyPeakData keep their defaults of zero and false.
        /// </summary>
        public GateNode(string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan) 
		{
			Start = start;
			Length = length;
			Threshold = thresh;
			Channel = chan;
			ID = id;
			Mode = mode;

            if (alias == "")
            {
                Alias = ID;
            }
            else
            {
                Alias = alias;
            }
		}

		public GateNode(string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan, bool Rectify) 
		{
			Start = start;
			Length = length;
			Threshold = thresh;
			Channel = chan;
			ID = id;
			Mode = mode;
			RectifyPeakData = Rectify;

			if(alias == "")
			{
				Alias = ID;
			}
			else
			{
				Alias = alias;
			}
		}

		public GateNode(string id, string alias, Time start, Time length, double thresh, int chan) 
		{
			Channel = chan;
			Start = start;
			Length = length;
			Threshold = thresh;
			ID = id;
			Mode = eEdgeMode.Falling;

			if(alias == "")
			{
				Alias = ID;
			}
			else
			{
				Alias = alias;
			}
		}

		public GateNode(string id, string alias, Time start, Time length, double thresh, int chan, bool Rectify) 
		{
			Channel = chan;
			Start = start;
			Length = length;
			Threshold = thresh;
			ID = id;
			Mode = eEdgeMode.Falling;
			RectifyPeakData = Rectify;

			if(alias == "")
			{
				Alias = ID;
			}
			else
			{
				Alias = alias;
			}
		}

		/// <summary>
		/// Children are copied through the virtual Clone, so subclass nodes keep their type. Each
		/// copy is added under this node's ID and reaches AddChild, which drops any repeat of an
		/// earlier alias and channel.
		/// </summary>
		public GateNode(GateNode gn)
		{
			Channel = gn.Channel;
			Start = gn.Start;
			Length = gn.Length;
			Threshold = gn.Threshold;
			ConsiderThreshold = gn.ConsiderThreshold;
			ID = gn.ID;
			Mode = gn.Mode;
			Alias = gn.Alias;
			RectifyPeakData = gn.RectifyPeakData;
			string thisName = ID;

			foreach(GateNode gChild in gn.Children)
			{
				GateNode gNew = (GateNode) gChild.Clone();
				Add(thisName, gNew);
			}
		}

		/// <summary>
		/// Returns a new array on each call, so callers can loop over it while the tree changes.
		/// </summary>
		public GateNode[] Children
		{
			get
			{
				GateNode[] c = new GateNode[_children.Count];
				for(int j=0;j < _children.Count;j++)
				{
					c[j]=(GateNode)_children[j];
				}
				return c;
			}
		}
	
		#region IComparable Members

		/// <summary>
		/// Orders by Start.us alone, and ArrayList.Sort is not stable, so siblings with equal
		/// starts may end up in any order. Null or any non-GateNode raises an exception.
		/// </summary>
		public int CompareTo(object o)
		{
			if(o is GateNode)
			{
				GateNode go = (GateNode)o;
				if(Start.us > ((GateNode)o).Start.us)
				{
					return 1;
				}
				else
					if(Start.us < ((GateNode)o).Start.us)
				{
					return -1;
				}
				else 
				{
					return 0;
				}
			}
			else
			{
				throw new Exception("CompareTo object is not a GateNode");
			}
		}

		#endregion

		/// <summary>
		/// A child that matches an existing one on both Alias and Channel is ignored; otherwise the
		/// list is resorted after the insert.
		/// </summary>
		protected void AddChild(GateNode child) 
		{		
			int k=0;
			foreach(GateNode child2 in Children)
			{
				if(child2.Alias == child.Alias & child2.Channel == child.Channel)
				{
					return;
				}
				k++;
			}
			{
				_children.Add(child);
				_children.Sort();
			}
		}
		/// <summary>
		/// The parent is compared with this node's ID, but below it GetNode compares it with each
		/// descendant's Alias. When no node matches, the method returns false and the child is
		/// added nowhere.
		/// </summary>
		public bool Add(string parent, GateNode child)
		{
			if(ID == parent)
			{
				AddChild(child);
				return true;
			}

			GateNode t=new GateNode();
			if(GetNode(parent,ref t)!=false)
			{
				t.AddChild(child);
				return true;
			}
			else
			{
				return false;
			}
		}
  	
		public bool Add(string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, string parent, int channel, bool Rectify)
		{
			GateNode child = new GateNode(id, alias, start, length, thresh, mode, channel, Rectify);
			if(ID == parent) 
			{
				AddChild(child);
				return true;
			}
			else 
			{
				GateNode t = new GateNode();
				if(GetNode(parent, ref t)) 
				{
					t.AddChild(child);
					return true;
				}
				else 
				{
					return false;
				}
			}
		}
		/// <summary>
		/// Sets ConsiderThreshold on the child before inserting it.
		/// </summary>
		public bool Add(string id, string alias, Time start, Time length, double thresh, double considerThresh, eEdgeMode mode, string parent, int channel, bool Rectify)
		{
			GateNode child = new GateNode(id, alias, start, length, thresh, mode, channel, Rectify);
			child.ConsiderThreshold = considerThresh;
			if(ID == parent) 
			{
				AddChild(child);
				return true;
			}
			else 
			{
				GateNode t = new GateNode();
				if(GetNode(parent, ref t)) 
				{
					t.AddChild(child);
					return true;
				}
				else 
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Gives the earliest absolute start under this node, leaving out an "ABS" root; a tree
		/// without gates gives positive infinity.
		/// </summary>
		public Time TreeStart 
		{
			get 
			{
				double start = Double.PositiveInfinity;
				GetStart(this, ref start, 0);
				return new Time(start);
			}
		}
		/// <summary>
		/// Gives the latest absolute end from GetEnd. It starts from zero, so a tree without gates
		/// gives 0.
		/// </summary>
		public Time TreeEnd 
		{
			get 
			{
				double end = 0;
				GetEnd(this, ref end, 0);
				return new Time(end);
			}
		}

		public GateNode Gate(string alias)
		{
			GateNode tgt = new GateNode();
			if(GetNode(alias, ref tgt)) 
			{
				return tgt;
			}
			else 
			{
				throw new Exception("Requested Gate Node Not Found");
			}
		}

		/// <summary>
		/// Gives the ID of the node whose direct child has this alias, or an empty string when none
		/// is found.
		/// </summary>
		public string Parent(string gateID) 
		{
			GateNode target = new GateNode();
			string Parent="";
			GetParent(gateID, ref target,ref Parent);
			return Parent;
		}

		public override string ToString() 
		{
			string Ret= ID + " Start=" + Start.us + " Len=" + Length.us + " Thresh=" + Threshold + " ConsiderThresh=" + ConsiderThreshold + " Chan=" + Channel.ToString() + " Children=" + _children.Count.ToString();
			return Ret;
		}
		// this 'parent' is not the 'Gate Node Parent'
		// it actually the next level up in the parent tree.
		
		protected bool GetParent(string alias, ref GateNode target, ref string parent) 
		{
			// The parent string also serves as the done flag: once any call fills it, every later
			// call returns at once. Each child's subtree is searched before the child itself.
			bool bReturn = false;
			if(parent != "")	
			{
				return true;
			}
			
			foreach(GateNode child in _children) 
			{
				GateNode Npar=child;
				//recurse to check child and its progeny.
				child.GetParent(alias, ref Npar, ref parent);
				if(child.Alias == alias) 
				{
					parent = ID;
					bReturn = true;
					break;
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Each child's subtree is searched first and may set target through the ref parameter. A
		/// direct child with the alias then overwrites target and ends the loop. The answer comes
		/// from the final target's Alias, so the caller's starting target also takes part.
		/// </summary>
		protected bool GetNode(string alias, ref GateNode target) 
		{
			bool bGate=false;
			foreach(GateNode child in _children) 
			{
				child.GetNode(alias, ref target);
				if(child.Alias == alias) 
				{
					target = child;
					bGate = true;
					break;
				}
			}
			if(target.Alias == alias)	
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// An "ABS" node adds only its start to refTime, and any other node adds start plus length,
		/// so children are timed from their parent's end. Example: an "ABS" root at 0 has gate A
		/// with start 10 and length 5, and A has child B with start 2 and length 3. At A, refTime
		/// is 15 and the latest child end is 5, giving 20.
		/// </summary>
		protected void GetEnd(GateNode parent, ref double end, double refTime) 
		{
			GateNode[] gn = parent.Children;
			if(parent.ID == "ABS") 
			{
				refTime += parent.Start.us;
			}
			else 
			{
				refTime += parent.Length.us + parent.Start.us;
			}
			double curEnd = 0;
			foreach(GateNode child in gn) 
			{
				GetEnd(child, ref end, refTime);
				if(child.Length.us + child.Start.us > curEnd) 
				{
					curEnd = child.Length.us + child.Start.us;
				}
			}
			if(parent.ID != "ABS") 
			{
				if(refTime+curEnd > end) 
				{
					end = refTime+curEnd;
				}
			}
		}

		/// <summary>
		/// Unlike GetEnd, each node adds only its start to refTime. curStart begins at zero, so a
		/// child lowers the candidate only when its start is negative. Example: A at 10 with child
		/// B at 2 gives 10 at A and 12 at B, so the result is 10.
		/// </summary>
		protected void GetStart(GateNode parent, ref double start, double refTime) 
		{
			GateNode[] gn = parent.Children;
			refTime += parent.Start.us;
			double curStart = 0;
			foreach(GateNode child in gn) 
			{
				GetStart(child, ref start, refTime);
				if(child.Start.us < curStart) 
				{
					curStart = child.Start.us;
				}
			}
			if(parent.ID != "ABS") 
			{
				if(refTime+curStart < start) 
				{
					start = refTime+curStart;
				}
			}
		}

		protected void GetChildren(GateNode parent, ArrayList list) 
		{
			foreach(GateNode child in parent.Children) 
			{
				list.Add(child);
				GetChildren(child, list);
			}
		}
		/// <summary>
		/// Writes one line per descendant in pre-order; each Parent call walks the tree again.
		/// </summary>
		public string ListAll 
		{
			get 
			{
				ArrayList alist = new ArrayList();
				GetChildren(this, alist);
				GateNode[] gn = (GateNode[])alist.ToArray(typeof(GateNode));
				string ret = "";
				for(int j=0;j < gn.Length;j++) 
				{
					ret += gn[j].ToString();
					string ttt = Parent(gn[j].Alias);
					if(ttt != "") 
					{
						ret += "  Follows " + ttt;
					}
					ret += "\r\n";
				}
				return ret;
			}
		}

		public GateNode[] AllChildren 
		{
			get 
			{
				ArrayList alist = new ArrayList();
				GetChildren(this, alist);
				GateNode[] childs = new GateNode[alist.Count];
				for(int j=0;j < alist.Count;j++) 
				{
					childs[j] = (GateNode)alist[j];
				}
				return childs;			
			}
		}
		public GateNode[] Followers 
		{
			get 
			{
				ArrayList alist = new ArrayList();
				GetChildren(this, alist);
				ArrayList list = new ArrayList();
				for(int i=0;i < alist.Count;i++) 
				{
					GateNode g = (GateNode)alist[i];
					if(g.Children.Length > 0) 
					{
						list.Add(g);
					}
				}
				return (GateNode[])list.ToArray(typeof(GateNode));
			}
		}

		/// <summary>
		/// Clones source's direct children with their subtrees into dest, under the node whose ID
		/// or alias equals source's Alias. It throws as soon as dest has no such node.
		/// </summary>
		protected void Combine(GateNode source, GateNode dest) 
		{
			string thisName = source.Alias;
			foreach(GateNode child in source.Children) 
			{
				GateNode cNew = (GateNode)child.Clone();
				if(!dest.Add(thisName, cNew)) 
				{
					throw new Exception("Could not build gate tree");
				}
			}
		}
		/// <summary>
		/// Copies this node's children into g and leaves this node unchanged.
		/// </summary>
		public void Merge(GateNode g) 
		{
			Combine(this, g);
		}
		/// <summary>
		/// Breaking right after Remove stops the foreach before it steps past a change to the list
		/// it enumerates, which would throw. Once bDone is set, no further subtrees are entered.
		/// </summary>
		protected void remove(string alias, GateNode g, ref bool bDone) 
		{
			foreach(GateNode child in g._children) 
			{
				if(child.Alias == alias) 
				{
					g._children.Remove(child);
					bDone = true;
					break;
				}
				else 
				{
					if(child._children.Count > 0 && !bDone) 
						remove(alias, child, ref bDone);
				}
			}
		}
		public void RemoveGate(string gateID) 
		{
			bool bDone = false;
			remove(gateID, this, ref bDone);
		}
		public virtual object Clone() 
		{
			return new GateNode(this);
		}
	}

	/// <summary>
	/// This class's GetNode casts every child to GateNode_LG, so a plain GateNode among the
	/// children makes that lookup throw.
	/// </summary>
	public class GateNode_LG : GateNode {
		public uint increment;
		public bool encoderLogic;

		public GateNode_LG() : base() {
			increment = (uint)0;
			encoderLogic=false;
		}
		public GateNode_LG(Time start, Time length) : base(start, length) {
			increment = (uint)0;
			encoderLogic=false;
		}
		public GateNode_LG(string id, string alias, Time start, Time length, double thresh, eEdgeMode mode, int chan, uint Increment, bool EncoderLogic) : base(id, alias, start, length, thresh, mode, chan) {
			increment = Increment;		
			encoderLogic=EncoderLogic;
		}

		public GateNode_LG(string id, string alias, Time start, Time length, double thresh, int chan, uint Increment, bool EncoderLogic) : base(id, alias, start, length, thresh, chan) {
			increment = Increment;
			encoderLogic=EncoderLogic;		
		}
		public GateNode_LG(GateNode_LG gn) : base(gn) {
			increment = gn.increment;
			encoderLogic = gn.encoderLogic;
		}

		protected bool GetNode(string alias, ref GateNode_LG target) 
		{
            bool bGate = false;
            foreach (GateNode_LG child in _children)
            {
                child.GetNode(alias, ref target);
                if (child.Alias == alias)
                {
                    target = child;
                    bGate = true;
                    break;
                }
            }
			if(target.Alias == alias) 
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Children made here always get the Falling edge mode, and RectifyPeakData stays false.
		/// </summary>
		public bool Add(string id, string alias, Time start, Time length, double thresh, string parent, int channel, uint Increment, bool EncoderLogic) 
		{
			GateNode_LG child = new GateNode_LG(id, alias, start, length, thresh, channel, Increment, EncoderLogic);
			if(ID == parent) 
			{
				AddChild(child);
				return true;
			}
			else 
			{
				GateNode_LG t = new GateNode_LG();
				if(GetNode(parent, ref t)) 
				{
					t.AddChild(child);
					return true;
				}
				else 
				{
					return false;
				}
			}
		}
		public override string ToString() 
		{
            string Ret = ID + " Start=" + Start.us + " Len=" + Length.us + " Thresh=" + Threshold + " ConsiderThresh=" + ConsiderThreshold + " Increment=" + increment + " Chan=" + Channel.ToString() + " Children=" + _children.Count.ToString() ;
			return Ret;
		}

		/// <summary>
		/// Adds each child of source into dest under source's ID, then recurses, so grandchildren
		/// go under the child's ID.
		/// </summary>
		protected void cloneTree(GateNode_LG source, ref GateNode_LG dest) 
		{
			string thisName = source.ID;
			foreach(GateNode gChild in source.Children) 
			{
				GateNode_LG gNew = (GateNode_LG)gChild;
				dest.Add(gNew.ID, gNew.Alias, gNew.Start, gNew.Length, gNew.Threshold, thisName, gNew.Channel, gNew.increment, gNew.encoderLogic);
				this.cloneTree(gNew, ref dest);
			}

		}
		public override object Clone() 
		{
			return new GateNode_LG(this);
		}
	}
}
