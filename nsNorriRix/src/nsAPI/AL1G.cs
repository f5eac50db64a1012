/*
 * Wraps one hardware board and converts API acquisition settings into hardware settings, then
 * converts the board's results back into API results. CollectAcquisition and StartCollection store
 * the settings in m_AP, build m_APHW through AP_To_HW, and then assign gates to hardware peak
 * detectors in SetupPeakDetectors before the board is started. SetParamsFromGateTree also writes
 * the computed acquisition timing back into m_AP. AcqResultFromHW later reads that timing and the
 * gate tree in master. Averaged results skip that path and go through software peak detection on
 * SWGateTree. CollectFreeRunning reuses the m_APHW built by StartCollection.
 */
using System;
using nsNorriRix.nsHardware;

namespace nsNorriRix.nsAPI {
  public class AL1G : IALAPI {
    /// <summary>
    /// Targets board number 0.
    /// </summary>
    public AL1G() : this(0) {}

    /// <summary>
    /// Rates passed to the rate helpers are compared against this value. Divisors and capability
    /// rates are derived from it as BaseRate / (divisor + 1).
    /// </summary>
    protected const int BaseRate = 1000;
    public nsHardware.nsAL1G.AL1G board;
    protected nsHardware.AcqParams_AL1G m_APHW;
    protected AcqParams_AL1G m_AP;
    /// <summary>
    /// The gate tree used for software peak detection on averaged results.
    /// </summary>
    protected GateNode SWGateTree;
    protected bool mFollowerEdgeRising;
    /// <summary>
    /// Set to 2 when the acquisition window is padded two samples before the tree start, and to 0
    /// otherwise.
    /// </summary>
    protected int SampleOffset;
    /// <summary>
    /// Makes a second CollectAcquisition call fail while one is running. Success, either error path
    /// and StopCollection all clear it.
    /// </summary>
    protected bool Collecting;
    /// <summary>
    /// Replaced by the current gate tree in SetupPeakDetectors. AcqResultFromHW reads its
    /// followers, so it must still match the settings the data was collected with.
    /// </summary>
    protected GateNode master = new GateNode();
    /// <summary>
    /// Copied into every hardware parameter set built by AP_To_HW.
    /// </summary>
    bool _UpdateDigitalIO = true;

    /// <summary>
    /// The virtual CreateObjects runs here, so an override takes effect before the derived
    /// constructor body runs.
    /// </summary>
    public AL1G(int boardnumber) {
      CreateObjects(boardnumber);
    }

    /// <summary>
    /// The board must exist before the hardware parameter object, which is bound to it. Derived
    /// classes override this to choose a different board.
    /// </summary>
    protected virtual void CreateObjects(int boardnumber) {
      board = new nsHardware.nsAL1G.AL1G(boardnumber);
      m_APHW = new nsHardware.AcqParams_AL1G(board);
      m_AP = new AcqParams_AL1G();
    }

    #region LORBERIOApi implimentation

    public string BoardType { get { return board.BoardType; } }

    public int SerialNumber {
      get => board.SerialNumber;
    }

    public int FPGAVersion {
      get => board.FPGAVersion;
    }

    public int OEMNumber {
      get => board.OEMNumber;
    }

    public int subVendorID { get => board.subVendorID; }

    public int subSystemID { get => board.subSystemID; }

    /// <summary>
    /// Takes the second comma-separated part of the full version name. The name needs at least one
    /// comma, or the index fails.
    /// </summary>
    public string Diagnostics {
      get {
        string ret = BoardType + " API Diagnostics\n";
        ret += "------------------\n";
        Version version = new Version();
        string[] test = version.FullName().Split(new char[]{','}, 4);
        ret += string.Format("LORBERIO_API{0}\n\n", test[1]);
        ret += board.Diagnostics;
        return ret;
      }
    }

    public string DiagnosticsBurnin { get { return board.DiagnosticsBurnIn; } }
    public string DumpFPGARegs { get { return board.DumpFPGARegs(); } }
    public Capabilities GetCapabilities { get { return MakeCaps(); } }
    public virtual int BitsPerSample => 8;

    /// <summary>
    /// For example, 250 gives 1000 / 250 - 1 = 3. Rates of 2000 and 4000 give -0.5 and -0.75, which
    /// truncate to divisor 0, and interpolation then supplies the higher rate.
    /// </summary>
    protected int GetSampRateDivisor(double sr) {
      return (int) ((BaseRate / sr) - 1.0);
    }

