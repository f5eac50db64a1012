using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsAPI
{
    /// <summary>
    /// Parameters for AL8xGT boards.
    /// </summary>
    /// <remarks>
    /// You should use this to determine how to capture the incoming signal.
    /// </remarks>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ChanParams_AL8xGT : ChanParams
    {

        /// <summary>
        /// Variable indicates the offset applied to the input
        /// signal. It has a fine resolution (12.2 µV).
        /// Used to offset the baseline of the incoming signal.
        /// This is a fine offset value, in units of LSBs (=12.2 µV)
        /// </summary>
        public Int16 InputOffset;

        /// <summary>
        /// Indicates whether the B-Gain setting is used.
        /// </summary>
        public bool UsedBGain;

        /// <summary>
        /// This value is the step gain, must be from 0 to 7,
        /// corresponding to 0dB, +6dB, +12dB, +18dB, +24dB, +30dB, +36dB, +42dB.
        /// Higher is greater gain.
        /// </summary>
        public int StepGain;

        /// <summary>
        /// This value is the fine gain, must be from 0 to 15,
        /// corresponding to 0dB, +1.5dB, +3dB.. etc up to +22.5dB in 1.5dB increments.
        /// Higher is greater gain.
        /// </summary>
        public int FineGain;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ChanParams_AL8xGT()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="c">Another ChanParams_AL8xGT object to copy from.</param>
        public ChanParams_AL8xGT(ChanParams_AL8xGT c)
            : base(c)
        {
            // This copies the fields specific to this type after the base constructor has copied
            // the common ones. A new field must be added here, or Clone will drop it.
            InputOffset = c.InputOffset;
            UsedBGain = c.UsedBGain;
            StepGain = c.StepGain;
            FineGain = c.FineGain;
        }

        /// <summary>
        /// Clone function.
        /// </summary>
        /// <returns>New object of the same type</returns>
        public override object Clone()
        {
            // Clone goes through the copy constructor, so it yields a new ChanParams_AL8xGT with
            // the same base and gain settings.
            return new ChanParams_AL8xGT(this);
        }
    }
}
