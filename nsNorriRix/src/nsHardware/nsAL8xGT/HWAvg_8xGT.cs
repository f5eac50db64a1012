/*
 * Averages groups of raw acquisition records in software, then runs a software version of peak
 * detection over each averaged waveform and writes the results into the record. Each record is
 * isDMAWaveformLength sample bytes followed by isDMAResultSize result bytes. Peak detection first
 * evaluates the four followers into hpf and then the gates of every peak detector. Gate positions
 * depend on the follower results, so the follower pass must run first. getHWAvgBuffer keeps one
 * reusable byte buffer per instance.
 */
using System;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
    public class HWAvg_8xGT
    {
        protected AcqParams_AL8xGT ap;
        /// <summary>
        /// Follower results of the latest detection pass; rebuilt on each doHWPeakDetection call
        /// and read by the gate stage of the same call.
        /// </summary>
        protected HardwarePeakDetectorResults[] hpf;

        public HWAvg_8xGT(AcqParams_AL8xGT ap)
        {
            this.ap = ap;
        }

        ~HWAvg_8xGT()
        {
            ap = null;
            rawBuffer = null;
            rawBufferSize = 0;
        }



        public AcqParams_AL8xGT AP
        {
            get 
            { 
                return ap; 
            }
        }

        /// <summary>
        /// inData must hold numTriggers records, and outData needs room for numTriggers /
        /// NumberOfResultsToHWAverage records of the same size.
        /// </summary>
        public unsafe void doHWAveraging(void* inData, void* outData, int numTriggers)
        {
            // Integer division: with 10 triggers and 4 per average, two averaged records are made
            // and the last 2 triggers are ignored.
            int numAvgdTriggers = numTriggers / ap.NumberOfResultsToHWAverage;

            sbyte* inp = (sbyte*)inData;
            sbyte* outp = (sbyte*)outData;

            int avgIndex;
            for (avgIndex = 0; avgIndex < numAvgdTriggers; avgIndex++)
            {
                // Output records are packed: averaged record k goes into the k-th slot, while its
                // inputs are input records k*N to k*N+N-1.
                int resultIndex = (ap.isDMAWaveformLength + ap.isDMAResultSize) * avgIndex;
                int resultOffset = resultIndex + ap.isDMAWaveformLength;
                int resultTOF = resultOffset + 4;
                int peakDetectionOffset = resultTOF;
                // With processing on and extended format, 12 copied bytes follow the marker, so
                // peak results start 12 bytes later.
                if (ap.Processing.Enable && ap.isExtendedFormat)
                {
                    peakDetectionOffset = resultTOF + 12;
                }

                for (int i = 0; i < ap.isDMAWaveformLength; i++)
                {
                    int sum = 0; 
                    int avgedTriggerOffset = avgIndex * ap.NumberOfResultsToHWAverage;

                    for (int result = avgedTriggerOffset; result < avgedTriggerOffset + ap.NumberOfResultsToHWAverage; result++)
                    {
                        sum += inp[(ap.isDMAWaveformLength + ap.isDMAResultSize) * result + i];
                    }
                    // C# integer division truncates toward zero, so samples 10, 11, 12 and -3 with
                    // N = 4 sum to 30 and give 7.
                    outp[resultIndex + i] = (sbyte)(sum / ap.NumberOfResultsToHWAverage);
                }

                outp[resultOffset + 3] = 65;
                outp[resultOffset + 2] = 68;
                outp[resultOffset + 1] = 77;
                outp[resultOffset + 0] = 0;

                #region Extended FSF Data Welcome Markers
                if (ap.Processing.Enable && ap.isExtendedFormat)
                {
                    // In extended format, the 12 bytes after the marker are copied from the first
                    // input record of the averaged group, not averaged over it.
                    for (int i = 0; i < 12; i++)
                    {
                        outp[resultTOF + i] = inp[(ap.isDMAWaveformLength + ap.isDMAResultSize) * avgIndex * ap.NumberOfResultsToHWAverage + ap.isDMAWaveformLength + 4 + i];
                    }
                }
                #endregion Extended FSF Data Welcome Markers
                int result_size = 0;
                // The pointer moves to the start of this output record and the offset is made
                // relative to it, so detection indexes samples from 0.
                doHWPeakDetection(&outp[resultIndex], peakDetectionOffset - resultIndex, out result_size);
            }
        }

        /// <summary>
        /// data points at one record. Four follower words are written at resultOffset, then five
        /// words per enabled gate. sizeOfResult is the offset just past the last gate slot,
        /// measured from data. It is 0 when ap is null or processing is off, and then nothing is
        /// written.
        /// </summary>
        protected virtual unsafe void doHWPeakDetection(sbyte* data, int resultOffset, out int sizeOfResult)
        {
            if (ap != null  && ap.Processing.Enable)
            {
                ProcessingSetup ps = ap.Processing;

                #region Setup FSFs
                hpf = new HardwarePeakDetectorResults[4];

                // Channels are interleaved, so sample j of channel ln is data[j * nc + ln]; with 2
                // channels, sample 100 of channel 1 is byte 201.
                int nc = ap.numChannels;
                #region NEW Implementation of Follower Stuffs
                for (int i = 0; i < 4; i++)
                {
                    hpf[i] = new HardwarePeakDetectorResults(ps.Followers[i]);
                    // Each follower slot is cleared first. A disabled follower, a window past the
                    // waveform or a missing crossing therefore leaves 0 there.
                    uint* HF_ptr = (uint*)(&data[resultOffset + 4 * i]);
                    *HF_ptr = 0;
                    if (hpf[i].Enabled)
                    {
                        int ln = ((ap.numChannels <= 1) ? 0 : hpf[i].Channel);
                        int start = 0;
                        // Followers 1 and 3 with reference 0 are chained to the follower before
                        // them. If follower 0 crossed at 120 and follower 1 has Start 30, the
                        // search begins at 150. If the earlier follower found no crossing, its TOF
                        // is its Start.
                        if ((i == 1 || i == 3) && hpf[i].FollowerReference == 0)
                        {
                            start += hpf[i - 1].TOF + hpf[i].Start;
                        }
                        else
                        {
                            start += hpf[i].Start;
                        }

                        // The window must end strictly before WaveformLength; otherwise nothing is
                        // searched and the slot stays 0.
                        if (start + hpf[i].Length < ap.WaveformLength)
                        {
                            for (int j = start; j < start + hpf[i].Length; j++)
                            {
                                sbyte samp = data[j * nc + ln];

                                // Only the first crossing counts: the sample must be past Thresh
                                // and the previous sample of the same channel must not be. j >
                                // start keeps the window's first sample from counting, because its
                                // predecessor lies outside the window.
                                if (!hpf[i].PosEdgeFound && (samp > hpf[i].Thresh) && j > start
                                    && data[j * nc + ln - nc] <= hpf[i].Thresh)
                                {
                                    hpf[i].PosEdgeFound = true;
                                    hpf[i].TRE = j;
                                }
                                if (!hpf[i].NegEdgeFound && (samp < hpf[i].Thresh) && j > start
                                    && data[j * nc + ln - nc] >= hpf[i].Thresh)
                                {
                                    hpf[i].NegEdgeFound = true;
                                    hpf[i].TFE = j;
                                }
                            }
                        
                            // Only the edge of the chosen polarity is kept. Clearing the other
                            // flag makes FollowerCrossingFound, and so TOF, reflect just that
                            // edge. The slot gets the sample index with bit 31 set.
                            if (hpf[i].PosThresCross)
                            {
                                hpf[i].NegEdgeFound = false;
                                if (hpf[i].PosEdgeFound)
                                {
                                    *HF_ptr = (uint)(hpf[i].TRE | 0x80000000);
                                }
                            }
                            else if (!hpf[i].PosThresCross)
                            {
                                hpf[i].PosEdgeFound = false;

                                if (hpf[i].NegEdgeFound)
                                {
                                    *HF_ptr = (uint)(hpf[i].TFE | 0x80000000);
                                }
                                    
                            }

                        }
                    }
                }
                #endregion

                #endregion

                int dmaoffset = resultOffset + 16;
                for (int pdIndex = 0; pdIndex < ps.PeakDetectors.Length; pdIndex++)
                {
                    PeakDetectorSetup pd = ps.PeakDetectors[pdIndex];

                    int nogates = pd.NumberOfEnabledGates;
                    HardwarePeakDetectorResults[] hpd = new HardwarePeakDetectorResults[nogates];
                    #region Do gates

                    int TOF_prev = 0;
                    int len_prev = 0;
                    // Walks the first NumberOfEnabledGates entries of pd.Gates. Each gate gets a
                    // 20-byte slot, starting 16 bytes after resultOffset, which is zeroed first:
                    // packed amplitudes, then the times of positive peak, negative peak, rising
                    // edge and falling edge.
                    for (int x = 0; x < pd.NumberOfEnabledGates; x++)
                    {
                        hpd[x] = new HardwarePeakDetectorResults(pd, pd.Gates[x]);
                        int ln = ((ap.numChannels <= 1) ? 0 : hpd[x].Channel);

                        uint* HF_ptr = (uint*)(&data[dmaoffset]);

                        *HF_ptr = 0;
                        *(int*)((UInt64)HF_ptr + 4) = 0;
                        *(int*)((UInt64)HF_ptr + 8) = 0;
                        *(int*)((UInt64)HF_ptr + 12) = 0;
                        *(int*)((UInt64)HF_ptr + 16) = 0;

                        int start = 0;
                        bool enabled = true;

                        // Only the first gate is placed from its reference. NegativeOffsetDelay is
                        // subtracted for follower references but not for Absolute.
                        if (x == 0)
                        {
                            switch (hpd[x].GateReference)
                        {
                            case eReference.FSF1:
                                    start = hpf[0].TOF + hpd[x].Start- ps.NegativeOffsetDelay;;
                                    if (!hpf[0].FollowerCrossingFound)
                                        enabled = false;
                                break;

                            case eReference.FSF2:
                                    // If hpf[1] has no crossing and reference 0, start is rebuilt
                                    // as hpf[0].TOF + hpf[1].Start + the gate Start. In both
                                    // branches the gate is then disabled unless hpf[1] crossed.
                                    if (hpf[1].FollowerCrossingFound || hpf[1].FollowerReference > 0)
                                    {
                                        start = hpf[1].TOF + hpd[x].Start - ps.NegativeOffsetDelay;
                                    }
                                    else
                                    {
                                        //If FSF2 gate is not crossed, the the timing is relative to FSF1 start + FSF1 length + FSF2 Start.
                                        start = hpf[0].TOF + hpf[1].Start + hpd[x].Start - ps.NegativeOffsetDelay;
                                    }

                                    if (!hpf[1].FollowerCrossingFound)
                                    enabled = false;

                                break;

                            case eReference.FSF3:
                                    start = hpf[2].TOF + hpd[x].Start - ps.NegativeOffsetDelay;

                                    if (!hpf[2].FollowerCrossingFound)
                                    enabled = false;
                                break;

                            case eReference.FSF4:
                                    // Follows the FSF2 pattern with hpf[3], while the fallback
                                    // position is computed from hpf[0].TOF and hpf[1].Start.
                                    if (hpf[3].FollowerCrossingFound || hpf[3].FollowerReference > 0)
                                    {
                                        start = hpf[3].TOF + hpd[x].Start - ps.NegativeOffsetDelay;
                                    }
                                    else
                                    {
                                        start = hpf[0].TOF + hpf[1].Start + hpd[x].Start - ps.NegativeOffsetDelay;
                                    }

                                    if (!hpf[3].FollowerCrossingFound)
                                    enabled = false;
                                break;

                            case eReference.Absolute:
                            default:
                                    start = hpd[x].Start;
                                break;
                        }
                        }
                        else
                        {
                            // Later gates follow on from the previous one, whether or not it ran:
                            // a gate at 200 with length 50, followed by one with Start 10, begins
                            // at 260. The reference only decides whether the gate runs.
                            start = TOF_prev + len_prev + hpd[x].Start;

                            switch (hpd[x].GateReference)
                            {
                                case eReference.FSF1:
                                    if (!hpf[0].FollowerCrossingFound)
                                        enabled = false;
                                    break;
                                case eReference.FSF2:
                                    if (!hpf[1].FollowerCrossingFound)
                                        enabled = false;
                                    break;
                                case eReference.FSF3:
                                    if (!hpf[2].FollowerCrossingFound)
                                        enabled = false;
                                    break;
                                case eReference.FSF4:
                                    if (!hpf[3].FollowerCrossingFound)
                                        enabled = false;
                                    break;
                            }
                        }
                        TOF_prev = start;
                        len_prev = hpd[x].Length;

                        // Peaks start at the threshold, so a peak is recorded only for a sample
                        // strictly beyond +Thresh or -Thresh; otherwise PPA and NPA report those
                        // threshold values.
                        hpd[x].PosPeak = (short)hpd[x].Thresh;
                        hpd[x].PPA = (short)hpd[x].Thresh;
                        hpd[x].NegPeak = (short)(-hpd[x].Thresh);
                        hpd[x].NPA = (short)(-hpd[x].Thresh);

                        // A disabled gate, or one whose window does not end before WaveformLength,
                        // keeps its zeroed slot.
                        if (enabled && start + hpd[x].Length < ap.WaveformLength)
                        {
                            for (int j = start; j < start + hpd[x].Length; j++)
                            {
                                sbyte samp = data[j * nc + ln];

                                if (samp > hpd[x].PosPeak && samp > hpd[x].Thresh)
                                {
                                    hpd[x].PosPeakFound = true;
                                    hpd[x].PPA = samp;
                                    hpd[x].PosPeak = samp;
                                    hpd[x].TPP = j;
                                }
                                if (samp < hpd[x].NegPeak && samp < -hpd[x].Thresh)
                                {
                                    hpd[x].NegPeakFound = true;
                                    hpd[x].NPA = samp;
                                    hpd[x].NegPeak = samp;
                                    hpd[x].TNP = j;
                                }

                                if (!hpd[x].PosEdgeFound && (samp > hpd[x].Thresh) && j > start
                                    && data[j * nc + ln - nc] <= hpd[x].Thresh)
                                {
                                    hpd[x].PosEdgeFound = true;
                                    hpd[x].TRE = j;
                                }
                                if (!hpd[x].NegEdgeFound && (samp < hpd[x].Thresh) && j > start
                                    && data[j * nc + ln - nc] >= hpd[x].Thresh)
                                {
                                    hpd[x].NegEdgeFound = true;
                                    hpd[x].TFE = j;
                                }
                            }

                            *HF_ptr = (uint)(
                                (0xFFFF0000L & (hpd[x].PPA << 24))
                                | (0x0000FFFFL & (hpd[x].NPA << 8)))
                                ;
                            // The word just written holds PPA's low byte in bits 24 to 31 and
                            // NPA's low byte in bits 8 to 15, so PPA 40 and NPA -30 give
                            // 0x2800E200. Each time word carries bit 31 as its found flag.
                            if (hpd[x].PosPeakFound)
                                *(int*)((UInt64)HF_ptr + 4) = (hpd[x].TPP | int.MinValue);

                            if (hpd[x].NegPeakFound)
                                *(int*)((UInt64)HF_ptr + 8) = (hpd[x].TNP | int.MinValue);

                            if (hpd[x].PosEdgeFound)
                                *(int*)((UInt64)HF_ptr + 12) = (hpd[x].TRE | int.MinValue);

                            if (hpd[x].NegEdgeFound)
                                *(int*)((UInt64)HF_ptr + 16) = (hpd[x].TFE | int.MinValue);
                        }



                        // Advances for skipped gates too, so a slot's position depends only on
                        // gate order.
                        dmaoffset += 5 * 4; //Add 5 32bit values to the output buffer.
                    }
                    #endregion
                }
                
                sizeOfResult = dmaoffset;   
            }
            else
            {
                sizeOfResult = 0;
            }
        }

        #region Utility Methods

        private int CalcDMASize(AcqParams_AL8xGT ap, int numTriggers)
        {
            int resultSize = ap.isDMAWaveformLength + ap.isDMAResultSize;
			int tmpSize = resultSize*numTriggers;

			return tmpSize;
		}


        /// <summary>
        /// Reuses one array and reallocates only when size exceeds it. The returned array can
        /// therefore be longer than size, and it is the same object across calls.
        /// </summary>
        public byte[] getHWAvgBuffer(int size)
        {
            if (rawBuffer == null || rawBufferSize < size)
            {
                rawBuffer = new byte[size];
                rawBufferSize = size;
            }
            return rawBuffer;
        }
        int rawBufferSize;
        byte[] rawBuffer;

        #endregion
    }
}
