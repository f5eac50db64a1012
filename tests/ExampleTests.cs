/*
 * Drives the example form as a user would: Open shows it and pumps its messages, each test sets
 * board-panel controls found by name, presses buttons, then pumps messages until event counters or
 * the log show the expected result. The assertions cover the generator's free-run waveform, a
 * settings file saved by one form and loaded into another, and the data and collect-done events of
 * Collect N and STOP. Close stops free run, collecting and waveform updating, pumps once more,
 * then disposes each board's underlying board and the form. The constructor sets process-wide
 * state, the current directory and the device variable, that every test relies on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using nsCyvaBex;
using nsExample;
using nsNorriRix.nsAPI;
using Xunit;

namespace nsTests
{
  /// <summary>
  /// Through the example host: its form, given its two software boards by
  /// AcqMultiControl.Init (the controls' settings file ships with UseShell=2), and its buttons.
  /// </summary>
  public class ExampleTests
  {
    public ExampleTests()
    {
      // The controls read their settings file (UseShell=2) from the current directory; no PCI devices.
      Environment.CurrentDirectory = Path.GetDirectoryName(typeof(ExampleTests).Assembly.Location);
      // A null value deletes the variable in this process rather than setting it to an empty
      // string.
      Environment.SetEnvironmentVariable("PLXSTUB_DEVICES", null);
    }

    static ExampleForm Open()
    {
      ExampleForm f = new ExampleForm();
      f.Show();
      // Runs the messages queued by Show before the test starts driving the form.
      Application.DoEvents();
      return f;
    }

    /// <summary>
    /// Stops what a failed test may leave running. The software boards' trigger simulators run
    /// until their board is disposed, which nothing in the controls does.
    /// </summary>
    static void Close(ExampleForm f)
    {
      f.acq.StopFreeRunning();
      f.acq.STOPCollecting();
      f.acq.StopWaveformUpdating();
      Application.DoEvents();
      // The cast assumes every board is an ALShell; disposing its inner board is what stops that
      // board's trigger simulator.
      foreach (IBoard b in f.acq.Boards)
        ((ALShell)b.Board).board.Dispose();
      f.Dispose();
    }

    /// <summary>
    /// Polls done while processing messages every 5 ms until the deadline, then asks once more so
    /// that a condition met right at the deadline still counts.
    /// </summary>
    static bool Pump(Func<bool> done, int ms)
    {
      DateTime end = DateTime.Now.AddMilliseconds(ms);
      while (!done() && DateTime.Now < end)
      {
        Application.DoEvents();
        Thread.Sleep(5);
      }
      return done();
    }

    static T Find<T>(Control c, string name) where T : Control
    {
      // Searches all descendants; a name with no match makes the indexing throw, which fails the
      // test.
      return (T)c.Controls.Find(name, true)[0];
    }

    [Fact]
    public void FreeRunShowsTheGeneratorsWaveformOnTheScope()
    {
      ExampleForm f = Open();
      try
      {
        Control panel = (Control)f.acq.BoardControls[0];
        // 500 kHz at 1 GS/s: 2000 samples a cycle, two cycles, 500 mV of the 1 V range.
        Find<NumericUpDown>(panel, "nFrequency").Value = 500;
        Find<NumericUpDown>(panel, "nAmplitude").Value = 500;
        Find<NumericUpDown>(panel, "nBurst").Value = 2;
        Find<NumericUpDown>(panel, "nNoise").Value = 0;
        int captures = 0;
        // Interlocked keeps the increment atomic while the pump loop reads the same counter.
        f.acq.eventFreeRunResult += delegate { Interlocked.Increment(ref captures); };

        // A capture is raised, then shown: after the second, the first is on the scope.
        f.bFreeRun.PerformClick();
        Assert.True(Pump(delegate { return captures >= 2; }, 5000));
        f.bStop.PerformClick();

        ALWaveform w = f.acq.GateControls[0].GetWaveform(0);
        Assert.Equal(1e9m, w.SamplingRateHz);
        // Free run captures what the scope spans, from 1 us on (the Absolute gate's start).
        int first = (int)(w.StartInSeconds * w.SamplingRateHz);
        Assert.Equal(1000, first);
        Assert.True(w.WaveformData.Length > 4000);
        for (int i = 0; i < w.WaveformData.Length; i++)
        {
          int p = first + i;
          // Two cycles of 2000 samples fill samples 0 to 3999, and the trace is flat after them.
          // 63.75 is half of 127.5, for 500 mV of the 1 V range. For i = 0, p = 1000 and sin(pi/2)
          // = 1, so y = 63.75; the top byte must then lie from 62 to 64.
          double y = p < 4000 ? Math.Sin(p * (2 * Math.PI / 2000.0)) * 63.75 : 0;
          Assert.InRange(w.WaveformData[i] >> 8, (int)y - 1, (int)y + 1);
        }
      }
      finally { Close(f); }
    }

    [Fact]
    public void SettingsSavedAndLoadedRestorePanelsScopeAndGates()
    {
      string file = Path.GetTempFileName();
      ExampleForm a = Open();
      ExampleForm b = null;
      try
      {
        Control panel0 = (Control)a.acq.BoardControls[0];
        // Index 3 is read back as 250 mV.
        Find<ComboBox>(panel0, "cbInputRange").SelectedIndex = 3;
        Find<NumericUpDown>(panel0, "nAvgCount").Value = 4;
        Find<NumericUpDown>(panel0, "nFrequency").Value = 1234;
        Find<NumericUpDown>((Control)a.acq.BoardControls[1], "nFrequency").Value = 300;
        a.acq.GateControls[0].scope.ScopeDisplayStartTimeInSeconds = 0.000002m;
        a.acq.GateControls[0].scope.ScopeDisplayLengthInSeconds = 0.000005m;
        a.acq.GateControls[0].GateTree.AddGate(
          new ALGateSettings(0.000003m, 0.000002m, 0.25m, false, ALPeakMode.Data, 1), "G1", "FSF", Color.Red);
        // A new form starts with this box ticked, so loading the file is the only thing that can
        // clear it.
        a.cbGates.Checked = false;
        a.tbFile.Text = file;
        a.bSave.PerformClick();

        b = Open();
        b.tbFile.Text = file;
        Assert.True(b.cbGates.Checked);
        b.bLoad.PerformClick();
        Assert.False(b.cbGates.Checked);
        Assert.True(b.acq.HideGateControls);

        AcqParams ap = b.acq.AcqControls[0].AcqParams;
        Assert.Equal(250.0, ap.ChanParams[0].InputRange.mV);
        Assert.Equal(4, ap.NumberOfResultsToAverage);
        Assert.Equal(1234m, ((AcqShellBoardControl)b.acq.BoardControls[0]).WaveformSettings.FrequencyInKHz);
        Assert.Equal(300m, ((AcqShellBoardControl)b.acq.BoardControls[1]).WaveformSettings.FrequencyInKHz);
        Assert.Equal(0.000002m, b.acq.GateControls[0].scope.ScopeDisplayStartTimeInSeconds);
        Assert.Equal(0.000005m, b.acq.GateControls[0].scope.ScopeDisplayLengthInSeconds);
        ALGateTreeNode g = b.acq.GateControls[0].GateTree.GetGateTreeNode("G1");
        Assert.Equal("FSF", g.FollowedGateName);
        Assert.Equal(0.000003m, g.StartInSeconds);
        Assert.Equal(0.000002m, g.LengthInSeconds);
        Assert.Equal(0.25m, g.ThresholdVoltage);
        Assert.Equal(1, g.Channel);
        // G1 was added only to board 0's tree, so the two trees are saved and loaded separately.
        Assert.Null(b.acq.GateControls[1].GateTree.GetGateTreeNode("G1"));
      }
      finally
      {
        Close(a);
        if (b != null) Close(b);
        File.Delete(file);
      }
    }

    [Fact]
    public void CollectNRaisesDataEventsWithNResultsThenCollectDone()
    {
      ExampleForm f = Open();
      try
      {
        // On board 0 a gate over the trough of the generator's 200 kHz sine (3 to 6 us).
        f.acq.GateControls[0].GateTree.AddGate(
          new ALGateSettings(0.000002m, 0.000003m, 0.3m, false, ALPeakMode.Data, 0), "G1", "Absolute", Color.Red);
        int[] results = new int[2];
        // late counts data events that arrive after collect-done, and missed counts board 0
        // results that lack the expected G1 result.
        int done = 0, late = 0, missed = 0;
        f.acq.dataEvent += delegate(int board, AcqResult[] r, uint t, uint m)
        {
          if (done > 0) Interlocked.Increment(ref late);
          Interlocked.Add(ref results[board], r.Length);
          foreach (AcqResult x in r)
            if (board == 0 && !Array.Exists(x.GateResults, g => g != null && g.Name == "G1"
              && g.NPA < -120 * 256 && g.TNP > 3000 && g.TNP < 6000))
              Interlocked.Increment(ref missed);
          return true;
        };
        f.acq.collectDoneEvent += delegate { Interlocked.Increment(ref done); };

        f.nCount.Value = 25;
        f.bCollect.PerformClick();
        // The log entry is written at collect-done, so the waiting ends when the collect has
        // finished.
        Assert.True(Pump(delegate { return f.log.Items.Count > 0; }, 10000));
        Assert.Equal(new int[] { 25, 25 }, results);
        Assert.Equal(1, done);
        Assert.Equal(0, late);
        Assert.Equal(0, missed);
        Assert.EndsWith("Collect done: 50 results", (string)f.log.Items[f.log.Items.Count - 1]);
      }
      finally { Close(f); }
    }

    // Collect N pressed again while one runs is refused in a collect-done of its own; the running
    // one goes on to its N results and its own collect-done.
    [Fact]
    public void CollectNWhileOneRunsIsRefusedAndTheRunningOneEnds()
    {
      ExampleForm f = Open();
      try
      {
        int[] results = new int[2];
        string[] done = new string[2];
        int ended = 0;
        f.acq.dataEvent += delegate(int board, AcqResult[] r, uint t, uint m)
        {
          Interlocked.Add(ref results[board], r.Length);
          return true;
        };
        f.acq.collectDoneEvent += delegate(bool error, string s)
        {
          // Increment returns the new count, so the first collect-done fills slot 0 and the second
          // slot 1. A success is stored as "", and the sort then puts it first whichever order the
          // two events arrive in.
          done[Interlocked.Increment(ref ended) - 1] = error ? s : "";
        };

        f.nCount.Value = 200;
        f.bCollect.PerformClick();
        // Pressed while the first collect of 200 is still running, so this one is refused.
        f.bCollect.PerformClick();
        Assert.True(Pump(delegate { return ended == 2 && f.log.Items.Count == 2; }, 10000));
        Array.Sort(done);
        Assert.Equal(new string[] { "", "CollectAll is All ready running." }, done);
        Assert.Equal(new int[] { 200, 200 }, results);
        Assert.EndsWith("Collect done: 400 results", (string)f.log.Items[1]);
      }
      finally { Close(f); }
    }

    [Fact]
    public void STOPEndsTheCollectEarly()
    {
      ExampleForm f = Open();
      try
      {
        int[] results = new int[2];
        int done = 0;
        f.acq.dataEvent += delegate(int board, AcqResult[] r, uint t, uint m)
        {
          Interlocked.Add(ref results[board], r.Length);
          return true;
        };
        f.acq.collectDoneEvent += delegate { Interlocked.Increment(ref done); };

        // The count is too large for the collect to finish before STOP. The upper bound of 100000
        // results per board checks that STOP ended it early.
        f.nCount.Value = 1000000;
        f.bCollect.PerformClick();
        Assert.True(Pump(delegate { return results[0] > 0 && results[1] > 0; }, 5000));
        f.bSTOP.PerformClick();
        Assert.True(Pump(delegate { return done > 0; }, 5000));
        Assert.InRange(results[0], 1, 100000);
        Assert.InRange(results[1], 1, 100000);
      }
      finally { Close(f); }
    }
  }
}
