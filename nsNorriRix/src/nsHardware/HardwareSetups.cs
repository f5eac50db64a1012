/*
 * Serializable setup objects that describe signal processing: a processing setup holds followers
 * and peak detectors, and each peak detector holds an ordered array of gates with offset, length,
 * threshold and channel. Copy constructors build new nested arrays and new gate and peak detector
 * objects, and every Clone override goes through them. The gate counts treat a peak detector's
 * gates as a list whose enabled run ends at the first disabled gate, skipping null slots, while
 * the per-channel count checks every slot. The RTG and LG variants keep their extra gates and peak
 * detectors in separate fields beside the base arrays.
 */
using System;

namespace nsNorriRix.nsHardware
{
    /// <summary>
    /// One gate: a window of Length starting Offset after the previous gate's end, with a threshold
    /// and an input channel.
    /// </summary>
    [Serializable]
    public class GateSetup : ICloneable
    {
        public int Offset;
        public int Length;
        public short Threshold;
        public short ConsiderThreshold;
        public byte Channel;
        public bool Absmode;
        public bool Enable;
        public string GateName;
        public string ParentGateName;
        /// <summary>
        /// ConsiderThreshold is not assigned here and keeps its field default of 0; both names
        /// start as "NUL".
        /// </summary>
        public GateSetup()
        {
            Offset = 0;
            Length = 0;
            Threshold = 0;
            Channel = 0;
            Absmode = false;
            Enable = false;
            GateName = "NUL";
            ParentGateName = "NUL";
        }
        /// <summary>
        /// Copies every field, strings included; strings are immutable, so sharing them between
        /// copies is harmless.
        /// </summary>
        public GateSetup(GateSetup g)
        {
            Offset = g.Offset;
            Length = g.Length;
            Threshold = g.Threshold;
            ConsiderThreshold = g.ConsiderThreshold;
            Channel = g.Channel;
            Absmode = g.Absmode;
            Enable = g.Enable;
            GateName = g.GateName;
            ParentGateName = g.ParentGateName;
        }
        /// <summary>
        /// Virtual so that derived gates return their own type through their copy constructors.
        /// </summary>
        public virtual object Clone()
        {
            return new GateSetup(this);
        }
    }

    /// <summary>
    /// Adds three double thresholds, all 0.0 by default, on top of the base gate fields.
    /// </summary>
    [Serializable]
    public class RTG_GateSetup : GateSetup
    {
        public double ThresholdA;
        public double ThresholdB;
        public double ThresholdC;

        public RTG_GateSetup()
        {
            ThresholdA = 0.0;
            ThresholdB = 0.0;
            ThresholdC = 0.0;
        }
        public RTG_GateSetup(RTG_GateSetup g)
            : base(g)
        {
            ThresholdA = g.ThresholdA;
            ThresholdB = g.ThresholdB;
            ThresholdC = g.ThresholdC;
        }
        public override object Clone()
        {
            return new RTG_GateSetup(this);
        }
    }

    /// <summary>
    /// The gates of one peak detector, in chain order.
    /// </summary>
    [Serializable]
    public class PeakDetectorSetup : ICloneable
    {
        public eReference Reference;
        public GateSetup[] Gates;
        /// <summary>
        /// Not computed here; the copy constructor does not carry it over, so a copy starts at 0.
        /// </summary>
        public int cachedNumberOfEnabledGates;

        public PeakDetectorSetup()
        {
            Reference = eReference.Absolute;
            // An empty array makes every gate count and EndingOffset return 0.
            Gates = new GateSetup[0];
        }

        public PeakDetectorSetup(int NumGates)
        {
            Reference = eReference.Absolute;
            // All slots start null; the counts skip null slots until gates are assigned.
            Gates = new GateSetup[NumGates];
        }

