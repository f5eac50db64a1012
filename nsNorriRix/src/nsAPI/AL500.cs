using nsNorriRix.nsHardware;

namespace nsNorriRix {
	namespace nsAPI {
		/// <summary>
		/// Base class for the DR500 Software API
		/// </summary>
		public class AL500 : AL1G {

			/// <summary>
			/// Base class for the DR500 Software API
			/// </summary>
			public AL500()
				: this(0) {
			}

			/// <summary>
			/// Base class for the DR500 Software API
			/// </summary>
			/// <param name="boardnumber">The hardware module number, 0 - associated with the primary board</param>
			public AL500(int boardnumber)
				: base(boardnumber) {
			}

			/// <summary>
			/// Create Hardware module and HW Paramters
			/// </summary>
			/// <param name="boardnumber"></param>
			/// <remarks>Call this when overriding the constructor to create the correct type of hardware module and associated Hardware interface parameters</remarks>
			protected override void CreateObjects(int boardnumber) {
				// The board must exist before the parameters, which take it as IProcessingCaps.
				// The cast throws if the board type does not implement it.
				board = new nsHardware.nsAL500.AL500(boardnumber);
				m_APHW = new nsHardware.AcqParams_AL1G((nsHardware.SupportHW.IProcessingCaps)board);
				m_AP = new AcqParams_AL1G();
			}

			/// <summary>
			/// Make Caps
			/// </summary>
			/// <returns></returns>
			protected override Capabilities MakeCaps() {
				Capabilities r;
				r = base.MakeCaps();

				r.SampleRates = new Frequency[256];

				// Entry j-1 holds 1000/(j+1) MHz: 500 MHz first, then 333.3 MHz, down to 3.90625
				// MHz at index 254.
				for (int j = 1; j < 256; j++) {
					r.SampleRates[j-1] = new Frequency(1000.0 / (double)(j + 1));
				}

				return (r);
			}
		}
	}
}
