/*
 * Gives byte, 16-bit and 32-bit read and write access to two memory-mapped windows through raw
 * pointers. The Get_ and Set_ accessors work at byte offsets from _MemoryMapAddress. ReadAll,
 * PLXReadByte and the _PLX_ accessors work from _PLXMemoryMapAddress. Both pointers must be set
 * before any accessor is called. The dump methods read the 256 bytes of the PLX window and format
 * them as hex rows of 16 bytes, each row led by its address label.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;

namespace nsNorriRix.nsHardware.SupportHW
{
    [Serializable()]
    public class ALPLX_Base : ISizedRegister
    {
        /// <summary>
        /// The pointer fields are marked NonSerialized, so a deserialized instance holds null
        /// pointers until they are set again.
        /// </summary>
        [NonSerialized]
        protected unsafe byte* _MemoryMapAddress;

        [NonSerialized]
        protected unsafe byte* _PLXMemoryMapAddress;

        [NonSerialized]
        protected unsafe byte* _FPGAMMaddr;

        [NonSerialized]
        protected unsafe byte* _PLXMMaddr;

        /// <summary>
        /// Holds 21 PCI configuration values. PciConfigRegs returns this same array rather than a
        /// copy, so callers can still change its elements.
        /// </summary>
        protected int[] _PciConfigRegs = new int[21];

        protected int DMADesc;

        protected unsafe byte* MemoryMapAddress
        {
            get { return _MemoryMapAddress; }
        }

        /// <summary>
        /// Read only access to PCI config registers.
        /// </summary>
        public int[] PciConfigRegs
        {
            get { return _PciConfigRegs; }
        }

        /// <summary>
        /// Offsets are in bytes from the window base and are not range checked here, so the caller
        /// must keep them inside the mapped window.
        /// </summary>
        public unsafe byte Get_byte(int Address)
        {
            return *(_MemoryMapAddress + Address);
        }

        public unsafe UInt16 Get_ushort(int Address)
        {
            return *((UInt16*)(_MemoryMapAddress + Address));
        }

        public unsafe UInt32 Get_uint(int Address)
        {
            return *((UInt32*)(_MemoryMapAddress + Address));
        }

        public unsafe void Set_byte(int Address, byte V)
        {
            *(_MemoryMapAddress + Address) = V;
        }

        public unsafe void Set_ushort(int Address, UInt16 V)
        {
            *((UInt16*)(_MemoryMapAddress + Address)) = V;
        }

        /// <summary>
        /// The value is stored through an Int32 cast, which keeps the same 32 bits; for example,
        /// 0xFFFFFFFF is stored as -1.
        /// </summary>
        public unsafe void Set_uint(int Address, UInt32 V)
        {
            *((Int32*)(_MemoryMapAddress + Address)) = (Int32)V;
        }

        /// <summary>
        /// Copies the bytes at offsets 0x00 to 0xFF of the PLX window, one byte per read.
        /// </summary>
        private unsafe byte[] ReadAll()
        {
            byte[] r = new byte[256];

            for (int i = 0; i < 256; i++)
                r[i] = *(_PLXMemoryMapAddress + i);

            return r;
        }

        /// <summary>
        /// PLXDumpRegs - For Debugging - returns a string with all of the present  register values (0x00 - 0xFF).
        /// </summary>

        public string PLXDumpRegs()
        {
            byte[] regs = ReadAll();

            string rs = "000: ";

            for (int i = 0; i < 256; i++)
            {
                rs += regs[i].ToString("X2") + " ";
                // Puts a dash between the two halves of a row, after the 8th byte. At the end of
                // each 16-byte row it starts a new line labelled with the next offset, for example
                // 010 after byte 15; after byte 255 no label follows.
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                    rs += "- ";
                if ((((i + 1) % 16) == 0))
                {
                    rs += "\n";
                    if (i < 255)
                        rs += (i + 1).ToString("X3") + ": ";
                }
            }

            return rs;
        }

        public string PLXDumpRegsFull()
        {
            byte[] regs = ReadAll();

            string rs = "000: ";

            for (int i = 0; i < 16; i++)
            {
                rs += regs[i].ToString("X2") + " ";
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                    rs += "- ";
                if ((((i + 1) % 16) == 0))
                {
                    rs += "\n";
                    if (i < 255)
                        rs += (i + 1).ToString("X3") + ": ";
                }
            }
            // Writes each selector 0 to 7 into byte 16 of the FPGA window. After each write the
            // registers are read again and the row prints bytes 0 to 15 of that read.
            for (byte k = 0; k <= 7; k++)
            {
                rs += "\n010: ";
                Set_byte(16, k);
                regs = ReadAll();
                for (int i = 0; i < 16; i++)
                {
                    rs += regs[i].ToString("X2") + " ";
                    if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                        rs += "- ";
                    if ((((i + 1) % 16) == 0))
                    {
                        rs += "\n";
                        if (i < 255)
                            rs += (i + 1).ToString("X3") + ": ";
                    }
                }

            }
            // This block prints bytes 32 to 255 from the last read, which was taken with selector
            // 7 still written.
            rs += "\n020: ";
            for (int i = 32; i < 256; i++)
            {
                rs += regs[i].ToString("X2") + " ";
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                    rs += "- ";
                if ((((i + 1) % 16) == 0))
                {
                    rs += "\n";
                    if (i < 255)
                        rs += (i + 1).ToString("X3") + ": ";
                }
            }
            return rs;
        }

        public unsafe byte PLXReadByte(int address)
        {
            // Only this PLX accessor checks its range; an offset outside 0 to 0xFF throws
            // exBadAddress instead of reading.
            if (address < 0 || address > 0xFF)
                throw new exBadAddress(address);

            return *(_PLXMemoryMapAddress + address);
        }

        public unsafe UInt32 Get_PLX_uint(int Address)
        {
            return *((UInt32*)(_PLXMemoryMapAddress + Address));
        }

        public unsafe void Set_PLX_uint(int Address, UInt32 V)
        {
            *((Int32*)(_PLXMemoryMapAddress + Address)) = (Int32)V;
        }

        /// <summary>
        /// Returns the numeric value of the base pointer used by the Get_ and Set_ accessors.
        /// </summary>
        public unsafe UInt32 FPGAAddress()
        {
            return (UInt32)_MemoryMapAddress;
        }
    }
}