    /// <summary>
    /// Whole multiple of BaseRate above it, so 4000 gives 4, 2000 gives 2, and any rate up to 1000
    /// gives 1.
    /// </summary>
    protected int GetInterpolationRate(double sr) {
      int Interpolation = 1;
      if (sr > BaseRate)
        Interpolation = (int) (sr / BaseRate);
      return Interpolation;
    }

    /// <summary>
    /// Inverse of GetSampRateDivisor, for example d = 3 gives 250.
    /// </summary>
    protected double GetSampRate(int d) {
      return (double) BaseRate / (d + 1);
    }

    /// <summary>
    /// Lists 258 rates: the two interpolated ones first, then 1000 / (i + 1) for i from 0 to 255,
    /// running from 1000 down to about 3.9. There is one channel with a single Direct mode, without
    /// TGC or AC coupling.
    /// </summary>
    protected virtual Capabilities MakeCaps() {
      Capabilities Cap = new Capabilities();
      Cap.SampleRates = new Frequency[2 + 256];
      Cap.SampleRates[0] = new Frequency(4000.0);
      Cap.SampleRates[1] = new Frequency(2000.0);
      for (int i = 0; i < 256; i++)
        Cap.SampleRates[2 + i] = new Frequency((double) BaseRate / (i + 1));

      string[] FA_Refs = { "ABS" };
      GateCapabilities FA = new GateCapabilities("FA", 2, FA_Refs);
      string[] FB_Refs = { "ABS", "FA" };
      GateCapabilities FB = new GateCapabilities("FB", 2, FB_Refs);
      string[] _DAT_Refs = { "ABS", "FA", "FB" };
      GateCapabilities _DAT = new GateCapabilities("DAT", 200, _DAT_Refs);
      GateCapabilities[] _gates = { FA, FB, _DAT };
      Cap.Channels = new ChanCaps[1];
      Cap.Channels[0] = new ChanCaps();
      Cap.Channels[0].Mode = new ChanModes[1];
      Cap.Channels[0].Mode[0] = new ChanModes();
      Cap.Channels[0].Mode[0].Name = "Direct";
      Cap.Channels[0].Mode[0].TGC = false;
      Cap.Channels[0].Mode[0].ACCoupled = false;
      Cap.Channels[0].GateCaps = _gates;
      Cap.Channels[0].TGCCaps = new TGCcaps();
      Cap.Channels[0].TGCCaps.TimeIncrement = new Time(0);
      return Cap;
    }

    public int EncData { get => board.hardware.FPGA.ENCDATA; }

    /// <summary>
    /// Factory hook, so a derived class can supply its own hardware parameter subtype.
    /// </summary>
    protected virtual nsHardware.AcqParams_AL1G BuildHWParam() {
      return new nsHardware.AcqParams_AL1G(board);
    }

