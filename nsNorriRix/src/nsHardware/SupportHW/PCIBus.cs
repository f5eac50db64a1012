/*
 * Opens one board's PLX bridge by trying five driver classes in a fixed order and keeping the
 * first whose constructor does not throw. It then reads that bridge's 256-byte serial EEPROM into
 * pciEEPROM. If the EEPROM's device ID is 0x8311, it scans the matching 8111 bridges for one whose
 * AT25640 EEPROM starts with the same serial number. The properties decode identity and revision
 * fields from the cached image, using one of two layouts chosen by byte 0xFF. The other methods
 * pass DMA control and range-checked register access to the chosen bridge, or format register
 * dumps. Base_FPGA adds loading an FPGA configuration image from a file or embedded resource and
 * clocking it into the FPGA.
 */
using System;
using System.IO;
using System.Reflection;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Wraps one board's PLX bridge driver, its cached EEPROM image and an optional 8111 bridge
    /// matched by serial number.
    /// </summary>
    [Serializable()]
    public class PCIBus
    {
        /// <summary>
        /// Driver chosen by the constructor; every DMA, register and dump call goes through it, and
        /// it is non-null once the constructor returns.
        /// </summary>
        public IPlx P;
        /// <summary>
        /// Set only when DeviceID is 0x8311 and an 8111 bridge's EEPROM starts with this board's
        /// SerialNumber; otherwise it stays null, which Dispose checks for.
        /// </summary>
        public ISIP P8111;
        /// <summary>
        /// EEPROM of the matched 8111 bridge, assigned together with P8111.
        /// </summary>
        public EEPROM_AT25640 SIPEEPROM;
        /// <summary>
        /// Copy of the bridge's serial EEPROM, read once in the constructor; the property setters
        /// below change only this array.
        /// </summary>
        public byte[] pciEEPROM;
        /// <summary>
        /// BoardNumber is passed to every driver attempt; InitPlx controls whether the chosen
        /// bridge, and any matched 8111 bridge, gets reset.
        /// </summary>
        public PCIBus(long BoardNumber, bool InitPlx)
        {
            // Each attempt swallows any exception, so a driver that cannot open this board just
            // passes control to the next candidate.
            try
            {
                P = (IPlx)new ALPLX_71(BoardNumber);
            }
            catch
            {
                P = null;
            }

            if (P == null)
            {
                try
                {
                    P = (IPlx)new ALPLX_63(BoardNumber);
                }
                catch
                {
                    P = null;
                }
            }

            if (P == null)
            {
                try
                {
                    P = (IPlx)new ALPLX_52(BoardNumber);
                }
                catch
                {
                    P = null;
                }
            }

            if (P == null)
            {
                try
                {
                    P = (IPlx)new ALPLX_44(BoardNumber);
                }
                catch
                {
                    P = null;
                }
            }

            if (P == null)
            {
                try
                {
                    P = (IPlx)new ALPLX_35(BoardNumber);
                }
                catch
                {
                    P = null;
                }
            }
            // Reached only when all five drivers failed to construct.
            if (P == null)
                throw new exHardware("Could not find any A/D Boards");
            // Soft reset comes first, then the full reset.
            if (InitPlx)
            {
                P.SoftReset();
                P.Reset();
            }
            // The image must be loaded before the checks below, because DeviceID and SerialNumber
            // are both decoded from it.
            pciEEPROM = new byte[256];
            P.SerialEepromRead(pciEEPROM);
            // For this driver, try every 8111 bridge of the matching type in index order and keep
            // the first whose EEPROM shared memory holds this board's serial number.
            if ((P is ALPLX_52) && (DeviceID == 0x8311))
            {
                // An index whose construction or EEPROM read throws is skipped by the empty catch,
                // and the scan moves on.
                long Number = ALPLX52_8111.GetNumberofBoards();
                for (int i = 0; i < Number; i++)
                {
                    try
                    {
                        ALPLX52_8111 t = new ALPLX52_8111(i);
                        EEPROM_AT25640 EE = new EEPROM_AT25640(t);
                        byte[] data = EE.SharedMemory;
                        if (data != null)
                        {
                            if (data.Length >= 4)
                            {
                                // The first four bytes are read little-endian, so bytes 78 56 34
                                // 12 give 0x12345678, which is then compared with SerialNumber as
                                // decoded from pciEEPROM.
                                Int32 SN = data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24);
                                if (SN == SerialNumber)
                                {
                                    // Keep the matched bridge and its EEPROM and stop scanning;
                                    // bridges that don't match are disposed in the else branch.
                                    P8111 = t;
                                    SIPEEPROM = EE;
                                    if (InitPlx)
                                        t.Reset();
                                    break;
                                }
                                else
                                    t.Dispose();
                            }
                        }
                    }
                    catch { }
                }
            }

            // Same serial-number scan as above, using the 8111 driver that goes with this bridge
            // driver.
            if ((P is ALPLX_63) && (DeviceID == 0x8311))
            {
                long Number = ALPLX63_8111.GetNumberofBoards();
                for (int i = 0; i < Number; i++)
                {
                    try
                    {
                        ALPLX63_8111 t = new ALPLX63_8111(i);
                        EEPROM_AT25640 EE = new EEPROM_AT25640(t);
                        byte[] data = EE.SharedMemory;
                        if (data != null)
                        {
                            if (data.Length >= 4)
                            {
                                Int32 SN = data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24);
                                if (SN == SerialNumber)
                                {
                                    P8111 = t;
                                    SIPEEPROM = EE;
                                    if (InitPlx)
                                        t.Reset();
                                    break;
                                }
                                else
                                    t.Dispose();
                            }
                        }
                    }
                    catch { }
                }
            }
            // Same serial-number scan again, for the third bridge driver that has a paired 8111
            // driver.
            if ((P is ALPLX_71) && (DeviceID == 0x8311))
            {
                long Number = ALPLX71_8111.GetNumberofBoards();
                for (int i = 0; i < Number; i++)
                {
                    try
                    {
                        ALPLX71_8111 t = new ALPLX71_8111(i);
                        EEPROM_AT25640 EE = new EEPROM_AT25640(t);
                        byte[] data = EE.SharedMemory;
                        if (data != null)
                        {
                            if (data.Length >= 4)
                            {
                                Int32 SN = data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24);
                                if (SN == SerialNumber)
                                {
                                    P8111 = t;
                                    SIPEEPROM = EE;
                                    if (InitPlx)
                                        t.Reset();
                                    break;
                                }
                                else
                                    t.Dispose();
                            }
                        }
                    }
                    catch { }
                }
            }

        }

        /// <summary>
        /// Releases the main bridge and, if one was matched, the 8111 bridge; the class does not
        /// implement IDisposable, so callers must call this themselves.
        /// </summary>
        public void Dispose()
        {
            if (P != null)
                P.Dispose();
            if (P8111 != null)
                P8111.Dispose();
        }

        /// <summary>
        /// Little-endian word at bytes 0 and 1: bytes 11 83 give 0x8311, the value the constructor
        /// checks.
        /// </summary>
        public UInt16 DeviceID
        {
            get
            { // PLX 9052/9054
                return (UInt16)((pciEEPROM[0x01] << 8) + pciEEPROM[0x00]);
            }
        }

        /// <summary>
        /// Little-endian word at bytes 2 and 3, cast to Int16, so any value of 0x8000 or more reads
        /// as negative.
        /// </summary>
        public Int16 VendorID
        { // PLX 9052/9054
            get
            {
                return (Int16)((pciEEPROM[0x03] << 8) + pciEEPROM[0x02]);
            }
        }

        /// <summary>
        /// Setter writes the high byte to 0x45 and the low byte to 0x44, matching the getter's
        /// little-endian read.
        /// </summary>
        public UInt16 subSystemID
        {
            get
            {
                return (UInt16)((pciEEPROM[0x45] << 8) + pciEEPROM[0x44]);
            }
            set
            {
                pciEEPROM[0x45] = (byte)(value >> 8);
                pciEEPROM[0x44] = (byte)(value & 0xFF);
            }
        }

        /// <summary>
        /// Like subSystemID but at 0x46/0x47; the byte casts in the setter keep only the low 8 bits
        /// of each shifted value, so negative values round-trip.
        /// </summary>
        public Int16 subVendorID
        {
            get
            {
                return (Int16)((pciEEPROM[0x47] << 8) + pciEEPROM[0x46]);
            }
            set
            {
                pciEEPROM[0x47] = (byte)(value >> 8);
                pciEEPROM[0x46] = (byte)(value & 0xFF);
            }
        }

        /// <summary>
        /// Exists only in the layout where byte 0xFF reads 0xFF; in the other layout the getter
        /// returns 0 and the setter does nothing.
        /// </summary>
        public UInt16 oldCustomerNumber
        {
            get
            {
                UInt16 CN = 0;
                if (pciEEPROM[0xFF] == 0xFF)
                {
                    CN = (UInt16)((pciEEPROM[0x0D] << 8) + pciEEPROM[0x0C]);
                }
                return CN;
            }
            set
            {
                if (pciEEPROM[0xFF] == 0xFF)
                {
                    pciEEPROM[0x0D] = (byte)(value >> 8);
                    pciEEPROM[0x0C] = (byte)(value & 0xFF);
                }
            }
        }
        /// <summary>
        /// The two layouts store this differently: when byte 0xFF is not 0xFF it is little-endian
        /// at 0xF2–0xF5, otherwise big-endian at 0x68–0x6B; a value of 1 is stored as 01 00 00 00
        /// or as 00 00 00 01 respectively.
        /// </summary>
        public Int32 OEMNumber
        {
            get
            {
                Int32 CN = 0;
                if (pciEEPROM[0xFF] != 0xFF)
                {
                    CN = (Int32)((pciEEPROM[0xF5] << 24) | (pciEEPROM[0xF4] << 16) | (pciEEPROM[0xF3] << 8) | pciEEPROM[0xF2]);
                }
                else
                {
                    CN = (Int32)((pciEEPROM[0x68] << 24) | (pciEEPROM[0x69] << 16) | (pciEEPROM[0x6A] << 8) | pciEEPROM[0x6B]);
                }
                return CN;
            }
            set
            {
                if (pciEEPROM[0xFF] != 0xFF)
                {
                    // The uint mask promotes the expression to long, so a negative value still
                    // yields its top byte (0..255) after the shift.
                    pciEEPROM[0xF5] = (byte)((value & 0xFF000000) >> 24);
                    pciEEPROM[0xF4] = (byte)((value & 0x00FF0000) >> 16);
                    pciEEPROM[0xF3] = (byte)((value & 0x0000FF00) >> 8);
                    pciEEPROM[0xF2] = (byte)(value & 0x000000FF);
                }
                else
                {
                    pciEEPROM[0x68] = (byte)((value & 0xFF000000) >> 24);
                    pciEEPROM[0x69] = (byte)((value & 0x00FF0000) >> 16);
                    pciEEPROM[0x6A] = (byte)((value & 0x0000FF00) >> 8);
                    pciEEPROM[0x6B] = (byte)(value & 0x000000FF);
                }
            }
        }

        /// <summary>
        /// Same two-layout rule as OEMNumber (little-endian 0xF9–0xFC, or big-endian 0x5D–0x60);
        /// the constructor compares this value with the first four bytes of each 8111 EEPROM.
        /// </summary>
        public Int32 SerialNumber
        {
            get
            {
                Int32 SN = 0;
                if (pciEEPROM[0xFF] != 0xFF)
                {
                    SN = (Int32)((pciEEPROM[0xFC] << 24) | (pciEEPROM[0xFB] << 16) | (pciEEPROM[0xFA] << 8) | pciEEPROM[0xF9]);
                }
                else
                {
                    SN = (Int32)((pciEEPROM[0x5D] << 24) | (pciEEPROM[0x5E] << 16) | (pciEEPROM[0x5F] << 8) | pciEEPROM[0x60]);
                }
                return SN;
            }
        }

        /// <summary>
        /// Single byte, at 0xF8 or at 0x61 depending on the layout flag in byte 0xFF.
        /// </summary>
        public Int32 BoardRevision
        {
            get
            {
                if (pciEEPROM[0xFF] != 0xFF)
                    return (pciEEPROM[0xF8]);
                else
                    return (pciEEPROM[0x61]);
            }
        }

        /// <summary>
        /// Single byte, at 0xF7 or at 0x62 depending on the layout flag.
        /// </summary>
        public Int32 AssemblyRevision
        {
            get
            {
                if (pciEEPROM[0xFF] != 0xFF)
                    return (pciEEPROM[0xF7]);
                else
                    return (pciEEPROM[0x62]);
            }
        }
        /// <summary>
        /// Single byte, at 0xF6 or at 0x63 depending on the layout flag.
        /// </summary>
        public Int32 EPLDRevision
        {
            get
            {
                if (pciEEPROM[0xFF] != 0xFF)
                    return (pciEEPROM[0xF6]);
                else
                    return (pciEEPROM[0x63]);
            }
        }


        /// <summary>
        /// Only the layout with byte 0xFF equal to 0xFF stores this (at 0x64); the other layout
        /// always reports 0.
        /// </summary>
        public Int32 MemSize
        {
            get
            {
                if (pciEEPROM[0xFF] != 0xFF)
                    return 0;
                else
                    return (pciEEPROM[0x64]);
            }
        }

        //-------- Dma routines
        public eDMA_STATUS DmaStatus(int Channel)
        {
            // Converts the driver's return code to eDMA_STATUS; any code not listed, including
            // success codes, becomes DmaStatusINVALID.
            eDMA_STATUS RetVal;
            switch (P.DmaStatus(Channel))
            {
                case RETURN_CODE.ApiDmaChannelInvalid:
                    RetVal = eDMA_STATUS.DmaChannelInvalid;
                    break;
                case RETURN_CODE.ApiDmaChannelTypeError:
                    RetVal = eDMA_STATUS.DmaChannelTypeError;
                    break;
                case RETURN_CODE.ApiDmaChannelUnavailable:
                    RetVal = eDMA_STATUS.DmaChannelUnavailable;
                    break;
                case RETURN_CODE.ApiDmaCommandInvalid:
                    RetVal = eDMA_STATUS.DmaCommandInvalid;
                    break;
                case RETURN_CODE.ApiDmaDone:
                    RetVal = eDMA_STATUS.DmaDone;
                    break;
                case RETURN_CODE.ApiDmaInProgress:
                    RetVal = eDMA_STATUS.DmaInProgress;
                    break;
                case RETURN_CODE.ApiDmaPaused:
                    RetVal = eDMA_STATUS.DmaPaused;
                    break;
                case RETURN_CODE.ApiDmaNotPaused:
                    RetVal = eDMA_STATUS.DmaNotPaused;
                    break;
                default:
                    RetVal = eDMA_STATUS.DmaStatusINVALID;
                    break;
            }
            return RetVal;
        }
        /// <summary>
        /// Passes the channel number straight to the driver.
        /// </summary>
        public void DmaOpen(int Channel)
        {
            P.DmaOpen(Channel);
        }


        public void DmaClose(int Channel)
        { /* as long as the AD task is being aborted we consider 
					 * the close to be OK.
					 */
            P.DmaControl(Channel, eDMA_COMMAND.DmaAbort);
            P.DmaClose(Channel);
        }


        public void DmaAbort(int Channel)
        {
            P.DmaControl(Channel, eDMA_COMMAND.DmaAbort);
        }

        /// <summary>
        /// Sends the whole buffer; a null buffer throws when its Length is read.
        /// </summary>
        public void DoDMATransfer(byte[] buffer)
        {
            DoDMATransferWithSize(buffer, buffer.Length);
        }
        public void DoDMATransferWithSize(byte[] buffer, int Size)
        {
            P.DoDMATransferWithSize(buffer, Size);
        }
        /// <summary>
        /// Pointer overload: the caller must keep Size bytes valid at buffer for the whole
        /// transfer.
        /// </summary>
        public unsafe void DoDMATransferWithSize(void* buffer, int Size)
        {
            P.DoDMATransferWithSize(buffer, Size);
        }
        //-----
        public byte[] ReadAll()
        {
            // Reads the 256 bytes live through the driver one at a time; unlike the properties,
            // this does not use the cached pciEEPROM.
            byte[] Data = new byte[0X100];

            for (int i = 0; i < 0x100; i++)
            {
                Data[i] = P.Get_byte(i);
            }
            return Data;
        }
        /// <summary>
        /// Prints 16 bytes per line in hex, with "- " between the two halves of each line and a
        /// three-digit hex offset at the start of each line; with block set, bytes 0x40–0x5F are
        /// shown as "**" and not read.
        /// </summary>
        public string DumpRegs(bool block)
        {
            string tSch = "000: ";

            for (int i = 0; i < 0x100; i++)
            {
                if (block)
                    if ((i >= 0x40) && (i < 0x60))
                        tSch += "** ";
                    else
                        tSch += (P.Get_byte(i)).ToString("X2") + " ";
                else
                    tSch += (P.Get_byte(i)).ToString("X2") + " ";

                // For i = 7, i+1 = 8 passes the first test and fails the second, so a separator is
                // added; for i = 15, i+1 = 16 ends the line.
                if ((((i + 1) & 0x7) == 0) && (((i + 1) & 0xF) != 0))
                    tSch += "- ";
                if (((i + 1) & 0xF) == 0)
                {
                    tSch += "\n";
                    // After the last byte (i = 0xFF) no new line prefix is added, so the dump ends
                    // with a bare newline.
                    if (i < 0xFF)
                        tSch += ((i + 1)).ToString("X3") + ": ";
                }
            }
            return tSch;
        }

        /// <summary>
        /// Dumps every byte with no masking.
        /// </summary>
        public string DumpRegs()
        {
            return DumpRegs(false);
        }
        /// <summary>
        /// Like DumpRegs, but the 0x10–0x1F row is dumped eight times, once for each value 0..7
        /// written to register 0x10; the register is left holding 7. With block set, only 0x40–0x4F
        /// is masked.
        /// </summary>
        public string DumpRegsFull(bool block)
        {
            string tSch = "000: ";
            int i;

            for (i = 0; i < 0x10; i++)
            {
                tSch += (P.Get_byte(i)).ToString("X2") + " ";

                if ((((i + 1) & 0x7) == 0) && (((i + 1) & 0xF) != 0))
                    tSch += "- ";
                if (((i + 1) & 0xF) == 0)
                {
                    tSch += "\n";
                }
            }
            tSch += "---\n";

            // The byte written to 0x10 appears to select which bank rows 0x10–0x1F show, so each
            // pass writes before it reads.
            for (byte j = 0; j <= 7; j++)
            {
                P.Set_byte(0x10, j);
                tSch += "010: ";
                for (i = 0x10; i < 0x20; i++)
                {
                    tSch += (P.Get_byte(i)).ToString("X2") + " ";
                    if ((((i + 1) & 0x7) == 0) && (((i + 1) & 0xF) != 0))
                        tSch += "- ";
                    if (((i + 1) & 0xF) == 0)
                        tSch += "\n";
                }
            }
            tSch += "---\n";
            // The prefix is written by hand here because the loops above do not add one after
            // their last newline.
            tSch += "020: ";

            for (i = 0x20; i < 0x100; i++)
            {
                if (block && ((i >= 0x40) && (i < 0x50)))
                    tSch += "** ";
                else
                    tSch += (P.Get_byte(i)).ToString("X2") + " ";

                if ((((i + 1) & 0x7) == 0) && (((i + 1) & 0xF) != 0))
                    tSch += "- ";
                if (((i + 1) & 0xF) == 0)
                {
                    tSch += "\n";
                    if (i < 0xFF)
                        tSch += ((i + 1)).ToString("X3") + ": ";
                }
            }


            return tSch;
        }

        /// <summary>
        /// Formats the first 21 dwords of the driver's PCI config copy, low byte first, four dwords
        /// (16 bytes) per line.
        /// </summary>
        public string DumpPciConfig()
        {
            string tSch = "000: ";
            byte B = 0;

            for (int i = 0; i < 21; i++)
            {
                B = (byte)(P.PciConfigRegs[i] & 0x000000FF);
                tSch += B.ToString("X2") + " ";
                B = (byte)((P.PciConfigRegs[i] & 0x0000FF00) >> 8);
                tSch += B.ToString("X2") + " ";
                B = (byte)((P.PciConfigRegs[i] & 0x00FF0000) >> 16);
                tSch += B.ToString("X2") + " ";
                B = (byte)((P.PciConfigRegs[i] & 0xFF000000) >> 24);
                tSch += B.ToString("X2") + " ";

                // "- " after every second dword and a newline after every fourth; the prefix is
                // the byte offset (i+1)*4, so i = 3 starts line "010: ".
                if ((((i + 1) & 1) == 0) && (((i + 1) & 3) != 0))
                    tSch += "- ";
                if (((i + 1) & 3) == 0)
                {
                    tSch += "\n";
                    // With 21 dwords, the last prefix is "050: ", and only the dword at i = 20
                    // follows it.
                    if (i < 255)
                        tSch += ((i + 1) << 2).ToString("X3") + ": ";
                }
            }
            return tSch;
        }

        /// <summary>
        /// All six accessors reject addresses outside 0..0xFF with exBadAddress; only the start
        /// address is checked, so word and dword accesses at 0xFF pass the check.
        /// </summary>
        public byte ReadByte(int address)
        {
            if ((address < 0) || (address > 0xFF))
                throw new exBadAddress(address);
            else
                return P.Get_byte(address);
        }
        public UInt16 ReadWord(int address)
        {
            if ((address < 0) || (address > 0xFF))
                throw new exBadAddress(address);
            else
                return P.Get_ushort(address);
        }

        public UInt32 ReadDWord(int address)
        {
            if ((address < 0) || (address > 0xFF))
                throw new exBadAddress(address);
            else
                return P.Get_uint(address);
        }

        /// <summary>
        /// Writes go straight through the driver and are not mirrored into pciEEPROM.
        /// </summary>
        public void WriteByte(int address, byte v)
        {
            if ((address < 0) || (address > 0xFF))
                throw new exBadAddress(address);
            else
                P.Set_byte(address, v);
        }
        public void WriteWord(int address, UInt16 v)
        {
            if ((address < 0) || (address > 0xFF))
                throw new exBadAddress(address);
            else
                P.Set_ushort(address, v);
        }

        public void WriteDWord(int address, UInt32 v)
        {
            if ((address < 0) || (address > 0xFF))
                throw new exBadAddress(address);
            else
                P.Set_uint(address, v);
        }
    }

    /// <summary>
    /// Subclasses name the configuration key and the embedded resource for each device ID; this
    /// class finds the image and shifts it into the FPGA.
    /// </summary>
    public abstract class Base_FPGA : PCIBus
    {
        protected Base_FPGA(long BoardNumber, bool InitPlx) : base(BoardNumber, InitPlx) { }

        /// <summary>
        /// Uses the file named under the device's config key if there is one, otherwise the
        /// embedded resource. Every failure, including a missing file, is rethrown as an exRBFFile
        /// with the inner exception's text.
        /// </summary>
        protected virtual byte[] GetRBFArray()
        {
            byte[] data;

            try
            {
                ReadConfig Cnfg = new ReadConfig();
                // The config value is the image file's name; an empty value selects the embedded
                // resource.
                string FileName = Cnfg[ConfigTagName(DeviceID)];
                if (FileName == "") // use the embedded file
                {
                    // The resource assembly can be overridden, so a subclass can ship its image in
                    // another assembly.
                    Assembly thisExe = GetRBFAssembly;
                    Stream file = thisExe.GetManifestResourceStream(RBFResourceName(DeviceID));
                    data = new byte[file.Length];
                    file.Read(data, 0, (int)file.Length);
                    file.Close();
                }
                else
                {

                    string PATH = Cnfg["RBFPath"];
                    // An empty RBFPath falls back to the current directory.
                    if (PATH == "")
                        PATH = ".\\";
                    FileInfo F = new FileInfo(PATH + "\\" + FileName);

                    // This exRBFFile is caught by the catch below and replaced by one that carries
                    // this exception's text.
                    if (!F.Exists)
                        throw new exRBFFile(F.FullName);

                    FileStream file = new FileStream(F.FullName, FileMode.Open, FileAccess.Read);
                    data = new byte[F.Length];
                    file.Read(data, 0, (int)F.Length);
                    file.Close();
                }
            }
            catch (Exception e)
            {
                // Wrapping here means callers see only exRBFFile, whatever the underlying failure
                // was.
                throw new exRBFFile("Error Trying to Read RBF file. " + e.ToString());
            }
            return data;
        }
        /// <summary>
        /// Configures the FPGA through the board's configuration port, which answers before the FPGA
        /// is loaded: bit 0 of 0xFE drives nCONFIG, bit 1 of 0xFE reads CONF_DONE, and each byte
        /// written to 0xFF is shifted into the FPGA. If CONF_DONE is not seen within 1000000 polls,
        /// exHardware is thrown.
        /// </summary>
        protected void LoadFPGA(byte[] image)
        {
            TRegister nConfig = new TRegister(P, 0xFE, eREG_SIZE.RBW_BYTE, 0x01, 0);
            TRegister confDone = new TRegister(P, 0xFE, eREG_SIZE.RBW_BYTE, 0x02, 1);
            TRegister confData = new TRegByte(P, 0xFF);

            // nCONFIG is pulled low and then released to start a new configuration, so this must
            // happen before any data byte is written.
            nConfig.Set(0);
            nConfig.Set(1);
            foreach (byte b in image)
                confData.Set(b);

            // Busy-wait with no delay, so how long the timeout lasts depends on how fast the
            // register can be read, not on a fixed time.
            int timeout = 0;
            while (confDone.Get() == 0)
            {
                timeout++;
                if (timeout > 1000000)
                    throw new exHardware("The FPGA did not finish its configuration");
            }
        }

        /// <summary>
        /// Maps the EEPROM device ID to the config key that may name an image file.
        /// </summary>
        protected abstract String ConfigTagName(ushort DeviceID);
        /// <summary>
        /// Maps the EEPROM device ID to the manifest resource name used when no file is configured.
        /// </summary>
        protected abstract String RBFResourceName(ushort DeviceID);

        /// <summary>
        /// By default the image is looked up in the assembly that contains this code.
        /// </summary>
        protected virtual Assembly GetRBFAssembly
        {
            get
            {
                return Assembly.GetExecutingAssembly();
            }
        }
        /// <summary>
        /// Passes the call to the driver's own register dump.
        /// </summary>
        public string PLXDumpRegs()
        {
            return P.PLXDumpRegs();
        }
    }
}
