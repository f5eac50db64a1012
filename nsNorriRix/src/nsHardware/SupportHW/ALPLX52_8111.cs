/*
 * Wraps a PCI bridge device reached through the native PlxApi521.dll, plus an ADS7830 reader that
 * talks over an II2C bus. The ALPLX52_8111 constructor finds the board by index and opens it,
 * storing the native device object in Device, which every later register call passes by reference
 * until Dispose closes it. Registers are reached either directly or indexed: a register number is
 * first written at the index offset, and the value then moves through the data offset. The ISIP
 * members use the indexed path to drive a serial EEPROM one byte at a time, polling a busy bit
 * between transfers, and keep a length-prefixed calibration and system block starting at EEPROM
 * address 0. Native return codes are translated to the shared RETURN_CODE enum by name.
 */
using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsHardware.nsAL8xGT;

namespace nsNorriRix.nsHardware.SupportHW
{
    #region ADS7830
    public class exADS7830 : ApplicationException
    {
        public exADS7830()
            : base("Unknown ADS7830 Exception")
        {
        }
        public exADS7830(string s)
            : base(s)
        {
        }
    }
    /// <summary>
    /// Reads one 8-bit conversion from a converter at a fixed bus address; each read runs the full
    /// address, control byte, read-address and read sequence, so no state is kept between reads.
    /// </summary>
    [Serializable]
    public class ADS7830
    {
        private II2C i2c;
        private byte addr;

        /// <summary>
        /// Keeps the caller's bus object, so the bus is shared with other users of it; the address
        /// is stored as given, and bit 0 is set only for the read phase.
        /// </summary>
        public ADS7830(ref II2C bus, byte address)
        {
            addr = address;
            i2c = bus;
        }
        /// <summary>
        /// Each of the first three bus steps throws exAD5315 naming the address in hex when
        /// send_cmd returns false; the result byte is then taken from i2c.Data.
        /// </summary>
        public byte ReadADC(byte chan)
        {
            // access address
            i2c.Data = addr;
            if (!i2c.send_cmd(8))
            {
                throw new exAD5315("I2C Addressing of ADS7830 address " + addr.ToString("X2") + " Failed");
            }

            // send control byte. 10 then channel. channel is bits 4 and 5 of the (bits 4,5,6)
            byte control = 0x8C;
            // Bits 1 and 2 of chan land in bits 4 and 5 here, and bit 0 of chan lands in bit 6 on
            // the next step; e.g. chan 1 gives 0x8C + 0x40 = 0xCC, chan 2 gives 0x8C + 0x10 =
            // 0x9C, and chan 3 gives 0xDC. Bits 4 to 6 of 0x8C are clear and the masks keep both
            // addends inside them, so the additions act as bitwise OR; bits of chan above bit 2
            // are dropped, so chan 8 reads like chan 0.
            int chan2 = ((chan << 3) & 0x30);
            control += (byte)chan2;
            control += (byte)((chan << 6) & 0x40);
            i2c.Data = control;
            if (!i2c.send_cmd(0))
            {
                throw new exAD5315("I2C Write to ADS7830 address " + addr.ToString("X2") + " Failed");
            }

            // read address
            i2c.Data = (byte)(addr | 0x01);
            // The address byte sent before this check has bit 0 set, the I2C read direction, while
            // the earlier write phase used the address unchanged.
            if (!i2c.send_cmd(8))
            {
                throw new exAD5315("I2C Write to ADS7830 address for Read " + addr.ToString("X2") + " Failed");
            }

            // read
            i2c.send_cmd(5);
            // Returns whatever i2c.Data holds after the read command, a value from 0 to 255.
            return i2c.Data;
        }
        /// <summary>
        /// Widens the byte from ReadADC, so values stay in 0..255; each access runs a full bus
        /// transaction.
        /// </summary>
        public ushort this[byte index]
        {
            get
            {
                return ReadADC(index);
            }
        }

    }
    #endregion
    #region PCI BUS
    /// <summary>
    /// Owns one opened native device; Device must stay valid from construction until Dispose,
    /// because every register method passes it by reference to the native API.
    /// </summary>
    public class ALPLX52_8111: ISIP, IDisposable
    {
        /// <summary>
        /// Register offsets for indexed access: write the target register number at PECS_MAININDEX,
        /// then read or write its value at PECS_MAINDATA.
        /// </summary>
        private const short PECS_MAININDEX = 0x84;
        private const short PECS_MAINDATA = 0x88;

