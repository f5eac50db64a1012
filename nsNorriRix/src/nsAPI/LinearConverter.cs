using System;


namespace nsNorriRix {
	namespace nsAPI {
		/// <summary>
		/// Time Structure
		/// </summary>
		public struct Time {
			/// <summary>
			/// ps * 100
			/// </summary>
			public long _time;

			/// <summary>
			/// Time Constructor - expects us as arg
			/// </summary>
			/// <param name="time"></param>
			public Time(long time) {
				// One unit of _time is 10 ps: the getters divide by 100 for ns and by 100,000 for
				// us. This overload takes whole microseconds, so Time(3L) stores 300000.
				this._time = time * 100 * 1000;
			}

			/// <summary>
			/// Time Constructor - expects us as arg
			/// </summary>
			/// <param name="us"></param>
			public Time(double us) {
				// A struct constructor must assign every field before it may call a property
				// setter, hence the 0 first.
				this._time = 0;
				this.us = us;
			}

			/// <summary>
			/// Add two times
			/// </summary>
			/// <param name="t1">Operand 1</param>
			/// <param name="t2">Operand 2</param>
			/// <returns>The result of the addition</returns>
			public static Time operator +(Time t1, Time t2) {
				Time r;
				// There is no overflow check, so in the default unchecked context a sum past
				// long.MaxValue wraps to a negative time.
				r._time = t1._time + t2._time;

				return (r);
			}

			/// <summary>
			/// Subtract two times
			/// </summary>
			/// <param name="t1">Operand 1</param>
			/// <param name="t2">Operand 2</param>
			/// <returns>The result of the subtraction</returns>
			public static Time operator -(Time t1, Time t2) {
				Time r;
				r._time = t1._time - t2._time;

				return (r);
			}

			/// <summary>
			/// Override ToString
			/// </summary>
			/// <returns></returns>
			public override string ToString() {
				return (string.Format("{0}us", this.us));
			}

			/// <summary>
			/// Time Returned/Entered in Nanoseconds
			/// </summary>
			public double ns {
				get {
					return ((double)this._time / (double)100);
				}
				set {
					// The cast truncates toward zero, so anything below 10 ps is lost: 1.234 ns
					// stores 123 units and reads back as 1.23 ns.
					this._time = (long)(value * (double)100);
				}
			}

			/// <summary>
			/// Time Returned/Entered in Microseconds
			/// </summary>
			public double us {
				get {
					return ((double)this._time / (double)(100 * 1000));
				}
				set {
					this._time = (long)(value * (double)100 * (double)1000);
				}
			}
			/// <summary>
			/// Time Returned/Entered in Milliseconds
			/// </summary>
			public double ms {
				get {
					// 1 ms is 100,000,000 units and 1 s is 100,000,000,000, so a long spans about
					// 92 million seconds.
					return ((double)this._time / (double)(100E06));
				}
				set {
					this._time = (long)(value * (double)100 * (double)1000 * (double)1000);
				}
			}

			/// <summary>
			/// Time entered or returned in seconds
			/// </summary>
			public double sec {
				get {
					return ((double)this._time / (double)(100E09));
				}
				set {
					this._time = (long)(value * (double)100 * (double)1000 * (double)1000 * (double)1000);
				}
			}
			/// <summary>
			/// The base unit for time * 100.  100 ps.
			/// </summary>
			public long ps_10 {
				get {
					return this._time;
				}
				set {
					this._time = value;
				}
			}
		}

		/// <summary>
		/// Frequency Structure
		/// </summary>
		public struct Frequency {
			/// <summary>
			/// The value of the Frequency in Hz/1000
			/// </summary>
			public long _Freq;

			/// <summary>
			/// Frequency Constructor - Takes "mHz" as input value
			/// </summary>
			/// <param name="Freq">The value of the Frequency</param>
			public Frequency(long Freq) {
				// _Freq counts millihertz: 1 Hz is 1000 and 1 MHz is 1,000,000,000.
				this._Freq = Freq;
			}

			/// <summary>
			/// Frequency Constructor - Takes "MHz" as input value
			/// </summary>
			/// <param name="MHz">The value of the Frequency in MHz</param>
			public Frequency(double MHz) {
				this._Freq = 0;
				this.MHz = MHz;
			}