        public PeakDetectorSetup(PeakDetectorSetup p)
        {
            Reference = p.Reference;
            // Must not copy references
            Gates = new GateSetup[p.Gates.Length];
            // Each non-null gate becomes a new GateSetup built by its copy constructor, so the
            // copy shares no gate object with the source; null slots stay null.
            for (int c = 0; c < p.Gates.Length; c++)
            {
                if (p.Gates[c] != null)
                    Gates[c] = new GateSetup(p.Gates[c]);
                else
                    Gates[c] = null;
            }

        }
        public int NumberOfEnabledGates
        {
            get
            {
                // Counts the leading run of enabled gates: nulls are skipped and the first
                // disabled gate stops the count, so later enabled gates are ignored. For example,
                // [enabled, null, enabled, disabled, enabled] gives 2.
                int NumberOfGates = 0;
                for (int i = 0; i < Gates.Length; i++)
                {
                    if (Gates[i] == null)
                        continue;
                    if (!Gates[i].Enable)
                        break;
                    ++NumberOfGates;
                }
                return NumberOfGates;
            }
        }

        public int EndingOffset
        {
            get
            {
                // Because the count comes from the leading enabled run, the loop sums exactly
                // those gates and stops before the first disabled one; with no enabled gates it
                // returns 0 without reading Gates.
                int NumGates = NumberOfEnabledGates;
                int offset = 0;
                for (int i = 0; NumGates > 0; ++i)
                {
                    // Offsets chain, each gate adding its own offset plus its length after the
                    // previous one. For example, gates (Offset 10, Length 20) and (5, 30) end at
                    // 10+20+5+30 = 65. Null slots are skipped, as NumberOfEnabledGates skips them.
                    if (Gates[i] == null)
                        continue;
                    offset += Gates[i].Offset + Gates[i].Length;
                    --NumGates;
                }
                return offset;
            }
        }

        public virtual object Clone()
        {
            return new PeakDetectorSetup(this);
        }
    }

    /// <summary>
    /// A peak detector with one extra RTG gate kept outside the Gates array; the default
    /// constructor leaves Gates empty.
    /// </summary>
    [Serializable]
    public class RTG_PeakDetectorSetup : PeakDetectorSetup
    {
        public RTG_GateSetup RTGGate;

        public RTG_PeakDetectorSetup()
        {
            RTGGate = new RTG_GateSetup();
        }

        public RTG_PeakDetectorSetup(RTG_PeakDetectorSetup p)
            : base(p)
        {
            // The source's RTGGate must be non-null, since its fields are read to build the new
            // gate.
            RTGGate = new RTG_GateSetup(p.RTGGate);
        }

        public override object Clone()
        {
            return new RTG_PeakDetectorSetup(this);
        }

    }

    /// <summary>
    /// Top-level setup: followers, peak detectors, a negative offset delay and an enable flag.
    /// </summary>
    [Serializable]
    public class ProcessingSetup : ICloneable
    {
        public FollowerSetup[] Followers;
        public PeakDetectorSetup[] PeakDetectors;
        public short NegativeOffsetDelay;
        public bool Enable;

        public ProcessingSetup()
        {
            Followers = new FollowerSetup[0];
            PeakDetectors = new PeakDetectorSetup[0];
            NegativeOffsetDelay = 0;
            Enable = false;
        }

        public ProcessingSetup(int NumFollowers, int NumPeakDetectors, int NumGates)
        {
            // Every follower and peak detector is created here, so the counting members can index
            // them without null checks; each peak detector gets NumGates null gate slots.
            Followers = new FollowerSetup[NumFollowers];
            for (int f = 0; f < NumFollowers; ++f)
                Followers[f] = new FollowerSetup();
            PeakDetectors = new PeakDetectorSetup[NumPeakDetectors];
            for (int p = 0; p < NumPeakDetectors; ++p)
                PeakDetectors[p] = new PeakDetectorSetup(NumGates);
            NegativeOffsetDelay = 0;
            Enable = false;
        }