        #region PCI 5.2.1
        /// <summary>
        /// These structs are marshalled to and from the native calls, so field order, field types
        /// and array lengths must match the native layout; changing any of them shifts every field
        /// after it.
        /// </summary>
        private struct PHYSICAL_MEM_52
        {
            public ulong UserAddr;
            public ulong PhysicalAddr;
            public ulong CpuPhysical;
            public uint Size;
        };
        private struct DEVICE_KEY_52
        {
            public UInt32 IsValidTag;
            public sbyte bus;
            public sbyte slot;
            public sbyte function;
            public Int16 VendorId;
            public UInt16 DeviceId;
            public Int16 SubVendorId;
            public Int16 SubDeviceId;
            public sbyte Revision;
            public sbyte ApiIndex;
            public sbyte DeviceNumber;
        };
        private struct PLX_PCI_BAR_PROP_52
        {
            public uint BarValue;
            public ulong Physical;
            public ulong Size;
            public sbyte BITS;
        };
        private struct DEVICE_OBJECT_52
        {
            public UInt32 IsValidTag;
            public ePlxApiMethod ApiMethod;
            public DEVICE_KEY_52 Key;
            public IntPtr hDevice;
            /// <summary>
            /// ByValArray marshals a fixed-length inline array, so the managed array passed in must
            /// hold exactly SizeConst elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public PLX_PCI_BAR_PROP_52[] PciBar;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public ulong[] PciBarVa;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public sbyte[] BarMapRef;
            public UInt32 PlxChipType;
            public sbyte PlxRevision;
            private PHYSICAL_MEM_52 CommonBuffer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt32[] Reserved;
        };

        private enum ePlxApiMethod
        {
            PLX_API_METHOD_DRIVER = 0,
            PLX_API_METHOD_I2C_AARDVARK
        };

        /// <summary>
        /// Numbering starts at 0x200 and each later name takes the next value, so inserting or
        /// reordering names changes which native results match which name.
        /// </summary>
        private enum RETURN_CODE_52
        {
            ApiSuccess = 0x200,
            ApiFailed,
            ApiNullParam,
            ApiUnsupportedFunction,
            ApiNoActiveDriver,
            ApiConfigAccessFailed,
            ApiInvalidDeviceInfo,
            ApiInvalidDriverVersion,
            ApiInvalidOffset,
            ApiInvalidData,
            ApiInvalidSize,
            ApiInvalidAddress,
            ApiInvalidAccessType,
            ApiInvalidIndex,
            ApiInvalidPowerState,
            ApiInvalidIopSpace,
            ApiInvalidHandle,
            ApiInvalidPciSpace,
            ApiInvalidBusIndex,
            ApiInsufficientResources,
            ApiWaitTimeout,
            ApiWaitCanceled,
            ApiDmaChannelUnavailable,
            ApiDmaChannelInvalid,
            ApiDmaDone,
            ApiDmaPaused,
            ApiDmaInProgress,
            ApiDmaCommandInvalid,
            ApiDmaInvalidChannelPriority,
            ApiDmaSglPagesGetError,
            ApiDmaSglPagesLockError,
            ApiMuFifoEmpty,
            ApiMuFifoFull,
            ApiPowerDown,
            ApiHSNotSupported,
            ApiVPDNotSupported,
            ApiLastError
        };

