using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using nsCyvaBex;
using nsNorriRix.nsAPI;

namespace nsTests
{
  /// <summary>
  /// Through the controls: the scope (ALScopeControl2), its FFT view
  /// (ALFFTScopeControl2), the gate tree (ALGateTree) and the 4108 TGC profile
  /// (TGC4108ProfileForm into AL4108AcqControl's channel parameters).
  /// </summary>
  public class ControlsTests
  {
    const decimal Rate = 100000000m;          // 100 MHz, 10 ns a sample
    const decimal Start = 0.00001m;           // the trace starts 10 µs after the trigger
    const int N = 1000;

    static ALWaveform Sine(double hz, decimal start)
    {
      short[] d = new short[N];
      for (int i = 0; i < N; i++) d[i] = (short)Math.Round(16000 * Math.Sin(2 * Math.PI * hz * i / (double)Rate));
      return new ALWaveform(d, start, 2m, Rate);
    }

    /// <summary>A shown host form whose client area is exactly w x h, the control filling it.
    /// Nothing here pumps messages: a scope that repaints without end must fail, not hang.</summary>
    static Form Host(Control c, int w, int h)
    {
      Form f = new Form();
      f.ClientSize = new Size(w, h);
      c.Dock = DockStyle.Fill;
      f.Controls.Add(c);
      f.Show();
      return f;
    }

    static ALScopeControl2 Scope(ALWaveform w)
    {
      ALScopeControl2 s = new ALScopeControl2();
      s.SetVoltageRange(0, 1, 2m);
      s.SetWaveform(0, 1, w);
      return s;
    }

    /// <summary>A left-button drag as the mouse gives it: press, move, release.</summary>
    static void Drag(Control c, int x0, int y0, int x1, int y1)
    {
      Mouse(c, "OnMouseDown", x0, y0);
      Mouse(c, "OnMouseMove", x1, y1);
      Mouse(c, "OnMouseUp", x1, y1);
    }

