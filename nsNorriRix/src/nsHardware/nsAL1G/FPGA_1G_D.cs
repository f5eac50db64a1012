using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsAL1G
{
    /// <summary>
    /// Support for <b>AL81G_d</b>, the dual channel version of
    /// the LR2000 Series.
    /// </summary>
	public class FPGA_1G_D : FPGA_1G
	{
        
		//========================= Constructors ========================
        //===============================================================

		/// <summary>
		/// Simplified Constuctor for the AL81G_d board driver.
		/// </summary>
		/// <param name="BoardNumber">The Instacal board number to use.</param>
		/// <returns>A reference to an AL81G_d driver.</returns>
		public FPGA_1G_D(long BoardNumber)
			: this(BoardNumber, true)
        {
        }

		/// <summary>
		/// Primary Constructor for the AL81G_d board driver.
		/// </summary>
		/// <param name="BoardNumber">The Instacal board number to use.</param>
		/// <param name="LoadRBF">A boolean indicating whether the constructor should download a new RBF file to the FPGA</param>
		/// <returns>A reference to an AL81G_d driver.</returns>
		public FPGA_1G_D(long BoardNumber, bool LoadRBF)
			: base(BoardNumber, LoadRBF)
        {
        }
  
        /// <summary>
        /// The base registers must exist first; the dual-channel variant then adds registers at
        /// offsets 4 and 8 of P.
        /// </summary>
        protected override void SetupRegisters()
        {
            base.SetupRegisters();

            _PDOFF = new TRegLong((ISizedRegister)P,4);
            _PDGLEN = new TRegLong((ISizedRegister)P,8);
        }

        /// <summary>
        /// Only device IDs 4264 and 4184 use the first tag; every other ID, known or not, falls
        /// through to the "4" tag.
        /// </summary>
        protected override string ConfigTagName(ushort DeviceID)
        {
            if (DeviceID==4264 ||
                DeviceID == 4184)
                return "AL1G_d_RBFFileName";
            else
                return "AL1G4_d_RBFFileName";
        }

        /// <summary>
        /// Uses the same ID split as ConfigTagName, so a config tag and its embedded RBF always
        /// describe the same variant.
        /// </summary>
        protected override string RBFResourceName(ushort DeviceID)
        {
            if (DeviceID==4264 ||
                DeviceID==4184)
				return "nsNorriRix.RBF_Files.al81g_d_0_5_a.rbf";
            else
                return "nsNorriRix.RBF_Files.al81g_d_400_0_5_a.rbf";
        }

    }
}