        public ProcessingSetup(ProcessingSetup s)
        {
            // Each peak detector is rebuilt through the PeakDetectorSetup copy constructor, which
            // makes new gate objects.
            Followers = new FollowerSetup[s.Followers.Length];
            for (int f = 0; f < s.Followers.Length; ++f)
                Followers[f] = new FollowerSetup(s.Followers[f]);
            PeakDetectors = new PeakDetectorSetup[s.PeakDetectors.Length];
            for (int p = 0; p < s.PeakDetectors.Length; ++p)
                PeakDetectors[p] = new PeakDetectorSetup(s.PeakDetectors[p]);
            NegativeOffsetDelay = s.NegativeOffsetDelay;
            Enable = s.Enable;
        }

        public virtual int NumberOfTotalGates
        {
            get
            {
                // Same rule as NumberOfEnabledGates, summed over peak detectors. For example,
                // gates [enabled, enabled, disabled, enabled] and [null, enabled] give 2 + 1 = 3.
                int numberGates = 0;
                for (int p = 0; p < PeakDetectors.Length; ++p) // loop over all PDs
                    for (int i = 0; i < PeakDetectors[p].Gates.Length; ++i) // loop over all gates
                    {
                        if (PeakDetectors[p].Gates[i] == null)
                            continue;
                        if (!PeakDetectors[p].Gates[i].Enable)
                            break;
                        ++numberGates;
                    }
                return numberGates;
            }
        }

        public virtual int NumberOfGatesOnChannel(int Channel)
        {
            // Unlike NumberOfTotalGates, a disabled gate is skipped rather than ending the scan,
            // so every enabled gate on the channel counts. For [enabled ch1, disabled, enabled
            // ch1] on channel 1 this gives 2, where NumberOfTotalGates gives 1.
            int numberGates = 0;
            for (int p = 0; p < PeakDetectors.Length; ++p) // loop over all PDs
                for (int i = 0; i < PeakDetectors[p].Gates.Length; ++i) // loop over all gates
                {
                    if (PeakDetectors[p].Gates[i] == null)
                        continue;
                    if (!PeakDetectors[p].Gates[i].Enable)
                        continue;
                    if (PeakDetectors[p].Gates[i].Channel != Channel)
                        continue;
                    ++numberGates;
                }
            return numberGates;
        }


        /// <summary>
        /// Get the cached nr of active gates. Will only give the right
        ///  answer if it has been calculated after the last change
        ///  to the processing setup. 
        /// </summary>
        public virtual int cachedNumberOfGatesOnChannel()
        {
            // Sums the stored per-peak-detector values without recounting, over all peak detectors
            // regardless of channel.
            int numberGates = 0;
            for (int p = 0; p < PeakDetectors.Length; ++p)
                numberGates += PeakDetectors[p].cachedNumberOfEnabledGates;
            return numberGates;
        }

        public virtual object Clone()
        {
            return new ProcessingSetup(this);
        }
    }

    /// <summary>
    /// The RTG peak detectors are kept apart from PeakDetectors, so the inherited gate counts do
    /// not include them.
    /// </summary>
    [Serializable]
    public class RTG_ProcessingSetup : ProcessingSetup
    {
        public RTG_PeakDetectorSetup[] RTG_PeakDetectors;

        public RTG_ProcessingSetup(int NumFollowers, int NumPeakDetectors, int NumGates, int NumRTG)
            : base(NumFollowers, NumPeakDetectors, NumGates)
        {
            // Each entry gets a fresh RTG gate and an empty Gates array.
            RTG_PeakDetectors = new RTG_PeakDetectorSetup[NumRTG];
            for (int r = 0; r < RTG_PeakDetectors.Length; ++r)
                RTG_PeakDetectors[r] = new RTG_PeakDetectorSetup();
        }