    /// <summary>
    /// The gate window is computed first. Note that SetParamsFromGateTree writes its timing into
    /// m_AP, not into ap, and the callers pass m_AP itself.
    /// </summary>
    protected virtual nsHardware.AcqParams_AL1G AP_To_HW(AcqParams_AL1G ap) {
      nsHardware.AcqParams_AL1G HWParam = BuildHWParam();
      SetParamsFromGateTree(HWParam, ap);
      HWParam.Processing.Enable = true;
      HWParam.BNCThreshold = board.CalcBNCTriggerRange((int) ap.BNCThreshold.mV);
      HWParam.SampleRateDivisor = GetSampRateDivisor(ap.SampleRate.MHz);
      HWParam.InterpolationFactor = GetInterpolationRate(ap.SampleRate.MHz);
      HWParam.TriggerPol = ap.TriggerPol;
      HWParam.TriggerMode = (nsHardware.eTriggerMode)ap.TriggerMode;
      HWParam.EncTrigger.Mode = (nsHardware.eEncoderMode)ap.EncTrigger.Mode;
      HWParam.AdvancedTriggerValue = ap.AdvancedTriggerValue;
      HWParam.EncTrigger.DigitalIO = ap.EncTrigger.DigitalIO;
      HWParam.EncTrigger.DigitalIO_Dir0 = ap.EncTrigger.DigitalIO_Dir0;
      HWParam.EncTrigger.DigitalIO_Dir1 = ap.EncTrigger.DigitalIO_Dir1;
      HWParam.EncTrigger.UpdateDigitalIO = _UpdateDigitalIO;
      HWParam.EncTrigger.Increment = ap.EncTrigger.Increment;
      HWParam.EncTrigger.LowerLimitPosition = ap.EncTrigger.LowerLimitPosition;
      HWParam.EncTrigger.Select = ap.EncTrigger.Select;
      HWParam.EncTrigger.UpperLimitPosition = ap.EncTrigger.UpperLimitPosition;
      HWParam.EncTrigger.ClearCounters = ap.EncTrigger.ClearCounters;
      HWParam.MultiTriggerCount = ap.MultiTriggerCount;
      // Holdoff in microseconds is scaled by 62.5, so 2 us becomes 125.
      HWParam.MultiTriggerHoldoff = (int) (ap.MultiTriggerHoldoff.us * 62.5);
      // Each channel overwrites the same board-wide fields, so the last channel's values stand. An
      // input range other than 1000, 500, 250 or 125 mV leaves the range as it was built.
      for (int i = 0; i < ap.ChanParams.Length; i++) {
        ChanParams_AL1G p = (ChanParams_AL1G) ap.ChanParams[i];
        switch ((int) p.InputRange.mV) {
        case 1000: HWParam.InputRange = nsHardware.eInputRange_AL1G.IR_1000; break;
        case 500: HWParam.InputRange = nsHardware.eInputRange_AL1G.IR_500; break;
        case 250: HWParam.InputRange = nsHardware.eInputRange_AL1G.IR_250; break;
        case 125: HWParam.InputRange = nsHardware.eInputRange_AL1G.IR_125; break;
        }

        HWParam.ADOffset = p.ADOffset;
        HWParam.SignalThreshold = board.CalcThresholdTriggerRange((int)p.SignalThreshold.mV, p.InputRange.mV);
      }
      return HWParam;
    }

    /// <summary>
    /// Turns the gate tree's extent and the master gate into a hardware window in samples.
    /// Microseconds times MHz gives samples, so 10 us at 100 MHz is 1000.
    /// </summary>
    protected virtual void SetParamsFromGateTree(nsHardware.AcqParams_AL1G apHW, AcqParams_AL1G ap) {
      double WFMin = double.MaxValue;
      double WFMax = 0;

      double GateAcqStart = ap.GateTree.Start.us;
      double GateAcqLength = ap.GateTree.Length.us;

      double minStart, maxEnd;

      try {
        minStart = 0;
        maxEnd = 0;
        GateNode g = ap.GateTree;
        // A tree with children is bounded by its whole extent. Otherwise the master gate alone
        // bounds it.
        if (g.Children.Length > 0) {
          Time min = g.TreeStart;
          minStart = min.us;
          maxEnd = g.TreeEnd.us;
        }
        else {
          minStart = g.Start.us;
          maxEnd = g.Start.us + g.Length.us;
        }

        if (maxEnd > WFMax)
          WFMax = maxEnd;
        if (minStart < WFMin)
          WFMin = minStart;

      } catch { }
      // Keeps the window at least 1 us long.
      if (WFMax <= WFMin) WFMax = WFMin + 1;

      int AcqStartPoint = (int) (WFMin * ap.SampleRate.MHz);
      int AcqEndPoint = (int) (WFMax * ap.SampleRate.MHz);
      int GateAcqStartPoint = (int) (GateAcqStart * ap.SampleRate.MHz);
      int GateAcqEndPoint = GateAcqStartPoint + (int) (GateAcqLength * ap.SampleRate.MHz);
      // When averaging, the gate window grows to cover the whole tree, so the full span is
      // captured for software processing.
      if (ap.NumberOfResultsToAverage > 0) {
        GateAcqStartPoint = Math.Min(AcqStartPoint, GateAcqStartPoint);
        GateAcqEndPoint = Math.Max(AcqEndPoint, GateAcqEndPoint);
      }

      // If the tree starts at least 2 samples before the master gate, acquisition starts at the
      // gate and the waveform offset is 0. Otherwise acquisition starts 2 samples before the tree
      // start. For example, tree start 1000 and gate start 1000 give AcqStart 998 and
      // WaveformStart 2, so the waveform still begins at sample 1000.
      if (AcqStartPoint - GateAcqStartPoint >= 2) {
        apHW.AcqStart = GateAcqStartPoint;
        apHW.WaveformStart = 0;
        m_AP.AcqStart = new Time(apHW.AcqStart / ap.SampleRate.MHz);
        m_AP.WaveformStart = m_AP.AcqStart;
        m_AP.WaveformStart_Samples = apHW.AcqStart;
        SampleOffset = 0;
      }
      else {
        apHW.AcqStart = AcqStartPoint;
        apHW.WaveformStart = GateAcqStartPoint - AcqStartPoint;
        apHW.AcqStart -= 2;
        apHW.WaveformStart += 2;
        m_AP.AcqStart = new Time(apHW.AcqStart / ap.SampleRate.MHz);
        m_AP.WaveformStart = new Time(((double) apHW.AcqStart + apHW.WaveformStart) / ap.SampleRate.MHz);
        m_AP.WaveformStart_Samples = apHW.AcqStart + apHW.WaveformStart;
        SampleOffset = 2;
      }
      m_AP.AcqStart_Samples = apHW.AcqStart;

      // Runs from the hardware start to the later end point, plus 2 samples. Continuing the
      // example, ends of 1500 and 1200 give 1500 - 998 + 2 = 504.
      if (AcqEndPoint > GateAcqEndPoint)
        apHW.AcqLength = AcqEndPoint - apHW.AcqStart;
      else
        apHW.AcqLength = GateAcqEndPoint - apHW.AcqStart;
      apHW.AcqLength += 2;
      if (apHW.WaveformStart < 0)
        apHW.WaveformStart = 0;

      // With averaging, the waveform is the whole acquisition without the 2-sample pad. Otherwise
      // it is only the master gate's length.
      if (ap.NumberOfResultsToAverage > 0) {
        apHW.WaveformLength = apHW.AcqLength - 2;
      }
      else {
        apHW.WaveformLength = (int) (GateAcqLength * ap.SampleRate.MHz);
      }
    }

