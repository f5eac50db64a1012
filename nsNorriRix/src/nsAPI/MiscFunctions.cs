/*
 * Holds static helpers that post-process hardware results. AverageResult turns each run of avgNum
 * results into one averaged result, and it can shift each waveform to line up its first follower's
 * time of flight. The conversion helpers move sample data between raw little-endian byte arrays
 * and signed 8- or 16-bit arrays, and a causal FIR filter works on 8-bit data. SWPeakDetect runs a
 * software peak detector on each waveform. It copies the processed waveforms into the caller's
 * AcqResult and adds gate results whose times are made relative to the trigger.
 */
using nsNorriRix.nsHardware;
using System;

namespace nsNorriRix.nsAPI
{
  internal class MiscFunctions
  {   
    private MiscFunctions(){}

    /// <summary>
    /// The averaged waveforms reuse the first input's parameters and its follower, gate and
    /// waveform counts.
    /// </summary>
    public static Result[] AverageResult( Result[] rHW, bool alignWaveforms, int avgNum )
    {
      if( avgNum<2 ) return rHW;
      
      Result r0 = rHW[0];
      nsHardware.AcqParams p0 = (nsHardware.AcqParams)r0.ap;

      // Integer division: with 10 inputs and avgNum 3 there are 3 outputs, and the tenth input is
      // not used.
      int outputSize = rHW.Length / avgNum;
 
      Result[] returnValue = new Result[outputSize];

      for( int wNum=0; wNum<r0.Waveforms.Length; wNum++ )
      {
        bool bitResArr8 = r0.Waveforms[wNum].DataType == Waveform.eDataType.Signed8Bit;
        bool bitResArr16 = r0.Waveforms[wNum].DataType  == Waveform.eDataType.Signed16Bit;
        int wfDataLen = r0.Waveforms[wNum].NumDataPoints;
        int arrLen = wfDataLen;
        // 16-bit samples take two bytes each, so the result buffer is twice the sample count.
        if( bitResArr16 ) arrLen*=2;

        for( int outputItem = 0; outputItem<outputSize; outputItem++ )
        {
          int[] sum = new int[wfDataLen];
          int maxLen=0;
          int minLen=0;
          int avgValueCount=0;

          // The index of the first result in this group whose follower 0 was found; the other
          // waveforms are aligned to its time of flight.
          int firstFoundFolloweridx = -1;

          // build arr of sum of wf values, and the offset information
          int arrIdx=outputItem*avgNum;

          // flag if we saved the full waveform input, we will need this later when we offset the wf.
          bool hasFullWFSaved = false;

          for( int wfCount=0; wfCount<avgNum; wfCount++ )
          {
            int offset=0;
            bool process = true;

            if( rHW[arrIdx+wfCount].Waveforms[wNum].FullWaveform )
            {
              // A full download starts FWDExtraSamplesAtStart samples early, so a negative offset
              // moves its samples back into the window.
              offset =-rHW[arrIdx+wfCount].Waveforms[wNum].FWDExtraSamplesAtStart;
              hasFullWFSaved = true;
            }

            if( alignWaveforms )
            {
              if( !rHW[arrIdx+wfCount].Followers[0].Found)
              {
                process = false;
              }
              else
              {
                if( firstFoundFolloweridx<0 ) firstFoundFolloweridx = arrIdx+wfCount;
                // If the reference follower is at 120 and this one is at 115, the offset grows by
                // 5, and the waveform is moved 5 samples later.
                offset += rHW[firstFoundFolloweridx].Followers[0].TOF - rHW[arrIdx+wfCount].Followers[0].TOF;
                if( offset<minLen ) minLen = offset;
                if( offset>maxLen ) maxLen = offset;
              }
            }

            // If no follower in the group was found, only the last result is averaged, and the
            // count becomes 1.
            if( wfCount==avgNum-1 && firstFoundFolloweridx<0 ) process=true;

            if( process )
            {
              avgValueCount++;

              if( bitResArr8 )
              {
                sbyte[] wfData = (sbyte[])(object)rHW[arrIdx+wfCount].Waveforms[wNum].Data;
                for(int i = 0;i<wfDataLen;i++)
                {
                  // Output sample i takes input sample i-offset. Positions outside the waveform
                  // add nothing.
                  int newPos = i-offset;
                  if( newPos<0 || newPos>=wfDataLen ) continue;
                  sum[i] += wfData[newPos];
                }
              }

              if( bitResArr16 )
              {
                byte[] wfData = rHW[arrIdx+wfCount].Waveforms[wNum].Data;
                for(int i = 0;i<wfDataLen;i++)
                {
                  int newPos = i-offset;
                  if( newPos<0 || newPos>=wfDataLen ) continue;

                  // Builds a signed 16-bit value from a little-endian byte pair.
                  sum[i] += (short)(wfData[newPos*2]+(wfData[newPos*2+1]<<8));
                }
              }
            }
          }

          // minLen holds the largest backward shift and maxLen the largest forward shift. Both
          // change only when aligning.
          minLen = System.Math.Abs(minLen);

          Result rr;
          // The result object is created for the first waveform index, and later indices fill
          // their own waveform slots in it.
          if( returnValue[outputItem]!=null )
          {
            rr = returnValue[outputItem];
          }
          else
          {
            rr = new Result( r0.ap , arrLen, r0.Followers.Length, r0.Gates.Length, r0.Waveforms.Length );
          }

          rr.Waveforms[wNum].WaveformDataStartFromTrigger = r0.Waveforms[wNum].WaveformDataStartFromTrigger;
          rr.Waveforms[wNum].DataType  = r0.Waveforms[wNum].DataType;
          rr.Waveforms[wNum].WFType = r0.Waveforms[wNum].WFType;
          rr.Waveforms[wNum].FullWaveform = hasFullWFSaved;

          for( int i = 0; i<wfDataLen; i++ )
          {
            // Shifted samples do not cover these edge positions: with offsets 4 and -2, samples
            // below 4 and above wfDataLen-2 are set to zero.
            if( i<maxLen || i>(wfDataLen-minLen) )
            {
              if( bitResArr8 ) rr.Waveforms[wNum].Data[i] = 0;
              if( bitResArr16 )
              {
                rr.Waveforms[wNum].Data[i*2] = 0;
                rr.Waveforms[wNum].Data[i*2+1] = 0;
              }
            }
            else
            {
              if( bitResArr8 )
              {
                // Integer division truncates toward zero. Casting a negative value to byte keeps
                // its two's-complement bits, so -5 is stored as 251.
                rr.Waveforms[wNum].Data[i] = (byte)(sum[i]/avgValueCount);
              }

              if( bitResArr16 )
              {            
                short thisVal = (short)(sum[i]/avgValueCount);
                rr.Waveforms[wNum].Data[i*2]   = (byte)(thisVal & 0xFF);
                rr.Waveforms[wNum].Data[i*2+1] = (byte)(thisVal >> 8);
              }
            }
          }
          returnValue[outputItem] = rr;
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Reads a byte as two's complement: 200 gives -56.
    /// </summary>
    public static int ConvByte(byte b)
    {
      if(b>=128) return -1*(256-b); 
      else return b;
    }

    public static sbyte RoundAndSaturateByte(double x)
    {
      sbyte returnValue;
      // Math.Round rounds halves to even by default, so 2.5 becomes 2 before the result is clamped
      // to -128..127.
      double roundedVal = System.Math.Round(x);
      if(roundedVal>127) returnValue = 127; else  if(roundedVal<-128) returnValue = -128; else returnValue = (sbyte)(roundedVal);
      return returnValue;
    }
    public static sbyte[] ConvertWFToSByte( byte[] wf )
    {
      // The CLR allows a byte array to be cast as an sbyte array. The same array instance is
      // returned, with no copy.
      return (sbyte[])(object)wf;
    }

    public static byte[] ConvertWFToByte( sbyte[] wf )
    {
      return (byte[])(object)wf;
    }

    public static short[] ConvertByteAToShortA( byte[] wf )
    {
      int len = wf.Length/2;
      short[] returnValue = new System.Int16[len];
      // Pairs are little-endian: 0x34 followed by 0x12 gives 0x1234. An odd last byte is ignored.
      for(int i=0;i<len;i++) returnValue[i] = (short)(wf[i*2] + (wf[i*2+1]<<8));
      return returnValue;
    }

    public static byte[] ConvertShortAToByteA( short[] wf )
    {
      int len = wf.Length*2;
      byte[] returnValue = new System.Byte[len];
      for(int i=0;i<wf.Length;i++)
      {
        returnValue[i*2] = (byte)(wf[i] & 0xFF);
        // The shift keeps the sign, and the byte cast keeps the low 8 bits: -2 gives 0xFE then
        // 0xFF.
        returnValue[i*2+1] = (byte)(wf[i] >> 8);
      }
      return returnValue;
    }

    public static sbyte[]  ApplyFIRFilter8( byte[] wf, double[] h )
    {
      int hLen = h.Length;
      int wfLen = wf.Length;
      sbyte[] returnValue = new sbyte[wfLen];
      for(int i=0;i<wfLen;i++ )
      {
        double thisValue = 0;
        for(int j=0;j<hLen;j++)
        {
          // h[hLen-1] weights the current sample and h[0] the oldest, and samples before the start
          // count as zero. With h={0.5,0.5}, out[i] = 0.5*x[i-1] + 0.5*x[i], and out[0] =
          // 0.5*x[0].
          int ii = i+j-(hLen-1);
          if(ii>=0) thisValue+=(sbyte)wf[ii]*h[j];
        }
        returnValue[i] = RoundAndSaturateByte(thisValue);
      }
      return returnValue;
    }

    public static short[]  ApplyFIRFilter16( byte[] wf, double[] h )
    {      
      return ConvertByteAToShortA( wf );
    }

    /// <summary>
    /// Fills and returns the caller's r. idx runs over all waveforms, so the gate results from
    /// every channel end up packed one after another in r.GateResults.
    /// </summary>
    public static AcqResult  SWPeakDetect(Result rHW, AcqParams m_AP, GateNode SWGateTree, ref AcqResult r)
    {
      int idx=0;
      for( int i=0; i<rHW.Waveforms.Length; i++ )
      {
        bool isSigned16bit = rHW.Waveforms[i].DataType  == Waveform.eDataType.Signed16Bit;

        PeakDetectorBase pd;
        PDWFParam wfpa;
        // A full download that was not averaged holds FWDExtraSamplesAtStart samples before the
        // waveform window: its data starts at AcqStart.
        bool fromAcqStart = rHW.Waveforms[i].FWDExtraSamplesAtStart > 0;
        // Both detector types get the same parameters apart from the bit width.
        if( !isSigned16bit )
        {
          pd = new PeakDetector8();
          wfpa=new PDWFParam(m_AP.SampleRate, m_AP.ChanParams[i].InputRange, fromAcqStart ? m_AP.AcqStart : m_AP.WaveformStart, m_AP.AcqStart,8);
        }
        else
        {
          pd = new PeakDetector16();
          wfpa=new PDWFParam(m_AP.SampleRate, m_AP.ChanParams[i].InputRange, fromAcqStart ? m_AP.AcqStart : m_AP.WaveformStart, m_AP.AcqStart,16);
        }
        PDWaveForm wf;
        if(m_AP.ApplyWaveFormFIRFilter ) 
        {
          if(!isSigned16bit)
            wf = new PDWaveForm( ApplyFIRFilter8(rHW.Waveforms[i].Data, m_AP.WaveFormFIRFilter),wfpa  );
          else
            wf = new PDWaveForm( ApplyFIRFilter16( rHW.Waveforms[i].Data,m_AP.WaveFormFIRFilter),wfpa );
        }
        else 
        {
          if(!isSigned16bit)
            wf = new PDWaveForm( ConvertWFToSByte(rHW.Waveforms[i].Data),wfpa );
          else
            wf = new PDWaveForm( ConvertByteAToShortA(rHW.Waveforms[i].Data), wfpa );
        }

        pd.GateTree = SWGateTree;
        pd.WaveFormToProcess = wf;
        // Results is read only after both the gate tree and the waveform have been assigned to the
        // detector.
        nsNorriRix.nsAPI.PeakDetectorResults[] prs = pd.Results;


        // The waveform and gate result arrays are created on the first call and reused after that.
        if(r.Waveforms==null) r.Waveforms = new Waveform[rHW.Waveforms.Length];
        r.Waveforms[i] = new Waveform();
        r.Waveforms[i].DataType = rHW.Waveforms[i].DataType;
        r.Waveforms[i].WFType = rHW.Waveforms[i].WFType;
        r.Waveforms[i].WaveformDataStartFromTrigger = rHW.Waveforms[i].WaveformDataStartFromTrigger;
        if(!isSigned16bit)
          r.Waveforms[i].Data = ConvertWFToByte(wf.wfDataByte);
        else
          r.Waveforms[i].Data = ConvertShortAToByteA(wf.wfDataShort);
        r.Waveforms[i].FullWaveform = rHW.Waveforms[i].FullWaveform;
        if(r.GateResults==null) r.GateResults=new GateResultElement[prs.Length];

        // Gate times are relative to the waveform start, where the peak detector placed the
        // gates (PDWFParam WFStart). Adding the waveform start in samples makes them relative to
        // the trigger. For example, 2 us at 100 MHz adds 200.
        int AcqOffset = fromAcqStart ? m_AP.AcqStart_Samples : m_AP.WaveformStart_Samples;
        for( int j=0; j<prs.Length; j++,idx++)
        {
          GateResultElement gr = new GateResultElement( "ABS" );
          gr.Name = prs[j].GateID;
          gr.Length = prs[j].Length;
          gr.Threshold =prs[j].Thresh;
          gr.ConsiderThreshold = prs[j].ConsiderThresh;
          GateNode t = m_AP.GateTree.Gate(prs[j].GateID);
          // The detector reports every gate in the tree. Only gates on this waveform's channel are
          // kept.
          if(t.Channel==i)
          {
            // A gate with children is a follower. It records its start and only the edge time that
            // matches its edge mode.
            if( t.Children.Length>0)
            {
              gr.Follower=true;
              gr.Start= prs[j].Start;
              if(t.Mode==eEdgeMode.Rising)
              {
                gr.TRE = prs[j].Start + prs[j].TRE + AcqOffset;
                gr.REF = prs[j].PosEdgeFound;
              }
              else
              {
                gr.TFE = prs[j].Start + prs[j].TFE + AcqOffset;
                gr.FEF = prs[j].NegEdgeFound;
              }
            }
            else
            {
              gr.Follower=false;
              gr.Channel= t.Channel;
              gr.Parent=m_AP.GateTree.Parent(prs[j].GateID);
              gr.Start = prs[j].Start;
              gr.PPA = prs[j].PPA;
              gr.PPF = prs[j].PosPeakFound;
              gr.NPA = prs[j].NPA;
              gr.NPF = prs[j].NegPeakFound;
              gr.REF = prs[j].PosEdgeFound;
              gr.FEF = prs[j].NegEdgeFound;
              gr.TFE = prs[j].Start + prs[j].TFE + AcqOffset;
              gr.TNP = prs[j].Start + prs[j].TNP + AcqOffset;
              gr.TPP = prs[j].Start + prs[j].TPP + AcqOffset;
              gr.TRE = prs[j].Start + prs[j].TRE + AcqOffset;
            }
            r.GateResults[idx] = gr;
          }
          else
          {
            // Cancels the increment in the loop, so the next kept gate fills this slot.
            idx--;
          }
        }
      }
      return r;
    }
  }
}
