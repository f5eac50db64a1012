using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using nsCyvaBex;
using nsNorriRix.nsAPI;

namespace nsExample
{
	/// <summary>
	/// The host's part for the controls: an AcqMultiControl that is given its boards at start, the
	/// buttons for its public calls, its status, error and collect-done events in a list, and the
	/// FFT and results windows that its board panels ask for. The controls read their settings
	/// files from the current directory, so it is started from its output folder.
	/// </summary>
	public class ExampleForm : Form
	{
		public AcqMultiControl acq = new AcqMultiControl();
		public ListBox log = new ListBox();
		public Button bFreeRun, bStop, bSingleShot, bCollect, bSTOP, bSave, bLoad;
		public NumericUpDown nCount = new NumericUpDown();
		public TextBox tbFile = new TextBox();
		public CheckBox cbGates = new CheckBox();
		private int received;

		[STAThread]
		static void Main()
		{
			Application.Run(new ExampleForm());
		}

		public ExampleForm()
		{
			Text = "Digitizer example";
			Size = new Size(1024, 920);
			FlowLayoutPanel bar = new FlowLayoutPanel();
			bar.Dock = DockStyle.Top;
			bar.Height = 30;
			bFreeRun = AddButton(bar, "Free Run", delegate { acq.StartFreeRunning(); });
			bStop = AddButton(bar, "Stop", delegate { acq.StopFreeRunning(); });
			bSingleShot = AddButton(bar, "Single Shot", delegate { acq.CollectSingleShot(); });
			nCount.Maximum = 1000000;
			nCount.Minimum = 1;
			nCount.Value = 100;
			nCount.Width = 70;
			bar.Controls.Add(nCount);
			bCollect = AddButton(bar, "Collect N", delegate { Collect((int)nCount.Value); });
			bSTOP = AddButton(bar, "STOP", delegate { acq.STOPCollecting(); });
			tbFile.Text = "settings.xml";
			bar.Controls.Add(tbFile);
			bSave = AddButton(bar, "Save", delegate { File.WriteAllText(tbFile.Text, acq.ToXML()); Log("Saved " + tbFile.Text); });
			bLoad = AddButton(bar, "Load", delegate {
				acq.FromXML(File.ReadAllText(tbFile.Text));
				cbGates.Checked = !acq.HideGateControls;
				Log("Loaded " + tbFile.Text);
			});
			cbGates.Text = "Gate tree";
			cbGates.CheckedChanged += delegate { acq.HideGateControls = !cbGates.Checked; };
			bar.Controls.Add(cbGates);

			log.Dock = DockStyle.Bottom;
			log.Height = 90;
			acq.Dock = DockStyle.Fill;
			Controls.Add(acq);
			Controls.Add(log);
			Controls.Add(bar);

			acq.statusEvent += delegate(string s) { Log("Status: " + s); };
			acq.displayErrorEvent += delegate(string s) { Log("Error: " + s); };
			acq.dataEvent += delegate(int b, AcqResult[] r, uint t, uint m) { Interlocked.Add(ref received, r.Length); return true; };
			// Collect N pressed while one runs is refused with an error of its own; the running
			// one goes on, so its count and scope updates are left to its own collect-done.
			acq.collectDoneEvent += delegate(bool error, string s) {
				if (error) { Log("Collect error: " + s); return; }
				Log(string.Format("Collect done: {0} results", Interlocked.Exchange(ref received, 0)));
				BeginInvoke(new MethodInvoker(acq.StopWaveformUpdating));
			};
			acq.eventOpenFFT += OpenFFT;
			acq.eventOpenResults += OpenResults;

			try { acq.Init(false, false); }
			catch (Exception ex) { Log("Error: " + ex.Message); return; }
			// A new scope spans 10 ns, and free run captures what the scope spans: start on the gates.
			foreach (ALGateScopeControl g in acq.GateControls)
				g.scope.FitAllGates(true);
			cbGates.Checked = true;
		}

		private Button AddButton(Control bar, string text, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.AutoSize = true;
			b.Click += delegate(object s, EventArgs e) {
				try { click(s, e); }
				catch (Exception ex) { Log("Error: " + ex.Message); }
			};
			bar.Controls.Add(b);
			return b;
		}

		/// <summary>
		/// N captures from every enabled board, ten to a data event; the scope shows the latest
		/// until collect-done.
		/// </summary>
		private void Collect(int n)
		{
			acq.AsyncCollectData(n, Math.Min(n, 10), true);
			acq.StartWaveformUpdating();
		}

		/// <summary>
		/// The events come from collection threads, so the line is added on the form's thread.
		/// </summary>
		public void Log(string s)
		{
			if (InvokeRequired) { BeginInvoke(new Action<string>(Log), s); return; }
			log.Items.Add(DateTime.Now.ToString("HH:mm:ss ") + s);
			log.TopIndex = log.Items.Count - 1;
		}

		/// <summary>
		/// A window with an FFT scope that the panel's scope feeds while it is open (its menu shows
		/// the FFT's region on the panel's scope, where it can be moved).
		/// </summary>
		private void OpenFFT(IFormInterface cnt)
		{
			ALFFTScopeControl2 fft = new ALFFTScopeControl2();
			fft.Dock = DockStyle.Fill;
			Form f = new Form();
			f.Text = "FFT " + cnt.MyName;
			f.Size = new Size(700, 450);
			f.Controls.Add(fft);
			// The FFT runs on the part of the waveform that the scope spans now.
			fft.FFTStartInSeconds = cnt.GateControl.scope.ScopeDisplayStartTimeInSeconds;
			fft.FFTLengthInSeconds = cnt.GateControl.scope.ScopeDisplayLengthInSeconds;
			cnt.GateControl.FFTScope = fft;
			f.FormClosed += delegate { if (cnt.GateControl.FFTScope == fft) cnt.GateControl.FFTScope = null; };
			f.Show(this);
		}

		/// <summary>
		/// A window listing the gate results of each capture that the panel raises (single shot
		/// and free run), and its free run errors.
		/// </summary>
		private void OpenResults(IFormInterface cnt)
		{
			Form f = new Form();
			ListBox lb = new ListBox();
			lb.Dock = DockStyle.Fill;
			f.Text = "Results " + cnt.MyName;
			f.Size = new Size(700, 300);
			f.Controls.Add(lb);
			Action<string> add = delegate(string s) {
				if (lb.Items.Count > 500) lb.Items.RemoveAt(0);
				lb.Items.Add(s);
				lb.TopIndex = lb.Items.Count - 1;
			};
			delegateFreeRunResult res = delegate(AcqResult r) {
				string s = "";
				foreach (GateResultElement g in r.GateResults)
					if (g != null) s += g.Follower ? string.Format("{0}: TRE {1}  ", g.Name, g.TRE)
						: string.Format("{0}: PPA {1} TPP {2} NPA {3} TNP {4}  ", g.Name, g.PPA, g.TPP, g.NPA, g.TNP);
				if (f.IsHandleCreated) f.BeginInvoke(add, s);
			};
			delegateFreeRunError err = delegate(string s) { if (f.IsHandleCreated) f.BeginInvoke(add, "Error: " + s); };
			cnt.eventFreeRunResult += res;
			cnt.eventFreeRunError += err;
			f.FormClosed += delegate { cnt.eventFreeRunResult -= res; cnt.eventFreeRunError -= err; };
			f.Show(this);
		}
	}
}
