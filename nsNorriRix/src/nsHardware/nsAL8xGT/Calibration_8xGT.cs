using System;
using nsNorriRix.nsHardware.nsAL8xGT;
using System.Threading;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
    /// <summary>
    /// Calibrates fine gain, offsets and channel phase against an external reference sine. Each run
    /// saves and restores the interleave, gain, calibrate and trigger-positioning registers it
    /// changes.
    /// </summary>
    public class Calibration_8xGT
    {
        /// <summary>
        /// Nominal frequency of cal waveform in Hz.
        /// </summary>
        private const double CALIBRATION_FREQ = 60.0;

        /// <summary>
        /// length of cal acquisition in sample triplets
        /// </summary>
        private const int NUMBEROFPOINTS = 2000;

        /// <summary>
        /// legth of Cal waveform for gain adjust. Must be a multiple of 100, in units of single samples
        /// </summary>
        private const int CALIBRATIONPOINTS = 5000;

        // Sampling rate in Hz
        private double SamplingRate;

        // Access to the AL8xGT class
        protected AL8xGT board;

        /// <summary>
        /// saved value of interleave register
        /// </summary>
        private byte InterleaveW;

        /// <summary>
        /// saved value of channel A gain
        /// </summary>
        private byte GainA;

        /// <summary>
        /// saved value of Channel B gain
        /// </summary>
        private byte GainB;

        /// <summary>
        /// saved value of Calibrate register
        /// </summary>
        private byte calibratestatus;

        /// <summary>
        /// saved value of trigger positioning register
        /// </summary>
        private byte TriggerPositioning;

        /// <summary>
        /// Sine table to calculate amplitude
        /// </summary>
        private double[] sines;

        /// <summary>
        /// cosine table to calculate amplitude
        /// </summary>
        private double[] cosines;

        // delegate definition 
        public delegate void DelMeasure(out double resultA, out double resultB, int length);

        /// <summary>
        /// Delegate instance
        /// </summary>
        private DelMeasure Measure;


        #region [construction]
        public Calibration_8xGT(AL8xGT board)
        {
            this.board = board;
            // SamplingRate is in Hz and sets the period scale used by the phase and sine-table
            // calculations.
            SamplingRate = board.Constants.SamplingRate;
        }
        #endregion

        /// <summary>
        /// Protected function to set up an acquisition without software averaging
        /// </summary>
        /// <param name="length">Length of the acquistion (in samples)</param>
        protected void SetupAcquisition(int length, bool calibrate)
        {
            // Turn everything off, like AL8xGT does, 
            board.hardware.FPGA.AENABLE = 0;
            // Acquisition and gates are stopped before any register is reprogrammed.
            board.hardware.FPGA.GENABLE = 0;

            // Disable triggers, zero Gate Fifo
            board.hardware.FPGA.GENCLR    = 1;
            // The clear bits are pulsed, so they must go back to 0 after being set to 1.
            board.hardware.FPGA.GENCLR    = 0;

            // Clear Gate Fifo
            board.hardware.FPGA.FIFOCLR = 1;
            // Pulsed like GENCLR.
            board.hardware.FPGA.FIFOCLR = 0;

            // Disable Peak detectors
            board.hardware.FPGA.PDENABLE = 1;

            // Clear overflow detectors
            board.hardware.FPGA.FOVERRUN = 1;
            board.hardware.FPGA.AOFOVERFLOW = 1;

            // Reset trigger count
            board.hardware.FPGA.TRIGCNT = 0;
            
            // Save InterleaveW
            InterleaveW = board.hardware.FPGA.INTERLEAVEW;

            //Turn off Interleave
            board.hardware.FPGA.INTERLEAVEW = 0;

            //Save Gains 
            GainA = board.hardware.FPGA.AGAIN;
            // Saved before they are zeroed below. CollectWaveform restores them.
            GainB = board.hardware.FPGA.BGAIN;

            //Set gains to zero only when used for gain adjustment
            if (calibrate)
            {
                // Gain registers at 0 are used only in calibrate mode.
                board.hardware.FPGA.AGAIN = 0;
                board.hardware.FPGA.BGAIN = 0;
            }

            // Save Calibrate register
            calibratestatus = board.hardware.FPGA.CALIBRATE;

            // Set Board to Calibrate mode when used for gain adjustment
            board.hardware.FPGA.CALIBRATE = (calibrate) ? (byte)1 : (byte)0;

            // Save NOTriggerPositioning register
            TriggerPositioning = board.hardware.FPGA.NOTRIGPOS;

            // Set NOTRIGPOS/align output to ADC clock (register is inverted!)
            board.hardware.FPGA.NOTRIGPOS = 1;
            
            // Turn off interpolation
            board.hardware.FPGA.INTPMODE = 0;

            // Turn off watchdog
            board.hardware.FPGA.WDGOFF = 0;
            // The 4 extra samples keep the watchdog, record length and DMA count consistent. For
            // example, length 2000 gives 2004, CACQLEN 3 and a DMA count of 1002.
            board.hardware.FPGA.WDGLEN = (uint)(4 + length);
            board.hardware.FPGA.WDGNA = 0;

            // Record length
            board.hardware.FPGA.ACQLEN = (uint)(4 + length);
            // CACQLEN is 1024-sample blocks plus two spare blocks.
            board.hardware.FPGA.CACQLEN = (uint)((4 + length) / 1024 + 2);
            
            // Transfer length to DMA
            board.hardware.FPGA.MAXDMATFERCNT = (length + 4) / 2;
            
            // One waveform yields two result blocks
            board.hardware.FPGA.NUMWF = 2;

            // Take waveforms about as soon as possible (internal trigger)
            board.hardware.FPGA.FPOSTDELAY = 0;

            // Highest sampling rate
            board.hardware.FPGA.SAMPLERATE = 0;

            // Turn off 
            board.hardware.FPGA.WDEC = 0;

            // Set pretrigger to zero
            board.hardware.FPGA.PRETRIGGER = 0;

            // Internal trigger
            board.hardware.FPGA.TRIGSRC = 0;
            // All trigger outputs are turned off so the internal trigger alone starts the capture.
            board.hardware.FPGA.BNCOUT = 0;
            board.hardware.FPGA.BNCOUTPUT = 0;
            board.hardware.FPGA.SMCOUT = 0;

            // Wait for the timer to run out
            board.hardware.FPGA.TIMER = 500000;
            // Busy wait until the hardware timer counts down.
            do
            {
            }
            while (board.hardware.FPGA.TIMER > 0);

            // Wait for DACs to be set
            board.hardware.dacs.WaitForDACSettle();
        }

        /// <summary>
        /// Protected function to get Waveform from 8xGT
        /// </summary>
        protected void CollectWaveform(out sbyte[] wf0, out sbyte[] wf1, int length, bool calibrate)
        {
            
            // Registers must be saved and set before acquisition is enabled.
            SetupAcquisition(length, calibrate);

            // Start the acquisiton
            board.hardware.FPGA.GENABLE = 1;
            board.hardware.FPGA.AENABLE = 1;

            // Give the board a moment to spin up
            TimeSpan sleep = new TimeSpan(50);
            // TimeSpan(50) is 50 ticks, which is 5 microseconds, so this sleep is about one
            // scheduler yield.
            System.Threading.Thread.Sleep(sleep);

            // Software trigger
            board.hardware.FPGA.SWTRIG = 1;

            // Allocate arrays for the two waveforms
            wf0 = new sbyte[length];
            // length must be even, since each 32-bit word fills two samples per channel.
            wf1 = new sbyte[length];

            int i;
            uint data;

            // Each 32-bit FIFO word holds two interleaved sample pairs, so i advances by 2.
            for (i = 0; i < length; i += 2)
            {
                board.hardware.FPGA.TIMER = 500000;
                while (board.hardware.FPGA.AOFEMPTY == 1)
                {
                    // TIMER counts down past 0, as HW_8xGT.HWWait also relies on, so this throws
                    // once it reads negative.
                    if (board.hardware.FPGA.TIMER < 0)
                        throw new exHardware("<Calibration_8XG> Timeout waiting for Data");
                }

                // Get the data and split it
                data = board.hardware.FPGA.DATA;
                // Byte order within the word: A0, B0, A1, B1, lowest byte first.
                wf0[i] = (sbyte)((data & 0xFF));
                wf1[i] = (sbyte)((data & 0xFF00) >> 8);
                wf0[i + 1] = (sbyte)((data & 0xFF0000) >> 16);
                wf1[i + 1] = (sbyte)((data & 0xFF000000) >> 24);
            }
            // We need to empty the FIFO out!
            uint dummy;
            int counter = 0;
            int blocks = 0;
            // Leftover FIFO words are drained so the next acquisition starts empty. counter and
            // blocks are only tallied.
            while (board.hardware.FPGA.AOFEMPTY == 0)
            {
                dummy = board.hardware.FPGA.DATA;
                counter++;
                if ((dummy & 0xFFFF00) == 0x446500)
                    blocks++;
            }

            /*
             * Clean up
             */
            // Turn the Acquisition off
            board.hardware.FPGA.GENABLE = 0;
            // Stop before restoring the saved registers.
            board.hardware.FPGA.AENABLE = 0;

            //Restore the settings we changed
            board.hardware.FPGA.INTERLEAVEW = InterleaveW;
            board.hardware.FPGA.AGAIN = GainA;
            board.hardware.FPGA.BGAIN = GainB;
            board.hardware.FPGA.CALIBRATE = calibratestatus;
            board.hardware.FPGA.NOTRIGPOS = TriggerPositioning;
        }

        /// <summary>
        /// Protected function, merges to 8-bit waveforms into one 16-bit buffer
        /// </summary>
        /// <param name="wf"></param>
        /// <param name="wf0"></param>
        /// <param name="wf1"></param>
        protected void MergeWaveform(out sbyte[] wf, sbyte[] wf0, sbyte[] wf1)
        {
            // The output holds twice the samples in the order wf0[0], wf1[0], wf0[1], and so on,
            // for interleaved high-speed data.
            wf = new sbyte[wf0.Length * 2];
            int a=0;
            // This is a sample-by sample interleaving of wf0 and wf1
            for (int i=0; i<wf0.Length; i++)
            {
                wf[a++] = wf0[i];
                wf[a++] = wf1[i];
            }
        }

        /// <summary>
        /// Measures the relative phase between waveforms sbyte[] wf0 and sbyte[] wf1, in units of samples
        /// </summary>
        /// <param name="wf0">First waveform</param>
        /// <param name="wf1">Second waveform</param>
        /// <returns></returns>
        protected double MeasurePhase(sbyte[] wf0, sbyte[] wf1)
        {
            // The period is measured in samples of each channel, whose rate is half of
            // SamplingRate. That is why the formula divides by 2 × CALIBRATION_FREQ.
            double period = SamplingRate / (2.0 * CALIBRATION_FREQ);

            double I0 = 0, I1 =0, Q0 = 0, Q1 = 0;

            //Make sure the vectors are the same length
            if (wf0.Length != wf1.Length)
                throw new exHardware("<Calibration_8XG> Waveform Lenghts must be the same length");

            // Multiply waveforms by the cosine and sine
            for (int i = 0; i < wf0.Length; i++)
            {
                I0 += Math.Cos(i * 2.0 * Math.PI / period) * wf0[i];
                Q0 += Math.Sin(i * 2.0 * Math.PI / period) * wf0[i];

                I1 += Math.Cos(i * 2.0 * Math.PI / period) * wf1[i];
                Q1 += Math.Sin(i * 2.0 * Math.PI / period) * wf1[i];
            }

            // Normalize
            I0 = 2.0 * I0 / ((wf0.Length) * 127);
            Q0 = 2.0 * Q0 / ((wf0.Length) * 127);
            I1 = 2.0 * I1 / ((wf1.Length) * 127);
            Q1 = 2.0 * Q1 / ((wf1.Length) * 127);

            // Complex divide to yield phase
            double x = I0 * I1 + Q0 * Q1;
            double y = I1 * Q0 - I0 * Q1;
            double ret = Math.Atan2(y, x) * period / (2 * Math.PI);

            return ret ;
        }

        /// <summary>
        /// Measure the base line of a waveform form an AL8xGT
        /// </summary>
        /// <param name="baselineA"></param>
        /// <param name="baselineB"></param>
        protected void GetBaseLine(out double baselineA, out double baselineB, int length)
        {
            sbyte[] wfA, wfB;
            CollectWaveform(out wfA, out wfB, length, false);

            // A long sum avoids overflow when adding many sbyte values.
            long SumA = 0, SumB = 0;
            for (int i = 0; i < length; i++)
            {
                SumA += wfA[i];
                SumB += wfB[i];
            }
            baselineA = (double)SumA / length;
            baselineB = (double)SumB / length;
        }

        /// <summary>
        /// Measures the frequency of sbyte[] wf
        /// </summary>
        /// <param name="wf">input waveform</param>
        /// <param name="Length">length of input waveform</param>
        /// <returns>period of wf, in units of sample triplets</returns>
        private double MeasureFrequency(sbyte[] wf, int Length)
        {
            int i, crossingstart;
            sbyte sign;
            int crossingcounter = 0;
            int crossingend = 0;

            // Check if input signal is valid. First a signal direction is established.
            i = 0;
            // We must check the value of wf[i] in the coming loop. If the signal is already high at starttime, we need to get rid of it
            if (wf[0] > 0)
                sign = 1;
            else
                sign = (sbyte)-1;

            // continue iterating as long as wf[i] is zero. This is either a zero in the data or a saturated signal. 
            while ((wf[i] == 0) && (i < Length - 10-1))
            {
                i++;
                if ((wf[i] > 0))
                    sign = 1;
                else
                    sign = (sbyte)-1;
            }
            
            // More than 5 leading zeros is treated as a dead or saturated input.
            if (i > 5)
            {
                throw new System.ApplicationException("Error in MeasureFrequency: Bad input signal");
            }

            // To make sure we dont interpret zeros at the beginning as a zero crossing, we search for the first crossing encountered after a minimum distance of 3
            i = i + 3;
            // Advances to the first sample at least 3 counts on the opposite side, which counts as
            // a real crossing.
            for (; (i < Length) && (sign * wf[i] > -3); i++)
            {
            }

            // If we get one over the range, theres no signal
            if (i == Length)
                throw new System.ApplicationException("Error in MeasureFrequency: No zero crossing found");

            // Save the starting point.
            crossingstart = i;

            // Now, we collect the period by counting zero crossings with a minimum distance of 10. This is to prevent noise from messing up the measurement.
            while (i < Length)
            {
                // A skip of 10 samples ignores noise right after a crossing.
                i += 10;
                // Zero transition of opposing sign
                for (; (i < Length); i++)
                {
                    if (sign * wf[i] >= 3)
                        break;
                }

                i += 10;
                // Zero transition of correct sign
                for (; (i < Length); i++)
                {
                    if ( sign * wf[i] <= -3)
                        break;
                }

                // if theres still wf left, save this as crossing
                if (i < Length)
                {
                    // Only full periods that end inside the buffer are counted.
                    crossingend = i;
                    crossingcounter++;  
                }
            }
            // we need at least two crossings to have a period!
            if (crossingcounter == 0)
                throw new System.ApplicationException("Error in MeasureFrequency: Only one zero crossing found");
            
            //finally calculate the frequency and return it
            return ((crossingend - crossingstart)/(double)crossingcounter);
        }

        /// <summary>
        /// measures the amplitude of the waveform sbyte[] wf
        /// </summary>
        /// <param name="wf">Waveform to measure</param>
        /// <returns>amplitude</returns>
        private double MeasureAmplitude(sbyte[] wf)
        {
            int i;
            double cosineamp1 = 0, sineamp1 = 0;

            // Multiply waveforms by the cosine and sine tables
            for (i = 0; i < wf.Length; i++)
            {
                // The tables have CALIBRATIONPOINTS entries, so wf must not be longer.
                cosineamp1 += cosines[i] * wf[i];
                sineamp1 += sines[i] * wf[i];
            }

            // Normalize
            cosineamp1 = 2.0 * cosineamp1 / ((wf.Length) * 127.5);
            sineamp1 = 2.0 * sineamp1 / ((wf.Length) * 127.5);

            // Take amplitude and return
            return Math.Sqrt(cosineamp1 * cosineamp1 + sineamp1 * sineamp1);
        
        }

        /// <summary>
        /// Measures the amplitudes of waveforms A and B
        /// </summary>
        /// <param name="AmplitudeA">Amplitude of waveform A</param>
        /// <param name="AmplitudeB">Amplitude of waveform B</param>
        /// <param name="Length">Length of the acquisition</param>
        public void GetAmplitudes(out double AmplitudeA, out double AmplitudeB, int Length)
        {
            sbyte[] wfA, wfB;

            //Collect a Waveform
            CollectWaveform(out wfA, out wfB, Length, false);

            AmplitudeA = MeasureAmplitude(wfA);
            AmplitudeB = MeasureAmplitude(wfB);
        }

        /// <summary>
        /// Adjusts the gain
        /// </summary>
        public void AdjustGain()
        {
            //Sinewave Generation
            this.sines = new double[CALIBRATIONPOINTS];
            this.cosines = new double[CALIBRATIONPOINTS];

            sbyte[] wfA, wfB, wfC;
            CollectWaveform(out wfB, out wfC, CALIBRATIONPOINTS, false);
            MergeWaveform(out wfA, wfB, wfC);
           
            // The merged waveform has double-rate samples, so its period is halved to give
            // per-channel samples.
            double Frequency = (this.MeasureFrequency(wfA, 2 * CALIBRATIONPOINTS)/2.0);
            // Frequency here is a period in samples, which is how CalculateSineTable uses it
            // despite the parameter name.
            this.CalculateSineTable(Frequency, this.SamplingRate, ref this.sines, ref this.cosines);

            // set fine gain to midscale

            board.hardware.dacs["A_FINEGAIN"] = (ushort)((board.hardware.dacs.MaxValue("A_FINEGAIN") + board.hardware.dacs.MinValue("A_FINEGAIN") + 1) / 2);
            board.hardware.dacs["B_FINEGAIN"] = (ushort)((board.hardware.dacs.MaxValue("B_FINEGAIN") + board.hardware.dacs.MinValue("B_FINEGAIN") + 1) / 2);

            // Set up delegate
            Measure = this.GetAmplitudes;

            // Gain Adjust
            this.Adjust("A_FINEGAIN", "B_FINEGAIN", 1);
        }

        public void AdjustGain(bool IsChannelA)
        {
            //Sinewave Generation
            this.sines = new double[CALIBRATIONPOINTS];
            this.cosines = new double[CALIBRATIONPOINTS];

            //Collect a waveform
            sbyte[] wfA, wfB, wfC;
            CollectWaveform(out wfB, out wfC, CALIBRATIONPOINTS, false);
            // Per-channel data is used unmerged, so no halving is needed.
            wfA = (IsChannelA) ? wfB : wfC;

            //Determine frequency
            double Frequency = this.MeasureFrequency(wfA, CALIBRATIONPOINTS);
            // The measured value is a period in samples, and a near-zero period means no usable
            // signal.
            if (Frequency < 0.1)
                throw new System.ApplicationException("No valid input signal; cannot determine frequency");

            //Calculate sine tables
            this.CalculateSineTable(Frequency, this.SamplingRate, ref this.sines, ref this.cosines);

            // set fine gain to midscale - that way the board is protected from inputs with wrong polarity
            String DAC = (IsChannelA) ? "A_FINEGAIN" : "B_FINEGAIN";
            board.hardware.dacs[DAC] = (ushort)((board.hardware.dacs.MaxValue(DAC) + board.hardware.dacs.MinValue(DAC) + 1) / 2);

            // Set up delegate
            Measure = this.GetAmplitudes;

            // Gain Adjust
            this.Adjust(DAC,IsChannelA, 1);
        }

        //Does offset adjustment for both channels at once
        public void AdjustOffsets(String A_OffsetDAC, String B_OffsetDAC, double baseline)
        {
            // we need to set the offset DACs to zero first. This is also what happens at power on
            board.hardware.dacs[A_OffsetDAC] = (ushort)
                                        ((board.hardware.dacs.MaxValue(A_OffsetDAC) + board.hardware.dacs.MinValue(A_OffsetDAC) + 1) / 2);
            board.hardware.dacs[B_OffsetDAC] = (ushort)
                                        ((board.hardware.dacs.MaxValue(B_OffsetDAC) + board.hardware.dacs.MinValue(B_OffsetDAC) + 1) / 2);

            // Set up delegate
            Measure = this.GetBaseLine;

            // Offset Adjust
            this.Adjust(A_OffsetDAC, B_OffsetDAC, baseline);
        }

        /// <summary>
        /// Member function to adjust A and B
        /// </summary>
        /// <param name="A_DAC"></param>
        /// <param name="B_DAC"></param>
        /// <param name="target"></param>
        public void Adjust(String A_DAC, String B_DAC, double target)
        {
            // Declare needed variables
            ushort valueA, valueB, stepA, stepB;
            double resA, resB;
            double tempA, tempB;
            bool stillAdjustingA = true;
            bool stillAdjustingB = true;

            //Get Increment size
            stepA = (ushort)this.board.hardware.dacs.Resolution(A_DAC);
            stepB = (ushort)this.board.hardware.dacs.Resolution(B_DAC);

            valueA = this.board.hardware.dacs[A_DAC];
            valueB = this.board.hardware.dacs[B_DAC];
            
            // Fetch first Value
            this.Measure(out resA, out resB, CALIBRATIONPOINTS);

            // Loop until converged
            while (stillAdjustingA == true || stillAdjustingB == true)
            {
                // Add Step - if Result is smaller than target, add; else subtract
                if (stillAdjustingA)
                {
                    // A ushort wraps below 0 or above 65535 before the bounds check sees it.
                    if (resA > target)
                        valueA -= stepA;
                    else
                        valueA += stepA;
                }

                if (stillAdjustingB)
                {
                    if (resB > target)
                        valueB -= stepB;
                    else
                        valueB += stepB;
                }

                // Watch for DAC bounds
                if ((valueA > this.board.hardware.dacs.MaxValue(A_DAC)) || (valueA < this.board.hardware.dacs.MinValue(A_DAC)))
                    throw new System.ApplicationException("Attempting to set DAC to invalid value");

                if (valueB > this.board.hardware.dacs.MaxValue(B_DAC) || valueB < this.board.hardware.dacs.MinValue(B_DAC))
                    throw new System.ApplicationException("Error in Measure(): Attempting to set DAC to invalid value");


                // Save value of results
                tempA = resA;
                tempB = resB;

                // Write DAC
                this.board.hardware.dacs[A_DAC] = valueA;
                this.board.hardware.dacs[B_DAC] = valueB;
                // The DACs must settle before the next measurement, or it reads the old setting.
                this.board.hardware.dacs.WaitForDACSettle();
                // Measure current result
                this.Measure(out resA, out resB, CALIBRATIONPOINTS);

                // Check if correct result has been crossed - if yes redo step AGAIN!
                if ((stillAdjustingA == true) && ((tempA - target) * (resA - target) < 0.0))
                {
                    stillAdjustingA = false;
                    // If the previous setting was closer, step back to it.
                    if (Math.Abs(resA - target) > Math.Abs(tempA - target))
                    {
                        if (tempA > target)
                            valueA += stepA;
                        else
                            valueA -= stepA;
                    }
                }

                if ((stillAdjustingB == true) && ((tempB - target) * (resB - target) < 0.0))
                {
                    stillAdjustingB = false;
                    if (Math.Abs(resB - target) > Math.Abs(tempB - target))
                    {
                        if (tempB > target)
                            valueB += stepB;
                        else
                            valueB -= stepB;
                    }
                }
            }
            // One last time, because we need to end exectly on target
            this.board.hardware.dacs[A_DAC] = valueA;
            this.board.hardware.dacs[B_DAC] = valueB;
            this.board.hardware.dacs.WaitForDACSettle();
        }

        /// <summary>
        /// Single-channel form of Adjust. It measures both channels but follows only the selected
        /// one.
        /// </summary>
        public void Adjust(String DAC, bool IsChannelA, double target)
        {
            // Declare needed variables
            ushort value, step;
            double resA, resB;
            double temp, result;
            bool stillAdjusting = true;

            //Get Increment size
            step = (ushort)this.board.hardware.dacs.Resolution(DAC);

            value = this.board.hardware.dacs[DAC];
            this.Measure(out resA, out resB, CALIBRATIONPOINTS);
            result = (IsChannelA) ? resA : resB;

            // Loop until converged
            while (stillAdjusting == true)
            {
                // Add Step - if Result is smaller than target, add; else subtract
                if (result > target)
                    value -= step;
                else
                    value += step;

                // Watch for DAC bounds
                if ((value > this.board.hardware.dacs.MaxValue(DAC)) || (value < this.board.hardware.dacs.MinValue(DAC)))
                    throw new System.ApplicationException("Attempting to set DAC to invalid value");

                // Save value of results
                temp = result;

                // Write DAC
                this.board.hardware.dacs[DAC] = value;
                this.board.hardware.dacs.WaitForDACSettle();
                // Measure current result
                this.Measure(out resA, out resB, CALIBRATIONPOINTS);
                result = (IsChannelA) ? resA : resB;

                // Check if correct result has been crossed - if yes redo step AGAIN!
                if (stillAdjusting == true && (temp - target) * (result - target) < 0.0)
                {
                    stillAdjusting = false;
                    if (Math.Abs(result - target) > Math.Abs(temp - target))
                    {
                        if (temp > target)
                            value += step;
                        else
                            value -= step;
                    }
                }
            }
            // One last time, because we need to end exectly on target
            this.board.hardware.dacs[DAC] = value;
            this.board.hardware.dacs.WaitForDACSettle();
        }


        /// <summary>
        /// Unlike the two-DAC AdjustOffsets, one DAC is driven to move the average of both channel
        /// baselines.
        /// </summary>
        public void AdjustOffsets(String OffsetDAC, double baseline)
        {

            // Declare needed variables
            ushort value, step;
            double res, resA, resB, temp;

            //Get Increment size
            step = (ushort)this.board.hardware.dacs.Resolution(OffsetDAC);

            //Set to middle value
            value = (ushort)((board.hardware.dacs.MaxValue(OffsetDAC) + board.hardware.dacs.MinValue(OffsetDAC) + 1) / 2);
            board.hardware.dacs[OffsetDAC] = value;
            board.hardware.dacs.WaitForDACSettle();


            // Assign current result
            GetBaseLine(out resA, out resB, CALIBRATIONPOINTS);
            res = (resA + resB) / 2.0;

            //Loop into the right direction
            do
            {
                // Add Step - if Result is smaller than target, add; else subtract
                if (res > baseline)
                    value -= step;
                else
                    value += step;

                // Watch for DAC bounds
                if ((value > board.hardware.dacs.MaxValue(OffsetDAC)) || (value < board.hardware.dacs.MinValue(OffsetDAC)))
                    throw new System.ApplicationException("Attempting to set DAC to invalid value");

                // Save value of results
                temp = res;

                // Write DAC
                board.hardware.dacs[OffsetDAC] = value;
                board.hardware.dacs.WaitForDACSettle();

                // Measure current result
                GetBaseLine(out resA, out resB, CALIBRATIONPOINTS);
                res = (resA + resB) / 2.0;
           }
            while ((temp - baseline) * (res - baseline) >= 0.0);

            {
                if (Math.Abs(res - baseline) > Math.Abs(temp - baseline))
                {
                    if (temp > baseline)
                        value += step;
                    else
                        value -= step;
                }
            }

            // One last time, because we need to end exectly on target
            board.hardware.dacs[OffsetDAC] = value;
            board.hardware.dacs.WaitForDACSettle();
        }



        public double Calibrate()
        {
            // Initialize the Board to calibrate mode
            board.hardware.FPGA.AGAIN = 0;
            board.hardware.FPGA.BGAIN = 0;

            // Set the DACs to midscale
            board.hardware.dacs["A_FINEGAIN"] = 2048;
            board.hardware.dacs["B_FINEGAIN"] = 2048;
            board.hardware.dacs["A_FINEOFFSET"] = 2048;
            board.hardware.dacs["B_FINEOFFSET"] = 2048;
            board.hardware.dacs["A_INPUTOFFSET"] = 2048;
            board.hardware.dacs["B_INPUTOFFSET"] = 2048;
            board.hardware.dacs["A_FINEDELAY"] = 2048;
            board.hardware.dacs["B_FINEDELAY"] = 2048;

            // Clear delays and offsets
            board.hardware.FPGA.IODELAYA = 0;
            board.hardware.FPGA.IODELAYB = 0;
            board.hardware.FPGA.A_OFFSET = 0;
            board.hardware.FPGA.B_OFFSET = 0;

            // Get Phase
            return this.ReturnPhase();
        }

        /// <summary>
        /// Member function to return the relative phase between waveforms A and B
        /// </summary>
        /// <returns>Relative  phase in samples</returns>
        public double ReturnPhase()
        {
            sbyte[] wfA, wfB;
            // Calibrate mode feeds the reference, with gains at 0, to both channels.
            CollectWaveform(out wfA, out wfB, NUMBEROFPOINTS, true);
            double result = this.MeasurePhase(wfA, wfB);

            return result;
        }
        #region [Private Members]

        /// <summary>
        /// Function to generate a sine and cosine table for a given frequency and sampling rate. 
        /// </summary>
        /// <param name="Frequency">Frequency for which to generate sinetables, in Hz</param>
        /// <param name="SamplingRate">Sampling rate, in Hz</param>
        /// <param name="sine">Sine table, passed by reference</param>
        /// <param name="cosine">Cosine table, passed by reference</param>
        private void CalculateSineTable(double Frequency, double SamplingRate, ref double[] sine, ref double[] cosine)
        {
            int i;
            if (sine.Length != cosine.Length)
                throw new System.ApplicationException("Error while generating sine/cosine tables: arrays must be of equal length");

            // simple!
            for (i = 0; i < sine.Length; i++)
            {
                // Frequency is used as a period in samples. For example, with 2000 entry i = 500,
                // the angle is a quarter cycle.
                sine[i] = Math.Sin(2 * Math.PI * i / Frequency);
                cosine[i] = Math.Cos(2 * Math.PI * i / Frequency);
            }
        }

        #endregion
    }
}
