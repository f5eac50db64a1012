/*
 * Extends the averaging digitizer's peak detection with RTG gate results computed in software from
 * acquired 8-bit samples. After the base detectors have written their results, each enabled RTG
 * gate scans its window of one channel, finds the largest positive and negative excursions beyond
 * its threshold, then finds the first crossings of three amplitude-relative levels, and appends a
 * 20-byte record of five 32-bit words. The parameter object passed to the constructor supplies the
 * gate setup, channel count and waveform length.
 */
using System;
using nsNorriRix.nsHardware.nsAL8xGT;
//Requires "unsafe" option to be turned ON under: Project-> apName Properties... -> Build

namespace nsNorriRix.nsHardware.nsAL8xGT_RTG
{
    public class HWAvg_8xGT_RTG : HWAvg_8xGT    
    {
        #region Data Members
        /// <summary>
        /// The same object passed to the base constructor, kept with its RTG type for access to the
        /// gate setup.
        /// </summary>
        AcqParams_AL8xGT_RTG _rtg_ap;
        #endregion

        #region Construction

        public HWAvg_8xGT_RTG(AcqParams_AL8xGT_RTG ap) : base(ap)         
        {
            _rtg_ap = ap;
        }
        #endregion


        #region Processing
        protected override unsafe void doHWPeakDetection(sbyte* data, int resultOffset, out int sizeOfResult)
        {
            //Calculate the max amount of storage required for the PeakDetectors.
            //extending the base implementation of peak detection space by 20 bytes at a time.
            int resultSize = 0;
            int numChannels = _rtg_ap.numChannels;
            // The base call fills in its own results and reports their size, which becomes the
            // byte offset from data where the RTG records start.
            base.doHWPeakDetection(data, resultOffset, out resultSize);

            RTG_ProcessingSetup proc = _rtg_ap._RTG_Processing;
            for (int i = 0; i < proc.RTG_PeakDetectors.Length; i++)
            {
                RTG_PeakDetectorSetup rtgPD = proc.RTG_PeakDetectors[i];
                // Disabled gates add no record; every enabled gate adds exactly 20 bytes, even
                // when its window is out of range or no peak is found.
                if (rtgPD.RTGGate.Enable == true)
                {
                    HardwarePeakDetectorResults_RTG res = new HardwarePeakDetectorResults_RTG(rtgPD, rtgPD.RTGGate);
                    // Samples are interleaved by channel, sample j of channel c sitting at j ×
                    // numChannels + c; with one channel the gate's channel is ignored.
                    int channel = (_rtg_ap.numChannels > 1) ? res.Channel : 0;
                    
                    uint* pData = (uint*)(&data[resultSize]);


                    pData[0] = 0;
                    pData[1] = 0;
                    pData[2] = 0;
                    pData[3] = 0;
                    pData[4] = 0;

                    int sampleIndex = 0;
                    // The window starts at the gate Start minus NegativeOffsetDelay, plus the
                    // first base detector's TOF when the gate follows FSF1; e.g. Start 100, delay
                    // 20 and TOF 30 give 110.
                    if (res.GateReference == eReference.FSF1)
                        sampleIndex += hpf[0].TOF;
                    sampleIndex += res.Start - proc.NegativeOffsetDelay;

                    // The peaks start at ±Thresh, so a sample counts only once it goes beyond the
                    // threshold; APA starts at +Thresh.
                    res.PosPeak = (short)res.Thresh;
                    res.PPA = (short)res.Thresh;
                    res.NegPeak = (short)(-res.Thresh);
                    res.NPA = (short)(-res.Thresh);
                    res.APA = (short)res.Thresh;

                    // check that the requested area is inside the actual acquired waveform
                    if (sampleIndex + res.Length >= _rtg_ap.WaveformLength)
                    {
                        resultSize += 20;
                        continue;
                    }

                   for (int j = sampleIndex; j < (sampleIndex + res.Length); j++)
                    {
                        // be careful, this peak detection can invert the sign of the waveform!
                        sbyte val = data[(j * numChannels) + channel];
                        if (val > res.PosPeak && val > res.Thresh)
                        {
                            res.PosPeakFound = true;
                            res.PPA = val;
                            res.PosPeak = val;
                            res.TPP = j;
                            res.APF = true;
                            // APA keeps the signed sample with the largest magnitude seen so far,
                            // and TOFAP its index.
                            if (res.PPA > Math.Abs(res.APA))
                            {
                                res.APA = res.PPA;
                                res.TOFAP = res.TPP;
                            }
                        }
                        if (val < res.NegPeak && val < -res.Thresh)
                        {
                            res.NegPeakFound = true;
                            res.NPA = val;
                            res.NegPeak = val;
                            res.TNP = j;
                            res.APF = true;
                            if (Math.Abs(res.NPA) > res.APA)
                            {
                                res.APA = res.NPA;
                                res.TOFAP = res.TNP;
                            }
                        }
                    }

                    // Only need to calculate if their is a peak
                    if (res.APF)
                    {
                        // The three levels are fractions of the signed APA, so for a negative peak
                        // they are negative too. A and B record the first upward crossing where
                        // the previous sample was at or below the level, and C the first downward
                        // crossing; the first window sample is skipped because it has no previous
                        // sample in the window.
                        int downSlopeThreshC = (int)(res.ThresholdC * res.APA);
                        int downSlopeThreshA = (int)(res.ThresholdA * res.APA);
                        int downSlopeThreshB = (int)(res.ThresholdB * res.APA);

                        for (int j = sampleIndex; j < (sampleIndex + res.Length); j++)
                        {
                        sbyte val = data[(j * numChannels) + channel];
                            if (!res.ThresholdAFound && (val > downSlopeThreshA) && (j > sampleIndex) && (data[(j * numChannels) - numChannels + channel] <= downSlopeThreshA))
                            {
                                res.ThresholdAFound = true;
                                res.TOFTA = j;
                            }

                            if (!res.ThresholdBFound && (val > downSlopeThreshB) && (j > sampleIndex) && (data[(j * numChannels) - numChannels + channel] <= downSlopeThreshB))
                            {
                                res.ThresholdBFound = true;
                                res.TOFTB = j;
                            }

                            if (!res.NegEdgeFound && (val < downSlopeThreshC) && (j > sampleIndex) && (data[(j * numChannels) - numChannels + channel] >= downSlopeThreshC))
                            {
                                res.NegEdgeFound = true;
                                res.TFE = j;
                            }
                        }

                        // Max Amplitude from +/- peaks
                        pData[0] = (uint)(((res.APA << 8) & 0xFFFF) + 0xFF0000 + unchecked((int)0x80000000));
                        // Word 0 above carries APA in bits 8–15 with 0xFF in bits 16–23 and the
                        // top bit set, e.g. APA 50 gives 0x80FF3200 and −50 gives 0x80FFCE00. Each
                        // remaining word holds a sample index with the top bit set, and stays 0
                        // when its crossing was not found.
                        if (res.APF)
                        {
                            pData[1] = (uint)(res.TOFAP | unchecked((int)0x80000000));
                        }

                        if (res.NegEdgeFound)
                        {
                            pData[2] = (uint)(res.TFE | unchecked((int)0x80000000));
                        }

                        if (res.ThresholdAFound)
                        {
                            pData[3] = (uint)(res.TOFTA | unchecked((int)0x80000000));
                        }

                        if (res.ThresholdBFound)
                        {
                            pData[4] = (uint)(res.TOFTB | unchecked((int)0x80000000));
                        }
                    }
                    else
                    {
                        // Without a peak APA still equals Thresh, e.g. 10 gives 0x80000A00, and
                        // the index words stay 0.
                        pData[0] = (uint)((res.APA << 8) | unchecked((int)0x80000000));
                    }
                    resultSize += 20;
                }
            }

            // The total covers the base results plus 20 bytes for each enabled gate.
            sizeOfResult = resultSize;
        }
        #endregion


    }
}
