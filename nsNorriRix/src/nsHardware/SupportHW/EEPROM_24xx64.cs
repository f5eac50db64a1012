using System;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Exception class dealing with exceptions that occur while accessing the Memory Serial EEPROM.
    /// </summary>
    public class exEEPROM24xx64 : ApplicationException
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public exEEPROM24xx64()
            : base("Unknown EEPROM 24xx64 Exception")
        {
        }

        /// <summary>
        /// Constructor taking a string as input that is the descriptive information concerning the exception.
        /// </summary>
        /// <param name="s">string description of the exception</param>
        public exEEPROM24xx64(string s)
            : base(s)
        {
        }

    }

    /// <summary>
    /// Handle accesses to a standard 24xx64 EEPROM presented at an interface reference of nsNorriRix.nsHardware.I2C.
    /// </summary>
    [Serializable]
    public class EEPROM_24xx64
    {
        /// <summary>Fixed size of the 24xx64 EEPROM in bytes:  8192 </summary>
        public const int EEPROM_SIZE = 8192;
        /// <summary>Page boundary size of the 24xx64 EEPROM in bytes</summary>
        public const int PAGE_SIZE = 16;

        /// <summary>Given I2C write address for the 24xx64 EEPROM</summary>
        private const byte WADDR = 0xA0;
        /// <summary>Given I2C read address for the 24xx64 EEPROM</summary>
        private const byte RADDR = 0xA1;

        /// <summary>
        /// All traffic uses the fixed device addresses 0xA0 (write) and 0xA1 (read), so only one
        /// 24xx64 on this bus is reachable.
        /// </summary>
        private nsNorriRix.nsHardware.SupportHW.II2C i2c;

        /// <summary>
        /// Public byte[] variable, accessible to directly "stage" modifications, before calling Write to submit the data to the EEPROM.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Normal and only Constructor of this class that takes the nsNorriRix.nsHardware.I2C bus.
        /// 
        /// Constructor will read the entire 24xx64 before returning to caller.
        /// </summary>
        /// <param name="i2c">nsNorriRix.nsHardware.I2C reference to the bus that particular 24xx64</param>
        public EEPROM_24xx64(nsNorriRix.nsHardware.SupportHW.II2C i2c)
        {
            this.i2c = i2c;
            // The buffer always holds exactly EEPROM_SIZE bytes, and the constructor fills it from
            // the device, so construction fails if the bus read fails.
            Data = new byte[EEPROM_SIZE];
            Read();
        }


        /// <summary>
        /// Provides read access to a short from a given byte address in the 24xx64 memory.
        /// 
        /// Note that only the ushort with low byte from address, high byte from address+1 is returned.
        /// 
        /// Call the standard Data access to get two byte return for a given address.
        /// </summary>
        /// <param name="Address">int 0 - (EEPROM_SIZE-1)</param>
        /// <returns>Data containing HIGH:Address+1, LOW:Address</returns>
        public ushort GetShort(int Address)
        {
            // The value is little-endian: Data[Address] is the low byte. Address must be at most
            // EEPROM_SIZE-2 or the index throws. For example, bytes 0x34 then 0x12 give 0x1234.
            return (ushort)((Data[Address + 1] << 8) + Data[Address]);
        }


        /// <summary>
        /// Given a byte array of at least EEPROM_SIZE in elements length, copies the data onto the local data buffer exposed by Data.
        /// </summary>
        /// <param name="Data">byte[] at least EEPROM_SIZE in size</param>
        public void SetData(byte[] Data)
        {
            // Longer arrays are accepted, and only the first EEPROM_SIZE bytes are copied.
            if (Data.Length < EEPROM_SIZE)
                throw new exEEPROM24xx64("Data Array is smaller than the EEPROM size.");

            // The bytes are copied into the existing buffer rather than swapped in, so references
            // to Data held elsewhere stay valid.
            for (int i = 0; i < EEPROM_SIZE; i++)
                this.Data[i] = Data[i];

        }


        /// <summary>
        /// Polls by sending the write address until the device acknowledges. It has no timeout, so
        /// it spins for as long as the device never acks.
        /// </summary>
        private void wait_write_end()
        {
            // check for write end..
            i2c.Data = WADDR;
            while (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WR)) ;
            i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WRSTOP);
        }


        /// <summary>
        /// Writes one page of up to PAGE_SIZE aligned with physical hardware pages.
        /// </summary>
        /// 
        /// <remarks>Never use this method externally as burning to EEPROM a page, above the requested page can get initialized with data coming from the Data buffer.  Simply use the Write() method.</remarks>
        /// 
        /// <param name="address" type="int">Must align within page in EEPROM in the range of [0..EEPROM_SIZE-1], and a multiple of PAGE_SIZE</param>
        /// 
        /// <returns type="bool">True indicates success</returns>
        public bool write_page(int address)
        {
            // The low 4 bits must be zero, which matches PAGE_SIZE 16. For example, 0x20 passes
            // and 0x24 throws.
            if ((address & 0xf) != 0)
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("Page Address must be aligned in write_page: " + address.ToString("X"));

            // Waits for the previous page's internal write cycle to finish before addressing the
            // device again.
            wait_write_end();

            i2c.Data = WADDR;
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WR))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Write Failed");
            }
            // Sends a two-byte word address, high byte first. For example, 0x1A30 is sent as 0x1A
            // and then 0x30.
            i2c.Data = (byte)((address & 0xff00) >> 8);
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WRNACK))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Write Failed");
            }
            i2c.Data = (byte)(address & 0xff);
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WRNACK))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Write Failed");
            }
            // Only the first 15 bytes are sent with acknowledge checks here. The 16th is staged in
            // i2c.Data and goes out with the STOP command.
            for (int i = 0; i < PAGE_SIZE - 1; i++)
            {
                i2c.Data = this.Data[address + i];
                if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WRNACK))
                {
                    i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                    throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Write Failed to Write Data");
                }
            }
            i2c.Data = this.Data[address + PAGE_SIZE - 1];

            i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
            return true;
        }

        /// <summary>
        /// Writes out the data structure to the EEPROM.
        /// </summary>
        public void Write()
        {
            // Writes every page in turn, so a full write always covers all 8192 bytes, 512 pages
            // of 16 bytes each.
            for (int i = 0; i < EEPROM_SIZE; i += PAGE_SIZE)
                write_page(i);
        }

        /// <summary>
        /// Reads the memory from the EEPROM and places it in the local Data buffer.
        /// </summary>
        public void Read()
        {

            // Sets the word address to 0 and then re-addresses in read mode, so the read always
            // starts at byte 0 and runs sequentially.
            i2c.Data = WADDR;
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WR))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Read Failed");
            }
            i2c.Data = 0;
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WRNACK))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Read Failed");
            }
            i2c.Data = 0;
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WRNACK))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Read Failed");
            }
            i2c.Data = RADDR;
            if (!i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.WR))
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.STOP);
                throw new nsNorriRix.nsHardware.SupportHW.exEEPROM24xx64("EEPROM Read Failed");
            }
            // Every byte except the last is acknowledged so the device keeps sending. The final
            // byte is read with NACK+STOP to end the transfer.
            for (int i = 0; i < (EEPROM_SIZE - 1); i++)
            {
                i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.ACK);
                Data[i] = i2c.Data;
            }
            i2c.send_cmd(nsNorriRix.nsHardware.SupportHW.II2Ccmds.NACKSTOP);
            Data[(EEPROM_SIZE - 1)] = i2c.Data;
        }


    }
}