    static void Mouse(Control c, string on, int x, int y)
    {
      typeof(Control).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    static T Field<T>(object o, string name)
    {
      return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    [Fact]
    public void Scope_MapsColumnsToTimeFromTheWaveformStart()
    {
      ALScopeControl2 s = Scope(Sine(5e6, Start));
      using (Form f = Host(s, 800, 400))
      {
        // The first waveform is shown whole, from its own start.
        Assert.Equal(0m, s.StartSample);
        Assert.Equal(N, s.LengthInSamples);
        Assert.Equal(Start, s.ScopeDisplayStartTimeInSeconds);

        // Cursors at the first and last plot column: first and last sample, in µs from trigger.
        s.XMeasurementCursorLeft = 0;
        s.XMeasurementCursorRight = s.ScopeDisplayWidth - 1;
        Assert.Equal(Start * 1000000, s.XMeasurementCursorStartTime);
        Assert.Equal((Start + (N - 1) / Rate) * 1000000, s.XMeasurementCursorEndTime);

        // A view of 800 samples from sample 100 puts one sample on each of the 800 columns.
        s.StartSample = 100;
        s.LengthInSamples = 800;
        Assert.Equal(Start + 100 / Rate, s.ScopeDisplayStartTimeInSeconds);
        s.XMeasurementCursorLeft = 50;
        Assert.Equal((Start + 150 / Rate) * 1000000, s.XMeasurementCursorStartTime);

      }
    }

    /// <summary>
    /// The scope draws a trace at its voltage, and Y measurement cursors on the trace's rows
    /// read that voltage back. A ±1 V trace fills a ±1 V scope and half of a ±2 V one; the
    /// Rectified display draws its magnitude from 0 V at the bottom to 1 V at the top. The saved
    /// image shows the trace.
    /// </summary>
    [Theory]
    [InlineData(2, ALWaveformDisplayMode.Normal)]
    [InlineData(4, ALWaveformDisplayMode.Normal)]
    [InlineData(2, ALWaveformDisplayMode.Rectified)]
    public void Scope_DrawsTheTraceAtItsVoltageAndCursorsReadItBack(int scopeRange, ALWaveformDisplayMode mode)
    {
      bool rectified = mode == ALWaveformDisplayMode.Rectified;
      // A quarter of full scale, +0.25 V, for the first half; -0.25 V for the second.
      short[] d = new short[N];
      for (int i = 0; i < N; i++) d[i] = (short)(i < N / 2 ? 8192 : -8192);
      ALScopeControl2 s = new ALScopeControl2();
      s.ScopeMode = mode;
      s.SetVoltageRange(0, 1, scopeRange);
      s.SetWaveform(0, 1, new ALWaveform(d, Start, 2m, Rate));
      // Row of a voltage on 400 rows: zero row less volts times rows per volt.
      int zero = rectified ? 400 : 200;
      int rowsPerVolt = (rectified ? 800 : 400) / scopeRange;
      int high = zero - rowsPerVolt / 4;
      int low = rectified ? high : zero + rowsPerVolt / 4;
      string path = Path.Combine(Path.GetTempPath(), "scope_" + Guid.NewGuid().ToString("N") + ".bmp");
      try
      {
        using (Form f = Host(s, 800, 400))
        {
          // Drawing must not ask for another drawing, or the scope repaints without end.
          int invalidated = 0;
          s.Invalidated += delegate { invalidated++; };
          s.SaveSnapshotAsBitmap(path);
          Assert.Equal(0, invalidated);
          s.YMeasurementCursorTop = high - 1;
          s.YMeasurementCursorBottom = low - 1;
          Assert.Equal(0.25m, s.YMeasurementCursorStartVoltage);
          Assert.Equal(rectified ? 0.25m : -0.25m, s.YMeasurementCursorEndVoltage);
        }
        using (Bitmap b = new Bitmap(path))
        {
          Assert.Equal(new Size(800, 400), b.Size);
          Assert.True(HasTrace(b, 130, high), "no trace near row " + high + " at column 130");
          Assert.True(HasTrace(b, 620, low), "no trace near row " + low + " at column 620");
          if (!rectified)
          {
            Assert.False(HasTrace(b, 130, low));
            Assert.False(HasTrace(b, 620, high));
          }
        }
      }
      finally { File.Delete(path); }
    }

    /// <summary>The trace colour (Ivory) within a row of Y at column X.</summary>
    static bool HasTrace(Bitmap b, int x, int y)
    {
      for (int r = y - 1; r <= y + 1; r++)
      {
        Color c = b.GetPixel(x, r);
        if (c.R > 200 && c.G > 200 && c.B > 180) return true;
      }
      return false;
    }

    /// <summary>
    /// Left drags on the plot in each mouse mode, from a view of viewLength samples from sample
    /// 300 over 800 columns.
    /// Pan: at two columns a sample, 80 columns to the right shows 40 samples earlier.
    /// Zoom: 10 rows down widens each end by one sample a row (a sample is narrower than a
    /// column), around the same centre.
    /// Region zoom: at one sample a column, columns 100 to 300 are samples 400 to 600, which
    /// become the view.
    /// </summary>
    [Theory]
    [InlineData(ALScopeMouseMode.Pan, 400, 400, 200, 480, 200, 260, 400)]
    [InlineData(ALScopeMouseMode.Zoom, 400, 400, 200, 400, 210, 290, 420)]
    [InlineData(ALScopeMouseMode.RegionZoomX, 800, 100, 200, 300, 200, 400, 201)]
    public void Scope_MouseDragPansZoomsAndRegionZooms(ALScopeMouseMode mode, int viewLength, int x0, int y0, int x1, int y1, int start, int length)
    {
      ALScopeControl2 s = Scope(Sine(5e6, Start));
      string path = Path.Combine(Path.GetTempPath(), "scope_" + Guid.NewGuid().ToString("N") + ".bmp");
      try
      {
        using (Form f = Host(s, 800, 400))
        {
          // With persistence the screen shows the back buffer, which must hold the new view.
          s.Persist = true;
          s.StartSample = 300;
          s.LengthInSamples = viewLength;
          s.MouseMode = mode;
          Drag(s, x0, y0, x1, y1);
          Assert.Equal(start, s.StartSample);
          Assert.Equal(length, s.LengthInSamples);
          s.SaveSnapshotAsBitmap(path);
          Bitmap shown = Field<Bitmap>(s, "BackBuffer");
          using (Bitmap b = new Bitmap(path))
            for (int x = 100; x < 700; x += 7)
              for (int y = 1; y < 399; y += 3)
                Assert.True(HasTrace(shown, x, y) == HasTrace(b, x, y), "the shown trace differs from the view at " + x + "," + y);
        }
      }
      finally { File.Delete(path); }
    }

    /// <summary>
    /// A click on the X scale's label column switches time to distance; one on the Y scale's
    /// switches volts to %FSH. The saved settings keep the units.
    /// </summary>
    [Fact]
    public void Scope_ClickOnTheScaleLabelsSwitchesUnits()
    {
      ALScopeControl2 s = Scope(Sine(5e6, Start));
      s.XLabelsEnabled = true;
      s.YLabelsEnabled = true;
      using (Form f = Host(s, 800, 400))
      {
        s.Refresh();
        Click(s, 10, s.Height - 5);
        Click(s, 10, 5);
        string xml = s.ToXML();
        Assert.Contains("key=\"mnuTimeState\" value=\"False\"", xml);
        Assert.Contains("key=\"mnuDistanceState\" value=\"True\"", xml);
        Assert.Contains("key=\"mnuVoltageState\" value=\"False\"", xml);
        Assert.Contains("key=\"mnuFSHState\" value=\"True\"", xml);
      }
    }

    static void Click(Control c, int x, int y)
    {
      Mouse(c, "OnMouseDown", x, y);
      Mouse(c, "OnMouseUp", x, y);
    }

    /// <summary>
    /// The FFT window opened on a scope (its FFTScope) transforms the scope's waveform in the
    /// FFT region: the whole trace, or its last 400 samples. The trace is one tone for its first
    /// 600 samples and another for the last 400, so the peak tells which samples were used. The
    /// view follows the next waveform the scope shows.
    /// </summary>
    [Theory]
    [InlineData(0, 1000, 5, 8)]
    [InlineData(600, 400, 8, 5)]
    public void FFT_OfTheScopeWaveformRegionPeaksAtItsTone(int fromSample, int samples, int peakMHz, int nextPeakMHz)
    {
      ALScopeControl2 s = Scope(Tones(5e6, 8e6));
      ALFFTScopeControl2 fft = new ALFFTScopeControl2();
      fft.FFTStartInSeconds = Start + fromSample / Rate;
      fft.FFTLengthInSeconds = samples / Rate;
      using (Form f = Host(s, 800, 400))
      using (Form g = Host(fft, 800, 400))
      {
        s.FFTScope = fft;
        Assert.Equal(peakMHz, fft.PeakFrequencyMHz);
        s.SetWaveform(0, 1, Tones(8e6, 5e6));
        Assert.Equal(nextPeakMHz, fft.PeakFrequencyMHz);
      }
    }

    /// <summary>
    /// The FFT window's Y cursors read more volts on the upper row, its 3 dB mark waits for a
    /// waveform, and a copy read from its XML redraws when a gate of the loaded tree is edited.
    /// </summary>
    [Fact]
    public void FFT_CursorsReadUpwardAndTheLoadedGateTreeRedraws()
    {
      ALFFTScopeControl2 fft = new ALFFTScopeControl2();
      using (Form f = Host(fft, 800, 400))
      {
        fft.Set3dB();
        fft.YMeasurementCursorTop = 50;
        fft.YMeasurementCursorBottom = 300;
        Assert.True(fft.YMeasurementCursorStartVoltage > fft.YMeasurementCursorEndVoltage);
        Assert.True(fft.YMeasurementCursorVoltageSpan > 0);

        fft.GateTree.AddGate(new ALGateSettings(0.000012m, 0.000002m, 0.3m, false, ALPeakMode.Absolute, 0), "G1", ALGateTree.AbsoluteGateName, Color.Green);
        ALFFTScopeControl2 copy = new ALFFTScopeControl2();
        copy.FromXML(fft.ToXML());
        using (Form g = Host(copy, 800, 400))
        {
          int invalidated = 0;
          copy.Invalidated += delegate { invalidated++; };
          copy.GateTree.GetGate("G1").LengthInSeconds = 0.000003m;
          Assert.NotEqual(0, invalidated);
        }
      }
    }

    /// <summary>Samples 0 to 599 at the first frequency, 600 to 999 at the second.</summary>
    static ALWaveform Tones(double hz1, double hz2)
    {
      short[] d = new short[N];
      for (int i = 0; i < N; i++) d[i] = (short)Math.Round(16000 * Math.Sin(2 * Math.PI * (i < 600 ? hz1 : hz2) * i / (double)Rate));
      return new ALWaveform(d, Start, 2m, Rate);
    }

    [Fact]
    public void GateTree_AddsFollowsSavesAndRemovesGates()
    {
      ALGateTree t = new ALGateTree();
      t.AddGate(new ALGateSettings(0.000002m, 0.000003m, 0.3m, false, ALPeakMode.RisingEdgeCrossing, 0), "G1", ALGateTree.AbsoluteGateName, Color.Red);
      ALGate g2 = t.AddGate(new ALGateSettings(0.000001m, 0.000001m, 0.2m, false, ALPeakMode.Absolute, 0), "G2", "G1", Color.Blue);
      g2.CollectionSettings.CollectPositiveTOF = true;

      Assert.Equal(new[] { "Absolute", "G1", "G2" }, t.GetAllGateNames());
      Assert.Equal("G1", g2.FollowedGateName);
      Assert.True(g2.IsFollowing);
      // G2 starts 1 µs after G1's start, and after G1's rising edge once one is found.
      Assert.Equal(0.000003m, g2.AbsoluteStartInSeconds);
      t.SetResultFSF("G1", true, 0.0000005m, false, 0);
      Assert.Equal(0.0000035m, g2.AbsoluteStartInSeconds);

      ALGateTree copy = new ALGateTree();
      copy.FromXML(t.ToXML());
      ALGate c2 = copy.GetGate("G2");
      Assert.Equal("G1", c2.FollowedGateName);
      Assert.Equal(0.0000035m, c2.AbsoluteStartInSeconds);
      Assert.True(c2.CollectionSettings.CollectPositiveTOF);
      Assert.False(c2.CollectionSettings.CollectNegativeTOF);
      Assert.Equal(Color.Blue.ToArgb(), c2.GateColor.ToArgb());

      // Removing a gate removes the gates that follow it, and the selection when it was one of
      // them; text that is not a gate tree leaves the tree as it was.
      Assert.Equal("G2", t.SelectedGateName);
      t.RemoveGate("G1");
      Assert.Equal(new[] { "Absolute" }, t.GetAllGateNames());
      Assert.Null(t.SelectedGate);
      Assert.ThrowsAny<Exception>(() => t.FromXML("<ALGateTree><ALGate"));
      Assert.Equal(new[] { "Absolute" }, t.GetAllGateNames());
    }

    /// <summary>
    /// The scope's saved XML (settings, gate tree, waveform) read into a new scope gives the
    /// same XML back, and the new scope redraws when a gate of the loaded tree is edited.
    /// </summary>
    // A key that the settings lack gives the caller's default; one they hold gives its value.
    [Fact]
    public void Config_MissingKeyGivesTheCallersDefault()
    {
      Config c = new Config("<Settings><add key=\"UseShell\" value=\"2\" /></Settings>");
      Assert.Equal("2", c.GetKey("UseShell", "0"));
      Assert.Equal("false", c.GetKey("IGNORE", "false"));
    }

    [Fact]
    public void Scope_XmlReadBackGivesTheSameSettingsGatesAndWaveform()
    {
      ALScopeControl2 s = Scope(Sine(5e6, Start));
      using (Form f = Host(s, 800, 400))
      {
        s.StartSample = 100;
        s.LengthInSamples = 500;
        s.MouseMode = ALScopeMouseMode.Zoom;
        s.DivideDistanceByTwo = true;
        s.DistanceUnits = "in";
        s.DataColor = Color.Red;
        s.GateTree.AddGate(new ALGateSettings(0.000012m, 0.000002m, 0.3m, false, ALPeakMode.Absolute, 0), "G1", ALGateTree.AbsoluteGateName, Color.Green);
        string xml = s.ToXML();

        ALScopeControl2 copy = new ALScopeControl2();
        copy.FromXML(xml);
        Assert.Equal(xml, copy.ToXML());
        using (Form g = Host(copy, 800, 400))
        {
          int invalidated = 0;
          copy.Invalidated += delegate { invalidated++; };
          copy.GateTree.GetGate("G1").LengthInSeconds = 0.000003m;
          Assert.NotEqual(0, invalidated);
        }
      }
    }

    /// <summary>
    /// A breakpoint profile drawn in a channel's TGC4108ProfileForm and switched on in the 4108
    /// panel becomes that channel's TGC gain profile: one entry each 0.02 µs, linear between
    /// breakpoints. A channel whose profile starts later is padded in front with its input range,
    /// so all channels share the earliest start as holdoff.
    /// </summary>
    [Fact]
    public void TGC_ProfileBreakpointsBecomeTheChannelGainProfile()
    {
      AL4108AcqControl acq = new AL4108AcqControl();
      // Init's first step; Init itself needs a board, which the PCI stand-in cannot configure.
      typeof(AL4108AcqControl).GetField("_AP", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(acq, new AcqParams_AL4108());
      ComboBox channel = Field<ComboBox>(acq, "cbChannel");
      TGC4108ProfileForm[] forms = Field<TGC4108ProfileForm[]>(acq, "profileForms");

      decimal[] t0 = { 0.1m, 0.3m, 0.4m }, g0 = { 500, 1000, 800 };
      decimal[] t1 = { 0.2m, 0.3m }, g1 = { 300, 600 };
      Profile(acq, channel, forms, 0, 1, t0, g0);           // 1000 mV range
      Profile(acq, channel, forms, 1, 2, t1, g1);           // 500 mV range

      Assert.Equal(0.1m, forms[0].StartTime);
      ChanParams_AL4108 c0 = (ChanParams_AL4108)acq.AcqParams.ChanParams[0];
      ChanParams_AL4108 c1 = (ChanParams_AL4108)acq.AcqParams.ChanParams[1];
      Assert.Equal(0.1, c0.TGC.Holdoff.us, 9);
      Assert.Equal(0.1, c1.TGC.Holdoff.us, 9);

      Assert.Equal(Expected(0.1m, 0m, t0, g0), Gains(c0));
      // (0.2 - 0.1) / 0.02 = 5 entries of channel 1's 500 mV range, then its profile.
      Assert.Equal(Expected(0.1m, 500m, t1, g1), Gains(c1));
      Assert.Empty(((ChanParams_AL4108)acq.AcqParams.ChanParams[2]).TGC.GainProfile);

      // Channel 2 already has channel 1's 500 mV range, so picking it changes no range; it is
      // still padded with its own range.
      ChanParams_AL4108 c2 = (ChanParams_AL4108)acq.AcqParams.ChanParams[2];
      c2.InputRange = new Voltage(0.5);
      decimal[] t2 = { 0.3m, 0.4m }, g2 = { 200, 400 };
      Profile(acq, channel, forms, 2, 2, t2, g2);
      Assert.Equal(Expected(0.1m, 500m, t2, g2), Gains(c2));
      acq.Dispose();
    }

    /// <summary>The user's steps: pick the channel and range, fill the profile form, tick
    /// TGC and Use Profile.</summary>
    static void Profile(AL4108AcqControl acq, ComboBox channel, TGC4108ProfileForm[] forms, int ch, int range, decimal[] times, decimal[] gains)
    {
      channel.SelectedIndex = ch;
      acq.cbInputRange.SelectedIndex = range;
      Config c = new Config(forms[ch].ToXML());
      for (int i = 0; i < times.Length; i++)
      {
        c["enable" + i] = "True";
        c["time" + i] = times[i].ToString();
        c["gain" + i] = gains[i].ToString();
      }
      forms[ch].FromXML(c.ToXML());
      acq.cbTGCEnable.Checked = true;
      acq.cbUseProfile.Checked = true;
    }

    static double[] Gains(ChanParams_AL4108 c)
    {
      double[] r = new double[c.TGC.GainProfile.Length];
      for (int i = 0; i < r.Length; i++) r[i] = Math.Round(c.TGC.GainProfile[i].mV, 6);
      return r;
    }

    /// <summary>Gain each 0.02 µs from the holdoff: Pad before the first breakpoint, linear
    /// between breakpoints, up to the last.</summary>
    static double[] Expected(decimal holdoff, decimal pad, decimal[] times, decimal[] gains)
    {
      int n = (int)((times[times.Length - 1] - holdoff) / 0.02m) + 1;
      double[] r = new double[n];
      for (int k = 0; k < n; k++)
      {
        decimal t = holdoff + k * 0.02m;
        decimal g = pad;
        for (int i = 0; i + 1 < times.Length; i++)
          if (t >= times[i] && t <= times[i + 1])
            g = gains[i] + (gains[i + 1] - gains[i]) * (t - times[i]) / (times[i + 1] - times[i]);
        r[k] = Math.Round((double)g, 6);
      }
      return r;
    }
  }
}
