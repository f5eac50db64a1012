using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;

namespace nsCyvaBex
{
    /// <summary>
    /// ALGateTree is the main class that handles collections of gates and parent-child relationships. 
    /// It contains three classes: ALGateTree, ALGateTreeNode, and AbsoluteGate.  The absolute gate is a special type of
    /// node with no parent, it is the root of the tree.  In general, you only need to work with 
    /// ALGateTree, which creates the other node types when you add or select gates with 'AddChildGate' and 'SelectGate.'
    /// </summary>
    public class ALGateTree:IXML
    {
        /// <summary>
        /// Name of the fixed gate that follows time from trigger.
        /// </summary>
        public const string AbsoluteGateName = "Absolute";
        /// <summary>
        /// Name of the gate that contains the threshold crossing for the waveform.
        /// </summary>
        public const string FollowingWaveformGateName = "Waveform";

        protected bool MyGatesLocked = false;

        /// <summary>
        /// Creates a gate tree containing only the absolute gate.
        /// </summary>
        public ALGateTree()
        {
            MyHeadNode = ALGateTreeNode.CreateZeroGateNode();
        }


        #region ALGateTree class events

        /// <summary>
        /// An event that's called every time the gate tree is modified, including: adding or removing gates,
        /// changing gate names, or changing gate colors.  Note that changing any gate setting such as length only causes
        /// GateTreeGateModifed to be called.
        /// </summary>
        public event delegateGateTreeModified GateTreeModified;
        protected void FireGateTreeModified()
        {
            if (GateTreeModified != null)
                GateTreeModified();
        }
        /// <summary>
        /// An event that is fired whenever any setting of any gate is modifed.
        /// </summary>
        public event delegateGateTreeGateModified GateTreeGateModified;
        protected void FireGateTreeGateModified()
        {
            if (GateTreeGateModified != null)
                GateTreeGateModified();
        }

        /// <summary>
        /// An event that is fired whenever a new gate is selected.
        /// </summary>
        public event delegateSelectedGateChanged SelectedGateChanged;
        protected void FireSelectedGateChanged()
        {
            if (SelectedGateChanged != null)
                SelectedGateChanged();
        }
        protected void Child_GateModified()
        {
            FireGateTreeGateModified();
        }
        #endregion

        /// <summary>
        /// Adds a new gate to the gate tree.  Triggers/starts relative to the followed gate.
        /// </summary>
        /// <param name="Settings">Structure containing gate settings.</param>
        /// <param name="NewName">The name of the new gate.</param>
        /// <param name="FollowsName">The name of the existing gate to follow.</param>
        /// <param name="NewColor">The color to display the gate in on the oscilloscope.</param>
        /// <returns>Returns null value if the followed gate doesn't exist. Returns new ALGate object if successful.</returns>
        public  ALGate AddGate(ALGateSettings Settings,string NewName,string FollowsName, System.Drawing.Color NewColor)
        {
            ALGate newalg = null;

            ALGateTreeNode followNode;

            if (FollowsName == AbsoluteGateName)
            {
                followNode = MyHeadNode;
            }
            else
            {
                followNode = MyHeadNode.FindChild(FollowsName);
            }

            if (followNode != null)
            {
                // The name check searches the whole tree, not just the followed node, so names are
                // unique across all gates.
                if (MyHeadNode.FindChild(NewName) == null)
                {
                    newalg = followNode.AddChildGate(Settings, NewName, NewColor);
                }
                else
                {
                    throw new ApplicationException("Tried to add a gate called '" + NewName + "' but gate already exists.");
                }
            }
            // Selection and the modified event only apply when a gate was actually added; an
            // unknown followed name returns null but still fires GateTreeModified.
            if (newalg != null)
            {
                SelectGate(NewName);
            }
            FireGateTreeModified();
            if (newalg != null)
            {
                // The handler is attached after GateTreeModified fires, so listeners to that event
                // will not see settings changes made on the new gate during the callback chained
                // to it.
                newalg.GateModified += new delegateGateModified(Child_GateModified);
            }
            return newalg;
        }

