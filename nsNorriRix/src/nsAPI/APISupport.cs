using System;

namespace nsNorriRix.nsAPI
{

	/// <summary>
	/// Class holding a complete aquisition result for one gate/follower
	/// Some members used only for followers.
	/// </summary>
	public class PeakDetectorResults
	{
		// This struct contains whether a given peak hold & follower found
		// for a given peak detector.

		// Channel id of this detector.
		public string GateID;

		// from API	
		public Time AbsStart;
		public Time GateStart;
		public Time GateLen;
		public double GateThresh;
		
		public bool NegPeakFound;
		public bool NegEdgeFound;
		public bool PosPeakFound;
		public bool PosEdgeFound;

		public short PosPeak;
		public Time PosPeakTime;
		public Time PosEdgeTime;

		public short NegPeak;
		public Time NegPeakTime;
		public Time NegEdgeTime;

		public int TFE; 
		public int TRE; 
		public int TNP; 
		public int TPP; 
		public short PPA; 
		public short NPA;
		public int Thresh;
		public int ConsiderThresh;

		public int Length;
		public int Start;

		public Time FollowerTime;
		public bool IsAFollower;


		/// <summary>
		/// False for any non-follower, whatever the edge flags say.
		/// </summary>
		public bool FollowerCrossingFound
		{
			get
			{
				if( IsAFollower )
					return PosEdgeFound || NegEdgeFound;
				else
					return false;
			}
		}

		public override string ToString()
		{
			return "ID="+GateID+" Start="+AbsStart.us+" Len="+GateLen.us+ " Thresh="+GateThresh+
				"\nPPF="+PosPeakFound+" PP="+PosPeak+" TPP="+PosPeakTime.us+"\nNPF="+
				NegPeakFound+" NP="+NegPeak+" TNP="+NegPeakTime.us;
		}

		/// <summary>
		///  FollowerCrossingTime for missing follower crossing
		///  but we still want to see the tracking follower position
		///  when it stops selftitled tracking.
		/// </summary>
		public Time FollowerCrossingTime
		{
			// A positive edge wins when both are found. Time(0) is returned both for no edge and
			// for non-followers, so check FollowerCrossingFound before trusting a zero.
			get
			{
				if( IsAFollower == false )
					return new Time( 0 );
					
				if( PosEdgeFound )
				{
					return PosEdgeTime;
				}
				else if( NegEdgeFound )
				{
					return NegEdgeTime;
				}
				else
				{
					return new Time( 0 );
				}
			}
		}

		/// <summary>
		/// Same choice, shifted by GateStart: an edge at 12.5 us in a gate starting at 40 us gives
		/// 52.5 us.
		/// </summary>
		public Time FollowerCrossingTime1
		{
			get
			{
				if( IsAFollower == false )
					return new Time( 0 );
					
				if( PosEdgeFound )
				{
					return new Time( PosEdgeTime.us + GateStart.us );
				}
				else if( NegEdgeFound )
				{
					return new Time( NegEdgeTime.us  + GateStart.us );
				}
				else
				{
					return new Time( 0 );
				}
			}
		}

		public PeakDetectorResults()
		{
		}
	}


	/// <summary>
	/// Class holding a complete aquisition result for one gate/follower
	/// Some members used only for followers.
	/// </summary>
	public class GateResultElement
	{
		public string Name;
		public string Parent;
		public bool   Follower;

		public bool   Enabled;			// not used as info but to select active channels
		public int    Channel;			// results are really organized by gate (not physical channel). 
										// Except for Followers.
		public int Start;
		public int Length;

		public int Threshold;
		public int ConsiderThreshold;

		public short PPA;
		public short NPA;

		public bool PPF;
		public int TPP;

		public bool NPF;
		public int TNP;

		public bool REF;
		public int TRE;

		public bool FEF;
		public int TFE;

		/// <summary>
		/// Default Constructor, necessary for XML Serialization.
		/// </summary>
		public GateResultElement() {}


		public GateResultElement(string name)
		{
			Name = name;
		}
		
		/// <summary>
		/// Convenient c'tor to get all needed data for a Gate from Analyser.
		/// 
		/// 
		/// Avoid the 2,3,or 5 times repetition of this to fill a GateResultElement.
		/// </summary>
		public GateResultElement( int start, int length, int thresh, short ppa, short npa, bool ppf,
			int tpp, bool npf, int tnp, bool refTime, int tre, bool fef, int tfe, 
			string name, string parent, bool enabled, bool follower, int Channel)
		{
				Start = start;
				Length = length;
				Threshold = thresh;
				// This overload takes no considerThresh, so ConsiderThreshold is always 0.
				ConsiderThreshold = 0;
				PPA = ppa;
				NPA = npa;
				PPF = ppf;
				TPP = tpp;
				NPF = npf;
				TNP = tnp;
				REF = refTime;
				TRE = tre;
				FEF = fef;
				TFE = tfe;
				Name = name;
				Parent = parent;
				Enabled = enabled;
				Follower = follower;
				this.Channel = Channel; 
		}

