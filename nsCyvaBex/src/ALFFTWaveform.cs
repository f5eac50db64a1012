/*
 * Holds one 16-bit sample array with its count range, voltage range, sampling rate and start
 * value, and maps it to screen pixels and back for drawing. 8-bit input is widened to 16 bits at
 * setup, so every later step works on shorts. The point builders call the X and Y mappers for each
 * sample, or, when the pixels are fewer than the samples, for min/max pairs per bin so that peaks
 * stay visible. The dB-down and peak methods scan the stored samples for the first maximum. ToXML
 * and FromXML write and read the scalar settings through Config and the samples as base64
 * big-endian bytes.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Drawing;



namespace nsCyvaBex
{
	/// <summary>
	/// ALFFTWaveform is the class for the waveform that will be displayed
	/// </summary>
	public class ALFFTWaveform : IXML
	{
		#region Data
		/// <summary>
		/// Samples as stored; for 8-bit input these are the shifted values, not the raw bytes.
		/// </summary>
		protected short[]	MyWaveformData;
		/// <summary>
		/// Count range that ConvertYSample maps onto SizeY pixels and that ConvertVoltage uses as
		/// the bit range; both limits come from the same setup call.
		/// </summary>
		protected int		MyMinValue;
		protected int		MyMaxValue;
		/// <summary>
		/// Voltage limits; ConvertYVoltage clamps to them, and ConvertVoltage scales by their span.
		/// </summary>
		protected decimal	MyMinVolts;
		protected decimal	MyMaxVolts;
		/// <summary>
		/// Serves as a time start through StartInSeconds and as an offset added or subtracted by
		/// the Absolute frequency conversions.
		/// </summary>
		protected decimal	MyWaveformStartInSeconds;
		protected decimal	MySamplingRateHz;
		/// <summary>
		/// When true, the dB-down searches use a fixed count offset derived from MyMindB instead of
		/// a log ratio; only the MindB constructor sets it.
		/// </summary>
		protected bool		MydBScale = false;
		protected double	MyMindB = 0.0;
		#endregion

		#region Properties
		public decimal StartInSeconds
		{
			get{return MyWaveformStartInSeconds;}
		}
		public decimal	MinVoltage
		{
			get{return MyMinVolts;}
		}
		public decimal	MaxVoltage
		{
			get{return MyMaxVolts;}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor to build a waveform from an xml string by calling FromXML
		/// </summary>
		/// <param name="XMLText">XML Version of the class</param>
		public ALFFTWaveform(string XMLText)
		{
			// Leaves the fields at their defaults if the text has no first node, because FromXML
			// returns early then.
			this.FromXML(XMLText);
		}
		/// <summary>
		/// A range of 10 gives limits of -5 and +5 volts, centred on zero.
		/// </summary>
		public ALFFTWaveform(sbyte[] NewData, decimal NewWaveformStartSeconds, decimal VoltageRange, decimal SamplingRateHz)
		{
			InitialWaveformSetup(	NewData,
									-128, 
									127, 
									SamplingRateHz, 
									-(VoltageRange/2), 
									(VoltageRange/2), 
									NewWaveformStartSeconds);
		}
		public ALFFTWaveform(short[] NewData, decimal NewWaveformStartSeconds, decimal VoltageRange, decimal SamplingRateHz)
		{
			InitialWaveformSetup(	NewData,
								-32768, 
								32767, 
								SamplingRateHz, 
								-(VoltageRange/2), 
								(VoltageRange/2), 
								NewWaveformStartSeconds);
		}
		/// <summary>
		/// The flag is set after setup, so the other fields match the plain short constructor and
		/// only the dB-down searches behave differently.
		/// </summary>
		public ALFFTWaveform(short[] NewData, decimal NewWaveformStartSeconds, decimal VoltageRange, decimal SamplingRateHz, double MindB)
		{
			InitialWaveformSetup(	NewData,
								-32768, 
								32767, 
								SamplingRateHz, 
								-(VoltageRange/2), 
								(VoltageRange/2), 
								NewWaveformStartSeconds);
			MyMindB = MindB;
			MydBScale = true;
		}
		public ALFFTWaveform(sbyte[] NewData, 
							int MinValue, 
							int MaxValue, 
							decimal SamplingRateHz, 
							decimal MinVolts, 
							decimal MaxVolts, 
							decimal NewWaveformStartInSeconds)
		{
			InitialWaveformSetup(	NewData, 
									MinValue, 
									MaxValue, 
									SamplingRateHz, 
									MinVolts, 
									MaxVolts, 
									NewWaveformStartInSeconds);

		}
		/// <summary>
		/// Each sample is shifted left by 8, so 1 becomes 256 and -128 becomes -32768; the limits
		/// get the same shift, which keeps the count-to-pixel ratio unchanged.
		/// </summary>
		public void InitialWaveformSetup(sbyte[] NewData, 
								int MinValue, 
								int MaxValue, 
								decimal SamplingRateHz, 
								decimal MinVolts, 
								decimal MaxVolts, 
								decimal NewWaveformStartInSeconds)
		{
			short[] NewWaveform = new short[NewData.Length];
			for(int Sample=0;Sample < NewData.Length; Sample++)
			{
				NewWaveform[Sample]=(short)(NewData[Sample]<<8);
			}
			MyWaveformData=NewWaveform;
			// With the usual -128 and 127 this gives -32768 and 32512, so the top of the scale is
			// 32512 and not 32767.
			MyMinValue=MinValue<<8;
			MyMaxValue=MaxValue<<8;
			MySamplingRateHz=SamplingRateHz;
			MyMinVolts=MinVolts;
			MyMaxVolts=MaxVolts;
			MyWaveformStartInSeconds=NewWaveformStartInSeconds;
		}
		public void InitialWaveformSetup(short[] NewData, 
								int MinValue, 
								int MaxValue, 
								decimal SamplingRateHz, 
								decimal MinVolts, 
								decimal MaxVolts, 
								decimal NewWaveformStartInSeconds)
		{
			// The caller's array is kept by reference, so later changes to it show in this
			// waveform.
			MyWaveformData=NewData;
			MyMinValue=MinValue;
			MyMaxValue=MaxValue;
			MySamplingRateHz=SamplingRateHz;
			MyMinVolts=MinVolts;
			MyMaxVolts=MaxVolts;
			MyWaveformStartInSeconds=NewWaveformStartInSeconds;
		}
		public ALFFTWaveform(short[] NewData, 
							int MinValue, 
							int MaxValue, 
							decimal SamplingRateHz, 
							decimal MinVolts, 
							decimal MaxVolts, 
							decimal WaveformStartInSeconds)
		{
			InitialWaveformSetup(	NewData, 
				MinValue, 
				MaxValue, 
				SamplingRateHz, 
				MinVolts, 
				MaxVolts, 
				WaveformStartInSeconds);
		}
		#endregion
		#region Public Methods

		public short[] WaveformData
		{
			get{return MyWaveformData;}
		}
		public decimal SamplingRateHz
		{
			get{return MySamplingRateHz;}
		}

		/// <summary>
		/// Inverse of ConvertXSample: turns a pixel column back into a fractional sample index
		/// within the domain that starts at FirstSample.
		/// </summary>
		public decimal ConvertXPixel(long FirstSample,
			long LengthInSamples,
			int StartX, 
			int SizeX, 
			bool InvertedX, 
			int Value)
		{
			long Sample = 0L; 


			//Calculate X
			if (InvertedX==false)
			{
				Sample = Value;
			}
			else
			{
				throw new Exception("Not implemented.");
			}

			// For 1001 samples over 101 pixels this is 1000/100 = 10 samples per pixel; pixel 60
			// with StartX 10 gives (60-10)*10 = sample 500.
			decimal SampleRange = ((decimal)LengthInSamples-1) / ((decimal)SizeX-1);

			return (((Sample - StartX) * SampleRange) + (decimal)FirstSample);
		}

		public decimal ConvertXSample(int StartX, 
			int SizeX, 
			bool InvertedX, 
			int Value)
		{
			// Maps over the whole stored waveform, from sample 0 to its last index.
			return ConvertXSample(0, (long)MyWaveformData.Length, StartX, SizeX, InvertedX, (long)Value);
		}

		public decimal ConvertXSample(long FirstSample, 
										long LengthInSamples, 
										int StartX, 
										int SizeX, 
										bool InvertedX, 
										long Value)
		{
			long Sample = 0L; 

			//Calculate X
			if (InvertedX==false)
			{
				Sample = Value;
			}
			else
			{
				throw new Exception("Not implemented.");
			}

			// For 1001 samples over 101 pixels this is 100/1000 = 0.1; sample 500 with FirstSample
			// 0 and StartX 10 gives 500*0.1+10 = pixel 60. A LengthInSamples of 1 makes the
			// divisor zero, and decimal division then throws.
			decimal PixelsPerSample = ((decimal)SizeX - 1) / ((decimal)LengthInSamples-1);

			return (Sample - (decimal)FirstSample) * PixelsPerSample + (decimal)StartX;
		}
		public decimal ConvertXSample(long FirstSample, 
			long LengthInSamples, 
			int StartX, 
			int SizeX, 
			bool InvertedX, 
			decimal Value)
		{
			// Same mapping for fractional sample positions, such as those from
			// ConvertFrequencyToSample or ConvertXPixel.
			decimal Sample = 0; 

			//Calculate X
			if (InvertedX==false)
			{
				Sample = Value;
			}
			else
			{
				throw new Exception("Not implemented.");
			}

			decimal PixelsPerSample = ((decimal)SizeX - 1) / ((decimal)LengthInSamples-1);

			return (Sample - (decimal)FirstSample) * PixelsPerSample + (decimal)StartX;
		}


		/// <summary>
		/// Linear map from the count range onto SizeY pixels starting at StartY; with the range
		/// -32768..32767 and SizeY 101, the value 0 lands about 50 pixels below StartY.
		/// </summary>
		protected decimal ConvertYSample(int StartY, 
			int SizeY, 
			bool InvertedY, 
			short Value)
		{
			int Sample;
			int SampleRange = MyMaxValue-MyMinValue;

			//Calculate Y
			if (InvertedY==false)
			{
				Sample=Value;
			}
			else
			{
				// Equals MyMaxValue + MyMinValue - Value, mirroring the value inside the range so
				// the minimum maps to the far pixel and the maximum to StartY.
				Sample=(SampleRange)-(Value-MyMinValue)+MyMinValue;
			}
			decimal PixelsPerSample=(decimal)(SizeY-1)/(SampleRange);

			decimal ReturnValue = ((Sample-MyMinValue)*PixelsPerSample)+StartY;
			return  ReturnValue;
		}

		/// <summary>
		/// Clamps the voltage into the stored limits before it is turned into counts.
		/// </summary>
		public decimal ConvertYVoltage(int StartY, 
			int SizeY, 
			bool InvertedY, 
			decimal Value)
		{
			if (Value > MyMaxVolts)
			{
				Value = MyMaxVolts;
			}
			else if (Value < MyMinVolts)
			{
				Value = MyMinVolts;
			}

			// The cast to short truncates the scaled count; the clamp before it keeps that count
			// inside the short range for a range centred on zero.
			return ConvertYSample(StartY, SizeY, InvertedY, (short)ConvertVoltage(Value));
		}

		/// <summary>
		/// Scales volts straight to counts through zero; MyMinVolts affects only the span, not an
		/// offset.
		/// </summary>
		protected decimal ConvertVoltage(decimal Value)
		{
			decimal BitRange = (decimal)(MyMaxValue-MyMinValue);
			decimal VoltRange = MyMaxVolts-MyMinVolts;
			decimal VoltsToBits = BitRange/VoltRange;
			// For 65535 counts over 2 volts this gives 32767.5 - 0.5 = 32767, so +1 V maps to
			// 32767 and -1 V to -32767.
			VoltsToBits -= .5m;
			return VoltsToBits * Value;
		}
		/// <summary>
		/// Convert a Frequency to a Frequency Sample
		/// </summary>
		/// <param name="FrequencyInHz">Frequency in Hertz to convert</param>
		/// <param name="Absolute">Take away the offset in case of a virtual 2nd FFT</param>
		/// <returns>Equivalent Sample</returns>
		public decimal ConvertFrequencyToSample(decimal FrequencyInHz, bool Absolute)
		{
			if(Absolute == true)
			{
				// Each sample spans half the sampling rate divided by the sample count; at 48000
				// Hz with 1024 samples that is 23.4375 Hz, so 1000 Hz becomes sample 42.67.
				return (FrequencyInHz + MyWaveformStartInSeconds) / (MySamplingRateHz / 2 / MyWaveformData.Length);
			}
			else
			{
				return FrequencyInHz / ((MySamplingRateHz / 2 / MyWaveformData.Length));
			}
		}

		/// <summary>
		/// Convert a Frequency Sample to a frequency
		/// </summary>
		/// <param name="SampleNumber">Sample number</param>
		/// <param name="Absolute">Take account of the start point in the case of a virtual 2nd FFT</param>
		/// <returns>Frequency in Hz</returns>
		public decimal ConvertSampleToFrequency(decimal SampleNumber, bool Absolute)
		{
			if(Absolute == true)
			{
				// Inverse of ConvertFrequencyToSample: sample 42.67 at 23.4375 Hz per sample gives
				// 1000 Hz, less the start value when Absolute is set.
				return SampleNumber * (MySamplingRateHz / 2 / MyWaveformData.Length) - MyWaveformStartInSeconds;
			}
			else
			{
				return SampleNumber * (MySamplingRateHz / 2 / MyWaveformData.Length);
			}
		}

		/// <summary>
		/// Returns interleaved min,max pairs, one pair per bin, where a sample's bin is its
		/// absolute index divided by BinSize.
		/// </summary>
		public int[] GetMinMaxBins(long FirstSample, long LengthInSamples, decimal BinSize)
		{
			int MinValue=Int32.MaxValue;
			int MaxValue=Int32.MinValue;
			ArrayList Bins = new ArrayList();
			short[] WaveformData = MyWaveformData;
			int BinCount=0;

			for(long Sample=FirstSample;Sample < FirstSample+LengthInSamples;Sample++)
			{
				decimal Bin=(decimal)(Sample / BinSize);
				if(WaveformData[Sample] < MinValue)
				{
					MinValue = WaveformData[Sample];
				}
				if(WaveformData[Sample] > MaxValue)
				{
					MaxValue = WaveformData[Sample];
				}
				// The sample that opens a new bin is counted in the closing pair and also seeds
				// the next one. With BinSize 2.5, sample 3 gives bin 1.2, so samples 0 to 3 close
				// bin 0. If the index skips several bins, only one pair is added, and a
				// FirstSample past bin 0 gives a first pair holding that sample alone.
				if((int)Bin>BinCount)
				{
					Bins.Add(MinValue);
					Bins.Add(MaxValue);
					MaxValue = WaveformData[Sample];
					MinValue = WaveformData[Sample];
					BinCount = (int)Bin;
				}
			}
			// The last open bin is always added, so at least one pair returns; if the loop never
			// runs, that pair is Int32.MaxValue, Int32.MinValue.
			Bins.Add(MinValue);
			Bins.Add(MaxValue);
			return (int[])Bins.ToArray(typeof(int));
		}		

		/// <summary>
		/// Get the Waveform Data Point represented by the sample or pixel passed in.  Uses minmax algorithm to preserve peak
		/// if in peak mode.  If a sample is passed in instead of pixel the sample is used to
		/// index into the waveform and a point on the screen is established from it.
		/// </summary>
		/// <param name="PointSample">The sample to map from in the waveform</param>
		/// <param name="FirstSample">Domain Start</param>
		/// <param name="LengthInSamples">Domain Length</param>
		/// <param name="StartX">X Start in Pixels</param>
		/// <param name="StartY">Y Start in Pixels</param>
		/// <param name="SizeX">X Range in Pixels</param>
		/// <param name="SizeY">Y Range in Pixels</param>
		/// <param name="InvertedX">Is X Inverted to be decreasing from left to right</param>
		/// <param name="InvertedY">Is Y Inverted to be decreasing from bottom to top</param>
		/// <param name="PeakPreserved">Can't see all the samples and are doing the peak preserve on this sample</param>
		/// <param name="SamplesPerBin">If Peak Preserved, how many samples per bin calculated from XSize and LengthInSamples</param>
		/// <returns>A point that represents the this X axis</returns>
		public Point GetWaveformPoint(long PointSample, 
			long FirstSample,
			long LengthInSamples,
			int StartX, 
			int StartY, 
			int SizeX, 
			int SizeY, 
			bool InvertedX, 
			bool InvertedY, 
			out bool PeakPreserved,
			out decimal SamplesPerBin)
		{			
			// Maps a single sample to a point with the same domain mapping as GetWaveformPoints.
			// The out flags report peak mode as that method would choose it, but the point itself
			// is never binned.
			PeakPreserved = false;
			SamplesPerBin = 1;
			if(SizeX < LengthInSamples)
			{
				PeakPreserved = true;
			}
			else
			{
				PeakPreserved = false;
			}
			short[] WaveformData = MyWaveformData;
			Point ReturnValue;
			long DataSize = LengthInSamples;
			
			//Cut length short if lines are off the waveform
			if(FirstSample < 0)
			{
				DataSize = DataSize + FirstSample;				
			}
			if(FirstSample + LengthInSamples > WaveformData.Length)
			{
				DataSize = DataSize + WaveformData.Length - (FirstSample + LengthInSamples);
			}
			long ActualFirstSample = Math.Max(FirstSample, 0);

			// A sample outside the stored array is drawn at count 0, at its X position.
			if(PointSample >= 0 && PointSample < WaveformData.Length)
			{
				ReturnValue = new Point(	(int)ConvertXSample(FirstSample, LengthInSamples, StartX, SizeX, InvertedX, PointSample),
					(int)ConvertYSample(StartY, SizeY, InvertedY, WaveformData[PointSample]));
			}
			else
			{
				ReturnValue = new Point(	(int)ConvertXSample(FirstSample, LengthInSamples, StartX, SizeX, InvertedX, PointSample),
					(int)ConvertYSample(StartY, SizeY, InvertedY, 0));
			}
			return ReturnValue;
		}

		public Point[] GetWaveformPoints(long FirstSample,
			long LengthInSamples,
			int StartX, 
			int StartY, 
			int SizeX, 
			int SizeY, 
			bool InvertedX, 
			bool InvertedY, 
			out bool PeakPreserved,
			out decimal SamplesPerBin)
		{			
			PeakPreserved = false;
			SamplesPerBin = 1;
			// Peak mode is chosen whenever the requested domain holds more samples than the plot
			// has pixels.
			if(SizeX < LengthInSamples)
			{
				PeakPreserved = true;
			}
			else
			{
				PeakPreserved = false;
			}
			short[] WaveformData = MyWaveformData;
			Point[] PointsToGraph = new Point[0];
			long DataSize = LengthInSamples;
			
			//Cut length short if lines are off the waveform
			if(FirstSample < 0)
			{
				// The domain is clipped to the stored data; FirstSample -10, length 100 and 50
				// stored samples give 90, then 90 + 50 - 90 = 50 samples starting at 0.
				DataSize = DataSize + FirstSample;				
			}
			if(FirstSample + LengthInSamples > WaveformData.Length)
			{
				DataSize = DataSize + WaveformData.Length - (FirstSample + LengthInSamples);
			}
			long ActualFirstSample = Math.Max(FirstSample, 0);

			//Calculate Points Required; PeakPreserving Required if Points > X Pixels
			if(!PeakPreserved)
			{
				if(DataSize > 0)
				{
					PointsToGraph = new Point[DataSize];
					// X uses the unclipped domain, so clipped samples keep the place they would
					// have had, and gaps stay blank.
					for(long Point=ActualFirstSample;Point < DataSize + ActualFirstSample;Point++)
					{
						short PointData = WaveformData[Point];
						PointsToGraph[Point-ActualFirstSample] = new Point((int)ConvertXSample(FirstSample, LengthInSamples, StartX, SizeX, InvertedX, Point), (int)ConvertYSample(StartY, SizeY, InvertedY, PointData));
					}
				}
			}
			else
			{
				// A fractional bin size is kept, e.g. 1000 samples over 300 pixels gives 3.333
				// samples per bin, so bins hold 3 or 4 samples.
				decimal BinSize = (decimal)LengthInSamples / (decimal)SizeX;
				int[] MinMaxBins = GetMinMaxBins(ActualFirstSample, DataSize, BinSize);

				PointsToGraph = new Point[MinMaxBins.Length];
				for(int Point=0;Point < MinMaxBins.Length/2;Point++)
				{
					// Both points of a pair share one X, so each bin draws as a vertical
					// min-to-max line, one pixel per bin from StartX.
					if(FirstSample > 0)
					{
						PointsToGraph[Point*2] = new Point(
							Point + StartX, 
							(int)ConvertYSample(StartY, SizeY, InvertedY, (short)MinMaxBins[Point*2]));
						PointsToGraph[Point*2+1] = new Point(
							Point + StartX, 
							(int)ConvertYSample(StartY, SizeY, InvertedY, (short)MinMaxBins[Point*2 + 1]));
					}
					else
					{
						// For a domain starting at or before 0, the pixels are shifted right by
						// the bins that fall before sample 0; FirstSample -10 with BinSize 2 moves
						// them 5 pixels.
						PointsToGraph[Point*2] = new Point((int)(Point + StartX - (FirstSample/BinSize)), 
							(int)ConvertYSample(StartY, SizeY, InvertedY, (short)MinMaxBins[Point*2]));
						PointsToGraph[Point*2+1] = new Point((int)(Point + StartX - (FirstSample/BinSize)), 
							(int)ConvertYSample(StartY, SizeY, InvertedY, (short)MinMaxBins[Point*2 + 1]));
					}
				}
			}
			return PointsToGraph;
		}

		/// <summary>
		/// Plots the whole waveform over SizeX pixels, one point per sample when they fit,
		/// otherwise min/max pairs per bin; SamplesPerBin reports the bin width in the binned case.
		/// </summary>
		public Point[] GetFullWaveformPoints(int StartX, 
			int StartY, 
			int SizeX, 
			int SizeY, 
			bool InvertedX, 
			bool InvertedY, 
			out bool PeakPreserved,
			out decimal SamplesPerBin)
		{
			SamplesPerBin = 1;
			PeakPreserved = false;
			if(SizeX < MyWaveformData.Length)
			{
				PeakPreserved = true;
			}
			else
			{
				PeakPreserved = false;
			}
			Point[] PointsToGraph=null;
			short[] WaveformData = MyWaveformData;

			if(!PeakPreserved)
			{
				PointsToGraph=new Point[MyWaveformData.Length];
				for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
				{
					PointsToGraph[Sample]=new Point((int)ConvertXSample(StartX, SizeX, InvertedX, Sample),(int)ConvertYSample(StartY, SizeY, InvertedY, WaveformData[Sample]));
				}
			}
			else
			{
				// Holds SizeX-1 bins of two points each; a pair is written only when the next bin
				// starts, so the last open bin adds nothing.
				PointsToGraph=new Point[(SizeX-1)*2];
				decimal BinSamples = (decimal)MyWaveformData.Length / (decimal)SizeX;
				SamplesPerBin=BinSamples;
				int CurrentBin=0;
				short MaxPoint=-32768, MinPoint=32767;
				for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
				{
					// With 1000 samples over 100 pixels each bin holds 10 samples; sample 10 gives
					// bin 1 and closes bin 0.
					decimal Bin = (decimal)Sample / (decimal)BinSamples;
					if(WaveformData[Sample] > MaxPoint)
					{
						MaxPoint = WaveformData[Sample];
					}
					if(WaveformData[Sample] < MinPoint)
					{
						MinPoint = WaveformData[Sample];
					}
					if((int)Bin > CurrentBin)
					{
						// Both points take the X of the sample that opened the next bin, so the
						// pair draws a vertical line at that pixel.
						PointsToGraph[CurrentBin*2]=new Point((int)ConvertXSample(StartX, SizeX, InvertedX, Sample),(int)ConvertYSample(StartY, SizeY, InvertedY, MinPoint));
						PointsToGraph[CurrentBin*2+1]=new Point((int)ConvertXSample(StartX, SizeX, InvertedX, Sample),(int)ConvertYSample(StartY, SizeY, InvertedY, MaxPoint));
						MaxPoint=WaveformData[Sample];
						MinPoint=WaveformData[Sample];
						CurrentBin = (int)Bin;
					}
				}
			}
			return PointsToGraph;			
		}
		/// <summary>
		/// Walks left from the first maximum and returns the first index at least 3 dB below it.
		/// </summary>
		public int Get3dBDownIndexLeft()
		{
			double MaxPoint=-0x8000;
			int MaxPointIndex = -1;

			for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
			{
				if(MyWaveformData[Sample] > MaxPoint)
				{
					MaxPoint=MyWaveformData[Sample];
					MaxPointIndex = Sample;
				}
			}
			// An empty array, or one with every sample at -32768, returns 0.
			if(MaxPoint == -0x8000) return 0;
			if(MydBScale == false)
			{
				// Samples are offset by 32768 so they are all non-negative before the ratio is
				// taken; the peak 32767 becomes 65535.
				MaxPoint -= (double)-0x8000;
				int Sample2;
				for(Sample2 = MaxPointIndex-1; Sample2 >= 0; Sample2--)
				{
					double Volts=MyWaveformData[Sample2] - (double)-0x8000;
					// An offset sample of 45000 against 65535 gives 20*log10(0.687) = -3.27 dB,
					// which stops the walk. An offset of 0 gives Math.Log10 of 0, negative
					// infinity, which also stops it.
					double Val = 20.0 * Math.Log10(Volts / MaxPoint);

					if(Val <= -3.0)
					{
						break;
					}
				}
				// Returns -1 when no sample to the left drops far enough.
				return Sample2;
			}
			else
			{
				// Treats the full 65535-count span as MyMindB decibels; with MyMindB -100 the
				// threshold is the peak minus 1966.05 counts.
				double MinPoint=MaxPoint+(65535/MyMindB*3);
				int Sample2;
				for(Sample2 = MaxPointIndex-1; Sample2 >= 0; Sample2--)
				{
					if(MyWaveformData[Sample2] < MinPoint)
					{
						break;
					}
				}
				return Sample2;
			}
		}

		/// <summary>
		/// Mirror of Get3dBDownIndexLeft that walks right from the first maximum.
		/// </summary>
		public int Get3dBDownIndexRight()
		{
			double MaxPoint=-0x8000;
			int MaxPointIndex = -1;

			for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
			{
				if(MyWaveformData[Sample] > MaxPoint)
				{
					MaxPoint=MyWaveformData[Sample];
					MaxPointIndex = Sample;
				}
			}
			if(MaxPoint == -0x8000) return 0;
			if(MydBScale == false)
			{
				MaxPoint -= (double)-0x8000;
				int Sample2;
				for(Sample2 = MaxPointIndex+1; Sample2 < MyWaveformData.Length; Sample2++)
				{
					double Volts=MyWaveformData[Sample2] - (double)-0x8000;
					// A zero offset sample stops the walk here, before the log is taken.
					if(Volts == 0) break;
					double Val = 20.0 * Math.Log10(Volts / MaxPoint);

					if(Val <= -3.0)
					{
						break;
					}
				}
				// Returns the array length when no sample to the right drops far enough.
				return Sample2;
			}
			else
			{
				double MinPoint=MaxPoint+(65535/MyMindB*3);
				int Sample2;
				for(Sample2 = MaxPointIndex+1; Sample2 < MyWaveformData.Length; Sample2++)
				{
					if(MyWaveformData[Sample2] < MinPoint)
					{
						break;
					}
				}
				return Sample2;
			}
		}

		/// <summary>
		/// Same search as Get3dBDownIndexLeft with a 6 dB threshold.
		/// </summary>
		public int Get6dBDownIndexLeft()
		{
			double MaxPoint=-0x8000;
			int MaxPointIndex = -1;

			for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
			{
				if(MyWaveformData[Sample] > MaxPoint)
				{
					MaxPoint=MyWaveformData[Sample];
					MaxPointIndex = Sample;
				}
			}
			if(MaxPoint == -0x8000) return 0;

			if(MydBScale == false)
			{
				MaxPoint -= (double)-0x8000;
				int Sample2;
				for(Sample2 = MaxPointIndex-1; Sample2 >= 0; Sample2--)
				{
					double Volts=MyWaveformData[Sample2] - (double)-0x8000;
					double Val = 20.0 * Math.Log10(Volts / MaxPoint);

					if(Val <= -6.0)
					{
						break;
					}
				}
				return Sample2;
			}
			else
			{
				// Twice the 3 dB offset; with MyMindB -100 the threshold is the peak minus 3932.1
				// counts.
				double MinPoint=MaxPoint+(65535/MyMindB*6);
				int Sample2;
				for(Sample2 = MaxPointIndex-1; Sample2 >= 0; Sample2--)
				{
					if(MyWaveformData[Sample2] < MinPoint)
					{
						break;
					}
				}
				return Sample2;
			}
		}

		/// <summary>
		/// Same search as Get3dBDownIndexRight with a 6 dB threshold.
		/// </summary>
		public int Get6dBDownIndexRight()
		{
			double MaxPoint=-0x8000;
			int MaxPointIndex = -1;

			for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
			{
				if(MyWaveformData[Sample] > MaxPoint)
				{
					MaxPoint=MyWaveformData[Sample];
					MaxPointIndex = Sample;
				}
			}
			if(MaxPoint == -0x8000) return 0;
			if(MydBScale == false)
			{
				MaxPoint -= (double)-0x8000;
				int Sample2;
				for(Sample2 = MaxPointIndex+1; Sample2 < MyWaveformData.Length; Sample2++)
				{
					double Volts=MyWaveformData[Sample2]-(double)-0x8000;
					if(Volts == 0) break;
					double Val = 20.0 * Math.Log10(Volts / MaxPoint);

					if(Val <= -6.0)
					{
						break;
					}
				}
				return Sample2;
			}
			else
			{
				double MinPoint=MaxPoint+(65535/MyMindB*6);
				int Sample2;
				for(Sample2 = MaxPointIndex+1; Sample2 < MyWaveformData.Length; Sample2++)
				{
					if(MyWaveformData[Sample2] < MinPoint)
					{
						break;
					}
				}
				return Sample2;
			}
		}

		/// <summary>
		/// The strict comparison keeps the earliest index of a repeated maximum. A result of 0
		/// means either a peak at 0 or no sample above -32768.
		/// </summary>
		public int GetPeakIndex()
		{
			double MaxPoint=-0x8000;
			int MaxPointIndex = -1;

			for(int Sample=0;Sample < MyWaveformData.Length; Sample++)
			{
				if(MyWaveformData[Sample] > MaxPoint)
				{
					MaxPoint=MyWaveformData[Sample];
					MaxPointIndex = Sample;
				}
			}
			if(MaxPoint == -0x8000) return 0;
			return MaxPointIndex;
		}

		#endregion

		#region Interface

		/// <summary>
		/// Convert current class to XML
		/// </summary>
		/// <returns>string XML respresentation</returns>
		public string ToXML()
		{
			// Writes a root element named ConfigNodeName holding a Settings block and a Data
			// element. MydBScale and MyMindB are not written, so a waveform rebuilt by FromXML
			// uses the linear dB-down search.
			StringWriter sw = new StringWriter();
			XmlTextWriter xt = new XmlTextWriter(sw);

			xt.Formatting = Formatting.Indented;
			Config cnfg=null;

			xt.WriteStartElement(ConfigNodeName);
			cnfg = new Config("<Settings/>");

			cnfg["MinValue"] = MyMinValue.ToString();
			cnfg["MaxValue"] = MyMaxValue.ToString();
			cnfg["MinVolts"] = MyMinVolts.ToString();
			cnfg["MaxVolts"] = MyMaxVolts.ToString();
			cnfg["SamplingRateHz"] = MySamplingRateHz.ToString();
			cnfg["WaveformStartInSeconds"] = MyWaveformStartInSeconds.ToString();
			// The sample count lets FromXML size its buffer before decoding the base64 data.
			cnfg["WaveformDataLength"] = MyWaveformData.Length.ToString();


			xt.WriteRaw(cnfg.ToXML());
			xt.WriteStartElement("Data");

			byte [] WaveformData = new byte[MyWaveformData.Length*2];
			for(int Sample=0;Sample < MyWaveformData.Length;Sample++)
			{
				// Each sample is stored high byte first; -2 is 0xFFFE and becomes 0xFF then 0xFE.
				WaveformData[Sample*2]=(byte)((MyWaveformData[Sample]&0xff00)>>8);
				WaveformData[Sample*2+1]=(byte)(MyWaveformData[Sample]&0xff);
			}
			xt.WriteBase64(WaveformData, 0,WaveformData.Length);

			xt.WriteEndElement();

			xt.WriteEndElement();

			return sw.ToString();
		}

		/// <summary>
		/// Root element name that ToXML writes; FromXML replaces it with the name of the element it
		/// reads.
		/// </summary>
		protected string MyConfigNodeName = "ALWaveform";
		public string ConfigNodeName 
		{
			get {return MyConfigNodeName;}
			set{MyConfigNodeName=value;}
		}

		/// <summary>
		/// Build class from XML in form of string
		/// </summary>
		/// <param name="XMLText">String containing XML Start Element=GraphConfig</param>
		public void FromXML(string XMLText)
		{
			StringReader sr = new StringReader(XMLText);
			XmlTextReader xt = new XmlTextReader(sr);
			// With no resolver, external references in the text are not fetched.
			xt.XmlResolver = null;
			xt.WhitespaceHandling = WhitespaceHandling.None;

			if(!xt.Read()) return;//box that contains..
			ConfigNodeName = xt.Name;
			xt.Read();//get spaces out
			int WaveformDataLength = 0;
			if(xt.Name == "Settings")
			{
				// ReadOuterXml moves the reader past Settings, so the Data check that follows sees
				// the next sibling. Settings must therefore come before Data, or the length stays
				// 0.
				Config cnfg = new Config(xt.ReadOuterXml());
				MyMinValue=Int32.Parse(cnfg["MinValue"]);
				MyMaxValue=Int32.Parse(cnfg["MaxValue"]);
				MyMinVolts=Decimal.Parse(cnfg["MinVolts"]);
				MyMaxVolts=Decimal.Parse(cnfg["MaxVolts"]);
				MySamplingRateHz=Decimal.Parse(cnfg["SamplingRateHz"]);
				MyWaveformStartInSeconds=Decimal.Parse(cnfg["WaveformStartInSeconds"]);
				WaveformDataLength=Int32.Parse(cnfg["WaveformDataLength"]);
			}
			if(xt.Name == "Data")
			{
				byte[] WaveformData = new byte[WaveformDataLength*2];
				xt.ReadBase64(WaveformData, 0,WaveformDataLength*2);
				MyWaveformData=new short[WaveformDataLength];
				for(int Sample=0;Sample < WaveformDataLength;Sample++)
				{
					// Rebuilds each short from its big-endian pair; 0xFF and 0xFE give 0xFFFE,
					// which the cast turns into -2.
					MyWaveformData[Sample]=(short)((WaveformData[Sample*2]<<8) | (WaveformData[Sample*2+1]));
				}
			}
		}

		#endregion
	}
}