			/// <summary>
			/// Allow implicit conversion of Frequency values.
			/// </summary>
			/// <param name="f">mhz</param>
			/// <returns></returns>
			public static implicit operator Frequency(long f) {
				// The two implicit conversions take different units: an integer becomes millihertz
				// and a double becomes megahertz. So Frequency f = 5 is 5 mHz, while Frequency f =
				// 5.0 is 5 MHz; an int picks this long overload.
				return (new Frequency(f));
			}

      /// <summary>
			/// Allow implicit conversion of Frequency values.
			/// </summary>
			/// <param name="f">mhz</param>
			/// <returns></returns>
			public static implicit operator Frequency(double f) {
				return (new Frequency(f));
			}
			/// <summary>
			/// Frequency in mHz
			/// </summary>
			public double mHz {
				get {
					return ((double)this._Freq);
				}
				set {
					// Fractions of a millihertz are truncated.
					this._Freq = (long)value;
				}
			}

			/// <summary>
			/// Frequency in mHz
			/// </summary>
			public long mHz_long {
				get {
					return (this._Freq);
				}
				set {
					this._Freq = value;
				}
			}

			/// <summary>
			/// Frequency in Hz
			/// </summary>
			public double Hz {
				get {
					return ((double)this._Freq/1E03);
				}
				set {
					this._Freq = (long)(value * (double)1E03);
				}
			}

			/// <summary>
			/// Frequency in kHz
			/// </summary>
			public double KHz {
				get {
					return ((double)this._Freq/1E06);
				}
				set {
					this._Freq = (long)(value * (double)1E03 * (double)1E03);
				}
			}

			/// <summary>
			/// Frequency in MHz
			/// </summary>
			public double MHz {
				get {
					return ((double)this._Freq/1E09);
				}
				set {
					// 125.0 MHz stores 125,000,000,000. A long tops out near 9.2E09 MHz.
					this._Freq = (long)(value * (double)1E06 * (double)1E03);
				}
			}

			/// <summary>
			/// Frequency in gHz
			/// </summary>
			public double GHz {
				get {
					return ((double)this._Freq/1E12);
				}
				set {
					this._Freq = (long)(value * (double)1E03 * (double)1E03 * (double)1E03 * (double)1E03);
				}
			}
		}

		/// <summary>
		/// Voltage Structure
		/// </summary>
		public struct Voltage {
			/// <summary>
			/// The value of the voltage in Volts
			/// </summary>
			public double _Volts;

			/// <summary>
			/// Voltage contructor - it initializes the voltage value in Volts
			/// </summary>
			/// <param name="v">The initial Voltage value in Volts</param>
			public Voltage(double v) {
				this._Volts = v;
			}

			/// <summary>
			/// Voltage contructor - it initializes the voltage value in Volts
			/// </summary>
			/// <param name="v">The initial Voltage value in Volts</param>
			public Voltage(int v) {
				this._Volts = (double)v;
			}

			/// <summary>
			/// Voltage in Micro Volts
			/// </summary>
			public double uV {
				get {
					return ((double)this._Volts*(double)1E06);
				}
				set {
					this._Volts = value/(double)1E06;
				}
			}

			/// <summary>
			/// Voltage in Milli Volts
			/// </summary>
			public double mV {
				get {
					return ((double)this._Volts*(double)1E03);
				}
				set {
					this._Volts = value/(double)1E03;
				}
			}

			/// <summary>
			/// Voltage in Volts
			/// </summary>
			public double V {
				get {
					return ((double)this._Volts);
				}
				set {
					this._Volts = value;
				}
			}
		}

		/// <summary>
		/// Units a LinearDimension can be given in
		/// </summary>
		public enum eDimensionUnits {
			um,
			mm,
			cm,
			meter,
			inch,
			mil
		}

		/// <summary>
		/// Linear Dimension structure
		/// </summary>
		public struct LinearDimension {
			/// <summary>
			/// The value of the distance in Microns
			/// </summary>
			public decimal _Microns;

