using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace nsCyvaBex
{
	/// <summary>
	/// Sets a panel's gates by typing them: one line per gate, with its name, the gate it follows,
	/// start and length in microseconds, threshold in volts, peak mode and channel. Apply writes
	/// the lines into the gate tree of the panel's ALGateScopeControl.
	/// </summary>
	public class FormProgrammaticGates : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Label lblHelp;
		protected System.Windows.Forms.TextBox txtGates;
		protected System.Windows.Forms.Button btnApply;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		protected System.ComponentModel.Container components = null;

		protected ALGateScopeControl MyGateControl;

		/// <summary>
		/// Numbers are written and read with a decimal point, whatever the machine's culture.
		/// </summary>
		protected static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		/// <summary>
		/// One parsed line.
		/// </summary>
		protected class GateLine
		{
			public string Name;
			public string Follows;
			public ALGateSettings Settings;
		}

		public FormProgrammaticGates(ALGateScopeControl GateControl)
		{
			InitializeComponent();
			if (GateControl == null)
				throw new System.ApplicationException("Error in FormProgrammaticGates constructor: the gate control must not be null.");
			MyGateControl = GateControl;
			FillText();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected void InitializeComponent()
		{
			this.lblHelp = new System.Windows.Forms.Label();
			this.txtGates = new System.Windows.Forms.TextBox();
			this.btnApply = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblHelp
			// 
			this.lblHelp.Location = new System.Drawing.Point(12, 9);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(560, 30);
			this.lblHelp.Text = "One gate per line: Name, Follows, Start (us), Length (us), Threshold (V), Mode, Channel. " +
				"Mode is RisingEdgeCrossing, FallingEdgeCrossing or Data. Lines starting with # are ignored.";
			// 
			// txtGates
			// 
			this.txtGates.AcceptsReturn = true;
			this.txtGates.Font = new System.Drawing.Font("Courier New", 9F);
			this.txtGates.Location = new System.Drawing.Point(12, 42);
			this.txtGates.Multiline = true;
			this.txtGates.Name = "txtGates";
			this.txtGates.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtGates.Size = new System.Drawing.Size(560, 250);
			this.txtGates.WordWrap = false;
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(335, 302);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 23);
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(416, 302);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(497, 302);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			// 
			// FormProgrammaticGates
			// 
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(584, 337);
			this.Controls.Add(this.lblHelp);
			this.Controls.Add(this.txtGates);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormProgrammaticGates";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Programmatic Gates";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Writes the tree's gates, parents before their followers.
		/// </summary>
		protected void FillText()
		{
			ALGateTree tree = MyGateControl.GateTree;
			StringBuilder sb = new StringBuilder();
			sb.Append("# Name, Follows, Start (us), Length (us), Threshold (V), Mode, Channel\r\n");
			if (tree != null)
			{
				foreach (string name in tree.GetAllGateNames())
				{
					ALGate g = tree.GetGate(name);
					sb.Append(String.Format(Inv, "{0}, {1}, {2:0.000}, {3:0.000}, {4:0.000}, {5}, {6}\r\n",
						name, g.FollowedGateName, g.StartInSeconds * 1000000M, g.LengthInSeconds * 1000000M,
						g.ThresholdVoltage, g.PeakMode, g.Channel));
				}
			}
			txtGates.Text = sb.ToString();
		}

		/// <summary>
		/// Reads every line before anything is changed, so a bad line leaves the tree as it was.
		/// A gate may only follow Absolute or a gate on an earlier line.
		/// </summary>
		protected List<GateLine> ParseText()
		{
			List<GateLine> lines = new List<GateLine>();
			List<string> names = new List<string>();
			string[] text = txtGates.Text.Replace("\r", "").Split('\n');
			for (int i = 0; i < text.Length; i++)
			{
				string t = text[i].Trim();
				if (t == "" || t.StartsWith("#"))
					continue;
				string[] f = t.Split(',');
				if (f.Length != 7)
					throw new ApplicationException(String.Format("Line {0}: expected 7 fields, found {1}.", i + 1, f.Length));
				GateLine gl = new GateLine();
				gl.Name = f[0].Trim();
				gl.Follows = f[1].Trim();
				if (gl.Name == "")
					throw new ApplicationException(String.Format("Line {0}: the gate needs a name.", i + 1));
				if (names.Contains(gl.Name))
					throw new ApplicationException(String.Format("Line {0}: there is already a gate called '{1}'.", i + 1, gl.Name));
				if (gl.Name != ALGateTree.AbsoluteGateName && !names.Contains(gl.Follows) && gl.Follows != ALGateTree.AbsoluteGateName)
					throw new ApplicationException(String.Format("Line {0}: gate '{1}' follows '{2}', which is not on an earlier line.", i + 1, gl.Name, gl.Follows));
				try
				{
					ALPeakMode mode = (ALPeakMode)Enum.Parse(typeof(ALPeakMode), f[5].Trim(), true);
					if (gl.Name == ALGateTree.AbsoluteGateName)
						mode = ALPeakMode.Absolute;
					gl.Settings = new ALGateSettings(
						decimal.Parse(f[2].Trim(), NumberStyles.Float, Inv) / 1000000M,
						decimal.Parse(f[3].Trim(), NumberStyles.Float, Inv) / 1000000M,
						decimal.Parse(f[4].Trim(), NumberStyles.Float, Inv),
						false, mode, int.Parse(f[6].Trim(), Inv));
				}
				catch (Exception ex)
				{
					throw new ApplicationException(String.Format("Line {0}: {1}", i + 1, ex.Message));
				}
				names.Add(gl.Name);
				lines.Add(gl);
			}
			return lines;
		}

		/// <summary>
		/// Gates missing from the text are removed. A gate that keeps the gate it follows is changed
		/// in place; one that follows another gate now, or is new, is added afresh, keeping its old
		/// color and collection settings when it had them. Absolute itself is never removed.
		/// </summary>
		protected void ApplyText()
		{
			List<GateLine> lines = ParseText();
			ALGateTree tree = MyGateControl.GateTree;

			Dictionary<string, Color> colors = new Dictionary<string, Color>();
			Dictionary<string, ALGateCollectionSettings> collect = new Dictionary<string, ALGateCollectionSettings>();
			List<string> wanted = new List<string>();
			foreach (GateLine gl in lines)
				wanted.Add(gl.Name);
			foreach (string name in tree.GetAllGateNames())
			{
				ALGate g = tree.GetGate(name);
				colors[name] = g.GateColor;
				collect[name] = g.CollectionSettings;
			}
			foreach (string name in tree.GetAllGateNames())
			{
				// A removed parent takes its followers with it, so each name is looked up again.
				if (name != ALGateTree.AbsoluteGateName && !wanted.Contains(name) && tree.GetGate(name) != null)
					tree.RemoveGate(name);
			}

			foreach (GateLine gl in lines)
			{
				ALGate g = tree.GetGate(gl.Name);
				if (g != null && (gl.Name == ALGateTree.AbsoluteGateName || g.FollowedGateName == gl.Follows))
				{
					g.StartInSeconds = gl.Settings.StartInSeconds;
					g.LengthInSeconds = gl.Settings.LengthInSeconds;
					g.ThresholdVoltage = gl.Settings.ThresholdVoltage;
					g.PeakMode = gl.Settings.PeakMode;
					g.Channel = gl.Settings.Channel;
				}
				else
				{
					if (g != null)
						tree.RemoveGate(gl.Name);
					Color c = colors.ContainsKey(gl.Name) ? colors[gl.Name] : Color.Red;
					ALGate added = tree.AddGate(gl.Settings, gl.Name, gl.Follows, c);
					if (added != null && collect.ContainsKey(gl.Name))
						added.CollectionSettings = collect[gl.Name];
				}
			}
		}

		/// <summary>
		/// Returns false, after telling the user why, when the text could not be applied.
		/// </summary>
		protected bool TryApply()
		{
			try
			{
				ApplyText();
				FillText();
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Programmatic Gates");
				return false;
			}
		}

		protected void btnApply_Click(object sender, System.EventArgs e)
		{
			TryApply();
		}

		protected void btnOK_Click(object sender, System.EventArgs e)
		{
			if (TryApply())
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}
	}
}