        /// <summary>
        /// Removes an existing gate, and all of its children.
        /// </summary>
        /// <param name="GateName">The name of the gate to remove</param>
        public  void RemoveGate(string GateName)
        {
            if (GateName == AbsoluteGateName)
            {
                throw new ApplicationException("Error, can't remove the absolute gate.");
            }

            ALGateTreeNode todelete = MyHeadNode.FindChild(GateName);
            if (todelete == null)
            {
                throw new ApplicationException("Tried to remove a non-existent gate.");
            }
            // A gate's parent is looked up by the name it records as followed, so gate names must
            // stay unique for this to find the right node.
            ALGateTreeNode parent = MyHeadNode.FindChild(todelete.FollowedGateName);
            if (parent == null)
            {
                throw new ApplicationException("Unexpected error, unable to find parent node of a child.");
            }
            // RemoveChild drops the whole subtree, so every gate that follows the removed one goes
            // with it.
            parent.RemoveChild(GateName);
            if (MySelectedNode != null && MyHeadNode.FindChild(MySelectedNode.Name) != MySelectedNode)
                MySelectedNode = null;


            FireGateTreeModified();
        }

        /// <summary>
        /// Returns the smallest gate start time in the tree. 
        /// </summary>
        /// <param name="IncludeWaveformGate">Flag to determine whether to include waveform gate in calculation.</param>
        /// <returns></returns>
        public decimal GetGatesStartTime(bool IncludeWaveformGate)
        {
            string [] allnames = GetAllGateNames();
            // MaxValue marks "no gate seen"; if every gate is skipped, the result falls back to 0.
            decimal starttime = decimal.MaxValue;
            foreach(string name in allnames)
            {
                // Despite the parameter name, the flag decides whether the Absolute gate is
                // included; the Waveform gate is never excluded here.
                if (IncludeWaveformGate || (name != AbsoluteGateName ))
                {
                    ALGate g = GetGate(name);
                    if (g.AbsoluteStartInSeconds < starttime)
                        starttime = g.AbsoluteStartInSeconds;
                }
            }
            if (starttime == decimal.MaxValue)
                starttime = 0.0m;

            return starttime;
            
        }
        /// <summary>
        /// Returns the largets gate end time in the tree.
        /// </summary>
        /// <param name="IncludeWaveformGate">Flag to determine whether to include waveform gate in calculation.</param>
        /// <returns></returns>
        public decimal GetGatesEndTime(bool IncludeWaveformGate)
        {
            string[] allnames = GetAllGateNames();
            // Minus one marks "no gate seen"; with nothing counted the end time becomes 10
            // nanoseconds so later ranges are not zero wide.
            decimal endtime = -1;
            foreach (string name in allnames)
            {
                if (IncludeWaveformGate || (name != AbsoluteGateName))
                {
                    ALGate g = GetGate(name);
                    if (g.LengthInSeconds + g.AbsoluteStartInSeconds > endtime)
                        endtime = g.AbsoluteStartInSeconds + g.LengthInSeconds;
                }
            }
            if (endtime == -1)
                endtime = 0.00000001m;
            return endtime;
        }
        /// <summary>
        /// Selects a gate to be returned with ALGateTree.GetSelectedGate().
        /// </summary>
        /// <param name="Name">The name of the gate to select.</param>
        /// <returns>Returns false when the given named gate doesn't exist, true if successful gate selection.</returns>
        public  bool SelectGate(string Name)
        {
            bool success;
            // The lookup runs before the "NONE" check, so a gate actually named NONE can never be
            // selected.
            ALGateTreeNode foundnode = MyHeadNode.FindChild(Name);
            if (Name == "NONE")
            {
                success = true;
                // Clearing the selection does not fire SelectedGateChanged, unlike selecting a
                // gate.
                MySelectedNode = null;
            }
            else if (foundnode == null)
            {
                success = false;
            }
            else
            {
                MySelectedNode = foundnode;
                FireSelectedGateChanged();
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns the gate tree node with given gate name.
        /// </summary>
        /// <param name="Name">Gate name.</param>
        /// <returns>Returns null if gate does not exit in tree, otherwise returns the ALGate node.</returns>
        public  ALGateTreeNode GetGateTreeNode(string Name)
        {
            return MyHeadNode.FindChild(Name);
        }

        /// <summary>
        /// Returns the gate in the tree with given gate name.
        /// </summary>
        /// <param name="Name">Gate name.</param>
        /// <returns>Returns null if gate does not exit in tree, otherwise returns the ALGate node.</returns>
        public ALGate GetGate(string Name)
        {
            // FindChild gives null for an unknown name.
            return MyHeadNode.FindChild(Name);
        }

        /// <summary>
        /// Returns the currently selected gate,
        /// </summary>
        /// <returns>Returns the currently selected gate, or null value if no gate is selected.</returns>
        public  ALGate SelectedGate
        {
            get
            {
                if (MySelectedNode != null)
                {
                    return MySelectedNode;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the name of the currently selected gate.
        /// </summary>
        /// <returns>Returns the name of the currently selected gate, or null value if no gate is selected.</returns>
        public string SelectedGateName
        {
            get
            {
                if (MySelectedNode != null)
                {
                    return MySelectedNode.Name;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns an array of strings with the names of all gates in the tree.
        /// </summary>
        /// <returns>Returns an array of strings with the names of all gates in the tree.</returns>
        public string[] GetAllGateNames()
        {
            ArrayList Names = new ArrayList();
            if (MyHeadNode != null)
            {
                MyHeadNode.GetAllNodeNames(Names);
                return (string[])Names.ToArray(typeof(string));
            }
            else
                return null;
        }

        /// <summary>
        /// Sets up .NET windows.forms treeview using gate names from the tree.
        /// </summary>
        /// <param name="TV"></param>
        /// <param name="IncludeRoot"></param>
        public  void SetupTreeView(System.Windows.Forms.TreeView TV, bool IncludeRoot)
        {
            TV.Nodes.Clear();
            if (!IncludeRoot)
            {
                TV.Nodes.AddRange(MyHeadNode.GetChildrenTreeViewNodes());
            }
            else
            {
                TV.Nodes.Add(MyHeadNode.GetTreeViewNode());
            }
        }

        /// <summary>
        /// This function is used to set results of a gate manually.  
        /// </summary>
        /// <param name="GateName">Gate name of gate to store results into.</param>
        /// <param name="NewRisingEdgeFound">Flag to determine whether rising edge was found in this gate.</param>
        /// <param name="NewRisingEdgeTOFSeconds">The time of the rising edges found in this gate.</param>
        /// <param name="NewFallingEdgeFound">Flag to determine whether falling edge was found in this gate.</param>
        /// <param name="NewFallingEdgeTOFSeconds">The time of the falling edges found in this gate.</param>
        /// <returns>Returns true if successful, false if error.</returns>
        public bool SetResultFSF(string GateName,
            bool NewRisingEdgeFound,
            decimal NewRisingEdgeTOFSeconds,
            bool NewFallingEdgeFound,
            decimal NewFallingEdgeTOFSeconds)
        {
            // Peak values and flags are zeroed and only the edge results are kept.
            return SetResult(GateName, 0, 0, false, 0, false, 0, NewRisingEdgeFound,
                NewRisingEdgeTOFSeconds, NewFallingEdgeFound, NewFallingEdgeTOFSeconds);
        }

        /// <summary>
        /// This function is used to set results of a gate manually.
        /// </summary>
        /// <param name="GateName">Gate name of gate to store results into.</param>
        /// <param name="NewPositivePeakVoltage">The positive peak voltage in the gate.</param>
        /// <param name="NewNegativePeakVoltage">The negative peak voltage in the gate.</param>
        /// <param name="NewPositivePeakFound">Flag to determine whether the positive peak was found in the gate.</param>
        /// <param name="NewPositivePeakTOFSeconds">The TOF of the positive peak.</param>
        /// <param name="NewNegativePeakFound">Flag to determine whether the negative peak was found in the gate.</param>
        /// <param name="NewNegativePeakTOFSeconds">The TOF of the negative peak.</param>
        /// <param name="NewRisingEdgeFound">Flag to determine whether rising edge was found in this gate.</param>
        /// <param name="NewRisingEdgeTOFSeconds">The time of the rising edges found in this gate.</param>
        /// <param name="NewFallingEdgeFound">Flag to determine whether falling edge was found in this gate.</param>
        /// <param name="NewFallingEdgeTOFSeconds">The time of the falling edges found in this gate.</param>
        /// <returns>Returns true if successful, false if error.</returns>
        public  bool SetResult(string GateName, decimal NewPositivePeakVoltage, 
            decimal NewNegativePeakVoltage, 
            bool NewPositivePeakFound, 
            decimal NewPositivePeakTOFSeconds, 
            bool NewNegativePeakFound, 
            decimal NewNegativePeakTOFSeconds,
            bool NewRisingEdgeFound,
            decimal NewRisingEdgeTOFSeconds, 
            bool NewFallingEdgeFound, 
            decimal NewFallingEdgeTOFSeconds)

        {
            bool success = true;
            ALGate g = GetGate(GateName);

            if (g != null)
            {
                // Results are assigned field by field on the existing object, so these writes do
                // not go through the Results setter and fire no GateModified event.
                g.Results.PositivePeakVoltage = NewPositivePeakVoltage;
                g.Results.NegativePeakVoltage = NewNegativePeakVoltage;
                g.Results.PositivePeakFound = NewPositivePeakFound;
                g.Results.NegativePeakFound = NewNegativePeakFound;
                g.Results.PositivePeakTOFSeconds = NewPositivePeakTOFSeconds;
                g.Results.NegativePeakTOFSeconds = NewNegativePeakTOFSeconds;
                g.Results.RisingEdgeFound = NewRisingEdgeFound;
                g.Results.RisingEdgeTOFSeconds = NewRisingEdgeTOFSeconds;
                g.Results.FallingEdgeFound = NewFallingEdgeFound;
                g.Results.FallingEdgeTOFSeconds = NewFallingEdgeTOFSeconds;
            }
            else
            {
                success = false;
            }
            return success;
        }

        public bool GatesLocked { get { return MyGatesLocked; } set { MyGatesLocked = value; } }
        #region IXML Members
        protected string MyConfigNodeName = "ALGateTree";
        /// <summary>
        /// Returns or sets name to store this object as in an xml file.  If you need to have multiple
        /// instances of this class in an xml file, they will have to have different XMLNodeNames to store
        /// then extract individually.
        /// </summary>
        public string ConfigNodeName
        {
            get
            {
                return MyConfigNodeName;
            }
            set
            {
                MyConfigNodeName = value;
            }
        }
        /// <summary>
        /// Converts contents of thes object (and that of all children) to a string of xml text. 
        /// </summary>
        /// <returns>Returns the xml text.</returns>
        public string ToXML()
        {

            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.Formatting = Formatting.Indented;
            xw.WriteStartElement(MyConfigNodeName);
            // Names come in depth-first order with each parent before its children, which FromXML
            // relies on so that every followed gate exists before its followers are added.
            string[] names = GetAllGateNames();
            foreach (string name in names)
            {
                // Each gate writes its own complete element, so it is inserted raw rather than
                // escaped as text.
                xw.WriteRaw(GetGate(name).ToXML());
            }
            xw.WriteEndElement();
            return sw.ToString();

        }

        /// <summary>
        /// Parse xml text and create a new gate tree from it.
        /// </summary>
        /// <param name="XMLText">XML text string with the complete gate tree description.</param>
        public void FromXML(string XMLText)
        {
            // The old tree is set aside up front and put back if parsing fails.
            ALGateTreeNode oldhead = MyHeadNode;
            ALGateTreeNode oldselected = MySelectedNode;
            MyHeadNode = null;
            StringReader sr = new StringReader(XMLText);
            XmlTextReader tr = new XmlTextReader(sr);
            // Turning off the resolver prevents the reader from fetching external DTDs or entities
            // named in the text.
            tr.XmlResolver = null;
            tr.WhitespaceHandling = WhitespaceHandling.None;
            try
            {
                if (!tr.Read())
                {
                    MyHeadNode = oldhead;
                    return; // error the file is empty
                }
                // The root element name is adopted, so a tree saved under a custom ConfigNodeName
                // reloads under that same name.
                ConfigNodeName = tr.Name;
                bool readsuccess = tr.Read();
                while (readsuccess)
                {
                    //read gate name
                    if (tr.Name == "ALGate")
                    {

                        //get gate name
                        tr.MoveToFirstAttribute();
                        string GateName = tr.Value;

                        //if MyHeadNode is null, this is the first node, and it better be absolutegate!
                        if ((MyHeadNode==null) && (GateName!=AbsoluteGateName))
                            throw new Exception("Error loading gate tree, Absolute gate not found");

                        //read through a bunch of stuff we don't care about right now
                        tr.Read();
                        ALGateSettings NewSettings = new ALGateSettings();
                        ALGateResults NewResults = new ALGateResults();
                        ALGateCollectionSettings NewCollectSettings = new ALGateCollectionSettings();
                        Color NewColor = Color.Black;
                        string NewFollowedGateName = "";
                        // Each ReadOuterXml consumes the whole element and leaves the reader on the
                        // next sibling, so the sections must appear in this exact order.
                        if (tr.Name == "ALGateSettings")
                        {
                            //get the settings
                            NewSettings.FromXML(tr.ReadOuterXml());
                        }
                        else
                            throw new Exception("Error loading gate, not in proper format.");
                        if (tr.Name == "ALGateResults")
                        {
                            //get the results!
                            NewResults.FromXML(tr.ReadOuterXml());
                        }
                        else
                            throw new Exception("Error loading gate, not in proper format.");
                        // The collection settings section is optional, unlike the others, so older
                        // files without it still load with defaults.
                        if (tr.Name == "ALGateCollectionSettings")
                        {
                            //get the settings
                            NewCollectSettings.FromXML(tr.ReadOuterXml());
                        }

                        if (tr.Name == "Other")
                        {
                            Config c = new Config(tr.ReadOuterXml());
                            // Colour is stored as a signed ARGB integer from Color.ToArgb, so a value
                            // such as -16777216 round-trips to opaque black.
                            NewColor = Color.FromArgb(int.Parse(c["GateColor"]));
                            NewFollowedGateName = c["FollowedGateName"];

                        }
                        else
                            throw new Exception("Error loading gate, not in proper format.");


                        //create the new thing in the tree
                        if (GateName == AbsoluteGateName)
                        {
                            MyHeadNode = new ALGateTreeNode(NewSettings, GateName, NewColor, null);
                            MyHeadNode.Results = NewResults;
                            //via hack! copy the collection settings anyway!
                            GetGate(GateName).CollectionSettings.CollectWF = NewCollectSettings.CollectWF;
                        }
                        else
                        {
                            // AddGate also selects each loaded gate, so after loading the last gate in
                            // the file is the selected one.
                            AddGate(NewSettings, GateName, NewFollowedGateName, NewColor);
                            GetGate(GateName).Results = NewResults;
                            GetGate(GateName).CollectionSettings=NewCollectSettings;
                        }

                    }
                    // After a gate the reader sits on its end element; this read moves on to the next
                    // gate or ends the loop.
                    readsuccess = tr.Read();
                }
                if (MyHeadNode == null)
                    MyHeadNode = oldhead;
            }
            catch
            {
                MyHeadNode = oldhead;
                MySelectedNode = oldselected;
                throw;
            }
        }
        #endregion

        protected ALGateTreeNode MyHeadNode;
        protected ALGateTreeNode MySelectedNode;

    }

    /// <summary>
    /// ALGate represents a gate that has been added to the gate tree.  The subclass ALGateTreeNode
    /// should be used whenever a 'normal' gate is desired.  It is the simplest implementation of ALGate.
    /// The only difference between these gates and the Absolute gate is how they provide their StartSeconds.
    /// </summary>
    public abstract class ALGate:IXML
    {
        /// <summary>
        /// Returns the start time in second for this gate, relative to the start of the waveform.  Considers
        /// parent start if parent gate is 'rising edge crossing' or 'falling edge crossing'
        /// </summary>
        public abstract decimal AbsoluteStartInSeconds { get; set; }
        /// <summary>
        /// Returns the offset in seconds from which gates following this gate start.
        /// </summary>
        public abstract decimal FollowOffsetInSeconds { get; }
        /// <summary>
        /// Gets or sets the ARGB color to display gate in.
        /// </summary>
        public abstract System.Drawing.Color GateColor { get; set; }

        /// <summary>
        /// Determines whether this gate is following another gate.
        /// </summary>
        public abstract bool IsFollowing { get; }
        /// <summary>
        /// Gets the color of the gate that this one is following, or fuchsia to mean none.
        /// </summary>
        public abstract System.Drawing.Color FollowedColor { get; }
        /// <summary>
        /// Gets name of thgate that this gate follows, or "" for absolute gate.
        /// </summary>
        public abstract string FollowedGateName { get; }
        /// <summary>
        /// Gets the name of this gate.
        /// </summary>
        public abstract string GateName { get; }

        #region ALGateTree class events

        /// <summary>
        /// An event that is fired whenever a setting of this gate is modified.
        /// </summary>
        public event delegateGateModified GateModified;
        protected void FireGateModified()
        {
            if (GateModified != null)
            {
                GateModified();
            }
        }

        #endregion


        protected ALGateSettings MySettings = new ALGateSettings();
        /// <summary>
        /// Holds additional settings that are used when collecting WF's.
        /// </summary>
        public ALGateCollectionSettings CollectionSettings = new ALGateCollectionSettings();
        protected ALGateResults MyResults = new ALGateResults();

        /// <summary>
        /// Base constructor that sets gate settings.
        /// </summary>
        /// <param name="NewSettings">The gate settings to set.</param>
        public ALGate(ALGateSettings NewSettings)
        {
            MySettings = NewSettings;
        }

        /// <summary>
        /// Returns or sets the start time of this gate in seconds relative to the start of the gate that it follows.
        /// </summary>
        public decimal StartInSeconds
        {
            get
            {
                return MySettings.StartInSeconds;

            }
            set
            {
                // Every settings setter clears results first, because results measured under the
                // old settings no longer apply.
                this.ClearResults();
                decimal newval = value;
           
                MySettings.StartInSeconds = newval;
                FireGateModified();
            }
        }

        /// <summary>
        /// Returns or sets the length in seconds of this gate.
        /// </summary>
        public decimal LengthInSeconds
        {
            get
            {
                return MySettings.LengthInSeconds;

            }
            set
            {
                this.ClearResults();
                MySettings.LengthInSeconds = value;
                FireGateModified();
            }
        }
        /// <summary>
        /// Returns or sets the threshold voltage for this gate in volts.
        /// </summary>
        public decimal ThresholdVoltage
        {
            get
            {
                return MySettings.ThresholdVoltage;

            }
            set
            {
                this.ClearResults();
                MySettings.ThresholdVoltage = value;
                FireGateModified();
            }
        }
        /// <summary>
        /// Returns or sets threshold mode, true for absolute, false for signed.
        /// </summary>
        public bool AbsoluteThreshold
        {
            get
            {
                return MySettings.AbsoluteThreshold;

            }
            set
            {
                this.ClearResults();
                MySettings.AbsoluteThreshold = value;
                FireGateModified();
            }
        }
        /// <summary>
        /// Returns or sets peak mode (ALPeakMode enum type).
        /// </summary>
        public ALPeakMode PeakMode
        {
            get
            {
                return MySettings.PeakMode;

            }
            set
            {
                this.ClearResults();
                MySettings.PeakMode = value;
                FireGateModified();
            }
        }
        /// <summary>
        /// Returns or sets the board channel that this gate measures. (>=0)
        /// </summary>
        public int Channel
        {
            get
            {
                return MySettings.Channel;

            }
            set
            {
                this.ClearResults();
                MySettings.Channel = value;
                FireGateModified();
            }
        }
        /// <summary>
        /// Clears results of measurement in this gate.
        /// </summary>
        public void ClearResults()
        {

            MyResults.Clear();
        }
        /// <summary>
        /// Gets the results of measurement in this gate.
        /// </summary>
        public ALGateResults Results
        {
            get
            {
                return MyResults;

            }
            set
            {
                MyResults = value;
                // Assigning a new results object replaces any reference held by others and
                // notifies listeners.
                FireGateModified();
            }

        }
        #region IXML Members
        protected string MyConfigNodeName="ALGate";
        /// <summary>
        /// Returns or sets name to store this object as in an xml file.  If you need to have multiple
        /// instances of this class in an xml file, they will have to have different XMLNodeNames to store
        /// then extract individually.
        /// </summary>
        public string ConfigNodeName
        {
            get
            {
                return MyConfigNodeName;
            }
            set
            {
                MyConfigNodeName = value;
            }
        }
        public virtual string ToXML()
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.Formatting = Formatting.Indented;
            xw.WriteStartElement(MyConfigNodeName);
            xw.WriteAttributeString("Name", GateName);
            xw.WriteRaw(MySettings.ToXML());
            xw.WriteRaw(MyResults.ToXML());
            xw.WriteRaw(CollectionSettings.ToXML());
            // Colour and followed gate name are kept in an "Other" section, which FromXML reads to
            // rebuild the tree links.
            Config c = new Config("<Other/>");
            c["GateColor"] = GateColor.ToArgb().ToString();
            c["FollowedGateName"] = FollowedGateName;
            xw.WriteRaw(c.ToXML());
            xw.WriteEndElement();
            return sw.ToString();

        }

        public void FromXML(string XMLText)
        {
            // Parsing is only done at tree level; this method does not apply the text to the gate.
            Config x = new Config(XMLText);
        }
        #endregion
    }

    /// <summary>
    /// A normal gate for use in a gate tree.  Should not be used outside of a gate tree.  Use the ALGateTree 
    /// class to create new objects of this type.
    /// </summary>
    public class ALGateTreeNode:ALGate
    {




        /// <summary>
        /// Returns the number of gates which follow this node.
        /// </summary>
        public int NumberOfChildren
        {
            get
            {
                return Children.Count;
            }
        }

        /// <summary>
        /// Gets or sets the locked flag of this gate.
        /// </summary>
        public bool Locked
        {
            get
            {
                return MyLocked;
            }
            set
            {
                MyLocked = value;
            }
        }



        /// <summary>
        /// Returns an array of .NET Forms tree node children for display in forms application.  Not to be
        /// used directly, use ALGateTree.SetupTreeView instead.
        /// </summary>
        /// <returns>Returns an array of .NET forms tree nodes for display in forms applications.</returns>
        public TreeNode[] GetChildrenTreeViewNodes()
        {
            ArrayList List = new ArrayList();
            foreach (ALGateTreeNode node in Children)
            {
                List.Add(node.GetTreeViewNode());
            }
            return (TreeNode[])List.ToArray(typeof(TreeNode));
        }

        /// <summary>
        /// Returns the .NET forms tree node for display in forms application.  Not to be
        /// used directly, use ALGateTree instead.
        /// </summary>
        /// <returns>Returns a .NET forms tree node for display in forms applications.</returns>
        public TreeNode GetTreeViewNode()
        {
            return new TreeNode(MyName, -1,-1,GetChildrenTreeViewNodes());
        }

        /// <summary>
        /// Returns the offset of the start of this gate relative to the start of the gate it follows,
        /// depends according to the follow mode.
        /// </summary>
        /// <returns></returns>
        public decimal GetFollowOffsetInSeconds()
        {
            // With an edge-crossing peak mode, followers start relative to the found crossing
            // time; e.g. start 1 µs with a rising edge at 3 µs gives an offset of 4 µs.
            decimal offset = MySettings.StartInSeconds;
            if (MySettings.PeakMode == ALPeakMode.RisingEdgeCrossing)
            {
                if (MyResults.RisingEdgeFound)
                {
                    offset += MyResults.RisingEdgeTOFSeconds;
                }
                 //edge not found is ignored, user can test for isfound property.
            }
            else if (MySettings.PeakMode == ALPeakMode.FallingEdgeCrossing)
            {
                if (MyResults.FallingEdgeFound)
                {
                    offset += MyResults.FallingEdgeTOFSeconds;
                }
                //edge not found is ignored, user can test for isfound property.
            }
            return offset;
        }

        /// <summary>
        /// Returns or sets the start time of this gate, relative to the waveform start.
        /// This gate may either follow the start of another gate, or follow
        /// some point within its parent.  The start time can be set by setting this property,
        /// but not by starting this gate after another gate.
        /// </summary>
        public override decimal AbsoluteStartInSeconds
        {
            get
            {
                if (MyParent == null)
                {
                    return MySettings.StartInSeconds;
                }
                else
                {
                    // A child's start is relative to the parent's follow offset, not to the
                    // parent's start; e.g. StartInSeconds 2 µs under an offset of 4 µs gives 6 µs
                    // absolute.
                    return MySettings.StartInSeconds + MyParent.FollowOffsetInSeconds;                  
                }
            }
            set
            {
                if (MyParent == null)
                {
                    // Unlike the StartInSeconds setter, these writes neither clear results nor
                    // fire GateModified.
                    MySettings.StartInSeconds = value;
                }
                else
                {
                    // Inverse of the getter, so reading back returns the value just set as long as
                    // the parent's offset has not changed.
                    MySettings.StartInSeconds = value - MyParent.FollowOffsetInSeconds;
                }
            }
        }

        /// <summary>
        /// Returns the start time of this gate in seconds plus the start time of the gate it follows,
        /// each relative to the start of the waveform.  If this gate follows the start of the parent gate,
        /// then this function will return the AbsoluteStartInSeconds of the parent.
        /// </summary>
        public override decimal FollowOffsetInSeconds
        {
            get
            {
                if (MyParent == null)
                {
                    return GetFollowOffsetInSeconds();
                }
                else
                {
                    // Offsets accumulate up the chain, so each ancestor's offset and found edge
                    // time are included.
                    return GetFollowOffsetInSeconds()+MyParent.FollowOffsetInSeconds;
                }
            }
        }

        /// <summary>
        /// This property is true if the gate follows another gate, false if it follows the absolute gate.
        /// </summary>
        public override bool IsFollowing
        {
            get
            {
                if (MyParent == null)
                {
                    return false;
                }
                else
                {
                    // Following the Absolute root counts as not following.
                    return MyParent.Name!= ALGateTree.AbsoluteGateName;
                }
            }
        }

        /// <summary>
        /// Returns the color of the gate which this gate follows, or Fuchsia if it has no parent.
        /// </summary>
        public override System.Drawing.Color FollowedColor
        {
            get
            {
                if (MyParent == null)
                {
                    return System.Drawing.Color.Fuchsia;
                }
                else
                {
                    return MyParent.GateColor;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ARGB color number to display this gate in.
        /// </summary>
        public override System.Drawing.Color GateColor
        {
            get
            {
                return MyColor;
            }
            set
            {
                MyColor = value;
                FireGateModified();
            }
        }

        /// <summary>
        /// Returns the name of the gate that this gate follows, or "" if it has no parent.
        /// </summary>
        public override string FollowedGateName
        {
            get
            {
                if (MyParent == null)
                {
                    return "";
                }
                else
                {
                    return MyParent.Name;
                }
            }
        }

        /// <summary>
        /// Gets the name of this gate.
        /// </summary>
        public override string GateName
        {
            get
            {
                return Name;
            }
        }

        protected System.Collections.ArrayList Children = new ArrayList();
        protected string MyName;
        protected System.Drawing.Color MyColor;
        protected ALGateTreeNode MyParent;
        protected bool MyLocked = false;

        public ALGateTreeNode(ALGateSettings GateSettings, string NewName, System.Drawing.Color NewColor, ALGateTreeNode Parent):base(GateSettings)
        {
            MyName = NewName;
            MyColor = NewColor;
            MyParent = Parent;
        }


        /// <summary>
        /// Searches for a gate with a given name.  Returns the gate if it has the given name.
        /// </summary>
        /// <param name="WithName">Name of gate to search for.</param>
        /// <returns>Returns the gate with a given name or null if it doesn't exists</returns>
        public ALGateTreeNode FindChild(string WithName)
        {
            ALGateTreeNode found = null;
            // Searches this node first and then each subtree depth-first; the first match wins.
            if (WithName== this.MyName)
            {
                return this;
            }
            foreach (ALGateTreeNode node in Children)
            {
               found = node.FindChild(WithName);
               if (found!=null)
               {
                   break;
               }
            }
            return found;
        }

        /// <summary>
        /// Removes child gate with given name.  Does not search deeper children.
        /// </summary>
        /// <param name="WithName"></param>
        public void RemoveChild(string WithName)
        {
            // FindChild searches the whole subtree, so a deeper match is looked up but Remove only
            // succeeds when it is a direct child.
            Children.Remove(FindChild(WithName));
        }
        /// <summary>
        /// Adds a child gates to this gate to this tree node.  Only used internally, use  ALGateTree.AddGate to add gates,
        /// or use the constructor for ALGateTreeNode for the zero gate.
        /// </summary>
        /// <param name="Settings">Gate settings.</param>
        /// <param name="NewName">New gate name.</param>
        /// <param name="NewColor">Gate color.</param>
        /// <returns>Returns reference to created gate.</returns>
        public  ALGate AddChildGate(ALGateSettings Settings, string NewName, System.Drawing.Color NewColor)

        {
            ALGate newalg = new ALGateTreeNode(Settings, NewName, NewColor,this);
            Children.Add(newalg);
            // Fires on the parent, so tree listeners see a gate modification as well as the tree
            // change fired by AddGate.
            FireGateModified();
            return newalg;
        }
        /// <summary>
        /// Creates the absolute gate root node.
        /// </summary>
        /// <returns>Returns absolute gate root node.</returns>
        public static ALGateTreeNode CreateZeroGateNode()
        {
            // The root has zero start, a 490 ns length, zero threshold and absolute peak mode on
            // channel 0.
            ALGateSettings NewSettings = new ALGateSettings((decimal) 0, 0.000000490m, (decimal)0, false, ALPeakMode.Absolute,0);
            return new ALGateTreeNode(NewSettings, ALGateTree.AbsoluteGateName, Color.Black, null);
        }


        /// <summary>
        /// Gets the name of this gate.
        /// </summary>
        public string Name
        {
            get
            {
                return MyName;
            }
        }
        /// <summary>
        /// Gets the color of this gate.
        /// </summary>
        public Color Color
        {
            get
            {
                return MyColor;
            }
        }
        /// <summary>
        /// Function for private usage.  Collects names of gates int he tree in single ArrayList.
        /// </summary>
        /// <param name="NodeNames">An preinitialized array list of strings.</param>
        public void GetAllNodeNames(ArrayList NodeNames)
        {
            // Pre-order: this node's name goes in before its children's, so parents always precede
            // followers.
            NodeNames.Add(MyName);
            foreach (ALGateTreeNode node in Children)
            {
                node.GetAllNodeNames(NodeNames);
            }
        }

    }
     
}