        /// <summary>
        /// Maps each native code to the RETURN_CODE member of the same name, except that
        /// ApiDmaCommandInvalid becomes ApiDmaChannelInvalid and both SGL page errors become
        /// ApiFailed; any unlisted numeric value also becomes ApiFailed.
        /// </summary>
        private static RETURN_CODE ConvertReturnCode(RETURN_CODE_52 ret)
        {
            RETURN_CODE converted = (RETURN_CODE)ret;
            switch (ret)
            {
                case RETURN_CODE_52.ApiConfigAccessFailed:
                    converted = RETURN_CODE.ApiConfigAccessFailed;
                    break;
                case RETURN_CODE_52.ApiDmaChannelInvalid:
                    converted = RETURN_CODE.ApiDmaChannelInvalid;
                    break;
                case RETURN_CODE_52.ApiDmaChannelUnavailable:
                    converted = RETURN_CODE.ApiDmaChannelUnavailable;
                    break;
                case RETURN_CODE_52.ApiDmaCommandInvalid:
                    converted = RETURN_CODE.ApiDmaChannelInvalid;
                    break;
                case RETURN_CODE_52.ApiDmaDone:
                    converted = RETURN_CODE.ApiDmaDone;
                    break;
                case RETURN_CODE_52.ApiDmaInProgress:
                    converted = RETURN_CODE.ApiDmaInProgress;
                    break;
                case RETURN_CODE_52.ApiDmaInvalidChannelPriority:
                    converted = RETURN_CODE.ApiDmaInvalidChannelPriority;
                    break;
                case RETURN_CODE_52.ApiDmaPaused:
                    converted = RETURN_CODE.ApiDmaPaused;
                    break;
                case RETURN_CODE_52.ApiDmaSglPagesGetError:
                    converted = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_52.ApiDmaSglPagesLockError:
                    converted = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_52.ApiFailed:
                    converted = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_52.ApiHSNotSupported:
                    converted = RETURN_CODE.ApiHSNotSupported;
                    break;
                case RETURN_CODE_52.ApiInsufficientResources:
                    converted = RETURN_CODE.ApiInsufficientResources;
                    break;
                case RETURN_CODE_52.ApiInvalidAccessType:
                    converted = RETURN_CODE.ApiInvalidAccessType;
                    break;
                case RETURN_CODE_52.ApiInvalidAddress:
                    converted = RETURN_CODE.ApiInvalidAddress;
                    break;
                case RETURN_CODE_52.ApiInvalidBusIndex:
                    converted = RETURN_CODE.ApiInvalidBusIndex;
                    break;
                case RETURN_CODE_52.ApiInvalidData:
                    converted = RETURN_CODE.ApiInvalidData;
                    break;
                case RETURN_CODE_52.ApiInvalidDeviceInfo:
                    converted = RETURN_CODE.ApiInvalidDeviceInfo;
                    break;
                case RETURN_CODE_52.ApiInvalidDriverVersion:
                    converted = RETURN_CODE.ApiInvalidDriverVersion;
                    break;
                case RETURN_CODE_52.ApiInvalidHandle:
                    converted = RETURN_CODE.ApiInvalidHandle;
                    break;
                case RETURN_CODE_52.ApiInvalidIndex:
                    converted = RETURN_CODE.ApiInvalidIndex;
                    break;
                case RETURN_CODE_52.ApiInvalidIopSpace:
                    converted = RETURN_CODE.ApiInvalidIopSpace;
                    break;
                case RETURN_CODE_52.ApiInvalidOffset:
                    converted = RETURN_CODE.ApiInvalidOffset;
                    break;
                case RETURN_CODE_52.ApiInvalidPciSpace:
                    converted = RETURN_CODE.ApiInvalidPciSpace;
                    break;
                case RETURN_CODE_52.ApiInvalidPowerState:
                    converted = RETURN_CODE.ApiInvalidPowerState;
                    break;
                case RETURN_CODE_52.ApiInvalidSize:
                    converted = RETURN_CODE.ApiInvalidSize;
                    break;
                case RETURN_CODE_52.ApiLastError:
                    converted = RETURN_CODE.ApiLastError;
                    break;
                case RETURN_CODE_52.ApiMuFifoEmpty:
                    converted = RETURN_CODE.ApiMuFifoEmpty;
                    break;
                case RETURN_CODE_52.ApiMuFifoFull:
                    converted = RETURN_CODE.ApiMuFifoFull;
                    break;
                case RETURN_CODE_52.ApiNoActiveDriver:
                    converted = RETURN_CODE.ApiNoActiveDriver;
                    break;
                case RETURN_CODE_52.ApiNullParam:
                    converted = RETURN_CODE.ApiNullParam;
                    break;
                case RETURN_CODE_52.ApiPowerDown:
                    converted = RETURN_CODE.ApiPowerDown;
                    break;
                case RETURN_CODE_52.ApiSuccess:
                    converted = RETURN_CODE.ApiSuccess;
                    break;
                case RETURN_CODE_52.ApiUnsupportedFunction:
                    converted = RETURN_CODE.ApiUnsupportedFunction;
                    break;
                case RETURN_CODE_52.ApiVPDNotSupported:
                    converted = RETURN_CODE.ApiVPDNotSupported;
                    break;
                case RETURN_CODE_52.ApiWaitCanceled:
                    converted = RETURN_CODE.ApiWaitCanceled;
                    break;
                case RETURN_CODE_52.ApiWaitTimeout:
                    converted = RETURN_CODE.ApiWaitTimeout;
                    break;
                default:
                    converted = RETURN_CODE.ApiFailed;
                    break;
            }
            return converted;
        }
        #region DLL
        /// <summary>
        /// Every import uses the C calling convention; the device key and device object reach the
        /// native side by pointer through the ref and out parameters.
        /// </summary>
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DeviceFind(ref DEVICE_KEY_52 pDevice, SByte DeviceNumber);
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DeviceOpen(ref DEVICE_KEY_52 pDevice, out DEVICE_OBJECT_52 pHandle);
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DeviceClose(ref DEVICE_OBJECT_52 pDevice);
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_52 pDevice, Int16 offset, Int32 value);
        /// <summary>
        /// Returns the register value directly and writes the status through pRet, so callers need
        /// an unsafe block and a local variable to receive it.
        /// </summary>
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern Int32 PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_52 pDevice, Int16 offset, RETURN_CODE_52* pRet);

        #region Device control
        /**************************************************************
          * Device manipulation methods       
          **************************************************************/

        static private RETURN_CODE Find(ref DEVICE_KEY_52 pDevice, SByte DeviceNumber)
        {
            // pDevice is passed by ref, so the native search can write into the caller's key; the
            // constructor then passes that same key to Open.
            return (ConvertReturnCode(PlxPci_DeviceFind(ref pDevice, DeviceNumber)));
        }
        private RETURN_CODE Open(ref DEVICE_KEY_52 pDevice, out DEVICE_OBJECT_52 pHandle)
        {
            // pHandle is written by the native call; the constructor checks the returned code
            // before it relies on Device.
            RETURN_CODE ret = ConvertReturnCode(PlxPci_DeviceOpen(ref pDevice, out pHandle));
            return ret;
        }
        private RETURN_CODE Close(ref DEVICE_OBJECT_52 pDevice)
        {
            return (ConvertReturnCode(PlxPci_DeviceClose(ref pDevice)));
        }
        #endregion
        #endregion
        #endregion

        private long boardNumber;
        #region Public
        /// <summary>
        /// Native device object filled by Open and passed by ref to every register call and to
        /// Close.
        /// </summary>
        private DEVICE_OBJECT_52 Device;
        /// <summary>
        /// Throws exPLXNotFound when Find fails at this index and exPLXOpenFailed when Open fails.
        /// </summary>
        public ALPLX52_8111(long boardNumber)
        {
            this.boardNumber = boardNumber;
            Device = new DEVICE_OBJECT_52();
            // Sized to the SizeConst lengths declared on the struct so that it can be marshalled.
            Device.PciBar = new PLX_PCI_BAR_PROP_52[6];
            Device.PciBarVa = new ulong[6];
            Device.BarMapRef = new sbyte[6];
            Device.Reserved = new UInt32[8];
            
            DEVICE_KEY_52 key = new DEVICE_KEY_52();
            // Only the vendor and device IDs carry real values; every other key field is all ones
            // (~0 or -1).
            key.IsValidTag = ~(uint)0;
            key.bus = -1;
            key.slot = -1;
            key.function = -1;
            key.VendorId = 0x10B5; //PLX
            key.DeviceId = 0x8111; //8111
            key.SubVendorId = -1;
            key.SubDeviceId = -1;
            key.Revision = -1;
            key.ApiIndex = -1;
            key.DeviceNumber = -1;

            // find board
            RETURN_CODE rc;
            // Unless compiled with overflow checking, the cast wraps board numbers above 127; e.g.
            // 128 becomes -128.
            rc = Find(ref key, (sbyte)boardNumber);
            if (rc != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXNotFound();
            }
            // open board
            rc = Open(ref key, out Device);
            if (rc != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXOpenFailed();
            }
        }
        public void Dispose()
        {
            // Cleanup
            Dispose(true);
            // Stops the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path closes the device, and any exception from Close is swallowed;
        /// the finalizer path does nothing, so the native handle is released only through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Close(ref Device);
                }
                catch
                {
                }
            }
        }
        ~ALPLX52_8111()
        {
            Dispose(false);
        }
        public void Reset()
        {

        }
        /// <summary>
        /// Counts boards by calling Find with indices 0, 1, 2 and so on until one fails, so the
        /// result is the number of consecutive indices that succeed; e.g. if indices 0 and 1
        /// succeed and 2 fails, it returns 2. Any exception, such as the native library failing to
        /// load, makes the result 0. No opened device is needed.
        /// </summary>
        public static long GetNumberofBoards()
        {
            long NumberOfDigitalBoards = 0;
            try
            {
                RETURN_CODE rc = RETURN_CODE.ApiSuccess;
                int i = 0;
                while (rc == RETURN_CODE.ApiSuccess)
                {
                    // A fresh key is built on each pass because Find takes it by ref, and the
                    // native call may write into it.
                    DEVICE_KEY_52 key = new DEVICE_KEY_52();
                    key.IsValidTag = ~(uint)0;
                    key.bus = -1;
                    key.slot = -1;
                    key.function = -1;
                    key.VendorId = 0x10B5; //PLX
                    key.DeviceId = 0x8111; //8111
                    key.SubVendorId = -1;
                    key.SubDeviceId = -1;
                    key.Revision = -1;
                    key.ApiIndex = -1;
                    key.DeviceNumber = -1;
                    rc = Find(ref key, (sbyte)i);
                    if (rc == RETURN_CODE.ApiSuccess)
                    {
                        i++;
                        NumberOfDigitalBoards++;
                    }
                }
            }
            catch
            {
                NumberOfDigitalBoards = 0;
            }
            return NumberOfDigitalBoards;
        }
        public void WriteRegister(Int16 reg, Int32 val)
        {
            PlxPci_PciRegisterWriteFast(ref Device, reg, val);
        }
        /// <summary>
        /// The index write must come first: the value written at PECS_MAINDATA lands in whichever
        /// register PECS_MAININDEX currently selects, so another indexed access between the two
        /// calls would redirect it.
        /// </summary>
        public void WriteMainControlRegister(Int16 reg, Int32 val)
        {
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAININDEX, reg);
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAINDATA, val);
        }
        /// <summary>
        /// Returns the raw 32-bit value at the offset; the native status goes into ret.
        /// </summary>
        public int ReadRegister(Int16 reg)
        {
            RETURN_CODE_52 ret;
            int val = 0;
            unsafe
            {
                val = (int)PlxPci_PciRegisterReadFast(ref Device, reg, &ret);
            }
            return val;
        }
        /// <summary>
        /// Selects reg through PECS_MAININDEX, then reads that register's value through
        /// PECS_MAINDATA.
        /// </summary>
        public int ReadMainControlRegister(Int16 reg)
        {
            RETURN_CODE_52 ret;
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAININDEX, reg);
            int val = 0;
            unsafe
            {
                val = (int)PlxPci_PciRegisterReadFast(ref Device, PECS_MAINDATA, &ret);
            }
            return val;
        }
        #endregion
        #region ISIP
        /// <summary>
        /// Each public ISIP method selects this register through PECS_MAININDEX. The private EE
        /// helpers touch only PECS_MAINDATA, so they rely on that selection having been made first.
        /// </summary>
        private const int SERIAL_EEPROM_CONTROL_REG = 0x1004;
        /// <summary>
        /// Only selects the EEPROM control register; no data is sent.
        /// </summary>
        public void SIPEnable()
        {
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAININDEX, SERIAL_EEPROM_CONTROL_REG);
        }
        /// <summary>
        /// Selects the control register, then returns the byte read back after the 0x05
        /// instruction.
        /// </summary>
        public byte SIPEepromStatus()
        {
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAININDEX, SERIAL_EEPROM_CONTROL_REG);
            return EEStatus();
        }
        /// <summary>
        /// The buffer holds two header bytes, a little-endian calibration size at offsets 2 and 3,
        /// that many bytes, then a little-endian system size and that many bytes. The whole span is
        /// written from EEPROM address 0; e.g. sizes 10 and 4 give Offset 2+2+10+2+4 = 20, so bytes
        /// 0 to 19 are written. The buffer must be at least that long, or indexing throws.
        /// </summary>
        public void SerialSIPEepromWrite(byte[] buffer)
        {
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAININDEX, SERIAL_EEPROM_CONTROL_REG);
            int i;
            int Offset = 2;
            int iSizeCal = buffer[Offset] + (buffer[Offset + 1] << 8);
            Offset += 2;
            Offset += iSizeCal;
            int iSizeSys = buffer[Offset] + (buffer[Offset + 1] << 8);
            Offset += 2;
            Offset += iSizeSys;
            for (i = 0; i < Offset; i++)
            {
                // The write restarts at every 32-byte boundary (i = 0, 32, 64 ...), each time
                // addressing the EEPROM at i and sleeping 300 ms in all; e.g. 70 bytes give three
                // restarts and about 900 ms of sleeping.
                if ((i % 32) == 0)
                {
                    EEWriteEnable(i);
                    System.Threading.Thread.Sleep(100);
                    EEWriteEnable(i); //turn write enable on again
                    System.Threading.Thread.Sleep(100);
                    EEWriteEnable(i); //turn write enable on again
                    System.Threading.Thread.Sleep(100);
                }
                // Bytes between restarts stream into the write sequence left open by the last
                // EEWriteEnable call.
                EEWriteByte(buffer[i]);
            }
            // Ends the last write sequence.
            EEOff();
        }
        /// <summary>
        /// Ends any open sequence and sends 0x06 as a sequence of its own. It then leaves an open
        /// 0x02 sequence addressed at offset, for the caller to stream data bytes into. The address
        /// goes high byte first; e.g. offset 0x0140 sends 0x01 then 0x40, and bits above 0xFFFF are
        /// dropped.
        /// </summary>
        private void EEWriteEnable(int offset)
        {
            EEOff();
            EEWriteByte(0x06); // write enable
            EEOff();
            EEWriteByte(0x02); // write
            EEWriteByte((byte)((offset & 0xFF00) >> 8)); // write high address byte
            EEWriteByte((byte)(offset & 0xFF)); // write low address byte
        }
        /// <summary>
        /// Reads sequentially from EEPROM address 0 in one open read sequence. When the first byte
        /// is 0x5A, it fills the buffer in the same layout the write method uses, with sizes taken
        /// from the EEPROM, so the buffer must hold 6 plus both sizes. Otherwise it zeroes bytes 2
        /// to 5, so both size fields read as 0, while bytes 0 and 1 keep what was read.
        /// </summary>
        public void SerialSIPEepromRead(byte[] buffer)
        {
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAININDEX, SERIAL_EEPROM_CONTROL_REG);
            EEWriteByte(0x03); // read instruction
            EEWriteByte(0x00); // high address
            EEWriteByte(0x00); // low address
            buffer[0] = EEReadByte(); // read version byte
            buffer[1] = EEReadByte();
            int Offset = 2;
            if( buffer[0] == 0x5A)
            {
                buffer[Offset] = EEReadByte(); //calsize
                buffer[Offset + 1] = EEReadByte();
                int Size = buffer[Offset] + (buffer[Offset + 1] << 8);
                Offset = Offset + 2;
                int i;
                for (i = 0; i < Size; i++)
                    buffer[Offset + i] = EEReadByte();
                Offset = Offset + Size;
                buffer[Offset] = EEReadByte(); //syssize
                buffer[Offset + 1] = EEReadByte();
                Size = buffer[Offset] + (buffer[Offset + 1] << 8);
                Offset = Offset + 2;
                for (i = 0; i < Size; i++)
                    buffer[Offset + i] = EEReadByte();
                Offset = Offset + Size;
            }
            else
            {
                buffer[2] = 0;
                buffer[3] = 0;
                buffer[4] = 0;
                buffer[5] = 0;
            }
            EEOff();
        }
        /// <summary>
        /// Polls the data register up to 1000 times, with no delay, until bit 0x80000 reads clear,
        /// and returns that last value so EEReadByte can take its data byte from it. If the bit
        /// never clears, it throws a plain Exception, so the limit depends on bus speed rather than
        /// on a fixed time.
        /// </summary>
        private int EEWaitIdle()
        {
            RETURN_CODE_52 ret;
            for(int i = 0; i < 1000; i++)
            {
                int val;
                unsafe
                {
                    val = (int)PlxPci_PciRegisterReadFast(ref Device, PECS_MAINDATA, &ret);
                }
                if ((val & 0x80000) == 0)
                    return val;
            }
            throw new Exception("EEPROM Timeout!");
        }
        /// <summary>
        /// Sends 0x05 and reads one byte in a single sequence, then ends it; the caller must have
        /// selected the control register.
        /// </summary>
        private byte EEStatus()
        {
            EEWriteByte(0x05); // RDSR
            byte val = EEReadByte();
            EEOff();
            return val;
        }
        /// <summary>
        /// Waits for the previous transfer, then writes 0; the read and write paths call this to
        /// end each instruction sequence before starting another.
        /// </summary>
        private void EEOff()
        {
            EEWaitIdle();
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAINDATA, 0x0);
        }
        /// <summary>
        /// Writes 0x60000 to start a transfer, waits for idle, and returns bits 8 to 15 of the
        /// value seen then; e.g. 0x00003A00 gives 0x3A.
        /// </summary>
        private byte EEReadByte()
        {
            EEWaitIdle();
            Int32 val = 0x60000;
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAINDATA, val);
            val = EEWaitIdle();
            return (byte)((val & 0xFF00) >> 8);
        }
        /// <summary>
        /// Waits for the previous transfer, then sends the byte in the low 8 bits combined with
        /// 0x50000; e.g. 0x06 goes out as 0x50006. It does not wait for this transfer to finish;
        /// the next helper's EEWaitIdle does that.
        /// </summary>
        private void EEWriteByte(byte val)
        {
            EEWaitIdle();
            Int32 val2 = 0x50000 | (Int32)val;
            PlxPci_PciRegisterWriteFast(ref Device, PECS_MAINDATA, val2);
        }
        #endregion
    }
    #endregion
}
