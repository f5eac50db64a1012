/*
 * Wraps one waveform whose samples are stored either as signed bytes or as shorts, together with
 * its sampling parameters. The constructor that is called fixes dataType. Length and the indexer
 * then read the array that tag names, so callers get short samples either way.
 */
using System;
using nsNorriRix.nsHardware;

namespace nsNorriRix.nsAPI
{
    #region External Usable Classes

    public class PDWaveForm
    {
        private enum eDataType
        {
            Byte,
            Short
        }

        /// <summary>
        /// Set only by the constructors; the array it does not name stays null.
        /// </summary>
        private eDataType dataType;

        private sbyte[] _wfDataByte;
        private short[] _wfDataShort;

        public sbyte[] wfDataByte
        {
            get { return _wfDataByte; }
        }

        public short[] wfDataShort
        {
            get { return _wfDataShort; }
        }


        public PDWFParam wfParams;

        public int Length
        {
            get 
            {
                if(dataType == eDataType.Byte)
                    return wfDataByte.Length;
                else if(dataType == eDataType.Short)
                    return wfDataShort.Length;
                else
                    return 0;
            }
        } 
               
        /// <summary>
        /// Byte samples are widened to short, so an sbyte of -5 comes back as the short -5.
        /// </summary>
        public short this[int index] { 
            get 
            {
                if (dataType == eDataType.Byte)
                    return wfDataByte[index];
                else if (dataType == eDataType.Short)
                    return wfDataShort[index];
                else
                    return 0;
            } 
        }

        public PDWaveForm(sbyte[] data, PDWFParam param)
        {
            // The caller's array reference is kept, so later changes to that array show through
            // this object.
            _wfDataByte = data;
            wfParams = param;
            dataType = eDataType.Byte;
        }

        public PDWaveForm(short[] data, PDWFParam param)
        {
            _wfDataShort = data;
            wfParams = param;
            dataType = eDataType.Short;
        }
    }

    public class PDWFParam
    {
        public Frequency sampRate;
        public Voltage inputRange;
        public int dataBits = 8;
        public Time WFStart;
        public Time AcqStart;

        /// <summary>
        /// dataBits has an initializer of 8, but this constructor, the only one, always replaces it
        /// with bits.
        /// </summary>
        public PDWFParam(Frequency samp_rate, Voltage input_range, Time start, Time acqStart, int bits)
        {
            sampRate = samp_rate;
            inputRange = input_range;
            WFStart = start;
            AcqStart = acqStart;
            dataBits = bits;
        }
    }
    #endregion
}