    /// <summary>
    /// Reference 0 to 4 maps to Absolute or FSF1 to FSF4, and any other value falls back to
    /// Absolute. Detectors are scanned in order. An empty detector is claimed with this reference.
    /// A detector with the same reference is reused only if it has a free slot and its last ending
    /// offset plus 2 lies before start. In that case start becomes relative to that end, so
    /// EndingOffset 100 and start 150 give 50. If none fits, it throws.
    /// </summary>
    PeakDetectorSetup GetAvailablePeakDetector(ref int start, byte reference) {
      PeakDetectorSetup pd;
      int gates = 0;
      for (int i = 0; i < m_APHW.Processing.PeakDetectors.Length; i++) {
        pd = m_APHW.Processing.PeakDetectors[i];
        gates = pd.NumberOfEnabledGates;
        eReference r;
        switch (reference) {
	        default:
	        case 0: r = eReference.Absolute; break;
	        case 1: r = eReference.FSF1; break;
	        case 2: r = eReference.FSF2; break;
	        case 3: r = eReference.FSF3; break;
	        case 4: r = eReference.FSF4; break;
        }
        if (gates == 0) {
          pd.Reference = r;
          return pd;
        }
        else {
          if (pd.Reference == r) {
            if (pd.EndingOffset + 2 < start) {
              if (gates < pd.Gates.Length) {
                start -= pd.EndingOffset;
                return pd;
              }
            }
          }
        }
      }
      throw new exAPI("Can't set up peak detectors");
    }

    /// <summary>
    /// Hook for derived boards. Gates it marks are handed to SetupSpecialGate instead of a peak
    /// detector.
    /// </summary>
    protected virtual bool IsSpecialGate(GateNode gate) { return false; }

    protected virtual void SetupSpecialGate(nsHardware.AcqParams_AL1G ap, GateNode gate, int offset) {}

