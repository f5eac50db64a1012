using System;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Byte, word and dword access at a byte offset of a mapped register window (ALPLX_Base).
    /// </summary>
    public interface ISizedRegister
    {
        byte Get_byte(int Address);
        UInt16 Get_ushort(int Address);
        UInt32 Get_uint(int Address);
        void Set_byte(int Address, byte V);
        void Set_ushort(int Address, UInt16 V);
        void Set_uint(int Address, UInt32 V);
    }

    /// <summary>
    /// A PCI bridge driver (ALPLX_35/44/52/63/71), as PCIBus holds it in P.
    /// </summary>
    public interface IPlx : ISizedRegister, IDisposable
    {
        int[] PciConfigRegs { get; }
        void Reset();
        void SoftReset();
        void SerialEepromRead(byte[] buffer);
        RETURN_CODE DmaStatus(int Channel);
        RETURN_CODE DmaOpen(int Channel);
        RETURN_CODE DmaClose(int Channel);
        RETURN_CODE DmaControl(int Channel, eDMA_COMMAND Cmd);
        void DoDMATransferWithSize(byte[] buffer, int Size);
        unsafe void DoDMATransferWithSize(void* buffer, int Size);
        string PLXDumpRegs();
        byte PLXReadByte(int address);
        UInt32 Get_PLX_uint(int Address);
    }

    /// <summary>
    /// The companion 8111 bridge (ALPLX52_8111, ALPLX63_8111, ALPLX71_8111) and its SIP EEPROM.
    /// </summary>
    public interface ISIP : IDisposable
    {
        byte SIPEepromStatus();
        void SerialSIPEepromRead(byte[] buffer);
        void SerialSIPEepromWrite(byte[] buffer);
    }

    /// <summary>
    /// A bridge found by GenericALPLXFactory (GenericALPLX_44/52/63/71).
    /// </summary>
    public interface IGenericALPLX
    {
    }

    /// <summary>
    /// A register field (TRegister): Get returns the field shifted down to bit 0, Set writes it.
    /// </summary>
    public interface IRegister
    {
        uint Get();
        void Set(uint V);
    }

    /// <summary>
    /// An I2C master. send_cmd clocks one byte out of or into Data; the command bits are those of
    /// I2C_CMD (START, STOP, READ, SEND_ACK, WRITE) and it returns true when the byte was
    /// acknowledged.
    /// </summary>
    public interface II2C
    {
        byte Data { get; set; }
        bool send_cmd(byte command);
    }

    /// <summary>
    /// The I2C commands that EEPROM_24xx64 sends, made of the I2C_CMD bits.
    /// </summary>
    public static class II2Ccmds
    {
        /// <summary>Start, then write Data.</summary>
        public const byte WR = I2C_CMD.START | I2C_CMD.WRITE;
        /// <summary>Start, write Data, then stop.</summary>
        public const byte WRSTOP = I2C_CMD.START | I2C_CMD.WRITE | I2C_CMD.STOP;
        /// <summary>Write Data within a transfer, with no start and no stop.</summary>
        public const byte WRNACK = I2C_CMD.WRITE;
        /// <summary>Write Data, then stop.</summary>
        public const byte STOP = I2C_CMD.WRITE | I2C_CMD.STOP;
        /// <summary>Read a byte into Data and acknowledge it, so the device sends the next.</summary>
        public const byte ACK = I2C_CMD.READ | I2C_CMD.SEND_ACK;
        /// <summary>Read the last byte into Data without acknowledge, then stop.</summary>
        public const byte NACKSTOP = I2C_CMD.READ | I2C_CMD.STOP;
    }

    /// <summary>
    /// A DAC with one or more channels, indexed by channel.
    /// </summary>
    public interface IDAC
    {
        void PowerUp();
        void SetSettleTime(byte chan, int value);
        int SettleTime { get; set; }
        int MaxValue { get; }
        int MinValue { get; }
        int Resolution { get; }
        ushort this[byte index] { get; set; }
    }

    /// <summary>
    /// The FPGA register through which a serial DAC (Max5306, Max504) is written.
    /// </summary>
    public interface IRegDAC
    {
        bool Busy { get; }
        ushort Data { set; }
    }

    /// <summary>
    /// The bit-banged lines of a serial EEPROM (EEPROM_93CS56): clock, chip select, data in,
    /// data out and enable.
    /// </summary>
    public interface ISerialEEProm
    {
        byte UPCLK { get; set; }
        byte UPCS { set; }
        byte UPDATA { get; }
        byte UPDRIVE { set; }
        byte UPEN { set; }
    }
}
