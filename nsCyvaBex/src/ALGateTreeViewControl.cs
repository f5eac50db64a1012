/*
 * Shows a gate tree as a TreeView beside a view of the selected gate, and keeps the two selections
 * in step. Setting GateTree moves the event subscriptions to the new tree and refills the nodes.
 * Clicking a node selects that gate in the tree and loads it into the view. Selection changes made
 * in the tree move the highlighted node without feeding back. The right-click menu adds a gate
 * following the chosen one or removes it, and the button only raises a request event for a host to
 * handle.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nsCyvaBex
{
	public class ALGateTreeViewControl : System.Windows.Forms.UserControl
	{
		protected System.ComponentModel.Container components;

		delegateNewGateTreeSelected newGateTreeSelectedHandlers;
		protected System.Windows.Forms.Panel pnlBorder;
		protected System.Windows.Forms.TreeView tvGateTree;
		protected ALGateViewControl alGateViewControl1;
		protected System.Windows.Forms.ContextMenu mnuRightClick;
		protected System.Windows.Forms.MenuItem menuItem1;
		protected System.Windows.Forms.MenuItem mnuRemoveGate;
		private System.Windows.Forms.Button bProgrammaticGates;
		protected ALGateTree MyGateTree;
		/// <summary>
		/// Set while the tree's own selection change moves the highlighted node, so AfterSelect
		/// does not call SelectGate back into the tree.
		/// </summary>
		protected bool SuppressAfterSelect;

		public ALGateTreeViewControl()
		{
			InitializeComponent();
			// The gate view stays disabled until a tree is set and a node is selected; see
			// EnableOrDisableControl.
			alGateViewControl1.Enabled = false;
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		protected void InitializeComponent()
		{ 
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ALGateTreeViewControl));
			this.pnlBorder = new System.Windows.Forms.Panel();
			this.tvGateTree = new System.Windows.Forms.TreeView();
			this.mnuRightClick = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuRemoveGate = new System.Windows.Forms.MenuItem();
			this.alGateViewControl1 = new nsCyvaBex.ALGateViewControl();
			this.bProgrammaticGates = new System.Windows.Forms.Button();
			this.pnlBorder.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlBorder
			// 
			this.pnlBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlBorder.Controls.Add(this.bProgrammaticGates);
			this.pnlBorder.Controls.Add(this.tvGateTree);
			this.pnlBorder.Controls.Add(this.alGateViewControl1);
			resources.ApplyResources(this.pnlBorder, "pnlBorder");
			this.pnlBorder.Name = "pnlBorder";
			// 
			// tvGateTree
			// 
			this.tvGateTree.ContextMenu = this.mnuRightClick;
			this.tvGateTree.HideSelection = false;
			resources.ApplyResources(this.tvGateTree, "tvGateTree");
			this.tvGateTree.Name = "tvGateTree";
			this.tvGateTree.ShowRootLines = false;
			this.tvGateTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvGateTree_AfterSelect);
			this.tvGateTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvGateTree_MouseDown);
			// 
			// mnuRightClick
			// 
			this.mnuRightClick.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.menuItem1,
																						  this.mnuRemoveGate});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			resources.ApplyResources(this.menuItem1, "menuItem1");
			this.menuItem1.Click += new System.EventHandler(this.mnuAddGate);
			// 
			// mnuRemoveGate
			// 
			this.mnuRemoveGate.Index = 1;
			resources.ApplyResources(this.mnuRemoveGate, "mnuRemoveGate");
			this.mnuRemoveGate.Click += new System.EventHandler(this.mnuRemoveGate_Click);
			// 
			// alGateViewControl1
			// 
			this.alGateViewControl1.Gate = null;
			resources.ApplyResources(this.alGateViewControl1, "alGateViewControl1");
			this.alGateViewControl1.Name = "alGateViewControl1";
			// 
			// bProgrammaticGates
			// 
			resources.ApplyResources(this.bProgrammaticGates, "bProgrammaticGates");
			this.bProgrammaticGates.Name = "bProgrammaticGates";
			this.bProgrammaticGates.UseVisualStyleBackColor = true;
			this.bProgrammaticGates.Click += new System.EventHandler(this.bProgrammaticGates_Click);
			// 
			// ALGateTreeViewControl
			// 
			this.Controls.Add(this.pnlBorder);
			this.Name = "ALGateTreeViewControl";
			resources.ApplyResources(this, "$this");
			this.pnlBorder.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public event delegateNewGateTreeSelected NewGateTreeSelected
		{
			add { newGateTreeSelectedHandlers += value; }
			remove { newGateTreeSelectedHandlers -= value; }
		}

		protected void FireNewGateTreeSelected(ALGateTree NewGateTree)
		{
			if(newGateTreeSelectedHandlers != null)
				newGateTreeSelectedHandlers(MyGateTree);
		}

		protected void FillControl()
		{
			// Nodes are rebuilt from scratch each time; with no tree the view is left empty.
			tvGateTree.Nodes.Clear();
			if(MyGateTree != null)
				MyGateTree.SetupTreeView(tvGateTree, true);
			tvGateTree.ExpandAll();
		}

		public bool ShowThicknessControls
		{
			get {return alGateViewControl1.ShowThickness;}
			set {alGateViewControl1.ShowThickness = value;}
		}

		public ALGateTree GateTree
		{
			set
			{
				// Reassigning the same tree does nothing, so no duplicate subscriptions are added.
				if(MyGateTree != value)
				{
					// Unhook the old tree first so its events no longer reach this control.
					if(MyGateTree != null)
					{	// remove old
						MyGateTree.SelectedGateChanged -= new delegateSelectedGateChanged (MyGateTree_SelectedGateChanged);
						MyGateTree.GateTreeModified -= new delegateGateTreeModified(MyGateTree_GateTreeChanged);
					}
					MyGateTree = value;
					if(MyGateTree != null)
					{	// add new
						MyGateTree.SelectedGateChanged +=new delegateSelectedGateChanged (MyGateTree_SelectedGateChanged);
						MyGateTree.GateTreeModified +=new delegateGateTreeModified(MyGateTree_GateTreeChanged);
					}
					EnableOrDisableControl();
					FireNewGateTreeSelected(MyGateTree);
					FillControl();
				}
			}
			get {return MyGateTree;}
		}

		protected void EnableOrDisableControl()
		{
			alGateViewControl1.Enabled = ((MyGateTree != null) && (tvGateTree.SelectedNode != null));
		}

		protected void tvGateTree_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			e.Cancel = true;
		}

		protected void tvGateTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(!SuppressAfterSelect)
			{
				// Gates are looked up by the node's text, so node labels must equal gate names.
				MyGateTree.SelectGate(tvGateTree.SelectedNode.Text);
				alGateViewControl1.Gate = MyGateTree.SelectedGate;
				EnableOrDisableControl();
			}
		}

		/// <summary>
		/// Checks this node, then searches its children depth-first; the first node whose text
		/// equals Name wins, or null if there is none.
		/// </summary>
		protected TreeNode FindTreeNodeRecursive(string Name, TreeNode Node)
		{
			if(Node.Text == Name)
				return Node;
			else
				return FindTreeNode(Name, Node.Nodes);
		}

		protected TreeNode FindTreeNode(string Name, TreeNodeCollection Nodes)
		{
			TreeNode TreeNodeFound = null;
			// Stops at the first sibling whose subtree holds a match.
			foreach(TreeNode tn in Nodes)
			{
				TreeNodeFound = FindTreeNodeRecursive(Name, tn);
				if(TreeNodeFound != null)
					break;
			}
			return TreeNodeFound;
		}

		protected void MyGateTree_SelectedGateChanged()
		{
			SuppressAfterSelect = true;
			// If no node carries the selected name, the highlight stays put but the gate view is
			// still updated.
			TreeNode Node = FindTreeNode(MyGateTree.SelectedGateName, tvGateTree.Nodes);
			if(Node != null)
				tvGateTree.SelectedNode = Node;
			alGateViewControl1.Gate = MyGateTree.SelectedGate;
			SuppressAfterSelect = false;
		}

		protected void MyGateTree_GateTreeChanged()
		{
			FillControl();
		}

		protected void mnuAddGate(object sender, System.EventArgs e)
		{
			if(tvGateTree.SelectedNode != null)
			{
				ALGateTreeNode SelectedGate = (ALGateTreeNode)MyGateTree.GetGate(tvGateTree.SelectedNode.Text);
				// Walks up through FollowedGateName to limit depth: a gate may follow the selected
				// one only if Absolute is reached within two steps. Example: with A following
				// Absolute and B following A, selecting B passes (B, then A, then Absolute).
				// Selecting a gate C that follows B is refused, because B and A are both
				// non-Absolute.
				if(SelectedGate.GateName != "Absolute")
				{
					ALGateTreeNode PreviousGate = (ALGateTreeNode) MyGateTree.GetGate(SelectedGate.FollowedGateName);
					if(PreviousGate.GateName != "Absolute")
					{
						ALGateTreeNode FirstGate = (ALGateTreeNode)MyGateTree.GetGate(PreviousGate.FollowedGateName);
						if(FirstGate.GateName != "Absolute")
						{
							MessageBox.Show("Sorry, gates may only follow two levels deep.");
							return;
						}
					}
				}
				frmAddGate frmAG = new frmAddGate(MyGateTree, SelectedGate);
				DialogResult dr = frmAG.ShowDialog();
				if (dr == DialogResult.OK)
				{
                    // The new gate follows the selected node's gate and is then selected in the
                    // tree by its new name.
                    MyGateTree.AddGate(new ALGateSettings(frmAG.NewGate.StartInSeconds,
                                                            frmAG.NewGate.LengthInSeconds, 
                                                            frmAG.NewGate.ThresholdVoltage,
                                                            frmAG.NewGate.AbsoluteThreshold,
                                                            frmAG.NewGate.PeakMode,
                                                            frmAG.NewGate.Channel), 
                                                            frmAG.NewGateName,
                                                            SelectedGate.Name,
                                                            frmAG.NewGate.Color);
					MyGateTree.SelectGate(frmAG.NewGateName);
				}
			}
		}

		/// <summary>
		/// Any mouse button moves the selection to the node under the pointer, so the right-click
		/// menu acts on that node. Setting SelectedNode can raise AfterSelect as a normal click
		/// does.
		/// </summary>
		protected void tvGateTree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//select the gate the user clicked on before activating the right click menu
			tvGateTree.SelectedNode = tvGateTree.GetNodeAt(e.X, e.Y);
		}

		protected void mnuRemoveGate_Click(object sender, System.EventArgs e)
		{
			if(tvGateTree.SelectedNode != null)
			{
				string GateToDelete = tvGateTree.SelectedNode.Text;
				// Matches by node text; the Absolute root gate is the only gate this menu refuses
				// to remove.
				if(GateToDelete != "Absolute")
				{
					MyGateTree.RemoveGate(GateToDelete);
				}
				else
				{
					MessageBox.Show("The absolute gate may not be deleted.");
				}
			}
		}
        private void bProgrammaticGates_Click(object sender, EventArgs e)
        {
            FireProgrammaticGatesRequest();
        }
        public event EventHandler OnProgrammaticGatesRequest;
        /// <summary>
        /// Sends a null EventArgs, so handlers must not read it.
        /// </summary>
        private void FireProgrammaticGatesRequest()
        {
            if (OnProgrammaticGatesRequest != null)
                OnProgrammaticGatesRequest(this, null);
        }
    }
}
