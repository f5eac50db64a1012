/*
 * Supplies size, rate and timing-correction constants for an acquisition board as virtual members,
 * so a derived class can override single values for other hardware while the private constants
 * stay fixed. Scalar properties return fixed defaults. The correction methods look up signed
 * integer offsets by trigger mode, channel-count code, and decimation or interpolation factor.
 * AcqOffsetCorrection_AR picks one of two mode tables on its HighSpeed flag. Unlisted channel
 * codes, trigger modes or decimation steps fall through to 0, while an unsupported interpolation
 * factor throws exHardware.
 */
namespace nsNorriRix.nsHardware.nsALShell
{
	/// <summary>
	/// Summary description for Constants_ALShell.
	/// </summary>
	public class Constants_ALShell
	{
		
		// This has been re-written such that properties return 
		// virtual values Internal constants are reference
		// merely by names (which is overriden in derivative classes
		// to record alternative hardware configurations

		private const int LNG_NUM_CHANNELS = 2;
		/// <summary>
		/// These three values are used only as the numChan keys that choose a table in the offset
		/// correction methods; NumChannels returns its own literal instead.
		/// </summary>
		private const int SHRT_NUM_CHANNELS = 1;
		private const int NONE_NUM_CHANNELS = 0;
		private const int ALSHELL_BLOCKSIZE = 1024;
		private const double ALSHELL_SAMPLINGRATE = 1000d;

		/// <summary>
		/// Set only by the constructor, and the base class reports it unchanged through
		/// AmountOfMemory.
		/// </summary>
		private long _AmountOfMemory;

		public Constants_ALShell(long MemoryAmount)
		{
			_AmountOfMemory=MemoryAmount;

		}


        public virtual long AmountOfMemory
		{
			get
			{
				return _AmountOfMemory;
			}
		}		

        /// <summary>
        /// Returns the literal 1 rather than one of the channel-count constants, so a derived class
        /// must override it to report another count.
        /// </summary>
        public virtual int NumChannels
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// This base default of 0 is shared by the three correction properties below; only an
        /// override supplies a nonzero value.
        /// </summary>
        public virtual int PrePostBoundary_AR
        {
            get
            {
                return 0;
            }
        }

        public virtual int ALengthCorrection_AR
        {
            get
            {
                return 0;
            }
        }

        public virtual int WFLengthCorrection_SR
        {
            get
            {
                return 0;
            }
        }

        public virtual int NumBytesPerSample
        {
            get
            {
                return 1;
            }
        }
 
        /// <summary>
        /// BlockSize and SamplingRate return the private constants 1024 and 1000.0, so a derived
        /// class changes them by overriding the property, since the constants cannot be changed.
        /// </summary>
        public virtual int BlockSize
        {
            get
            {
                return ALSHELL_BLOCKSIZE;
            }
        }

        public virtual double SamplingRate
        {
            get
            {
                return ALSHELL_SAMPLINGRATE;
            }
        }


