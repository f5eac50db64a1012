using System;
using System.Linq;
using nsNorriRix.nsAPI;
using Xunit;

namespace nsTests
{
  /// <summary>
  /// The software board through nsAPI.ALShell. Every capture is a noiseless sine burst
  /// whose numbers follow from the generator's parameters: 800 mV into a 1 V input range is a crest
  /// of 800/1000 * 127.5 = 102 counts; 12.5 MHz sampled at 100 MHz is a period of 8 samples, so
  /// crests lie at samples 2 + 8k, troughs at 6 + 8k, zeros at 4k; a burst of 20 cycles ends at
  /// sample 160. An 8-bit peak is reported as (value << 8) + 0x80.
  /// </summary>
  public class ShellApiTests
  {
    const int Crest = 102, Period = 8, BurstSamples = 20 * Period;

    static AcqParams_ALShell Params(double absStartUs)
    {
      var ap = new AcqParams_ALShell();
      ap.SampleRate = new Frequency(100.0);
      ap.ChanParams[0].InputRange = new Voltage(1.0);
      ap.wfParams.type = WFParams_ALShell.WFType.Sine;
      ap.wfParams.FrequencyInKHz = 12500m;
      ap.wfParams.AmpInMv = 800m;
      ap.wfParams.burst = 20;
      ap.wfParams.noise = 0;
      ap.AddGate("ABS", new Time(absStartUs), new Time(10.0), 0, "ABS", eEdgeMode.Rising, 0, false);
      return ap;
    }

    // The gate G1 from 1.0 us to 1.5 us after the trigger (samples 100-149).
    static AcqParams_ALShell ParamsWithGate(double threshold)
    {
      var ap = Params(1.0);
      ap.AddGate("G1", new Time(0.0), new Time(0.5), threshold, "ABS", eEdgeMode.Rising, 0, false);
      return ap;
    }

    // The generated sample t samples after the trigger.
    static int Generated(int t)
    {
      return t >= 0 && t < BurstSamples ? (int)(Math.Sin(t * ((2 * Math.PI) / Period)) * Crest) : 0;
    }

    static short Amplitude(int counts) { return (short)((counts << 8) + 0x80); }

    static GateResultElement Gate(AcqResult r, string name)
    {
      return r.GateResults.Single(g => g != null && g.Name == name);
    }

    // Each sample of the waveform is the generated one at the position its start label gives.
    static void AssertWaveformIsTheBurst(AcqResult r)
    {
      var w = r.Waveforms[0];
      int start = (int)w.WaveformDataStartFromTrigger;
      for (int k = 0; k < 80; k++)
        Assert.Equal(Generated(start + k), (int)(sbyte)w.Data[k]);
    }

    // G1's first crest is at 106 and its first trough at 102 (first 2 + 8k and 6 + 8k from 100).
    static void AssertG1SeesTheFirstCrestAndTrough(AcqResult r)
    {
      var g = Gate(r, "G1");
      Assert.True(g.PPF && g.NPF);
      Assert.Equal(Amplitude(Crest), g.PPA);
      Assert.Equal(106, g.TPP);
      Assert.Equal(Amplitude(-Crest), g.NPA);
      Assert.Equal(102, g.TNP);
    }

    [Fact]
    public void OpenedShellReportsItsIdentityCapabilitiesAndDiagnostics()
    {
      var s = new ALShell(3, 1);
      try
      {
        IALAPI a = s;
        Assert.Equal("ALShell", a.BoardType);
        Assert.Equal(3, a.SerialNumber);
        Capabilities c = a.GetCapabilities;
        // 256 rates, the base rate of 1000 MHz divided by 1 to 256: the tenth is 100 MHz.
        Assert.Equal(256, c.SampleRates.Length);
        Assert.Equal(100.0, c.SampleRates[9].MHz, 6);
        Assert.Single(c.Channels);
        Assert.Equal("Direct", c.Channels[0].Mode[0].Name);
        Assert.StartsWith("ALShell API Diagnostics", a.Diagnostics);
        Assert.Contains("Serial Number : 3", a.Diagnostics);
      }
      finally { s.board.Dispose(); }
    }

