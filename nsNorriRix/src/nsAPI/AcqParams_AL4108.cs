using nsNorriRix.nsHardware;

namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Threshold (channel) trigger of the AL4108: the source channel, its edge, and the two logic
	/// expressions over the four channels.
	/// </summary>
	public class ThresholdTrigger_AL4108
	{
		public AcqParams_AL4108.eThresholdTriggerSource Source;
		public bool EdgePol;
		public bool LogicExp1Enable;
		public bool LogicExp2Enable;
		public ThresholdTriggerLogicExp_AL4108 LogicExp1;
		public ThresholdTriggerLogicExp_AL4108 LogicExp2;

		public ThresholdTrigger_AL4108()
		{
			LogicExp1 = new ThresholdTriggerLogicExp_AL4108();
			LogicExp2 = new ThresholdTriggerLogicExp_AL4108();
		}

		public ThresholdTrigger_AL4108(ThresholdTrigger_AL4108 t)
		{
			Source = t.Source;
			EdgePol = t.EdgePol;
			LogicExp1Enable = t.LogicExp1Enable;
			LogicExp2Enable = t.LogicExp2Enable;
			LogicExp1 = new ThresholdTriggerLogicExp_AL4108(t.LogicExp1);
			LogicExp2 = new ThresholdTriggerLogicExp_AL4108(t.LogicExp2);
		}
	}

	/// <summary>
	/// Four-channel parameter set of the AL4108. The copy constructor deep-clones each channel and
	/// the threshold trigger under a lock on the source.
	/// </summary>
	public class AcqParams_AL4108 : AcqParams
	{
		public const int NumberChannels = 4;

		public enum eClockSource
		{
			Internal_OutputOff = 0,
			Internal_OutputOn = 1,
			ExternalClock = 2,
			ExternalReference = 3
		};

		public enum eThresholdTriggerSource
		{
			CHA = 0,
			CHB = 1,
			CHC = 2,
			CHD = 3
		};

		public eClockSource ClockSource;
		public ThresholdTrigger_AL4108 ThresholdTrigger;

		public AcqParams_AL4108():base()
		{
			ChanParams = new ChanParams_AL4108[NumberChannels];
			for(int i = 0; i < NumberChannels; i++)
				ChanParams[i] = new ChanParams_AL4108();
			ThresholdTrigger = new ThresholdTrigger_AL4108();
		}
		public AcqParams_AL4108(AcqParams_AL4108 ap):base(ap)
		{
			lock(ap)
			{
				ChanParams = new ChanParams_AL4108[NumberChannels];
				for(int i = 0; i < NumberChannels; i++)
					ChanParams[i] = (ChanParams_AL4108)ap.ChanParams[i].Clone();

				ClockSource = ap.ClockSource;
				ThresholdTrigger = new ThresholdTrigger_AL4108(ap.ThresholdTrigger);
			}
		}

		public override object Clone()
		{
			return new AcqParams_AL4108(this);
		}
	}
}