			/// <summary>
			/// Distance constructor - it initializes the distance value according to the unit of distance specified by the third argument (um/mm/cm/meter/inch/mil)
			/// This constructor is useful when the actual distance is a whole number
			/// </summary>
			/// <param name="d">The integral distance</param>
			/// <param name="e">The Dimension Unit type</param>
			/// <remarks>This constructor is useful for initiailizing the structure without processing</remarks>
			LinearDimension(decimal d, eDimensionUnits e) {
				// All units are stored as microns: an inch is 25,400 um and a mil is 25.4 um. An
				// unknown unit gives 0.
				switch (e) {
					case eDimensionUnits.um:
						this._Microns = (decimal)d;
						break;
					case eDimensionUnits.mm:
						this._Microns = (decimal)d * (decimal)1000.0;
						break;
					case eDimensionUnits.cm:
						this._Microns = (decimal)d * (decimal)10000.0;
						break;
					case eDimensionUnits.meter:
						this._Microns = (decimal)d * (decimal)(1000 * 1000.0);
						break;
					case eDimensionUnits.inch:
						// The double product is converted to decimal, which keeps 15 significant
						// digits, so the factors come out as exactly 25400 and 25.4.
						this._Microns = (decimal)d * (decimal)(1000 * 25.4);
						break;
					case eDimensionUnits.mil:
						this._Microns = (decimal)d * (decimal)(1000 * 0.0254);
						break;
					default:
						this._Microns = (decimal)0.0;
						break;
				}
			}

			/// <summary>
			/// Distance constructor - it initializes the distance value in mm
			/// This constructor is useful when the actual distance is a whole number
			/// </summary>
			/// <param name="d">The integral distance</param>
			LinearDimension(decimal d) {
				// Without a unit the value is taken as millimeters, so 2.5 gives 2500 um.
				this._Microns = (decimal)d * (decimal)1000.0;
			}

			/// <summary>
			/// Distance in Microns
			/// </summary>
			public decimal um {
				get {
					return ((decimal)this._Microns);
				}
				set {
					this._Microns = (decimal)value;
				}
			}

			/// <summary>
			/// Distance in millimeters
			/// </summary>
			public decimal mm {
				get {
					return ((decimal)this._Microns / (decimal)1000.0);
				}
				set {
					this._Microns = (decimal)value * (decimal)1000.0;
				}
			}

			/// <summary>
			/// Distance in centimeters
			/// </summary>
			public decimal cm {
				get {
					return ((decimal)this._Microns / (decimal)10000.0);
				}
				set {
					this._Microns = (decimal)value * (decimal)10000.0;
				}
			}

			/// <summary>
			/// Distance in meters
			/// </summary>
			public decimal meter {
				get {
					return ((decimal)this._Microns / (decimal)(1000 * 1000.0));
				}
				set {
					this._Microns = (decimal)value * (decimal)(1000 * 1000.0);
				}
			}

			/// <summary>
			/// Distance in mils (1000*inches)
			/// </summary>
			public decimal mil {
				get {
					// Divides by 25.4, so 254 um reads as 10 mil.
					return ((decimal)this._Microns / (decimal)(1000 * 0.0254));
				}
				set {
					this._Microns = (decimal)value * (decimal)(1000 * 0.0254);
				}
			}

			/// <summary>
			/// Distance in inches
			/// </summary>
			public decimal inch {
				get {
					return ((decimal)this._Microns / (decimal)(1000 * 25.4));
				}
				set {
					this._Microns = (decimal)value * (decimal)(1000 * 25.4);
				}
			}
		}

		/// <summary>
		/// GateCapabilities
		/// </summary>
		public struct GateCapabilities {
			public string Name;
			public int Count;
			public string[] CanFollow;

			public GateCapabilities(string name, int count, string[] canfollow) {
				this.Name = name;
				this.Count = count;
				this.CanFollow = canfollow;
			}
		}

		/// <summary>
		/// Capabitities
		/// </summary>
		public class Capabilities {
			/// <summary>
			/// Sample Rates
			/// </summary>
			public Frequency[] SampleRates = null;
			/// <summary>
			/// Input Range per channel
			/// </summary>
			public ChanCaps[] Channels = null;

			/// <summary>
			/// ctor
			/// </summary>
			public Capabilities() {
			}
		}
	}
}