    [Fact]
    public void SineBurstIsCapturedAndItsGatePeakIsWhereTheGeneratorPutsIt()
    {
      var s = new ALShell(0, 1);
      try
      {
        AcqResult[] r = s.CollectAcquisition(ParamsWithGate(0.25), 2);
        Assert.Equal(2, r.Length);
        foreach (var x in r)
        {
          // The waveform covers the ABS window: 10 us from 1.0 us, 1000 samples from sample 100.
          Assert.Equal(100, x.Waveforms[0].WaveformDataStartFromTrigger);
          Assert.Equal(1000, x.Waveforms[0].Data.Length);
          AssertWaveformIsTheBurst(x);
          Assert.Equal(0, (int)(sbyte)x.Waveforms[0].Data[BurstSamples - 100]);
          AssertG1SeesTheFirstCrestAndTrough(x);
        }
      }
      finally { s.board.Dispose(); }
    }

    // The register level with processing off: each trigger is its waveform and marker alone.
    [Fact]
    public void RegisterLevelCollectWithProcessingOffGivesEveryTriggersWaveform()
    {
      var s = new ALShell(0, 1);
      try
      {
        nsNorriRix.nsHardware.AcqParams_ALShell hw = s.StartCollectionWithHWAP(Params(1.0), 0);
        s.StopCollection();
        hw.Processing.Enable = false;
        nsNorriRix.nsHardware.Result[] r = s.board.CollectData(hw, 3);
        Assert.Equal(3, r.Length);
        foreach (var x in r)
          for (int k = 0; k < 80; k++)
            Assert.Equal(Generated(100 + k), (int)(sbyte)x.Waveforms[0].Data[k]);
      }
      finally { s.board.Dispose(); }
    }

    // A clone of a linear-gate parameter set (as validate makes) has its own processing setup.
    [Fact]
    public void ClonedLinearGateParametersKeepTheirOwnProcessingSetup()
    {
      var s = new ALShell(0, 1);
      try
      {
        var lg81 = new nsNorriRix.nsHardware.AcqParams_AL81G_LG(s.board);
        var lg4108 = new nsNorriRix.nsHardware.AcqParams_AL4108_LG(s.board);
        var pairs = new[] {
          new nsNorriRix.nsHardware.AcqParams[] { lg81, (nsNorriRix.nsHardware.AcqParams)lg81.Clone() },
          new nsNorriRix.nsHardware.AcqParams[] { lg4108, (nsNorriRix.nsHardware.AcqParams)lg4108.Clone() } };
        foreach (var pair in pairs)
        {
          var ap = pair[0];
          var copy = pair[1];
          copy.Processing.Enable = true;
          copy.Processing.PeakDetectors[0].Reference = nsNorriRix.nsHardware.eReference.FSF1;
          Assert.False(ap.Processing.Enable);
          Assert.Equal(nsNorriRix.nsHardware.eReference.Absolute, ap.Processing.PeakDetectors[0].Reference);
        }
      }
      finally { s.board.Dispose(); }
    }

    // A detector built with empty gate slots and filled from the second: it ends after that gate.
    [Fact]
    public void PeakDetectorEndsAfterItsEnabledGatesPastEmptySlots()
    {
      var pd = new nsNorriRix.nsHardware.PeakDetectorSetup(3);
      pd.Gates[1] = new nsNorriRix.nsHardware.GateSetup { Offset = 10, Length = 20, Enable = true };
      Assert.Equal(1, pd.NumberOfEnabledGates);
      Assert.Equal(30, pd.EndingOffset);
    }

    [Fact]
    public void FreeRunInSoftwareTriggerModeCollectsRepeatedly()
    {
      var s = new ALShell(0, 1);
      try
      {
        s.StartCollection(ParamsWithGate(0.25), 0);
        try
        {
          for (int read = 0; read < 2; read++)
          {
            AcqResult[] r = s.CollectFreeRunning(3);
            Assert.Equal(3, r.Length);
            foreach (var x in r)
            {
              AssertWaveformIsTheBurst(x);
              AssertG1SeesTheFirstCrestAndTrough(x);
            }
          }
        }
        finally { s.StopCollection(); }
      }
      finally { s.board.Dispose(); }
    }

