using System;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
    /// <summary>
    /// Default timing constants; the virtual members let board-specific classes override them.
    /// </summary>
    public class Constants_AL8xGT
    {
        public Constants_AL8xGT(long MemoryAmount)
        {
            _AmountOfMemory = MemoryAmount;
        }

        private long _AmountOfMemory;  // The Memory quantity in bytes

        public virtual long AmountOfMemory
        {
            get
            {
                return _AmountOfMemory;
            }
        }

        public virtual int NumChannels
        {
            get
            {
                return 1;
            }
        }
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

        public virtual int BlockSize 
        {
            get
            {
                return 1024;
            } 
        }

        public virtual double SamplingRate //MHz
        {
            get
            {
                return 1000.0;
            } 
        }

        /// <summary>
        /// The numChan value selects the table: 0 means 4 channels, and 1 and 2 mean 1 and 2
        /// channels. Any other value gives 0. Results are signed sample-offset corrections for each
        /// trigger mode.
        /// </summary>
        public virtual int AcqOffsetCorrection_AR_10(eTriggerMode mode, int numChan)
        {
            if (numChan == 2) //2 Channel
            {
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return (1);
                    case eTriggerMode.ManualSoftware:
                        return (1);
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return (1);
                    case eTriggerMode.InternalRepRate:
                        return (1);
                    case eTriggerMode.SMC:
                        return (3);
                    case eTriggerMode.SMC_Sync:
                        return (3);
                    case eTriggerMode.BNC:
                        return (-22);
                    case eTriggerMode.BNC_Sync:
                        return (-22);
                    case eTriggerMode.Encoder:       //Using threshold val since its a steup value.
                        return (-2); 
                    case eTriggerMode.Threshold:     //Using defined thresh crossing for this one
                        return (-38);               //STATIC DELAY FOR NOW, 7/7/2008
                    case eTriggerMode.A_Threshold:     //Using defined thresh crossing for this one
                        return (-38);               //STATIC DELAY FOR NOW, 7/7/2008
                    case eTriggerMode.B_Threshold:     //Using defined thresh crossing for this one
                        return (-38);               //STATIC DELAY FOR NOW, 7/7/2008
                    default:
                        return (0);             // Compiler wants it
                }
            }
            else if (numChan == 1) //1 Channel
            {
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return (-5);
                    case eTriggerMode.ManualSoftware:
                        return (-5);
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return (-5);
                    case eTriggerMode.InternalRepRate:
                        return (-5);
                    case eTriggerMode.SMC:
                        return (-2);
                    case eTriggerMode.SMC_Sync:
                        return (-2);
                    case eTriggerMode.BNC:
                        return (-28);
                    case eTriggerMode.BNC_Sync:
                        return (-28);
                    case eTriggerMode.Encoder:       //Using threshold val since its a steup value.
                        return (-2); 
                    case eTriggerMode.Threshold:     //Using defined thresh crossing for this one
                        return (-44);
                    case eTriggerMode.A_Threshold:     //Using defined thresh crossing for this one
                        return (-44);
                    case eTriggerMode.B_Threshold:     //Using defined thresh crossing for this one
                        return (-44);
                    default:
                        return (0);             // Compiler wants it
                }
            }
            else if (numChan == 0) //4 Channel
            {
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return (2);
                    case eTriggerMode.ManualSoftware:
                        return (2);
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return (2);
                    case eTriggerMode.InternalRepRate:
                        return (2);
                    case eTriggerMode.SMC:
                        return (8);
                    case eTriggerMode.SMC_Sync:
                        return (8);
                    case eTriggerMode.BNC:
                        return (-43);
                    case eTriggerMode.BNC_Sync:
                        return (-43);
                    case eTriggerMode.Encoder:       //Using threshold val since its a steup value.
                        return (-2); 
                    case eTriggerMode.Threshold:     //Using defined thresh crossing for this one
                        return (-76);                //Estimated for now, 7/7/2008
                    case eTriggerMode.A_Threshold:     //Using defined thresh crossing for this one
                        return (-76);                //Estimated for now, 7/7/2008
                    case eTriggerMode.B_Threshold:     //Using defined thresh crossing for this one
                        return (-76);                //Estimated for now, 7/7/2008
                    default:
                        return (0);             // Compiler wants it
                }
            }
            else
                return 0;
        }
        /// <summary>
        /// Same layout as AcqOffsetCorrection_AR_10, with the values used when HighSpeed is true.
        /// </summary>
        public virtual int AcqOffsetCorrection_AR_15(eTriggerMode mode, int numChan)
        {
            if (numChan == 2) //2 Channel
            {
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return (3);
                    case eTriggerMode.ManualSoftware:
                        return (3);
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return (3);
                    case eTriggerMode.InternalRepRate:
                        return (3);
                    case eTriggerMode.SMC:
                        return (7);
                    case eTriggerMode.SMC_Sync:
                        return (7);
                    case eTriggerMode.BNC:
                        return (-30);
                    case eTriggerMode.BNC_Sync:
                        return (-30);
                    case eTriggerMode.Encoder:       //Using threshold val since its a steup value.
                        return (-2); 
                    case eTriggerMode.Threshold:     //Using defined thresh crossing for this one
                        return (-38);               //STATIC DELAY FOR NOW, 7/7/2008
                    case eTriggerMode.A_Threshold:     //Using defined thresh crossing for this one
                        return (-38);               //STATIC DELAY FOR NOW, 7/7/2008
                    case eTriggerMode.B_Threshold:     //Using defined thresh crossing for this one
                        return (-38);               //STATIC DELAY FOR NOW, 7/7/2008
                    default:
                        return (0);             // Compiler wants it
                }
            }
            else if (numChan == 1) //1 Channel
            {
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return (-3);
                    case eTriggerMode.ManualSoftware:
                        return (-3);
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return (-3);
                    case eTriggerMode.InternalRepRate:
                        return (-3);
                    case eTriggerMode.SMC:
                        return (0);
                    case eTriggerMode.SMC_Sync:
                        return (0);
                    case eTriggerMode.BNC:
                        return (-36);
                    case eTriggerMode.BNC_Sync:
                        return (-36);
                    case eTriggerMode.Encoder:       //Using threshold val since its a steup value.
                        return (-2); 
                    case eTriggerMode.Threshold:     //Using defined thresh crossing for this one
                        return (-44);
                    case eTriggerMode.A_Threshold:     //Using defined thresh crossing for this one
                        return (-44);
                    case eTriggerMode.B_Threshold:     //Using defined thresh crossing for this one
                        return (-44);
                    default:
                        return (0);             // Compiler wants it
                }
            }
            else if (numChan == 0) //4 Channel
            {
                switch (mode)
                {
                    case eTriggerMode.Software:
                        return (8);
                    case eTriggerMode.ManualSoftware:
                        return (8);
                    case eTriggerMode.SoftwareSMCOutDisable:
                        return (8);
                    case eTriggerMode.InternalRepRate:
                        return (8);
                    case eTriggerMode.SMC:
                        return (15);
                    case eTriggerMode.SMC_Sync:
                        return (15);
                    case eTriggerMode.BNC:
                        return (-59);
                    case eTriggerMode.BNC_Sync:
                        return (-59);
                    case eTriggerMode.Encoder:       //Using threshold val since its a steup value.
                        return (-2); 
                    case eTriggerMode.Threshold:     //Using defined thresh crossing for this one
                        return (-76);               //Estimated for now, 7/7/2008
                    case eTriggerMode.A_Threshold:     //Using defined thresh crossing for this one
                        return (-76);               //Estimated for now, 7/7/2008
                    case eTriggerMode.B_Threshold:     //Using defined thresh crossing for this one
                        return (-76);               //Estimated for now, 7/7/2008
                    default:
                        return (0);             // Compiler wants it
                }
            }
            else
                return (0);
        }
        public virtual int AcqOffsetCorrection_AR(eTriggerMode mode, int numChan, bool HighSpeed)
        {
            //Since this is still an abstract class, we really don't know which card we are dealing with.
            //We have to use the structure to help us here
            //Here we are assuming that if the board is running in 1GS/s mode we are using a 1.5GHz card, else we are using a 1.0GHz card
            //This decision is based on module analysis. Please see module notes for timing diagram of each mode on each card.
            //Theoreticaly there should be no difference in timing between two types of cards, but physical layout did affect setup and holt time. 
            if ( HighSpeed == true )
                return AcqOffsetCorrection_AR_15(mode, numChan);
            else
                return AcqOffsetCorrection_AR_10(mode, numChan);
        }
        /// <summary>
        /// Only decimation settings 1 and 2 have a correction; every other value returns 0.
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
                case 3:     //no specifications anywhere
                    return 0;
                case 4:     //no specifications anywhere
                    return 0;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Only interpolation factors 1, 2 and 4 are accepted; any other value throws.
        /// </summary>
        public virtual int IntOffset_AR(int InterpFactor)
        {
            switch (InterpFactor)
            {
                //Data taken from spec AL_8xGT_High_Speed_102.xls
                case 1: return (0);
                case 2: return (4);
                case 4: return (4);
                default:
                    throw new exHardware("<IntOffset_AR> Invalid IntFactor");
            }
        }
        /// <summary>
        /// Only interpolation factors 1, 2 and 4 are accepted; any other value throws.
        /// </summary>
        public virtual int ILengthCorrection_SR(int InterpFactor)
        {
            switch (InterpFactor)
            {
                //Data taken from spec
                case 1: return (0);
                case 2: return (27);
                case 4: return (63);
                default:
                    throw new exHardware("<ILengthCorrection_SR> Invalid IntFactor");
            }
        }
    }
}