    /// <summary>
    /// Needs m_AP and m_APHW from AP_To_HW. It fills the follower slots, then places absolute gates
    /// and then each follower's gates on detectors, and finally extends the acquisition length to
    /// cover them.
    /// </summary>
    void SetupPeakDetectors() {
      string name = "";
      master = m_AP.GateTree;
      // Master gate start in samples, measured from the hardware acquisition start. With the
      // example above, 1000 - 998 = 2.
      int hwoffset = (int) ((master.Start.us * m_AP.SampleRate.MHz) - m_APHW.AcqStart);

      GateNode[] followers = master.Followers;
      // Slot i takes master follower i, and any extra slots are disabled. Followers under ABS get
      // hwoffset and Reference 1. Other followers are relative and get Reference 0. An exception
      // while filling a slot leaves that slot partly set, without stopping the setup.
      for (int i = 0; i < m_APHW.Processing.Followers.Length; i++) {
        FollowerSetup f = m_APHW.Processing.Followers[i];
        if (i < followers.Length) {
          GateNode follow = followers[i];
          try {
            string parent = master.Parent(followers[i].ID);
            int abs;
            if (parent == "ABS") {
              abs = hwoffset;
              f.Reference = 1;
            }
            else {
              abs = 0;
              f.Reference = 0;
            }

            f.Offset = (int) (follow.Start.us * m_AP.SampleRate.MHz) + abs;
            f.Length = (int) (follow.Length.us * m_AP.SampleRate.MHz);
            // Thresholds are fractions scaled by 32768, so 0.5 becomes 16384.
            f.Threshold = (short) (follow.Threshold * 32768.0);
            f.Channel = (byte) follow.Channel;
            f.AbsValue = follow.RectifyPeakData;
            f.Enable = true;
            f.PosThresCross = follow.Mode == eEdgeMode.Rising;
            f.GateName = followers[i].ID;
            f.ParentName = parent;
          }
          catch { }
        }
        else {
          f.Enable = false;
        }
      }

      m_APHW.Processing.PeakDetectors.Initialize();
      PeakDetectorSetup pdes;

      // offset is the amount time before the acq start that we need to start checking pk data.
      int negdelay = 0;

      // Finds the most negative start, in samples, among the leaf gates under the followers.
      for (int k = 0; k < followers.Length; k++) {
        string nm = followers[k].ID;
        GateNode[] gs = master.Gate(nm).Children;
        for (int h = 0; h < gs.Length; h++) {
          if (gs[h].Children.Length == 0) {
            int g = (int) (gs[h].Start.us * m_AP.SampleRate.MHz);
            if (g < negdelay)
              negdelay = g;
          }
        }
      }

      // Turns that start into a positive delay added to every gate start. A minimum of -30 gives
      // 32, and no negative start gives 2.
      negdelay = 2 - negdelay;
      m_APHW.Processing.NegativeOffsetDelay = (short) negdelay;
      // Leaf gates directly under the master go to Absolute detectors, offset by hwoffset and the
      // delay. Gates that have children are skipped. Any failure is reported with the gate name
      // reached last.
      try {
        GateNode[] Gates = master.Children;
        for (int i = 0; i < Gates.Length; i++) {
          if (!IsSpecialGate(Gates[i])) {
            if (Gates[i].Children.Length == 0) {
              name = Gates[i].ID;
              int startint = (int) (Gates[i].Start.us * m_AP.SampleRate.MHz) + hwoffset + negdelay;
              pdes = GetAvailablePeakDetector(ref startint, 0);
              int e = pdes.NumberOfEnabledGates;
              if (pdes.Gates[e] == null)
                pdes.Gates[e] = new GateSetup();
              pdes.Gates[e].Offset = startint;
              pdes.Gates[e].Length = (int) (Gates[i].Length.us * m_AP.SampleRate.MHz);
              pdes.Gates[e].Threshold = (short) (Gates[i].Threshold * 32768.0);
              pdes.Gates[e].ConsiderThreshold = (short) (Gates[i].ConsiderThreshold * 32768.0);
              pdes.Gates[e].GateName = Gates[i].ID;
              pdes.Gates[e].ParentGateName = "ABS";
              pdes.Gates[e].Channel = (byte) Gates[i].Channel;
              pdes.Gates[e].Enable = true;
              pdes.Gates[e].Absmode = Gates[i].RectifyPeakData;
            }
          }
          else {
            int starter = (int) (Gates[i].Start.us * m_AP.SampleRate.MHz) + hwoffset + negdelay;
            SetupSpecialGate(m_APHW, Gates[i], starter);
          }
        }
      }
      catch {
        throw new exAPI("Can't find a peak detector to run gate " + name);
      }
      // Leaf gates under follower k go to detector reference k + 1, so follower 0 uses FSF1. Their
      // starts leave out hwoffset because they are relative to the follower, while special gates
      // still add it.
      for (int k = 0; k < followers.Length; k++) {
        string nm = followers[k].ID;
        GateNode[] gs = master.Gate(nm).Children;
        try {
          if (gs.Length > 0) {
            for (int h = 0; h < gs.Length; h++) {
              if (!IsSpecialGate(gs[h])) {
                if (gs[h].Children.Length == 0) {
                  name = gs[h].ID;
                  int startint = (int) (gs[h].Start.us * m_AP.SampleRate.MHz) + negdelay;
                  pdes = GetAvailablePeakDetector(ref startint, (byte) (k + 1));
                  int e = pdes.NumberOfEnabledGates;
                  if (pdes.Gates[e] == null)
                    pdes.Gates[e] = new GateSetup();
                  pdes.Gates[e].Offset = startint;
                  pdes.Gates[e].Length = (int) (gs[h].Length.us * m_AP.SampleRate.MHz);
                  pdes.Gates[e].Threshold = (short) (gs[h].Threshold * 32768.0);
                  pdes.Gates[e].ConsiderThreshold = (short) (gs[h].ConsiderThreshold * 32768.0);
                  pdes.Gates[e].GateName = gs[h].ID;
                  pdes.Gates[e].ParentGateName = nm;
                  pdes.Gates[e].Channel = (byte) gs[h].Channel;
                  pdes.Gates[e].Enable = true;
                  pdes.Gates[e].Absmode = gs[h].RectifyPeakData;
                }
              }
              else {
                int starter = (int) (gs[h].Start.us * m_AP.SampleRate.MHz) + hwoffset + negdelay;
                SetupSpecialGate(m_APHW, gs[h], starter);
              }
            }
          }
        }
        catch {
          throw new exAPI("Can't find a peak detector to run gate " + name);
        }
      }
      ValidatePeakDetectors(m_APHW);
    }

