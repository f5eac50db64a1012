namespace nsAG_Assembly_LORBERIO
{
	/// <summary>
	/// Rectification setting of the AL8200 analogue gates (AcqParams_AL8200_AG.AGRectification and
	/// WFRectification); AL8200_AG writes its value into the rectification fields of
	/// FPGA_8200_AG.
	/// </summary>
	public enum eAG_Rectification : byte
	{
	}
}