        /// <summary>
        /// Table for the path without HighSpeed. The four software and internal-rate modes share
        /// one value, SMC and SMC_Sync share another, BNC and BNC_Sync another, and the three
        /// threshold modes another, while Encoder gives -2 for every channel code.
        /// </summary>
        public virtual int AcqOffsetCorrection_AR_10(eTriggerMode mode,int numChan)
		{
            // Each branch holds a switch with no default. A mode missing from that switch leaves
            // the switch and reaches the final return 0, and so does any numChan other than 2, 1
            // or 0.
            if (numChan==LNG_NUM_CHANNELS)
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return 1;
                    case eTriggerMode.ManualSoftware:
                        return 1;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return 1;
                    case eTriggerMode.InternalRepRate:
                        return 1;
                    case eTriggerMode.SMC:
                        return 3;
                    case eTriggerMode.SMC_Sync:
                        return 3;
                    case eTriggerMode.BNC:
                        return -22;
                    case eTriggerMode.BNC_Sync:
                        return -22;
                    case eTriggerMode.Encoder:
                        return -2;
                    case eTriggerMode.Threshold:
                        return -38;
                    case eTriggerMode.A_Threshold:
                        return -38;
                    case eTriggerMode.B_Threshold:
                        return -38;
                }
            else if (numChan==SHRT_NUM_CHANNELS)
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return -5;
                    case eTriggerMode.ManualSoftware:
                        return -5;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return -5;
                    case eTriggerMode.InternalRepRate:
                        return -5;
                    case eTriggerMode.SMC:
                        return -2;
                    case eTriggerMode.SMC_Sync:
                        return -2;
                    case eTriggerMode.BNC:
                        return -28;
                    case eTriggerMode.BNC_Sync:
                        return -28;
                    case eTriggerMode.Encoder:
                        return -2;
                    case eTriggerMode.Threshold:
                        return -44;
                    case eTriggerMode.A_Threshold:
                        return -44;
                    case eTriggerMode.B_Threshold:
                        return -44;
                }
            else if (numChan==NONE_NUM_CHANNELS)
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return 2;
                    case eTriggerMode.ManualSoftware:
                        return 2;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return 2;
                    case eTriggerMode.InternalRepRate:
                        return 2;
                    case eTriggerMode.SMC:
                        return 8;
                    case eTriggerMode.SMC_Sync:
                        return 8;
                    case eTriggerMode.BNC:
                        return -43;
                    case eTriggerMode.BNC_Sync:
                        return -43;
                    case eTriggerMode.Encoder:
                        return -2;
                    case eTriggerMode.Threshold:
                        return -76;
                    case eTriggerMode.A_Threshold:
                        return -76;
                    case eTriggerMode.B_Threshold:
                        return -76;
                }
            // Reached for unlisted modes or channel codes, so numChan 3 gives 0 for any mode.
            return 0;
        }

        /// <summary>
        /// High-speed table with the same layout. For each channel code the threshold and Encoder
        /// values match AcqOffsetCorrection_AR_10, but the software, SMC and BNC groups differ: BNC
        /// with numChan 2 gives -30 here and -22 there.
        /// </summary>
        public virtual int AcqOffsetCorrection_AR_15(eTriggerMode mode,int numChan)
        {
            if (numChan==LNG_NUM_CHANNELS)
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return 3;
                    case eTriggerMode.ManualSoftware:
                        return 3;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return 3;
                    case eTriggerMode.InternalRepRate:
                        return 3;
                    case eTriggerMode.SMC:
                        return 7;
                    case eTriggerMode.SMC_Sync:
                        return 7;
                    case eTriggerMode.BNC:
                        return -30;
                    case eTriggerMode.BNC_Sync:
                        return -30;
                    case eTriggerMode.Encoder:
                        return -2;
                    case eTriggerMode.Threshold:
                        return -38;
                        case eTriggerMode.A_Threshold:
                        return -38;
                    case eTriggerMode.B_Threshold:
                        return -38;
                }
            else if (numChan==SHRT_NUM_CHANNELS)
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return -3;
                    case eTriggerMode.ManualSoftware:
                        return -3;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return -3;
                    case eTriggerMode.InternalRepRate:
                        return -3;
                    case eTriggerMode.SMC:
                        return 0;
                    case eTriggerMode.SMC_Sync:
                        return 0;
                    case eTriggerMode.BNC:
                        return -36;
                    case eTriggerMode.BNC_Sync:
                        return -36;
                    case eTriggerMode.Encoder:
                        return -2;
                    case eTriggerMode.Threshold:
                        return -44;
                    case eTriggerMode.A_Threshold:
                        return -44;
                    case eTriggerMode.B_Threshold:
                        return -44;
                }
            else if (numChan==NONE_NUM_CHANNELS)
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return 8;
                    case eTriggerMode.ManualSoftware:
                        return 8;
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return 8;
                    case eTriggerMode.InternalRepRate:
                        return 8;
                    case eTriggerMode.SMC:
                        return 15;
                    case eTriggerMode.SMC_Sync:
                        return 15;
                    case eTriggerMode.BNC:
                        return -59;
                    case eTriggerMode.BNC_Sync:
                        return -59;
                    case eTriggerMode.Encoder:
                        return -2;
                    case eTriggerMode.Threshold:
                        return -76;
                    case eTriggerMode.A_Threshold:
                        return -76;
                    case eTriggerMode.B_Threshold:
                        return -76;
                }
            return 0;
        }

        /// <summary>
        /// HighSpeed chooses the table: (SMC, 1, true) returns 0, and (SMC, 1, false) returns -2.
        /// </summary>
        public virtual int AcqOffsetCorrection_AR(eTriggerMode mode,int numChan,bool HighSpeed)
        {
            if (HighSpeed)
                return AcqOffsetCorrection_AR_15(mode,numChan);
            else
                return AcqOffsetCorrection_AR_10(mode,numChan);

        }

		/// <summary>
		/// Only steps 1 and 2 carry a nonzero correction, -4 and -5. Steps 0, 3 and 4, and any
		/// other value including a negative one, return 0.
		/// </summary>
		public virtual int PrimaryDecimationCorrection_AR(int PrimaryDecimation)
		{
			switch (PrimaryDecimation)
			{
				case 0:
					return 0;
				case 1:
					return -4;
				case 2:
					return -5;
				case 3:
					return 0;
				case 4:
					return 0;
			}
			return 0;
		}

		/// <summary>
		/// Accepts only interpolation factors 1, 2 and 4, and factors 2 and 4 share offset 4. Any
		/// other factor, such as 0 or 3, throws exHardware rather than defaulting to 0 as the
		/// decimation lookup does.
		/// </summary>
		public virtual int IntOffset_AR(int InterpFactor)
		{
			switch (InterpFactor)
			{
				case 1:
					return 0;
				case 2:
					return 4;
				case 4:
					return 4;
				default:
					throw new exHardware("<IntOffset_AR> Invalid IntFactor");
			}

		}

		/// <summary>
		/// Takes the same factors as IntOffset_AR, but the correction grows with the factor: 1
		/// gives 0, 2 gives 27, 4 gives 63. Any other factor throws.
		/// </summary>
		public virtual int ILengthCorrection_SR(int InterpFactor)
		{

			switch (InterpFactor)
			{
				case 1:
					return 0;
				case 2:
					return 27;
				case 4:
					return 63;
				default:
					throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
			}
		}

        
	}
}