    /// <summary>
    /// Makes AcqLength reach the furthest gate end. Follower-referenced gates also add their
    /// follower's offset and length. For example, a gate at 50 of length 100 under a follower at
    /// 300 of length 200 gives 650, which raises an AcqLength of 504 to 650.
    /// </summary>
    private void ValidatePeakDetectors(nsHardware.AcqParams_AL1G ap) {
      PeakDetectorSetup[] pd = ap.Processing.PeakDetectors;
      FollowerSetup[] f = ap.Processing.Followers;
      int maxsamp = 0;
      for (int i = 0; i < pd.Length; i++) {
        int refIndex = -1;
        switch (pd[i].Reference) {
        case eReference.FSF1: refIndex = 0; break;
        case eReference.FSF2: refIndex = 1; break;
        case eReference.FSF3: refIndex = 2; break;
        case eReference.FSF4: refIndex = 3; break;
        }
        for (int j = 0; j < pd[i].NumberOfEnabledGates; j++) {
          int test = pd[i].Gates[j].Length + pd[i].Gates[j].Offset;
          if (refIndex >= 0) {
            test += f[refIndex].Offset + f[refIndex].Length;
          }
          if (test > maxsamp)
            maxsamp = test;
        }
      }
      if (maxsamp > ap.AcqLength)
        ap.AcqLength = maxsamp;
    }

    public void EncTrigMultiShotStart() {
      board.EncTriggerScanLineStart();
    }

    /// <summary>
    /// Reflects any extension made by ValidatePeakDetectors.
    /// </summary>
    public int FullWFDownloadLength => m_APHW.AcqLength;

    public bool RisingEdgeMode {
      get { return mFollowerEdgeRising; }
      set { mFollowerEdgeRising = value; }
    }

    /// <summary>
    /// Factory hook for derived result types. The base version ignores rHW.
    /// </summary>
    protected virtual AcqResult BuildAcqResult(Result rHW, AcqParams_AL1G ap) {
      return new AcqResult(ap);
    }

