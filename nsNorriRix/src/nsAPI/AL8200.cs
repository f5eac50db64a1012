/*
 * Adapts the AL8200 board to the AL212 API. It builds the hardware board object, chosen by the
 * HighSpeed flag, and the parameter objects, then reports the capabilities. It converts API
 * acquisition parameters into hardware parameters by letting the base copy the common fields and
 * then copying the four AL8200-only fields. AcqParams_AL81G_LG extends AcqParams_AL1G with a gate
 * tree of GateNode_LG nodes and an extra acquisition length.
 */
using System.IO.Ports;
using System.Security;
using nsNorriRix;
using nsNorriRix.nsHardware;

namespace nsNorriRix.nsAPI
{
public class AL8200 : AL212
{
	public AL8200() : this(0)
	{ }

	public AL8200(int boardnumber) : base(boardnumber)
	{ }

	public AL8200(int boardNumber, bool HighSpeed) : base(boardNumber, HighSpeed)
	{	}

	/// <summary>
	/// The board must be built first: both the hardware parameter object and BaseRate are taken
	/// from it. HighSpeed uses the board's own default rate; otherwise the base rate is forced to
	/// 200 MHz.
	/// </summary>
	protected override void CreateObjects(int boardnumber, bool HighSpeed)
	{
		if(HighSpeed)
			board = new nsHardware.nsAL8200.AL8200(boardnumber);
		else
			board = new nsHardware.nsAL8200.AL8200(boardnumber, nsHardware.nsAL212.eBaseRate_AL212.Force_200MHz);
		m_APHW = new nsHardware.AcqParams_AL8200(board);
		m_AP = new AcqParams_AL8200();
		BaseRate = board.hardware.BaseRate;
	}

	protected override AcqResult BuildNewResult(AcqParams ap, int Length)
	{
		return new AcqResult(ap);
	}

	protected override Capabilities MakeCaps()
	{
		Capabilities capability = new Capabilities();
		// Rates hold two multiples and then 256 divisors of BaseRate; with BaseRate 200 (as the
		// 200 MHz option suggests) they run 800, 400, 200, 100, 66.7, down to 200/256.
		capability.SampleRates = new Frequency[2 + 256];
		capability.SampleRates[0] = new Frequency(BaseRate*4.0);
		capability.SampleRates[1] = new Frequency(BaseRate*2.0);
		for(int i = 0; i < 256; i++)
			capability.SampleRates[i + 2] = new Frequency((double)BaseRate/(i+1));

		string[] GateTypes_WithTGC = new string [1];
		GateTypes_WithTGC[0] = "ABS";
		GateCapabilities WithTGC = new GateCapabilities("FA", 2, GateTypes_WithTGC);//Only ABS

		string[] GateTypes_WithoutTGC = new string [2];
		GateTypes_WithoutTGC[0] = "ABS";
		GateTypes_WithoutTGC[1] = "FA";
		GateCapabilities WithoutTGC = new GateCapabilities("FB", 2, GateTypes_WithoutTGC);//ABS, FA

		string[] GateTypes_Windows = new string [3];
		GateTypes_Windows[0] = "ABS";
		GateTypes_Windows[1] = "FA";
		GateTypes_Windows[2] = "FB";
		GateCapabilities DATwindows = new GateCapabilities("DAT", 200, GateTypes_Windows);//ABS, FA, FB

		GateCapabilities[] table = new GateCapabilities[3];
		table[0] = WithTGC;
		table[1] = WithoutTGC;
		table[2] = DATwindows;

		// One channel, with one mode called "Direct"; its TGC table allows 65536 points at a time
		// step of 0.02.
		capability.Channels = new ChanCaps[1];
		capability.Channels[0].Mode = new ChanModes[1];
	    capability.Channels[0].Mode[0].Name = "Direct";
	    capability.Channels[0].Mode[0].TGC = false;
	    capability.Channels[0].Mode[0].ACCoupled = false;
		capability.Channels[0].GateCaps = table;
		capability.Channels[0].TGCCaps.TimeIncrement = new Time(0.02);
		capability.Channels[0].TGCCaps.Available = true;
		capability.Channels[0].TGCCaps.MaxPoints = 65536;

		return capability;
	}

	protected override nsHardware.AcqParams_AL212 BuildapHW(nsHardware.nsAL212.AL212 board)
	{
		return new nsHardware.AcqParams_AL8200(board);
	}

	public override int BitsPerSample { get { return 8; } }
	/// <summary>
	/// Both casts throw InvalidCastException unless ap is an API AcqParams_AL8200 and the base
	/// returns a hardware AcqParams_AL8200.
	/// </summary>
	protected override nsHardware.AcqParams_AL212 AP_To_HW(AcqParams_AL212 ap)
	{
		AcqParams_AL8200 ap_al8200 = (AcqParams_AL8200)ap;

		nsHardware.AcqParams_AL8200 hw_params_al8200 = (nsHardware.AcqParams_AL8200)base.AP_To_HW(ap);

		hw_params_al8200.InternalTriggerDelay = ap_al8200.InternalTriggerDelay;
		hw_params_al8200.SMCTriggerSkip = ap_al8200.SMCTriggerSkip;
		hw_params_al8200.WaveformRelFSF = ap_al8200.WaveformRelFSF1;
		hw_params_al8200.EncEnOnZero = ap_al8200.EncEnOnZero;

    	return hw_params_al8200;
	}
}

public class AcqParams_AL81G_LG : AcqParams_AL1G
{
	public int ExtraAcquisitionLength;

	public AcqParams_AL81G_LG() : base()
	{
		GateTree = new GateNode_LG();
		ExtraAcquisitionLength = 0;
	}

	public AcqParams_AL81G_LG(AcqParams_AL81G_LG ap) : base(ap)
	{
		// The gate tree is cloned, so gates added to the copy don't change the source.
		GateTree = (GateNode_LG)ap.GateTree.Clone();
		ExtraAcquisitionLength = ap.ExtraAcquisitionLength;
	}

	public void AddGate(string ID, Time Start, Time Length, double Threshold,
						string Follows, int Channel, uint Increment, bool EncoderLogic)
	{
		// A null tree, or a gate with ID "ABS", is refused; otherwise the new node goes under the
		// gate named by Follows.
		if(GateTree == null || ID == "ABS")
			throw new exAPI("Can't have the Linear Gate at the Head of the GateTree.");

		GateNode_LG ThisGate = new GateNode_LG(ID, ID, Start, Length, Threshold, Channel, Increment, EncoderLogic);
		GateTree.Add(Follows, ThisGate);
	}

	public override object Clone()
	{
		return new AcqParams_AL81G_LG(this);
	}
}
}
