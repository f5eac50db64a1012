/*
 * Byte constants for single-bit I2C command and status flags.
 */
namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// I2C command and status bits.
    /// </summary>
    public class I2C_CMD
    {
        public const byte WAS_ACK = 0x20;
        /// <summary>
        /// BUSY and EXECUTE share bit 0x10, so one byte with it set matches both.
        /// </summary>
        public const byte BUSY = 0x10;
        public const byte EXECUTE = 0x10;
        public const byte START = 0x08;
        public const byte STOP = 0x04;
        public const byte SEND_ACK = 0x02;
        public const byte READ = 0x01;
        /// <summary>
        /// WRITE is zero and sets no bit; only READ being clear marks a write.
        /// </summary>
        public const byte WRITE = 0x00;
    }
}