    /// <summary>
    /// Copies the status and waveforms, then adds one result per enabled follower, followed by one
    /// result per hardware gate. refOffset, taken from m_AP.AcqStart, converts hardware sample
    /// positions back to positions on the full time axis.
    /// </summary>
    protected virtual AcqResult AcqResultFromHW(Result rHW) {
      AcqResult r = BuildAcqResult(rHW, m_AP);
      nsHardware.AcqParams ap = (nsHardware.AcqParams)rHW.ap;
      r.Status = rHW.Status;
      r.Waveforms = new Waveform[rHW.Waveforms.Length];
      for (int i = 0; i < rHW.Waveforms.Length; i++) {
        r.Waveforms[i] = rHW.Waveforms[i];
        r.Waveforms[i].FullWaveform = rHW.Waveforms[i].FullWaveform;
      }

      ProcessingSetup proc = ap.Processing;
      int numgates = 0;
      for (int j = 0; j < proc.Followers.Length; j++) {
        if (proc.Followers[j].Enable)
          numgates++;
      }
      numgates += rHW.Gates.Length;
      r.GateResults = new GateResultElement[numgates];
      int gateReturnCounter = 0;
      int refOffset = (int) (m_AP.AcqStart.us * m_AP.SampleRate.MHz);
      GateNode[] followers = master.Followers;
      for (int i = 0; i < proc.Followers.Length; i++) {
        FollowerSetup fs = proc.Followers[i];
        if (fs.Enable) {
          string name = followers[i].ID;
          string parent = master.Parent(name);
          int fsfoffset = 0;
          // A follower not referenced to ABS starts from the previous follower's time of flight.
          if (fs.Reference != 1)
            fsfoffset = rHW.Followers[i - 1].TOF;
          GateResultElement gres = new GateResultElement(name);
          gres.Start = m_APHW.Processing.Followers[i].Offset + fsfoffset - 1;
          gres.Length = m_APHW.Processing.Followers[i].Length;
          gres.Threshold = m_APHW.Processing.Followers[i].Threshold;
          gres.Follower = true;
          // The follower's edge direction decides whether its time is reported as a rising edge or
          // a falling edge.
          if (fs.PosThresCross) {
            gres.TRE = rHW.Followers[i].TOF + refOffset;
            gres.REF = rHW.Followers[i].Found;
          }
          else {
            gres.TFE = rHW.Followers[i].TOF + refOffset;
            gres.FEF = rHW.Followers[i].Found;
          }
          r.GateResults[gateReturnCounter] = gres;
          gateReturnCounter++;
        }
      }

      for (int i = 0; i < rHW.Gates.Length; i++) {
        HWGateResult gate = rHW.Gates[i];
        GateResultElement gres = new GateResultElement(gate.Start, gate.Length, gate.Threshold,
          gate.ConsiderThreshold, gate.PPA, gate.NPA, gate.PPF, gate.TOFPP + refOffset, gate.NPF,
          gate.TOFNP + refOffset, gate.REF, gate.TOFRE + refOffset, gate.FEF, gate.TOFFE + refOffset,
          gate.Name, gate.ParentName, gate.Enabled, false, gate.Channel);
        string parent = m_AP.GateTree.Parent(gate.Name);
        if (parent == "ABS") gres.Start += 2;
        r.GateResults[gateReturnCounter] = gres;
        gateReturnCounter++;
      }
      return r;
    }

    /// <summary>
    /// A zero average count acts as 1, and the board is asked for average count times NumTriggers
    /// results. With 4 averages and 10 triggers, 40 results are collected and averaged into 10.
    /// DisableAveraging returns all 40 raw results instead. DMA timeouts are rethrown as the API's
    /// timeout type, and other errors are wrapped in exAPI.
    /// </summary>
    public AcqResult[] CollectAcquisition(AcqParams_AL1G ap, int NumTriggers) {
      if (Collecting)
        throw new exAPI("Already Collecting, Can't start another collection.");
      try {
        Collecting = true;
        m_AP = ap;
        SWGateTree = m_AP.GateTree;
        m_APHW = AP_To_HW(m_AP);
        SetupPeakDetectors();

        int numavgs = m_AP.NumberOfResultsToAverage;
        if (numavgs == 0) numavgs = 1;

        Result[] rHW = board.CollectData(m_APHW, numavgs * NumTriggers);
        // main colletion function called here
        Result[] avgResults = null;
        if (m_AP.NumberOfResultsToAverage > 0) {
          avgResults = MiscFunctions.AverageResult(rHW, m_AP.AlignedAveraging, numavgs);
        }
        Collecting = false;

        int resultcount = m_AP.DisableAveraging ? NumTriggers * numavgs : NumTriggers;

        AcqResult[] r = new AcqResult[resultcount];

        for (int i = 0; i < r.Length; i++) {
          if (m_AP.NumberOfResultsToAverage == 0 || m_AP.DisableAveraging)
            r[i] = AcqResultFromHW(rHW[i]);
          else {
            AcqResult ar = new AcqResult(m_AP);
            r[i] = MiscFunctions.SWPeakDetect(avgResults[i], m_AP, SWGateTree, ref ar);
          }
        }
        return r;
      }
      catch (nsHardware.exDMATimeout Ex) {
        Collecting = false;
        throw new exDMATimeout(Ex.Message);
      }
      catch (Exception e) {
        Collecting = false;
        throw new exAPI(e.Message);
      }
    }