    [Fact]
    public void ManualFreeRunReadsOnlyTriggersThatWereIssued()
    {
      var s = new ALShell(0, 1);
      try
      {
        var ap = ParamsWithGate(0.25);
        ap.TriggerMode = AcqParams.eTriggerMode.ManualSoftware;
        s.StartCollection(ap, 0);
        try
        {
          s.IssueSoftwareTrigger();
          AssertG1SeesTheFirstCrestAndTrough(s.CollectFreeRunning(1).Single());
          // That trigger is used up: the next read waits for one (about 1 s) and times out.
          Assert.Throws<exDMATimeout>(() => s.CollectFreeRunning(1));
          // Triggers issued back to back add up. A lost one is a race with the simulator, so
          // the pair is tried several times.
          for (int pair = 0; pair < 20; pair++)
          {
            s.IssueSoftwareTrigger();
            s.IssueSoftwareTrigger();
            AcqResult[] r = s.CollectFreeRunning(2);
            Assert.Equal(2, r.Length);
            foreach (var x in r)
              AssertG1SeesTheFirstCrestAndTrough(x);
          }
        }
        finally { s.StopCollection(); }
      }
      finally { s.board.Dispose(); }
    }

    // F1 (0.5-1.5 us) follows ABS; D1 (4 samples from F1's crossing) follows F1. From sample 50 the
    // signal first rises above 0.3 * 128 = 38 at 57 (72 after 0), so D1 holds the crest at 58;
    // measured from F1's start (50) it would report 50. Above the crest (0.9 * 128 = 115) F1 finds
    // no crossing and D1 is not measured.
    [Theory]
    [InlineData(0.3, true)]
    [InlineData(0.9, false)]
    public void FollowerGateIsMeasuredFromItsParentsCrossing(double followerThreshold, bool crossing)
    {
      var s = new ALShell(0, 1);
      try
      {
        var ap = Params(0.0);
        ap.AddGate("F1", new Time(0.5), new Time(1.0), followerThreshold, "ABS", eEdgeMode.Rising, 0, false);
        ap.AddGate("D1", new Time(0.0), new Time(0.04), 0.1, "F1", eEdgeMode.Rising, 0, false);
        AcqResult r = s.CollectAcquisition(ap, 1).Single();
        var f1 = Gate(r, "F1");
        var d1 = Gate(r, "D1");
        Assert.True(f1.Follower);
        Assert.Equal(crossing, f1.REF);
        Assert.Equal(crossing, d1.PPF);
        if (crossing)
        {
          Assert.Equal(57, f1.TRE);
          Assert.Equal(58, d1.TPP);
          Assert.Equal(Amplitude(Crest), d1.PPA);
        }
      }
      finally { s.board.Dispose(); }
    }

    // From sample 100 (0) the signal runs -72, -102, -72, 0, 72 (105), 102 (106). A threshold of
    // 0.25 (32 counts) is first crossed at 105, before the crest; 0.75 (96) at the crest itself;
    // 0.9 (115) never, and then no peak counts either.
    [Theory]
    [InlineData(0.25, true, 105)]
    [InlineData(0.75, true, 106)]
    [InlineData(0.9, false, 0)]
    public void ThresholdCrossingIsTheFirstSampleAboveThresholdNotThePeak(double threshold, bool found, int crossing)
    {
      var s = new ALShell(0, 1);
      try
      {
        var g = Gate(s.CollectAcquisition(ParamsWithGate(threshold), 1).Single(), "G1");
        Assert.Equal(found, g.REF);
        Assert.Equal(found, g.PPF);
        if (found)
        {
          Assert.Equal(crossing, g.TRE);
          Assert.Equal(106, g.TPP);
        }
      }
      finally { s.board.Dispose(); }
    }

    [Fact]
    public void AveragingReturnsOneResultPerTriggerUnlessDisabled()
    {
      var s = new ALShell(0, 1);
      try
      {
        var ap = ParamsWithGate(0.25);
        ap.NumberOfResultsToAverage = 4;
        AcqResult[] r = s.CollectAcquisition(ap, 2);
        Assert.Equal(2, r.Length);
        foreach (var x in r)
        {
          AssertWaveformIsTheBurst(x);
          AssertG1SeesTheFirstCrestAndTrough(x);
        }
        ap.DisableAveraging = true;
        Assert.Equal(8, s.CollectAcquisition(ap, 2).Length);
      }
      finally { s.board.Dispose(); }
    }

    // Every second trigger is a full download, which starts at the acquisition start, 2 samples
    // before the waveform window. Unaveraged, its gates are still placed on the window; averaged
    // with a normal capture, it is lined up sample for sample.
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void FreeRunFullDownloadsLineUpWithTheWaveformWindow(int resultsToAverage)
    {
      var s = new ALShell(0, 1);
      try
      {
        var ap = ParamsWithGate(0.25);
        ap.NumberOfResultsToAverage = resultsToAverage;
        s.StartCollection(ap, 2);
        try
        {
          AcqResult[] r = s.CollectFreeRunning(2);
          Assert.Equal(2, r.Length);
          Assert.True(r[1].Waveforms[0].FullWaveform);
          Assert.Equal(resultsToAverage == 1 ? 98 : 100, r[1].Waveforms[0].WaveformDataStartFromTrigger);
          foreach (var x in r)
          {
            AssertWaveformIsTheBurst(x);
            AssertG1SeesTheFirstCrestAndTrough(x);
          }
        }
        finally { s.StopCollection(); }
      }
      finally { s.board.Dispose(); }
    }

