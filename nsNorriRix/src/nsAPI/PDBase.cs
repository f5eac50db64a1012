/*
 * Software peak detection over a captured waveform, driven by a tree of gates. Assigning
 * WaveFormToProcess, or constructing a detector with a waveform, walks the tree depth first.
 * ProcessGates works out each child's reference time from its parent's result, then the subclass's
 * ProcessWF scans that gate's samples for peaks and threshold crossings and appends at most one
 * result. The gate tree must be set before a waveform is assigned. PeakDetector8 and
 * PeakDetector16 differ in full scale and in how amplitudes and thresholds are stored.
 */
using System.Collections;

namespace nsNorriRix.nsAPI
{
	public abstract class PeakDetectorBase
	{
	    protected PDWaveForm wf;	//waveform received from rtg
		protected GateNode gateTree;

	    /// <summary>
	    /// Full-scale sample value; gate thresholds given as fractions are multiplied by it.
	    /// </summary>
	    protected int maxValue;
	    
		protected ArrayList results = new ArrayList();

        /// <summary>
        /// Builds a new typed array on each get, in processing order, with parents before their
        /// children.
        /// </summary>
        public PeakDetectorResults[] Results
		{
			get{return (PeakDetectorResults[])results.ToArray(typeof(PeakDetectorResults));}
		}

		public PDWaveForm WaveFormToProcess
		{
			set
			{
				wf = value;
			    results.Clear();
			    ProcessGates(gateTree);
			}
		}

		public GateNode GateTree
		{
			get{return gateTree;}
			set{gateTree = value;}
		}

		/// <summary>
		/// Each gate's result, if it has one, is added before its children are visited. Children of
		/// an "ABS" node start from their own start plus the node's offset into the waveform and
		/// count as valid. For any other parent, its result is found by GateID and its FollowerTime
		/// is added; the child is valid only if the parent found its follower crossing. If the
		/// parent has no result, for example because it lay outside the waveform, the child keeps
		/// its own start and is marked invalid.
		/// </summary>
		protected void ProcessGates(GateNode gn)
		{
			foreach(GateNode child in gn.Children)
			{
				double refTime = child.Start.us;
				bool FoundFollower = false;
				if(gn.ID != "ABS") // check if previous gate is not ABS
				{
					// follower
					for(int i = 0; i < results.Count; i++)
					{
						PeakDetectorResults r = (PeakDetectorResults)results[i];
						if(r.GateID == gn.ID)
						{
							if(gn.Children.Length > 0)
							{
								if(r.FollowerCrossingFound)
								{
									//we found the follower crossing
									refTime += r.FollowerTime.us;
									FoundFollower = true;
									break;
								}
								else
								{
									//follower does not exits, so move to center of gn
									refTime += r.FollowerTime.us; // follower ofset is in center of FSF waveform
									FoundFollower = false;
									break;
								}
							}
							else
							{
								//if there are no followert, just use gn reference point
								refTime = r.AbsStart.us;
								FoundFollower = true;
							}
						}
					}
				}
				else
				{
					// Example: a node start of 5 µs, waveform start 2 µs and child start 1 µs give
					// a reference 4 µs into the waveform.
					refTime += (gn.Start.us - wf.wfParams.WFStart.us);
					FoundFollower = true;
				}
				ProcessWF(child, refTime, FoundFollower);
				ProcessGates(child);
			}
		}

		/// <summary>
		/// refTime is in microseconds from the waveform's first sample; valid says whether it rests
		/// on a found follower crossing.
		/// </summary>
		protected abstract void ProcessWF(GateNode gn, double refTime, bool valid);
	}

	public class PeakDetector8:PeakDetectorBase
	{
		public PeakDetector8()
		{
			maxValue = 0x80;
		}
		
		public PeakDetector8(GateNode gtree)
		{
			maxValue = 0x80;
			gateTree = gtree;		
		}

		public PeakDetector8(PDWaveForm wvfrm, GateNode gtree)
		{
			maxValue = 0x80;
			gateTree = gtree;		
			
			wf = wvfrm;
			
			ProcessGates(gateTree);
		}

