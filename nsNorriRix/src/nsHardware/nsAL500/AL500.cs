namespace nsNorriRix.nsHardware.nsAL500
{
	using System;
	using nsNorriRix.nsHardware.nsAL1G;

	/// <summary>
	/// The DR500: AL1G hardware and FPGA under its own device IDs (0x1058, 0x9058).
	/// </summary>
	public class AL500 : AL1G
	{
		public AL500(Int64 BoardNumber) : base(BoardNumber, true)
		{
		}

		protected override void CreateHardware(Int64 BoardNumber, bool LoadRBF)
		{
			hardware = new HW_1G(BoardNumber, LoadRBF);
			if (hardware.FPGA.DeviceID != 0x9058 &&
				hardware.FPGA.DeviceID != 0x1058)
			{
				throw new exHardware("DeviceID does not match an AL500");
			}
		}

		public override String BoardType
		{
			get
			{
				return "AL500";
			}
		}
	}
}