		/// <summary>
		/// Convenient c'tor to get all needed data for a Gate from Analyser.
		/// 
		/// 
		/// Avoid the 2,3,or 5 times repetition of this to fill a GateResultElement.
		/// </summary>
		public GateResultElement( int start, int length, int thresh, int considerThresh,
			short ppa, short npa, bool ppf,
			int tpp, bool npf, int tnp, bool refTime, int tre, bool fef, int tfe, 
			string name, string parent, bool enabled, bool follower, int Channel)
		{
			Start = start;
			Length = length;
			Threshold = thresh;
			ConsiderThreshold = considerThresh;
			PPA = ppa;
			NPA = npa;
			PPF = ppf;
			TPP = tpp;
			NPF = npf;
			TNP = tnp;
			REF = refTime;
			TRE = tre;
			FEF = fef;
			TFE = tfe;
			Name = name;
			Parent = parent;
			Enabled = enabled;
			Follower = follower;
			this.Channel = Channel; 
		}

		/// <summary>
		/// Only REF or FEF count here. PPF and NPF alone do not.
		/// </summary>
		public bool XingFound()
		{
			if( REF || FEF )
				return true;
			return false;
		}
	}
	/// <summary>
	/// Result for an aquisition
	/// </summary>
	public class AcqResult
	{
		/// <summary>various references and struct-usages</summary>
		public AcqParams ap;
		/// <summary>0 OK, others error</summary>
		public int Status;
		/// <summary>Per Channel and Gate aquisition results</summary>
		public GateResultElement[] GateResults;
		/// <summary>Waveform data</summary>
		public nsNorriRix.nsHardware.Waveform [] Waveforms;
		/// <summary>Any objects user wants to access in this struct</summary>
		public object[] BackReference;
		/// <summary>Trigger Encoder value</summary>
		public int EncoderValue;
		/// <summary>Special Value to some software unknown HW internals</summary>
		public int HighTime;
		/// <summary>Special Value to some software unknown HW internals</summary>
		public int LowTime;

		/// <summary>
		/// Stays -1 unless the code that fills the result sets it.
		/// </summary>
		public int NumberOfTriggerOverruns = -1;

		public AcqResult(AcqParams ap)
		{
			this.ap = ap;
		}

		public enum eTimeReference {Absolute, FromWFStart, FromGateReference, FromGateStart}

		/// <summary>
		/// Returns a list of followers used in this result
		/// </summary>
		/// <returns></returns>
		public GateResultElement[] Followers()
		{
			// first get the number of followers
			System.Collections.Generic.List<GateResultElement> Results = new System.Collections.Generic.List<nsNorriRix.nsAPI.GateResultElement>();

			// A null GateResults yields an empty array, never null.
			if(GateResults != null)
			{
				for(int i=0;i<GateResults.Length;i++)
				{
					if(GateResults[i].Follower)
						Results.Add(GateResults[i]);
				}
			}
			return Results.ToArray();
		}

		public short GetWaveformShort(int channel, int index)
		{
			// Two bytes per sample, low byte first: index 3 reads byte 6 as low and byte 7 as
			// high. The cast keeps only 16 bits of the sum.
			return (short)((Waveforms[channel].Data[(index*2)+1]<<8)+Waveforms[channel].Data[(index*2)]);
		}

		public sbyte GetWaveformSByte(int channel, int index)
		{
			// One byte per sample, read as a signed value.
			return (sbyte)(Waveforms[channel].Data[index]);
		}
	}

	/// <summary>
	/// General Exceptions
	/// </summary>
	public class exAPI : System.ApplicationException
	{
		public exAPI():base("General API Exception"){}
		public exAPI(string s) : base(s){}
	}

	/// <summary>
	/// DMA Exceptions
	/// </summary>
	public class exDMATimeout : exAPI
	{
		public exDMATimeout():base("DMA Timeout"){}
		public exDMATimeout(string s) : base(s){}
	}

	public class exInvalidAcqParam : exAPI
	{
		public exInvalidAcqParam() : base("Invalid AcqParam member that could not be automatically fixed.") {}
	}
}
