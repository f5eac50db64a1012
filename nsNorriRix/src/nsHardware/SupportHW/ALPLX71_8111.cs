/*
 * Wraps one PCI bridge board reached through the native PlxApi710.dll. The constructor finds a
 * matching device by board index and opens it, the register methods read and write through the
 * driver's PlxPci_PciRegister calls, and Dispose or the finalizer closes the handle. Main control
 * registers are reached by writing an index to offset 0x84 and then moving data through 0x88. The
 * same pair drives a serial EEPROM one byte at a time, and each byte transfer first waits for bit
 * 0x80000 of 0x88 to clear. Native result codes are translated into RETURN_CODE before callers see
 * them.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace nsNorriRix.nsHardware.SupportHW
{
    public class ALPLX71_8111 : ISIP, IDisposable
    {
        /// <summary>
        /// Status values returned by the native library; ConvertReturnCode translates each one by
        /// name.
        /// </summary>
        private enum RETURN_CODE_71
        {
            ApiSuccess = 0x200,
            ApiFailed = 0x201,
            ApiNullParam = 0x202,
            ApiUnsupportedFunction = 0x203,
            ApiNoActiveDriver = 0x204,
            ApiConfigAccessFailed = 0x205,
            ApiInvalidDeviceInfo = 0x206,
            ApiInvalidDriverVersion = 0x207,
            ApiInvalidOffset = 0x208,
            ApiInvalidData = 0x209,
            ApiInvalidSize = 0x20A,
            ApiInvalidAddress = 0x20B,
            ApiInvalidAccessType = 0x20C,
            ApiInvalidIndex = 0x20D,
            ApiInvalidPowerState = 0x20E,
            ApiInvalidIopSpace = 0x20F,
            ApiInvalidHandle = 0x210,
            ApiInvalidPciSpace = 0x211,
            ApiInvalidBusIndex = 0x212,
            ApiInsufficientResources = 0x213,
            ApiWaitTimeout = 0x214,
            ApiWaitCanceled = 0x215,
            ApiDmaChannelUnavailable = 0x216,
            ApiDmaChannelInvalid = 0x217,
            ApiDmaDone = 0x218,
            ApiDmaPaused = 0x219,
            ApiDmaInProgress = 0x21A,
            ApiDmaCommandInvalid = 0x21B,
            ApiDmaInvalidChannelPriority = 0x21C,
            ApiDmaSglPagesGetError = 0x21D,
            ApiDmaSglPagesLockError = 0x21E,
            ApiMuFifoEmpty = 0x21F,
            ApiMuFifoFull = 0x220,
            ApiPowerDown = 0x221,
            ApiHSNotSupported = 0x222,
            ApiVPDNotSupported = 0x223,
            ApiLastError = 0x224,
        };
        
        private enum ePLX_CHIP_FAMILY
        {
             PLX_FAMILY_NONE = 0,
             PLX_FAMILY_UNKNOWN,
             PLX_FAMILY_BRIDGE_P2L,
             PLX_FAMILY_BRIDGE_PCI_P2P,
             PLX_FAMILY_BRIDGE_PCIE_P2P,
             PLX_FAMILY_ALTAIR,
             PLX_FAMILY_ALTAIR_XL,
             PLX_FAMILY_VEGA,
             PLX_FAMILY_VEGA_LITE,
             PLX_FAMILY_DENEB,
             PLX_FAMILY_SIRIUS,
             PLX_FAMILY_CYGNUS,
             PLX_FAMILY_SCOUT,
             PLX_FAMILY_DRACO_1,
             PLX_FAMILY_DRACO_2,
             PLX_FAMILY_MIRA,
			 PLX_FAMILY_CAPELLA_1,
			 PLX_FAMILY_CAPELLA_2,
		};

        /// <summary>
        /// PRIMARY and VIRTUAL share 1, and SECONDARY and LINK share 2, which C# allows; turning 1
        /// or 2 back into a name may give either member.
        /// </summary>
        private enum ePLX_NT_PORT_TYPE
        {
             PLX_NT_PORT_NONE		= 0,
             PLX_NT_PORT_PRIMARY	= 1,
             PLX_NT_PORT_SECONDARY	= 2,
             PLX_NT_PORT_VIRTUAL	= 1,
             PLX_NT_PORT_LINK		= 2,
             PLX_NT_PORT_UNKNOWN	= 255,
        };

        private enum ePlxApiMethod
        {
	        PLX_API_METHOD_DRIVER,
	        PLX_API_METHOD_I2C_AARDVARK,
        };
        
        /// <summary>
        /// Passed by reference to native calls, so the field order and types must match the native
        /// key layout exactly; a struct without a StructLayout attribute is laid out sequentially
        /// by default.
        /// </summary>
        private struct DEVICE_KEY_71
        {
            public uint			    IsValidTag;
            public sbyte                domain;
            public sbyte                bus;
            public sbyte			    slot;
            public sbyte			    function;
            public ushort			    VendorId;
            public ushort			    DeviceId;
            public ushort			    SubVendorId;
            public ushort			    SubDeviceId;
            public sbyte			    Revision;
            public ushort			    PlxChip;
            public sbyte                PlxRevision;
            public ePLX_CHIP_FAMILY		PlxFamily;
            public sbyte			    ApiIndex;
            public sbyte			    DeviceNumber;
            public sbyte			    ApiMode;
            public sbyte			    PlxPort;
            public ePLX_NT_PORT_TYPE	NTPortType;
            public sbyte			    NTPortNum;
            public sbyte			    DeviceMode;
            public uint			        ApiInternal0;
            public uint			        ApiInternal1;
        }

        private struct PLX_PCI_BAR_PROP_71
        {
            public ulong                BarValue;
            public ulong                Physical;
            public ulong                Size;
            public uint                 Flags;	
        }

        private struct PHYSICAL_MEM_71
        {
            public ulong				UserAddr;
            public ulong				PhysicalAddr;
            public ulong				CpuPhysical;
            public uint				    Size;
        }

        /// <summary>
        /// The ByValArray sizes of 6, 6, 6 and 8 set how many elements are marshalled inline; the
        /// constructor allocates managed arrays of exactly these lengths before the struct is used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct DEVICE_OBJECT_71
        {
            public uint			        IsValidTag;
	        public DEVICE_KEY_71	    Key;
	        public IntPtr			    hDevice;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public PLX_PCI_BAR_PROP_71  []PciBar;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public ulong  [] PciBarVa;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public sbyte  [] BarMapRef;
            private PHYSICAL_MEM_71			            CommonBuffer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=8)] public uint [] Reserved;
        }


        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceFind(ref DEVICE_KEY_71 pDevice, sbyte DeviceNumber);

        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceOpen(ref DEVICE_KEY_71 pDevice, out DEVICE_OBJECT_71 pHandle);
 
        [DllImport("PlxApi710.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceClose(ref DEVICE_OBJECT_71 pDevice);


        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_71 pDevice, short offset, int value);

        /// <summary>
        /// Returns the register value directly and reports the status through the pointer, which is
        /// why callers use unsafe code and pass the address of a local.
        /// </summary>
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern Int32 PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_71 pDevice, short offset, RETURN_CODE_71* pRet);

        /// <summary>
        /// The cast on the first line is always overwritten: every known code is mapped by name in
        /// the switch and anything else falls to ApiFailed, so the result does not depend on the
        /// two enums sharing numeric values.
        /// </summary>
        private static RETURN_CODE ConvertReturnCode(RETURN_CODE_71 ret)
        {
            RETURN_CODE rs = (RETURN_CODE)ret;

            switch (ret)
            {
                case RETURN_CODE_71.ApiConfigAccessFailed:
                    rs = RETURN_CODE.ApiConfigAccessFailed;
                    break;
                case RETURN_CODE_71.ApiDmaChannelInvalid:
                    rs = RETURN_CODE.ApiDmaChannelInvalid;
                    break;
                case RETURN_CODE_71.ApiDmaChannelUnavailable:
                    rs = RETURN_CODE.ApiDmaChannelUnavailable;
                    break;
                case RETURN_CODE_71.ApiDmaCommandInvalid:
                    rs = RETURN_CODE.ApiDmaChannelInvalid;
                    break;
                case RETURN_CODE_71.ApiDmaDone:
                    rs = RETURN_CODE.ApiDmaDone;
                    break;
                case RETURN_CODE_71.ApiDmaInProgress:
                    rs = RETURN_CODE.ApiDmaInProgress;
                    break;
                case RETURN_CODE_71.ApiDmaInvalidChannelPriority:
                    rs = RETURN_CODE.ApiDmaInvalidChannelPriority;
                    break;
                case RETURN_CODE_71.ApiDmaPaused:
                    rs = RETURN_CODE.ApiDmaPaused;
                    break;
                case RETURN_CODE_71.ApiDmaSglPagesGetError:
                    rs = RETURN_CODE.ApiFailed; // Not supported
                    break;
                case RETURN_CODE_71.ApiDmaSglPagesLockError:
                    rs = RETURN_CODE.ApiFailed; // Not supported
                    break;
                case RETURN_CODE_71.ApiFailed:
                    rs = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_71.ApiHSNotSupported:
                    rs = RETURN_CODE.ApiHSNotSupported;
                    break;
                case RETURN_CODE_71.ApiInsufficientResources:
                    rs = RETURN_CODE.ApiInsufficientResources;
                    break;
                case RETURN_CODE_71.ApiInvalidAccessType:
                    rs = RETURN_CODE.ApiInvalidAccessType;
                    break;
                case RETURN_CODE_71.ApiInvalidAddress:
                    rs = RETURN_CODE.ApiInvalidAddress;
                    break;
                case RETURN_CODE_71.ApiInvalidBusIndex:
                    rs = RETURN_CODE.ApiInvalidBusIndex;
                    break;
                case RETURN_CODE_71.ApiInvalidData:
                    rs = RETURN_CODE.ApiInvalidData;
                    break;
                case RETURN_CODE_71.ApiInvalidDeviceInfo:
                    rs = RETURN_CODE.ApiInvalidDeviceInfo;
                    break;
                case RETURN_CODE_71.ApiInvalidDriverVersion:
                    rs = RETURN_CODE.ApiInvalidDriverVersion;
                    break;
                case RETURN_CODE_71.ApiInvalidHandle:
                    rs = RETURN_CODE.ApiInvalidHandle;
                    break;
                case RETURN_CODE_71.ApiInvalidIndex:
                    rs = RETURN_CODE.ApiInvalidIndex;
                    break;
                case RETURN_CODE_71.ApiInvalidIopSpace:
                    rs = RETURN_CODE.ApiInvalidIopSpace;
                    break;
                case RETURN_CODE_71.ApiInvalidOffset:
                    rs = RETURN_CODE.ApiInvalidOffset;
                    break;
                case RETURN_CODE_71.ApiInvalidPciSpace:
                    rs = RETURN_CODE.ApiInvalidPciSpace;
                    break;
                case RETURN_CODE_71.ApiInvalidPowerState:
                    rs = RETURN_CODE.ApiInvalidPowerState;
                    break;
                case RETURN_CODE_71.ApiInvalidSize:
                    rs = RETURN_CODE.ApiInvalidSize;
                    break;
                case RETURN_CODE_71.ApiLastError:
                    rs = RETURN_CODE.ApiLastError;
                    break;
                case RETURN_CODE_71.ApiMuFifoEmpty:
                    rs = RETURN_CODE.ApiMuFifoEmpty;
                    break;
                case RETURN_CODE_71.ApiMuFifoFull:
                    rs = RETURN_CODE.ApiMuFifoFull;
                    break;
                case RETURN_CODE_71.ApiNoActiveDriver:
                    rs = RETURN_CODE.ApiNoActiveDriver;
                    break;
                case RETURN_CODE_71.ApiNullParam:
                    rs = RETURN_CODE.ApiNullParam;
                    break;
                case RETURN_CODE_71.ApiPowerDown:
                    rs = RETURN_CODE.ApiPowerDown;
                    break;
                case RETURN_CODE_71.ApiSuccess:
                    rs = RETURN_CODE.ApiSuccess;
                    break;
                case RETURN_CODE_71.ApiUnsupportedFunction:
                    rs = RETURN_CODE.ApiUnsupportedFunction;
                    break;
                case RETURN_CODE_71.ApiVPDNotSupported:
                    rs = RETURN_CODE.ApiVPDNotSupported;
                    break;
                case RETURN_CODE_71.ApiWaitCanceled:
                    rs = RETURN_CODE.ApiWaitCanceled;
                    break;
                case RETURN_CODE_71.ApiWaitTimeout:
                    rs = RETURN_CODE.ApiWaitTimeout;
                    break;
                default:
                    rs = RETURN_CODE.ApiFailed;
                    break;
            }
            return rs;
        }
        
	    /// <summary>
	    /// Find, Open and Close only pass the native result through ConvertReturnCode and leave the
	    /// checking to their callers.
	    /// </summary>
	    private static RETURN_CODE Find(ref DEVICE_KEY_71 pDevice, sbyte DeviceNumber)
        {
            RETURN_CODE_71 rs = PlxPci_DeviceFind(ref pDevice, DeviceNumber);
            return ConvertReturnCode(rs);
        }

        private RETURN_CODE Open(ref DEVICE_KEY_71 pDevice, out DEVICE_OBJECT_71 pHandle)
        {
            RETURN_CODE_71 rs = PlxPci_DeviceOpen(ref pDevice, out pHandle);
            return ConvertReturnCode(rs);
        }

        private RETURN_CODE Close(ref DEVICE_OBJECT_71 pDevice)
        {
            RETURN_CODE_71 rs = PlxPci_DeviceClose(ref pDevice);
            return ConvertReturnCode(rs);
        }

        private DEVICE_OBJECT_71 Device;
        private Int64 boardNumber;

        /// <summary>
        /// Looks up the board with index boardNumber and opens it into Device. It throws
        /// exPLXNotFound if the lookup fails and exPLXOpenFailed if opening fails, so a constructed
        /// object holds an opened device.
        /// </summary>
        public ALPLX71_8111(Int64 boardNumber)
        {
            this.boardNumber = boardNumber;
            // These arrays match the ByValArray lengths of DEVICE_OBJECT_71 so the struct can be
            // marshalled; Open then replaces Device through its out parameter.
            Device = new DEVICE_OBJECT_71();
            Device.PciBar = new PLX_PCI_BAR_PROP_71[6];
            Device.PciBarVa = new UInt64[6];
            Device.BarMapRef = new sbyte[6];
            Device.Reserved = new uint[8];

            // Only VendorId and DeviceId get specific values, and the other identity fields hold
            // -1 or all ones. GetNumberofBoards builds the same key, so both search the same set
            // of boards.
            DEVICE_KEY_71 pDevice = new DEVICE_KEY_71();
            pDevice.IsValidTag = 0xFFFFFFFF;
            pDevice.bus = -1;
            pDevice.slot = -1;
            pDevice.function = -1;
            pDevice.VendorId = 0x10B5;
            pDevice.DeviceId = 0x8111;
            pDevice.SubVendorId = 0xFFFF;
            pDevice.SubDeviceId = 0xFFFF;
            pDevice.Revision = -1;
            pDevice.ApiIndex = -1;
            pDevice.DeviceNumber = -1;
            // boardNumber is truncated to an sbyte, so only 0 to 127 reach the driver unchanged;
            // 128, for example, becomes -128.
            RETURN_CODE rc = Find(ref pDevice, (sbyte)boardNumber);
            if (rc != RETURN_CODE.ApiSuccess)
                throw new exPLXNotFound();
            rc = Open(ref pDevice, out Device);
            if (rc != RETURN_CODE.ApiSuccess)
                throw new exPLXOpenFailed();
        }

        /// <summary>
        /// Any exception from Close is swallowed and the native status is discarded, so a repeated
        /// call or a rejected close does not escape. SuppressFinalize then stops the finalizer from
        /// closing again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Close(ref Device);
            }
            catch
            {
                // Dispose gets called twice 2006-11-28
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~ALPLX71_8111()
        {
            this.Dispose();
        }
        public void Reset()
        {
        }
        /// <summary>
        /// Counts boards by calling Find with index 0, 1, 2 and so on until the first failure: with
        /// two boards, indexes 0 and 1 succeed, index 2 fails and the result is 2. Any exception,
        /// such as the native library failing to load, makes the result 0 instead of propagating.
        /// </summary>
        public static Int64 GetNumberofBoards()
        {
            Int64 boards = 0;
            try
            {
                RETURN_CODE rc = RETURN_CODE.ApiSuccess;
                int ct = 0;

                while (rc == RETURN_CODE.ApiSuccess)
                {
                    DEVICE_KEY_71 pDevice = new DEVICE_KEY_71();
                    pDevice.IsValidTag = 0xFFFFFFFF;
                    pDevice.bus = -1;
                    pDevice.slot = -1;
                    pDevice.function = -1;
                    pDevice.VendorId = 0x10B5;
                    pDevice.DeviceId = 0x8111;
                    pDevice.SubVendorId = 0xFFFF;
                    pDevice.SubDeviceId = 0xFFFF;
                    pDevice.Revision = -1;
                    pDevice.ApiIndex = -1;
                    pDevice.DeviceNumber = -1;
                    // ct and boards always rise together, so ct is the next index to try.
                    rc = Find(ref pDevice, (sbyte)ct);
                    if (rc == RETURN_CODE.ApiSuccess)
                    {
                        ++ct;
                        ++boards;
                    }
                }
            }
            catch
            {
                boards = 0;
            }

            return boards;
        }
        /// <summary>
        /// The native status is discarded, so a failed write returns normally.
        /// </summary>
        public void WriteRegister(Int16 reg, Int32 val)
        {
            PlxPci_PciRegisterWriteFast(ref Device, reg, val);
        }

        /// <summary>
        /// The index goes to 0x84 before the value goes to 0x88, the same order
        /// ReadMainControlRegister uses. The EEPROM methods also write 0x84 (with 0x1004) before
        /// using 0x88. No lock guards these pairs, so two threads using 0x84 and 0x88 at once can
        /// mix their steps.
        /// </summary>
        public void WriteMainControlRegister(Int16 reg, Int32 val)
        {
            PlxPci_PciRegisterWriteFast(ref Device, 0x84, reg);
            PlxPci_PciRegisterWriteFast(ref Device, 0x88, val);
        }

        /// <summary>
        /// Returns whatever value the driver reports; the status written into rs is not examined.
        /// </summary>
        unsafe public Int32 ReadRegister(Int16 reg)
        {
            int val = 0;
            RETURN_CODE_71 rs = 0;

            val = PlxPci_PciRegisterReadFast(ref Device, reg, &rs);

            return val;
        }

        unsafe public Int32 ReadMainControlRegister(Int16 reg)
        {
            int val = 0;
            RETURN_CODE_71 rs = 0;

            PlxPci_PciRegisterWriteFast(ref Device, 0x84, reg);
            val = PlxPci_PciRegisterReadFast(ref Device, 0x88, &rs);

            return val;
        }
		/// <summary>
		/// Writes 0x1004 to 0x84, the same selection each EEPROM method makes before it starts.
		/// </summary>
		public void SIPEnable()
		{
			PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004 );
		}

        /// <summary>
        /// After the selection, EEStatus sends command byte 5, reads one byte back and ends the
        /// command with EEOff.
        /// </summary>
        public Byte SIPEepromStatus()
        {
            PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004 );
            return EEStatus();
        }
               /* Reading and writing to the data buffer space */
        public void SerialSIPEepromWrite(Byte[] buffer)
        {
            // Writes only a prefix of buffer, and the prefix length is read from the buffer
            // itself.
            PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004 );
            // The layout is two header bytes, a little-endian length and that many bytes, then a
            // second length and its bytes. With lengths 3 and 4, pos goes from 2 to 7 to 13, and
            // bytes 0 to 12 are written.
            int pos = 2;
            int offset1 = buffer[pos] + (buffer[pos + 1] << 8);
            pos += 2 + offset1;
            int offset2 = buffer[pos] + (buffer[pos + 1] << 8);
            pos += 2 + offset2;

            for (int i = 0; i < pos; i++)
            {
                // At each 32-byte boundary (0, 32, 64, ...) a new write sequence starts at address
                // i. EEWriteEnable is sent three times with 100 ms pauses, so each boundary costs
                // at least 300 ms.
                if (i % 32 == 0)
                {
                    EEWriteEnable(i);
                    Thread.Sleep(100);
                    EEWriteEnable(i); 
                    Thread.Sleep(100);
                    EEWriteEnable(i); 
                    Thread.Sleep(100);
                }
                EEWriteByte(buffer[i]);
            }
            // Ends the last sequence after the final byte.
            EEOff();
        }

        /// <summary>
        /// Sends command 6 alone and closes it with EEOff. It then starts command 2 followed by the
        /// 16-bit address, high byte first, so offset 0x0140 sends 0x01 then 0x40. The caller's
        /// following EEWriteByte calls supply the data.
        /// </summary>
        private void EEWriteEnable(int offset)
        {
            EEOff();
            EEWriteByte(6);
            EEOff();
            EEWriteByte(2);
            EEWriteByte((Byte)((offset & 0xFF00) >> 8));
            EEWriteByte((Byte)(offset & 0xFF));
        }

        /// <summary>
        /// Reads from address 0 with command 3, in the layout SerialSIPEepromWrite produces. The
        /// lengths are read only when the first byte is 'Z'; otherwise bytes 2 to 5 are zeroed, so
        /// both length fields read as 0. buffer must hold at least six bytes, and for 'Z' data at
        /// least 6 plus both lengths.
        /// </summary>
        public void SerialSIPEepromRead(Byte[] buffer)
        {
            PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004 );
            EEWriteByte(3);
            EEWriteByte(0);
            EEWriteByte(0);
            
            buffer[0] = EEReadByte();
            buffer[1] = EEReadByte();

            int pos = 2;
            if (buffer[0] == 'Z')
            {
                buffer[pos] = EEReadByte();
                buffer[pos + 1] = EEReadByte();
                int offset1 = buffer[pos] + (buffer[pos + 1] << 8);
                pos += 2;
                for (int i = 0; i < offset1; i++)
                {
                    buffer[pos + i] = EEReadByte();
                }
                pos += offset1;
                buffer[pos] = EEReadByte();
                buffer[pos + 1] = EEReadByte();
                int offset2 = buffer[pos] + (buffer[pos + 1] << 8);
                pos += 2;
                for (int i = 0; i < offset2; i++)
                {
                    buffer[pos + i] = EEReadByte();
                }
                pos += offset2;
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
        /// Polls 0x88 up to 1000 times with no delay until bit 0x80000 is clear and returns that
        /// reading, which EEReadByte uses for its data byte. If the bit stays set, it throws, so
        /// the timeout depends on how fast the reads complete rather than on a fixed time.
        /// </summary>
        unsafe private Int32 EEWaitIdle()
        {
            RETURN_CODE_71 ret;
            int ctr = 1000;
            while (ctr > 0)
            {
                Int32 val = PlxPci_PciRegisterReadFast(ref Device, 0x88, &ret);
                //Confirm wait cycle source
				if( (val & 0x80000 ) == 0)
				{
					return val;
				}
                ctr--;
            }

            throw new Exception("EEPROM Timeout!");
        }

        private Byte EEStatus()
        {
            EEWriteByte(5);
            Byte val = EEReadByte();
            EEOff();
            return val;
        }
        /// <summary>
        /// Waits for idle, then writes 0 to 0x88; the EEPROM methods call this to end one command
        /// before starting the next.
        /// </summary>
        private void EEOff()
        {
            EEWaitIdle();
            PlxPci_PciRegisterWriteFast(ref Device, 0x88, 0);
        }
        /// <summary>
        /// Writes 0x60000 to start a read, waits for idle again and returns bits 8 to 15 of that
        /// reading; a reading of 0x00004A00 gives 0x4A.
        /// </summary>
        private Byte EEReadByte()
        {
            EEWaitIdle();
            Int32 val = 0x60000;
            PlxPci_PciRegisterWriteFast(ref Device, 0x88, val);
            val = EEWaitIdle();
            return (Byte)((val & 0xFF00) >> 8);
        }
        /// <summary>
        /// Waits for idle, then writes the byte in the low 8 bits together with 0x50000, so 0x03
        /// becomes 0x50003. It does not wait for the transfer to finish; the next call's EEWaitIdle
        /// does that.
        /// </summary>
        private void EEWriteByte(Byte val)
        {
            EEWaitIdle();
            Int32 val2;
            val2 = 0x50000 | val;
            PlxPci_PciRegisterWriteFast(ref Device, 0x88, val2);
        }
    }
}