        public RTG_ProcessingSetup(RTG_ProcessingSetup s)
            : base(s)
        {
            RTG_PeakDetectors = new RTG_PeakDetectorSetup[s.RTG_PeakDetectors.Length];
            // Null entries stay null in the copy; every other entry is copied through its own copy
            // constructor.
            for (int r = 0; r < RTG_PeakDetectors.Length; ++r)
                RTG_PeakDetectors[r] = s.RTG_PeakDetectors[r] != null ? new RTG_PeakDetectorSetup(s.RTG_PeakDetectors[r]) : null;
        }

        public override object Clone()
        {
            return new RTG_ProcessingSetup(this);
        }

    }

    /// <summary>
    /// A linear gate: a gate whose threshold counter steps by increment, optionally gated by the
    /// encoder.
    /// </summary>
    [Serializable]
    public class LG_GateSetup : GateSetup
    {
        /// <summary>
        /// Both fields keep their defaults of 0 and false unless set.
        /// </summary>
        public uint increment;
        public bool encoderLogic;

        public LG_GateSetup()
        {
        }

        public LG_GateSetup(LG_GateSetup g)
            : base(g)
        {
            increment = g.increment;
            encoderLogic = g.encoderLogic;
        }
    }

    [Serializable]
    public class LG_PeakDetectorSetup : PeakDetectorSetup
    {
        /// <summary>
        /// The linear gate sits outside the Gates array, and the default constructor leaves Gates
        /// empty.
        /// </summary>
        public LG_GateSetup LinearGate;

        public LG_PeakDetectorSetup()
        {
            LinearGate = new LG_GateSetup();
        }

        public LG_PeakDetectorSetup(LG_PeakDetectorSetup p)
            : base(p)
        {
            LinearGate = new LG_GateSetup(p.LinearGate);
        }
    }

    /// <summary>
    /// A processing setup with one linear-gate peak detector per special-purpose peak detector of
    /// the board.
    /// </summary>
    [Serializable]
    public class LG_ProcessingSetup : ProcessingSetup
    {
        public LG_PeakDetectorSetup[] LG_PeakDetector;

        public LG_ProcessingSetup(int NumFollowers, int NumPeakDetectors, int NumGates, int NumSPPeakDetectors)
            : base(NumFollowers, NumPeakDetectors, NumGates)
        {
            // Each linear-gate peak detector starts with a fresh default LG_GateSetup.
            LG_PeakDetector = new LG_PeakDetectorSetup[NumSPPeakDetectors];
            for (int l = 0; l < LG_PeakDetector.Length; ++l)
                LG_PeakDetector[l] = new LG_PeakDetectorSetup();
        }

        public LG_ProcessingSetup(LG_ProcessingSetup s)
            : base(s)
        {
            // No null check here: every source entry and its LinearGate must be non-null, or the
            // copy constructor throws.
            LG_PeakDetector = new LG_PeakDetectorSetup[s.LG_PeakDetector.Length];
            for (int l = 0; l < LG_PeakDetector.Length; ++l)
                LG_PeakDetector[l] = new LG_PeakDetectorSetup(s.LG_PeakDetector[l]);
        }

        public override int NumberOfTotalGates
        {
            get
            {
                // Adds one for each enabled linear gate, with no leading-run rule. For example, 3
                // base gates plus linear gates [enabled, disabled, enabled] give 5.
                int numberGates = base.NumberOfTotalGates;
                for (int l = 0; l < LG_PeakDetector.Length; ++l)
                    if (LG_PeakDetector[l].LinearGate.Enable)
                        ++numberGates;
                return numberGates;
            }
        }

        public override int NumberOfGatesOnChannel(int Channel)
        {
            // A linear gate counts only if it is enabled and on the requested channel, added to
            // the base count from PeakDetectors.
            int numberGates = base.NumberOfGatesOnChannel(Channel);
            for (int l = 0; l < LG_PeakDetector.Length; ++l)
                if (LG_PeakDetector[l].LinearGate.Enable && LG_PeakDetector[l].LinearGate.Channel == Channel)
                    ++numberGates;
            return numberGates;
        }
    }
}
