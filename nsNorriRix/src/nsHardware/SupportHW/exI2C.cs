using System;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// General I2C Hardware exceptions
    /// </summary>
    public class exI2C : System.ApplicationException
    {
        /// <summary>
        /// Default message used when no detail is supplied.
        /// </summary>
        public exI2C()
            : base("General I2C Exception") { }
        public exI2C(string s)
            : base(s) { }
    }
}
