using System;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace nsCyvaBex
{
	/// <summary>
	/// ALWaveform is one captured trace as the scope shows it: the samples, the time of the first
	/// sample, the sampling rate and the voltages of the lowest and highest raw value. Samples are
	/// kept as 16-bit values; 8-bit data is shifted into the high byte, so both widths share one
	/// scale (the same convention as ALFFTWaveform and the software peak detection).
	/// Sample numbers count from the first sample of the data. Times are seconds; with Absolute
	/// true a time includes the waveform start (time from the trigger), with Absolute false it is
	/// a plain duration, or a time from the trigger for sample numbers counted from the trigger.
	/// </summary>
	public class ALWaveform : IXML
	{
		#region Data
		protected short[]	MyWaveformData;
		/// <summary>
		/// The lowest and highest raw value, in the units of the stored samples, and the voltages
		/// they stand for. Raw values in between map linearly.
		/// </summary>
		protected int		MyMinValue;
		protected int		MyMaxValue;
		protected decimal	MyMinVolts;
		protected decimal	MyMaxVolts;
		protected decimal	MyWaveformStartInSeconds;
		protected decimal	MySamplingRateHz;
		/// <summary>
		/// Set for video (rectified) data; the scope then puts 0 V at the bottom of the plot.
		/// </summary>
		protected bool		MyIsRectified = false;
		#endregion

		#region Constructors
		/// <summary>
		/// Builds a waveform from the XML that ToXML wrote.
		/// </summary>
		public ALWaveform(string XMLText)
		{
			this.FromXML(XMLText);
		}
		/// <summary>
		/// A 16-bit trace: -32768..32767 spans the voltage range, split evenly around zero. The
		/// array is kept, not copied.
		/// </summary>
		public ALWaveform(short[] NewData, decimal NewWaveformStartInSeconds, decimal VoltageRange, decimal SamplingRateHz)
		{
			MyWaveformData = NewData;
			MyMinValue = -32768;
			MyMaxValue = 32767;
			MyMinVolts = -(VoltageRange/2);
			MyMaxVolts = VoltageRange/2;
			MyWaveformStartInSeconds = NewWaveformStartInSeconds;
			MySamplingRateHz = SamplingRateHz;
		}
		/// <summary>
		/// An 8-bit trace, one signed sample per byte as a board's Waveform.Data holds it:
		/// -128..127 spans the voltage range, split evenly around zero. Each sample is copied into
		/// the high byte, so -128 becomes -32768 and 127 becomes 32512.
		/// </summary>
		public ALWaveform(byte[] NewData, decimal NewWaveformStartInSeconds, decimal VoltageRange, decimal SamplingRateHz)
		{
			short[] NewWaveform = new short[NewData.Length];
			for(int Sample=0;Sample < NewData.Length; Sample++)
			{
				NewWaveform[Sample]=(short)(((sbyte)NewData[Sample])<<8);
			}
			MyWaveformData = NewWaveform;
			MyMinValue = -128<<8;
			MyMaxValue = 127<<8;
			MyMinVolts = -(VoltageRange/2);
			MyMaxVolts = VoltageRange/2;
			MyWaveformStartInSeconds = NewWaveformStartInSeconds;
			MySamplingRateHz = SamplingRateHz;
		}
		#endregion

		#region Properties
		public short[] WaveformData
		{
			get{return MyWaveformData;}
		}
		public decimal SamplingRateHz
		{
			get{return MySamplingRateHz;}
		}
		/// <summary>
		/// Time of the first sample from the trigger, in seconds.
		/// </summary>
		public decimal StartInSeconds
		{
			get{return MyWaveformStartInSeconds;}
		}
		public decimal MinVoltage
		{
			get{return MyMinVolts;}
		}
		public decimal MaxVoltage
		{
			get{return MyMaxVolts;}
		}
		public bool IsRectified
		{
			get{return MyIsRectified;}
			set{MyIsRectified = value;}
		}
		#endregion

		#region Time and voltage
		/// <summary>
		/// Sample number to seconds. Absolute adds the waveform start, so sample 0 of the data
		/// gives StartInSeconds; otherwise the result is Sample / SamplingRateHz.
		/// </summary>
		public decimal ConvertSampleToTime(decimal Sample, bool Absolute)
		{
			decimal Time = Sample / MySamplingRateHz;
			if (Absolute)
			{
				Time += MyWaveformStartInSeconds;
			}
			return Time;
		}

		/// <summary>
		/// Seconds to sample number, the inverse of ConvertSampleToTime. The result is rounded to
		/// 12 decimal places, so a time made from a whole sample converts back to that whole
		/// sample even where 1 / SamplingRateHz has no exact decimal form.
		/// </summary>
		public decimal ConvertTimeToSample(decimal Time, bool Absolute)
		{
			if (Absolute)
			{
				Time -= MyWaveformStartInSeconds;
			}
			return Math.Round(Time * MySamplingRateHz, 12);
		}

		/// <summary>
		/// Raw value (in the units of WaveformData) to volts: the lowest raw value gives
		/// MinVoltage, the highest MaxVoltage, linear in between.
		/// </summary>
		public decimal ConvertSampleToVoltage(decimal Value)
		{
			return MyMinVolts + (Value - MyMinValue) * (MyMaxVolts - MyMinVolts) / (MyMaxValue - MyMinValue);
		}
		#endregion

		#region Pixels
		/// <summary>
		/// Pixel column to sample number, the inverse of ConvertXSample: StartX gives FirstSample
		/// and StartX+SizeX-1 gives FirstSample+LengthInSamples-1.
		/// </summary>
		public decimal ConvertXPixel(long FirstSample,
			long LengthInSamples,
			int StartX,
			int SizeX,
			bool InvertedX,
			int Value)
		{
			decimal Pixel = Value;
			if (InvertedX)
			{
				Pixel = 2 * StartX + SizeX - 1 - Pixel;
			}
			decimal SamplesPerPixel = ((decimal)LengthInSamples - 1) / ((decimal)SizeX - 1);
			return (Pixel - StartX) * SamplesPerPixel + FirstSample;
		}

		/// <summary>
		/// Sample number to pixel column: FirstSample maps to StartX and the last sample of the
		/// view, FirstSample+LengthInSamples-1, to StartX+SizeX-1.
		/// </summary>
		public decimal ConvertXSample(long FirstSample,
			long LengthInSamples,
			int StartX,
			int SizeX,
			bool InvertedX,
			decimal Value)
		{
			decimal PixelsPerSample = ((decimal)SizeX - 1) / ((decimal)LengthInSamples - 1);
			decimal Pixel = (Value - FirstSample) * PixelsPerSample + StartX;
			if (InvertedX)
			{
				Pixel = 2 * StartX + SizeX - 1 - Pixel;
			}
			return Pixel;
		}

		/// <summary>
		/// Raw value to pixel row: the lowest raw value maps to StartY and the highest to
		/// StartY+SizeY-1, or the other way round when InvertedY (screen rows grow downwards, so
		/// the scope passes InvertedY to draw high values at the top).
		/// </summary>
		protected decimal ConvertYSample(int StartY,
			int SizeY,
			bool InvertedY,
			int Value)
		{
			decimal PixelsPerValue = ((decimal)SizeY - 1) / (MyMaxValue - MyMinValue);
			if (InvertedY)
			{
				return (MyMaxValue - Value) * PixelsPerValue + StartY;
			}
			return (Value - MyMinValue) * PixelsPerValue + StartY;
		}

		/// <summary>
		/// The raw value of a sample, as its magnitude when Rectify is set (a rectified trace drawn
		/// on the same scale, zero staying zero).
		/// </summary>
		protected int GetValue(long Sample, bool Rectify)
		{
			int Value = MyWaveformData[Sample];
			if (Rectify && Value < 0)
			{
				Value = -Value;
			}
			return Value;
		}

		/// <summary>
		/// The point of one sample in the view of LengthInSamples samples from FirstSample. A
		/// sample outside the data is placed at raw value 0.
		/// </summary>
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
			PeakPreserved = SizeX < LengthInSamples;
			SamplesPerBin = PeakPreserved ? (decimal)LengthInSamples / SizeX : 1;
			int Value = 0;
			if (PointSample >= 0 && PointSample < MyWaveformData.Length)
			{
				Value = MyWaveformData[PointSample];
			}
			return new Point((int)ConvertXSample(FirstSample, LengthInSamples, StartX, SizeX, InvertedX, PointSample),
				(int)ConvertYSample(StartY, SizeY, InvertedY, Value));
		}

		/// <summary>
		/// The points to draw the view of LengthInSamples samples from FirstSample (which may lie
		/// partly outside the data; only samples in the data are drawn). While the view has no
		/// more samples than pixel columns, each sample is one point of a polyline. Otherwise
		/// (PeakPreserved) each pixel column with data gives two points on the same X, its lowest
		/// and its highest value, so no peak is lost; SamplesPerBin is then the samples per
		/// column. Rectify draws each value's magnitude. OldPoints is reused when it has the
		/// right length.
		/// </summary>
		public Point[] GetWaveformPoints(long FirstSample,
			long LengthInSamples,
			int StartX,
			int StartY,
			int SizeX,
			int SizeY,
			bool InvertedX,
			bool InvertedY,
			bool Rectify,
			out bool PeakPreserved,
			out decimal SamplesPerBin,
			Point[] OldPoints)
		{
			PeakPreserved = SizeX < LengthInSamples;
			SamplesPerBin = 1;
			long First = Math.Max(FirstSample, 0);
			long End = Math.Min(FirstSample + LengthInSamples, (long)MyWaveformData.Length);
			if (End <= First)
			{
				return new Point[0];
			}

			Point[] Points;
			if (!PeakPreserved)
			{
				Points = (OldPoints != null && OldPoints.Length == End - First) ? OldPoints : new Point[End - First];
				for (long Sample = First; Sample < End; Sample++)
				{
					Points[Sample - First] = new Point((int)ConvertXSample(FirstSample, LengthInSamples, StartX, SizeX, InvertedX, Sample),
						(int)ConvertYSample(StartY, SizeY, InvertedY, GetValue(Sample, Rectify)));
				}
				return Points;
			}

			SamplesPerBin = (decimal)LengthInSamples / SizeX;
			// Column of a sample: its place in the view times SizeX / LengthInSamples, so column
			// c holds the samples from FirstSample + c * SamplesPerBin on.
			long FirstColumn = (First - FirstSample) * SizeX / LengthInSamples;
			long LastColumn = (End - 1 - FirstSample) * SizeX / LengthInSamples;
			long Columns = LastColumn - FirstColumn + 1;
			Points = (OldPoints != null && OldPoints.Length == Columns * 2) ? OldPoints : new Point[Columns * 2];

			long Column = FirstColumn;
			int Min = GetValue(First, Rectify);
			int Max = Min;
			for (long Sample = First; Sample <= End; Sample++)
			{
				long SampleColumn = (Sample < End) ? (Sample - FirstSample) * SizeX / LengthInSamples : LastColumn + 1;
				if (SampleColumn != Column)
				{
					int X = StartX + (int)Column;
					if (InvertedX)
					{
						X = StartX + SizeX - 1 - (int)Column;
					}
					int Index = (int)(Column - FirstColumn) * 2;
					Points[Index] = new Point(X, (int)ConvertYSample(StartY, SizeY, InvertedY, Min));
					Points[Index + 1] = new Point(X, (int)ConvertYSample(StartY, SizeY, InvertedY, Max));
					if (Sample == End) break;
					Column = SampleColumn;
					Min = GetValue(Sample, Rectify);
					Max = Min;
				}
				else
				{
					int Value = GetValue(Sample, Rectify);
					if (Value < Min) Min = Value;
					if (Value > Max) Max = Value;
				}
			}
			return Points;
		}

		/// <summary>
		/// The points of the whole waveform over SizeX columns, as GetWaveformPoints draws it.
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
			return GetWaveformPoints(0, MyWaveformData.Length, StartX, StartY, SizeX, SizeY, InvertedX, InvertedY, false, out PeakPreserved, out SamplesPerBin, null);
		}
		#endregion

		#region FFT
		/// <summary>
		/// Forward transform of the samples in volts (MathNet.Numerics, no scaling). An odd count
		/// is padded with one zero, so the first half of the result, Length / 2 bins, covers 0 Hz
		/// up to the Nyquist frequency in steps of SamplingRateHz / Length: bin k is
		/// k * SamplingRateHz / 2 / (Length / 2) Hz, the mapping ALFFTWaveform uses.
		/// </summary>
		protected Complex[] ComputeFFT()
		{
			int Length = MyWaveformData.Length + (MyWaveformData.Length % 2);
			Complex[] Spectrum = new Complex[Length];
			for (int Sample = 0; Sample < MyWaveformData.Length; Sample++)
			{
				Spectrum[Sample] = new Complex((double)ConvertSampleToVoltage(MyWaveformData[Sample]), 0);
			}
			Fourier.Forward(Spectrum, FourierOptions.Matlab);
			return Spectrum;
		}

		/// <summary>
		/// Amplitude in volts of each bin from 0 Hz to below the Nyquist frequency: a sine of
		/// amplitude A on a bin gives A there (0 Hz gives the mean).
		/// </summary>
		protected double[] ComputeAmplitudes(Complex[] Spectrum)
		{
			double[] Amplitudes = new double[Spectrum.Length / 2];
			for (int Bin = 0; Bin < Amplitudes.Length; Bin++)
			{
				Amplitudes[Bin] = Spectrum[Bin].Magnitude / MyWaveformData.Length;
				if (Bin > 0)
				{
					Amplitudes[Bin] *= 2;
				}
			}
			return Amplitudes;
		}

		/// <summary>
		/// The largest magnitude among Values, the full scale of an FFT view. All zeros (an FFT
		/// region outside the data is zero-filled) give 1, so the scale never spans nothing.
		/// </summary>
		protected static double GetMaximum(double[] Values)
		{
			double Maximum = 0;
			for (int i = 0; i < Values.Length; i++)
			{
				if (Math.Abs(Values[i]) > Maximum)
				{
					Maximum = Math.Abs(Values[i]);
				}
			}
			if (Maximum == 0) Maximum = 1;
			return Maximum;
		}

		/// <summary>
		/// Non-negative values scaled so 0 is the lowest short (-32768) and Maximum the highest
		/// (32767): the bottom and the top of the FFT scope.
		/// </summary>
		protected static short[] ScaleFromZero(double[] Values, double Maximum)
		{
			short[] Data = new short[Values.Length];
			for (int i = 0; i < Values.Length; i++)
			{
				Data[i] = (short)Math.Round(-32768 + Values[i] / Maximum * 65535);
			}
			return Data;
		}

		/// <summary>
		/// Signed values scaled so Maximum is 32767 and -Maximum is -32767.
		/// </summary>
		protected static short[] ScaleAroundZero(double[] Values, double Maximum)
		{
			short[] Data = new short[Values.Length];
			for (int i = 0; i < Values.Length; i++)
			{
				Data[i] = (short)Math.Round(Values[i] / Maximum * 32767);
			}
			return Data;
		}

		/// <summary>
		/// Amplitude spectrum: from 0 V at the bottom of the scale to the largest bin's amplitude
		/// (MaxVoltage) at the top.
		/// </summary>
		public ALFFTWaveform GetFFTMagnitude()
		{
			double[] Amplitudes = ComputeAmplitudes(ComputeFFT());
			double Maximum = GetMaximum(Amplitudes);
			return new ALFFTWaveform(ScaleFromZero(Amplitudes, Maximum), -32768, 32767, MySamplingRateHz, 0, (decimal)Maximum, 0);
		}

		/// <summary>
		/// Power spectrum (amplitude squared). With dBScale, in dB below the largest bin, from 0 dB
		/// at the top of the scale down to MindB (negative) at the bottom; lower bins are shown at
		/// MindB. Otherwise linear, from 0 at the bottom to the largest bin at the top.
		/// </summary>
		public ALFFTWaveform GetFFTPower(bool dBScale, int MindB)
		{
			double[] Amplitudes = ComputeAmplitudes(ComputeFFT());
			double[] Powers = new double[Amplitudes.Length];
			for (int Bin = 0; Bin < Powers.Length; Bin++)
			{
				Powers[Bin] = Amplitudes[Bin] * Amplitudes[Bin];
			}
			double Maximum = GetMaximum(Powers);
			if (!dBScale)
			{
				return new ALFFTWaveform(ScaleFromZero(Powers, Maximum), -32768, 32767, MySamplingRateHz, 0, (decimal)Maximum, 0);
			}

			short[] Data = new short[Powers.Length];
			for (int Bin = 0; Bin < Powers.Length; Bin++)
			{
				double dB = MindB;
				if (Powers[Bin] > 0)
				{
					dB = Math.Max(10.0 * Math.Log10(Powers[Bin] / Maximum), MindB);
				}
				// MindB lands on -32768 and 0 dB on 32767, 65535 / -MindB counts per dB.
				Data[Bin] = (short)Math.Round(-32768 + (dB - MindB) / -MindB * 65535);
			}
			return new ALFFTWaveform(Data, 0, -MindB, MySamplingRateHz, MindB);
		}

		/// <summary>
		/// Real part of each bin, in volts of amplitude, around zero; the scale spans the largest
		/// magnitude either way.
		/// </summary>
		public ALFFTWaveform GetFFTReal()
		{
			return GetFFTPart(delegate(Complex c) { return c.Real; });
		}

		/// <summary>
		/// Imaginary part of each bin, scaled as GetFFTReal.
		/// </summary>
		public ALFFTWaveform GetFFTImaginary()
		{
			return GetFFTPart(delegate(Complex c) { return c.Imaginary; });
		}

		private ALFFTWaveform GetFFTPart(Func<Complex, double> Part)
		{
			Complex[] Spectrum = ComputeFFT();
			double[] Values = new double[Spectrum.Length / 2];
			for (int Bin = 0; Bin < Values.Length; Bin++)
			{
				Values[Bin] = Part(Spectrum[Bin]) / MyWaveformData.Length * (Bin > 0 ? 2 : 1);
			}
			double Maximum = GetMaximum(Values);
			return new ALFFTWaveform(ScaleAroundZero(Values, Maximum), 0, (decimal)(2 * Maximum), MySamplingRateHz);
		}

		/// <summary>
		/// Phase of each bin in radians, -pi at the bottom of the scale to pi at the top.
		/// </summary>
		public ALFFTWaveform GetFFTPhase()
		{
			Complex[] Spectrum = ComputeFFT();
			double[] Values = new double[Spectrum.Length / 2];
			for (int Bin = 0; Bin < Values.Length; Bin++)
			{
				Values[Bin] = Spectrum[Bin].Phase;
			}
			return new ALFFTWaveform(ScaleAroundZero(Values, Math.PI), 0, (decimal)(2 * Math.PI), MySamplingRateHz);
		}
		#endregion

		#region IXML
		/// <summary>
		/// Root "ALWaveform" holding a Settings node and the samples as base64, two bytes each,
		/// high byte first.
		/// </summary>
		public string ToXML()
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xt = new XmlTextWriter(sw);
			xt.Formatting = Formatting.Indented;

			xt.WriteStartElement("ALWaveform");
			Config cnfg = new Config("<Settings/>");
			cnfg["MinValue"] = MyMinValue.ToString();
			cnfg["MaxValue"] = MyMaxValue.ToString();
			cnfg["MinVolts"] = MyMinVolts.ToString();
			cnfg["MaxVolts"] = MyMaxVolts.ToString();
			cnfg["SamplingRateHz"] = MySamplingRateHz.ToString();
			cnfg["WaveformStartInSeconds"] = MyWaveformStartInSeconds.ToString();
			cnfg["IsRectified"] = MyIsRectified.ToString();
			cnfg["WaveformDataLength"] = MyWaveformData.Length.ToString();
			xt.WriteRaw(cnfg.ToXML());

			xt.WriteStartElement("Data");
			byte[] WaveformData = new byte[MyWaveformData.Length*2];
			for(int Sample=0;Sample < MyWaveformData.Length;Sample++)
			{
				WaveformData[Sample*2]=(byte)((MyWaveformData[Sample]&0xff00)>>8);
				WaveformData[Sample*2+1]=(byte)(MyWaveformData[Sample]&0xff);
			}
			xt.WriteBase64(WaveformData, 0, WaveformData.Length);
			xt.WriteEndElement();

			xt.WriteEndElement();
			return sw.ToString();
		}

		/// <summary>
		/// Reads what ToXML wrote. Settings must come before Data, which is sized from
		/// WaveformDataLength; IsRectified may be absent (false).
		/// </summary>
		public void FromXML(string XMLText)
		{
			StringReader sr = new StringReader(XMLText);
			XmlTextReader xt = new XmlTextReader(sr);
			xt.XmlResolver = null;
			xt.WhitespaceHandling = WhitespaceHandling.None;

			if(!xt.Read()) return;
			xt.Read();
			int WaveformDataLength = 0;
			if(xt.Name == "Settings")
			{
				Config cnfg = new Config(xt.ReadOuterXml());
				MyMinValue=Int32.Parse(cnfg["MinValue"]);
				MyMaxValue=Int32.Parse(cnfg["MaxValue"]);
				MyMinVolts=Decimal.Parse(cnfg["MinVolts"]);
				MyMaxVolts=Decimal.Parse(cnfg["MaxVolts"]);
				MySamplingRateHz=Decimal.Parse(cnfg["SamplingRateHz"]);
				MyWaveformStartInSeconds=Decimal.Parse(cnfg["WaveformStartInSeconds"]);
				if(cnfg["IsRectified"] != "")
				{
					MyIsRectified=bool.Parse(cnfg["IsRectified"]);
				}
				WaveformDataLength=Int32.Parse(cnfg["WaveformDataLength"]);
			}
			MyWaveformData=new short[WaveformDataLength];
			if(xt.Name == "Data")
			{
				byte[] WaveformData = new byte[WaveformDataLength*2];
				xt.ReadBase64(WaveformData, 0, WaveformDataLength*2);
				for(int Sample=0;Sample < WaveformDataLength;Sample++)
				{
					MyWaveformData[Sample]=(short)((WaveformData[Sample*2]<<8) | (WaveformData[Sample*2+1]));
				}
			}
		}
		#endregion
	}
}
