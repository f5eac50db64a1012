using System;

namespace nsNorriRix.nsHardware
{
	/// <summary>
	/// One channel's waveform of a trigger, as the board classes copy it out of the DMA data.
	/// </summary>
	[Serializable]
	public class Waveform
	{
		public enum eDataType
		{
			Signed8Bit = 0,
			Signed16Bit = 1
		}

		/// <summary>
		/// RF is the raw signal, Video the rectified (video) one; the boards cast their video flag
		/// (0 or 1) to it.
		/// </summary>
		public enum eWFType
		{
			RF = 0,
			Video = 1
		}

		/// <summary>
		/// The samples as bytes; a 16-bit sample takes two bytes, low byte first.
		/// </summary>
		public byte[] Data;
		public eDataType DataType;
		public eWFType WFType;

		/// <summary>
		/// True when this is a full (whole acquisition) download rather than the waveform window.
		/// </summary>
		public bool FullWaveform;

		/// <summary>
		/// Sample position of Data[0] counted from the trigger.
		/// </summary>
		public double WaveformDataStartFromTrigger;

		/// <summary>
		/// In a full download, the number of samples before the start of the waveform window.
		/// </summary>
		public int FWDExtraSamplesAtStart;

		/// <summary>
		/// Number of samples in Data, from its byte length and DataType.
		/// </summary>
		public int NumDataPoints
		{
			get
			{
				if (DataType == eDataType.Signed16Bit)
					return Data.Length / 2;
				return Data.Length;
			}
		}
	}

	/// <summary>
	/// Result DWord of a follower: bit 31 is set when the threshold crossing was found, and the
	/// low 31 bits are its time of flight in samples.
	/// </summary>
	[Serializable]
	public class HWFollowerResult
	{
		public string Name;
		public int Channel;
		public bool Found;
		public int TOF;

		public void SetData(uint Data)
		{
			Found = ((Data & 0x80000000) == 0x80000000);
			TOF = (int)(Data & (UInt32)0x7FFFFFFF);
		}
	}

	/// <summary>
	/// A hardware gate's setup and its five result DWords: word 0 holds the positive peak
	/// amplitude in the high 16 bits and the negative one in the low 16 bits; words 1 to 4 are the
	/// positive peak, negative peak, rising edge and falling edge, each with bit 31 as its found
	/// flag and the time of flight in the low 31 bits.
	/// </summary>
	[Serializable]
	public class HWGateResult
	{
		public int Start;
		public int Length;
		public int Threshold;
		public int ConsiderThreshold;

		public string Name;
		public string ParentName;
		public bool Enabled;
		public int Channel;

		public short PPA;
		public short NPA;
		public bool PPF;
		public int TOFPP;
		public bool NPF;
		public int TOFNP;
		public bool REF;
		public int TOFRE;
		public bool FEF;
		public int TOFFE;

		public HWGateResult()
		{
			Name = "NUL";
			ParentName = "NUL";
			Enabled = false;
		}

		/// <summary>
		/// Data must hold the five result words.
		/// </summary>
		public HWGateResult(uint[] Data) : this()
		{
			SetData(Data);
		}

		public void SetData(uint[] Data)
		{
			PPA = (short)(Data[0] >> 16);
			NPA = (short)(Data[0] & (UInt32)0x0000FFFF);
			PPF = ((Data[1] & 0x80000000) == 0x80000000);
			TOFPP = (int)(Data[1] & (UInt32)0x7FFFFFFF);
			NPF = ((Data[2] & 0x80000000) == 0x80000000);
			TOFNP = (int)(Data[2] & (UInt32)0x7FFFFFFF);
			REF = ((Data[3] & 0x80000000) == 0x80000000);
			TOFRE = (int)(Data[3] & (UInt32)0x7FFFFFFF);
			FEF = ((Data[4] & 0x80000000) == 0x80000000);
			TOFFE = (int)(Data[4] & (UInt32)0x7FFFFFFF);
		}
	}

	/// <summary>
	/// What a board returns for one trigger: a waveform per channel, the followers' and gates'
	/// results and the status words read from the DMA data. ap is the parameter set it was
	/// collected with.
	/// </summary>
	[Serializable]
	public class Result
	{
		public object ap;
		public Waveform[] Waveforms;
		public HWFollowerResult[] Followers;
		public HWGateResult[] Gates;

		/// <summary>
		/// The marker DWord that closed the trigger's block.
		/// </summary>
		public int Status;
		public int EncoderValue;
		public int HighTime;
		public int LowTime;
		public int NumberOfTriggerOverruns;

		/// <summary>
		/// Sample rate in MHz.
		/// </summary>
		public decimal SampleRate;

		/// <summary>
		/// Objects the caller attaches to this result; passed on to the API result.
		/// </summary>
		public object[] BackReference;

		/// <summary>
		/// WaveformLength is the byte length of each channel's Data. Every follower and gate slot
		/// is filled, with gates starting disabled.
		/// </summary>
		public Result(object ap, int WaveformLength, int NumFollowers, int NumGates, int NumChannels)
		{
			this.ap = ap;

			Waveforms = new Waveform[NumChannels];
			for (int i = 0; i < Waveforms.Length; i++)
			{
				Waveforms[i] = new Waveform();
				Waveforms[i].Data = new byte[WaveformLength];
			}

			Followers = new HWFollowerResult[NumFollowers];
			for (int i = 0; i < Followers.Length; i++)
				Followers[i] = new HWFollowerResult();

			Gates = new HWGateResult[NumGates];
			for (int i = 0; i < Gates.Length; i++)
				Gates[i] = new HWGateResult();
		}
	}
}
