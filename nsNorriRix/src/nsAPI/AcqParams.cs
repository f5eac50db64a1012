/*
 * Holds the trigger, buffer, transfer-size, per-channel and processing settings for one
 * acquisition. The copy constructor, which Clone and the derived copy constructors build on, runs
 * under a lock on the source, so another thread that locks the same instance cannot change fields
 * partway through a copy. Processing and each ChanParams entry are cloned rather than shared.
 */
using System;

using nsNorriRix;
namespace nsNorriRix.nsAPI
{
	[Serializable]
	public partial class AcqParams : ICloneable
	{
		public eTrigMode	TriggerMode;
		public eTrigEdge	TriggerEdge;
		public double		PreviousPulseBuffer;
		public uint			WaveformSamples;
		public double		TriggerINHBuffer;
		public int			ResultPacketSize;
		public uint 		TriggerCount;
		public uint			ResultPackets;
		public uint			FrameSize;
		public uint			RTGTransferSize;
	    public uint         RTGEncTransferSize;
		public uint			RTGResultSize;
		public ChanParams[] ChanParams;
		public ProcessingSetup Processing;

		virtual public object Clone()
		{
			return new AcqParams(this);
		}

		public AcqParams()
		{
			// Neither constructor leaves Processing null; ChanParams stays null here until a
			// derived constructor such as AcqParams_AL212's fills it.
			Processing = new ProcessingSetup();
		}

		public AcqParams(AcqParams ap)
		{
			Processing = new ProcessingSetup();
			lock(ap)
			{
				TriggerMode = ap.TriggerMode;
				TriggerEdge = ap.TriggerEdge;
				PreviousPulseBuffer = ap.PreviousPulseBuffer;
				WaveformSamples = ap.WaveformSamples;
				TriggerINHBuffer = ap.TriggerINHBuffer;
				ResultPacketSize = ap.ResultPacketSize;
				TriggerCount = ap.TriggerCount;
				ResultPackets = ap.ResultPackets;
				FrameSize = ap.FrameSize;
				RTGTransferSize = ap.RTGTransferSize;
				RTGEncTransferSize = ap.RTGEncTransferSize;
				RTGResultSize = ap.RTGResultSize;
                EncChan = ap.EncChan;
                EncHysteresis = ap.EncHysteresis;
                EncEnable = ap.EncEnable;
                EncInhibit = ap.EncInhibit;
                EncDiv = ap.EncDiv;
                EncSource = ap.EncSource;
                TimestampPresent = ap.TimestampPresent;
                TimestampFreeRun = ap.TimestampFreeRun;

				// Replaces the placeholder made above; the as-cast yields null if Clone returns
				// some other type.
				Processing = ap.Processing.Clone()as ProcessingSetup;

				// Throws NullReferenceException if the source's ChanParams is null.
				ChanParams = new ChanParams[ap.ChanParams.Length];
				for(int i = 0 ; i < ap.ChanParams.Length; i++)
					ChanParams[i] = (ChanParams)ap.ChanParams[i].Clone();
			}
		}
	}
}
