namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Result of one RTG gate as the API reports it: the gate window and the found flags and times
	/// of flight of its absolute peak and its edges A, B and C.
	/// </summary>
	public class RTGGateResult
	{
		public int Start;
		public int Length;
		public int Threshold;
		public int ConsiderThreshold;
		public short APA;
		public bool APF;
		public int TOFAP;
		public bool ECF;
		public int TOFTC;
		public bool EAF;
		public int TOFTA;
		public bool EBF;
		public int TOFTB;
		public string Name;
		public bool Enabled;

		public RTGGateResult(int start, int length, int thresh, int considerThresh,
			short apa, bool apf, int tofap, bool ecf, int toftc, bool eaf, int tofta,
			bool ebf, int toftb, string name, bool enabled)
		{
			Start = start;
			Length = length;
			Threshold = thresh;
			ConsiderThreshold = considerThresh;
			APA = apa;
			APF = apf;
			TOFAP = tofap;
			ECF = ecf;
			TOFTC = toftc;
			EAF = eaf;
			TOFTA = tofta;
			EBF = ebf;
			TOFTB = toftb;
			Name = name;
			Enabled = enabled;
		}
	}

	/// <summary>
	/// An acquisition result of the AL8xGT_RTG: the normal result plus one entry per enabled RTG
	/// gate.
	/// </summary>
	public class AcqResult_RTG : AcqResult
	{
		public RTGGateResult[] RTGGateResults;

		public AcqResult_RTG(AcqParams ap) : base(ap)
		{
		}
	}
}
