using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	/// <summary>
	/// Summary description for TestADConverters.
	/// </summary>
	[Serializable()]
	public class TestADConverters
	{
		/// <summary>
		/// Each of the four tables below holds one entry per logical channel and must stay 24 long
		/// and in the same channel order.
		/// </summary>
		private const int NUM_CHANNELS = 24;
		private ADS7830[]	ads;

		/// <summary>
		/// Scaling is value = raw * factor - offset. For channel 1, a raw 100 gives 100 * 0.97656 -
		/// 50 = 47.656.
		/// </summary>
		private readonly double[] factors = new double[24] {0.02344, 0.97656, 0.01626, 0.01626, .01626, 0.01626, 0.0, 0.01626, 0.05395, 0.01626, 0.00977, 0.00977, 0.01626, 0.00977, 0.00977, 0.0585, 0.02934, .02344, 0.01956, 0.01956, 0.01626, 0.01626, 0.01626, 0.01626};
		private readonly double[] offsets = new double[24] {0.0, 50.0, 0, 0, 0, 0, 0, 0, 14.9337, 0, 0, 0, 0, 0, 0, 0, 9.01772, 0.0, 4.5, 4.5, 0, 0, 0, 0};
		/// <summary>
		/// Negative supplies have negative bounds, and each upper entry must be greater than its
		/// lower entry.
		/// </summary>
		private readonly double[] upper = new double[24] {5.5, 50.0, 2.75, 3.43, 3.43, 1.97, 0.1, 2.55, -10.2, 3.43, 1.65, 1.98, 2.55, 0.99, 0.99, 13.8, -4.8, 4.75, -2.35, -1.35, 3.7, 3.43, 3.25, 3.25};
		private readonly double[] lower = new double[24] {4.5, 10.0, 2.2, 3.17, 3.17, 1.83, -0.1, 2.45, -13.8, 3.17, 1.35, 1.62, 2.45, 0.81, 0.81, 10.2, -5.5, 4.25, -2.65, -1.65, 3.3, 3.17, 0.0, 0.0};

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="i2c"></param>
		public TestADConverters(II2C i2c)
		{
			// There are three 8-channel ADS7830 parts at consecutive I2C addresses, giving the 24
			// logical channels.
			ads		= new ADS7830[3];
			ads[0]	= new ADS7830(ref i2c, 0x90);
			ads[1]	= new ADS7830(ref i2c, 0x92);
			ads[2]	= new ADS7830(ref i2c, 0x94);
			// The first read of each converter is made at construction and its result is thrown
			// away.
			ads[0].ReadADC(0);
			ads[1].ReadADC(0);
			ads[2].ReadADC(0);
		}

		/// <summary>
		/// Takes an 8 bit Chan number and returns the associated A/D number.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		private int GetADCNumber (byte chan)
		{
			if (chan >= NUM_CHANNELS)
				throw new exInvalidChannel(chan);

			byte ADCNumber = 0;

			if (chan < 8)				// chans 0-7  are on ADC 0
				ADCNumber = 0;
			else if (chan < 16)			// chans 8-15 are on ADC 1
				ADCNumber = 1;
			else						// chans 16-23 are on ADC 2
				ADCNumber = 2;

			return ADCNumber;
		}

		/// <summary>
		/// Takes an 8 bit Chan number and returns the A/D's internal Chan Number.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		private byte GetADCChannelNumber (byte chan)
		{
			// This is valid only after GetADCNumber has checked the range, since it maps 0-23 onto
			// internal channels 0-7.
			return (byte)(chan % 8);
		}



		/// <summary>
		/// Takes an 8 bit chan number and returns the associated chan name.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		public string ChanNumToString (int chan)
		{
			string retVal = "";

			switch (chan)
			{
				case 0: retVal = "+5 Volts bus Supply";		break;
				case 1: retVal = "Temperature analog section";		break;
				case 2: retVal = "+2.5 Volts analog supply";		break;
				case 3: retVal = "3.3 Volt ref supply";  break;
				case 4: retVal = "3.3 Volt bus supply";		 break;
				case 5: retVal = "1.9 Volt A/D supply";					break;
				case 6: retVal = "Ground Ref";		break;
				case 7: retVal = "2.5V DAC reference";			break;
				case 8: retVal = "-12 Volt bus supply";		break;
				case 9: retVal = "3.3 Volt osc supply";				break;
				case 10: retVal = "1.5 Volt FPGA supply";		break;
				case 11: retVal = "1.8 Volt memory supply"; break;	
				case 12: retVal = "2.5 Volt PCI chip supply";		break;
				case 13: retVal = "HSTL-18 reference";		break;
				case 14: retVal = "HSTL-18 termination";	break;
				case 15: retVal = "12 Volt bus supply";				break;
				case 16: retVal = "-5.2 Volt analog A/D";		break;
				case 17: retVal = "4.5 Volt analog supply";	break;
				case 18: retVal = "-2.5 Volts analog supply";	break;
				case 19: retVal = "-1.5 Volts analog supply";	break;
				case 20: retVal = "+3.4 Volts analog supply";				break;
				case 21: retVal = "3.3 Volt PLL supply";		break;
				case 22: retVal = "PLL low tune voltage";		break;
				case 23: retVal = "PLL high tune voltage";		break;
				default: throw new exHardware("<HW_8xGT> invalid Test A/D ChanNum");
			}

			return retVal;
		}


		/// <summary>
		/// The unit string is printed next to the scaled value. Only channel 1 reports deg C.
		/// </summary>
		public string ChanUnitsToString (int chan)
		{
			string retVal = "";

			switch (chan)
			{
				case 0: retVal = "Volts";  break;
				case 1: retVal = "deg C";  break;
				case 2: retVal = "Volts";  break;
				case 3: retVal = "Volts";  break;
				case 4: retVal = "Volts";  break;
				case 5: retVal = "Volts";  break;
				case 6: retVal = "Volts";  break;
				case 7: retVal = "Volts";  break;
				case 8: retVal = "Volts";  break;
				case 9: retVal = "Volts";  break;
				case 10: retVal = "Volts";  break;
				case 11: retVal = "Volts"; break;
				case 12: retVal = "Volts";  break;
				case 13: retVal = "Volts";  break;
				case 14: retVal = "Volts";  break;
				case 15: retVal = "Volts";  break;
				case 16: retVal = "Volts";  break;
				case 17: retVal = "Volts";  break;
				case 18: retVal = "Volts";  break;
				case 19: retVal = "Volts";  break;
				case 20: retVal = "Volts";  break;
				case 21: retVal = "Volts";  break;
				case 22: retVal = "Volts";  break;
				case 23: retVal = "Volts";  break;
				default: throw new exHardware("<HW_8xGT> invalid Test A/D ChanNum");
			}

			return retVal;
		}



		/// <summary>
		/// Takes in an 8 bit chan number and val.  Returns the whether the val
		/// received from the A/D Channel is within the upper and lower limits.
		/// </summary>
		/// <param name="chan"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public bool Limit (byte chan, double val)
		{
			// Returns true when the value is out of limits, not when it is inside them. The bounds
			// themselves count as in range. The channel is not range-checked here, so a value of
			// 24 or more throws IndexOutOfRangeException.
			if (val > upper[chan] || val < lower[chan])
				return true;
			return false;
		}

		/// <summary>
		/// Takes in an 8 bit chn number and val.  Returns a string "*" if val is
		/// outside the limits of the data from the A/D
		/// </summary>
		/// <param name="chan"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		private string LimitToString (byte chan, double val)
		{
			if (Limit(chan, val))
				return "*";
			else
				return "";
		}



		/// <summary>
		/// Returns the raw Hex value of the A/D Converter.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		public int GetADRaw (byte chan)
		{
			int retVal = ads[GetADCNumber(chan)].ReadADC(GetADCChannelNumber(chan));
		
			return retVal;
		}

		/// <summary>
		/// Returns the A/D Value converted to Volts.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		public double GetADValue (byte chan)
		{
			// This reads the hardware again, so each call starts a new I2C conversion.
			int tempValue = ads[GetADCNumber(chan)].ReadADC(GetADCChannelNumber(chan));

			double retVal = ((tempValue * factors[chan]) - offsets[chan]);
			
			return retVal;
		}

		/// <summary>
		/// Returns the Value converted to Volts in a string.
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		public string GetADString (byte chan)
		{
			double temp = GetADValue(chan);
			// Width 28 is padded to the longest channel name. The trailing "*" marks a value
			// outside its limits.
			string retVal = string.Format("{0,28} {1,6:f} {2,-5} {3,1}", ChanNumToString(chan), temp, ChanUnitsToString(chan), LimitToString(chan,temp));
			return retVal;
		}

	}
}