		protected override void ProcessWF(GateNode gn, double refTime, bool valid)
		{
			//skip abs gate as it is not an actual gate
			if(gn.ID == "")
				return;

			PeakDetectorResults res = new PeakDetectorResults();

			// Example: Threshold 0.5 gives thresh 64 for sample comparisons; Thresh and
			// ConsiderThresh are stored shifted left by 8, so 64 becomes 16384, on the same scale
			// as PPA and NPA.
			int thresh = (int)(gn.Threshold * maxValue);
			int cthresh = (int)(gn.ConsiderThreshold * maxValue);
			double sampRate = wf.wfParams.sampRate.MHz;
			// Sample index of the gate start: 100 MHz and a refTime of 2.5 µs give 250.
			int start =  (int)(sampRate * refTime);

			res.Start = start;
			res.AbsStart.us = gn.Start.us + wf.wfParams.WFStart.us;
			res.GateStart = gn.Start;
			res.GateLen = gn.Length;
			res.Length = (int)(gn.Length.us * sampRate);
			res.GateThresh = thresh;
			res.ConsiderThresh = cthresh<<8;
			res.Thresh = (thresh << 8);
			res.GateID = gn.ID;
			res.PosPeakFound = false;
			res.NegPeakFound = false;

			// An invalid gate is recorded without a scan; a gate with children passes refTime on
			// as its FollowerTime, so its children still get a position.
			if(!valid)
			{
				if(gn.Children.Length > 0)
					res.FollowerTime = new Time(refTime); // so the result is relative to gate start which in this case equals to refTime
				results.Add(res);
				return;
			}
			
			// find peaks
			double extraSamples = 0;
			int offset = 0;
			// A gate that starts before the waveform is clipped to sample 0. extraSamples holds
			// the missing time in µs (negative) and offset the missing samples. Example: start -20
			// at 100 MHz gives extraSamples -0.2 µs and shrinks a 1 µs gate to 80 samples; sample
			// 0 then reports 0.2 µs and index 20 from the gate's true start.
			if(start < 0)
			{
				extraSamples = (double)start / sampRate;
				offset = start;
				start = 0;
			}
			double gateLen = gn.Length.us +  extraSamples;
			int count = (int)(sampRate * gateLen);
			// Stops the scan at the waveform's last sample.
			if((start + count) > wf.Length)
				count = wf.Length - start;

			bool gateOutOfBounds = false;

			// A gate wholly outside the waveform adds no result, so its children find no parent
			// result and are treated as invalid.
			if(start > wf.Length) gateOutOfBounds = true;
			if((start + count) < 0) gateOutOfBounds = true;

			if(gateOutOfBounds)
				return;

			// Starting from the 16-bit extremes means the first sample past the threshold replaces
			// them.
			res.PosPeak = -0x8000;
			res.NegPeak = 0x7FFF;
			
			for(int i = start; i < (start + count); i++)
			{
				short val = wf[i];

				//peaks
				if(val > res.PosPeak && val > thresh)
				{
					res.PosPeak = val;
					res.PosPeakFound = true;
					// The sample sits in the high byte, and 0x80 is added in the low byte.
					res.PPA = (short)(val << 8);
					res.PPA += 0x80; 
					res.PosPeakTime.us = ((i - start) / sampRate) - extraSamples;
					res.TPP = i - start - offset;
				}

				if(val < res.NegPeak && val < (-thresh))
				{
					res.NegPeak = val;
					res.NPA = (short)(val << 8);
					res.NPA += 0x80; 
					res.NegPeakFound = true;
					res.NegPeakTime.us = ((i - start) / sampRate) - extraSamples;
					res.TNP = i - start - offset;
				}

				//First positive crossing
				if( !res.PosEdgeFound &&
					val > thresh &&
					i > start &&
					wf[i-1] <= thresh)
				{
					// A rising crossing is the first sample above thresh whose predecessor is at
					// or below it; the scan's first sample cannot qualify, because it has no
					// predecessor inside the gate.
					res.PosEdgeFound = true;
					res.PosEdgeTime.us = ((i - start)/ sampRate) - extraSamples;
					res.TRE = i - start - offset;
				}
				
				//First negative crossing
				if( !res.NegEdgeFound &&
					val < thresh &&
					i > start &&
					wf[i-1] >= thresh)
				{
					// The falling crossing uses the same positive thresh: the first sample below
					// it whose predecessor is at or above it.
					res.NegEdgeFound = true;
					res.NegEdgeTime.us = ((i - start) / sampRate) - extraSamples;
					res.TFE = i - start - offset;
				}
			}

			// For a gate with children, only the edge that matches Mode is kept, and FollowerTime
			// becomes that edge time plus refTime, measured from the waveform start. If that edge
			// was not found, FollowerTime falls back to the scan start in µs, corrected by
			// extraSamples.
			if(gn.Children.Length > 0)
			{
				res.IsAFollower = true;
				if(gn.Mode == eEdgeMode.Rising)
				{
					res.NegEdgeFound = false; // cannot have a follow relation with neg crossing
					res.FollowerTime = new Time(res.PosEdgeTime.us + refTime);
				}
				else
				{
					res.PosEdgeFound = false; // cannot have a follow relation with pos crossing
					res.FollowerTime = new Time(res.NegEdgeTime.us + refTime);
				}

				if(!res.NegEdgeFound && !res.PosEdgeFound)
				{
					res.FollowerTime.us = ((start) / sampRate) - extraSamples;
				}
			}
			else
				res.IsAFollower = false;
					
			results.Add(res);
		}
	}