    // Every third trigger is a full download. Read in twos, trigger 3 lands in the first slot,
    // which held a window-sized capture, and trigger 5, window-sized, in the same slot after it.
    [Fact]
    public void FullDownloadsAndWindowCapturesShareTheFreeRunSlots()
    {
      var s = new ALShell(0, 1);
      try
      {
        s.StartCollection(ParamsWithGate(0.25), 3);
        try
        {
          int window = s.CollectFreeRunning(2)[0].Waveforms[0].Data.Length;
          for (int read = 2; read <= 3; read++)
          {
            AcqResult[] r = s.CollectFreeRunning(2);
            Assert.Equal(read == 2, r[0].Waveforms[0].FullWaveform);
            Assert.Equal(read == 3, r[1].Waveforms[0].FullWaveform);
            foreach (var x in r)
            {
              Assert.Equal(x.Waveforms[0].FullWaveform, x.Waveforms[0].Data.Length > window);
              AssertWaveformIsTheBurst(x);
              AssertG1SeesTheFirstCrestAndTrough(x);
            }
          }
        }
        finally { s.StopCollection(); }
      }
      finally { s.board.Dispose(); }
    }

    // {0.5, 0.5} averages each sample with the one before: around the crest at 106 that gives
    // round((72 + 102) / 2) = 87 at 106 and 107, and the first of them is the peak.
    [Fact]
    public void FirFilterIsAppliedToTheCapturedWaveformBeforePeakDetection()
    {
      var s = new ALShell(0, 1);
      try
      {
        var ap = ParamsWithGate(0.25);
        ap.ApplyWaveFormFIRFilter = true;
        ap.WaveFormFIRFilter = new double[] { 0.5, 0.5 };
        AcqResult r = s.CollectAcquisition(ap, 1).Single();
        var w = r.Waveforms[0].Data;
        for (int k = 1; k < 40; k++)
          Assert.Equal((int)Math.Round((Generated(100 + k - 1) + Generated(100 + k)) / 2.0), (int)(sbyte)w[k]);
        var g = Gate(r, "G1");
        Assert.Equal(Amplitude(87), g.PPA);
        Assert.Equal(106, g.TPP);
      }
      finally { s.board.Dispose(); }
    }

    [Theory]
    [InlineData("upsampling")]
    [InlineData("zero frequency")]
    [InlineData("already collecting")]
    [InlineData("full downloads over 254")]
    [InlineData("three channels")]
    public void InvalidParametersAreRejected(string fault)
    {
      var s = new ALShell(0, fault == "three channels" ? 3 : 1);
      try
      {
        var ap = ParamsWithGate(0.25);
        switch (fault)
        {
          case "upsampling":
            // Above the 1000 MHz base rate the one-channel board would have to interpolate.
            ap.SampleRate = new Frequency(2000.0);
            Assert.Contains("Upsampling", Assert.Throws<exAPI>(() => s.CollectAcquisition(ap, 1)).Message);
            break;
          case "zero frequency":
            ap.wfParams.FrequencyInKHz = 0m;
            Assert.ThrowsAny<exAPI>(() => s.CollectAcquisition(ap, 1));
            break;
          case "already collecting":
            s.StartCollection(ap, 0);
            try
            {
              // A refused call leaves the running collection's flag set, so a second is refused too.
              for (int i = 0; i < 2; i++)
                Assert.Contains("Already Collecting", Assert.Throws<exAPI>(() => s.CollectAcquisition(ap, 1)).Message);
            }
            finally { s.StopCollection(); }
            break;
          case "full downloads over 254":
            try
            {
              Assert.Throws<nsNorriRix.nsHardware.exInvalidAcqParam>(() => s.StartCollection(ap, 255));
            }
            finally { s.StopCollection(); }
            break;
          case "three channels":
            Assert.Throws<exAPI>(() => s.GetCapabilities);
            break;
        }
      }
      finally { s.board.Dispose(); }
    }
  }
}
