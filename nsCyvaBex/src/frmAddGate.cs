/*
 * A modal dialog for adding a named gate under an existing node of a gate tree. The constructor
 * takes the tree and parent and seeds the view control with a new red child gate built from the
 * parent's LengthInSeconds. OK closes the dialog only when the typed name is non-empty and not
 * already in the tree. The caller then reads NewGate and NewGateName separately, because the gate
 * node is created with an empty name.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace nsCyvaBex
{
	/// <summary>
	/// Summary description for frmAddGate.
	/// </summary>
	public class frmAddGate : System.Windows.Forms.Form
	{
		protected nsCyvaBex.ALGateViewControl alGateViewControl1;
		protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.TextBox txtGateName;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		protected System.ComponentModel.Container components = null;

		protected ALGateTree MyGateTree;
		protected ALGateTreeNode MyParentNode;

		/// <summary>
		/// Parameterless form for designer use; the tree and parent fields stay null.
		/// </summary>
		protected frmAddGate()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public frmAddGate(ALGateTree GateTree, ALGateTreeNode ParentNode)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Both are required: btnOK_Click looks names up in the tree, and the seeded gate is
			// attached to the parent.
			if( GateTree == null || ParentNode == null )
				throw new System.ApplicationException("Error in frmAddGate constructor: parameters must not be null.");

			MyGateTree = GateTree;
			MyParentNode = ParentNode;

			alGateViewControl1.Gate = new ALGateTreeNode( new ALGateSettings(0, ParentNode.LengthInSeconds, 0.1M, false, nsCyvaBex.ALPeakMode.Absolute, 0), "", Color.Red, ParentNode );

		}

		// accessor method that allows the user of the dialog to get a copy of the set of gates that it created.
		// This can be used to copy the gates back into the tree.
		public ALGateTreeNode NewGate
		{
			get
			{ 
				// Returns whatever gate the view control currently holds, including edits the user
				// made in it.
				return (ALGateTreeNode)alGateViewControl1.Gate;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAddGate));
            this.alGateViewControl1 = new nsCyvaBex.ALGateViewControl();
            this.label1 = new System.Windows.Forms.Label();
            this.txtGateName = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // alGateViewControl1
            // 
            this.alGateViewControl1.AccessibleDescription = null;
            this.alGateViewControl1.AccessibleName = null;
            resources.ApplyResources(this.alGateViewControl1, "alGateViewControl1");
            this.alGateViewControl1.BackgroundImage = null;
            this.alGateViewControl1.Font = null;
            this.alGateViewControl1.Gate = null;
            this.alGateViewControl1.Name = "alGateViewControl1";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // txtGateName
            // 
            this.txtGateName.AccessibleDescription = null;
            this.txtGateName.AccessibleName = null;
            resources.ApplyResources(this.txtGateName, "txtGateName");
            this.txtGateName.BackgroundImage = null;
            this.txtGateName.Font = null;
            this.txtGateName.Name = "txtGateName";
            // 
            // btnOK
            // 
            this.btnOK.AccessibleDescription = null;
            this.btnOK.AccessibleName = null;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.BackgroundImage = null;
            this.btnOK.Font = null;
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            // 
            // frmAddGate
            // 
            this.AcceptButton = this.btnOK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtGateName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.alGateViewControl1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = null;
            this.Name = "frmAddGate";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		public string NewGateName
		{
			get
			{
				return txtGateName.Text;
			}
		}

		/// <summary>
		/// Cancel needs no handler, since btnCancel's DialogResult closes the form.
		/// </summary>
		protected void btnOK_Click(object sender, System.EventArgs e)
		{
			// some simple input validation...

			// first make sure the node name doesn't already exist
			if( MyGateTree.GetGate(txtGateName.Text) != null )
			{
				// Uniqueness is checked first, by looking up the exact text in the whole tree, and
				// a clash leaves the dialog open.
				MessageBox.Show("There already exists a gate called '" + txtGateName.Text + "'.  Please pick a unique name.");
				return;
			}

			// make sure node name entry is not an empty string
			if( txtGateName.Text == "" )
			{
				MessageBox.Show("You must enter a valid gate name.");
				return;
			}

			// Setting DialogResult to OK is what tells ShowDialog callers to read NewGate and
			// NewGateName.
			this.DialogResult = DialogResult.OK;
			this.Close();			
		}

    }
}