	public class PeakDetector16:PeakDetectorBase
	{
		public PeakDetector16()
		{
			// 16-bit samples use full scale 0x8000, and amplitudes and thresholds are stored
			// without the 8-bit shift.
			maxValue = 0x8000;
		}
		
		public PeakDetector16(PDWaveForm wvfrm, GateNode gtree)
		{
			maxValue = 0x8000;
			gateTree = gtree;
			
			wf = wvfrm;
			
			ProcessGates(gateTree);
		}
	
		protected override void ProcessWF(GateNode gn, double refTime, bool valid)
		{
			//skip abs gate as it is not an actual gate
			if(gn.ID == "")
				return;

			PeakDetectorResults res = new PeakDetectorResults();

			int thresh = (int)(gn.Threshold * maxValue); // relative to maxvalue
			int cthresh = (int)(gn.ConsiderThreshold * maxValue); // relative to maxvalue
			double sampRate = wf.wfParams.sampRate.MHz;
			int start =  (int)(sampRate * refTime);

			res.Start = start;
			// As in the 8-bit version, AbsStart adds the waveform start.
			res.AbsStart.us = gn.Start.us + wf.wfParams.WFStart.us;
			res.GateStart = gn.Start;
			res.GateLen = gn.Length;
			res.Length = (int)(gn.Length.us * sampRate);
			res.GateThresh = thresh;
			// Thresh equals GateThresh here, and PPA and NPA below hold raw sample values.
			res.Thresh = thresh;
			res.ConsiderThresh = cthresh;
			res.GateID = gn.ID;
			res.PosPeakFound = false;
			res.NegPeakFound = false;
			
			if(!valid)
			{
				if(gn.Children.Length > 0)
					res.FollowerTime = new Time(refTime); // so the result is relative to gate start which in this case equals to refTime
				results.Add(res);
				return;
			}
		
			// find peaks
			double extraSamples = 0;
			int offset = 0;
			if(start < 0)
			{
				extraSamples = (double)start / sampRate;
				offset = start;
				start = 0;
			}
			double gateLen = gn.Length.us +  extraSamples;
			int count = (int)(sampRate * gateLen);
			if((start + count) > wf.Length)
				count = wf.Length - start;

			bool gateOutOfBounds = false;

			if(start > wf.Length) gateOutOfBounds = true;
			if((start + count) < 0) gateOutOfBounds = true;

			if(gateOutOfBounds)
				return;

			res.PosPeak = -0x8000;
			res.NegPeak = 0x7FFF;
			
			for(int i = start; i < (start + count); i++)
			{
				short val = wf[i];

				//peaks
				if(val > res.PosPeak && val > thresh)
				{
					res.PosPeak = val;
					res.PosPeakFound = true;
					res.PPA = val;
					res.PosPeakTime.us = ((i - start) / sampRate) - extraSamples;
					res.TPP = i - start - offset;
				}

				if(val < res.NegPeak && val < (-thresh))
				{
					res.NegPeak = val;
					res.NegPeakFound = true;
					res.NPA = val;
					res.NegPeakTime.us = ((i - start) / sampRate) - extraSamples;
					res.TNP = i - start - offset;
				}

				//First positive crossing
				if( !res.PosEdgeFound &&
					val > thresh &&
					i > start &&
					wf[i-1] <= thresh)
				{
					res.PosEdgeFound = true;
					res.PosEdgeTime.us = ((i - start)/ sampRate) - extraSamples;
					res.TRE = i - start - offset;
				}
				
				//First negative crossing
				if( !res.NegEdgeFound &&
					val < thresh &&
					i > start &&
					wf[i-1] >= thresh)
				{
					res.NegEdgeFound = true;
					res.NegEdgeTime.us = ((i - start) / sampRate) - extraSamples;
					res.TFE = i - start - offset;
				}
			}

			if(gn.Children.Length > 0)
			{
				res.IsAFollower = true;
				if(gn.Mode == eEdgeMode.Rising)
				{
					res.NegEdgeFound = false;
					res.FollowerTime = new Time(res.PosEdgeTime.us + refTime);
				}
				else
				{
					res.PosEdgeFound = false;				
					res.FollowerTime = new Time(res.NegEdgeTime.us + refTime);
				}

				if(!res.NegEdgeFound && !res.PosEdgeFound)
				{
					res.FollowerTime.us = ((start) / sampRate) - extraSamples;
				}
			}
			else
				res.IsAFollower = false;
					
			results.Add(res);
		}
	}
}
