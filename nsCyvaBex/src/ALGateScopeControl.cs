using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace nsCyvaBex
{
	/// <summary>
	/// The scope with its gates: an ALScopeControl2 (scope) that draws the waveforms and the gates
	/// of one ALGateTree, beside an ALGateTreeViewControl that lists the same tree and edits its
	/// selected gate. Every board panel shows its waveforms and gates through one of these.
	/// </summary>
	public class ALGateScopeControl : System.Windows.Forms.UserControl, IXMLConfig
	{
		public ALScopeControl2 scope;
		protected ALGateTreeViewControl gateTreeView;
		protected System.ComponentModel.Container components = null;

		protected bool hideGateControls = false;
		protected string boardInfo = "";
		protected string MyConfigNodeName = "ALGateScopeControl";

		public ALGateScopeControl()
		{
			InitializeComponent();
			// The gate panel edits the scope's own tree; later trees reach it through
			// scope_NewGateTreeSelected.
			gateTreeView.GateTree = scope.GateTree;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected void InitializeComponent()
		{
			this.scope = new nsCyvaBex.ALScopeControl2();
			this.gateTreeView = new nsCyvaBex.ALGateTreeViewControl();
			this.SuspendLayout();
			// 
			// scope
			// 
			this.scope.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scope.Name = "scope";
			this.scope.NewGateTreeSelected += new delegateNewGateTreeSelected(this.scope_NewGateTreeSelected);
			// 
			// gateTreeView
			// 
			this.gateTreeView.Dock = System.Windows.Forms.DockStyle.Right;
			this.gateTreeView.Name = "gateTreeView";
			this.gateTreeView.Width = 310;
			this.gateTreeView.OnProgrammaticGatesRequest += new System.EventHandler(this.gateTreeView_OnProgrammaticGatesRequest);
			// 
			// ALGateScopeControl
			// 
			// The scope is added first, so the right-docked gate panel is laid out before the scope
			// fills what is left.
			this.Controls.Add(this.scope);
			this.Controls.Add(this.gateTreeView);
			this.Name = "ALGateScopeControl";
			this.Size = new System.Drawing.Size(600, 400);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The scope and the gate panel always share one tree: setting it on the scope raises
		/// NewGateTreeSelected, which hands it to the gate panel.
		/// </summary>
		public ALGateTree GateTree
		{
			get { return scope.GateTree; }
			set { scope.GateTree = value; }
		}

		protected void scope_NewGateTreeSelected(ALGateTree NewGateTree)
		{
			gateTreeView.GateTree = NewGateTree;
		}

		public void SetWaveform(int Channel, int NumChannels, ALWaveform wf)
		{
			scope.SetWaveform(Channel, NumChannels, wf);
		}

		public ALWaveform GetWaveform(int Channel)
		{
			return scope.GetWaveform(Channel);
		}

		public void SetDisplayChannel(int Channel)
		{
			scope.SetDisplayChannel(Channel);
		}

		public eDisplayMode DisplayMode
		{
			get { return scope.DisplayMode; }
			set { scope.DisplayMode = value; }
		}

		public ALFFTScopeControl2 FFTScope
		{
			get { return scope.FFTScope; }
			set { scope.FFTScope = value; }
		}

		public bool Persist
		{
			get { return scope.Persist; }
			set { scope.Persist = value; }
		}

		public bool LockingPersist
		{
			get { return scope.LockingPersist; }
			set { scope.LockingPersist = value; }
		}

		public bool UsePopupMenu
		{
			get { return scope.UsePopupMenu; }
			set { scope.UsePopupMenu = value; }
		}

		/// <summary>
		/// Hides the gate panel; the scope then takes the whole width.
		/// </summary>
		public bool HideGateControls
		{
			get { return hideGateControls; }
			set
			{
				hideGateControls = value;
				gateTreeView.Visible = !value;
			}
		}

		/// <summary>
		/// The same setting as HideGateControls, seen from the other side.
		/// </summary>
		public bool ShowGateControl
		{
			get { return !HideGateControls; }
			set { HideGateControls = !value; }
		}

		/// <summary>
		/// Shows the thickness choices in the gate editor and the thickness drawing on the scope.
		/// </summary>
		public bool ShowThicknessControls
		{
			get { return gateTreeView.ShowThicknessControls; }
			set
			{
				gateTreeView.ShowThicknessControls = value;
				scope.ShowThickness = value;
			}
		}

		/// <summary>
		/// The board's name and serial number, used as the caption of the programmatic gates form.
		/// </summary>
		public string BoardInfo
		{
			get { return boardInfo; }
			set { boardInfo = value; }
		}

		protected void gateTreeView_OnProgrammaticGatesRequest(object sender, EventArgs e)
		{
			FormProgrammaticGates f = new FormProgrammaticGates(this);
			if (boardInfo != null && boardInfo != "")
				f.Text = boardInfo;
			f.ShowDialog();
		}

		#region IXMLConfig Members
		public string ConfigNodeName
		{
			get { return MyConfigNodeName; }
			set { MyConfigNodeName = value; }
		}

		/// <summary>
		/// Writes a root element named ConfigNodeName holding this control's Settings and then the
		/// scope's XML, which carries the gate tree.
		/// </summary>
		public string ToXML()
		{
			Config c = new Config("<Settings/>");
			c["HideGateControls"] = HideGateControls.ToString();
			c["ShowThicknessControls"] = ShowThicknessControls.ToString();
			c["DisplayMode"] = DisplayMode.ToString();
			return "<" + MyConfigNodeName + ">" + c.ToXML() + scope.ToXML() + "</" + MyConfigNodeName + ">";
		}

		/// <summary>
		/// Settings that are missing or unreadable keep their current values. Any element other
		/// than Settings is taken as the scope's, which replaces the gate tree when it holds one.
		/// </summary>
		public void FromXML(string XMLText)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(XMLText);
			XmlElement root = doc.DocumentElement;
			MyConfigNodeName = root.Name;
			foreach (XmlNode n in root.ChildNodes)
			{
				if (n.NodeType != XmlNodeType.Element)
					continue;
				if (n.Name == "Settings")
				{
					Config c = new Config(n.OuterXml);
					try { HideGateControls = bool.Parse(c["HideGateControls"]); } catch { }
					try { ShowThicknessControls = bool.Parse(c["ShowThicknessControls"]); } catch { }
					try { DisplayMode = (eDisplayMode)Enum.Parse(typeof(eDisplayMode), c["DisplayMode"]); } catch { }
				}
				else
				{
					scope.FromXML(n.OuterXml);
				}
			}
		}
		#endregion
	}
}
