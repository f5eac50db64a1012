/*
 * Shows the spectrum of a time-domain waveform as a scope-style control with frequency and dB
 * scales, draggable gates and measurement cursors. SetWaveformForFFT fits the input to the FFT
 * window, records its range and has PrepareFFTWaveform compute the view chosen in the menu, which
 * is assigned to Waveform and redrawn. DoDrawing renders into BackBuffer when UseBackBuffer is
 * set, otherwise straight from OnPaint, which also rebuilds the hot spots the mouse handlers test.
 * Mouse down stores a baseline in MyALMouseHelper and MouseUpdate applies each drag relative to
 * it. Settings, gates and spectrum round-trip through ToXML and FromXML.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace nsCyvaBex
{
	/// <summary>
	/// IXMLConfig is met by ConfigNodeName, ToXML and FromXML near the end of the class.
	/// </summary>
	public class ALFFTScopeControl2 : System.Windows.Forms.UserControl, IXMLConfig
	{
		#region Class Variables

		//Public
		//delegates
		public delegate void delegatePreSetWaveform(ALWaveform Waveform);
		public delegate void delegatePostSetWaveform(ALFFTWaveform FFTWaveform);

		protected const PixelFormat BackBufferFormat = PixelFormat.Format24bppRgb;
		/// <summary>
		/// Divides the control width to count the demo points built by InitializeRandomData when
		/// the control is shown in the designer.
		/// </summary>
		protected const int WidthDivider = 8;
		protected const int HeightDivider = 1;

		protected System.ComponentModel.IContainer components;
		protected ContextMenu mnuRightClick;
		protected MenuItem mnuZoom;
		protected MenuItem mnuPan;
		protected MenuItem menuItem2;
		protected MenuItem mnuNone;
		protected MenuItem mnuGates;
		protected MenuItem menuItem1;
		protected MenuItem mnuMeasurement;
		protected MenuItem menuItem4;
		protected MenuItem mnuMagnitude;
		protected MenuItem mnuReal;
		protected MenuItem mnuImaginary;
		protected MenuItem mnuPhase;
		protected MenuItem mnuPower;
		protected MenuItem mnuSet3dBDown;
		protected MenuItem mnuSet6dBDown;
		protected MenuItem mnuRegionZoom;
		/// <summary>
		/// Floor passed to GetFFTPower together with dBScale when the power view is computed;
		/// DrawYScale writes its bottom label as "-90 dB" on its own, so the two are kept in step
		/// by hand.
		/// </summary>
		public int db = -90;

		//user configurable
		protected int MyNumberOfGridLines = 10;
		/// <summary>
		/// Also measured by CalculateXScaleHeight on every draw to size the X label strip, so a
		/// larger font makes the strip taller.
		/// </summary>
		protected Font _XScaleFont = new Font("Lucida Console", 9);
		protected Font _YScaleFont = new Font("Lucida Console", 9);
		/// <summary>
		/// The pen width setters further down replace any value of zero or below with 1.
		/// </summary>
		protected float _wfPenWidth = 1;
		protected float _gridPenWidth = 1;
		protected float _gatePenWidth = 2;
		protected float _MeasureCursorPenWidth =1;

		//FFT Options
		protected decimal _FFTStartInSeconds = 0.0m;
		/// <summary>
		/// The same one-microsecond default is restored by ReadSettingsXML when the stored values
		/// cannot be parsed.
		/// </summary>
		protected decimal _FFTLengthInSeconds = 0.000001m;
		/// <summary>
		/// Region options are only stored here; of them, ShowFFTAsRegion is the only one written to
		/// and read from XML.
		/// </summary>
		protected Color _FFTRegionColor = Color.Purple;
		protected bool _showFFTRegion;
		protected bool _fillFFTRegion = true;
		protected bool _showFFTAsRegion = true;

		//X Scale Options
		private short _minWF;
		private short _maxWF;
		private decimal _minV;
		private decimal _maxV;

		public event delegatePreSetWaveform eventPreSetWaveform;
		public event delegatePostSetWaveform eventPostPrepareWaveform;
		/// <summary>
		/// Each raiser checks for subscribers first, because invoking an event with no handlers
		/// throws.
		/// </summary>
		protected void FirePreSetWaveform(ALWaveform Waveform)
		{
			if (eventPreSetWaveform != null)
				eventPreSetWaveform(Waveform);
		}
		protected void FirePostPrepareWaveform(ALFFTWaveform Waveform)
		{
			if (eventPostPrepareWaveform != null)
				eventPostPrepareWaveform(Waveform);
		}

		//Protected
		//These used to be in ALWaveformDisplay
		protected ALWaveform MyWaveformForFFT;

		private MenuItem menuItem5;
		private MenuItem mnuShowRegion;

		//MyWaveform is in ALWaveformDisplay, but needs to be used for FFT info
		protected ALFFTWaveform MyWaveform;
 
        //delegates
        public event delegateNewGateTreeSelected NewGateTreeSelected;
        /// <summary>
        /// Handlers receive MyGateTree as it is stored at the time of the call.
        /// </summary>
        protected void FireNewGateTreeSelected(ALGateTree NewGateTree)
        {
            if (NewGateTreeSelected != null)
                NewGateTreeSelected(MyGateTree);
        }

        /// <summary>
        /// Raised after every mouse update, after a measurement cursor is grabbed, and from Set3dB
        /// and Set6dB, so listeners can reread the MHz and voltage properties.
        /// </summary>
        public event delegateMeasurementCursorChanged MeasurementCursorChanged;
        protected void FireMeasurementCursorChanged()
        {
            if (MeasurementCursorChanged != null)
                MeasurementCursorChanged();
        }

		/// <summary>
		/// Created in the constructor; the GateTree setter moves the modified-handler subscription
		/// whenever the tree is replaced.
		/// </summary>
		protected ALGateTree MyGateTree; //gates are associatied with this waveform display
         
		//user configurable properties
		protected int MyXLabelHeight = 25;
		protected bool MyXLabelsEnabled;
		protected int MyYLabelWidth = 52;
		protected bool MyYLabelsEnabled;
		protected bool MyStaticUpdatesEnabled=true;
		protected bool MyDataPointsEnabled;
		protected bool MyShowGridlines = true;
		protected bool MyShowSamples;
		protected bool MyVariableScales;
		protected bool MyShowMeasurementCursors;
		/// <summary>
		/// Left edge of the visible span, kept as a frequency; StartSample converts it to a bin
		/// index through the current spectrum.
		/// </summary>
		protected decimal MyScopeDisplayStartFrequencyInHz;
		/// <summary>
		/// Visible span, written and read through LengthInSamples rather than directly.
		/// </summary>
		protected decimal MyScopeDisplayLengthInSeconds = 0.00000001m;
		/// <summary>
		/// Vertical limits of the plot; the Waveform setter overwrites both with the range of each
		/// new spectrum.
		/// </summary>
		protected decimal MyScopeMaximumVoltage = 0.5m;
		protected decimal MyScopeMinimumVoltage = -0.5m;
		/// <summary>
		/// Measurement cursor positions in pixels: X values are relative to the plot's left edge,
		/// after the Y label strip, while Y values are control coordinates, so -1 puts both
		/// horizontal lines just above the top.
		/// </summary>
		protected int MyXMeasurementCursorLeft = 5;
		protected int MyXMeasurementCursorRight = 50;
		protected int MyYMeasurementCursorTop = -1;
		protected int MyYMeasurementCursorBottom = -1;
		/// <summary>
		/// Passed to GetFFTPower and also decides in DrawYScale whether the power view gets dB
		/// labels or log gridlines.
		/// </summary>
		protected bool MydBScale = true;
		/// <summary>
		/// Starts in Pan to match the Pan menu item that the designer code marks as checked.
		/// </summary>
		protected ALScopeMouseMode MyMouseMode = ALScopeMouseMode.Pan;
		protected ALWaveformDisplayMode MyScopeMode;
		protected Color MyScopeBackgroundColor = Color.FromArgb(15,52,20);
		protected Color MyDataColor = Color.Ivory;
		protected Color MyGridlineColor = Color.DarkKhaki;
		protected Color MyScalesBackgroundColor = Color.Black;
		protected Color MyLabelsColor = Color.White;
		protected Color MyDataPointColor = Color.Cyan;
		protected Color MySelectionZoomColor = Color.FromArgb(0,96,96);
		protected Color MyStartCursorColor = Color.FromArgb(255,0,255);
		protected Color MyEndCursorColor = Color.FromArgb(0,255,255);

		//underlying member variables
		protected Bitmap BackBuffer;
		protected bool UseBackBuffer;
		/// <summary>
		/// Drag state captured on mouse down: start point, an active flag, up to four baseline
		/// values and a baseline object that MouseUpdate works against.
		/// </summary>
		protected ALMouseHelper MyALMouseHelper = new ALMouseHelper();
		/// <summary>
		/// Picks which gate property a Gates-mode drag changes, or that a measurement cursor is
		/// being dragged.
		/// </summary>
		protected ALGateMouseMode MyGateMouseMode = ALGateMouseMode.Move;
		/// <summary>
		/// Region zoom selection in bin units; when both are equal, including both zero,
		/// DrawSelection shades nothing.
		/// </summary>
		protected decimal MySelectionStartSample = 0; // used for region zoom
		protected decimal MySelectionEndSample = 0; // used for region zoom
		/// <summary>
		/// Pixel polyline built by GeneratePointsFromData. When PeakPreserved is true the array
		/// holds pairs of points per column that DrawData draws as separate segments.
		/// </summary>
		protected Point[] Points;
		protected bool PeakPreserved = false;
		protected decimal SamplesPerBin;

		//Scale info
		protected string MyFormat = "#######0.###";
		protected bool PointsAsWidth;
		protected bool UsePeakPreserved;
		/// <summary>
		/// Hot spots are 6 by 6 pixels, centred on a point by subtracting 3 in each direction.
		/// </summary>
		protected Size HotSpotSize = new Size(6,6);
		protected Size HotSpotSubtractSize = new Size(3,3);
		/// <summary>
		/// Rebuilt on every paint and snapshot, so hit tests always use the geometry last drawn.
		/// </summary>
		protected ALHotSpots MyHotSpots = new ALHotSpots();

		//properties to configureation
		protected string MyConfigNodeName = "ALScopeControl2";
		#endregion
		
		#region Initialisation

		/// <summary>
		/// All painting is done in OnPaint with double buffering, and the control never paints a
		/// transparent background.
		/// </summary>
		public ALFFTScopeControl2() : base()
		{
			//This call is required by the Windows.Forms Designer.
			InitializeComponent();

			//setup double buffering and user paint is viewing in the designer
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, false);

			//initialze waveform
			MyGateTree = new ALGateTree();
			// Any gate edit in the tree triggers a full redraw through
			// MyGateTree_GateTreeGateModified.
			MyGateTree.GateTreeGateModified += new delegateGateTreeGateModified(MyGateTree_GateTreeGateModified);
		}

		#region Component Designer generated code

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		protected void InitializeComponent()
		{
			this.mnuRightClick = new ContextMenu();
			this.mnuPan = new MenuItem();
			this.mnuZoom = new MenuItem();
			this.mnuGates = new MenuItem();
			this.mnuRegionZoom = new MenuItem();
			this.menuItem1 = new MenuItem();
			this.mnuMeasurement = new MenuItem();
			this.mnuSet3dBDown = new MenuItem();
			this.mnuSet6dBDown = new MenuItem();
			this.menuItem2 = new MenuItem();
			this.mnuPower = new MenuItem();
			this.mnuMagnitude = new MenuItem();
			this.mnuReal = new MenuItem();
			this.mnuImaginary = new MenuItem();
			this.mnuPhase = new MenuItem();
			this.menuItem4 = new MenuItem();
			this.mnuNone = new MenuItem();
			this.mnuShowRegion = new MenuItem();
			this.menuItem5 = new MenuItem();
			this.SuspendLayout();
			// 
			// mnuRightClick
			// 
			this.mnuRightClick.MenuItems.AddRange(new MenuItem[] {
																	 this.mnuPan,
																	 this.mnuZoom,
																	 this.mnuGates,
																	 this.mnuRegionZoom,
																	 this.menuItem1,
																	 this.mnuMeasurement,
																	 this.mnuSet3dBDown,
																	 this.mnuSet6dBDown,
																	 this.menuItem2,
																	 this.mnuPower,
																	 this.mnuMagnitude,
																	 this.mnuReal,
																	 this.mnuImaginary,
																	 this.mnuPhase,
																	 this.menuItem4,
																	 this.mnuNone,
																	 this.menuItem5,
																	 this.mnuShowRegion});
			// 
			// mnuPan
			// 
			this.mnuPan.Checked = true;
			this.mnuPan.Index = 0;
			this.mnuPan.RadioCheck = true;
			this.mnuPan.Text = "Pan";
			this.mnuPan.Click += new System.EventHandler(this.mnuPan_Click);
			// 
			// mnuZoom
			// 
			this.mnuZoom.Index = 1;
			this.mnuZoom.RadioCheck = true;
			this.mnuZoom.Text = "Zoom";
			this.mnuZoom.Click += new System.EventHandler(this.mnuZoom_Click);
			// 
			// mnuGates
			// 
			this.mnuGates.Index = 2;
			this.mnuGates.RadioCheck = true;
			this.mnuGates.Text = "Cursor Move";
			this.mnuGates.Click += new System.EventHandler(this.mnuGates_Click);
			// 
			// mnuRegionZoom
			// 
			this.mnuRegionZoom.Index = 3;
			this.mnuRegionZoom.RadioCheck = true;
			this.mnuRegionZoom.Text = "Region Zoom";
			this.mnuRegionZoom.Click += new System.EventHandler(this.mnuRegionZoom_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 4;
			this.menuItem1.Text = "-";
			// 
			// mnuMeasurement
			// 
			this.mnuMeasurement.Index = 5;
			this.mnuMeasurement.Text = "Measurement";
			this.mnuMeasurement.Click += new System.EventHandler(this.mnuMeasurement_Click);
			// 
			// mnuSet3dBDown
			// 
			this.mnuSet3dBDown.Index = 6;
			this.mnuSet3dBDown.Text = "Set 3dB Down";
			this.mnuSet3dBDown.Click += new System.EventHandler(this.mnuSet3dBDown_Click);
			// 
			// mnuSet6dBDown
			// 
			this.mnuSet6dBDown.Index = 7;
			this.mnuSet6dBDown.Text = "Set 6dB Down";
			this.mnuSet6dBDown.Click += new System.EventHandler(this.mnuSet6dBDown_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 8;
			this.menuItem2.Text = "-";
			// 
			// mnuPower
			// 
			this.mnuPower.Checked = true;
			this.mnuPower.Index = 9;
			this.mnuPower.RadioCheck = true;
			this.mnuPower.Text = "Power";
			this.mnuPower.Click += new System.EventHandler(this.mnuPower_Click);
			// 
			// mnuMagnitude
			// 
			this.mnuMagnitude.Index = 10;
			this.mnuMagnitude.RadioCheck = true;
			this.mnuMagnitude.Text = "Magnitude";
			this.mnuMagnitude.Click += new System.EventHandler(this.mnuMagnitude_Click);
			// 
			// mnuReal
			// 
			this.mnuReal.Index = 11;
			this.mnuReal.RadioCheck = true;
			this.mnuReal.Text = "Real";
			this.mnuReal.Click += new System.EventHandler(this.mnuReal_Click);
			// 
			// mnuImaginary
			// 
			this.mnuImaginary.Index = 12;
			this.mnuImaginary.RadioCheck = true;
			this.mnuImaginary.Text = "Imaginary";
			this.mnuImaginary.Click += new System.EventHandler(this.mnuImaginary_Click);
			// 
			// mnuPhase
			// 
			this.mnuPhase.Index = 13;
			this.mnuPhase.RadioCheck = true;
			this.mnuPhase.Text = "Phase";
			this.mnuPhase.Click += new System.EventHandler(this.mnuPhase_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 14;
			this.menuItem4.Text = "-";
			// 
			// mnuNone
			// 
			this.mnuNone.Index = 15;
			this.mnuNone.RadioCheck = true;
			this.mnuNone.Text = "None";
			this.mnuNone.Click += new System.EventHandler(this.mnuNone_Click);
			// 
			// mnuShowRegion
			// 
			this.mnuShowRegion.Index = 17;
			this.mnuShowRegion.Text = "Show Region";
			this.mnuShowRegion.Click += new System.EventHandler(this.mnuShowRegion_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 16;
			this.menuItem5.Text = "-";
			// 
			// ALFFTScopeControl2
			// 
			this.BackColor = System.Drawing.SystemColors.Desktop;
			this.ContextMenu = this.mnuRightClick;
			this.Name = "ALFFTScopeControl2";
			this.Size = new System.Drawing.Size(744, 384);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ALScopeDisplay_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ALScopeDisplay_MouseDown);
			this.Resize += new System.EventHandler(this.ALScopeDisplay_Resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ALScopeDisplay_MouseUp);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		#region Waveform Functions

		/// <summary>
		/// Builds the FFT input from an external waveform and recomputes the spectrum. Start and
		/// length are converted to samples through the external waveform; when the start matches
		/// and the data length equals the window length the waveform is used as is, otherwise the
		/// overlapping samples are copied into a zero-filled array of the window length.
		/// </summary>
		public void SetWaveformForFFT(ALWaveform ExternalWaveform)
		{
			//Need to be careful here because converting between Time and Sample can be off
			//because sampling rate and times are decimals which do not have repeating decimals
			//Need to make sure I use convert time to sample to get the sample number
			//Then check that the number of samples is the same if it is than keep it this way
			//otherwise need to create a waveform of 1 or 2 lengths, depending on size

			decimal FFTStartSample = ExternalWaveform.ConvertTimeToSample(_FFTStartInSeconds,true);
			decimal FFTLengthSamples = ExternalWaveform.ConvertTimeToSample(_FFTLengthInSeconds,false);
			decimal ExternalStartSample = ExternalWaveform.ConvertTimeToSample(ExternalWaveform.StartInSeconds,true);

			if (FFTStartSample == ExternalStartSample
				&& ExternalWaveform.WaveformData.Length == (int)FFTLengthSamples)
			{
				// No copy is made, so later changes to the caller's waveform data also change the
				// FFT input.
				MyWaveformForFFT = ExternalWaveform;
			}
			else//the lengths and start times differ
			{
				// A new short array starts at zero, so every sample outside the overlap stays 0.
				short[] NewWaveformData = new short[(int)FFTLengthSamples];

				//calculate start times
				int ExternalIndex;
				int NewWFIndex;
				
				// Offset into the external data and offset into the new array; only one can be
				// positive. Example: external starts at sample 100 with 500 samples, window starts
				// at 150 with 1024 samples, giving offsets 50 and 0.
				ExternalIndex = (int)(FFTStartSample-ExternalStartSample);
				if (ExternalIndex < 0)
					ExternalIndex = 0;

				// Example: window starting at sample 80 gives an external offset of 0 and a
				// new-array offset of 20, so the first 20 samples of the window stay zero.
				NewWFIndex = (int)(ExternalStartSample-FFTStartSample);
				if (NewWFIndex < 0)
					NewWFIndex = 0;

				//calculate length
				//Calculate which is the minimum
				int NewWFEndIndex = (int)FFTLengthSamples;
				// Copy count is the window length minus the leading padding, cut back to what the
				// external data still holds. In the first example 50 plus 1024 passes 500, so 450
				// samples are copied; in the second 236 are copied into slots 20 to 255.
				NewWFEndIndex -= NewWFIndex;

				if (ExternalIndex+NewWFEndIndex > ExternalWaveform.WaveformData.Length)
					NewWFEndIndex = ExternalWaveform.WaveformData.Length - ExternalIndex;

				// If the window lies wholly before or after the external data the count is zero or
				// negative and the loop copies nothing, leaving an all-zero window.
				for(int i=0; i < NewWFEndIndex; i++)
				{
					NewWaveformData[NewWFIndex+i]= ExternalWaveform.WaveformData[ExternalIndex+i];
				}

				// The copy keeps the external sampling rate and starts at the FFT start time; the
				// third argument is the external waveform's voltage span.
				ALWaveform NewWaveform = new ALWaveform(NewWaveformData,_FFTStartInSeconds,ExternalWaveform.MaxVoltage-ExternalWaveform.MinVoltage, ExternalWaveform.SamplingRateHz);
				MyWaveformForFFT = NewWaveform;
			}

			// Subscribers see the time-domain window before its spectrum is computed.
			FirePreSetWaveform(MyWaveformForFFT);

			// Must run before PrepareFFTWaveform so FSHpp and Vpp describe this window.
			ComputeWFRange(); //need to call this for X axis
			PrepareFFTWaveform();
		}

		/// <summary>
		/// Scans the FFT input for its smallest and largest raw sample. The seeds are the opposite
		/// extremes of short, so on an empty array the minimum stays 32767 and the maximum -32768.
		/// </summary>
		private void ComputeWFRange()
		{
			//Compute WF Min and Max
			short[] WF = MyWaveformForFFT.WaveformData;
			_minWF = 32767;
			_maxWF = -32768;
			for(int i = 0; i< WF.Length; i++)
			{
				if (WF[i] > _maxWF)
					_maxWF = WF[i];
				
				if (WF[i] < _minWF)
					_minWF = WF[i];
			}

			_maxV = MyWaveformForFFT.ConvertSampleToVoltage((decimal)_maxWF);
			_minV = MyWaveformForFFT.ConvertSampleToVoltage((decimal)_minWF);
		}

		/// <summary>
		/// Computes the spectrum view of the first checked item in the order Magnitude, Power,
		/// Real, Imaginary, Phase and assigns it to Waveform. With none checked, Waveform keeps its
		/// previous value and the post event still fires. MyWaveformForFFT must already be set; the
		/// Select methods swallow the exception when it is not.
		/// </summary>
		protected void PrepareFFTWaveform()
		{
			if (mnuMagnitude.Checked)
				Waveform = MyWaveformForFFT.GetFFTMagnitude();

			else if (mnuPower.Checked)
				Waveform = MyWaveformForFFT.GetFFTPower(dBScale,db);

			else if (mnuReal.Checked)
				Waveform = MyWaveformForFFT.GetFFTReal();

			else if (mnuImaginary.Checked)
				Waveform = MyWaveformForFFT.GetFFTImaginary();

			else if (mnuPhase.Checked)
				Waveform = MyWaveformForFFT.GetFFTPhase();

			FirePostPrepareWaveform(Waveform);
		}

		/// <summary>
		/// Setting the spectrum copies its voltage range into the scope limits and redraws.
		/// </summary>
		public ALFFTWaveform Waveform
		{
			get
			{
				return MyWaveform;
			}
			set
			{
				// True when no spectrum was held before, so only the first assignment resets the
				// view to the full spectrum; later assignments keep the current pan and zoom.
				bool WaveformPreviouslySet = (MyWaveform == null);
				MyWaveform = value;

				//kind of odd that you have to do this here
				if (MyWaveform != null)
				{
					// Matching limits make GeneratePointsFromData use its full-height branch.
					MyScopeMaximumVoltage = MyWaveform.MaxVoltage;
					MyScopeMinimumVoltage = MyWaveform.MinVoltage;
				}

				if (WaveformPreviouslySet)
					ShowFullWaveform(false);

				RedrawData();
			}
		}

		#endregion

		#region cleanup these functions,region is ALScopeDisplay
		/// <summary>
		/// Replacing the tree moves the gate-modified subscription so the old tree no longer
		/// triggers redraws; assigning the same instance does nothing.
		/// </summary>
		public ALGateTree GateTree
		{
			get
			{
				return MyGateTree;
			}
			set
			{
				if (MyGateTree != value)
				{
					if (MyGateTree != null)
						MyGateTree.GateTreeGateModified -= new delegateGateTreeGateModified(MyGateTree_GateTreeGateModified);

					MyGateTree = value;
					if (MyGateTree != null)
						MyGateTree.GateTreeGateModified += new delegateGateTreeGateModified(MyGateTree_GateTreeGateModified);

					RedrawData();
					FireNewGateTreeSelected(value);
				}
			}
		}

		#region X Label scope configurable propeties
		/// <summary>
		/// Layout helpers use this instead of the field so a disabled strip takes no space.
		/// </summary>
		public int GetXLabelHeight()
		{
			if (this.MyXLabelsEnabled)
				return this.MyXLabelHeight;
			else
				return 0;
		}
		public int XLabelHeight
		{
			get
			{
				return this.MyXLabelHeight;
			}

			// DoDrawing recalculates MyXLabelHeight from the font on every draw, so a value set
			// here lasts only until the next draw.
			set 
			{
				if (this.MyXLabelHeight <= 5)
					this.MyXLabelsEnabled = false;
				this.MyXLabelHeight = value; 
				RedrawData();
			}
		}
		/// <summary>
		/// enables or disables real time updates of the X Labels
		/// </summary>
		public bool XLabelsEnabled
		{
			get
			{
				return this.MyXLabelsEnabled;
			}
			set
			{
				this.MyXLabelsEnabled = value;
				RedrawData();
			}
		}
		#endregion

		#region Y Label scope configurable propeties

		public int GetYLabelWidth()
		{
			if (this.MyYLabelsEnabled)
				return this.MyYLabelWidth;
			else
				return 0;
		}
		public int YLabelWidth
		{
			get
			{
				return this.MyYLabelWidth;
			}

			// CalculateYScaleWidth overwrites MyYLabelWidth on every draw in the same way.
			set 
			{
				if (this.MyYLabelWidth <= 5)
					this.MyYLabelsEnabled = false;
				this.MyYLabelWidth = value;
				RedrawData();
			}
		}
		/// <summary>
		/// enables or disables real time updates of the Y Labels
		/// </summary>
		public bool YLabelsEnabled
		{
			get
			{
				return this.MyYLabelsEnabled;
			}
			// Takes effect on the next redraw; unlike XLabelsEnabled this setter does not trigger
			// one.
			set
			{
				this.MyYLabelsEnabled = value;
			}
		}
		#endregion
   
		#region Configurable Options
		/// <summary>
		/// Also decides whether MouseUpdate redraws after each drag step; turning it on redraws at
		/// once.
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
				if (value == true)
				{
					RedrawData();
				}
			}
		}
		public bool DataPointsEnabled
		{
			get
			{
				return this.MyDataPointsEnabled;
			}
			set
			{
				this.MyDataPointsEnabled = value;
				RedrawData();
			}
		}
		public bool ShowGridlines
		{
			get
			{
				return this.MyShowGridlines;
			}
			set
			{
				this.MyShowGridlines = value;
				RedrawData();
			}
		}

		public int NumberOfGridLines
		{
			get{return MyNumberOfGridLines;}
			set{MyNumberOfGridLines = value;RedrawData();}
		}

		public bool ShowSamples
		{
			get
			{
				return this.MyShowSamples;
			}
			set
			{
				this.MyShowSamples=value;
				RedrawData();
			}
		}
		public bool VariableScales
		{
			get
			{
				return this.MyVariableScales;
			}
			set
			{
				this.MyVariableScales = value;
				RedrawData();
			}
		}
		public bool ShowMeasurementCursors
		{
			get
			{
				return this.MyShowMeasurementCursors;
			}
			set 
			{
				this.MyShowMeasurementCursors = value;
				RedrawData();
			}
		}
		/// <summary>
		/// Hides only the Cursor Move menu item; code can still set MouseMode to Gates.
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

		public Color FFTRegionColor
		{
			get
			{
				return _FFTRegionColor;
			}
			set
			{
				_FFTRegionColor = value;
			}
		}
		/// <summary>
		/// Stored only; the spectrum is not recomputed until SetWaveformForFFT runs again.
		/// </summary>
		public decimal FFTStartInSeconds
		{
			get
			{
				return _FFTStartInSeconds;
			}
			set
			{
				_FFTStartInSeconds = value;
			}
		}

		public bool ShowFFTRegion
		{
			get
			{
				return _showFFTRegion;
			}
			set
			{
				_showFFTRegion = value;
			}
		}
		public bool FillFFTRegion
		{
			get
			{
				return _fillFFTRegion;
			}
			set
			{
				_fillFFTRegion = value;
			}
			
		}
		public bool ShowFFTAsRegion
		{
			get
			{
				return _showFFTAsRegion;
			}
			set
			{
				_showFFTAsRegion = value;
			}
			
		}

		public decimal FFTLengthInSeconds
		{
			get
			{
				return _FFTLengthInSeconds;
			}
			set
			{
				_FFTLengthInSeconds = value;
			}
		}
	
		
		public decimal ScopeDisplayStartFrequencyInHz
		{
			get
			{
				return this.MyScopeDisplayStartFrequencyInHz;
			}
			set
			{
				this.MyScopeDisplayStartFrequencyInHz = value;
				RedrawData();
			}
		}
		public decimal ScopeDisplayLengthInSeconds
		{
			get
			{
				return this.MyScopeDisplayLengthInSeconds;
			}
			set
			{
				this.MyScopeDisplayLengthInSeconds = value;
				RedrawData();
			}
		}
		public decimal ScopeMaximumVoltage
		{
			get
			{
				return this.MyScopeMaximumVoltage;
			}
			set
			{
				this.MyScopeMaximumVoltage = value;
				RedrawData();
			}
		}
		public decimal ScopeMinimumVoltage
		{
			get
			{
				return this.MyScopeMinimumVoltage;
			}
			set
			{
				this.MyScopeMinimumVoltage = value;
				RedrawData();
			}
		}
		/// <summary>
		/// The setter centres the range on zero without redrawing: a value of 1.0 gives limits of
		/// 0.5 and -0.5.
		/// </summary>
		public decimal ScopeVoltageRange
		{
			//this could allow the mid-range of the scope to grow and shrink with span

			get
			{
				//constant trace span by moving values up and down
				return this.MyScopeMaximumVoltage-this.MyScopeMinimumVoltage;	
			}
			set
			{
				this.MyScopeMaximumVoltage = value/2;
				this.MyScopeMinimumVoltage = 0-value/2;
			}	
		}
		/// <summary>
		/// Bin index of the left edge, derived from the stored start frequency; 0 with no spectrum.
		/// The setter converts back to a frequency and is ignored while no spectrum is set.
		/// </summary>
		public decimal StartSample
		{
			get
			{
				//safty check to make sure this file exists
				if (MyWaveform != null)
					return MyWaveform.ConvertFrequencyToSample(MyScopeDisplayStartFrequencyInHz,true);
				else
					return 0;
			}
			set
			{
				if (MyWaveform != null)
					MyScopeDisplayStartFrequencyInHz = MyWaveform.ConvertSampleToFrequency(value,true);
			}
		}
		/// <summary>
		/// Visible span in bins, stored in MyScopeDisplayLengthInSeconds through the spectrum's
		/// sample-frequency conversions; 0 with no spectrum, and the setter is ignored without one.
		/// </summary>
		public decimal LengthInSamples
		{
			get
			{
				//safty check to make sure this file exists
				if (MyWaveform != null)
					return MyWaveform.ConvertFrequencyToSample(MyScopeDisplayLengthInSeconds,false);
				else
					return 0;
			}
			set
			{
				if (MyWaveform != null)
					MyScopeDisplayLengthInSeconds = MyWaveform.ConvertSampleToFrequency(value,false);
			}
		}

        
		/// <summary>
		/// Plot area size: the control minus the visible label strips.
		/// </summary>
		public int ScopeDisplayWidth
		{
			get{return this.Width-this.GetYLabelWidth();}
		}
		public int ScopeDisplayHeight
		{
			get{return this.Height-this.GetXLabelHeight();}
		}

		protected void RectifyXMeasurementCursor()
		{
            
		}
		public int XMeasurementCursorLeft
		{
			get
			{
				return MyXMeasurementCursorLeft;
			}
			set
			{
				MyXMeasurementCursorLeft = value;
				RectifyXMeasurementCursor();
				RedrawData();
			}
		}
		public int XMeasurementCursorRight
		{
			get
			{
				return MyXMeasurementCursorRight;
			}
			set
			{
				MyXMeasurementCursorRight = value;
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
				return MyYMeasurementCursorTop;
			}
			set
			{
				MyYMeasurementCursorTop = value;
				RectifyYMeasurementCursor();
				RedrawData();
			}
		}
		public int YMeasurementCursorBottom
		{
			get
			{
				return MyYMeasurementCursorBottom;
			}
			set
			{
				MyYMeasurementCursorBottom = value;
				RectifyYMeasurementCursor();
				RedrawData();
			}
		}
		/// <summary>
		/// Adds the Y label width back to turn the plot-relative cursor into a control X, maps it
		/// to a bin with ConvertXPixel, then to Hz, and divides by a million for MHz. Needs a
		/// spectrum.
		/// </summary>
		public decimal XMeasurementCursorStartFrequencyMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.ConvertXPixel(this.XMeasurementCursorLeft+this.GetYLabelWidth()),true)/1000000;
			}
		}
		public decimal XMeasurementCursorEndFrequencyMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.ConvertXPixel(this.XMeasurementCursorRight+this.GetYLabelWidth()),true)/1000000;
			}
		}
		public decimal XMeasurementCursorFrequencySpanMHz
		{
			get
			{
				return this.XMeasurementCursorEndFrequencyMHz-this.XMeasurementCursorStartFrequencyMHz;
			}
		}
	
		/// <summary>
		/// The peak and edge frequencies come from the spectrum's own index searches, independent
		/// of where the cursors are.
		/// </summary>
		public decimal PeakFrequencyMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.MyWaveform.GetPeakIndex(),true)/1000000;
			}
		}
		public decimal Left3dBDownMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.MyWaveform.Get3dBDownIndexLeft(),true)/1000000;
			}
		}
		public decimal Right3dBDownMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.MyWaveform.Get3dBDownIndexRight(),true)/1000000;
			}
		}
		public decimal Left6dBDownMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.MyWaveform.Get6dBDownIndexLeft(),true)/1000000;
			}
		}
		public decimal Right6dBDownMHz
		{
			get
			{
				return this.MyWaveform.ConvertSampleToFrequency(this.MyWaveform.Get6dBDownIndexRight(),true)/1000000;
			}
		}
	
		/// <summary>
		/// The cursor row plus one is mapped with the absolute pixel-to-voltage conversion, which
		/// puts zero volts at half the plot height.
		/// </summary>
		public decimal YMeasurementCursorStartVoltage
		{
			get
			{
				return this.ConvertScopePixelToVoltage(this.YMeasurementCursorTop+1,true);
			}
		}

		/// <summary>
		/// Right minus left edge, so a peak whose right edge lies above its left edge gives a
		/// positive span.
		/// </summary>
		public decimal Span3dBDownMHz
		{
			get
			{
				return this.Right3dBDownMHz-this.Left3dBDownMHz;
			}
		}

		public decimal Span6dBDownMHz
		{
			get
			{
				return this.Right6dBDownMHz-this.Left6dBDownMHz;
			}
		}
		
		public decimal YMeasurementCursorEndVoltage
		{
			get
			{
				return this.ConvertScopePixelToVoltage(this.YMeasurementCursorBottom+1,true);
			}
		}
		/// <summary>
		/// Top minus bottom, positive while the top cursor is above the bottom one.
		/// </summary>
		public decimal YMeasurementCursorVoltageSpan
		{
			get
			{
				return this.YMeasurementCursorStartVoltage-this.YMeasurementCursorEndVoltage;
			}
		}

		/// <summary>
		/// Averages the maximum as a percentage of positive full scale and the minimum as a
		/// percentage of negative full scale. Example: extremes of 16384 and -16384 give about
		/// 50.0015 and 50, so about 50.0008.
		/// </summary>
		public decimal FSHpp
		{
			//rip off from ALWaveformDisplay
			//but being careful to take into account max and min values of WF and actual bit length
			get
			{
				return ((decimal)this._maxWF/32767m*100.0m+(decimal)this._minWF/-32768m*100.0m)/2.0m;
			}
		}

		/// <summary>
		/// Peak-to-peak voltage of the FFT input, from ComputeWFRange.
		/// </summary>
		public decimal Vpp
		{
			get
			{
				return _maxV-_minV;
			}
		}

		public bool dBScale
		{
			get
			{
				return MydBScale;
			}
			// Only redraws; the power spectrum keeps its old scaling until PrepareFFTWaveform runs
			// again.
			set
			{
				MydBScale = value;
				RedrawData();
			}
		}
		public ALScopeMouseMode MouseMode
		{
			get
			{
				return this.MyMouseMode;
			}
			set
			{
				this.MyMouseMode = value;
				// Skipped in the designer, where the embedded cursor resources are not loaded;
				// otherwise each mode sets its cursor and leaves exactly one mode item checked.
				if (!this.DesignMode)
				{
					if (this.MyMouseMode == ALScopeMouseMode.Pan)
					{
						this.Cursor = new Cursor(this.GetType(),"PanCursor.cur");
						mnuZoom.Checked = false;
						mnuPan.Checked = true;
						mnuNone.Checked = false;
						mnuGates.Checked = false;
						mnuRegionZoom.Checked=false;
					}
					else if (this.MyMouseMode == ALScopeMouseMode.Zoom)
					{
						this.Cursor = new Cursor(this.GetType(),"ZoomCursor.cur");
						mnuPan.Checked = false;
						mnuZoom.Checked = true;
						mnuNone.Checked = false;
						mnuGates.Checked = false;
						mnuRegionZoom.Checked=false;
					}
					else if (this.MyMouseMode == ALScopeMouseMode.None)
					{
						mnuPan.Checked = false;
						mnuZoom.Checked = false;
						mnuNone.Checked = true;
						mnuGates.Checked = false;
						this.Cursor = Cursors.Arrow;
						mnuRegionZoom.Checked=false;
					}
					else if (this.MyMouseMode == ALScopeMouseMode.RegionZoomX)
					{
						mnuRegionZoom.Checked=true;
						mnuPan.Checked = false;
						mnuZoom.Checked = false;
						mnuNone.Checked = false;
						mnuGates.Checked = false;
						this.Cursor = Cursors.IBeam;
					}
					else if (this.MyMouseMode == ALScopeMouseMode.Gates)
					{
						mnuZoom.Checked = false;
						mnuPan.Checked = false;
						mnuNone.Checked = false;
						mnuGates.Checked = true;
						mnuRegionZoom.Checked=false;
						this.Cursor = Cursors.Arrow;
					}
				}
			}
		}

		public ALWaveformDisplayMode ScopeMode
		{
			get
			{
				return this.MyScopeMode;
			}
			// Enables the zoom and pan menu items for the mode. FitPoints marks Pan as checked but
			// leaves MyMouseMode unchanged.
			set
			{
				this.MyScopeMode = value;

				if (this.MyScopeMode == ALWaveformDisplayMode.ArbitraryZoom)
				{
					mnuZoom.Enabled = true;
					mnuPan.Enabled = true;
				}
				else if (this.MyScopeMode == ALWaveformDisplayMode.FitPoints)
				{
					mnuZoom.Enabled = false;
					mnuPan.Enabled = true;
					mnuZoom.Checked = false;
					mnuPan.Checked = true;
				}
				else if (this.MyScopeMode == ALWaveformDisplayMode.FullWaveform)
				{
					mnuZoom.Enabled = false;
					mnuPan.Enabled = false;
				}
				RedrawData();
			}
		}
		#endregion

		#region Colors
		public Color ScopeBackgroundColor
		{
			get
			{
				return this.MyScopeBackgroundColor;
			}
			set
			{
				this.MyScopeBackgroundColor = value;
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
				return this.MyGridlineColor;
			}
			set
			{
				this.MyGridlineColor = value;
				RedrawData();
			}
		}
		public Color ScalesBackgroundColor
		{
			get
			{
				return this.MyScalesBackgroundColor;
			}
			set
			{
				this.MyScalesBackgroundColor = value;
				RedrawData();
			}
		}
		public Color LabelsColor
		{
			get
			{
				return this.MyLabelsColor;
			}
			set
			{
				this.MyLabelsColor = value;
				RedrawData();
			}
		}
		public Color DataPointColor
		{
			get
			{
				return this.MyDataPointColor;
			}
			set
			{
				this.MyDataPointColor = value;
				RedrawData();
			}
		}
		public Color SelectionZoomColor
		{
			get
			{
				return this.MySelectionZoomColor;
			}
			set
			{
				this.MySelectionZoomColor = value;
				RedrawData();
			}
		}

		/// <summary>
		/// The two cursor colours take effect on the next redraw; these setters do not trigger one.
		/// </summary>
		public Color StartCursorColor
		{
			get
			{
				return this.MyStartCursorColor;
			}
			set
			{
				this.MyStartCursorColor = value;
			}
		}
		public Color EndCursorColor
		{
			get
			{
				return this.MyEndCursorColor;
			}
			set
			{
				this.MyEndCursorColor = value;
			}
		}
		#endregion

		#region Public Toolbox Functions

		/// <summary>
		/// Resets the view to every bin of the spectrum; does nothing when there is no spectrum or
		/// data.
		/// </summary>
		public void ShowFullWaveform(bool Refresh)
		{
			//test to be sure the WF is there
			if (MyWaveform != null && MyWaveform.WaveformData != null)
			{
				StartSample = 0;
				LengthInSamples = MyWaveform.WaveformData.Length;
				if (Refresh == true)
					RedrawData();
			}

		}
		/// <summary>
		/// Sets one bin per plot column; with no spectrum the length setter ignores the value.
		/// </summary>
		public void FitWaveformPoints(bool Refresh)
		{
			LengthInSamples = ScopeDisplayWidth;

			//make points the same for the waveform function
			if (Refresh == true)
				RedrawData();
		}

		/// <summary>
		/// Renders into the back buffer when it is in use, then applies FitPoints or FullWaveform
		/// sizing, then asks for a repaint. With the back buffer a changed range only shows on the
		/// following redraw; direct painting in OnPaint already sees it.
		/// </summary>
		public void RedrawData()
		{
			// Created lazily at the current size; ALScopeDisplay_Resize replaces it only while
			// UseBackBuffer is true.
			if (BackBuffer == null)
				BackBuffer = new Bitmap(this.Width,this.Height,PixelFormat.Format24bppRgb);
			if (this.UseBackBuffer == true)
			{
				//This is where we draw everything onto the back buffer
				Graphics G = Graphics.FromImage(BackBuffer);
				DoDrawing(G);
				G.Dispose();
			}
			
			//update the display mode
			if (this.ScopeMode == ALWaveformDisplayMode.FitPoints)
				FitWaveformPoints(false);
			else if (this.ScopeMode == ALWaveformDisplayMode.FullWaveform)
				ShowFullWaveform(false);
			
			this.Invalidate();
		}

		/// <summary>
		/// Renders a fresh frame into a bitmap compatible with the screen and saves it in BMP
		/// format whatever the file extension. Hot spots are rebuilt first so the outlines drawn
		/// match the current gates.
		/// </summary>
		public void SaveSnapshotAsBitmap(string Filename)
		{
			using (Graphics G = this.CreateGraphics())
			{
				Bitmap BitmapFile= new Bitmap(this.Width,this.Height,G);
				Graphics BitmapG = Graphics.FromImage(BitmapFile);

				//passing around paths to gate arrays for HotSpots really is not a good idea  especially since the arrays will be redundicated
				SetupGateHotSpots();
              SetupCursorHotSpots();
				
				DoDrawing(BitmapG);
				BitmapFile.Save(Filename,ImageFormat.Bmp);
			}

		}
		#endregion

		#region Mouse Functions

		/// <summary>
		/// Applies the current drag for the active mouse mode, working from the baseline MouseDown
		/// stored. It returns early with no spectrum or data, in None mode, or when no drag is
		/// active.
		/// </summary>
		protected void MouseUpdate(int X, int Y)
		{
            
            
			if (MyWaveform == null)
				return;
			if (MyWaveform.WaveformData == null)
				return;
			if (this.MyMouseMode == ALScopeMouseMode.None)
				return;
			if (MyALMouseHelper.Active == false)
				return;
			MyALMouseHelper.CurrentLocation = new Point(X,Y);
			if (this.MyMouseMode == ALScopeMouseMode.Zoom)
			{
				if (MyScopeMode == ALWaveformDisplayMode.ArbitraryZoom)
				{
					if ((long)MyALMouseHelper.UserValue2%2 == 0)//1, 9, 15, 27 ect. because of rounding issues to place on sample
					{
						// Zoom: vertical drag widens or narrows the span by DeltaX bins on each
						// side of the span held at mouse down, and horizontal drag shifts it by
						// the current bins per plot pixel. Example: baseline start 200, length
						// 1000, DeltaX 30 gives length 1060 starting at 170, less the pan shift.
						// Spans of 2 bins or fewer are refused.
						decimal DeltaX = ComputeZoomDeltaX(MyALMouseHelper.UserValue2,MyALMouseHelper.DeltaY);
						decimal TempLength = MyALMouseHelper.UserValue2 + 2 * DeltaX;
						if (TempLength > 2)
						{
							StartSample = (int)(MyALMouseHelper.UserValue - DeltaX)  - (long)(LengthInSamples/this.ScopeDisplayWidth * MyALMouseHelper.DeltaX);
							LengthInSamples = (long)TempLength;
						}
					}
					else //2, 10, 18, 34,  ect.
					{
						decimal DeltaX = ComputeZoomDeltaX(MyALMouseHelper.UserValue2,MyALMouseHelper.DeltaY);
						decimal TempLength = MyALMouseHelper.UserValue2 + 2 * DeltaX;
						if (TempLength > 2)
						{
							StartSample = (int)(MyALMouseHelper.UserValue - DeltaX)  - (long)(LengthInSamples/this.ScopeDisplayWidth * MyALMouseHelper.DeltaX);
							LengthInSamples = (long)TempLength;
						}
					}
				}
			}
			else if (MyMouseMode == ALScopeMouseMode.RegionZoomX)
			{
				// The selection end follows the pointer; DrawSelection shades between it and the
				// start.
				MySelectionEndSample = (long)ConvertXPixel(MyALMouseHelper.CurrentLocation.X);
			}

			else if (this.MyMouseMode == ALScopeMouseMode.Pan)
			{
				if (MyScopeMode != ALWaveformDisplayMode.FullWaveform)
				{
					// Bins per pixel times the horizontal drag, subtracted from the start at mouse
					// down. Example: 2000 bins over 500 pixels is 4 bins per pixel, so a DeltaX of
					// 25 pixels moves the start 100 bins lower.
					StartSample = MyALMouseHelper.UserValue  - (long)(LengthInSamples/this.ScopeDisplayWidth * MyALMouseHelper.DeltaX);
					RedrawData();
				}
			}
			else if (this.MyMouseMode == ALScopeMouseMode.Gates)
			{
				if (MyALMouseHelper.UserObject == null)
					return;
				if (this.MyGateMouseMode != ALGateMouseMode.StandardXLocation && this.MyGateMouseMode != ALGateMouseMode.StandardYLocation)
				{
					ALGate TempGate = (ALGate)MyALMouseHelper.UserObject;

					if (this.MyGateMouseMode == ALGateMouseMode.Move)
					{
						// Converts the horizontal drag to seconds: pixels per sample divided by
						// seconds per sample gives pixels per second. Example: 500 pixels over
						// 1000 bins is 0.5 pixels per sample; at 100 MHz that is 5e7 pixels per
						// second, so 10 pixels moves the gate 2e-7 s, or 20 samples, before
						// snapping.
						decimal PixelsPerSample = (decimal)ScopeDisplayWidth/LengthInSamples;
						decimal SecondsPerSample = 1/(decimal)MyWaveform.SamplingRateHz;
						decimal PixelsPerSecond = PixelsPerSample/SecondsPerSample;
						decimal StartSeconds = MyALMouseHelper.UserValue + MyALMouseHelper.DeltaX/PixelsPerSecond;
						// MouseDown stored SelectedGate as UserObject, so this and TempGate name
						// the same gate.
						MyGateTree.SelectedGate.AbsoluteStartInSeconds = SnapFrequencyToSamples(StartSeconds);
					}
					else if (this.MyGateMouseMode == ALGateMouseMode.Threshold)
					{
						// Vertical drag converted to volts with the relative mapping. Example: at
						// 400 pixels per volt, a DeltaY of 40 pixels lowers the threshold by 0.1
						// V.
						TempGate.ThresholdVoltage = MyALMouseHelper.UserValue -  ConvertScopePixelToVoltage(MyALMouseHelper.DeltaY,false);
					}
					else if (this.MyGateMouseMode == ALGateMouseMode.ThresholdMove)
					{
						decimal PixelsPerSample = (decimal)ScopeDisplayWidth/LengthInSamples;
						decimal SecondsPerSample = 1/(decimal)MyWaveform.SamplingRateHz;
						decimal PixelsPerSecond = PixelsPerSample/SecondsPerSample;
						decimal StartSeconds = MyALMouseHelper.UserValue + MyALMouseHelper.DeltaX/PixelsPerSecond;
						MyGateTree.SelectedGate.AbsoluteStartInSeconds = SnapFrequencyToSamples(StartSeconds);
						// ThresholdMove applies both changes: UserValue holds the start time and
						// UserValue2 the threshold captured at mouse down.
						TempGate.ThresholdVoltage = MyALMouseHelper.UserValue2 -  ConvertScopePixelToVoltage(MyALMouseHelper.DeltaY,false);
					}
					else if (this.MyGateMouseMode == ALGateMouseMode.Resize)
					{
						decimal PixelsPerSample = (decimal)ScopeDisplayWidth/LengthInSamples;
						decimal SecondsPerSample = 1/(decimal)MyWaveform.SamplingRateHz;
						decimal PixelsPerSecond = PixelsPerSample/SecondsPerSample;
						TempGate.LengthInSeconds = SnapFrequencyToSamples(MyALMouseHelper.UserValue + MyALMouseHelper.DeltaX/PixelsPerSecond);
						// A gate is never shorter than one sample period.
						if (TempGate.LengthInSeconds <= SecondsPerSample)
							TempGate.LengthInSeconds = SecondsPerSample;
					}
				}
				else//start and end cursors are being dragged/placed
				{
					// UserObject holds the name of the cursor field being dragged. X positions are
					// stored relative to the plot and Y positions as control coordinates, matching
					// DrawXCursors and DrawYCursors.
					string DraggedCursor = (string)MyALMouseHelper.UserObject;
					if (MyGateMouseMode == ALGateMouseMode.StandardXLocation)
					{
						if (DraggedCursor == "MyXMeasurementCursorLeft")
							this.MyXMeasurementCursorLeft = X-GetYLabelWidth();
						else if (DraggedCursor == "MyXMeasurementCursorRight")
							this.MyXMeasurementCursorRight  = X-GetYLabelWidth();
					}
					else if (this.MyGateMouseMode == ALGateMouseMode.StandardYLocation)
					{
						if (DraggedCursor == "MyYMeasurementCursorTop")
							this.MyYMeasurementCursorTop = Y;
						else if (DraggedCursor == "MyYMeasurementCursorBottom")
							this.MyYMeasurementCursorBottom  = Y;
					}
				}
			}
			// Fires on every drag step in any mode, including pan and zoom.
			FireMeasurementCursorChanged();
			if (StaticUpdatesEnabled)
				RedrawData();
		}

		protected void ALScopeDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            
			// A move with the left button held continues the drag.
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
                
			{
				MouseUpdate(e.X,e.Y);	
			}


			// While hovering in Gates mode the cursor shows the kind of hot spot under the
			// pointer, and away from one it falls back to the arrow.
			if (MyALMouseHelper.Active == false && this.MyMouseMode == ALScopeMouseMode.Gates)
			{
				if (this.MyHotSpots.IsHotSpot(new Point(e.X,e.Y)))
				{
					Cursor = MyHotSpots.CursorAt(new Point(e.X,e.Y));
				}
				else if (this.MyMouseMode == ALScopeMouseMode.Pan)
					this.Cursor = new Cursor(this.GetType(),"PanCursor.cur");
				else if (this.MyMouseMode == ALScopeMouseMode.Zoom)
					this.Cursor = new Cursor(this.GetType(),"ZoomCursor.cur");
				else if (this.MyMouseMode == ALScopeMouseMode.None)
					this.Cursor = Cursors.Arrow;
				else if (this.MyMouseMode == ALScopeMouseMode.Gates)
					this.Cursor = Cursors.Arrow;
				else if (this.MyMouseMode == ALScopeMouseMode.RegionZoomX)
					this.Cursor = Cursors.IBeam;
                    
			}
		}
		/// <summary>
		/// Starts a drag: only the left button, only with spectrum data, and not in None mode. It
		/// records the start point and a per-mode baseline that MouseUpdate measures changes
		/// against.
		/// </summary>
		protected void ALScopeDisplay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			if (MyWaveform == null)
				return;
			if (MyWaveform.WaveformData == null)
				return;
			if (this.MyMouseMode == ALScopeMouseMode.None)
				return;

			MyALMouseHelper.StartLocation = new Point(e.X,e.Y);
			MyALMouseHelper.Active = true;
			if (this.MyMouseMode == ALScopeMouseMode.Zoom)
			{
				// Zoom baseline: start and length at mouse down. UserValue3 holds the bin under
				// the pointer and UserValue4 the bin under the plot's centre column.
				MyALMouseHelper.UserValue = StartSample;
				MyALMouseHelper.UserValue2 = LengthInSamples;
                
				MyALMouseHelper.UserValue3 =  MyWaveform.ConvertXPixel((long)StartSample,(long)LengthInSamples,GetYLabelWidth(),ScopeDisplayWidth,false,e.X); 
				MyALMouseHelper.UserValue4 = MyWaveform.ConvertXPixel((long)StartSample,(long)LengthInSamples,GetYLabelWidth(),ScopeDisplayWidth,false,ScopeDisplayWidth/2+GetYLabelWidth());    

			}
            
			else if (MyMouseMode == ALScopeMouseMode.RegionZoomX)
			{
				// Start and end begin equal, so nothing is shaded until the pointer moves.
				MySelectionStartSample = (long)ConvertXPixel(MyALMouseHelper.StartLocation.X);
				MySelectionEndSample = MySelectionStartSample;
			}
                
			else if (this.MyMouseMode == ALScopeMouseMode.Pan)
			{
				// Pan keeps the start bin at mouse down; the drag offset is applied to it.
				MyALMouseHelper.UserValue = StartSample;
			}
			else if (MyMouseMode == ALScopeMouseMode.Gates && this.MyGateTree != null)
			{
				if (MyHotSpots.IsHotSpot(new Point(e.X,e.Y)))
				{				
					ALHotSpot HotSpot = MyHotSpots.HotSpotAt(new Point(e.X,e.Y));

					//hack to not select a gate if the standard measurement cursors are being manipulated
					//Need a better way to implement standard measurement cursors - should be an event not a gate in the control
					if (HotSpot.Tag.IndexOf("Cursor") < 0)
					{
						// Selects the gate, then sets the drag mode from the type of hot spot hit.
						MyGateTree.SelectGate(HotSpot.Tag);

						//set the appropriate gate mouse mode
						if (HotSpot.HotSpotType == "Threshold")
							this.MyGateMouseMode = ALGateMouseMode.Threshold;
						else if (HotSpot.HotSpotType == "ThresholdMove")
							this.MyGateMouseMode = ALGateMouseMode.ThresholdMove;
						else if (HotSpot.HotSpotType ==  "Resize")
							this.MyGateMouseMode = ALGateMouseMode.Resize;
						else if (HotSpot.HotSpotType == "Move")
							this.MyGateMouseMode = ALGateMouseMode.Move;

						// Stores the gate value each mode will change: start time, threshold,
						// both, or length.
						if (MyGateTree.SelectedGate != null)
						{
							MyALMouseHelper.UserObject = this.MyGateTree.SelectedGate;
							if (this.MyGateMouseMode == ALGateMouseMode.Move)
							{
								MyALMouseHelper.UserValue = this.MyGateTree.SelectedGate.AbsoluteStartInSeconds;
							}
							else if (this.MyGateMouseMode == ALGateMouseMode.Threshold)
							{
								MyALMouseHelper.UserValue = this.MyGateTree.SelectedGate.ThresholdVoltage;
							}
							else if (this.MyGateMouseMode == ALGateMouseMode.ThresholdMove)
							{
								MyALMouseHelper.UserValue = this.MyGateTree.SelectedGate.AbsoluteStartInSeconds;
								MyALMouseHelper.UserValue2 = this.MyGateTree.SelectedGate.ThresholdVoltage;
							}
							else if (this.MyGateMouseMode == ALGateMouseMode.Resize)
							{
								MyALMouseHelper.UserValue = this.MyGateTree.SelectedGate.LengthInSeconds;
							}
						}
					}
					else //started manipulating the standard measurement cursors and not a gate
					{
						// Maps each cursor tag to the field name MouseUpdate expects; an unknown
						// tag ends the drag at once.
						if (HotSpot.Tag == "XCursorLeft")
						{
							MyALMouseHelper.UserObject = "MyXMeasurementCursorLeft";
							this.MyGateMouseMode = ALGateMouseMode.StandardXLocation;
						}
						else if (HotSpot.Tag == "XCursorRight")
						{
							MyALMouseHelper.UserObject = "MyXMeasurementCursorRight";
							this.MyGateMouseMode = ALGateMouseMode.StandardXLocation;
						}
						else if (HotSpot.Tag == "YCursorTop")
						{
							MyALMouseHelper.UserObject = "MyYMeasurementCursorTop";
							this.MyGateMouseMode = ALGateMouseMode.StandardYLocation;
						}
						else if (HotSpot.Tag == "YCursorBottom")
						{
							MyALMouseHelper.UserObject = "MyYMeasurementCursorBottom";
							this.MyGateMouseMode = ALGateMouseMode.StandardYLocation;
						}
						else
							MyALMouseHelper.Active = false;

						// Returns early so the gate branch below does not run for a cursor grab.
						this.FireMeasurementCursorChanged(); //used to select gates
						return;
					}
				}
				else//clear all the gate selections
				{
					// A click away from every hot spot deselects all gates and starts no drag.
					MyGateTree.SelectGate("NONE");
					MyALMouseHelper.Active = false;
				}
			}
		}
        
		/// <summary>
		/// Applies the release position through MouseUpdate first, then finishes a region zoom or,
		/// in other modes, runs the cursor checks.
		/// </summary>
		protected void ALScopeDisplay_MouseUp(object sender, MouseEventArgs e)
		{		
			if (e.Button != MouseButtons.Left)
				return;
			MouseUpdate(e.X,e.Y);

			if (MyMouseMode == ALScopeMouseMode.RegionZoomX)
			{
                
				//put in this so it won't calculate when  they mouse up in one spot
				if (MySelectionEndSample != MySelectionStartSample)
				{
					//make so that a selection can be made in either direction
					if (MySelectionEndSample < MySelectionStartSample)
					{
						decimal         Temp = MySelectionEndSample;
						MySelectionEndSample = MySelectionStartSample;
						MySelectionStartSample = Temp;
					}
					//zoom into the selected area
					StartSample = (long)MySelectionStartSample;
					// Adding one includes both ends: a selection from bin 40 to 59 shows 20 bins
					// starting at 40.
					LengthInSamples = (long)(MySelectionEndSample - MySelectionStartSample)+1;
					//clean up variables
					MySelectionStartSample = 0;
					MySelectionEndSample = 0;
				}
	
			}
			else
			{
				RectifyXMeasurementCursor();
				RectifyYMeasurementCursor();
			}
			MyALMouseHelper.Active = false;
		}

		/// <summary>
		/// Turns a vertical drag into a bin change for each side of the span by stepping once per
		/// pixel. Each step is three times the current bins per control pixel, or one bin when
		/// fewer than one bin per pixel, with the sign of DeltaY; it stops before the span would
		/// fall below 2. Example: 1000 bins, width 500, DeltaY 3 gives steps of 6, 6.072 and 6.144,
		/// about 18.2, returned as 18.
		/// </summary>
		protected long ComputeZoomDeltaX(decimal InitialLength, int DeltaY)
		{
			//Convert the relative to absolute ...
			decimal NewDeltaX = 0;
			decimal DeltaYAbs = Math.Abs(DeltaY);
			decimal Temp;

			for(int i=1; i <= DeltaYAbs;i++)
			{
				Temp = (InitialLength+(long)NewDeltaX*2)/Width; //smallest possible change in X

				decimal TempChange;
				if (Temp < 1)
					TempChange =  Math.Sign(DeltaY);
				else
					TempChange = Temp*3*Math.Sign(DeltaY);

				if (InitialLength + (NewDeltaX+TempChange)*2 < 2)
					break;
				else
					NewDeltaX = NewDeltaX + TempChange;
			}

			// Adding 0.5 before truncating rounds positive results to the nearest bin; negative
			// results are truncated toward zero after the shift.
			return (long)(NewDeltaX+0.5m);
		}

		/// <summary>
		/// Each menu handler only sets MouseMode, whose setter updates the cursor and the radio
		/// checks.
		/// </summary>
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
		
		#endregion
#endregion

		#region FFT Calculations

		#region graphics conversions and calculations for bins -> indicies ...

		/// <summary>
		/// Bin index to control X, including the Y label offset; ConvertXPixel does the reverse.
		/// Both use the current visible start and length.
		/// </summary>
		protected decimal ConvertXSample(decimal Value)
		{
			return MyWaveform.ConvertXSample((long)StartSample,(long)LengthInSamples,GetYLabelWidth(),ScopeDisplayWidth,false,Value);
		}

		protected decimal ConvertXPixel(int Value)
		{
			return MyWaveform.ConvertXPixel((long)StartSample,(long)LengthInSamples,GetYLabelWidth(),ScopeDisplayWidth,false,Value);
		}

		/// <summary>
		/// Maps a single bin to a pixel point using the same vertical band as the scaled branch of
		/// GeneratePointsFromData; the peak-preserve outputs are discarded.
		/// </summary>
		protected Point GetWaveformPoint(decimal PointSample)
		{
			bool WPointPeakPreserved;
			decimal WPointSamplesPerBin;
			int Ymax = (int)ConvertScopeVoltageToPixel(MyWaveform.MaxVoltage,true);
			int Ymin = (int)ConvertScopeVoltageToPixel(MyWaveform.MinVoltage,true);
			return MyWaveform.GetWaveformPoint((long)PointSample,(long)StartSample,(long)LengthInSamples,GetYLabelWidth(),Ymax,ScopeDisplayWidth,Ymin-Ymax,false,true,out WPointPeakPreserved,out WPointSamplesPerBin);
		}

		/// <summary>
		/// Truncates a time in seconds down to a whole sample period. Example: 1.234e-6 s at 100
		/// MHz is 123.4 samples, truncated to 123, giving 1.23e-6 s.
		/// </summary>
		protected decimal SnapFrequencyToSamples(decimal Frequency)
		{
			return (long)(Frequency*MyWaveform.SamplingRateHz)/MyWaveform.SamplingRateHz;
		}

		/// <summary>
		/// Zero volts sits at half the plot height whatever the limits are; only their difference
		/// sets the scale. Example: 400 pixels for -0.5 to 0.5 V is 400 pixels per volt, so
		/// absolute pixel 100 gives (200 - 100) / 400 = 0.25 V. Equal limits divide by zero.
		/// </summary>
		protected decimal ConvertScopePixelToVoltage(decimal Pixel, bool Absolute)
		{
			decimal PixelPerVolt = ScopeDisplayHeight/(ScopeMaximumVoltage - ScopeMinimumVoltage);
			decimal HalvedHeight = ScopeDisplayHeight/2;

			if (!Absolute)
				return (Pixel)/PixelPerVolt;
			else
				return ((decimal)HalvedHeight-Pixel)/PixelPerVolt;
		}

		/// <summary>
		/// Inverse of ConvertScopePixelToVoltage: with the same example 0.25 V maps to pixel 100,
		/// and relative mode just scales by pixels per volt.
		/// </summary>
		protected decimal ConvertScopeVoltageToPixel(decimal Voltage, bool Absolute)
		{
			decimal PixelPerVolt = ScopeDisplayHeight/(ScopeMaximumVoltage - ScopeMinimumVoltage);
			decimal HalvedHeight = ScopeDisplayHeight/2;

			if (!Absolute)
				return Voltage*PixelPerVolt;
			else
				return (decimal)HalvedHeight - Voltage*PixelPerVolt;
		}

		#endregion
		#region Graphics Calls, might be able to move ...

		/// <summary>
		/// Hot spots are rebuilt before drawing on every paint so hit tests follow gates, zoom and
		/// cursors. Exceptions are written to the console so a bad state does not break painting.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				//need to compute which gate hotspots are to be generated here
				//and make this thread safe
                
				SetupGateHotSpots();
				SetupCursorHotSpots();
        

				if (UseBackBuffer == false)
					DoDrawing(e.Graphics);
				else
					e.Graphics.DrawImageUnscaled(BackBuffer,0,0);
			}
			catch(Exception Exp)
			{
				Console.WriteLine(Exp.Message);
			}
		}

		/// <summary>
		/// Left empty so the background is never erased separately; DoDrawing clears with the scope
		/// colour itself, and a separate erase would only add flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) 
		{
            
		}

		protected void ALScopeDisplay_Resize(object sender, System.EventArgs e)
		{
			// The buffer must match the new size, since it is copied unscaled in OnPaint.
			if (UseBackBuffer == true)
				BackBuffer = new Bitmap(this.Width,this.Height,PixelFormat.Format24bppRgb);

			RedrawData();
		}

		/// <summary>
		/// Draws one frame in a fixed order: clear, size the label strips, build points, selection
		/// under the trace, trace, cursors, data points, gates, hot spots, and finally the scales
		/// so they cover anything that spills into the label strips.
		/// </summary>
		protected void DoDrawing(Graphics G)
		{
			try
			{
				G.Clear(this.MyScopeBackgroundColor);
				G.PixelOffsetMode = PixelOffsetMode.HighQuality;

				// Both label sizes are measured from the fonts on every frame, replacing any value
				// set through the properties.
				CalculateXScaleHeight(G);
				CalculateYScaleWidth(G);

				//Draw the waveform
				GeneratePointsFromData();

				DrawSelection(G);
				// DrawLines needs at least two points, so an empty or one-point trace is skipped.
				if (Points.Length > 1)
				{
					DrawData(G,this.PeakPreserved);
					DrawGridlines(G);


				}

				//really need to compute the waveform cursors in the class
				//then instead of drawing them compute their size, make them clickable
				//and then draw all three again
				//user can select the waveform cursor and click and it moves to where
				//they want it or they can type it in and click OK
				DrawXCursors(G);
				DrawYCursors(G);
				DrawDataPoints(G);
				DrawGates(G);
				DrawHotSpots(G);
				this.DrawXScale(G);
				this.DrawYScale(G);
               
				// In the designer a caption is drawn at the top left of the plot.
				if (this.DesignMode)
					G.DrawString("SolriNo FFT Scope Control v2",new Font("Times New Roman",10,FontStyle.Italic,GraphicsUnit.Point),new SolidBrush(MyLabelsColor),GetYLabelWidth()+5,5);
                
			}
			catch(Exception Exp)
			{
				Console.WriteLine(Exp.Message);
			}
		}

		private void CalculateXScaleHeight(Graphics G)
		{
			SizeF SampleSize;
			SampleSize = G.MeasureString("0.00",this._XScaleFont) ;
			// Height of a sample label plus 9 pixels, which leaves room for the 4-pixel ticks and
			// the 8-pixel label offset.
			MyXLabelHeight = ((int)SampleSize.Height + 9);
		}

		private void CalculateYScaleWidth(Graphics G)
		{
			SizeF SampleSize;
			SampleSize = G.MeasureString("-inf dB",this._YScaleFont) ;
			// Wide enough for the wider of the two longest labels plus one pixel. The second
			// comparison goes through GetYLabelWidth, which is 0 while Y labels are disabled, so
			// then the "-90 dB" width alone is used.
			this.MyYLabelWidth = (int)SampleSize.Width+1;
			SampleSize = G.MeasureString("-90 dB",this._YScaleFont) ;
			MyYLabelWidth = Math.Max(GetYLabelWidth(), (int)SampleSize.Width+1);
		}

		#region Measurement Cursors X

		protected void DrawXCursors(Graphics G)
		{
			if (this.MyShowMeasurementCursors)
			{
				//may want to put into a drawstyleforcursors() sub
				Pen StartCursor = new Pen(MyStartCursorColor,_MeasureCursorPenWidth);
				Pen EndCursor = new Pen(MyEndCursorColor,_MeasureCursorPenWidth);

				//for the moment, the actual x pixel will always be the cursor, but what if the cursor
				//just lies between points?  Then will probably have to do some interpreation and value
				//display as well
				int StartCursorX = MyXMeasurementCursorLeft+GetYLabelWidth();
				// Stored positions are plot-relative, so the Y label width is added to get control
				// X; each line runs from the top to the X label strip.
				int EndCursorX = MyXMeasurementCursorRight+GetYLabelWidth();
				G.DrawLine(StartCursor,StartCursorX,0,StartCursorX,this.Height-GetXLabelHeight());
				G.DrawLine(EndCursor,EndCursorX,0,EndCursorX,this.Height-GetXLabelHeight());
			}
		}

		public Rectangle ComputeXCursorLeftHotSpot()
		{
			// A 4-pixel-wide target centred on the cursor line, covering the plot height.
			int StartCursorX = MyXMeasurementCursorLeft+GetYLabelWidth();
			return new Rectangle(StartCursorX-2,0,4,this.Height-GetXLabelHeight());
		}

		public Rectangle ComputeXCursorRightHotSpot()
		{
			int EndCursorX = MyXMeasurementCursorRight+GetYLabelWidth();
			return new Rectangle(EndCursorX-2,0,4,this.Height-GetXLabelHeight());
		}

		#endregion

		#region Measurement Cursors Y

		protected void DrawYCursors(Graphics G)
		{
			if (this.MyShowMeasurementCursors)
			{
				Pen StartCursor = new Pen(MyStartCursorColor,_MeasureCursorPenWidth);
				Pen EndCursor = new Pen(MyEndCursorColor,_MeasureCursorPenWidth);

				// Horizontal cursors run from the Y label strip to the right edge at their stored
				// control Y.
				int StartCursorY = MyYMeasurementCursorTop;
				int EndCursorY  = MyYMeasurementCursorBottom;
				G.DrawLine(StartCursor,GetYLabelWidth(),StartCursorY,Width,StartCursorY);
				G.DrawLine(EndCursor,GetYLabelWidth(),EndCursorY,Width,EndCursorY);
			}
		}
		public Rectangle ComputeYCursorTopHotSpot()
		{
			int StartCursorY = MyYMeasurementCursorTop;
			return new Rectangle(GetYLabelWidth(),StartCursorY-2,this.Width-this.GetYLabelWidth(),4);
		}

		public Rectangle ComputeYCursorBottomHotSpot()
		{
			int EndCursorY = MyYMeasurementCursorBottom;
			return new Rectangle(GetYLabelWidth(),EndCursorY-2,this.Width-this.GetYLabelWidth(),4);
		}

		#endregion
		#region Points Generation

		//this actually creates all of the waveform points from the raw acquired data and the scope settings
		//this should be converted to collaberate with the ALWaveformDisplay, since part of this is
		//now in the WF Display and part is here
		protected void GeneratePointsFromDataFull()
		{
			//really need a way to check if the underlying data has changed
			if (MyWaveform == null)
			{
				this.Points = new Point[0];
			}
			else
			{
				// Maps the whole spectrum into the plot, ignoring the current pan and zoom.
				Points = MyWaveform.GetFullWaveformPoints(GetYLabelWidth(),0,this.Width-GetYLabelWidth(),this.Height-GetXLabelHeight(),false,true,out PeakPreserved,out SamplesPerBin);
			}
		}
		//this actually creates all of the waveform points from the raw acquired data and the scope settings
		//this should be converted to collaberate with the ALWaveformDisplay, since part of this is
		//now in the WF Display and part is here
		protected void GeneratePointsFromData()
		{
            
			// Reads the field once so every branch uses the same spectrum.
			ALFFTWaveform WF = MyWaveform;
			//really need a way to check if the underlying data has changed
			if (WF == null)
			{
				this.Points = new Point[0];
			}
			else if (WF.MaxVoltage == ScopeMaximumVoltage && WF.MinVoltage == ScopeMinimumVoltage)
			{
				// When the scope limits equal the spectrum's own range, the trace fills the full
				// plot height.
				Points = WF.GetWaveformPoints((long)StartSample,(long)LengthInSamples,GetYLabelWidth(),0,this.Width-GetYLabelWidth(),this.Height-GetXLabelHeight(),false,true,out PeakPreserved,out SamplesPerBin);
			}
			else
			{
				//may want to take this out and do it within the SBP because it is knaive, Max and Min
				//corresponding to 0 and Height ...

				int Ymax = (int)ConvertScopeVoltageToPixel(WF.MaxVoltage,true);
				int Ymin = (int)ConvertScopeVoltageToPixel(WF.MinVoltage,true);
				Points = WF.GetWaveformPoints((long)StartSample,(long)LengthInSamples,GetYLabelWidth(),Ymax,this.Width-GetYLabelWidth(),Ymin-Ymax,false,true,out PeakPreserved,out SamplesPerBin);
			}

		}

		#endregion

		#region Data Drawing

		/// <summary>
		/// Without peak preservation the points form one polyline; with it each pair is a separate
		/// vertical segment holding one column's extremes.
		/// </summary>
		protected void DrawData(Graphics G, bool PeakPreserved)
		{
			Pen Data = new Pen(this.MyDataColor,_wfPenWidth);

			if (PeakPreserved == false)
			{
				G.DrawLines(Data, Points);
			}
			else
			{
				for(int i=0;i < Points.Length-1; i+=2)
				{
					// A flat pair would draw as nothing visible, so the second point is moved down
					// a pixel. This changes Points in place for the rest of the frame.
					if (Points[i].Y == Points[i+1].Y)
						Points[i+1].Y = Points[i+1].Y+1;

					G.DrawLine(Data, Points[i], Points[i+1]);
				}
            
			}
		}

		#endregion

		#region Gridline Drawing
		protected void DrawGridlines(Graphics G)
		{
            
		}

		#endregion

		#region Data Point Drawing

		protected void DrawDataPoints(Graphics G)
		{
			// Markers are skipped for peak-preserved traces, where points come in pairs rather
			// than one per sample.
			if (this.PeakPreserved==true)
				return;
			if (MyDataPointsEnabled)
			{
				for(int i =0; i < Points.Length; i++)
				{
					// 6 by 6 squares centred on each point.
					G.FillRectangle(new SolidBrush(this.MyDataPointColor),new Rectangle(Points[i].X-3,Points[i].Y-3,6,6));
				}
			}
		}

		#endregion

		#region X Axis
        
		/// <summary>
		/// Returns the smallest value of the form 1, 2 or 5 times a power of ten that is at least
		/// the absolute input. Example: 37 is above 5, so it is divided to 3.7 and the multiplier
		/// becomes 10, giving 50. An input of 0 gives 1.
		/// </summary>
		protected int OneTwoFiveTen(decimal Value)
		{
			int StartCountBy=0;
			int StartCountByMult = 1;
			decimal AbsValue = Math.Abs(Value);
			while (StartCountBy == 0)//keep going until we have one
			{
				if (AbsValue <= 1)
					StartCountBy = 1*StartCountByMult;
				else if (AbsValue <= 2)
					StartCountBy = 2*StartCountByMult;
				else if (AbsValue <= 5)
					StartCountBy = 5*StartCountByMult;
				else
				{
					StartCountByMult = StartCountByMult * 10;
					AbsValue = AbsValue / 10;
				}
			}
			return StartCountBy;
		}
		/// <summary>
		/// Draws XGridline .  USes Vertical Lines
		/// </summary>
		protected void DrawXGridline(Graphics G,int XLocation)
		{
			Pen Gridline = new Pen(this.MyGridlineColor,_gridPenWidth);
			Gridline.DashStyle = DashStyle.DashDot;
			G.DrawLine(Gridline,XLocation,0,XLocation,this.Height-GetXLabelHeight());
		}

		protected void DrawXTick(Graphics G, int XLocation)
		{
			// A 4-pixel tick just below the line separating the plot from the X label strip.
			G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),1),XLocation,this.Height-GetXLabelHeight()+1,XLocation,this.Height-GetXLabelHeight()+5);
		}

		protected void DrawXLabel(Graphics G, int XLocation,string LabelText)
		{
			SizeF SampleSize;
			SampleSize = G.MeasureString(LabelText,this._XScaleFont) ;
			// Labels are centred horizontally on their tick.
			G.DrawString(LabelText,_XScaleFont,new SolidBrush(MyLabelsColor),XLocation-SampleSize.Width/2,this.Height-GetXLabelHeight()+8) ;
		}
        
		/// <summary>
		/// Draws gridlines first, then, only when X labels are enabled, the strip background, the
		/// Absolute and Waveform gate bands, ticks and labels. The arrays must be the same length
		/// and index-aligned for labels and positions.
		/// </summary>
		protected void DrawXScaleNew(Graphics G,int[] GridlineXs, int[] TickXs, int[] LabelXs, string[] XLabels)
		{
			//Allow the user to enable/disable this
			if (this.MyShowGridlines)
			{
				for (int i = 0; i < GridlineXs.Length; i++)
				{		
					DrawXGridline(G,GridlineXs[i]);
				}
			}

			if (XLabelsEnabled == false)
				return;

			G.FillRectangle(new SolidBrush(this.MyScalesBackgroundColor),0,this.Height-this.GetXLabelHeight(),this.Width,this.Height);
			//set up hot spots
			DrawAbsoluteGate(G);
			DrawFollowingWaveformGate(G);
			G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),1),0,this.Height-this.GetXLabelHeight(),this.Width,this.Height-this.GetXLabelHeight());

			// Without a spectrum only the empty strip is drawn.
			if (this.MyWaveform == null)
				return;

			for (int i = 0; i < TickXs.Length; i++)
			{
				DrawXTick(G,TickXs[i]);
			}
			
			for (int i = 0; i < LabelXs.Length; i++)
			{
				DrawXLabel(G,LabelXs[i],XLabels[i]);
			}

			G.DrawString("[MHz]",_XScaleFont,new SolidBrush(MyLabelsColor),3,ScopeDisplayHeight+7) ;
		}

		/// <summary>
		/// Converts a frequency in Hz to MHz text with MyFormat; "error" is returned if formatting
		/// throws.
		/// </summary>
		protected string GetFrequencyDisplayString(decimal Seconds)
		{
			string FrequencyDisplay = "error";
			try
			{
				FrequencyDisplay = (Seconds/1000000).ToString(MyFormat);
			}
			catch{}
			return FrequencyDisplay;
		}

		/// <summary>
		/// Builds gridline, tick and label positions, then hands them to DrawXScaleNew. Labels show
		/// MHz, or bin numbers when ShowSamples is set.
		/// </summary>
		protected void DrawXScale(Graphics G)
		{
			ArrayList GridlineXs = new ArrayList();
			ArrayList LabelXsList = new ArrayList();
			ArrayList TheXLabels = new ArrayList();
			ArrayList TickXsList = new ArrayList();

			G.FillRectangle(new SolidBrush(this.MyScalesBackgroundColor),0,this.Height-this.GetXLabelHeight(),this.Width,this.Height);

			G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),2),0,this.Height-this.GetXLabelHeight(),this.Width,this.Height-this.GetXLabelHeight());

			if (this.MyWaveform == null)
				return;

			int SpacingX = 50;
			int CurrentSpacingX = 0;
			int StepMultiplier=0;

			// Variable mode finds the smallest step in bins that is at least 50 pixels wide,
			// rounds it up with OneTwoFiveTen and marks every visible bin that is a multiple of
			// it. Example: at 4 pixels per bin, 13 bins is the first step past 50 pixels, rounded
			// to 20.
			if (this.MyVariableScales)
			{
				int LocalStartCountBy;

				//Go until the spacing is greater than Spacing,
				do
				{
					++StepMultiplier;
					int BeginningVal = (int)ConvertXSample(0);
					int TickVal = (int)ConvertXSample(StepMultiplier);
					CurrentSpacingX = (int)TickVal - BeginningVal;
				}while(CurrentSpacingX < SpacingX);

				LocalStartCountBy = OneTwoFiveTen(StepMultiplier);

				//Then Draw Those
				for(long i = (long)StartSample; i < (long)StartSample+LengthInSamples; i++)
				{
					if (i % LocalStartCountBy == 0)
					{
						int TickVal = (int)ConvertXSample(i);
						GridlineXs.Add(TickVal);
						if (this.XLabelsEnabled == true)
						{
							LabelXsList.Add(TickVal);
							TickXsList.Add(TickVal);
							if (this.ShowSamples == false)
							{
								TheXLabels.Add(this.GetFrequencyDisplayString(MyWaveform.ConvertSampleToFrequency(i,true)));
							}
							else
							{
								TheXLabels.Add(i.ToString());
							}
						}
						
					}
				}
			}
			else
			{
				// Fixed mode spaces the lines evenly from the first to the last visible bin.
				// Example: 10 lines over bins 0 to 999 fall at 0, 111, 222 and so on to 999.
				for(int i = 0, NumOfLines = this.MyNumberOfGridLines; i < NumOfLines; i++)
				{
					decimal Ratio = (decimal) i/(decimal)(NumOfLines-1);
					//Use these to draw gridline, ticks, and labels
					int TickVal = (int)ConvertXSample((LengthInSamples-1)*Ratio+StartSample);
					GridlineXs.Add(TickVal);
					if (this.XLabelsEnabled == true)
					{	
						LabelXsList.Add(TickVal);
						TickXsList.Add(TickVal);
						if (this.ShowSamples == false)
						{
							TheXLabels.Add(GetFrequencyDisplayString(MyWaveform.ConvertSampleToFrequency((LengthInSamples-1)*Ratio+StartSample,true)));
						}
						else
						{
							string Temp="error";
							try{Temp = ((LengthInSamples-1)*Ratio+StartSample).ToString(MyFormat);}
							catch{}
							TheXLabels.Add(Temp);
						}
					}
				}
			}
			DrawXScaleNew(G,(int[])GridlineXs.ToArray(typeof(int)),(int[])TickXsList.ToArray(typeof(int)),(int[])LabelXsList.ToArray(typeof(int)),(string[])TheXLabels.ToArray(typeof(string)));
		}

		#endregion

		#region Y Axis

		/// <summary>
		/// Returns the text unchanged: a format specifier on a string argument has no effect.
		/// </summary>
		protected string GetVoltageString(string Original)
		{
			string NewString = string.Format("{0:6}",Original);
			return NewString;
		}

		/// <summary>
		/// Draws the Y strip and horizontal gridlines. Magnitude, and power without dB, get log
		/// gridlines at 1, 2, 3, 6 and 10 dB below full height with their own labels; the other
		/// views get quarter gridlines and fixed dB labels from 0 to -90.
		/// </summary>
		protected void DrawYScale(Graphics G)
		{
			SizeF SampleSize;
			SampleSize = G.MeasureString("Test",this._YScaleFont) ;

			bool MagnitudeSelected = (mnuMagnitude.Checked || mnuPower.Checked);

			if (MyShowGridlines && YLabelsEnabled)
			{
				if (MagnitudeSelected)
				{
					G.FillRectangle(new SolidBrush(this.MyScalesBackgroundColor),0,0,GetYLabelWidth(),this.Height-GetXLabelHeight()-1);
					G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),1),GetYLabelWidth(),0,GetYLabelWidth(),this.Height-GetXLabelHeight());
					G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),1),GetYLabelWidth(),0,GetYLabelWidth(),this.Height-GetXLabelHeight());
				}
				Pen Gridline = new Pen(this.MyGridlineColor,_gridPenWidth);
				Gridline.DashStyle = DashStyle.DashDot;

				// Quarter gridlines for the dB power view and for the Real, Imaginary and Phase
				// views.
				if (!MagnitudeSelected || (dBScale && mnuPower.Checked))//binary steps in voltage, 32768/16384/8192/4096/2048/1024/512/256
				{
					int a;
					for (a = 1; a < 4; a++)
					{
						G.DrawLine(Gridline,GetYLabelWidth(),((this.Height-GetXLabelHeight())*a)/4-1,this.Width,((this.Height-GetXLabelHeight())*a)/4-1);
					}
				}

				else//log steps in power, -3db
				{
					double[] ValuesToLabel = {1,2,3,6,10};
					if (this.YLabelsEnabled == true)
					{
						G.DrawString(string.Format("{0,6}","0 dB"),_YScaleFont,new SolidBrush(MyLabelsColor),2,2);
						G.DrawString(string.Format("{0,7}","-inf dB"),_YScaleFont,new SolidBrush(MyLabelsColor),2,this.Height-GetXLabelHeight()-SampleSize.Height);
					}


					for (int i = 0; i < ValuesToLabel.Length; i++)
					{
						double Db = -ValuesToLabel[i];
						// Row of each dB step as an amplitude ratio. Example: for a 400-pixel
						// plot, -6 dB is a ratio of about 0.501, row 199, and -3 dB about 0.708,
						// row 116.
						double Location = this.ScopeDisplayHeight - (Math.Pow(10.0,Db/20.0) * this.ScopeDisplayHeight);
						G.DrawLine(Gridline,GetYLabelWidth(),(int)Location,this.Width,(int)Location);
						if (this.YLabelsEnabled == true)
						{
							G.DrawString(string.Format("{0,6}",Db.ToString()+" dB"),_YScaleFont,new SolidBrush(MyLabelsColor),2,(int)Location-SampleSize.Height/2f);
						}

					}
				}
			}
            
			if (MagnitudeSelected == true)
			{
				// Magnitude, and power without dB, were fully labelled above, so only the dB power
				// view continues to the fixed labels.
				if (dBScale==false || mnuPower.Checked==false)
					return;
				//continue if dBScale is on and the power is being displayed
			}
			if (this.YLabelsEnabled == false)
				return;

			G.FillRectangle(new SolidBrush(this.MyScalesBackgroundColor),0,0,GetYLabelWidth(),this.Height-GetXLabelHeight()-1);
			G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),1),GetYLabelWidth(),0,GetYLabelWidth(),this.Height-GetXLabelHeight());
			G.DrawLine(new Pen(new SolidBrush(MyLabelsColor),1),GetYLabelWidth(),0,GetYLabelWidth(),this.Height-GetXLabelHeight());

			if (this.MyWaveform == null)
				return;

			// Quarter steps of the -90 dB floor held in db, truncated to whole numbers; the same
			// labels are written for the Real, Imaginary and Phase views.
			string v1 = "0 dB";
			string v2 = "-22 dB";
			string v3 = "-45 dB";
			string v4 = "-67 dB";
			string v5 = "-90 dB";

			G.DrawString(GetVoltageString(v1),_YScaleFont,new SolidBrush(MyLabelsColor),2,2);
			G.DrawString(GetVoltageString(v2),_YScaleFont,new SolidBrush(MyLabelsColor),2,(this.Height-GetXLabelHeight())/4-1-SampleSize.Height/2f);
			G.DrawString(GetVoltageString(v3),_YScaleFont,new SolidBrush(MyLabelsColor),2,(this.Height-GetXLabelHeight())/2-1-SampleSize.Height/2f);
			G.DrawString(GetVoltageString(v4),_YScaleFont,new SolidBrush(MyLabelsColor),2,(this.Height-GetXLabelHeight())*3/4-1-SampleSize.Height/2f);
			G.DrawString(GetVoltageString(v5),_YScaleFont,new SolidBrush(MyLabelsColor),2,this.Height-GetXLabelHeight()-1-SampleSize.Height-2) ;
		}

		#endregion

		#region Selection

		/// <summary>
		/// Shades the region-zoom selection across the full plot height. It is drawn before the
		/// trace so the data stays visible, and the ends are swapped so the width is never
		/// negative.
		/// </summary>
		protected void DrawSelection(Graphics G)
		{
			if (Math.Abs(MySelectionEndSample - MySelectionStartSample) > 0)
			{
				Point p1 = GetWaveformPoint(MySelectionStartSample);
				Point p2 = GetWaveformPoint(MySelectionEndSample);

				if (p1.X > p2.X)
				{
					//Swap them
					Point y = p1;
					p1 = p2;
					p2 = y;
				}
				G.FillRectangle(new SolidBrush(MySelectionZoomColor),p1.X,0,p2.X-p1.X,ScopeDisplayHeight);
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Each pen width setter replaces zero or negative values with 1, so the pens are always
		/// drawable.
		/// </summary>
		public float WFPenWidth
		{
			get{return _wfPenWidth;}
			set
			{
				if (value > 0)
				{_wfPenWidth = value;}
				else
				{_wfPenWidth = 1;}
			}
		}
		public float GridlinePenWidth
		{
			get{return _gridPenWidth;}
			set
			{
				if (value > 0)
				{_gridPenWidth = value;}
				else
				{_gridPenWidth = 1;}
			}
		}
		public float GatePenWidth
		{
			get{return _gatePenWidth;}
			set
			{
				if (value > 0)
				{_gatePenWidth = value;}
				else
				{_gatePenWidth = 1;}
			}
		}
		public float MeasurementPenWidth
		{
			get{return _MeasureCursorPenWidth;}
			set
			{
				if (value > 0)
				{_MeasureCursorPenWidth = value;}
				else
				{_MeasureCursorPenWidth = 1;}
			}
		}

		public string XScaleFormat
		{
			get {return MyFormat;}
			set {MyFormat = value;}
		}
        
		/// <summary>
		/// Fills Points with placeholder data in the designer: random pairs for peak preserved, a
		/// noisy sine per pixel, or a sine sampled every 8 pixels; at run time it leaves an empty
		/// trace.
		/// </summary>
		protected void InitializeRandomData()
		{
			//only create stuff when this is actually running, not when the designer is
			if (this.DesignMode)
			{
				Random RandomClass = new Random();
                
				if (UsePeakPreserved)
				{
					Points = new Point[Width*2];
					for(int i=0; i < Width; i++)
					{
						Points[i*2] = new Point(i,(int)(((decimal)RandomClass.NextDouble()*Height)/1));
						Points[i*2+1] = new Point(i,(int)(((decimal)RandomClass.NextDouble()*Height)/1));
					}
				}
				else
				{
					if (PointsAsWidth)
					{
						Points = new Point[Width];
						for(int i = 0; i < Width; i++)
						{
							Points[i] = new Point(i,(int)(Math.Sin(i*Math.PI/16)+(RandomClass.NextDouble()*4-2)));
						}
					}
					else
					{
						Points = new Point[Width/8];
						for(int i=0; i < Width/WidthDivider; i++)
						{
							Points[i] = new Point(i*8,(int)((Math.Sin(i*8*Math.PI/90) * (Height/2)) + Height/2+(RandomClass.NextDouble()*64-32)));
						}
					}
				}
				PeakPreserved = false;
			}
			else
			{
				Points = new Point[0];
				PeakPreserved = false;
			}
		}

		#endregion

		#region Method GatePoints Computation + Drawing

		protected long GetGateStartSample(ALGate Gate)
		{
			// Absolute start time times sampling rate, truncated to a whole sample.
			return (long)(Gate.AbsoluteStartInSeconds*this.MyWaveform.SamplingRateHz);
		}

		/// <summary>
		/// Returns the two end points of a gate at its threshold row: start and end as bins
		/// relative to the waveform start, converted to control X. Negative mirrors the threshold
		/// below zero. Example: a start of 2e-6 s, waveform start 0, 100 MHz and length 1e-6 s give
		/// bins 200 to 300. Returns null with no spectrum.
		/// </summary>
		protected Point[] ComputeGatePoints(ALGate Gate,bool Negative)
		{
			if (MyWaveform == null)
				return null;
			//First point
			int Multiplier;
			if (Negative == true)
				Multiplier = -1;
			else
				Multiplier = 1;
            
			long TempStart = (long)((Gate.AbsoluteStartInSeconds-this.MyWaveform.StartInSeconds)*MyWaveform.SamplingRateHz);
			//modify gates to negative and positive vertical value here, don't need all this redundant code
			long TempLength = (long)(Gate.LengthInSeconds*MyWaveform.SamplingRateHz);//get sample not convert
			int ThresholdY = (int) ConvertScopeVoltageToPixel(Gate.ThresholdVoltage*Multiplier,true);
			Point[] Gates =  new Point[2];
            
			Gates[0] = new Point((int)ConvertXSample(TempStart),ThresholdY);

			// The end bin is capped at int.MaxValue and its pixel at 100000 beyond the right edge
			// so the int casts do not overflow.
			if (TempStart+TempLength > int.MaxValue)
				TempLength = int.MaxValue-TempStart;

			decimal SecondGate = ConvertXSample(TempStart+TempLength);

			if (SecondGate > this.Width + 100000)
				SecondGate = this.Width + 100000;
            
			//last point used to have a half limit of int.MaxValue, this is overflow
			Gates[1] = new Point((int)SecondGate,ThresholdY);
            
			return Gates;
		}

		/// <summary>
		/// Draws a gate's threshold line and its markers: hatched bars 2 pixels above for rising
		/// edges and positive peaks, 2 pixels below for falling edges and negative peaks, plus a
		/// short vertical tick at the start of a following gate.
		/// </summary>
		protected void DrawThreshold(Point[] Points, Color ThresholdColor, bool Line, bool RisingEdge, bool FallingEdge, bool PositivePeak, bool NegativePeak, ALGate Gate, Graphics G)
		{
			if (RisingEdge==true)
			{
				G.DrawLine(new Pen(new HatchBrush(HatchStyle.Vertical,Gate.GateColor,Color.Transparent),_gatePenWidth+2), new Point(Points[0].X,Points[0].Y-2), new Point(Points[1].X,Points[1].Y-2));
			}
			if (PositivePeak==true)
			{
				G.DrawLine(new Pen(new HatchBrush(HatchStyle.NarrowVertical,Gate.GateColor,Color.Transparent),_gatePenWidth+2), new Point(Points[0].X,Points[0].Y-2), new Point(Points[1].X,Points[1].Y-2));
			}
			if (FallingEdge==true)
			{
				G.DrawLine(new Pen(new HatchBrush(HatchStyle.Vertical,Gate.GateColor,Color.Transparent),_gatePenWidth+2), new Point(Points[0].X,Points[0].Y+2), new Point(Points[1].X,Points[1].Y+2));
			}
			if (NegativePeak==true)
			{
				G.DrawLine(new Pen(new HatchBrush(HatchStyle.NarrowVertical,Gate.GateColor,Color.Transparent),_gatePenWidth+2), new Point(Points[0].X,Points[0].Y+2), new Point(Points[1].X,Points[1].Y+2));
			}
			if (Gate.IsFollowing==true)
			{
				G.DrawLine(new Pen(new SolidBrush(Gate.FollowedColor),_gatePenWidth+1), new Point(Points[0].X,Points[0].Y-4), new Point(Points[0].X,Points[0].Y+4));
			}
			if (Line==true)
			{
				G.DrawLine(new Pen(new SolidBrush(Gate.GateColor),_gatePenWidth),Points[0],Points[1]);
			}
		}

		/// <summary>
		/// Draws the gate at its positive threshold with the marker side set by its peak mode.
		/// Absolute-threshold gates are also drawn mirrored at the negative threshold with the
		/// marker sides swapped, so edge marks still face outward.
		/// </summary>
		protected void DrawGate(string GateName,ALGate Gate, Color GateColor, Graphics G)
		{
			Point[] Points;
			bool LineGate=true;
			bool RisingEdge=false;
			bool FallingEdge=false;
			bool PositivePeak=false;
			bool NegativePeak=false;
            
			if (Gate.AbsoluteThreshold == true)
			{
				if (Gate.PeakMode == ALPeakMode.RisingEdgeCrossing || Gate.PeakMode == ALPeakMode.Data)
				{
					RisingEdge = false;
					FallingEdge = true;
				}
				else if (Gate.PeakMode == ALPeakMode.FallingEdgeCrossing)
				{
					RisingEdge = true;
					FallingEdge = false;
				}
				Points = ComputeGatePoints(Gate,true);
				DrawThreshold(Points,GateColor,LineGate,RisingEdge,FallingEdge,PositivePeak,NegativePeak,Gate,G);
			}
			if (Gate.PeakMode == ALPeakMode.RisingEdgeCrossing || Gate.PeakMode == ALPeakMode.Data)
			{
				RisingEdge = true;
				FallingEdge = false;
			}
			else if (Gate.PeakMode == ALPeakMode.FallingEdgeCrossing)
			{
				RisingEdge = false;
				FallingEdge = true;
			}
			Points = ComputeGatePoints(Gate,false);
			DrawThreshold(Points,GateColor,LineGate,RisingEdge,FallingEdge,PositivePeak,NegativePeak,Gate,G);
			DrawGateResults(GateName,Gate, GateColor,G);
		}
        
		//don't need the hole X Pixels subs because convert x voltage exists in the wf display class
		protected int ConvertYVoltage(decimal Value)
		{
			return (int)ConvertScopeVoltageToPixel(Value,true);
		}

		/// <summary>
		/// Marks where a gate found its result. Data mode draws a dot at each peak found; edge
		/// modes draw a thicker segment from the bin before the crossing to the crossing bin. Times
		/// relative to the gate are made absolute, then relative to the waveform start, then
		/// converted to bins.
		/// </summary>
		protected void DrawGateResults(string GateName,ALGate Gate, Color GateColor, Graphics G)
		{
			//converted SampleToFrequency to convert x pixel

			if (Gate.PeakMode == ALPeakMode.Data)
			{
				if (Gate.Results.PositivePeakFound==true)
				{
					int PositivePeakPixel = ConvertYVoltage(Gate.Results.PositivePeakVoltage);

					int PositivePeakTimePixel = (int)ConvertXSample(((Gate.Results.PositivePeakTOFSeconds+Gate.AbsoluteStartInSeconds-MyWaveform.StartInSeconds)*MyWaveform.SamplingRateHz));
					G.FillEllipse(new SolidBrush(GateColor),PositivePeakTimePixel-3,PositivePeakPixel-3, 6, 6);
				}
				if (Gate.Results.NegativePeakFound==true)
				{
					int NegativePeakPixel = ConvertYVoltage(Gate.Results.NegativePeakVoltage);

					int NegativePeakTimePixel = (int)ConvertXSample(((Gate.Results.NegativePeakTOFSeconds+Gate.AbsoluteStartInSeconds-MyWaveform.StartInSeconds)*MyWaveform.SamplingRateHz));
					G.FillEllipse(new SolidBrush(GateColor),NegativePeakTimePixel-3,NegativePeakPixel-3, 6, 6);
				}
			}
			else if (Gate.PeakMode == ALPeakMode.FallingEdgeCrossing)
			{
				if (Gate.Results.FallingEdgeFound==true)
				{
					decimal GateResultSample = (Gate.Results.FallingEdgeTOFSeconds+Gate.AbsoluteStartInSeconds-MyWaveform.StartInSeconds)*MyWaveform.SamplingRateHz;
					Point[] Points = new Point[2];
					Points[0] = GetWaveformPoint(GateResultSample - 1); //need to confirm this, only off by 1?
					Points[1] = GetWaveformPoint(GateResultSample);
					G.DrawLine(new Pen(new SolidBrush(GateColor),_wfPenWidth+1),Points[0],Points[1]);
				}
			}
			else if (Gate.PeakMode == ALPeakMode.RisingEdgeCrossing)
			{
				if (Gate.Results.RisingEdgeFound==true)
				{
					decimal GateResultSample = (Gate.Results.RisingEdgeTOFSeconds+Gate.AbsoluteStartInSeconds-MyWaveform.StartInSeconds)*MyWaveform.SamplingRateHz;
					Point[] Points = new Point[2];
					Points[0] = GetWaveformPoint(GateResultSample - 1); //need to confirm this, only off by 1?
					Points[1] = GetWaveformPoint(GateResultSample);
					G.DrawLine(new Pen(new SolidBrush(GateColor),_wfPenWidth+1),Points[0],Points[1]);
				}
			}
		}
		
		/// <summary>
		/// Draws the gate named "Absolute" as a band over the X label strip. Its threshold is set
		/// to the scope minimum, which with limits symmetric about zero places the line at the plot
		/// bottom, and the band is filled from there to the control bottom. The gate must exist in
		/// the tree.
		/// </summary>
		protected void DrawAbsoluteGate(Graphics G)
		{
			if (this.MyGateTree != null)
			{
				ALGate Gate = this.MyGateTree.GetGate("Absolute");
				Color GateColor = Gate.GateColor;
				// This writes to the gate object in the tree, not to a copy.
				Gate.ThresholdVoltage = this.ScopeMinimumVoltage;

				Point[] Points = ComputeGatePoints(Gate,false);
                
				G.DrawLine(new Pen(new SolidBrush(GateColor),1),Points[0],Points[1]);
				G.FillRectangle(new SolidBrush(GateColor),Points[0].X,Points[0].Y,Points[1].X-Points[0].X,this.Height-Points[0].Y);
			}

		}

		/// <summary>
		/// Draws the gate named "Waveform" as a half-transparent band one label-strip high. A
		/// threshold of 0 puts its centre at half the plot height, and the offset of half the strip
		/// height centres the band there.
		/// </summary>
		protected void DrawFollowingWaveformGate(Graphics G)
		{
			if (this.MyGateTree != null)
			{
				ALGate Gate = this.MyGateTree.GetGate("Waveform");
				
				if (Gate!=null)
				{
					Color GateColor = Color.FromArgb(127,Gate.GateColor.R,Gate.GateColor.G,Gate.GateColor.B);//put above X Scale

					Gate.ThresholdVoltage = 0;
					Point[] Points =  ComputeGatePoints(Gate,false);
					int YOffset = GetXLabelHeight()/2;//not sure why it is needed but so be it
					G.FillRectangle(new SolidBrush(GateColor),Points[0].X,Points[0].Y-YOffset,Points[1].X-Points[0].X,GetXLabelHeight());
				}
			}	
		}

		/// <summary>
		/// Draws every gate except Absolute and Waveform, which the X scale draws. The selected
		/// gate is drawn in a second pass so it stays on top while being dragged over others.
		/// </summary>
		protected void DrawGates(Graphics G)
		{
			if (MyGateTree == null)
				return;
            
			string[] GateNames = MyGateTree.GetAllGateNames();

			for (int i = 0; i < GateNames.Length;i++)
			{
				if (GateNames[i] != "Absolute" && GateNames[i] != "Waveform"
					&& GateNames[i] != MyGateTree.SelectedGateName)
				{
					ALGateTreeNode Node = MyGateTree.GetGateTreeNode(GateNames[i]);
					DrawGate(GateNames[i],Node,Node.Color,G);
					DrawGateResults(GateNames[i],Node, Node.Color,G);
				}
			}

			//make sure that the selected gate is always drawn last so that when one gate
			//is being moved over another it shows up
			for (int i = 0; i < GateNames.Length;i++)
			{
				if (GateNames[i] == MyGateTree.SelectedGateName && GateNames[i] != "Absolute" && GateNames[i] != "Waveform")
				{
					ALGateTreeNode Node = MyGateTree.GetGateTreeNode(GateNames[i]);
					DrawGate(GateNames[i],Node,Node.Color,G);
					DrawGateResults(GateNames[i],Node, Node.Color,G);
				}
			}
		}
		#endregion

		public Font XScaleFont
		{
			get{return _XScaleFont;}
			set {_XScaleFont = value;}
		}
		public Font YScaleFont
		{
			get{return _YScaleFont;}
			set {_YScaleFont = value;}
		}

		#region Drawing Hot Spots
		/// <summary>
		/// Outlines only the visible hot spots of the selected gate, and only in Gates mode; the
		/// two ThresholdMove spots are created not visible and are never outlined.
		/// </summary>
		protected void DrawHotSpots(Graphics G)
		{
			if (MyMouseMode == ALScopeMouseMode.Gates)
			{
				//hack to get rid of gates for standard measurement cursors
				foreach(ALHotSpot Spot in MyHotSpots.HotSpots)
				{
					if (Spot.DrawRegion && MyGateTree.GetGate(Spot.Tag) == MyGateTree.SelectedGate && MyMouseMode == ALScopeMouseMode.Gates)
					{
						G.DrawRectangle(Pens.LightGray,Spot.HotSpotArea.X,Spot.HotSpotArea.Y,Spot.HotSpotArea.Width,Spot.HotSpotArea.Height);
						G.DrawLine(Pens.LightGray,Spot.HotSpotArea.X-1,Spot.HotSpotArea.Y,Spot.HotSpotArea.X+1,Spot.HotSpotArea.Y);
					}
				}
			}
		}

		/// <summary>
		/// Threshold handle at the midpoint of the gate line.
		/// </summary>
		protected Rectangle ComputeThresholdHotSpot(ALGate Gate)
		{
			Point[] Points = this.ComputeGatePoints(Gate,false);
			Point CenterPoint = new Point((Points[0].X+Points[1].X)/2,(Points[0].Y+Points[1].Y)/2);

			return new Rectangle(CenterPoint-HotSpotSubtractSize,HotSpotSize);
		}

		/// <summary>
		/// Move handle at the gate start. For Absolute it stretches from the threshold row to the
		/// control bottom; for Waveform it spans the band height plus 3 pixels above and below.
		/// </summary>
		protected Rectangle ComputeMoveHotSpot(ALGate Gate)
		{
			Point[] Points = this.ComputeGatePoints(Gate,false);
			//if the gate is present on the screen, actually resize it to between the graph and the bottom of the control
			//for better pre/post pulses and a better looking move hotspot
			//also have move hotspot actually move the threshold, but have the threshold resize be a subset of the move hotspot so if you click on the top of the
			//move hotspot it will change the position of the gate and not the threshold
			if (Gate.GateName == "Absolute" || Gate.GateName == "Waveform")
			{
				if (Gate.GateName == "Absolute")
				{
					Point P1 = Points[0]-HotSpotSubtractSize;
					Size P2= HotSpotSize;
					P2.Height = Height-P1.Y;
					return new Rectangle(P1,P2);
				}
				else
				{
					Point P1 = Points[0]-HotSpotSubtractSize;
					P1.Y =  P1.Y - GetXLabelHeight()/2;
					Size P2= HotSpotSize;
					P2.Height = GetXLabelHeight()+this.HotSpotSubtractSize.Height*2;
					return new Rectangle(P1,P2);
				}
			}
			else
				return new Rectangle(Points[0]-HotSpotSubtractSize,HotSpotSize);
		}
		/// <summary>
		/// Fills the gap on the gate line between the move and threshold handles. Example: a gate
		/// from (100,200) to (300,200) has a move rectangle ending at x 103 and a threshold
		/// rectangle starting at x 197, giving a 94 by 6 strip at (103,197).
		/// </summary>
		protected Rectangle ComputeThresholdMoveHotSpot1(ALGate Gate)
		{
			Rectangle t1 = ComputeMoveHotSpot(Gate);
			Rectangle t2 = ComputeThresholdHotSpot(Gate);
			Point U1 = new Point(t1.Right,t1.Top);
			Point U2 = new Point(t2.Left,t2.Bottom);

			Rectangle MoveThresholdHotSpot = new Rectangle(U1,new Size(U2.X-U1.X,U2.Y-U1.Y));
			return MoveThresholdHotSpot;
		}

		/// <summary>
		/// Same gap rectangle between the threshold handle and the resize handle.
		/// </summary>
		protected Rectangle ComputeThresholdMoveHotSpot2(ALGate Gate)
		{
			Rectangle t1 = ComputeThresholdHotSpot(Gate);
			Rectangle t2 = ComputeResizeHotSpot(Gate);
			Point U1 = new Point(t1.Right,t1.Top);
			Point U2 = new Point(t2.Left,t2.Bottom);

			Rectangle MoveThresholdHotSpot = new Rectangle(U1,new Size(U2.X-U1.X,U2.Y-U1.Y));
			return MoveThresholdHotSpot;
		}

		/// <summary>
		/// Resize handle at the gate end, with the same special shapes for Absolute and Waveform as
		/// the move handle.
		/// </summary>
		protected Rectangle ComputeResizeHotSpot(ALGate Gate)
		{
			Point[] Points = this.ComputeGatePoints(Gate,false);
			if (Gate.GateName == "Absolute" || Gate.GateName == "Waveform")
			{
				if (Gate.GateName == "Absolute")
				{
					Point P1 = Points[1]-HotSpotSubtractSize;
					Size P2= HotSpotSize;
					P2.Height = Height-P1.Y;
					return new Rectangle(P1,P2);
				}
				else
				{
					Point P1 = Points[1]-HotSpotSubtractSize;
					P1.Y =  P1.Y - GetXLabelHeight()/2;
					Size P2= HotSpotSize;
					P2.Height = GetXLabelHeight()+this.HotSpotSubtractSize.Height*2;
					return new Rectangle(P1,P2);
				}
			}
			else
				return new Rectangle(Points[1]-HotSpotSubtractSize,HotSpotSize);
		}

		/// <summary>
		/// Rebuilds every gate hot spot from current geometry: threshold, move, two threshold-move
		/// gaps and resize for normal gates, move and resize only for Absolute and Waveform. The
		/// selected gate's spots are brought to the front. Nothing is cleared or rebuilt without a
		/// gate tree and spectrum.
		/// </summary>
		protected void SetupGateHotSpots()
		{
			if (MyGateTree == null || MyWaveform == null)
				return;

			MyHotSpots.Clear();
			string[] GateNames = MyGateTree.GetAllGateNames();
			for (int i = 0; i < GateNames.Length; i++)
			{
				ALGate Gate = MyGateTree.GetGate(GateNames[i]);
				if (GateNames[i] != "Absolute" && GateNames[i] != "Waveform")
				{
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"Threshold",MyGateTree.GetGate(GateNames[i]),ComputeThresholdHotSpot(Gate),Cursors.SizeNS,true));
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"Move",MyGateTree.GetGate(GateNames[i]),ComputeMoveHotSpot(Gate),Cursors.SizeAll,true));
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"ThresholdMove",MyGateTree.GetGate(GateNames[i]),ComputeThresholdMoveHotSpot1(Gate),Cursors.SizeAll,false));
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"ThresholdMove",MyGateTree.GetGate(GateNames[i]),ComputeThresholdMoveHotSpot2(Gate),Cursors.SizeAll,false));
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"Resize",MyGateTree.GetGate(GateNames[i]),ComputeResizeHotSpot(Gate),Cursors.SizeWE,true));
				}
				else//has no threshold
				{
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"Move",MyGateTree.GetGate(GateNames[i]),ComputeMoveHotSpot(Gate),Cursors.SizeAll,true));
					MyHotSpots.AddHotSpot(GateNames[i],new ALHotSpot(GateNames[i],"Resize",MyGateTree.GetGate(GateNames[i]),ComputeResizeHotSpot(Gate),Cursors.SizeWE,true));
				}
			}
			MyHotSpots.BringToFront(MyGateTree.SelectedGateName);
		}

		/// <summary>
		/// Added after the gate hot spots when cursors are shown. Their tags contain "Cursor",
		/// which MouseDown uses to tell them from gates, and they carry no gate object.
		/// </summary>
		protected void SetupCursorHotSpots()
		{
			if (this.ShowMeasurementCursors == true)
			{
				MyHotSpots.AddHotSpot("XCursorLeft",new ALHotSpot("XCursorLeft","Move",null,ComputeXCursorLeftHotSpot(),Cursors.SizeWE,true));						
				MyHotSpots.AddHotSpot("XCursorRight",new ALHotSpot("XCursorRight","Move",null,ComputeXCursorRightHotSpot(),Cursors.SizeWE,true));
				MyHotSpots.AddHotSpot("YCursorTop",new ALHotSpot("YCursorTop","Move",null,ComputeYCursorTopHotSpot(),Cursors.SizeNS,true));						
				MyHotSpots.AddHotSpot("YCursorBottom",new ALHotSpot("YCursorBottom","Move",null,ComputeYCursorBottomHotSpot(),Cursors.SizeNS,true));
				
			}

		}
		#endregion


		#region IConfig Members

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
		/// Writes a root element named by ConfigNodeName holding a Settings node, then the gate
		/// tree and spectrum XML when present, inserted raw. Colours are stored as ARGB integers.
		/// </summary>
		public string ToXML()
		{
			StringWriter SW = new StringWriter();
			XmlTextWriter XTW = new XmlTextWriter(SW);

			XTW.Formatting = Formatting.Indented;
			XTW.Indentation = 1;
			XTW.IndentChar = '\t';
			XTW.WriteStartElement(MyConfigNodeName);


			Config  SettingsNode = new Config("<Settings/>");

			//Write each property to the settings node (each item needs to be converted to string first)
			SettingsNode["XLabelHeight"] = MyXLabelHeight.ToString();
			SettingsNode["XLabelsEnabled"] = MyXLabelsEnabled.ToString();
			SettingsNode["YLabelWidth"] = MyYLabelWidth.ToString();
			SettingsNode["YLabelsEnabled"] = MyYLabelsEnabled.ToString();
			SettingsNode["StaticUpdatesEnabled"] = MyStaticUpdatesEnabled.ToString();
			SettingsNode["DataPointsEnabled"] = MyDataPointsEnabled.ToString();
			SettingsNode["ShowGridlines"] = MyShowGridlines.ToString();
			SettingsNode["ShowSamples"] = MyShowSamples.ToString();
			SettingsNode["VariableScales"] = MyVariableScales.ToString();
			SettingsNode["ScopeDisplayStartFrequencyInHz"] = MyScopeDisplayStartFrequencyInHz.ToString();
			SettingsNode["ScopeDisplayLengthInSeconds"] = MyScopeDisplayLengthInSeconds.ToString();
			SettingsNode["ScopeMaximumVoltage"] = MyScopeMaximumVoltage.ToString();
			SettingsNode["ScopeMinimumVoltage"] = MyScopeMinimumVoltage.ToString();
			SettingsNode["MouseMode"] = MyMouseMode.ToString();
			SettingsNode["ScopeMode"] = MyScopeMode.ToString();
			SettingsNode["ScopeBackgroundColorArgb"] = MyScopeBackgroundColor.ToArgb().ToString();
			SettingsNode["DataColorArgb"] = MyDataColor.ToArgb().ToString();
			SettingsNode["GridlineColorArgb"] = MyGridlineColor.ToArgb().ToString();
			SettingsNode["ScalesBackgroundColorArgb"] = MyScalesBackgroundColor.ToArgb().ToString();
			SettingsNode["LabelsColorArgb"] = MyLabelsColor.ToArgb().ToString();
			SettingsNode["DataPointColorArgb"] = MyDataPointColor.ToArgb().ToString();
			SettingsNode["FFTStartInSeconds"] = this.FFTStartInSeconds.ToString();
			SettingsNode["FFTLengthInSeconds"] = this.FFTLengthInSeconds.ToString();
			SettingsNode["ShowFFTAsRegion"] = ShowFFTAsRegion.ToString();


			XTW.WriteRaw(SettingsNode.ToXML());

			if (MyGateTree != null)
			{
				XTW.WriteRaw(MyGateTree.ToXML());
			}
			if (MyWaveform != null)
			{
				XTW.WriteRaw(MyWaveform.ToXML());
			}

			XTW.WriteEndElement();
			XTW.Flush();

			return (SW.ToString());
		}

		/// <summary>
		/// Required keys are parsed without fallback, so a missing or malformed one throws. The FFT
		/// keys and ShowFFTAsRegion get defaults, so settings without them still load. Fields are
		/// assigned directly, so menu checks, cursor and layout are not updated here.
		/// </summary>
		protected void ReadSettingsXML(string XMLText)
		{
			Config SettingsNode  = new Config(XMLText);

			MyXLabelHeight = Int32.Parse(SettingsNode["XLabelHeight"]);
			MyXLabelsEnabled = Boolean.Parse(SettingsNode["XLabelsEnabled"]);
			MyYLabelWidth = Int32.Parse(SettingsNode["YLabelWidth"]);
			MyYLabelsEnabled = Boolean.Parse(SettingsNode["YLabelsEnabled"]);
			MyStaticUpdatesEnabled  =Boolean.Parse(SettingsNode["StaticUpdatesEnabled"]);
			MyDataPointsEnabled = Boolean.Parse(SettingsNode["DataPointsEnabled"]);
			MyShowGridlines = Boolean.Parse(SettingsNode["ShowGridlines"]);
			MyShowSamples = Boolean.Parse(SettingsNode["ShowSamples"]);
			MyVariableScales = Boolean.Parse(SettingsNode["VariableScales"]);
			MyScopeDisplayStartFrequencyInHz = Decimal.Parse(SettingsNode["ScopeDisplayStartFrequencyInHz"]);
			MyScopeDisplayLengthInSeconds = Decimal.Parse(SettingsNode["ScopeDisplayLengthInSeconds"]);
			MyScopeMaximumVoltage = Decimal.Parse(SettingsNode["ScopeMaximumVoltage"]);
			MyScopeMinimumVoltage =Decimal.Parse(SettingsNode["ScopeMinimumVoltage"]);
			MyMouseMode = (ALScopeMouseMode)Enum.Parse(typeof(ALScopeMouseMode),SettingsNode["MouseMode"]);
			MyScopeMode = (ALWaveformDisplayMode)Enum.Parse(typeof(ALWaveformDisplayMode),SettingsNode["ScopeMode"]);
			MyScopeBackgroundColor = Color.FromArgb(Int32.Parse(SettingsNode["ScopeBackgroundColorArgb"]));
			MyDataColor = Color.FromArgb(Int32.Parse(SettingsNode["DataColorArgb"]));
			MyGridlineColor = Color.FromArgb(Int32.Parse(SettingsNode["GridlineColorArgb"]));
			MyScalesBackgroundColor = Color.FromArgb(Int32.Parse(SettingsNode["ScalesBackgroundColorArgb"]));
			MyLabelsColor = Color.FromArgb(Int32.Parse(SettingsNode["LabelsColorArgb"]));
			MyDataPointColor = Color.FromArgb(Int32.Parse(SettingsNode["DataPointColorArgb"]));
			try
			{
				this.FFTStartInSeconds = Decimal.Parse(SettingsNode["FFTStartInSeconds"]);
				this.FFTLengthInSeconds = Decimal.Parse(SettingsNode["FFTLengthInSeconds"]);
			}
			catch
			{
				this.FFTStartInSeconds = 0.0m;
				this.FFTLengthInSeconds = 0.000001m;
			}

			try
			{
				this.ShowFFTAsRegion = Boolean.Parse(SettingsNode["ShowFFTAsRegion"]);
			}
			catch
			{
				ShowFFTAsRegion = true;
			}
		}

		/// <summary>
		/// Reads the root name into ConfigNodeName, then walks its children: ReadOuterXml consumes
		/// a known element and Read skips any other. External resolution is turned off. The
		/// spectrum is assigned to the field directly, so the setter's voltage-range copy and
		/// redraw do not run and MyWaveformForFFT is not restored.
		/// </summary>
		public void FromXML(string XMLText)
		{
			StringReader SR = new StringReader(XMLText);
			XmlTextReader XTR = new XmlTextReader(SR);
			XTR.XmlResolver = null;
			XTR.WhitespaceHandling = WhitespaceHandling.None;

			if (!XTR.Read())
				return;

			ConfigNodeName = XTR.Name;
			XTR.Read();

			while (!XTR.EOF)
			{
				if (XTR.Name == "Settings")
					ReadSettingsXML(XTR.ReadOuterXml());
				else if (XTR.Name == "ALGateTree")
				{
					ALGateTree loaded = new ALGateTree();
					loaded.FromXML(XTR.ReadOuterXml());
					// Assigned through the property so the modified handler is moved and
					// NewGateTreeSelected fires.
					GateTree = loaded;
				}
				else if (XTR.Name == "ALWaveform")	
				{
					MyWaveform = new ALFFTWaveform(XTR.ReadOuterXml());
				}
				else
				{
					XTR.Read();
				}
			}

			RedrawData();
		}

		#endregion

		protected void MyGateTree_GateTreeGateModified()
		{
			RedrawData();
		}

		protected void mnuMeasurement_Click(object sender, System.EventArgs e)
		{
			// Toggles the check mark, then shows or hides the cursors to match it.
			this.mnuMeasurement.Checked = !mnuMeasurement.Checked;
			this.ShowMeasurementCursors = this.mnuMeasurement.Checked;
		}

		protected void mnuMagnitude_Click(object sender, System.EventArgs e)
		{
			SelectMagnitude();
		}

		protected void mnuReal_Click(object sender, System.EventArgs e)
		{
			SelectReal();
		}

		protected void mnuImaginary_Click(object sender, System.EventArgs e)
		{
			SelectImaginary();
		}

		protected void mnuPhase_Click(object sender, System.EventArgs e)
		{
			SelectPhase();
		}

		protected void mnuPower_Click(object sender, System.EventArgs e)
		{
			SelectPower();
	
		}

		protected void mnuSet3dBDown_Click(object sender, System.EventArgs e)
		{
			// Turns on the measurement cursors first so the placed cursors are visible.
			if (this.mnuMeasurement.Checked == false)
				this.mnuMeasurement_Click(sender,e);

			Set3dB();
		}

		protected void mnuSet6dBDown_Click(object sender, System.EventArgs e)
		{
			if (this.mnuMeasurement.Checked == false)
				this.mnuMeasurement_Click(sender,e);

			Set6dB();
		}

		/// <summary>
		/// Each Select method keeps exactly one view item checked, shows the 3 dB and 6 dB items
		/// only for Magnitude and Power, and recomputes the spectrum; errors, such as having no FFT
		/// input yet, are swallowed.
		/// </summary>
		public void SelectReal()
		{
			mnuMagnitude.Checked = false;
			mnuReal.Checked = true;
			mnuImaginary.Checked = false;
			mnuPhase.Checked = false;
			mnuPower.Checked = false;
			mnuSet3dBDown.Visible = false;
			mnuSet6dBDown.Visible = false;
			try
			{
				PrepareFFTWaveform();
			}
			catch{}
		}

		public void SelectImaginary()
		{
			mnuMagnitude.Checked = false;
			mnuReal.Checked = false;
			mnuImaginary.Checked = true;
			mnuPhase.Checked = false;
			mnuPower.Checked = false;
			mnuSet3dBDown.Visible = false;
			mnuSet6dBDown.Visible = false;
			try
			{
				PrepareFFTWaveform();
			}
				catch{}
		}

		public void SelectPhase()
		{
			mnuMagnitude.Checked = false;
			mnuReal.Checked = false;
			mnuImaginary.Checked = false;
			mnuPhase.Checked = true;
			mnuPower.Checked = false;
			mnuSet3dBDown.Visible = false;
			mnuSet6dBDown.Visible = false;
			try
			{
				PrepareFFTWaveform();
			}
			catch{}
		}

		public void SelectPower()
		{
			mnuPower.Checked = true;
			mnuMagnitude.Checked = false;
			mnuReal.Checked = false;
			mnuImaginary.Checked = false;
			mnuPhase.Checked = false;
			mnuSet3dBDown.Visible = true;
			mnuSet6dBDown.Visible = true;
			try
			{
				PrepareFFTWaveform();
			}
			catch{}
		}
	

		public void SelectMagnitude()
		{
			mnuMagnitude.Checked = true;
			mnuReal.Checked = false;
			mnuImaginary.Checked = false;
			mnuPhase.Checked = false;
			mnuPower.Checked = false;
			mnuSet3dBDown.Visible = true;
			mnuSet6dBDown.Visible = true;
			try
			{
				PrepareFFTWaveform();
			}
			catch{}
		}

		/// <summary>
		/// Places the X cursors on the spectrum's 3 dB edges. The left offset passed is 0 because
		/// cursor positions are stored relative to the plot. It fires MeasurementCursorChanged but
		/// does not redraw.
		/// </summary>
		public void Set3dB()
		{
			if (MyWaveform == null)
				return;
			MyXMeasurementCursorLeft = (int)MyWaveform.ConvertXSample((long)StartSample,(long)LengthInSamples,0,ScopeDisplayWidth,false,(long)MyWaveform.Get3dBDownIndexLeft());
			MyXMeasurementCursorRight = (int)MyWaveform.ConvertXSample((long)StartSample,(long)LengthInSamples,0,ScopeDisplayWidth,false,(long)MyWaveform.Get3dBDownIndexRight());
			FireMeasurementCursorChanged();
		}

		public void Set6dB()
		{
			if (MyWaveform == null)
				return;
			MyXMeasurementCursorLeft = (int)MyWaveform.ConvertXSample((long)StartSample,(long)LengthInSamples,0,ScopeDisplayWidth,false,(long)MyWaveform.Get6dBDownIndexLeft());
			MyXMeasurementCursorRight = (int)MyWaveform.ConvertXSample((long)StartSample,(long)LengthInSamples,0,ScopeDisplayWidth,false,(long)MyWaveform.Get6dBDownIndexRight());
			FireMeasurementCursorChanged();
		}

		/// <summary>
		/// Toggles the region flag and the menu check together so they stay in step.
		/// </summary>
		private void mnuShowRegion_Click(object sender, System.EventArgs e)
		{
			if (mnuShowRegion.Checked)
			{
				ShowFFTRegion = false;
				mnuShowRegion.Checked = false;
			}
			else
			{
				ShowFFTRegion = true;
				mnuShowRegion.Checked = true;
			}
		}

	}
}
