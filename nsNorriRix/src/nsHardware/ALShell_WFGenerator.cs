/*
 * Fills a byte buffer with a synthetic sine, triangle or square burst for self-testing, with
 * settings fixed at construction and duplicated by the copy constructor and Clone.
 * GenerateWaveform writes lengthInSamples bytes starting at data[offset], while positions in the
 * burst are counted from startSample, so consecutive calls can produce one burst in chunks.
 * Samples outside the burst are zero, sparse random noise is added, and results are clipped and
 * stored as signed 8-bit values.
 */
using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// Summary description for WFGenerator.
	/// </summary>
	public class ALShell_WFGenerator : ICloneable
	{
		private eWFGeneratorType _type;
		private decimal _frequencyInKHz;
		private decimal _ampInMv;
		private uint _burst;
		private uint _noiseLevel;

		public ALShell_WFGenerator(eWFGeneratorType type, decimal FreqKhz, decimal AmpMv, uint burst, uint noiseLevel)
		{
			_type = type;
			_frequencyInKHz = FreqKhz;
			_ampInMv = AmpMv;
			_burst = burst;
			_noiseLevel = noiseLevel;
		}

		public ALShell_WFGenerator(ALShell_WFGenerator a)
		{
			_type = a._type;
			_frequencyInKHz = a._frequencyInKHz;
			_ampInMv = a._ampInMv;
			_burst = a._burst;
			_noiseLevel = a._noiseLevel;
		}

		public void GenerateWaveform(byte[]data, decimal InputRangeInMv, decimal SamplingRateInMHz, int startSample, int lengthInSamples, int offset)
		{
			// InRange in mV and anmp are same unit, cause multiply by 255/2
			Random rnd = new Random(DateTime.Now.Millisecond);
			// Scales the amplitude so a full input range spans 255 counts, e.g. 1000 mV in a 2000
			// mV range gives 63.75.
			double amp = (double)(_ampInMv/InputRangeInMv*(decimal)127.5);
			// 1000 / kHz is the period in microseconds; times MHz gives samples per cycle, e.g.
			// 200 kHz at 100 MHz gives 5 µs and 500 samples, so a burst of 10 lasts 5000 samples.
			decimal SamplesPerCycle = ((decimal)1E3)/_frequencyInKHz;
			decimal SamplesPerCycleWoTrigger = SamplingRateInMHz*SamplesPerCycle;
			decimal validSamples = SamplesPerCycleWoTrigger*_burst; 

			switch(_type)
			{
				case eWFGeneratorType.Sine:
					for(int i=offset;i<lengthInSamples+offset;i++)
					{
						int actualpos = startSample+i-offset;
						double y;
						// Positions before zero or past the burst stay silent.
						if(actualpos >= 0 && (decimal)actualpos < validSamples)
							y = Math.Sin(actualpos*((2*Math.PI)/(double)SamplesPerCycleWoTrigger))*amp;
						else
							y = 0;
						// About one sample in 100 gets noise, and about one in 5 of those is
						// pushed upward.
						if(_noiseLevel > 0)
							if(rnd.Next(100) == 1)
								if(rnd.Next(5) == 1)
									y += rnd.Next((int)_noiseLevel);
								else
									y -= rnd.Next((int)_noiseLevel);

						// Clip to -127.5 to 127.5
						if(y > 127.5)
							y = 127.5;
						if(y < -127.5)
							y = -127.5;
					
						// The sbyte cast truncates toward zero and keeps two's complement, e.g.
						// -63.75 becomes -63, stored as 0xC1.
						data[i] = (byte)(sbyte)y;
					}
					break;

				case eWFGeneratorType.Triangle:
					decimal qt = (SamplesPerCycleWoTrigger / (decimal)4.0);		// a quarter time
					// The step makes the ramp reach amp in a quarter cycle.
					decimal step = (decimal)amp/qt;
					int count = 0;
					int	dir = 1;
					// Replays the ramp up to startSample so count and dir continue where an
					// earlier chunk ended.
					if(startSample > 0)
					{
						count = 0;
						for(int i=0;i<startSample;i++)
						{
							double y = (double)((decimal)count * step);
							// At a peak the value is held at amp and the direction reverses.
							if(y >= amp)
							{
								y = amp;
								dir = dir * -1;
							}
							else if (y <= -amp)
							{
								y = -amp;
								dir = dir * -1;
							}
							count += dir;
						}
					}
					for(int i=offset;i<lengthInSamples+offset;i++)
					{
						int actualpos = startSample+i-offset;
						double y;
						if(actualpos >= 0 && (decimal)actualpos < validSamples)
						{
							y = (double)((decimal)count * step);
							if(y >= amp)
							{
								y = amp;
								dir = dir * -1;
							}
							else if (y <= -amp)
							{
								y = -amp;
								dir = dir * -1;
							}
							count += dir;
						}
						else
							y = 0;

						// Triangle noise adds or subtracts the full noise level instead of a
						// random part of it.
						if(_noiseLevel > 0)
							if(rnd.Next(100) == 1)
								if(rnd.Next(5) == 1)
									y += _noiseLevel;
								else
									y -= _noiseLevel;
						// Clip to -127.5 to 127.5
						if(y > 127.5)
							y = 127.5;
						if(y < -127.5)
							y = -127.5;

						data[i] = (byte)(sbyte)y;
					}
					break;

				case eWFGeneratorType.Square:
					for(int i=offset;i<lengthInSamples+offset;i++)
					{
						int actualpos = startSample+i-offset;
						double y;

						// Signum function
						if( actualpos >= 0 && (decimal)actualpos < validSamples)
						{
							// The square wave takes the sign of the sine, so a zero sine gives
							// +amp.
							y = Math.Sin(actualpos*((2*Math.PI)/(double)SamplesPerCycleWoTrigger));
							if(y >=0 )
								y = 1;
							else
								y = -1;
							y *= amp;
						}
						else
							y = 0;

						// Add noise if needed
						if(_noiseLevel > 0)
							if(rnd.Next(100) == 1)
								if(rnd.Next(5) == 1)
									y += rnd.Next((int)_noiseLevel);
								else
									y -= rnd.Next((int)_noiseLevel);

						// Clip to -127.5 to 127.5
						if(y > 127.5)
							y = 127.5;
						if(y < -127.5)
							y = -127.5;

						data[i] = (byte)(sbyte)y;
					}
					break;

				// Other generator types leave data unchanged.
				default:
					break;
			}
		}
		/// <summary>
		/// Clone method to clone wfGenerator
		/// </summary>
		/// <returns></returns>
		public object Clone(){ return new ALShell_WFGenerator(this); }
	}
}
