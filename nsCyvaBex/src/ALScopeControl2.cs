/*
 * Draws a sampled waveform as an oscilloscope trace in a WinForms control. It has a time, distance
 * or sample X scale, a voltage or %FSH Y scale, gates with their detected results, measurement
 * cursors, an FFT region and a right-click menu of mouse modes. View state lives in fields: start
 * time and length in seconds, voltage limits and layout sizes. Many setters change one and call
 * RedrawData, which renders into a backbuffer when persistence is on and then invalidates; OnPaint
 * rebuilds the hit-test hotspots and either draws through DoDrawing or copies the backbuffer.
 * MouseDown captures a drag's starting values in MyALMouseHelper, MouseMove feeds the drag to
 * MouseUpdate, and MouseUp applies region zoom, unit flips and mode cycling. Settings, the gate
 * tree and the waveform round-trip through ToXML and FromXML.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.IO;
using System.Security;
using System.Xml;

namespace nsCyvaBex
{
   /// <summary>
   /// Summary description for ALScopeControl2.
   /// </summary>
   public class ALScopeControl2 : System.Windows.Forms.UserControl, IXMLConfig
   {
      /// <summary>
      /// Right-click menu built in InitializeComponent; UsePopupMenu attaches it to the control or
      /// detaches it. Of the plainly numbered items, menuItem1, menuItem2, menuItem3 and menuItem5
      /// are "-" separators and menuItem4 is "Save Image".
      /// </summary>
      protected ContextMenu mnuRightClick;
      protected System.Windows.Forms.MenuItem mnuZoom;
      protected System.Windows.Forms.MenuItem mnuPan;
      protected System.Windows.Forms.MenuItem menuItem2;
      protected System.Windows.Forms.MenuItem mnuNone;
      protected System.Windows.Forms.MenuItem mnuGates;
      protected System.Windows.Forms.MenuItem menuItem1;
      protected System.Windows.Forms.MenuItem mnuMeasurement;
      protected System.Windows.Forms.MenuItem menuItem3;
      protected System.Windows.Forms.MenuItem mnuTime;
      protected System.Windows.Forms.MenuItem mnuDistance;
      protected System.Windows.Forms.MenuItem mnuFSH;
      protected System.Windows.Forms.MenuItem mnuVoltage;
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      protected System.ComponentModel.IContainer components = null;
      
      // Persitence state members
      protected bool _persist = false;                // public Persist property toggles this
      /// <summary>
      /// While this is set, MouseMove, MouseDown and MouseUp return early, so the accumulated image
      /// cannot be changed with the mouse.
      /// </summary>
      protected bool _lockingPersist = false;         // public LockingPersist property toggles this
      /// <summary>
      /// DoDrawing clears the background while this is above zero and decrements it once per pass.
      /// Persist and LockingPersist set it to 3, MouseUp to 2 and DoResize to 1.
      /// </summary>
      protected int ClearImage = 0;                   // amount of times to clear image
      /// <summary>
      /// Only set and cleared when Persist is on. While it is true DoDrawing clears on every pass,
      /// so a trace being dragged does not leave copies behind.
      /// </summary>
      protected bool MouseIsDown = false;             // tracks state of left mouse button
      
      // Scope Measurement Parameters
      protected bool XScaleIsTime = true;             // X Scale will display Time or Distance

      // BackBuffer members
      protected const PixelFormat BackBufferFormat = PixelFormat.Format24bppRgb;	// Graphics Format for Backbuffer
      /// <summary>
      /// Allocated by RedrawData when missing and replaced by DoResize. RedrawData and OnPaint both
      /// lock on it, so drawing into it and copying it to the screen do not overlap.
      /// </summary>
      protected Bitmap BackBuffer;                    // The backbuffer, drawn to when UseBackBuffer is true

      /// <summary>
      /// Turned on by Persist, LockingPersist and a left MouseUp in Persist mode. Turned off by
      /// those properties once neither flag remains, and by MouseDown during a persistent drag.
      /// </summary>
      protected bool UseBackBuffer = false;           // Set to true to enable backbuffering - DO NOT SET THIS DIRECTLY!

      // Misc. Graphics Members
      protected const int WidthDivider = 8;           // Divider to generate sin() graph when testing
      protected const int HeightDivider = 1;

      // Data and Waveforms
      protected ALWaveform _waveform = null;          // Current waveform being displayed
      /// <summary>
      /// Per-channel waveforms indexed by channel number. SetWaveform reallocates the array
      /// whenever the channel count changes, which drops every waveform stored so far.
      /// </summary>
      protected ALWaveform[] waveforms;
      /// <summary>
      /// Index of the channel shown as _waveform, used for waveforms and scopeVoltageRanges. In
      /// Single mode it also filters which gates and gate hotspots are drawn.
      /// </summary>
      protected int DisplayChannel = 0;
      /// <summary>
      /// In Single mode DrawData draws only _waveform. In All_Same mode it draws every entry of
      /// waveforms, and gates from every channel are shown.
      /// </summary>
      protected eDisplayMode multiChannelDisplayMode = eDisplayMode.Single;
      protected string diagText;
      /// <summary>
      /// Trace colours for the non-displayed channels in All_Same mode, indexed by channel number,
      /// so four entries exist.
      /// </summary>
      protected Color[] wfColors = new Color[] { Color.Yellow, Color.Pink, Color.Cyan, Color.Maroon };

      // FFT
      protected ALFFTScopeControl2 _fftScope = null;

      // Scope Layout Parameters
      protected int MyXLabelHeight = 25;
      protected bool MyXLabelsEnabled = false;
      protected int MyYLabelWidth = 52;
      protected bool MyYLabelsEnabled = false;
      protected bool MyStaticUpdatesEnabled = true;
      protected bool MyDataPointsEnabled = false;
      protected bool MyShowGridlines = true;
      protected int MyNumberOfGridLines = 10;        // if not using variable scales, this is the number of gridlines used

      protected bool MyVariableScales = false;
      protected bool MyShowMeasurementCursors = false;
      protected bool MyShowSamples = false;

      // Scope Display Parameters
      protected decimal _scopeDisplayStartTimeInSeconds = 0;
      /// <summary>
      /// The view length defaults to ten nanoseconds until a waveform, a fit call or the XML
      /// settings replace it.
      /// </summary>
      protected decimal _scopeDisplayLengthInSeconds = 0.00000001M;
      protected decimal _scopeMaximumVoltage = 0.5M;
      /// <summary>
      /// Peak-to-peak voltage range per channel. SetVoltageRangeForDisplay copies the displayed
      /// channel's entry into the max/min pair through ScopeVoltageRange.
      /// </summary>
      protected decimal[] scopeVoltageRanges;
      protected decimal _scopeMinimumVoltage = -0.5M;

      // Measurement parameters
      protected decimal _ultraSoundVelocity = 1496M/1000;      // 1.496 mm/microsecond
      /// <summary>
      /// When true, GetDistanceFromTime divides the computed distance by two.
      /// </summary>
      protected bool _divideDistanceByTwo = false;

      /// <summary>
      /// Measurement cursor positions. X values are relative to the left edge of the plot, and the
      /// label column width is added back when drawing. Y values are control pixels.
      /// </summary>
      protected int _yMeasurementCursorBottom = 50;   // in scope display pixels
      protected int _xMeasurementCursorLeft = 5;   // in scope display pixels
      /// <summary>
      /// Last mouse position seen by MouseMove, with X relative to the plot area; XMouseTime and
      /// YMouseVoltage convert it.
      /// </summary>
      protected int XMouse = 0;
      protected int YMouse = 0;
      protected int _xMeasurementCursorRight = 50;   // in scope display pixels
      protected int _yMeasurementCursorTop = 5;   // in scope display pixels

      /// <summary>
      /// Annotation is drawn when this is Always, or when it is Selected and the gate is the tree's
      /// selected gate. This applies to gate names, peak labels and the thickness bar.
      /// </summary>
      protected ALAnnotationMode _annotationMode = ALAnnotationMode.Selected;
      /// <summary>
      /// Chooses what a left drag does. Assign it through MouseMode so the menu checks and the
      /// pointer stay in step; the right-click cycle in MouseUp writes this field directly.
      /// </summary>
      protected ALScopeMouseMode _mouseMode = ALScopeMouseMode.Pan;

      protected ALWaveformDisplayMode _scopeMode = ALWaveformDisplayMode.StandardWaveform;

      /// <summary>
      /// Gates drawn and edited on the scope. Replace it through GateTree so the modification-event
      /// subscription moves to the new tree.
      /// </summary>
      protected ALGateTree _gateTree = null;

      // Color members
      protected Color MyScopeBackgroundColor = Color.FromArgb(15, 52, 20);
      protected Color MyDataColor = Color.Ivory;
      protected Color MyGridlineColor = Color.DarkKhaki;
      protected Color MyScalesBackgroundColor = Color.Black;
      protected Color MyLabelsColor = Color.White;
      protected Color MyDataPointColor = Color.Cyan;
      protected Color MySelectionZoomColor = Color.FromArgb(0, 96, 96);
      protected Color MyStartCursorColor = Color.FromArgb(255,0,255);
      protected Color MyEndCursorColor = Color.FromArgb(0, 255, 255);

      // Fonts
      protected Font _XScaleFont = new Font("Lucida Console", 8);
      protected Font _YScaleFont = new Font("Lucida Console", 8);
      protected Font _GateFont = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point);
      protected Font _DiagTextFont = new Font("Lucida Console", 15);

      // Pen Width
      protected float _wfPenWidth = 1f;
      protected float _gridPenWidth = 1f;
      protected float _gatePenWidth = 2f;
      protected float _MeasureCursorPenWidth = 1f;

      /// <summary>
      /// When false, the context menu is detached and a right click cycles the mouse mode instead
      /// (see MouseDown and MouseUp).
      /// </summary>
      private bool _usePopupMenu = true;
      /// <summary>
      /// Also reserves a strip at the top of the plot (ComputeInfoBarHeight) where
      /// DrawGateThickness draws its bar and label.
      /// </summary>
      private bool _showThickness = false;                                             // draw line to show thickness on EOT
      
      // Delegates
      public event delegateNewGateTreeSelected NewGateTreeSelected;
      public event delegateMeasurementCursorChanged MeasurementCursorChanged;
      public event delegateMouseChanged eventMouseChanged;
      /// <summary>
      /// Passes the _gateTree field, not the argument. GateTree assigns the field before calling
      /// this, so handlers receive the newly set tree.
      /// </summary>
      protected void FireNewGateTreeSelected(ALGateTree NewGateTree)
      { if (NewGateTreeSelected != null) NewGateTreeSelected(_gateTree); }
      protected void FireMeasurementCursorChanged()
      { if (MeasurementCursorChanged != null) MeasurementCursorChanged(); }
      /// <summary>
      /// Called from MouseMove with the pointer's time in microseconds and its voltage.
      /// </summary>
      protected void FireeventMouseChanged(decimal X, decimal Y)
      { if (eventMouseChanged != null) eventMouseChanged(X, Y); }

      // Mouse Helper Members
      protected ALMouseHelper MyALMouseHelper = new ALMouseHelper();
      /// <summary>
      /// Which part of a gate, FFT region or cursor the current drag edits. MouseDown sets it from
      /// the hotspot type, and MouseUpdate reads it.
      /// </summary>
      protected ALGateMouseMode MyGateMouseMode = ALGateMouseMode.Move;
      /// <summary>
      /// Region-zoom bounds in samples. DrawSelection shades between them while they differ;
      /// MouseUp turns them into the new view and resets both to zero.
      /// </summary>
      protected decimal MySelectionStartSample = 0;
      protected decimal MySelectionEndSample = 0;
      /// <summary>
      /// Selects which result of the selected gate DrawGateThickness measures to: absolute,
      /// positive or negative peak, or rising or falling edge.
      /// </summary>
      private ALThicknessDrawingMode _thDrawingMode;

      // Mouse Management
      bool flipUnitsPending = false;
      bool flipYUnitsPending = false;
      /// <summary>
      /// Set by a right press while the popup menu is disabled; the right release then advances the
      /// mouse mode.
      /// </summary>
      bool mouseChangePending = false;

      private string distanceUnits = "mm";

      // Points on last waveform generation
      protected Point[] _points = new Point[0];
      /// <summary>
      /// Points of the dashed ghost trace; GeneratePointsFromData fills them only in Ghosted mode.
      /// </summary>
      protected Point[] _ghostPoints = new Point[0];

      // Peak Preserve variables
      protected bool _peakPreserved = false;

      protected decimal SamplesPerBin = 1M;

      // Acceptable formats - some waffling is required in order to port this to Managed C++
      protected String MyFormat = "#######0.###";

      // True if the data points of the scope control should be interpreted as referring to the width of the control
      // instead of the height - there are more left-over data points than there are pixels wide so the control will
      // resize the data to the width of the control.
      protected bool PointsAsWidth = false;

      // If this is true and PointsAsWidth is true then UsePeakPreserved is true, each pixel of the scope control is
      // assumed to contain two data points instead of one and the scope control will resize to fill it's width but
      // will leave excess data points on the right hand side and will paint each vertical line as a single line from
      // the minimum to maximum voltage points - detecting and using those points.
      protected bool UsePeakPreserved = false;

      /// <summary>
      /// Hotspot boxes are 6x6 pixels, placed by subtracting 3x3 from a centre point, so each box
      /// is centred on a gate end or midpoint.
      /// </summary>
      protected Size HotSpotSize = new Size(6, 6);
      protected Size HotSpotSubtractSize = new Size(3, 3);
      /// <summary>
      /// Rebuilt under lock(MyHotSpots) on every paint and before a snapshot. MouseMove and
      /// MouseDown query it without taking the lock.
      /// </summary>
      protected ALHotSpots MyHotSpots = new ALHotSpots();

      /// <summary>
      /// Side length in pixels of the Snapshot button hotspot in the bottom-right corner.
      /// </summary>
      int buttonSize = 16;

      /// <summary>
      /// Element name written by ToXML; FromXML replaces it with the name of the root element it
      /// reads.
      /// </summary>
      protected string MyConfigNodeName = "ALScopeControl2";

      /// <summary>
      /// Turns on double-buffered user painting and creates an empty gate tree. It also subscribes
      /// to the tree's modification event, so gate edits redraw the scope.
      /// </summary>
      public ALScopeControl2()
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();

         // With UserPaint and AllPaintingInWmPaint, all painting goes through OnPaint;
         // ResizeRedraw repaints on every resize.
         SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,true);
         SetStyle(ControlStyles.SupportsTransparentBackColor, false);

         _gateTree = new ALGateTree();
         _gateTree.GateTreeGateModified += new delegateGateTreeGateModified(MyGateTree_GateTreeGateModified);

         multiChannelDisplayMode = eDisplayMode.Single;
      }
      
      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if (components != null) 
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      #region Component Designer generated code
      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      protected System.Windows.Forms.MenuItem mnuRegionZoom;
      protected System.Windows.Forms.MenuItem menuItem4;
      private System.Windows.Forms.MenuItem menuItem5;
      protected System.Windows.Forms.SaveFileDialog saveFileDialog1;
      /// <summary>
      /// Builds the right-click menu as radio groups. Pan, Zoom, Gates / Cursors and Region Zoom
      /// choose the mouse mode, with Pan checked. Then come a Measurement toggle, Save Image, Time
      /// or Distance for the X units, Voltage or %FSH for the Y units, and None at the end. It also
      /// sets up the bitmap save dialog and hooks the mouse and resize handlers.
      /// </summary>
      protected void InitializeComponent()
      {
         this.mnuRightClick = new System.Windows.Forms.ContextMenu();
         this.mnuPan = new System.Windows.Forms.MenuItem();
         this.mnuZoom = new System.Windows.Forms.MenuItem();
         this.mnuGates = new System.Windows.Forms.MenuItem();
         this.mnuRegionZoom = new System.Windows.Forms.MenuItem();
         this.menuItem1 = new System.Windows.Forms.MenuItem();
         this.mnuMeasurement = new System.Windows.Forms.MenuItem();
         this.menuItem4 = new System.Windows.Forms.MenuItem();
         this.menuItem2 = new System.Windows.Forms.MenuItem();
         this.mnuTime = new System.Windows.Forms.MenuItem();
         this.mnuDistance = new System.Windows.Forms.MenuItem();
         this.menuItem5 = new System.Windows.Forms.MenuItem();
         this.mnuVoltage = new System.Windows.Forms.MenuItem();
         this.mnuFSH = new System.Windows.Forms.MenuItem();
         this.menuItem3 = new System.Windows.Forms.MenuItem();
         this.mnuNone = new System.Windows.Forms.MenuItem();
         this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
         this.SuspendLayout();
         
         this.mnuRightClick.MenuItems.AddRange(
            new System.Windows.Forms.MenuItem[] {
                                                   this.mnuPan,
                                                   this.mnuZoom,
                                                   this.mnuGates,
                                                   this.mnuRegionZoom,
                                                   this.menuItem1,
                                                   this.mnuMeasurement,
                                                   this.menuItem4,
                                                   this.menuItem2,
                                                   this.mnuTime,
                                                   this.mnuDistance,
                                                   this.menuItem5,
                                                   this.mnuVoltage,
                                                   this.mnuFSH,
                                                   this.menuItem3,
                                                   this.mnuNone});
         this.mnuPan.Checked = true;
         this.mnuPan.Index = 0;
         this.mnuPan.RadioCheck = true;
         this.mnuPan.Text = "Pan";
         this.mnuPan.Click += new System.EventHandler(this.mnuPan_Click);
         this.mnuZoom.Index = 1;
         this.mnuZoom.RadioCheck = true;
         this.mnuZoom.Text = "Zoom";
         this.mnuZoom.Click += new System.EventHandler(this.mnuZoom_Click);
         this.mnuGates.Index = 2;
         this.mnuGates.RadioCheck = true;
         this.mnuGates.Text = "Gates / Cursors";
         this.mnuGates.Click += new System.EventHandler(this.mnuGates_Click);
         this.mnuRegionZoom.Index = 3;
         this.mnuRegionZoom.RadioCheck = true;
         this.mnuRegionZoom.Text = "Region Zoom";
         this.mnuRegionZoom.Click += new System.EventHandler(this.mnuRegionZoom_Click);
         this.menuItem1.Index = 4;
         this.menuItem1.Text = "-";
         this.mnuMeasurement.Index = 5;
         this.mnuMeasurement.Text = "Measurement";
         this.mnuMeasurement.Click += new System.EventHandler(this.mnuMeasurement_Click);
         this.menuItem4.Index = 6;
         this.menuItem4.Text = "Save Image";
         this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
         this.menuItem2.Index = 7;
         this.menuItem2.Text = "-";
         this.mnuTime.Checked = true;
         this.mnuTime.Index = 8;
         this.mnuTime.RadioCheck = true;
         this.mnuTime.Text = "Time";
         this.mnuTime.Click += new System.EventHandler(this.mnuTime_Click);
         this.mnuDistance.Index = 9;
         this.mnuDistance.RadioCheck = true;
         this.mnuDistance.Text = "Distance";
         this.mnuDistance.Click += new System.EventHandler(this.mnuDistance_Click);
         this.menuItem5.Index = 10;
         this.menuItem5.Text = "-";
         this.mnuVoltage.Checked = true;
         this.mnuVoltage.Index = 11;
         this.mnuVoltage.RadioCheck = true;
         this.mnuVoltage.Text = "Voltage";
         this.mnuVoltage.Click += new System.EventHandler(this.mnuVoltage_Click);
         this.mnuFSH.Index = 12;
         this.mnuFSH.RadioCheck = true;
         this.mnuFSH.Text = "%FSH";
         this.mnuFSH.Click += new System.EventHandler(this.mnuFSH_Click);
         this.menuItem3.Index = 13;
         this.menuItem3.Text = "-";
         this.mnuNone.Index = 14;
         this.mnuNone.RadioCheck = true;
         this.mnuNone.Text = "None";
         this.mnuNone.Click += new System.EventHandler(this.mnuNone_Click);
         this.saveFileDialog1.FileName = "ascan.bmp";
         this.saveFileDialog1.Filter = "Bitmaps|*.bmp";
         this.saveFileDialog1.RestoreDirectory = true;
         this.BackColor = System.Drawing.SystemColors.Desktop;
         this.ContextMenu = this.mnuRightClick;
         this.Name = "ALScopeControl2";
         this.Size = new System.Drawing.Size(744, 384);
         this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ALScopeDisplay_MouseMove);
         this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ALScopeDisplay_MouseDown);
         this.Resize += new System.EventHandler(this.ALScopeDisplay_Resize);
         this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ALScopeDisplay_MouseUp);
         this.ResumeLayout(false);

      }
      #endregion

      #region Public Properties

      /// <summary>
      /// Swapping ContextMenu is the whole effect; MouseDown reads _usePopupMenu to decide whether
      /// a right press should arm mode cycling.
      /// </summary>
      public bool UsePopupMenu
      {
         set
         {
            _usePopupMenu = value;
            if (_usePopupMenu)
            {
               this.ContextMenu = this.mnuRightClick;
            }
            else
            {
               this.ContextMenu = null;
            }
         }
         get
         {
            return _usePopupMenu;
         }
      }
      /// <summary>
      /// The setter does not redraw. The info bar height and the thickness bar take effect on the
      /// next draw.
      /// </summary>
      public bool ShowThickness
      {
         get { return _showThickness; }
         set { _showThickness = value; }
      }
      /// <summary>
      /// The setter does not redraw. DrawData, DrawGates and the hotspot setup read the mode on the
      /// next pass.
      /// </summary>
      public eDisplayMode DisplayMode
      {
         get { return multiChannelDisplayMode; }
         set { multiChannelDisplayMode = value; }
      }

      /// <summary>
      /// Throws when no waveform array exists yet or the channel is out of range.
      /// </summary>
      public ALWaveform GetWaveform(int Channel)
      {
         return waveforms[Channel];
      }

      /// <summary>
      /// Stores wf in a NumChannels-long array, reallocating when the count differs. If Channel is
      /// the displayed one, SetDisplayChannel runs, and that needs a stored voltage range for the
      /// channel, so call SetVoltageRange first. Example: SetWaveform(0, 2, wf) on an empty control
      /// creates two slots and fills slot 0.
      /// </summary>
      public void SetWaveform(int Channel, int NumChannels, ALWaveform wf)
      {
         if (waveforms == null || waveforms.Length != NumChannels)
         {
            waveforms = new ALWaveform[NumChannels];
         }
         waveforms[Channel] = wf;
         if (Channel == DisplayChannel)
         {
            SetDisplayChannel(Channel);
         }
      }

      /// <summary>
      /// Any failure reading the range, whether no array or a missing index, is rethrown as
      /// ApplicationException.
      /// </summary>
      protected void SetVoltageRangeForDisplay(int Channel)
      {
         try
         {
            ScopeVoltageRange = scopeVoltageRanges[Channel];
         }
         catch
         {
            throw new ApplicationException("Voltage Range is not set for this channel");
         }
      }

      /// <summary>
      /// Records the channel even when no waveform exists for it yet, so a later SetWaveform for
      /// that index displays it. The first waveform shown is zoomed to its full length; later
      /// switches keep the current view window. The method then hands the waveform to the FFT scope
      /// and redraws.
      /// </summary>
      public void SetDisplayChannel(int Channel)
      {
         DisplayChannel = Channel;
         if (waveforms == null || Channel > waveforms.Length - 1) return;

         bool ShowFW = false;
         if (_waveform == null)
         {
            ShowFW = true;
         }
         // The slot may be null if that channel was never filled. ShowFullWaveform returns early
         // and the drawing code treats a null waveform as no data.
         _waveform = waveforms[DisplayChannel];
         SetVoltageRangeForDisplay(DisplayChannel);
         if (ShowFW)
         {
            ShowFullWaveform(false);
         }

         if (_fftScope != null)
         {
            if (_waveform != null)
            {
               _fftScope.SetWaveformForFFT(_waveform);
            }
            else
            {
               _fftScope.Waveform = null;
            }
         }
         RedrawData();
      }

      /// <summary>
      /// Setting a scope immediately hands it the current waveform, or clears its waveform when
      /// none is shown.
      /// </summary>
      public ALFFTScopeControl2 FFTScope
      {
         get
         {
            return _fftScope;
         }
         set
         {
            _fftScope = value;
            if (_fftScope != null)
            {
               if (_waveform != null)
               {
                  _fftScope.SetWaveformForFFT(_waveform);
               }
               else
               {
                  _fftScope.Waveform = null;
               }
            }
         }
      }

      /// <summary>
      /// Assigning the same tree does nothing. Otherwise the event handler moves from the old tree
      /// to the new one, the scope redraws and NewGateTreeSelected is raised.
      /// </summary>
      public ALGateTree GateTree
      {
         get
         {
            return _gateTree;
         }

         set
         {
            if (_gateTree != value)
            {
               if (_gateTree != null)
               {
                  _gateTree.GateTreeGateModified -= new delegateGateTreeGateModified(MyGateTree_GateTreeGateModified);
               }
               _gateTree = value;
               if (_gateTree != null)
               {
                  _gateTree.GateTreeGateModified += new delegateGateTreeGateModified(MyGateTree_GateTreeGateModified);
               }
               RedrawData();
               FireNewGateTreeSelected(value);
            }
         }
      }

      /// <summary>
      /// Drawn in large yellow text by DrawDiagText when it is not the empty string; the setter
      /// does not redraw.
      /// </summary>
      public string DiagText
      {
         get
         {
            return diagText;
         }
         set
         {
            diagText = value;
         }
      }

      // Scope Control Layout Members

      public int GetXLabelHeight()
      {
         // Returns Xlabel if enabled, otherwise false
         if (MyXLabelsEnabled)
         {
            // While X labels are disabled this reports 0, so layout code can subtract the result
            // without checking the flag.
            return MyXLabelHeight;
         }
         return 0;
      }
      /// <summary>
      /// CalculateXScaleHeight overwrites the stored height from the X font on each DoDrawing pass,
      /// so a value set here lasts until the next draw.
      /// </summary>
      public int XLabelHeight
      {
         get
         {
            return MyXLabelHeight;
         }
         set
         {
            if (MyXLabelHeight <= 5)
            {
               MyXLabelsEnabled = false;
            }
            MyXLabelHeight = value;
            RedrawData();
         }
      }
      public bool XLabelsEnabled
      {
         get
         {
            return MyXLabelsEnabled;
         }
         set
         {
            MyXLabelsEnabled = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Width of the Y label column when labels are enabled, else 0. X conversions and cursor
      /// positions offset by it.
      /// </summary>
      public int GetYLabelWidth()
      {
         // Returns YLabelWidth if enabled, otherwise false
         if (MyYLabelsEnabled)
         {
            return MyYLabelWidth;
         }
         return 0;
      }
      /// <summary>
      /// CalculateYScaleWidth overwrites the stored width from the widest Y scale string on each
      /// draw.
      /// </summary>
      public int YLabelWidth
      {
         get
         {
            return MyYLabelWidth;
         }
         set
         {
            if (MyYLabelWidth <= 5)
            {
               MyYLabelsEnabled = false;
            }
            MyYLabelWidth = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Unlike XLabelsEnabled, this setter does not redraw.
      /// </summary>
      public bool YLabelsEnabled
      {
         get
         {
            return MyYLabelsEnabled;
         }
         set
         {
            MyYLabelsEnabled = value;
         }
      }

      /// <summary>
      /// Used by GetDistanceFromTime. With the default 1.496, 10 µs maps to 14.96 distance units,
      /// or 7.48 when DivideDistanceByTwo is on.
      /// </summary>
      public decimal UltraSoundVelocity
      {
         get
         {
            return _ultraSoundVelocity;
         }
         set
         {
            _ultraSoundVelocity = value;
         }
      }

      public bool DivideDistanceByTwo
      {
         get
         {
            return _divideDistanceByTwo;
         }
         set
         {
            _divideDistanceByTwo = value;
         }
      }

      /// <summary>
      /// When false, MouseUpdate and the region-zoom release skip their redraw. Turning it back on
      /// redraws at once.
      /// </summary>
      public bool StaticUpdatesEnabled
      {
         get
         {
            return MyStaticUpdatesEnabled;
         }
         set
         {
            MyStaticUpdatesEnabled = value;
            if (value)
            {
               RedrawData();
            }
         }
      }

      public bool DataPointsEnabled
      {
         get
         {
            return MyDataPointsEnabled;
         }
         set
         {
            MyDataPointsEnabled = value;
            RedrawData();
         }
      }

      public bool ShowGridlines
      {
         get
         {
            return MyShowGridlines;
         }
         set
         {
            MyShowGridlines = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Used only when VariableScales is off. DrawXScale divides by (value - 1), so at least 2
      /// gridlines are needed.
      /// </summary>
      public int NumberOfGridLines
      {
         get
         {
            return MyNumberOfGridLines;
         }
         set
         {
            MyNumberOfGridLines = value;
            RedrawData();
         }
      }
      /// <summary>
      /// When true, X labels show sample indices instead of time or distance.
      /// </summary>
      public bool ShowSamples
      {
         get
         {
            return MyShowSamples;
         }
         set
         {
            MyShowSamples = value;
            RedrawData();
         }
      }
      /// <summary>
      /// When true, DrawXScale picks a 1-2-5 sample step at least 50 pixels wide instead of a fixed
      /// gridline count.
      /// </summary>
      public bool VariableScales
      {
         get
         {
            return MyVariableScales;
         }
         set
         {
            MyVariableScales = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Controls drawing of the four measurement cursors and their hotspots; the Gates mouse mode
      /// uses the hotspots to drag them.
      /// </summary>
      public bool ShowMeasurementCursors
      {
         get
         {
            return MyShowMeasurementCursors;
         }
         set
         {
            MyShowMeasurementCursors = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Only shows or hides the Gates menu item. The Gates mouse mode can still be set through
      /// MouseMode or the right-click cycle.
      /// </summary>
      public bool AllowUserGateManipulation
      {
         get
         {
            return mnuGates.Visible;
         }
         set
         {
            mnuGates.Visible = value;
         }
      }
      /// <summary>
      /// Suffix appended to the first X label in distance mode; saved to and loaded from XML.
      /// </summary>
      public string DistanceUnits
      {
         get
         {
            return distanceUnits;
         }
         set
         {
            distanceUnits = value;
         }
      }

      // persistence members
      public bool Persist
      {
         get { return _persist; }
         // Turning persistence on switches drawing to the backbuffer and schedules three clearing
         // passes. Turning it off keeps the backbuffer while LockingPersist is still on. DoResize
         // then reallocates the buffer and redraws.
         set
         {
            _persist = value;
            if (_persist)
            {
               ClearImage = 3;
               UseBackBuffer = true;
               DoResize();
            }
            else
            {
               if (!_lockingPersist) UseBackBuffer = false;
               DoResize();
            }
         }
      }
      /// <summary>
      /// Same backbuffer handling as Persist, mirrored. While it is set the mouse handlers also
      /// ignore input.
      /// </summary>
      public bool LockingPersist
      {
         get
         {
            return _lockingPersist;
         }
         set
         {
            _lockingPersist = value;
            if (_lockingPersist)
            {
               ClearImage = 3;
               UseBackBuffer = true;
               DoResize();
            }
            else
            {
               if (!_persist) UseBackBuffer = false;
               DoResize();
            }
         }
      }
      
      /// <summary>
      /// Left edge of the view in seconds. StartSample converts it to a sample index through the
      /// waveform.
      /// </summary>
      public decimal ScopeDisplayStartTimeInSeconds
      {
         get
         {
            return _scopeDisplayStartTimeInSeconds;
         }
         set
         {
            _scopeDisplayStartTimeInSeconds = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Width of the view in seconds. LengthInSamples converts it through the waveform, and the
      /// zoom, pan and fit code writes it.
      /// </summary>
      public decimal ScopeDisplayLengthInSeconds
      {
         get
         {
            return _scopeDisplayLengthInSeconds;
         }
         set
         {
            _scopeDisplayLengthInSeconds = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Top of the voltage scale. ConvertScopeVoltageToPixel, the Y labels and the check in
      /// GeneratePointsFromData read it.
      /// </summary>
      public decimal ScopeMaximumVoltage
      {
         get
         {
            return _scopeMaximumVoltage;
         }
         set
         {
            _scopeMaximumVoltage = value;
            RedrawData();
         }
      }

      /// <summary>
      /// Follows the same array rules as SetWaveform: a change in NumChannels reallocates and drops
      /// the other channels' ranges. For the displayed channel it reapplies the display, which
      /// stops early while no waveform array exists. Example: SetVoltageRange(0, 1, 1.0M) followed
      /// by SetWaveform gives a ±0.5 V scale.
      /// </summary>
      public void SetVoltageRange(int Channel, int NumChannels, decimal val)
      {
         if (scopeVoltageRanges == null || scopeVoltageRanges.Length != NumChannels)
         {
            scopeVoltageRanges = new decimal[NumChannels];
         }
         scopeVoltageRanges[Channel] = val;
         if (Channel == DisplayChannel)
         {
            SetDisplayChannel(Channel);
         }
      }

      public decimal ScopeMinimumVoltage
      {
         get
         {
            return _scopeMinimumVoltage;
         }
         set
         {
            _scopeMinimumVoltage = value;
            RedrawData();
         }
      }
      /// <summary>
      /// The getter returns max minus min. The setter centres the range on zero, or starts it at
      /// zero in Rectified mode, and does not redraw. Example: 2 V gives -1 to 1 V, or 0 to 1 V
      /// rectified.
      /// </summary>
      public decimal ScopeVoltageRange
      {
         get
         {
            return _scopeMaximumVoltage - _scopeMinimumVoltage;
         }
         set
         {
            _scopeMaximumVoltage = value / 2;
            if (_scopeMode == ALWaveformDisplayMode.Rectified)
            {
               _scopeMinimumVoltage = 0;
            }
            else
            {
               _scopeMinimumVoltage = 0 - value / 2;
            }
         }
      }
      /// <summary>
      /// Converts the view start time to a sample index through the waveform. Without a waveform
      /// the getter returns 0 and the setter does nothing.
      /// </summary>
      public decimal StartSample
      {
         get
         {
            if (_waveform != null)
            {
               return _waveform.ConvertTimeToSample(_scopeDisplayStartTimeInSeconds, true);
            }
            return 0;
         }
         set
         {
            if (_waveform != null)
            {
               _scopeDisplayStartTimeInSeconds = _waveform.ConvertSampleToTime(value, true);
            }
         }
      }
      /// <summary>
      /// Write-only, with the same conversion as the StartSample setter; MouseUp uses it for region
      /// zoom.
      /// </summary>
      public decimal StartSampleRel
      {
         set
         {
            if (_waveform != null)
            {
               _scopeDisplayStartTimeInSeconds = _waveform.ConvertSampleToTime(value, true);
            }
         }
      }

      /// <summary>
      /// View length in samples, converted through the waveform. Without a waveform the getter
      /// returns 0 and the setter does nothing.
      /// </summary>
      public decimal LengthInSamples
      {
         get
         {
            if (_waveform != null)
            {
               return _waveform.ConvertTimeToSample(_scopeDisplayLengthInSeconds, false);
            }
            return 0;
         }
         set
         {
            if (_waveform != null)
            {
               _scopeDisplayLengthInSeconds = _waveform.ConvertSampleToTime(value, false);
            }
         }
      }
      /// <summary>
      /// Plot width: the control width minus the Y label column when it is enabled.
      /// </summary>
      public int ScopeDisplayWidth
      {
         get
         {
            return this.Width - GetYLabelWidth();
         }
      }
      /// <summary>
      /// Plot height: the control height minus the X scale and the thickness info bar.
      /// </summary>
      public int ScopeDisplayHeight
      {
         get
         {
            return this.Height - GetXLabelHeight() - ComputeInfoBarHeight();
         }
      }
      protected void RectifyXMeasurementCursor()
      {
      }
      public int XMeasurementCursorLeft
      {
         get
         {
            return _xMeasurementCursorLeft;
         }
         set
         {
            _xMeasurementCursorLeft = value;
            RectifyXMeasurementCursor();
            RedrawData();
         }
      }
      public int XMeasurementCursorRight
      {
         get
         {
            return _xMeasurementCursorRight;
         }
         set
         {
            _xMeasurementCursorRight = value;
            RectifyXMeasurementCursor();
            RedrawData();
         }
      }
      protected void RectifyYMeasurementCursor()
      {
      }
      public int YMeasurementCursorTop
      {
         get
         {
            return _yMeasurementCursorTop;
         }
         set
         {
            _yMeasurementCursorTop = value;
            RectifyYMeasurementCursor();
            RedrawData();
         }
      }
      public int YMeasurementCursorBottom
      {
         get
         {
            return _yMeasurementCursorBottom;
         }
         set
         {
            _yMeasurementCursorBottom = value;
            RectifyYMeasurementCursor();
            RedrawData();
         }
      }
      /// <summary>
      /// Adds the label width back to get a control x, converts it to a sample and then to a time,
      /// and reports microseconds.
      /// </summary>
      public decimal XMeasurementCursorStartTime
      {
         get
         {
            if (_waveform != null)
            {
               return Convert.ToDecimal(_waveform.ConvertSampleToTime(ConvertXPixel(XMeasurementCursorLeft + GetYLabelWidth()), true) * 1000000);
            }
            return 0;
         }
      }
      public decimal XMeasurementCursorEndTime
      {
         get
         {
            if (_waveform != null)
            {
               return Convert.ToDecimal(_waveform.ConvertSampleToTime(ConvertXPixel(XMeasurementCursorRight + GetYLabelWidth()), true) * 1000000);
            }
            return 0;
         }
      }
      /// <summary>
      /// End time minus start time in microseconds; negative when the right cursor sits left of the
      /// left one.
      /// </summary>
      public decimal XMeasurementCursorTimeSpan
      {
         get
         {
            return XMeasurementCursorEndTime - XMeasurementCursorStartTime;
         }
      }
      /// <summary>
      /// Converts the cursor's control y plus one pixel to an absolute voltage and negates it,
      /// since screen y grows downward while voltage grows upward.
      /// </summary>
      public decimal YMeasurementCursorStartVoltage
      {
         get
         {
            return ConvertScopePixelToVoltage(Convert.ToDecimal(YMeasurementCursorTop + 1), true) * -1;
         }
      }
      public decimal YMeasurementCursorEndVoltage
      {
         get
         {
            return ConvertScopePixelToVoltage(Convert.ToDecimal(YMeasurementCursorBottom + 1), true) * -1;
         }
      }
      /// <summary>
      /// Top minus bottom, so the span is positive while the top cursor is above the bottom one.
      /// </summary>
      public decimal YMeasurementCursorVoltageSpan
      {
         get
         {
            return YMeasurementCursorStartVoltage - YMeasurementCursorEndVoltage;
         }
      }
      /// <summary>
      /// Same conversion as the Y cursors, applied to the last mouse y.
      /// </summary>
      public decimal YMouseVoltage
      {
         get
         {
            return ConvertScopePixelToVoltage(Convert.ToDecimal(YMouse + 1), true) * -1;
         }
      }
      /// <summary>
      /// Same conversion as the X cursors, applied to the last mouse x.
      /// </summary>
      public decimal XMouseTime
      {
         get
         {
            if (_waveform != null)
            {
               return Convert.ToDecimal(_waveform.ConvertSampleToTime(ConvertXPixel(XMouse + GetYLabelWidth()), true) * 1000000);
            }
            return 0;
         }
      }
      /// <summary>
      /// The setter does not redraw; annotation changes appear on the next draw.
      /// </summary>
      public ALAnnotationMode AnnotationMode
      {
         get
         {
            return _annotationMode;
         }
         set
         {
            _annotationMode = value;
         }
      }
      public ALScopeMouseMode MouseMode
      {
         get
         {
            return _mouseMode;
         }
         set
         {
            _mouseMode = value;
            // At design time only the field changes. Each branch sets the radio check marks of the
            // mode items by hand.
            if (!DesignMode)
            {
               if (_mouseMode == ALScopeMouseMode.Pan)
               {
                  // Loads the pointer from a cursor resource stored with this type.
                  Cursor = new Cursor(this.GetType(), "PanCursor.cur");
                  mnuZoom.Checked = false;
                  mnuPan.Checked = true;
                  mnuNone.Checked = false;
                  mnuGates.Checked = false;
                  mnuRegionZoom.Checked = false;
               }
               else if (_mouseMode == ALScopeMouseMode.Zoom)
               {
                  Cursor = new Cursor(this.GetType(), "ZoomCursor.cur"); ;
                  mnuPan.Checked = false;
                  mnuZoom.Checked = true;
                  mnuNone.Checked = false;
                  mnuGates.Checked = false;
                  mnuRegionZoom.Checked = false;
               }
               else if (_mouseMode == ALScopeMouseMode.None)
               {
                  mnuPan.Checked = false;
                  mnuZoom.Checked = false;
                  mnuNone.Checked = true;
                  mnuGates.Checked = false;
                  Cursor = Cursors.Arrow;
                  mnuRegionZoom.Checked = false;
               }
               else if (_mouseMode == ALScopeMouseMode.RegionZoomX)
               {
                  mnuRegionZoom.Checked = true;
                  mnuPan.Checked = false;
                  mnuZoom.Checked = false;
                  mnuNone.Checked = false;
                  mnuGates.Checked = false;
                  Cursor = Cursors.IBeam;
               }
               else if (_mouseMode == ALScopeMouseMode.Gates)
               {
                  if(ShowMeasurementCursors)
                  {
                     Cursor = new Cursor(this.GetType(), "Measure.cur");
                  }
                  else
                  {
                     Cursor = Cursors.Arrow;
                  }
                  mnuZoom.Checked = false;
                  mnuPan.Checked = false;
                  mnuNone.Checked = false;
                  mnuGates.Checked = true;
                  mnuRegionZoom.Checked = false;
                  Cursor = Cursors.Arrow;
               }
            }
         }
      }
      /// <summary>
      /// FitPoints and FullWaveform have RedrawData size the view itself, so Zoom is disabled for
      /// both and Pan as well for FullWaveform.
      /// </summary>
      public ALWaveformDisplayMode ScopeMode
      {
         get
         {
            return _scopeMode;
         }
         set
         {
            _scopeMode = value;
            if (_scopeMode == ALWaveformDisplayMode.StandardWaveform)
            {
               mnuZoom.Enabled = true;
               mnuPan.Enabled = true;
            }
            else if (_scopeMode == ALWaveformDisplayMode.Rectified)
            {
               mnuZoom.Enabled = true;
               mnuPan.Enabled = true;
            }
            else if (_scopeMode == ALWaveformDisplayMode.Ghosted)
            {
               mnuZoom.Enabled = true;
               mnuPan.Enabled = true;
            }
            else if (_scopeMode == ALWaveformDisplayMode.FitPoints)
            {
               mnuZoom.Enabled = false;
               mnuPan.Enabled = true;
               mnuZoom.Checked = false;
               mnuPan.Checked = true;
            }
            else if (_scopeMode == ALWaveformDisplayMode.FullWaveform)
            {
               mnuZoom.Enabled = false;
               mnuPan.Enabled = false;
            }

            RedrawData();
         }
      }
      /// <summary>
      /// The colour setters from here redraw at once, except StartCursorColor and EndCursorColor.
      /// </summary>
      public Color ScopeBackgroundColor
      {
         get
         {
            return MyScopeBackgroundColor;
         }
         set
         {
            MyScopeBackgroundColor = value;
            RedrawData();
         }
      }
      public Color DataColor
      {
         get
         {
            return MyDataColor;
         }
         set
         {
            MyDataColor = value;
            RedrawData();
         }
      }
      public Color GridlineColor
      {
         get
         {
            return MyGridlineColor;
         }
         set
         {
            MyGridlineColor = value;
            RedrawData();
         }
      }
      public Color ScalesBackgroundColor
      {
         get
         {
            return MyScalesBackgroundColor;
         }
         set
         {
            MyScalesBackgroundColor = value;
            RedrawData();
         }
      }
      public Color LabelsColor
      {
         get
         {
            return MyLabelsColor;
         }
         set
         {
            MyLabelsColor = value;
            RedrawData();
         }
      }
      public Color DataPointColor
      {
         get
         {
            return MyDataPointColor;
         }
         set
         {
            MyDataPointColor = value;
            RedrawData();
         }
      }
      public Color SelectionZoomColor
      {
         get
         {
            return MySelectionZoomColor;
         }
         set
         {
            MySelectionZoomColor = value;
            RedrawData();
         }
      }
      /// <summary>
      /// Unlike the other colour setters, this one does not redraw.
      /// </summary>
      public Color StartCursorColor
      {
         get
         {
            return MyStartCursorColor;
         }
         set
         {
            MyStartCursorColor = value;
         }
      }
      public Color EndCursorColor
      {
         get
         {
            return MyEndCursorColor;
         }
         set
         {
            MyEndCursorColor = value;
         }
      }
      /// <summary>
      /// The font setters do not redraw. CalculateXScaleHeight and CalculateYScaleWidth measure the
      /// new fonts on the next draw.
      /// </summary>
      public Font XScaleFont
      {
         get
         {
            return _XScaleFont;
         }
         set
         {
            _XScaleFont = value;
         }
      }
      public Font YScaleFont
      {
         get
         {
            return _YScaleFont;
         }
         set
         {
            _YScaleFont = value;
         }
      }
      public Font GateFont
      {
         get
         {
            return _GateFont;
         }
         set
         {
            _GateFont = value;
         }
      }
      public Font DiagsFont
      {
         get
         {
            return _DiagTextFont;
         }
         set
         {
            _DiagTextFont = value;
         }
      }
      /// <summary>
      /// Read only by DrawGateThickness; the setter does not redraw.
      /// </summary>
      public ALThicknessDrawingMode ThicknessDrawingMode
      {
         get { return _thDrawingMode; }
         set { _thDrawingMode = value; }
      }

      /// <summary>
      /// Numeric format for time, distance and sample labels; with the default, 12.5 µs renders as
      /// "12.5".
      /// </summary>
      public string XScaleFormat
      {
         get
         {
            return MyFormat;
         }
         set
         {
            MyFormat = value;
         }
      }
      /// <summary>
      /// Non-positive widths fall back to 1; the same rule holds for the other pen widths below.
      /// </summary>
      public float WFPenWidth
      {
         get
         {
            return _wfPenWidth;
         }
         set
         {
            if (value > 0)
            {
               _wfPenWidth = value;
            }
            else
            {
               _wfPenWidth = 1;
            }
         }

      }
      public float GridlinePenWidth
      {
         get
         {
            return _gridPenWidth;
         }
         set
         {
            if (value > 0)
            {
               _gridPenWidth = value;
            }
            else
            {
               _gridPenWidth = 1;
            }
         }

      }
      public float GatePenWidth
      {
         get
         {
            return _gatePenWidth;
         }
         set
         {
            if (value > 0)
            {
               _gatePenWidth = value;
            }
            else
            {
               _gatePenWidth = 1;
            }
         }

      }
      public float MeasurementPenWidth
      {
         get
         {
            return _MeasureCursorPenWidth;
         }
         set
         {
            if (value > 0)
            {
               _MeasureCursorPenWidth = value;
            }
            else
            {
               _MeasureCursorPenWidth = 1;
            }
         }

      }
      #endregion
      #region Public Methods

      /// <summary>
      /// Needs waveform data. It sets the view to start at sample 0 and span every sample of the
      /// waveform.
      /// </summary>
      public void ShowFullWaveform(bool Refresh)
      {
         if (_waveform == null || _waveform.WaveformData == null) return;
         
         StartSample = 0;
         LengthInSamples = _waveform.WaveformData.Length;
         if (Refresh)
         {
            RedrawData();
         }
      }
      /// <summary>
      /// Makes the view as many samples long as the plot is wide in pixels. Example: a 744-pixel
      /// control with a 52-pixel label column gets 692 samples.
      /// </summary>
      public void FitWaveformPoints(bool Refresh)
      {
         LengthInSamples = ScopeDisplayWidth;
         if (Refresh)
         {
            RedrawData();
         }
      }
      /// <summary>
      /// Spans the view from the gate tree's reported start to its reported end, passing false to
      /// both queries. The view fields are written directly and nothing is redrawn here, so call
      /// RedrawData afterwards.
      /// </summary>
      public void FitNonWaveformGates(bool Refresh)
      {
         if (_gateTree != null)
         {
            decimal NewStart = _gateTree.GetGatesStartTime(false);
            decimal NewEnd = _gateTree.GetGatesEndTime(false);
            _scopeDisplayStartTimeInSeconds = NewStart;
            _scopeDisplayLengthInSeconds = NewEnd - NewStart;
         }
      }
      /// <summary>
      /// Same as FitNonWaveformGates but passes true to the gate tree queries; it does not redraw
      /// either.
      /// </summary>
      public void FitAllGates(bool Refresh)
      {
         if (_gateTree != null)
         {
            decimal NewStart = _gateTree.GetGatesStartTime(true);
            decimal NewEnd = _gateTree.GetGatesEndTime(true);
            _scopeDisplayStartTimeInSeconds = NewStart;
            _scopeDisplayLengthInSeconds = NewEnd - NewStart;
         }
      }

      /// <summary>
      /// Central redraw entry point for setters and mouse code. It renders into the backbuffer only
      /// in persistent modes, refits the view in FitPoints and FullWaveform modes, then invalidates
      /// so OnPaint runs.
      /// </summary>
      public void RedrawData()
      {
         // Create a new backbuffer, if necessary
         if (BackBuffer == null)
         {
            // Sized to the control on first use; DoResize replaces it after size changes.
            BackBuffer = new Bitmap(this.Width, this.Height, BackBufferFormat);
         }

         // Redraw the scope on the backbuffer, only if we're really using the backbuffer
         if (UseBackBuffer)
         {
            // The lock keeps OnPaint from copying the bitmap while it is half drawn.
            lock (BackBuffer)
            {
               Graphics G = Graphics.FromImage(BackBuffer);
               DoDrawing(G);
               G.Dispose();
            }
         }

         // Adjust the scales in fit points & full waveform display modes
         if (_scopeMode == ALWaveformDisplayMode.FitPoints)
         {
            // These refits run after the backbuffer pass. A buffered frame uses the previous view
            // length, while a direct paint triggered by Invalidate uses the new one.
            FitWaveformPoints(false);
         }
         else if (_scopeMode == ALWaveformDisplayMode.FullWaveform)
         {
            ShowFullWaveform(false);
         }

         // Immediately invalidate the control, forcing it to repaint

         Invalidate();
      }

      /// <summary>
      /// Renders the full scene into a new bitmap matching the screen's graphics and writes it as a
      /// BMP file. Gate and cursor hotspots are rebuilt first, because DoDrawing draws hotspot
      /// outlines from that list.
      /// </summary>
      public void SaveSnapshotAsBitmap(string Filename)
      {
         //NOTE: for thread safety, all graphics must be determined
         // BEFORE writing the file

         Graphics g = CreateGraphics();
         Bitmap b = new Bitmap(Width, Height, g);
         Graphics bG = Graphics.FromImage(b);

         lock (MyHotSpots)
         {
            MyHotSpots.Clear();
            SetupGateHotSpots();
            SetupCursorHotSpots();
         }
         DoDrawing(bG);

         b.Save(Filename, ImageFormat.Bmp);

         g.Dispose();
      }

      #endregion

      #region Private and Protected Methods

      /// <summary>
      /// Applies the current drag to the view, a gate, the FFT region or a cursor, using the values
      /// MouseDown captured and the helper's pixel deltas. It does nothing without waveform data,
      /// in None mode or when no drag is active. It ends by notifying cursor listeners and
      /// redrawing when static updates are on.
      /// </summary>
      protected void MouseUpdate( int X, int Y)
      {
         if (_waveform == null || _waveform.WaveformData == null) return;
         if (_mouseMode == ALScopeMouseMode.None || !MyALMouseHelper.Active)
         {
            return;
         }

         MyALMouseHelper.CurrentLocation = new Point(X, Y);
         if (_mouseMode == ALScopeMouseMode.Zoom)
         {
            // Exit the zoom code if none of the zoomable scope modes is active.
            if (_scopeMode == ALWaveformDisplayMode.StandardWaveform ||
               _scopeMode == ALWaveformDisplayMode.Rectified ||
               _scopeMode == ALWaveformDisplayMode.Ghosted)
            {
               // Assuming we're in a zoomable scope mode then we'll continue to compute the delta in samples to zoom
               // by.

               decimal DeltaX = ComputeZoomDeltaX(MyALMouseHelper.UserValue2, MyALMouseHelper.DeltaY);

               // Zooms only while the new length, the initial samples plus DeltaX on each side,
               // stays above two samples. Example: 1000 samples with DeltaX 100 gives 1200 samples
               // starting 100 samples earlier, so the window widens about its centre; horizontal
               // drag shifts it as in Pan.
               if (_waveform.ConvertTimeToSample(MyALMouseHelper.UserValue2, false) + DeltaX * 2 > 2)
               {
                  // shift the start time - keep the width the same by delta time
                  _scopeDisplayStartTimeInSeconds = MyALMouseHelper.UserValue - _waveform.ConvertSampleToTime(DeltaX, false) - (_scopeDisplayLengthInSeconds / ScopeDisplayWidth) * MyALMouseHelper.DeltaX;
                  _scopeDisplayLengthInSeconds = _waveform.ConvertSampleToTime(_waveform.ConvertTimeToSample(MyALMouseHelper.UserValue2, false) + DeltaX * 2, false);
               }
            }
         }
         else if (_mouseMode == ALScopeMouseMode.RegionZoomX)
         {
            // The selection end follows the pointer; the start was fixed at press time.
            MySelectionEndSample = (long)ConvertXPixel(MyALMouseHelper.CurrentLocation.X);
         }
         else if (_mouseMode == ALScopeMouseMode.Pan)
         {
            if (_scopeMode != ALWaveformDisplayMode.FullWaveform)
            {
               // Seconds per pixel times the horizontal drag. Example: a 10 µs view over 500
               // pixels is 0.02 µs per pixel, so a 50-pixel drag moves the start 1 µs earlier.
               _scopeDisplayStartTimeInSeconds = MyALMouseHelper.UserValue - (_scopeDisplayLengthInSeconds / ScopeDisplayWidth) * MyALMouseHelper.DeltaX;
               RedrawData();
            }
         }
         else if (_mouseMode == ALScopeMouseMode.Gates)
         {
            if (MyALMouseHelper.UserObject == null) return;
            if (MyALMouseHelper.UserObject is ALFFTScopeControl2)
            {
               if (MyGateMouseMode == ALGateMouseMode.Move)
               {
                  // PixelSpacing is pixels per sample and SecondSpacing is seconds per sample, so
                  // SpacingRatio is pixels per second and DeltaX / SpacingRatio turns the drag
                  // into seconds.
                  decimal PixelSpacing = Convert.ToDecimal(ScopeDisplayWidth) / LengthInSamples;
                  decimal SecondSpacing = (1M / _waveform.SamplingRateHz);
                  decimal SpacingRatio = PixelSpacing / SecondSpacing;

                  decimal DesiredTime = MyALMouseHelper.UserValue + ((decimal)MyALMouseHelper.DeltaX / SpacingRatio);
                  // Snapped down to a whole sample before being stored on the FFT scope.
                  _fftScope.FFTStartInSeconds = SnapTimeToSamples(DesiredTime);
               }
               else if (MyGateMouseMode == ALGateMouseMode.Resize)
               {
                  decimal PixelSpacing = Convert.ToDecimal(ScopeDisplayWidth) / LengthInSamples;
                  decimal SecondSpacing = (1M / _waveform.SamplingRateHz);
                  decimal SpacingRatio = PixelSpacing / SecondSpacing;

                  _fftScope.FFTLengthInSeconds = SnapTimeToSamples(MyALMouseHelper.UserValue + ((decimal)MyALMouseHelper.DeltaX / SpacingRatio));
                  // The FFT length is held to at least one sample period.
                  if (_fftScope.FFTLengthInSeconds <= (1M / _waveform.SamplingRateHz))
                  {
                     _fftScope.FFTLengthInSeconds = (1M / _waveform.SamplingRateHz);
                  }
               }
               if (_waveform != null)
               {
                  _fftScope.SetWaveformForFFT(_waveform);
               }
            }
            else if (MyGateMouseMode == ALGateMouseMode.Threshold)
            {
               ALGate MyGate = (ALGate)MyALMouseHelper.UserObject;
               // Starts from the threshold captured at press time and subtracts the vertical drag
               // converted to volts with the relative pixel mapping.
               MyGate.ThresholdVoltage = MyALMouseHelper.UserValue - ConvertScopePixelToVoltage(MyALMouseHelper.DeltaY, false);
            }
            else if (MyGateMouseMode == ALGateMouseMode.Move)
            {
               ALGate MyGate = (ALGate)MyALMouseHelper.UserObject;
               decimal PixelSpacing = Convert.ToDecimal(ScopeDisplayWidth) / LengthInSamples;
               decimal SecondSpacing = (1M / _waveform.SamplingRateHz);
               decimal SpacingRatio = PixelSpacing / SecondSpacing;

               // Example: 2 pixels per sample at 100 MHz is 2e8 pixels per second, so a 20-pixel
               // drag adds 0.1 µs, which is ten samples.
               decimal DesiredTime = MyALMouseHelper.UserValue + ((decimal)MyALMouseHelper.DeltaX / SpacingRatio);
               // Writes to the gate MouseDown selected, the same gate stored as UserObject.
               _gateTree.SelectedGate.AbsoluteStartInSeconds = SnapTimeToSamples(DesiredTime);
            }
            else if (MyGateMouseMode == ALGateMouseMode.ThresholdMove)
            {
               ALGate MyGate = (ALGate)MyALMouseHelper.UserObject;
               decimal PixelSpacing = Convert.ToDecimal(ScopeDisplayWidth) / LengthInSamples;
               decimal SecondSpacing = (1M / _waveform.SamplingRateHz);
               decimal SpacingRatio = PixelSpacing / SecondSpacing;

               decimal DesiredTime = MyALMouseHelper.UserValue + ((decimal)MyALMouseHelper.DeltaX / SpacingRatio);
               _gateTree.SelectedGate.AbsoluteStartInSeconds = SnapTimeToSamples(DesiredTime);
               // ThresholdMove captured the start time in UserValue and the threshold in
               // UserValue2, so one drag moves the gate on both axes.
               MyGate.ThresholdVoltage = MyALMouseHelper.UserValue2 - ConvertScopePixelToVoltage(MyALMouseHelper.DeltaY, false);
            }
            else if (MyGateMouseMode == ALGateMouseMode.Resize)
            {
               ALGate MyGate = (ALGate)MyALMouseHelper.UserObject;
               decimal PixelSpacing = Convert.ToDecimal(ScopeDisplayWidth) / LengthInSamples;
               decimal SecondSpacing = (1M / _waveform.SamplingRateHz);
               decimal SpacingRatio = PixelSpacing / SecondSpacing;
               // The gate length is held to at least one sample period.
               MyGate.LengthInSeconds = SnapTimeToSamples(MyALMouseHelper.UserValue + ((decimal)MyALMouseHelper.DeltaX / SpacingRatio));
               if (MyGate.LengthInSeconds <= (1M / _waveform.SamplingRateHz))
               {
                  MyGate.LengthInSeconds = (1M / _waveform.SamplingRateHz);
               }
            }
            else if (MyGateMouseMode == ALGateMouseMode.StandardXLocation)
            {
               string GateString = (string)MyALMouseHelper.UserObject;
               if (MyGateMouseMode == ALGateMouseMode.StandardXLocation)
               {
                  if ((string)MyALMouseHelper.UserObject == "MyXMeasurementCursorLeft")
                  {
                     // Stored relative to the plot, matching DrawXCursors, which adds the label
                     // width back.
                     _xMeasurementCursorLeft = X - GetYLabelWidth();
                  }
                  else if ((string)MyALMouseHelper.UserObject == "MyXMeasurementCursorRight")
                  {
                     _xMeasurementCursorRight = X - GetYLabelWidth();
                  }
               }
            }
            else if (MyGateMouseMode == ALGateMouseMode.StandardYLocation)
            {
               string GateString = (string)MyALMouseHelper.UserObject;
               if (MyGateMouseMode == ALGateMouseMode.StandardYLocation)
               {
                  if ((string)MyALMouseHelper.UserObject == "MyYMeasurementCursorTop")
                  {
                     // Y cursors store the raw control y.
                     _yMeasurementCursorTop = Y;
                  }
                  else if ((string)MyALMouseHelper.UserObject == "MyYMeasurementCursorBottom")
                  {
                     _yMeasurementCursorBottom = Y;
                  }
               }
            }
         }
         // Listeners are notified after every drag step, whatever was edited.
         FireMeasurementCursorChanged();
         if (StaticUpdatesEnabled) RedrawData();
      }

      /// <summary>
      /// Ignores the mouse while locking persistence is on. A left-button move drives MouseUpdate,
      /// and every move updates the stored position and raises eventMouseChanged. While no drag is
      /// active, the pointer comes from the hotspot under it or from the mouse mode.
      /// </summary>
      protected void ALScopeDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
      {
         if (_lockingPersist) return;

         if (e.Button == MouseButtons.Left) MouseUpdate(e.X, e.Y);
         XMouse = e.X - GetYLabelWidth();
         YMouse = e.Y;

         FireeventMouseChanged(XMouseTime, YMouseVoltage);

         if (!MyALMouseHelper.Active)
         {
            if (MyHotSpots.IsHotSpot(new Point(e.X, e.Y)))
            {
               // We only change the cursor if the hotspot is a button, a gate, or the gate mode is on
               ALHotSpot h = MyHotSpots.HotSpotAt(new Point(e.X, e.Y));
               // Buttons change the pointer in every mode; gate and cursor hotspots change it only
               // in Gates mode.
               if (h.HotSpotType.Equals("Button") || MouseMode == ALScopeMouseMode.Gates)
               {
                  Cursor = MyHotSpots.CursorAt(new Point(e.X, e.Y));
               }
            }
            else
            {
               if (_mouseMode == ALScopeMouseMode.Pan)
               {
                  Cursor = new Cursor(GetType(), "PanCursor.cur");
               }
               else if (_mouseMode == ALScopeMouseMode.Zoom)
               {
                  Cursor = new Cursor(GetType(), "ZoomCursor.cur");
               }
               else if (_mouseMode == ALScopeMouseMode.None)
               {
                  Cursor = Cursors.Arrow;
               }
               else if (_mouseMode == ALScopeMouseMode.Gates)
               {
                  Cursor = Cursors.Arrow;
               }
               else if (_mouseMode == ALScopeMouseMode.RegionZoomX)
               {
                  Cursor = Cursors.IBeam;
               }
            }
         }
      }

      /// <summary>
      /// Starts a left-button drag. It records the start point, arms the units buttons, and
      /// captures the value the mode will edit, such as view start and length, selection start, or
      /// gate or FFT fields. Right presses only matter when the popup menu is off.
      /// </summary>
      protected void ALScopeDisplay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
      {
         mouseChangePending = false;

         if (_lockingPersist) return;
         if (e.Button != MouseButtons.Left)
         {
            if (e.Button == MouseButtons.Right && !_usePopupMenu)
            {
               // The matching right release in MouseUp completes the mode change.
               mouseChangePending = true;
            }
            return;
         }

         if (_persist)
         {
            MouseIsDown = true;
            // Direct painting is used during a persistent drag; MouseUp restores the backbuffer.
            UseBackBuffer = false;
         }

         if (_waveform == null || _waveform.WaveformData == null) return;

         if (_mouseMode == ALScopeMouseMode.None)
         {
            return;
         }
         MyALMouseHelper.StartLocation = new Point(e.X, e.Y);
         MyALMouseHelper.Active = true;


         ALHotSpot h = null;
         flipUnitsPending = false;
         flipYUnitsPending = false;

         if (MyHotSpots.IsHotSpot(new Point(e.X, e.Y)))
         {
            h = MyHotSpots.HotSpotAt(new Point(e.X, e.Y));
            // The units flip happens at release, in MouseUp.
            if (h.Tag.Equals("XScaleUnits"))
            {
               flipUnitsPending = true;
            }
            else if (h.Tag.Equals("YScaleUnits"))
            {
               flipYUnitsPending = true;
            }
         }


         if (_mouseMode == ALScopeMouseMode.Zoom)
         {
            // Zoom keeps the view as it was at press time, so MouseUpdate zooms relative to it
            // instead of compounding each step.
            MyALMouseHelper.UserValue = _scopeDisplayStartTimeInSeconds;
            MyALMouseHelper.UserValue2 = _scopeDisplayLengthInSeconds;
         }
         else if (_mouseMode == ALScopeMouseMode.RegionZoomX)
         {
            // Cast to long so the selection starts on a whole sample.
            MySelectionStartSample = (long)ConvertXPixel(MyALMouseHelper.StartLocation.X);
            MySelectionEndSample = MySelectionStartSample;
         }
         else if (_mouseMode == ALScopeMouseMode.Pan)
         {
            MyALMouseHelper.UserValue = _scopeDisplayStartTimeInSeconds;
         }
         else if (_mouseMode == ALScopeMouseMode.Gates)
         {
            if (_gateTree != null)
            {
               if (MyHotSpots.IsHotSpot(new Point(e.X, e.Y)))
               {
                  // The hotspot tag names the target: "_FFT" for the FFT region, a tag containing
                  // "Cursor" for a measurement cursor, and otherwise a gate name.
                  if (h.Tag.Equals("_FFT"))
                  {
                     MyALMouseHelper.UserObject = _fftScope;
                     if (h.HotSpotType == "Resize")
                     {
                        MyGateMouseMode = ALGateMouseMode.Resize;
                     }
                     else if (h.HotSpotType == "Move")
                     {
                        MyGateMouseMode = ALGateMouseMode.Move;
                     }

                     if (MyGateMouseMode == ALGateMouseMode.Move)
                     {
                        MyALMouseHelper.UserValue = _fftScope.FFTStartInSeconds;
                     }
                     else if (MyGateMouseMode == ALGateMouseMode.Resize)
                     {
                        MyALMouseHelper.UserValue = _fftScope.FFTLengthInSeconds;
                     }
                  }
                  else if (h.Tag.IndexOf("Cursor") < 0)
                  {
                     // Selecting the gate named by the tag makes it the one MouseUpdate edits; the
                     // hotspot type picks the edit mode.
                     _gateTree.SelectGate(h.Tag);
                     if (h.HotSpotType == "Threshold")
                     {
                        MyGateMouseMode = ALGateMouseMode.Threshold;
                     }
                     else if (h.HotSpotType == "ThresholdMove")
                     {
                        MyGateMouseMode = ALGateMouseMode.ThresholdMove;
                     }
                     else if (h.HotSpotType == "Resize")
                     {
                        MyGateMouseMode = ALGateMouseMode.Resize;
                     }
                     else if (h.HotSpotType == "Move")
                     {
                        MyGateMouseMode = ALGateMouseMode.Move;
                     }

                     if (_gateTree.SelectedGate != null)
                     {
                        MyALMouseHelper.UserObject = _gateTree.SelectedGate;
                        if (MyGateMouseMode == ALGateMouseMode.Move)
                        {
                           MyALMouseHelper.UserValue = _gateTree.SelectedGate.AbsoluteStartInSeconds;
                        }
                        else if (MyGateMouseMode == ALGateMouseMode.Threshold)
                        {
                           MyALMouseHelper.UserValue = _gateTree.SelectedGate.ThresholdVoltage;
                        }
                        else if (MyGateMouseMode == ALGateMouseMode.ThresholdMove)
                        {
                           MyALMouseHelper.UserValue = _gateTree.SelectedGate.AbsoluteStartInSeconds;
                           MyALMouseHelper.UserValue2 = _gateTree.SelectedGate.ThresholdVoltage;
                        }
                        else if (MyGateMouseMode == ALGateMouseMode.Resize)
                        {
                           MyALMouseHelper.UserValue = _gateTree.SelectedGate.LengthInSeconds;
                        }
                     }
                  }
                  else
                  {
                     if (h.Tag == "XCursorLeft")
                     {
                        MyALMouseHelper.UserObject = "MyXMeasurementCursorLeft";
                        MyGateMouseMode = ALGateMouseMode.StandardXLocation;
                     }
                     else if (h.Tag == "XCursorRight")
                     {
                        MyALMouseHelper.UserObject = "MyXMeasurementCursorRight";
                        MyGateMouseMode = ALGateMouseMode.StandardXLocation;
                     }
                     else if (h.Tag == "YCursorTop")
                     {
                        MyALMouseHelper.UserObject = "MyYMeasurementCursorTop";
                        MyGateMouseMode = ALGateMouseMode.StandardYLocation;
                     }
                     else if (h.Tag == "YCursorBottom")
                     {
                        MyALMouseHelper.UserObject = "MyYMeasurementCursorBottom";
                        MyGateMouseMode = ALGateMouseMode.StandardYLocation;
                     }
                     else
                        MyALMouseHelper.Active = false;
                     FireMeasurementCursorChanged();
                  }
               }
               else
               {
                  // no hotspot, clear the gate selection
                  _gateTree.SelectGate("NONE");
                  // A press on no hotspot in Gates mode deselects every gate and ends the drag.
                  MyALMouseHelper.Active = false;
               }
            }
         }
      }

      /// <summary>
      /// Ends a drag. It flips units if a units button was pressed, restores the persistent
      /// backbuffer, applies the last position through MouseUpdate and commits a region zoom. Right
      /// releases advance the mouse mode when armed by MouseDown.
      /// </summary>
      protected void ALScopeDisplay_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
      {
         if (_lockingPersist)
         {
            mouseChangePending = false;
            flipUnitsPending = false;
            flipYUnitsPending = false;
            return;
         }
         if (e.Button != MouseButtons.Left)
         {
            if (e.Button == MouseButtons.Right)
            {
               // Right-click cycle: None, Zoom, Pan, RegionZoomX, Gates, then Gates with
               // measurement cursors, then None with cursors off. The field is written directly,
               // so menu checks are not updated here; MouseMove resets the pointer on its next
               // idle move.
               if (mouseChangePending)
               {
                  if (_mouseMode == ALScopeMouseMode.None)
                  {
                     _mouseMode = ALScopeMouseMode.Zoom;
                  }
                  else if (_mouseMode == ALScopeMouseMode.Zoom)
                  {
                     _mouseMode = ALScopeMouseMode.Pan;
                  }
                  else if (_mouseMode == ALScopeMouseMode.Pan)
                  {
                     _mouseMode = ALScopeMouseMode.RegionZoomX;
                  }
                  else if (_mouseMode == ALScopeMouseMode.RegionZoomX)
                  {
                     _mouseMode = ALScopeMouseMode.Gates;
                  }
                  else if (_mouseMode == ALScopeMouseMode.Gates && !ShowMeasurementCursors)
                  {
                     mnuMeasurement.Checked = true;
                     ShowMeasurementCursors = mnuMeasurement.Checked;
                  }
                  else
                  {
                     _mouseMode = ALScopeMouseMode.None;
                     mnuMeasurement.Checked = false;
                     ShowMeasurementCursors = mnuMeasurement.Checked;
                  }
               }
               mouseChangePending = false;
            }
            return;
         }

         mouseChangePending = false;
         // Flip the units
         if (flipUnitsPending)
         {
            // Keeps the Time and Distance menu checks in step with the flag that DrawXScale uses
            // for the unit suffix.
            XScaleIsTime = !XScaleIsTime;
            mnuTime.Checked = XScaleIsTime;
            mnuDistance.Checked = !XScaleIsTime;
            RedrawData();
         }
         if (flipYUnitsPending)
         {
            if (mnuFSH.Checked)
            {
               mnuFSH.Checked = false;
               mnuVoltage.Checked = true;
            }
            else
            {
               mnuFSH.Checked = true;
               mnuVoltage.Checked = false;
            }
            RedrawData();
         }
         flipUnitsPending = false;
         flipYUnitsPending = false;

         if (_persist)
         {
            MouseIsDown = false;
            // Two clearing passes remove the drag image from the backbuffer.
            ClearImage = 2;
            UseBackBuffer = true;
         }
         // The release position is applied as a final drag step before the selection is read.
         MouseUpdate(e.X, e.Y);
         if (_mouseMode == ALScopeMouseMode.RegionZoomX)
         {
            if (MySelectionEndSample != MySelectionStartSample)
            {
               // Example: a drag from sample 300 back to 120 is swapped to 120..300, giving start
               // 120 and length 181, with both ends included.
               if (MySelectionEndSample < MySelectionStartSample)
               {
                  decimal TempVal;

                  TempVal = MySelectionEndSample;
                  MySelectionEndSample = MySelectionStartSample;
                  MySelectionStartSample = TempVal;
               }
               // fill the length with the integer part of the range
               StartSampleRel = (long)MySelectionStartSample;
               LengthInSamples = (long)(MySelectionEndSample - MySelectionStartSample + 1);
               // zero out both
               MySelectionStartSample = 0;
               MySelectionEndSample = 0;
               // The view is drawn again as MouseUpdate draws a drag step.
               if (StaticUpdatesEnabled) RedrawData();
            }
         }
         else
         {
            RectifyXMeasurementCursor();
            RectifyYMeasurementCursor();
         }
         // The helper is reset so the next move without a press does not drag.
         MyALMouseHelper.Active = false;
         MyALMouseHelper.UserObject = null;
      }

      /// <summary>
      /// Returns how many samples to add on each side of the view for a vertical drag of DeltaY
      /// pixels; a negative result shrinks the view. Each pixel of drag adds three samples per
      /// screen pixel, or one sample when there is less than one sample per pixel, with the sign of
      /// DeltaY. The loop stops before the length would fall below two samples. Example: 100
      /// samples on a 744-pixel control with DeltaY 2 adds 1 + 1 = 2.
      /// </summary>
      protected long ComputeZoomDeltaX(decimal InitialLength, int DeltaY)
      {
         decimal DeltaX = 0;
         // to zoom in we want to move both endpoints toward the center somehow, and
         // to zoom out we want to move both endpoints away from the center. However
         // we don't want to make the length of the waveform 1 or less.
         if (_waveform != null)
         {
            decimal InitialLengthSample = _waveform.ConvertTimeToSample(InitialLength, false);
            decimal AbsDeltaY = Math.Abs(DeltaY);

            for (int i = 1; i <= AbsDeltaY; i++)
            {
               // Samples per pixel of the whole control width, at the length reached so far.
               decimal SampleWidth = (InitialLengthSample + (long)DeltaX * 2) / Width;
               decimal Multiplier;
               if (SampleWidth < 1)
               {
                  Multiplier = Math.Sign(DeltaY);
               }
               else
               {
                  Multiplier = (SampleWidth * 3) * Math.Sign(DeltaY);
               }

               if (InitialLengthSample + (DeltaX + Multiplier) * 2 < 2) break;
               DeltaX = DeltaX + Multiplier;
            }
         }
         // Adds 0.5 and truncates to a whole sample count.
         return (long)(DeltaX + 0.5M);
      }

      protected void mnuRegionZoom_Click(object sender, System.EventArgs e)
      {
         MouseMode = ALScopeMouseMode.RegionZoomX;
      }

      protected void mnuZoom_Click(object sender, System.EventArgs e)
      {
         MouseMode = ALScopeMouseMode.Zoom;
      }

      protected void mnuPan_Click(object sender, System.EventArgs e)
      {
         MouseMode = ALScopeMouseMode.Pan;
      }

      protected void mnuGates_Click(object sender, System.EventArgs e)
      {
         MouseMode = ALScopeMouseMode.Gates;
      }

      protected void mnuNone_Click(object sender, System.EventArgs e)
      {
         MouseMode = ALScopeMouseMode.None;
      }

      /// <summary>
      /// Maps a sample index to a control x using the current view start, length, label column and
      /// plot width. Returns 0 without a waveform.
      /// </summary>
      protected decimal ConvertXSample(decimal Value)
      {
         if (_waveform != null)
         {
            return _waveform.ConvertXSample((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeDisplayWidth, false, Value);
         }
         return 0;
      }
      /// <summary>
      /// Inverse of ConvertXSample: a control x back to a sample index, or 0 without a waveform.
      /// </summary>
      protected decimal ConvertXPixel(int Value)
      {
         if (_waveform != null)
         {
            return _waveform.ConvertXPixel((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeDisplayWidth, false, Value);
         }
         return 0;
      }
      /// <summary>
      /// Control point of one sample, laid out in the band between the rows of the waveform's max
      /// and min voltages, as GeneratePointsFromData does in its second branch.
      /// </summary>
      protected Point GetWaveformPoint(decimal PointSample)
      {
         bool Rectified;
         decimal ScaleFactor;
         int ScopeMax = (int)ConvertScopeVoltageToPixel(_waveform.MaxVoltage, true);
         int ScopeMin = (int)ConvertScopeVoltageToPixel(_waveform.MinVoltage, true);

         if (_waveform != null)
         {
            return _waveform.GetWaveformPoint((long)PointSample, (long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, ScopeDisplayWidth, ScopeMin - ScopeMax, false, true, out Rectified, out ScaleFactor);
         }
         return new Point(0, 0);
      }
      /// <summary>
      /// Truncates toward zero to a whole sample. Example: 1.234e-7 s at 1e8 Hz is 12.34 samples,
      /// giving 12 samples, which is 1.2e-7 s.
      /// </summary>
      protected decimal SnapTimeToSamples(decimal Time)
      {
         decimal TimesSampleRate = Time * _waveform.SamplingRateHz;
         return (long)TimesSampleRate / _waveform.SamplingRateHz;
      }
      protected decimal ConvertScopePixelToVoltage(decimal Pixel, bool Absolute)
      {
         decimal PixelsPerVolt;
         decimal OffsetPoint;
         if (_scopeMode == ALWaveformDisplayMode.Rectified || (_waveform != null && _waveform.IsRectified))
         {
            // For a rectified waveform or display, the full plot height spans 0 to
            // ScopeMaximumVoltage with zero at the bottom, as ConvertScopeVoltageToPixel draws it.
            // Otherwise it spans min to max with zero at mid-height. A zero range throws
            // DivideByZeroException.
            PixelsPerVolt = ScopeDisplayHeight / ScopeMaximumVoltage;
            OffsetPoint = ScopeDisplayHeight;
         }
         else
         {
            PixelsPerVolt = ScopeDisplayHeight / (ScopeMaximumVoltage - ScopeMinimumVoltage);
            OffsetPoint = ScopeDisplayHeight / 2;
         }

         if (Absolute)
         {
            // Example, non-rectified: a 200-pixel plot at ±0.5 V with no info bar is 200 px/V with
            // an offset of 100, so pixel 50 gives -0.25 V; callers negate it to 0.25 V.
            return (Pixel - (OffsetPoint + ComputeInfoBarHeight())) / PixelsPerVolt;
         }
         else
         {
            // The relative form converts a pixel distance only; it is used for drag deltas.
            return Pixel / PixelsPerVolt;
         }
      }
      /// <summary>
      /// Inverse of the absolute pixel-to-voltage mapping. It reads _waveform.IsRectified directly,
      /// so a waveform must be set. The scale depends only on the waveform's rectified flag, while
      /// the zero row also moves to the bottom in Rectified display mode. Example: 0.25 V in a
      /// 200-pixel ±0.5 V plot gives row 100 - 50 = 50.
      /// </summary>
      protected decimal ConvertScopeVoltageToPixel(decimal Voltage, bool Absolute)
      {
         decimal PixelsPerVolt;
         if (_waveform.IsRectified)
         {
            PixelsPerVolt = ScopeDisplayHeight / ScopeMaximumVoltage;
         }
         else
         {
            PixelsPerVolt = ScopeDisplayHeight / (ScopeMaximumVoltage - ScopeMinimumVoltage);
         }

         decimal OffsetPoint;
         if(_scopeMode == ALWaveformDisplayMode.Rectified || _waveform.IsRectified)
         {
            OffsetPoint = ScopeDisplayHeight;        
         }
         else
         {
            OffsetPoint = ScopeDisplayHeight / 2;        
         }

         if (Absolute)
         {
            return OffsetPoint - Voltage * PixelsPerVolt + ComputeInfoBarHeight();
         }
         else
         {
            return Voltage * PixelsPerVolt;
         }
      }

      //
      // Drawing code
      //

      protected override void OnPaint(PaintEventArgs e)
      {
         try
         {
            // Hotspots are rebuilt from the current geometry on each paint, so hit tests match
            // what was just laid out.
            lock (MyHotSpots)
            {
               MyHotSpots.Clear();
               SetupButtonHotSpots();
               SetupGateHotSpots();
               SetupCursorHotSpots();
            }

            // Repaint the whole control.
            if (!UseBackBuffer)
            {
               DoDrawing(e.Graphics);
            }
            else
            {
               lock (BackBuffer)
               {
                  // In buffered mode painting only copies the prepared image; RedrawData does the
                  // rendering.
                  e.Graphics.DrawImageUnscaled(BackBuffer, 0, 0);
               }
            }
         }
         catch (Exception ex)
         {
            // Exceptions during paint are written to the console instead of being propagated.
            Console.WriteLine(ex.Message);
         }
      }

      /// <summary>
      /// A 16-pixel strip at the top of the plot while ShowThickness is on, 0 otherwise. The plot
      /// height and the voltage mapping shift down by it.
      /// </summary>
      private int ComputeInfoBarHeight()
      {
         if (ShowThickness)
            return 16;
         else
            return 0;
      }
      /// <summary>
      /// Replaces the backbuffer at the new size only when buffering is on and both sides are
      /// positive, then schedules one clearing pass and redraws.
      /// </summary>
      protected void DoResize()
      {
         if(UseBackBuffer && Width > 0 && Height > 0)
         { BackBuffer = new Bitmap(Width, Height, BackBufferFormat); }
         ClearImage = 1;
         RedrawData();
      }
      protected void ALScopeDisplay_Resize(object sender, System.EventArgs e)
      {
         DoResize();
      }

      /// <summary>
      /// Draws the whole scene back to front: background, FFT region, selection, trace, cursors,
      /// data points, gates, hotspot outlines, scales and diagnostic text. Errors end the pass and
      /// are written to the console.
      /// </summary>
      protected void DoDrawing(Graphics G)
      {
         try
         {
            // Persistent modes skip the clear so successive traces build up, except while a clear
            // is pending or a drag is in progress.
            if (!_lockingPersist && !_persist || ClearImage > 0 || MouseIsDown)
            {
               G.Clear(MyScopeBackgroundColor);
               if (ShowGridlines)
               {
                  // The gray fill is the thickness info bar; it is zero pixels high unless
                  // ShowThickness is on.
                  G.FillRectangle(new SolidBrush(Color.Gray), 0, 0, Width, ComputeInfoBarHeight());
               }
            }
            if (ClearImage > 0) ClearImage--;
            G.PixelOffsetMode = PixelOffsetMode.HighQuality;

            if (ScopeMode == ALWaveformDisplayMode.Rectified)
            {
               // Rectified display forces the lower voltage limit to zero before any conversion.
               _scopeMinimumVoltage = 0;
            }

            // Label sizes are measured first, since the X scale height and Y column width feed the
            // later coordinate conversions.
            CalculateXScaleHeight(G);
            CalculateYScaleWidth(G);

            DrawFFTRegion(G);

            try
            {
               GeneratePointsFromData();
               DrawSelection(G);
               // DrawLines needs at least two points, so a trace with fewer skips DrawData and
               // DrawGridlines.
               if (_points.Length > 1)
               {
                  DrawData(G, _peakPreserved);
                  DrawGridlines(G);
               }
            }
            catch
            {
            }
            DrawXCursors(G);
            DrawYCursors(G);
            DrawDataPoints(G);
            DrawGates(G);
            DrawHotSpots(G);
            DrawXScale(G);
            DrawYScale(G);
            DrawDiagText(G);

            if (DesignMode)
            {
               G.DrawString(
                  "Example Instruments Scope Control v2",
                  new Font("Times New Roman", 10, FontStyle.Italic),
                  new SolidBrush(MyLabelsColor),
                  GetYLabelWidth() + 5,
                  5);
            }
         }
         catch (Exception e)
         {
            Console.WriteLine(e.Message);
         }
      }

      /// <summary>
      /// Sets the X scale height to the X font's text height plus 9 pixels.
      /// </summary>
      private void CalculateXScaleHeight(Graphics G)
      {
         SizeF LSizeF;
         
         LSizeF = G.MeasureString("0.00", _XScaleFont);
         MyXLabelHeight = (int)(LSizeF.Height) + 9;
      }
      /// <summary>
      /// Sets the Y column width to the widest of the five Y scale strings plus one pixel, so the
      /// labels always fit.
      /// </summary>
      private void CalculateYScaleWidth(Graphics G)
      {
         String[] LStrings = GenerateYScaleStrings();
         int MaxWidth = 0;
         for (int i = 0; i < LStrings.Length; i++)
         {
            SizeF LSize = G.MeasureString(LStrings[i], _YScaleFont);
            if (MaxWidth < (int)LSize.Width)
            {
               MaxWidth = (int)(LSize.Width);
            }
         }
         MyYLabelWidth = MaxWidth + 1;
      }

      /// <summary>
      /// Draws the FFT analysis window and its peak-to-peak readout when the FFT scope asks for it.
      /// Region mode fills or outlines the rectangle from ComputeFFTPoints; line mode draws a
      /// single horizontal bar.
      /// </summary>
      protected void DrawFFTRegion(Graphics G)
      {
         if (_fftScope == null) return;
         if (!_fftScope.ShowFFTRegion) return;

         decimal LVpp = _fftScope.Vpp;
         decimal LFSHpp = _fftScope.FSHpp;

         Point[] Points = ComputeFFTPoints();
         if (_fftScope.ShowFFTAsRegion)
         {
            if (_fftScope.FillFFTRegion)
            {
               G.FillRectangle(
                  new SolidBrush(_fftScope.FFTRegionColor),
                  Points[0].X,
                  Points[0].Y,
                  Points[1].X - Points[0].X,
                  Points[1].Y - Points[0].Y);
            }
            else
            {
               G.DrawRectangle(
                  new Pen(_fftScope.FFTRegionColor, 3),
                  Points[0].X,
                  Points[0].Y,
                  Points[1].X - Points[0].X,
                  Points[1].Y - Points[0].Y);
            }
         }
         else
         {
            // Line mode draws the bar at a tenth of the region height, measured from the top of
            // the control.
            G.DrawLine(new Pen(new SolidBrush(_fftScope.FFTRegionColor), GatePenWidth), new Point(Points[0].X, (int)((Points[1].Y - Points[0].Y) * 0.1)), new Point(Points[1].X, (int)((Points[1].Y - Points[0].Y) * 0.1)));
         }

         Font AccFont = new Font("Arial", 16);

         String PeakFSH;
         // The readout follows the Y units menu: %FSH or volts.
         if (mnuFSH.Checked)
         {
            PeakFSH = string.Format("{0:f3} %FSH pp", LFSHpp);
         }
         else
         {
            PeakFSH = string.Format("{0:f3} V pp", LVpp);
         }

         if (_fftScope.ShowFFTAsRegion)
         {

            SizeF TPS;
            TPS = G.MeasureString(PeakFSH, AccFont);

            int PeakFSHXLoc = (int)(Points[0].X - TPS.Width);

            // Places the text just above where a peak of Vpp/2 would sit around the region's
            // middle, but never higher than half the text height, and right-aligned to the region
            // start.
            int PeakFshYLoc = (int)Math.Max((int)((Points[1].Y - Points[0].Y) / 2.0M - ConvertScopeVoltageToPixel(LVpp / 2, false) - (decimal)TPS.Height), (int)(TPS.Height / 2));
            G.DrawString(PeakFSH, AccFont, new SolidBrush(Color.White), new Point(PeakFSHXLoc, PeakFshYLoc));

         }
         else
         {
            SizeF TPS;
            TPS = G.MeasureString(PeakFSH, AccFont);

            int PeakFSHXLoc = (int)(Points[0].X - TPS.Width);

            int PeakFshYLoc = (int)((Points[1].Y - Points[0].Y) * 0.1 - TPS.Height);
            G.DrawString(PeakFSH, AccFont, new SolidBrush(Color.White), new Point(PeakFSHXLoc, PeakFshYLoc));
         }
      }
      /// <summary>
      /// Returns the FFT region's top-left corner, at the start sample and one pixel below the
      /// scope maximum's row, and its bottom-right corner, at the end sample and the scope
      /// minimum's row. The local StartSample hides the property of the same name.
      /// </summary>
      protected Point[] ComputeFFTPoints()
      {
         decimal FFTStart = _fftScope.FFTStartInSeconds;
         decimal FFTLength = _fftScope.FFTLengthInSeconds;
         long StartSample = (long)((FFTStart - _waveform.StartInSeconds) * _waveform.SamplingRateHz);
         long LengthSample = (long)(FFTLength * _waveform.SamplingRateHz);
         int ScopeMax = (int)ConvertScopeVoltageToPixel(ScopeMaximumVoltage, true);
         int ScopeMin = (int)ConvertScopeVoltageToPixel(ScopeMinimumVoltage, true);
         Point[] WavePoints = new Point[2];
         WavePoints[0] = new Point((int)ConvertXSample(StartSample), ScopeMax + 1);
         // prevent int overflows
         if (StartSample + LengthSample > Int32.MaxValue)
         {
            LengthSample = Int32.MaxValue - StartSample;
         }
         decimal AbsX = ConvertXSample(StartSample + LengthSample);
         // Clamps the right edge so the int cast below stays in range for regions far off screen.
         if(AbsX > this.Width + 100000)
         {
            AbsX = (this.Width + 100000);
         }
         WavePoints[1] = new Point((int)AbsX, ScopeMin);
         return WavePoints;
      }
      /// <summary>
      /// Vertical cursor lines run from the top of the control down to the X scale.
      /// </summary>
      protected void DrawXCursors(Graphics G)
      {
         if (MyShowMeasurementCursors)
         {
            Pen StartPen = new Pen(MyStartCursorColor, _MeasureCursorPenWidth);
            Pen EndPen = new Pen(MyEndCursorColor, _MeasureCursorPenWidth);
            int StartX = _xMeasurementCursorLeft + GetYLabelWidth();
            int EndX = _xMeasurementCursorRight + GetYLabelWidth();
            G.DrawLine(StartPen, StartX, 0, StartX, Height - GetXLabelHeight()); 
            G.DrawLine(EndPen, EndX, 0, EndX, Height - GetXLabelHeight());
         }
      }
      /// <summary>
      /// A 4-pixel-wide grab zone centred on the cursor line and as tall as the drawn line.
      /// </summary>
      public Rectangle ComputeXCursorLeftHotSpot()
      {
         int StartX = _xMeasurementCursorLeft + GetYLabelWidth();
         return new Rectangle(StartX-2, 0, 4, Height - GetXLabelHeight());
      }
      public Rectangle ComputeXCursorRightHotSpot()
      {
         int EndX = _xMeasurementCursorRight + GetYLabelWidth();
         return new Rectangle(EndX-2, 0, 4, Height - GetXLabelHeight());
      }
      /// <summary>
      /// Horizontal cursor lines run from the label column to the right edge.
      /// </summary>
      protected void DrawYCursors(Graphics G)
      {
         if (MyShowMeasurementCursors)
         {
            Pen StartPen = new Pen(MyStartCursorColor, _MeasureCursorPenWidth);
            Pen EndPen = new Pen(MyEndCursorColor, _MeasureCursorPenWidth);
            int TopY = _yMeasurementCursorTop;
            int BottomY = _yMeasurementCursorBottom;
            G.DrawLine(StartPen, GetYLabelWidth(), TopY, Width, TopY);
            G.DrawLine(EndPen, GetYLabelWidth(), BottomY, Width, BottomY);
         }
      }
      /// <summary>
      /// A 4-pixel-high grab zone centred on the cursor line, spanning the plot width.
      /// </summary>
      public Rectangle ComputeYCursorTopHotSpot()
      {
         int TopY = _yMeasurementCursorTop;
         return new Rectangle(GetYLabelWidth(), TopY - 2, Width-GetYLabelWidth(), 4);
      }
      public Rectangle ComputeYCursorBottomHotSpot()
      {
         int BottomY = _yMeasurementCursorBottom;
         return new Rectangle(GetYLabelWidth(), BottomY - 2, Width - GetYLabelWidth(), 4);
      }

      protected void GeneratePointsFromDataFull()
      {
         if (_waveform == null)
         {
            _points = new Point[0];
            return;
         }

         _points = _waveform.GetFullWaveformPoints(GetYLabelWidth(), 0, Width - GetYLabelWidth(), Height - GetXLabelHeight(), false, true, out _peakPreserved, out SamplesPerBin);
      }

      /// <summary>
      /// Fills _points, and _ghostPoints in Ghosted mode, from the displayed waveform for the
      /// current view. A null waveform yields an empty trace.
      /// </summary>
      protected void GeneratePointsFromData()
      {
         ALWaveform LWaveform = _waveform;

         if (LWaveform == null)
         {
            _points = new Point[0];
            return;
         }

         // When the waveform's own limits equal the scope's, the trace fills the plot below the
         // info bar. Otherwise it is drawn in the pixel band between the rows of its max and min
         // voltages, so a waveform with a narrower range sits inside the scope range.
         if (LWaveform.MaxVoltage == ScopeMaximumVoltage && LWaveform.MinVoltage == ScopeMinimumVoltage)
         {
            if ((int)ScopeMode == (int)ALWaveformDisplayMode.Rectified)
            {
               _points = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ComputeInfoBarHeight(), Width - GetYLabelWidth(), Height - GetXLabelHeight() - ComputeInfoBarHeight(), false, true, true, out _peakPreserved, out SamplesPerBin, _points);
            }
            else if ((int)ScopeMode == (int)ALWaveformDisplayMode.Ghosted)
            {
               // Ghosted mode generates a rectified copy as the ghost and the normal trace on top
               // of it.
               _ghostPoints = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ComputeInfoBarHeight(), Width - GetYLabelWidth(), Height - GetXLabelHeight() - ComputeInfoBarHeight(), false, true, true, out _peakPreserved, out SamplesPerBin, _ghostPoints);
               _points = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ComputeInfoBarHeight(), Width - GetYLabelWidth(), Height - GetXLabelHeight() - ComputeInfoBarHeight(), false, true, false, out _peakPreserved, out SamplesPerBin, _points);
            }
            else
            {
               _points = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ComputeInfoBarHeight(), Width - GetYLabelWidth(), Height - GetXLabelHeight() - ComputeInfoBarHeight(), false, true, false, out _peakPreserved, out SamplesPerBin, _points);
            }
         }
         else
         {
            int ScopeMax = (int)ConvertScopeVoltageToPixel(LWaveform.MaxVoltage, true);
            int ScopeMin = (int)ConvertScopeVoltageToPixel(LWaveform.MinVoltage, true);

            if ((int)ScopeMode == (int)ALWaveformDisplayMode.Rectified)
            {
               _points = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, true, out _peakPreserved, out SamplesPerBin, _points);
            }
            else if ((int)ScopeMode == (int)ALWaveformDisplayMode.Ghosted)
            {
               _ghostPoints = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, true, out _peakPreserved, out SamplesPerBin, _ghostPoints);
               _points = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, false, out _peakPreserved, out SamplesPerBin, _points);
            }
            else
            {
               _points = LWaveform.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, false, out _peakPreserved, out SamplesPerBin, _points);
            }
         }
      }

      /// <summary>
      /// Draws the trace as a polyline, or as vertical min-max segments when the points are
      /// peak-preserved. In All_Same mode it regenerates and draws each channel, using the data
      /// colour for the displayed one and a semi-transparent wfColors entry for the others.
      /// </summary>
      protected void DrawData(Graphics G, bool PeakPreserved)
      {
         Pen WfPen = new Pen(MyDataColor, _wfPenWidth);
         Color MyGhostColor = Color.FromArgb(100, (int)MyDataColor.R, (int)MyDataColor.G, (int)MyDataColor.B);
         
         Pen GhostPen = new Pen(MyGhostColor, _wfPenWidth);
         GhostPen.DashStyle = DashStyle.Dash;
         
         if (PeakPreserved == false)
         {
            if (multiChannelDisplayMode == eDisplayMode.Single)
            {
               if ((int)ScopeMode == (int)ALWaveformDisplayMode.Ghosted)
               {
                  // The ghost is drawn first, so the live trace covers it.
                  G.DrawLines(GhostPen, _ghostPoints);
               }
               G.DrawLines(WfPen, _points);
            }
            else if (multiChannelDisplayMode == eDisplayMode.All_Same)
            {
               // Each channel's points replace _points in turn, so afterwards the field holds the
               // last channel's trace. wfColors has four entries, which bounds the channel count
               // in this mode.
               for (int i = 0; i < waveforms.Length; i++)
               {
                  ALWaveform WF = waveforms[i];
                  if (WF.MaxVoltage == ScopeMaximumVoltage && WF.MinVoltage == ScopeMinimumVoltage)
                  {
                     if ((int)ScopeMode == (int)ALWaveformDisplayMode.Rectified)
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ComputeInfoBarHeight(), Width - GetYLabelWidth(), Height - GetXLabelHeight() - ComputeInfoBarHeight(), false, true, true, out _peakPreserved, out SamplesPerBin, _points);
                     }
                     else
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ComputeInfoBarHeight(), Width - GetYLabelWidth(), Height - GetXLabelHeight() - ComputeInfoBarHeight(), false, true, false, out _peakPreserved, out SamplesPerBin, _points);
                     }
                  }
                  else
                  {
                     int ScopeMax = (int)ConvertScopeVoltageToPixel(WF.MaxVoltage, true);
                     int ScopeMin = (int)ConvertScopeVoltageToPixel(WF.MinVoltage, true);
                     if ((int)ScopeMode == (int)ALWaveformDisplayMode.Rectified)
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, true, out _peakPreserved, out SamplesPerBin, _points);
                     }
                     else
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, false, out _peakPreserved, out SamplesPerBin, _points);
                     }
                  }
                  Color ChColor = wfColors[i];
                  Color OtherChannelColor = Color.FromArgb(200, (int)ChColor.R, (int)ChColor.G, (int)ChColor.B);
                  Pen OnePen = new Pen(OtherChannelColor, _wfPenWidth);
                  if (i == DisplayChannel)
                     G.DrawLines(WfPen, _points);
                  else
                     G.DrawLines(OnePen, _points);
               }
            }
         }
         else
         {
            if (multiChannelDisplayMode == eDisplayMode.Single)
            {
               if ((int)ScopeMode == (int)ALWaveformDisplayMode.Ghosted)
               {
                  // Draw it here
                  for (int i = 0; i < _points.Length - 1; i += 2)
                  {
                     // Each pair is drawn as one vertical segment; equal ends are stretched by a
                     // pixel so the segment is visible.
                     if (_points[i].Y == _points[i + 1].Y)
                     { _points[i + 1].Y += 1; }
                     G.DrawLine(WfPen, _points[i], _points[i + 1]);
                  }

                  for (int i = 0; i < _ghostPoints.Length - 1; i += 2)
                  {
                     if (_ghostPoints[i].Y == _ghostPoints[i + 1].Y)
                     { _ghostPoints[i + 1].Y += 1; }
                     // Ghost segments are drawn only where they differ from the live pair, so
                     // unchanged columns show just the live trace.
                     if (_ghostPoints[i].Y != _points[i].Y || _ghostPoints[i + 1].Y != _points[i + 1].Y)
                     {
                        G.DrawLine(GhostPen, _ghostPoints[i], _ghostPoints[i + 1]);
                     }
                  }
               }
               else
               {
                  for (int i = 0; i < _points.Length - 1; i += 2)
                  {
                     if (_points[i].Y == _points[i + 1].Y)
                     { _points[i + 1].Y += 1; }
                     G.DrawLine(WfPen, _points[i], _points[i + 1]);
                  }
               }
            }
            else if (multiChannelDisplayMode == eDisplayMode.All_Same)
            {
               for (int i = 0; i < waveforms.Length; i++)
               {
                  ALWaveform WF = waveforms[i];
                  if (WF.MaxVoltage == ScopeMaximumVoltage && WF.MinVoltage == ScopeMinimumVoltage)
                  {
                     if ((int)ScopeMode == (int)ALWaveformDisplayMode.Rectified)
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), 0, Width - GetYLabelWidth(), Height - GetXLabelHeight(), false, true, true, out _peakPreserved, out SamplesPerBin, _points);
                     }
                     else
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), 0, Width - GetYLabelWidth(), Height - GetXLabelHeight(), false, true, false, out _peakPreserved, out SamplesPerBin, _points);
                     }
                  }
                  else
                  {
                     int ScopeMax = (int)ConvertScopeVoltageToPixel(WF.MaxVoltage, true);
                     int ScopeMin = (int)ConvertScopeVoltageToPixel(WF.MinVoltage, true);
                     if ((int)ScopeMode == (int)ALWaveformDisplayMode.Rectified)
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, true, out _peakPreserved, out SamplesPerBin, _points);
                     }
                     else
                     {
                        _points = WF.GetWaveformPoints((long)StartSample, (long)LengthInSamples, GetYLabelWidth(), ScopeMax, Width - GetYLabelWidth(), ScopeMin - ScopeMax, false, true, false, out _peakPreserved, out SamplesPerBin, _points);
                     }
                  }
                  Color ChColor = wfColors[i];
                  Color OtherChannelColor = Color.FromArgb(200, (int)ChColor.R, (int)ChColor.G, (int)ChColor.B);
                  Pen OnePen = new Pen(OtherChannelColor, _wfPenWidth);
                  for (int j = 0; j < _points.Length - 1; j += 2)
                  {
                     if (_points[j].Y == _points[j + 1].Y)
                     { _points[j + 1].Y += 1; }
                     if (i == DisplayChannel)
                        G.DrawLine(WfPen, _points[j], _points[j + 1]);
                     else
                        G.DrawLine(OnePen, _points[j], _points[j + 1]);
                  }
               }
            }
         }
      }
      protected void DrawGridlines(Graphics G)
      {
      }
      /// <summary>
      /// Marks each trace point with a 6x6 square centred on it; skipped for peak-preserved traces,
      /// whose points come in pairs.
      /// </summary>
      protected void DrawDataPoints(Graphics G)
      {
         if(_peakPreserved == true) return;

         if (MyDataPointsEnabled)
         {
            for (int i = 0; i < _points.Length; i++)
            {
               G.FillRectangle(new SolidBrush(MyDataPointColor), new Rectangle(_points[i].X - 3, _points[i].Y - 3, 6, 6));
            }
         }
      }
      /// <summary>
      /// Rounds the magnitude up to the next value in the 1, 2, 5, 10, 20, 50 sequence. Example: 37
      /// becomes 3.7 with multiplier 10, which is at most 5, giving 50; 150 gives 200, and 0 gives
      /// 1.
      /// </summary>
      protected int OneTwoFiveTen(decimal Value)
      {
         int Result = 0;
         int Multiplier = 1;
         decimal AbsValue = Math.Abs(Value);

         while (Result == 0)
         {
            if (AbsValue <= 1)
            {
               Result = Multiplier;
            }
            else if (AbsValue <= 2)
            {
               Result = Multiplier * 2;
            }
            else if (AbsValue <= 5)
            {
               Result = Multiplier * 5;
            }
            else
            {
               Multiplier *= 10;
               AbsValue /= 10;
            }
         }
         return Result;
      }
      /// <summary>
      /// Centres the text on x = 100, ten pixels from the top; nothing is drawn for the empty
      /// string.
      /// </summary>
      protected void DrawDiagText(Graphics G)
      {
         if (diagText != "")
         {
            SizeF TPS;
            TPS = G.MeasureString(diagText, _DiagTextFont);

            float TextX = 100 - (TPS.Width / 2);
            float TextY = 10;

            G.DrawString(diagText, _DiagTextFont, new SolidBrush(Color.Yellow), TextX, TextY);
         }
      }
      /// <summary>
      /// Dash-dot line from the bottom of the info bar to the top of the X scale.
      /// </summary>
      protected void DrawXGridline(Graphics G, int XLocation)
      {
         Pen P = new Pen(MyGridlineColor, _gridPenWidth);
         P.DashStyle = DashStyle.DashDot;

         G.DrawLine(P, XLocation, ComputeInfoBarHeight(), XLocation, Height - GetXLabelHeight());
      }
      /// <summary>
      /// Four-pixel tick just below the X axis line.
      /// </summary>
      protected void DrawXTick(Graphics G, int XLocation)
      {
         G.DrawLine(new Pen(new SolidBrush(MyLabelsColor), 1), XLocation, Height - GetXLabelHeight() + 1, XLocation, Height - GetXLabelHeight() + 5);
      }
      /// <summary>
      /// Centres the label horizontally on the tick, eight pixels into the X scale bar.
      /// </summary>
      protected void DrawXLabel(Graphics G, int XLocation, string LabelText)
      {
         SizeF S = G.MeasureString(LabelText, _XScaleFont);

         G.DrawString(LabelText, _XScaleFont, new SolidBrush(MyLabelsColor), XLocation - S.Width / 2, Height - GetXLabelHeight() + 8);
      }
      /// <summary>
      /// Gridlines are drawn even when X labels are off. With labels on, it fills the scale bar,
      /// draws the Absolute and Waveform gate markers and the axis line, then ticks and labels if a
      /// waveform is set.
      /// </summary>
      protected void DrawXScaleNew(Graphics G, int[] GridlineXs, int[] TickXs, int[] LabelXs, string[] XLabels)
      {
         if (MyShowGridlines)
         {
            for (int i = 0; i < GridlineXs.Length; i++)
            {
               DrawXGridline(G, GridlineXs[i]);
            }
         }


         if (!XLabelsEnabled) return;
         G.FillRectangle(new SolidBrush(MyScalesBackgroundColor), 0, Height - GetXLabelHeight(), Width, Height);

         DrawAbsoluteGate(G);
         DrawFollowingWaveformGate(G);

         G.DrawLine(new Pen(new SolidBrush(MyLabelsColor), 1), 0, Height - GetXLabelHeight(), Width, Height - GetXLabelHeight());

         if (_waveform == null) return;
         // Draw ticks
         for (int i = 0; i < TickXs.Length; i++)
         {
            DrawXTick(G, TickXs[i]);
         }

         // Draw labels
         for (int i = 0; i < LabelXs.Length; i++)
         {
            DrawXLabel(G, LabelXs[i], XLabels[i]);
         }
      }
      /// <summary>
      /// Formats seconds as microseconds with MyFormat; e.g. 0.0000125 s gives "12.5". A formatting
      /// exception yields "error".
      /// </summary>
      protected string GetTimeDisplayString(decimal Seconds)
      {
         string Result = "error";
         decimal AbsValue = Math.Abs(Seconds);

         try
         {
            Result = (Seconds * 1000000).ToString(MyFormat);
         }
         catch
         {
            // error, just pass "error" along
         }
         return Result;
      }
      /// <summary>
      /// Sample index at a fraction of the view. Example: start 0, length 1001 and fraction 0.5
      /// give "500".
      /// </summary>
      private string GetSamplesDisplayString(decimal Multiplier)
      {
         string Result = "error";
         try
         {
            Result = ((LengthInSamples - 1) * Multiplier + StartSample).ToString(MyFormat);
         }
         catch
         {
            // error, just pass "error" along
         }
         return Result;
      }
      /// <summary>
      /// Formats a distance with MyFormat, or returns "error" if that throws.
      /// </summary>
      private string GetDistanceDisplayString(decimal Distance)
      {
         string Result = "error";
         decimal AbsValue = Math.Abs(Distance);

         try
         {
            Result = Distance.ToString(MyFormat);
         }
         catch
         {
            // error, just pass "error" along
         }
         return Result;
      }
      /// <summary>
      /// Seconds times velocity per microsecond times 1e6, halved when DivideDistanceByTwo is on.
      /// Example: 10 µs at 1.496 gives 14.96.
      /// </summary>
      private decimal GetDistanceFromTime(decimal Seconds)
      {
         return Seconds * UltraSoundVelocity * 1000000 / (DivideDistanceByTwo ? 2M : 1M);
      }
      /// <summary>
      /// Works out gridline, tick and label positions for the X scale, then hands them to
      /// DrawXScaleNew. Fixed mode spreads MyNumberOfGridLines evenly over the view; variable mode
      /// places lines on multiples of a 1-2-5 sample step.
      /// </summary>
      protected void DrawXScale(Graphics G)
      {
         ArrayList GridlineXs = new ArrayList();
         ArrayList TickXs = new ArrayList();
         ArrayList LabelXs = new ArrayList();
         ArrayList XLabels = new ArrayList();


         // Clear the bar
         G.FillRectangle(new SolidBrush(MyScalesBackgroundColor), 0, Height - GetXLabelHeight(), Width, Height);
         G.DrawLine(new Pen(new SolidBrush(MyLabelsColor), 2), 0, Height - GetXLabelHeight(), Width, Height - GetXLabelHeight());

         if (_waveform == null) return;

         int Minor = 50;
         decimal SamplesSpacing;

         if (!MyVariableScales)
         {
            for (int i = 0, j = MyNumberOfGridLines; i < j; i++)
            {
               // Example with 10 gridlines: positions 0, 1/9, ..., 1, so the first and last fall
               // on the first and last sample of the view.
               decimal Position = i / (decimal)(MyNumberOfGridLines - 1);
               int ValueLocation = (int)ConvertXSample((LengthInSamples - 1) * Position + StartSample);

               GridlineXs.Add(ValueLocation);

               if (MyXLabelsEnabled)
               {
                  // Add the tick
                  TickXs.Add(ValueLocation);

                  // Add the label
                  LabelXs.Add(ValueLocation);

                  if (!MyShowSamples)
                  {
                     // Adds the waveform's start time, so labels show absolute time.
                     decimal Seconds = (((decimal)(LengthInSamples - 1)) * Position + StartSample) / _waveform.SamplingRateHz + _waveform.StartInSeconds;

                     if (mnuTime.Checked)
                     {
                        XLabels.Add(GetTimeDisplayString(Seconds));
                     }
                     else
                     {
                        XLabels.Add(GetDistanceDisplayString(GetDistanceFromTime(Seconds)));
                     }
                  }
                  else
                  {
                     XLabels.Add(GetSamplesDisplayString(Position));
                  }
               }
            }
         }
         else
         {
            int ValueLocation;
            int PixelSpacing;
            int StepMultiplier = 0;

            // Grows the step until it spans at least Minor (50) pixels, then rounds it up to
            // 1-2-5. Example: at 0.4 pixels per sample the step reaches 125 samples and rounds to
            // 200, so gridlines fall on every 200th sample, 80 pixels apart.
            do
            {
               StepMultiplier = StepMultiplier + 1;
               ValueLocation = (int)ConvertXSample(0);
               PixelSpacing = (int)ConvertXSample(StepMultiplier) - ValueLocation;
            } while (PixelSpacing < Minor);

            SamplesSpacing = OneTwoFiveTen(StepMultiplier);

            // Tests every sample in the view, so the cost grows with the view length.
            for (long Sample = (long)StartSample; Sample < (long)StartSample + LengthInSamples; Sample++)
            {
               if (decimal.Remainder(Sample, SamplesSpacing) == 0)
               {
                  ValueLocation = (int)ConvertXSample(Sample);
                  GridlineXs.Add(ValueLocation);

                  if (MyXLabelsEnabled)
                  {
                     // Add the tick
                     TickXs.Add(ValueLocation);

                     // Add the label
                     LabelXs.Add(ValueLocation);

                     if (!MyShowSamples)
                     {
                        decimal Seconds = (decimal)Sample / _waveform.SamplingRateHz + _waveform.StartInSeconds;

                        if (mnuTime.Checked)
                        {
                           XLabels.Add(GetTimeDisplayString(Seconds));
                        }
                        else
                        {
                           XLabels.Add(GetDistanceDisplayString(GetDistanceFromTime(Seconds)));
                        }
                     }
                     else
                     {
                        XLabels.Add(Sample.ToString());
                     }

                  }
               }
            }
         }

         if (XLabels.Count > 0)
         {
            string tmp = (string)XLabels[0];
            // Only the first label carries the unit suffix, " us" or the distance units.
            tmp += (XScaleIsTime ? " us" : (" " + distanceUnits));
            XLabels[0] = tmp;
         }
         DrawXScaleNew(G,
                  (int[])GridlineXs.ToArray(typeof(int)),
                  (int[])TickXs.ToArray(typeof(int)),
                  (int[])LabelXs.ToArray(typeof(int)),
                  (string[])XLabels.ToArray(typeof(string))
                  );
      }
      protected String GetVoltageString(String Original)
      {
         return Original;
      }
      /// <summary>
      /// Draws three dash-dot gridlines at the quarter heights. With labels on, it also draws the
      /// label column with five voltage or %FSH labels right-aligned at the top, quarters, middle
      /// and bottom.
      /// </summary>
      protected void DrawYScale(Graphics G)
      {
         if (MyShowGridlines)
         {
            Pen P = new Pen(MyGridlineColor, _gridPenWidth);
            P.DashStyle = DashStyle.DashDot;

            for (int i = 1; i < 4; i++)
            {
               G.DrawLine(P, GetYLabelWidth(), ScopeDisplayHeight * i / 4 - 1 + ComputeInfoBarHeight(), Width, ScopeDisplayHeight * i / 4 - 1 + ComputeInfoBarHeight());
            }
         }

         if (!YLabelsEnabled) return;

         G.FillRectangle(new SolidBrush(MyScalesBackgroundColor), 0, ComputeInfoBarHeight(), GetYLabelWidth(), Height - GetXLabelHeight() - 1 - ComputeInfoBarHeight());
         G.DrawLine(new Pen(new SolidBrush(MyLabelsColor), 1), GetYLabelWidth(), ComputeInfoBarHeight(), GetYLabelWidth(), Height - GetXLabelHeight());

         if (_waveform == null) return;

         SizeF Size3 = G.MeasureString("Test", _YScaleFont);

         String[] Labels = GenerateYScaleStrings();
         G.DrawString(GetVoltageString(Labels[0]), _YScaleFont, new SolidBrush(MyLabelsColor),
            GetYLabelWidth() - (int)G.MeasureString(Labels[0], _YScaleFont).Width - 1, 2 + ComputeInfoBarHeight());
         G.DrawString(GetVoltageString(Labels[1]), _YScaleFont, new SolidBrush(MyLabelsColor),
            GetYLabelWidth() - (int)G.MeasureString(Labels[1], _YScaleFont).Width - 1, ScopeDisplayHeight / 4 - 1 - Size3.Height / 2 + ComputeInfoBarHeight());
         G.DrawString(GetVoltageString(Labels[2]), _YScaleFont, new SolidBrush(MyLabelsColor),
            GetYLabelWidth() - (int)G.MeasureString(Labels[2], _YScaleFont).Width - 1, ScopeDisplayHeight / 2 - 1 - Size3.Height / 2 + ComputeInfoBarHeight());
         G.DrawString(GetVoltageString(Labels[3]), _YScaleFont, new SolidBrush(MyLabelsColor),
            GetYLabelWidth() - (int)G.MeasureString(Labels[3], _YScaleFont).Width - 1, ScopeDisplayHeight * 3 / 4 - 1 - Size3.Height / 2 + ComputeInfoBarHeight());
         G.DrawString(GetVoltageString(Labels[4]), _YScaleFont, new SolidBrush(MyLabelsColor),
            GetYLabelWidth() - (int)G.MeasureString(Labels[4], _YScaleFont).Width - 1, Height - GetXLabelHeight() - 1 - (Size3.Height + 2));
      }

      /// <summary>
      /// Five labels from top to bottom at quarter steps between the limits. Example: ±0.5 V gives
      /// 0.5, 0.25, 0.0, -0.25 and -0.5 V; %FSH gives 100 to -100%, or 100 to 0% when rectified.
      /// </summary>
      private String[] GenerateYScaleStrings()
      {
         String[] LStrings = new String[5];
               
         if (mnuVoltage.Checked)
         {
            decimal LMaxVoltage;
            decimal LMinVoltage;
            if (_waveform != null && _waveform.IsRectified)
            {
               LMaxVoltage = ScopeMaximumVoltage;
               LMinVoltage = 0.0M; 
            }
            else
            {
               LMaxVoltage = ScopeMaximumVoltage;
               LMinVoltage = ScopeMinimumVoltage;   
            }
         
            LStrings[0] = (LMaxVoltage).ToString() + "V";
            LStrings[1] = (LMinVoltage + (LMaxVoltage - LMinVoltage) * 3 / 4).ToString() + "V";
            LStrings[2] = (LMinVoltage + (LMaxVoltage - LMinVoltage) / 2).ToString() + "V";
            LStrings[3] = (LMinVoltage + (LMaxVoltage - LMinVoltage) / 4).ToString() + "V";
            LStrings[4] = (LMinVoltage).ToString() + "V";
         }
         else
         {
            decimal LMaxVoltage;
            decimal LMinVoltage;
            if (_waveform != null && _waveform.IsRectified)
            {
               LMaxVoltage = 100;
               LMinVoltage = 0;
            }
            else
            {
               LMaxVoltage = 100;
               LMinVoltage = -100;
            }
            if (ScopeMode == ALWaveformDisplayMode.Rectified)
            {
               LMinVoltage = 0;
            }
            LStrings[0] = (LMaxVoltage).ToString() + "%";
            LStrings[1] = (LMinVoltage + (LMaxVoltage - LMinVoltage) * 3 / 4).ToString() + "%";
            LStrings[2] = (LMinVoltage + (LMaxVoltage - LMinVoltage) / 2).ToString() + "%";
            LStrings[3] = (LMinVoltage + (LMaxVoltage - LMinVoltage) / 4).ToString() + "%";
            LStrings[4] = (LMinVoltage).ToString() + "%";
         }
         return LStrings;
      }
      /// <summary>
      /// Shades the region-zoom band across the plot height between the two selection samples, in
      /// either drag direction; it is drawn before the trace so the trace stays on top.
      /// </summary>
      protected void DrawSelection(Graphics G)
      {
         if (Math.Abs(MySelectionEndSample - MySelectionStartSample) > 0)
         {
            Point Left = GetWaveformPoint(MySelectionStartSample);
            Point Right = GetWaveformPoint(MySelectionEndSample);
            if (Left.X > Right.X)
            {
               Point Temp = Left;
               Left = Right;
               Right = Temp;
            }
            G.FillRectangle(new SolidBrush(MySelectionZoomColor), Left.X, ComputeInfoBarHeight(), Right.X - Left.X, ScopeDisplayHeight);
         }
      }
      protected void InitializeRandomData()
      {
         if (DesignMode)
         {
            Random MyRand = new Random();

            if (UsePeakPreserved)
            {
               _points = new Point[Width * 2];
               for (int X = 0; X < Width; X++)
               {
                  _points[X * 2] = new Point(X, (int)(MyRand.NextDouble() * Height / 1));
                  _points[X * 2 + 1] = new Point(X, (int)(MyRand.NextDouble() * Height / 1));
               }
            }
            else if (PointsAsWidth)
            {
               _points = new Point[Width];
               for (int X = 0; X < Width; X++)
               {
                  _points[X] = new Point(X, (int)(Math.Sin(X * Math.PI / 16) + ((MyRand.NextDouble() * 4) - 2)));
               }
            }
            else
            {
               _points = new Point[Width / WidthDivider];
               for (int X = 0; X < Width / WidthDivider; X++)
               {
                  _points[X] = new Point(X * WidthDivider, (int)(Math.Sin(X * WidthDivider * Math.PI / 90) * (Height / 2d) + Height / 2d + ((MyRand.NextDouble() * 64) - 32)));
               }
            }
            _peakPreserved = false;
         }
         else
         {
            _points = new Point[0];
            _peakPreserved = false;
         }
      }

      protected long GetGateStartSample(ALGate Gate)
      {
         return (long)(Gate.AbsoluteStartInSeconds * _waveform.SamplingRateHz);
      }
      /// <summary>
      /// Returns the gate's left and right ends at the threshold row, or at the negated threshold
      /// when Negative is set. Ends are converted from the gate's absolute time relative to the
      /// waveform start. Returns null without a waveform.
      /// </summary>
      protected Point[] ComputeGatePoints(ALGate Gate, bool Negative)
      {
         if (_waveform == null) return null;
         int NegChoice;

         if (Negative)
         {
            NegChoice = -1;
         }
         else
         {
            NegChoice = 1;
         }
         long StartSample = (long)((Gate.AbsoluteStartInSeconds - _waveform.StartInSeconds) * _waveform.SamplingRateHz);
         long LengthSample = (long)(Gate.LengthInSeconds * _waveform.SamplingRateHz);
         int ScopeMin = (int)ConvertScopeVoltageToPixel(Gate.ThresholdVoltage * NegChoice, true);
         Point[] WavePoints = new Point[2];
         WavePoints[0] = new Point((int)ConvertXSample(StartSample), ScopeMin);
         // prevent int overflows
         if (StartSample + LengthSample > Int32.MaxValue)
         {
            // Same int-range clamps as ComputeFFTPoints.
            LengthSample = Int32.MaxValue - StartSample;
         }
         decimal AbsX = ConvertXSample(StartSample + LengthSample);
         if(AbsX > this.Width + 100000)
         {
            AbsX = (this.Width + 100000);
         }
         WavePoints[1] = new Point((int)AbsX, ScopeMin);
         return WavePoints;
      }
      /// <summary>
      /// Draws one threshold line with optional decorations. The gate name goes above the start
      /// when annotation allows. Hatched markers sit 2 pixels above the line for a rising edge or
      /// positive peak, and 2 pixels below for a falling edge or negative peak. An 8-pixel tick in
      /// FollowedColor at the start marks a following gate.
      /// </summary>
      protected void DrawThreshold(Point[] Points, Color ThresholdColor,bool Line, bool RisingEdge, bool FallingEdge, bool PositivePeak, bool NegativePeak, bool showName, ALGate Gate, Graphics G)
      {
         if (Points != null)
         {
            if (showName)
            {
               if (AnnotationMode == ALAnnotationMode.Always || (AnnotationMode == ALAnnotationMode.Selected && _gateTree.SelectedGateName == Gate.GateName))
               {
                  G.DrawString(Gate.GateName, _GateFont, new SolidBrush(Gate.GateColor), new Point(Points[0].X, Points[0].Y - _GateFont.Height - 3));
               }
            }

            if (RisingEdge)
            {
               G.DrawLine(
                  new Pen(new HatchBrush(HatchStyle.Vertical, Gate.GateColor, Color.Transparent), GatePenWidth + 2),
                  new Point(Points[0].X, Points[0].Y - 2),
                  new Point(Points[1].X, Points[1].Y - 2)
                  );
            }

            if (PositivePeak)
            {
               G.DrawLine(
                  new Pen(new HatchBrush(HatchStyle.NarrowVertical, Gate.GateColor, Color.Transparent), GatePenWidth + 2),
                  new Point(Points[0].X, Points[0].Y - 2),
                  new Point(Points[1].X, Points[1].Y - 2)
                  );
            }
            if (FallingEdge)
            {
               G.DrawLine(
                  new Pen(new HatchBrush(HatchStyle.Vertical, Gate.GateColor, Color.Transparent), GatePenWidth + 2),
                  new Point(Points[0].X, Points[0].Y + 2),
                  new Point(Points[1].X, Points[1].Y + 2)
                  );
            }

            if (NegativePeak)
            {
               G.DrawLine(
                  new Pen(new HatchBrush(HatchStyle.NarrowVertical, Gate.GateColor, Color.Transparent), GatePenWidth + 2),
                  new Point(Points[0].X, Points[0].Y + 2),
                  new Point(Points[1].X, Points[1].Y + 2)
                  );
            }
            if (Gate.IsFollowing)
            {
               G.DrawLine(
                  new Pen(new SolidBrush(Gate.FollowedColor), GatePenWidth + 1),
                  new Point(Points[0].X, Points[0].Y - 4),
                  new Point(Points[0].X, Points[0].Y + 4)
                  );
            }

            if (Line)
            {
               G.DrawLine(
                  new Pen(new SolidBrush(Gate.GateColor), GatePenWidth),
                  Points[0],
                  Points[1]
                  );
            }
         }
      }
      /// <summary>
      /// For a gate in Data peak mode whose threshold is not absolute, a mirrored line at the
      /// negated threshold is drawn first, without a name. Then the positive threshold is drawn
      /// with its name and the gate's results.
      /// </summary>
      protected void DrawGate(string GateName, ALGate Gate, Color GateColor, Graphics G)
      {
         bool LLine = true;
         bool LRisingEdge = false;
         bool LFallingEdge = false;
         bool LPositivePeak = false;
         bool LNegativePeak = false;
         if (!Gate.AbsoluteThreshold && Gate.PeakMode == ALPeakMode.Data)
         {
            if (Gate.PeakMode == ALPeakMode.RisingEdgeCrossing || Gate.PeakMode == ALPeakMode.Data)
            {
               LRisingEdge = false;
               LFallingEdge = true;
            }
            else if (Gate.PeakMode == ALPeakMode.FallingEdgeCrossing)
            {
               LRisingEdge = true;
               LFallingEdge = false;
            }
            Point[] LPoints = ComputeGatePoints(Gate, true);
            DrawThreshold(LPoints, GateColor, LLine, LRisingEdge, LFallingEdge, LPositivePeak, LNegativePeak, false, Gate, G);
         }
         if (Gate.PeakMode == ALPeakMode.RisingEdgeCrossing || Gate.PeakMode == ALPeakMode.Data)
         {
            LRisingEdge = true;
            LFallingEdge = false;
         }
         else if (Gate.PeakMode == ALPeakMode.FallingEdgeCrossing)
         {
            LRisingEdge = false;
            LFallingEdge = true;
         }
         Point[] Points = ComputeGatePoints(Gate, false);
         DrawThreshold(Points, GateColor, LLine, LRisingEdge, LFallingEdge, LPositivePeak, LNegativePeak, true, Gate, G);
         DrawGateResults(GateName, Gate, GateColor, G);
      }

      protected int ConvertYVoltage(decimal Value)
      {
         return (int)ConvertScopeVoltageToPixel(Value, true);
      }
      /// <summary>
      /// Measures from the parent gate's edge crossing (entry) to the chosen result of this gate
      /// (exit). It fills a translucent bar between them in the info strip, drops dashed lines to
      /// both points and labels the difference. Example: entry at 5 µs and exit at 12.5 µs read
      /// "7.500 us".
      /// </summary>
      protected void DrawGateThickness(ALGate Gate, ALGate Parent, Color GateColor, Graphics G)
      {
         if (Gate.PeakMode == ALPeakMode.Data)
         {
            if (AnnotationMode == ALAnnotationMode.Always || (AnnotationMode == ALAnnotationMode.Selected && _gateTree.SelectedGateName == Gate.GateName))
            {
               decimal EntryTime = 0.0M;
               int EntryX = 0;
               int EntryY = 0;
               bool EntryFound = false;

               // Entry needs the parent to be in an edge-crossing mode with that edge found;
               // otherwise nothing is drawn.
               if (Parent.PeakMode.Equals(ALPeakMode.FallingEdgeCrossing) && Parent.Results.FallingEdgeFound)
               {
                  EntryFound = true;
                  EntryTime = Parent.Results.FallingEdgeTOFSeconds + Parent.AbsoluteStartInSeconds;
                  EntryX = (int)ConvertXSample((EntryTime - _waveform.StartInSeconds) * _waveform.SamplingRateHz);
                  EntryY = ConvertYVoltage(Parent.ThresholdVoltage);
               }
               else if (Parent.PeakMode.Equals(ALPeakMode.RisingEdgeCrossing) && Parent.Results.RisingEdgeFound)
               {
                  EntryFound = true;
                  EntryTime = Parent.Results.RisingEdgeTOFSeconds + Parent.AbsoluteStartInSeconds;
                  EntryX = (int)ConvertXSample((EntryTime - _waveform.StartInSeconds) * _waveform.SamplingRateHz);
                  EntryY = ConvertYVoltage(Parent.ThresholdVoltage);
               }

               if (EntryFound)
               {
                  decimal ExitTime = 0.0M;
                  bool ExitFound = false;
                  int ExitX = 0;
                  int ExitY = 0;

                  // In AbsolutePeak mode the exit is the larger-magnitude peak when both peaks are
                  // found; a tie goes to the positive peak.
                  if (_thDrawingMode.Equals(ALThicknessDrawingMode.AbsolutePeak))
                  {
                     if (Gate.Results.PositivePeakFound)
                     {
                        ExitFound = true;
                        if (Gate.Results.NegativePeakFound)
                        {
                           if (Math.Abs(Gate.Results.PositivePeakVoltage) >= Math.Abs(Gate.Results.NegativePeakVoltage))
                           {
                              ExitTime = Gate.Results.PositivePeakTOFSeconds + Gate.AbsoluteStartInSeconds;
                              ExitY = ConvertYVoltage(Gate.Results.PositivePeakVoltage);
                           }
                           else
                           {
                              ExitTime = Gate.Results.NegativePeakTOFSeconds + Gate.AbsoluteStartInSeconds;
                              ExitY = ConvertYVoltage(Gate.Results.NegativePeakVoltage);
                           }
                        }
                        else
                        {
                           ExitTime = Gate.Results.PositivePeakTOFSeconds + Gate.AbsoluteStartInSeconds;
                           ExitY = ConvertYVoltage(Gate.Results.PositivePeakVoltage);
                        }
                     }
                     else if (Gate.Results.NegativePeakFound)
                     {
                        ExitFound = true;
                        ExitTime = Gate.Results.NegativePeakTOFSeconds + Gate.AbsoluteStartInSeconds;
                        ExitY = ConvertYVoltage(Gate.Results.NegativePeakVoltage);
                     }
                  }
                  else if (_thDrawingMode.Equals(ALThicknessDrawingMode.PositivePeak))
                  {
                     if (Gate.Results.PositivePeakFound)
                     {
                        ExitFound = true;
                        ExitTime = Gate.Results.PositivePeakTOFSeconds + Gate.AbsoluteStartInSeconds;
                        ExitY = ConvertYVoltage(Gate.Results.PositivePeakVoltage);
                     }
                  }
                  else if (_thDrawingMode.Equals(ALThicknessDrawingMode.NegativePeak))
                  {
                     if (Gate.Results.NegativePeakFound)
                     {
                        ExitFound = true;
                        ExitTime = Gate.Results.NegativePeakTOFSeconds + Gate.AbsoluteStartInSeconds;
                        ExitY = ConvertYVoltage(Gate.Results.NegativePeakVoltage);
                     }
                  }
                  else if (_thDrawingMode.Equals(ALThicknessDrawingMode.RisingEdge))
                  {
                     if (Gate.Results.RisingEdgeFound)
                     {
                        ExitFound = true;
                        ExitTime = Gate.Results.RisingEdgeTOFSeconds + Gate.AbsoluteStartInSeconds;
                        ExitY = ConvertYVoltage(Gate.ThresholdVoltage);
                     }
                  }
                  else if (_thDrawingMode.Equals(ALThicknessDrawingMode.FallingEdge))
                  {
                     if (Gate.Results.FallingEdgeFound)
                     {
                        ExitFound = true;
                        ExitTime = Gate.Results.FallingEdgeTOFSeconds + Gate.AbsoluteStartInSeconds;
                        ExitY = ConvertYVoltage(Gate.ThresholdVoltage);
                     }
                  }
                  ExitX = (int)ConvertXSample((ExitTime - _waveform.StartInSeconds) * _waveform.SamplingRateHz);

                  if (ExitFound)
                  {
                     // draw these things
                     Color AlphaColor = Color.FromArgb(128, (int)GateColor.R, (int)GateColor.G, (int)GateColor.B);
                     G.FillRectangle(
                        new SolidBrush(AlphaColor), 
                        EntryX, 
                        0, 
                        ExitX - EntryX, 
                        ComputeInfoBarHeight());
                     G.DrawLine(
                        new Pen(new HatchBrush(HatchStyle.DashedVertical, AlphaColor), 2),
                        new Point(EntryX, 0),
                        new Point(EntryX, EntryY));
                     G.DrawLine(
                        new Pen(new HatchBrush(HatchStyle.DashedVertical, AlphaColor), 2),
                        new Point(ExitX, 0),
                        new Point(ExitX, ExitY));

                     G.DrawString(string.Format("{0:f3} us", (double)(ExitTime - EntryTime) * 1000000), _GateFont, new SolidBrush(Gate.GateColor), new Point(EntryX + 4, (_GateFont.Height/2)-2));
                  }
               }
            }
         }
      }

      /// <summary>
      /// Data mode marks each found peak with a dot and its voltage and absolute time, below the
      /// point for positive peaks and above it for negative ones. Edge modes draw the crossing on
      /// the trace.
      /// </summary>
      protected void DrawGateResults(string GateName, ALGate Gate, Color GateColor, Graphics G)
      {
         if (Gate.PeakMode == ALPeakMode.Data)
         {
            if (Gate.Results.PositivePeakFound)
            {
               if (AnnotationMode == ALAnnotationMode.Always || (AnnotationMode == ALAnnotationMode.Selected && _gateTree.SelectedGateName == Gate.GateName))
               {
                  int Y = ConvertYVoltage(Gate.Results.PositivePeakVoltage);
                  int X = (int)ConvertXSample(((Gate.Results.PositivePeakTOFSeconds + Gate.AbsoluteStartInSeconds) - _waveform.StartInSeconds) * _waveform.SamplingRateHz);
                  G.FillEllipse(new SolidBrush(GateColor), X - 3, Y - 3, 6, 6);
                  G.DrawString(string.Format("{0:f3} V", Gate.Results.PositivePeakVoltage), _GateFont, new SolidBrush(Gate.GateColor), new Point(X + 4, Y - (_GateFont.Height / 2)));
                  G.DrawString(string.Format("{0:f3} us", (double)((Gate.Results.PositivePeakTOFSeconds + Gate.AbsoluteStartInSeconds)) * 1000000), _GateFont, new SolidBrush(Gate.GateColor), new Point(X + 4, Y + (_GateFont.Height / 2)));
               }
            }
            if (Gate.Results.NegativePeakFound)
            {
               if (AnnotationMode == ALAnnotationMode.Always || (AnnotationMode == ALAnnotationMode.Selected && _gateTree.SelectedGateName == Gate.GateName))
               {
                  int Y = ConvertYVoltage(Gate.Results.NegativePeakVoltage);
                  int X = (int)ConvertXSample(((Gate.Results.NegativePeakTOFSeconds + Gate.AbsoluteStartInSeconds) - _waveform.StartInSeconds) * _waveform.SamplingRateHz);
                  G.FillEllipse(new SolidBrush(GateColor), X - 3, Y - 3, 6, 6);
                  G.DrawString(string.Format("{0:f3} V", Gate.Results.NegativePeakVoltage), _GateFont, new SolidBrush(Gate.GateColor), new Point(X + 4, Y - (_GateFont.Height / 2)));
                  G.DrawString(string.Format("{0:f3} us", (double)((Gate.Results.NegativePeakTOFSeconds + Gate.AbsoluteStartInSeconds)) * 1000000), _GateFont, new SolidBrush(Gate.GateColor), new Point(X + 4, Y - (3 * _GateFont.Height / 2)));
               }
            }
         }
         else if (Gate.PeakMode == ALPeakMode.FallingEdgeCrossing)
         {
            if (Gate.Results.FallingEdgeFound)
            {
               decimal EdgeSample = (Gate.Results.FallingEdgeTOFSeconds + Gate.AbsoluteStartInSeconds - _waveform.StartInSeconds) * _waveform.SamplingRateHz;
               Point[] REPoints = new Point[2];
               // Marks the edge by redrawing the trace segment from the sample before the crossing
               // to the crossing sample, one pixel thicker than the trace.
               REPoints[0] = GetWaveformPoint(EdgeSample - 1);
               REPoints[1] = GetWaveformPoint(EdgeSample);
               G.DrawLine(new Pen(new SolidBrush(GateColor), WFPenWidth + 1), REPoints[0], REPoints[1]);
               if (AnnotationMode == ALAnnotationMode.Always || (AnnotationMode == ALAnnotationMode.Selected && _gateTree.SelectedGateName == Gate.GateName))
               {
                  G.DrawString(string.Format("{0:f3} us", (double)((Gate.Results.FallingEdgeTOFSeconds + Gate.AbsoluteStartInSeconds)) * 1000000), _GateFont, new SolidBrush(Gate.GateColor), new Point(REPoints[0].X + 2, REPoints[0].Y + 3));
               }
            }
         }
         else if (Gate.PeakMode == ALPeakMode.RisingEdgeCrossing)
         {
            if (Gate.Results.RisingEdgeFound)
            {
               decimal EdgeSample = (Gate.Results.RisingEdgeTOFSeconds + Gate.AbsoluteStartInSeconds - _waveform.StartInSeconds) * _waveform.SamplingRateHz;
               Point[] REPoints = new Point[2];
               REPoints[0] = GetWaveformPoint(EdgeSample - 1);
               REPoints[1] = GetWaveformPoint(EdgeSample);
               G.DrawLine(new Pen(new SolidBrush(GateColor), WFPenWidth + 1), REPoints[0], REPoints[1]);
               if (AnnotationMode == ALAnnotationMode.Always || (AnnotationMode == ALAnnotationMode.Selected && _gateTree.SelectedGateName == Gate.GateName))
               {
                  G.DrawString(string.Format("{0:f3} us", (double)((Gate.Results.RisingEdgeTOFSeconds + Gate.AbsoluteStartInSeconds)) * 1000000), _GateFont, new SolidBrush(Gate.GateColor), new Point(REPoints[0].X + 2, REPoints[0].Y - _GateFont.Height - 3));
               }
            }
         }
      }
      /// <summary>
      /// Needs a gate named "Absolute" in the tree. Its threshold is overwritten with the scope's
      /// minimum voltage on each draw, so its line sits at the bottom of the plot and the fill runs
      /// from there to the bottom of the control.
      /// </summary>
      protected void DrawAbsoluteGate(Graphics G)
      {
         if (_gateTree != null)
         {
            ALGate AbsoluteGate = _gateTree.GetGate("Absolute");
            Color LightenedColor = AbsoluteGate.GateColor;
            AbsoluteGate.ThresholdVoltage = ScopeMinimumVoltage;
            Point[] AbsolutePoints = ComputeGatePoints(AbsoluteGate, false);
            G.DrawLine(new Pen(new SolidBrush(LightenedColor), 1), AbsolutePoints[0], AbsolutePoints[1]);
            G.FillRectangle(new SolidBrush(LightenedColor), AbsolutePoints[0].X, AbsolutePoints[0].Y, AbsolutePoints[1].X - AbsolutePoints[0].X, Height - AbsolutePoints[0].Y);
         }
      }
      /// <summary>
      /// Sets the "Waveform" gate's threshold to zero on each draw and fills a half-transparent
      /// band, one X scale height tall, centred on that row.
      /// </summary>
      protected void DrawFollowingWaveformGate(Graphics G)
      {
         if (_gateTree != null)
         {
            ALGate WaveformGate = _gateTree.GetGate("Waveform");
            if (WaveformGate != null)
            {
               Color LightenedColor = Color.FromArgb(127, (int)WaveformGate.GateColor.R, (int)WaveformGate.GateColor.G, (int)WaveformGate.GateColor.B);
               WaveformGate.ThresholdVoltage = 0;
               Point[] WaveformPoints = ComputeGatePoints(WaveformGate, false);
               int MarkerHeight = GetXLabelHeight() / 2;
            
               G.FillRectangle(new SolidBrush(LightenedColor), WaveformPoints[0].X, WaveformPoints[0].Y - MarkerHeight, WaveformPoints[1].X - WaveformPoints[0].X, GetXLabelHeight());
            }
         }
      }
      /// <summary>
      /// Draws the other gates first and the selected gate last, so it ends on top. "Absolute" and
      /// "Waveform" are skipped because the X scale draws them. The thickness bar is drawn only for
      /// the selected gate, and only when it follows a gate other than "Absolute".
      /// </summary>
      protected void DrawGates(Graphics G)
      {
         if (_gateTree == null)
            return;

         // Draw all gates except selected gate
         string[] GateNames = _gateTree.GetAllGateNames();
         foreach (string GateName in GateNames)
         {
            if (GateName != "Absolute" && GateName != "Waveform" && GateName != _gateTree.SelectedGateName)
            {
               ALGateTreeNode GateNode = _gateTree.GetGateTreeNode(GateName);
               if (multiChannelDisplayMode == eDisplayMode.All_Same || GateNode.Channel == DisplayChannel)
                  DrawGate(GateName, GateNode, GateNode.Color, G);
            }
         }

         // Draw selected gate
         foreach (string GateName in GateNames)
         {
            if (GateName == _gateTree.SelectedGateName && GateName != "Absolute" && GateName != "Waveform")
            {
               ALGateTreeNode GateNode = _gateTree.GetGateTreeNode(GateName);
               if (multiChannelDisplayMode == eDisplayMode.All_Same || GateNode.Channel == DisplayChannel)
               {
                  DrawGate(GateName, GateNode, GateNode.Color, G);
                  if (_showThickness)
                  {
                     if (!GateNode.FollowedGateName.Equals("Absolute"))
                     {
                        ALGateTreeNode ParentNode = _gateTree.GetGateTreeNode(GateNode.FollowedGateName);
                        DrawGateThickness(GateNode, ParentNode, GateNode.Color, G);
                     }
                  }
               }
            }
         }
      }
      /// <summary>
      /// Only in Gates mode, outlines the hotspots marked for drawing. Buttons are always outlined;
      /// gate hotspots only for the selected gate when its channel is shown.
      /// </summary>
      protected void DrawHotSpots(Graphics G)
      {
         if (_mouseMode == ALScopeMouseMode.Gates)
         {
            lock (MyHotSpots)
            {
               foreach(ALHotSpot h in MyHotSpots.HotSpots)
               {
                  if(h.DrawRegion)
                  {
                     if(h.HotSpotType.Equals("Button"))
                     {
                        G.DrawRectangle(Pens.LightGray, h.HotSpotArea.X, h.HotSpotArea.Y, h.HotSpotArea.Width, h.HotSpotArea.Height);
                        G.DrawLine(Pens.LightGray,h.HotSpotArea.X - 1, h.HotSpotArea.Y, h.HotSpotArea.X + 1, h.HotSpotArea.Y);
                     }
                     ALGate g = _gateTree.GetGate(h.Tag);
                     if(g != null)
                     {
                        if(g == _gateTree.SelectedGate && _mouseMode == ALScopeMouseMode.Gates)
                        {
                           if (multiChannelDisplayMode == eDisplayMode.All_Same || g.Channel == DisplayChannel)
                           {
                              G.DrawRectangle(Pens.LightGray, h.HotSpotArea.X, h.HotSpotArea.Y, h.HotSpotArea.Width, h.HotSpotArea.Height);
                              G.DrawLine(Pens.LightGray, h.HotSpotArea.X - 1, h.HotSpotArea.Y, h.HotSpotArea.X + 1, h.HotSpotArea.Y);
                           }
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// A 6x6 box centred on the midpoint of the threshold line.
      /// </summary>
      protected Rectangle ComputeThresholdHotSpot(ALGate Gate)
      {
         Point[] Points = ComputeGatePoints(Gate, false);
         Point TextPoint = new Point((Points[0].X + Points[1].X) / 2, (Points[0].Y + Points[1].Y) / 2);
         return new Rectangle(
            TextPoint - HotSpotSubtractSize,
            HotSpotSize);
      }
      /// <summary>
      /// Normal gates get a 6x6 box at the start. "Absolute" gets a box running from the start down
      /// to the bottom of the control, and "Waveform" a box as tall as the X scale plus 6, shifted
      /// up by half the scale height.
      /// </summary>
      protected Rectangle ComputeMoveHotSpot(ALGate Gate)
      {

         Point[] Points = ComputeGatePoints(Gate, false);
         if (Gate.GateName != "Absolute" && Gate.GateName != "Waveform")
         {
            return new Rectangle(
               Points[0] - HotSpotSubtractSize,
               HotSpotSize);
         }
         if (Gate.GateName == "Absolute")
         {
            Point Start = Points[0] - HotSpotSubtractSize;
            Size Size = HotSpotSize;
            Size.Height = Height - Start.Y;
            return new Rectangle(
               Start,
               Size);
         }
         Point Start2 = Points[0] - HotSpotSubtractSize;
         Start2.Y -= GetXLabelHeight() / 2;
         Size Size2 = HotSpotSize;
         Size2.Height = GetXLabelHeight() + HotSpotSubtractSize.Height * 2;
         return new Rectangle(
            Start2,
            Size2);
      }
      /// <summary>
      /// A grab box at the region start, running down to the bottom of the control.
      /// </summary>
      protected Rectangle ComputeFFTMoveHotSpot()
      {
         Point[] Points = ComputeFFTPoints();
         Point Start = Points[0] - HotSpotSubtractSize;
         Size Size = HotSpotSize;
         Size.Height = Height - Start.Y;
         return new Rectangle(
            Start,
            Size);
      }
      /// <summary>
      /// A grab box at the region end, from the region top down to the bottom of the control.
      /// </summary>
      protected Rectangle ComputeFFTResizeHotSpot()
      {
         Point[] Points = ComputeFFTPoints();
         Point Start = Points[1] - HotSpotSubtractSize;
         Start.Y = Points[0].Y - HotSpotSubtractSize.Height;
         Size Size = HotSpotSize;
         Size.Height = Height - Start.Y;
         return new Rectangle(
            Start,
            Size);
      }
      /// <summary>
      /// Fills the gap between the move box and the threshold box. Example: a line from (100,50) to
      /// (300,50) gives the rectangle from (103,47), 94 wide and 6 high.
      /// </summary>
      protected Rectangle ComputeThresholdMoveHotSpot1(ALGate Gate)
      {
         Rectangle MoveRect = ComputeMoveHotSpot(Gate);
         Rectangle ThresholdRect = ComputeThresholdHotSpot(Gate);

         Point Move = new Point(MoveRect.Right, MoveRect.Top);
         Point Thresh = new Point(ThresholdRect.Left, ThresholdRect.Bottom);

         Rectangle ThresholdMoveRect = new Rectangle(Move, new Size(Thresh.X - Move.X, Thresh.Y - Move.Y));
         return ThresholdMoveRect;
      }
      /// <summary>
      /// Fills the gap between the threshold box and the resize box, the mirror of
      /// ComputeThresholdMoveHotSpot1.
      /// </summary>
      protected Rectangle ComputeThresholdMoveHotSpot2(ALGate Gate)
      {
         Rectangle ThresholdRect = ComputeThresholdHotSpot(Gate);
         Rectangle ResizeRect = ComputeResizeHotSpot(Gate);

         Point Threshold = new Point(ThresholdRect.Right, ThresholdRect.Top);
         Point Resize = new Point(ResizeRect.Left, ResizeRect.Bottom);

         Rectangle ThresholdMoveRect = new Rectangle(Threshold, new Size(Resize.X - Threshold.X, Resize.Y - Threshold.Y));
         return ThresholdMoveRect;
      }
      /// <summary>
      /// Mirror of ComputeMoveHotSpot placed at the gate end.
      /// </summary>
      protected Rectangle ComputeResizeHotSpot(ALGate Gate)
      {
         Point[] Points = ComputeGatePoints(Gate, false);
         if (Gate.GateName != "Absolute" && Gate.GateName != "Waveform")
         {
            return new Rectangle(
               Points[1] - HotSpotSubtractSize,
               HotSpotSize);
         }
         if (Gate.GateName == "Absolute")
         {
            Point Start = Points[1] - HotSpotSubtractSize;
            Size Size = HotSpotSize;
            Size.Height = Height - Start.Y;
            return new Rectangle(
               Start,
               Size);
         }
         Point Start2 = Points[1] - HotSpotSubtractSize;
         Start2.Y -= GetXLabelHeight() / 2;
         Size Size2 = HotSpotSize;
         Size2.Height = GetXLabelHeight() + HotSpotSubtractSize.Height * 2;
         return new Rectangle(
            Start2,
            Size2);
      }
      /// <summary>
      /// Adds the grab zones for each gate shown on the current channel, plus the FFT region's
      /// zones when an FFT scope is set. Gates get threshold, move, two threshold-move and resize
      /// zones; "Absolute" and "Waveform" get move and resize only. Nothing is added while the
      /// tree's gates are locked or no waveform is set.
      /// </summary>
      protected void SetupGateHotSpots()
      {
         if (_gateTree == null || _waveform == null) return;

         string[] GateNames = _gateTree.GetAllGateNames();
         if (!_gateTree.GatesLocked)
         {
            lock (MyHotSpots)
            {
               foreach (string GateName in GateNames)
               {
                  ALGate G = _gateTree.GetGate(GateName);
                  if (multiChannelDisplayMode == eDisplayMode.All_Same || G.Channel == DisplayChannel)
                  {
                     if (GateName != "Absolute" && GateName != "Waveform")
                     {
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "Threshold", _gateTree.GetGate(GateName), ComputeThresholdHotSpot(G), Cursors.SizeNS, true));
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "Move", _gateTree.GetGate(GateName), ComputeMoveHotSpot(G), Cursors.SizeAll, true));
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "ThresholdMove", _gateTree.GetGate(GateName), ComputeThresholdMoveHotSpot1(G), Cursors.SizeAll, false));
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "ThresholdMove", _gateTree.GetGate(GateName), ComputeThresholdMoveHotSpot2(G), Cursors.SizeAll, false));
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "Resize", _gateTree.GetGate(GateName), ComputeResizeHotSpot(G), Cursors.SizeWE, true));
                     }
                     else
                     {
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "Move", _gateTree.GetGate(GateName), ComputeMoveHotSpot(G), Cursors.SizeAll, true));
                        MyHotSpots.AddHotSpot(GateName, new ALHotSpot(GateName, "Resize", _gateTree.GetGate(GateName), ComputeResizeHotSpot(G), Cursors.SizeWE, true));
                     }
                  }
                  if (_fftScope != null)
                  {
                     MyHotSpots.AddHotSpot("_FFT", new ALHotSpot("_FFT", "Move", null, ComputeFFTMoveHotSpot(), Cursors.SizeAll, true));
                     MyHotSpots.AddHotSpot("_FFT", new ALHotSpot("_FFT", "Resize", null, ComputeFFTResizeHotSpot(), Cursors.SizeWE, true));
                  }
               }
               MyHotSpots.BringToFront(_gateTree.SelectedGateName);
            }
         }
      }
      /// <summary>
      /// Units toggles at the bottom-left (X) and top-left (Y), plus a snapshot square in the
      /// bottom-right corner, sized from the raw label fields whether or not labels are enabled.
      /// </summary>
      private void SetupButtonHotSpots()
      {
         lock (MyHotSpots)
         {
            MyHotSpots.AddHotSpot("XScaleUnits", new ALHotSpot("XScaleUnits", "Button", null, ComputeXScaleHotSpot(), Cursors.Arrow, false));
            MyHotSpots.AddHotSpot("YScaleUnits", new ALHotSpot("YScaleUnits", "Button", null, ComputeYScaleHotSpot(), Cursors.Arrow, false));
            MyHotSpots.AddHotSpot("Snapshot", new ALHotSpot("Snapshot", "Button", null, new Rectangle(this.Width - this.buttonSize, this.Height - this.buttonSize, this.buttonSize, this.buttonSize), Cursors.Arrow, false));
         }
      }
      private Rectangle ComputeXScaleHotSpot()
      {
         return new Rectangle(3, this.Height - this.XLabelHeight - 1, this.YLabelWidth, this.XLabelHeight);
      }
      private Rectangle ComputeYScaleHotSpot()
      {
         return new Rectangle(3, 0, this.YLabelWidth, this.XLabelHeight);
      }
      /// <summary>
      /// Adds a drag zone for each of the four cursors while they are shown; MouseDown maps their
      /// tags to StandardXLocation or StandardYLocation.
      /// </summary>
      protected void SetupCursorHotSpots()
      {
         if (ShowMeasurementCursors)
         {
            lock (MyHotSpots)
            {
               MyHotSpots.AddHotSpot("XCursorLeft", new ALHotSpot("XCursorLeft", "Move", null, ComputeXCursorLeftHotSpot(), Cursors.SizeWE, false));
               MyHotSpots.AddHotSpot("XCursorRight", new ALHotSpot("XCursorRight", "Move", null, ComputeXCursorRightHotSpot(), Cursors.SizeWE, false));
               MyHotSpots.AddHotSpot("YCursorTop", new ALHotSpot("YCursorTop", "Move", null, ComputeYCursorTopHotSpot(), Cursors.SizeNS, false));
               MyHotSpots.AddHotSpot("YCursorBottom", new ALHotSpot("YCursorBottom", "Move", null, ComputeYCursorBottomHotSpot(), Cursors.SizeNS, false));
            }
         }
      }
      #endregion

      #region IXMLConfig Members
      public string ConfigNodeName
      {
         get { return MyConfigNodeName; }
         set { MyConfigNodeName = value; }
      }

      /// <summary>
      /// Writes one element named ConfigNodeName holding the Settings block, the gate tree and the
      /// waveform. Child XML is inserted with WriteRaw, so it is not escaped and must be well
      /// formed. Numbers use the current culture, so ReadSettingsXML must run under the same
      /// culture.
      /// </summary>
      public string ToXML()
      {
         StringWriter SW = new StringWriter();
         XmlTextWriter xtw = new XmlTextWriter(SW);
         xtw.Formatting = Formatting.Indented;
         xtw.Indentation = 1;
         xtw.IndentChar = '\t';
         xtw.WriteStartElement(MyConfigNodeName);

         // Write my properties
         Config SettingsConfig = new Config("<Settings/>");
         SettingsConfig["XLabelHeight"] = MyXLabelHeight.ToString();
         SettingsConfig["XLabelsEnabled"] = MyXLabelsEnabled.ToString();
         SettingsConfig["YLabelWidth"] = MyYLabelWidth.ToString();
         SettingsConfig["YLabelsEnabled"] = MyYLabelsEnabled.ToString();
         SettingsConfig["StaticUpdatesEnabled"] = MyStaticUpdatesEnabled.ToString();
         SettingsConfig["DataPointsEnabled"] = MyDataPointsEnabled.ToString();
         SettingsConfig["ShowGridlines"] = MyShowGridlines.ToString();
         SettingsConfig["ShowSamples"] = MyShowSamples.ToString();
         SettingsConfig["VariableScales"] = MyVariableScales.ToString();
         SettingsConfig["ScopeDisplayStartTimeInSeconds"] = _scopeDisplayStartTimeInSeconds.ToString();
         SettingsConfig["ScopeDisplayLengthInSeconds"] = _scopeDisplayLengthInSeconds.ToString();
         SettingsConfig["ScopeMaximumVoltage"] = _scopeMaximumVoltage.ToString();
         SettingsConfig["ScopeMinimumVoltage"] = _scopeMinimumVoltage.ToString();
         SettingsConfig["MouseMode"] = _mouseMode.ToString();
         SettingsConfig["ScopeMode"] = _scopeMode.ToString();
         SettingsConfig["AnnotationMode"] = _annotationMode.ToString();
         // Colours are saved as signed ARGB integers, which Color.FromArgb reads back.
         SettingsConfig["ScopeBackgroundColorArgb"] = MyScopeBackgroundColor.ToArgb().ToString();
         SettingsConfig["DataColorArgb"] = MyDataColor.ToArgb().ToString();
         SettingsConfig["GridlineColorArgb"] = MyGridlineColor.ToArgb().ToString();
         SettingsConfig["ScalesBackgroundColorArgb"] = MyScalesBackgroundColor.ToArgb().ToString();
         SettingsConfig["LabelsColorArgb"] = MyLabelsColor.ToArgb().ToString();
         SettingsConfig["DataPointColorArgb"] = MyDataPointColor.ToArgb().ToString();
         SettingsConfig["mnuVoltageState"] = this.mnuVoltage.Checked.ToString();
         SettingsConfig["mnuFSHState"] = this.mnuFSH.Checked.ToString();
         SettingsConfig["mnuTimeState"] = this.mnuTime.Checked.ToString();
         SettingsConfig["mnuDistanceState"] = this.mnuDistance.Checked.ToString();
         SettingsConfig["DivideDistanceByTwo"] = _divideDistanceByTwo.ToString();
         SettingsConfig["DistanceUnits"] = distanceUnits;

         xtw.WriteRaw(SettingsConfig.ToXML());

         // Write Gate Config
         if (_gateTree != null)
         {
            xtw.WriteRaw(_gateTree.ToXML());
         }

         // Write Waveform
         if (_waveform != null)
         {
            xtw.WriteRaw(_waveform.ToXML());
         }

         // Write config
         xtw.WriteEndElement();
         xtw.Flush();
         return SW.ToString();
      }
      /// <summary>
      /// Restores the settings block without redrawing; FromXML redraws afterwards. The label,
      /// scale, view, voltage, mode and colour keys go through int, bool, decimal and Enum parsing,
      /// which throws on bad input. An empty AnnotationMode falls back to Selected, and the menu
      /// states, halving flag and units fall back to defaults on any parse failure.
      /// </summary>
      protected void ReadSettingsXML(string XMLText)
      {
         Config ConfigXML = new Config(XMLText);

         MyXLabelHeight = int.Parse(ConfigXML["XLabelHeight"]);
         MyXLabelsEnabled = bool.Parse(ConfigXML["XLabelsEnabled"]);

         MyYLabelWidth = int.Parse(ConfigXML["YLabelWidth"]);
         MyYLabelsEnabled = bool.Parse(ConfigXML["YLabelsEnabled"]);

         MyStaticUpdatesEnabled = bool.Parse(ConfigXML["StaticUpdatesEnabled"]);
         MyDataPointsEnabled = bool.Parse(ConfigXML["DataPointsEnabled"]);
         MyShowGridlines = bool.Parse(ConfigXML["ShowGridlines"]);
         MyShowSamples = bool.Parse(ConfigXML["ShowSamples"]);
         MyVariableScales = bool.Parse(ConfigXML["VariableScales"]);
         _scopeDisplayStartTimeInSeconds = decimal.Parse(ConfigXML["ScopeDisplayStartTimeInSeconds"]);
         _scopeDisplayLengthInSeconds = decimal.Parse(ConfigXML["ScopeDisplayLengthInSeconds"]);
         _scopeMaximumVoltage = decimal.Parse(ConfigXML["ScopeMaximumVoltage"]);
         _scopeMinimumVoltage = decimal.Parse(ConfigXML["ScopeMinimumVoltage"]);
         _mouseMode = (ALScopeMouseMode)Enum.Parse(typeof(ALScopeMouseMode), ConfigXML["MouseMode"]);
         _scopeMode = (ALWaveformDisplayMode)Enum.Parse(typeof(ALWaveformDisplayMode), ConfigXML["ScopeMode"]);
         if (ConfigXML["AnnotationMode"] != "")
         {
            _annotationMode = (ALAnnotationMode)Enum.Parse(typeof(ALAnnotationMode), ConfigXML["AnnotationMode"]);
         }
         else
         {
            _annotationMode = ALAnnotationMode.Selected;
         }
         MyScopeBackgroundColor = Color.FromArgb(int.Parse(ConfigXML["ScopeBackgroundColorArgb"]));
         MyDataColor = Color.FromArgb(int.Parse(ConfigXML["DataColorArgb"]));
         MyGridlineColor = Color.FromArgb(int.Parse(ConfigXML["GridlineColorArgb"]));
         MyScalesBackgroundColor = Color.FromArgb(int.Parse(ConfigXML["ScalesBackgroundColorArgb"]));
         MyLabelsColor = Color.FromArgb(int.Parse(ConfigXML["LabelsColorArgb"]));
         MyDataPointColor = Color.FromArgb(int.Parse(ConfigXML["DataPointColorArgb"]));

         try
         {
            mnuVoltage.Checked = bool.Parse(ConfigXML["mnuVoltageState"]);
            mnuFSH.Checked = bool.Parse(ConfigXML["mnuFSHState"]);
            mnuTime.Checked = bool.Parse(ConfigXML["mnuTimeState"]);
            mnuDistance.Checked = bool.Parse(ConfigXML["mnuDistanceState"]);
            if (mnuTime.Checked)
               XScaleIsTime = true;
            else
               XScaleIsTime = false;
         }
         catch
         {
            mnuVoltage.Checked = true;
            mnuFSH.Checked = false;
            mnuTime.Checked = true;
            mnuDistance.Checked = false;
            XScaleIsTime = true;
         }
         try
         {
            _divideDistanceByTwo = bool.Parse(ConfigXML["DivideDistanceByTwo"]);
         }
         catch
         {
            _divideDistanceByTwo = false;
         }
         try
         {
            distanceUnits = ConfigXML["DistanceUnits"];
         }
         catch
         {
            distanceUnits = "mm";
         }
      }
      /// <summary>
      /// Takes the root element's name as ConfigNodeName, then walks its children. ReadOuterXml
      /// consumes each known element and Read skips the rest. The gate tree goes through GateTree,
      /// which rewires events and raises NewGateTreeSelected; the waveform is assigned straight to
      /// _waveform, outside the waveforms array and the FFT scope.
      /// </summary>
      public void FromXML(string XMLText)
      {
         StringReader SR = new StringReader(XMLText);
         XmlTextReader XR = new XmlTextReader(SR);
         XR.WhitespaceHandling = WhitespaceHandling.None;
         // With no resolver, external entity and DTD references are not fetched.
         XR.XmlResolver = null;

         // read config
         if (!XR.Read()) return;
         ConfigNodeName = XR.Name;
         XR.Read();
         // read children
         while (!XR.EOF)
         {
            if (XR.Name == "Settings")
            {
               ReadSettingsXML(XR.ReadOuterXml());
            }
            else if (XR.Name == "ALGateTree")
            {
               ALGateTree loaded = new ALGateTree();
               loaded.FromXML(XR.ReadOuterXml());
               GateTree = loaded;
            }
            else if (XR.Name == "ALWaveform")
            {
               _waveform = new ALWaveform(XR.ReadOuterXml());
            }
            else
            {
               XR.Read();
            }
         }
         RedrawData();
      }
      #endregion

      /// <summary>
      /// Gate edits made elsewhere repaint the scope through this handler.
      /// </summary>
      protected void MyGateTree_GateTreeGateModified()
      {
         RedrawData();
      }

      /// <summary>
      /// Toggles the measurement cursors and switches to Gates mode when they come on, since that
      /// mode is the one that can drag them.
      /// </summary>
      protected void mnuMeasurement_Click(object sender, EventArgs e)
      {
         mnuMeasurement.Checked = !mnuMeasurement.Checked;
         ShowMeasurementCursors = mnuMeasurement.Checked;
         if(mnuMeasurement.Checked)
         {
            MouseMode = ALScopeMouseMode.Gates;
         }
      }

      /// <summary>
      /// The X units handlers keep XScaleIsTime in step with the menu checks, because DrawXScale
      /// reads both.
      /// </summary>
      protected void mnuTime_Click(object sender, EventArgs e)
      {
         mnuTime.Checked = true;
         mnuDistance.Checked = false;
         XScaleIsTime = true;
         RedrawData();
      }

      protected void mnuDistance_Click(object sender, EventArgs e)
      {
         mnuTime.Checked = false;
         mnuDistance.Checked = true;
         XScaleIsTime = false;
         RedrawData();
      }

      /// <summary>
      /// Switches the Y labels and the FFT readout to volts.
      /// </summary>
      protected void mnuVoltage_Click(object sender, EventArgs e)
      {
         mnuVoltage.Checked = true;
         mnuFSH.Checked = false;
         RedrawData();
      }

      protected void mnuFSH_Click(object sender, EventArgs e)
      {
         mnuVoltage.Checked = false;
         mnuFSH.Checked = true;
         RedrawData();
      }

      /// <summary>
      /// Saves the image only when the dialog is confirmed; by default it offers "ascan.bmp".
      /// </summary>
      protected void menuItem4_Click(object sender, EventArgs e)
      {
         if (saveFileDialog1.ShowDialog() == DialogResult.OK)
         {
            SaveSnapshotAsBitmap(saveFileDialog1.FileName);
         }
      }
   }
}