    public uint TriggerCount => board.GetTriggerCount();

    /// <summary>
    /// The FIR filter needs the software path, so it forces an average count of at least 1. The
    /// board returns the parameters it actually started with, and those replace m_APHW.
    /// </summary>
    public void StartCollection(AcqParams_AL1G ap, int trigsBetweenWFs) {
      m_AP = ap;
      if (m_AP.ApplyWaveFormFIRFilter && m_AP.NumberOfResultsToAverage == 0)
        m_AP.NumberOfResultsToAverage = 1;
      SWGateTree = m_AP.GateTree;
      m_APHW = AP_To_HW(m_AP);
      SetupPeakDetectors();
      Collecting = true;
      m_APHW.FullWaveFormDownloads = trigsBetweenWFs;
      m_APHW = board.StartCollection(m_APHW);
    }

    /// <summary>
    /// Depends on StartCollection having set m_AP and m_APHW.
    /// </summary>
    public AcqResult[] CollectFreeRunning(int triggerCount) {
      int numavgs = m_AP.NumberOfResultsToAverage;
      if (numavgs < 1) numavgs = 1;
      try {
        Result[] rFRHW = board.CollectFreeRunData(m_APHW, triggerCount * numavgs);
        // From the second call on, ClearCounters is passed as false.
        m_APHW.EncTrigger.ClearCounters = false;
        AcqResult[] r;
        if (m_AP.NumberOfResultsToAverage == 0 || m_AP.DisableAveraging) {
          r = new AcqResult[rFRHW.Length];
          for (int i = 0; i < r.Length; i++)
            r[i] = AcqResultFromHW(rFRHW[i]);
        }
        else {
          // Integer division, so 10 results with 4 averages give 2 results.
          r = new AcqResult[rFRHW.Length / numavgs];
          Result[] ar = MiscFunctions.AverageResult(rFRHW, m_AP.AlignedAveraging, numavgs);
          for (int i = 0; i < r.Length; i++) {
            AcqResult rr = new AcqResult(m_AP);
            r[i] = MiscFunctions.SWPeakDetect(ar[i], m_AP, SWGateTree, ref rr);
          }
        }
        return r;
      }
      catch (nsHardware.exDMATimeout Ex) {
        Collecting = false;
        throw new exDMATimeout(Ex.Message);
      }
      catch (Exception e) {
        throw new exAPI(e.Message);
      }
    }

    public void StopCollection() {
      board.StopCollection();
      Collecting = false;
    }

    // DigitalIO
    public bool UpdateDigitalIO {
      get => _UpdateDigitalIO;
      set => _UpdateDigitalIO = value;
    }

    /// <summary>
    /// Both direction registers are set before the data is written.
    /// </summary>
    public void SetDigitalIO(ushort Data, bool DirectionHigh, bool DirectionLow) {
      board.hardware.FPGA.ENCLOWDIR = (byte) (DirectionLow ? 1 : 0);
      board.hardware.FPGA.ENCHIDIR = (byte) (DirectionHigh ? 1 : 0);
      board.hardware.FPGA.ENCDATA = Data;
    }

    public ushort GetDigitalIO(ushort Data) {
      return board.hardware.FPGA.ENCDATA;
    }

    public int EncCount => (int) board.hardware.FPGA.ENCCP;

    public void ClearEncCount() {
      board.hardware.FPGA.ENCCLRCNT = 1;
    }

    public double Temperature => board.Temperature;

    public uint NumWFInMemory => board.hardware.FPGA.NUMWF;

    /// <summary>
    /// Issues a software trigger.
    /// </summary>
    public void IssueSoftwareTrigger() {
      board.IssueSoftwareTrigger();
    }

    #endregion
    private delegate Result CollectDataDelegate(nsHardware.AcqParams_AL1G ap);
  }
}
